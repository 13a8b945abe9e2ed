/*
 * Draws the world's windows in immediate-mode GUI, so each method runs on every GUI event and
 * rebuilds its layout from current state. The backpack can drag an armor piece onto its slot. The
 * recycle popup arms on a first click and recycles on a second. The quest log keeps one entry
 * selected. The shared store sends take and put requests over WorldNet.I.SendSocial. Trading with
 * another player sends relay messages built with Pack, and all of them share the trade fields:
 * OpenTrade resets them, any change to my offer drops the other side's lock and resends it, and
 * when both locks are set each client runs CompleteTrade on its own copy of the save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Janelas do mundo: a mochila (com o arrasto e a reciclagem em massa), o diário de missões,
    // o estoque compartilhado da guilda e a troca entre jogadores.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- troca (convite 10, aceite 11, recusa 12, oferta 13, trava 14, cancela 15) ----
        uint tradeWith;
        /// <summary>
        /// Gold taken from the partner's last offer message, read as a raw Int32; CompleteTrade
        /// clamps it to at least zero before adding it.
        /// </summary>
        int tradeTheirGold;
        /// <summary>
        /// Only when both locks are true does DrawTrade call CompleteTrade; a new offer from either
        /// side clears them.
        /// </summary>
        bool tradeLockMe, tradeLockThem;
        /// <summary>
        /// Offer, lock and cancel get names because they are read in OnTradeRelay's switch;
        /// request, accept and decline are written there as the literals 10, 11 and 12.
        /// </summary>
        const byte TradeOfferKind = 13, TradeLockKind = 14, TradeCancelKind = 15;

        /// <summary>
        /// BeginScrollView returns the new offset on each pass, so these fields carry the scroll
        /// position from one frame to the next.
        /// </summary>
        Vector2 questLogScroll;
        Vector2 storeScrollL, storeScrollR;

        // A mochila, protegida: um erro no desenho fecha a janela em vez de travar a interface.
        // Também termina o arrasto começado nos espaços (soltar numa peça de armadura a veste).
        void DrawInventory()
        {
            try { DrawInventoryBody(); }
            catch (Exception e)
            {
                // Unity throws ExitGUIException on purpose to leave the current GUI pass, so it
                // has to pass through instead of being taken for a drawing error.
                if (e is ExitGUIException) throw;
                BmLogErr("inventário", e);
                // Clearing the drag state here keeps the code below from running on a half-drawn
                // window.
                showInv = false; dragUid = 0; dragging = false;
                return;
            }
            // The rest only handles a pending drag, marked by a non-zero dragUid.
            if (dragUid == 0) return;
            Event ev = Event.current;
            Vector2 sp = GUIUtility.GUIToScreenPoint(ev.mousePosition);
            // 36 is 6 pixels squared: a press turns into a real drag only after the pointer has
            // moved more than 6 screen pixels from dragFrom, so a plain click never drags.
            if (!dragging && ev.type == EventType.MouseDrag && (sp - dragFrom).sqrMagnitude > 36f) dragging = true;
            Item it = Save.FindItem(dragUid);
            // The item is looked up again by uid on every pass; if it is gone, the drag is
            // dropped.
            if (it == null) { dragUid = 0; dragging = false; return; }
            // The 56×56 icon is offset by half its size so it stays centred on the pointer.
            if (dragging) ItemIcons.Slot(new Rect(ev.mousePosition.x - 28f, ev.mousePosition.y - 28f, 56f, 56f), it, true, false);
            if (ev.type == EventType.MouseUp)
            {
                // Weapons and runes are never dropped onto armor slots.
                if (dragging && it.type != ItemType.Weapon && it.type != ItemType.Rune)
                {
                    // The item type's numeric value minus one indexes armorRects; a type whose
                    // value is 3 maps to armorRects[2], and the bounds check skips any type
                    // outside the array.
                    int slot = (int)it.type - 1;
                    if (slot >= 0 && slot < armorRects.Length && armorRects[slot].Contains(ev.mousePosition)) RequestArmorEquip(it);
                }
                // Any mouse-up ends the drag, whether it equipped something or not.
                dragUid = 0; dragging = false;
            }
        }

        // Botão "Reciclar" sobre a mochila e o balão de filtros (tipo, grau, só piores).
        // Os cliques no balão chegam por recycleClick (a grade não os vê).
        void DrawRecycleMenu(List<Item> bag, Rect view)
        {
            Rect btn = RecycleButtonRect(view);
            // Opening or closing the popup disarms any pending confirmation.
            if (Gui.Button(btn, recycleOpen ? "Fechar reciclagem" : "Reciclar em massa", Gui.PanelLight, 15, recycleOpen))
            { recycleOpen = !recycleOpen; recycleConfirm = -1; Sfx.Play(Snd.Click, 0.5f, recycleOpen ? 1.15f : 0.9f); }
            if (!recycleOpen) return;
            Rect p = RecyclePopRect(view);
            Gui.GlassPanel(p, 14f);
            Gui.Text(new Rect(p.x + 14f, p.y + 8f, p.width - 28f, 22f), "RECICLAR  •  vira Pó de Runa, Ygras e minério", 14, Color.white, TextAnchor.UpperLeft, 1);
            // Chip index 0 ("Tudo") becomes recycleType -1 through hit - 1, and chip i becomes i -
            // 1; the grade chips map the same way onto recycleGrade.
            string[] types = { "Tudo", "Armas", "Cabeça", "Peito", "Pernas", "Costas", "Runas" };
            int hit = RecycleChips(new Rect(p.x + 12f, p.y + 36f, p.width - 24f, 30f), types, recycleType, i => i == 0 ? Color.white : Gui.Accent);
            // A negative hit means no chip was clicked; changing a filter disarms the confirmation
            // so it can't recycle a list the user has not seen.
            if (hit >= 0) { recycleType = hit - 1; recycleConfirm = -1; }
            string[] grades = new string[6];
            grades[0] = "Todos";
            // Only the first five rarity names get chips, so grades 0 to 4 can be filtered.
            for (int g = 0; g < 5; g++) grades[g + 1] = RarityInfo.Names[g];
            hit = RecycleChips(new Rect(p.x + 12f, p.y + 74f, p.width - 24f, 30f), grades, recycleGrade, i => i == 0 ? Color.white : RarityInfo.Colors[i - 1]);
            if (hit >= 0) { recycleGrade = hit - 1; recycleConfirm = -1; }
            List<Item> all = RecycleList(bag, false), weaker = RecycleList(bag, true);
            Rect bAll = new Rect(p.x + 12f, p.y + 120f, p.width - 24f, 40f);
            Rect bWeak = new Rect(p.x + 12f, p.y + 168f, p.width - 24f, 40f);
            // Draws a button and reports a click only when n > 0 and the click stored in
            // recycleClick lies inside it, so empty lists never fire.
            bool DoButton(Rect r, string label, int id, int n)
            {
                bool armed = recycleConfirm == id;
                Color c = armed ? new Color(1f, 0.45f, 0.4f) : Gui.Accent;
                Gui.RoundRect(r, new Color(c.r, c.g, c.b, n > 0 ? 0.2f : 0.06f), 12f);
                Gui.RoundFrame(r, new Color(c.r, c.g, c.b, n > 0 ? 0.9f : 0.3f), 1.4f, 12f);
                Gui.TextFit(r, armed ? "Confirmar: reciclar " + n + " itens" : label + "  (" + n + ")", 15, n > 0 ? Color.white : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                // The popup's clicks come from recycleClick and recycleClickPos, not from the
                // current event.
                return n > 0 && recycleClick && r.Contains(recycleClickPos);
            }
            int go = -1;
            if (DoButton(bAll, "Reciclar os filtrados", 0, all.Count)) go = 0;
            if (DoButton(bWeak, "Só os piores que o equipado", 1, weaker.Count)) go = 1;
            Gui.Text(new Rect(p.x + 14f, p.yMax - 40f, p.width - 28f, 30f), "equipados e divinos nunca entram  •  clique de novo para confirmar",
                12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            // Two-click confirmation: the first click on a button arms it (recycleConfirm = go)
            // and returns. A second click on the same button recycles. Clicking the other button
            // only re-arms that one.
            if (go < 0) return;
            if (recycleConfirm != go) { recycleConfirm = go; Sfx.Play(Snd.Click, 0.5f, 1.2f); return; }
            recycleConfirm = -1;
            // Recycles the list that was counted and shown on this pass.
            foreach (Item it in go == 0 ? all : weaker) SalvageItem(it);
        }

        // Diário de missões: a lista à esquerda e a missão escolhida à direita (rastrear e abandonar).
        void DrawQuestLogBody()
        {
            // Without a save there is nothing to list, so the window closes itself.
            if (Save == null) { showQuests = false; return; }
            Event ev = Event.current;
            Rect p = new Rect(Gui.W / 2f - 720f, 60f, 1440f, Gui.H - 140f);
            Gui.GlassPanel(p, 22f);
            Gui.Text(new Rect(p.x + 30f, p.y + 22f, 600f, 40f), "MISSÕES", 30, Color.white, TextAnchor.UpperLeft, 2);
            int hidden = HiddenActiveCount();
            if (hidden > 0) Gui.Text(new Rect(p.x + 30f, p.y + 58f, 600f, 22f), hidden + " fora do rastreador", 14, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            if (Gui.GlassClose(new Rect(p.xMax - 66f, p.y + 24f, 36f, 36f))) { showQuests = false; return; }
            List<QEntry> list = QuestEntries();
            Rect lr = new Rect(p.x + 26f, p.y + 92f, 500f, p.height - 118f);
            if (list.Count == 0)
            {
                Gui.Text(lr, "Nenhuma missão em andamento.", 18, Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                return;
            }
            // If the stored selection is no longer in the list, or was never set, the first entry
            // is chosen and its key stored, so questOpen always names a listed quest.
            QEntry cur = list.Find(q => q.key == questOpen) ?? list[0];
            questOpen = cur.key;
            float rowH = 74f;
            // The content height is entry count × 74, so the scroll range covers every row; inside
            // the scroll view, rows and ev.mousePosition use content coordinates starting at 0.
            questLogScroll = GUI.BeginScrollView(lr, questLogScroll, new Rect(0f, 0f, lr.width - 20f, list.Count * rowH));
            for (int i = 0; i < list.Count; i++)
            {
                QEntry q = list[i];
                Rect row = new Rect(0f, i * rowH, lr.width - 24f, rowH - 6f);
                bool on = q.key == questOpen, hov = row.Contains(ev.mousePosition);
                Gui.GlassRow(row, hov, on, 12f);
                Gui.RoundRect(new Rect(row.x + 4f, row.y + 8f, 5f, row.height - 16f), q.col, 2.5f);
                string tag = q.main ? "PRINCIPAL" : q.craft ? "OFÍCIO" : !string.IsNullOrEmpty(q.tag) ? q.tag : "MISSÃO";
                Gui.Text(new Rect(row.x + 18f, row.y + 6f, row.width - 30f, 18f), tag, 11, new Color(q.col.r, q.col.g, q.col.b, 0.85f), TextAnchor.UpperLeft, 1);
                Gui.TextFit(new Rect(row.x + 18f, row.y + 22f, row.width - 30f, 24f), q.title, 17, Color.white, TextAnchor.UpperLeft, 1);
                Gui.TextFit(new Rect(row.x + 18f, row.y + 46f, row.width - 30f, 20f), q.goal, 13, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                if (QuestHidden(q.key)) Gui.Text(new Rect(row.x, row.y + 6f, row.width - 10f, 18f), "oculta", 11, Gui.GlassHint, TextAnchor.UpperRight, 0);
                // ev.Use() consumes the press so nothing else reacts to the same click.
                if (hov && ev.type == EventType.MouseDown && ev.button == 0) { questOpen = q.key; ev.Use(); Sfx.Play(Snd.Click, 0.4f, 1.2f); }
            }
            GUI.EndScrollView();

            Rect dr = new Rect(lr.xMax + 24f, lr.y, p.xMax - lr.xMax - 50f, lr.height);
            Gui.RoundRect(dr, new Color(0f, 0f, 0f, 0.25f), 16f);
            float x = dr.x + 24f, w = dr.width - 48f, y = dr.y + 20f;
            QuestCrystalIcon(new Vector2(x + 10f, y + 18f), cur.col, 9f, Time.unscaledTime);
            Gui.TextFit(new Rect(x + 30f, y, w - 30f, 36f), cur.title, 26, cur.col, TextAnchor.UpperLeft, 2);
            // y is a running cursor: each optional block that is drawn pushes it down by its
            // height plus spacing, and Para returns the height it used.
            y += 44f;
            if (!string.IsNullOrEmpty(cur.status)) { Gui.TextFit(new Rect(x, y, w, 22f), cur.status, 15, Gui.GlassSub, TextAnchor.UpperLeft, 0); y += 28f; }
            if (!string.IsNullOrEmpty(cur.goal))
            {
                Gui.Text(new Rect(x, y, w, 20f), "OBJETIVO", 12, Gui.GlassHint, TextAnchor.UpperLeft, 1); y += 20f;
                y += Gui.Para(new Rect(x, y, w, 80f), cur.goal, 18, Color.white) + 12f;
            }
            // The body's height stops 140 px above the panel bottom so it can't overlap the footer
            // and buttons.
            if (!string.IsNullOrEmpty(cur.body)) y += Gui.Para(new Rect(x, y, w, dr.yMax - y - 140f), cur.body, 16, new Color(1f, 1f, 1f, 0.82f)) + 12f;
            if (!string.IsNullOrEmpty(cur.reward)) { Gui.TextFit(new Rect(x, y, w, 24f), cur.reward, 16, Gui.Accent, TextAnchor.UpperLeft, 1); y += 30f; }
            if (!string.IsNullOrEmpty(cur.foot)) Gui.TextFit(new Rect(x, dr.yMax - 92f, w, 20f), cur.foot, 13, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            bool hid = QuestHidden(cur.key);
            Rect track = new Rect(x, dr.yMax - 62f, 260f, 42f);
            if (Gui.Button(track, hid ? "Mostrar no rastreador" : "Tirar do rastreador", Gui.PanelLight, 15, !hid))
            {
                // The hidden-key list is created on first use; adding or removing the key toggles
                // whether the quest shows in the tracker, and the change is saved at once.
                if (Save.qHide == null) Save.qHide = new List<string>();
                if (hid) Save.qHide.Remove(cur.key); else Save.qHide.Add(cur.key);
                guideFrame = -1;
                WorldSave.Save();
            }
            DrawAbandonButton(new Rect(dr.xMax - 24f - 180f, dr.yMax - 62f, 180f, 42f), cur, ev.mousePosition, Gui.H);
        }

        // Estoque compartilhado (da guilda ou de um território): retirar à esquerda, guardar
        // materiais da mochila à direita.
        void DrawSharedStore()
        {
            // Being offline or having no guild closes the store instead of drawing it.
            if (!WorldNet.Online || WorldNet.I == null || myGuild == null) { storeOpen = false; return; }
            // Time is unscaled, so the refresh keeps running while game time is slowed or paused;
            // a new request goes out once more than 8 s have built up.
            storeReqT += Time.unscaledDeltaTime;
            if (storeReqT > 8f) RequestStore();
            Rect p = new Rect(Gui.W / 2f - 620f, 80f, 1240f, Gui.H - 180f);
            Gui.GlassPanel(p, 22f);
            Gui.Text(new Rect(p.x + 30f, p.y + 22f, 800f, 40f), storeScope == 1 ? "ESTOQUE DO TERRITÓRIO" : "ESTOQUE DA GUILDA", 28, Color.white, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(p.x + 30f, p.y + 58f, 800f, 22f), myGuild.name + "  •  retirar depende do cargo", 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            if (Gui.GlassClose(new Rect(p.xMax - 66f, p.y + 24f, 36f, 36f))) { storeOpen = false; return; }
            Rect lr = new Rect(p.x + 26f, p.y + 96f, p.width / 2f - 40f, p.height - 120f);
            Rect rr = new Rect(p.center.x + 14f, lr.y, lr.width, lr.height);
            Gui.Text(new Rect(lr.x, lr.y - 4f, lr.width, 22f), "NO ESTOQUE", 15, Gui.Accent, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(rr.x, rr.y - 4f, rr.width, 22f), "NA SUA MOCHILA", 15, Gui.Accent, TextAnchor.UpperLeft, 1);
            lr.yMin += 24f; rr.yMin += 24f;
            const float rowH = 46f;
            var keys = new List<int>(storeItems.Keys);
            keys.Sort();
            // Math.Max(1, count) keeps at least one row of content so the "vazio" label fits.
            storeScrollL = GUI.BeginScrollView(lr, storeScrollL, new Rect(0f, 0f, lr.width - 20f, Mathf.Max(1, keys.Count) * rowH));
            if (keys.Count == 0) Gui.Text(new Rect(0f, 0f, lr.width - 20f, rowH), "vazio", 15, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            for (int i = 0; i < keys.Count; i++)
            {
                // Store keys pack kind × 100000 + index: key 200037 decodes to kind 2 and index
                // 37. Sorting the keys therefore groups rows by kind, then index.
                int key = keys[i], kind = key / 100000, idx = key % 100000, amt = storeItems[key];
                Rect row = new Rect(0f, i * rowH, lr.width - 24f, rowH - 4f);
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), false, 10f);
                Gui.TextFit(new Rect(row.x + 12f, row.y, row.width - 250f, row.height), StoreItemName(kind, idx) + "  ×" + amt.ToString("N0"), 15, Color.white, TextAnchor.MiddleLeft, 1);
                if (Gui.Button(new Rect(row.xMax - 230f, row.y + 6f, 70f, row.height - 12f), "1", Gui.PanelLight, 14)) StoreTake(kind, idx, 1);
                if (Gui.Button(new Rect(row.xMax - 154f, row.y + 6f, 70f, row.height - 12f), "10", Gui.PanelLight, 14)) StoreTake(kind, idx, 10);
                // "tudo" asks for the full amount shown on the row.
                if (Gui.Button(new Rect(row.xMax - 78f, row.y + 6f, 70f, row.height - 12f), "tudo", Gui.PanelLight, 14)) StoreTake(kind, idx, amt);
            }
            GUI.EndScrollView();
            var mats = new List<int>();
            // Only materials with a positive count are listed, bounded by both the material table
            // and the save array.
            for (int i = 0; i < Materials.Count && i < Save.mats.Length; i++) if (Save.mats[i] > 0) mats.Add(i);
            storeScrollR = GUI.BeginScrollView(rr, storeScrollR, new Rect(0f, 0f, rr.width - 20f, Mathf.Max(1, mats.Count) * rowH));
            if (mats.Count == 0) Gui.Text(new Rect(0f, 0f, rr.width - 20f, rowH), "nenhum material", 15, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            for (int i = 0; i < mats.Count; i++)
            {
                int m = mats[i], have = Save.mats[m];
                Rect row = new Rect(0f, i * rowH, rr.width - 24f, rowH - 4f);
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), false, 10f);
                Gui.Rect(new Rect(row.x + 10f, row.y + 12f, 18f, 18f), Materials.Colors[m]);
                Gui.TextFit(new Rect(row.x + 36f, row.y, row.width - 270f, row.height), Materials.Names[m] + "  ×" + have.ToString("N0"), 15, Color.white, TextAnchor.MiddleLeft, 1);
                if (Gui.Button(new Rect(row.xMax - 230f, row.y + 6f, 70f, row.height - 12f), "1", Gui.PanelLight, 14)) StorePut(m, 1);
                if (Gui.Button(new Rect(row.xMax - 154f, row.y + 6f, 70f, row.height - 12f), "10", Gui.PanelLight, 14)) StorePut(m, 10);
                if (Gui.Button(new Rect(row.xMax - 78f, row.y + 6f, 70f, row.height - 12f), "tudo", Gui.PanelLight, 14)) StorePut(m, have);
            }
            GUI.EndScrollView();
        }

        void StoreTake(int kind, int idx, int amt)
        {
            // Only a request is sent; local materials change when the server answers.
            if (amt <= 0 || WorldNet.I == null) return;
            // Scope and id are copied into locals, so the lambda writes the values as they were at
            // the click.
            int sc = storeScope, id = storeId;
            WorldNet.I.SendSocial(141, w => { w.Write((byte)sc); w.Write(id); w.Write((byte)kind); w.Write((short)idx); w.Write(amt); });
            Sfx.Play(Snd.Click, 0.5f, 1.1f);
        }

        // guarda material da mochila (sai da mochila na hora; o servidor devolve o estoque novo)
        void StorePut(int mat, int amt)
        {
            // The amount is clamped to what is held: asking for 10 with 4 in the backpack sends 4.
            amt = Mathf.Min(amt, Save.mats[mat]);
            if (amt <= 0 || WorldNet.I == null) return;
            // Deducted before sending, with the kind byte fixed at 1 for materials.
            Save.mats[mat] -= amt;
            int sc = storeScope, id = storeId;
            WorldNet.I.SendSocial(140, w => { w.Write((byte)sc); w.Write(id); w.Write((byte)1); w.Write((short)mat); w.Write(amt); });
            Sfx.Play(Snd.Coin, 0.5f, 1.2f);
            WorldSave.Save();
        }

        // Troca com outro jogador: a sua oferta (clique nos itens da mochila, Ygras), a dele e a
        // trava dos dois lados; com as duas travas, cada lado entrega o seu e recebe o do outro.
        void DrawTrade()
        {
            // The window closes quietly if the partner is no longer among the remote players.
            if (tradeWith == 0 || !WorldNet.Online || WorldNet.I == null || !WorldNet.I.remotes.ContainsKey(tradeWith)) { CloseTrade(false); return; }
            Event ev = Event.current;
            Rect p = new Rect(Gui.W / 2f - 640f, 80f, 1280f, Gui.H - 180f);
            Gui.GlassPanel(p, 22f);
            Gui.Text(new Rect(p.x + 30f, p.y + 22f, 900f, 40f), "TROCA COM " + RemoteName(tradeWith).ToUpperInvariant(), 28, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.GlassClose(new Rect(p.xMax - 66f, p.y + 24f, 36f, 36f))) { CloseTrade(true); return; }
            bool changed = false;
            // mochila: clique oferece / retira (até 8 peças; nada equipado)
            Rect bag = new Rect(p.x + 26f, p.y + 96f, 420f, p.height - 200f);
            Gui.Text(new Rect(bag.x, bag.y - 24f, bag.width, 22f), "SUA MOCHILA  •  clique para oferecer", 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            int col = 0, rowN = 0;
            // Unequipped items visible in the bag are laid out 7 per row in 58 px cells; the loop
            // stops at the first cell that would pass the bottom, so later items can't be offered
            // from here.
            foreach (Item it in Save.items)
            {
                if (it == null || Save.IsEquipped(it) || HiddenFromBag(it)) continue;
                Rect r = new Rect(bag.x + col * 58f, bag.y + rowN * 58f, 52f, 52f);
                if (r.yMax > bag.yMax) break;
                bool offered = tradeMine.Contains(it.uid);
                ItemIcons.Slot(r, it, offered, false);
                if (r.Contains(ev.mousePosition)) hoverItem = it;
                // A style-less GUI.Button is an invisible click area over the slot; while my side
                // is locked, the offer can't be edited.
                if (!tradeLockMe && GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    if (offered) tradeMine.Remove(it.uid);
                    else if (tradeMine.Count < 8) tradeMine.Add(it.uid);
                    changed = true;
                }
                if (++col >= 7) { col = 0; rowN++; }
            }
            // as duas ofertas
            Rect mine = new Rect(bag.xMax + 30f, bag.y, 360f, bag.height);
            Rect theirs = new Rect(mine.xMax + 30f, bag.y, p.xMax - mine.xMax - 56f, bag.height);
            // My side shows the typed gold even above my balance; the amount sent and paid is
            // clamped to Save.gold.
            DrawTradeSide(mine, "SUA OFERTA", tradeMine.ConvertAll(u => Save.FindItem(u)), ParseGold(tradeGoldText), tradeLockMe);
            DrawTradeSide(theirs, "OFERTA DE " + RemoteName(tradeWith).ToUpperInvariant(), tradeTheirs, tradeTheirGold, tradeLockThem);
            if (!tradeLockMe)
            {
                string g = Gui.Field(new Rect(mine.x, mine.yMax - 46f, 200f, 40f), tradeGoldText ?? "0", 9, false, "TradeGold");
                if (g != tradeGoldText) { tradeGoldText = g; changed = true; }
                Gui.Text(new Rect(mine.x + 210f, mine.yMax - 46f, 150f, 40f), "Ygras", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            }
            // Any edit clears the partner's lock here and sends the new offer, which clears both
            // locks on the partner's client, so no one can complete on an old offer.
            if (changed) { tradeLockThem = false; SendTradeOffer(); }
            Rect lockR = new Rect(p.xMax - 26f - 260f, p.yMax - 70f, 260f, 48f);
            if (Gui.Button(lockR, tradeLockMe ? "Destravar" : "Travar a oferta", Gui.PanelLight, 17, tradeLockMe))
            {
                tradeLockMe = !tradeLockMe;
                bool lk = tradeLockMe;
                // Only the new lock state is sent, as a bool.
                WorldNet.I.SendRelay(tradeWith, Pack(TradeLockKind, w => w.Write(lk)));
                Sfx.Play(Snd.Click, 0.5f, lk ? 1.2f : 0.9f);
            }
            if (Gui.Button(new Rect(lockR.x - 200f, lockR.y, 180f, 48f), "Cancelar", Gui.PanelLight, 17)) { CloseTrade(true); return; }
            Gui.Text(new Rect(p.x + 30f, p.yMax - 64f, 700f, 36f),
                tradeLockMe && tradeLockThem ? "Os dois travaram: trocando..." : tradeLockThem ? "A outra parte travou: trave a sua para trocar" : "Os dois precisam travar para a troca acontecer",
                15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // Checked on every GUI pass; each client then applies the exchange to its own save.
            if (tradeLockMe && tradeLockThem) CompleteTrade();
        }

        void DrawTradeSide(Rect r, string title, List<Item> items, int gold, bool locked)
        {
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.25f), 14f);
            if (locked) Gui.RoundFrame(r, new Color(0.5f, 1f, 0.6f, 0.9f), 2f, 14f);
            Gui.Text(new Rect(r.x + 14f, r.y + 8f, r.width - 28f, 22f), title + (locked ? "  ✓" : ""), 14, locked ? new Color(0.5f, 1f, 0.6f) : Color.white, TextAnchor.UpperLeft, 1);
            for (int i = 0; i < items.Count; i++)
            {
                Item it = items[i];
                if (it == null) continue;
                Rect s = new Rect(r.x + 14f + (i % 4) * 60f, r.y + 40f + (i / 4) * 60f, 52f, 52f);
                ItemIcons.Slot(s, it, false, false);
                if (s.Contains(Event.current.mousePosition)) hoverItem = it;
            }
            Gui.Gold(new Rect(r.x + 14f, r.y + 170f, r.width - 28f, 30f), gold, 18, TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Text that isn't a number, and negative numbers, both become 0.
        /// </summary>
        static int ParseGold(string s) => int.TryParse(s, out int g) ? Mathf.Max(0, g) : 0;

        void SendTradeOffer()
        {
            if (WorldNet.I == null || tradeWith == 0) return;
            var list = new ItemList();
            foreach (int u in tradeMine) { Item it = Save.FindItem(u); if (it != null) list.items.Add(it); }
            string json = JsonUtility.ToJson(list);
            // Never offers more gold than the save holds.
            int gold = Mathf.Min(ParseGold(tradeGoldText), Save.gold);
            WorldNet.I.SendRelay(tradeWith, Pack(TradeOfferKind, w => { w.Write(gold); w.Write(json); }));
        }

        // as duas travas: sai o que eu ofereci, entra o que o outro ofereceu
        void CompleteTrade()
        {
            // With 500 held, "800" typed and 100 offered by the other side, gold becomes 500 - 500
            // + 100 = 100.
            int gold = Mathf.Min(ParseGold(tradeGoldText), Save.gold);
            // Runes are released from each outgoing item before it leaves the save.
            foreach (int u in tradeMine) { Item it = Save.FindItem(u); if (it != null) { ReleaseRunes(it, false); Save.items.Remove(it); } }
            Save.gold = Save.gold - gold + Mathf.Max(0, tradeTheirGold);
            // Incoming items go through SanitizeRemoteItem before being added, then FixEquipped
            // checks the equipment against the changed item list.
            foreach (Item it in tradeTheirs) if (it != null) { SanitizeRemoteItem(it); Save.AddItem(it); }
            Save.FixEquipped();
            string who = RemoteName(tradeWith);
            AddChat("Troca", "Troca concluída com " + who + ".", Gui.Accent);
            Sfx.Play(Snd.Coin, 0.8f, 1f);
            WorldSave.Save();
            // Resets the same fields as CloseTrade, but without sending a cancel.
            tradeWith = 0; tradeMine.Clear(); tradeTheirs = new List<Item>(); tradeGoldText = "0";
            tradeTheirGold = 0; tradeLockMe = tradeLockThem = false;
            showTrade = false;
        }

        // Pedido (10), aceite (11), recusa (12), oferta (13), trava (14) e cancelamento (15) do outro jogador.
        void OnTradeRelay(uint from, byte kind, System.IO.BinaryReader r)
        {
            string name = RemoteName(from);
            switch (kind)
            {
                case 10:
                    // Someone already trading or dueling declines the request automatically.
                    if (tradeWith != 0 || duelWith != 0) { WorldNet.I.SendRelay(from, Pack(12)); return; }
                    var d = new Dialog { title = "Pedido de troca", color = Gui.Accent, text = name + " quer trocar itens com você." };
                    d.Add("Aceitar", () => { dialog = null; WorldNet.I.SendRelay(from, Pack(11)); OpenTrade(from); });
                    d.Add("Recusar", () => { dialog = null; WorldNet.I.SendRelay(from, Pack(12)); });
                    dialog = d;
                    Sfx.Play(Snd.Coin, 0.5f, 1.2f);
                    break;
                // An accept opens the window only when no trade is in progress.
                case 11: if (tradeWith == 0) OpenTrade(from); break;
                case 12: AddChat("Troca", name + " recusou a troca.", new Color(1f, 0.6f, 0.5f)); break;
                case TradeOfferKind:
                    if (from != tradeWith) break;
                    tradeTheirGold = r.ReadInt32();
                    // If the JSON can't be parsed into a list, an empty list is used, so
                    // tradeTheirs is never null.
                    tradeTheirs = JsonUtility.FromJson<ItemList>(r.ReadString())?.items ?? new List<Item>();
                    tradeLockMe = tradeLockThem = false;   // oferta nova: as duas travas caem
                    break;
                // Locks and offers count only from the current partner; messages from anyone else
                // are ignored.
                case TradeLockKind: if (from == tradeWith) tradeLockThem = r.ReadBoolean(); break;
                case TradeCancelKind:
                    if (from != tradeWith) break;
                    CloseTrade(false);
                    AddChat("Troca", name + " cancelou a troca.", new Color(1f, 0.6f, 0.5f));
                    break;
            }
        }

        void OpenTrade(uint with)
        {
            // Clears any leftover trade state first, without notifying anyone.
            CloseTrade(false);
            tradeWith = with;
            showTrade = true;
            showInv = showTree = showMap = showChar = false;
        }

        // Fecha a troca; tell = avisar a outra parte (cancelada deste lado).
        void CloseTrade(bool tell)
        {
            // The cancel message is sent only while online with a partner; the chat notice appears
            // only when tell is set.
            if (tell && tradeWith != 0 && WorldNet.Online && WorldNet.I != null)
                WorldNet.I.SendRelay(tradeWith, Pack(TradeCancelKind));
            if (tell && tradeWith != 0) AddChat("Troca", "Troca cancelada.", new Color(1f, 0.6f, 0.5f));
            tradeWith = 0;
            tradeMine.Clear();
            tradeTheirs = new List<Item>();
            tradeGoldText = "0";
            tradeTheirGold = 0;
            tradeLockMe = tradeLockThem = false;
            showTrade = false;
        }
    }
}
