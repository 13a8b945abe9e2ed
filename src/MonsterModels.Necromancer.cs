/*
 * Builds the necromancer model by taking the rig returned by Skeleton and hanging parts from its
 * named transforms: the hips, torso, arms, hands, head and weapon socket. Each part is a B or BR
 * call, a Skull call, or a P group holding its own parts. Every color comes from the MonsterDef's
 * color, color2 and fx, or from the Bone and Hole constants. Some arm, hand and head transforms
 * are moved before parts are added to them. The rest of the file holds static colors and small
 * helpers: point tests, a taper profile, a grain tint and boxes scaled by a fixed factor.
 */
using static SelvaNex.HiVoxel;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        static CharacterModel Necromancer(Transform root, MonsterDef d)
        {
            var sk = Skeleton(root, 1.10f);       // bone lich
            sk.floatBob = 0.12f;
            // robeD is the robe color moved 45% of the way to black, and boneD is Bone moved 30%
            // of the way, so the trim stays in the same hue as its base.
            Color robe = d.color, robeD = Color.Lerp(d.color, Color.black, 0.45f), bone = Bone, boneD = Color.Lerp(Bone, Color.black, 0.3f);
            Color gold = d.fx;

            #region skirt (tattered robe)
            var t = sk.torso;
            B(sk.hips, new Vector3(0f, -0.50f, 0f), new Vector3(0.66f, 1.0f, 0.5f), robeD);
            B(sk.hips, new Vector3(0f, -0.45f, 0.20f), new Vector3(0.30f, 0.95f, 0.14f), robe);   // front panel
            #region side panels
            foreach (float s in new[] { -1f, 1f })
            {
                B(sk.hips, new Vector3(s*0.22f, -0.45f, 0.21f), new Vector3(0.04f, 0.95f, 0.12f), d.color2);
                B(sk.hips, new Vector3(s*0.26f, -0.50f, -0.02f), new Vector3(0.18f, 1.0f, 0.46f), robe);
            }
            #endregion
            // These are the six ragged hem pieces. Their x runs from -0.28 to 0.27 in steps of
            // 0.11, and their y alternates between -1.03 and -1.09, which staggers the edge.
            for (int i = 0; i < 6; i++)
                B(sk.hips, new Vector3(-0.28f+i*0.11f, -1.03f-(i%2)*0.06f, 0.02f), new Vector3(0.10f,0.10f,0.48f), robeD);
            #region beads
            // The four beads step down the front panel, sitting at y -0.20, -0.40, -0.60 and
            // -0.80.
            for (int i = 0; i < 4; i++)
                B(sk.hips, new Vector3(0f, -0.20f - i*0.20f, 0.275f), new Vector3(0.10f, 0.06f, 0.01f), gold, true);
            #endregion
            B(sk.hips, new Vector3(0f, 0.02f, 0f), new Vector3(0.70f, 0.10f, 0.54f), boneD);        // sash
            #region sash beads
            // The seven sash beads are spaced 0.10 apart, from x -0.30 to 0.30.
            for (int i = 0; i < 7; i++) B(sk.hips, new Vector3(-0.30f+i*0.10f, 0.02f, 0.28f), new Vector3(0.07f,0.08f,0.04f), bone);
            #endregion
            #region stacked skulls at sash
            foreach (float x in new[] { -0.22f, 0.02f, 0.24f })
                Skull(sk.hips, 0.35f, bone, gold, new Vector3(x, -0.12f, 0.30f));
            #endregion
            #endregion

            B(t, new Vector3(0f, 0.32f, 0f), new Vector3(0.64f, 0.66f, 0.44f), robe);
            B(t, new Vector3(0f, 0.32f, 0.225f), new Vector3(0.22f, 0.6f, 0.02f), robeD);          // cloth front
            #region front trim
            foreach (float s in new[] { -1f, 1f })
                B(t, new Vector3(s*0.12f, 0.32f, 0.23f), new Vector3(0.03f, 0.6f, 0.02f), d.color2);
            #endregion
            #region soul core
            B(t, new Vector3(0f, 0.44f, 0.24f), new Vector3(0.14f,0.14f,0.03f), gold, true);
            B(t, new Vector3(0f, 0.44f, 0.25f), new Vector3(0.07f,0.07f,0.02f), Color.white, true);
            #endregion
            for (int bd = 0; bd < 3; bd++) B(t, new Vector3(0f, 0.16f + bd*0.07f, 0.235f), new Vector3(0.16f, 0.025f, 0.01f), Color.Lerp(gold, Color.black, 0.2f), true);
            #region rib cage
            for (int i = 0; i < 7; i++)
            {
                // Gives the angles -66, -44, -22, 0, 22, 44 and 66 degrees. The outer ribs sit at
                // x ≈ ±0.27 and y ≈ 0.85, and the centre rib sits at x 0 and y 0.90. Rib height
                // drops from 0.34 at the centre to 0.22 at the ends, and each rib is rolled by -a.
                float a = (i - 3) * 22f;
                BR(t, new Vector3(Mathf.Sin(a*Mathf.Deg2Rad)*0.30f, 0.82f + Mathf.Cos(a*Mathf.Deg2Rad)*0.08f, -0.14f),
                   new Vector3(0.10f, 0.34f - Mathf.Abs(i-3)*0.04f, 0.08f), bone, -15f, 0f, -a);
            }
            #endregion
            #region arms: robe + skull bracers
            foreach (var shL in new[] { sk.armL, sk.armR })
            {
                // s is -1 for the left arm and +1 for the right, so every x offset and roll below
                // mirrors across the body.
                float s = shL == sk.armL ? -1f : 1f;
                // This overwrites the arm pivot's local position before any part is attached, so
                // every offset in this loop is measured from the new pivot.
                shL.localPosition = new Vector3(s*0.40f, 0.58f, 0f);
                B(shL, new Vector3(s*0.05f, 0.08f, 0f), new Vector3(0.34f, 0.14f, 0.38f), robeD);
                Skull(shL, 0.75f, bone, gold, new Vector3(s*0.08f, 0.24f, 0.02f));
                // Three bone spikes fan outward at x = s·0.06, s·0.14 and s·0.22. The middle spike
                // is raised 0.06, and the rolls are -s·15, -s·33 and -s·51 degrees.
                for (int i = 0; i < 3; i++)
                    BR(shL, new Vector3(s*(0.06f+i*0.08f), 0.34f+(i==1?0.06f:0f), -0.08f), new Vector3(0.05f, 0.24f, 0.05f), boneD, -20f, 0f, -s*(15f+i*18f));
                B(shL, new Vector3(0f, -0.22f, 0f), new Vector3(0.20f, 0.42f, 0.20f), robe);
                B(shL, new Vector3(0f, -0.56f, 0f), new Vector3(0.30f, 0.34f, 0.30f), robeD);
                B(shL, new Vector3(0f, -0.72f, 0f), new Vector3(0.32f, 0.04f, 0.32f), d.color2);
            }
            var handL = sk.handL; var handR = sk.handR;
            // Both hands are moved to 0.80 below the arm pivot, which is lower than the sleeve
            // pieces at -0.56 and -0.72.
            handL.localPosition = new Vector3(0f, -0.80f, 0f); handR.localPosition = new Vector3(0f, -0.80f, 0f);
            foreach (var hand in new[] { sk.handL, sk.handR })
            {
                B(hand, Vector3.zero, new Vector3(0.12f, 0.08f, 0.12f), bone);
                // f = -1, 0 and 1 gives three fingers at x -0.04, 0 and 0.04, each pitched -12
                // degrees.
                for (int f = -1; f <= 1; f++)
                    BR(hand, new Vector3(f*0.04f, -0.10f, 0.03f), new Vector3(0.025f, 0.14f, 0.025f), bone, -12f, 0f, 0f);
            }
            #endregion
            #region soul flame
            // The flame group is parented to the left hand only, so it follows that hand. The glow
            // boxes and both components added below sit on this one group.
            var flame = P(sk.handL, new Vector3(0f, -0.22f, 0.12f), "SoulFlame");
            B(flame, Vector3.zero, new Vector3(0.20f,0.20f,0.20f), gold, true);
            B(flame, new Vector3(0f,0.12f,0f), new Vector3(0.12f,0.16f,0.12f), Color.Lerp(gold, Color.white, 0.5f), true);
            flame.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 220, 0);
            flame.gameObject.AddComponent<EmberFx>().color = gold;
            #endregion

            #region tattered back cape
            B(sk.torso, new Vector3(0f, -0.2f, -0.25f), new Vector3(0.74f, 1.7f, 0.05f), robeD);
            // The five cape tatters sit 0.15 apart, from x -0.30 to 0.30, with y alternating
            // between -1.10 and -1.22.
            for (int i = 0; i < 5; i++)
                B(sk.torso, new Vector3(-0.30f+i*0.15f, -1.10f-(i%2)*0.12f, -0.25f), new Vector3(0.12f,0.2f,0.05f), robeD);
            B(sk.torso, new Vector3(0f, 0.30f, -0.28f), new Vector3(0.50f,0.05f,0.02f), d.color2);
            #endregion

            #region hooded skull face (soulless)
            // The head is moved before the hood is built, so the hood, socket and skull offsets
            // are measured from this position.
            sk.head.localPosition = new Vector3(0f, 0.86f, 0.04f);
            var h = sk.head;
            B(h, new Vector3(0f,0.06f,-0.06f), new Vector3(0.54f,0.52f,0.52f), robe);             // hood
            B(h, new Vector3(0f,0.36f,-0.16f), new Vector3(0.30f,0.22f,0.30f), robe);             // hood top
            B(h, new Vector3(0f,0.50f,-0.28f), new Vector3(0.14f,0.16f,0.14f), robeD);            // drape
            // The dark socket sits at z 0.20, behind the eye glows at z 0.215.
            B(h, new Vector3(0f,0.03f, 0.20f), new Vector3(0.42f,0.46f,0.02f), Hole);             // face socket
            Skull(h, 0.95f, bone, gold, new Vector3(0f,0f,0.02f));
            #region face details
            foreach (float s in new[] { -1f, 1f })
                B(h, new Vector3(s*0.08f, 0.03f, 0.215f), new Vector3(0.07f,0.04f,0.01f), Color.Lerp(gold, Color.white, 0.4f), true);
            #endregion
            // The angles -60, -30, 0, 30 and 60 give five crown spikes at x ≈ ±0.21, ±0.12 and 0.
            // The centre spike is the tallest at 0.26 and sits furthest forward at z 0.08, while
            // the outer spikes are 0.16 tall and sit at z -0.04. Only the centre spike uses
            // color2, and each spike is rolled by -0.6a.
            for (int i = 0; i < 5; i++) { float a=(i-2)*30f;
                BR(h, new Vector3(Mathf.Sin(a*Mathf.Deg2Rad)*0.24f, 0.36f, 0.08f-Mathf.Abs(i-2)*0.06f), new Vector3(0.06f,0.26f-Mathf.Abs(i-2)*0.05f,0.06f), i==2?d.color2:bone, 0, 0, -a*0.6f); }
            B(h, new Vector3(0f,0.27f,0.10f), new Vector3(0.50f,0.05f,0.08f), d.color2);
            #endregion

            #region crown halo
            var halo = P(h, new Vector3(0f,0.45f,-0.05f), "SoulHalo");
            for (int i = 0; i < 8; i++) {
                // The eight beads are spaced 45 degrees apart on a radius of 0.42. Even indices
                // get size 0.07 and odd indices get 0.045.
                float a = i/8f*Mathf.PI*2f;
                B(halo, new Vector3(Mathf.Cos(a)*0.42f, 0f, Mathf.Sin(a)*0.42f), Vector3.one*(i%2==0?0.07f:0.045f), gold, true);
            }
            // The halo's Spinner speed is +70 on Y, while the souls group below gets -45.
            halo.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 70, 0);
            #endregion

            #region orbiting swarm souls
            var souls = P(sk.torso, new Vector3(0,0.1f,0), "Souls");
            for (int i = 0; i < 4; i++) {
                // The four souls sit 90 degrees apart on a radius of 0.95, with heights
                // alternating between 0 and 0.35. Each soul's flame is placed from the same sp, so
                // it stays with its skull.
                float a = i/4f*Mathf.PI*2f;
                var sp = new Vector3(Mathf.Cos(a)*0.95f, (i%2)*0.35f, Mathf.Sin(a)*0.95f);
                Skull(souls, 0.4f, Color.Lerp(gold,Color.white,0.55f), Color.white, sp);
                B(souls, sp+new Vector3(0,-0.12f,-0.06f), new Vector3(0.06f,0.14f,0.06f), gold, true);   // little flame
            }
            souls.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -45, 0);
            #endregion

            #region grand scythe (bone haft, skull pommel, vertebra haft, jointed blade)
            var w = sk.weaponSocket;
            // The fourteen haft segments run along z from -0.9 to 1.96. Even segments are 0.09
            // thick in robeD and odd segments are 0.12 thick in bone.
            for (int i = 0; i < 14; i++)
                B(w, new Vector3(0,0, -0.9f+i*0.22f), new Vector3(i%2==0?0.09f:0.12f, i%2==0?0.09f:0.12f, 0.20f), i%2==0?robeD:bone);   // vertebra
            // The pommel skull sits at z 2.16 and the blade pivot at 2.2, both beyond the last
            // haft segment.
            B(w, new Vector3(0,0,-1.0f), new Vector3(0.14f,0.14f,0.10f), d.color2);                  // ferrule band
            Skull(w, 0.5f, bone, gold, new Vector3(0, 0.06f, 2.16f));  // pommel cage
            var blade = P(w, new Vector3(0,0.08f,2.2f), "Blade");
            for (int i = 0; i < 8; i++) {
                // u = i/7 gives eight samples from 0 to 1 inclusive. The segment goes from y 0.12,
                // z -0.1 at u = 0 to y ≈ 0.62, z -1.6 at u = 1. The sine adds a bulge of up to
                // 0.12 between the ends, and the pitch sweeps from -18 to -40 degrees.
                float u = i/7f;
                var seg = new Vector3(0, 0.12f+u*0.5f+Mathf.Sin(u*Mathf.PI)*0.12f, -0.1f-u*1.5f);
                BR(blade, seg, new Vector3(0.05f, 0.26f-u*0.17f, 0.24f), C("2a2236"), -18f-u*22f, 0, 0);
                // The glow strip uses the same pitch as its segment. Its y offset moves from -0.13
                // to -0.05 as u grows.
                BR(blade, seg+new Vector3(0,-0.13f+u*0.08f,0.02f), new Vector3(0.055f,0.05f,0.24f), gold, -18f-u*22f, 0,0,true); // inner glow
            }
            #region chain wrap
            // The three links alternate which of the x and z sizes is thin, so neighbouring links
            // sit crosswise to each other.
            for (int i = 0; i < 3; i++) B(w, new Vector3(0f,-0.12f-i*0.10f,2.0f), new Vector3(i%2==0?0.05f:0.03f, 0.09f, i%2==0?0.03f:0.05f), C(""));
            #endregion
            #endregion
            // A second EmberFx goes on the model's root, on top of the one on the soul flame.
            sk.root.gameObject.AddComponent<EmberFx>().color = gold;
            return sk;
        }

        // Deep violet palette
        static readonly Color VoidCrystal = new Color(0.55f, 0.24f, 0.95f);
        static readonly Color VoidTip     = new Color(0.93f, 0.80f, 1.00f);
        static readonly Color VoidDeep    = new Color(0.16f, 0.05f, 0.26f);
        static readonly Color Ink         = new Color(0.08f, 0.06f, 0.10f);

        static readonly string[] DesertGlyphs = { "010111101", "111010111", "101111010", "110010011", "111101111" };

        static float smK = 1f;

        /// <summary>
        /// Scales the point uniformly, so (1, 2, 0) becomes (0.74, 1.48, 0).
        /// </summary>
        internal static Vector3 GolemV(float x, float y, float z) { return new Vector3(x, y, z) * 0.74f; }


        /// <summary>
        /// Both tests are strict, so a point lying exactly at y = -0.0525 or z = 0.125 is not
        /// trimmed.
        /// </summary>
        internal static bool JawTrim(Vector3 q) { return q.y<-0.0525f && q.z>0.125f; }

        /// <summary>
        /// Each tooth's x and y fields are compared with the point's x and z, and its z field is
        /// not read. The match tolerance is under 0.02 on each axis, and y must lie strictly
        /// between y0 and y1. An empty teeth array returns false.
        /// </summary>
        internal static bool InTooth(Vector3 q, Vector3[] teeth, float y0, float y1)
        { foreach (var c in teeth) if (Mathf.Abs(q.x-c.x)<0.02f && Mathf.Abs(q.z-c.y)<0.02f && q.y>y0 && q.y<y1) return true; return false; }

        /// <summary>
        /// Places two ellipsoids mirrored at x ±0.04 and 0.01 forward of c. The color lambda
        /// ignores its point argument, so each sample gets the same color.
        /// </summary>
        internal static void Nostrils(VG g, Vector3 c)
        {
            foreach (float s in new[] { -1f, 1f })
                g.Ellipsoid(c + new Vector3(s*0.04f, 0f, 0.01f), new Vector3(0.04f, 0.05f, 0.08f),
                    p => Col(C("221a18")));
        }


        static readonly Color UdVein  = new Color(0.78f, 0.32f, 1f);
        static readonly Color UdHot   = new Color(1, 0.55f, 0.95f);
        static readonly Color UdSmoke = new Color(0.12f, 0.05f, 0.18f);

        internal static Color CrackedGrain(Color c, Vector3 p)
        {
            // Where Sculpt.H at scale 0.035 comes out below 0.12, the grained color is multiplied
            // by 0.78. Elsewhere the grained color is returned unchanged.
            float g = Sculpt.H(p, 0.035f);
            return Sculpt.Grain(c, p) * (g < 0.12f ? 0.78f : 1f);
        }


        /// <summary>
        /// Narrows from 0.50 at y = 0 to 0.35 at y = 1.2. The clamp holds it at 0.50 for negative y
        /// and at 0.35 above 1.2. A sine ripple of ±0.03 is added on top, so y = 0.6 gives 0.425 +
        /// 0.03·sin(4.3) ≈ 0.398.
        /// </summary>
        internal static float TaperRadius(float y) { return Mathf.Lerp(0.50f, 0.35f, Mathf.Clamp01(y / 1.2f)) + Mathf.Sin(y * 5f + 1.3f) * 0.03f; }
        static readonly Color Bone = VoxelFactory.Hex("e8e2d0");
        static readonly Color Hole = VoxelFactory.Hex("15101c");

        // model-scale helpers
        internal static UnityEngine.GameObject YetiBox(UnityEngine.Transform t, float x, float y, float z, float sx, float sy, float sz, UnityEngine.Color c, bool lit = false) { return B(t, new Vector3(x, y, z) * 0.78f, new Vector3(sx, sy, sz) * 0.78f, c, lit); }
        /// <summary>
        /// Multiplies both the position and the size by 0.82 before calling B, so a layout written
        /// at full scale shrinks uniformly about its parent.
        /// </summary>
        internal static UnityEngine.GameObject AbomBox(UnityEngine.Transform tr, float x, float y, float z, float sx, float sy, float sz, UnityEngine.Color c, bool glow = false) { return B(tr, new Vector3(x, y, z) * 0.82f, new Vector3(sx, sy, sz) * 0.82f, c, glow); }
    }
}
