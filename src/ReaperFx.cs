/*
 * Spawns a timed reaper summon at a ground point and plays it through on its own. Create builds
 * the shared voxel meshes and materials once, adds a ReaperFx to a new root, starts a magic
 * circle, and calls Build to assemble the body, tatters, hood, skull, eyes, arms, scythe, aura and
 * smoke. Each frame, Update advances the clock t through Animate, which derives every pose, scale
 * and glow from eased windows of t. Update then fires one-shot bursts guarded by the lit, cut and
 * gone flags. Near the end it detaches the smoke and extends the circle, and after T it destroys
 * the root.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>HABILIDADE "CEIFADOR" — invocação em alvo: um Ceifador totalmente voxelado
    /// sobe pela fumaça, os olhos acendem, a foice gira e um golpe de cima solta uma onda de choque.</summary>
    public class ReaperFx : MonoBehaviour
    {
        /// <summary>
        /// Palette shared by the voxel mesh colour callbacks in EnsureMeshes and by the cubes added
        /// in Build.
        /// </summary>
        static readonly Color Robe = new Color(0.07f, 0.05f, 0.09f), RobeL = new Color(0.15f, 0.1f, 0.19f), Trim = new Color(0.24f, 0.08f, 0.32f), Stitch = new Color(0.5f, 0.07f, 0.14f), Bone = new Color(0.86f, 0.83f, 0.74f);
        /// <summary>
        /// These meshes are static and shared by every instance, so OnDestroy frees only the
        /// per-instance eye and aura meshes.
        /// </summary>
        static Mesh robeMesh, hoodMesh, skullMesh, sleeveMesh;
        static Material eyeMat, auraMat, smokeMat;
        /// <summary>
        /// Deterministic value in [0,1) from an integer, so the hem tears and tatter placement come
        /// out the same on every build; Mathf.Repeat wraps negative sine products into range.
        /// </summary>
        static float Hash01(int i) { return Mathf.Repeat(Mathf.Sin(i * 12.9898f + 3.1f) * 43758.5453f, 1f); }
        static void EnsureMeshes()
        {
            // robeMesh is assigned in the same call as the other meshes and materials, so a
            // non-null robeMesh means the whole set exists.
            if (robeMesh != null) return;
            // Manto: vazado por dentro, barra rasgada.
            var g = new HiVoxel.VG(0.05f, 0.06f);
            // The callback returns a colour for a filled cell or null for an empty one; the two
            // corners bound the region that is sampled.
            g.Fill(new Vector3(-0.8f, -0.5f, -0.7f), new Vector3(0.8f, 1.9f, 0.7f), p =>
            {
                // v is height normalised over 1.85, ang is the angle around the vertical axis, and
                // wav gives seven folds around the robe that drift with height.
                float v = Mathf.Clamp01(p.y / 1.85f), ang = Mathf.Atan2(p.z, p.x), wav = Mathf.Sin(ang * 7f + p.y * 1.5f);
                // The radius narrows from 0.68 at the hem to 0.3 at the top, and the 0.7 exponent
                // front-loads the narrowing; at v=0.5 it is about 0.68-0.38*0.616≈0.446, and the
                // fold ripple fades to nothing at the top.
                float rr = Mathf.Lerp(0.68f, 0.3f, Mathf.Pow(v, 0.7f)) + wav * 0.035f * (1f - v);
                // Dividing z by 0.8 means a cell is inside only while |z| < 0.8*rr, so the
                // cross-section is 80% as deep as it is wide.
                float front = p.z / 0.8f; float ell = Mathf.Sqrt(p.x * p.x + front * front);
                if (ell > rr) return null; // FORA
                // Below y 0.05 the hem angle is mapped to 0..1 and split into 13 cells around the
                // robe, one strip per cell.
                if (p.y < 0.05f) { float sd = ang / (Mathf.PI * 2f) + 0.5f, cell = sd * 13f; int ci = Mathf.FloorToInt(cell); float fr = cell - ci;
                    // Each cell loses 14% at both edges, which leaves gaps between neighbouring
                    // strips.
                    if (fr < 0.14f || fr > 0.86f) return null;
                    // A strip hangs between 0.12 and 0.48 below the hem, chosen per cell, and
                    // tapers toward its edges; at fr=0.14 only 1-0.36*1.5=0.46 of that length
                    // remains.
                    float td = 0.12f + 0.36f * Hash01(ci); if (-p.y > td * (1f - Mathf.Abs(fr - .5f) * 1.5f)) return null; // barra rasgada
                    // Only inside the hem band is the interior cut away, leaving a wall 0.09
                    // thick.
                    if (ell < rr - 0.09f) return null; } // oco por dentro
                Color c = Color.Lerp(Robe, Color.black, 0.3f * (wav * .5f + .5f));
                // Later assignments override earlier ones: trim band between y 0.04 and 0.2, then
                // dashed stitching centred on 0.12, then the dark front seam, then lightening
                // above 1.55.
                if (p.y < 0.2f && p.y > 0.04f) c = Trim;
                if (Mathf.Abs(p.y - 0.12f) < 0.025f && Mathf.Repeat(ang * 9f, 1f) < 0.6f) c = Stitch;
                if (p.z > 0.15f && Mathf.Abs(p.x) < 0.035f && p.y > 0.25f) c = Color.Lerp(Robe, Color.black, 0.5f);
                if (p.y > 1.55f) c = Color.Lerp(c, RobeL, 0.5f);
                return Sculpt.Grain(c, p);
            });
            // Ombros listrados do manto.
            g.Ellipsoid(new Vector3(0f, 1.7f, -0.02f), new Vector3(0.52f, 0.18f, 0.36f), p => { return Sculpt.Grain(Mathf.Repeat(p.x * 6f, 1f) < 0.5f ? RobeL : Robe, p); });
            robeMesh = g.ToMesh("CeifadorManto");
            // Capuz: casca de pano com ponta caída para trás e abertura do rosto.
            var h = new HiVoxel.VG(0.045f, 0.06f);
            h.Ellipsoid(new Vector3(0f, 0.12f, 0f), new Vector3(0.34f, 0.38f, 0.36f), p => { return Sculpt.Grain(p.y > 0.3f ? RobeL : Robe, p); });
            h.Capsule(new Vector3(0f, 0.3f, -0.12f), new Vector3(0f, 0.6f, -0.45f), 0.16f, 0.02f, (p, k) => { return Sculpt.Grain(RobeL, p); }, 1f);
            // Removes an ellipsoid set forward at z 0.27 to open the face of the hood.
            h.Erase(p => { var rel = p - new Vector3(0f, 0.07f, 0.27f); return rel.x * rel.x / (0.22f * 0.22f) + rel.y * rel.y / (0.27f * 0.27f) + rel.z * rel.z / (0.3f * 0.3f) < 1f; });
            hoodMesh = h.ToMesh("CeifadorCapuz");
            var s = new HiVoxel.VG(0.028f, 0.07f);
            s.Ellipsoid(new Vector3(0f, 0.04f, 0f), new Vector3(0.16f, 0.17f, 0.17f), p => { return Sculpt.Grain(Bone, p); });
            // Jaw box: on its front face above -0.11, x*28 repeats to give tooth stripes, each 35%
            // dark, about every 1/28 unit.
            s.RoundBox(new Vector3(0f, -0.12f, 0.05f), new Vector3(0.1f, 0.05f, 0.09f), 0.02f, p => { return p.z > 0.1f && p.y > -0.11f && Mathf.Repeat(p.x * 28f, 1f) < 0.35f ? new Color(0.25f, 0.22f, 0.2f) : Sculpt.Grain(Color.Lerp(Bone, Color.black, 0.12f), p); });
            // Cuts two eye sockets of radius 0.05 at x ±0.065 and a smaller nasal hole of 0.025.
            s.Erase(p => { var l = p - new Vector3(0.065f, 0.04f, 0.15f); var r = p - new Vector3(-0.065f, 0.04f, 0.15f); var m = p - new Vector3(0f, -0.035f, 0.165f); return l.sqrMagnitude < 0.05f * 0.05f || r.sqrMagnitude < 0.05f * 0.05f || m.sqrMagnitude < 0.025f * 0.025f; });
            skullMesh = s.ToMesh("CeifadorCaveira");
            var sl = new HiVoxel.VG(0.045f, 0.06f);
            // The sleeve radius grows from 0.12 to 0.21 with k squared, so it flares late; below
            // -0.66 the angle is bucketed and cells whose Hash01 exceeds 0.55 are dropped for a
            // ragged cuff; k above 0.85 takes the trim colour.
            sl.Limb(Vector3.zero, new Vector3(0f, -0.75f, 0f), k => Mathf.Lerp(0.12f, 0.21f, k * k), k => Vector3.zero, (p, k) => { if (p.y < -0.66f && Hash01(Mathf.FloorToInt((Mathf.Atan2(p.z, p.x) + 4f) * 3f)) > 0.55f) return null; return Sculpt.Grain(k > 0.85f ? Trim : Robe, p); }, 1f);
            sleeveMesh = sl.ToMesh("CeifadorManga");
            // Render queues put the aura (3040) before the smoke (3045) and the eyes (3058), so
            // the eyes draw last.
            eyeMat = MagicFx.AddMat(MagicFx.GlowTex, 3058);
            auraMat = MagicFx.AddMat(MagicFx.GlowTex, 3040);
            // Material da fumaça: shader de partícula com alfa, ou Sprites/Default se faltar.
            var sh = Resources.Load<Shader>("RennemexAlphaParticle");
            // Falls back to Sprites/Default when the particle shader is absent or unsupported;
            // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
            smokeMat = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Sprites/Default"))
            {
                mainTexture = MagicFx.GlowTex, renderQueue = 3045, hideFlags = HideFlags.HideAndDontSave
            };
        }
        /// <summary>
        /// Builds the shared assets ahead of the first Create; later calls return at the sentinel
        /// check.
        /// </summary>
        public static void WarmUp() { EnsureMeshes(); }
        /// <summary>
        /// Child object that shares the given mesh and the Sculpt material, with shadow casting
        /// off.
        /// </summary>
        static GameObject Part(Transform parent, Mesh m, string name)
        {
            var g = new GameObject(name); g.transform.SetParent(parent, false);
            var mf = g.AddComponent<MeshFilter>(); mf.sharedMesh = m;
            var mrr = g.AddComponent<MeshRenderer>(); mrr.sharedMaterial = Sculpt.Mat(); mrr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return g;
        }

        /// <summary>
        /// Defaults only; Create overwrites both with floors of 1.8 seconds and scale 1.
        /// </summary>
        float T = 2.4f;    // vida: sobe, gira a foice, cai no chão, some na fumaça
        float S = 3.6f;    // escala do Ceifador
        Transform[] eyeGlow = new Transform[2];
        Color eyeC = new Color(1f, 0.16f, 0.22f);
        /// <summary>
        /// The root stands on the ground height that MagicFx.Ground returns at pos and faces dir; a
        /// zero dir gives LookRotation's identity rotation.
        /// </summary>
        public static void Create(Vector3 pos, Vector3 dir, float size, float dur, Color magic)
        {
            EnsureMeshes();
            var go = new GameObject("Ceifador"); var gp = new Vector3(pos.x, MagicFx.Ground(pos, 3f), pos.z); go.transform.position = gp;
            go.transform.rotation = Quaternion.LookRotation(dir);
            var rx = go.AddComponent<ReaperFx>();
            rx.S = Mathf.Max(1f, size); rx.T = Mathf.Max(1.8f, dur);
            rx.magic = magic;
            rx.yaw0 = go.transform.eulerAngles.y;
            // The circle sits 0.07 above the ground, spans 0.95*S, lasts T and uses the eye red
            // blended 25% toward white.
            rx.circle = MagicCircle.Create(gp + Vector3.up * 0.07f, MagicFx.Lying(dir), rx.S * 0.95f, magic, Color.Lerp(rx.eyeC, Color.white, 0.25f), rx.T, null);
            // Build has to run after S, T and magic are set, because smoke size, shape radius and
            // aura colour read them.
            rx.Build();
        }
        Transform body, armR, armL, scythe, hood, aura;
        Transform[] tatters; float[] tatPh, tatYaw;
        Mesh eyeMesh, auraMesh;
        MagicCircle circle;
        ParticleSystem smoke;
        Color magic;
        float yaw0;

        void Build()
        {
            body = VoxelFactory.Pivot(transform, Vector3.zero, "Corpo"); body.localScale = Vector3.one * S;
            Part(body, robeMesh, "Manto"); // manto vazado, barra rasgada
            // Seven strips are spread over an arc from 0.65π to 1.35π in equal steps of 0.7π/6,
            // with heights and lengths taken from Hash01.
            tatters = new Transform[7]; tatPh = new float[7]; tatYaw = new float[7];
            for (int i = 0; i < tatters.Length; i++)
            {
                float a = Mathf.PI * (0.65f + 0.7f * i / (tatters.Length - 1f));
                var pv = VoxelFactory.Pivot(body, new Vector3(Mathf.Cos(a) * 0.55f, 0.35f + Hash01(i) * 0.5f, Mathf.Sin(a) * 0.5f - 0.05f), "Tira");
                float ln = 0.35f + Hash01(i + 9) * 0.35f;
                VoxelFactory.Cube(pv, new Vector3(0f, -ln * 0.5f, 0f), new Vector3(0.09f, ln, 0.025f), i % 2 == 0 ? Robe : RobeL, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, -ln - 0.08f, 0f), new Vector3(0.05f, 0.16f, 0.02f), Trim, false, false, false, "v");
                // The yaw turns each strip to follow its angle; it is stored so Animate can
                // reapply it before adding sway.
                tatYaw[i] = -a * Mathf.Rad2Deg + 90f; pv.localRotation = Quaternion.Euler(0f, tatYaw[i], 0f);
                // A phase between 0 and 6 radians keeps the strips from swaying in step.
                tatters[i] = pv; tatPh[i] = Hash01(i + 3) * 6f;
            }
            // Capuz: casca de pano, escuridão, caveira dentada e os olhos atrás.
            hood = VoxelFactory.Pivot(body, new Vector3(0f, 1.88f, 0.02f), "Capuz");
            Part(hood, hoodMesh, "Capuz");
            // Near-black block behind the skull that darkens the hood opening.
            VoxelFactory.Cube(hood, new Vector3(0f, 0.07f, 0.05f), new Vector3(0.42f, 0.46f, 0.22f), new Color(0.01f, 0f, 0.02f), true, false, false, "v");
            var skull = Part(hood, skullMesh, "Caveira"); skull.transform.localPosition = new Vector3(0f, 0.03f, 0.1f);
            for (int i = 0; i < 2; i++)
            {
                var ep = new Vector3(i == 0 ? 0.065f : -0.065f, 0.07f, 0.23f);
                VoxelFactory.Cube(hood, ep, new Vector3(0.05f, 0.035f, 0.02f), eyeC, true, false, false, "v");
                Mesh em;
                // Quad makes a new mesh on every call: the first eye keeps and colours it, and the
                // second switches to that mesh and destroys its own, so OnDestroy frees a single
                // eye mesh.
                eyeGlow[i] = MagicFx.Quad(hood, "Olho", eyeMat, out em);
                eyeGlow[i].localPosition = ep + Vector3.forward * 0.02f;
                if (eyeMesh == null) { eyeMesh = em; MagicFx.SetCol(eyeMesh, eyeC, 0.9f); }
                else { eyeGlow[i].GetComponent<MeshFilter>().sharedMesh = eyeMesh; Destroy(em); }
            }
            // Braços: mangas negras com mãos e dedos de osso.
            armR = VoxelFactory.Pivot(body, new Vector3(0.42f, 1.66f, 0.04f), "BracoD");
            armL = VoxelFactory.Pivot(body, new Vector3(-0.42f, 1.66f, 0.04f), "BracoE");
            foreach (var ar in new[] { armR, armL })
            {
                Part(ar, sleeveMesh, "Manga");
                VoxelFactory.Cube(ar, new Vector3(0f, -0.82f, 0.02f), new Vector3(0.11f, 0.1f, 0.08f), Bone, false, false, false, "v");
                for (int f = 0; f < 4; f++) { var fp = VoxelFactory.Pivot(ar, new Vector3(-0.045f + f * 0.03f, -0.87f, 0.04f), "Dedo"); fp.localRotation = Quaternion.Euler(35f + f * 6f, 0f, 0f); VoxelFactory.Cube(fp, new Vector3(0f, -0.07f, 0f), new Vector3(0.022f, 0.15f, 0.022f), Bone, false, false, false, "v"); }
            }
            // Starting pose only; Animate(0) at the end of Build replaces it.
            armL.localRotation = Quaternion.Euler(-35f, 0f, -12f);
            scythe = VoxelFactory.Pivot(armR, new Vector3(0f, -0.84f, 0.04f), "Foice");
            var sc = MagicMeshes.ScytheObject(scythe, eyeC);
            sc.localScale = Vector3.one * 0.46f; sc.localRotation = Quaternion.Euler(0f, 0f, 180f); sc.localPosition = new Vector3(0f, 0f, -0.414f);
            // Aura e fumaça
            aura = MagicFx.Quad(transform, "Aura", auraMat, out auraMesh); MagicFx.SetCol(auraMesh, magic, 0.2f);
            var go = new GameObject("Fumaca"); go.transform.SetParent(transform, false); go.transform.localPosition = Vector3.up * 0.3f;
            // Unity requires the system to be stopped before main.duration is set, and clearing
            // discards anything already emitted.
            smoke = go.AddComponent<ParticleSystem>(); smoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // World simulation space leaves puffs where they were emitted instead of moving with
            // the root.
            var main = smoke.main; main.loop = true; main.duration = 2f; main.maxParticles = 90; main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.1f, 1.9f); main.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.1f);
            main.startSize = new ParticleSystem.MinMaxCurve(S * 0.25f, S * 0.55f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.06f, 0.02f, 0.09f, 0.6f), new Color(0.18f, 0.06f, 0.24f, 0.45f));
            var em2 = smoke.emission; em2.rateOverTime = 40f;
            // The -90° tilt on X lays the emission circle flat, with a radius that scales with S.
            var sh = smoke.shape; sh.enabled = true; sh.shapeType = ParticleSystemShapeType.Circle; sh.radius = S * 0.55f; sh.rotation = new Vector3(-90f, 0f, 0f);
            var col = smoke.colorOverLifetime; col.enabled = true;
            // Alpha rises from 0 to full over the first quarter of each particle's life, then
            // fades out.
            var gr = new Gradient(); gr.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, .25f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(gr);
            var sz = smoke.sizeOverLifetime; sz.enabled = true;
            sz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.4f));
            var pr = go.GetComponent<ParticleSystemRenderer>(); pr.sharedMaterial = smokeMat; pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; pr.receiveShadows = false;
            smoke.Play();
            // Posing at t=0 before the first render means no frame shows the unposed parts.
            Animate(0f);
        }
        /// <summary>
        /// Elapsed time shared by Animate and the event checks in Update.
        /// </summary>
        float t;
        void Animate(float dt)
        {
            t += dt;
            // Ascent input crosses 0 to 1 over the first 0.55 s; descent input starts at T-0.6, so
            // with T=2.4 it crosses from 1.8 to 2.35.
            float kAsc = MagicFx.EaseOut(t / 0.55f), kDown = MagicFx.EaseInOut((t - (T - 0.6f)) / 0.55f);
            float bob = 0.35f + Mathf.Sin(t * 2.2f) * 0.06f;
            // With kAsc=0 and bob 0.35 the body sits at -2.25*0.38*S, about -0.86S, below ground;
            // fully risen it is at bob*0.38*S, and the descent subtracts a further 2.2*0.38*S.
            body.localPosition = new Vector3(0f, (-2.6f * (1f - kAsc) + bob - 2.2f * kDown) * S * 0.38f, 0f);
            // Scale grows from 75% to 100% while rising, then shrinks to 65% on the descent.
            body.localScale = Vector3.one * (S * (0.75f + 0.25f * kAsc) * (1f - 0.35f * kDown));
            // Foice sobe acima da cabeça e vem cortando para baixo; o corpo gira no golpe.
            float kArm = MagicFx.EaseInOut((t - 0.45f) / 0.4f), kStrike = MagicFx.EaseInOut((t - 0.9f) / 0.22f), kIdle = MagicFx.EaseInOut((t - 1.35f) / 0.5f);
            body.localRotation = Quaternion.Euler(0f, Mathf.Lerp(0f, -32f, kStrike) * (1f - kIdle), 0f);
            armR.localRotation = Quaternion.Euler(Mathf.Lerp(Mathf.Lerp(-20f, -170f, kArm), 40f, kStrike), Mathf.Lerp(0f, -120f, kStrike), 0f);
            scythe.localRotation = Quaternion.Euler(Mathf.Lerp(-20f, 30f, kStrike), Mathf.Lerp(-60f, 60f, kStrike), 0f);
            armL.localRotation = Quaternion.Euler(Mathf.Lerp(-35f, -80f, kArm) + kStrike * 50f, 0f, Mathf.Lerp(-12f, -35f, kArm));
            hood.localRotation = Quaternion.Euler(Mathf.Lerp(12f, -10f, kArm) + kStrike * 18f, Mathf.Sin(t * 1.3f) * 4f, 0f);
            for (int i = 0; i < tatters.Length; i++)
                tatters[i].localRotation = Quaternion.Euler(0f, tatYaw[i], 0f) * Quaternion.Euler(Mathf.Sin(t * 3.1f + tatPh[i]) * 14f - 8f, 0f, Mathf.Sin(t * 2.3f + tatPh[i]) * 9f);
            // Olhos acendem com um clarão e se apagam na descida; aura
            float glow = Mathf.Clamp01((t - 0.3f) / 0.1f) * (1f + 2.2f * Mathf.Exp(-(t - 0.35f) * 6f) * (t > 0.3f ? 1f : 0f)) * (0.85f + 0.15f * Mathf.Sin(t * 11f)) * (1f - kDown);
            var cam = Camera.main;
            for (int i = 0; i < 2; i++)
            {
                // The 0.0001 term keeps the scale above zero while glow is zero.
                eyeGlow[i].localScale = Vector3.one * (0.07f * glow + 0.0001f);
                // Turns each glow quad along the line from the camera, and is skipped when there
                // is no main camera.
                if (cam != null) eyeGlow[i].rotation = Quaternion.LookRotation(eyeGlow[i].position - cam.transform.position);
            }
            // Follows the body's height, set 0.3 behind the root's facing.
            aura.position = transform.position + Vector3.up * (S * 0.7f + body.localPosition.y) - transform.forward * 0.3f;
            if (cam != null) aura.rotation = Quaternion.LookRotation(aura.position - cam.transform.position);
            aura.localScale = Vector3.one * (S * 1.3f * kAsc * (1f - kDown) + 0.0001f);
            // Pulses the aura alpha between 0.17 and 0.2.
            MagicFx.SetCol(auraMesh, magic, 0.2f * (0.85f + 0.15f * Mathf.Sin(t * 4f)));
        }
        void Update()
        {
            float dt = Time.deltaTime; Animate(dt);
            using (NetSync.Scope _fx = NetSync.Local())
            {
                // Fires once, just after the eye ramp begins at 0.3 s.
                if (!lit && t > 0.32f)
                {
                    lit = true;
                    for (int i = 0; i < 2; i++) Fx.Burst(eyeGlow[i].position, eyeC, 8, 3f, 0.06f, 0.35f, 0f, 0.6f);
                    Fx.Burst(transform.position + Vector3.up * S * 0.5f, new Color(0.12f, 0.04f, 0.16f), 26, 5f, 0.25f, 1f, -1f, 0.6f);
                }
                // A per-frame chance of dt*26 averages about 26 motes a second and stops 0.5 s
                // before the end.
                if (lit && t < T - 0.5f && Random.value < dt * 26f) Fx.Mote(eyeGlow[Random.Range(0, 2)].position, Vector3.up * 0.6f - transform.forward * 0.5f, Color.white, eyeC, 0.05f, 0.35f, 0f);
                // 1.02 s falls inside the strike window, so the shockwave lands mid-swing.
                if (!cut && t > 1.02f)
                {
                    cut = true;
                    Fx.Burst(transform.position + Vector3.up * S, eyeC, 30, 10f, 0.14f, 0.7f, 2f, 0.6f);
                    Fx.Shockwave(transform.position, S * 2.6f, magic, 1.6f);
                }
                // T-0.6 matches the start of kDown, so the smoke stops as the reaper sinks.
                if (!gone && t > T - 0.6f)
                {
                    gone = true;
                    smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting); // fumaça para de emitir e se dissipa
                    // Detaching with world position kept lets the last puffs outlive the root; 1.9
                    // s matches the longest start lifetime.
                    smoke.transform.SetParent(null, true); Destroy(smoke.gameObject, 1.9f);
                    Fx.Burst(transform.position + Vector3.up * S * 0.6f, new Color(0.15f, 0.06f, 0.2f), 40, 6f, 0.25f, 1f, -1f, 0.6f);
                    if (circle != null) circle.Extend(0.6f);
                }
            }
            // By this point kDown finished at T-0.05.
            if (t > T) Destroy(gameObject);
        }
        /// <summary>
        /// One-shot guards for the eye flash, the strike and the exit.
        /// </summary>
        bool lit, cut, gone;
        /// <summary>
        /// Frees only the meshes this instance created; the static meshes stay for reuse.
        /// </summary>
        void OnDestroy() { if (eyeMesh != null) Destroy(eyeMesh); if (auraMesh != null) Destroy(auraMesh); }
    }
}
