/*
 * Runs the chained main quests: it advances their steps from game events, builds their NPC
 * dialogs, points the guide at each step and fills the quest log. It also places the two city
 * fountain shrines and handles exact teleports and zone lookups. Every chain is a slot i shared by
 * the parallel Save lists chId, chState, chStep and chProg, and ChCur(i) gives that slot's current
 * step and its line. Kill, purify, dungeon and raid hooks update chProg and either call ChStepDone
 * with forceAdvance or, for a finished kill step that names an NPC, set ChReady and leave the
 * report to ChronTalk. chProg is a plain count for kill and purify-set steps but a bitmask of
 * freed slots for dungeon-set steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using WorldGen = SelvaNex.WorldGen;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Returns true only after it has put a dialog into `dialog`. A chain that wants this NPC
        /// gets its step dialog, a chain that merely involves him gets a short holding reply, and
        /// false lets the caller fall back to the NPC's plain talk.
        /// </summary>
        bool ChronTalk(string npcName, Action normal)
        {
            int i = ChWantIdx(npcName);
            if (i >= 0)
            {
                ChStep s = ChCur(i, out ChLine l);
                Dialog dg = new Dialog { title = npcName, color = MainGold };
                // A Talk step's answer button is worded after the next step. For example, if the
                // next step is a Kill the player answers "Pode contar comigo!", and a missing or
                // End next step turns the button into the reward claim.
                if (s.kind == ChKind.Talk)
                {
                    dg.text = "<b>" + l.title + ": " + s.title + "</b>\n" + s.talk;
                    // nx is null when the current step is the last in the line, which keeps the
                    // index inside steps.
                    ChStep nx = Save.chStep[i] + 1 < l.steps.Length ? l.steps[Save.chStep[i] + 1] : null;
                    string resp =
                        nx == null || nx.kind == ChKind.End ? "Receber recompensa (" + s.xp + " XP)"
                        : (nx.kind == ChKind.Purify || nx.kind == ChKind.PurifySet) ? "Vou purificar!"
                        : nx.kind == ChKind.Kill ? "Pode contar comigo!"
                        : (nx.kind == ChKind.Dungeon || nx.kind == ChKind.DungeonSet || nx.kind == ChKind.Raid) ? "Vou enfrentar!"
                        : "Entendido";
                    int ii = i;
                    // Closing first means the dialog is gone before ChStepDone runs. The dialog
                    // path passes forceAdvance false, while every event hook in this file passes
                    // true.
                    dg.Add(resp, () => { Close(); ChStepDone(ii, false); }).F();
                }
                else
                {
                    // Any non-Talk step that reaches this NPC gets a reward dialog, using the
                    // step's own done text when it has one.
                    dg.text = "<b>" + l.title + ": " + s.title + "</b>\n"
                        + (s.done != null ? s.done : "Obrigado!");
                    int ii = i;
                    // Gold is added to the label only when the step pays more than zero.
                    dg.Add("Receber recompensa (" + s.xp + " XP" + (s.gold > 0 ? ", " + s.gold + " Ygras" : "") + ")",
                           () => { Close(); ChStepDone(ii, false); }).F();
                }

                // Main quest NPCs never get the "Outros assuntos" option here, even when a normal
                // handler is given.
                if (normal != null && !IsMainQuestNpc(npcName))
                {
                    dg.Add("Outros assuntos", () => { Close(); normal(); });
                }
                dialog = dg;
                return true;
            }
            if (ChronInvolved(npcName))
            {
                // NPC da cadeia, mas de uma etapa que ainda não é a vez dele: responde algo curto.
                int other = -1;
                // Finds the first chain that is neither finished nor off and whose current step
                // names this NPC. If none matches, other stays -1.
                for (int j = 0; j < Save.chId.Count; j++)
                {
                    if (Save.chState[j] == ChDone || ChOff(j)) continue;
                    ChStep wrongStep = ChCur(j, out ChLine wrongLineUnused);
                    if (wrongStep != null && wrongStep.npc == npcName) { other = j; break; }
                }
                ChStep s = ChCur(other, out ChLine l);
                // A null step sends the caller back to the NPC's plain talk.
                if (s == null) return false;   // only finished parts involve him: plain talk

                Dialog dg = new Dialog { title = npcName, color = MainGold };
                // A Talk step that is not yet due shows the level it needs. Any other kind shows
                // the raw chProg over count with the goal text.
                dg.text = s.kind == ChKind.Talk
                    ? "<b>" + l.title + "</b>\nAinda é cedo para isso. Volte quando estiver mais forte (nível " + s.lv + ")."
                    : "<b>" + s.title + "</b>  (" + Save.chProg[other] + "/" + s.count + ")\n" + s.goal + ". Volte quando terminar.";
                // Unlike the wanted branch above, this reply offers "Outros assuntos" to main
                // quest NPCs too.
                if (normal != null)
                {
                    dg.Add("Outros assuntos", () => { Close(); normal(); });
                }
                dg.Add("Até mais", Close).F();
                dialog = dg;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Looks for the name in three places in order: the chain's NPC table, then side quest
        /// givers, then the loose NPC list, and the first hit wins. It returns false with p at zero
        /// when the name is empty or not found anywhere.
        /// </summary>
        bool ChNpcPos(string name, out Vector3 p)
        {
            p = Vector3.zero;
            if (string.IsNullOrEmpty(name)) return false;
            if (mqNpcs.TryGetValue(name, out Npc m) && m != null)      // the chain's own NPCs
            { p = m.transform.position; return true; }
            if (SideGiverByName(name, out SideGiver sg) && sg.ok)      // the side quests' givers
            { p = GiverPos(sg); return true; }
            // a random settlement's own citizens, so a do-X-talk-to-Y task can point there too
            foreach (Npc nc in npcs) if (nc != null && nc.npcName == name)
                { p = nc.transform.position; return true; }
            return false;
        }

        // Where a step is: explicit point → generated settlement → raw XZ.
        Vector2 ChArea(ChStep s)
        {
            // A named point that no longer resolves falls through to the settlement key and then
            // to the raw area.
            if (!string.IsNullOrEmpty(s.areaCp) && CpPos(s.areaCp, out Vector3 ap)) return new Vector2(ap.x, ap.z);
            if (!string.IsNullOrEmpty(s.areaSettle) && gen != null)
            {
                WorldGen.Settlement st = gen.SettlementByKey(s.areaSettle);
                if (st != null) return st.c;
            }
            return s.area;
        }


        // A monster has just died: it advances any open kill step whose area holds it.
        void ChronOnKill(Vector3 pos)
        {
            // Bails out when there is no save or chain list yet.
            if (Save == null || Save.chId == null) return;
            // Kills count only in realm 0 and never inside a dungeon or in the sky.
            if (inDungeon || inSky || gen == null || gen.realm != 0) return;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                // Only ChActive chains count. A chain already at ChReady is waiting for its report
                // and takes no more kills.
                if (Save.chState[i] != ChActive || ChOff(i)) continue;
                ChStep s = ChCur(i, out ChLine l);
                if (s == null || s.kind != ChKind.Kill) continue;
                if (!ChKillInArea(s, pos)) continue;
                // Progress is clamped at count. For example, with count 5 and progress 4 a kill
                // gives 5, and any later kill still gives 5.
                Save.chProg[i] = Mathf.Min(s.count, Save.chProg[i] + 1);
                // A kill step with no NPC advances at once. One that names an NPC moves to
                // ChReady, so ChronTalk hands out the reward when the player reports.
                if (Save.chProg[i] >= s.count && string.IsNullOrEmpty(s.npc))
                {
                    ChStepDone(i, forceAdvance: true);             // no NPC to report to
                }
                else if (Save.chProg[i] >= s.count)
                {
                    Save.chState[i] = ChReady;                     // back to talking with whoever asked
                    Fx.Banner("MISSÃO PRINCIPAL CONCLUÍDA", l.title + "  •  fale com " + s.npc,
                              MainGold, 2.8f);
                    Sfx.Play(Snd.Victory, 0.7f, 1.2f, 0f);
                    guideFrame = -1;
                    WorldSave.Save();
                }
                else
                {
                    // Below the target the kill only shows a floating counter above the corpse. It
                    // is not saved here.
                    Fx.Text(s.title + "  " + Save.chProg[i] + "/" + s.count,
                            pos + Vector3.up * 4.3f, MainGold, 0.85f, 1.4f);
                }
            }
        }


        // Whether a kill at pos counts for the step: near one of its live camps, or inside its area.
        bool ChKillInArea(ChStep s, Vector3 pos)
        {
            // Only the horizontal XZ distance is used. For example, with areaR 30, a camp at (100,
            // 0) and a kill at (120, 10), the distance is about 22.4, so the kill counts.
            Vector2 p = new Vector2(pos.x, pos.z);
            if (s.cps != null && s.cps.Length > 0)
            {
                bool any = false;
                foreach (string cp in s.cps)
                {
                    if (!CpPos(cp, out Vector3 cpPos)) continue;
                    any = true;
                    Vector2 d = p - new Vector2(cpPos.x, cpPos.z);
                    if (d.magnitude <= s.areaR) return true;
                }
                return !any;    // with no live camps the whole step goes back to anywhere
            }
            // The check is on whether the point still resolves, so ChArea's fallback position is
            // never used for it.
            if (!string.IsNullOrEmpty(s.areaCp) && !CpPos(s.areaCp, out _)) return true; // the point is gone, never mind where it stood
            Vector2 c = ChArea(s);
            Vector2 dx = p - c;
            return dx.magnitude <= s.areaR;
        }


        // The camp of a multi-point quest that is closest to the hunter right now; only
        // ever used to say where the next kill wants, never to hold the count.
        bool ChNearestCp(string[] cps, out Vector3 anchor)
        {
            // Distances are squared flat lengths, which is enough to compare them. When distances
            // tie, the first camp listed is kept, and without a player the distances are measured
            // from the origin. Purified camps are not skipped here.
            anchor = Vector3.zero;
            float best = float.MaxValue;
            bool any = false;
            Vector3 hp = player != null ? player.transform.position : Vector3.zero;
            foreach (string cp in cps)
            {
                if (!CpPos(cp, out Vector3 at)) continue;
                float d = Combat.Flat(at - hp).sqrMagnitude;
                if (d >= best) continue;
                best = d; anchor = at; any = true;
            }
            return any;
        }

        // Clearing a camp. A single-camp step is done; a multi-camp step recounts how
        // many of its camps are purified.
        void ChronOnPurify(string cpId)
        {
            // The scan also covers chains in ChReady, since it only skips finished or off chains.
            if (Save == null || Save.chId == null) return;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                if (Save.chState[i] == ChDone || ChOff(i)) continue;
                ChStep s = ChCur(i, out ChLine l);
                if (s == null) continue;
                // A single-camp step matches only its own cp id.
                if (s.kind == ChKind.Purify && s.cp == cpId)
                {
                    ChStepDone(i, forceAdvance: true);
                }
                else if (s.kind == ChKind.PurifySet && Array.IndexOf(s.cps, cpId) >= 0)
                {
                    // The count is rebuilt from every listed camp's purified state instead of
                    // being incremented. A repeated event for the same camp therefore cannot count
                    // twice.
                    int done = 0;
                    foreach (string cp in s.cps) if (CpPurifiedId(cp)) done++;
                    Save.chProg[i] = done;
                    // count may be below the number of listed camps. For example, with four camps
                    // and count 3, the step finishes after any three are purified.
                    if (done >= s.count) ChStepDone(i, forceAdvance: true);
                    else
                    {
                        Fx.Banner("MISSÃO PRINCIPAL", s.title + "  " + done + "/" + s.count,
                                  MainGold, 2.4f);
                        WorldSave.Save();
                    }
                }
            }
        }


        /// <summary>
        /// s.dz lists the zones a step accepts, and a zone's index in that array is its slot. A
        /// plain Dungeon step finishes on any listed zone.
        /// </summary>
        void ChronOnDungeon(Zone z)
        {
            if (Save == null || Save.chId == null) return;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                if (Save.chState[i] == ChDone || ChOff(i)) continue;
                ChStep s = ChCur(i, out ChLine l);
                if (s == null || s.dz == null) continue;
                int slot = Array.IndexOf(s.dz, z);
                if (slot < 0) continue;
                if (s.kind == ChKind.Dungeon)
                {
                    ChStepDone(i, forceAdvance: true);
                }
                else if (s.kind == ChKind.DungeonSet)
                {
                    // For a DungeonSet step, each slot owns bit `1 << slot` of chProg. Only the
                    // first clear of a slot pays the step's XP and gold and shows the banner, and
                    // repeat clears do nothing.
                    int bit = 1 << slot;
                    if ((Save.chProg[i] & bit) == 0)
                    {
                        Save.chProg[i] |= bit;
                        GainXp(s.xp);
                        Save.gold += s.gold;
                        int freed = 0;
                        // Counts the set bits. For example, with three zones and progress 0b101,
                        // clearing slot 1 gives 0b111, which frees 3 of 3 and finishes the step.
                        for (int k = 0; k < s.dz.Length; k++) if ((Save.chProg[i] & (1 << k)) != 0) freed++;
                        Fx.Banner("ECO LIBERTADO", DungeonName(z) + "  •  " + freed + "/" + s.dz.Length
                            + "  •  +" + s.xp + " XP", MainGold, 3f);
                        if (freed >= s.dz.Length) ChStepDone(i, forceAdvance: true);
                        else WorldSave.Save();
                    }
                }
            }
        }


        /// <summary>
        /// Any raid completion finishes every open Raid step. The raid itself is not checked.
        /// </summary>
        void ChronOnRaid()
        {
            if (Save == null || Save.chId == null) return;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                if (Save.chState[i] == ChDone || ChOff(i)) continue;
                ChStep s = ChCur(i, out ChLine l);
                if (s == null || s.kind != ChKind.Raid) continue;
                ChStepDone(i, forceAdvance: true);
            }
        }


        /// <summary>
        /// Turns the DungeonSet bitmask into the number of freed slots. Other kinds return chProg
        /// as it is.
        /// </summary>
        int ChProgShown(int i, ChStep s)
        {
            if (s.kind == ChKind.DungeonSet)
            {
                int n = 0;
                for (int k = 0; k < s.dz.Length; k++) if ((Save.chProg[i] & (1 << k)) != 0) n++;
                return n;
            }
            return Save.chProg[i];
        }


        /// <summary>
        /// Builds the goal text first and then a world point to aim at, returning false when there
        /// is no point. Outside realm 0 the text is still filled in, but no anchor is given.
        /// </summary>
        bool ChAnchor(int i, ChStep s, out Vector3 anchor, out string goal)
        {
            anchor = Vector3.zero;
            goal = s.goal;
            bool ready = Save.chState[i] == ChReady;
            if (s.kind == ChKind.Kill)
            {
                // A Kill step in ChReady points the player back to its NPC, otherwise it shows
                // progress over count.
                goal = ready ? "Fale com " + s.npc : s.goal + "  " + Save.chProg[i] + "/" + s.count;
            }
            if (s.kind == ChKind.PurifySet || s.kind == ChKind.DungeonSet)
            {
                goal = s.goal + "  " + ChProgShown(i, s) + "/" + (s.kind == ChKind.DungeonSet ? s.dz.Length : s.count);
            }
            // The level hint appears only when the player is more than two levels short. For
            // example, with lv 10 it shows at level 7 but not at level 8.
            if (s.kind == ChKind.Talk && Save.level < s.lv - 2)
            {
                goal = s.goal + "  (nível " + s.lv + ")";
            }
            if (gen == null || gen.realm != 0) return false;
            // A Talk step with Lyra can only be reached in the sky, so on the ground the guide
            // points to the tree's circle. Any other step while in the sky points to the way down
            // first.
            bool lyra = s.kind == ChKind.Talk && s.npc == NpcLyra;
            if (lyra && !inSky)
            {
                anchor = WorldGen.TreeCircle;
                goal = goal + " (suba pelo círculo mágico da árvore)";
                return true;
            }
            if (!lyra && inSky)
            {
                anchor = SkyDescend;
                return true;
            }
            switch (s.kind)
            {
                case ChKind.Talk:
                    return ChNpcPos(s.npc, out anchor);
                case ChKind.Kill:
                    // Kill anchors in order: the NPC when ready, the nearest resolving camp, the
                    // named point, and finally the area centre set on the generated ground height.
                    if (ready) return ChNpcPos(s.npc, out anchor);
                    if (s.cps != null && s.cps.Length > 0) return ChNearestCp(s.cps, out anchor);
                    if (!string.IsNullOrEmpty(s.areaCp)) return CpPos(s.areaCp, out anchor);
                    Vector2 c0 = ChArea(s);
                    anchor = new Vector3(c0.x, gen.Ground(c0.x, c0.y), c0.y);
                    return true;
                case ChKind.Purify:
                    return CpPos(s.cp, out anchor);
                case ChKind.PurifySet:
                    float best = float.MaxValue;
                    bool any = false;
                    Vector3 from = player != null ? player.transform.position : Vector3.zero;
                    // Picks the nearest camp that is not purified yet and still resolves. It
                    // returns false once every camp is purified.
                    foreach (string cp in s.cps)
                    {
                        if (CpPurifiedId(cp)) continue;
                        if (!CpPos(cp, out Vector3 at)) continue;
                        float d = Combat.Flat(at - from).sqrMagnitude;
                        if (d >= best) continue;
                        best = d; anchor = at; any = true;
                    }
                    return any;
                case ChKind.Dungeon:
                case ChKind.DungeonSet:
                    float bestD = float.MaxValue;
                    bool anyD = false;
                    Vector3 fromD = player != null ? player.transform.position : Vector3.zero;
                    // dungeonEntrances and dungeonZones are read with the same index e. Entrances
                    // whose zone is not in s.dz are skipped, and so are slots already freed.
                    for (int e = 0; e < gen.dungeonEntrances.Count; e++)
                    {
                        int slot = Array.IndexOf(s.dz, gen.dungeonZones[e]);
                        if (slot < 0) continue;
                        if (s.kind == ChKind.DungeonSet && (Save.chProg[i] & (1 << slot)) != 0) continue;
                        float d = Combat.Flat(gen.dungeonEntrances[e] - fromD).sqrMagnitude;
                        if (d >= bestD) continue;
                        bestD = d; anchor = gen.dungeonEntrances[e]; anyD = true;
                    }
                    return anyD;
                case ChKind.Raid:
                    // Without a raid in this world there is no anchor.
                    if (!gen.hasRaid) return false;
                    anchor = gen.raidEntrance;
                    return true;
            }
            return false;
        }


        // ──────────────────────────────────────────────────────────────
        //  Guide: where the quest wants you right now
        void ChronGuideTargets(List<GuideTarget> list)
        {
            // Adds at most 8 targets in total and nothing while the opening runs. Chains that are
            // finished, at End, or hidden or off under their "ch:" key are skipped.
            if (Save == null || Save.chId == null || inOpening) return;
            for (int i = 0; i < Save.chId.Count && list.Count < 8; i++)
            {
                if (Save.chState[i] == ChDone) continue;
                ChStep s = ChCur(i, out ChLine l);
                if (s == null || s.kind == ChKind.End) continue;
                string key = "ch:" + l.id;
                if (QuestHidden(key) || QuestOff(key)) continue;
                GuideTarget gt = GuideFor(key);
                gt.main = false;
                gt.chron = true;
                gt.craft = false;
                gt.col = MainGold;
                gt.title = l.title + ": " + s.title;
                gt.ok = ChAnchor(i, s, out gt.pos, out gt.goal);
                // Only active Kill steps get a counter. Every other kind gets count 0, even though
                // prog is still copied.
                gt.count = s.kind == ChKind.Kill && Save.chState[i] == ChActive ? s.count : 0;
                gt.prog = Save.chProg[i];
                // StepHint gets the anchor and whether it is valid. When ChAnchor fails, pos stays
                // at zero.
                gt.step = StepHint(gt.pos, gt.ok);
                list.Add(gt);
            }
        }

        // One log entry per chain: the steps so far, the current goal and its reward.
        void ChronQuestEntries(List<QEntry> list)
        {
            // Finished chains stay listed as long as ChCur still gives a step. ChAnchor is called
            // here only for its goal text, and its return value is ignored.
            if (Save == null || Save.chId == null) return;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                ChStep cur = ChCur(i, out ChLine lineUnused);
                if (cur == null) continue;
                bool done = Save.chState[i] == ChDone;
                bool off = !done && ChOff(i);
                ChAnchor(i, cur, out Vector3 goalPos, out string goal);
                if (off) goal = "Abandonada: fale com " + ChGiver(i) + " para retomar";
                StringBuilder body = new StringBuilder();
                // Lists the steps up to the current one. For example, with chStep 2, steps 0 and 1
                // get a check, step 2 gets an arrow with its level, and the loop stops at 3. In a
                // finished chain every step up to End is checked.
                for (int k = 0; k < lineUnused.steps.Length; k++)
                {
                    ChStep st = lineUnused.steps[k];
                    if (st.kind == ChKind.End || (k > Save.chStep[i] && !done)) break;
                    bool fin = done || k < Save.chStep[i];
                    body.Append(fin ? "✓ " : "▸ ").Append(st.title)
                        .Append(fin ? "" : "  (" + (st.lv > 0 ? "nível " + st.lv : "") + ")")
                        .Append('\n');
                }
                // The next conversation is named only for an unfinished Talk step that has talk
                // text.
                if (!done && !string.IsNullOrEmpty(cur.talk) && cur.kind == ChKind.Talk)
                    body.Append("\nPróxima conversa: ").Append(cur.npc);
                list.Add(new QEntry
                {
                    key = "ch:" + lineUnused.id,
                    main = true,
                    col = done ? new Color(0.7f, 0.62f, 0.40f) : MainGold,
                    title = lineUnused.title, goal = done ? "Concluída" : goal,
                    status = done ? "Missão principal concluída"
                        : off
                            ? "Abandonada  •  " + cur.title + "  •  fale com " + ChGiver(i) + " para retomar"
                            : "Missão principal  •  " + cur.title,
                    body = body.ToString().TrimEnd(),
                    reward = done ? "" : "Recompensa desta etapa: " + cur.xp + " XP"
                        + (cur.gold > 0 ? " e " + cur.gold + " Ygras" : ""),
                    foot = "pode ser feita junto com as outras",
                    tag = "PRINCIPAL"
                });
            }
        }


        void ClearCityShrines()
        {
            // Both arrays are set back to null. CitySpot rebuilds city 1 on demand, and city 0 is
            // set again only by AuriShrineSetup.
            Array.Clear(citySpots, 0, citySpots.Length);
            Array.Clear(cityGlows, 0, cityGlows.Length);
        }


        /// <summary>
        /// Gives the horizontal unit direction and falls back to forward when the two points are
        /// closer than 0.01 horizontally.
        /// </summary>
        static Vector3 FlatDirTo(Vector3 from, Vector3 to)
        {
            Vector3 d = to - from;
            d.y = 0f;
            return d.sqrMagnitude > 1e-4f ? d.normalized : Vector3.forward;
        }


        /// <summary>
        /// Tries every angle on the first radius before moving to the next, so the closest ring
        /// with a free place wins. The candidate sits at the centre's height, the stand is raised
        /// by footY, and it faces the centre. When nothing is free it returns false and leaves
        /// stand untouched.
        /// </summary>
        bool PickCityStand(CityShrineSpot s, float[] radii, Func<Vector3, bool> free, float footY)
        {
            foreach (float r in radii)
                foreach (float deg in CityStandAngles)
                {
                    float a = deg * 0.017453292f;
                    Vector3 p = new Vector3(s.center.x + Mathf.Cos(a) * r, s.center.y, s.center.z + Mathf.Sin(a) * r);
                    if (!free(p)) continue;
                    s.stand = new Vector3(p.x, p.y + footY, p.z);
                    s.face = FlatDirTo(p, s.center);
                    return true;
                }
            return false;
        }

        // Fountain interior, Aurivantus: between the pool and the wet outer rim.
        void AuriShrineSetup()
        {
            // Clearing slot 0 first means any early return leaves no spot for the city. Otherwise
            // it moves this shrine's position to the fountain centre.
            citySpots[0] = null;
            if (gen == null || an == null) return;
            int si = gen.CityShrineIndex(0);
            if (si < 0) return;
            Vector3 fc = AW(0f, 0f, auriFountZ);
            gen.shrines[si] = fc;
            List<WorldGen.Box> near = new List<WorldGen.Box>();
            foreach (WorldGen.Box b in an)
            {
                if (!b.collide) continue;
                // Keeps the colliding boxes that reach into the 48 by 48 square centred on the
                // fountain.
                if (b.max.x <= fc.x - 24f || b.min.x >= fc.x + 24f || b.max.z <= fc.z - 24f || b.min.z >= fc.z + 24f) continue;
                near.Add(b);
            }
            var spot = new CityShrineSpot { center = fc, useR = 14f, rimR = 9.2f, rimY = 0.25f + 0.94f,
                beamY = 9.9f, col = new Color(1f, 0.84f, 0.22f), dim = new Color(0.45f, 0.32f, 0.06f) };
            if (!PickCityStand(spot, new float[] { 12f, 13.4f, 15.5f }, p =>
            {
                if (!AuriInside(p.x - AuriCenter.x, p.z - AuriCenter.y, 8f)) return false;
                if (Combat.Flat(p - auriCircleUp).magnitude < TrRibWide) return false; // the tree's stone ring
                bool onFloor = false;
                foreach (WorldGen.Box b in near)
                {
                    // A candidate must lie over a box whose top is within 0.35 of auriY0. It is
                    // rejected if any nearby box overlaps a 1.1-wide column from 0.3 to 2.1 above
                    // that floor.
                    if (p.x > b.min.x && p.x < b.max.x && p.z > b.min.z && p.z < b.max.z && Mathf.Abs(b.max.y - auriY0) < 0.35f)
                        onFloor = true;
                    if (b.max.x > p.x - 0.55f && b.min.x < p.x + 0.55f && b.max.z > p.z - 0.55f && b.min.z < p.z + 0.55f
                        && b.max.y > auriY0 + 0.3f && b.min.y < auriY0 + 2.1f) return false;
                }
                return onFloor;
            }, 0.4f))
            {
                // When no ring place is free, the stand falls back to AuriArrival, still facing
                // the fountain.
                spot.stand = AuriArrival;
                spot.face = FlatDirTo(spot.stand, fc);
                Debug.LogWarning("[Draziland] Santuário de Aurivantus: nenhum lugar livre ao lado da fonte; usando a praça norte.");
            }
            citySpots[0] = spot;
        }
        CityShrineSpot ElfShrineSpot(int si)
        {
            // A zero elfFountain means there is none, so the shrine's current position is used and
            // then written back.
            Vector3 fc = gen.elfFountain != Vector3.zero ? gen.elfFountain : gen.shrines[si];
            gen.shrines[si] = fc;
            var spot = new CityShrineSpot { center = fc, useR = 19.6f, rimR = 9.2f, rimY = 0.25f + 0.94f,
                beamY = 9.25f, col = C("7fe6ff"), dim = new Color(0.27f, 0.42f, 0.52f) };
            if (PickCityStand(spot, new float[] { 18.2f, 19.5f, 21f }, p =>
            {
                int x = Mathf.FloorToInt(p.x), z = Mathf.FloorToInt(p.z);
                // A candidate needs a walkable cell, no water, ground within 0.6 of the fountain's
                // height, and no static blocker in a column 1.1 wide.
                if (!gen.Walkable(x, z) || gen.IsWater(p.x, p.z)) return false;
                float gy = gen.Ground(p.x, p.z);
                if (Mathf.Abs(gy - fc.y) > 0.6f) return false;
                // Walkable ground alone isn't enough: nothing static may stand where the player would.
                return !gen.StaticBlocked(new Vector3(p.x - 0.55f, gy + 0.3f, p.z - 0.55f), new Vector3(p.x + 0.55f, gy + 2.1f, p.z + 0.55f));
            }, 0.3f))
            {
                // PickCityStand set the height from the fountain centre, so this puts the stand
                // back on the real ground 0.3 above it.
                spot.stand.y = gen.Ground(spot.stand.x, spot.stand.z) + 0.3f;
            }
            else
            {
                // The fallback asks SafeSpot for a place 22 units along +z from the fountain.
                spot.stand = SafeSpot(fc + new Vector3(0f, 0.6f, 22f));
                spot.face = FlatDirTo(spot.stand, fc);
                Debug.LogWarning("[Draziland] Santuário de Lumenrael: nenhum lugar livre ao lado da fonte; usando o chão mais perto.");
            }
            return spot;
        }

        CityShrineSpot CitySpot(int city)
        {
            // Returns null when the index is out of range or there is no generator.
            if (gen == null || city < 0 || city >= citySpots.Length) return null;
            // Only city 1 is built lazily here. City 0 comes only from AuriShrineSetup.
            if (citySpots[city] == null && city == 1)
            {
                int si = gen.CityShrineIndex(1);
                if (si >= 0) citySpots[1] = ElfShrineSpot(si);
            }
            return citySpots[city];
        }


        void BuildCityShrine(int i, int city, bool on)
        {
            // The null entries go in before any early return, so every call adds exactly one entry
            // to each of the three lists.
            shrineCrystals.Add(null);
            shrineBeams.Add(null);
            shrineBells.Add(null);
            CityShrineSpot sp = CitySpot(city);
            int idx = i;
            // Without a city spot the shrine falls back to a plain interactable with radius 4 at
            // its own position.
            if (sp == null)
            {
                interactables.Add(new Interactable
                {
                    pos = gen.shrines[i], radius = 4f, prompt = "Usar o Santuário (" + gen.ShrinePlace(i) + ")",
                    use = () => UseShrine(idx)
                });
                return;
            }
            // City 0's glow is parented under auriRoot when that exists, and otherwise under root.
            Transform parent = city == 0 && auriRoot != null ? auriRoot : root;
            cityGlows[city] = FountainShrineGlow.Create(parent, sp.center, sp.rimR, sp.rimY, sp.beamY,
                sp.col, sp.dim, on, gen.LitMat, gen.GlowMat);
            interactables.Add(new Interactable
            {
                pos = sp.center, radius = sp.useR, prompt = "Usar o Santuário (" + gen.ShrinePlace(i) + ")",
                use = () => UseShrine(idx)
            });
        }
        void LightCityShrine(int i)
        {
            int c = gen != null ? gen.CityShrineOf(i) : -1;
            // Does nothing for a shrine that belongs to no city or to a city with no glow.
            if (c >= 0 && cityGlows[c] != null) cityGlows[c].SetOn(true, true);
        }
        Color ShrineColor(int i)
        {
            CityShrineSpot sp = gen != null ? CitySpot(gen.CityShrineOf(i)) : null;
            // Non-city shrines, or cities without a spot, use Gui.Electric.
            return sp != null ? sp.col : Gui.Electric;
        }
        bool CityShrineArrival(int i, out Vector3 stand, out Vector3 face)
        {
            // Returns false with both vectors at zero when the shrine has no city spot.
            stand = face = Vector3.zero;
            CityShrineSpot sp = gen != null ? CitySpot(gen.CityShrineOf(i)) : null;
            if (sp == null) return false;
            stand = sp.stand;
            face = sp.face;
            return true;
        }


        void WakeArrival(Vector3 p)
        {
            // Wake Aurivantus for the arrival point in the same frame, before the player lands there.
            if (auriRoot != null) UpdateAurivantus(p);
        }


        /// <summary>
        /// The order matters here. The dialog closes and the warp effect plays at the old position,
        /// then Aurivantus is woken for the destination before the teleport, and finally the camera
        /// snaps and the game is saved.
        /// </summary>
        void TravelToExact(Vector3 dest, Vector3 face)
        {
            dialog = null;
            if (player == null) return;
            WarpOut(player.transform.position, Gui.Electric);
            WakeArrival(dest);
            player.Teleport(dest);
            // A near-zero face keeps the player's current facing.
            if (face.sqrMagnitude > 0.01f) player.facing = face.normalized;
            // When there is no camera rig, the null-conditional skips the whole call, arguments
            // included.
            CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
            WarpIn(dest, Gui.Electric);
            Sfx.Play(Snd.Portal, 1f, 1f, 0.03f);
            WorldSave.Save();
        }


        /// <summary>
        /// Gives a fixed value per zone, and any zone not listed gets 22.
        /// </summary>
        static float ZoneTemp(Zone z)
        {
            switch (z)
            {
                case Zone.Ice:       return -14f;
                case Zone.Desert:    return 36f;
                case Zone.Volcano:   return 42f;
                case Zone.Swamp:     return 26f;
                case Zone.Jungle:    return 30f;
                case Zone.Forest:    return 17f;
                case Zone.Ruins:     return 15f;
                case Zone.Crystal:   return 9f;
                case Zone.Pirate:    return 27f;
                case Zone.Ocean:     return 20f;
                case Zone.Sky:       return 12f;
                case Zone.Forgotten: return 16f;
                default:             return 22f;
            }
        }

        // Weighted nearness: D45 0.6, D95 0.3.
        float Nearness(Vector3 p, Zone want)
        {
            // Returns 1 inside the zone. Otherwise it samples 8 points, 45 degrees apart, on rings
            // of radius 45 and 95, and takes the best weight found. For example, with no hit at 45
            // and one at 95 the result is 0.3, and with no hit on either ring it is 0.
            if (ZoneHere(p) == want) return 1f;
            float best = 0f;
            for (int ring = 0; ring < 2; ring++)
            {
                float dist = ring == 0 ? 45f : 95f;
                float w = ring == 0 ? 0.6f : 0.3f;
                for (int a = 0; a < 8; a++)
                {
                    float ang = a / 8f * Mathf.PI * 2f;
                    Vector3 q = p + new Vector3(Mathf.Cos(ang) * dist, 0f, Mathf.Sin(ang) * dist);
                    // The first hit on a ring is enough, because every point on a ring carries the
                    // same weight.
                    if (ZoneHere(q) == want) { best = Mathf.Max(best, w); break; }
                }
            }
            return best;
        }
    }
}
