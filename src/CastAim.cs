using UnityEngine;

namespace SelvaNex
{
    // Como a magia é mirada.
    public static class CastAim
    {
        public const int Hold = 0, Quick = 1, Auto = 2;
        static bool loaded;
        static int mode;
        // O círculo de mira, reaproveitado a cada quadro enquanto raio e cor não mudam.
        static MagicCircle circle;
        static RangeRing ring;              // anel do alcance
        static float circleR;
        static Color circleCol;
        static bool circleOk;

        public static int Mode
        {
            // Stored values outside 0..Auto are clamped, so Mode is always Hold, Quick or Auto.
            get { if (!loaded) { loaded = true; mode = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.CastAim", Hold), 0, Auto); } return mode; }
            set { loaded = true; mode = Mathf.Clamp(value, 0, Auto); PlayerPrefs.SetInt("Obsanix.CastAim", mode); PlayerPrefs.Save(); }
        }
        public static readonly string[] ModeNames = { "Segurar e soltar", "Lançamento rápido", "Automática" };
        static readonly Color Warn = new Color(1f, 0.36f, 0.28f);

        // Onde o feitiço cai.
        public static Vector3 PointFor(Fighter self, Camera cam, bool center, float range, out bool inRange)
        {
            Vector3 from = self.transform.position;
            // Mira pelo centro da tela ou pelo ponteiro.
            Vector2 screen = center ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : InputUtil.MousePos();
            Ray ray = cam.ScreenPointToRay(screen);
            Vector3 p;
            // Procura o chão ao longo do raio.
            if (!GroundHit(ray, from.y, 90f, out p))
            {
                // O chão sumiu da frente do olhar:
                // projeta sobre o plano horizontal do lutador, na direção que estava olhando.
                Vector3 f = Combat.Flat(ray.direction);
                // A ray pointing straight down has no horizontal part, so the fighter's facing is
                // used instead; Vector3.forward is the last fallback.
                if (f.sqrMagnitude < 0.0001f) f = self.facing;
                f.y = 0f;
                p = from + (f.sqrMagnitude > 0.0001f ? f.normalized : Vector3.forward) * range;
                inRange = false;
            }
            else inRange = true;
            // Limita ao alcance no plano horizontal.
            Vector3 g = Combat.Flat(p - from);
            // The clamp is horizontal only, so height differences never count against the range.
            if (g.magnitude > range)
            {
                inRange = false;
                p = from + g.normalized * range;
            }
            // The final point is put back on the terrain after clamping.
            p.y = GroundY(p, from.y);
            return p;
        }

        // Altura do terreno no ponto, se não estiver longe demais de refY.
        public static float GroundY(Vector3 p, float refY)
        {
            if (GameBounds.GroundAt == null) return refY;
            float g = GameBounds.GroundAt(p.x, p.z);
            // Terrain more than 12 above or below refY is ignored so the mark does not jump onto a
            // far cliff or into a pit.
            return Mathf.Abs(g - refY) < 12f ? g : refY;
        }

        // Varredura ao longo do raio e bisseção no trecho que cruza o terreno.
        // Sem terreno, usa o plano horizontal em refY.
        static bool GroundHit(Ray ray, float refY, float maxD, out Vector3 p)
        {
            System.Func<float, float, float> G = GameBounds.GroundAt;
            if (G == null)
            {
                var pl = new Plane(Vector3.up, new Vector3(0f, refY, 0f));
                if (pl.Raycast(ray, out float t0) && t0 < maxD) { p = ray.GetPoint(t0); return true; }
                p = default; return false;
            }
            const float STEP = 0.6f;
            // Steps of 0.6 up to maxD; a terrain ridge thinner than a step can be missed.
            for (float d = STEP; d <= maxD; d += STEP)
            {
                Vector3 q = ray.GetPoint(d);
                if (q.y > G(q.x, q.z)) continue;
                float lo = d - STEP, hi = d;
                // Six halvings narrow the crossing to 0.6/64, about 0.01.
                for (int i = 0; i < 6; i++)
                {
                    float m = (lo + hi) * 0.5f;
                    Vector3 qm = ray.GetPoint(m);
                    if (qm.y <= G(qm.x, qm.z)) hi = m; else lo = m;
                }
                // hi is always on or under the terrain, so the hit never floats above it.
                p = ray.GetPoint(hi);
                return true;
            }
            p = default; return false;
        }

        public static void Show(Fighter self, Vector3 point, float radius, float range, bool inRange, Color c)
        {
            // Headless runs draw nothing.
            if (Application.isBatchMode) return;
            Color rim = inRange ? c : Color.Lerp(c, Warn, 0.75f);
            Color flare = inRange ? MagicFx.Accent(c) : Color.Lerp(MagicFx.Accent(c), Warn, 0.6f);
            Vector3 p = point;
            p.y += 0.07f;                                 // logo acima do chão
            // Deitado no chão, virado para onde o lutador olha.
            Quaternion pose = MagicFx.Lying(self.facing);
            // Recria o círculo só quando o raio ou a cor mudam.
            if (circle == null || !Mathf.Approximately(circleR, radius) || circleCol != c)
            {
                Hide();
                // The aim circle is created inside NetSync.Local, so it is local to this player.
                using (NetSync.Local()) circle = MagicCircle.Create(p, pose, radius, rim, flare, 0f);
                circle.gameObject.name = "MiraDaMagia";
                circleR = radius; circleCol = c; circleOk = inRange;
            }
            // Segue o ponto da mira suavemente.
            Transform t = circle.transform;
            t.position = Vector3.Lerp(t.position, p, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 22f));
            if (circleOk != inRange) { circle.SetTint(rim, flare); circleOk = inRange; }
            // Touch is called every frame the aim is shown.
            circle.Touch();
            if (ring == null) ring = RangeRing.Create();
            // Placing the ring each frame refreshes its timestamp; if Show stops being called the
            // ring fades out by itself.
            ring.Place(self.transform.position, range, c);
        }
        public static void Hide()
        {
            if (circle != null) circle.Close();   // o círculo se fecha sozinho
            if (ring != null) ring.Fade();        // e o anel some devagar, não saca do nada
            // The ring is kept for reuse; only the circle reference is cleared, so the next Show
            // creates a new one.
            circle = null;
        }
        // Marca rápida do disparo no ponto do feitiço.
        public static void Flash(Vector3 point, Fighter self, float radius, Color c)
        {
            if (Application.isBatchMode) return;
            Vector3 p = point;
            p.y += 0.07f;
            using (NetSync.Local())
                MagicCircle.Create(p, MagicFx.Lying(self != null ? self.facing : Vector3.forward),
                    radius, c, MagicFx.Accent(c), 0.45f);
        }
    }

