/*
 * Draws the first-person HUD in immediate-mode GUI: hit and kill markers, damage-direction arcs,
 * screen-edge effects, the scope overlay, nameplates, vitals and ammo panels, the weapon bar,
 * pickup-pad labels and the top score strip. Everything is laid out in Gui's layout units (Gui.W
 * by Gui.H). World positions are projected with cam, divided by Gui.Scale and flipped vertically.
 * Rotated pieces go through RotRect, which changes GUI.matrix only for one rectangle and then
 * restores it. Fading comes from timers and lists kept elsewhere in the class; of these, dmgDirs
 * is pruned here, speedLineK is eased here, and the scope texture is built once and cached in a
 * static field.
 */
using System;
using UnityEngine;
namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Draws four diagonal strokes around the screen centre while hitMarkT is positive, then
        /// the kill icon while killIconT is positive; headshots and kills get longer, thicker red
        /// strokes.
        /// </summary>
        private void DrawHitMarker()
        {
            float cx = Gui.W * .5f, cy = Gui.H * .5f;
            if (hitMarkT > 0)
            {
                // Kills and headshots share the red colour; ordinary hits are white.
                Color c = hitMarkKill || hitMarkHead ? new Color(1, .22f, .2f) : Color.white;
                // u rises as hitMarkT falls, and alpha stays fully opaque until hitMarkT drops
                // below about 0.556.
                float u = 1 - hitMarkT; c.a = Mathf.Clamp01(hitMarkT * 1.8f);
                // pop is nonzero only while u < 1/7, giving a brief enlarge-and-spread burst. For
                // a kill at u=0: L=16*1.7=27.2 and off=11. At u=0.1: pop=0.3, L=19.36 and
                // off=5+1.8+0.6=7.4, and kill strokes keep drifting outward by 6*u.
                float pop = Mathf.Max(0, 1 - u * 7), L = (hitMarkKill ? 16 : hitMarkHead ? 12 : 10) * (1 + pop * .7f), off = 5 + pop * 6f + (hitMarkKill ? u * 6 : 0);
                float th = hitMarkKill ? 3.4f : hitMarkHead ? 3f : 2.4f;
                Color sh = new Color(0, 0, 0, c.a * .5f);
                for (int s = 0; s < 4; s++) // quatro riscas diagonais em volta da mira + sombra
                {
                    // The angles are 45, 135, 225 and 315 degrees, so the strokes form an X around
                    // the crosshair.
                    float ang = 45 + s * 90f; Vector2 d = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
                    // The stroke centre sits L/2+off from the crosshair, which keeps its inner end
                    // a gap of off away from the centre.
                    Vector2 q = new Vector2(cx, cy) + d * (L * .5f + off);
                    // The shadow is one unit larger on every side and is drawn first, so the
                    // coloured stroke lands on top of it.
                    RotRect(new Rect(q.x - L * .5f - 1, q.y - th * .5f - 1, L + 2, th + 2), ang, q, sh);
                    RotRect(new Rect(q.x - L * .5f, q.y - th * .5f, L, th), ang, q, c);
                }
                if (hitMarkKill)
                {
                    // rajada de tracinhos vermelhos ao redor = abate
                    float tt = 18 + u * 30;
                    // The burst radius grows from 18 to 48 units as u goes from 0 to 1.
                    Color kl = new Color(1, .3f, .25f, c.a * .6f);
                    // There are 16 dashes, 22.5 degrees apart; the +90 rotation turns each one
                    // tangent to the ring instead of pointing outward.
                    for (int i = 0; i < 16; i++)
                    { float ang = i * 22.5f; Vector2 q = new Vector2(cx + Mathf.Cos(ang * Mathf.Deg2Rad) * tt, cy + Mathf.Sin(ang * Mathf.Deg2Rad) * tt);
                      RotRect(new Rect(q.x - 3, q.y - 1, 6, 2), ang + 90, q, kl); }
                }
            }
            // The kill icon is anchored 52 units below the crosshair.
            if (killIconT > 0) DrawKillIcon(cx, cy + 52);
        }

        // Pixel-art do abate: um crânio de pixels com flash de escala, cor por tipo —
        // vermelho vivo = headshot, branco = corpo — mais o texto dos pontos logo abaixo.
        private void DrawKillIcon(float cx, float y)
        {
            // u measures how far killIconT has fallen below 1.6, and it drives the scale flash.
            float u = 1.6f - killIconT;
            // Alpha stays full until killIconT drops below 0.4, then fades linearly to zero.
            float a = Mathf.Clamp01(killIconT * 2.5f);
            // The scale starts at 1.5 and settles to 1 once u reaches 1/6.
            float pop = 1f + 0.5f * Mathf.Max(0f, 1f - u * 6f);
            float p = 3f * pop;                              // tamanho do "pixel" do ícone
            Color c = killIconHead ? new Color(1f, .3f, .25f, a) : new Color(1f, 1f, 1f, a);
            Color key = new Color(.05f, .03f, .05f, a);      // negativo (olhos/nariz/dentes)
            // The icon is 7p wide; subtracting 3.5p centres it on cx.
            float ox = cx - p * 3.5f;                        // icone 7x7 centrado em cx
            float ty = y;
            Gui.Rect(new Rect(ox + p * 1, ty, p * 5, p), c);                       // crista
            Gui.Rect(new Rect(ox, ty + p, p * 7, p * 3), c);                       // faixa larga
            Gui.Rect(new Rect(ox + p * 1, ty + p * 4, p * 5, p), c);               // base
            Gui.Rect(new Rect(ox + p * 1.5f, ty + p * 5, p * 4, p), c);            // ponta
            // The eyes, nose and teeth are drawn afterwards in a near-black key colour over the
            // filled shape, cutting holes out of it.
            Gui.Rect(new Rect(ox + p * 1, ty + p * 2, p * 1.6f, p * 1.4f), key);   // olho L
            Gui.Rect(new Rect(ox + p * 4.4f, ty + p * 2, p * 1.6f, p * 1.4f), key);// olho R
            Gui.Rect(new Rect(ox + p * 3.2f, ty + p * 3.4f, p * .6f, p * .8f), key);  // nariz
            // The teeth sit at 2.0p, 3.2p and 4.4p on the same row as the chin, notching it.
            for (int t = 0; t < 3; t++)                      // dentes inferiores
                Gui.Rect(new Rect(ox + p * (2.0f + t * 1.2f), ty + p * 5, p * 0.3f, p), key);
            // The points text sits 4 units below the icon's six-pixel height, in a 200-wide box
            // centred on cx.
            Gui.Text(new Rect(cx - 100, ty + p * 6 + 4, 200, 20), killIconHead ? "+125  NA CABEÇA" : "+100",
                15, new Color(c.r, c.g, c.b, a), TextAnchor.UpperCenter, 1);
        }

        // Retângulo girado em torno de um ponto da tela (usado pela mira e pelo marcador de dano)
        private static void RotRect(Rect r, float deg, Vector2 pivot, Color c)
        {
            // The current matrix is saved so that it can be restored after this one rotated
            // rectangle.
            Matrix4x4 m = GUI.matrix;
            // The rotation is composed after m, so the pivot is converted from layout units into
            // the space m maps to by multiplying by Gui.Scale.
            Vector3 piv = new Vector3(pivot.x * Gui.Scale, pivot.y * Gui.Scale, 0);
            // The combined matrix applies m first, then moves the pivot to the origin, rotates
            // about z by deg, and moves it back.
            GUI.matrix = Matrix4x4.TRS(piv, Quaternion.Euler(0, 0, deg), Vector3.one) *
                         Matrix4x4.TRS(-piv, Quaternion.identity, Vector3.one) * m;
            Gui.Rect(r, c);
            // Restoring the matrix keeps later GUI calls unrotated.
            GUI.matrix = m;
        }

        // Dano: arco vermelho de 5 riscas voltado pra direção de onde veio o tiro, some em 1,6 s
        private void DrawDamageDirs()
        {
            float cx = Gui.W * .5f, cy = Gui.H * .5f;
            // The camera's horizontal forward comes from yaw alone, so looking up or down does not
            // change the arc direction.
            Vector3 fwd = Combat.Flat(Quaternion.Euler(0, me.yaw, 0) * Vector3.forward);
            // Iterating backwards lets RemoveAt drop expired entries without skipping the next
            // one.
            for (int i = dmgDirs.Count - 1; i >= 0; i--)
            {
                float age = Time.unscaledTime - dmgDirs[i].t;
                // Entries older than 1.6 seconds are removed here, so this draw call is also what
                // expires them.
                if (age > 1.6f) { dmgDirs.RemoveAt(i); continue; }
                Vector3 to = Combat.Flat(dmgDirs[i].from - me.pos);
                // If the source is horizontally almost on the player (within 0.1 units), the angle
                // is undefined and the entry is skipped for that frame.
                if (to.sqrMagnitude < .01f) continue;
                // The signed yaw from forward to the source is measured about world up, so sources
                // to the right give positive angles.
                float ang = Vector3.SignedAngle(fwd, to, Vector3.up);
                float k = 1 - age / 1.6f;
                Color c = new Color(1f, .22f, .18f, .85f * k);
                for (int j = -2; j <= 2; j++)
                {
                    float a = ang + j * 5f;
                    // a=0 maps to (0,-1), which is straight up on screen because GUI y grows
                    // downward; a=90 maps to (1,0), to the right. A shot from ahead therefore
                    // draws the arc above the crosshair.
                    Vector2 d = new Vector2(Mathf.Sin(a * Mathf.Deg2Rad), -Mathf.Cos(a * Mathf.Deg2Rad));
                    Vector2 q = new Vector2(cx, cy) + d * 150f;
                    // Height is 6-|j|, so the middle dash is 6 units tall and the outer ones are
                    // 4, tapering the arc. Alpha fades linearly: at age 0.8 it is 0.425.
                    RotRect(new Rect(q.x - 7, q.y - 3, 14, 6 - Mathf.Abs(j)), a, q, c);
                }
            }
        }

        // Efeitos de tela: vinheta vermelha (dano / vida baixa pulsando), gelo, fogo e speedlines
        private void DrawScreenFx()
        {
            float sw = Gui.W, sh = Gui.H;
            // The low-health pulse appears only below 35 hp. It oscillates between 0.10 and 0.40,
            // scaled by how far hp is under 35. At 17.5 hp the factor is 0.5, giving 0.05 to 0.20.
            float low = me.alive && me.hp < 35f ? (.25f + .15f * Mathf.Sin(Time.unscaledTime * 6f)) * (1f - me.hp / 35f) : 0f;
            // The hurt flash and the low-health pulse are combined with Max, not added, so the red
            // vignette never doubles up.
            float red = Mathf.Max(hurtT * .45f, low);
            if (red > .01f) Vignette(new Color(.9f, .05f, .05f, red), 150f);
            if (frostT > .01f)
            {
                // Frost gets both an edge vignette and a faint full-screen tint, and both scale
                // with frostT.
                Vignette(new Color(.6f, .9f, 1f, frostT * .5f), 210f);
                Gui.Rect(new Rect(0, 0, sw, sh), new Color(.55f, .85f, 1f, frostT * .08f));
            }
            if (me.alive && me.burnT > 0) Vignette(new Color(1f, .45f, .1f, .3f * me.burnT), 120f);
            if (me.alive) DrawSpeedLines();
        }

        // Riscas radiais nas bordas quando desliza, rola ou corre rápido
        private void DrawSpeedLines()
        {
            float v = Combat.Flat(me.vel).magnitude;
            // Sliding gives full strength and rolling (rollT >= 0) gives 0.8. Otherwise strength
            // ramps from 0 at a horizontal speed of 9 to 0.7 at 13; at 11 it is 0.35.
            float want = me.sliding ? 1f : me.rollT >= 0 ? .8f : Mathf.Clamp01((v - 9f) / 4f) * .7f;
            // OnGUI runs for several event types per frame, so easing only on Repaint advances
            // speedLineK once per frame. It rises at 8 per second and falls at 3.
            if (Event.current.type == EventType.Repaint)
                speedLineK = Mathf.MoveTowards(speedLineK, want, Time.unscaledDeltaTime * (want > speedLineK ? 8f : 3f));
            if (speedLineK < .02f) return;
            float cx = Gui.W * .5f, cy = Gui.H * .5f, t = Time.unscaledTime;
            float R = Mathf.Max(Gui.W, Gui.H) * .62f;
            for (int i = 0; i < 28; i++)
            {
                // h1 and h2 are fixed pseudo-random values in [0,1) derived from i alone, so each
                // line keeps the same jitter and speed every frame.
                float h1 = Mathf.Repeat(Mathf.Sin(i * 12.9898f) * 43758.547f, 1f);
                float h2 = Mathf.Repeat(Mathf.Sin(i * 78.233f) * 12543.12f, 1f);
                // The 28 lines are evenly spaced, and each is offset by up to 3% of a turn (10.8
                // degrees).
                float ang = (i / 28f + h1 * .03f) * 360f;
                // Each line cycles its phase at 1.6 to 3.0 times per second, offset by h1 so the
                // lines do not move in step.
                float ph = Mathf.Repeat(t * (1.6f + h2 * 1.4f) + h1, 1f);
                float len = (60f + h2 * 90f) * speedLineK;
                // As the phase goes from 0 to 1, the radius shrinks from R to 0.72R, so the lines
                // slide inward from beyond the screen edge.
                float rad = R * (.72f + .28f * (1f - ph));
                Vector2 d = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
                Vector2 q = new Vector2(cx, cy) + d * rad;
                // sin(ph*pi) is zero at both ends of the cycle, so a line fades in and out instead
                // of popping when its phase wraps.
                Color c = new Color(1, 1, 1, .22f * speedLineK * Mathf.Sin(ph * Mathf.PI));
                RotRect(new Rect(q.x - len * .5f, q.y - 1, len, 2), ang, q, c);
            }
        }

        // Vinheta em 8 camadas: faixas finas em cima/embaixo e mais largas nas laterais
        private static void Vignette(Color c, float depth)
        {
            float sw = Gui.W, sh = Gui.H;
            for (int i = 0; i < 8; i++)
            {
                // k falls from 1 to 0.125 across the 8 layers, and alpha scales with k squared.
                float k = 1f - i / 8f;
                Color b = new Color(c.r, c.g, c.b, c.a * k * k * .35f);
                // Layer depth grows from depth/8 to depth. The layers overlap, so alpha
                // accumulates toward the screen edges; with depth 150, the side bands range from
                // 18.75 to 150 units wide.
                float d = depth * (i + 1) / 8f;
                // The top and bottom bands are only a quarter of d thick (d/8*2), while the side
                // bands are the full d at half alpha.
                Gui.Rect(new Rect(0, 0, sw, d / 8f * 2f), b);
                Gui.Rect(new Rect(0, sh - d / 8f * 2f, sw, d / 8f * 2f), b);
                Gui.Rect(new Rect(0, 0, d, sh), new Color(b.r, b.g, b.b, b.a * .5f));
                Gui.Rect(new Rect(sw - d, 0, d, sh), new Color(b.r, b.g, b.b, b.a * .5f));
            }
        }

        // Lente da luneta gerada uma vez: 256x256, aro dourado fino e preto fora do círculo
        private static Texture2D ScopeTex()
        {
            // The texture is built on first use and reused from the static field afterwards.
            if (scopeTex != null) return scopeTex;
            var tex = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            // HideAndDontSave keeps the generated texture out of the hierarchy and out of saved
            // assets, and prevents it from being unloaded with a scene.
            tex.hideFlags = HideFlags.HideAndDontSave;
            scopeTex = tex;
            var px = new Color32[256 * 256];
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++)
                {
                    // Pixel-centre coordinates are normalised to -0.5..0.5, so r=0.5 is the
                    // midpoint of an edge.
                    float dx = (x + .5f) / 256f - .5f, dy = (y + .5f) / 256f - .5f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    // outside is 0 inside r=0.455 and 1 from r=0.49, with a smooth step between
                    // them.
                    float outside = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.455f, .49f, r));
                    // The rim is a narrow Gaussian peaking at r=0.445, just inside the dark
                    // falloff.
                    float rim = Mathf.Exp(-Mathf.Pow((r - .445f) / .006f, 2f));
                    // Inside the lens the colour is transparent gold, visible only where the rim
                    // term is high; outside, it blends to opaque near-black.
                    Color c = Color.Lerp(new Color(.85f, .7f, .3f, rim * .9f), new Color(.02f, .02f, .03f, 1f), outside);
                    px[y * 256 + x] = c;
                }
            scopeTex.SetPixels32(px);
            scopeTex.Apply();
            return scopeTex;
        }

        /// <summary>
        /// Draws the scope overlay: the lens texture in a centred square, solid side bars, reticle
        /// arms, stadia marks, a centre diamond and a distance readout.
        /// </summary>
        private void DrawScope()
        {
            // The lens is an H-by-H square, and ox is the width of each side margin.
            float W = Gui.W, H = Gui.H, D = H, ox = (W - D) * .5f;          // quadrado central = a lente
            // tremor estável (2 senos, menor agachado)
            Vector2 sh = new Vector2(Mathf.Sin(Time.time * .9f), Mathf.Sin(Time.time * 1.3f)) * 3f * (me.crouch ? .4f : 1f);
            GUI.DrawTexture(new Rect(ox + sh.x, sh.y, D, D), ScopeTex());
            // pretos laterais sólidos, fora da lente
            Gui.Rect(new Rect(0, 0, ox + sh.x + 1, H), new Color(.02f, .02f, .03f));
            // Both side bars overlap the lens by one unit, so no gap shows at the seam while the
            // lens sways.
            Gui.Rect(new Rect(ox + D + sh.x - 1, 0, W - ox - D - sh.x + 1, H), new Color(.02f, .02f, .03f));
            float cx = W * .5f + sh.x, cy = H * .5f + sh.y;
            Color set = new Color(1f, .85f, .4f, .85f);
            // braços da mira; o de cima mais apagado
            Gui.Rect(new Rect(cx - D * .42f, cy - .75f, D * .36f, 1.5f), set);
            Gui.Rect(new Rect(cx + D * .06f, cy - .75f, D * .36f, 1.5f), set);
            Gui.Rect(new Rect(cx - .75f, cy + D * .06f, 1.5f, D * .36f), set);
            Gui.Rect(new Rect(cx - .75f, cy - D * .42f, 1.5f, D * .36f), new Color(set.r, set.g, set.b, .4f));
            // estadiamento de distância: 4 riscas abaixo do centro
            for (int r = 1; r <= 4; r++) Gui.Rect(new Rect(cx - 6, cy + D * .054f * r, 12, 1.5f), new Color(set.r, set.g, set.b, .6f));
            // losango central + ponto (vermelho com inimigo na mira)
            RotRect(new Rect(cx - 5, cy - 5, 10, 10), 45, new Vector2(cx, cy), new Color(1, .95f, .7f, crossEnemy ? 1 : .7f));
            // The centre dot turns red only when crossEnemy is set.
            RotRect(new Rect(cx - 2.5f, cy - 2.5f, 5, 5), 45, new Vector2(cx, cy), crossEnemy ? HudRed : new Color(.1f, .08f, .05f, 1f));
            // leitura da distância até o alvo sob a mira
            if (crossTarget != null && crossEnemy)
            {
                // This is the straight-line distance from the player to the target, rounded to
                // whole metres.
                float d = Vector3.Distance(me.pos, crossTarget.pos);
                Gui.Text(new Rect(cx + 18, cy + 14, 200, 24), Mathf.RoundToInt(d) + " m", 16, set, TextAnchor.UpperLeft, 1);
            }
        }

        // Nomes acima dos soldados: aliados na própria cor com barrinha de vida; o alvo sob a mira em vermelho
        // com losango. Longe (> 70 m) some, e atrás de parede só aparece perto.
        private void DrawNameplates()
        {
            if (cam == null) return;
            foreach (var s in soldiers)
            {
                // The local player, dead soldiers and soldiers without a GameObject are skipped.
                if (s == me || !s.alive || s.go == null) continue;
                // en is true when Enemy returns false; only those soldiers get the coloured name
                // and health bar.
                bool en = !Enemy(me, s);
                // A soldier for whom Enemy is true is labelled only while it is the crosshair
                // target.
                if (!en && s != crossTarget) continue;
                Vector3 head = s.pos + Vector3.up * 2.15f;
                // sp.z is depth in front of the camera. Points at 0.2 or less are behind the
                // camera or too close to place.
                Vector3 sp = cam.WorldToScreenPoint(head); if (sp.z <= .2f) continue;
                // dist is camera-space depth, not straight-line distance.
                float dist = sp.z;
                if (en && dist > 70f) continue;
                // Beyond 25, en soldiers also need a clear line from the camera to their head; the
                // crosshair target bypasses both distance checks.
                if (en && !LineClear(cam.transform.position, head) && dist > 25f) continue;
                // Screen pixels are converted to layout units, and y is flipped because
                // WorldToScreenPoint measures from the bottom-left.
                float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
                int sz = dist < 15f ? 16 : 14;
                Color nameCol = en ? s.color : HudRed;
                Gui.Text(new Rect(x - 120, y - 22, 240, 22), s.name, sz, nameCol, TextAnchor.MiddleCenter, 1);
                if (en)
                {
                    Rect bar = new Rect(x - 22, y + 1, 44, 4);
                    Gui.Rect(bar, new Color(0, 0, 0, .5f));
                    // The bar fill is hp/100 clamped to 0..1, so it assumes a 100-hp scale.
                    Gui.Rect(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(s.hp / 100f), bar.height), nameCol);
                }
                else
                {
                    RotRect(new Rect(x - 4, y + 2, 8, 8), 45, new Vector2(x, y + 6), HudRed);       // losango vermelho do alvo
                }
            }
        }

        // ---- HUD (indicadores nos cantos) ----
        private void DrawVitals()
        {
            // The panel sits 28 units in from the left and 118 up from the bottom.
            Rect box = new Rect(28, Gui.H - 118, 330, 92);
            Gui.RoundRect(box, new Color(.04f, .05f, .09f, .62f), 14);
            Gui.RoundFrame(box, new Color(1, 1, 1, .12f), 1.2f, 14);
            float f = Mathf.Clamp01(me.hp / 100f);
            // The health colour blends from red at 0 hp to green at 100.
            Color hc = Color.Lerp(new Color(1f, .3f, .3f), new Color(.45f, 1f, .55f), f);
            // Rounding up means a fraction of a hit point still displays as 1, not 0.
            Gui.Text(new Rect(box.x + 16, box.y + 8, 120, 40), Mathf.CeilToInt(me.hp).ToString(), 36, hc, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(box.x + 86, box.y + 20, 100, 20), "VIDA", 13, HudDim, TextAnchor.UpperLeft, 1);
            Gui.Bar(new Rect(box.x + 16, box.y + 54, box.width - 32, 10), f, hc, new Color(0, 0, 0, .5f));
            // barra de armadura, sob a de vida
            float af = Mathf.Clamp01(me.armor / 100f);
            Gui.Bar(new Rect(box.x + 16, box.y + 70, box.width - 32, 7), af, new Color(.45f, .8f, 1f), new Color(0, 0, 0, .4f));
            if (me.armor > 0) Gui.Text(new Rect(box.x + 180, box.y + 20, 134, 20), "ÉGIDE " + Mathf.CeilToInt(me.armor), 14, new Color(.6f, .88f, 1f), TextAnchor.UpperRight, 1);
            if (me.slowT > 0) Gui.Text(new Rect(box.x + 150, box.y - 26, 200, 22), "CONGELADO", 15, new Color(.6f, .9f, 1f), TextAnchor.UpperLeft, 1);
            if (me.burnT > 0) Gui.Text(new Rect(box.x, box.y - 26, 140, 22), "EM CHAMAS", 15, new Color(1f, .6f, .3f), TextAnchor.UpperLeft, 1);
            if (me.spawnProtect > 0) Gui.Text(new Rect(box.x, box.y - 26, 200, 22), "PROTEÇÃO ARCANA", 15, Gui.Electric, TextAnchor.UpperLeft, 1);
        }
        private void DrawAmmo()
        {
            // Builds the weapon panel in the bottom-right, the centre-screen reload and empty
            // prompts, and the grenade slots above the panel.
            var w = W(me.weapon);
            Rect box = new Rect(Gui.W - 368, Gui.H - 118, 340, 92);
            Gui.RoundRect(box, new Color(.04f, .05f, .09f, .62f), 14);
            Gui.RoundFrame(box, new Color(w.glow.r, w.glow.g, w.glow.b, .35f), 1.2f, 14);
            Gui.Text(new Rect(box.x + 16, box.y + 8, 220, 22), w.name.ToUpperInvariant(), 15, w.glow, TextAnchor.UpperLeft, 1);
            if (w.kind != WKind.Melee)
            {
                int mag = me.mag[w.id], res = me.reserve[w.id];
                // Integer division sets the low-ammo threshold; for a 30-round magazine it is 7,
                // at which point the count turns orange.
                Color mc = mag == 0 ? HudRed : mag <= w.mag / 4 ? new Color(1f, .75f, .35f) : HudWhite;
                Gui.Text(new Rect(box.x + 16, box.y + 30, 120, 50), mag.ToString(), 40, mc, TextAnchor.UpperLeft, 2);
                // The reserve text is placed after the measured width of the magazine number, so
                // it never overlaps multi-digit counts.
                Gui.Text(new Rect(box.x + 16 + Gui.TextWidth(mag.ToString(), 40) + 8, box.y + 50, 100, 24), "/ " + res, 18, HudDim, TextAnchor.UpperLeft, 1);
                int show = Mathf.Min(w.mag, 40);
                // Pip width is at most 6 and shrinks to keep the row within about 150 units: 30
                // pips get 5 each, 40 get 3.75. The row is right-aligned inside the panel.
                float pw = Mathf.Min(6, 150f / Mathf.Max(1, show)), gx = box.x + box.width - 16 - show * (pw + 1.5f);
                for (int i = 0; i < show; i++)
                    Gui.Rect(new Rect(gx + i * (pw + 1.5f), box.y + 66, pw, 12),
                        i < Mathf.RoundToInt((float)(mag * show) / w.mag) ? new Color(w.glow.r, w.glow.g, w.glow.b, .9f) : new Color(1, 1, 1, .12f));
                if (me.reloadT >= 0)
                {
                    // Shell-by-shell reloads show magazine fill as progress. Otherwise progress is
                    // reloadT over reloadLen, with the length floored at 0.05 to avoid division by
                    // zero.
                    float f = w.shellLoad ? (float)me.mag[w.id] / w.mag : me.reloadT / Mathf.Max(.05f, me.reloadLen);
                    Gui.Text(new Rect(Gui.W * .5f - 120, Gui.H * .5f + 46, 240, 22), "RECARREGANDO", 15, HudWhite, TextAnchor.MiddleCenter, 1);
                    Gui.Bar(new Rect(Gui.W * .5f - 60, Gui.H * .5f + 70, 120, 4), f, w.glow, new Color(0, 0, 0, .5f));
                }
                else if (mag <= w.mag / 4 && res > 0)
                    Gui.Text(new Rect(Gui.W * .5f - 160, Gui.H * .5f + 46, 320, 22), InputUtil.PadActive ? "QUADRADO  RECARREGAR" : "R  RECARREGAR", 15, new Color(1, .8f, .4f, .9f), TextAnchor.MiddleCenter, 1);
                else if (mag == 0 && res == 0)
                    Gui.Text(new Rect(Gui.W * .5f - 160, Gui.H * .5f + 46, 320, 22), "SEM MUNIÇÃO  •  TROQUE DE ARMA", 15, HudRed, TextAnchor.MiddleCenter, 1);
            }
            else
                Gui.Text(new Rect(box.x + 16, box.y + 34, 300, 40), "CORPO A CORPO", 24, HudWhite, TextAnchor.UpperLeft, 2);
            // grenades
            for (int i = 0; i < 3; i++)
            {
                // The three slots are right-aligned 40 units apart, with slot 2 rightmost,
                // floating 44 units above the panel.
                var gr = new Rect(box.x + box.width - 34 - (2 - i) * 40, box.y - 44, 32, 32);
                bool sel = me.grenSel == i;
                Gui.Slot(gr, sel, GrenadeColors[i]);
                // Empty grenade types are dimmed to 25% alpha, and their count is not drawn.
                Color gc = GrenadeColors[i]; if (me.gren[i] == 0) gc.a = .25f;
                RotRect(new Rect(gr.x + 9, gr.y + 9, 14, 14), 45, gr.center, gc);
                if (me.gren[i] > 0) Gui.Text(new Rect(gr.x, gr.y + 16, 30, 18), me.gren[i].ToString(), 13, Color.white, TextAnchor.LowerRight, 1);
            }
            Gui.Text(new Rect(box.x + box.width - 280, box.y - 40, 150, 22), InputUtil.PadActive ? "R1 GRANADA" : "G GRANADA  •  T TROCA", 12, HudDim, TextAnchor.UpperRight, 1);
        }
        private void DrawWeaponBar()
        {
            // Counts the owned slots first; the bar is hidden when the player has one weapon or
            // none.
            int n = 0; foreach (var s in SlotOrder) if (Has(me, s)) n++;
            if (n <= 1) return;
            // The row is centred: n slots of 96 plus 6-unit gaps, minus the trailing gap. For n=3
            // that is 300 units wide, starting at cx-150.
            float w = 96, g4 = 6, x0 = Gui.W * .5f - (n * (w + g4) - g4) * .5f, y = Gui.H - 58;
            foreach (var s in SlotOrder) if (Has(me, s))
                {
                    var def = W(s); bool cur = me.weapon == s;
                    // The current weapon's tile is raised 6 units.
                    Rect r = new Rect(x0, y - (cur ? 6 : 0), w, 40);
                    Gui.RoundRect(r, cur ? new Color(def.glow.r * .35f, def.glow.g * .35f, def.glow.b * .35f, .85f) : new Color(.04f, .05f, .09f, .55f), 8);
                    if (cur) Gui.RoundFrame(r, def.glow, 2f, 8);
                    Gui.Text(new Rect(r.x + 6, r.y + 2, 20, 18), def.slot.ToString(), 12, cur ? def.glow : HudDim, TextAnchor.UpperLeft, 1);
                    Gui.Text(new Rect(r.x + 4, r.y + 4, w - 8, 18), def.shortName, 12, cur ? HudWhite : HudDim, TextAnchor.UpperRight, 1);
                    if (def.mag > 0)
                    {
                        // The fill is current magazine plus reserve over the weapon definition's
                        // magazine plus reserve; it is drawn only for weapons with a magazine.
                        float f = (float)(me.mag[s] + me.reserve[s]) / Mathf.Max(1, def.mag + def.reserve);
                        Gui.Bar(new Rect(r.x + 8, r.y + 27, w - 16, 5), f, me.mag[s] + me.reserve[s] == 0 ? HudRed : def.glow, new Color(0, 0, 0, .45f));
                    }
                    x0 += w + g4;
                }
        }
        // Nome da arma (ou o tempo pra voltar) acima dos pads de arma da arena
        private void DrawPadLabels()
        {
            // No labels are drawn without a camera or when game is 2.
            if (cam == null || game == 2) return;
            foreach (var pk in pickups)
            {
                // Only pickups of kind 4 get labels.
                if (pk.kind != 4) continue;
                Vector3 at = pk.p + Vector3.up * 2.3f; float dist = Vector3.Distance(me.pos, pk.p);
                if (dist > 28f) continue;
                Vector3 sp = cam.WorldToScreenPoint(at); if (sp.z <= .2f) continue;
                // Beyond 8 units a label also needs a clear line from the camera; within 8 units
                // it shows through walls.
                if (dist > 8f && !LineClear(cam.transform.position, at)) continue;       // de longe, só se estiver vendo
                float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
                var def = W(pk.weapon);
                // Labels are fully opaque up to 20 units, then fade to 0 at 28; at 24 units alpha
                // is 0.5.
                float fade = Mathf.Clamp01((28f - dist) / 8f);
                // An available pad shows the weapon name; otherwise it shows the respawn countdown
                // rounded up, never below 0.
                string txt = pk.up ? def.name : "volta em " + Mathf.CeilToInt(Mathf.Max(0f, pk.back)) + " s";
                Color tc = pk.up ? new Color(def.glow.r, def.glow.g, def.glow.b, fade) : new Color(1, 1, 1, fade * .6f);
                Gui.Text(new Rect(x - 120, y - 12, 240, 22), txt, dist < 12 ? 15 : 13, tc, TextAnchor.MiddleCenter, 1);
            }
        }

        // Indicadores do topo: relógio do round, placar dos 2 times (até o ponto-alvo do modo), faixa de objetivo
        private void DrawTop()
        {
            float cx = Gui.W * .5f;
            // Remaining time is timeLimit minus elapsed match time, with a negative matchT treated
            // as 0 and the result clamped at 0.
            float left = Mathf.Max(0, timeLimit - Mathf.Max(0, matchT));
            Rect clk = new Rect(cx - 60, 18, 120, 40);
            Gui.RoundRect(clk, new Color(.04f, .05f, .09f, .7f), 10);
            // The clock turns red in the last 30 seconds.
            Gui.Text(clk, Clock(left), 26, left < 30 ? HudRed : HudWhite, TextAnchor.MiddleCenter, 1);
            if (Teams)
            {
                for (int i = 0; i < 2; i++)
                {
                    // Team 0's box sits left of the 120-wide clock and team 1's sits right of it,
                    // leaving 10 units of space on each side.
                    Rect r = new Rect(i == 0 ? cx - 200 : cx + 70, 18, 130, 40);
                    Gui.RoundRect(r, new Color(TeamColors[i].r * .3f, TeamColors[i].g * .3f, TeamColors[i].b * .3f, .75f), 10);
                    if (me.team == i) Gui.RoundFrame(r, TeamColors[i], 2f, 10);
                    Gui.Text(r, teamScore[i].ToString(), 28, TeamColors[i], TextAnchor.MiddleCenter, 2);
                    // The thin bar shows progress toward ScoreLimit; Max(1) avoids division by
                    // zero when the limit is 0.
                    float f = Mathf.Clamp01((float)teamScore[i] / Mathf.Max(1, ScoreLimit));
                    Gui.Rect(new Rect(r.x + 8, r.yMax - 5, (r.width - 16) * f, 3), TeamColors[i]);
                }
                Gui.Text(new Rect(cx - 200, 60, 400, 20),
                    game == 3 ? "Domínio do Cristal  •  " + ScoreLimit + " pontos" : "Mata-mata  •  " + ScoreLimit + " abates",
                    13, HudDim, TextAnchor.MiddleCenter, 1);
                // When game is 3, the control bar is drawn and the method returns.
                if (game == 3) { DrawDomBar(cx); return; }    // domínio tem a sua barra de controle
            }
            else
            {
                // todos contra todos: você vs o líder
                if (game == 1)
                {
                    // When game is 1 (no teams), the player's kills are shown against the
                    // leader's; if the player leads, "LIDERANDO" is shown in the accent colour
                    // instead.
                    var leader = BySeat(LeaderSeat());
                    Gui.Text(new Rect(cx - 330, 22, 250, 32), "VOCÊ " + me.kills, 22, me.color, TextAnchor.MiddleRight, 2);
                    if (leader != null)
                        Gui.Text(new Rect(cx + 80, 22, 260, 32), leader == me ? "LIDERANDO" : leader.name + " " + leader.kills,
                            18, leader == me ? Gui.Accent : HudWhite, TextAnchor.MiddleLeft, 1);
                    Gui.Text(new Rect(cx - 200, 60, 400, 20), "Todos contra todos  •  " + ScoreLimit + " abates", 13, HudDim, TextAnchor.MiddleCenter, 1);
                    return;
                }
                // Other modes without teams fall through to the ladder display.
                DrawLadder(cx);
            }
        }
    }}
