/*
 * Draws the companion menu as immediate-mode GUI and handles its input in the same pass: a glass
 * card with three tabs (pets, ground mounts, flying options), a wallet footer and a close button.
 * The first two tabs show a selectable grid, a render-texture preview and an action panel, while
 * the third hands off to DrawSwordTab. Tab and selection state live in compTab and compSel, and
 * the flying tab also uses the preview fields swordPrevModel, swordPrevGlow, swordPrevAura and
 * flyPrevWing. Every purchase or choice writes to Save and calls WorldSave.Save at once. Most pet
 * changes also reset compPreviewKey so the preview picks up the change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private void DrawCompanions()
        {
            // The flag is cleared on every Layout and Repaint pass and set again only where the
            // pet name field is drawn, so it stays true only while that field is on screen and
            // focused.
            if (Event.current.type == EventType.Layout || Event.current.type == EventType.Repaint)
                petNameFocused = false;
            // A 22% black veil dims the whole screen behind the card.
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.22f));
            // The card is 1490×790, centred by subtracting half of each size (745 and 395) from
            // the screen centre.
            var card = new Rect(Gui.W / 2f - 745f, Gui.H / 2f - 395f, 1490f, 790f);
            Gui.GlassPanel(card, 22f);
            // Abas à esquerda (vidro), como na guia Equipamento.
            var nav = new Rect(card.x, card.y, 250f, card.height);
            Gui.GlassSide(nav, 22f);
            Gui.Text(new Rect(nav.x + SvmFogCell, nav.y + 28f, nav.width - 40f, 30f), "COMPANHEIROS", 20, Color.white, TextAnchor.UpperLeft, true);
            Gui.TextFit(new Rect(nav.x + SvmFogCell, nav.y + 56f, nav.width - 40f, GalHoldZ1), "Pets e montarias", PHay, Gui.GlassSub, TextAnchor.UpperLeft, false);
            // Divisor sob o título das abas.
            Gui.Rect(new Rect(nav.x + GalHoldZ1, nav.y + 88f, nav.width - 40f, 1f), new Color(1f, 1f, 1f, 0.14f));
            // Indexes 0 to 2 match the compTab values, and the same arrays give the header title
            // further down.
            string[] names = { "Pets", "Montarias", "Montarias Voadoras" };
            string[] icons = { "paw", "horse", "wings" };
            // The Pets badge shows the owned count only when it is above zero. The flying tab
            // shows a star once swordArt is learned, or the level requirement before that.
            string[] badges =
            {
                Save.pets.Count > 0 ? Save.pets.Count.ToString() : "",
                "",
                Save.swordArt ? "✦" : "Nv 50"
            };
            // The tabs stack 58 px apart from y+104, so tab 2 sits at y+220.
            for (int t = 0; t < 3; t++)
                if (Gui.GlassTab(new Rect(nav.x + 14f, nav.y + 104f + t * 58, nav.width - 28f, 50f), names[t], icons[t], badges[t], compTab == t))
                {
                    // Clicking the tab that is already active also runs this block, which resets
                    // its selection.
                    compTab = t;
                    // abas novas abrem em algo que existe
                    if (t == 0) compSel = Mathf.Max(0, Save.pet);
                    else if (t == 1) compSel = Mathf.Max(0, Save.mount);
                    else
                    {
                        // This copies the saved sword look into the preview fields, so the tab
                        // opens showing what is equipped.
                        swordPrevModel = Save.swordModel;
                        swordPrevGlow = Save.swordGlowLv;
                        swordPrevAura = Save.swordAuraLv;
                        // -1 selects the sword preview. Otherwise Max makes a -1 from WingChoice
                        // fall back to the first Back-slot item, and FirstWing can itself return
                        // -1 if there is none.
                        flyPrevWing = FlyPickSword ? -1 : Mathf.Max(WingChoice(), FirstWing());
                    }
                }
            // Carteira no rodapé da barra lateral, sem aba extra.
            var walletSide = new Rect(nav.x + FarCell, nav.yMax - 110f, nav.width - 32f, CorruptCrossL);
            Gui.GlassInset(walletSide, 12f);
            Gui.Text(new Rect(walletSide.x + 14f, walletSide.y + 11f, EgAnimR, 22f), "Ygras", 14, Gui.GlassSub, TextAnchor.UpperLeft, false);
            Gui.Gold(new Rect(walletSide.x + 14f, walletSide.y + 9f, walletSide.width - 28f, 24f), Save.gold, PCrystal, TextAnchor.UpperRight);
            Gui.TextFit(new Rect(nav.x + SvmFogCell, nav.yMax - CorruptCrossL, nav.width - CorruptCrossL, GalHoldZ1), "P fecha  •  N invoca a montaria", 12, Gui.GlassHint, TextAnchor.UpperLeft, false);
            // Returning right after closing stops the rest of the panel from drawing in this
            // event.
            if (Gui.GlassClose(new Rect(card.xMax - 66f, card.y + 26f, 36f, 36f))) { showCompanions = false; return; }

            var right = new Rect(nav.xMax, card.y + 15f, 1240f, TerrSubR);
            string[] heads = { "Escolha quem anda com você pelo mundo", "Monte para viajar mais rápido (aperte N)", "Asas para lutar no ar ou a espada para viajar (tecla -)" };
            // The clamp keeps the array index valid even if compTab holds a value outside 0–2.
            Gui.GlassHeader(new Rect(right.x + 30f, right.y + 10f, 560f, ExploreRadius), names[Mathf.Clamp(compTab, 0, 2)].ToUpperInvariant(), heads[Mathf.Clamp(compTab, 0, 2)]);

            // The flying tab draws its own list, preview and controls, so the shared grid below is
            // skipped.
            if (compTab == 2) { DrawSwordTab(right); return; }

            var list = new Rect(right.x + 30f, right.y + 130f, 520f, right.height - 160f);
            int count = compTab == 0 ? Companions.PetCount : Companions.Mounts.Length;
            // Re-clamping each frame keeps compSel inside the current list when the pet and mount
            // lists differ in length.
            compSel = Mathf.Clamp(compSel, 0, count - 1);
            int col = 0;
            for (int i = 0; i < count; i++)
            {
                // Two-column grid: col % 2 picks a column 262 px apart and col / 2 a row 104 px
                // apart. For example, i = 3 lands at column 1, row 1, which is x+262, y+104.
                var r = new Rect(list.x + (col % 2) * 262, list.y + (col / 2) * 104, 252, RnSpacing);
                col++;
                bool sel = i == compSel;
                bool hover = r.Contains(Event.current.mousePosition);
                Gui.GlassRow(r, hover, sel, 12f);
                string t; string sub; Color body;
                if (compTab == 0)
                {
                    PetDef p = Companions.Pet(i); t = p.name; bool owned = Save.pets.Contains(i);
                    // Status priority is: currently following, then adopted, then free, then the
                    // price.
                    sub = Save.pet == i ? "Acompanhando você" : owned ? "Adotado" : p.price == 0 ? "Grátis" : p.price + " Ygras";
                    body = p.body;
                }
                else
                {
                    MountDef m = Companions.Mount(i); t = m.name;
                    // The level gate is checked first, so below AscMax every mount shows the level
                    // text whether it is owned or not.
                    sub = Save.level < AscMax ? "Nível " + AscMax : Save.mount == i ? "Escolhida" : !MountOwned(i) ? m.price + " Ygras" : "Disponível";
                    body = m.body;
                }
                Gui.RoundRect(new Rect(r.x + 12, r.y + 14, 68, 68), body, 12f);
                Gui.RoundFrame(new Rect(r.x + 12, r.y + 14, 68, 68), new Color(1, 1, 1, 0.35f), 1.5f, 12f);
                // Pet swatches get an extra small square in the belly colour at the upper right.
                if (compTab == 0) Gui.RoundRect(new Rect(r.x + 54, r.y + 22, 18, 18), Companions.Pet(i).belly, 5f);
                Gui.TextFit(new Rect(r.x + 92, r.y + FarCell, r.width - 104, 30), t, 20, Color.white, TextAnchor.UpperLeft, true);
                Gui.TextFit(new Rect(r.x + 92, r.y + 50, r.width - 104, 26), sub, 15, Gui.GlassSub, TextAnchor.UpperLeft, true);
                // A click only changes the selection, and buying or equipping happens in the
                // action panel. Use() stops the same click from reaching other controls.
                if (hover && Event.current.type == EventType.MouseDown && Event.current.button == 0) { compSel = i; Event.current.Use(); }
            }

            var prevRect = new Rect(right.x + 580f, right.y + ExploreRadius, 630f, 420f);
            // The preview is updated only on Repaint, not on Layout or input events.
            if (Event.current.type == EventType.Repaint) UpdateCompanionPreview();
            Gui.GlassInset(new Rect(prevRect.x - 4f, prevRect.y - 4f, prevRect.width + 8f, prevRect.height + 8f), 16f);
            // compRT can be null before any preview exists, in which case only the inset and frame
            // are drawn.
            if (compRT != null) GUI.DrawTexture(prevRect, compRT, ScaleMode.ScaleAndCrop);
            Gui.RoundFrame(prevRect, new Color(1f, 1f, 1f, NarrOut), 1f, 6f);
            // The action area spans from 14 px under the preview to 30 px above the bottom of the
            // right column.
            var actions = new Rect(prevRect.x, prevRect.yMax + 14f, prevRect.width, right.yMax - prevRect.yMax - 30f);

            if (compTab == 0) DrawPetActions(actions);
            else DrawMountActions(actions);
        }

        // ---- pets ----
        private void DrawPetActions(Rect r)
        {
            // compSel was already clamped to the pet range in DrawCompanions before this runs.
            PetDef p = Companions.Pet(compSel);
            bool owned = Save.pets.Contains(compSel);
            Gui.TextFit(new Rect(r.x, r.y, r.width, 30), p.name, 26, Color.white, TextAnchor.UpperLeft, true);
            // The text is picked by kind, and every kind other than Bird, Capybara and Cat gets
            // the last sentence.
            string desc = p.kind == PetKind.Bird ? "Voa ao seu lado e pousa no seu ombro quando você para."
                        : p.kind == PetKind.Capybara ? "A criatura mais tranquila de Draziland. Segue você sem pressa."
                        : p.kind == PetKind.Cat ? "Segue você, senta e se espreguiça quando você para."
                        : "Corre atrás de você e pula de alegria quando você para.";
            Gui.TextFit(new Rect(r.x, r.y + 34, r.width, 24), desc, 15, Gui.GlassSub, TextAnchor.UpperLeft, true);
            float by = r.y + 70;
            if (!owned)
            {
                // An unaffordable button is still drawn, but in PanelLight, and the trailing && ok
                // makes clicking it do nothing.
                bool ok = Save.gold >= p.price;
                if (Gui.Button(new Rect(r.x, by, 300, 52), p.price == 0 ? "ADOTAR (grátis)" : "ADOTAR  •  " + p.price + " Ygras", ok ? Gui.Accent : Gui.PanelLight, 20, false) && ok)
                {
                    // Adopting also makes the pet follow and resets its accessory to 0 before
                    // saving.
                    Save.gold -= p.price; Save.pets.Add(compSel); Save.pet = compSel; Save.petAcc = 0;
                    RefreshPet(); WorldSave.Save();
                    Fx.Banner("NOVO COMPANHEIRO!", p.name + " agora vai com você", Gui.Accent, 2.2f); Sfx.Play(Snd.Victory, 0.6f, 1.3f, 0f);
                    compPreviewKey = int.MinValue;           // re-equipa no preview
                }
                // Unowned pets get only the adopt button, so this return skips the follow,
                // accessory and name controls.
                return;
            }
            if (Save.pet == compSel)
            {
                // Storing the pet sets Save.pet to -1, meaning no pet follows.
                if (Gui.Button(new Rect(r.x, by, 200, 48), "Guardar", Gui.PanelLight, 18, false)) { Save.pet = -1; RefreshPet(); WorldSave.Save(); }
            }
            else if (Gui.Button(new Rect(r.x, by, 200, 48), "Levar comigo", Gui.Accent, 18, false)) { Save.pet = compSel; Save.petAcc = 0; RefreshPet(); WorldSave.Save(); compPreviewKey = int.MinValue; }
            // The accessory picker and name field appear only for the pet that is currently
            // following.
            if (Save.pet == compSel)
            {
                // seletor de acessório: ◀ nome contador ▶, nada de fila de botões e scroll
                int cur = Companions.PetAccShown(p, Save.petAcc);
                // got and seen are filled in for the accessory selected by cur and shown as "got /
                // seen" under the accessory name.
                int seen = Companions.PetAccCount(p, cur, out int got);
                Gui.Text(new Rect(r.x + 230, by + 10, 120, 30), "Acessório", 17, Color.white, TextAnchor.UpperLeft, true);
                // The arrows step with -1 or +1 through NextPetAcc, and each step saves, refreshes
                // the pet and resets the preview key.
                if (Gui.Button(new Rect(r.x + 340, by, 48, 48), "<", Gui.PanelLight, 24, false))
                { Save.petAcc = Companions.NextPetAcc(p, Save.petAcc, -1); RefreshPet(); WorldSave.Save(); compPreviewKey = int.MinValue; }
                Gui.TextFit(new Rect(r.x + 392, by + 2, 180, 30), Companions.PetAccessories[cur], 18, Gui.Accent, TextAnchor.MiddleCenter, true);
                Gui.Text(new Rect(r.x + 392, by + 30, 180, 18), got + " / " + seen, 12, Gui.GlassSub, TextAnchor.MiddleCenter, false);
                if (Gui.Button(new Rect(r.x + 576, by, 48, 48), ">", Gui.PanelLight, 24, false))
                { Save.petAcc = Companions.NextPetAcc(p, Save.petAcc, 1); RefreshPet(); WorldSave.Save(); compPreviewKey = int.MinValue; }
                Gui.Text(new Rect(r.x, by + 64, 120, 30), "Nome", 17, Color.white, TextAnchor.UpperLeft, true);
                // The field's value is written back to Save every frame. The control name
                // "petName" is what the focus check on the next line compares against.
                Save.petName = Gui.Field(new Rect(r.x + EgAnimR, by + CathGarden, 300, 42), Save.petName, 16, false, "petName");
                petNameFocused = GUI.GetNameOfFocusedControl() == "petName";
            }
        }

        // ---- montarias ----
        private void DrawMountActions(Rect r)
        {
            MountDef m = Companions.Mount(compSel);
            Gui.TextFit(new Rect(r.x, r.y, r.width, 30), m.name, 26, Color.white, TextAnchor.UpperLeft, true);
            Gui.TextFit(new Rect(r.x, r.y + 34, r.width, 24), m.desc, 15, Gui.GlassSub, TextAnchor.UpperLeft, true);
            float by = r.y + 70;
            // Below AscMax only the level message is drawn, and the return also skips the colour
            // picker.
            if (Save.level < AscMax)
            {
                Gui.TextFit(new Rect(r.x, by, r.width, 50), "Montarias são liberadas no nível " + AscMax + " (você está no " + Save.level + ").",
                    18, new Color(1f, 0.78f, 0.7f), TextAnchor.UpperLeft, true);
                return;
            }
            if (Save.mount == compSel)
            {
                Gui.Text(new Rect(r.x, by + 10, 400, 30), "Equipada  •  aperte N para invocar", 18, Gui.Electric, TextAnchor.UpperLeft, true);
                // One button toggles: when mounted it dismounts, otherwise it starts the mount
                // cast, and either way the panel closes first.
                if (Gui.Button(new Rect(r.x + LumberRegrow, by, 200, 48), player != null && player.mounted ? "Desmontar" : "Invocar (N)", Gui.Accent, 18, false))
                { showCompanions = false; if (player != null && player.mounted) Dismount(); else StartMountCast(); }
            }
            else
            {
                // The buy button appears for unowned ground mounts, and for unowned flying mounts
                // only from level 50. Unowned flying mounts below that get the message in the next
                // branch.
                if (!MountOwned(compSel) && (!m.fly || Save.level >= 50))
                {
                    bool ok = Save.gold >= m.price;
                    if (Gui.Button(new Rect(r.x, by, CpFieldR, 48), "COMPRAR  •  " + m.price + " Ygras", ok ? Gui.Accent : Gui.PanelLight, 18, false) && ok)
                        BuyMount(compSel);
                }
                else if (!MountOwned(compSel))
                    Gui.TextFit(new Rect(r.x, by, r.width, 50), "Montaria voadora: libera no nível " + 50 + " (você está no " + Save.level + ").",
                        17, new Color(1f, 0.85f, 0.65f), TextAnchor.UpperLeft, true);
                else if (Gui.Button(new Rect(r.x, by, 260, 48), "Equipar esta montaria", Gui.Accent, 18, false))
                {
                    // An active ride is ended before Save.mount points at a different mount.
                    if (player != null && player.mounted) Dismount();
                    Save.mount = compSel;
                    WorldSave.Save();
                }
            }
            // color picker — só para os partners de montaria terrestre
            if (!m.fly) DrawMountColors(new Rect(r.x, by + 62f, r.width, r.yMax - by - 62f), compSel);
        }

        private void DrawMountColors(Rect r, int m)
        {
            MountDef def = Companions.Mount(m);
            Event e = Event.current;
            // The row labels depend on def.variant. Variant 1 uses "Pele", and any second-row
            // variant above 2 falls through to "Dorso".
            string bodyLabel = def.variant == 1 ? "Pele" : "Pelagem";
            string secondLabel = def.variant == 0 ? "Crina e cauda" : def.variant == 1 ? "Carapaça" : def.variant == 2 ? "Manchas" : "Dorso";
            int cB = MountCoatOf(m), cM = MountManeOf(m);
            // Resolving the chosen coat with mane -1 gives the mane colour that the "Automática"
            // swatch shows.
            MountLook preview = MountCoats.Resolve(def, cB, -1);
            string hoverName = null; Rect hoverR = default;
            for (int row = 0; row < 2; row++)
            {
                float y = r.y + row * 40f;
                Gui.TextFit(new Rect(r.x, y, 122, 30), row == 0 ? bodyLabel : secondLabel, 16, Color.white, TextAnchor.MiddleLeft, true);
                int count = row == 0 ? MountCoats.Coats.Length : MountCoats.ManeColors.Length;
                // Starting at c = -1 makes the first swatch the default option. Swatch x is EgCell
                // + (c+1)·30, so c = -1 sits at EgCell and c = 0 at EgCell+30.
                for (int c = -1; c < count; c++)
                {
                    Rect sw = new Rect(r.x + EgCell + (c + 1) * 30f, y, 26, 26);
                    // Swatches only move right as c grows, so the first one past the edge ends the
                    // row.
                    if (sw.xMax > r.xMax) break;
                    bool on = row == 0 ? cB == c : cM == c;
                    Color col, pip; string nm;
                    if (row == 0)
                    {
                        // The default coat swatch shows the body colour with the resolved mane as
                        // its pip.
                        if (c < 0) { MountLook d = MountCoats.Resolve(def, -1, -1); col = d.body; pip = d.mane; nm = "Original"; }
                        else { CoatDef k = MountCoats.Coats[c]; col = k.body; pip = k.pattern == 0 ? k.mane : k.pat; nm = k.name; }
                    }
                    else
                    {
                        if (c < 0) { col = preview.mane; pip = preview.body; nm = "Automática"; }
                        else { col = MountCoats.ManeColors[c]; pip = col; nm = MountCoats.ManeNames[c]; }
                    }
                    Gui.RoundRect(sw, col, 8f);
                    // The pip is drawn only when it differs from the fill. Mane swatches with c >=
                    // 0 set pip equal to col, so they stay plain.
                    if (pip != col) Gui.RoundRect(new Rect(sw.x + 13, sw.y + 13, 10, 10), pip, 4f);
                    // Coats flagged fantasy get a small white dot in the top-left corner.
                    if (row == 0 && c >= 0 && MountCoats.Coats[c].fantasy)
                        Gui.RoundRect(new Rect(sw.x + 3, sw.y + 3, 6, 6), new Color(1f, 1f, 1f, 0.9f), 3f);
                    Gui.RoundFrame(sw, on ? Color.white : new Color(1f, 1f, 1f, AltarStepRise), on ? 2.5f : 1f, 8f);
                    if (sw.Contains(e.mousePosition))
                    {
                        hoverName = nm; hoverR = sw;
                        if (e.type == EventType.MouseDown && e.button == 0)
                        {
                            // The row that was clicked passes c, and the other colour argument is
                            // int.MinValue.
                            if (row == 0) SetMountColors(m, c, int.MinValue);
                            else SetMountColors(m, int.MinValue, c);
                            Sfx.Play(Snd.Blink, 0.4f, 1.4f, 0f); e.Use();
                        }
                    }
                }
            }
            // The hover label is drawn after both loops so it sits on top of the swatches, centred
            // 24 px above the hovered one.
            if (hoverName != null) Gui.Text(new Rect(hoverR.center.x - 90f, hoverR.y - 24f, 180f, GalHoldZ1), hoverName, PHay, Color.white, TextAnchor.MiddleCenter, true);
        }

        // ---- Espada Voadora: a espada do herói voando ao lado aos comandos ----
        private void RefreshSword()
        {
            // The sword is rebuilt only if one is already attached, and without a sword or a
            // player nothing happens.
            if (mySword == null || player == null) return;
            mySword.Remove();
            // The old rig is removed, then a new one is attached from the current Save colour,
            // model and levels, and flying is set on the player.
            mySword = SwordRig.Attach(player, Save.swordModel, Save.swordColor, Save.swordGlowLv, Save.swordAuraLv);
            player.flying = true;
        }
        private static int FirstWing()
        {
            // Returns the index of the first EpicGear entry in the Back slot, or -1 when none
            // exists.
            for (int i = 0; i < EpicGear.All.Length; i++) if (EpicGear.All[i].slot == EpicSlot.Back) return i;
            return -1;
        }
        private static Color WingColor(int i)
        {
            // A negative index or a nonzero style gives the first colour, and style 0 gives the
            // second.
            if (i < 0 || EpicGear.All[i].style != 0) return VoxelFactory.Hex("ff8a2a");
            return VoxelFactory.Hex("b46bff");
        }
        private void DrawSwordTab(Rect r)
        {
            Event e = Event.current;
            // swordArt gates every Save change in this tab, while selection and preview still work
            // without it.
            bool owned = Save.swordArt;
            bool pickSword = FlyPickSword;
            // The accent follows the previewed wing when there is one, otherwise the edge colour
            // of the saved sword colour.
            Color accentC = flyPrevWing >= 0 ? WingColor(flyPrevWing) : SwordRig.Edge(Save.swordColor);
            var modelsRect = new Rect(r.x + 30f, r.y + 120f, 530f, r.height - 150f);
            // These hold the upgrade level under the mouse so the preview can show it, and -1
            // means no upgrade button is hovered.
            int newGlow = -1, newAura = -1;
            // y is a running cursor: each card is 72 px tall and advances y by 78, so both
            // sections stack without overlapping.
            float y = modelsRect.y;
            // uma lista única dentro de modelsRect: asas e espada. os cards
            // crescem e tudo desce junto, sem cabeçalho passando por cima deles.
            Gui.TextFit(new Rect(modelsRect.x + 4f, y, modelsRect.width, 24), "ASAS  •  voam e lutam no ar", 15, Gui.GlassSub, TextAnchor.UpperLeft, true);
            y += 30f;
            for (int i = 0; i < EpicGear.All.Length; i++)
            {
                EpicDef w = EpicGear.All[i];
                if (w.slot != EpicSlot.Back) continue;
                var rw = new Rect(modelsRect.x, y, modelsRect.width, 72f);
                y += 78f;
                bool own = EpicGear.Owned(i);
                bool prev = flyPrevWing == i;
                // "In use" requires the sword skill, an owned wing, wings chosen over the sword,
                // and WingChoice matching this index.
                bool worn = owned && own && !pickSword && WingChoice() == i;
                bool hover = rw.Contains(e.mousePosition);
                Gui.GlassRow(rw, hover, prev, 12f);
                Color wc = WingColor(i);
                Gui.RoundRect(new Rect(rw.x + 1, rw.y + 14, 4, rw.height - 28), new Color(wc.r, wc.g, wc.b, prev ? 0.95f : 0.3f), 2f);
                Gui.TextFit(new Rect(rw.x + FarCell, rw.y + 8, rw.width - 30, 26), w.name + (worn ? "   ✦ em uso" : ""), PStar, worn ? Gui.Accent : (own ? Color.white : new Color(1, 1, 1, 0.55f)), TextAnchor.UpperLeft, true);
                Gui.TextFit(new Rect(rw.x + FarCell, rw.y + 40, rw.width - 30, 22), own ? "Liberada  •  ataques e habilidades no ar" : "Conquista: " + w.unlock, 14, own ? Gui.GlassSub : new Color(1f, 0.85f, 0.5f, RiftClose), TextAnchor.UpperLeft, true);
                if (hover && e.type == EventType.MouseDown && e.button == 0)
                {
                    // A click always previews the wing, but it changes Save only when both the
                    // wing and the skill are owned.
                    flyPrevWing = i;
                    if (own && owned)
                    {
                        Save.flySword = false;
                        // Wear and OnLookChanged run only when a different Back item is worn.
                        if (EpicGear.Worn(Save.look, EpicSlot.Back) != i) { EpicGear.Wear(Save.look, i, EpicSlot.Back); OnLookChanged(); }
                        WorldSave.Save(); Sfx.Play(Snd.Blink, 0.5f, 1.3f, 0f);
                    }
                    e.Use();
                }
            }
            y += 6f;
            Gui.TextFit(new Rect(modelsRect.x + 4f, y, modelsRect.width, 24), "ESPADA VOADORA  •  mais rápida, sem atacar", 15, Gui.GlassSub, TextAnchor.UpperLeft, true);
            y += 30f;
            Color cutC = SwordRig.Edge(Save.swordColor);
            for (int i = 0; i < SwordRig.ModelNames.Length; i++)
            {
                var rm = new Rect(modelsRect.x, y, modelsRect.width, 72f);
                y += 78f;
                // A sword card is highlighted only while no wing is previewed.
                bool prev = flyPrevWing < 0 && i == swordPrevModel;
                bool equipped = owned && pickSword && Save.swordModel == i;
                bool hover = rm.Contains(e.mousePosition);
                Gui.GlassRow(rm, hover, prev, 12f);
                Gui.RoundRect(new Rect(rm.x + 1, rm.y + 14, 4, rm.height - 28), new Color(cutC.r, cutC.g, cutC.b, prev ? 0.95f : 0.3f), 2f);
                Gui.TextFit(new Rect(rm.x + FarCell, rm.y + 8, rm.width - 30, 26), SwordRig.ModelNames[i] + (equipped ? "   ✦ em uso" : ""), PStar, equipped ? Gui.Accent : Color.white, TextAnchor.UpperLeft, true);
                Gui.TextFit(new Rect(rm.x + FarCell, rm.y + 40, rm.width - 30, 22), SwordRig.ModelDescs[i], 14, Gui.GlassSub, TextAnchor.UpperLeft, true);
                if (hover && e.type == EventType.MouseDown && e.button == 0)
                {
                    flyPrevWing = -1; swordPrevModel = i;
                    // Choosing a model switches flight to the sword and rebuilds a sword that is
                    // already out.
                    if (owned) { Save.swordModel = i; Save.flySword = true; WorldSave.Save(); RefreshSword(); }
                    e.Use();
                }
            }
            // With a wing previewed, the wing info replaces the sword preview, colours and
            // upgrades.
            if (flyPrevWing >= 0)
            {
                DrawWingInfo(r, accentC);
                return;
            }
            // The preview is 380 px tall here, against 420 on the other tabs, which leaves room
            // for the colour and level rows.
            var prevRect = new Rect(r.x + 580f, r.y + ExploreRadius, 630f, 380f);
            if (e.type == EventType.Repaint) UpdateCompanionPreview();
            Gui.GlassInset(new Rect(prevRect.x - 4f, prevRect.y - 4f, prevRect.width + 8f, prevRect.height + 8f), 16f);
            if (compRT != null) GUI.DrawTexture(prevRect, compRT, ScaleMode.ScaleAndCrop);
            Gui.RoundFrame(prevRect, new Color(accentC.r, accentC.g, accentC.b, 0.6f), 1.5f, 6f);
            float ty = prevRect.yMax + 12f;
            if (!owned)
            {
                // The locked notice pushes the colour and level rows down by 64 px.
                Gui.Para(new Rect(prevRect.x, ty, prevRect.width, 60), "A Espada Voadora libera no nível " + 50 + ": aprenda no nó dela, no canto da árvore de habilidades (K).", 16, new Color(1, 0.86f, 0.65f));
                ty += 64f;
            }
            Gui.Text(new Rect(prevRect.x, ty, 140, 30), "Cor", 17, Color.white, TextAnchor.MiddleLeft, true);
            for (int i = 0; i < SwordRig.ColorNames.Length; i++)
            {
                // Colour swatches are 52 px wide on a 62 px step, each with a bar in the edge
                // colour along its bottom.
                var c = new Rect(prevRect.x + 90f + i * 62, ty - 4f, 52, 38);
                Color cutc = SwordRig.Edge(i);
                Gui.RoundRect(c, SwordRig.Blade(i), 8f);
                Gui.RoundRect(new Rect(c.x + 6, c.y + c.height - 12, c.width - 12, 6), cutc, 3f);
                bool cur = Save.swordColor == i;
                Gui.RoundFrame(c, cur ? Color.white : new Color(1f, 1f, 1f, AltarStepRise), cur ? 2.5f : 1f, 8f);
                if (c.Contains(e.mousePosition))
                {
                    Gui.Text(new Rect(c.x - 40f, c.y - 24f, 132f, 20f), SwordRig.ColorNames[i], PHay, Color.white, TextAnchor.MiddleCenter, true);
                    if (e.type == EventType.MouseDown && e.button == 0) { Save.swordColor = i; WorldSave.Save(); RefreshSword(); e.Use(); }
                }
            }
            ty += 50f;
            // Row 0 is glow and row 1 is aura. Pips 0–3 are filled up to the current level, and
            // level 0 is drawn as "-".
            for (int row = 0; row < 2; row++)
            {
                bool glow = row == 0;
                int lv = glow ? Save.swordGlowLv : Save.swordAuraLv;
                Gui.Text(new Rect(prevRect.x, ty, HeroRaidDrop, 34), glow ? "Brilho" : "Aura", 17, Color.white, TextAnchor.MiddleLeft, true);
                for (int s = 0; s <= 3; s++)
                {
                    var pip = new Rect(prevRect.x + 90f + s * 44, ty + 4f, 36, 26);
                    Gui.RoundRect(pip, s <= lv ? new Color(accentC.r, accentC.g, accentC.b, 0.9f) : new Color(1f, 1f, 1f, 0.1f), 6f);
                    Gui.Text(pip, s == 0 ? "-" : s.ToString(), 14, s <= lv ? Color.black : new Color(1f, 1f, 1f, 0.5f), TextAnchor.MiddleCenter, false);
                }
                if (lv < 3)
                {
                    // The price is for the next level. For example, lv = 1 reads LevelPrice[2],
                    // and at lv = 3 the "Máximo" text is shown instead.
                    int price = SwordRig.LevelPrice[lv + 1];
                    var bt = new Rect(prevRect.x + 280, ty, 300, 34);
                    bool ok = owned && Save.gold >= price;
                    // Hovering the upgrade button records the next level so it can be previewed
                    // before buying.
                    if (bt.Contains(e.mousePosition)) { if (glow) newGlow = lv + 1; else newAura = lv + 1; }
                    if (Gui.Button(bt, "Nível " + (lv + 1) + "  •  " + price + " Ygras", ok ? Gui.Accent : Gui.PanelLight, 16, false) && ok)
                    {
                        Save.gold -= price;
                        if (glow) Save.swordGlowLv++; else Save.swordAuraLv++;
                        WorldSave.Save(); RefreshSword(); Sfx.Play(Snd.Rune, 0.7f, 1.2f, 0f);
                        Fx.Banner((glow ? "BRILHO " : "AURA ") + (lv + 1), "sua espada ficou ainda mais impressionante", accentC, 2f);
                    }
                }
                else Gui.Text(new Rect(prevRect.x + 280, ty, 300, 34), "Máximo ✦", 16, Gui.Accent, TextAnchor.MiddleLeft, true);
                ty += 44f;
            }
            // UpdateCompanionPreview ran earlier in this same Repaint, so it sees the values
            // written on the previous GUI event.
            swordPrevGlow = newGlow >= 0 ? newGlow : Save.swordGlowLv;
            swordPrevAura = newAura >= 0 ? newAura : Save.swordAuraLv;
            if (owned)
            {
                // The label depends on whether a sword is currently out.
                string swordLabel = mySword != null ? "Guardar espada" : "Voar com a espada";
                if (Gui.Button(new Rect(prevRect.xMax - 220f, r.yMax - 76f, 220, 54), swordLabel, Gui.Accent, 19, false))
                { showCompanions = false; if (wingsOn) DismissWings(false); ToggleSword(); }
            }
            Gui.Text(new Rect(prevRect.x, r.yMax - ExploreRadius, 400f, 50), "Voando: Espaço sobe • Shift desce\nQ Impulso • E Manobra evasiva", 14, new Color(1, 1, 1, 0.6f), TextAnchor.UpperLeft, true);
        }
    }
}
