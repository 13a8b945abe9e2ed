/*
 * Draws the rune table screen each GUI frame and runs the rune glyph minigame's note and mistake
 * handling. The draw method returns early for the revealed card, the tutorial, the glyph minigame
 * or the Encantar tab. Otherwise it shows the tree tabs, five tier nodes, a preview and the cost
 * column. Its two craft buttons lead either to a direct craft or to StartGlyph. StartGlyph fills
 * the shared glyph fields that GlyphRing, JudgeNote and GlyphMistake then read and update. The
 * busy flag, true while the station animation or the glyph runs, blocks tab, node, exit and craft
 * clicks.
 */
using UnityEngine;

namespace SelvaNex {
    // Escola de runas: mesa, nos, glifos e gravar no ritmo.
    public partial class WorldMode : MonoBehaviour {

        // -------------------------------------------------- escola de runas

        void DrawRunecraft() {
            if (descStyle == null) {
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 16, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = Color.white;
            }
            // Carta revelada por cima da mesa, e depois o tutorial.
            if (craftReveal != null) { DrawCraftReveal(); return; }
            // When the tutorial call returns true, nothing else of the table is drawn this frame.
            if (DrawCraftTutorial(true)) return;
            Color rose = VoxelFactory.Hex("b46bff");
            Rect panel = new Rect(30, 50, 1180, Gui.H - 90);
            Gui.RoundRect(panel, new Color(0.04f, 0.03f, 0.07f, 0.95f), 20);
            Gui.RoundFrame(panel, new Color(rose.r, rose.g, rose.b, 0.7f), 2, 20);

            bool busy = stationAnim || glyphOn;
            // Titulo, nivel de mestre e saldo.
            Gui.Text(new Rect(panel.x + 28, panel.y + 16, 700, 40), "MESA RÚNICA  ·  MESTRE DE RUNAS", 30, rose, TextAnchor.MiddleLeft, 2);
            int mlv = Save.runeLevel;
            int mneed = RuneCraft.XpNeed(mlv);
            Gui.Text(new Rect(panel.x + 28, panel.y + 58, 400, 26), "Nível de mestre de runas " + mlv, 19, Color.white, TextAnchor.MiddleLeft, 1);
            // From master level 50 the bar is drawn full and the count beside it is left blank.
            // Otherwise it shows runeXp over the need for the current level, so 30 of 120 fills a
            // quarter.
            Gui.Bar(new Rect(panel.x + 330, panel.y + 64, 330, 14), mlv >= 50 ? 1 : (float)Save.runeXp / mneed, rose);
            Gui.Text(new Rect(panel.x + 670, panel.y + 58, 200, 26), mlv >= 50 ? "" : Save.runeXp + " / " + mneed, 15, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleLeft, 1);
            // This shares the title's row but is right-aligned, so gold and rune dust sit at the
            // panel's right edge.
            Gui.Text(new Rect(panel.x + 20, panel.y + 18, panel.width - 48, 30), "Ygras " + Save.gold + "    Pó de Runa " + Save.mats[PFine], 20, Gui.Accent, TextAnchor.MiddleRight, 1);

            // Gravando no ritmo do glifo: so desenha o glifo.
            if (glyphOn) { DrawGlyph(panel, rose); return; }


            // Abas: Elementais, Atributos, Encantar.
            float tabY = panel.y + 96;
            // A tab changes only on a click that is not busy and not on the already open tab. The
            // tab also moves runeTree to the first tree of its range (0 for elements, 7 for stats)
            // and runeTier back to 0.
            if (Gui.Button(new Rect(panel.x + 28, tabY, 200, 42), "Elementais", Gui.PanelLight, PEmber, runeTab == 0) && !busy && runeTab != 0) { runeTab = 0; runeTree = 0; runeTier = 0; }
            if (Gui.Button(new Rect(panel.x + 236, tabY, 200, 42), "Atributos", Gui.PanelLight, PEmber, runeTab == 1) && !busy && runeTab != 1) { runeTab = 1; runeTree = 7; runeTier = 0; }
            if (Gui.Button(new Rect(panel.x + 444, tabY, 200, 42), "Encantar +10", new Color(0.26f, 0.12f, 0.36f, 0.95f), PEmber, runeTab == 2) && !busy && runeTab != 2) { runeTab = 2; plusMsg = null; }
            // The return stops this frame's drawing right after the station is closed.
            if (Gui.Button(new Rect(panel.xMax - 260, tabY, 232, 42), "Fundir runas", new Color(0.20f, 0.12f, 0.28f, 0.95f), PCrystal) && !busy) { CloseStation(); showRuneTable = true; return; }

            // A aba do Encantar tem tela propria.
            if (runeTab == 2) { DrawPlusTab(panel, tabY + 56, busy, true); return; }

            float arrowY = tabY + 56;
            // Element trees are 0 to 6 (seven tabs) and stat trees are 7 to 17 (eleven tabs).
            int first = runeTab == 0 ? 0 : 7;
            int count = runeTab == 0 ? 7 : 11;
            // The 1124 px of usable width gives 160 px per tab for seven tabs, capped from 160.57.
            // Eleven tabs get about 102 px each.
            float tabW = Mathf.Min(160, (panel.width - 56) / count);
            for (int i = 0; i < count; i++) {
                int tree = first + i;
                Color tc = RuneCraft.TreeColor(tree);
                Rect tr = new Rect(panel.x + 28 + i * tabW, arrowY, tabW - 8, 54);
                bool hot = runeTree == tree;
                Gui.RoundRect(tr, new Color(tc.r * 0.25f, tc.g * 0.25f, tc.b * 0.25f, hot ? 0.95f : 0.6f), 12);
                Gui.RoundFrame(tr, hot ? Color.white : new Color(tc.r, tc.g, tc.b, 0.6f), hot ? 2.5f : 1.5f, 12);
                Gui.RoundRect(new Rect(tr.x + 10, tr.y + 15, 24, 24), tc, 12);
                Gui.TextFit(new Rect(tr.x + 42, tr.y + 6, tr.width - 48, 24), RuneCraft.IsStat(tree) ? RuneCraft.StatNames[RuneCraft.StatOf(tree)] : Elements.Names[(int)RuneCraft.ElementOf(tree)], 17, Color.white, TextAnchor.MiddleLeft, 1);
                // The count shows how many of the five tiers of this tree have been learned.
                Gui.Text(new Rect(tr.x + 42, tr.y + 30, tr.width - 48, 20), Save.runeBest[tree] + "/5", 13, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleLeft, 1);
                // An invisible button covers the tab. Picking a different tree resets the tier and
                // drops the crafted-rune preview.
                if (GUI.Button(tr, GUIContent.none, GUIStyle.none) && !busy && runeTree != tree) { runeTree = tree; runeTier = 0; runeResult = null; Sfx.Play(Snd.Click, 0.4f, 1.3f); }
            }


            // Runa de atributo soma status; runa de elemento tem chance a cada golpe.
            arrowY += 70;
            string stripTitle = RuneCraft.IsStat(runeTree) ? "Soma " + RuneCraft.StatDesc[RuneCraft.StatOf(runeTree)] + " quando engastada na arma" : "Chance a cada golpe: " + Elements.Effects[(int)RuneCraft.ElementOf(runeTree)];
            Gui.Text(new Rect(panel.x + 30, arrowY, panel.width - 60, 24), stripTitle, 16, RuneCraft.TreeColor(runeTree), TextAnchor.MiddleLeft, 1);
            arrowY += 30;


            // Cinco nos, um por grau, ligados por linhas.
            Rect strip = new Rect(panel.x + 20, arrowY, panel.width - 40, 200);
            Gui.RoundRect(strip, new Color(0, 0, 0, 0.28f), 14);
            // Nodes are 90 px squares spaced dstep apart. For the 1140 px strip that is (1140 −
            // 120 − 90) / 4 = 232.5 px.
            float dmark = 90, dstep = (strip.width - 120 - dmark) / 4;
            float dline = strip.y + 40;
            // Each connector fills the gap between node i and node i+1, which is dstep − 90 =
            // 142.5 px here. It lights once runeBest passes i, so runeBest 2 lights the first two
            // links.
            for (int i = 0; i < 4; i++) Gui.Rect(new Rect(strip.x + 60 + dmark + i * dstep, dline + dmark / 2 - 2, dstep - dmark, 4), Save.runeBest[runeTree] > i ? new Color(0.75f, 0.5f, 1f, 0.9f) : new Color(1, 1, 1, 0.14f));
            for (int i = 0; i < 5; i++) RuneNode(new Rect(strip.x + 60 + i * dstep, dline, dmark, dmark), runeTree, i, busy);
            float panelY = strip.yMax + 14;
            Rect op = new Rect(panel.x + 20, panelY, panel.width - 40, panel.height - (panelY - panel.y) - 20);
            Gui.RoundRect(op, new Color(1, 1, 1, 0.04f), 14);

            // Previa: a runa recem gravada ou a do grau escolhido.
            int show = Mathf.Clamp(runeTier, 0, 4);
            // The just-crafted rune stays on show until runeResultT. After that, a sample item for
            // the chosen tree and tier is built again on every frame.
            Item res = runeResult != null && Time.unscaledTime < runeResultT ? runeResult : RuneCraft.Make(runeTree, show, 1f, Save.runeLevel, MakerName, null);
            Rect prev = new Rect(op.x + 14, op.y + 14, 240, Mathf.Min(240, op.height - 28));
            Gui.RoundRect(prev, new Color(res.RarityColor.r, res.RarityColor.g, res.RarityColor.b, 0.09f), 12);
            ItemPreview.Draw(prev, res, Save.look);

            float tx = prev.xMax + 20;
            float tw = 400;
            if (res == runeResult) Gui.Text(new Rect(tx, op.y + 10, tw, 24), "RUNA GRAVADA!", 18, Gui.Accent, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(tx, op.y + 34, tw, 30), res.name, 22, res.RarityColor, TextAnchor.MiddleLeft, 1);
            GUIStyle rdescSmall = new GUIStyle(descStyle) { fontSize = 15 };
            string rnote = res == runeResult ? "" : "\n<color=#9ad0ff>Criar direto: runa com a força normal.  Gravar no ritmo do glifo: a precisão dá até +20% de força.</color>";
            Gui.L(new Rect(tx, op.y + 70, tw, op.height - 80), res.Describe(Save) + rnote, rdescSmall);

            // A conta: uma linha por material, depois as Ygras.
            float cx = tx + tw + 20;
            float cw = op.xMax - cx - 16;
            Gui.Text(new Rect(cx, op.y + 14, cw, 24), "MATERIAIS", 17, Gui.Electric, TextAnchor.MiddleLeft, 1);
            bool can = true;
            // Costs use the clamped tier, so a runeTier outside 0 to 4 is priced and checked as
            // tier 0 or 4.
            float yy = op.y + 44; int tmat = RuneCraft.MatOf(runeTree, show), tam = RuneCraft.MatQty(show); int tdust = RuneDustCost(show);
            int tshard = RuneCraft.ShardCost(show); int tgold = RuneCraft.GoldCost(show);
            // When the tree's material is rune dust itself, both amounts go into one row. For
            // example, 3 dust plus 2 material shows a single row of 5. The can flag is passed by
            // reference into every row and read afterwards as the materials check.
            CostRow(ref yy, cx, cw, PFine, tdust + (tmat == PFine ? tam : 0), ref can);
            if (tmat != PFine) CostRow(ref yy, cx, cw, tmat, tam, ref can);
            // Material 6 gets its own row only when the shard cost is above zero.
            if (tshard > 0) CostRow(ref yy, cx, cw, 6, tshard, ref can);
            bool richOk = Save.gold >= tgold;
            Gui.Text(new Rect(cx, yy, cw, 24), tgold + " Ygras", 17, richOk ? Gui.Accent : new Color(1, 0.5f, 0.45f), TextAnchor.MiddleLeft, 1);
            yy += 32;
            // Tiers 3 and 4 add the fast-ring warning to the glyph line.
            Gui.TextFit(new Rect(cx, yy, cw, 22), "Glifo " + RuneCraft.ShapeNames[RuneCraft.ShapeOf(runeTree, show)] + ": " + RuneCraft.NoteCount(show) + " pontos para ligar" + (show >= 3 ? " (anel rápido!)" : ""), 14, new Color(0.85f, 0.75f, 1), TextAnchor.MiddleLeft, 1);
            yy += 26;
            string need = null;
            // The checks run in a fixed order: level, previous tier, materials, gold, then bag
            // space. Only the first failing reason is shown.
            if (Save.runeLevel < RuneCraft.Req[show]) need = "Precisa de mestre de runas nível " + RuneCraft.Req[show];
            else if (!RuneUnlocked(runeTree, show)) need = "Grave antes a runa do degrau anterior";
            else if (!can) need = "Faltam materiais";
            else if (!richOk) need = "Faltam Ygras";
            else if (Save.BagCount >= Save.bagSize) need = "Mochila cheia";
            if (need != null) Gui.TextFit(new Rect(cx, yy, cw, 24), need, 16, new Color(1, 0.55f, 0.5f), TextAnchor.MiddleLeft, 1);
            if (runeMsg != null && Time.unscaledTime < runeMsgT) Gui.TextFit(new Rect(cx, yy + 24, cw, 24), runeMsg, 16, new Color(1, 0.6f, 0.5f), TextAnchor.MiddleLeft, 1);

            // Botoes no fundo do painel.
            Rect gb = new Rect(cx, op.yMax - 132, cw, 60);
            // When ok is false the buttons are still drawn, but with the fallback colour, and
            // their clicks are ignored.
            bool ok = need == null && !busy;
            Rect gbL = new Rect(gb.x, gb.y, (gb.width - 10) * 0.5f, gb.height);
            Rect gbR = new Rect(gbL.xMax + 10, gb.y, gbL.width, gb.height);
            Color fallback = new Color(0.17f, 0.15f, 0.20f, 0.90f);
            if (Gui.Button(gbL, "GRAVAR NO RITMO", ok ? Color.Lerp(rose, Color.black, 0.35f) : fallback, PStar) && ok) StartGlyph(runeTree, show);
            if (Gui.Button(gbR, "CRIAR DIRETO", ok ? Color.Lerp(rose, Color.black, 0.55f) : fallback, PStar) && ok) CraftRuneDirect(runeTree, show);
            if (Gui.Button(new Rect(cx, op.yMax - 62, cw, 46), "SAIR DA MESA", Gui.PanelLight, PEmber) && !busy) CloseStation();
            Gui.Text(new Rect(Gui.W - 520, Gui.H - 56, 480, 26), "Esc ou \"Sair da mesa\" para voltar", 15, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleRight, 1);
        }

