/*
 * Builds and animates one of two long voxel dragons as a single timed effect, then destroys
 * itself. Create sets up a new GameObject, Build assembles 30 segment Transforms with their cubes,
 * glows, wings, legs and ribbons, and an immediate Pose(0) places them before the first frame.
 * Each Update advances the clock t, Head turns t into a distance along Path, and Pose puts every
 * segment a fixed distance behind the head, smooths the body, points each segment at the one ahead
 * and drives jaw, fins, legs, tail fan, wings and ribbons. Update then spawns particles and
 * one-shot ground events keyed to the head's progress, and at the end time bursts the body into
 * motes and destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// Dois dragões longos feitos de cubos voxel:
    ///  - DRAGÃO DE FOGO (mode 0): sobrevoa a arena em linha reta com uma ondulação lateral,
    ///    deixando anéis de choque e brasas no chão por onde a cabeça passa.
    ///  - REI DA TERRA (mode 1): emerge do chão, sobe pela trajetória dos Knots, ruge no ápice
    ///    e mergulha de volta com um grande impacto.
    /// Cada dragão tem 30 segmentos (Transforms posicionados por FK), 2 LineRenderers de espinha,
    /// fitas (bigodes, crina, asas, cauda) e brilhos em billboard; ao fim dissolve em partículas.
    public class SpectralDragonFx : MonoBehaviour
    {
        /// <summary>
        /// Segs sets the length of every per-segment array and list; WingSeg is the segment index
        /// that carries the wing pair.
        /// </summary>
        const int Segs = 30, WingSeg = 3;
        const float S = 2.2f;                 // escala de todo o dragão
        /// <summary>
        /// Gap is measured in world units along the straight path, so the fire dragon's tail trails
        /// the head by 29 * 1.034 ≈ 30 units.
        /// </summary>
        const float Gap = 1.034f;             // espaço entre as articulações (fogo)
        /// <summary>
        /// In mode 1 distance is a Knots parameter where 0.5 units span one knot interval, so the
        /// tail trails by 29 * 0.041 ≈ 1.19, about 2.4 intervals.
        /// </summary>
        const float GapU = 0.041f;            // espaço entre as articulações (Rei da Terra)
        /// <summary>
        /// Knot index u maps to distance d = u / 2 - 1, so index 2 (d = 0) is the start point on
        /// the ground, index 5 (d = 1.5) is the highest point at height 30, and index 8 (d = 3) is
        /// back at the start point, where the crash is fired.
        /// </summary>
        static readonly Vector3[] Knots = {   // trajetória do Rei da Terra (x=altura, y=frente, z=lado)
            new Vector3(-16, 0, 0), new Vector3(-8, 0, 0), new Vector3(0, 0, 0),
            new Vector3(13, 1.5f, 2.5f), new Vector3(24, 1, 0), new Vector3(30, 4.5f, -3),
            new Vector3(26, 10, -1.5f), new Vector3(13, 5, 0), new Vector3(0, 0, 0),
            new Vector3(-13, -5, 0), new Vector3(-26, -10, 0), new Vector3(-39, -15, 0),
        };

        /// <summary>
        /// bills collects every glow, including those under the head, horns and tail fan; it is
        /// turned to the camera each frame and handed back in OnDestroy.
        /// </summary>
        readonly List<Transform> segs = new List<Transform>(), bills = new List<Transform>();
        /// <summary>
        /// fins holds the 4 head frills first (the head is built first) and then the 7 neck crests;
        /// Pose uses the list index as the phase offset of their sway.
        /// </summary>
        readonly List<Transform> fins = new List<Transform>(), legs = new List<Transform>();
        readonly List<SpectralWing> wings = new List<SpectralWing>();
        /// <summary>
        /// Ribbon order is fixed by Build: 0-1 whiskers, 2-3 mane, 4-5 wing trails, 6-7 tail; Pose
        /// addresses them by these offsets.
        /// </summary>
        readonly List<DragonRibbon> ribbons = new List<DragonRibbon>();
        /// <summary>
        /// Kept between frames because Pose blends each body point from its previous value toward
        /// the new path point.
        /// </summary>
        Vector3[] pos;                        // posições desejadas da FK
        Vector3[] spine;                      // pontos da espinha para os LineRenderers
        /// <summary>
        /// Per-segment size, used in Update as the radius within which particles spawn around a
        /// segment.
        /// </summary>
        float[] segSize;
        Transform jaw, mouthGlow, tailFan;
        LineRenderer spineCore, spineGlow;
        int mode;
        Vector3 start, dir, side;
        float len, T, t, baseY;
        float roar, wake;                     // abertura do rugido; intervalo do rastro no chão
        float wFreq, wAmp, wOpen;             // asas: frequência, amplitude e abertura
        /// <summary>
        /// posed stays false until the first Pose ends, so that call snaps positions and rotations
        /// instead of smoothing from zero; the other three flags make each ground event fire once.
        /// </summary>
        bool posed, erupted, apexRoar, crashed;
        /// <summary>
        /// Smoothed head direction, also used to aim the mouth breath particles.
        /// </summary>
        Vector3 headFwd;

        /// <summary>
        /// Static entry point; the component configures itself and needs no other call, because
        /// Update runs the whole effect until it destroys the object.
        /// </summary>
        public static void Create(int mode, Vector3 pos, Vector3 dir, float size, float dur)
        {
            var fx = new GameObject(mode == 0 ? "DragaoEspectral" : "DragaoDaTerra")
                .AddComponent<SpectralDragonFx>();
            fx.mode = mode;
            fx.start = pos;
            // A near-zero direction falls back to world forward so every later cross product has a
            // defined axis.
            fx.dir = dir.sqrMagnitude > 1e-3f ? dir.normalized : Vector3.forward;
            // Horizontal axis across the travel direction; for a vertical dir the cross product
            // vanishes and world right is used instead.
            fx.side = Vector3.Cross(Vector3.up, fx.dir);               // lado da ondulação
            if (fx.side.sqrMagnitude < 1e-4f) fx.side = Vector3.right;
            fx.side.Normalize();
            // Clamps keep the fire path at least 4 units long and the effect at least 0.6 s, so
            // Head never divides by zero.
            fx.len = Mathf.Max(4, size);
            fx.T = Mathf.Max(0.6f, dur);
            // Ground height is sampled once at the start point; every path height, including the
            // underground check in mode 1, is relative to this one value.
            fx.baseY = DragonLook.GroundY(pos);
            fx.Build();
            // Posing at t = 0 places the body before the first rendered frame instead of leaving
            // all segments at the origin.
            fx.Pose(0);
        }

        // Perfil do dragão: pescoço que engrossa logo atrás da cabeça e corpo afunilando
        // firme até um rabo pontudo.
        static float Profile(float k)
        {
            // Neck rises from 0.6 to the peak 0.95 over the first 16 % of the length, then tapers;
            // e.g. the tail k = 1 gives 0.11, which Build scales by S to 0.242.
            if (k < 0.16f) return Mathf.Lerp(0.6f, 0.95f, MagicFx.EaseInOut(k / 0.16f));
            return Mathf.Lerp(0.95f, 0.11f, Mathf.Pow((k - 0.16f) / 0.84f, 0.85f));
        }

        /// <summary>
        /// Creates the segments head first, so index 0 is the head and index 29 the tail tip, then
        /// the spine lines and the eight ribbons.
        /// </summary>
        void Build()
        {
            Color body = DragonLook.A(DragonLook.Blue, 0.55f), deep = DragonLook.A(DragonLook.Deep, 0.6f),
                  core = DragonLook.A(DragonLook.Core, 0.70f), red = DragonLook.A(DragonLook.Red, 0.85f),
                  glowB = DragonLook.A(Color.Lerp(DragonLook.Blue, DragonLook.Core, 0.25f), 0.42f),
                  glowM = DragonLook.A(DragonLook.Blue, 0.32f);
            // All three arrays are indexed like segs.
            pos = new Vector3[Segs]; spine = new Vector3[Segs]; segSize = new float[Segs];
            for (int i = 0; i < Segs; i++)
            {
                Transform seg = new GameObject("Seg" + i).transform;
                seg.SetParent(transform, false);
                // The head has no profile; its fixed size 1.98 (0.9 * S) is used only as the
                // particle spread radius.
                if (i == 0) { BuildHead(seg, body, deep, core, red, glowM); segSize[0] = 1.98f; }
                else
                {
                    // Dividing by 29 puts the tail at k = 1, so the last segment gets the thinnest
                    // size.
                    float sz = Profile(i / 29f) * S;
                    segSize[i] = sz;
                    // The added 0.45 keeps even thin segments overlapping; e.g. the tail sz 0.242
                    // gives a depth of about 0.73.
                    float thick = sz * 1.15f + 0.45f;          // mais comprido que largo, segmentos colados
                    DragonLook.GCube(seg, Vector3.zero, new Vector3(sz, sz * 0.86f, thick), i % 2 == 0 ? body : deep);
                    // Ventre claro por baixo de cada segmento.
                    DragonLook.GCube(seg, new Vector3(0, -sz * 0.38f, 0.05f * thick),
                        new Vector3(sz * 0.72f, sz * 0.22f, thick * 0.8f), core);
                    // Placas laterais inclinadas nos segmentos pares.
                    if (i % 2 == 0)
                        foreach (float side in new[] { -1f, 1f })
                            DragonLook.GCube(seg, new Vector3(side * sz * 0.44f, sz * 0.12f, -0.1f * thick),
                                new Vector3(sz * 0.2f, sz * 0.62f, thick * 0.85f), glowB)
                                .localRotation = Quaternion.Euler(0, side * 8f, side * -24f);
                    // Crista dorsal nos segmentos ímpares, todas com a mesma inclinação.
                    if (i % 2 == 1 && i < Segs - 2)
                        DragonLook.GCube(seg, new Vector3(0, sz * 0.58f, -0.05f),
                            new Vector3(0.132f, sz * 0.6f, sz * 0.4f), red)
                            .localRotation = Quaternion.Euler(-28, 0, 0);
                    // Crina do pescoço: pivô com membrana e ponta vermelha, animada no Pose.
                    if (i >= 1 && i <= 7)
                    {
                        // The cubes hang from a pivot so one rotation in Pose swings the whole
                        // crest.
                        Transform fp = VoxelFactory.Pivot(seg, new Vector3(0, sz * 0.45f, 0.1f), "Crina");
                        DragonLook.GCube(fp, new Vector3(0, sz * 0.4f, -sz * 0.45f),
                            new Vector3(0.088f, sz * 0.8f, sz * 1.2f), glowM);
                        DragonLook.GCube(fp, new Vector3(0, sz * 0.8f, -sz * 0.55f),
                            new Vector3(0.11f, 0.11f, sz * 1.1f), red);
                        fins.Add(fp);
                    }
                    // Segments 3, 6, …, 27 get a body glow, nine in total.
                    if (i % 3 == 0)   // brilho a cada 3 segmentos do corpo
                        DragonLook.Glow(seg, Vector3.zero, DragonLook.A(DragonLook.Blue, 0.42f), sz * 3.4f, bills);
                    // Two segments times two sides give four legs; within each pair the -x leg is
                    // added first, which Pose uses to mirror the side tilt.
                    if (i == 5 || i == 17) BuildLegs(seg, sz, body, deep, red);
                    // The -x wing is built first, so wings[0] pairs with the ribbon on the same
                    // side in Pose.
                    if (i == WingSeg) for (int s = -1; s <= 1; s += 2)  // par de asas
                        { SpectralWing w = SpectralWing.Build(seg, new Vector3(s * sz * 0.4f, sz * 0.32f, 0.22f), Quaternion.identity, s, S * 5.4f, 1f, 4);
                          wings.Add(w); }
                    if (i == 29) BuildTailFan(seg, sz, glowM, red);
                }
                segs.Add(seg);
            }
            // Both lines hold Segs points and are refilled from the spine array on every Pose.
            spineGlow = DragonLook.Line(transform, "BrilhoDaEspinha", Segs,
                DragonLook.A(DragonLook.Blue, 0.32f), DragonLook.A(DragonLook.Red, 0.08f),
                DragonLook.Taper(0.5f, 0.12f, 0.05f));
            spineCore = DragonLook.Line(transform, "Espinha", Segs,
                DragonLook.A(DragonLook.Core, 0.75f), DragonLook.A(DragonLook.Blue, 0.15f),
                DragonLook.Taper(0.6f, 0.1f, 0.1f));
            // Fitas: bigodes no focinho, crina, rastro das asas e cauda.
            var ACurve = DragonLook.Taper(1f, 0.05f, 0f);
            // Whiskers at snout.
            for (int i = 0; i < 2; i++)
                ribbons.Add(new DragonRibbon(transform, "Bigode", 14,
                    1.21f, 0.484f,
                    DragonLook.A(DragonLook.Core, 0.85f), DragonLook.A(DragonLook.Blue, 0f), ACurve));
            // Mane ribbons behind the head.
            for (int i = 0; i < 2; i++)
                ribbons.Add(new DragonRibbon(transform, "FitaDaCrina", 16,
                    1.54f, 0.704f,
                    DragonLook.A(DragonLook.Red, 0.6f), DragonLook.A(DragonLook.Blue, 0f), ACurve));
            // Ribbons trailing from the wingtips.
            for (int i = 0; i < 2; i++)
                ribbons.Add(new DragonRibbon(transform, "RastroDaAsa", 14,
                    1.76f, 0.66f,
                    DragonLook.A(DragonLook.Core, 0.55f), DragonLook.A(DragonLook.Blue, 0f), ACurve));
            // Tail ribbons sweep after the tip fan.
            for (int i = 0; i < 2; i++)
                ribbons.Add(new DragonRibbon(transform, "FitaDaCauda", 10,
                    1.1f, 0.396f,
                    DragonLook.A(DragonLook.Blue, 0.6f), DragonLook.A(DragonLook.Red, 0f), ACurve));

            // The starting beat equals the mode's base beat, so the eased frequency in Pose begins
            // without a jump.
            wFreq = mode == 0 ? 4.6f : 6.5f; wAmp = 36f; wOpen = 1f;
        }

        /// <summary>
        /// Head geometry is written in units of S; mirrored parts loop over side = -1 and 1, and
        /// the two frill pivots per side join fins.
        /// </summary>
        void BuildHead(Transform seg, Color body, Color deep, Color core, Color red, Color memb)
        {
            // Cabeça alongada com mandíbula móvel. Coordenadas em unidades de S.
            Color magma = new Color(1f, 0.55f, 0.6f, 1f);
            DragonLook.GCube(seg, new Vector3(0, 0.05f, 0) * S, new Vector3(0.95f, 0.62f, 1f) * S, body);
            DragonLook.GCube(seg, new Vector3(0, -0.05f, -0.05f) * S, new Vector3(0.8f, 0.5f, 0.85f) * S, deep);
            foreach (float side in new[] { -1f, 1f })
            {
                // Pálpebra sobre o olho.
                DragonLook.GCube(seg, new Vector3(side * 0.3f, 0.3f, 0.35f) * S,
                    new Vector3(0.28f, 0.12f, 0.55f) * S, deep)
                    .localRotation = Quaternion.Euler(-6f, side * 12f, side * 8f);
                DragonLook.GCube(seg, new Vector3(side * 0.33f, 0.17f, 0.45f) * S,
                    new Vector3(0.13f, 0.09f, 0.2f) * S, magma);          // olho
                DragonLook.Glow(seg, new Vector3(side * 0.36f, 0.18f, 0.48f) * S,
                    DragonLook.A(DragonLook.Red, 0.8f), 1.32f, bills);
                DragonLook.GCube(seg, new Vector3(side * 0.15f, 0.13f, 1.36f) * S,
                    new Vector3(0.08f, 0.06f, 0.06f) * S, red);                     // narina
                for (int r = 0; r < 3; r++)                                          // dentes superiores
                    DragonLook.GCube(seg, new Vector3(side * 0.24f, -0.22f, 0.6f + r * 0.25f) * S,
                        new Vector3(0.05f, 0.13f - r * 0.02f, 0.05f) * S, core);
                // Chifre longo em dois segmentos, com ponta vermelha e brilho.
                Transform hpiv = VoxelFactory.Pivot(seg, new Vector3(side * 0.28f, 0.34f, -0.25f) * S, "Chifre");
                // The horn pivot is tilted back and out, and the tip pivot below is its child, so
                // the tip's extra 22° adds to the horn's tilt.
                hpiv.localRotation = Quaternion.Euler(-24f, side * 20f, 0f);
                DragonLook.GCube(hpiv, new Vector3(0, 0, -0.45f) * S,
                    new Vector3(0.17f, 0.17f, 0.9f) * S, core);
                Transform htip = VoxelFactory.Pivot(hpiv, new Vector3(0, 0, -0.88f) * S, "Ponta");
                htip.localRotation = Quaternion.Euler(-22f, 0, 0);
                DragonLook.GCube(htip, new Vector3(0, 0, -0.35f) * S,
                    new Vector3(0.1f, 0.1f, 0.72f) * S, red);
                DragonLook.Glow(htip, new Vector3(0, 0, -0.7f) * S,
                    DragonLook.A(DragonLook.Red, 0.5f), 1.54f, bills);
                DragonLook.GCube(seg, new Vector3(side * 0.46f, 0.1f, -0.38f) * S,   // chifre lateral
                    new Vector3(0.09f, 0.09f, 0.6f) * S, core)
                    .localRotation = Quaternion.Euler(-8f, side * 36f, 0);
                // Babados laterais, abrindo para trás; animados junto com as crinas.
                for (int org = 0; org < 2; org++)
                {
                    Transform hw = VoxelFactory.Pivot(seg, new Vector3(side * 0.48f, -0.05f - org * 0.12f, -0.2f) * S, "Babado");
                    // The lower frill (org = 1) angles further down and out than the upper one.
                    hw.localRotation = Quaternion.Euler(org * 18f, side * (30f + org * 14f), side * 18f);
                    DragonLook.GCube(hw, new Vector3(0, 0, -0.3f) * S,
                        new Vector3(0.03f, 0.42f - org * 0.1f, 0.6f) * S, memb);
                    DragonLook.GCube(hw, new Vector3(0, 0.2f - org * 0.05f, -0.32f) * S,
                        new Vector3(0.035f, 0.04f, 0.58f) * S, red);
                    fins.Add(hw);
                }
            }
            DragonLook.GCube(seg, new Vector3(0, -0.02f, 0.88f) * S,  // focinho
                new Vector3(0.62f, 0.38f, 0.95f) * S, body);
            DragonLook.GCube(seg, new Vector3(0, 0.19f, 0.86f) * S,   // dorso do focinho
                new Vector3(0.28f, 0.08f, 0.9f) * S, core);
            DragonLook.GCube(seg, new Vector3(0, 0.03f, 1.33f) * S,
                new Vector3(0.5f, 0.3f, 0.16f) * S, deep);
            for (int i = 0; i < 4; i++)   // crista sobre a cabeça, cores alternadas
                DragonLook.GCube(seg, new Vector3(0, 0.42f - i * 0.02f, 0.25f - i * 0.28f) * S,
                    new Vector3(0.05f, 0.3f - i * 0.05f, 0.22f) * S, i % 2 == 0 ? red : deep);
            // Mandíbula baixa, com dentes claros.
            jaw = VoxelFactory.Pivot(seg, new Vector3(0, -0.22f, 0.1f) * S, "Mandibula");
            DragonLook.GCube(jaw, new Vector3(0, -0.08f, 0.55f) * S,
                new Vector3(0.54f, 0.16f, 1f) * S, deep);
            DragonLook.GCube(jaw, new Vector3(0, 0.01f, 0.5f) * S,
                new Vector3(0.36f, 0.04f, 0.8f) * S, DragonLook.A(DragonLook.Red, 0.6f));
            DragonLook.GCube(jaw, new Vector3(0, -0.16f, 0.15f) * S,     // queixo
                new Vector3(0.07f, 0.2f, 0.3f) * S, red);
            foreach (float side in new[] { -1f, 1f })   // dentes inferiores
                for (int i = 0; i < 2; i++)
                    DragonLook.GCube(jaw, new Vector3(side * 0.2f, 0.07f, 0.7f + i * 0.28f) * S,
                        new Vector3(0.05f, 0.11f, 0.05f) * S, core);
            // Brilho da boca: respira sempre e cresce no rugido (ver Pose).
            mouthGlow = DragonLook.Glow(seg, new Vector3(0, -0.2f, 0.95f) * S,
                DragonLook.A(DragonLook.Core, 0.55f), 2.86f, bills);
            // Large halo centred on the head, separate from the eye, horn and mouth glows.
            DragonLook.Glow(seg, Vector3.zero, DragonLook.A(DragonLook.Blue, 0.7f), 7.48f, bills);
        }

        /// <summary>
        /// Each call adds two leg pivots to legs; their rotation is set only in Pose.
        /// </summary>
        void BuildLegs(Transform seg, float sz, Color body, Color deep, Color red)
        {
            foreach (float side in new[] { -1f, 1f })
            {
                Transform piv = VoxelFactory.Pivot(seg, new Vector3(side * sz * 0.48f, -sz * 0.25f, 0), "Pata");
                DragonLook.GCube(piv, new Vector3(0, -0.25f, 0) * S,
                    new Vector3(0.2f, 0.5f, 0.22f) * S, body);
                DragonLook.GCube(piv, new Vector3(0, -0.55f, 0.12f) * S,
                    new Vector3(0.15f, 0.15f, 0.42f) * S, deep);
                for (int z = -1; z <= 1; z++)   // três garras
                    DragonLook.GCube(piv, new Vector3(z * 0.07f, -0.6f, 0.38f) * S,
                        new Vector3(0.045f, 0.045f, 0.22f) * S, red)
                        .localRotation = Quaternion.Euler(30, z * 15, 0);
                legs.Add(piv);
            }
        }

        /// <summary>
        /// Three tilts (-26°, 0°, +26°) in two planes give six vanes; a 90° roll turns the second
        /// set from vertical to horizontal.
        /// </summary>
        void BuildTailFan(Transform seg, float sz, Color memb, Color red)
        {
            tailFan = VoxelFactory.Pivot(seg, new Vector3(0, 0, -sz * 0.4f), "Barbatana");
            for (int z = -1; z <= 1; z++)   // hastes estreitas do leque
                for (int lado = 0; lado < 2; lado++)   // plano vertical e horizontal
                {
                    Transform pp = VoxelFactory.Pivot(tailFan, Vector3.zero, "Leque");
                    pp.localRotation = Quaternion.Euler(0, 0, lado * 90f) * Quaternion.Euler(z * 26, 0, 0);
                    DragonLook.GCube(pp, new Vector3(0, 0, -0.7f) * S,
                        new Vector3(0.03f, 0.28f, 1.4f) * S, memb);
                    // Only the four tilted vanes get a red edge, offset to the outer side of the
                    // tilt.
                    if (z != 0) // borda vermelha fina só nas hastes externas
                        DragonLook.GCube(pp, new Vector3(0, z * 0.12f, -0.7f) * S,
                            new Vector3(0.035f, 0.05f, 1.4f) * S, red);
                }
            // Lâmina na ponta da cauda.
            DragonLook.GCube(tailFan, new Vector3(0, 0, -1.2f) * S,
                new Vector3(0.05f, 0.7f, 0.7f) * S, red)
                .localRotation = Quaternion.Euler(45, 0, 0);
            DragonLook.Glow(tailFan, new Vector3(0, 0, -1.2f) * S, DragonLook.A(DragonLook.Red, 0.45f), 3.52f, bills);
        }

        /// <summary>
        /// Glows gathered in bills are handed back to DragonLook when the object is destroyed.
        /// </summary>
        void OnDestroy() => DragonLook.FreeGlows(bills);

        /// <summary>
        /// Smooth ramp that is near 0 for large negative x and near x for large positive x; e.g.
        /// Soft(0) = 1.5, Soft(-10) ≈ 0.22, Soft(5) ≈ 5.42.
        /// </summary>
        static float Soft(float x) => 0.5f * (x + Mathf.Sqrt(x * x + 9f));
        /// <summary>
        /// Clamped indexing lets the Catmull-Rom step read neighbours past either end of Knots.
        /// </summary>
        static Vector3 Knot(int i) => Knots[Mathf.Clamp(i, 0, Knots.Length - 1)];

        // Trajetória pura: d unidades a partir do começo (d=0 → cabeça).
        Vector3 Path(float d)
        {
            // The fire path runs from the start point along dir; the head spends d from 0 to len
            // over the straight part and keeps flying past it.
            if (mode == 0)          // reta com ondulação lateral, subindo suave nas duas pontas
            {
                // Height rises at both ends; with len = 20, d = 10 gives 1.32 + 0.44 * 0.9 ≈ 1.72,
                // d = 0 gives ≈ 2.77, and d = -5 (behind the start) grows past 6.
                float over = 1.32f + (Soft(-d) + Soft(d - len)) * 0.9f;
                // The sideways sine has amplitude 1.2 and repeats every 2π / 0.25 ≈ 25 units.
                Vector3 p = new Vector3(start.x, baseY, start.z) + dir * d
                          + side * (Mathf.Sin(d * 0.25f) * 1.2f);
                p.y += over + Mathf.Sin(d * 0.4f) * 0.35f; // deslocamento no eixo Y
                return p;
            }
            // Every 0.5 of d is one knot interval, so d = -1 is u = 0 and d = 4.5 is the last
            // knot.
            float u = (d + 1f) * 2f;            // Catmull-Rom pelos Knots
            int i = Mathf.FloorToInt(u);
            float f = u - i;
            Vector3 p0 = Knot(i - 1), p1 = Knot(i), p2 = Knot(i + 1), p3 = Knot(i + 2);
            // Uniform Catmull-Rom between p1 and p2: f = 0 gives p1, f = 1 gives p2.
            Vector3 c = 0.5f * (2f * p1 + (-p0 + p2) * f
                     + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (f * f)
                     + (-p0 + 3f * p1 - 3f * p2 + p3) * (f * f * f));
            // Before the first knot the curve is replaced by a straight extension away from
            // Knots[1], continuing further below the ground.
            if (u < 0) c = Knots[0] + (Knots[0] - Knots[1]) * -u;
            // Knot axes are remapped: x becomes height, y goes along dir and z along side, all
            // from the ground point at the start.
            return new Vector3(start.x, baseY, start.z) + Vector3.up * c.x + dir * c.y + side * c.z;
        }

        // Posição da cabeça ao longo de Path no instante t.
        float Head()
        {
            // The fire head reaches len at 80 % of the duration and keeps going, reaching 1.25 *
            // len at t = T.
            if (mode == 0) return len * (t / (T * 0.8f));
            float p = t / T;
            // For 72 % of the time the head climbs from -0.25 (under ground) to 2 past the apex,
            // then dives one more unit in the rest; e.g. t = T gives head 3, the crash point, and
            // since mode 1 lasts until T + 0.5 the head keeps going past it.
            return p < 0.72f ? -0.25f + p / 0.72f * 2.25f : 2f + (p - 0.72f) / 0.28f;
        }

        /// <summary>
        /// Run once per frame with the frame time, and once with 0 from Create; the body pass must
        /// finish before the orientation pass because each segment faces the point of the one
        /// ahead.
        /// </summary>
        void Pose(float dt)
        {
            float head = Head();
            float wave = MagicFx.EaseOut(t / 0.35f);                    // entrada: cresce e assenta
            float envEnd = mode == 0 ? T : T + 0.5f;
            // Full size until 0.35 s before the end, then falls linearly to 0 at envEnd.
            float out01 = 1f - Mathf.Clamp01((t - (envEnd - 0.35f)) / 0.35f); // saída: encolhe no fim
            // The body starts at 30 % size while the entry ease runs; the 0.001 floor keeps scales
            // above zero.
            float waveEnv = Mathf.Max(0.001f, Mathf.Lerp(0.3f, 1f, wave) * out01);
            float gap = mode == 0 ? Gap : GapU;
            // Step ahead along Path used to take the tangent, matched to each mode's units of d.
            float lag = mode == 0 ? 0.5f : 0.02f;                        // passo para a tangente
            // With dt = 1/60 this gives k ≈ 0.39 of the way to the new point per frame.
            float k = posed ? 1f - Mathf.Exp(-dt * 30f) : 1f;    // suavização do corpo atrás da cabeça
            for (int i = 0; i < Segs; i++)
            {
                float fr = i / 29f;
                float d = head - i * gap;
                Vector3 base_ = Path(d);
                Vector3 tan = Path(d + lag) - base_;
                Vector3 s = Vector3.Cross(Vector3.up, tan);
                // If the tangent is within about 11.5° of vertical, up × tan is too short to trust
                // and the spawn side axis is used.
                if (s.sqrMagnitude < 0.04f * tan.sqrMagnitude) s = side;      // tangente quase vertical
                s.Normalize();
                Vector3 v = Vector3.Cross(tan, s).normalized;
                // Wave amplitude grows from 0.176 at the head to about 1.39 at the tail.
                float amp = S * (0.08f + 0.55f * Mathf.Pow(fr, 0.8f));
                // Onda que corre da cabeça para a cauda, crescendo em direção à cauda.
                base_ += s * (Mathf.Sin(t * 4.2f - i * 0.42f) * amp)
                       + v * (Mathf.Sin(t * 3.1f - i * 0.33f + 1f) * amp * 0.35f);
                // The blend weight is 1 at the head, so it follows the path exactly, and falls to
                // k from about segment 10 on, so the rear lags and smooths.
                pos[i] = posed ? Vector3.Lerp(pos[i], base_, Mathf.Lerp(1f, k, Mathf.Clamp01(fr * 3f)))
                               : base_;                       // cabeça fixa, corpo suavizado
            }
            for (int i = 0; i < Segs; i++)   // posiciona e orienta cabeça→cauda
            {
                Transform t_ = segs[i]; t_.position = pos[i];
                Vector3 fwd;
                if (i == 0)
                {
                    // The head looks at a point slightly ahead on the pure path rather than at its
                    // own wavy position; if that point coincides it faces away from segment 1.
                    Vector3 toNext = Path(head + (mode == 0 ? 2.5f : 0.08f)) - pos[0];
                    if (toNext.sqrMagnitude < 1e-4f) toNext = pos[0] - pos[1];
                    headFwd = posed ? Vector3.Slerp(headFwd, toNext.normalized, 1f - Mathf.Exp(-dt * 8f))
                                    : toNext.normalized;
                    fwd = headFwd;
                }
                else fwd = pos[i - 1] - pos[i];
                // A segment on top of the one ahead keeps last frame's rotation, scale and spine
                // point.
                if (fwd.sqrMagnitude < 1e-6f) continue;
                fwd.Normalize();
                // The first pose builds rotations from scratch, using -dir as up when the segment
                // points almost straight up or down.
                if (!posed) t_.rotation = Quaternion.LookRotation(fwd, Mathf.Abs(fwd.y) > 0.9f ? -dir : Vector3.up);
                else
                {   // Transporta o 'up' anterior pela curva; volta aos poucos ao mundo quando não vertical.
                    // Later frames rotate the previous frame by the smallest turn onto the new
                    // direction, so roll carries smoothly through loops instead of flipping at
                    // vertical.
                    Quaternion toTan = Quaternion.FromToRotation(t_.forward, fwd);
                    Quaternion target = toTan * t_.rotation;
                    // Away from vertical the roll eases back toward world up.
                    if (Mathf.Abs(fwd.y) < 0.85f) target = Quaternion.Slerp(target,
                        Quaternion.LookRotation(fwd, Vector3.up), 1f - Mathf.Exp(-dt * 3f));
                    t_.rotation = target;
                }
                // Rei da Terra: encolhe ao atravessar o chão.
                float humus = mode == 1 ? Mathf.Clamp01((pos[i].y - (baseY - 0.6f)) / 1.2f) : 1f;
                t_.localScale = Vector3.one * Mathf.Max(0.001f, waveEnv * humus);
                spine[i] = pos[i];
            }
            posed = true;

            spineCore.SetPositions(spine); spineGlow.SetPositions(spine);
            // The tiny constant keeps the line width above zero when waveEnv reaches its floor.
            spineCore.widthMultiplier = 0.704f * waveEnv + 0.0001f;
            spineGlow.widthMultiplier = (1.7f + Mathf.Sin(t * 6f) * 0.15f) * S * waveEnv + 0.0001f;

            // A roar set to 1 decays to 0 in about 0.71 s.
            roar = Mathf.MoveTowards(roar, 0, dt * 1.4f);
            if (jaw != null) jaw.localRotation =
                Quaternion.Euler(8f + Mathf.Sin(t * 2.6f) * 5f + MagicFx.EaseOut(roar) * 36f, 0, 0);
            if (mouthGlow != null)    // sempre respira; abre de vez no rugido
                mouthGlow.localScale = Vector3.one
                    * (0.65f + roar * 1.2f + Mathf.Sin(t * 13f) * 0.06f) * S;
            for (int i = 0; i < fins.Count; i++)
                if (fins[i] != null) fins[i].localRotation =
                    Quaternion.Euler(-20f + Mathf.Sin(t * 7f - i * 0.8f) * 16f, 0, 0);
            for (int i = 0; i < legs.Count; i++)
                if (legs[i] != null) legs[i].localRotation =
                    Quaternion.Euler(45f + Mathf.Sin(t * 5f + i * 1.6f) * 22f, 0, (i % 2 == 0 ? 1 : -1) * -18f);
            if (tailFan != null) tailFan.localRotation =
                Quaternion.Euler(Mathf.Sin(t * 8f) * 16f, Mathf.Sin(t * 5.3f) * 22f, 0);
            float dwFreq = mode == 0 ? 4.6f : 6.5f;      // batida das asas por fase
            float dwAmp = mode == 0 ? 30f + Mathf.Sin(t * 0.9f) * 8f : 38f;
            float dwOpen = 1f;
            // While rising to the apex the wings slow down; from head 2 on, after the apex, they
            // beat weakly at half opening for the dive.
            if (mode == 1 && head > 1.1f && head < 2f) {dwFreq = 2.4f; dwAmp = 10f;}   // subida ao ápice
            if (mode == 1 && head >= 2f) {dwFreq = 3f; dwAmp = 6f; dwOpen = 0.5f;}     // mergulho: asas recolhidas
            // Dragão de fogo: bate mais forte depois de passar o fim da reta.
            if (mode == 0 && head > len) {dwFreq = 6f; dwAmp = 40f;}
            // Only the frequency is eased; amplitude and opening switch at once, and opening also
            // scales with the entry ease so the wings unfold as the body grows.
            wFreq = Mathf.Lerp(wFreq, dwFreq, 1f - Mathf.Exp(-dt * 3f));   // frequência muda suave
            wAmp = dwAmp; wOpen = dwOpen * wave;
            foreach (var w in wings)
                if (w != null) w.Drive(dt, wOpen, wFreq, wAmp);
            Transform head_ = segs[0], tailTip = segs[29];
            Vector3 noch = head_.right;
            for (int j = 0; j < 2; j++)       // fitas presas à cabeça, asas e cauda
            {
                float lado = j==0? -1f : 1f;
                // Each pair uses j = 0 for the -x side; the mane pair is offset in time by j so
                // the two do not move in step.
                ribbons[j].Pull(head_.TransformPoint(new Vector3(lado * 0.3f, -0.05f, 1.15f) * S), noch * lado * S, t, waveEnv);       // bigodes
                ribbons[2 + j].Pull(head_.TransformPoint(new Vector3(lado * 0.2f, 0.4f, -0.5f) * S), head_.up * S, t + j, waveEnv);    // crina
                if (wings.Count > j && wings[j] != null)  // ponta da asa
                    ribbons[4 + j].Pull(wings[j].Tip(0), Vector3.zero, t, waveEnv * wings[j].Open);
                ribbons[6 + j].Pull(tailTip.TransformPoint(new Vector3(lado * 0.3f, 0f, -1.2f) * S), tailTip.right * lado * S * 0.5f, t, waveEnv);   // cauda
            }
        }

        /// <summary>
        /// Head is read before Pose at the same t, so it matches the value Pose uses this frame.
        /// </summary>
        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            float head = Head();
            Pose(dt);
            DragonLook.FaceCam(bills);

            using (NetSync.Local())
            {
                // The higher particle setting spawns three embers per frame instead of one and
                // always spawns dust and breath.
                bool hi = GfxPrefs.Particles >= 2;
                for (int n = hi ? 3 : 1; n > 0; n--)                            // brasas soltas pelo corpo
                {
                    // Embers come from the first 16 segments only and drift backward along the
                    // body.
                    int i = Random.Range(0, 16);
                    Transform tf = segs[i];
                    // Skips segments shrunk by the end fade or sunk under the ground.
                    if (tf.localScale.x < 0.05f) continue;
                    bool rui = Random.value < 0.25f;
                    Fx.Mote(tf.position + Random.insideUnitSphere * segSize[i] * 0.5f,
                        -tf.forward * Random.Range(4f, 8f) + Random.insideUnitSphere * 2f,
                        DragonLook.Core, rui ? DragonLook.Red : DragonLook.Blue,
                        Random.Range(0.18f, 0.34f), 0.45f, -1f);
                }
                if (hi || Random.value < 0.4f)                                   // poeira lenta na metade de trás
                {
                    // Dust comes only from segment 6 to the tail.
                    int i = Random.Range(6, Segs);
                    Transform tf = segs[i];
                    if (tf.localScale.x > 0.05f) Fx.Mote(
                        tf.position + Random.insideUnitSphere * segSize[i] * 0.6f,
                        Random.insideUnitSphere * 0.6f, DragonLook.Core,
                        Random.value < 0.3f ? DragonLook.Red : DragonLook.Blue,
                        Random.Range(0.14f, 0.28f), Random.Range(0.6f, 1f), -0.3f);
                }
                Transform hd = segs[0];
                if (hd.localScale.x > 0.05f && (hi || Random.value < 0.5f))     // bafo de fogo da boca
                    Fx.Mote(hd.TransformPoint(new Vector3(0f, -0.2f, 1.35f) * S), headFwd * Random.Range(4f, 9f)
                        + Random.insideUnitSphere * 1.5f, DragonLook.Core,
                        Random.value < 0.35f ? DragonLook.Red : DragonLook.Blue,
                        Random.Range(0.22f, 0.4f) * (1f + roar), 0.4f, -1f);
                // Wings shed more while the roar is still decaying.
                foreach (var w in wings) if (w != null) w.Shed(dt, 16f + roar * 30f, 1f);

                if (mode == 0)
                {
                    // The first frame fires the burst at the start point and opens the jaw fully.
                    if (!erupted)
                    {
                        erupted = true; roar = 1f;
                        Vector3 bo = new Vector3(start.x, baseY, start.z);
                        ShockRing.Spawn(bo, 0.6f, 8f, DragonLook.A(DragonLook.Blue, 0.8f), 0.6f);
                        ShockRing.Spawn(bo, 0.4f, 4.5f, DragonLook.A(DragonLook.Red, 0.6f), 0.45f);
                        Fx.GlowAt(bo + Vector3.up * 3f, DragonLook.Blue, 16f, 2.6f, 0.5f);
                    }
                    wake -= dt;      // rastro no chão sob a cabeça
                    // Wake rings appear only while the head is over the straight part, about every
                    // 0.09 s or 0.18 s, each placed on the sampled ground below the head.
                    if (wake <= 0 && head > 0 && head < len)
                    {
                        wake = hi ? 0.09f : 0.18f;
                        Vector3 bo = Path(head); bo.y = DragonLook.GroundY(bo);
                        ShockRing.Spawn(bo, 0.5f, 3.6f, DragonLook.A(DragonLook.Blue, 0.4f), 0.35f);
                        for (int i = 0; i < 3; i++)
                        {
                            // One mote goes to the -side and two to the +side, each pushed
                            // outward.
                            Vector3 side_ = side * (i == 0 ? -1f : 1f) * Random.Range(0.5f, 2.5f);
                            Fx.Mote(bo + side_ + Vector3.up * 0.2f, side_ * 2.5f + Vector3.up * Random.Range(1f, 3f),
                                DragonLook.Core, DragonLook.Blue, 0.2f, 0.45f, 2f);
                        }
                    }
                }
                else
                {
                    Vector3 bo = new Vector3(start.x, baseY, start.z);
                    if (!erupted)
                    {
                        erupted = true; roar = 1f;
                        ShockRing.Spawn(bo, 0.6f, 8f, DragonLook.A(DragonLook.Blue, 0.85f), 0.65f);
                        ShockRing.Spawn(bo, 0.5f, 5f, DragonLook.A(DragonLook.Red, 0.6f), 0.5f);
                        ShockRing.Spawn(bo, 0.3f, 3f, DragonLook.A(DragonLook.Core, 0.9f), 0.3f);
                        Fx.GlowAt(bo + Vector3.up * 2f, DragonLook.Blue, 18f, 3f, 0.6f);
                        for (int i = 0; i < 24; i++)
                            Fx.Mote(bo + Random.insideUnitSphere * 2f,
                                Vector3.up * Random.Range(8f, 18f) + Random.insideUnitSphere * 4f,
                                DragonLook.Core, i % 3 == 0 ? DragonLook.Red : DragonLook.Blue,
                                Random.Range(0.18f, 0.32f), 0.9f, 6f);
                    }
                    // Fires once, when head 1.95 is reached near the top of the arc.
                    if (!apexRoar && head >= 1.95f)     // rugido no ápice
                    {
                        apexRoar = true; roar = 1f;
                        Fx.GlowAt(segs[0].position, DragonLook.Blue, 22f, 2.5f, 0.5f);
                        for (int i = 0; i < 18; i++)
                        {
                            Vector3 d = Random.onUnitSphere;
                            Fx.Mote(segs[0].position + d * S, d * Random.Range(6f, 12f),
                                DragonLook.Core, i % 3 == 0 ? DragonLook.Red : DragonLook.Blue,
                                0.3f, 0.6f, -0.5f);
                        }
                    }
                    // head 3 is knot index 8, the start point again, so the impact rings spawn
                    // where the dragon comes back down.
                    if (!crashed && head >= 3f)   // impacto
                    {
                        crashed = true;
                        ShockRing.Spawn(bo, 1.5f, 18f, DragonLook.A(DragonLook.Blue, 0.85f), 0.9f);
                        ShockRing.Spawn(bo, 1f, 12f, DragonLook.A(DragonLook.Red, 0.7f), 0.7f);
                        ShockRing.Spawn(bo, 0.5f, 7f, DragonLook.A(Color.white, 0.9f), 0.35f);
                        Fx.GlowAt(bo + Vector3.up * 2f, DragonLook.Blue, 30f, 4f, 0.8f);
                        int n = hi ? 40 : 16;
                        for (int i = 0; i < n; i++)
                        {
                            // Normalised random circle direction gives a flat radial spray plus an
                            // upward push.
                            Vector2 h = Random.insideUnitCircle.normalized;
                            Vector3 dirv = new Vector3(h.x, 0f, h.y) * Random.Range(8f, 20f)
                                + Vector3.up * Random.Range(3f, 12f);
                            Fx.Mote(bo + Vector3.up * 0.5f + new Vector3(h.x, 0f, h.y), dirv,
                                DragonLook.Core, i % 3 == 0 ? DragonLook.Red : DragonLook.Blue,
                                Random.Range(0.2f, 0.4f), Random.Range(0.6f, 1.1f), 9f);
                        }
                    }
                }
            }

            // Must match the envEnd in Pose so the object is destroyed as the fade-out reaches
            // zero.
            float envEnd = mode == 0 ? T : T + 0.5f;
            if (t >= envEnd) // fim: o corpo se desfaz em partículas
            {
                using (NetSync.Local())
                {
                    // Every second segment (15 motes) bursts into a particle; in mode 1 parts
                    // still below the ground cutoff are skipped.
                    for (int i = 0; i < segs.Count; i += 2)
                        if (segs[i] != null && (mode == 0 || segs[i].position.y > baseY - 0.6f))
                            Fx.Mote(segs[i].position, Random.insideUnitSphere * 3f + Vector3.up, DragonLook.Core, DragonLook.Blue,
                                0.24f, 0.7f, -1f);
                    foreach (var w in wings) if (w != null && (mode == 0 || w.transform.position.y > baseY - 0.6f)) w.Burst(3);
                }
                Destroy(gameObject);
            }
        }
    }
}
