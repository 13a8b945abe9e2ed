/*
 * Builds the blocky 3D models for a set of monsters, one static factory per monster, each taking a
 * root transform and a MonsterDef and returning a CharacterModel. Every factory except FSaci
 * starts from Skeleton. Each then moves the head, arm and leg transforms and hangs parts on them
 * at local offsets. Several factories take their main colours from d.color and d.color2 and derive
 * lighter or darker shades with Color.Lerp. Some set model flags (floatBob, blob, wingL/wingR) or
 * add Spinner components for parts that turn continuously.
 */
using UnityEngine;
using Unity.Collections;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // ---------------------------------------------------------------
        // Zona Leste
        // ---------------------------------------------------------------
        static CharacterModel FPineapple(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.25f);
            Transform t = m.torso;
            BagProps.Pineapple(P(t, new Vector3(0f, 0.42f, 0f), "Abacaxi"), 1.2f);
            B(t, new Vector3(0f, 0.5f, 0.30f), new Vector3(0.5f,0.1f,0.03f), Ink);
            // Mirrored pair: s = -1 puts the piece at x -0.11 and s = 1 at x 0.11. Its z of 0.317
            // lies past 0.315, which is 0.30 plus half the 0.03 z-size passed on the line above,
            // so the pair sits just in front of that band.
            foreach (float s in new[] {-1f,1f}) B(t, new Vector3(s*0.11f,0.5f,0.317f), new Vector3(0.16f,0.08f,0.01f), C(""), true);
            B(t, new Vector3(0f,0.34f,0.29f), new Vector3(0.14f,0.03f,0.01f), Ink);
            // The head goes to the same point as the band above, but the face pieces were attached
            // to the torso, so they stay put if the head moves.
            m.head.localPosition = new Vector3(0, 0.5f, 0.3f);
            // mocinha de sumo (macarena)
            m.armR.localPosition = new Vector3(0.34f,0.32f,0.1f);
            B(m.armR, new Vector3(0,0,0.14f), new Vector3(0.12f,0.12f,0.28f), C("4ac8ff"));
            B(m.armR, new Vector3(0,-0.10f,0.06f), new Vector3(0.08f,0.14f,0.08f), C(""));
            B(m.armR, new Vector3(0,0.10f,0.12f), new Vector3(0.10f,0.10f,0.10f), C(""));
            // Both legs receive identical Leg parameters; they differ only by the ±0.15 x offsets
            // set on the next line.
            foreach (Transform leg in new[]{m.legL,m.legR}) Leg(leg,0.25f,0.08f, C("3aa84a"),C(""),0.2f);
            m.legL.localPosition = new Vector3(-0.15f,0,0); m.legR.localPosition = new Vector3(0.15f,0,0);
            return m;
        }

        static CharacterModel FCoxinha(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.2f);
            Transform t = m.torso;
            BagProps.Coxinha(P(t, new Vector3(0f, 0.28f, 0f), "Coxinha"), 1.1f);
            FunEyes(t, 0.30f, 0.29f, 0.09f, 0.08f, false, 18f);
            B(t, new Vector3(0f,0.18f,0.29f), new Vector3(0.1f,0.08f,0.01f), Ink);
            foreach (float s in new[]{-1f,1f}) B(t, new Vector3(s*0.2f,0.16f,0.27f), new Vector3(0.06f,0.03f,0.01f), C(""));
            m.head.localPosition = new Vector3(0, 0.3f, 0.28f);
            foreach (Transform arm in new[]{m.armL,m.armR})
            {
                // The side comes from comparing transform identity: armR goes to x 0.3 and armL to
                // x -0.3.
                arm.localPosition = new Vector3(arm==m.armR?0.3f:-0.3f, 0.2f, 0f);
                B(arm, new Vector3(0,-0.08f,0), new Vector3(0.05f,0.16f,0.05f), C("c87a2a"));
            }
            foreach (Transform leg in new[]{m.legL,m.legR}) Leg(leg,0.2f,0.05f, C("c87a2a"),C("e84848"), 0.14f);
            m.legL.localPosition = new Vector3(-0.1f,0,0); m.legR.localPosition = new Vector3(0.1f,0,0);
            return m;
        }

        static CharacterModel FPastel(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1f);
            // floatBob is set right after Skeleton, and this model gets no legs positioned. The
            // wings assigned below are stored on the model for later use.
            m.floatBob = 0.20f;
            Color bg = d.color, fill = d.color2;
            Transform t = m.torso;
            B(t, Vector3.zero, new Vector3(0.9f,0.16f,0.56f), bg);
            B(t, new Vector3(0,0.06f,0), new Vector3(0.8f,0.1f,0.46f), Color.Lerp(bg,Color.white,0.15f));
            // Seven pieces along the front edge: x = -0.42 + i*0.14 runs -0.42, -0.28, … 0.42,
            // which is symmetric about the centre and stays inside the 0.9-wide base.
            for (int i = 0; i < 7; i++) B(t, new Vector3(-0.42f + i*0.14f, 0, 0.29f), new Vector3(0.08f,0.1f,0.05f), fill);
            // Four top pieces at x -0.30, -0.10, 0.10, 0.30, also centred on zero.
            for (int i = 0; i < 4; i++) B(t, new Vector3(-0.30f + i*0.20f, 0.12f, 0.05f), new Vector3(0.06f,0.02f,0.06f), C(""));
            FunEyes(t, 0.06f, 0.315f, 0.14f, 0.10f, true, 15f);
            // Each wing pivot sits at the body's side (±0.42). Its piece is offset a further ±0.2,
            // half its 0.4 width, so the wing extends outward from the pivot rather than through
            // the body.
            m.wingL = P(t, new Vector3(-0.42f,0.05f,-0.05f),"AsaL"); m.wingR = P(t, new Vector3(0.42f,0.05f,-0.05f),"AsaR");
            B(m.wingL, new Vector3(-0.2f,0,0), new Vector3(0.4f,0.02f,0.26f), Color.white);
            B(m.wingR, new Vector3(0.2f,0,0), new Vector3(0.4f,0.02f,0.26f), Color.white);
            m.head.localPosition = new Vector3(0,0.06f,0.30f);
            return m;
        }

        static CharacterModel FCapybara(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.35f);
            Color c = d.color, dark = d.color2;
            Transform t = m.torso;
            // corpo comprido
            B(t, new Vector3(0f,0.22f,-0.05f), new Vector3(0.64f,0.5f,1.0f), c);
            B(t, new Vector3(0f,0.44f,-0.05f), new Vector3(0.56f,0.12f,0.9f), Color.Lerp(c,Color.white,0.08f));
            // The head pivot is near the front of the long body (z 0.48), and the head parts below
            // are offset forward again from it.
            m.head.localPosition = new Vector3(0f, 0.40f, 0.48f);
            // cabeçona quadrada
            B(m.head, new Vector3(0f,0.02f,0.12f), new Vector3(0.5f,0.42f,0.5f), c);
            B(m.head, new Vector3(0f,-0.04f,0.38f), new Vector3(0.44f,0.3f,0.14f), dark);
            // Each iteration mirrors three head details across x: eyes at ±0.08, ears at ±0.18 and
            // marks at ±0.15.
            foreach (float s in new[]{-1f,1f})
            {
                B(m.head, new Vector3(s*0.08f,0.02f,0.455f), new Vector3(0.05f,0.04f,0.01f), Ink);
                B(m.head, new Vector3(s*0.18f,0.26f,0.02f), new Vector3(0.08f,0.08f,0.06f), dark);   // orelha
                B(m.head, new Vector3(s*0.15f,0.12f,0.37f), new Vector3(0.09f,0.03f,0.01f), Ink);
            }
            B(m.head, new Vector3(0f,0.34f,0.08f), new Vector3(0.22f,0.2f,0.22f), C(""));            // pelinho
            B(m.head, new Vector3(0f,0.46f,0.08f), new Vector3(0.05f,0.05f,0.05f), C("3aa84a"));      // folha
            B(m.head, new Vector3(0.05f,0.48f,0.10f), new Vector3(0.08f,0.02f,0.05f), C("4ac85a"));
            // 4 patas
            m.legL.localPosition = new Vector3(-0.22f,0,-0.35f); m.legR.localPosition = new Vector3(0.22f,0,-0.35f);
            // The arm transforms are reused as front legs at z 0.32, while the real legs sit at
            // the back at z -0.35. This gives four legs at the corners of the body.
            m.armL.localPosition = new Vector3(-0.22f,0,0.32f);  m.armR.localPosition = new Vector3(0.22f,0,0.32f);
            // All four limbs get the same Leg call, so front and back legs match exactly; the hoof
            // colour is the dark colour pushed 30% toward black.
            foreach (Transform leg in new[]{m.legL,m.legR,m.armL,m.armR})
                Leg(leg,0.32f,0.14f, dark, Color.Lerp(dark,Color.black,0.3f), 0.18f);
            return m;
        }

        static CharacterModel FSaci(Transform root, MonsterDef d)
        {
            var look = new CharacterLook { race=0, gender=0, hairStyle=13, eyeStyle=0, outfitStyle=24,
                accessory=0, skinO=d.color, hairO=C("1a1210"), eyeO=C("3a2418"), outfitO=C(""), accentO=d.color2 };
            // This monster starts from the humanoid VoxelFactory builder instead of Skeleton, with
            // d.color as skin and d.color2 both as accent and as the extra argument.
            CharacterModel m = VoxelFactory.BuildCharacter(root, look, d.color2);
            Color c = d.color2;
            // The hat is built as a stack that gets narrower as it rises: y 0.5, 0.64, 0.76, 0.78.
            // Each step shifts toward +x and -z, so the tip leans back and to one side.
            B(m.head, new Vector3(0,0.5f,0), new Vector3(0.52f,0.14f,0.5f), c);       // coroa do chapéu
            B(m.head, new Vector3(0.02f,0.64f,-0.04f), new Vector3(0.36f,0.16f,0.34f), c);
            B(m.head, new Vector3(0.08f,0.76f,-0.12f), new Vector3(0.20f,0.14f,0.20f), c);
            B(m.head, new Vector3(0.18f,0.78f,-0.26f), new Vector3(0.12f,0.1f,0.12f), c);
            B(m.head, new Vector3(0.24f,0.72f,-0.32f), new Vector3(0.08f,0.08f,0.08f), Color.white); // fio
            B(m.head, new Vector3(0,0.14f,0.26f), new Vector3(0.16f,0.04f,0.02f), Color.white);
            // flutua em redemoinho (gira no chão)
            for (int i = 0; i < m.legL.childCount; i++) m.legL.GetChild(i).gameObject.SetActive(false);
            // The whirl pivot is parented to m.root, not to a limb, so the Spinner added later
            // turns it about the model's vertical axis.
            Transform sw = P(m.root, new Vector3(0,0.2f,0),"Redemoinho");
            for (int i = 0; i < 8; i++)
            {
                // Eight pieces at 45° steps close a full circle. The radius grows from 0.40 to
                // 0.61 and the height from 0 to 0.42, giving a rising spiral. For example, i = 2
                // gives a = 90°, so the position is (0, 0.12, 0.46) with a y rotation of -90°.
                float a = i*45f*Mathf.Deg2Rad;
                Rt(sw, new Vector3(Mathf.Cos(a)*(0.4f+i*0.03f), i*0.06f, Mathf.Sin(a)*(0.4f+i*0.03f)),
                    new Vector3(0.22f,0.05f,0.08f), C(""), new Vector3(0,-i*45f,15f));
            }
            // The speed is set only on the y axis (540), so the whole spiral turns in the
            // horizontal plane.
            var spin = sw.gameObject.AddComponent<Spinner>(); spin.speed = new Vector3(0,540,0);
            return m;
        }

        // ---------------------------------------------------------------
        // Zona Norte
        // ---------------------------------------------------------------
        static CharacterModel FCooler(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.18f);
            Color bg = d.color, dark = d.color2;
            Transform t = m.torso;
            B(t, new Vector3(0,0.26f,0), new Vector3(0.82f,0.5f,0.56f), bg);
            // Six pieces at x -0.35 … 0.35. i%2 alternates y between 0.20 and 0.32 for a zigzag.
            // The z of 0.285 is just past the front face at 0.28, half of the 0.56 depth.
            for (int i = 0; i < 6; i++) B(t, new Vector3(-0.35f+i*0.14f, 0.20f + (i%2)*0.12f, 0.285f), new Vector3(0.05f,0.05f,0.01f), C("e4e8ee"));
            B(t, new Vector3(0,0.08f,0.285f), new Vector3(0.8f,0.06f,0.01f), dark);
            FunEyes(t, 0.32f, 0.29f, 0.17f, 0.12f, true, 24f);
            // The head pivot sits toward the back (z -0.26) and its lid piece is offset +0.26, so
            // the pivot lies near the lid's rear edge (half-depth 0.30).
            m.head.localPosition = new Vector3(0,0.52f,-0.26f);
            B(m.head, new Vector3(0,0.04f,0.26f), new Vector3(0.86f,0.10f,0.60f), bg);
            B(m.head, new Vector3(0,0.10f,0.26f), new Vector3(0.3f,0.04f,0.10f), dark);
            for (int i = 0; i < 5; i++) B(m.head, new Vector3(-0.28f + i*0.14f, -0.04f, 0.52f), new Vector3(0.08f,0.08f,0.06f), C(""), true);
            // garrafinhas FrutiVida laterais
            B(t, new Vector3(0.15f,0.5f,0.05f), new Vector3(0.12f,0.16f,0.12f), C("e84848"));
            B(t, new Vector3(-0.15f,0.5f,-0.05f), new Vector3(0.12f,0.16f,0.12f), C("4ac85a"));
            // Only the legs get a part here; both arms are left as Skeleton made them.
            foreach (Transform leg in new[]{m.legL,m.legR}) B(leg, new Vector3(0,-0.08f,0.04f), new Vector3(0.14f,0.1f,0.24f), C(""));
            m.legL.localPosition = new Vector3(-0.22f,0,0); m.legR.localPosition = new Vector3(0.22f,0,0);
            return m;
        }

        static CharacterModel FPopcorn(Transform root, MonsterDef d)
        {
            // No limbs are positioned or dressed for this model; the blob flag is set on the model
            // instead.
            var m = Skeleton(root, 0f); m.blob = true;
            Color c = d.color, dark = d.color2;
            Transform t = m.torso;
            B(t, new Vector3(0,0.30f,0), new Vector3(0.44f,0.40f,0.40f), c);
            B(t, new Vector3(-0.15f,0.48f,0.05f), new Vector3(0.26f,0.24f,0.26f), c);
            B(t, new Vector3(0.14f,0.46f,-0.06f), new Vector3(0.28f,0.26f,0.26f), Color.Lerp(c,Color.white,0.5f));
            B(t, new Vector3(0.05f,0.12f,0f), new Vector3(0.22f,0.16f,0.22f), dark);
            FunEyes(t, 0.32f, 0.205f, 0.08f, 0.07f, false, 18f);
            B(t, new Vector3(0,0.22f,0.205f), new Vector3(0.07f,0.05f,0.01f), Ink);
            m.head.localPosition = new Vector3(0,0.32f,0.20f);
            return m;
        }

        static CharacterModel FPigeon(Transform root, MonsterDef d, bool king)
        {
            // king selects the larger build. The Skeleton argument goes from 0.3 to 0.45, and s =
            // 1.4 scales the x and y sizes of the body, the wing spread and the head height.
            var m = Skeleton(root, king ? 0.45f : 0.3f);
            // Both shades come from d.color: dirt is 25% toward white and streak is 30% toward
            // black. Only the king variant also uses d.color2.
            Color box = d.color, dirt = Color.Lerp(box, Color.white, 0.25f), streak = Color.Lerp(box, Color.black, 0.3f);
            Transform t = m.torso;
            float s = king?1.4f:1f;
            // With king the body is 0.7 × 0.644 instead of 0.5 × 0.46. The z depth of 0.66 is not
            // scaled.
            B(t, new Vector3(0,0.26f,-0.04f), new Vector3(0.5f*s,0.46f*s,0.66f), box);
            B(t, new Vector3(0,0.20f,0.08f), new Vector3(0.46f*s,0.36f*s,0.52f), dirt);       // manchas
            B(t, new Vector3(0,0.46f*s,0.16f), new Vector3(0.36f,0.12f,0.24f), C(""));      // cabecinha
            B(t, new Vector3(0,0.40f*s,0.18f), new Vector3(0.32f,0.06f,0.22f), C("a86ac8")); // boina
            B(t, new Vector3(0,0.30f,-0.44f), new Vector3(0.34f,0.06f,0.24f), streak);      // cauda
            m.wingL = P(t, new Vector3(-0.26f*s,0.32f,-0.04f),"AsaL"); m.wingR = P(t, new Vector3(0.26f*s,0.32f,-0.04f),"AsaR");
            B(m.wingL, new Vector3(-0.06f,0,0), new Vector3(0.10f,0.3f,0.5f), streak);
            B(m.wingR, new Vector3(0.06f,0,0), new Vector3(0.10f,0.3f,0.5f), streak);
            m.head.localPosition = new Vector3(0, 0.56f*s, 0.22f);
            B(m.head, new Vector3(0,0.08f,0), new Vector3(0.3f,0.28f,0.3f), streak);
            B(m.head, new Vector3(0,0.05f,0.19f), new Vector3(0.08f,0.06f,0.12f), C(""));
            B(m.head, new Vector3(0,0.10f,0.17f), new Vector3(0.07f,0.04f,0.06f), C("f2f2ea"));
            // The loop variable is named sg because C# forbids reusing the name of the outer local
            // s inside the method.
            foreach (float sg in new[]{-1f,1f})
            {
                B(m.head, new Vector3(sg*0.12f,0.12f,0.10f), new Vector3(0.07f,0.07f,0.04f), C(""), true);
                B(m.head, new Vector3(sg*0.13f,0.12f,0.125f), new Vector3(0.035f,0.035f,0.01f), Ink);
            }
            foreach (Transform leg in new[]{m.legL,m.legR})
            {
                B(leg, new Vector3(0,-0.15f,0), new Vector3(0.05f,0.3f,0.05f), C(""));
                // Three toes per foot, at x -0.05, 0 and 0.05, pushed forward to z 0.06.
                for (int i = -1;i<=1;i++) B(leg, new Vector3(i*0.05f,-0.3f,0.06f), new Vector3(0.03f,0.03f,0.12f), C(""));
            }
            m.legL.localPosition = new Vector3(-0.12f,0,0); m.legR.localPosition = new Vector3(0.12f,0,0);
            // King-only additions: a crown and jewel on the head, a cape and collar on the back,
            // and a tall item in the right arm.
            if (king)
            {
                Color gold = d.color2;
                B(m.head, new Vector3(0,0.28f,0), new Vector3(0.30f,0.08f,0.30f), gold);
                for (int i=-1;i<=1;i++) B(m.head, new Vector3(i*0.10f,0.36f,0.12f), new Vector3(0.06f,0.10f,0.04f), gold);
                B(m.head, new Vector3(0,0.36f,0.14f), new Vector3(0.05f,0.05f,0.02f), C("e83a4a"), true);
                B(t, new Vector3(0,0.38f,-0.36f), new Vector3(0.66f,0.5f,0.04f), C("c82a3a"));   // manto
                B(t, new Vector3(0,0.62f,-0.34f), new Vector3(0.7f,0.08f,0.08f), Color.white);
                m.armR.localPosition = new Vector3(0.38f,0.30f,0.12f);
                // Two stacked pieces on the raised right arm: a thin 0.5-tall column centred at y
                // 0.20, topped by a wider block at y 0.50.
                B(m.armR, new Vector3(0,0.20f,0), new Vector3(0.05f,0.5f,0.05f), C(""));
                B(m.armR, new Vector3(0,0.50f,0), new Vector3(0.12f,0.24f,0.12f), C(""));
            }
            return m;
        }

        static CharacterModel FFridgeBoss(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.25f);
            Color c = d.color, light = Color.Lerp(c,C(""),0.4f), acc = d.color2;
            Transform t = m.torso;
            B(t, new Vector3(0,0.62f,0), new Vector3(0.92f,1.24f,0.72f), c);
            // porta
            B(t, new Vector3(0,0.62f,-0.37f), new Vector3(0.88f,1.20f,0.04f), light);
            B(t, new Vector3(0.36f,0.50f,0.37f), new Vector3(0.05f,0.4f,0.05f), light);
            // painel HUD
            B(t, new Vector3(-0.18f,0.72f,0.365f), new Vector3(0.18f,0.18f,0.02f), C(""));
            B(t, new Vector3(0.12f,0.72f,0.365f), new Vector3(0.18f,0.18f,0.02f), C("4a8aff"));
            // The pupil x values match the two panels above (-0.18 and 0.12). Their z of 0.38 puts
            // them in front of the panels' 0.365 + 0.01 face.
            foreach (float s in new[]{-0.18f,0.12f}) B(t, new Vector3(s,0.70f,0.38f), new Vector3(0.07f,0.07f,0.01f), Ink);
            // display de temperatura
            B(t, new Vector3(-0.15f,0.42f,0.366f), new Vector3(0.26f,0.20f,0.01f), C(""));
            // Three thin lines at y 0.48, 0.42 and 0.36, centred on the display at y 0.42.
            for (int i=0;i<3;i++) B(t, new Vector3(-0.15f,0.48f-i*0.06f,0.372f), new Vector3(0.2f,0.015f,0.005f), C(""));
            // ilhas de comida laterais → vira defesa
            for (int i = 0; i < 6; i++) B(t, new Vector3(-0.38f+i*0.15f, -(i%2)*0.06f,0.30f),
                new Vector3(0.07f,0.16f+(i%2)*0.08f,0.07f), acc, true);
            // retrato do Picanhão no topo
            m.head.localPosition = new Vector3(0, 1.26f, -0.35f);
            // The head pivot is at the top of the 1.24-tall body (y 1.26) and at z -0.35. This
            // part is offset +0.35, which recentres it over the body.
            B(m.head, new Vector3(0,0.22f,0.35f), new Vector3(0.92f,0.42f,0.72f), c);
            B(m.head, new Vector3(0,0.05f,0.68f), new Vector3(0.84f,0.04f,0.06f), acc, true);
            FunEyes(m.head, 0.26f, 0.715f, 0.20f, 0.16f, true, 20f);
            B(m.head, new Vector3(0.30f,0.44f,0.60f), new Vector3(0.16f,0.1f,0.12f), acc, true);
            foreach (Transform leg in new[]{m.legL,m.legR}) B(leg, new Vector3(0,-0.12f,0), new Vector3(0.16f,0.22f,0.16f), C(""));
            m.legL.localPosition = new Vector3(-0.3f,0,0); m.legR.localPosition = new Vector3(0.3f,0,0);
            return m;
        }

        static CharacterModel FWasherBoss(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.2f);
            Color dark = d.color, acc = d.color2;
            Transform t = m.torso;
            B(t, new Vector3(0,0.50f,0), new Vector3(0.96f, 1.0f,0.86f), dark);
            B(t, new Vector3(0,0.94f,0.20f), new Vector3(0.96f,0.16f,0.46f), Color.Lerp(dark,Color.black,0.08f));
            // Three lights across the top; only the middle one (i == 1) gets its own colour, and
            // the outer two use acc.
            for (int i = 0; i < 3; i++) B(t, new Vector3(-0.30f+i*0.20f, 0.96f, 0.435f), new Vector3(0.1f,0.06f,0.02f), i==1?C("4aff8a"):acc, true);
            // escotilha giratória
            Transform dr = P(t, new Vector3(0,0.46f,0.44f),"Porta");
            B(dr, Vector3.zero, new Vector3(0.66f,0.66f,0.04f), C(""));
            // A second copy of the door square turned 45° about z, so the two overlap into an
            // eight-pointed outline.
            Rt(dr, Vector3.zero, new Vector3(0.66f, 0.66f,0.04f), C(""), new Vector3(0,0,45f)); // losango
            B(dr, new Vector3(0,0,0.01f), new Vector3(0.5f,0.5f,0.03f), C(""), true);
            // The clothes pivot is a child of the door pivot. Its Spinner turns only about z
            // (420), so the clothes rotate in the door's plane while the frame stays still.
            Transform roll = P(dr, new Vector3(0,0,0.03f),"Roupa");
            B(roll, new Vector3(0.12f,0.05f,0), new Vector3(0.2f,0.14f,0.02f), C(""));
            B(roll, new Vector3(-0.10f,-0.1f,0), new Vector3(0.16f,0.2f,0.02f), C(""));
            B(roll, new Vector3(-0.05f,0.14f,0), new Vector3(0.14f,0.10f,0.02f), Color.white);
            roll.gameObject.AddComponent<Spinner>().speed = new Vector3(0,0,420f);
            // painéis do visor
            foreach (float s in new[]{-1f,1f})
                Rt(t, new Vector3(s*0.18f,0.84f,0.44f), new Vector3(0.26f,0.06f,0.03f), Ink, new Vector3(0,0,s*-20f));
            m.head.localPosition = new Vector3(0,0.84f,0.44f);
            foreach (Transform arm in new[]{m.armL,m.armR})
            {
                // The side sign comes from transform identity. It places each arm at x ±0.5 and
                // offsets its parts a further ±0.08 outward. This s is scoped to the loop body,
                // separate from the earlier loop's s.
                float s = arm==m.armR?1f:-1f;
                arm.localPosition = new Vector3(s*0.5f,0.6f,0);
                B(arm, new Vector3(s*0.08f,-0.2f,0), new Vector3(0.1f,0.44f,0.1f), C(""));
                B(arm, new Vector3(s*0.08f,-0.44f,0), new Vector3(0.16f,0.1f,0.16f), acc);
            }
            foreach (Transform leg in new[]{m.legL,m.legR}) B(leg, new Vector3(0,-0.1f,0), new Vector3(0.16f,0.18f,0.16f), C(""));
            m.legL.localPosition = new Vector3(-0.32f,0,0); m.legR.localPosition = new Vector3(0.32f,0,0);
            return m;
        }
    }
}
