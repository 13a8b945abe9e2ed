/*
 * Helper members for the partial MonsterModels builder: box, key and pivot shortcuts over
 * HiVoxel's B, C and P, profile curves for sculpted limbs, a bark colour field, quadruped and
 * scorpion leg builders, and decorations added to an already built CharacterModel. Most helpers
 * attach child boxes to the torso, head, limbs or tail of a model, so the base body must exist
 * first. Variants follow one pattern: call a base builder, then layer extra geometry or a Spinner
 * or EmberFx component on the result. The nested part classes here only declare fields and small
 * colour or shape functions.
 */
using System;
using UnityEngine;
using static SelvaNex.HiVoxel;

namespace SelvaNex
{
    // Membros que os modelos usam: atalhos de caixa, pernas de quadrúpede, variantes esculpidas,
    // os modelos do vale élfico, acabamentos por zona e os campos das classes de partes.
    public static partial class MonsterModels
    {
        static GameObject Box(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false, bool round = false)
        {
            var b = B(p, pos, size, c, glow);
            if (round) b.transform.localRotation = Quaternion.Euler(45f, 45f, 0f);   // gema: de quina, mais redonda à vista
            return b;
        }
        /// <summary>
        /// For name "Goblin" and part "Eye" this gives "M_Goblin_Eye".
        /// </summary>
        static string K(string name, string part) => "M_" + name + "_" + part;
        static Color Hex(string h) => C(h);
        static Transform Pivot(Transform p, Vector3 pos, string n) => P(p, pos, n);

        static readonly Color kEye = new Color(1f, 0.89f, 0.29f);                 // olho/faixa acesa
        static readonly Color ShelterHullD = new Color(0.16f, 0.12f, 0.10f);      // casco escuro (boca)

        // Perfil do tronco (raio por altura): pé alargado nas raízes, cintura e copa um pouco mais cheia.
        static float Mmb(float y) => Mathf.Lerp(0.48f, 0.3f, Mathf.Clamp01((y + 0.12f) / 0.5f)) + 0.06f * Mathf.Clamp01((y - 0.7f) / 0.5f);
        // Casca: sulcos em espiral sobre o tom escuro/claro da madeira; k aperta o desenho.
        static Color Bark(Vector3 p, float k)
        {
            Color dark = C("241a18"), light = C("3d2a20"), crev = C("30242e");
            // Noise is sampled at the point scaled by k, so a larger k packs more variation into
            // the same trunk.
            float n = Sculpt.N(p * k, 6f);
            // Atan2 divided by 2π and multiplied by 3·8 gives 24 stripe periods per turn around
            // the y axis; adding y·2k tilts them into a spiral, and the noise term makes the edges
            // wobble before Repeat folds everything into 0..1.
            float stripe = Mathf.Repeat(Mathf.Atan2(p.z, p.x) * 3f / 6.2831855f * 8f + p.y * 2f * k + n * 0.8f, 1f);
            // About the first 18% of every stripe period is the crevice colour; the rest blends
            // dark to light by the same noise value.
            return stripe < 0.18f ? crev : Color.Lerp(dark, light, n);
        }

        // perfis dos membros esculpidos (raio e desvio ao longo de s = 0..1)
        static float NeckRadius(float s) => Mathf.Lerp(0.16f, 0.1f, s);
        /// <summary>
        /// Each bend is a sine over s, zero at both ends and largest at s = 0.5, so a limb bows in
        /// the middle while its ends stay in place; the neck rises 0.08 and the shin and hind leg
        /// bow toward negative z.
        /// </summary>
        static Vector3 NeckBend(float s) => new Vector3(0f, Mathf.Sin(s * Mathf.PI) * 0.08f, 0f);
        static float ThighRadius(float s) => Mathf.Lerp(0.12f, 0.08f, s);
        static Vector3 ThighBend(float s) => new Vector3(0f, 0f, Mathf.Sin(s * Mathf.PI) * 0.04f);
        static float ShinRadius(float s) => Mathf.Lerp(0.08f, 0.05f, s);
        static Vector3 ShinBend(float s) => new Vector3(0f, 0f, -Mathf.Sin(s * Mathf.PI) * 0.03f);
        static float HindLegRadius(float s) => Mathf.Lerp(0.14f, 0.07f, s);
        static Vector3 HindLegBend(float s) => new Vector3(0f, 0f, -Mathf.Sin(s * Mathf.PI) * 0.06f);
        /// <summary>
        /// The eye colour ignores the point and is the same everywhere.
        /// </summary>
        static Color? EyeColor(Vector3 p) => Col(C("ffd24a"));

