using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Efecto de la habilidad de Evelyn "RAJADA DE CURA": un CHORRO DE LUZ SANADORA que avanza
    // hacia delante. Cintas helicoidales que giran alrededor del eje, núcleo luminoso y cruces "+"
    // que recorren el haz. Todo procedural (LineRenderer + quads, material aditivo), sin assets.
    public class HealWindFx : MonoBehaviour
    {
        // Fuente ÚNICA de las corrientes curativas vivas.
        static readonly List<HealWindFx> live = new List<HealWindFx>();

        const int N = 12, P = 12, SEG = 18;

        LineRenderer[] streaks;
        LineRenderer core, coreGlow;
        Transform[] plus;
        float[] plusPh;
        Mesh plusMesh;
        Vector3 from, dir, right, up;
        Color gold;
        float len, T, t;

        // Desvía la corriente curativa viva más cercana a ese punto (a menos de 4 u) hacia una
        // nueva dirección y la recoloca en ese punto, alargando su vida si hace falta.
        public static void Steer(Vector3 pos, Vector3 dir, float len, float extra)
        {
            // The search only takes streams whose origin is strictly within 4 units of pos. The
            // squared distance avoids a square root per stream.
            HealWindFx best = null;
            float bestD = 4f * 4f;
            foreach (var w in live)
            {
                // Destroyed components compare equal to null in Unity, so a stale entry is skipped
                // instead of chosen.
                if (w == null) continue;
                float d = (w.from - pos).sqrMagnitude;
                if (d < bestD) { bestD = d; best = w; }
            }
            // No nearby stream, or a near-vertical direction, leaves everything untouched. The
            // position is not moved either.
            if (best == null) return;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.001f) return;
            dir.Normalize();
            best.from = pos;
            best.dir = dir;
            best.right = Vector3.Cross(Vector3.up, dir).normalized;
            // A len of zero or less keeps the current length.
            if (len > 0f) best.len = len;
            // Life is only ever extended, never shortened. It is set to at least 0.1 s past the
            // current time, so a steered stream does not vanish on the same frame.
            best.T = Mathf.Max(best.T, best.t + Mathf.Max(0.1f, extra));
        }

        /// <summary>
        /// The static list only holds enabled instances, so Steer never reaches a disabled stream.
        /// </summary>
        void OnEnable() { live.Add(this); }
        void OnDisable() { live.Remove(this); }

        // Textura propia de la cinta: brillo máximo en el centro del largo (seno) que se disuelve
        // a los lados y en las puntas.
        static Texture2D lineTex, plusTex;
        static Material lineMat, plusMat;
        static void EnsureMats()
        {
            // Materials and textures are built once per run and shared by every stream. The
            // HideAndDontSave flag keeps them alive across scene loads.
            if (lineMat != null) return;
            lineTex = new Texture2D(64, 16, TextureFormat.RGBA32, true)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            var px = new Color32[64 * 16];
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 64; x++)
                {
                    float along = (x + .5f) / 64f, across = (y + .5f) / 16f;
                    // The sine along the length is 0 at both ends and 1 in the middle. The power
                    // .8 widens the bright zone. Together with the Stretch texture mode this fades
                    // each streak at both tips.
                    float core = Mathf.Pow(Mathf.Max(0f, Mathf.Sin(along * Mathf.PI)), .8f);
                    // Alpha is 1 on the center line across the width and 0 at both edges.
                    float cut = Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(across * 2f - 1f)), 1.5f);
                    px[y * 64 + x] = new Color32(255, 255, 255, (byte)(core * cut * 255));
                }
            lineTex.SetPixels32(px);
            lineTex.Apply();
            lineMat = MagicFx.AddMat(lineTex, 3056);

            // Destellos "+" (cruz): OR de la barra vertical y horizontal (sin término cuadrado suave,
            // que redondearía el signo "+") más un núcleo que arde.
            plusTex = MagicFx.Tex(64, (dx, dy, r) =>
            {
                // Hard OR of two bars: the horizontal one is .17 high and .6 wide, the vertical
                // one is the reverse. A smooth union would round the corners of the "+".
                float plus = Mathf.Max(Mathf.Abs(dy) < .17f && Mathf.Abs(dx) < .6f ? 1f : 0f,
                                       Mathf.Abs(dx) < .17f && Mathf.Abs(dy) < .6f ? 1f : 0f);
                float brazos = Mathf.Max(MagicFx.Ln(Mathf.Max(Mathf.Abs(dy) - .17f, Mathf.Abs(dx) - .6f), .08f),
                                         MagicFx.Ln(Mathf.Max(Mathf.Abs(dx) - .17f, Mathf.Abs(dy) - .6f), .08f));
                // Adds up to 0.2 of a radial glow in the center on top of the cross.
                return Mathf.Max(plus, brazos) + Mathf.Pow(Mathf.Clamp01(1f - r), 2f) * .2f;
            });
            plusMat = MagicFx.AddMat(plusTex, 3057);
        }

        // Crea la corriente: cintas que giran en espiral con radio creciente (0.35 u en el origen
        // → 1.05 u en la punta), núcleo con halo y cruces que la recorren.
        public static void Create(Vector3 from, Vector3 dir, float len, float dur, Color c)
        {
            EnsureMats();
            var go = new GameObject("RajadaDeCura");
            LineRenderer MakeLine(string nm, AnimationCurve cv, Color c0, Color c1, int count)
            {
                var o = new GameObject(nm);
                o.transform.SetParent(go.transform, false);
                var lr = o.AddComponent<LineRenderer>();
                lr.useWorldSpace = true; lr.positionCount = count;
                lr.sharedMaterial = lineMat; lr.textureMode = LineTextureMode.Stretch; lr.alignment = LineAlignment.View;
                lr.widthCurve = cv; lr.widthMultiplier = .0001f; lr.startColor = c0; lr.endColor = c1;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; lr.receiveShadows = false;
                lr.numCapVertices = 0;
                return lr;
            }
            var vw = go.AddComponent<HealWindFx>();
            // The direction is flattened to the ground plane. A vertical or zero direction falls
            // back to world forward so right can be derived.
            dir.y = 0f; if (dir.sqrMagnitude < .001f) dir = Vector3.forward; dir.Normalize();
            // Life is at least 0.5 s, which matches the time the front takes to grow.
            vw.from = from; vw.dir = dir; vw.len = len; vw.T = Mathf.Max(.5f, dur);
            vw.right = Vector3.Cross(Vector3.up, dir).normalized; vw.up = Vector3.up;
            vw.gold = Color.Lerp(c, MagicFx.HolyGold, .45f);

            // CINTAS de luz: una de cada tres acaba en dorado.
            vw.streaks = new LineRenderer[N];
            var tint = Color.Lerp(c, Color.white, .5f);
            tint.a = .65f;
            var pCintas = new AnimationCurve(new Keyframe(0f, .1f), new Keyframe(.5f, 1f), new Keyframe(1f, .1f));
            for (int i = 0; i < N; i++)
            {
                vw.streaks[i] = MakeLine("Vento", pCintas, tint, i % 3 == 0 ? new Color(vw.gold.r, vw.gold.g, vw.gold.b, .55f) : tint, SEG);
            }
            // NÚCLEO y halo: un haz recto desde el origen hasta el frente de la corriente.
            var pCore = new AnimationCurve(new Keyframe(0f, .35f), new Keyframe(.12f, 1f), new Keyframe(.85f, .9f), new Keyframe(1f, .2f));
            var coreCol = Color.Lerp(c, Color.white, .7f);
            coreCol.a = .55f;
            var glowCol = c;
            glowCol.a = .22f;
            vw.core = MakeLine("Nucleo", pCore, coreCol, new Color(coreCol.r, coreCol.g, coreCol.b, .25f), 2);
            vw.coreGlow = MakeLine("Brilho", pCore, glowCol, new Color(glowCol.r, glowCol.g, glowCol.b, .05f), 2);
            // CRUCES "+" que bailan alrededor del haz y avanzan con él.
            vw.plus = new Transform[P];
            vw.plusPh = new float[P];
            Mesh shared = null;
            for (int i = 0; i < P; i++)
            {
                vw.plus[i] = MagicFx.Quad(go.transform, "Cruz", plusMat, out var own);
                // All crosses share the first quad's mesh and its color. Extra meshes are
                // destroyed right away, and the shared one is released in OnDestroy.
                if (shared == null) { shared = own; MagicFx.SetCol(shared, Color.Lerp(c, Color.white, .35f), .9f); }
                else { vw.plus[i].GetComponent<MeshFilter>().sharedMesh = shared; Destroy(own); }
                vw.plusPh[i] = i / (float)P + Random.Range(-.04f, .04f);
            }
            vw.plusMesh = shared;
            // The first Animate call sets real positions before the first render. It avoids one
            // frame with the placeholder widths and positions.
            vw.Animate(0f);
        }

        /// <summary>
        /// These buffers are reused every frame to avoid allocations. buf must stay exactly SEG
        /// long, since SetPositions writes all of it.
        /// </summary>
        readonly Vector3[] buf = new Vector3[SEG];
        readonly Vector3[] cbuf = new Vector3[2];

        // Cada cinta es un tramo de 4.5 u que recorre el haz en bucle y gira alrededor del eje
        // ((right·cos + up·sin)·radio), recortado al alcance actual de la corriente.
        void Animate(float dt)
        {
            t += dt;
            // The front eases out to full length over the first 0.5 s. reach is always within [0,
            // len].
            float reach = len * MagicFx.EaseOut(Mathf.Clamp01(t / .5f));
            // Fades in over the first 0.1 s and out over the last 0.45 s before T. Past T the
            // factor clamps to 0, so everything shrinks to the width floor.
            float fade = Mathf.Clamp01(t / .1f) * Mathf.Clamp01((T - t) / .45f);
            float pulse = 1f + Mathf.Sin(t * 9f) * .06f;
            float Rad(float along)   // el radio crece con la distancia al origen
            {
                // Dividing by at least 1 keeps a zero or tiny len from dividing by zero. For len =
                // 10, the radius at 5 units is Lerp(.35, 1.05, .5) = 0.7, times pulse.
                return Mathf.Lerp(.35f, 1.05f, Mathf.Clamp01(along / Mathf.Max(1f, len))) * pulse;
            }
            for (int i = 0; i < N; i++)
            {
                // Each streak's 4.5-unit tail position loops over len + 4.5, then shifts back by
                // 4.5, so a streak enters from behind the origin and leaves past the front. With N
                // = 12 and len = 10, streak 3 starts at 3/12 * 14.5 - 4.5 = -0.875. It then moves
                // 14 units per second.
                float head = Mathf.Repeat(i / (float)N * (len + 4.5f) + t * 14f, len + 4.5f) - 4.5f;
                // 2.39996 rad is about the golden angle. Consecutive streaks start at well-spread
                // angles around the axis.
                float ph0 = i * 2.39996f + t * 10f;
                for (int j = 0; j < SEG; j++)
                {
                    // 17 is SEG - 1, so k runs from 0 to 1 across the 18 points. If SEG changes,
                    // this divisor must change with it.
                    float k = j / 17f;
                    // Points clamped to [0, reach] pile up at the origin or the current front.
                    // Parts of a streak outside the stream collapse instead of drawing ahead of
                    // the front.
                    float aa = Mathf.Clamp(head + k * 4.5f, 0f, reach);
                    float ph = ph0 + aa * 1.35f;
                    float r = Rad(aa) * (.85f + .15f * Mathf.Sin(i * 1.7f + t * 3f));
                    buf[j] = from + dir * aa + (right * Mathf.Cos(ph) + up * Mathf.Sin(ph)) * r;
                }
                // se afina cuando el tramo queda pegado al frente
                float tail = Mathf.Clamp01((reach - Mathf.Max(0f, head)) / 1.5f);
                streaks[i].SetPositions(buf);
                // The +.0001 floor keeps the width above zero. MakeLine starts at the same .0001
                // until the first Animate.
                streaks[i].widthMultiplier = .13f * fade * tail + .0001f;
            }
            cbuf[0] = from; cbuf[1] = from + dir * reach;
            core.SetPositions(cbuf);
            core.widthMultiplier = .42f * fade + .0001f;
            coreGlow.SetPositions(cbuf);
            coreGlow.widthMultiplier = 1.6f * fade * pulse + .0001f;
            var cam = Camera.main;
            for (int i = 0; i < P; i++)
            {
                // plusPh spaces the crosses evenly around the loop with a little jitter. Each
                // cross crosses the whole reach every 1/.55 ≈ 1.8 s.
                float u = Mathf.Repeat(plusPh[i] + t * .55f, 1f), along = u * reach;
                float ph = i * 2.1f + t * 6.5f + along * .9f, rr = Rad(along) * 1.1f;
                var pos = from + dir * along + (right * Mathf.Cos(ph) + up * Mathf.Sin(ph)) * rr;
                plus[i].position = pos;
                // Only the rotation depends on the camera. Without a main camera, crosses keep
                // their last orientation.
                if (cam != null) plus[i].rotation = Quaternion.LookRotation(pos - cam.transform.position);
                // The sine makes scale 0 at both ends of the trip, so a cross appears at the
                // origin and vanishes at the front.
                plus[i].localScale = Vector3.one * (.17f * fade * Mathf.Sin(u * Mathf.PI) + .0001f);   // nacen y se apagan a lo largo del recorrido
            }
        }

        void Update()
        {
            Animate(Time.deltaTime);
            // The extra 0.1 s lets the last fade frame reach zero width before the object is
            // removed.
            if (t > T + .1f) Destroy(gameObject);
        }

        // Los cruces comparten malla entre sus clones (una por efecto):
        // al acabar la corriente la malla compartida se libera aparte.
        void OnDestroy() { if (plusMesh != null) Destroy(plusMesh); }
    }

    // Iconos de los botones del mando dibujados con la GUI inmediata, en estilo PlayStation o Xbox.
    public static class PadGlyphs
    {
        static readonly Color PsCross = new Color(.49f, .70f, 1f), PsCircle = new Color(1f, .42f, .45f),
            PsTri = new Color(.30f, .86f, .66f), PsSquare = new Color(.95f, .55f, .88f);
        static readonly Color XbA = new Color(.36f, .78f, .30f), XbB = new Color(.92f, .30f, .28f),
            XbX = new Color(.25f, .55f, .95f), XbY = new Color(.98f, .78f, .20f);
        static readonly Color Body = new Color(.08f, .09f, .13f, .95f);

        // Segmento entre dos puntos: rota GUI.matrix alrededor de `a` y la restaura al acabar.
        static void Line(Vector2 a, Vector2 b, float w, Color c)
        {
            var d = b - a;
            float len = d.magnitude;
            // Segments shorter than 0.3 px are skipped. Their angle would be unstable.
            if (len < .3f) return;
            var save = UnityEngine.GUI.matrix;
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            // Rotates around a: it moves to the origin, rotates, then moves back. The rectangle is
            // laid out horizontally from a and ends up pointing at b.
            UnityEngine.GUI.matrix = save
                * Matrix4x4.TRS(a, Quaternion.Euler(0, 0, ang), Vector3.one)
                * Matrix4x4.TRS(-a, Quaternion.identity, Vector3.one);
            Gui.Rect(new Rect(a.x, a.y - w / 2f, len, w), c);
            // The previous matrix is restored so the rotation does not leak into later GUI calls.
            UnityEngine.GUI.matrix = save;
        }

        // Ancho del icono según el botón (cápsula para hombros, gatillos, Start y Select).
        public static float WidthFor(InputUtil.PadBtn b, float h)
        {
            switch (b)
            {
                case InputUtil.PadBtn.L1: case InputUtil.PadBtn.R1:
                case InputUtil.PadBtn.L2: case InputUtil.PadBtn.R2:
                case InputUtil.PadBtn.Start: case InputUtil.PadBtn.Select:
                    // Capsule-shaped buttons are 1.45 times as wide as they are tall. Every other
                    // button is drawn square.
                    return h * 1.45f;
                default: return h;
            }
        }

        // Dibuja un botón centrado en `r` (alto = r.height, ancho = WidthFor).
        public static void Draw(Rect r, InputUtil.PadBtn b)
        {
            bool ps = InputUtil.IsPlayStation;
            float h = r.height, w = WidthFor(b, h);
            var c = r.center;
            // box is centered on r, so wide buttons can spill outside r horizontally.
            var box = new Rect(c.x - w / 2f, c.y - h / 2f, w, h);
            switch (b)
            {
                case InputUtil.PadBtn.South: case InputUtil.PadBtn.East:
                case InputUtil.PadBtn.North: case InputUtil.PadBtn.West:
                    Face(box, b, ps); break;
                case InputUtil.PadBtn.L1: case InputUtil.PadBtn.R1:
                case InputUtil.PadBtn.L2: case InputUtil.PadBtn.R2:
                {
                    // Cápsula con el nombre del botón.
                    float rad = (b == InputUtil.PadBtn.L2 || b == InputUtil.PadBtn.R2) ? h * .42f : h * .3f;
                    Gui.RoundRect(new Rect(box.x, box.y + 1.5f, box.width, box.height), new Color(0, 0, 0, .35f), rad);
                    Gui.RoundRect(box, Body, rad);
                    Gui.RoundFrame(box, new Color(1, 1, 1, .85f), 1.3f, rad);
                    Gui.Text(box, InputUtil.PadName(b), Mathf.RoundToInt(h * .55f), Color.white,
                        TextAnchor.MiddleCenter);
                    break;
                }
                case InputUtil.PadBtn.Start: case InputUtil.PadBtn.Select:
                {
                    // Píldora negra con el signo (Start: ≡, Select: dos marcos solapados).
                    Gui.RoundRect(new Rect(box.x, box.y + 1.5f, box.width, box.height), new Color(0, 0, 0, .35f), h / 2f);
                    Gui.RoundRect(box, Body, h / 2f);
                    Gui.RoundFrame(box, new Color(1, 1, 1, .85f), 1.3f, h / 2f);
                    Color ink = Color.white;
                    if (b == InputUtil.PadBtn.Start)
                    {
                        for (int i = -1; i <= 1; i++)   // tres líneas = el ≡
                            Gui.Rect(new Rect(c.x - h * .24f, c.y + i * h * .17f - .75f, h * .48f, 1.5f), ink);
                    }
                    else
                    {
                        Gui.RoundFrame(new Rect(c.x - h * .24f, c.y - h * .16f, h * .30f, h * .24f), ink, 1.3f, 2f);
                        Gui.RoundFrame(new Rect(c.x - h * .06f, c.y - h * .04f, h * .30f, h * .24f), ink, 1.3f, 2f);
                    }
                    break;
                }
                case InputUtil.PadBtn.L3: case InputUtil.PadBtn.R3:
                {
                    // Sticks: disco negro con corona + nombre.
                    Gui.RoundRect(new Rect(box.x, box.y + 1.5f, box.width, box.height), new Color(0, 0, 0, .35f), h / 2f);
                    Gui.RoundRect(box, Body, h / 2f);
                    Gui.RoundFrame(box, new Color(1, 1, 1, .85f), 1.3f, h / 2f);
                    Gui.RoundFrame(new Rect(box.x + h * .14f, box.y + h * .14f, h * .72f, h * .72f),
                        new Color(1, 1, 1, .35f), 1f, h * .36f);
                    Gui.Text(box, InputUtil.PadName(b), Mathf.RoundToInt(h * .42f), Color.white, TextAnchor.MiddleCenter);
                    break;
                }
                // Every button not listed above, including the D-pad directions, is drawn as a
                // D-pad. Unknown values light the right arm.
                default:
                    Dpad(box, b); break;
            }
        }

        static void Face(Rect box, InputUtil.PadBtn b, bool ps)
        {
            float h = box.height;
            var c = box.center;
            float rad = h / 2f;
            // The shadow is the same shape shifted 1.5 px down and drawn first, so the body covers
            // it except along the bottom edge.
            Gui.RoundRect(new Rect(box.x, box.y + 1.5f, box.width, box.height), new Color(0, 0, 0, .35f), rad);
            if (ps)
            {
                Gui.RoundRect(box, Body, rad);
                Gui.RoundFrame(box, new Color(1, 1, 1, .85f), 1.3f, rad);
                float r = h * .27f;
                // The stroke never gets thinner than 1.6 px, so small icons stay readable.
                float w = Mathf.Max(1.6f, h * .10f);
                switch (b)
                {
                    case InputUtil.PadBtn.South:
                        Line(c + new Vector2(-r, -r), c + new Vector2(r, r), w, PsCross);
                        Line(c + new Vector2(-r, r), c + new Vector2(r, -r), w, PsCross);
                        break;
                    case InputUtil.PadBtn.East:
                        Gui.RoundFrame(new Rect(c.x - r * 1.05f, c.y - r * 1.05f, r * 2.1f, r * 2.1f),
                            PsCircle, w, r * 1.05f);
                        break;
                    case InputUtil.PadBtn.North:
                    {
                        var top = c + new Vector2(0, -r * 1.15f);
                        var bl = c + new Vector2(-r * 1.1f, r * .8f);
                        var br = c + new Vector2(r * 1.1f, r * .8f);
                        Line(top, bl, w, PsTri); Line(bl, br, w, PsTri); Line(br, top, w, PsTri);
                        break;
                    }
                    default:   // West — cuadrado hueco
                        Gui.RoundFrame(new Rect(c.x - r, c.y - r, r * 2f, r * 2f), PsSquare, w, 1.5f);
                        break;
                }
            }
            else
            {
                // Xbox: disco con borde de color + inicial.
                Color accent;
                switch (b)
                {
                    case InputUtil.PadBtn.West: accent = XbX; break;
                    case InputUtil.PadBtn.East: accent = XbB; break;
                    case InputUtil.PadBtn.South: accent = XbA; break;
                    // North, and any other value, uses the Y color.
                    default: accent = XbY; break;
                }
                Gui.RoundRect(box, Body, rad);
                Gui.RoundFrame(box, accent, Mathf.Max(1.5f, h * .09f), rad);
                Gui.Text(box, InputUtil.PadName(b), Mathf.RoundToInt(h * .6f), accent, TextAnchor.MiddleCenter);
            }
        }

        static void Dpad(Rect box, InputUtil.PadBtn b)
        {
            float h = box.height;
            var c = box.center;
            float cross = h * .34f, arm = h * .5f;
            var dark = new Color(.08f, .09f, .13f, .95f);
            var lined = new Color(1, 1, 1, .8f);
            var lit = new Color(1f, .88f, .5f);
            // cruz: sombra debajo, trazo blanco bajo el relleno y el brazo activo iluminado
            Gui.RoundRect(new Rect(c.x - cross / 2f, c.y - arm + 1.5f, cross, arm * 2f), new Color(0, 0, 0, .35f), 2f);
            Gui.RoundRect(new Rect(c.x - arm, c.y - cross / 2f + 1.5f, arm * 2f, cross), new Color(0, 0, 0, .35f), 2f);
            // Drawing the white outline 1 px larger before the dark fill leaves only a 1 px white
            // border.
            Gui.RoundRect(new Rect(c.x - cross / 2f - 1f, c.y - arm - 1f, cross + 2f, arm * 2f + 2f), lined, 3f);
            Gui.RoundRect(new Rect(c.x - arm - 1f, c.y - cross / 2f - 1f, arm * 2f + 2f, cross + 2f), lined, 3f);
            Gui.RoundRect(new Rect(c.x - cross / 2f, c.y - arm, cross, arm * 2f), dark, 2f);
            Gui.RoundRect(new Rect(c.x - arm, c.y - cross / 2f, arm * 2f, cross), dark, 2f);
            Rect nub;
            switch (b)
            {
                // The lit nub covers one arm from its tip to the edge of the center square, inset
                // 1 px so the border shows.
                case InputUtil.PadBtn.Up: nub = new Rect(c.x - cross / 2f + 1, c.y - arm + 1, cross - 2, arm - cross / 2f); break;
                case InputUtil.PadBtn.Down: nub = new Rect(c.x - cross / 2f + 1, c.y + cross / 2f - 1, cross - 2, arm - cross / 2f); break;
                case InputUtil.PadBtn.Left: nub = new Rect(c.x - arm + 1, c.y - cross / 2f + 1, arm - cross / 2f, cross - 2); break;
                default: nub = new Rect(c.x + cross / 2f - 1, c.y - cross / 2f + 1, arm - cross / 2f, cross - 2); break;
            }
            Gui.RoundRect(nub, lit, 1.5f);
        }
    }
}
