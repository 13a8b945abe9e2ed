/*
 * Defines the mode's automatic weapons. An abstract base holds level, rune power and a back
 * reference to the mode, and turns them into damage, cooldown, area, reach and visual scale. Each
 * concrete weapon overrides Tick: it counts its own timer down, looks for enemies through Near or
 * Nearest, then hits them directly, spawns projectiles or starts coroutines on the mode that run
 * over several frames. Visual objects are built with VoxelFactory under the mode's root and
 * destroyed in Dispose or when a coroutine ends. A few small data holders and two cube helpers
 * used elsewhere in the mode sit beside them.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Places a glowing cube under a.p at z 0, with position, size and depth all multiplied by
        /// a.s; with s 2, x 1 and w 0.5 the cube sits at x 2 and is 1 wide.
        /// </summary>
        static void StickerBox(float x, float y, float w, float h, float d, Color c, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(false)] bool glow, ref StickerCtx a)
        {
            VoxelFactory.Cube(a.p, new Vector3(x * a.s, y * a.s, 0), new Vector3(w * a.s, h * a.s, d * a.s), c, true);
        }

        /// <summary>
        /// Builds a cube and rotates it only when some angle is nonzero, so an all-zero call keeps
        /// the cube's default rotation; the last flag passed to Cube is the inverse of glow.
        /// </summary>
        internal static GameObject Aem(Transform p, Vector3 pos, Vector3 sz, Color c, bool glow = false, float rx = 0, float ry = 0, float rz = 0)
        {
            var g = VoxelFactory.Cube(p, pos, sz, c, glow, false, !glow);
            if (rx != 0 || ry != 0 || rz != 0) g.transform.localRotation = Quaternion.Euler(rx, ry, rz);
            return g;
        }

        sealed class BagSplat { public Vector3 p; public float life; public Transform t; }
        sealed class BagFan { public Transform t; public float life; public float atkT; public float hop; public Vector3 pos; }
        /// <summary>
        /// The hex colour string is converted once here through VoxelFactory.Hex, so col holds a
        /// ready Color for every later use.
        /// </summary>
        sealed class BagItemDef
        {
            public string name, desc; public Color col; public System.Action<Transform> build; public bool legendary;
            public BagItemDef(string n, string d, string c, System.Action<Transform> b, bool leg = false)
            {
                name = n;
                desc = d;
                col = VoxelFactory.Hex(c);
                build = b;
                legendary = leg;
            }
        }
        sealed class Puddle { public Vector3 p; public float life, r; public Transform t; }

        class RuneSlot { public Element el; public int lv; public float pw; }

        /// <summary>
        /// Base for every auto weapon: subclasses implement Tick and use the protected helpers so
        /// that one set of formulas scales damage, cooldown, area, reach and visuals from level,
        /// rune power and the mode's multipliers.
        /// </summary>
        public abstract class SWeapon
        {
            public int lv = 1;
            public float pw = 1f; // pressão da runa
            public SurvivorsMode m;
            /// <summary>
            /// Index into SurvivorsMode.WeaponColors, read by Col, and also passed to the mini when
            /// it is created.
            /// </summary>
            public int kind;
            /// <summary>
            /// Own bonus projectiles; the Extra property adds the mode's ProjBonus on top of it.
            /// </summary>
            public int extra;
            public const int MaxExtra = 4;
            /// <summary>
            /// Cooldown left; each subclass subtracts dt in Tick and does nothing while it is above
            /// zero.
            /// </summary>
            protected float timer;
            /// <summary>
            /// Created lazily in UpdateOrb and released in Dispose; while it exists, O launches
            /// shots from its root.
            /// </summary>
            private SurvivorsMode.SurvMini mini;
            public abstract void Tick(float dt);

            /// <summary>
            /// Every scaling formula below reads this FormLv result rather than raw lv.
            /// </summary>
            protected int CLv { get { return SurvivorsMode.FormLv(lv); } }
            protected int Extra { get { return extra + m.ProjBonus; } }
            public Fighter P { get { return m.player; } }
            /// <summary>
            /// Three factors multiply the base: rune power adds 22% per point above 1, map tier
            /// counts three times as much as stage level at 5% per step, then the mode's
            /// AutoDmgMult applies. Example: b 10, pw 2, tier 1, stage 2 gives 10 × 1.22 × 1.25 =
            /// 15.25 before AutoDmgMult.
            /// </summary>
            protected float Dmg(float b) { return b * (1f + 0.22f * (pw - 1f)) * (1f + 0.05f * (m.MapTier * 3 + m.stageLevel)) * m.AutoDmgMult; }
            /// <summary>
            /// Rune power raises FluidMove to the power pw − 1, so at pw 1 the factor is exactly 1;
            /// the floor of 0.3 keeps that factor from going lower, then the player's cooldownMult
            /// applies.
            /// </summary>
            protected float Cd(float b) { return b * Mathf.Max(0.3f, Mathf.Pow(FluidMove, pw - 1f)) * (P != null ? P.cooldownMult : 1f); }
            protected Color Col { get { return SurvivorsMode.WeaponColors[kind]; } }
            protected float Area { get { return m.areaMult; } }
            /// <summary>
            /// Radii are divided by this value elsewhere, so the 0.01 floor keeps that division
            /// finite.
            /// </summary>
            protected float AreaSelf { get { return P != null ? Mathf.Max(0.01f, P.skillArea) : 1f; } }
            protected float Reach { get { return m.ReachMult; } }
            /// <summary>
            /// Grows visual size 7% per level above 1: CLv 1 gives 1, CLv 5 gives 1.28.
            /// </summary>
            protected float VisLv { get { return 1f + 0.07f * (CLv - 1); } }
            /// <summary>
            /// Launch point: the mini's root while it exists, otherwise 1.6 above the player.
            /// </summary>
            protected Vector3 O { get { return (mini != null && mini.root != null) ? mini.root.position : P.transform.position + Vector3.up * 1.6f; } }

            /// <summary>
            /// Recreates the mini whenever it or its root object is gone, then moves it each frame
            /// with this weapon's slot index among count weapons.
            /// </summary>
            public void UpdateOrb(int idx, int count, float dt)
            {
                if (P == null) return;
                if (mini == null || mini.root == null) mini = new SurvivorsMode.SurvMini(m.root, kind, P.transform.position);
                mini.Update(P.transform.position, idx, count, dt, CLv, Col);
            }
            protected void Fire() { if (mini != null) mini.Fire(Col, CLv); }
            /// <summary>
            /// Coroutine for delayed repeat blasts; it reads the player's position after the wait,
            /// so the blast lands where the player is then, not where it was scheduled.
            /// </summary>
            protected System.Collections.IEnumerator Echo(float delay, float r, float dmg, float stun, float push)
            {
                yield return new WaitForSeconds(delay);
                if (P == null) yield break;
                Vector3 c = P.transform.position;
                Combat.Radial(P, c, r / AreaSelf, H(dmg, stun), push);
                Fx.Ring(c + Vector3.up * 0.3f, 0.4f, Col, 18, r * 3, 0.15f, 0.36f, 0.4f);
            }
            public virtual void Dispose()
            {
                if (mini != null) mini.Dispose();
                mini = null;
            }
            /// <summary>
            /// Builds the hit record every weapon uses, with the player as attacker and the weapon
            /// colour for effects; callers change fields such as knockback afterwards.
            /// </summary>
            protected HitInfo H(float dmg, float stun = 0.1f)
            {
                return new HitInfo { attacker = P, damage = dmg, stun = stun, fxColor = Col };
            }

            /// <summary>
            /// Search radius is scaled by the mode's ReachMult, as in Near.
            /// </summary>
            protected Fighter Nearest(float r)
            {
                return P != null ? Combat.NearestEnemy(P, r * Reach) : null;
            }

            /// <summary>
            /// One list reused by every Near call on this weapon, so a caller must finish with the
            /// result, including sorting it in place, before calling Near again.
            /// </summary>
            private readonly System.Collections.Generic.List<Fighter> nearBuf = new System.Collections.Generic.List<Fighter>();
            protected System.Collections.Generic.List<Fighter> Near(float r)
            {
                nearBuf.Clear();
                if (P == null) return nearBuf;
                r *= Reach;
                Vector3 pp = P.transform.position;
                foreach (var e in Combat.Enemies(P))
                {
                    // Strict less-than against the radius after Reach scaling, measured on the
                    // Combat.Flat offset from the player.
                    if (Combat.Flat(e.transform.position - pp).magnitude < r) nearBuf.Add(e);
                }
                return nearBuf;
            }

            private System.Action<Fighter> hitFx;
            /// <summary>
            /// Caches the delegate so assigning it to many projectiles does not create a new
            /// delegate per shot.
            /// </summary>
            protected System.Action<Fighter> HitFxCb { get { if (hitFx == null) hitFx = HitFx; return hitFx; } }
            protected void HitFx(Fighter f)
            {
                // Effects are skipped when the shared HitFxBudget says no, so hits still land
                // without the sparks and ring.
                if (f == null || !SurvivorsMode.HitFxBudget()) return;
                Vector3 p = f.transform.position + Vector3.up * (0.9f + f.bodyRadius * 0.4f);
                Color c = Color.Lerp(Col, Color.white, 0.35f);
                Fx.Sparks(p, Vector3.up, c, 5, 9f, 0.9f, 0.22f);
                Fx.Ring(p, 0.12f, Col, 10, 4f * VisLv, 0f, 0.16f, 0.22f);
            }
        }
        /// <summary>
        /// Musical notes circling the player that damage enemies they touch.
        /// </summary>
        class WOrbit : SWeapon
        {
            /// <summary>
            /// Time of each enemy's last hit, shared by all notes, so an enemy touched by two notes
            /// still takes at most one hit per 0.45 s.
            /// </summary>
            readonly System.Collections.Generic.Dictionary<Fighter, float> hitAt = new System.Collections.Generic.Dictionary<Fighter, float>();
            readonly System.Collections.Generic.List<Transform> notes = new System.Collections.Generic.List<Transform>();
            readonly System.Collections.Generic.List<Color> noteCols = new System.Collections.Generic.List<Color>();
            /// <summary>
            /// Note count and level the current ring was built for; a change in either triggers a
            /// full rebuild in Tick.
            /// </summary>
            int built = -1;
            int builtLv = -1;
            Transform pivot;
            static readonly Color[] NoteColors = new Color[]
            {
                new Color(1f, 0.45f, 0.7f), new Color(0.45f, 0.85f, 1f), new Color(1f, 0.88f, 0.35f),
                new Color(0.7f, 0.55f, 1f), new Color(0.5f, 1f, 0.6f), new Color(1f, 0.6f, 0.35f)
            };
            float trailT;
            float popT;
            /// <summary>
            /// Thin glowing cube, 0.07 deep, used as one pixel block of a note drawing.
            /// </summary>
            static void N(Transform t, float x, float y, float w, float h, Color c)
            {
                VoxelFactory.Cube(t, new Vector3(x, y, 0), new Vector3(w, h, 0.07f), c, true);
            }
            // Formato: 0 semínima, 1 colcheia, 2 semicolcheia, 3 clave de sol
            static Transform BuildNote(Transform parent, int shape, Color c)
            {
                // The outer pivot is returned to the caller for scaling, while the inner art child
                // is what Tick bobs and turns to face the camera.
                var p = VoxelFactory.Pivot(parent, Vector3.zero, "Nota");
                var art = VoxelFactory.Pivot(p, Vector3.zero, "Desenho");
                Color g = Color.Lerp(c, Color.white, 0.55f);
                switch (shape)
                {
                    case 0: // semínima
                        N(art, 0f, -0.16f, 0.2f, 0.14f, c);
                        N(art, AuraMovePerTier, -0.12f, 0.08f, 0.05f, g);
                        N(art, 0.085f, 0.04f, 0.04f, 0.38f, c);
                        break;
                    case 1: // colcheia
                        N(art, 0f, -0.16f, 0.2f, 0.14f, c);
                        N(art, AuraMovePerTier, -0.12f, 0.08f, 0.05f, g);
                        N(art, 0.085f, 0.04f, 0.04f, 0.38f, c);
                        N(art, 0.13f, 0.19f, 0.07f, 0.06f, c);
                        N(art, 0.17f, 0.13f, 0.06f, 0.06f, c);
                        N(art, 0.19f, 0.07f, 0.04f, 0.05f, c);
                        break;
                    case 2: // semicolcheia
                        N(art, -0.14f, -0.16f, 0.18f, 0.13f, c);
                        N(art, 0.14f, -0.12f, 0.18f, 0.13f, c);
                        N(art, -0.065f, AuraDmgPerTier, 0.04f, 0.36f, c);
                        N(art, 0.215f, 0.07f, 0.04f, 0.36f, c);
                        N(art, 0.075f, 0.22f, 0.32f, 0.06f, c);
                        N(art, 0.075f, 0.15f, 0.32f, 0.04f, g);
                        break;
                    default: // clave de sol
                        N(art, 0f, -0.02f, 0.04f, 0.56f, c);
                        N(art, 0.07f, 0.2f, 0.1f, 0.05f, c);
                        N(art, 0.1f, 0.13f, 0.05f, 0.1f, c);
                        N(art, -0.07f, -0.04f, 0.14f, 0.05f, c);
                        N(art, -0.12f, -0.11f, 0.05f, 0.12f, c);
                        N(art, -0.04f, -0.18f, 0.16f, 0.05f, c);
                        N(art, 0.07f, -0.1f, 0.05f, 0.12f, c);
                        N(art, -0.05f, -0.3f, 0.08f, 0.07f, g);
                        break;
                }
                return p;
            }
            public override void Tick(float dt)
            {
                if (P == null) return;
                // Ring size: CLv 3 with Extra 1 gives 5 notes.
                int need = 1 + CLv + Extra;
                if (pivot == null || built != need || builtLv != CLv)
                {
                    // The old ring is destroyed whole rather than patched, so notes are always
                    // evenly spaced for the new count.
                    if (pivot != null) Object.Destroy(pivot.gameObject);
                    pivot = VoxelFactory.Pivot(m.root, Vector3.zero, "NotasMusicais");
                    notes.Clear(); noteCols.Clear();
                    for (int i = 0; i < need; i++)
                    {
                        float a = i * Mathf.PI * 2f / need;
                        Color c = NoteColors[i % NoteColors.Length];
                        // Notes sit at equal angles on a circle of radius 2.7 × Area; with 5 notes
                        // that is every 72 degrees.
                        var n = VoxelFactory.Pivot(pivot, new Vector3(Mathf.Cos(a) * 2.7f * Area, 0, Mathf.Sin(a) * 2.7f * Area), "n");
                        // Shapes cycle through the four drawings by i % 4 and colours through the
                        // six entries, so note 4 repeats shape 0 in a new colour.
                        BuildNote(n, i % 4, c).localScale = Vector3.one * (1.25f * VisLv);
                        notes.Add(n); noteCols.Add(c);
                    }
                    built = need;
                    builtLv = CLv;
                }
                float now = Time.time;
                // The pivot follows the player every frame and spins faster with level: 150 + 22 ×
                // CLv degrees per second, 194 at CLv 2.
                pivot.position = P.transform.position + Vector3.up * PulseDelay;
                pivot.Rotate(0, (150f + CLv * 22f) * dt, 0, Space.World);
                var cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
                var faceCam = cam != null ? cam.transform.rotation : Quaternion.identity;
                for (int i = 0; i < notes.Count; i++)
                {
                    var n = notes[i];
                    // Skips notes whose object was destroyed or that lost their art child.
                    if (n == null || n.childCount == 0) continue;
                    var art = n.GetChild(0);
                    // The absolute sine keeps the bob above the note's base, with each note offset
                    // in phase by its index.
                    float bob = Mathf.Abs(Mathf.Sin(now * 4f + i * 1.3f));
                    art.localPosition = new Vector3(0, bob * 0.28f, 0);
                    // Sets world rotation to the camera's rotation so each drawing faces the view,
                    // then adds a sway of up to 14 degrees.
                    art.rotation = faceCam * Quaternion.Euler(0, 0, Mathf.Sin(now * 3f + i) * 14f);
                }
                trailT -= dt;
                if (trailT <= 0f && GfxPrefs.Particles > 0)
                {
                    // Trail motes are emitted less often on higher PerfTier levels.
                    trailT = PerfTier.Level >= 1 ? 0.16f : 0.09f;
                    for (int i = 0; i < notes.Count; i++)
                    {
                        if (notes[i] == null) continue;
                        Color c = noteCols[i];
                        Fx.Mote(notes[i].position + Vector3.up * 0.2f, Vector3.up * UltPerHit,
                            Color.Lerp(c, Color.white, 0.5f), new Color(c.r, c.g, c.b, 0f), 0.15f * VisLv, 0.35f);
                    }
                }
                popT -= dt;
                float ct = now;
                bool hitOne = false;
                for (int i = 0; i < notes.Count; i++)
                {
                    var n = notes[i];
                    if (n == null) continue;
                    Vector3 np = n.position;
                    foreach (var e in Combat.Enemies(P))
                    {
                        // Contact range grows with the enemy's body radius, so large enemies are
                        // hit from further away.
                        if (Combat.Flat(e.transform.position - np).magnitude > 1.15f + e.bodyRadius) continue;
                        float last;
                        if (hitAt.TryGetValue(e, out last) && ct - last < 0.45f) continue;
                        hitAt[e] = ct;
                        var hi = H(Dmg(7f), 0.05f);
                        hi.fxColor = noteCols[i];
                        // Knockback points away from the player rather than away from the note.
                        hi.knockback = Combat.Flat(e.transform.position - P.transform.position).normalized * 4f;
                        if (e.TakeHit(hi))
                        {
                            HitFx(e);
                            hitOne = true;
                        }
                    }
                }
                // The pluck sound and mini fire are limited to once per 0.35 s however many notes
                // hit in between.
                if (hitOne && popT <= 0f)
                {
                    popT = 0.35f;
                    Sfx.Play(Snd.Pluck, 0.22f, 1.2f + UnityEngine.Random.Range(0f, 0.5f));
                    Fire();
                }
                // The map is cleared once it passes 256 entries so it cannot grow without bound;
                // cleared enemies may be hit again at once.
                if (hitAt.Count > 256) hitAt.Clear();
            }
            public override void Dispose()
            {
                // The base call releases the mini; the ring pivot is this weapon's own object and
                // is destroyed here.
                base.Dispose();
                if (pivot != null) Object.Destroy(pivot.gameObject);
            }
        }

        class WSlash : SWeapon
        {
            /// <summary>
            /// The comparison is created once and reads cmpAt, which is refreshed before each sort,
            /// so sorting reuses one delegate.
            /// </summary>
            System.Comparison<Fighter> cmp; Vector3 cmpAt;
            public override void Tick(float dt)
            {
                timer -= dt;
                if (timer > 0f || P == null) return;
                float r = (4.2f + CLv * 0.35f) * Area;
                var near = Near(r);
                // With no target in range it retries after 0.25 s without paying the full
                // cooldown.
                if (near.Count == 0) { timer = 0.25f; return; }
                timer = Cd(1.25f);
                cmpAt = P.transform.position;
                if (cmp == null) cmp = (a, b) => ((a.transform.position - cmpAt).sqrMagnitude)
                    .CompareTo((b.transform.position - cmpAt).sqrMagnitude);
                near.Sort(cmp);
                // Hits the nearest 2 + CLv + Extra enemies; CLv 3 with Extra 0 and eight enemies
                // nearby hits five.
                int n = Mathf.Min(near.Count, 2 + CLv + Extra);
                int marks = CLv >= 5 ? 3 : 2;
                for (int i = 0; i < n; i++)
                {
                    var e = near[i];
                    if (e == null) continue;
                    var hi = H(Dmg(11f), 0.05f);
                    hi.knockback = Combat.Flat(e.transform.position - cmpAt).normalized * 3f;
                    Vector3 hp = e.transform.position + Vector3.up * (0.8f + e.bodyRadius * 0.5f);
                    if (e.TakeHit(hi)) HitFx(e);
                    // Mark visuals are staggered by the target's index in distance order.
                    m.SlashMarks(hp, 0.55f + e.bodyRadius * UltPerHit, Col, marks, i * AuraDmgPerTier);
                }
                Fx.SlashArc(cmpAt + Vector3.up * 0.2f, P.facing, r * 0.85f, 360f, Col, 0.9f);
                Sfx.Play(Snd.Slash, 0.3f, 1.25f + UnityEngine.Random.Range(0f, 0.15f));
                Fire();
            }
        }
        /// <summary>
        /// Fires arrows at the nearest enemies within CamDistMax, reused for every target.
        /// </summary>
        class WArrows : SWeapon
        {
            System.Comparison<Fighter> cmp; Vector3 cmpAt;
            static int CmpDist(Fighter a, Fighter b, Vector3 p)
            {
                return ((a.transform.position - p).sqrMagnitude).CompareTo((b.transform.position - p).sqrMagnitude);
            }
            public override void Tick(float dt)
            {
                timer -= dt;
                if (timer > 0f || P == null) return;
                var near = Near(SurvivorsMode.CamDistMax);
                if (near.Count == 0) { timer = 0.3f; return; }
                timer = Cd(1.3f);
                cmpAt = P.transform.position;
                if (cmp == null) cmp = (a, b) => CmpDist(a, b, cmpAt);
                near.Sort(cmp);
                int n = CLv + 1 + Extra;
                Vector3 o = O;
                for (int i = 0; i < n; i++)
                {
                    // When there are more arrows than targets, targets repeat from the nearest.
                    var target = near[i % near.Count];
                    Vector3 dm = target.transform.position + Vector3.up * 0.9f - o;
                    // NextStyle is set before each Spawn so every arrow gets the style for the
                    // current mode.
                    Projectile.NextStyle = SurvivorsMode.Bagunca ? ProjStyle.Dart : ProjStyle.Arrow;
                    // Arrows beyond the target count fan out on alternating sides: with 2 targets
                    // and 5 arrows, arrow 2 gets +6 degrees, arrow 3 gets −6 and arrow 4 gets +10.
                    float ang = i < near.Count ? 0f : ((i - near.Count) % 2 == 0 ? 1f : -1f) * (6f + 4f * ((i - near.Count) / 2));
                    // Aims from the launch point at 0.9 above the target, at speed 30.
                    var pr = Projectile.Spawn(P, o, Quaternion.Euler(0, ang, 0) * dm.normalized * 30f, 0.35f, H(Dmg(9f), 0.1f), 4f, Col, 0.3f * VisLv, 1f * Reach);
                    if (pr != null) pr.onHitFighter = HitFxCb;
                }
                if (SurvivorsMode.Bagunca) Sfx.Play(Snd.Pluck, 0.35f, 0.65f, 0.06f);
                else Sfx.Play(Snd.BowShot, 0.35f, PulseDelay, 0.06f);
                Fire();
            }
        }
        class WFireball : SWeapon
        {
            public override void Tick(float dt)
            {
                timer -= dt;
                if (timer > 0f || P == null) return;
                var near = Near(16f);
                if (near.Count == 0) { timer = 0.3f; return; }
                timer = Cd(UltHitRefill);
                // One shot, plus one at CLv 3 and another at CLv 5, plus Extra: CLv 5 with Extra 0
                // gives three.
                int shots = 1 + (CLv >= 3 ? 1 : 0) + (CLv >= 5 ? 1 : 0) + Extra;
                for (int i = 0; i < shots; i++)
                    m.StartCoroutine(Fly(near[UnityEngine.Random.Range(0, near.Count)].transform.position));
                Sfx.Play(Snd.Fireball, 0.4f, 1.05f, 0.06f);
                Fire();
            }
            private System.Collections.IEnumerator Fly(Vector3 target)
            {
                Vector3 from = O;
                // Flight time is distance over 22, never below 0.2 s.
                float t = 0, dur = Mathf.Max(0.2f, (target - from).magnitude / 22f);
                float sz = 0.5f * VisLv;
                Color core = new Color(1f, 0.95f, 0.7f), tail = Col; tail.a = 0;
                int n = 0;
                Transform bomb = SurvivorsMode.Bagunca ? m.BagFirecracker(from, 1.4f * VisLv) : null;
                // Ends early if the player is gone; the check after the loop then skips the
                // explosion.
                while (t < dur && P != null)
                {
                    t += Time.deltaTime;
                    // Straight interpolation plus a sine hump of height 1.5 gives an arc that
                    // returns to the target at t = dur.
                    Vector3 p = Vector3.Lerp(from, target + Vector3.up * 0.5f, t / dur)
                              + Vector3.up * Mathf.Sin(t / dur * 3.14f) * 1.5f;
                    if (bomb != null)
                    {
                        bomb.position = p; bomb.Rotate(0, 0, 720f * Time.deltaTime, Space.Self);
                        if ((n++ & 1) == 0) Fx.Mote(p + bomb.up * 0.45f * VisLv, UnityEngine.Random.insideUnitSphere * 0.8f,
                            new Color(1f, 0.9f, 0.4f), tail, sz * 0.35f, 0.3f);
                    }
                    else
                    {
                        Fx.Mote(p, Vector3.zero, core, Col, sz, 0.16f);
                        if ((n++ & 1) == 0) Fx.Mote(p + UnityEngine.Random.insideUnitSphere * 0.12f,
                            UnityEngine.Random.insideUnitSphere * UltPerHit, Col, tail, sz * UltPerHit, 0.35f);
                    }
                    yield return null;
                }
                // The firecracker model is destroyed before the blast whether or not the flight
                // completed.
                if (bomb != null) Object.Destroy(bomb.gameObject);
                if (P == null) yield break;
                // Blast radius grows 0.35 per level: CLv 2 with Area 1 gives 3.1.
                float a = (2.4f + CLv * 0.35f) * Area;
                Combat.Radial(P, target, a / AreaSelf, H(Dmg(16f), 0.2f), 6f, null);
                if (SurvivorsMode.Bagunca) SurvivorsMode.BagConfettiPop(target, VisLv);
                else Fx.Burst(target + Vector3.up * 0.4f, Col, 18, 8f, 0.18f * VisLv, 0.55f, 14f, UltPerHit);
                Fx.Shockwave(target, a * 0.9f, Col, 0.9f + 0.1f * CLv);
                // ownFx is raised only around GlowAt, and the finally block lowers it again even
                // if GlowAt throws.
                Fx.ownFx++; try { Fx.GlowAt(target, Col, 8f, 2f, 0.35f); } finally { Fx.ownFx--; }
                Sfx.Play(Snd.Explosion, 0.35f, 1.2f, 0.06f);
            }
        }
        class WShock : SWeapon
        {
            public override void Tick(float dt)
            {
                timer -= dt;
                if (timer > 0f || P == null) return;
                // Fires only when some enemy is within 6 × Area, also scaled by Reach inside Near.
                if (Near(6f * Area).Count == 0) { timer = 0.3f; return; }
                timer = Cd(PadReach);
                Vector3 c = P.transform.position;
                float r = (4f + CLv * UltPerHit) * Area;
                Combat.Radial(P, c, r / AreaSelf, H(Dmg(14f), 0.3f), 9f);
                if (SurvivorsMode.Bagunca) m.StartCoroutine(m.BagMalletSlam(c, r));
                Fx.Shockwave(c, r, Col, 1f + 0.12f * CLv);
                Fx.Ring(c, 0.4f, Col, TalentLevelCap, r * 3f, 0.15f, 0.38f * VisLv, 0.42f);
                // Each extra adds a later, wider echo at 70% damage: with Extra 2, echoes come at
                // 0.28 s with radius × 1.15 and at 0.56 s with radius × 1.3.
                for (int i = 0; i < Extra; i++) m.StartCoroutine(Echo(0.28f * (i + 1), r * (1f + 0.15f * (i + 1)), Dmg(14f) * 0.7f, 0.3f, 9f));
                Fx.Burst(c + Vector3.up * 0.2f, new Color(UltPerHit, 0.5f, 0.4f), 18, 6f, 0.18f, UltPerHit, 14f, UltPerHit);
                Fx.Shake(0.15f, 0.1f);
                Sfx.Play(Snd.HeavyHit, 0.4f, 0.9f, 0.06f);
                Fire();
            }
        }
        /// <summary>
        /// Throws spinning discs that fly out from the player and come back, damaging enemies along
        /// the way.
        /// </summary>
        class WChakram : SWeapon
        {
            public override void Tick(float dt)
            {
                timer -= dt;
                if (timer > 0f || P == null) return;
                var near = Nearest(14f);
                if (near == null) { timer = 0.3f; return; }
                timer = Cd(2f);
                Vector3 dir = Combat.Flat(near.transform.position - P.transform.position).normalized;
                // One disc, a second at CLv 4, plus Extra.
                int n = 1 + (CLv >= 4 ? 1 : 0) + Extra;
                for (int i = 0; i < n; i++)
                    m.StartCoroutine(Throw(Quaternion.Euler(0, i * 360f / n, 0) * dir));
                Sfx.Play(Snd.Dash, 0.3f, 1.5f, 0.06f);
                Fire();
            }
            private System.Collections.IEnumerator Throw(Vector3 dir)
            {
                var vis = VoxelFactory.Pivot(m.root, O, "Chakram");
                float s = VisLv;
                Color hot = Color.Lerp(Col, Color.white, 0.45f);
                if (SurvivorsMode.Bagunca) SurvivorsMode.BagFrisbee(vis, s, Col);
                else
                {
                    for (int i = 0; i < 8; i++)
                    {
                        float a = i * 45f * Mathf.Deg2Rad;
                        VoxelFactory.Cube(vis, new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 0.5f * s,
                            new Vector3(0.26f, 0.07f, 0.2f) * s, Col, true).transform.localRotation = Quaternion.Euler(0, -i * 45f, 0);
                    }
                    VoxelFactory.Cube(vis, Vector3.zero, new Vector3(0.22f, 0.08f, 0.22f) * s, hot, true).transform.localRotation = Quaternion.Euler(0, 45, 0);
                }
                // Enemies already hit on this throw; it is cleared when the disc turns, so each
                // enemy can be hit once going out and once coming back.
                var hit = new System.Collections.Generic.HashSet<Fighter>();
                float range = (8f + CLv) * Reach;
                float t = 0, dur = PulseDelay, trail = 0;
                bool back = false;
                Color c1 = Col; c1.a = 0;
                while (P != null && t < dur * 2f)
                {
                    t += Time.deltaTime;
                    if (!back && t > dur) { back = true; hit.Clear(); }
                    // Phase climbs 0 to 1 during the first dur and falls back to 0 during the
                    // second.
                    float ph = t < dur ? t / dur : 1f - (t - dur) / dur;
                    Vector3 o = P.transform.position + Vector3.up * 1.6f;
                    // Anchored to the player's current position each frame, so the disc follows
                    // the player; the sine easing makes it slow near its farthest point.
                    vis.position = o + dir * (Mathf.Sin(ph * Mathf.PI * 0.5f) * range);
                    vis.Rotate(0, 900f * Time.deltaTime, 0);
                    trail -= Time.deltaTime;
                    if (trail <= 0f && GfxPrefs.Particles > 0)
                    {
                        trail = 0.05f;
                        Fx.Mote(vis.position, Vector3.zero, hot, c1, 0.3f * s, 0.25f);
                    }
                    // Comparing the set's size before and after the Radial call tells whether this
                    // frame added a new hit, and only then are sparks shown.
                    int k = hit.Count;
                    Combat.Radial(P, vis.position, PulseDelay * Area / AreaSelf, H(Dmg(10f), 0.1f), 5f, hit);
                    if (hit.Count > k && SurvivorsMode.HitFxBudget()) Fx.Sparks(vis.position, dir, hot, 6, 10f, 0.8f, 0.2f);
                    yield return null;
                }
                // The disc object is destroyed once the return finishes or the player is gone.
                if (vis != null) Object.Destroy(vis.gameObject);
            }
        }
    }
}