        // Um no: grau desbloqueado, aprendido, e clicando escolhe o grau.
        void RuneNode(Rect nr, int tree, int tier, bool busy) {
            // A tier counts as learned when runeBest is greater than it. So runeBest 2 marks tiers
            // 0 and 1, and tier 2 is the next one to learn.
            bool unlocked = RuneUnlocked(tree, tier);
            bool learned = Save.runeBest[tree] > tier;
            bool sel = runeTier == tier;
            Color rc = RarityInfo.Colors[tier];
            Color tc = RuneCraft.TreeColor(tree);
            // The pulse runs between 0 and 1 and is offset by the tier, so the nodes do not pulse
            // in step. Only unlocked nodes not yet learned get the glow.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3f + tier);
            if (unlocked && !learned) Gui.RoundRect(new Rect(nr.x - 6, nr.y - 6, nr.width + 12, nr.height + 12), new Color(tc.r, tc.g, tc.b, 0.12f + 0.12f * pulse), nr.width / 2 + 6);
            Gui.RoundRect(nr, unlocked ? new Color(0.10f, 0.08f, 0.14f, 0.98f) : new Color(0.06f, 0.06f, 0.07f, 0.95f), nr.width / 2);
            Gui.RoundFrame(nr, sel ? Color.white : learned ? new Color(0.8f, 0.6f, 1f) : unlocked ? new Color(rc.r, rc.g, rc.b, 0.9f) : new Color(1, 1, 1, 0.15f), sel ? 3f : 2f, nr.width / 2);
            // The icon comes from a fresh sample item on each call. GUI.color is saved so that the
            // dimming of locked nodes does not spill into later drawing.
            Texture2D ic = ItemIcons.Get(RuneCraft.Make(tree, tier, 1f, 1, null, null));
            Color oldc = GUI.color;
            if (!unlocked) GUI.color = new Color(1, 1, 1, 0.28f);
            if (ic != null) GUI.DrawTexture(new Rect(nr.x + 18, nr.y + 18, nr.width - 36, nr.height - 36), ic, ScaleMode.ScaleToFit);
            GUI.color = oldc;
            if (learned) Gui.Text(new Rect(nr.xMax - 26, nr.y - 2, 26, 26), "✓", 20, new Color(0.85f, 0.7f, 1), TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(nr.x - 40, nr.yMax + 4, nr.width + 80, 20), RarityInfo.Name((Rarity)tier), 14, unlocked ? rc : new Color(1, 1, 1, 0.45f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(nr.x - 40, nr.yMax + 22, nr.width + 80, 18), "mestre " + RuneCraft.Req[tier], 12, Save.runeLevel >= RuneCraft.Req[tier] ? new Color(1, 1, 1, 0.55f) : new Color(1, 0.5f, 0.45f, 0.8f), TextAnchor.MiddleCenter, 1);
            // Locked nodes can be selected too; the reason text on the right then says what is
            // missing.
            if (GUI.Button(nr, GUIContent.none, GUIStyle.none) && !busy) { runeTier = tier; runeResult = null; Sfx.Play(Snd.Click, 0.4f, 1.3f); }
        }

        // Comeca a gravacao no ritmo: monta o glifo e zera as notas.
        void StartGlyph(int tree, int tier) {
            runeDirect = false;
            // The point list's length decides the size of the grade and hit-time arrays below.
            glyphPts = RuneCraft.Shape(tree, tier, glyphJump);
            glyphTree = tree; glyphTier = tier; glyphStep = 0; glyphMistakes = 0;
            glyphStart = Time.unscaledTime; glyphDrag = false;
            glyphGrades = new int[glyphPts.Count];
            glyphHitT = new float[glyphPts.Count];
            // A grade of -1 marks a point that has not been hit yet.
            for (int i = 0; i < glyphGrades.Length; i++) glyphGrades[i] = -1;
            glyphCombo = 0; glyphEndT = -1;
            glyphOn = true;
            // A firmeza do passivo deixa a argola mais lenta, no maximo 60%.
            glyphSteady = Mathf.Min(0.6f, CraftStats.runeSteady);
            runeResult = null;
            Sfx.Play(Snd.Rune, 0.5f, 0.8f);
            Sfx.Play(Snd.Blink, 0.15f, 1.4f);
        }

        // Status do jogador com a arma atual e a arvore passiva.
        StatBlock CraftStats { get { return PassiveTree.Compute(Save, Save.weapon); } }
        // Custo em Pó de Runa, com desconto do passivo de ate 60%.
        int RuneDustCost(int tier) {
            // For example, a base cost of 10 with a runeSave of 0.25 gives 7.5, which rounds to 8.
            // A runeSave of 0.9 is capped at 0.6 and gives 4. The cost never drops below 1.
            return Mathf.Max(1, Mathf.RoundToInt(RuneCraft.DustCost(tier) * (1f - Mathf.Min(0.6f, CraftStats.runeSave))));
        }
        // Pó de Runa ao desmanchar um item, com o bonus do passivo.
        int SalvageDustFor(Item it) {
            // The dust bonus has no cap here, so a runeDust of 0.5 gives 1.5 times the base
            // salvage.
            return Mathf.RoundToInt(ItemGen.SalvageDust(it) * (1f + CraftStats.runeDust));
        }

        // A argola do glifo. Fecha de 1 a 0 a cada batida e recomeca.
        float GlyphRing(float now) {
            // For example, a breath of 1.2 s with steady at 0.5 gives a 1.8 s beat. 0.45 s after
            // glyphStart the phase is 0.25 and the ring is 0.75. Repeat wraps the phase, so the
            // ring snaps back to 1 after every beat.
            float dur = RuneCraft.Breath(glyphTier) * (1f + glyphSteady);
            float ph = Mathf.Repeat((now - glyphStart) / dur, 1f);
            return 1f - ph;
        }

        // Acertou a bola no ritmo: toca uma nota, no tom que sobe com a combinacao.
        void JudgeNote(int i, int grade, float now) {
            glyphGrades[i] = grade;
            glyphHitT[i] = now;
            // The step moves to the point after the one just judged, even if earlier points were
            // skipped.
            glyphStep = i + 1;
            glyphStart = now; // a argola recomeca na proxima bola
            glyphCombo++;
            // A nota: escala maior, em tons definidos. Depois da oitava nota o tom sobe.
            float[] tons = new float[] { 1f, 1.122f, 1.26f, 1.335f, 1.498f, 1.682f, 1.888f, 2f };
            // The first eight notes play the scale at 0.9 times pitch. From the ninth note the
            // index wraps and the pitch factor is 1.12, so note 4 plays 1.498 × 0.9 ≈ 1.35 and
            // note 9 plays 1.122 × 1.12 ≈ 1.26.
            float pitch = tons[i % tons.Length] * (i >= 8 ? 1.12f : 0.9f);
            // Grade 3 plays both sounds louder than the other grades.
            Sfx.Play(Snd.Rune, grade == 3 ? 0.42f : 0.32f, pitch);
            Sfx.Play(Snd.Blink, grade == 3 ? 0.16f : 0.08f, pitch * 1.5f);
        }

        // Errou: zera a combinacao, pisca e marca onde errou.
        void GlyphMistake(Vector2 at, float now) {
            // A mistake resets the combo that raises note pitch. The 0.35 flash and the miss time
            // and position are stored in fields.
            glyphMistakes++;
            glyphCombo = 0;
            glyphFlash = 0.35f;
            glyphMissT = now;
            glyphMissP = at;
            Sfx.Play(Snd.Vortex, 0.18f, 0.55f);
        }
    }
}
