/*
 * Draws the collections and progress menu and runs the colosseum exhibition and duel flow.
 * DrawCollections lays out two three-column tile grids of section tabs and shortcut tiles, then
 * draws the chosen section (collSec) inside a scroll view whose content height is the previous
 * frame's measured collHeight. Hovered cards write collTip, which is drawn after the scroll view
 * closes. The colosseum is driven by coloMode: 0 is idle, StartExhibition sets 1 and StartDuel
 * sets 2, and both refuse to start unless it is 0. UpdateColosseum runs crowd cheers while a fight
 * is on, then calls EndColosseum once a non-negative coloEndTimer runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using static SelvaNex.Std;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Immediate-mode menu drawn each GUI pass: counts are recomputed every call, and clicking
        /// a tile changes collSec or opens another panel.
        /// </summary>
        void DrawCollections(Rect view)
        {
            var l = Save.look;
            // Each of the three ship flags adds one, so the count runs from 0 to 3 and matches the
            // "/3" label.
            int boatCount = (Save.hasBoat ? 1 : 0) + (Save.hasCaravel ? 1 : 0) + (Save.hasGalleon ? 1 : 0);
            int petsOwned = 0; for (int i = 0; i < Companions.PetCount; i++) if (Save.pets.Contains(i)) petsOwned++;
            int epicOwned = 0; for (int i = 0; i < EpicGear.All.Length; i++) if (EpicGear.Owned(i)) epicOwned++;
            int emotesOwned = 0; for (int i = 0; i < Emotes.All.Length; i++) if (EmoteOwned(i)) emotesOwned++;
            // Each tuple's key, not its list position, is what collSec stores; a null count means
            // the tile shows no counter.
            var secs = new List<(int key, string name, string icon, string count)>
            {
                (0, "Veículos", "anchor", boatCount + "/3"), (1, "Montarias", "horse", null),
                (2, "Pets", "paw", petsOwned + "/" + Companions.PetCount),
                (3, "Épicos", "gem", epicOwned + "/" + EpicGear.All.Length),
                (4, "Emotes", "laugh", emotesOwned + "/" + Emotes.All.Length),
                (6, "Visuais", "shirt", null)
            };
            // The merchant-only carts tab uses key 5 and goes in at index 5, so the tabs stay in
            // key order 0 to 6.
            if (IsMerchant) secs.Insert(5, (5, "Carrinhos", "coin", null));
            // Clears a carts selection left over when the player is no longer a merchant, so no
            // hidden section stays open.
            if (!IsMerchant && collSec == 5) collSec = 0;

            // ---- faixa de abas: Veículos | Montarias | Pets | ... ----
            float tg = 3, tgap = 8f;
            // Tile width splits the view into three columns with two gaps; a 600-wide view gives
            // (600 - 16) / 3 ≈ 194.7 per tile.
            float ttw = (view.width - tgap * (tg - 1)) / tg;
            float downSec = CorruptDonutOuter;
            float ty = view.y;
            Gui.MenuSection(new Rect(view.x, ty, view.width, GalHoldZ1), "Coleções");
            ty += 26;
            for (int i = 0; i < secs.Count; i++)
            {
                var s = secs[i];
                // i % 3 picks the column and i / 3 the row; tab 4 lands in column 1 of row 1.
                if (Gui.MenuTile(new Rect(view.x + i % (int)tg * (ttw + tgap), ty + i / (int)tg * (downSec + tgap), ttw, downSec),
                    s.name, s.icon, collSec == s.key, s.count))
                { collSec = s.key; collScroll = Vector2.zero; }
            }
            // (n + 2) / 3 is the row count rounded up: six tabs take 2 rows, seven (merchant) take
            // 3.
            ty += (secs.Count + 2) / 3 * (downSec + tgap) + 8;

            // ---- aba Progresso: mais seções em forma de cartões ----
            Gui.MenuSection(new Rect(view.x, ty, view.width, GalHoldZ1), "Progresso");
            ty += 26;
            // The skills badge adds free general points to free points for the current weapon,
            // with the weapon index clamped to 0..41 first.
            int treeFree = Save.PointsFree + PassiveTree.WeaponPointsFree(Save, Mathf.Clamp(Save.weapon, 0, 41));
            var ptTiles = new (string name, string icon, int badge, Action after)[]
            {
                ("Habilidades", "book", treeFree, () => { showInv = false; showTree = true; showMap = false; }),
                ("Equipamentos", "shield", 0, () => { showInv = false; if (!showChar) ToggleCharPanel(); }),
                ("Companheiros", "heart", 0, () => { showInv = false; showCompanions = true; showTree = showMap = false; }),
                ("Mapa", "quest", 0, () => { showInv = false; OpenBigMap(); showTree = false; }),
                ("Social", "party", 0, () => { showInv = false; showSocial = true; showTree = showMap = false; RequestWho(); }),
                ("Opções", "gear", 0, () => Options.Open = true),
            };
            for (int i = 0; i < ptTiles.Length; i++)
            {
                var s = ptTiles[i];
                // These tiles are never shown as selected; the badge is only non-zero on the
                // skills tile.
                if (Gui.MenuTile(new Rect(view.x + i % (int)tg * (ttw + tgap), ty + i / (int)tg * (downSec + tgap), ttw, downSec),
                    s.name, s.icon, false, null, s.badge))
                { s.after(); socketTarget = -1; return; }
            }
            ty += (ptTiles.Length + 2) / 3 * (downSec + tgap) + 6;
            // What is left of the view below the two grids becomes the scrollable content area.
            view = new Rect(view.x, ty, view.width, view.yMax - ty);

            // faixa fina separando as abas do conteúdo deslizável
            Gui.Rect(new Rect(view.x, view.y - 4, view.width, 1), new Color(1, 1, 1, 0.08f));
            // Content width is GalHoldZ1 narrower than the view; every section lays out in this
            // width.
            float cw = view.width - GalHoldZ1;
            // Cleared every pass so a tooltip only shows while some card is hovered in this pass.
            collTip = null;
            // Content height is the larger of the view height and the height measured at the end
            // of the previous pass, so the scroll range follows layout one pass late.
            collScroll = GUI.BeginScrollView(view, collScroll, new Rect(0, 0, cw, Mathf.Max(view.height, collHeight)));
            float yy = 4;

            // ---- Veículos ----
            if (collSec == 0)
            {
                yy = CollHeader(yy, cw, "VEÍCULOS", boatCount + "/3", VoxelFactory.Hex("63b0ff"));
                // The order here sets the drawing order only; each card is placed TravSpawnMin
                // below the last.
                foreach (int type in new[] { 0, 2, 1 }) // saveiro, caravela, galeão
                {
                    DrawCollShipCard(new Rect(0, yy, cw, 100), type);
                    yy += TravSpawnMin;
                }
                yy += 12;
            }

            // ---- Montarias ----
            if (collSec == 1)
            {
                // Every mount is locked until the player level reaches AscMax; locked cards are
                // dimmed and show the unlock level instead of a button.
                bool unlockedM = Save.level >= AscMax;
                var avail = new List<int>();
                // Flying mounts are left out, so k counts grid cells while mi stays the index into
                // Companions.Mounts.
                for (int i = 0; i < Companions.Mounts.Length; i++) if (!Companions.IsFlying(i)) avail.Add(i);
                int total = avail.Count;
                yy = CollHeader(yy, cw, "MONTARIAS", unlockedM ? total + "/" + total : "Nível " + AscMax, VoxelFactory.Hex("e8b84a"));
                float mw = (cw - SvmFogCell) / 3f;
                float mh = RnSpacing;
                for (int k = 0; k < total; k++)
                {
                    int mi = avail[k];
                    var m = Companions.Mounts[mi];
                    var rect = new Rect(k % 3 * (mw + 12), yy + k / 3 * (mh + 12), mw, mh);
                    bool active = Save.mount == mi;
                    // True only when this mount is the saved one and the player is riding right
                    // now; that decides the "Desmontar" label.
                    bool onMount = active && player != null && player.mounted;
                    Gui.Slot(rect, active && unlockedM, m.detail, 12f);
                    // cartão da montaria: bicho do tamanho de um pet, nome grande e o bônus embaixo
                    float a = unlockedM ? 1f : 0.35f;
                    var mc = new Rect(rect.x + 12, rect.y + TunnelCeil, 30, 30);
                    Gui.RoundRect(mc, new Color(m.body.r, m.body.g, m.body.b, a), 15);
                    Gui.RoundRect(new Rect(mc.x + 8, mc.y + 8, TunnelCeil, TunnelCeil), new Color(m.body2.r, m.body2.g, m.body2.b, a), 7);
                    Gui.RoundFrame(mc, new Color(1, 1, 1, 0.35f * a), 1.2f, 15);
                    Gui.Text(new Rect(rect.x + 50, rect.y + 10, mw - CathGarden, 22), m.name, 16, active && unlockedM ? Gui.Accent :
                        new Color(1, 1, 1, unlockedM ? 1 : NarrIn));
                    // Speed is a multiplier shown as a percentage bonus; a speed of 1.25 reads
                    // "+25%".
                    Gui.Text(new Rect(rect.x + 50, rect.y + 32, mw - CathGarden, GalHoldZ1), "Velocidade +" + Mathf.RoundToInt((m.speed - 1) * 100) + "%",
                        PHay, new Color(1, 1, 1, 0.55f * a + 0.1f));
                    var eb = new Rect(rect.x + 12, rect.yMax - 42, mw - SvmFogCell, 32);
                    // One state per card: locked by level, then not owned (tells where to get it),
                    // then an equip or dismount button.
                    if (!unlockedM) Gui.Text(eb, "Libera no nível " + AscMax, 14, new Color(1, RollTime, 0.6f, 0.8f), TextAnchor.MiddleCenter);
                    else if (!MountOwned(mi)) Gui.Text(eb, "Mestre de Estábulo (Himmelstor)", PHay, new Color(1, 0.8f, 0.5f, RiftClose), TextAnchor.MiddleCenter);
                    else if (Gui.Button(eb, onMount ? "Desmontar" : active ? "Equipada  •  N" : "Equipar",
                        active ? Gui.Accent : Gui.PanelLight, 15))
                    {
                        // Dismounting leaves Save.mount unchanged; equipping a different mount
                        // first dismounts the current one and needs a live player, else the click
                        // does nothing.
                        if (onMount) Dismount();
                        else if (player != null)
                        {
                            if (player.mounted) Dismount();
                            Save.mount = mi;
                            WorldSave.Save();
                            Toast(m.name + " equipada", "aperte N para invocar", m.detail);
                        }
                    }
                }
                yy += (total + 2) / 3 * (mh + 12) + 12;
            }

            // ---- Pets ----
            if (collSec == 2)
            {
                yy = CollHeader(yy, cw, "PETS", petsOwned + "/" + Companions.PetCount, VoxelFactory.Hex("ff9a3c"));
                // With no pets the section shows a hint line instead of a grid.
                if (petsOwned == 0)
                {
                    Gui.Text(new Rect(0, yy, cw, SvmFogCell), "Nenhum pet adotado ainda  •  adote na janela de mascotes (P)",
                        15, new Color(1, 1, 1, 0.5f));
                    yy += GlHalf;
                }
                else
                {
                    // drawn counts only owned pets, so owned pets pack into the four-column grid
                    // with no gaps for missing ones.
                    int drawn = 0;
                    float pw = (cw - AltarTopR) / 4f;
                    float ph = ExploreRadius;
                    for (int i = 0; i < Companions.PetCount; i++)
                    {
                        if (!Save.pets.Contains(i)) continue;
                        var p = Companions.Pets[i];
                        var rect = new Rect(drawn % 4 * (pw + 6), yy + drawn / 4 * (ph + 8), pw, ph);
                        drawn++;
                        bool on = Save.pet == i;
                        Gui.Slot(rect, on, p.body, 10f);
                        // cartãozinho colorido com o bichinho flutuando do lado (como nos veículos)
                        var pcard = new Rect(rect.x + 10, rect.y + 10, 22, 22);
                        Gui.RoundRect(pcard, p.body, 11);
                        Gui.RoundRect(new Rect(pcard.x + 6, pcard.y + 6, 10, 10), p.belly, 5);
                        Gui.Text(new Rect(rect.x + LairRSafe, rect.y + 10, pw - CorruptCrossL, 22), p.name, 15,
                            on ? Gui.Accent : Color.white);
                        if (Gui.Button(new Rect(rect.x + 8, rect.yMax - 32, pw - FarCell, 26),
                            on ? "Guardar" : "Levar", on ? Gui.PanelLight : Gui.Accent, 14))
                        {
                            // Save.pet of -1 means no pet is out; choosing a pet also resets
                            // petAcc to 0.
                            if (on) Save.pet = -1;
                            else { Save.pet = i; Save.petAcc = 0; }
                            RefreshPet();
                            compPreviewKey = int.MinValue; // reconstrói o modelo 3D da página
                            WorldSave.Save();
                        }
                    }
                    // (drawn + 3) / 4 rounds rows up: five pets take 2 rows.
                    yy += (drawn + 3) / 4 * (ph + 8) + 12;
                }
            }

            // ---- Acessórios Épicos ----
            if (collSec == 3)
            {
                // The same owned count as epicOwned, taken again at this point.
                int ep = 0; for (int i = 0; i < EpicGear.All.Length; i++) if (EpicGear.Owned(i)) ep++;
                yy = CollHeader(yy, cw, "ACESSÓRIOS ÉPICOS", ep + "/" + EpicGear.All.Length + "  •  use na Boutique da Aurora",
                    EpicGear.EpicColor);
                float ew = (cw - 6) / 2f;
                float eh = CorruptDonutOuter;
                float estep = 46f;
                // Read inside the scroll view, so the mouse is in content coordinates, the same
                // space as the cell rects.
                Vector2 pos = Event.current.mousePosition;
                for (int i = 0; i < EpicGear.All.Length; i++)
                {
                    var g = EpicGear.All[i];
                    bool owned = EpicGear.Owned(i);
                    // A piece counts as worn when the index worn in its slot on the current look
                    // equals this piece's index.
                    bool on = EpicGear.Worn(l, g.slot) == i;
                    // Two columns; rows advance by the fixed estep of 46, not by the cell height
                    // eh.
                    var cell = new Rect(i % 2 * (ew + 6), yy + i / 2 * estep, ew, eh);
                    var tc = EpicGear.EpicColor;
                    Gui.RoundRect(cell, owned ? new Color(tc.r * 0.22f, tc.g * 0.18f, tc.b * 0.28f, 0.95f) : new Color(1, 1, 1, 0.04f), 10);
                    Gui.RoundFrame(cell, on ? Gui.Accent : new Color(tc.r, tc.g, tc.b, owned ? 0.8f : 0.2f),
                        on ? 2f : 1.5f, 10);
                    Gui.TextFit(new Rect(cell.x + 12, cell.y, ew - SvmFogCell, eh), g.name, 14,
                        owned ? Color.white : new Color(1, 1, 1, 0.35f), TextAnchor.MiddleLeft);
                    // Tooltip status order: worn, then owned, then a price if it has one,
                    // otherwise the achievement that unlocks it.
                    if (cell.Contains(pos))
                        collTip = g.name + "  •  " + EpicGear.SlotName(g.slot) + "\n" + g.desc + "\n" +
                            (on ? "Usando agora" : owned ? "Liberado  •  use na Boutique da Aurora" :
                            g.price > 0 ? "Boutique da Aurora: " + g.price.ToString("N0") + " Ygras" :
                            "Conquista: " + g.unlock);
                }
                yy += (EpicGear.All.Length + 1) / 2 * estep + TunnelCeil;
            }

            // ---- Emotes ----
            if (collSec == 4)
            {
                yy = DrawCollEmotes(yy, cw);
            }

            // ---- Carrinhos ----
            if (collSec == 5)
            {
                yy = DrawCollCarts(yy, cw);
            }

            // ---- Visuais (vestível; troca na Boutique da Aurora) ----
            if (collSec == 6)
            {
                // -1 when there is no look; it is also the key the cached lists were built for.
                int g = l != null ? l.GenderRace : -1;
                // The unlocked-looks lists are rebuilt when missing, when the gender/race key
                // changes, or at most every 2 seconds of unscaled time.
                if (collLooks == null || g != collLooksGender || Time.unscaledTime - collLooksAt > 2f) RefreshCollLooks(g);
                int total = 0;
                for (int k = 0; k < collLooks.Length; k++) total += collLooks[k].Count;
                yy = CollHeader(yy, cw, "VISUAIS LIBERADOS", total + " peças  •  troque na Boutique da Aurora", VoxelFactory.Hex("ff8fc0"));
                float vw = (cw - AltarTopR) / 4f;
                float vh = TrSpeed;
                float vstep = CorruptDonutOuter;
                for (int k = 0; k < CollKinds.Length; k++)
                {
                    var kind = CollKinds[k];
                    var list = collLooks[k];
                    // Makeup is shown only when the lowest bit of the gender/race value is set;
                    // with g = -1 that bit is set.
                    if (kind == CosmeticKind.Makeup && (g & 1) != 1) continue;
                    Gui.Text(new Rect(0, yy, cw, 22), CollKindNames[k], 16, new Color(1, 1, 1, RiftClose));
                    Gui.Text(new Rect(0, yy + 2, cw, GalHoldZ1), list.Count + "/" + Cosmetics.CountFor(kind, g), PHay,
                        new Color(1, 1, 1, NarrIn), TextAnchor.UpperRight);
                    yy += 28;
                    // The index worn in this category, compared with each listed index to
                    // highlight the worn piece.
                    int wornIdx = CollWorn(l, kind);
                    for (int i = 0; i < list.Count; i++)
                    {
                        int idx = list[i];
                        var rect = new Rect(i % 4 * (vw + 6), yy + i / 4 * vstep, vw, vh);
                        // Cards more than 6 units above or below the visible window are skipped,
                        // but they still count toward the grid and header layout.
                        if (rect.yMax < collScroll.y - 6 || rect.y > collScroll.y + view.height + 6) continue;
                        bool on = idx == wornIdx;
                        Gui.RoundRect(rect, on ? new Color(1, 0.56f, 0.75f, 0.28f) : new Color(1, 1, 1, 0.06f), 9);
                        Gui.RoundFrame(rect, on ? new Color(1, 0.56f, 0.75f, 0.9f) : new Color(1, 1, 1, 0.12f),
                            on ? 2f : 1f, 9);
                        Gui.TextFit(new Rect(rect.x + 6, rect.y, rect.width - 12, rect.height), Cosmetics.Name(kind, idx), 14,
                            on ? Color.white : new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter);
                        if (rect.Contains(Event.current.mousePosition))
                            collTip = Cosmetics.Name(kind, idx) + "  •  " + CollKindNames[k] + "\n" +
                                (on ? "Vestindo agora" : "Liberado na sua coleção") + "\nPara trocar o visual, fale com a Estilista Aurora (Boutique de Himmelstor).";
                    }
                    // Advances past this category's rows, rounded up to whole rows of four, before
                    // the next category's title.
                    yy += (list.Count + 3) / 4 * vstep + TunnelCeil;
                }
            }

            GUI.EndScrollView();
            // Stored for the next pass's scroll content height; 10 units of bottom padding.
            collHeight = yy + 10;
            // Drawn after EndScrollView, so the tooltip is outside the scroll clip.
            DrawCollTip();
        }

        // cartão de um veículo: invocar/desinvocar (com reconstrução) e vida
        void DrawCollShipCard(Rect c, int type)
        {
            // Ships not owned get a dimmed card with acquisition text and return early, with no HP
            // bar or buttons.
            bool owned = OwnsShip(type);
            Color acc = ShipAccent(type);
            Gui.Box(c, new Color(0.09f, 0.08f, 0.16f, 0.95f), owned ? acc : new Color(1, 1, 1, 0.1f));
            var sil = new Rect(c.x + 12, c.y + 12, RnSpacing, 76);
            Gui.Slot(sil, owned, acc, 12f);
            DrawShipIcon(new Rect(sil.x + 10, sil.y + 10, sil.width - GalHoldZ1, sil.height - AltarTopR), type, owned ? 1f : NarrOut, owned);
            float left = sil.xMax + TunnelCeil;
            float w = c.xMax - EgShowR - left;
            Gui.Text(new Rect(left, c.y + 10, w, 28), ShipNames[type], 20,
                owned ? Color.white : new Color(1, 1, 1, NarrIn));
            if (!owned)
            {
                Gui.Text(new Rect(left, c.y + 42, w, 22), "Não adquirido", 15, new Color(1, 1, 1, NarrIn));
                Gui.Text(new Rect(left, c.y + 64, w, 22), "Capitã Mara (Porto do Sol)", 14, new Color(1, 0.83f, NarrOut, 0.75f));
                return;
            }
            // The bar fill is guarded to 0 when the max is 0; it turns red below a NarrOut share
            // of full health.
            float hp = ShipHp(type), maxHp = ShipMaxHp(type);
            Gui.Text(new Rect(left, c.y + FarCell, w, GalHoldZ1), Mathf.CeilToInt(hp) + " / " + Mathf.RoundToInt(maxHp), 14,
                Color.white, TextAnchor.UpperRight);
            Gui.Bar(new Rect(left, c.y + CorruptCrossL, w, 10), maxHp > 0 ? hp / maxHp : 0,
                hp < maxHp * NarrOut ? new Color(1f, 0.4f, 0.32f) : new Color(0.95f, 0.72f, 0.38f), null, -1f);
            float cd = ShipCooldown(type);
            bool active = onBoat && CurShipType == type;
            string why = null;
            // Without a player, can stays false and why stays null, so the status line is skipped
            // unless the ship is active or rebuilding.
            bool can = player != null && CanSummon(type, out why);
            // Status order: sailing this ship, then rebuild cooldown seconds rounded up, then
            // ready, then the reason it cannot be summoned.
            string info = active ? "Navegando agora" : cd > 0 ? "Reconstruindo: " + Mathf.CeilToInt(cd) + " s" :
                can ? "Pronto para invocar" : why;
            Color infoCol = active ? Gui.Electric : cd > 0 ? new Color(1, 0.6f, NarrIn) : can ? new Color(0.5f, 1f, 0.65f) : new Color(1, 1, 1, 0.5f);
            if (!string.IsNullOrEmpty(info))
                Gui.Text(new Rect(left, c.y + 64, w + 10, 22), info, 14, infoCol);
            // botão: invocar ou desinvocar (ao desinvocar o veículo reconstrói; o Galeão também ganha o botão Personalizar)
            var b = type == 1 ? new Rect(c.xMax - CoreHalfGap, c.y + 8, 120, CorruptDonutOuter) : new Rect(c.xMax - CoreHalfGap, c.y + 29, 120, 42);
            // A ship that is out but not being sailed can only be dismissed; the ship being sailed
            // gets no summon or dismiss button.
            if (!active && ShipOut(type))
            {
                if (Gui.Button(b, "Desinvocar", new Color(NarrIn, 0.14f, 0.12f), 16)) DismissShip(type);
            }
            else if (!active)
            {
                // The button is drawn even when summoning is not possible, only in a dimmer color;
                // the summon call also needs a player.
                if (Gui.Button(b, "Invocar", can ? Gui.Accent : Gui.PanelLight, PEmber) && player != null)
                {
                    TrySummonShip(type);
                    // If summoning put the player on board, the inventory closes and the socket
                    // target is cleared.
                    if (onBoat) { showInv = false; socketTarget = -1; }
                }
            }
            if (type == 1 && Gui.Button(new Rect(c.xMax - CoreHalfGap, c.y + 52, 120, CorruptDonutOuter), "Personalizar", Gui.PanelLight, 15))
            {
                showInv = false;
                socketTarget = -1;
                OpenGalCustom();
            }
        }
        /// <summary>
        /// Places the colosseum master NPC at ColoGate with a fixed look; talking to it opens
        /// OpenColosseumDialog.
        /// </summary>
        void BuildColosseumLife()
        {
            MakeNpc("Mestre Varo", "Coliseu", ColoGate, new CharacterLook
            {
                hairStyle = 3, hairO = C("2b2233"), skinO = C("a86f4c"), eyeO = C(""),
                outfitO = C("c0453c"), accentO = C("d9b75a"), accessory = 1
            }, OpenColosseumDialog);
        }

        void OpenColosseumDialog()
        {
            Dialog d = new Dialog { title = "Mestre Varo  -  Coliseu de Himmelstor", color = VoxelFactory.Hex("ff7a5a") };
            // While any fight is running the dialog only offers Ok, so a second fight cannot be
            // started from here.
            if (coloMode != 0)
            {
                d.text = "Já tem uma luta acontecendo! Suba nas arquibancadas e assista.";
                d.Add("Ok", Close);
                dialog = d;
                return;
            }
            d.text = "Bem-vindo ao Coliseu! Assista uma exibição das arquibancadas (pode apostar) ou desça na areia para um duelo." +
                     "\nDuelos não têm penalidade: se cair, você volta aqui inteiro.";
            // The first argument is the team bet on (-1 for no bet, 2 red, 3 blue) and the second
            // is the stake; duels pass difficulty 0 to 2.
            d.Add("Assistir exibição", () => StartExhibition(-1, 0));
            d.Add("Apostar 20 no Rubro", () => StartExhibition(2, 20));
            d.Add("Apostar 20 no Azul", () => StartExhibition(3, 20));
            d.Add("Duelo: Aprendiz", () => StartDuel(0));
            d.Add("Duelo: Veterano", () => StartDuel(1));
            d.Add("Duelo: Campeão", () => StartDuel(2));
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Builds a bot fighter under skyRoot, lifted 0.1 above pos, and registers it in both
        /// fighters and gladiators.
        /// </summary>
        Fighter SpawnGladiator(int team, int group, Vector3 pos, int level, int difficulty, Color color, Vector3 face)
        {
            var go = new GameObject("Gladiador");
            go.transform.SetParent(skyRoot);
            go.transform.position = pos + Vector3.up * 0.1f;
            var f = go.AddComponent<Fighter>();
            int weapon = WeaponRegistry.RandomClassic(rng);
            // The look is drawn from a separate generator seeded from rng, and its outfit is then
            // tinted with the team color.
            var look = RandomElfLook(new System.Random(rng.Next()));
            look.outfitO = color * RiftClose;
            f.Init(GladNames[rng.Next(GladNames.Length)], team, color, look, weapon, new DelayedBrain(
                new BotBrain(difficulty), 3f), difficulty >= 2, difficulty >= 2);
            f.group = group;
            // Stats grow 7% per level above 1; level 5 gives scale 1.28, and difficulty 2
            // multiplies HP by 1.24 on top of 0.6 of the weapon's base HP.
            float scale = 1f + 0.07f * (Mathf.Max(1, level) - 1);
            f.level = level;
            f.maxHp = f.weapon.MaxHp * 0.6f * scale * (1f + 0.12f * difficulty);
            f.hp = f.maxHp;
            f.damageMult = scale * (RiftClose + 0.12f * difficulty);
            f.facing = face;
            fighters.Add(f);
            gladiators.Add(f);
            return f;
        }

        /// <summary>
        /// Any dialog is closed before the checks, so a refused start still closes it.
        /// </summary>
        void StartExhibition(int team, int bet)
        {
            dialog = null;
            if (coloMode != 0) return;
            if (bet > 0)
            {
                // With too little gold it only beeps and returns; nothing is deducted or set.
                if (Save.gold < bet) { Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f); return; }
                Save.gold -= bet;
                Sfx.Play(Snd.Coin, RollTime, 1f, 0.06f);
            }
            betTeam = team;
            betAmount = bet;
            coloMode = 1;
            // -1 means no end countdown; UpdateColosseum only counts down once the value is
            // non-negative.
            coloEndTimer = -1;
            int lv = Mathf.Max(1, Save.level);
            Vector3 c = ColoCenter;
            // Both gladiators are at the player's level with a random difficulty of 1 or 2, share
            // group 2, and start 12 units apart facing each other.
            Fighter red = SpawnGladiator(2, 2, c + new Vector3(-6, 0, 0), lv, rng.Next(1, 3), GladRed, Vector3.right);
            Fighter blue = SpawnGladiator(3, 2, c + new Vector3(6, 0, 0), lv, rng.Next(1, 3), GladBlue, Vector3.left);
            Fx.Banner("EXIBIÇÃO NO COLISEU", red.displayName + "  vs  " + blue.displayName, VoxelFactory.Hex("ff7a5a"), 3f);
            AddChat("Coliseu", "Exibição: " + red.displayName + " (Rubro) contra " + blue.displayName + " (Azul)!", VoxelFactory.Hex("ff7a5a"));
            Sfx.Play(Snd.Gong, 0.8f, 1f, 0f);
            Sfx.Play(Snd.Cheer, 0.8f, 1f, 0.06f);
            foreach (var g in gladiators) Fx.Pillar(g.transform.position, g.teamColor, 10, 1.2f, RollTime);
        }

        void StartDuel(int difficulty)
        {
            dialog = null;
            // A duel needs a live player and an idle colosseum.
            if (coloMode != 0 || player == null) return;
            StandUp(false);
            coloMode = 2;
            duelDifficulty = difficulty;
            duelLost = false;
            coloEndTimer = -1;
            Vector3 c = ColoCenter;
            // Foe level is the player level minus 2 plus twice the difficulty, at least 1: level
            // 10 against the champion (2) gives 12, level 1 against the apprentice gives 1.
            int lv = Mathf.Max(1, Save.level - 2 + difficulty * 2);
            // Player and foe are both put in group 1; the player is healed to full and teleported
            // 7 units south of the center.
            player.group = 1;
            player.hp = player.maxHp;
            player.Teleport(c + new Vector3(0, 0.1f, -7f));
            player.facing = Vector3.forward;
            CameraRig.I?.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
            Fighter foe = SpawnGladiator(5, 1, c + new Vector3(0, 0, 7f), lv, difficulty, GladRed, Vector3.back);
            // Indexed by difficulty, so difficulty has to be 0, 1 or 2.
            string[] level = { "APRENDIZ", "VETERANO", "CAMPEÃO" };
            Fx.Banner("DUELO  -  " + level[difficulty], player.displayName + "  vs  " + foe.displayName + "   (3...2...1...)",
                VoxelFactory.Hex("ff7a5a"), 3f);
            Sfx.Play(Snd.Gong, 0.9f, 0.9f, 0f);
            Sfx.Play(Snd.Cheer, 0.9f, 1f, 0.06f);
        }

        void UpdateColosseum()
        {
            if (coloMode == 0) return;
            // Destroyed gladiators leave null entries, so they are pruned each frame before the
            // list is used.
            gladiators.RemoveAll(g => g == null);
            crowdTimer -= Time.deltaTime;
            // Crowd reactions stop once the end countdown has started.
            if (crowdTimer <= 0 && coloEndTimer < 0)
            {
                crowdTimer = Random.Range(2.5f, 5f);
                // The cheer sound plays only when the player is within 50 units of the center
                // (2500 is 50 squared).
                if (player != null && (player.transform.position - ColoCenter).sqrMagnitude < 2500f)
                    Sfx.Play(Snd.Cheer, AltarStepRise, Random.Range(0.9f, 1.15f), 0.06f);
                // as pessoas nas arquibancadas torcem em balõezinhos
                string[] lines = { "Vai!", "Acaba com ele!", "Que golpe!", "Wall slam!!", "Uhuuu!", "Mais um!" };
                foreach (var c in citizens)
                {
                    // Only seated citizens within 32 units of the center can react, each with an
                    // AltarStepRise chance, and each bubble lasts 2.5 seconds.
                    if (c == null || !c.seated || Random.value > AltarStepRise) continue;
                    if ((c.transform.position - ColoCenter).sqrMagnitude > 32 * 32) continue;
                    c.bubble = lines[Random.Range(0, lines.Length)];
                    c.bubbleUntil = Time.time + 2.5f;
                }
            }
            if (coloEndTimer >= 0)
            {
                coloEndTimer -= Time.deltaTime;
                if (coloEndTimer <= 0) EndColosseum();
            }
        }
    }
}
