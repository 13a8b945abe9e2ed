/*
 * Runs the crafting journey: forging at the anvil, smith experience, three quest tracks and the
 * first-visit tutorial at each station. SmithCraft takes the cost up front and plays the strikes.
 * It then either refunds everything, if the player left or is gone, or hands over the item and
 * grants smith experience. Each track (0 tools, 1 smithing, 2 runes) is one saved integer: 0 means
 * not taken, a negative value means paused, 1 to CjSteps means active and anything above means
 * finished. UpdateCraftJourney checks every half second and advances steps whose goal is already
 * met. CjRecipe fills the shared cjNeeds list, which CjLines and CjAnchor read straight after
 * calling it, and the guide and grimoire build their rows from those two.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // A JORNADA DE OFÍCIO. Forjar e runar exigem nível de ofício e o material
        // certo de cada metal e raridade. Aqui, visto a cada meio segundo:
        //   - missões de ofício no grimório, que mostram o que falta de cada
        //     material e apontam no mapa onde pegá-lo (madeira, minério, estação);
        //   - um tutorial da primeira vez em cada estação (página do grimório).

        // Forja na bigorna: paga o material, bate o martelo e entrega o item.
        private IEnumerator SmithCraft(int tree, int tier, bool variant, int ore, int oreN, int ext, int extN,
                                       int gold, int wood = -1, int woodN = 0)
        {
            // All costs are checked before anything is spent; wood is optional and only counts
            // when its index is zero or more.
            if (Save.mats[ore] < oreN || Save.mats[ext] < extN ||
                (wood >= 0 && Save.mats[wood] < woodN) || Save.gold < gold)
            {
                // A failed check only beeps; the save and stationAnim are left untouched.
                Sfx.Play(Snd.Beep, 0.6f, 0.6f);
                yield break;
            }

            stationAnim = true;
            // The cost is taken before the strikes, so the chest already shows it spent during the
            // animation; the block below refunds exactly these amounts.
            Save.mats[ore] -= oreN;
            Save.mats[ext] -= extN;
            if (wood >= 0 && woodN > 0)
            {
                Save.mats[wood] -= woodN;
            }

            Save.gold -= gold;
            // Clearing the last result keeps the previous item from showing while the new one is
            // being forged.
            smithResult = null;
            Fx.Burst(AnvilTop, VoxelFactory.Hex("ff7a2a"), 10, 2f, 0.1f, 0.6f, -1f, 0.6f);
            // The strike count grows with tier by integer division and the second argument by
            // float division: tier 0 gives 3 strikes and 1.0, tier 7 gives 3 + 2 = 5 strikes and
            // 2.0.
            yield return StrikeAnvil(3 + tier / 3, 1f + tier / 7f);
            // If the player has left the anvil or is gone once the strikes end, the coroutine
            // stops here. No item is given, the cost is returned and the animation flag is cleared.
            if (craftStation != 0 || player == null)
            {
                Save.mats[ore] += oreN;
                Save.mats[ext] += extN;
                if (wood >= 0 && woodN > 0)
                {
                    Save.mats[wood] += woodN;
                }

                Save.gold += gold;
                stationAnim = false;
                yield break;
            }

            // The item is rolled with the smith level from before this craft's experience is
            // added.
            Item item = SmithBook.Make(tree, tier, variant, Save.smithLevel, MakerName, rng);
            GiveItem(item, player.transform.position, false);
            // smithBest holds one past the highest tier forged in a tree, so 0 means none yet.
            // With smithBest 3 (tiers 0 to 2 done), forging tier 3 counts as a new best, sets 4
            // and doubles the experience; forging tier 1 again does neither.
            bool newBest = Save.smithBest[tree] <= tier;
            // Max keeps the record from dropping when a lower tier is forged.
            Save.smithBest[tree] = Mathf.Max(Save.smithBest[tree], tier + 1);
            GainSmithXp(SmithBook.XpFor(tier) * (newBest ? 2 : 1));
            Color col = item.RarityColor;
            Fx.Pillar(stationPos, col, 6f, 0.9f, 0.9f);
            Fx.Burst(AnvilTop + Vector3.up * 0.3f, col, 18, 4f, 0.1f, 0.8f, -1.5f, 0.6f);
            Fx.Ring(AnvilTop, 0.2f, col, 24, 6f, 0f, 0.1f, 0.5f);
            Sfx.Play(Snd.Anvil, 1f, 1.2f);
            Sfx.Play(Snd.Loot, 0.7f, 1f);
            Fx.Banner(item.name.ToUpperInvariant(), RarityInfo.Name(item.rarity) + "  ·  forjada por você", col, 2.6f);
            AddChat("", "Você forjou: " + item.name + " (" + RarityInfo.Name(item.rarity) + ")", col);
            smithResult = item;
            // The result is kept on screen for six seconds of unscaled time, so it is unaffected
            // by a paused or slowed game.
            smithResultT = Time.unscaledTime + 6f;
            ShowReveal(item, "VOCÊ FORJOU!");
            WorldSave.Save();
            // The flag is cleared only after the reveal and the save, so the station stays busy
            // for the whole sequence.
            stationAnim = false;
        }

        private void GainSmithXp(int xp)
        {
            // Level 50 is the cap; no experience is added or shown there.
            if (Save.smithLevel >= 50)
            {
                return;
            }

            Save.smithXp += xp;
            if (player != null)
            {
                Fx.Text("+" + xp + " ferreiro", player.transform.position + Vector3.up * 2.5f,
                        VoxelFactory.Hex("ffb060"), 0.8f, 1.3f);
            }

            // One grant can raise several levels, and the remainder carries over. If level 4 needs
            // 100 and level 5 needs 150, a player at level 4 with 30 who gains 250 reaches 280,
            // then level 5 with 180, then level 6 with 30.
            while (Save.smithLevel < 50 && Save.smithXp >= SmithBook.XpNeed(Save.smithLevel))
            {
                Save.smithXp -= SmithBook.XpNeed(Save.smithLevel);
                Save.smithLevel++;
                CraftToast("Ferreiro", Save.smithLevel);
            }

            // Experience left over on reaching the cap is dropped, so a maxed smith always shows
            // zero.
            if (Save.smithLevel >= 50)
            {
                Save.smithXp = 0;
            }
        }

        // Etapas de cada missão: ferramentas, forja e runas.
        private static int CjSteps(int c)
        {
            // Track 0 has 6 steps, track 1 has 8, and track 2 or any other value has 5; these
            // counts match the clamps in CjGoal and CjRecipe.
            switch (c)
            {
                case 1:
                    return 8;
                case 0:
                    return 6;
                default:
                    return 5;
            }
        }

        private int CjStep(int c)
        {
            // Any index other than 0 or 1 reads the rune track, the same fallback as in CjSteps
            // and CjSet.
            switch (c)
            {
                case 1:
                    return Save.cjSmith;
                case 0:
                    return Save.cjTools;
                default:
                    return Save.cjRune;
            }
        }

        private void CjSet(int c, int v)
        {
            if (c == 0)
            {
                Save.cjTools = v;
            }
            else if (c == 1)
            {
                Save.cjSmith = v;
            }
            else
            {
                Save.cjRune = v;
            }
        }

        private bool CjActive(int c)
        {
            int step = CjStep(c);
            // Zero (not taken) and negative (paused) values both count as inactive, and so does a
            // finished track.
            return step >= 1 && step <= CjSteps(c);
        }

        private bool CjDone(int c)
        {
            // A track is finished once its step passes the last one, for example tools at 7.
            return CjStep(c) > CjSteps(c);
        }

        private bool CjStepMet(int c, int step)
        {
            switch (c)
            {
                case 0:
                    // A tool step is met only when both the pickaxe and the axe owned levels reach
                    // it.
                    return Save.pickaxeOwned >= step && Save.axeOwned >= step;
                case 1:
                    if (Save.smithBest == null)
                    {
                        return false;
                    }

                    // smithBest stores tier + 1, so step s is met by forging tier s - 1 in any of
                    // the first 22 trees. Step 3 is met once any tree records 3, which is the tier
                    // that CjRecipe prices for that step.
                    for (int i = 0; i < 22 && i < Save.smithBest.Length; i++)
                    {
                        if (Save.smithBest[i] >= step)
                        {
                            return true;
                        }
                    }

                    return false;
                default:
                    if (Save.runeBest == null)
                    {
                        return false;
                    }

                    // Same rule for runes: any of the first 18 entries reaching the step meets it.
                    for (int i = 0; i < 18 && i < Save.runeBest.Length; i++)
                    {
                        if (Save.runeBest[i] >= step)
                        {
                            return true;
                        }
                    }

                    return false;
            }
        }

        private void AddCraftJourneyOptions(Dialog d, System.Action reopen, bool runes = false)
        {
            // The rune station offers only track 2; the anvil offers tracks 0 and 1.
            int lo = runes ? 2 : 0, hi = runes ? 2 : 1;
            for (int c = lo; c <= hi; c++)
            {
                // The loop variable is shared by every delegate made in a for loop, so each option
                // captures its own copy.
                int cc = c;
                // Active and finished tracks are skipped, so only tracks not taken or paused get
                // an option.
                if (CjStep(c) >= 1)
                {
                    continue;
                }

                bool paused = CjStep(c) < 0;
                d.Add((paused ? "Retomar missão de ofício: " : "Missão de ofício: ") + CjTitle[c], delegate
                {
                    CjAccept(cc);
                    // reopen runs after accepting, so the dialog is rebuilt without the option
                    // just taken.
                    reopen();
                });
            }
        }

        private void CjAccept(int c)
        {
            // Uma missão pausada (etapa negativa) volta de onde parou; uma nova
            // começa na etapa 1.
            int stepNow = CjStep(c);
            if (stepNow >= 1)
            {
                return;
            }

            // A paused step is stored negated: -3 resumes at 3, -20 on the tools track clamps to
            // 6, and 0 starts at 1.
            int step = stepNow < 0 ? Mathf.Clamp(-stepNow, 1, CjSteps(c)) : 1;
            CjSet(c, step);
            // Unhiding the quest key lets the guide show the track again if it had been hidden.
            Save.qHide.Remove(CjKey[c]);
            guideFrame = -1;
            Fx.Banner(stepNow < 0 ? "MISSÃO DE OFÍCIO RETOMADA" : "MISSÃO DE OFÍCIO",
                      CjTitle[c] + "  •  " + CjGoal(c, step), CraftGreen, 2.6f);
            Sfx.Play(Snd.Gong, 0.6f, 1.2f);
            WorldSave.Save();
            // Zeroing the timer makes the next UpdateCraftJourney check at once, so a step already
            // met is completed immediately after accepting.
            cjCheckT = 0f;
        }

        private void UpdateCraftJourney()
        {
            if (Save == null || player == null)
            {
                return;
            }

            // Unscaled time keeps the half-second check running whatever the time scale.
            cjCheckT -= Time.unscaledDeltaTime;
            if (cjCheckT > 0f)
            {
                return;
            }

            cjCheckT = 0.5f;
            for (int c = 0; c < 3; c++)
            {
                int guard = 0;
                // The while loop completes several steps in one check when the player already
                // meets later goals. With tools accepted at step 1 and both tools owned at level
                // 3, steps 1, 2 and 3 finish together and the track stops at 4. The guard allows
                // at most 10 per track per check, and CjActive ends the loop once the last step is
                // passed.
                while (CjActive(c) && CjStepMet(c, CjStep(c)) && guard++ < 10)
                {
                    int step = CjStep(c);
                    // The reward is worked out from the step being finished, before it is
                    // advanced.
                    int gain = CjGold(c, step);
                    Save.gold += gain;
                    if (c == 2)
                    {
                        // Rune steps give 20 + 15 × step rune experience (step 2 gives 50); the
                        // tools and smithing tracks both give 15 + 12 × step smith experience
                        // (step 2 gives 39).
                        GainRuneXp(20 + 15 * step);
                    }
                    else
                    {
                        GainSmithXp(15 + 12 * step);
                    }

                    CjSet(c, step + 1);
                    bool done = CjDone(c);
                    Fx.Banner(done ? "JORNADA DE OFÍCIO CONCLUÍDA" : "MISSÃO DE OFÍCIO CONCLUÍDA",
                              done ? CjTitle[c] + "  •  você chegou ao melhor grau!"
                              : CjTitle[c] + "  •  +" + gain + " Ygras  •  próxima: " + CjGoal(c, step + 1),
                              CraftGreen, 3f);
                    AddChat("Sistema", CjTitle[c] + ": etapa " + step + " concluída (+" + gain + " Ygras)." +
                            (done ? "" : " Próxima: " + CjGoal(c, step + 1) + "."), CraftGreen);
                    Sfx.Play(Snd.Victory, 0.6f, 1.25f);
                    // The game is saved after each completed step, so one that was already paid
                    // out is not lost.
                    WorldSave.Save();
                }
            }
        }

        // O que a etapa pede hoje, como dica curta para a linha do grimório.
        private static string CjGoal(int c, int step)
        {
            switch (c)
            {
                case 0:
                    // The tools track indexes ToolMetal by the step itself, matching the
                    // owned-level comparison in CjStepMet; the other two tracks use step - 1.
                    return "Forje a Picareta e o Machado de " + ToolMetal[Mathf.Clamp(step, 0, 6)];
                case 1:
                    return "Forje um equipamento de " + SmithBook.Metal[Mathf.Clamp(step - 1, 0, 7)] + " na bigorna";
                default:
                    return "Grave uma runa " + RarityInfo.Names[Mathf.Clamp(step - 1, 0, 4)] + " na mesa rúnica";
            }
        }

        // Ygras de cada etapa.
        private static int CjGold(int c, int step)
        {
            switch (c)
            {
                case 0:
                    // Tools pay 120 × step (step 3: 360), smithing 80 + 70 × step² (step 3: 710),
                    // and runes 100 + 120 × step² (step 5: 3100).
                    return 120 * step;
                case 1:
                    return 80 + 70 * step * step;
                default:
                    return 100 + 120 * step * step;
            }
        }

        // O material de uma etapa, para o guia saber onde mandar você: madeira do
        // tronco, minério da caverna, ou o elemental que solta. Soma o mesmo material.
        private void CjAddNeed(int mat, int n)
        {
            // A negative material index or a count of zero or less adds nothing.
            if (mat < 0 || n <= 0)
            {
                return;
            }

            // The same material is merged into one row with the counts added, for example ore
            // shared by the pickaxe and the axe.
            for (int i = 0; i < cjNeeds.Count; i++)
            {
                if (cjNeeds[i].mat == mat)
                {
                    // The entry is copied out of the list, changed and written back in place.
                    CjNeed nd = cjNeeds[i];
                    nd.need += n;
                    cjNeeds[i] = nd;
                    return;
                }
            }

            cjNeeds.Add(new CjNeed { mat = mat, need = n });
        }

        private void CjRecipe(int c, int step, out int gold, out int lvNeed, out int lvHave,
                              out string lvName)
        {
            // cjNeeds is shared state that is rebuilt on every call, so callers must read it
            // straight after CjRecipe and before any other recipe call.
            cjNeeds.Clear();
            gold = 0;
            lvNeed = 0;
            lvHave = 0;
            lvName = "";

            if (c == 0)
            {
                // Acumulado até a etapa pedida. A missão pode ter começado depois de
                // alguma ferramenta já estar feita: o que falta parte de onde o
                // ferreiro parou.
                for (int m = 0; m < 2; m++)
                {
                    // m 0 is the pickaxe and m 1 is the axe; a tool already at the step adds
                    // nothing.
                    bool ax = m == 1;
                    if ((ax ? Save.axeOwned : Save.pickaxeOwned) >= step)
                    {
                        continue;
                    }

                    // Only the levels still missing are summed. For step 4 with pickaxe 2 and axe
                    // 4, pickaxe levels 3 and 4 add their ore, wood and gold, and the axe adds
                    // nothing.
                    for (int k = (ax ? Save.axeOwned : Save.pickaxeOwned) + 1; k <= step; k++)
                    {
                        CjAddNeed(ToolOreOf[k], ToolOreQty(ax, k));
                        CjAddNeed(ToolWood(ax, k), ToolWoodQty(ax, k));
                        gold += ToolGold(ax, k);
                    }
                }
            }
            else if (c == 1)
            {
                // Step s prices tier s - 1, clamped to 0 to 7, using the non-variant ore and gold
                // costs.
                int t = Mathf.Clamp(step - 1, 0, 7);
                CjAddNeed(SmithBook.Ore[t], SmithBook.OreCost(t, false));
                CjAddNeed(SmithBook.Extra[t], SmithBook.ExtraQty[t]);
                gold = SmithBook.GoldCost(t, false);
                lvNeed = SmithBook.Req[t];
                lvHave = Save.smithLevel;
                lvName = "Ferreiro";
            }
            else
            {
                // Step s prices rune tier s - 1, clamped to 0 to 4. The element material comes
                // from RuneCraft.MatOf for this tier and is listed with the dust and material 6.
                int t = Mathf.Clamp(step - 1, 0, 4);
                int el = RuneCraft.MatOf(7, t);
                CjAddNeed(PFine, RuneDustCost(t));
                CjAddNeed(el, RuneCraft.MatQty(t));
                CjAddNeed(6, RuneCraft.ShardCost(t));
                gold = RuneCraft.GoldCost(t);
                lvNeed = RuneCraft.Req[t];
                lvHave = Save.runeLevel;
                lvName = "Mestre de Runas";
            }
        }

        // Linhas de custo com o tanto que o baú já tem, verde quando dá.
        private string[] CjLines(int c, int step)
        {
            // The recipe call fills cjNeeds for this step before the loop below reads it.
            CjRecipe(c, step, out int gold, out int lvNeed, out int lvHave, out string lvName);
            List<string> rows = new List<string>();
            if (lvNeed > 0)
            {
                // The level row appears only when a level is required, so the tools track has
                // none. Min caps the shown amount, so 12 held against 5 needed shows 5/5.
                rows.Add((lvHave >= lvNeed ? "<color=#8af59a>✓ "
                    : "<color=#ffb0a0>• ") + lvName + " nível " + Mathf.Min(lvHave, lvNeed) + "/" +
                    lvNeed + "</color>");
            }

            foreach (CjNeed nd in cjNeeds)
            {
                int have = Save.mats[nd.mat];
                rows.Add((have >= nd.need ? "<color=#8af59a>✓ "
                    : "<color=#ffb0a0>• ") + Materials.Names[nd.mat] + "  " +
                    Mathf.Min(have, nd.need) + "/" + nd.need + "</color>");
            }

            if (gold > 0)
            {
                rows.Add((Save.gold >= gold ? "<color=#8af59a>✓ "
                    : "<color=#ffb0a0>• ") + "Ygras  " + Mathf.Min(Save.gold, gold) + "/" + gold + "</color>");
            }

            // Rune steps add a fixed note under the cost rows.
            if (c == 2 && step >= 1)
            {
                rows.Add("<color=#c8b8ff>runas elementais pedem o material do elemento</color>");
            }

            return rows.ToArray();
        }

        // Onde o próximo ingrediente mora. O material em falta do tipo certo vira
        // uma pergunta de lugar; sem pergunta, a estação de forjar.
        private bool CjAnchor(int c, int step, out Vector3 pos)
        {
            pos = Vector3.zero;
            // No anchor is given outside realm 0 or without a world generator or player.
            if (gen == null || gen.realm != 0 || player == null)
            {
                return false;
            }

            CjRecipe(c, step, out _, out _, out _, out _);
            // On the ground, materials already in stock are skipped. Only wood or one of the
            // listed material indices becomes a resource query, and the first missing one, in
            // cjNeeds order, that finds an anchor wins.
            if (!inSky)
            {
                foreach (CjNeed nd in cjNeeds)
                {
                    if (Save.mats[nd.mat] >= nd.need)
                    {
                        continue;
                    }

                    bool wood = Materials.IsWood(nd.mat);
                    bool fact = !wood && (nd.mat == 12 || nd.mat == PHay || nd.mat == 14 ||
                        nd.mat == 15 || nd.mat == 16 || nd.mat == PCrystal ||
                        nd.mat == PEmber || nd.mat == 20);
                    if (!wood && !fact)
                    {
                        continue;
                    }

                    cjResQ.wood = wood;
                    cjResQ.mat = nd.mat;
                    if (CraftResAnchor(cjResQ, out Vector3 best))
                    {
                        pos = best;
                        return true;
                    }
                }
            }

            // Otherwise the nearest station is chosen by flattened horizontal distance. Its prompt
            // must start with the station name, and a height above 140 must match inSky.
            string key = c == 2 ? "Mesa rúnica" : "Bigorna";
            Vector3 o = player.transform.position;
            float bd = float.MaxValue;
            bool hit = false;
            foreach (Interactable x in interactables)
            {
                if (x == null || x.prompt == null || !x.prompt.StartsWith(key, System.StringComparison.Ordinal) ||
                    (x.pos.y > 140f) != inSky)
                {
                    continue;
                }

                // Comparing squared lengths gives the same nearest station without square roots.
                float dd = (Combat.Flat(x.pos - o)).sqrMagnitude;
                if (dd < bd)
                {
                    bd = dd;
                    pos = x.pos;
                    hit = true;
                }
            }

            if (hit)
            {
                return true;
            }

            // Nem parcela nem estação que bata: o círculo de árvores da vila.
            if (!inSky)
            {
                pos = WorldGen.TreeCircle;
                return true;
            }

            // In the sky, with no matching station, there is no anchor to point at.
            return false;
        }

        // A jornada como alvos do guia no mapa, no máximo oito no total.
        private void CraftJourneyTargets(List<GuideTarget> into)
        {
            // The cap counts targets already in the list, so earlier callers can use up the eight
            // slots.
            for (int c = 0; c < 3 && into.Count < 8; c++)
            {
                if (!CjActive(c) || QuestHidden(CjKey[c]))
                {
                    continue;
                }

                int step = CjStep(c);
                GuideTarget t = GuideFor(CjKey[c]);
                t.main = false;
                t.craft = true;
                t.col = CraftGreen;
                t.sqIndex = -1;
                // The title counts completed steps: on step 3 of tools it reads 2/6.
                t.title = CjTitle[c] + "  " + (step - 1) + "/" + CjSteps(c);
                t.goal = CjGoal(c, step);
                // The anchor search and cost rows are recomputed at most every 0.7 seconds, unless
                // the step or the sky state changed since the values stored on the target.
                if (Time.unscaledTime - t.at > 0.7f || t.prog != step || t.sky != inSky)
                {
                    t.at = Time.unscaledTime;
                    t.prog = step;
                    t.sky = inSky;
                    t.ok = CjAnchor(c, step, out t.pos);
                    t.lines = CjLines(c, step);
                }

                t.count = 0;
                // The step hint is refreshed on every call from the cached position.
                t.step = StepHint(t.pos, t.ok);
                into.Add(t);
            }
        }

        // A jornada como missões do grimório, na forma do resto das missões:
        // pitch, passo a passo e recompensa.
        private void CraftJourneyEntries(List<QEntry> list)
        {
            for (int c = 0; c < 3; c++)
            {
                int step = CjStep(c);
                // Tracks not taken and paused tracks are left out; finished tracks stay listed as
                // done.
                if (step < 1)
                {
                    continue;
                }

                bool done = CjDone(c);
                string body = CjPitch(c);
                if (!done)
                {
                    string[] ln = CjLines(c, step);
                    // Cost rows are only appended while the track is unfinished.
                    body += "\n\nPara esta etapa:\n" + string.Join("\n", ln);
                }

                list.Add(new QEntry
                {
                    key = CjKey[c], main = false, craft = true, col = CraftGreen,
                    title = CjTitle[c], tag = "OFÍCIO",
                    goal = done ? "Concluída" : CjGoal(c, step),
                    status = done ? "Concluída  •  você chegou ao melhor grau"
                        : "Etapa " + step + " de " + CjSteps(c),
                    body = body,
                    reward = done ? "" : "Recompensa da etapa: " + CjGold(c, step) +
                             " Ygras e experiência de " + (c == 2 ? "mestre de runas" : "ferreiro"),
                    foot = "missão de ofício  •  termina sozinha quando o item é feito"
                });
            }
        }

        private static string CjPitch(int c)
        {
            // Any index beyond 1 gets the rune pitch, the same fallback as the other track
            // switches.
            switch (c)
            {
                case 0:
                    return "Uma série de missões até a Picareta e o Machado de Celestium. Mostro " +
                        "ao lado o minério, a madeira e as Ygras de cada uma, e o guia aponta onde pegar.";
                case 1:
                    return "Uma série de missões na bigorna: um equipamento de cada metal, do Cobre " +
                        "ao Celestial. O guia mostra o que falta e o nível de ferreiro de cada degrau.";
                default:
                    return "Uma série de missões na mesa rúnica: uma runa de cada raridade, da Comum " +
                        "à Celestial. O guia mostra o pó, os minérios e o nível de mestre de runas.";
            }
        }

        // Tutorial da primeira vez em cada estação (página do grimório).
        private bool DrawCraftTutorial(bool rune)
        {
            // Returns false once the tutorial has been seen, and true while it is being drawn.
            if (rune ? Save.tutRune : Save.tutSmith)
            {
                return false;
            }

            string[] pages = rune ? RuneTut : SmithTut;
            // tutPage is shared by both tutorials, so it is clamped to this one's page count.
            tutPage = Mathf.Clamp(tutPage, 0, pages.Length - 1);
            Color gold = rune ? VoxelFactory.Hex("b46bff") : VoxelFactory.Hex("ff9a3c");
            Rect mr = new Rect(Gui.W / 2f - 360f, Gui.H / 2f - 230f, 720f, 460f);

            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.45f));
            Gui.GlassPanel(mr, 20f);
            Gui.RoundRect(new Rect(mr.x + 24f, mr.y, mr.width - 48f, 3f),
                new Color(gold.r, gold.g, gold.b, 0.9f), 1.5f);
            Gui.Text(new Rect(mr.x + 28f, mr.y + 18f, mr.width - 56f, 36f),
                rune ? "MESA RÚNICA  ·  PRIMEIROS PASSOS" : "BIGORNA  ·  PRIMEIROS PASSOS", 24, gold,
                TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(mr.x + 28f, mr.y + 22f, mr.width - 56f, 30f),
                (tutPage + 1) + " / " + pages.Length, 16, new Color(1f, 1f, 1f, 0.6f),
                TextAnchor.UpperRight, 1);
            // The base style is built once and reused.
            if (descStyle == null)
            {
                descStyle = new GUIStyle(GUI.skin.label);
                descStyle.richText = true;
                descStyle.wordWrap = true;
                descStyle.fontSize = 16;
                descStyle.fontStyle = FontStyle.Bold;
                descStyle.normal.textColor = Color.white;
            }

            // The copy lets this page use size 18 without changing the shared style.
            GUIStyle ds = new GUIStyle(descStyle);
            ds.fontSize = 18;
            Gui.L(new Rect(mr.x + 32f, mr.y + 74f, mr.width - 64f, mr.height - 170f), pages[tutPage], ds);
            for (int p = 0; p < pages.Length; p++)
            {
                // Dots sit 18 pixels apart, starting half of pages × 18 left of the panel centre,
                // so the row is centred on it.
                Gui.RoundRect(new Rect(mr.center.x - pages.Length * 9f + p * 18f,
                    mr.yMax - 92f, 10f, 10f), p == tutPage ? gold : new Color(1f, 1f, 1f, 0.2f), 5f);
            }

            bool last = tutPage == pages.Length - 1;
            float e = 210f;
            float by = mr.yMax - 70f;
            if (tutPage > 0 && Gui.Button(new Rect(mr.x + 28f, by, 150f, 48f), "Voltar", Gui.PanelLight, 18, false))
            {
                tutPage--;
                Sfx.Play(Snd.Click, 0.4f, 1f);
            }

            if (!last)
            {
                if (Gui.Button(new Rect(mr.xMax - 28f - e, by, e, 48f), "Próximo",
                    Color.Lerp(gold, Color.black, 0.35f), 19, false))
                {
                    tutPage++;
                    Sfx.Play(Snd.Click, 0.4f, 1.15f);
                }

                if (Gui.Button(new Rect(mr.xMax - 36f - e * 2f, by, e - 20f, 48f), "Pular", Gui.PanelLight, 16, false))
                {
                    FinishTutorial(rune, false);
                }
            }
            else
            {
                // The rune tutorial offers its track while it is not taken or paused; the anvil
                // tutorial offers tracks 0 and 1 while either one is.
                bool offer = rune ? CjStep(2) < 1 : CjStep(0) < 1 || CjStep(1) < 1;
                if (offer && Gui.Button(new Rect(mr.xMax - 28f - e - 40f, by, e + 40f, 48f),
                    "Aceitar a missão", Color.Lerp(CraftGreen, Color.black, 0.4f), 19, false))
                {
                    FinishTutorial(rune, true);
                }

                if (Gui.Button(new Rect(mr.xMax - 40f - (offer ? e * 2f + 40f : e), by,
                    e - 20f, 48f), offer ? "Agora não" : "Entendi", Gui.PanelLight, 17, false))
                {
                    FinishTutorial(rune, false);
                }
            }

            // Mouse presses and releases are marked used, so other GUI controls in this pass
            // ignore clicks over the overlay.
            Event ev = Event.current;
            if (ev.type == EventType.MouseDown || ev.type == EventType.MouseUp)
            {
                ev.Use();
            }

            return true;
        }

        private void FinishTutorial(bool rune, bool accept)
        {
            if (rune)
            {
                Save.tutRune = true;
            }
            else
            {
                Save.tutSmith = true;
            }

            // The page is reset, so the other tutorial starts at its first page.
            tutPage = 0;
            if (accept)
            {
                if (rune)
                {
                    CjAccept(2);
                }
                else
                {
                    // Both tracks are accepted; CjAccept returns early on an active track, so only
                    // tracks not taken or paused start or resume.
                    CjAccept(0);
                    CjAccept(1);
                }
            }

            Sfx.Play(Snd.Click, 0.5f, 1.2f);
            WorldSave.Save();
        }
    }
}
