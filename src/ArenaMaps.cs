/*
 * Builds the themed arena maps and picks them for the classic arena. Build turns a map index and
 * mode into one list of coloured boxes: a checkered floor, a glowing ring, a low wall and themed
 * props. WorldGen.BuildBoxMesh bakes that list, and a fixed seed makes each map and mode come out
 * identical every time. The arcade helpers step through ArcadeOrder and resolve the random choice
 * (-1) to a real index. AmbientMote spawns one theme particle, paced by the caller with
 * AmbientInterval, and the shared materials are created lazily on first use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Mapas temáticos da arena: os três da Arena PvP do mundo (cerejeiras, Lumenrael e deserto)
    /// e, na arena clássica (arcade), a lista com a arena de painéis na frente e o sorteio.
    /// </summary>
    public static class ArenaMaps
    {
        /// <summary>0 = arena clássica; 1 a 3 = os mapas da Arena PvP.</summary>
        public static readonly string[] ArcadeNames = { "Arena Clássica", ArenaPvp.MapNames[0], ArenaPvp.MapNames[1], ArenaPvp.MapNames[2] };
        /// <summary>
        /// Indexed like ArcadeNames, so both arrays must keep the same length and order.
        /// </summary>
        static readonly string[] ArcadeSubs = { "piso de painéis, pilares e cristais", ArenaPvp.MapSubs[0], ArenaPvp.MapSubs[1], ArenaPvp.MapSubs[2] };
        // ordem das setas: os mapas e, por último, o sorteio (-1)
        static readonly int[] ArcadeOrder = { 0, 1, 2, 3, -1 };

        /// <summary>
        /// Seconds between ambient motes; ArenaMapRuntime resets its countdown to this value after
        /// each one.
        /// </summary>
        public const float AmbientInterval = 0.25f;

        /// <summary>
        /// Created once by EnsureMats and shared by every map built without explicit materials.
        /// </summary>
        static Material arcadeLit, arcadeGlow;

        public static Material ArcadeLit { get { EnsureMats(); return arcadeLit; } }
        public static Material ArcadeGlow { get { EnsureMats(); return arcadeGlow; } }

        static void EnsureMats()
        {
            // Both materials are assigned together, so checking one is enough.
            if (arcadeLit != null) return;
            var ls = Resources.Load<Shader>("RennemexVertexLit");
            var gs = Resources.Load<Shader>("RennemexVertexGlow");
            // If a shader resource is not found, falls back to VoxelFactory's lit or unlit white
            // material.
            arcadeLit = ls != null ? new Material(ls) : new Material(VoxelFactory.Lit(Color.white));
            arcadeGlow = gs != null ? new Material(gs) : new Material(VoxelFactory.Unlit(Color.white));
        }

        /// <summary>
        /// Out-of-range indices clamp to the first or last name instead of throwing.
        /// </summary>
        public static string ArcadeName(int map) => map < 0 ? "Aleatória" : ArcadeNames[Mathf.Clamp(map, 0, ArcadeNames.Length - 1)];

        public static string ArcadeSub(int map) => map < 0 ? "um mapa sorteado a cada partida" : ArcadeSubs[Mathf.Clamp(map, 0, ArcadeSubs.Length - 1)];

        public static int CycleArcade(int cur, int dir)
        {
            int i = System.Array.IndexOf(ArcadeOrder, cur);
            if (i < 0) i = 0;
            int n = ArcadeOrder.Length;
            // Wraps both ways. From -1 going forward gives 0, and from 0 going back gives -1,
            // since (-1 % 5 + 5) % 5 = 4. An unknown cur restarts from position 0.
            return ArcadeOrder[((i + dir) % n + n) % n];
        }

        /// <summary>Mapa de fato jogado: o sorteio (-1) vira um dos quatro.</summary>
        public static int ResolveArcade(int map)
        {
            // The int overload excludes the upper bound, so the result is 0 to 3.
            if (map < 0) return Random.Range(0, ArcadeNames.Length);
            return Mathf.Clamp(map, 0, ArcadeNames.Length - 1);
        }

        /// <summary>Uma partícula solta perto de <paramref name="at"/>: pétala, vaga-lume ou areia.</summary>
        public static void AmbientMote(int map, Vector3 at)
        {
            // Spawns within 12 m sideways and 2 to 7 m above the point.
            Vector3 p = at + new Vector3(Random.Range(-12f, 12f), Random.Range(2f, 7f), Random.Range(-12f, 12f));
            // Expects the Build map index (0 to 2); values above 2 fall to sand and values below 0
            // to petals.
            switch (Mathf.Clamp(map, 0, 2))
            {
                case 0:
                    Fx.Mote(p, new Vector3(Random.Range(0.3f, 0.9f), -0.6f, Random.Range(-0.4f, 0.4f)),
                        new Color(1f, 0.72f, 0.86f), new Color(1f, 0.86f, 0.93f, 0f), 0.09f, 3.5f, 0.05f);
                    break;
                case 1:
                    Fx.Mote(p, new Vector3(Random.Range(-0.3f, 0.3f), 0.25f, Random.Range(-0.3f, 0.3f)),
                        new Color(0.55f, 0.9f, 1f), new Color(0.8f, 1f, 0.9f, 0f), 0.07f, 2.8f);
                    break;
                default:
                    // Sand stays low, 0.2 to 1.5 m above the point, and drifts fast sideways.
                    p.y = at.y + Random.Range(0.2f, 1.5f);
                    Fx.Mote(p, new Vector3(Random.Range(1.5f, 3f), 0.1f, Random.Range(-0.6f, 0.6f)),
                        new Color(0.95f, 0.8f, 0.55f, 0.6f), new Color(1f, 0.9f, 0.7f, 0f), 0.12f, 2.2f);
                    break;
            }
        }

        struct Pal { public Color floor, floor2, ring, wall, ground, accent, glow; }

        static Pal PalOf(int map)
        {
            switch (map)
            {
                case 0:
                    return new Pal { floor = VoxelFactory.Hex("c9a27a"), floor2 = VoxelFactory.Hex("b98f68"), ring = VoxelFactory.Hex("ffb3cf"),
                        wall = VoxelFactory.Hex("8a5a3a"), ground = VoxelFactory.Hex("6fae5a"), accent = VoxelFactory.Hex("ff9cc4"), glow = VoxelFactory.Hex("ffd27a") };
                case 1:
                    return new Pal { floor = VoxelFactory.Hex("e8ecf2"), floor2 = VoxelFactory.Hex("d6dde8"), ring = VoxelFactory.Hex("7ad0ff"),
                        wall = VoxelFactory.Hex("f4f6fa"), ground = VoxelFactory.Hex("4f8f5a"), accent = VoxelFactory.Hex("3f6f4a"), glow = VoxelFactory.Hex("73d6ff") };
                default:
                    return new Pal { floor = VoxelFactory.Hex("d9b77a"), floor2 = VoxelFactory.Hex("cda86a"), ring = VoxelFactory.Hex("ffc76a"),
                        wall = VoxelFactory.Hex("c49a5e"), ground = VoxelFactory.Hex("e2c488"), accent = VoxelFactory.Hex("a87c48"), glow = VoxelFactory.Hex("ffb04a") };
            }
        }

        /// <summary>
        /// Monta o mapa <paramref name="map"/> (0 a 2) com o raio do modo (1x1, 2x2, 4x4) centrado em
        /// <paramref name="o"/>: piso redondo com o anel, muro baixo na borda e o cenário do tema em volta.
        /// </summary>
        public static ArenaMapBuild Build(int map, int mode, Vector3 o, Transform parent, Material lit, Material glow, string name)
        {
            // Clamped so the palette, the prop switch and MapColor all get a valid PvP map.
            map = Mathf.Clamp(map, 0, ArenaPvp.Maps - 1);
            if (lit == null) lit = ArcadeLit;
            if (glow == null) glow = ArcadeGlow;
            float R = ArenaPvp.RadiusOf(mode);
            Pal pal = PalOf(map);
            // Seeded from map and mode only, so the same pair always yields the same layout. Every
            // Rnd call below consumes the sequence, so adding or reordering calls shifts every
            // later random value.
            var rng = new System.Random(7919 * (map + 1) + mode);
            float Rnd(float a, float b) => a + (float)rng.NextDouble() * (b - a);

            Transform root = new GameObject(name).transform;
            root.SetParent(parent, false);
            // Set after parenting, so o is a world position whatever the parent's transform.
            root.position = o;

            var boxes = new List<WorldGen.Box>();
            // Normalizes the corners so a and b can come in any order; g marks glowing boxes and
            // col sets the box's collide flag.
            void B(Vector3 a, Vector3 b, Color c, bool g = false, bool col = true)
                => boxes.Add(new WorldGen.Box { min = Vector3.Min(a, b), max = Vector3.Max(a, b), col = c, glow = g, collide = col });

            // piso: ladrilhos de 2 m até a borda externa (raio + 8)
            float outer = R + 8f;
            // 2 m tiles cover a square of side 2 × outer; with R = 20, x runs from -28 up to 26.
            for (float x = -outer; x < outer; x += 2f)
                for (float z = -outer; z < outer; z += 2f)
                {
                    // Distance is measured at the tile centre, so a tile counts as arena floor
                    // when its centre lies under R.
                    float d = new Vector2(x + 1f, z + 1f).magnitude;
                    Color c;
                    float top = 0f;
                    if (d < R)
                    {
                        c = (((int)(x / 2f) + (int)(z / 2f)) & 1) == 0 ? pal.floor : pal.floor2;
                        c = Color.Lerp(c, Color.black, Rnd(0f, 0.06f));
                        // Inner ring band: with R = 20, tiles whose centres lie between 8.2 and
                        // 9.8 m are tinted 55% toward the ring colour.
                        if (Mathf.Abs(d - R * 0.45f) < 0.8f) c = Color.Lerp(c, pal.ring, 0.55f);
                    }
                    else
                    {
                        c = Color.Lerp(pal.ground, Color.black, Rnd(0f, 0.1f));
                        // Outside the arena, ground tiles get an uneven top of up to 0.35 m.
                        top = Rnd(0f, 0.35f);
                    }
                    B(new Vector3(x, -1.5f, z), new Vector3(x + 2f, top, z + 2f), c);
                }

            // anel que brilha no chão e muro baixo na borda
            int seg = Mathf.RoundToInt(R * 2.2f);
            // The segment count scales with the radius, so spacing stays near constant; R = 20
            // gives 44 segments.
            for (int i = 0; i < seg; i++)
            {
                float a = i * Mathf.PI * 2f / seg;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // Ring markers sit 0.6 m inside the edge and glow without collision; wall blocks
                // sit 0.6 m outside it.
                Vector3 ring = dir * (R - 0.6f);
                B(ring + new Vector3(-0.35f, 0f, -0.35f), ring + new Vector3(0.35f, 0.06f, 0.35f), pal.ring, true, false);
                Vector3 w = dir * (R + 0.6f);
                // Every fourth wall block is a taller accent pillar topped by a glowing,
                // non-colliding cap.
                float h = i % 4 == 0 ? 1.9f : 1.1f;
                B(w + new Vector3(-0.6f, 0f, -0.6f), w + new Vector3(0.6f, h, 0.6f), i % 4 == 0 ? pal.accent : pal.wall);
                if (i % 4 == 0) B(w + new Vector3(-0.25f, h, -0.25f), w + new Vector3(0.25f, h + 0.4f, 0.25f), pal.glow, true, false);
            }

            // cenário do tema entre o muro e a borda externa
            int props = Mathf.RoundToInt(R * 0.9f);
            // Prop count scales with the radius (R = 20 gives 18). Props sit between R + 2.5 and
            // outer - 1.5, in the band between the wall and the floor's edge, with angles jittered
            // by up to 0.3 of a slot.
            for (int i = 0; i < props; i++)
            {
                float a = (i + Rnd(-0.3f, 0.3f)) * Mathf.PI * 2f / props;
                float r = Rnd(R + 2.5f, outer - 1.5f);
                Vector3 p = new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                switch (map)
                {
                    case 0:
                        // cerejeira: tronco, copa rosa em dois andares e lanterna no pé
                        float th = Rnd(2.6f, 3.6f);
                        B(p + new Vector3(-0.3f, 0f, -0.3f), p + new Vector3(0.3f, th, 0.3f), pal.wall);
                        float cw = Rnd(1.6f, 2.3f);
                        // Canopies have no collision, so only the trunk blocks movement.
                        B(p + new Vector3(-cw, th - 0.4f, -cw), p + new Vector3(cw, th + 1f, cw), Color.Lerp(pal.accent, Color.white, Rnd(0f, 0.25f)), false, false);
                        B(p + new Vector3(-cw * 0.6f, th + 1f, -cw * 0.6f), p + new Vector3(cw * 0.6f, th + 1.7f, cw * 0.6f), Color.Lerp(pal.ring, Color.white, 0.2f), false, false);
                        // A lantern stands beside every third tree.
                        if (i % 3 == 0)
                        {
                            Vector3 l = p + new Vector3(1.2f, 0f, 0f);
                            B(l + new Vector3(-0.12f, 0f, -0.12f), l + new Vector3(0.12f, 1.1f, 0.12f), pal.wall);
                            B(l + new Vector3(-0.28f, 1.1f, -0.28f), l + new Vector3(0.28f, 1.6f, 0.28f), pal.glow, true, false);
                        }
                        break;
                    case 1:
                        // árvore élfica: tronco largo, copa alta e pilar branco com runa
                        if (i % 2 == 0)
                        {
                            // Even slots get the tall elven tree; odd slots get the white pillar
                            // with its glowing rune.
                            float tt = Rnd(6f, 9f);
                            B(p + new Vector3(-0.9f, 0f, -0.9f), p + new Vector3(0.9f, tt, 0.9f), VoxelFactory.Hex("7a6a52"));
                            B(p + new Vector3(-3f, tt, -3f), p + new Vector3(3f, tt + 2.2f, 3f), Color.Lerp(pal.accent, pal.ground, Rnd(0f, 0.5f)), false, false);
                            B(p + new Vector3(-2f, tt + 2.2f, -2f), p + new Vector3(2f, tt + 3.4f, 2f), pal.ground, false, false);
                        }
                        else
                        {
                            float ph = Rnd(2.5f, 4f);
                            B(p + new Vector3(-0.5f, 0f, -0.5f), p + new Vector3(0.5f, ph, 0.5f), pal.wall);
                            B(p + new Vector3(-0.15f, ph * 0.5f, -0.55f), p + new Vector3(0.15f, ph * 0.5f + 0.6f, -0.5f), pal.glow, true, false);
                        }
                        break;
                    default:
                        // coluna de arenito quebrada, com pedaços caídos
                        float ch = Rnd(1.2f, 4.5f);
                        B(p + new Vector3(-0.6f, 0f, -0.6f), p + new Vector3(0.6f, ch, 0.6f), Color.Lerp(pal.wall, Color.black, Rnd(0f, 0.12f)));
                        B(p + new Vector3(-0.8f, 0f, -0.8f), p + new Vector3(0.8f, 0.4f, 0.8f), pal.accent);
                        // Every other column gets a fallen fragment within 1.5 m of it.
                        if (i % 2 == 0)
                        {
                            Vector3 f = p + new Vector3(Rnd(-1.5f, 1.5f), 0f, Rnd(-1.5f, 1.5f));
                            B(f + new Vector3(-0.5f, 0f, -0.4f), f + new Vector3(0.5f, 0.6f, 0.4f), pal.wall);
                        }
                        break;
                }
            }

            // Everything is baked under root in one call, with the given or fallback materials.
            WorldGen.BuildBoxMesh(root, "Mapa", boxes, lit, glow, true);
            // Radius and origin are kept so the wall and spawn queries measure around the same
            // centre the map was built on.
            return new ArenaMapBuild { root = root, radius = R, gate = ArenaPvp.MapColor(map), mode = mode, map = map, origin = o };
        }
    }
}
