/*
 * Assembles monster character models from a MonsterDef's colours and model kind. Skeleton creates
 * the shared joint set first: Model, Hips and Torso, with the head and arms on the torso and the
 * legs on the hips. Each builder then hangs parts from those joints through B and moves the joints
 * to fit its shape. Puff starts from Blob's result. Quad takes body length, width, height and leg
 * length, and switches on d.model to pick the head.
 */
using UnityEngine;

namespace SelvaNex {
    public static partial class MonsterModels {
        /// <summary>
        /// Reuses Blob's plain body (mushroom=false), so the Blob defaults apply here too,
        /// including its head position and, for matching names, the sprout.
        /// </summary>
        static CharacterModel Puff(Transform root, MonsterDef d){
            var m=Blob(root,d,false);
            var t=m.torso;
            // Blob's body is 1.0 wide, so panels centred at ±0.56 with 0.18 thickness span
            // 0.47–0.65 and stand just outside each side; the next call puts a third one behind at
            // z -0.56.
            foreach(var side in new[]{-0.56f,0.56f}) B(t,new Vector3(side,0.42f,0),new Vector3(0.18f,0.5f,0.6f),d.color);
            B(t,new Vector3(0,0.42f,-0.56f),new Vector3(0.6f,0.5f,0.18f),d.color);
            foreach(var side in new[]{-0.26f,0.26f}){ B(t,new Vector3(side,0.98f,-.05f),new Vector3(0.16f,0.32f,0.12f),d.color); B(t,new Vector3(side,0.98f,0),new Vector3(0.08f,0.2f,0.06f),C("1c0c1e")); }
            B(t,new Vector3(0,0.72f,0.51f),new Vector3(0.14f,0.14f,0.02f),d.fx,true);
            B(t,new Vector3(0,0.3f,0.505f),new Vector3(0.1f,0.06f,0.02f),C("1c0c1e"));
            return m;
        }

