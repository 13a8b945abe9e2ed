/*
 * Builds the box model of a weapon from its id and returns a VmParts holding the built pieces, the
 * aim pivots and the view offsets. BuildWeaponMesh fills MB builders through FBox and FBoxR, with
 * one switch case per id, using colors from W(wid) plus two fixed accents. GunDetail then adds
 * more boxes into the same builders. In first person, the magazine, slide, extra, core and spin
 * boxes go into their own builders and become separate child parts at their pivots. In third
 * person all of them merge into the body.
 */
using UnityEngine.InputSystem;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using static SelvaNex.WorldGen;
namespace SelvaNex {
public partial class FpsMode : MonoBehaviour, IHallMode {
        /// <summary>
        /// wid picks the model: ids 0-5 and 7-10 have their own case, and any other id, 6 included,
        /// falls to default. parts lets a caller reuse an object. When fp is false, only body,
        /// muzzle, gripL, sightY, hip and adsZ are written, so the mag, slide, extra, core, spin
        /// and spinAxis fields of a reused object keep their earlier values.
        /// </summary>
        VmParts BuildWeaponMesh(Transform parent, int wid, bool fp, VmParts parts) {
            // body always receives geometry. mk, sl, ex, ak and gl only receive boxes when fp is
            // true, because otherwise every alias below points at body.
            var body=new MB(); var mk=new MB(); var sl=new MB(); var ex=new MB(); var ak=new MB(); var gl=new MB();
            // These are start values that GunDetail may overwrite through ref. They are only read
            // back to place the Nucleo and Giro parts in first person.
            Vector3 core=Vector3.zero, spinL=Vector3.zero; Vector3 spinAxis=Vector3.right;
            var p=parts??new VmParts();
            var d=W(wid);
            var M=d.metal;
            // ML is the metal color pulled 45% toward black. For example, a metal of (0.8,0.6,0.4)
            // becomes (0.44,0.33,0.22). Most cases use it for darker trim.
            var ML=Color.Lerp(d.metal,Color.black,0.45f);
            var WD=d.wood;
            var G=d.glow;
            // MEG and BRZ are fixed accent colors parsed by H, the same for every weapon whatever
            // W(wid) returns.
            Color MEG=H("d9b45a"), BRZ=H("b8894a");
            // Pivots for the magazine, slide and extra parts. A case that never sets one leaves it
            // at the body origin: case 2 never sets magP, and cases 7 and 8 set neither slideP nor
            // extraP.
            Vector3 magP=Vector3.zero, slideP=Vector3.zero, extraP=Vector3.zero;
            // body-local: centro da MIRA (origem do raio) e apoio da mão esquerda
            Vector3 muzzle=new Vector3(0,0.07f,0.60f), gripL=new Vector3(0,0.02f,0.30f);
            // Builders for the magazine, slide and extra boxes: separate builders in first person,
            // the body builder in third person, so one case body serves both views. Their boxes
            // use the same body-local coordinates as body, which is why a case can pass slideP
            // itself as a box center.
            var SM=fp?mk:body; var GG=fp?sl:body; var AR=fp?ex:body;
            // Each case adds its boxes, then sets muzzle, gripL and the sightY, hip and adsZ
            // fields. Case 1 keeps the default muzzle and gripL. Several sizes and offsets come
            // from the shared constants NetRate, InterpDelay, RollTime, ResultsWait and LeanDist,
            // so changing any of them also reshapes these models.
            switch(wid){
                case 1: // SMG
                    FBox(body,new Vector3(0,0.065f,0.12f),new Vector3(0.070f,0.090f,0.34f),M); FBox(body,new Vector3(0,0.115f,0.110f),new Vector3(0.032f,0.018f,0.26f),ML);
                    FBox(body,new Vector3(0,0.132f,-0.01f),new Vector3(0.045f,0.030f,0.030f),ML); FBox(body,new Vector3(0,0.132f,0.270f),new Vector3(0.012f,0.035f,0.014f),ML);
                    // Most glow-colored boxes pass true as the final argument, as this one does.
                    FBox(body,new Vector3(0,0.150f,0.270f),new Vector3(0.008f,0.008f,0.008f),G,true);
                    FBox(body,new Vector3(0,0.070f,RollTime),new Vector3(0.036f,0.036f,0.30f),ML); FBox(body,new Vector3(0,0.070f,0.50f),new Vector3(NetRate,NetRate,0.025f),MEG);
                    FBox(body,new Vector3(0,0.070f,0.585f),new Vector3(0.062f,0.062f,0.035f),Color.Lerp(G,Color.white,0.2f),true);
                    FBox(body,new Vector3(0,0.045f,0.33f),new Vector3(0.078f,0.070f,0.18f),WD);
                    // s runs -1 then 1, mirroring every box across x=0. For example, x = s*0.040
                    // puts the two glow strips at -0.040 and 0.040.
                    for(int s=-1;s<=1;s+=2){ FBox(body,new Vector3(s*0.040f,NetRate,0.33f),new Vector3(0.004f,0.012f,0.15f),G,true); FBox(body,new Vector3(s*0.037f,0.070f,0.14f),new Vector3(0.005f,0.040f,0.09f),G,true); FBox(body,new Vector3(s*0.037f,0.070f,0.14f),new Vector3(0.007f,NetRate,0.11f),MEG); }
                    FBoxR(body,new Vector3(0,-0.045f,0),new Vector3(NetRate,0.12f,0.06f),Quaternion.Euler(14,0,0),WD);
                    FBox(body,new Vector3(0,0.010f,0.06f),new Vector3(0.012f,0.04f,0.06f),ML);
                    FBox(body,new Vector3(0,0.045f,-0.17f),new Vector3(0.062f,0.085f,0.22f),WD); FBox(body,new Vector3(0,0.030f,-0.285f),new Vector3(0.066f,0.115f,0.02f),ML); FBox(body,new Vector3(0,0.080f,-0.17f),new Vector3(0.064f,0.012f,0.2f),MEG);
                    // The magazine box centers lie 0.02 below the pivot magP at the same z, and
                    // both boxes are tilted 10 degrees about x.
                    magP=new Vector3(0,-0.020f,0.17f); FBoxR(SM,new Vector3(0,-0.040f,0.17f),new Vector3(NetRate,0.13f,0.075f),Quaternion.Euler(10,0,0),ML); FBoxR(SM,new Vector3(0,-0.040f,0.17f),new Vector3(0.055f,0.08f,NetRate),Quaternion.Euler(10,0,0),G,true);
                    // The slide pivot is offset to the side at x 0.045, and its single box is
                    // centered exactly on it.
                    slideP=new Vector3(0.045f,0.090f,0.060f); FBox(GG,slideP,new Vector3(0.030f,0.020f,0.04f),MEG);
                    p.sightY=0.150f; p.hip=new Vector3(0.12f,-0.155f,0.30f); p.adsZ=0.20f;
                    break;
                case 0: // Pistola
                    FBox(body,new Vector3(0,0.06f,0.08f),new Vector3(0.06f,0.075f,0.24f),M); FBox(body,new Vector3(0,InterpDelay,0.08f),new Vector3(0.04f,0.020f,0.2f),WD);
                    // Five rings at z 0.22, 0.265, 0.31, 0.355 and 0.40. Each is 0.006 narrower
                    // than the one before, starting from NetRate. Even s uses wood and odd s uses
                    // MEG, so rings 0, 2 and 4 are wood.
                    for(int s=0;s<5;s++){ float e=0.22f+s*0.045f; float w2=NetRate-s*0.006f; FBox(body,new Vector3(0,0.065f,e),new Vector3(w2,w2,0.035f),s%2==0?WD:MEG); }
                    FBoxR(body,new Vector3(0,0.065f,0.46f),new Vector3(0.040f,0.040f,0.040f),Quaternion.Euler(45,45,0),G,true); FBox(body,new Vector3(0,0.065f,0.46f),new Vector3(0.016f,0.016f,0.08f),Color.Lerp(G,Color.white,0.5f),true);
                    FBoxR(body,new Vector3(0,0.135f,0.06f),new Vector3(0.035f,0.035f,0.035f),Quaternion.Euler(45,0,45),G,true); FBox(body,new Vector3(0,0.120f,0.06f),new Vector3(NetRate,0.012f,NetRate),MEG);
                    for(int s=-1;s<=1;s+=2) FBox(body,new Vector3(s*0.031f,0.060f,InterpDelay),new Vector3(0.004f,0.030f,0.16f),G,true);
                    FBoxR(body,new Vector3(0,-0.040f,0),new Vector3(0.045f,0.11f,0.055f),Quaternion.Euler(ResultsWait,0,0),ML);
                    FBox(body,new Vector3(0,0.04f,-0.09f),new Vector3(0.030f,NetRate,InterpDelay),ML);
                    magP=new Vector3(0,-0.030f,0.13f); FBox(SM,new Vector3(0,-0.050f,0.13f),new Vector3(0.036f,0.17f,0.036f),ML); FBox(SM,new Vector3(0,-0.050f,0.13f),new Vector3(0.040f,0.12f,0.022f),G,true);
                    slideP=new Vector3(0,0.110f,0.15f); FBox(GG,slideP,new Vector3(0.02f,0.012f,NetRate),MEG);
                    // Pulls the muzzle back from the default z 0.60 to 0.49 and moves the left
                    // hand to z 0.13 to suit this shorter model.
                    muzzle=new Vector3(0,0.065f,0.49f); gripL=new Vector3(0,0.00f,0.13f);
                    p.sightY=0.135f; p.hip=new Vector3(0.12f,-0.14f,0.28f); p.adsZ=0.20f;
                    break;
                case 2: // Escopeta
                    FBox(body,new Vector3(0,0.06f,0.08f),new Vector3(0.075f,InterpDelay,0.22f),BRZ); FBox(body,new Vector3(0,0.075f,0.36f),new Vector3(0.055f,0.055f,0.42f),ML);
                    FBox(body,new Vector3(0,0.11f,0.36f),new Vector3(0.02f,0.012f,0.4f),M); FBox(body,new Vector3(0,0.122f,0.55f),new Vector3(0.016f,0.018f,0.016f),G,true);
                    FBox(body,new Vector3(0,0.025f,0.33f),new Vector3(0.040f,0.035f,LeanDist),M); FBox(body,new Vector3(0,0.075f,0.58f),new Vector3(0.080f,0.080f,0.04f),MEG); FBox(body,new Vector3(0,0.075f,0.60f),new Vector3(0.060f,0.060f,0.012f),G,true);
                    // Four rows times two sides give eight glow strips, at z 0.20, 0.29, 0.38 and
                    // 0.47 and x ±0.029.
                    for(int k=0;k<4;k++) for(int s=-1;s<=1;s+=2) FBox(body,new Vector3(s*0.029f,0.075f,0.20f+k*0.09f),new Vector3(0.004f,0.022f,0.04f),G,true);
                    FBox(body,new Vector3(0.039f,0.060f,InterpDelay),new Vector3(0.004f,NetRate,InterpDelay),ML);
                    FBoxR(body,new Vector3(0,-0.04f,0),new Vector3(NetRate,0.11f,0.06f),Quaternion.Euler(16,0,0),WD);
                    FBox(body,new Vector3(0,0.04f,-0.17f),new Vector3(0.065f,0.09f,0.24f),WD); FBox(body,new Vector3(0,0.020f,-0.29f),new Vector3(0.070f,0.12f,0.025f),ML);
                    slideP=new Vector3(0,0.025f,0.28f); FBox(GG,slideP,new Vector3(0.068f,0.06f,0.14f),WD);
                    // Three ridges on the slide, at z offsets -0.045, 0 and 0.045 from slideP.
                    for(int k=0;k<3;k++) FBox(GG,slideP+new Vector3(0,-0.031f,-0.045f+k*0.045f),new Vector3(0.070f,0.006f,0.012f),ML);
                    // In third person these two boxes merge into body. In first person they form
                    // the Extra part, which is deactivated after it is built.
                    extraP=new Vector3(0.02f,0.02f,0.09f); FBox(AR,extraP,new Vector3(0.025f,0.025f,0.06f),H("c84a3a")); FBox(AR,extraP+new Vector3(0,0,-0.035f),new Vector3(0.027f,0.027f,0.015f),BRZ);
                    muzzle=new Vector3(0,0.075f,0.62f); gripL=new Vector3(0,0.00f,0.28f);
                    p.sightY=0.130f; p.hip=new Vector3(0.13f,-0.160f,0.30f); p.adsZ=0.18f;
                    break;
                case 3: // Beam
                    FBox(body,new Vector3(0,0.04f,0.12f),new Vector3(0.06f,0.06f,0.50f),WD); FBox(body,new Vector3(0,0.072f,0.20f),new Vector3(0.022f,0.008f,0.34f),ML);
                    FBox(body,new Vector3(0,0.04f,0.36f),new Vector3(0.09f,0.08f,NetRate),M); FBox(body,new Vector3(0,0.04f,0.385f),new Vector3(0.07f,0.030f,0.012f),G,true);
                    FBoxR(body,new Vector3(0,-0.045f,0),new Vector3(NetRate,0.11f,0.06f),Quaternion.Euler(14,0,0),WD);
                    FBox(body,new Vector3(0,0.035f,-0.18f),new Vector3(0.060f,0.080f,0.16f),WD); FBox(body,new Vector3(0,0.11f,0.020f),new Vector3(0.012f,0.030f,0.012f),ML);
                    FBox(body,new Vector3(0,0.11f,0.33f),new Vector3(0.010f,0.030f,0.010f),ML); FBox(body,new Vector3(0,0.128f,0.33f),new Vector3(0.008f,0.008f,0.008f),G,true);
                    extraP=new Vector3(0,0.045f,0.36f);
                    // Mirrored per side: an arm angled s*20 degrees about y, a tip angled s*35,
                    // and a thin box angled the other way at -s*62. All go to AR, so in first
                    // person they form the Extra part.
                    for(int s=-1;s<=1;s+=2){ FBoxR(AR,new Vector3(s*0.13f,0.045f,0.33f),new Vector3(0.20f,0.028f,0.035f),Quaternion.Euler(0,s*20,0),M); FBoxR(AR,new Vector3(s*0.235f,0.045f,0.29f),new Vector3(NetRate,0.032f,0.030f),Quaternion.Euler(0,s*35,0),MEG); FBoxR(AR,new Vector3(s*0.125f,0.065f,0.27f),new Vector3(0.006f,0.006f,0.26f),Quaternion.Euler(0,-s*62,0),H("f0ead0")); }
                    magP=new Vector3(0,0.12f,0.14f); FBox(SM,magP,new Vector3(0.065f,0.07f,0.22f),WD); FBox(SM,magP+new Vector3(0,0.036f,0),new Vector3(0.068f,0.008f,0.23f),ML);
                    // The three lights sit at x -0.012, 0 and 0.012 relative to magP, on top of
                    // the magazine block.
                    for(int k=0;k<3;k++) FBox(SM,magP+new Vector3(-0.012f+k*0.012f,0.045f,0.06f),new Vector3(0.006f,0.014f,0.018f),G,true); // reticle lights
                    // The slide pivot is set before its boxes, which are placed relative to it;
                    // the lever box is tilted -30 degrees about x.
                    slideP=new Vector3(NetRate,0.14f,0.020f); FBoxR(GG,slideP+new Vector3(0,0.03f,0),new Vector3(0.014f,0.08f,0.014f),Quaternion.Euler(-30,0,0),ML); FBox(GG,slideP+new Vector3(0,0.07f,-0.02f),new Vector3(0.03f,0.02f,0.02f),MEG);
                    muzzle=new Vector3(0,0.075f,0.40f); gripL=new Vector3(0,0.00f,0.24f);
                    p.sightY=0.128f; p.hip=new Vector3(0.12f,-0.150f,0.27f); p.adsZ=0.20f;
                    break;
                case 4: // BFG
                    FBox(body,new Vector3(0,NetRate,0.18f),new Vector3(NetRate,0.065f,0.72f),M); FBox(body,new Vector3(0,NetRate,0.18f),new Vector3(0.054f,0.012f,0.70f),MEG);
                    FBox(body,new Vector3(0,0.15f,0.12f),new Vector3(0.06f,0.06f,0.26f),ML); FBox(body,new Vector3(0,0.15f,0.255f),new Vector3(0.07f,0.07f,0.02f),MEG);
                    FBox(body,new Vector3(0,0.15f,-0.015f),new Vector3(0.065f,0.065f,0.02f),MEG);
                    FBox(body,new Vector3(0,0.15f,0.268f),new Vector3(0.045f,0.045f,0.006f),G,true);
                    FBox(body,new Vector3(0,0.115f,0.12f),new Vector3(0.02f,0.02f,0.06f),ML);
                    FBoxR(body,new Vector3(0,-0.045f,0),new Vector3(NetRate,0.11f,0.06f),Quaternion.Euler(14,0,0),WD);
                    FBox(body,new Vector3(0,0.04f,-0.25f),new Vector3(0.060f,0.090f,0.14f),WD); FBox(body,new Vector3(0,NetRate,0.56f),new Vector3(0.03f,0.03f,0.08f),G,true);
                    extraP=new Vector3(0,NetRate,RollTime);
                    // For s = -1 and 1, the four boxes mirror above and below y NetRate, and their
                    // tilts flip sign with s. For example, the MEG box sits at NetRate+0.27 tilted
                    // -45 degrees and at NetRate-0.27 tilted 45 degrees.
                    for(int s=-1;s<=1;s+=2){ FBoxR(AR,new Vector3(0,NetRate+s*0.09f,RollTime),new Vector3(0.03f,0.14f,0.035f),Quaternion.Euler(s*-10,0,0),WD); FBoxR(AR,new Vector3(0,NetRate+s*0.2f,0.42f),new Vector3(0.026f,InterpDelay,0.03f),Quaternion.Euler(s*-25,0,0),WD); FBoxR(AR,new Vector3(0,NetRate+s*0.27f,0.385f),new Vector3(0.030f,NetRate,0.030f),Quaternion.Euler(s*-45,0,0),MEG); FBoxR(AR,new Vector3(0.016f,NetRate+s*0.12f,0.442f),new Vector3(0.004f,0.08f,0.01f),Quaternion.Euler(s*-10,0,0),G,true); }
                    // Two thin boxes at y NetRate±0.135, tilted by -s*61.7 degrees. They are added
                    // to the slide builder, so in first person they belong to the Ferrolho part.
                    slideP=new Vector3(0,NetRate,0.24f); for(int s=-1;s<=1;s+=2) FBoxR(GG,new Vector3(0,NetRate+s*0.135f,0.3125f),new Vector3(0.005f,0.005f,0.306f),Quaternion.Euler(-s*61.7f,0,0),H("#e08070"),true);
                    FBox(GG,slideP,new Vector3(0.020f,0.020f,0.03f),MEG); FBox(GG,slideP+new Vector3(0,0,0.16f),new Vector3(0.012f,0.012f,0.32f),Color.Lerp(G,Color.white,0.4f),true);
                    magP=new Vector3(0,-0.030f,0.20f); FBox(SM,magP,new Vector3(0.045f,0.070f,InterpDelay),MEG); FBox(SM,magP+new Vector3(0,-0.01f,0),new Vector3(NetRate,0.040f,0.07f),G,true);
                    muzzle=new Vector3(0,NetRate,0.60f); gripL=new Vector3(0,0.00f,0.34f);
                    p.sightY=0.150f; p.hip=new Vector3(0.12f,-0.160f,0.30f); p.adsZ=0.16f;
                    break;
                case 5: // Gauss
                    FBox(body,new Vector3(0,NetRate,0.07f),new Vector3(0.036f,0.032f,0.17f),ML); FBoxR(body,new Vector3(0,-0.015f,-0.005f),new Vector3(0.036f,0.11f,0.052f),Quaternion.Euler(ResultsWait,0,0),WD); FBox(body,new Vector3(0,0.025f,NetRate),new Vector3(0.010f,0.030f,NetRate),ML);
                    for(int s=-1;s<=1;s+=2) FBox(body,new Vector3(s*0.019f,-0.010f,0),new Vector3(0.004f,0.06f,0.03f),G,true); // rails de condutor
                    FBox(body,new Vector3(0,0.085f,0.175f),new Vector3(0.030f,0.030f,0.02f),G,true);
                    slideP=new Vector3(0,0.085f,0.07f);
                    FBox(GG,slideP,new Vector3(0.04f,0.04f,0.19f),M); FBox(GG,slideP+new Vector3(0,0.024f,0.085f),new Vector3(0.008f,0.012f,0.010f),ML); FBox(GG,slideP+new Vector3(0,0.024f,-0.085f),new Vector3(0.03f,0.012f,0.010f),ML); FBox(GG,slideP+new Vector3(0,0.031f,0.085f),new Vector3(0.006f,0.006f,0.006f),G,true);
                    // Four glow ticks along the slide's side, at z offsets -0.07, -0.05, -0.03 and
                    // -0.01 from slideP.
                    for(int k=0;k<4;k++) FBox(GG,slideP+new Vector3(0.021f,0,-0.07f+k*0.02f),new Vector3(0.004f,0.025f,0.006f),G,true);
                    magP=new Vector3(0,-0.070f,-0.015f); FBox(SM,magP,new Vector3(0.030f,0.030f,0.045f),MEG); FBox(SM,magP+new Vector3(0,0.03f,0.005f),new Vector3(0.026f,NetRate,0.036f),G,true);
                    // The left-hand point is shifted left of center (x -0.030) and sits at z 0,
                    // behind the left-hand points of the other cases.
                    muzzle=new Vector3(0,0.085f,0.19f); gripL=new Vector3(-0.030f,-0.020f,0.00f);
                    p.sightY=0.110f; p.hip=new Vector3(0.11f,-0.130f,0.27f); p.adsZ=0.24f;
                    break;
                case 7: // Spark
                    FBox(body,new Vector3(0,0,-0.03f),new Vector3(0.034f,0.034f,0.26f),WD);
                    // Seven bands along the wooden shaft, from z -0.14 to 0.076 in 0.036 steps,
                    // each in wood darkened 30%.
                    for(int k=0;k<7;k++) FBox(body,new Vector3(0,0,-0.14f+k*0.036f),new Vector3(0.038f,0.038f,0.008f),Color.Lerp(WD,Color.black,0.3f));
                    FBox(body,new Vector3(0,0,-0.18f),new Vector3(NetRate,NetRate,0.040f),MEG);
                    FBoxR(body,new Vector3(0,0,-0.21f),new Vector3(0.030f,0.030f,0.030f),Quaternion.Euler(45,45,0),G,true);
                    FBox(body,new Vector3(0,0,0.115f),new Vector3(NetRate,0.240f,0.04f),MEG);
                    for(int s=-1;s<=1;s+=2){ FBoxR(body,new Vector3(0,s*0.130f,0.125f),new Vector3(0.040f,NetRate,NetRate),Quaternion.Euler(s*30,0,0),MEG); FBox(body,new Vector3(0,s*0.155f,0.14f),new Vector3(0.030f,0.020f,0.02f),G,true); }
                    FBoxR(body,new Vector3(0,0,0.12f),new Vector3(NetRate,0.045f,0.045f),Quaternion.Euler(0,0,45),G,true);
                    FBox(body,new Vector3(0,0,0.55f),new Vector3(0.02f,InterpDelay,0.82f),M); FBox(body,new Vector3(0,0,0.50f),new Vector3(0.024f,0.02f,0.66f),Color.Lerp(M,Color.black,0.25f));
                    for(int k=0;k<6;k++) FBox(body,new Vector3(0,0,0.24f+k*InterpDelay),new Vector3(0.026f,0.012f,0.03f),G,true);
                    for(int s=-1;s<=1;s+=2) FBox(body,new Vector3(0,s*0.052f,0.55f),new Vector3(0.008f,0.006f,0.8f),Color.Lerp(M,Color.white,0.6f));
                    FBoxR(body,new Vector3(0,0,0.97f),new Vector3(0.02f,0.07f,0.07f),Quaternion.Euler(45,0,0),M);
                    muzzle=new Vector3(0,0,0.95f); gripL=new Vector3(0,0,-0.110f);
                    // This case and default are the only ones with sightY 0. They are also the
                    // only ones that put no boxes in SM, GG or AR, so in first person those
                    // builders get only what GunDetail adds.
                    p.sightY=0f; p.hip=new Vector3(0.17f,-0.20f,0.30f); p.adsZ=0.30f;
                    break;
                case 8: // Eclipse
                    // Two equal long boxes, the second rolled 45 degrees about z, overlap into an
                    // eight-sided cross-section.
                    for(int k=0;k<2;k++) FBoxR(body,new Vector3(0,0.08f,0.12f),new Vector3(0.110f,0.110f,0.72f),Quaternion.Euler(0,0,k*45),M);
                    FBox(body,new Vector3(0,0.080f,0.50f),new Vector3(0.150f,0.150f,0.06f),MEG); FBox(body,new Vector3(0,0.080f,0.53f),new Vector3(InterpDelay,InterpDelay,0.010f),Color.Lerp(G,Color.black,0.5f));
                    FBox(body,new Vector3(0,0.080f,-0.25f),new Vector3(0.140f,0.140f,0.04f),ML);
                    // Four boxes at 45, 135, 225 and 315 degrees about z. Each is pushed 0.070 out
                    // from the axis by qb and rotated by the same qb, so it faces outward.
                    for(int k=0;k<4;k++){ Quaternion qb=Quaternion.Euler(0,0,k*90+45); FBoxR(body,new Vector3(0,0.08f,-0.27f)+qb*new Vector3(0,0.070f,0),new Vector3(0.02f,NetRate,NetRate),qb,BRZ); }
                    for(int k=0;k<3;k++) FBox(body,new Vector3(0,0.08f,-0.08f+k*0.2f),new Vector3(0.122f,0.122f,0.025f),BRZ);
                    FBox(body,new Vector3(0,0.14f,NetRate),new Vector3(0.02f,0.03f,0.02f),ML);
                    FBox(body,new Vector3(0,0.15f,0.42f),new Vector3(NetRate,0.012f,0.012f),ML); FBox(body,new Vector3(0,0.17f,0.42f),new Vector3(0.008f,0.03f,0.008f),G,true);
                    FBoxR(body,new Vector3(0,-0.045f,0),new Vector3(0.045f,0.11f,0.06f),Quaternion.Euler(14,0,0),WD);
                    FBoxR(body,new Vector3(0,-0.035f,0.26f),new Vector3(0.04f,0.09f,NetRate),Quaternion.Euler(-8,0,0),WD);
                    FBox(body,new Vector3(0,0.015f,NetRate),new Vector3(0.012f,0.03f,NetRate),ML);
                    // Here the magazine pivot sits at the front of the model (z 0.47, y 0.080)
                    // rather than below the grip.
                    magP=new Vector3(0,0.080f,0.47f); FBox(SM,magP,new Vector3(0.06f,0.06f,0.08f),H("c84a3a")); FBoxR(SM,magP+new Vector3(0,0,NetRate),new Vector3(0.045f,0.045f,0.045f),Quaternion.Euler(45,45,0),G,true);
                    muzzle=new Vector3(0,0.080f,0.56f); gripL=new Vector3(0,-0.01f,0.26f);
                    p.sightY=0.165f; p.hip=new Vector3(0.14f,-0.18f,0.30f); p.adsZ=0.20f;
                    break;
                case 9: // Tesouro
                    FBox(body,new Vector3(0,0.06f,0.06f),new Vector3(0.075f,0.090f,0.30f),M);
                    FBox(body,new Vector3(0,0.065f,0.30f),new Vector3(NetRate,NetRate,0.20f),ML);
                    // Alternates wood and glow rings. The flag k%2!=0 is true exactly for the glow
                    // rings, k = 1 and 3.
                    for(int k=0;k<4;k++) FBox(body,new Vector3(0,0.065f,0.24f+k*0.040f),new Vector3(0.070f,0.070f,0.014f),k%2==0?WD:G,k%2!=0);
                    // Three prongs 120 degrees apart, each offset from the axis by
                    // qr*(0,NetRate,0). Their rotation qr*Euler(-12,0,0) applies the 12 degree
                    // tilt in the prong's own frame before the roll about z.
                    for(int k=0;k<3;k++){ Quaternion qr=Quaternion.Euler(0,0,k*120); FBoxR(body,new Vector3(0,0.065f,RollTime)+qr*new Vector3(0,NetRate,0),new Vector3(0.014f,0.014f,0.120f),qr*Quaternion.Euler(-12,0,0),WD); }
                    FBoxR(body,new Vector3(0,0.065f,0.50f),new Vector3(NetRate,NetRate,NetRate),Quaternion.Euler(45,45,0),G,true);
                    FBox(body,new Vector3(0,0.13f,0.04f),new Vector3(NetRate,0.040f,0.16f),WD); FBox(body,new Vector3(0,0.13f,0.04f),new Vector3(0.054f,0.020f,0.12f),G,true); FBox(body,new Vector3(0,0.158f,InterpDelay),new Vector3(0.008f,0.012f,0.008f),G,true);
                    FBoxR(body,new Vector3(0,-0.045f,0),new Vector3(0.045f,0.11f,0.055f),Quaternion.Euler(ResultsWait,0,0),ML); FBox(body,new Vector3(0,0.045f,-0.14f),new Vector3(NetRate,0.070f,0.14f),ML);
                    magP=new Vector3(0,-0.03f,0.12f); FBox(SM,magP,new Vector3(NetRate,0.08f,0.07f),WD); FBox(SM,magP+new Vector3(0,-0.01f,0),new Vector3(0.054f,NetRate,NetRate),G,true);
                    muzzle=new Vector3(0,0.065f,0.52f); gripL=new Vector3(0,0.00f,0.28f);
                    p.sightY=0.158f; p.hip=new Vector3(0.12f,-0.160f,0.30f); p.adsZ=0.20f;
                    break;
                case 10:
                    FBox(body,new Vector3(0,0.065f,0.06f),new Vector3(InterpDelay,0.110f,0.260f),M);
                    // Three barrels at x -0.036, 0 and 0.036. The middle one (k==1) is raised
                    // 0.025 to y 0.100. Each gets a glow cap 0.16 ahead of its center, at z 0.49.
                    for(int k=0;k<3;k++){ Vector3 pc=new Vector3((k-1)*0.036f,0.075f+(k==1?0.025f:0),0.33f); FBox(body,pc,new Vector3(0.034f,0.034f,0.32f),ML); FBox(body,pc+new Vector3(0,0,0.16f),new Vector3(0.04f,0.04f,0.020f),G,true); }
                    FBox(body,new Vector3(0,0.080f,0.250f),new Vector3(0.130f,0.080f,0.030f),BRZ); FBox(body,new Vector3(0,0.080f,0.420f),new Vector3(0.130f,0.080f,0.030f),BRZ);
                    FBox(body,new Vector3(0,0.150f,0.06f),new Vector3(0.020f,0.030f,0.180f),ML); FBox(body,new Vector3(0,0.168f,0.120f),new Vector3(0.008f,0.008f,0.008f),G,true);
                    FBoxR(body,new Vector3(0,-0.045f,0),new Vector3(NetRate,0.11f,0.06f),Quaternion.Euler(14,0,0),WD); FBox(body,new Vector3(0,0.04f,-0.16f),new Vector3(0.070f,0.090f,0.20f),WD);
                    magP=new Vector3(0,-0.030f,0.16f);
                    // Two BRZ boxes centered on magP, the second rolled 45 degrees, overlap into
                    // one drum shape.
                    for(int k=0;k<2;k++) FBoxR(SM,magP,new Vector3(0.09f,0.09f,0.060f),Quaternion.Euler(0,0,k*45),BRZ);
                    // Six glow studs 60 degrees apart on a radius of 0.035 around magP, shifted
                    // 0.032 forward in z.
                    for(int k=0;k<6;k++){ Quaternion qb=Quaternion.Euler(0,0,k*60); FBoxR(SM,magP+qb*new Vector3(0,0.035f,0)+new Vector3(0,0,0.032f),new Vector3(0.014f,0.014f,0.010f),qb,G,true); }
                    muzzle=new Vector3(0,0.080f,0.52f); gripL=new Vector3(0,0.01f,0.30f);
                    p.sightY=0.170f; p.hip=new Vector3(0.13f,-0.170f,0.30f); p.adsZ=0.20f;
                    break;
                // Every id without its own case gets this small model in one fixed color, with no
                // magazine, slide or extra boxes.
                default: // arma desconhecida
                    FBox(body,new Vector3(0,0,0),new Vector3(0.032f,0.032f,0.11f),H("#7f5099"));
                    for(int k=0;k<4;k++) FBox(body,new Vector3(0,0,-0.04f+k*0.026f),new Vector3(0.036f,0.036f,0.008f),H("#7f5099"));
                    FBox(body,new Vector3(0,0,-0.065f),new Vector3(0.04f,0.04f,0.025f),MEG); FBoxR(body,new Vector3(0,0,-0.085f),new Vector3(0.022f,0.022f,0.022f),Quaternion.Euler(45,45,0),G,true);
                    FBox(body,new Vector3(0,0,0.064f),new Vector3(0.11f,0.026f,0.022f),MEG);
                    for(int s=-1;s<=1;s+=2) FBoxR(body,new Vector3(s*0.06f,0.008f,0.070f),new Vector3(0.022f,0.020f,0.030f),Quaternion.Euler(0,s*30,0),MEG);
                    FBox(body,new Vector3(0,0,0.180f),new Vector3(0.012f,0.040f,0.21f),M);
                    FBox(body,new Vector3(0,0.022f,0.180f),new Vector3(0.006f,0.005f,0.20f),G,true);
                    FBox(body,new Vector3(0,-0.022f,0.16f),new Vector3(0.006f,0.005f,0.16f),Color.Lerp(M,Color.white,0.5f));
                    FBoxR(body,new Vector3(0,0.006f,0.295f),new Vector3(0.010f,0.028f,0.028f),Quaternion.Euler(45,0,0),M);
                    // The left-hand point lies far to the left and below (x -0.20, y -0.10) rather
                    // than forward along the model.
                    muzzle=new Vector3(0,0,0.30f); gripL=new Vector3(-0.20f,-0.100f,0.00f);
                    p.sightY=0f; p.hip=new Vector3(0.15f,-0.160f,0.30f); p.adsZ=0.30f;
                    break;
            }
            // GunDetail runs after the switch so it can add to the same builders. Its core and
            // spin builders are ak and gl in first person and body otherwise, and it may move
            // core, spinL and spinAxis through ref.
            GunDetail(wid,body,SM,GG,AR,fp?ak:body,fp?gl:body,ref core,ref spinL,ref spinAxis);
            // The body part always sits at the parent origin. Its last argument is !fp, so it is
            // true only in third person.
            p.body=MakePart(parent,"Corpo",Vector3.zero,body,!fp);
            // Only in first person does each separately filled builder become its own named child,
            // at the pivot its case chose. Pivots a case never set stay at the origin.
            if(fp){ p.mag=MakePart(parent,"Pente",magP,mk,false); p.slide=MakePart(parent,"Ferrolho",slideP,sl,false); p.extra=MakePart(parent,"Extra",extraP,ex,false);
                p.core=MakePart(parent,"Nucleo",core,ak,false); p.spin=MakePart(parent,"Giro",spinL,gl,false); p.spinAxis=spinAxis;
                // In third person the id 2 extra boxes are part of body and show. In first person
                // the separate Extra part is built and then deactivated.
                if(wid==2) p.extra.transform.gameObject.SetActive(false); } // só na 3ª pessoa
            // Both views get these pivots from the per-case values, or from the defaults set
            // before the switch when a case left them.
            p.muzzle=VoxelFactory.Pivot(parent,muzzle,"Cano"); p.gripL=VoxelFactory.Pivot(parent,gripL,"MaoEsq");
            return p;
        }
}
}
