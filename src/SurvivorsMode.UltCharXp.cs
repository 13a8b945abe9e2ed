/*
 * Runs the survivors mode's hit, death and ultimate rules, the full-screen announcement cards, and
 * the per-character XP that persists between runs. PlayerPreHit and PlayerCheatDeath decide
 * whether an incoming blow or a lethal hit goes through. UpdateShield and UpdateUlt run each frame
 * and share the shieldReady/shieldT and ultHitBudget/ultWasReady state with those hooks and with
 * UltOnHit/UltOnKill. BeginCharXp snapshots the character's XP at run start, BankCharXp adds the
 * run's XP to PlayerPrefs, and BuildEndScreen compares the two to draw the level-up timeline.
 * GoDownOnline and ResetRevive set and clear the downed state that most of these methods check
 * first.
 */
using UnityEngine;
using UnityEngine.InputSystem.UI;
using Unity.Netcode;

namespace SelvaNex
{
    /// <summary>
    /// Survivors arena: pick a character, auto-attack swarms of monsters, level up, unlock
    /// characters and earn essence. Builds its own voxel arena + HUD on the existing scene.
    /// </summary>
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ------------ talents: run damage / flow ------------

        // chance to dodge an incoming hit
        bool PlayerPreHit(HitInfo h)
        {
            // With no player the hit is let through untouched. A downed player is held at 1 HP
            // elsewhere, so every further hit is swallowed here.
            if (player == null) return true;
            if (downed) return false;
            Vector3 pp = player.transform.position;
            // Dodge chance is 5% per Esquiva power plus gear and bag dodge, capped at UltPerHit.
            float ch = Mathf.Min(UltPerHit, 0.05f * Pw(SStat.Esquiva) + GearDodge + BagDodge);
            if (ch > 0f && Random.value < ch)
            {
                Fx.Text("ESQUIVA!", pp + Vector3.up * 2.4f, DodgeCol, PulseDelay, 0.8f);
                if (player.model != null) Fx.Afterimage(player.model, DodgeCol, 0.2f, UltPerHit, 0.7f);
                // The short invulnerability uses Max so it never shortens a longer window that is
                // already running.
                player.invuln = Mathf.Max(player.invuln, 0.12f);
                Sfx.Play(Snd.Dash, 0.35f, 1.7f, 0.06f);
                // Returning false marks the hit as fully absorbed. Returning true lets it land.
                return false;
            }
            // The shield is only tried after the dodge roll fails, so a dodged hit never spends
            // the charge. Clearing shieldReady starts the ShieldCd countdown in UpdateShield.
            if (Lv(SStat.Escudo) > 0 && shieldReady)
            {
                shieldReady = false; shieldT = ShieldCd;
                Fx.Text("BLOQUEIO!", pp + Vector3.up * 2.4f, ShieldCol, PulseDelay, 0.8f);
                Fx.Burst(pp + Vector3.up * 1.2f, ShieldCol, 14, 6f, 0.10f, 0.4f, 0f, UltPerHit, null);
                Fx.Ring(pp + Vector3.up * PulseDelay, 0.5f, ShieldCol, 16, 6f, 0f, 0.2f, 0.3f);
                Sfx.Play(Snd.Counter, 0.5f, 1.30f, 0.06f);
                player.invuln = Mathf.Max(player.invuln, 0.25f);
                return false;
            }
            // Thorns — reflect damage to the attacker
            float th = Pw(SStat.Espinhos) + GearThorns;
            // Thorns only trigger when the hit is not dodged or blocked.
            if (th > 0f)
            {
                // true attacker, else (online client) the nearest enemy in melee
                Fighter t = (h.attacker != null && h.attacker.isMonster && h.attacker.IsAlive)
                            ? h.attacker : (NetClient ? Combat.NearestEnemy(player, 3.5f) : null);
                // No target is possible, for example offline when the hit has no live monster
                // attacker. In that case the thorn damage is skipped but the hit still lands.
                if (t != null)
                {
                    // thorns do 50% of the blow taken (+6 base so a shot still bites)
                    float thDmg = Mathf.Max(h.damage, 6f) * 0.5f * th
                                * (1f + 0.05f * (MapTier * 3 + stageLevel)) * player.damageMult;
                    t.TakeTrueDamage(thDmg, player, ThornCol, true);
                    // The spark effect is gated by HitFxBudget, but the damage is dealt
                    // regardless.
                    if (HitFxBudget())
                        Fx.Sparks(t.transform.position + Vector3.up, Combat.Flat(t.transform.position - pp).normalized, ThornCol, 6, 9f, 0.7f, 0.25f);
                }
            }
            // Returning true means the hit proceeds normally.
            return true;
        }