        /// <summary>
        /// The hips sit at 0.75. Each leg's box spans -0.72 to 0, and the foot below it ends at
        /// -0.71-0.04 = -0.75, so the sole lands level with the Model origin.
        /// </summary>
        static CharacterModel Treant(Transform root, MonsterDef d){
            var m=Skeleton(root,0.75f);
            // hi is the bark colour moved 18% toward white. It is used for the face panel.
            var bark=d.color; var mid=d.color2; var hi=Color.Lerp(d.color,Color.white,0.18f);
            var leaf=C("6fc451"); var leafShade=C("4fa83f"); var woodD=C("2a1d12");
            var t=m.torso;
            B(t,new Vector3(0,0.42f,0),new Vector3(0.82f,0.92f,0.72f),bark);
            // The trunk is 0.72 deep, so its front face is at z 0.36. Face parts at 0.365–0.38 sit
            // just in front of it and stay visible.
            B(t,new Vector3(0,0.5f,0.365f),new Vector3(0.62f,0.56f,0.02f),hi);
            B(t,new Vector3(0.3f,0.2f,0.37f),new Vector3(0.12f,0.16f,0.02f),mid);
            Eyes(t,0.6f,0.38f,0.15f,0.15f,Color.black);
            foreach(var side in new[]{-0.25f,0.25f}) B(t,new Vector3(side,0.46f,0.38f),new Vector3(0.12f,0.06f,0.02f),woodD);
            B(t,new Vector3(0,0.42f,0.38f),new Vector3(0.12f,0.04f,0.02f),C("3a2418"));
            foreach(var side in new[]{-0.07f,0.07f}) B(t,new Vector3(side,0.44f,0.38f),new Vector3(0.04f,0.04f,0.02f),C("3a2418"));

            B(t,new Vector3(0,1.05f,0),new Vector3(1.3f,0.48f,1.2f),leaf);
            B(t,new Vector3(0.05f,1.36f,-0.02f),new Vector3(0.95f,0.36f,0.9f),leafShade);
            B(t,new Vector3(-0.05f,1.6f,0.02f),new Vector3(0.5f,0.24f,0.5f),woodD);
            B(t,new Vector3(0,0.82f,0.5f),new Vector3(1.1f,0.12f,0.2f),leafShade);
            var blossoms=new[]{"ffd0e8","ffffff","ffe27a"};
            // The six blossoms are 60° apart on an ellipse with radius 0.55 in x and 0.5 in z, and
            // their height alternates between 1.12 and 1.34. For example, i=1 gives a=π/3,
            // x≈0.275, z≈0.433, y=1.34 and colour blossoms[1]. i%3 cycles the colours, so each of
            // the three colours appears twice.
            for(int i=0;i<6;i++){
                float a=i/6f*Mathf.PI*2;
                B(t,new Vector3(Mathf.Cos(a)*0.55f,1.12f+(i%2)*0.22f,Mathf.Sin(a)*0.5f),Vector3.one*0.12f,C(blossoms[i%3]),true);
            }
            B(t,new Vector3(0.3f,1.55f,0.15f),Vector3.one*0.12f,d.fx,true);
            // This replaces Skeleton's default head offset of (0,0.5,0.3) and centres the head
            // high inside the canopy.
            m.head.localPosition=new Vector3(0,1.45f,0);
            m.armL.localPosition=new Vector3(-0.44f,0.62f,0); m.armR.localPosition=new Vector3(0.44f,0.62f,0);
            foreach(var arm in new[]{m.armL,m.armR}){
                // s is -1 for the left limb and 1 for the right. Multiplying x offsets and Z
                // angles by s mirrors one layout onto both sides.
                float s=arm==m.armL?-1f:1f;
                B(arm,new Vector3(s*0.04f,-0.24f,0),new Vector3(0.13f,0.5f,0.13f),bark);
                B(arm,new Vector3(s*0.10f,-0.10f,0),new Vector3(0.06f,0.20f,0.06f),bark).transform.localRotation=Quaternion.Euler(0,0,-s*40);
                B(arm,new Vector3(s*0.16f,0,0),new Vector3(0.12f,0.08f,0.10f),woodD);
                B(arm,new Vector3(s*0.04f,-0.52f,0),new Vector3(0.22f,0.16f,0.22f),leaf);
            }
            m.legL.localPosition=new Vector3(-0.20f,0,0); m.legR.localPosition=new Vector3(0.20f,0,0);
            foreach(var leg in new[]{m.legL,m.legR}){
                B(leg,new Vector3(0,-0.36f,0),new Vector3(0.24f,0.72f,0.26f),mid);
                B(leg,new Vector3(0,-0.71f,0.07f),new Vector3(0.30f,0.08f,0.40f),mid);
                // s takes only the values -1 and 1, giving two toes at x ±0.12 turned ±30° about
                // Y.
                for(int s=-1;s<=1;s+=2) B(leg,new Vector3(s*0.12f,-0.72f,0.18f),new Vector3(0.06f,0.05f,0.18f),bark).transform.localRotation=Quaternion.Euler(0,s*30,0);
            }
            return m;
        }

