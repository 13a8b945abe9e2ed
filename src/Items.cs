/*
 * Runtime visual effects for a Unity scene, each a MonoBehaviour that drives its own transform
 * from Update or LateUpdate and removes itself when done. PopIn scales its object up with a brief
 * overshoot and then deletes only itself. RockFall integrates gravity, bounces on the ground
 * height from GameBounds.GroundAt and shrinks before destroying its object. SupremeMirror.Create
 * clones a fighter's model, records the original's bone pose every frame in a ring buffer and
 * replays a delayed pose at an offset. TarotFanFx needs its cards and glows lists filled before
 * Setup, which snapshots their rest transforms for Update to animate around.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Pop-in elástico de criação.
    public class PopIn : MonoBehaviour
    {
        /// <summary>
        /// Animation progress; 4 units per second, so the pop lasts 0.25 s.
        /// </summary>
        float t;

        void Update()
        {
            t += Time.deltaTime * 4f;
            float k = Mathf.Clamp01(t);
            // Sine ease-in times a bump that is zero at both ends, so the scale overshoots mid-way
            // and lands on 1. At k = 0.7 that gives 0.891 * 1.202 ≈ 1.07.
            float a = k < 1f ? Mathf.Sin(k * Mathf.PI * 0.5f) * (1f + 0.25f * Mathf.Sin(k * Mathf.PI)) : 1f;
            transform.localScale = Vector3.one * a;
            if (k >= 1f)
            {
                transform.localScale = Vector3.one;
                // Only this component is removed; the object stays at unit scale.
                Destroy(this);
            }
        }
    }

    // Pedra do meteoro: cai, rola e some (vai a 0 nos últimos instantes).
    public class RockFall : MonoBehaviour
    {
        /// <summary>
        /// Initial velocity, set by the spawner; gravity is added on top of it.
        /// </summary>
        public Vector3 vel;
        Vector3 spin;
        float life = 1.6f;

        void Start()
        {
            spin = UnityEngine.Random.insideUnitSphere * 400f;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // Constant downward acceleration of 16 units per second squared.
            vel += Vector3.down * 16f * dt;
            transform.position += vel * dt;
            transform.Rotate(spin * dt, Space.World);
            if (GameBounds.GroundAt != null)
            {
                Vector3 p = transform.position;
                // Rest height is 0.1 above the ground sample; ground handling is skipped entirely
                // when no ground function is set.
                float g = GameBounds.GroundAt(p.x, p.z) + 0.1f;
                if (p.y < g)
                {
                    p.y = g;
                    transform.position = p;
                    // Bounce: horizontal speed halves and the upward rebound keeps 30% of the
                    // impact speed, so repeated hits settle quickly.
                    vel = new Vector3(vel.x * 0.5f, Mathf.Abs(vel.y) * 0.3f, vel.z * 0.5f);
                    spin *= 0.6f;
                }
            }
            life -= dt;
            // In the last 0.5 s the scale shrinks by (1 - 4dt) per frame, about e^-2 ≈ 0.14 of
            // full size by the end, depending slightly on frame rate.
            if (life < 0.5f) transform.localScale *= Mathf.Max(0f, 1f - dt * 4f);
            if (life <= 0f) Destroy(gameObject);
        }
    }

    // Eco visual da carta Suprema: cópia translúcida do fighter que repete a pose
    // dele com atraso, deslocada pelo offset. É PURAMENTE decorativa.
    public class SupremeMirror : MonoBehaviour
    {
        /// <summary>
        /// Returns null when the owner, its model or the model root is missing. The clone starts at
        /// zero scale and only grows in LateUpdate as the fade-in runs.
        /// </summary>
        public static SupremeMirror Create(Fighter owner, Color body, Color glow, Vector3 offset, float delay)
        {
            if (owner == null || owner.model == null || owner.model.root == null) return null;
            Transform srcRoot = owner.model.root;

            // Clone completo: mesma hierarquia/mesh/esqueleto do personagem.
            GameObject go = Instantiate(srcRoot.gameObject);
            go.name = "Suprema: copia de " + owner.displayName;

            // Remove scripts/colliders/animators do clone e desliga as partículas; mantém transforms e meshes.
            foreach (Component comp in go.GetComponentsInChildren<Component>(true))
            {
                // Components can already be null here because Destroy is deferred to the end of
                // the frame.
                if (comp == null) continue;
                if (comp is Transform || comp is MeshFilter || comp is MeshRenderer ||
                    comp is SkinnedMeshRenderer) continue;
                if (comp is ParticleSystem psx) { psx.gameObject.SetActive(false); continue; }
                if (comp is ParticleSystemRenderer) continue;
                // Anything not kept above is stripped, so the clone cannot run gameplay logic or
                // physics.
                Destroy(comp);
            }

            // Dois materiais: corpo translúcido e glow (partes claras e saturadas).
            Material bodyMat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 3050 };
            // Shader aditivo dos Resources; sem ele, cai no Sprites/Default.
            Shader addShader = Resources.Load<Shader>("DrazzygAdditive");
            // The fallback keeps the glow material valid when the resource is absent or
            // unsupported.
            if (addShader == null || !addShader.isSupported) addShader = Shader.Find("Sprites/Default");
            // Queue 3060 draws the glow after the body's 3050, so bright parts render over the
            // translucent body.
            Material glowMat = new Material(addShader) { renderQueue = 3060 };
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (r is ParticleSystemRenderer) continue;
                MeshFilter mf = r.GetComponent<MeshFilter>();
                Material refm = r.sharedMaterial;
                bool isTextured = refm != null && refm.HasProperty("_MainTex")
                                  && refm.mainTexture != null;
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                // Only untextured renderers with a MeshFilter mesh of at least 8 vertices stay
                // visible; all others are disabled.
                if ((mf == null || mesh == null || mesh.vertexCount < 8)
                    || isTextured)
                {
                    r.enabled = false; continue;
                }
                Color c = refm != null && refm.HasProperty("_Color") ? refm.color : Color.gray;
                // Weighted luminance. Color (1, 0.9, 0.2) gives lum 0.85 and a max channel of 1,
                // so it glows; (0.9, 0.1, 0.1) gives lum 0.34 and stays body.
                float lum = c.r * 0.30f + c.g * 0.59f + c.b * 0.11f;
                // Glow = partes CLARAS com um canal forte; o resto fica no corpo translúcido.
                bool isCore = Mathf.Max(c.r, Mathf.Max(c.g, c.b)) > 0.85f && lum > 0.45f;
                Material[] mats = r.sharedMaterials;
                // Every submaterial slot is replaced, so multi-material meshes turn entirely glow
                // or entirely body.
                for (int i = 0; i < mats.Length; i++) mats[i] = isCore ? glowMat : bodyMat;
                r.sharedMaterials = mats;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }

            // The component owns both materials and destroys them in OnDestroy.
            SupremeMirror sm = go.AddComponent<SupremeMirror>();
            sm.bodyMat = bodyMat; sm.glowMat = glowMat;

            // Rastros nas mãos do eco.
            foreach (Transform t2 in go.GetComponentsInChildren<Transform>(true))
            {
                // Trails are added only to transforms with exactly these names; they share the
                // glow material.
                if (t2.name != "HandR" && t2.name != "HandL") continue;
                TrailRenderer tr = t2.gameObject.AddComponent<TrailRenderer>();
                tr.sharedMaterial = glowMat;
                tr.time = 0.25f; tr.widthMultiplier = 0.3f;
                tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                Gradient tg = new Gradient();
                tg.SetKeys(new[] { new GradientColorKey(Color.white, 0f),
                                   new GradientColorKey(glow, 0.4f), new GradientColorKey(glow, 1f) },
                           new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0.35f, 0.4f),
                                   new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = tg;
                tr.minVertexDistance = 0.08f;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }

            sm.owner = owner; sm.srcRoot = srcRoot;
            sm.src = srcRoot.GetComponentsInChildren<Transform>(true);
            // Both arrays come from the same hierarchy, so index i in src and dst refers to the
            // same bone; stripping components and adding trails adds no transforms, which keeps
            // the orders aligned.
            sm.dst = go.GetComponentsInChildren<Transform>(true);
            sm.offset = offset; sm.delay = delay;
            sm.glow = glow; sm.born = Time.time;

            // buffer circular de poses do original
            int n = sm.src.Length;
            // Each slot holds one full local pose, one rotation and position per bone.
            sm.rot = new Quaternion[ Slots][];
            sm.pos = new Vector3[ Slots][];
            for (int i = 0; i < Slots; i++) { sm.rot[i] = new Quaternion[n]; sm.pos[i] = new Vector3[n]; }

            go.transform.localScale = Vector3.zero;
            return sm;
        }

        Fighter owner;
        Transform srcRoot;
        Transform[] src, dst;
        Vector3 offset;
        float delay, born;
        Color glow;
        float moteT, smokeT;
        /// <summary>
        /// Negative means alive; Kill stores the fade-out start time.
        /// </summary>
        float dieAt = -1f;                              // início do fade-out
        Material bodyMat, glowMat;
        const float FadeIn = 0.35f, FadeOut = 0.4f;
        /// <summary>
        /// Frame-based capacity: at 60 fps, 40 slots hold about 0.65 s of history, so a longer
        /// delay falls back to the oldest pose.
        /// </summary>
        const int Slots = 40;   // quadros de pose guardados
        Quaternion[][] rot;
        Vector3[][] pos;
        Vector3[]   rootP = new Vector3[Slots];
        Quaternion[] rootR = new Quaternion[Slots];
        float[] at = new float[Slots];
        /// <summary>
        /// head is the most recently written slot; count is how many slots are valid, up to Slots.
        /// </summary>
        int head, count;

        /// <summary>
        /// Frees the materials built in Create.
        /// </summary>
        void OnDestroy()
        {
            if (bodyMat != null) Destroy(bodyMat);
            if (glowMat != null) Destroy(glowMat);
        }

        /// <summary>
        /// Idempotent, so repeated calls do not restart the fade-out.
        /// </summary>
        public void Kill() { if (dieAt < 0f) dieAt = Time.time; }   // dieAt < 0 significa vivo

        // centro visual do corpo
        public Vector3 Center { get { return transform.position + Vector3.up * 1.1f; } }

        /// <summary>
        /// Runs in LateUpdate so the original's animated pose for this frame has already been
        /// applied when it is recorded.
        /// </summary>
        void LateUpdate()
        {
            if (owner == null || srcRoot == null || !owner.IsAlive) Kill();
            float now = Time.time;
            // Fade-in over 0.35 s from creation.
            float fade = Mathf.Clamp01((now - born) / FadeIn);
            if (dieAt >= 0f)
            {
                // After Kill the fade is scaled down over 0.4 s; killed at 2.0 s, the factor is
                // 0.5 at 2.2 s.
                fade *= 1f - Mathf.Clamp01((now - dieAt) / FadeOut);
                if (now - dieAt >= FadeOut) { Destroy(gameObject); return; }
            }
            // A lost source still gets its fade-out above but skips pose work.
            if (srcRoot == null) return;

            // grava a pose atual do original no buffer
            bool ok = src != null && dst != null && src.Length == dst.Length;
            if (ok)
            {
                // Advance first, then write, so head always points at the newest entry.
                head = (head + 1) % Slots; if (count < Slots) count++;
                at[head] = now;
                rootP[head] = srcRoot.position; rootR[head] = srcRoot.rotation;
                Quaternion[] pr = rot[head]; Vector3[] pp = pos[head];
                for (int i = 0; i < src.Length; i++)
                {
                    Transform t = src[i];
                    if (t == null) continue;
                    pr[i] = t.localRotation; pp[i] = t.localPosition;
                }
            }
            // amostra com atraso: a pose mais recente que já tem `delay` segundos
            // (ou a mais antiga guardada)
            int rd = head;
            // Walks from newest to oldest and stops at the first pose at least delay seconds old;
            // if none qualifies, rd is left on the oldest stored slot.
            for (int i = 0; i < count; i++)
            {
                int idx = (head - i + Slots) % Slots; rd = idx;
                if (now - at[idx] >= delay) break;
            }
            // âncora do eco = pose ATRASADA do original, deslocada pelo offset
            // nos eixos lateral/vertical/frontal dela
            Quaternion echoRot = count > 0 ? rootR[rd] : srcRoot.rotation;
            Vector3 echoBase = count > 0 ? rootP[rd] : srcRoot.position;
            // The flattened forward falls back to world forward when the source faces nearly
            // straight up or down.
            Vector3 bf = Combat.Flat(echoRot * Vector3.forward);
            if (bf.sqrMagnitude < 0.01f) bf = Vector3.forward;
            bf.Normalize();
            // Cross(up, forward) is the rightward axis, so offset.x moves sideways, y moves along
            // world up and z moves along the delayed facing.
            Vector3 lat = Vector3.Cross(Vector3.up, bf);
            transform.position = echoBase + lat * offset.x + Vector3.up * offset.y + bf * offset.z;
            transform.rotation = echoRot;
            // Smoothstep of the fade drives the echo's scale, so it grows in and shrinks out
            // rather than changing transparency alone.
            transform.localScale = srcRoot.lossyScale * Mathf.SmoothStep(0f, 1f, fade);

            // aplica a pose (bone 0 = root, posicionado acima)
            if (ok && count > 0)
            {
                Quaternion[] pr = rot[rd]; Vector3[] pp = pos[rd];
                // Starts at 1 because index 0 is the root, already placed by the anchor above.
                for (int i = 1; i < dst.Length; i++)
                {
                    Transform t = dst[i];
                    if (t == null) continue;
                    t.localRotation = pr[i]; t.localPosition = pp[i];
                }
            }

            // cristal: corpo translúcido + emissão pulsante
            float pulse = 0.82f + 0.18f * Mathf.Sin(now * 5.3f) + 0.06f * Mathf.Sin(now * 13.7f);
            // pulse ranges from about 0.58 to 1.06, so body alpha peaks near 0.45.
            if (bodyMat != null)
                bodyMat.color = new Color(
                    Mathf.Lerp(glow.r, 0.25f, 0.45f), Mathf.Lerp(glow.g, 0.1f, 0.45f),
                    Mathf.Lerp(glow.b, 0.5f, 0.3f), 0.42f * pulse * fade);          // corpo escuro saturado, só presença
            // glow = cor do alter puxada para o branco
            if (glowMat != null)
                glowMat.color = new Color(
                    Mathf.Lerp(glow.r, 1f, FadeIn), Mathf.Lerp(glow.g, 1f, 0.3f),
                    Mathf.Lerp(glow.b, 1f, 0.3f), 0.95f * fade);

            // fumaça que nasce nos pés do eco e sobe
            smokeT -= Time.deltaTime;
            // At most one puff per frame every 0.05 s, and none while the echo is mostly faded.
            if (smokeT <= 0f && fade > 0.3f)
            {
                smokeT = 0.05f;
                using (NetSync.Local())
                {
                    Vector2 q = UnityEngine.Random.insideUnitCircle * 0.55f;
                    Fx.Mote(transform.position + new Vector3(q.x, 0.1f, q.y),       // nasce nos pés
                            new Vector3(q.x * 0.6f, UnityEngine.Random.Range(0.8f, 1.8f), q.y * 0.6f),  // abre na horizontal + sobe
                            new Color(0.25f, 0.1f, 0.45f, 0.8f),    // nasce roxa escura
                            new Color(glow.r, glow.g, glow.b, 0f),  // morre fundindo na cor do alter
                            UnityEngine.Random.Range(0.14f, 0.24f), 0.8f, -0.3f);
                }
            }
            // faíscas do alter espalhadas pelo corpo do eco
            moteT -= Time.deltaTime;
            // Same cadence as the smoke, with a separate timer.
            if (moteT <= 0f && fade > 0.3f)
            {
                moteT = 0.05f;
                using (NetSync.Local())
                {
                    Fx.Mote(transform.position
                          + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(0.3f, 1.9f), UnityEngine.Random.Range(-0.4f, 0.4f)),
                            new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(0.6f, 1.6f), UnityEngine.Random.Range(-0.3f, 0.3f)),
                            glow, new Color(glow.r, glow.g, glow.b, 0f),
                            UnityEngine.Random.Range(0.06f, 0.12f), 0.6f, -0.4f);
                }
            }
        }
    }

    /// <summary>
    /// Animates a fan of card transforms with sway and pulsing glows, plus optional rotating spark
    /// and halo rings built by Setup.
    /// </summary>
    public class TarotFanFx : MonoBehaviour
    {
        /// <summary>
        /// Filled by the caller before Setup; entries added later are not animated because they
        /// have no stored rest values.
        /// </summary>
        public readonly List<Transform> cards = new List<Transform>();
        public readonly List<Transform> glows = new List<Transform>();
        readonly List<Quaternion> baseRot = new List<Quaternion>();
        readonly List<Vector3> basePos = new List<Vector3>();
        readonly List<Vector3> glowScale = new List<Vector3>();
        Transform orbit, halo;
        int grade;
        float t;

        public void Setup(int g, Color fx, bool golden)
        {
            // Ouros fixa o grau em 3: faíscas, sem halo.
            grade    = golden ? 3 : g;
            t        = UnityEngine.Random.value * 10f;     // fase inicial aleatória (cartas não batem sincronizadas)
            // Rest poses are captured once; Update always applies sway and lift relative to these.
            foreach (Transform c in cards) { baseRot.Add(c.localRotation); basePos.Add(c.localPosition); }
            foreach (Transform gl in glows) glowScale.Add(gl.localScale);
            Color bright = Color.Lerp(fx, Color.white, 0.4f);
            // Dois anéis pequenos em cima das cartas: 6 faíscas e 14 traços do halo.
            if (grade >= 3)
            {
                orbit = VoxelFactory.Pivot(transform, new Vector3(0f, 0.14f, 0f), "Faiscas");
                for (int i = 0; i < 6; i++)
                {
                    // Six sparks at 60° steps on a 0.2 radius, alternating larger bright and
                    // smaller base-colored.
                    float ang = i * Mathf.PI / 3f;
                    VoxelFactory.Cube(orbit, new Vector3(Mathf.Cos(ang) * 0.2f, Mathf.Sin(ang) * 0.2f, 0.02f),
                                      Vector3.one * (i % 2 == 0 ? 0.018f : 0.012f), i % 2 == 0 ? bright : fx,
                                      emissive: true, shadows: false, collider: false).transform.localRotation = Quaternion.Euler(0, 0, 45);
                }
            }
            if (grade >= 4 && !golden)   // grade 4 sem ouros: halo por cima do deck
            {
                halo = VoxelFactory.Pivot(transform, new Vector3(0f, 0.15f, 0.03f), "Halo");
                for (int i = 0; i < 14; i++)
                {
                    // Fourteen dashes on a 0.15 radius, each turned 90° past its angle so it lies
                    // tangent to the ring.
                    float ang = i * Mathf.PI * 2f / 14f;
                    VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(ang) * 0.15f, Mathf.Sin(ang) * 0.15f, 0f), new Vector3(0.022f, 0.008f, 0.004f),
                                      i % 2 == 0 ? bright : fx, emissive: true, shadows: false, collider: false).transform.localRotation = Quaternion.Euler(0, 0, ang * Mathf.Rad2Deg + 90f);
                }
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Bounded by both lists, so null or extra cards cannot index past the captured rest
            // values.
            for (int i = 0; i < cards.Count && i < baseRot.Count; i++)
            {
                Transform c = cards[i]; if (c == null) continue;
                float sway = Mathf.Sin(t * 1.6f + i * 0.9f) * 2.2f;          // leque balançando
                c.localRotation = baseRot[i] * Quaternion.Euler(0f, 0f, sway);
                // Only the last card lifts, between 0.013 and 0.037, and moves back along -z by
                // 60% of that.
                float lift = (grade >= 4 && i == cards.Count - 1) ? 0.025f + Mathf.Sin(t * 2.2f) * 0.012f : 0f;
                // no grau 4 a carta da frente sobe e desce
                c.localPosition = basePos[i] + new Vector3(0f, lift, -lift * 0.6f);
            }
            // glows pulsam (aura respirando)
            float pulse = 1f + Mathf.Sin(t * 3.1f) * 0.12f;
            // Each glow scales around its rest size by ±12%, with a 0, 0.02 or 0.04 offset cycling
            // by index.
            for (int i = 0; i < glows.Count && i < glowScale.Count; i++) if (glows[i] != null) glows[i].localScale = glowScale[i] * (pulse + (i % 3) * 0.02f);
            // Rings rotate continuously in local z: sparks at 70°/s, the halo at -25°/s.
            if (orbit != null) orbit.localRotation = Quaternion.Euler(0f, 0f, t * 70f);
            if (halo  != null) halo.localRotation  = Quaternion.Euler(0f, 0f, -t * 25f);   // gira no sentido oposto ao orbit
        }
    }
}
