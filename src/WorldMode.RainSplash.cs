using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void UpdateRainSplash(Vector3 pp, Background bg)
        {
            if (rainFxFailed || Application.isBatchMode) return;
            float wet = bg ? bg.Rain : 0f;
            bool show = wet > 0.02f && gen != null && !inSky && !inDungeon && !diving
                        && bg.underwater < 0.5f && !WorldGen.InOpenArea(pp.x);
            Camera cam = Camera.main;
            // Leaving the accumulator at zero when splashes are hidden stops a backlog of owed
            // splashes from firing all at once when rain shows again.
            if (!show || cam == null) { rainSplashAcc = 0f; return; }
            if (rainDrops == null || rainCrowns == null || rainRings == null) BuildRainSplash();
            // BuildRainSplash sets rainFxFailed and leaves all three systems null when no usable
            // shader exists, so this return covers that frame and the early check skips every
            // later one.
            if (rainDrops == null) return;

            float dt = Time.deltaTime;

            // Coberto = raios de 25 m para cima, a partir da cabeça (2,1 m acima do pé) e
            // a 2,5 m para cada lado, batem todos em algo. Reavaliado a cada 0,4 s; a chuva
            // some ou volta em meio segundo.
            rainCoverT -= dt;
            // The five upward rays are costly, so they run once per 0.4 s rather than every frame.
            if (rainCoverT <= 0f)
            {
                rainCoverT = 0.4f;
                Vector3 head = pp + Vector3.up * 2.1f;
                rainCovered = Covered(head)
                    && Covered(head + new Vector3(2.5f, 0f, 0f))
                    && Covered(head - new Vector3(2.5f, 0f, 0f))
                    && Covered(head + new Vector3(0f, 0f, 2.5f))
                    && Covered(head - new Vector3(0f, 0f, 2.5f));
            }
            // At dt * 2 the blend takes half a second to go from 0 to 1, so stepping under a roof
            // fades rain out instead of cutting it.
            rainIndoor = Mathf.MoveTowards(rainIndoor, rainCovered ? 1f : 0f, dt * 2f);

            float aloft = wet * (1f - rainIndoor);
            float mult = GfxPrefs.SplashScale;
            // Splashes stop when the rain left after cover is 1% or less, or when the graphics
            // setting turns them off.
            if (aloft <= 0.01f || mult <= 0f) { rainSplashAcc = 0f; return; }

            // 230/s na escala efetiva, no máximo ~30 respingos por quadro.
            rainSplashAcc += aloft * 230f * mult * dt;
            // The per-frame cap follows the scale but never drops below one splash.
            int budget = Mathf.Max(1, Mathf.RoundToInt(30f * mult));
            int n = Mathf.Min(Mathf.FloorToInt(rainSplashAcc), budget);
            // Only the fraction is kept. When the cap cuts n short, the excess whole splashes are
            // dropped and never catch up later.
            rainSplashAcc -= Mathf.Floor(rainSplashAcc);
            if (n <= 0) return;

            Vector3 eye = cam.transform.position;
            Vector3 flatFwd = Combat.Flat(cam.transform.forward);
            // Looking straight up or down leaves an almost zero flat forward, so a fixed world
            // forward takes its place.
            flatFwd = flatFwd.sqrMagnitude > 0.001f ? flatFwd.normalized : Vector3.forward;
            // The 32 m sampling disc is centred 9 m ahead of the player, so most splashes land
            // where the camera is looking.
            Vector3 focus = pp + flatFwd * 9f;
            // Rays start 25 m above the higher of player and camera, so roofs above either one are
            // still hit from above.
            float fromY = Mathf.Max(pp.y, eye.y) + 25f;
            float now = Time.time;
            float light = Mathf.Lerp(1f, 0.32f, bg.Night);
            for (int k = 0; k < n; k++)
            {
                Vector2 d2 = Random.insideUnitCircle * 32f;
                float px = focus.x + d2.x, pz = focus.z + d2.y;
                // Pontos mais de 3 m atrás da câmera não recebem respingos — ninguém os veria.
                if ((px - eye.x) * flatFwd.x + (pz - eye.z) * flatFwd.z < -3f) continue;

                // A superfície da água, o mar, o que o raio acertar (telhado, chão) ou o
                // chão do terreno.
                bool down = Physics.Raycast(new Vector3(px, fromY, pz), Vector3.down, out RaycastHit hit, 60f,
                                            Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                float surfaceY;
                bool isWater = false;
                // A water surface wins unless the ray hit something more than 0.15 m above it,
                // such as a bridge or a roof over the water.
                if (WaterFx.SurfaceAt(px, pz, out float wy) && (!down || hit.point.y <= wy + 0.15f))
                {
                    surfaceY = wy;
                    isWater = true;
                }
                else if (gen.IsWater(px, pz) && (!down || hit.point.y <= 1.15f))
                {
                    // The sea surface sits at 1 plus the wave height scaled by 0.85, so ripples
                    // follow the moving waves.
                    surfaceY = 1f + SeaH(px, pz, now) * 0.85f;
                    isWater = true;
                }
                else if (down)
                {
                    // Superfícies íngremes (paredes) não recebem respingo.
                    if (hit.normal.y < 0.35f) continue;
                    surfaceY = hit.point.y;
                }
                else
                    surfaceY = gen.Ground(px, pz);
                // Points more than 45 m above or below the player are skipped, such as a cliff top
                // or a valley floor far off.
                if (Mathf.Abs(surfaceY - pp.y) > 45f) continue;
                Vector3 p = new Vector3(px, surfaceY, pz);
                if (isWater) RainWaterHit(p, light); else RainGroundHit(p, light);
            }
        }

        /// <summary>Um raio de 25 m para cima a partir do ponto bate em algo (teto, telhado,
        /// árvore); gatilhos e a camada Ignore Raycast não contam.</summary>
        static bool Covered(Vector3 from)
        {
            // The result is true only if something blocks the ray within 25 m; open sky overhead
            // means the player is not covered.
            return Physics.Raycast(from, Vector3.up, 25f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        }

        void RainGroundHit(Vector3 p, float light)
        {
            // One crown is drawn on the ground at each hit, raised 0.02 m so it does not flicker
            // against the surface.
            float size = Random.Range(0.22f, 0.38f);
            var spray = new ParticleSystem.EmitParams
            {
                position = p + Vector3.up * 0.02f, velocity = Vector3.zero,
                startSize = size, startLifetime = Random.Range(0.14f, 0.22f),
                startColor = new Color(0.90f * light, 0.95f * light, 1.00f * light, 0.75f),
                applyShapeToPosition = false
            };
            rainCrowns.Emit(spray, 1);
            // Random.Range with ints excludes the upper bound, so this makes 2 or 3 droplets.
            int tiny = Random.Range(2, 4);
            for (int i = 0; i < tiny; i++)
            {
                // The direction is normalized so each droplet flies out sideways at 0.6 to 1.4
                // m/s, never straight up.
                Vector2 d2 = Random.insideUnitCircle.normalized * Random.Range(0.6f, 1.4f);
                RainDroplet(p + new Vector3(d2.x * 0.04f, 0.03f, d2.y * 0.04f),
                            new Vector3(d2.x, Random.Range(1.0f, 2.2f), d2.y),
                            Random.Range(0.03f, 0.055f), light);
            }
        }

        void RainWaterHit(Vector3 p, float light)
        {
            float scale = Random.Range(0.55f, 1.05f);
            float life = Random.Range(0.55f, 0.85f);
            var ring = new ParticleSystem.EmitParams
            {
                position = p + Vector3.up * 0.06f, velocity = Vector3.zero,
                startSize = scale, startLifetime = life,
                startColor = new Color(0.45f * light, 0.56f * light, 0.65f * light, 1f),
                applyShapeToPosition = false
            };
            rainRings.Emit(ring, 1);
            if (Random.value < 0.35f)
            {
                // um segundo anel, menor e mais curto
                ring.startSize = scale * 0.55f;
                ring.startLifetime = life * 0.8f;
                rainRings.Emit(ring, 1);
            }
            // a single taller drop tossed up from the water
            if (Random.value < 0.45f)
                RainDroplet(p + Vector3.up * 0.05f,
                            new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(1.6f, 2.4f),
                                        Random.Range(-0.15f, 0.15f)),
                            Random.Range(0.045f, 0.065f), light);
            // This gives 0, 1 or 2 small droplets, since the upper bound is excluded.
            int tiny = Random.Range(0, 3);
            for (int i = 0; i < tiny; i++)
            {
                Vector2 d2 = Random.insideUnitCircle.normalized * Random.Range(0.5f, 1f);
                RainDroplet(p + Vector3.up * 0.04f,
                            new Vector3(d2.x, Random.Range(0.8f, 1.4f), d2.y),
                            Random.Range(0.025f, 0.04f), light);
            }
        }

        /// <summary>One splash droplet — a velocity-stretched streak that lives as long as
        /// its hop up and back down takes at 1.5× gravity.</summary>
        void RainDroplet(Vector3 p, Vector3 v, float size, float light)
        {
            // 14.715 is 1.5 × 9.81, the gravity set on the drop system. Up and back down takes
            // 2·vy/g, so vy = 2 gives about 0.29 s. The 0.2 floor keeps flat-thrown droplets alive
            // a short while.
            float life = 2f * Mathf.Max(0.2f, v.y) / 14.715f + 0.02f;
            var drop = new ParticleSystem.EmitParams
            {
                position = p, velocity = v, startSize = size, startLifetime = life,
                startColor = new Color(0.88f * light, 0.94f * light, 1f * light, 0.8f),
                applyShapeToPosition = false
            };
            rainDrops.Emit(drop, 1);
        }

        void BuildRainSplash()
        {
            // Any survivors are destroyed first, so a rebuild after one system went missing never
            // leaves two copies of a system.
            if (rainDrops != null) Destroy(rainDrops.gameObject);
            if (rainCrowns != null) Destroy(rainCrowns.gameObject);
            if (rainRings != null) Destroy(rainRings.gameObject);
            rainDrops = rainCrowns = rainRings = null;

            Shader alpha = Resources.Load<Shader>("RennemexAlphaParticle");
            Shader additive = Resources.Load<Shader>("RennemexAdditive");
            Shader fallback = Shader.Find("Sprites/Default");
            Shader alphaShader = alpha != null && alpha.isSupported ? alpha : fallback;
            Shader additiveShader = additive != null && additive.isSupported ? additive : fallback;
            // With neither the custom shader nor the fallback available, rain effects are turned
            // off for good through rainFxFailed.
            if (alphaShader == null || additiveShader == null) { rainFxFailed = true; return; }
            EnsureRainTex();

            // Drops: alpha streak that fades in and out by itself.
            rainDrops = MakeRainPs("RainDrops", new Material(alphaShader)
                                        { mainTexture = rainDotTex, renderQueue = 3022 }, 1600);
            var mdrop = rainDrops.main;
            mdrop.gravityModifier = 1.5f;
            var cdrop = rainDrops.colorOverLifetime;
            cdrop.enabled = true;
            cdrop.color = new ParticleSystem.MinMaxGradient(Fade(0.05f, 0.75f));
            var rdrop = rainDrops.GetComponent<ParticleSystemRenderer>();
            rdrop.renderMode = ParticleSystemRenderMode.Stretch;
            // Streak length grows with speed, so drops moving fast look long and drops near the
            // top of their hop look short.
            rdrop.velocityScale = 0.035f;
            rdrop.lengthScale = 1.3f;

            // Crowns: view-aligned, so a single quad can hold a full crown+splines+headball
            // texture. Faded in and out so a crown appears and vanishes cleanly instead of
            // snapping on/off.
            rainCrowns = MakeRainPs("RainCrowns", new Material(alphaShader)
                                        { mainTexture = rainCrownTex, renderQueue = 3021 }, 500);
            var msc = rainCrowns.sizeOverLifetime;
            msc.enabled = true;
            msc.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.45f, 0f, 3f),
                new Keyframe(1f, 1.25f, 0.3f, 0f)));
            var cc = rainCrowns.colorOverLifetime;
            cc.enabled = true;
            cc.color = new ParticleSystem.MinMaxGradient(Fade(0.10f, 0.45f));
            var rc = rainCrowns.GetComponent<ParticleSystemRenderer>();
            rc.renderMode = ParticleSystemRenderMode.Billboard;
            rc.alignment = ParticleSystemRenderSpace.View;

            // Rings: flat on the ground, slow expand + fade — the ripple when a drop lands
            // in water.
            rainRings = MakeRainPs("RainRings", new Material(additiveShader)
                                        { mainTexture = rainRingTex, renderQueue = 3020 }, 500);
            var msr = rainRings.sizeOverLifetime;
            msr.enabled = true;
            msr.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.12f, 0f, 2.6f),
                new Keyframe(1f, 1f, 0.2f, 0)));
            var cr = rainRings.colorOverLifetime;
            cr.enabled = true;
            cr.color = new ParticleSystem.MinMaxGradient(Fade(0.08f, 0.35f));
            rainRings.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.HorizontalBillboard;
        }

        /// <summary>A world-space particle system under this object that only emits by hand
        /// (Emit): no shape, no emission rate, no shadows.</summary>
        ParticleSystem MakeRainPs(string name, Material mat, int max)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before its settings change, because some main
            // module settings cannot be changed while it plays.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main; main.loop = true; main.duration = 5f; main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startSpeed = 0; main.maxParticles = max;
            var emission = ps.emission; emission.enabled = true; emission.rateOverTime = 0;
            var shape = ps.shape; shape.enabled = false;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            // The system must play for Emit to simulate particles, even with its emission rate at
            // zero.
            ps.Play();
            return ps;
        }

        /// <summary>Alpha rises to 1 at inT, eases to 0.8 at holdT and fades to 0 at the end;
        /// rgb stays white so only opacity varies (the particle's own color already carries
        /// the per-hit light).</summary>
        static Gradient Fade(float inT, float holdT)
        {
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, inT),
                        new GradientAlphaKey(0.8f, holdT), new GradientAlphaKey(0f, 1f) });
            return g;
        }

        /// <summary>White dot for the drop streak — circular gradient with a 1.4-power
        /// falloff; plus the ripple ring and the crown textures.</summary>
        static void EnsureRainTex()
        {
            if (rainDotTex == null)
                rainDotTex = RainTex(32, (u, v) =>
                {
                    float d = Mathf.Sqrt(u * u + v * v);
                    return Mathf.Pow(Mathf.Clamp01(1f - d), 1.4f);
                });
            if (rainRingTex == null)
                rainRingTex = RainTex(64, (u, v) =>
                {
                    // anel fino em 0,84 e um halo fraco e largo em 0,7
                    float r = Mathf.Sqrt(u * u + v * v);
                    if (r >= 1f) return 0f;
                    float mid = Mathf.Exp(-Mathf.Pow((r - 0.84f) / 0.06f, 2f));
                    return mid + 0.18f * Mathf.Exp(-Mathf.Pow((r - 0.7f) / 0.16f, 2f));
                });
            if (rainCrownTex == null)
                rainCrownTex = RainTex(64, (u, v) =>
                {
                    // Coroa: sete splines saindo da mesma raiz até a borda, cada uma com uma
                    // ponta arredondada, e a cabeça no centro.
                    float r = Mathf.Sqrt(u * u + v * v);
                    if (v < -0.08f) return 0f;
                    // The angle is measured from +v, and v is floored so points on or below the
                    // centre line do not flip the angle.
                    float ang = Mathf.Atan2(u, Mathf.Max(v, 0.001f));
                    float best = 0f;
                    for (int i = 0; i < 7; i++)
                    {
                        // Spline angles run from -1.15 to +1.15 rad in six equal steps.
                        float b = -1.15f + i * (2.3f / 6f);   // 7 evenly
                        // The cosine spreads spline lengths over 0.46 to 0.78, so the crown looks
                        // ragged rather than even.
                        float edge = 0.62f + 0.16f * Mathf.Cos(i * 1.7f);
                        float halfW = 0.035f;
                        // Angle times radius gives a sideways distance, so each spline keeps the
                        // same width all along its length.
                        float core = Mathf.Exp(-Mathf.Pow((ang - b) * Mathf.Max(r, 0.05f) / halfW, 2f));
                        core *= Mathf.Clamp01((r - 0.12f) / 0.15f)
                              * Mathf.Clamp01((edge - r) / 0.10f + 0.2f)
                              * (r < edge ? 1f : 0f);
                        // round cap just past the end of the spline
                        float ex = Mathf.Sin(b) * (edge + 0.05f);
                        float ey = Mathf.Cos(b) * (edge + 0.05f);
                        float dx = u - ex, dy = v - ey;
                        float cap = Mathf.Exp(-(dx * dx + dy * dy) / 0.0035f);
                        best = Mathf.Max(best, Mathf.Max(core * 0.85f, cap));
                    }
                    // headball: thin elliptical ring around the centre
                    float hd = Mathf.Abs(u * u / 0.3f + v * v / 0.012f - 1f);
                    best = Mathf.Max(best, Mathf.Exp(-hd * hd / 0.08f) * 0.6f);
                    return Mathf.Clamp01(best);
                });
        }

        static Texture2D RainTex(int n, System.Func<float, float, float> f)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave,
            };
            float h = n * 0.5f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(f((x + 0.5f - h) / h, (y + 0.5f - h) / h))));
            t.Apply();
            return t;
        }

        IEnumerator ShadeFuse(Fighter f, float life)
        {
            Color col = new Color(0.78f, 0.55f, 1f);
            yield return new WaitForSeconds(life);
            // If the shade died or the raid ended during the fuse, nothing happens.
            if (f == null || !f.IsAlive || !inRaid) yield break;
            Vector3 p = f.transform.position;
            Telegraph.Circle(p, RWallH, 1.5f, Telegraph.Heavy, f);
            SupportFx.Recorded(() => Fx.Text("A SOMBRA VAI EXPLODIR!", p + Vector3.up * 9f, col, 1.4f, 1.5f));
            Sfx.Play(Snd.UltCharge, 0.8f, 0.7f, 0f);
            yield return new WaitForSeconds(1.5f);
            // The explosion uses the shade's position after the 1.5 s warning, so it follows the
            // shade if it moved.
            if (f == null || !f.IsAlive) yield break;
            p = f.transform.position;
            // When there is no monster definition, 80 damage is used.
            float a = f.monsterDef != null ? f.monsterDef.dmg * 2.6f : 80f;
            Combat.Radial(f, p, RWallH, Combat.Hit(a, 0.6f, col, 7f, true, false), 16f);
            SupportFx.Recorded(() =>
            {
                Fx.Pillar(p, col, 16f, 3f, 0.8f);
                for (int i = 0; i < 3; i++) Fx.MobRing(p, 0.5f + i, i == 1 ? Color.white : col, 50, 12f + i * 3f, 0.2f + i * 0.4f, 0.3f, 0.6f);
            });
            Sfx.Play(Snd.Explosion, 1f, 0.6f, 0f);
            Fx.Shake(0.6f, 0.3f);
            // Damage of hp + 1 makes sure the shade dies in its own blast.
            f.TakeTrueDamage(f.hp + 1f, null, col);
        }

        /// <summary>Finale of the necromancer boss: while she lives, the safe circle around
        /// the boss hall shrinks from R0 to 15 m. Anyone in the 40 m ring outside it takes a
        /// hit every 0.5 s that knocks them back toward the centre, and soul bolts fall on
        /// some of the players and on random spots of the arena.</summary>
        IEnumerator NecroFinale(Fighter bf)
        {
            if (bf == null) yield break;
            // The y of the centre is set to the raid floor so rings and pillars sit on the ground.
            Vector3 ctr = raidBossHall; ctr.y = CurRaidY;
            Color col = VoxelFactory.Hex("b46bff");       // red-violet: horror mana
            Color soul = VoxelFactory.Hex("7affc8");      // turquoise
            bool hero = InstHeroic;
            // R0 is chosen by rHero while the other values use hero, taken from InstHeroic.
            float R0 = rHero ? 46f : 36f, R1 = 15f;
            float shrinkT = hero ? 22f : 28f;
            float t = 0f, tick = 0.5f, fxT = 0f, telT = 0f, storm = 2f;
            float dmg = bf.monsterDef != null ? bf.monsterDef.dmg : 60f;
            while (bf != null && bf.IsAlive && inRaid && !raidCleared)
            {
                float dtm = Time.deltaTime;
                t += dtm;
                // Worked example: in normal mode at t = 14 s the radius is halfway, 36 → 25.5 m,
                // and it stays at 15 m after 28 s.
                float R = Mathf.Lerp(R0, R1, Mathf.Clamp01(t / shrinkT));
                // edge ring every 0.3 s
                fxT -= dtm;
                // Radius and time are copied into rr and tt so the recorded effect replays the
                // values from this moment.
                if (fxT <= 0f) { fxT = 0.3f; float rr = R, tt = t;
                    SupportFx.Recorded(() =>
                    {
                        Fx.MobRing(ctr + Vector3.up * 0.15f, rr, col, 72, 0.4f, 0.1f, 0.3f, 0.45f);
                        for (int i = 0; i < 8; i++)  // eight columns on the edge, turning
                        { float a = i / 8f * Mathf.PI * 2f + tt * 0.5f;
                            Fx.Pillar(ctr + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr,
                                      i % 2 == 0 ? col : soul, 7f, 0.8f, 0.4f);
                        }
                    }); }
                // The DONUT: danger ring outside the edge, refreshed once per second
                // instead of every frame.
                telT -= dtm;
                if (telT <= 0f) { telT = 1f;
                    Telegraph.Ring(ctr, R + 40f, R, 1f, Telegraph.Danger, bf); }
                tick -= dtm;
                if (tick <= 0f) { tick = 0.5f;
                    // The list is copied so enemies that die or leave during TakeHit cannot break
                    // the loop.
                    foreach (var v in new List<Fighter>(Combat.Enemies(bf)))
                    {
                        if (v == null || !v.IsAlive) continue;
                        Vector3 d = Combat.Flat(ctr - v.transform.position);
                        float dist = d.magnitude;
                        // The check uses the body edge, so a player is safe while any part of them
                        // is inside R. Anyone past R0 + 60 m is out of the fight.
                        if (dist < R + v.bodyRadius || dist > R0 + 60f) continue;
                        HitInfo h = Combat.Hit(dmg * (hero ? 0.45f : 0.32f), 0f, col, 0f);
                        h.attacker = bf;
                        // Knockback points toward the centre, pushing players back into the safe
                        // circle.
                        h.knockback = d.normalized * 9f;
                        v.TakeHit(h); }
                }
                // SOUL BOLTS: turquoise bolts strike some players and random points of the
                // arena (telegraph first).
                storm -= dtm;
                if (storm <= 0f)
                {
                    storm = hero ? 0.55f : 0.85f;
                    var spots = new List<Vector3>();
                    foreach (var v in Combat.Enemies(bf))
                        if (v != null && v.IsAlive && Random.value < 0.35f)
                        {
                            Vector3 fd = Combat.Flat(v.transform.position - ctr);
                            // Players more than R0 + 20 m from the centre are never targeted by
                            // bolts.
                            if (fd.magnitude < R0 + 20f) spots.Add(v.transform.position);
                        }
                    for (int i = 0; i < (hero ? 3 : 2); i++)   // random spots inside the circle
                    {
                        Vector2 r2 = Random.insideUnitCircle * R;
                        spots.Add(new Vector3(ctr.x + r2.x, ctr.y, ctr.z + r2.y));
                    }
                    foreach (var p in spots)
                        StartCoroutine(SoulBolt(bf, p, dmg * (hero ? 0.9f : 0.75f)));
                }
                yield return null;
            }
        }

        IEnumerator SoulBolt(Fighter bf, Vector3 p, float dmg)
        {
            if (bf == null) yield break;
            Color col = VoxelFactory.Hex("7affc8");
            Telegraph.Circle(p, 3.2f, 1.2f, Telegraph.Heavy, bf);
            yield return new WaitForSeconds(1.2f);
            // If the boss dies during the warning, the bolt is cancelled.
            if (bf == null || !bf.IsAlive || !inRaid) yield break;
            Combat.Radial(bf, p, 3.2f, Combat.Hit(dmg, 0.3f, col, 4f, true, false), 6f);
            // bolt from the sky down: one streak + a soul column
            SupportFx.Recorded(() =>
            {
                Fx.Lightning(p + Vector3.up * 24f, p + Vector3.up * 0.2f, col, 0.3f, 10, 0.25f);
                Fx.Pillar(p, col, 10f, 1.4f, 0.45f);
                Fx.MobBurst(p + Vector3.up * 0.5f, col, 10, 7f, 0.14f, 0.5f, 8f, 1f, Color.white);
            });
            Sfx.Play(Snd.Thunder, 0.45f, 1.3f, 0.1f);
        }

        // ----- Online revive: everyone sees who died (tomb);
        // a fellow player standing beside the tomb for 2 s revives him -----
        void StartTomb()
        {
            canBeRevived = true;
            // The countdown starts in the same frame the tomb is placed, so the revive window and
            // the tomb begin together.
            deadTimer = ReviveWait;     // START counting the 10 min here, in the same frame
            Vector3 at = player != null ? player.transform.position : Vector3.zero;
            // In the sky or in a dungeon the tomb keeps the player's own height, because ground
            // height only applies to the open world.
            if (GameBounds.GroundAt != null && !inSky && !inDungeon)
                at.y = GameBounds.GroundAt(at.x, at.z);
            ClearMyTomb();
            myTomb = new Tomb { go = BuildTomb(at, Profile.Current != null ? Profile.Current.playerName : ""), pos = at };
            SendTomb(true);
            // The first resend comes after 4 s, and every one after that comes after 5 s.
            tombResend = 4f;            // a late joiner, or packet loss, learns about it later
        }
        void ClearMyTomb()
        {
            if (myTomb != null && myTomb.go != null) Destroy(myTomb.go);
            myTomb = null;
        }
        void SendTomb(bool on)
        {
            if (!WorldNet.Online || WorldNet.I == null) return;
            // When there is no tomb, zero is sent as the position. It is only meaningful when on
            // is true.
            Vector3 p = myTomb != null ? myTomb.pos : Vector3.zero;
            WorldNet.I.SendBroadcast(Pack(63, w => { w.Write(on); w.Write(p.x); w.Write(p.y); w.Write(p.z); }));
        }

        void UpdateTombs()
        {
            // While I'm dead, re-send my tomb every 5 s of real time (unscaledDeltaTime).
            if (dead && canBeRevived && myTomb != null)
            {
                // Unscaled time is used so a paused or slowed game still resends the tomb.
                tombResend -= Time.unscaledDeltaTime;
                if (tombResend <= 0f) { tombResend = 5f; SendTomb(true); }
            }
            // tombs of people who LEFT without reviving (not dead to me, so no one sends them off)
            if (tombs.Count > 0)
            {
                List<uint> gone = null;
                foreach (var kv in tombs)
                    if (WorldNet.I == null || !WorldNet.I.remotes.ContainsKey(kv.Key))
                        (gone ?? (gone = new List<uint>())).Add(kv.Key);
                // The ids are collected first and removed afterwards, because changing the
                // dictionary inside its foreach would throw.
                if (gone != null) foreach (var id in gone) RemoveTomb(id);
            }
            if (revivingId != 0)
            {
                Tomb t;
                if (player == null || !player.IsAlive || dead || !tombs.TryGetValue(revivingId, out t)
                    || Combat.Flat(player.transform.position - t.pos).magnitude > 3.5f)
                { revivingId = 0; return; }      // stepped away from the target -> cancels
                reviveT += Time.deltaTime;
                // The chance per frame is dt × 20, about 20 motes a second whatever the frame
                // rate.
                if (Random.value < Time.deltaTime * 20f)
                    using (NetSync.Scope _ = NetSync.Local())
                        { var o = Random.insideUnitCircle * 1.2f;
                          Fx.Mote(t.pos + new Vector3(o.x, 0.2f, o.y), Vector3.up * 2f, Color.white,
                                  new Color(1f, 0.95f, 0.6f), 0.08f, 0.8f, 0f); }
                if (reviveT >= 2f)
                {
                    uint id = revivingId;
                    // revivingId is cleared before the message is sent, so the revive fires only
                    // once.
                    revivingId = 0;
                    WorldNet.I?.SendRelay(id, Pack(72, null));
                    SupportFx.Recorded(() => SupportFx.Ripples(t.pos, 2.5f, new Color(1f, 0.92f, 0.55f), 2, 1f));
                    Sfx.Play(Snd.Victory, 0.6f, 1.4f, 0f);
                    AddChat("Sistema", "Você reviveu " + t.name + "!", new Color(1f, 0.92f, 0.55f));
                }
            }
        }
    }
}
