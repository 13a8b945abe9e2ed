/*
 * Supports the home island UI: tab, theme and sky tables, potion and dish recipes, icon drawing,
 * and the scenery signature checked against the one stored when scenery is built. OnHomeTheme
 * rebuilds nature, sea, scenery and the portal photo after a theme change. Pen animals are spawned
 * per pen from the herd size plus extras, added one at a time after a fair purchase, and removed
 * per pen or all at once. The vendor panels charge through VendorPay, which is skipped in free
 * build mode, and save right after each purchase or sale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Ilha do Lar: textos e cores das abas, receitas da cozinha e da alquimia, o Mestre de Obras
    // (blocos, sementes, ração e compra da colheita) e os bichos dos abrigos.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Scroll position shared by the blocks and sell panels, so it carries over when switching
        /// between them.
        /// </summary>
        Vector2 homeScroll;
        BuildView farmView;                                       // o lote das plantas perto (prompt do F)
        static readonly Color BmInvCol = new Color(1f, 0.8f, 0.45f);

        // ---- abas e textos ----
        static readonly string[] IslandTabs = { "Ilha", "Tema", "Céu", "Visitas", "Vizinhas" };
        /// <summary>
        /// Index-aligned with IslandTabs.
        /// </summary>
        static readonly string[] IslandTabIcons = { "house", "palette", "sun", "lock", "people" };
        // temas: 0 prado, 1 praia, 2 neve, 3 outono, 4 primavera
        static readonly string[] HomeThemeNames = { "Prado", "Praia Tropical", "Neve", "Outono", "Primavera" };
        /// <summary>
        /// Indexed by theme number, like HomeThemeNames, HomeTint and HomeFog.
        /// </summary>
        static readonly string[] HomeThemeDesc =
        {
            "grama verde, árvores frondosas e flores do campo",
            "areia clara, palmeiras e mar turquesa",
            "pinheiros, neve funda, cristais de gelo e bonecos de neve",
            "folhas cor de fogo, cogumelos e tapete de folhas",
            "cerejeiras em flor, lanternas de pedra e pétalas",
        };
        static readonly Color[] HomeTint =
        {
            new Color(0.5f, 0.82f, 0.42f), new Color(0.32f, 0.84f, 0.78f), new Color(0.78f, 0.88f, 0.98f),
            new Color(0.94f, 0.58f, 0.28f), new Color(1f, 0.7f, 0.82f),
        };
        static readonly Color[] HomeFog =
        {
            new Color(0.72f, 0.86f, 1f), new Color(0.78f, 0.95f, 1f), new Color(0.86f, 0.9f, 0.97f),
            new Color(0.95f, 0.84f, 0.7f), new Color(0.98f, 0.9f, 0.95f),
        };
        /// <summary>
        /// Six skies, index-aligned with SkyDesc.
        /// </summary>
        static readonly string[] HomeSkyNames = { "Dia claro", "Nublado", "Noite estrelada", "Aurora boreal", "Neblina da manhã", "Entardecer" };
        static readonly string[] SkyDesc =
        {
            "sol alto e nuvens brancas",
            "céu cinzento e luz suave, sem chuva",
            "lua e estrelas o tempo todo",
            "noite fria com a aurora dançando no céu",
            "amanhecer com névoa sobre o mar",
            "o sol se pondo, tudo em laranja",
        };
        static readonly int[] HomeExpandPrice = { 5000, 15000, 40000, 100000 };   // do tamanho 0→1 até 3→4
        static readonly string[] VendorTabs = { "Blocos", "Sementes", "Ração", "Vender" };
        static readonly string[] VendorTabIcons = { "hammer", "star", "heart", "coin" };
        /// <summary>
        /// Price of one ration: 10 rations cost 400.
        /// </summary>
        const int RationPrice = 40;
        static readonly string[] BmObjCats = { "Tudo", "Casas e oficinas", "Fazenda", "Natureza", "Praça e jardim", "Móveis", "Luzes e feira" };
        static readonly string[] BmObjCatIcons = { "star", "house", "heart", "sun", "map", "chest", "flame" };
        /// <summary>
        /// Index into BmObjCats for the selected object category.
        /// </summary>
        int bmObjCat;

        // grupos da bancada de obras, na ordem das categorias de bloco
        static List<string> BenchGroups
        {
            // Rebuilt on every access: each block category appears once, in BlockDefs.Cats order,
            // and only if at least one bench recipe uses it.
            get
            {
                var l = new List<string>();
                foreach (string c in BlockDefs.Cats)
                    foreach (BenchRecipe b in BenchRecipes)
                        if (b.group == c) { l.Add(c); break; }
                return l;
            }
        }

        // ---- receitas (need = pares colheita/produto, quantidade) ----
        sealed class HomeRecipe
        {
            public string name, desc;
            /// <summary>
            /// Flat pairs: {6, 2, 12, 1} means 2 of item 6 and 1 of item 12.
            /// </summary>
            public int[] need;
            /// <summary>
            /// Applied to the WorldMode once the recipe is made.
            /// </summary>
            public Action<WorldMode> fx;
        }
        static readonly HomeRecipe[] Potions =
        {
            new HomeRecipe { name = "Tônico de Ervas", desc = "cura metade da vida e regenera por 5 min", need = new[] { 5, 3 },
                fx = w => { if (w.player != null) w.player.hp = Mathf.Min(w.player.maxHp, w.player.hp + w.player.maxHp * 0.5f); w.AddBuff(BuffKind.Regen, 300f, "Tônico de Ervas"); } },
            new HomeRecipe { name = "Elixir de Mana", desc = "-12% de recarga por 5 min", need = new[] { 6, 2, 12, 1 },
                fx = w => w.AddBuff(BuffKind.Cooldown, 300f, "Elixir de Mana") },
            new HomeRecipe { name = "Essência Celeste", desc = "+8% de crítico por 10 min", need = new[] { 7, 1, 6, 1 },
                fx = w => w.AddBuff(BuffKind.Crit, 600f, "Essência Celeste") },
            new HomeRecipe { name = "Hidromel Dourado", desc = "+15% de dano por 5 min", need = new[] { 12, 2, 0, 2 },
                fx = w => w.AddBuff(BuffKind.Damage, 300f, "Hidromel Dourado") },
        };
        static readonly HomeRecipe[] Dishes =
        {
            new HomeRecipe { name = "Pão de Trigo", desc = "regenera a vida por 5 min", need = new[] { 0, 3 }, fx = w => w.AddBuff(BuffKind.Regen, 300f, "Pão de Trigo") },
            new HomeRecipe { name = "Sopa de Legumes", desc = "regenera a vida por 10 min", need = new[] { 1, 2, 2, 2 }, fx = w => w.AddBuff(BuffKind.Regen, 600f, "Sopa de Legumes") },
            new HomeRecipe { name = "Torta de Abóbora", desc = "+XP por 10 min", need = new[] { 4, 2, 0, 1, 8, 1 }, fx = w => w.AddBuff(BuffKind.Xp, 600f, "Torta de Abóbora") },
            new HomeRecipe { name = "Taça de Morango", desc = "+10% de velocidade por 5 min", need = new[] { 3, 3, 9, 1 }, fx = w => w.AddBuff(BuffKind.Speed, 300f, "Taça de Morango") },
            new HomeRecipe { name = "Salada da Horta", desc = "regenera e cura um pouco", need = new[] { 1, 1, 2, 1, 5, 1 },
                fx = w => { if (w.player != null) w.player.hp = Mathf.Min(w.player.maxHp, w.player.hp + w.player.maxHp * 0.25f); w.AddBuff(BuffKind.Regen, 300f, "Salada da Horta"); } },
            new HomeRecipe { name = "Omelete", desc = "+15% de dano por 5 min", need = new[] { 8, 2, 2, 1 }, fx = w => w.AddBuff(BuffKind.Damage, 300f, "Omelete") },
            new HomeRecipe { name = "Panquecas com Mel", desc = "+XP por 15 min", need = new[] { 0, 2, 8, 1, 12, 1 }, fx = w => w.AddBuff(BuffKind.Xp, 900f, "Panquecas com Mel") },
            new HomeRecipe { name = "Queijo de Cabra", desc = "+8% de crítico por 5 min", need = new[] { 13, 2 }, fx = w => w.AddBuff(BuffKind.Crit, 300f, "Queijo de Cabra") },
            new HomeRecipe { name = "Pudim de Mel", desc = "-12% de recarga por 5 min", need = new[] { 9, 1, 8, 1, 12, 1 }, fx = w => w.AddBuff(BuffKind.Cooldown, 300f, "Pudim de Mel") },
            new HomeRecipe { name = "Bolo de Cenoura", desc = "+10% de velocidade por 10 min", need = new[] { 1, 2, 0, 1, 8, 1 }, fx = w => w.AddBuff(BuffKind.Speed, 600f, "Bolo de Cenoura") },
        };

        // ícone pintado (ou o glifo na cor, se ainda não há textura)
        void DrawIcon(Rect r, Texture2D tex, string glyph) => DrawIcon(r, tex, glyph, Color.white, 1f);
        /// <summary>
        /// Without a texture, draws the glyph at 60% of the cell's shorter side, centred and tinted
        /// with col. With a texture, col is ignored and only the alpha applies.
        /// </summary>
        void DrawIcon(Rect r, Texture2D tex, string glyph, Color col, float alpha = 1f)
        {
            if (tex == null)
            {
                float s = Mathf.Min(r.width, r.height) * 0.6f;
                Gui.Glyph(new Rect(r.center.x - s / 2f, r.center.y - s / 2f, s, s), glyph, new Color(col.r, col.g, col.b, col.a * alpha));
                return;
            }
            Color prev = GUI.color;
            // Only the alpha is scaled, and GUI.color is put back afterwards so later widgets
            // aren't dimmed.
            GUI.color = new Color(prev.r, prev.g, prev.b, prev.a * alpha);
            GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        /// <summary>
        /// Null when the view has no grove.
        /// </summary>
        List<ResNode> GroveOf(BuildView v) => v != null && resNodes.TryGetValue(v, out var list) ? list : null;

        // ---- cenário da ilha ----
        // assinatura do que o cenário respeita: tema, tamanho, vitrine e o que foi posto no lote
        static long SceneSig(BuildView v)
        {
            // A missing view or plot gives 0.
            if (v == null || v.plot == null) return 0;
            long h = v.plot.theme * 31L + v.plot.size * 7L + (v.peek ? 1 : 0);
            // Every placed object's position is folded in, so adding, moving or reordering objects
            // changes the signature.
            foreach (BuildObj o in v.plot.objs) h = h * 1000003L ^ (uint)o.pos;
            // Only the number of blocks enters, shifted into the high bits.
            return h ^ ((long)v.plot.blocks.Count << 40);
        }

        // o tema (ou o inverno) mudou: natureza nova, mar, cenário e a foto do portal
        void OnHomeTheme(BuildView v)
        {
            // Rebuilt from the same key, so a theme change keeps the island's seed but switches
            // its look.
            v.nat = new HomeNature(v.key, v.plot.size, v.plot.theme);
            v.nat.AllChunks(v.dirty);
            // The sea is rebuilt only for the island the player is on, and only when dungeonRoot
            // exists; the old sea is removed first so BuildHomeBase doesn't leave two.
            if (v == homeView && dungeonRoot != null)
            {
                var old = dungeonRoot.Find("Mar da Ilha");
                if (old != null) Destroy(old.gameObject);
                BuildHomeBase(v);
            }
            BuildIslandScenery(v);
            // The portal photo is retaken 2 s later, only for the player's own island.
            if (v == homeView && v.mine) QueueHomeSnap(2f);
        }

        // ---- bichos dos abrigos ----
        void SetupPen(BuildView v, BuildObj o, Transform penT, Vector3 wp)
        {
            // The pen's animal kind is its object kind minus PenKind0, clamped to the herd table.
            int k = Mathf.Clamp(o.kind - BuildCore.PenKind0, 0, HomeAnimals.Herd.Length - 1);
            // Base herd size plus the extra animals recorded for this pen.
            int n = HomeAnimals.Herd[k] + v.plot.Extra(o.id);
            for (int i = 0; i < n; i++) AddPenAnimal(v, o.id, k, penT, wp, i, n);
        }

        FarmAnimal AddPenAnimal(BuildView v, int penId, int k, Transform penT, Vector3 wp, int i, int n)
        {
            // Seed penId*16+i gives each animal in a pen a different step phase.
            var fa = MakeAnimal(penT, k, penId * 16 + i);
            // Spreads the animals evenly around the pen with some jitter: with n=4, animal i
            // starts at i×90° plus up to 54°.
            float a = (i + UnityEngine.Random.value * 0.6f) * Mathf.PI * 2f / Mathf.Max(1, n);
            // Starting distance runs from 0.6 up to half the pen's roam radius.
            Vector3 p = wp + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * UnityEngine.Random.Range(0.6f, HomeAnimals.Roam[k] * 0.5f);
            fa.pen = penId; fa.v = v; fa.home = wp; fa.roam = HomeAnimals.Roam[k];
            fa.pos = p; fa.target = p;
            fa.yaw = UnityEngine.Random.Range(0f, 360f);
            fa.timer = UnityEngine.Random.Range(0.5f, 2.5f);
            fa.t.position = p;
            v.animals.Add(fa);
            return fa;
        }

        // um bicho novo comprado na feira entra no abrigo na hora
        void PetHerd(BuildView v, int penId)
        {
            BuildObj o = v != null ? v.plot.FindObj(penId) : null;
            if (o == null || !v.objGo.TryGetValue(penId, out GameObject go) || go == null) return;
            int k = Mathf.Clamp(o.kind - BuildCore.PenKind0, 0, HomeAnimals.Herd.Length - 1);
            // The recomputed count already includes the new animal, so it takes index n-1, the
            // last slot.
            int n = HomeAnimals.Herd[k] + v.plot.Extra(penId);
            var fa = AddPenAnimal(v, penId, k, go.transform, go.transform.position, n - 1, n);
            using (NetSync.Local()) Fx.Burst(fa.t.position + Vector3.up * 0.5f, HomeAnimals.GoodColors[k], 12, 3f, 0.1f, 0.6f);
        }

        void DropPen(BuildView v, int id)
        {
            // Walks backwards so RemoveAt doesn't skip the next entry.
            for (int i = v.animals.Count - 1; i >= 0; i--)
            {
                FarmAnimal a = v.animals[i];
                if (a.pen != id) continue;
                if (a.t != null) Destroy(a.t.gameObject);
                v.animals.RemoveAt(i);
            }
        }

        void ClearPens(BuildView v)
        {
            foreach (FarmAnimal a in v.animals) if (a.t != null) Destroy(a.t.gameObject);
            v.animals.Clear();
        }

        // ---- Mestre de Obras ----
        bool VendorPay(int price)
        {
            // Free build mode spends no gold.
            if (BmFree) return true;
            // Not enough gold: shows the price and leaves gold unchanged.
            if (Save.gold < price) { Toast("Ygras insuficientes", "custa " + price.ToString("N0"), C(Gui.Red)); return false; }
            Save.gold -= price;
            return true;
        }

        void VendorBlocks(Rect r)
        {
            var list = new List<int>();
            // Offers block ids 1–127 that have a definition, aren't marked noBuy and have a
            // positive price.
            for (int b = 1; b < 128; b++) { BlockDefs.Def d = BlockDefs.Get(b); if (d != null && !d.noBuy && d.price > 0) list.Add(b); }
            // Cells are 230 px wide: a 700 px panel gives floor((700 − 8) / 230) = 3 columns, and
            // never fewer than 1.
            int cols = Mathf.Max(1, Mathf.FloorToInt((r.width - 18f + 10f) / 230f));
            // Content height is rows × 118 px, so the scroll view fits every card.
            homeScroll = GUI.BeginScrollView(r, homeScroll, new Rect(0, 0, r.width - 18f, Mathf.CeilToInt(list.Count / (float)cols) * 118f));
            for (int i = 0; i < list.Count; i++)
            {
                int b = list[i]; BlockDefs.Def d = BlockDefs.Get(b);
                Rect c = new Rect((i % cols) * 230f, (i / cols) * 118f, 220f, 110f);
                HomeCard(c, VendorCol, false, false);
                IsoBlock(new Rect(c.x + 8f, c.y + 8f, 64f, 64f), b, 1f);
                Gui.TextFit(new Rect(c.x + 80f, c.y + 8f, c.width - 88f, 22f), d.name, 14, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(c.x + 80f, c.y + 30f, c.width - 88f, 18f), "você tem " + Save.blocks[b], 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                Gui.Gold(new Rect(c.x + 80f, c.y + 48f, 120f, 22f), d.price, 13, TextAnchor.UpperLeft);
                // VendorPay runs only after a click, because && short-circuits, and the save is
                // written after each purchase.
                foreach (int q in new[] { 1, 10 })
                    if (Gui.Button(new Rect(c.x + (q == 1 ? 8f : 114f), c.yMax - 34f, 98f, 28f), "+" + q, C("e0a94a"), 13, false) && VendorPay(d.price * q))
                    { Save.blocks[b] += q; Sfx.Play(Snd.Coin, 0.5f, 1.1f, 0f); WorldSave.Save(); }
            }
            GUI.EndScrollView();
        }

        void VendorSeeds(Rect r)
        {
            int shown = 0;
            for (int s = 0; s < HomeFarm.Count; s++)
            {
                Rect c = new Rect(r.x, r.y + shown * 92f, r.width, 84f);
                int price = HomeFarm.SeedPrice[s];
                HomeCard(c, HomeFarm.Colors[s], false, false);
                DrawIcon(new Rect(c.x + 10f, c.y + 6f, 72f, 72f), PantryIcon(s), "leaf", HomeFarm.Colors[s], 1f);
                Gui.TextFit(new Rect(c.x + 96f, c.y + 10f, 360f, 24f), "Semente de " + HomeFarm.Names[s], 17, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(c.x + 96f, c.y + 38f, 420f, 20f), "você tem " + Save.seeds[s] + "  •  cresce em " + HomeAnimals.Left(HomeFarm.GrowSecs[s]) + "  •  a colheita vende a " + HomeFarm.SellPrice[s], 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // Seeds with no price show where to get them instead of buy buttons.
                if (price <= 0) Gui.TextFit(new Rect(c.xMax - 300f, c.y + 24f, 280f, 36f), SeedSource(s), 12, Gui.GlassHint, TextAnchor.MiddleRight, 0);
                else
                    foreach (int q in new[] { 1, 5 })
                        if (Gui.Button(new Rect(c.xMax - (q == 1 ? 300f : 150f), c.y + 20f, 140f, 44f), "+" + q + "  •  " + (price * q).ToString("N0"), C("e0a94a"), 14, false) && VendorPay(price * q))
                        { Save.seeds[s] += q; Sfx.Play(Snd.Coin, 0.5f, 1.1f, 0f); WorldSave.Save(); }
                shown++;
            }
        }

        void VendorFeed(Rect r)
        {
            Rect c = new Rect(r.x, r.y, r.width, 120f);
            HomeCard(c, C("d8c07e"), false, false);
            Gui.Glyph(new Rect(c.x + 24f, c.y + 30f, 56f, 56f), "heart", C("d8c07e"));
            Gui.Text(new Rect(c.x + 100f, c.y + 14f, 400f, 28f), "Ração", 20, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(c.x + 100f, c.y + 46f, c.width - 460f, 40f), "alimenta qualquer abrigo no lugar da colheita  •  você tem " + Save.animalFeed, 13, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            foreach (int q in new[] { 1, 10 })
                if (Gui.Button(new Rect(c.xMax - (q == 1 ? 330f : 170f), c.y + 38f, 150f, 44f), "+" + q + "  •  " + (RationPrice * q).ToString("N0"), C("e0a94a"), 14, false) && VendorPay(RationPrice * q))
                { Save.animalFeed += q; Sfx.Play(Snd.Coin, 0.5f, 1.1f, 0f); WorldSave.Save(); }
            // Shows which harvest the first two pens eat, using FeedText with one portion.
            Gui.TextFit(new Rect(r.x, c.yMax + 16f, r.width, 40f), "Os bichos também comem a colheita da horta: " + FeedText(0, 1) + " para as galinhas, " + FeedText(1, 1) + " para as vacas...", 13, Gui.GlassHint, TextAnchor.UpperLeft, 0);
        }

        void VendorSell(Rect r)
        {
            int cols = 2; float cw = (r.width - 18f - 12f) / cols;
            // Sixteen products in two columns make 8 rows of 90 px.
            homeScroll = GUI.BeginScrollView(r, homeScroll, new Rect(0, 0, r.width - 18f, Mathf.CeilToInt(16 / (float)cols) * 90f));
            for (int i = 0; i < 16; i++)
            {
                Rect c = new Rect((i % cols) * (cw + 12f), (i / cols) * 90f, cw, 82f);
                int have = Save.harvest[i], each = HomeFarm.PSell(i);
                HomeCard(c, HomeFarm.PColor(i), false, false);
                DrawIcon(new Rect(c.x + 10f, c.y + 8f, 64f, 64f), PantryIcon(i), "leaf", HomeFarm.PColor(i), have > 0 ? 1f : 0.4f);
                Gui.TextFit(new Rect(c.x + 84f, c.y + 10f, cw - 330f, 24f), HomeFarm.PName(i), 16, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(c.x + 84f, c.y + 38f, cw - 330f, 20f), "você tem " + have + "  •  " + each + " cada", 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                for (int b = 0; b < 2; b++)
                {
                    // The second button sells the whole stock; both are skipped when the player
                    // has none.
                    int q = b == 0 ? 1 : have;
                    if (have <= 0) break;
                    if (Gui.Button(new Rect(c.xMax - (b == 0 ? 236f : 122f), c.y + 20f, 110f, 42f), b == 0 ? "Vender 1" : "Vender tudo", C("8ae06a"), 13, false))
                    {
                        Save.harvest[i] -= q; Save.gold += q * each;
                        Sfx.Play(Snd.Coin, 0.6f, 1.2f, 0f);
                        Toast("Vendido", q + " " + HomeFarm.PName(i) + "  •  +" + (q * each).ToString("N0") + " Ygras", VendorCol);
                        WorldSave.Save();
                        // Stops after a sale, so the "sell all" button doesn't run this frame with
                        // the old count.
                        break;
                    }
                }
            }
            GUI.EndScrollView();
        }
    }
}
