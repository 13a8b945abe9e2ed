/*
 * Runs the wardrobe screen with its cosmetic and epic shops, a timed shrine-travel cast, and two
 * helpers that build side-quest definitions. DrawWardrobe chooses a tab and passes the panel rect
 * to the look editor, the cosmetic list or the epic shop. Edits write straight into Save.look and
 * call OnLookChanged. Purchases take Save.gold, unlock the item, wear it and save the world.
 * UpdateWardrobeSpin runs each frame to hold the player's facing and turn the model while
 * showWardrobe is set, and undoes this once CloseWardrobe clears the flag. The shrine cast is a
 * small state machine in which a negative shrineCastT means idle: StartShrineCast sets it to zero,
 * UpdateShrineCast advances or cancels it, and DrawShrineCast shows progress.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Must be called every frame. On the first frame after showWardrobe goes false, it
        /// releases lockFacing and zeroes modelYawOffset.
        /// </summary>
        private void UpdateWardrobeSpin()
        {
            if (player == null) return;
            if (!showWardrobe)
            {
                // wardrobeLocked records that the lock was applied, so this cleanup runs once
                // instead of on every closed frame.
                if (wardrobeLocked) { player.lockFacing = false; player.modelYawOffset = 0f; wardrobeLocked = false; wardrobeDrag = false; }
                return;
            }
            // On the first open frame, remember the current facing and start the spin at zero. The
            // stored facing is written back each frame below, so the body keeps its direction
            // while only the model's yaw offset changes.
            if (!wardrobeLocked)
            {
                wardrobeLocked = true;
                wardrobeYaw = 0f;
                wardrobeFacing = player.facing;
            }
            player.lockFacing = true;
            // Divides the mouse position by Gui.Scale to get UI units, the same space as the 736
            // threshold. Mathf.Max keeps a zero scale from dividing by zero.
            float uiX = InputUtil.MousePos().x / Mathf.Max(0.01f, Gui.Scale);
            // A drag starts only when the press lands right of 736 UI units, just past the panel's
            // right edge at 30 + 700 = 730. Clicks on panel buttons therefore never spin the
            // model.
            if (InputUtil.MouseDown(0)) wardrobeDrag = uiX > 736f;
            // Releasing the button ends the drag. While the button is held, the drag continues
            // even if the cursor passes back over the panel.
            if (!InputUtil.MouseHeld(0)) wardrobeDrag = false;
            if (wardrobeDrag) wardrobeYaw -= InputUtil.MouseDelta().x * NarrIn;
            // Q and E turn at 120 per second of unscaled time, so rotation still works when game
            // time is slowed. Both keys are ignored while an IMGUI control has keyboard focus.
            if (UnityEngine.GUIUtility.keyboardControl == 0)
            {
                if (InputUtil.KeyHeld(AVKey.Q)) wardrobeYaw += 120f * Time.unscaledDeltaTime;
                if (InputUtil.KeyHeld(AVKey.E)) wardrobeYaw -= 120f * Time.unscaledDeltaTime;
            }
            // A near-zero facing captured at open is never written back.
            if (wardrobeFacing.sqrMagnitude > 0.01f) player.facing = wardrobeFacing;
            player.modelYawOffset = wardrobeYaw;
        }

        /// <summary>
        /// Ends the session and saves. The facing lock is released on the next UpdateWardrobeSpin
        /// call, not here.
        /// </summary>
        private void CloseWardrobe()
        {
            showWardrobe = false;
            // Restaura a distância de câmera anterior, do modo try-on do guarda-roupa.
            if (CameraRig.I != null && wardrobeDist > 0f) CameraRig.I.followDist = wardrobeDist;
            // -1 means no stored distance. The restore above needs a positive value, so a later
            // close without a new try-on leaves the camera alone.
            wardrobeDist = -1f;
            Profile.Save();
            WorldSave.Save();
        }

        /// <summary>
        /// hatShop switches the accent colour, the title and the tab set. Tab 0 is the look editor,
        /// tab 1 the cosmetic list, and tab 2 the epic shop, which only the boutique offers.
        /// </summary>
        private void DrawWardrobe()
        {
            Color acc = hatShop ? HatColor : VoxelFactory.Hex("ff8fc0");
            Rect panel = new Rect(30f, ExploreRadius, 700f, TerrDropR);
            Gui.Box(panel, new Color(0.07f, 0.04f, 0.09f, 0.96f), acc);
            Gui.Text(new Rect(panel.x + SvmFogCell, panel.y + TunnelCeil, 660f, CorruptCrossL), hatShop ? "CHAPELARIA DA MIMI" : "BOUTIQUE DA AURORA", ExploreCell, acc, TextAnchor.UpperLeft);
            Gui.Text(new Rect(panel.x + SvmFogCell, panel.y + GalHoldZ1, panel.width - 48f, GlHalf), "Ygras " + Save.gold, PObsidian, Gui.Accent, TextAnchor.UpperRight, 2);
            if (hatShop)
            {
                if (Gui.Button(new Rect(panel.x + SvmFogCell, panel.y + 66f, CpFieldR, 46f), "Guarda-roupa", Gui.PanelLight, 20, wardrobeTab == 0)) wardrobeTab = 0;
                if (Gui.Button(new Rect(panel.x + 356f, panel.y + 66f, CpFieldR, 46f), "Chapéus", Gui.PanelLight, 20, wardrobeTab == 1)) wardrobeTab = 1;
                // The hat shop has no epic tab, so an index of 2 left over from the boutique falls
                // back to the list.
                if (wardrobeTab == 2) wardrobeTab = 1;
            }
            else
            {
                if (Gui.Button(new Rect(panel.x + SvmFogCell, panel.y + 66f, 210f, 46f), "Guarda-roupa", Gui.PanelLight, PStar, wardrobeTab == 0)) wardrobeTab = 0;
                if (Gui.Button(new Rect(panel.x + 245f, panel.y + 66f, 210f, 46f), "Loja", Gui.PanelLight, PStar, wardrobeTab == 1)) wardrobeTab = 1;
                if (Gui.Button(new Rect(panel.x + 466f, panel.y + 66f, 210f, 46f), "Épicos ✦", Color.Lerp(EpicGear.EpicColor, Color.black, NarrIn), PStar, wardrobeTab == 2)) wardrobeTab = 2;
            }
            if (wardrobeTab == 0) DrawWardrobeRows(panel);
            else if (wardrobeTab == 2) DrawEpicShop(panel);
            else DrawShopList(panel);
            // Drawn after the tab content. Pressing it goes through CloseWardrobe, which saves
            // both Profile and the world.
            if (Gui.Button(new Rect(panel.x + SvmFogCell, panel.yMax - 74f, panel.width - 48f, 54f), "PRONTO", Color.Lerp(acc, Color.black, NarrIn), 24)) CloseWardrobe();
            Gui.DragRotateHint(new Vector2(Gui.W - 120f, Gui.H - 52f), 0.75f);
        }

        /// <summary>
        /// Each row helper moves y down by wStep and returns whether its value changed. The results
        /// are OR'd into changed, so OnLookChanged and the click sound run at most once per frame,
        /// however many rows changed.
        /// </summary>
        private void DrawWardrobeRows(Rect panel)
        {
            var l = Save.look;
            float y = panel.y + DomeUp;
            bool changed = false;
            // race 2 gets the second page with face, rune and crack rows, and its skin row is
            // labelled as marble.
            bool primRace = l.race == 2;
            bool hasBeard = primRace || CharacterLook.HasBeardOption(l.GenderRace);
            // Rows are packed tighter (48 instead of 52) when the page switch takes 50 pixels at
            // the top.
            wStep = hasBeard ? 48f : 52f;
            // Without a beard option the second page has no switch, so the page resets to 0.
            if (!hasBeard) wardrobePage = 0;
            if (hasBeard)
            {
                float tw = (panel.width - 48f - 10f) / 2f;
                if (Gui.Button(new Rect(panel.x + SvmFogCell, y, tw, CorruptDonutOuter), "Visual", Gui.PanelLight, PEmber, wardrobePage == 0)) wardrobePage = 0;
                if (Gui.Button(new Rect(panel.x + TrSpeed + tw, y, tw, CorruptDonutOuter), primRace ? "Rosto, runas e barba" : "Barba e bigode", Gui.PanelLight, PEmber, wardrobePage == 1)) wardrobePage = 1;
                y += 50f;
            }
            if (wardrobePage == 1)
            {
                int gr = l.GenderRace;
                // A beard chosen before a gender or race change may no longer be allowed. It is
                // reset to 0 and marked changed so the model is rebuilt.
                if (!CharacterLook.BeardAllowed(l.beard, gr))
                {
                    l.beard = 0;
                    changed = true;
                }
                if (CharacterLook.HasBeardOption(gr))
                {
                    int bv = l.beard;
                    // WRow is used here only for its arrows. With n = 999, bv comes back as beard
                    // ± 1 wrapped by Mod. Comparing it with beard + 1 gives the direction, and
                    // StepBeard does the real step among allowed beards. For example, with beard
                    // 3, pressing '>' gives bv 4, which matches, so the step is +1.
                    if (WRow(ref y, panel, "Barba e bigode", CharacterLook.BeardNames[CharacterLook.Mod(l.beard, CharacterLook.BeardNames.Length)], ref bv, 999))
                    {
                        l.beard = CharacterLook.StepBeard(l.beard, bv == CharacterLook.Mod(l.beard + 1, 999) ? 1 : -1, gr);
                        changed = true;
                    }
                }
                if (primRace)
                {
                    changed |= WRow(ref y, panel, "Rosto primordial", CharacterLook.PrimFaceNames[CharacterLook.Mod(l.primFace, CharacterLook.PrimFaceNames.Length)], ref l.primFace, CharacterLook.PrimFaceNames.Length);
                    changed |= WRow(ref y, panel, "Runas no rosto", CharacterLook.RuneNames[CharacterLook.Mod(l.runes, CharacterLook.RuneNames.Length)], ref l.runes, CharacterLook.RuneNames.Length);
                    changed |= WRow(ref y, panel, "Rachaduras", CharacterLook.CrackNames[CharacterLook.Mod(l.cracks, CharacterLook.CrackNames.Length)], ref l.cracks, CharacterLook.CrackNames.Length);
                    changed |= WColor(ref y, panel, "Brilho rúnico", ref l.runeColor, CharacterLook.RuneColors);
                }
                Gui.Text(new Rect(panel.x + SvmFogCell, y + 6, panel.width - 48f, 50), primRace ? "A raça Primordial vem da criação; aqui você muda o rosto, as runas e a barba." : "Barbas e bigodes: só no visual masculino.", 16, new Color(1f, 1f, 1f, 0.55f), TextAnchor.UpperLeft);
                if (changed)
                {
                    OnLookChanged();
                    Sfx.Play(Snd.Click, 0.5f, 1.3f, 0f);
                }
                return;
            }

            // Gender wraps over two values. The Mod after the row also normalises a stored value
            // outside 0..1 when neither arrow was pressed.
            changed |= WRow(ref y, panel, "Gênero", CharacterLook.GenderNames[CharacterLook.Mod(l.gender, 2)], ref l.gender, 2);
            l.gender = CharacterLook.Mod(l.gender, 2);
            // Height and build are stored centred on zero, but WRow works on 0..4, so both are
            // shifted by 2 for the row and back afterwards. For example, bodyHeight 0 shows
            // HeightNames[2], and pressing '>' gives hs 3, which is stored as 1. The Clamp on the
            // name index keeps an out-of-range stored value from indexing past the table.
            int hs = l.bodyHeight + 2;
            int bu = l.bodyBuild + 2;
            if (WRow(ref y, panel, "Altura", CharacterLook.HeightNames[Mathf.Clamp(hs, 0, 4)], ref hs, 5))
            {
                l.bodyHeight = hs - 2;
                changed = true;
            }
            if (WRow(ref y, panel, "Porte", CharacterLook.BuildNames[Mathf.Clamp(bu, 0, 4)], ref bu, 5))
            {
                l.bodyBuild = bu - 2;
                changed = true;
            }
            // Hair, outfit and accessory are each checked before their row. A choice left over
            // from another gender or race is replaced before it is drawn, and the change is
            // flagged.
            if (!CharacterLook.HairAllowed(l.hairStyle, l.GenderRace))
            {
                CharacterLook.FixHair(l);
                changed = true;
            }
            // FixRetired reports whether it altered the look, and a true result also triggers the
            // rebuild.
            if (CharacterLook.FixRetired(l)) changed = true;
            changed |= WStyle(ref y, panel, CosmeticKind.Hair, ref l.hairStyle, l.GenderRace);
            changed |= WColor(ref y, panel, "Cor do cabelo", ref l.hairColor, CharacterLook.HairColors);
            changed |= WColor(ref y, panel, primRace ? "Mármore" : "Pele", ref l.skin, l.SkinPalette);
            changed |= WStyle(ref y, panel, CosmeticKind.Eyes, ref l.eyeStyle);
            changed |= WColor(ref y, panel, "Cor dos olhos", ref l.eyeColor, CharacterLook.EyeColors);
            if (VoxelFactory.ShowMouth)
            {
                changed |= WStyle(ref y, panel, CosmeticKind.Mouth, ref l.mouthStyle);
            }

            // Makeup is offered only for gender 1. Its filter is the plain gender value, not
            // GenderRace.
            if (l.gender == 1) changed |= WStyle(ref y, panel, CosmeticKind.Makeup, ref l.makeup, l.gender);
            // The outfit style and outfit colour rows are skipped when jobs are enabled, the job
            // state is initialised and job is 0. Any stored outfit is then left as it is.
            bool dyeableNow = (Jobs.Enabled && Save != null && Save.jobInit && Save.job == 0);
            if (!dyeableNow)
            {
                if (!CharacterLook.OutfitAllowed(l.outfitStyle, l.GenderRace))
                {
                    // The fallback outfit depends on gender: PStar for gender 1, and 16 otherwise.
                    l.outfitStyle = l.gender == 1 ? PStar : 16;
                    changed = true;
                }
                changed |= WStyle(ref y, panel, CosmeticKind.Outfit, ref l.outfitStyle, l.GenderRace);
                changed |= WColor(ref y, panel, "Cor da roupa", ref l.outfit, CharacterLook.OutfitColors);
            }
            changed |= WColor(ref y, panel, "Destaque", ref l.accent, CharacterLook.AccentColors);
            if (!CharacterLook.AccessoryAllowed(l.accessory, l.GenderRace))
            {
                l.accessory = 0;
                changed = true;
            }
            changed |= WStyle(ref y, panel, CosmeticKind.Accessory, ref l.accessory, l.GenderRace);
            Gui.Text(new Rect(panel.x + SvmFogCell, y + 6, panel.width - 48f, 50), "Dica: na janela I você pode esconder o visual dos equipamentos.", 16, new Color(1f, 1f, 1f, 0.55f), TextAnchor.UpperLeft);
            if (changed)
            {
                OnLookChanged();
                Sfx.Play(Snd.Click, 0.5f, 1.3f, 0f);
            }
        }

        /// <summary>
        /// A cyclic selector for a value in 0..n-1. The caller supplies the display text, so any
        /// name table can label it. Both arrows wrap through CharacterLook.Mod.
        /// </summary>
        private bool WRow(ref float y, Rect p, string label, string val, ref int v, int n)
        {
            bool ch = false;
            Gui.Text(new Rect(p.x + SvmFogCell, y + 8, SideBuildR, 30), label, 20, Color.white, TextAnchor.UpperLeft);
            if (Gui.Button(new Rect(p.x + 250f, y, 54, wStep - 6), "<", Gui.PanelLight, FounderTitle)) { v = CharacterLook.Mod(v - 1, n); ch = true; }
            Gui.Text(new Rect(p.x + 310, y, 300, wStep - 6), val, PStar, Gui.Accent, TextAnchor.MiddleCenter);
            if (Gui.Button(new Rect(p.x + 616f, y, 54, wStep - 6), ">", Gui.PanelLight, FounderTitle)) { v = CharacterLook.Mod(v + 1, n); ch = true; }
            y += wStep;
            return ch;
        }

        /// <summary>
        /// Same layout as WRow, but it draws a swatch of the selected colour inside a black frame 3
        /// pixels wider on each side. The swatch index is wrapped as well, so an out-of-range
        /// stored value still draws.
        /// </summary>
        private bool WColor(ref float y, Rect p, string label, ref int v, Color[] cols)
        {
            bool ch = false;
            Gui.Text(new Rect(p.x + SvmFogCell, y + 8, SideBuildR, 30), label, 20, Color.white, TextAnchor.UpperLeft);
            if (Gui.Button(new Rect(p.x + 250f, y, 54, wStep - 6), "<", Gui.PanelLight, FounderTitle)) { v = CharacterLook.Mod(v - 1, cols.Length); ch = true; }
            Rect rc = new Rect(p.x + CpFieldR, y + 4, 280, LairRSafe);
            Gui.Rect(new Rect(rc.x - 3f, rc.y - 3f, rc.width + 6f, rc.height + 6f), Color.black);
            Gui.Rect(rc, cols[CharacterLook.Mod(v, cols.Length)]);
            if (Gui.Button(new Rect(p.x + 616f, y, 54, wStep - 6), ">", Gui.PanelLight, FounderTitle)) { v = CharacterLook.Mod(v + 1, cols.Length); ch = true; }
            y += wStep;
            return ch;
        }

        /// <summary>Linha de estilo: mostra quantos dos desse tipo o jogador já obteve.</summary>
        private bool WStyle(ref float y, Rect p, CosmeticKind k, ref int v, int gender = -1)
        {
            bool ch = false;
            Gui.Text(new Rect(p.x + SvmFogCell, y + 2, SideBuildR, 30), Cosmetics.KindName(k), 20, Color.white, TextAnchor.UpperLeft);
            // The unlocked and total counts use the same gender filter that is passed to Step, so
            // the ratio matches what the arrows cycle through. -1 is used when the caller gives no
            // filter.
            Gui.Text(new Rect(p.x + SvmFogCell, y + 26, SideBuildR, 22), Cosmetics.UnlockedCount(k, gender) + "/" + Cosmetics.CountFor(k, gender) + " liberados", 14, new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft);
            // Cosmetics.Step decides which indices can be reached, not a plain wrap over a count.
            if (Gui.Button(new Rect(p.x + 250f, y, 54, wStep - 6), "<", Gui.PanelLight, FounderTitle)) { v = Cosmetics.Step(k, v, -1, gender); ch = true; }
            Gui.Text(new Rect(p.x + 310, y, 300, wStep - 6), Cosmetics.Name(k, v), PStar, Gui.Accent, TextAnchor.MiddleCenter);
            if (Gui.Button(new Rect(p.x + 616f, y, 54, wStep - 6), ">", Gui.PanelLight, FounderTitle)) { v = Cosmetics.Step(k, v, +1, gender); ch = true; }
            y += wStep;
            return ch;
        }

        /// <summary>
        /// Caches the race-filtered list. It is rebuilt only when nothing is cached or when the
        /// race, wrapped to 0..2, differs from the cached one. A null Save or look counts as race
        /// 0. Items whose ItemRace is 0 appear for every race.
        /// </summary>
        private System.Collections.Generic.List<CosmeticEntry> ShopEntriesForRace()
        {
            int race = Save != null && Save.look != null ? CharacterLook.Mod(Save.look.race, 3) : 0;
            if (shopRaceList == null || shopRace != race)
            {
                shopRace = race;
                shopRaceList = new System.Collections.Generic.List<CosmeticEntry>();
                foreach (var e in Cosmetics.All)
                {
                    int r = CharacterLook.ItemRace(e.kind, e.index);
                    if (r == 0 || r == race) shopRaceList.Add(e);
                }
            }
            return shopRaceList;
        }

        private void DrawShopList(Rect panel)
        {
            Rect list = new Rect(panel.x + GalHoldZ1, panel.y + 126f, panel.width - CorruptDonutOuter, panel.height - SideBuildR);
            var all = hatShop ? HatShopEntries() : ShopEntriesForRace();
            const float rh = 76f;
            // Only rows near the view are drawn: the range comes from the scroll offset divided by
            // the 76-pixel row height, widened by one row on each side. For example, with scroll y
            // 300 and list height 400, sh0 = floor(3.9) - 1 = 2 and sh1 = ceil(9.2) + 1 = 11,
            // clamped to Count - 1. An empty list gives sh1 = -1, so the loop is skipped.
            shopScroll = GUI.BeginScrollView(list, shopScroll, new Rect(0, 0, list.width - GalHoldZ1, all.Count * rh));
            int sh0 = Mathf.Max(0, Mathf.FloorToInt(shopScroll.y / rh) - 1);
            int sh1 = Mathf.Min(all.Count - 1, Mathf.CeilToInt((shopScroll.y + list.height) / rh) + 1);
            for (int i = sh0; i <= sh1; i++)
            {
                var e = all[i];
                Rect row = new Rect(0, i * rh, list.width - SvmFogCell, rh - 8);
                bool owned = Cosmetics.IsUnlocked(e.kind, e.index);
                bool drop = Cosmetics.IsBossDrop(e);
                // The border colour is chosen in priority order: green if owned, gold for a boss
                // drop, otherwise the shop accent.
                Gui.Box(row, owned ? new Color(0.12f, 0.2f, 0.14f, 0.9f) : Gui.Panel, owned ? new Color(0.4f, 1f, 0.6f) : drop ? VoxelFactory.Hex("ffd34d") : (hatShop ? HatColor : VoxelFactory.Hex("ff8fc0")));
                Gui.Text(new Rect(row.x + TunnelCeil, row.y + 6, 380, 28), Cosmetics.Name(e.kind, e.index), 20, Color.white, TextAnchor.UpperLeft);
                // The requirement text appears only for items with price 0. These are obtained by
                // boss drop or achievement, not bought.
                Gui.Text(new Rect(row.x + TunnelCeil, row.y + GlHalf, 400, SvmFogCell), Cosmetics.KindName(e.kind) + (e.price > 0 ? "" : "  ·  " + e.requirement), 15, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft);
                Rect act = new Rect(row.xMax - TreeGuideArtS, row.y + 10, 168, 48);
                if (owned)
                {
                    // After wearing, the view switches to tab 0 so the editor shows the new item.
                    if (Gui.Button(act, "Usar", Gui.PanelLight, PEmber)) { Wear(e.kind, e.index); wardrobeTab = 0; }
                }
                else if (e.price > 0)
                {
                    bool can = Save.gold >= e.price;
                    // Gui.Button is evaluated before can, so the button is always drawn, greyed
                    // when gold is short. The && keeps the purchase from running in that case.
                    if (Gui.Button(act, e.price + " Ygras", can ? Color.Lerp(Gui.Accent, Color.black, NarrIn) : new Color(0.22f, 0.2f, 0.24f, 0.9f), PStar) && can)
                    {
                        Save.gold -= e.price;
                        Cosmetics.Unlock(e.kind, e.index);
                        // Wear returns without equipping if the item isn't allowed for the current
                        // gender and race. The gold deduction and the unlock stand regardless.
                        Wear(e.kind, e.index);
                        Sfx.Play(Snd.Coin, 0.8f, 1f);
                        Sfx.Play(Snd.Cheer, NarrOut, 1.3f);
                        if (player != null) Fx.Burst(player.transform.position + Vector3.up, VoxelFactory.Hex("ff8fc0"), 24, 5f, 0.1f, RollTime, -1f, 0.6f);
                        WorldSave.Save();
                    }
                }
                else if (drop) Gui.Text(act, "Drop de chefe", PCrystal, new Color(1f, 0.83f, NarrOut, 0.8f), TextAnchor.MiddleCenter);
                else Gui.Text(act, "Conquista", PCrystal, new Color(1f, 1f, 1f, NarrIn), TextAnchor.MiddleCenter);
            }
            GUI.EndScrollView();
        }

        /// <summary>Mostra as peças Épicas — acessórios com animação e efeitos próprios.</summary>
        private void DrawEpicShop(Rect panel)
        {
            var l = Save.look;
            Rect list = new Rect(panel.x + GalHoldZ1, panel.y + 126f, panel.width - CorruptDonutOuter, panel.height - SideBuildR);
            Color dcol = EpicGear.EpicColor;
            float rowH = SkyInner;
            // Entries with slot None are left out. vi indexes epicRows and i indexes EpicGear.All,
            // so the two indices must not be swapped.
            var epicRows = new System.Collections.Generic.List<int>();
            for (int i = 0; i < EpicGear.All.Length; i++)
                if (EpicGear.All[i].slot != EpicSlot.None) epicRows.Add(i);
            int n = epicRows.Count;
            epicScroll = GUI.BeginScrollView(list, epicScroll, new Rect(0, 0, list.width - GalHoldZ1, n * rowH + CorruptDonutOuter));
            Gui.Text(new Rect(0, 0, list.width - SvmFogCell, 30), "Acessórios com animação e efeitos próprios. Use um de cada tipo ao mesmo tempo.", 15, new Color(1f, 1f, 1f, 0.65f), TextAnchor.UpperLeft);
            // The header text pushes every row down by GlHalf. That offset is removed before
            // dividing the scroll by rowH, and one extra row is drawn on each side.
            int s0 = Mathf.Max(0, Mathf.FloorToInt((epicScroll.y - GlHalf) / rowH) - 1);
            int s1 = Mathf.Min(n - 1, Mathf.CeilToInt((epicScroll.y + list.height) / rowH) + 1);
            for (int vi = s0; vi <= s1; vi++)
            {
                int i = epicRows[vi];
                EpicDef d = EpicGear.All[i];
                Rect row = new Rect(0, GlHalf + vi * rowH, list.width - SvmFogCell, rowH - 10);
                bool owned = EpicGear.Owned(i);
                // worn compares the item currently in the slot with i, so at most one epic per
                // slot shows as worn.
                bool worn = EpicGear.Worn(l, d.slot) == i;
                Gui.Box(row, worn ? new Color(0.18f, 0.1f, 0.26f, 0.95f) : owned ? new Color(0.12f, 0.1f, 0.18f, 0.92f) : Gui.Panel, worn ? Gui.Accent : dcol);
                Rect ico = new Rect(row.x + 12, row.y + TunnelCeil, 72, 72);
                Gui.RoundRect(ico, new Color(dcol.r * NarrOut, dcol.g * NarrOut, dcol.b * NarrOut, 0.95f), GlHalf);
                Gui.RoundFrame(ico, dcol, 2f, GlHalf);
                string art = d.slot == EpicSlot.None ? "wings" : d.slot == EpicSlot.Head ? "crown" : d.slot == EpicSlot.Body ? "rune" : "flame";
                // The index i offsets the phase so the icons bob out of step, moving up to 3
                // pixels. Unscaled time keeps them moving while the game is paused.
                float bob = Mathf.Sin(Time.unscaledTime * 3f + i) * 3f;
                MapIcons.Glyph(new Rect(ico.x + FarCell, ico.y + FarCell + bob, CorruptDonutOuter, CorruptDonutOuter), art, Color.white);
                Gui.Text(new Rect(row.x + RnSpacing, row.y + 8, 360, 28), d.name, 20, Color.white, TextAnchor.UpperLeft);
                Gui.Text(new Rect(row.x + RnSpacing, row.y + TrSpeed, 360, 22), EpicGear.SlotName(d.slot) + "  ·  Épico", 14, dcol, TextAnchor.UpperLeft);
                Gui.Para(new Rect(row.x + RnSpacing, row.y + 56, row.width - 290, CorruptCrossL), d.desc, PHay, new Color(1f, 1f, 1f, 0.65f));
                Rect act = new Rect(row.xMax - TreeGuideArtS, row.y + SvmFogCell, 168, 48);
                if (owned)
                {
                    if (Gui.Button(act, worn ? "Tirar" : "Usar", worn ? Gui.PanelLight : Color.Lerp(dcol, Color.black, 0.4f), PEmber))
                    {
                        // Wearing -1 empties the slot, so the same button both equips and removes.
                        EpicGear.Wear(l, worn ? -1 : i, d.slot);
                        WorldSave.Save();
                        OnLookChanged();
                        Sfx.Play(worn ? Snd.Click : Snd.Click, 0.6f, worn ? 1f : 1.4f);
                    }
                }
                else if (d.price > 0)
                {
                    bool can = Save.gold >= d.price;
                    if (Gui.Button(act, d.price.ToString("N0") + " Ygras", can ? Color.Lerp(Gui.Accent, Color.black, NarrIn) : new Color(0.22f, 0.2f, 0.24f, 0.9f), PEmber) && can)
                    {
                        Save.gold -= d.price;
                        EpicGear.Unlock(i);
                        // A bought epic is equipped in its slot straight away, replacing whatever
                        // was there.
                        EpicGear.Wear(l, i, d.slot);
                        WorldSave.Save();
                        OnLookChanged();
                        Sfx.Play(Snd.Coin, 0.8f, 1f);
                        Sfx.Play(Snd.Victory, 0.4f, 1.2f);
                        if (player != null) Fx.Burst(player.transform.position + Vector3.up, dcol, AscMax, 6f, 0.12f, 0.8f, -1f, 0.6f);
                    }
                }
                else
                    Gui.Para(new Rect(act.x - GalHoldZ1, act.y - 4, act.width + GalHoldZ1, 56), "Conquista: " + d.unlock, 14, new Color(1f, RiftClose, 0.5f, RiftClose));
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Hair, outfit and the default branch, which treats the item as an accessory, are checked
        /// against GenderRace. If not allowed, they return before saving or rebuilding. Eyes, mouth
        /// and makeup are set without a check.
        /// </summary>
        private void Wear(CosmeticKind k, int i)
        {
            var l = Save.look;
            switch (k)
            {
                case CosmeticKind.Hair: if (!CharacterLook.HairAllowed(i, l.GenderRace)) return; l.hairStyle = i; break;
                case CosmeticKind.Eyes: l.eyeStyle = i; break;
                case CosmeticKind.Outfit: if (!CharacterLook.OutfitAllowed(i, l.GenderRace)) return; l.outfitStyle = i; break;
                case CosmeticKind.Mouth: l.mouthStyle = i; break;
                case CosmeticKind.Makeup: l.makeup = i; break;
                default: if (!CharacterLook.AccessoryAllowed(i, l.GenderRace)) return; l.accessory = i; break;
            }
            WorldSave.Save();
            OnLookChanged();
        }

        /// <summary>
        /// t is the shrine id, and values from TerrShrineBase up mean a territory shrine.
        /// lastHurtTime is recorded now so UpdateShrineCast can detect damage taken after the cast
        /// began.
        /// </summary>
        private void StartShrineCast(int t)
        {
            if (player == null || !player.IsAlive || dead) return;
            shrineCastTarget = t;
            shrineCastName = ShrineName(t);
            shrineCastT = 0f;
            shrineCastHurt = player.lastHurtTime;
            Sfx.Play(Snd.UltCharge, 0.55f, 1.25f, 0f);
            Fx.Ring(player.transform.position, 0.4f, ShrineCastCol, AscMax, 4f, 0.15f, 0.2f, RollTime);
        }

        private void CancelShrineCast(string msg)
        {
            // Does nothing when no cast is active, so callers need not check first. A null msg
            // skips the floating text but still beeps.
            if (shrineCastT < 0f) return;
            shrineCastT = -1f;
            shrineCastTarget = -1;
            if (player != null && msg != null) Fx.Text(msg, player.transform.position + Vector3.up * 2.4f, new Color(1f, RollTime, 0.6f), RiftClose, 1.2f);
            Sfx.Play(Snd.Beep, NarrIn, 0.75f, 0f);
        }

        private void UpdateShrineCast(float dt)
        {
            if (shrineCastT < 0f) return;
            // If the player is missing or dead, the cast resets silently, with no message or
            // sound.
            if (player == null || !player.IsAlive || dead) { shrineCastT = -1f; shrineCastTarget = -1; return; }
            // Interrompe se levar dano durante a viagem.
            if (player.lastHurtTime > shrineCastHurt + 0.01f)
            {
                CancelShrineCast("Viagem interrompida!");
                return;
            }
            if (inDungeon || onBoat)
            {
                CancelShrineCast("Viagem cancelada");
                return;
            }
            shrineCastT += dt;
            // Spawns effects every 0.05 s: three motes 120 degrees apart, rotating at 7 radians
            // per second of cast time and starting 0.55 higher for each second cast.
            shrineCastFx -= dt;
            if (shrineCastFx <= 0f)
            {
                shrineCastFx = 0.05f;
                Vector3 pp = player.transform.position;
                float sp = shrineCastT * 7f;
                Color sc = ShrineCastCol;
                using (NetSync.Scope _s = NetSync.Local())
                    for (int i = 0; i < 3; i++)
                    {
                        float a = sp + i * Mathf.PI * 2f / 3f;
                        Fx.Mote(pp + new Vector3(Mathf.Cos(a) * NormDmg, 0.1f + shrineCastT * 0.55f, Mathf.Sin(a) * NormDmg), Vector3.up * KPersp,
                            Color.white, new Color(sc.r, sc.g, sc.b, 0f), 0.12f, RollTime, 0f);
                    }
            }
            if (shrineCastT >= 3f)
            {
                // The target is copied and the cast cleared before the checks, so the state is
                // already idle if travel is refused or the travel call runs.
                int store = shrineCastTarget;
                shrineCastT = -1f;
                shrineCastTarget = -1;
                string why;
                if (!CanFastTravel(out why))
                {
                    Toast("Viagem rápida", why, new Color(1f, RollTime, 0.6f));
                    Sfx.Play(Snd.Beep, 0.5f, RollTime, 0f);
                    return;
                }
                // Ids at or above TerrShrineBase are territory shrine indices offset by that base.
                // For example, TerrShrineBase + 2 travels to territory shrine 2.
                if (store >= TerrShrineBase) TravelToTerritoryShrine(store - TerrShrineBase);
                else TravelToShrine(store);
            }
        }

        private void DrawShrineCast()
        {
            if (shrineCastT < 0f) return;
            Color c = ShrineCastCol;
            Rect r = new Rect(Gui.W / 2f - 170, Gui.H - 380, 340, TrSpeed);
            Gui.RoundRect(r, new Color(0.02f, 0.03f, 0.07f, RollTime), 10);
            Gui.RoundFrame(r, c, 1.5f, 10);
            // The bar fills over the same 3 seconds that UpdateShrineCast waits. At 1.5 s it spans
            // half of the inner width, r.width - 12.
            Gui.RoundRect(new Rect(r.x + 6, r.y + SvmFogCell, (r.width - 12f) * Mathf.Clamp01(shrineCastT / 3f), 5), c, 3);
            Gui.TextFit(new Rect(r.x + 8, r.y + 2, r.width - FarCell, 22), "Viajando  →  " + shrineCastName, 14, Color.white, TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// The XP scale starts at NarrOut, grows by 0.025 per required kill, and is capped at
        /// RollTime. XP is XpToNext(lv) times that scale, rounded to tens, with lv raised to at
        /// least 1. Gold is (10 + 5·lv)(2 + count/3)/5, rounded and times 5. For example, lv 10
        /// with count 6 gives 60 × 4 / 5 = 48, so 240 gold. Levels 20 and up give 2 potions.
        /// </summary>
        private static SqDef Kq(string id, int lv, string monster, Zone z, int count, string title, string intro,
            string done = null)
        {
            float scale = Mathf.Min(RollTime, NarrOut + 0.025f * count);
            SqDef q = new SqDef
            {
                id = id, lv = lv, monster = monster, zone = z, count = count,
                title = title, intro = intro, done = done,
                xp = Mathf.RoundToInt(WorldSave.XpToNext(Mathf.Max(1, lv)) * scale / 10f) * 10,
                gold = Mathf.RoundToInt((10 + 5 * lv) * (2f + count / 3f) / 5f) * 5,
                potions = lv >= 20 ? 2 : 1
            };
            return q;
        }

        /// <summary>
        /// The reward scales with the material's tier t1. For example, tier 2 with count 5 gives
        /// craftXp 5 × 22 × 2 = 220, matN 5 + 4 = 9, and bonusN 1 + 2/2 = 2 by integer division.
        /// Gold is IceRaidLevel + 70. The bonus material is 10 for wood and 6 otherwise.
        /// </summary>
        private static SqDef Cq(string id, bool wood, int mat, int count, string what, string title, string intro)
        {
            int t1 = Materials.Tier[mat];
            return new SqDef
            {
                id = id, craft = true, wood = wood, mat = mat, count = count, what = what,
                title = title, intro = intro,
                craftXp = count * (10 + 6 * t1) * 2,
                matN = count + 2 * t1, bonusMat = wood ? 10 : 6, bonusN = 1 + t1 / 2,
                gold = IceRaidLevel + 35 * t1
            };
        }

    }
}