        /// <summary>Quatro pernas de quadrúpede: dianteiras nos braços, traseiras nas pernas; coxa, canela e casco.</summary>
        static void QuadLegs(CharacterModel m, float halfX, float frontZ, float backZ, float legLen, float thick, Color upper, Color lower, Color hoof)
        {
            // Front legs reuse the arm transforms and hind legs the leg transforms; halfX spreads
            // them sideways and frontZ and backZ set their fore and aft places.
            m.armL.localPosition = new Vector3(-halfX, 0f, frontZ); m.armR.localPosition = new Vector3(halfX, 0f, frontZ);
            m.legL.localPosition = new Vector3(-halfX, 0f, backZ); m.legR.localPosition = new Vector3(halfX, 0f, backZ);
            foreach (var leg in new[] { m.armL, m.armR, m.legL, m.legR })
            {
                // With legLen 1 the thigh spans about +0.01 to −0.57, the shin −0.49 to −0.99 and
                // the hoof −0.94 to −1.00, so the pieces overlap and the hoof's underside sits at
                // −legLen.
                B(leg, new Vector3(0f, -legLen * 0.28f, 0f), new Vector3(thick * 1.3f, legLen * 0.58f, thick * 1.4f), upper);
                B(leg, new Vector3(0f, -legLen * 0.74f, 0.02f), new Vector3(thick, legLen * 0.5f, thick), lower);
                B(leg, new Vector3(0f, -legLen + 0.03f, 0.04f), new Vector3(thick * 1.2f, 0.06f, thick * 1.4f), hoof);
            }
        }

        /// <summary>Patas de escorpião: duas por membro (variantes va e vb), na cor da carapaça já esculpida.</summary>
        static void A(Transform limb, string key, float sx, int va, int vb)
        {
            // The colour comes from the first SculptInfo under the limb's parent; without a parent
            // or a SculptInfo the legs are gray.
            var info = limb.parent != null ? limb.parent.GetComponentInChildren<SculptInfo>() : null;
            Color c = info != null ? info.color : Color.gray;
            // The byte RGB values go into the key, so carapaces of different colours get different
            // part keys.
            Color32 k = c;
            Sculpt.Part(limb, key + "_" + k.r + "_" + k.g + "_" + k.b, 0.03f, g =>
            {
                foreach (int v in new[] { va, vb })
                {
                    // Variant 0 sits at z −0.18, 1 at −0.06, 2 at 0.06 and 3 at 0.18; odd variants
                    // rise 0.14 at the knee and even ones 0.1.
                    float z = (v - 1.5f) * 0.12f, lift = 0.1f + (v % 2) * 0.04f;
                    // The four points run hip, raised knee, lower joint and a tip 0.2 below the
                    // hip; sx mirrors the leg sideways and z widens toward the tip.
                    var pts = new[] { new Vector3(0f, 0f, z), new Vector3(sx * 0.22f, lift, z * 1.1f), new Vector3(sx * 0.38f, lift * 0.4f, z * 1.25f), new Vector3(sx * 0.46f, -0.2f, z * 1.35f) };
                    // Radii taper to 0.008 at the tip, and the colour darkens from 10% to 40%
                    // along the chain.
                    Sculpt.Chain(g, pts, new[] { 0.035f, 0.03f, 0.022f, 0.008f }, (p, t) => Sculpt.Grain(Sculpt.Dk(c, 0.1f + t * 0.3f), p));
                }
            }, c, 0.02f);
        }

