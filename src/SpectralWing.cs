/*
 * Builds and animates a translucent voxel wing made of bones, glow billboards and a fan-shaped
 * membrane mesh, plus a trailing ribbon line. DragonLook holds shared colours and lazily created,
 * statically cached materials, and creates cubes, glows and line renderers for the other two
 * types. DragonRibbon keeps a chain of world-space points pinned to an anchor, limits each segment
 * to a maximum length and adds a travelling wave before sending the points to its LineRenderer.
 * SpectralWing.Build creates the bone hierarchy and membrane once. Each frame the caller's Drive
 * smooths opening and amplitude, advances the flap phase, calls Pose to rotate the bones and
 * rebuild the membrane vertices from bone positions, then rescales and turns the glows toward the
 * camera. Shed and Burst emit particles from the membrane edge and the fingertips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // ══════════════════════════════════════════════════════════
    // Visual da asa espectral
    //
    //   DragonLook    – cores, materiais fantasma/brilho/linha e
    //                    utilitários de billboard.
    //   DragonRibbon  – fita Verlet com travelling wave.
    //   SpectralWing  – braço/antebraço/pulso + dedos + membrana
    //                    (malha procedural); abre/fecha e bate.
    // ══════════════════════════════════════════════════════════
    public static class DragonLook
    {
        /// <summary>
        /// The base colours are combined with a per-part alpha through A in Make, so the
        /// transparency of each part comes from its colour's alpha and not from separate materials.
        /// </summary>
        public static readonly Color Blue = new Color(0.29f, 0.66f, 1.00f);
        public static readonly Color Core = new Color(0.85f, 0.95f, 1.00f);
        public static readonly Color Deep = new Color(0.12f, 0.30f, 0.85f);
        public static readonly Color Red  = new Color(1.00f, 0.23f, 0.29f);

        /// <summary>
        /// These lazily created statics are shared by every wing and ribbon, and nothing in
        /// OnDestroy frees them, so they outlive any single wing.
        /// </summary>
        static Shader ghostSh;
        static Material glowMat, lineMat;
        /// <summary>
        /// Ghost materials are cached by colour packed to 8 bits per channel, so colours that round
        /// to the same bytes share one material.
        /// </summary>
        static readonly Dictionary<int, Material> ghost = new Dictionary<int, Material>();

        // cubo fantasma (pulso/dedos): alpha decente, sem fog
        public static Material Ghost(Color c)
        {
            if (ghostSh == null) ghostSh = Shader.Find("Sprites/Default");
            // Without the shader, a new unlit material is returned on every call and nothing is
            // cached.
            if (ghostSh == null) return VoxelFactory.Unlit(c);
            Color32 c32 = c;
            // Red sits in the top byte. For example, Color32(255, 0, 0, 255) packs to 0xFF0000FF,
            // which is negative as an int. Only uniqueness matters for the key.
            int key = (c32.r << 24) | (c32.g << 16) | (c32.b << 8) | c32.a;
            // The `cached != null` test uses Unity's destroyed-object check, so a material
            // destroyed elsewhere is rebuilt and its entry is overwritten below.
            if (ghost.TryGetValue(key, out Material cached) && cached != null) return cached;
            Material m = new Material(ghostSh)
            {
                color = c,
                renderQueue = 3004,
                hideFlags = HideFlags.HideAndDontSave,
                name = "Espectral"
            };
            ghost[key] = m;
            return m;
        }

        // cubo voxel filho de um pivô, com material fantasma
        public static Transform GCube(Transform parent, Vector3 pos, Vector3 scale, Color c)
        {
            GameObject go = VoxelFactory.Cube(parent, pos, scale, c,
                shadow: true, collider: false);
            MeshRenderer mr = go.GetComponent<MeshRenderer>();
            // Replacing the cube's material with the cached ghost one makes every cube of the same
            // colour share a single material instance.
            if (mr != null) mr.sharedMaterial = Ghost(c);
            return go.transform;
        }

        // brilho aditivo (billboard) filho de um pivô
        public static Transform Glow(Transform parent, Vector3 pos, Color c, float size,
                                     List<Transform> bills)
        {
            // One glow material is created on first use and shared by all glows.
            if (glowMat == null) glowMat = MagicFx.AddMat(MagicFx.GlowTex, 3106);
            // Each glow gets its own quad mesh, returned through m and tinted on the next line.
            // FreeGlows destroys these per-glow meshes, so every glow must be added to bills.
            Transform t = MagicFx.Quad(parent, "Brilho", glowMat, out Mesh m);
            MagicFx.SetCol(m, c, c.a);
            t.localPosition = pos;
            // The scale is half the requested size, so the Make call with S * 0.24 and span 2
            // gives a local scale of 0.24.
            t.localScale = Vector3.one * size * 0.5f;
            bills?.Add(t);
            return t;
        }

        // vira os billboards pra câmera
        public static void FaceCam(List<Transform> bills)
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            Vector3 cp = cam.transform.position;
            foreach (Transform t in bills)
            {
                if (t == null) continue;
                // The forward axis is aligned with the ray from the camera to each quad, so every
                // billboard is turned to the viewer from its own position rather than all sharing
                // the camera's rotation.
                t.rotation = Quaternion.LookRotation(t.position - cp);
            }
        }

        public static void FreeGlows(List<Transform> bills)
        {
            foreach (Transform t in bills)
            {
                // Transforms that were already destroyed are skipped. Only the meshes are freed
                // here; the glow GameObjects go away with their parents.
                MeshFilter mf = t != null ? t.GetComponent<MeshFilter>() : null;
                if (mf != null && mf.sharedMesh != null) Object.Destroy(mf.sharedMesh);
            }
            // Clearing the list means a second call does nothing instead of touching destroyed
            // meshes.
            bills.Clear();
        }

        // altura do chão sob p
        public static float GroundY(Vector3 p)
        {
            return MagicFx.Ground(p, 4f);
        }

        /// <summary>
        /// Color is a struct, so this changes and returns a copy and leaves the caller's colour as
        /// it was.
        /// </summary>
        public static Color A(Color c, float a) { c.a = a; return c; }

        // LINHA VIVA: LineRenderer virado pra câmera, additive, width-curve.
        public static LineRenderer Line(Transform parent, string name, int count,
            Color c0, Color c1, AnimationCurve width)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            // Positions are world-space because DragonRibbon.Pull writes world points, so moving
            // the parent does not drag the drawn line along.
            lr.useWorldSpace = true;
            lr.positionCount = count;
            lr.sharedMaterial = LineMat;
            lr.textureMode = LineTextureMode.Stretch;
            lr.alignment = LineAlignment.View;
            lr.widthCurve = width;
            // The near-zero width keeps a new line invisible until Pull writes the real
            // widthMultiplier.
            lr.widthMultiplier = 0.0001f;
            lr.startColor = c0; lr.endColor = c1;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            lr.numCapVertices = 2; lr.numCornerVertices = 2;
            return lr;
        }

        // afila crescente base→pico→ponta (a fita some de leve na ponta)
        public static AnimationCurve Taper(float a, float pk, float b)
        {
            // The peak key is clamped strictly between the end keys. For example, Taper(0.3, 0.2,
            // 0.1) gives width 0.3 at the base, 1 at 20 % of the length and 0.1 at the tip.
            return new AnimationCurve(
                new Keyframe(0f, a),
                new Keyframe(Mathf.Clamp(pk, 0.01f, 0.99f), 1f),
                new Keyframe(1f, b));
        }

        // material das linhas: radial falloff auto-gerado
        public static Material LineMat
        {
            get
            {
                // Brightness depends only on |dy|. It is 1 on the centre line, (0.5)^1.7 ≈ 0.31 at
                // |dy| = 0.5 and 0 at |dy| = 1, giving a soft-edged strip across the line's width.
                if (lineMat == null)
                    lineMat = MagicFx.AddMat(MagicFx.Tex(32, (dx, dy, r) =>
                        Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(dy)), 1.7f)), 3105);
                return lineMat;
            }
        }
    }

    // ══════════════════════════════════════════════════════════
    // VERLET RIBBON – fita de nós presos à âncora com
    // comprimento máximo por segmento e travelling wave por cima.
    // ══════════════════════════════════════════════════════════
    public class DragonRibbon
    {
        public LineRenderer lr;
        /// <summary>
        /// Node 0 is pinned to the anchor and the last node is the free tip. The points are
        /// world-space.
        /// </summary>
        readonly Vector3[] p;
        readonly float step;
        bool init;
        public float width;

        public DragonRibbon(Transform parent, string name, int count, float step,
                            float width, Color c0, Color c1, AnimationCurve curve)
        {
            // At least two nodes are kept, so p.Length - 1 in Pull is never zero.
            p = new Vector3[Mathf.Max(2, count)];
            this.step = Mathf.Max(0.01f, step);
            this.width = width;
            lr = DragonLook.Line(parent, name, p.Length, c0, c1, curve);
        }

        public void Pull(Vector3 anchor, Vector3 wave, float time, float scale)
        {
            // On the first call every node starts at the anchor, so the ribbon grows out from it
            // instead of stretching from the world origin.
            if (!init)
            {
                for (int i = 0; i < p.Length; i++) p[i] = anchor;  // nasce na âncora
                init = true;
            }
            p[0] = anchor;
            // The segment limit shrinks with scale but never below 5 % of step. For example, step
            // 0.2 and scale 0.5 give st = 0.1.
            float st = step * Mathf.Max(0.05f, scale);
            for (int i = 1; i < p.Length; i++)
            {
                Vector3 d = p[i] - p[i - 1];
                float len = d.magnitude;
                // Only a maximum length is enforced. A segment shorter than st is left as it is,
                // so nodes bunch up when the anchor moves back toward them.
                if (len > st) p[i] = p[i - 1] + d * (st / len);
                float u = (float)i / (p.Length - 1);
                // The wave grows with u, from 0 at node 0 to 1 at the tip, and node i lags the one
                // before it by 0.8 rad, so the ripple travels toward the tip. Because it is scaled
                // by deltaTime and added every frame, it builds on earlier offsets and is only
                // reined in by the next frame's length clamp.
                p[i] += wave * (Mathf.Sin(time * 7f - i * 0.8f)
                    * u * Time.deltaTime * 6f);
            }
            lr.SetPositions(p);
            // Width uses the same scale factor as the segment length, so the ribbon's thickness
            // and length shrink together.
            lr.widthMultiplier = width * scale + 0.0001f;     // ~0: aparece sem estourar
        }
    }

    // ══════════════════════════════════════════════════════════
    // ASA ESPECTRAL.
    // Eixo local +X ao longo do braço (sd = -1 espelha): humérus →
    // cotovelo → pulso e um leque de F dedos. As pontas ficam em
    // tips[] pra membrana e FX de ponta.
    // ══════════════════════════════════════════════════════════
    public class SpectralWing : MonoBehaviour
    {
        float sd = 1f;             // -1 espelha (esquerda)
        float span = 1f;           // comprimento total do braço
        Transform arm, fore, wrist;
        Transform[] fing, tips;
        /// <summary>
        /// Build clamps the finger count to 2..5. Make and Pose index the fing, tips and vtx arrays
        /// by this value.
        /// </summary>
        int F = 4;

        Mesh mesh;                 // membrana:
        Vector3[] vtx;             // braço→cotovelo→finger-tips→borda→cotovelo
        /// <summary>
        /// This point is set once in Make; Pose copies it in but never moves it.
        /// </summary>
        Vector3 bodyPt;            // onde a borda some no corpo
        readonly List<Transform> bills = new List<Transform>();
        public float scaleMul = 1f;   // o CHAMADOR escala a asa inteira:
                                      // localScale da asa é reescrita pelo Drive a cada frame
        float shed;

        /// <summary>
        /// The arguments are normalised before Make runs. Any sd below 0 mirrors the wing,
        /// including sd = 0 giving +1, span has a minimum of 0.1 and alpha is clamped to 0..1.
        /// </summary>
        public static SpectralWing Build(Transform parent, Vector3 localPos, Quaternion localRot,
                                         float sd, float span, float alpha = 1f, int fingers = 4)
        {
            GameObject go = new GameObject("AsaEspectral");
            Transform t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = localPos;
            t.localRotation = localRot;
            SpectralWing s = go.AddComponent<SpectralWing>();
            s.sd = sd < 0f ? -1f : 1f;
            s.span = Mathf.Max(0.1f, span);
            s.F = Mathf.Clamp(fingers, 2, 5);
            // Make must run before Pose, which returns early while arm is null and writes into vtx
            // and mesh.
            s.Make(Mathf.Clamp01(alpha));
            // Posing closed with no flap places the membrane vertices on the bones before the
            // first frame is drawn.
            s.Pose(0f, 0f, 0f);
            return s;
        }

        void Make(float al)
        {
            float S = span, sd = this.sd;
            // The bone thickness follows span. For example, span 2 gives Dt = 0.064.
            float Dt = 0.032f * S;          // espessura base do braço
            Color cCore = DragonLook.A(DragonLook.Core, 0.85f * al);
            Color cEdge = DragonLook.A(DragonLook.Blue, 0.42f * al);
            Color cDeep = DragonLook.A(DragonLook.Deep, 0.60f * al);
            Color cRed  = DragonLook.A(DragonLook.Red, 0.90f * al);

            // With the longest finger (0.64 S), the reach from the anchor along X is 0.30 S + 0.36
            // S + 0.64 S = 1.30 S.
            float upper = 0.30f * S, fan = 0.36f * S;

            // ── HUMÉRUS: da âncora até o cotovelo ──
            arm = VoxelFactory.Pivot(transform, Vector3.zero, "Braco");
            DragonLook.GCube(arm, Vector3.zero,
                             Vector3.one * Dt * 2.6f, cDeep);
            DragonLook.GCube(arm, new Vector3(sd * upper * 0.5f, 0f, 0f),
                             new Vector3(upper, Dt, Dt), cCore);
            DragonLook.GCube(arm, new Vector3(sd * upper * 0.45f, 0f, Dt * 0.10f),
                             new Vector3(upper * 0.95f, Dt * 2.3f, Dt * 1.9f), cEdge);

            // ── ANTEBRAÇO: cotovelo → pulso ──
            fore = VoxelFactory.Pivot(arm, new Vector3(sd * upper, 0f, 0f), "Antebraco");
            DragonLook.GCube(fore, Vector3.zero,
                             Vector3.one * Dt * 2.3f, cDeep);
            DragonLook.GCube(fore, new Vector3(0f, 0f, -Dt * 2.2f),
                             new Vector3(Dt * 0.7f, Dt * 0.7f, Dt * 4.0f), cRed);   // costela
            DragonLook.GCube(fore, new Vector3(sd * fan * 0.5f, 0f, 0f),
                             new Vector3(fan, Dt * 0.85f, Dt * 0.85f), cCore);
            DragonLook.GCube(fore, new Vector3(sd * fan * 0.5f, 0f, 0f),
                             new Vector3(fan * 0.92f, Dt * 1.8f, Dt * 1.5f), cEdge);

            // ── PULSO: palma + fixação dos dedos ──
            wrist = VoxelFactory.Pivot(fore, new Vector3(sd * fan, 0f, 0f), "Pulso");
            DragonLook.GCube(wrist, Vector3.zero,
                             Vector3.one * Dt * 2.1f, cDeep);
            // This red rod sits off the wrist and is yawed 25° toward the arm's direction,
            // mirrored by sd.
            DragonLook.GCube(wrist, new Vector3(sd * Dt, 0f, Dt * 2.6f),
                             new Vector3(Dt * 0.8f, Dt * 0.8f, Dt * 5.0f), cRed)
                .localRotation = Quaternion.Euler(0f, sd * 25f, 0f);
            DragonLook.Glow(wrist, Vector3.zero, DragonLook.A(DragonLook.Blue, 0.70f * al),
                            S * 0.24f, bills);

            // ── DEDOS: leque estreitando, cada um com ponta afiada sangue ──
            fing = new Transform[F];
            tips = new Transform[F];
            for (int i = 0; i < F; i++)
            {
                // With F = 4, the fingers get u = 0, 1/3, 2/3 and 1.
                float u = F > 1 ? (float)i / (F - 1) : 0f;       // 0..1 radial→borda
                // Fingers shorten toward the edge. With F = 4 and span S, the lengths are 0.64 S,
                // 0.54 S, 0.44 S and 0.34 S.
                float dLen = S * Mathf.Lerp(0.64f, 0.34f, u);
                float dThk = Dt * (0.85f - 0.25f * u);

                fing[i] = VoxelFactory.Pivot(wrist, Vector3.zero, "Dedo" + i);
                DragonLook.GCube(fing[i], new Vector3(sd * dLen * 0.5f, 0f, 0f),
                                 new Vector3(dLen, dThk, dThk),
                                 i == 0 ? cCore : DragonLook.A(DragonLook.Blue, 0.8f * al));
                DragonLook.GCube(fing[i], new Vector3(sd * dLen * 0.28f, 0f, 0f),
                                 new Vector3(dLen * 0.5f, dThk * 1.9f, dThk * 1.6f), cEdge);

                // Tips sit at each finger's end. Their world positions drive the membrane
                // vertices, Tip, Shed and Burst.
                tips[i] = VoxelFactory.Pivot(fing[i], new Vector3(sd * dLen, 0f, 0f),
                                             "Ponta" + i);
                DragonLook.GCube(tips[i], Vector3.zero,
                                 new Vector3(dThk * 2.4f, dThk * 0.9f, dThk * 0.9f), cRed);
                // Finger 0 gets a brighter, larger glow: 0.22 S against 0.13 S for the others.
                DragonLook.Glow(tips[i], Vector3.zero,
                                DragonLook.A(i == 0 ? DragonLook.Core : DragonLook.Blue, 0.55f * al),
                                S * (i == 0 ? 0.22f : 0.13f), bills);
            }

            // ── MEMBRANA em leque ──
            //   vtx: [0]=âncora(local 0) [1]=cotovelo [2]=pulso [3+2i]=tip
            //        [3+2i+1]=dobra entre pontas [3+2F]=corpo [3+2F+1..]=borda interna
            bodyPt = new Vector3(sd * 0.03f * S, 0f, -0.42f * S);
            // With F = 4, nB = 9 outer vertices (indices 3..11) and 9 inner ones (12..20), so vtx
            // has 21 entries.
            int nB = 2 * F + 1;
            vtx = new Vector3[3 + 2 * nB];
            Color cw = DragonLook.A(DragonLook.Blue, 0.42f * al);
            Color cin = DragonLook.A(DragonLook.Blue, 0.34f * al);
            Color cb = DragonLook.A(DragonLook.Deep, 0.45f * al);
            Color cmA = DragonLook.A(UnityEngine.Color.Lerp(DragonLook.Blue, DragonLook.Core, 0.35f), 0.5f * al);
            Color cmB = DragonLook.A(UnityEngine.Color.Lerp(DragonLook.Blue, DragonLook.Core, 0.6f), 0.85f * al);
            Color cmR = DragonLook.A(UnityEngine.Color.Lerp(DragonLook.Red, DragonLook.Blue, 0.3f), 0.62f * al);
            Color cmf = DragonLook.A(UnityEngine.Color.Lerp(DragonLook.Deep, DragonLook.Blue, 0.5f), 0.24f * al);

            // cores fixas por vértice
            Color[] mcol = new Color[vtx.Length];
            mcol[0] = cin; mcol[1] = cw; mcol[2] = cmA;
            for (int i = 0; i < nB; i++)
            {
                // In the outer row, even indices below 2F are fingertips, odd ones are the folds
                // between them and the last is the body point.
                bool tipV = (i & 1) == 0 && i < 2 * F;
                mcol[3 + i] = i == nB - 1 ? cb : (tipV ? cmB : cmR);
                mcol[3 + nB + i] = cmf;
            }
            var tris = new List<int>(12 * nB);
            // dF is the start of the outer row and dT the start of the inner row, which runs
            // parallel to it.
            int dF = 3, dT = 3 + nB;
            // Each of the nB - 1 gaps between neighbouring border vertices becomes a quad of two
            // triangles joining the outer and inner rows.
            for (int i = 0; i < nB - 1; i++)
            {
                tris.Add(dF + i);     tris.Add(dF + i + 1); tris.Add(dT + i + 1);
                tris.Add(dF + i);     tris.Add(dT + i + 1); tris.Add(dT + i);
            }
            // The wrist fans to inner vertices 0..2F-1. The last fold and the body point are then
            // closed through the elbow (1) and the anchor (0).
            for (int i = 0; i < 2 * F - 1; i++)                  // leque a partir do pulso
            { tris.Add(2); tris.Add(dT + i); tris.Add(dT + i + 1); }
            // These three triangles close the inner side. With F = 4 the total is 16 + 7 + 3 = 26
            // triangles.
            tris.Add(2); tris.Add(dT + 2 * F - 1); tris.Add(1);
            tris.Add(1); tris.Add(dT + 2 * F - 1); tris.Add(dT + 2 * F);
            tris.Add(1); tris.Add(dT + 2 * F);     tris.Add(0);

            mesh = new Mesh { name = "MembranaDaAsa" };
            mesh.MarkDynamic();
            mesh.vertices = vtx; mesh.colors = mcol; mesh.triangles = tris.ToArray();
            // The fixed box reaches 1.5 S from the anchor along each axis. That covers the 1.30 S
            // arm-and-finger reach and the body point at 0.42 S, since Pose rewrites vertices
            // every frame.
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * S * 3f);
            GameObject mg = new GameObject("Membrana");
            mg.transform.SetParent(transform, false);
            mg.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = mg.AddComponent<MeshRenderer>();
            // The material is a white ghost material, so the per-vertex colours in mcol supply the
            // membrane's tint and alpha.
            mr.sharedMaterial = DragonLook.Ghost(Color.white);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }

        // postura: open∈[0,1] (0 fechada, 1 asa aberta), ph = fase do flap
        public void Pose(float open, float ph, float amp)
        {
            // Pose does nothing until Make has built the bones.
            if (arm == null) return;
            // The opening is stretched to 0..1.5 and fed to three eases offset by 0.25 each. At
            // open = 0.5 the shoulder, elbow and fingers get 0.75, 0.5 and 0.25, so the joints
            // unfold in sequence and the fingers get input 1 only at full open.
            float o = Mathf.Clamp01(open) * 1.5f;
            float aO = MagicFx.EaseInOut(o);
            float eO = MagicFx.EaseInOut(o - 0.25f);
            float hO = MagicFx.EaseInOut(o - 0.5f);
            // três fases defasadas do flap: braço, antebraço, dedos
            float fl = Mathf.Sin(ph), fl2 = Mathf.Sin(ph - 0.75f), w = Mathf.Sin(ph - 1.4f);
            float s = sd;

            // Opening lowers the yaw from 80° to 6° and swings the roll from -30° to 14°. Lerp
            // clamps aO, so overshoot from the ease has no effect here.
            float elev = Mathf.Lerp(80f, 6f, aO);
            float azp = Mathf.Lerp(  -30f, 14f,  aO);
            // The mirror sign flips the yaw and roll but not the small pitch term, so both sides
            // flap symmetrically.
            arm.localRotation = Quaternion.Euler(0f, s * elev, 0f)
                * Quaternion.Euler(fl * amp * 0.12f, 0f, s * (azp + fl * amp));

            // The forearm also rolls by up to 4° as the elbow straightens, through the 4f * eO
            // term.
            float elb = Mathf.Lerp(160f, -30f, eO);           // dobrado→esticado
            fore.localRotation = Quaternion.Euler(0f, s * elb, 0f)
                * Quaternion.Euler(0f, 0f, s * (fl2 * amp * 0.65f - 4f * eO));

            for (int i = 0; i < F; i++)
            {
                float u = F > 1 ? (float)i / (F - 1) : 0f;
                // Closed fingers lie folded back at 172° + 2i. Open, they spread from 14° to 122°:
                // with F = 4 they sit at 14°, 50°, 86° and 122°.
                float fa = Mathf.Lerp(172f + i * 2f, 14f + u * 108f, hO);   // leque
                fing[i].localRotation = Quaternion.Euler(0f, s * fa, 0f)
                    * Quaternion.Euler(0f, 0f, s * (w * amp * (0.45f - 0.25f * u) - 3f * u));
            }

            // ── MEMBRANA acompanha os ossos ──
            Transform w0 = transform;
            int nB = 2 * F + 1;
            vtx[0] = Vector3.zero;
            // Bone world positions are converted into this transform's space, the same space as
            // the membrane child, so the mesh follows the bones whatever scale Drive applies.
            vtx[1] = w0.InverseTransformPoint(fore.position);
            vtx[2] = w0.InverseTransformPoint(wrist.position);
            for (int i = 0; i < F; i++) vtx[3 + 2 * i] = w0.InverseTransformPoint(tips[i].position);
            vtx[3 + 2 * F] = bodyPt;
            // The folds sag more as the fingers open and with the forearm's flap phase. With span
            // 2, hO = 1 and fl2 = 1, lift = 2 × 0.035 × 1.6 = 0.112.
            float lift = span * 0.035f * (1f + fl2 * 0.6f) * hO;
            for (int i = 0; i < F; i++)
            {
                Vector3 a0 = vtx[3 + 2 * i];
                Vector3 b0 = i < F - 1 ? vtx[3 + 2 * i + 2] : bodyPt;
                Vector3 base0 = i < F - 1 ? vtx[2] : vtx[1];            // pulso
                // Each fold sits at the midpoint of its two neighbouring tips, pulled 20 % toward
                // the wrist. The last one lies between the last tip and the body point and is
                // pulled 28 % toward the elbow.
                Vector3 f = Vector3.Lerp((a0 + b0) * 0.5f, base0, i < F - 1 ? 0.2f : 0.28f);
                f.y -= lift;                                // bate junto com o tecido
                vtx[3 + 2 * i + 1] = f;
            }
            // The inner row is each outer vertex moved 13 % toward the wrist, except the last fold
            // and the body point, which move toward the elbow. This matches the triangles built in
            // Make.
            for (int i = 0; i < nB; i++)   // borda interna
                vtx[3 + nB + i] = Vector3.Lerp(vtx[3 + i],
                    i < 2 * F - 1 ? vtx[2] : vtx[1], 0.13f);
            mesh.vertices = vtx;
        }

        float curOpen;             // abertura suavizada: a asa glida, não corta
        /// <summary>
        /// phase grows by freq × dt on every Drive and feeds Sin, so freq acts in radians per
        /// second.
        /// </summary>
        float phase;
        float curAmp;
        /// <summary>
        /// This flag makes the first Drive adopt amp directly instead of easing up from zero.
        /// </summary>
        bool driven;

        public float Span => span;
        public float Open => curOpen;       // abertura suavizada
        public Vector3 Tip(int i)           // ponta do dedo radial (0)/último
        {
            // The index is clamped, so Tip(99) returns the last tip. With no tips, the wing's own
            // position is returned.
            return tips == null || tips.Length == 0
                ? transform.position
                : tips[Mathf.Clamp(i, 0, tips.Length - 1)].position;
        }
        public Vector3 WristPos => wrist != null ? wrist.position : transform.position;

        // ── DIRIGE: suaviza abertura e amplitude, avança a fase do flap e
        // aplica a postura. amp = amplitude do bate (0 = pousa).
        public void Drive(float dt, float open, float freq, float amp)
        {
            if (!driven) { driven = true; curAmp = amp; }
            // Opening and closing run at a constant rate: a full open takes about 0.31 s at 3.2
            // per second and a full close 0.25 s at 4 per second.
            curOpen = Mathf.MoveTowards(curOpen, Mathf.Clamp01(open),
                dt * (open > curOpen ? 3.2f : 4f));
            // Amplitude eases exponentially with a 0.2 s time constant. At dt = 0.02 it covers 1 -
            // e^-0.1 ≈ 9.5 % of the gap each frame, independent of frame rate.
            curAmp = Mathf.Lerp(curAmp, amp, 1f - Mathf.Exp(-dt * 5f));
            phase += dt * freq;                                  // freq JÁ vem mapeada
            // The scale is written after Pose, and a closed wing sits at 25 % of scaleMul, never
            // below 0.001.
            Pose(curOpen, phase, curAmp);
            // escala acompanha a abertura: fechada fica pequena
            transform.localScale = Vector3.one * Mathf.Max(0.001f, scaleMul
                * Mathf.Lerp(0.25f, 1f, MagicFx.EaseOut(curOpen)));
            DragonLook.FaceCam(bills);   // brilhos das pontas miram a câmera
        }

        // faíscas soltas da borda da membrana, proporcionais à abertura
        public void Shed(float dt, float rate, float size = 1f)
        {
            // When particles are off, the accumulator is reset so no burst is saved up for later.
            if (GfxPrefs.Particles <= 0 || vtx == null) { shed = 0f; return; }
            // Fractional particles build up across frames, capped at 6 per call. For example, rate
            // 20, dt 0.05, the top particle setting and curOpen 0.5 add 0.5 per call, so one mote
            // is emitted every other call; a closed wing emits none.
            shed = Mathf.Min(6f, shed + dt * rate * (GfxPrefs.Particles >= 2 ? 1f : 0.4f) * curOpen);
            if (shed < 1f) return;
            // Only the x component of lossyScale is read, so the mote size assumes uniform
            // scaling.
            float ls = transform.lossyScale.x;
            using (NetSync.Scope scope = NetSync.Local())
            {
                while (shed >= 1f)
                {
                    shed -= 1f;
                    // The integer Random.Range excludes its max, so vi picks among the outer-row
                    // vertices: tips, folds and the body point.
                    int vi = Random.Range(0, 2 * F + 1);
                    Vector3 at = transform.TransformPoint(vtx[3 + vi]);
                    // Only fold vertices (odd vi) can give red motes, with a 50 % chance each.
                    bool red = (vi & 1) == 1 && Random.value < 0.5f;
                    float sz = span * ls;
                    // Motes start within 3 % of the scaled span of the vertex, with a random
                    // vector biased upward as the second argument. Their size is clamped to
                    // 0.04..0.6.
                    Fx.Mote(at + Random.insideUnitSphere * sz * 0.03f,
                            Random.insideUnitSphere * sz * 0.35f + Vector3.up * sz * 0.15f,
                            DragonLook.Core, red ? DragonLook.Red : DragonLook.Blue,
                            Mathf.Clamp(sz * Random.Range(0.022f, 0.045f) * size, 0.04f, 0.6f),
                            Random.Range(0.35f, 0.6f), -0.4f);
                }
            }
        }

        // explosão de faíscas em cada ponta de dedo
        public void Burst(int perTip)
        {
            if (tips == null) return;
            // Sizes follow the wing's world scale through lossyScale.x, so a wing shrunk by Drive
            // gives smaller, tighter bursts.
            float sz = span * transform.lossyScale.x;
            using (NetSync.Scope scope = NetSync.Local())
            {
                foreach (Transform t in tips)
                {
                    if (t == null) continue;
                    // Every third mote per tip (k = 0, 3, 6…) is red. perTip = 4 gives two red and
                    // two blue.
                    for (int k = 0; k < perTip; k++)
                        Fx.Mote(t.position + Random.insideUnitSphere * sz * 0.05f,
                                Random.insideUnitSphere * sz * 0.8f,
                                DragonLook.Core, k % 3 == 0 ? DragonLook.Red : DragonLook.Blue,
                                Mathf.Clamp(sz * 0.04f, 0.05f, 0.5f), 0.5f, -0.5f);
                }
            }
        }

        void OnDestroy()
        {
            // Only objects owned by this wing are freed: the membrane mesh and the glow quad
            // meshes. The cached materials in DragonLook are shared and stay alive.
            if (mesh != null) Destroy(mesh);
            DragonLook.FreeGlows(bills);
        }
    }
}
