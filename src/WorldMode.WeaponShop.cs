/*
 * Lets the player right-click the minimap to set a destination, which is then drawn on the minimap
 * and as a screen badge or an edge arrow with its distance, and is cleared once the player is
 * within 6 units of it horizontally. It also runs the weapon vendors. BuildWeaponVendors places
 * each vendor at a fixed spot or beside a rail station. Clicking a vendor opens
 * OpenWeaponVendorDialog, which leads to OpenWeaponShop, and DrawWeaponShop draws that window on
 * every GUI pass. Stock comes from WShopItem and is cached in wshopStock, which is emptied when
 * the UTC day changes. Purchases pass WShopWhyNot before WShopBuy puts a copy in the bag and
 * saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Reacts only to a right-button press inside the minimap rect r and turns it into a ground
        /// position for SetWaypoint; every other event is left untouched.
        /// </summary>
        void MiniWaypointInput(Rect r, float x0, float z0, float view)
        {
            var e = Event.current;
            if (e.type != EventType.MouseDown || e.button != 1 || !r.Contains(e.mousePosition)) return;
            if (player == null) return;
            Vector2 ground;
            // Both map projections are tried first. Only when both fail does the flat mapping
            // apply, where r covers a square of side view starting at (x0, z0).
            if (!CubeMap.TryUnproject(r, e.mousePosition, out ground)
                && !VoxelMapView.TryUnproject(r, e.mousePosition, out ground))
            {
                float fx = (e.mousePosition.x - r.x) / r.width;
                // GUI y grows downward, so it is flipped and the top of the rect maps to z0 +
                // view. A click in the exact centre gives fx = fy = 0.5, so ground is (x0 +
                // view/2, z0 + view/2).
                float fy = 1f - (e.mousePosition.y - r.y) / r.height;
                ground = new Vector2(x0 + fx * view, z0 + fy * view);
            }
            SetWaypoint(ground);
            // Consumes the event so that no other GUI handler in the same pass acts on the click
            // as well.
            e.Use();
        }
        /// <summary>
        /// Draws the waypoint flag on the minimap. A waypoint beyond lim from the player pp is
        /// pulled in along its direction, so the flag sits at the border of the shown area.
        /// </summary>
        void MiniWaypoint(Rect r, float x0, float z0, Vector3 pp, float lim, float size)
        {
            if (!WaypointHere) return;
            var d = new Vector2(waypoint.x - pp.x, waypoint.z - pp.z);
            // Scales both axes by the same factor, which keeps the direction and makes the larger
            // component exactly lim. With lim 100 and d = (300, 150), the factor is 1/3 and d
            // becomes (100, 50).
            if (Mathf.Abs(d.x) > lim || Mathf.Abs(d.y) > lim) d *= lim / Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y));
            bool inv;
            var scr = MiniPos(r, x0, z0,
                new Vector3(pp.x + d.x, waypoint.y, pp.z + d.y), out inv);
            // Draws only when MiniPos reports inv as true. The size pulses by up to 2 with
            // unscaled time, so the pulse does not depend on Time.timeScale.
            if (inv) MapIcons.LandmarkBadge(scr, WaypointCol,
                size + 2 * Mathf.Sin(Time.unscaledTime * 4), "flag");
        }
        // ---- marcador 3D na tela: setinha até o destino + distância ----
        void DrawWaypointHud()
        {
            if (!WaypointHere || player == null || cam == null) return;
            var pp = player.transform.position;
            // Only x and z count, so a height difference never keeps the player from arriving.
            float dist = new Vector2(waypoint.x - pp.x, waypoint.z - pp.z).magnitude;
            // On arrival the waypoint is cleared with a sound and a toast, and nothing is drawn
            // for this pass.
            if (dist < 6f)
            {
                ClearWaypoint();
                Sfx.Play(Snd.Blink, 0.6f, 1.2f);
                Toast("Você chegou!", "destino do mapa alcançado", WaypointCol);
                return;
            }
            // Projects a point raised RuneTrigger above the waypoint instead of the ground point
            // itself.
            Vector3 sp = cam.WorldToScreenPoint(waypoint + Vector3.up * RuneTrigger);
            // The z of WorldToScreenPoint is depth in front of the camera, so a value near zero or
            // negative means the point is behind it.
            bool behind = sp.z < 0.1f;
            // Converts screen pixels, whose origin is at the bottom, into GUI units, whose origin
            // is at the top, by flipping y and dividing by Gui.Scale.
            var scr = new Vector2(sp.x / Gui.Scale, (Screen.height - sp.y) / Gui.Scale);
            // A projection from behind the camera comes out mirrored. Reflecting it through the
            // screen centre makes the edge arrow point to the correct side.
            if (behind) scr = new Vector2(Gui.W - scr.x, Gui.H - scr.y);
            // The point counts as visible only with an ExploreRadius margin from every edge;
            // otherwise the edge arrow is drawn.
            bool onScreen = !behind
                && scr.x > ExploreRadius && scr.x < Gui.W - ExploreRadius
                && scr.y > ExploreRadius && scr.y < Gui.H - ExploreRadius;
            // Distances of 1000 or more show one decimal in km, so 1530 gives 1.5 km; shorter ones
            // are rounded metres, so 742.6 gives 743 m.
            string dtxt = dist >= 1000f ? (dist / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(dist) + " m";
            // The previous Loc.Suspend value is kept and restored at the end. No path between the
            // two returns early, so the caller's setting always comes back.
            bool oldSus = Loc.Suspend; Loc.Suspend = true;
            if (onScreen)
            {
                // destino à vista: marcador pulsando em cima dele
                float sz = Mathf.Lerp(30f, 22f, Mathf.Clamp01(dist / 300f));
                // The badge size shrinks from 30 when close to 22 at 300 units or more.
                MapIcons.LandmarkBadge(scr, WaypointCol, sz, "flag");
                Gui.Text(new Rect(scr.x - 60, scr.y + sz * 0.65f, 120, GalHoldZ1), dtxt, 14, Color.Lerp(WaypointCol, Color.white, 0.4f), TextAnchor.UpperCenter, 2);
            }
            else
            {
                // destino fora da vista: setinha (estilo runa) na borda apontando a direção
                Vector2 mid = new Vector2(Gui.W / 2f, Gui.H / 2f);
                Vector2 dir = scr - mid;
                // When the point lands exactly on the centre there is no direction, so the arrow
                // defaults to pointing down.
                if (dir.sqrMagnitude < 1f) dir = Vector2.down;
                // k is the largest scale that keeps mid + dir·k inside a box inset by
                // ExploreRadius; the smaller of the two axis ratios picks the edge that is hit
                // first. The 0.001 floor avoids dividing by zero for purely horizontal or vertical
                // directions. With dir (400, 100), a half-width room of 900 and a half-height room
                // of 480, k = min(2.25, 4.8) = 2.25, so the arrow meets the side edge.
                float k = Mathf.Min((Gui.W / 2f - ExploreRadius) / Mathf.Max(Mathf.Abs(dir.x), 0.001f),
                                    (Gui.H / 2f - ExploreRadius) / Mathf.Max(Mathf.Abs(dir.y), 0.001f));
                var edge = mid + dir * k;
                MapIcons.LandmarkBadge(edge, WaypointCol, 24f, "flag");
                var d = dir.normalized;
                // The trail starts 22 units further out than the badge and steps back toward the
                // centre by RuneTrigger each time. Its six squares shrink from 9 to 1.5 and fade
                // in alpha from 0.9 to 0.4.
                var tail = edge + d * 22;
                for (int i = 0; i < 6; i++)
                {
                    float s = 9f - i * 1.5f;
                    var c0 = tail - d * (i * RuneTrigger);
                    Gui.Rect(new Rect(c0.x - s / 2, c0.y - s / 2, s, s), new Color(WaypointCol.r, WaypointCol.g, WaypointCol.b, 0.9f - i * 0.1f));
                }
                Gui.Text(new Rect(edge.x - 60, edge.y + AltarTopR, 120, GalHoldZ1), dtxt, 14, Color.Lerp(WaypointCol, Color.white, 0.4f), TextAnchor.UpperCenter, 2);
            }
            Loc.Suspend = oldSus;
        }

        // ---- tabelas da loja: preço e estoque do armeiro ----
        // Preço do armeiro: cresce com o nível e com a raridade (comum 1x, raro ~3,5x, épico 10x).
        public static int WeaponShopPrice(int level, Rarity r, float markup = 1f)
        {
            // The price is (CorruptDonutOuter + 12 × level) times the rarity multiplier times
            // markup. Levels below 1 count as 1, and the rarity index is clamped into the table's
            // range.
            float raw = (CorruptDonutOuter + 12f * Mathf.Max(1, level)) * WShopRarityMult[Mathf.Clamp((int)r, 0, WShopRarityMult.Length - 1)] * markup;
            // The rounding step is 5 below 100, 10 below 1000 and 50 from there on.
            int step = raw < 100 ? 5 : (raw < 1000 ? 10 : 50);
            // The raw value is rounded to the nearest step and never drops below one step. A raw
            // 237 gives 240, 1234 gives 1250, and 2 gives 5.
            return Mathf.Max(step, Mathf.RoundToInt(raw / step) * step);
        }

        /// <summary>Dia atual em UTC (estoque de cada armeiro renova uma vez por dia).</summary>
        static int WShopToday { get { return (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerDay); } }

        /// <summary>Arma do estoque de um armeiro: tipo × raridade × nível, fixa no dia
        /// (gerada com semente própria, sem mexer no gerador de loot do mundo).</summary>
        Item WShopItem(WeaponVendor v, int wt, int rarIdx, int level)
        {
            // Packs seed, weapon type, rarity index and level into one key. The fields stay
            // distinct only while wt < 64, rarIdx < 4 and level < 128. Seed 101, wt 3, rar 1 and
            // level 10 give ((6467·4+1)·128)+10 = 3311242.
            long key = ((v.seed * 64L + wt) * 4 + rarIdx) * 128 + level;
            // A hit returns the same Item instance each time during the day; the buyer gets a copy
            // made in WShopBuy.
            if (wshopStock.TryGetValue(key, out Item cached)) return cached;
            // The seed mixes the same fields with wshopDay, so a new day rolls different weapons.
            // The products wrap around silently in C#'s default unchecked context.
            var rng = new Random(v.seed * 73856093 ^ (wt + 1) * 19349663 ^ (rarIdx + 1) * 83492791
                ^ level * 2654435 ^ wshopDay * 97);
            // AllowedWeapons is narrowed to this single type so that Equipment can only roll it.
            // The finally block puts the old list back even if generation throws.
            int[] saved = ItemGen.AllowedWeapons;
            ItemGen.AllowedWeapons = new[] { wt };
            // rarIdx is clamped to 0..2 before it indexes WShopRarities.
            try { cached = ItemGen.Equipment(rng, level, WShopRarities[Mathf.Clamp(rarIdx, 0, 2)], ItemType.Weapon); }
            finally { ItemGen.AllowedWeapons = saved; }
            wshopStock[key] = cached;
            return cached;
        }

        /// <summary>Armas que o armeiro vende: os tipos do estoque (ou todos, se não houver
        /// lista), filtrados pela classe no modo classe.</summary>
        List<int> WShopTypes(WeaponVendor v)
        {
            // In JobMode the type ids run below 42; otherwise the cap is 19 and the classic ids
            // from the registry are used.
            int cap = JobMode ? 42 : 19;
            var res = new List<int>();
            if (v.types != null)
            {
                // Types from the vendor's list are kept when they are non-negative and either
                // under the cap in JobMode or classic otherwise. Duplicates are dropped and the
                // list order is kept.
                foreach (int t in v.types)
                    if (t >= 0 && (JobMode ? t < cap : WeaponRegistry.IsClassic(t)) && !res.Contains(t))
                        res.Add(t);
            }
            else
            {
                // Without a list, every id below the cap is offered, plus NewClassic outside
                // JobMode.
                for (int i = 0; i < cap; i++) res.Add(i);
                if (!JobMode) res.AddRange(WeaponRegistry.NewClassic);
            }
            // The "Só da minha classe" toggle hides types the current job cannot use.
            if (JobMode && wshopMine) res.RemoveAll(w => !Jobs.CanUse(Save.job, w));
            // Registry-removed types are dropped in every case, after all the other filters.
            res.RemoveAll(WeaponRegistry.Removed);
            return res;
        }

        // ---- diálogo: todos os armeiros vendem armas de todos os tipos ----
        void OpenWeaponVendorDialog(WeaponVendor v)
        {
            var d = new Dialog { title = v.name, color = v.color };
            // The first and last entries of levels serve as price examples, which needs at least
            // one level. They are not necessarily the lowest and highest values.
            int lo = v.levels[0], hi = v.levels[v.levels.Length - 1];
            d.text = v.greet
                   + "\nNíveis à venda: " + string.Join(", ", v.levels)
                   + "\nComum, raro e épico: quanto melhor, mais caro.";
            if (v.traveler) d.text += "\nPreço de estrada: um quarto a mais que nas cidades.";
            // The dialog is cleared before the shop window opens, so the two are never shown
            // together.
            d.Add("Ver as armas", () => { dialog = null; OpenWeaponShop(v); }).F();
            // The price explanation is a separate dialog whose "Voltar" rebuilds the main vendor
            // dialog from scratch.
            d.Add("Como funcionam os preços?", () =>
            {
                var price = new Dialog { title = v.name, color = v.color };
                price.text = "O preço sobe com o nível e com a raridade.\n"
                           + "Uma arma rara custa três vezes e meia a comum; uma épica, dez vezes.\n"
                           + "Exemplo no nível " + lo + ": " + WeaponShopPrice(lo, Rarity.Common, v.markup).ToString("N0")
                           + " / " + WeaponShopPrice(lo, Rarity.Rare, v.markup).ToString("N0")
                           + " / " + WeaponShopPrice(lo, Rarity.Epic, v.markup).ToString("N0") + " Ygras\n"
                           + "Exemplo no nível " + hi + ": " + WeaponShopPrice(hi, Rarity.Common, v.markup).ToString("N0")
                           + " / " + WeaponShopPrice(hi, Rarity.Rare, v.markup).ToString("N0")
                           + " / " + WeaponShopPrice(hi, Rarity.Epic, v.markup).ToString("N0") + " Ygras\n"
                           + "Cidades mais longe na estrada vendem armas de nível mais alto.";
                price.Add("Voltar", () => OpenWeaponVendorDialog(v));
                dialog = price;
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        // ---- janela: escolhe nível + raridade, rola qualquer arma dos 19 tipos ----
        void OpenWeaponShop(WeaponVendor v)
        {
            int today = WShopToday;
            // A new UTC day empties the stock cache, so WShopItem rolls fresh weapons with the new
            // wshopDay seed.
            if (today != wshopDay) { wshopDay = today; wshopStock.Clear(); }
            // Switching to another vendor resets scroll and rarity; reopening the same vendor
            // keeps them.
            if (wshop != v) { wshopScroll = Vector2.zero; wshopRar = 0; }
            wshop = v;
            // começa no maior nível que o herói ainda alcança (com folga de 5)
            wshopLvIdx = 0;
            // Picks the last index whose level is at most the hero's level + 5. With levels {5,
            // 10, 15} and hero level 7 the limit is 12, so index 1 (level 10) is chosen. If no
            // level qualifies, index 0 stays.
            for (int i = 0; i < v.levels.Length; i++)
                if (v.levels[i] <= Save.level + 5) wshopLvIdx = i;
            showWeaponShop = true;
            // Hides every other panel so that only the shop window is open.
            showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = showChar = showTree = showMap = showCart = showShopView = false;
            Sfx.Play(Snd.Coin, 0.5f, 1.1f);
        }

        /// <summary>Por que o herói não pode levar a arma; null = pode.</summary>
        string WShopWhyNot(Item it, int price)
        {
            // Checks run in order and the first failure is returned. The level rule matches the +5
            // allowance, so an item of level 20 shows "requer nível 15".
            if (it.level > Save.level + 5) return "requer nível " + (it.level - 5);
            if (Save.gold < price) return "Ygras insuficientes";
            if (Save.BagCount >= Save.bagSize) return "Mochila cheia";
            return null;
        }

        void WShopBuy(Item stock, int price)
        {
            // The same checks are repeated here because the Buy button stays clickable even when a
            // reason is shown.
            string why = WShopWhyNot(stock, price);
            if (why != null)
            {
                Toast("Não deu para comprar", why, C(""));
                Sfx.Play(Snd.Beep, 0.6f, 0.7f);
                return;
            }
            // compra do estoque do dia: cada clique leva uma cópia (as runas de quem comprou antes não vão junto)
            var it = JsonUtility.FromJson<Item>(JsonUtility.ToJson(stock));
            it.runes = new List<int>();
            // Null perk lists are replaced by empty ones so that later code can add to them.
            if (it.perks == null) it.perks = new List<int>();
            if (it.perkVal == null) it.perkVal = new List<float>();
            // The checks above guarantee enough gold and a free bag slot before the deduction and
            // the add.
            Save.gold -= price;
            Save.AddItem(it);
            UnlockIfNew(it);
            Toast("Comprado!", it.name + "  -" + price.ToString("N0") + " Ygras", C(""));
            AddChat("", "Você obteve: " + it.name + " (" + RarityInfo.Name(it.rarity) + ")",
                RarityInfo.Colors[(int)it.rarity]);
            Sfx.Play(Snd.Coin, 0.8f, 1.1f);
            Sfx.Play(Snd.Loot, 0.6f, 1f + (int)it.rarity * 0.08f);
            // Saves the world right away so the gold and the item persist together.
            WorldSave.Save();
        }

        void DrawWeaponShop()
        {
            var v = wshop;
            // This check and the next one close the window. Unity's overloaded == reports a
            // destroyed anchor as null while ReferenceEquals still sees the object, which catches
            // a vendor whose NPC has gone. 144 is 12 squared, so walking more than 12 units away
            // also closes the window.
            if (v == null || v.levels == null || v.levels.Length == 0) { showWeaponShop = false; return; }
            // sumiu (outro mundo) ou afastou do armeiro: fecha a janela
            if ((!ReferenceEquals(v.anchor, null) && v.anchor == null) ||
                (player != null && v.anchor != null && (v.anchor.position - player.transform.position).sqrMagnitude > 144f))
            { showWeaponShop = false; return; }
            var acc = v.color;
            // A fixed 1160×850 panel, centred horizontally and 90 units from the top.
            var r = new Rect(Gui.W / 2f - 580, 90, 1160, 850);
            Gui.Box(r, new Color(0.06f, 0.05f, 0.09f, 0.97f), acc);
            Gui.TextFit(new Rect(r.x + 30, r.y + 16, 700, CorruptCrossL), (v.name ?? "").ToUpperInvariant(), ExploreCell, acc, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(r.x + 30, r.y + 60, TerrSubR, SvmFogCell), "Loja de armas  •  " + v.place, 16, new Color(1f, 1f, 1f, 0.65f), TextAnchor.UpperLeft);
            Gui.Gold(new Rect(r.xMax - LumberRegrow, r.y + SvmFogCell, 200, 30), Save.gold, 20, TextAnchor.UpperRight);
            if (Gui.Button(new Rect(r.xMax - TravHubR, r.y + AltarTopR, HeroRaidDrop, CorruptCrossL), "FECHAR", Gui.PanelLight, PEmber))
            { showWeaponShop = false; return; }

            // faixa de raridade (a cor aparece nos botões e nos nomes das armas)
            float y = r.y + 98;
            // A click changes the rarity only when it differs from the current one, so the sound
            // does not repeat.
            for (int i = 0; i < WShopRarities.Length; i++)
            {
                var rc = RarityInfo.Colors[(int)WShopRarities[i]];
                if (Gui.Button(new Rect(r.x + 30 + i * InnMealPrice, y, 140, 42), RarityInfo.Name(WShopRarities[i]),
                    Color.Lerp(rc, Color.black, 0.55f), PCrystal, wshopRar == i) && wshopRar != i)
                { wshopRar = i; Sfx.Play(Snd.Click, 0.5f, 1.1f); }
            }
            // seleção de nível (botões em linha)
            wshopLvIdx = Mathf.Clamp(wshopLvIdx, 0, v.levels.Length - 1);
            // The level buttons begin right after the row of rarity buttons.
            float lx = r.x + 30 + WShopRarities.Length * InnMealPrice + 30;
            for (int i = 0; i < v.levels.Length; i++)
            {
                // Levels beyond the hero's + 5 are drawn greyed but can still be selected to
                // browse their stock.
                bool canTry = v.levels[i] <= Save.level + 5;
                if (Gui.Button(new Rect(lx + i * 128, y, 120, 42), "Nível " + v.levels[i],
                    canTry ? Color.Lerp(acc, Color.black, 0.6f) : Gui.PanelLight, 16, wshopLvIdx == i)
                    && wshopLvIdx != i)
                { wshopLvIdx = i; Sfx.Play(Snd.Click, 0.5f, 1.2f); }
            }
            // The class filter changes the row count, so the scroll position is reset.
            if (JobMode && Gui.Button(new Rect(r.xMax - InnMealPrice - 100, y, 220, 42),
                "Só da minha classe", Gui.PanelLight, 15, wshopMine))
            { wshopMine = !wshopMine; wshopScroll = Vector2.zero; Sfx.Play(Snd.Click, 0.5f); }

            int level = v.levels[wshopLvIdx];
            Rarity rarity = WShopRarities[wshopRar];
            // One price serves every row because it depends only on level, rarity and markup, not
            // on weapon type.
            int price = WeaponShopPrice(level, rarity, v.markup);
            var types = WShopTypes(v);
            // fileira de planadores à venda; o viajante não a mostra
            float gandY = 0f;
            // The glider row pushes the weapon list down by 74; traveling vendors skip it.
            if (!v.traveler)
            {
                DrawGliderShopRow(new Rect(r.x + 28, y + 58, r.width - 56 - 20, 64), acc);
                gandY = 74f;
            }

            // área rolável com uma arma por linha do estoque de hoje
            var box = new Rect(r.x + 24, y + 58 + gandY, r.width - 48, r.yMax - y - 114 - gandY);
            // With no types only the message is shown, but the empty scroll view is still drawn
            // over it.
            if (types.Count == 0)
                Gui.Text(box, "Nada à venda agora.", PEmber, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter);
            const float rowH = 72f;
            // The content is at least as tall as the box; each row is 72 high, with 64 drawn and 8
            // left as a gap.
            var content = new Rect(0, 0, box.width - 20, Mathf.Max(box.height, types.Count * rowH));
            wshopScroll = GUI.BeginScrollView(box, wshopScroll, content);
            var ev = Event.current;
            // hover and buy are only recorded inside the loop and used after EndScrollView, so the
            // purchase and the tooltip happen outside the scroll clipping.
            Item hover = null, buy = null;
            for (int i = 0; i < types.Count; i++)
            {
                int wt = types[i];
                var stock = WShopItem(v, wt, wshopRar, level);
                var row = new Rect(4, i * rowH, content.width - 8, rowH - 8);
                // Inside the scroll view Unity reports mousePosition in content coordinates, so it
                // can be compared directly with the row rects.
                bool mouseOver = row.Contains(ev.mousePosition);
                if (mouseOver) hover = stock;
                Gui.RoundRect(row, new Color(1, 1, 1, mouseOver ? 0.1f : 0.05f));
                ItemIcons.Slot(new Rect(row.x + 8, row.y + 4, row.height - 8, row.height - 8), stock);
                float tx = row.x + row.height + 12;
                Gui.TextFit(new Rect(tx, row.y + 6, row.width - 520, 28), stock.name, PEmber, stock.RarityColor);
                string sub = WeaponRegistry.ClassName(wt) + "  •  nível " + stock.level + "  •  Poder " + stock.Score.ToString("N0");
                if (Save.OwnsWeapon(wt)) sub += "  •  você já tem";
                else if (JobMode && !Jobs.CanUse(Save.job, wt)) sub += "  •  outra classe";
                Gui.TextFit(new Rect(tx, row.y + GlHalf, row.width - 520, 22), sub, PHay, new Color(1, 1, 1, 0.55f));
                string why = WShopWhyNot(stock, price);
                Gui.Gold(new Rect(row.xMax - 400, row.y + 10, 200, 28), price, PEmber, TextAnchor.UpperRight);
                if (why != null)
                    Gui.TextFit(new Rect(row.xMax - 400, row.y + LairRSafe, 200, GalHoldZ1), why, 12, new Color(1f, 0.55f, 0.5f, RiftClose), TextAnchor.UpperRight);
                // The button works even when why is set; WShopBuy then shows the reason in a
                // toast.
                if (Gui.Button(new Rect(row.xMax - TreeGuideArtS, row.y + 10, 170, CorruptCrossL), "Comprar",
                    why == null ? Color.Lerp(acc, Color.black, NarrIn) : Gui.PanelLight, PCrystal))
                    buy = stock;
            }
            GUI.EndScrollView();
            if (buy != null) WShopBuy(buy, price);
            Gui.Text(new Rect(r.x + 30, r.yMax - CorruptCrossL, r.width - 60, 26),
                "Mochila " + Save.BagCount + "/" + Save.bagSize + "  •  passe o mouse numa arma para ver os detalhes",
                14, new Color(1f, RiftClose, 0.5f, RollTime));
            // The tooltip is drawn only on Repaint and after everything else, so it appears above
            // the window.
            if (hover != null && ev.type == EventType.Repaint) DrawItemHover(hover);
        }

        // ---- lojas de armas espalhadas: capital + estação de cada cidade ----
        void BuildWeaponVendors()
        {
            // The list is rebuilt from scratch, and vendors exist only in realm 0.
            weaponVendors.Clear();
            if (gen == null || gen.realm != 0) return;
            // A fixed seed gives the same random looks on every build, as long as the order of
            // draws stays the same.
            var rng = new Random(4242);
            // o armeiro da capital
            var grol = new CharacterLook
            {
                hairStyle = 4, eyeStyle = 1, outfitStyle = 4,
                hairO = C("2b3340"), skinO = C("dca27a"), eyeO = C("ffb347"),
                outfitO = C("5a6473"), accentO = C("ff8a3a"),
                accessory = 0, bodyBuild = 1,
            };
            var vendor = new WeaponVendor
            {
                name = "Armeiro Doran", place = "Himmelstor", color = C("9ad0ff"),
                levels = new[] { 1, 5, 10 }, seed = 101,
                greet = "Bem-vindo à Armaria de Himmelstor! Tenho uma arma de cada tipo, do aço simples ao rúnico.",
            };
            Vector3 pos = new Vector3(64, 170, 10.4f);
            SpawnWeaponVendor(vendor, pos, Vector3.back, grol, null);
            WeaponStall(root, pos, Vector3.back, false, false, C("8a6040"), C(""), Color.white);
            // banca da vendedora na cidade dos elfos (em cima do pedestal da armaria)
            bool hasElf = false;
            // The elf city counts as present if any elf spot has kind 8.
            foreach (var es in gen.elfSpots)
                if (es.kind == 8) { hasElf = true; break; }
            // This look is drawn whether or not the elf city exists, so the later looks from rng
            // do not depend on that branch.
            var sylwen = ElfNpcLook(rng, 1);
            sylwen.hairStyle = 61; sylwen.hairO = C("e8edf5");
            sylwen.outfitStyle = 14; sylwen.outfitO = C("f4f1ea"); sylwen.accentO = C("e2b65a");
            sylwen.eyeO = C("5aa0ff");
            vendor = new WeaponVendor
            {
                name = "Armeira Sylwen", place = "Lumenrael", color = C("ffe08a"),
                levels = new[] { 15, 20, 25 }, seed = 103,
                greet = "Lâminas élficas, cordas de seda e cajados de luz. Cada peça foi temperada nas cachoeiras de Lumenrael.",
            };
            // Without the elf city, this vendor goes to station index 3 instead.
            if (hasElf && elfRoot != null)
            {
                var qp = WorldGen.ElfP(-197, -318);
                var facing = WorldGen.ElfP(-206, -327);
                // VendorGround takes the highest nearby ground, so the vendor does not sink into a
                // slope.
                var vp = new Vector3(qp.x, VendorGround(qp.x, qp.y), qp.y);
                var face = new Vector3(facing.x - qp.x, 0, facing.y - qp.y).normalized;
                SpawnWeaponVendor(vendor, vp, face, sylwen, elfRoot);
                WeaponStall(elfRoot, vp, face, true, true, C("f4f1ea"), C("e2b65a"), C("f8f4ec"));
            }
            else StationVendor(vendor, 3, sylwen);
            // banca de Durgan, o Primordial anão da ilha flutuante de Aurivantus
            {
                var dg = PrimNpcLook(rng, 0);
                dg.hairStyle = 68; dg.hairO = C("bfc3cc");
                dg.outfitStyle = 14; dg.outfitO = C("8a8f9a"); dg.accentO = C("e2b65a");
                dg.beard = 12; dg.runeColor = 1;
                dg.bodyBuild = 2; dg.bodyHeight = 1;
                vendor = new WeaponVendor
                {
                    name = "Armeiro Durgan", place = "Aurivantus", color = C("ffd45a"),
                    levels = new[] { 20, 25, AscMax }, seed = 104,
                    greet = "Os Primordiais forjaram as primeiras armas. As que vendo aqui seguem o mesmo fogo.",
                };
                // Without the Aurivantus services, this vendor falls back to station index 4.
                if (auriSvcBuilt && auriNear != null)
                {
                    var vp = AW(88.2f, 0, 54.2f);
                    SpawnWeaponVendor(vendor, vp, Vector3.back, dg, auriNear);
                    WeaponStall(auriNear, vp, Vector3.back, true, true, C("b7a98e"), C("ffd45a"), C("e2b65a"));
                }
                else StationVendor(vendor, 4, dg);
            vendor = new WeaponVendor
            {
                name = "Armeira Marisa", place = "Porto Leste", color = C("6ad0ff"),
                levels = new[] { 5, 10, 15 }, seed = 102,
                greet = "Armas que chegam pelo mar, direto das forjas do leste. Escolha a sua, viajante!",
            };
            // The remaining vendors always stand at stations 0, 2, 5 and 6, with random looks in
            // that order.
            StationVendor(vendor, 0, CharacterLook.RandomAny(rng));
            vendor = new WeaponVendor
            {
                name = "Armeiro Tobu", place = "Cidade do Pântano", color = C("7aff9a"),
                levels = new[] { 10, 15, 20 }, seed = 105,
                greet = "O pântano enferruja tudo, menos as minhas armas. Dê uma olhada!",
            };
            StationVendor(vendor, 2, CharacterLook.RandomAny(rng));
            vendor = new WeaponVendor
            {
                name = "Armeira Helka", place = "Cidade dos Picos", color = C("cfe8ff"),
                levels = new[] { 25, AscMax, 35 }, seed = 106,
                greet = "Nos Picos só sobrevive quem anda bem armado. Estas aguentam o frio e os monstros da montanha.",
            };
            StationVendor(vendor, 5, CharacterLook.RandomAny(rng));
            vendor = new WeaponVendor
            {
                name = "Armeiro Ravel", place = "Porto Oeste", color = C("ffb347"),
                levels = new[] { AscMax, 35, IceRaidLevel }, seed = 107,
                greet = "Aqui é o fim da estrada, e o começo das melhores armas do continente.",
            };
            StationVendor(vendor, 6, CharacterLook.RandomAny(rng));
            }
        }

        /// <summary>Cria um armeiro de loja virado para <paramref name="face"/> e com o
        /// menu de compra no clique.</summary>
        Npc SpawnWeaponVendor(WeaponVendor v, Vector3 at, Vector3 face, CharacterLook look, Transform parent)
        {
            // Clicking the NPC opens this vendor's dialog.
            var npc = MakeNpc(v.name, WeaponVendorRole, at, look, () => OpenWeaponVendorDialog(v));
            // Reparents while keeping the world position.
            if (parent != null) npc.transform.SetParent(parent, true);
            // Rotates only the model root and skips a zero direction, which LookRotation cannot
            // use.
            if (face.sqrMagnitude > 0.001f) npc.model.root.rotation = Quaternion.LookRotation(face.normalized);
            // The anchor lets DrawWeaponShop close the window once the NPC is gone or the player
            // walks away.
            v.anchor = npc.transform;
            weaponVendors.Add(v);
            return npc;
        }

        /// <summary>Topo do terreno em volta do ponto (grade 3x3, passo de 0,7 m).</summary>
        float VendorGround(float x, float z)
        {
            // Returns the highest of nine ground samples spaced RollTime apart around the point.
            float h = float.MinValue;
            for (int dx = -1; dx <= 1; dx++)
                for (int dz = -1; dz <= 1; dz++)
                    h = Mathf.Max(h, gen.Ground(x + dx * RollTime, z + dz * RollTime));
            return h;
        }

        /// <summary>Banca numa das estações da ferrovia (outras cidades do mundo principal).</summary>
        /// <param name="stationName">Índice de TrainStationNames.</param>
        void StationVendor(WeaponVendor v, int stationName, CharacterLook look)
        {
            // Gets station positions, tangents and names. Without a matching station no vendor is
            // placed.
            WorldGen.TrainLine(out _, out _, out var pos, out var tang, out var names);
            if (pos == null || names == null) return;
            string target = WorldGen.TrainStationNames[Mathf.Clamp(stationName, 0, WorldGen.TrainStationNames.Length - 1)];
            int idx = System.Array.IndexOf(names, target);
            if (idx < 0) return;
            Vector2 dir = tang[idx].normalized;
            // perp is the track direction rotated 90° clockwise.
            Vector2 perp = new Vector2(dir.y, -dir.x);
            // ponto ao lado da ferrovia, fora da estrada e da água, o mais perto da estrada
            Vector2 best = Vector2.zero;
            float bestScore = float.MaxValue;
            bool found = false;
            // Tries 8 offsets along the track times 3 sideways offsets, 24 candidates in all. A
            // candidate is rejected within 3.9 of a road, or when any of four footprint corners
            // fails TrainKeep or lies in water.
            foreach (float along in new[] { 100f, -100f, 125f, -125f, 75f, -75f, 145f, -145f })
                foreach (float side in new[] { -20.4f, 9f, 11.5f })
                {
                    var cand = pos[idx] + dir * along + perp * side;
                    float rd = WorldGen.RoadDist(cand.x, cand.y);
                    if (rd < 3.9f) continue;
                    bool ok = true;
                    foreach (var off in new[] { new Vector2(-2.6f, -1.2f), new Vector2(2.6f, -1.2f),
                                                new Vector2(-2.6f, 1.6f), new Vector2(2.6f, 1.6f) })
                    {
                        var fp = cand + dir * off.x + perp * off.y;
                        if (!WorldGen.TrainKeep(fp.x, fp.y) || gen.IsWater(fp.x, fp.y)) { ok = false; break; }
                    }
                    if (!ok) continue;
                    // The score is road distance plus 25 on the positive sides, so the -20.4 side
                    // usually wins. A positive-side spot 10 from the road scores 35 and beats a
                    // negative-side spot at 40. Ties keep the earlier candidate.
                    float sc = rd + (side > 0 ? 25f : 0f);
                    if (sc < bestScore) { bestScore = sc; best = cand; found = true; }
                }
            // If all candidates fail, the first preferred spot is used without any checks.
            if (!found) best = pos[idx] + dir * 100f + perp * -20.4f;
            // olhar e banca virados para o lado da ferrovia
            var outward = Vector2.Dot(best - pos[idx], perp) < 0 ? perp : -perp;
            var face = new Vector3(outward.x, 0, outward.y);
            var sp = new Vector3(best.x, VendorGround(best.x, best.y), best.y);
            SpawnWeaponVendor(v, sp, face, look, null);
            // The stall hangs under root like the vendor, which has no parent here.
            WeaponStall(root, sp, face, true, true, C(""), v.color, Color.white);
        }
    }
}