        // ---------------- mortos-vivos ----------------
        static bool IsUndead(MModel m) => m == MModel.Skeleton || m == MModel.Undead || m == MModel.Bones || m == MModel.CryptBones
            || m == MModel.CryptArcher || m == MModel.Ghoul || m == MModel.Rotter || m == MModel.Abomination || m == MModel.Wraith || m == MModel.Necromancer;

        /// <summary>Marca da corrupção nos mortos-vivos: rachaduras acesas no tronco e órbitas brilhando.</summary>
        static void CorruptUndead(CharacterModel m, MonsterDef d)
        {
            if (m == null || m.torso == null) return;
            // Seeded from the name's hash, so monsters with the same name get the same crack
            // layout on every call in a run; a null name counts as empty.
            var rnd = new System.Random((d.name ?? "").GetHashCode());
            for (int i = 0; i < 5; i++)
            {
                float x = ((float)rnd.NextDouble() - 0.5f) * 0.4f, y = 0.1f + (float)rnd.NextDouble() * 0.5f;
                // Five cracks alternate between the two undead colours, each tilted at most 30
                // degrees either way.
                B(m.torso, new Vector3(x, y, 0.2f), new Vector3(0.03f, 0.12f + (float)rnd.NextDouble() * 0.1f, 0.02f), i % 2 == 0 ? UdVein : UdHot, true)
                    .transform.localRotation = Quaternion.Euler(0f, 0f, ((float)rnd.NextDouble() - 0.5f) * 60f);
            }
            // The glowing sockets are added only when a head transform exists; the cracks need
            // only the torso.
            if (m.head != null)
                foreach (float s in new[] { -0.09f, 0.09f })
                    B(m.head, new Vector3(s, 0.3f, 0.27f), new Vector3(0.06f, 0.05f, 0.02f), UdHot, true);
        }

        // ---------------- vale élfico ----------------
        /// <summary>Criaturas do vale élfico têm corpos próprios; as demais, null.</summary>
        static CharacterModel ElfValleyModel(Transform root, MonsterDef d)
        {
            // Only definitions listed in either elf valley collection get their own body; other
            // definitions, and valley models not covered by the switch, return null.
            if (d == null || !(MonsterDefs.ElfValley.Contains(d) || MonsterDefs.ElfValleyElites.Contains(d))) return null;
            switch (d.model)
            {
                // A boar with look 6 becomes the thorn beast; every other valley boar becomes the
                // shadow stag.
                case MModel.Boar: return d.look == 6 ? ThornBeast(root, d) : ShadowStag(root, d);
                case MModel.Imp: return LunarMoth(root, d);
                case MModel.Golem: return AmberSentinel(root, d);
                case MModel.Knight: return FallenArcher(root, d);
            }
            return null;
        }

        // ---------------- variantes esculpidas ----------------
        /// <summary>Bruxo goblin: o goblin de sempre com manto, capuz e cajado de orbe acesa.</summary>
        static CharacterModel WarlockS(Transform root, MonsterDef d)
        {
            // Light is set to the opposite of Detailed only while GoblinS builds, and the finally
            // block restores it even if GoblinS throws.
            bool lt = Sculpt.Light; Sculpt.Light = !Sculpt.Detailed;
            CharacterModel m;
            try { m = GoblinS(root, d); } finally { Sculpt.Light = lt; }
            Color robe = Color.Lerp(d.color2, Color.black, 0.35f), trim = d.fx;
            B(m.torso, new Vector3(0f, 0.2f, -0.01f), new Vector3(0.52f, 0.5f, 0.4f), robe);
            B(m.torso, new Vector3(0f, -0.08f, -0.01f), new Vector3(0.58f, 0.18f, 0.44f), Color.Lerp(robe, Color.black, 0.2f));
            B(m.torso, new Vector3(0f, 0.35f, 0.2f), new Vector3(0.06f, 0.3f, 0.02f), trim, true);
            B(m.head, new Vector3(0f, 0.36f, -0.04f), new Vector3(0.5f, 0.36f, 0.48f), robe);
            // The staff hangs from the weapon socket, or from the right hand when the model has
            // none.
            var staff = P(m.weaponSocket != null ? m.weaponSocket : m.handR, Vector3.zero, "Cajado");
            B(staff, new Vector3(0f, 0.35f, 0f), new Vector3(0.05f, 1.2f, 0.05f), C("4a3424"));
            // The orb sits near the top of the 1.2-tall shaft and is turned onto a corner like the
            // round gems.
            B(staff, new Vector3(0f, 1f, 0f), new Vector3(0.14f, 0.14f, 0.14f), trim, true).transform.localRotation = Quaternion.Euler(45f, 45f, 0f);
            return m;
        }