        /// <summary>
        /// The hips are raised to 1.1 and floatBob is set, unlike the grounded builders, which use
        /// hipsY 0.
        /// </summary>
        static CharacterModel EyeBat(Transform root, MonsterDef d){
            var m=Skeleton(root,1.1f);
            m.floatBob=0.25f;
            var t=m.torso;
            B(t,new Vector3(0,0.3f,0),new Vector3(0.9f,0.9f,0.9f),d.color);
            B(t,new Vector3(0,0.3f,0.45f),new Vector3(0.5f,0.5f,0.04f),d.color2);
            B(t,new Vector3(0,0.3f,0.47f),new Vector3(0.22f,0.26f,0.04f),C("15101c"));
            B(t,new Vector3(-0.1f,0.42f,0.49f),Vector3.one*0.08f,Color.white,true);
            B(t,new Vector3(0.36f,0.12f,0.455f),new Vector3(0.16f,0.03f,0.02f),C("e05a6a"));
            B(t,new Vector3(-0.34f,0.5f,0.455f),new Vector3(0.12f,0.03f,0.02f),C("e05a6a"));
            B(t,new Vector3(0,0.76f,0.04f),new Vector3(0.96f,0.16f,0.9f),C("15101c"));
            foreach(var x in new[]{-0.3f,0f,0.3f}) B(t,new Vector3(x,0.90f,0),new Vector3(0.1f,0.14f,0.1f),C("15101c"));
            m.armL.localPosition=new Vector3(-0.45f,0.4f,-0.05f); m.armR.localPosition=new Vector3(0.45f,0.4f,-0.05f);
            foreach(var wing in new[]{m.armL,m.armR}){
                // The wings are the arm joints moved to the body's upper back corners. As in
                // Treant, s mirrors the offsets outward.
                float s=wing==m.armL?-1f:1f;
                B(wing,new Vector3(s*0.35f,0.05f,0),new Vector3(0.6f,0.06f,0.42f),C("15101c"));
                B(wing,new Vector3(s*0.62f,0.10f,-0.10f),new Vector3(0.12f,0.12f,0.12f),C("15101c"));
                B(wing,new Vector3(s*0.40f,0,0.22f),new Vector3(0.5f,0.04f,0.06f),d.fx,true);
            }
            // Places four dangling parts 90° apart, rotated 0.4 rad, on a 0.22 ring under the
            // body. Each one tilts up to 20° outward. For example, i=0 gives a=0.4, position
            // ≈(0.203,-0.30,0.086) and rotation ≈(7.8°,0,18.4°).
            for(int i=0;i<4;i++){
                float a=i/4f*Mathf.PI*2+0.4f;
                B(t,new Vector3(Mathf.Cos(a)*0.22f,-0.30f,Mathf.Sin(a)*0.22f),new Vector3(0.08f,0.4f,0.08f),d.color2).transform.localRotation=Quaternion.Euler(Mathf.Sin(a)*20,0,Mathf.Cos(a)*20);
            }
            m.head.localPosition=new Vector3(0,0.30f,0.45f);
            return m;
        }

        /// <summary>
        /// hipsY 0 and blob=true match Blob's setup. The lower box is built on the torso and the
        /// lid on the head joint.
        /// </summary>
        static CharacterModel Mimic(Transform root, MonsterDef d){
            var m=Skeleton(root,0f);
            m.blob=true;
            var t=m.torso;
            B(t,new Vector3(0,0.30f,0),new Vector3(1.00f,0.58f,0.75f),d.color);
            foreach(var side in new[]{-0.36f,0.36f}) B(t,new Vector3(side,0.30f,0),new Vector3(0.08f,0.60f,0.77f),d.color2);
            B(t,new Vector3(0,0.62f,0),new Vector3(0.9f,0.06f,0.65f),C("1c0c14"));
            // The six teeth run x = -0.40, -0.24, -0.08, 0.08, 0.24, 0.40, which is symmetric
            // about the centre. The lid row repeats the same spacing.
            for(int i=0;i<6;i++) B(t,new Vector3(-0.40f+i*0.16f,0.66f,0.33f),new Vector3(0.08f,0.10f,0.06f),Color.white);
            B(t,new Vector3(0,0.66f,0.42f),new Vector3(0.24f,0.05f,0.45f),C("1c0c14")).transform.localRotation=Quaternion.Euler(18,0,0);
            // The head joint sits at the box's back top edge (torso box top ≈0.59). The lid parts
            // therefore turn about that edge, and the -22° X rotation lifts the front of the lid.
            m.head.localPosition=new Vector3(0,0.62f,-0.36f);
            m.head.localRotation=Quaternion.Euler(-22,0,0);
            // An offset of z 0.37 from a joint at z -0.36 puts the lid's centre at ≈0.01. That
            // lines it up with the lower box, which is centred at z 0.
            B(m.head,new Vector3(0,0.12f,0.37f),new Vector3(1.02f,0.26f,0.77f),d.color);
            foreach(var side in new[]{-0.36f,0.36f}) B(m.head,new Vector3(side,0.12f,0.37f),new Vector3(0.08f,0.28f,0.79f),d.color2);
            for(int i=0;i<6;i++) B(m.head,new Vector3(-0.40f+i*0.16f,-0.04f,0.7f),new Vector3(0.08f,0.12f,0.06f),Color.white);
            B(m.head,new Vector3(0,0.02f,0.77f),new Vector3(0.14f,0.18f,0.04f),d.color2,true);
            foreach(var side in new[]{-0.18f,0.18f}) B(m.head,new Vector3(side,-0.02f,0.5f),new Vector3(0.1f,0.08f,0.04f),C("15101c"),true);
            B(t,new Vector3(0.3f,0.68f,0.1f),new Vector3(0.12f,0.04f,0.12f),C("15101c"),true);
            B(t,new Vector3(-0.22f,0.68f,-0.1f),new Vector3(0.10f,0.04f,0.10f),C("15101c"),true);
            return m;
        }

