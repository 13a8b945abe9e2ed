/*
 * Draws the shop screens with ImGUI: the player's cart list, where prices are typed and items
 * withdrawn; another player's shop, where purchases are sent by relay; floating signs over open
 * shops; and the merchant's cart-style picker. Prices are stored through SetPrice by item uid,
 * while priceText keeps the raw text being typed so a field can hold partial input. Clicks made
 * inside scroll views are only recorded there and acted on after EndScrollView, and hover tooltips
 * are drawn only on Repaint. Repeat purchases are blocked for a few seconds through
 * shopBuyPendingT.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Painel do carrinho e da loja (ImGUI).
    public partial class WorldMode
    {
        void DrawCartList(Rect area)
        {
            Gui.RoundRect(area, new Color(1, 1, 1, 0.04f), 12);
            // The header shows the number of items against the cart capacity.
            Gui.Text(new Rect(area.x + FarCell, area.y + 10, area.width - 32, 28), "CARRINHO  " + Save.cart.Count + "/" + Save.cartSize,
                20, C(""));
            Gui.Text(new Rect(area.x + FarCell, area.y + 12, area.width - 32, SvmFogCell), "preço (Ygras)", PHay,
                new Color(1, 1, 1, 0.5f), TextAnchor.UpperRight);

            Rect scroll = new Rect(area.x + 8, area.y + 46, area.width - FarCell, area.height - 54);
            float rowH = CathGarden;
            // The content is at least as tall as the viewport, so the empty-cart message has room
            // even with no rows.
            Rect content = new Rect(0, 0, scroll.width - GalHoldZ1, Mathf.Max(scroll.height, Save.cart.Count * rowH));
            // cartScrollR carries the scroll offset from frame to frame.
            cartScrollR = GUI.BeginScrollView(scroll, cartScrollR, content);
            Event e = Event.current;
            Item toInvR = null;
            for (int i = 0; i < Save.cart.Count; i++)
            {
                Item it = Save.cart[i];
                if (it == null) continue;
                Rect row = new Rect(4, i * rowH, content.width - 8, rowH - 6);
                // Inside the scroll view the mouse position is in content coordinates, the same
                // space as the row rects.
                bool hover = row.Contains(e.mousePosition);
                int price = PriceOf(it.uid);
                // Priced rows get a separate tint from unpriced ones, and both brighten on hover.
                Gui.RoundRect(row, price > 0 ? new Color(1, RiftClose, NarrOut, hover ? 0.14f : 0.08f)
                    : new Color(1, 1, 1, hover ? 0.1f : 0.04f), 8);
                ItemIcons.Slot(new Rect(row.x + 6, row.y + 4, row.height - 8, row.height - 8), it);
                float tx = row.x + row.height + 6;
                Gui.TextFit(new Rect(tx, row.y + 4, row.width - SerpentR, SvmFogCell), it.name, 16, it.RarityColor);
                Gui.Text(new Rect(tx, row.y + 28, row.width - SerpentR, GalHoldZ1), it.TypeName + " · " + RarityInfo.Name(it.rarity) + " · nível " + it.level,
                    12, new Color(1, 1, 1, 0.55f));
                // While the shop is open, rows are read-only: they show a price or "fora da loja"
                // but no price field and no withdraw button.
                if (shopOpen)
                {
                    if (price > 0) Gui.Gold(new Rect(row.xMax - 250, row.y + TunnelCeil, 230, 28), price, PEmber, TextAnchor.UpperRight);
                    else Gui.Text(new Rect(row.xMax - 250, row.y + TunnelCeil, 230, 28), "fora da loja", 14, new Color(1, 1, 1, 0.4f), TextAnchor.UpperRight);
                    if (hover) hoverItem = it;
                    continue;
                }
                // campo de preço
                string cur; if (!priceText.TryGetValue(it.uid, out cur)) cur = price > 0 ? price.ToString() : "";
                // The field shows in-progress text from priceText when there is any, otherwise the
                // stored price, or an empty field for zero, so clearing the field does not snap
                // back to a number.
                string nt = Gui.Field(new Rect(row.xMax - 250, row.y + 8, DomeUp, LairRSafe), cur, 8, false, "Price" + it.uid);
                if (nt != cur)
                {
                    priceText[it.uid] = nt;
                    // A failed parse leaves v at 0, so an empty or non-numeric field sets the
                    // price to 0; valid input is clamped to 0..99999999.
                    int v; int.TryParse(nt, out v); SetPrice(it.uid, Mathf.Clamp(v, 0, 99999999));
                }
                // The button only records the item; the list changes after the loop, not during
                // it.
                if (Gui.Button(new Rect(row.xMax - TravSpawnMin, row.y + 8, 100, LairRSafe), "Retirar", Gui.PanelLight, 14, false))
                    toInvR = it;
                if (hover) hoverItem = it;
            }
            if (Save.cart.Count == 0)
                Gui.Text(new Rect(0, GalHoldZ1, content.width, 30), "vazio  •  clique nos itens da mochila", 16, new Color(1, 1, 1, 0.4f), TextAnchor.MiddleCenter);
            GUI.EndScrollView();
            // Retirar (fora do layout da área de rolagem).
            if (toInvR != null)
            {
                // Withdrawal is refused with a toast when the bag is full; otherwise the item
                // leaves the cart, its price and typed text are cleared, it returns to the bag and
                // the save is written.
                if (Save.BagCount >= Save.bagSize) { Toast("Mochila cheia", "abra espaço na mochila primeiro", C("")); Sfx.Play(Snd.Beep, 0.6f, 0.6f); }
                else
                {
                    Save.cart.Remove(toInvR);
                    SetPrice(toInvR.uid, 0); priceText.Remove(toInvR.uid);
                    Save.items.Add(toInvR);
                    Sfx.Play(Snd.Click, 0.6f, 1.15f);
                    WorldSave.Save();
                }
            }
            // The tooltip is drawn only on Repaint, and hoverItem is cleared on every call so a
            // stale hover never persists.
            if (hoverItem != null && Event.current.type == EventType.Repaint)
                DrawItemHover(hoverItem);
            hoverItem = null;
        }

        // Loja de outro: igual ao mercado do patrono, com o nome do vendedor e
        // compra feita por relay direto ao carrinho dele.
        void DrawShopView()
        {
            Color ac = C("");
            Rect panel = new Rect(Gui.W / 2f - 520, 120, 1040, 780);
            Gui.Box(panel, new Color(0.06f, 0.05f, 0.09f, 0.97f), ac);
            Gui.TextFit(new Rect(panel.x + 30, panel.y + FarCell, TerrSubR, CorruptCrossL), (shopViewName ?? "").ToUpperInvariant(), ExploreCell, ac, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(panel.x + 30, panel.y + 60, 700, SvmFogCell), "Mercador: " + RemoteName(shopViewOf), 16, new Color(1, 1, 1, 0.65f));
            Gui.Gold(new Rect(panel.xMax - LumberRegrow, panel.y + SvmFogCell, 200, 30), Save.gold, 20, TextAnchor.UpperRight);
            // Closing returns at once, so nothing else in the panel is drawn that frame.
            if (Gui.Button(new Rect(panel.xMax - TravHubR, panel.y + AltarTopR, HeroRaidDrop, CorruptCrossL), "FECHAR", Gui.PanelLight, PEmber, false)) { showShopView = false; return; }
            Rect list = new Rect(panel.x + SvmFogCell, panel.y + 100, panel.width - 48, panel.height - 124);
            // The loading text appears only until the first items arrive; after that the list is
            // shown even if loading continues.
            if (shopViewLoading && shopViewItems.Count == 0)
            { Gui.Text(list, "carregando a loja...", PEmber, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter); return; }
            if (shopViewItems.Count == 0)
            { Gui.Text(list, "Nada à venda agora.", PEmber, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter); return; }
            float rowH = ExploreRadius;
            Rect content = new Rect(0, 0, list.width - GalHoldZ1, shopViewItems.Count * rowH);
            shopViewScroll = GUI.BeginScrollView(list, shopViewScroll, content);
            Event e = Event.current;
            Item viewHov = null;
            for (int i = 0; i < shopViewItems.Count; i++)
            {
                Item it = shopViewItems[i];
                // shopViewPrices is read by the same index as shopViewItems.
                int price = shopViewPrices[i];
                Rect row = new Rect(4, i * rowH, content.width - 8, rowH - 8);
                bool hover = row.Contains(e.mousePosition);
                if (hover) viewHov = it;
                Gui.RoundRect(row, new Color(1, 1, 1, hover ? 0.1f : 0.05f), 10);
                ItemIcons.Slot(new Rect(row.x + 8, row.y + 4, row.height - 8, row.height - 8), it);
                float tx = row.x + row.height + 12;
                Gui.TextFit(new Rect(tx, row.y + 6, row.width - CorruptRunTime, 28), it.name, PEmber, it.RarityColor);
                Gui.Text(new Rect(tx, row.y + TrSpeed, row.width - CorruptRunTime, 22), it.TypeName + " · " + RarityInfo.Name(it.rarity) + " · nível "
                    + it.level + (it.IsEquipment ? "  ·  poder " + it.Score.ToString("N0") : ""), PHay, new Color(1, 1, 1, 0.55f));
                Gui.Gold(new Rect(row.xMax - 380, row.y + AltarTopR, TreeGuideArtS, 28), price, PEmber, TextAnchor.UpperRight);
                // ok only chooses the button color; a click re-checks each condition and reports
                // the first failing one.
                bool ok = Save.gold >= price && Save.BagCount < Save.bagSize && Time.unscaledTime > shopBuyPendingT;
                if (Gui.Button(new Rect(row.xMax - 170, row.y + 10, HeroRaidDrop, CorruptCrossL), "Comprar", ok ? Color.Lerp(ac, Color.black, 0.4f) : Gui.PanelLight, PCrystal, false))
                {
                    if (Save.gold < price) Toast("Ygras insuficientes", price.ToString("N0") + " Ygras", C(""));
                    else if (Save.BagCount >= Save.bagSize) Toast("Mochila cheia", "abra espaço primeiro", C(""));
                    else if (Time.unscaledTime > shopBuyPendingT)
                    {
                        int uid = it.uid, pr = price;
                        // For example, a purchase sent at time 10 blocks further purchases until
                        // after 14.
                        shopBuyPendingT = Time.unscaledTime + 4f;          // anti double-tap
                        // uid and price are copied into locals that the writer lambda captures,
                        // and the request goes to the seller shopViewOf; gold and bag are not
                        // changed here.
                        WorldNet.I?.SendRelay(shopViewOf, Pack(SvFarHalf,
                            w => { w.Write(uid); w.Write(pr); }));
                        Sfx.Play(Snd.Click, 0.5f, 1.2f);
                    }
                }
            }
            GUI.EndScrollView();
            if (viewHov != null && e.type == EventType.Repaint) DrawItemHover(viewHov);
        }

        // ================ avisos de loja (placas no mundo) ====================
        // Loja fechada não avisa: ninguém compra, então o sinal só entulha o mundo.
        void DrawShopSigns()
        {
            if (cam == null || player == null) return;
            // The player's own sign appears only while the shop is open, using "Loja de " plus the
            // character name when no shop name is set.
            if (shopOpen) ShopSign(player.transform.position, string.IsNullOrEmpty(Save.shopName) ? "Loja de " + Save.charName : Save.shopName, false);
            foreach (var kv in remoteCarts)
            {
                RemoteCart c = kv.Value;
                Fighter f = RemoteFighter(kv.Key);
                // A remote sign requires a live fighter whose cart is both on and open.
                if (f == null || !f.IsAlive || !c.on || !c.open) continue;
                // 900 is 30 squared, so only shops within 30 units of the player get a sign.
                if ((f.transform.position - player.transform.position).sqrMagnitude > 900f) continue;
                ShopSign(f.transform.position, string.IsNullOrEmpty(c.name) ? "Loja de " + RemoteName(kv.Key) : c.name, kv.Key == nearShop);
            }
            if (nearShop != 0 && !InputLocked)
                DrawHint("Y  ver a loja de " + RemoteName(nearShop));
        }

        void ShopSign(Vector3 world, string name, bool near)
        {
            Vector3 s = cam.WorldToScreenPoint(world + Vector3.up * 2.4f);
            // Points behind the camera have negative z and are skipped.
            if (s.z < 0) return;
            // Screen coordinates are divided by Gui.Scale, and Y is flipped because screen Y grows
            // upward while GUI Y grows downward; the sign is then lifted 46 units.
            float x = s.x / Gui.Scale, y = (Screen.height - s.y) / Gui.Scale - 46;
            bool old = Loc.Suspend; Color txt = C("");
            // The board bobs up and down by 2 units along a sine wave.
            float bob = Mathf.Sin(Time.time * 2.4f) * 2f;
            // Width grows with the name length and is clamped to 170..340.
            float w = Mathf.Clamp(name.Length * 8.4f + EgAnimR, 170, 340), h = 50;
            Rect r = new Rect(x - w / 2, y - h - 10 + bob, w, h);
            // sombra, moldura e placa clara por dentro.
            Gui.RoundRect(new Rect(r.x + 2, r.y + 4, r.width, r.height), new Color(0, 0, 0, 0.35f), TunnelCeil);
            Gui.RoundRect(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), near ? Gui.Accent : txt, 15);
            Gui.RoundRect(r, new Color(1f, 0.97f, 0.9f, 0.97f), 13);
            // setinha na base apontando pra baixo.
            for (int k = 0; k < 6; k++)
            {
                // Six strips, each 2.4 narrower and 1.6 lower than the one before, form the
                // pointer; the first uses the board color so it blends into the board.
                float sz = TunnelCeil - k * 2.4f;
                Gui.Rect(new Rect(x - sz / 2, r.yMax + k * 1.6f, sz, 2), k == 0 ? new Color(1f, 0.97f, 0.9f, 0.97f) : (near ? Gui.Accent : txt));
            }
            Rect disc = new Rect(r.x + 8, r.y + 8, TrSpeed, TrSpeed);
            Gui.RoundRect(disc, new Color(0.95f, 0.62f, 0.12f), 9);
            MapIcons.Glyph(new Rect(disc.x + 7, disc.y + 7, GalHoldZ1, GalHoldZ1), "bag", Color.white);
            Gui.Text(new Rect(r.x + 48, r.y + 5, r.width - 54, GalHoldZ1), "LOJA ABERTA", 14, new Color(0.75f, 0.4f, 0.05f), TextAnchor.MiddleLeft);
            // Loc.Suspend is switched on only around the shop name and then restored to its
            // previous value.
            Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 48, r.y + SvmFogCell, r.width - 56, 22), name, 15, new Color(0.18f, 0.12f, 0.08f), TextAnchor.MiddleLeft);
            Loc.Suspend = old;
        }

        // Estilos de carrinho do mercador: os liberados podem ser escolhidos com um clique.
        float DrawCollCarts(float y, float w)
        {
            // For non-merchants nothing is drawn and y is returned unchanged.
            if (!IsMerchant) return y;
            int owned = 0;
            for (int i = 0; i < CartStyleNames.Length; i++)
                if (CartStyleOwned(i)) owned++;
            y = CollHeader(y, w, "CARRINHOS DO MERCADOR", owned + "/" + CartStyleNames.Length + "  •  clique para usar", C(""));
            float cw = (w - 12) / 3f, ch = 64;
            for (int i = 0; i < CartStyleNames.Length; i++)
            {
                // Tiles fill a three-column grid; for example, i = 4 lands in column 1 of row 1.
                Rect r = new Rect(i % 3 * (cw + 6), y + i / 3 * (ch + 8), cw, ch);
                bool has = CartStyleOwned(i);
                bool cur = Save.cartStyle == i;
                Color col = CartRig.StyleColor(i);
                Gui.RoundRect(r, has ? new Color(col.r * AltarStepRise, col.g * AltarStepRise, col.b * AltarStepRise, 0.95f) : new Color(1, 1, 1, 0.04f), 10);
                Gui.RoundFrame(r, cur ? Gui.Accent : new Color(col.r, col.g, col.b, has ? 0.8f : 0.2f), cur ? 2.5f : 1.5f, 10);
                Gui.TextFit(new Rect(r.x + 12, r.y + 6, cw - SvmFogCell, 26), CartStyleNames[i], 15, has ? Color.white : new Color(1, 1, 1, 0.35f), TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(r.x + 12, r.y + 32, cw - SvmFogCell, 22), cur ? "em uso" : has ? "liberado" : CartStyleReq[i], 12,
                    cur ? Gui.Accent : new Color(1, 1, 1, 0.5f), TextAnchor.MiddleLeft);
                // An invisible button over the tile makes only owned, unselected styles clickable.
                if (has && !cur && GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    Save.cartStyle = i;
                    cartNetT = 0;
                    WorldSave.Save();
                    Sfx.Play(Snd.Click, 0.5f, 1.2f);
                }
            }
            // The row count rounds up, so 7 styles take (7 + 2) / 3 = 3 rows.
            return y + (CartStyleNames.Length + 2) / 3 * (ch + 8) + TunnelCeil;
        }

    }
}