        // SegundaChance — at 0 HP, revive at 50% (once per level). Online: otherwise you go
        // down and a teammate can still revive you.
        bool PlayerCheatDeath()
        {
            // Returning false lets the death happen. While a down is expiring, the player is
            // allowed to die for real.
            if (player == null || downExpiring) return false;

            // ja caido: segura em 1 de vida enquanto espera o resgate
            bool reviveOngoing = downed;
            if (reviveOngoing)
            {
                // Already downed: HP is pinned at 1 and true is returned, so the lethal hit never
                // kills while waiting for a teammate.
                player.hp = 1;
                return true;
            }

            // Remaining revives are the SegundaChance level minus the charges used this run.
            // Example: level 2 with one used leaves 1.
            int secondChance = Lv(SStat.SegundaChance) - secondUsed;
            if (secondChance <= 0)
            {
                // Online, during a run and not as a ghost, running out of revives turns death into
                // the downed state instead of a real death.
                if (NetOn && InRunState && st != St.Ghost) { GoDownOnline(); return true; }
                return false;
            }
            secondUsed++;
            Vector3 pp = player.transform.position;
            player.hp = player.maxHp * 0.5f;
            // The invulnerability window uses Max so a longer existing window is kept.
            player.invuln = Mathf.Max(player.invuln, ReviveRange);
            // The radial hit deals only 1 damage but stuns and pushes enemies within 6 units,
            // clearing space around the revived player.
            Combat.Radial(player, pp, 6f, new HitInfo { attacker = player, damage = 1f, stun = UltPerHit, fxColor = SecondCol }, 16f, null);
            Fx.Pillar(pp, SecondCol, 12f, 1.6f, 0.8f);
            Fx.Ring(pp, 0.5f, SecondCol, TalentLevelCap, 10f, 0.15f, 0.3f, 0.5f);
            Fx.Banner("SEGUNDA CHANCE!", "Você voltou com metade da vida", SecondCol, 2.4f);
            Sfx.Play(Snd.Heal, 0.9f, PulseDelay, 0f);
            return true;
        }

