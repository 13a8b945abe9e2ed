/*
 * Draws the enhancement tab shared by the anvil (gear) and the rune table, and runs the upgrade
 * roll it starts. DrawPlusTab runs every GUI pass and has three panels: a sorted item list, a
 * preview of current and next-level stats, and the costs with an action button. The button starts
 * PlusRoutine, which spends the materials, plays the station animation, rolls success and writes
 * the result back. The two methods share plusSel, plusMsg, plusMsgT, plusMsgC, plusFlashT,
 * plusFlashOk and stationAnim. BuildEntranceCrown is separate: it assembles spinning voxel
 * decoration and a sky beam above a dungeon entrance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Aba +/- da bigorna (equipamentos) ou da mesa (runas): lista, prévia e materiais.</summary>
        private void DrawPlusTab(Rect r, float y, bool busy, bool rune)
        {
            Color accent = rune ? VoxelFactory.Hex("b46bff") : VoxelFactory.Hex("ff9a3c");
            Color bad = new Color(1f, 0.55f, 0.5f);
            Event e = Event.current;
            // The skill level is read once here and compared with Enhance.ReqLevel(next) further
            // down to gate the action.
            int skill = rune ? Save.runeLevel : Save.smithLevel;

            // lista dos itens à esquerda
            Rect list = new Rect(r.x + 20f, y, 300f, r.yMax - y - 20f);
            Gui.GlassInset(list, 12f);
            Gui.Text(new Rect(list.x + 14f, list.y + 10f, 270f, 24f), rune ? "SUAS RUNAS" : "SEUS EQUIPAMENTOS", 16, Gui.Electric, TextAnchor.UpperLeft, 1);
            List<Item> items = new List<Item>();
            foreach (Item it in Save.items)
            {
                // Keeps only runes in rune mode and only non-runes in gear mode.
                if ((it.type == ItemType.Rune) == rune) items.Add(it);
            }
            // Order: equipped items first, then higher rarity, then higher plus, then higher
            // Score, all descending.
            items.Sort((a, b) =>
            {
                bool ea = Save.IsEquipped(a);
                bool eb = Save.IsEquipped(b);
                if (ea != eb) return ea ? -1 : 1;
                if (a.rarity != b.rarity) return b.rarity.CompareTo(a.rarity);
                if (a.plus != b.plus) return b.plus.CompareTo(a.plus);
                return b.Score.CompareTo(a.Score);
            });
            // The selection survives between frames as a uid in plusSel. It is dropped if it
            // points to the other kind of item, and it falls back to the top of the sorted list.
            Item sel = Save.FindItem(plusSel);
            if (sel != null && (sel.type == ItemType.Rune) != rune) sel = null;
            if (sel == null && items.Count > 0)
            {
                sel = items[0];
                plusSel = sel.uid;
            }

            Rect view = new Rect(list.x + 6f, list.y + 40f, list.width - 12f, list.height - 50f);
            // Each row takes 64 px, so the content height is items.Count * 64. It is never shorter
            // than the view, so a short list does not scroll.
            plusScroll = GUI.BeginScrollView(view, plusScroll, new Rect(0f, 0f, view.width - 16f, Mathf.Max(view.height, items.Count * 64)));
            for (int k = 0; k < items.Count; k++)
            {
                Item it = items[k];
                Rect row = new Rect(0f, k * 64, view.width - 18f, 58f);
                // Rows more than one row outside the visible band are skipped. Example: with
                // scroll y 640 and view height 400, only rows whose y lies between about 576 and
                // 1104 are drawn.
                if (row.yMax < plusScroll.y - 64f || row.y > plusScroll.y + view.height + 64f) continue;
                bool on = sel == it;
                Gui.GlassRow(row, row.Contains(e.mousePosition), on, 10f);
                if (on) Gui.RoundRect(new Rect(row.x, row.y + 10f, 3f, row.height - 20f), accent, 1.5f);
                ItemIcons.Slot(new Rect(row.x + 6f, row.y + 5f, 48f, 48f), it, false, false);
                Gui.TextFit(new Rect(row.x + 60f, row.y + 6f, row.width - 66f, 22f), it.name, 14, it.RarityColor, TextAnchor.UpperLeft, 1);
                string tag = PlusTag(it);
                Gui.TextFit(new Rect(row.x + 60f, row.y + 30f, row.width - 66f, 20f), it.TypeName + (tag.Length > 0 ? "  ·  " + tag : ""), 12, Gui.GlassSub, TextAnchor.UpperLeft, 1);
                if (it.plus > 0)
                    Gui.Text(new Rect(row.xMax - 52f, row.y + 30f, 46f, 20f), "+" + it.plus, 14, Enhance.PlusColor(it.plus), TextAnchor.UpperRight, 2);
                // An invisible button covers the whole row. A click is ignored while busy or when
                // the row is already selected, and a real change also clears the last result
                // message.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none) && !busy && !on)
                {
                    plusSel = it.uid;
                    plusMsg = null;
                    Sfx.Play(Snd.Click, 0.4f, 1.2f, 0f);
                }
            }
            GUI.EndScrollView();
            if (items.Count == 0)
                Gui.Text(new Rect(list.x + 14f, list.y + 50f, 270f, 60f), rune ? "Você não tem runas." : "Você não tem equipamentos.", 14, Gui.GlassHint, TextAnchor.UpperLeft, 1);

            // painel do meio (prévia) e da direita (materiais)
            float midX = list.xMax + 16f;
            Rect mid = new Rect(midX, y, 470f, r.yMax - y - 20f);
            Gui.RoundRect(mid, new Color(1f, 1f, 1f, 0.04f), 14f);
            float sideX = mid.xMax + 16f;
            Rect side = new Rect(sideX, y, r.xMax - 20f - sideX, r.yMax - y - 20f);
            Gui.RoundRect(side, new Color(1f, 1f, 1f, 0.04f), 14f);
            // With nothing selected, only the exit button is drawn and the preview and cost panels
            // are skipped.
            if (sel == null)
            {
                if (Gui.Button(new Rect(side.x + 14f, side.yMax - 60f, side.width - 28f, 46f), rune ? "SAIR DA MESA" : "SAIR DA BIGORNA", Gui.PanelLight, 18, false) && !busy)
                    CloseStation();
                return;
            }

            // Fades linearly from 1 at plusFlashT, which PlusRoutine sets, to 0 after 1.2 s. For
            // example, 0.6 s later flash is 0.5.
            float flash = Mathf.Clamp01(1f - (Time.unscaledTime - plusFlashT) / 1.2f);
            Rect preview = new Rect(mid.x + 14f, mid.y + 14f, 190f, 190f);
            // During the flash the frame takes the success colour, with the level clamped to at
            // least 1, or grey on failure. Otherwise it uses the rarity colour.
            Color fc = flash > 0f ? (plusFlashOk ? Enhance.PlusColor(Mathf.Max(1, sel.plus)) : new Color(0.6f, 0.6f, 0.65f)) : sel.RarityColor;
            Gui.RoundRect(preview, new Color(fc.r, fc.g, fc.b, 0.09f + 0.35f * flash), 12f);
            if (flash > 0f) Gui.RoundFrame(preview, new Color(fc.r, fc.g, fc.b, flash), 2f + 3f * flash, 12f);
            ItemPreview.Draw(preview, sel, Save.look);
            float tx = preview.xMax + 16f;
            float tw = mid.xMax - tx - 14f;
            Gui.TextFit(new Rect(tx, mid.y + 16f, tw, 30f), Enhance.BaseName(sel.name), 20, sel.RarityColor, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(tx, mid.y + 48f, tw, 22f), RarityInfo.Name(sel.rarity) + "  ·  " + sel.TypeName, 14, new Color(1f, 1f, 1f, 0.65f), TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(tx, mid.y + 74f, tw, 56f), "+" + sel.plus, 46, Enhance.PlusColor(sel.plus), TextAnchor.UpperLeft, 2);
            // The ten pips have 4 px gaps and together span exactly tw: 10*pip + 9*4 + 4*... the
            // last pip ends at 9*(pip+4)+pip = tw.
            float pip = (tw - 36f) / 10f;
            for (int k = 0; k < 10; k++)
            {
                Color pc = k < sel.plus ? Enhance.PlusColor(k + 1) : new Color(1f, 1f, 1f, 0.12f);
                Gui.RoundRect(new Rect(tx + k * (pip + 4f), mid.y + 140f, pip, 10f), pc, 3f);
            }
            Gui.Text(new Rect(tx, mid.y + 156f, tw, 40f), rune ? "Cada + deixa a runa mais forte." : "Cada + deixa todos os atributos mais fortes.", 13, new Color(1f, 1f, 1f, 0.55f), TextAnchor.UpperLeft, 1);

            int next = sel.plus + 1;
            // The maximum level is +10. At the maximum, after is the item itself, so both columns
            // show the same values and the arrow column is hidden.
            bool maxed = sel.plus >= 10;
            Item after = maxed ? sel : Enhance.Preview(sel, next);
            float sy = preview.yMax + 18f;
            Gui.Text(new Rect(mid.x + 18f, sy, mid.width - 36f, 24f), maxed ? "NO MÁXIMO (+10)" : "AGORA  →  COM +" + next, 16, Gui.Electric, TextAnchor.UpperLeft, 1);
            sy += 30f;
            float c0 = mid.x + 22f;
            float c1 = mid.x + 250f;
            float c2 = mid.x + 350f;
            for (int k = 0; k < PlusStatNames.Length; k++)
            {
                float now = PlusStat(sel, k);
                float then = PlusStat(after, k);
                // Stats the item does not have (zero or less) get no row.
                if (now <= 0f) continue;
                // Indices 2 and 6 show a minus sign instead of a plus.
                string sign = k == 2 || k == 6 ? "-" : "+";
                Gui.Text(new Rect(c0, sy, 230f, 22f), PlusStatNames[k], 15, new Color(1f, 1f, 1f, 0.85f), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(c1, sy, 90f, 22f), sign + (now * 100f).ToString("0.#") + "%", 15, Color.white, TextAnchor.UpperLeft, 1);
                if (!maxed)
                    Gui.Text(new Rect(c2, sy, 110f, 22f), "→  " + sign + (then * 100f).ToString("0.#") + "%", 15, new Color(0.55f, 1f, 0.65f), TextAnchor.UpperLeft, 1);
                sy += 26f;
            }
            for (int k = 0; sel.perks != null && k < sel.perks.Count; k++)
            {
                float now = sel.perkVal != null && k < sel.perkVal.Count ? sel.perkVal[k] : 0f;
                // If the preview has no value for this perk, the current value is repeated.
                float then = after.perkVal != null && k < after.perkVal.Count ? after.perkVal[k] : now;
                // The perk id is clamped into the name table, so an out-of-range id shows the
                // first or last name and does not throw.
                Gui.TextFit(new Rect(c0, sy, 220f, 22f), SmithBook.PerkNames[Mathf.Clamp(sel.perks[k], 0, SmithBook.PerkNames.Length - 1)], 15, new Color(1f, 0.72f, 0.42f), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(c1, sy, 90f, 22f), (now * 100f).ToString("0.#") + "%", 15, Color.white, TextAnchor.UpperLeft, 1);
                if (!maxed)
                    Gui.Text(new Rect(c2, sy, 110f, 22f), "→  " + (then * 100f).ToString("0.#") + "%", 15, new Color(0.55f, 1f, 0.65f), TextAnchor.UpperLeft, 1);
                sy += 26f;
            }
            // Only runes with runeStat 0 get the extra effect-strength and per-hit-chance rows.
            // Power is shown as an integer percent, so 0.375 shows as 38.
            if (sel.type == ItemType.Rune && sel.runeStat == 0)
            {
                Gui.Text(new Rect(c0, sy, 230f, 22f), "Força do efeito", 15, Elements.Color(sel.element), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(c1, sy, 90f, 22f), Mathf.RoundToInt(sel.power * 100f).ToString(), 15, Color.white, TextAnchor.UpperLeft, 1);
                if (!maxed)
                    Gui.Text(new Rect(c2, sy, 110f, 22f), "→  " + Mathf.RoundToInt(after.power * 100f), 15, new Color(0.55f, 1f, 0.65f), TextAnchor.UpperLeft, 1);
                sy += 26f;
                Gui.Text(new Rect(c0, sy, 230f, 22f), "Chance por golpe", 15, Elements.Color(sel.element), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(c1, sy, 90f, 22f), Mathf.RoundToInt(Item.RuneChance(sel) * 100f) + "%", 15, Color.white, TextAnchor.UpperLeft, 1);
                if (!maxed)
                    Gui.Text(new Rect(c2, sy, 110f, 22f), "→  " + Mathf.RoundToInt(Item.RuneChance(after) * 100f) + "%", 15, new Color(0.55f, 1f, 0.65f), TextAnchor.UpperLeft, 1);
                sy += 26f;
            }

            // materiais e custo
            float mx = side.x + 16f;
            float mw = side.width - 32f;
            float my = side.y + 14f;
            Gui.Text(new Rect(mx, my, mw, 24f), "MATERIAIS", 17, Gui.Electric, TextAnchor.UpperLeft, 1);
            my += 30f;
            bool enough = true;
            // Defaults of -1 mean no ore and no extra material row. When the item is maxed no cost
            // is computed, so gold stays 0.
            int gold = 0, ore = -1, oreN = 0, dust = 0, shard = 0, extra = -1, extraN = 0;
            if (!maxed)
            {
                if (rune) Enhance.RuneCost(sel, next, out dust, out shard, out extra, out extraN, out gold);
                else Enhance.GearCost(sel, next, out ore, out oreN, out dust, out extra, out extraN, out gold);
                // CostRow moves my down by one row and, through the ref argument, clears enough
                // when the stock of that material is short.
                if (ore >= 0) CostRow(ref my, mx, mw, ore, oreN, ref enough);
                CostRow(ref my, mx, mw, PFine, dust, ref enough);
                if (shard > 0) CostRow(ref my, mx, mw, 6, shard, ref enough);
                if (extra >= 0 && extraN > 0) CostRow(ref my, mx, mw, extra, extraN, ref enough);
                Gui.Text(new Rect(mx, my, mw, 24f), gold + " Ygras", 17, Save.gold >= gold ? Gui.Accent : bad, TextAnchor.UpperLeft, 1);
                my += 34f;
                float chance = Enhance.ChanceOf(next);
                // Green at 99% or more, yellow from 60%, red below that.
                Color cc = chance >= 0.99f ? new Color(0.55f, 1f, 0.65f) : chance >= 0.6f ? new Color(1f, 0.85f, 0.4f) : bad;
                Gui.Text(new Rect(mx, my, mw, 26f), "Chance de sucesso: " + Mathf.RoundToInt(chance * 100f) + "%", 18, cc, TextAnchor.UpperLeft, 1);
                my += 28f;
                // The drop-on-fail text shows the level after a drop, clamped at 0. For example,
                // failing at +5 shows +4.
                Gui.TextFit(new Rect(mx, my, mw, 22f), chance >= 0.99f ? "Não falha." : Enhance.FailDrops(next) ? "Se falhar, volta para +" + Mathf.Max(0, sel.plus - 1) + " (o item nunca quebra)." : "Se falhar, só gasta os materiais.", 14, new Color(1f, 1f, 1f, 0.65f), TextAnchor.UpperLeft, 1);
                my += 30f;
            }

            // Only the first blocking reason is shown, checked in this order: already maxed, skill
            // level, materials, gold.
            string why = null;
            if (maxed) why = "Já está no +10";
            else if (skill < Enhance.ReqLevel(next)) why = (rune ? "Precisa de mestre de runas nível " : "Precisa de ferreiro nível ") + Enhance.ReqLevel(next);
            else if (!enough) why = "Faltam materiais";
            else if (Save.gold < gold) why = "Faltam Ygras";
            if (why != null)
                Gui.TextFit(new Rect(mx, my, mw, 24f), why, 16, bad, TextAnchor.UpperLeft, 1);
            else
                Gui.TextFit(new Rect(mx, my, mw, 24f), "+" + Enhance.XpFor(next, true) + (rune ? " exp. de mestre de runas" : " exp. de ferreiro"), 15, new Color(0.6f, 1f, 0.7f), TextAnchor.UpperLeft, 1);
            // The result message from PlusRoutine stays visible until plusMsgT, which is 5 s after
            // the roll.
            if (plusMsg != null && Time.unscaledTime < plusMsgT)
                Gui.TextFit(new Rect(mx, my + 28f, mw, 48f), plusMsg, 17, plusMsgC, TextAnchor.UpperLeft, 2);

            Rect go = new Rect(mx, side.yMax - 132f, mw, 60f);
            bool can = why == null && !busy;
            string label = busy ? (rune ? "ENCANTANDO..." : "APRIMORANDO...") : maxed ? "+10" : (rune ? "ENCANTAR  +" : "APRIMORAR  +") + next;
            // The costs computed in this frame are passed to the coroutine, which checks them
            // again before spending anything.
            if (Gui.Button(go, label, can ? Color.Lerp(accent, Color.black, 0.35f) : new Color(0.2f, 0.17f, 0.2f, 0.9f), 24, false) & can)
                StartCoroutine(PlusRoutine(sel, rune, next, ore, oreN, dust, shard, extra, extraN, gold));
            if (Gui.Button(new Rect(mx, side.yMax - 62f, mw, 46f), rune ? "SAIR DA MESA" : "SAIR DA BIGORNA", Gui.PanelLight, 18, false) && !busy)
                CloseStation();
        }

        /// <summary>Gasta os materiais, anima a bigorna ou a mesa e rola o resultado do +.</summary>
        private IEnumerator PlusRoutine(Item it, bool rune, int target, int ore, int oreN, int dust, int shard, int extra, int extraN, int gold)
        {
            // Stops at once if the item is gone or its level changed since the click, so a stale
            // request cannot skip or repeat a level.
            if (it == null || it.plus + 1 != target) yield break;
            // Stock and gold are checked again here because they may have changed between the draw
            // and the coroutine's start. On a shortfall it only beeps and stops, before
            // stationAnim is set.
            if ((ore >= 0 && Save.mats[ore] < oreN) || Save.mats[PFine] < dust || (shard > 0 && Save.mats[6] < shard)
                || (extra >= 0 && Save.mats[extra] < extraN) || Save.gold < gold)
            {
                Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f);
                yield break;
            }
            // 0 stands for the anvil and 1 for the table. The rune animation compares this with
            // craftStation and stops early if the player has switched station.
            int station = rune ? 1 : 0;
            // stationAnim stays true from here until the routine ends or stops at the player
            // check.
            stationAnim = true;
            plusMsg = null;
            // The costs are deducted and saved before the roll, so they are spent whatever the
            // outcome.
            if (ore >= 0) Save.mats[ore] -= oreN;
            Save.mats[PFine] -= dust;
            if (shard > 0) Save.mats[6] -= shard;
            if (extra >= 0 && extraN > 0) Save.mats[extra] -= extraN;
            Save.gold -= gold;
            WorldSave.Save();

            Color pc = Enhance.PlusColor(target);
            if (!rune)
            {
                Fx.Burst(AnvilTop, VoxelFactory.Hex("ff7a2a"), 10, 2f, 0.1f, 0.6f, -1f, 0.6f, null);
                // The number of strikes grows with the target level through integer division. For
                // example, target 7 gives 2 + 2 = 4 strikes and a second argument of 1 + 0.875 =
                // 1.875.
                yield return StrikeAnvil(2 + target / 3, 1f + target / 8f);
            }
            else
            {
                for (int k = 0; k < 5; k++)
                {
                    if (craftStation != station) break;
                    Fx.Ring(TableTop, 0.2f, new Color(pc.r, pc.g, pc.b, 0.75f), 16, 2f + k * 0.4f, 0f, 0.05f, 0.45f);
                    for (int m = 0; m < 5; m++)
                        Fx.Mote(TableTop + new Vector3(UnityEngine.Random.Range(-0.45f, 0.45f), 0f, UnityEngine.Random.Range(-0.45f, 0.45f)), Vector3.up * UnityEngine.Random.Range(0.8f, 1.8f), Color.white, pc, 0.06f, 0.8f, 0f);
                    Sfx.Play(Snd.Rune, 0.35f, 1f + k * 0.1f, 0f);
                    // The wait shrinks each pulse: 0.24, 0.22, 0.20, 0.18, 0.16 s, about 1 s for
                    // all five.
                    yield return new WaitForSeconds(0.24f - k * 0.02f);
                }
            }
            // If the player is gone after the animation, the routine clears stationAnim and ends
            // without rolling.
            if (player == null)
            {
                stationAnim = false;
                yield break;
            }

            Vector3 at = rune ? TableTop : AnvilTop;
            // The roll succeeds when the random draw is below Enhance.ChanceOf(target), the same
            // chance the tab displays.
            bool ok = rng.NextDouble() < Enhance.ChanceOf(target);
            if (ok)
            {
                Enhance.SetPlus(it, target);
                Fx.Ring(at, 0.2f, pc, 24, 4f + target * 0.35f, 0f, 0.1f, 0.5f);
                Fx.Burst(at + Vector3.up * 0.3f, pc, 12 + target * 2, 3.5f, 0.09f, 0.8f, -1.5f, 0.6f, null);
                // Targets of +7 and above add a second white ring, a louder loot sound and a
                // full-screen banner.
                if (target >= 7)
                    Fx.Ring(at + Vector3.up * 0.05f, 0.4f, Color.white, 28, 6f + target * 0.4f, 0f, 0.08f, 0.6f);
                Sfx.Play(rune ? Snd.Enchant : Snd.Forge, 1f, 1.25f, 0f);
                Sfx.Play(Snd.Loot, target >= 7 ? 0.9f : 0.6f, 1f + target * 0.03f, 0f);
                if (target >= 7)
                    Fx.Banner(it.name.ToUpperInvariant(), (rune ? "Encantada para +" : "Aprimorado para +") + target, pc, 2.4f);
                plusMsg = (rune ? "Encantada! Agora está +" : "Sucesso! Agora está +") + target;
                plusMsgC = new Color(0.55f, 1f, 0.65f);
                AddChat("", (rune ? "Você encantou: " : "Você aprimorou: ") + it.name, pc);
            }
            else
            {
                bool drop = Enhance.FailDrops(target);
                // On a failure that drops a level, the item loses one plus. The message below is
                // built afterwards, so it reports the level read after SetPlus.
                if (drop) Enhance.SetPlus(it, it.plus - 1);
                Fx.Burst(at + Vector3.up * 0.2f, new Color(0.55f, 0.55f, 0.6f), 12, 3f, 0.1f, 0.5f, 6f, 0.6f, null);
                Sfx.Play(Snd.Shatter, 0.55f, 1.2f, 0f);
                plusMsg = drop ? "Falhou! Voltou para +" + it.plus : "Falhou! O item continua +" + it.plus;
                plusMsgC = new Color(1f, 0.55f, 0.5f);
            }
            // These timestamps drive the preview flash and the message timeout in DrawPlusTab.
            plusFlashT = Time.unscaledTime;
            plusFlashOk = ok;
            plusMsgT = Time.unscaledTime + 5f;
            // XP is granted on both success and failure, and XpFor receives the outcome.
            if (rune) GainRuneXp(Enhance.XpFor(target, ok));
            else GainSmithXp(Enhance.XpFor(target, ok));
            // Stats and visuals are rebuilt only when the changed item is currently equipped.
            if (Save.IsEquipped(it))
            {
                ApplyStats(false);
                RefreshEquipment();
            }
            // A second save records the new plus, the XP and the result.
            WorldSave.Save();
            stationAnim = false;
        }

        /// <summary>Coroa de runas girando, cristais flutuantes e feixe ao céu sobre a entrada de uma dungeon.</summary>
        private void BuildEntranceCrown(Vector3 p, Zone z, bool open, Color c)
        {
            // The entrance frame supplies door height, half width and front/path depths, and the
            // pieces below are placed from these.
            WorldGen.EntranceFrame fr = WorldGen.FrameOf(p, z, open);
            float side = fr.halfW + 1f;
            // top sits one unit past half width above the door. For example, halfW 3, doorY 0,
            // doorH 6 gives side 4 and top = 6 - 1.65 + 4 = 8.35, with the crown at 11.55.
            float top = fr.doorY + fr.doorH - fr.halfW * 0.55f + side;
            Color light = Color.Lerp(c, Color.white, 0.5f);
            Transform crown = VoxelFactory.Pivot(root, new Vector3(p.x, top + 3.2f, fr.frontZ - 1.6f), "EntranceCrown");

            // anel de runas
            Transform ring = VoxelFactory.Pivot(crown, Vector3.zero, "RuneRing");
            ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 18f, 0f);
            // Ten stones on a circle of radius 2.6. Odd stones are raised by 0.35 and spin the
            // other way, and each has a slightly different bob speed so they do not move in step.
            for (int k = 0; k < 10; k++)
            {
                float a = k / 10f * Mathf.PI * 2f;
                Transform stone = VoxelFactory.Pivot(ring, new Vector3(Mathf.Cos(a) * 2.6f, k % 2 * 0.35f, Mathf.Sin(a) * 2.6f), "Rune");
                VoxelFactory.Cube(stone, Vector3.zero, new Vector3(0.42f, 0.7f, 0.3f), C("4a4660"), false, false, false, "v");
                // Thin glowing plates on the front and back faces of each stone, in the base
                // colour and in its lighter shade.
                VoxelFactory.Cube(stone, new Vector3(0f, 0.05f, -0.16f), new Vector3(0.18f, 0.42f, 0.04f), c, true, false, false, "v");
                VoxelFactory.Cube(stone, new Vector3(0f, 0.05f, 0.16f), new Vector3(0.18f, 0.42f, 0.04f), light, true, false, false, "v");
                Spinner sp = stone.gameObject.AddComponent<Spinner>();
                sp.speed = new Vector3(0f, k % 2 == 0 ? 40f : -30f, 0f);
                sp.bobAmount = 0.2f;
                sp.bobSpeed = 1.1f + k * 0.07f;
            }

            // núcleo
            Transform core = VoxelFactory.Pivot(crown, new Vector3(0f, 0.3f, 0f), "Core");
            // Two crossed cubes form the core: a cube tilted 45° on two axes and a tall bar turned
            // 45° about y.
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(0.9f, 0.9f, 0.9f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(45f, 0f, 45f);
            VoxelFactory.Cube(core, Vector3.zero, new Vector3(0.45f, 1.6f, 0.45f), light, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            Spinner coreSpin = core.gameObject.AddComponent<Spinner>();
            coreSpin.speed = new Vector3(0f, 60f, 0f);
            coreSpin.bobAmount = 0.25f;
            coreSpin.bobSpeed = 1.6f;

            // aro
            Transform hoop = VoxelFactory.Pivot(crown, new Vector3(0f, 0.3f, 0f), "Hoop");
            // Sixteen small cubes form an upright ring of radius 1.3 in the local XY plane. Every
            // fourth cube uses the lighter colour.
            for (int k = 0; k < 16; k++)
            {
                float a = k / 16f * Mathf.PI * 2f;
                VoxelFactory.Cube(hoop, new Vector3(Mathf.Cos(a) * 1.3f, Mathf.Sin(a) * 1.3f, 0f), new Vector3(0.16f, 0.16f, 0.16f), k % 4 == 0 ? light : c, true, false, false, "v");
            }
            hoop.gameObject.AddComponent<Spinner>().speed = new Vector3(25f, 50f, 0f);

            // cristais flutuantes: esquerda, direita e um acima
            for (int k = 0; k < 3; k++)
            {
                // k 0 goes left and k 1 goes right, each 2.2 beyond side. k 2 is centred, higher
                // up and further forward.
                float dx = k == 0 ? -side - 2.2f : k == 1 ? side + 2.2f : 0f;
                float cy = k == 2 ? top + 6.4f : top - 0.6f;
                float cz = k == 2 ? fr.frontZ + 1.5f : fr.frontZ - 1.2f;
                Transform crystal = VoxelFactory.Pivot(root, new Vector3(p.x + dx, cy, cz), "FloatCrystal");
                VoxelFactory.Cube(crystal, Vector3.zero, new Vector3(0.6f, 1.6f, 0.6f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                VoxelFactory.Cube(crystal, new Vector3(0f, 0.95f, 0f), new Vector3(0.36f, 0.5f, 0.36f), light, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                VoxelFactory.Cube(crystal, new Vector3(0f, -0.95f, 0f), new Vector3(0.3f, 0.45f, 0.3f), light, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                Spinner cs = crystal.gameObject.AddComponent<Spinner>();
                cs.speed = new Vector3(0f, k == 1 ? -35f : 35f, 0f);
                cs.bobAmount = 0.45f;
                cs.bobSpeed = 0.9f + k * 0.2f;
            }

            // feixe ao céu
            Transform beam = VoxelFactory.Pivot(root, new Vector3(p.x, top + 4.6f, fr.frontZ - 1.6f), "SkyBeam");
            float h = 0f;
            float[] widths = { 0.55f, 0.42f, 0.3f, 0.2f };
            // Four stacked segments 14, 18, 22 and 26 long, 80 in total. h accumulates so each
            // segment starts where the previous one ends, with centres at 7, 23, 43 and 67. The
            // segments narrow and lighten towards the top.
            for (int k = 0; k < 4; k++)
            {
                float len = 14f + k * 4f;
                VoxelFactory.Cube(beam, new Vector3(0f, h + len * 0.5f, 0f), new Vector3(widths[k], len, widths[k]), Color.Lerp(c, Color.white, k * 0.15f), true, false, false, "v");
                h += len;
            }
            // Ambient sparks are parented to root at ground level, 5 units in front of the path
            // depth, not under the crown pivot.
            MakeAmbientPs(root, "EntranceSparks", new Vector3(p.x, p.y + 0.4f, fr.pathZ - 5f), 5.5f, 4f, 40, c, light, new Vector2(0.12f, 0.3f), new Vector2(0.4f, 1.1f), 0.4f, true);
        }
    }
}
