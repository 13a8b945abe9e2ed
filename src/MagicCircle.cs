/*
 * Draws a spinning magic circle from four textured quads (glow, rune ring, hexagram and core
 * seal). Their alpha masks are generated once and shared by every instance through static textures
 * and materials. Create sets the colours, the radius and a random spin direction, builds the quads
 * and runs one Animate step. After that, each Update calls Animate, which scales, rotates and
 * tints the quads through per-instance mesh vertex colours and now and then spawns a mote on the
 * rim. The circle starts closing when its life runs out, when Close is called, or when Touch stops
 * arriving for 0.2 s, and it destroys itself once the fade ends.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Círculo de magia em VETORES puros, feito sob medida para o jogo. Três texturas
    /// procedurais — anel com runas arcanas, hexagrama arcano, selo radial — em uma
    /// draw-call cada, mais um brilho, sem nenhum GameObject de partícula.
    /// </summary>
    public class MagicCircle:MonoBehaviour
    {
        /// <summary>
        /// Built by EnsureTex and shared by all circles; a null texOuter means none of them exist
        /// yet.
        /// </summary>
        static Texture2D texOuter,texInner,texCore;
        static Material matOuter,matInner,matCore,matGlow;
        Transform outer,inner,core,glow;
        /// <summary>
        /// Each circle and each layer has its own mesh, so vertex colours differ per circle while
        /// the materials stay shared; OnDestroy releases them.
        /// </summary>
        Mesh mOuter,mInner,mCore,mGlow;
        Color main,accent;
        /// <summary>
        /// t counts seconds since creation and life is the t at which the circle ends, with 0
        /// meaning no time limit. spin is in degrees per second.
        /// </summary>
        float radius,life,t,spin;
        float closing=-1f; // ≥0: encolhendo
        /// <summary>opacidade global (0..1), multiplicada na de todas as camadas.</summary>
        public float alpha = 1f;
        /// <summary>
        /// Stays -1 until Touch is first called, which keeps the auto-close in Update switched off.
        /// </summary>
        float touchedAt=-1f;

        /// <summary>
        /// Each rune is a list of line segments, four floats each (ax, ay, bx, by), in a unit cell
        /// where y runs from 0 to 1.
        /// </summary>
        static readonly float[][] Runes=new float[][]{
            new float[]{.5f,.1f,.5f,.9f, .22f,.9f,.78f,.9f},                               // I
            new float[]{.15f,.9f,.5f,.1f, .5f,.1f,.85f,.9f},                               // V
            new float[]{.5f,.1f,.85f,.5f, .85f,.5f,.5f,.9f, .5f,.9f,.15f,.5f, .15f,.5f,.5f,.1f}, // losango
            new float[]{.5f,.1f,.5f,.9f, .2f,.62f,.5f,.9f, .5f,.9f,.8f,.62f},             // Y
            new float[]{.2f,.85f,.8f,.85f, .8f,.85f,.2f,.15f, .2f,.15f,.8f,.15f},         // Z
            new float[]{.5f,.1f,.5f,.9f, .2f,.55f,.8f,.55f, .2f,.55f,.2f,.88f, .8f,.55f,.8f,.88f}, // F
            new float[]{.35f,.1f,.35f,.9f, .35f,.9f,.8f,.68f, .35f,.58f,.8f,.36f},         // P
            new float[]{.5f,.1f,.5f,.52f, .5f,.52f,.16f,.9f, .5f,.52f,.84f,.9f},           // YY
            new float[]{.2f,.2f,.8f,.8f, .2f,.8f,.8f,.2f},                                 // X
            new float[]{.3f,.1f,.3f,.9f, .7f,.1f,.7f,.9f, .3f,.65f,.7f,.35f},             // H
        };

        /// <summary>
        /// The index wraps, so any non-negative gi is valid. d starts at 9, far beyond any line
        /// width, so a rune with no segments yields 0.
        /// </summary>
        static float RuneA(int gi,float gx,float gy,float w)
        {
            var r=Runes[gi%Runes.Length]; float d=9f;
            for(int k=0;k+3<r.Length;k+=4) d=Mathf.Min(d,MagicFx.SegD(gx,gy,r[k],r[k+1],r[k+2],r[k+3]));
            return MagicFx.Ln(d,w);
        }

        static void EnsureTex()
        {
            if(texOuter!=null) return;
            texOuter=MagicFx.Tex(512,delegate(float dx,float dy,float r){
                if(r>1f||r<.73f) return 0f;
                float a=0f;
                a+=MagicFx.Ln(r-.965f,.011f);
                a+=MagicFx.Ln(r-.930f,.006f)*.8f;
                a+=MagicFx.Ln(r-.785f,.007f)*.85f;
                a+=MagicFx.Ln(r-.755f,.005f)*.5f;
                // Atan2 returns -π..π; dividing by 2π and adding .5 maps the angle to 0..1 once
                // around.
                float th=Mathf.Atan2(dy,dx)/(2f*Mathf.PI)+.5f;
                // Draws 96 radial ticks. min(q,1-q) times the arc per tick (2πr/96) is the
                // distance to the nearest tick in texture units.
                if(r>.936f&&r<.959f){ float q=Mathf.Repeat(th*96f,1f); a+=MagicFx.Ln(Mathf.Min(q,1f-q)*(2f*Mathf.PI*r/96f),.0045f)*.7f; }
                if(r>.80f&&r<.915f)
                {
                    // Splits the band into 32 angular cells: gi is the cell, gx the 0..1 position
                    // inside it, and gy runs 0..1 across the band's radius.
                    float tq=th*32f; int gi=Mathf.Clamp((int)tq,0,31); float gx=tq-gi;
                    float gy=(r-.805f)/.105f; float rx=(gx-.2f)/.6f, ry=(gy-.08f)/.84f;
                    // Seven shares no factor with ten, so any ten consecutive cells show all ten
                    // runes; cells 0, 1 and 2 get runes 3, 0 and 7. The rune fills the middle 60%
                    // of the cell, with slack so strokes near its edges are not cut off.
                    if(rx>-.15f&&rx<1.15f) a+=RuneA((gi*7+3)%10,rx,ry,.07f)*0.95f;
                    float px=Mathf.Min(gx,1f-gx)*(2f*Mathf.PI*r/32f);
                    float py=(gy-.5f)*.105f;
                    // Puts a dot on each boundary between cells: px is the arc distance to the
                    // nearest boundary and py the radial offset from the band centre.
                    a+=MagicFx.Ln(Mathf.Sqrt(px*px+py*py),.011f)*.8f;
                }
                if(r>.755f&&r<.965f) a+=.045f;
                // Full strength up to r≈.983, then falls to zero at r=1 so the rim does not alias.
                return a*Mathf.Clamp01((1f-r)*60f);
            });
            float[] vx=new float[6]; float[] vy=new float[6];
            // Six points at radius .66, starting at the top and stepping 60°.
            for(int i=0;i<6;i++){ float th=Mathf.PI*.5f+i*Mathf.PI/3f; vx[i]=Mathf.Cos(th)*.66f; vy[i]=Mathf.Sin(th)*.66f; }
            texInner=MagicFx.Tex(512,delegate(float dx,float dy,float r){
                if(r>.73f) return 0f;
                float a=0f;
                a+=MagicFx.Ln(r-.700f,.007f);
                a+=MagicFx.Ln(r-.672f,.0045f)*.55f;
                float bd=9f;
                for(int i=0;i<6;i++)
                {
                    // Joining each point to the one two steps ahead draws the two triangles 0-2-4
                    // and 1-3-5.
                    int j=(i+2)%6;
                    bd=Mathf.Min(bd,MagicFx.SegD(dx,dy,vx[i],vy[i],vx[j],vy[j]));
                    float ex=dx-vx[i],ey=dy-vy[i];
                    a+=MagicFx.Ln(Mathf.Sqrt(ex*ex+ey*ey)-.04f,.005f)*.8f;
                }
                a+=MagicFx.Ln(bd,.006f)*.85f;
                a+=MagicFx.Ln(r-.38f,.006f)*.8f;
                // Forty dots on the r=.43 ring. The constant equals 2π·.43/40, so px is an arc
                // length like py.
                if(Mathf.Abs(r-.43f)<.025f){ float q=Mathf.Repeat((Mathf.Atan2(dy,dx)/(2f*Mathf.PI)+.5f)*40f,1f); float px=Mathf.Min(q,1f-q)*0.067544244f, py=r-.43f; a+=MagicFx.Ln(Mathf.Sqrt(px*px+py*py),.008f)*.8f; }
                if(r<.70f) a+=.03f;
                return a*Mathf.Clamp01((.72f-r)*60f);
            });
            texCore=MagicFx.Tex(256,delegate(float dx,float dy,float r){
                if(r>1f) return 0f;
                float a=0f;
                a+=MagicFx.Ln(r-.93f,.03f);
                a+=MagicFx.Ln(r-.55f,.022f)*.7f;
                float th=Mathf.Atan2(dy,dx);
                // |cos 2θ|^8 peaks on the four axes, so the petal outline reaches r=.84 there and
                // drops to .16 between them.
                float pet=.16f+.68f*Mathf.Pow(Mathf.Abs(Mathf.Cos(th*2f)),8f);
                if(r<.88f) a+=MagicFx.Ln(r-pet,.022f)*.9f;
                a+=MagicFx.Ln(r,.10f)*.9f;
                a+=Mathf.Pow(Mathf.Clamp01(1f-r),2f)*.16f;
                return a*Mathf.Clamp01((1f-r)*30f);
            });
            // Render queues draw the layers back to front: glow, ring, hexagram, core.
            matOuter=MagicFx.AddMat(texOuter,3052); matInner=MagicFx.AddMat(texInner,3053); matCore=MagicFx.AddMat(texCore,3054);
            matGlow=MagicFx.AddMat(MagicFx.GlowTex,3051);
        }

        /// <summary>pré-aquece (carrega as 3 texturas e os materiais)</summary>
        public static void WarmUp()=>EnsureTex();

        /// <summary>Cria um círculo no plano do objeto (+Z), centrado onde o instrumento manda.</summary>
        public static MagicCircle Create(Vector3 pos,Quaternion rot,float radius,Color main,Color accent,float life=0f,Transform parent=null)
        {
            var go=new GameObject("CirculoMagico");
            if(parent!=null) go.transform.SetParent(parent,false);
            go.transform.position=pos;
            go.transform.rotation=rot;
            var c=go.AddComponent<MagicCircle>();
            c.radius=Mathf.Max(.1f,radius);
            c.main=main;c.accent=accent;c.life=life;
            c.spin=UnityEngine.Random.value<.5f?38f:-38f;
            c.Build();
            // Poses and tints the quads before the first render; with dt at zero no mote spawns.
            c.Animate(0f);
            return c;
        }

        void Build()
        {
            EnsureTex();
            // A quad's half-width equals its local scale, so scaling the ring by s makes it reach
            // s.
            glow =MagicFx.Quad(transform,"Brilho",matGlow,out mGlow);
            outer=MagicFx.Quad(transform,"Aro",    matOuter,out mOuter);
            inner=MagicFx.Quad(transform,"Hexagrama",matInner,out mInner);
            core =MagicFx.Quad(transform,"Selo",   matCore, out mCore);
        }

        /// <summary>Encolhe e some (outro do cast). Pode ser chamado por quem segura o círculo.</summary>
        public void Close(){ if(closing<0f) closing=0f; }
        /// <summary>Tinta o círculo (ex.: azul→vermelho quando a magia mira um minion inimigo).</summary>
        public void SetTint(Color mainCol, Color accentCol) { main = mainCol; accent = accentCol; }
        /// <summary>Marca o círculo como "ainda em uso": enquanto o chamador o tocar a cada
        /// frame ele fica aberto; quando troca de magia ele deixa de tocar e o círculo
        /// encolhe sozinho após um descanso curto.</summary>
        public void Touch()=>touchedAt=Time.unscaledTime;
        /// <summary>Estende a vida a partir de agora.</summary>
        public void Extend(float seconds) { life = t + Mathf.Max(0.05f, seconds); }

        /// <summary>
        /// Example: with life 2 and t 1.85, fade is .5, so the alpha halves and the scale grows 7%.
        /// </summary>
        void Animate(float dt)
        {
            t+=dt;
            float appear=MagicFx.EaseOut(t/.24f);
            float fade=1f;
            if(life>0f) fade=Mathf.Clamp01((life-t)/.30f);
            // Closing fades over .28 s; the lower of this and the life fade wins.
            if(closing>=0f) { closing+=dt; fade=Mathf.Min(fade,Mathf.Clamp01(1f-closing/.28f)); }
            float a=appear*fade*alpha;
            // Grows from 60% to 100% of radius while appearing, then swells up to 14% more while
            // fading.
            float s=radius*(.6f+.4f*appear)*(1f+(1f-fade)*.14f);
            outer.localScale=inner.localScale=Vector3.one*s;
            core.localScale =Vector3.one*(s*.36f);
            glow.localScale =Vector3.one*(s*1.3f);
            // Starts 140° behind and unwinds into the steady spin as appear reaches 1. The
            // hexagram counter-rotates 1.7 times as fast.
            float rot=t*spin-140f*(1f-appear);
            outer.localRotation=Quaternion.Euler(0,0,rot);
            inner.localRotation=Quaternion.Euler(0,0,-rot*1.7f+30f);
            core.localRotation =Quaternion.Euler(0,0,rot*2.6f);
            float pulse=.9f+.1f*Mathf.Sin(t*7f);
            MagicFx.SetCol(mOuter,main,             .78f*a);
            MagicFx.SetCol(mInner,Color.Lerp(main,accent,.5f),.62f*a*pulse);
            MagicFx.SetCol(mCore, accent,            .8f*a);
            MagicFx.SetCol(mGlow, main,             .15f*a);

            // Chance per frame is dt·10·radius, with radius clamped to .6–3. At radius 1 and 60
            // fps that is about .17, roughly ten motes a second.
            if(dt>0f && a>.5f && UnityEngine.Random.value<dt*10f*Mathf.Clamp(radius,.6f,3f))
            {
                float u=UnityEngine.Random.value*Mathf.PI*2f;
                // Placed at .965 of the scale, on the ring texture's bright outer line.
                var p=transform.TransformPoint(new Vector3(Mathf.Cos(u),Mathf.Sin(u),0f)*(s*.965f));
                using var lk=NetSync.Local();
                Fx.Mote(p, transform.forward*.7f+UnityEngine.Random.insideUnitSphere*.3f, Color.white, main, .05f,.45f,0f);
            }
        }

        void Update()
        {
            Animate(Time.deltaTime);
            // Once Touch has been used, .2 s of real time without another Touch starts closing.
            if(touchedAt>0f && closing<0f && Time.unscaledTime-touchedAt>.2f) Close();
            if (life > 0f && t >= life || closing >= .28f) Destroy(gameObject);
        }
        void OnDestroy()
        {
            // Only the meshes are destroyed; the static textures and materials stay for later
            // circles.
            if(mOuter!=null) Destroy(mOuter);  if(mInner!=null) Destroy(mInner);
            if(mCore!=null) Destroy(mCore);    if(mGlow!=null) Destroy(mGlow);
        }
    }
}