        /// <summary>Espírito de gelo raro: o espírito de sempre com coroa de estilhaços.</summary>
        static CharacterModel SimumS(Transform root, MonsterDef d)
        {
            var m = WispSpirit(root, d);
            var crown = P(m.torso, new Vector3(0f, 0.55f, 0f), "Coroa");
            for (int i = 0; i < 6; i++)
            {
                // Six shards spaced 60 degrees apart on a 0.3 radius, odd ones set higher and
                // longer, each tipped outward by up to 20 degrees.
                float a = i * Mathf.PI / 3f;
                B(crown, new Vector3(Mathf.Cos(a) * 0.3f, 0.05f + (i % 2) * 0.08f, Mathf.Sin(a) * 0.3f), new Vector3(0.06f, 0.22f + (i % 2) * 0.1f, 0.06f), Color.Lerp(d.color2, Color.white, 0.4f), true)
                    .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 20f, 0f, -Mathf.Cos(a) * 20f);
            }
            // The Spinner gets a speed only on its y component.
            crown.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 40f, 0f);
            return m;
        }

        /// <summary>Golem: o corpo do humanoide, com o acabamento do estilo (areia, magma, cristal).</summary>
        static CharacterModel GolemS(Transform root, MonsterDef d)
        {
            var m = Humanoid(root, d);
            // Styles 0, 1 and 2 each add one finish; any other value leaves the plain humanoid
            // body.
            switch (GolemStyle(d))
            {
                // The name's length feeds the glyph call, with 0 when the name is null.
                case 0: DesertGlyph(m.torso, new Vector3(0f, 0.35f, 0.22f), d.name != null ? d.name.Length : 0, 0.05f, d.fx, 0.02f); break;
                case 1:
                    foreach (float s in new[] { -0.45f, 0.45f }) DesertFlame(m.torso, new Vector3(s, 0.8f, 0f), 0.14f, 0.3f, d.fx, Color.Lerp(d.fx, Color.white, 0.5f));
                    break;
                case 2:
                    // Four crystals at x −0.21, −0.07, 0.07 and 0.21, alternating in height and
                    // fanning from −18 to 18 degrees.
                    for (int i = 0; i < 4; i++)
                        B(m.torso, new Vector3((i - 1.5f) * 0.14f, 0.85f + (i % 2) * 0.08f, -0.1f), new Vector3(0.08f, 0.28f, 0.08f), d.fx, true)
                            .transform.localRotation = Quaternion.Euler(0f, 45f, (i - 1.5f) * 12f);
                    break;
            }
            return m;
        }

        static CharacterModel TreantS(Transform root, MonsterDef d) => Treant(root, d);

        /// <summary>Escaravelho: o caranguejo com élitros lisos e chifre.</summary>
        static CharacterModel ScarabS(Transform root, MonsterDef d)
        {
            var m = Crab(root, d);
            Color shell = Color.Lerp(d.color, d.fx, 0.25f);
            // Two mirrored wing cases at ±0.33 cover the back, and a glowing strip at x 0 marks
            // the seam between them.
            foreach (float s in new[] { -0.33f, 0.33f })
                B(m.torso, new Vector3(s, 0.42f, -0.05f), new Vector3(0.62f, 0.12f, 0.9f), shell);
            B(m.torso, new Vector3(0f, 0.44f, -0.05f), new Vector3(0.03f, 0.13f, 0.9f), d.fx, true);
            // The horn tilts −30 degrees about x from the head.
            B(m.head, new Vector3(0f, 0.3f, 0.3f), new Vector3(0.08f, 0.35f, 0.08f), Color.Lerp(shell, Color.black, 0.3f)).transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
            return m;
        }

        /// <summary>Elemental vítreo: o elemental de fogo com estilhaços de vidro girando.</summary>
        static CharacterModel VidranteS(Transform root, MonsterDef d)
        {
            var m = FireElemental(root, d);
            var ring = P(m.torso, new Vector3(0f, 0.4f, 0f), "Vidro");
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4f;
                // Eight shards 45 degrees apart on a 0.55 radius, odd ones raised 0.15; each yaw
                // of −a turns the shard with its place on the ring.
                B(ring, new Vector3(Mathf.Cos(a) * 0.55f, (i % 2) * 0.15f, Mathf.Sin(a) * 0.55f), new Vector3(0.05f, 0.18f, 0.1f), Color.Lerp(d.color2, Color.white, 0.6f), true)
                    .transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 20f);
            }
            ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 70f, 0f);
            return m;
        }

        // ---------------- acabamentos por zona ----------------
        /// <summary>Cogumelo do pântano: musgo escorrendo do chapéu e pintas de limo.</summary>
        static void SwampMushroom(CharacterModel m, MonsterDef d)
        {
            Color moss = C("4f6a3a"), slime = C("8ab04a");
            for (int i = 0; i < 6; i++)
            {
                // The 0.3 radian offset shifts the six moss strands off the main axes; their
                // heights drop in steps of 0.06 over three levels.
                float a = i * Mathf.PI / 3f + 0.3f;
                B(m.torso, new Vector3(Mathf.Cos(a) * 0.42f, 0.55f - (i % 3) * 0.06f, Mathf.Sin(a) * 0.42f), new Vector3(0.06f, 0.18f + (i % 2) * 0.1f, 0.06f), moss);
            }
            B(m.torso, new Vector3(0.12f, 0.78f, 0.1f), new Vector3(0.1f, 0.04f, 0.1f), slime);
            B(m.torso, new Vector3(-0.15f, 0.74f, -0.08f), new Vector3(0.08f, 0.04f, 0.08f), slime);
        }
        /// <summary>Sapo do pântano: folha de aguapé na cabeça e manchas de lodo.</summary>
        static void SwampFrog(CharacterModel m, MonsterDef d)
        {
            // Without a head the lily pad and flower go on the torso.
            Transform at = m.head != null ? m.head : m.torso;
            B(at, new Vector3(0.08f, 0.32f, 0f), new Vector3(0.34f, 0.03f, 0.3f), C("4a8a3a"));
            B(at, new Vector3(0.12f, 0.34f, 0.04f), new Vector3(0.08f, 0.06f, 0.08f), C("f0c8e0"));
            for (int i = 0; i < 3; i++)
                B(m.torso, new Vector3((i - 1) * 0.2f, 0.25f, -0.1f + i * 0.08f), new Vector3(0.12f, 0.03f, 0.1f), C("3e5a2e"));
        }
        /// <summary>Chacal de brasa: pelo em chamas (brasas soltas) e olhos em fogo.</summary>
        static void EmberJackal(Transform root, CharacterModel m, MonsterDef d)
        {
            // The EmberFx component goes on the model's root and takes its colour from the
            // definition's fx colour.
            var fx = m.root.gameObject.AddComponent<EmberFx>();
            fx.color = d.fx;
            if (m.head != null)
                foreach (float s in new[] { -0.1f, 0.1f })
                    B(m.head, new Vector3(s, 0.14f, 0.28f), new Vector3(0.05f, 0.03f, 0.02f), Color.Lerp(d.fx, Color.white, 0.4f), true);
            // The glowing tail tip is added only when the model has a tail.
            if (m.tail != null) B(m.tail, new Vector3(0f, 0.05f, -0.45f), new Vector3(0.1f, 0.1f, 0.2f), d.fx, true);
        }

        // ---------------- campos das classes de partes ----------------
        private sealed partial class GolemParts
        {
            public int style;
            public Color rock, rock2, moss, dark, cloth, cloth2, rope, cactus;
            /// <summary>
            /// Colour functions per point; the two-argument forms below take a point and a float,
            /// the same shape as the (p, t) colour lambda that A passes to Sculpt.Chain.
            /// </summary>
            public Func<Vector3, Color?> waistStripesFn, crownBandFn, crownFrontFn, darkPebbleFn, lightPebbleFn, midPebbleFn, posedClothFn, kneeFn, legClothFn, legRopeFn;
            public Func<Vector3, float, Color?> crownBeadFn, stripedRopeFn, cactusStemFn, cactusSpikeFn, cactusTipFn, posedSashFn, legFlapFn;
        }
        private sealed partial class ClawedLegParts
        {
            public Color skin, leather;
            public Func<Vector3, Color?> skinFn;
            public Func<Vector3, float, Color?> upperLegFn, lowerLegFn, clawFn, legWrapFn, hindThighFn, hindShinFn, hindClawFn;
        }
        private sealed partial class BoarParts
        {
            public Color hide, dark, tusk, snout, mud;
            float BoarSnoutRadius(float t) => Mathf.Lerp(0.17f, 0.12f, t);
            Vector3 BoarSnoutBend(float t) => new Vector3(0f, -0.04f * t * t, 0f);
            Color? BoarNostril(Vector3 p) => Col(C("2a1412"));
            /// <summary>
            /// Points past z 0.375 form the dark pupil and the rest the amber iris; the goblin eye
            /// below splits the same way at z 0.19.
            /// </summary>
            Color? BoarEye(Vector3 p) => Col(p.z > 0.375f ? C("120a0a") : C("e0b060"));
            /// <summary>
            /// True for points below y −0.3 and in front of z 0.3.
            /// </summary>
            bool BoarTrim(Vector3 p) => p.y < -0.3f && p.z < 0.3f;             // apara a papada abaixo da mandíbula
            float BoarLegRadius(float t) => Mathf.Lerp(0.11f, 0.065f, t);
            Vector3 BoarLegBend(float t) => new Vector3(0f, 0f, Mathf.Sin(t * Mathf.PI) * 0.03f);
            void Hoof(VG g, Vector3 at)
            {
                // Points within 0.012 of the hoof's centre x get a near-black line, so each hoof
                // looks split in two.
                g.Ellipsoid(at, new Vector3(0.075f, 0.05f, 0.09f), p => Col(Mathf.Abs(p.x - at.x) < 0.012f ? C("120c0a") : Sculpt.Dk(dark, 0.3f)));
            }
        }
        private sealed partial class GoblinParts
        {
            Color? GoblinBelt(Vector3 p) => Col(Sculpt.Dk(leather, 0.25f));
            Color? GoblinBuckle(Vector3 p) => Col(C("d8b050"));
            /// <summary>
            /// x·20 folded to 0..1 alternates cream and red every 0.025 along x.
            /// </summary>
            Color? GoblinBead(Vector3 p) => Col(Mathf.Repeat(p.x * 20f, 1f) < 0.5f ? C("e8e0c8") : C("c84a3a"));
            Color? GoblinTooth(Vector3 p) => Col(C("f0e8c8"));
            Color? GoblinEye(Vector3 p) => Col(p.z > 0.19f ? C("1a0a0a") : C("ffd24a"));
            Color? GoblinHorn(Vector3 p, float t) => Col(Color.Lerp(C("4a3a2a"), C("e8e0c8"), t));
            sealed class GoblinMouth
            {
                /// <summary>
                /// Gap reads this field's voxels, so g must be set before Gap runs; points with no
                /// existing voxel return null and stay unpainted.
                /// </summary>
                public VG g;
                // o vão da boca: escuro só onde já há voxel
                internal Color? Gap(Vector3 p) => g.v.ContainsKey(g.Key(p)) ? Col(C("2a0e0e")) : (Color?)null;
            }
        }
    }
}
