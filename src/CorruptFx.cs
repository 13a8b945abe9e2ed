/*
 * Four self-running visual effects, each advancing its own timer every frame and destroying its
 * GameObject when finished. The rift scales a mesh through open, hold and close phases, driving
 * its edge line, halo, a one-time burst and sparks from the same mesh outline. The charge glow
 * follows a transform and brightens with progress while pulling motes inward. The ghost clones a
 * model's visible mesh renderers and fades them as it rises, and the crystal watcher pulses a beam
 * until its fighter stops being alive, then fires one explosion and hides its pieces. Particle
 * spawns sit inside NetSync.Local() scopes.
 */
using UnityEngine;

namespace SelvaNex
{
    // ---------------------------------------------------------------------
    // VOIDRIFT — a FENDA: interior de malha com borda emissiva, abre de baixo
    // pra cima e fecha: expansao -> sustentacao -> encolhe-e-some. Centelhas
    // saem da borda, uma por vez.
    // ---------------------------------------------------------------------
    public class VoidRiftFx : MonoBehaviour
    {
        /// <summary>
        /// Phase lengths in seconds; age runs from 0 and is compared against their sums to pick the
        /// phase.
        /// </summary>
        private float open, hold, close;
        /// <summary>
        /// H and W are the full rift size; sparkT counts down to the next edge spark.
        /// </summary>
        private float age, H, W, sparkT;
        private UnityEngine.Color col;
        /// <summary>
        /// burstDone makes the opening burst fire at most once per rift.
        /// </summary>
        private bool burst, burstDone;
        private Transform body;
        private LineRenderer edge;
        private SpriteRenderer halo;
        /// <summary>
        /// Local-space outline points from RiftMesh, used both for the edge line and to pick spark
        /// origins.
        /// </summary>
        private Vector3[] outline;

        public void Init(float height, float width, float o, float h, float c, UnityEngine.Color color,
            bool b, int variant)
        {
            // Minimums keep open and close above zero, so the divisions in Step are safe; hold
            // alone may be zero.
            H = Mathf.Max(0.5f, height);
            W = Mathf.Max(0.3f, width);
            open = Mathf.Max(0.1f, o);
            hold = Mathf.Max(0f, h);
            close = Mathf.Max(0.1f, c);
            col = color;
            burst = b;

            var interior = new GameObject("Interior");
            interior.transform.SetParent(transform, false);
            body = interior.transform;
            var mf = interior.AddComponent<MeshFilter>();
            // RiftMesh also fills outline through the out parameter, so the edge code below
            // depends on this call.
            mf.sharedMesh = CorruptVfx.RiftMesh(variant, out outline);
            var mr = interior.AddComponent<MeshRenderer>();
            mr.sharedMaterial = CorruptVfx.RiftMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            // Edge width follows height within limits: H=4 gives 0.14, H=2 gives 0.07, raised to
            // 0.12. Parented to body, it scales with the interior.
            edge = CorruptVfx.NewLine(body, "Borda", CorruptVfx.LineMat,
                Mathf.Clamp(H * 0.035f, 0.12f, 0.45f), false, true, outline.Length);
            edge.SetPositions(outline);
            edge.startColor = edge.endColor = Color.Lerp(col, Color.white, 0.45f);

            // The halo starts fully transparent; Step sets its real colour and size.
            halo = CorruptVfxPieces.Glow(transform, "Halo", new UnityEngine.Color(col.r, col.g, col.b, 0f), 1f);
            halo.transform.localPosition = Vector3.up * H * 0.5f;
            // Applies the age-0 pose at once: sc and hh are both 0 there, so the first frame shows
            // the clamped minimum scale instead of the full mesh.
            Step(0f);
        }

        /// <summary>Corta a sustentacao e fecha NA HORA.</summary>
        public void CloseNow()
        {
            // Still opening: skip the rest of the opening and drop the hold, so the next Step is
            // already closing; a pending burst also fires then, since age reaches open.
            if (age < open)
            {
                hold = 0f;
                age = open;
                return;
            }
            // Holding: shrink hold to the time already held so closing starts now; already
            // closing, nothing changes.
            if (age < open + hold)
            {
                hold = age - open;
            }
        }

