/*
 * Builds and animates the corrupted look of a boss fighter. Init measures the body's real height
 * from the model's enabled renderers, recolors eye and glow meshes, moves body meshes onto
 * crack-shader materials, attaches crystal spike clusters to the torso, head and arms, adds rising
 * smoke, and records the prefab aura's base numbers. Each LateUpdate then plays a
 * rise-from-the-ground intro if the intro began recently. It switches to the second phase once HP
 * falls below half and grows the spikes. It eases the crack value toward its phase target, feeds
 * root-space materials the root's world-to-local matrix, and turns the halos toward the main
 * camera. Materials it creates are destroyed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Look do chefe corrompido. O corpo usa um shader próprio de rachaduras; _Crack vai de 0.12
    /// a 0.75 na segunda fase. Por cima: espigões e aglomerados cristalinos crescem do corpo,
    /// fumaça escura na base, olhos e auréolas brilhando voltados pra câmera.
    /// </summary>
    public class CorruptBossLook : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; LateUpdate destroys this component while the fighter, its model or the
        /// model root is missing, so Init must run before the first LateUpdate.
        /// </summary>
        Fighter f;
        CharacterModel m;
        /// <summary>
        /// Only the owner applies and clears the roar pose in phase two.
        /// </summary>
        bool owner;

        /// <summary>
        /// Body height in the fighter's local units (world height divided by the fighter's y
        /// scale); 3 until Init measures it.
        /// </summary>
        float localH = 3f;
        /// <summary>
        /// crack is eased every frame; crackShown is the last value sent to the materials, and its
        /// start of -1 forces a push on the first LateUpdate.
        /// </summary>
        float crack = 0.12f, crackShown = -1f;

        /// <summary>
        /// Every body material made by NewBody, updated with _Crack and destroyed in OnDestroy;
        /// rootMats is the subset that also receives _RootW2L.
        /// </summary>
        readonly List<Material> mats = new List<Material>();
        readonly List<Material> rootMats = new List<Material>();
        Material crystMat;                       // material de todos os espigões/aglomerados

        readonly List<Transform> growths = new List<Transform>();   // espigões visíveis o tempo todo
        /// <summary>
        /// Each entry holds the full local scale of the spike at the same index in growths;
        /// LateUpdate relies on the two lists staying index-aligned, as with extras and extraScale.
        /// </summary>
        readonly List<Vector3> growthScale = new List<Vector3>();
        readonly List<Transform> extras = new List<Transform>();    // só na segunda fase
        readonly List<Vector3> extraScale = new List<Vector3>();
        float p2t = -1f;                  // -1 = fase 1; 0..1 = crescendo (0.9s)

        readonly List<Transform> halos = new List<Transform>();     // auréola e olhos, orientados pra câmera

        ParticleSystem aura, smoke;     // aura da prefab (aura do vazio) e fumaça, criada aqui
        /// <summary>
        /// Base emission rates and light intensity recorded at setup, so phase two multiplies from
        /// the originals.
        /// </summary>
        float auraRate, smokeRate;
        float auraLight0;
        Light auraLight;

        bool dead;
        bool phase2;

        /// <summary>
        /// Seconds alive since the first LateUpdate; only used to stop waiting for the intro after
        /// 1.5s.
        /// </summary>
        float age;
        const float RiseTime = 1.3f;
        /// <summary>
        /// -1 when no rise is running, otherwise seconds elapsed in the rise; root0 is the root
        /// position to restore and roarT the seconds left on the roar pose.
        /// </summary>
        float riseT = -1f;
        Vector3 root0;
        bool riseChecked;
        float roarT;

        public bool Phase2 => phase2;

        /// <summary>Altura real em mundo.</summary>
        public float Height => localH * (f != null ? f.transform.lossyScale.y : 1f);

        public void Init(Fighter fighter, bool isOwner)
        {
            f = fighter;
            m = fighter.model;
            owner = isOwner;

            // altura do look = altura real do corpo, medida nos renderers ligados do modelo,
            // antes de este look criar qualquer coisa.
            var b = default(Bounds);
            // Bounds of all enabled renderers are merged into one box, measured before this look
            // adds spikes, halos or smoke.
            bool any = false;
            if (m.renderers != null)
            {
                foreach (var r in m.renderers)
                {
                    if (r == null || !r.enabled) continue;
                    if (!any) { b = r.bounds; any = true; }
                    else b.Encapsulate(r.bounds);
                }
            }
            // Example: enabled renderers spanning 4.2 units give 4.2; a 0.3 span is raised to 0.5;
            // no enabled renderer gives 3.
            float hReal = any ? Mathf.Max(0.5f, b.size.y) : 3f;
            // With hReal 4.2 and a fighter y scale of 1.4, localH is 3.
            localH = hReal / Mathf.Max(0.01f, f.transform.lossyScale.y);   // altura local, do jeito que crescem os espigões/fumaça

            var cm = CorruptVfx.CrystalMat;
            // A separate material instance, so raising _Glow in phase two affects only this boss's
            // crystals.
            crystMat = new Material(cm) { hideFlags = HideFlags.HideAndDontSave };

            // Growths must run after Glows, because it adds fallback head halos only when Glows
            // found no eyes.
            Glows();
            Body();
            Growths(hReal);
            Smoke();

            // aura do vazio: já é um filho na prefab do chefe (AuraDoVazio) — só anotar os
            // números dela, pra segunda fase reusar o mesmo objeto em vez de criar outro.
            var auraT = f.transform.Find("AuraDoVazio");
            // Without an AuraDoVazio child, aura and auraLight stay null and phase two skips them.
            if (auraT != null)
            {
                aura = auraT.GetComponent<ParticleSystem>();
                if (aura != null) auraRate = aura.emission.rateOverTime.constant;
                auraLight = auraT.GetComponent<Light>();
                if (auraLight != null) auraLight0 = auraLight.intensity;
            }
        }

        // ---------------------------------------------------------------- olhos e brilhos
        void Glows()
        {
            // Only mesh renderers whose material uses the unlit base shader are treated as eyes or
            // glows.
            if (m.renderers == null) return;
            var unlit = VoxelFactory.UnlitBase.shader;
            foreach (var r in m.renderers)
            {
                if (!(r is MeshRenderer)) continue;
                var sm = r.sharedMaterial;
                if (sm == null || sm.shader != unlit) continue;

                // Unlit meshes under the head count as eyes and get the eye color plus, for the
                // first four, a halo 4.5 times their largest world axis (scale 0.1 gives 0.45);
                // other glows are tinted 65% toward purple.
                bool eye = m.head != null && r.transform.IsChildOf(m.head);
                if (eye)
                {
                    r.sharedMaterial = VoxelFactory.Unlit(CorruptVfx.EyeCol);
                    if (halos.Count < 4)
                    {
                        var s = r.transform.lossyScale;
                        AddHalo(r.transform.parent, r.transform.position,
                            Mathf.Max(s.x, Mathf.Max(s.y, s.z)) * 4.5f);
                    }
                }
                else r.sharedMaterial = VoxelFactory.Unlit(Color.Lerp(sm.color, CorruptVfx.Purple, 0.65f));
            }
        }

        /// <summary>
        /// Places a glow sprite under parent at a world position; dividing by the parent's x scale
        /// only (0.45 world under scale 1.5 gives 0.3 local) matches the world size when that scale
        /// is uniform.
        /// </summary>
        void AddHalo(Transform parent, Vector3 worldPos, float worldSize)
        {
            if (parent == null) return;
            var s = CorruptVfxPieces.Glow(parent, "BrilhoDoOlho", new Color(0.92f, 0.45f, 1f, 0.9f), 1f);
            s.transform.position = worldPos;
            s.transform.localScale = Vector3.one * (worldSize / Mathf.Max(0.0001f, parent.lossyScale.x));
            halos.Add(s.transform);
        }

        // ---------------------------------------------------------------- corpo corrompido
        Material NewBody(bool vc, Color tint, bool rootSpace)
        {
            var sh = CorruptVfx.BodyShader;
            // Returns null when no body shader is available; every caller checks before assigning.
            if (sh == null) return null;
            var mt = new Material(sh) { hideFlags = HideFlags.HideAndDontSave, name = "CorpoCorrupto" };
            // Vertex-colored materials get a white tint so the vertex colors show unchanged;
            // others take the source color with full alpha.
            mt.SetColor("_Tint", vc ? Color.white : new Color(tint.r, tint.g, tint.b, 1f));
            mt.SetColor("_Color", new Color(tint.r, tint.g, tint.b, 0f));
            mt.SetFloat("_UseVC", vc ? 1f : 0f);
            mt.SetFloat("_Space", rootSpace ? 1f : 0f);
            // Starts at the current crack value so a late-created material matches the others.
            mt.SetFloat("_Crack", crack);
            // _Lite is 1 when the effects level is zero or below.
            mt.SetFloat("_Lite", CorruptVfx.Level <= 0 ? 1f : 0f);
            mats.Add(mt);
            if (rootSpace) rootMats.Add(mt);
            return mt;
        }

        void Body()
        {
            // Without the body shader, every body renderer keeps its original material.
            if (m.renderers == null || CorruptVfx.BodyShader == null) return;

            // o material esculpido usa cor por vértice e espaço-objeto; os cubos coloridos usam
            // o espaço da raiz do modelo (_RootW2L, atualizado no LateUpdate).
            var sculpt = Sculpt.Mat();
            var unlit = VoxelFactory.UnlitBase.shader;
            Material bodyMat = null;
            var partMat = new Dictionary<Material, Material>();   // um material por material de origem, não um por Renderer

            foreach (var r in m.renderers)
            {
                if (!(r is MeshRenderer)) continue;
                var sm = r.sharedMaterial;
                if (sm == null || sm.shader == unlit) continue;   // olhos/brilhos (já tratados em Glows)

                // All sculpted renderers share one lazily created material; if creation fails they
                // keep their own.
                if (sm == sculpt) { bodyMat ??= NewBody(true, Color.white, false); if (bodyMat != null) r.sharedMaterial = bodyMat; continue; }

                var mf = r.GetComponent<MeshFilter>();
                // Only voxel cube meshes whose material has _Color are converted; any other
                // renderer is left untouched.
                if (mf == null || mf.sharedMesh != VoxelFactory.CubeMesh || !sm.HasProperty("_Color")) continue;

                // A null result is also cached, so NewBody is not retried for the same source
                // material.
                if (!partMat.TryGetValue(sm, out var pm)) { pm = NewBody(false, sm.color, true); partMat[sm] = pm; }
                if (pm != null) r.sharedMaterial = pm;
            }
        }

        /// <summary>
        /// Merges bounds of direct children only, not deeper descendants; returns false for a null
        /// pivot or when no child qualifies.
        /// </summary>
        static bool PartBounds(Transform pivot, out Bounds b)
        {
            b = default;
            if (pivot == null) return false;
            bool any = false;
            for (int i = 0; i < pivot.childCount; i++)
            {
                var r = pivot.GetChild(i).GetComponent<Renderer>();
                if (r == null || !r.enabled || r is SpriteRenderer) continue;   // sprites (auréolas) não contam
                if (!any) { b = r.bounds; any = true; }
                else b.Encapsulate(r.bounds);
            }
            return any;
        }

        // ---------------------------------------------------------------- os espigões
        /// <summary>
        /// Um espigão cristalino preso ao osso (parent), pra girar junto com o membro/cabeça.
        /// Os extras nascem escondidos e só crescem na segunda fase.
        /// </summary>
        void Spike(Transform parent, Vector3 pos, Vector3 dir, float h, bool extra)
        {
            var go = new GameObject("CristalCorrupto");
            go.transform.SetParent(parent, false);
            // Sunk 18% of its height back along dir so the base sits inside the surface.
            go.transform.position = pos - dir * h * 0.18f;
            // Aims the spike's up axis along dir, then spins it randomly about that axis so
            // clusters look different.
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, dir) * Quaternion.Euler(0f, Random.value * 360f, 0f);
            float ls = Mathf.Max(0.0001f, parent.lossyScale.x);
            // Example: h 0.45 under a parent scale of 1.5 gives local scale (0.24, 0.3, 0.24).
            var localS = new Vector3(0.8f, 1f, 0.8f) * (h / ls);

            go.AddComponent<MeshFilter>().sharedMesh = CorruptVfx.SpikeMesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = crystMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;

            // Extras start at zero scale and inactive until StartPhase2 reveals them and
            // LateUpdate grows them.
            if (extra) { go.transform.localScale = Vector3.zero; go.SetActive(false); extras.Add(go.transform); extraScale.Add(localS); }
            else { go.transform.localScale = localS; growths.Add(go.transform); growthScale.Add(localS); }
        }

        void Cluster(Transform parent, Vector3 pos, Vector3 dir, float h, Vector3 tangent, bool extra)
        {
            // Clusters shorter than 0.02 or without a bone are skipped.
            if (parent == null || h < 0.02f) return;
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up;
            var t = Vector3.ProjectOnPlane(tangent, dir);
            // If tangent is parallel to dir, a vector perpendicular to dir is built from the world
            // right axis instead.
            t = t.sqrMagnitude > 0.0001f ? t.normalized : Vector3.Cross(dir, Vector3.right).normalized;
            // b is perpendicular to both dir and t; the side spikes are tilted about it.
            var b = Vector3.Cross(dir, t);

            Spike(parent, pos, dir, h, extra);
            // Two smaller side spikes (55% and 45% of h) sit on either side along t and lean apart
            // by -28 and +24 degrees.
            Spike(parent, pos + t * h * 0.28f - dir * h * 0.08f, Quaternion.AngleAxis(-28f, b) * dir, h * 0.55f, extra);
            Spike(parent, pos - t * h * 0.24f - dir * h * 0.06f, Quaternion.AngleAxis(24f, b) * dir, h * 0.45f, extra);
        }

        void Growths(float H)
        {
            // Spike placement uses the model root's horizontal facing, falling back to world
            // forward when it is nearly vertical.
            var fwd = Combat.Flat(m.root.forward);
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            var right = Vector3.Cross(Vector3.up, fwd);
            var up = Vector3.up;
            // Main spike length is 15% of body height: H 4 gives 0.6.
            float len = H * 0.15f;
            bool qb = true;

            if (PartBounds(m.torso, out var tb))
            {
                var c = tb.center; var e = tb.extents;
                // Half-depth of the torso box along the flat forward axis: facing (0,0,1) with e.z
                // 0.5 gives 0.5.
                float dFwd = Mathf.Abs(fwd.x) * e.x + Mathf.Abs(fwd.z) * e.z;
                float dRight = Mathf.Abs(right.x) * e.x + Mathf.Abs(right.z) * e.z;
                float dUp = e.y;
                // qb holds when the torso is no more than 1.15 times as deep as it is tall: dUp 1
                // with dFwd 1.1 gives true, with 1.3 gives false.
                qb = dFwd <= dUp * 1.15f;

                if (qb)
                {
                    // Clusters on the back and upper sides; the last three of the seven are
                    // phase-two extras.
                    Cluster(m.torso, c - fwd * dFwd * 0.8f + up * dUp * 0.55f, -fwd * 0.85f + up * 0.55f, len, right, false);
                    Cluster(m.torso, c - fwd * dFwd * 0.85f, -fwd + up * 0.25f, len * 0.8f, right, false);
                    Cluster(m.torso, c + right * dRight * 0.8f + up * dUp * 0.8f - fwd * dFwd * 0.2f, right * 0.6f + up * 0.8f - fwd * 0.2f, len * 0.7f, fwd, false);
                    Cluster(m.torso, c - right * dRight * 0.8f + up * dUp * 0.8f - fwd * dFwd * 0.2f, -right * 0.6f + up * 0.8f - fwd * 0.2f, len * 0.7f, fwd, false);
                    Cluster(m.torso, c - fwd * dFwd * 0.85f - up * dUp * 0.45f, -fwd + up * 0.1f, len * 0.75f, right, true);
                    Cluster(m.torso, c + right * dRight * 0.9f + up * dUp * 0.35f - fwd * dFwd * 0.4f, right + up * 0.3f - fwd * 0.3f, len * 0.55f, fwd, true);
                    Cluster(m.torso, c - right * dRight * 0.9f + up * dUp * 0.35f - fwd * dFwd * 0.4f, -right + up * 0.3f - fwd * 0.3f, len * 0.55f, fwd, true);
                }
                else
                {
                    // For a deep torso the clusters run along the top as a ridge and down the
                    // sides; the last three are extras.
                    Cluster(m.torso, c + up * dUp * 0.85f + fwd * dFwd * 0.5f, up - fwd * 0.35f, len * 0.85f, right, false);
                    Cluster(m.torso, c + up * dUp * 0.9f + fwd * dFwd * 0.05f, up - fwd * 0.3f, len, right, false);
                    Cluster(m.torso, c + up * dUp * 0.85f - fwd * dFwd * 0.4f, up - fwd * 0.4f, len * 0.8f, right, false);
                    Cluster(m.torso, c + right * dRight * 0.85f + up * dUp * 0.4f, right * 0.8f + up * 0.6f, len * 0.55f, fwd, false);
                    Cluster(m.torso, c - right * dRight * 0.85f + up * dUp * 0.4f, -right * 0.8f + up * 0.6f, len * 0.55f, fwd, false);
                    Cluster(m.torso, c + up * dUp * 0.7f - fwd * dFwd * 0.8f, up * 0.6f - fwd, len * 0.7f, right, true);
                    Cluster(m.torso, c + right * dRight * 0.9f - fwd * dFwd * 0.3f, right + up * 0.4f, len * 0.5f, fwd, true);
                    Cluster(m.torso, c - right * dRight * 0.9f - fwd * dFwd * 0.3f, -right + up * 0.4f, len * 0.5f, fwd, true);
                }
            }

            if (PartBounds(m.head, out var hb))
            {
                var c = hb.center; var e = hb.extents;
                float dFwd = Mathf.Abs(fwd.x) * e.x + Mathf.Abs(fwd.z) * e.z;
                float dRight = Mathf.Abs(right.x) * e.x + Mathf.Abs(right.z) * e.z;

                Cluster(m.head, c + up * e.y * 0.85f - fwd * dFwd * 0.3f, up * 0.9f - fwd * 0.45f, len * 0.5f, right, false);
                Cluster(m.head, c + up * e.y * 0.6f + right * dRight * 0.7f, right * 0.6f + up * 0.8f, len * 0.38f, fwd, true);
                Cluster(m.head, c + up * e.y * 0.6f - right * dRight * 0.7f, -right * 0.6f + up * 0.8f, len * 0.38f, fwd, true);

                if (halos.Count == 0)   // nenhum olho achado em Glows: põe dois brilhos na frente da cabeça
                {
                    // Halo size is half the smaller of head width and height, clamped to 2–7% of
                    // H: H 4 gives 0.08..0.28, and dRight 0.3 with e.y 0.4 gives 0.15.
                    float s = Mathf.Clamp(Mathf.Min(dRight, e.y) * 0.5f, H * 0.02f, H * 0.07f);
                    AddHalo(m.head, c + fwd * dFwd * 0.95f + up * e.y * 0.15f + right * dRight * 0.35f, s);
                    AddHalo(m.head, c + fwd * dFwd * 0.95f + up * e.y * 0.15f - right * dRight * 0.35f, s);
                }
            }

            // Arm clusters are added only when qb holds.
            if (qb)
            {
                // The sign pushes each arm's cluster outward to its own side.
                foreach (var ar in new[] { (m.armR, 1f), (m.armL, -1f) })
                {
                    if (!PartBounds(ar.Item1, out var ab)) continue;
                    var e = ab.extents;
                    float dRight = Mathf.Abs(right.x) * e.x + Mathf.Abs(right.z) * e.z;
                    Cluster(ar.Item1, ab.center + right * ar.Item2 * dRight * 0.9f + up * e.y * 0.2f, right * ar.Item2 + up * 0.3f, len * 0.35f, fwd, false);
                }
            }
        }

        // ---------------------------------------------------------------- fumaça da base
        void Smoke()
        {
            // At effects level zero or below no smoke is made; smoke stays null and phase two
            // skips it.
            if (CorruptVfx.Level <= 0) return;

            var go = new GameObject("FumacaDoVazio");
            go.transform.SetParent(f.transform, false);
            go.transform.localPosition = Vector3.up * localH * 0.12f;
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared first, since Unity refuses main.duration changes while the
            // system plays.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.loop = true; main.duration = 5f; main.playOnAwake = false;
            // World simulation leaves puffs behind as the boss moves; hierarchy scaling follows
            // the fighter's scale.
            main.simulationSpace = ParticleSystemSimulationSpace.World; main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.4f, 2.4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.7f);
            // Sizes follow body height: localH 3 gives 0.48 to 0.9.
            main.startSize = new ParticleSystem.MinMaxCurve(localH * 0.16f, localH * 0.3f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.1f, 0.02f, 0.18f, 0.55f), new Color(0.24f, 0.07f, 0.38f, 0.45f));   // roxo escuro
            main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.04f);   // sobe devagar
            main.maxParticles = CorruptVfx.Level >= 2 ? 120 : 45;
            var em = ps.emission;
            // Scaled by the particle preference and stored so phase two can raise it from this
            // base.
            smokeRate = 9f * GfxPrefs.ParticleScale;
            em.rateOverTime = smokeRate;
            // Emits extra puffs per unit moved on top of the time-based rate.
            em.rateOverDistance = 1.2f * GfxPrefs.ParticleScale;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = localH * 0.25f; shape.rotation = new Vector3(90f, 0f, 0f);

            var col = ps.colorOverLifetime;   // fade in/out por cima do startColor
            col.enabled = true;
            var g = new Gradient();
            // Alpha fades in by 20% of the lifetime, drops to 0.6 at 65% and reaches zero at the
            // end.
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.7f, 0.5f, 1f), 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0.6f, 0.65f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            var so = ps.sizeOverLifetime;   // cresce devagar ao subir
            so.enabled = true;
            // Each particle's size grows linearly from 0.6 to 1.5 times its start size.
            so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));

            var r = ps.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = CorruptVfx.SoftDarkMat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
            ps.Play();
            smoke = ps;
        }

        // ---------------------------------------------------------------- fase 2: "FÚRIA DO VAZIO"
        void StartPhase2()
        {
            // Runs once: LateUpdate calls it only while phase2 is false.
            phase2 = true;
            p2t = 0f;

            // Extras are shown at zero scale; LateUpdate then grows them over 0.9s.
            foreach (var t in extras) if (t != null) t.gameObject.SetActive(true);
            // Aura and smoke rates and light intensity are multiplied from recorded bases; the
            // light range is scaled from its current value.
            if (aura != null) { var em = aura.emission; em.rateOverTime = auraRate * 1.8f; }
            if (auraLight != null) { auraLight.intensity = auraLight0 * 1.7f; auraLight.range *= 1.2f; }
            if (smoke != null) { var em = smoke.emission; em.rateOverTime = smokeRate * 1.7f; }
            if (crystMat != null && crystMat.HasProperty("_Glow")) crystMat.SetFloat("_Glow", 1.9f);

            // Effects are centered at the fighter's feet, with the burst and debris at 55% of the
            // height.
            float H = Height;
            var c = f.transform.position;
            var head = c + Vector3.up * H * 0.55f;

            using (NetSync.Local()) // VFX visuais só
            {
                Fx.Shockwave(c, H * 0.9f, CorruptVfx.Purple, 1.8f);
                Fx.Ring(c, 0.8f, CorruptVfx.Purple, 48, 14f, 0.25f, 0.4f, 0.8f);
                Fx.Burst(head, CorruptVfx.Purple, 30, 11f, 0.16f, 0.9f, 8f, 1f, CorruptVfx.Hot);
                CorruptVfx.Crack(c, H * 0.85f, CorruptVfx.Purple, 6f);
                CorruptVfx.Debris(head, 12, 10f, H * 0.05f, c.y, H * 0.2f);
                Fx.Flash(new Color(0.6f, 0.25f, 1f), 0.22f);
                Fx.Banner("FÚRIA DO VAZIO", "o Chefe Corrupto se enfurece  •  as rachaduras se espalham",
                    CorruptVfx.Purple, 2.4f);
            }
            CorruptVfx.ShakeAt(c, 0.85f, 0.6f, 55f);
            Sfx.Play(Snd.Gong, 0.8f, 0.55f, 0f);
            Sfx.Play(Snd.UltBoom, 0.75f, 0.6f, 0f);

            // grito: pose curta, só pelo dono e só se o chefe não estiver ocupado
            if (owner && !f.Busy)
            {
                f.Pose(new Vector3(-150f, 0f, 60f), new Vector3(-150f, 0f, -60f), new Vector3(-28f, 0f, 0f), 18f);
                // Lets LateUpdate clear the pose after 0.9s.
                roarT = 0.9f;
            }
        }

        /// <summary>
        /// k 0 gives 0, k 1 gives 1 and k 0.5 gives 1.025, so the curve overshoots slightly before
        /// settling at 1.
        /// </summary>
        static float EaseOutBack(float k)
        {
            k = Mathf.Clamp01(k);
            return 1f + 2.2f * Mathf.Pow(k - 1f, 3f) + 1.2f * Mathf.Pow(k - 1f, 2f);
        }

        void LateUpdate()
        {
            // Without a fighter, model or root there is nothing to drive, so the component removes
            // itself.
            if (f == null || m == null || m.root == null) { Destroy(this); return; }

            if (!f.IsAlive)
            {
                // On death, once: restores the root if it was mid-rise, hands the current crack
                // value to the death effect, and stops all further updates.
                if (!dead)
                {
                    dead = true;
                    if (riseT >= 0f) m.root.localPosition = root0;
                    CorruptVfx.BossDeath(f, m, localH, crack);
                }
                return;
            }
            float dt = Time.deltaTime;
            age += dt;

            if (!riseChecked)
            {
                float since = Time.time - CorruptVfx.IntroAt;
                // If the intro began less than RiseTime ago the rise starts from that elapsed
                // time; an intro not yet started keeps waiting until age passes 1.5s.
                if (since >= 0f && since < RiseTime) { riseT = since; root0 = m.root.localPosition; riseChecked = true; }
                else if (age > 1.5f) riseChecked = true;   // já passou do intro — não segura pra sempre
            }
            if (riseT >= 0f)
            {
                riseT += dt;
                float k = Mathf.Clamp01(riseT / RiseTime);
                // Ease-out cubic: k 0.5 gives 0.875.
                float e = 1f - Mathf.Pow(1f - k, 3f);
                // With localH 3 the body starts 3.3 units below its rest position and rises to it.
                m.root.localPosition = root0 + Vector3.down * localH * 1.1f * (1f - e);
                if (k >= 1f) { m.root.localPosition = root0; riseT = -1f; }
            }

            // Phase two cannot begin during the rise, so the rise is never cut short.
            if (!phase2 && riseT < 0f && f.HpFrac < 0.5f) StartPhase2();

            // espigões crescem na segunda fase
            if (p2t >= 0f && p2t < 1f)
            {
                // p2t runs from 0 to 1 over 0.9s.
                p2t = Mathf.Min(1f, p2t + dt / 0.9f);
                float k = EaseOutBack(p2t);
                for (int i = 0; i < growths.Count; i++)
                    if (growths[i] != null) growths[i].localScale = growthScale[i] * (1f + 0.4f * k);
                for (int i = 0; i < extras.Count; i++)
                    if (extras[i] != null) extras[i].localScale = extraScale[i] * Mathf.Max(0f, k);
            }

            if (roarT > 0f)
            {
                roarT -= dt;
                // If the fighter is busy when the roar ends, the pose is left alone.
                if (roarT <= 0f && owner && !f.Busy) f.ClearPose();
            }

            // At 0.8 per second the crack goes from 0.12 to 0.75 in about 0.79s.
            crack = Mathf.MoveTowards(crack, phase2 ? 0.75f : 0.12f, dt * 0.8f);
            // Materials are updated only when the value moved more than 0.004.
            if (Mathf.Abs(crack - crackShown) > 0.004f)
            {
                crackShown = crack;
                foreach (var mt in mats) if (mt != null) mt.SetFloat("_Crack", crack);
            }
            if (rootMats.Count > 0)
            {
                // Sent every frame since the root moves, keeping the cube materials' crack pattern
                // fixed to the body.
                var t = m.root.worldToLocalMatrix;
                foreach (var mt in rootMats) if (mt != null) mt.SetMatrix("_RootW2L", t);
            }

            // Copying the camera's rotation keeps the halos facing it.
            var cam = Camera.main;
            if (cam != null)
                foreach (var t in halos) if (t != null) t.rotation = cam.transform.rotation;
        }

        void OnDestroy()
        {
            // Destroys every body material made here, then the crystal copy, which is not in mats.
            foreach (var mt in mats) if (mt != null) Destroy(mt);
            if (crystMat != null) Destroy(crystMat);
        }
    }
}
