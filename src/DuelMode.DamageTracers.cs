/*
 * Provides the duel's combat plumbing: ray hit tests against a duelist's head and body,
 * server-side damage resolution with guard, parry and counter, and per-peer hit and kill effects.
 * DamageAuth settles a hit, sends it over the network, then runs ApplyHit with the same values, so
 * the server sees the same effects as remote peers. Shot tracers come from a pool of line
 * renderers: AddTracer claims an expired or reused entry, UpdateTracers ages and fades them each
 * frame through ApplyTracer, and ClearTracers destroys them all. The rest builds voxel weapon
 * models and creates, registers, rebuilds and removes duelist bodies, with SpawnDuelist ending in
 * RebuildBody and then RebuildArms.
 */
using System;
using System.Collections.Generic;
using SelvaNex;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Returns the distance along the ray to the first hit on the head sphere or the body
        /// capsule, or a negative value on a miss. The capsule spans 0.25 to 1.35 above the feet
        /// with radius 0.42. For example t1 = 2 and t2 = -1 gives 2, while t1 = 3 and t2 = 2.5
        /// gives 2.5.
        /// </summary>
        static float HitDuelist(Duelist s, Vector3 o, Vector3 d, float len)
        {
            float t1 = RaySphere(o, d, s.HeadC, DashLen);
            float t2 = RayCapsule(o, d, len, s.pos + Vector3.up * 0.25f, s.pos + Vector3.up * 1.35f, 0.42f);
            // RaySphere has no length limit, so the head hit is range-checked here and is used
            // only when it comes before any capsule hit.
            if (t1 >= 0f && t1 <= len && (t2 < 0f || t1 < t2)) return t1;
            return t2;
        }

        /// <summary>
        /// Solves the ray-sphere quadratic with no d·d term, so d must be unit length. Returns -1
        /// on a miss and 0 when the origin is already inside. For o = (0,0,0), d = (0,0,1), c =
        /// (0,0,5), r = 1: b = -5, q = 24, disc = 1, t = 4.
        /// </summary>
        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), q = Vector3.Dot(m, m) - r * r;
            // The origin is outside the sphere and the ray points away from it, so no forward hit
            // is possible.
            if (q > 0f && b > 0f) return -1f;
            float disc = b * b - q;
            if (disc < 0f) return -1f;
            // Takes the nearer root. A negative root means the origin lies inside the sphere,
            // which is reported as distance 0.
            float t = -b - Mathf.Sqrt(disc);
            return t < 0f ? 0f : t;
        }

        /// <summary>
        /// Finds the closest points between the ray segment o..o+d*len and the capsule axis a..b,
        /// then backs off from the closest ray point by the chord half-length. Returns -1 when the
        /// segments stay farther apart than r. Example: o = (0,1,-5), d = (0,0,1), len = 10, axis
        /// (0,0.25,0)-(0,1.35,0), r = 0.42 gives sc = 0.5 and dist 0, so the result is 5 - 0.42 =
        /// 4.58.
        /// </summary>
        static float RayCapsule(Vector3 o, Vector3 d, float len, Vector3 a, Vector3 b, float r)
        {
            Vector3 u = d * len, v = b - a, w = o - a;
            float aa = Vector3.Dot(u, u), bb = Vector3.Dot(u, v), cc = Vector3.Dot(v, v);
            float dd = Vector3.Dot(u, w), ee = Vector3.Dot(v, w), den = aa * cc - bb * bb;
            // When the two segments are almost parallel, den nears zero, so the ray parameter
            // starts at 0 instead of dividing.
            float sc = den > 1e-6f ? Mathf.Clamp01((bb * ee - cc * dd) / den) : 0f;
            float tc = cc > 1e-6f ? Mathf.Clamp01((bb * sc + ee) / cc) : 0f;
            // sc is recomputed from the clamped axis parameter tc, so both points stay on their
            // segments.
            sc = aa > 1e-6f ? Mathf.Clamp01((bb * tc - dd) / aa) : 0f;
            float dist = (o + u * sc - (a + v * tc)).magnitude;
            if (dist > r) return -1f;
            // The back-off assumes the ray crosses the axis roughly at right angles. Max(0) keeps
            // grazing hits from taking the root of a negative number.
            float off = Mathf.Sqrt(Mathf.Max(0f, r * r - dist * dist));
            return Mathf.Max(0f, sc * len - off);
        }

        // ----------------------------------------------------------------
        //  EFEITOS LOCAIS (todos os peers) — o servidor decide o dano.
        // ----------------------------------------------------------------
        void ShotFx(Duelist s, Vector3 muzzle, List<Vector3> ends)
        {
            // The first pellet's tracer is wider (0.07 against 0.045). Lifetimes cycle through
            // 0.12, 0.15 and 0.18 via i % 3.
            for (int i = 0; i < ends.Count; i++)
            {
                // Rastro com o brilho da arma.
                AddTracer(muzzle, ends[i], GunGlow, i == 0 ? 0.07f : 0.045f, 0.12f + 0.03f * (i % 3));
            }
            Fx.Burst(muzzle, GunGlow, 8, 5f, 0.1f, 0.18f, 0f, 0.2f, Color.white);
            Fx.GlowAt(muzzle, GunGlow, 7f, 1.8f, 0.12f);
            // The local shooter hears the shot plus a quiet, high-pitched explosion layer. Other
            // shooters' sounds go through NearSound.
            if (s.isMe) { Sfx.Play(Snd.Shot, 0.65f, 0.72f, 0.06f); Sfx.Play(Snd.Explosion, 0.18f, 1.9f, 0.06f); }
            else NearSound(s, Snd.Shot, 0.55f, 0.75f, 55f);
        }

        // ----------------------------------------------------------------
        //  DANO — usado SÓ pelo servidor (e pelo host offline).
        // ----------------------------------------------------------------
        void DamageAuth(Duelist v, Duelist a, float dmg, int weapon, Vector3 kb, float launch, float stun, bool melee)
        {
            // Dead or null victims and hits after the match has ended are dropped before anything
            // changes.
            if (v == null || !v.alive || matchOver) return;
            // In game 2, hits that have an attacker land only while roundPhase is 1. Attacker-less
            // damage still applies.
            if (game == 2 && roundPhase != 1 && a != null) return;
            // Self-damage (a == v) skips both the spawn protection check and the enemy check.
            if (a != null && a != v && (v.spawnProtect > 0f || !Enemy(a, v))) return;   // protegido/aliado

            // fl packs bit 1 for blocked and bit 2 for countered. ApplyHit decodes these bits on
            // every peer.
            byte fl = 0; bool parried = false, countered = false;
            // Defesa: só de frente.
            if (a != null && a != v && v.guard && v.slot == 0 && v.stunT <= 0f)
            {
                // The block test works on the ground plane. It passes when the attacker is within
                // 80 degrees of the victim's facing, or is almost on top of the victim (squared
                // distance under 0.01).
                var dir = Combat.Flat(a.pos - v.pos);
                if (dir.sqrMagnitude < 0.01f || Vector3.Angle(v.FlatFwd, dir) < 80f)
                {
                    parried = true;
                    if (melee)
                    {
                        // A counter needs guardT at most 0.24 when the melee hit arrives.
                        countered = v.guardT <= 0.24f;
                        dmg = 0f;     // a PARRY não dá dano — recompensa, não punição
                        // A parried melee hit keeps its push direction but with a fixed strength
                        // of 1.6.
                        kb = kb.sqrMagnitude > 0.01f ? kb.normalized * 1.6f : Vector3.zero;
                    }
                    else { dmg *= 0.3f; kb *= 0.4f; }
                    // Any block clears launch and stun. A blocked ranged hit still deals 30%, so
                    // 40 damage becomes 12.
                    launch = 0f; stun = 0f; fl |= 1;
                    if (countered) fl |= 2;
                }
            }

            // HP is clamped at zero, so a finishing hit never stores a negative value.
            float newHp = Mathf.Max(0f, v.hp - dmg);
            v.hp = newHp;
            if (dmg > 0f) v.lastHurtT = matchT;
            // dmgBy per attacker seat adds the post-block damage, which is zero for a parried
            // melee hit.
            if (a != null && a != v) v.dmgBy[a.seat] += dmg;
            // The hit goes to peers first, then is applied locally with identical arguments, so
            // the host shows the same effects.
            NetSendHit(v, a, dmg, newHp, kb, launch, stun, fl, weapon);
            ApplyHit(v, a, dmg, kb, launch, stun, fl, weapon);
            // At zero HP the kill is resolved, broadcast and shown. A counter-attack is only tried
            // when the victim survives.
            if (newHp <= 0f) { OnKilledAuth(v, a, weapon); NetSendKill(v, a, weapon); ShowKill(v, a, weapon); }
            else if (countered && a != null && a.alive)
            {
                // The counter pushes the attacker away from the parrier. If the two overlap, it
                // falls back to behind the attacker's facing.
                var dir = Combat.Flat(a.pos - v.pos); dir = dir.sqrMagnitude > 0.01f ? dir.normalized : -a.FlatFwd;
                // The counter is sent as non-melee, so the attacker's own guard can only reduce it
                // to 30% and can never counter back. The recursion therefore stops after one
                // level.
                DamageAuth(a, v, CounterDmg, v.melee, dir * 5f, 2.5f, 0.9f, false);
            }
        }

        // ----------------------------------------------------------------
        //  APLICAÇÃO DO HIT — todos os peers (servidor + clientes remotos).
        // ----------------------------------------------------------------
        void ApplyHit(Duelist v, Duelist a, float dmg, Vector3 kb, float launch, float stun, byte fl, int weapon)
        {
            if (v == null) return;
            bool blocked = (fl & 1) != 0;
            bool countered = (fl & 2) != 0;
            // The flash is set even for zero-damage parries, so a block still shows on the victim.
            v.hitFlash = 0.15f;
            Vector3 chest = v.Chest;
            Vector3 fromDir = a != null ? Combat.Flat(a.pos - v.pos) : Vector3.forward;
            // Falls back to world forward when there is no attacker or the attacker overlaps the
            // victim.
            fromDir = fromDir.sqrMagnitude > 0.01f ? fromDir.normalized : Vector3.forward;
            // Positional effects play only within 50 units of the local duelist (squared test
            // against 2500), or always when there is no local duelist.
            bool near = me == null || (me.pos - v.pos).sqrMagnitude < 50f * 50f;

            if (blocked)
            {
                // Sparks appear just in front of the chest on the attacker's side. A counter gets
                // more sparks and a louder, higher anvil sound.
                if (near) Fx.Sparks(chest + fromDir * 0.45f, fromDir, Gui.Accent, countered ? 18 : 10, 9f, 0.7f, 0.3f);
                if (near) Sfx.Play(Snd.Anvil, countered ? 0.6f : 0.4f, countered ? 1.4f : 1.15f, 0.06f);
                if (countered)
                {
                    Fx.Ring(v.pos, 1.6f, Gui.Accent, 24, 6f, 0.9f, 0.2f, 0.4f);
                    if (v == me || a == me) Fx.Text("CONTRA-ATAQUE!", v.HeadC + Vector3.up * 0.6f, Gui.Accent, 1.1f, 1f);
                    if (v == me) Toast("CONTRA-ATAQUE!", Gui.Accent, 1.2f);
                }
                else if (v == me || a == me)
                    Fx.Text("DEFESA", v.HeadC + Vector3.up * 0.5f, new Color(0.8f, 0.9f, 1f), 0.8f, 0.6f);
            }
            if (dmg > 0f && near)
            {
                // Weapon 2 uses the gun glow and other weapons the attacker's blade glow.
                // Attacker-less damage is white.
                Color impactCol = a != null ? (weapon == 2 ? GunGlow : BladeGlow(a)) : Color.white;
                // Impact scale is damage / 25 clamped to 0.4..1.6, so 10 damage gives 0.4 and 50
                // gives 1.6.
                Fx.Impact(chest, -fromDir, impactCol, Mathf.Clamp(dmg / 25f, 0.4f, 1.6f));
                Fx.Burst(chest, Color.Lerp(impactCol, new Color(0.6f, 0.15f, 0.35f), 0.5f),
                    6 + Mathf.RoundToInt(dmg / 6f), 4f, 0.1f, 0.4f, 8f, 0.6f);
                // Weapon 2 plays a punch. Otherwise 30 or more damage plays an explosion, with
                // weapon 1 pitched up to 1.2.
                Sfx.Play(weapon == 2 ? Snd.Punch : (dmg >= 30f ? Snd.Explosion : Snd.Impact), 0.5f, weapon == 1 ? 1.2f : 1f, 0.06f);
            }
            if (a == me && v != me && dmg > 0f)
            {
                // The attacker's hit marker and a floating damage number appear only for damage to
                // someone else.
                hitMarkT = 1f; hitMarkKill = false;
                Fx.Text("-" + Mathf.RoundToInt(dmg).ToString(), v.HeadC + Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * 0.25f,
                    dmg >= 30f ? Gui.Accent : new Color(1f, 0.85f, 0.8f), dmg >= 30f ? 1.1f : 0.85f, 0.7f);
            }
            if (v == me && (dmg > 0f || blocked))
            {
                // Hurt intensity adds damage / 40, capped at 1, so a 20-damage hit adds 0.5.
                hurtT = Mathf.Min(1f, hurtT + dmg / 40f);
                if (a != null && a != me) AddDamageDir(a.pos);
                // A blocked hit gives a fixed camera kick of 4. Unblocked hits use damage clamped
                // to 4..30.
                camPunchV += blocked ? 4f : Mathf.Clamp(dmg, 4f, 30f);
                if (dmg >= 25f) Fx.Shake(0.12f, 0.18f);
            }
            if (launch > 0f || stun >= 0.5f)
            {
                if (near) Fx.Burst(v.pos + Vector3.up * 0.1f, DustColor, 6, 3f, 0.12f, 0.4f, 5f, 0.6f);
            }

            // Consequências no boneco simulado aqui (as réplicas só levam o atordoamento).
            if (!v.puppet && v.alive)
            {
                if (kb.sqrMagnitude > 0.01f || launch > 0f)
                {
                    // Vertical speed becomes the launch value. Without a launch, any upward speed
                    // is cut to zero, so knockback cannot carry a jump.
                    v.vel = new Vector3(kb.x, launch > 0f ? launch : Mathf.Min(v.vel.y, 0f), kb.z);
                    // Clearing grounded and coyote stops a launched duelist from jumping again
                    // straight away.
                    if (launch > 0f) { v.grounded = false; v.coyote = 0f; }
                    v.dashT = -1f;
                    // Any wall state is ended, because knockback overrides it.
                    if (v.wallT >= 0f) EndWall(v, DashLen);
                }
                if (stun > 0f)
                {
                    // Stun keeps the longer of the current and new duration.
                    v.stunT = Mathf.Max(v.stunT, stun);
                    // An attack in progress is cancelled, and its end time is recorded.
                    if (v.atkT >= 0f) { v.atkT = -1f; v.lastAtkEnd = Time.time; }
                    // Stun also drops the guard and cancels a reload.
                    v.guard = false; v.reloadT = -1f;
                }
            }
            else if (stun > 0f) v.stunT = Mathf.Max(v.stunT, v.puppet ? stun : 0f);
        }

        /// <summary>
        /// Plays the death burst, light pillar and shatter sound. The killer gets a brief
        /// slow-motion only for killing someone else.
        /// </summary>
        void KillFx(Duelist v, Duelist k, int weapon)
        {
            Vector3 c = v.Chest;
            Fx.Burst(c, v.color, 26, 8f, 0.15f, 0.8f, 6f, 0.6f);
            Fx.Burst(c, Color.white, 10, 6f, 0.1f, 0.5f, 4f, 0.6f);
            Fx.Pillar(v.pos, v.color, 5f, 0.9f, 0.5f);
            // Volume fades with distance: 30 units gives 0.5 × 0.5 = 0.25. With no local duelist,
            // d is 0 and the volume is the full 0.5.
            float d = me != null ? Vector3.Distance(me.pos, v.pos) : 0f;
            if (d < 50f) Sfx.Play(Snd.Shatter, 0.5f * (1f - d / 60f), 1.1f, 0.06f);
            if (k == me && v != me) Fx.SlowMo(0.25f);
        }

        static Material TracerMat()
        {
            // The material is created once and cached in a static field, so every tracer shares
            // it.
            if (tracerMat != null) return tracerMat;
            var sh = Resources.Load<Shader>("RennemexAdditive");
            // If the additive shader is missing from Resources, an unlit white material is used
            // instead.
            tracerMat = sh != null ? new Material(sh) : new Material(VoxelFactory.Unlit(Color.white));
            return tracerMat;
        }

        /// <summary>
        /// Reuses pooled line renderers. Nothing is drawn when root is null.
        /// </summary>
        void AddTracer(Vector3 a, Vector3 b, Color c, float w, float life)
        {
            if (root == null) return;
            Tracer tr = null;
            // The first entry whose time has reached its life is recycled.
            foreach (var t in tracers)
                if (t.t >= t.life) { tr = t; break; }
            if (tr == null)
            {
                // With 40 entries and none expired, the entry at index 0 is overwritten in place.
                if (tracers.Count >= 40) tr = tracers[0]; // reusa o mais antigo
                else
                {
                    var go = new GameObject("Rastro");
                    go.transform.SetParent(root, false);
                    var lr = go.AddComponent<LineRenderer>();
                    lr.sharedMaterial = TracerMat();
                    // Each tracer is a two-point world-space line with no shadows.
                    lr.positionCount = 2;
                    lr.useWorldSpace = true;
                    lr.shadowCastingMode = ShadowCastingMode.Off;
                    lr.receiveShadows = false;
                    lr.numCapVertices = 2;
                    tr = new Tracer { lr = lr };
                    tracers.Add(tr);
                }
            }
            // Resetting t revives the entry, and UpdateTracers ages it again from here.
            tr.t = 0f; tr.life = life; tr.c = c; tr.w = w;
            tr.lr.enabled = true;
            tr.lr.SetPosition(0, a);
            tr.lr.SetPosition(1, b);
            // Colors and widths are set now, so the tracer looks right on its first frame.
            ApplyTracer(tr);
        }

        static void ApplyTracer(Tracer tr)
        {
            // f runs from 1 at birth to 0 at end of life. Max(0.01) guards against a zero life.
            float f = 1f - Mathf.Clamp01(tr.t / Mathf.Max(0.01f, tr.life));
            // Aditivo: o preto some.
            Color hot = tr.c * (0.35f * f); hot.a = 1f;
            Color end = Color.Lerp(tr.c, Color.white, 0.5f) * f; end.a = 1f;
            tr.lr.startColor = hot;
            tr.lr.endColor = end;
            tr.lr.startWidth = tr.w * 0.5f;
            // The start width is a constant half of w, while the end width shrinks from w to 0.6w.
            // With w = 0.07 and f = 0.5, the end width is 0.056.
            tr.lr.endWidth = tr.w * (0.6f + 0.4f * f);
        }

        void UpdateTracers(float dt)
        {
            foreach (var tr in tracers)
            {
                if (tr.lr == null) continue;
                // An expired tracer is disabled once and then skipped until AddTracer reuses it.
                if (tr.t >= tr.life)
                {
                    if (tr.lr.enabled) tr.lr.enabled = false;
                    continue;
                }
                tr.t += dt;
                ApplyTracer(tr);
            }
        }

        void ClearTracers()
        {
            // Destroys every pooled line object and empties the list. Later tracers are rebuilt
            // from scratch.
            foreach (var tr in tracers)
                if (tr.lr != null) Destroy(tr.lr.gameObject);
            tracers.Clear();
        }

        // ===============================================================
        //  MODELOS DAS ARMAS
        // ===============================================================
        static void BuildKatana(WorldGen.MB mb, Color tint, bool sheathed = false)
        {
            Color steel = new Color(0.86f, 0.9f, 0.96f);
            Color edge = Color.Lerp(tint, new Color(0.7f, 0.95f, 1f), 0.6f);
            Color wrap = new Color(0.16f, 0.12f, 0.2f), guard = new Color(0.95f, 0.78f, 0.3f);

            FBox(mb, new Vector3(0f, 0f, -0.16f), new Vector3(0.06f, 0.07f, 0.36f), wrap, false);   // cabo frisado
            // Four diagonal wraps sit along the grip at z = -0.30, -0.22, -0.14 and -0.06.
            for (int w = 0; w < 4; w++)
                FBoxR(mb, new Vector3(0f, 0f, -0.30f + w * 0.08f), new Vector3(0.075f, 0.03f, 0.03f), Quaternion.Euler(0, 0, 45f), Color.Lerp(tint, Color.white, 0.3f), false); // cordelete
            FBox(mb, new Vector3(0f, 0f, -0.35f), new Vector3(0.075f, 0.08f, 0.04f), guard, false); // pomo
            FBox(mb, new Vector3(0f, 0f, 0.03f), new Vector3(0.18f, 0.18f, 0.035f), guard, false); // tsuba
            FBox(mb, new Vector3(0f, 0f, 0.03f), new Vector3(0.24f, 0.08f, 0.03f), guard, false);

            // The sheathed version returns before the blade, so the scabbard replaces the blade.
            if (sheathed)
            {   // embainhado: saya reta
                FBox(mb, new Vector3(0f, 0.01f, 0.50f), new Vector3(0.08f, 0.1f, 0.9f), Color.Lerp(tint, Color.black, 0.55f), false);
                FBox(mb, new Vector3(0f, 0.01f, 0.94f), new Vector3(0.09f, 0.11f, 0.05f), guard, false);
                FBox(mb, new Vector3(0f, 0.01f, 0.20f), new Vector3(0.09f, 0.11f, 0.03f), guard, false);   // colar
                return;
            }
            for (int i = 0; i < 6; i++)   // lâmina em seis segmentos
            {
                // The curve grows with the square of the segment index: segment 5 sits at z =
                // 0.87, raised 0.1 and tilted by -7 degrees.
                float z = 0.12f + i * 0.15f, rise = 0.004f * i * i;   // sobe na ponta
                FBoxR(mb, new Vector3(0f, rise, z), new Vector3(0.025f, 0.075f - i * 0.004f, 0.16f), Quaternion.Euler(-i * 1.4f, 0f, 0f), steel, false);
                // A thin edge strip runs along the top of each blade segment and follows the same
                // rise and tilt.
                FBoxR(mb, new Vector3(0f, rise + 0.042f - i * 0.002f, z), new Vector3(0.018f, 0.014f, 0.16f), Quaternion.Euler(-i * 1.4f, 0f, 0f), edge, true);
            }
            FBoxR(mb, new Vector3(0f, 0.11f, 1.03f), new Vector3(0.022f, 0.045f, 0.08f), Quaternion.Euler(-25f, 0f, 0f), edge, true); // gume da ponta
        }

        // Adaga.
        static void BuildDagger(WorldGen.MB mb, Color tint)
        {
            Color steel = new Color(0.82f, 0.84f, 0.92f);
            Color edge = Color.Lerp(tint, new Color(1f, 0.55f, 0.95f), 0.6f);
            Color wrap = new Color(0.22f, 0.14f, 0.12f), guard = new Color(0.75f, 0.78f, 0.86f);
            FBox(mb, new Vector3(0f, 0f, -0.07f), new Vector3(0.05f, 0.06f, 0.16f), wrap, false);   // cabo curto
            // The 45-degree turns on two axes turn the cube into a diamond.
            FBoxR(mb, new Vector3(0f, 0f, -0.17f), new Vector3(0.06f, 0.06f, 0.06f), Quaternion.Euler(45f, 0f, 45f), edge, true); // pomo losango
            FBox(mb, new Vector3(0f, 0f, 0.02f), new Vector3(0.2f, 0.045f, 0.04f), guard, false); // guarda larga
            // The two quillons mirror each other in x and in their ±30-degree tilt.
            FBoxR(mb, new Vector3(0.11f, 0.015f, 0.04f), new Vector3(0.06f, 0.04f, 0.04f), Quaternion.Euler(0f, 0f, 30f), guard, false);
            FBoxR(mb, new Vector3(-0.11f, 0.015f, 0.04f), new Vector3(0.06f, 0.04f, 0.04f), Quaternion.Euler(0f, 0f, -30f), guard, false);
            FBox(mb, new Vector3(0f, 0f, 0.16f), new Vector3(0.022f, 0.1f, 0.24f), steel, false);  // forte grosso
            FBox(mb, new Vector3(0f, 0f, 0.33f), new Vector3(0.02f, 0.07f, 0.12f), steel, false);  // meio
            FBoxR(mb, new Vector3(0f, 0f, 0.41f), new Vector3(0.018f, 0.045f, 0.045f), Quaternion.Euler(45f, 0f, 0f), steel, false); // ponta fina
            FBox(mb, new Vector3(0f, 0f, 0.20f), new Vector3(0.026f, 0.025f, 0.2f), edge, true); // gume
        }

        // Espingarda: duas canas paralelas.
        static void BuildShotgun(WorldGen.MB mb, Color tint)
        {
            Color wood = new Color(0.36f, 0.22f, 0.14f), metal = new Color(0.18f, 0.16f, 0.20f);
            Color brass = new Color(0.78f, 0.56f, 0.3f), barrel = Color.Lerp(GunGlow, tint, 0.35f);
            FBoxR(mb, new Vector3(0f, -0.06f, -0.32f), new Vector3(0.09f, 0.16f, 0.36f), Quaternion.Euler(10f, 0f, 0f), wood, false);
            FBox(mb, new Vector3(0f, -0.09f, -0.04f), new Vector3(0.07f, 0.14f, 0.1f), wood, false);   // punho de pistola
            FBox(mb, new Vector3(0f, -0.10f, -0.50f), new Vector3(0.10f, 0.20f, 0.04f), metal, false);   // guarda-gatilho
            FBox(mb, new Vector3(0f, 0.02f, 0.12f), new Vector3(0.12f, 0.12f, 0.30f), metal, false);    // corpo/lock
            FBox(mb, new Vector3(0f, -0.06f, 0.06f), new Vector3(0.02f, 0.06f, 0.06f), brass, false);    // latão da trava
            FBox(mb, new Vector3(0.065f, 0.03f, 0.12f), new Vector3(0.01f, 0.05f, 0.18f), barrel, true); // poste da mira
            FBox(mb, new Vector3(-0.065f, 0.03f, 0.12f), new Vector3(0.01f, 0.05f, 0.18f), barrel, true);
            // i takes only -1 and 1, which places the two barrels at x = ±0.032.
            for (int i = -1; i <= 1; i += 2)   // duas canas paralelas
            {
                FBox(mb, new Vector3(0.032f * i, 0.06f, 0.60f), new Vector3(0.06f, 0.06f, 0.72f), brass, false);      // cano
                FBox(mb, new Vector3(0.032f * i, 0.06f, 0.965f), new Vector3(0.07f, 0.07f, 0.04f), metal, false);     // boca
                FBox(mb, new Vector3(0.032f * i, 0.06f, 0.99f), new Vector3(0.035f, 0.035f, 0.02f), barrel, true); // cartucho
            }
            FBox(mb, new Vector3(0f, 0.06f, 0.45f), new Vector3(0.14f, 0.075f, 0.04f), metal, false);   // braçadeira
            FBox(mb, new Vector3(0f, 0.06f, 0.78f), new Vector3(0.14f, 0.075f, 0.04f), metal, false);   // braçadeira
            FBox(mb, new Vector3(0f, -0.01f, 0.5f), new Vector3(0.1f, 0.06f, 0.24f), wood, false);     // guarda-mão (forend)
            // Three shells sit on the stock side at z = -0.18, -0.12 and -0.06.
            for (int i = 0; i < 3; i++) FBox(mb, new Vector3(0.075f, -0.01f, -0.18f + i * 0.06f), new Vector3(0.02f, 0.05f, 0.04f), new Color(0.85f, 0.25f, 0.2f), false); // cartuchos no cós
        }

        // ----------------------------------------------------------------
        //  DUELISTAS — criação, remoção e corpo.
        // ----------------------------------------------------------------
        Duelist SpawnDuelist(SeatDef d, bool mine, bool puppet)
        {
            // The seat is clamped to 0..7 and melee to 0..1. An empty name becomes "?".
            var s = new Duelist
            {
                seat = Mathf.Clamp(d.seat, 0, 7), team = d.team, name = string.IsNullOrEmpty(d.name) ? "?" : d.name,
                bot = d.bot, isMe = mine, puppet = puppet, owner = d.owner, look = d.look, skill = d.skill,
                melee = Mathf.Clamp(d.melee, 0, 1), hasOwnColor = d.hasColor, ownColor = d.color
            };
            // The local player's stored melee preference overrides the seat's choice.
            if (mine) s.melee = prefMelee;
            if (s.look == null) s.look = CharacterLook.RandomAny(rng);
            s.color = DuelistColor(s);
            s.go = new GameObject("Duelista " + s.seat.ToString());
            s.go.transform.SetParent(root, false);
            // Simulated duelists move with a CharacterController. Puppets only get a capsule
            // collider.
            if (!puppet)
            {
                var cc = s.go.AddComponent<CharacterController>();
                cc.radius = BodyR; cc.height = StandH; cc.skinWidth = 0.04f;
                cc.center = new Vector3(0f, 0.94f, 0f);
                cc.slopeLimit = 50f; cc.stepOffset = 0.45f; cc.minMoveDistance = 0f;
                s.cc = cc;
            }
            else
            {
                var cap = s.go.AddComponent<CapsuleCollider>();
                cap.radius = 0.36f; cap.height = StandH;
                cap.center = new Vector3(0f, 0.9f, 0f);
                s.cap = cap;
            }
            // Only simulated bots get AI, so puppets of bots have no brain here.
            if (s.bot && !puppet) s.ai = new DBot();
            RebuildBody(s);
            // The duelist is registered in both the seat table and the duelist list after its body
            // exists.
            seats[s.seat] = s;
            duelists.Add(s);
            return s;
        }

        /// <summary>
        /// Destroys the object and clears its references. The seat is cleared only while it still
        /// holds this duelist, so a newer occupant is kept. The duelist list is left untouched, and
        /// RemoveDuelist handles that.
        /// </summary>
        void DestroyDuelist(Duelist s)
        {
            if (s == null) return;
            if (s.go != null) Destroy(s.go);
            s.go = null; s.cc = null; s.vis = null; s.m = null;
            s.bladeBack = null;
            s.bladeR = s.bladeL = s.gunHand = s.gunBack = null;
            if (s.seat >= 0 && s.seat < seats.Length && seats[s.seat] == s) seats[s.seat] = null;
        }

        void RemoveDuelist(Duelist s)
        {
            if (s == null) return;
            DestroyDuelist(s);
            duelists.Remove(s);
        }

        void RebuildBody(Duelist s)
        {
            if (s.go == null) return;
            // The previous visual is destroyed, so repeated rebuilds don't stack bodies.
            if (s.vis != null) Destroy(s.vis.gameObject);
            s.vis = VoxelFactory.Pivot(s.go.transform, Vector3.zero, "Corpo");
            // The new pivot starts at the current yaw, and bodyYaw is synced so the body does not
            // turn on its first frame.
            s.vis.rotation = Quaternion.Euler(0f, s.yaw, 0f);
            s.bodyYaw = s.yaw;
            s.m = VoxelFactory.BuildCharacter(s.vis, s.look, s.color);
            if (s.m.root != null) s.m.root.localScale = Vector3.one;
            Color c = s.color;
            if (s.m.torso != null)
            {
                // Adds the chest stripe, belt, buckle and back panel, tinted from the duelist's
                // color.
                VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.3f, 0.215f), new Vector3(0.12f, 0.5f, 0.03f), c, false, false, true, "v");
                VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.12f, 0f), new Vector3(0.58f, 0.07f, 0.4f), H("2c2230"), false, false, true, "v");
                VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.12f, 0.215f), new Vector3(0.11f, 0.09f, 0.03f), Color.Lerp(c, Color.white, 0.55f), true, false, true, "v");
                VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.32f, -0.23f), new Vector3(0.46f, 0.5f, 0.04f), Color.Lerp(c, Color.black, 0.35f), false, false, true, "v");
                VoxelFactory.Cube(s.m.torso, new Vector3(0f, 0.06f, -0.24f), new Vector3(0.48f, 0.05f, 0.04f), c, false, false, true, "v");
            }
            // Adds shoulder pads to whichever arms exist.
            foreach (var arm in new Transform[] { s.m.armL, s.m.armR })
            {
                if (arm == null) continue;
                VoxelFactory.Cube(arm, new Vector3(0f, 0.04f, 0f), new Vector3(0.29f, 0.13f, 0.29f), c, false, false, true, "v");
                VoxelFactory.Cube(arm, new Vector3(0f, 0.11f, 0f), new Vector3(0.23f, 0.05f, 0.23f), Color.Lerp(c, Color.white, 0.35f), false, false, true, "v");
            }
            // Colliders made by the voxel builders are removed, so only the controller or capsule
            // on s.go stays.
            foreach (var col in s.vis.GetComponentsInChildren<Collider>(true))
                Destroy(col);
            // A failure while collecting renderers is only logged, so the body is still kept.
            try { s.m.CollectRenderers(); }
            catch (Exception e) { Debug.LogWarning("[Duelo] corpo: " + e.Message); }
            s.armsBuilt = -1;
            RebuildArms(s);
        }
    }
}