        /// <summary>
        /// The trunk is 0.62 square and 1.5 tall. Two arms are each built from a short horizontal
        /// piece plus an upright piece, on opposite sides at different heights.
        /// </summary>
        static CharacterModel Cactus(Transform root, MonsterDef d){
            var m=Skeleton(root,0);
            m.blob=true;
            var t=m.torso;
            B(t,new Vector3(0,0.75f,0),new Vector3(0.62f,1.5f,0.62f),d.color);
            foreach(var s in new[]{-0.18f,0.18f}) B(t,new Vector3(s,0.75f,0.315f),new Vector3(0.06f,1.4f,0.02f),d.color2);
            B(t,new Vector3(0.45f,0.80f,0),new Vector3(0.32f,0.2f,0.22f),d.color);
            B(t,new Vector3(0.55f,1.08f,0),new Vector3(0.22f,0.5f,0.22f),d.color);
            B(t,new Vector3(-0.42f,0.60f,0),new Vector3(0.26f,0.18f,0.20f),d.color);
            B(t,new Vector3(-0.50f,0.82f,0),new Vector3(0.20f,0.36f,0.20f),d.color);
            var s2=C("e8e2d0");
            // Each row is x, y, z for one needle, and the loop takes its count from GetLength(0),
            // so rows can be added freely. The ±0.32 and 0.32 values sit just outside the trunk's
            // 0.31 half-width. 0.67 is just past the right arm's outer face at 0.66.
            var needles=new[,]{ {0.32f,0.40f,0.1f}, {-0.32f,1.10f,-0.1f}, {0.32f,1.25f,-0.15f},
                {-0.32f,0.30f,0.12f}, {0.10f,1.20f,0.32f}, {-0.12f,0.50f,0.32f}, {0.67f,1.20f,0} };
            for(int i=0;i<needles.GetLength(0);i++) B(t,new Vector3(needles[i,0],needles[i,1],needles[i,2]),Vector3.one*0.06f,s2);
            B(t,new Vector3(0,1.55f,0),new Vector3(0.3f,0.12f,0.3f),C("ff7ab8"));
            B(t,new Vector3(0,1.62f,0),Vector3.one*0.1f,d.fx,true);
            Eyes(t,1.12f,0.315f,0.13f,0.10f,Color.black);
            // Brows at x ±0.13 are tilted ∓20° about Z, so they mirror each other.
            foreach(var s3 in new[]{-1f,1f}) B(t,new Vector3(s3*0.13f,1.24f,0.32f),new Vector3(0.16f,0.04f,0.02f),C("15101c")).transform.localRotation=Quaternion.Euler(0,0,s3*-20);
            B(t,new Vector3(0,0.92f,0.315f),new Vector3(0.16f,0.05f,0.02f),C("15101c"));
            m.head.localPosition=new Vector3(0,1.1f,0.3f);
            return m;
        }

