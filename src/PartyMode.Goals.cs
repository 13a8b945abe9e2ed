/*
 * Runs a tower-building party goal in which each seat owns a Tower whose block list can run ahead
 * of its built count, and the surplus shows as planned height. Tick drops newly built blocks in
 * one by one and hides the crown while they fall. It also moves the debris that Knock throws off a
 * tower; Knock gives the top block to a thief as an unbuilt block. DrawSeatRow, ScoreText and
 * DrawOverlay read the same towers for the HUD and the floating tags. Write and Read carry lantern
 * owners and tower contents over a binary stream, and Read rebuilds a tower only after two
 * mismatches in a row while it is not animating.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Vo = SelvaNex.VoxelFactory;

namespace SelvaNex
{
    public partial class PartyMode
    {
        partial class TowerGoal : IPartyGoal
        {
            /// <summary>
            /// Height units per block type, indexed by the byte stored in Tower.blocks. A tower of
            /// types 0, 1 and 3 has Height 1 + 2 + 4 = 7.
            /// </summary>
            static readonly int[] BlockH = { 1, 2, 3, 4 };
            /// <summary>
            /// Names and colours run parallel to BlockH, so one type byte indexes all three arrays.
            /// </summary>
            static readonly string[] BlockNames = { "bloco comum", "bloco de ouro", "bloco de cristal", "bloco rúnico" };
            static readonly Color[] BlockColors = { Hex("d8d0c0"), Hex("ffd23f"), Hex("8fe0ff"), Hex("b07aff") };
            /// <summary>
            /// Item names, descriptions and colours are parallel arrays with three entries each.
            /// </summary>
            static readonly string[] INames = { "Bola de Demolição", "Escudo da Torre", "Lanterna Apagada" };
            static readonly string[] IDescs = {
                "Derruba 3 blocos do topo da torre de um jogador. Um deles vem para a sua torre!",
                "Protege a sua torre de demolições até o seu próximo turno.",
                "Apaga uma lanterna de um jogador: a casa volta a ficar livre." };
            static readonly Color[] IColors = { Hex("ff6a5a"), Hex("7ad8ff"), Hex("6a6a8a") };
            static readonly Color StoneA = Hex("e2dccd"), StoneB = Hex("d2cab8"), StoneEdge = Hex("bfb5a0"), Mortar = Hex("a89e8a");

            /// <summary>
            /// Per-seat tower state. blocks holds every owned block, including planned ones past
            /// built, and vis holds one Transform per block already shown.
            /// </summary>
            class Tower
            {
                public readonly List<byte> blocks = new List<byte>();   // block types, bottom to top
                public readonly List<Transform> vis = new List<Transform>();
                /// <summary>
                /// built counts how many blocks from the bottom of blocks are already raised.
                /// animFrom is the first index of the running drop animation.
                /// </summary>
                public int built, animFrom = -1;                        // animFrom < 0 while idle
                /// <summary>
                /// Seconds since the drop started. Block i lands at (i - animFrom) * 0.24 + 0.32.
                /// </summary>
                public float animT;
                public bool shield;
                public Transform plot, shieldT;
                public Transform crown;                                 // the small crown above the top block
                public Transform gem;
                public float crownS = 1f;                               // crown visibility between 0 and 1
                /// <summary>
                /// Read counts consecutive mismatching snapshots here and resets the count on a
                /// match.
                /// </summary>
                public int snapMiss;                                    // desync guard: rebuild if the read says otherwise
                /// <summary>
                /// Includes planned blocks, so Height minus BuiltHeight is the +N shown in the HUD.
                /// </summary>
                public int Height { get { int h = 0; for (int i = 0; i < blocks.Count; i++) h += BlockH[blocks[i]]; return h; } }
                public int BuiltHeight { get { int h = 0; for (int i = 0; i < built && i < blocks.Count; i++) h += BlockH[blocks[i]]; return h; } }
            }
            /// <summary>
            /// A block knocked off a tower. v is its velocity, av its spin in degrees per second
            /// and life the seconds left; when steal is set it homes on to.
            /// </summary>
            class Debris { public Transform t; public Vector3 v, av; public float life; public bool steal; public Vector3 to; }

            /// <summary>
            /// Builds the square base under a tower from cubes parented to p: a deck, a raised
            /// seal, four trim strips, four capped corner posts, a step and a thin pole with flat
            /// panels. c colours the seat parts.
            /// </summary>
            static void BuildPlot(Transform p, Color c)
            {
                float deckTop = -0.32f, deckW = 4.0f, seal = 3.2f;
                Vo.Cube(p, new Vector3(0, deckTop + 0.08f, 0), new Vector3(deckW, 0.18f, deckW), Hex("c8bea8"),
                    solid: false, grip: false, indexed: true, planeClass: "v");
                Vo.Cube(p, new Vector3(0, -0.08f, 0), new Vector3(seal, 0.16f, seal), Hex("ece6d8"),
                    solid: false, grip: false, indexed: true, planeClass: "v");
                // inset = (4.0 + 3.2) * 0.25 = 1.8 puts each strip between the seal edge (1.6) and
                // the deck edge (2.0). Each strip is arm - 0.4 = 3.16 long.
                float inset = (deckW + seal) * 0.25f, arm = seal + 0.36f;
                for (int i = 0; i < 4; i++)
                {
                    // i = 0 and 1 give strips along x at z = -1.8 and +1.8; i = 2 and 3 give
                    // strips along z at x = -1.8 and +1.8.
                    bool horiz = i >= 2;
                    float sg = (i % 2 == 0) ? -1f : 1f;
                    Vector3 at = horiz ? new Vector3(sg * inset, deckTop + 0.18f, 0) : new Vector3(0, deckTop + 0.18f, sg * inset);
                    Vo.Cube(p, at, horiz ? new Vector3(0.16f, 0.04f, arm - 0.4f) : new Vector3(arm - 0.4f, 0.04f, 0.16f),
                        c, solid: true, grip: false, indexed: false, planeClass: "v");
                }
                // x = 2.0 - 0.16 = 1.84. In the loop below, i < 2 picks -x and an even i picks -z,
                // so the four passes cover all four corners.
                float x = deckW * 0.5f - 0.16f;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 at = new Vector3(i < 2 ? -x : x, 0, i % 2 == 0 ? -x : x);
                    Vo.Cube(p, at + new Vector3(0, deckTop + 0.17f + 0.25f, 0), new Vector3(0.26f, 0.5f, 0.26f),
                        Hex("e2dccd"), solid: false, grip: false, indexed: true, planeClass: "v");
                    Vo.Cube(p, at + new Vector3(0, deckTop + 0.17f + 0.55f, 0), new Vector3(0.34f, 0.1f, 0.34f), Hex("c9a24a"),
                         solid: false, grip: false, indexed: false);
                    Vo.Cube(p, at + new Vector3(0, deckTop + 0.17f + 0.71f, 0), new Vector3(0.18f, 0.22f, 0.18f), c,
                        solid: true, grip: false, indexed: false);
                }
                Vo.Cube(p, new Vector3(0, deckTop + 0.06f, -deckW * 0.5f - 0.22f), new Vector3(1.1f, 0.12f, 0.44f), Hex("d8d0bc"),
                    solid: false, grip: false, indexed: false);
                Vector3 fig = new Vector3(deckW * 0.5f - 0.16f, 0f, deckW * 0.5f + StepTime);
                Vo.Cube(p, fig + new Vector3(0, deckTop + 1.4f, 0), new Vector3(0.1f, CineDur, 0.1f), Hex("c9a24a"),
                    solid: false, grip: false, indexed: true);
                Vo.Cube(p, fig + new Vector3(-0.42f, deckTop + 2.45f, 0), new Vector3(0.74f, 0.6f, 0.06f), c,
                    solid: true, grip: false, indexed: false);
                Vo.Cube(p, fig + new Vector3(-0.42f, deckTop + 2.08f, 0), new Vector3(0.5f, 0.14f, 0.06f),
                    Color.Lerp(c, Color.black, 0.25f), solid: true, grip: false, indexed: false);
                Vo.Cube(p, fig + new Vector3(0, deckTop + 2.86f, 0), new Vector3(0.18f, 0.14f, 0.18f), Hex("ffe07a"),
                    solid: true, grip: false, indexed: false);
            }

            /// <summary>
            /// Builds the crown under a new pivot named Topo and returns the pivot. The cube named
            /// Gema sits at its centre, and c colours that gem and the panel on the pole.
            /// </summary>
            static Transform BuildCrown(Transform plot, Color c)
            {
                Transform pd = Vo.Pivot(plot, Vector3.zero, "Topo");
                float half = 1.1f;
                Vo.Cube(pd, new Vector3(0f, 0.08f, 0f), new Vector3(half * 2f + 0.24f, 0.16f, (half) * 2f + 0.24f), Hex("d8cfba"),
                    solid: false, grip: false, indexed: true, planeClass: "v");
                for (int i = 0; i < 8; i++)         // 4 corners + 4 sides, stone color
                {
                    // With half = 1.1 the offsets are -0.9, 0 and 0.9. i = 0..2 run along z =
                    // -0.9, i = 3..5 along z = +0.9, and i = 6 and 7 fill the middle of the x =
                    // ∓0.9 sides.
                    float px = i < 3 ? -half + 0.2f + i * (half - 0.2f) : (i < 6 ? -half + 0.2f + (i - 3) * (half - 0.2f)
                        : (i == 6 ? -half + 0.2f : half - 0.2f));
                    float pz = i < 3 ? -half + 0.2f : (i < 6 ? half - 0.2f : 0f);
                    Vo.Cube(pd, new Vector3(px, 0.36f, pz), new Vector3(0.4f, 0.4f, 0.4f), Hex("ece6d8"),
                        solid: false, grip: false, indexed: true, planeClass: "v");
                }
                Vo.Cube(pd, new Vector3(0f, 0.26f, 0f), new Vector3(0.6f, 0.2f, 0.6f), Hex("c9a24a"),
                    solid: false, grip: false, indexed: false);
                var gem = Vo.Cube(pd, new Vector3(0f, 0.17f + 0.58f, 0f), new Vector3(0.34f, 0.5f, 0.34f), c,
                    solid: true, grip: false, indexed: false);
                gem.name = "Gema";
                Vo.Cube(pd, new Vector3(half - 0.2f, 1.1f, half - 0.2f), new Vector3(0.07f, 1.4f, 0.07f), Hex("8a6a3a"),
                    solid: false, grip: false, indexed: true, planeClass: "v");
                Vo.Cube(pd, new Vector3(half - 0.2f - StepTime, 1.6f, half - 0.2f), new Vector3(0.54f, 0.34f, 0.05f), c,
                    solid: true, grip: false, indexed: false);
                return pd;
            }
            /// <summary>
            /// Counts shown blocks, not height units, at 0.5 each, so 6 visuals give 3.0 whatever
            /// their types.
            /// </summary>
            static float VisHeight(Tower t) { return Mathf.Min(t.vis.Count, t.blocks.Count) * 0.5f; }

            /// <summary>
            /// Ends a running drop at once by creating every missing visual up to built. Visuals
            /// already spawned keep the position Tick last gave them.
            /// </summary>
            void FinishAnim(Tower t)
            {
                if (t.animFrom < 0) return;
                for (int i = t.vis.Count; i < t.built && i < t.blocks.Count; i++)
                    t.vis.Add(MakeBlock(t, i));
                t.animFrom = -1;
            }

            /// <summary>
            /// Discards every visual and recreates one per built block with no animation, so vis
            /// matches built exactly.
            /// </summary>
            void SnapTower(Tower t)
            {
                foreach (Transform v in t.vis) if (v != null) Destroy(v.gameObject);
                t.vis.Clear();
                t.animFrom = -1;
                for (int i = 0; i < t.built && i < t.blocks.Count; i++)
                    t.vis.Add(MakeBlock(t, i));
            }

            // The thief receives the top stolen block in their tower.
            void Knock(int target, int n, int thief)
            {
                // Removes up to n blocks from the top of the built part of target's tower and
                // turns their visuals into debris. The thief then gets one block of the former top
                // type.
                Tower t = TowerOf(target);
                if (t == null) return;
                // Finishing the animation first gives every built block a visual, so vis indices
                // line up with blocks.
                FinishAnim(t);
                // n = 3 against 2 built removes 2, and the toast reports 2. With 0 built the
                // method returns with no effect.
                n = Mathf.Min(n, t.built);
                if (n <= 0) return;
                // Read before anything is removed, so this is the type of the highest built block.
                int stolen = t.blocks[t.built - 1];
                for (int i = 0; i < n; i++)
                {
                    // Always the current top built block. Planned blocks above it shift down one
                    // index when it is removed.
                    int idx = t.built - 1;
                    if (idx < t.vis.Count && t.vis[idx] != null)
                    {
                        Transform bl = t.vis[idx]; t.vis.RemoveAt(idx);
                        // Only the first removed block flies to the thief, and only if that seat
                        // is valid and has a tower.
                        bool steal = (i == 0) && m.ValidSeat(thief) && TowerOf(thief) != null;
                        // Aims 3 units above the thief's top at 0.5 per built block, counted
                        // before the stolen block is added.
                        Vector3 to = steal ? (TowerOf(thief).plot.position + Vector3.up * (TowerOf(thief).built * 0.5f + 3f)) : Vector3.zero;
                        // Three removed blocks get sideways offsets of -3, 0 and +3, plus jitter.
                        float spread = (i - 1) * 3f;
                        debris.Add(new Debris
                        {
                            t = bl, life = steal ? 1.6f : 2.4f, steal = steal, to = to,
                            v = new Vector3(spread + Random.Range(-1.5f, 1.5f), Random.Range(5f, 9f),
                                Random.Range(-6f, -3f)),
                            av = new Vector3(Random.Range(-400f, 400f), Random.Range(-300f, 300f), Random.Range(-400f, 400f))
                        });
                    }
                    // Runs even when no visual existed, so blocks and built always shrink by n.
                    t.blocks.RemoveAt(idx); t.built--;
                }
                if (t.plot != null)
                {
                    Fx.Burst(t.plot.position + Vector3.up * (t.built * 0.5f + 1f), Hex("d8d0c0"), ItTriple, 8f, 0.2f, 0.8f, 14f, 0.6f);
                    Fx.Shake(0.25f, 0.2f);
                }
                Sfx.Play(Snd.Explosion, 0.7f, 1.1f);
                m.AddToast(m.seats[target].name + " perdeu " + n + " blocos da torre!", TextColors[3]);
                // Appended after any planned blocks without raising built, so it adds to Height
                // and shows as +N until built grows.
                if (m.ValidSeat(thief) && TowerOf(thief) != null)
                    TowerOf(thief).blocks.Add((byte)stolen);
            }

            /// <summary>
            /// Runs four passes over dt: staggered block drops, crown fade and follow, debris
            /// motion, and shield spin.
            /// </summary>
            public void Tick(float dt)
            {
                if (towerRoot == null) return;
                for (int s = 0; s < seatN; s++)
                {
                    Tower t = towers[s];
                    if (t == null || t.animFrom < 0) continue;
                    t.animT += dt;
                    // Block i spawns (i - animFrom) * 0.24 s after the start; with animFrom = 5,
                    // block 7 appears at 0.48 s. The break keeps spawning in index order.
                    for (int i = t.vis.Count; i < t.built && i < t.blocks.Count; i++)
                    {
                        float delay = (i - t.animFrom) * 0.24f;
                        if (t.animT < delay) break;
                        t.vis.Add(MakeBlock(t, i));
                    }
                    // Stays true only if every built block has spawned and, in the loop below, has
                    // finished falling.
                    bool allIn = t.vis.Count >= t.built;
                    for (int i = Mathf.Max(t.animFrom, 0); i < t.vis.Count; i++)
                    {
                        Transform b = t.vis[i];
                        if (b == null) continue;
                        float age = t.animT - (i - t.animFrom) * 0.24f;
                        float p = Mathf.Clamp01(age / 0.32f);
                        // Falls from 7 units above its slot over 0.32 s. At p = 0.5 it is still
                        // 0.75 * 7 = 5.25 up, then it speeds into place.
                        float drop = 1f - p * p;
                        b.position = BlockPos(t, i) + Vector3.up * drop * 7f;
                        b.localScale = Vector3.one;
                        if (p < 1f) allIn = false;
                        else if (b.position != BlockPos(t, i)) b.position = BlockPos(t, i);
                    }
                    for (int i = Mathf.Max(t.animFrom, 0); i < t.vis.Count; i++)
                    {
                        // The test passes only on the one frame whose dt step crosses the landing
                        // time, so each landing plays its burst and sound once.
                        float land = (i - t.animFrom) * 0.24f + 0.32f;
                        if (t.animT >= land && t.animT - dt < land)
                        {
                            Fx.Burst(BlockPos(t, i), BlockColors[t.blocks[i]], 8, 4f, 0.14f, 0.4f, 14f, 0.6f);
                            Sfx.Play(Snd.Land, 0.35f, 1f + i * 0.01f);
                        }
                    }
                    // Clearing it here lets the crown pass below treat the tower as idle on the
                    // same frame.
                    if (allIn) t.animFrom = -1;
                }
                float now = Time.time;
                for (int s = 0; s < seatN; s++)
                {
                    Tower t = towers[s];
                    if (t == null || t.crown == null) continue;
                    bool busy = t.animFrom >= 0;
                    // While blocks drop, the crown shrinks at 8 per second (about 0.13 s). When
                    // idle it grows back at 3.5 per second (about 0.29 s).
                    float tgtS = busy ? 0f : 1f;
                    float prevS = t.crownS;
                    t.crownS = Mathf.MoveTowards(t.crownS, tgtS, dt * (busy ? 8f : 3.5f));
                    Vector3 cp = t.crown.localPosition;
                    float topY = VisHeight(t);
                    // While hidden, or on the frame it starts to show, the crown jumps to the
                    // visible top. Otherwise it glides at the larger of 2 units per second and six
                    // times the gap.
                    if (t.crownS <= 0.001f || prevS <= 0.001f) cp.y = topY;
                    else cp.y = Mathf.MoveTowards(cp.y, topY, dt * Mathf.Max(2f, Mathf.Abs(cp.y - topY) * 6f));
                    t.crown.localPosition = cp;
                    // Applies only while the crown grows back. The sine adds up to 25% overshoot,
                    // so at crownS = 0.5 the scale is 0.625, and it settles at exactly 1.
                    float pop = t.crownS < 1f && !busy
                        ? 1f + Mathf.Sin(t.crownS * Mathf.PI) * 0.25f : 1f;
                    float sc = t.crownS * pop;
                    // Scale never reaches zero; below 0.001 the crown is deactivated instead. Both
                    // writes happen only when the value changes.
                    Vector3 ts = Vector3.one * Mathf.Max(0.0001f, sc);
                    if (t.crown.localScale != ts) t.crown.localScale = ts;
                    if (t.crown.gameObject.activeSelf != sc > 0.001f) t.crown.gameObject.SetActive(sc > 0.001f);
                    if (t.gem != null)
                    {
                        // Bobs ±0.08 around y = 0.75 and turns 70 degrees per second, with
                        // per-seat phase offsets so the gems move out of step.
                        t.gem.localPosition = new Vector3(0, 0.75f + Mathf.Sin(now * 2.2f + s) * 0.08f, 0);
                        t.gem.localRotation = Quaternion.Euler(0, now * 70f + s * 40f, 0);
                    }
                }
                // Walks backwards so RemoveAt never skips the next entry.
                for (int i = debris.Count - 1; i >= 0; i--)
                {
                    Debris d = debris[i];
                    if (d.t == null) { debris.RemoveAt(i); continue; }
                    d.life -= dt;
                    // A stolen block first flies ballistically for 0.5 s, while life falls from
                    // 1.6 to 1.1.
                    if (d.steal && d.life < 1.1f)
                    {
                        // 1 - exp(-5 dt) closes the same share of the gap per second at any frame
                        // rate. Scale follows life, so the block shrinks to nothing as it arrives.
                        d.t.position = Vector3.Lerp(d.t.position, d.to, 1f - Mathf.Exp(-dt * 5f));
                        d.t.localScale = Vector3.one * Mathf.Clamp01(d.life);
                    }
                    else
                    {
                        const float grav = 20f;
                        d.v.y -= grav * dt;
                        Vector3 np = d.t.position + d.v * dt;
                        // Floor bounce at y = 0.4. Vertical speed reverses at 35% and horizontal
                        // speed and spin keep 60%, so a block falling at -10 leaves at +3.5.
                        if (np.y < 0.4f && d.v.y < 0f)
                        {
                            np.y = 0.4f;
                            d.v.y = -d.v.y * 0.35f;
                            d.v.x *= 0.6f; d.v.z *= 0.6f;
                            d.av *= 0.6f;
                        }
                        d.t.position = np;
                        d.t.rotation = Quaternion.Euler(d.av * dt) * d.t.rotation;
                        // Shrinks to zero over the last 0.5 s of life.
                        if (d.life < 0.5f) d.t.localScale = Vector3.one * Mathf.Clamp01(d.life * 2f);
                    }
                    if (d.life <= 0f) { Destroy(d.t.gameObject); debris.RemoveAt(i); }
                }
                for (int s = 0; s < seatN; s++)
                {
                    Tower t = towers[s];
                    // Spins the shield visual at 60 degrees per second from the global clock.
                    if (t != null && t.shield && t.shieldT != null)
                        t.shieldT.localRotation = Quaternion.Euler(0, Time.time * 60f, 0);
                }
            }

            /// <summary>
            /// Frames all towers when towerCam is on. Otherwise it returns false and leaves the
            /// default values in the out parameters.
            /// </summary>
            public bool CameraOverride(out Vector3 target, out float dist, out float pitch)
            {
                target = Vector3.zero; dist = QuickWait; pitch = 16f;
                if (!towerCam || towerRoot == null) return false;
                int maxH = 0;
                // Uses the largest built block count, not height units, at 0.5 per block.
                for (int s = 0; s < seatN; s++) { Tower t = towers[s]; if (t != null) maxH = Mathf.Max(maxH, t.built); }
                float towerTop = maxH * 0.5f + 3f;
                target = new Vector3(0f, Mathf.Max(3f, towerTop * 0.45f), 22f);
                // With 20 built blocks, towerTop is 13 and target y is max(3, 5.85) = 5.85. With 4
                // seats, dist is max(34, 20, 22.1) = 34.
                dist = Mathf.Max(34f, seatN * 5f, towerTop * 1.7f);
                pitch = 14f;
                return true;
            }

            public void DrawSeatRow(Rect r, int s)
            {
                Tower t = TowerOf(s);
                // Shows built height and, when blocks are planned, the extra in brackets, such as
                // 12 (+3). A seat with no tower shows 0.
                int built = t != null ? t.BuiltHeight : 0, planned = t != null ? t.Height - built : 0;
                TowerGlyph(new Rect(r.x, r.y + 2f, 16f, 18f), SeatColors[s]);
                Gui.Text(new Rect(r.x + 20f, r.y, 70f, 22f), planned > 0 ? (built + " (+" + planned + ")") : built.ToString(),
                    ItHook, Hex("ffe9b0"), TextAnchor.MiddleLeft, 1);
                LanternGlyph(new Rect(r.x + 96f, r.y + 2f, 12f, 18f), SeatColors[s]);
                Gui.Text(new Rect(r.x + 112f, r.y, 40f, 22f), OwnedCount(s).ToString(), ItSwap, SeatColors[s], TextAnchor.MiddleLeft, 1);
            }

            public string TopLine()
            {
                // A winHeight of zero or less means there is no instant-win height.
                if (m.winHeight <= 0)
                    return "Torre mais alta no fim vence  •  lanternas rendem blocos";
                return "Torre mais alta vence  •  quem chegar a " + m.winHeight + " de altura vence na hora";
            }
            public string ScoreText(int s)
            {
                // Reports full Height with planned blocks included, unlike the HUD rows, which
                // split built from planned.
                Tower t = TowerOf(s);
                return "altura " + (t != null ? t.Height : 0) + "  •  " + OwnedCount(s) + " casas";
            }

            public void DrawOverlay()
            {
                // Draws a floating tag above each valid seat's tower, and only in the board, intro
                // and final states.
                if (m.duelExt || towerRoot == null || m.cam == null) return;
                if (m.st != PSt.Board && m.st != PSt.Intro && m.st != PSt.Final) return;
                Camera cam = m.cam;
                int n = 0;
                for (int s = 0; s < seatN; s++)
                {
                    Tower t = towers[s];
                    if (t == null || t.plot == null || !m.ValidSeat(s)) continue;
                    Vector3 anchor = t.plot.position + Vector3.up * (VisHeight(t) + 2.9f);
                    Vector3 sp = cam.WorldToScreenPoint(anchor);
                    // Skips anchors behind the camera or nearer than 1 unit. Outside the tower
                    // camera and overview, it also skips those farther than 60.
                    if (sp.z < 1f) continue;
                    if (!towerCam && !m.overview && sp.z > 60f) continue;
                    // The y value flips because screen origin is bottom-left, then both axes
                    // divide by Gui.Scale to reach GUI units.
                    float sx = sp.x / Gui.Scale, sy = (Screen.height - sp.y) / Gui.Scale;
                    // Culls tags lying more than one tag size outside the GUI area.
                    if (sx < -TagW || sx > Gui.W + TagW || sy < -TagH || sy > Gui.H + TagH) continue;
                    tagPos[s] = new Vector2(sx, sy);
                    tagOrder[n++] = s;
                }
                if (n == 0) return;
                // Insertion sort of the n visible seats by tag x, from left to right.
                for (int i = 1; i < n; i++)
                {
                    int key = tagOrder[i];
                    int j = i - 1;
                    while (j >= 0 && tagPos[tagOrder[j]].x > tagPos[key].x) { tagOrder[j + 1] = tagOrder[j]; j--; }
                    tagOrder[j + 1] = key;
                }
                // Each tag is checked only against its left neighbour. If the two overlap, it is
                // lifted TagH + 6 above that neighbour, so a tight cluster stacks upward like
                // stairs.
                for (int i = 1; i < n; i++)
                {
                    Vector2 p = tagPos[tagOrder[i - 1]], c = tagPos[tagOrder[i]];
                    if (c.x - p.x < TagW + 6f && Mathf.Abs(c.y - p.y) < TagH + 4f)
                        tagPos[tagOrder[i]] = new Vector2(c.x, p.y - TagH - 6f);
                }
                for (int i = 0; i < n; i++)
                {
                    int s = tagOrder[i];
                    Tower t = towers[s];
                    PSeat ps = m.seats[s];
                    Color c = SeatColors[s];
                    // Centres the tag horizontally on its point, with its bottom edge on that
                    // point.
                    var rect = new Rect(
                        Mathf.Round(tagPos[s].x - TagW * 0.5f), Mathf.Round(tagPos[s].y - TagH), TagW, TagH);
                    Gui.RoundRect(rect, new Color(0.03f, 0.04f, 0.08f, 0.78f), 12f);
                    Gui.RoundFrame(rect, new Color(c.r, c.g, c.b, 0.9f), 1.5f, 12f);
                    var avatar = new Rect(rect.x + 5f, rect.y + 5f, 40f, 40f);
                    Gui.RoundRect(avatar, new Color(c.r * 0.4f, c.g * 0.4f, c.b * 0.4f, 0.95f), 20f);
                    var face = HeadPortraits.Get(SeatPortraitId(s), ps.look, null);
                    if (face != null) GUI.DrawTexture(new Rect(avatar.x + 2f, avatar.y + 2f, avatar.width - 4f, avatar.height - 4f),
                        face, ScaleMode.ScaleToFit, true);
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(rect.x + 52f, rect.y + 4f, TagW - 58f, 22f), ps.name, ItSwap, c, TextAnchor.MiddleLeft, 1);
                    Loc.Suspend = false;
                    TowerGlyph(new Rect(rect.x + 52f, rect.y + 28f, 12f, 16f), c);
                    // Same split as DrawSeatRow: built height units, plus planned units shown as
                    // +N.
                    int built = t.BuiltHeight, plan = t.Height - built;
                    Gui.Text(new Rect(rect.x + 70f, rect.y + 26f, 34f, 20f), built.ToString(), ItHook, Hex("ffe9b0"), TextAnchor.MiddleLeft, 1);
                    if (plan > 0)
                        Gui.Text(new Rect(rect.x + 104f, rect.y + 26f, TagH, 20f), "+" + plan, 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                    if (t.shield) Gui.Text(new Rect(rect.xMax - 40f, rect.y + 26f, 34f, 20f), "B", ItMeteor, Hex("7ad8ff"), TextAnchor.MiddleRight, 1);
                    Gui.Rect(new Rect(rect.center.x - 5f, rect.yMax, 10f, 4f), new Color(c.r, c.g, c.b, 0.9f));
                }
            }

            /// <summary>
            /// Three bands: a pale base on the lower 45%, a gold middle and a seat-coloured top.
            /// </summary>
            static void TowerGlyph(Rect r, Color c)
            {
                Gui.Rect(new Rect(r.x + 2f, r.y + r.height * 0.55f, r.width - 4f, r.height * 0.45f), new Color(0.85f, 0.82f, 0.75f));
                Gui.Rect(new Rect(r.x + 3f, r.y + r.height * 0.25f, r.width - 6f, r.height * StepTime), Hex("ffd23f"));
                Gui.Rect(new Rect(r.x + 4f, r.y, r.width - 8f, r.height * 0.25f), c);
            }
            static void LanternGlyph(Rect r, Color c)
            {
                Gui.Rect(new Rect(r.x + r.width * 0.4f, r.y + r.height * 0.45f, r.width * 0.2f, r.height * 0.55f), new Color(0.95f, 0.93f, 0.88f));
                Gui.RoundRect(new Rect(r.x, r.y, r.width, r.height * 0.45f), c, 3f);
            }

            /// <summary>
            /// Layout: a short count of owned lanterns, then a short index and a byte seat for
            /// each. Then comes a byte seat count, and for each seat a byte block count, a byte
            /// built count, a shield bool and one byte per block.
            /// </summary>
            public void Write(BinaryWriter w)
            {
                int owned = 0;
                for (int i = 0; i < owner.Length; i++) if (owner[i] >= 0) owned++;
                w.Write((short)owned);
                for (int i = 0; i < owner.Length; i++) if (owner[i] >= 0) { w.Write((short)i); w.Write((byte)owner[i]); }
                w.Write((byte)seatN);
                for (int s = 0; s < seatN; s++)
                {
                    Tower t = towers[s];
                    // The cap of 250 lets the count fit a byte, and built is clamped to the
                    // written count.
                    int c = t != null ? Mathf.Min(t.blocks.Count, 250) : 0;
                    w.Write((byte)c);
                    w.Write((byte)(t != null ? Mathf.Min(t.built, c) : 0));
                    w.Write(t != null && t.shield);
                    for (int i = 0; i < c; i++) w.Write(t.blocks[i]);
                }
            }
            public void Read(BinaryReader r)
            {
                int n = r.ReadInt16();
                // Marks the lanterns listed in this read. Any owned lantern not listed is cleared
                // to -1 afterwards.
                var live = new bool[owner.Length];
                for (int i = 0; i < n; i++)
                {
                    int li = r.ReadInt16(), sd = r.ReadByte();
                    // Out-of-range indices are still read, then ignored, so the stream stays
                    // aligned.
                    if (li >= 0 && li < owner.Length)
                    {
                        live[li] = true;
                        if (owner[li] != sd) { owner[li] = sd; RefreshLantern(li); }
                    }
                }
                for (int li = 0; li < owner.Length; li++)
                    if (!live[li] && owner[li] >= 0) { owner[li] = -1; RefreshLantern(li); }
                int k = r.ReadByte();
                for (int s = 0; s < k; s++)
                {
                    // Each record is read in full before any skip below, so the next seat starts
                    // at the right byte.
                    int c = r.ReadByte(), b = r.ReadByte();
                    bool sh = r.ReadBoolean();
                    byte[] arr = new byte[c];
                    for (int i = 0; i < c; i++) arr[i] = r.ReadByte();
                    Tower t = TowerOf(s);
                    if (t == null || s >= seatN) continue;
                    // A shield change goes through Apply with a PEv rather than a direct write to
                    // t.shield.
                    if (t.shield != sh) Apply(new PEv { t = 8, p = (byte)s, q = 4, a = (short)(sh ? 1 : 0) });
                    bool same = t.blocks.Count == c && t.built == b;
                    for (int i = 0; same && i < c; i++) if (t.blocks[i] != arr[i]) same = false;
                    if (same) { t.snapMiss = 0; continue; }
                    // A tower that is mid-animation is left alone, and its miss counter does not
                    // advance.
                    if (t.animFrom >= 0) continue;
                    // The first mismatch is tolerated and only a second in a row rebuilds. miss,
                    // match, miss never rebuilds, because the match resets the counter.
                    if (++t.snapMiss < 2) continue;
                    t.snapMiss = 0;
                    t.blocks.Clear();
                    for (int i = 0; i < c; i++) t.blocks.Add(arr[i]);
                    // built is clamped to the block count before SnapTower recreates the visuals
                    // without animation.
                    t.built = Mathf.Min(b, c);
                    SnapTower(t);
                }
            }
        }
    }
}
