/*
 * Builds voxel monster bodies by attaching extra parts to the transforms of a CharacterModel.
 * Humanoid fills one CharacterLook per MModel case and passes it to VoxelFactory.BuildCharacter.
 * It then layers model-specific pieces (OrcExtras, UndeadExtras, BonesExtras, a GlitchFx
 * component) onto the returned head, torso and limbs, and may add a registry weapon last.
 * GlitchBeast, Spider and Worm instead start from Skeleton with a scale and move the head or arms
 * themselves. BonePaint and OrcSkinPaint map a color and a point to either null, when the color
 * falls outside a hue/saturation/value band, or to a varied color.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        /// <summary>
        /// The extras must come after BuildCharacter because they attach to m.head, m.torso and the
        /// other transforms it returns. The weapon is added last, on m.weaponSocket.
        /// </summary>
        static CharacterModel Humanoid(Transform root, MonsterDef d)
        {
            // These initial values hold for every case that does not override them. For example,
            // Orc, Undead, Bones and Corrupted keep accessory 0. outfitStyle is not set here, so
            // cases that never assign it keep CharacterLook's own default.
            var look = new CharacterLook { hairStyle = 4, accessory = 0 };
            // A WeaponRegistry id used at the end of the method, where -1 means no weapon is
            // built. Goblin, Skeleton and Bones set it to 0, and the default case sets it to 1.
            int vis = -1;      // arma visual
            switch (d.model)
            {
                case MModel.Goblin:
                    look.skinO = d.color; look.hairO = C(""); look.outfitO = d.color2;
                    look.accentO = C("c0a040"); look.eyeO = C(""); look.hairStyle = 3; look.accessory = 1; vis = 0; break;
                case MModel.Golem:
                    look.skinO = d.color; look.hairO = d.color2; look.outfitO = d.color2;
                    look.accentO = C(""); look.eyeO = C(""); look.hairStyle = 4; break;
                case MModel.Yeti:
                    look.skinO = C(""); look.hairO = d.color; look.outfitO = d.color;
                    look.accentO = d.color2; look.eyeO = C(""); look.hairStyle = 1; look.accessory = 3; break;
                case MModel.Skeleton:
                    look.skinO = C(""); look.hairO = C(""); look.outfitO = d.color;
                    look.accentO = d.color2; look.eyeO = C(""); look.hairStyle = 4; look.accessory = 1; vis = 0; break;
                case MModel.Orc:
                    look.skinO = d.color; look.hairO = C(""); look.outfitO = d.color2;
                    look.accentO = C(""); look.eyeO = C("");
                    look.hairStyle = 52;  // orelhas pontudas
                    look.outfitStyle = 14; // malha de couro
                    break;
                case MModel.Undead:
                    look.skinO = d.color; look.hairO = C(""); look.outfitO = d.color2;
                    // The eye color comes from d.fx, the same value UndeadExtras uses for its eye
                    // pieces.
                    look.accentO = C(""); look.eyeO = d.fx;
                    look.hairStyle = 10;   // cabelo rasgado
                    look.outfitStyle = 16; // vestes rasgadas
                    break;
                case MModel.Bones:
                    // The outfit is the skin color moved 15% toward black, so it is slightly
                    // darker than the skin. For example, skin (1,1,1) gives outfit
                    // (0.85,0.85,0.85).
                    look.skinO = d.color; look.hairO = d.color; look.outfitO = Color.Lerp(d.color, Color.black, 0.15f);
                    look.accentO = d.color2; look.eyeO = d.fx;
                    look.hairStyle = 52;   // crânio bovino
                    look.outfitStyle = 0;
                    vis = 0; break;
                case MModel.Corrupted:
                    look.skinO = d.color; look.hairO = d.color2; look.outfitO = C("1e1028");
                    look.accentO = d.color2; look.eyeO = d.color2;
                    look.hairStyle = 26;   // hood
                    look.outfitStyle = 11; // manto
                    break;
                // This branch catches Knight and every MModel value not matched above. Every such
                // model gets this look and weapon id 1.
                default: // Knight (boss)
                    look.skinO = C(""); look.hairO = C("20202a"); look.outfitO = d.color;
                    look.accentO = d.color2; look.eyeO = d.color2;
                    look.hairStyle = 4; look.accessory = 5; vis = 1; break;
            }
            var m = VoxelFactory.BuildCharacter(root, look, d.color2);

            // corpo pesado / artefatos por cima
            if (d.model == MModel.Knight)
            {   // cavaleiro: elmo com viseira e crista, peça por cima da cabeça
                B(m.head, new Vector3(0, 0.30f, 0f), new Vector3(0.58f, 0.58f, 0.56f), C(""));               // elmo de ferro
                B(m.head, new Vector3(0, 0.27f, 0.285f), new Vector3(0.40f, 0.08f, 0.02f), d.color2, true);  // viseira glow
                B(m.head, new Vector3(0, 0.66f, -0.05f), new Vector3(0.10f, 0.25f, 0.45f), d.color2, true);  // crista brilhante
            }
            // The loop below mirrors one shoulder piece at x = -0.45 and x = +0.45 on the torso.
            if (d.model == MModel.Golem)
            {   // ombreiras
                foreach (float s in new[] { -0.45f, 0.45f })
                    B(m.torso, new Vector3(s, 0.62f, 0f), new Vector3(0.4f, 0.35f, 0.45f), d.color2);
                B(m.torso, new Vector3(0, 0.35f, 0.19f), new Vector3(0.18f, 0.18f, 0.04f), C(""), true);     // núcleo
            }

            // Each check is independent, so at most one of these extras runs per model.
            if (d.model == MModel.Orc) OrcExtras(m, d);
            if (d.model == MModel.Undead) UndeadExtras(m, d);
            if (d.model == MModel.Bones) BonesExtras(m, d);
            // Corrupted reuses the Undead torso, leg and eye pieces, then adds a GlitchFx to the
            // root GameObject. It is initialized with the finished model, d.fx and d.color2.
            if (d.model == MModel.Corrupted)
            {
                UndeadExtras(m, d);
                m.root.gameObject.AddComponent<GlitchFx>().Init(m, d.fx, d.color2);
            }

            // Orc keeps vis at -1, so its only weapon pieces are the ones OrcExtras attaches to
            // weaponSocket.
            if (vis >= 0) WeaponRegistry.Create(vis).BuildModel(m.weaponSocket, false);
            return m;
        }

        /// <summary>Orc de couro + metal com elmo, chifres dourados, presas e olhos brilhando.</summary>
        static void OrcExtras(CharacterModel m, MonsterDef d)
        {
            // hideDark and leather are the hide color pulled 45% and 20% toward black. With hide
            // (0.4,0.6,0.2), leather comes out as (0.32,0.48,0.16).
            Color hide = d.color;
            Color hideDark = Color.Lerp(hide, Color.black, 0.45f);
            Color leather = Color.Lerp(hide, Color.black, 0.2f);
            Color bone = C("f2ead0");
            Color steel  = C("");
            Color gold   = C("");
            // String.Contains is an ordinal, case-sensitive match, so only names with "Chefe"
            // spelled exactly this way get the larger horns and the mane. d.name must not be null.
            bool chefe = d.name.Contains("Chefe");

            // sobrancelha pesada
            B(m.head, new Vector3(0, 0.36f, 0.272f), new Vector3(0.56f, 0.15f, 0.06f), hideDark);
            // s flips every x offset and the y/z rotations to mirror each piece. The left ear, for
            // example, gets Euler(-18,-25,-20) and the right one gets Euler(-18,25,20).
            foreach (float s in new[] { -1f, 1f })
            {   // olhos brilhando, orelhas e presas
                B(m.head, new Vector3(s * 0.11f, 0.30f, 0.29f), new Vector3(0.09f, 0.05f, 0.02f), C(""), true);
                var e = B(m.head, new Vector3(s * 0.33f, 0.36f, -0.02f), new Vector3(0.07f, 0.14f, 0.3f), hide);
                e.transform.localRotation = Quaternion.Euler(-18f, s * 25f, s * 20f);
                B(m.head, new Vector3(s * 0.35f, 0.42f, -0.16f), new Vector3(0.05f, 0.06f, 0.08f), leather);
                B(m.head, new Vector3(s * 0.17f, 0.24f, 0.36f), new Vector3(0.075f, 0.22f, 0.075f), bone)
                    .transform.localRotation = Quaternion.Euler(-12f, 0, s * -16f);
                B(m.head, new Vector3(s * 0.19f, 0.36f, 0.37f), new Vector3(0.05f, 0.06f, 0.05f), Color.Lerp(bone, Color.white, 0.3f));
            }
            // nariz achatado
            B(m.head, new Vector3(0, 0.25f, 0.31f), new Vector3(0.2f, 0.12f, 0.1f), leather);
            foreach (float s in new[] { -0.045f, 0.045f })
                B(m.head, new Vector3(s, 0.24f, 0.362f), new Vector3(0.04f, 0.04f, 0.01f), C(""), false);
            // mandíbula + dentes saindo da boca
            B(m.head, new Vector3(0, 0.10f, 0.30f), new Vector3(0.46f, 0.14f, 0.16f), hide);
            // i = -2 through 2 places five teeth at x = -0.14, -0.07, 0, 0.07 and 0.14.
            for (int i = -2; i <= 2; i++)
                B(m.head, new Vector3(i * 0.07f, 0.18f, 0.385f), new Vector3(0.035f, 0.04f, 0.02f), bone);
            // barba / ruff de couro no pescoço
            B(m.head, new Vector3(0, 0.04f, 0.31f), new Vector3(0.30f, 0.05f, 0.12f), hideDark);

            // ---- elmo de aço ----
            B(m.head, new Vector3(0, 0.6f, -0.02f), new Vector3(0.6f, 0.13f, 0.6f), steel);
            // This band sits at z 0.28, in front of the helmet, and uses the steel color lightened
            // by 20%.
            B(m.head, new Vector3(0, 0.5f, 0.28f), new Vector3(0.6f, 0.07f, 0.05f), Color.Lerp(steel, Color.white, 0.2f));
            B(m.head, new Vector3(0, 0.6f, 0.3f), new Vector3(0.08f, 0.22f, 0.05f), steel);

            // ---- chifres dourados (maiores no chefe) ----
            foreach (float s in new[] { -1f, 1f })
            {
                // k scales the horns and pushes their tips outward. Normally the tip sits at x
                // ±0.50, y 0.90 with base size 0.1×0.22×0.1. With chefe (k = 1.5) the tip moves to
                // x ±0.54, y 0.94 and the base becomes 0.15×0.33×0.15.
                float k = chefe ? 1.5f : 1f;
                // The returned object is rotated by s * -40 degrees around z, so the two horn
                // bases lean away from each other.
                var eyeL = B(m.head, new Vector3(s * 0.32f, 0.66f, 0.02f),
                    new Vector3(0.1f * k, 0.22f * k, 0.1f * k), gold);
                eyeL.transform.localRotation = Quaternion.Euler(0, 0, s * -40f);
                B(m.head, new Vector3(s * (0.42f + 0.08f * k), 0.82f + 0.08f * k, 0.02f),
                    new Vector3(0.07f * k, 0.18f * k, 0.07f * k), Color.Lerp(gold, Color.white, 0.25f))
                    .transform.localRotation = Quaternion.Euler(0, 0, s * -12f);
            }
            if (chefe)
            {   // chefe: faixas de crina vermelha
                // The four mane strips run from front to back at z 0.18, 0.05, -0.08 and -0.21. i
                // % 2 * 0.06 binds before the addition, so heights alternate between 0.16 and
                // 0.22.
                for (int i = 0; i < 4; i++)
                    B(m.head, new Vector3(0f, 0.7f, 0.18f - i * 0.13f), new Vector3(0.07f, 0.16f + i % 2 * 0.06f, 0.1f), C("b8241a"));
            }

            // ---- braço esquerdo: ombreira dourada + braçadeira de ossos ----
            B(m.armL, new Vector3(-0.04f, 0.04f, 0f), new Vector3(0.38f, 0.14f, 0.38f), gold)
                .transform.localRotation = Quaternion.Euler(0, 0, 12);
            // The three bone pieces sit at x -0.10, -0.01 and 0.08, all 0.16 above the arm origin.
            for (int i = 0; i < 3; i++)
                B(m.armL, new Vector3(-0.10f + i * 0.09f, 0.16f, 0f), new Vector3(0.06f, 0.16f, 0.06f), bone);     // braçadeira de ossos

            // ---- braço direito: ombreira com pinos de aço ----
            B(m.armR, new Vector3(0.04f, 0.04f, 0f), new Vector3(0.36f, 0.12f, 0.36f), C(""))
                .transform.localRotation = Quaternion.Euler(0, 0, -12);
            // Two steel studs are placed at z -0.1 and +0.1 on the right shoulder piece.
            foreach (float s in new[] { -0.1f, 0.1f })
                B(m.armR, new Vector3(0.10f, 0.11f, s), new Vector3(0.05f, 0.04f, 0.05f), steel);

            // ---- tronco: cinta diagonal, medalhão dourado ----
            B(m.torso, new Vector3(0, 0.36f, 0.2f), new Vector3(0.08f, 0.62f, 0.03f), C(""))
                .transform.localRotation = Quaternion.Euler(0, 0, 35);          // cinta diagonal
            // The medallion is offset 0.05 in x from the strap center, and its two details at x
            // 0.03 and 0.08 sit 0.02 further forward in z.
            B(m.torso, new Vector3(0.05f, 0.34f, 0.225f), new Vector3(0.12f, 0.12f, 0.04f), gold);
            // detalhes no medalhão
            B(m.torso, new Vector3(0.03f, 0.35f, 0.245f), new Vector3(0.03f, 0.03f, 0.01f), C(""), false);
            B(m.torso, new Vector3(0.08f, 0.35f, 0.245f), new Vector3(0.03f, 0.03f, 0.01f), C(""), false);
            // cinto com fivela
            B(m.torso, new Vector3(0f, 0.06f, 0.18f), new Vector3(0.40f, 0.10f, 0.06f), C(""));
            // The buckle is 0.035 in front of the belt along z, so it shows on the belt's front
            // face.
            B(m.torso, new Vector3(0f, 0.07f, 0.215f), new Vector3(0.10f, 0.08f, 0.02f), steel);
            // franjas de couro nos pulsos
            foreach (var wrist in new[] { m.handL, m.handR })
                for (int i = -1; i <= 1; i++)
                    B(wrist, new Vector3(i * 0.06f, -0.1f, 0.08f), new Vector3(0.04f, 0.06f, 0.04f), C("2a2018"));

            // ---- arma do golpe básico visível ----
            if (d.basic == MAttack.Slash)
            {
                // Only the Slash basic attack gets these blade pieces on the right-hand socket.
                // Every other MAttack value takes the fist branch below.
                var t = m.weaponSocket;   // mão direita
                B(t, new Vector3(0, 0f, 0.42f), new Vector3(0.09f, 0.09f, 1.1f), C(""));                 // cabo
                B(t, new Vector3(0, 0.2f, 0.86f), new Vector3(0.06f, 0.42f, 0.34f), C(""));              // lâmina
                B(t, new Vector3(0, 0.42f, 0.86f), new Vector3(0.065f, 0.05f, 0.4f), C("d8dde8"));       // fio brilhante
                B(t, new Vector3(0, -0.06f, 0.86f), new Vector3(0.07f, 0.12f, 0.12f), C(""));            // guarda
            }
            else // soco: punhos metálicos com espigões
            {
                // Both hands get the same block plus three studs at x -0.07, 0 and 0.07.
                foreach (var fist in new[] { m.handL, m.handR })
                {
                    B(fist, new Vector3(0, -0.02f, 0.02f), new Vector3(0.24f, 0.2f, 0.24f), C(""));
                    for (int i = -1; i <= 1; i++)
                        B(fist, new Vector3(i * 0.07f, -0.02f, 0.14f), new Vector3(0.05f, 0.05f, 0.04f), C("c9ced8"));
                }
            }
        }

        /// <summary>Zumbis: olhos fundos brilhando, rasgos no peito e na perna, testa rachada.</summary>
        static void UndeadExtras(CharacterModel m, MonsterDef d)
        {
            // The tear color is d.color pulled halfway to black. The patch pieces below use
            // d.color unchanged.
            Color flesh = Color.Lerp(d.color, Color.black, 0.5f);
            // rasgos no peito
            for (int i = 0; i < 3; i++)
                B(m.torso, new Vector3(0.05f, 0.24f + i * 0.08f, 0.2f), new Vector3(0.2f, 0.03f, 0.02f), flesh);
            // This chest patch is offset to x -0.18, away from the three tears centered at x 0.05.
            B(m.torso, new Vector3(-0.18f, 0.10f, 0.2f), new Vector3(0.12f, 0.16f, 0.02f), d.color);
            // remendo na perna
            B(m.legL, new Vector3(0.02f, -0.45f, 0.13f), new Vector3(0.12f, 0.14f, 0.02f), d.color);
            // olhos fundos brilhando
            foreach (float s in new[] { -0.1f, 0.1f })
                B(m.head, new Vector3(s, 0.30f, 0.265f), new Vector3(0.08f, 0.06f, 0.02f), d.fx, true);
            // testa rachada
            B(m.head, new Vector3(0.05f, 0.14f, 0.262f), new Vector3(0.14f, 0.03f, 0.02f), C(""));
        }

        /// <summary>
        /// Only light, low-saturation colors pass the test: value at least 0.62 and saturation at
        /// most 0.30. Hue is ignored, and all other colors return null. For example, (0.9,0.88,0.8)
        /// has v 0.9 and s about 0.11, so it is repainted.
        /// </summary>
        static Color? BonePaint(string path, Color c, Vector3 p)
        {
            Color.RGBToHSV(c, out _, out float s, out float v);
            if (v < 0.62f || s > 0.30f) return null;     // só as partes claras (osso)
            Color snow = Sculpt.Grain(c, p);
            // The yellowing weight is Clamp01(0.35 - p.y) * 0.25. It is zero at p.y 0.35 and
            // above, rises below that, and peaks at 0.25 once p.y is -0.65 or lower.
            snow = Color.Lerp(snow, new Color(0.78f, 0.70f, 0.50f), Mathf.Clamp01(0.35f - p.y) * 0.25f);
            float crack = Sculpt.N(p * 1.7f, 16f);
            // The Sculpt.Dk darkening applies only when the Sculpt.N value at p*1.7 lands inside
            // the narrow open band (0.47, 0.50).
            if (crack > 0.47f && crack < 0.50f) snow = Sculpt.Dk(snow, 0.38f);
            return snow;
        }

        /// <summary>Pele do orc: tom rajado nos matizes entre amarelo e ciano; as demais cores ficam como estão.</summary>
        static Color? OrcSkinPaint(string path, Color c, Vector3 p)
        {
            // Colors pass only with hue in [0.17, 0.50] and saturation at least 0.25. Value is not
            // checked, and anything else returns null.
            Color.RGBToHSV(c, out float h, out float s, out float v);
            if (h < 0.17f || h > 0.50f || s < 0.25f) return null;
            float n = Sculpt.N(p, 5f);
            float n2 = Sculpt.N(p + new Vector3(3.1f, 0, 1.7f), 13f);
            // The multiplier is 0.84 + n*0.20 + (n2-0.5)*0.10, so with n = n2 = 0.5 the color is
            // scaled by 0.94. Scaling a Color multiplies its alpha as well.
            Color fur = c * (0.84f + n * 0.20f + (n2 - 0.5f) * 0.10f);
            if (Sculpt.H(p, 0.03f) < 0.025f) fur = Sculpt.Dk(fur, 0.30f);   // linhas de costura
            // Alpha is reset because the multiplication above also scaled it.
            fur.a = 1f;
            return fur;
        }

        /// <summary>
        /// Pieces are added in front of the head at z about 0.26–0.27 for the eye sockets, nose and
        /// teeth. The torso gets ribs, and the head gets two layers on top.
        /// </summary>
        static void BonesExtras(CharacterModel m, MonsterDef d)
        {
            Color rib = C("15101c");
            foreach (float s in new[] { -0.1f, 0.1f })
            {
                B(m.head, new Vector3(s, 0.30f, 0.262f), new Vector3(0.11f, 0.10f, 0.02f), rib);
                // Each glowing eye pupil sits 0.008 in front of its dark socket, so it draws over
                // it.
                B(m.head, new Vector3(s, 0.30f, 0.27f), new Vector3(0.04f, 0.04f, 0.01f), d.fx, true);
            }
            B(m.head, new Vector3(0, 0.20f, 0.262f), new Vector3(0.05f, 0.06f, 0.02f), rib);
            for (int i = -2; i <= 2; i++)
                B(m.head, new Vector3(i * 0.045f, 0.10f, 0.262f), new Vector3(0.025f, 0.05f, 0.02f), Color.Lerp(d.color, Color.white, 0.3f));
            // esconde a insígnia do time
            var emb = m.torso.Find("TeamEmblem");
            if (emb != null) emb.gameObject.SetActive(false);
            // The four ribs step up by 0.09 from y 0.2 to 0.47 and narrow by 0.02 each, from 0.36
            // to 0.30.
            for (int i = 0; i < 4; i++)
                B(m.torso, new Vector3(0, 0.2f + i * 0.09f, 0.19f),
                    new Vector3(0.36f - i * 0.02f, 0.035f, 0.02f), rib);   // costelas
            B(m.torso, new Vector3(0, 0.33f, 0.19f), new Vector3(0.05f, 0.36f, 0.025f), d.color);
            B(m.head, new Vector3(0, 0.56f, -0.02f), new Vector3(0.58f, 0.12f, 0.56f), Color.Lerp(d.color2, C(""), 0.4f));
            B(m.head, new Vector3(0, 0.66f, -0.02f), new Vector3(0.08f, 0.14f, 0.4f), d.color2);
        }

        /// <summary>
        /// Every random value comes from one System.Random seeded with the name's hash code, so the
        /// layout depends only on that hash. Each R() call consumes the next value, so adding,
        /// removing or reordering calls shifts every piece that follows.
        /// </summary>
        static CharacterModel GlitchBeast(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.1f);
            m.floatBob = 0.28f;
            var rnd = new System.Random(d.name.GetHashCode());
            float R() => (float)rnd.NextDouble();
            Color shard = Color.Lerp(d.color, Color.black, 0.55f);
            Color[] shardPal = { d.color, shard, Color.Lerp(d.color, Color.black, 0.30f), C("120a18") };

            // nuvem de blocos flutuando em volta e dentro do torso
            for (int i = 0; i < 26; i++)
            {
                // The x range is [-0.55, 0.55). y is offset by 0.35 instead of 0.5, giving [-0.42,
                // 0.78), so the cloud extends more above the torso origin than below.
                var p = new Vector3((R() - 0.5f) * 1.1f, (R() - 0.35f) * 1.2f, (R() - 0.5f) * 0.9f);
                float sz = 0.22f + R() * 0.38f;
                // shardPal has four entries, so i % shardPal.Length cycles the colors every four
                // pieces.
                var sh = B(m.torso, p, new Vector3(sz, sz * (0.6f + R() * 0.8f), sz), shardPal[i % shardPal.Length]);
                sh.transform.localRotation = Quaternion.Euler(R() * 30f, R() * 45f, R() * 30f);
            }
            // partículas brilhando
            for (int i = 0; i < 14; i++)
            {
                var p = new Vector3((R() - 0.5f) * 1.2f, (R() - 0.3f) * 1.3f, (R() - 0.5f) * 1f);
                // Even-numbered particles use d.color2 and odd ones use the fixed color.
                B(m.torso, p, Vector3.one * (0.07f + R() * 0.08f), i % 2 == 0 ? d.color2 : C("ff3ad8"), true);
            }
            // cabeça: blocos corrompidos
            for (int i = 0; i < 7; i++)
                B(m.head, new Vector3((R() - 0.5f) * 0.6f, (R() - 0.3f) * 0.5f, (R() - 0.5f) * 0.4f),
                    Vector3.one * (0.2f + R() * 0.2f), shardPal[i % shardPal.Length]);
            for (int i = 0; i < 5; i++)
            {   // olhos: fendas brilhantes com pupila
                // Each eye is drawn twice. The second piece is 0.022 further along z with 0.6 of
                // the eye's size, in d.color2.
                var eye = new Vector3((R() - 0.5f) * 0.9f, 0.05f + R() * 0.5f, 0.28f + R() * 0.05f);
                float es = 0.06f + R() * 0.08f;
                B(m.head, eye, new Vector3(es * 1.4f, es, 0.04f), C(""), true);
                B(m.head, eye + new Vector3(0, 0, 0.022f), new Vector3(es * 0.6f, es * 0.6f, 0.02f), d.color2, true);
            }
            B(m.head, new Vector3(0, -0.12f, 0.30f), new Vector3(0.5f, 0.08f, 0.04f), C("ff3ad8"), true); // boca
            // braços: blocos em escada
            foreach (var arm in new[] { m.armL, m.armR })
                for (int i = 0; i < 5; i++)
                    B(arm, new Vector3((arm == m.armL ? -1 : 1) * 0.08f * i, -0.18f * i, 0.05f * i),
                        Vector3.one * (0.26f - i * 0.035f), i % 2 == 0 ? shard : d.color);
            // fiapos da nuvem abaixo do quadril
            for (int i = 0; i < 6; i++)
                B(m.hips, new Vector3((R() - 0.5f) * 0.8f, -0.55f - R() * 0.45f, (R() - 0.5f) * 0.6f),
                    Vector3.one * (0.08f + R() * 0.14f), i % 3 == 0 ? d.color2 : shard, i % 3 == 0);

            return m;
        }

        /// <summary>
        /// The body is built almost entirely on the torso: abdomen behind at z -0.55 and
        /// cephalothorax in front. The legs go on the two leg transforms, and the head transform is
        /// only moved.
        /// </summary>
        static CharacterModel Spider(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.55f);
            var tor = m.torso;
            Color dark = Color.Lerp(d.color, Color.black, 0.35f);
            B(tor, new Vector3(0, 0.15f, -0.55f), new Vector3(0.95f, 0.7f, 1.0f), d.color);          // abdômen
            B(tor, new Vector3(0, 0.52f, -0.6f), new Vector3(0.6f, 0.06f, 0.6f), d.color2);          // dorso
            B(tor, new Vector3(0, 0.56f, -0.6f), new Vector3(0.2f, 0.04f, 0.4f), dark);              // faixa escura
            B(tor, new Vector3(0, 0.05f, 0.2f), new Vector3(0.62f, 0.42f, 0.6f), dark);              // cefalotórax (frente do torso)
            // i / 2 is integer division, giving rows at y 0.16 and 0.25, while i % 2 picks inner x
            // 0.07 or outer x 0.19. The first two indices form the lower row with size 0.07. For
            // example, i = 3 places size-0.05 eyes at (±0.19, 0.25).
            for (int i = 0; i < 4; i++)                                                                 // 8 olhos
                foreach (float s in new[] { -1f, 1f })
                    B(tor, new Vector3(s * (0.07f + i % 2 * 0.12f), 0.16f + i / 2 * 0.09f, 0.505f),
                        Vector3.one * (i < 2 ? 0.07f : 0.05f), d.fx, true);        // fileira de baixo maior
            foreach (float s in new[] { -1f, 1f })                                      // presas
                B(tor, new Vector3(s * 0.1f, -0.12f, 0.52f), new Vector3(0.07f, 0.2f, 0.07f), C("f2ead0"))
                    .transform.localRotation = Quaternion.Euler(20, 0, s * 12);
            // side is -1 for legL and +1 for legR, mirroring positions and rotations.
            foreach (var leg in new[] { m.legL, m.legR })                               // 4 pernas por lado
            {
                float side = leg == m.legL ? -1f : 1f;
                for (int i = 0; i < 4; i++)
                {
                    // The four legs on each side sit at z 0.35, 0.10, -0.15 and -0.40. The yaw
                    // side*(i-1.5)*-18 fans them from side*27 down to side*-27 degrees.
                    float z = 0.35f - i * 0.25f;
                    B(leg, new Vector3(side * 0.45f, 0.18f, z), new Vector3(0.62f, 0.09f, 0.09f), dark)
                        .transform.localRotation = Quaternion.Euler(0, side * (i - 1.5f) * -18f, side * 25);     // coxa
                    // The shin is pushed out to x ±0.82, and its z is scaled by 1.25 so the lower
                    // legs spread further than the thighs.
                    B(leg, new Vector3(side * 0.82f, -0.18f, z * 1.25f), new Vector3(0.09f, 0.6f, 0.09f), d.color)
                        .transform.localRotation = Quaternion.Euler(0, 0, side * -12);                            // canela
                }
            }
            m.head.localPosition = new Vector3(0, 0.1f, 0.45f);
            return m;
        }

        static CharacterModel Worm(Transform root, MonsterDef d)
        {
            // The head and arms are repositioned to the top of the stacked segments. The radial
            // legs go on hips.
            var m = Skeleton(root, 0.4f);
            var tor = m.torso;
            Color seg = Color.Lerp(d.color, Color.black, 0.25f);
            for (int i = 0; i < 6; i++)                                                 // corpo ondulado
            {
                float sz = 0.85f - i * 0.04f;
                // Segments rise 0.32 each. From i = 4 the z offset gains an extra 0.12 per step,
                // so segment 5 sits at z 0.30 + 0.24 = 0.54 and the top bends forward. Width
                // shrinks from 0.85 to 0.65.
                B(tor, new Vector3(0, 0.1f + i * 0.32f, i * 0.06f + Mathf.Max(0, i - 3) * 0.12f),
                    new Vector3(sz, 0.30f, sz), i % 2 == 0 ? d.color : seg);
            }
            for (int i = 0; i < 6; i++)                                                 // pernas radiais na base
            {
                // Six legs are placed every 60 degrees on a circle of radius 0.62, at y -0.32
                // below the hips.
                float a = i / 6f * Mathf.PI * 2f;
                B(m.hips, new Vector3(Mathf.Cos(a) * 0.62f, -0.32f, Mathf.Sin(a) * 0.62f),
                    new Vector3(0.36f, 0.16f, 0.36f), C(""));
            }
            // cabeça no topo: maxilar anelado de dentes
            m.head.localPosition = new Vector3(0, 2.05f, 0.62f);
            var jaw = m.head;
            B(jaw, new Vector3(0, 0, 0), new Vector3(0.82f, 0.7f, 0.45f), d.color);
            B(jaw, new Vector3(0, 0, 0.23f), new Vector3(0.58f, 0.5f, 0.04f), C(""));     // boca aberta
            // Ten teeth lie on an ellipse of 0.22 by 0.19. Each is rotated by its angle plus 90
            // degrees, which lines its long y axis up with the radius at that angle.
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                B(jaw, new Vector3(Mathf.Cos(a) * 0.22f, Mathf.Sin(a) * 0.19f, 0.26f),
                    new Vector3(0.05f, 0.09f, 0.05f), d.color2)
                    .transform.localRotation = Quaternion.Euler(0, 0, a * Mathf.Rad2Deg + 90);
            }
            // The arms move up to y 1.8, near the upper segments, before the tentacle pieces are
            // attached to them.
            m.armL.localPosition = new Vector3(-0.4f, 1.8f, 0.4f);
            m.armR.localPosition = new Vector3(0.4f, 1.8f, 0.4f);
            foreach (var arm in new[] { m.armL, m.armR })                                   // tentáculo
                B(arm, new Vector3(0, 0.15f, 0.1f), new Vector3(0.12f, 0.35f, 0.12f), seg);
            return m;
        }
    }
}
