/*
 * Builds the cathedral grounds: a floor-colour lookup by offset and distance from CathedralPos,
 * stained-glass panels and a rose window made of many small blocks, benches that register seats,
 * and garden fountains that register a position and a night light. Vitral and RoseWindow each use
 * a local P helper that swaps the lateral and depth axes by wall orientation before calling K,
 * which offsets the plan coordinates by kOrigin and hands them to SB.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Returns null beyond the CathGarden radius; otherwise the region tests run in order and
        /// the first match wins. So the strip dx -47..-44 with |dz|&lt;24 takes the cathedral
        /// colours, not the narthex ones, and the gap between radius 53 and 56.8 falls through to
        /// the garden.
        /// </summary>
        Color? CathedralFloor(float x, float z)
        {
            float dx = x - CathedralPos.x, dz = z - CathedralPos.z;
            float dr = Mathf.Sqrt(dx * dx + dz * dz);
            if (dr > CathGarden) return null;
            // Two-unit checker cells: x=3, z=1 gives 1+0, odd, so the second shade. Negative odd
            // sums give -1 from %, which is still not 0, so the pattern keeps alternating across
            // zero.
            bool ck = (Mathf.FloorToInt(x / 2f) + Mathf.FloorToInt(z / 2f)) % 2 == 0;
            // -- catedral
            if (dx > -47f && dx < 49f && Mathf.Abs(dz) < 29f) return ck ? C("efe9dc") : C("e2dacb");
            // -- nártex
            if (dx < -44f && Mathf.Abs(dz) < 24f) return ck ? C("f1ebde") : C("e2dacb");
            // -- ruelas traseira (ao norte) e da direita
            if (Mathf.Abs(dz) < 3f || Mathf.Abs(dx - 10f) < 2.5f) return ck ? C("f1ebde") : C("e2dacb");
            // -- trilha-caminho em volta do bosque
            if (dr > 49.5f && dr < 53f) return ck ? C("f1ebde") : C("e2dacb");
            // -- muralha
            if (dr > 56.8f) return C("cfc8ba");
            // -- bosque/jardim (relva com pontos)
            bool dots = Mathf.PerlinNoise(x * 0.09f + 11f, z * 0.09f + 5f) > 0.62f;
            return dots ? C("74b664") : C("66ad5a");
        }

        /// <summary>
        /// Only u and v are shifted by kOrigin; y is passed through unchanged.
        /// </summary>
        void K(float u, float y, float v, float su, float sy, float sv, Color c, bool collide = true, bool glow = false)
        { SB(kOrigin.x + u, y, kOrigin.z + v, su, sy, sv, c, collide, glow); }

        /// <summary>
        /// Letters without their own case get a blue checker by cell parity: r=0, c=3 is odd, so
        /// the darker blue.
        /// </summary>
        static Color GlassCol(char ch, int r, int c)
        {
            switch (ch)
            {
                case 'y': return VoxelFactory.Hex("ffd34d");   // halo
                case 'r': return VoxelFactory.Hex("d8303a");
                case 'g': return VoxelFactory.Hex("2fb85a");
                case 'o': return VoxelFactory.Hex("b8692a");
                case 'p': return VoxelFactory.Hex("8a4ad8");
                case 'w': return VoxelFactory.Hex("f4f0ff");
                case 's': return VoxelFactory.Hex("ffd0a8");   // pele
                case 'c': return VoxelFactory.Hex("3ab8e8");   // olhos
                case 'b': return VoxelFactory.Hex("1e3aa8");
                default:  return (((r + c) & 1) == 0) ? VoxelFactory.Hex("2a4ad8") : VoxelFactory.Hex("1e36a0");
            }
        }

        /// <summary>
        /// Row 0 of art is the top row, and art[0].Length sets the column count for every row, so
        /// art must be non-empty and no row may be shorter. When alongU is true the panel spreads
        /// along u with depth along v; otherwise the axes swap.
        /// </summary>
        void Vitral(float u, float y0, float v, bool alongU, string[] art, float px, float wallT)
        {
            void P(float lat, float y, float sl, float sy, float depth, Color c, bool glow)
            {
                if (alongU) K(u + lat, y, v, sl, sy, depth, c, false, glow);
                else K(u, y, v + lat, depth, sy, sl, c, false, glow);
            }
            int rows = art.Length, cols = art[0].Length;
            float W = cols * px, H = rows * px;
            // tela escura por trás
            P(0f, y0 - 0.05f, W + 0.1f, H + 0.1f, wallT + 0.04f, C("24202e"), false);
            for (int r = 0; r < rows; r++)
            {
                // Trims the top two rows into an arch. With cols=9, row 0 draws columns 3..5 and
                // row 1 draws columns 2..6.
                int lo = (r == 1) ? (cols - 5) / 2 : ((r == 0) ? (cols - 3) / 2 : 0);
                for (int c = lo; c < cols - lo; c++)
                {
                    // Centres the columns on u/v: with cols=9, column 0 sits at -4px and column 8
                    // at +4px.
                    float lat = (c - (cols - 1) / 2f) * px;
                    float y = y0 + (rows - 1 - r) * px;
                    // Each pane is 0.06 smaller than px, which leaves dark seams, and is deeper
                    // than the backing so it shows in front of it.
                    P(lat, y + 0.03f, px - 0.06f, px - 0.06f, wallT + 0.1f, GlassCol(art[r][c], r, c), true);
                }
            }
            // chumbos em volta
            Color lead = C("e2dacb");
            P(-(W / 2f) - 0.15f, y0 - 0.2f, 0.3f, H + 0.3f, wallT + 0.5f, lead, false);
            P((W / 2f) + 0.15f, y0 - 0.2f, 0.3f, H + 0.3f, wallT + 0.5f, lead, false);
            P(0f, y0 - 0.35f, W + 0.7f, 0.3f, wallT + 0.6f, lead, false);
            P(0f, y0 + H, W + 0.5f, 0.3f, wallT + 0.5f, lead, false);
        }

        /// <summary>
        /// normalU means the window faces along u, so its width runs along v. This is the reverse
        /// of Vitral's alongU flag.
        /// </summary>
        void RoseWindow(float u, float yc, float v, bool normalU, int R, float px, float wallT)
        {
            void P(float lat, float y, float sl, float sy, float depth, Color m, bool glow)
            {
                if (normalU) K(u, y, v + lat, depth, sy, sl, m, false, glow);
                else K(u + lat, y, v, sl, sy, depth, m, false, glow);
            }
            string[] pet = { "d8303a", "2a4ad8", "ffd34d", "2fb85a", "8a4ad8", "3ab8e8" };
            Color dark = C("24202e"), lead = C("d9b75a");
            // tela de fundo
            P(0f, yc - R * px - 0.1f, (2 * R + 1) * px + 0.2f, (2 * R + 1) * px + 0.2f, wallT + 0.04f, dark, false);
            for (int a = -R; a <= R; a++) for (int b = -R; b <= R; b++)
            {
                // rr is the cell's distance from the centre as a fraction of R; cells up to 1.02
                // are kept so the rim stays round.
                float rr = Mathf.Sqrt((float)(a * a + b * b)) / R;
                if (rr > 1.02f) continue;
                Color m; bool glow = true;
                float t = Mathf.Atan2(b, a) / (Mathf.PI * 2f) + 0.5f;
                // t reaches 1.0 when b=0 and a<0, and floor(12) would be 12, so % 12 folds it back
                // into wedge 0. wt is the cell's position inside its wedge, from 0 to 1.
                int wedge = Mathf.FloorToInt(t * 12f) % 12;
                float wt = t * 12f - Mathf.Floor(t * 12f);
                // The tests run from the outside in: a lead rim, a gold centre, a middle ring
                // coloured by wedge pair, lead spokes within 0.08 of a wedge edge, then two outer
                // colour bands.
                if (rr > 0.9f) { m = lead; glow = false; }
                else if (rr < 0.16f) m = C("ffe680");
                else if (rr < 0.3f) m = C(pet[(wedge / 2) % pet.Length]);   // anel do meio por dupla de chanfros
                else if (Mathf.Abs(wt - 0.5f) > 0.42f) { m = lead; glow = false; }
                else if (rr < 0.6f) m = C(pet[(wedge + 1) % pet.Length]);   // anel de fora
                else m = Mathf.Abs(wt - 0.5f) < 0.16f ? dark : C(pet[(wedge + 3) % pet.Length]);
                // Non-glowing lead cells are deeper (0.3 rather than 0.1), so they stand out from
                // the glass.
                P(a * px, yc + b * px - px / 2f + 0.03f, px - 0.05f, px - 0.05f, wallT + (glow ? 0.1f : 0.3f), m, glow);
            }
        }

        void Bench(float x, float z, float yaw, Color wood)
        {
            // When |sin(yaw)| is below 0.5 (yaw near 0 or 180), the bench runs along x; otherwise
            // it runs along z.
            bool acrossX = Mathf.Abs(Mathf.Sin(yaw * Mathf.Deg2Rad)) < 0.5f;
            Vector2 fwd = new Vector2(Mathf.Sin(yaw * Mathf.Deg2Rad), Mathf.Cos(yaw * Mathf.Deg2Rad)); // olha na frente
            const float L = 2.2f;
            Color metal = C("ece6d8");
            if (acrossX)
            {
                SB(x - L / 2f + 0.2f, 0f, z, 0.3f, 0.45f, 0.6f, metal, false, false);
                SB(x + L / 2f - 0.2f, 0f, z, 0.3f, 0.45f, 0.6f, metal, false, false);
                SB(x, 0.45f, z, L, 0.12f, 0.62f, wood, false, false);                       // assento
                // The backrest sits 0.28 behind the seat, opposite the direction fwd points.
                SB(x, 0.57f, z - fwd.y * 0.28f, L, 0.6f, 0.1f, wood, false, false);          // encosto (atrás)
            }
            else
            {
                SB(x, 0f, z - L / 2f + 0.2f, 0.6f, 0.45f, 0.3f, metal, false, false);
                SB(x, 0f, z + L / 2f - 0.2f, 0.6f, 0.45f, 0.3f, metal, false, false);
                SB(x, 0.45f, z, 0.62f, 0.12f, L, wood, false, false);
                SB(x - fwd.x * 0.28f, 0.57f, z, 0.1f, 0.6f, L, wood, false, false);
            }
            // The seat is registered 0.05 ahead of the bench centre with the same yaw, so it faces
            // the way the bench looks.
            seats.Add(new Seat {
                pos = new Vector3(x + fwd.x * 0.05f, 170.12f, z + fwd.y * 0.05f),
                yaw = yaw, label = "Sentar no banco" });
        }

        void GardenFountain(float x, float z, float r)
        {
            Color rim = C("ffffff"), stone = C("e2dacb"), gold = C("d9b75a");
            // At least 12 rim blocks: r=4 gives 20, while r=2 would give 10 and is raised to 12.
            int seg = Mathf.Max(12, Mathf.RoundToInt(r * 5f));  // guarda na circunferência
            for (int i = 0; i < seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                // Only these rim blocks and the central column collide; the basin, water and
                // ornaments are passed collide=false.
                SB(x + Mathf.Cos(a) * r, 0f, z + Mathf.Sin(a) * r, 1.0f, 0.75f, 1.0f, rim, true, false);
            }
            SB(x, 0f, z, r * 1.75f, 0.35f, r * 1.75f, stone, false, false);       // base
            SB(x, 0.35f, z, r * 1.7f, 0.12f, r * 1.7f, C("89d8e8"), false, true); // agua
            SB(x, 0f, z, 1.2f, 2.4f, 1.2f, rim, true, false);                      // coluna
            SB(x, 2.4f, z, 3.0f, 0.3f, 3.0f, stone, false, false);                 // bacia
            SB(x, 2.7f, z, 2.6f, 0.1f, 2.6f, C("ffd34d"), false, true);
            SB(x, 2.7f, z, 0.6f, 1.4f, 0.6f, rim, false, false);
            SB(x, 4.1f, z, 1.2f, 0.2f, 1.2f, gold, false, false);
            SB(x, 4.3f, z, 0.4f, 0.4f, 0.4f, C("ffd34d"), false, true);
            cathFountains.Add(new Vector3(x, 174.4f, z));
            AddNightLight(new Vector3(x, 172f, z), C("ffd34d"), 10f, 1.0f);
        }
    }
}
