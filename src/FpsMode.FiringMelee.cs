/*
 * Handles how soldiers fire weapons and swing melee, and how rockets fly and explode. Fire works
 * out a muzzle point and a spread cone, then branches by weapon kind: bolts and rockets become
 * projectiles, the chain weapon hits one target and jumps to others, and every other kind traces
 * pellets. The chain and pellet branches collect their results in the shared shotHits and shotEnds
 * lists, which are cleared at the start of each shot. When the instance has Authority, damage goes
 * straight through DamageAuth; otherwise the shooter sends a hit claim. DamageAuth then runs
 * friendly-fire, spawn-protection, blocking and armor rules and reports hits and kills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// For the local player with a viewmodel muzzle, the muzzle's position on the hand camera
        /// is turned into a ray from the world camera, and the point 1.1 units along that ray is
        /// used, so tracers appear to leave the held gun. If handCam is null, the viewport point
        /// (0.6, 0.4) is used instead. Other soldiers use their third-person gun transform, or else
        /// an offset from the eye.
        /// </summary>
        Vector3 MuzzleWorld ( Soldier s )
        {
            if ( s .isMe && vmMuzzle != null && cam != null )
            {
                // o cano da arma na mão, visto pela câmera das mãos, projetado no mundo
                Vector3 vp = handCam != null ? handCam .WorldToViewportPoint ( vmMuzzle .position ) : new Vector3 ( 0.6f, 0.4f, 1f );
                // Depth is set to 0 so the ray starts at the camera's near plane; the depth from
                // the hand camera is dropped.
                Ray ray = cam .ViewportPointToRay ( new Vector3 ( vp .x, vp .y, 0f ) );
                return ray .origin + ray .direction * 1.1f;
            }
            if ( s .gunTp != null ) return s .gunTp .position + s .Fwd * 0.6f;
            // The sideways and downward offset is rotated by yaw only, so looking up or down does
            // not move it.
            return s .Eye + s .Fwd * 0.6f + Quaternion .Euler ( 0, s .yaw, 0 ) * new Vector3 ( 0.2f, -0.25f, 0f );
        }
        /// <summary>
        /// Returns the cone half-angle in degrees that Fire passes to Cone. On scoped weapons, aim
        /// is treated as almost hip until adsK passes 0.95. Example: adsK 0.9 gives ads 0.27, so
        /// the spread stays near spreadHip; at 0.96 it jumps to spreadAds.
        /// </summary>
        float Spread ( Soldier s, WDef w )
        {
            // mira telescópica só colima com a mira quase toda levantada
            float ads = s .adsK;
            if ( w .scope ) ads = s .adsK > 0.95f ? 1f : s .adsK * 0.3f;
            float sp = Mathf .Lerp ( w .spreadHip, w .spreadAds, ads ) + s .bloomK;
            // Movement counts as a fraction of WalkSpeed, capped at 1, so moving faster than a
            // walk adds no more spread.
            float moveN = Mathf .Clamp01 ( Combat .Flat ( s .vel ) .magnitude / WalkSpeed );
            // Full aim cuts the movement penalty by 60%.
            sp += moveN * w .spreadMove * ( 1f - ads * 0.6f );
            if ( !s .grounded ) sp += 2.4f;
            if ( s .sliding ) sp += 1.2f;
            // This multiplier comes after the additions, so it also shrinks bloom. The airborne
            // and sliding cases can never meet it, because it needs grounded and not sliding.
            if ( s .crouch && s .grounded && !s .sliding ) sp *= 0.78f;
            if ( s .ai != null ) sp *= s .ai .spreadMul;
            return sp;
        }
        /// <summary>
        /// Takes the square root of a uniform draw for the radius, so offsets spread evenly over
        /// the disc instead of bunching at the centre. The basis x, y is built perpendicular to
        /// dir. If the spread is near zero, dir is returned without drawing from r.
        /// </summary>
        static Vector3 Cone ( Vector3 dir, float deg, System.Random r )
        {
            if ( deg <= 0.001f ) return dir;
            float a = (float)r .NextDouble ( ) * Mathf .PI * 2f;
            float d = Mathf .Sqrt ( (float)r .NextDouble ( ) ) * deg;
            Vector3 x = Vector3 .Cross ( Vector3 .up, dir );
            // When dir is almost vertical, its cross product with up collapses, so world right is
            // used as the axis instead.
            if ( x .sqrMagnitude < 1e-4f ) x = Vector3 .right;
            x .Normalize ( );
            Vector3 y = Vector3 .Cross ( dir, x );
            return Quaternion .AngleAxis ( Mathf .Cos ( a ) * d, y ) * Quaternion .AngleAxis ( Mathf .Sin ( a ) * d, x ) * dir;
        }
        // ----- disparo -----
        void Fire ( Soldier s, WDef w )
        {
            s .mag [ w .id ]--;
            s .fireCd = w .interval;
            s .fireFlash = 0.07f;
            s .lastShotT = Time .unscaledTime;
            float spd = Spread ( s, w );
            Vector3 origin = s .Eye;
            Vector3 dir = s .Fwd;
            // Each shot gets its own generator seeded from rng, with a seed of at least 1, and
            // every pellet or cone of that shot draws from it.
            var jitter = new System.Random ( rng .Next ( 1, int .MaxValue ) );
            Vector3 muzzle = MuzzleWorld ( s );
            // auth says whether this instance settles the shot's damage: always for the local
            // player's own shots, and for bots only on the authority instance.
            bool auth = s .isMe || ( s .bot && Authority );

            if ( w .kind == WKind .Bolt )
            {
                Vector3 d2 = Cone ( dir, spd, jitter );
                int id = NewProjId ( s );
                // The bolt's velocity adds 20% of the shooter's own velocity. The local spawn and
                // the network message use the same id and values.
                SpawnProj ( 0, 0, s .seat, id, muzzle, d2 * w .projSpeed + s .vel * 0.2f, true );
                NetSendProj ( 0, 0, s .seat, id, muzzle, d2 * w .projSpeed + s .vel * 0.2f );
            }
            else if ( w .kind == WKind .Rocket )
            {
                Vector3 d2 = Cone ( dir, spd, jitter );
                // The rocket is aimed from the muzzle toward the point that the eye ray hits
                // within 200 units, so it converges on the crosshair target. If that point is
                // within 1 unit of the muzzle, the cone direction is used as is.
                Vector3 landed = Trace ( s, origin, d2, 200f ) .point;
                Vector3 v = ( landed - muzzle ) .sqrMagnitude > 1f ? ( landed - muzzle ) .normalized : d2;
                int id = NewProjId ( s );
                SpawnProj ( 2, 0, s .seat, id, muzzle, v * w .projSpeed, Authority );
                NetSendProj ( 2, 0, s .seat, id, muzzle, v * w .projSpeed );
            }
            else if ( w .kind == WKind .Chain )
            {
                shotHits .Clear ( );
                shotEnds .Clear ( );
                TraceHit h1 = Trace ( s, origin, Cone ( dir, spd, jitter ), w .rangeEnd );
                shotHits .Add ( h1 );
                shotEnds .Add ( h1 .point );
                // The primary hit is applied before the jumps are searched. Its own damage is
                // counted only once, because ApplyShotHits sees only h1 at this point.
                if ( auth ) ApplyShotHits ( s, w, origin, shotHits );
                if ( h1 .victim != null )
                {
                    // o raio salta até dois inimigos próximos, cada salto a partir do último atingido
                    Soldier v1 = h1 .victim;
                    // Each jump looks within 6.5 units of the last victim for the nearest live
                    // enemy with a clear line at +1 height. It skips the primary victim and anyone
                    // already in shotHits. bestD shrinks as candidates are found, so the closest
                    // one wins.
                    for ( int half = 0; half < 2 && v1 != null; half++ )
                    {
                        Soldier next = null;
                        float bestD = 6.5f;
                        foreach ( var o in soldiers )
                            if ( o != s && o .alive && Enemy ( s, o ) && o != h1 .victim )
                            {
                                bool dup = false;
                                for ( int k = 0; k < shotHits .Count; k++ ) if ( shotHits [k] .victim == o ) dup = true;
                                if ( dup ) continue;
                                float dd = Vector3 .Distance ( o .pos, v1 .pos );
                                if ( dd >= bestD || !LineClear ( v1 .pos + Vector3 .up, o .pos + Vector3 .up ) ) continue;
                                bestD = dd;
                                next = o;
                            }
                        if ( next == null ) break;
                        Vector3 p = next .pos + Vector3 .up * 1.1f;
                        // The jump's hit is made up at chest height, with no head flag, so later
                        // effects and lists treat it like a traced hit.
                        shotHits .Add ( new TraceHit { point = p, victim = next, dist = Vector3 .Distance ( origin, p ) } );
                        shotEnds .Add ( p );
                        if ( auth )
                        {
                            // Each jump deals 60% of weapon damage with no falloff or headshot;
                            // for example, dmg 30 gives 18 per jump.
                            float f = w .dmg * 0.6f;
                            if ( s .isMe ) MyHitFeedback ( next, f, false, p );
                            if ( Authority ) DamageAuth ( next, s, f, false, w .id, origin );
                            else NetSendHitClaim ( s, w .id, origin, next, f, false, p );
                        }
                        v1 = next;
                    }
                }
                // ShotFx links the ends in list order, drawing the lightning from the muzzle to
                // the primary hit and then from jump to jump.
                ShotFx ( s, w, muzzle, shotEnds, shotHits );
                NetSendShotFx ( s, w .id, muzzle, shotEnds );
            }
            else
            {
                // escopeta/fuzil: cada pelota com o seu próprio desvio
                shotHits .Clear ( );
                shotEnds .Clear ( );
                // At least one pellet is fired, and each pellet gets its own cone direction and a
                // 250-unit trace. Several pellets on the same victim are merged into one damage
                // event by ApplyShotHits.
                for ( int p = Mathf .Max ( 1, w .pellets ), k = 0; k < p; k++ )
                {
                    Vector3 d2 = Cone ( dir, spd, jitter );
                    TraceHit hh = Trace ( s, origin, d2, 250f );
                    shotHits .Add ( hh );
                    shotEnds .Add ( hh .point );
                }
                ShotFx ( s, w, muzzle, shotEnds, shotHits );
                if ( auth ) ApplyShotHits ( s, w, origin, shotHits );
                NetSendShotFx ( s, w .id, muzzle, shotEnds );
            }

            // Spread was read before this line, so the bloom added here widens only later shots,
            // up to bloomMax.
            s .bloomK = Mathf .Min ( w .bloomMax, s .bloomK + w .bloom );
            if ( s .isMe )
            {
                // peso e leitura da arma na mão: o coice é a própria arma indo pra trás
                VmFire ( w );
                // Full aim cuts every recoil term by 35%.
                float kA = 1f - s .adsK * 0.35f;
                kickPitch += w .recoilPitch * kA;
                kickYaw += ( (float)rng .NextDouble ( ) * 2f - 1f ) * w .recoilYaw * kA;
                camRollKickV += ( (float)rng .NextDouble ( ) * 2f - 1f ) * w .kick * 9f * kA;
                if ( w .kind == WKind .Shotgun || w .kind == WKind .Sniper ) fovKick += 1.6f;
                // The chain weapon plays its sound only when the remaining magazine count is even,
                // so every other shot; the count was lowered at the top of Fire.
                if ( w .kind != WKind .Chain || ( s .mag [ w .id ] & 1 ) == 0 )
                    Sfx .Play ( w .snd, w .sndVol, w .sndPitch * ( 0.96f + (float)rng .NextDouble ( ) * 0.08f ), 0.02f );
                if ( w .kind == WKind .Shotgun || w .kind == WKind .Sniper || w .kind == WKind .Rocket )
                    Fx .Shake ( 0.18f, 0.12f );
            }
            else ShotSound ( s .pos, w );
            if ( s .ai != null ) s .ai .OnFired ( );
            AlertBots ( s, 28f );
        }

        /// <summary>
        /// Merges hits by victim. At a victim's first entry, it adds up damage from that entry and
        /// every later one on the same victim, each with head multiplier and distance falloff. It
        /// then raises one feedback and one damage event or claim. Example: three 10-damage
        /// pellets, one a headshot with headMul 2 and falloff 1, give a total of 40 with head true.
        /// </summary>
        void ApplyShotHits ( Soldier s, WDef w, Vector3 o, List<TraceHit> hits )
        {
            for ( int i = 0; i < hits .Count; i++ )
            {
                TraceHit h = hits [i];
                if ( h .victim == null ) continue;
                bool dup = false;
                for ( int k = 0; k < i; k++ ) if ( hits [k] .victim == h .victim ) dup = true;
                if ( dup ) continue;
                float total = 0f;
                bool head = false;
                for ( int k = i; k < hits .Count; k++ )
                    if ( hits [k] .victim == h .victim )
                    {
                        total += w .dmg * ( hits [k] .head ? w .headMul : 1f ) * Falloff ( w, hits [k] .dist );
                        head |= hits [k] .head;
                    }
                if ( s .isMe ) MyHitFeedback ( h .victim, total, head, h .point );
                if ( Authority ) DamageAuth ( h .victim, s, total, head, w .id, o );
                else NetSendHitClaim ( s, w .id, o, h .victim, total, head, h .point );
            }
        }

        void ShotSound ( Vector3 at, WDef w )
        {
            // With no local soldier there is no distance to use, so the sound plays at 40% volume.
            if ( me == null ) { Sfx .Play ( w .snd, w .sndVol * 0.4f, w .sndPitch, 0.06f ); return; }
            float d = Vector3 .Distance ( me .pos, at );
            if ( d > 80f ) return;
            // Volume fades linearly up to 80 units. Example: at 40 units the falloff is 0.85 +
            // (0.08 − 0.85) × 0.5 = 0.465. Past 30 units the pitch drops to 0.9.
            float falloff = Mathf .Lerp ( 0.85f, 0.08f, d / 80f );
            float vol = w .sndVol * falloff;
            Sfx .Play ( w .snd, vol, w .sndPitch * ( d > 30f ? 0.9f : 1f ), 0.05f );
        }

        /// <summary>
        /// hits, when given, runs parallel to ends by index. If hits is null, each end is treated
        /// as a world impact whose normal faces back toward the muzzle.
        /// </summary>
        void ShotFx ( Soldier s, WDef w, Vector3 muzzle, List<Vector3> ends, List<TraceHit> hits )
        {
            Color trail = w .trail;
            if ( w .kind == WKind .Chain )
            {
                Vector3 from = muzzle;
                for ( int i = 0; i < ends .Count; i++ )
                {
                    // The first segment is wider, has more segments and uses the pure trail
                    // colour. Later jumps are thinner and blended 30% toward white.
                    Fx .Lightning ( from, ends [i], i == 0 ? trail : Color .Lerp ( trail, Color .white, 0.3f ), i == 0 ? 0.07f : 0.05f, i == 0 ? 7 : 5, 0.09f );
                    from = ends [i];
                }
                // On a chain miss, the impact effect shows only half the time, and only at the
                // first end point.
                if ( ends .Count > 0 && ( hits == null || hits [0] .victim == null ) && UnityEngine .Random .value < 0.5f )
                    ImpactFx ( ends [0], hits != null ? hits [0] .normal : Vector3 .up, trail, 0.4f );
                return;
            }
            for ( int i = 0; i < ends .Count; i++ )
            {
                Vector3 end = ends [i];
                bool sniper = w .kind == WKind .Sniper;
                AddTracer ( muzzle, end, sniper ? Color .Lerp ( trail, Color .white, 0.3f ) : trail, sniper ? w .tracerW * 1.6f : w .tracerW, sniper ? 0.45f : w .kind == WKind .Shotgun ? 0.08f : 0.07f );
                if ( sniper )
                {
                    // espiral de partículas ao longo do rastro do fuzil
                    Vector3 fwd = end - muzzle;
                    float len = fwd .magnitude;
                    if ( len > 0.1f ) fwd /= len;
                    // About one particle per 2.2 units of tracer, kept between 2 and 30; a 44-unit
                    // shot gives 20.
                    int n = Mathf .Clamp ( (int) ( len / 2.2f ), 2, 30 );
                    Vector3 side = Vector3 .Cross ( Vector3 .up, fwd ) .normalized;
                    Vector3 up = Vector3 .Cross ( fwd, side );
                    for ( int k = 0; k < n; k++ )
                    {
                        // Steps of 0.9 radians around fwd, at radius 0.18, trace a helix along the
                        // tracer.
                        float ang = k * 0.9f;
                        Fx .Mote ( muzzle + fwd * ( len * k / n ) + ( side * Mathf .Cos ( ang ) + up * Mathf .Sin ( ang ) ) * 0.18f, Vector3 .zero, Color .white, trail, 0.1f, 0.5f, 0f );
                    }
                }
                bool world = hits != null ? hits [i] .world : true;
                Vector3 normal = hits != null ? hits [i] .normal : - ( end - muzzle ) .normalized;
                // Impact effects show only where no soldier was hit and the trace reports a world
                // surface, or where there is no hit data.
                if ( ( hits == null || hits [i] .victim == null ) && ( world || hits == null ) )
                    ImpactFx ( end, normal, trail, w .kind == WKind .Sniper ? 1.6f : w .kind == WKind .Shotgun ? 0.5f : 1f );
            }
        }

        void ImpactFx ( Vector3 p, Vector3 n, Color c, float power )
        {
            // Effects farther than 90 units from the local soldier are skipped (8100 is 90
            // squared). power scales the counts; for example, 1.6 gives 8 sparks and 5 burst
            // particles.
            if ( me != null && ( p - me .pos ) .sqrMagnitude > 8100f ) return;
            Fx .Sparks ( p + n * 0.05f, n, c, Mathf .RoundToInt ( 5f * power ), 9f, 0.5f, 0.22f );
            Fx .Burst ( p + n * 0.05f, Color .Lerp ( c, new Color ( 0.5f, 0.5f, 0.55f ), 0.5f ), Mathf .RoundToInt ( 3f * power ), 2.5f, 0.06f, 0.4f, 9f, 0.6f );
            AddMark ( p, n, c );
        }

        void DamageAuth ( Soldier victim, Soldier attacker, float dmg, bool head, int weapon, Vector3 from )
        {
            if ( victim == null || !victim .alive || matchOver ) return;
            // Checks run in this order: attackers that are not enemies do nothing, except to
            // themselves, and spawn protection blocks others' damage. A null attacker passes both
            // checks.
            if ( attacker != null && attacker != victim && !Enemy ( attacker, victim ) ) return;
            if ( victim .spawnProtect > 0f && attacker != null && attacker != victim ) return;
            if ( attacker == victim ) dmg *= 0.5f;
            // A guarding victim takes 50% from weapon 7 and 30% from anything else.
            if ( Blocking ( victim, attacker ) ) dmg *= weapon == 7 ? 0.5f : 0.3f;
            float raw = dmg;
            // a armadura segura até 60% de cada golpe
            float absorbed = Mathf .Min ( victim .armor, dmg * 0.6f );
            victim .armor -= absorbed;
            dmg -= absorbed;
            victim .hp -= dmg;
            victim .lastHurtT = matchT;
            if ( attacker != null && attacker != victim ) victim .dmgBy [ attacker .seat ] += raw;
            bool killed = victim .hp <= 0f;
            if ( killed ) victim .hp = 0f;
            // The hit is broadcast and shown before any kill messages, so receivers see the hit
            // first.
            NetSendHit ( victim, attacker, weapon, head, from );
            ShowHit ( victim, attacker, head, from, weapon );
            if ( killed )
            {
                // A kill with no attacker is credited to whoever set the victim burning, if the
                // burn is still active.
                if ( attacker == null && victim .burnBy >= 0 && victim .burnT > 0f ) attacker = BySeat ( victim .burnBy );
                OnKilledAuth ( victim, attacker, weapon, head );
                NetSendKill ( victim, attacker, weapon, head );
                ShowKill ( victim, attacker, weapon, head );
            }
        }

        /// <summary>
        /// Hit bursts are drawn only on other soldiers that have a game object. Headshots get
        /// larger bursts and accent sparks.
        /// </summary>
        void ShowHit ( Soldier victim, Soldier attacker, bool head, Vector3 from, int weapon )
        {
            if ( victim .go != null && victim != me )
            {
                Vector3 at2 = head ? victim .HeadC : victim .pos + Vector3 .up * 1.05f;
                Fx .Burst ( at2, Color .Lerp ( victim .color, Color .white, 0.4f ), head ? 10 : 5, head ? 6f : 4f, 0.07f, 0.35f, 6f, 0.6f );
                if ( head ) Fx .Sparks ( at2, Vector3 .up, Gui .Accent, 6, 7f, 0.8f, 0.25f );
            }
            if ( Blocking ( victim, attacker ) )
            {
                // a espada em guarda, metal e faísca: nisso o jogador LÊ o parry
                Fx .Sparks ( victim .Eye + Quaternion .Euler ( 0, victim .yaw, 0 ) * Vector3 .forward * 0.6f + Vector3 .down * 0.3f, ( attacker .pos - victim .pos ) .normalized, W ( 7 ) .glow, 10, 9f, 0.7f, 0.25f );
                if ( me != null && Vector3 .Distance ( me .pos, victim .pos ) < 25f )
                    Sfx .Play ( Snd .Anvil, victim == me ? 0.5f : 0.25f, 1.5f, 0.06f );
                if ( victim == me ) vmSlap = 1f;
            }
            if ( victim == me )
            {
                hurtT = 1f;
                if ( attacker != null && attacker != me ) AddDamageDir ( attacker .pos );
                else if ( from != Vector3 .zero ) AddDamageDir ( from );
                Sfx .Play ( Snd .Hit, 0.4f, 0.8f, 0.06f );
                Fx .Shake ( 0.12f, 0.1f );
                vmHurtKick += 1f;
                camPunchV -= head ? 34f : 20f;
                camRollKickV += UnityEngine .Random .Range ( -1f, 1f ) * 18f;
            }
            if ( attacker == me && victim != me )
            {
                // For weapon 8, which is RocketExplode, and for negative weapon ids, the local
                // attacker gets feedback here. It is skipped if myHitAt is within 0.08 s.
                if ( weapon < 0 || weapon == 8 ) { if ( Time .unscaledTime - myHitAt > 0.08f ) MyHitFeedback ( victim, 0f, head, Vector3 .zero ); }
            }
        }

        // espada grande em guarda (mirando): apara o que vem pela frente
        static bool Blocking ( Soldier v, Soldier a )
        {
            // Guarding means being alive and aiming while holding weapon 7. Self-damage and damage
            // with no attacker are never blocked.
            if ( v == null || a == null || a == v || v .weapon != 7 || !v .ads || !v .alive ) return false;
            Vector3 f = Quaternion .Euler ( 0, v .yaw, 0 ) * Vector3 .forward;
            Vector3 d = Combat .Flat ( a .pos - v .pos );
            // The attacker must be within about 72.5° of the victim's flat facing (dot above 0.3).
            // An attacker standing almost exactly on the victim's spot does not count.
            return d .sqrMagnitude > 0.01f && Vector3 .Dot ( f, d .normalized ) > 0.3f;
        }

        void KillFx ( Soldier v, bool head )
        {
            Vector3 kPos = v .pos + Vector3 .up * 1f;
            Fx .Burst ( kPos, v .color, 26, 7f, 0.13f, 0.8f, 10f, 0.6f );
            Fx .Burst ( kPos, Color .white, 10, 4f, 0.08f, 0.5f, -1f, 0.6f );
            if ( head ) Fx .Ring ( v .HeadC, 0.8f, Gui .Accent, 18, 6f, 0f, 0.15f, 0.35f );
            if ( me != null && v != me && Vector3 .Distance ( me .pos, v .pos ) < 40f ) Sfx .Play ( Snd .Poof, 0.4f, 0.9f, 0.06f );
        }

        // anuncia a arma seguinte da escada
        void ArmsLevelFx ( Soldier s )
        {
            if ( s == null ) return;
            // The level is clamped into Ladder, so a level past the end announces the last weapon.
            int leadW = Ladder [ Mathf .Clamp ( s .level, 0, Ladder .Length - 1 ) ];
            Toast ( "NOVA ARMA: " + W ( leadW ) .name .ToUpperInvariant ( ), Gui .Electric, 1.8f );
            Sfx .Play ( Snd .LevelUp, 0.5f, 1.2f, 0f );
        }

        // ----- melee (faca): o alvo mais perto num cone à frente; pelas costas é abate
        void DoMelee ( Soldier s, float dmg )
        {
            Vector3 o = s .Eye;
            Vector3 f = s .Fwd;
            Soldier best = null;
            float bestD = 2.6f;
            for ( int i = 0; i < soldiers .Count; i++ )
            {
                Soldier v = soldiers [ i ];
                if ( v == s || !v .alive || !Enemy ( s, v ) )
                    continue;
                Vector3 c = v .pos + Vector3 .up * 1.1f;
                Vector3 dl = c - o;
                float d = dl .magnitude;
                if ( d > bestD ) continue;
                // colado no alvo o cone não conta
                if ( Vector3 .Dot ( dl / Mathf .Max ( .01f, d ), f ) < .55f && d > 1.1f ) continue;
                if ( !LineClear ( o, c ) ) continue;
                best = v;
                bestD = d;
            }
            if ( s .isMe )
                Sfx .Play ( Snd .Slash, .5f, 1.25f, .06f );
            if ( best == null )
            {
                // Only the local player's misses look for a wall within 2 units, for the bonk
                // sound and sparks.
                if ( s .isMe && MapRay ( o, f, 2f, out RaycastHit hitW ) )
                {
                    Sfx .Play ( Snd .Bonk, 0.3f, 1.4f, 0.06f );
                    ImpactFx ( hitW .point, hitW .normal, W ( 6 ) .trail, 0.6f );
                }
                return;
            }
            // A backstab is when the target's facing points along the direction from attacker to
            // target (dot above 0.45). It sets damage to a flat 200, whatever dmg was passed in.
            bool back = Vector3 .Dot ( Quaternion .Euler ( 0, best .yaw, 0 ) * Vector3 .forward, Combat .Flat ( best .pos - s .pos ) .normalized ) > 0.45f;
            if ( back ) dmg = 200f;
            Vector3 hitP = best .pos + Vector3 .up * 1.1f;
            Fx .SlashArc ( best .pos + Vector3 .up * 0.4f, Combat .Flat ( f ), 1.1f, 120f, W ( 6 ) .glow, 1f, false, 0.08f, 20f );
            Fx .Burst ( hitP, W ( 6 ) .glow, 10, 5f, 0.08f, 0.4f, 6f, 0.6f );
            if ( s .isMe )
            {
                MyHitFeedback ( best, dmg, back, hitP );
                Sfx .Play ( Snd .BladeHit, 0.6f, 1.1f, 0.06f );
                if ( back ) Toast ( "PELAS COSTAS!", W ( 6 ) .glow, 1.2f );
            }
            // On a non-authority instance only the local player's swing sends a claim; other
            // soldiers' swings there make effects only.
            if ( Authority ) DamageAuth ( best, s, dmg, false, 6, s .pos );
            else if ( s .isMe ) NetSendHitClaim ( s, 6, o, best, dmg, false, hitP );
            NetSendMeleeFx ( s, best .pos );
        }

        // ESPADÃO: arco largo parado ou investida estreita e mais forte; empurra quem acerta
        void GreatSwing ( Soldier s, bool lunge )
        {
            WDef gw = W ( 7 );
            Vector3 o = s .Eye;
            Vector3 f = Combat .Flat ( s .Fwd );
            // When aiming almost straight up or down, the flattened forward vector collapses, so
            // the yaw direction is used instead.
            f = f .sqrMagnitude > .01f ? f .normalized : Quaternion .Euler ( 0, s .yaw, 0 ) * Vector3 .forward;
            float range = lunge ? 3.6f : gw .rangeFull, cos = lunge ? .6f : .15f;
            float dmg = lunge ? 95f : gw .dmg;
            int took = 0;
            for ( int i = 0; i < soldiers .Count; i++ )
            {
                Soldier v = soldiers [ i ];
                if ( v == s || !v .alive || !Enemy ( s, v ) ) continue;
                Vector3 c = v .pos + Vector3 .up * 1.1f;
                Vector3 dl = c - o;
                // o cone é PLANO: a altura só limita a 2,2 m
                float dFlat = Combat .Flat ( dl ) .magnitude;
                if ( dFlat > range || Mathf .Abs ( dl .y ) > 2.2f ) continue;
                // Inside 1 unit of horizontal distance the cone is ignored.
                if ( dFlat > 1f && Vector3 .Dot ( Combat .Flat ( dl ) .normalized, f ) < cos ) continue;
                if ( !LineClear ( o, c ) ) continue;
                took++;
                Fx .Burst ( c, gw .glow, 12, 5f, 0.09f, 0.45f, 6f, 0.6f );
                if ( s .isMe ) MyHitFeedback ( v, dmg, false, c );
                if ( Authority ) DamageAuth ( v, s, dmg, false, 7, s .pos );
                else if ( s .isMe ) NetSendHitClaim ( s, 7, o, v, dmg, false, c );
                // The knockback is 7 on a lunge and 4 when standing, plus 1.5 upward, and is added
                // only to soldiers that are not puppets.
                if ( !v .puppet ) v .push += f * ( lunge ? 7f : 4f ) + Vector3 .up * 1.5f;
            }
            Fx .SlashArc ( s .pos + Vector3 .up * 1f, f, lunge ? 2.2f : 2.9f, lunge ? 50f : 150f, gw .glow, 1.2f, false, 0.1f, 22f );
            if ( s .isMe )
            {
                Sfx .Play ( Snd .HeavySwing, 0.55f, lunge ? 0.85f : 1f, 0.06f );
                if ( took > 0 ) { Sfx .Play ( Snd .BladeHeavyHit, 0.6f, 1f, 0.06f ); Fx .Shake ( 0.12f, 0.1f ); }
                else if ( MapRay ( o, Quaternion .Euler ( s .pitch, s .yaw, 0 ) * Vector3 .forward, 2.4f, out RaycastHit hit ) )
                {
                    Sfx .Play ( Snd .Anvil, 0.3f, 1.3f, 0.06f );
                    ImpactFx ( hit .point, hit .normal, gw .glow, 0.8f );
                }
            }
            NetSendMeleeFx ( s, s .pos + f * 1.6f );
        }

        // FOGUETE: voa reto até bater no mapa ou num inimigo, ou explode sozinho aos 4 s
        void StepRocket ( Proj p, float dt )
        {
            if ( p .t > 4f ) { p .dead = true; RocketExplode ( p .p, p .owner, p .sim, null ); return; }
            Vector3 step = p .v * dt;
            float len = step .magnitude;
            // The length floor avoids dividing by zero when dt or velocity is zero.
            Vector3 dir = step / Mathf .Max ( 1e-05f, len );
            Soldier shooter = BySeat ( p .owner );
            float hitD = len;
            Soldier direct = null;
            if ( MapRay ( p .p, dir, len, out RaycastHit wall ) ) hitD = wall .distance;
            for ( int i = 0; i < soldiers .Count; i++ )
            {
                Soldier v = soldiers [ i ];
                if ( v == shooter || !v .alive ) continue;
                // If the shooter can no longer be found by seat, any live soldier can be hit.
                if ( shooter != null && !Enemy ( shooter, v ) ) continue;
                float d = HitSoldier ( v, p .p, dir, hitD + 0.3f, out bool headHit );
                if ( d >= 0f && d <= hitD + 0.3f )
                {
                    hitD = Mathf .Min ( hitD, d );
                    direct = v;
                }
            }
            Vector3 np = p .p + dir * hitD;
            if ( direct != null || hitD < len )
            {
                p .dead = true;
                RocketExplode ( np - dir * 0.15f, p .owner, p .sim, direct );
                return;
            }
            p .p = np;
            if ( p .vis != null )
            {
                p .vis .SetPositionAndRotation ( np, Quaternion .LookRotation ( dir ) );
                // The rocket model spins 540° per second around its flight axis.
                p .vis .Rotate ( 0f, 0f, 540f * dt, Space .Self );
            }
            WDef rw = W ( 8 );
            Fx .Mote ( np - dir * 0.35f, -dir * 2f + UnityEngine .Random .insideUnitSphere * 0.6f, new Color ( 1f, 0.9f, 0.6f ), rw .glow, UnityEngine .Random .Range ( 0.12f, 0.2f ), 0.35f, 0f );
            if ( UnityEngine .Random .value < 0.6f )
                Fx .Mote ( np - dir * 0.5f, UnityEngine .Random .insideUnitSphere * 0.3f + Vector3 .up * 0.3f, new Color ( 0.55f, 0.5f, 0.55f ), new Color ( 0.3f, 0.28f, 0.32f ), 0.22f, 0.7f, 0f );
        }

        /// <summary>
        /// Draws effects for everyone, then applies splash to soldiers in radius. Camera effects
        /// scale with how close the local soldier is. Example: radius 4 gives shake out to 10
        /// units, and at 5 units k is 0.5.
        /// </summary>
        void RocketExplode ( Vector3 p, int ownerSeat, bool auth, Soldier direct )
        {
            WDef rw = W ( 8 );
            Soldier owner = BySeat ( ownerSeat );
            float radius = rw .splash;
            Fx .Burst ( p, rw .glow, 36, 11f, 0.16f, 0.7f, 4f, 0.6f );
            Fx .Burst ( p, new Color ( 1f, 0.85f, 0.4f ), 16, 7f, 0.1f, 0.4f, 0f, 0.6f );
            Fx .Ring ( p, radius, rw .trail, 28, 12f, 0.1f, 0.3f, 0.4f );
            Fx .Shockwave ( p, radius, rw .glow, 1f );
            for ( int i = 0; i < 6; i++ )
                Fx .Mote ( p + UnityEngine .Random .insideUnitSphere * 0.8f, UnityEngine .Random .insideUnitSphere * 1.5f + Vector3 .up, new Color ( 0.5f, 0.45f, 0.5f ), new Color ( 0.25f, 0.22f, 0.26f ), UnityEngine .Random .Range ( 0.4f, 0.7f ), 1.1f, -0.5f );
            // With no local soldier, 99 keeps it out of sound range.
            float myD = me != null ? Vector3 .Distance ( me .pos, p ) : 99f;
            if ( myD < 70f )
            {
                Sfx .Play ( Snd .Explosion, Mathf .Lerp ( 0.8f, 0.15f, myD / 70f ), 1.05f, 0.06f );
                if ( myD < radius * 2.5f )
                {
                    float k = 1f - myD / ( radius * 2.5f );
                    Fx .Shake ( Mathf .Lerp ( 0.1f, 0.45f, k ), 0.3f );
                    camPunchV -= 22f * k;
                    camRollKickV += UnityEngine .Random .Range ( -1f, 1f ) * 26f * k;
                    fovKick += 4f * k;
                    vmHurtKick += 0.7f * k;
                }
            }
            AddMark ( p, Vector3 .up, rw .glow );
            for ( int i = 0; i < soldiers .Count; i++ )
            {
                Soldier v = soldiers [ i ];
                if ( !v .alive ) continue;
                Vector3 c = v .pos + Vector3 .up * 0.9f;
                // The directly hit soldier counts as distance 0, so they take full-strength splash
                // and skip the line-of-sight test.
                float d = v == direct ? 0f : Vector3 .Distance ( c, p );
                if ( d > radius ) continue;
                // Splash reaches a soldier if either the chest or the head has a clear line.
                if ( v != direct && !LineClear ( p, c ) && !LineClear ( p, v .HeadC ) ) continue;
                // The owner can be hit by their own rocket; teammates are not. A null owner hits
                // everyone.
                if ( owner != null && v != owner && !Enemy ( owner, v ) ) continue;
                float k = 1f - d / radius;
                if ( !v .puppet )
                {
                    Vector3 push = c - p;
                    // The vertical push is at least 0.5, so the blast always lifts. The strength
                    // never falls below 30%, even at the edge of the radius.
                    push .y = Mathf .Max ( push .y, 0.5f );
                    v .push += push .normalized * ( v == owner ? 13f : 10f ) * Mathf .Max ( 0.3f, k );
                }
                // Damage scales with k to the power 0.7, and indirect hits get 0.9 of that.
                // Example: k 0.5 gives about 0.616 × 0.9 ≈ 0.55 of rw.dmg.
                if ( auth ) DamageAuth ( v, owner, rw .dmg * Mathf .Pow ( k, 0.7f ) * ( v == direct ? 1f : 0.9f ), false, 8, p );
            }
            if ( owner != null ) AlertBots ( owner, 30f );
        }

        /// <summary>
        /// The seat goes in the high digits and the per-instance counter in the low five. Example:
        /// seat 3 with projSeq 42 gives 300042. Ids repeat after 100000 increments.
        /// </summary>
        int NewProjId ( Soldier s )
        {
            projSeq++;
            return s .seat * 100000 + projSeq % 100000;
        }
    }
}
