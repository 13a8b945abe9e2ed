/*
 * Drives the water surface reactions around the player: ripple rings summed into a height grid,
 * splashes and step rings for fighters wading, spray from projectiles skimming or striking water,
 * foam ribbons behind moving boats, drifting wind streaks, swaying sail strips and looping
 * waterfall audio. Ripples and splashes pass through WaterRipple and WaterSplash, and
 * ComputeRipples turns the queued rings into heights. Boat trails persist in the wakes dictionary
 * until their ship is gone and every sampled point has aged out. ClearWater tears down every wake,
 * ripple, wind streak and wet-tracking entry together.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{

public partial class WorldMode : MonoBehaviour
{
    // Soma na grade da água (células de 2 m, centrada em c) a altura de cada anel que já
    // alcançou a coluna; anéis que passaram do raio máximo são descartados.
    void ComputeRipples(Vector3 c, float t)
    {
        // The grid holds (WaveN+1)² heights, and grid index 45 on each axis sits on c. The array
        // is reallocated only when that count changes and is zeroed on every call, so heights
        // never carry over between frames.
        int n = (WaveN + 1) * (WaveN + 1);
        if (rippleH == null || rippleH.Length != n) rippleH = new float[n];
        System.Array.Clear(rippleH, 0, n);
        // Walking backwards lets RemoveAt drop an expired ring without skipping the next one.
        for (int i = ripples.Count - 1; i >= 0; i--)
        {
            var r = ripples[i];
            float age = t - r.t0, front = age * RippleSpeed;
            // The ring is kept for 3 m of travel past its maximum radius before it is discarded.
            if (front > r.maxR + 3f) { ripples.RemoveAt(i); continue; }
            float reach = Mathf.Min(front, r.maxR);
            // World offset to cell: a ring 10 m east of c with reach 4 covers x from
            // floor(6/2+45)=48 to ceil(14/2+45)=52, clamped to the grid.
            int x0 = Mathf.Max(0, Mathf.FloorToInt((r.p.x - reach - c.x) / 2f + 45f));
            int x1 = Mathf.Min(WaveN, Mathf.CeilToInt((r.p.x + reach - c.x) / 2f + 45f));
            int z0 = Mathf.Max(0, Mathf.FloorToInt((r.p.z - reach - c.z) / 2f + 45f));
            int z1 = Mathf.Min(WaveN, Mathf.CeilToInt((r.p.z + reach - c.z) / 2f + 45f));
            // Strength decays as e^(-1.1·age), so after 1 s a ring keeps about a third of its
            // start.
            float amp = Mathf.Exp(-age * 1.1f) * r.amp * 0.32f;
            for (int z = z0; z <= z1; z++) for (int x = x0; x <= x1; x++)
            {
                float dx = c.x + (x - 45f) * 2f - r.p.x, dz = c.z + (z - 45f) * 2f - r.p.z;
                float d = Mathf.Sqrt(dx * dx + dz * dz);
                if (d > front || d > r.maxR) continue;
                float fall = 1f - d / r.maxR;
                // A sine of distance behind the front, scaled by radial falloff and a ramp that is
                // 0.2 right at the front and reaches 1 one metre behind it.
                rippleH[z * (WaveN + 1) + x] += Mathf.Sin((d - front) * 2.1f) * amp * fall * Mathf.Clamp01((front - d) * 0.8f + 0.2f);
            }
        }
    }

    // Quem entra na água espirra; quem anda nela deixa anéis e gotas a cada passo.
    void UpdateWaterContacts(Vector3 pp)
    {
        // Tracking is skipped entirely when there is no world generator, or while the player is in
        // the sky or in a dungeon.
        if (gen == null || inSky || inDungeon) return;
        float t = Time.time, dt = Time.deltaTime;
        wetScan -= dt;
        bool scan = wetScan <= 0f;
        // Every 5 s this frame also prunes tracking entries for fighters that no longer exist.
        if (scan) wetScan = 5f;
        foreach (var f in fighters)
        {
            if (f == null || !f.IsAlive) continue;
            Vector3 p = f.transform.position;
            if ((p - pp).sqrMagnitude > 55f * 55f) continue;
            if (f.isMonster && f.monsterDef != null && f.monsterDef.sea) continue;
            // Non-sea monsters that aren't diving get a swim surface of 1 over open water, and
            // negative infinity on land or a deck.
            if (f.isMonster && !f.diving)
                f.swimSurface = gen.IsWater(p.x, p.z) && !OnSomeDeck(p) ? 1f : float.NegativeInfinity;
            // While the player is aboard, riding or diving, wading is suppressed and the entry
            // state is reset, so stepping off into water splashes again.
            if (f == player && (onBoat || Riding || diving)) { wetIn.Remove(f); continue; }
            float surf = 1f;
            // The surface is fixed at height 1; a body counts as wet from 2.6 below it to 0.25
            // above it.
            bool wet = gen.IsWater(p.x, p.z) && p.y < surf + 0.25f && p.y > surf - 2.6f && !OnSomeDeck(p);
            wetLast.TryGetValue(f, out Vector3 prev);
            // The position is stored before the wet test, so the speed below always measures a
            // single frame's movement.
            wetLast[f] = p;
            if (!wet)
            {
                // Hysteresis: the fighter stays entered until it is 0.8 above the surface, too
                // deep, off water or on a deck. A small hop between 0.25 and 0.8 therefore doesn't
                // trigger a fresh splash.
                if (!gen.IsWater(p.x, p.z) || p.y > surf + 0.8f || p.y < surf - 2.6f || OnSomeDeck(p)) wetIn.Remove(f);
                continue;
            }
            var at = new Vector3(p.x, surf, p.z);
            if (!wetIn.Contains(f))
            {
                wetIn.Add(f);
                // Entry splash size grows with body radius: radius 0.5 gives 0.35+0.2=0.55,
                // clamped to 0.3–1.
                WaterSplash(at, Mathf.Clamp(0.35f + f.bodyRadius * 0.4f, 0.3f, 1f), f == player || f.isMonster);
                wetNext[f] = t + 0.3f;
                continue;
            }
            // With no earlier position the lookup yields Vector3.zero and speed is taken as 0.
            float sp = prev == Vector3.zero ? 0f : Combat.Flat(p - prev).magnitude / Mathf.Max(dt, 0.001f);
            wetNext.TryGetValue(f, out float next);
            if (t < next) continue;
            if (sp > 0.6f)
            {
                // Step interval shrinks with speed, from 0.42 s at rest to 0.22 s at 7 m/s; at 3.5
                // m/s it is 0.32 s.
                wetNext[f] = t + Mathf.Lerp(0.42f, 0.22f, Mathf.Clamp01(sp / 7f));
                WaterRipple(at, 0.16f + Mathf.Min(sp, 8f) * 0.025f + f.bodyRadius * 0.1f);
                using (NetSync.Local()) for (int i = 0; i < 2; i++)
                    Fx.Mote(at + Random.insideUnitSphere * 0.3f, Vector3.up * Random.Range(1.2f, 2.4f) + Random.insideUnitSphere * 0.6f,
                        Color.white, VoxelFactory.Hex("bfeaff"), 0.07f, 0.45f, 6f);
                continue;
            }
            // Standing still leaves only a faint ring every 1.4–2.2 s.
            wetNext[f] = t + Random.Range(1.4f, 2.2f);
            WaterRipple(at, 0.1f);
        }
        if (scan)
        {
            List<Fighter> gone = null;
            foreach (var f in wetLast.Keys)
                if (f == null || !fighters.Contains(f)) (gone ?? (gone = new List<Fighter>())).Add(f);
            if (gone != null) foreach (var f in gone) { wetLast.Remove(f); wetNext.Remove(f); wetIn.Remove(f); }
        }
    }

    /// <summary>
    /// Spray from a projectile skimming the water. The caller's timer, passed by ref, throttles
    /// each projectile to one burst per 0.07 s.
    /// </summary>
    public static void ProjectileOverWater(Vector3 pos, Vector3 vel, float size, ref float timer)
    {
        var w = I;
        if (w == null || !w.running || w.gen == null || w.inSky || w.inDungeon || w.diving) return;
        timer -= Time.deltaTime;
        if (timer > 0f) return;
        timer = 0.07f;
        // Only projectiles flying between 0.2 and 2.1 high over water, and within 70 m of the
        // player, make spray.
        if (pos.y > 2.1f || pos.y < 0.2f || !w.gen.IsWater(pos.x, pos.z)) return;
        if (w.player != null && (pos - w.player.transform.position).sqrMagnitude > 70f * 70f) return;
        // The ripple sits on the animated sea height at this spot, offset by the base level of 1.
        var at = new Vector3(pos.x, 1f + w.SeaH(pos.x, pos.z, Time.time), pos.z);
        // Spray strength rises as the projectile flies lower above 1 and scales with its size,
        // clamped to 0.3–1.2.
        float amp = Mathf.Clamp01(NormDmg - (pos.y - 1f)) * Mathf.Clamp(size * 2f, 0.3f, 1.2f);
        w.WaterRipple(at, 0.12f + amp * 0.25f);
        var back = Combat.Flat(vel).normalized;
        // Motes fly back along the flat flight direction and upward, going higher with stronger
        // spray.
        using (NetSync.Local()) for (int i = 0; i < 3; i++)
            Fx.Mote(at, -back * Random.Range(0.5f, 2f) + Vector3.up * Random.Range(1.5f, 3.5f) * (0.5f + amp) + Random.insideUnitSphere * 0.5f,
                Color.white, VoxelFactory.Hex("bfeaff"), 0.06f + amp * 0.06f, 0.5f, 8f);
    }

    /// <summary>
    /// Impact splash for a projectile landing at or below 2.8 over water, within 90 m of the
    /// player.
    /// </summary>
    public static void ProjectileHitWater(Vector3 at, float size)
    {
        var w = I;
        if (w == null || !w.running || w.gen == null || w.inSky || w.inDungeon || w.diving) return;
        if (at.y > 2.8f || !w.gen.IsWater(at.x, at.z)) return;
        if (w.player != null && (at - w.player.transform.position).sqrMagnitude > 90f * 90f) return;
        // Splash size is 2.4 times the projectile size, clamped to 0.3–1.4; only projectiles
        // larger than 0.4 pass true as the last flag.
        w.WaterSplash(at, Mathf.Clamp(size * 2.4f, 0.3f, 1.4f), size > 0.4f);
    }

    // Esteira vista de cima: para cada barco, grava a cada ~0.1 s o local onde ele passou e
    // desenha uma fita atrás dele enquanto anda (mais larga e mais branca com a velocidade).
    void TrackWake(Transform ship, float halfW, float halfLen)
    {
        if (ship == null) return;
        // The first call for a ship builds its trail: a child object under root with a dynamic
        // mesh and renderer. Later calls only refresh the hull half sizes.
        if (!wakes.TryGetValue(ship, out WakeTrail tr))
        {
            tr = new WakeTrail { src = ship, halfW = halfW, halfLen = halfLen, last = ship.position };
            tr.go = new GameObject("Wake"); tr.go.transform.SetParent(root, false);
            tr.mesh = new Mesh { name = "wake" }; tr.mesh.MarkDynamic();
            tr.go.AddComponent<MeshFilter>().sharedMesh = tr.mesh;
            var mr = tr.go.AddComponent<MeshRenderer>();
            // One material is shared by every trail and created lazily; it uses the
            // Sprites/Default shader when present, else the unlit base shader. Render queue 3001
            // draws it after other transparent geometry.
            if (wakeMat == null) wakeMat = new Material(Shader.Find("Sprites/Default") != null ? Shader.Find("Sprites/Default") : VoxelFactory.UnlitBase.shader) { renderQueue = 3001 };
            mr.sharedMaterial = wakeMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            wakes[ship] = tr;
        }
        tr.halfW = halfW; tr.halfLen = halfLen;
    }

    void UpdateWakes()
    {
        // The local boat and active remote boats register or refresh their trails every frame;
        // trails of ships that stop registering keep fading on their existing points.
        if (boat != null && boat.gameObject.activeSelf && !boatSinking) TrackWake(boat, shipHalfW, shipHalfLen);
        foreach (var rb in remoteBoats.Values)
            if (rb.t != null && rb.active) TrackWake(rb.t, HalfWOf(rb.type), HalfLenOf(rb.type));
        if (wakes.Count == 0) return;
        float t = Time.time, dt = Mathf.Max(Time.deltaTime, 0.0001f);
        float nightK = Background.I != null ? Background.I.Night : 0f;
        // NF darkens colours toward night, dimming blue least and alpha by up to half.
        Color NF(Color c) => new Color(c.r * Mathf.Lerp(1f, 0.45f, nightK), c.g * Mathf.Lerp(1f, 0.5f, nightK),
            c.b * Mathf.Lerp(1f, 0.6f, nightK), c.a * Mathf.Lerp(1f, 0.5f, nightK));
        if (wakeMat != null)
            wakeMat.color = Color.Lerp(Color.white, new Color(0.42f, 0.52f, 0.66f, 0.55f), nightK);
        List<Transform> dead = null;
        foreach (var kv in wakes)
        {
            var w = kv.Value;
            // A trail is alive only while its ship exists, is active in the hierarchy and the
            // player is on the surface world.
            bool alive = w.src != null && w.src.gameObject.activeInHierarchy && !inSky && !inDungeon;
            if (alive)
            {
                Vector3 cur = w.src.position;
                float spUp = Combat.Flat(cur - w.last).magnitude / dt;
                // A displacement faster than EgAnimR in one frame is read as a teleport and
                // counted as zero speed.
                if (spUp > EgAnimR) spUp = 0f; // salto de jogador/resync — corta o espuma (o tremor seria gigante)
                // Exponential smoothing at rate 4/s: at 60 fps each frame moves about 6.5% of the
                // way toward the new speed.
                w.speed = Mathf.Lerp(w.speed, spUp, 1f - Mathf.Exp(-dt * 4f));
                w.last = cur;
                Vector3 fwd = Combat.Flat(w.src.forward).normalized;
                Vector3 right = Vector3.Cross(Vector3.up, fwd);
                // Speed maps to 0–1 over 1 to 31 m/s; 16 m/s gives 0.5.
                float spd01 = Mathf.Clamp01((w.speed - 1f) / 30f);

                // marca: um ponto a cada 0.1 s enquanto o barco anda
                w.sampleT -= dt;
                if (w.sampleT <= 0f && w.speed > 1.2f)
                {
                    w.sampleT = 0.1f;
                    Vector3 at = cur - fwd * w.halfLen * 0.92f;
                    // Points are appended in time order at 0.92 of the half length behind centre.
                    // Their strength k runs from 0.35 at low speed to 1.0 at full speed.
                    w.pts.Add(new WakePt { p = at, right = right, t = t, k = 0.35f + spd01 * 0.65f });
                }

                // Espuma lateral rente à borda do casco: sopra para trás e para os lados e some
                // rápido.
                if (w.speed > 1.5f)
                {
                    // Foam motes are spawned only within 90 m of the player, or anywhere when
                    // there is no player.
                    if (player == null || (cur - player.transform.position).sqrMagnitude < 90f * 90f)
                    {
                        // The accumulator spawns 10 to 70 motes per second, and whole units are
                        // spent in the loop below.
                        w.foamAcc += dt * Mathf.Lerp(10f, 70f, spd01);
                        float top = 1f + SeaH(cur.x, cur.z, t) + 0.05f;
                        Vector3 inh = -fwd * w.speed;
                        using (NetSync.Local())
                        {
                            while (w.foamAcc >= 1f)
                            {
                                w.foamAcc -= 1f;
                                float sd = Random.value < 0.5f ? -1f : 1f;
                                float mode = Random.value;
                                // Mote types are picked at random: 35% bow spray thrown sideways,
                                // 40% flat foam along the hull sides, 25% spray off the stern.
                                if (mode < 0.35f)
                                {
                                    Vector3 at = cur + fwd * w.halfLen * Random.Range(0.55f, 0.85f)
                                        + right * sd * w.halfW * Random.Range(0.6f, 1f);
                                    at.y = top + 0.1f;
                                    Vector3 vv = right * sd * Random.Range(1.5f, 3.5f) * (0.5f + spd01)
                                        + Vector3.up * Random.Range(1.5f, 3.5f) * (0.4f + spd01) + inh * 0.15f;
                                    Fx.Mote(at, vv, NF(Color.white),
                                        NF(new Color(0.85f, 0.95f, 1f, 0.6f)),
                                        Random.Range(0.08f, 0.2f), Random.Range(0.45f, 0.8f), 9f);
                                }
                                else if (mode < 0.75f)
                                {
                                    // espuma rente ao casco: o rastro branco que os
                                    // barcos reais deixam — fica boiando e desmancha
                                    Vector3 at = cur + fwd * w.halfLen * Random.Range(-0.9f, 0.6f)
                                        + right * sd * w.halfW * Random.Range(0.95f, 1.35f);
                                    at.y = top + 0.02f;
                                    Vector3 vv = right * sd * Random.Range(0.4f, 1.2f) + inh * Random.Range(0.05f, 0.2f);
                                    Fx.Mote(at, vv, NF(new Color(0.97f, 1f, 1f, 0.9f)),
                                        new Color(0.75f, 0.9f, 1f, 0f),
                                        Random.Range(0.26f, 0.48f), Random.Range(0.9f, 1.6f), 0f);
                                }
                                else
                                {
                                    // borrifo que voa por cima e cai
                                    Vector3 at = cur - fwd * w.halfLen * Random.Range(0.85f, 1.1f)
                                        + right * Random.Range(-w.halfW, w.halfW) * 0.8f;
                                    at.y = top + 0.05f;
                                    Vector3 vv = inh * Random.Range(0.05f, 0.25f) + Vector3.up * Random.Range(0.5f, 1.8f)
                                        + right * Random.Range(-1f, 1f);
                                    Fx.Mote(at, vv, NF(Color.white),
                                        new Color(0.8f, 0.94f, 1f, 0f),
                                        Random.Range(0.22f, 0.42f), Random.Range(0.6f, 1.1f), 4f);
                                }
                            }
                        }
                    }
                }

                // anéis da proa e da popa enquanto anda de verdade — o espelho d'água treme
                w.rippleT -= dt;
                if (w.rippleT <= 0f && w.speed > 2f)
                {
                    // Ripple spacing shrinks from 0.45 s to 0.18 s as speed rises. Each pass drops
                    // rings at both bow corners and at the stern.
                    float interval = Mathf.Lerp(0.45f, 0.18f, spd01);
                    w.rippleT = interval;
                    Vector3 front = cur + fwd * w.halfLen * 0.8f;
                    WaterRipple(front + right * w.halfW, 0.25f + spd01 * 0.5f);
                    WaterRipple(front - right * w.halfW, 0.25f + spd01 * 0.5f);
                    WaterRipple(cur - fwd * w.halfLen, 0.2f + spd01 * 0.4f);
                }
            }
            while (w.pts.Count > 0 && t - w.pts[0].t > 7f) w.pts.RemoveAt(0);
            // A dead trail is removed only after its last point has expired, so a vanished ship's
            // ribbon fades out over up to 7 s.
            if (!alive && w.pts.Count == 0) { (dead ?? (dead = new List<Transform>())).Add(kv.Key); continue; }
            BuildWakeMesh(w, t);
        }
        // Destruction runs after the loop because wakes cannot change during enumeration.
        if (dead != null) foreach (var s in dead)
        {
            var w = wakes[s];
            if (w.go != null) Object.Destroy(w.go);
            if (w.mesh != null) Object.Destroy(w.mesh);
            wakes.Remove(s);
        }
    }

    /// <summary>
    /// Rebuilds the ribbon every frame from the trail's points: five vertices per sample across the
    /// width, joined into quads between consecutive samples.
    /// </summary>
    void BuildWakeMesh(WakeTrail w, float t)
    {
        // Maps 0–1 to a byte alpha, clamped to 0–255.
        static byte A(float x) => (byte)Mathf.Clamp(x * 255f, 0f, 255f);
        w.v.Clear(); w.c.Clear(); w.tri.Clear();
        int n = w.pts.Count;
        // The extra final sample links the ribbon to the ship's current stern, and is added only
        // while the ship is present and moving at 1.2 or more.
        for (int i = 0; i <= n; i++) // i == n é o elo até a nave agora
        {
            WakePt p;
            if (i < n) p = w.pts[i];
            else
            {
                if (w.src == null || !w.src.gameObject.activeInHierarchy || w.speed < 1.2f) break;
                Vector3 f = Combat.Flat(w.src.forward).normalized;
                p = new WakePt { p = w.src.position - f * w.halfLen * 0.92f, right = Vector3.Cross(Vector3.up, f), t = t,
                    k = 0.35f + Mathf.Clamp01((w.speed - 1f) / 30f) * 0.65f };
            }
            float age = t - p.t, a01 = Mathf.Clamp01(age / 7f);
            // Width spreads with age; halfW 2, k 1 and age 2 give 2·(0.75+2·1.6)=7.9.
            float hw = w.halfW * (0.75f + age * (0.7f + p.k * 0.9f));
            // Fade is quadratic in age over 7 s: at 3.5 s it is 0.25·k.
            float fade = (1f - a01) * (1f - a01) * p.k;
            float ty = 1f + SeaH(p.p.x, p.p.z, t) + 0.05f;
            // The shimmer comes from the sample's own timestamp, so each slice keeps a fixed
            // brightness variation rather than flickering.
            float shim = 0.85f + 0.15f * Mathf.Sin(p.t * 13.7f), cx = p.p.x, cz = p.p.z;
            var q = new Vector3(cx, ty, cz);
            // Outer edges have zero alpha and the bands at 0.62 of the width are brightest, so the
            // ribbon blurs out sideways.
            w.v.Add(q - p.right * hw); w.c.Add(new Color32(235, 248, 255, 0));
            w.v.Add(q - p.right * hw * 0.62f); w.c.Add(new Color32(255, 255, 255, A(fade * 0.85f * shim)));
            w.v.Add(q); w.c.Add(new Color32(220, 244, 255, A(fade * (0.55f - a01 * 0.3f))));
            w.v.Add(q + p.right * hw * 0.62f); w.c.Add(new Color32(255, 255, 255, A(fade * 0.85f * shim)));
            w.v.Add(q + p.right * hw); w.c.Add(new Color32(235, 248, 255, 0));
        }
        int segs = w.v.Count / 5;
        // Each pair of samples yields four strips of two triangles, linking vertex j of one slice
        // with vertex j of the next.
        for (int i = 0; i < segs - 1; i++) for (int j = 0; j < 4; j++)
        { int a = i * 5 + j, b = a + 5; w.tri.Add(a); w.tri.Add(b); w.tri.Add(a + 1); w.tri.Add(a + 1); w.tri.Add(b); w.tri.Add(b + 1); }
        w.mesh.Clear();
        // With fewer than two slices there is nothing to join, and the mesh stays empty.
        if (segs < 2) return;
        w.mesh.SetVertices(w.v); w.mesh.SetColors(w.c); w.mesh.SetTriangles(w.tri, 0);
        w.mesh.RecalculateBounds();
    }

    /// <summary>
    /// Destroys every wake and wind streak object, along with their meshes and materials, and
    /// forgets all ripples and wading state.
    /// </summary>
    void ClearWater()
    {
        foreach (var w in wakes.Values)
        {
            if (w.go != null) Object.Destroy(w.go);
            if (w.mesh != null) Object.Destroy(w.mesh);
        }
        wakes.Clear();
        ripples.Clear();
        foreach (var ws in windStreaks)
        {
            if (ws.t != null) Object.Destroy(ws.t.gameObject);
            if (ws.m != null) Object.Destroy(ws.m);
        }
        windStreaks.Clear();
        wetNext.Clear(); wetLast.Clear(); wetIn.Clear();
    }

    static Vector3 SeaWind(float t)
    {
        // Slow Perlin drift turns the angle through up to about two full turns, giving a unit
        // direction on the horizontal plane.
        float a = Mathf.PerlinNoise(t * 0.01f, 3.7f) * Mathf.PI * 4f;
        return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
    }

    void UpdateWindStreaks(Vector3 pp)
    {
        float dt = Time.deltaTime, t = Time.time;
        // Streaks persist only on the surface, out of water, and when the player is on a boat,
        // riding, over deep water or near the sea.
        bool ok = !inSky && !inDungeon && !diving && gen != null
            && (onBoat || Riding || (gen.IsDeep(pp.x, pp.z) || NearSea(pp)));
        float spd01 = onBoat ? Mathf.Clamp01(Mathf.Abs(boatSpeed) / Mathf.Max(1f, BoatMax)) : 0f;
        windSpawnT -= dt;
        foreach (var w in windStreaks)
        {
            if (w.t == null || !w.t.gameObject.activeSelf) continue;
            w.age += dt;
            // Expired streaks, or every streak once the conditions fail, are deactivated rather
            // than destroyed.
            bool die = w.age >= w.life || !ok;
            if (die) { w.t.gameObject.SetActive(false); continue; }
            w.p += w.v * dt;
            Vector3 at = w.p + Vector3.up * Mathf.Sin(w.age * 3f + w.life * 7f) * 0.25f;
            // f rises from 0 to 1 and back over the streak's life, growing its length and opacity
            // in, then out.
            float f = Mathf.Sin(w.age / w.life * Mathf.PI);
            w.t.position = at;
            w.t.rotation = Quaternion.LookRotation(w.v.normalized);
            w.t.localScale = new Vector3(0.035f, 0.035f, w.len * (0.5f + f * 0.5f));
            w.m.color = new Color(1f, 1f, 1f, w.a * f);
        }
    }

    void SwaySails(Transform ship, float speed01 = 0f, float seed = 0f)
    {
        if (ship == null) return;
        // Sail strips are found once per ship by the name "Strip", inactive children included, and
        // cached.
        if (!sailStrips.TryGetValue(ship, out var strips))
        {
            strips = new List<Transform>();
            foreach (var t in ship.GetComponentsInChildren<Transform>(true))
                if (t.name == "Strip") strips.Add(t);
            sailStrips[ship] = strips;
            // manter o cache enxuto se muitos navios passarem pelo mundo
            if (sailStrips.Count > 24)
            {
                List<Transform> dead = null;
                foreach (var k in sailStrips.Keys)
                    if (k == null) (dead ?? (dead = new List<Transform>())).Add(k);
                if (dead != null) foreach (var d in dead) sailStrips.Remove(d);
            }
        }
        float time = Time.time + seed;
        float mag = 0.45f + speed01 * 0.55f; // vela ferrada quase parada, aberta no vento
        for (int i = 0; i < strips.Count; i++)
        {
            var st = strips[i]; if (st == null) continue;
            float h = st.localPosition.y;
            // Phase by index and height makes neighbouring strips flutter out of step.
            float phase = i * 0.73f + h * 0.9f;
            // Roll speeds up with ship speed from 2.2 to 4.6 rad/s. Its amplitude works out to
            // about 3.6° at rest and 3.5° at full speed.
            float roll = Mathf.Sin(time * (2.2f + speed01 * 2.4f) + phase) * (3.5f + 4.5f * (1f - speed01)) * mag;
            float yaw = Mathf.Sin(time * 0.9f + phase * 0.5f) * 2.2f;
            st.localRotation = Quaternion.Euler(roll, yaw, Mathf.Sin(time * 1.3f + phase) * 1.2f);
        }
    }

    void UpdateFallSound(Waterfall w, Vector3 pp, float d)
    {
        if (w.path == null || w.path.Length == 0) return;
        if (w.snd == null)
        {
            // The source is created lazily, once the listener comes within HeroRaidDrop.
            if (d > HeroRaidDrop) return;
            if (!fallClipLoaded)
            {
                // The flag is set before loading, so a missing clip is looked up only once.
                fallClipLoaded = true;
                fallClip = Resources.Load<AudioClip>("SfxAmb/Waterfall");
            }
            if (fallClip == null) return;
            var go = new GameObject("SomCachoeira");
            go.transform.SetParent(w.go.transform, false);
            w.snd = go.AddComponent<AudioSource>();
            w.snd.clip = fallClip; w.snd.loop = true; w.snd.volume = 0f; w.snd.playOnAwake = false;
            w.snd.spatialBlend = 0.85f; w.snd.rolloffMode = AudioRolloffMode.Linear; w.snd.dopplerLevel = 0f;
            // Streams get shorter audible ranges than full falls, and wider falls reach farther.
            w.snd.minDistance = (w.site.stream ? 4f : 10f) + w.site.width;
            w.snd.maxDistance = (w.site.stream ? 45f : 130f) + w.site.width * 2f;
            // A random start offset keeps several waterfalls from playing in unison.
            w.snd.time = Random.Range(0f, fallClip.length * 0.9f);
        }
        Vector3 nearest = w.path[0];
        float best = float.MaxValue;
        for (int i = 0; i + 1 < w.path.Length; i++) // ponto mais próximo do ouvinte ao longo do traçado
        {
            Vector3 a = w.path[i], ab = w.path[i + 1] - a;
            // The listener is projected onto each segment with the parameter clamped to 0–1. The
            // source then sits at the closest point along the whole path.
            float k2 = Mathf.Clamp01(Vector3.Dot(pp - a, ab) / Mathf.Max(0.0001f, ab.sqrMagnitude));
            Vector3 c = a + ab * k2;
            float dist = (c - pp).sqrMagnitude;
            if (dist < best) { best = dist; nearest = c; }
        }
        w.snd.transform.position = nearest;
        float vol = Sfx.I != null ? Sfx.I.ambVolume : 1f;
        bool should = Mathf.Sqrt(best) < w.snd.maxDistance + 10f && !diving; // submerso, só a água no ouvido
        // Volume moves at 0.6 per second toward its target, so rising from 0 to 0.6 takes one
        // second.
        w.snd.volume = Mathf.MoveTowards(w.snd.volume, should ? w.vol * vol : 0f, Time.deltaTime * 0.6f);
        // Playback starts once volume rises above 0.001 and stops when it fades back down.
        if (w.snd.volume > 0.001f && !w.snd.isPlaying) w.snd.Play();
        else if (w.snd.volume <= 0.001f && w.snd.isPlaying) w.snd.Stop();
    }
}

}
