/*
 * Runs timed weapons, draws a per-fighter aura that grows with tier, caches UI strings, and builds
 * voxel models of floating mini weapons. Each weapon's Tick counts timer down by frame time and
 * does nothing until it reaches zero while P is set. With no target in range it retries after a
 * short fixed delay; otherwise it rearms through Cd and fires. AuraFx builds its parts the first
 * time a tier needs them. Each Update then moves, recolours and spins those parts and spawns
 * particles from accumulators that carry fractional counts between frames.
 */
using System;
using UnityEngine;
namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        private class WLightning : SWeapon
        {
            public override void Tick(float dt)
            {
                // Searches a 15-unit radius; finding nobody rearms at 0.3 s instead of the full
                // cooldown, so the weapon reacts soon after an enemy comes into range.
                timer -= dt; if (timer > 0f || P == null) return; var n = Near(15f);
                if (n.Count == 0) { timer = 0.3f; return; }
                timer = Cd(1.8f);
                // Bolt count grows with CLv and Extra, e.g. CLv 2 and Extra 1 give 4 bolts; the
                // glow colour is halfway between Col and white.
                int bolts = 1 + CLv + Extra; Color lc = Color.Lerp(Col, Color.white, 0.5f);
                // Ends as the position of the last struck target, which is where the single shared
                // glow is drawn after the loop.
                Vector3 relief = Vector3.zero;
                for (int i = 0; i < bolts; i++)
                {
                    // Each bolt draws its own random index, so one enemy can take several bolts in
                    // the same volley.
                    var F = n[UnityEngine.Random.Range(0, n.Count)];
                    Vector3 fp = F.transform.position;
                    Fx.Lightning(O, fp + Vector3.up * 0.8f, lc, 0.2f + 0.015f * CLv, 8, 0.22f);
                    var h = H(Dmg(12f), 0.35f);
                    if (F.TakeHit(h)) HitFx(F);
                    relief = fp;
                }
                // The counter is raised around GlowAt and lowered in finally, so it returns to its
                // prior value even if GlowAt throws.
                Fx.ownFx++;
                try { Fx.GlowAt(relief, lc, 7f, UltHitRefill, 0.25f); }
                finally { Fx.ownFx--; }
                Sfx.Play(Snd.Thunder, 0.25f, 1.4f, 0.06f); Fire();
            }
        }
        private class WSound : SWeapon
        {
            public override void Tick(float dt)
            {
                timer -= dt; if (timer > 0f || P == null) return;
                // Firing only needs an enemy within 7·Area, while the blast radius below is (5 +
                // 0.7·CLv)·Area; at CLv 3 and Area 1 that is 7.1.
                if (Near(7f * Area).Count == 0) { timer = 0.3f; return; }
                timer = Cd(3f);
                Vector3 c = P.transform.position; float rad = (5f + CLv * 0.7f) * Area;
                // The radius is divided by AreaSelf before the radial hit; the rings below still
                // use the undivided rad.
                Combat.Radial(P, c, rad / AreaSelf, H(Dmg(9f), 0.15f), 14f);
                // Each echo is a coroutine on m, 0.3 s later and 15% wider than the previous one,
                // at 70% damage: i = 0 gives 0.3 s and 1.15·rad, i = 1 gives 0.6 s and 1.3·rad.
                for (int i = 0; i < Extra; i++)
                    m.StartCoroutine(Echo(0.30f * (i + 1), rad * (1f + 0.15f * (i + 1)), Dmg(9f) * 0.7f, 0.15f, 14f));
                // Ondas empilhadas largas e baixas + chuva de cartas.
                Fx.Ring(c + Vector3.up * 0.8f, UltPerHit, Col, 28, rad * 3.0f, 0.80f, 0.36f * VisLv, 0.42f);
                // A second, smaller ring is drawn lower, at 2.3·rad against the first ring's
                // 3·rad.
                Fx.Ring(c + Vector3.up * 0.3f, 0.40f, Color.Lerp(Col, Color.white, UltPerHit), 18, rad * 2.3f, 0.30f, 0.24f, 0.32f);
                // Three cards appear at random spots within ±1 unit horizontally and 2.4 units
                // above the caster.
                for (int i = 0; i < 3; i++)
                    Fx.ArcanaCard(c + new Vector3(UnityEngine.Random.Range(-1f, 1f), 2.4f, UnityEngine.Random.Range(-1f, 1f)), ArcanaCardFx.MiniNoteId(UnityEngine.Random.Range(0, 6), UnityEngine.Random.Range(0, 4)), 0.90f);
                Sfx.Play(Snd.Pluck, 0.5f, 1.335f, 0f); Fire();
            }
        }
        private class WBullets : SWeapon
        {
            public override void Tick(float dt)
            {
                timer -= dt; if (timer > 0f || P == null) return;
                // Aims only at the nearest fighter within 16 units and rearms at 0.2 s when there
                // is none.
                var F = Nearest(16f); if (F == null) { timer = 0.2f; return; }
                timer = Cd(0.42f);
                // From CLv 3 on the base volley is two projectiles, and Extra adds more on top.
                int proj = (CLv >= 3 ? 2 : 1) + Extra;
                Vector3 so = O;
                // Every projectile shares one aim direction: from O to a point 0.9 above the
                // target's feet.
                Vector3 d = (F.transform.position + Vector3.up * 0.9f - so).normalized;
                for (int i = 0; i < proj; i++)
                {
                    // The style is set again before each Spawn call, so every projectile in the
                    // volley gets it.
                    Projectile.NextStyle = Bagunca ? ProjStyle.Rocket : ProjStyle.Chonk;
                    // The yaw offset is (i − (proj − 1)/2)·8 degrees, which centres the fan on the
                    // aim line: proj 3 gives −8, 0, +8 and proj 2 gives −4, +4. Speed is 38 along
                    // the rotated direction.
                    var pj = Projectile.Spawn(P, so,
                        Quaternion.Euler(0f, (i - (proj - 1) * 0.5f) * 8f, 0f) * d * 38f,
                        0.30f, H(Dmg(5f), 0.05f), 2f, Col, 0.2f * VisLv, 0.7f * Reach);
                    // Spawn may return null; the hit callback is attached only to projectiles that
                    // exist.
                    if (pj != null) pj.onHitFighter = HitFxCb;
                }
                // Only the sound depends on Bagunca; Fire() comes after the whole if/else and runs
                // in both cases.
                if (Bagunca) Sfx.Play(Snd.Splash, 0.14f, 1.7f);
                else Sfx.Play(Snd.Bolt, 0.2f, 1.6f); Fire();
            }
        }
        /// <summary>
        /// One aura per fighter. Parts are created lazily under the mode root and hidden instead of
        /// destroyed, so a fighter whose tier drops keeps the built objects.
        /// </summary>
        private sealed class AuraFx
        {
            Transform root; Transform ringA; Transform ringB; Transform halo;
            readonly Transform[] shards = new Transform[4];
            MeshRenderer[] ringAR; MeshRenderer[] ringBR; MeshRenderer[] haloR;
            readonly MeshRenderer[] shardR = new MeshRenderer[4];
            /// <summary>
            /// Each accumulator holds a fractional particle count for one emitter, so spawn rates
            /// do not depend on frame rate.
            /// </summary>
            float acc, accFlame, accStreak, accSpark, accStar;
            /// <summary>
            /// colored is the tier whose materials were last applied. hueStep is the last hue
            /// frame, and −1 forces the next cycle to repaint.
            /// </summary>
            int colored = -1; int hueStep = -1;
            /// <summary>
            /// Static, so all auras share the twelve hue materials, created on the first call.
            /// </summary>
            static Material[] hueMats;
            static Material Hue(int i)
            {
                if (hueMats == null) { hueMats = new Material[12]; for (int k = 0; k < 12; k++) hueMats[k] = VoxelFactory.Unlit(Color.HSVToRGB(k / 12f, 0.45f, 1f)); }
                // The double modulo keeps negative indices in range: i = −1 gives ((−1 % 12) + 12)
                // % 12 = 11.
                return hueMats[((i % 12) + 12) % 12];
            }
            /// <summary>
            /// Places n cubes evenly around a circle of radius r at height y. Each cube turns to
            /// face along the circle's tangent, and the renderers come back in placement order.
            /// </summary>
            static MeshRenderer[] Ring(Transform parent, out Transform ring, string name,
                int n, float r, Vector3 size, Color c, float y)
            {
                ring = VoxelFactory.Pivot(parent, new Vector3(0f, y, 0f), name);
                var ms = new MeshRenderer[n];
                for (int i = 0; i < n; i++)
                {
                    float a = i * Mathf.PI * 2f / n;
                    var go = VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r),
                        size, c, true, false, false, "v");
                    // (−sin a, 0, cos a) is the tangent at angle a; at a = 0 the cube faces +z.
                    go.transform.localRotation = Quaternion.LookRotation(new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a)));
                    ms[i] = go.GetComponent<MeshRenderer>();
                }
                return ms;
            }
            /// <summary>
            /// Thresholds: ringA from tier 1, shards from 4, ringB from 5, halo from 7. Each part
            /// is built once, when its reference is still null.
            /// </summary>
            void Ensure(Transform parent, int tier)
            {
                if (root == null) root = VoxelFactory.Pivot(parent, Vector3.zero, "Aura");
                if (tier >= 1 && ringA == null) ringAR = Ring(root, out ringA, "AnelA", 16, 0.75f, new Vector3(0.16f, 0.025f, 0.05f), Color.white, 0.06f);
                if (tier >= 5 && ringB == null) ringBR = Ring(root, out ringB, "AnelB", 20, 1.02f, new Vector3(0.13f, AuraMovePerTier, 0.04f), Color.white, 0.04f);
                if (tier >= 7 && halo == null) haloR = Ring(root, out halo, "Aureola", 10, 0.36f, new Vector3(0.1f, AuraDmgPerTier, 0.05f), Color.white, 2.45f);
                if (tier >= 4 && shards[0] == null)
                    for (int i = 0; i < 4; i++)
                    {
                        var go = VoxelFactory.Cube(root, Vector3.zero, Vector3.one * 0.1f, Color.white, true, false, false, "v");
                        shards[i] = go.transform; shardR[i] = go.GetComponent<MeshRenderer>();
                    }
            }
            static void SetMat(MeshRenderer[] rs, Material m)
            {
                if (rs == null) return;
                for (int i = 0; i < rs.Length; i++) if (rs[i] != null) rs[i].sharedMaterial = m;
            }
            static void Show(Transform t, bool on) { if (t != null && t.gameObject.activeSelf != on) t.gameObject.SetActive(on); }
            public void Update(SurvivorsMode m, Fighter f, int tier, float dt, bool remote)
            {
                // No fighter, tier 0 or no mode root hides the aura and skips all work.
                if (f == null || tier <= 0 || m.root == null)
                {
                    if (root != null && root.gameObject.activeSelf) root.gameObject.SetActive(false);
                    return;
                }
                Vector3 fp = f.transform.position;
                // Remote fighters farther than 45 units from the camera are hidden. Comparing
                // squared lengths (2025) avoids a square root.
                if (remote && (fp - m.CamPos()).sqrMagnitude > 45f * 45f)
                {
                    if (root != null && root.gameObject.activeSelf) root.gameObject.SetActive(false);
                    return;
                }
                Ensure(m.root, tier);
                if (!root.gameObject.activeSelf) root.gameObject.SetActive(true);
                root.position = fp;
                float t = Time.time;
                Color col = AuraColor(tier);
                Color hot = Color.Lerp(col, Color.white, 0.55f);
                // Materials are reapplied only when the tier changes. Resetting hueStep makes the
                // hue cycle repaint over those colours on its next check.
                if (colored != tier)
                {
                    colored = tier; hueStep = -1;
                    SetMat(ringAR, VoxelFactory.Unlit(hot));
                    SetMat(ringBR, VoxelFactory.Unlit(col));
                    SetMat(haloR, VoxelFactory.Unlit(new Color(1f, 0.88f, 0.45f)));
                    SetMat(shardR, VoxelFactory.Unlit(hot));
                }
                if (tier >= 6)
                {
                    // The step advances six times per second, so the hues shift every 1/6 s.
                    int step = Mathf.FloorToInt(t * 6f);
                    if (step != hueStep)
                    {
                        hueStep = step;
                        // Adding the cube index spreads consecutive hues around the ring. Below
                        // tier 8, ringB and the shards keep the tier colours.
                        if (ringAR != null) for (int i = 0; i < ringAR.Length; i++) ringAR[i].sharedMaterial = Hue(step + i);
                        if (tier >= 8)
                        {
                            // The +6 puts ringB half the twelve-colour palette away from ringA at
                            // the same index.
                            if (ringBR != null) for (int i = 0; i < ringBR.Length; i++) ringBR[i].sharedMaterial = Hue(step + i + 6);
                            for (int i = 0; i < 4; i++) if (shardR[i] != null) shardR[i].sharedMaterial = Hue(step * 2 + i * 3);
                        }
                    }
                }
                // Visibility is re-evaluated every frame, so parts built at a higher tier hide
                // again when the tier falls.
                Show(ringA, tier >= 1); Show(ringB, tier >= 5); Show(halo, tier >= 7);
                for (int i = 0; i < 4; i++) Show(shards[i], tier >= 4);
                // ringA turns at 30°/s, ringB at −45°/s in the opposite direction, and the halo at
                // 60°/s.
                if (ringA != null) ringA.localRotation = Quaternion.Euler(0f, t * 30f, 0f);
                if (ringB != null) ringB.localRotation = Quaternion.Euler(0f, -t * 45f, 0f);
                if (halo != null)
                {
                    halo.localRotation = Quaternion.Euler(0f, t * 60f, 0f);
                    // The halo bobs ±0.04 around its build height of 2.45, with a period of π
                    // seconds.
                    halo.localPosition = new Vector3(0f, 2.45f + Mathf.Sin(t * 2f) * 0.04f, 0f);
                }
                if (tier >= 4)
                    for (int i = 0; i < 4; i++)
                    {
                        if (shards[i] == null) continue;
                        // The four shards sit 90° apart on a 0.85-radius orbit and advance 1.6
                        // rad/s.
                        float a = t * 1.6f + i * Mathf.PI * 0.5f;
                        shards[i].localPosition = new Vector3(Mathf.Cos(a) * 0.85f,
                            1.15f + Mathf.Sin(t * ReviveRange + i) * 0.15f, Mathf.Sin(a) * 0.85f);
                        shards[i].localRotation = Quaternion.Euler(45f, t * MiniSize + i * 30f, 45f);
                    }
                // Particles setting 0 gives a multiplier of 0, 1 gives 0.5, and anything higher
                // gives 1. Performance level 2 or more and remote fighters each halve it, so
                // setting 1 for a remote fighter gives 0.25.
                float ek = GfxPrefs.Particles <= 0 ? 0f : GfxPrefs.Particles == 1 ? 0.5f : 1f;
                if (PerfTier.Level >= 2) ek *= 0.5f;
                if (remote) ek *= 0.5f;       // dos aliados só metade — chuva grande de vários players
                // A zero multiplier ends Update here, after the geometry has been updated but
                // before any particles spawn.
                if (ek <= 0f) return;
                // The end colour is the aura colour with zero alpha, so motes fade out.
                Color c0 = col; c0.a = 0f;
                if (tier >= 2)
                {
                    // Rate is 8 per second times ek, and the cap of 3 limits the burst after a
                    // long frame. With ek 1 and dt 0.05 the accumulator gains 0.4, so one mote
                    // spawns about every 2.5 frames.
                    acc = Mathf.Min(acc + 8f * ek * dt, 3f);
                    while (acc >= 1f)
                    {
                        acc -= 1f;
                        float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                        Fx.Mote(fp + new Vector3(Mathf.Cos(ang) * 0.7f, 0.1f, Mathf.Sin(ang) * 0.7f),
                            new Vector3(0f, PulseDelay, 0f), hot, c0, 0.08f, 0.9f);
                    }
                }
                if (tier >= 3)
                {
                    accFlame = Mathf.Min(accFlame + 10f * ek * dt, 3f);
                    // At tier 3 the flame start colour is plain orange; above that it is blended
                    // halfway toward the aura colour.
                    Color a0 = tier == 3 ? new Color(1f, 0.7f, 0.3f) : Color.Lerp(new Color(1f, 0.7f, 0.3f), col, 0.5f);
                    Color a1 = new Color(1f, 0.3f, 0.1f, 0f);
                    while (accFlame >= 1f)
                    {
                        accFlame -= 1f;
                        float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                        Fx.Mote(fp + new Vector3(Mathf.Cos(ang) * 0.45f, 0.15f, Mathf.Sin(ang) * 0.45f),
                            new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UltHitRefill, UnityEngine.Random.Range(-0.3f, 0.3f)),
                            a0, a1, 0.17f, 0.5f);
                    }
                }
                if (tier >= 5)
                {
                    // Streaks have a lower cap of 2, so at most two spawn in one frame.
                    accStreak = Mathf.Min(accStreak + 3f * ek * dt, 2f);
                    while (accStreak >= 1f)
                    {
                        accStreak -= 1f;
                        float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                        Fx.Sparks(fp + new Vector3(Mathf.Cos(ang) * 0.9f, 0.1f, Mathf.Sin(ang) * 0.9f),
                            Vector3.up, col, 1, 7f, 0.05f, 0.45f);
                    }
                }
                if (tier >= 6)
                {
                    accSpark = Mathf.Min(accSpark + 6f * ek * dt, 2f);
                    while (accSpark >= 1f)
                    {
                        accSpark -= 1f;
                        // Each spark gets a random pastel hue (saturation 0.35), and its fade
                        // colour is the same hue with zero alpha.
                        Color rc = Color.HSVToRGB(UnityEngine.Random.value, 0.35f, 1f);
                        Fx.Mote(fp + Vector3.up * PulseDelay + UnityEngine.Random.insideUnitSphere * PulseDelay,
                            Vector3.zero, Color.Lerp(rc, Color.white, 0.5f), new Color(rc.r, rc.g, rc.b, 0f), 0.06f, 0.4f);
                    }
                }
                if (tier >= 7)
                {
                    accStar = Mathf.Min(accStar + 5f * ek * dt, 2f);
                    while (accStar >= 1f)
                    {
                        accStar -= 1f;
                        Fx.Mote(fp + new Vector3(UnityEngine.Random.Range(-0.6f, UltPerHit), ReviveRange,
                                UnityEngine.Random.Range(-0.6f, UltPerHit)),
                            new Vector3(0f, -0.4f, 0f), new Color(1f, 0.97f, 0.8f), new Color(1f, 0.85f, 0.4f, 0f), 0.09f, 0.9f);
                    }
                }
            }
            /// <summary>
            /// Destroying the root also removes every child part. With the references cleared,
            /// Ensure rebuilds the parts on the next Update.
            /// </summary>
            public void Dispose()
            {
                if (root != null) UnityEngine.Object.Destroy(root.gameObject);
                root = ringA = ringB = halo = null;
                for (int i = 0; i < 4; i++) shards[i] = null;
            }
        }
        private class CrystalSlot { public CKind kind; public int lv; public float pw; }
        private class CrystalVis { public Transform t; public MeshRenderer[] outer; public int kind = -1; public bool bag; public Transform sticker; }
        private class ForgeLine
        {
            public string id; public string name; public string glyph; public Color col;
            public int[] cost; public Func<int, string> effect;
            /// <summary>
            /// There is one cost entry per level, so the cost array length is the highest level.
            /// </summary>
            public int Max => cost.Length;
        }
        private sealed class CrystalFountain { public Fighter f; public Transform vis; public Color col; public float sparkT; }
        private sealed class IdleBrain : IFighterBrain
        {
            /// <summary>
            /// Returns the default command on every tick and ignores the fighter.
            /// </summary>
            public FighterCommand Tick(Fighter self) { return default; }
        }
        private sealed class GearDef
        {
            public string name, desc, glyph; public bool armor; public Color col;
            /// <summary>
            /// The hex colour string is converted once, when the definition is built.
            /// </summary>
            public GearDef(string n, bool a, string d, string g, string c) { name = n; armor = a; desc = d; glyph = g; col = VoxelFactory.Hex(c); }

        }
        private sealed class NumText
        {
            readonly string pre; readonly string post;
            /// <summary>
            /// int.MinValue serves as the "nothing cached yet" marker for the last formatted
            /// number.
            /// </summary>
            int v = int.MinValue; string s = "";
            public NumText(string pre = "", string post = "") { this.pre = pre; this.post = post; }
            /// <summary>
            /// The string is rebuilt only when n differs from the cached value, so calling this
            /// every frame with an unchanged number creates no new string.
            /// </summary>
            public string Get(int n) { if (n != v) { v = n; s = pre + n + post; } return s; }
        }
        private sealed class ClockText
        {
            int v = int.MinValue; bool plus; string s = "";
            public string Get(float sec, bool plusSign)
            {
                // Negative times clamp to 0 and fractions are dropped before formatting.
                int sc = Mathf.Max(0, Mathf.FloorToInt(sec));
                // Formats as m:ss, optionally with a leading plus, and rebuilds only when the
                // second or the sign changes; 125.7 s becomes "2:05", or "+2:05".
                if (sc != v || plus != plusSign) { v = sc; plus = plusSign; s = (plusSign ? "+" : "") + (sc / 60) + ":" + (sc % 60).ToString("00"); }
                return s;
            }
        }
        private class Massif
        {
            public int kind, dir0, dirStep, halfW;
            public float x, z, r, baseY, wig, seed;
            public float[] tops; public bool[] ramp;
        }

        private class CPulse
        {
            public Vector3 p;
            public float t;   // tempo restante
            public bool hit;  // já estourou a onda de expansão
            public GameObject go;
            public VoidPulseFx fx;
        }
        private sealed partial class SurvMini
        {
            public Transform root; Transform body; Transform ring; int kind;
            float punch; float trailT; float spin; float fireK;
            int ringKind = -1; bool placed;

            /// <summary>
            /// The model floats 1.75 units above the given point. Its body pivot is scaled to 1.15
            /// so spin and scale can act separately from root placement.
            /// </summary>
            public SurvMini(Transform parent, int kind, Vector3 at)
            {
                this.kind = kind;
                root = VoxelFactory.Pivot(parent, at + Vector3.up * 1.75f, "MiniArma" + kind);
                body = VoxelFactory.Pivot(root, Vector3.zero, "Corpo");
                // kind is clamped only for the colour lookup, so an out-of-range kind takes the
                // nearest end colour. Build still switches on the raw kind, and unmatched values
                // use the default case.
                Build(body, kind, WeaponColors[Mathf.Clamp(kind, 0, WeaponColors.Length - 1)]);
                body.localScale = Vector3.one * 1.15f;
            }
            /// <summary>
            /// Returns the cube's transform so callers can set a rotation inline.
            /// </summary>
            static Transform C(Transform p, float x, float y, float z, float sx, float sy, float sz, Color c, bool glow = false)
            { return VoxelFactory.Cube(p, new Vector3(x, y, z), new Vector3(sx, sy, sz), c, glow, false, false, "v").transform; }
            static void Build(Transform b, int kind, Color col)
            {
                Color gold = VoxelFactory.Hex("e8b84a");
                var lit = Color.Lerp(col, Color.white, 0.5f);
                // In Bagunca mode a separate builder draws every kind, and the switch below is
                // skipped.
                if (Bagunca) { BuildBagMini(b, kind, col); return; }
                switch (kind)
                {
                    case 0: // 🧪 Frasco
                        var glass = VoxelFactory.Hex("dfe8f2");
                        C(b, 0f, -0.24f, 0f, 0.05f, 0.16f, 0.05f, VoxelFactory.Hex("2a2030"));
                        C(b, 0f, -0.28f, 0f, 0.058f, 0.025f, 0.058f, VoxelFactory.Hex("c8c0d8"));
                        C(b, 0f, -0.20f, 0f, 0.058f, 0.025f, 0.058f, VoxelFactory.Hex("c8c0d8"));
                        C(b, 0f, -0.33f, 0f, 0.065f, AuraDmgPerTier, 0.065f, gold);
                        C(b, 0f, -0.145f, 0f, 0.12f, AuraDmgPerTier, 0.12f, gold);
                        C(b, 0f, 0.08f, 0f, 0.022f, 0.42f, 0.07f, glass);
                        C(b, 0f, 0.08f, 0.04f, 0.026f, 0.40f, 0.016f, lit, true);
                        C(b, 0f, 0.31f, 0.012f, AuraMovePerTier, 0.05f, 0.045f, glass);
                        break;
                    case 1: // 🌿 Dardos verdes
                        var leaf = VoxelFactory.Hex("5d8a3c");
                        C(b, 0f, 0f, 0.06f, 0.05f, 0.12f, 0.05f, VoxelFactory.Hex("6b4326"));
                        // s = −1 and +1 mirror the leaf and gold pieces above and below the
                        // centre.
                        for (int s = -1; s <= 1; s += 2)
                        {
                            C(b, 0f, s * 0.11f, 0.05f, 0.04f, 0.10f, 0.04f, leaf);
                            C(b, 0f, s * 0.20f, 0.025f, 0.04f, 0.10f, 0.04f, leaf);
                            C(b, 0f, s * 0.28f, -0.01f, 0.04f, 0.08f, 0.04f, gold);
                        }
                        C(b, 0f, 0f, -0.03f, 0.008f, UltPerHit, 0.008f, Color.white, true);
                        C(b, 0f, 0f, 0.04f, 0.012f, 0.012f, 0.30f, VoxelFactory.Hex("e8dcc0"));
                        C(b, 0f, 0f, 0.2f, AuraDmgPerTier, AuraDmgPerTier, 0.05f, lit, true);
                        break;
                    case 2: // 🔥 Maçã da fúria
                        C(b, 0f, -0.05f, 0f, 0.045f, 0.55f, 0.045f, VoxelFactory.Hex("7a4a2a"));
                        C(b, 0f, 0.20f, 0f, 0.07f, AuraDmgPerTier, 0.07f, gold);
                        C(b, 0f, 0.27f, 0.055f, AuraDmgPerTier, 0.09f, AuraDmgPerTier, gold);
                        C(b, 0f, 0.27f, -0.055f, AuraDmgPerTier, 0.09f, AuraDmgPerTier, gold);
                        C(b, 0f, -0.33f, 0f, 0.06f, 0.04f, 0.06f, gold);
                        C(b, 0f, 0.31f, 0f, 0.11f, 0.11f, 0.11f, col, true).localRotation = Quaternion.Euler(45f, 0f, 45f);
                        C(b, 0.07f, 0.33f, AuraMovePerTier, AuraDmgPerTier, AuraDmgPerTier, AuraDmgPerTier, Color.white, true);
                        break;
                    case 3: // 🛡️ Escudo de halo
                        C(b, 0f, -0.1f, 0f, 0.05f, 0.45f, 0.05f, VoxelFactory.Hex("6b4326"));
                        C(b, 0f, -0.26f, 0f, 0.06f, 0.12f, 0.06f, VoxelFactory.Hex("3a2a1a"));
                        C(b, 0f, -0.34f, 0f, 0.07f, 0.04f, 0.07f, gold);
                        C(b, 0f, 0.17f, 0f, 0.14f, 0.15f, 0.30f, VoxelFactory.Hex("9aa3b0"));
                        C(b, 0f, 0.17f, 0.16f, 0.16f, 0.17f, AuraDmgPerTier, gold);
                        C(b, 0f, 0.17f, -0.16f, 0.16f, 0.17f, AuraDmgPerTier, gold);
                        C(b, 0.075f, 0.17f, 0f, 0.01f, 0.06f, 0.06f, lit, true);
                        break;
                    case 4: // 🪬 Mandala giratório
                        var fold = Color.Lerp(col, Color.white, 0.2f);
                        var chalk = VoxelFactory.Hex("dfe4ee");
                        // Eight blades at 45° steps on a 0.2 circle in the y–z plane, each tilted
                        // by −45° per index so it follows the circle.
                        for (int i = 0; i < 8; i++)
                        {
                            float a = i * Mathf.PI / 4f;
                            C(b, 0f, Mathf.Sin(a) * 0.2f, Mathf.Cos(a) * 0.2f, 0.04f, 0.09f, 0.09f, fold)
                                .localRotation = Quaternion.Euler(-i * 45f, 0f, 0f);
                        }
                        for (int i = 0; i < 4; i++)
                        {
                            // The half-step offset places the four chalk pieces between blade
                            // positions (45°, 135°, …) on a wider 0.29 circle.
                            float a = (i + 0.5f) * Mathf.PI / 2f;
                            C(b, 0f, Mathf.Sin(a) * 0.29f, Mathf.Cos(a) * 0.29f, AuraDmgPerTier, 0.06f, 0.06f, chalk)
                                .localRotation = Quaternion.Euler(45f, 0f, 0f);
                        }
                        C(b, 0f, 0f, 0f, AuraDmgPerTier, 0.20f, AuraDmgPerTier, lit, true);
                        break;
                    case 5: // 📕 Livro de magias
                        var hard = Color.Lerp(col, Color.black, 0.4f);
                        C(b, -0.035f, 0f, 0f, 0.025f, 0.34f, 0.27f, hard);
                        C(b, 0f, 0f, 0.005f, 0.045f, 0.31f, 0.24f, VoxelFactory.Hex("f4ecd8"));
                        C(b, 0.035f, 0f, 0f, 0.025f, 0.34f, 0.27f, Color.Lerp(col, Color.black, 0.15f));
                        C(b, 0f, 0f, -0.135f, 0.095f, 0.34f, AuraDmgPerTier, hard);
                        // The two nested ±1 loops place four gold corner studs on the cover.
                        for (int s = -1; s <= 1; s += 2)
                            for (int i = -1; i <= 1; i += 2)
                                C(b, 0.05f, s * 0.15f, i * 0.115f, AuraMovePerTier, 0.04f, 0.04f, gold);
                        C(b, 0.052f, 0f, 0f, AuraMovePerTier, 0.08f, 0.08f, lit, true);
                        break;
                    case 6: // 🦢 Cisne de papel
                        var fold2 = Color.Lerp(VoxelFactory.Hex("c27a3a"), col, 0.3f);
                        C(b, 0f, -0.12f, 0f, 0.08f, 0.20f, 0.26f, fold2);
                        C(b, 0f, 0.04f, 0f, 0.08f, 0.15f, 0.20f, fold2);
                        C(b, 0.042f, -0.05f, 0f, 0.01f, 0.07f, 0.07f, VoxelFactory.Hex("2a1a10"));
                        C(b, 0.042f, -0.15f, 0f, 0.012f, AuraMovePerTier, 0.10f, VoxelFactory.Hex("2a1a10"));
                        C(b, 0f, 0.22f, 0f, 0.04f, 0.22f, 0.05f, VoxelFactory.Hex("5a3a22"));
                        C(b, 0f, 0.36f, 0f, 0.045f, 0.07f, 0.07f, VoxelFactory.Hex("3a2a1a"));
                        C(b, 0.047f, 0.08f, 0.012f, 0.005f, 0.46f, 0.005f, Color.white, true);
                        C(b, 0.047f, 0.08f, -0.012f, 0.005f, 0.46f, 0.005f, Color.white, true);
                        C(b, 0f, 0.37f, 0.045f, AuraMovePerTier, AuraMovePerTier, AuraMovePerTier, gold);
                        C(b, 0f, 0.37f, -0.045f, AuraMovePerTier, AuraMovePerTier, AuraMovePerTier, gold);
                        break;
                    default: // ✋ Lanças do cangaço
                        // Builds a mirrored pair of parts at x = ±0.07 from the same piece list.
                        for (int s = -1; s <= 1; s += 2)
                        {
                            float ox = s * 0.07f;
                            C(b, ox, 0.04f, 0.04f, 0.05f, 0.06f, 0.22f, VoxelFactory.Hex("4a4f5a"));
                            C(b, ox, 0.04f, 0.16f, 0.035f, 0.035f, 0.05f, gold);
                            C(b, ox, -0.05f, -0.04f, 0.045f, 0.13f, 0.06f, VoxelFactory.Hex("6b4326")).localRotation = Quaternion.Euler(-15f, 0f, 0f);
                            C(b, ox, -0.01f, 0.025f, AuraMovePerTier, AuraDmgPerTier, 0.04f, VoxelFactory.Hex("2a2a30"));
                            C(b, ox, 0.074f, 0.04f, AuraMovePerTier, 0.01f, 0.18f, lit, true);
                        }
                        break;
                }
            }
        }
    }
}
