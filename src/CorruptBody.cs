/*
 * Gives a Fighter a corrupted look. Apply adds this component once, and Build maps each model
 * renderer onto shared dark or glowing materials and attaches thin glowing cube strips to the
 * torso, head and arms. Emerge sinks the model root below ground, freezes the fighter and raises
 * it with an ease-out over the given time. Each Update first runs a pulse, at most once per frame
 * across all instances, that recolors the crack and glow materials. It then advances emergence,
 * fires a single death burst, or emits smoke under a per-frame cap that all instances share.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>Aparencia de inimigo corrompido: repinta o corpo em tons escuros e
    /// brilhantes com materiais compartilhados, adiciona rachaduras luminosas que
    /// pulsam, anima a emergencia do chao e solta fumaca enquanto vivo.</summary>
    public class CorruptBody : MonoBehaviour
    {
        public static readonly Color Dark0 = new Color(0.05f, 0.03f, 0.08f);
        public static readonly Color Dark1 = new Color(0.10f, 0.05f, 0.15f);
        public static readonly Color Dark2 = new Color(0.17f, 0.08f, 0.25f);
        public static readonly Color Glow = new Color(0.82f, 0.45f, 1.00f);
        public static readonly Color GlowHot = new Color(1.00f, 0.78f, 1.00f);

        /// <summary>
        /// Created once by EnsureMats and shared by every instance, so the pulse in Update recolors
        /// mCrack and mGlow on all corrupted bodies at once.
        /// </summary>
        static Material mDark0, mDark1, mDark2, mGlow, mHot, mCrack;
        Fighter f;
        /// <summary>
        /// Countdown to the next smoke puff; it starts at 0, so the first living Update may emit at
        /// once.
        /// </summary>
        float smokeT;
        static void EnsureMats()
        {
            // mDark0 stands for all six, since they are created together.
            if (mDark0 != null) return;
            // Each one is a new copy of the factory material, so later color changes affect only
            // these copies.
            mDark0 = new Material(VoxelFactory.Lit(Dark0));
            mDark1 = new Material(VoxelFactory.Lit(Dark1));
            mDark2 = new Material(VoxelFactory.Lit(Dark2));
            mGlow = new Material(VoxelFactory.Unlit(Glow));
            mHot = new Material(VoxelFactory.Unlit(GlowHot));
            mCrack = new Material(VoxelFactory.Unlit(Glow));
        }

        public static CorruptBody Apply(Fighter f, float emerge = 0f)
        {
            // Build runs only when the component is first added, so a repeated Apply can only
            // restart emergence.
            if (f == null || f.model == null) return null;
            CorruptBody cb = f.GetComponent<CorruptBody>();
            if (cb == null) { cb = f.gameObject.AddComponent<CorruptBody>(); cb.Build(f); }
            // A value of 0 or less leaves the body standing as it is.
            if (emerge > 0)
            {
                cb.Emerge(emerge);
            }
            return cb;
        }

        void Build(Fighter f)
        {
            this.f = f;
            EnsureMats();
            CharacterModel m = f.model;
            if (m.renderers != null)
            {
                int k = 0;
                foreach (Renderer r in m.renderers)
                {
                    if (r == null) continue;
                    // A renderer with no material is treated as gray.
                    Color c = r.sharedMaterial != null ? r.sharedMaterial.color : Color.gray;
                    // Luminancia ponderada decide entre os tons escuros.
                    float lum = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f;
                    Material mat;
                    float mx = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
                    // Example: white (1,1,1) has max 1 and luminance 1, so it gets mHot; pure red
                    // (1,0,0) has luminance 0.3, so it gets mGlow.
                    if (mx > 0.9f && lum > 0.7f) mat = mHot;
                    else if (mx > 0.8f) mat = mGlow;
                    else
                    {
                        // The renderer index is multiplied by a large constant and mixed with this
                        // component's hash code, giving a choice of 0, 1 or 2 that stays fixed per
                        // renderer.
                        int v = (int)(((uint)((int)(uint)(k * 2654435761L) ^ GetHashCode()) >> 13) % 3u);
                        // Brighter parts (luminance above 0.45) use only the two lighter darks,
                        // with mDark2 when v is 0; darker parts spread over all three.
                        mat = lum > 0.45f ? (v == 0 ? mDark2 : mDark1) : (v == 0 ? mDark1 : (v == 1 ? mDark0 : mDark2));
                    }
                    r.sharedMaterial = mat;
                    k++;
                }
            }
            // Superficie fissurada: rachaduras luminosas nas partes do corpo.
            Cracks(m.torso, 3);
            Cracks(m.head, 2);
            Cracks(m.armL, 1);
            Cracks(m.armR, 1);
            // Bosses and names that already contain either fragment keep their name unchanged.
            if (!f.isBoss && !f.displayName.Contains("Corrup") && !f.displayName.Contains("Corrom"))
                f.displayName = "Corrupto: " + f.displayName;
        }

        void Cracks(Transform part, int n)
        {
            if (part == null) return;
            Renderer[] rs = part.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) return;
            Bounds b = rs[0].bounds;
            for (int i = 1; i < rs.Length; i++) if (rs[i] != null) b.Encapsulate(rs[i].bounds);
            // Faces come from the model root's axes, not the part's, so cracks sit on the body's
            // front, back or sides and never on top or bottom.
            Vector3 fwd = f.model.root.forward, rt = f.model.root.right;
            Vector3 ext = b.extents;
            // inset is the smallest half-extent, at least 0.15, and scales both the sideways
            // jitter and the crack width.
            float inset = Mathf.Max(0.15f, Mathf.Min(ext.x, Mathf.Min(ext.y, ext.z)));
            for (int i = 0; i < n; i++)
            {
                // A random start plus i moves successive cracks on the same part to different
                // faces.
                int face = (i + Random.Range(0, 4)) % 4;
                Vector3 nrm = face == 0 ? fwd : (face == 1 ? rt : (face == 2 ? -rt : -fwd));
                // Semi-extensao ao longo da normal: o centro da superficie.
                float half = Mathf.Abs(Vector3.Dot(ext, new Vector3(Mathf.Abs(nrm.x), Mathf.Abs(nrm.y), Mathf.Abs(nrm.z))));
                Vector3 side = Vector3.Cross(nrm, Vector3.up).normalized;
                // The 0.01 offset places the strip just outside the surface; it jitters up to 35%
                // of inset sideways and 40% of the half height vertically.
                Vector3 pos = b.center + nrm * (half + 0.01f) + side * Random.Range(-0.35f, 0.35f) * inset + Vector3.up * Random.Range(-0.4f, 0.4f) * ext.y;
                // Example: ext.y 0.5 with a factor of 0.7 gives 0.35; the result is clamped to
                // 0.12..0.9.
                float len = Mathf.Clamp(ext.y * Random.Range(0.5f, 0.9f), 0.12f, 0.9f);
                float wid = Mathf.Clamp(inset * 0.09f, 0.025f, 0.07f);
                // Starts half a length above pos and walks down in three jagged segments.
                Vector3 cur = pos + Vector3.up * len * 0.5f;
                int segs = 3;
                float segLen = len / segs;
                for (int s = 0; s < segs; s++)
                {
                    Vector3 dir = (Vector3.down + side * Random.Range(-0.7f, 0.7f)).normalized;
                    Vector3 cnt = cur + dir * segLen * 0.5f;
                    GameObject ck = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    Object.Destroy(ck.GetComponent<Collider>());
                    ck.name = "RachaduraViva";
                    // Filho do membro animado: a rachadura acompanha a animacao, sem sombra.
                    ck.transform.SetParent(part, true);
                    ck.transform.position = cnt;
                    ck.transform.rotation = Quaternion.LookRotation(nrm, dir);
                    // localScale is set after parenting, so it is relative to the limb; the 1.08
                    // factor overlaps neighbouring segments so the joints show no gaps.
                    ck.transform.localScale = new Vector3(wid, segLen * 1.08f, 0.02f);
                    Renderer rk = ck.GetComponent<Renderer>();
                    rk.sharedMaterial = mCrack;
                    rk.shadowCastingMode = ShadowCastingMode.Off;
                    rk.receiveShadows = false;
                    cur += dir * segLen;
                }
            }
        }

        float emergeT, emergeDur, emergeDepth;
        bool emerging, deadFx;
        /// <summary>
        /// Shared by every instance: the frame already pulsed, and the frame and count for the
        /// smoke budget.
        /// </summary>
        static int pulseFrame = -1;
        static int smokeFrame = -1, smokeThisFrame;

        /// <summary>Afunda o modelo inteiro abaixo do chao, congela o personagem e
        /// o faz subir ao longo de dur segundos, com rachadura, fenda e efeitos.</summary>
        public void Emerge(float dur)
        {
            if (f == null || f.model == null) return;
            // Durations under 0.3 s are raised, so the rise is never divided by a tiny duration.
            emerging = true; emergeT = 0f; emergeDur = Mathf.Max(0.3f, dur);
            // A height of 1.8 is used when the bounds cannot be measured.
            Renderer[] rs = f.model.renderers; float h = 1.8f;
            if (rs != null && rs.Length > 0 && rs[0] != null)
            {
                Bounds b = rs[0].bounds;
                foreach (Renderer r2 in rs) if (r2 != null) b.Encapsulate(r2.bounds);
                // Height is at least 1, so the sink depth is at least 1.3.
                h = Mathf.Max(1f, b.size.y);
                // Afunda a altura inteira mais uma margem, so assim some.
                emergeDepth = h + 0.3f;
            }
            else { emergeDepth = h + 0.3f; }
            // Invulnerability is extended to cover the whole rise and never shortened.
            f.frozen = true; f.invuln = Mathf.Max(f.invuln, emergeDur);
            // Only the model root moves, so the Fighter's own transform stays where it is.
            f.model.root.localPosition = new Vector3(0f, -emergeDepth, 0f);
            Vector3 p = transform.position;
            // Effect sizes follow the height within clamps. Example: h 1.8 gives a crack of 1.44
            // and a rift of 2.34 by 1.08.
            CorruptVfx.Crack(p, Mathf.Clamp(h * 0.8f, 1f, 2.4f), CorruptVfx.Purple, emergeDur + 2.5f);
            CorruptVfx.Rift(p, Mathf.Clamp(h * 1.3f, 1.6f, 3.4f), Mathf.Clamp(h * 0.6f, 0.8f, 1.6f),
                0.15f, emergeDur * 0.6f, 0.35f, CorruptVfx.Purple);
            Fx.Burst(p + Vector3.up * 0.2f, Dark1, 10, 3f, 0.16f, 0.7f, 2f, 0.5f);
            Sfx.Play(Snd.DarkMagic, 0.3f, Random.Range(1.1f, 1.35f), 0.06f);
        }

        void Update()
        {
            // The component removes itself once its Fighter is gone.
            if (f == null) { Destroy(this); return; }
            float dt = Time.deltaTime;
            // Um pulso por quadro, compartilhado entre todos os corpos corrompidos.
            if (pulseFrame != Time.frameCount)
            {
                pulseFrame = Time.frameCount;
                float t = Time.time;
                // sin^6 gives a short sharp peak about every 2 s over a 0.55 base, with a slow
                // 0.08 wobble, so pulse ranges from about 0.47 to 1.43.
                float pulse = Mathf.Pow(Mathf.Max(0f, Mathf.Sin(t * 3.1f)), 6f) * 0.8f + 0.55f + Mathf.Sin(t * 1.3f) * 0.08f;
                mCrack.color = Color.Lerp(Dark2, GlowHot, Mathf.Clamp01(pulse * 0.85f));
                mGlow.color = Color.Lerp(Glow * 0.55f, Glow, Mathf.Clamp01(pulse));
            }
            if (emerging)
            {
                emergeT += dt; float u = Mathf.Clamp01(emergeT / emergeDur);
                // Cubic ease-out. Example: u 0.5 gives e 0.875, so 87.5% of the depth is already
                // recovered at half time.
                float e = 1f - (1f - u) * (1f - u) * (1f - u);
                if (f.model != null)
                    f.model.root.localPosition = new Vector3(Mathf.Sin(emergeT * 40f) * 0.03f * (1f - u), -emergeDepth * (1f - e), 0f);
                // The chance scales with frame time, giving about 30 motes per second.
                if (Random.value < dt * 30f) Fx.Mote(transform.position + Random.insideUnitSphere * 0.5f + Vector3.up * 0.1f, Vector3.up * Random.Range(1f, 2.5f), Glow, Dark1, 0.12f, 0.6f, 0f);
                if (u >= 1f)
                {
                    emerging = false;
                    // At the end the root is reset exactly to zero, so no residual shake or offset
                    // remains.
                    if (f.model != null) f.model.root.localPosition = Vector3.zero;
                    f.frozen = false;
                    Fx.Burst(transform.position + Vector3.up * 0.4f, Glow, 10, 5f, 0.1f, 0.5f, 4f, 0.6f);
                }
                // Death and smoke handling wait until the rise ends.
                return;
            }
            if (!f.IsAlive)
            {
                // deadFx makes the death burst fire only once per body.
                if (!deadFx)
                {
                    deadFx = true;
                    Vector3 dp = transform.position + Vector3.up * 0.8f;
                    Fx.Burst(dp, Dark0, 14, 4f, 0.2f, 0.8f, -1f, 0.5f);
                    Fx.Burst(dp, Glow, 8, 5f, 0.08f, 0.5f, 3f, 0.6f);
                }
                return;
            }
            smokeT -= dt;
            if (smokeT > 0f) return;
            smokeT = Random.Range(0.12f, 0.22f);
            Camera cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            // No smoke beyond 30 units from the camera; comparing squared distances avoids a
            // square root.
            if (cam == null || (cam.transform.position - transform.position).sqrMagnitude > 30f * 30f) return;
            // Orcamento de fumaca por quadro conforme a qualidade de particulas.
            if (smokeFrame != Time.frameCount) { smokeFrame = Time.frameCount; smokeThisFrame = 0; }
            // Example: Particles 1 allows 5 puffs per frame across all bodies, and 0 turns smoke
            // off.
            int cap = GfxPrefs.Particles >= 2 ? 10 : GfxPrefs.Particles == 1 ? 5 : 0;
            if (smokeThisFrame >= cap) return;
            smokeThisFrame++;
            Vector3 p = transform.position + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.3f, 1.4f), Random.Range(-0.4f, 0.4f));
            Fx.Mote(p, new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0.6f, 1.2f), Random.Range(-0.2f, 0.2f)), Dark1, Dark0, Random.Range(0.18f, 0.3f), Random.Range(0.6f, 1.0f), 0f);
            // About 40% of puffs add a small hot spark rising from the same point.
            if (Random.value < 0.4f)
                Fx.Mote(p, Vector3.up * Random.Range(1f, 2f), GlowHot, Glow, 0.07f, 0.5f, 0f);
        }

        void OnDestroy()
        {
            // Destruido no meio da emergencia: descongela. Materiais compartilhados ficam.
            if (f != null && emerging) f.frozen = false;
        }
    }
}
