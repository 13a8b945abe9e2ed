/*
 * Builds a monster's body as glowing or plain boxes and pivots hung on a shared skeleton model.
 * Build is the entry point. It sets the static Sculpt.Detailed flag and raises CharMerge.suspend,
 * then tries the elf-valley and summon builders before falling back to a per-model switch. It then
 * runs corruption and sculpt passes, adds zone, look and elite extras, and applies the def's scale
 * last. The builders here (eye-bat, yeti, Goro) place boxes through B and pivots through P. They
 * read Sculpt.Detailed while Build's try block is running, and the finally block clears the flag.
 */
using UnityEngine;
using Color = UnityEngine.Color;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // Floating eye-bat: one big eye on a round body, small eyes around it, membrane wings and dangling tentacles.
        static CharacterModel EyeBatS(Transform root, MonsterDef d)
        {
            // Starts from the shared skeleton so the model already has torso, head, arm and leg
            // pivots, which the code below repositions and dresses with boxes.
            var m = Skeleton(root, 1.1f);
            m.floatBob = 0.25f;
            Transform body = m.torso;
            // The body shades derive from the def's colour, so every eye-bat tint follows d.color.
            // fleshD keeps 60% of flesh: flesh (0.5, 0.2, 0.4) gives fleshD (0.3, 0.12, 0.24).
            Color flesh = Color.Lerp(d.color, C("2a1426"), 0.55f);
            Color fleshD = Color.Lerp(flesh, Color.black, 0.4f);
            Color fleshL = Color.Lerp(flesh, C(""), 0.35f);
            Color sclera = C("");
            Color vein = C("c0283a");
            Color iris = d.fx;
            Color bone = C("");

            // ---- body ----
            B(body, new Vector3(0, 0.3f, 0), new Vector3(0.9f, 0.82f, 0.86f), flesh, false);
            // The layered boxes share a centre at y 0.3 but differ in proportions, so together
            // they give a rounded silhouette with darker and lighter bands. The first box is 0.86
            // deep, so its front face sits at z 0.43, where the big eye starts.
            B(body, new Vector3(0, 0.3f, -0.02f), new Vector3(0.78f, 0.96f, 0.76f), fleshD, false);
            B(body, new Vector3(0, 0.3f, 0), new Vector3(1f, 0.62f, 0.7f), fleshL, false);
            B(body, new Vector3(0, 0.74f, -0.05f), new Vector3(0.62f, 0.14f, 0.62f), fleshD, false);
            // ---- big eye ----
            B(body, new Vector3(0, 0.32f, 0.43f), new Vector3(0.62f, 0.56f, 0.06f), sclera, false);
            // Two crossed sclera boxes (0.62 by 0.56 and 0.52 by 0.66) form a rough disc. The
            // second one's front face ends at z 0.47, the depth where the veins are drawn.
            B(body, new Vector3(0, 0.32f, 0.45f), new Vector3(0.52f, 0.66f, 0.04f), sclera, false);
            // Each pair runs from the eye's rim toward its centre, so the four veins point inward
            // from different corners.
            foreach (var v in new (Vector3 from, Vector3 to)[]
            {
                (new Vector3(-0.3f, 0.48f, 0.47f), new Vector3(-0.14f, 0.38f, 0.47f)),
                (new Vector3(0.3f, 0.16f, 0.47f), new Vector3(0.12f, 0.24f, 0.47f)),
                (new Vector3(-0.28f, 0.14f, 0.47f), new Vector3(-0.15f, 0.22f, 0.47f)),
                (new Vector3(0.26f, 0.52f, 0.47f), new Vector3(0.13f, 0.43f, 0.47f)),
            })
                Vein(body, v.from, v.to, 0.022f, vein);   // bloodshot veins
            // Every eye layer sits a little further forward so it draws over the one behind. The
            // iris reaches z 0.485, the pupil 0.494 and the glint 0.497.
            B(body, new Vector3(0, 0.32f, 0.475f), new Vector3(0.3f, 0.34f, 0.02f), iris, true);
            // A second iris square turned 45 degrees over the first gives an eight-pointed iris
            // outline.
            B(body, new Vector3(0, 0.32f, 0.475f), new Vector3(0.3f, 0.3f, 0.02f), iris, true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            B(body, new Vector3(0, 0.32f, 0.488f), new Vector3(0.05f, 0.26f, 0.012f), C("0a0408"), false);   // slit pupil
            B(body, new Vector3(-0.07f, 0.4f, 0.492f), new Vector3(0.05f, 0.05f, 0.01f), Color.white, true); // glint
            // The eye boxes are children of body, not of m.head, so this only places the head
            // pivot at the eye centre and does not carry them.
            m.head.localPosition = new Vector3(0, 0.32f, 0.45f);
            // lids
            B(body, new Vector3(0, 0.62f, 0.44f), new Vector3(0.7f, 0.12f, 0.1f), fleshD, false).transform.localRotation = Quaternion.Euler(-12, 0, 0);
            // The upper and lower lids sit above (y 0.62) and below (y 0.03) the eye and tilt 12
            // degrees in opposite directions about X.
            B(body, new Vector3(0, 0.03f, 0.44f), new Vector3(0.66f, 0.1f, 0.1f), fleshD, false).transform.localRotation = Quaternion.Euler(12, 0, 0);
            // ring of spikes around the eye
            for (int i = 0; i < 12; i++)
            {
                // The twelve spikes step 30 degrees around an ellipse with radii 0.37 and 0.35,
                // centred on the eye at y 0.32.
                float a = i / 12f * Mathf.PI * 2f;
                Vector3 pos = new Vector3(Mathf.Cos(a) * 0.37f, 0.32f + Mathf.Sin(a) * 0.35f, 0.47f);
                var spike = B(body, pos, new Vector3(0.05f, 0.11f, 0.05f), bone, false);
                // Turning by a+90 degrees lines the box's long Y side up with the radius. For i =
                // 3, a is 90 degrees, the box turns 180 degrees, and it first sits at (0, 0.67,
                // 0.47).
                spike.transform.localRotation = Quaternion.Euler(0, 0, a * Mathf.Rad2Deg + 90f);
                // This overrides the position given to B, pulling each spike 0.04 toward the eye's
                // centre. The i = 3 spike ends at (0, 0.63, 0.47).
                spike.transform.localPosition = pos - new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * 0.04f;
            }
            // small eyes around the body
            foreach (Vector3 p in new[] { new Vector3(0.38f, 0.62f, 0.25f), new Vector3(-0.42f, 0.55f, 0.18f), new Vector3(0.46f, 0.12f, 0.12f), new Vector3(-0.36f, 0.05f, 0.3f), new Vector3(0.05f, 0.78f, 0.22f) })
            {
                // n points from the body centre (0, 0.3, 0) to the small eye, so each eye faces
                // outward. For p = (0.05, 0.78, 0.22), n ≈ (0.094, 0.905, 0.415).
                Vector3 n = new Vector3(p.x, p.y - 0.3f, p.z).normalized;
                B(body, p, new Vector3(0.12f, 0.12f, 0.04f), sclera, false).transform.localRotation = Quaternion.LookRotation(n);
                // The iris is pushed 0.025 along n so it sits in front of its 0.04-deep sclera.
                B(body, p + n * 0.025f, new Vector3(0.06f, 0.06f, 0.02f), iris, true).transform.localRotation = Quaternion.LookRotation(n);
            }
            Cr(body, new Vector3(0, 0.62f, -0.36f), 0.36f, 0.11f, new Vector3(-50, 0, 0), null, null);
            Cr(body, new Vector3(0.22f, 0.5f, -0.38f), 0.26f, 0.08f, new Vector3(-60, 0, -25), null, null);
            Cr(body, new Vector3(-0.22f, 0.46f, -0.38f), 0.24f, 0.08f, new Vector3(-62, 0, 25), null, null);
            // sp gives three bone spikes at x −0.2, 0 and 0.2. Each tilts 20 degrees back, and the
            // outer two splay 20 degrees sideways.
            for (int sp = -1; sp <= 1; sp++)
                B(body, new Vector3(sp * 0.2f, 0.84f, -0.02f), new Vector3(0.06f, 0.2f, 0.06f), bone, false).transform.localRotation = Quaternion.Euler(-20, 0, sp * 20);

            // ---- wings on the arm pivots ----
            m.armL.localPosition = new Vector3(-0.42f, 0.5f, -0.1f);
            // The wing boxes are parented to these arm pivots, so anything that rotates the arms
            // moves the wings with them.
            m.armR.localPosition = new Vector3(0.42f, 0.5f, -0.1f);
            Color memA = C("2a1030");
            Color memB = C("");
            foreach (Transform arm in new[] { m.armL, m.armR })
            {
                // sd mirrors every x offset and Z angle, so the left wing is the mirror image of
                // the right.
                float sd = arm == m.armL ? -1f : 1f;
                B(arm, new Vector3(sd * 0.18f, 0.08f, 0), new Vector3(0.34f, 0.05f, 0.05f), bone, false).transform.localRotation = Quaternion.Euler(0, 0, sd * 20);
                for (int f = 0; f < 3; f++)
                {
                    // The fingers fan to −10, −38 and −66 degrees on the right wing, and the sign
                    // flips on the left.
                    float ang = sd * (-10f - f * 28f);
                    Vector3 knuckle = new Vector3(sd * 0.34f, 0.14f, 0);
                    // Each 0.4-long finger bone is centred 0.2 along its rotated direction, so one
                    // end meets the knuckle.
                    B(arm, knuckle + Quaternion.Euler(0, 0, ang) * new Vector3(sd * 0.2f, 0, 0), new Vector3(0.4f, 0.03f, 0.03f), bone, false).transform.localRotation = Quaternion.Euler(0, 0, ang);
                    // Each membrane turns a further 14 degrees down from its finger and drops 0.05
                    // below it. The colours alternate by f's parity: fingers 0 and 2 get memA,
                    // finger 1 gets memB.
                    B(arm, knuckle + Quaternion.Euler(0, 0, ang - sd * 14f) * new Vector3(sd * 0.17f, 0, 0) + new Vector3(0, -0.05f, 0), new Vector3(0.34f, 0.13f, 0.02f), (f & 1) == 0 ? memA : memB, false).transform.localRotation = Quaternion.Euler(0, 0, ang - sd * 14f);
                }
                B(arm, new Vector3(sd * 0.34f, 0.18f, 0.02f), new Vector3(0.05f, 0.08f, 0.05f), bone, false).transform.localRotation = Quaternion.Euler(0, 0, -sd * 30);
                Vein(arm, new Vector3(sd * 0.1f, 0.06f, 0.02f), new Vector3(sd * 0.42f, -0.02f, 0.02f), 0.015f, UdVein);
            }
            // ---- tentacles below ----
            for (int t = 0; t < 5; t++)
            {
                // The five tentacles spread 72 degrees apart, offset by 0.3 radians, on an ellipse
                // of 0.24 by 0.22 under the body.
                float ta = t / 5f * Mathf.PI * 2f + 0.3f;
                // Each tentacle has its own pivot, so the three segments move together. The tilt
                // of up to 22 degrees about X and Z depends on the angle, so each tentacle leans a
                // different way.
                Transform ten = P(body, new Vector3(Mathf.Cos(ta) * 0.24f, -0.08f, Mathf.Sin(ta) * 0.22f), "Tentaculo");
                ten.localRotation = Quaternion.Euler(Mathf.Sin(ta) * 22f, 0, Mathf.Cos(ta) * 22f);
                // The segments chain downward. The first spans y 0 to −0.3, then a thinner piece
                // follows at −0.38, then a bone tip at −0.5.
                B(ten, new Vector3(0, -0.15f, 0), new Vector3(0.09f, 0.3f, 0.09f), flesh, false);
                B(ten, new Vector3(0, -0.38f, 0.02f), new Vector3(0.06f, 0.2f, 0.06f), fleshD, false).transform.localRotation = Quaternion.Euler(12, 0, 0);
                B(ten, new Vector3(0, -0.5f, 0.06f), new Vector3(0.03f, 0.08f, 0.05f), bone, false).transform.localRotation = Quaternion.Euler(50, 0, 0);
            }
            return m;
        }

        static Color C(string h) { return VoxelFactory.Hex(h); }
        /// <summary>
        /// Every call in this file leaves softColor at its default of true, so none of these boxes
        /// gets the extra child.
        /// </summary>
        static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false, bool softColor = true)
        {
            var go = VoxelFactory.Cube(p, pos, size, c, glow, false, true, "v");
            // softColor false: a caixa guarda a cor exata (o passe de esculpir pula caixas com filho)
            if (!softColor) new GameObject("Nitido").transform.SetParent(go.transform, false);
            return go;
        }
        /// <summary>
        /// Thin wrapper so the builders can create named pivots with a short call.
        /// </summary>
        static Transform P(Transform p, Vector3 pos, string n) { return VoxelFactory.Pivot(p, pos, n); }

        // Build from MonsterDef. Falls back to Humanoid for unlisted models.
        public static CharacterModel Build(Transform root, MonsterDef d)
        {
            // Models whose enum value is 54 or higher never get the detailed sculpt. Below that, a
            // listed model, a boss or a scale of 1.6 or more turns it on. A non-boss Yeti at scale
            // 1.6 qualifies, but one at 1.59 does not.
            Sculpt.Detailed = (int)d.model < 54 && (d.model == MModel.Frog
                || d.model == MModel.Dragon || d.model == MModel.Mushroom || d.boss
                || d.scale >= 1.6f || d.model == MModel.Wolf || d.model == MModel.Boar
                || d.model == MModel.Treant); // detailed hi-poly sculpt builds
            // looks 5-6 always get the detailed sculpt
            if (d.look >= 5 && d.look <= 6 && (int)d.model < 54) Sculpt.Detailed = true;
            // suspend is raised before any builder runs and lowered in the finally block, so the
            // count is restored even if a builder throws. Sculpt.Detailed is static and is read by
            // the builders and the sculpt pass, so the same finally block clears it.
            CharMerge.suspend++;
            CharacterModel cm;
            try
            {
                // elf-valley creatures and summons get bespoke builds
                var sum = ElfValleyModel(root, d) ?? SummonModel(root, d);
                bool isSummon = IsSummonLook(d);
                if (sum != null)
                {
                    cm = sum;
                }
                else
                {
                    // Some models branch on look: wolf look 1, imp look 2, goblin look 3, and look
                    // 7 for ice spirit, crab and fire elemental. Goblin saves Sculpt.Light, sets
                    // it to the opposite of Detailed, and restores it in a finally block. Kraken
                    // and GhostShip get a bare skeleton with blob set. Unlisted models go to
                    // FunModel when their value is 54 or more, and to Humanoid otherwise.
                    switch (d.model) { case MModel.Blob: cm = Sculpt.Detailed ? BlobS(root, d, false) : Blob(root, d, false); break; case MModel.Mushroom: cm = BlobS(root, d, true); break; case MModel.Boar: cm = Sculpt.Detailed ? BoarS(root, d) : Quad(root, d, 1.5f, 0.9f, 0.8f, 0.5f); break; case MModel.Wolf: cm = d.look == 1 ? IceWolfS(root, d) : (Sculpt.Detailed ? WolfS(root, d) : Quad(root, d, 1.6f, 0.7f, 0.7f, 0.75f)); break; case MModel.Frostan: cm = Frostan(root, d); break; case MModel.Icenus: cm = Icenus(root, d); break; case MModel.FrostKing: cm = FrostKing(root, d); break; case MModel.Scorpion: cm = ScorpionS(root, d); break; case MModel.Frog: cm = FrogS(root, d); break; case MModel.Dragon: cm = DragonS(root, d); break; case MModel.Goblin: { if (d.look == 3) { cm = WarlockS(root, d); break; } bool _lt = Sculpt.Light; Sculpt.Light = !Sculpt.Detailed; try { cm = GoblinS(root, d); } finally { Sculpt.Light = _lt; } break; } case MModel.Dummy: cm = Dummy(root, d); break; case MModel.IceSpirit: cm = d.look == 7 ? SimumS(root, d) : WispSpirit(root, d); break; case MModel.Sentinel: cm = Spirit(root, d); break; case MModel.Golem: cm = GolemS(root, d); break; case MModel.Yeti: cm = YetiBeast(root, d); break; case MModel.Goro: cm = Goro(root, d); break; case MModel.Puff: cm = Puff(root, d); break; case MModel.Treant: cm = TreantS(root, d); break; case MModel.Eye: cm = EyeBatS(root, d); break; case MModel.Mimic: cm = Mimic(root, d); break; case MModel.Cactus: cm = Cactus(root, d); break; case MModel.Dew: cm = Dew(root, d); break; case MModel.Corrupted: cm = VoidHorror(root, d); break; case MModel.Spider: cm = SpiderS(root, d); break; case MModel.Worm: cm = Worm(root, d); break; case MModel.Plant: cm = Plant(root, d); break; case MModel.Crab: cm = d.look == 7 ? ScarabS(root, d) : Crab(root, d); break; case MModel.Imp: cm = d.look == 2 ? FairyS(root, d) : Imp(root, d); break; case MModel.Shark: cm = Shark(root, d); break; case MModel.Angler: cm = Angler(root, d); break; case MModel.Jelly: cm = Jelly(root, d); break; case MModel.Eel: cm = Eel(root, d); break; case MModel.Turtle: cm = Turtle(root, d); break; case MModel.CryptBones: cm = CryptBones(root, d, false); break; case MModel.CryptArcher: cm = CryptBones(root, d, true); break; case MModel.Ghoul: cm = Ghoul(root, d); break; case MModel.Rotter: cm = Rotter(root, d); break; case MModel.Abomination: cm = Abomination(root, d); break; case MModel.Wraith: cm = Wraith(root, d); break; case MModel.FireElemental: cm = d.look == 7 ? VidranteS(root, d) : FireElemental(root, d); break; case MModel.Necromancer: cm = Necromancer(root, d); break; case MModel.Kraken: case MModel.GhostShip: cm = Skeleton(root, 0f); cm.blob = true; break; case MModel.ColAqua: case MModel.ColBeast: case MModel.ColBird: case MModel.ColGolem: case MModel.ColTitan: cm = ColossusModel(root, d); break; default: cm = (int)d.model >= 54 ? FunModel(root, d) : Humanoid(root, d); break; }
                }
                // Undead and corrupted defs get the corruption pass on the finished model, before
                // the sculpt pass runs over it.
                if (!isSummon && (IsUndead(d.model) || d.corruptLook || d.corruptBoss || d.model == MModel.Corrupted)) CorruptUndead(cm, d);
                // Detailed mobs get the hi-poly sculpt (beveled volume, smooth shading,
                // detail props); plain skeletons and orcs get a lighter painted pass.
                if (!isSummon && Sculpt.Detailed && d.colossus < 0 && d.model != MModel.Kraken && d.model != MModel.GhostShip && d.model != MModel.Goblin && d.model != MModel.FireElemental && d.model != MModel.Spider && d.model != MModel.IceSpirit)
                    Sculpt.Sculptify(cm.root, "MB_" + d.name, 0.04f, true, false, null);
                else if (!isSummon && !Sculpt.Detailed && (d.model == MModel.Skeleton || d.model == MModel.Bones || d.model == MModel.Orc || d.model == MModel.CryptBones || d.model == MModel.CryptArcher))
                    Sculpt.Sculptify(cm.root, "MH_" + d.name, 0.03f, false, true, d.model == MModel.Orc ? OrcSkinPaint : (System.Func<string, UnityEngine.Color, UnityEngine.Vector3, System.Nullable<UnityEngine.Color>>)BonePaint);
            }
            finally { Sculpt.Detailed = false; CharMerge.suspend--; }
            // These extras run after the finally block, so Sculpt.Detailed is already false for
            // them.
            if (d.corruptLook || d.corruptBoss || d.model == MModel.Corrupted) DimensionalMark(cm, d);
            if (d.zone == Zone.Swamp && d.model == MModel.Mushroom) SwampMushroom(cm, d);
            if (d.zone == Zone.Swamp && d.model == MModel.Frog) SwampFrog(cm, d);
            // EmberJackal is also passed root, not just the model.
            if (d.look == 7 && d.model == MModel.Wolf) EmberJackal(root, cm, d);
            if (d.model == MModel.Corrupted)
            {
                // GlitchFx is added to the model root and given the def's fx and second colour.
                var gf = cm.root.gameObject.AddComponent<SelvaNex.GlitchFx>();
                gf.Init(cm, d.fx, d.color2);
            }
            // The elite aura is added before scaling, so its ring and crown are scaled together
            // with the rest of the body.
            if (d.elite) EliteAura(cm, d);
            // The uniform scale is applied last on the model root, so every box added above,
            // including the elite ring, grows by d.scale.
            cm.root.localScale = Vector3.one * d.scale;
            return cm;
        }

        /// <summary>
        /// Adds a spinning ground ring sized from the def's radius, plus a three-prong crown on the
        /// head pivot.
        /// </summary>
        static void EliteAura(CharacterModel m, MonsterDef d)
        {
            Transform ring = P(m.root, new Vector3(0, 0.06f, 0), "EliteRing");
            // The radius is divided by scale because Build scales the root afterwards, and the
            // scale is floored at 0.1 to avoid dividing by zero. With radius 0.8 and scale 2, 0.8
            // / 2 × 1.5 = 0.6 is raised to the 0.75 floor.
            float r = Mathf.Max(0.75f, d.radius / Mathf.Max(0.1f, d.scale) * 1.5f);
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                // Even-numbered boxes are white and odd ones use d.fx, and all of them glow.
                // Turning by −a about Y points each box's long X side along its radius.
                var b = B(ring, new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r), new Vector3(0.18f, 0.05f, 0.08f), i % 2 == 0 ? Color.white : d.fx, true);
                b.transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0);
            }
            // The Spinner turns the whole ring pivot about Y, carrying all twelve boxes.
            ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 50, 0);
            // crowned
            Transform crown = P(m.head, new Vector3(0, 0.62f, 0.05f), "EliteCrown");
            // The middle prong (i = 0) is taller, 0.22 against 0.14, and sits higher than the two
            // side prongs.
            for (int i = -1; i <= 1; i++)
                B(crown, new Vector3(i * 0.14f, i == 0 ? 0.08f : 0.03f, 0f), new Vector3(0.08f, i == 0 ? 0.22f : 0.14f, 0.08f), Color.white, true);
            // The band sits under the prongs, at y −0.04.
            B(crown, new Vector3(0, -0.04f, 0f), new Vector3(0.42f, 0.06f, 0.12f), C("ffb020"), true);
        }
        // Snow Yeti: hulking bipedal yeti with full arms, heavy paws and ice-shard horns.
        static CharacterModel YetiBeast(Transform root, MonsterDef d)
        {
            // Builds the yeti on the shared skeleton by moving its pivots and hanging YetiBox
            // pieces on each one.
            var m = Skeleton(root, 0.67080f);
            Color fur = d.color;
            // The two darker furs blend toward d.color2, by 30% and 55%. With color (1, 1, 1) and
            // color2 (0.5, 0.6, 0.8), furS is (0.85, 0.88, 0.94).
            Color furS = Color.Lerp(d.color, d.color2, 0.3f);
            Color furD = Color.Lerp(d.color, d.color2, 0.55f);
            Color claw = C("f0eadc");
            Color tooth = C("eef4fb");
            Color shard = C("cfe2f4");

            // ---- legs (pivot at the hips, downward segments + pads) ----
            m.legL.localPosition = new Vector3(-0.3f, 0, 0) * 0.78f;
            // The 0.78 factor scales only the pivot positions, not the YetiBox arguments. The legs
            // therefore sit at x ±0.234.
            m.legR.localPosition = new Vector3(0.3f, 0, 0) * 0.78f;
            // Both legs get identical boxes because every x offset is 0, so no mirroring is
            // needed.
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                YetiBox(leg, 0f, -0.36f, 0.0f, 0.46f, 0.74f, 0.48f, fur, false);    // leg
                YetiBox(leg, 0f, -0.80f, 0.10f, 0.48f, 0.13f, 0.66f, claw, false);    // paw pad
                YetiBox(leg, 0f, -0.20f, 0.08f, 0.50f, 0.20f, 0.46f, furS, false);  // hip fur hem
            }
            // ---- torso (wide barrel chest + belly) ----
            YetiBox(m.torso, 0f, 0.50f, 0f, 1.08f, 0.92f, 0.82f, fur, false);       // barrel chest
            YetiBox(m.torso, 0f, 0.42f, 0.40f, 0.7f, 0.66f, 0.06f, furS, false);  // pale belly tuft
            YetiBox(m.torso, 0f, 1.02f, -0.12f, 1.20f, 0.38f, 0.84f, fur, false);// broad shoulders
            YetiBox(m.torso, 0f, 1.20f, -0.20f, 0.80f, 0.18f, 0.60f, furD, false);// shoulder ruff
            // sd puts the deltoid pads and pelvis skirt on both sides of the torso.
            foreach (float sd in new[] { -1f, 1f })
            {
                YetiBox(m.torso, sd * 0.58f, 0.92f, 0.10f, 0.22f, 0.32f, 0.54f, furS, false);  // deltoid pad
                YetiBox(m.torso, sd * 0.50f, 0.12f, 0.05f, 0.20f, 0.20f, 0.70f, furS, false);  // pelvis skirt
            }
            // ---- head on a head pivot: beast snout + muzzle ----
            m.head.localPosition = new Vector3(0, 1.08f, 0.3f) * 0.78f;
            YetiBox(m.head, 0f, 0.16f, 0f, 0.66f, 0.58f, 0.58f, fur, false);        // skull
            YetiBox(m.head, 0f, 0.10f, 0.29f, 0.44f, 0.38f, 0.04f, claw, false); // muzzle plate (recessed > head.z 0.29)
            YetiBox(m.head, 0f, 0.28f, 0.31f, 0.50f, 0.09f, 0.06f, furD, false);   // snout brow
            // Both glints shift 0.02 toward −x, so unlike the sockets they are not mirrored.
            foreach (float ed in new[] { -0.11f, 0.11f })
            {
                YetiBox(m.head, ed, 0.17f, 0.315f, 0.09f, 0.06f, 0.02f, C("10141c"), false);      // black eye socket
                YetiBox(m.head, ed - 0.02f, 0.19f, 0.325f, 0.03f, 0.025f, 0.01f, d.fx, true);     // glowing glint
            }
            YetiBox(m.head, 0f, -0.01f, 0.315f, 0.24f, 0.08f, 0.02f, tooth, false);             // upper fang plate
            foreach (float fm in new[] { -0.07f, 0.07f })
                YetiBox(m.head, fm, -0.06f, 0.325f, 0.045f, 0.07f, 0.02f, Color.white, false); // pointed canines
            // ---- head horns (ice spurs, swept back) ----
            foreach (float hs in new[] { -1f, 1f })
            {
                // Each side gets two shards. The upper one sits further out and tilts more, by −35
                // and 45 degrees against −15 and 28, and hs flips the Z tilt per side.
                YetiBox(m.head, hs * 0.30f, 0.46f, -0.04f, 0.09f, 0.22f, 0.09f, shard, false)
                    .transform.localRotation = Quaternion.Euler(-15, 0, -hs * 28);
                YetiBox(m.head, hs * 0.38f, 0.60f, -0.10f, 0.06f, 0.14f, 0.06f, shard, false)
                    .transform.localRotation = Quaternion.Euler(-35, 0, -hs * 45);
            }

            // ---- arms (FULL: pivot at the shoulders, downward segments + heavy paws) ----
            m.armL.localPosition = new Vector3(-0.64f, 0.98f, 0.06f) * 0.78f;
            m.armR.localPosition = new Vector3(0.64f, 0.98f, 0.06f) * 0.78f;
            foreach (Transform arm in new[] { m.armL, m.armR })
            {
                YetiBox(arm, 0f, -0.34f, 0f, 0.38f, 0.72f, 0.42f, fur, false);      // arm
                YetiBox(arm, 0f, -0.84f, 0.02f, 0.36f, 0.42f, 0.40f, furS, false);  // elbow fur
                YetiBox(arm, 0f, -1.12f, 0.06f, 0.40f, 0.22f, 0.42f, claw, false);  // bear paw
                // Three claws per paw, at x −0.11, 0 and 0.11.
                for (int it = -1; it <= 1; it++)
                    YetiBox(arm, it * 0.11f, -1.26f, 0.2f, 0.06f, 0.09f, 0.06f, shard, false);// claws
            }
            // The hand pivots go to paw height, y −1.10 × 0.78 = −0.858, after the paw boxes are
            // placed.
            m.handR.localPosition = new Vector3(0, -1.10f, 0) * 0.78f;
            m.handL.localPosition = new Vector3(0, -1.10f, 0) * 0.78f;

            return m;
        }

        // Goro: a small blob body with eyes and a tongue on the front face. Names starting
        // with "Baro" carry a flame symbol; giants wear a tilted crown and a smaller flame.
        static CharacterModel Goro(Transform root, MonsterDef d)
        {
            // Starts from the plain blob model and decorates its torso. The front-face features
            // are placed at z 0.505.
            var m = Blob(root, d, false);
            Transform barrel = m.torso;
            // small eyes - low on the front face
            foreach (float ex in new[] { -0.33f, 0.33f })
                B(barrel, new Vector3(ex, 0.36f, 0.505f), new Vector3(0.14f, 0.07f, 0.02f), C("13101a"), false);
            // tongue
            B(barrel, new Vector3(0f, 0.30f, 0.505f), new Vector3(0.12f, 0.05f, 0.02f), C("e8748f"), false);
            // The three decorations are mutually exclusive. A "Baro" name prefix wins over giant,
            // and a null name is checked first, so it falls through to the giant or stem branch.
            if (d.name != null && d.name.StartsWith("Baro"))
            {   // fire symbol — tapering flame on top
                // The four flame boxes narrow upward from 0.36 to 0.08 and lighten in colour. All
                // of them hang on this pivot, so the Spinner turns them as one.
                Transform fl = P(barrel, new Vector3(0f, 0.88f, 0f), "Fire"); // pivot; the Spinner spins it
                B(fl, new Vector3(0, 0.12f, 0), new Vector3(0.36f, 0.26f, 0.36f), C("ff4f14"), true); // base
                B(fl, new Vector3(0.03f, 0.32f, 0), new Vector3(0.26f, 0.24f, 0.26f), C("ffb020"), true);
                B(fl, new Vector3(-0.03f, 0.50f, 0.02f), new Vector3(0.16f, 0.20f, 0.16f), C("ffe680"), true);
                B(fl, new Vector3(0.02f, 0.64f, 0), new Vector3(0.08f, 0.14f, 0.08f), C("fff0c0"), true); // tip
                fl.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 160, 0);
                fl.gameObject.AddComponent<EmberFx>().color = d.fx;
                // ey mirrors two slanted brow boxes over the face, each rotated ey × −15 degrees.
                foreach (float ey in new[] { -1f, 1f })
                    B(barrel, new Vector3(ey * 0.20f, 0.66f, 0.505f), new Vector3(0.18f, 0.05f, 0.02f), C("ff5a14"), false)
                        .transform.localRotation = Quaternion.Euler(0, 0, ey * -15);
                // Each variant sets its own head-pivot height: 0.72 here, 0.75 for giants, 0.7
                // otherwise.
                m.head.localPosition = new Vector3(0, 0.72f, 0); // face sits up top, level with the symbol
            }
            else if (d.giant)
            {   // giant: a tilted crown + a smaller flame on top
                Transform cr = P(barrel, new Vector3(0.12f, 0.88f, 0.05f), "Crown");
                cr.localRotation = Quaternion.Euler(0, 0, -12f);
                B(cr, Vector3.zero, new Vector3(0.46f, 0.10f, 0.40f), C("1e3a8a"), true);
                for (int i = 0; i < 4; i++)
                {
                    // Four crown prongs at 90-degree steps, offset 0.4 radians, on an ellipse of
                    // 0.18 by 0.16.
                    float a = i / 4f * Mathf.PI * 2f + 0.4f;
                    B(cr, new Vector3(Mathf.Cos(a) * 0.18f, 0.10f, Mathf.Sin(a) * 0.16f), new Vector3(0.08f, 0.16f, 0.08f), C("1e3a8a"), true);
                }
                B(cr, new Vector3(0, 0.06f, 0.20f), Vector3.one * 0.07f, C("60a5fa"), true); // front gem
                // The giant's flame sits opposite the crown (x −0.12 against 0.12), uses smaller
                // boxes, spins at 140 instead of 160, and gets no EmberFx.
                Transform fl = P(barrel, new Vector3(-0.12f, 0.9f, -0.05f), "Fire"); // pivot; the Spinner spins it
                B(fl, new Vector3(0, 0.12f, 0), new Vector3(0.30f, 0.24f, 0.30f), C("ff4f14"), true);
                B(fl, new Vector3(0.02f, 0.30f, 0), new Vector3(0.22f, 0.22f, 0.22f), C("ffb020"), true);
                B(fl, new Vector3(-0.03f, 0.46f, 0.02f), new Vector3(0.14f, 0.18f, 0.14f), C("ffe680"), true);
                B(fl, new Vector3(0.02f, 0.58f, 0), new Vector3(0.07f, 0.12f, 0.07f), C("fff0c0"), true);
                fl.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 140, 0);
                foreach (float ey in new[] { -1f, 1f })
                {
                    var eg = B(barrel, new Vector3(ey * 0.2f, 0.66f, 0.505f), new Vector3(0.2f, 0.05f, 0.02f), C("ef4444"), false);
                    eg.transform.localRotation = Quaternion.Euler(0, 0, ey * -18f);
                }
                m.head.localPosition = new Vector3(0, 0.75f, 0); // face sits up top
            }
            else
            {
                // stem + leaves
                B(barrel, new Vector3(0, 0.95f, 0), new Vector3(0.07f, 0.24f, 0.07f), C("3d1f12"), false);
                // The leaves are tilted opposite ways about Y and Z so they splay from the stem.
                B(barrel, new Vector3(0.17f, 1.08f, 0), new Vector3(0.38f, 0.05f, 0.22f), C("5fc04a"), false).transform.localRotation = Quaternion.Euler(0, 15, -22);
                B(barrel, new Vector3(0.20f, 1.10f, 0.02f), new Vector3(0.16f, 0.04f, 0.10f), C("8ae06a"), false);
                B(barrel, new Vector3(-0.12f, 1.04f, 0.02f), new Vector3(0.22f, 0.04f, 0.14f), C("4aa83a"), false).transform.localRotation = Quaternion.Euler(0, -20, 28);
                m.head.localPosition = new Vector3(0, 0.7f, 0);
            }
            return m;
        }
    }
}
