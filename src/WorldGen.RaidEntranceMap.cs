/*
 * Builds raid and dungeon entrance set pieces out of many Cube calls placed relative to a given
 * point, tests whether a square of terrain is level and unflagged, and produces map colors. The
 * whole-world map is filled row by row in parallel into mapPx, has low static boxes stamped over
 * it, and is then uploaded by ApplyMinimap, which must run after it. The detail map cycles through
 * detailState: WantDetailMap starts a worker only at 0, the worker sets 1 to 2 once its pixels are
 * in detailPx, and the next WantDetailMap call uploads them through ApplyDetailMap into one of two
 * alternating textures. Both maps take their terrain colors from ShadeMap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        #region Entradas de raide e masmorra

        /// <summary>Fachada da entrada da raide: plataforma, escadaria, porta luminosa, colunata, telhado em degraus,
        /// estatuas laterais, braseiros e um anel de pedras runicas ao redor.</summary>
        private void BuildRaidEntrance(Vector3 p)
        {
            // Every piece is offset from p, and the stacks chain bottom-up: a piece at y with
            // height h is followed by one at y + h, so the door posts from baseY+0.5 rising 4.6
            // meet the lintel at baseY+5.1.
            float baseY = p.y;
            Color stone = C("4a4652");
            Color trim = C("5c5866");
            Color dark = C("2c2834");
            Color mat = C("");
            Color accent = C("");
            Color glow = C("7affc8");
            Color shadow = C("");
            // The dark slab runs from baseY-0.3 to baseY+0.5, and 0.5 is the floor level that the
            // hall, door and columns stand on.
            Cube(p.x, baseY - 0.3f, p.z + 3.4f, 15f, 0.8f, 13f, dark, true, false, false);
            Cube(p.x - 3f, baseY + 0.5f, p.z - 1.5f, 3f, 0.03f, 2f, mat, false, false, false);
            // Three steps, 0.17, 0.34 and 0.51 tall and 0.6 deep, climb toward the slab top at
            // 0.5, alternating trim and stone.
            for (int i = 0; i < 3; i++)
                Cube(p.x, baseY, p.z - 4.6f + i * 0.6f, 6.4f, 0.17f * (i + 1), 0.6f, i % 2 == 0 ? trim : stone, true, false, false);
            Cube(p.x, baseY + 0.5f, p.z + 5.2f, 11f, 7f, 7f, stone, true, false, false);
            // Six dark bands 1.2 apart, from 0.5 to 6.5, sit just in front of the hall's front
            // face at z+1.7 and mark courses on its 7-tall wall.
            for (int i = 0; i < 6; i++)
                Cube(p.x, baseY + 0.5f + i * 1.2f, p.z + 1.66f, 11.02f, 0.08f, 0.02f, dark, false, false, false);
            // The doorway is layered front to back by z: the shadow panel at 1.6, then the glow at
            // 1.52, nearer the viewer and 0.6 narrower, so a 0.3 shadow border shows on each side.
            Cube(p.x, baseY + 0.5f, p.z + 1.6f, 3.4f, 4.6f, 0.1f, shadow, false, false, false);
            // Here and in the other builders, the ninth argument is true on the pieces colored
            // with glow, or with the lightened glow in the dungeon braziers, and false on the
            // rest.
            Cube(p.x, baseY + 0.55f, p.z + 1.52f, 2.8f, 4f, 0.04f, glow, false, true, false);
            Cube(p.x, baseY + 5.1f, p.z + 1.5f, 3.8f, 0.4f, 0.3f, trim, false, false, false);
            foreach (float dx in new[] { -1.85f, 1.85f })
                Cube(p.x + dx, baseY + 0.5f, p.z + 1.5f, 0.3f, 4.6f, 0.3f, trim, false, false, false);
            foreach (float dx in new[] { -1.5f, -0.9f, 0.9f, 1.5f })
                Cube(p.x + dx, baseY + 0.5f, p.z + 1.3f, 0.08f, 4f, 0.08f, C(""), false, false, false);
            // Four columns, each with a 0.4 base, a shaft from 0.9 to 6.3 and a cap ending at
            // 6.65, which is where the roof beam starts.
            foreach (float dx in new[] { -4.6f, -2.4f, 2.4f, 4.6f })
            {
                Cube(p.x + dx, baseY + 0.5f, p.z - 0.4f, 1.2f, 0.4f, 1.2f, trim, true, false, false);
                Cube(p.x + dx, baseY + 0.9f, p.z - 0.4f, 0.8f, 5.4f, 0.8f, stone, true, false, false);
                Cube(p.x + dx, baseY + 6.3f, p.z - 0.4f, 1.15f, 0.35f, 1.15f, trim, false, false, false);
            }
            Cube(p.x, baseY + 6.65f, p.z + 0.6f, 11.6f, 0.8f, 3.4f, trim, false, false, false);
            // The four roof tiers start at 7.45, the top of the beam, and rise 0.5 each while
            // narrowing by 2.7: widths 11, 8.3, 5.6 and 2.9.
            for (int i = 0; i < 4; i++)
                Cube(p.x, baseY + 7.45f + i * 0.5f, p.z + 0.6f, 11f - i * 2.7f, 0.5f, 3.2f, i % 2 == 0 ? stone : trim, false, false, false);
            // The plate on the roof front carries two shadow sockets at ±0.25, each with a small
            // glow center, and a shadow strip below them.
            Cube(p.x, baseY + 7.6f, p.z - 1.02f, 1.1f, 1f, 0.12f, accent, false, false, false);
            foreach (float dx in new[] { -0.25f, 0.25f })
            {
                Cube(p.x + dx, baseY + 8f, p.z - 1.1f, 0.3f, 0.28f, 0.04f, shadow, false, false, false);
                Cube(p.x + dx, baseY + 8.07f, p.z - 1.13f, 0.12f, 0.12f, 0.02f, glow, false, true, false);
            }
            Cube(p.x, baseY + 7.68f, p.z - 1.1f, 0.6f, 0.12f, 0.04f, shadow, false, false, false);
            // The roof over the hall block steps up at 7.5, 8.1, 9.2 and 10.2, and each layer
            // starts at the top of the one below. The 3.6-tall spire ends at 13.8, where the glow
            // cube sits.
            Cube(p.x, baseY + 7.5f, p.z + 5.2f, 11.6f, 0.6f, 7.6f, dark, false, false, false);
            Cube(p.x, baseY + 8.1f, p.z + 5.2f, 7.4f, 1.1f, 5.4f, stone, false, false, false);
            Cube(p.x, baseY + 9.2f, p.z + 5.2f, 4.6f, 1f, 3.4f, trim, false, false, false);
            Cube(p.x, baseY + 10.2f, p.z + 5.2f, 1.2f, 3.6f, 1.2f, dark, false, false, false);
            Cube(p.x, baseY + 13.8f, p.z + 5.2f, 0.6f, 0.6f, 0.6f, glow, false, true, false);
            // The side statues at ±6.2 have a 1.4 pedestal, a body, and a head set 0.3 forward
            // with two glow points at ±0.15 and two accent spikes. Mathf.Sign(dx) pushes the last
            // plate outward on each side, away from the door.
            foreach (float dx in new[] { -6.2f, 6.2f })
            {
                Cube(p.x + dx, baseY + 0.5f, p.z - 1.6f, 1.4f, 1.4f, 1.4f, stone, true, false, false);
                Cube(p.x + dx, baseY + 1.9f, p.z - 1.6f, 0.9f, 0.9f, 1f, dark, false, false, false);
                Cube(p.x + dx, baseY + 2.6f, p.z - 1.9f, 0.6f, 0.6f, 0.7f, dark, false, false, false);
                Cube(p.x + dx - 0.15f, baseY + 2.85f, p.z - 2.26f, 0.1f, 0.1f, 0.04f, glow, false, true, false);
                Cube(p.x + dx + 0.15f, baseY + 2.85f, p.z - 2.26f, 0.1f, 0.1f, 0.04f, glow, false, true, false);
                Cube(p.x + dx - 0.25f, baseY + 3.2f, p.z - 1.8f, 0.1f, 0.4f, 0.1f, accent, false, false, false);
                Cube(p.x + dx + 0.25f, baseY + 3.2f, p.z - 1.8f, 0.1f, 0.4f, 0.1f, accent, false, false, false);
                Cube(p.x + dx + Mathf.Sign(dx) * 0.7f, baseY + 2.2f, p.z - 1.4f, 0.9f, 0.9f, 0.12f, dark, false, false, false);
            }
            // The braziers at ±3.8 flank the stairs, with a post, a bowl from 1.6 and a glow block
            // from 1.9 to 2.5.
            foreach (float dx in new[] { -3.8f, 3.8f })
            {
                Cube(p.x + dx, baseY, p.z - 4.4f, 0.25f, 1.6f, 0.25f, C("3a3440"), true, false, false);
                Cube(p.x + dx, baseY + 1.6f, p.z - 4.4f, 0.8f, 0.3f, 0.8f, C("3a3440"), true, false, false);
                Cube(p.x + dx, baseY + 1.9f, p.z - 4.4f, 0.5f, 0.6f, 0.5f, glow, false, true, false);
            }
            // Twelve stones sit on a circle around p.z+3, 30 degrees apart, and the hash gives
            // each a radius from 11 to 15.
            for (int i = 0; i < 12; i++)
            {
                uint hash = Mix(i, 31, 97);
                float ang = i / 12f * Mathf.PI * 2f;
                // hash % 5 is 0 to 4, so rad is 11 to 15, and it varies only with i because the
                // other two arguments to Mix are fixed.
                float rad = 11f + hash % 5u;
                float x = p.x + Mathf.Cos(ang) * rad;
                float z = p.z + 3f + Mathf.Sin(ang) * rad;
                // Only stones in front of the entrance and near its axis are dropped. At i = 9 the
                // angle is 3π/2, so z = p.z + 3 - rad ≤ p.z - 8 and x ≈ p.x, and the stone is
                // skipped. At i = 3 it lands behind the hall and is kept.
                if (z < p.z - 3.5f && Mathf.Abs(x - p.x) < 9f) continue; // nao bloqueia a frente da entrada
                // Unlike the facade, which uses baseY, each stone stands on the terrain height at
                // its own floored position.
                float y = Height(Mathf.FloorToInt(x), Mathf.FloorToInt(z));
                // Stones 0, 3, 6 and 9 use trim and the others stone.
                Color col = i % 3 == 0 ? trim : stone;
                Cube(x, y, z, 0.8f, 1f, 0.25f, col, false, false, false);
                Cube(x, y + 1f, z, 0.55f, 0.2f, 0.25f, col, false, false, false);
                // The dark line is set 0.13 forward, onto the front face of the 0.25-deep slab.
                Cube(x, y + 0.6f, z - 0.13f, 0.3f, 0.06f, 0.02f, dark, false, false, false);
            }
        }

        /// <summary>Portal da raide: anel de blocos sobre plataforma, cabeca no topo, pilares laterais e arco de luz no chao.</summary>
        private void BuildRaidPortal(Vector3 p)
        {
            float baseY = p.y;
            Color stone = C("3c3846");
            Color trim = C("4c4858");
            Color dark = C("24202c");
            Color glow = C("7affc8");
            Color accent = C("");
            // The three platform layers top out at 0.3, 0.6 and 0.85, each narrower than the one
            // below.
            Cube(p.x, baseY - 0.3f, p.z, 13f, 0.6f, 7f, dark, true, false, false);
            Cube(p.x, baseY + 0.3f, p.z, 11f, 0.3f, 5f, stone, true, false, false);
            Cube(p.x, baseY + 0.6f, p.z + 0.2f, 9f, 0.25f, 3.4f, trim, true, false, false);
            // The steps start at baseY-0.3 and are 0.45, 0.75 and 1.05 tall, so their tops are at
            // 0.15, 0.45 and 0.75.
            for (int i = 0; i < 3; i++)
                Cube(p.x, baseY - 0.3f, p.z - 4.2f + i * 0.45f, 6f, 0.45f + i * 0.3f, 0.45f, i % 2 == 0 ? trim : stone, true, false, false);
            // Thirty blocks around a vertical circle of radius 4.4 centered 5.4 above baseY, so
            // the lowest point is at 1.0 and the highest at 9.8.
            const int segments = 30;
            const float ringR = 4.4f, ringY = 5.4f;
            for (int i = 0; i < segments; i++)
            {
                float ang = (float)i / segments * Mathf.PI * 2f;
                float dx = Mathf.Cos(ang) * ringR;
                float dy = Mathf.Sin(ang) * ringR;
                if (ringY + dy < 0.9f) continue; // abaixo do piso
                // Subtracting 0.55, half the block height, centers each 1.1 block on its ring
                // point. Stone and trim alternate.
                Cube(p.x + dx, baseY + ringY + dy - 0.55f, p.z + 0.2f, 1.1f, 1.1f, 1.5f, i % 2 == 0 ? stone : trim, true, false, false);
                // Ten of the thirty blocks, every third, get a glow plate at z-0.58, just in front
                // of the block face at z-0.55.
                if (i % 3 == 0)
                    Cube(p.x + dx, baseY + ringY + dy - 0.2f, p.z - 0.58f, 0.42f, 0.42f, 0.08f, glow, false, true, false);
            }
            // top is the highest point of the ring, baseY + 9.8, and the head is stacked from it.
            float top = baseY + ringY + ringR;
            Cube(p.x, top + 0.3f, p.z + 0.2f, 1.8f, 1.6f, 1.8f, trim, true, false, false);
            Cube(p.x, top + 0.6f, p.z - 0.72f, 1f, 0.9f, 0.1f, accent, false, false, false);
            Cube(p.x - 0.25f, top + 0.95f, p.z - 0.78f, 0.26f, 0.24f, 0.04f, C(""), false, false, false);
            Cube(p.x + 0.25f, top + 0.95f, p.z - 0.78f, 0.26f, 0.24f, 0.04f, C(""), false, false, false);
            Cube(p.x - 0.25f, top + 1f, p.z - 0.8f, 0.1f, 0.1f, 0.02f, glow, false, true, false);
            Cube(p.x + 0.25f, top + 1f, p.z - 0.8f, 0.1f, 0.1f, 0.02f, glow, false, true, false);
            // side is -1 or 1, mirroring the head spikes at ±1.1 and the pillars at ±6.3.
            foreach (float side in new[] { -1f, 1f })
            {
                Cube(p.x + side * 1.1f, top + 1.4f, p.z + 0.2f, 0.3f, 1.2f, 0.3f, accent, false, false, false);
                float pillarX = p.x + side * 6.3f;
                Cube(pillarX, baseY + 0.3f, p.z + 0.2f, 1.6f, 0.6f, 1.6f, trim, true, false, false);
                Cube(pillarX, baseY + 0.9f, p.z + 0.2f, 1.1f, 4.6f, 1.1f, stone, true, false, false);
                Cube(pillarX, baseY + 5.5f, p.z + 0.2f, 1.5f, 0.4f, 1.5f, trim, false, false, false);
                Cube(pillarX, baseY + 5.9f, p.z + 0.2f, 0.7f, 0.6f, 0.7f, accent, false, false, false);
                Cube(pillarX, baseY + 6.5f, p.z + 0.2f, 0.5f, 0.7f, 0.5f, glow, false, true, false);
                // Three glow strips 1.2 apart on the front face of the pillar shaft, at 1.6, 2.8
                // and 4.0.
                for (int i = 0; i < 3; i++)
                    Cube(pillarX, baseY + 1.6f + i * 1.2f, p.z - 0.37f, 0.5f, 0.12f, 0.04f, glow, false, true, false);
                // Five beads curve down and inward from the pillar top. The quadratic term
                // steepens the drop: y is 5.2, 4.98, 4.68, 4.3 and 3.84 for i = 0 to 4, and each
                // step moves 0.42 toward the center.
                for (int i = 0; i < 5; i++)
                    Cube(pillarX - side * (0.8f + i * 0.42f), baseY + 5.2f - i * 0.18f - i * i * 0.04f, p.z - 0.4f, 0.16f, 0.16f, 0.16f, C(""), false, false, false);
            }
            // The ten plates cover angles 0 to 0.9π of a half ellipse, 3.2 wide in x and 1.4 deep
            // toward -z. y 0.61 puts them just above the 0.6 top of the middle slab.
            for (int i = 0; i < 10; i++)
            {
                float ang = i / 10f * Mathf.PI;
                Cube(p.x + Mathf.Cos(ang) * 3.2f, baseY + 0.61f, p.z - 0.4f - Mathf.Sin(ang) * 1.4f, 0.3f, 0.03f, 0.3f, glow, false, true, false);
            }
        }

        /// <summary>Terreno plano (desnivel ate 0.6) e livre de flags 38 num quadrado de raio r, sem carimbos de assentamento.</summary>
        private bool FlatAround(int x, int z, int r)
        {
            // The previous value is saved and restored in finally, so the flag comes back even if
            // the check throws, and nested calls keep the outer setting.
            bool prev = noSettleStamps;
            noSettleStamps = true;
            try
            {
                return FlatAroundCore(x, z, r);
            }
            finally
            {
                noSettleStamps = prev;
            }
        }

        /// <summary>
        /// The result is true only if every cell of the (2r+1)² square, for example 25 cells at r =
        /// 2, is inside the world, has none of the bits of 38 set, and lies within 0.6 of the
        /// center height. It returns on the first failing cell. At r = 0 only the center cell is
        /// tested, so the height test cannot fail.
        /// </summary>
        private bool FlatAroundCore(int x, int z, int r)
        {
            // Every cell is compared with the center height, not with its neighbours, so a slow
            // slope fails as soon as its edge differs from the center by more than 0.6.
            float h0 = Height(x, z);
            for (int dz = -r; dz <= r; dz++)
            {
                for (int dx = -r; dx <= r; dx++)
                {
                    if (!InWorld(x + dx, z + dz)) return false;
                    Cell(x + dx, z + dz, out float h, out Zone zn, out byte flags);
                    if ((flags & 38) != 0) return false;
                    if (Mathf.Abs(h - h0) > 0.6f) return false;
                }
            }
            return true;
        }

        /// <summary>Cor de brilho das masmorras por zona.</summary>
        public static Color DungeonGlow(Zone zn)
        {
            // The method is static and switches only on the zone value. Zones not listed take the
            // default color.
            switch (zn)
            {
                case Zone.Forest: return C("8aff6a");
                case Zone.Desert: return C("");
                case Zone.Swamp: return C("");
                case Zone.Ice: return C("9fe8ff");
                case Zone.Ruins: return C("63e6ff");
                case Zone.Volcano: return C("");
                case Zone.Crystal: return C("");
                default: return C("");
            }
        }

        /// <summary>Entrada de masmorra: plinto em camadas, escadaria, arco com runas na cor da zona e braseiros.</summary>
        private void BuildDungeonEntrance(Vector3 p, Zone zn)
        {
            float baseY = p.y;
            Color stone = C("4a4660");
            Color trim = C("5a5670");
            Color dark = C("3a3650");
            Color light = C("6c6884");
            // The glow color comes from the zone, so the runes, strips, brazier flames and the
            // extra pieces added at the end all match the zone.
            Color glow = DungeonGlow(zn);
            Color gold = C("d9b75a");
            // The plinth layers top out at 0.3, 0.6 and 0.9, and 0.9 becomes archY.
            Cube(p.x, baseY - 0.4f, p.z + 0.6f, 9.2f, 0.7f, 8.4f, dark, true, false, false);
            Cube(p.x, baseY + 0.3f, p.z + 1f, 7.4f, 0.3f, 6.2f, stone, true, false, false);
            Cube(p.x, baseY + 0.6f, p.z + 1.4f, 5.6f, 0.3f, 4.2f, trim, true, false, false);
            // i from -3 to 3 places seven strips along the front at z-2.12 and seven along each
            // side at x ±3.72. All are just outside the faces of the middle layer and at y 0.42,
            // within its 0.3 to 0.6 height.
            for (int i = -3; i <= 3; i++)
            {
                Cube(p.x + i * 1f, baseY + 0.42f, p.z - 2.12f, 0.3f, 0.06f, 0.04f, glow, false, true, false);
                Cube(p.x + 3.72f, baseY + 0.42f, p.z + 1f + i * 0.8f, 0.04f, 0.06f, 0.3f, glow, false, true, false);
                Cube(p.x - 3.72f, baseY + 0.42f, p.z + 1f + i * 0.8f, 0.04f, 0.06f, 0.3f, glow, false, true, false);
            }
            // The steps narrow from 3.6 to 3.2 and rise to 0.3, 0.6 and 0.9, so the top step meets
            // the plinth top. Short dark walls at ±2 line them.
            for (int i = 0; i < 3; i++)
                Cube(p.x, baseY, p.z - 3.6f + i * 0.55f, 3.6f - i * 0.2f, 0.3f * (i + 1), 0.55f, i % 2 == 0 ? trim : light, true, false, false);
            foreach (float side in new[] { -1f, 1f })
                Cube(p.x + side * 2f, baseY, p.z - 3f, 0.4f, 0.75f, 1.8f, dark, true, false, false);
            float archY = baseY + 0.9f;
            // Each pillar has a base from archY to archY+0.5, a 4.3 shaft and a cap ending at
            // archY+5.2, where the lintel starts. Four glow runes on the front face are 0.95
            // apart.
            foreach (float dx in new[] { -2.4f, 2.4f })
            {
                Cube(p.x + dx, archY, p.z + 1.8f, 1.5f, 0.5f, 1.5f, light, true, false, false);
                Cube(p.x + dx, archY + 0.5f, p.z + 1.8f, 1.1f, 4.3f, 1.1f, stone, true, false, false);
                for (int i = 0; i < 4; i++)
                    Cube(p.x + dx, archY + 1f + i * 0.95f, p.z + 1.23f, 0.5f, 0.1f, 0.04f, glow, false, true, false);
                Cube(p.x + dx, archY + 4.8f, p.z + 1.8f, 1.5f, 0.4f, 1.5f, light, false, false, false);
            }
            Cube(p.x, archY + 5.2f, p.z + 1.8f, 6.4f, 0.8f, 1.5f, trim, false, false, false);
            Cube(p.x, archY + 6f, p.z + 1.8f, 4.6f, 0.5f, 1.3f, stone, false, false, false);
            Cube(p.x, archY + 6.5f, p.z + 1.8f, 2.6f, 0.45f, 1.1f, trim, false, false, false);
            // The keystone is a gold plate with a smaller glow plate slightly in front of it. The
            // loop after it adds four glow strips at ±1.1 and ±2.2, skipping i = 0 where the
            // keystone is.
            Cube(p.x, archY + 5.35f, p.z + 1.02f, 0.7f, 0.5f, 0.06f, gold, false, false, false);
            Cube(p.x, archY + 5.42f, p.z + 0.98f, 0.38f, 0.36f, 0.04f, glow, false, true, false);
            for (int i = -2; i <= 2; i++)
            {
                if (i != 0)
                    Cube(p.x + i * 1.1f, archY + 5.55f, p.z + 1.03f, 0.3f, 0.1f, 0.04f, glow, false, true, false);
            }
            // Eight glow strips 0.55 apart line each inner edge of the opening at ±1.78, and seven
            // more run across under the lintel.
            for (int i = 0; i < 8; i++)
            {
                Cube(p.x - 1.78f, archY + 0.6f + i * 0.55f, p.z + 1.3f, 0.08f, 0.3f, 0.06f, glow, false, true, false);
                Cube(p.x + 1.78f, archY + 0.6f + i * 0.55f, p.z + 1.3f, 0.08f, 0.3f, 0.06f, glow, false, true, false);
            }
            for (int i = -3; i <= 3; i++)
                Cube(p.x + i * 0.5f, archY + 4.95f, p.z + 1.3f, 0.3f, 0.08f, 0.06f, glow, false, true, false);
            // The panel at z+2, behind the strips, fills the 3.6-wide, 5.2-tall opening.
            Cube(p.x, archY, p.z + 2f, 3.6f, 5.2f, 0.12f, C(""), false, false, false);
            // The front braziers at ±3: plinth, post, bowl, glow flame, and a tip whose color is
            // halfway between glow and white.
            foreach (float dx in new[] { -3f, 3f })
            {
                Cube(p.x + dx, baseY + 0.6f, p.z - 1.4f, 0.7f, 0.25f, 0.7f, light, true, false, false);
                Cube(p.x + dx, baseY + 0.85f, p.z - 1.4f, 0.28f, 1.3f, 0.28f, C("3a3440"), true, false, false);
                Cube(p.x + dx, baseY + 2.15f, p.z - 1.4f, 0.85f, 0.3f, 0.85f, C("3a3440"), false, false, false);
                Cube(p.x + dx, baseY + 2.45f, p.z - 1.4f, 0.55f, 0.45f, 0.55f, glow, false, true, false);
                Cube(p.x + dx, baseY + 2.9f, p.z - 1.4f, 0.28f, 0.35f, 0.28f, Color.Lerp(glow, Color.white, 0.5f), false, true, false);
            }
            // Rear posts at ±3.6, behind the arch at z+3.4, each topped with a 0.7-tall glow
            // block.
            foreach (float dx in new[] { -3.6f, 3.6f })
            {
                Cube(p.x + dx, baseY + 0.6f, p.z + 3.4f, 0.8f, 0.3f, 0.8f, light, true, false, false);
                Cube(p.x + dx, baseY + 0.9f, p.z + 3.4f, 0.5f, 2.4f, 0.5f, stone, true, false, false);
                Cube(p.x + dx, baseY + 3.3f, p.z + 3.4f, 0.32f, 0.7f, 0.32f, glow, false, true, false);
            }
            // The same glow is passed on, so the extra pieces added there use the zone color as
            // well.
            EntranceGrandeur(p, zn, false, glow);
        }

        #endregion

        #region Planta e mapa

        /// <summary>Pinta o mapa do mundo inteiro em paralelo (atualiza mapProgress) e carimba por cima as caixas estaticas baixas.</summary>
        private void BuildMinimapPixels()
        {
            // Each map pixel covers step world units. For example, with step 4, pixel 0 samples
            // the cell at floor(-Half + 2), the center of its span.
            int n = MapRes;
            float step = (float)Size / n;
            mapPx = new Color32[n * n];
            int done = 0;
            // Rows are filled in parallel, and each writes only its own slice of mapPx.
            // Parallel.For returns only after all rows are done, so the box pass below sees the
            // finished terrain.
            Parallel.For(0, n, pz =>
            {
                int z = Mathf.FloorToInt(-Half + (pz + 0.5f) * step);
                for (int px = 0; px < n; px++)
                {
                    int x = Mathf.FloorToInt(-Half + (px + 0.5f) * step);
                    // The slope offset is the step rounded, but at least 2 cells, so neighbouring
                    // height samples are never the same cell.
                    mapPx[pz * n + px] = PureMapColor(x, z, Mathf.Max(2, Mathf.RoundToInt(step)));
                }
                Interlocked.Increment(ref done);
                // done is counted with Interlocked because rows finish on different threads, and
                // mapProgress goes from 0 to 1 as rows complete.
                mapProgress = (float)done / n;
            });
            foreach (KeyValuePair<long, List<Box>> chunk in staticBoxes)
            {
                foreach (Box b in chunk.Value)
                {
                    // Only boxes whose bottom is at or below 24 and that collide or glow reach the
                    // map, so high and purely decorative pieces leave the terrain visible.
                    if (b.min.y > 24f) continue;
                    if (!b.collide && !b.glow) continue;
                    // Floor on the low edge and ceil on the high edge mark every pixel the box
                    // touches, even partly. The clamped loops then drop pixels outside 0 to n-1.
                    int x0 = Mathf.FloorToInt((b.min.x + Half) / step);
                    int x1 = Mathf.CeilToInt((b.max.x + Half) / step);
                    int z0 = Mathf.FloorToInt((b.min.z + Half) / step);
                    int z1 = Mathf.CeilToInt((b.max.z + Half) / step);
                    for (int z = Mathf.Max(0, z0); z < Mathf.Min(n, z1); z++)
                        for (int x = Mathf.Max(0, x0); x < Mathf.Min(n, x1); x++)
                            mapPx[z * n + x] = (Color)b.col * 0.9f;
                }
            }
        }

        /// <summary>
        /// This must follow BuildMinimapPixels. Afterwards it drops mapPx, so the pixel array is
        /// held only as long as the upload needs it.
        /// </summary>
        private void ApplyMinimap()
        {
            // With HideAndDontSave, Unity neither saves this texture nor unloads it on its own.
            minimap = new Texture2D(MapRes, MapRes, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave
            };
            minimap.SetPixels32(mapPx);
            minimap.Apply();
            mapPx = null;
        }

        #region Mapa detalhado em runtime

        /// <summary>Mapa detalhado sendo gerado em background.</summary>
        public bool detailBusy { get { return detailState == 1; } }

        /// <summary>Pede o mapa detalhado em volta do centro visto. Espera o pedido ficar estavel (salvo now), ignora quando o
        /// mapa do mundo ja basta ou o atual ainda cobre a vista, e gera o novo numa thread.</summary>
        public void WantDetailMap(Vector2 center, float viewW, float viewH, float screenMpp, bool now = false)
        {
            // Finished worker pixels are uploaded here, on the caller's thread, since the texture
            // calls belong on Unity's main thread.
            if (detailState == 2) ApplyDetailMap();
            Vector4 ask = new Vector4(center.x, center.y, viewW, viewH);
            // This is the debounce. When center or size has moved by more than 0.5 since the last
            // call, the request is stored and a 0.1 s wait starts again, so a map that keeps
            // moving never starts a job until it rests.
            if (!now && (ask - detailLastAsk).sqrMagnitude > 0.25f)
            {
                detailLastAsk = ask;
                detailStableAt = Time.unscaledTime + 0.1f;
                return;
            }
            if (now)
            {
                detailLastAsk = ask;
                detailStableAt = 0f;
            }
            // A job starts only when the wait is over and no job is running or waiting for upload.
            if (Time.unscaledTime < detailStableAt || detailState != 0) return;
            // The step is 0.9 of the screen's meters per pixel, and at least 1 world unit. If the
            // world map already reaches 90% of that detail, no detail map is made.
            float step = Mathf.Max(1f, screenMpp * 0.9f);
            if (step * MapRes >= Size * 0.9f) return;
            // The square span covers at least 1.8 times the larger view side, and the step is then
            // recomputed to fit span into DetailRes. For example, DetailRes 512 and screenMpp 2
            // give step 1.8 and span 921.6, but an 800×600 view raises span to 1440, so step
            // becomes 2.8125.
            float span = Mathf.Max(DetailRes * step, Mathf.Max(viewW, viewH) * 1.8f);
            step = span / DetailRes;
            // The current map is kept if it fully contains the view, is no coarser than 1.5 times
            // the screen step, and is no finer than 0.6 of the new step.
            if (detailMap != null
                && center.x - viewW / 2f >= detailRect.x && center.y - viewH / 2f >= detailRect.y
                && center.x + viewW / 2f <= detailRect.xMax && center.y + viewH / 2f <= detailRect.yMax
                && detailStep <= Mathf.Max(1f, screenMpp) * 1.5f && detailStep >= step * 0.6f)
                return;

            Rect rect = new Rect(center.x - span / 2f, center.y - span / 2f, span, span);
            // The target rect and step are stored before the job starts. Since no new job starts
            // until detailState is back to 0, ApplyDetailMap reads the values of the job it is
            // uploading.
            detailPending = rect;
            detailPendingStep = step;
            // Box lists are gathered on this thread and only read by the worker. They are
            // collected only when step is 6 or less and the rect spans at least 6000 chunks or
            // fewer; tile boxes are added only at step 3 or less. Coarser maps show terrain only.
            List<List<Box>> lists = new List<List<Box>>();
            int cx0 = ChunkOf(rect.x), cx1 = ChunkOf(rect.xMax);
            int cz0 = ChunkOf(rect.y), cz1 = ChunkOf(rect.yMax);
            if (step <= 6f && (cx1 - cx0 + 1) * (cz1 - cz0 + 1) <= 6000)
            {
                for (int cz = cz0; cz <= cz1; cz++)
                {
                    for (int cx = cx0; cx <= cx1; cx++)
                    {
                        if (staticBoxes.TryGetValue(Key2(cx, cz), out List<Box> chunkBoxes)) lists.Add(chunkBoxes);
                        if (step <= 3f)
                        {
                            List<Box> tile = TileBoxes(cx, cz);
                            if (tile != null) lists.Add(tile);
                        }
                    }
                }
            }
            detailState = 1;
            // The worker leaves two cores free, with at least one for itself, and runs as a
            // below-normal background thread.
            int cores = Mathf.Max(1, SystemInfo.processorCount - 2);
            new Thread(() =>
            {
                try
                {
                    Color32[] px = new Color32[DetailRes * DetailRes];
                    // Unlike the world map, the slope offset here can be 1 cell, since fine steps
                    // need close neighbours.
                    int slope = Mathf.Max(1, Mathf.RoundToInt(step));
                    Parallel.For(0, DetailRes, new ParallelOptions { MaxDegreeOfParallelism = cores }, pz =>
                    {
                        int z = Mathf.FloorToInt(rect.y + (pz + 0.5f) * step);
                        for (int x = 0; x < DetailRes; x++)
                            px[pz * DetailRes + x] = PureMapColor(Mathf.FloorToInt(rect.x + (x + 0.5f) * step), z, slope);
                    });
                    foreach (List<Box> boxes in lists)
                    {
                        for (int i = 0; i < boxes.Count; i++)
                        {
                            Box b = boxes[i];
                            if (b.min.y > 24f) continue;
                            if (!b.collide && !b.glow) continue;
                            int x0 = Mathf.FloorToInt((b.min.x - rect.x) / step);
                            int x1 = Mathf.CeilToInt((b.max.x - rect.x) / step);
                            int z0 = Mathf.FloorToInt((b.min.z - rect.y) / step);
                            int z1 = Mathf.CeilToInt((b.max.z - rect.y) / step);
                            // Boxes entirely outside the rect are skipped before their color is
                            // computed, and alpha is forced to 255 after the 0.9 dimming.
                            if (x1 <= 0 || z1 <= 0 || x0 >= DetailRes || z0 >= DetailRes) continue;
                            Color32 col = (Color)b.col * 0.9f;
                            col.a = 255;
                            for (int z = Mathf.Max(0, z0); z < Mathf.Min(DetailRes, z1); z++)
                                for (int x = Mathf.Max(0, x0); x < Mathf.Min(DetailRes, x1); x++)
                                    px[z * DetailRes + x] = col;
                        }
                    }
                    // detailPx is written before detailState becomes 2, because the main thread
                    // checks the state and then reads the array.
                    detailPx = px;
                    detailState = 2;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[Draziland] mapa detalhado: " + ex.Message);
                    // On failure the state goes back to 0, so a later call can start again. The
                    // pending rect is left as it was.
                    detailState = 0;
                }
            }) { IsBackground = true, Priority = System.Threading.ThreadPriority.BelowNormal }.Start();
        }

        /// <summary>Sobe os pixels gerados para a textura livre da bancada dupla; o mapa anterior fica em detailPrev para o fade.</summary>
        private void ApplyDetailMap()
        {
            // The array is taken and the field cleared at once, so the same pixels are not
            // uploaded twice. A null result just resets the state.
            Color32[] px = detailPx;
            detailPx = null;
            if (px == null)
            {
                detailState = 0;
                return;
            }
            // detailCur alternates 0 and 1. The slot written is the one from two uploads ago, so
            // the texture just shown, now kept as detailPrev, is not overwritten while it fades
            // out.
            detailCur ^= 1;
            if (detailTex[detailCur] == null)
            {
                detailTex[detailCur] = new Texture2D(DetailRes, DetailRes, TextureFormat.RGBA32, false)
                {
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp,
                    hideFlags = HideFlags.HideAndDontSave
                };
            }
            detailPrev = detailMap;
            detailPrevRect = detailRect;
            detailPrevStep = detailStep;
            detailMap = detailTex[detailCur];
            // The Color32 array matches the RGBA32 layout. Apply(false, false) builds no mipmaps
            // and keeps the pixels readable.
            detailMap.SetPixelData(px, 0, 0);
            detailMap.Apply(false, false);
            detailRect = detailPending;
            detailStep = detailPendingStep;
            detailState = 0;
            // detailShownAt stamps the swap time, which the fade between detailPrev and detailMap
            // can count from.
            detailShownAt = Time.unscaledTime;
        }

        #endregion

        /// <summary>Cor do mapa a partir do terreno base, sem estruturas (seguro fora da thread principal).</summary>
        private Color32 PureMapColor(int x, int z, int slope)
        {
            // Points outside the world get the same fixed color as cells with flag 32 in ShadeMap.
            if (!InWorld(x, z)) return new Color32(42, 110, 176, 255);
            CellBase(x, z, out float h, out Zone zn, out byte flags);
            // Neighbours slope cells away in +x and +z give the height differences that ShadeMap
            // uses to dim steps.
            return ShadeMap(x, z, h, zn, flags, Height2(x + slope, z, true), Height2(x, z + slope, true));
        }

        /// <summary>
        /// With pure set, the height comes from CellBase, and 0 outside the world. Otherwise it
        /// comes from Height.
        /// </summary>
        private float Height2(int x, int z, bool pure)
        {
            if (!pure) return Height(x, z);
            if (!InWorld(x, z)) return 0f;
            CellBase(x, z, out float h, out Zone zn, out byte flags);
            return h;
        }

        private Color32 ShadeMap(int x, int z, float h, Zone zn, byte f, float hx, float hz)
        {
            if ((f & 32) != 0) return new Color32(42, 110, 176, 255);
            Color col = TopColor(x, z, h, zn, f, out _);
            // The base shade ramps from 0.82 at height 0 to 1.0 at height 12 and above. Flag 2
            // replaces it with 0.95, and the other factors multiply onto that.
            float shade = 0.82f + 0.18f * Mathf.Clamp01(h / 12f);
            if ((f & 2) != 0) shade = 0.95f;
            // A height change of 1 or more toward either neighbour darkens by 0.8. Above 20 there
            // is a further factor of 0.9 to 1.0 over 20 to 80. For example, h 6 on flat ground
            // gives 0.91, and h 50 on a step gives 1.0 × 0.8 × 0.95 = 0.76.
            if (Mathf.Abs(hx - h) >= 1f || Mathf.Abs(hz - h) >= 1f) shade *= 0.8f; // degrau
            if (h >= 20f) shade *= 0.9f + 0.1f * Mathf.Clamp01((h - 20f) / 60f);
            col *= shade;
            // Alpha is reset after the multiply, since scaling a Color also scales its alpha.
            col.a = 1f;
            return col;
        }

        /// <summary>
        /// This version uses Cell and Height rather than the base terrain calls, with a fixed
        /// neighbour offset of 2.
        /// </summary>
        private Color32 MapColor(int x, int z)
        {
            if (!InWorld(x, z)) return new Color32(42, 110, 176, 255);
            Cell(x, z, out float h, out Zone zn, out byte flags);
            return ShadeMap(x, z, h, zn, flags, Height(x + 2, z), Height(x, z + 2));
        }

        #endregion
    }
}
