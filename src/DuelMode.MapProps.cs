/*
 * Builds decorative level geometry for the hall from box primitives: walls with door openings,
 * windows, paintings, columns, railings, stairs, floors and furniture. Wall splits a span into
 * solid segments around door gaps and hands each one to WallPiece, which layers trim bands and
 * pilasters. Both, like Window and Painting, describe parts as a range along the wall's axis plus
 * a height range, and WB turns that into a center and size for VB. The other props place SB, VB,
 * SBR, VBR and CB parts at fixed offsets from a base point, often rotated by a yaw or facing.
 * Bookshelf and Hedge take values from Rnd and mr, so their output depends on the state of those,
 * while Painting seeds its own System.Random so one seed always gives the same picture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        // --- drawing ------------------------------------------------------------
        void Wall(bool alongX,float at,float a0,float a1, float y0,float h,float t,
                  Color col,Color trim, params float[] doors) {
            // Swap the ends so a0 <= a1, because the gap cursor below only walks forward.
            if(a1<a0){float s=a0;a0=a1;a1=s;}
            var ds=new List<Vector3>();
            // Door data comes as flat triples of (center along the wall, width, height). Any one
            // or two trailing values are ignored.
            for(int i=0;i+2<doors.Length;i+=3) ds.Add(new Vector3(doors[i],doors[i+1],doors[i+2]));
            // Sorting by center lets cur advance from a0 to a1 and emit the solid segment left of
            // each door. If two doors overlap, d0 falls behind cur and no segment is drawn between
            // them.
            ds.Sort((p,q)=>p.x.CompareTo(q.x));
            float cur=a0;
            foreach(var d in ds){
                // Clamp the opening to the wall span. For example a0=0, a1=10 and door (5,2,3)
                // give d0=4 and d1=6.
                float d0=Mathf.Max(a0,d.x-d.y*0.5f), d1=Mathf.Min(a1,d.x+d.y*0.5f);
                // Solid full-height segment from the cursor to the door. Slivers of 0.01 or less
                // are skipped.
                if(d0>cur+0.01f) WallPiece(alongX,at,cur,d0,y0,y0+h,t,col,trim,true);
                // A door taller than the wall is cut to wall height, so it leaves no lintel.
                float top=Mathf.Min(d.z,h);
                // Lintel above a door lower than the wall: with h=4 and door height 3 it fills
                // y0+3..y0+4 between d0 and d1. full=false gives it only the top trim.
                if(top<h-0.01f) WallPiece(alongX,at,d0,d1,y0+top,y0+h,t,col,trim,false);
                // Door trim goes on both faces, 0.04 beyond half the wall thickness, so it stands
                // proud of the surface.
                for(int side=-1;side<=1;side+=2){
                    float o=at+side*(t*0.5f+0.04f);
                    WB(alongX,o,d0-0.12f,d0,y0,y0+top,0.1f,trim);
                    WB(alongX,o,d1,d1+0.12f,y0,y0+top,0.1f,trim);
                    // The head bar over the opening is added only when a lintel exists. A
                    // full-height gap gets jambs only.
                    if(top<h-0.01f) WB(alongX,o,d0-0.12f,d1+0.12f,y0+top,y0+top+0.2f,0.1f,trim);
                }
                cur=d1;
            }
            // Remaining solid segment after the last door. With the example above this is 6..10.
            if(a1>cur+0.01f) WallPiece(alongX,at,cur,a1,y0,y0+h,t,col,trim,true);
        }
        /// <summary>
        /// Draws a box spanning a0..a1 along the wall axis and y0..y1 vertically, th thick across
        /// it, placed at coordinate at on the other horizontal axis. Zero or negative ranges draw
        /// nothing.
        /// </summary>
        void WB(bool alongX,float at,float a0,float a1,float y0,float y1,float th,Color c,bool glow=false){
            float len=a1-a0,hh=y1-y0,mid=(a0+a1)*0.5f;
            if(len<=0.001f||hh<=0.001f)return;
            // For alongX the axis is world X and at is the Z coordinate. Otherwise the axis is Z
            // and at is X.
            if(alongX) VB(V(mid,(y0+y1)*0.5f,at),V(len,hh,th),c,glow);
            else VB(V(at,(y0+y1)*0.5f,mid),V(th,hh,len),c,glow);
        }
        void WallPiece(bool alongX,float at,float a0,float a1, float y0,float y1,
                       float t,Color col,Color trim,bool full){
            float span=a1-a0,h=y1-y0,mid=(a0+a1)*0.5f;
            // Degenerate spans or heights draw nothing, which also covers Wall's zero-length
            // leftovers.
            if(span<=0.01f||h<=0.01f)return;
            Vector3 c=V(alongX?mid:at,(y0+y1)*0.5f,alongX?at:mid);
            Vector3 s=alongX?V(span,h,t):V(t,h,span);
            // The wall body goes through SB with a jittered color. The trim below goes through WB
            // and VB.
            SB(c,s,Jit(col,0.025f));
            Color di=Color.Lerp(col,Color.black,0.18f); 
            Color da=Color.Lerp(trim,Color.black,0.25f);
            // Top cornice band 0.22 high, 0.22 thicker than the wall so it sticks out 0.11 on each
            // face. Lintels get only this.
            WB(alongX,at,a0,a1,y1-0.22f,y1,t+0.22f,trim);
            if(!full) return;
            // Skirting band over the lowest 0.32, in the darkened trim color.
            WB(alongX,at,a0,a1,y0,y0+0.32f,t+0.12f,da);
            // Only walls taller than 2.2 get the band from WallRunMax to 1.13 and the darker panel
            // below it. WB skips either one if its range comes out empty.
            if(h>2.2f) WB(alongX,at,a0,a1,y0+WallRunMax,y0+1.13f,t+0.08f,trim);
            if(h>2.2f) WB(alongX,at,a0,a1,y0+0.32f,y0+WallRunMax,t+0.05f,di);
            if(span>3.0f&&h>2.5f){
                // One pilaster interval per about 4.5 units, at least one. A span of 9 gives n=2,
                // so three pilasters evenly spaced from a0+DashLen to a1-DashLen.
                int n=Mathf.Max(1,Mathf.RoundToInt(span/4.5f));
                for(int p=0;p<=n;p++){
                    float cc=Mathf.Lerp(a0+DashLen,a1-DashLen,p/(float)n);
                    // Each pilaster is a lightened strip from the skirting to the cornice, capped
                    // by a wider trim block under the cornice.
                    WB(alongX,at,cc-0.22f,cc+0.22f,y0+0.32f,y1-0.22f,t+0.16f,
                       Color.Lerp(col,Color.white,0.12f));
                    WB(alongX,at,cc-0.28f,cc+0.28f,y1-0.50f,y1-0.22f,t+0.2f,trim);
                }
            }
        }
        /// <summary>
        /// Wall running along X at depth z. Doors are placed by their X centers.
        /// </summary>
        void WallX(float z,float x0,float x1,float y0,float h,float t,Color col,Color trim,params float[] doors)
            { Wall(true,z,x0,x1,y0,h,t,col,trim,doors); }
        /// <summary>
        /// Wall running along Z at position x. Doors are placed by their Z centers.
        /// </summary>
        void WallZ(float x,float z0,float z1,float y0,float h,float t,Color col,Color trim,params float[] doors)
            { Wall(false,x,z0,z1,y0,h,t,col,trim,doors); }
        /// <summary>
        /// c is the window center along the wall, y the sill height, and w and h the glass opening
        /// size. The window is built on both faces of a wall of thickness t.
        /// </summary>
        void Window(bool alongX,float at,float t,float c, float y,float w,float h,
                    Color frame,Color glass){
            for(int side=-1;side<=1;side+=2){
                float o=at+side*(t*0.5f+0.03f);
                // Glass sits 0.03 off the face and the frame 0.07, so the frame stays in front of
                // the glass.
                WB(alongX,o,c-w*0.5f,c+w*0.5f,y,y+h,0.05f,glass,true);
                float f2=at+side*(t*0.5f+0.07f);
                WB(alongX,f2,c-w*0.5f-0.12f,c-w*0.5f,y,y+h,0.1f,frame);
                WB(alongX,f2,c+w*0.5f,c+w*0.5f+0.12f,y,y+h,0.1f,frame);
                // Sill is 0.2 wider than the opening on each side and hangs 0.16 below y.
                WB(alongX,f2,c-w*0.5f-0.2f,c+w*0.5f+0.2f,y-0.16f,y,0.16f,frame);
                // The vertical mullion and the transom at 55% of the height split the pane into
                // four.
                WB(alongX,f2,c-0.04f,c+0.04f,y,y+h,0.06f,frame);
                WB(alongX,f2,c-w*0.5f,c+w*0.5f,y+h*0.55f,y+h*0.55f+0.07f,0.06f,frame);
                WB(alongX,f2,c-w*0.5f,c+w*0.5f,y+h,y+h+0.14f,0.1f,frame);
                // Narrow glowing strip above the head, 64% of the window width.
                WB(alongX,o,c-w*0.32f,c+w*0.32f,y+h+0.14f,y+h+0.36f,0.05f,glass,true);
                WB(alongX,f2,c-w*BodyR,c+w*BodyR,y+h+0.36f,y+h+0.48f,0.1f,frame);
            }
        }
        /// <summary>
        /// sgn (+1 or -1) picks which face of the wall the painting hangs on. Layers sit at 0.06,
        /// 0.11 and 0.13 off the face, so each covers the one behind it.
        /// </summary>
        void Painting(bool alongX,float at,float t,int sgn,float c,float y,float w,float h,int seed){
            Color gold=H("d9b45a"); float o=at+sgn*(t*0.5f+0.06f);
            WB(alongX,o,c-w*0.5f-0.12f,c+w*0.5f+0.12f,y-0.12f,y+h+0.12f,0.08f,gold);
            // Colors and motif come only from seed, in this draw order: sky hue, ground hue, motif
            // choice, then figure hue.
            var rr=new System.Random(seed);
            Color sky=Color.HSVToRGB((float)rr.NextDouble(),0.35f,0.75f);
            Color ground=Color.HSVToRGB((float)rr.NextDouble(),0.45f,0.45f);
            float f2=at+sgn*(t*0.5f+0.11f);
            // Sky takes the upper 60% of the canvas and ground the lower 40%.
            WB(alongX,f2,c-w*0.5f,c+w*0.5f,y+h*0.4f,y+h,0.03f,sky);
            WB(alongX,f2,c-w*0.5f,c+w*0.5f,y,y+h*0.4f,0.03f,ground);
            // On 0 a dark figure with a white head is drawn in the middle. Otherwise a small
            // glowing light is drawn in the upper right.
            if(rr.Next(2)==0){
                WB(alongX,at+sgn*(t*0.5f+0.13f),c-w*0.16f,c+w*0.16f,y+h*0.15f,y+h*0.62f,0.03f,
                   Color.HSVToRGB((float)rr.NextDouble(),0.5f,0.35f));
                WB(alongX,at+sgn*(t*0.5f+0.13f),c-w*0.1f,c+w*0.1f,y+h*0.62f,y+h*0.84f,0.03f,H("ffffff"));
            }else{
                WB(alongX,at+sgn*(t*0.5f+0.13f),c+w*0.15f,c+w*0.3f,y+h*0.7f,y+h*0.85f,0.03f,H("ffffff"),true);
            }
        }
        void Column(Vector3 b,float h,float w,Color col,Color cap){
            // b is the floor point. The shaft rises to b.y+h, with wide moldings 0.36 high at both
            // ends.
            SB(b+Vector3.up*(h*0.5f),new Vector3(w,h,w),Jit(col,0.03f));
            VB(b+Vector3.up*0.18f,new Vector3(w+0.34f,0.36f,w+0.34f),cap);
            VB(b+Vector3.up*0.45f,new Vector3(w+0.18f,0.18f,w+0.18f),Color.Lerp(cap,col,0.5f));
            VB(b+Vector3.up*(h-0.18f),new Vector3(w+0.34f,0.36f,w+0.34f),cap);
            VB(b+Vector3.up*(h-0.45f),new Vector3(w+0.16f,0.2f,w+0.16f),Color.Lerp(cap,col,0.5f));
            // Four flutes a quarter turn apart. Even indices face ±Z and get 0.12×0.02 sizes, odd
            // ones face ±X with the sizes swapped, so each lies flat on its face. They are h-1.1
            // tall and stop short of the moldings.
            for(int f=0;f<4;f++){
                Vector3 d=Quaternion.Euler(0,f*90,0)*new Vector3(0,0,w*0.5f+0.01f);
                VB(b+d+Vector3.up*(h*0.5f),new Vector3(f%2==0?0.12f:0.02f,h-1.1f,f%2==0?0.02f:0.12f),
                   Color.Lerp(col,Color.black,0.1f));
            }
        }
        void Balustrade(Vector3 a,Vector3 b,Color col,Color rail,float h=1.1f){
            // Only horizontal direction counts. A run shorter than 0.1 draws nothing, which also
            // avoids normalising a near-zero vector.
            Vector3 d=b-a; d.y=0; float len=d.magnitude; if(len<0.1f)return;
            // Local Z points along the run, so the box sizes give len as depth.
            Quaternion q=Quaternion.LookRotation(d/len); Vector3 m=(a+b)*0.5f;
            SBR(m+Vector3.up*(h-0.08f),new Vector3(0.36f,0.16f,len),q,rail);
            VBR(m+Vector3.up*0.08f,new Vector3(0.4f,0.16f,len),q,rail);
            CB(m+Vector3.up*(h*0.5f),new Vector3(0.28f,h,len),q);
            // About one baluster per 0.42 units, at least two, centered at (i+0.5)/n of the run.
            // len 4.2 gives 10. Their heights follow a, while the rails follow the midpoint.
            int n=Mathf.Max(2,Mathf.RoundToInt(len/0.42f));
            for(int i=0;i<n;i++){
                Vector3 cc=a+d*(((float)i+0.5f)/n);
                VB(cc+Vector3.up*(h*0.5f),new Vector3(0.13f,h-0.3f,0.13f),col);
                VB(cc+Vector3.up*(h*0.45f),new Vector3(0.2f,0.16f,0.2f),col);
            }
        }
        void Stairs(Vector3 start,Vector3 dir,int steps,float rise,float run,float width,
                    Color col,Color edge){
            // Direction is flattened and normalised so run and width are measured horizontally.
            dir.y=0; dir.Normalize(); Quaternion q=Quaternion.LookRotation(dir);
            for(int i=0;i<steps;i++){
                // Each step is a solid block from the ground to its tread, so nothing opens
                // underneath. With rise 0.3 and run 0.5 the third step (i=2) tops out at 0.9,
                // centered 1.25 along dir.
                float top=rise*(i+1);
                Vector3 c=start+dir*(run*(i+0.5f))+Vector3.up*(top*0.5f);
                SBR(c,new Vector3(width,top,run),q,Jit(col,0.02f));
                // A nosing strip sits near the front edge of each tread, 0.02 above it.
                VBR(start+dir*(run*(i+0.95f))+Vector3.up*(top+0.02f),
                    new Vector3(width+0.02f,0.05f,0.1f),q,edge);
            }
        }
        void Checker(float x0,float z0,float x1,float z1,float y,float tile,
                     Color a,Color b,params float[] holes){
            // Tile counts are rounded, at least 1, and then the tile size is stretched to fill
            // exactly: width 10 with tile 3 gives 3 tiles of 3.333.
            int xs=Mathf.Max(1,Mathf.RoundToInt((x1-x0)/tile));
            int zs=Mathf.Max(1,Mathf.RoundToInt((z1-z0)/tile));
            float tw=(x1-x0)/xs,tl=(z1-z0)/zs;
            for(int i=0;i<xs;i++)for(int j=0;j<zs;j++){
                float cx=x0+tw*(i+0.5f),cz=z0+tl*(j+0.5f);
                // Tiles whose centers fall inside holes are left out.
                if(InHole(cx,cz,holes))continue;
                // A 0.04 gap between tiles. The color alternates with i+j parity.
                VB(V(cx,y+0.01f,cz),V(tw-0.04f,0.02f,tl-0.04f),Jit(((i+j)&1)==0?a:b,0.02f));
            }
        }
        void Carpet(float x0,float z0,float x1,float z1,float y,Color col,Color border){
            // Border layer over the whole rectangle, then the main field inset 0.35 and 0.01
            // higher, so the border shows as a frame.
            VBox(V(x0,y,z0),V(x1,y+0.04f,z1),border);
            VBox(V(x0+0.35f,y+0.01f,z0+0.35f),V(x1-0.35f,y+0.05f,z1-0.35f),col);
            float xm=(x0+x1)*0.5f,zm=(z0+z1)*0.5f; bool lx=(x1-x0)>(z1-z0);
            // Diamond motifs run along the longer side, one per about 3.2 units and at least one.
            // Each is rotated 45° on the centerline.
            int n=Mathf.Max(1,Mathf.RoundToInt(((lx?(x1-x0):(z1-z0)))/3.2f));
            for(int i=0;i<n;i++){
                float f=(i+0.5f)/n;
                Vector3 c=lx?V(Mathf.Lerp(x0,x1,f),y+0.055f,zm):V(xm,y+0.055f,Mathf.Lerp(z0,z1,f));
                VBR(c,V(0.9f,0.02f,0.9f),Quaternion.Euler(0,45,0),border);
            }
        }
        /// <summary>
        /// Balustrade whose rails are 20% darker than the balusters, at the default height.
        /// </summary>
        void Railing(Vector3 a,Vector3 b,Color c){ Balustrade(a,b,c,Color.Lerp(c,Color.black,0.2f)); }

        void Chandelier(Vector3 p,float r,float ceil,bool light=true){
            Color gold=H("e0b850"),warm=H("ffe6a0"),ice=H("cfe8ff");
            // The rod spans from p.y+0.8 up to ceil: center (p.y+ceil)/2+0.4, height ceil-p.y-0.8.
            VB(V(p.x,(p.y+ceil)*0.5f+0.4f,p.z),V(0.08f,ceil-p.y-0.8f,0.08f),H("d8d0c8"));
            VB(p+Vector3.up*0.5f,V(0.5f,0.3f,0.5f),gold);
            for(int ring=0;ring<2;ring++){
                // Outer ring of 12 arms at radius r, then an inner ring of 8 at 0.55r raised 0.55.
                float rr=r*(ring==0?1f:0.55f),yy=p.y+(ring==0?0:0.55f);
                int n=ring==0?12:8;
                for(int i=0;i<n;i++){
                    float a=i*Mathf.PI*2/n;
                    Vector3 ap=V(p.x+Mathf.Cos(a)*rr,yy,p.z+Mathf.Sin(a)*rr);
                    // Arm length is the ring circumference over n plus 0.05 so neighbors overlap.
                    // Yaw -a in degrees turns the arm's local Z onto the ring tangent at angle a.
                    VBR(ap,V(0.14f,0.12f,rr*2*Mathf.PI/n+0.05f),Quaternion.Euler(0,-a*57.29578f,0),gold);
                    VB(ap+Vector3.up*0.2f,V(0.1f,0.26f,0.1f),Color.white);
                    VB(ap+Vector3.up*0.4f,V(0.08f,0.12f,0.08f),warm,true);
                    // Hanging icicle glow on every other arm only.
                    if(i%2==0)VB(ap-Vector3.up*0.3f,V(0.08f,0.32f,0.08f),ice,true);
                }
            }
            for(int i=0;i<4;i++){
                Vector3 d=Quaternion.Euler(0,i*90+45,0)*Vector3.forward;
                // Four gold spokes on the diagonals, pitched -25°, reaching to half the radius.
                VBR(p+d*(r*0.5f)+Vector3.up*0.25f,V(0.08f,0.08f,r),Quaternion.LookRotation(d)*Quaternion.Euler(-25,0,0),gold);
            }
            VB(p-Vector3.up*0.55f,V(0.3f,0.5f,0.3f),ice,true);
            // light=false skips only the point light. The glowing parts and the Ember are still
            // made.
            if(light)PointLight(p-Vector3.up*0.4f,H("ffe2b0"),r*6f+6f,1.4f);
            Ember(p+Vector3.up*0.4f,warm);
        }
        void Candelabra(Vector3 b){
            Color gold=H("d9b45a"),warm=H("ffd890");
            VB(b+Vector3.up*0.06f,V(0.5f,0.12f,0.5f),gold);
            VB(b+Vector3.up*0.8f,V(0.1f,1.5f,0.1f),gold);
            VB(b+Vector3.up*1.5f,V(0.8f,0.08f,0.1f),gold);
            // Three candles at -0.36, 0 and 0.36 along world X. The candelabra is not rotated.
            for(int i=-1;i<=1;i++){
                VB(b+V(i*0.36f,1.66f,0),V(0.08f,0.24f,0.08f),Color.white);
                VB(b+V(i*0.36f,1.84f,0),V(0.07f,0.1f,0.07f),warm,true);
            }
            Ember(b+Vector3.up*1.85f,warm);
        }
        /// <summary>
        /// face 0 fills books on both long sides, and +1 or -1 fills only that side.
        /// </summary>
        void Bookshelf(Vector3 c,float len,bool alongX,float h,float depth=0.9f,int face=0){
            Color wood=H("4a3020"),iron=H("50463c");
            Vector3 s=alongX?V(len,h,depth):V(depth,h,len);
            SB(c+Vector3.up*(h*0.5f),s,wood);
            VB(c+Vector3.up*(h+0.08f),alongX?V(len+0.2f,0.16f,depth+0.2f):V(depth+0.2f,0.16f,len+0.2f),iron);
            // Shelf rows 0.75 apart starting 0.3 up, at least two: h=3 gives floor(3.47)=3.
            int shelves=Mathf.Max(2,Mathf.FloorToInt((h-0.4f)/0.75f));
            for(int s2=-1;s2<=1;s2+=2){
                if(face!=0&&s2!=face)continue;
                for(int sh=0;sh<shelves;++sh){
                    float yy=c.y+0.3f+sh*0.75f;
                    float o=s2*(depth*0.5f+0.02f);
                    if(alongX)VB(V(c.x,yy,c.z+o),V(len,0.06f,0.06f),iron);else VB(V(c.x+o,yy,c.z),V(0.06f,0.06f,len),iron);
                    // Books are laid from one end until the cursor passes len/2-0.2, each with
                    // random width, height and color.
                    for(float p=-len*0.5f+0.1f;p<len*0.5f-0.2f;){
                        float w2=Rnd(0.14f,0.3f),hgt=Rnd(0.4f,0.62f);
                        Color bk=Jit(Color.HSVToRGB(Rnd(0f,1),Rnd(0.35f,0.7f),Rnd(0.35f,0.75f)),0.05f);
                        float o2=p+w2*0.5f;
                        if(alongX)VB(V(c.x+o2,yy+0.03f+hgt*0.5f,c.z+o-s2*0.06f),V(w2-0.02f,hgt,0.14f),bk);
                        else VB(V(c.x+o-s2*0.06f,yy+0.03f+hgt*0.5f,c.z+o2),V(0.14f,hgt,w2-0.02f),bk);
                        // When mr.Next(9) returns 0 an extra 0.25 gap follows the book.
                        p+=w2+(mr.Next(9)==0?0.25f:0f);
                    }
                }
            }
        }
        void Fireplace(Vector3 b,Vector3 face){
            Color stone=H("7e766e"),dark=H("2a2228"),amber=H("ffa040"),trim=H("6a522c");
            // face sets the local frame: every offset and size below is rotated by q, and the
            // opening is on local -Z.
            Quaternion q=Quaternion.LookRotation(face);
            SBR(b+q*V(-1.1f,1.2f,0),V(0.5f,2.4f,0.8f),q,stone);
            SBR(b+q*V(1.1f,1.2f,0),V(0.5f,2.4f,0.8f),q,stone);
            SBR(b+q*V(0,2.55f,0.05f),V(3.0f,0.35f,1.0f),q,H("b0a4ac"));
            // Dark opening recessed 0.25 behind the jambs. The log, glowing fire and Ember sit in
            // front of it.
            VBR(b+q*V(0,1.2f,-0.25f),V(1.7f,2.4f,0.3f),q,dark);
            VBR(b+q*V(0,0.35f,0.05f),V(1.2f,0.25f,0.4f),q,trim);
            VBR(b+q*V(0,0.7f,0.05f),V(0.9f,0.5f,0.2f),q,amber,true);
            VBR(b+q*V(0.1f,0.95f,0.05f),V(0.4f,0.4f,0.14f),q,H("fff0a0"),true);
            // Chimney breast above the 2.55-high mantel.
            VBR(b+q*V(0,3.4f,-0.1f),V(1.2f,1.4f,0.5f),q,stone);
            Ember(b+q*V(0,0.9f,0.1f),amber);
        }
        void Hedge(Vector3 c,Vector3 size){
            Color g=H("2e4a2c");
            SB(c+Vector3.up*(size.y*0.5f),size,Jit(g,0.06f));
            VB(c+Vector3.up*(size.y+0.06f),new Vector3(size.x-0.1f,0.12f,size.z-0.1f),H("3e5e30"));
            // Four flower blocks placed at random within 40% of the hedge footprint, alternating
            // between two colors.
            for(int i=0;i<4;i++)VB(c+new Vector3(Rnd(-size.x,size.x)*0.4f,Rnd(0.4f,size.y),Rnd(-size.z,size.z)*0.4f),
                new Vector3(0.3f,0.3f,0.3f),H(i%2==0?"ff8ab0":"fff0a0"));
        }
        void Tree(Vector3 b,float h,Color leaf){
            // Trunk covers the lower 70% of h.
            SB(b+Vector3.up*(h*0.35f),new Vector3(0.6f,h*0.7f,0.6f),H("5a402a"));
            for(int i=0;i<4;i++){
                // Four foliage tiers each shrink by 0.36·0.38h and turn 23° further: h=5 gives
                // widths from 3.23 down to 1.18.
                float s=(1.7f-i*0.36f)*h*0.38f;
                VBR(b+Vector3.up*(h*(0.6f+i*0.14f)),new Vector3(s,h*0.22f,s),
                    Quaternion.Euler(0,i*23,0),Jit(leaf,0.08f));
            }
        }
        void Statue(Vector3 b,float yaw,Color stone){
            Quaternion q=Quaternion.Euler(0,yaw,0);
            SB(b+Vector3.up*0.7f,V(1.6f,1.4f,1.6f),Color.Lerp(stone,Color.black,0.1f));
            VB(b+Vector3.up*1.45f,V(1.8f,0.12f,1.8f),H("d9b45a"));
            // Body and head are centered on b and only rotated. Arms, staff and cape are also
            // offset by q.
            VBR(b+V(0,2.3f,0),V(0.7f,1.5f,0.5f),q,stone);
            VBR(b+V(0,3.3f,0),V(0.5f,0.5f,0.5f),q,stone);
            VBR(b+q*V(0.48f,2.6f,0.1f),V(0.2f,0.9f,0.2f),q,stone);
            VBR(b+q*V(-0.48f,2.6f,0.1f),V(0.2f,0.9f,0.2f),q,stone);
            VBR(b+q*V(0.55f,2.6f,0.45f),V(0.08f,2.2f,0.08f),q,H("d9b45a"));
            // Gem on top of the staff, tilted 45° on two axes and glowing.
            VBR(b+q*V(0.55f,3.75f,0.45f),V(0.2f,0.2f,0.2f),q*Quaternion.Euler(45,0,45),H("9ad8ff"),true);
            VBR(b+q*V(0,2.9f,-0.35f),V(0.9f,1.3f,0.12f),q,Color.Lerp(stone,Color.black,0.15f));
        }
        void DiningTable(Vector3 c,float len,bool alongX){
            Color wood=H("6a4228"),cloth=H("b8222e"),gold=H("d9b45a");
            Vector3 s=alongX?V(len,0.12f,1.8f):V(1.8f,0.12f,len);
            SB(c+Vector3.up*0.86f,s,wood);
            // CB covers the space below the tabletop, shrunk 0.4 in each direction.
            CB(c+Vector3.up*0.4f,alongX?V(len-0.4f,0.8f,1.4f):V(1.4f,0.8f,len-0.4f),Quaternion.identity);
            VB(c+Vector3.up*0.93f,alongX?V(len-0.2f,0.02f,1.2f):V(1.2f,0.02f,len-0.2f),cloth);
            VB(c+Vector3.up*0.945f,alongX?V(len-0.2f,0.02f,0.4f):V(0.4f,0.02f,len-0.2f),gold);
            for(int e=-1;e<=1;e+=2)for(int s2=-1;s2<=1;s2+=2)
                VB(c+(alongX?V(e*(len*0.5f-0.3f),0.4f,s2*0.7f):V(s2*0.7f,0.4f,e*(len*0.5f-0.3f))),
                   V(0.14f,0.8f,0.14f),wood);
            // Place settings at least two, one per 1.6 units, centered in equal slots: len 6 gives
            // 3 at -2, 0 and 2.
            int plates=Mathf.Max(2,Mathf.FloorToInt(len/1.6f));
            for(int p=0;p<plates;p++){
                float o=-len*0.5f+(p+0.5f)*len/plates;
                for(int s2=-1;s2<=1;s2+=2){
                    // Chairs 1.35 out on both sides, with backs a further 0.25 out.
                    Vector3 cc=c+(alongX?V(o,0,s2*1.35f):V(s2*1.35f,0,o));
                    VB(cc+Vector3.up*0.45f,V(0.55f,0.08f,0.55f),wood);
                    VB(cc+Vector3.up*0.48f,V(0.45f,0.05f,0.45f),gold);
                    Vector3 back=alongX?V(0,0.95f,s2*0.25f):V(s2*0.25f,0.95f,0);
                    VB(cc+back,alongX?V(0.55f,1.0f,0.08f):V(0.08f,1.0f,0.55f),wood);
                }
                // A candle sits on even settings only, so with 3 settings at -2 and 2.
                if(p%2==0){
                    Ember(c+(alongX?V(o,1.3f,0):V(0,1.3f,o)),H("ffd890"));
                    VB(c+(alongX?V(o,1.08f,0):V(0,1.08f,o)),V(0.1f,0.3f,0.1f),gold);
                    VB(c+(alongX?V(o,1.28f,0):V(0,1.28f,o)),V(0.07f,0.1f,0.07f),H("ffd890"),true);
                }
            }
        }
        void Piano(Vector3 c,float yaw){
            Quaternion q=Quaternion.Euler(0,yaw,0); Color blk=H("0d0a0a");
            SBR(c+V(0,0.95f,0),V(1.6f,0.4f,2.2f),q,blk);
            // Lid tilted -30° over the rear of the body. The keyboard is at local z -1.2.
            VBR(c+q*V(0,1.18f,0.5f),V(1.5f,0.06f,1.2f),q*Quaternion.Euler(-30,0,0),blk);
            VBR(c+q*V(0,1.0f,-1.2f),V(1.5f,0.12f,0.3f),q,Color.white);
            // Seven dark keys spaced 0.2 across the white key strip.
            for(int i=0;i<7;i++)VBR(c+q*V(-0.6f+i*0.2f,1.07f,-1.2f),V(0.06f,0.04f,0.16f),q,blk);
            for(int l=0;l<3;l++){
                Vector3 o=c;Quaternion qq=q;
                // Legs: two at the keyboard end (x ±0.6, z -0.7) and one at the back (z 0.8).
                VBR(o+qq*V(l==0?-0.6f:(l==1?0.6f:0),0.38f,l==2?0.8f:-0.7f),V(0.15f,0.76f,0.15f),q,blk);
            }
            CB(c+V(0,0.4f,0),V(1.2f,0.8f,1.6f),q);
        }
        void ArmorStand(Vector3 b,float yaw){
            Quaternion q=Quaternion.Euler(0,yaw,0);
            Color iron=H("a9b0b8"),dark=H("5a5f66"),gold=H("c83a4a");
            SB(b+Vector3.up*0.15f,V(0.9f,0.3f,0.9f),dark);
            VBR(b+q*V(0,1.25f,0),V(0.62f,0.8f,0.42f),q,iron);
            VBR(b+q*V(0,1.9f,0),V(0.42f,0.44f,0.42f),q,iron);
            // Visor slit on the local +Z face of the head.
            VBR(b+q*V(0,1.92f,0.22f),V(0.3f,0.06f,0.02f),q,H("1a1612"));
            VBR(b+q*V(0,2.25f,0),V(0.08f,0.3f,0.36f),q,gold);
            VBR(b+q*V(0.42f,1.4f,0),V(0.24f,0.24f,0.3f),q,iron);
            VBR(b+q*V(-0.42f,1.4f,0),V(0.24f,0.24f,0.3f),q,iron);
            VBR(b+q*V(0.16f,0.6f,0),V(0.18f,0.7f,0.2f),q,iron);
            VBR(b+q*V(-0.16f,0.6f,0),V(0.18f,0.7f,0.2f),q,iron);
            // Tall pole at the right front with a flat head on top.
            VBR(b+q*V(0.5f,1.2f,0.3f),V(0.06f,2.0f,0.06f),q,dark);
            VBR(b+q*V(0.5f,2.3f,0.3f),V(0.3f,0.3f,0.04f),q,iron);
            CB(b+Vector3.up*1.1f,V(0.7f,2.2f,0.7f),q);
        }
    }
}