        /// <summary>
        /// Every builder starts here. hipsY becomes the hips' height and is also stored on the
        /// model. The head, arm and leg offsets are only defaults; most builders overwrite some of
        /// them.
        /// </summary>
        static CharacterModel Skeleton(Transform root, float hipsY){
            var m=new CharacterModel{ hipsY=hipsY, root=P(root,Vector3.zero,"Model") };
            m.hips=P(m.root,new Vector3(0,hipsY,0),"Hips");
            m.torso=P(m.hips,Vector3.zero,"Torso");
            m.head=P(m.torso,new Vector3(0,0.5f,0.3f),"Head");
            m.armL=P(m.torso,new Vector3(-0.3f,0,0),"ArmL"); m.armR=P(m.torso,new Vector3(0.3f,0,0),"ArmR");
            m.legL=P(m.hips,new Vector3(-0.2f,0,0),"LegL"); m.legR=P(m.hips,new Vector3(0.2f,0,0),"LegR");
            // The hands and socket all have zero offsets. The weapon socket therefore starts
            // exactly at the right arm joint's origin and follows wherever a builder moves armR.
            m.handR=P(m.armR,Vector3.zero,"HandR"); m.handL=P(m.armL,Vector3.zero,"HandL");
            m.weaponSocket=P(m.handR,Vector3.zero,"Socket");
            return m;
        }

        /// <summary>
        /// Adds a mirrored pair of eyes at ±spread, each size wide and 1.3×size tall. c is used
        /// only when glow is true; otherwise the fixed dark colour is used.
        /// </summary>
        static void Eyes(Transform t, float y, float z, float spread, float size, Color c, bool glow=false, bool moving=false){
            foreach(var side in new[]{-spread,spread}){
                B(t,new Vector3(side,y,z),new Vector3(size,size*1.3f,0.04f),glow?c:C("15101c"),glow);
                // The highlight for non-glowing eyes is a cube size×0.35 wide, shifted up and
                // inward and 0.02 forward. With size 0.15 that is a 0.0525 cube offset by
                // (-0.03,+0.0375).
                if(!glow) B(t,new Vector3(side-size*.2f,y+size*.25f,z+.02f),Vector3.one*size*.35f,Color.white,true);
            }
        }

        /// <summary>
        /// mushroom picks between a stalk-and-cap body and a rounded body. Both branches end with
        /// the same head position.
        /// </summary>
        static CharacterModel Blob(Transform root, MonsterDef d, bool mushroom){
            var m=Skeleton(root,0f);
            m.blob=true;
            var t=m.torso;
            if(mushroom){
                B(t,new Vector3(0,0.45f,0),new Vector3(0.6f,0.9f,0.6f),d.color2);
                B(t,new Vector3(0,1.0f,0),new Vector3(1.4f,0.45f,1.4f),d.color,true);
                B(t,new Vector3(0,1.3f,0),new Vector3(0.9f,0.3f,0.9f),Color.Lerp(d.color,Color.white,0.3f),true);
                B(t,new Vector3(0.4f,1.15f,0.45f),Vector3.one*0.18f,Color.white,true);
                B(t,new Vector3(-0.35f,1.2f,-0.3f),Vector3.one*0.15f,Color.white,true);
                Eyes(t,0.55f,0.31f,0.13f,0.12f,Color.black);
            } else {
                B(t,new Vector3(0,0.4f,0),new Vector3(1.0f,0.8f,1.0f),d.color);
                B(t,new Vector3(0,0.38f,0),new Vector3(0.6f,0.5f,0.6f),d.color2);
                B(t,new Vector3(0,0.82f,0),new Vector3(0.7f,0.08f,0.7f),Color.Lerp(d.color,Color.white,0.4f));
                Eyes(t,0.5f,0.51f,0.2f,0.15f,Color.black);
                // This branch reads d.name, so a null name throws here when mushroom is false;
                // that includes every Puff.
                if(d.name.StartsWith("Tota")){ // plant sprout
                    B(t,new Vector3(0,0.95f,0),new Vector3(0.07f,0.22f,0.07f),C("1c0c1e"));
                    B(t,new Vector3(0.12f,1.08f,0),new Vector3(0.3f,0.05f,0.16f),C("6fd65a")).transform.localRotation=Quaternion.Euler(0,0,22);
                    B(t,new Vector3(-0.09f,1.03f,0.02f),new Vector3(0.2f,0.05f,0.12f),C("8ae86a")).transform.localRotation=Quaternion.Euler(0,25,-18);
                    B(t,new Vector3(0.22f,0.62f,0.38f),new Vector3(0.12f,0.08f,0.04f),C("ff9ab8"));
                    B(t,new Vector3(-0.22f,0.62f,0.38f),new Vector3(0.12f,0.08f,0.04f),C("ff9ab8"));
                }
            }
            m.head.localPosition=new Vector3(0,0.6f,0);
            return m;
        }