        private void Step(float dt)
        {
            age += dt;
            float sc, hh;
            if (age < open)
            {
                // abre a partir do CHAO (de baixo pra cima); a largura vem de um
                // polinomio que chega a 1.0 no fim da abertura
                float t = age / open;
                // Height reaches full at 35% of the opening, well before the width does.
                hh = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.35f));
                float u = Mathf.Clamp01(t);
                // sc is 0 at u=0 and 1 at u=1, peaking near 1.05 around u=0.64 (0.5 gives 1.025),
                // so the width overshoots slightly before settling.
                sc = 1f + 2.2f * Mathf.Pow(u - 1f, 3f) + 1.2f * Mathf.Pow(u - 1f, 2f);
            }
            else if (age < open + hold)
            {
                // segura: a respiracao suave que faz a fenda viva
                hh = 1f;
                // Width breathes between 0.95 and 1.05 while held.
                sc = 1f + 0.05f * Mathf.Sin(age * 9f);
            }
            else
            {
                // FECHA com ACELERACAO: f^2 encolhe a largura; a altura so cai
                // na segunda metade do fechamento
                float f = Mathf.Clamp01((age - open - hold) / close);
                sc = 1f - f * f;
                // Example: f=0.5 gives sc=0.75, hh=1; f=0.75 gives sc=0.44, hh=0.5; both reach 0
                // at f=1.
                hh = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((f - 0.5f) / 0.5f));
            }
            // Floors keep the scale from reaching zero even at the start and end of the timeline.
            body.localScale = new Vector3(W * Mathf.Max(0.02f, sc), H * Mathf.Max(0.01f, hh), 1f);
            // The smaller of width and height factor, capped at 1, so the overshoot and breathing
            // never push halo alpha past 0.55.
            float life = Mathf.Clamp01(Mathf.Min(sc, hh));
            if (halo != null)
            {
                halo.color = new UnityEngine.Color(col.r, col.g, col.b, 0.55f * life);
                halo.transform.localScale = new Vector3(W * 2.6f, H * 1.25f, 1f) * (0.6f + 0.4f * life);
            }
            // pico de energia na abertura (uma vez)
            if (burst && !burstDone && age >= open)
            {
                burstDone = true;
                Vector3 o = transform.position + Vector3.up * H * 0.5f;
                using (NetSync.Local())
                {
                    Fx.Burst(o, col, 16, 8f, 0.12f, 0.6f, 6f, 0.8f, CorruptVfx.Hot);
                    ImpactRing.Spawn(transform.position, 0.3f, W * 1.8f,
                        new UnityEngine.Color(col.r, col.g, col.b, 0.7f), 0.45f, true);
                }
            }
            // centelhas na borda (so com ela presente)
            sparkT -= dt;
            // sparkT starts at 0 and keeps falling while the rift is faint, so a spark comes as
            // soon as life passes 0.3, then at most one per 0.07 s.
            if (sparkT <= 0f && life > 0.3f && outline != null && outline.Length > 0)
            {
                sparkT = 0.07f;
                Vector3 p = outline[Random.Range(0, outline.Length)];
                Vector3 w = body.TransformPoint(p);
                // Axis point at the spark's height: w minus o points outward in the rift plane,
                // and up is used when the point lies on the axis.
                Vector3 o = body.TransformPoint(new Vector3(0f, p.y, 0f));
                Vector3 dirw = (w - o).sqrMagnitude > 1e-4f ? (w - o).normalized : Vector3.up;
                using (NetSync.Local())
                {
                    Fx.Sparks(w, dirw + Vector3.up * 0.3f, col, 2, 9f, 0.5f, 0.35f);
                }
            }
        }

        private void LateUpdate()
        {
            // plano da fenda SEMPRE virado para a camera (em yaw)
            var cam = Camera.main;
            if (cam != null)
            {
                Vector3 dv = Combat.Flat(cam.transform.position - transform.position);
                // Skipping a near-zero vector avoids LookRotation on a zero direction.
                if (dv.sqrMagnitude > 1e-3f)
                {
                    transform.rotation = Quaternion.LookRotation(dv.normalized);
                }
                if (halo != null)
                {
                    halo.transform.rotation = cam.transform.rotation;
                }
            }
            Step(Time.deltaTime);
            // Total length is recomputed each frame because CloseNow can shorten hold.
            if (age >= open + hold + close)
            {
                Object.Destroy(gameObject);
            }
        }
    }

    // ---------------------------------------------------------------------
    // CHARGEGLOW — o brilho de energia enquanto o golpe carrega: halo externo,
    // nucleo claro, luz opcional e pequenas centelhas indo para o centro.
    // ---------------------------------------------------------------------
    public class ChargeGlowFx : MonoBehaviour
    {
        private Transform follow;
        private float dur, age, size, moteT;
        private Color col;
        private SpriteRenderer outer, inner;
        private Light li;

        /// <summary>
        /// seconds sets how long the glow takes to reach full strength and when it is destroyed; s
        /// scales every piece.
        /// </summary>
        public void Init(Transform f, UnityEngine.Color c, float seconds, float s)
        {
            follow = f;
            col = c;
            dur = seconds;
            size = s;
            outer = CorruptVfxPieces.Glow(transform, "Carga",
                new Color(c.r, c.g, c.b, 0f), s);
            inner = CorruptVfxPieces.Glow(transform, "Nucleo", new Color(1f, 0.9f, 1f, 0f), s * 0.5f);
            // The point light exists only when CorruptVfx.Level is above zero, so later code
            // checks li for null.
            if (CorruptVfx.Level > 0)
            {
                li = gameObject.AddComponent<Light>();
                li.type = LightType.Point;
                li.color = c;
                li.range = s * 6f;
                li.intensity = 0f;
                li.shadows = LightShadows.None;
            }
        }

        private void LateUpdate()
        {
            // The glow ends early if the followed transform is gone.
            if (follow == null)
            {
                Object.Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            transform.position = follow.position;
            // Progress 0..1 driving every alpha, scale and light intensity below.
            float p = Mathf.Clamp01(age / dur);
            var cam = Camera.main;
            if (cam != null)
            {
                outer.transform.rotation = cam.transform.rotation;
                inner.transform.rotation = cam.transform.rotation;
            }
            float pulse = 1f + 0.12f * Mathf.Sin(age * 30f); // ~5 Hz de respiracao
            outer.color = new Color(col.r, col.g, col.b, 0.6f * p);
            // Outer glow grows from 0.6 to 2.0 times size, pulse included.
            outer.transform.localScale = Vector3.one * size * (0.6f + 1.4f * p) * pulse;
            inner.color = new Color(1f, 0.9f, 1f, 0.85f * p);
            // Core grows from 0.25 to 0.75 times size.
            inner.transform.localScale = Vector3.one * size * 0.5f * (0.5f + p);
            if (li != null)
            {
                li.intensity = 3.2f * p;
            }
            // centelhinhas de vazio vindo de fora para dentro
            moteT -= dt;
            if (moteT <= 0f)
            {
                moteT = 0.045f;
                Vector3 c = transform.position;
                // Each mote starts on a sphere of radius 2.2 times size and is given the velocity
                // that covers the distance to the spawn-time centre in 0.3 s.
                Vector3 o = c + Random.onUnitSphere * size * 2.2f;
                using (NetSync.Local())
                {
                    Fx.Mote(o, (c - o) / 0.3f, CorruptVfx.Hot, col, Mathf.Min(0.2f, size * 0.12f), 0.3f, 0f);
                }
            }
            if (age >= dur)
            {
                Object.Destroy(gameObject);
            }
        }
    }

    // ---------------------------------------------------------------------
    // GHOSTFX — copia da MALHA INTEIRA na pose em que a morte aconteceu.
    // Vive no MUNDO: sobe de leve e some.
    // ---------------------------------------------------------------------
    public class GhostFx : MonoBehaviour
    {
        private float life, age;
        private UnityEngine.Color col;
        /// <summary>
        /// Cloned renderers, capped at 28 in Init.
        /// </summary>
        private readonly System.Collections.Generic.List<MeshRenderer> parts = new System.Collections.Generic.List<MeshRenderer>();
        /// <summary>
        /// One block shared by all ghosts; Apply clears and refills it before each use.
        /// </summary>
        private static MaterialPropertyBlock mpb;

        public void Init(CharacterModel m, UnityEngine.Color c, float l)
        {
            col = c;
            life = Mathf.Max(0.1f, l);
            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }
            foreach (var r in m.renderers)
            {
                if (parts.Count >= 28)
                {
                    break;
                }
                // Only enabled MeshRenderers on active objects are copied; other renderer types
                // are skipped by the type check.
                if (r == null || !(r is MeshRenderer)
                    || !r.enabled || !r.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var mf = r.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null)
                {
                    continue;
                }
                var go = new GameObject("Fantasma");
                go.transform.SetParent(transform, false);
                // World pose is copied after parenting, so each part keeps the dead model's
                // placement while the root moves.
                go.transform.position = r.transform.position;
                go.transform.rotation = r.transform.rotation;
                go.transform.localScale = r.transform.lossyScale; // lossy: o molde ja vem escalado
                var nmf = go.AddComponent<MeshFilter>();
                nmf.sharedMesh = mf.sharedMesh; // mesma malha, sem copia
                var nmr = go.AddComponent<MeshRenderer>();
                nmr.sharedMaterial = CorruptVfx.GhostMat;
                nmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                nmr.receiveShadows = false;
                parts.Add(nmr);
            }
            Apply();
        }

        private void Apply()
        {
            float t = Mathf.Clamp01(age / life);
            // Alpha starts at 0.42 and falls faster early: at half life it is about 0.15, reaching
            // 0 at the end.
            float a = 0.42f * Mathf.Pow(1f - t, 1.5f);
            mpb.Clear();
            mpb.SetColor("_Color", new UnityEngine.Color(col.r, col.g, col.b, a));
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i] != null)
                {
                    parts[i].SetPropertyBlock(mpb);
                }
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Destruction comes before moving or recolouring, so the last frame is never drawn
            // past life.
            if (age >= life)
            {
                Object.Destroy(gameObject);
                return;
            }
            transform.position += Vector3.up * Time.deltaTime * 0.6f; // sobe, de leve
            Apply();
        }
    }

    // ---------------------------------------------------------------------
    // CORRUPTCRYSTALWATCH — o cristal acompanha o dono: o raio pulsa de leve
    // e, quando ele MORRE, estoura NO CRISTAL e some com o raio e a marca.
    // ---------------------------------------------------------------------
    public class CorruptCrystalWatch : MonoBehaviour
    {
        private Fighter f;
        private MeshRenderer beam;
        private CorruptDecal rune;
        private UnityEngine.Color col;
        private float t;
        private bool done;
        /// <summary>
        /// Shared among watchers and refilled before each use.
        /// </summary>
        private static MaterialPropertyBlock mpb;

        public void Init(Fighter fighter, MeshRenderer beamR, CorruptDecal dec, UnityEngine.Color c)
        {
            f = fighter;
            beam = beamR;
            rune = dec;
            col = c;
            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }
        }

        private void Update()
        {
            // done makes the death explosion run once; after it, nothing else happens.
            if (done || f == null)
            {
                return;
            }
            t += Time.deltaTime;
            if (beam != null)
            {
                // respira: a opacidade do raio oscila de leve
                mpb.Clear();
                // Beam alpha swings between 0.28 and 0.56.
                mpb.SetColor("_Color", new UnityEngine.Color(col.r, col.g, col.b,
                    0.42f + 0.14f * Mathf.Sin(t * 3.1f)));
                beam.SetPropertyBlock(mpb);
            }
            // While the fighter lives, only the beam pulse runs.
            if (f.IsAlive)
            {
                return;
            }
            done = true;
            // Burst point sits 1.7 units above the watcher, at the crystal.
            Vector3 p = transform.position + Vector3.up * 1.7f;
            // estouro do CRISTAL + marcas no chao
            using (NetSync.Local())
            {
                CorruptVfx.Debris(p, 14, 10f, 0.32f, transform.position.y, 0.4f);
                Fx.Burst(p, col, 26, 9f, 0.12f, 0.8f, 12f, 1f, CorruptVfx.Hot);
                ImpactRing.Spawn(transform.position, 0.4f, 6f, new UnityEngine.Color(col.r, col.g, col.b, 0.75f), 0.5f, true);
                Fx.Ring(transform.position, 0.5f, CorruptVfx.Purple, 36, 8f, 0.2f, 0.25f, 0.6f);
                GlowColumn.Spawn(transform.position, col, 6f, 2.2f, 0.45f);
            }
            // Camera shake is called outside the NetSync.Local() scope.
            CorruptVfx.ShakeAt(p, 0.35f, 0.25f, 25f);
            // The crystal is found as a child by this exact name; if it is absent only the beam
            // and rune are removed.
            var oc = transform.Find("CristalDoEscudo");
            if (oc != null)
            {
                oc.gameObject.SetActive(false);
            }
            if (beam != null)
            {
                beam.gameObject.SetActive(false);
            }
            if (rune != null)
            {
                Object.Destroy(rune.gameObject);
            }
        }
    }
}
