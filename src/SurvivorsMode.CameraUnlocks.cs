/*
 * Drives the survivors mode's per-frame camera and cursor, fog, character unlock progress, class
 * passives, crystal drops and chests. The camera rig is fed each frame from local yaw, pitch and
 * distance; SurvCamCollide shortens the boom against map geometry using camPull, which carries
 * over between frames. When a run ends, kills are banked into PlayerPrefs before CheckUnlocks
 * runs, and each newly unlocked character queues a toast that DrawUnlockToasts shows for five
 * seconds. Chests go through SpawnChests and BuildChest, are opened with F through UpdateChests
 * and OpenChest, and StartChestReveal plus UpdateChestAnim play the lid animation before the
 * reward offer appears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Netcode = Unity.Netcode;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {

        /// <summary>
        /// Returns early without a rig, a player or camOn. The cursor state and the rig's follow
        /// fields are written on every frame, not only when the mouse moves, so the rig keeps
        /// tracking CamFocus while menus are open.
        /// </summary>
        void UpdateSurvCamera()
        {
            CameraRig rig = CameraRig.I;
            if (rig == null || player == null || !camOn) return;
            // Mouse-look is free only in the Play or Ghost state, unpaused, with the map closed
            // and the window focused. Losing focus therefore releases and shows the cursor.
            bool free = (st == St.Play || st == St.Ghost) && !paused && !MapUiOpen && Application.isFocused;
            CursorLockMode want = free ? CursorLockMode.Locked : CursorLockMode.None;
            // lockState is assigned only when it differs from the wanted mode; visibility is
            // simply set each frame.
            if (Cursor.lockState != want) Cursor.lockState = want;
            Cursor.visible = !free;
            KeyboardBrain.ActionCam = free;
            KeyboardBrain.CursorFree = MapUiOpen;
            KeyboardBrain.FreeLook = false; // câmera SEMPRE acompanha o facing
            if (free)
            {
                Vector2 md = InputUtil.MouseDelta();
                if (KeyboardBrain.Aiming) md = Vector2.zero;                // mira bloqueia a câmera (FF)
                float camSens = 1f;
                // Yaw accumulates straight on the rig, while pitch is kept in camPitch. A vertical
                // delta of 10 lowers the pitch by 0.85 degrees before the clamp to the range from
                // -8 to CamPitchMax.
                rig.followYaw += md.x * 0.11f * camSens;
                camPitch = Mathf.Clamp(camPitch - md.y * 0.085f * camSens, -8f, CamPitchMax); // Elden Ring: dá pra ver pro CÉU também
                float sw = InputUtil.Scroll();
                // Scroll below 0.01 is ignored. One scroll unit brings the camera 1.3 closer, and
                // the result is clamped between CamDistMin and CamDistMax.
                if (Mathf.Abs(sw) > 0.01f) camDist = Mathf.Clamp(camDist - sw * 1.3f, CamDistMin, CamDistMax);
            }
            rig.follow = CamFocus;
            rig.followSharp = true;             // Survivors = Elden Ring: SEM atraso
            rig.followSide = 0f;
            rig.followHeight = 1.7f;                     // miolo do corpo (personagem maior fica proporcional)
            rig.followPitch = camPitch;
            rig.followDist = camDist;
            rig.fovBoost = 9f;
        }

        /// <summary>
        /// Returns the ground height at (x, z), with one exception: ground more than ReviveRange
        /// above the focus is reported as 50 below the focus, so a caller comparing heights treats
        /// the spot as below the player.
        /// </summary>
        float SurvGround(float x, float z)
        {
            float g = GroundY(x, z);
            Transform f = CamFocus;
            // Platô bem acima do foco: ignora o chão dele (a câmera não deve subir pra cima da parede).
            if (f != null && g > f.position.y + ReviveRange) return f.position.y - 50f;
            return g;
        }

        /// <summary>
        /// Sphere-casts with radius 0.35 from the focus toward the wanted camera position and
        /// returns a point along that ray at distance camPull.
        /// </summary>
        Vector3 SurvCamCollide(Vector3 focus, Vector3 pos)
        {
            // Only colliders under mapRoot are counted as blockers, so the cast is skipped
            // entirely when there is no map.
            if (mapRoot == null) return pos;
            Vector3 delta = pos - focus;
            float len = delta.magnitude;
            // Booms shorter than 0.3 are returned untouched, which also avoids dividing by a
            // near-zero length.
            if (len < 0.3f) return pos;
            Vector3 dir = delta / len;
            // The NonAlloc cast writes at most camHits.Length hits into the shared buffer; hk is
            // how many were written.
            int hk = Physics.SphereCastNonAlloc(focus, 0.35f, dir, camHits, len, ~0,
                QueryTriggerInteraction.Ignore);
            float want = len;
            for (int i = 0; i < hk; i++)
            {
                RaycastHit hit = camHits[i];
                // Character controllers are skipped so players and creatures never push the camera
                // in.
                if (hit.collider == null || hit.collider is CharacterController) continue;
                // Hits at distance 0, which Unity reports for shapes already overlapping at the
                // cast start, are not counted.
                if (hit.collider.transform.IsChildOf(mapRoot) && hit.distance > 0f
                    && hit.distance < want) want = hit.distance;
            }
            // On a hit, the camera stays 0.3 in front of it but no closer than UltPerHit; without
            // a hit, the goal is the full length.
            float goal = want < len ? Mathf.Max(UltPerHit, want - 0.3f) : len;
            // Unscaled time keeps the camera moving during slow-motion and freeze. The 0.05 cap
            // stops one long frame from snapping the camera all the way out.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // A negative camPull means no previous value. Pulling in is instant, while easing out
            // moves at 3 plus 4 times the gap per second: with a goal of 6, camPull at 2 and dt of
            // 0.05, camPull grows by 0.95 to 2.95.
            if (camPull < 0f || goal < camPull) camPull = goal;        // bateu: encolhe de um salto
            else camPull = Mathf.Min(goal, camPull + dt * (3f + (goal - camPull) * 4f)); // sumiu: volta devagar
            // Clamping to len covers the case where the wanted boom itself got shorter, for
            // example after zooming in, while camPull was larger.
            camPull = Mathf.Min(camPull, len);
            return focus + dir * camPull;
        }

        void DrawCrosshair()
        {
            // Drawn only with a locked cursor, in the Play state and unpaused.
            if (Cursor.lockState != CursorLockMode.Locked || st != St.Play || paused) return;
            float cx = Gui.W / 2f, cy = Gui.H / 2f;
            Color col = new Color(1f, 1f, 1f, 0.75f);
            Color sh = new Color(0f, 0f, 0f, 0.4f);
            // Each bar is drawn over a translucent black copy that is one pixel larger on every
            // side, giving it an outline.
            void Bar(Rect r)
            {
                Gui.Rect(new Rect(r.x - 1f, r.y - 1f, r.width + 2f, r.height + 2f), sh);
                Gui.Rect(r, col);
            }
            // Four bars start 6 pixels from the centre, each 8 long and 2 thick, on the left,
            // right, top and bottom.
            float gap = 6f, len = 8f, th = 2f;
            Bar(new Rect(cx - gap - len, cy - th / 2f, len, th));
            Bar(new Rect(cx + gap, cy - th / 2f, len, th));
            Bar(new Rect(cx - th / 2f, cy - gap - len, th, len));
            Bar(new Rect(cx - th / 2f, cy + gap, th, len));
        }

        // ---------------- Selecao de personagem e temas ----------------
        private static float SurvFogEnd => PerfTier.Level >= 2 ? 175f : 235f;
        /// <summary>
        /// Does nothing until running is set. Fog is reapplied every late update, so any other code
        /// that changes RenderSettings fog is overridden while the mode runs.
        /// </summary>
        void LateUpdate()
        {
            if (!running) return;
            MapUiInput();
            NetLate();
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            // Phase 2, and phase 3 on stage level 2, use a close fog from 40 to SurvFogEnd minus
            // 40, which is 135 or 195. Other phases start at CopaSea and end at 175 on PerfTier
            // level 2 or above, and at 235 otherwise.
            bool fg = phase == 2 || (phase == 3 && stageLevel == 2);
            RenderSettings.fogStartDistance = fg ? 40f : CopaSea; RenderSettings.fogEndDistance = fg ? SurvFogEnd - 40f : SurvFogEnd;
        }

        // ---------------- Chars/temas (expansão da fase forest; o combate segue a fase selecionada) ----------------
        private static Color Hx(string h) => VoxelFactory.Hex(h);
        /// <summary>
        /// Bagunca picks which roster every index in this file refers to; the unlocked array is
        /// sized from the roster that was active when LoadProgress ran.
        /// </summary>
        public static SurvivorsCharacter[] Chars => Bagunca ? BagChars : ClassicChars;
        /// <summary>
        /// charIndex is clamped, so an out-of-range index yields the first or last character
        /// instead of throwing.
        /// </summary>
        private SurvivorsCharacter Char => Chars[Mathf.Clamp(charIndex, 0, Chars.Length - 1)];
        private static string PrefBest  => PrefBest0 + BagSfx;   // trilhas X2+ com SFX: progressão
        private static string PrefLast  => PrefLast0 + BagSfx;   // própria (nunca herda a casaca de outra)
        /// <summary>
        /// Rebuilds the unlock flags from PlayerPrefs. A character is unlocked if its unlock code
        /// is 0 or its saved flag equals 1. Saved gender and accessory choices default to -1 when
        /// absent.
        /// </summary>
        private void LoadProgress()
        {
            totalKills = PlayerPrefs.GetInt(PrefKills, 0);
            bestCleared = PlayerPrefs.GetInt(PrefBest, 0);
            unlocked = new bool[Chars.Length];
            for (int i = 0; i < Chars.Length; i++)
                unlocked[i] = Chars[i].unlock == 0 || PlayerPrefs.GetInt(PrefChar + Chars[i].id, 0) == 1;
            selChar = Mathf.Clamp(PlayerPrefs.GetInt(PrefLast, 0), 0, Chars.Length - 1);
            foreach (SurvivorsCharacter c in Chars) c.SetChoice(PlayerPrefs.GetInt(PrefGender + c.id, -1), PlayerPrefs.GetInt(PrefAcc + c.id, -1));
            // Runs after the clamp, so the index is valid; a saved choice that is now locked falls
            // back to character 0.
            if (!unlocked[selChar]) selChar = 0;
            foreach (SurvivorsCharacter c in Chars)                      // acessório que não pode ser usado
                if (c.accessory > 0 && !AccUsable(c, c.accessory))       // volta ao padrão
                    c.SetChoice(c.gender, -1);
            CheckAchievements();
        }

        /// <summary>
        /// Returns false for any index, including valid ones, before LoadProgress has created the
        /// array.
        /// </summary>
        bool IsUnlocked(int i)
        {
            return unlocked != null && i >= 0 && i < unlocked.Length && unlocked[i];
        }

        // Condição de cada personagem: 0 sempre, 1/2 fases, 3 total de abatidos, 4 três fases.
        private bool ConditionMet(SurvivorsCharacter c)
        {
            // Unknown unlock codes return false, so CheckUnlocks never unlocks such a character.
            switch (c.unlock)
            {
                case 0: return true;
                case 1: return bestCleared >= 1;
                case 2: return bestCleared >= 2;
                case 3: return totalKills >= 1000;
                case 4: return bestCleared >= 3;
                default: return false;
            }
        }

        private string UnlockProgress(SurvivorsCharacter c)
        {
            // Only the kill-count condition (code 3) has progress text; every other code gets an
            // empty string.
            if (c.unlock != 3) return "";
            // The count is capped for display, so 1350 kills shows "Abates: 1000 / 1000".
            return "Abates: " + Mathf.Min(totalKills, 1000) + " / 1000";
        }

        // ---------------- Recordes (ranking por trilha, salvo no aparelho) ----------------
        private void BankRun()
        {
            // Only the kills gained since the last bank are added, so repeated calls add nothing.
            // With kills at 40 and bankedKills at 25, 15 is added and a second call adds 0.
            int delta = kills - bankedKills;
            if (delta <= 0) return;
            bankedKills = kills;
            totalKills += delta;
            PlayerPrefs.SetInt(PrefKills, totalKills);
            PlayerPrefs.Save();
        }

        private void RecordCleared(int cleared)
        {
            // The record only ever rises; equal or lower values leave PlayerPrefs untouched.
            if (cleared <= bestCleared) return;
            bestCleared = cleared;
            PlayerPrefs.SetInt(PrefBest, bestCleared);
            PlayerPrefs.Save();
        }

        private void CheckUnlocks()
        {
            // Loads lazily so the unlocked array exists before it is indexed.
            if (unlocked == null) LoadProgress();
            bool any = false;
            for (int i = 0; i < Chars.Length; i++)
            {
                // Already unlocked characters and unmet conditions are skipped; each newly met
                // character is flagged, saved, queued as a toast with the current unscaled time,
                // and added to runUnlocks only once.
                if (unlocked[i] || !ConditionMet(Chars[i])) continue;
                unlocked[i] = true;
                PlayerPrefs.SetInt(PrefChar + Chars[i].id, 1);
                unlockToasts.Add(new KeyValuePair<SurvivorsCharacter, float>(Chars[i], Time.unscaledTime));
                if (!runUnlocks.Contains(Chars[i])) runUnlocks.Add(Chars[i]);
                any = true;
            }
            // One save and one sound cover however many characters were unlocked in this pass.
            if (any)
            {
                PlayerPrefs.Save();
                Sfx.Play(Snd.Loot, 1f, 0.9f, 0f);
            }
        }

        // ---------------- Banner "Personagem liberado!" (por ~5s) ----------------
        void RunEnded()
        {
            SubmitRanking();
            BankCharXp();               // XP / nível dos personagens
            BankRun();                  // banca os abatidos na run (evita contar duas vezes)
            BankEssence();
            // Runs after BankRun so the total-kills condition already includes this run's kills.
            CheckUnlocks();
            CheckAchievements();
        }

        void DrawUnlockToasts()
        {
            // Toasts older than 5 seconds are dropped before drawing, so the list index i gives
            // the stacking slot, 104 pixels apart starting at y 150.
            float now = Time.unscaledTime;
            unlockToasts.RemoveAll(t => now - t.Value > 5f);
            for (int i = 0; i < unlockToasts.Count; i++)
            {
                SurvivorsCharacter c = unlockToasts[i].Key;
                float age = now - unlockToasts[i].Value;
                // Fades in over 0.25 seconds and out over the last 0.5. At age 0.1, alpha is 0.4
                // and the box sits 24 pixels above its slot; at age 4.8, alpha is also 0.4.
                float a = Mathf.Clamp01(age * 4f) * Mathf.Clamp01((5f - age) * 2f);
                float slide = (1f - Mathf.Clamp01(age * 4f)) * 40f;
                Rect box = new Rect(Gui.W / 2f - 260f, 150f + i * 104f - slide, 520f, 92f);
                Gui.RoundRect(new Rect(box.x + 3f, box.y + 6f, box.width, box.height),
                    new Color(0f, 0f, 0f, 0.35f * a), 14f);
                Gui.RoundRect(box, new Color(0.08f, 0.07f, 0.12f, 0.94f * a), 14f);
                Gui.RoundFrame(box, new Color(c.color.r, c.color.g, c.color.b, a), 2f, 14f);

                // The roster index comes from Array.IndexOf; a character that is not found gives
                // -1, which PortraitId clamps to 0.
                Texture2D head = HeadPortraits.Get(PortraitId(Array.IndexOf(Chars, c)), c.Look, null);
                Rect pr = new Rect(box.x + 14f, box.y + 12f, CamPitchMax, CamPitchMax);
                Gui.RoundRect(pr, new Color(c.color.r * 0.3f, c.color.g * 0.3f, c.color.b * 0.3f, 0.9f * a), 34f);
                if (head != null)
                {
                    // The previous GUI.color is restored after the tinted draw so the fade does
                    // not leak into later drawing.
                    Color prev = GUI.color;
                    GUI.color = new Color(1f, 1f, 1f, a);
                    GUI.DrawTexture(pr, head, ScaleMode.ScaleToFit, true);
                    GUI.color = prev;
                }

                Gui.Text(new Rect(box.x + 96f, box.y + 12f, box.width - MiniRange, 30f),
                    "PERSONAGEM LIBERADO!", 22, new Color(Gui.Accent.r, Gui.Accent.g, Gui.Accent.b, a),
                    TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(box.x + 96f, box.y + 46f, box.width - MiniRange, 30f), c.name, 20,
                    new Color(1f, 1f, 1f, a), TextAnchor.MiddleLeft, 1);
            }
        }

        /// <summary>
        /// The index is clamped at 0, and the Bagunca roster is offset by 64 so its portraits get
        /// ids distinct from the classic roster's.
        /// </summary>
        private static uint PortraitId(int i) => (uint)(-979369984 + Mathf.Max(0, i) + (Bagunca ? 64 : 0));

        // ---------------- HABILIDADES DE CLASSE ----------------
        // Arqueiro: a cada 4 ataques básicos, dispara também um leque de flechas douradas.
        void OnPlayerBasic()
        {
            // The Bagunca roster hands basic attacks to BagOnBasic; only the classic "arqueiro"
            // character counts shots here.
            if (Bagunca) { BagOnBasic(); return; }
            if (player == null || Char.id != "arqueiro") return;
            shotCount++;
            if (shotCount % 4 != 0) return;   // a cada 4 ataques básicos
            // Uses the aim direction when it is non-zero, otherwise the facing. It is flattened to
            // the ground plane and falls back to world forward if nothing is left.
            Vector3 dir = player.cmd.aim.sqrMagnitude > 0.01f ? player.cmd.aim : player.facing;
            dir.y = 0f;
            dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.forward;
            Vector3 spawn = player.transform.position + Vector3.up * 1.3f + dir * 0.7f;
            Color gold = new Color(1.0f, 0.95f, UltPerHit);
            // Scales with class power and progress. With classPw 3, MapTier 1 and stageLevel 2,
            // damage is 7 × 1.3 × 1.25 = 11.375.
            float dmg = 7f * (1f + 0.15f * (classPw - 1f)) * (1f + 0.05f * (MapTier * 3 + stageLevel));
            int extra = 1 + ProjBonus;
            // Fires 2 × extra + 1 arrows in a fan. With ProjBonus 0, that is 3 arrows at -9, 0 and
            // 9 degrees; with more arrows, the spacing narrows to 7 degrees.
            for (int i = -extra; i <= extra; i++)
            {
                Projectile.NextStyle = ProjStyle.Arrow;
                Projectile.Spawn(player, spawn, Quaternion.Euler(0f, i * (extra > 1 ? 7f : 9f), 0f) * dir * 40f,
                    0.32f, new HitInfo { attacker = player, damage = dmg, stun = 0.12f, fxColor = gold },
                    4f, gold, 0.22f, PulseDelay);
            }
            Fx.Burst(spawn, gold, 6, 4f, 0.08f, 0.25f, 14f, UltPerHit);
            Sfx.Play(Snd.BowShot, 0.4f, BagCorruptScale, 0.06f);
        }

        // Guerreiro: com inimigo por perto, dispara periodicamente uma onda de choque que atordoa os inimigos em volta.
        void UpdatePassive(float dt)
        {
            // Only the classic "espadao" character has a passive here; Bagunca delegates to
            // BagPassive.
            if (Bagunca) { BagPassive(dt); return; }
            if (player == null || !player.IsAlive) return;
            if (Char.id != "espadao") return;
            passiveTimer -= dt;
            if (passiveTimer > 0f) return;
            Vector3 pp = player.transform.position;
            bool nearBoss = false;
            foreach (Fighter f in Combat.Enemies(player))
            {
                Vector3 dFl = Combat.Flat(f.transform.position - pp);
                // Compares the squared flat distance with UltKillBoss, so height differences are
                // ignored.
                if (dFl.sqrMagnitude < UltKillBoss) { nearBoss = true; break; }
            }
            // Without a nearby enemy, the check is retried after 0.3 seconds instead of waiting
            // out the full cooldown.
            if (!nearBoss) { passiveTimer = 0.3f; return; }   // só dispara com inimigo por perto
            // The cooldown is 5 seconds times the player's cooldownMult.
            passiveTimer = 5f * player.cooldownMult;
            // Área escala com o mapa.
            float radius = CamDistMin * areaMult;
            Color sun = new Color(1f, 0.75f, 0.35f);
            float pDmg = 10f * (1f + 0.15f * (classPw - 1f)) * (1f + 0.05f * (MapTier * 3 + stageLevel));
            // The radius passed in is divided by player.skillArea, with the divisor kept at 0.01
            // or more to avoid division by zero.
            Combat.Radial(player, pp, radius / Mathf.Max(0.01f, player.skillArea),
                new HitInfo { attacker = player, damage = pDmg, stun = 0.35f, fxColor = sun }, 16f, null);
            Fx.Ring(pp, 0.4f, sun, TalentLevelCap, radius * 3f, 0.15f, 0.3f, 0.45f);
            Fx.Burst(pp + Vector3.up * 0.2f, new Color(0.75f, 0.7f, UltPerHit), 16, 6f, 0.18f, UltPerHit, 14f, UltPerHit);
            Fx.Shake(0.15f, 0.12f);
            Sfx.Play(Snd.HeavyHit, 0.5f, 0.75f, 0.06f);
        }

        // Cristais que cada inimigo deixa cair ao morrer
        void DropCrystalsFor(Fighter victim, Vector3 p, bool isBoss)
        {
            // A boss drops 25 + 6 × stageLevel + 10 × MapTier, for example 47 at stage 2 and tier
            // 1. An elite drops 5 to 8 plus 2 × MapTier.
            if (isBoss) DropCrystals(p, 25 + 6 * stageLevel + 10 * MapTier);
            else if (victim.monsterDef != null && victim.monsterDef.elite)
                DropCrystals(p, 5 + rng.Next(4) + MapTier * 2);      // elite vale mais
            else
            {
                // A normal enemy drops a 3-value gem 4% of the time, a 1-value coin 28% of the
                // time, and nothing otherwise.
                float rcy = (float)rng.NextDouble();
                if (rcy < 0.04f) DropCrystal(p + new Vector3(0.4f, 0f, -0.3f), 3);   // gema: ~1 a cada 25 abates
                else if (rcy < 0.32f) DropCrystal(p + new Vector3(0.4f, 0f, -0.3f), 1);
            }
        }

        // Expande um valor em cristais (gemas de 5 e moedas de 1), limitado
        // pra não encher a cena de pilhas de objetos.
        void DropCrystals(Vector3 p, int total)
        {
            // Até 14 gemas e 22 objetos no total; as gemas que passam do limite viram moedas.
            int gems = total / 5, rest = total - gems * 5, spawned = 0;
            // A total of 47 gives 9 gems and 2 coins. At most 22 objects spawn: a total of 100
            // gives 20 gems, of which 14 spawn and the other 6 add 30 to the coin count, but only
            // 8 coins fit.
            for (int i = 0; i < gems && spawned < 14; i++, spawned++)
                DropCrystal(p + Scatter(1.2f + i * 0.15f), 5);
            if (spawned >= 14 && gems > spawned) rest += (gems - spawned) * 5;
            for (int j = 0; j < rest && spawned < 22; j++, spawned++)
                DropCrystal(p + Scatter(1.6f), 1);
        }

        /// <summary>
        /// Multiplies each colour channel by k, clamps it to 0..1, and forces full opacity.
        /// </summary>
        static Color Shade(Color c, float k) => new Color(Mathf.Clamp01(c.r * k), Mathf.Clamp01(c.g * k), Mathf.Clamp01(c.b * k), 1f);

        /// <summary>
        /// Taking the square root of the random radius spreads points evenly over the disc instead
        /// of bunching them at the centre.
        /// </summary>
        Vector3 Scatter(float r)
        {
            float a = (float)rng.NextDouble() * Mathf.PI * 2f;
            float rr = Mathf.Sqrt((float)rng.NextDouble()) * r;
            return new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr);
        }

        // value: 1 moeda, 3+ gema. boost=false para itens que não precisam do bônus.
        void DropCrystal(Vector3 p, int value, bool boost = true)
        {
            // Boosting happens before the gem test, so a boosted coin value can reach 3 and be
            // drawn as a gem.
            if (boost) value = BoostCrystals(value);
            float gy = GroundY(p.x, p.z);
            Transform orb = VoxelFactory.Pivot(root, new Vector3(p.x, gy + 0.55f, p.z), "Cristal");
            bool gem = value >= 3;
            Color gc = gem ? CrystalBig : CrystalCol;
            float sh = gem ? BagCorruptScale : 1f;                   // gema: cristal maior
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.16f, 0.34f, 0.16f) * sh, gc, true, false, false).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            VoxelFactory.Cube(orb, new Vector3(0f, 0.2f * sh, 0f), new Vector3(0.09f, 0.12f, 0.09f) * sh, Color.Lerp(gc, Color.white, 0.55f), true, false, false).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            VoxelFactory.Cube(orb, new Vector3(0f, -0.2f * sh, 0f), new Vector3(0.09f, 0.1f, 0.09f) * sh, Shade(gc, 0.8f), true, false, false).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            // crystalsTotal counts the boosted value dropped, not the amount picked up.
            AddOrb(new Orb { t = orb, crystal = value });
            run.crystalsTotal += value;
        }

        /// <summary>
        /// Ignores zero or negative amounts. Pickups less than 1.2 seconds apart add up in
        /// crystalFlash: coins at 0, 0.5 and 1.0 seconds show 3, while a longer gap starts the
        /// count again.
        /// </summary>
        void AddCrystals(int v, Vector3 at)
        {
            if (v <= 0) return;
            run.crystals += v;
            if (Time.unscaledTime - crystalFlashT > 1.2f) crystalFlash = 0;
            crystalFlash += v;
            crystalFlashT = Time.unscaledTime;
            Sfx.Play(Snd.Coin, 0.22f, 2.1f + UnityEngine.Random.Range(0f, 0.25f), 0f);
        }

        // Remove os bloqueadores dos baús anteriores (preserva os do mapa)
        void ClearChests()
        {
            // Map blockers occupy the first mapBlockers entries and chest blockers are appended
            // after them, so trimming the tail removes only chest blockers. A negative mapBlockers
            // skips the trim.
            if (mapBlockers >= 0 && blockers.Count > mapBlockers)
                blockers.RemoveRange(mapBlockers, blockers.Count - mapBlockers);
            if (chestRoot != null) Destroy(chestRoot.gameObject);
            chestRoot = null;
            run.chests.Clear();
            openingChest = null;
        }
        void SpawnChests()
        {
            // Clears first so blockers, the chest root and the chest list from the previous stage
            // do not pile up.
            ClearChests();
            chestRoot = new GameObject("SurvivorsBaus").transform;
            chestRoot.SetParent(root, false);
            // The count is capped at 200, and stage level 2 adds 4 chests.
            int amount = Mathf.Min(200, AK(12) + (stageLevel == 2 ? 4 : 0));
            List<Vector3> all = new List<Vector3>();
            // Até 8 baús nos picos/bordas elevadas (subiu, coleta), sem repetir o mesmo ponto
            int placed = 0;
            for (int i = 0; i < peakSpots.Count && placed < 8; i++)
            {
                // Each pass starts from a random peak, so the same peak can be drawn again; picks
                // within 2 metres (a squared distance of 4) of an already chosen spot are
                // rejected.
                Vector3 pk = peakSpots[(i + rng.Next(peakSpots.Count)) % peakSpots.Count];
                bool dup = false;
                foreach (Vector3 s in all) if ((s - pk).sqrMagnitude < 4f) { dup = true; break; }
                if (!dup && FreeSpot(pk, 1.5f)) { all.Add(pk); placed++; }
            }
            if (ledgeSpots.Count > 0 && rng.NextDouble() < 0.6) all.Add(ledgeSpots[rng.Next(ledgeSpots.Count)]);   // às vezes um baú numa borda
            float lim = PlayLim - 6f;
            // At most 9000 random attempts are made, so a crowded map can end with fewer than
            // amount chests. Spots are kept 6 inside PlayLim and at least 32 metres from every
            // chosen spot, peak spots included.
            for (int guard = 0; guard < 9000 && all.Count < amount; guard++)
            {
                Vector3 rp = new Vector3(Mathf.Lerp(-lim, lim, (float)rng.NextDouble()), 0f,
                    Mathf.Lerp(-lim, lim, (float)rng.NextDouble()));
                if (Walkable(rp.x, rp.z) && !Reserved(rp.x, rp.z, 3f)
                    && FreeSpot(rp, 5f)
                    && FlatSpot(rp.x, rp.z, 1.2f, 0.5f, out _))
                {
                    bool ok = true;
                    foreach (Vector3 o in all) if (Combat.Flat(o - rp).sqrMagnitude < 1024f) { ok = false; break; }  // baús mais espalhados: 32 m mínimos
                    if (ok) all.Add(rp);
                }
            }
            // Chests are built only after every position is chosen, so their blockers are added
            // after the FreeSpot checks have run.
            foreach (Vector3 ap in all) run.chests.Add(BuildChest(ap));
            HostSendChests(); // cliente não gera os baús: recebe a lista pronta do host
        }

        SurvivorsChest BuildChest(Vector3 p)
        {
            // Snaps the chest to the ground and gives it a random yaw.
            p.y = GroundY(p.x, p.z);
            SurvivorsChest ch = new SurvivorsChest { id = run.NewChestId(), pos = p };
            Transform t = VoxelFactory.Pivot(chestRoot, p, "Bau");
            t.rotation = Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f);
            Color body = VoxelFactory.Hex("6b3f22");
            Color wood = VoxelFactory.Hex("8a5530");
            Color gold = ChestGold;
            Color dark = VoxelFactory.Hex("2a1a12");
            VoxelFactory.Cube(t, new Vector3(0f, 0.08f, 0f), new Vector3(1.9f, 0.16f, 1.4f),
                VoxelFactory.Hex("8a8a96"), collide: false, solid: false);
            VoxelFactory.Cube(t, new Vector3(0f, 0.5f, 0f), new Vector3(1.4f, 0.7f, 0.95f),
                body, collide: false, solid: false);
            VoxelFactory.Cube(t, new Vector3(0f, 0.5f, 0f), new Vector3(1.44f, 0.12f, 0.99f),
                gold, collide: false, solid: false);
            foreach (float nx in new[] { -0.62f, 0.62f })
                VoxelFactory.Cube(t, new Vector3(nx, 0.5f, 0f), new Vector3(0.14f, 0.74f, 1f),
                    Shade(gold, 0.9f), collide: false, solid: false);
            // Only this top plate and the gold latch below are created with collide set to true.
            VoxelFactory.Cube(t, new Vector3(0f, 0.86f, 0f), new Vector3(1.3f, 0.04f, 0.86f),
                dark, collide: true, solid: false);
            // The lid pivot sits on the back edge and its parts are offset by +0.48, so rotating
            // the pivot around x hinges the lid at the back.
            Transform lid = VoxelFactory.Pivot(t, new Vector3(0f, 0.86f, -0.48f), "Tampa");
            VoxelFactory.Cube(lid, new Vector3(0f, 0.16f, 0.48f), new Vector3(1.42f, 0.32f, 0.97f),
                wood, collide: false, solid: false);
            VoxelFactory.Cube(lid, new Vector3(0f, 0.36f, 0.48f), new Vector3(1.3f, 0.12f, 0.8f),
                Shade(wood, 1.08f), collide: false, solid: false);
            foreach (float nx in new[] { -0.62f, 0.62f })
                VoxelFactory.Cube(lid, new Vector3(nx, 0.2f, 0.48f), new Vector3(0.14f, 0.42f, 1f),
                    gold, collide: false, solid: false);
            VoxelFactory.Cube(lid, new Vector3(0f, 0.06f, 0.98f), new Vector3(0.3f, 0.3f, 0.06f),
                gold, collide: true, solid: false);
            Transform gem = VoxelFactory.Cube(lid, new Vector3(0f, 0.06f, 1.02f), GemScale,
                CrystalCol, true, false, false).transform;
            gem.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Transform beam = VoxelFactory.Pivot(t, Vector3.zero, "Brilho");
            beam.localScale = Vector3.one * 1.7f;
            LootBeam.Build(beam, 3, ChestGold, 0.7f);
            ch.t = t;
            ch.lid = lid;
            ch.beam = beam;
            ch.gem = gem;
            // Registers a 1.2 blocker at the chest so later placement checks avoid it; ClearChests
            // trims it away again.
            blockers.Add(new Vector4(p.x, p.z, 1.2f, 0f));
            return ch;
        }

        /// <summary>
        /// Picks the nearest unopened chest within 2.8 flat metres whose height differs from the
        /// player's by at most ReviveRange; returns null if there is none.
        /// </summary>
        SurvivorsChest NearChest(Vector3 pp)
        {
            SurvivorsChest best = null;
            float bd = 2.8f * 2.8f;
            foreach (SurvivorsChest ch in run.chests)
            {
                if (ch.opened || Mathf.Abs(ch.pos.y - pp.y) > ReviveRange) continue;
                float d = Combat.Flat(ch.pos - pp).sqrMagnitude;
                if (d < bd) { bd = d; best = ch; }
            }
            return best;
        }

        void UpdateChests(Vector3 pp)
        {
            float t = Time.time;
            foreach (SurvivorsChest ch in run.chests)
                if (!ch.opened && ch.gem != null)
                    ch.gem.localScale = GemScale * (1f + 0.25f * Mathf.Sin(t * 4f + ch.id));
            // F abre o baú mais próximo. Em rede, só com o jogador vivo em jogo; o server
            // segue confirmando custo (NetAskChest) e alcance real.
            if (NetOn)
            {
                if (st != St.Play || paused || player == null || !player.IsAlive) return;
            }
            // F is ignored while a revive prompt, the downed state or an exit is nearby, so a
            // single key press never triggers two actions.
            if (!InputUtil.KeyDown(AVKey.F) || reviveNear || downed || nearExit) return;
            SurvivorsChest near = NearChest(pp);
            if (near == null) return;
            // Custo PROGRESSIVO (cap.) pelos baús JÁ abertos na fase
            int need = run.NextChestCost;
            // Not enough crystals only shows a message; nothing is deducted.
            if (run.crystals < need)
            {
                Fx.Text("Cristais insuficientes", near.pos + Vector3.up * 2.4f,
                    new Color(1f, 0.50f, 0.45f), 0.9f, 1f);
                Sfx.Play(Snd.Click, 0.5f, UltPerHit, 0f);
                return;
            }
            if (NetOn) { NetAskChest(near, need); return; }   // server confirma custo + alcance e abre pra todos
            OpenChest(near, need);
        }

        void OpenChest(SurvivorsChest ch, int cost)
        {
            // Deducts the cost and counts the opened chest. The gear drop is rolled at 40%
            // everywhere except on a network client.
            run.crystals -= cost;
            run.chestsOpened++;
            if (!NetClient && rng.NextDouble() < 0.4)   // NET: drop de relíquia vem do server
                DropGear(ch.pos + Vector3.right * 1.6f, 1);   // às vezes uma relíquia se solta
            CountUp(PrefCntChests, 1);
            ch.opened = true;
            // openT starts the lid animation in UpdateChestAnim.
            ch.openT = Time.unscaledTime;
            StartChestReveal(ch);
        }

        // Tempo parado e mostra o que saiu
        void StartChestReveal(SurvivorsChest ch)
        {
            openingChest = ch;
            chestStart = Time.unscaledTime;
            // The state switches to Chest; offline, time slows to 0.15 and the player gets at
            // least 1.5 seconds of invulnerability while the lid opens.
            menuT = Time.unscaledTime;     // atrasa o auto-escolher durante a animação
            st = St.Chest;
            chestPick = false;
            if (!NetOn) Time.timeScale = 0.15f;   // slow-mo; pausa de verdade quando o prêmio aparece (pausar o MUNDO em multi = tankar a horda)
            if (player != null) player.invuln = Mathf.Max(player.invuln, 1.5f);
            if (ch != null && ch.t != null) CameraRig.I?.FocusOn(ch.t, PulseDelay, 6f); // câmera-protagonista no baú
            // The effects position falls back to the player, and then to the origin, when there is
            // no chest.
            Vector3 pos = ch != null ? ch.pos : player != null ? player.transform.position : Vector3.zero;
            Sfx.Play(Snd.Loot, 0.9f, 0.8f, 0f);
            Sfx.Play(Snd.Creak, UltPerHit, PulseDelay, 0f);
            Fx.Burst(pos + Vector3.up * PulseDelay, ChestGold, 26, 7f, 0.16f, 0.9f, 4f, 1f);
            Fx.Ring(pos, UltPerHit, ChestGold, TalentLevelCap, 9f, 0.2f, 0.25f, UltPerHit);
        }

        void UpdateChestAnim()
        {
            // Unscaled time keeps the lid moving under slow-motion and the full freeze.
            float t = Time.unscaledTime;
            foreach (SurvivorsChest ch in run.chests)
            {
                if (!ch.opened || ch.lid == null || ch.openT < 0f) continue;
                float u = Mathf.Clamp01((t - ch.openT) / 0.55f);
                // Ease-out cubic plus a small sine overshoot. At u = 0.5, eased is 0.875 and the
                // angle is -103.25 - 12 = -115.25; at u = 1, it rests at -118.
                float eased = 1f - (1f - u) * (1f - u) * (1f - u);   // ease-out
                float angle = -118f * eased + Mathf.Sin(u * Mathf.PI) * -12f;
                ch.lid.localRotation = Quaternion.Euler(angle, 0f, 0f);
                // The light beam is destroyed 1.2 seconds after opening and the reference cleared,
                // so it is destroyed only once.
                if (u >= 1f && ch.beam != null && t - ch.openT > 1.2f)
                {
                    Destroy(ch.beam.gameObject);
                    ch.beam = null;
                }
            }
            if (st != St.Chest) return;
            // The reveal fires 0.45 seconds after the start and only once per chest, because
            // revealStart is set past chestStart. Offline, the time scale then drops to 0, which
            // also blocks a repeat.
            if (t - chestStart > 0.45f && Time.timeScale > 0f && revealStart < chestStart)
            {
                Fx.Flash(ChestGold, 0.35f);
                Sfx.Play(Snd.LevelUp, 0.8f, 1.15f, 0f);
                if (!NetOn) Time.timeScale = 0f;
                chestPick = true;
                BuildOffer();
                revealStart = t;
                // If the offer comes back empty, the player is healed to full, gains 10 + 2 × plvl
                // experience, and the chest finishes at once.
                if (offer.Count == 0)   // tudo no máximo: compensa e segue
                {
                    chestPick = false;
                    if (player != null) player.Heal(player.maxHp, true);
                    GainXp(10 + plvl * 2);
                    Fx.Banner("BAÚ ABERTO!", "Tudo no máximo: vida cheia e experiência",
                        ChestGold, 2.4f);
                    FinishChest();
                }
            }
        }
    }
}