        /// <summary>
        /// hipsY = legLen + hgt/2 puts the torso box's bottom at height legLen. For example, len
        /// 1.2, wid 0.8, hgt 0.6, legLen 0.4 gives hipsY 0.7.
        /// </summary>
        static CharacterModel Quad(Transform root, MonsterDef d, float len, float wid, float hgt, float legLen){
            var m=Skeleton(root,legLen+hgt*0.5f);
            var t=m.torso;
            B(t,Vector3.zero,new Vector3(wid,hgt,len),d.color);
            B(t,new Vector3(0,hgt*0.5f,-len*0.05f),new Vector3(wid*0.8f,0.12f,len*0.8f),d.color2);
            m.head.localPosition=new Vector3(0,hgt*0.2f,len*0.5f);
            var head=m.head;
            // The head size has a floor of 0.45: hgt 0.5 still gives 0.45, while hgt 0.8 gives
            // 0.6. Only the Boar case uses it.
            float hs=Mathf.Max(0.45f,hgt*0.75f);
            // Kinds not listed here, Dragon included, get no head parts from this switch; they
            // keep only the moved head joint.
            switch(d.model){
                case MModel.Boar:
                    B(head,new Vector3(0,0,0.25f),new Vector3(hs*1.1f,hs,hs),d.color);
                    B(head,new Vector3(0,-0.08f,0.62f),new Vector3(0.36f,0.30f,0.18f),C("e8a090"));
                    foreach(var s in new[]{-0.22f,0.22f}){ B(head,new Vector3(s,-0.1f,0.6f),new Vector3(0.08f,0.26f,0.08f),Color.white);
                        B(head,new Vector3(s*1.2f,0.36f,0.1f),new Vector3(0.14f,0.2f,0.08f),d.color2); }
                    Eyes(head,0.12f,0.53f,0.18f,0.08f,Color.black);
                    break;
                case MModel.Wolf:
                    B(head,new Vector3(0,0.05f,0.25f),new Vector3(0.5f,0.45f,0.5f),d.color);
                    B(head,new Vector3(0,0.01f,0.6f),new Vector3(0.3f,0.13f,0.35f),d.color2);
                    // The jaw gets its own joint. Its box spans z 0 to 0.35 forward of that joint,
                    // so the joint sits at the jaw's rear edge.
                    var jaw=P(head,new Vector3(0,-0.055f,0.43f),"Jaw");
                    B(jaw,new Vector3(0,-0.06f,0.175f),new Vector3(0.3f,0.12f,0.35f),d.color2);
                    foreach(var s in new[]{-0.16f,0.16f}) B(head,new Vector3(s,0.38f,0.15f),new Vector3(0.12f,0.25f,0.08f),d.color2);
                    Eyes(head,0.12f,0.51f,0.13f,0.08f,d.fx,true);
                    break;
                case MModel.Scorpion:
                    B(head,new Vector3(0,0,0.15f),new Vector3(0.7f,0.35f,0.4f),d.color);
                    Eyes(head,0.1f,0.36f,0.12f,0.07f,C("ffe24a"),true);
                    foreach(var s in new[]{-0.55f,0.55f}){ B(head,new Vector3(s,0,0.5f),new Vector3(0.25f,0.2f,0.6f),d.color2);
                        B(head,new Vector3(s,0,0.85f),new Vector3(0.35f,0.18f,0.25f),d.color2); } // pincers
                    // The Scorpion tail is made here. Wolf and Boar get theirs after the switch,
                    // so each kind assigns m.tail at most once.
                    m.tail=P(m.torso,new Vector3(0,hgt*0.4f,-len*0.5f),"Tail");
                    B(m.tail,new Vector3(0,0.25f,-0.15f),new Vector3(0.25f,0.5f,0.25f),d.color);
                    B(m.tail,new Vector3(0,0.65f,-0.05f),new Vector3(0.22f,0.4f,0.22f),d.color);
                    B(m.tail,new Vector3(0,0.95f,0.15f),new Vector3(0.20f,0.25f,0.35f),d.color);
                    B(m.tail,new Vector3(0,0.9f,0.40f),new Vector3(0.12f,0.12f,0.25f),d.fx,true); // stinger
                    break;
                case MModel.Frog:
                    B(head,new Vector3(0,0.05f,0.1f),new Vector3(1.0f,0.45f,0.6f),d.color);
                    B(head,new Vector3(0,-0.12f,0.15f),new Vector3(0.9f,0.15f,0.55f),d.color2);
                    foreach(var s in new[]{-0.32f,0.32f}){
                        B(head,new Vector3(s,0.32f,0.12f),new Vector3(0.28f,0.28f,0.28f),d.color);
                        B(head,new Vector3(s,0.34f,0.27f),new Vector3(0.16f,0.18f,0.04f),C("15101c"));
                    }
                    break;
            }
            // The front legs are the arm joints, hung from the torso at -0.3·hgt. The hind legs
            // hang from the hips at 0, and each hind box is stretched by 0.3·hgt. As a result, the
            // lower ends of both pairs land within 0.025 of each other, about 0.2·hgt above the
            // Model origin.
            float legX=wid*0.4f;
            m.armL.localPosition=new Vector3(-legX,-hgt*0.3f,len*0.32f); m.armR.localPosition=new Vector3(legX,-hgt*0.3f,len*0.32f);
            m.legL.localPosition=new Vector3(-legX,0,-len*0.32f); m.legR.localPosition=new Vector3(legX,0,-len*0.32f);
            // Leg thickness is 0.3 for Frog, 0.42 for Dragon and 0.22 otherwise. The hind legs
            // widen Frog's to 0.48 and deepen every kind by ×1.2, for example 0.22 becomes 0.264.
            foreach(var leg in new[]{m.armL,m.armR}) B(leg,new Vector3(0,-legLen*0.5f,0),new Vector3(d.model==MModel.Frog?0.3f:d.model==MModel.Dragon?0.42f:0.22f,legLen+0.05f,d.model==MModel.Frog?0.3f:d.model==MModel.Dragon?0.42f:0.22f),d.color2);
            foreach(var leg in new[]{m.legL,m.legR}) B(leg,new Vector3(0,-legLen*0.5f-hgt*0.15f,0),new Vector3(d.model==MModel.Frog?0.3f*1.6f:d.model==MModel.Dragon?0.42f:0.22f,legLen+hgt*0.3f,(d.model==MModel.Frog?0.3f:d.model==MModel.Dragon?0.42f:0.22f)*1.2f),d.color2);
            // The tail depth is 0.7 for Wolf and 0.25 for Boar. It is centred 0.3 behind the tail
            // joint, which sits at the torso's rear face, -len/2.
            if(d.model==MModel.Wolf||d.model==MModel.Boar){
                m.tail=P(m.torso,new Vector3(0,hgt*0.3f,-len*0.5f),"Tail");
                B(m.tail,new Vector3(0,0.05f,-0.3f),new Vector3(0.14f,0.14f,d.model==MModel.Wolf?0.7f:0.25f),d.color2);
            }
            return m;
        }
    }
}
