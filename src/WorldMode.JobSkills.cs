/*
 * Runs the class-lineage layer of the world mode: GM chat commands that switch it on, restore a
 * backup, set the class or the class level, plus the shield slot, the nine-key skill bar with its
 * picker, the class buff coroutines and the per-class skill tree storage. Commands and bar clicks
 * change fields on Save, then call JobRefresh, JobRebuildHands or WorldSave.Save so the player and
 * the save file follow. Buff casts go JobBarCast, then JobUse, then one of three coroutines, and
 * share the jobBuffCd timers that JobTick counts down each frame. Tree levels sit in one flat
 * Save.jobSkill array with 16 slots per class. Most methods dereference player or player.weapon,
 * so they return early or skip work while either is null.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Returns true when the chat line was one of the lineage commands, even if it was refused,
        /// so the caller should stop parsing it; false means the line belongs to some other
        /// handler.
        /// </summary>
        bool JobCommand(string lower)
        {
            // Offline play counts as GM, so every test command works in single player.
            bool gm = WorldNet.IsGM || !WorldNet.Online;
            if (lower == "/linhagens" || lower == "/linhagem")
            {
                if (!gm) { AddChat("Sistema", "Comando de teste das linhagens (só GM).", Gui.Electric); return true; }
                // Toggles the whole system; when it is switched off, a lineage weapon is swapped
                // for the first owned weapon in WeaponRegistry.ClassicAll, and if none is owned
                // the weapon stays as it is.
                Jobs.Enabled = !Jobs.Enabled;
                if (!Jobs.Enabled && !WeaponRegistry.IsClassic(Save.weapon))
                    foreach (int c in WeaponRegistry.ClassicAll)
                        if (Save.OwnsWeapon(c)) { Save.weapon = c; break; }
                EnsureJob();
                JobRefresh();
                AddChat("Linhagens", Jobs.Enabled
                    ? "LIGADAS. Você é " + Jobs.Name(Save.job, Save.look != null && Save.look.gender == 1) + ". Tab entre 3 armas da classe, mão esquerda para escudo. /linhagens desliga  •  /linhagens voltar restaura o save de antes."
                    : "DESLIGADAS: o jogo voltou ao sistema de 3 armas. (A cópia do save de antes continua guardada: /linhagens voltar)", JobGold);
                return true;
            }
            // Exact matches only, so this check cannot collide with the plain "/linhagens" check
            // above.
            if (lower == "/linhagens voltar" || lower == "/linhagem voltar")
            {
                if (!gm) { AddChat("Sistema", "Comando de teste das linhagens (só GM).", Gui.Electric); return true; }
                // The system is disabled whether or not a backup exists under JobBackupTag.
                Jobs.Enabled = false;
                if (WorldSave.RestoreBackup(JobBackupTag))
                    AddChat("Linhagens", "Save de antes das linhagens restaurado e sistema desligado. Volte ao menu e entre de novo no personagem.", JobGold);
                else
                    AddChat("Linhagens", "Não há cópia guardada deste personagem.", JobGold);
                return true;
            }
            if (lower.StartsWith("/nivelclasse"))
            {
                if (!gm || !JobMode)
                {
                    AddChat("Linhagens", "Teste (GM): /nivelclasse 10", JobGold);
                    return true;
                }
                // "/nivelclasse" is 12 characters, so the rest is the number; a failed parse
                // leaves lv at 0, which the clamp raises to 1, and "/nivelclasse 10" gives 10
                // unless the class cap is lower.
                int.TryParse(lower.Substring(12).Trim(), out int lv);
                Save.jobLevel = Mathf.Clamp(lv, 1, Jobs.MaxJobLevel(Save.job));
                // Only the level is forced here; tree points already spent are not refunded.
                Save.jobXp = 0;
                AddChat("Linhagens", "Nível de classe: " + Save.jobLevel + "  •  pontos na árvore (K): " + JobFreePoints(), JobGold);
                WorldSave.Save();
                return true;
            }
            if (lower.StartsWith("/classe"))
            {
                if (!gm) { AddChat("Sistema", "Comando de teste das linhagens (só GM).", Gui.Electric); return true; }
                if (!JobMode)
                {
                    AddChat("Linhagens", "Ligue as linhagens primeiro: /linhagens", JobGold);
                    return true;
                }
                // "/classe" is 7 characters; a bare "/classe" yields an empty word, which matches
                // no prefix and falls through to the usage message.
                string w = lower.Length > 7 ? lower.Substring(7).Trim() : "";
                // Prefix matching, so "/classe mago" and "/classe mag" both pick class 2; word
                // order matters only in that the first matching prefix wins.
                int job =
                    w.StartsWith("guerr") ? 1 :
                    w.StartsWith("mag") ? 2 :
                    w.StartsWith("disc") ? 3 :
                    w.StartsWith("lad") ? 4 :
                    w.StartsWith("arq") ? 5 :
                    w.StartsWith("art") ? 6 :
                    w.StartsWith("viaj") ? 0 : -1;
                if (job < 0)
                {
                    AddChat("Linhagens", "Use: /classe guerreiro • mago • discipulo • ladino • arqueiro • artista • viajante", JobGold);
                    return true;
                }
                // Leaving Viajante (class 0) needs its maximum class level; only a real network GM
                // skips this gate, because the offline gm shortcut is not used here.
                if (job != 0 && Save.job == 0 && Save.jobLevel < Jobs.MaxJobLevel(0) && !WorldNet.IsGM)
                {
                    AddChat("Linhagens", "Precisa do nível de classe " + Jobs.MaxJobLevel(0) + " de Viajante para virar " + Jobs.Name(job, Save.look != null && Save.look.gender == 1) + ".", JobGold);
                    return true;
                }
                SetJob(job);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Switches the class and refits the character. Switching to a different class restarts
        /// class level and XP at 1 and 0, while re-picking the current class keeps them.
        /// </summary>
        void SetJob(int job)
        {
            if (Save.job != job)
            {
                Save.jobLevel = 1;
                Save.jobXp = 0;
            }
            Save.job = job;
            // The current weapon survives only if the new class can use it, it is not an off-hand
            // item and it is owned; otherwise the class start weapon replaces it.
            Save.weapon = (Jobs.CanUse(job, Save.weapon) && !Jobs.IsOffhand(Save.weapon) && Save.OwnsWeapon(Save.weapon))
                ? Save.weapon : JobStartWeapon(job);
            Jobs.Dress(Save.look, job);
            JobRefresh();
            bool masc = Save.look != null && Save.look.gender == 1;
            // The banner subtitle lists the Q/E/1/2 skills of the new class, except for Viajante,
            // which shows fixed text instead.
            Fx.Banner("VOCÊ AGORA É " + Jobs.Name(job, masc).ToUpperInvariant(), job == 0 ? "Golpes simples até o nível " + 10 : JobKeysText(job), JobGold, 3.2f);
            if (player != null)
            {
                Vector3 pp = player.transform.position;
                Fx.Ring(pp, 0.4f, JobGold, 36, 7f, 0.2f, 0.25f, 0.6f);
                Fx.Burst(pp + Vector3.up, JobGold, 24, 6f, 0.12f, 0.6f, 3f, 0.6f);
            }
            Sfx.Play(Snd.Victory, 0.8f);
        }
        /// <summary>
        /// Expects at least three skills for the class; a fourth, when present, is shown on key 2.
        /// </summary>
        static string JobKeysText(int job)
        {
            Jobs.Skill[] sk = Jobs.Skills(job);
            return "Q " + sk[0].name + "  •  E " + sk[1].name + "  •  1 " + sk[2].name + (sk.Length > 3 ? "  •  2 " + sk[3].name : "");
        }
        /// <summary>
        /// Shows the banner only when the base level (not the class level) is exactly 10 while
        /// still Viajante, so it fires on that level and not on later ones.
        /// </summary>
        void JobLevelHint()
        {
            if (!JobMode) return;
            if (Save.job == 0 && Save.level == 10)
                Fx.Banner("PRONTO PARA A PRIMEIRA CLASSE", "Você já pode escolher a primeira classe (teste: /classe guerreiro  ou  /classe mago)", JobGold, 4f);
        }
        /// <summary>
        /// Returns true when the item was handled or refused here, and false to let the normal
        /// weapon equip flow run for a class weapon or when lineages are off.
        /// </summary>
        bool JobEquip(Item it)
        {
            if (!JobMode || it == null || it.type != ItemType.Weapon) return false;
            int w = it.weaponType;
            bool masc = Save.look != null && Save.look.gender == 1;
            if (Jobs.IsOffhand(w))
            {
                if (!Jobs.CanShield(Save.job)) { JobMsg("Escudo: só Guerreiro e Discípulo"); return true; }
                if (InCombat) { CombatLockMsg(); return true; }
                // Toggle keyed by uid: equipping the same item again stores 0 and empties the
                // hand; a different item replaces the stored one.
                Save.weaponEquip[w] = Save.weaponEquip[w] == it.uid ? 0 : it.uid;
                // With a two-handed main weapon the shield stays stored but hidden, so the player
                // gets a note instead of a refusal.
                if (Save.weaponEquip[w] != 0 && Jobs.TwoHanded(Save.weapon))
                    JobMsg("Escudo equipado: aparece quando usar arma de uma mão");
                JobRebuildHands();
                Sfx.Play(Snd.Blink, 0.5f, 1.3f);
                invSel = it.uid;
                return true;
            }
            if (!Jobs.CanUse(Save.job, w))
            {
                JobMsg(WorldRegistryName(w) + ": não é arma de " + Jobs.Name(Save.job, masc));
                return true;
            }
            return false; // arma da classe: fluxo normal
        }
        /// <summary>
        /// Clamps the weapon type into 0..41 before indexing, so an out-of-range value reads the
        /// first or last name instead of throwing.
        /// </summary>
        static string WorldRegistryName(int w) { return WeaponRegistry.Names[Mathf.Clamp(w, 0, 41)]; }
        /// <summary>
        /// Re-applies the current weapon so the model picks up the off-hand change, then recomputes
        /// stats and equipment and persists the result.
        /// </summary>
        void JobRebuildHands()
        {
            if (player == null) return;
            player.SwitchWeapon(Save.weapon);
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
        }
        /// <summary>
        /// Floating text above the player; the click sound plays even when there is no player to
        /// show the text on.
        /// </summary>
        void JobMsg(string t)
        {
            if (player != null)
                Fx.Text(t, player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.55f), 0.8f, 1.4f);
            Sfx.Play(Snd.Click, 0.5f, 0.6f);
        }
        // ----- Escudo na mão esquerda, painel lateral -----
        Item JobShieldItem
        {
            // Null while lineages are off or while the main weapon is two-handed, so callers such
            // as FortifyCo count a stored shield only when it is actually in use.
            get { return !JobMode || Jobs.TwoHanded(Save.weapon) ? null : Save.FindItem(Save.weaponEquip[24]); }
        }
        /// <summary>
        /// Draws the left-hand slot in the side panel; the rect is kept in jobShieldRect for other
        /// code in this class.
        /// </summary>
        void DrawJobShieldSlot(float x, float y, Item dragIt)
        {
            Rect r = new Rect(x, y, 52f, 52f);
            jobShieldRect = r;
            // Unlike JobShieldItem, this reads the stored item regardless of the main weapon, so a
            // shield kept under a two-handed weapon still shows, at 45% alpha.
            Item sh = Save.FindItem(Save.weaponEquip[24]);
            bool two = Jobs.TwoHanded(Save.weapon);
            bool can = Jobs.CanShield(Save.job);
            if (dragIt != null && dragIt.type == ItemType.Weapon && Jobs.IsOffhand(dragIt.weaponType) && r.Contains(Event.current.mousePosition))
                Gui.SoftGlow(r, new Color(1f, 0.82f, 0.4f, 0.55f), 12f);
            Color oc = GUI.color;
            if (two && sh != null) GUI.color = new Color(1f, 1f, 1f, 0.45f);
            ItemIcons.Slot(r, sh, false, false);
            GUI.color = oc;
            // Tooltip only when nothing is being dragged, so dragging does not overwrite
            // hoverItem.
            if (sh != null && r.Contains(Event.current.mousePosition) && dragIt == null) hoverItem = sh;
            string tl = "MÃO ESQUERDA";
            string sub = !can ? "escudo a partir do Guerreiro"
                : sh == null ? "vazia  •  arraste um escudo ou clique com o direito nele"
                : two ? sh.name + "  •  guardado (arma de duas mãos)"
                : sh.name;
            Gui.Text(new Rect(r.xMax + 10f, y + 4f, 330f, 22f), tl, 15, Color.white, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(r.xMax + 10f, y + 26f, 330f, 20f), sub, 13, sh != null && !two ? sh.RarityColor : Gui.GlassHint, TextAnchor.UpperLeft, 0);
            // Clicking a filled slot sends the item back through JobEquip, whose uid toggle then
            // clears it, subject to the same class and combat checks as equipping.
            if (sh != null && GUI.Button(r, GUIContent.none, GUIStyle.none))
            {
                invSel = sh.uid;
                JobEquip(sh);
            }
        }

        // ============================================= BARRA DE HABILIDADES
        int[] JobBar
        {
            get
            {
                // Any save without a bar of at least 9 entries gets Jobs.DefaultBar, so every
                // index 0..8 used below is valid.
                if (Save.jobBar == null || Save.jobBar.Length < 9) Save.jobBar = Jobs.DefaultBar;
                return Save.jobBar;
            }
        }
        void JobTick(float dt)
        {
            // Cooldowns tick before the input guard, so buff timers keep running during chat,
            // dialogs or death.
            for (int i = 0; i < jobBuffCd.Length; i++) jobBuffCd[i] = Mathf.Max(0f, jobBuffCd[i] - dt);
            if (!JobMode || player == null || InputLocked || chatOpen || dialog != null || dead) return;
            // Teclas 5-9.
            if (InputUtil.KeyDown(AVKey.Alpha5)) JobBarCast(4);
            if (InputUtil.KeyDown(AVKey.Alpha6)) JobBarCast(5);
            if (InputUtil.KeyDown(AVKey.Alpha7)) JobBarCast(6);
            if (InputUtil.KeyDown(AVKey.Alpha8)) JobBarCast(7);
            if (InputUtil.KeyDown(AVKey.Alpha9)) JobBarCast(8);
        }
        void JobCastBuff(int i) { JobBarCast(i); }
        /// <summary>
        /// Slot index i is 0-based; the hint shows i + 1 so it matches the printed key label.
        /// </summary>
        void JobBarCast(int i)
        {
            if (player == null || !player.IsAlive || i < 0 || i >= 9) return;
            Jobs.Skill[] sk = Jobs.Skills(Save.job);
            int id = JobBar[i];
            if (id < 0 || id >= sk.Length) { Fx.Text("Tecla " + (i + 1) + " vazia: clique com o direito nela para escolher", player.transform.position + Vector3.up * 2.4f, Color.white, 0.8f, 1.2f); return; }
            JobUse(id);
        }
        /// <summary>
        /// Buff skills run locally through a coroutine; every other skill id goes to the weapon's
        /// pool with TryPool.
        /// </summary>
        void JobUse(int id)
        {
            Jobs.Skill[] sk = Jobs.Skills(Save.job);
            if (id < 0 || id >= sk.Length || player == null) return;
            Jobs.Skill s = sk[id];
            if (s.buff)
            {
                if (!Jobs.Learned(id))
                {
                    Fx.Text(s.name + ": aprenda na árvore (K)", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.55f), 0.8f, 1.2f);
                    return;
                }
                // A buff is refused silently while on cooldown or while the weapon is mid-action,
                // which also keeps the buff pose from cutting into an attack.
                if (jobBuffCd[id] > 0f || (player.weapon != null && player.weapon.Busy)) return;
                // The cooldown is set before the coroutine starts, so a second press during the
                // 0.25 s wind-up is refused; for example cd 30 with cooldownMult 0.8 gives 24 s.
                jobBuffCd[id] = s.b.cd * player.cooldownMult;
                // Class 2 and class 1 have their own buff effects; every other class uses the
                // data-driven ClassBuffCo.
                StartCoroutine(Save.job == 2 ? ArcaneGuardCo(s.b) : (Save.job == 1 ? FortifyCo(s.b) : ClassBuffCo(s.b)));
            }
            else if (player.weapon != null) player.weapon.TryPool(id);
        }
        /// <summary>
        /// Returns the remaining cooldown and writes the full length to max for the radial overlay;
        /// empty ids give 0 with max 1.
        /// </summary>
        float JobCd(int id, out float max)
        {
            Jobs.Skill[] sk = Jobs.Skills(Save.job);
            max = 1f;
            if (id < 0 || id >= sk.Length) return 0f;
            // For buffs, max is the base cd from the data, while the remaining time was set with
            // cooldownMult applied.
            if (sk[id].buff) { max = sk[id].b.cd; return jobBuffCd[id]; }
            if (player == null || player.weapon == null || id >= player.weapon.poolCd.Length) return 0f;
            // The 0.1 floor keeps the overlay division cd / max finite.
            max = Mathf.Max(0.1f, player.weapon.PoolCd(id));
            return player.weapon.poolCd[id];
        }
        string JobSkillDesc(int id)
        {
            Jobs.Skill[] sk = Jobs.Skills(Save.job);
            if (id < 0 || id >= sk.Length) return "";
            // Buff text shows duration and recharge as whole seconds from the data; weapon skills
            // show recharge to one decimal from the weapon.
            if (sk[id].buff) return sk[id].b.desc + "\n<color=#9aa4b8>Duração " + sk[id].b.dur.ToString("0") + " s  •  Recarga " + sk[id].b.cd.ToString("0") + " s</color>";
            if (player == null || player.weapon == null) return "";
            return player.weapon.PoolDesc(id) + "\n<color=#9aa4b8>Recarga " + player.weapon.PoolCd(id).ToString("0.#") + " s</color>";
        }
        // ----- O que o buff FAZ (Guerreiro) -----
        IEnumerator FortifyCo(Jobs.Buff d)
        {
            Color frost = new Color(1f, 0.7f, 0.35f);
            player.Pose(new Vector3(-40f, 40f, 30f), new Vector3(-40f, -40f, -30f),
                        new Vector3(16f, 0f, 0f), 30f);
            Sfx.Play(Snd.Gong, 0.5f, 1.3f);
            yield return new WaitForSeconds(0.25f);
            // The player can be destroyed during the wind-up wait, so the effect stops here.
            if (player == null) yield break;
            bool shield = JobShieldItem != null;
            // Level comes from Jobs.Lv(3), raised to at least 1; each level above 1 adds one
            // second of duration and 0.02 defense, for example level 3 with an 8 s buff and a
            // shield gives +0.24 defense for 10 s.
            int lv = Mathf.Max(1, Jobs.Lv(3));
            float bdur = d.dur + (lv - 1);
            player.Buff(Fighter.BuffStat.Defense, (shield ? 0.20f : 0.10f) + 0.02f * (lv - 1), bdur, d.name, frost);
            // The crowd-control guard lasts exactly as long as the defense buff.
            player.ccGuardUntil = Time.time + bdur;
            // From level 5 the cast also heals 10% of max HP.
            if (lv >= 5) player.Heal(player.maxHp * 0.10f, true);
            Vector3 pp = player.transform.position;
            Fx.Ring(pp, 0.30f, frost, 28, 5f, 0.15f, 0.22f, 0.45f);
            Fx.Burst(pp + Vector3.up, frost, 14, 4f, 0.10f, 0.5f, 2f, 0.6f);
            Fx.Text(d.name.ToUpperInvariant(), pp + Vector3.up * 2.5f, frost, 0.8f, 1.2f);
            player.Pose(new Vector3(-150f, 50f, 30f), new Vector3(-150f, -50f, -30f),
                        new Vector3(-12f, 0f, 0f), 50f);
            yield return new WaitForSeconds(0.3f);
            // The pose is cleared only if the weapon is idle, so an attack that started during the
            // buff keeps its own pose.
            if (player != null && (player.weapon == null || !player.weapon.Busy)) player.ClearPose();
        }
        // Buff genérico: animação de "pegar" e estouro de efeitos.
        IEnumerator ClassBuffCo(Jobs.Buff d)
        {
            Color c = d.color;
            player.Pose(new Vector3(-150f, 40f, 0f), new Vector3(-150f, -40f, 0f), new Vector3(-8f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 0.45f, 1.4f);
            yield return new WaitForSeconds(0.25f);
            if (player == null) yield break;
            // Values scale by 15% per level above 1: level 3 gives scale 1.3, so v1 0.10 becomes
            // 0.13, and duration gains 2 s.
            int lv = Mathf.Max(1, Jobs.Lv(3));
            float bdur = d.dur + (lv - 1);
            float scale = 1f + 0.15f * (lv - 1);
            player.Buff(d.s1, d.v1 * scale, bdur, d.name, c);
            // The second stat is passed a null name so only one labelled buff appears for the
            // cast.
            if (d.two) player.Buff(d.s2, d.v2 * scale, bdur, null, c);
            // Heal is a fraction of max HP scaled the same way, for example heal 0.2 at level 3
            // restores 26% of max HP.
            if (d.heal > 0f) player.Heal(player.maxHp * d.heal * scale, true); // estimulante: cura JÁ
            Vector3 pp = player.transform.position;
            Fx.Ring(pp, 0.3f, c, 28, 5f, 0.15f, 0.22f, 0.45f);
            Fx.Burst(pp + Vector3.up, c, 16, 4f, 0.1f, 0.5f, -1f, 0.6f);
            Fx.Text(d.name.ToUpperInvariant(), pp + Vector3.up * 2.5f, c, 0.8f, 1.2f);
            player.Pose(new Vector3(-90f, 40f, 0f), new Vector3(-90f, -40f, 0f), new Vector3(4f, 0f, 0f), 50f);
            yield return new WaitForSeconds(0.3f);
            if (player != null && (player.weapon == null || !player.weapon.Busy)) player.ClearPose();
        }
        // ----- O que o buff FAZ (Mago): barreira + foco arcano por tempo -----
        IEnumerator ArcaneGuardCo(Jobs.Buff d)
        {
            Color arc = new Color(0.7f, 0.55f, 1f);
            player.Pose(new Vector3(-160f, 30f, 0f), new Vector3(-160f, -30f, 0f),
                        new Vector3(-10f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 0.45f, 1.5f);
            yield return new WaitForSeconds(0.25f);
            if (player == null) yield break;
            // Same level source and duration rule as FortifyCo; level 3 gives +0.16 defense and
            // +0.14 skill.
            int lv = Mathf.Max(1, Jobs.Lv(3));
            float bdur = d.dur + (lv - 1);
            player.Buff(Fighter.BuffStat.Defense, 0.12f + 0.02f * (lv - 1), bdur, d.name, arc);
            player.Buff(Fighter.BuffStat.Skill, 0.10f + 0.02f * (lv - 1), bdur, null, arc);
            if (lv >= 5) player.Heal(player.maxHp * 0.10f, true);
            Vector3 pp = player.transform.position;
            Fx.Ring(pp, 0.3f, arc, 28, 5f, 0.15f, 0.22f, 0.45f);
            Fx.Ring(pp + Vector3.up * 1.2f, 0.3f, Color.white, 20, 3f, 0.1f, 0.15f, 0.35f);
            Fx.Burst(pp + Vector3.up, arc, 16, 4f, 0.1f, 0.5f, -1f, 0.6f);
            Fx.Text(d.name.ToUpperInvariant(), pp + Vector3.up * 2.5f, arc, 0.8f, 1.2f);
            player.Pose(new Vector3(-90f, 40f, 0f), new Vector3(-90f, -40f, 0f), new Vector3(4f, 0f, 0f), 50f);
            yield return new WaitForSeconds(0.3f);
            if (player != null && (player.weapon == null || !player.weapon.Busy)) player.ClearPose();
        }
        /// <summary>
        /// Lays out the nine bar tiles, handles their clicks and reports the hovered tile through
        /// the ref parameters. It reads player.weapon directly, so the caller must only draw it
        /// while player exists.
        /// </summary>
        void DrawJobBuffBar(float x0, float y, float size, float gap, ref string hoverName, ref string hoverDesc, ref Rect hr, ref Color hc)
        {
            Event ev = Event.current;
            Vector2 mp = ev.mousePosition;
            Jobs.Skill[] sk = Jobs.Skills(Save.job);
            float tile = 40f, gap2 = 6f;
            for (int i = 0; i < 9; i++)
            {
                // Five tiles on the top row and four below: i = 7 lands at row 1, column 2, offset
                // 92 px right and 46 px down with 40 px tiles and 6 px gaps.
                int row = i >= 5 ? 1 : 0, col = i < 5 ? i : i - 5;
                Rect r = new Rect(x0 + col * (tile + gap2), y + row * (tile + gap2), tile, tile);
                int id = JobBar[i];
                bool has = id >= 0 && id < sk.Length;
                // Buff tiles use a fixed orange; weapon skills take the current weapon's effect
                // colour.
                Color tc = has && sk[id].buff ? new Color(1f, 0.7f, 0.35f) : (player.weapon != null ? player.weapon.FxColor : Color.white);
                if (!has)
                {
                    HudGlass.Slot(r, jobPick == i, Color.white, 9f);
                    Gui.Text(r, (i + 1).ToString(), 13, new Color(1f, 1f, 1f, 0.3f), TextAnchor.MiddleCenter);
                }
                else
                {
                    float cd = JobCd(id, out float max);
                    bool ready = cd <= 0f;
                    HudGlass.Slot(r, ready || jobPick == i, tc, 9f);
                    Color oc = GUI.color;
                    GUI.color = ready ? Color.white : new Color(0.5f, 0.5f, 0.55f, 0.85f);
                    GUI.DrawTexture(new Rect(r.x + 3f, r.y + 3f, r.width - 6f, r.height - 6f), SkillIcons.Get(sk[id].name, tc), ScaleMode.ScaleToFit, true);
                    GUI.color = oc;
                    if (!ready)
                    {
                        // The dark overlay covers the lower share of the tile equal to the
                        // remaining fraction: cd 3 of max 12 shades the bottom quarter and prints
                        // 3.
                        float frac = Mathf.Clamp01(cd / max);
                        Gui.RoundRect(new Rect(r.x, r.y + r.height * (1f - frac), r.width, r.height * frac), new Color(0f, 0f, 0f, 0.45f), 8f);
                        Gui.Text(r, Mathf.CeilToInt(cd).ToString(), 14, Color.white, TextAnchor.MiddleCenter, 2);
                    }
                    Gui.KeyCap(new Rect(r.x - 5f, r.y - 7f, 16f, 16f), (i + 1).ToString());
                    // The tooltip is suppressed while the picker is open so the two panels do not
                    // overlap.
                    if (r.Contains(mp) && jobPick < 0) { hoverName = sk[id].name; hoverDesc = JobSkillDesc(id) + "\n<color=#9aa4b8>Botão direito: trocar</color>"; hr = r; hc = tc; }
                }
                if (r.Contains(mp) && ev.type == EventType.MouseDown)
                {
                    // Right-click opens the picker for this tile, or closes it when the same tile
                    // is clicked again; ev.Use stops later handlers in this pass from seeing the
                    // click.
                    if (ev.button == 1) { jobPick = jobPick == i ? -1 : i; ev.Use(); }
                    else if (ev.button == 0 && has) { JobBarCast(i); ev.Use(); }
                }
            }
            if (jobPick >= 0) DrawJobPicker(new Vector2(x0, y - 8f));
        }
        /// <summary>
        /// Draws the picker upward from bottomLeft; its height grows with the skill count, for
        /// example 6 skills give 44 + 204 + 30 = 278 px.
        /// </summary>
        void DrawJobPicker(Vector2 bottomLeft)
        {
            Jobs.Skill[] sk = Jobs.Skills(Save.job);
            float row = 34f, w = 330f;
            float hh = 44f + sk.Length * row + 30f;
            Rect pos = new Rect(bottomLeft.x, bottomLeft.y - hh, w, hh);
            HudGlass.Slot(pos, true, new Color(0.6f, 0.7f, 0.9f), 12f);
            Gui.Text(new Rect(pos.x + 14f, pos.y + 10f, w - 28f, 22f), "Tecla " + (jobPick + 1) + ": escolha a habilidade", 15, Color.white, TextAnchor.MiddleLeft, 1);
            Event ev = Event.current;
            for (int i = 0; i < sk.Length; i++)
            {
                Rect r = new Rect(pos.x + 10f, pos.y + 40f + i * row, w - 20f, row - 4f);
                bool over = r.Contains(ev.mousePosition);
                if (over) Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.08f), 6f);
                Color c = sk[i].buff ? new Color(1f, 0.7f, 0.35f) : (player != null && player.weapon != null ? player.weapon.FxColor : Color.white);
                GUI.DrawTexture(new Rect(r.x + 4f, r.y + 2f, 26f, 26f), SkillIcons.Get(sk[i].name, c), ScaleMode.ScaleToFit, true);
                Gui.Text(new Rect(r.x + 38f, r.y, 170f, r.height), sk[i].name, 14, Color.white, TextAnchor.MiddleLeft);
                if (!sk[i].buff)
                {
                    Rect qb = new Rect(r.xMax - 74f, r.y + 3f, 32f, 24f), eb = new Rect(r.xMax - 38f, r.y + 3f, 32f, 24f);
                    // Q and E hold fixed skill ids separate from the nine-key bar; only weapon
                    // skills can take them.
                    bool qo = Save.jobQ == i, eo = Save.jobE == i;
                    Gui.RoundRect(qb, qo ? new Color(1f, 0.82f, 0.4f, 0.85f) : new Color(1f, 1f, 1f, 0.12f), 5f);
                    Gui.RoundRect(eb, eo ? new Color(1f, 0.82f, 0.4f, 0.85f) : new Color(1f, 1f, 1f, 0.12f), 5f);
                    Gui.Text(qb, "Q", 13, qo ? Color.black : Color.white, TextAnchor.MiddleCenter);
                    Gui.Text(eb, "E", 13, eo ? Color.black : Color.white, TextAnchor.MiddleCenter);
                    // After a Q/E click, continue skips the row check below, so the same click
                    // does not also assign the row to the bar.
                    if (ev.type == EventType.MouseDown && ev.button == 0 && qb.Contains(ev.mousePosition)) { JobSetQE(true, i); ev.Use(); continue; }
                    if (ev.type == EventType.MouseDown && ev.button == 0 && eb.Contains(ev.mousePosition)) { JobSetQE(false, i); ev.Use(); continue; }
                }
                if (ev.type == EventType.MouseDown && ev.button == 0 && over)
                {
                    // Removes the skill from any other tile first, so each skill sits on at most
                    // one bar key.
                    for (int k = 0; k < 9; k++) if (JobBar[k] == i) JobBar[k] = -1;
                    JobBar[jobPick] = i;
                    jobPick = -1;
                    Sfx.Play(Snd.Click, 0.6f, 1.2f);
                    WorldSave.Save();
                    ev.Use();
                }
            }
            Rect clear = new Rect(pos.x + 10f, pos.yMax - 30f, 120f, 22f);
            Gui.Text(clear, "Esvaziar tecla", 13, Gui.GlassHint, TextAnchor.MiddleLeft);
            // ev.Use from an earlier click turns the event type into Used, so this and the
            // outside-click check cannot run with jobPick already reset to -1.
            if (ev.type == EventType.MouseDown && clear.Contains(ev.mousePosition)) { JobBar[jobPick] = -1; jobPick = -1; WorldSave.Save(); ev.Use(); }
            Gui.Text(new Rect(pos.x + 140f, pos.yMax - 30f, w - 150f, 22f), "Q / E: atalhos fixos", 12, Gui.GlassHint, TextAnchor.MiddleRight);
            // A click anywhere outside the panel closes the picker without changes.
            if (ev.type == EventType.MouseDown && !pos.Contains(ev.mousePosition)) jobPick = -1;
        }
        /// <summary>
        /// Assigns a skill to Q or E and swaps when it already sits on the other key: with Q = 2
        /// and E = 4, setting Q to 4 leaves E = 2.
        /// </summary>
        void JobSetQE(bool q, int id)
        {
            if (q) { if (Save.jobE == id) Save.jobE = Save.jobQ; Save.jobQ = id; }
            else { if (Save.jobQ == id) Save.jobQ = Save.jobE; Save.jobE = id; }
            if (player != null && player.weapon != null) player.weapon.SetSlots(Save.jobQ, Save.jobE);
            Sfx.Play(Snd.Click, 0.6f, 1.2f);
            WorldSave.Save();
        }

        // ---------- ÁRVORE DE HABILIDADES (K) ----------
        int JobSkillLv(int job, int node)
        {
            // Nodes outside 0..15 read as level 0 without touching the array.
            if (node < 0 || node >= 16) return 0;
            // 112 slots (7 classes x 16 nós): saves antigos menores são ampliados.
            int slotCount = 112;
            // A missing or shorter array is grown to 112 entries with existing values copied, so
            // older saves keep their spent points.
            if (Save.jobSkill == null || Save.jobSkill.Length < slotCount)
            {
                int[] a = new int[slotCount];
                if (Save.jobSkill != null) System.Array.Copy(Save.jobSkill, a, Save.jobSkill.Length);
                Save.jobSkill = a;
            }
            // Flat index is class * 16 + node, with the class clamped to 0..6: class 3 node 5
            // reads entry 53.
            return Save.jobSkill[Mathf.Clamp(job, 0, 6) * 16 + node];
        }
        void JobSetSkillLv(int job, int node, int lv)
        {
            // Called for its resizing side effect, so the write below has room.
            JobSkillLv(job, node);
            Save.jobSkill[Mathf.Clamp(job, 0, 6) * 16 + node] = lv;
        }
        /// <summary>
        /// Returns the first tree node that unlocks the given skill, or -1 when no node does.
        /// </summary>
        static int JobNodeOfSkill(int job, int skill)
        {
            Jobs.Node[] tree = Jobs.Tree(job);
            for (int i = 0; i < tree.Length; i++) if (tree[i].skill == skill) return i;
            return -1;
        }
        /// <summary>
        /// Level of the first node in the current class tree that grants the passive; 0 when the
        /// tree has none.
        /// </summary>
        int JobPassiveLv(Jobs.Passive p)
        {
            Jobs.Node[] tree = Jobs.Tree(Save.job);
            for (int i = 0; i < tree.Length; i++) if (tree[i].passive == p) return JobSkillLv(Save.job, i);
            return 0;
        }
        /// <summary>
        /// Sums levels over the current class tree only; points stored for other classes are not
        /// counted.
        /// </summary>
        int JobSpent()
        {
            int n = 0;
            Jobs.Node[] tree = Jobs.Tree(Save.job);
            for (int i = 0; i < tree.Length; i++) n += JobSkillLv(Save.job, i);
            return n;
        }
        /// <summary>
        /// Points granted by class level minus points spent; lowering jobLevel with /nivelclasse
        /// refunds nothing, so this can drop below zero.
        /// </summary>
        int JobFreePoints() { return Jobs.SkillPoints(Save.jobLevel) - JobSpent(); }
        /// <summary>
        /// Class XP needs are 80% of the base XP curve, rounded: 250 base gives 200.
        /// </summary>
        static int JobXpNeed(int lv) { return Mathf.RoundToInt(WorldSave.XpToNext(lv) * 0.8f); }
    }
}
