/*
 * Keeps passive tree edits reversible until the player confirms them, draws the skill loadout
 * panel, and applies the rules for moving skills between the six slots of each weapon. It also
 * paints the animated backdrop behind the tree and decides when two players may fight in PK mode.
 * A non-null treeSnapshot marks an open edit session. TreeBeginEdit opens it, and TreeConfirm or
 * TreeRevert closes it. TreeClosedCheck reverts the session if the tree is hidden while it is
 * still open. The loadout code reads and writes slots through LoadSlotCode, SetKeySlot and
 * SetLoadout, then persists through the override callbacks or WorldSave.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using System;
using System.Text;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Passive tree editing, skill loadout panel and PK/PvP mode.</summary>
    public partial class WorldMode
    {
        // ==================== PASSIVE TREE (skill tree like MoL/PoE) ====================
        void TreeBeginEdit()
        {
            // Calling this again while a session is open keeps the first snapshot, so a revert
            // always returns to the state from before the whole session rather than the latest
            // change.
            if (treeSnapshot != null) return;
            treeSnapshot = new List<int>(Save.passives);
            // The ranks are cloned so that later writes into Save.ranks leave the snapshot
            // untouched.
            treeRanksSnapshot = (int[])Save.ranks.Clone();
            treeResetPending = false;
        }
        void TreeConfirm()
        {
            if (treeSnapshot == null) return;
            // The fee is charged only when the session included a reset, the level is above
            // AscMax, and no override is installed. With 4,999 gold the toast fires and the method
            // returns with the session still open, so the player can still revert.
            if (treeResetPending && Save.level > AscMax && TreeOverride == null)
            {
                if (Save.gold < 5000)
                {
                    Toast("Árvore de passivas", "Ygras insuficientes para resetar (" + 5000.ToString("N0") + ")", new Color(1f, 0.5f, 0.4f)); Sfx.Play(Snd.Click, 0.5f, 1.4f, 0); return;
                }
                // The gold is deducted before the snapshot is dropped, so the save below includes
                // the deduction.
                Save.gold -= 5000;
            }
            treeSnapshot = null; treeRanksSnapshot = null; treeResetPending = false;
            // When an override is present, its save callback replaces the world save entirely.
            if (TreeOverride != null) TreeOverrideSave?.Invoke(); else WorldSave.Save();
            Sfx.Play(Snd.TreeConfirm, 1.6f, 1f, 0); Toast("Árvore de passivas", "Alterações salvas", Gui.Accent);
        }
        void TreeRevert()
        {
            if (treeSnapshot == null) return;
            // The passives list is restored in place with Clear and AddRange rather than by
            // assigning a new list.
            Save.passives.Clear(); Save.passives.AddRange(treeSnapshot);
            // Ranks are copied back only when the array lengths match. On a mismatch the current
            // ranks stay as they are, while the passives are still reverted.
            if (treeRanksSnapshot != null && treeRanksSnapshot.Length == Save.ranks.Length) Array.Copy(treeRanksSnapshot, Save.ranks, Save.ranks.Length);
            treeSnapshot = null; treeRanksSnapshot = null; treeResetPending = false;
            // Derived stats are recomputed from the restored passives and ranks.
            ApplyStats();
            Sfx.Play(Snd.Click, 0.6f, 0.8f, 0);
        }
        void TreeClosedCheck()
        {
            // With the tree hidden, each call turns the guide off and closes the job tree if its
            // timer is non-negative.
            if (!showTree) treeGuideOn = false;
            if (!showTree && jobTreeOpenT >= 0f) JobTreeClose();
            // Closing the tree without confirming discards the changes and shows a toast.
            if (!showTree && treeSnapshot != null)
            {
                TreeRevert();
                Toast("Árvore de passivas", "Alterações descartadas (não confirmadas)", new Color(1f, 0.8f, 0.5f));
            }
        }

        // ==================== HABILIDADES: as 4 teclas 1-4 de cada arma ficam vazias  ====================
        // até o jogador escolher quais 4 habilidades (buffs, invocações...) quer usar em cada uma
        static string[] LoadSlotKeys { get { for (int k = 0; k < 6; k++) loadSlotKeys[k] = SkillKeys.LabelOf(k); return loadSlotKeys; } }
        /// <summary>
        /// Maps panel slot 0..5 to a stored code. Slots 0 and 1 are the weapon's Q/E loadout, and
        /// slots 2..5 are key slots 0..3. A negative code is drawn as empty.
        /// </summary>
        int LoadSlotCode(int w, int s) { return s == 0 ? Save.LoadoutA(w) : s == 1 ? Save.LoadoutB(w) : KeySlot(w, s - 2); }

        // troca de habilidades dentro de uma arma, mesma ideia do LoL: coloca a escolhida na tecla escolhida
        void DrawLoadoutPanel(Rect r)
        {
            List<int> tabs = new List<int>();                  // só as armas que o jogador pode equipar
            // Tabs list only equipped weapons the save owns, with duplicates skipped and negative
            // entries ignored.
            foreach (int e in Save.equipped) if (e >= 0 && Save.OwnsWeapon(e) && !tabs.Contains(e)) tabs.Add(e);
            if (tabs.Count == 0) tabs.Add(Save.weapon);
            // The selected tab falls back first to the current weapon, then to the first tab, so
            // loadoutWeaponTab always names a listed weapon.
            if (!tabs.Contains(loadoutWeaponTab)) loadoutWeaponTab = Save.weapon;
            if (!tabs.Contains(loadoutWeaponTab)) loadoutWeaponTab = tabs[0];
            // EnsureKeySlots runs before any key slot is read below.
            EnsureKeySlots();
            // ---- fundo: tudo dentro deste painel, nada invade as abas em volta ----
            Gui.Box(r, Gui.Panel);
            Gui.Text(new Rect(r.x + 14, r.y + 12, r.width - 32, 30), "HABILIDADES (Q / E / 1-4)", 21, Gui.Accent, TextAnchor.UpperLeft);
            // ---- abas de armas ----
            float tw = (r.width - 32 - 6 * (tabs.Count - 1)) / tabs.Count;
            for (int ti = 0; ti < tabs.Count; ti++)
                if (Gui.Button(new Rect(r.x + 14 + ti * (tw + 6), r.y + 48, tw, 26), WeaponRegistry.Names[tabs[ti]], Gui.PanelLight, Gui.TextCol, loadoutWeaponTab == tabs[ti]))
                { loadoutWeaponTab = tabs[ti]; loadScroll = Vector2.zero; }
            int w = loadoutWeaponTab;
            Weapon wp = WeaponRegistry.Sample(w);
            Color wCol = wp.FxColor;
            // ---- os seis slots desta arma: 2 (Q, E) + 4 (teclas 1-4) ----
            float sy = r.y + 100, sh = 6, sw = (r.width - 32 - sh * 5 - 10) / 6;
            for (int s = 0; s < 6; s++)
            {
                // The extra 10 pixels for s >= 2 visually separate Q/E from keys 1-4.
                float sx = r.x + 14 + s * (sw + sh) + (s >= 2 ? 10 : 0);
                Rect cell = new Rect(sx, sy, sw, sw);
                int code = LoadSlotCode(w, s);
                bool picking = loadSel == s;
                Gui.RoundRect(cell, picking ? new Color(wCol.r, wCol.g, wCol.b, 0.28f) : new Color(1, 1, 1, 0.05f), 10);
                Gui.RoundFrame(cell, picking ? Gui.Accent : new Color(1, 1, 1, 0.2f), picking ? 2.5f : 1f, 10);
                if (code >= 0)
                {
                    Color prevCol = GUI.color;
                    // Skills that are not open are tinted to 35% alpha. GUI.color is restored
                    // afterwards so later drawing is unaffected.
                    GUI.color = KeyCodeOpen(w, code) ? Color.white : new Color(1, 1, 1, 0.35f);
                    GUI.DrawTexture(new Rect(cell.x + 6, cell.y + 6, cell.width - 12, cell.height - 12), SkillIcons.Get(KeyName(w, code), KeyColor(w, code)), ScaleMode.ScaleToFit, true);
                    GUI.color = prevCol;
                }
                else Gui.Text(cell, "vazio", 12, new Color(1, 1, 1, 0.35f), TextAnchor.MiddleCenter);
                Gui.KeyCap(new Rect(cell.x - 4, cell.y - 6, 26, 26), LoadSlotKeys[s]);
                // An invisible button over the whole cell, drawn after the visuals, makes the
                // entire square clickable to select that slot.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none)) { loadSel = s; Sfx.Play(Snd.Click, 0.5f, 1.2f, 0); }
            }
            sy += sw + 10;
            // ---- instrução ----
            int onSlot = LoadSlotCode(w, loadSel);
            string hint = loadSel < 2 ? "Escolha a habilidade do " + LoadSlotKeys[loadSel] + " (só habilidades da arma)" : "Escolha a habilidade da tecla " + LoadSlotKeys[loadSel];
            Gui.Text(new Rect(r.x + 14, sy, r.width - 140, 22), hint, 14, new Color(1, 1, 1, 0.7f), TextAnchor.UpperLeft);
            // Only key slots 1-4 offer "Esvaziar", and only when they hold something. Q/E can only
            // be changed by swapping in another weapon skill.
            if (loadSel >= 2 && onSlot >= 0 && Gui.Button(new Rect(r.xMax - 100, sy - 4, 102, 28), "Esvaziar", Gui.PanelLight, Gui.TextCol, false))
            { SetKeySlot(w, loadSel - 2, -1); SaveLoadout(); }
            sy += 30;
            // ---- lista do que o jogador pode pôr na tecla escolhida ----
            List<int> codes = new List<int>();                 // códigos: habilidades da arma · 100+ grimório
            // List codes are weapon pool indexes from 0, plus grimoire skills offset by 100.
            // Entries that GrimLocked reports are left out entirely, while KeyCodeOpen only dims
            // an entry.
            for (int i = 0; i < wp.PoolCount; i++) if (!GrimLocked(w, i)) codes.Add(i);
            for (int i = 0; i < ClassSkills.Count(w); i++) if (!GrimLocked(w, 100 + i)) codes.Add(100 + i);
            Rect viewport = new Rect(r.x + 8, sy, r.width - 14, r.yMax - 72 - sy);
            float rows = viewport.width - 26;                  // largura útil da lista (desconta a barra e as margens)
            float[] rowH = new float[codes.Count];
            float rowsH = 0;
            // All row heights are measured up front so the scroll content height is known before
            // BeginScrollView. Each row is at least 74 pixels, with the description wrapped at the
            // list width minus 100.
            for (int i = 0; i < codes.Count; i++) { rowH[i] = Mathf.Max(74, 30 + wrapSmall.CalcHeight(Gui.C(KeyDesc(w, codes[i])), rows - 100) + 6); rowsH += rowH[i] + 4; }
            // The content height is never below the viewport height.
            loadScroll = GUI.BeginScrollView(viewport, loadScroll, new Rect(0, 0, viewport.width - 6, Mathf.Max(viewport.height, rowsH)));
            float ly = 0;
            for (int i = 0; i < codes.Count; i++)
            {
                int code = codes[i]; float h = rowH[i];
                Rect row = new Rect(4, ly, rows, h); ly += h + 4;
                // Rows outside the visible window (with a 4-pixel margin) are skipped. ly has
                // already been advanced, so later rows keep their correct offsets.
                if (row.yMax < loadScroll.y - 4 || row.y > loadScroll.y + viewport.height + 4) continue;
                bool open = KeyCodeOpen(w, code);
                bool isGrim = code >= 100;
                int where = -1;
                // If a code appears in several slots, the last matching slot is the one reported.
                for (int s = 0; s < 6; s++) if (LoadSlotCode(w, s) == code) where = s;
                Color ico = KeyColor(w, code);
                // Only weapon pool skills can be ascension skills. Grimoire codes are never passed
                // to PoolIsAsc.
                bool asc = !isGrim && wp.PoolIsAsc(code);
                Gui.Rect(row, where >= 0 ? new Color(wCol.r, wCol.g, wCol.b, 0.16f) : new Color(1, 1, 1, open ? 0.04f : 0.02f));
                if (asc) Gui.RoundFrame(row, new Color(1f, 0.85f, 0.42f, 0.5f), 1.5f, 8);   // habilidades de ascensão
                Color prevCol = GUI.color;
                GUI.color = open ? Color.white : new Color(1, 1, 1, 0.35f);
                GUI.DrawTexture(new Rect(row.x + 6, row.y + 12, 48, 48), SkillIcons.Get(KeyName(w, code), ico), ScaleMode.ScaleToFit, true);
                GUI.color = prevCol;
                // Grimoire entries are labelled summon, music or buff, checked in that order.
                // Weapon skills get a label only for ascension.
                string sub = isGrim ? (ClassSkills.Get(w, code - 100).summon ? "invocação" : ClassSkills.Get(w, code - 100).perform ? "música" : "buff") : (asc ? "ascensão" : "");
                Gui.Text(new Rect(row.x + 60, row.y + 4, row.width - 100, 22), KeyName(w, code), 16, open ? Color.white : new Color(1, 1, 1, 0.5f), TextAnchor.UpperLeft);
                Gui.Text(new Rect(row.x + 60, row.y + 4, row.width - 66, 22), (sub != "" ? sub + "  •  " : "") + KeyCdMax(w, code).ToString("0.#") + " s", 12, new Color(1, 1, 1, 0.5f), TextAnchor.UpperRight);
                Gui.L(new Rect(row.x + 60, row.y + 26, row.width - 100, h - 28), KeyDesc(w, code), wrapSmall);
                Rect act = new Rect(row.xMax - 84, row.y + 30, 80, 26);
                if (where >= 0) Gui.Text(act, where < 2 ? "no " + LoadSlotKeys[where] : "tecla " + LoadSlotKeys[where], 14, Gui.Accent, TextAnchor.MiddleCenter);
                else if (!open)
                {
                    int node = -1;                              // a árvore de habilidades não dá para trocar aqui: mostra o nó que desbloqueia
                    // For weapon skills, all tree nodes are scanned, and the last Skill node
                    // matching this weapon and pool index supplies the id.
                    if (!isGrim) { foreach (PNode n in PassiveTree.Nodes) if (n.kind == PNodeKind.Skill && n.weapon == w && n.skill == code) node = n.id; }
                    else node = PassiveTree.ClassNodeOf(w, code - 100);
                    // Only ids above 0 get the "Ver nó" button. It pans the tree to the node with
                    // x negated and resets the zoom to 1.
                    if (node > 0) { if (Gui.Button(act, "Ver nó", Gui.PanelLight, Gui.TextCol, false)) { Vector2 np = PassiveTree.Nodes[node].pos; treeTargetPan = new Vector2(-np.x, np.y); treeTargetZoom = 1f; } }
                    else if (isGrim && ClassSkills.Get(w, code - 100).summon) Gui.Text(act, "Nv " + ClassSkills.UnlockLevel[Mathf.Clamp(ClassSkills.Get(w, code - 100).sub, 0, ClassSkills.UnlockLevel.Length - 1)], 13, new Color(1f, 0.8f, 0.5f), TextAnchor.MiddleCenter);
                    else Gui.Text(act, "trancada", 12, new Color(1f, 0.8f, 0.5f), TextAnchor.MiddleCenter);
                }
                else if (Gui.Button(act, "Pôr no " + LoadSlotKeys[loadSel], Gui.PanelLight, Gui.TextCol, false)) AssignLoadSlot(w, loadSel, code);
            }
            GUI.EndScrollView();
            // Stores a rect at the panel bottom in treeUiWeaponLine for use outside this method.
            treeUiWeaponLine = new Rect(r.x + 10, r.yMax - 68, r.width - 140, 22);
            Rect it = new Rect(r.x + 14, r.yMax - 64, r.width - 32, 50);
            Gui.Text(it, "R: " + wp.AbilityNames[3] + "\nNível da arma " + Save.WeaponLevel(w) + "  •  pontos da arma livres: " + PassiveTree.WeaponPointsFree(Save, w) + " (1 por nível da arma)", 14, new Color(1, 1, 1, 0.65f), TextAnchor.UpperLeft);
        }
        void AssignLoadSlot(int w, int s, int code)
        {
            // Q and E reject grimoire codes (100 and above).
            if (s < 2 && code >= 100)
            { Toast("Q e E", "só aceitam habilidades da arma  •  buffs, músicas e invocações vão nas teclas 1-4", new Color(1f, 0.8f, 0.5f)); Sfx.Play(Snd.Click, 0.5f, 1.2f, 0); return; }
            // For weapon index 2, keys 1-4 reject weapon pool codes.
            if (w == 2 && s >= 2 && code < 100)
            { Toast("Grimório", "as teclas 1-4 do Grimório são só para invocações", new Color(1f, 0.8f, 0.5f)); Sfx.Play(Snd.Click, 0.5f, 1.2f, 0); return; }
            int[] cur = new int[6];
            for (int i = 0; i < 6; i++) cur[i] = LoadSlotCode(w, i);
            // from is the first slot already holding the code, or -1 if none; into is what the
            // target slot holds now.
            int from = Array.IndexOf(cur, code), into = cur[s];
            if (from == s) return;                              // troca consigo mesma: nada a fazer
            // Moving a skill out of Q or E is refused unless a weapon skill takes its place. For
            // example, with Q = 3 and key 1 = 105, putting 3 on key 1 gives from = 0 and into =
            // 105, so the move is refused.
            if (from >= 0 && from < 2 && (into < 0 || into >= 100)) { Toast(LoadSlotKeys[from], "para tirar do " + LoadSlotKeys[from] + ", coloque outra habilidade da arma no lugar dela", new Color(1f, 0.8f, 0.5f)); Sfx.Play(Snd.Click, 0.5f, 1.2f, 0); return; }
            cur[s] = code;
            // Swaps positions. For example, with Q = 3 and E = 5, putting 3 on E gives from = 0
            // and into = 5, ending with Q = 5 and E = 3.
            if (from >= 0) cur[from] = into;                    // troca de lugar (Q<->E ou tecla<->tecla)
            // All four key slots are written back, including any that were unchanged.
            for (int k = 0; k < 4; k++) SetKeySlot(w, k, cur[2 + k]);
            // SetLoadout, which also saves, runs only when Q or E actually changed; otherwise only
            // a save is done.
            if (cur[0] != Save.LoadoutA(w) || cur[1] != Save.LoadoutB(w)) SetLoadout(w, cur[0], cur[1]); else SaveLoadout();
            Sfx.PlayFixed(Snd.Rune, 2, 0.5f, 1.2f);
            // After a successful assignment, selection advances to the next slot and stops at the
            // last one (5).
            if (s < 5) loadSel = s + 1;                         // já avança para o próximo slot, como no LoL
        }
        void SaveLoadout()
        {
            // With an override, its apply callback runs before its save callback, and the world
            // save is skipped.
            if (TreeOverride != null) { TreeOverrideApply?.Invoke(); TreeOverrideSave?.Invoke(); return; }
            WorldSave.Save();
        }
        // troca a habilidade Q ou E da arma (as 4 teclas 1-4 são só o slot extra das invocações/buffs)
        void SetLoadout(int w, int q, int e)
        {
            // An identical Q and E is rejected without any change.
            if (q == e) return;
            // The loadout array holds two entries per weapon, at w*2 for Q and w*2+1 for E.
            Save.loadout[w * 2] = q; Save.loadout[w * 2 + 1] = e;
            if (TreeOverride != null) { TreeOverrideApply?.Invoke(); TreeOverrideSave?.Invoke(); return; }
            // The live weapon is updated only when w is the currently held weapon.
            if (player != null && Save.weapon == w && player.weapon != null)
            {
                // Cooldowns are stored, slots are replaced, Q/E cooldowns are zeroed, and then
                // RestoreCooldowns runs, in that order.
                player.StoreCooldowns();
                player.weapon.SetSlots(q, e);
                player.weapon.cooldown[0] = player.weapon.cooldown[1] = 0;
                player.RestoreCooldowns();
            }
            WorldSave.Save();
            Sfx.Play(Snd.Click, 0.6f, 1.2f, 0);
        }
        /// <summary>
        /// Chooses an icon key from the node's first stat. Keystones always get "celestial". A node
        /// with no stats is treated as Dmg and gets "espadas", and any unlisted stat falls through
        /// to "celestial".
        /// </summary>
        static string StatIconKey(PNode n)
        {
            if (n.kind == PNodeKind.Keystone) return "celestial";
            switch (n.stats.Count > 0 ? n.stats[0] : PStat.Dmg)
            {
                case PStat.Dmg: case PStat.WDmg: return "espadas";
                case PStat.Hp: case PStat.Regen: return "cura";
                case PStat.Taken: case PStat.Knock: return "escudo";
                case PStat.Cdr: case PStat.WCdr: case PStat.SkillCdr: return "selo";
                case PStat.Move: case PStat.DodgeCdr: return "veloz";
                case PStat.Crit: case PStat.WCrit: return "certeiro";
                case PStat.CritMult: return "mil cortes";
                case PStat.Execute: return "golpe fatal";
                case PStat.UltGain: case PStat.UltDmg: return "meteoro";
                case PStat.Lifesteal: return "vampír";
                case PStat.Chain: return "corrente";
                case PStat.Ore: case PStat.MineSpeed: case PStat.Gem: return "esmagar";
                case PStat.SkillDmg: return "feitiço";
                case PStat.BuffPow: case PStat.BuffDur: return "sol";
                case PStat.AtkSpd: case PStat.WAtkSpd: return "dança";
                case PStat.ChopSpeed: return "lenha:machado";
                case PStat.WoodExtra: case PStat.WoodRare: return "lenha:árvore";
                case PStat.WoodSave: return "lenha:tora";
            }
            return "celestial";
        }
        void DrawTreeCosmos(Vector2 screenCenter, Vector2 origin, float T)
        {
            // starfield (parallax)
            for (int i = 0; i < 220; i++)
            {
                // Each star's position comes only from its index through sine, so the field is
                // identical every frame without being stored.
                float sx = Mathf.Repeat((Mathf.Sin(i * 12.9898f) * 43758.5453f), 1f), sy = Mathf.Repeat((Mathf.Sin(i * 78.233f) * 12345.678f), 1f);
                // The first 30 stars are larger and dimmer and move less with panning (0.06
                // against 0.16), which creates a depth effect.
                float par = i < 30 ? 0.06f : 0.16f;
                // Mathf.Repeat wraps a star that leaves one screen edge back onto the opposite
                // edge.
                float px = Mathf.Repeat(sx * Gui.W + treePan.x * treeZoom * par, Gui.W);
                float py = Mathf.Repeat(sy * Gui.H - treePan.y * treeZoom * par, Gui.H);
                // Twinkle brightness stays between 0.35 and 1.
                float tw = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(T * (0.6f + sx * 3) + i));
                float sz = i < 30 ? 1.6f : 1f;
                Gui.Rect(new Rect(px, py, sz, sz), new Color(0.8f + sy * 0.2f, 0.9f, 1f, (i < 30 ? 0.35f : 0.6f) * tw));
            }
            // galaxy arms (world space, parallax off = rotating nebula)
            for (int a = 0; a < 4; a++)
            {
                // Four nebula blobs sit a quarter turn apart, slowly rotating, and their distance
                // and size from the origin scale with zoom.
                float ang = T * 0.02f + a * Mathf.PI * 0.5f;
                Vector2 bp = origin + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (240 + a * 130) * treeZoom;
                float rad = (160 + a * 60) * treeZoom;
                Color nb = a % 2 == 0 ? new Color(0.35f, 0.55f, 1f, 0.05f) : new Color(0.15f, 0.5f, 1f, 0.045f);
                Gui.RoundRect(new Rect(bp.x - rad, bp.y - rad, rad * 2, rad * 2), nb, rad);
                Gui.RoundRect(new Rect(bp.x - rad * 0.6f, bp.y - rad * 0.6f, rad * 1.2f, rad * 1.2f), nb, rad * 0.6f);
            }
            // central corrupted star (world space, slight breathing)
            for (int ring = 3; ring >= 0; ring--)
            {
                // Rings are drawn from the outermost inwards, so the bright core (ring 0, alpha
                // 0.55) ends up on top.
                float rr = (80 + ring * 26) * treeZoom * (1f + 0.04f * Mathf.Sin(T * 1.5f + ring));
                Gui.RoundRect(new Rect(origin.x - rr, origin.y - rr, rr * 2, rr * 2),
                    new Color(1f, 0.7f, 0.2f, ring == 0 ? 0.55f : 0.06f), rr);
            }
            // orbital rings + 4 celestial bodies
            float[] orads = { 170, 520, 1080, 1420 };
            float[] ospd = { 0.12f, -0.07f, 0.04f, -0.025f };
            Color[] bodies = { new Color(0.55f, 0.8f, 1f), new Color(1f, 0.6f, 0.4f), new Color(0.8f, 0.55f, 1f), new Color(0.6f, 1f, 0.75f) };
            for (int o = 0; o < orads.Length; o++)
            {
                float rad = orads[o] * treeZoom;
                int seg = 96;
                // Only every other segment of 96 is drawn, which gives each orbit 48 dashes.
                for (int s = 0; s < seg; s += 2)
                {
                    float a0 = s / (float)seg * Mathf.PI * 2, a1 = (s + 1) / (float)seg * Mathf.PI * 2;
                    DrawLine(origin + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * rad, origin + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * rad, 1f, new Color(0.8f, 0.8f, 1f, 0.07f));
                }
                // Each body orbits at its own speed, with a negative speed reversing direction.
                // The o * 1.9 offset spreads out their starting angles.
                float ang = T * ospd[o] + o * 1.9f;
                Vector2 bp = origin + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * rad;
                // Body size follows zoom with the factor clamped between 0.5 and 1.6. For example,
                // zoom 0.2 gives 0.32, which is clamped to 0.5.
                float s2 = (10 + o * 4) * Mathf.Clamp(treeZoom * 1.6f, 0.5f, 1.6f);
                // glow
                Gui.RoundRect(new Rect(bp.x - s2 * 1.5f, bp.y - s2 * 1.5f, s2 * 3, s2 * 3), new Color(bodies[o].r, bodies[o].g, bodies[o].b, 0.08f), s2 * 1.5f);
                Gui.RoundRect(new Rect(bp.x - s2, bp.y - s2, s2 * 2, s2 * 2), Color.Lerp(bodies[o], Color.black, 0.35f), s2);
                Gui.RoundRect(new Rect(bp.x - s2 * 0.75f, bp.y - s2 * 0.75f, s2 * 1.2f, s2 * 1.2f), bodies[o], s2 * 0.6f);
                // The third body gets an extra line drawn across it.
                if (o == 2) DrawLine(bp + new Vector2(-s2 * 1.9f, s2 * 0.5f), bp + new Vector2(s2 * 1.9f, -s2 * 0.5f), 2, new Color(1f, 0.9f, 0.8f, 0.8f));
            }
        }
        // line segment as a rotated rect within the screen canvas
        static void DrawLine(Vector2 a, Vector2 b, float width, Color c)
        {
            // Segments shorter than half a pixel are skipped.
            Vector2 d = b - a; float len = d.magnitude; if (len < 0.5f) return;
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            Matrix4x4 prev = GUI.matrix;
            // The rect is laid out along +x from a and rotated about a. The pivot is multiplied by
            // Gui.Scale while the rect is not, and the previous matrix is restored so later GUI
            // drawing is not rotated.
            GUIUtility.RotateAroundPivot(ang, a * Gui.Scale);
            Gui.Rect(new Rect(a.x, a.y - width / 2, len, width), c);
            GUI.matrix = prev;
        }
        // ==================== PK / PVP ====================
        // zonas seguras = cidade de Drazyg, Himmelstor e masmorras
        bool PkZoneOk(Vector3 p)
        {
            // Inside the sky, inside a dungeon, or without a world generator, PK is never allowed.
            if (inSky || inDungeon || gen == null) return false;
            return (Biome)gen.ZoneAt(p.x, p.z) != Biome.Drazyg;
        }
        /// <summary>
        /// Ids with no entry count as PK off.
        /// </summary>
        public bool RemotePk(uint id) { return remotePvp.TryGetValue(id, out bool v) && v; }
        bool IsPk(Fighter f)
        {
            if (f == null) return false;
            // The local player's flag comes from its own save; other fighters count only if they
            // are remote players marked PK.
            if (f == player) return Save.pvpOn;
            return f.remotePlayer && RemotePk(f.netId);
        }
        // dois jogadores podem se acertar?  os dois com o PK ligado, nenhum dentro de zona segura, e nunca do mesmo grupo
        bool PkWith(Fighter a, Fighter b)
        {
            if (!Save.pvpOn || a == null || b == null || player == null) return false;
            // Only pairs involving the local player are considered, so two remote fighters always
            // return false.
            Fighter other = a == player ? b : (b == player ? a : null);          // um dos dois tem que ser o jogador local
            if (other == null || !other.remotePlayer || !RemotePk(other.netId)) return false;   // o outro tinha que estar com o PK ligado
            if (IsPartyMember(other.netId)) return false;                        // do mesmo grupo: nunca
            // Both fighters' positions must be outside the Drazyg zone.
            return PkZoneOk(a.transform.position) && PkZoneOk(b.transform.position);
        }
        void TogglePvp()
        {
            // While the lock is running, PK can be turned neither on nor off. The remaining
            // seconds are rounded up.
            if (PkLockLeft > 0) { Toast("PK travado", "você levou dano em PvP  •  dá para mudar em " + Mathf.CeilToInt(PkLockLeft) + " s", new Color(1f, 0.4f, 0.35f)); Sfx.Play(Snd.Beep, 0.6f, 1.3f, 0); return; }
            // Turning PK off is immediate, while turning it on goes through a confirmation dialog.
            if (Save.pvpOn) { SetPvp(false); return; }                            // desligar é na hora (menos depois de ter levado dano)
            Dialog d = new Dialog { title = "Ligar o modo PK?", color = new Color(1f, 0.4f, 0.35f) };
            d.text = "Com o PK ligado você pode atacar e SER ATACADO por qualquer jogador que também esteja com o PK ligado, fora das zonas seguras (cidade de Drazyg, Himmelstor e masmorras).\n" +
                     "No mar, o seu navio (mesmo vazio, se estiver invocado) também pode ser atacado pelos canhões deles, e você pode atacar os navios deles.\n" +
                     "Depois de levar dano em PvP, o PK fica travado por 1 minuto (não dá para desligar nem ligar).\n" +
                     "Quem está no mesmo grupo que você nunca pode te atacar.\n\n" +
                     "Deseja mesmo ficar com o PvP ativo?";
            // The dialog is cleared before SetPvp runs.
            d.Add("Sim, ligar o PK", () => { dialog = null; SetPvp(true); });
            d.Add("Cancelar", Close);
            // The inventory is hidden while the dialog is shown.
            showInv = false; dialog = d;
            Sfx.Play(Snd.Click, 0.6f, 0.9f, 0);
        }
        void SetPvp(bool on)
        {
            // Repeating the current state does nothing, so there is no sound, message or save.
            if (Save.pvpOn == on) return;
            Save.pvpOn = on;
            statusTimer = 0;                                                       // só aparece o quadradinho, sem mensagem
            Sfx.Play(Save.pvpOn ? Snd.Crit : Snd.Beep, 0.8f, Save.pvpOn ? 0.9f : 1.2f, 0);
            if (Save.pvpOn) { Toast("MODO PK LIGADO", "jogadores com PK ligado (fora do seu grupo) podem atacar você e o seu navio fora das zonas seguras", new Color(1f, 0.4f, 0.35f)); AddChat("Sistema", "Modo PK ligado: você pode lutar com quem também ligou (fora da cidade, de Himmelstor e das masmorras), e no mar os navios também se atacam com os canhões. Membros do seu grupo nunca se atacam.", new Color(1f, 0.4f, 0.35f)); }
            else { Toast("MODO PK DESLIGADO", "ninguém pode te atacar", new Color(0.6f, 0.9f, 1f)); AddChat("Sistema", "Modo PK desligado.", new Color(0.6f, 0.9f, 1f)); }
            // The change is persisted immediately.
            WorldSave.Save();
        }
        // ícone do PK (sprite espada+escudo); a versão azul é a da arena
        public static void ArenaIcon(Rect r) { Gui.RoundRect(new Rect(r.x - 1, r.y - 1, r.width + 2, r.height + 2), new Color(0.05f, 0.14f, 0.32f, 0.6f), 4); GUI.DrawTexture(r, PkTexture(true), ScaleMode.ScaleToFit, true); }
        static Texture2D PkTexture(bool blue = false)
        {
            // The normal and blue textures are cached separately and each is built only on first
            // use.
            if (!blue && pkTex != null) return pkTex;
            if (blue && arenaTex != null) return arenaTex;
            int[,] g = new int[16, 16];
            // The grid is filled by two PaintPkSprite calls, first with false and then with true,
            // before it is coloured.
            PaintPkSprite(false, ref g);
            PaintPkSprite(true, ref g);
            // 0 fundo · 1 lâmina · 2 guarda · 3 punho · 4 borda escura · 5 brilho
            Color[] pal = blue
                ? new Color[] { Color.clear, new Color(0.62f, 0.82f, 1f), new Color(0.92f, 0.98f, 1f), new Color(0.3f, 0.62f, 1f), new Color(0.14f, 0.24f, 0.52f), new Color(0.5f, 0.8f, 1f) }
                : new Color[] { Color.clear, new Color(0.82f, 0.86f, 0.92f), new Color(1f, 1f, 1f), new Color(0.95f, 0.75f, 0.2f), new Color(0.3f, 0.26f, 0.14f), new Color(1f, 0.8f, 0.35f) };
            // Point filtering and clamping keep the 16×16 pixel art crisp when scaled.
            Texture2D t = new Texture2D(16, 16, TextureFormat.RGBA32, false); t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Clamp; t.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    // Grid values 0..5 index the palette above.
                    Color c = pal[g[x, y]];
                    // A transparent cell becomes a dark outline pixel if any of its eight
                    // in-bounds neighbours is painted.
                    if (g[x, y] == 0)   // contorno escuro em volta do desenho (nada de "caixinha" em volta)
                    {
                        bool edge = false;
                        for (int ny = -1; ny <= 1 && !edge; ny++)
                            for (int nx = -1; nx <= 1 && !edge; nx++)
                            { int xx = x + nx, yy = y + ny; if (xx >= 0 && yy >= 0 && xx < 16 && yy < 16 && g[xx, yy] != 0) edge = true; }
                        if (edge) c = new Color(0.1f, 0.06f, 0.08f, 0.95f);
                    }
                    // Rows are flipped because Texture2D row 0 is the bottom, while grid row 0 is
                    // drawn at the top.
                    t.SetPixel(x, 15 - y, c);
                }
            // Apply uploads the pixels set above to the texture.
            t.Apply();
            if (blue) arenaTex = t; else pkTex = t;
            return t;
        }
        /// <summary>
        /// The backing square is tinted from c, keeping more of its red channel than its green or
        /// blue.
        /// </summary>
        static void PkIcon(Rect r, Color c) { Gui.RoundRect(new Rect(r.x - 1, r.y - 1, r.width + 2, r.height + 2), new Color(c.r * 0.35f, c.g * 0.1f, c.b * 0.1f, 0.55f), 4); GUI.DrawTexture(r, PkTexture(), ScaleMode.ScaleToFit, true); }
    }
}
