/*
 * Runs the bag_pombo character's passive each frame: timed piles on the ground that slow enemies,
 * and orbiting fans that slap the nearest foe. BagSpawnFans adds those fans. BagCorruptLook turns
 * ordinary enemies into a larger purple variant and keeps one tinted copy per source material. The
 * rest builds oversized themed scenery. GiantSpot picks a random free, flat base. Each builder
 * lays boxes through GB, which turns local offsets and sizes by a quarter-turn index before
 * handing them to AddC and, for solid parts, AddCol. BagGiants chooses builders by BagTheme, and
 * ChurrascoGiants serves theme 0.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---------- passiva do Presentinho (bag_pombo) ----------
        // A cada 4 segundos correndo ele larga uma pilha de pacotinhos — presentinhos —
        // que ficam ali no chão um tempo. Inimigo que pisa na pilha fica lento.
        void BagPassive(float dt)
        {
            // Without a player, nothing is ticked this frame: no items, no piles and no fans.
            if (player == null)
                return;
            BagItemsTick(dt);
            Vector3 here = player.transform.position;
            // rolling is false while dead or downed. It stops pile drops and also dismisses every
            // fan further down.
            bool rolling = player.IsAlive && !downed;
            // Only bag_pombo drops piles, but the pile and fan lists below are aged whatever the
            // character is.
            if (rolling && Char.id == "bag_pombo")
            {
                // The timer keeps falling while the player stands still, so after a pause the next
                // pile drops on the first frame of movement.
                bagSplatT -= dt;
                // This tests the squared input length against 0.2, which is a stick push of about
                // 0.45.
                bool chegando = player.cmd.move.sqrMagnitude > 0.2f;  // larga só ao correr
                if (bagSplatT <= 0f && chegando)
                {
                    bagSplatT = 4f;
                    // The pile lands 0.8 units behind the facing direction, 0.04 above the ground
                    // height at that point.
                    Vector3 pp = here - Combat.Flat(player.facing).normalized * 0.8f;
                    pp.y = GroundY(pp.x, pp.z) + 0.04f;
                    // life 4 equals the drop interval, so while running steadily one pile usually
                    // expires about when the next lands.
                    BagSplat bs = new BagSplat { p = pp, life = 4f };
                    // Without root no visuals are built, but the pile still joins the list and
                    // still slows enemies.
                    if (root != null)
                    {
                        // O pacotinho espalhado no chão: uma base chata larga, uma segunda camada por cima e uma mancha cinza.
                        bs.t = VoxelFactory.Pivot(root, pp, "Presentinho");
                        VoxelFactory.Cube(bs.t, Vector3.zero, new Vector3(1.4f, 0.03f, 1.2f),
                            new Color(0.96f, 0.96f, 0.92f), false, false, false, "v");
                        VoxelFactory.Cube(bs.t, new Vector3(0.3f, 0.01f, -0.2f), new Vector3(0.6f, 0.03f, 0.5f),
                            new Color(0.98f, 0.98f, 0.96f), false, false, false, "v");
                        VoxelFactory.Cube(bs.t, new Vector3(-0.1f, 0.02f, 0.1f), new Vector3(0.4f, 0.03f, 0.35f),
                            new Color(0.55f, 0.55f, 0.5f), false, false, false, "v");
                    }
                    bagSplats.Add(bs);
                    Sfx.Play(Snd.Pop, 0.35f, 0.7f, 0.06f);
                    // The apology bubble has a 25% chance per drop.
                    if (UnityEngine.Random.value < 0.25f)
                        BagFx.Say(player.transform, "Ops! Desculpa.", Char.color, 1.2f, 2.7f, false);
                }
            }
            // Pilhas de presentinho: inimigo que pisa fica lento.
            for (int i = bagSplats.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that RemoveAt does not skip the entry after a removed
                // one.
                BagSplat bs = bagSplats[i];
                bs.life -= dt;
                if (bs.life <= 0f)
                {
                    if (bs.t != null)
                        Destroy(bs.t.gameObject);
                    bagSplats.RemoveAt(i);
                    continue;
                }
                // Every live pile tests every enemy each frame. A squared distance of 2.6 is a
                // radius of about 1.6 units, and remote mobs are ignored.
                foreach (Fighter e in Combat.Enemies(player))
                {
                    Vector3 dp = Combat.Flat(e.transform.position - bs.p);
                    // Slow is called again on every frame the enemy stays inside the radius.
                    if (dp.sqrMagnitude <= 2.6f && !e.remoteMob)
                        e.Slow(1.2f);
                }
            }
            // Fãs: seguem o pombo; a cada 0,9s dão um tapa no inimigo mais perto.
            for (int i = bagFans.Count - 1; i >= 0; i--)
            {
                BagFan bf = bagFans[i];
                bf.life -= dt;
                // A fan is dismissed when its life runs out, its transform is gone, or the player
                // stops rolling. A null transform skips both the burst and Destroy.
                if (bf.life <= 0f || bf.t == null || !rolling)
                {
                    if (bf.t != null)
                    {
                        Fx.Burst(bf.t.position, new Color(0.4f, 1f, 0.84f), 8, 4f, 0.1f, 0.4f, 6f, 0.6f);
                        Destroy(bf.t.gameObject);
                    }
                    bagFans.RemoveAt(i);
                    continue;
                }
                // Fans are spread evenly on a circle of radius 2 that turns at 1.6 rad/s, so four
                // fans sit 90° apart. Index i shifts after a removal, so the remaining fans
                // re-space themselves.
                float ang = Time.time * 1.6f + i * (Mathf.PI * 2f / Mathf.Max(1, bagFans.Count));
                Vector3 want = here + new Vector3(Mathf.Cos(ang) * 2.0f, 0f, Mathf.Sin(ang) * 2.0f);
                bf.atkT -= dt;
                Fighter best = null;
                // atkT stays at or below zero until a target is found, so a fan with nobody near
                // searches again every frame.
                if (bf.atkT <= 0f)
                {
                    // The 25 is squared, so only enemies within 5 units of the fan count as
                    // candidates, measured in full 3D.
                    float bd = 25f;
                    foreach (Fighter e in Combat.Enemies(player))
                    {
                        Vector3 d = e.transform.position - bf.pos;
                        float dd = d.sqrMagnitude;
                        if (dd < bd) { bd = dd; best = e; }
                    }
                    if (best != null)
                    {
                        bf.atkT = 0.9f;
                        // The fan snaps to a point 0.6 units short of the target, on the line from
                        // its old position.
                        bf.pos = best.transform.position - Combat.Flat(best.transform.position - bf.pos).normalized * 0.6f;
                        bf.hop = 1.0f;   // ri e dá tapa: encosta do lado do alvo na hora
                        // The hit lands on everything within 1.3 of the target, not only the
                        // target itself.
                        Combat.Radial(player, best.transform.position, 1.3f,
                            new HitInfo { attacker = player, damage = PassiveDmg(6f),
                                stun = 0.15f, fxColor = new Color(0.4f, 1f, 0.84f) }, 4f);
                        if (UnityEngine.Random.value < 0.3f)
                            Sfx.Play(Snd.Squeak, 0.35f, UnityEngine.Random.Range(1.0f, 1.3f), 0.06f);
                    }
                }
                // On an attack frame the snapped position is kept. Otherwise the fan closes about
                // 4·dt of the gap to its orbit slot each frame.
                if (best == null)
                    bf.pos = Vector3.Lerp(bf.pos, want, Mathf.Clamp01(dt * 4f));  // só segue sem alvo na mira
                // hop falls from 1 to 0 in about a third of a second.
                bf.hop = Mathf.Max(0f, bf.hop - dt * 3f);   // cai de volta
                float gy = GroundY(bf.pos.x, bf.pos.z);
                // anda balançando e dando uma saltadinha; a saltada (hop) faz ele arrancar no ataque
                float hopArc = Mathf.Sin(bf.hop * Mathf.PI) * 0.8f;
                // Height is ground, plus a bob of up to 0.25, plus hopArc. hopArc is
                // sin(hop·π)·0.8, which is zero at hop 1 and at hop 0. It peaks at 0.8 when hop is
                // 0.5, about 0.17 s after the slap.
                bf.t.position = new Vector3(bf.pos.x, gy + Mathf.Abs(Mathf.Sin(Time.time * 9f + i)) * 0.25f + hopArc, bf.pos.z);
                // A squash of 1.08 gives scale (1.08, 0.92, 1.08), so the height shrinks as the
                // width grows.
                float squash = 1f + Mathf.Sin(Time.time * 18f + i) * 0.08f;
                bf.t.localScale = new Vector3(squash, 2f - squash, squash);
                Vector3 face = Combat.Flat(here - bf.t.position);
                // The minimum length avoids calling LookRotation with a near-zero vector when the
                // fan stands on the player.
                if (face.sqrMagnitude > 0.01f)
                    bf.t.rotation = Quaternion.LookRotation(face);
            }
        }

        /// <summary>Chama n fãs em volta do jogador; no máximo 4 por vez.</summary>
        public void BagSpawnFans(int n)
        {
            // Without root there is nothing to parent the model to, so nothing spawns and no sound
            // plays.
            if (player == null || root == null) return;
            for (int q = 0; q < n; q++)
            {
                // Once four fans exist, each further request resets the first entry's life to 25
                // instead of adding one. Fans are appended and removed with RemoveAt, so index 0
                // is the longest-lived fan.
                if (bagFans.Count >= 4)
                {
                    bagFans[0].life = 25f;  // cheio: renova o mais velho
                    continue;
                }
                Vector3 ppos = player.transform.position;
                Transform ft = VoxelFactory.Pivot(root, ppos, "Fa");
                // os fãs: corpinho, cabeça, olhinhos e uma plaquinha num palito.
                Color c = Color.HSVToRGB(UnityEngine.Random.Range(0.35f, 0.55f), 0.55f, 1f);
                VoxelFactory.Cube(ft, new Vector3(0f, 0.22f, 0f), new Vector3(0.48f, 0.4f, 0.44f), c, false, false, false, "v");
                VoxelFactory.Cube(ft, new Vector3(0f, 0.44f, 0f), new Vector3(0.3f, 0.12f, 0.28f),
                    Color.Lerp(c, Color.white, 0.3f), false, false, false, "v");
                // The two offsets mirror each eye and its small highlight cube across the centre.
                foreach (float ex in new float[] { -0.09f, 0.09f })
                {
                    VoxelFactory.Cube(ft, new Vector3(ex, 0.27f, 0.22f), new Vector3(0.08f, 0.11f, 0.02f),
                        new Color(0.08f, 0.06f, 0.1f), false, false, false, "v");
                    VoxelFactory.Cube(ft, new Vector3(ex - 0.015f, 0.3f, 0.232f), new Vector3(0.03f, 0.03f, 0.01f),
                        Color.white, true, false, false, "v");
                }
                VoxelFactory.Cube(ft, new Vector3(0.22f, 0.62f, 0.05f), new Vector3(0.03f, 0.4f, 0.03f),
                    new Color(0.5f, 0.35f, 0.2f), false, false, false, "v");
                VoxelFactory.Cube(ft, new Vector3(0.22f, 0.86f, 0.06f), new Vector3(0.24f, 0.18f, 0.03f),
                    Color.white, false, false, false, "v");
                VoxelFactory.Cube(ft, new Vector3(0.22f, 0.86f, 0.08f), new Vector3(0.1f, 0.08f, 0.01f),
                    new Color(1f, 0.3f, 0.5f), true, false, false, "v");
                // A new fan starts at a random point within 2 units of the player and makes its
                // first attack after 0.5 s.
                Vector2 rr = UnityEngine.Random.insideUnitCircle * 2f;
                bagFans.Add(new BagFan { t = ft, life = 25f, pos = ppos + new Vector3(rr.x, 0f, rr.y), atkT = 0.5f });
                Fx.Burst(ppos + Vector3.up, c, 10, 5f, 0.1f, 0.5f, 4f, 0.6f);
            }
            // The sound and message play once per call whenever n is positive, even when every
            // request only renewed an existing fan.
            if (n > 0)
            {
                Sfx.Play(Snd.Tada, 0.5f, 1.3f, 0.06f);
                BagFx.Say(player.transform, n > 1 ? "Chegaram os fãs!!" : "Um fã novo!", Char.color, 1.4f, 2.7f, false);
            }
        }

        void BagOnBasic()
        {
        }

        // ====================== BAG ROXO — inimigos da rua corrompidos ======================

        /// <summary>Deixa um inimigo comum roxo e maior (corrompido).</summary>
        static void BagCorruptLook(Fighter f)
        {
            // Bosses are never corrupted.
            if (f == null || f.model == null || f.isBoss) return;
            // The sparkle component doubles as the corrupted marker. A second call returns here,
            // so scale and radius are not multiplied again.
            if (f.GetComponent<BagPurpleSparkle>() != null) return;
            CharacterModel m = f.model;
            if (m.renderers != null)
                foreach (Renderer r in m.renderers)
                {
                    if (r == null) continue;
                    // The renderer's sharedMaterial is swapped for the purple copy.
                    Material mt = r.sharedMaterial;
                    // Materials without _Color keep their look.
                    if (mt == null || !mt.HasProperty("_Color")) continue;
                    r.sharedMaterial = PurpleOf(mt);   // material roxo em cache por material de origem
                }
            // Model scale and bodyRadius grow by the same factor, so the collision size follows
            // the bigger look.
            if (m.root != null) m.root.localScale *= BagCorruptScale;
            f.bodyRadius *= BagCorruptScale;
            // The prefix check stops "Roxo: " being added twice.
            if (!f.displayName.StartsWith("Roxo")) f.displayName = "Roxo: " + f.displayName;
            f.gameObject.AddComponent<BagPurpleSparkle>().f = f;
        }

        static Material PurpleOf(Material src)
        {
            // The key is the hash of the source material's entity id, so all renderers sharing a
            // material share one purple copy.
            int k = src.GetEntityId().GetHashCode();
            // A cached material that Unity has destroyed compares equal to null, so it is rebuilt.
            if (bagPurpleMats.TryGetValue(k, out Material mt) && mt != null) return mt;
            // Past 600 entries the whole dictionary is emptied and then refilled on demand.
            if (bagPurpleMats.Count > 600) bagPurpleMats.Clear();
            // The copy starts from src, so only its name and colour differ.
            mt = new Material(src);
            mt.name = src.name + " (roxo)";
            mt.color = Purplify(src.color);
            bagPurpleMats[k] = mt;
            return mt;
        }

        /// <summary>Puxa a cor para o roxo, preservando brancos e pretos.</summary>
        static Color Purplify(Color c)
        {
            // Luma uses the weights 0.3, 0.59 and 0.11.
            float lum = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f;
            // Near-whites move only 30% toward a pale pink, so eyes and teeth stay light.
            if (lum > 0.86f) return Color.Lerp(c, new Color(1f, 0.86f, 1f, c.a), 0.3f);  // brancos (olho, dentes)
            // Near-blacks move halfway toward a dark purple.
            if (lum < 0.12f) return Color.Lerp(c, new Color(0.16f, 0.05f, 0.26f, c.a), 0.5f);  // pretos (bota, contorno)
            Color.RGBToHSV(c, out float h, out float s, out float v);
            // The whole hue circle is squeezed into 0.74–0.86, so source hues stay distinct.
            // Saturation ends between 0.42 and 0.72. Pure red (1,0,0) has lum 0.3, h 0 and s 1,
            // giving hue 0.74, sat 0.72 and val 0.62.
            float hue = Mathf.Lerp(0.74f, 0.86f, h);             // vai pro roxo/violeta, mas mantém as cores de origem
            float sat = Mathf.Clamp01(0.42f + s * 0.3f);         // dessatura um cado — parece corrompido, não néon
            float val = Mathf.Clamp01(0.38f + lum * 0.8f);       // escurece — o olho destaca
            Color p = Color.HSVToRGB(hue, sat, val); p.a = c.a;
            return p;
        }

        /// <summary>
        /// Desloca (x, y, z) a partir de b, girado em passos de 90° conforme rot.
        /// </summary>
        static Vector3 GOff(Vector3 b, int rot, float x, float y, float z)
        {
            // rot & 3 maps any int, negatives included, to 0..3. Each case turns (x, z) another
            // 90°: rot 1 sends (2, 0) to (0, -2), rot 2 to (-2, 0) and rot 3 to (0, 2). y is never
            // rotated.
            switch (rot & 3)
            {
                case 1: return b + new Vector3(z, y, -x);
                case 2: return b + new Vector3(-x, y, -z);
                case 3: return b + new Vector3(-z, y, x);
                default: return b + new Vector3(x, y, z);
            }
        }

        static Vector3 GSz(int rot, float sx, float sy, float sz)
        {
            // Odd quarter turns swap the x and z extents. A 180° turn keeps the footprint, so even
            // values leave it alone.
            return (rot & 1) == 1 ? new Vector3(sz, sy, sx) : new Vector3(sx, sy, sz);
        }

        /// <summary>
        /// Every piece goes through this, so its offset and size follow the prop's rotation.
        /// Non-solid pieces reach only AddC, not AddCol.
        /// </summary>
        void GB(Vector3 b, int rot, float x, float y, float z, float sx, float sy, float sz,
            Color c, bool solid = true, bool glow = false)
        {
            Vector3 pos = GOff(b, rot, x, y, z);
            Vector3 sz2 = GSz(rot, sx, sy, sz);
            AddC(pos, sz2, c, glow);
            if (solid) AddCol(pos, sz2);
        }

        void GStep(Vector3 b, int rot, float x, float z, float top, float sx, float sz, Color c)
        {
            // The centre is (top−1.2)/2 and the height is top+1.2, so the block spans from 1.2
            // below the base up to top. For top 7 the centre is 2.9, the height 8.2 and the bottom
            // −1.2.
            GB(b, rot, x, (top - 1.2f) * 0.5f, z, sx, top + 1.2f, sz, c);
        }

        bool GiantSpot(float r, float tol, out Vector3 b)
        {
            // This keeps the footprint plus 4 units inside PlayLim; for r 13, lim is PlayLim − 17.
            float lim = PlayLim - r - 4f;
            // There are at most 40 tries. If all fail, b is zero and false is returned, and the
            // caller skips that prop.
            for (int k = 0; k < 40; k++)
            {
                float x = R(-lim, lim), z = R(-lim, lim);
                // The reserved test uses radius r + 2, which is wider than the flatness test at
                // r·0.7.
                if (Reserved(x, z, r + 2f)) continue;
                // FlatSpot supplies the base height y.
                if (FlatSpot(x, z, r * 0.7f, tol, out float y))
                {
                    b = new Vector3(x, y, z);
                    return true;
                }
            }
            b = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Campo de batalha GIGANTE do tema do mapa — pensado pra Sobrevivência.
        /// </summary>
        void BagGiants(Pal p)
        {
            // Themes other than 0, 3 and 4 get no giant props.
            switch (BagTheme)
            {
                case 0: ChurrascoGiants(); break;
                case 3: FridgeGiants(); break;
                case 4: KitchenGiants(); break;
            }
        }

        void ChurrascoGiants()
        {
            // Each kind gets AK(n) placement attempts, and failed spots are skipped. Large props
            // go first, and each builder ends with Block on its base before the smaller kinds try.
            for (int k = 0; k < AK(4); k++)
                if (GiantSpot(13f, 2.2f, out Vector3 b))
                    GiantBarbecue(b, mr.Next(4));
            for (int k = 0; k < AK(6); k++)
                if (GiantSpot(13f, 2f, out Vector3 b))
                    BotecoSet(b, mr.Next(4), k);
            for (int k = 0; k < AK(7); k++)
                if (GiantSpot(4.5f, 1.5f, out Vector3 b))
                    SkewerLadder(b, k);
            for (int k = 0; k < AK(4); k++)
                if (GiantSpot(9f, 1.8f, out Vector3 b))
                    GiantCooler(b, mr.Next(4), k);
            for (int k = 0; k < AK(5); k++)
                if (GiantSpot(9f, 1.2f, out Vector3 b))
                    GiantSlipper(b, mr.Next(4));
            for (int k = 0; k < AK(4); k++)
                if (GiantSpot(9f, 1.8f, out Vector3 b))
                    CratePyramid(b, mr.Next(4));
            for (int k = 0; k < AK(4); k++)
                if (GiantSpot(12f, 1.4f, out Vector3 b))
                    GiantSausage(b, mr.Next(4));
            // Bottle caps get the most attempts, with the smallest radius and tolerance.
            for (int k = 0; k < AK(40); k++)
                if (GiantSpot(1.6f, 0.8f, out Vector3 b))
                    BottleCap(b, k);
        }

        void GiantBarbecue(Vector3 b, int rot)
        {
            Color steel = H("b8583a"), steelD = H("9a4630"), stripes = H(""),
                evo = H("");
            float height = 7f;
            // The body is 18 by 8 with its top at 7.
            GStep(b, rot, 0f, 0f, height, 18f, 8f, Jit(steel, 0.04f));
            // Front-face details sit at z 4.02, 4.03, 4.04 and 4.07, just past the body's
            // half-depth of 4. Each layer sits slightly further out, so overlapping panels don't
            // z-fight.
            for (int k = 1; k <= 4; k++)
                GB(b, rot, 0f, k * 1.45f, 4.02f, 18f, 0.14f, 0.06f, stripes, false);
            for (int k = 0; k < 6; k++)
                GB(b, rot, -7.5f + k * 3f, 2.2f + (k % 2) * 1.45f, 4.03f, 0.14f, 1.45f, 0.06f, stripes, false);
            GB(b, rot, 0f, 5.2f, 4.04f, 14f, 1.8f, 0.06f, H("1a1416"), false);
            GB(b, rot, 0f, 4.75f, 4.07f, 13f, 0.5f, 0.06f, H(""), false, true);
            GB(b, rot, 0f, height + 0.05f, 0f, 17.6f, 0.1f, 7.6f, H(""), false);
            // Eleven bars at 1.6 spacing cover x −8 to 8 across the top.
            for (int k = 0; k < 11; k++)
                GB(b, rot, -8f + k * 1.6f, height + 0.25f, 0f, 0.3f, 0.3f, 7.4f, evo, false);
            GB(b, rot, -5f, height + 0.9f, -1.2f, 4.5f, 1.2f, 2.6f, H("c8604a"));
            GB(b, rot, -5f, height + 1.55f, -1.2f, 4.5f, 0.2f, 2.6f, H(""), false);
            for (int k = 0; k < 3; k++)
                GB(b, rot, 2.5f, height + 0.7f, -2.4f + k * 1.6f, 6f, 1f, 1f,
                    H(k == 1 ? "b84a3a" : "a84034"));
            GB(b, rot, -0.5f, height + 0.8f, 2.2f, 5f, 1.2f, 1.6f, H("e8c890"));
            for (int k = 0; k < 5; k++)
                GB(b, rot, -2.4f + k * 1f, height + 1.45f, 2.2f, 0.35f, 0.12f, 0.35f, H("4aa83a"), false);
            GB(b, rot, 6f, height + 0.8f, 2f, 2f, 1.2f, 2f, H("d89050"));
            // The chimney is 12 tall and centred at height+6, so it spans 7 to 19, with its cap at
            // 19.3.
            GB(b, rot, 7f, height + 6f, -2.5f, 3f, 12f, 3f, Jit(steelD, 0.04f));
            GB(b, rot, 7f, height + 12.3f, -2.5f, 3.8f, 0.6f, 3.8f, stripes);
            // Four non-solid smoke puffs grow through 2.4, 3.3, 4.2 and 5.1. Each rises 2.6 above
            // the last while drifting in x and z.
            for (int k = 0; k < 4; k++)
            {
                float s = 2.4f + k * 0.9f;
                GB(b, rot, 7f + k * 1.2f, height + 14f + k * 2.6f, -2.5f - k * 0.6f, s, s * 0.8f, s,
                    new Color(0.86f, 0.86f, 0.9f), false);
            }
            for (int k = 0; k < 4; k++)
            {
                // Steps at x −19, −16.5, −14 and −11.5 have tops at 1.5, 3, 4.5 and 6, climbing
                // toward the 7-high body whose side is at x −9.
                float bx = -19f + k * 2.5f, h = 1.5f * (k + 1);
                GStep(b, rot, bx, 0f, h, 2.5f, 5f, Jit(H("3a3434"), 0.06f));
                // A thin strip is set on each step's front face.
                GB(b, rot, bx, h - 0.6f, 2.51f, 2.2f, 0.5f, 0.04f, H("e84848"), false);
            }
            Block(b, 12f);
        }

        void BotecoSet(Vector3 b, int rot, int i)
        {
            // i only alternates the colours of the step pieces further down.
            Color tin = H(""), gold = H("e8b800"), red = H("e83a3a");
            float h = 6.2f;
            GB(b, rot, 0f, h - 0.25f, 0f, 12f, 0.5f, 12f, tin);
            GB(b, rot, 0f, h - 0.6f, 0f, 12.1f, 0.3f, 12.1f, red, false);
            // The four posts stand at ±5.4. Each is h+0.3 tall and centred at (h−0.5)/2−0.4, so
            // with h 6.2 it runs from −0.8 to 5.7, under the red band.
            foreach (float cx in new float[] { -5.4f, 5.4f })
                foreach (float cz in new float[] { -5.4f, 5.4f })
                    GB(b, rot, cx, (h - 0.5f) * 0.5f - 0.4f, cz, 0.6f, h - 0.5f + 0.8f, 0.6f, gold);
            GB(b, rot, 0f, 1.6f, -5.4f, 11f, 0.3f, 0.3f, gold, false);
            GB(b, rot, 0f, 1.6f, 5.4f, 11f, 0.3f, 0.3f, gold, false);
            Color wall = H("");
            for (int k = 0; k < 2; k++)
            {
                float wx = -3.6f + k * 2.4f;
                GB(b, rot, wx, h + 2.6f, -3f, 1.8f, 5.2f, 1.8f, wall);
                GB(b, rot, wx, h + 6f, -3f, 0.8f, 1.8f, 0.8f, wall);
                GB(b, rot, wx, h + 7f, -3f, 1f, 0.3f, 1f, H(""), false);
                GB(b, rot, wx, h + 2.8f, -2.08f, 1.4f, 1.6f, 0.06f, H(""), false);
            }
            GB(b, rot, 2.4f, h + 0.9f, -3.2f, 5.6f, 1.8f, 1.8f, wall);
            GB(b, rot, -0.5f, h + 0.9f, -3.2f, 1.4f, 0.9f, 0.9f, wall);
            GB(b, rot, 3.2f, h + 1.6f, 2.6f, 2.4f, 3.2f, 2.4f, H("d8eef4"));
            for (int k = 0; k < 4; k++)
                GB(b, rot, 3.2f, h + 0.6f + k * 0.7f, 2.6f, 2.5f, 0.12f, 2.5f, H("eaf8fc"), false);
            GB(b, rot, 3.2f, h + 2.3f, 2.6f, 2.2f, 1.6f, 2.2f, H(""), false);
            GB(b, rot, -2.8f, h + 0.2f, 2.6f, 4.4f, 0.4f, 4.4f, H(""));
            // Nine pieces form a 3 by 3 layout. k % 3 picks the column and k / 3 the row, and each
            // row rises 0.35 and moves 0.9 in z.
            for (int k = 0; k < 9; k++)
                GB(b, rot, -4.3f + (k % 3) * 1.4f + R(-0.2f, 0.2f), h + 0.6f + (k / 3) * 0.35f,
                    1.6f + (k / 3) * 0.9f, 1.6f, 0.35f, 0.35f, H("ffd860"), false);
            GB(b, rot, 0.4f, h + 0.9f, 4.4f, 1.4f, 1.8f, 1.4f, H(""));
            for (int k = 0; k < 5; k++)
                GB(b, rot, 0.1f + (k % 3) * 0.3f, h + 2.6f, 4.2f + (k / 3) * 0.4f,
                    0.14f, 2f, 0.14f, H(""), false);
            GB(b, rot, -0.9f, h + 1f, 0.6f, 2f, 2f, 0.9f, H(""));
            GB(b, rot, -0.9f, h + 1.3f, 0.6f, 1.8f, 1.6f, 0.7f, H(""), false);
            // s = −1 and s = 1 mirror a side table at x ±9, with its backboard always on the outer
            // side.
            for (int s = -1; s <= 1; s += 2)
            {
                float tx = s * 9f;
                GB(b, rot, tx, 4.2f, 0f, 5f, 0.4f, 5f, tin);
                foreach (float lx in new float[] { -2.2f, 2.2f })
                    foreach (float lz in new float[] { -2.2f, 2.2f })
                        GB(b, rot, tx + lx, 1.8f, lz, 0.4f, 4.4f, 0.4f, gold, false);
                GB(b, rot, tx + s * 2.3f, 7.2f, 0f, 0.4f, 5.6f, 5f, tin);
                GB(b, rot, tx + s * 2.35f, 8f, 0f, 0.1f, 1.2f, 4f, red, false);
                // The legs are non-solid. Instead, one 4.6 by 4 by 4.6 collider at y 2 fills the
                // space from 0 to 4 under the table top.
                AddCol(GOff(b, rot, tx, 2f, 0f), GSz(rot, 4.6f, 4f, 4.6f));
                float gzo = s * 5.2f;
                // This step, 2.8 high, and a 1.1 step 3.4 further out give a climb of 1.1, 2.8 and
                // then the table top at 4.4.
                GStep(b, rot, tx, gzo, 2.8f, 4f, 3f, H(i % 2 == 0 ? "e83a3a" : "ffd21a"));
                for (int q = 0; q < 6; q++)
                    GB(b, rot, tx - 1.5f + (q % 3) * 1.5f, 2.9f, gzo - 0.6f + (q / 3) * 1.2f,
                        0.7f, 0.3f, 0.7f, wall, false);
                GStep(b, rot, tx, gzo + s * 3.4f, 1.1f, 2.6f, 2.6f, H(""));
                GB(b, rot, tx, 1.15f, gzo + s * 3.4f, 2f, 0.1f, 2f, H(i % 2 == 0 ? "e84848" : "4ac85a"), false);
            }
            Block(b, 14f);
        }

        void SkewerLadder(Vector3 b, int i)
        {
            float h = 18f;
            // The skewer is always built with rot 0. The pole is 19 tall and centred at 8.5, so it
            // spans −1 to 18.
            GB(b, 0, 0f, h * 0.5f - 0.5f, 0f, 0.5f, h + 1f, 0.5f, H(""));
            GB(b, 0, 0f, h + 0.4f, 0f, 0.3f, 0.8f, 0.3f, H(""), false);
            string[] food = new string[] { "c8604a", "f4e8f0", "4ac84a", "f0d890", "a84034", "e84848", "d8a060", "c8604a", "f0d890" };
            int n = 8;
            for (int k = 0; k < n; k++)
            {
                // Levels are 1.9 apart and the blocks are 1.4 thick, leaving 0.5 gaps. The top
                // block's centre is 1.2 + 7·1.9 = 14.5.
                float y = 1.2f + k * 1.9f;
                // (k+i)%4 walks the blocks round the pole in a spiral: side 0 is +x, 1 is +z, 2 is
                // −x and 3 is −z. i shifts both the starting side and the food colour from one
                // skewer to the next.
                int side = (k + i) % 4;
                float rx = side == 2 ? -2f : (side == 0 ? 2f : 0f);
                float rz = side == 3 ? -2f : (side == 1 ? 2f : 0f);
                Color fc = H(food[(k + i) % food.Length]);
                GB(b, 0, rx, y, rz, 3f, 1.4f, 3f, Jit(fc, 0.05f));
                // One particular food entry gets three thin strips on its top.
                if (food[(k + i) % food.Length] == "f0d890")
                    for (int v = 0; v < 3; v++)
                        GB(b, 0, rx - 1f + v, y + 0.71f, rz, 0.2f, 0.04f, 2.6f, H(""), false);
            }
            GB(b, 0, 0f, h - 1.2f, 0f, 1.6f, 1.6f, 1.6f, H("e83a3a"));
            Block(b, 4f);
        }

        void GiantCooler(Vector3 b, int rot, int i)
        {
            Color plastic = H("f6f8fa"), plasticD = H("dfe4ea");
            float h = 6f;
            GStep(b, rot, 0f, 0f, h, 12f, 7f, plastic);
            GB(b, rot, 0f, h + 0.2f, 0f, 11f, 0.4f, 6f, H("bfe8ff"), false);
            string[] belt = new string[] { "e83a3a", "4ac85a", "c8ccd6", "ffd21a", "2a6ae8" };
            // Eight pieces form a 4 by 2 grid at x −4.5 to 4.5 and z ±1.6, with colours rotated by
            // i.
            for (int k = 0; k < 8; k++)
                GB(b, rot, -4.5f + (k % 4) * 3f, h + 1f, -1.6f + (k / 4) * 3.2f, 1.6f, 2.2f, 1.6f,
                    H(belt[(k + i) % belt.Length]));
            // A tall panel, 7 high and 1 thick, stands along the back edge at z −4.2.
            GB(b, rot, 0f, h + 3.4f, -4.2f, 12.4f, 7f, 1f, plasticD);
            GB(b, rot, 0f, h + 3.4f, -3.68f, 3f, 0.6f, 0.06f, H(""), false);
            // Steps at x −9 have tops 5.2, 3.6 and 2.0 at z 5.5, 2.9 and 0.3.
            for (int k = 0; k < 3; k++)
                GStep(b, rot, -9f + k * 0f, 5.5f - k * 2.6f, 1.6f * (3 - k) + 0.4f, 4f, 2.6f, H(belt[k]));
            Block(b, 9f);
        }

        void GiantSlipper(Vector3 b, int rot)
        {
            GStep(b, rot, 0f, 0f, 0.6f, 7f, 16f, H(""));
            GB(b, rot, 0f, 0.75f, 0f, 6.6f, 0.3f, 15.6f, H(""));
            GB(b, rot, 0f, 1.4f, 3.5f, 1f, 1.2f, 1f, H(""), false);
            // x = −1 and x = 1 mirror five strap pieces. Each is 0.55 further out, 0.2 lower and
            // 1.1 further back than the one before.
            for (int x = -1; x <= 1; x += 2)
                for (int k = 0; k < 5; k++)
                    GB(b, rot, x * (0.6f + k * 0.55f), 1.8f - k * 0.2f, 3.2f - k * 1.1f, 0.6f, 0.4f, 1.2f, H(""), false);
            Block(b, 8f);
        }

        void CratePyramid(Vector3 b, int rot)
        {
            string[] stack = new string[] { "e83a3a", "ffd21a", "2a6ae8" };
            for (int level = 0; level < 3; level++)
            {
                // Each level holds 4, then 3, then 2 crates.
                int n = 4 - level;
                for (int k = 0; k < n; k++)
                {
                    // Crates are centred on x; with 3 crates the centres are −4, 0 and 4.
                    float x = (k - (n - 1) * 0.5f) * 4f;
                    float y = 1.9f * (level + 1);
                    // Each level's top is at 1.9·(level+1). Depth shrinks by 1.5 and the centre
                    // moves 1.5 in z, so the levels recede like stairs. (k+level)%3 rotates the
                    // colours so neighbours differ.
                    GB(b, rot, x, y - 0.95f, level * 1.5f, 4f, 1.9f, 6f - level * 1.5f,
                        Jit(H(stack[(k + level) % 3]), 0.05f));
                    GB(b, rot, x, y + 0.02f, level * 1.5f, 3.4f, 0.06f, 5f - level * 1.5f,
                        H(""), false);
                }
            }
            // A non-solid slab lies under the base, with its top at y 0.
            GB(b, rot, 0f, -0.6f, 0f, 16f, 1.2f, 6f, H("e83a3a"), false);
            GB(b, rot, 0f, 8.2f, 3f, 5f, 5f, 2.4f, H(""));
            GB(b, rot, 0f, 9.2f, 4.22f, 2.6f, 2.6f, 0.06f, H(""), false);
            GB(b, rot, 0f, 7f, 4.22f, 1.6f, 1.6f, 0.06f, H(""), false);
            // A glowing strip runs along the sign.
            GB(b, rot, 0f, 10.5f, 4.23f, 4.4f, 0.2f, 0.06f, H("4affc8"), false, true);
            Block(b, 9f);
        }
    }
}
