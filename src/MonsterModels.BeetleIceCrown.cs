/*
 * Builds voxel monster models in HiVoxel.VG grids from capsules, ellipsoids and cones, each with a
 * paint callback that chooses a color per sampled point. ClawedLegParts builds a fore leg and a
 * hind leg, creating its paint delegates on first use and keeping them in fields. Beetle paints a
 * patterned shell and a front body. It adds spikes whose positions come from a generator seeded
 * with the monster name's hash. BeetleLegs builds four legs for one side and takes its colors from
 * its owner Beetle, which must be set first. IceCrown adds a ring of six spikes and four icicles,
 * all painted by the same Paint method.
 */
using System;
using static SelvaNex.HiVoxel;
using UnityEngine;
namespace SelvaNex{public static partial class MonsterModels{
    private sealed partial class ClawedLegParts{
        internal void Leg(HiVoxel.VG g){
            g.Ellipsoid(new Vector3(0,-0.02f,0),new Vector3(.08f,.08f,.08f),skinFn);
            // The ?? form builds the delegate only when the field is null and reuses it on later
            // calls.
            g.Capsule(Vector3.zero,new Vector3(0,-0.3f,0.02f),.065f,.05f,upperLegFn??(upperLegFn=(q,t)=>skinFn(q)),1);
            g.Capsule(new Vector3(0,-.3f,.02f),new Vector3(0,-.56f,.04f),.05f,.045f,lowerLegFn??(lowerLegFn=(q,t)=>skinFn(q)),1);
            g.Ellipsoid(new Vector3(0,-.61f,.04f),new Vector3(.055f,.06f,.045f),skinFn);
            // Three claws at x offsets of -0.03, 0 and 0.03; points with t above 0.6 take the
            // fixed color, the rest take skin.
            for(int f=-1;f<=1;f++) Sculpt.Cone(g,new Vector3(f*.03f,-.64f,.06f),new Vector3(f*.035f,-.72f,.09f),.018f,clawFn??(clawFn=(q,t)=>Col(t>.6f?C("2a2016"):skin)));
            // The wrap is slightly thicker than the lower leg (0.055 against 0.05 to 0.045), so it
            // encloses the section between y -0.4 and -0.5.
            g.Capsule(new Vector3(0,-.4f,.02f),new Vector3(0,-.5f,.03f),.055f,.052f,legWrapFn??(legWrapFn=(q,t)=>Col(leather)),1);
        }
        internal void HindLeg(HiVoxel.VG g){
            g.Capsule(new Vector3(0,-.05f,0),new Vector3(0,-.4f,.05f),.08f,.065f,hindThighFn??(hindThighFn=(q,t)=>skinFn(q)),1);
            g.Capsule(new Vector3(0,-.4f,.05f),new Vector3(0,-.72f,-.02f),.06f,.05f,hindShinFn??(hindShinFn=(q,t)=>skinFn(q)),1);
            g.Ellipsoid(new Vector3(0,-.76f,.07f),new Vector3(.075f,.04f,.14f),skinFn);
            for(int f=-1;f<=1;f++) Sculpt.Cone(g,new Vector3(f*.035f,-.77f,.18f),new Vector3(f*.04f,-.79f,.25f),.02f,hindClawFn??(hindClawFn=(q,t)=>Col(t>.5f?C("2a2016"):skin)));
        }
    }
    private sealed class Overlay{
        public HiVoxel.VG g;
        internal Color? OnExisting(Vector3 p){
            // Yields a color only where g.v already holds the key for p, and null elsewhere.
            if(!g.v.ContainsKey(g.Key(p))) return null;
            return Col(C(""));
        }
    }
    private sealed partial class Beetle{
        public MonsterDef d;
        public Color mark,body,dark,fangC;
        // 壳体 shell
        internal void Shell(HiVoxel.VG g){
            var ab=new Vector3(0,.2f,-.62f);
            g.Ellipsoid(ab,new Vector3(.5f,.4f,.58f),q=>{
                var a=q-ab;
                if(a.y>.12f){
                    // b grows toward lower a.z, and r repeats every 1/3.1 of b, bending into
                    // chevrons through the |a.x| term. For a.x = 0 and a.z = -0.2, b = 0.65 and r
                    // is about 0.015, so that point gets the mark.
                    float b=-a.z+.45f;
                    float r=Mathf.Repeat(b*3.1f-Mathf.Abs(a.x)*2.6f,1);
                    if(Mathf.Abs(a.x)<.34f-b*.08f&&r<.2f&&b>.1f) return Col(Sculpt.Grain(mark,q));
                    if(Mathf.Abs(a.x)<.035f&&b>.05f) return Col(Sculpt.Dk(mark,.25f));
                }
                if(a.y<-.2f&&Mathf.Abs(a.x)<.1f-Mathf.Abs(a.z+.05f)*.15f&&Mathf.Abs(a.z)<.22f) return Col(Sculpt.Lt(mark,.1f));
                return Col(CrackedGrain(a.y<-.15f?Sculpt.Dk(body,.2f):body,q));
            });
            Sculpt.Cone(g,ab+new Vector3(0,-.05f,-.52f),ab+new Vector3(0,-.12f,-.68f),0.08f,(q,t)=>Col(Sculpt.Dk(body,.3f)));
            // Spike placement repeats whenever the name hashes to the same seed.
            var rnd=new System.Random(d.name.GetHashCode());
            for(int i=0;i<16;i++){
                float a=(float)rnd.NextDouble()*Mathf.PI*2, y=(float)rnd.NextDouble()*.8f+.1f;
                var dir=new Vector3(Mathf.Cos(a)*.9f,y,Mathf.Sin(a)).normalized;
                // The scale is a little under the ellipsoid radii (0.5, 0.4, 0.58), so each spike
                // starts just inside the shell and projects 0.12 along dir.
                var p=ab+Vector3.Scale(dir,new Vector3(.47f,.37f,.55f));
                Sculpt.Cone(g,p,p+dir*.12f,.025f,(q,t)=>Col(dark));
            }
            // Joins the rear ellipsoid to the front one centered at ce.
            g.Capsule(new Vector3(0,.12f,-.14f),new Vector3(0,.1f,.04f),.1f,.12f,(q,t)=>Col(Sculpt.Dk(body,.25f)),1);
            var ce=new Vector3(0,.1f,.22f);
            g.Ellipsoid(ce,new Vector3(.32f,.22f,.3f),q=>{
                var i=q-ce;
                if(Mathf.Abs(i.x)<.03f&&i.y>.1f) return Col(Sculpt.Dk(body,.35f));
                return Col(Sculpt.Speckle(i.y>.05f?Sculpt.Dk(body,.12f):Sculpt.Dk(body,.3f),q));
            });
        }
    }
    private sealed class BeetleLegs{
        /// <summary>
        /// sx multiplies every x coordinate, so its sign picks the side.
        /// </summary>
        public float sx;
        public Beetle owner;
        internal void Build(HiVoxel.VG g){
            for(int pi=0;pi<4;pi++){
                // z runs 0.4, 0.23, 0.06, -0.11, and spread runs 0.36 down to -0.36, so the front
                // legs reach forward and the rear legs reach back.
                float z=.4f-pi*.17f, spread=(1.5f-pi)*.24f;
                var p=new Vector3(sx*.1f,.12f,z);
                var f=new Vector3(sx*.62f,.58f-Mathf.Abs(1.5f-pi)*.05f,z+spread);
                var k=new Vector3(sx*.98f,.05f,z+spread*1.45f);
                var h=new Vector3(sx*1.06f,-.53f,z+spread*1.6f);
                g.Capsule(p,f,.06f,.05f,(q,t)=>Col(CrackedGrain(owner.body,q)),1);
                g.Capsule(f,k,.05f,.036f,(q,t)=>Col(t<.14f?Sculpt.Grain(owner.mark,q):CrackedGrain(Sculpt.Dk(owner.body,.08f),q)),1);
                g.Capsule(k,h,.034f,.012f,(q,t)=>Col(t<.12f?Sculpt.Grain(owner.mark,q):t>.85f?owner.dark:CrackedGrain(Sculpt.Dk(owner.body,.18f),q)),1);
                Sculpt.Cone(g,f,f+new Vector3(sx*.04f,.1f,.02f),.02f,(q,t)=>Col(owner.dark));
            }
        }
    }
    // 冰环
    private sealed class IceCrown{
        public Color ice,frost;
        internal Color? Paint(Vector3 q,float t){
            Color c=Color.Lerp(Sculpt.Dk(ice,.15f),Sculpt.Lt(frost,.5f),t);
            // Points where Sculpt.H is under 0.1 get lightened, and diagonal bands covering 12% of
            // each period get darkened.
            if(Sculpt.H(q,.03f)<.1f) c=Sculpt.Lt(c,.45f);
            if(Mathf.Repeat(q.y*9+q.x*4,1)<.12f) c=Sculpt.Dk(c,.12f);
            return c;
        }
        internal void Crown(HiVoxel.VG g){
            for(int e=0;e<6;e++){
                float a=e/6f*Mathf.PI*2;var dir=new Vector3(Mathf.Cos(a),0,Mathf.Sin(a));
                // Even spikes are 0.42 long and odd ones 0.3, with spikes 60 degrees apart on a
                // radius of 0.72.
                float len=e%2==0?.42f:.3f;
                var top=dir*.72f+Vector3.down*.12f;
                g.Capsule(top,top+dir*.12f+Vector3.up*len,.075f,.01f,Paint,1);
                // (dir.z, 0, -dir.x) is perpendicular to dir in the XZ plane, so each side shard
                // leans 0.07 to one side.
                g.Capsule(top+dir*.03f,top+dir*.16f+Vector3.up*len*.4f+new Vector3(dir.z,0,-dir.x)*.07f,.04f,.008f,Paint,1);
            }
        }
        internal void Icicles(HiVoxel.VG g){
            for(int e=0;e<4;e++){
                // The half-step offset places the icicles at 45, 135, 225 and 315 degrees.
                float a=(e+.5f)/4f*Mathf.PI*2;var dir=new Vector3(Mathf.Cos(a),0,Mathf.Sin(a));
                var top=dir*.5f;
                g.Capsule(top,top+dir*.08f+Vector3.down*.28f,.05f,.008f,Paint,1);
            }
        }
    }
}}
