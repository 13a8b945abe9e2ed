/*
 * Builds a floating memorial island out of boxes and registers what the player can use on it:
 * chapter stones that open a lore book, a statue, a names wall and a keeper NPC. BuildMemorialSky
 * runs only when skyMemorialFound is set, places geometry around skyMemorialXZ, and adds
 * Interactables whose use callbacks open Dialogs. Reading progress is one bit per chapter in
 * Save.memorialRead; MarkMemorialRead sets bits and grants XP once the mask is full, and the count
 * and first-unread helpers read the same mask. The flower offering is the Save.memorialFlower
 * flag, which UseNamesWall sets and PlaceMemorialFlower turns into a child of skyRoot, while
 * UpdateMemorialFx emits throttled local particles near the statue.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem.UI;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a GM counts as a merchant even with no Save, and
        /// the null check guards only the cartLearned branch.
        /// </summary>
        private bool IsMerchant { get { return WorldNet.IsGM || Save != null && Save.cartLearned; } }

        /// <summary>
        /// Reads Save.cartLearned without a null check, so callers must have a Save loaded; both
        /// entries open the same CartInfoDialog with reopen, and only the label differs, the
        /// learned one omitting the price.
        /// </summary>
        private void AddCartOption(Dialog d, System.Action reopen)
        {
            if (Save.cartLearned)
            {
                d.Add("Carrinho do Mercador (aprendido)", () => CartInfoDialog(reopen));
                return;
            }
            d.Add("Aprender: Carrinho do Mercador  (" + CartPrice.ToString("N0") + " Ygras)", () => CartInfoDialog(reopen));
        }

        private void BuildMemorialSky()
        {
            // Nothing is built, and memEntry and memStatueTop stay unset, when no memorial
            // location was found.
            if (!skyMemorialFound) return;
            // Entry path = direction from the island centre toward the spawn.
            memEntry = (new Vector2(TowerPos.x, TowerPos.z) - skyMemorialXZ).normalized;
            // m.x is world X and m.y is world Z for every SB and MemAt placement below.
            Vector2 m = skyMemorialXZ;

            Color sTile = C("5c566a"), sTile2 = C("514b5e"), sStone = C("f2ece0"), sDeep = C("2a2036");
            Color sRim = C("e2b65a"), sPath = C(""), sGlow = C(""), sLamp = C("");

            // -------- the island floor at y = 0 ----------
            for (int i = -19; i <= 18; i++)
            {
                // Rows i = -19..18 give 38 one-unit strips centred at aZ; half-width comes from a
                // circle of radius 19 (361 = 19²), e.g. i = 0 gives aZ 0.5 and aX ≈ 18.99, while i
                // = -19 gives aZ -18.5 and aX ≈ 4.33. Max(0) keeps the square root non-negative.
                float aZ = i + 0.5f;
                float aX = Mathf.Sqrt(Mathf.Max(0f, 361f - aZ * aZ));
                // Strips whose half-width is below NarrOut are skipped, and the colour alternates
                // by row parity.
                if (aX >= NarrOut)
                    SB(m.x, 0f, m.y + aZ, aX * 2f, 0.1f, 1f, ((i + 100) & 1) == 0 ? sTile : sTile2, true, false);
            }
            // outer rim ring just inside the edge
            RingBoxes(m.x, m.y, 18.7f, 72, 0.55f, 0.1f, 0.06f, sRim, false, false, -999f, 0f, null);
            // inner ring around the plaza
            RingBoxes(m.x, m.y, 4.4f, 32, 0.4f, 0.1f, 0.05f, sRim, false, false, -999f, 0f, null);
            // seven glowing paths winding out from the plaza
            System.Random gr = new System.Random(717);
            // Seven paths start evenly spaced in angle, offset by NarrOut, at radius QdHold; the
            // fixed seed 717 makes the jittered layout identical on every build.
            for (int s = 0; s < 7; s++)
            {
                float ang = s / 7f * Mathf.PI * 2f + NarrOut;
                float r = QdHold;
                Vector2 pa = new Vector2(m.x + Mathf.Cos(ang) * r, m.y + Mathf.Sin(ang) * r);
                // Each segment adds 0.55 to the radius, so 14 segments grow it by 7.7; the 17.8
                // cap only stops a path early when QdHold exceeds 10.1.
                for (int seg = 0; seg < 14 && r < 17.8f; seg++)
                {
                    ang += ((float)gr.NextDouble() - 0.5f) * 0.35f;
                    r += 0.55f;
                    Vector2 pb = new Vector2(m.x + Mathf.Cos(ang) * r, m.y + Mathf.Sin(ang) * r);
                    Vector2 mid = (pa + pb) * 0.5f;
                    // Each tile sits at the midpoint of consecutive points, and segments 2, 5, 8
                    // and 11 use the glow colour.
                    SB(mid.x, 0.1f, mid.y, 0.22f, 0.025f, 0.22f, seg % 3 == 2 ? sGlow : sPath, false, true);
                    pa = pb;
                }
            }

            // -------- the memorial itself ----------
            bool planeZ = Mathf.Abs(memEntry.x) > Mathf.Abs(memEntry.y);
            // fs is the sign of memEntry's dominant axis, e.g. memEntry (0.8, 0.6) gives planeZ
            // true and fs 1.
            float fs = planeZ ? Mathf.Sign(memEntry.x) : Mathf.Sign(memEntry.y);
            Color mc = C("1e1828"), dim = C("2c2440");
            Color mk = C("3d3356"), lkHair = C("140f1c");
            Color sGold = C(""), sFlare = C("");
            // plinth: three stacked slabs
            Cube(0f, 0.1f, 0f, 3.8f, 0.55f, 3.8f, C("3a3446"), true, false);
            Cube(0f, 0.65f, 0f, 3.2f, 0.35f, 3.2f, sDeep, true, false);
            // The slabs stack exactly: 0.1+0.55 = 0.65, 0.65+0.35 = 1.0, and 1.0+0.18 = 1.18,
            // which is topY below, so changing a slab height means changing topY too.
            Cube(0f, 1f, 0f, 2.9f, 0.18f, 2.9f, sRim, true, false);
            // emblem stripes on the plinth's front
            float topY = 1.18f;
            // Six stripes 0.62 apart span x -1.5 to 1.6, with heights cycling in three steps of
            // 0.12; z 1.91 sits just past the 1.9 half-depth of the 3.8-wide bottom slab.
            for (int r = 0; r < 6; r++)
                Cube(-1.5f + r * 0.62f, 0.2f + (r % 3) * 0.12f, 1.91f, 0.07f, 0.55f, 0.03f,
                    sGlow, false, true);
            Cube(-0.45f, topY, 0f, 0.52f, 1.75f, 0.62f, mc, true, false);
            Cube(0.47f, topY, 0.15f, 0.54f, 1.75f, 0.62f, mc, true, false);
            Cube(-0.45f, topY, AltarStepRise, 0.56f, 0.28f, 0.95f, dim);
            Cube(0.47f, topY, 0.4f, 0.58f, 0.28f, 0.95f, dim);
            Cube(-0.45f, topY + RiftClose, 0.33f, GlBallR, HouseFloorY, 0.12f, mk);
            Cube(0.47f, topY + RiftClose, 0.48f, GlBallR, HouseFloorY, 0.12f, mk);
            Cube(-0.45f, topY + 1f, 0.41f, 0.12f, 0.28f, 0.12f, mk);
            Cube(0.47f, topY + 1f, 0.56f, 0.12f, 0.28f, 0.12f, mk);
            Cube(0f, topY + 0.35f, -0.48f, 2f, 3.2f, 0.12f, lkHair);
            for (int s = 0; s < 7; s++)
                Cube(-0.9f + s * NarrOut, topY - 0.05f + (s % 3) * 0.12f, -0.48f, 0.22f, 0.4f + (s % 2) * 0.2f, 0.12f, lkHair);
            // Repeats the seven x positions of the loop above as thin glow strips 0.07 further
            // back.
            for (int s = 0; s < 7; s++)
                Cube(-0.9f + s * NarrOut, topY + 0.35f + (s % 3) * 0.12f, -0.55f, 0.24f, 0.05f, 0.03f, sGlow, false, true);
            // statue — sitting on a tall back chair
            Cube(0f, topY + 1.72f, 0.02f, 1.45f, GlBallR, 0.82f, dim, true, false); // throne back
            Cube(-0.42f, topY + 1.2f, NarrOut, 0.46f, 0.55f, 0.14f, mk);      // armrests
            Cube(0.44f, topY + 1.2f, 0.42f, 0.46f, 0.55f, 0.14f, mk);
            Cube(0f, topY + 2.06f, 0f, 1.55f, 1.5f, 0.98f, mc, true, false);  // shoulder / robe mass
            Cube(0.55f, topY + 2.85f, -0.28f, 0.75f, 0.62f, 0.62f, mc);       // right gauntlet — end of the broken sword
            Cube(0.1f, topY + 2.5f, -0.6f, 0.55f, 0.95f, 0.32f, dim);         // sword, cutting down through the groin
            Cube(-0.15f, topY + 2.95f, -0.62f, 0.35f, NarrIn, AltarStepRise, mk);
            Cube(0f, topY + 2.12f, 0.5f, 0.09f, 1.32f, 0.04f, sGlow, false, true); // robe crack to the crotch
            // Four tiers of crack bars 0.27 apart narrow by 0.05 each (0.5 down to 0.35); only the
            // left side's second tier is gold, and the right side is raised 0.05.
            for (int s = 0; s < 4; s++)
            {
                Cube(-0.27f, topY + 2.3f + s * 0.27f, 0.5f, 0.5f - s * 0.05f, 0.06f, 0.04f,
                    s == 1 ? sGold : sGlow, false, true);          // leg crack
                Cube(0.27f, topY + 2.3f + s * 0.27f + 0.05f, 0.5f, 0.5f - s * 0.05f, 0.06f, 0.04f,
                    sGlow, false, true);
            }
            Cube(-0.98f, topY + 2.92f, 0f, 0.78f, 0.52f, 1f, dim);            // left sleeve (arm resting on the chair's arm)
            Cube(-1.18f, topY + 3.44f, -0.05f, 0.18f, 0.6f, 0.18f, mk);
            Cube(-0.88f, topY + 3.44f, 0.28f, 0.15f, 0.42f, 0.15f, mk);
            Cube(-0.98f, topY + 2.9f, 0.51f, 0.6f, 0.05f, 0.03f, sGlow, false, true);
            Cube(1.05f, topY + 3.12f, -0.05f, 1f, 0.68f, 1.15f, dim);         // right sleeve / shoulder guard on the other side
            Cube(1.38f, topY + 3.8f, -0.02f, 0.22f, RiftClose, 0.22f, mk);    // gauntlet catching the light off a damaged sword angled up past his head
            Cube(1.05f, topY + 3.8f, -0.38f, 0.18f, 0.65f, 0.18f, mk);
            Cube(0.78f, topY + 3.8f, GlBallR, 0.15f, 0.48f, 0.15f, mk);
            Cube(1.05f, topY + 3.1f, 0.58f, 0.8f, 0.06f, 0.03f, sGlow, false, true);
            Cube(1.25f, topY + 3.3f, 0.58f, 0.06f, 0.4f, 0.03f, sGold, false, true);
            Cube(-0.98f, topY + 1.98f, 0.22f, 0.44f, 0.98f, 0.46f, mc);       // right leg, bent forward at the knee
            Cube(-0.55f, topY + 1.72f, 0.62f, 0.72f, GlBallR, 0.42f, dim);    // foot, planted askew
            Cube(1.05f, topY + 2.05f, 0.2f, 0.54f, NormDmg, 0.52f, mc);       // left thigh, flopped out sideways
            Cube(0.58f, topY + 1.78f, 0.64f, 0.8f, 0.44f, 0.48f, dim);        // left foot thrown out
            Cube(0f, topY + 1.78f, 0.86f, 0.66f, 0.42f, 0.46f, mk);           // lap / far thigh where the heels sit
            // Four heel pieces 0.16 apart from x -0.24 to 0.24 alternate gold and glow.
            for (int h = 0; h < 4; h++)
                Cube(-0.24f + h * 0.16f, topY + 1.66f, NormDmg, 0.08f, 0.2f, 0.08f,
                    h % 2 == 0 ? sGold : sGlow, false, true);      // heels + blade flare
            // hy is the shared z depth for the mask, collar and throat group.
            float hy = 1.02f;
            Cube(0f, topY + 2.24f, hy, 0.26f, 0.26f, 0.26f, mk);              // mask
            Cube(0f, topY + 2.3f, hy, 0.12f, 0.12f, 0.12f, sGlow, false, true); // eye visor
            Cube(0f, topY + 1.72f, hy, 0.13f, 0.52f, 0.13f, lkHair);          // shadow tab below the mask
            Cube(0f, topY + 1.5f, hy, 1.45f, 0.2f, 0.28f, dim);               // collar, wide enough to cover both sides of the head
            Cube(-0.82f, topY + 1.58f, hy, 0.2f, 0.42f, 0.2f, mk);            // pauldron, left
            Cube(0.82f, topY + 1.58f, hy, 0.2f, 0.42f, 0.2f, mk);             // pauldron, right
            Cube(0f, topY - 0.2f, hy, 0.6f, 1.72f, 0.15f, sDeep, true, false);
            // Five pairs stacked NarrOut apart starting at topY, the second of each pair raised
            // 0.15.
            for (int s = 0; s < 5; s++)
            {
                float ey = topY - 0f + s * NarrOut;
                Cube(-0.36f, ey, hy, 0.14f, 0.16f, 0.13f, dim);
                Cube(GlBallR, ey + 0.15f, hy, 0.14f, 0.16f, 0.13f, dim);
            }
            Cube(0f, topY - 0.1f, hy + 0.08f, 0.12f, 1.5f, 0.03f, sFlare, false, true); // throat tab flare
            Cube(0f, topY + 0.6f, hy + 0.09f, 0.05f, RollTime, 0.03f, sGold, false, true);
            Cube(0f, topY + 2.8f, 0.05f, 0.52f, NarrOut, 0.52f, lkHair);      // neck
            Cube(0f, topY + 3.05f, 0.06f, 0.78f, 0.82f, 0.82f, mc);           // hood, rising square up the back
            Cube(0f, topY + 3.15f, GlBallR, 0.6f, 0.5f, 0.2f, dim);           // brim / jaw
            Cube(-0.17f, topY + 3.42f, 0.47f, 0.2f, 0.07f, 0.03f, sGold, false, true); // brow spikes
            Cube(0.17f, topY + 3.45f, 0.47f, 0.2f, 0.07f, 0.03f, sGold, false, true);
            Cube(0f, topY + 3.12f, 0.47f, 0.06f, 0.24f, 0.03f, sGlow, false, true);     // forehead crack
            Cube(0f, topY + 3.85f, -0.02f, 0.1f, 0.5f, 0.62f, mk);            // ridge tab resting between the two bumps at the back of his head
            // back tower: hood -> head -> crown staircase
            float[] bx = { 0.46f, 0.62f, 0.74f, 0.8f }, by = { 3.75f, 4.02f, 4.28f, 4.52f };
            float[] bz = { 0f, -0.06f, -0.14f, -0.24f }, bw = { 0.17f, 0.14f, 0.11f, 0.08f };
            // Each step is mirrored: the left copy sits at -bx, the right one at bx×1.08, raised
            // 0.08; only the top step (s == 3) takes the glow colour, and it alone passes true as
            // the last flag, the same pairing every glow piece uses.
            for (int s = 0; s < 4; s++)
            {
                Cube(-bx[s], topY + by[s], bz[s], bw[s], NarrOut, bw[s], s == 3 ? sGlow : mk, false, s == 3);
                Cube(bx[s] * 1.08f, topY + by[s] + 0.08f, bz[s], bw[s] * NormDmg, 0.32f, bw[s] * NormDmg, s == 3 ? sGlow : mk, false, s == 3);
            }
            // Five spire pieces rise and lean back as z goes from -0.2 to -0.92, shrink from 0.2
            // to 0.07, and alternate glow and flare.
            float[] sx = { 0.04f, TrSitBack, 0.12f, -0.04f, 0.18f }, sy = { 4.35f, 4.72f, 5.05f, 5.35f, SvReach }, sz = { -0.2f, -0.34f, -0.52f, -0.72f, -0.92f };
            float[] ss = { 0.2f, 0.16f, 0.13f, 0.1f, 0.07f };
            for (int s = 0; s < 5; s++)
                Cube(sx[s], topY + sy[s], sz[s], ss[s], HouseFloorY, ss[s], s % 2 == 0 ? sGlow : sFlare, false, true);
            // A separate seeded generator means changing how many draws the paths use does not
            // move the cracks, and vice versa.
            System.Random cr = new System.Random(4242);
            // Each row holds x, z, and the start and end heights above topY of one crack.
            float[,] rune = { { -0.45f, 0.32f, 0.2f, 1.5f }, { 0.47f, 0.47f, 0.2f, 1.5f }, { -0.98f, 0.46f, 1.6f, 2.8f },
                { 1.05f, 0.47f, 1.6f, 2.9f }, { -0.5f, 0.51f, 2f, 2.9f }, { 0.55f, 0.51f, 2f, 2.95f }, };
            for (int k = 0; k < rune.GetLength(0); k++)
            {
                float x0 = rune[k, 0], z0 = rune[k, 1], y0 = topY + rune[k, 2], y1 = topY + rune[k, 3];
                float crackX = x0 + ((float)cr.NextDouble() - 0.5f) * 0.2f;
                // Climbs in random steps of 0.18 to 0.34 until y0 reaches y1, so the last step can
                // overshoot y1 by up to 0.34; row 0 spans 1.3 and takes about five steps at the
                // mean of 0.26.
                while (y0 < y1)
                {
                    float sh = 0.18f + (float)cr.NextDouble() * 0.16f;
                    Cube(crackX, y0, z0, 0.05f, sh, 0.03f, cr.NextDouble() < 0.25 ? sGold : sGlow, false, true);
                    crackX += ((float)cr.NextDouble() - 0.5f) * 0.16f;
                    // The short horizontal bar caps each step, midway between the drifted x and
                    // the row's x0; a quarter of the vertical bars are gold on average.
                    Cube((crackX + x0) * 0.5f, y0 + sh, z0, 0.12f, 0.04f, 0.03f, sGlow, false, true);
                    y0 += sh;
                }
            }
            // The statue's local top, topY + 4.5, is scaled by 1.5 above the island base at 170,
            // so (1.18 + 4.5) × 1.5 = 8.52 gives y 178.52; UpdateMemorialFx treats this field
            // staying zero as "not built".
            memStatueTop = new Vector3(m.x, 170f + (topY + 4.5f) * 1.5f, m.y);

            // The statue's use point is moved RippleSpeed units from the centre toward the spawn
            // side along memEntry, at floor height.
            interactables.Add(new Interactable
            {
                pos = new Vector3(m.x, 170f, m.y) + new Vector3(memEntry.x, 0f, memEntry.y) * RippleSpeed, radius = 2.8f,
                prompt = "Ver a estátua do Rei Fraturado", use = OpenBrestenStatue,
            });
            AddNightLight(new Vector3(m.x, 176.5f, m.y), new Color(0.55f, 0.35f, 0.85f), AltarTopR, 1.3f);

            // ---- one standing stone per chapter, in a ring around the statue ----
            for (int i = 0; i < MemorialChapters.Length; i++)
            {
                // The copy is needed because a C# for-loop variable is shared across iterations; a
                // lambda capturing i would see its final value.
                int idx = i;
                // Stones step 45 apart starting at 22.5, half a step off the lanterns at 45 + 45i,
                // e.g. stones at 22.5 and 67.5 with a lantern at 45.
                Vector3 sp = MemAt(22.5f + i * 45f, MemStoneR);
                Color tint = MemorialChapters[i].tint;
                SB(sp.x, 0.1f, sp.z, 2.3f, NarrOut, 2.3f, C(""), true, false);
                SB(sp.x, 0.4f, sp.z, 1.9f, NarrOut, 1.9f, C("cfc4ae"), true, false);
                SB(sp.x, RollTime, sp.z, 1.45f, 4.1f, 1.45f, sStone, true, false);
                SB(sp.x, RuneTrigger, sp.z, 1.53f, 0.14f, 1.53f, sRim, false, false);
                SB(sp.x, 4.05f, sp.z, 1.53f, 0.14f, 1.53f, tint, false, true);
                SB(sp.x, QdHold, sp.z, KPersp, AltarStepRise, KPersp, C("cfc4ae"), false, false);
                SB(sp.x, 5.05f, sp.z, 1f, 0.35f, 1f, sRim, false, false);
                SB(sp.x, SvReach, sp.z, 0.55f, 0.55f, 0.55f, tint, false, true);
                // one gold band per chapter number
                for (int n = 0; n <= i; n++)
                    SB(sp.x, 1f + n * 0.17f, sp.z, 1.5f, 0.06f, 1.5f, C("d9b75a"), false, false);
                // Stone i also carries i + 1 gold bands 0.17 apart from y 1, e.g. i = 2 gives
                // bands at 1.0, 1.17 and 1.34; the prompt number is 1-based while idx stays
                // 0-based.
                interactables.Add(new Interactable
                {
                    pos = sp, radius = 2.8f,
                    prompt = "Ler o capítulo " + (i + 1) + ": " + MemorialChapters[i].title,
                    use = () => OpenMemorialBook(idx),
                });
                // Only even-indexed stones get a night light.
                if ((i & 1) == 0)
                    AddNightLight(sp + Vector3.up * 5.5f, tint, 9f, 0.9f);
                // a lantern between this stone and the next
                if (i < MemorialChapters.Length - 1)
                {
                    // Lanterns go only between consecutive stones, so there are Length - 1 of them
                    // and none between the last stone and the first.
                    Vector3 lp = MemAt(45f + i * 45f, 14.2f);
                    SB(lp.x, 0.1f, lp.z, 0.5f, AltarStepRise, 0.5f, sLamp, true, false);
                    SB(lp.x, 0.35f, lp.z, 0.18f, GainLife, 0.18f, C("3c3646"), true, false);
                    SB(lp.x, 2.95f, lp.z, 0.5f, 0.08f, 0.5f, sRim, false, false);
                    SB(lp.x, 3.03f, lp.z, GlBallR, 0.42f, GlBallR, sGlow, false, true);
                    SB(lp.x, 3.45f, lp.z, 0.5f, 0.1f, 0.5f, sRim, false, false);
                }
            }

            // ---- low wall along the island's edge, open at the entry ----
            for (float a = 12f; a <= 348f; a += 3.2f)
            {
                // Wall blocks run from 12 to 348 in steps of 3.2, about 106 of them, leaving the
                // span within 12 of 0 open where the gate pillars stand at ±10.5.
                Vector3 wp = MemAt(a, 19.35f);
                SB(wp.x, 0.1f, wp.z, 1.25f, 0.75f, 1.25f, sTile2, true, false);
                SB(wp.x, RiftClose, wp.z, 1.32f, 0.12f, 1.32f, C("6a6478"), false, false);
            }

            // ---- entry gate: two pillars and a lintel ----
            foreach (float side in new[] { -1f, 1f })
            {
                Vector3 gp = MemAt(side * 10.5f, 19.35f);
                SB(gp.x, 0.1f, gp.z, 1.9f, 0.5f, 1.9f, C("cfc4ae"), true, false);
                SB(gp.x, 0.6f, gp.z, 1.4f, 6.4f, 1.4f, sStone, true, false);
                for (int b = 0; b < 3; b++)
                    SB(gp.x, 1.6f + b * 1.9f, gp.z, 1.5f, 0.14f, 1.5f, sRim, false, false);
                SB(gp.x, 7f, gp.z, StageH, 0.4f, StageH, C("cfc4ae"), false, false);
                SB(gp.x, 7.4f, gp.z, RollTime, RollTime, RollTime, sGlow, false, true);
                AddNightLight(gp + Vector3.up * 7.6f, sGlow, 9f, 0.8f);
            }
            for (int g = -5; g <= 5; g++)
            {
                // Eleven lintel blocks 2 apart from -10 to 10 bridge the pillars at y 7, and only
                // the middle five (|g| ≤ 2) get a rim strip beneath.
                Vector3 lt = MemAt(g * 2f, 19.35f);
                SB(lt.x, 7f, lt.z, 1.25f, 0.55f, 1.25f, C(""), false, false);
                if (Mathf.Abs(g) <= 2)
                    SB(lt.x, 6.55f, lt.z, 1.2f, 0.4f, 1.2f, sRim, false, false);
            }

            // ---- path from the gate to the plaza ----
            for (float d = GalHAx1; d <= MemR; d++)
            {
                // Path tiles are laid one unit apart along MemAt's zero line, from GalHAx1 out to
                // MemR.
                Vector3 pp = MemAt(0f, d);
                SB(pp.x, 0.1f, pp.z, RuneTrigger, 0.11f, RuneTrigger, C("8a8296"), false, false);
            }

            // ---- the Names Wall, with candles and small lamps along its foot ----
            for (int w = -12; w <= 12; w++)
            {
                // 25 wall slabs spread ±50.4 (12 × 4.2) around TreeGuideArtS.
                float wa = TreeGuideArtS + w * 4.2f;
                Vector3 sp = MemAt(wa, MemWallR);
                SB(sp.x, 0.1f, sp.z, 1.15f, 2.5f, 1.15f, C("3a3446"), true, false);
                SB(sp.x, GainLife, sp.z, 1.3f, 0.18f, 1.3f, sRim, false, false);
                for (int c = 0; c < 4; c++)
                {
                    // Candle heights follow a fixed pattern: when the sum is non-negative the % 9
                    // gives one of nine steps of 0.2 from 0.6, and IceRaidLevel shifts the
                    // pattern.
                    float cy = 0.6f + ((w * 7 + c * 5 + IceRaidLevel) % 9) * 0.2f;
                    // The four candles sit at offsets -0.9, -0.3, 0.3 and 0.9 around the slab, in
                    // front of it at radius 16.8.
                    Vector3 cp = MemAt(wa + (c - 1.5f) * 0.6f, 16.8f);
                    SB(cp.x, cy, cp.z, 0.22f, 0.05f, 0.22f, sPath, false, true);
                }
                // Even w gets a small lamp, so 13 of the 25 slabs have one.
                if ((w & 1) == 0)
                {
                    Vector3 kp = MemAt(wa, 16.3f);
                    SB(kp.x, 0.1f, kp.z, 0.14f, 0.35f, 0.14f, C("f4ead2"), false, false);
                    SB(kp.x, 0.47f, kp.z, 0.08f, 0.12f, 0.08f, C(""), false, true);
                }
            }
            Vector3 wallPos = MemAt(TreeGuideArtS, FarCell);
            AddNightLight(wallPos + Vector3.up * 1.2f, C("ffc070"), 9f, 1f);
            // The prompt is chosen once from the flag at build time; UseNamesWall rewrites it when
            // the flower is first left.
            interactables.Add(new Interactable
            {
                pos = wallPos, radius = GainLife,
                prompt = Save != null && Save.memorialFlower
                    ? "Lembrar da sua família (Muro dos Nomes)"
                    : "Deixar uma flor pela sua família (Muro dos Nomes)",
                use = UseNamesWall,
            });
            // Restores an earlier offering when the island is rebuilt.
            if (Save != null && Save.memorialFlower) PlaceMemorialFlower();

            // ---- Edda, the memorial's keeper ----
            MakeNpc("Cronista Edda", "Guardiã da Memória", MemAt(8f, AltarTopR),
                new CharacterLook
                {
                    outfitStyle = 3, eyeStyle = 2, hairStyle = 4,
                    hairO = C("e8e4ee"),
                    skinO = new Color(0.9f, 0.76f, 0.71f), eyeO = new Color(0.13f, 0.11f, 0.17f),
                    outfitO = C("3e3858"), accentO = C("e2b65a"),
                    accessory = 6,
                }, OpenEddaDialog);
        }

        /// <summary>Red-violet light bleeding out of Bresten's rift — purely visual (each client
        /// throttles its own particle spawn). Checks the player is reasonably close first with
        /// plain float math, so an empty Himmelstor never touches Fx/NetSync.</summary>
        private void UpdateMemorialFx(Vector3 pp)
        {
            // memStatueTop is only assigned at the end of BuildMemorialSky, so zero here means the
            // statue has not been built.
            if (!skyMemorialFound || memStatueTop == Vector3.zero) return;
            // The distance test uses the point at island base height under the statue, not the
            // statue top.
            Vector3 top = new Vector3(memStatueTop.x, 170f, memStatueTop.z);
            // Compares squared distances against 70², avoiding a square root.
            if ((pp - top).sqrMagnitude > 70f * 70f) return;
            memFxT -= Time.deltaTime;
            if (memFxT > 0f) return;
            // Emits at most one burst per 0.07 s, about 14 per second, regardless of frame rate.
            memFxT = 0.07f;
            Color lightC = new Color(0.72f, 0.42f, 1f, 0.9f), darkC = new Color(NarrOut, 0.08f, 0.55f, 0f);
            float k = 1.5f;
            using (NetSync.Scope _fx = NetSync.Local())
            {
                // outDir points opposite memEntry, away from the spawn side, so the light motes
                // drift that way.
                Vector3 outDir = new Vector3(-memEntry.x, 0f, -memEntry.y);
                Fx.Mote(memStatueTop + Random.insideUnitSphere * 0.35f * k,
                    Vector3.up * Random.Range(0.8f, 1.6f) + outDir * Random.Range(NarrOut, 0.9f) + Random.insideUnitSphere * 0.2f,
                    lightC, darkC, Random.Range(0.12f, 0.26f), Random.Range(1.4f, 2.4f), -0.25f);
                // The second, smaller mote is added in about 60% of bursts.
                if (Random.value < 0.6f)
                    Fx.Mote(top + Vector3.up * Random.Range(1.6f, KDrumZ) * k
                        + new Vector3(Random.Range(-1.3f, 1.3f), 0f, Random.Range(-0.8f, 0.8f)) * k * RollTime,
                        Vector3.up * Random.Range(NarrOut, 0.8f) + Random.insideUnitSphere * NarrOut,
                        new Color(RiftClose, 0.6f, 1f, RiftClose), darkC, Random.Range(0.06f, 0.13f), Random.Range(1f, StageH), -0.15f);
            }
        }

        private void OpenMemorialBook(int chapter)
        {
            // MarkMemorialRead is handed in as the callback for chapters being read.
            OpenLoreBook(MemorialChapters, "MEMORIAL DA FRATURA", chapter, MarkMemorialRead);
        }

        /// <summary>Marks a chapter as read; reading the last unread one grants the one-time XP reward.</summary>
        private void MarkMemorialRead(int chapter)
        {
            if (Save == null || chapter < 0 || chapter >= MemorialChapters.Length) return;
            // One int bit per chapter; with 8 chapters, all is 255, and the bounds check above
            // keeps the shift within the chapter range.
            int bit = 1 << chapter;
            int all = (1 << MemorialChapters.Length) - 1;
            // An already-read chapter returns before saving, so the XP is granted only by the read
            // that completes the mask.
            if ((Save.memorialRead & bit) != 0) return;
            Save.memorialRead |= bit;
            if (Save.memorialRead == all)
            {
                Toast("Memorial da Fratura", "você conhece a história de Bresten  •  +" + MemorialXp + " XP", C(""));
                GainXp(MemorialXp);
            }
            // Saves after every newly read chapter, not only on completion.
            WorldSave.Save();
        }

        private int MemorialXp
        {
            // Never below CommDescMaxC; otherwise level × ItemCampfire, and CommDescMaxC when
            // there is no Save.
            get { return Mathf.Max(CommDescMaxC, Save != null ? Save.level * ItemCampfire : CommDescMaxC); }
        }

        private int MemorialReadCount
        {
            get
            {
                // Counts the set bits among the chapter positions, giving 0 when Save is null.
                int c = 0;
                if (Save != null)
                    for (int i = 0; i < MemorialChapters.Length; i++)
                        if ((Save.memorialRead & (1 << i)) != 0) c++;
                return c;
            }
        }

        private void OpenEddaDialog()
        {
            Dialog d = new Dialog { title = "Cronista Edda", color = new Color(0.89f, 0.71f, 0.35f) };
            // The text has three cases: nothing read, some read with a progress count, or all
            // read.
            int mem = MemorialReadCount;
            d.text = mem == 0
                ? "Chegue mais perto, forasteiro. Eu guardo as memórias de quem não voltou.\n\n" +
                  "Estas pedras contam a história de <b>Bresten</b>: o menino pobre de Magborg que o mundo recusou, e que virou o <b>Rei Fraturado</b>. Muita gente aqui perdeu alguém para a Fratura... você também, eu sei. Às vezes, entender de onde vem a dor é o primeiro passo para enfrentá-la.\n\n" +
                  "Toque em cada pedra para ler um capítulo. E, quando quiser, o <b>Muro dos Nomes</b> está ali atrás, esperando a sua flor."
                : mem < MemorialChapters.Length
                    ? "Você voltou. Não tenha pressa: esta história é pesada, e cada pedra guarda um pedaço dela.\n\n" +
                      "Capítulos lidos: " + mem + "/" + MemorialChapters.Length
                    : "Agora você conhece a história inteira.\n\n" +
                      "O ódio dele matou a sua família, e o de muita gente. Mas você não veio até aqui para odiar de volta. Veio para pôr um fim nisso.";
            d.Add("Ler a história desde o começo", () => { Close(); OpenMemorialBook(0); }).F();
            // "Continue" appears only for partial progress, since at zero or full there is nothing
            // to resume.
            if (mem > 0 && mem < MemorialChapters.Length)
                d.Add("Continuar de onde parei", () => { Close(); OpenMemorialBook(FirstUnreadChapter()); });
            d.Add("Até logo", Close);
            // Assigning to dialog is how each opener here presents its Dialog.
            dialog = d;
        }

        /// <summary>
        /// Reads Save without a null check; the Edda caller only reaches it when the read count is
        /// above 0, which needs a Save.
        /// </summary>
        private int FirstUnreadChapter()
        {
            for (int i = 0; i < MemorialChapters.Length; i++)
                if ((Save.memorialRead & (1 << i)) == 0) return i;
            // Falls back to the first chapter when every chapter is read.
            return 0;
        }

        private void OpenBrestenStatue()
        {
            Dialog d = new Dialog { title = "O Rei Fraturado", color = new Color(0.6f, 0.5f, 0.85f) };
            d.text =
                "<i>\"Bresten, o Rei Fraturado.\"</i>\n\n" +
                "A estátua mostra o que ele virou: um cavaleiro de armadura negra, torto e deformado, com o corpo inteiro rachado de roxo. Do elmo vaza uma névoa roxa, e as garras se apoiam numa espada enorme e serrilhada, cravada no chão.\n\n" +
                "Na base, alguém gravou: <i>\"Para que ninguém esqueça o que ele fez.\"</i>";
            d.Add("Ler a história (Pedras da Memória)", () => { Close(); OpenMemorialBook(0); });
            d.Add("Fechar", Close).F();
            dialog = d;
        }

        private void UseNamesWall()
        {
            Dialog d = new Dialog { title = "Muro dos Nomes", color = C("ffc070") };
            // The offering happens once; with no Save or a flower already placed, only the
            // remembrance text is shown.
            if (Save != null && !Save.memorialFlower)
            {
                // The flag is set and saved before the flower is placed, and PlaceMemorialFlower's
                // own guard keeps a repeat call from adding a second flower.
                Save.memorialFlower = true;
                WorldSave.Save();
                PlaceMemorialFlower();
                Sfx.Play(Snd.Gong, 0.35f, 1.2f, 0f);
                // the prompt is stale now that the flower is placed
                foreach (Interactable i in interactables)
                    if (i.prompt != null && i.prompt.StartsWith("Deixar uma flor"))
                        i.prompt = "Lembrar da sua família (Muro dos Nomes)";
                d.text =
                    "Você grava o nome da sua família na pedra e deixa uma flor branca entre as velas.\n\n" +
                    "Por um instante, a casa volta inteira na sua cabeça: o cheiro do pão, as vozes no fim da tarde... e depois o fogo, naquela noite sem lua. A marca da Árvore Mãe esquenta na sua mão, como se dissesse: <i>não foi em vão.</i>\n\n" +
                    "Centenas de nomes brilham em volta do seu. Cada um deles é alguém que a Fratura levou.";
            }
            else
                d.text =
                    "A sua flor continua ali, entre as velas, ao lado do nome da sua família.\n\n" +
                    "As pessoas de Himmelstor passam por aqui em silêncio. Algumas acendem uma vela nova. Ninguém aqui esqueceu, e ninguém vai esquecer.";
            d.Add("Ficar mais um pouco", Close).F();
            dialog = d;
        }

        /// <summary>A small white flower, box-modelled at the Names Wall once the player leaves
        /// an offering. Lives under skyRoot, so leaving the island tears it down with the rest
        /// of the sky scene.</summary>
        private void PlaceMemorialFlower()
        {
            // Returns when a flower already exists, no island was found, or the sky root is
            // missing.
            if (memFlower != null || !skyMemorialFound || skyRoot == null) return;
            // Radius 16.15 puts the flower just in front of the lamps at 16.3 and the candles at
            // 16.8.
            Vector3 p = MemAt(TreeGuideArtS, 16.15f);
            memFlower = new GameObject("FlorDaFamilia");
            memFlower.transform.SetParent(skyRoot, false);
            // Set after parenting; position is world-space, so the value holds whatever skyRoot's
            // transform is.
            memFlower.transform.position = p + new Vector3(0.35f, 0.1f, 0f);
            Transform t = memFlower.transform;
            // box-modeled flower: a stem, a leaf, five petal boxes around a centre
            VoxelFactory.Cube(t, new Vector3(0f, 0.22f, 0f), new Vector3(0.05f, 0.44f, 0.05f), new Color(0.35f, 0.6f, 0.35f), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0.08f, 0.2f, 0f), new Vector3(0.12f, 0.04f, 0.06f), C("5aa048"), false, false, true, "v");
            for (int i = 0; i < 5; i++)
            {
                // Five petals 72° apart on a 0.08 radius around the stem top.
                float a = i / 5f * Mathf.PI * 2f;
                VoxelFactory.Cube(t, new Vector3(Mathf.Cos(a) * 0.08f, 0.47f, Mathf.Sin(a) * 0.08f), new Vector3(0.09f, 0.05f, 0.09f), C("fbf7ee"), false, false, true, "v");
            }
            VoxelFactory.Cube(t, new Vector3(0f, 0.49f, 0f), new Vector3(0.05f, 0.05f, 0.05f), new Color(0.89f, 0.7f, 0.34f), true, false, false, "v");
        }
    }
}
