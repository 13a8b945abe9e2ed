/*
 * Runs the merchant cart: the player buys it for gold from level 10, it then follows the player,
 * and it can be stocked, priced and opened as a shop that nearby players can buy from. The Save
 * fields hold the cart contents, a price table and the sales counters. shopOpen and cartNetT are
 * shared by the per-frame UpdateMerchant, the network handlers and the cart panel, and setting
 * cartNetT to 0 forces an immediate rebroadcast of the cart state. Cart state goes out as a
 * periodic broadcast, while viewing and buying use relays: the buyer sends 74, the seller answers
 * 75 with the priced items, a buy request arrives as 76, and the seller confirms or refuses with
 * 77, after which the buyer asks for the list again. remoteCarts keeps one entry per broadcasting
 * player and is pruned after 30 seconds of silence.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // Carrinho do Mercador: o próprio jogador compra um carrinho e vende.
    // Ele segue o dono, tem visuais liberados pelas vendas, guarda itens num
    // espaço com limite próprio, e quem chega perto aperta Y para ver a loja e
    // comprar. O dono puxa e guarda o carrinho com Z.
    //
    // A loja é manual: a aba Carrinho tem o catálogo próprio (itens separados
    // com preço) e o botão ABRIR LOJA.
    public partial class WorldMode
    {
        // ------------------------------------------------------------
        // DIÁLOGO DO MERCADOR (habilidade do carrinho)
        // ------------------------------------------------------------

        // Entrada do menu de diálogo. "reopen" volta para o menu anterior (Voltar).
        void CartInfoDialog(System.Action reopen)
        {
            // The dialog is rebuilt on every call, so the gold amount and the learned state in the
            // text are read fresh each time it opens.
            Dialog d = new Dialog { title = "Carrinho do Mercador  -  habilidade de comércio", color = Gui.Accent };
            // The last part of the text depends on cartLearned: a confirmation once learned,
            // otherwise the price, the level 10 requirement and the player's current gold.
            d.text = "Ganha um <b>carrinho</b> que te segue (customizável nas Coleções), com espaço próprio para guardar itens.\n" +
                     "Na aba <b>Carrinho</b> do inventário você põe preço nos itens e <b>abre a sua loja</b>: venda parado na cidade ou andando por aí, sem taxa.\n" +
                     "<b>Z</b> puxa e guarda o carrinho.\n<color=#c8d0e0>Quem chega perto do seu carrinho aperta Y para ver a loja e comprar.</color>\n\n" +
                     (Save.cartLearned ? "<color=#8aff9a>Você já sabe usar o carrinho.</color>"
                      : "Custa <b>" + CartPrice.ToString("N0") + " Ygras</b>  •  a partir do nível 10.  Você tem " + Save.gold.ToString("N0") + " Ygras.");
            // The learn option is offered only while the cart is unlearned. LearnCart closes this
            // dialog on success, but a failed check only shows a toast and leaves the dialog up.
            if (!Save.cartLearned) d.Add("Aprender (" + CartPrice.ToString("N0") + " Ygras)", () => LearnCart(reopen));
            // Back returns to the caller's menu when one was passed, and otherwise just closes.
            d.Add("Voltar", () => { if (reopen != null) reopen(); else Close(); });
            dialog = d;
        }

        void LearnCart(System.Action reopen)
        {
            // Guards against buying twice, for example from a dialog button that was built before
            // the purchase.
            if (Save.cartLearned) return;
            // Checks run in order, level first and then gold, and the first failing check shows
            // its toast with nothing spent. A level 12 player holding less than CartPrice gets the
            // missing-gold toast.
            if (Save.level < 10)
            {
                Toast("Ainda não", "o carrinho libera no nível 10", Gui.Accent);
                return;
            }
            if (Save.gold < CartPrice)
            {
                Toast("Faltam Ygras", "o carrinho custa " + CartPrice.ToString("N0") + " Ygras", Gui.Accent);
                return;
            }
            // Gold, the learned flag and cartOn change together and are saved once, so the cart
            // appears following the player on the next UpdateMerchant.
            Save.gold -= CartPrice;
            Save.cartLearned = true;
            Save.cartOn = true;             // já sai te seguindo
            // Resetting the timer makes the next UpdateMerchant broadcast the new cart at once
            // instead of waiting up to 15 seconds.
            cartNetT = 0f;
            WorldSave.Save();
            dialog = null;
            // The ring and burst effects play only if a player body exists, but the sound and
            // banner play either way.
            if (player)
            {
                Vector3 p = player.transform.position;
                Fx.Ring(p, 0.4f, Gui.Accent, 48, 9f, 0.25f, 0.25f, 0.7f);
                Fx.Burst(p + Vector3.up, Gui.Accent, 16, 4f, 0.12f, 0.7f);
            }
            Sfx.Play(Snd.Loot, 0.7f, 1.1f);
            // O aviso mostra o atalho da habilidade (Z) para o jogador não
            // precisar descobrir no escuro: o carrinho agora SAI TE SEGUINDO.
            Fx.Banner("CARRINHO DO MERCADOR", "Z puxa e guarda o carrinho  •  aba Carrinho no inventário para abrir a loja", Gui.Accent, 3.4f);
        }

        // True se "s" é um estilo de carrinho que este jogador já pode usar.
        bool CartStyleOwned(int s)
        {
            // A GM has every style unlocked regardless of sales.
            if (WorldNet.IsGM) return true;
            // Styles 1, 2 and 4 unlock by number of items sold (20, 100, 300) and style 3 by total
            // Ygras earned (50000). A player with 150 sales and 10000 Ygras earned owns styles 0,
            // 1 and 2 but not 3 or 4.
            switch (s)
            {
                case 0: return true;                        // o padrão
                case 1: return Save.merchSold >= 20;
                case 2: return Save.merchSold >= 100;
                case 3: return Save.merchGold >= 50000;
                case 4: return Save.merchSold >= 300;
            }
            // Any index outside 0 to 4 counts as locked.
            return false;
        }

        /// <summary>
        /// cartPriceUid and cartPriceGold are parallel lists where the same index holds an item's
        /// uid and its price. A missing uid returns 0, which the rest of the code treats as not for
        /// sale.
        /// </summary>
        int PriceOf(int uid)
        {
            int i = Save.cartPriceUid.IndexOf(uid);
            return i >= 0 ? Save.cartPriceGold[i] : 0;
        }

        /// <summary>
        /// A price of zero or less removes the entry from both lists at the same index, keeping
        /// them aligned. A positive price overwrites an existing entry or appends a new pair, so
        /// SetPrice(7, 150) then SetPrice(7, 0) leaves no trace of uid 7.
        /// </summary>
        void SetPrice(int uid, int gold)
        {
            int i = Save.cartPriceUid.IndexOf(uid);
            if (gold <= 0)
            {
                if (i >= 0) { Save.cartPriceUid.RemoveAt(i); Save.cartPriceGold.RemoveAt(i); }
                return;
            }
            if (i >= 0) Save.cartPriceGold[i] = gold;
            else { Save.cartPriceUid.Add(uid); Save.cartPriceGold.Add(gold); }
        }

        // Pode existir um carrinho aparecendo do lado do corpo?
        bool CartAllowed(Fighter f)
        {
            // No cart is shown beside a missing, dead, mounted, flying, swimming or diving
            // fighter, or one whose object is inactive in the hierarchy.
            if (!f || !f.IsAlive || f.mounted || f.flying || f.swimming || f.diving) return false;
            return f.gameObject.activeInHierarchy;
        }

        // Mostra o seu carrinho e os dos outros, e acha a loja aberta mais perto.
        // O dono puxa e guarda o carrinho com Z.
        void UpdateMerchant(float dt)
        {
            // Nothing runs, including remote cart pruning, while there is no local player.
            if (!player) return;
            // Saves from before the cart existed load with a null list, so it is replaced before
            // anything iterates it.
            if (Save.cart == null) Save.cart = new List<Item>();     // saves antigos
            // The local cart is visible only for a merchant with the cart pulled out, outside
            // dungeons, raids, boats and riding, and while CartAllowed accepts the player.
            bool show = IsMerchant && Save.cartOn && !inDungeon && !inRaid
                        && !onBoat && !Riding && CartAllowed(player);
            // Nenhum carrinho em masmorra, raide, barco ou montaria.
            if (show)
            {
                // The rig is rebuilt when it is missing or its style no longer matches
                // Save.cartStyle, which is how a style change in the picker takes effect.
                if (!myCart || myCart.style != Save.cartStyle)
                {
                    if (myCart) Destroy(myCart.gameObject);
                    myCart = CartRig.Create(root, player, Save.cartStyle);
                }
            }
            else if (myCart) { Destroy(myCart.gameObject); myCart = null; }
            // The rig's open flag mirrors shopOpen every frame.
            if (myCart) myCart.open = shopOpen;
            // If the merchant ability is lost while the shop is open, the shop is closed here.
            if (shopOpen && !IsMerchant) shopOpen = false;           // perdeu a habilidade
            // Republica de 5 em 5s (15s com o carrinho guardado): quem ACABOU
            // de entrar continua vendo o carrinho.
            if (WorldNet.Online && WorldNet.I != null && Time.unscaledTime > cartNetT)
            {
                // At time 100, a visible cart next broadcasts after 105 and a stowed one after
                // 115. Anything that sets cartNetT to 0 makes the condition true on the next
                // frame.
                cartNetT = Time.unscaledTime + (show ? 5f : 15f);
                ShareCart();
            }

            // os carrinhos dos outros: some quem saiu ou não publica há 30s
            nearShop = 0; float best = 4.5f;
            // Stale ids are collected and removed after the loop, because removing from a
            // dictionary during foreach throws. The list is only allocated if something is stale.
            List<uint> gone = null;
            foreach (var kv in remoteCarts)
            {
                RemoteCart rc = kv.Value;
                Fighter o = RemoteFighter(kv.Key);
                // An entry is dropped when its fighter cannot be found or when more than 30
                // seconds have passed since OnCartBroadcast last refreshed seen.
                if (!o || Time.unscaledTime - rc.seen > 30f) { (gone ?? (gone = new List<uint>())).Add(kv.Key); continue; }
                bool want = rc.on && CartAllowed(o);
                // The remote rig is rebuilt if it is missing, if the fighter object changed (the
                // rig stays bound to rc.f), or if the broadcast style changed.
                if (want && (!rc.rig || rc.f != o || rc.rig.style != rc.style))
                {
                    if (rc.rig) Destroy(rc.rig.gameObject);
                    rc.rig = CartRig.Create(root, o, rc.style);
                    rc.f = o;
                }
                else if (!want && rc.rig) { Destroy(rc.rig.gameObject); rc.rig = null; }
                if (rc.rig) rc.rig.open = rc.open;
                // Only open shops compete for the Y key, and best starts at 4.5, so a shop must be
                // closer than that to count.
                if (rc.on && rc.open)        // loja aberta: a mais perto vira a vitrine do Y
                {
                    // The distance is measured to the rig, or to the owner when there is no rig,
                    // and the smaller of that and the owner distance is kept. A rig at 3.0 with
                    // the owner at 5.0 gives 3.0, which beats 4.5 and becomes nearShop.
                    float d = Combat.Flat(player.transform.position - (rc.rig ? rc.rig.transform.position : o.transform.position)).magnitude;
                    float d2 = Combat.Flat(player.transform.position - o.transform.position).magnitude;
                    d = Mathf.Min(d, d2);
                    if (d < best) { best = d; nearShop = kv.Key; }
                }
            }
            // The rig of each stale entry is destroyed before the entry is removed, so no orphaned
            // cart objects stay in the scene.
            if (gone != null)
                foreach (uint id in gone)
                {
                    if (remoteCarts[id].rig) Destroy(remoteCarts[id].rig.gameObject);
                    remoteCarts.Remove(id);
                }
            // Y opens the nearest open shop found this frame, but only while input is not locked.
            if (nearShop != 0 && !InputLocked && InputUtil.KeyDown(AVKey.Y))
                OpenShopView(nearShop);
            // o carrinho do dono sumiu: fecha a vitrine
            if (showShopView && !remoteCarts.ContainsKey(shopViewOf)) showShopView = false;
        }

        // ---- rede da loja -------------------------------------------------

        void ShareCart()
        {
            // Offline this does nothing, so no state is sent.
            if (!WorldNet.Online || WorldNet.I == null) return;
            // The shop is advertised as open only if the cart is also on, so remote players never
            // see an open shop without a visible cart.
            bool on = IsMerchant && Save.cartOn;
            int st = Save.cartStyle;
            bool op = shopOpen && on;
            string nm = Save.shopName ?? "";
            // The field order is on, style as a byte, open, then name, and it must match the reads
            // in OnCartBroadcast exactly.
            WorldNet.I.SendBroadcast(Pack(68, w => { w.Write(on); w.Write((byte)st); w.Write(op); w.Write(nm); }));
        }

        void OnCartBroadcast(uint from, BinaryReader r)
        {
            RemoteCart rc;
            // The first broadcast from a player creates the entry, and UpdateMerchant builds its
            // rig on a later frame.
            if (!remoteCarts.TryGetValue(from, out rc))
            {
                rc = new RemoteCart();
                remoteCarts[from] = rc;
            }
            rc.on = r.ReadBoolean();
            // The style is clamped into the range of CartStyleNames so it can always index the
            // names: with five names, a received 9 becomes 4.
            rc.style = Mathf.Clamp(r.ReadByte(), 0, CartStyleNames.Length - 1);
            rc.open = r.ReadBoolean();
            rc.name = r.ReadString();
            // Refreshing seen is what keeps the entry alive past UpdateMerchant's 30 second
            // cutoff.
            rc.seen = Time.unscaledTime;
            // fechou a loja com a vitrine aberta: fecha a vitrine
            if (!rc.open && showShopView && shopViewOf == from)
            {
                showShopView = false;
                Toast("Loja fechada", RemoteName(from) + " fechou a loja", Gui.Accent);
            }
        }

        void OpenShopView(uint id)
        {
            // The view opens empty in a loading state, and the lists stay empty until the 75 reply
            // fills them.
            shopViewOf = id; showShopView = true; shopViewLoading = true;
            shopViewItems.Clear(); shopViewPrices.Clear();
            // The name is taken from the last broadcast if there is one, and otherwise falls back
            // to "Loja de" plus the player name. The reply overwrites it.
            shopViewName = (remoteCarts.TryGetValue(id, out RemoteCart rc) && !string.IsNullOrEmpty(rc.name))
                           ? rc.name : "Loja de " + RemoteName(id);
            // The request carries no payload, and the seller answers only if their shop is still
            // open.
            WorldNet.I?.SendRelay(id, Pack(74, null));
            Sfx.Play(Snd.Coin, 0.5f, 1.2f);
        }

        // os dois lados da troca de mensagens da loja
        void OnShopRelay(uint from, byte kind, BinaryReader r)
        {
            switch (kind)
            {
                case 74:    // o comprador quer ver a loja
                    {
                        // No reply is sent, so the buyer's view stays in its loading state.
                        if (!shopOpen) return;      // fechou entre o clique e a chegada
                        ShopPack pk = new ShopPack();
                        // Only cart items with a positive price go into the pack, and items and
                        // prices are added at matching indexes.
                        foreach (Item it in Save.cart)
                        {
                            int pr = PriceOf(it.uid);
                            if (pr > 0) { pk.items.Add(it); pk.prices.Add(pr); }
                        }
                        // The item list travels as a JsonUtility string inside the relay, after
                        // the shop name.
                        string json = JsonUtility.ToJson(pk);
                        string nm = string.IsNullOrEmpty(Save.shopName) ? "Loja de " + Save.charName : Save.shopName;
                        WorldNet.I?.SendRelay(from, Pack(75, w => { w.Write(nm); w.Write(json); }));
                        break;
                    }
                case 75:    // a resposta chegou
                    {
                        // A reply is ignored, without reading it, when the view is closed or was
                        // switched to another seller.
                        if (!showShopView || from != shopViewOf) break;
                        shopViewName = r.ReadString();
                        ShopPack pk = JsonUtility.FromJson<ShopPack>(r.ReadString());
                        shopViewItems.Clear(); shopViewPrices.Clear();
                        // Pairs are copied only up to the shorter list, and a pack that fails to
                        // parse leaves the view empty.
                        if (pk != null)
                            for (int i = 0; i < pk.items.Count && i < pk.prices.Count; i++)
                            { shopViewItems.Add(pk.items[i]); shopViewPrices.Add(pk.prices[i]); }
                        shopViewLoading = false;
                        break;
                    }
                case 76:    // alguém quer COMPRAR um item desta loja
                    {
                        // The request carries the item uid and the price the buyer saw.
                        int uid = r.ReadInt32(), gold = r.ReadInt32();
                        string err = null;
                        Item it = null;
                        // The cart is scanned by uid, and if uids repeat the last match wins.
                        foreach (Item x in Save.cart) if (x.uid == uid) it = x;
                        // Refusals are checked in order: shop closed, item gone, then price
                        // mismatch. An item now priced 500 that the buyer saw at 400 is refused
                        // with the price-changed message, and so is any price of zero or less.
                        if (!shopOpen) err = "A loja fechou";
                        else if (it == null) err = "Esse item já foi vendido";
                        else if (PriceOf(uid) != gold || gold <= 0) err = "O preço mudou";
                        // A refusal replies false plus the reason, and nothing changes on the
                        // seller's side.
                        if (err != null) { string e = err; WorldNet.I?.SendRelay(from, Pack(77, w => { w.Write(false); w.Write(e); })); break; }
                        // passou: o item SAI da loja e o ouro vem agora
                        Save.cart.Remove(it);
                        SetPrice(uid, 0);
                        Save.gold += gold;
                        Save.merchSold++;
                        Save.merchGold += gold;
                        // A success reply carries the sold item and the price as a one-entry
                        // ShopPack, so the buyer can match it against its view.
                        ShopPack pk = new ShopPack(); pk.items.Add(it); pk.prices.Add(gold);
                        string json = JsonUtility.ToJson(pk);
                        WorldNet.I?.SendRelay(from, Pack(77, w => { w.Write(true); w.Write(json); }));
                        AddChat("Loja", RemoteName(from) + " comprou " + it.name + " por " + gold.ToString("N0") + " Ygras!", Gui.Accent);
                        Toast("Venda!", it.name + "  +" + gold.ToString("N0") + " Ygras", Gui.Accent);
                        Sfx.Play(Snd.Coin, 0.8f, 1.1f);
                        if (player) Fx.Burst(player.transform.position + Vector3.up * 1.6f, Gui.Accent, 14, 4f, 0.1f, 0.7f, 6f);
                        // The sale is saved locally at once and also flushed to the server when
                        // online.
                        WorldSave.Save();
                        if (WorldNet.Online) WorldNet.I.FlushSave();
                        break;
                    }
                case 77:    // resposta do vendedor
                    {
                        // Whatever the outcome, the pending purchase timer is cleared, and if the
                        // view is still shown it reloads with a new 74 request.
                        shopBuyPendingT = 0f;
                        if (!r.ReadBoolean())
                        { Toast("Não deu para comprar", r.ReadString(), Gui.Accent); Sfx.Play(Snd.Beep, 0.6f, 0.7f); }
                        else
                        {
                            ShopPack pk = JsonUtility.FromJson<ShopPack>(r.ReadString());
                            // só vale um item que está na vitrine desta loja, pelo preço mostrado
                            int idx = -1;
                            // The item is accepted only from the shop being viewed, and only if
                            // its uid and price match an entry in the view. A reply for uid 42 at
                            // 300 when the view lists uid 42 at 300 is taken; if the view showed
                            // 250, nothing is added.
                            if (from == shopViewOf && pk != null && pk.items.Count > 0 && pk.items[0] != null && pk.prices.Count > 0)
                                for (int i = 0; i < shopViewItems.Count && i < shopViewPrices.Count; i++)
                                    if (shopViewItems[i] != null && shopViewItems[i].uid == pk.items[0].uid
                                        && shopViewPrices[i] > 0 && pk.prices[0] == shopViewPrices[i]) { idx = i; break; }
                            if (idx >= 0)
                            {
                                Item it = pk.items[0];
                                int gold = shopViewPrices[idx];
                                shopViewItems.RemoveAt(idx); shopViewPrices.RemoveAt(idx);
                                // The bought item arrives with an empty rune list, and the shown
                                // price is deducted with a floor of zero.
                                it.runes = new List<int>();
                                Save.gold = Mathf.Max(0, Save.gold - gold);
                                Save.AddItem(it);
                                UnlockIfNew(it);
                                Toast("Comprado!", it.name + "  -" + gold.ToString("N0") + " Ygras", Gui.Accent);
                                Sfx.Play(Snd.Loot, 0.8f, 1.1f);
                                WorldSave.Save();
                                if (WorldNet.Online) WorldNet.I.FlushSave();
                            }
                        }
                        // recarrega a vitrine (alguém pode ter comprado enquanto isso)
                        if (showShopView) { shopViewLoading = true; WorldNet.I?.SendRelay(shopViewOf, Pack(74, null)); }
                        break;
                    }
            }
        }

        // Z: puxa ou guarda o carrinho.
        void ToggleCart()
        {
            // Ainda não é Mercador: mostra onde aprender.
            if (!IsMerchant)
            {
                // A non-merchant gets only a floating hint and no state changes.
                if (player)
                    Fx.Text("Z: carrinho do Mercador  •  aprenda com o guardião do armazém",
                        player.transform.position + Vector3.up * 2.6f, Gui.Electric, 0.85f, 1.4f);
                return;
            }
            // The cart cannot be stowed while the shop is open, because opening the shop requires
            // cartOn.
            if (shopOpen) { Toast("Loja aberta", "feche a loja antes de guardar o carrinho", new Color(1f, 0.82f, 0.35f)); return; }
            Save.cartOn = !Save.cartOn;
            // The toggle is saved, and the reset timer broadcasts the new on state right away.
            cartNetT = 0f;
            WorldSave.Save();
            Sfx.Play(Snd.Creak, 0.5f, Save.cartOn ? 1.1f : 0.9f);
            if (player) Fx.Text(Save.cartOn ? "Carrinho puxado" : "Carrinho guardado",
                player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.82f, 0.35f), 0.8f, 1f);
        }

        // ---- a aba CARRINHO (arrumar a loja) -------------------------------

        bool CartTyping { get { return showCart && GUIUtility.keyboardControl != 0; } }

        void OpenCartPanel()
        {
            showCart = true;
            // Opening the cart panel closes every other panel, so only this one draws.
            showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = showChar = showTree = showMap = false;
            // The name edit buffer starts from the saved name, and priceText is cleared on each
            // opening.
            shopNameText = Save.shopName ?? "";
            priceText.Clear();
            Sfx.Play(Snd.Loot, 0.5f, 1f);
        }

        void DrawCartPanel()
        {
            Color gold = Gui.Accent;
            // The panel is 1320 by 860 and centered horizontally on the GUI width.
            Rect pn = new Rect(Gui.W / 2f - 660f, 80f, 1320f, 860f);
            Gui.Box(pn, new Color(0.06f, 0.05f, 0.09f, 0.97f), gold);
            Gui.Text(new Rect(pn.x + 30f, pn.y + 16f, 600f, 44f), "CARRINHO DO MERCADOR", 34, gold, TextAnchor.UpperLeft, 2);
            bool open = shopOpen;
            Gui.Text(new Rect(pn.x + 30f, pn.y + 60f, 900f, 24f),
                open ? "Loja aberta: itens e preços travados. Quem chega perto compra direto e as Ygras vêm para você. Feche a loja para mudar."
                     : "Organize a loja antes de abrir: clique nos itens da mochila para pôr no carrinho e escreva o preço de cada um.",
                15, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft);
            // Closing saves and returns at once, so nothing else in the panel draws this frame.
            if (Gui.Button(new Rect(pn.xMax - 190f, pn.y + 18f, 160f, 44f), "FECHAR", Gui.PanelLight, 18, false))
            { showCart = false; WorldSave.Save(); return; }

            // topo da loja: nome e o abre/fecha
            Rect top = new Rect(pn.x + 30f, pn.y + 96f, pn.width - 60f, 64f);
            Gui.RoundRect(top, new Color(1f, 1f, 1f, 0.05f), 12f);
            Gui.Text(new Rect(top.x + 16f, top.y + 18f, 130f, 28f), "Nome da loja", 16, Color.white, TextAnchor.UpperLeft);
            // While the shop is open, the field is replaced by a read-only label, so nm equals
            // shopNameText and the name cannot change.
            string nm = open ? shopNameText : Gui.Field(new Rect(top.x + 140f, top.y + 12f, 360f, 40f), shopNameText ?? "", 28, false, "ShopName");
            if (open) Gui.TextFit(new Rect(top.x + 150f, top.y + 12f, 350f, 40f),
                               string.IsNullOrEmpty(Save.shopName) ? "Loja de " + Save.charName : Save.shopName,
                               18, gold, TextAnchor.MiddleLeft, 1);
            // Each edit writes straight to Save.shopName and forces a rebroadcast so others see
            // the new name.
            if (nm != shopNameText) { shopNameText = nm; Save.shopName = nm; cartNetT = 0f; }
            bool on = Save.cartOn;
            // The pull and stow button is hidden while the shop is open, matching the refusal in
            // ToggleCart.
            if (!open && Gui.Button(new Rect(top.x + 520f, top.y + 10f, 230f, 44f), on ? "Guardar carrinho (Z)" : "Puxar carrinho (Z)",
                     Gui.PanelLight, 17, on)) ToggleCart();

            // At least one priced cart item is needed to open the shop, and the same count feeds
            // the status text.
            int priced = 0;
            foreach (Item it in Save.cart) if (PriceOf(it.uid) > 0) priced++;
            string why = priced == 0 ? "Ponha preço em algum item" : null;
            // Closing just clears shopOpen, while opening also forces cartOn and saves. Any click,
            // even a refused one, resets cartNetT.
            if (Gui.Button(new Rect(top.xMax - 300f, top.y + 8f, 290f, 48f), open ? "FECHAR LOJA" : "ABRIR LOJA",
                     open ? new Color(0.5f, 0.15f, 0.12f) : Color.Lerp(gold, Color.black, 0.4f), 20, open))
            {
                if (open) { shopOpen = false; Sfx.Play(Snd.Click, 0.6f, 0.8f); }
                else if (why != null) { Toast("Loja", why, Gui.Accent); Sfx.Play(Snd.Beep, 0.6f, 0.7f); }
                else
                {
                    shopOpen = true;
                    Save.cartOn = true;         // precisa estar à vista
                    WorldSave.Save();
                    Sfx.Play(Snd.Coin, 0.7f, 1.2f);
                    Toast("Loja aberta!", "quem chegar perto aperta Y para comprar", gold);
                }
                cartNetT = 0f;
            }
            Gui.Text(new Rect(top.x + 760f, top.y + 20f, 240f, 24f),
                     shopOpen ? "● aberta  ·  " + priced + " à venda" : priced + " itens com preço",
                     15, shopOpen ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 1f, 1f, 0.55f), TextAnchor.UpperLeft);

            // duas colunas: a mochila (daqui dá pra pôr no carrinho) e o carrinho
            List<Item> bag = new List<Item>();
            // The bag column lists only non-null items that are not equipped, so gear being worn
            // cannot be moved into the cart.
            foreach (Item it in Save.items) if (it != null && !Save.IsEquipped(it)) bag.Add(it);
            float colW = (pn.width - 90f) / 2f;
            // Both columns share one height, which leaves room below them for the style picker and
            // the sales line.
            Rect left = new Rect(pn.x + 30f, top.yMax + 16f, colW, pn.yMax - top.yMax - 150f);
            Rect right = new Rect(left.xMax + 30f, left.y, colW, left.height);

            // StorageList returns true and outputs the clicked item in mov when the player picks
            // one from the bag.
            if (StorageList(left, "MOCHILA  " + bag.Count + "/" + Save.bagSize, bag, ref cartScrollL, out Item mov))
            {
                // Stocking is refused while the shop is open or once the cart count has reached
                // cartSize.
                if (open) { Toast("Loja aberta", "feche a loja para mudar os itens", Gui.Accent); Sfx.Play(Snd.Beep, 0.6f, 0.6f); }
                else if (Save.cart.Count >= Save.cartSize)
                { Toast("Carrinho cheio", "tire algo de lá primeiro", Gui.Accent); Sfx.Play(Snd.Beep, 0.6f, 0.6f); }
                else
                {
                    // Runes are released before the item leaves the bag, then the item is moved
                    // into the cart without a price, so it stays unsold until priced.
                    ReleaseRunes(mov, true);
                    Save.items.Remove(mov);
                    Save.cart.Add(mov);
                    Sfx.Play(Snd.Click, 0.6f, 0.9f);
                    WorldSave.Save();
                }
            }
            DrawCartList(right);
            // The style picker sits in a 68 pixel strip under the columns.
            DrawCartStylePicker(new Rect(pn.x + 30f, left.yMax + 12f, pn.width - 60f, 68f));
            Gui.Text(new Rect(pn.x + 30f, pn.yMax - 46f, pn.width - 60f, 26f),
                     "Vendas: " + Save.merchSold + " itens  ·  " + Save.merchGold.ToString("N0") + " Ygras ganhos",
                     15, new Color(1f, 0.85f, 0.5f, 0.75f), TextAnchor.UpperLeft);
        }
        // Estilos do CARRINHO
        void DrawCartStylePicker(Rect area)
        {
            Gui.RoundRect(area, new Color(1f, 1f, 1f, 0.04f), 12f);
            Gui.Text(new Rect(area.x + 16f, area.y + 6f, 220f, 24f), "VISUAL DO CARRINHO", 15, Gui.Accent, TextAnchor.MiddleLeft);
            Gui.Text(new Rect(area.x + 16f, area.y + 32f, 220f, 24f), shopOpen ? "feche a loja para trocar" : "clique para trocar",
                     12, new Color(1f, 1f, 1f, 0.5f), TextAnchor.MiddleLeft);
            int n = CartStyleNames.Length;
            // The tiles share the width left after a 230 pixel label area and a 10 pixel margin,
            // minus 8 pixel gaps. With an area 1260 wide and five styles: 1260 minus 240 is 1020,
            // minus 32 for the gaps is 988, so each tile is 197.6 wide.
            float bx = area.x + 230f, bw = (area.xMax - 10f - bx - (n - 1) * 8f) / n;
            Event ev = Event.current;
            string tip = null; Rect tipR = default;
            for (int p = 0; p < n; p++)
            {
                Rect r = new Rect(bx + p * (bw + 8f), area.y + 8f, bw, area.height - 16f);
                bool ok = CartStyleOwned(p);
                bool sel = Save.cartStyle == p;
                bool hov = r.Contains(ev.mousePosition);
                Color c = CartRig.StyleColor(p);
                // Owned styles fill with a darkened version of their color, and locked ones stay
                // nearly transparent. Hover brightens both.
                Gui.RoundRect(r, ok ? new Color(c.r * 0.25f, c.g * 0.25f, c.b * 0.25f, hov ? 1f : 0.9f) : new Color(1f, 1f, 1f, hov ? 0.07f : 0.03f), 10f);
                Gui.RoundFrame(r, sel ? Gui.Accent : new Color(c.r, c.g, c.b, ok ? (hov ? 1f : 0.7f) : 0.2f), sel ? 2.5f : 1.5f, 10f);
                Rect sw = new Rect(r.x + 10f, r.y + (r.height - 30f) / 2f, 30, 30f);
                Gui.RoundRect(sw, ok ? c : new Color(c.r, c.g, c.b, 0.25f), 8f);
                Gui.TextFit(new Rect(sw.xMax + 8f, r.y + 4f, r.width - 56f, 24f), CartStyleNames[p], 14, ok ? Color.white : new Color(1f, 1f, 1f, 0.4f), TextAnchor.MiddleLeft);
                Gui.TextFit(new Rect(sw.xMax + 8f, r.y + 26f, r.width - 56f, 20f), sel ? "em uso" : (ok ? "liberado" : "bloqueado"), 11,
                            sel ? Gui.Accent : new Color(1f, 1f, 1f, 0.5f), TextAnchor.MiddleLeft);
                // The tooltip is only recorded here and drawn after the loop, so it lands on top
                // of the later tiles.
                if (hov && !ok) { tip = CartStyleReq[p]; tipR = r; }
                // An invisible button over each tile catches the click.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    // A locked style shows its requirement as a toast, a click on the style in use
                    // does nothing, and a change is refused while the shop is open.
                    if (!ok) { Toast(CartStyleNames[p], CartStyleReq[p], Gui.Accent); Sfx.Play(Snd.Beep, 0.5f, 0.8f); }
                    else if (!sel)
                    {
                        if (shopOpen) { Toast("Loja aberta", "feche a loja para trocar o carrinho", Gui.Accent); Sfx.Play(Snd.Beep, 0.5f, 0.7f); }
                        else
                        {
                            // The new style is saved and rebroadcast, and UpdateMerchant rebuilds
                            // the rig on the next frame because the style no longer matches.
                            Save.cartStyle = p;
                            cartNetT = 0f;
                            WorldSave.Save();
                            Sfx.Play(Snd.Click, 0.5f, 1.2f);
                        }
                    }
                }
            }
            // The tooltip is drawn only on Repaint, sits 34 pixels above the hovered tile, and
            // widens past the tile when the text needs more room.
            if (tip != null && ev.type == EventType.Repaint)
            {
                Rect tr = new Rect(tipR.x, tipR.y - 34f, Mathf.Max(tipR.width, Titles.Width(tip, 13) + 24f), 28f);
                Gui.RoundRect(tr, new Color(0.05f, 0.04f, 0.08f, 0.95f), 8f);
                Gui.Text(tr, tip, 13, Color.white, TextAnchor.MiddleCenter);
            }
        }
    }
}
