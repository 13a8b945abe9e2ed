/*
 * Builds two voxel meshes, a giant scythe and an ice block, and drives two timed visual effects
 * that use them. MagicMeshes samples the scythe blade along a quadratic Bezier curve and paints
 * the handle and blade through color callbacks passed to VG. It builds each mesh only once and
 * keeps it in a static field. The blade edge points behind ScytheEdge are filled in as a side
 * effect of that build. GiantScytheFx poses a scythe object under a pivot each frame from the
 * elapsed fraction t/T and spawns motes from those edge points. IceBlockFx steps through falling,
 * impact with spikes, and shatter into chunks, then destroys its object.
 */
using System;
using static SelvaNex.HiVoxel;
using Unity.Profiling;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Malhas de magias de voxel suave (VoxelGeom/VG), no mesmo estilo contínuo dos Golems/Monstros.</summary>
    public static class MagicMeshes
    {
        public const float ScytheLen = 5.4f;   // comprimento do cabo (z 0..ScytheLen)
        /// <summary>
        /// Reference reach for a scale of 1: GiantScytheFx.Create divides the requested reach by
        /// this value to get the model's scale.
        /// </summary>
        public const float ScytheReach = 6.2f;

        // --- Foice Gigante: cabo + lâmina curvada em meia-lua (mesmo liso que os ossos dos golems). ---

        static Mesh scythe;
        /// <summary>
        /// Eleven edge points, filled only inside ScytheMesh; read them through ScytheEdge so the
        /// build has run first.
        /// </summary>
        static Vector3[] edge;
        /// <summary>
        /// Quadratic Bezier for the blade spine: k=0 sits just above the handle top (z = ScytheLen
        /// + 0.02) and k=1 is the tip at (-3.05, 0, 4.25), curving back toward -x and lower z.
        /// </summary>
        static Vector3 Bez(float k)
        {                                      // lâmina (planta XZ, cabo em +z)
            Vector3 c0 = new Vector3(0.05f, 0, ScytheLen + 0.02f), c1 = new Vector3(-1.7f, 0, 6.02f), c2 = new Vector3(-3.05f, 0, 4.25f);
            float u = 1 - k; return u * u * c0 + 2 * u * k * c1 + k * k * c2;
        }
        /// <summary>
        /// Blade half-width along the spine: 0.635 at k=0, about 0.39 at k=0.5 (0.62·0.5^0.75 +
        /// 0.015), and 0.015 at the tip.
        /// </summary>
        static float BladeW(float k) { return 0.62f * Mathf.Pow(1 - k, 0.75f) + 0.015f; }

        /// <summary>Pontos da lâmina (plano XZ, y=0) percorrendo o fio do cabo até a ponta — p/ brilho e traces.</summary>
        public static Vector3[] ScytheEdge { get { ScytheMesh(); return edge; } }

        public static Mesh ScytheMesh()
        {
            // The mesh is cached for the whole program, so every call after the first returns the
            // same Mesh and leaves edge unchanged.
            if (scythe != null) return scythe;
            // Spine samples shared by the edge points and the blade fill callback: positions,
            // inward normals and widths at k = i/40.
            var bp = new Vector3[41]; var bn = new Vector3[41]; var bw = new float[41];
            for (int i = 0; i <= 40; i++)
            {
                float k = i / 40f; bp[i] = Bez(k);
                // Tangent from a central difference of ±0.01, clamped to [0,1] so the first and
                // last samples still get a one-sided direction.
                var t = (Bez(Mathf.Min(1, k + 0.01f)) - Bez(Mathf.Max(0, k - 0.01f))).normalized;
                // Of the two perpendiculars in the XZ plane, the one with the smaller z is kept.
                // That fixes which side counts as positive lateral in the fill callback.
                var a = new Vector3(t.z, 0, -t.x); var b = -a; bn[i] = (a.z < b.z) ? a : b; bw[i] = BladeW(k);
            }
            edge = new Vector3[11];
            // Takes every fourth sample (indices 0, 4, …, 40) and pushes it 92% of the width along
            // the normal, so the points sit just inside the sharp edge.
            for (int i = 0; i < edge.Length; i++) { int ii = Mathf.Min(40, i * 4); edge[i] = bp[ii] + bn[ii] * (bw[ii] * 0.92f); }

            Color wood = new Color(0.17f, 0.12f, 0.16f), bone = new Color(0.8f, 0.76f, 0.68f), wrap = new Color(0.32f, 0.16f, 0.34f);
            Color metal = new Color(0.36f, 0.34f, 0.42f), metalD = new Color(0.2f, 0.19f, 0.25f);
            Color steel = new Color(0.62f, 0.62f, 0.7f), steelD = new Color(0.3f, 0.29f, 0.36f), bright = new Color(0.9f, 0.88f, 1f);
            Color rune = new Color(0.58f, 0.36f, 0.92f);

            // All primitives below add into one VG volume before ToMesh, so overlapping handle,
            // collar and blade come out as one continuous mesh.
            VG mesh = new VG(0.05f, 0.05f);
            // CABO: liso, madeira com veios + nós de osso + faixa enrolada na base.
            mesh.Capsule(new Vector3(0, 0, -0.7f), new Vector3(0, 0, ScytheLen), 0.085f, 0.075f,
                delegate (Vector3 p, float k)
                {
                    // Bone rings repeat every 0.62 units of z, measured from the handle bottom at
                    // z = -0.7, and each is 0.09 thick.
                    if (Mathf.Repeat(p.z + 0.7f, 0.62f) < 0.09f) return bone;                      // nós de osso (planos)
                    // Wrap band near the base. Adding atan2 around the axis to z makes the stripes
                    // spiral instead of forming flat rings.
                    if (p.z < 0.35f && p.z > -0.55f)
                        return Mathf.Repeat(p.z * 9f + Mathf.Atan2(p.y, p.x) * 0.3f, 1f) < 0.5f ? wrap : Color.Lerp(wrap, Color.black, 0.35f); // faixa enrolada, plana
                    return Sculpt.Grain(wood, p);                                                   // veios da madeira
                }, 1f);
            mesh.Ellipsoid(new Vector3(0, 0, -0.78f), new Vector3(0.13f, 0.13f, 0.13f), delegate (Vector3 p) { return metal; });
            mesh.RoundBox(new Vector3(0, 0, ScytheLen), new Vector3(0.15f, 0.15f, 0.21f), 0.05f, delegate (Vector3 p) { return Mathf.Abs(p.z - ScytheLen) < 0.04f ? metalD : metal; });
            mesh.Capsule(new Vector3(0.1f, 0, ScytheLen), new Vector3(0.5f, 0, ScytheLen + 0.3f), 0.06f, 0.012f, delegate (Vector3 p, float k) { return metalD; }, 1f);

            // LÂMINA (gume para DENTRO): metal quase plano + fio de aço claro + listra rúnica.
            mesh.Fill(new Vector3(-3.2f, -0.13f, 4.0f), new Vector3(0.30f, 0.13f, 6.15f), delegate (Vector3 p)
            {
                // Brute-force nearest spine sample in XZ (41 checks per voxel). best holds a
                // squared distance until the square root below.
                int idx = 0; float best = 1e9f;
                for (int i = 0; i <= 40; i++) { float dx = p.x - bp[i].x, dz = p.z - bp[i].z, d = dx * dx + dz * dz; if (d < best) { best = d; idx = i; } }
                // lat is the signed offset across the blade along the chosen normal. The spine is
                // at 0 and the edge is near wh.
                float wh = bw[idx]; float lat = Vector3.Dot(new Vector3(p.x - bp[idx].x, 0, p.z - bp[idx].z), bn[idx]);  // lateral (>0 = para dentro)
                // Keeps only voxels within the local width and no more than 0.035 behind the
                // spine, which gives the blade a flat back instead of a rounded tube.
                if (Mathf.Sqrt(best) > wh || lat < -0.035f) return null;
                // u runs 0 at the spine to 1 at the edge; tt is the position along the blade, 0 at
                // the handle and 1 at the tip.
                float u = Mathf.Clamp01(lat / wh), tt = idx / 40f;
                // Half-thickness: 0.103 at the spine near the handle, 0.028 at the edge
                // everywhere, and for u=0 at the tip 0.028 + 0.075·0.45 ≈ 0.062.
                float th = 0.028f + 0.075f * (1 - u) * (1 - tt * 0.55f);
                if (Mathf.Abs(p.y) > th) return null;
                if (u > 0.80f) return Color.Lerp(steel, bright, (u - 0.80f) / 0.20f);                  // fio de aço afiado
                // The purple rune band runs only in the middle of the blade's length and only
                // within 0.03 of the surface, so it shows as a painted stripe on both faces.
                if (Mathf.Abs(u - 0.42f) < 0.06f && tt > 0.08f && tt < 0.82f && Mathf.Abs(p.y) > th - 0.03f) return rune;  // listra rúnica roxa
                return Sculpt.Grain(Color.Lerp(steelD, steel, u), p);                                  // gradiente metálico + superfície martelada
            });
            scythe = mesh.ToMesh("FoiceGigante"); return scythe;
        }

        /// <summary>Cria o objeto da foice (malha) com filetes cúbicos acesos ao longo do fio e um ponto aceso no topo do cabo.</summary>
        public static Transform ScytheObject(Transform parent, Color glow)
        {
            var go = new GameObject("Foice"); go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = ScytheMesh();
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = Sculpt.Mat(); mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Reading ScytheEdge here also builds the mesh if it is not built yet.
            var edgePts = ScytheEdge;
            Color edgeCol = Color.Lerp(glow, Color.white, 0.45f);
            for (int i = 0; i + 1 < edgePts.Length; i++)
            {
                Vector3 a = edgePts[i], b = edgePts[i + 1]; Vector3 d = b - a;
                // Skips zero-length segments, where LookRotation would get a zero vector.
                if (d.sqrMagnitude < 1e-5f) continue;
                // Each glowing cube is centered between two edge points; its z size is the segment
                // length plus 0.03 so neighbouring cubes overlap at the joints.
                var seg = VoxelFactory.Cube(go.transform, (a + b) * 0.5f, new Vector3(0.05f, 0.035f, d.magnitude + 0.03f), edgeCol, true, false, false, "v");
                // Turns the cube's local z toward the segment direction so its long side follows
                // the edge curve.
                seg.transform.localRotation = Quaternion.LookRotation(d);
            }
            // Glowing marker 0.15 above the handle top at z = ScytheLen.
            VoxelFactory.Cube(go.transform, new Vector3(0, 0.15f, ScytheLen), new Vector3(0.1f, 0.04f, 0.1f), edgeCol, true, false, false, "v");
            return go.transform;
        }

        // --- Bloco de Gelo: caixa de gelo suave com alguns cristais saindo dela. ---

        static float EdgeK(Vector3 p)                        // valor do meio dos eixos → alto nas arestas/vértices do cristal
        {
            // Divides by 0.5, the half-size used for the ice RoundBox, so each term reaches 1 on a
            // face.
            float a = Mathf.Abs(p.x) / 0.5f, b = Mathf.Abs(p.y) / 0.5f, c = Mathf.Abs(p.z) / 0.5f;
            float mx = Mathf.Max(a, Mathf.Max(b, c)), mn = Mathf.Min(a, Mathf.Min(b, c));
            // Sum minus max minus min leaves the middle value. At the edge point (0.5, 0.5, 0)
            // that is 1; at the face center (0.5, 0, 0) it is 0.
            return a + b + c - mx - mn;
        }
        static Color IceCol(Vector3 p)
        {
            float m = Sculpt.N(p, 5), f = Sculpt.N(p + new Vector3(3.1f, 1.7f, 2.3f), 13);
            Color deep = new Color(0.30f, 0.58f, 0.92f), mid = new Color(0.58f, 0.83f, 1f), high = new Color(0.86f, 0.96f, 1f);
            Color col = Color.Lerp(deep, mid, Mathf.Clamp01(m * 1.3f - 0.1f));
            if (Mathf.Abs(Mathf.Sin((p.y * 3.1f + p.x * 1.3f + m * 0.8f) * 6f)) > 0.94f) col = Color.Lerp(col, high, 0.6f);           // veio de gelo
            if (Mathf.Abs(p.x * 0.8f + p.y * 0.5f - p.z * 0.3f - 0.08f) < 0.02f && f > 0.4f) col = new Color(0.95f, 1f, 1f);          // rachadura branca
            if (Mathf.Abs(-p.x * 0.3f + p.y * 0.9f + p.z * 0.4f + 0.12f) < 0.018f && f < 0.62f) col = new Color(0.92f, 0.99f, 1f);    // 2ª rachadura
            // e above 0.80 fades toward pale blue, reaching full 85% strength at e ≥ 0.94, so
            // edges and corners of the box look frosted.
            float e = EdgeK(p); if (e > 0.80f) col = Color.Lerp(col, new Color(0.95f, 0.99f, 1f), Mathf.Clamp01((e - 0.80f) / 0.14f) * 0.85f);   // cantos claros
            if (f > 0.78f) col = Color.Lerp(col, Color.white, 0.45f);                                                          // manchas claras
            return col;
        }

        static Mesh ice;
        /// <summary>Caixa de gelo arredondada com cantos cortados e quatro cristais pontudos saindo dela.</summary>
        public static Mesh IceMesh()
        {
            if (ice != null) return ice;
            VG mesh = new VG(0.04f, 0.05f);
            mesh.RoundBox(Vector3.zero, Vector3.one * 0.5f, 0.07f, delegate (Vector3 p) { return IceCol(p); });             // caixa de gelo suave (arestas arredondadinhas)
            // Removes voxels only where the edge measure is high and noise allows, so some edges
            // and corners get chipped and others stay whole.
            mesh.Erase(delegate (Vector3 p) { return EdgeK(p) > 0.86f && Sculpt.N(p, 9) > 0.6f; });       // cantos “cortados”
            // Four tapered capsules poking out from the top and sides. They reuse IceCol, but at
            // their tips the EdgeK term can go above 1 because they lie outside the box.
            mesh.Capsule(new Vector3(0.16f, 0.42f, 0.08f), new Vector3(0.26f, 0.8f, 0.16f), 0.11f, 0.015f, delegate (Vector3 p, float k) { return IceCol(p); }, 1f);     // cristais saindo do bloco
            mesh.Capsule(new Vector3(-0.2f, 0.42f, -0.12f), new Vector3(-0.32f, 0.68f, -0.2f), 0.08f, 0.012f, delegate (Vector3 p, float k) { return IceCol(p); }, 1f);
            mesh.Capsule(new Vector3(0.42f, 0.1f, -0.2f), new Vector3(0.66f, 0.2f, -0.28f), 0.07f, 0.01f, delegate (Vector3 p, float k) { return IceCol(p); }, 1f);
            mesh.Capsule(new Vector3(-0.42f, -0.05f, 0.22f), new Vector3(-0.62f, 0.08f, 0.3f), 0.06f, 0.01f, delegate (Vector3 p, float k) { return IceCol(p); }, 1f);
            ice = mesh.ToMesh("BlocoDeGelo"); return ice;
        }
    }

    /// <summary>Foice Gigante: arma de metal e madeira sobe de um círculo, gira em arco varrendo a lâmina e dissolve; pontos brilhantes saem do fio.</summary>
    public class GiantScytheFx : MonoBehaviour
    {
        /// <summary>
        /// pivot carries position, rotation and overall grow scale; model is the scythe under it
        /// and carries the fixed reach scale, so both scales multiply.
        /// </summary>
        Transform pivot, model; MagicCircle circle;
        Vector3 dir, grip, circleAt;
        Color col; float T, t, scale; bool dissolved;
        /// <summary>Foice Gigante: efeito só visual (sem dano).</summary>
        public static void Create(Vector3 pos, Vector3 dir, float reach, float dur, Color c)
        {
            var go = new GameObject("FoiceGigante"); var s = go.AddComponent<GiantScytheFx>();
            // Duration is at least 0.4 s and scale at least 0.3. For example, reach 3.1 gives
            // scale 0.5, while reach 1 would give 0.16 and is raised to 0.3.
            s.dir = dir; s.col = c; s.T = Mathf.Max(0.4f, dur); s.scale = Mathf.Max(0.3f, reach / MagicMeshes.ScytheReach);
            s.grip = pos + Vector3.up * 1.4f + dir * 0.3f;                        // empunhadura empurrada à frente do jogador
            s.circleAt = pos + Vector3.up * 1.9f + dir * 1.6f;                   // círculo de onde ela partirá
            // The summoning circle lasts 62% of the effect, a little past the end of the sweep
            // phase at u = 0.60.
            s.circle = MagicCircle.Create(s.circleAt, MagicFx.Standing(dir), 1.5f, c, MagicFx.Accent(c), s.T * 0.62f);
            s.pivot = VoxelFactory.Pivot(go.transform, Vector3.zero, "Pivo");
            s.model = MagicMeshes.ScytheObject(s.pivot, c); s.model.localScale = Vector3.one * s.scale;
            // Poses at u=0 right away so the first rendered frame shows the scythe small at the
            // circle instead of at the root origin.
            s.Pose(0);
        }
        void Pose(float u)
        {
            float yaw, roll, grow; Vector3 at;
            if (u < 0.28f)                                   // sai do círculo até a “empunhadura” e se ergue no ar
            { float k = MagicFx.EaseOut(u / 0.28f); at = Vector3.Lerp(circleAt, grip, k); yaw = Mathf.Lerp(0, 80, k); roll = Mathf.Lerp(0, -28, k); grow = Mathf.Lerp(0.12f, 1, k); }
            else if (u < 0.42f)                              // firma na mão e ergue
            { float k = (u - 0.28f) / 0.14f; at = grip; yaw = 80 + Mathf.Sin(k * 3.14159f) * 6; roll = -28 - k * 4; grow = 1; }
            else if (u < 0.60f)                              // arco amplo de varredura (yaw 171°)
            { float k = MagicFx.EaseInOut((u - 0.42f) / 0.18f); at = grip; yaw = Mathf.Lerp(86, -85, k); roll = Mathf.Lerp(-32, 6, Mathf.Sin(k * 3.14159f * 0.5f)); grow = 1; }
            else                                             // dissolve
            { float k = Mathf.Clamp01((u - 0.60f) / 0.4f); at = grip; yaw = Mathf.Lerp(-85, -100, k); roll = Mathf.Lerp(6, 2, k); grow = 1 - MagicFx.EaseOut(Mathf.Clamp01((k - 0.35f) / 0.65f)); }
            // Order matters: first face dir, then yaw about the local up axis, then roll about the
            // local x axis.
            pivot.position = at; pivot.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(0, yaw, 0) * Quaternion.Euler(roll, 0, 0);
            // The 0.001 floor keeps the scale from reaching exactly zero when grow ends at 0.
            pivot.localScale = Vector3.one * Mathf.Max(0.001f, grow);
        }
        void Update()
        {
            float dt = Time.deltaTime; t += dt;
            // Pose gets u clamped to 1, but the mote checks below use the raw u.
            float u = t / T; Pose(Mathf.Min(u, 1));
            var edgePts = MagicMeshes.ScytheEdge;
            using (NetSync.Scope sync = NetSync.Local())
            {
                // pontos brilhantes no fio da lâmina durante a varredura; antes dela, alguns sobem do fio:
                if (u > 0.42f && u < 0.62f)
                {
                    // Uses odd indices 1, 3, 5, 7, 9, so five motes per frame follow the edge
                    // during the sweep. TransformPoint maps them through the pivot and model
                    // scales into world space.
                    for (int i = 1; i < edgePts.Length; i += 2)
                        Fx.Mote(model.TransformPoint(edgePts[i]), UnityEngine.Random.insideUnitSphere * 0.4f, Color.white, col, 0.09f, 0.28f, 0);
                }
                else if (u > 0.28f && u < 0.42f && UnityEngine.Random.value < dt * 30)
                    Fx.Mote(model.TransformPoint(edgePts[UnityEngine.Random.Range(0, edgePts.Length)]), Vector3.up * 0.8f, Color.white, col, 0.06f, 0.4f, 0);
                // The flag makes the burst fire once: 11 edge motes plus 8 along the handle from
                // z=0 to 7/8 of ScytheLen.
                if (!dissolved && u > 0.75f)                   // dissolve: faíscas dela
                {
                    dissolved = true;
                    for (int i = 0; i < edgePts.Length; i++) Fx.Mote(model.TransformPoint(edgePts[i]), UnityEngine.Random.insideUnitSphere * 2f + Vector3.up, Color.white, col, 0.10f, 0.6f, -1);
                    for (int i = 0; i < 8; i++) Fx.Mote(model.TransformPoint(new Vector3(0, 0, MagicMeshes.ScytheLen * i / 8f)), UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up, Color.white, col, 0.08f, 0.5f, -1);
                }
            }
            // The whole hierarchy goes with the root, including the glowing cubes. The MagicCircle
            // is created separately and lives on its own timer.
            if (t >= T) Destroy(gameObject);
        }
    }

    /// <summary>Bloco de Gelo: depois do círculo celeste, ele cai inteiro, permanece no chão com espinhos em volta e depois parte.</summary>
    public class IceBlockFx : MonoBehaviour
    {
        Transform block;
        Vector3 ground, sky;
        Quaternion tilt;
        /// <summary>
        /// Each stage builds what the next one uses: Impact fills the spike arrays before stage 1
        /// runs and Break fills the chunk arrays before stage 2.
        /// </summary>
        Color col; float size, fall, t, spinY; int stage;             // stage: 0 caindo · 1 cravado · 2 fragmentos se partindo
        Transform[] spikes; Vector3[] spikeScale;
        Transform[] chunks; Vector3[] chunkVel, chunkSpin;
        /// <summary>
        /// Hold is the seconds spent on the ground. Both constants are also reused as plain factors
        /// for the sky circle size and the shockwave radius.
        /// </summary>
        const float Hold = 1.3f, Shatter = 0.85f;
        Vector3[] chunkSizes;

        /// <summary>Bloco de Gelo: efeito só visual (sem dano).</summary>
        public static void Create(Vector3 pos, Vector3 dir, float size, float fall, Color c)
        {
            var go = new GameObject("BlocoDeGeloGigante"); var s = go.AddComponent<IceBlockFx>();
            // Ground height is taken from MagicFx.Ground at the target x,z; every later height is
            // measured from it.
            s.ground = new Vector3(pos.x, MagicFx.Ground(pos, 3f), pos.z);
            s.sky = s.ground + Vector3.up * 15;
            // size is at least 1 and fall time at least 0.3 s.
            s.col = c; s.size = Mathf.Max(1f, size); s.fall = Mathf.Max(0.3f, fall);
            s.tilt = Quaternion.Euler(UnityEngine.Random.Range(-9f, 9f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-9f, 9f));
            s.spinY = UnityEngine.Random.Range(-40f, 40f);
            Color acc = MagicFx.Accent(c);
            // Sky circle faces down with dir as its up reference; it lasts fall+0.35 and the
            // ground circle lasts fall+0.7, so both remain after impact.
            MagicCircle.Create(s.sky, Quaternion.LookRotation(Vector3.down, dir), s.size * Shatter, c, acc, s.fall + 0.35f);
            MagicCircle.Create(s.ground + Vector3.up * 0.06f, MagicFx.Lying(dir), s.size * 0.95f, c, acc, s.fall + 0.7f);
            var gelo = new GameObject("Gelo"); gelo.transform.SetParent(go.transform, false);
            gelo.AddComponent<MeshFilter>().sharedMesh = MagicMeshes.IceMesh();
            var mr = gelo.AddComponent<MeshRenderer>(); mr.sharedMaterial = Sculpt.Mat(); mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            s.block = gelo.transform;
            // Starts at the sky point with an almost-zero scale and grows in during stage 0.
            s.block.position = s.sky; s.block.localScale = Vector3.one * 0.001f;
        }
        void Update()
        {
            float dt = Time.deltaTime; t += dt;
            using (NetSync.Scope sync = NetSync.Local())
            {
                if (stage == 0)                                  // caindo inteiro, girando
                {
                    float k = Mathf.Clamp01(t / fall);
                    // Scale reaches full size after the first quarter of the fall (k = 0.25).
                    float scale = MagicFx.EaseOut(k / 0.25f);
                    // Height parameter k³·0.85 + 0.15k gives 0 at k=0 and exactly 1 at k=1; at
                    // k=0.5 it is only about 0.18, so the block hangs and then speeds up.
                    float y = Mathf.Lerp(sky.y - size * 0.30f, ground.y + size * 0.30f, k * k * k * Shatter + k * 0.15f);
                    block.position = new Vector3(ground.x, y, ground.z);
                    // Yaw grows with total time and is applied on top of the fixed random tilt.
                    block.rotation = Quaternion.Euler(0, spinY * t, 0) * tilt;
                    block.localScale = Vector3.one * (size * Mathf.Max(0.001f, scale));
                    if (UnityEngine.Random.value < dt * 40) Fx.Mote(block.position + UnityEngine.Random.insideUnitSphere * size * 0.5f, Vector3.up * 6f, Color.white, col, 0.08f, 0.35f, 0);
                    // Impact switches to stage 1, so the block is snapped and the spikes are
                    // created only once.
                    if (t >= fall) Impact();
                }
                else if (stage == 1)                             // cravado no chão, espinhos brotando
                {
                    float tt = t - fall;
                    // Spike i grows over 0.12 + 0.01·i seconds, from 0.12 s for the first to 0.23
                    // s for the twelfth, giving a ripple around the ring.
                    for (int i = 0; i < spikes.Length; i++) spikes[i].localScale = spikeScale[i] * MagicFx.EaseOut(tt / (0.12f + i * 0.01f));
                    if (UnityEngine.Random.value < dt * 12) Fx.Mote(block.position + UnityEngine.Random.insideUnitSphere * size * 0.45f, Vector3.up * UnityEngine.Random.Range(0.4f, 1f), new Color(0.95f, 1f, 1f), new Color(0.8f, 0.9f, 1f, 0), 0.22f, 1.0f, -0.3f);
                    if (tt >= Hold) Break();
                }
                else                                             // pedaços soltos voando e encolhendo
                {
                    float tt = t - fall - Hold;
                    // k is the shrink factor for chunks and spikes, going from 1 to 0 over Shatter
                    // seconds.
                    float k = 1 - MagicFx.EaseOut(tt / Shatter);
                    for (int i = 0; i < chunks.Length; i++)
                    {
                        chunkVel[i] += Vector3.down * 22f * dt;
                        var pos = chunks[i].position + chunkVel[i] * dt;
                        // Floor contact: the chunk is clamped 0.1 above ground, its horizontal
                        // speed halves and its vertical speed flips with 30% kept.
                        if (pos.y < ground.y + 0.1f) { pos.y = ground.y + 0.1f; chunkVel[i] = new Vector3(chunkVel[i].x * 0.5f, -chunkVel[i].y * 0.3f, chunkVel[i].z * 0.5f); }
                        chunks[i].position = pos; chunks[i].Rotate(chunkSpin[i] * dt, Space.World);
                        chunks[i].localScale = chunkScale(i) * Mathf.Max(0.001f, k);
                    }
                    for (int i = 0; i < spikes.Length; i++) spikes[i].localScale = spikeScale[i] * Mathf.Max(0.001f, k);
                    if (tt >= Shatter) Destroy(gameObject);
                }
            }
        }
        /// <summary>
        /// Gives the base size stored in Break; stage 2 multiplies it by the shrink factor.
        /// </summary>
        Vector3 chunkScale(int i) { return chunkSizes[i]; }
        void Impact()
        {
            stage = 1;
            // Sets the same height the fall ends at, so the snap removes any leftover offset from
            // the last frame.
            block.position = ground + Vector3.up * (size * 0.30f);
            Color hi = new Color(0.86f, 0.96f, 1f);
            // Shockwave radius is size times 1.3, so a size-2 block makes a 2.6-wide wave.
            Fx.Shockwave(ground, size * Hold, col, 1.8f);
            Fx.Burst(ground + Vector3.up * 0.6f, Color.white, 26, 12f, 0.14f, 0.7f, 9f, 0.6f, null);
            Fx.Burst(ground + Vector3.up * 0.4f, col, 20, 9f, 0.18f, 0.8f, 10f, 0.6f, null);
            Fx.Ring(ground, size * 0.5f, hi, 30, 9f, 0.15f, 0.22f, 0.5f);
            int n = 12;                                          // espinhos de gelo brotando em volta (de dentro do chão)
            spikes = new Transform[n]; spikeScale = new Vector3[n];
            Color[] pal = { new Color(0.62f, 0.85f, 1f), new Color(0.8f, 0.94f, 1f), new Color(0.45f, 0.72f, 0.98f) };
            for (int i = 0; i < n; i++)
            {
                // Twelve even angles, each shifted at random by up to ±0.15 rad.
                float a = i / (float)n * Mathf.PI * 2f + UnityEngine.Random.Range(-0.15f, 0.15f);
                Vector3 d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                // Each spike samples the ground at its own spot and starts 0.10 below it, so it
                // rises out of the surface.
                Vector3 at = ground + d * size * UnityEngine.Random.Range(0.62f, 0.95f); at.y = MagicFx.Ground(at, 3f) - 0.10f;
                var spike = VoxelFactory.Pivot(transform, Vector3.zero, "Espinho");
                spike.position = at;
                // Aiming at up·1.6 + d tilts each spike about 32° outward from vertical, then a
                // random roll turns the square section.
                spike.rotation = Quaternion.LookRotation(Vector3.up * 1.6f + d) * Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 90f));
                float len = size * UnityEngine.Random.Range(0.28f, 0.5f); float rad = size * UnityEngine.Random.Range(0.07f, 0.11f);
                // espinho: bloco de base + ponta mais fina
                VoxelFactory.Cube(spike, new Vector3(0, 0, len * 0.5f),  new Vector3(rad, rad, len),          pal[i % 3], false, false, false, "v");
                // The thinner tip cube runs from 0.8·len to 1.1·len, so it sticks out past the
                // base cube.
                VoxelFactory.Cube(spike, new Vector3(0, 0, len * 0.95f), new Vector3(rad * 0.55f, rad * 0.55f, len * 0.30f), pal[1], false, false, false, "v");
                // Target scale is 1; the spike starts at 0.001 and stage 1 grows it.
                spikes[i] = spike; spikeScale[i] = Vector3.one; spike.localScale = Vector3.one * 0.001f;
            }
        }
        void Break()
        {
            stage = 2;
            Vector3 center = block.position;
            // The block is only hidden; it is destroyed with the root at the end of stage 2.
            block.gameObject.SetActive(false);
            Fx.Burst(center, Color.white, 30, 11f, 0.16f, 0.8f, 10f, 0.6f, null);
            Fx.Burst(center, col, 22, 8f, 0.2f, 0.9f, 12f, 0.6f, null);
            Fx.Ring(ground, size * 0.4f, col, 24, 7f, 0.2f, 0.2f, 0.5f);
            // pedaços de gelo soltos: cubinhos que voam e caem
            int n = 22;
            chunks = new Transform[n]; chunkVel = new Vector3[n]; chunkSpin = new Vector3[n]; chunkSizes = new Vector3[n];
            Color[] pal = { new Color(0.62f, 0.85f, 1f), new Color(0.86f, 0.96f, 1f), new Color(0.42f, 0.7f, 0.98f) };
            for (int i = 0; i < n; i++)
            {
                Vector3 off = UnityEngine.Random.insideUnitSphere * size * 0.4f;
                var ch = VoxelFactory.Cube(transform, Vector3.zero, Vector3.one, pal[i % 3], false, false, false, "v").transform;
                ch.position = center + off; ch.rotation = UnityEngine.Random.rotation;
                chunkSizes[i] = Vector3.one * size * UnityEngine.Random.Range(0.10f, 0.22f); ch.localScale = chunkSizes[i];
                // Chunks fly outward from the center. A chunk within 0.1 of the center gets a
                // random direction. Adding 0.4 to |y| before normalizing makes every chunk launch
                // upward.
                Vector3 d = off.sqrMagnitude > 0.01f ? off.normalized : UnityEngine.Random.onUnitSphere; d.y = Mathf.Abs(d.y) + 0.4f;
                chunkVel[i] = d.normalized * UnityEngine.Random.Range(5f, 12f);
                // Each axis can spin up to 500 degrees per second, applied in world space every
                // frame.
                chunkSpin[i] = UnityEngine.Random.insideUnitSphere * 500f;
                chunks[i] = ch;
            }
        }
    }
}
