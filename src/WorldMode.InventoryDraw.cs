/*
 * Draws the whole inventory screen in one IMGUI pass: a left sidebar with character, guild, gold,
 * elixir and bag summary, category tabs and action buttons; an equipped column with four armor
 * slots, three active weapon slots, tools and attributes; a tab column holding either collections
 * or a sorted, scrollable item grid with materials below; and a details pane. The pass reads and
 * rewrites fields shared with the rest of WorldMode, such as hoverItem, invSel, socketTarget,
 * dragUid, dragging, invTab, and the cached rects and lists used for drops and pad navigation.
 * Rects saved on Repaint are stored in screen coordinates so they stay usable outside the scroll
 * view. The close and appearance buttons clear showInv and return at once, so nothing below them
 * is drawn in that pass. Tooltips are drawn last so they sit on top of every panel.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Hover state is cleared first and then filled as slots are drawn, so the last slot under
        /// the mouse in this pass decides the tooltip drawn at the end.
        /// </summary>
        void DrawInventoryBody()
        {
            hoverItem = null;
            // The sockets rect is cleared only on Layout and Repaint, so on mouse events it keeps
            // the value from earlier in the frame.
            if (Event.current.type == EventType.Layout || Event.current.type == EventType.Repaint)
            {
                detailSocketsRect = Rect.zero; detailSocketsUid = 0;
            }
            hoverMat = -1;
            // The description style is built once, on first use inside a GUI pass where GUI.skin
            // can be read, and reused after that.
            if (descStyle == null)
            {
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 18, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = new Color(0.92f, 0.92f, 0.96f);
            }
            // The panel is 1840 wide and centred on Gui.W: with Gui.W at 1920, x = 960 - 920 = 40
            // and the right edge is 1880.
            var panel = new Rect(Gui.W / 2f - 920f, 64f, 1840f, 942f);
            Gui.GlassPanel(panel, 22f);
            // The sidebar is 240 wide; the middle and detail columns are placed relative to its
            // xMax.
            var left = new Rect(panel.x, panel.y, 240f, panel.height);
            Gui.GlassSide(left, 22f);

            var head = new Rect(left.x + 22f, left.y + 26f, 60f, 60f);
            string cn = string.IsNullOrEmpty(Save.charName) ? "?" : Save.charName;
            Gui.LevelBadge(head, Save.level);
            // The name width fills the sidebar to the right of the badge: head.xMax is left.x +
            // 82, so the width is 240 - 94 - 14 = 132.
            Gui.TextFit(new Rect(head.xMax + 12f, head.y + 6f, left.width - (head.xMax + 12f - left.x) - 14f, 26f),
                cn, 20, Color.white, TextAnchor.UpperLeft, 1);
            Gui.PowerTag(new Rect(head.xMax + 12f, head.y + 34f, left.width - (head.xMax + 12f - left.x) - 14f, 22f),
                Save.PowerLevel(), 15);
            // gy is the vertical cursor; the guild row is drawn only when a guild name exists, and
            // it pushes the summary card down by 34.
            float gy = head.yMax + 14f;
            if (!string.IsNullOrEmpty(Save.guildName))
            {
                DrawEmblem(new Rect(left.x + 22f, gy, 26f, 26f), Save.guildEmblem, RGB(Save.guildColA), RGB(Save.guildColB));
                Gui.TextFit(new Rect(left.x + 56f, gy + 3f, left.width - 70f, 22f),
                    "[" + Save.guildTag + "] " + Save.guildName, 14,
                    new Color(1f, 1f, 1f, 0.85f), TextAnchor.UpperLeft, 0);
                gy += 34f;
            }
            // The card is 128 tall: three 32 px rows starting 8 px down end at 104, which leaves
            // space for the fill bar placed at yMax - 16.
            var sum = new Rect(left.x + 14f, gy, left.width - 28f, 128f);
            Gui.GlassInset(sum, 12f);
            float rowH = 32f;
            // Row captures ry and adds rowH after each call, so rows stack in call order and each
            // separator at ry - 0.5 lands on the border of the row just drawn.
            float ry = sum.y + 8f;
            // Cada linha do resumo: ícone, rótulo, valor.
            void Row(string icon, string label, string value, Color vc, bool coin)
            {
                var ir = new Rect(sum.x + 10f, ry + 5f, 22f, 22f);
                Gui.RoundRect(ir, new Color(1f, 1f, 1f, 0.08f), 6f);
                // When coin is true the coin graphic is drawn and the icon name is not used.
                if (coin) Gui.Coin(new Rect(ir.x + 3f, ir.y + 3f, 16f, 16f));
                else MapIcons.Glyph(new Rect(ir.x + 4f, ir.y + 4f, 14f, 14f), icon,
                         new Color(1f, 1f, 1f, 0.85f));
                Gui.Text(new Rect(ir.xMax + 9f, ry, 110f, rowH), label, 14, Gui.GlassSub,
                    TextAnchor.MiddleLeft, 0);
                Gui.Text(new Rect(sum.x + 10f, ry, sum.width - 22f, rowH), value, 17, vc,
                    TextAnchor.MiddleRight, 1);
                ry += rowH;
            }
            Row("coin", "Ygras", Save.gold.ToString("N0"), new Color(1f, 0.86f, 0.42f), true);
            Gui.Rect(new Rect(sum.x + 12f, ry - 0.5f, sum.width - 24f, 1f), new Color(1f, 1f, 1f, 0.07f));
            // Elixir is shown out of a fixed 4; the value turns green while any is left and red at
            // zero.
            Row("potion", "Elixir", elixir + "/" + 4, elixir > 0
                ? new Color(0.6f, 1f, 0.7f) : new Color(1f, 0.6f, 0.55f), false);
            Gui.Rect(new Rect(sum.x + 12f, ry - 0.5f, sum.width - 24f, 1f), new Color(1f, 1f, 1f, 0.07f));
            // The fill ratio is clamped to 0..1, and a bag size of zero gives 0 instead of
            // dividing by zero; for example, 45 of 50 gives 0.9.
            float fill = Save.bagSize > 0 ? Mathf.Clamp01(Save.BagCount / (float)Save.bagSize) : 0f;
            // Red when the bag is full or over, amber above 80%, white otherwise; 45 of 50 is
            // amber.
            var bagCol = Save.BagCount >= Save.bagSize ? new Color(1f, 0.5f, 0.45f)
                : fill > 0.8f ? new Color(1f, 0.8f, 0.45f) : Color.white;
            Row("bag", "Mochila", Save.BagCount + " / " + Save.bagSize, bagCol, false);
            // Barra fina colada embaixo do conteúdo; a cor acompanha o enchimento.
            var br = new Rect(sum.x + 12f, sum.yMax - 16f, sum.width - 24f, 6f);
            Gui.RoundRect(br, new Color(1f, 1f, 1f, 0.08f), 3f);
            // t = InverseLerp(0.5, 1, fill) blends from green toward amber up to 0.8 fill and
            // toward red above it; at 0.5 or less the bar is pure green, and at 0.9 t is 0.8, so
            // it is mostly red.
            var zoneCol = Color.Lerp(new Color(0.45f, 0.95f, 0.6f), fill > 0.8f
                ? new Color(1f, 0.45f, 0.4f) : new Color(1f, 0.85f, 0.4f), Mathf.InverseLerp(0.5f, 1f, fill));
            // The bar is drawn only when something is in the bag, and it is at least 6 wide so a
            // tiny fill still shows as a rounded pill.
            if (fill > 0f)
                Gui.RoundRect(new Rect(br.x, br.y, Mathf.Max(6f, br.width * fill), br.height), zoneCol, 3f);
            // The array order matches the invTab values (0 all, 1 weapons, 2 equipment, 3 runes, 4
            // collections) that the item filter and tabInfo depend on.
            string[] tabs = { "Tudo", "Armas", "Equipamentos", "Runas", "Coleções" };
            string[] tIcons = { "bag", "swords", "shield", "gem", "book" };
            float tabY = sum.yMax + 18f;                  // abaixo do card de resumo
            // Tabs sit 54 px apart; a click on one sets invTab, which the rest of this pass reads.
            for (int i = 0; i < tabs.Length; i++)
                if (Gui.GlassTab(new Rect(left.x + 12f, tabY + i * 54, left.width - 24f, 48f),
                    tabs[i], tIcons[i], "", invTab == i))
                    invTab = i;
            // Carrinho.
            if (IsMerchant && Gui.GlassTab(new Rect(left.x + 12f, tabY + tabs.Length * 54, left.width - 24f, 48f),
                    "Carrinho", "coin", Save.cart.Count + "/" + Save.cartSize, false))
                OpenCartPanel();
            // The bottom controls are laid out upward from left.yMax: PvP toggle at -156,
            // appearance button at -106, hints at about -50.
            DrawPvpToggle(new Rect(left.x + 16f, left.yMax - 156f, left.width - 32f, 40f));
            if (Gui.Button(new Rect(left.x + 16f, left.yMax - 106f, left.width - 32f, 40f),
                    "Visual / Aparência", Gui.PanelLight, 16, false))
            {
                // Clearing socketTarget drops any marked rune before the character tab opens; the
                // return skips the rest of the drawing for this pass.
                showInv = false; socketTarget = -1; OpenCharTab(1);
                return;
            }
            // The hint area shows gamepad hints while a pad is active and keyboard text otherwise.
            if (InputUtil.PadActive)
                DrawPadInvHints(new Rect(left.x + 14f, left.yMax - 54f, left.width - 28f, 46f));
            else
                Gui.TextFit(new Rect(left.x + 22f, left.yMax - 50f, left.width - 40f, 20f),
                    "I fecha  •  Tab troca arma", 12, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            // Fechar.
            if (Gui.GlassClose(new Rect(panel.xMax - 66f, panel.y + 26f, 36f, 36f)))
            {
                // Closing applies the same reset as the appearance button.
                showInv = false;
                socketTarget = -1;
                return;
            }

            // ── Coluna do equipado ──
            var mid = new Rect(left.xMax, panel.y, panel.width - left.width, panel.height);
            // mx and my are the origin of the equipped column, 30 px right of the sidebar and 80
            // px down to leave room for the header.
            float mx = mid.x + 30f, my = mid.y + 80f;
            Gui.GlassHeader(new Rect(mx, mid.y + 22f, 640f, 70f), "INVENTÁRIO", "");
            Gui.Text(new Rect(mx, my, 400f, 30f), "EQUIPADO", 20, Color.white, TextAnchor.UpperLeft, 1);
            string[] ptSlots = { "Cabeça", "Peitoral", "Pernas", "Costas" };
            // Each armor slot rect is saved in armorRects every pass, so the drop targets follow
            // the layout.
            for (int i = 0; i < 4; i++)
            {
                var r = new Rect(mx, my + 36f + i * 76f, 70f, 70f);
                armorRects[i] = r;
                // Save.equip holds a uid per slot; eq is null when the slot is empty, and every
                // branch below checks for that.
                var eq = Save.FindItem(Save.equip[i]);
                // alvo de drop
                if (dragging && dragUid != 0)
                {
                    var di = Save.FindItem(dragUid);
                    // A dragged item lights only the slot whose index equals its type value minus
                    // one; for example, a type with value 2 lights slot 1, Peitoral.
                    if (di != null && (int)di.type - 1 == i)
                    {
                        // The pulse runs from 0 to 1 on unscaled time, so it keeps moving when the
                        // time scale changes; a hovered slot uses a fixed, stronger alpha instead.
                        float ppp = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f);
                        bool hov = r.Contains(Event.current.mousePosition);
                        Gui.SoftGlow(r, new Color(1f, 0.82f, 0.4f, hov ? 0.55f : 0.18f + 0.12f * ppp), hov ? 14f : 9f);
                        if (hov) Gui.RoundFrame(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), new Color(1f, 0.88f, 0.55f, 0.95f), 2f, 14f);
                    }
                }
                if (eq != null)
                {
                    var rc = eq.RarityColor;
                    // Adding i to the phase makes the slots pulse out of step with each other.
                    float gp = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2f + i);
                    Gui.RoundRect(new Rect(r.x - 5f, r.y - 5f, r.width + 10f, r.height + 10f), new Color(rc.r, rc.g, rc.b, 0.16f + 0.1f * gp), 16f);
                    Gui.RoundFrame(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), new Color(rc.r, rc.g, rc.b, 0.75f), 2f, 14f);
                }
                ItemIcons.Slot(r, eq, eq != null && eq.uid == invSel, false);
                // Later slots overwrite hoverItem, so the last hovered slot drawn in the pass
                // wins.
                if (eq != null && r.Contains(Event.current.mousePosition)) hoverItem = eq;
                if (eq == null) Gui.Text(r, ptSlots[i], 15, new Color(1f, 1f, 1f, 0.4f), TextAnchor.MiddleCenter, 2);
                Gui.TextFit(new Rect(r.xMax + 10f, r.y + 8f, 300f, 26f),
                    eq != null ? eq.name : ptSlots[i] + ": vazio", 17, eq != null ? eq.RarityColor : Gui.GlassHint, TextAnchor.UpperLeft, 1);
                if (eq != null) Gui.TextFit(new Rect(r.xMax + 10f, r.y + 34f, 300f, 24f), RarityInfo.Name(eq.rarity) + " · nível " + eq.level, 15, Gui.GlassSub, TextAnchor.UpperLeft, 1);
                // The invisible button is drawn after the slot to catch clicks; empty slots get no
                // button and cannot be selected.
                if (eq != null && GUI.Button(r, GUIContent.none, GUIStyle.none)) invSel = eq.uid;
            }
            // ── Armas ativas: três slots (1/2/3).
            float wy = my + 36f + 4 * 76f + 6f;
            bool inCb = InCombat;
            Gui.Text(new Rect(mx, wy, 400f, 28f), "ARMAS ATIVAS", 20, Color.white, TextAnchor.UpperLeft, 1);
            if (inCb) Gui.Text(new Rect(mx, wy + 2f, 390f, 24f),
                "em combate " + Mathf.CeilToInt(CombatLeft) + " s", 14, new Color(1f, 0.55f, 0.5f), TextAnchor.UpperRight, 1);
            Save.FixEquipped();
            // dg is whatever item dragUid resolves to while dragging; while it is non-null all
            // three slots glow as drop targets.
            var dg = dragging ? Save.FindItem(dragUid) : null;        // arma sob o cursor, se houver
            for (int i = 0; i < 3; i++)
            {
                // Save.equipped holds a weapon index per slot, negative when empty; the index is
                // passed to EquippedWeaponItem, used in WeaponRegistry.Names and compared with
                // Save.weapon.
                int ew = Save.equipped[i];
                var r = new Rect(mx + i * 128, wy + 36f, 92f, 92f);
                wslotRects[i] = r;
                var weq = ew >= 0 ? EquippedWeaponItem(ew) : null;
                // The ew >= 0 check stops an empty slot from counting as the active weapon when
                // Save.weapon is also negative.
                bool aw = Save.weapon == ew && ew >= 0;             // arma em uso agora
                bool hov = dg != null && r.Contains(Event.current.mousePosition);
                // The drag glow takes priority over the active weapon glow; only one of them is
                // drawn.
                if (dg != null)                                      // arma no cursor = os três soltam
                {
                    float dp = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f + i);
                    Gui.SoftGlow(r, new Color(1f, 0.82f, 0.4f, hov ? 0.55f : 0.14f + 0.1f * dp), hov ? 14f : 9f);
                }
                else if (aw && weq != null)
                {
                    var rc = weq.RarityColor;
                    float gp = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2f + i);
                    Gui.RoundRect(new Rect(r.x - 5f, r.y - 5f, r.width + 10f, r.height + 10f), new Color(rc.r, rc.g, rc.b, 0.14f + 0.1f * gp), 16f);
                }
                ItemIcons.Slot(r, weq, aw, false);
                var rh = RuneInHand;                     // runa no cursor destaca a arma-alvo
                if (rh != null && weq != null) RuneTargetGlow(r, weq, r.Contains(Event.current.mousePosition));
                if (weq != null) DrawSocketFlash(r, weq, -1);
                // só realça o alvo de drop quando não há runa na mão
                if (hov && rh == null) Gui.RoundFrame(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), new Color(1f, 0.88f, 0.55f, 0.95f), 2f, 14f);
                // Hover over a weapon slot is ignored while something is being dragged.
                if (weq != null && r.Contains(Event.current.mousePosition) && dg == null) hoverItem = weq;
                if (weq == null) Gui.Text(r, (i + 1).ToString(), 22, new Color(1f, 1f, 1f, 0.35f), TextAnchor.MiddleCenter, 2);
                Gui.TextFit(new Rect(r.x - 14f, r.yMax + 6f, r.width + 28f, 20f), weq != null ? WeaponRegistry.Names[ew] : "vazio",
                    14, aw ? Gui.Accent : weq != null ? Color.white : Gui.GlassHint, TextAnchor.UpperCenter, 1);
                if (weq != null) Gui.Text(new Rect(r.x - 14f, r.yMax + 26f, r.width + 28f, 18f), "Nv " + weq.level, 12, new Color(1f, 1f, 1f, 0.7f), TextAnchor.UpperCenter, 1);
                // clique: com runa marcada engasta nela; senão escolhe o slot e troca de arma.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    // With a marked rune and a weapon in the slot, the click sockets the rune and
                    // clears the mark; otherwise it records equipSlotSel, including for an empty
                    // slot, and switches weapons only when this one is not already in use.
                    if (socketTarget > 0 && weq != null) { SocketRune(weq, Save.FindItem(socketTarget)); socketTarget = -1; invSel = weq.uid; }
                    else { equipSlotSel = i; if (weq != null) { invSel = weq.uid; if (Save.weapon != ew) SwitchToWeapon(ew); } }
                }
            }
            // Ferramentas abaixo das armas ativas.
            DrawToolSlots(mx, wy + 36f + 92f + 50f);
            // This works out to wy + 218, just below the tool row.
            float ry2 = wy + 36f + 92f + 52f + 38f;           // embaixo das ferramentas
            // In JobMode a shield slot takes the place of the hint text and receives the dragged
            // item.
            if (JobMode) DrawJobShieldSlot(mx, ry2 - 6f, dg);
            else
            {
                Gui.TextFit(new Rect(mx, ry2, 390f, 20f),
                    "Arraste uma arma da mochila até um dos 3 ícones", 13, Gui.GlassHint, TextAnchor.UpperLeft, 0);
                Gui.TextFit(new Rect(mx, ry2 + 18f, 390f, 20f),
                    "ou clique com o botão direito nela para trocar", 13, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            }
            // Atributos dos itens equipados.
            float ay = ry2 + 54f;
            // Attributes are shown only when a player object exists; multipliers are turned into
            // percentages: damageTakenMult 0.8 shows Defesa 20%, moveMult 1.15 shows +15%,
            // cooldownMult 0.9 shows -10%.
            if (player != null)
            {
                Gui.GlassInset(new Rect(mx - 10f, ay - 6f, 400f, 140f), 12f);
                Gui.Text(new Rect(mx, ay, 400f, 28f), "ATRIBUTOS", 20, Color.white, TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(mx, ay + 30f, 380f, 24f), "Vida  " + Mathf.RoundToInt(player.maxHp), 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx, ay + 54f, 380f, 24f), "Dano  x" + player.damageMult.ToString("0.00"), 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx, ay + 78f, 380f, 24f), "Defesa  " + Mathf.RoundToInt((1f - player.damageTakenMult) * 100f) + "%", 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx + 200f, ay + 30f, 200f, 24f), "Crítico  " + Mathf.RoundToInt(player.critChance * 100f) + "%", 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx + 200f, ay + 54f, 200f, 24f), "Veloc.  +" + Mathf.RoundToInt((player.moveMult - 1f) * 100f) + "%", 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx + 200f, ay + 78f, 200f, 24f), "Recarga  -" + Mathf.RoundToInt((1f - player.cooldownMult) * 100f) + "%", 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx, ay + 102f, 380f, 24f), "Vel. ataque  +" + Mathf.RoundToInt((player.AtkSpeedOut - 1f) * 100f) + "%", 17, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(mx + 200f, ay + 102f, 200f, 24f), "Dano crítico  x" + player.critMult.ToString("0.00"), 17, Color.white, TextAnchor.UpperLeft, 2);
            }

            // ── Coluna das abas ──
            float cx = mid.x + 440f, cy = mid.y + 80f;
            string[] tabInfo = { "Tudo que está na mochila", "Armas guardadas",
                "Cabeça, peitoral, pernas e costas", "Runas para engastar nas armas",
                "Coleções, progresso e atalhos" };
            // invTab is clamped to 0..4 before it indexes tabs and tabInfo, so the array lookup
            // stays in range.
            Gui.Text(new Rect(cx, cy, 400f, 30f), tabs[Mathf.Clamp(invTab, 0, 4)].ToUpperInvariant(),
                20, Color.white, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(cx, cy + 26f, 640f, 20f), tabInfo[Mathf.Clamp(invTab, 0, 4)],
                14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            // Setting padBag to null tells pad navigation there is no item grid on this tab.
            if (invTab == 4)   // ── Coleções
            {
                padBag = null;   // sem lista de itens em Coleções
                DrawCollections(new Rect(cx, cy + 54f, 652f, mid.yMax - cy - 74f));
            }
            else
            { // ── Abas com lista de itens (mochila, armas, equip, runas, materiais)
                List<Item> list = new List<Item>();
                // Items hidden from the bag are always skipped; tab 0 keeps every other item, and
                // tab 2 keeps anything that is neither a weapon nor a rune.
                foreach (var it in Save.items)
                {
                    if (HiddenFromBag(it)) continue;
                    if (invTab == 1 && it.type != ItemType.Weapon) continue;
                    if (invTab == 2 && (it.type == ItemType.Weapon || it.type == ItemType.Rune)) continue;
                    if (invTab == 3 && it.type != ItemType.Rune) continue;
                    list.Add(it);
                }
                // The sort orders by rarity, highest first, then by Score, highest first; a rarity
                // 3 item with score 10 comes before rarity 3 with score 5, which comes before
                // rarity 2 with score 99.
                list.Sort((a, b) => b.rarity == a.rarity ? b.Score.CompareTo(a.Score) : b.rarity.CompareTo(a.rarity));
                // Each cell is 55 px; slots are drawn 49 px wide so there is a 6 px gap between
                // them.
                int pCols = 11; float pCell = 55f;                 // 11 colunas; retângulos no EventType.Repaint
                // The view shows 9 rows; the extra 20 px of width makes room for the scrollbar.
                var bagView = new Rect(cx, cy + 54f, pCols * pCell + 20f, 9f * pCell);
                // Rows are a ceiling division with a minimum of 9: 23 items give (23 + 10) / 11 =
                // 3, raised to 9, and 100 items give 10.
                int pRows = Mathf.Max(9, (list.Count + pCols - 1) / pCols);
                // The pad fields receive the same list and geometry used to lay out the grid, so
                // pad focus matches the cells on screen.
                padBag = list;
                padBagView = bagView;
                padBagCols = pCols;
                padBagCell = pCell;
                // bagRects and the screen rect of the view are rebuilt only on Repaint, from the
                // same sorted list, so input events use the positions from the last drawn frame.
                if (Event.current.type == EventType.Repaint)
                {
                    bagRects.Clear();
                    var ts = GUIUtility.GUIToScreenPoint(new Vector2(bagView.x, bagView.y));
                    var be = GUIUtility.GUIToScreenPoint(new Vector2(bagView.xMax, bagView.yMax));
                    bagViewScreen = Rect.MinMaxRect(ts.x, ts.y, be.x, be.y);
                }

                // Clique no pop-up de reciclagem é capturado antes da grade,
                // para não atravessar até os slots.
                recycleClick = false;
                // recycleClick is reset every pass and set only for a MouseDown inside the pop-up;
                // Use marks the event as used so the grid controls drawn next ignore it.
                if (recycleOpen && Event.current.type == EventType.MouseDown)
                {
                    if (RecyclePopRect(bagView).Contains(Event.current.mousePosition))
                    {
                        recycleClick = true;
                        recycleClickPos = Event.current.mousePosition;
                        Event.current.Use();
                    }

                }

                // Inside the scroll view the mouse position and rects are in content coordinates,
                // so cell positions start at 0,0.
                invScroll = GUI.BeginScrollView(bagView, invScroll, new Rect(0f, 0f, pCols * pCell, pRows * pCell));
                // grade de itens
                for (int i = 0; i < pRows * pCols; i++)
                {
                    // Column is i % pCols and row is i / pCols: i = 13 is column 2, row 1, at
                    // (110, 55).
                    var r = new Rect((i % pCols) * pCell, (i / pCols) * pCell, pCell - 6f, pCell - 6f);
                    Item it = i < list.Count ? list[i] : null;
                    ItemIcons.Slot(r, it, it != null && it.uid == invSel, false);
                    if (it != null && it.type == ItemType.Weapon && RuneInHand != null)
                        RuneTargetGlow(r, it, r.Contains(Event.current.mousePosition));
                    if (it != null && it.type == ItemType.Rune && it.uid == socketTarget)
                        Gui.RoundFrame(new Rect(r.x - 2f, r.y - 2f, r.width + 4f, r.height + 4f), RuneTint(it), 2.5f, 10f);
                    // Hover over grid items is ignored while dragging.
                    if (it != null && r.Contains(Event.current.mousePosition) && !dragging) hoverItem = it;
                    // Rect de arma na viewport (só no Repaint): o pop-up fica de fora do scroll.
                    if (it != null && it.type == ItemType.Weapon && Event.current.type == EventType.Repaint)
                    {
                        // The rect is converted to screen points here, while the scroll group is
                        // still active, so it stays correct after EndScrollView.
                        var ts = GUIUtility.GUIToScreenPoint(new Vector2(r.x, r.y));
                        var be = GUIUtility.GUIToScreenPoint(new Vector2(r.xMax, r.yMax));
                        bagRects.Add(new BagRect { uid = it.uid, r = Rect.MinMaxRect(ts.x, ts.y, be.x, be.y) });
                    }
                    // arrastar armadura da mochila até o slot correspondente
                    if (it != null && it.type != ItemType.Weapon && it.type != ItemType.Rune && swapUid == 0 && socketTarget <= 0)
                    {
                        // Armor handling is disabled while swapUid is set or a rune is marked; a
                        // left press only records the drag start point in screen space and leaves
                        // dragging false.
                        var ev = Event.current;
                        if (ev.type == EventType.MouseDown && ev.button == 0 && r.Contains(ev.mousePosition))
                        {
                            dragUid = it.uid; dragging = false; dragFrom = GUIUtility.GUIToScreenPoint(ev.mousePosition);
                        }
                        else if (ev.type == EventType.MouseDown && ev.button == 1 && r.Contains(ev.mousePosition))
                        {   // equipa a armadura direto, sem precisar arrastar
                            // Using the event keeps the right click from reaching the GUI.Button
                            // below.
                            RequestArmorEquip(it);
                            ev.Use();
                        }
                    }
                    // arrastar a runa da mochila até o slot da arma
                    if (it != null && it.type == ItemType.Rune && swapUid == 0)
                    {
                        var ev = Event.current;
                        if (ev.type == EventType.MouseDown && ev.button == 0 && r.Contains(ev.mousePosition))
                        {
                            dragUid = it.uid; dragging = false; dragFrom = GUIUtility.GUIToScreenPoint(ev.mousePosition);
                        }
                        else if (ev.type == EventType.MouseDown && ev.button == 1 && r.Contains(ev.mousePosition))
                        { // clique direito na runa da mochila = engastes (como o slot da ficha)
                            // A right click toggles the mark: the rune already marked is unmarked,
                            // and any other rune replaces it; unlike armor and weapons, this works
                            // while a rune is marked.
                            socketTarget = socketTarget == it.uid ? -1 : it.uid;
                            invSel = it.uid; Sfx.Play(Snd.Rune, 0.4f, 1.4f, 0f);
                            ev.Use();
                        }
                    }
                    // armas da mochila viram ativas: botão direito abre as opções;
                    // o pequeno ponto dourado na lateral marca as que estão montadas.
                    if (it != null && it.type == ItemType.Weapon && swapUid == 0 && socketTarget <= 0)
                    {
                        // A right click opens the swap options and uses the event; a left press
                        // records a drag start the same way armor and runes do.
                        var ev = Event.current;
                        if (ev.type == EventType.MouseDown && r.Contains(ev.mousePosition))
                        {
                            if (ev.button == 1) { OpenWeaponSwap(it); ev.Use(); }
                            else if (ev.button == 0)
                            { dragUid = it.uid; dragging = false; dragFrom = GUIUtility.GUIToScreenPoint(ev.mousePosition); }
                        }
                        // The gold dot appears when this uid is the one stored in weaponEquip for
                        // its weapon type.
                        if (Save.weaponEquip[it.weaponType] == it.uid)
                            Gui.RoundRect(new Rect(r.xMax - 12f, r.y + 4f, 8f, 8f), new Color(1f, 0.85f, 0.45f, 0.85f), 4f);
                    }
                    // clique: com runa marcada engasta na arma; sempre seleciona o item
                    if (it != null && GUI.Button(r, GUIContent.none, GUIStyle.none))
                    {
                        // The button fires on the click after the press handlers above, so a
                        // marked rune is socketed into the weapon before the item is selected.
                        if (socketTarget > 0 && it.type == ItemType.Weapon) { SocketRune(it, Save.FindItem(socketTarget)); socketTarget = -1; }
                        invSel = it.uid;
                    }
                }
                GUI.EndScrollView();
                // The socketing hint sits right under the grid, outside the scroll view, for as
                // long as a rune is marked.
                if (socketTarget > 0)
                    Gui.TextFit(new Rect(cx, bagView.yMax + 4f, 640f, 26f),
                        "Clique numa arma para engastar a runa (mochila, armas ativas ou engastes da ficha)  •  botão direito cancela",
                        15, Gui.Accent, TextAnchor.UpperLeft, 1);
                // The recycle menu is drawn after EndScrollView, in panel coordinates, using the
                // same list and view rect as the grid.
                DrawRecycleMenu(list, bagView);

                // Materials use 11 columns 56 px apart and rows 70 px apart to fit the count under
                // each icon; material 12 sits in column 1, row 1.
                float rowsBottom = bagView.yMax + 36f;
                Gui.Text(new Rect(cx, rowsBottom, 500f, 28f), "MATERIAIS E MINÉRIOS", 20, Color.white, TextAnchor.UpperLeft, 1);
                int mCols = 11;
                for (int i = 0; i < Materials.Count; i++)
                {
                    var r = new Rect(cx + (i % mCols) * 56, rowsBottom + 32f + (i / mCols) * 70, 50f, 50f);
                    // A material with a zero count is drawn dimmed, and its count is shown at 35%
                    // alpha.
                    bool has = Save.mats[i] > 0;
                    MaterialIcons.Slot(r, i, !has);
                    Gui.Text(new Rect(r.x, r.yMax - 2f, r.width, 18f), Save.mats[i].ToString(), 13,
                        has ? Color.white : new Color(1f, 1f, 1f, 0.35f), TextAnchor.MiddleCenter, 2);
                    if (r.Contains(Event.current.mousePosition)) hoverMat = i;
                }
            }

            // ── Coluna dos detalhes ──
            var det = new Rect(mid.x + 1110f, mid.y + 80f, 460f, 790f);
            Gui.GlassInset(det, 16f);
            var selItem = Save.FindItem(invSel);
            if (selItem == null)
            {
                Gui.Text(new Rect(det.x + 20f, det.y + 20f, det.width - 40f, 200f),
                    "Clique num item para ver os detalhes.\n\nMonstros deixam cair equipamentos (6%)\ne runas (10%). Chefes sempre deixam\nitens épicos ou melhores.",
                    18, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft, 2);
            }
            else DrawItemDetails(selItem, det);
            // An item tooltip takes priority over a material tooltip; both are hidden while
            // dragging, and the item tooltip is also hidden while swapUid is set.
            if (hoverItem != null && swapUid == 0 && !dragging) DrawItemHover(hoverItem);
            else if (hoverMat >= 0 && !dragging) MaterialIcons.Tooltip(hoverMat, Event.current.mousePosition);
        }

        /// <summary>
        /// Forwards to DrawItemHoverNew with the same item.
        /// </summary>
        void DrawItemHover(Item it)
        {
            DrawItemHoverNew(it);
        }
    }
}
