/*
 * Each builder takes a root transform and a MonsterDef, gets a CharacterModel from Skeleton or
 * Quad, hangs sized and coloured parts from B calls on its hips, torso, head, limb, wing, tail and
 * weapon transforms, moves those transforms into place and returns the model. Every position and
 * size is local to the transform it is attached to, so moving a bone carries all its parts with
 * it. The fire elemental adds a FireElementalFx to the root and hands it its flame pivots, vortex
 * and core. Several builders add Spinner components to pivot transforms. BR and Skull are shared
 * helpers used by the bone builder.
 */
using UnityEngine;
// Procedural 3D models for the monsters, built from boxes on the shared CharacterModel skeleton.
namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // ---------- Dummy (training post) ----------
        static CharacterModel Dummy(Transform root, MonsterDef d)
        {
            // The post is centred 0.45 below the hips and is 0.9 tall, so it runs from the hips
            // down to 0.9 beneath them.
            var m = Skeleton(root, 0.9f);
            B(m.hips, new Vector3(0, -0.45f, 0), new Vector3(0.2f, 0.9f, 0.2f), C(""), false);
            B(m.torso, new Vector3(0, 0.40f, 0), new Vector3(0.7f, 0.8f, 0.45f), d.color);                                   // padded sacking
            // The torso box is 0.45 deep, so its front face is at z 0.225. The target patch spans
            // z 0.22 to 0.24 and stands just proud of it, and the white centre at 0.24 spans 0.23
            // to 0.25, in front of the patch.
            B(m.torso, new Vector3(0, 0.40f, 0.23f), new Vector3(0.3f, 0.3f, 0.02f), C("d0443a"));                           //   bullseye
            B(m.torso, new Vector3(0, 0.42f, 0.24f), new Vector3(0.12f, 0.12f, 0.02f), Color.white);
            // At 1.4 wide against the 0.7-wide torso, the crossbar sticks out 0.35 past each side.
            B(m.torso, new Vector3(0, 0.7f, 0), new Vector3(1.4f, 0.15f, 0.15f), C(""));                                    //   crossbar arms
            B(m.head, new Vector3(0, 0.2f, 0), new Vector3(0.45f, 0.45f, 0.45f), d.color);                                   // burlap head, plain
            // The head's parts are local to it, so moving it after they are added still carries
            // them along.
            m.head.localPosition = new Vector3(0, 0.9f, 0);
            // The base plate hangs from legL rather than the hips, so it follows whatever that
            // transform does.
            B(m.legL, new Vector3(0, -0.85f, 0), new Vector3(0.9f, 0.1f, 0.9f), C(""));
            return m;
        }

        // ---------- Fire Elemental (flames over a shifting shadow) ----------
        static CharacterModel FireElemental(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.25f);
            m.floatBob = 0.14f;                                     // it hovers — no steps to take
            var shadow = C("2a1610"); var ember = C("4a2416"); var flame = C("fff3c0");
            var hot = C("ff9a2a"); var spark = C("ffe080"); var blood = C("e0301a");
            // Flame captures fx and appends each pivot to fx.flames, so fx has to be created
            // before the first Flame call.
            var fx = ((Component)root).gameObject.AddComponent<FireElementalFx>();
            // Flame makes a pivot at the given point and puts two parts on it, both turned 45°
            // about Y. The main part is w by h by w, centred at h/2 so its base sits on the pivot.
            // The cap is half as wide and 0.35h tall at 1.02h, tinted 60% toward hot. For w 0.34
            // and h 0.55 the main part spans 0 to 0.55 and the cap about 0.465 to 0.657,
            // overlapping the top. Registering the pivot rather than the parts hands fx each flame
            // at its base.
            void Flame(Transform p, Vector3 at, float w, float h, Color col)
            {
                var tip = P(p, at, "Chama");
                B(tip, new Vector3(0, h * 0.5f, 0), new Vector3(w, h, w), col, true).transform.localRotation = Quaternion.Euler(0, 45, 0);
                B(tip, new Vector3(0, h * 1.02f, 0), new Vector3(w * 0.5f, h * 0.35f, w * 0.5f), Color.Lerp(col, hot, 0.6f), true).transform.localRotation = Quaternion.Euler(0, 45, 0);
                fx.flames.Add(tip);
            }

            // a spinning vortex of stacked blocks under the body
            var vortex = P(m.hips, Vector3.zero, "Redemoinho");
            // t runs 0, 0.2, …, 1, so the six layers shrink from 0.95 to 0.22 wide and drop from
            // -0.12 to -1.17. Each layer is turned 27° more than the one above, and odd layers are
            // pulled 35% toward hot. Because t divides by vr - 1, a vr of 1 would give 0/0f, which
            // is NaN rather than an exception.
            const int vr = 6;
            for (int i = 0; i < vr; i++)
            {
                float t = i / (float)(vr - 1);
                float size = Mathf.Lerp(0.95f, 0.22f, t);
                var col = Color.Lerp(flame, blood, t);
                B(vortex, new Vector3(0, -0.12f - t * 1.05f, 0), new Vector3(size, 0.26f, size), (i % 2 == 0) ? col : Color.Lerp(col, hot, 0.35f), true)
                    .transform.localRotation = Quaternion.Euler(0, i * 27f, 0);
            }
            // The vortex pivot gets the Spinner and is also handed to fx, so both act on the same
            // transform.
            vortex.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 280, 0);
            fx.vortex = vortex;

            // a brazier torso — shadowy mass with an ember band
            B(m.torso, new Vector3(0, 0.55f, 0), new Vector3(1.15f, 0.95f, 0.75f), shadow);
            B(m.torso, new Vector3(0, 0.10f, 0), new Vector3(0.85f, 0.35f, 0.6f), ember);
            // s is -1 then 1, mirroring each shoulder part and vent across x.
            foreach (float s in new float[] { -1, 1 })
            {
                // shoulder-brazier flames
                B(m.torso, new Vector3(s * 0.66f, 0.92f, 0), new Vector3(0.55f, 0.42f, 0.62f), ember);
                Flame(m.torso, new Vector3(s * 0.66f, 1.10f, 0), 0.34f, 0.55f, flame);
                Flame(m.torso, new Vector3(s * 0.50f, 1.05f, -0.2f), 0.24f, 0.45f, blood);
                // glowing chest-vents
                B(m.torso, new Vector3(s * 0.30f, 0.60f, +0.38f), new Vector3(0.06f, 0.6f, 0.02f), flame, true);
            }
            B(m.torso, new Vector3(0, 0.30f, 0.38f), new Vector3(0.5f, 0.06f, 0.02f), flame, true);
            // the heart: a hot core set in the chest
            var core = P(m.torso, new Vector3(0, 0.60f, 0.4f), "Nucleo");
            B(core, Vector3.zero, Vector3.one * 0.32f, hot, true).transform.localRotation = Quaternion.Euler(45, 45, 0);
            B(core, Vector3.zero, Vector3.one * 0.20f, spark, true).transform.localRotation = Quaternion.Euler(0, 45, 45);
            fx.core = core;
            // a row of flames along the back of the shoulders, alternating tall and short
            for (int i = 0; i < 5; i++)
            {
                float x = -0.4f + i * 0.2f;
                Flame(m.torso, new Vector3(x, 0.95f, -0.32f), 0.22f, 0.6f + (i % 2) * 0.25f, (i % 2 == 0) ? flame : blood);
            }

            m.head.localPosition = new Vector3(0, 1.22f, 0.12f);
            B(m.head, new Vector3(0, 0.2f, 0), new Vector3(0.5f, 0.44f, 0.48f), shadow);
            B(m.head, new Vector3(0, 0.05f, 0.18f), new Vector3(0.42f, 0.14f, 0.2f), ember);
            // The head box is 0.48 deep, giving a front face at z 0.24. The eyes at 0.245 are 0.02
            // thick and sit on it.
            foreach (float s in new float[] { -0.12f, 0.12f }) B(m.head, new Vector3(s, 0.24f, 0.245f), new Vector3(0.12f, 0.07f, 0.02f), spark, true);
            // Five crown flames step 0.1 in x, and their z alternates between -0.05 and 0.03. Only
            // the middle one (i == 2) is 0.8 tall and hot.
            for (int i = 0; i < 5; i++) Flame(m.head, new Vector3(-0.2f + i * 0.1f, 0.40f, -0.05f + (i % 2) * 0.08f), 0.14f, 0.45f + (i == 2 ? 0.35f : 0f), (i == 2) ? hot : flame);

            // arms: dark forearms ending in burning fists, each with its own flames
            m.armL.localPosition = new Vector3(-0.82f, 0.85f, 0);
            m.armR.localPosition = new Vector3(0.82f, 0.85f, 0);
            foreach (var arm in new[] { m.armL, m.armR })
            {
                // s is found by comparing the arm against m.armL, so every x offset below mirrors
                // outward on each side.
                float s = (arm == m.armL) ? -1 : 1;
                B(arm, new Vector3(s * 0.05f, -0.28f, 0), new Vector3(0.36f, 0.5f, 0.36f), ember);
                B(arm, new Vector3(s * 0.08f, -0.72f, 0.02f), new Vector3(0.42f, 0.46f, 0.42f), shadow);
                B(arm, new Vector3(s * 0.08f, -0.72f, 0.23f), new Vector3(0.05f, 0.34f, 0.02f), flame, true);
                B(arm, new Vector3(s * 0.08f, -1.08f, 0.04f), new Vector3(0.5f, 0.42f, 0.5f), flame, true);
                // This hot part shares the fist's centre. It is narrower (0.3 against 0.5) but
                // taller (0.46 against 0.42), so it shows through the top and bottom.
                B(arm, new Vector3(s * 0.08f, -1.08f, 0.04f), new Vector3(0.3f, 0.46f, 0.3f), hot, true);
                Flame(arm, new Vector3(s * 0.08f, -0.95f, -0.05f), 0.26f, 0.5f, flame);
                Flame(arm, new Vector3(s * 0.20f, -0.50f, -0.1f), 0.18f, 0.35f, blood);
            }
            // The hands go to y -1.1, near the fist centre at -1.08, with the same ±0.08 x mirror
            // as the fists.
            m.handL.localPosition = new Vector3(-0.08f, -1.1f, 0.05f);
            m.handR.localPosition = new Vector3(0.08f, -1.1f, 0.05f);

            // glowing stone fragments wheeling slowly round it
            var debris = P(m.torso, new Vector3(0, 0.5f, 0), "PedrasEmBrasa");
            const int stones = 5;
            for (int i = 0; i < stones; i++)
            {
                // Stones are 72° apart on a radius of 1.25. Their height, sin(2θ)·0.25, rises and
                // falls twice around the ring. For i = 1, θ is 72° and y = sin 144° · 0.25 ≈
                // 0.147.
                float th = i / (float)stones * Mathf.PI * 2f;
                // Odd stones are 0.24 across, flame-coloured and glowing, and even stones are 0.16
                // and ember without glow. The last argument, i % 2 == 1, sets that glow.
                B(debris, new Vector3(Mathf.Cos(th) * 1.25f, Mathf.Sin(th * 2f) * 0.25f, Mathf.Sin(th) * 1.25f),
                  Vector3.one * (0.16f + (i % 2) * 0.08f), (i % 2 == 0) ? ember : flame, i % 2 == 1)
                    .transform.localRotation = Quaternion.Euler(i * 30f, i * 50f, 0);
            }
            debris.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 70, 0);
            return m;
        }

        // ---------- Spirit (Wisp / Sentinel — a floating core) ----------
        static CharacterModel Spirit(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1f);
            m.floatBob = 0.22f;
            // The core pivot is tilted 45° on X and Y, so every cube hung on it stands on a
            // corner.
            var core = P(m.torso, Vector3.zero, "Core");
            core.localRotation = Quaternion.Euler(45, 45, 0);
            // Only Sentinel takes this branch, and every other model gets the nested cubes below.
            // The caps top out at y 1.225, and the small core is lifted clear above them to 1.5.
            if (d.model == MModel.Sentinel)
            {
                B(m.torso, new Vector3(0, 0.2f, 0), new Vector3(0.7f, 1.4f, 0.7f), d.color);
                B(m.torso, new Vector3(0, 0.2f, 0.36f), new Vector3(0.25f, 0.9f, 0.04f), d.color2, true);   // armoured front panel
                B(m.torso, new Vector3(0, 1.1f, 0), new Vector3(0.9f, 0.25f, 0.9f), C("3a3450"));           // shoulder caps
                B(core, new Vector3(0, 0, 0), Vector3.one * 0.35f, d.color2, true);
                core.localPosition = new Vector3(0, 1.5f, 0);
            }
            else
            {
                B(core, Vector3.zero, Vector3.one * 0.75f, d.color, true);
                // This inner cube sits wholly inside the 0.75 outer one, since both are centred on
                // the core.
                B(core, Vector3.zero, Vector3.one * 0.45f, Color.white, true);
            }
            // The Spinner is added after the branch, so both variants turn their core.
            core.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 120, 40);
            // halo shards: four small spinning blades read as "floating"
            var halo = P(m.torso, new Vector3(0, 0.2f, 0), "Shards");
            for (int i = 0; i < 4; i++)
            {
                // The four shards sit 90° apart on a radius of 0.8. The halo's -160 about Y turns
                // it against the core's +120.
                float th = i / 4f * Mathf.PI * 2;
                B(halo, new Vector3(Mathf.Cos(th) * 0.8f, 0, Mathf.Sin(th) * 0.8f),
                  new Vector3(0.15f, 0.4f, 0.15f), d.color2, true);
            }
            halo.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -160, 0);
            return m;
        }

        // ---------- Dragon (layered armoured plates, neck, clawed wings, spine tail) ----------
        static CharacterModel Dragon(Transform root, MonsterDef d)
        {
            // Quad gets a fresh MonsterDef that keeps d.color and d.fx but swaps in a fixed
            // color2. Any Quad parts therefore use that colour, while the spikes, wing ribs and
            // tail tip below still take d.color2 from the caller's d.
            var m = Quad(root, new MonsterDef { model = MModel.Dragon, color = d.color, color2 = C("5a2e1a"), fx = d.fx }, 2.6f, 1.3f, 1.1f, 0.8f);
            m.head.localPosition = new Vector3(0, 0.65f, 1.35f);
            // neck connecting torso to head
            B(m.torso, new Vector3(0, 0.4f, 1.1f), new Vector3(0.6f, 0.7f, 0.7f), d.color).transform.localRotation = Quaternion.Euler(-30, 0, 0);
            var headC = d.color;
            B(m.head, new Vector3(0, 0.1f, 0.3f), new Vector3(0.75f, 0.6f, 0.8f), headC);       // heavy angular plates
            B(m.head, new Vector3(0, -0.12f, 0.8f), new Vector3(0.6f, 0.3f, 0.6f), headC);      // snout
            B(m.head, new Vector3(0, -0.3f, 0.7f), new Vector3(0.55f, 0.12f, 0.6f), C("5a2e1a"));// jaw
            foreach (float s in new float[] { -0.22f, 0.22f })
            {
                // The two horns get opposite Z tilts, 15° either way, so they splay symmetrically.
                B(m.head, new Vector3(s, 0.55f, 0.05f), new Vector3(0.12f, 0.55f, 0.12f), C("8a466a")).transform.localRotation = Quaternion.Euler(-35, 0, s > 0 ? -15 : 15); // horns
                B(m.head, new Vector3(s, 0.22f, 0.62f), new Vector3(0.14f, 0.10f, 0.04f), C("ffe24a"), true); // slit eyes
            }
            // spine spikes along the back
            for (int i = 0; i < 6; i++)
            {
                B(m.torso, new Vector3(0, 0.62f, 0.9f - i * 0.38f), new Vector3(0.12f, 0.3f, 0.18f), d.color2, true);
            }
            // wings: shoulder arches + membrane panels
            m.wingL = P(m.torso, new Vector3(-0.6f, 0.5f, 0.3f), "WingL");
            m.wingR = P(m.torso, new Vector3(0.6f, 0.5f, 0.3f), "WingR");
            foreach (var wing in new[] { m.wingL, m.wingR })
            {
                float s = (wing == m.wingL) ? -1 : 1;
                // The wing arm is 2.4 long and centred 1.2 out, so it starts at the pivot and runs
                // outward on its side.
                B(wing, new Vector3(s * 1.2f, 0.1f, 0), new Vector3(2.4f, 0.12f, 0.2f), d.color);      // shoulder arm
                B(wing, new Vector3(s * 1.1f, 0.05f, -0.6f), new Vector3(2.0f, 0.06f, 1.1f), C(""));    // membrane
                B(wing, new Vector3(s * 1.1f, 0.06f, -0.6f), new Vector3(1.6f, 0.06f, 0.08f), d.color2, true); // glowing rib
            }
            // tail: four tapering segments behind the rump, red-hot tip
            m.tail = P(m.torso, new Vector3(0, 0.10f, -1.3f), "Tail");
            for (int i = 0; i < 4; i++)
            {
                // Segment centres fall at z -0.45, -1.05, -1.65 and -2.25, each 0.05 lower than
                // the last. Widths shrink 0.5, 0.41, 0.32, 0.23 and heights 0.45, 0.38, 0.31,
                // 0.24. Even segments use d.color.
                B(m.tail, new Vector3(0, -0.05f * i, -0.45f - i * 0.6f), new Vector3(0.5f - i * 0.09f, 0.45f - i * 0.07f, 0.65f), (i % 2 == 0) ? d.color : C("5a2e1a"));
            }
            B(m.tail, new Vector3(0, -0.1f, -2.9f), new Vector3(0.5f, 0.1f, 0.4f), d.color2, true); // fiery tip
            return m;
        }

        // A box placed at a local offset and turned by euler angles; B() without the rotation.
        static GameObject BR(Transform t, Vector3 pos, Vector3 size, Color c,
                             float rx, float ry = 0f, float rz = 0f, bool glow = false)
        {
            var o = B(t, pos, size, c, glow);
            // This assigns the rotation outright, replacing whatever localRotation the object had
            // after B. Unity's Euler applies Z, then X, then Y.
            o.transform.localRotation = Quaternion.Euler(rx, ry, rz);
            return o;
        }

        // A human skull scaled by s: braincase, brow ridge, eye holes with glowing points,
        // cheeks, nose hole, jaw and a few teeth.
        static void Skull(Transform h, float s, Color bone, Color eye, Vector3 at)
        {
            var hole = Hole;
            var dark = Color.Lerp(bone, Color.black, 0.22f);
            // Every offset and size is multiplied by s, but at is not. At s 0.5 the braincase is
            // 0.18 by 0.16 by 0.19, centred at at + (0, 0.01, -0.01).
            B(h, at + new Vector3(0, 0.02f, -0.02f) * s, new Vector3(0.36f, 0.32f, 0.38f) * s, bone);           // braincase
            B(h, at + new Vector3(0, 0.17f, -0.04f) * s, new Vector3(0.32f, 0.06f, 0.32f) * s, Color.Lerp(bone, Color.white, 0.15f));
            foreach (float sy in new float[] { -1, 1 })
            {
                // At scale 1 the braincase front is at z 0.17. The holes span 0.165 to 0.195 and
                // the glowing points 0.19 to 0.2, so each point sits in front of its hole.
                B(h, at + new Vector3(sy * 0.085f, 0.03f, 0.18f) * s, new Vector3(0.11f, 0.10f, 0.03f) * s, hole);
                B(h, at + new Vector3(sy * 0.085f, 0.03f, 0.195f) * s, new Vector3(0.045f, 0.045f, 0.01f) * s, eye, true);
                B(h, at + new Vector3(sy * 0.15f, -0.06f, 0.15f) * s, new Vector3(0.07f, 0.06f, 0.08f) * s, dark);         // cheek
            }
            B(h, at + new Vector3(0, -0.06f, 0.19f) * s, new Vector3(0.05f, 0.06f, 0.02f) * s, hole);          // nose
            B(h, at + new Vector3(0, -0.17f, 0.04f) * s, new Vector3(0.26f, 0.07f, 0.26f) * s, dark);          // jaw
            // ti from -2 to 2 gives five teeth from x -0.09 to 0.09, times s.
            for (int ti = -2; ti <= 2; ti++)                                                                   // teeth
                B(h, at + new Vector3(ti * 0.045f, -0.12f, 0.17f) * s, new Vector3(0.028f, 0.045f, 0.02f) * s, Color.Lerp(bone, Color.white, 0.3f));
        }

        // ---------- Crypt bones (skeleton warrior with shield and sword, or hooded archer with bow) ----------
        static CharacterModel CryptBones(Transform root, MonsterDef d, bool archer)
        {
            // archer picks between the two outfits and weapons. The skeleton body, limbs and skull
            // are shared.
            var m = Skeleton(root, 0.98f);
            var bone = d.color;
            var dark = Color.Lerp(bone, Color.black, 0.25f);
            var chest = m.torso;
            // pelvis and loincloth
            B(m.hips, new Vector3(0, 0, 0), new Vector3(0.36f, 0.12f, 0.2f), dark);
            var cloth = archer ? d.color2 : C("");
            B(m.hips, new Vector3(0, -0.14f, 0.11f), new Vector3(0.24f, 0.26f, 0.03f), cloth);
            B(m.hips, new Vector3(0.05f, -0.3f, 0.11f), new Vector3(0.1f, 0.08f, 0.03f), cloth);
            // The back flap is the cloth colour taken 20% toward black.
            B(m.hips, new Vector3(0, -0.12f, -0.11f), new Vector3(0.28f, 0.22f, 0.03f), Color.Lerp(cloth, Color.black, 0.2f));
            // spine and ribcage
            B(chest, new Vector3(0, 0.28f, -0.07f), new Vector3(0.08f, 0.56f, 0.08f), dark);
            for (int i = 0; i < 4; i++)
            {
                float y = 0.26f + i * 0.085f;
                // The width peaks in the middle two ribs: i 0 and 3 give 0.34, and i 1 and 2 give
                // 0.38. Ribs sit at y 0.26 to 0.515.
                float w = 0.4f - Mathf.Abs(i - 1.5f) * 0.04f;
                B(chest, new Vector3(0, y, 0.1f), new Vector3(w, 0.04f, 0.035f), bone);
                // The side bones sit at ±w/2 and reach 0.2 back from z 0.11 to -0.09, closing each
                // rib toward the spine.
                foreach (float s in new float[] { -1, 1 })
                    B(chest, new Vector3(s * w * 0.5f, y, 0.01f), new Vector3(0.035f, 0.04f, 0.2f), bone);
            }
            B(chest, new Vector3(0, 0.36f, 0.12f), new Vector3(0.06f, 0.3f, 0.03f), bone);     // sternum
            B(chest, new Vector3(0, 0.62f, -0.02f), new Vector3(0.5f, 0.06f, 0.16f), bone);    // clavicles
            B(chest, new Vector3(0, 0.08f, -0.05f), new Vector3(0.1f, 0.14f, 0.1f), dark);     // lower vertebrae
            m.head.localPosition = new Vector3(0, 0.82f, 0.02f);
            // The skull's eye points take d.fx, the same colour as the archer's fletchings and
            // bowstring.
            Skull(m.head, 1f, bone, d.fx, Vector3.zero);
            if (archer)
            {
                // hood
                B(m.head, new Vector3(0, 0.08f, -0.04f), new Vector3(0.44f, 0.42f, 0.42f), d.color2);
                B(m.head, new Vector3(0, 0.26f, -0.08f), new Vector3(0.36f, 0.12f, 0.36f), d.color2);
                B(m.head, new Vector3(0, 0.31f, -0.24f), new Vector3(0.14f, 0.1f, 0.16f), Color.Lerp(d.color2, Color.black, 0.2f));
                foreach (float s in new float[] { -1, 1 })
                    B(m.head, new Vector3(s * 0.2f, -0.06f, 0.08f), new Vector3(0.04f, 0.32f, 0.26f), d.color2);
                // ragged cape strips
                for (int i = 0; i < 4; i++)
                    B(chest, new Vector3(-0.15f + i * 0.1f, 0.18f - (i % 2) * 0.12f, -0.16f), new Vector3(0.1f, 0.85f - (i % 2) * 0.25f, 0.03f), Color.Lerp(d.color2, Color.black, 0.1f * i));
                // quiver with glowing fletchings
                BR(chest, new Vector3(0.12f, 0.42f, -0.2f), new Vector3(0.14f, 0.5f, 0.12f), C("4a3020"), 0, 0, -18);
                for (int i = 0; i < 3; i++)
                {
                    BR(chest, new Vector3(0.2f + i * 0.03f, 0.74f, -0.2f), new Vector3(0.02f, 0.18f, 0.02f), C(""), 0, 0, -18);
                    BR(chest, new Vector3(0.22f + i * 0.03f, 0.84f, -0.2f), new Vector3(0.05f, 0.06f, 0.015f), d.fx, 0, 0, -18, true);
                }
            }
            else
            {
                // helmet with a crest and a pauldron on the sword arm
                var helmet = C(""); var trim = C("");
                B(m.head, new Vector3(0, 0.18f, -0.03f), new Vector3(0.42f, 0.14f, 0.42f), helmet);
                B(m.head, new Vector3(0.1f, 0.2f, 0.1f), new Vector3(0.12f, 0.06f, 0.2f), trim);
                B(m.head, new Vector3(0, 0.12f, 0.2f), new Vector3(0.4f, 0.04f, 0.04f), Color.Lerp(helmet, Color.white, 0.15f));
                foreach (float s in new float[] { -1, 1 })
                    B(m.head, new Vector3(s * 0.2f, -0.02f, 0.06f), new Vector3(0.04f, 0.22f, 0.18f), helmet);
                // The five crest blocks run from z 0.14 back to -0.18. Only the middle one is
                // raised 0.04.
                for (int i = 0; i < 5; i++)
                    B(m.head, new Vector3(0, 0.3f + (i == 2 ? 0.04f : 0f), 0.14f - i * 0.08f), new Vector3(0.05f, 0.14f, 0.08f), d.color2);
                // Only armR gets the pauldron, on the sword side.
                BR(m.armR, new Vector3(0.04f, 0.04f, 0), new Vector3(0.24f, 0.1f, 0.26f), helmet, 0, 0, -14);
                B(m.armR, new Vector3(0.06f, 0.1f, 0.05f), new Vector3(0.08f, 0.04f, 0.08f), trim);
            }

            // arms: upper arm, elbow, the two forearm bones
            m.armL.localPosition = new Vector3(-0.27f, 0.58f, 0);
            m.armR.localPosition = new Vector3(0.27f, 0.58f, 0);
            // Both arms get identical parts with no mirroring, so the two forearm bones sit at the
            // same x offsets on each side.
            foreach (var arm in new[] { m.armL, m.armR })
            {
                B(arm, new Vector3(0, -0.15f, 0), new Vector3(0.07f, 0.3f, 0.07f), bone);
                B(arm, new Vector3(0, -0.31f, 0), new Vector3(0.1f, 0.06f, 0.1f), dark);
                B(arm, new Vector3(-0.02f, -0.46f, 0), new Vector3(0.045f, 0.27f, 0.045f), bone);
                B(arm, new Vector3(0.025f, -0.46f, 0), new Vector3(0.04f, 0.27f, 0.04f), dark);
            }
            // The forearm bones end at y -0.595, so the hands at -0.62 hang just below them.
            m.handL.localPosition = new Vector3(0, -0.62f, 0);
            m.handR.localPosition = new Vector3(0, -0.62f, 0);
            foreach (var hand in new[] { m.handL, m.handR })
            {
                B(hand, Vector3.zero, new Vector3(0.1f, 0.06f, 0.1f), bone);
                for (int f = -1; f <= 1; f++)
                    B(hand, new Vector3(f * 0.03f, -0.06f, 0.03f), new Vector3(0.02f, 0.07f, 0.02f), dark);
            }
            // legs: femur, knee, shin, foot
            m.legL.localPosition = new Vector3(-0.11f, 0, 0);
            m.legR.localPosition = new Vector3(0.11f, 0, 0);
            foreach (var leg in new[] { m.legL, m.legR })
            {
                // The femur spans -0.01 to -0.43 with the knee at -0.45 and the shin from -0.47 to
                // -0.89. The foot at -0.92 is pushed 0.05 forward.
                B(leg, new Vector3(0, -0.22f, 0), new Vector3(0.08f, 0.42f, 0.08f), bone);
                B(leg, new Vector3(0, -0.45f, 0.01f), new Vector3(0.11f, 0.08f, 0.11f), dark);
                B(leg, new Vector3(0, -0.68f, 0), new Vector3(0.06f, 0.42f, 0.06f), bone);
                B(leg, new Vector3(0, -0.92f, 0.05f), new Vector3(0.12f, 0.05f, 0.24f), dark);
            }

            // The socket is used only by the sword branch; the bow hangs from handL instead.
            var socket = m.weaponSocket;
            if (archer)
            {
                // a bow of bone segments with a glowing string
                var bow = P(m.handL, new Vector3(0, -0.02f, 0.05f), "Bow");
                for (int i = -3; i <= 3; i++)
                {
                    float y = i * 0.13f;
                    // The bend is 0.12 - i²·0.012, giving 0.12, 0.108, 0.072 and 0.012 for |i| = 0
                    // to 3, so the middle bulges forward. The -i·6° tilt turns the end segments
                    // ±18°. In C# -1 % 2 is -1, so negative odd i still picks dark.
                    float bend = 0.12f - Mathf.Abs(i) * Mathf.Abs(i) * 0.012f;
                    BR(bow, new Vector3(0, y, bend), new Vector3(0.05f, 0.15f, 0.05f), (i % 2 == 0) ? bone : dark, -i * 6f, 0, 0);
                }
                // The string spans ±0.41 in y, and the knobs at ±0.44 cap it.
                B(bow, new Vector3(0, 0, 0), new Vector3(0.012f, 0.82f, 0.012f), d.fx, true);
                B(bow, new Vector3(0, 0.44f, 0.06f), new Vector3(0.07f, 0.07f, 0.07f), dark);
                B(bow, new Vector3(0, -0.44f, 0.06f), new Vector3(0.07f, 0.07f, 0.07f), dark);
            }
            else
            {
                // round wooden shield with a rim and a small skull emblem
                var shield = P(m.handL, new Vector3(-0.09f, 0.05f, 0.06f), "Shield");
                var wood = C("4a3428");
                // Two crossed slabs and a slightly thicker 0.5 square give a rough round outline.
                B(shield, Vector3.zero, new Vector3(0.06f, 0.56f, 0.4f), wood);
                B(shield, Vector3.zero, new Vector3(0.06f, 0.4f, 0.56f), wood);
                B(shield, Vector3.zero, new Vector3(0.065f, 0.5f, 0.5f), Color.Lerp(wood, Color.black, 0.15f));
                foreach (var at in new[] { new Vector3(0, 0.27f, 0), new Vector3(0, -0.27f, 0), new Vector3(0, 0, 0.27f), new Vector3(0, 0, -0.27f) })
                    B(shield, at, new Vector3(0.07f, at.y != 0 ? 0.04f : 0.3f, at.z != 0 ? 0.04f : 0.3f), C(""));
                // The shield's outer face is at x -0.0325. The emblem, spanning -0.05 to -0.03,
                // stands just out from it, and its holes at -0.045 stand a little further.
                B(shield, new Vector3(-0.04f, 0.04f, 0), new Vector3(0.02f, 0.14f, 0.13f), Bone);
                B(shield, new Vector3(-0.045f, 0.06f, 0.035f), new Vector3(0.01f, 0.03f, 0.03f), Hole);
                B(shield, new Vector3(-0.045f, 0.06f, -0.035f), new Vector3(0.01f, 0.03f, 0.03f), Hole);
                B(shield, new Vector3(-0.04f, -0.06f, 0), new Vector3(0.02f, 0.04f, 0.08f), Bone);
                // notched old sword: grip, guard, blade, tip
                B(socket, new Vector3(0, 0, 0.05f), new Vector3(0.05f, 0.05f, 0.2f), C(""));
                B(socket, new Vector3(0, 0, 0.17f), new Vector3(0.05f, 0.24f, 0.06f), C(""));
                B(socket, new Vector3(0, 0, 0.62f), new Vector3(0.035f, 0.1f, 0.86f), C(""));
                B(socket, new Vector3(0, 0, 1.07f), new Vector3(0.03f, 0.06f, 0.08f), C(""));
                // The three Hole parts sit on the blade's top edge (y 0.045 against its
                // half-height of 0.05) at z 0.35, 0.59 and 0.83.
                for (int i = 0; i < 3; i++)
                    B(socket, new Vector3(0, 0.045f, 0.35f + i * 0.24f), new Vector3(0.04f, 0.03f, 0.06f), Hole);
                B(socket, new Vector3(0.02f, -0.02f, 0.5f), new Vector3(0.01f, 0.05f, 0.14f), C(""));
            }
            return m;
        }
    }
}
