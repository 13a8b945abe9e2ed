/*
 * Spawns gear and material pickups where fighters die, credits collected materials, and draws the
 * HUD parts that show them: the gear strip, the new-gear banner and the materials counter.
 * DropExtrasFor rolls what a kill leaves, and DropMats and DropGearOrb build voxel pickups that
 * AddOrb registers with the count or packed gear value they carry. AddMats raises run.mats and
 * stamps matsFlash and matsFlashT, which DrawMatsCounter reads to fade a gain label. OnGUI chooses
 * the screens to draw from st and the open-panel flags; its Select branch leads to DrawSelect,
 * which lays out DrawCharCard cards beside the character panel and handles mouse and keyboard
 * picking.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode
    {
        // ---------- drops de equipamento e materiais ----------
        void DropGearOrb(Vector3 p, int val)
        {
            // With Bagunca set, BagDropItemOrb builds the whole pickup and none of the code below
            // runs.
            if (Bagunca) { BagDropItemOrb(p, val); return; }
            // val packs two numbers: val / 4 is the gear index and val % 4 is the grade, so val 9
            // gives gear 2, grade 1. The clamps keep both indices in range; val -1 gives 0 / 4 = 0
            // and a remainder of -1, which clamps to grade 0.
            int gi = Mathf.Clamp(val / 4, 0, Gears.Length - 1);
            int grade = Mathf.Clamp(val % 4, 0, 3);
            GearDef g = Gears[gi];
            Color gc = GradeColors[grade];
            // The pivot height comes from the ground under p's x and z plus 0.75, so p.y is
            // ignored and the pickup always floats just above the terrain.
            Transform t = VoxelFactory.Pivot(root, new Vector3(p.x, GroundY(p.x, p.z) + 0.75f, p.z), "Equipamento");
            // Armor is built as a chest plate with a lighter shoulder bar and a grade-colored
            // strip; anything else becomes a gold base with a gear-colored cube on top.
            if (g.armor)
            {
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(0.42f, 0.46f, 0.2f), g.col, false, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.2f, 0f), new Vector3(0.56f, 0.12f, 0.22f), Color.Lerp(g.col, Color.white, 0.3f), false, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0f, 0.11f), new Vector3(0.12f, 0.3f, 0.03f), gc, true, false, false, "v");
            }
            else
            {
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(0.36f, 0.08f, 0.36f), VoxelFactory.Hex("e8c060"), false, false, false, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.1f, 0f), new Vector3(0.18f, 0.18f, 0.18f), g.col, true, false, false, "v");
            }
            // feixe na cor da raridade, visível de longe
            VoxelFactory.Cube(t, new Vector3(0f, 2.6f, 0f), new Vector3(0.08f, 5f, 0.08f), new Color(gc.r, gc.g, gc.b, 1f), true, false, false, "v");
            // The orb keeps the packed val, not the decoded index and grade, so whatever reads it
            // gets both values back.
            AddOrb(new Orb { t = t, gear = val });
        }

        void DropMats(Vector3 p, int amount)
        {
            // A zero or negative amount spawns nothing, so no pickup is ever worth nothing.
            if (amount <= 0) return;
            Transform t = VoxelFactory.Pivot(root, new Vector3(p.x, GroundY(p.x, p.z) + 0.4f, p.z), "Material");
            VoxelFactory.Cube(t, new Vector3(-0.07f, 0f, 0f), new Vector3(0.2f, 0.16f, 0.16f), VoxelFactory.Hex("8a6a42"), false, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0.1f, 0.02f, 0.03f), new Vector3(0.16f, 0.2f, 0.16f), VoxelFactory.Hex("9aa0a8"), false, false, false, "v");
            // A pile of 5 or more gets an extra gold cube on top so bigger drops stand out.
            if (amount >= 5)
                VoxelFactory.Cube(t, new Vector3(0f, 0.14f, 0f), new Vector3(0.12f, 0.06f, 0.12f), VoxelFactory.Hex("ffd25a"), true, false, false, "v");
            AddOrb(new Orb { t = t, mats = amount });
        }

        void AddMats(int v, Vector3 at)
        {
            // Both totals grow by the same v. matsFlash is replaced, not added to, so two quick
            // gains show only the second one.
            run.mats += v;
            run.matsTotal += v;
            matsFlash = v;
            // Unscaled time lets the counter's 1.2 s fade keep running while the time scale is
            // changed, for example during a pause.
            matsFlashT = Time.unscaledTime;
            // Floating text appears only for gains of 3 or more, so single drops don't clutter the
            // screen.
            if (v >= 3) Fx.Text("+" + v + " materiais", at + Vector3.up * 2.2f, MatsCol, 0.7f, 1f);
        }

        void DropExtrasFor(Fighter victim, Vector3 p)
        {
            // Elites always drop 4 to 6 materials, since rng.Next(3) gives 0 to 2, and a gear drop
            // 30% of the time. Other victims drop 1 material 14% of the time and gear 0.25% of the
            // time. The forward and back offsets keep the two pickups from overlapping.
            if (victim.monsterDef != null && victim.monsterDef.elite)
            {
                DropMats(p + Vector3.forward * 0.6f, 4 + rng.Next(3));
                if (rng.NextDouble() < 0.3) DropGear(p + Vector3.back * 0.8f, 0);
            }
            else
            {
                if (rng.NextDouble() < 0.14) DropMats(p + Vector3.forward * 0.4f, 1);
                if (rng.NextDouble() < 0.0025) DropGear(p + Vector3.back * 0.6f, 0);
            }
        }

        // tira de equipamentos: uma caixinha por item, 7 por linha, cresce pra direita e as linhas novas sobem
        void DrawGearStrip(float W, float Hh)
        {
            if (Bagunca) { BagDrawItemStrip(W, Hh); return; }
            // The strip starts at W - 280. Boxes are 34 px wide on a 38 px pitch, so a full row of
            // 7 spans 262 px.
            float right = W - 30f - 250f;
            float bottom = Hh - 282f - PulseMax - 34f;          // acima dos materiais
            int n = 0;
            // n counts only owned gear, so it is the slot on screen and not the gear index, and
            // unowned entries leave no gaps.
            for (int i = 0; i < Gears.Length; i++) if (gearN[i] > 0)
            {
                int col = n % 7, row = n / 7;
                // Columns grow to the right and rows grow upward. For example, n = 8 gives column
                // 1, row 1, at right + 38 and bottom - 38.
                var r = new Rect(right + col * 38f, bottom - 38f * row, 34f, 34f);
                GearDef g = Gears[i];
                // o tom do próprio item no vidrinho, nunca uma cor fixa
                Gui.RoundRect(r, new Color(AuraMovePerTier, 0.035f, 0.08f, 0.72f), 8f);
                Gui.RoundRect(new Rect(r.x + 2, r.y + 2, r.width - 4, r.height - 4), new Color(g.col.r, g.col.g, g.col.b, 0.16f), 7f);
                Gui.RoundFrame(r, new Color(g.col.r, g.col.g, g.col.b, 0.9f), 1.3f, 8f);
                Icon(new Rect(r.x + 8, r.y + 7, 18, 18), g.glyph, g.col);
                // The count pill appears only for stacked items; a single copy shows just the
                // icon.
                if (gearN[i] > 1)
                {
                    var pill = new Rect(r.xMax - 17, r.yMax - 14, 16, 13);
                    Gui.RoundRect(pill, new Color(0, 0, 0, 0.7f), 5f);
                    Gui.Text(pill, LvNum(gearN[i]), 10, Color.white, TextAnchor.MiddleCenter, 1);
                }
                // The tooltip extends 320 px to the left and is right-aligned, so its text ends at
                // the box's right edge instead of running off screen.
                if (r.Contains(Event.current.mousePosition))
                    Gui.Text(new Rect(r.x - 320, r.y - 24, r.width + 320, 22), g.name + "  x" + gearN[i] + "  •  " + g.desc, 14, Color.white, TextAnchor.MiddleRight, 2);
                n++;
            }
            // (n - 1) / 7 is the index of the top row, so the header sits 22 px above it. For
            // example, n = 8 puts it at bottom - 38 - 22.
            if (n > 0) SlotHeader(new Rect(right, bottom - ((n - 1) / 7) * 38f - 22f, 250f, 18f), "shield", "EQUIPAMENTOS", new Color(0.85f, 0.9f, 1f));
            // item novo pego: um banner no meio da tela
            float age = Time.unscaledTime - gearToastT;
            // The banner shows from gearToastT until BossIntroDur seconds have passed.
            if (age < BossIntroDur)
            {
                GearDef g = Gears[gearToastId];
                Color gc = GradeColors[gearToastGrade];
                // inA reaches full after 0.2 s and outA starts falling 0.5 s before the end. Their
                // product al scales every alpha below, so the banner fades in and out as one
                // piece.
                float inA = Mathf.Clamp01(age * 5f), outA = Mathf.Clamp01((BossIntroDur - age) * 2f), al = inA * outA;
                var m = new Rect(W / 2f - 230f, Hh * 0.2f, 460f, 74f);
                Gui.RoundRect(m, new Color(AuraDmgPerTier, 0.04f, 0.08f, 0.86f * al), 14f);
                Gui.RoundFrame(m, new Color(gc.r, gc.g, gc.b, 0.95f * al), 2f, 14f);
                Icon(new Rect(m.x + 18, m.y + 17, 40, 40), g.glyph, new Color(g.col.r, g.col.g, g.col.b, al));
                Gui.Text(new Rect(m.x + 72, m.y + 6, m.width - 84, 22), (g.armor ? "ARMADURA" : "ACESSÓRIO") + "  •  " + GradeNames[gearToastGrade],
                         13, new Color(gc.r, gc.g, gc.b, al), TextAnchor.MiddleLeft, 1);
                // The stack count is added to the name only when more than one copy is owned.
                Gui.Text(new Rect(m.x + 72, m.y + 25, m.width - 84, 26), g.name + (gearN[gearToastId] > 1 ? "  x" + gearN[gearToastId] : ""),
                         21, new Color(1, 1, 1, al), TextAnchor.MiddleLeft, 2);
                Gui.Text(new Rect(m.x + 72, m.y + 49, m.width - 84, 20), g.desc, 14, new Color(0.85f, 0.9f, 1f, 0.85f * al), TextAnchor.MiddleLeft, 1);
            }
        }

        void DrawMatsCounter(float W)
        {
            var r = new Rect(W - 292f - 150f, 42f, 140f, 32f);
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.72f), 10f);
            Gui.RoundFrame(r, new Color(MatsCol.r, MatsCol.g, MatsCol.b, 0.6f), 1.2f, 10f);
            Gui.Rect(new Rect(r.x + 10, r.y + 11, 9, 9), VoxelFactory.Hex("8a6a42"));
            Gui.Rect(new Rect(r.x + 17, r.y + 13, 9, 9), VoxelFactory.Hex("9aa0a8"));
            // run.mats is the balance shown here, not matsTotal.
            Gui.Text(new Rect(r.x + 34, r.y, 50, r.height), matsText.Get(run.mats), 18, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(r.x + 70, r.y, r.width - 76, r.height), "materiais", 12, HudSub, TextAnchor.MiddleRight, 1);
            // quanto entrou de uma vez: some sozinho em 1.2s
            float a = 1f - Mathf.Clamp01((Time.unscaledTime - matsFlashT) / 1.2f);
            // The matsFlash > 0 check hides the label before any gain has been recorded, even
            // while a is still above zero.
            if (a > 0f && matsFlash > 0) Gui.Text(new Rect(r.x, r.yMax, r.width, 20), matsFlashText.Get(matsFlash), 15, new Color(MatsCol.r, MatsCol.g, MatsCol.b, a), TextAnchor.MiddleCenter, 1);
        }

        // ---------- roteamento da tela por estado ----------
        void OnGUI()
        {
            // Nothing is drawn while the mode isn't running, not even the toasts.
            if (!running) return;
            Gui.Begin();
            // The camera is looked up lazily, and the world-space popups below are skipped until
            // one exists.
            if (cam == null) cam = Camera.main;

            switch (st)
            {
                case St.Select:
                    // In this branch the overlays are checked in a fixed order, and only the first
                    // open one is drawn. Each return also skips the toasts after the switch, which
                    // is why the plain menu path calls DrawUnlockToasts itself.
                    if (rankOpen)
                    {
                        Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.6f));
                        DrawRankingPanel();
                        return;
                    }
                    if (forgeOpen) { DrawForge(); return; }
                    if (shopOpen) { DrawAccShop(); return; }
                    if (achOpen) { DrawAchPanel(); return; }
                    if (mapPickOpen) { DrawMapPick(false); return; }
                    DrawSelect();
                    DrawUnlockToasts();
                    return;
                case St.Online:
                    DrawOnlineMenu();
                    return;
                case St.Joining:
                    DrawJoining();
                    return;
                case St.Lobby:
                    // Only the host gets the map picker in the lobby. For anyone else the flag is
                    // cleared so a stale value can't reopen the picker later.
                    if (mapPickOpen && NetHost) { DrawMapPick(true); return; }
                    mapPickOpen = false;
                    DrawLobby();
                    DrawUnlockToasts();
                    return;
                case St.Play:
                case St.LevelUp:
                case St.Chest:
                    if (cam != null)
                    {
                        // Comic is switched on only while the popups draw and then reset, so the
                        // rest of the Hud drawing never inherits it.
                        Hud.Comic = Bagunca;
                        Hud.DrawPopups(cam);
                        Hud.Comic = false;
                    }
                    if (Bagunca && cam != null) BagFx.Draw(cam);
                    DrawHud();
                    DrawOnlineHud();
                    DrawDowned();
                    DrawExitMarker();
                    DrawFinalWaiting();
                    DrawStageIntro();
                    DrawBossIntro();
                    // This chain allows one menu at a time: level-up or chest choices first, then
                    // pause, then the crosshair only while playing and not downed.
                    if (st == St.LevelUp || (st == St.Chest && chestPick)) DrawLevelUp();
                    else if (st == St.Play && paused) DrawPause();
                    else if (st == St.Play && !downed) DrawCrosshair();
                    DrawBigMap();
                    DrawBuildDetail();
                    // The chain above draws pause only in St.Play. Online, the game can be paused
                    // during LevelUp or Chest, so the pause screen is drawn on top here, after the
                    // map.
                    if (NetOn && paused && st != St.Play) DrawPause();
                    break;
                case St.Ghost:
                    if (cam != null)
                    {
                        Hud.Comic = Bagunca;
                        Hud.DrawPopups(cam);
                        Hud.Comic = false;
                    }
                    if (Bagunca && cam != null) BagFx.Draw(cam);
                    DrawHud();
                    DrawOnlineHud();
                    DrawDowned();
                    DrawStageIntro();
                    DrawBossIntro();
                    DrawGhost();
                    DrawBigMap();
                    if (paused) DrawPause();
                    break;
                case St.EndChoice:
                    if (cam != null)
                    {
                        Hud.Comic = Bagunca;
                        Hud.DrawPopups(cam);
                        Hud.Comic = false;
                    }
                    DrawHud();
                    DrawOnlineHud();
                    DrawFinalChoice();
                    break;
                case St.Dead:
                    DrawHud();
                    DrawOnlineHud();
                    // In both end states an open ranking panel replaces the end screen, but the
                    // HUD is still drawn beneath it.
                    if (rankOpen) DrawRankingPanel();
                    else DrawEnd(false);
                    break;
                case St.Victory:
                    DrawHud();
                    DrawOnlineHud();
                    if (rankOpen) DrawRankingPanel();
                    else DrawEnd(true);
                    break;
            }
            // Unlike the branches that return, every branch that breaks reaches these toast calls.
            DrawUnlockToasts();
            DrawAchToasts();
        }

        // arma de vitrine de cada personagem (épica, nível 10), criada uma vez só
        Item PreviewWeapon(int i)
        {
            // The cache is rebuilt whenever its size doesn't match Chars, which discards every
            // weapon built so far. Each entry is then created the first time its index is asked
            // for and reused after that.
            if (previewWeapons == null || previewWeapons.Length != Chars.Length) previewWeapons = new Item[Chars.Length];
            if (previewWeapons[i] == null)
                previewWeapons[i] = new Item
                {
                    @type = ItemType.Weapon,
                    weaponType = Chars[i].weapon,
                    rarity = Rarity.Epic,
                    level = 10,
                    name = WeaponRegistry.NameOf(Chars[i].weapon)
                };
            return previewWeapons[i];
        }

        // ---------- menu ----------
        void DrawSelect()
        {
            // Progress loads lazily the first time the menu is drawn, because IsUnlocked and the
            // cards depend on it.
            if (unlocked == null) LoadProgress();
            // The clamp keeps selChar a valid index even if Chars shrank since it was set.
            selChar = Mathf.Clamp(selChar, 0, Chars.Length - 1);

            float W = Gui.W;
            Gui.Rect(new Rect(0, 0, W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.6f));
            Gui.RadialGlow(new Rect(W / 2f - 760f, -260f, 1520f, 640f), new Color(1f, 0.85f, 0.45f, 0.1f));
            DrawModeTitle(W, 14f, 52f);
            DrawModeSwitch(W, 86f);
            OrnateRule(W / 2f, 130f, 330f, 1f, Bagunca ? BagPink : HudGold);
            Gui.Text(new Rect(0, 132f, W, 28f), Bagunca ? "Escolha a sua figura  •  arma maluca, passiva e Suprema próprias"
                                                        : "Escolha o seu personagem  •  cada um tem arma, passiva e atributos próprios",
                     19, new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter, 1);

            // 4 colunas no Bagunça, 3 no normal — mesma geometria, só o tamanho da carta muda
            int cols = Bagunca ? 4 : 3;
            // Worked layout for normal mode: a grid of 3 × 210 + 2 × 18 = 666 plus the 30 gap and
            // the 600 panel is 1296 wide, and x0 centers that whole block.
            float pw = Bagunca ? 186f : 210f, ph = 262f, gapCard = Bagunca ? 14f : 18f;
            float panelW = Bagunca ? 580f : 600f, panelGap = 30f;
            // Ceiling division, so 10 characters in 3 columns make 4 rows.
            int rowsN = (Chars.Length + cols - 1) / cols;
            float gridW = cols * pw + (cols - 1) * gapCard, gridH = rowsN * ph + (rowsN - 1) * gapCard;
            float x0 = (W - (gridW + panelGap + panelW)) / 2f, y0 = 168f;
            Vector2 mp = Event.current.mousePosition;

            for (int i = 0; i < Chars.Length; i++)
            {
                var r = new Rect(x0 + (i % cols) * (pw + gapCard), y0 + (i / cols) * (ph + gapCard), pw, ph);
                bool hover = r.Contains(mp), sel = i == selChar;
                DrawCharCard(r, i, hover, sel);
                // The invisible button is created after the card is drawn, so the card shows
                // through while the button catches clicks on the same rect.
                if (UnityEngine.GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    Sfx.Play(Snd.Click, 0.6f, 1.1f);
                    // A double click on the card that is already selected and unlocked opens the
                    // map picker. The return stops the rest of the menu from drawing this frame.
                    if (i == selChar && IsUnlocked(i) && Event.current.clickCount >= 2) { OpenMapPick(); return; }
                    selChar = i;
                }
            }

            // The panel is as tall as the whole card grid and sits to its right.
            var panel = new Rect(x0 + gridW + panelGap, y0, panelW, gridH);
            DrawCharPanel(panel, selChar);

            float by = y0 + gridH + 28f;
            bool can = IsUnlocked(selChar);
            // The && can check means the locked button draws but does nothing when clicked.
            if (Gui.MenuButton(new Rect(W / 2f - 560f, by, 340f, 62f), can ? "INICIAR" : "BLOQUEADO", can ? "play" : "keys", can ? 1 : 0, 22) && can) { OpenMapPick(); return; }
            if (Gui.MenuButton(new Rect(W / 2f - 204f, by + 4f, 270f, 54f), "JOGAR ONLINE", "portal", 2, 20)) { Sfx.Play(Snd.Click, 0.7f, 1.2f); OpenOnline(); return; }
            if (Gui.MenuButton(new Rect(W / 2f + 82f, by + 4f, 220f, 54f), "RANKING", "book", 0, 20)) { rankOpen = true; return; }
            if (Gui.MenuButton(new Rect(W / 2f + 318f, by + 4f, 200f, 54f), "VOLTAR", "exit", 0, 20)) { Exit(); return; }

            DrawForgeCorner(W);
            DrawShopAchButtons(W);
            // Leaving here keeps the help text and the key handling below from running in the same
            // frame a panel opens.
            if (forgeOpen || shopOpen || achOpen) return;    // forja, loja e conquistas acabaram de abrir

            Gui.Text(new Rect(0, by + 80f, W, 26f), "Mouse gira a câmera  •  WASD anda  •  ataca sozinho para onde a câmera olha (ou clique)  •  Q / E / R habilidades  •  Shift esquiva  •  Ctrl desliza",
                     16, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(0, by + 104f, W, 26f), "F abre baús, invoca o chefe e reanima aliados  •  Espaço pula  •  Esc pausa",
                     16, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter, 1);

            // setas e WASD navegam as figuras; Enter inicia
            Event ev = Event.current;
            if (ev.type == EventType.KeyDown)
            {
                // Left and right wrap around: with 9 characters, left from 0 gives (0 + 8) % 9 =
                // 8. Up and down move a full row and clamp instead of wrapping, so with 3 columns
                // and 9 characters, down from 7 gives min(8, 10) = 8. ev.Use stops other controls
                // from also handling the key.
                if (ev.keyCode == KeyCode.RightArrow || ev.keyCode == KeyCode.D) { selChar = (selChar + 1) % Chars.Length; ev.Use(); }
                else if (ev.keyCode == KeyCode.LeftArrow  || ev.keyCode == KeyCode.A) { selChar = (selChar + Chars.Length - 1) % Chars.Length; ev.Use(); }
                else if (ev.keyCode == KeyCode.DownArrow  || ev.keyCode == KeyCode.S) { selChar = Mathf.Min(Chars.Length - 1, selChar + cols); ev.Use(); }
                else if (ev.keyCode == KeyCode.UpArrow    || ev.keyCode == KeyCode.W) { selChar = Mathf.Max(0, selChar - cols); ev.Use(); }
                else if ((ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) && IsUnlocked(selChar)) { ev.Use(); OpenMapPick(); }
            }
        }

        // carta do personagem: medalhão com o retrato, nome, arma e passiva
        void DrawCharCard(Rect r, int i, bool hover, bool sel)
        {
            var ch = Chars[i];
            bool unl = IsUnlocked(i);
            // Locked characters use a flat gray instead of their own color, and every tint on the
            // card comes from a.
            Color a = unl ? ch.color : new Color(0.45f, 0.45f, 0.5f);

            // The selected glow pulses at 3 rad/s, with alpha between 0.23 and 0.47.
            if (sel) Gui.SoftGlow(r, new Color(a.r, a.g, a.b, 0.35f + 0.12f * Mathf.Sin(Time.unscaledTime * 3f)), 16f);
            // Rect is a struct passed by value, so this lift moves only the drawing. The click
            // area in DrawSelect keeps the unshifted rect.
            if (hover && !sel) r.y -= 4f;

            // sombra + cartão em degradê de cima pra baixo
            Gui.RoundRect(new Rect(r.x + 3f, r.y + 6f, r.width, r.height), new Color(0, 0, 0, 0.35f), 16f);
            if (unl) Gui.VGrad(r, new Color(a.r * 0.22f + 0.06f, a.g * 0.22f + 0.07f, a.b * 0.22f + 0.10f, 0.96f), new Color(0.04f, 0.05f, 0.09f, 0.96f), 16f);
            else Gui.VGrad(r, new Color(0.09f, 0.09f, 0.12f, 0.96f), new Color(0.04f, 0.04f, 0.06f, 0.96f), 16f);
            Gui.RoundFrame(new Rect(r.x + 6f, r.y + 6f, r.width - 12f, r.height - 12f), new Color(a.r, a.g, a.b, 0.15f), 1f, 12f);   // borda interna fina
            Diamond(new Vector2(r.center.x, r.y), 7f, new Color(a.r, a.g, a.b, sel ? 1f : 0.5f));
            Gui.RoundFrame(r, new Color(a.r, a.g, a.b, sel ? 1f : (hover ? 0.8f : 0.4f)), sel ? 3f : (hover ? 2f : 1.5f), 16f);

            // medalhão com o retrato do personagem
            var med = new Rect(r.center.x - 62f, r.y + 16f, 124f, 124f);
            Gui.RoundRect(med, new Color(a.r * 0.35f, a.g * 0.35f, a.b * 0.35f, 0.95f), 62f);
            Gui.RoundFrame(med, new Color(a.r, a.g, a.b, 0.8f), 2f, 62f);
            var port = HeadPortraits.Get(PortraitId(i), ch.Look);
            if (port != null)
            {
                // GUI.color is saved and restored so the dark tint on a locked portrait doesn't
                // spread to later draws.
                Color bk = UnityEngine.GUI.color;
                if (!unl) UnityEngine.GUI.color = new Color(0, 0, 0, FluidMove);
                UnityEngine.GUI.DrawTexture(new Rect(med.x + 6f, med.y + 6f, med.width - 12f, med.height - 12f), port, ScaleMode.ScaleToFit, true);
                UnityEngine.GUI.color = bk;
            }
            if (!unl) Gui.Text(med, "?", 58, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleCenter, 2);
            else
            {
                var lvs = new Rect(med.xMax - 40f, med.yMax - 30f, 52f, 26f);    // selo do level no canto do medalhão
                Gui.RoundRect(lvs, new Color(0.05f, 0.06f, 0.1f, 0.95f), 13f);
                Gui.RoundFrame(lvs, new Color(1, 0.85f, 0.45f, 0.9f), 1.5f, 13f);
                Gui.Text(lvs, Gui.LvText(CharLevelCached(i)), 14, new Color(1, 0.92f, 0.7f), TextAnchor.MiddleCenter, 1);
            }

            // nome (em duas linhas quando não cabe em uma)
            SplitCharName(unl ? ch.name : "???", out string n1, out string n2);
            if (n2.Length > 0)
            {
                Gui.TextFit(new Rect(r.x + 8f, r.y + 142f, r.width - 16f, 26f), n1, 19, Color.white, TextAnchor.MiddleCenter, 2);
                Gui.TextFit(new Rect(r.x + 8f, r.y + 165f, r.width - 16f, 18f), n2, 13, new Color(a.r, a.g, a.b, 0.95f), TextAnchor.MiddleCenter, 1);
            }
            else Gui.TextFit(new Rect(r.x + 8f, r.y + 148f, r.width - 16f, 30f), n1, 19, unl ? Color.white : new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter, 2);

            if (unl)
            {
                // arma com o ícone dela
                Texture2D wicon = WeaponIcon(ch.weapon);
                string wname = WeaponRegistry.NameOf(ch.weapon);
                // The weapon row moves down 4 px when the name takes two lines.
                float rowY = n2.Length > 0 ? r.y + 186f : r.y + 182f;
                // The text width is capped at the card width minus 52, and rowX centers the icon,
                // the 4 px gap and the text as one block. For example, 100 px of text gives rowX =
                // center - 66.
                float rowW = Mathf.Min(Gui.TextWidth(Loc.T(wname), 15), r.width - 52f);
                float rowX = r.center.x - (rowW + 32f) / 2f;
                if (wicon != null) UnityEngine.GUI.DrawTexture(new Rect(rowX, rowY, 28f, 28f), wicon, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(rowX + 32f, rowY, rowW + 4f, 28f), wname, 15, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleLeft, 1);
                Gui.RoundRect(new Rect(r.x + 14f, r.yMax - 40f, r.width - 28f, 26f), new Color(a.r, a.g, a.b, 0.22f), 10f);
                Gui.TextFit(new Rect(r.x + 18f, r.yMax - 40f, r.width - 36f, 26f), ch.passiveName, 14, new Color(1, 0.92f, 0.7f), TextAnchor.MiddleCenter, 1);
            }
            else
            {
                Gui.Text(new Rect(r.x, r.y + 180f, r.width, 22f), "BLOQUEADO", 14, new Color(1, 0.6f, 0.45f), TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(r.x + 12f, r.y + 204f, r.width - 24f, 24f), ch.unlockText, 15, new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter, 1);
                string prog = UnlockProgress(ch);
                // The progress line appears only when UnlockProgress returns something, so
                // characters without one show just the unlock text.
                if (prog.Length > 0) Gui.Text(new Rect(r.x, r.y + 228f, r.width, 20f), prog, 13, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleCenter, 1);
            }
        }
    }
}
