/*
 * Builds and runs the kart race: voxel helpers bake track geometry into chunk meshes, each track
 * id maps to a name, colour and theme, and a track builder lays out stretches and hazards along a
 * path. BuildRoadMesh and BuildMinimap then read that path to make the road mesh and the minimap
 * texture. SpawnDriver places each driver on the start grid and projects them onto the main path.
 * Every frame Drive turns the input from ReadInput (or the driver's own input) into ground or air
 * physics, drift boosts and race progress, and UpdateCamera follows the chosen driver with
 * exponential smoothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    // Turbo Arcano: peças que faltavam — blocos de voxel, temas e traçados das duas primeiras
    // pistas, malha da estrada, minimapa, grid de largada, o piloto (entrada, física e turbo)
    // e a câmera de perseguição.
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        // ================================================================ voxel

        static Color H(string h) => VoxelFactory.Hex(h);

        /// <summary>
        /// Drops the vertical part; gliding uses it to work on horizontal velocity only.
        /// </summary>
        static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

        /// <summary>Caixa orientada no construtor mb; wall fecha também a face de baixo.</summary>
        static void OBox(WorldGen.MB mb, Vector3 center, Vector3 size, Quaternion rot, Color col, bool emission = false, bool wall = true)
        {
            // Remembering the vertex count before adding faces lets the loop below move only this
            // box's vertices and leave the rest of the builder untouched.
            int start = mb.v.Count;
            Vector3 h = size * 0.5f;
            // The box is built around the origin from -h to h, so the rotation turns it about its
            // own centre before it is moved to center.
            WorldGen.BoxFaces(mb, -h, h, A1(col), emission, wall);
            // só os vértices desta caixa giram e andam
            for (int i = start; i < mb.v.Count; i++) { mb.v[i] = center + rot * mb.v[i]; mb.n[i] = rot * mb.n[i]; }
        }

        /// <summary>Voxel só visual, assado no bloco de 40 m da pista (sem colisor, sem objeto).</summary>
        void VBox(Vector3 center, Vector3 size, Quaternion rot, Color col, bool glow = false)
        {
            // ChunkAt picks the mesh builder for the chunk containing center, so the box is merged
            // into that chunk's mesh.
            OBox(ChunkAt(center), center, size, rot, col, glow, true);
        }

        /// <summary>Peça da pista que se move ou some: objeto próprio sob a raiz da pista.</summary>
        Transform DynObj(string name, Vector3 pos, Quaternion rot, WorldGen.MB mb, bool additive = false)
        {
            Transform t = new GameObject(name).transform;
            // Falls back to root when no track root exists yet.
            t.SetParent(trackRoot != null ? trackRoot : root, false);
            t.SetPositionAndRotation(pos, rot);
            Mesh(t, name + "_m", mb, additive);
            return t;
        }

        // ================================================================ pistas

        static readonly Color[] TrackColors = {
            new Color(0.5f, 0.85f, 1f), new Color(0.78f, 0.45f, 1f), new Color(0.65f, 0.92f, 1f),
            new Color(1f, 0.6f, 0.3f), new Color(1f, 0.8f, 0.4f), new Color(0.55f, 1f, 0.7f), new Color(1f, 0.45f, 0.55f),
        };

        /// <summary>
        /// Ids out of range are clamped, so an unknown id shows the last name, description and
        /// colour.
        /// </summary>
        static string TrackName(int id) => TrackNames[Mathf.Clamp(id, 0, TrackNames.Length - 1)];
        static string TrackDesc(int id) => TrackDescs[Mathf.Clamp(id, 0, TrackDescs.Length - 1)];
        static Color TrackColor(int id) => TrackColors[Mathf.Clamp(id, 0, TrackColors.Length - 1)];

        /// <summary>Tema (0 prado, 1 nébula, 2 glacial, 3 forja, 4 estelar) de cada pista.</summary>
        static int TrackTheme(int id)
        {
            // Any id above 5 falls to the default branch and gets theme 4.
            switch (id)
            {
                case 0: return 0;   // Ilhas Celestes
                case 1: return 1;   // Fenda Corrompida
                case 2: return 2;   // Tumba de Gelo
                case 3: return 3;   // Catacumbas
                case 4: return 4;   // Porto dos Galeões
                case 5: return 0;   // Grande Travessia: céu, com zonas dos outros temas
                default: return 4;  // Coliseu Arcano
            }
        }

        static KTheme MakeTheme(int kind)
        {
            // An unknown kind falls back to the meadow theme 0.
            switch (kind)
            {
                case 1: // nébula corrompida
                    return new KTheme { kind = 1, road = H("3a2a4a"), road2 = H("33253f"), curb = H("2a1a34"), curb2 = H("ff7a3d"),
                        under = H("1a1024"), shoulder = H("4a2a5a"), rail = H("5a4a6a"), glow = H("ff7a3d"), accent = H("c08aff"),
                        water = H("7a3aff"), ground = H("1a1024"), fog = H("3a2450"), tint = H("c08aff"), rune = H("b06aff"), tod = 0.8f };
                case 2: // glacial
                    return new KTheme { kind = 2, road = H("9ab0c8"), road2 = H("8ea4bc"), curb = H("ffffff"), curb2 = H("4aa8ff"),
                        under = H("aac8df"), shoulder = H("eef4ff"), rail = H("c8d8e8"), glow = H("8ad8ff"), accent = H("bfe8ff"),
                        water = H("6ac8ff"), ground = H("eef4ff"), fog = H("d8ecff"), tint = H("e8f4ff"), rune = H("7ad0ff"), tod = 0.35f, snow = 1f };
                case 3: // forja
                    return new KTheme { kind = 3, road = H("4a4540"), road2 = H("433e3a"), curb = H("c9a23a"), curb2 = H("2a2622"),
                        under = H("2a2622"), shoulder = H("3a3632"), rail = H("7a746c"), glow = H("ff7a2a"), accent = H("ffd27a"),
                        water = H("ff5a14"), ground = H("2a2622"), fog = H("3a2a22"), tint = H("ffb070"), rune = H("ff7a2a"), tod = 0.85f, dust = 0.3f };
                case 4: // estelar: porto em festa
                    return new KTheme { kind = 4, road = H("8a7a6a"), road2 = H("806f60"), curb = H("f4efe2"), curb2 = H("e04a3a"),
                        under = H("5a3a28"), shoulder = H("d9c89a"), rail = H("6a4426"), glow = H("ffb04a"), accent = H("ffe27a"),
                        water = H("3a8ad8"), ground = H("e2c488"), fog = H("ffd8b0"), tint = H("ffc890"), rune = H("ffb04a"), tod = 0.7f };
                default: // prado celeste
                    return new KTheme { kind = 0, road = H("6a6f86"), road2 = H("62677c"), curb = H("ffffff"), curb2 = H("e04848"),
                        under = H("5a4a3a"), shoulder = H("6fc45a"), rail = H("d9d4c8"), glow = H("7fe6ff"), accent = H("ffcf4a"),
                        water = H("4aa8ff"), ground = H("74c45a"), fog = H("cfe8ff"), tint = H("ffffff"), rune = H("7fe6ff"), tod = 0.45f };
            }
        }

        void BuildTrackDef(int id)
        {
            // Every id from 6 up builds the arena track.
            switch (id)
            {
                case 0: TrackSky(); break;
                case 1: TrackRift(); break;
                case 2: TrackIce(); break;
                case 3: TrackCatacomb(); break;
                case 4: TrackPort(); break;
                case 5: TrackCrossing(); break;
                default: TrackArena(); break;
            }
        }

        /// <summary>Ilhas Celestes: voo de asas sobre as cachoeiras, o loop rúnico e a ponte que desaba.</summary>
        void TrackSky()
        {
            // These settings are called before the first stretch, and the later calls change them
            // between stretches.
            W(10f);
            Sh(3f);
            Rails(true, true);

            Str(50f, 0f);
            // Here - 15 refers to a point 15 back from the current Here.
            Items(Here - 15f);
            BoostPad(25f, 0f, 5f);
            Tn(90f, 40f, 0f);

            // A ponte que desaba: sem trilhos, em três colunas de pisos.
            float bridge = Here;
            Rails(false, false);
            Sh(0f);
            Str(60f, 0f);
            Collapse(bridge + 6f, bridge + 52f, 3);
            // The rail and shoulder settings changed for the bridge are set back here before the
            // track continues.
            Rails(true, true);
            Sh(3f);
            Repair(Here - 8f, 0f);
            Tn(90f, 40f, 8f);

            // Loop rúnico.
            Str(25f, 0f);
            // The loop start is saved so the rune ring can be placed from it after Lp has run.
            float loopAt = Here;
            Lp(22f, 1f, 30f);
            RuneRing(loopAt, 22f, 15f);
            Str(25f, 0f);
            Items(Here - 10f);
            Tn(90f, 40f, 0f);

            // Cachoeiras: a pista some e as asas levam por cima do vão, descendo.
            Str(15f, 0f);
            // Reading Here first anchors the glide zone and both arches to the start of the
            // falling stretch.
            float glideStart = Here;
            Rails(false, false);
            Sh(0f);
            Str(80f, -8f);
            Glide(glideStart + 4f, glideStart + 72f);
            Arch(glideStart + 30f, 0f, SpeedRingR);
            Arch(glideStart + 55f, 2f, SpeedRingR);
            Rails(true, true);
            Sh(3f);
            Str(20f, 0f);
            Tn(90f, 40f, 0f);
            Str(40f, 0f);
            // Both pads use the same distance on opposite sides, 3 to the left and right.
            BoostPad(Here - 20f, -3f, 4f);
            BoostPad(Here - 20f, 3f, 4f);
        }

        /// <summary>Fenda Corrompida: rachaduras que abrem a cada volta, a ponte que torce e o dragão cuspindo fogo.</summary>
        void TrackRift()
        {
            W(10f);
            Sh(2.5f);
            Rails(true, true);

            Str(50f, 0f);
            Items(Here - 15f);
            Tn(90f, 45f, 0f);

            // The fracture zone is given as offsets from this saved start, inside the stretch that
            // follows.
            float frac = Here;
            Str(70f, 0f);
            Fractures(frac + 10f, frac + 60f);
            Tn(-45f, 40f, 0f);
            Tn(45f, 40f, 0f);
            Repair(Here - 5f, 0f);
            Tn(90f, 40f, 6f);

            // A ponte que torce.
            float twist = Here;
            W(9f);
            Rails(false, false);
            Sh(0f);
            Str(70f, 0f);
            Twist(twist + 5f, twist + 65f, 35f, 0.8f);
            W(10f);
            Rails(true, true);
            Sh(2.5f);
            Items(Here + 10f);
            Tn(90f, 45f, -6f);

            // O dragão corrompido e as poças de corrupção.
            float dragon = Here;
            Str(80f, 0f);
            Pools(dragon + 6f, dragon + 30f, 3);
            DragonFire(dragon + 35f, dragon + 75f);
            BoostPad(Here - 15f, 0f, 5f);
            Tn(90f, 45f, 0f);
            Str(30f, 0f);
            Arch(Here - 15f, 0f, SpeedRingR);
        }

        // ================================================================ estrada

        /// <summary>
        /// Malha da estrada do caminho P: pista (faixas alternadas), meio-fio listrado, acostamento,
        /// a parte de baixo e as muretas onde há trilho. Vãos e trechos cobertos por peças móveis ficam
        /// sem estrada fixa.
        /// </summary>
        void BuildRoadMesh(KPath P)
        {
            // At least two points are needed for one segment.
            if (P == null || P.n < 2) return;
            // A closed path has one more segment joining its last point back to the first.
            int segs = P.closed ? P.n : P.n - 1;
            for (int i = 0; i < segs; i++)
            {
                int j = P.Next(i);
                // A segment is skipped if either end is a gap or belongs to a moving piece.
                if ((P.fl[i] & (SfGap | SfDyn)) != 0 || (P.fl[j] & (SfGap | SfDyn)) != 0) continue;
                // The segment's zone index is clamped, so a bad index takes the nearest valid
                // theme.
                KTheme th = zoneThemes[Mathf.Clamp(P.th[i], 0, zoneThemes.Length - 1)];
                WorldGen.MB mb = ChunkAt(P.p[i]);
                Vector3 a = P.p[i], b = P.p[j], ua = P.u[i], ub = P.u[j], ra = P.r[i], rb = P.r[j];
                float ha = P.half[i], hb = P.half[j];
                // stripe flips every two segments: segments 0 and 1 are striped, 2 and 3 are not,
                // and so on.
                bool stripe = ((i / 2) & 1) == 0;
                // Water takes priority over ice, and both over the two alternating road tones.
                Color road = (P.fl[i] & SfWater) != 0 ? th.water : (P.fl[i] & SfIce) != 0 ? Color.Lerp(th.road, Color.white, 0.35f) : (stripe ? th.road : th.road2);
                // pista
                mb.Quad(a - ra * ha, b - rb * hb, b + rb * hb, a + ra * ha, ua, road, (P.fl[i] & SfWater) != 0);
                // linha de runa no meio, a cada outro trecho
                if (stripe)
                    mb.Quad(a - ra * 0.12f + ua * 0.02f, b - rb * 0.12f + ub * 0.02f, b + rb * 0.12f + ub * 0.02f, a + ra * 0.12f + ua * 0.02f, ua, th.rune, true);
                // The outer edge is never closer than 0.9 past the road, which is the curb width.
                float sha = Mathf.Max(0.9f, P.sh[i]), shb = Mathf.Max(0.9f, P.sh[j]);
                // For the left side (side negative) the corner order is reversed so that both
                // sides' quads face the same way.
                foreach (float side in Sides)
                {
                    // meio-fio até 0,9 além da borda, listrado
                    Vector3 a0 = a + ra * (side * ha), b0 = b + rb * (side * hb);
                    Vector3 a1 = a + ra * (side * (ha + 0.9f)), b1 = b + rb * (side * (hb + 0.9f));
                    Color curb = stripe ? th.curb : th.curb2;
                    if (side < 0f) mb.Quad(a1, b1, b0, a0, ua, curb, false);
                    else mb.Quad(a0, b0, b1, a1, ua, curb, false);
                    // acostamento de grama além do meio-fio
                    Vector3 a2 = a + ra * (side * (ha + sha)), b2 = b + rb * (side * (hb + shb));
                    // Since sha is at least 0.9, a grass strip appears only when the shoulder
                    // setting exceeds 0.95.
                    if (sha > 0.95f)
                    {
                        if (side < 0f) mb.Quad(a2, b2, b1, a1, ua, th.shoulder, false);
                        else mb.Quad(a1, b1, b2, a2, ua, th.shoulder, false);
                    }
                    // lateral e fundo da laje
                    Vector3 a3 = a2 - ua * RoadThick, b3 = b2 - ub * RoadThick;
                    // The sides of the slab are a little darker than its bottom.
                    Color under = Color.Lerp(th.under, Color.black, 0.15f);
                    if (side < 0f) mb.Quad(a3, b3, b2, a2, -ra, under, false);
                    else mb.Quad(a2, b2, b3, a3, ra, under, false);
                    // mureta onde há trilho
                    bool rail = side < 0f ? (P.rails[i] & 1) != 0 : (P.rails[i] & 2) != 0;
                    if (rail)
                    {
                        // Adding 0.25*0.9 of the summed normals lifts the centre about 0.45 up,
                        // half the wall height, so the wall stands on the road.
                        Vector3 mid = (a2 + b2) * 0.5f + (ua + ub) * 0.25f * 0.9f;
                        Vector3 f = b2 - a2;
                        float len = f.magnitude;
                        // A segment of near-zero length is skipped, since LookRotation needs a
                        // direction.
                        if (len > 0.01f)
                        {
                            Quaternion q = Quaternion.LookRotation(f / len, (ua + ub).normalized);
                            // Adding 0.05 to the length overlaps neighbouring walls so no seam
                            // shows.
                            OBox(mb, mid, new Vector3(0.5f, 0.9f, len + 0.05f), q, stripe ? th.rail : Color.Lerp(th.rail, Color.black, 0.12f), false, false);
                            OBox(mb, mid + q * new Vector3(0f, 0.5f, 0f), new Vector3(0.2f, 0.1f, len + 0.05f), q, th.rune, true, false);
                        }
                    }
                }
                // The bottom face spans the full width, shoulder to shoulder, at the slab's
                // underside.
                Vector3 la = a - ra * (ha + sha) - ua * RoadThick, lb = b - rb * (hb + shb) - ub * RoadThick;
                Vector3 ra3 = a + ra * (ha + sha) - ua * RoadThick, rb3 = b + rb * (hb + shb) - ub * RoadThick;
                mb.Quad(la, ra3, rb3, lb, -ua, th.under, false);
            }
        }

        // ================================================================ minimapa

        void BuildMinimap()
        {
            // Only the main path sets the bounds, so branches are drawn in the same frame.
            if (main == null || main.n < 2) return;
            miniMin = new Vector2(float.MaxValue, float.MaxValue);
            miniMax = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < main.n; i++)
            {
                Vector3 p = main.p[i];
                miniMin = Vector2.Min(miniMin, new Vector2(p.x, p.z));
                miniMax = Vector2.Max(miniMax, new Vector2(p.x, p.z));
            }
            // quadrado, com 12 m de folga por lado
            float size = Mathf.Max(miniMax.x - miniMin.x, miniMax.y - miniMin.y) + 24f;
            Vector2 mid = (miniMin + miniMax) * 0.5f;
            miniMin = mid - Vector2.one * size * 0.5f;
            miniMax = mid + Vector2.one * size * 0.5f;

            // The texture is created once and reused on later builds.
            if (miniTex == null)
            {
                miniTex = new Texture2D(MiniSize, MiniSize, TextureFormat.RGBA32, false);
                miniTex.filterMode = FilterMode.Bilinear;
                miniTex.wrapMode = TextureWrapMode.Clamp;
                miniTex.hideFlags = HideFlags.HideAndDontSave;
            }
            // Pixels that Plot never touches stay at the default transparent colour.
            Color32[] px = new Color32[MiniSize * MiniSize];
            void Plot(KPath P, Color32 c, int r)
            {
                int segs = P.closed ? P.n : P.n - 1;
                for (int i = 0; i < segs; i++)
                {
                    Vector2 a = MiniUV(P.p[i]), b = MiniUV(P.p[P.Next(i)]);
                    // One step per texel of segment length, plus one, so consecutive dots touch
                    // and the line has no gaps.
                    int steps = Mathf.CeilToInt(Vector2.Distance(a, b) * MiniSize) + 1;
                    for (int s = 0; s <= steps; s++)
                    {
                        Vector2 uv = Vector2.Lerp(a, b, (float)s / steps);
                        int cx = Mathf.RoundToInt(uv.x * (MiniSize - 1)), cy = Mathf.RoundToInt(uv.y * (MiniSize - 1));
                        // Each dot is a square brush of half-size r, clipped at the texture edges.
                        for (int dy = -r; dy <= r; dy++)
                            for (int dx = -r; dx <= r; dx++)
                            {
                                int x = cx + dx, y = cy + dy;
                                if (x < 0 || y < 0 || x >= MiniSize || y >= MiniSize) continue;
                                px[y * MiniSize + x] = c;
                            }
                    }
                }
            }
            // Dark wide strokes are drawn first and the thin light strokes last, so the outlines
            // end up behind the light lines.
            Plot(main, new Color32(0, 0, 0, 120), 3);
            foreach (KPath b in branches) Plot(b, new Color32(0, 0, 0, 120), 2);
            Plot(main, new Color32(255, 255, 255, 220), 1);
            foreach (KPath b in branches) Plot(b, new Color32(255, 255, 255, 150), 0);
            miniTex.SetPixels32(px);
            miniTex.Apply(false);
        }

        Vector2 MiniUV(Vector3 p)
        {
            // InverseLerp clamps, so points outside the bounds land on the edge.
            return new Vector2(Mathf.InverseLerp(miniMin.x, miniMax.x, p.x), Mathf.InverseLerp(miniMin.y, miniMax.y, p.z));
        }

        /// <summary>Vaga i do grid: duas colunas em zigue-zague atrás da linha; na batalha, espalhadas pelo anel.</summary>
        void GridSpot(int i, out Vector3 pos, out Quaternion rot)
        {
            Vector3 f, up, r;
            // Battle places up to eight drivers evenly along the loop, alternating 4 m left and
            // right.
            if (battle && main != null)
            {
                Vector3 p = PathPoint(main, main.len * i / 8f, out f, out up, out r);
                pos = p + r * ((i & 1) == 0 ? -4f : 4f) + up * 0.3f;
                rot = Quaternion.LookRotation(f, up);
                return;
            }
            // For i = 3: row 1 and col 1 give s = -6 - 5 - 2.5 = -13.5, on the right side.
            int row = i / 2, col = i % 2;
            float s = -6f - row * 5f - col * 2.5f;
            Vector3 c = PathPoint(main, s, out f, out up, out r);
            // Without a main path the half-width falls back to 8, so drivers sit 3.2 m from the
            // centre.
            float half = main != null ? main.half[0] : 8f;
            pos = c + r * ((col == 0 ? -1f : 1f) * half * 0.4f) + up * 0.3f;
            rot = Quaternion.LookRotation(f, up);
        }

        // ================================================================ piloto

        float TopSpeed(Driver d)
        {
            // A missing driver gets a flat 30.
            if (d == null) return 30f;
            // With cc 1 and vehicle speed 3 this is 25 + 3 + 4.5 = 32.5.
            float top = 25f + cc * 3f + (d.def != null ? d.def.speed : 3) * 1.5f;
            if (d.ai != null) top *= d.ai.speedMul;
            return top;
        }

        void StartBoost(Driver d, float secs, float power)
        {
            if (d == null) return;
            // um turbo mais forte por cima de outro mais fraco vale; o tempo fica o maior
            d.boostPow = d.boostT > 0f ? Mathf.Max(d.boostPow, power) : power;
            d.boostT = Mathf.Max(d.boostT, secs);
            if (d == me) camKick = Mathf.Max(camKick, 0.8f);
        }

        /// <summary>Fim da derrapagem; com boost, o nível carregado vira turbo.</summary>
        void EndDrift(Driver d, bool boost)
        {
            // This can be called when the driver is not drifting, and then nothing happens.
            if (!d.drifting) return;
            // The level is saved before the drift state is cleared, since the boost depends on it.
            int lvl = d.driftLvl;
            d.drifting = false;
            d.hopping = false;
            d.driftT = 0f;
            d.driftLvl = 0;
            if (!boost || lvl <= 0) return;
            // Level 1 gives 0.55 s at x1.3, level 2 0.95 s at x1.38, level 3 and above 1.4 s at
            // x1.45.
            StartBoost(d, lvl >= 3 ? 1.4f : lvl == 2 ? 0.95f : 0.55f, lvl >= 3 ? 1.45f : lvl == 2 ? 1.38f : 1.3f);
            if (d == me) Sfx.Play(Snd.Dash, 0.35f + lvl * 0.1f, 1.1f + lvl * 0.1f, 0.06f);
            // The burst is only spawned within 40 m of the given point.
            if (Near(d.pos, 40f))
                Fx.Burst(d.pos + d.up * 0.4f - d.fwd * 1.2f, DriftCols[Mathf.Clamp(lvl, 0, 3)], 8 + lvl * 4, 5f, 0.12f, 0.35f, 0f, 0.4f);
        }

        Driver SpawnDriver(SeatInfo s, bool mine, bool sim)
        {
            // Seat is clamped to 0..7 and vehicle to the table, so bad seat data cannot index past
            // the arrays.
            var d = new Driver
            {
                seat = Mathf.Clamp(s.seat, 0, 7), veh = Mathf.Clamp(s.veh, 0, Vehicles.Length - 1), paint = s.paint, team = s.team,
                name = string.IsNullOrEmpty(s.name) ? "?" : s.name, isMe = mine, bot = s.bot, puppet = !sim, owner = s.owner,
                look = s.look
            };
            d.def = VehicleDef(d.veh);
            // Team colour overrides the seat colour whenever the driver has a team.
            d.color = d.team >= 0 ? TeamColors[d.team % TeamColors.Length] : SeatColors[d.seat % SeatColors.Length];
            // A vehicle with no positive hp gets 100.
            d.maxHp = d.def.hp > 0f ? d.def.hp : 100f;
            d.hp = d.maxHp;
            d.go = new GameObject("Piloto " + d.seat);
            d.go.transform.SetParent(root, false);
            Color paint = d.team >= 0 ? TeamColors[d.team % TeamColors.Length] : PaintColor(d.paint, d.veh);
            d.vm = BuildVehicle(d.go.transform, d.veh, paint, d.look, d.color);

            GridSpot(d.seat, out Vector3 pos, out Quaternion rot);
            d.pos = pos;
            d.fwd = rot * Vector3.forward;
            d.up = d.visUp = rot * Vector3.up;
            d.visInit = false;
            d.path = main;
            // The search hint starts 6 before the end of the loop, near where the grid sits behind
            // the line.
            d.hint = main != null ? IndexAt(main, main.len - 6f) : 0;
            d.hitOk = main != null && Project(main, d.pos, ref d.hint, out d.hit, true);
            d.grounded = d.hitOk;
            if (d.hitOk)
            {
                d.mainS = main.MainD(d.hit.s, main.len);
                // o grid fica atrás da linha: a distância começa negativa e a primeira passagem não conta volta
                d.raceDist = d.mainS > main.len * 0.5f ? d.mainS - main.len : d.mainS;
                d.safePath = main;
                d.safeS = d.hit.s;
                d.safeHint = d.hint;
            }
            d.lastPos = d.pos;
            d.lapStart = 0f;
            d.go.transform.SetPositionAndRotation(d.pos, rot);
            drivers.Add(d);
            return d;
        }

        KIn ReadInput()
        {
            var i = new KIn();
            var pd = InputUtil.Pad(0);
            Vector2 k = InputUtil.WASD();
            // The pad stick wins only when pushed further than the keys.
            if (pd.connected && pd.move.sqrMagnitude > k.sqrMagnitude) k = pd.move;
            i.steer = Mathf.Clamp(k.x, -1f, 1f);
            // W acelera e S freia/dá ré; no voo das asas o mesmo eixo inclina o bico
            i.throttle = k.y > 0.1f || pd.basic || InputUtil.PadHeld(InputUtil.PadBtn.R2) ? 1f : k.y < -0.1f || InputUtil.PadHeld(InputUtil.PadBtn.L2) ? -1f : 0f;
            // Pitch uses the same vertical axis as throttle, so the key that accelerates also
            // tilts the nose while gliding.
            i.pitch = Mathf.Clamp(k.y, -1f, 1f);
            i.drift = InputUtil.KeyHeld(AVKey.Space) || InputUtil.KeyHeld(AVKey.Shift) || InputUtil.PadHeld(InputUtil.PadBtn.R1);
            i.driftDown = InputUtil.KeyDown(AVKey.Space) || InputUtil.KeyDown(AVKey.Shift) || InputUtil.PadDown(InputUtil.PadBtn.R1);
            i.use = InputUtil.KeyDown(AVKey.E) || InputUtil.KeyDown(AVKey.Ctrl) || InputUtil.MouseDown(0) || InputUtil.PadDown(InputUtil.PadBtn.West);
            i.back = InputUtil.KeyHeld(AVKey.C) || InputUtil.PadHeld(InputUtil.PadBtn.L1);
            return i;
        }

        void Drive(Driver d, KIn inp, float dt, float t)
        {
            // A zero or negative dt leaves the driver untouched.
            if (d.go == null || dt <= 0f) return;
            d.inp = inp;
            d.spinT = Mathf.Max(0f, d.spinT - dt);
            d.frozenT = Mathf.Max(0f, d.frozenT - dt);
            d.shieldT = Mathf.Max(0f, d.shieldT - dt);
            d.invulnT = Mathf.Max(0f, d.invulnT - dt);
            d.hurtT = Mathf.Max(0f, d.hurtT - dt);
            d.slowT = Mathf.Max(0f, d.slowT - dt);
            d.dragonT = Mathf.Max(0f, d.dragonT - dt);
            d.trickT = Mathf.Max(0f, d.trickT - dt);
            d.boostT = Mathf.Max(0f, d.boostT - dt);
            // These two are not clamped and can go below zero; they are only compared with zero.
            if (d.trickWin > 0f) d.trickWin -= dt;
            if (d.noGround > 0f) d.noGround -= dt;

            // A dead driver only counts down and respawns, unless out of the battle.
            if (d.dead)
            {
                d.deadT -= dt;
                if (d.deadT <= 0f && !d.outOfBattle) RespawnDriver(d);
                ApplyVisual(d, dt, t);
                return;
            }
            // depois da chegada o piloto segue sozinho, devagar
            if (d.finished && !battle) inp = AutoInput(d, 0.6f);

            // largada: nada anda antes do sinal; acelerar na faixa certa dá o turbo de largada
            if (t < 0f)
            {
                // The press time is kept only while startPress is still below -50, so only the
                // first press counts.
                if (inp.throttle > 0.5f && d.startPress < -50f) d.startPress = t;
                inp.throttle = 0f; inp.steer = 0f; inp.drift = inp.driftDown = inp.use = false;
            }
            else if (!d.startDone)
            {
                d.startDone = true;
                // Pressing between 1.25 s and 0.25 s before the signal earns the boost; at -0.8 it
                // applies, at -0.1 it is too late.
                if (d.startPress > -1.25f && d.startPress < -0.25f)
                {
                    StartBoost(d, 1.1f, 1.35f);
                    if (d == me) Sfx.Play(Snd.Dash, 0.5f, 1.3f, 0f);
                }
            }

            bool stunned = d.spinT > 0f || d.frozenT > 0f;
            // Stunned drivers keep their item input, but cannot move or drift.
            if (stunned) { inp.throttle = 0f; inp.steer = 0f; inp.drift = inp.driftDown = false; }

            d.hitOk = Project(d.path, d.pos, ref d.hint, out d.hit, true);
            // When no projection is found the driver falls freely and FallCheck decides what
            // happens.
            if (!d.hitOk)
            {
                d.pos += d.vel * dt;
                d.vel += Vector3.down * Grav * dt;
                d.airT += dt;
                FallCheck(d);
                ApplyVisual(d, dt, t);
                return;
            }
            float carry;
            d.surf = SurfAt(ref d.hit, t, out carry);
            // rampas, turbos, caixas e perigos do ponto onde o piloto estava no chão: a rampa fica
            // na boca do vão, então vale antes de o vão tirar o chão
            TrackEvents(d, t);
            // Track events can kill the driver, so the rest is skipped then.
            if (d.dead) { ApplyVisual(d, dt, t); return; }
            KHit h = d.hit;
            float ground = RampLift(d.path, h.s, h.lat);
            bool magnet = (h.fl & (SfMagnet | SfLoop)) != 0;
            Vector3 up = h.up;
            float top = TopSpeed(d);

            if (d.grounded)
            {
                // The driver leaves the ground above 1.2 over the surface, or 2.5 on magnetic and
                // loop parts, so the car stays on loops.
                if (d.surf == SurfNone || d.noGround > 0f || h.h > ground + (magnet ? 2.5f : 1.2f)) d.grounded = false;
            }
            else if (d.noGround <= 0f && d.surf != SurfNone)
            {
                float vUp = Vector3.Dot(d.vel, up);
                // Landing needs to be within 0.05 above to 2.5 below the surface and not moving up
                // faster than 0.5.
                if (h.h <= ground + 0.05f && h.h > ground - 2.5f && vUp <= 0.5f)
                {
                    d.grounded = true;
                    Landed(d, -vUp);
                }
            }

            if (d.grounded)
            {
                d.airT = 0f;
                d.up = Vector3.Slerp(d.up, up, 1f - Mathf.Exp(-dt * 14f)).normalized;
                // assenta na superfície (com a rampa)
                d.pos = h.c + h.rt * h.lat + up * ground;

                Vector3 fwd = Vector3.ProjectOnPlane(d.fwd, up);
                // If the heading becomes vertical relative to up, the track direction is used.
                fwd = fwd.sqrMagnitude > 1e-4f ? fwd.normalized : h.f;
                Vector3 vPlane = Vector3.ProjectOnPlane(d.vel, up);
                float speed = Vector3.Dot(vPlane, fwd);
                Vector3 side = vPlane - fwd * speed;

                // direção: a derrapagem puxa para o lado escolhido; parado não vira
                float handling = 0.8f + (d.def != null ? d.def.handling : 3) * 0.07f;
                // With handling 3 the factor is 1.01, and the turn rate falls from 100 to 65
                // degrees per second as speed nears top.
                float turnRate = Mathf.Lerp(100f, 65f, Mathf.Clamp01(Mathf.Abs(speed) / top)) * handling;
                // Steering into the drift gives (0.55+0.5)*1.15 = 1.2; against it gives
                // (0.55-0.5)*1.15 = 0.0575, so the drift keeps its side.
                float steer = d.drifting ? Mathf.Clamp(d.driftDir * 0.55f + inp.steer * 0.5f, -1.2f, 1.2f) * 1.15f : inp.steer;
                // Turning scales up from zero to full by 4 m/s and is mirrored when reversing.
                float turn = steer * turnRate * Mathf.Clamp01(Mathf.Abs(speed) / 4f) * (speed < -0.5f ? -1f : 1f);
                fwd = Quaternion.AngleAxis(turn * dt, up) * fwd;

                // velocidade-alvo pelo piso e pelos efeitos
                float surfMul = d.surf == SurfOff ? 0.55f : d.surf == SurfWater ? 0.7f : 1f;
                // Effects multiply: off-road 0.55, water 0.7, slow 0.6, dragon 1.3, then the boost
                // power.
                float cap = top * surfMul * (d.slowT > 0f ? 0.6f : 1f) * (d.dragonT > 0f ? 1.3f : 1f);
                if (d.boostT > 0f) cap *= d.boostPow;
                // With accel 3 the rate is 20.5 m/s².
                float accel = 13f + (d.def != null ? d.def.accel : 3) * 2.5f;
                if (inp.throttle > 0.1f)
                {
                    float want = cap * inp.throttle;
                    // Above the target the speed drops more gently, 10 m/s².
                    speed = speed < want ? Mathf.MoveTowards(speed, want, accel * dt) : Mathf.MoveTowards(speed, want, 10f * dt);
                }
                else if (inp.throttle < -0.1f) speed = Mathf.MoveTowards(speed, -9f, (speed > 0f ? 32f : 12f) * dt);
                else speed = Mathf.MoveTowards(speed, 0f, 7f * dt);
                // A boost holds speed at no less than 92% of the cap.
                if (d.boostT > 0f) speed = Mathf.Max(speed, cap * 0.92f);
                if (speed > cap) speed = Mathf.MoveTowards(speed, cap, 12f * dt);

                // derrapagem: pulinho, carrega e solta em turbo
                if (inp.driftDown && !d.drifting && Mathf.Abs(inp.steer) > 0.2f && speed > 10f && !stunned)
                {
                    d.drifting = true; d.hopping = true;
                    d.driftDir = inp.steer > 0f ? 1 : -1;
                    d.driftT = 0f; d.driftLvl = 0;
                    d.bounce = Mathf.Max(d.bounce, 0.35f);
                }
                if (d.drifting)
                {
                    // Releasing the button above 8 m/s cashes the charge; dropping below 8 or
                    // being stunned ends it with nothing.
                    if (!inp.drift || speed < 8f || stunned) EndDrift(d, !stunned && speed >= 8f);
                    else
                    {
                        // Steering into the drift charges up to 1.6x faster.
                        d.driftT += dt * (1f + 0.6f * Mathf.Clamp01(inp.steer * d.driftDir));
                        d.driftLvl = d.driftT >= Drift3 ? 3 : d.driftT >= Drift2 ? 2 : d.driftT >= Drift1 ? 1 : 0;
                    }
                }

                // aderência: gelo escorrega, derrapagem solta, asfalto prende
                float grip = d.surf == SurfIce ? 2f : d.drifting ? 5f : 12f;
                // At 60 fps, road grip 12 keeps about 82% of sideways speed each frame and ice
                // grip 2 about 97%.
                side *= Mathf.Exp(-grip * dt);
                d.fwd = fwd;
                d.vel = fwd * speed + side + h.rt * carry;

                // muretas: não deixam sair, e raspam
                float edge = h.half + Mathf.Max(0.9f, h.sh);
                // The next lateral position is predicted so the wall stops the driver before going
                // past it.
                float lat = h.lat + Vector3.Dot(d.vel, h.rt) * dt;
                if (Mathf.Abs(lat) > edge - 0.5f && RailAt(ref h, lat))
                {
                    // The wall line is 0.5 inside the outer edge.
                    float lim = (edge - 0.5f) * Mathf.Sign(lat);
                    d.pos += h.rt * (lim - h.lat);
                    float out_ = Vector3.Dot(d.vel, h.rt) * Mathf.Sign(lat);
                    if (out_ > 0f)
                    {
                        // Removing 1.3x the outward speed sends the driver back at 0.3x, and 3% of
                        // speed is lost.
                        d.vel -= h.rt * (out_ * Mathf.Sign(lat) * 1.3f);
                        d.vel *= 0.97f;
                        if (out_ > 4f && Near(d.pos, 40f))
                            Fx.Sparks(d.pos + up * 0.5f + h.rt * (0.8f * Mathf.Sign(lat)), up - h.rt * Mathf.Sign(lat), new Color(1f, 0.85f, 0.5f), 6, 6f, 0.5f, 0.2f);
                    }
                }
                d.pos += d.vel * dt;

                // último ponto seguro: estrada firme, fora de peças móveis
                if (d.surf == SurfRoad && (h.fl & (SfDyn | SfGap)) == 0 && Mathf.Abs(h.lat) < h.half)
                {
                    d.safePath = d.path; d.safeS = h.s; d.safeHint = d.hint;
                }
            }
            else
            {
                d.airT += dt;
                // no looping e nas paredes magnéticas a gravidade puxa para a pista
                Vector3 g = magnet ? -up * Grav : Vector3.down * Grav;
                if (d.gliding)
                {
                    // asas: cai devagar, segura a velocidade e o eixo W/S inclina o bico
                    g *= 0.22f;
                    Vector3 hv = Flat(d.vel);
                    float hs = hv.magnitude;
                    // Horizontal speed never falls below 85% of top while gliding.
                    float want = Mathf.Max(hs, top * 0.85f);
                    Vector3 dir = Flat(d.fwd).sqrMagnitude > 1e-4f ? Flat(d.fwd).normalized : h.f;
                    hv = Vector3.MoveTowards(hv, dir * want, 20f * dt);
                    // Holding W (pitch +1) lowers vertical speed by 6 m/s each second; the result
                    // is kept between -9 and 6.
                    float vy = d.vel.y + inp.pitch * -6f * dt;
                    d.vel = hv + Vector3.up * Mathf.Clamp(vy, -9f, 6f);
                }
                d.vel += g * dt;
                Vector3 airUp = magnet ? up : Vector3.up;
                d.up = Vector3.Slerp(d.up, airUp, 1f - Mathf.Exp(-dt * 3f)).normalized;
                // Air steering is 45 degrees per second, 70 while gliding.
                d.fwd = Quaternion.AngleAxis(inp.steer * (d.gliding ? 70f : 45f) * dt, d.up) * d.fwd;
                // manobra: derrapar na janela depois da rampa
                if (inp.driftDown && d.trickWin > 0f && !d.trickDone)
                {
                    d.trickDone = true;
                    d.trickT = 0.45f;
                    // The trick kind is picked at random among three.
                    d.trickKind = rng.Next(3);
                    d.trickCount++;
                    if (d == me) Sfx.Play(Snd.Wind, 0.35f, 1.5f, 0.06f);
                }
                d.pos += d.vel * dt;
            }

            // Computed after both branches, so later steps see the final speed.
            d.fwdSpeed = Vector3.Dot(d.vel, d.fwd);
            BranchSwitch(d, t);
            UpdateRaceProgress(d);
            FallCheck(d);
            if (d.ai != null) BotStuck(d, dt);
            // Items cannot be used before the start signal or while rollT is running.
            if (inp.use && d.item >= 0 && d.rollT <= 0f && !d.dead && t >= 0f) UseItem(d);
            d.lastPos = d.pos;
            ApplyVisual(d, dt, t);
        }

        // ================================================================ câmera

        void UpdateCamera(float dt)
        {
            // Nothing happens until the camera exists and is turned on.
            if (cam == null || !camOn) return;
            camKick = Mathf.MoveTowards(camKick, 0f, dt * 3f);
            camDip = Mathf.MoveTowards(camDip, 0f, dt * 3f);
            hurtFlash = Mathf.MoveTowards(hurtFlash, 0f, dt * 2.5f);
            stormFlash = Mathf.MoveTowards(stormFlash, 0f, dt * 2f);

            Vector3 wantPos, wantLook;
            Vector3 wantUp = Vector3.up;
            float fov = FovBase;
            // Only race, results and podium states follow a driver.
            Driver d = st == St.Race || st == St.Results || st == St.Podium ? CamTarget : null;
            if (st == St.Garage && garageRoot != null)
            {
                menuCamT += dt;
                Quaternion q = Quaternion.Euler(0f, garageYaw + 200f + Mathf.Sin(menuCamT * 0.3f) * 12f, 0f);
                wantLook = garageRoot.position + Vector3.up * 0.9f;
                wantPos = wantLook + q * new Vector3(0f, 1.2f, -6.5f);
            }
            else if (d == null || d.go == null)
            {
                // sem piloto: a câmera gira devagar em volta da largada
                menuCamT += dt;
                Vector3 c = main != null ? PathPoint(main, 0f, out _, out _, out _) : Origin;
                // With no driver the camera orbits the start at 6 degrees per second, 28 m away
                // and 18 degrees down.
                Quaternion q = Quaternion.Euler(18f, menuCamT * 6f, 0f);
                wantLook = c + Vector3.up * 2f;
                wantPos = wantLook - q * Vector3.forward * 28f;
            }
            else
            {
                bool magnet = d.hitOk && (d.hit.fl & (SfMagnet | SfLoop)) != 0;
                // On magnetic parts the camera fully follows the car's up; elsewhere only 35%, so
                // the view tilts less.
                wantUp = magnet ? d.visUp : Vector3.Slerp(Vector3.up, d.visUp, 0.35f);
                camUp = Vector3.Slerp(camUp, wantUp, 1f - Mathf.Exp(-dt * 6f)).normalized;
                float speedK = Mathf.Clamp01(Mathf.Abs(d.fwdSpeed) / Mathf.Max(1f, TopSpeed(d)));
                camBackK = Mathf.Lerp(camBackK, d.boostT > 0f ? 1f : 0f, 1f - Mathf.Exp(-dt * 4f));
                Vector3 f = Vector3.ProjectOnPlane(d.visRot * Vector3.forward, camUp);
                f = f.sqrMagnitude > 1e-4f ? f.normalized : Vector3.forward;
                // Holding back flips the view direction to look behind.
                if (d.isMe && d.inp.back) f = -f;
                // At full speed while boosting, distance is 6.2 + 1.2 + 1.3 = 8.7, plus up to 0.5
                // more from camKick.
                float back = 6.2f + speedK * 1.2f + camBackK * 1.3f + camKick * 0.5f;
                float height = 2.4f - camDip * 0.8f;
                wantLook = d.pos + camUp * 1.2f + f * 4f;
                wantPos = d.pos - f * back + camUp * height;
                fov = FovBase + speedK * 10f + camBackK * 8f + camKick * 3f;
            }
            // A snap jumps straight to the target; camSnap is cleared after one frame.
            if (camSnap)
            {
                camPos = wantPos; camLook = wantLook; camUp = wantUp;
                camSnap = false;
            }
            else
            {
                // The 1 - exp(-dt*k) factor gives the same smoothing at any frame rate.
                camPos = Vector3.Lerp(camPos, wantPos, 1f - Mathf.Exp(-dt * 8f));
                camLook = Vector3.Lerp(camLook, wantLook, 1f - Mathf.Exp(-dt * 12f));
            }
            Vector3 dir = camLook - camPos;
            // Too short a direction keeps the previous rotation.
            if (dir.sqrMagnitude > 1e-4f) camRot = Quaternion.LookRotation(dir, camUp);
            cam.transform.SetPositionAndRotation(camPos, camRot);
            fovNow = Mathf.Lerp(fovNow, fov, 1f - Mathf.Exp(-dt * 5f));
            cam.fieldOfView = fovNow;
            CameraRig.I?.SnapTo(camLook, Mathf.Max(1f, dir.magnitude));
        }
    }
}