    // O alcance da magia como anel de luz ao redor do conjurador.
    public class RangeRing : MonoBehaviour
    {
        static Texture2D tex;
        static Material mat;
        Mesh mesh;
        Transform quad;
        float alpha, target, touched;
        Color col = Color.white;

        public static RangeRing Create()
        {
            // The texture and material are built once and shared by every ring.
            if (tex == null)
            {
                // Textura do aro: filete na borda, brilho suave por dentro e filigrana de 24 setores.
                tex = MagicFx.Tex(256, (dx, dy, r) =>
                {
                    if (r > 1f) return 0f;
                    float core = MagicFx.Ln(r - 0.975f, 0.012f);   // filete fino acompanhando o aro
                    core += Mathf.Clamp01((r - 0.86f) / 0.12f) * 0.12f;    // brilho suave junto ao aro
                    // Angle is mapped to 24 equal sectors; d below is the distance to the nearest
                    // sector edge.
                    float ang = Mathf.Repeat(Mathf.Atan2(dy, dx) / MagicFx.TAU * 24f, 1f);
                    if (r > 0.935f && r < 0.965f)                          // filigrana de setores
                    {
                        float d = Mathf.Min(ang, 1f - ang);
                        core += MagicFx.Ln(d * 0.26f, 0.008f) * 0.6f;
                    }
                    // Fades out over the last 1/40 of the radius so the edge has no hard line.
                    return core * Mathf.Clamp01((1f - r) * 40f);     // apaga na borda
                });
                mat = MagicFx.AddMat(tex, 3050);
            }
            GameObject g = new GameObject("AlcanceDaMagia");
            RangeRing r2 = g.AddComponent<RangeRing>();
            r2.quad = MagicFx.Quad(g.transform, "Aro", mat, out r2.mesh);
            r2.transform.rotation = MagicFx.Lying(Vector3.forward);
            return r2;
        }
        public void Place(Vector3 center, float range, Color c)
        {
            center.y += 0.05f;                                    // logo acima do chão
            transform.position = center;
            quad.localScale = Vector3.one * range;                // o donut ocupa o quad inteiro, o miolo é buraco
            col = c;
            target = 1f; touched = Time.unscaledTime;
        }
        public void Fade()
        {
            target = 0f;                                          // dissolve lento (Update), sem corte seco
        }
        void Update()
        {
            // Without a Place call for 0.15 s the ring starts to fade.
            if (Time.unscaledTime - touched > 0.15f) target = 0f;
            // Rate 6 per second: going from full to hidden takes about 0.17 s.
            alpha = Mathf.MoveTowards(alpha, target, Time.unscaledDeltaTime * 6f);   // dissolve lento, não sacada de uma vez
            MagicFx.SetCol(mesh, col, 0.42f * alpha);
            quad.gameObject.SetActive(alpha > 0.01f);
        }
        /// <summary>
        /// The mesh was created for this ring, so it is destroyed along with it.
        /// </summary>
        void OnDestroy() { if (mesh != null) Destroy(mesh); }
    }
}
