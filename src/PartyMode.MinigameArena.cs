/*
 * Builds each round's minigame arena from a seed, runs its tile grids and pooled falling blocks
 * and crystals, picks player and bot looks, and applies the host's event stream to local state.
 * The host calls Emit, which packs a PEv, runs it through Apply at once and, when NetHost is set,
 * queues it in evOut so clients can replay the same event. Apply changes nothing until gameOn is
 * set. Item lookups split ids into three ranges: base items, goal items and Plus items. Awake and
 * OnDestroy keep the static instance I.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Unity.Netcode;
using Unity.Collections;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// In the editor the mode is offered even when Released is false.
        /// </summary>
        public static bool Available => Released || Application.isEditor;
        /// <summary>
        /// Needs both a live instance and its running flag, so it reads false before Awake and
        /// after OnDestroy.
        /// </summary>
        public static bool Active => I != null && I.running;

        static Color Hex(string h) { return VoxelFactory.Hex(h); }

        // ── arena do mini-jogo: reconstruída a cada rodada a partir da semente ──
        void BuildArena()
        {
            // Clears the previous arena first, so rebuilding every round does not stack old
            // geometry under root.
            DestroyArena();
            EnsureMats();
            // Seeding with mgSeed gives the same colour jitter and pillar heights for the same
            // seed, as long as the steps below use r in the same order.
            System.Random r = new System.Random(mgSeed);
            mgRoot = new GameObject("Minigame").transform;
            mgRoot.SetParent(root, false);
            mgRoot.position = ArenaOrigin;
            // Scratch list for the static boxes, sized ahead for a large arena. It lives only
            // until the mesh merge below and is nulled after it.
            boxes = new List<WorldGen.Box>(2500);
            // Defaults for a square arena. Each case below overrides the ones its layout needs.
            mgRound = false;
            mgHalf = 7f;
            mgRadius = 8f;
            mgCamDist = 24f;
            switch (mgId)
            {
                case 0:
                    Platform(r, 16f, Hex("e8e2f0"), Hex("d8cfe8"));
                    // Platform size 16 gives edges at ±8. mgHalf 7.4 sits just inside the rim.
                    mgHalf = 7.4f;
                    break;
                case 1:
                    // A 9 by 9 grid of 1.5 tiles: tileStart is -6, so tile centres run from -6 to
                    // 6 and their outer edges reach ±6.75.
                    BuildTiles(9, 1.5f, false);
                    mgHalf = 6.6f;
                    break;
                case 2:
                    RoundPlatform(r, 8.4f);
                    mgRound = true;
                    mgRadius = 8.2f;
                    mgCamDist = 25f;
                    zoneT = VoxelFactory.Pivot(mgRoot, Vector3.zero, "Circulo");
                    // Twenty thin markers on a ring of radius 2.3, parented to zoneT. The yaw of
                    // 90° minus the angle turns each marker's long x side along the ring's
                    // tangent.
                    for (int i = 0; i < 20; i++)
                    {
                        float ang = i / 20f * Mathf.PI * 2f;
                        VoxelFactory.Cube(zoneT, new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 2.3f, new Vector3(0.5f, 0.08f, 0.2f), Hex("ffe07a"), true, false, false, "v")
                            .transform.localRotation = Quaternion.Euler(0f, -ang * Mathf.Rad2Deg + 90f, 0f);
                    }
                    // The zone position and its shown position both start at the arena centre.
                    zonePos = zoneVis = Vector3.zero;
                    break;
                case 3:
                    Platform(r, 18f, Hex("7acb52"), Hex("6fbf4a"));
                    mgHalf = 8.4f;
                    mgCamDist = 27f;
                    break;
                case 4:
                    Platform(r, 14f, Hex("f4e6cc"), Hex("e8d8b8"));
                    mgHalf = 6.4f;
                    mgCamDist = 22f;
                    // Three overlapping boxes, each stretched along a different axis, form the
                    // bomb body. Then come a highlight, a fuse and a spark on top.
                    bombT = VoxelFactory.Pivot(mgRoot, Vector3.zero, "Bomba");
                    VoxelFactory.Cube(bombT, Vector3.zero, new Vector3(0.62f, 0.5f, 0.5f), Hex("3a2f5a"), false, false, true, "v");
                    VoxelFactory.Cube(bombT, Vector3.zero, new Vector3(0.5f, 0.62f, 0.5f), Hex("3a2f5a"), false, false, true, "v");
                    VoxelFactory.Cube(bombT, Vector3.zero, new Vector3(0.5f, 0.5f, 0.62f), Hex("3a2f5a"), false, false, true, "v");
                    VoxelFactory.Cube(bombT, new Vector3(0.12f, 0.12f, 0.26f), new Vector3(0.12f, 0.12f, 0.12f), Hex("ff7ac8"), true, false, false, "v");
                    VoxelFactory.Cube(bombT, new Vector3(0f, 0.42f, 0f), new Vector3(0.08f, 0.22f, 0.08f), Hex("c9a24a"), false, false, true, "v");
                    VoxelFactory.Cube(bombT, new Vector3(0f, 0.58f, 0f), new Vector3(0.14f, 0.14f, 0.14f), Hex("ffd23f"), true, false, false, "v");
                    // The bomb is built hidden and only appears once something activates it.
                    bombT.gameObject.SetActive(false);
                    break;
                case 5:
                    // A 6 by 6 grid of 2.2 tiles: tileStart is -5.5 and the outer edges reach
                    // ±6.6. The tiles start white because LayoutColors paints them.
                    BuildTiles(6, 2.2f, true);
                    mgHalf = 6.4f;
                    mgCamDist = 23f;
                    break;
            }
            // Decor runs after the case so it always draws from r at the same point, whichever
            // minigame is built.
            ArenaDecor(r);
            WorldGen.BuildBoxMeshChunked(mgRoot, "ArenaMalha", boxes, pLit, pGlow, false, 20f, false);
            // The list is dropped once merged, so Add and AddC calls outside a build have no list
            // here to fill.
            boxes = null;
        }

        void Platform(System.Random r, float size, Color c0, Color c1)
        {
            // Cells are 2 units wide and start at -half. The -0.01 keeps float drift from adding
            // an extra row. For example, size 16 gives x = -8, -6, … 6: eight cells per side, 64
            // in all.
            float half = size * 0.5f;
            for (float x = -half; x < half - 0.01f; x += 2f)
                for (float z = -half; z < half - 0.01f; z += 2f)
                {
                    // Parity of the cell's column plus row indices gives the checkerboard between
                    // c0 and c1.
                    bool even = (Mathf.RoundToInt((x + half) / 2f) + Mathf.RoundToInt((z + half) / 2f)) % 2 == 0;
                    Add(new Vector3(x, -1f, z), new Vector3(x + 2f, 0f, z + 2f), Jit(r, even ? c0 : c1, 0.02f), false);
                }
            Color rim = Hex("f2ece0");
            Color gold = Hex("e8c060");
            // Four rim walls 0.5 thick, from y -1 to 0.5. The front and back walls span the full
            // width with corners; the side walls fill only the gap between them, so no two walls
            // overlap.
            Add(new Vector3(-half - 0.5f, -1f, -half - 0.5f), new Vector3(half + 0.5f, 0.5f, -half), rim, false);
            Add(new Vector3(-half - 0.5f, -1f, half), new Vector3(half + 0.5f, 0.5f, half + 0.5f), rim, false);
            Add(new Vector3(-half - 0.5f, -1f, -half), new Vector3(-half, 0.5f, half), rim, false);
            Add(new Vector3(half, -1f, -half), new Vector3(half + 0.5f, 0.5f, half), rim, false);
            // i picks the corner signs: 0 (-,-), 1 (+,-), 2 (-,+), 3 (+,+). Each corner gets a
            // post at the middle of the rim's corner square, with a small gold cap on top.
            for (int i = 0; i < 4; i++)
            {
                float sx = i % 2 == 0 ? -1f : 1f;
                float sz = i < 2 ? -1f : 1f;
                AddC(new Vector3(sx * (half + 0.25f), 0.8f, sz * (half + 0.25f)), new Vector3(0.8f, 1.6f, 0.8f), rim, false);
                AddC(new Vector3(sx * (half + 0.25f), 1.75f, sz * (half + 0.25f)), new Vector3(0.5f, 0.3f, 0.5f), gold, true);
            }
        }

        void RoundPlatform(System.Random r, float radius)
        {
            Color ca = Hex("e8e2d4");
            Color cb = Hex("f2ece0");
            Color edge = Hex("e8c060");
            // A 0.7 grid over the bounding square. Only cells whose centre (offset by 0.35) lies
            // within radius are kept, which roughly traces a disc.
            for (float x = -radius; x < radius; x += 0.7f)
                for (float z = -radius; z < radius; z += 0.7f)
                {
                    float cx = x + 0.35f;
                    float cz = z + 0.35f;
                    float d = Mathf.Sqrt(cx * cx + cz * cz);
                    if (d > radius) continue;
                    // Cells in the outer 0.8 band get the edge colour. Inside it, rings 1.4 wide
                    // alternate. For example, d = 3.0 gives floor(3 / 1.4) = 2, which is even, so
                    // ca.
                    Add(new Vector3(x, -1.5f, z), new Vector3(x + 0.7f, 0f, z + 0.7f),
                        d > radius - 0.8f ? edge : Jit(r, Mathf.FloorToInt(d / 1.4f) % 2 == 0 ? ca : cb, 0.02f), false);
                }
            AddC(new Vector3(0f, -6f, 0f), new Vector3(4f, 9f, 4f), Hex("d8cfc0"), false);
        }

        void BuildTiles(int grid, float size, bool colored)
        {
            tileGrid = grid;
            tileSize = size;
            // Centres the grid on the origin: tile i sits at column i % grid and row i / grid,
            // offset from tileStart by size per step.
            tileStart = -(grid - 1) * size * 0.5f;
            int n = grid * grid;
            tiles = new Transform[n];
            tileR = new MeshRenderer[n];
            // Per-tile state, colour index and change time are plain arrays of length grid²,
            // shared with SetTile and LayoutColors.
            tileState = new byte[n];
            tileColor = new byte[n];
            tileT = new float[n];
            for (int i = 0; i < n; i++)
            {
                Color c = colored ? Color.white : (i % grid + i / grid) % 2 == 0 ? Hex("bfe8ff") : Hex("e8f4ff");
                // Cubes are 0.08 narrower than the pitch, which leaves visible seams between
                // tiles.
                GameObject go = VoxelFactory.Cube(mgRoot, new Vector3(tileStart + i % grid * size, -0.25f, tileStart + i / grid * size), new Vector3(size - 0.08f, 0.5f, size - 0.08f), c, false, false, true, "v");
                tiles[i] = go.transform;
                tileR[i] = go.GetComponent<MeshRenderer>();
            }
        }

        void SetTile(int idx, int state)
        {
            // Does nothing before BuildTiles has run, and for out-of-range indices.
            if (tiles == null || idx < 0 || idx >= tiles.Length) return;
            // State only moves forward. A repeat or lower state is ignored, so tileT keeps the
            // time of the first change to each level.
            if (tileState[idx] >= state) return;
            tileState[idx] = (byte)state;
            tileT[idx] = Time.time;
            // State 1 tints the tile and creaks. State 2 bursts. A jump from 0 straight to 2 skips
            // the tint.
            if (state == 1 && tileR[idx] != null) tileR[idx].sharedMaterial = VoxelFactory.Lit(Hex("ffb0a0"));
            if (state == 2 && tiles[idx] != null) Fx.Burst(tiles[idx].position + Vector3.up * 0.3f, Hex("bfe8ff"), 6, 4f, 0.14f, 0.4f);
            if (state == 1) Sfx.Play(Snd.Creak, 0.25f, 1.6f + UnityEngine.Random.Range(0f, 0.3f));
        }

        void LayoutColors(int seed)
        {
            if (tiles == null) return;
            // A seeded layout: the same seed gives the same colours on every peer.
            System.Random r = new System.Random(seed);
            for (int i = 0; i < tiles.Length; i++)
            {
                // r.Next(4) returns 0 to 3, which is the index into TileColors.
                tileColor[i] = (byte)r.Next(4);
                if (tileR[i] != null) tileR[i].sharedMaterial = VoxelFactory.Lit(TileColors[tileColor[i]]);
                // Also brings back any tile that was hidden, so a new layout restores the full
                // grid.
                if (tiles[i] != null && !tiles[i].gameObject.activeSelf) tiles[i].gameObject.SetActive(true);
            }
        }

        void ArenaDecor(System.Random r)
        {
            // A 140 by 140 slab far below the arena, from y -19 to -18.
            Add(new Vector3(-70f, -19f, -70f), new Vector3(70f, -18f, 70f), Hex("4aa8e0"), false);
            Color stone = Hex("f2ece0");
            Color gold = Hex("e8c060");
            for (int i = 0; i < 12; i++)
            {
                float ang = i / 12f * Mathf.PI * 2f;
                // Twelve pillars at 30° steps, alternating between radius 15 and 17.
                float dist = 15f + i % 2 * 2f;
                Vector3 p = new Vector3(Mathf.Cos(ang) * dist, 0f, Mathf.Sin(ang) * dist);
                // Drops pillars well in front of the arena. With these angles that is i = 8, 9 and
                // 10 (z of about -13, -17 and -13), so nine remain. Skipped pillars draw no height
                // from r.
                if (p.z < -9f) continue;
                float h = Rf(r, 4f, 8f);
                // Read as centre and size, the column runs from y -36 up to h, where the gold cap
                // sits.
                AddC(p + new Vector3(0f, h * 0.5f - 18f, 0f), new Vector3(1.2f, h + 36f, 1.2f), Jit(r, stone, 0.03f), false);
                AddC(p + new Vector3(0f, h, 0f), new Vector3(1.6f, 0.4f, 1.6f), gold, false);
                AddC(p + new Vector3(0f, h + 0.5f, 0f), new Vector3(0.5f, 0.5f, 0.5f), Hex("fff0a0"), true);
            }
        }

        // objetos do mini-jogo (0 bloco que cai, 1 cristal), reaproveitados de uma lista
        void SpawnMgObj(int kind, int val, Vector3 p, int id)
        {
            // Does nothing when no arena is built.
            if (mgRoot == null) return;
            MgObj o = null;
            // Reuses the first dead object of the same kind. Only when none is free does it build
            // a new one, which then stays in mgObjs for later spawns.
            for (int i = 0; i < mgObjs.Count; i++)
                if (!mgObjs[i].live && mgObjs[i].kind == kind) { o = mgObjs[i]; break; }
            if (o == null)
            {
                o = new MgObj { kind = kind };
                if (kind == 0)
                {
                    o.tr = VoxelFactory.Pivot(mgRoot, Vector3.zero, "Bloco");
                    VoxelFactory.Cube(o.tr, Vector3.zero, new Vector3(1.7f, 1.7f, 1.7f), Hex("b8a8e0"), false, false, true, "v");
                    VoxelFactory.Cube(o.tr, new Vector3(0f, 0.86f, 0f), new Vector3(1.2f, 0.04f, 1.2f), Hex("d8cfff"), true, false, false, "v");
                    // The block's shadow is a separate cube under mgRoot, not a child of the
                    // block.
                    o.shadow = VoxelFactory.Cube(mgRoot, Vector3.zero, Vector3.one, Hex("3a2f5a"), true, false, false, "v").transform;
                }
                else
                {
                    o.tr = VoxelFactory.Pivot(mgRoot, Vector3.zero, "Cristal");
                    VoxelFactory.Cube(o.tr, Vector3.zero, Vector3.one * 0.42f, Hex("8fe0ff"), true, false, false, "v");
                }
                mgObjs.Add(o);
            }
            // Every spawn resets identity, value, position, spawn time and the live, landed and
            // hit flags, whether the object is new or reused.
            o.id = id;
            o.val = val;
            o.p = p;
            o.t0 = Time.time;
            o.live = true;
            o.landed = false;
            o.hit = false;
            if (kind == 1)
            {
                MeshRenderer mr = o.tr.GetComponentInChildren<MeshRenderer>();
                // Crystals with val above 1 become gold and 1.3 times larger. Otherwise they are
                // cyan at normal scale.
                if (mr != null) mr.sharedMaterial = VoxelFactory.Unlit(val > 1 ? Hex("ffd23f") : Hex("8fe0ff"));
                o.tr.localScale = Vector3.one * (val > 1 ? 1.3f : 1f);
                o.tr.localPosition = new Vector3(p.x, 0.55f, p.z);
                // The burst is placed in world space as ArenaOrigin + p, matching where mgRoot was
                // placed.
                Fx.Burst(ArenaOrigin + p + Vector3.up * 0.4f, val > 1 ? Hex("ffd23f") : Hex("8fe0ff"), 6, 3f, 0.1f, 0.35f);
            }
            else o.tr.localPosition = new Vector3(p.x, 15f, p.z);
            o.tr.gameObject.SetActive(true);
            if (o.shadow != null) o.shadow.gameObject.SetActive(true);
        }

        // ── party: visual dos jogadores ──
        static int Looks => SurvivorsMode.ClassicChars.Length;
        /// <summary>
        /// Out-of-range indices clamp to the first or last classic character.
        /// </summary>
        static SurvivorsCharacter LookOf(int ch) { return SurvivorsMode.ClassicChars[Mathf.Clamp(ch, 0, SurvivorsMode.ClassicChars.Length - 1)]; }
        /// <summary>
        /// Negative indices count as 0. Seat ids use a separate base, so they cannot collide with
        /// character ids below 0x10000.
        /// </summary>
        static uint PortraitId(int ch) { return 0xC5B00000u + (uint)Mathf.Max(0, ch); }
        static uint SeatPortraitId(int seat) { return 0xC5B10000u + (uint)Mathf.Max(0, seat); }

        /// <summary>
        /// Order of choice: the current world save's look if a character was created, then the
        /// profile's look, then a random look. Saved looks are returned through Clone().
        /// </summary>
        static CharacterLook MyLook()
        {
            WorldSave ws = WorldSave.Current;
            if (ws != null && ws.charCreated && ws.look != null) return ws.look.Clone();
            Profile pr = Profile.Current;
            if (pr == null || pr.look == null) return CharacterLook.Random();
            return pr.look.Clone();
        }

        /// <summary>
        /// Deterministic per seed and seat, so peers sharing the seed build the same bot. For
        /// example, seed 5 and seat 2 seed the generator with 155 + 15838 + 17 = 16010.
        /// </summary>
        static CharacterLook BotLook(int seed, int seat) { return CharacterLook.RandomAny(new System.Random(seed * 31 + seat * 7919 + 17)); }

        // ── party: consultas e nome/preço/cor de cada item (Base abaixo de 9, objetivo de 9 a 11, Plus a partir de 12) ──
        string ItemName(int it)
        {
            if (it < 12)
            {
                // Ids below 9 index the base tables, and negative ids clamp to 0. Ids 9 to 11 go
                // to goal with index 0 to 2. Ids 12 and up go to the Plus tables.
                if (it < 9) return ItemNames[Mathf.Clamp(it, 0, 8)];
                return goal == null ? "?" : goal.ItemName(it - 9);
            }
            return PlusItemName(it);
        }

        string ItemDesc(int it)
        {
            if (it < 12)
            {
                if (it < 9) return ItemDescs[Mathf.Clamp(it, 0, 8)];
                return goal == null ? "" : goal.ItemDesc(it - 9);
            }
            return PlusItemDesc(it);
        }

        Color ItemColor(int it)
        {
            if (it < 12)
            {
                if (it < 9) return ItemColorsBase[Mathf.Clamp(it, 0, 8)];
                return goal == null ? Color.white : goal.ItemColor(it - 9);
            }
            return PlusItemColor(it);
        }

        /// <summary>
        /// The price table covers 0 to 11, so goal items share it. Only Plus items use PlusPrice.
        /// </summary>
        static int ItemPrice(int it) { return it < 12 ? ItemPrices[Mathf.Clamp(it, 0, 11)] : PlusPrice(it); }

        /// <summary>
        /// True for item 2, for items whose PlAim is 1, or for goal items when goal says so.
        /// &amp;&amp; binds tighter than ||, so the goal check stays grouped.
        /// </summary>
        bool ItemNeedsTarget(int it) { return it == 2 || PlAim(it) == 1 || it >= 9 && it < 12 && goal != null && goal.ItemNeedsTarget(it - 9); }

        // ── party: eventos do host (aplicados aqui e enviados aos clientes) ──
        void Emit(byte t, int p = 0, int q = 0, int a = 0, int b = 0, int c = 0, string s = null)
        {
            // Only the host side creates events. Others receive them and call Apply.
            if (!IsHostSide) return;
            PEv e = new PEv
            {
                t = t,
                p = (byte)Mathf.Clamp(p, 0, 255),
                q = (byte)Mathf.Clamp(q, 0, 255),
                a = (short)Mathf.Clamp(a, short.MinValue, short.MaxValue),
                b = (short)Mathf.Clamp(b, short.MinValue, short.MaxValue),
                c = c,
                s = s
            };
            // The host applies each event before queuing it, so host and clients run the same
            // Apply code.
            Apply(e);
            if (NetHost) evOut.Add(e);
        }

        /// <summary>
        /// Event 20: the seat goes in p, the colour index in q and the text in s.
        /// </summary>
        void Toast(int seat, int color, string text) { Emit(20, seat, color, 0, 0, 0, text); }

        /// <summary>
        /// Event 21: the duration in tenths of a second goes in c (2.2 s becomes 22). Title and
        /// subtitle are joined with a newline that Apply splits on.
        /// </summary>
        void Banner(int color, float seconds, string title, string sub) { Emit(21, color, 0, 0, 0, Mathf.RoundToInt(seconds * 10f), title + "\n" + sub); }

        bool ValidSeat(int s) { return s >= 0 && s < seatCount && seats[s] != null; }

        void Apply(PEv e)
        {
            // Events are dropped while no game is on.
            if (!gameOn) return;
            int p = e.p;
            switch (e.t)
            {
                case 1:
                    // The state code is clamped to 0 to 10 before casting to PSt.
                    st = (PSt)Mathf.Clamp(p, 0, 10);
                    if (st == PSt.Board) Sfx.PlayMusic(BoardMusic);
                    if (st == PSt.Final) { finalStep = 0; Sfx.PlayMusic(Music.Tavern); }
                    break;
                case 2:
                    round = e.a;
                    maxRounds = Mathf.Max(1, e.b);
                    // With maxRounds of at least 5, the last three rounds show the final-stretch
                    // subtitle. For example, maxRounds 10 gives rounds 8, 9 and 10.
                    PBanner("RODADA " + round + " / " + maxRounds, round > maxRounds - 3 && maxRounds >= 5 ? "reta final: casas azuis e vermelhas valem o dobro" : "", Gui.Accent, 2.2f);
                    Sfx.Play(Snd.Gong, 0.6f, 1.2f);
                    break;
                case 3:
                    if (!ValidSeat(p)) break;
                    turnSeat = p;
                    overview = false;
                    // A new turn clears every seat's remaining moves.
                    for (int i = 0; i < seatCount; i++) seats[i].moveLeft = -1;
                    // Only a local human gets the "your turn" banner. Bots and remote seats just
                    // get a blink sound.
                    if (p == mySeat && !seats[p].bot)
                    {
                        PBanner("SUA VEZ!", "jogue o dado ou use um item", SeatColors[p], 1.6f);
                        Sfx.Play(Snd.Enter, 0.7f, 1.1f);
                    }
                    else Sfx.Play(Snd.Blink, 0.4f, 1.3f);
                    break;
                case 4:
                    askKind = e.q;
                    askSeat = p;
                    askA = e.a;
                    askB = e.b;
                    askC = e.c;
                    // A new prompt resets the sent flag and the UI pick state, so a stale choice
                    // cannot carry over.
                    askSent = false;
                    askShownT = Time.unscaledTime;
                    uiPickSlot = -1;
                    uiPickMode = 0;
                    break;
                case 5:
                    if (ValidSeat(p)) StartRollFx(p, e.q, e.a, e.b);
                    break;
                case 6:
                    // One hop of a move. a is the new space and b is the number of moves left
                    // after it.
                    if (ValidSeat(p) && e.a >= 0 && e.a < spaces.Count)
                    {
                        seats[p].space = e.a;
                        seats[p].steps++;
                        seats[p].moveLeft = e.b;
                        seats[p].pawn?.HopTo(SpotPos(e.a, p));
                        Sfx.Play(Snd.Land, 0.25f, 1.4f + UnityEngine.Random.Range(0f, 0.2f));
                    }
                    break;
                case 7:
                    if (ValidSeat(p))
                    {
                        PSeat s = seats[p];
                        // c carries the absolute coin total. a is the change shown, and b = 1 adds
                        // a gain to coinsEarned.
                        s.coins = Mathf.Max(0, e.c);
                        if (e.b == 1 && e.a > 0) s.coinsEarned += e.a;
                        if (e.a != 0 && s.pawn != null)
                        {
                            Fx.Text((e.a > 0 ? "+" : "") + e.a + " moedas", s.pawn.Head, e.a > 0 ? Hex("ffd23f") : Hex("ff6a5a"), 1.1f, 1.3f);
                            Sfx.Play(e.a > 0 ? Snd.Coin : Snd.CoinLoss, 0.45f, e.a > 0 ? 1.3f : 0.8f, 0.06f);
                        }
                    }
                    break;
                case 8:
                    goal?.Apply(e);
                    break;
                case 10:
                    if (ValidSeat(p))
                    {
                        // Hearts are clamped to 0 to 5. The sign of b picks the damage or heal
                        // effects.
                        seats[p].hp = Mathf.Clamp(e.a, 0, 5);
                        if (seats[p].pawn != null)
                        {
                            if (e.b < 0)
                            {
                                seats[p].pawn.stunT = 0.6f;
                                Fx.Burst(seats[p].pawn.Head, Hex("ff7a8a"), 10, 5f, 0.14f, 0.5f);
                                Fx.Text(e.b + " coração", seats[p].pawn.Head, Hex("ff6a7a"), 1.1f, 1.3f);
                                Sfx.Play(Snd.Hit, 0.5f, 1.2f, 0.06f);
                            }
                            else if (e.b > 0)
                            {
                                Fx.Text("+" + e.b + " corações", seats[p].pawn.Head, Hex("ff9ac8"), 1.1f, 1.3f);
                                Sfx.Play(Snd.Heal, 0.5f, 1.2f);
                            }
                        }
                    }
                    break;
                case 11:
                    if (ValidSeat(p))
                    {
                        PSeat s = seats[p];
                        // Knockout: b coins are added to the pile on space a. Then the seat resets
                        // to 5 hearts on space 0 and is placed back at the start.
                        int sp = Mathf.Clamp(e.a, 0, spaces.Count - 1);
                        s.coins = Mathf.Max(0, e.c);
                        if (e.b > 0) { pile[sp] += e.b; RefreshPile(sp); }
                        s.hp = 5;
                        s.space = 0;
                        s.moveLeft = -1;
                        if (s.pawn != null)
                        {
                            Vector3 at = s.pawn.root.position;
                            Fx.Burst(at + Vector3.up, Hex("ffffff"), 22, 8f, 0.2f, 0.8f);
                            Fx.Burst(at + Vector3.up, Hex("ffd23f"), Mathf.Clamp(e.b, 4, 20), 6f, 0.14f, 0.9f);
                            Fx.Text("NOCAUTE! Volta para o Início", s.pawn.Head, Hex("ff8a7a"), 1.3f, 2f);
                            s.pawn.Place(SpotPos(0, p));
                            s.pawn.stunT = 1.2f;
                        }
                        Sfx.Play(Snd.Poof, 0.8f, 0.9f);
                    }
                    break;
                case 12:
                    if (ValidSeat(p) && e.a >= 0 && e.a < 3)
                    {
                        // The item id in q goes into slot a. Slots outside 0 to 2 are ignored.
                        seats[p].items[e.a] = e.q;
                        if (seats[p].pawn != null)
                        {
                            Fx.Text("+ " + ItemName(e.q), seats[p].pawn.Head, ItemColor(e.q), 1.1f, 1.6f);
                            Sfx.Play(Snd.Loot, 0.5f, 1.2f);
                            ItemGetFx(p, e.q);
                        }
                    }
                    break;
                case 13:
                    if (ValidSeat(p))
                    {
                        // Clears slot b when it is valid. The use effect plays even when it is
                        // not.
                        if (e.b >= 0 && e.b < 3) seats[p].items[e.b] = -1;
                        ItemUseFx(p, Mathf.Clamp(e.q, 0, 24), e.a);
                    }
                    break;
                case 120:
                    ApplyPlus(e);
                    break;
                case 33:
                    ApplyMap(e);
                    break;
                case 14:
                    if (ValidSeat(p))
                    {
                        seats[p].shield = e.q == 1;
                        if (seats[p].pawn != null)
                        {
                            if (e.q == 1) Fx.Ring(seats[p].pawn.root.position, 0.6f, Hex("7ad8ff"), 24, 4f, 0.15f, 0.3f, 0.45f);
                            if (e.a == 1)
                            {
                                Fx.Text("Bloqueado pela bolha!", seats[p].pawn.Head, Hex("7ad8ff"), 1.2f, 1.6f);
                                Fx.Burst(seats[p].pawn.Head, Hex("bdf0ff"), 18, 6f, 0.14f, 0.6f);
                                Sfx.Play(Snd.Splash, 0.5f, 1.4f);
                            }
                        }
                    }
                    break;
                case 15:
                    if (e.a >= 0 && e.a < spaces.Count)
                    {
                        // p = 255 marks removal: the owner becomes -1 and the space bursts instead
                        // of creaking.
                        trapOwner[e.a] = p == 255 ? -1 : p;
                        RefreshTrap(e.a);
                        if (p != 255) Sfx.Play(Snd.Creak, 0.5f, 1.3f);
                        else
                        {
                            Fx.Burst(spaces[e.a].pos + Vector3.up, Hex("ff9a3c"), 14, 7f, 0.14f, 0.6f);
                            Sfx.Play(Snd.Counter, 0.6f, 1.2f);
                        }
                    }
                    break;
                case 16:
                    if (e.a >= 0 && e.a < spaces.Count)
                    {
                        // Sets the pile to the absolute count in c, not a change.
                        pile[e.a] = Mathf.Max(0, e.c);
                        RefreshPile(e.a);
                    }
                    break;
                case 17:
                    if (ValidSeat(p) && e.a >= 0 && e.a < spaces.Count)
                    {
                        seats[p].space = e.a;
                        if (seats[p].pawn != null)
                        {
                            Fx.Burst(seats[p].pawn.root.position + Vector3.up, Hex("8fe0ff"), 18, 6f, 0.14f, 0.6f);
                            seats[p].pawn.Place(SpotPos(e.a, p));
                            Fx.Pillar(seats[p].pawn.root.position, Hex("8fe0ff"), 6f, 1f, 0.6f);
                        }
                        Sfx.Play(Snd.Portal, 0.6f, 1.1f);
                    }
                    break;
                case 18:
                    // troca de lugar entre dois jogadores
                    if (ValidSeat(p) && ValidSeat(e.q))
                    {
                        PSeat sx = seats[p], sy = seats[e.q];
                        // Swaps the board spaces first, so each pawn is placed on its new spot.
                        int tmp = sx.space; sx.space = sy.space; sy.space = tmp;
                        if (sx.pawn != null) { Fx.Burst(sx.pawn.root.position + Vector3.up, sx.color, 14, 6f, 0.14f, 0.6f); sx.pawn.Place(SpotPos(sx.space, p)); }
                        if (sy.pawn != null) { Fx.Burst(sy.pawn.root.position + Vector3.up, sy.color, 14, 6f, 0.14f, 0.6f); sy.pawn.Place(SpotPos(sy.space, e.q)); }
                        Sfx.Play(Snd.Portal, 0.6f, 1.3f);
                    }
                    break;
                case 20:
                    AddToast(e.s, TextColors[Mathf.Clamp(e.q, 0, TextColors.Length - 1)]);
                    break;
                case 21:
                    {
                        // Splits at the first newline only, so a newline in the title moves the
                        // rest into the subtitle. The duration is restored from tenths, with a
                        // floor of 0.5 s.
                        string full = e.s ?? "";
                        int nl = full.IndexOf('\n');
                        string title = nl >= 0 ? full.Substring(0, nl) : full;
                        string sub = nl >= 0 ? full.Substring(nl + 1) : "";
                        PBanner(title, sub, TextColors[Mathf.Clamp(p, 0, TextColors.Length - 1)], Mathf.Max(0.5f, e.c / 10f));
                        break;
                    }
                case 22:
                    if (ValidSeat(p))
                    {
                        seats[p].bot = true;
                        seats[p].owner = NoOwner;
                        // The suffix is added once, even if the takeover event repeats.
                        if (!seats[p].name.EndsWith(" (bot)")) seats[p].name += " (bot)";
                        AddToast(seats[p].name + ": um bot assumiu o lugar", TextColors[1]);
                    }
                    break;
                case 25:
                    if (ValidSeat(p)) LandFx(p, e.q);
                    break;
                case 24:
                    finalStep = 1;
                    // Enters the podium step with the finishing order packed into c.
                    finalOrderPacked = e.c;
                    StartPodium();
                    break;
                default:
                    // Codes 40 and up go to the minigame handler. Lower codes with no case are
                    // ignored.
                    if (e.t >= 40) ApplyMg(e);
                    break;
            }
        }

        void AddToast(string text, Color c)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Keeps at most six toasts by dropping the oldest.
            if (toasts.Count >= 6) toasts.RemoveAt(0);
            toasts.Add(new PToast { text = text, color = c, t = Time.unscaledTime });
        }

        void CelebrateFx(int s, string text)
        {
            if (!ValidSeat(s) || seats[s].pawn == null) return;
            Vector3 at = seats[s].pawn.root.position;
            Fx.Pillar(at, Hex("ffd23f"), 9f, 1.2f, 0.9f);
            Fx.Burst(at + Vector3.up * 2f, Hex("ffe07a"), 24, 7f, 0.16f, 0.9f);
            Fx.Text(text, seats[s].pawn.Head + Vector3.up * 0.4f, Hex("ffd23f"), 1.6f, 2f);
            // Pose 1 holds until cheerUntil, 2.2 s from now.
            seats[s].pawn.pose = 1;
            cheerUntil[s] = Time.time + 2.2f;
            Sfx.Play(Snd.Victory, 0.7f, 1.1f);
        }

        void Awake() { I = this; }

        void OnDestroy()
        {
            // Shuts the network down before the instance reference is cleared.
            NetShutdown(true, false);
            if (I == this) I = null;
        }
    }
}
