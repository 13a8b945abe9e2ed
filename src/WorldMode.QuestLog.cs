/*
 * Handles class XP and level-ups, adds attribute and skill-tree bonuses to the player, and manages
 * quest abandoning and resuming, the abandon confirmation popup, tracker untracking and the
 * dungeon list. Quest state lives in Save and is addressed by string keys: "main", plus keys
 * prefixed "sq:", "cj:" and "ch:". Save.qOff holds keys that were abandoned and Save.qHide holds
 * keys kept off the tracker. AbandonQuest puts main and ch: keys into qOff, and ResumeQuest takes
 * them out; it is reached through QuestResumeTalk when the player talks to the NPC that MqGiver or
 * ChGiver returns. The abandon button sets qaKey, DrawAbandonConfirm clears it, and several
 * helpers cache their result against Time.frameCount.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Adds class XP and turns it into levels in a loop, so one large gain can grant several
        /// levels. Each pass subtracts the need of the current level before raising it. Example
        /// with assumed needs of 100 then 120: xp 0 plus 250 reaches one level with 150 left, then
        /// a second level with 30 left. Gains are ignored outside JobMode, for amounts of zero or
        /// less, and at the job's max level.
        /// </summary>
        void JobGainXp(int amount)
        {
            if (!JobMode || amount <= 0 || Save.jobLevel >= Jobs.MaxJobLevel(Save.job)) return;
            Save.jobXp += amount;
            bool gain = false;
            while (Save.jobLevel < Jobs.MaxJobLevel(Save.job) && Save.jobXp >= JobXpNeed(Save.jobLevel))
            {
                Save.jobXp -= JobXpNeed(Save.jobLevel);
                Save.jobLevel++;
                gain = true;
            }
            // At the cap, leftover XP is zeroed so nothing builds up past the last level.
            if (Save.jobLevel >= Jobs.MaxJobLevel(Save.job)) Save.jobXp = 0;
            // Feedback and the save run only when at least one level was gained and a player
            // exists. XP added without a level-up is not saved here.
            if (!gain || player == null) return;
            bool female2 = Save.look != null && Save.look.gender == 1;
            Vector3 pp = player.transform.position;
            Fx.Banner("NÍVEL DE CLASSE " + Save.jobLevel, Jobs.Name(Save.job, female2) + "  •  +1 ponto na árvore (K)",
                new Color(0.6f, 0.8f, 1f), 2.6f);
            Fx.Ring(pp, 0.4f, new Color(0.6f, 0.8f, 1f), 28, 6f, 0.2f, 0.2f, 0.5f);
            Sfx.Play(Snd.Victory, 0.6f, 1.2f, 0f);
            // Job 0 at its max level gets an extra banner pointing to the first class change.
            if (Save.job == 0 && Save.jobLevel >= Jobs.MaxJobLevel(0))
                Fx.Banner("PRONTO PARA A PRIMEIRA CLASSE", "Vá ao Salão Imperial de Himmelstor (teste: /classe guerreiro  ou  /classe mago)",
                    JobGold, 4f);
            WorldSave.Save();
        }

        /// <summary>
        /// Most bonuses are combined with the player's current values through *= or +=, so the
        /// result depends on the stats the player holds when this runs. luckBase is assigned
        /// outright instead.
        /// </summary>
        void ApplyJobStats()
        {
            if (player == null) return;
            // A missing or short attribute array is replaced by six zeros, so every read below
            // stays in range and adds nothing.
            if (Save.attr == null || Save.attr.Length < 6) Save.attr = new int[6];
            int forca = Save.attr[0], agi = Save.attr[1], vigor = Save.attr[2], senso = Save.attr[3], inter = Save.attr[4], destreza = Save.attr[5];
            // atributos universais
            player.damageMult *= 1f + 0.015f * forca;
            player.atkSpeed += 0.012f * agi;
            // The dodge multiplier is floored at 0.4. For example, agi 100 scales it by 0.6, and a
            // larger value cannot push it below the floor.
            player.dodgeCdMult = Mathf.Max(0.4f, player.dodgeCdMult * (1f - 0.004f * agi));
            player.maxHp *= 1f + 0.02f * vigor;
            player.regenPerSec += 0.0004f * vigor;
            // The attribute share of the cooldown cut is capped at 0.3. Example: senso 50 and
            // inter 40 give 0.2 + 0.12 = 0.32, which is cut to 0.3, so the multiplier is scaled by
            // 0.7 and still floored at 0.4.
            player.cooldownMult = Mathf.Max(0.4f, player.cooldownMult * (1f - Mathf.Min(0.3f, 0.004f * senso + 0.003f * inter)));
            player.critMult += 0.015f * inter;
            player.critChance += 0.005f * destreza;
            player.luckBase = 0.01f * destreza;
            // a maestria da arma equipada na árvore (nó Mastery do tronco do
            // jogador) e os passivos universais na árvore
            int wep = Save.weapon;
            // The equipped weapon id selects one mastery passive level, and ids outside this chain
            // contribute 0. Tree Mastery nodes tied to the same weapon id then add their own skill
            // levels to lw.
            int lw = wep == 20 || wep == 21 ? JobPassiveLv(Jobs.Passive.MasterySword)
                    : Jobs.IsSpear(wep) ? JobPassiveLv(Jobs.Passive.MasterySpear)
                    : wep == 25 ? JobPassiveLv(Jobs.Passive.MasteryHammer)
                    : wep == 26 ? JobPassiveLv(Jobs.Passive.MasteryStaff)
                    : wep == 27 ? JobPassiveLv(Jobs.Passive.MasteryGrimoire)
                    : wep == 28 ? JobPassiveLv(Jobs.Passive.MasteryOrb) : 0;
            Jobs.Node[] jt = Jobs.Tree(Save.job);
            for (int i = 0; i < jt.Length; i++)
                if (jt[i].passive == Jobs.Passive.Mastery && jt[i].weapon == wep) lw += JobSkillLv(Save.job, i);
            // Each combined mastery level adds 4% damage. For example, lw 5 multiplies damageMult
            // by 1.2.
            player.damageMult *= 1f + 0.04f * lw;
            player.critChance += 0.01f * JobPassiveLv(Jobs.Passive.Precision);
            player.atkSpeed += 0.03f * JobPassiveLv(Jobs.Passive.Rhythm);
            int uv = JobPassiveLv(Jobs.Passive.Vigor);
            // Vigor and Stamina each scale maxHp, one after the other. Vigor 2 and Stamina 3 each
            // give 1.06, for a total of about 1.1236.
            player.maxHp *= 1f + 0.03f * uv;
            player.regenPerSec += 0.002f * uv;
            int ug = JobPassiveLv(Jobs.Passive.Stamina);
            player.maxHp *= 1f + 0.02f * ug;
            player.moveMult += 0.02f * ug;
            int um = JobPassiveLv(Jobs.Passive.Mind);
            player.cooldownMult = Mathf.Max(0.4f, player.cooldownMult * (1f - 0.02f * um));
            // Only the first three pool slots are written, never past poolDmg's length. These are
            // assignments, not additions. poolCdr is indexed with the same bound, so it needs at
            // least that many entries.
            if (player.weapon != null)
                for (int s = 0; s < 3 && s < player.weapon.poolDmg.Length; s++)
                {
                    // The floor at 1 keeps (lv - 1) from going negative. Example: a Jobs.Lv value
                    // of 3 with senso 10 and Mind 2 gives 0.24 + 0.15 + 0.06 = 0.45 damage and
                    // 0.08 cooldown reduction.
                    int lv = Mathf.Max(1, Jobs.Lv(s));
                    player.weapon.poolDmg[s] = 0.12f * (lv - 1) + 0.015f * senso + 0.03f * um;
                    player.weapon.poolCdr[s] = 0.04f * (lv - 1);
                }
        }

        /// <summary>
        /// True only when the key is listed in Save.qOff. A null key, save or list reads as not
        /// abandoned.
        /// </summary>
        bool QuestOff(string key) { return key != null && Save != null && Save.qOff != null && Save.qOff.Contains(key); }

        /// <summary>
        /// Builds the key "ch:" plus the id at index i and checks it against qOff. Out-of-range
        /// indices return false.
        /// </summary>
        bool ChOff(int i) { return Save != null && Save.chId != null && i >= 0 && i < Save.chId.Count && QuestOff("ch:" + Save.chId[i]); }

        /// <summary>
        /// During the opening the main entry always shows. Otherwise it must be neither hidden nor
        /// in qOff.
        /// </summary>
        bool MainOnTracker { get { return inOpening || (!QuestHidden("main") && !QuestOff("main")); } }

        // NPC com quem se retoma a missão principal
        string MqGiver()
        {
            // Searches backward from the step before the current one for the latest step that
            // names an NPC. Example: mainStep 5 checks steps 4, 3 and so on down to 0. mainStep 0
            // starts at -1 and returns null. A step index past the end is clamped to the last
            // index first, so the last step itself is never checked.
            for (int i = Mathf.Clamp(Save.mainStep, 0, MqSteps.Length - 1) - 1; i >= 0; i--)
                if (!string.IsNullOrEmpty(MqSteps[i].npc)) return MqSteps[i].npc;
            return null;
        }

        /// <summary>
        /// Uses the same backward search over the steps of line i, but falls back to the line's
        /// giver when no earlier step names an NPC. It returns null directly only when ChCur yields
        /// no step or no line.
        /// </summary>
        string ChGiver(int i)
        {
            ChLine ln; ChStep st = ChCur(i, out ln);
            if (st == null || ln == null) return null;
            for (int k = Mathf.Clamp(Save.chStep[i], 0, ln.steps.Length - 1) - 1; k >= 0; k--)
                if (!string.IsNullOrEmpty(ln.steps[k].npc)) return ln.steps[k].npc;
            return ln.giver;
        }

        /// <summary>
        /// Finds where to send the player to meet an NPC, and only works in realm 0. NpcLyra is
        /// reached through the tree circle when the player is not in the sky, and every other NPC
        /// through SkyDescend when the player is. In those two cases a route hint is appended to
        /// goal, and the position is a route point rather than the NPC. Otherwise ChNpcPos decides
        /// success and position.
        /// </summary>
        bool QuestGiverAnchor(string name, out Vector3 pos, ref string goal)
        {
            pos = Vector3.zero;
            if (string.IsNullOrEmpty(name) || gen == null || gen.realm != 0) return false;
            bool lyra = name == NpcLyra;
            if (lyra && !inSky)
            {
                pos = WorldGen.TreeCircle;
                goal += " (suba pelo círculo mágico da árvore)";
                return true;
            }
            if (!lyra && inSky)
            {
                pos = SkyDescend;
                goal += " (desça pelo círculo mágico)";
                return true;
            }
            return ChNpcPos(name, out pos);
        }

        /// <summary>
        /// goal is built before the lookup so QuestGiverAnchor can append its route hint. With no
        /// giver the lookup fails, and goal names a generic NPC.
        /// </summary>
        bool MqResumeAnchor(out Vector3 anchor, out string goal)
        {
            string npc = MqGiver();
            goal = "Abandonada: fale com " + (npc != null ? npc : "o NPC") + " para retomar";
            return QuestGiverAnchor(npc, out anchor, ref goal);
        }

        /// <summary>
        /// Decides, per key prefix, whether an abandon button is offered. sq: needs an active id,
        /// and cj: needs an active entry in CjKey. main and ch: need a current step that is not End
        /// and a giver to return to, since resuming happens by talking to that giver. Unknown keys
        /// return false.
        /// </summary>
        bool QuestAbandonable(string key)
        {
            if (string.IsNullOrEmpty(key) || Save == null) return false;
            if (key.StartsWith("sq:", StringComparison.Ordinal)) return Save.sqActive.Contains(key.Substring(3));
            if (key.StartsWith("cj:", StringComparison.Ordinal))
            {
                int i = Array.IndexOf(CjKey, key);
                return i >= 0 && CjActive(i);
            }
            if (key == "main")
                return !inOpening && !QuestOff("main") && MqCur.kind != MqKind.End && MqGiver() != null;
            if (key.StartsWith("ch:", StringComparison.Ordinal))
            {
                int ci = ChIdx(key.Substring(3));
                // ch: lines in state 3, or already in qOff, cannot be abandoned.
                if (ci < 0 || ci >= Save.chState.Count || Save.chState[ci] == 3 || QuestOff(key)) return false;
                ChLine ln;
                ChStep st = ChCur(ci, out ln);
                return st != null && st.kind != ChKind.End && ChGiver(ci) != null;
            }
            return false;
        }

        /// <summary>
        /// Applies the abandon for the key's kind, then clears hidden and open log state, saves,
        /// and shows a toast. It returns false without changes when QuestAbandonable rejects the
        /// key.
        /// </summary>
        bool AbandonQuest(string key)
        {
            if (!QuestAbandonable(key)) return false;
            if (Save.qOff == null) Save.qOff = new List<string>();
            string what = "missão", npc;
            if (key.StartsWith("sq:", StringComparison.Ordinal))
            {
                string id = key.Substring(3);
                // sqProg is kept index-aligned with sqActive, so the same position is removed from
                // both. The bounds check covers a progress list that is shorter.
                int pos = Save.sqActive.IndexOf(id);
                if (pos < 0) return false;
                SqDef def = SqGet(id);
                Save.sqActive.RemoveAt(pos);
                if (pos < Save.sqProg.Count) Save.sqProg.RemoveAt(pos);
                // If the abandoned quest was tracked, tracking moves to the first remaining active
                // quest, or to an empty id when none remain.
                if (Save.sqTrack == id) Save.sqTrack = Save.sqActive.Count > 0 ? Save.sqActive[0] : "";
                sqAnchorQ = null;
                if (def != null) what = def.title;
                npc = "fale com " + (def != null && def.giver != null ? def.giver.name : "o NPC") + " para pegar de novo";
            }
            else if (key.StartsWith("cj:", StringComparison.Ordinal))
            {
                int i = Array.IndexOf(CjKey, key);
                int step = CjStep(i);
                // The journey stores its step negated instead of entering qOff. This matches the
                // popup text saying that nothing already done is lost.
                CjSet(i, -step);
                what = CjTitle[i];
                npc = i == 2 ? "retome com um gravador de runas ou na mesa rúnica" : "retome com um ferreiro";
            }
            else if (key == "main")
            {
                // main and ch: quests go into qOff, and the current step restarts. Earlier steps
                // are left as they are.
                if (!Save.qOff.Contains(key)) Save.qOff.Add(key);
                Save.mainProg = 0;
                Save.mainState = 1;
                what = MqCur.title;
                npc = "fale com " + MqGiver() + " para retomar";
            }
            else
            {
                int ci = ChIdx(key.Substring(3));
                ChLine ln;
                ChStep st = ChCur(ci, out ln);
                if (!Save.qOff.Contains(key)) Save.qOff.Add(key);
                // Only Kill steps have their counter zeroed. Other ch: step kinds keep chProg.
                if (st != null && st.kind == ChKind.Kill) Save.chProg[ci] = 0;
                Save.chState[ci] = 1;
                what = ln != null ? ln.title : "Missão Principal";
                npc = "fale com " + ChGiver(ci) + " para retomar";
            }
            // An abandoned quest is also dropped from the hidden set, and the log no longer keeps
            // it as the expanded entry.
            if (Save.qHide != null) Save.qHide.Remove(key);
            if (questOpen == key) questOpen = "";
            guideFrame = -1;
            WorldSave.Save();
            Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
            Toast("Missão abandonada", what + "  •  " + npc, new Color(1f, 0.6f, 0.5f));
            return true;
        }

        /// <summary>
        /// Takes main or a ch: key out of qOff and resets state so the current step runs again.
        /// Does nothing when the key is not in qOff.
        /// </summary>
        void ResumeQuest(string key)
        {
            if (!QuestOff(key)) return;
            Save.qOff.Remove(key);
            if (Save.qHide != null) Save.qHide.Remove(key);
            string what;
            if (key == "main")
            {
                MqStep st = MqCur;
                Save.mainProg = 0;
                // A Boat step resumes with state 2 when a boat, galleon or caravel is owned, and
                // with 1 otherwise.
                Save.mainState = (st.kind == MqKind.Boat && (Save.hasBoat || Save.hasGalleon || Save.hasCaravel)) ? 2 : 1;
                what = st.title;
            }
            else
            {
                int ci = ChIdx(key.Substring(3));
                ChLine ln;
                ChStep st = ChCur(ci, out ln);
                // A ch: line in state 3 keeps it. An invalid index skips the state write but still
                // builds the banner text.
                if (ci >= 0 && ci < Save.chState.Count && Save.chState[ci] != 3) Save.chState[ci] = 1;
                what = (ln != null ? ln.title : "Missão Principal") + (st != null ? "  •  " + st.title : "");
            }
            guideFrame = -1;
            Fx.Banner("MISSÃO PRINCIPAL RETOMADA", what, MainGold, 2.8f);
            Sfx.Play(Snd.Gong, 0.6f, 1.25f, 0f);
            WorldSave.Save();
        }

        /// <summary>
        /// Mirrors the conditions QuestResumeTalk uses to list resume options, so the two must
        /// change together. It is true when this NPC is the giver of an abandoned main step, or of
        /// any abandoned ch: line not in state 3.
        /// </summary>
        bool QuestResumeWants(string npcName)
        {
            if (Save == null || Save.qOff == null || Save.qOff.Count == 0 || string.IsNullOrEmpty(npcName)) return false;
            if (QuestOff("main") && MqCur.kind != MqKind.End && MqGiver() == npcName) return true;
            if (Save.chId != null)
                for (int i = 0; i < Save.chId.Count; i++)
                    if (i < Save.chState.Count && Save.chState[i] != 3 && ChOff(i) && ChGiver(i) == npcName) return true;
            return false;
        }

        bool QuestResumeTalk(string npcName, Action normal)
        {
            // resumeSkip is raised by the "Outros assuntos" option, so the normal talk path can
            // run without this dialog opening again.
            if (resumeSkip || !QuestResumeWants(npcName)) return false;
            Dialog d = new Dialog { title = npcName, color = MainGold };
            System.Text.StringBuilder body = new System.Text.StringBuilder("Você voltou! Quer retomar a missão de onde parou?\n");
            if (QuestOff("main") && MqCur.kind != MqKind.End && MqGiver() == npcName)
            {
                MqStep st = MqCur;
                body.Append("\n<b>").Append(st.title).Append("</b>: ").Append(st.goal);
                // The main option comes first, followed by one option for each abandoned ch: line
                // given by this NPC.
                d.Add("Retomar: " + st.title, () => { Close(); ResumeQuest("main"); }).F();
            }
            for (int i = 0; Save.chId != null && i < Save.chId.Count; i++)
            {
                if (i >= Save.chState.Count || Save.chState[i] == 3 || !ChOff(i) || ChGiver(i) != npcName) continue;
                ChLine ln; ChStep st = ChCur(i, out ln);
                if (st == null || ln == null) continue;
                // key is declared inside the loop, so each button's lambda resumes its own line.
                string key = "ch:" + ln.id;
                body.Append("\n<b>").Append(ln.title).Append(": ").Append(st.title).Append("</b>: ").Append(st.goal);
                d.Add("Retomar: " + ln.title, () => { Close(); ResumeQuest(key); });
            }
            d.text = body.ToString();
            // resumeSkip is reset in finally, so an exception in MainQuestTalk or normal cannot
            // leave the resume dialog suppressed. normal runs only when MainQuestTalk returns
            // false.
            d.Add("Outros assuntos", () => { Close(); resumeSkip = true; try { if (!MainQuestTalk(npcName, normal)) normal?.Invoke(); } finally { resumeSkip = false; } });
            d.Add("Agora não", Close);
            dialog = d;
            return true;
        }

        /// <summary>
        /// Builds guide targets for abandoned ch: lines at most once per frame; within the same
        /// frame the same resumeList is returned. GuideTarget objects are cached per key in
        /// resumeCache and updated in place. A line whose giver cannot be located is left out of
        /// the list.
        /// </summary>
        List<GuideTarget> QuestResumeTargets()
        {
            if (resumeFrame == Time.frameCount) return resumeList;
            resumeFrame = Time.frameCount;
            resumeList.Clear();
            if (Save == null || Save.chId == null || Save.qOff == null || Save.qOff.Count == 0) return resumeList;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                if (i >= Save.chState.Count || Save.chState[i] == 3 || !ChOff(i)) continue;
                ChLine ln; ChStep st = ChCur(i, out ln);
                if (st == null || ln == null) continue;
                string key = "ch:" + ln.id;
                GuideTarget g;
                if (!resumeCache.TryGetValue(key, out g)) resumeCache[key] = g = new GuideTarget { key = key };
                string giver = ChGiver(i);
                string goal = "Abandonada: fale com " + giver + " para retomar";
                g.ok = QuestGiverAnchor(giver, out g.pos, ref goal);
                g.goal = goal;
                g.title = ln.title + ": " + st.title;
                g.col = MainGold;
                g.chron = true;
                if (g.ok) resumeList.Add(g);
            }
            return resumeList;
        }

        /// <summary>
        /// Draws the abandon pill for a log entry. Hover needs the mouse inside the clip height, so
        /// a part scrolled out of view neither highlights nor takes clicks. A left press only
        /// stores key, title and colour in the qa fields; the abandon itself waits for the confirm
        /// popup.
        /// </summary>
        void DrawAbandonButton(Rect b, QEntry e, Vector2 mouse, float clipH)
        {
            if (e == null || !QuestAbandonable(e.key)) return;
            Event ev = Event.current;
            bool over = b.Contains(mouse) && mouse.y >= 0f && mouse.y <= clipH;
            Color rc = new Color(1f, 0.45f, 0.4f);
            Gui.RoundRect(b, new Color(rc.r, rc.g, rc.b, over ? 0.3f : 0.12f), 12f);
            Gui.RoundFrame(b, new Color(rc.r, rc.g, rc.b, over ? 1f : 0.6f), over ? 1.5f : NormDmg, 12f);
            Gui.TextFit(new Rect(b.x + 6f, b.y, b.width - 12f, b.height), "ABANDONAR", 12, Color.white, TextAnchor.MiddleCenter, 1);
            if ((ev.type != EventType.MouseDown || ev.button != 0) || !over) return;
            ev.Use();
            qaKey = e.key;
            qaTitle = e.title;
            qaCol = e.col;
            Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
        }

        void DrawQuestLog()
        {
            // A gap of more than two frames since the last draw means the log was closed. A
            // pending confirmation is then dropped instead of reappearing when the log reopens.
            if (Time.frameCount - questLogFrame > 2) qaKey = null;
            questLogFrame = Time.frameCount;
            Event ev = Event.current;
            EventType realType = ev.type;
            // While a confirmation is pending, mouse events are turned into Ignore for the log
            // body so nothing beneath reacts. The real type is restored in finally, so
            // DrawAbandonConfirm still sees the event.
            bool eatUi = qaKey != null && (realType == EventType.MouseDown || realType == EventType.MouseUp || realType == EventType.ScrollWheel || realType == EventType.MouseDrag);
            if (eatUi) ev.type = EventType.Ignore;
            try { DrawQuestLogBody(); }
            finally { if (eatUi) ev.type = realType; }
            if (qaKey != null && showQuests) DrawAbandonConfirm();
        }

        /// <summary>
        /// Returns the consequence text for the popup. The cj: branch checks CjKey[2] for the rune
        /// wording, the same index AbandonQuest words differently.
        /// </summary>
        string AbandonWhat(string key)
        {
            if (key.StartsWith("sq:", StringComparison.Ordinal))
            {
                SqDef def = SqGet(key.Substring(3));
                return "A missão sai do diário e o progresso dela é perdido. Para pegar de novo, fale com " +
                       (def != null && def.giver != null ? def.giver.name : "o NPC") + ".";
            }
            if (key.StartsWith("cj:", StringComparison.Ordinal))
                return "A jornada fica pausada na etapa em que está (nada do que você já fez se perde). Para retomar, fale com " +
                       (key == CjKey[2] ? "um gravador de runas" : "um ferreiro") + ".";
            string npc = key == "main" ? MqGiver() : ChGiver(ChIdx(key.Substring(3)));
            return "A etapa atual recomeça do zero (as etapas concluídas continuam valendo). Para retomar, fale com " +
                   npc + ": ele fica com o cristal dourado e marcado no mapa (M).";
        }

        /// <summary>
        /// Modal popup drawn over the log. It closes when the key stops being abandonable, on
        /// Escape, on Cancel, or on a click outside the box.
        /// </summary>
        void DrawAbandonConfirm()
        {
            Event ev = Event.current;
            if (!QuestAbandonable(qaKey)) { qaKey = null; return; }
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape) { qaKey = null; ev.Use(); return; }
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.5f));
            float w = 580f, h = 280f;
            Rect box = new Rect(Gui.W / 2f - w / 2f, Gui.H / 2f - h / 2f, w, h);
            Gui.GlassPanel(box, 20f);
            Color rc = new Color(1f, 0.45f, 0.4f);
            Gui.RoundRect(new Rect(box.x + 24f, box.y, box.width - 48f, 3f), new Color(rc.r, rc.g, rc.b, 0.9f), 1.5f);
            Gui.Text(new Rect(box.x, box.y + 22f, box.width, 32f), "Abandonar missão?",
                FounderTitle, Color.white, TextAnchor.UpperCenter, 2);
            QuestCrystalIcon(new Vector2(box.x + 40f, box.y + 80f), qaCol, 9f, Time.unscaledTime);
            Gui.TextFit(new Rect(box.x + 60f, box.y + 66f, box.width - 90f, 28f), qaTitle, 20, qaCol, TextAnchor.MiddleLeft, 1);
            Gui.Para(new Rect(box.x + 32f, box.y + 108f, box.width - 64f, 90f), AbandonWhat(qaKey), 15, new Color(1f, 1f, 1f, 0.85f));
            Vector2 mouse = ev.mousePosition;
            Rect yes = new Rect(box.center.x - 230f, box.yMax - 64f, 220f, 44f);
            Rect no = new Rect(box.center.x + 10f, box.yMax - 64f, 220f, 44f);
            bool oy = yes.Contains(mouse), on = no.Contains(mouse);
            Gui.RoundRect(yes, new Color(rc.r, rc.g, rc.b, oy ? 0.5f : 0.3f), 22f);
            Gui.RoundFrame(yes, rc, 1.5f, 22f);
            Gui.TextFit(new Rect(yes.x + 8f, yes.y, yes.width - 16f, yes.height), "ABANDONAR", 16, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.RoundRect(no, new Color(1f, 1f, 1f, on ? 0.18f : 0.08f), 22f);
            Gui.RoundFrame(no, new Color(1f, 1f, 1f, 0.45f), 1.2f, 22f);
            Gui.TextFit(new Rect(no.x + 8f, no.y, no.width - 16f, no.height), "CANCELAR", 16, Color.white, TextAnchor.MiddleCenter, 1);
            if (ev.type == EventType.MouseDown)
            {
                // qaKey is copied and cleared before AbandonQuest runs, so the popup closes
                // whether or not the abandon succeeds.
                if (ev.button == 0 && oy) { string k = qaKey; qaKey = null; AbandonQuest(k); }
                else if (ev.button == 0 && on) { qaKey = null; Sfx.Play(Snd.Click, 0.4f, 1f, 0f); }
                else if (!box.Contains(mouse)) qaKey = null;
                // Every mouse press is consumed, as are the later mouse events below, so clicks
                // never reach the log behind the popup.
                ev.Use();
            }
            else if (ev.type == EventType.MouseUp || ev.type == EventType.ScrollWheel || ev.type == EventType.MouseDrag) ev.Use();
        }

        /// <summary>
        /// Counts the entries in qHide that are still active for their kind, so hidden quests that
        /// have ended are not counted. The result is cached once per frame in hiddenCount.
        /// </summary>
        int HiddenActiveCount()
        {
            if (hiddenFrame == Time.frameCount) return hiddenCount;
            hiddenFrame = Time.frameCount;
            int c = 0;
            if (Save != null && Save.qHide != null)
                foreach (string h in Save.qHide)
                {
                    if (string.IsNullOrEmpty(h)) continue;
                    // Each kind has its own active test. main also has to be past the opening, not
                    // at End, and not abandoned.
                    if (h == "main") { if (!inOpening && MqCur.kind != MqKind.End && !QuestOff(h)) c++; }
                    else if (h == "epic") { if (Save.epicQuest == 1) c++; }
                    else if (h == "legend") { if (Save.legendQuest == 1 || (Save.legendQuest == 2 && Save.legendWeapons > 0)) c++; }
                    else if (h.StartsWith("sq:", StringComparison.Ordinal)) { if (Save.sqActive.Contains(h.Substring(3))) c++; }
                    else if (h.StartsWith("cj:", StringComparison.Ordinal))
                    {
                        int k = Array.IndexOf(CjKey, h);
                        if (k >= 0 && CjActive(k)) c++;
                    }
                    else if (h.StartsWith("ch:", StringComparison.Ordinal))
                    {
                        int ci = ChIdx(h.Substring(3));
                        if (ci >= 0 && ci < Save.chState.Count && Save.chState[ci] != 3 && !QuestOff(h)) c++;
                    }
                }
            return hiddenCount = c;
        }

        /// <summary>
        /// Draws the × on a hovered tracker row. A left click on it, or a right click anywhere
        /// while the row is hovered, untracks the quest and returns true. Nothing is drawn during
        /// the opening or for targets without a key.
        /// </summary>
        bool DrawTrackerUntrack(Rect sr, GuideTarget g, bool rowHover)
        {
            if (!rowHover || g == null || string.IsNullOrEmpty(g.key) || inOpening) return false;
            Event ev = Event.current;
            Rect b = new Rect(sr.xMax - 24f, sr.y + 4f, GalHoldZ1, GalHoldZ1);
            bool over = b.Contains(ev.mousePosition);
            Gui.RoundRect(b, new Color(0f, 0f, 0f, over ? 0.7f : 0.45f), 10f);
            Gui.RoundFrame(b, new Color(1f, 1f, 1f, over ? 0.9f : 0.4f), NormDmg, 10f);
            Gui.Text(b, "×", 15, new Color(1f, 1f, 1f, over ? 1f : 0.75f), TextAnchor.MiddleCenter, 1);
            if (over) Gui.TextFit(new Rect(sr.xMax - TreeGuideArtS, sr.y + 26f, 154f, 16f), "parar de rastrear", 11,
                new Color(1f, 1f, 1f, 0.8f), TextAnchor.UpperRight, 1);
            bool hit = ev.type == EventType.MouseDown && ((ev.button == 0 && over) || ev.button == 1);
            if (!hit) return false;
            ev.Use();
            UntrackQuest(g.key);
            return true;
        }

        void UntrackQuest(string key)
        {
            // Skipped when the key is already hidden, because ToggleQuestHidden would otherwise
            // unhide it.
            if (string.IsNullOrEmpty(key) || QuestHidden(key)) return;
            ToggleQuestHidden(key);
            Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
            Toast("Fora do rastreador", "a missão continua no diário (J): RASTREAR põe de volta", new Color(1f, 0.85f, 0.5f));
        }

        /// <summary>
        /// Rebuilds all rows on every call just to count them.
        /// </summary>
        int DungeonListCount()
        {
            BuildDgRows();
            return dgRows.Count;
        }

        /// <summary>
        /// Lists raids, open dungeons and dungeons in realm 0, sorted by required player level. The
        /// list is cleared first, so other realms get an empty list.
        /// </summary>
        void BuildDgRows()
        {
            dgRows.Clear();
            if (gen == null || gen.realm != 0) return;
            if (gen.hasRaid)
                dgRows.Add(new DgRow
                {
                    name = "Catacumbas de Morthak", kind = "RAID",
                    info = "para grupos · chefe de 3 fases", need = 20,
                    col = new Color(0.48f, 1f, 0.78f),
                    pos = gen.raidEntrance,
                    enter = () => StartRift(() => { if (!inDungeon) EnterRaid(0, -1); }, 2)
                });
            if (gen.hasIceRaid)
                dgRows.Add(new DgRow
                {
                    name = "Tumba de Gelo", kind = "RAID",
                    info = "para grupos · a rainha do inverno", need = IceRaidLevel,
                    col = new Color(0.55f, 0.9f, 1f),
                    pos = gen.iceRaidEntrance,
                    enter = () => StartRift(() => { if (!inDungeon) EnterRaid(1, -1); }, 3)
                });
            for (int i = 0; i < gen.openEntrances.Count; i++)
            {
                // idx copies the loop index, so each row's enter lambda uses its own entrance
                // instead of the final value of i.
                int idx = i; Zone z = gen.openZones[i];
                dgRows.Add(new DgRow
                {
                    name = WorldGen.OpenName(z), kind = "MASMORRA ABERTA",
                    info = "todos juntos · " + Zones.Name(z) + " · " + Zones.LevelText(z),
                    need = Mathf.Max(1, Zones.Min(z)), col = WorldGen.OpenColor(z),
                    pos = gen.openEntrances[i],
                    enter = () => StartRift(() => { if (!inDungeon) EnterOpenDungeon(idx); }, 1)
                });
            }
            for (int i = 0; i < gen.dungeonEntrances.Count; i++)
            {
                int idx = i; Zone z = gen.dungeonZones[i];
                // Dungeons require two levels below their monster level, with a minimum of 1.
                // Level 10 needs 8, and level 2 needs 1.
                int lv = DungeonLevel(z);
                dgRows.Add(new DgRow
                {
                    name = DungeonName(z), kind = "MASMORRA",
                    info = "sozinho ou em grupo · " + Zones.Name(z) + " · monstros Nv " + lv,
                    need = Mathf.Max(1, lv - 2), col = WorldGen.DungeonGlow(z),
                    pos = gen.dungeonEntrances[i],
                    enter = () => StartRift(() => { if (!inDungeon) EnterDungeon(idx, -1); }, 1)
                });
            }
            // List.Sort is not stable, so rows with equal need may change order between builds.
            dgRows.Sort((a, b) => a.need.CompareTo(b.need));
        }

        /// <summary>
        /// Returns the first reason that entry is blocked, checked in this order, or null when the
        /// row may be entered.
        /// </summary>
        string DgBlock(DgRow d)
        {
            if (Save.level < d.need) return "nível " + d.need;
            if (inDungeon) return "saia de onde está";
            if (RiftBusy || dead || player == null || !player.IsAlive) return "agora não";
            if (onBoat) return "desça do barco";
            if (inSky || inHome) return "desça para Draziland";
            if (inArenaPvp) return "na arena não";
            return null;
        }
    }
}
