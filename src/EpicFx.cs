/*
 * Builds and animates the visual effects of a character's epic gear: wings on the back, a floating
 * crown on the head, rotating glyph rings around the body and an aura at the feet. Build reads
 * which item the look wears in each of the four slots and creates voxel cubes and sprites under
 * the CharacterModel's bones, keeping references in fields. LateUpdate then animates only the
 * parts that were built, from time, the character's measured movement, the camera and the parent
 * Fighter's state. Random particles go out through Fx.Mote with a per-frame chance scaled by dt.
 * Nothing animates until Build has set the model.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    // Efeitos de partículas + animação dos equipamentos Épicos de cada personagem.
    public class EpicFx : MonoBehaviour
    {
        /// <summary>
        /// Set only by Build; LateUpdate returns at once while it is null, so Build must run first.
        /// </summary>
        private CharacterModel m;
        /// <summary>
        /// Resolved lazily from the parents on each LateUpdate until one is found; while null, the
        /// wings count as not airborne.
        /// </summary>
        private Fighter f;
        /// <summary>
        /// When true, the wings are shown and held fully open without any Fighter.
        /// </summary>
        public bool preview; // usado para vitrine/menu (sempre ativo)
        /// <summary>
        /// Five colours picked by i % 5 for the glyphs of ring style 1, so five glyphs get five
        /// different colours.
        /// </summary>
        private static readonly Color[] ElemCol = { VoxelFactory.Hex("ff5a2a"), VoxelFactory.Hex("3aa8ff"), VoxelFactory.Hex("5aff6a"), VoxelFactory.Hex("e8f6ff"), VoxelFactory.Hex("ffe84a") };
        /// <summary>
        /// Indices into EpicGear.All for each slot, or -1 when nothing valid is worn; LateUpdate
        /// tests &gt;= 0 before touching the wings, and the crown sparks read the head index.
        /// </summary>
        private int back = -1, head = -1, body = -1, feet = -1;
        /// <summary>
        /// Holder pivots that LateUpdate rotates; the mirrored wing geometry sits one level below
        /// each holder, so the animation never touches the mirror scale.
        /// </summary>
        private readonly Transform[] wing = new Transform[2];
        private readonly SpriteRenderer[] wingGlow = new SpriteRenderer[2];
        /// <summary>
        /// flapT is seconds into a one-shot flap and is -1 when no flap is running.
        /// </summary>
        private float flapT = -1f, flapPhase;
        private float open; // 0 asas fechadas, 1 abertas
        /// <summary>
        /// wRoll and wVel are the angle in degrees and the angular velocity of a damped spring that
        /// adds extra roll to both wings; lastVy holds the previous frame's vertical speed.
        /// </summary>
        private float wRoll, wVel, lastVy;
        /// <summary>
        /// flyPhase is the beat angle in radians; flyClimb and flySpd are smoothed 0..1 measures of
        /// climb and horizontal speed.
        /// </summary>
        private float flyPhase, flyClimb, flySpd;
        private bool wasAir;
        /// <summary>
        /// Parallel lists: ringSpeed[k] is the spin in degrees per second of rings[k].
        /// </summary>
        private readonly List<Transform> rings = new List<Transform>();
        private readonly List<float> ringSpeed = new List<float>();
        /// <summary>
        /// Parallel lists; glyphCol keeps each glyph's base colour because LateUpdate overwrites
        /// the renderer's alpha every frame.
        /// </summary>
        private readonly List<SpriteRenderer> glyphs = new List<SpriteRenderer>();
        private readonly List<Color> glyphCol = new List<Color>();
        private Transform crown; private SpriteRenderer crownHalo;
        /// <summary>
        /// Fixed pool of flame sprites; it stays null unless the feet aura was built, and that null
        /// check gates the whole aura block in LateUpdate.
        /// </summary>
        private Wisp[] wisps;
        private SpriteRenderer floorGlow, coreGlow, floorGlow2;
        private SpriteRenderer[] auraOrbs;
        /// <summary>
        /// wispAcc carries the fractional part of the flame spawn count from one frame to the next.
        /// </summary>
        private float wispAcc, power = 1f;
        private Color auraA, auraB;
        /// <summary>
        /// World position on the previous frame, used to derive horizontal and vertical speed.
        /// </summary>
        private Vector3 lastPos;
        private float speed;

        /// <summary>
        /// One pooled flame: age and life in seconds, ang in radians around the character, rad as
        /// its starting radius, vy as its rise speed, on as whether it is in use. Because it is a
        /// struct, array elements must be copied, changed and written back.
        /// </summary>
        struct Wisp { public Transform t; public SpriteRenderer sr; public float age, life, ang, rad, vy, size; public bool on; }

        /// <summary>
        /// Creates a child GameObject with a SpriteRenderer at a local position and scale, with
        /// shadows off. SetParent with false keeps lp and sc as local values under the parent.
        /// </summary>
        private SpriteRenderer Spr(Transform parent, string n, Sprite s, Material mat, Vector3 lp, Vector3 sc, Color c)
        {
            var go = new GameObject(n); go.transform.SetParent(parent, false); go.transform.localPosition = lp; go.transform.localScale = sc;
            var sr = go.AddComponent<SpriteRenderer>(); sr.sprite = s; sr.sharedMaterial = mat; sr.color = c;
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; sr.receiveShadows = false;
            return sr;
        }

        // haste voxel (cubo girado) ligando dois pontos
        private static void Bone(Transform p, Vector2 a, Vector2 b, float th, Color c)
        {
            // The cube is centred on the midpoint and stretched along local X; the extra 0.6 ×
            // thickness makes the ends overlap at the joints.
            Vector2 mid = (a + b) * 0.5f; Vector2 d = b - a;
            // Example: a = (0,0), b = (0.3,0.4), th = 0.12 gives a length of 0.5 + 0.072 = 0.572.
            var go = VoxelFactory.Cube(p, new Vector3(mid.x, mid.y, 0f), new Vector3(d.magnitude + th * 0.6f, th, th), c, false, false, false, "v");
            // Turning about Z by atan2 lays the X axis along a→b; for the example above that is
            // about 53.13°.
            go.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// Call once per model. It records the model, resolves the four worn items and builds one
        /// effect per valid slot.
        /// </summary>
        public void Build(CharacterModel model, CharacterLook look)
        {
            m = model;
            back = EpicGear.Worn(look, EpicSlot.Back); head = EpicGear.Worn(look, EpicSlot.Head);
            body = EpicGear.Worn(look, EpicSlot.Body); feet = EpicGear.Worn(look, EpicSlot.Feet);
            // An index is kept only when the item's own slot matches the slot asked for; otherwise
            // it is reset to -1, so later code sees either -1 or a matching item.
            if (back >= 0 && EpicGear.All[back].slot == EpicSlot.Back) BuildWings(EpicGear.All[back].style); else back = -1;
            if (head >= 0 && EpicGear.All[head].slot == EpicSlot.Head) BuildCrown(EpicGear.All[head].style); else head = -1;
            if (body >= 0 && EpicGear.All[body].slot == EpicSlot.Body) BuildRings(EpicGear.All[body].style); else body = -1;
            if (feet >= 0 && EpicGear.All[feet].slot == EpicSlot.Feet) BuildAura(EpicGear.All[feet].style); else feet = -1;
            // Seeding lastPos stops the first LateUpdate from measuring the whole distance from
            // the origin as speed.
            lastPos = transform.position;
        }

        /// <summary>
        /// Builds two mirrored wings on the torso. Style 0 picks one colour set and every other
        /// style the second.
        /// </summary>
        private void BuildWings(int style)
        {
            Color boneC = style == 0 ? VoxelFactory.Hex("1c1030") : VoxelFactory.Hex("4a0d0d");
            Color skinC = style == 0 ? VoxelFactory.Hex("e6d4ff") : VoxelFactory.Hex("ffe2a6");
            Color jointC = style == 0 ? VoxelFactory.Hex("b46bff") : VoxelFactory.Hex("ff8a2a");
            for (int side = 0; side < 2; side++)
            {
                // s is +1 for the right wing and -1 for the left; it mirrors the offset here and
                // the scale below.
                float s = side == 0 ? 1f : -1f;
                // Each wing's holder sits behind the torso at ±0.12 on X, and all wing parts hang
                // under it.
                var holder = VoxelFactory.Pivot(m.torso, new Vector3(s * 0.12f, 0.44f, -0.2f), side == 0 ? "AsaD" : "AsaE");
                var mirror = VoxelFactory.Pivot(holder, Vector3.zero, "Espelho");
                // Negative X scale on the left wing mirrors the same local shape, so both wings
                // use the same sprite and the same EpicGear points.
                mirror.localScale = new Vector3(s * 1.12f, 1.12f, 1.12f); // maiores que o corpo
                // membrana (borda rugosa do sprite) + veias de energia por dentro
                Spr(mirror, "Membrana", EpicGear.WingSprite(style, false), EpicGear.AlphaMat, Vector3.zero, Vector3.one, Color.white);
                // The veins sit 0.01 in front of the membrane so the two sprites don't fight for
                // depth; LateUpdate pulses their alpha through wingGlow.
                wingGlow[side] = Spr(mirror, "Veias", EpicGear.WingSprite(style, true), EpicGear.AddMat, new Vector3(0, 0, -0.01f), Vector3.one, new Color(1f, 1f, 1f, 0.8f));
                // primária (ombro -> cotovelo -> pulso)
                Bone(mirror, Vector2.zero, EpicGear.Elbow, 0.12f, boneC);
                Bone(mirror, EpicGear.Elbow, EpicGear.Wrist, 0.10f, boneC);
                foreach (var tip in EpicGear.Tips) Bone(mirror, EpicGear.Wrist, tip, 0.055f, boneC);
                // carpo projetado + seção de leques
                VoxelFactory.Cube(mirror, new Vector3(EpicGear.Wrist.x + 0.05f, EpicGear.Wrist.y + 0.14f, 0), new Vector3(0.07f, 0.22f, 0.07f), skinC, false, false, false, "v");
                // A block at the wrist hides where the finger bones meet.
                VoxelFactory.Cube(mirror, new Vector3(EpicGear.Wrist.x, EpicGear.Wrist.y, 0), new Vector3(0.15f, 0.15f, 0.13f), boneC, false, false, false, "v");
                foreach (var tip in EpicGear.Tips)
                    VoxelFactory.Cube(mirror, new Vector3(tip.x, tip.y, 0), new Vector3(0.09f, 0.09f, 0.09f), skinC, true, false, true, "v");
                VoxelFactory.Cube(mirror, new Vector3(EpicGear.Elbow.x, EpicGear.Elbow.y, 0), new Vector3(0.10f, 0.10f, 0.10f), jointC, true, false, true, "v");
                // Only the holder is stored; the particle code reaches the mirror as its first
                // child to place sparks at the tips.
                wing[side] = holder;
            }
        }

        private void BuildCrown(int style)
        {
            // With no head bone, the crown stays null and its whole animation block is skipped.
            if (m.head == null) return;
            crown = VoxelFactory.Pivot(m.head, new Vector3(0f, 0.82f, 0f), "CoroaFlutuante");
            Color metal = style == 2 ? VoxelFactory.Hex("3a1868") : (style == 0 ? VoxelFactory.Hex("e8b84a") : VoxelFactory.Hex("bfe6ff"));
            Color jewel = style == 2 ? VoxelFactory.Hex("b46bff") : (style == 0 ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("ffffff"));
            // aro + pérolas
            for (int i = 0; i < 16; i++)
            {
                // Sixteen pieces evenly spaced on a circle of radius 0.29; even indices use the
                // metal colour and odd ones the jewel colour.
                float a = i / 16f * Mathf.PI * 2f;
                // The Y rotation of 90° − angle turns each piece to lie along the circle's
                // tangent.
                VoxelFactory.Cube(crown, new Vector3(Mathf.Cos(a) * 0.29f, 0f, Mathf.Sin(a) * 0.29f), new Vector3(0.11f, 0.07f, 0.06f), i % 2 == 0 ? metal : jewel, style != 0, false, false, "v").transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90, 0);
            }
            // pontas
            int spikes = 8;
            // Eight points spaced 45° apart; even ones are tall and odd ones short.
            for (int i = 0; i < spikes; i++)
            {
                float a = i / (float)spikes * Mathf.PI * 2f;
                Vector3 p = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                bool tall = i % 2 == 0;
                if (style == 0)
                { // flores
                    float h = tall ? 0.24f : 0.14f;
                    VoxelFactory.Cube(crown, p * 0.29f + Vector3.up * (h / 2 + 0.03f), new Vector3(0.06f, h, 0.06f), metal, false, false, false, "v");
                    // On tall stems, i % 4 chooses between two petal colours, so the four tall
                    // flowers alternate.
                    Color pet = tall ? (i % 4 == 0 ? VoxelFactory.Hex("ff3a5a") : VoxelFactory.Hex("3ad8ff")) : VoxelFactory.Hex("fff1a8");
                    VoxelFactory.Cube(crown, p * 0.29f + Vector3.up * (h + 0.07f), new Vector3(0.08f, 0.08f, 0.08f), pet, true, false, true, "v");
                }
                else if (style == 2)
                { // cristais roxos tortos
                    float h = tall ? 0.42f : 0.22f;
                    var go = VoxelFactory.Cube(crown, p * 0.31f + Vector3.up * (h / 2 + 0.02f), new Vector3(0.08f, h, 0.08f), tall ? VoxelFactory.Hex("7a2ad8") : VoxelFactory.Hex("c27aff"), true, false, true, "v");
                    // The crystal is tilted 20° outward about the horizontal axis perpendicular to
                    // its direction, then given a 45° diamond twist.
                    go.transform.localRotation = Quaternion.AngleAxis(20f, Vector3.Cross(Vector3.up, p)) * Quaternion.Euler(0, 45, 0);
                    // A child cube at local Y 0.5 lands on top of the stretched crystal, because
                    // local units scale with its height.
                    if (tall) VoxelFactory.Cube(go.transform, new Vector3(0, 0.5f, 0), new Vector3(0.6f, 0.25f, 0.6f), VoxelFactory.Hex("f0c8ff"), true, false, true, "v"); // brilho do cristal alto
                }
                else
                { // espinhos de gelo translúcidos
                    float h = tall ? 0.36f : 0.2f;
                    var go = VoxelFactory.Cube(crown, p * 0.3f + Vector3.up * (h / 2 + 0.02f), new Vector3(0.07f, h, 0.07f), tall ? VoxelFactory.Hex("8ae6ff") : VoxelFactory.Hex("d6f6ff"), true, false, true, "v");
                    go.transform.localRotation = Quaternion.AngleAxis(14f, Vector3.Cross(Vector3.up, p)) * Quaternion.Euler(0, 45, 0);
                }
            }
            // Style 2 also gets a cube set at 45° on two axes at the crown's centre.
            if (style == 2)
            { // pérola central roxa
                var g = VoxelFactory.Cube(crown, new Vector3(0, 0.34f, 0), new Vector3(0.11f, 0.11f, 0.11f), VoxelFactory.Hex("e0a8ff"), true, false, true, "v");
                g.transform.localRotation = Quaternion.Euler(45f, 0, 45f);
            }
            // halo/brilho na cabeça
            crownHalo = Spr(crown, "Halo", EpicGear.Soft(), EpicGear.AddMat, new Vector3(0, 0.12f, 0), Vector3.one * 1.1f, style == 2 ? new Color(0.7f, 0.4f, 1f, 0.4f) : (style == 0 ? new Color(1f, 0.82f, 0.35f, 0.35f) : new Color(0.55f, 0.9f, 1f, 0.35f)));
        }

        private void BuildRings(int style)
        {
            // Styles 0 and 1 get one ring; styles 2 and above get a second, smaller, higher ring.
            int n = style >= 2 ? 2 : 1; // estilos 2 e 3 usam dois anéis
            for (int k = 0; k < n; k++)
            {
                // Ring 0 has radius 0.95 at height 1.0; ring 1 has radius 0.72 at height 1.38.
                float r = k == 0 ? 0.95f : 0.72f; float height = k == 0 ? 1.0f : 1.38f;
                var ringHolder = VoxelFactory.Pivot(m.root, new Vector3(0f, height, 0f), "Anel" + k);
                // Each ring is tilted differently, so the two never lie in the same plane.
                ringHolder.localRotation = Quaternion.Euler(k == 0 ? 10f : -16f, 0, k == 0 ? -6f : 8f);
                var spin = VoxelFactory.Pivot(ringHolder, Vector3.zero, "Giro");
                // glifos giram no aro
                Color ringCol = style == 3 ? (k == 0 ? new Color(0.72f, 0.4f, 1f, 0.55f) : new Color(0.42f, 0.45f, 1f, 0.5f)) : style == 1 ? new Color(1f, 1f, 1f, 0.35f) : style == 0 ? new Color(0.35f, 0.9f, 1f, 0.55f) : (k == 0 ? new Color(1f, 0.8f, 0.35f, 0.5f) : new Color(0.75f, 0.45f, 1f, 0.5f));
                // The line sprite is rotated 90° on X to lie flat in the holder's plane. It sits
                // on the holder, not on the spinning pivot, so only the glyphs circle.
                Spr(ringHolder, "Linha", EpicGear.Ring(), EpicGear.AddMat, Vector3.zero, Vector3.one * r, ringCol).transform.localRotation = Quaternion.Euler(90f, 0, 0);
                // Glyph count per ring: style 0 has 10, style 1 has 5, style 3 has 9 and 7, other
                // styles have 8 and 6.
                int count = style == 0 ? 10 : (style == 1 ? 5 : (style == 3 ? (k == 0 ? 9 : 7) : (k == 0 ? 8 : 6)));
                for (int i = 0; i < count; i++)
                {
                    float a = i / (float)count * Mathf.PI * 2f;
                    // cada ponto carrega um glifo
                    int g = style == 0 ? (i % 8) : (style == 1 ? (8 + i % 5) : (style == 3 ? (k == 0 ? (i * 3) % 8 : 13) : (13 + (i + k * 3) % 6)));
                    Color gc = style == 3 ? (k == 0 ? new Color(0.8f, 0.5f, 1f, 1f) : new Color(0.55f, 0.6f, 1f, 1f)) : (style == 1 ? ElemCol[i % 5] : (style == 0 ? new Color(0.45f, 0.95f, 1f, 1f) : (k == 0 ? new Color(1f, 0.85f, 0.4f, 1f) : new Color(0.8f, 0.55f, 1f, 1f))));
                    float size = style == 1 ? 0.36f : 0.26f; // runas elementais maiores
                    // Glyphs are spread evenly on a circle of radius r under the spin pivot, so
                    // rotating that pivot carries them around.
                    var sr = Spr(spin, "Simbolo", EpicGear.Glyph(g), EpicGear.AddMat, new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r), Vector3.one * size, gc);
                    glyphs.Add(sr); glyphCol.Add(gc);
                    // Style 1 adds a soft glow child 2.2× the glyph's size, in its colour at alpha
                    // 0.35.
                    if (style == 1) Spr(sr.transform, "Brilho", EpicGear.Soft(), EpicGear.AddMat, Vector3.zero, Vector3.one * 2.2f, new Color(gc.r, gc.g, gc.b, 0.35f));
                }
                rings.Add(spin);
                // Speed in degrees per second: the second ring runs backwards in styles 2 and 3;
                // everything else turns at 55.
                ringSpeed.Add(style == 2 && k == 1 ? -70f : (style == 3 && k == 1 ? -55f : 55f));
            }
        }

        // auras: azul (estilo 0) / amarelo-laranja (estilo 1) / violeta-azul (estilo 3) / lilás-rosa (demais)
        private void BuildAura(int style)
        {
            // auraA and auraB are two colours chosen by style; the flames fade from A to B over
            // their life.
            auraA = style == 3 ? new Color(0.72f, 0.42f, 1f) : (style == 1 ? new Color(1f, 0.9f, 0.45f) : (style == 0 ? new Color(0.55f, 0.85f, 1f) : new Color(0.8f, 0.4f, 1f)));
            auraB = style == 3 ? new Color(0.3f, 0.22f, 0.95f) : (style == 1 ? new Color(1f, 0.6f, 0.1f) : (style == 0 ? new Color(0.2f, 0.45f, 1f) : new Color(1f, 0.25f, 0.65f)));
            // Two flat rings on the ground, 0.04 and 0.05 above the root, which LateUpdate pulses
            // in opposite phase.
            floorGlow = Spr(m.root, "AuraChao", EpicGear.Ring(), EpicGear.AddMat, new Vector3(0, 0.04f, 0), Vector3.one * 2.1f, new Color(auraA.r, auraA.g, auraA.b, 0.55f));
            floorGlow.transform.localRotation = Quaternion.Euler(90, 0, 0);
            floorGlow2 = Spr(m.root, "AuraChao2", EpicGear.Ring(), EpicGear.AddMat, new Vector3(0, 0.05f, 0), Vector3.one * 1.45f, new Color(auraB.r, auraB.g, auraB.b, 0.45f));
            floorGlow2.transform.localRotation = Quaternion.Euler(90, 0, 0);
            // A large faint glow around the body, taller than wide, turned to face the camera
            // every frame.
            coreGlow = Spr(m.root, "AuraCorpo", EpicGear.Soft(), EpicGear.AddMat, new Vector3(0, 1.05f, 0), new Vector3(2.7f, 3.6f, 1f), new Color(auraB.r, auraB.g, auraB.b, 0.16f));
            // chamas voxel blocky que sobem do chão ao redor (pool reciclado)
            wisps = new Wisp[56];
            for (int i = 0; i < wisps.Length; i++)
            {
                // Every flame starts hidden and transparent; the spawn loop in LateUpdate enables
                // it.
                var sr = Spr(m.root, "Chama", EpicGear.Wisp(), EpicGear.AddMat, Vector3.zero, Vector3.one, new Color(0, 0, 0, 0));
                sr.enabled = false;
                wisps[i] = new Wisp { t = sr.transform, sr = sr };
            }
            // orbes coloridos orbitando
            auraOrbs = new SpriteRenderer[3];
            // Three orbs; LateUpdate sets their world positions, so the zero local position here
            // is never used.
            for (int i = 0; i < 3; i++)
                auraOrbs[i] = Spr(m.root, "Orbe", EpicGear.Soft(), EpicGear.AddMat, Vector3.zero, Vector3.one * 0.38f, new Color(auraA.r, auraA.g, auraA.b, 0.9f));
        }

        /// <summary>
        /// Runs after movement so the effects follow the final pose of the frame.
        /// </summary>
        private void LateUpdate()
        {
            // Stays idle until Build has run, or once the model's root is gone.
            if (m == null || m.root == null) return;
            if (f == null) f = GetComponentInParent<Fighter>();

            // Clamping dt to 0.05 keeps a long frame from making large jumps in the smoothing,
            // spring and spawn counts.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            float t = Time.time;
            // velocidade do personagem
            Vector3 pos = transform.position;
            // Horizontal speed in units per second, measured from this object's own movement on
            // the XZ plane.
            float hs = dt > 0 ? new Vector2(pos.x - lastPos.x, pos.z - lastPos.z).magnitude / dt : 0f;
            float vy = dt > 0 ? (pos.y - lastPos.y) / dt : 0f;
            lastPos = pos;
            // Exponential smoothing that doesn't depend on frame rate, capped at 12. At 60 fps,
            // each frame moves about 9.5% of the way to the new value.
            speed = Mathf.Lerp(speed, Mathf.Min(hs, 12f), 1f - Mathf.Exp(-dt * 6f));
            // asas só abrem voando/suspenso
            bool air = f != null && !f.Grounded && !f.sitting;
            float target = 1f;
            power = Mathf.Lerp(power, target, 1f - Mathf.Exp(-dt * 4f));
            Camera cam = Camera.main;
            // Wings show only in preview or while the Fighter reports WingFly; SetActive is called
            // only when that state changes.
            bool wingsUp = preview || (f != null && f.WingFly);
            if (back >= 0 && wing[0] != null && wing[0].gameObject.activeSelf != wingsUp)
                for (int k = 0; k < 2; k++) if (wing[k] != null) wing[k].gameObject.SetActive(wingsUp);

            if (back >= 0 && wingsUp)
            {
                // open eases toward 1 while airborne or flying and toward 0 otherwise, at rate 3
                // per second.
                open = Mathf.Lerp(open, (preview || air || (f != null && f.flying)) ? 1f : 0f, 1f - Mathf.Exp(-dt * 3f));
                bool flying = preview || (f != null && f.WingFly);
                if (air && !wasAir && vy > 1f && !flying) flapT = 0f; // bate a asa ao saltar
                if (flying) flapT = -1f;
                wasAir = air;
                float targetRoll = 0f;
                if (!flying)
                {
                    targetRoll = Mathf.Sin(t * 1.2f) * 1.5f;
                    flapPhase += dt * (0.8f + Mathf.Clamp01(speed / 6f) * 1.6f);
                    targetRoll += Mathf.Sin(flapPhase * Mathf.PI * 2f) * Mathf.Clamp01(speed / 6f) * 2.5f;
                }
                if (flying)
                {
                    // Climb is vertical speed over 6 and speed is horizontal speed over 10, each
                    // clamped to 0..1 and smoothed.
                    flyClimb = Mathf.Lerp(flyClimb, Mathf.Clamp01(vy / 6f), 1f - Mathf.Exp(-dt * 2.5f));
                    flySpd = Mathf.Lerp(flySpd, Mathf.Clamp01(speed / 10f), 1f - Mathf.Exp(-dt * 2.5f));
                    // Example: at rest the beat is 0.75 Hz with a 26° swing; at full speed and
                    // climb it is 0.95 + 0.35 = 1.3 Hz with 18 + 10 = 28°, shifted down by 4°.
                    float hz = Mathf.Lerp(0.75f, 0.95f, flySpd) + flyClimb * 0.35f; // freq aumenta com velocidade/subida
                    flyPhase += dt * hz * Mathf.PI * 2f;
                    targetRoll += Mathf.Sin(flyPhase) * (Mathf.Lerp(26f, 18f, flySpd) + flyClimb * 10f) - flyClimb * 4f;
                }
                if (flapT >= 0f)
                {
                    flapT += dt;
                    float flap;
                    if (flapT < 0.16f) flap = Mathf.SmoothStep(0, 42, flapT / 0.16f);
                    else if (flapT < 0.36f) flap = Mathf.SmoothStep(42, -28, (flapT - 0.16f) / 0.2f);
                    else if (flapT < 0.7f) flap = Mathf.SmoothStep(-28, 0, (flapT - 0.36f) / 0.34f);
                    else { flap = 0; flapT = -1; }
                    targetRoll += flap;
                }
                // tranco dinâmico: acompanha a aceleração vertical (boost novo / queda)
                float accel = Mathf.Clamp(vy - lastVy, -15f, 15f); lastVy = vy;
                // Spring toward targetRoll with stiffness 90 and damping 10, then clamped to ±600
                // degrees per second.
                wVel += ((targetRoll - wRoll) * 90f - wVel * 10f) * dt - (flying ? 0f : accel * 7f);
                wVel = Mathf.Clamp(wVel, -600f, 600f);
                // While flying, the spring is bypassed: the roll eases straight to the target,
                // clamped to −45..55, and the stored velocity is zeroed.
                if (flying) { wRoll = Mathf.Lerp(wRoll, Mathf.Clamp(targetRoll, -45f, 55f), 1f - Mathf.Exp(-dt * 6f)); wVel = 0f; }
                else wRoll = Mathf.Clamp(wRoll + wVel * dt, -45f, 55f);
                for (int side = 0; side < 2; side++)
                {
                    if (wing[side] == null) continue;
                    float s = side == 0 ? 1f : -1f;
                    // Opening narrows the sweep from 38° to 14°, raises the base roll from 8° to
                    // 18° and brings the pitch from −8° to 0°. s mirrors yaw and roll for the left
                    // wing.
                    float sweep = Mathf.Lerp(38f, 14f, open);
                    float roll = Mathf.Lerp(8f, 18f, open) + wRoll;
                    wing[side].localRotation = Quaternion.Euler(Mathf.Lerp(-8f, 0f, open), sweep * s, roll * s);
                    // Vein alpha is 0.45 ± 0.175 from the sine, and the side index offsets the
                    // phase between the two wings.
                    if (wingGlow[side] != null)
                        wingGlow[side].color = new Color(1f, 1f, 1f, 0.45f + 0.35f * Mathf.Sin(t * 2.2f + side) * 0.5f + 0.35f * Mathf.Clamp01(power - 1f));
                }
                // partículas nas pontas das asas, mais na batida
                if (Random.value < dt * (flapT >= 0f ? 30f : 4f) * power && wing[0] != null)
                {
                    // The side and the tip are chosen at random; the chance above gives about 4
                    // sparks per second, or 30 during a flap.
                    int a = Random.Range(0, 2); var tip = EpicGear.Tips[Random.Range(0, EpicGear.Tips.Length)];
                    // The tip is converted from the mirror pivot's local space, so the ±1.12
                    // mirror scale and the wing's current rotation are included.
                    var v = wing[a].GetChild(0).TransformPoint(new Vector3(tip.x, tip.y, 0));
                    // Style 0 wings shed sparks that drift down; other styles send them upward.
                    if (EpicGear.All[back].style == 0) Fx.Mote(v, new Vector3(Random.Range(-0.3f, 0.3f), -0.4f, Random.Range(-0.3f, 0.3f)), new Color(0.9f, 0.8f, 1f), new Color(0.6f, 0.3f, 1f), 0.07f, 1.1f);
                    else Fx.Mote(v, new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.6f, 1.4f), Random.Range(-0.3f, 0.3f)), new Color(1f, 0.85f, 0.4f), new Color(1f, 0.25f, 0.05f), 0.08f, 0.8f);
                }
            }

            if (crown != null)
            {
                // The crown bobs 0.04 around its base height of 0.82 and wobbles up to 4° on X and
                // Z.
                crown.localPosition = new Vector3(0f, 0.82f + Mathf.Sin(t * 2f) * 0.04f, 0f);
                // It spins on Y at 25° per second while power is 1.
                crown.localRotation = Quaternion.Euler(Mathf.Sin(t * 1.3f) * 4f, t * (25f + (power - 1f) * 40f), Mathf.Cos(t * 1.1f) * 4f);
                if (crownHalo != null)
                {
                    var c = crownHalo.color; c.a = 0.22f + 0.12f * Mathf.Sin(t * 3f) + 0.2f * Mathf.Clamp01(power - 1f); crownHalo.color = c;
                    // The halo copies the camera's rotation so it always faces the view.
                    if (cam != null) crownHalo.transform.rotation = cam.transform.rotation;
                }
                // About 5 sparks per second fall from a circle of radius 0.32 around the crown.
                if (Random.value < dt * 5f * power)
                { // faíscas caindo ao redor da coroa
                    // The spark colours come from the worn head item's style: 1 and 2 have their
                    // own colours, and the others share a third set.
                    int st = EpicGear.All[head].style; bool gold = st == 1; bool purple = st == 2;
                    float a = Random.value * Mathf.PI * 2f;
                    var v = crown.position + new Vector3(Mathf.Cos(a) * 0.32f, 0.1f, Mathf.Sin(a) * 0.32f);
                    if (purple) Fx.Mote(v, new Vector3(0f, -0.4f, 0f), new Color(0.88f, 0.66f, 1f), new Color(0.42f, 0.15f, 0.9f), 0.055f, 1.1f);
                    else Fx.Mote(v, new Vector3(0f, gold ? -0.5f : -0.3f, 0f), gold ? Color.white : new Color(1f, 0.95f, 0.6f), gold ? new Color(0.6f, 0.85f, 1f) : new Color(1f, 0.7f, 0.2f), gold ? 0.06f : 0.05f, 1f);
                }
            }

            if (rings.Count > 0)
            {
                // Angle is t × speed × (0.7 + 0.5 × power); with power at 1 a 55°/s ring turns 66°
                // per second. The % 360 keeps the Euler value bounded as time grows.
                for (int k = 0; k < rings.Count; k++)
                    rings[k].localRotation = Quaternion.Euler(0, (t * ringSpeed[k] * (0.7f + power * 0.5f)) % 360f, 0);
                for (int i = 0; i < glyphs.Count; i++)
                {
                    var g = glyphs[i];
                    if (cam != null) g.transform.rotation = cam.transform.rotation;
                    var c = glyphCol[i];
                    // Each glyph's alpha swings between 0.5 and 1.0, offset by 0.9 rad per index
                    // so they don't pulse together.
                    c.a = 0.75f + 0.25f * Mathf.Sin(t * 3f + i * 0.9f);
                    g.color = c;
                }
                // About 8 times per second a random glyph sheds a mote in its own colour that
                // fades to transparent.
                if (Random.value < dt * 8f * power && glyphs.Count > 0)
                { // pontos brilham e vão se apagando
                    int i = Random.Range(0, glyphs.Count);
                    var c = glyphCol[i];
                    Fx.Mote(glyphs[i].transform.position, Random.insideUnitSphere * 0.25f, c, new Color(c.r, c.g, c.b, 0f), 0.05f, 0.6f);
                }
            }

            // chama/fumaça ao redor subindo do chão (cor elemental)
            if (wisps != null)
            {
                // About 34 spawns per second. With lives of 0.6–0.95 s, about 26 flames are alive
                // at once, under the pool of 56.
                wispAcc += dt * 34f;
                // Each whole unit in the accumulator turns on the first free flame; when the pool
                // is full the spawn is dropped.
                while (wispAcc >= 1f)
                {
                    wispAcc -= 1f;
                    for (int i = 0; i < wisps.Length; i++)
                    {
                        if (!wisps[i].on)
                        {
                            wisps[i].on = true; wisps[i].age = 0f; wisps[i].life = Random.Range(0.6f, 0.95f);
                            wisps[i].ang = Random.value * Mathf.PI * 2f;
                            wisps[i].rad = Random.Range(0.62f, 0.95f); // perto do corpo
                            wisps[i].vy = Random.Range(2.3f, 3.5f);
                            wisps[i].size = Random.Range(0.6f, 1f);
                            wisps[i].sr.enabled = true;
                            // Only one flame is started per unit of wispAcc.
                            break;
                        }
                    }
                }
                Quaternion bill = Quaternion.identity;
                // Yaw-only billboard that faces the camera's horizontal direction, so flames stay
                // upright; identity is used when the camera is almost straight above.
                if (cam != null) { Vector3 wd = cam.transform.position - pos; wd.y = 0; bill = wd.sqrMagnitude > 0.001f ? Quaternion.LookRotation(-wd.normalized) : Quaternion.identity; }
                for (int i = 0; i < wisps.Length; i++)
                {
                    if (!wisps[i].on) continue;
                    var w = wisps[i]; w.age += dt;
                    // k is life progress from 0 to 1; at 1 the flame is hidden and returned to the
                    // pool.
                    float k = w.age / w.life;
                    if (k >= 1f) { w.on = false; w.sr.enabled = false; wisps[i] = w; continue; }
                    w.ang += dt * 1.4f;
                    // The flame circles at 1.4 rad/s, shrinks inward by up to 38% and rises at vy.
                    // Position is set in world space from this object's position.
                    float r = w.rad * (1f - k * 0.38f);
                    float hgt = w.vy * w.age;
                    w.t.position = pos + new Vector3(Mathf.Cos(w.ang) * r, 0.05f + hgt, Mathf.Sin(w.ang) * r);
                    w.t.rotation = bill;
                    // Size follows sin(min(1, 1.25k)·π): it peaks at k = 0.4 and falls back to the
                    // 0.06 floor from k = 0.8. The shape is stretched to 0.6 wide by 1.8 tall.
                    float sc = w.size * Mathf.Sin(Mathf.Min(1f, k * 1.25f) * Mathf.PI) + 0.06f;
                    w.t.localScale = new Vector3(sc * 0.6f, sc * 1.8f, 1f);
                    // Colour moves from auraA to auraB over the flame's life, and alpha peaks at
                    // 0.85 halfway through.
                    Color c = Color.Lerp(auraA, auraB, k);
                    c.a = Mathf.Sin(k * Mathf.PI) * 0.85f;
                    w.sr.color = c;
                    // The changed copy is written back so the pool keeps its state.
                    wisps[i] = w;
                }
                // pulsos dos anéis e do brilho ao redor
                float pulse = 0.5f + 0.5f * Mathf.Sin(t * 3.2f);
                // pulse runs 0..1. The outer ring scales 2.05–2.20 and turns at 40°/s; the inner
                // ring uses 1 − pulse and turns −70°/s, so the two breathe in opposite phase.
                if (floorGlow != null) { floorGlow.transform.localScale = Vector3.one * (2.05f + pulse * 0.15f); floorGlow.transform.localRotation = Quaternion.Euler(90, t * 40f, 0); floorGlow.color = new Color(auraA.r, auraA.g, auraA.b, 0.45f + pulse * 0.2f); }
                if (floorGlow2 != null) { floorGlow2.transform.localScale = Vector3.one * (1.4f + (1f - pulse) * 0.1f); floorGlow2.transform.localRotation = Quaternion.Euler(90, -t * 70f, 0); floorGlow2.color = new Color(auraB.r, auraB.g, auraB.b, 0.35f + (1f - pulse) * 0.2f); }
                if (coreGlow != null) { if (cam != null) coreGlow.transform.rotation = cam.transform.rotation; coreGlow.color = new Color(auraB.r, auraB.g, auraB.b, 0.14f + 0.05f * Mathf.Sin(t * 4f)); }
                if (auraOrbs != null)
                {
                    for (int i = 0; i < auraOrbs.Length; i++)
                    {
                        if (auraOrbs[i] == null) continue;
                        // Three orbs spaced 120° apart circle at radius 1.05 and 2.1 rad/s, their
                        // heights bobbing between 0.05 and 1.15.
                        float a = t * 2.1f + i * Mathf.PI * 2f / 3f;
                        float hgt = 0.6f + 0.55f * Mathf.Sin(t * 1.6f + i * 2.1f);
                        auraOrbs[i].transform.position = pos + new Vector3(Mathf.Cos(a) * 1.05f, hgt, Mathf.Sin(a) * 1.05f);
                        if (cam != null) auraOrbs[i].transform.rotation = cam.transform.rotation;
                        auraOrbs[i].color = new Color(auraA.r, auraA.g, auraA.b, 0.7f + 0.25f * Mathf.Sin(t * 6f + i));
                        // Each orb has about 14 trail motes per second that rise and shift toward
                        // auraB.
                        if (Random.value < dt * 14f) Fx.Mote(auraOrbs[i].transform.position, Vector3.up * 0.3f, Color.white, auraB, 0.05f, 0.45f);
                    }
                }
                // About 12 sparks per second rise fast from a 0.85 radius around the feet.
                if (Random.value < dt * 12f)
                { // centelha subindo do corpo
                    float a = Random.value * Mathf.PI * 2f;
                    Fx.Mote(pos + new Vector3(Mathf.Cos(a) * 0.85f, 0.2f, Mathf.Sin(a) * 0.85f), Vector3.up * Random.Range(4.5f, 7.5f), Color.white, auraA, 0.05f, 0.4f);
                }
            }
        }
    }
}
