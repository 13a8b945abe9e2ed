/*
 * Runs the per-frame play of a hall area: a dance floor whose tiles and wall LEDs repaint to the
 * beat, searchlights, a dancing DJ model and a timed "drop"; spring and launch pads with a bounce
 * combo that can start a timed tower parkour finished by ringing a bell; a kicked ball with
 * hand-rolled physics and goal counting; firing cannons; and a ranking dialog and HUD. The
 * painters cache the last material index per renderer so only changed cells are reassigned.
 * Parkour state is shared through glPkOn and glPkT0, which pads set, the tick checks, and the bell
 * or HUD read. The best parkour time is kept in PlayerPrefs under GlPkKey.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Picks one palette index per floor tile for the current beat and assigns the material
        /// only when that index changed. With drop true, the pattern selector is 4, so the switch
        /// takes its default branch.
        /// </summary>
        void GlPaintTiles(bool drop)
        {
            int dim = 10; // ~12 m de tijolo
            // Only a 10 x 10 grid is painted; any other tile count skips the whole pass.
            if (glTiles.Count != dim * dim) return;
            // The cache is rebuilt whenever its length no longer matches the tile list, so a
            // resized list never indexes past its end.
            if (glTileCur == null || glTileCur.Length != glTiles.Count)
                glTileCur = new int[glTiles.Count];

            // jogadores na pista acendem o ladrilho
            HashSet<int> hot = new HashSet<int>();
            // half is the floor's half-width (10 tiles of 1.2 = 12, so 6), used to move world
            // positions into grid coordinates measured from one corner.
            float half = dim * 1.2f * 0.5f;
            void Mark(Vector3 p)
            {
                // Only bodies between 0.5 below and 2.5 above the floor centre's height light a
                // tile, so players on other levels above or below the floor are ignored.
                if (p.y < glDanceC.y - 0.5f || p.y > glDanceC.y + 2.5f) return;
                // Example: a player at glDanceC + (0.5, 0, -5.9) gives x = floor(6.5 / 1.2) = 5
                // and z = floor(0.1 / 1.2) = 0, so tile index 5 * 10 + 0 = 50 lights.
                int x = Mathf.FloorToInt((p.x - glDanceC.x + half) / 1.2f);
                int z = Mathf.FloorToInt((p.z - glDanceC.z + half) / 1.2f);
                if (x < 0 || z < 0 || x >= dim || z >= dim) return;
                // A set is used so two players on the same tile count once.
                hot.Add(x * dim + z);
            }
            if (player != null) Mark(player.transform.position);
            foreach (var f in fighters)
                if (f != null && f.remotePlayer && f.IsAlive) Mark(f.transform.position);

            // The pattern changes every 16 beats and cycles through four: beat 37 gives 37 / 16 =
            // 2, so case 2.
            int pat = drop ? 4 : (glBeat / 16) % 4;
            int t = glBeat;
            float cMid = (dim - 1) * 0.5f;
            for (int x = 0; x < dim; x++)
                for (int z = 0; z < dim; z++)
                {
                    int i = x * dim + z;
                    int want;
                    if (hot.Contains(i))
                        want = GlHotIdx; // ladrilho sob um jogador
                    else
                        switch (pat)
                        {
                            // Checkerboard whose parity flips each beat; lit squares change colour
                            // every second beat.
                            case 0: want = ((x + z + t) & 1) == 0 ? (t / 2 % GlTilePalette.Length) : GlDimIdx; break;
                            case 1: {
                                // Chebyshev distance from the centre. With cMid 4.5, every
                                // distance is a half-integer, so the rounding mode of
                                // Mathf.RoundToInt decides which rows share a ring.
                                int r = Mathf.RoundToInt(Mathf.Max(Mathf.Abs(x - cMid), Mathf.Abs(z - cMid)));
                                // Adding 3 and taking % 3 again keeps the result non-negative,
                                // since C# % can return a negative value when r - t is below zero.
                                // Every third ring lights, moving outward one ring per beat.
                                want = ((r - t) % 3 + 3) % 3 == 0 ? ((r + t / 4) % GlTilePalette.Length) : GlDimIdx;
                            } break;
                            case 2: {
                                // Two sets of diagonal stripes with periods 5 and 7 slide with the
                                // beat. Tiles on an onX stripe win over onZ. The same non-negative
                                // modulo idiom is used.
                                bool onX = ((x + z - t) % 5 + 5) % 5 == 0;
                                bool onZ = ((z - x - t) % 7 + 7) % 7 == 0;
                                want = onX ? ((x / 2 + t) % GlTilePalette.Length) : (onZ ? ((z + 3) % GlTilePalette.Length) : GlDimIdx);
                            } break;
                            // Sparse pseudo-random sparkle from index and beat arithmetic, with no
                            // random generator, so every client with the same glBeat gets the same
                            // pattern.
                            case 3: want = ((i * 73 + t * 151) % PTile < 3) ? ((i + t) % GlTilePalette.Length) : GlDimIdx; break;
                            default: want = ((i * 37 + t * 97) % 5 < 3) ? ((i * 7 + t) % GlTilePalette.Length) : GlHotIdx; break;
                        }
                    // The cache holds want + 1, so a freshly allocated array of zeros matches no
                    // index of zero or more and every tile is painted on the first pass.
                    if (glTileCur[i] == want + 1) continue;
                    glTileCur[i] = want + 1;
                    var r2 = glTiles[i];
                    if (r2 != null) r2.sharedMaterial = GlMat(want);
                }
        }

        // LEDs das paredes: a parede "respira" o som (forma por ruído)
        void GlPaintLed(bool drop)
        {
            // The LED wall is a fixed 16-column by 6-row grid stored column by column, with index
            // x * 6 + l.
            if (glLed.Count != 16 * 6) return;
            if (glLedCur == null || glLedCur.Length != glLed.Count)
                glLedCur = new int[glLed.Count];
            for (int x = 0; x < 16; x++)
            {
                // Perlin noise sampled along the column and over the beat gives each column a
                // smoothly changing height. Rows below that height light, so the wall looks like a
                // level meter.
                float h = Mathf.PerlinNoise(x * NarrIn, glBeat * 0.35f) * RWallH;
                for (int l = 0; l < 6; l++)
                {
                    // During a drop the wall becomes a beat-flipping checkerboard of palette and
                    // hot colours. Otherwise lit rows step through the palette every 8 beats, and
                    // rows above the height use the dim colour.
                    int want = drop ? (((x + l + glBeat) & 1) == 0 ? ((x + glBeat) % GlTilePalette.Length) : GlHotIdx)
                        : (l < h ? ((l * 2 + glBeat / 8) % GlTilePalette.Length) : GlDimIdx);
                    // Same want + 1 cache as the floor, so unchanged LEDs cost no material
                    // assignment.
                    int ix = x * 6 + l;
                    if (glLedCur[ix] == want + 1) continue;
                    glLedCur[ix] = want + 1;
                    var r = glLed[ix];
                    if (r != null) r.sharedMaterial = GlMat(want);
                }
            }
        }

        void GlBeams(bool on)
        {
            // Toggling only on a state change avoids calling SetActive on every beam each frame.
            // Only child index 1 of each beam is switched, so beams with fewer than two children
            // are left alone.
            if (glBeamsOn == on) return;
            glBeamsOn = on;
            foreach (var w in glBeams)
                if (w != null && w.childCount > 1) w.GetChild(1).gameObject.SetActive(on);
        }

        void GlBeamsTick(bool close, bool drop)
        {
            float night = Background.I != null ? Background.I.Night : 0f;
            // Beams show only when close is true and either the Background night value exceeds
            // AltarStepRise or a drop is running. With no Background instance, night counts as 0.
            GlBeams(close && (night > AltarStepRise || drop));
            if (!glBeamsOn) return;
            float spd = drop ? 2.4f : 1f;
            for (int i = 0; i < glBeams.Count; i++)
            {
                var w = glBeams[i];
                if (w == null) continue;
                var f = Combat.Flat(glDanceC - w.position);
                // Yaw aims each beam at the dance centre in the horizontal plane, using Atan2 of x
                // over z to match Unity's yaw convention, then adds a sine sway. Each beam has its
                // own phase from i, so the beams do not move in unison. A drop speeds the sway 2.4
                // times.
                float yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg + Mathf.Sin(glLobbyT * 0.9f * spd + i * KPersp) * LairRSafe;
                float pitch = 42f + Mathf.Sin(glLobbyT * 1.3f * spd + i) * TunnelCeil;
                w.rotation = Quaternion.Euler(pitch, yaw, 0);
            }
        }

        // dança do DJ: quadril no beat, cabeça, braços para cima na queda
        void GlDjDance(Npc n, float t)
        {
            // The drop state is read from glDropUntil rather than passed in, so the DJ raises its
            // arms for the same 12 seconds that GlDrop sets.
            var m = n.model; if (m == null) return;
            bool drop = Time.time < glDropUntil;
            // Converts the position inside the current beat into radians, so one beat equals a
            // full 2 pi cycle.
            float beat = glBeatT / GlBeatLen * Mathf.PI * 2f;
            // |sin(beat / 2)| repeats every 2 pi, so the hips dip once per beat, by up to 0.06
            // below hipsY. The legs bend with the same bob.
            float bob = Mathf.Abs(Mathf.Sin(beat * 0.5f));
            m.hips.localPosition = new Vector3(0, m.hipsY - bob * 0.06f, 0);
            m.head.localRotation = Quaternion.Euler(Mathf.Sin(beat) * 12f, 0, 0);
            m.torso.localRotation = Quaternion.Euler(4f + bob * 4f, Mathf.Sin(t * 0.9f) * 10f, 0);
            if (drop)
            {
                m.armL.localRotation = Quaternion.Euler(-160f + Mathf.Sin(beat) * 15f, 0, -18f);
                m.armR.localRotation = Quaternion.Euler(-160f - Mathf.Sin(beat) * 15f, 0, AltarTopR);
            }
            else
            {
                m.armL.localRotation = Quaternion.Euler(-62f + Mathf.Sin(t * 5f) * 6f, 0, -14f);
                m.armR.localRotation = Quaternion.Euler(-55f + Mathf.Sin(beat) * 10f, 0, FarCell);
            }
            m.legL.localRotation = Quaternion.Euler(bob * 10f, 0, 0);
            m.legR.localRotation = Quaternion.Euler(bob * 10f, 0, 0);
        }

        // a queda: som e fogos sobre a pista
        void GlDrop()
        {
            // A drop lasts 12 seconds, but a new one may start once only 4 seconds remain. A drop
            // at time 100 sets glDropUntil to 112 and blocks repeats until 108.
            if (Time.time < glDropUntil - 4f) return; // cooldown
            glDropUntil = Time.time + 12f;
            Sfx.Play(Snd.Cheer, RollTime, 1.05f);
            Sfx.Play(Snd.UltCharge, 0.35f, 1.6f);
            float range = 6f;
            for (int i = 0; i < 6; i++)
                Fx.Burst(glDanceC + new Vector3(Random.Range(-range, range), 5.5f, Random.Range(-range, range)),
                    GlTilePalette[i % GlTilePalette.Length], FounderTitle, 6f, 0.10f, StageH, 4f, 0.4f);
            Fx.Ring(glDanceC + Vector3.up * AltarStepRise, range, new Color(1f, 0.5f, 0.9f), IceRaidLevel, 6f, 0.15f, AltarStepRise, 0.6f);
            AddChat("DJ Lumi", Loc.T("Solta o som! Todo mundo pra pista!"), new Color(1f, 0.55f, RiftClose));
        }

        // ------------------------------------------------------------: parkour

        bool GlCanLaunch => player != null && player.IsAlive && !player.sitting && !player.flying && !player.swimming && !player.diving
                            && !onBoat && !Riding && !wingsOn && mySword == null && emote < 0;

        /// <summary>
        /// Ticks every pad's cooldown and spring animation, then launches the local player from at
        /// most the pads whose cooldown has run out and whose area and height window contain pp.
        /// </summary>
        void GlPadsTick(float dt, Vector3 pp)
        {
            for (int i = 0; i < glPads.Count; i++)
            {
                var pd = glPads[i];
                pd.cd -= dt;
                // mola do tampo
                if (pd.top != null && pd.kind == 0)
                {
                    // The squash relaxes at 3.5 per second, so a full press of 1 settles in about
                    // 0.29 s. The top widens by up to 8% and sinks up to 0.22 while pressed.
                    pd.squash = Mathf.MoveTowards(pd.squash, 0f, dt * 3.5f);
                    float s = pd.squash;
                    pd.top.localScale = new Vector3(1f + 0.08f * s, 1f, 1f + 0.08f * s);
                    pd.top.position = new Vector3(pd.pos.x, pd.pos.y - 0.03f - 0.22f * s, pd.pos.z);
                    // outros jogadores afundam a mola
                    foreach (var f in fighters)
                    {
                        if (f == null || !f.remotePlayer || !f.IsAlive) continue;
                        var d = f.transform.position;
                        // A living remote player inside the pad radius and less than 0.5 above the
                        // pad top holds the squash at 0.8 or more, so others standing on it
                        // visibly compress it.
                        if (Combat.Flat(d - pd.pos).sqrMagnitude < pd.r * pd.r && d.y < pd.pos.y + 0.5f)
                            pd.squash = Mathf.Max(pd.squash, 0.8f);
                    }
                }
                // The cooldown is counted down before this check, so it keeps running even while
                // launching is blocked.
                if (pd.cd > 0f) continue;
                if (!GlCanLaunch) continue;
                var rel = Combat.Flat(pp - pd.pos);
                if (rel.sqrMagnitude > pd.r * pd.r) continue;
                if (pp.y < pd.pos.y - 0.4f || pp.y > pd.pos.y + RollTime) continue;
                // Skipping a player already rising faster than 1.5 stops the same pad from firing
                // again during the upward part of a jump.
                if (player.vy > 1.5f) continue; // só lança quem não está subindo
                GlLaunch(pd);
            }
        }

        void GlLaunch(GlPad pd)
        {
            // Spring pads (kind 0) recharge in 0.35 s so they can be bounced on repeatedly. Other
            // kinds use the longer RollTime.
            pd.cd = pd.kind == 0 ? 0.35f : RollTime;
            float vy = pd.vy;
            if (pd.kind == 0)
            {
                // combo: quicar sem parar aumenta o pulo (x1..x5)
                glBounceCombo = Time.time - glBounceAt < StageH ? Mathf.Min(glBounceCombo + 1, 4) : 0;
                // The combo goes up by one per bounce if the previous bounce was within StageH
                // seconds, caps at 4, and otherwise resets to 0. Each combo step adds NormDmg to
                // the launch speed and raises the pluck pitch by 0.12.
                glBounceAt = Time.time;
                vy += glBounceCombo * NormDmg;
                pd.squash = 1f;
                Sfx.Play(Snd.Pluck, 0.55f, 0.55f + glBounceCombo * 0.12f, 0.03f);
                // The floating multiplier appears only from combo 3, shown as "x4" and then "x5",
                // since the label is combo + 1.
                if (glBounceCombo >= 3)
                    Fx.Text("x" + (glBounceCombo + 1), player.transform.position + Vector3.up * 2.4f,
                        GlTilePalette[glBounceCombo % GlTilePalette.Length], 0.9f, RollTime);
                using (NetSync.Local()) Fx.Ring(pd.pos + Vector3.up * 0.05f, 0.9f, new Color(0.6f, 0.95f, 1f), PEmber, 5f, 0.10f, 0.18f, 0.35f);
            }
            else
            {
                Fx.Ring(pd.pos + Vector3.up * 0.06f, 0.6f, new Color(NarrIn, 0.95f, 1f), 24, 8f, 0.12f, 0.22f, 0.4f);
                Fx.Burst(pd.pos + Vector3.up * NarrOut, new Color(RollTime, 1f, 1f), 14, 6f, 0.10f, 0.5f, -4f, 0.6f);
                Sfx.Play(Snd.Dash, 0.6f, 1.25f, 0.04f);
                Sfx.Play(Snd.Wind, 0.4f, 1.3f, 0f);
                if (pd.kind == 2) GlStartParkour();
            }
            // Any open glider is closed before the new vertical speed and horizontal push are
            // written, so the launch replaces, rather than mixes with, gliding movement.
            if (player.gliding) CloseGlider(false);
            player.vy = vy;
            player.knockVel = new Vector3(pd.push.x, 0f, pd.push.z);
        }

        // --- parkour da torre (contra-relógio + recorde)

        void GlStartParkour()
        {
            // The run's start time is stored in glPkT0. GlParkourTick, GlRingBell and the HUD all
            // measure elapsed time from it.
            glPkOn = true;
            glPkT0 = Time.time;
            // A stored value of 0 means no record, so the banner then shows only the goal with its
            // direction.
            float rec = PlayerPrefs.GetFloat(GlPkKey, 0f);
            Fx.Banner("PARKOUR!", rec > 0f ? Loc.T("Chegue ao sino da torre") + "  •  " + Loc.T("recorde") + " " + GlTime(rec) : Loc.T("Chegue ao sino da torre (nordeste)"),
                new Color(NarrIn, 0.95f, 1f), RuneTrigger);
            Sfx.Play(Snd.Beep, 0.6f, 1.4f);
        }

        void GlStopParkour(bool fell)
        {
            // Returns early when no run is active, so repeated calls are harmless and the fall
            // message appears once.
            if (!glPkOn) return;
            glPkOn = false;
            if (fell)
            {
                Fx.Text(Loc.T("Caiu! Volte à largada"), player != null ? player.transform.position + Vector3.up * 2.4f : glPkStart,
                    new Color(1f, 0.6f, 0.5f), 1.0f, 1.4f);
                Sfx.Play(Snd.Beep, NarrIn, RollTime);
            }
        }

        // parkour cronometrado: voar anula, cair encerra
        void GlParkourTick(Vector3 pp)
        {
            if (!glPkOn) return;
            // Flying, wings or a mounted sword cancel the run without counting it as a fall, and a
            // toast explains why the time is void.
            if (player.flying || wingsOn || mySword != null)
            {
                GlStopParkour(false);
                Toast("Parkour", "sem voar: o tempo não vale", new Color(1f, 0.6f, 0.5f));
                return;
            }
            // A grounded player below height 171.2 counts as a fall. The 1.2 s grace avoids ending
            // the run at once while the player is still grounded at the start.
            if (Time.time - glPkT0 > 1.2f && player.Grounded && pp.y < 171.2f)
            {
                GlStopParkour(true);
                return;
            }
            // A run longer than ReviveWait seconds ends quietly, as if given up.
            if (Time.time - glPkT0 > ReviveWait) GlStopParkour(false); // desiste
        }

        /// <summary>
        /// Two decimals and a unit, so 7.5 becomes "7.50 s".
        /// </summary>
        static string GlTime(float s) { return s.ToString("0.00") + " s"; }

        // --- o sino da torre: o parkour termina aqui

        void GlRingBell()
        {
            // The swing value, the gong and the bursts play on every ring, even when no timed run
            // is active.
            glBellSwing = 1f;
            Sfx.Play(Snd.Gong, 0.8f, 1.25f);
            var hit = glPkBell + Vector3.up * 3f;
            for (int i = 0; i < 4; i++)
                Fx.Burst(hit + new Vector3(Random.Range(-2f, 2f), Random.Range(1f, 3f), Random.Range(-2f, 2f)),
                    GlTilePalette[(i * 2) % GlTilePalette.Length], AscMax, 8f, 0.12f, 1.2f, 5f, NarrOut);

            // Without an active run the bell only explains how to start one. No time is recorded.
            if (!glPkOn)
            {
                Toast("Sino da torre", "comece na largada (canto sudoeste) para valer o tempo", new Color(NarrIn, 0.95f, 1f));
                return;
            }
            float t = Time.time - glPkT0;
            glPkOn = false;
            float rec = PlayerPrefs.GetFloat(GlPkKey, 0f);
            // Any time counts as a record when none is stored (0 or less); otherwise only a
            // strictly faster time does. Records go to PlayerPrefs and are saved at once.
            bool isRec = rec <= 0f || t < rec;
            if (isRec)
            {
                PlayerPrefs.SetFloat(GlPkKey, t);
                PlayerPrefs.Save();
            }
            glPkShowTime = t;
            glPkShowRecord = isRec;
            // Unscaled time keeps the HUD result visible for 6 real seconds even if the time scale
            // changes.
            glPkShowUntil = Time.unscaledTime + 6f;
            // The previous record is added to the subtitle only when this run did not beat it and
            // a record existed.
            Fx.Banner(isRec ? "NOVO RECORDE!" : "PARKOUR COMPLETO!", GlTime(t) + (isRec || rec <= 0f ? "" : "  •  " + Loc.T("recorde") + " " + GlTime(rec)),
                new Color(1f, 0.82f, 0.35f), 3f);
            Sfx.Play(isRec ? Snd.Ovation : Snd.Cheer, 0.6f, NormDmg);
            AddChat("Parkour", Loc.T("Você tocou o sino em") + " " + GlTime(t) + (isRec ? "  (" + Loc.T("novo recorde!") + ")" : ""),
                new Color(NarrIn, 0.95f, 1f));
        }

        // ------------------------------------------------------------ : anfiteatro

        // bola do anfiteatro: física simples, chute por proximidade
        void GlBallTick(float dt, Vector3 pp)
        {
            // Handles in order: a pending post-goal reset, a skip when the ball is far and still,
            // kicks, gravity and ground contact, goals, wall bounces, and spin. The result is
            // written to the ball transform only at the end.
            if (glBall == null) return;

            // gol marcado: a bola volta ao meio após a festinha
            if (glGoalReset > 0f && Time.time > glGoalReset)
            {
                // Setting glGoalReset to -1 both ends the reset and re-enables goal detection
                // below. The ball drops back in 2.5 above its home spot.
                glGoalReset = -1f;
                glBallP = glBallHome + Vector3.up * 2.5f;
                glBallV = Vector3.zero;
                using (NetSync.Local()) Fx.Burst(glBallP, Color.white, 12, 3f, 0.08f, 0.5f, 0.3f, 0.6f);
            }

            // longe e parada = congela
            if (Combat.Flat(pp - glBallP).sqrMagnitude > 70f * 70f && glBallV.sqrMagnitude < 0.01f) return;

            // chutes
            var pv = dt > 0f ? (pp - glLastPP) / dt : Vector3.zero;
            // The player's velocity comes from the position change since glLastPP. Anything above
            // 20 m/s is treated as a teleport or respawn and zeroed, so it cannot launch the ball.
            if (pv.sqrMagnitude > 20f * 20f) pv = Vector3.zero; // teleporte/respawn
            // Remote players' velocity is not measured here. Those within 2 m of the ball kick
            // toward where they face, at a nominal speed of 6.
            GlTryKick(player, pv);
            foreach (var f in fighters)
                if (f != null && f.remotePlayer && f.IsAlive
                    && (f.transform.position - glBallP).sqrMagnitude < 4f)
                    GlTryKick(f, f.facing * 6f); // outros jogadores: chute na direção em que olham

            // física
            glBallV.y -= 26f * dt;
            // Gravity is 26 per second squared, applied to velocity before position each tick.
            glBallP += glBallV * dt;
            const float g = 170.36f; // altura do gramado
            if (glBallP.y < g)
            {
                glBallP.y = g;
                // Landing faster than 0.5 downward bounces back at half speed with a sound. Slower
                // contact just stops vertical motion, so the ball does not jitter on the grass.
                if (glBallV.y < -0.5f) { glBallV.y = -glBallV.y * 0.5f; using (NetSync.Local()) Sfx.Play(Snd.Land, 0.15f, 1.6f, 0.05f); }
                else glBallV.y = 0f;
                // Ground friction scales horizontal speed by 1 - 1.5 * dt each tick (0.97 at dt =
                // 0.02), clamped so a long frame cannot reverse the motion. Speeds below about
                // 0.14 snap to zero.
                float fr = Mathf.Clamp01(1f - 1.5f * dt); // grama freia
                glBallV.x *= fr; glBallV.z *= fr;
                if (new Vector2(glBallV.x, glBallV.z).sqrMagnitude < 0.02f) { glBallV.x = 0; glBallV.z = 0; }
            }

            // gol (só depois que a bola voltou ao meio)
            if (glGoalReset < 0f)
            {
                // A goal needs the ball within 1.5 of the goal line's z and below 1.6 above the
                // grass, past the x of either goal. Scoring only while no reset is pending stops
                // one shot from counting every frame.
                bool ing = Mathf.Abs(glBallP.z - glGoalL.z) < 1.5f && glBallP.y < g + 1.6f;
                // A ball past the left goal scores for the right side, and the reverse for the
                // right goal. This runs before the wall clamp, so a ball beyond the goal line is
                // counted before being pushed back.
                if (ing && glBallP.x < glGoalL.x) { glScoreR++; GlGoal(glGoalL, new Color(0.35f, 0.95f, 1f)); }
                else if (ing && glBallP.x > glGoalR.x) { glScoreL++; GlGoal(glGoalR, new Color(1f, 0.35f, 0.82f)); }
            }

            // paredes do campo
            var pit = glPitch;
            // Each wall clamps the position and sends the velocity back inward at 85% speed. The
            // Rect's y range holds the field's z limits.
            if (glBallP.x < pit.xMin) { glBallP.x = pit.xMin; glBallV.x = Mathf.Abs(glBallV.x) * 0.85f; }
            if (glBallP.x > pit.xMax) { glBallP.x = pit.xMax; glBallV.x = -Mathf.Abs(glBallV.x) * 0.85f; }
            if (glBallP.z < pit.yMin) { glBallP.z = pit.yMin; glBallV.z = Mathf.Abs(glBallV.z) * 0.85f; }
            if (glBallP.z > pit.yMax) { glBallP.z = pit.yMax; glBallV.z = -Mathf.Abs(glBallV.z) * 0.85f; }

            // gira a olho (eixo perpendicular ao movimento)
            var mv = new Vector3(glBallV.x, 0, glBallV.z);
            if (mv.sqrMagnitude > 0.0004f)
            {
                var axis = Vector3.Cross(Vector3.up, mv.normalized);
                // The spin angle is the distance moved divided by 0.75, taken as the rolling
                // radius, converted to degrees, around the axis perpendicular to motion. It is
                // applied on top of the current rotation so spin builds up.
                glBall.rotation = Quaternion.AngleAxis(mv.magnitude * dt / 0.75f * Mathf.Rad2Deg, axis) * glBall.rotation;
            }
            glBall.position = glBallP;
        }

        /// <summary>
        /// Kicks only when the fighter's flat distance to the ball is within 0.91 and the ball is
        /// between 0.6 below and 1.6 above the fighter's feet.
        /// </summary>
        void GlTryKick(Fighter f, Vector3 vel)
        {
            if (f == null) return;
            var fp = f.transform.position;
            var d = new Vector3(glBallP.x - fp.x, 0f, glBallP.z - fp.z);
            const float hr = 0.91f;
            if (d.sqrMagnitude > hr * hr || glBallP.y > fp.y + 1.6f || glBallP.y < fp.y - 0.6f) return;
            int key = f.GetHashCode();
            // Each fighter has its own kick cooldown, keyed by GetHashCode and lasting NarrOut
            // seconds, so a ball resting against a player is not kicked every frame.
            if (glKickAt.TryGetValue(key, out float self) && Time.time - self < NarrOut) return;
            glKickAt[key] = Time.time;
            // The ball goes straight away from the fighter. When it sits exactly at the fighter's
            // position, the facing direction is used.
            var dir = d.sqrMagnitude > 0.0001f ? d.normalized : Combat.Flat(f.facing).normalized;
            // Speed is 5.5 plus 0.9 times the fighter's flat speed, capped at 9, giving at most
            // 13.6. Running at 5 m/s gives 5.5 + 4.5 = 10. Airborne kickers give a fixed 4.5 lift,
            // grounded ones RuneTrigger.
            float sp = 5.5f + Mathf.Min(new Vector2(vel.x, vel.z).magnitude, 9f) * 0.9f;
            glBallV = dir * sp + Vector3.up * (f.Grounded ? RuneTrigger : 4.5f);
            // A small push outward moves the ball slightly away from the kicker before the physics
            // step.
            glBallP += dir * 0.05f;
            using (NetSync.Local()) Sfx.Play(Snd.Hit, AltarStepRise, 1.5f, 0.08f);
        }

        void GlGoal(Vector3 at, Color c)
        {
            // The ball returns to the middle 1.6 s later, and GlBallTick blocks scoring until
            // then.
            glGoalReset = Time.time + 1.6f;
            var p = new Vector3(at.x, 171.2f, at.z);
            using (NetSync.Local())
            {
                Fx.Burst(p, c, IceRaidLevel, 8f, 0.12f, 1.2f, 6f, 0.4f);
                Fx.Burst(p, new Color(1f, 0.83f, NarrOut), 24, 6f, 0.10f, 1f, 6f, 0.4f);
                Fx.Text("GOL!", p + Vector3.up * 1.2f, c, 1.6f, 1.4f);
            }
            // The cheer plays only for a local player within 40 m of the goal.
            if (player != null && (player.transform.position - p).sqrMagnitude < 40f * 40f)
                Sfx.Play(Snd.Cheer, 0.5f, 1.15f);
        }

        // ------------------------------------------------------------ : canhão

        void GlFireCannon(GlCannonInfo c, bool mine)
        {
            // Each cannon fires at most once per 1.2 s, tracked in its own lastT. A null cannon
            // does nothing.
            if (c == null || Time.time - c.lastT < 1.2f) return;
            c.lastT = Time.time;
            var at = c.mouth + c.dir * NarrOut;
            // rajada de fogos
            for (int i = 0; i < 4; i++)
                Fx.Burst(at + c.dir * (i * 0.8f), i == 0 ? c.col : GlTilePalette[(i * 2 + 1) % GlTilePalette.Length],
                    FounderTitle, 9f + i * 2f, 0.11f, StageH, 4f, 0.6f);
            Fx.Burst(at, new Color(1f, 0.95f, 0.75f), 16, 4f, 0.2f, AltarStepRise, 0f, 0.6f); // faúlha + poeira
            Sfx.Play(Snd.Explosion, 0.35f, StageH, 0.05f);
            // Only the shooter's own shot shakes the camera.
            if (mine) Fx.Shake(0.08f, 0.15f);
            if (c.barrel != null) StartCoroutine(GlRecoil(c.barrel));
        }

        IEnumerator GlRecoil(Transform t)
        {
            var basePos = t.localPosition;
            float k = 0f;
            while (k < 1f && t != null)
            {
                // k goes from 0 to 1 in 0.25 s. sin(k * pi) rises from 0 to 1 and back to 0, so
                // the barrel slides back by AltarStepRise and returns.
                k += Time.deltaTime * 4f;
                t.localPosition = basePos - t.forward * (Mathf.Sin(Mathf.Clamp01(k) * Mathf.PI) * AltarStepRise);
                yield return null;
            }
            // Restores the exact starting position, since the last frame's k can overshoot 1. The
            // loop and this line both stop if the transform is destroyed.
            if (t != null) t.localPosition = basePos;
        }

        // ------------------------------------------------------------ : hall UI

        void GlShowRanking()
        {
            // The dialog opens right away with a loading text. The fetch callback later fills in
            // the real text.
            glRankDlg = new Dialog { title = "Ranking do Salão de Jogos", color = new Color(1f, 0.82f, 0.4f),
                text = Loc.T("Carregando...") };
            glRankDlg.Add("Abrir o Salão de Jogos", () => { dialog = null; EnterGameHall(); });
            glRankDlg.Add("Fechar", () => { dialog = null; });
            dialog = glRankDlg;
            var dlg = glRankDlg;
            GameRanking.Fetch(GameRanking.Arena, (rows, mine) =>
            {
                // The callback may arrive after the player closed or replaced the dialog. The
                // reference check keeps it from writing into a dialog that is no longer shown.
                if (dialog != dlg) return; // fechou/trocou no meio do fetch
                var sb = new System.Text.StringBuilder();
                sb.Append(Loc.T("Arena (pontos)")).Append(":\n");
                int i = 0;
                if (rows != null)
                    foreach (var r in rows)
                    {
                        // Lists at most 8 rows. A row with no positive rank uses its position in
                        // the list.
                        if (i >= 8) break;
                        i++;
                        sb.Append(r.rank > 0 ? r.rank : i).Append(". ").Append(r.name)
                            .Append("  —  ").Append(((long)r.score).ToString()).Append(r.me ? "  ★" : "").Append('\n');
                    }
                if (i == 0) sb.Append(Loc.T("Ninguém no ranking ainda: jogue a Arena no Salão!")).Append('\n');
                // The player's own line is added after an ellipsis only when their rank is below
                // the top 8 shown.
                if (mine != null && mine.rank > 8)
                    sb.Append("…  ").Append(mine.rank).Append(". ").Append(mine.name)
                        .Append("  —  ").Append(((long)mine.score).ToString()).Append('\n');
                // The local parkour best comes from PlayerPrefs, not the fetched ranking. It shows
                // a dash when no record exists.
                float rec = PlayerPrefs.GetFloat(GlPkKey, 0f);
                sb.Append('\n').Append(Loc.T("Seu recorde no parkour da praça")).Append(": ")
                    .Append(rec > 0f ? GlTime(rec) : "—");
                dlg.text = sb.ToString();
            });
        }

        // HUD: placar do gol, recorde de parkour cronometrado
        void DrawGameHallHud()
        {
            // The fade and invite card draw outside the hall too. Everything after the next check
            // needs the hall to be active, with no big panel or map open.
            if (player == null || loading) return;
            DrawParkFade();
            DrawWorldInviteCard();
            if (!inSky || glRoot == null || BigPanel || showMap) return;
            // The current Loc.Suspend value is saved, set true around numeric text, and restored
            // afterwards so other UI keeps its setting.
            bool keep = Loc.Suspend;
            if (glPkOn || Time.unscaledTime < glPkShowUntil)
            {
                // While running, the timer shows live elapsed time. After the bell it shows the
                // frozen result until glPkShowUntil.
                float t = glPkOn ? Time.time - glPkT0 : glPkShowTime;
                float rec = PlayerPrefs.GetFloat(GlPkKey, 0f);
                var box = new Rect(Gui.W / 2f - EgShowR, 92f, 300f, 54f);
                Gui.RoundRect(box, new Color(0.05f, 0.04f, 0.1f, RiftClose), 12f);
                Gui.Rect(new Rect(box.x + 12f, box.y, box.width - SvmFogCell, 2f), new Color(NarrIn, 0.95f, 1f, 0.9f));
                Gui.Text(new Rect(box.x, box.y + 4, box.width, AltarTopR), glPkOn ? "PARKOUR" : (glPkShowRecord ? "NOVO RECORDE!" : "PARKOUR COMPLETO!"),
                    12, new Color(0.6f, 0.95f, 1f), TextAnchor.MiddleCenter, FontStyle.Bold);
                Loc.Suspend = true;
                Gui.Text(new Rect(box.x, box.y + GalHoldZ1, box.width, 30), GlTime(t) + (rec > 0f ? "   •   " + Loc.T("recorde") + " " + GlTime(rec) : ""),
                    20, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
                Loc.Suspend = keep;
            }
            // placar do gol (só por perto)
            var pp2 = player.transform.position;
            var pit2 = glPitch;
            // The scoreboard appears only within 3 m of the pitch bounds and only once at least
            // one goal has been scored.
            if (pp2.x > pit2.xMin - 3f && pp2.x < pit2.xMax + 3f && pp2.z > pit2.yMin - 3f && pp2.z < pit2.yMax + 3f
                && glScoreL + glScoreR > 0)
            {
                // The scoreboard moves down to 152 while a parkour run is active, so it does not
                // overlap the timer box drawn at 92.
                var sb = new Rect(Gui.W / 2f - 90f, glPkOn ? 152 : 92, TreeGuideArtS, CorruptDonutOuter);
                Gui.RoundRect(sb, new Color(0.05f, 0.04f, 0.1f, 0.8f), 10f);
                Loc.Suspend = true;
                Gui.Text(new Rect(sb.x, sb.y, sb.width / 2f - TunnelCeil, sb.height), glScoreL.ToString(), 24, new Color(1f, NarrIn, RiftClose), TextAnchor.MiddleRight, FontStyle.Bold);
                Gui.Text(new Rect(sb.x, sb.y, sb.width, sb.height), "x", 16, Gui.GlassHint, TextAnchor.MiddleCenter, FontStyle.Bold);
                Gui.Text(new Rect(sb.center.x + TunnelCeil, sb.y, sb.width / 2f - TunnelCeil, sb.height), glScoreR.ToString(), 24, new Color(NarrIn, 0.92f, 1f), TextAnchor.MiddleLeft, FontStyle.Bold);
                Loc.Suspend = keep;
            }
        }

        // planador: bloqueado nestes estados
        bool GliderBlocked => player == null || dead || !player.IsAlive || onBoat || player.swimming || player.diving
                              || player.sitting || player.mounted || Riding || wingsOn || wingsReady || mySword != null
                              || player.flying || inDungeon || curTavern != null;

    }
}
