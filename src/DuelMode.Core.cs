/*
 * Runs the core of the Arcane Duel mode as one component that Ensure creates on demand and Awake
 * registers in the static I. Enter records whether the arena and storm were active, hides them and
 * makes a scene root. Exit routes to the minigame, hall or core exit path. Sim advances a
 * simulated duelist and drops its input whenever CanPlay, built from the match state fields, is
 * false. UpdatePuppet rebuilds remote duelists from the timed snapshots that PushSnap stores.
 * RebuildArms attaches weapon meshes to the body, ShowArms switches them by slot, and the Build
 * methods place map geometry, lights and spawn points.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    // Duelo Arcano: estado do modo, entrada/saída, preferências, movimento do duelista (corrida,
    // pulo duplo, investida, corrida na parede e escalada), réplicas de rede, armas no corpo e os
    // mapas que faltavam (Salão dos Espelhos; pátio e jardins da Mansão).
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        /// <summary>Duelo 1x1 em rodadas (melhor de N).</summary>
        const int G_FINAL = GDuel;
        /// <summary>Todos contra todos: vence quem faz mais abates.</summary>
        const int G_FRAGS = GFfa;
        /// <summary>Fase da rodada em que se luta (0 contagem, 1 luta, 2 resultado).</summary>
        const int RPlay = 1;

        /// <summary>
        /// Enabled in the Unity editor even when Released is false.
        /// </summary>
        public static bool Available => Released || Application.isEditor;

        /// <summary>
        /// True only while a registered instance has its running flag set, which Enter turns on.
        /// </summary>
        public static bool Active => I != null && I.running;

        public static DuelMode Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("DueloArcano");
            return go.AddComponent<DuelMode>();
        }

        /// <summary>
        /// Offline play or the network host decides outcomes. Sim uses this so only the authority
        /// applies fall damage, while a client reports its own fall.
        /// </summary>
        bool Authority => !NetOn || NetHost;

        /// <summary>
        /// Team play, and the 40-kill limit instead of 20, apply only to the team deathmatch game.
        /// </summary>
        bool Teams => game == GTdm;

        int ScoreLimit => game == GTdm ? 40 : 20;

        /// <summary>
        /// A negative match timer during play marks the countdown before the match.
        /// </summary>
        bool Counting => st == St.Play && matchT < 0f;

        /// <summary>
        /// Input is accepted only during play, before the match ends and after the countdown. In
        /// the round duel it is also limited to the fighting phase.
        /// </summary>
        bool CanPlay => st == St.Play && !matchOver && matchT >= 0f && (game != G_FINAL || roundPhase == RPlay);

        void Awake()
        {
            // Registering here lets Ensure return the new component. Turning useGUILayout off
            // skips Unity's OnGUI layout pass.
            I = this;
            useGUILayout = false;
        }

        void OnDestroy()
        {
            if (running) ExitCore();
            if (I == this) I = null;
        }

        // ---------------- preferências ----------------

        void LoadPrefs()
        {
            // Stored values are clamped on load: sensitivity to 0.2..3 with default 1, field of
            // view to 60..95 with default 74, and the melee choice to 0 or 1, so a stored 5 loads
            // as 1.
            sens = Mathf.Clamp(PlayerPrefs.GetFloat(PrefSens, 1f), 0.2f, 3f);
            fovPref = Mathf.Clamp(PlayerPrefs.GetFloat(PrefFov, 74f), 60f, 95f);
            // Inverted look is stored as an int, and only 1 means on.
            invertY = PlayerPrefs.GetInt(PrefInv, 0) == 1;
            prefMelee = Mathf.Clamp(PlayerPrefs.GetInt(PrefMelee, 0), 0, 1);
        }

        void SavePrefs()
        {
            // Writes the same keys LoadPrefs reads, and PlayerPrefs.Save flushes them without
            // waiting for the application to quit.
            PlayerPrefs.SetFloat(PrefSens, sens);
            PlayerPrefs.SetFloat(PrefFov, fovPref);
            PlayerPrefs.SetInt(PrefInv, invertY ? 1 : 0);
            PlayerPrefs.SetInt(PrefMelee, Mathf.Clamp(prefMelee, 0, 1));
            PlayerPrefs.Save();
        }

        // ---------------- entrada / saída ----------------

        public void Enter(Camera c)
        {
            // A second Enter while running is ignored, so the saved scene flags are not
            // overwritten.
            if (running) return;
            cam = c != null ? c : Camera.main;
            running = true;
            paused = false;
            st = St.Idle;
            LoadPrefs();
            // Outside a minigame, MatchManager's current match is aborted first; the ?. skips this
            // when no manager exists.
            if (!minigame) MatchManager.I?.Abort();
            // Active states are captured before the objects are hidden below; read after the
            // SetActive(false) calls, they would always be false.
            prevArena = ArenaBuilder.I != null && ArenaBuilder.I.gameObject.activeSelf;
            prevStorm = Storm.I != null && Storm.I.gameObject.activeSelf;
            // como minijogo o cenário de quem chamou fica como estava
            restoreWorld = !minigame;
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            // A fresh root for the duel's scene objects, created on each Enter.
            root = new GameObject("DueloArcano_Cena").transform;
            BeginDuelCamera();
        }

        public void Exit()
        {
            // Does nothing unless running. The minigame and hall paths return early, so onExit
            // fires only after the plain core exit.
            if (!running) return;
            if (minigame) { MinigameFinish(false); return; }
            if (hallMode) { LeaveMatch(); return; }
            ExitCore();
            onExit?.Invoke();
        }

        void NearSound(Duelist s, Snd snd, float vol, float pitch, float range)
        {
            // Volume falls linearly with distance and is silent at or beyond range. At 12 m within
            // a 24 m range, a volume of 0.3 plays at 0.15.
            if (me == null || s == null) return;
            float d = Vector3.Distance(me.pos, s.pos);
            if (d < range) Sfx.Play(snd, vol * (1f - d / range), pitch, 0.06f);
        }

        /// <summary>Sai da parede; cd segura uma nova corrida na parede por um instante.</summary>
        void EndWall(Duelist s, float cd)
        {
            // Acts only while on a wall. The cooldown keeps the larger of the current and
            // requested values, so a short cd never cuts a longer one.
            if (s.wallT < 0f) return;
            s.wallT = -1f;
            s.wallClimb = false;
            s.wallCd = Mathf.Max(s.wallCd, cd);
        }

        void PlaceAt(Duelist s, Vector3 p, float yaw)
        {
            // Teleports the duelist and clears motion, timers and air resources, so a respawn
            // carries over no dash, wall run, flip or spent air jump.
            s.pos = p; s.yaw = yaw; s.pitch = 0f; s.bodyYaw = yaw;
            s.vel = Vector3.zero; s.push = Vector3.zero;
            // Dropping buffered snapshots keeps UpdatePuppet from interpolating out of the
            // previous positions.
            s.snapN = 0;
            s.dashT = -1f; s.wallT = -1f; s.wallClimb = false; s.flipT = -1f;
            s.airJumps = 0; s.airDashUsed = false; s.climbUsed = false;
            // Re-arms the single fall report that Sim sends when a non-authority player drops
            // below killY.
            s.fellSent = false;
            // The local player's look angles follow the new facing.
            if (s.isMe) { lookYaw = yaw; lookPitch = 0f; }
            if (s.go == null) return;
            // The CharacterController is switched off around the transform write, the usual way to
            // teleport it without the controller keeping its old position.
            if (s.cc != null) s.cc.enabled = false;
            s.go.transform.position = p;
            if (s.cc != null) s.cc.enabled = true;
            if (s.vis != null) s.vis.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        // ---------------- armas no corpo ----------------

        void RebuildArms(Duelist s)
        {
            // Old weapon objects are destroyed and the fields nulled before building, so repeated
            // calls do not stack copies.
            if (s == null || s.m == null) return;
            foreach (var t in new[] { s.bladeR, s.bladeL, s.gunHand, s.gunBack, s.bladeBack })
                if (t != null) Destroy(t.gameObject);
            s.bladeR = s.bladeL = s.gunHand = s.gunBack = s.bladeBack = null;
            // Falls back to the arm when a hand bone is missing, and to the visual root when there
            // is no torso.
            Transform handR = s.m.handR != null ? s.m.handR : s.m.armR;
            Transform handL = s.m.handL != null ? s.m.handL : s.m.armL;
            Transform back = s.m.torso != null ? s.m.torso : s.vis;
            Color tint = s.color;
            // Makes a pivot slightly below and ahead of the hand, tilted 90 degrees on x, with the
            // mesh as its child. Returns null when there is no hand.
            Transform Held(Transform hand, string name, WorldGen.MB mb)
            {
                if (hand == null) return null;
                var piv = VoxelFactory.Pivot(hand, new Vector3(0f, -0.02f, 0.04f), name);
                piv.localRotation = Quaternion.Euler(90f, 0f, 0f);
                MakePart(piv, name + "_v", Vector3.zero, mb, true);
                return piv;
            }
            var blade = new WorldGen.MB();
            // Melee 0 builds a katana in the right hand. Any other value builds a dagger there,
            // and melee 1 adds a second dagger in the left hand.
            if (s.melee == 0) BuildKatana(blade, tint); else BuildDagger(blade, tint);
            s.bladeR = Held(handR, "Lamina", blade);
            if (s.melee == 1)
            {
                var d2 = new WorldGen.MB();
                BuildDagger(d2, tint);
                s.bladeL = Held(handL, "LaminaEsq", d2);
            }
            var gun = new WorldGen.MB();
            BuildShotgun(gun, tint);
            // The shotgun hangs on the same right hand as the blade; ShowArms keeps only one of
            // them visible.
            s.gunHand = Held(handR, "Espingarda", gun);
            if (back != null)
            {
                // nas costas: a espingarda na diagonal; a katana embainhada ou as adagas na cintura
                var gb = new WorldGen.MB();
                BuildShotgun(gb, tint);
                s.gunBack = VoxelFactory.Pivot(back, new Vector3(0f, 0.35f, -0.27f), "EspingardaCostas");
                // Tilted and scaled to 85 percent so it lies diagonally across the back.
                s.gunBack.localRotation = Quaternion.Euler(-70f, 0f, 35f);
                s.gunBack.localScale = Vector3.one * 0.85f;
                MakePart(s.gunBack, "v", Vector3.zero, gb, true);
                var sb = new WorldGen.MB();
                if (s.melee == 0) BuildKatana(sb, tint, true);
                else
                {
                    BuildDagger(sb, tint);
                    var other = new WorldGen.MB();
                    BuildDagger(other, tint);
                    // The second dagger is merged into the same builder, shifted 0.22 on x, with
                    // its vertex, normal and color lists copied in step.
                    for (int i = 0; i < other.v.Count; i++) { sb.v.Add(other.v[i] + new Vector3(0.22f, 0f, 0f)); sb.n.Add(other.n[i]); sb.c.Add(other.c[i]); }
                    // lit and glow hold vertex indices, so the copied ones are shifted by the
                    // first dagger's vertex count. With a 100-vertex first dagger, index 5 of the
                    // second becomes 105.
                    int off = sb.v.Count - other.v.Count;
                    foreach (int k in other.lit) sb.lit.Add(k + off);
                    foreach (int k in other.glow) sb.glow.Add(k + off);
                }
                // The katana sits high on the back with a diagonal tilt; the dagger pair sits
                // lower, turned 100 degrees on x.
                s.bladeBack = VoxelFactory.Pivot(back, s.melee == 0 ? new Vector3(0f, 0.3f, -0.3f) : new Vector3(-0.11f, -0.02f, -0.22f), "LaminaCostas");
                s.bladeBack.localRotation = s.melee == 0 ? Quaternion.Euler(-60f, 0f, -35f) : Quaternion.Euler(100f, 0f, 0f);
                MakePart(s.bladeBack, "v", Vector3.zero, sb, true);
            }
            // Records which melee style these meshes were built for.
            s.armsBuilt = s.melee;
            ShowArms(s);
        }

        /// <summary>Lâmina nas mãos no corpo a corpo, espingarda na mão no tiro; a outra arma vai às costas.</summary>
        void ShowArms(Duelist s)
        {
            if (s == null) return;
            // Slot 1 shows the shotgun; any other slot shows the blades.
            bool gun = s.slot == 1;
            // SetActive is called only when the state actually changes.
            void Set(Transform t, bool on) { if (t != null && t.gameObject.activeSelf != on) t.gameObject.SetActive(on); }
            Set(s.bladeR, !gun);
            Set(s.bladeL, !gun);
            Set(s.gunHand, gun);
            Set(s.gunBack, !gun);
            Set(s.bladeBack, gun);
        }

        // ---------------- réplicas de rede ----------------

        void PushSnap(Duelist s, Vector3 p, float yaw, float pitch, ushort fl, byte act)
        {
            // Snapshots are stamped with unscaled time, the same clock UpdatePuppet reads, so time
            // scale does not affect them.
            float now = Time.unscaledTime;
            Snap sn = new Snap { t = now, p = p, yaw = yaw, pitch = pitch, fl = fl, act = act };
            // enche o anel e depois desliza: o mais velho sai, a ordem no tempo fica
            if (s.snapN < s.snaps.Length) s.snaps[s.snapN++] = sn;
            else
            {
                // When the buffer is full, every entry shifts one place toward index 0 and the new
                // snap goes last. With four slots at times 1,2,3,4, pushing 5 leaves 2,3,4,5.
                for (int q = 1; q < s.snaps.Length; q++) s.snaps[q - 1] = s.snaps[q];
                s.snaps[s.snaps.Length - 1] = sn;
            }
            s.lastNetT = now;
        }

        void UpdatePuppet(Duelist s, float dt)
        {
            // Stun and attack timers advance every frame, even before any snapshot exists.
            if (s.stunT > 0f) s.stunT = Mathf.Max(0f, s.stunT - dt);
            if (s.atkT >= 0f) s.atkT += dt;
            if (s.snapN == 0 || s.go == null) return;
            // Remote duelists are drawn InterpDelay seconds in the past, so there is normally a
            // later snapshot to blend toward.
            float rt = Time.unscaledTime - InterpDelay;
            // The loop leaves a as the newest snapshot at or before rt and b as the first at or
            // after it. If rt is past every snapshot, both end as the newest; if it comes before
            // all of them, both stay the oldest. Times 1.0, 1.1, 1.2 with rt 1.15 give a at 1.1
            // and b at 1.2.
            Snap a = s.snaps[0], b = s.snaps[0];
            for (int q = 0; q < s.snapN; q++)
            {
                if (s.snaps[q].t <= rt) a = s.snaps[q];
                if (s.snaps[q].t >= rt) { b = s.snaps[q]; break; }
                b = s.snaps[q];
            }
            // The blend factor is clamped to 0..1, and equal times give 1. In the example above it
            // is 0.5.
            float span = b.t > a.t ? Mathf.Clamp01((rt - a.t) / (b.t - a.t)) : 1f;
            Vector3 p = Vector3.Lerp(a.p, b.p, span);
            Vector3 pos0 = s.pos;
            s.pos = p; s.go.transform.position = p;
            s.yaw = Mathf.LerpAngle(a.yaw, b.yaw, span);
            s.pitch = Mathf.Lerp(a.pitch, b.pitch, span);
            // Velocity is derived from this frame's displacement and feeds the dash direction,
            // wall direction and animation speed below.
            if (dt > 0f) s.vel = (p - pos0) / dt;
            // bandeiras não se misturam: vale a amostra mais próxima
            ushort fl = span < 0.5f ? a.fl : b.fl;
            byte act = span < 0.5f ? a.act : b.act;
            bool wasGround = s.grounded;
            s.grounded = (fl & FGround) != 0;
            s.guard = (fl & FGuard) != 0;
            // A dash starts the frame its flag appears. Its direction comes from the replicated
            // velocity in the yaw frame, or straight ahead when nearly still.
            if ((fl & FDash) != 0)
            {
                if (s.dashT < 0f)
                {
                    s.dashT = 0f;
                    s.dashKind = (fl & FDashAir) != 0 ? 1 : 0;
                    s.dashLen = s.dashKind == 1 ? AirDashLen : DashLen;
                    Vector3 lv = Quaternion.Euler(0f, -s.yaw, 0f) * Combat.Flat(s.vel);
                    s.dashLocal = lv.sqrMagnitude > 0.01f ? new Vector2(lv.x, lv.z).normalized : Vector2.up;
                }
                else s.dashT += dt;
            }
            else s.dashT = -1f;
            if ((fl & FWall) != 0)
            {
                // Wall state is rebuilt from the flags. A climbing normal points back against the
                // facing, and a running normal points away from the wall side. The along direction
                // updates only above 0.5 m/s.
                s.wallT = s.wallT < 0f ? 0f : s.wallT + dt;
                s.wallClimb = (fl & FClimb) != 0;
                s.wallSide = (fl & FWallRight) != 0 ? 1 : -1;
                Vector3 hv = Combat.Flat(s.vel);
                if (hv.sqrMagnitude > 0.25f) s.wallAlong = hv.normalized;
                s.wallN = Quaternion.Euler(0f, s.yaw, 0f) * (s.wallClimb ? Vector3.back : Vector3.right * -s.wallSide);
            }
            else { s.wallT = -1f; s.wallClimb = false; }
            if ((fl & FFlip) != 0) s.flipT = s.flipT < 0f ? 0f : s.flipT + dt;
            else s.flipT = -1f;
            // A stun flag keeps at least 0.1 s of stun, which the timer above counts down.
            if ((fl & FStun) != 0) s.stunT = Mathf.Max(s.stunT, 0.1f);
            // The reload flag keeps any running reload time and raises a negative one to 0;
            // without the flag, the time is set to -1.
            s.reloadT = (fl & FReload) != 0 ? Mathf.Max(s.reloadT, 0f) : -1f;
            int slot = (fl & FGun) != 0 ? 1 : 0;
            // Weapon visibility is refreshed only when the replicated slot changes.
            if (slot != s.slot) { s.slot = slot; ShowArms(s); }
            s.melee = (fl & FDaggers) != 0 ? 1 : 0;
            // golpe: começa quando o passo muda; a investida mostra o impacto ao pousar
            if ((fl & FAtk) != 0 && act > 0)
            {
                // A new swing starts when no attack is running or the combo step in act changes.
                // Its hit flags are cleared and the swing effect plays.
                if (s.atkT < 0f || act != s.atkStep)
                {
                    s.atkKind = (fl & FAirAtk) != 0 ? 1 : 0;
                    s.atkStep = act;
                    // Air attacks use the lunge length; ground attacks take their length from the
                    // melee style and step.
                    s.atkLen = s.atkKind == 1 ? LungeLen : StepLen(s.melee, act);
                    s.atkT = 0f;
                    for (int i = 0; i < s.atkHits.Length; i++) s.atkHits[i] = false;
                    SwingFx(s);
                }
            }
            else if (s.atkT >= 0f)
            {
                // When the attack flag clears, a lunge still in the air waits for the landing
                // frame to show its impact. Any other attack ends and stamps its end time.
                if (s.atkKind == 1 && s.grounded && !wasGround) LungeLanded(s);
                else { s.atkT = -1f; s.lastAtkEnd = Time.time; }
            }
            // Animation speed eases toward horizontal speed at a rate of 10 per second. At dt
            // 0.016 it closes about 15 percent of the gap.
            s.animSpeed = dt > 0f ? Mathf.Lerp(s.animSpeed, Combat.Flat(p - pos0).magnitude / dt, 1f - Mathf.Exp(-dt * 10f)) : s.animSpeed;
            if (s.alive) Footsteps(s, dt);
        }

        // ---------------- movimento ----------------

        void Sim(Duelist s, DIn inp, float dt)
        {
            // Needs a controller and a positive step. The stun timer counts down even while input
            // is blocked.
            if (s.cc == null || dt <= 0f) return;
            if (s.stunT > 0f) s.stunT = Mathf.Max(0f, s.stunT - dt);
            bool can = CanPlay && s.stunT <= 0f;
            // sem poder agir a entrada some, mas gravidade, colisão e relógios seguem
            if (!can) { inp.move = Vector2.zero; inp.jump = false; inp.dash = false; }

            Quaternion yawQ = Quaternion.Euler(0f, s.yaw, 0f);
            Vector3 fwd = yawQ * Vector3.forward, right = yawQ * Vector3.right;
            bool lunging = s.atkT >= 0f && s.atkKind == 1;

            // Coyote time allows a jump for 0.1 s after leaving the ground. A jump press is
            // buffered for 0.13 s, so pressing just before landing still jumps.
            s.coyote = s.grounded ? 0.1f : s.coyote - dt;
            s.jumpBuf = inp.jump ? 0.13f : s.jumpBuf - dt;
            s.dashCd -= dt;
            s.wallCd -= dt;
            // A flip runs for FlipTime seconds, then its timer returns to -1.
            if (s.flipT >= 0f) { s.flipT += dt; if (s.flipT >= FlipTime) s.flipT = -1f; }
            // Touching the ground restores the air jump, the air dash and the wall climb.
            if (s.grounded) { s.airJumps = 0; s.airDashUsed = false; s.climbUsed = false; }

            Vector3 hvel = Combat.Flat(s.vel);
            float vy = s.vel.y;
            Vector3 wish = fwd * inp.move.y + right * inp.move.x;
            // Diagonal input is normalized so it is not faster: (1,1) becomes about (0.71,0.71).
            if (wish.sqrMagnitude > 1f) wish.Normalize();
            // Forward input below -0.1 uses the slower back speed. Guard and a grounded ground
            // attack each multiply the speed, so both together leave 0.55 × 0.6 = 0.33 of it.
            float speed = inp.move.y < -0.1f ? BackSpeed : RunSpeed;
            if (s.guard) speed *= 0.55f;
            if (s.atkT >= 0f && s.atkKind == 0 && s.grounded) speed *= 0.6f;
            wish *= speed;

            // investida: no chão ou uma vez no ar, na direção pedida (W/A/S/D locais)
            if (inp.dash && can && s.dashT < 0f && s.dashCd <= 0f && s.wallT < 0f && !lunging
                && (s.grounded || s.coyote > 0f || !s.airDashUsed))
            {
                // A dash within coyote time counts as a ground dash and does not spend the one air
                // dash.
                bool air = !s.grounded && s.coyote <= 0f;
                // With no direction held, the dash goes forward.
                Vector2 dl = inp.dashDir.sqrMagnitude > 0.01f ? inp.dashDir.normalized : Vector2.up;
                s.dashLocal = dl;
                s.dashDir = (fwd * dl.y + right * dl.x).normalized;
                s.dashKind = air ? 1 : 0;
                s.dashLen = air ? AirDashLen : DashLen;
                s.dashSpeed = air ? AirDashSpeed : DashSpeed;
                s.dashT = 0f;
                // The cooldown counts from the start of the dash, so it covers the dash length
                // plus DashCd.
                s.dashCd = s.dashLen + DashCd;
                if (air) s.airDashUsed = true;
                Fx.Burst(s.pos + Vector3.up * 0.2f, DustColor, 6, 3f, 0.12f, 0.35f, 2f, 0.3f);
                if (s.isMe) Sfx.Play(Snd.Dash, 0.4f, air ? 1.2f : 1.05f, 0.06f);
                else NearSound(s, Snd.Dash, 0.3f, 1.1f, 24f);
            }

            if (s.dashT >= 0f)
            {
                s.dashT += dt;
                // Speed eases from dashSpeed to DashEnd on u squared, so halfway through only a
                // quarter of the drop has happened. The 0.05 floor avoids dividing by zero.
                float u = Mathf.Clamp01(s.dashT / Mathf.Max(0.05f, s.dashLen));
                hvel = s.dashDir * Mathf.Lerp(s.dashSpeed, DashEnd, u * u);
                // a investida no ar segura a altura
                if (s.dashKind == 1) vy = 0f;
                // The dash ends once its timer reaches its length.
                if (s.dashT >= s.dashLen) s.dashT = -1f;
            }
            else if (lunging)
            {
                // A lunge drives forward at a fixed speed and downward at a fixed rate, replacing
                // other horizontal control.
                hvel = s.FlatFwd * LungeSpeed;
                vy = -LungeDrop;
            }
            else if (s.wallT < 0f)
            {
                // On the ground, velocity moves toward the wish at 70 per second when the wish is
                // larger and at 55 otherwise.
                if (s.grounded) hvel = Vector3.MoveTowards(hvel, wish, (wish.sqrMagnitude > hvel.sqrMagnitude ? 70f : 55f) * dt);
                else
                {
                    // no ar o controle é fraco e o impulso quase não se perde
                    Vector3 next = Vector3.MoveTowards(hvel, wish, 18f * dt);
                    // With no input, or when the step would slow down, speed loss is capped at 2
                    // per second along the step's direction. From 10 at dt 0.02, speed stays at
                    // least 9.96.
                    if (wish.sqrMagnitude < 0.01f || next.magnitude < hvel.magnitude)
                        next = next.normalized * Mathf.Max(next.magnitude, hvel.magnitude - 2f * dt);
                    hvel = next;
                }
            }

            // parede: corrida de lado ou escalada de frente
            if (s.wallT >= 0f)
            {
                // Contact is probed from the chest toward the wall, reaching 0.5 beyond the body
                // radius.
                s.wallT += dt;
                bool touching = MapSphere(s.pos + Vector3.up * 1f, 0.3f, -s.wallN, BodyR + 0.5f, out _);
                if (s.wallClimb)
                {
                    // Climbing presses slightly into the wall and rises at a fixed rate until
                    // WallClimbMax is reached or contact is lost.
                    hvel = -s.wallN * 0.5f;
                    vy = WallClimbV;
                    if (s.wallT >= WallClimbMax || !touching) EndWall(s, 0.3f);
                }
                else
                {
                    // Running moves along the wall while pressing into it. The lighter WallGravity
                    // applies, fall speed is capped at 2, and easing forward input below 0.1 ends
                    // the run.
                    hvel = s.wallAlong * WallRunSpeed - s.wallN * 0.5f;
                    vy = Mathf.Max(vy - WallGravity * dt, -2f);
                    if (s.wallT >= WallRunMax || !touching || inp.move.y < 0.1f) EndWall(s, 0.3f);
                }
                // A buffered jump kicks off the wall, outward and up. From a run it keeps 4 along
                // the wall; from a climb it starts a back flip.
                if (s.jumpBuf > 0f && can)
                {
                    // salto da parede: para fora e para cima; da escalada sai com um mortal para trás
                    bool climb = s.wallClimb;
                    hvel = s.wallN * WallKickOut + (climb ? Vector3.zero : s.wallAlong * 4f);
                    vy = WallKickUp;
                    s.jumpBuf = 0f;
                    // Resetting the air jumps makes the double jump available again after the
                    // kick.
                    s.airJumps = 0;
                    s.flipT = climb ? 0f : -1f;
                    // The 0.25 s cooldown stops the duelist from grabbing the same wall right
                    // after the kick.
                    EndWall(s, 0.25f);
                    if (s.isMe) Sfx.Play(Snd.Dash, 0.35f, 1.25f, 0.06f);
                    else NearSound(s, Snd.Dash, 0.25f, 1.25f, 22f);
                }
            }
            else if (!s.grounded && can && s.wallCd <= 0f && s.airT > 0.08f && s.dashT < 0f && !lunging && inp.move.y > 0.3f)
            {
                // A wall is grabbed only after more than 0.08 s in the air, while holding forward
                // above 0.3, off wall cooldown, and not dashing or lunging.
                Vector3 chest = s.pos + Vector3.up * 1f;
                // The left side is tried before the right, and the loop stops once a wall is
                // taken.
                for (int side = -1; side <= 1 && s.wallT < 0f; side += 2)
                {
                    // Surfaces whose normal has a vertical part above 0.3 are rejected as not
                    // wall-like.
                    if (!MapSphere(chest, 0.3f, right * side, BodyR + 0.4f, out var hit) || Mathf.Abs(hit.normal.y) > 0.3f) continue;
                    Vector3 n = Combat.Flat(hit.normal).normalized;
                    Vector3 along = Vector3.ProjectOnPlane(fwd, n); along.y = 0f;
                    // When the duelist faces almost straight into the wall, the along direction is
                    // too short, so the side run is skipped and the front climb check may take the
                    // wall instead.
                    if (along.sqrMagnitude < 0.05f) continue;
                    s.wallN = n; s.wallAlong = along.normalized; s.wallSide = side;
                    s.wallClimb = false; s.wallT = 0f;
                    // Entering a run gives at least 1.5 of upward speed.
                    vy = Mathf.Max(vy, 1.5f);
                }
                // With no side wall, a wall straight ahead starts a climb, once per airtime.
                if (s.wallT < 0f && !s.climbUsed && MapSphere(chest, 0.3f, fwd, BodyR + 0.4f, out var front) && Mathf.Abs(front.normal.y) < 0.3f)
                {
                    s.wallN = Combat.Flat(front.normal).normalized;
                    s.wallAlong = Vector3.zero;
                    s.wallClimb = true; s.climbUsed = true; s.wallT = 0f;
                }
            }

            // pulo e pulo duplo (o segundo com mortal)
            if (s.wallT < 0f && s.jumpBuf > 0f && can && !lunging)
            {
                // A ground or coyote jump zeroes coyote and grounded, so the ground jump cannot
                // repeat.
                if (s.coyote > 0f)
                {
                    vy = JumpV;
                    s.jumpBuf = 0f; s.coyote = 0f; s.grounded = false;
                    if (s.isMe) Sfx.Play(Snd.Dash, 0.25f, 1.3f, 0.06f);
                }
                else if (s.airJumps == 0)
                {
                    // One double jump per airtime. It starts a flip and steers 60 percent of the
                    // way toward the wished velocity.
                    vy = DoubleJumpV;
                    s.airJumps = 1; s.jumpBuf = 0f; s.flipT = 0f;
                    if (wish.sqrMagnitude > 0.01f) hvel = Vector3.Lerp(hvel, wish, 0.6f);
                    Fx.Burst(s.pos + Vector3.up * 0.2f, BladeGlow(s), 8, 3f, 0.1f, 0.35f, 0f, 0.2f);
                    if (s.isMe) Sfx.Play(Snd.Dash, 0.3f, 1.45f, 0.06f);
                    else NearSound(s, Snd.Dash, 0.22f, 1.45f, 22f);
                }
            }

            // Gravity is skipped on walls, during an air dash and during a lunge, because each of
            // these sets vertical speed itself.
            if (s.wallT < 0f && !(s.dashT >= 0f && s.dashKind == 1) && !lunging) vy -= Gravity * dt;
            s.vel = hvel + Vector3.up * vy;

            Vector3 before = s.go.transform.position;
            // push is extra velocity on top of vel. It decays by 16 per second on the ground or 5
            // in the air, and its upward part also loses gravity.
            var flags = s.cc.Move((s.vel + s.push) * dt);
            s.push = Vector3.MoveTowards(s.push, Vector3.zero, dt * (s.grounded ? 16f : 5f));
            if (s.push.y > 0f) s.push.y = Mathf.Max(0f, s.push.y - Gravity * dt);
            Vector3 after = s.go.transform.position;
            bool wasGround = s.grounded;
            s.grounded = s.cc.isGrounded;
            // Hitting a ceiling stops upward speed.
            if ((flags & CollisionFlags.Above) != 0 && s.vel.y > 0f) s.vel.y = 0f;
            if (s.grounded)
            {
                // On the landing frame, an airborne lunge lands its impact. Otherwise, a fall of
                // more than 0.25 s plays a landing sound. Any landing ends the wall state.
                if (!wasGround)
                {
                    if (s.atkT >= 0f && s.atkKind == 1) LungeLanded(s);
                    else if (s.airT > 0.25f)
                    {
                        // Volume grows with fall speed: falling at 5 gives 0.25, and 10 or more
                        // reaches the 0.5 cap.
                        if (s.isMe) Sfx.Play(Snd.JumpLand, Mathf.Clamp(-s.vel.y / 20f, 0.15f, 0.5f), 1f, 0.06f);
                        else NearSound(s, Snd.Land, 0.15f, 1.1f, 18f);
                    }
                    if (s.wallT >= 0f) EndWall(s, 0.1f);
                }
                // A small downward speed keeps the controller pressed to the ground.
                if (s.vel.y < 0f) s.vel.y = -2f;
                s.airT = 0f;
            }
            else s.airT += dt;

            // guarda só a velocidade que de fato andou (parede barra o acúmulo)
            Vector3 real = Combat.Flat(after - before) / dt;
            Vector3 cmd = Combat.Flat(s.vel);
            // If the achieved horizontal speed is below 90 percent of the commanded one in squared
            // terms, about 95 percent in plain speed, the achieved velocity replaces it.
            if (real.sqrMagnitude < cmd.sqrMagnitude * 0.9f) s.vel = real + Vector3.up * s.vel.y;
            s.pos = after;
            // Animation speed uses the achieved movement, capped at 16.
            s.animSpeed = Mathf.Min(real.magnitude, 16f);
            Footsteps(s, dt);

            // Dropping below killY kills. The authority applies 999 damage directly. A client
            // reports its own fall once, guarded by fellSent, which PlaceAt clears.
            if (s.alive && s.pos.y < killY)
            {
                if (Authority) DamageAuth(s, null, 999f, -1, Vector3.zero, 0f, 0f, false);
                else if (s == me && !s.fellSent) { s.fellSent = true; NetSendFell(); }
            }
        }

        void Footsteps(Duelist s, float dt)
        {
            // Steps sound only while grounded, not dashing and moving at 1.5 or more. One plays
            // every 2.4 units of travel, so at speed 8 about every 0.3 s.
            if (!s.grounded || s.dashT >= 0f || s.animSpeed < 1.5f) return;
            s.stepT += dt * s.animSpeed;
            if (s.stepT < 2.4f) return;
            s.stepT -= 2.4f;
            if (s.isMe) Sfx.Play(Snd.Footstep, 0.15f, 1f, 0.06f);
            else NearSound(s, Snd.Footstep, 0.18f, 0.9f, 22f);
        }

        // ---------------- mapas ----------------

        /// <summary>
        /// Salão dos Espelhos: arena plana de mármore cercada de espelhos, com quatro pilares,
        /// dois estrados com escada e muros baixos para correr na parede.
        /// </summary>
        void BuildMirrorHall()
        {
            theme = new MapTheme { fog = H("1c1830"), tint = H("c8b8ff"), tod = 0.9f, fogStart = 40f, fogEnd = 140f };
            Color marA = H("e8e4f0"), marB = H("bdb6d0"), trim = H("d9b45a"), wallC = H("4a4066"), mirror = H("9ad8ff");
            // R is the floor's half-width and h the wall and ceiling height.
            const float R = 22f, h = 9f;

            // A base slab two units wider on each side lies under a checker floor of 2-unit tiles.
            SBox(V(-R - 2f, -1f, -R - 2f), V(R + 2f, 0f, R + 2f), marB);
            Checker(-R, -R, R, R, 0f, 2f, marA, marB);
            // 32 trim bars sit on a 6-unit circle, each turned to point outward from the centre.
            for (int k = 0; k < 32; k++)
            {
                float ang = k * Mathf.PI * 2f / 32f;
                VBR(V(Mathf.Cos(ang) * 6f, 0.03f, Mathf.Sin(ang) * 6f), V(1.1f, 0.03f, 0.2f), Quaternion.Euler(0f, -ang * Mathf.Rad2Deg, 0f), trim, true);
            }

            // paredes com espelhos (painéis que brilham) entre colunas
            WallX(-R - 0.6f, -R - 1.2f, R + 1.2f, 0f, h, 1.2f, wallC, trim);
            // Four walls enclose the floor, and the x walls reach 1.2 past R to cover the corners.
            WallX(R + 0.6f, -R - 1.2f, R + 1.2f, 0f, h, 1.2f, wallC, trim);
            WallZ(-R - 0.6f, -R, R, 0f, h, 1.2f, wallC, trim);
            WallZ(R + 0.6f, -R, R, 0f, h, 1.2f, wallC, trim);
            // Offsets -18, -10, -2, 6 and 14 put five mirror panels on each of the four walls,
            // with columns 4 units further along, at -14 to 18.
            for (float a = -R + 4f; a <= R - 4f; a += 8f)
                for (int side = -1; side <= 1; side += 2)
                {
                    VB(V(a, 4f, side * (R - 0.02f)), V(4.6f, 5.6f, 0.06f), mirror, true);
                    VB(V(side * (R - 0.02f), 4f, a), V(0.06f, 5.6f, 4.6f), mirror, true);
                    Column(V(a + 4f, 0f, side * (R - 0.8f)), h - 0.5f, 0.9f, marA, trim);
                    Column(V(side * (R - 0.8f), 0f, a + 4f), h - 0.5f, 0.9f, marA, trim);
                }
            // A ceiling slab covers the whole hall at height h.
            SBox(V(-R - 1.2f, h, -R - 1.2f), V(R + 1.2f, h + 0.6f, R + 1.2f), wallC);

            // pilares grandes: cobertura e parede de corrida
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    // Four pillars stand at (±9, ±9), 2.4 wide and 6 tall. Each has a cap and a
                    // mirror just past its z face on the side away from the centre.
                    SB(V(9f * sx, 3f, 9f * sz), V(2.4f, 6f, 2.4f), marA);
                    VB(V(9f * sx, 6.2f, 9f * sz), V(3f, 0.4f, 3f), trim);
                    VB(V(9f * sx, 3f, 9f * sz + 1.22f * sz), V(1.6f, 4.4f, 0.04f), mirror, true);
                }

            // estrados dos dois lados, com escada e balaústre
            for (int side = -1; side <= 1; side += 2)
            {
                // Each platform is 12 long, 5 deep and 2.4 high at z ±15, with seven-step stairs
                // of about 0.34 rise entering from both ends.
                SBox(V(-6f, 0f, side * 15f - 2.5f), V(6f, 2.4f, side * 15f + 2.5f), marB);
                VB(V(0f, 2.41f, side * 15f), V(11.6f, 0.02f, 4.6f), H("6a2040"));
                Stairs(V(-8.8f, 0f, side * 15f), Vector3.right, 7, 2.4f / 7f, 0.4f, 3f, marA, trim);
                Stairs(V(8.8f, 0f, side * 15f), Vector3.left, 7, 2.4f / 7f, 0.4f, 3f, marA, trim);
                Balustrade(V(-6f, 2.4f, side * (15f + 2.5f)), V(6f, 2.4f, side * (15f + 2.5f)), marA, trim);
                // muros baixos no meio de cada lado
                SB(V(side * 15f, 0.7f, 0f), V(1f, 1.4f, 6f), marA);
                // Trim caps the low walls at x ±15, just above their 1.4 height.
                VB(V(side * 15f, 1.45f, 0f), V(1.2f, 0.1f, 6.2f), trim);
            }

            Chandelier(V(0f, h - 0.6f, 0f), 2.2f, h);
            PointLight(V(0f, 6f, 0f), H("e8d8ff"), 30f, 1.4f);
            // Candelabras stand at 80 percent of R toward each corner.
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Candelabra(V(R * 0.8f * sx, 0f, R * 0.8f * sz));

            // nascimentos: livres em volta, um lado por time e os dois do duelo frente a frente
            for (int i = 0; i < 8; i++)
            {
                // Eight free spawns sit on a 17-unit ring, at 22.5 degrees plus multiples of 45,
                // each facing the centre. Team -1 marks them as free.
                float ang = i * 45f + 22.5f;
                Vector3 p = Quaternion.Euler(0f, ang, 0f) * V(0f, 0f, 17f);
                AddSpawn(p, ang + 180f, -1);
            }
            for (int side = -1; side <= 1; side += 2)
            {
                // Team 0 gets the negative-z side facing +z, and team 1 the positive side facing
                // back. Each side has three spawns on its platform top and two on the floor near
                // the wall.
                int team = side < 0 ? 0 : 1;
                float yaw = side < 0 ? 0f : 180f;
                for (int k = -1; k <= 1; k++) AddSpawn(V(k * 3f, 2.4f, side * 15f), yaw, team);
                AddSpawn(V(-12f, 0f, side * 19f), yaw, team);
                AddSpawn(V(12f, 0f, side * 19f), yaw, team);
            }
            // The two spawns marked by the extra flag sit 16 apart, facing each other.
            AddSpawn(V(0f, 0f, -8f), 0f, -1, true);
            AddSpawn(V(0f, 0f, 8f), 180f, -1, true);
        }

        /// <summary>
        /// Pátio da frente da Mansão (ao sul do salão): alameda de pedra até o portão, chafariz,
        /// canteiros, sebes baixas, estátuas e postes de luz.
        /// </summary>
        void BuildCourtyard(Color floorC, Color gold, Color iceD, Color iceHi, Color slate)
        {
            // alameda e calçamento do pátio
            for (float z = -99f; z < -28f; z += 2f)
                VB(V(0f, 0.02f, z), V(12f, 0.03f, 1.9f), Jit(Color.Lerp(floorC, Color.white, 0.25f), 0.04f));
            // Walkway slabs run every 2 units from z -99 to -29, with gold edging at x ±6.4
            // covering the same 70 units.
            for (int s = -1; s <= 1; s += 2)
                VB(V(6.4f * s, 0.04f, -64f), V(0.5f, 0.05f, 70f), gold);

            // chafariz redondo com água e jato
            Vector3 f = V(0f, 0f, -50f);
            // Sixteen stone blocks form a ring of radius 4.6 around the fountain centre. The extra
            // 90-degree turn makes each block lie along the ring.
            for (int k = 0; k < 16; k++)
            {
                float ang = k * Mathf.PI * 2f / 16f;
                SBR(f + V(Mathf.Cos(ang) * 4.6f, 0.45f, Mathf.Sin(ang) * 4.6f), V(1.9f, 0.9f, 0.6f), Quaternion.Euler(0f, -ang * Mathf.Rad2Deg + 90f, 0f), slate);
            }
            // Water surface, then a central column with a gold basin and the jet on top.
            VB(f + V(0f, 0.5f, 0f), V(8.4f, 0.1f, 8.4f), iceD, true);
            SB(f + V(0f, 1.3f, 0f), V(1.2f, 2.6f, 1.2f), slate);
            VB(f + V(0f, 2.7f, 0f), V(2.6f, 0.2f, 2.6f), gold);
            VB(f + V(0f, 3.4f, 0f), V(0.4f, 1.2f, 0.4f), iceHi, true);

            for (int s = -1; s <= 1; s += 2)
            {
                // sebes baixas e canteiros ao longo da alameda (cobertura para o tiro)
                for (float z = -88f; z <= -34f; z += 9f)
                {
                    // Seven hedge rows run from z -88 to -34 every 9 units, each with a planter
                    // 4.5 units further along.
                    Hedge(V(10f * s, 0f, z), V(5f, 1.2f, 1.4f));
                    Planter(V(7.4f * s, 0f, z + 4.5f), H("4e7a3a"));
                }
                Statue(V(14f * s, 0f, -62f), s < 0 ? 90f : -90f, H("c8c0d8"));
                Statue(V(14f * s, 0f, -32f), s < 0 ? 90f : -90f, H("c8c0d8"));
                // postes de luz
                for (float z = -96f; z <= -30f; z += 16f)
                {
                    // Lamp posts stand every 16 units, five per side, from z -96 to -32.
                    SB(V(7.2f * s, 1.7f, z), V(0.25f, 3.4f, 0.25f), slate);
                    VB(V(7.2f * s, 3.6f, z), V(0.5f, 0.5f, 0.5f), iceHi, true);
                }
                // canteiros largos e bancos nos lados do pátio
                for (float z = -92f; z <= -36f; z += 14f)
                {
                    // Five raised beds run from z -92 to -36, each with a bench at x ±27, 6 units
                    // further along.
                    SBox(V(20f * s - 3f, 0f, z - 2f), V(20f * s + 3f, 0.6f, z + 2f), slate);
                    VB(V(20f * s, 0.65f, z), V(5.6f, 0.1f, 3.6f), H("3e6a30"));
                    SB(V(27f * s, 0.45f, z + 6f), V(0.8f, 0.9f, 2.8f), H("6a4a30"));
                }
                // muro lateral do pátio até as alas
                Balustrade(V(34f * s, 0f, -100f), V(34f * s, 0f, -24f), H("d8cfe2"), gold);
            }
            // portão da frente
            for (int s = -1; s <= 1; s += 2) Column(V(7.2f * s, 0f, -99.5f), 5f, 1f, H("d8cfe2"), gold);
            // The gate lintel spans the two columns at x ±7.2.
            VB(V(0f, 5.2f, -99.5f), V(15.4f, 0.5f, 1f), gold);
        }

        /// <summary>
        /// Jardins em volta das alas: gramado com árvores, sebes em labirinto curto, caramanchões
        /// e caminhos de pedra até os cantos da cerca.
        /// </summary>
        void BuildGrounds(Color floorC, Color gold, Color iceD, Color slate, Color iceHi)
        {
            // Path stone is a lighter blend of the floor colour.
            Color path = Color.Lerp(floorC, Color.white, 0.3f);
            for (int s = -1; s <= 1; s += 2)
            {
                // caminhos de pedra ao sul e ao norte das alas
                for (float x = 38f; x < 118f; x += 2f)
                {
                    // Paths run at z ±30 from x 38 to 116; the next loop lays one along x ±75 to
                    // the south.
                    VB(V(x * s, 0.02f, -30f), V(1.9f, 0.03f, 3f), Jit(path, 0.05f));
                    VB(V(x * s, 0.02f, 30f), V(1.9f, 0.03f, 3f), Jit(path, 0.05f));
                }
                for (float z = -98f; z < -32f; z += 2f)
                    VB(V(75f * s, 0.02f, z), V(3f, 0.03f, 1.9f), Jit(path, 0.05f));

                // árvores no gramado (fora das construções e dos caminhos)
                for (int i = 0; i < 22; i++)
                {
                    // Each side gets 22 random tries. A try inside a building footprint or within
                    // 3 units of a path line is skipped, not retried, so a side can end with fewer
                    // trees.
                    Vector3 p = V(Rnd(40f, 116f) * s, 0f, Rnd(-96f, 92f));
                    if (InFootprint(p.x, p.z) || Mathf.Abs(p.z - 30f) < 3f || Mathf.Abs(p.z + 30f) < 3f || Mathf.Abs(Mathf.Abs(p.x) - 75f) < 3f) continue;
                    Tree(p, Rnd(4f, 7f), H(i % 3 == 0 ? "5a8a3a" : "4a7a34"));
                }

                // sebes em labirinto curto no canto sul
                for (int r = 0; r < 4; r++)
                {
                    // Four hedge rows 10 apart start at z -90, alternately shifted by 8 so the
                    // gaps stagger into a short maze.
                    float z = -90f + r * 10f;
                    Hedge(V((48f + (r % 2) * 8f) * s, 0f, z), V(12f, 1.8f, 1.2f));
                    Hedge(V((100f - (r % 2) * 8f) * s, 0f, z + 5f), V(12f, 1.8f, 1.2f));
                }

                // caramanchão com cúpula e chafariz pequeno
                Vector3 g = V(92f * s, 0f, -60f);
                // The gazebo at (±92, -60) has a base, four columns, a roof and a dome, with a
                // small fountain inside.
                SBox(g + V(-4f, 0f, -4f), g + V(4f, 0.5f, 4f), slate);
                for (int cx = -1; cx <= 1; cx += 2)
                    for (int cz = -1; cz <= 1; cz += 2)
                        Column(g + V(3.2f * cx, 0.5f, 3.2f * cz), 3.6f, 0.5f, H("e8e4f0"), gold);
                SB(g + V(0f, 4.4f, 0f), V(8f, 0.5f, 8f), H("d8cfe2"));
                VB(g + V(0f, 5f, 0f), V(4f, 0.8f, 4f), gold);
                VB(g + V(0f, 0.55f, 0f), V(2.4f, 0.1f, 2.4f), iceD, true);
                VB(g + V(0f, 1.2f, 0f), V(0.3f, 1.2f, 0.3f), iceHi, true);

                // jardim norte: canteiros e bancos ao lado do átrio
                for (float z = 40f; z <= 88f; z += 12f)
                {
                    // Five rows run from z 40 to 88 every 12 units, each with a hedge, a planter
                    // and a bench.
                    Hedge(V(44f * s, 0f, z), V(1.4f, 1.4f, 7f));
                    Planter(V(52f * s, 0f, z), H("5a8a3a"));
                    SB(V(58f * s, 0.45f, z + 4f), V(2.8f, 0.9f, 0.8f), H("6a4a30"));
                }
                Statue(V(66f * s, 0f, 60f), s < 0 ? 90f : -90f, H("c8c0d8"));
                for (float z = 36f; z <= 92f; z += 14f)
                {
                    // Five lamp posts per side stand at x ±70, from z 36 to 92.
                    SB(V(70f * s, 1.7f, z), V(0.25f, 3.4f, 0.25f), slate);
                    VB(V(70f * s, 3.6f, z), V(0.5f, 0.5f, 0.5f), iceHi, true);
                }
            }
        }
    }
}
