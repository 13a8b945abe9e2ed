/*
 * Builds the part-based models for colossus monsters. ColossusModel picks a builder from the
 * definition's model kind. Each builder starts from a Skeleton, moves its head, limb and tail
 * transforms, and hangs parts on them through B, in colors taken from the definition's color and
 * fx. Small helpers compose those parts: X packs floats into vectors, Cr stacks a three-part
 * crystal, Vein stretches a glowing part between two points, and Plate pairs a shell with an edge
 * cap. After the builder returns, ColossusModel runs a Sculpt pass over the result and adds a
 * ColossusRig, whose hover is nonzero only for the bird.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        public const int DesertLook = 7;
        public const int SummonLook0 = 40;

        /// <summary>
        /// Packs a position and a scale given as six floats into two vectors and forwards them,
        /// with the color and glow flag, to B, returning whatever B returns.
        /// </summary>
        private static GameObject X(Transform t, float x, float y, float z, float sx, float sy, float sz, Color c, bool glow = false)
        {
            return B(t, new Vector3(x, y, z), new Vector3(sx, sy, sz), c, glow);
        }
        /// <summary>
        /// Scatters n parts at random points inside a box of half-extents ext around c. Each size
        /// is scaled by a factor from 0.7 to 1.3, so size 0.2 gives 0.14 to 0.26. A nonzero hang
        /// stretches each part vertically by 1 + 2·hang and lowers it by hang/2. Color is a coin
        /// flip between a and b. The result depends on the order of draws from r, so the same seed
        /// gives the same fur.
        /// </summary>
        private static void Fur(Transform t, Vector3 c, Vector3 ext, int n, Color a, Color b, System.Random r, float size, float hang = 0f)
        {
            for (int i = 0; i < n; i++)
            {
                Vector3 p = c + new Vector3(((float)r.NextDouble() * 2f - 1f) * ext.x, ((float)r.NextDouble() * 2f - 1f) * ext.y, ((float)r.NextDouble() * 2f - 1f) * ext.z);
                float s = size * (0.7f + (float)r.NextDouble() * 0.6f);
                // With hang 0.5 and s 0.2 the part is 0.2 × 0.4 × 0.2 and sits 0.25 below its
                // sampled point.
                GameObject g = B(t, p - Vector3.up * hang * 0.5f, new Vector3(s, s * (1f + hang * 2f), s), r.NextDouble() < 0.5 ? a : b);
                // Yaw is drawn from 0 to 90° and pitch and roll from ±15°, which breaks up the
                // grid look of the cubes.
                g.transform.localRotation = Quaternion.Euler((float)r.NextDouble() * 30f - 15f, (float)r.NextDouble() * 90f, (float)r.NextDouble() * 30f - 15f);
            }
        }

        // ---------------- COLOSSI ----------------

        private static CharacterModel ColossusModel(Transform root, MonsterDef d)
        {
            CharacterModel m = null;
            switch (d.model)
            {
                case MModel.ColAqua: m = ColAqua(root, d); break;
                case MModel.ColBeast: m = ColBeast(root, d); break;
                case MModel.ColBird: m = ColBird(root, d); break;
                case MModel.ColGolem: m = ColGolem(root, d); break;
                // Any model value without its own case gets the titan, so every path assigns m
                // before the calls below use m.root.
                default: m = ColTitan(root, d); break;
            }
            // The sculpt pass gets the name "COL_" plus the definition name. It runs on the
            // finished hierarchy before the rig is added.
            Sculpt.Sculptify(m.root, "COL_" + d.name, 0.035f, true, false, null);
            ColossusRig rig = m.root.gameObject.AddComponent<ColossusRig>();
            // Only the bird floats: with scale 2, hover is 1.716 × 2 = 3.432. Every other model
            // gets 0.
            rig.hover = (d.model == MModel.ColBird) ? 1.716f * d.scale : 0f;
            return m;
        }

        // ---- shared crystal-growth: a tilted base with a rotated body + an emissive tip ----
        private static Transform Cr(Transform t, Vector3 p, float h, float w, Vector3 tilt,
                                   Color? body = null, Color? tip = null)
        {
            // The pivot sits at p and carries the tilt, so all three parts lean together. The
            // heights below are fractions of h measured from the pivot.
            Transform g = P(t, p, "Cristal");
            g.localRotation = Quaternion.Euler(tilt);
            // Base slab spans 0 to 0.12·h and is 1.35 times wider than the body. For h 1.9 that is
            // 0 to 0.228.
            B(g, new Vector3(0f, h * 0.06f, 0f), new Vector3(w * 1.35f, h * 0.12f, w * 1.35f), VoidDeep);
            // Body spans 0.05·h to 0.75·h and is turned 45° so a corner faces forward. A null body
            // color falls back to VoidCrystal.
            B(g, new Vector3(0f, h * 0.4f, 0f), new Vector3(w, h * 0.7f, w), body ?? VoidCrystal).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            // Glowing tip spans 0.66·h to 0.98·h and overlaps the body's top. A null tip falls
            // back to VoidTip.
            B(g, new Vector3(0f, h * 0.82f, 0f), new Vector3(w * 0.55f, h * 0.32f, w * 0.55f), tip ?? VoidTip, true).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            return g;
        }

        // ---- glowing vein: a stretched cube pointing between two points ----
        private static void Vein(Transform t, Vector3 a, Vector3 b, float w, Color c)
        {
            Vector3 d = b - a;
            // The part is centred between the endpoints and its z size is the distance, floored at
            // 0.05. From (0,0,0) to (0,0,2) it is centred at (0,0,1) with length 2.
            GameObject o = B(t, (a + b) * 0.5f, new Vector3(w, w, Mathf.Max(0.05f, d.magnitude)), c, true);
            // When the endpoints nearly coincide the direction cannot be normalized, so the part
            // keeps its default rotation.
            if (d.sqrMagnitude > 1e-5f)
            {
                o.transform.localRotation = Quaternion.LookRotation(d.normalized, Vector3.up);
            }
        }

        // ---- plate: shell + edge cap ----
        private static void Plate(Transform t, Vector3 p, Vector3 s, Color c, Color edge, Vector3 rot)
        {
            Quaternion q = Quaternion.Euler(rot);
            B(t, p, s, c).transform.localRotation = q;
            // The cap offset is rotated by q, so the cap rides on the shell's top face however the
            // shell is tilted. It is 92% as wide and 18% as tall.
            B(t, p + q * new Vector3(0f, s.y * 0.5f, 0f), new Vector3(s.x * 0.92f, s.y * 0.18f, s.z * 0.92f), edge).transform.localRotation = q;
        }

        private static CharacterModel ColAqua(Transform root, MonsterDef d)
        {
            // Fixed seed, so every instance draws the same numbers.
            System.Random r = new System.Random(901);
            CharacterModel m = Skeleton(root, 0.95f);
            Color primary = d.color;
            Color stone = Color.Lerp(d.color, Color.black, 0.35f);
            Color light = Color.Lerp(d.color, Color.white, 0.25f);
            Color core = C("F2E9B8");
            Color fx = d.fx;
            // chest: a squat body of stone with layered plates
            X(m.torso, 0f, 0.1f, 0f, 2.3f, 0.9f, 3.3f, stone);
            Plate(m.torso, new Vector3(0f, 0.62f, -0.1f), new Vector3(2.05f, 0.34f, 2.8f), primary, light, Vector3.zero);
            Plate(m.torso, new Vector3(0f, 0.88f, -0.2f), new Vector3(1.4f, 0.26f, 2f), primary, light, Vector3.zero);
            // ribs: plates set in a ring around the body
            for (int i = 0; i < 10; i++)
            {
                // Ten angles 36° apart around an ellipse of radii 1.08 in x and 1.55 in z. At i 0
                // the plate sits at (1.08, 0.2, -0.1) with rotation (0, 0, -25). At i 5 it sits at
                // (-1.08, 0.2, -0.1) with rotation (0, 180, 25) in magnitude, so each plate leans
                // outward.
                float a = i / 10f * Mathf.PI * 2f;
                Plate(m.torso, new Vector3(Mathf.Cos(a) * 1.08f, 0.2f, Mathf.Sin(a) * 1.55f - 0.1f), new Vector3(0.5f, 0.42f, 0.6f), stone, light,
                      new Vector3(Mathf.Sin(a) * 25f, -a * Mathf.Rad2Deg, -Mathf.Cos(a) * 25f));
            }
            // dorsal magma sutures: glowing cracks in the carapace
            for (int i = -1; i <= 1; i++)
            {
                // Three seams at i = -1, 0, 1 run from front to back, closing in from x ±0.5 to
                // ±0.35.
                Vein(m.torso, new Vector3(i * 0.5f, 0.79f, 1.05f), new Vector3(i * 0.35f, 0.99f, -1.2f), 0.07f, fx);
            }
            Vein(m.torso, new Vector3(-0.9f, 0.7f, 0.2f), new Vector3(0.9f, 0.7f, 0.2f), 0.06f, fx);
            // a crown of crystals on the back
            Cr(m.torso, new Vector3(0f, 1f, -0.25f), 1.9f, 0.34f, Vector3.zero);
            for (int i = 0; i < 7; i++)
            {
                // Seven crystals around an ellipse of radii 0.55 and 0.75. Heights cycle 0.9, 1.2
                // and 1.5 through i % 3, and each one tilts 28° away from the centre.
                float a = i / 7f * Mathf.PI * 2f;
                Cr(m.torso, new Vector3(Mathf.Cos(a) * 0.55f, 0.95f, Mathf.Sin(a) * 0.75f - 0.25f), 0.9f + (i % 3) * 0.3f, 0.2f,
                   new Vector3(Mathf.Sin(a) * 28f, 0f, -Mathf.Cos(a) * 28f), null, Color.Lerp(fx, Color.white, 0.4f));
            }
            // front plates
            for (int i = 0; i < 3; i++)
            {
                // Each step moves the plate up 0.08 and forward 0.2 and narrows it by 0.08. Colors
                // alternate primary, stone, primary.
                Plate(m.torso, new Vector3(0f, 0.3f + i * 0.08f, 1.45f + i * 0.2f), new Vector3(0.85f - i * 0.08f, 0.5f, 0.35f), (i % 2 == 0) ? primary : stone, light, new Vector3(-12f, 0f, 0f));
            }
            // head: heavy chest-mounted skull
            m.head.localPosition = new Vector3(0f, 0.5f, 1.95f);
            X(m.head, 0f, 0.12f, 0.45f, 0.95f, 0.7f, 1.05f, stone);
            X(m.head, 0f, 0.3f, 0.6f, 0.8f, 0.3f, 1f, core);           // core above the eyes
            X(m.head, 0f, -0.2f, 0.66f, 0.84f, 0.22f, 0.92f, primary);
            for (int i = -2; i <= 2; i++)                               // teeth of the maw
            {
                X(m.head, i * 0.16f, -0.08f, 1.12f, 0.07f, 0.16f, 0.05f, core);
            }
            // glowing eyes + a crystal horn above each
            foreach (float s in new float[] { -0.3f, 0.3f })
            {
                X(m.head, s, 0.22f, 1f, 0.2f, 0.12f, 0.05f, fx, true);
                // Horns sit at x ±0.42, tilted back 35° and rolled 18° outward.
                Cr(m.head, new Vector3(s * 1.4f, 0.45f, 0.1f), 0.8f, 0.14f, new Vector3(-35f, 0f, -s * 60f));
            }
            // glowing vein along the skull
            Vein(m.head, new Vector3(0f, 0.46f, 1.05f), new Vector3(0f, 0.5f, 0.1f), 0.06f, fx);
            m.armL.localPosition = new Vector3(-1.15f, -0.2f, 0.9f);
            m.armR.localPosition = new Vector3(1.15f, -0.2f, 0.9f);
            m.legL.localPosition = new Vector3(-0.9f, -0.1f, -1.1f);
            m.legR.localPosition = new Vector3(0.9f, -0.1f, -1.1f);
            foreach (Transform arm in new[] { m.armL, m.armR })
            {
                float s = (arm == m.armL) ? -1f : 1f;
                X(arm, s * 0.2f, -0.2f, 0f, 0.5f, 0.42f, 0.52f, primary);
                for (int i = 0; i < 3; i++)     // fins radiating outward along the limb
                {
                    // The three fins start at the same point near the body and fan out to z 0.35,
                    // 0 and -0.35, growing from 1.25 to 1.41 in x.
                    Vein(arm, new Vector3(s * 0.3f, -0.32f, 0.05f), new Vector3(s * (1.25f + i * 0.08f), -0.42f, 0.35f - i * 0.35f), 0.09f, stone);
                }
                // A thin glowing sheet under each flipper, half crystal-tinted, pushed outward by
                // the side sign.
                X(arm, s * 0.8f, -0.4f, 0.05f, 1f, 0.05f, 0.75f, Color.Lerp(fx, VoidCrystal, 0.3f), true);
            }
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                float s = (leg == m.legL) ? -1f : 1f;
                X(leg, 0f, -0.25f, 0f, 0.42f, 0.36f, 0.46f, primary);
                X(leg, s * 0.45f, -0.45f, -0.1f, 0.75f, 0.05f, 0.55f, Color.Lerp(fx, VoidCrystal, 0.3f), true);
            }
            // The tail pivot is created here and parented to the torso, so its parts follow the
            // body.
            m.tail = P(m.torso, new Vector3(0f, 0f, -1.65f), "Tail");
            for (int i = 0; i < 4; i++)
            {
                // Segments step back 0.5 and down 0.04, narrowing from 0.62 to 0.29 and flattening
                // from 0.4 to 0.22 by i 3.
                Plate(m.tail, new Vector3(0f, -0.04f * i, -0.35f - i * 0.5f), new Vector3(0.62f - i * 0.11f, 0.4f - i * 0.06f, 0.5f), (i % 2 == 0) ? primary : stone, light, Vector3.zero);
            }
            // a cluster of crystals erupting off the tail tip
            Cr(m.tail, new Vector3(-0.35f, 0f, -2.35f), 1.1f, 0.18f, new Vector3(-70f, 0f, 40f));
            // The pair mirrors the crystal before it: ±0.35 in x and roll ±40°, both pitched 70°
            // back.
            Cr(m.tail, new Vector3(0.35f, 0f, -2.35f), 1.1f, 0.18f, new Vector3(-70f, 0f, -40f));
            return m;
        }

        private static CharacterModel ColBeast(Transform root, MonsterDef d)
        {
            System.Random r = new System.Random(902);
            // Fixed seed, so every instance draws the same numbers.
            CharacterModel m = Skeleton(root, 1.9f);
            Color primary = d.color;
            Color stone = Color.Lerp(d.color, Color.black, 0.35f);
            Color light = Color.Lerp(d.color, Color.white, 0.2f);
            Color fx = d.fx;
            Color bone = C("1c181c");
            // body mass: a low forward-thrusting mountain of basalt
            X(m.torso, 0f, 0f, 0f, 1.55f, 1.3f, 3f, stone);
            Plate(m.torso, new Vector3(0f, 0.72f, 0.85f), new Vector3(1.75f, 0.42f, 1.15f), primary, light, new Vector3(-6f, 0f, 0f));
            Plate(m.torso, new Vector3(0f, 0.78f, -0.35f), new Vector3(1.65f, 0.42f, 1.1f), primary, light, Vector3.zero);
            Plate(m.torso, new Vector3(0f, 0.68f, -1.25f), new Vector3(1.45f, 0.36f, 0.75f), primary, light, new Vector3(8f, 0f, 0f));
            foreach (float s in new[] { -1f, 1f })
            {
                // heavy shoulder buttresses
                Plate(m.torso, new Vector3(s * 0.86f, 0.3f, 1f), new Vector3(0.38f, 0.95f, 1.15f), primary, light, new Vector3(0f, 0f, s * -6f));
                Plate(m.torso, new Vector3(s * 0.82f, 0.28f, -1.05f), new Vector3(0.34f, 0.72f, 0.88f), primary, light, new Vector3(0f, 0f, s * -6f));
                // exposed side veins going magma-hot
                Vein(m.torso, new Vector3(s * 0.95f, 0.55f, 1.5f), new Vector3(s * 0.95f, -0.1f, 0.5f), 0.06f, fx);
                Vein(m.torso, new Vector3(s * 0.9f, 0.4f, -0.6f), new Vector3(s * 0.88f, -0.2f, -1.4f), 0.05f, fx);
            }
            // the forge-plate on the front of the chest
            X(m.torso, 0f, 0.1f, 1.52f, 0.7f, 0.7f, 0.12f, primary);
            X(m.torso, 0f, 0.1f, 1.58f, 0.36f, 0.36f, 0.06f, fx, true);
            for (int i = 0; i < 4; i++)
            {
                // Four rays from the plate's centre, about a quarter turn apart starting at 0.4
                // rad, ending 0.55 out in x and 0.5 in y.
                Vein(m.torso, new Vector3(0f, 0.1f, 1.6f), new Vector3(Mathf.Cos(i * 1.57f + 0.4f) * 0.55f, 0.1f + Mathf.Sin(i * 1.57f + 0.4f) * 0.5f, 1.6f), 0.05f, fx);
            }
            // dorsal spine ridge: crystal cones marching down the back
            for (int i = 0; i < 9; i++)
            {
                // x alternates between -0.175 and +0.175 through i % 2 - 0.5. Height follows a
                // sine arch: 0.9 at i 0, 2.3 at i 4, back to about 0.9 at i 8. Pitch steps from
                // -12° to +12° and roll alternates ±15°.
                Cr(m.torso, new Vector3((i % 2 - 0.5f) * 0.35f, 0.95f, 1.2f - i * 0.32f), 0.9f + Mathf.Sin(i / 8f * Mathf.PI) * 1.4f, 0.26f,
                   new Vector3(-12f + i * 3f, 0f, (i % 2 - 0.5f) * 30f));
            }
            // the head
            m.head.localPosition = new Vector3(0f, 0.3f, 1.75f);
            X(m.head, 0f, 0f, 0.42f, 1.05f, 0.95f, 1f, stone);
            Plate(m.head, new Vector3(0f, 0.38f, 0.45f), new Vector3(0.95f, 0.22f, 0.9f), primary, light, new Vector3(-10f, 0f, 0f));
            X(m.head, 0f, -0.22f, 0.98f, 0.72f, 0.5f, 0.4f, primary);
            foreach (float s in new[] { -1f, 1f })
            {
                X(m.head, s * 0.3f, 0.12f, 0.93f, 0.18f, 0.1f, 0.05f, fx, true);
                // Each side stacks a dark base, two crystal segments rotated outward, and a
                // glowing tip, forming a horn that curves forward.
                X(m.head, s * 0.62f, 0.38f, 0.35f, 0.62f, 0.26f, 0.26f, VoidDeep).transform.localRotation = Quaternion.Euler(0f, s * 15f, s * 20f);
                X(m.head, s * 0.98f, 0.62f, 0.58f, 0.24f, 0.5f, 0.24f, VoidCrystal).transform.localRotation = Quaternion.Euler(30f, 0f, -s * 15f);
                X(m.head, s * 1.02f, 0.9f, 0.95f, 0.17f, 0.17f, 0.5f, VoidCrystal).transform.localRotation = Quaternion.Euler(-10f, -s * 20f, 0f);
                X(m.head, s * 1f, 0.95f, 1.22f, 0.12f, 0.12f, 0.12f, VoidTip, true);
            }
            m.armL.localPosition = new Vector3(-0.55f, -0.3f, 1.05f);
            m.armR.localPosition = new Vector3(0.55f, -0.3f, 1.05f);
            m.legL.localPosition = new Vector3(-0.55f, -0.3f, -1f);
            m.legR.localPosition = new Vector3(0.55f, -0.3f, -1f);
            // All four limbs get the same column, plate, dark foot and front vein, placed relative
            // to each pivot.
            foreach (Transform arm in new[] { m.armL, m.armR, m.legL, m.legR })
            {
                X(arm, 0f, -0.55f, 0f, 0.55f, 1.1f, 0.6f, stone);
                Plate(arm, new Vector3(0f, -1.15f, 0.05f), new Vector3(0.5f, 0.62f, 0.54f), primary, light, Vector3.zero);
                X(arm, 0f, -1.5f, 0.08f, 0.62f, 0.2f, 0.68f, bone);
                Vein(arm, new Vector3(0f, -0.2f, 0.31f), new Vector3(0f, -0.95f, 0.31f), 0.05f, fx);
            }
            m.tail = P(m.torso, new Vector3(0f, 0.35f, -1.5f), "Tail");
            X(m.tail, 0f, -0.15f, -0.35f, 0.24f, 0.24f, 0.8f, primary);
            X(m.tail, 0f, -0.4f, -0.75f, 0.22f, 0.6f, 0.22f, stone);
            // The 180° pitch flips the crystal so its tip points down from the tail end.
            Cr(m.tail, new Vector3(0f, -0.75f, -0.8f), 0.6f, 0.3f, new Vector3(180f, 0f, 0f));
            return m;
        }

        private static CharacterModel ColBird(Transform root, MonsterDef d)
        {
            // Fixed seed, so every instance draws the same numbers.
            System.Random r = new System.Random(903);
            CharacterModel m = Skeleton(root, 2.2f);
            // The bob amount is stored on the model. The vertical hover itself is set later in
            // ColossusModel.
            m.floatBob = 0.15f;
            Color primary = d.color;
            Color stone = Color.Lerp(d.color, Color.black, 0.35f);
            Color light = Color.Lerp(d.color, Color.white, 0.4f);
            Color fx = d.fx;
            Color core = C("F2E4A8");
            X(m.torso, 0f, 0f, 0f, 1.1f, 0.9f, 2.2f, stone);
            // armored breast: a layered cairass of volcanic rock
            Plate(m.torso, new Vector3(0f, -0.1f, 0.6f), new Vector3(1.05f, 0.75f, 0.68f), primary, light, new Vector3(-10f, 0f, 0f));
            Plate(m.torso, new Vector3(0f, 0.5f, -0.05f), new Vector3(0.48f, 0.26f, 1.85f), primary, light, Vector3.zero);
            Vein(m.torso, new Vector3(0f, 0.66f, 0.85f), new Vector3(0f, 0.66f, -0.95f), 0.08f, fx);
            for (int i = 0; i < 3; i++)
            {
                // Three ridge crystals step back 0.6 and grow from 0.6 to 0.9, all pitched 35°.
                Cr(m.torso, new Vector3(0f, 0.62f, 0.5f - i * 0.6f), 0.6f + i * 0.15f, 0.16f, new Vector3(-35f, 0f, 0f));
            }
            // the head: long stone bill with a pale gape
            m.head.localPosition = new Vector3(0f, 0.45f, 1.3f);
            X(m.head, 0f, 0.1f, 0.25f, 0.62f, 0.56f, 0.62f, stone);
            Plate(m.head, new Vector3(0f, 0.36f, 0.3f), new Vector3(0.58f, 0.14f, 0.66f), primary, light, new Vector3(-8f, 0f, 0f));
            X(m.head, 0f, 0f, 0.75f, 0.28f, 0.26f, 0.62f, core);        // bill tip
            X(m.head, 0f, -0.08f, 1.08f, 0.18f, 0.2f, 0.22f, core);     // gape
            Vein(m.head, new Vector3(0f, 0.14f, 0.5f), new Vector3(0f, 0f, 1.12f), 0.04f, fx);
            foreach (float s in new[] { -0.25f, 0.25f })
            {
                X(m.head, s, 0.2f, 0.57f, 0.14f, 0.08f, 0.04f, fx, true);
            }
            // a spinning aureola of crystal
            Transform halo = P(m.head, new Vector3(0f, 0.55f, -0.25f), "Aureola");
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                Vector3 q = new Vector3(Mathf.Cos(a) * 0.75f, Mathf.Sin(a) * 0.75f, 0f);
                // Twelve shards 30° apart at radius 0.75. Those with i % 3 == 0 (i 0, 3, 6, 9) use
                // the tip color and glow, so four of the twelve shine.
                GameObject b = B(halo, q, new Vector3(0.12f, 0.3f, 0.08f), (i % 3 == 0) ? VoidTip : VoidCrystal, i % 3 == 0);
                // Rotating by the angle minus 90° turns each shard's long y axis to point outward
                // from the centre.
                b.transform.localRotation = Quaternion.Euler(0f, 0f, a * Mathf.Rad2Deg - 90f);
            }
            for (int i = 0; i < 24; i++)
            {
                float a = i / 24f * Mathf.PI * 2f;
                // Twenty-four glowing dashes at radius 0.62, inside the shards. Their long x axis
                // is turned by the angle plus 90°, so they lie along the ring.
                GameObject b = B(halo, new Vector3(Mathf.Cos(a) * 0.62f, Mathf.Sin(a) * 0.62f, 0f), new Vector3(0.12f, 0.05f, 0.04f), fx, true);
                b.transform.localRotation = Quaternion.Euler(0f, 0f, a * Mathf.Rad2Deg + 90f);
            }
            // The speed has only a z component, so the halo turns about its own ring axis.
            halo.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 0f, 25f);
            // wings: slabby basalt planes crisscrossed with glowing ribs and
            // coverts, in stone and magma
            m.wingL = P(m.torso, new Vector3(-0.5f, 0.35f, 0.2f), "WingL");
            m.wingR = P(m.torso, new Vector3(0.5f, 0.35f, 0.2f), "WingR");
            foreach (Transform w in new[] { m.wingL, m.wingR })
            {
                float s = (w == m.wingL) ? -1f : 1f;
                // The main wing slab is centred 1.4 out, so it spans from the body to 2.8.
                Plate(w, new Vector3(s * 1.4f, 0.02f, 0f), new Vector3(2.8f, 0.2f, 0.34f), primary, light, Vector3.zero);
                Vein(w, new Vector3(s * 0.2f, 0.14f, 0f), new Vector3(s * 2.7f, 0.14f, 0f), 0.06f, fx); // coverts seam
                for (int i = 0; i < 9; i++)         // flight feathers, trailing back
                {
                    // Feathers march from 0.4 to 3.44 along the wing and lengthen from 1 to 2.12.
                    // Centring at -0.5 - len/2 keeps each front edge at z -0.5, so every feather
                    // hangs back from the same line.
                    float px = s * (0.4f + i * 0.38f);
                    float len = 1f + i * 0.14f;
                    // Yaw grows by 2.5° per feather, fanning the outermost one 20°.
                    X(w, px, -0.03f, -0.5f - len * 0.5f, 0.3f, 0.06f, len, (i % 2 == 0) ? primary : stone).transform.localRotation = Quaternion.Euler(0f, s * i * 2.5f, 0f);
                    X(w, px + s * 0.13f, 0f, -0.5f - len * 0.5f, 0.04f, 0.07f, len * 0.95f, fx, true);
                }
                // knucklepoint barbs
                for (int i = 0; i < 4; i++)
                {
                    // Barbs sit past the slab's end, from 3 to 3.84. A -88° pitch lays each
                    // crystal nearly flat, pointing backwards.
                    Cr(w, new Vector3(s * (3f + i * 0.28f), -0.04f, -0.3f - i * 0.2f), 1.2f + i * 0.15f, 0.12f, new Vector3(-88f, 0f, 0f));
                }
            }
            // the trailing train of long stiff quills
            m.tail = P(m.torso, new Vector3(0f, 0.05f, -1.1f), "Tail");
            for (int i = -3; i <= 3; i++)
            {
                float x = i * 0.16f;
                // Seven quills, 0.16 apart. Length is 1.9 at the centre, dropping to 1.36 at the
                // outer ones, and yaw fans them up to ±27°. In C#, -3 % 2 is -1, so only i = -2, 0
                // and 2 test as even and get primary.
                X(m.tail, x, 0f, -0.95f, 0.18f, 0.05f, 1.9f - Mathf.Abs(i) * 0.18f, (i % 2 == 0) ? primary : stone)
                    .transform.localRotation = Quaternion.Euler(0f, i * 9f, 0f);
                // For the same reason, only those three quills get a glowing stripe, slightly
                // shorter than the quill.
                if (i % 2 == 0)
                {
                    X(m.tail, x, 0.03f, -0.95f, 0.04f, 0.06f, 1.7f - Mathf.Abs(i) * 0.18f, fx, true)
                        .transform.localRotation = Quaternion.Euler(0f, i * 9f, 0f);
                }
            }
            m.legL.localPosition = new Vector3(-0.3f, -0.42f, 0.1f);
            m.legR.localPosition = new Vector3(0.3f, -0.42f, 0.1f);
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                X(leg, 0f, -0.35f, 0f, 0.22f, 0.7f, 0.22f, stone);
                // Three toes at x -0.09, 0 and 0.09, pointing forward under each foot.
                for (int i = -1; i <= 1; i++)       // three toes
                {
                    X(leg, i * 0.09f, -0.72f, 0.12f, 0.06f, 0.08f, 0.26f, VoidCrystal);
                }
            }
            return m;
        }
    }
}