        // Escudo — visual ring around the player; recharges after a cooldown when a hit ends it
        void UpdateShield(float dt)
        {
            // The shield is active only with the Escudo talent and a living, non-ghost, non-downed
            // player. Otherwise the cooldown stops ticking.
            bool on = Lv(SStat.Escudo) > 0 && player != null && player.IsAlive && st != St.Ghost && !downed;
            if (on && !shieldReady)
            {
                shieldT -= dt;
                // The recharge ring plays once, on the frame the cooldown reaches zero.
                if (shieldT <= 0f) { shieldReady = true; Fx.Ring(player.transform.position + Vector3.up * PulseDelay, 0.3f, ShieldCol, 12, 3f, 0f, 0.14f, 0.3f); }
            }
            bool show = on && shieldReady;
            // The visual is built lazily on first need and then only toggled, not rebuilt.
            if (show && shieldVis == null && root != null)
            {
                shieldVis = VoxelFactory.Pivot(root, Vector3.zero, "Escudo");
                for (int k = 0; k < 6; k++)
                {
                    // Six plates at 60° steps (k*π/3) on a 0.62 radius form a hexagon, each
                    // rotated to face outward.
                    float a = k * Mathf.PI / 3f;
                    GameObject pl = VoxelFactory.Cube(shieldVis, new Vector3(Mathf.Cos(a) * 0.62f, 0f, Mathf.Sin(a) * 0.62f), new Vector3(0.12f, 0.12f, 0.025f), ShieldCol, true, false, false, "v");
                    pl.transform.localRotation = Quaternion.LookRotation(new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)));
                }
            }
            // Until the visual exists there is nothing to position or hide.
            if (shieldVis == null) return;
            // Checking activeSelf first avoids calling SetActive every frame.
            if (shieldVis.gameObject.activeSelf != show) shieldVis.gameObject.SetActive(show);
            if (!show) return;
            // The ring bobs ±0.04 around 1.15 above the player and spins about the Y axis over
            // time.
            shieldVis.position = player.transform.position + Vector3.up * (1.15f + Mathf.Sin(Time.time * 2.4f) * 0.04f);
            shieldVis.rotation = Quaternion.Euler(0f, Time.time * CopaSea, 0f);
        }

        // ---------- ULTIMATE (R): cargas do medidor ----------
        bool UltUsable      => player != null && player.weapon != null && !player.weapon.RIsSkill;
        /// <summary>
        /// Charge is ignored while the ult is locked or already firing, so an active ultimate
        /// cannot refill itself. Gains are scaled by talUltCharge and capped at 100.
        /// </summary>
        void AddUltS(float amt)
        {
            if (!UltUsable || player.UltLocked || player.weapon.Ulting) return;
            player.ult = Mathf.Min(100f, player.ult + amt * talUltCharge);
        }
        void UpdateUlt(float dt)   // aviso quando a ult fica pronta
        {
            // The budget does not refill while the player is dead, downed, a ghost or using a
            // weapon whose R is a skill.
            if (player == null || !player.IsAlive || downed || st == St.Ghost || !UltUsable) return;
            // budget de hits refila continuamente, com teto de 5
            ultHitBudget = Mathf.Min(5f, ultHitBudget + UltHitRefill * dt);
            bool ready = player.UltReady;
            // Edge detection: the cue fires only on the frame the ult turns ready, not every frame
            // it stays ready.
            if (ready && !ultWasReady)
            {
                ultReadyT = Time.unscaledTime;
                Vector3 pp = player.transform.position;
                Sfx.Play(Snd.Rune, 0.7f, 1.25f, 0f);
                Sfx.Play(Snd.Blink, 0.5f, 1.5f, 0f);
                Fx.Pillar(pp, Gui.Accent, 5f, UltPerHit, 0.45f);
                Fx.Text("ULTIMATE PRONTA!  [R]", pp + Vector3.up * 2.9f, Gui.Accent, 1.2f, 1.4f);
            }
            ultWasReady = ready;
        }

        // chamado quando o player causa dano: a carga por hit sai do budget de hits
        void UltOnHit()
        {
            if (player == null || downed) return;
            // Each hit takes at most UltPerHit from the budget. Example: with 0.3 left and
            // UltPerHit larger, the hit yields 0.3 and drains the budget to 0.
            float amt = Mathf.Min(ultHitBudget, UltPerHit);
            if (amt <= 0f) return;
            ultHitBudget -= amt;
            AddUltS(amt);
        }

        // chamado quando o player MATA um inimigo: boss e elite dropam carga de ULT bonus.
        void UltOnKill(Fighter victim)
        {
            if (victim == null) return;
            // A boss, whether flagged or matched as the current boss, grants UltKillBoss. Elites
            // grant 6. Other kills grant no bonus.
            if (victim.isBoss || victim == boss)                AddUltS(UltKillBoss);
            else if (victim.monsterDef != null && victim.monsterDef.elite) AddUltS(6f);
        }

        // ----------------- complete overlays: stage announce / boss / characters / rewards -----------------
        void ShowStageIntro(string top)
        {
            // introT is read by DrawStageIntro as the start of the card's fade timeline.
            introT = Time.unscaledTime;
            introTop = top;
            introTitle = PhaseName.ToUpperInvariant();
            // stageLevel is zero-based, so level 0 is shown as "Nível 1 de 3".
            introSub = "Nível " + (stageLevel + 1) + " de 3";
            introCol = PhaseColor;
            introLevel = stageLevel;
            Sfx.Play(Snd.Gong, 0.35f, 1.15f, 0f);
        }

        /// <summary>
        /// The card reuses the stage-intro fields. A positive delay puts introT in the future, so
        /// DrawStageIntro skips it until then. The gong only plays for immediate cards.
        /// </summary>
        void ShowCard(string title, string sub, Color c, float delay = 0f)
        {
            introT = Time.unscaledTime + Mathf.Max(0f, delay);
            introTop = null;
            introTitle = title;
            introSub = sub;
            introCol = c;
            // introLevel -1 tells DrawStageIntro to hide the phase icons and the progress pips.
            introLevel = -1;
            if (delay <= 0f) Sfx.Play(Snd.Gong, 0.35f, 0.9f, 0f);
        }

        /// <summary>
        /// Draws two mirrored bars of ten segments, each half/10 wide, starting 16 px either side
        /// of cx and fading out toward the ends, with a gold diamond and a white inner diamond at
        /// the centre.
        /// </summary>
        static void OrnateRule(float cx, float cy, float half, float alpha, Color gold)
        {
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 10; i++)
                {
                    float x = cx + side * (16f + half * i / 10f);
                    Gui.Rect(new Rect(side > 0 ? x : x - half / 10f, cy, half / 10f + 0.5f, 1.5f),
                             new Color(gold.r, gold.g, gold.b, 0.8f * alpha * (1f - i / 10f)));
                }
            Diamond(new Vector2(cx, cy + 0.75f), 9f, new Color(gold.r, gold.g, gold.b, alpha));
            Diamond(new Vector2(cx, cy + 0.75f), 4f, new Color(1f, 1f, 1f, alpha));
        }

        void DrawStageIntro()
        {
            // e is measured in unscaled time, so the card still animates while gameplay time is
            // paused or slowed.
            float e = Time.unscaledTime - introT;
            if (e < 0f || e > IntroDur) return;
            // Alpha fades in over the first 1/3 second and out over the last 1/2 second before
            // IntroDur.
            float a = Mathf.Clamp01(e * 3f) * Mathf.Clamp01((IntroDur - e) * 2f);
            // The panel starts 40 px higher and eases down to its resting place.
            float slide = (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(e * ReviveRange))) * -40f;
            float w = Gui.W, cy = Gui.H * 0.30f + slide;
            Color c = introCol;

            Rect panel = new Rect(w / 2f - 430f, cy - 78f, 860f, 168f);
            Gui.RadialGlow(new Rect(panel.x - 140f, panel.y - 80f, panel.width + 280f, panel.height + 160f),
                new Color(0f, 0f, 0f, 0.55f * a));
            Gui.RoundRect(panel, new Color(AuraMovePerTier, AuraDmgPerTier, 0.07f, 0.62f * a), CamDistMax);
            Gui.RoundFrame(panel, new Color(HudGold.r, HudGold.g, HudGold.b, .65f * a), 1.5f, CamDistMax);
            Gui.RoundFrame(new Rect(panel.x + 6f, panel.y + 6f, panel.width - 12f, panel.height - 12f),
                new Color(c.r, c.g, c.b, .25f * a), 1f, 14f);
            Diamond(new Vector2(panel.x, panel.center.y), 9f, new Color(HudGold.r, HudGold.g, HudGold.b, a));
            Diamond(new Vector2(panel.xMax, panel.center.y), 9f, new Color(HudGold.r, HudGold.g, HudGold.b, a));
            Gui.WaveSheen(new Rect(panel.x + 8f, panel.y + 8f, panel.width - 16f, panel.height - 16f),
                new Color(c.r, c.g, c.b, .08f * a), .25f, 260f, 0f);

            if (!string.IsNullOrEmpty(introTop))
                Gui.Text(new Rect(0f, panel.y + 12f, w, 24f), introTop, 16, new Color(HudGold.r, HudGold.g, HudGold.b, a),
                    TextAnchor.MiddleCenter, 1);
            // Phase icons appear only on stage announcements, not on generic cards.
            if (introLevel >= 0)
            {
                Icon(new Rect(panel.x + 54f, cy - 30f, 40f, 40f), PhaseIcon, new Color(c.r, c.g, c.b, a));
                Icon(new Rect(panel.xMax - 94f, cy - 30f, 40f, 40f), PhaseIcon, new Color(c.r, c.g, c.b, a));
            }
            Titles.VoxelText(new Rect(0f, cy - 42f, w, 64f), introTitle, 52, c, a, 3, TextAnchor.MiddleCenter, false);
            OrnateRule(w / 2f, cy + 30f, 280f, a, HudGold);
            Gui.Text(new Rect(0f, cy + 38f, w, 30f), introSub, 22, new Color(1f, 1f, 1f, 0.9f * a), TextAnchor.MiddleCenter, 2);
            // Three pips mark the stages. Those up to and including introLevel are filled.
            // Example: introLevel 1 fills the first two.
            if (introLevel >= 0)
                for (int i = 0; i < 3; i++)
                    Gui.RoundRect(new Rect(w / 2f - 28f + i * 22f, cy + 72f, 12f, 12f),
                        i <= introLevel ? new Color(c.r, c.g, c.b, a) : new Color(1f, 1f, 1f, .18f * a), 6f);
        }

        void DrawBossIntro()
        {
            float now = Time.unscaledTime;
            // A new live boss, compared by reference with the last one announced, restarts the
            // banner. This way each boss is announced once.
            if (boss != null && boss.IsAlive && boss != bossIntroFor)
            {
                bossIntroFor = boss; bossIntroT = now; bossIntroName = boss.displayName ?? "";
            }
            float e = now - bossIntroT;
            // Outside its window the boss intro draws nothing. BossIntroDur bounds the whole
            // effect.
            if (e < 0f || e > BossIntroDur) return;
            float a = Mathf.Clamp01(e * 4f) * Mathf.Clamp01((BossIntroDur - e) * 2f);
            float w = Gui.W, h = Gui.H;
            // pulse oscillates 0..1 and makes the red screen border throb.
            float pulse = 0.5f + 0.5f * Mathf.Sin(e * 7f);
            Color red = new Color(0.8f, 0.05f, 0.05f, (0.18f + 0.12f * pulse) * a);
            Gui.Rect(new Rect(0f, 0f, w, 40f), red);
            Gui.Rect(new Rect(0f, h - 40f, w, 40f), red);
            Gui.Rect(new Rect(0f, 40f, 40f, h - 80f), red);
            Gui.Rect(new Rect(w - 40f, 40f, 40f, h - 80f), red);

            // The title starts 1.36× larger at e = 0 and shrinks linearly to normal size by e =
            // 0.3 seconds.
            float s = 1f + Mathf.Max(0f, 0.3f - e) * 1.2f;
            float cy = h * 0.34f;
            Color gold = new Color(1f, 0.35f, 0.3f);
            Rect panel = new Rect(w / 2f - 400f, cy - 62f, 800f, 132f);
            Gui.RadialGlow(new Rect(panel.x - 120f, panel.y - CopaSea, panel.width + 240f, panel.height + 140f),
                new Color(0.15f, 0f, 0f, UltPerHit * a));
            Gui.RoundRect(panel, new Color(0.06f, 0.01f, AuraMovePerTier, 0.66f * a), CamDistMax);
            Gui.RoundFrame(panel, new Color(gold.r, gold.g, gold.b, 0.8f * a), 1.8f, CamDistMax);
            Diamond(new Vector2(panel.x, panel.center.y), 9f, new Color(gold.r, gold.g, gold.b, a));
            Diamond(new Vector2(panel.xMax, panel.center.y), 9f, new Color(gold.r, gold.g, gold.b, a));
            Icon(new Rect(panel.x + 40f, cy - 30f, 44f, 44f), "skull", new Color(1f, 0.7f, 0.65f, a));
            Icon(new Rect(panel.xMax - 84f, cy - 30f, 44f, 44f), "skull", new Color(1f, 0.7f, 0.65f, a));
            Titles.VoxelText(new Rect(0f, cy - 44f, w, 60f), "O CHEFE DESPERTOU", Gui.QSize(Mathf.RoundToInt(44f * s)), gold, a, 3, TextAnchor.MiddleCenter, false);
            OrnateRule(w / 2f, cy + 22f, 250f, a, gold);
            Gui.Text(new Rect(0f, cy + 30f, w, 32f), bossIntroName, 24, new Color(1f, 0.85f, 0.8f, a), TextAnchor.MiddleCenter, 2);
        }

        // ---- characters: persistent levels stored in the machine (PlayerPrefs) ----
        static int CharXpNeed(int lv) { return 300 + 150 * (Mathf.Max(1, lv) - 1); }
        static int CharLevelOf(int xp, out float frac, out int into, out int need)
        {
            int lv = 1; xp = Mathf.Max(0, xp);
            // Spends XP level by level. Example: 800 XP pays 300 (lv2, 500 left), then 450 (lv3,
            // 50 left), then stops because 50 < 600, assuming CharMaxLevel is above 3. Result:
            // level 3, into 50, frac ≈ 0.083.
            while (lv < CharMaxLevel && xp >= CharXpNeed(lv)) { xp -= CharXpNeed(lv); lv++; }
            need = CharXpNeed(lv);
            // At the max level the bar is shown full: into equals need and frac is 1.
            into = lv >= CharMaxLevel ? need : xp;
            frac = lv >= CharMaxLevel ? 1f : Mathf.Clamp01((float)xp / need);
            return lv;
        }
        int CharXp(int i)
        {
            // XP is keyed by the character id, not the index. An out-of-range index or a negative
            // stored value reads as 0.
            return i >= 0 && i < Chars.Length ? Mathf.Max(0, PlayerPrefs.GetInt(PrefCharXp + Chars[i].id, 0)) : 0;
        }
        public int CharLevel(int i)
        {
            float f; int into, need;
            return CharLevelOf(CharXp(i), out f, out into, out need);
        }
        // cached (recomputing loops the XP curve) — refreshed every 2 seconds
        int CharLevelCached(int i)
        {
            // The cache is rebuilt when missing, when the roster size changes, or when it is older
            // than 2 seconds. BankCharXp forces a rebuild by backdating lvCacheAt.
            if (lvCache == null || lvCache.Length != Chars.Length || Time.unscaledTime - lvCacheAt > 2f)
            {
                lvCacheAt = Time.unscaledTime;
                if (lvCache == null || lvCache.Length != Chars.Length) lvCache = new int[Chars.Length];
                for (int k = 0; k < Chars.Length; k++) lvCache[k] = CharLevel(k);
            }
            // An out-of-range index falls back to level 1.
            return i >= 0 && i < lvCache.Length ? lvCache[i] : 1;
        }
        /// <summary>
        /// Character XP is the score divided by 20, using integer division. Example: a 12345 score
        /// gives 617. lastScore is used when set, otherwise the live score.
        /// </summary>
        int RunCharXp() { return Mathf.Max(0, (lastScore > 0 ? lastScore : ComputeScore()) / 20); }

        void BeginCharXp()  // at run start: remember the character's level before this run
        {
            // The start XP snapshot is what the end screen's level timeline animates from.
            cxpChar = charIndex;
            cxpStart = CharXp(charIndex);
            cxpBanked = 0;
            runUnlocks.Clear();
            // Resetting these lets the next end screen rebuild right away instead of waiting out
            // its throttle.
            endScreen.shownAt = -1f; endBuiltAt = -9f;
        }

        void BankCharXp()   // write run XP into the character's persistent level (idempotent)
        {
            if (player == null || cxpChar < 0 || cxpChar >= Chars.Length) return;
            // Runs that are still going and shorter than 60 seconds bank nothing. A death or
            // victory banks at any length.
            if (st != St.Dead && st != St.Victory && runClock < 60f) return;   // sub-minute aborts earn nothing
            int total = RunCharXp();
            // Only the difference from what was already banked is written, so repeated calls never
            // double-count. Example: banking 500, then later 600, adds 500 and then 100.
            int gain = total - cxpBanked;
            if (gain <= 0) return;
            cxpBanked = total;
            PlayerPrefs.SetInt(PrefCharXp + Chars[cxpChar].id, CharXp(cxpChar) + gain);
            PlayerPrefs.Save();
            // Backdating the cache time makes CharLevelCached pick up the new level on its next
            // call.
            lvCacheAt = -9f;
        }

        void BuildEndScreen(bool win)
        {
            // Rebuilding is throttled to once per half second, although it is called from every
            // draw frame.
            if (Time.unscaledTime - endBuiltAt < 0.5f) return;
            endBuiltAt = Time.unscaledTime;
            ResultsScreen es = endScreen;
            es.Clear();
            es.outcome = win ? 1 : 0;
            es.title = win ? "VITÓRIA" : (NetOn ? "O GRUPO CAIU" : "VOCÊ CAIU");
            es.mode = NetOn ? ModeTitle + "  •  ONLINE" : ModeTitle;
            es.sub = StageText() + "   •   " + Clock(runClock);
            // TrackDamage runs first so runDmg includes the latest interval before totals and
            // percentages are computed.
            TrackDamage();                       // last interval, before we read run damage
            if (lastScore <= 0) lastScore = ComputeScore();

            es.rowsTitle = NetOn ? "JOGADORES" : "JOGADOR";
            es.cols = NetOn ? new[] { "DANO", "% DO GRUPO" } : new[] { "DANO", "ABATES" };
            if (string.IsNullOrEmpty(myRankName)) myRankName = BravanixMode.LoadName();
            float total = runDmg;
            // The group total counts only mates who joined, and is used for each "% DO GRUPO"
            // value.
            foreach (SMate m in mates.Values) if (m.joined) total += m.dmg;
            ResultsScreen.Row me = new ResultsScreen.Row { name = string.IsNullOrEmpty(myRankName) ? "Você" : myRankName };
            me.sub = Char.name + "  •  nível " + CharLevel(charIndex);
            me.color = Char.color;
            me.portrait = HeadPortraits.Get(PortraitId(charIndex), Char.Look);
            me.sort = runDmg; me.me = true;
            me.vals = NetOn ? new[] { ResultsScreen.Short(runDmg), Pct(runDmg, total) }
                            : new[] { ResultsScreen.Short(runDmg), myKills.ToString("N0") };
            es.rows.Add(me);
            foreach (SMate m in mates.Values)
            {
                if (!m.joined) continue;
                int ci = Mathf.Clamp(m.ch, 0, Chars.Length - 1);
                SurvivorsCharacter ch = Chars[ci];
                es.rows.Add(new ResultsScreen.Row
                {
                    name = m.name ?? "?", sub = ch.name, color = ch.color, portrait = HeadPortraits.Get(PortraitId(ci), ch.Look),
                    vals = new[] { ResultsScreen.Short(m.dmg), Pct(m.dmg, total) }, sort = m.dmg
                });
            }
            // MVP is only marked when there are at least two rows and the top damage is positive.
            // A tie keeps the first row found, which is the local player.
            if (es.rows.Count > 1)
            {
                ResultsScreen.Row best = null;
                foreach (ResultsScreen.Row r in es.rows) if (best == null || r.sort > best.sort) best = r;
                if (best != null && best.sort > 0f) best.mvp = true;
            }

            // A win, a concluded run or endless mode counts all 3 stages. Otherwise the count is
            // the current stage plus one if its boss fell, kept within 0..3.
            int stagesWon = win || concluded || endless ? 3
                : Mathf.Clamp(stageLevel + (bossDown ? 1 : 0), 0, 3);
            es.AddStat("skull", "Inimigos derrotados", myKills.ToString("N0"), new Color(1f, 0.88f, 0.84f));
            es.AddStat("crown", "Etapas vencidas", stagesWon + " / 3", new Color(0.65f, 0.88f, 1f));
            if (endless)
                es.AddStat("portal", "Tier do Além", "+" + endlessTier, new Color(0.85f, 0.65f, 1f));
            es.AddStat("clock", "Tempo sobrevivido", Clock(runClock));
            es.AddStat("chest", "Baús abertos", run.chestsOpened.ToString(), ChestGold);
            es.AddStat("flame", "Maior combo", comboBest.ToString(), new Color(1f, 0.62f, 0.3f));

            es.totalLabel = "Total de pontos:";
            es.totalValue = lastScore.ToString("N0");
            int ess = essRun > 0 ? essRun : RunEssence();
            // Same gate as BankCharXp, so rewards are only listed when XP was actually bankable.
            bool earned = st == St.Dead || st == St.Victory || runClock >= 60f;
            if (earned)
            {
                es.AddReward("star", EssenceCol, "+" + ess, "Essência Astral (Forja)");
                es.AddReward("crown", new Color(0.55f, 1f, 0.65f), "+" + RunCharXp().ToString("N0"), "XP do personagem");
            }
            if (newMapUnlocked > 0 && newMapUnlocked < MapCount)
                es.AddReward("portal", MapColors[newMapUnlocked], "", "Mapa liberado: " + MapNames[newMapUnlocked]);
            foreach (SurvivorsCharacter c in runUnlocks)
                es.AddReward(HeadPortraits.Get(PortraitId(System.Array.IndexOf(Chars, c)), c.Look), c.color, "",
                    "Personagem liberado: " + c.name);
            es.rewardsEmpty = "Jogue pelo menos 1 minuto para ganhar recompensas";
            es.rewardsNote = "Os pontos viram XP do personagem e Essência Astral para a Forja.";
            // level-up timeline: this character's bar filling from its level before the run to now
            if (earned && cxpChar >= 0)
            {
                es.showLevel = true;
                es.levelFrom = CharLevelOf(cxpStart, out es.xpFracFrom, out int _from, out int _need);
                int total2 = cxpStart + Mathf.Max(cxpBanked, RunCharXp());
                es.level = CharLevelOf(total2, out es.xpFrac, out int into2, out int need2);
                es.levelName = Chars[Mathf.Clamp(cxpChar, 0, Chars.Length - 1)].name;
                es.xpGain = RunCharXp();
                es.xpText = es.level >= CharMaxLevel ? "nível máximo" : into2.ToString("N0") + " / " + need2.ToString("N0") + " XP";
                // Only levels up to TalentLevelCap give talent points, and levels beyond it give
                // mastery. For a cap C, going from level C-2 to C+2 yields 2 talent points and 2
                // mastery levels.
                int tGain = Mathf.Min(es.level, TalentLevelCap) - Mathf.Min(es.levelFrom, TalentLevelCap);
                if (tGain > 0) es.AddReward("rune", new Color(1f, 0.85f, 0.4f), "+" + tGain, "Pontos de talento (aba TALENTOS)");
                int mGain = Mathf.Max(0, es.level - TalentLevelCap) - Mathf.Max(0, es.levelFrom - TalentLevelCap);
                if (mGain > 0) es.AddReward("crown", new Color(1f, UltPerHit, 0.9f), "+" + mGain, "Maestria (+1% de dano por nível)");
            }
        }

        static string Pct(float v, float total)
        {
            // Example: 250 of 1000 gives "25%". A zero group total shows a dash instead of
            // dividing by zero.
            return total > 0f ? (Mathf.RoundToInt(v / total * 100f) + "%") : "—";
        }

        void DrawEndScreen(bool win)    // solo end: ranking, rematch, change char, back
        {
            BuildEndScreen(win);
            Rect panel = endScreen.Draw();
            // Returning right after RANKING skips the other buttons for this frame.
            if (Gui.MenuButton(ResultsScreen.Btn(panel, 0, 4, MiniSize, 16f), "RANKING", "book"))
            { rankOpen = true; return; }
            // The else-if chain makes sure at most one action runs per frame.
            if (Gui.Button(ResultsScreen.Btn(panel, 1, 4, MiniSize, 16f), "JOGAR DE NOVO", Gui.Accent, 19)) StartRun(charIndex);
            else if (Gui.Button(ResultsScreen.Btn(panel, 2, 4, MiniSize, 16f), "TROCAR PERSONAGEM", Gui.PanelLight, 16)) { ClearRun(); st = St.Select; ResetSelectCamera(); }
            else if (Gui.Button(ResultsScreen.Btn(panel, 3, 4, MiniSize, 16f), "VOLTAR AO MENU", Gui.PanelLight, 16)) Exit();
        }

        void DrawOnlineEndScreen(bool win)   // online end: the whole party, host keeps the elevator
        {
            BuildEndScreen(win);
            Rect panel = endScreen.Draw();
            if (Gui.MenuButton(ResultsScreen.Btn(panel, 0, 3, 220f, 16f), "RANKING", "book"))
            { rankOpen = true; return; }
            // Only the host can send the party back to the lobby or close the room. Clients see a
            // waiting placard in that slot and can only leave.
            if (NetHost)
            {
                if (Gui.Button(ResultsScreen.Btn(panel, 1, 3, 220f, 16f), "VOLTAR AO LOBBY", Gui.Accent, 19)) HostBackToLobby();
                else if (Gui.Button(ResultsScreen.Btn(panel, 2, 3, 220f, 16f), "FECHAR A SALA", Gui.PanelLight, 16)) NetLeaveToRooms("");
            }
            else
            {
                Rect placard = ResultsScreen.Btn(panel, 1, 3, 220f, 16f);
                Gui.RoundRect(placard, new Color(0.04f, 0.05f, 0.09f, .75f), 10f);
                Gui.TextFit(new Rect(placard.x + 8f, placard.y, placard.width - 16f, placard.height), "Esperando o host...", 16, NetBlue);
                if (Gui.Button(ResultsScreen.Btn(panel, 2, 3, 220f, 16f), "SAIR DA SALA", Gui.PanelLight, 16)) NetLeaveToRooms("");
            }
        }

        void ResetRevive()
        {
            // Clears every downed and revive flag together with the down records, so no revive
            // state carries into a new run.
            downed = false;
            downExpiring = false;
            holding = false;
            reviveNear = false;
            downs.Clear();
            downsWasSent = false;
        }

        void GoDownOnline()
        {
            downed = true;            // dead in THIS run; play continues with the teammates
            holding = false;
            player.hp = 1;
            // A huge invulnerability value keeps the downed player from taking damage.
            // PlayerCheatDeath also pins HP at 1.
            player.invuln = 9999f;
            player.ClearPose();
            // Casts down up to 40 units, ignoring triggers, so the downed body rests on the ground
            // instead of hanging in the air.
            if (Physics.Raycast(player.transform.position + Vector3.up * 0.4f, Vector3.down, out RaycastHit gd, 40f,
                ~0, QueryTriggerInteraction.Ignore))
                player.Teleport(gd.point + Vector3.up * 0.05f);
            player.sitting = true;
            // Leaving a chest choice while going down would lose the pending reward, so it is
            // counted to be granted later.
            if (st == St.Chest) pendingChestRewards++;   // down mid-chest could strand the next open
            // Closes level-up and chest menus so the game keeps running for the teammates.
            if (st == St.LevelUp || st == St.Chest) { st = St.Play; shrinePick = false; }
            chestPick = false; openingChest = null; magnetAll = false;
            Fx.Burst(player.transform.position + Vector3.up, DownRed, 16, 6f, 0.12f, UltPerHit, 14f, UltPerHit, null);
            Fx.Banner("VOCÊ CAIU!", "Um aliado pode te reanimar segurando F perto de você", DownRed, 3f);
            Sfx.Play(Snd.HeavyHit, 0.7f, 0.7f, 0.06f);
            Vector3 d = player.transform.position;
            if (NetHost)
            {
                // The host records its own down directly. A client sends an MRevive message with
                // its x/z position to the host instead. Both also add a local entry for themselves
                // in downs.
                HostSetDown(myNetId);
                if (!downs.ContainsKey(myNetId)) downs[myNetId] = new DownInfo();
            }
            else
            {
                float x = d.x, z = d.z;
                NetToHost(MRevive, RoomService.Build(w => { w.Write((byte)1); w.Write(x); w.Write(z); }), NetworkDelivery.ReliableFragmentedSequenced);
                if (!downs.ContainsKey(myNetId)) downs[myNetId] = new DownInfo();
            }
        }
    }
}
