/*
 * Draws the TAB build screen and the map picker. The build screen shows the current weapons,
 * runes, crystals, stat and blessing passives, and player attributes. Tooltip data goes into the
 * shared tip fields as the slots are drawn, and DrawTip paints it last. The picker keeps the
 * chosen map, difficulty and stage length in selMap, selDiff and selShort, saves them to
 * PlayerPrefs on every change, and copies them to runMap, runDiff and runShort only in
 * ConfirmMapPick. The map tables switch between two sets on Bagunca. In a lobby the host pushes
 * each change with NetSendLobby, and clients display the lobby values they received.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---------- Tela de build (TAB) ----------
        void DrawBuildDetail()
        {
            // Everything below reads player stats, so the screen draws nothing until both the tab
            // is open and a player exists.
            if (!tabOpen || player == null) return;
            float sw = Gui.W, sh = Gui.H;
            Gui.Rect(new Rect(0, 0, sw, sh), new Color(0.01f, 0.015f, 0.03f, 0.74f));
            // The panel is centred and capped at 1240 wide with a 30 px margin on each side. For
            // example, sw=1920 gives x=340 and width 1240, while sw=1000 gives x=30 and width 940.
            Rect p = new Rect(sw / 2 - Mathf.Min(620f, sw / 2 - 30f), CopaSea, Mathf.Min(1240f, sw - 60f), sh - 150f);
            Gui.GlassPanel(p, 22);
            Gui.OrnateTitle(p.center.x, p.y + 36f, "SUA BUILD", 28, 220, 1f);
            // Cleared every frame, so DrawTip at the end runs only if some slot hovered this pass
            // filled the tooltip fields again.
            tipTitle = null;
            float x = p.x + 34f, y = p.y + 78f;
            Gui.MenuSection(new Rect(x, y, p.width - CamPitchMax, 24), "ARMAS"); y += 34;
            float xx = x;
            { // arma de suporte (escolhida ao começar a Copa)
                Rect cs = new Rect(xx, y, 74, 74);
                // The character's own weapon always takes the first slot, using classLv and
                // classPw rather than an SWeapon entry.
                Slot(cs, WeaponRegistry.NameOf(chosenWeapon), classLv, WeaponMaxLv, Gui.Accent, WeaponIcon(chosenWeapon), null);
                // The damage line is (classPw-1)*15 rounded. For example, classPw=3 shows +30%.
                Tip(cs, WeaponRegistry.NameOf(chosenWeapon) + "  •  Nv " + classLv + "/" + WeaponMaxLv,
                    "Arma do personagem. Cada nível: +15% de dano, ataque e recarga mais rápidos (mais nas cartas Raras+).\n"
                    + "Dano agora: +" + Mathf.RoundToInt((classPw - 1f) * 15f) + "%"
                    + "\nUltimate no R.\n\nPassiva: " + Char.passiveName + "\n" + Char.passiveDesc,
                    Gui.Accent, WeaponIcon(chosenWeapon));
                // Each 74 px slot plus a 12 px gap advances the cursor by 86, the same step the
                // weapon loop below uses.
                xx += 74 + 12;
            }
            foreach (SWeapon w in weapons)
            {
                Rect r = new Rect(xx, y, 74, 74);
                Color c = WeaponColors[w.kind];
                Slot(r, WeaponNames[w.kind], w.lv, WeaponMaxLv, c, AutoIcon(w.kind), null);
                // The global ProjBonus is added to each weapon's own extra. The extra-projectile
                // line is omitted when the sum is zero.
                int extra = w.extra + ProjBonus;
                // The damage bonus is (pw-1)*22%. The cooldown cut is 1 - max(0.3, 0.92^(pw-1)),
                // so it never exceeds 70%. For example, pw=3 gives 0.92²≈0.846, shown as -15%.
                Tip(r, WeaponNames[w.kind] + "  •  Nv " + w.lv + "/" + WeaponMaxLv, WeaponDesc[w.kind]
                    + "\n\nDano: +" + Mathf.RoundToInt((w.pw - 1f) * 22f) + "% pelos níveis"
                    + "\nRecarga: -" + Mathf.RoundToInt((1f - Mathf.Max(0.3f, Mathf.Pow(0.92f, w.pw - 1))) * 100f) + "%"
                    + (extra > 0 ? "\nProjéteis extras: +" + extra : ""), c, AutoIcon(w.kind));
                xx += 86;
            }
            y += 104;
            // RUNAS e CRISTAIS
            Gui.MenuSection(new Rect(x, y, p.width / 2 - 50, 24), RunesSection);
            // Crystals get their own column starting just right of the panel centre, level with
            // the runes.
            Gui.MenuSection(new Rect(p.center.x + 6, y, p.width / 2 - 40, 24), CrystalsSection); y += 34;
            // Runes and crystals share one row at yy, so their two loops reset only xx.
            float yy = y; xx = x;
            // Shown only when the list is empty. The loop below then draws nothing over it.
            if (runes.Count == 0) Gui.Text(new Rect(xx, yy, 300, 74), "nenhuma ainda", 15, HudSub, TextAnchor.MiddleLeft, 1);
            foreach (RuneSlot rs in runes)
            {
                Rect r = new Rect(xx, yy, 74, 74);
                Color c = Elements.Color(rs.el);
                // Rune slots have no texture icon and pass the "rune" glyph key instead.
                Slot(r, RuneShort((byte)rs.el), rs.lv, RuneMax, c, null, "rune");
                Tip(r, RuneName((byte)rs.el) + "  •  Nv " + rs.lv + "/" + RuneMax, RuneNowDesc((byte)rs.el, rs.pw), c, null);
                xx += 86;
            }
            xx = p.center.x + 6;
            if (crystalSlots.Count == 0) Gui.Text(new Rect(xx, yy, 300, 74), "nenhum ainda", 15, HudSub, TextAnchor.MiddleLeft, 1);
            foreach (CrystalSlot cy in crystalSlots)
            {
                Rect r = new Rect(xx, yy, 74, 74);
                Color c = CrystalColors[(int)cy.kind];
                Slot(r, CrystalNames[(int)cy.kind], cy.lv, CrystalMax, c, CrystalIcon((int)cy.kind), null);
                Tip(r, CrystalTitle((int)cy.kind) + "  •  Nv " + cy.lv + "/" + CrystalMax,
                    CrystalUpDesc(cy.kind, 0f, cy.pw, 0, cy.lv), c, CrystalIcon((int)cy.kind));
                xx += 86;
            }
            // Moves below the shared 74 px row plus a 30 px gap, whichever column was longer.
            y = yy + 74 + 30;

            // The extra items section exists only in the Bagunca variant and returns the y where
            // the next section should start.
            if (Bagunca) y = BagDrawItemsTab(x, y, p.width - CamPitchMax);

            Gui.MenuSection(new Rect(x, y, p.width - CamPitchMax, 24f), "PASSIVAS"); y += 34;
            xx = x;
            int pas = 0;
            // The index is cast straight to SStat, so StatNames must stay in the same order as the
            // enum.
            for (int i = 0; i < StatNames.Length; i++)
            {
                SStat st = (SStat)i;
                int v = Lv(st);
                if (v <= 0) continue;
                // Wraps to a new row 68 px lower when the next 58 px slot would pass 30 px before
                // the panel's right edge. Blessings reuse xx and y, so they continue on the same
                // rows as the stats.
                if (xx + 58 > p.xMax - 30) { xx = x; y += 68; }
                Rect r = new Rect(xx, y, 58, 58);
                Color c = StatColor(st);
                Slot(r, StatNames[i], v, StatCap(st), c, null, StatGlyph(st));
                Tip(r, StatNames[i] + "  •  Nv " + v + "/" + StatCap(st), StatNowDesc(st), c, null);
                xx += 68;
                pas++;
            }
            for (int i = 0; i < BlessNames.Length; i++)
            {
                Bless b = (Bless)i;
                int v = BLv(b);
                if (v <= 0) continue;
                if (xx + 58 > p.xMax - 30) { xx = x; y += 68; }
                Rect r = new Rect(xx, y, 58, 58);
                // Blessings use a fixed cap of 5 and one shared colour instead of per-entry
                // tables.
                Slot(r, BlessNames[i], v, 5, BlessCol, null, BlessGlyphs[i]);
                Tip(r, BlessNames[i] + "  •  Nv " + v + "/" + 5,
                    "Bênção do Sino (só nos santuários).\n" + BlessDesc[i] + "  (por nível Comum; Raro/Épico/Lendário dão mais)"
                    + "\n\nTotal agora: " + BPw(b).ToString("0.#") + "x", BlessCol, null);
                xx += 68;
                pas++;
            }
            // pas counts both stats and blessings, so the placeholder appears only when neither
            // loop drew anything.
            if (pas == 0) Gui.Text(new Rect(x, y, 300, 58f), "nenhuma ainda", 15, HudSub, TextAnchor.MiddleLeft, 1);

            y += 88;
            Gui.MenuSection(new Rect(x, y, p.width - CamPitchMax, 24f), "ATRIBUTOS"); y += 32;
            // names and vals are parallel 12-entry arrays, and entry i in one must describe entry
            // i in the other.
            string[] names = { "Dano", "Crítico", "Dano crítico", "Vel. de ataque", "Recarga", "Velocidade", "Vida máx.", "Roubo de vida", "Dano recebido", "Área", "Experiência", "Coleta" };
            // Multipliers centred on 1 go through Pct(x-1). Cooldown is shown as a reduction and
            // damage taken as a plain percent. For example, damageMult=1.25 shows "+25%" and
            // cooldownMult=0.8 shows "-20%".
            string[] vals = { Pct(player.damageMult - 1f), Mathf.RoundToInt(player.critChance * 100) + "%", "x" + player.critMult.ToString("0.00"),
                Pct(player.atkSpeed), "-" + Mathf.RoundToInt((1f - player.cooldownMult) * 100) + "%", Pct(player.moveMult - 1f), Mathf.RoundToInt(player.maxHp).ToString(),
                Mathf.RoundToInt(player.lifesteal * 100) + "%", Mathf.RoundToInt(player.damageTakenMult * 100) + "%", Pct(areaMult - 1f), Pct(xpMult - 1f), Mathf.RoundToInt(pickupR) + " m" };
            float cw = (p.width - 68) / 4f;
            for (int i = 0; i < names.Length; i++)
            {
                // Lays out 4 columns of 30 px rows. For example, i=5 lands in column 1, row 1,
                // giving 3 rows for 12 entries.
                Rect r = new Rect(x + (i % 4) * cw, y + (i / 4) * 30, cw - 10, 26f);
                Gui.RoundRect(r, new Color(1, 1, 1, 0.05f), 8f);
                Gui.Text(new Rect(r.x + 10, r.y, r.width - 20, r.height), names[i], 14, HudSub, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(r.x + 10, r.y, r.width - 20, r.height), vals[i], 15, Color.white, TextAnchor.MiddleRight, 1);
            }

            Gui.Text(new Rect(p.x, p.yMax - 34, p.width, 22), "passe o mouse para ver os detalhes   •   TAB ou Esc fecha", 14, HudSub, TextAnchor.MiddleCenter, 1);
            // Drawn after every section so the tooltip sits on top of all the slots.
            if (tipTitle != null) DrawTip();
        }

        /// <summary>
        /// Adds "+" only for non-negative values, because a negative rounded int already carries
        /// its minus. For example, 0 gives "+0%" and -0.1 gives "-10%".
        /// </summary>
        static string Pct(float v) { return (v >= 0 ? "+" : "") + Mathf.RoundToInt(v * 100) + "%"; }

        void DrawTip()
        {
            Vector2 m = Event.current.mousePosition;
            // The height is 58 px for the header strip, plus the estimated body height, plus 16 px
            // of bottom padding.
            float tw = 360f, th = EstimateH(tipBody, 15, tw - 32);
            float th2 = 58f + th + 16f;
            Rect tr = new Rect(m.x + 22, m.y + 18, tw, th2);
            // Flips to the left of the cursor if it would pass the right edge. Vertically it is
            // pushed up so the bottom stays 10 px inside the screen.
            if (tr.xMax > Gui.W - 10) tr.x = m.x - tw - 22;
            if (tr.yMax > Gui.H - 10) tr.y = Gui.H - 10 - th2;
            Gui.RoundRect(new Rect(tr.x + 3, tr.y + 5, tr.width, tr.height), new Color(0, 0, 0, 0.4f), 12f);
            Gui.RoundRect(tr, new Color(0.03f, 0.045f, 0.09f, 0.97f), 12f);
            Gui.RoundRect(new Rect(tr.x, tr.y, tr.width, 44f), new Color(tipCol.r, tipCol.g, tipCol.b, 0.22f), 12f);
            Gui.RoundFrame(tr, new Color(tipCol.r, tipCol.g, tipCol.b, 0.9f), 1.6f, 12f);
            float tx = tr.x + 16;
            // The icon texture is drawn only on Repaint events. When present, it shifts the title
            // 34 px right.
            if (tipIcon != null && Event.current.type == EventType.Repaint)
            {
                GUI.DrawTexture(new Rect(tr.x + 10, tr.y + 6, 32f, 32f), tipIcon, ScaleMode.ScaleToFit, true);
                tx += 34f;
            }
            Gui.TextFit(new Rect(tx, tr.y + 8, tr.xMax - tx - 12f, 28f), tipTitle, 18, Color.Lerp(tipCol, Color.white, 0.35f), TextAnchor.MiddleLeft, 1);
            // A null body is drawn as empty text rather than passed through as null.
            Gui.Para(new Rect(tr.x + 16, tr.y + 54, tw - 32, th + 6), tipBody ?? "", 15, new Color(1, 1, 1, 0.88f));
        }

        // ---------- Seleção de mapa (Copa) ----------
        public static int MapCount { get { return Bagunca ? 5 : 3; } }
        /// <summary>
        /// Each table property picks the Bagunca set or the base set. MapCount (5 or 3) must match
        /// the length of whichever set is active, since callers index them up to MapCount-1.
        /// </summary>
        static int[] MapPhase => Bagunca ? BagMapPhase : MapPhase0;
        static string[] MapNames => Bagunca ? BagMapNames : MapNames0;
        static string[] MapIconIds => Bagunca ? BagMapIcons : MapIconIds0;
        static Color[] MapColors => Bagunca ? BagMapColors : MapColors0;
        static string[][] MapTraits => Bagunca ? BagMapTraits : MapTraits0;
        /// <summary>
        /// The preference keys get a mode suffix so the two variants keep separate selections and
        /// best records.
        /// </summary>
        static string PrefMapSel => PrefMapSel0 + BagSfx;
        static string PrefMapBest => PrefMapBest0 + (Bagunca ? "bag." : "");
        /// <summary>
        /// Clamping runDiff to 0..2 keeps the three-entry difficulty tables from being indexed out
        /// of range.
        /// </summary>
        float DiffMult { get { return DiffMults[Mathf.Clamp(runDiff, 0, 2)]; } }   // HP/dano dos inimigos
        float DiffReward { get { return DiffRewards[Mathf.Clamp(runDiff, 0, 2)]; } } // XP/tesouros de luz
        /// <summary>
        /// In base mode the tier follows phase clamped to 0..2. For example, phase 3 gives tier 2
        /// and a negative phase gives 0.
        /// </summary>
        int MapTier { get { return Bagunca ? BagTier(runMap) : (phase < 2 ? Mathf.Max(0, phase) : 2); } }
        // mapa m desbloqueado: progresso >= m (ou modo editor, pra testar)
        bool MapUnlocked(int m) { return m == 0 || (m > 0 && m < MapCount && (bestCleared >= m || Application.isEditor)); }
        /// <summary>
        /// Clamps the map first, so an out-of-range index maps to the first or last entry.
        /// </summary>
        static int PhaseOfMap(int m) { return MapPhase[Mathf.Clamp(m, 0, MapCount - 1)]; }
        string DiffTag { get { return DiffNames[Mathf.Clamp(runDiff, 0, 2)]; } }

        void LoadMapChoice()
        {
            // Stored values are clamped to the current mode's ranges. A locked map (only map 0 is
            // always open, others need bestCleared ≥ m or the editor) falls back to map 0.
            selMap = Mathf.Clamp(PlayerPrefs.GetInt(PrefMapSel, 0), 0, MapCount - 1);
            selDiff = Mathf.Clamp(PlayerPrefs.GetInt(PrefDiffSel, 0), 0, 2);
            // The stage length is stored as an int, 1 for short and anything else for full.
            selShort = PlayerPrefs.GetInt(PrefShortSel, 0) == 1;
            if (!MapUnlocked(selMap)) selMap = 0;
        }
        void SaveMapChoice()
        {
            PlayerPrefs.SetInt(PrefMapSel, selMap);
            PlayerPrefs.SetInt(PrefDiffSel, selDiff);
            PlayerPrefs.SetInt(PrefShortSel, selShort ? 1 : 0);
        }
        /// <summary>
        /// Stores the best difficulty plus one per map, so 0 means never cleared.
        /// </summary>
        int MapBest(int m) { return PlayerPrefs.GetInt(PrefMapBest + m, 0); }

        /// <summary>Chamado ao concluir o chefe da última etapa: registra progresso e desbloqueia o próximo mapa.</summary>
        void MapCleared()
        {
            // Clamped so a bad runMap cannot write a key for a map that doesn't exist.
            int m = Mathf.Clamp(runMap, 0, MapCount - 1);
            // Only raises the record. For example, clearing on difficulty 1 stores 2, and a later
            // clear on difficulty 0 leaves it unchanged.
            if (runDiff + 1 > MapBest(m)) PlayerPrefs.SetInt(PrefMapBest + m, runDiff + 1);
            // Checked before RecordCleared so the announcement below fires only on the clear that
            // actually unlocks the next map, not on repeats.
            bool hadNext = m + 1 < MapCount && !MapUnlocked(m + 1);
            RecordCleared(m + 1);
            if (hadNext && MapUnlocked(m + 1))
            {   // 1ª conclusão do mapa anterior: destaque na tela
                newMapUnlocked = m + 1;
                ShowCard("NOVO MAPA LIBERADO!", MapNames[m + 1] + "  •  Normal, Difícil e Insano", MapColors[m + 1], 4f);
            }
            // Flushes both the best record and whatever RecordCleared wrote.
            PlayerPrefs.Save();
        }

        void ApplyMapChoice(int m)
        {
            // runMap is set here, so clicking a card already changes the live run map before
            // confirmation.
            runMap = Mathf.Clamp(m, 0, MapCount - 1);
            int newPhase = PhaseOfMap(runMap);
            // Rebuilds when the phase changes, when play has advanced past stage 0, or when the
            // built theme doesn't match BagTheme. Otherwise the existing map is kept.
            if (phase != newPhase || stageLevel != 0 || builtTheme != BagTheme)
            {   // sempre recomeça a FASE pela etapa 1 (o progresso é salvo quando se conclui um mapa)
                phase = newPhase; stageLevel = 0;
                BuildMap();
            }
        }

        void OpenMapPick()
        {
            // Progress is loaded lazily, so MapUnlocked has bestCleared ready before the picker
            // draws.
            if (unlocked == null) LoadProgress();
            LoadMapChoice();
            mapPickOpen = true;
            Sfx.Play(Snd.Click, 0.7f, 1.2f);
        }

        void DrawMapPick(bool lobby)
        {
            float sw = Gui.W, sh = Gui.H;
            Gui.Rect(new Rect(0, 0, sw, sh), new Color(0.01f, 0.02f, 0.04f, 0.82f));
            // The background glow takes the selected map's colour at low alpha.
            Gui.RadialGlow(new Rect(sw / 2 - 760, -240, 1520, 600), new Color(MapColors[selMap].r, MapColors[selMap].g, MapColors[selMap].b, 0.12f));
            Gui.OrnateTitle(sw / 2f, 70f, "ESCOLHA O MAPA", 44, 240f, 1f);
            Gui.Text(new Rect(0, 108, sw, 26), "Cada mapa tem 3 etapas  •  vença o chefe da 3ª para concluir e liberar o próximo mapa", 18, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, 1);
            Vector2 m = Event.current.mousePosition;
            // cartões de mapa
            float gap = MapCount > 3 ? 20f : 30f;    // mais apertado com 5 mapas
            // Cards fill the screen minus 60 px and the gaps, capped at 380. For example, sw=1920
            // with 5 maps and a gap of 20 gives 356, while 3 maps gives 600, capped to 380.
            float cw = Mathf.Min(380, (sw - 60 - (MapCount - 1) * gap) / MapCount);
            float totalW = MapCount * cw + (MapCount - 1) * gap;
            float mxStart = (sw - totalW) / 2f, cy = 158f, ch = 440f;
            for (int i = 0; i < MapCount; i++)
            {
                Rect cr = new Rect(mxStart + i * (cw + gap), cy, cw, ch);
                bool un = MapUnlocked(i), sel = i == selMap, hov = cr.Contains(m);
                DrawMapCard(cr, i, un, sel, hov);
                // An invisible button covers the whole card, so clicks anywhere on it select the
                // map.
                if (GUI.Button(cr, GUIContent.none, GUIStyle.none))
                {
                    // A locked card only beeps and never changes the selection.
                    if (!un) { Sfx.Play(Snd.Beep, 0.4f, 0.6f); continue; }
                    Sfx.Play(Snd.Click, 0.6f, 1.1f);
                    // Outside the lobby, double-clicking the already selected card starts the run
                    // immediately. The method returns because the picker is now closed.
                    if (selMap == i && !lobby && Event.current.clickCount >= 2) { ConfirmMapPick(false); return; }
                    selMap = i;
                    ApplyMapChoice(i);
                    SaveMapChoice();
                    // The host pushes the change at once. runMap was already set by
                    // ApplyMapChoice, and runDiff is synced here too.
                    if (lobby && NetHost) { runDiff = selDiff; NetSendLobby(); }
                }
            }
            // 3 abas de dificuldade
            float dy = cy + ch + 34f;
            Gui.Text(new Rect(0, dy, sw, 28), "DIFICULDADE", 20, HudGold, TextAnchor.MiddleCenter, 2);
            // Three 300 px tabs with 24 px gaps, centred as a group.
            float dw = 300f, dh = 92f, dgap = 24f, dxStart = (sw - (dw * 3 + dgap * 2)) / 2f;
            for (int i = 0; i < 3; i++)
            {
                Rect dr = new Rect(dxStart + i * (dw + dgap), dy + 38, dw, dh);
                bool sel = i == selDiff, hov = dr.Contains(m);
                Color dc = DiffColors[i];
                // The pulse uses unscaled time, so it still animates while the game is paused by
                // timeScale.
                if (sel) Gui.SoftGlow(dr, new Color(dc.r, dc.g, dc.b, 0.30f + 0.10f * Mathf.Sin(Time.unscaledTime * 3)), 12f);
                Gui.VGrad(dr, new Color(dc.r * 0.2f + 0.05f, dc.g * 0.2f + 0.05f, dc.b * 0.2f + 0.08f, 0.96f), new Color(0.04f, 0.05f, 0.09f, 0.96f), 14f);
                Gui.RoundFrame(dr, new Color(dc.r, dc.g, dc.b, sel ? 1f : (hov ? 0.75f : 0.35f)), sel ? 3f : 1.5f, 14f);
                Gui.Text(new Rect(dr.x, dr.y + 10, dr.width, 34), DiffNames[i], 26, sel ? dc : new Color(dc.r, dc.g, dc.b, 0.8f), TextAnchor.MiddleCenter, 2);
                // The alternate description set applies only in base mode when the selected map's
                // phase is 1 or 3. Bagunca always uses DiffDesc.
                string desc = (Bagunca ? false : (PhaseOfMap(selMap) == 1 || PhaseOfMap(selMap) == 3)) ? DiffDescLight[i] : DiffDesc[i];
                Gui.ParaFit(new Rect(dr.x + 14, dr.y + 46, dr.width - 28, dr.height - 50), desc, 15, new Color(1, 1, 1, 0.78f), TextAnchor.UpperCenter);
                // Only a click on a different tab does anything, which avoids redundant saves and
                // network messages.
                if (GUI.Button(dr, GUIContent.none, GUIStyle.none) && i != selDiff) { Sfx.Play(Snd.Click, 0.6f, 1.1f); selDiff = i; SaveMapChoice(); if (lobby && NetHost) { runDiff = selDiff; NetSendLobby(); } }
            }
            // etapa: completa (10 min) ou rápida (5 min)
            float fy = dy + 38 + dh + 18f;
            {
                // Two 300 px buttons placed symmetrically about the centre with a 24 px gap.
                Rect[] fr = { new Rect(sw / 2f - 312, fy, 300, 50), new Rect(sw / 2f + 12, fy, 300, 50) };
                for (int i = 0; i < 2; i++)
                {
                    // Index 1 is the short option. sel compares the button's kind against the
                    // stored flag.
                    bool sht = i == 1, sel = selShort == sht, hov = fr[i].Contains(m);
                    Color c = sht ? new Color(0.55f, 0.85f, 1f) : HudGold;
                    if (sel) Gui.SoftGlow(fr[i], new Color(c.r, c.g, c.b, 0.25f), 10f);
                    Gui.VGrad(fr[i], new Color(c.r * 0.18f + 0.05f, c.g * 0.18f + 0.05f, c.b * 0.18f + 0.08f, 0.96f), new Color(0.04f, 0.05f, 0.09f, 0.96f), 12f);
                    Gui.RoundFrame(fr[i], new Color(c.r, c.g, c.b, sel ? 1f : (hov ? 0.75f : 0.35f)), sel ? 2.5f : 1.3f, 12f);
                    Gui.Text(new Rect(fr[i].x, fr[i].y + 3, fr[i].width, 24), sht ? "RÁPIDO" : "COMPLETO", 19, sel ? c : new Color(c.r, c.g, c.b, 0.8f), TextAnchor.MiddleCenter, 2);
                    Gui.Text(new Rect(fr[i].x, fr[i].y + 25, fr[i].width, 20), sht ? "5 min por etapa  •  mapa menor" : "10 min por etapa  •  mapa grande", 13, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, 1);
                    if (GUI.Button(fr[i], GUIContent.none, GUIStyle.none) && selShort != sht)
                    {
                        Sfx.Play(Snd.Click, 0.6f, 1.1f);
                        selShort = sht; SaveMapChoice();
                        if (lobby && NetHost) { runShort = selShort; NetSendLobby(); }
                    }
                }
            }
            float yb = fy + 50 + 22f;
            if (lobby)
            {
                // In the lobby, confirming only closes the picker and broadcasts. It does not
                // start a run.
                if (Gui.MenuButton(new Rect(sw / 2 - 170, yb, 340, 62), "CONFIRMAR", "play", 1, 22)) { ConfirmMapPick(true); return; }
            }
            else
            {
                if (Gui.MenuButton(new Rect(sw / 2 - 360, yb, 360, 62), "COMEÇAR", "play", 1, 22)) { ConfirmMapPick(false); return; }
                // Closes the picker without copying the selection into the run fields.
                if (Gui.MenuButton(new Rect(sw / 2 + 24, yb + 4, 300, 54), "VOLTAR", "exit", 0, 20)) { mapPickOpen = false; Sfx.Play(Snd.Click, 0.6f, 1, 0); return; }
            }
            // Keys are handled after the buttons. Each handled key consumes the event and returns
            // so nothing else reacts to it.
            Event ev = Event.current;
            if (ev.type == EventType.KeyDown)
            {
                if (ev.keyCode == KeyCode.Escape) { ev.Use(); mapPickOpen = false; return; }
                // Enter confirms with the same lobby flag that drew the screen.
                if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) { ev.Use(); ConfirmMapPick(lobby); return; }
                if (ev.keyCode == KeyCode.RightArrow || ev.keyCode == KeyCode.LeftArrow)
                {
                    // Arrows move one map at a time without wrapping, and silently skip when the
                    // neighbour is out of range or locked.
                    int nm = selMap + (ev.keyCode == KeyCode.RightArrow ? 1 : -1);
                    if (nm >= 0 && nm < MapCount && MapUnlocked(nm)) { selMap = nm; ApplyMapChoice(nm); SaveMapChoice(); if (lobby && NetHost) { runDiff = selDiff; NetSendLobby(); } }
                    ev.Use(); return;
                }
                if (ev.keyCode == KeyCode.UpArrow || ev.keyCode == KeyCode.DownArrow)
                {
                    // Down raises the difficulty and up lowers it, clamped to 0..2.
                    selDiff = Mathf.Clamp(selDiff + (ev.keyCode == KeyCode.DownArrow ? 1 : -1), 0, 2);
                    SaveMapChoice(); if (lobby && NetHost) { runDiff = selDiff; NetSendLobby(); } ev.Use(); return;
                }
            }
        }

        void DrawLobbyMap(Rect r)
        {
            // The host shows its own picker state. Clients show the lobby values received from the
            // host.
            int m = NetHost ? selMap : lobbyMap, d = NetHost ? selDiff : lobbyDiff; bool sht = NetHost ? selShort : lobbyShort;
            // Received values are clamped so a stale or out-of-range index cannot break the table
            // lookups.
            m = Mathf.Clamp(m, 0, MapCount - 1); d = Mathf.Clamp(d, 0, 2);
            Color c = MapColors[m]; bool hov = NetHost && r.Contains(Event.current.mousePosition);
            Gui.VGrad(r, new Color(c.r * 0.22f + 0.04f, c.g * 0.22f + 0.05f, c.b * 0.22f + 0.08f, 0.95f), new Color(0.04f, 0.05f, 0.09f, 0.95f), 14f);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, hov ? 1f : 0.6f), hov ? 2.5f : 1.5f, 14f);
            Icon(new Rect(r.x + 16, r.y + (r.height - 26f) / 2f, 26f, 26f), MapIconIds[m], c);
            Gui.TextFit(new Rect(r.x + 52, r.y + 6, r.width - 70f, 28), MapNames[m], 20, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.TextFit(new Rect(r.x + 52, r.y + 32, r.width - 70f, 22), DiffNames[d] + (sht ? "  •  RÁPIDO" : "  •  COMPLETO") + (NetHost ? "  •  clique para trocar o mapa" : "  •  escolhido pelo host"), 14, DiffColors[d], TextAnchor.MiddleLeft, 1);
            // Only the host can open the picker from this card.
            if (NetHost && GUI.Button(r, GUIContent.none, GUIStyle.none)) OpenMapPick();
        }

        void ConfirmMapPick(bool lobby)
        {
            // Refuses to confirm a locked map, which leaves the picker open.
            if (!MapUnlocked(selMap)) return;
            mapPickOpen = false;
            SaveMapChoice();
            // The run fields are copied from the selection only here, on confirmation.
            runMap = selMap; runDiff = selDiff; runShort = selShort;
            Sfx.Play(Snd.Click, 0.7f, 1.2f);
            if (lobby)
            {
                // Lobby confirmation broadcasts the final choice and stops without starting a run.
                if (NetHost) NetSendLobby();
                return;
            }
            // Starts the run only if the selected character is unlocked. Otherwise the picker
            // closes with nothing started.
            if (IsUnlocked(selChar)) StartRun(selChar);
        }
    }
}
