/*
 * Provides a world marker crystal for quests plus two small helper components. QuestCrystal.Create
 * places the object and builds it once; Update then polls colorFn on a staggered 15-frame schedule
 * and calls Rebuild whenever the color changes noticeably. Rebuild throws away the crystal and its
 * ping disc and makes new ones whose size and effects depend on whether the color is grey or the
 * service orange. Each frame it also drives a pulse, a size boost for main quests and a vertical
 * bob, running only on frames that PerfLod.Step lets through.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Chama a acao no LateUpdate, com ordem de execucao tardia.</summary>
    [DefaultExecutionOrder(1000)]
    public class NightLateHook : MonoBehaviour
    {
        public Action act;
        void LateUpdate() { act?.Invoke(); }
    }

    /// <summary>Ao ser destruido, destroi junto o objeto ligado.</summary>
    public class KaraLinked : MonoBehaviour
    {
        public GameObject other;
        /// <summary>
        /// Lets two unrelated objects share a lifetime by destroying the other one when this one
        /// goes.
        /// </summary>
        void OnDestroy() { if (other != null) Destroy(other); }
    }

    /// <summary>
    /// Cristal da missao: pulso de respiracao e um disco de ping. A cor vem por funcao e e
    /// reconferida de tempos em tempos; quando muda, o cristal e refeito.
    /// </summary>
    public class QuestCrystal : MonoBehaviour
    {
        public Func<Color> colorFn;
        public Func<bool> bigFn;                // missao principal: cresce

        CrystalFx crystal;
        ParticleSystem ping;
        float t, baseY;
        Color cur = new Color(-1, 0, 0);        // cor invalida, forca a primeira montagem
        int nextColorCheck = -1;
        static Texture2D ringTex;

        public static QuestCrystal Create(Transform parent, Vector3 local, Func<Color> colorFn,
            Func<bool> bigFn)
        {
            var go = new GameObject("QuestCrystal");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            var c = go.AddComponent<QuestCrystal>();
            c.baseY = local.y;
            c.colorFn = colorFn;
            c.bigFn = bigFn;
            c.Rebuild(colorFn != null ? colorFn() : Color.white);
            return c;
        }

        /// <summary>
        /// The color counts as service orange when the summed RGB difference from
        /// WorldMode.ServiceOrange is under 0.03.
        /// </summary>
        static bool IsService(Color c)
        { return Mathf.Abs(c.r - WorldMode.ServiceOrange.r) + Mathf.Abs(c.g - WorldMode.ServiceOrange.g) +
                     Mathf.Abs(c.b - WorldMode.ServiceOrange.b) < 0.03f; }

        /// <summary>
        /// Near-equal channels mark a grey (inactive-looking) color, with a slightly looser
        /// tolerance between green and blue.
        /// </summary>
        static bool IsGrey(Color c) { return Mathf.Abs(c.r - c.g) < 0.08f && Mathf.Abs(c.g - c.b) < 0.12f; }

        void Rebuild(Color c)
        {
            cur = c;
            if (crystal != null) Destroy(crystal.gameObject);
            if (ping != null) Destroy(ping.gameObject);
            crystal = null; ping = null;
            // Nearly transparent colors leave nothing on screen, and Update then skips the pulse.
            if (c.a < 0.05f) return;

            bool grey = IsGrey(c);
            bool service = IsService(c);               // laranja de servico
            // Grey and service crystals are smaller, and neither gets a ping disc.
            crystal = CrystalFx.Create(transform, transform.position, grey ? 0.34f : service ? 0.36f : 0.42f,
                c, service ? 1 : 2, !grey);
            if (!grey && !service) ping = MakePing(c);   // disco de ping
        }

        /// <summary>Disco plano: um anel por ciclo de 1.6 s expande por 1.1 s e some.</summary>
        ParticleSystem MakePing(Color c)
        {
            var sh = Resources.Load<Shader>("DrazzygAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            var ps = new GameObject("Ping").AddComponent<ParticleSystem>();
            ps.transform.SetParent(transform, false);
            // Stops and clears first so the settings below are in place before it plays.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var mm = ps.main;
            mm.loop = true; mm.duration = 1.6f; mm.maxParticles = 3;
            mm.startSpeed = 0; mm.startLifetime = 1.1f; mm.startSize = 0.5f;
            mm.simulationSpace = ParticleSystemSimulationSpace.Local;  // gira junto com o cristal
            // The start color moves 35% toward white, so red (1,0,0) becomes (1,0.35,0.35) at
            // alpha 0.9.
            mm.startColor = new Color(Mathf.Lerp(c.r, 1, 0.35f), Mathf.Lerp(c.g, 1, 0.35f),
                                      Mathf.Lerp(c.b, 1, 0.35f), 0.9f);
            var em = ps.emission;
            em.rateOverTime = 0;
            // One particle per 1.6 s loop, released 0.2 s in; with its 1.1 s life at most one ring
            // is alive at a time.
            em.SetBursts(new[] { new ParticleSystem.Burst(0.20f, 1) });
            var sh2 = ps.shape; sh2.enabled = false;   // sem forma = nasce na origem
            var so = ps.sizeOverLifetime;
            so.enabled = true;
            // The ring grows from 0.6 to 2.6 times the 0.5 start size.
            so.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.6f, 0f, 3f), new Keyframe(1f, 2.6f, 0.5f, 0f)));
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            // Alpha rises to 0.85 at 12% of its life and then fades to zero, so the ring fades in
            // and out as it spreads.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.85f, 0.12f),
                        new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var r = ps.GetComponent<ParticleSystemRenderer>();
            // Queue 3005 draws the ring after the default transparent queue of 3000.
            r.sharedMaterial = new Material(sh) { mainTexture = RingTex(), renderQueue = 3005 };
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
            return ps;
        }

        /// <summary>Anel suave = miolo gaussiano + halo fraco, cortado no raio 1.</summary>
        static Texture2D RingTex()
        {
            // Built once and shared by every crystal; HideAndDontSave keeps it from being saved
            // with the scene.
            if (ringTex != null) return ringTex;
            ringTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            ringTex.wrapMode = TextureWrapMode.Clamp; ringTex.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Maps pixel centres to -1..1, so d is the distance from the texture centre in
                    // units of its half-width.
                    float dx = (x + .5f) / 32 - 1, dy = (y + .5f) / 32 - 1;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // A sharp Gaussian peak at radius 0.82 plus a wider one at quarter strength
                    // gives a bright line with a soft glow.
                    float ring = Mathf.Exp(-Mathf.Pow((d - 0.82f) / 0.07f, 2)) +
                                 0.25f * Mathf.Exp(-Mathf.Pow((d - 0.82f) / 0.20f, 2));
                    ringTex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(ring) * (d < 1 ? 1 : 0)));
                }
            ringTex.Apply();
            return ringTex;
        }

        float lodAcc;
        void Update()
        {
            // The first color check waits 1 to 15 frames, based on the entity id, so crystals made
            // together do not all poll on the same frame.
            if (nextColorCheck < 0) nextColorCheck = Time.frameCount + 1 +
                (GetEntityId().GetHashCode() & 0x7fffffff) % 15;
            // On frames PerfLod.Step rejects nothing else runs; on accepted ones dt is the time
            // step used below.
            if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc,
                Time.deltaTime, out float dt)) return;
            t += dt;
            // cor mudou? refaz cristal e halo
            if (colorFn != null && Time.frameCount >= nextColorCheck)
            {
                nextColorCheck = Time.frameCount + 15;
                var nc = colorFn();
                // The sum of channel differences, alpha included, must exceed 0.02, which avoids
                // rebuilding on tiny float changes.
                if (Mathf.Abs(nc.r - cur.r) + Mathf.Abs(nc.g - cur.g) + Mathf.Abs(nc.b - cur.b) +
                    Mathf.Abs(nc.a - cur.a) > 0.02f) Rebuild(nc);
            }
            if (crystal == null) return;

            // pulso: respiracao lenta para cinza/servico; batida curta para as demais
            bool big = bigFn != null && bigFn();
            float pulse = IsGrey(cur) || IsService(cur)
                ? 1f + 0.03f * Mathf.Sin(t * 1.6f)
                : 1f + 0.08f * Mathf.Pow(Mathf.Max(0f, Mathf.Sin(t * 3.9f)), 6f);
            float target = (big ? 1.3f : 1f) * pulse;
            // Exponential smoothing toward the target: at 60 fps each frame covers about 12.5% of
            // the remaining gap, whatever the frame rate.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * target,
                1f - Mathf.Exp(-dt * 8f));
            var lp = transform.localPosition;
            // Bobs 0.06 units around the height given to Create.
            lp.y = baseY + Mathf.Sin(t * 2.1f) * 0.06f;
            transform.localPosition = lp;
        }
    }
}
