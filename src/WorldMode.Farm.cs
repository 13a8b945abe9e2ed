/*
 * Draws the home farm's animal and shelter panels and handles planting, watering and harvesting
 * crop beds on a build plot. Every change to a plot goes through DoOp with a BuildOp, and costs
 * such as gold or seeds are taken only after that call returns true; batched actions then call
 * FlushOps once. UpdateFarmPrompt rescans nearby crops each time it is called and keeps
 * farmPrompt, farmView and a lazily created interactable in sync, and FarmNearby later acts on the
 * view it stored. Harvests, herd purchases and card selections feed Save and WorldSave, while
 * FarmFx and Fx give visual feedback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode
    {
        void FairHerd(BuildView v, Rect m)
        {
            // Only objects whose kind BuildCore.IsPen accepts get a card, so a plot with no
            // shelters shows the hint below instead of an empty list.
            List<BuildObj> pens = new List<BuildObj>();
            foreach (BuildObj o in v.plot.objs) if (BuildCore.IsPen(o.kind)) pens.Add(o);
            if (pens.Count == 0)
            {
                Gui.TextFit(new Rect(m.x, m.y + 40f, m.width, 40f),
                    "você ainda não tem abrigos: compre um na aba Abrigos (ou no modo construção, G)",
                    16, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                return;
            }
            Gui.Text(new Rect(m.x, m.y, m.width, 22f), "Mais bichos = mais produção (e comem um pouco mais). Cada abrigo tem um limite.",
                13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Rect sv = new Rect(m.x, m.y + 30f, m.width, m.height - 30f);
            // Each card takes a 96-unit row (88 tall plus an 8-unit gap), so three shelters need
            // 288 units of scroll content. The content is 18 units narrower than the view to leave
            // room for the scrollbar.
            homeScroll = GUI.BeginScrollView(sv, homeScroll, new Rect(0, 0, sv.width - 18f, pens.Count * 96f));
            float cw = sv.width - 22f;
            for (int i = 0; i < pens.Count; i++)
            {
                BuildObj o = pens[i];
                // k is the shelter's offset from kind 120 and indexes every per-shelter table in
                // HomeAnimals and BuildCore. extra counts only the animals bought for this shelter
                // id, and max caps those purchases.
                int k = o.kind - 120, extra = v.plot.Extra(o.id), max = BuildCore.PenExtraMax[k];
                // The herd shown adds the purchased animals to the shelter's base herd; for
                // example, a base of 3 with 2 extras displays 5.
                int amt = HomeAnimals.Herd[k] + extra;
                Rect card = new Rect(0f, i * 96f, cw, 88f);
                HomeCard(card, HomeAnimals.GoodColors[k], false, false);
                DrawIcon(new Rect(card.x + 10f, card.y + 6f, 76f, 76f), ObjIcon(o.kind), "house", HomeAnimals.GoodColors[k], 1f);
                Gui.TextFit(new Rect(card.x + 96f, card.y + 10f, 330f, 24f), PenName(o.kind), 17, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(card.x + 96f, card.y + 36f, 330f, 20f),
                    amt + " " + HomeAnimals.HerdNames[k] + "  •  produz " + HomeAnimals.GoodNames[k].ToLowerInvariant(),
                    13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // The bar fills by bought animals over the cap, so 2 of 5 draws at 0.4.
                Bar(new Rect(card.x + 96f, card.y + 62f, 300f, 10f), extra / (float)max, HomeAnimals.GoodColors[k]);
                Gui.Text(new Rect(card.x + 404f, card.y + 56f, 120f, 22f), "+" + extra + " de " + max, 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                int price = HomeAnimals.AnimalPrice[k];
                // A shelter at its cap shows a label instead of the buy button, so nothing more
                // can be bought for it.
                if (extra >= max) Gui.Text(new Rect(card.xMax - 280f, card.y + 26f, 260f, 36f), "abrigo cheio", 15, C("8ae06a"), TextAnchor.MiddleCenter, 1);
                else if (Gui.Button(new Rect(card.xMax - 280f, card.y + 22f, 260f, 44f),
                        "+1 " + HomeAnimals.OneName[k] + "  •  " + price.ToString("N0"), C("e0a94a"), 14, false))
                {
                    // The gold check is skipped when BmFree is set. On failure the loop moves on
                    // to the next card, so nothing is changed and no gold is spent.
                    if (!BmFree && Save.gold < price) { Toast("Ygras insuficientes", "custa " + price.ToString("N0"), C("")); continue; }
                    if (!DoOp(v, new BuildOp(16, o.id, 0, 0))) continue;
                    // Gold is taken only after DoOp accepted the op, so a rejected purchase costs
                    // nothing.
                    if (!BmFree) Save.gold -= price;
                    // The op is flushed before PetHerd and the save run.
                    FlushOps(v);
                    Sfx.Play(Snd.Coin, 0.7f, 1.1f, 0f); PetHerd(v, o.id); WorldSave.Save();
                }
            }
            GUI.EndScrollView();
        }

        // Todos os oito abrigos: cada um com o bonequinho dentro. Escolher um põe a
        // peça na mão no modo construção.
        void FairPens(BuildView v, Rect m)
        {
            Gui.Text(new Rect(m.x, m.y, m.width, 22f), "Abrigos: " + v.plot.PenCount() + " de " + 12 + "  •  escolha um e ele vai para a sua mão no modo construção (botão direito põe)",
                13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Rect sv = new Rect(m.x, m.y + 30f, m.width, m.height - 30f);
            // The column count fits 260-wide cards on a 270 stride into the scroll width, with at
            // least one column. For example, a 600-wide view gives (600-18+10)/270 ≈ 2.19, which
            // floors to 2 columns and 4 rows, so the content is 1040 units tall.
            int cols = Mathf.Max(1, Mathf.FloorToInt((sv.width - 18f + 10f) / 270f));
            int total = 8;
            homeScroll = GUI.BeginScrollView(sv, homeScroll,
                new Rect(0, 0, sv.width - 18f, Mathf.CeilToInt(total / (float)cols) * 260f));
            for (int n = 0; n < total; n++)
            {
                // The eight cards map to kinds 120 through 127, and k is the matching table index.
                int kind = 120 + n; int k = kind - 120;
                Rect r = new Rect((n % cols) * 270f, (n / cols) * 260f, 260f, 250f);
                // Only the last three shelters (n of 5, 6 and 7) get the badge.
                bool fresh = n >= 5;
                HomeCard(r, HomeAnimals.GoodColors[k], false, false);
                DrawIcon(new Rect(r.x + 75f, r.y + 6f, 110f, 110f), ObjIcon(kind), "house", HomeAnimals.GoodColors[k], 1f);
                if (fresh)
                {
                    Rect badge = new Rect(r.x + 10f, r.y + 10f, 58f, 20f);
                    Gui.RoundRect(badge, C("e0a94a"), 10f);
                    Gui.Text(badge, "NOVO", 11, new Color(0.18f, 0.12f, 0.04f), TextAnchor.MiddleCenter, 1);
                }
                Gui.TextFit(new Rect(r.x + 8f, r.y + 118f, 244f, 22f), HomeAnimals.PenNames[k], 16, Color.white, TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(r.x + 8f, r.y + 140f, 244f, 18f),
                    HomeAnimals.Herd[k] + " " + HomeAnimals.HerdNames[k] + " → " + HomeAnimals.GoodNames[k] + "  •  " + HomeAnimals.Left(BuildCore.PenSecs[k]),
                    12, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                Gui.TextFit(new Rect(r.x + 8f, r.y + 158f, 244f, 18f),
                    "come " + FeedText(k, 1) + " ou 1 Ração  •  vende a " + HomeAnimals.GoodSell[k],
                    11, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                if (Gui.Button(new Rect(r.x + 14f, r.yMax - 50f, 232f, 38f),
                        "Pôr na ilha  •  " + HomeAnimals.PenPrice[k].ToString("N0"), C("e0a94a"), 14, false))
                {
                    homeUi = 0;   // fecha a casinha para ver a peça indo para a sua mão
                    // Entering build mode is tried only when a player exists. BmOn is checked
                    // again below because that attempt may not turn build mode on.
                    if (player != null && !BmOn) TryEnterBuildMode(player.transform.position);
                    if (BmOn)
                    {
                        // The shelter goes into the selected build-bar slot, and bmGhostSig is
                        // cleared after the slot changes.
                        EnsureBuildBar(); Save.buildBar[bmSel] = BuildTools.Slot(3, kind); bmGhostSig = "";
                        Toast("Modo construção", HomeAnimals.PenNames[k] + " na mão  •  botão direito: pôr  •  Q/E: girar", BmCol);
                    }
                }
            }
            GUI.EndScrollView();
        }

        void FarmUse(BuildView v, int cropPos, BuildCrop crop, bool tool)
        {
            // now is read once so the Ready and Dry checks below all compare against the same
            // time.
            long now = v.Now;
            if (crop == null)   // canteiro vazio: plantar
            {
                // Only a view with canBuild may plant, while watering an existing crop has no such
                // check.
                if (!v.canBuild) { Toast("Plantar", "só o dono planta aqui", C("")); return; }
                int s = bmSeed;
                // bmSeed must name one of the eight seed types; any other value, including a
                // negative one, asks the player to pick a seed.
                if (s < 0 || s >= 8) { Toast("Plantar", "escolha uma semente na barra", C("")); return; }
                if (!BmFree && Save.seeds[s] <= 0) { Toast("Sem sementes de " + HomeFarm.Names[s], SeedSource(s), C("")); return; }
                // Planting stops once the plot holds 240 crops.
                if (v.plot.crops.Count >= 240) { Toast("Plantar", "limite de plantas deste terreno", C("")); return; }
                if (!DoOp(v, new BuildOp(6, cropPos, s, 0))) return;
                // The seed is used up only after the plant op succeeds, and it is never taken in
                // free build mode.
                if (!BmFree) Save.seeds[s]--;
                Sfx.Play(Snd.Pluck, 0.5f, 1.2f, 0f);
                FarmFx(v, cropPos, HomeFarm.Colors[s]); return;
            }
            // A ready crop is harvested first, even if it is also dry. A dry crop is watered, and
            // any other crop only gets a toast with its remaining time. The crop type is clamped
            // to 0..7 before it indexes the name and color tables.
            if (HomeFarm.Ready(crop, now)) HarvestCrop(v, cropPos, crop);
            else if (BuildPlot.Dry(crop, now)) WaterCrop(v, cropPos);
            else Toast(HomeFarm.Names[Mathf.Clamp((int)crop.type, 0, 7)],
                "regada  •  pronta em " + HomeFarm.TimeLeft(crop, now),
                HomeFarm.Colors[Mathf.Clamp((int)crop.type, 0, 7)]);
        }

        static string SeedSource(int s)
        {
            // A seed whose price is zero or below is treated as unbuyable and points to the rare
            // sources instead of the shop.
            if (HomeFarm.SeedPrice[s] <= 0) return "sementes raras: chefes, eventos e o Passe";
            return "compre com o Mestre de Obras (Himmelstor e vilas)";
        }

        bool WaterCrop(BuildView v, int pos)
        {
            // Returns false without sound or effect when the water op is rejected. It does not
            // flush; callers that water in a batch call FlushOps afterwards.
            if (!DoOp(v, new BuildOp(7, pos, 0, 0))) return false;
            Sfx.Play(Snd.Splash, 0.35f, 1.4f, 0f);
            FarmFx(v, pos, C("63b6ff"));
            return true;
        }

        void HarvestCrop(BuildView v, int pos, BuildCrop crop)
        {
            if (!v.canBuild) { Toast("Colheita", "só o dono colhe  •  você pode regar", C("")); return; }
            int s = Mathf.Clamp((int)crop.type, 0, 7);
            // The harvest op runs before any yield is rolled, so a rejected harvest gives nothing.
            if (!DoOp(v, new BuildOp(8, pos, 0, 0))) return;
            int amt = HomeFarm.Yield(s, farmRng);
            // A negative terr means no territory, and the short-circuit then skips the deposit.
            // The harvest also lands in Save.harvest when the territory deposit returns false.
            if (v.terr < 0 || !DepositToTerritory(v.terr, s, amt)) Save.harvest[s] += amt;
            // Seed type 7 returns a seed 10% of the time, and every other type 35%.
            bool seed = farmRng.NextDouble() < (s == 7 ? 0.1 : 0.35);
            if (seed) Save.seeds[s]++;
            Sfx.Play(Snd.Munch, 0.5f, 1.2f, 0f);
            // The floating text sits 0.8 above the bed's surface at the cell center, higher than
            // the 0.3 burst in FarmFx.
            Vector3 mp = v.origin + new Vector3(BuildCore.PX(pos) + 0.5f, BuildCore.YOf(BuildCore.PYH(pos)) + 0.8f, BuildCore.PZ(pos) + 0.5f);
            Fx.Text("+" + amt + " " + HomeFarm.Names[s] + (seed ? "  +1 semente" : ""), mp, HomeFarm.Colors[s], 0.8f, 1.2f);
            FarmFx(v, pos, HomeFarm.Colors[s]);
            WorldSave.Save();
        }

        void FarmFx(BuildView v, int pos, Color c)
        {
            Vector3 cp = v.origin + new Vector3(BuildCore.PX(pos) + 0.5f, BuildCore.YOf(BuildCore.PYH(pos)) + 0.3f, BuildCore.PZ(pos) + 0.5f);
            // The burst is made inside a NetSync.Local scope, which is disposed as soon as the
            // burst call returns.
            using (NetSync.Scope _ = NetSync.Local()) Fx.Burst(cp, c, 8, 2.2f, 0.09f, 0.45f, 2f, 0.6f, null);
        }

        void WaterAll(BuildView v)
        {
            if (v == null) return;
            long now = v.Now; List<int> poses = new List<int>();
            foreach (KeyValuePair<int, BuildCrop> kv in v.plot.crops)
                if (BuildPlot.Dry(kv.Value, now) && !HomeFarm.Ready(kv.Value, now)) poses.Add(kv.Key);
            if (poses.Count == 0)
            {
                // An empty plot and a fully watered plot get different messages.
                Toast("Poço", v.plot.crops.Count == 0 ? "nenhuma plantação ainda" : "todas as plantas já estão regadas", C("63b6ff"));
                return;
            }
            int n = 0;
            // n counts only the ops DoOp accepted, so the toast reports crops actually watered,
            // and all of them are flushed together once.
            foreach (int pos in poses) if (DoOp(v, new BuildOp(7, pos, 0, 0))) n++;
            FlushOps(v);
            Sfx.Play(Snd.Splash, 0.6f, 1.1f, 0f);
            Toast("Poço", n + " planta(s) regada(s)  •  crescem em dobro por 1 hora", C("63b6ff"));
        }

        void UpdateFarmPrompt(Vector3 pp)
        {
            // The interactable is created and registered once. After that only its prompt and
            // position change, and it offers itself only while a prompt exists and build mode is
            // off.
            if (farmIt == null)
            {
                farmIt = new Interactable { radius = 3.4f,
                    available = () => farmPrompt.Length > 0 && !BmOn,
                    use = () => FarmNearby() };
                interactables.Add(farmIt);
            }
            // Clearing the prompt first means any early return below leaves the interactable
            // unavailable.
            farmPrompt = ""; farmView = null;
            BuildView zv = inHome ? homeView : BuildZoneAt(pp);
            if (zv == null || zv.plot.crops.Count == 0) return;
            long now = zv.Now;
            int pick = 0, water = 0; float best = float.MaxValue;
            foreach (KeyValuePair<int, BuildCrop> kv in zv.plot.crops)
            {
                Vector3 cp = zv.origin + new Vector3(BuildCore.PX(kv.Key) + 0.5f, BuildCore.YOf(BuildCore.PYH(kv.Key)), BuildCore.PZ(kv.Key) + 0.5f);
                // Crops more than 3 units above or below the player, or more than 3.2 units away
                // on the flat, are ignored. FarmNearby uses the same two limits.
                if (Mathf.Abs(cp.y - pp.y) > 3f) continue;
                float d = Combat.Flat(cp - pp).magnitude;
                if (d > 3.2f) continue;
                bool ready = HomeFarm.Ready(kv.Value, now);
                // Ready crops count as pickable only for a view that can build. A crop that is
                // neither pickable nor dry is skipped and cannot pull the interaction point.
                if (ready && zv.canBuild) pick++;
                else if (!ready && BuildPlot.Dry(kv.Value, now)) water++;
                else continue;
                // The interaction point moves to the nearest crop that was counted.
                if (d < best) { best = d; farmIt.pos = cp; }
            }
            if (pick == 0 && water == 0) return;
            farmView = zv;
            // Both counts go into one prompt when both are set. For example, pick 2 and water 1
            // gives "Colher 2 e regar 1 planta(s)".
            farmPrompt = pick > 0 && water > 0 ? "Colher " + pick + " e regar " + water + " planta(s)"
                : pick > 0 ? "Colher " + pick + " planta(s)" : "Regar " + water + " planta(s)";
            farmIt.prompt = farmPrompt;
        }

        void FarmNearby()
        {
            // Acts on the view chosen by the last UpdateFarmPrompt, but it measures distances
            // again from the player's position at the moment of use.
            BuildView zv = farmView;
            if (zv == null || player == null) return;
            Vector3 pp = player.transform.position; long now = zv.Now;
            List<KeyValuePair<int, BuildCrop>> near = new List<KeyValuePair<int, BuildCrop>>();
            foreach (KeyValuePair<int, BuildCrop> kv in zv.plot.crops)
            {
                Vector3 cp = zv.origin + new Vector3(BuildCore.PX(kv.Key) + 0.5f, BuildCore.YOf(BuildCore.PYH(kv.Key)), BuildCore.PZ(kv.Key) + 0.5f);
                if (Mathf.Abs(cp.y - pp.y) > 3f || Combat.Flat(cp - pp).magnitude > 3.2f) continue;
                // Nearby crops are copied into a list before any harvest or water op runs, so the
                // dictionary is not enumerated during those calls.
                near.Add(kv);
            }
            foreach (KeyValuePair<int, BuildCrop> kv in near)
            {
                // Ready crops are harvested only by a view that can build, and otherwise they are
                // left alone rather than watered.
                if (HomeFarm.Ready(kv.Value, now)) { if (zv.canBuild) HarvestCrop(zv, kv.Key, kv.Value); }
                else if (BuildPlot.Dry(kv.Value, now)) WaterCrop(zv, kv.Key);
            }
            FlushOps(zv);
        }

        static string NeedText(int[] need)
        {
            StringBuilder sb = new StringBuilder();
            // need is read as pairs of product id and amount, and a trailing odd entry is ignored.
            // For example, {3, 2, 5, 1} lists "2" of product 3 and then "1" of product 5. An empty
            // array gives an empty string.
            for (int i = 0; i + 1 < need.Length; i += 2)
            { if (sb.Length > 0) sb.Append(", "); sb.Append(need[i + 1]).Append(' ').Append(HomeFarm.PName(need[i])); }
            return sb.ToString();
        }

        bool HasNeed(int[] need)
        {
            // Uses the same pair layout as NeedText and fails on the first product the harvest
            // stock lacks. An empty array always passes.
            for (int i = 0; i + 1 < need.Length; i += 2)
                if (Save.harvest[need[i]] < need[i + 1]) return false;
            return true;
        }

        void OpenKitchen(bool alchemy) { OpenHomeUi(alchemy ? 4 : 3, 0); }

        // Peça animada ("Mexe") presa em p; devolve o nó para os filhos.
        Transform AnimPart(Transform p, Vector3 lp, int mode, float speed, float amp, Vector3 axis)
        {
            Transform t = new GameObject("Mexe").transform;
            t.SetParent(p, false); t.localPosition = lp;
            // While buildRec is set, the new node gets its own empty box list in it.
            if (buildRec != null) buildRec[t] = new List<WorldGen.Box>();
            HomeAnim a = t.gameObject.AddComponent<HomeAnim>();
            a.mode = mode; a.speed = speed; a.amp = amp; a.axis = axis;
            return t;
        }

        // Luz só na peça pronta
        void ItemLight(Transform p, Vector3 lp, Color c, float range, float inten, bool solid)
        {
            if (!solid) return;
            GameObject g = new GameObject("Luz"); g.transform.SetParent(p, false); g.transform.localPosition = lp;
            Light l = g.AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.range = range; l.intensity = inten; l.shadows = LightShadows.None;
        }
    }
}
