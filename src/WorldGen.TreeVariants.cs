/*
 * Builds decorative scenery out of boxes: several tree species, beach objects, stones and shrubs.
 * Every shape is a series of Cube calls placed around a ground point (x,g,z) and sized by a scale
 * s. Variation comes from H01 and Hash, which are salted with the integer cell x,z plus a
 * per-feature constant, so the same cell rebuilds the same way. BeachDecor, TreeVar, StoneVar and
 * ShrubVar choose variants by comparing those values with thresholds. Palm relies on the static
 * helpers FrondY and rxOf.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// Oak rescales s by 1.45 before anything else, so every later size uses the enlarged
        /// value; with s=1 the trunk height tH is 2.4*1.45=3.48. Trunk widths mix a fixed part with
        /// a scaled part, so small oaks keep a minimum thickness.
        /// </summary>
        void Oak(float x,float g,float z,float s,Color leaf,Color leaf2)///oak tree
        {s*=1.45f;float tH=2.4f*s;Cube(x,g,z,0.45f+0.25f*s,tH,0.45f+0.25f*s,C("4e3826"),true);///trunk
            Cube(x,g,z,0.8f+0.3f*s,0.4f,0.8f+0.3f*s,C("6b4a2f"),false);///bark flare
            // The upper trunk starts 0.1 below tH, so it overlaps the lower trunk instead of
            // leaving a seam.
            Cube(x,g+tH-0.1f,z,0.4f+0.2f*s,1.6f*s,0.4f+0.2f*s,C("4e3826"),false);///top trunk
            Cube(x,g+tH,z,3.2f*s,1.8f*s,3.2f*s,Sw(leaf,0.3f),false);///canopy core
            // The crown rises 1.6*s above the canopy core, less than the core's 1.8*s height, so
            // the two leaf boxes interpenetrate.
            Cube(x+0.3f,g+tH+1.6f*s,z-0.2f,2.4f*s,1.3f*s,2.4f*s,Sw(leaf2,0.3f),false);///crown
            Cube(x-0.7f*s,g+tH+0.4f,z+0.6f*s,1.4f*s,1.2f*s,1.4f*s,Sw(leaf2,0.3f),false);///side
            Cube(x+0.85f*s,g+tH+0.6f,z-0.55f*s,1.2f*s,1f*s,1.2f*s,Sw(leaf,0.3f),false);///front
        }
        /// <summary>
        /// r picks the object through cumulative else-if bands: below 0.08 a palm, then flowers to
        /// 0.13, starfish to 0.16, rock to 0.19, log to 0.21, seaweed to 0.27 and a tide pool to
        /// 0.28. From 0.28 upward nothing is placed; for example r=0.15 gives a starfish.
        /// </summary>
        void BeachDecor(int x,int z,float cx,float cz,float g,float r,float s)///beach decor
        {
            // h uses its own salt (9), so the starfish colour and the tide-pool gate do not move
            // with r.
            float h=H01(x,z,9);/// height hash
            // The palm gets s times TreeVar for this cell, so palm sizes vary with the cell's size
            // band.
            if(r<0.08f)Palm(cx,g,cz,s*TreeVar(x,z));else if(r<0.13f)
            {string[] cs={"ffb4c8","f8f4ec","ffe08a","ffcfa8"};for(int i=0;i<3;i++){/// flower colors
                    // Centring each hash on 0.5 spreads the three flowers on both sides of the
                    // cell centre. Salts 20+i, 30+i and 40+i give each flower independent values.
                    float dx=(H01(x,z,20+i)-0.5f)*2.4f,dz=(H01(x,z,30+i)-0.5f)*2.4f;///offsets
                    // The trailing modulo keeps the index inside the four-entry array even if the
                    // product equals cs.Length.
                    Color c=C(cs[(int)(H01(x,z,40+i)*cs.Length)%cs.Length]);///petal color
                    Cube(cx+dx,g,cz+dz,0.22f,0.1f,0.18f,c,false);///petal
                    // The stamen is raised by 0.1, the petal's height, and blended 40% toward
                    // white.
                    Cube(cx+dx,g+0.1f,cz+dz,0.12f,0.06f,0.1f,Color.Lerp(c,Color.white,0.4f),false);}///stamen
            }
            else if(r<0.16f)///starfish
            {Color c=h<0.5f?C("c8563a"):C("e0884e");///variant color
                // Two equal bars crossing at the same centre form the plus-shaped starfish.
                Cube(cx,g,cz,0.5f,0.07f,0.14f,c,false);Cube(cx,g,cz,0.14f,0.07f,0.5f,c,false);///star arms
                Cube(cx,g+0.05f,cz,0.12f,0.05f,0.12f,Color.Lerp(c,Color.white,0.35f),false);}///disc highlight
            else if(r<0.19f)/// rock
            {Cube(cx,g,cz,1.1f*s,0.45f*s,0.9f*s,C("9a9690"),true);///body
                Cube(cx+0.5f,g,cz-0.4f,0.6f,0.3f,0.5f,C("b0aca4"),false);///side rock
                Cube(cx-0.1f,g+0.42f*s,cz,0.5f,0.12f,0.4f,C("7e7870"),false);}///algae patch
            else if(r<0.21f){Cube(cx,g,cz,2.2f*s,0.35f,0.4f,C("b8a088"),false);///log
            Cube(cx+0.9f*s,g+0.3f,cz+0.1f,0.3f,0.35f,0.3f,C("a08a70"),false);}///end
            else if(r<0.27f)/// seaweed
            {for(int i=0;i<4;i++){float dx=(H01(x,z,50+i)-0.5f)*1.2f,dz=(H01(x,z,60+i)-0.5f)*1.2f;
                    // Blade heights are 0.45 plus 0.4 times a hash salted 70+i. The two greens
                    // alternate by the parity of i.
                    Cube(cx+dx,g,cz+dz,0.12f,0.45f+H01(x,z,70+i)*0.4f,0.12f,C(i%2==0?"a8b860":"8aa050"),false);}}
            /// tide pool
            else if(r<0.28f&&h<0.35f){Cube(cx,g,cz,1f,0.4f,1f,C("e0c890"),false);///rim
                // The rim, the upper block and the stalk step up by 0.4 each, matching the 0.4
                // heights of the lower boxes.
                Cube(cx,g+0.4f,cz,0.5f,0.4f,0.5f,C("e8d49e"),false);Cube(cx,g+0.8f,cz,0.06f,0.4f,0.06f,C("b8a878"),false);///anemone stalk
                Cube(cx+0.12f,g+1.1f,cz,0.2f,0.12f,0.03f,C("e8433f"),false);}///anemone tip
        }

        /// <summary>Frond height at progress t (drooped when dead).</summary>
        static float FrondY(float t,float ty,float lift,float s,bool dead)
        {float y=ty+0.3f+lift+Mathf.Sin(t*1.4f)*0.45f*s-t*t*1.3f*s;
            // With s=1 the base curve is ty+0.3+lift at t=0 and about ty+lift-0.56 at t=1
            // (0.3+0.443-1.3). A dead frond subtracts a further t*1.2*s, so its tip ends 1.2*s
            // lower while its base is unchanged.
            if(dead)y-=t*1.2f*s;///droop
            return y;}
        /// <summary>
        /// The bend comes from moving the segment centre sideways after each segment, along a
        /// heading derived from the position.
        /// </summary>
        void Palm(float x,float g,float z,float s)/// bent coconut trunk with crowded fronds
        {s*=1.5f;///bigger
            Color trunk=C("a07a4a"),light=C("8a6438"),dk=C("6e5030");
            // % binds before *, so the curvature is 0.13+(s%0.3)*0.8. It stays in 0.13 to under
            // 0.37; for s=1.65 it is 0.13+0.15*0.8=0.25.
            float H=4.6f*s;int segs=10;float cur=0.13f+s%0.3f*0.8f;
            // The heading angle lr0 comes from a weighted sum of x and z wrapped by 6.283, and
            // qx,qz is its unit direction. lr0 also rotates the fronds and coconuts so they follow
            // the same heading.
            float sx=x,sy=g,sz=z;float lr0=(x*0.37f+z*0.73f)%6.283f;float qx=Mathf.Cos(lr0),qz=Mathf.Sin(lr0);
            for(int k=0;k<segs;k++)
            {float sh=H/segs;float w=(0.58f-k*0.025f)*Mathf.Max(1f,s*0.7f);
                // The tint offset stays 0 for the first three segments, then grows by 0.04 per
                // segment, reaching 0.28 at k=9.
                float stg=k<3?0:(k-2)*0.04f;///staggered log tint
                // Each segment is 0.12 taller than its step and sits 0.06 lower, so neighbouring
                // segments overlap. Only the two lowest segments pass true for the flag.
                Cube(sx,sy-0.06f,sz,w,sh+0.12f,w,Sw(k%2==0?trunk:light,stg),k<2);///thick log segment
                Cube(sx,sy+sh-0.06f,sz,w+0.08f,0.1f,w+0.08f,Sw(dk,stg),false);///darker strap
                // The lean grows 12% per segment but is capped at 0.28 of the width. For example,
                // with cur=0.25 and scaled s=1.5, k=9 wants 0.52 but the cap is about 0.104.
                float lean=Mathf.Min(cur*(1f+k*0.12f),w*0.28f);sx+=qx*lean;sz+=qz*lean;sy+=sh;}
            // TX,TY,TZ is the top of the bent trunk after the loop; the cap, fronds, tufts and
            // coconuts are all placed relative to it.
            float TX=sx,TY=sy,TZ=sz;
            Color fgm=C("3fa84a"),fgd=C("2f7d3c"),fgh=C("5cc25a"),fgl=C("a8c86a"),dead=C("b8a060");
            Cube(TX,TY-0.25f,TZ,0.9f*s*0.8f,0.6f,0.9f*s*0.8f,Sw(C("8a6238"),0.3f),false);///crown woven cap
            Cube(TX,TY+0.2f,TZ,0.55f*s,0.35f,0.55f*s,Sw(fgd,0.3f),false);
            {int nF=10;
                for(int k=0;k<nF;k++)
                {float ang=k*(6.283f/nF)+lr0+(k%2)*0.12f;float ca=Mathf.Cos(ang),sa=Mathf.Sin(ang);
                    // prx,prz is the frond direction turned 90 degrees in the ground plane, used
                    // to place leaflets sideways. At most one frond can be dead: frond 3, and only
                    // when the truncated x+z is a multiple of 3.
                    float prx=-sa,prz=ca;bool isDead=(k==3)&&((int)(x+z)%3==0);
                    // lift staggers the frond bases at 0, 0.12*s and 0.24*s by k%3.
                    float lift=(k%3)*0.12f*s;float flen=0.42f*s;float flick=0.3f;
                    int sg=7;
                    for(int i=0;i<sg;i++)
                {float tt=i/(sg-1f);float dist=(0.35f+i*0.4f)*s;
                        // yT2 is the height at the next sample, clamped at tt=1, so the last
                        // segment compares with itself and gets no extra drop.
                        float yT=FrondY(tt,TY,lift,s,isDead),yT2=FrondY(Mathf.Min(1f,tt+1f/(sg-1)),TY,lift,s,isDead);
                        // Only downward steps count. Steep parts of the frond therefore get taller
                        // boxes (thh), which closes the gap to the next segment.
                        float cyc=Mathf.Max(0f,yT-yT2);///drop to next segment
                        float thh=0.08f+cyc;
                        float cx2=TX+ca*dist,cz2=TZ+sa*dist;
                        float wTip=(0.6f-tt*0.38f)*s;
                        Color c=isDead?dead:(i%2==0?fgm:fgh);
                        // For a frond along +x (ca=1, sa=0, prz=1), rxOf gives 1.25*flen in x and
                        // 2*wTip in z. With scaled s=1.5 that is 0.79 by 1.8 at tt=0, and each
                        // size is floored at 0.12.
                        Cube(cx2,yT-thh+0.04f,cz2,Mathf.Max(0.12f,rxOf(ca,prx,flen,wTip)),thh,Mathf.Max(0.12f,rxOf(sa,prz,flen,wTip)),Sw(c,flick),false);///rachis
                        // One leaflet goes on each side, 0.95*wTip out along the perpendicular,
                        // sinking slightly more toward the tip.
                        foreach(float sd in new[]{-1f,1f})///leaflets 
                            Cube(cx2+prx*sd*wTip*0.95f,yT-thh-0.08f-tt*0.06f,cz2+prz*sd*wTip*0.95f,Mathf.Abs(ca)*flen+Mathf.Abs(prx)*0.12f+0.06f,thh+0.1f+tt*0.06f,Mathf.Abs(sa)*flen+Mathf.Abs(prz)*0.12f+0.06f,Sw(i%2==0?fgd:c,flick),false);
                        // A thin strip 0.05 high sits just above each segment, in the dead colour
                        // when the frond is dead.
                        Cube(cx2,yT+0.01f,cz2,Mathf.Abs(ca)*flen*1.2f+0.07f*s,0.05f,Mathf.Abs(sa)*flen*1.2f+0.07f*s,Sw(isDead?dead:fgl,flick),false);}}}///leaf frond
            ///crown tufts
            Cube(TX,TY+0.1f,TZ,1.1f*s,0.45f,1.1f*s,Sw(fgd,0.3f),false);
            Cube(TX,TY+0.5f,TZ,0.6f*s,0.35f,0.6f*s,Sw(fgh,0.3f),false);
            ///coconut cluster
            string[] cc={"6b4a2f","7a8a3a","5a3d2a","8a9a40","6b4a2f","7a5a35"};int n=4+((int)((x*13f+z*7f)%3));
            for(int i=0;i<n;i++)
            {float ang=i/(float)n*6.283f+lr0;float bs=0.4f*Mathf.Max(1f,s*0.75f);
                // The nuts ring the top at radius 0.4*s, and every second nut hangs 0.28 lower.
                float cx2=TX+Mathf.Cos(ang)*0.4f*s,cz2=TZ+Mathf.Sin(ang)*0.4f*s,cy=TY-0.55f-(i%2)*0.28f;
                Color c=C(cc[i%cc.Length]);
                Cube(cx2,cy,cz2,bs,bs,bs,Sw(c,0.3f),false);///nut
                // The small lighter nub is offset toward +x,+z and upward by fractions of the nut
                // size bs.
                Cube(cx2+bs*0.18f,cy+bs*0.62f,cz2+bs*0.18f,bs*0.3f,bs*0.25f,bs*0.3f,Sw(Color.Lerp(c,Color.white,0.35f),0.3f),false);}///eye nub
        }
        /// <summary>Rachis footprint along one axis.</summary>
        static float rxOf(float dir,float side,float flen,float wTip)
        {return Mathf.Abs(dir)*flen*1.25f+Mathf.Abs(side)*wTip*2f;}
        /// <summary>
        /// The trunk is 4.2 times the rescaled s tall. The dark marks are spaced by fractions of
        /// tH, so they scale with the tree.
        /// </summary>
        void Birch(float x,float g,float z,float s,Color leaf)/// white bark birch tree
        {s*=1.4f;
            float tH=4.2f*s;
            Color bark=C("ece8e0"),dk=C("3a3434");
            Cube(x,g,z,0.45f*s,tH,0.45f*s,bark,true);
            // Four marks start 0.7 up and step by tH/4.5, so the highest sits at 0.7+tH*2/3, below
            // the canopy.
            for(int i=0;i<4;i++)
                {Cube(x+0.23f*s,g+0.7f+i*tH/4.5f,z,0.02f,0.18f,0.24f*s,dk,false);}///dark marks
            // A second set of three marks steps by tH/3.5 and is offset along -z, giving the other
            // face its own pattern.
            for(int i=0;i<3;i++)
                {Cube(x,g+1.2f+i*tH/3.5f,z-0.23f*s,0.2f*s,0.15f,0.02f,dk,false);}
            Color hl=Color.Lerp(leaf,Color.white,0.12f);
            Cube(x,g+tH-1.2f*s,z,2.4f*s,1.6f*s,2.4f*s,Sw(leaf,0.5f),false);
            Cube(x+0.3f*s,g+tH+0.3f*s,z+0.2f*s,1.9f*s,1.5f*s,1.9f*s,Sw(hl,0.6f),false);
            Cube(x-0.2f*s,g+tH+1.6f*s,z-0.1f*s,1.2f*s,1.1f*s,1.2f*s,Sw(leaf,0.7f),false);
            Cube(x-1.1f*s,g+tH-0.4f*s,z+0.6f*s,0.9f*s,0.9f*s,0.9f*s,Sw(hl,0.6f),false);
        }
        /// <summary>
        /// A short trunk is topped by six stacked foliage layers that taper upward.
        /// </summary>
        void Cypress(float x,float g,float z,float s,Color leaf)/// slim cypress tree
        {s*=1.4f;
            float tH=1.6f*s;
            Cube(x,g,z,0.4f*s,tH+0.5f,0.4f*s,C("4a3226"),true);
            float y=g+tH;
            int n=6;
            for(int i=0;i<n;i++)
            {float t=i/(n-1f);///0 bottom,1 top
                // Squaring t keeps the lower layers wide and narrows the top fast: width 1.5*s at
                // t=0, 1.25*s at t=0.5 and 0.5*s at t=1.
                float w=Mathf.Lerp(1.5f,0.5f,t*t)*s;
                Cube(x,y,z,w,1.1f*s,w,Sw(i%2==0?leaf:Color.Lerp(leaf,Color.white,0.1f),0.3f+t*0.5f),false);
                // Each layer is 1.1*s tall but y advances by only 1*s, so the layers overlap by
                // 0.1*s.
                y+=1f*s;}
        }
        /// <summary>
        /// Two flat canopy boxes carry 14 hanging strands placed on a circle of radius 2*s.
        /// </summary>
        void Willow(float x,float g,float z,float s,Color leaf,Color leaf2)/// willow with hanging drooping fronds
        {s*=1.5f;
            float tH=4.6f*s;
            Color br=C("6b4a2f");
            Cube(x,g,z,0.7f*s,tH,0.7f*s,br,true);
            Cube(x,g,z,1.2f*s,0.6f,1.2f*s,C("3f2d1f"),false);///roots
            Cube(x,g+tH,z,4.4f*s,1.2f*s,4.4f*s,Sw(leaf,0.45f),false);
            Cube(x,g+tH+1.1f*s,z,3f*s,0.9f*s,3f*s,Sw(leaf2,0.55f),false);
            for(int i=0;i<14;i++)
            {float a=i/14f*6.283f+s;
                float rr=2f*s;///hang points
                // Because % binds before *, the drop lengths cycle 2.2, 3.1 and 4.0 times s.
                float drop=(2.2f+i%3*0.9f)*s;
                Cube(x+Mathf.Cos(a)*rr,g+tH+0.2f-drop,z+Mathf.Sin(a)*rr,0.18f,drop,0.18f,Sw(i%2==0?leaf2:leaf,0.85f),false);}
        }
        /// <summary>
        /// The main trunk covers 60% of tH. A second piece starts there and covers the remaining
        /// 40%, so it reaches tH, where the flat canopy sits.
        /// </summary>
        void Acacia(float x,float g,float z,float s)/// flat topped acacia
        {s*=1.4f;
            Color bark=C("6e5e4e");
            float tH=3.4f*s;
            Cube(x,g,z,0.5f*s,tH*0.6f,0.5f*s,bark,true);
            Cube(x+0.4f*s,g+tH*0.6f,z,0.4f*s,tH*0.4f,0.4f*s,bark,true);
            Cube(x-0.5f*s,g+tH*0.5f,z+0.3f*s,0.35f*s,tH*0.45f,0.35f*s,bark,false);
            Color leaf=C("7a9456");
            // The canopy is 5.2*s by 4.4*s but only 0.55*s thick, which makes the top wide and
            // flat.
            Cube(x+0.2f*s,g+tH,z,5.2f*s,0.55f*s,4.4f*s,Sw(leaf,0.4f),false);
            Cube(x+0.2f*s,g+tH+0.5f*s,z,3.6f*s,0.4f*s,3f*s,Sw(Color.Lerp(leaf,Color.white,0.12f),0.5f),false);
            Cube(x-0.9f*s,g+tH-0.3f*s,z+0.8f*s,2f*s,0.4f*s,1.6f*s,Sw(Color.Lerp(leaf,Color.black,0.12f),0.45f),false);
        }
        /// <summary>
        /// Seven fronds of five sections each arc up and back down from the trunk top, followed by
        /// a hanging banana bunch.
        /// </summary>
        void Banana(float x,float g,float z,float s)/// tropical tree with arcing fronds
        {s*=1.4f;
            Color fg1=C("4fb04a"),fg2=C("3f9640"),fgL=C("b8d88a");
            float H=2.4f*s;
            Cube(x,g,z,0.45f*s,H,0.45f*s,C("4c3c26"),true);
            Cube(x,g,z,0.5f*s,H*0.35f,0.5f*s,C("6b5a3a"),false);
            int nF=7;
            for(int k=0;k<nF;k++)
            {float ang=k/(float)nF*6.283f+s*3f;
                float ca=Mathf.Cos(ang),sa=Mathf.Sin(ang);
                float rd=-sa,rz=ca;///frond side direction
                int seg=5;float puff=0.62f*s;///wider leaf mats
                for(int i=0;i<seg;i++)
                {float t=i/(float)(seg-1);
                    float dist=(0.4f+i*0.5f)*s;
                    // Same curve shape as FrondY: a sine rise of 0.35*s minus a t-squared fall of
                    // 1.1*s.
                    float y=g+H+0.5f*s+Mathf.Sin(t*1.6f)*0.35f*s-t*t*1.1f*s;
                    float w=puff*(1f-t*0.35f);///width at this section
                    Cube(x+ca*dist,y,z+sa*dist,0.1f*s,0.07f,0.1f*s,Sw(fgL,0.5f+t*0.4f),false);///spine
                    foreach(float sd in new[]{-1f,1f})
                        if(!(i==3&&sd>0f&&k%2==0))///pinnate leaflet fans
                        {Cube(x+ca*dist+rd*sd*w*0.5f,y-0.04f,z+sa*dist+rz*sd*w*0.5f,Mathf.Abs(rd)*w+Mathf.Abs(ca)*0.48f*s,0.06f,Mathf.Abs(rz)*w+Mathf.Abs(sa)*0.48f*s,Sw(i%2==0?fg1:fg2,0.5f+t*0.45f),false);}///side rachis blade
                }
            }///big leaf mat wings
            // The stalk and three rows of four bananas hang at x+0.4*s. The rows are 0.24*s apart
            // and turned 0.6 rad each, and the bottom row (b==2) takes the second colour.
            Cube(x+0.4f*s,g+H-0.3f*s-0.9f*s,z,0.07f,1.1f*s,0.07f,C("5a4a32"),false);///stalk
            for(int b=0;b<3;b++)
                {for(int j=0;j<4;j++)
                    {float a=j*1.571f+b*0.6f;Cube(x+0.4f*s+Mathf.Cos(a)*0.16f*s,g+H-0.3f*s-b*0.24f*s,z+Mathf.Sin(a)*0.16f*s,0.1f*s,0.26f*s,0.1f*s,Sw(b==2?C("c8d040"):C("f2d840"),0.4f),false);}}///bunches of bananas
            Cube(x+0.4f*s,g+H-0.3f*s-1.05f*s,z,0.2f*s,0.3f*s,0.2f*s,Sw(C("8a6f4a"),0.5f),false);///stem bottom
        }
        /// <summary>
        /// This is a piecewise map from one hash (salt 401): below 0.18 gives 0.65 to 0.9, below
        /// 0.85 gives 0.95 to about 1.35, and above that gives 1.5 or more. For example h=0.9 gives
        /// 1.8, and the bands do not join at their edges.
        /// </summary>
        float TreeVar(int x,int z)/// size variance
        {float h=H01(x,z,401);
            if(h<0.18f)return 0.65f+h*1.4f;///stump small
            if(h<0.85f)return 0.95f+(h-0.18f)*0.6f;///medium
            return 1.5f+(h-0.85f)*6f;}///exceptional big
        void Pine(float x,float g,float z,float s,Color leaf,Color leaf2,bool snow)///pine tree
        {s*=1.6f;///bigger
            // The trunk height never drops below 4.2. With the 1.6 rescale, 2.4*s exceeds that
            // only when the incoming s is above about 1.09.
            float tH=Mathf.Max(4.2f,2.4f*s);
            Cube(x,g,z,0.35f+0.2f*s,tH+0.4f,0.35f+0.2f*s,C("4a3226"),true);
            float y=g+tH;
            float[] tiers={2.8f,2.1f,1.4f,0.6f};
            for(int i=0;i<tiers.Length;i++)
            {float h=i==3?0.7f:1f;
                // The tier widths 2.8, 2.1, 1.4 and 0.6 shrink upward, and the fourth tier is 0.7
                // tall instead of 1. The shade offset rises by 0.12 per tier.
                Cube(x,y,z,tiers[i]*s,h*s,tiers[i]*s,Sw(i%2==0?leaf:leaf2,0.25f+i*0.12f),false);
                if(snow)Cube(x,y+h*s,z,tiers[i]*s*0.8f,0.15f,tiers[i]*s*0.8f,C("f2f6f8"),false);
                // y advances by 90% of the tier height, so the tiers overlap. The snow slab is
                // placed at y+h*s at 80% of the tier width.
                y+=h*s*0.9f;}
        }
        /// <summary>
        /// Unlike the other trees, s is not rescaled here. With s=1 the trunk is 1.8 wide and 15
        /// tall, with 8 tiers.
        /// </summary>
        void GiantPine(float x,float g,float z,float s,Color leaf,Color leaf2,bool snow)///giant pine tree
        {Color bark=C("4a3226"),dk=C("3a2620");
            float tw=1.1f+0.7f*s;///trunk width grows
            float th=9f+6f*s;///trunk height grows
            Cube(x,g,z,tw,th+1f,tw,bark,true);
            Cube(x,g,z,tw+0.5f,1.8f,tw*0.6f,dk,true);Cube(x,g,z,tw*0.6f,1.8f,tw+0.5f,dk,true);///buttress flares
            // Four root blocks sit 90 degrees apart, turned 0.4 rad, at 0.8 times the trunk width
            // from the centre.
            for(int i=0;i<4;i++)
                {float a=i*1.5708f+0.4f;Cube(x+Mathf.Cos(a)*tw*0.8f,g,z+Mathf.Sin(a)*tw*0.8f,0.8f*s+0.4f,1.1f,0.8f*s+0.4f,dk,true);}
            int tiers=7+(int)(s*1.2f);
            // The bottom tier width R is FallJetV*s+2, and tiers shrink linearly from it to 0.7.
            float y=g+th,R=FallJetV*s+2f;
            for(int i=0;i<tiers;i++)
            {float t=i/(float)(tiers-1);/// 0 down,1 top
                float w=Mathf.Lerp(R,0.7f,t);
                float h=Mathf.Lerp(1.6f,1f,t)*(0.8f+s*0.25f);
                Cube(x,y,z,w,h,w,Sw(i%2==0?leaf:leaf2,0.15f+t*0.6f),false);///main tier
                // The top two tiers get no boughs. The four boughs per tier turn 0.7 rad per tier,
                // so they spiral up the tree.
                if(i<tiers-2)///boughs
                {for(int k=0;k<4;k++)
                    {float a=k*1.5708f+i*0.7f;Cube(x+Mathf.Cos(a)*w*0.55f,y-0.25f,z+Mathf.Sin(a)*w*0.55f,w*0.3f,h*0.6f,w*0.3f,Sw(leaf2,0.3f+t*0.6f),false);}}
                if(snow){Cube(x,y+h,z,w*0.82f,0.22f,w*0.82f,Sw(C("f4f8fa"),0.15f+t*0.6f),false);///snow tiers
                    // Icicles hang only from even tiers, on the +x side at 0.45 of the tier width.
                    if(i%2==0)Cube(x+w*0.45f,y-0.35f,z,0.12f,0.35f,0.12f,C("dbeff0"),false);/// icicles
                    }
                y+=h*0.92f;}
            // The spire starts where y stopped after the last 0.92*h step.
            Cube(x,y,z,0.35f,1.2f,0.35f,snow?C("eef3f6"):leaf,false);///apex spire
        }
        /// <summary>
        /// Tint scales the rgb channels by 0.9 plus 0.2 times a hash salted 410+k, so each cube k
        /// gets its own shade. Alpha is fixed at 1.
        /// </summary>
        void StoneVar(float cx,float g,float cz,int x,int z,int pal,float big=1f)///stone variant
        {Color Tint(Color w,int k){float t=0.9f+H01(x,z,410+k)*0.2f;return new Color(w.r*t,w.g*t,w.b*t,1f);}///per cube shade
            // pal is clamped into StonePal. Each palette entry must hold at least four colour
            // strings.
            var st=StonePal[Mathf.Clamp(pal,0,StonePal.Length-1)];Color m=C(st[0]),t=C(st[1]),dk=C(st[2]),lt=C(st[3]);
            // The h bands are 0.34, 0.32, 0.16 and 0.10 wide, with the remainder going to the tall
            // stone. s ranges from 0.8 to 0.8+0.5 times a hash.
            float h=H01(x,z,401),s=0.8f+H01(x,z,402)*0.5f;int v=h<0.34f?0:h<0.66f?1:h<0.82f?2:h<0.92f?3:4;///variant weights
            // Stones with big above 1.2 cannot become a pebble group.
            if(big>1.2f&&v==0)v=1;/// keep the big ones actually big
            switch(v)
            {case 0://pebbles loose group
                int n=3+(int)(Hash(x,z,403)%3);
                for(int i=0;i<n;i++)
                {float dx=(H01(x,z,420+i)-0.5f)*0.9f,dz=(H01(x,z,430+i)-0.5f)*0.9f;
                    float f=0.14f+H01(x,z,440+i)*0.18f;
                    Cube(cx+dx,g,cz+dz,f,f*(0.5f+H01(x,z,450+i)*0.4f),f*0.85f,Tint(i%2==0?m:t,i),false);}break;
                case 1://simple cubic block
                float W=0.7f*s*big,H=0.45f*s*big;
                // The flag on the block is true only when big>1.1.
                Cube(cx,g,cz,W,H,W*0.85f,Tint(m,0),big>1.1f);///block
                Cube(cx+0.08f*s,g+H,cz-0.05f,W*0.7f,H*0.45f,W*0.6f,Tint(t,1),false);///row on top
                Cube(cx-W*0.42f,g,cz+W*0.2f,W*0.38f,H*0.55f,W*0.4f,Tint(dk,2),false);///rough side
                // The lichen cap is drawn only when the hash salted 404 is under 0.4. It sits at
                // 1.45*H, the block height plus the 0.45*H top row.
                if(H01(x,z,404)<0.4f)Cube(cx,g+H*1.45f,cz,W*0.5f,0.05f,W*0.4f,Sw(lt,0f),false);break;///tiny lichen cap
                case 2://grey stone slab
                float W2=1.5f*s*big,H2=1.1f*s*big;
                Cube(cx,g,cz,W2,H2*0.35f,W2*0.9f,Tint(dk,0),true);///footing
                Cube(cx+0.1f*W2,g+H2*0.35f,cz,W2*0.85f,H2*0.45f,W2*0.75f,Tint(m,1),true);///body
                Cube(cx-0.12f*W2,g+H2*0.8f,cz+0.05f*W2,W2*0.55f,H2*0.3f,W2*0.5f,Tint(t,2),false);///raised block
                Cube(cx+W2*0.48f,g,cz-W2*0.3f,W2*0.35f,H2*0.4f,W2*0.3f,Tint(m,3),false);///side block
                // The vein and the cap pass one extra argument, true only for palette 5.
                Cube(cx+0.1f*W2,g+H2*0.4f,cz-W2*0.38f-0.01f,0.06f,H2*0.35f,0.04f,Tint(dk,4),false,pal==5);///wall vein
                Cube(cx-0.12f*W2,g+H2*1.1f,cz+0.05f*W2,W2*0.45f,0.06f,W2*0.38f,Sw(lt,0f),false,pal==5);break;///mossy cap
                case 3://wide flat slab with pieces
                float W3=1.3f*s*big;
                Cube(cx,g,cz,W3,0.22f*s,W3*0.7f,Tint(m,0),false);///slab
                Cube(cx+0.1f,g+0.22f*s,cz,W3*0.6f,0.08f,W3*0.45f,Tint(t,1),false);///edge
                Cube(cx+W3*0.55f,g,cz+0.3f,0.18f,0.12f,0.16f,Tint(dk,2),false);///loose piece
                break;
                // Default covers v==4, the tall stone.
                default://tall standing stone
                float W4=0.6f*s*big,H4=1.3f*s*big;
                Cube(cx,g,cz,W4,H4*0.5f,W4,Tint(m,0),big>1.1f,false);///base
                Cube(cx+0.05f,g+H4*0.5f,cz,W4*0.7f,H4*0.32f,W4*0.7f,Tint(t,1),false);///upper segment
                Cube(cx+0.08f,g+H4*0.82f,cz+0.03f,W4*0.38f,H4*0.2f,W4*0.38f,Tint(t,2),false);///capital
                Cube(cx-W4*0.55f,g,cz+0.1f,W4*0.4f,H4*0.2f,W4*0.4f,Tint(dk,3),false);///low spur
                break;}}
        /// <summary>
        /// A woody trunk with two stubs carries one of three crown shapes chosen by h, with
        /// optional blossoms and a snow cap.
        /// </summary>
        void ShrubVar(float cx,float g,float cz,float s,Color leaf,int x,int z,Color? blossom=null,bool snow=false)///shrub variant
        {Color trunk=C("5a442c"),lf=Color.Lerp(leaf,Color.black,0.18f),lf2=Color.Lerp(leaf,Color.white,0.15f);
            float h=H01(x,z,461);
            float sh=(0.35f+H01(x,z,462)*0.3f)*s;///trunk height
            Cube(cx,g,cz,0.16f*s,sh+0.2f*s,0.16f*s,trunk,false);///woody trunk
            Cube(cx+0.14f*s,g+sh*0.6f,cz,0.22f*s,0.07f,0.07f,trunk,false)///branch stub
            ;Cube(cx-0.1f*s,g+sh*0.8f,cz+0.08f*s,0.07f,0.07f,0.2f*s,trunk,false);
            float TY=g+sh;/// crown base
            // Crown shapes by h: under 0.45 a round ball, under 0.75 a column, otherwise a sprawl.
            if(h<0.45f)/// round bushball
            {Cube(cx,TY,cz,0.9f*s,0.6f*s,0.9f*s,Sw(lf,0.15f),false);///base tier
                // Four clumps sit 90 degrees apart, with the whole set turned by up to 1.5 rad by
                // a hash.
                for(int i=0;i<4;i++){float a=i*1.5708f+H01(x,z,463)*1.5f;
                    float dx=Mathf.Cos(a)*0.38f*s,dz=Mathf.Sin(a)*0.38f*s;
                    Cube(cx+dx,TY+0.12f*s,cz+dz,0.5f*s,0.45f*s,0.5f*s,Sw(Color.Lerp(leaf,lf,H01(x,z,470+i)*0.5f),0.3f),false);}
                Cube(cx,TY+0.55f*s,cz,0.55f*s,0.25f*s,0.55f*s,Sw(lf2,0.4f),false);///crown bud
            }
            else if(h<0.75f)/// tall narrow columnar
            {Cube(cx,TY,cz,0.85f*s,0.55f*s,0.8f*s,Sw(lf,0.15f),false);
                Cube(cx+0.05f,TY+0.5f*s,cz,0.65f*s,0.5f*s,0.62f*s,Sw(leaf,0.35f),false);
                Cube(cx,TY+0.95f*s,cz+0.03f,0.38f*s,0.32f*s,0.38f*s,Sw(lf2,0.5f),false);}
            else/// sprawling flat topped shrub
            {Cube(cx-0.3f*s,TY-0.1f*s,cz,0.6f*s,0.5f*s,0.6f*s,Sw(lf,0.2f),false);
                Cube(cx+0.3f*s,TY,cz+0.12f*s,0.62f*s,0.55f*s,0.58f*s,Sw(leaf,0.3f),false);
                Cube(cx+0.05f,TY+0.4f*s,cz-0.1f*s,0.45f*s,0.3f*s,0.45f*s,Sw(lf2,0.45f),false);}
            /// flower blossoms
            if(blossom.HasValue||H01(x,z,464)<0.3f)
            {Color bl=blossom??(H01(x,z,465)<0.5f?C("e0404a"):C("6a4aff"));
                for(int i=0;i<4;i++)
                    {float a=i*1.9f+H01(x,z,466)*3f;
                        // The blossoms are 1.9 rad apart on a 0.42*s circle, alternating between
                        // 0.3*s and 0.55*s above the crown base.
                        Cube(cx+Mathf.Cos(a)*0.42f*s,TY+(0.3f+i%2*0.25f)*s,cz+Mathf.Sin(a)*0.42f*s,0.12f,0.12f,0.12f,Sw(bl,0.3f),false);}}
            // The snow cap sits at TY+0.62*s, the same height whichever crown shape was drawn.
            if(snow){Cube(cx,TY+0.62f*s,cz,0.62f*s,0.1f,0.6f*s,C("f2f6f8"),false);}
        }
    }
}
