/*
 * Runs the forge screen, the alchemist dialog, the rune fusion table and the setup of the
 * Firmament Tower area. DrawForge runs on every IMGUI event. It lays out type and template
 * buttons, a 7-wide by 20-tall paint grid edited by mouse drag, a material palette and the
 * evaluated result, and it calls ForgeNow once the cost is covered. The forge shares forgeGrid,
 * forgeMat, forgeName and the forgePainting/forgeErasing flags across frames, and descStyle is
 * shared with the rune table. BuildForgottenLife resets the tower state, then builds the beam, the
 * orbs, the interactables, the lights and the guardian NPC. RefreshColossusOrbs then recolors the
 * orbs from Save.colossi.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ============================================================
        //  FORJA — crie a própria arma voxel a voxel
        // ============================================================
        void DrawForge()
        {
            // The grid is filled lazily on the first draw, since every cell read below indexes
            // forgeGrid. PHay is passed as the template material, the same kind of value the
            // template buttons pass.
            if (forgeGrid == null) LoadTemplate(forgeType, PHay);
            Rect panel = new Rect(Gui.W / 2f - 800f, 60f, 1600f, TerrDropR);
            Gui.Box(panel, new Color(0.06f, 0.04f, 0.06f, 0.97f), VoxelFactory.Hex("ff9a3c"));
            Gui.Text(new Rect(panel.x + 30f, panel.y + TunnelCeil, 800f, CorruptCrossL), "FORJA  ·  crie sua arma voxel a voxel", ExploreCell, VoxelFactory.Hex("ff9a3c"));
            Gui.Text(new Rect(panel.x + 30f, panel.y + GalHoldZ1, panel.width - 60f, GlHalf), "Ygras " + Save.gold, 24, Gui.Accent, TextAnchor.UpperRight);

            // ---------- lado esquerdo: tipo + moldes ----------
            float lx = panel.x + 30f;
            float ty = panel.y + 76f;
            Gui.Text(new Rect(lx, ty, 300f, 28f), "TIPO (muda as habilidades)", PEmber, Gui.Electric);
            // Type buttons sit three per row. Picking a different type reloads its template,
            // replacing the current drawing; clicking the already selected type does nothing
            // because of the forgeType != t test.
            List<int> types = WeaponRegistry.ClassicIds();
            for (int i = 0; i < types.Count; i++)
            {
                int t = types[i];
                int col = i % 3, row = i / 3;
                Rect r = new Rect(lx + col * 86, ty + 32 + row * 38, GhX, TrSpeed);
                if (Gui.Button(r, WeaponRegistry.Names[t], Gui.PanelLight, 12, forgeType == t) && forgeType != t) { forgeType = t; LoadTemplate(t, PHay); }
            }
            float my = ty + 32 + Mathf.CeilToInt(TunnelCeil) * 38 + 10f;
            Gui.Text(new Rect(lx, my, 300f, 28f), "MODELOS PRONTOS", PEmber, Gui.Electric);
            // Each entry is an index into the Materials arrays. A template button keeps forgeType
            // and reloads its shape in that material, discarding any painted cells.
            int[] tmpl = { 12, PHay, 14, 15, 16, PEmber };
            for (int i = 0; i < tmpl.Length; i++)
            {
                // Two columns here, so i = 3 lands at column 1, row 1.
                int col = i % 2, row = i / 2;
                Rect r = new Rect(lx + col * 128, my + 32 + row * 50, 122f, CorruptCrossL);
                Color c = Color.Lerp(Gui.PanelLight, Materials.Colors[tmpl[i]], 0.35f);
                if (Gui.Button(r, Materials.Names[tmpl[i]].Replace("Minério de ", ""), c, 16)) LoadTemplate(forgeType, tmpl[i]);
            }
            if (Gui.Button(new Rect(lx, my + 32 + EgShowR + 8f, 250f, CorruptCrossL), "Limpar tudo", new Color(NarrOut, 0.12f, 0.12f, 0.95f), PEmber))
            {
                // -1 is the empty marker: empty cells are drawn as background and skipped by the
                // filled-cell highlights.
                for (int x = 0; x < 7; x++) for (int z = 0; z < 20; z++) forgeGrid[x, z] = -1;
                forgeDirty = true;
            }
            Gui.Text(new Rect(lx, my + 250f, FallFxR, 120f), "Esquerdo: pintar\nDireito: apagar\nA linha de baixo é o cabo.", 16, new Color(1, 1, 1, 0.6f));

            // ---------- grade 20x7 (de pé, cabo embaixo) ----------
            float cs = GlHalf;
            float gridX = panel.x + SerpentR, gridY = panel.y + 90f;
            // The grid is 7 columns by 20 rows of cs pixels, matching forgeGrid[x, z] with x in
            // 0..6 and z in 0..19.
            Rect grid = new Rect(gridX, gridY, 7f * cs, 20f * cs);
            Gui.Rect(new Rect(grid.x - 4, grid.y - 4, grid.width + 8, grid.height + 8), new Color(0, 0, 0, 0.6f));
            Event e = Event.current;
            for (int z = 0; z < 20; z++)
                for (int x = 0; x < 7; x++)
                {
                    // Screen y grows downward while z grows upward, so the row is PStar - z, which
                    // draws z = 0 (the handle) at the bottom. The cs - 2 size leaves a gap between
                    // cells.
                    Rect cell = new Rect(gridX + x * cs, gridY + (PStar - z) * cs, cs - 2, cs - 2);
                    int m = forgeGrid[x, z];
                    Color bg = ((x + z) & 1) == 0 ? new Color(0.14f, 0.12f, 0.2f) : new Color(0.17f, 0.15f, 0.24f);
                    // The lowest three rows (z 0, 1, 2) are tinted as the handle area, matching
                    // the hint text.
                    if (z < 3) bg = Color.Lerp(bg, new Color(0.4f, NarrOut, 0.2f), AltarStepRise); // cabo
                    Gui.Rect(cell, m < 0 ? bg : Materials.Colors[m]);
                    // Filled cells get a light strip on top, and a white dot when the material
                    // glows.
                    if (m >= 0) Gui.Rect(new Rect(cell.x, cell.y, cell.width, 5), new Color(1, 1, 1, AltarStepRise));
                    if (m >= 0 && Materials.Glows(m)) Gui.Rect(new Rect(cell.x + cell.width / 2 - 3, cell.y + cell.height / 2 - 3, 6, 6), Color.white);
                }
            // pintura por arraste
            if (grid.Contains(e.mousePosition))
            {
                int cx = Mathf.FloorToInt((e.mousePosition.x - gridX) / cs);
                int cyn = Mathf.FloorToInt((e.mousePosition.y - gridY) / cs);
                // This inverts the flip used when drawing: the topmost screen row, cyn = 0, maps
                // back to cz = PStar.
                int cz = PStar - cyn; // 0 = base
                EventType et = e.type;
                if (et == EventType.MouseDown) { forgePainting = e.button == 0; forgeErasing = e.button == 1; e.Use(); }
                // The range test keeps the indices inside forgeGrid before it is written.
                if ((et == EventType.MouseDown || et == EventType.MouseDrag) && cx >= 0 && cx < 7 && cz >= 0 && cz < 20)
                {
                    int v = forgeErasing ? -1 : (forgePainting ? forgeMat : forgeGrid[cx, cz]);
                    // A cell is written only when its value differs, so dragging over cells
                    // already set neither marks the grid dirty nor replays the sound. Erasing (v =
                    // -1) is silent.
                    if (forgeGrid[cx, cz] != v) { forgeGrid[cx, cz] = v; forgeDirty = true; if (v >= 0) Sfx.Play(Snd.Mine, AltarStepRise, 1.6f, 0.1f); }
                    // Consuming the event keeps other IMGUI controls from also acting on this
                    // click or drag.
                    e.Use();
                }
                // The hover frame is clamped to a valid column and row so it never draws outside
                // the grid.
                Rect hov = new Rect(gridX + Mathf.Clamp(cx, 0, 6) * cs, gridY + Mathf.Clamp(cyn, 0, PStar) * cs, cs - 2, cs - 2);
                Gui.Rect(new Rect(hov.x, hov.y, hov.width, 3), Color.white);
                Gui.Rect(new Rect(hov.x, hov.yMax - 3, hov.width, 3), Color.white);
            }
            // This is checked outside the hover test, so releasing the mouse anywhere ends the
            // drag mode.
            if (e.type == EventType.MouseUp) forgePainting = forgeErasing = false;

            // ---------- paleta de materiais ----------
            float palX = gridX + grid.width + 30f, palY = gridY;
            Gui.Text(new Rect(palX, palY - 4f, 300f, 28f), "MATERIAL", PEmber, Gui.Electric);
            for (int i = 0; i < ForgePalette.Length; i++)
            {
                int mi = ForgePalette[i];
                int col = i % 3, row = i / 3;
                // Tiles sit three per row. The stock count turns red at zero, but selecting an
                // unstocked material is still allowed; affordability is judged only through
                // canForge.
                Rect r = new Rect(palX + col * 112, palY + 28 + row * CorruptActiveCap, 106f, 64f);
                bool sel = forgeMat == mi;
                Gui.Box(r, sel ? Color.Lerp(Gui.PanelLight, Materials.Colors[mi], 0.35f) : Gui.Panel, sel ? Color.white : Materials.Colors[mi]);
                GUI.DrawTexture(new Rect(r.x + 6, r.y + 8, GlHalf, GlHalf), ItemIcons.Material(mi), ScaleMode.ScaleToFit);
                Gui.Text(new Rect(r.x + 46, r.y + 6, 60f, 22f), "x" + Save.mats[mi], 16, Save.mats[mi] > 0 ? Color.white : new Color(1, 0.5f, 0.5f));
                Gui.Text(new Rect(r.x + 46, r.y + 28, 60f, 22f), "T" + Materials.Tier[mi], 14, Gui.Accent);
                Gui.Text(new Rect(r.x + 4, r.yMax - GalHoldZ1, r.width - 8f, AltarTopR), Short(Materials.Names[mi]), 12, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter);
                // An invisible button over the whole tile, drawn last, makes the entire tile
                // select the material.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) forgeMat = mi;
            }

            // ---------- resultado ----------
            float rightX = palX + 336f + SvmFogCell, topY = gridY;
            UpdateForgePreview();
            Rect prevR = new Rect(rightX, topY, LumberRegrow, LumberRegrow);
            Gui.Rect(new Rect(prevR.x - 4, prevR.y - 4, prevR.width + 8, prevR.height + 8), new Color(0, 0, 0, 0.6f));
            if (forgeRT != null) GUI.DrawTexture(prevR, forgeRT, ScaleMode.ScaleToFit, false);

            // Evaluate derives the voxel count, average tier, rarity, gold cost and per-material
            // counts from the grid. These feed the stats, the cost text and ForgeNow, and all are
            // recomputed on every GUI event.
            ForgedWeapon.Evaluate(forgeGrid, out int count, out float avgTier, out Rarity rar, out int gold, out Dictionary<int, int> mats);
            float atk = ForgeAtk(count, avgTier, rar);
            // Sockets are the rarity's base plus one when the count reaches IceRaidLevel. ForgeNow
            // caps the stored value at 3.
            int sockets = RarityInfo.Sockets[(int)rar] + (count >= IceRaidLevel ? 1 : 0);

            float ry = prevR.yMax + FarCell;
            Gui.Text(new Rect(rightX, ry, LumberRegrow, 30f), "Nome", PEmber, Color.white);
            GUIStyle fieldStyle = new GUIStyle(GUI.skin.textField) { fontSize = 20 };
            // The name field accepts at most 28 characters.
            forgeName = GUI.TextField(new Rect(rightX + ExploreRadius, ry - 2f, 350f, TrSpeed), forgeName, 28, fieldStyle);
            Gui.Text(new Rect(rightX, ry + 42f, LumberRegrow, 30f), RarityInfo.Name(rar).ToUpperInvariant(), FounderTitle, RarityInfo.Color(rar));
            Gui.Text(new Rect(rightX, ry + DomeDown, LumberRegrow, 26f), count + " voxels  ·  nível médio " + avgTier.ToString("0.0"), PCrystal, Color.white);
            Gui.Text(new Rect(rightX, ry + 104f, LumberRegrow, 26f), "+" + Mathf.RoundToInt(atk * 100f) + "% de dano  ·  " + sockets + " engaste(s) de runa", PCrystal, Gui.Accent);

            // Forging needs at least 10 voxels, enough gold and every listed material. One short
            // material flips canForge to false and shows its entry in red.
            bool canForge = count >= 10 && Save.gold >= gold;
            StringBuilder cost = new StringBuilder();
            foreach (var kv in mats)
            {
                bool has = Save.mats[kv.Key] >= kv.Value;
                if (!has) canForge = false;
                cost.Append(has ? "<color=#dddddd>" : "<color=#ff7a6a>").Append(kv.Value).Append(' ').Append(Short(Materials.Names[kv.Key])).Append("</color>  ");
            }
            // Created once and shared with DrawRuneTable, so the font size set by whichever screen
            // draws first is the one kept.
            if (descStyle == null)
            {
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 16, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = Color.white;
            }
            Gui.L(new Rect(rightX, ry + CoreHalfGap, LumberRegrow, 90f), "Custo: " + cost + "<color=#ffd34d>" + gold + " Ygras</color>", descStyle);
            if (count < 10)
                Gui.Text(new Rect(rightX, ry + 226f, LumberRegrow, SvmFogCell), "Use pelo menos 10 voxels.", 16, new Color(1f, 0.5f, NarrIn));
            // The button is always drawn, but it only forges when canForge holds; otherwise it is
            // shown dimmed.
            if (Gui.Button(new Rect(rightX, panel.yMax - EgShowR, LumberRegrow, 64f), "FORJAR!", canForge ? Color.Lerp(VoxelFactory.Hex("ff9a3c"), Color.black, NarrOut) : new Color(0.2f, 0.18f, 0.2f, 0.9f), AscMax)) if (canForge) ForgeNow(count, avgTier, rar, gold, mats, atk, sockets);
            if (Gui.Button(new Rect(panel.xMax - 230f, panel.yMax - 76f, 200f, 54f), "FECHAR", Gui.PanelLight, PObsidian)) showForge = false;
        }

        /// <summary>
        /// Shortens material names for small labels: "Minério de " is dropped, "Cristal de "
        /// becomes "Cr. " and "Fragmento " becomes "Frag. ".
        /// </summary>
        static string Short(string n) => n.Replace("Minério de ", "").Replace("Cristal de ", "Cr. ").Replace("Fragmento ", "Frag. ");

        static float ForgeAtk(int count, float avgTier, Rarity rar)
        {
            // The count factor is clamped to 0.6..1.15. For example, 30 voxels gives 0.5, raised
            // to 0.6, and 69 or more voxels hit the 1.15 cap.
            float countBonus = Mathf.Clamp(count / 60f, 0.6f, 1.15f);
            // With average tier 3 and 30 voxels: (0.04 + 0.105) × 0.6 = 0.087, times the rarity's
            // StatMult. The UI shows this as a percentage.
            return (0.040f + 0.035f * avgTier) * RarityInfo.StatMult[(int)rar] * countBonus;
        }

        void ForgeNow(int count, float avgTier, Rarity rar, int gold, Dictionary<int, int> mats, float atk, int sockets)
        {
            // Gold and materials are spent before the item is built. Affordability was checked by
            // the caller through canForge in the same event.
            Save.gold -= gold;
            foreach (var kv in mats) Save.mats[kv.Key] -= kv.Value;
            var w = new Item
            {
                type = ItemType.Weapon, weaponType = forgeType, rarity = rar, level = Save.level,
                atk = atk, crit = (int)rar >= 2 ? 0.02f * (int)rar : 0f, sockets = Mathf.Min(3, sockets),
                name = string.IsNullOrEmpty(forgeName.Trim()) ? ItemGen.WeaponBase[forgeType] + " Forjada" : forgeName.Trim(),
                design = ForgedWeapon.Serialize(forgeGrid), crafted = true
            };
            Save.AddItem(w);
            if (!Save.OwnsWeapon(forgeType)) UnlockIfNew(w); // primeira arma desse tipo
            // The new item becomes this type's equipped weapon before the switch and the stat
            // recompute that follow.
            Save.weaponEquip[forgeType] = w.uid;
            showForge = false;
            SwitchToWeapon(forgeType);
            ApplyStats(false);
            RefreshEquipment();
            Color col = RarityInfo.Colors[(int)rar];
            Vector3 at = player.transform.position;
            Fx.Banner(w.name.ToUpperInvariant(), RarityInfo.Name(rar) + " · forjada por você!", col, 3f);
            Fx.Pillar(at, col, TunnelCeil, 1.2f, 1.2f);
            Fx.Sparks(at + Vector3.up * 1.2f, Vector3.up, VoxelFactory.Hex("ffb060"), IceRaidLevel, 12f, 1f, 0.6f);
            Sfx.Play(Snd.Anvil);
            Sfx.Play(Snd.Anvil, RollTime, 1.2f);
            Sfx.Play(Snd.Victory, 0.6f, NormDmg);
            AddChat("", "Você forjou: " + w.name + " (" + RarityInfo.Name(rar) + ")", col);
            // Spending, the new item and the equipment change are persisted together at the end.
            WorldSave.Save();
        }

        // ============================================================
        //  ALQUIMISTA — magias de alquimia
        // ============================================================
        void OpenAlchemyDialog()
        {
            // The dialog is rebuilt from scratch on every open. Each recipe line is green when
            // Crafting.Has says it is affordable, grey otherwise.
            Dialog d = new Dialog { title = "Alquimista Lira", color = VoxelFactory.Hex("b46bff") };
            StringBuilder sb = new StringBuilder();
            sb.Append("Traga materiais e eu transformo em magia engarrafada! As runas você mesmo grava na mesa rúnica, ligando os traços.\n");
            foreach (Recipe r in Crafting.Alchemy)
            {
                bool ok = Crafting.Has(Save, r.mats, r.gold);
                sb.Append(ok ? "<color=#5cff9a>" : "<color=#bbbbbb>").Append("• ").Append(r.name).Append(": ").Append(r.desc).Append("  [").Append(Crafting.Cost(r.mats, r.gold)).Append("]</color>\n");
            }
            d.text = sb.ToString();
            d.Add("Gravar runas (use a mesa rúnica ao lado)", () => { dialog = null; Fx.Text("Chegue perto da pedra rúnica e aperte F", player != null ? player.transform.position + Vector3.up * 2.4f : Vector3.zero, VoxelFactory.Hex("c89aff"), 0.8f, 2f); });
            d.Add("Fundir runas", () => { dialog = null; showRuneTable = true; });
            AddCraftJourneyOptions(d, OpenAlchemyDialog, true);
            foreach (Recipe r in Crafting.Alchemy)
            {
                // A per-iteration copy, so each option's closure crafts its own recipe.
                Recipe rec = r;
                d.Add(r.name, () =>
                {
                    // Stock is rechecked at click time, because it may have changed since the text
                    // was built; a failed check only beeps.
                    if (!Crafting.Has(Save, rec.mats, rec.gold)) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); return; }
                    Crafting.Pay(Save, rec.mats, rec.gold);
                    rec.craft(this);
                    Sfx.Play(Snd.Glug, 0.6f, 1.3f, 0.06f); Sfx.Play(Snd.Blink, 0.5f, 1.5f, 0.06f);
                    if (player != null) Fx.Burst(player.transform.position + Vector3.up, VoxelFactory.Hex("b46bff"), PEmber, 4f, 0.12f, RollTime, -2f, 0.6f);
                    WorldSave.Save();
                    // Reopening rebuilds the text, so the green and grey states reflect the new
                    // stock.
                    OpenAlchemyDialog();
                });
            }
            d.Add("Fechar", Close);
            dialog = d;
        }

        // ============================================================
        //  RUNAS — raridade do dropado depende da tier
        // ============================================================
        static Rarity RarityFromTier(int tier, System.Random rng)
        {
            // Maps a tier to a rune rarity. Tier 1 is always Common, and tiers 2 to 5 roll between
            // two rarities. Any other tier, including 0 or negatives, gives Celestial. For
            // example, tier 4 with a roll of 0.8 fails the 0.75 test and gives Legendary.
            switch (tier)
            {
                case 1: return Rarity.Common;
                case 2: return rng.NextDouble() < 0.7 ? Rarity.Rare : Rarity.Common;
                case 3: return rng.NextDouble() < 0.6 ? Rarity.Rare : Rarity.Epic;
                case 4: return rng.NextDouble() < 0.75 ? Rarity.Epic : Rarity.Legendary;
                case 5: return rng.NextDouble() < 0.8 ? Rarity.Legendary : Rarity.Epic;
                default: return Rarity.Celestial;
            }
        }

        void DrawRuneTable()
        {
            if (descStyle == null)
            {
                // Same lazy style as the forge, but with PCrystal as the font size if this screen
                // creates it first.
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = PCrystal, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = Color.white;
            }
            Rect panel = new Rect(Gui.W / 2f - 720f, 90f, 1440f, 880f);
            Color c = VoxelFactory.Hex("b46bff");
            Gui.Box(panel, new Color(0.06f, 0.04f, 0.1f, 0.97f), c);
            Gui.Text(new Rect(panel.x + 30f, panel.y + TunnelCeil, 800f, CorruptCrossL), "FUSÃO DE RUNAS", 34, c);
            Gui.Text(new Rect(panel.x + 30f, panel.y + GalHoldZ1, panel.width - 60f, GlHalf), "Pó de Runa " + Save.mats[PFine] + "     Ygras " + Save.gold, PObsidian, Color.white, TextAnchor.UpperRight);

            float lx = panel.x + 30, ty = panel.y + EgAnimR;
            Gui.Text(new Rect(lx, ty, 680f, 30f), "FUNDIR  (3 runas do mesmo elemento e raridade → 1 melhor)", 20, Gui.Electric);
            // agrupa runas soltas idênticas
            Dictionary<int, List<Item>> groups = new Dictionary<int, List<Item>>();
            foreach (Item it in Save.items)
            {
                // Equipped runes are left out, so only loose runes can be fused.
                if (it.type != ItemType.Rune || Save.IsEquipped(it)) continue;
                // Runes group only when plus, runeStat, element and rarity all match, each in its
                // own decimal position. For example, plus 1, runeStat 2, element 3 and rarity 1
                // give 102031.
                int key = it.plus * 100000 + it.runeStat * 1000 + (int)it.element * 10 + (int)it.rarity;
                if (!groups.TryGetValue(key, out List<Item> g)) groups[key] = g = new List<Item>();
                g.Add(it);
            }
            int row = 0;
            foreach (var kv in groups)
            {
                List<Item> g = kv.Value;
                Item sample = g[0];
                Rect r = new Rect(lx, ty + CorruptDonutOuter + row * 78, 680f, ExploreRadius);
                // Listing stops when the next row would run past the panel's lower margin.
                if (r.yMax > panel.yMax - 90f) break;
                Gui.Box(r, Gui.Panel, sample.RarityColor);
                ItemIcons.Slot(new Rect(r.x + 8, r.y + 7, 56, 56), sample);
                Gui.Text(new Rect(r.x + 76, r.y + 8, 400f, 26f), sample.TypeName + " · " + RarityInfo.Name(sample.rarity), PEmber, sample.RarityColor);
                Gui.Text(new Rect(r.x + 76, r.y + GlHalf, 400f, SvmFogCell), "Você tem " + g.Count, 15, new Color(1, 1, 1, 0.6f));
                // Fusion costs 50 × (rarity index + 1) gold, so rarity 2 costs 150. Rarity index 4
                // and above gets no fuse button at all.
                bool can = g.Count >= 3 && (int)sample.rarity < 4 && Save.gold >= 50 * ((int)sample.rarity + 1);
                if ((int)sample.rarity < 4 && Gui.Button(new Rect(r.xMax - SideBuildR, r.y + 10, 210f, 50f), "Fundir (" + 50 * ((int)sample.rarity + 1) + " Ygras)", can ? Color.Lerp(c, Color.black, 0.35f) : new Color(0.2f, 0.18f, 0.22f, 0.9f), PCrystal))
                {
                    if (can)
                    {
                        int maxLv = 0;
                        // Takes the first three runes of the group and keeps the highest level
                        // among them for the result.
                        for (int i = 0; i < 3; i++) { maxLv = Mathf.Max(maxLv, g[i].level); Save.items.Remove(g[i]); }
                        Save.gold -= 50 * ((int)sample.rarity + 1);
                        // Runes with a runeStat are remade through RuneCraft one rarity higher.
                        // Others get a fresh ItemGen rune of the next rarity, the same element and
                        // the kept level.
                        Item upg = sample.runeStat > 0
                            ? RuneCraft.Make(6 + sample.runeStat, (int)sample.rarity + 1, 1f, Save.runeLevel, MakerName, rng)
                            : ItemGen.Rune(rng, maxLv, (Rarity)((int)sample.rarity + 1), sample.element);
                        GiveItem(upg, player.transform.position, false);
                        Sfx.Play(Snd.Rune, 1f, 1.2f);
                        WorldSave.Save();
                        // Ends this pass after one fusion. The groups are rebuilt from Save.items
                        // on the next draw.
                        break;
                    }
                }
                row++;
            }
            if (groups.Count == 0) Gui.Text(new Rect(lx, ty + CorruptCrossL, 680f, 30f), "Você ainda não tem runas soltas.", PCrystal, new Color(1, 1, 1, 0.5f));
            if (Gui.Button(new Rect(panel.xMax - 230f, panel.yMax - 76f, 200f, 54f), "FECHAR", Gui.PanelLight, PObsidian)) showRuneTable = false;
        }

        // ============================================================
        //  TORRE DO FIRMAMENTO - Vida Esquecida
        // ============================================================
        int ColossiDone { get { int n = 0; for (int i = 0; i < 5; i++) if ((Save.colossi & (1 << i)) != 0) n++; return n; } }

        /// <summary>
        /// FKC is a 2D point whose y holds the world z coordinate.
        /// </summary>
        static Vector3 FKCenter3 { get { return new Vector3(WorldGen.FKC.x, 0f, WorldGen.FKC.y); } }

        bool TowerNoFly(Vector3 p)
        {
            if (gen == null || gen.realm != 0 || inSky) return false;
            float dx = p.x - WorldGen.FKC.x, dz = p.z - WorldGen.FKC.y;
            // Squared distance avoids a square root. For example, dx 100 and dz 130 give 26900,
            // under 170² = 28900, so flight is blocked. Outside realm 0, or while inSky, this is
            // never blocked.
            return dx * dx + dz * dz < 170f * 170f;
        }

        void BuildForgottenLife()
        {
            // The cached tower state is reset before the early return, so a world without a tower
            // keeps no stale beam or orbs. A mask of -1 makes the next RefreshColossusOrbs call
            // repaint.
            fkOrbMask = -1;
            fkRegion = -2;
            fkInMist = false;
            fkBeamPivot = null;
            for (int i = 0; i < fkOrbs.Length; i++) fkOrbs[i] = null;
            if (gen == null || gen.realm != 0 || gen.fkTop <= 0f) return;

            Vector3 beamBase = new Vector3(gen.fkLake.x, gen.fkTop + RippleSpeed, gen.fkLake.z);
            fkBeamPivot = new GameObject("FirmamentBeam").transform;
            fkBeamPivot.SetParent(root, false);
            fkBeamPivot.position = beamBase;
            ShrineBeam.Create(fkBeamPivot, beamBase, true, 1400f, C("8affd8"), GalHoldY);
            // Builds at most five orbs, bounded by both the fkOrbs array and the generated
            // positions.
            for (int i = 0; i < 5 && i < gen.fkOrbs.Count; i++)
            {
                GameObject orb = VoxelFactory.Cube(root, gen.fkOrbs[i] + Vector3.up * 0.55f, Vector3.one * 0.8f,
                    C("33ff99"), true, false, true, "v");
                orb.transform.rotation = Quaternion.Euler(45f, 45f, 0f);
                Spinner s = orb.AddComponent<Spinner>();
                s.speed = new Vector3(0f, 60f, 0f); s.bobAmount = 0.15f; s.bobSpeed = 1.6f;
                // The renderer is kept so RefreshColossusOrbs can swap its material later.
                fkOrbs[i] = orb.GetComponent<Renderer>();
            }
            RefreshColossusOrbs();

            BuildGreatFracture();

            interactables.Add(new Interactable { pos = gen.fkReturnStone + Vector3.up * 0.5f, radius = GalHoldY,
                prompt = "Pedra do Retorno: voltar ao último Altar da Ascensão", use = UseReturnStone });
            for (int i = 0; i < gen.fkAltars.Count; i++)
            {
                // A per-iteration copy, so each altar's closure memorizes its own 1-based number.
                int k = i + 1;
                interactables.Add(new Interactable { pos = gen.fkAltars[i], radius = 2.8f,
                    prompt = "Altar da Ascensão " + Roman[i] + ": memorizar", use = () => MemorizeAltar(k, true) });
            }

            // o Lago da Luz Eterna
            interactables.Add(new Interactable { pos = gen.fkLake + Vector3.up * 0.4f, radius = 9.5f,
                prompt = "Beber do Lago da Luz Eterna", use = () => DrinkLake() });
            // a escada que desce de volta ao pé da Torre
            interactables.Add(new Interactable { pos = gen.fkTopArrival + Vector3.up * 0.2f, radius = 3f,
                prompt = "Descer da Torre (volta ao pé da torre)", use = () =>
                {
                    // Moves the player to a point offset 3 units along x from the return stone.
                    FkGo(gen.fkReturnStone + new Vector3(3f, 0.4f, 0f));
                    Toast("Torre do Firmamento", "de volta ao pé da torre", C("33ff99"));
                } });

            Vector3 o = gen.fkOculus; Color gold = C("ffcf5a");
            for (int i = 0; i < 5; i++)
            {
                Transform lb = new GameObject("HallLightShaft").transform;
                lb.SetParent(root, false);
                // Shaft 0 sits at the oculus center; shafts 1 to 4 take the diagonal corners. For
                // example, i = 1 gives (-3.2, +3.2) and i = 4 gives (+3.2, -3.2).
                Vector3 off = i == 0 ? Vector3.zero : new Vector3((i % 2 == 0 ? 1f : -1f) * 3.2f, 0f, (i < 3 ? 1f : -1f) * 3.2f);
                lb.position = o + off;
                // Corner shafts tilt 8 degrees following the sign of their offset; the center
                // shaft only gets the base tilt.
                lb.rotation = Quaternion.Euler(TreeGuideArtS + (i == 0 ? 0f : 8f * Mathf.Sign(off.z)), 0f,
                    i == 0 ? 0f : 8f * Mathf.Sign(off.x));
                ShrineBeam.Create(lb, lb.position, true, 35f, gold, i == 0 ? GalHoldY : 1.4f);
            }
            Light hl = new GameObject("HallLight").AddComponent<Light>();
            hl.transform.SetParent(root, false);
            hl.transform.position = gen.fkHall + Vector3.up * TunnelCeil;
            hl.type = LightType.Point; hl.color = gold; hl.range = CpEventR; hl.intensity = RuneTrigger;

            Vector3 gp = gen.fkGuardianPos;
            MakeNpc("Guardiã Lunara", "Guardiã do Reino Corrompido", gp, new CharacterLook
            {
                gender = 1, hairStyle = 9, hairO = C("dfe8ff"), skinO = C("f2dfc8"),
                eyeO = C("5ec8ff"), outfitO = C("5b2a5c"), accentO = C("5b2a5c"),
                accessory = 5
            }, () => OpenGuardian());
        }

        /// <summary>Os orbes dos Colossos mostram quais metades da Torre já foram restauradas.</summary>
        void RefreshColossusOrbs()
        {
            // Skips the work while the completion mask is unchanged, so the first call after a
            // build repaints.
            if (fkOrbMask == Save.colossi) return;
            fkOrbMask = Save.colossi;
            for (int i = 0; i < 5; i++)
            {
                if (fkOrbs[i] == null) continue;
                // Bit i of Save.colossi marks colossus i as done. Done orbs take that monster's fx
                // color at full scale; the others stay green and scaled by RollTime.
                bool done = (Save.colossi & (1 << i)) != 0;
                int id = MonsterDefs.ColossusId(i);
                Color oc = done && id >= 0 ? MonsterDefs.Get(id).fx : C("33ff99");
                fkOrbs[i].sharedMaterial = VoxelFactory.Unlit(oc);
                fkOrbs[i].transform.localScale = Vector3.one * (done ? 1f : RollTime);
            }
        }
    }
}
