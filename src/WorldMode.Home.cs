/*
 * Draws and handles, in the same GUI pass, the home-island windows. These are an island window
 * with tabs for size and expansion, theme, sky, visit permissions and neighbor islands; a kitchen
 * or alchemy window that turns pantry counts in Save.harvest into dishes and potions; and a vendor
 * window that hands each tab to its own drawer. The island and vendor windows share homeUiTab and
 * homeScroll, and switching tabs resets the scroll. Plot changes go through DoOp with a BuildOp,
 * and theme and sky ops are then pushed with FlushOps. Changes to gold, permissions or harvest are
 * written with WorldSave.Save().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
// ---------------------------------------------------------------------------
// ILHA DO LAR: ILHA, COZINHA, ALQUIMIA E VENDEDOR
// ---------------------------------------------------------------------------
public partial class WorldMode
{
    void DrawIslandUi()
    {
        // When the player is not on an island, v stays null. Every tab drawer except the
        // permissions tab reads v.plot, so the code below keeps those tabs from being drawn.
        var v = inHome ? homeView : null;
        string title = v == null ? "Ilha do Lar" : v.mine ? "Sua Ilha do Lar" : "Ilha de " + v.plot.ownerName;
        Rect w = HomeFrame(1120, 700, title, v == null ? "entre na sua ilha para mudar o tema, o céu e ver as vizinhas" : "", out bool closed);
        if (closed) return;
        var side = new Rect(w.x, w.y, 210, w.height);
        Gui.GlassSide(side, 22f);
        for (int i = 0; i < IslandTabs.Length; i++)
        {
            // With no view, every tab except index 3 (permissions) is locked. A locked tab shows a
            // "—" badge, and a click on it is ignored by the && !locked test.
            bool locked = (i != 3 && v == null);
            if (Gui.GlassTab(new Rect(side.x+6, side.y+8+i*54, side.width-12, 48),
                IslandTabs[i], IslandTabIcons[i], locked ? "—" : null, homeUiTab == i) && !locked)
            { homeUiTab = i; homeScroll = Vector2.zero; }
        }
        // This also covers a stale homeUiTab left over from an earlier visit or from the vendor
        // window. Without it, a tab that dereferences a null v could be drawn.
        if (v==null && homeUiTab!=3) homeUiTab=3;
        var panel = new Rect(side.xMax+22, w.y, w.xMax-side.xMax-22, w.height);
        // The default branch takes index 4 and any higher value, so an out-of-range tab falls
        // through to the neighbors list.
        switch (homeUiTab)
        {
            case 0: IslandTabInfo(v, panel); break;
            case 1: IslandTabTheme(v, panel); break;
            case 2: IslandTabSky(v, panel); break;
            case 3: IslandTabPerms(panel); break;
            default: IslandTabNeighbors(panel); break;
        }
    }
    void IslandTabInfo(BuildView v, Rect r)
    {
        // The header shows the diameter, twice the radius for the current expansion level.
        int rad = HomeNature.RadiusOf(v.plot.size);
        // Theme and sky are clamped to 0..4 and 0..5 so a corrupt plot value cannot index past
        // HomeThemeNames or HomeSkyNames. An empty ownerName falls back to the local character
        // name.
        Gui.GlassHeader(r, $"{rad*2} m de ponta a ponta",
            "dono: " + (string.IsNullOrEmpty(v.plot.ownerName) ? Save.charName : v.plot.ownerName) + "  •  tema "
            + HomeThemeNames[Mathf.Clamp((int)v.plot.theme,0,4)] + "  •  céu " + HomeSkyNames[Mathf.Clamp((int)v.plot.sky,0,5)]);
        float cw = (r.width - 24) / 3f; float y = r.y + 80;
        // Local helper laid out on a three-column grid: the column is s % 3 and the row is s / 3,
        // with a 112 px row pitch. For example, s = 4 gives column 1, row 1. The progress bar is
        // skipped when frac is negative.
        void Stat(int s, string icon, Color c, string name, string val, float frac)
        {
            var c0 = new Rect(r.x + (s % 3) * (cw + 12), y + (s / 3) * 112, cw, 100);
            HomeCard(c0, c, false, false);
            Gui.RoundRect(new Rect(c0.x + 14, c0.y + 14, 40, 40), new Color(c.r, c.g, c.b, 0.2f), 10f);
            Gui.Glyph(new Rect(c0.x + 24, c0.y + 24, 20, 20), icon, c);
            Gui.Text(new Rect(c0.x + 64, c0.y + 12, c0.width - 76, 20), name, PHay, Gui.GlassSub, TextAnchor.MiddleLeft);
            Gui.TextFit(new Rect(c0.x + 64, c0.y + 32, c0.width - 76, 28), val, 20, Color.white, TextAnchor.MiddleLeft, 1);
            if (frac >= 0f) Bar(new Rect(c0.x + 14, c0.yMax - 22, c0.width - 28, 8), frac, c);
        }
        long now = v.Now;
        int ready = 0;
        // A crop counts as ready when HomeFarm.Ready passes at the view's clock, v.Now. The same
        // timestamp is reused for pens so both counts match one moment.
        foreach (var c in v.plot.crops.Values) if (HomeFarm.Ready(c, now)) ready++;
        int pens = 0, penReady = 0;
        // Only objects whose kind BuildCore.IsPen accepts count as animal shelters. Readiness is
        // checked per pen with PenReady.
        foreach (var o in v.plot.objs) if (BuildCore.IsPen(o.kind))
        {
            pens++;
            if (v.plot.PenReady(o, now, 0)) penReady++;
        }
        List<WorldMode.ResNode> grove = GroveOf(v);
        int groveReady = 0, groveTotal = 0;
        // GroveOf may return null. In that case both counts stay zero, and stat 5 below uses a
        // fraction of 0 instead of dividing by zero.
        if (grove != null) { groveTotal = grove.Count; foreach (var g in grove) if (ResAvailable(v, g.idx)) groveReady++; }
        // There are four expansion steps, so size 2 fills the bar to 0.5.
        Stat(0, "house", HomeCol, "Tamanho", "expansão " + v.plot.size + "/" + 4, v.plot.size / 4f);
        // The cast to float keeps this from becoming integer division, which would show an empty
        // bar until the cap was reached.
        Stat(1, "block", BmInvCol, "Blocos", v.plot.blocks.Count.ToString("N0") + " / " + v.plot.MaxBlocks.ToString("N0"), v.plot.blocks.Count / (float)v.plot.MaxBlocks);
        // Objects, plants and shelters are measured against fixed caps of 300, 240 and 12. Ready
        // counts are appended only when nonzero.
        Stat(2, "chest", Color.white, "Objetos e móveis", v.plot.objs.Count + " / " + 300, v.plot.objs.Count / 300f);
        Stat(3, "leaf", C("8ae06a"), "Plantas", v.plot.crops.Count + " / " + 240 + (ready > 0 ? "  •  " + ready + " prontas" : ""), v.plot.crops.Count / 240f);
        Stat(4, "egg", Color.white, "Animais", pens + " abrigos" + (penReady > 0 ? "  •  " + penReady + " prontos" : ""), pens / 12f);
        Stat(5, "tree", Color.white, "Bosque de recursos", groveReady + " / " + groveTotal + " prontos", groveTotal > 0 ? groveReady / (float)groveTotal : 0f);
        var card = new Rect(r.x, y + 236, r.width, 120);
        HomeCard(card, HomeGold, false, false);
        Gui.Glyph(new Rect(card.x + 20, card.y + 22, 24, 24), "map", HomeGold);
        // Only the owner below the maximum size sees the buy controls. HomeExpandPrice is indexed
        // by the current size, so it needs entries for sizes 0 through 3.
        if (v.mine && v.plot.size < 4)
        {
            int price = HomeExpandPrice[v.plot.size];
            Gui.Text(new Rect(card.x + 56, card.y + 16, card.width - 300, 30), "Expandir a ilha", 20, Color.white, TextAnchor.MiddleLeft, 1);
            // The resulting diameter comes from RadiusOf(size + 1), so it matches what the header
            // will show after expanding.
            Gui.TextFit(new Rect(card.x + 56, card.y + 50, card.width - 300, 40), "+" + 16 + " m de raio (fica com " + (HomeNature.RadiusOf(v.plot.size + 1) * 2) + " m)  •  mais chão para construir e plantar", PHay, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            Gui.Gold(new Rect(card.xMax - 270, card.y + 20, 120, 28), price, PEmber, TextAnchor.UpperLeft);
            if (Gui.Button(new Rect(card.xMax - 150, card.y + 40, 132, 44), "Expandir", C("e0a94a"), PCrystal))
            {
                // Gold is checked first, but it is deducted only when DoOp accepts the expansion
                // op. A rejected op costs nothing, and the save follows the deduction so the new
                // balance is persisted.
                if (Save.gold < price) Toast("Ygras insuficientes", "a expansão custa " + price.ToString("N0"), C(""));
                else if (DoOp(v, new BuildOp(9, v.plot.size + 1, 0, 0)))
                {
                    Save.gold -= price;
                    WorldSave.Save();
                    Fx.Banner("ILHA EXPANDIDA!", "mais espaço para construir e plantar", HomeCol, 2.6f);
                    Sfx.Play(Snd.Victory, 0.7f, 1.1f, 0);
                }
            }
        }
        else Gui.Text(new Rect(card.x + 56, card.y, card.width - 70, card.height), v.mine ? "Tamanho máximo! A ilha já está no maior tamanho." : "Só o dono expande a ilha.", 16, Gui.GlassSub, TextAnchor.MiddleLeft);
        Gui.TextFit(new Rect(r.x, r.yMax - 24, r.width, 20), "G: construir  •  Tab no modo construção: mochila de obras  •  F nas plantas, nos bichos e no bosque", 12, Gui.GlassHint);
    }
    void IslandTabTheme(BuildView v, Rect r)
    {
        Gui.GlassHeader(r, "Tema da ilha", "muda o chão natural, as árvores e flores da borda, o mar e a névoa  •  o que você construiu fica como está");
        float cw = (r.width - 24) / 3; float ch = 250;
        // Five themes on three columns: themes 3 and 4 fall on a second row offset by ch + 12.
        for (int t = 0; t < 5; t++)
        {
            var c0 = new Rect(r.x + (t % 3) * (cw + 12), r.y + 72 + (t / 3) * (ch + 12), cw, ch);
            bool on = v.plot.theme == t;
            // The card border uses the theme tint lightened by a quarter toward white.
            Color tint = Color.Lerp(HomeTint[t], Color.white, 0.25f);
            // Short-circuit order matters. The card must be clicked, the viewer must own the
            // island, the theme must differ, and only then is DoOp run. The op carries the new
            // theme with the current sky, so the sky is kept. FlushOps then sends it.
            if (HomeCard(c0, tint, on, true) && v.mine && !on && DoOp(v, new BuildOp(12, t, v.plot.sky, 0)))
            {
                FlushOps(v);
                Fx.Flash(Color.white, 0.4f);
                Fx.Banner("TEMA: " + HomeThemeNames[t].ToUpperInvariant(), HomeThemeDesc[t], HomeCol, 2.4f);
            }
            // The preview is a vertical gradient from the theme's fog color, lightened, to its
            // tint, with the theme icon on top.
            Gui.VGrad(new Rect(c0.x + 12, c0.y + 10, c0.width - 24, 160), Color.Lerp(HomeFog[t], Color.white, 0.2f), HomeTint[t]);
            DrawIcon(new Rect(c0.x + 12, c0.y + 10, c0.width - 24, 160), ThemeIcon(t), "tree");
            Gui.Text(new Rect(c0.x + 14, c0.y + 176, c0.width - 28, 26), HomeThemeNames[t] + (on ? "  ✓" : ""), PEmber, on ? HomeCol : Color.white, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(c0.x + 14, c0.y + 202, c0.width - 28, 40), HomeThemeDesc[t], 12, Gui.GlassSub, TextAnchor.UpperLeft);
        }
        // Visitors still see the cards, but the ownership test above makes their clicks do
        // nothing.
        if (!v.mine) Gui.Text(new Rect(r.x, r.yMax - 22, r.width, 20), "Só o dono muda o tema.", PHay, Gui.GlassHint);
    }
    // miniatura do céu pintada na hora
    void SkyPreview(Rect r, int s)
    {
        // Index 5 and any higher value take the default warm palette.
        Color top, mid;
        switch (s)
        {
            case 0: top = C("5fa8e6"); mid = C("bfe2ff"); break;
            case 1: top = C("8f99a6"); mid = C("aab2bc"); break;
            case 2: top = C("050a20"); mid = C("18357a"); break;
            case 3: top = C("040a1a"); mid = C("123048"); break;
            case 4: top = C("5a9aa0"); mid = C("aac8cc"); break;
            default: top = C("c46a28"); mid = C("ff9a52"); break;
        }
        Gui.VGrad(r, top, mid);
        float t = Time.unscaledTime;
        if (s == 2 || s == 3)
        {
            // The generator is reseeded with the same value on every call, so the 40 stars keep
            // fixed positions between frames. Only their brightness changes with time.
            var rnd = new System.Random(s * 17);
            for (int i = 0; i < 40; i++)
            {
                float x = r.x + (float)rnd.NextDouble() * r.width, yy = r.y + (float)rnd.NextDouble() * r.height * 0.75f;
                // tw runs from 0 to 1, giving alpha between 0.4 and 0.9. Each star's speed is 1 to
                // 5 times by i % 5, and adding i offsets its phase.
                float tw = 0.5f + 0.5f * Mathf.Sin(t * (1 + i % 5) + i);
                Gui.Rect(new Rect(x, yy, 2, 2), new Color(1, 1, 1, 0.4f + 0.5f * tw));
            }
            // A crescent moon: a pale disc, then a disc in the sky's top color drawn 8 px left and
            // 4 px up to cover part of it.
            Gui.RoundRect(new Rect(r.xMax - 60, r.y + 18, 30, 30), C("e8eeff"), 15f);
            Gui.RoundRect(new Rect(r.xMax - 52, r.y + 14, 30, 30), top, 15f);
        }
        // Three bands of 30 columns, each shifted 14 px down and given a sine offset that drifts
        // with time.
        if (s == 3) // aurora
            for (int band = 0; band < 3; band++)
                for (int i = 0; i < 30; i++)
                {
                    float x = r.x + i * r.width / 30f, yy = r.y + 26 + band * 14 + Mathf.Sin(i * 0.45f + t * 0.8f + band) * 10;
                    Gui.Rect(new Rect(x, yy, r.width / 30 + 1, 26), new Color(0.3f + band * 0.2f, 1, 0.6f + band * 0.1f, 0.18f));
                }
        if (s == 0 || s == 1 || s == 4 || s == 5)
        {
            // Sky 5 puts the sun near the top, sky 0 slightly higher, and skies 1 and 4 place it
            // low at yMax - 40.
            float sy = s == 5 ? r.y + 30 : (s == 0 ? r.y + 24 : r.yMax - 40), sx = r.center.x;
            // Sky 4 gets a teal light; every other sun sky uses the same orange.
            Color sun = s == 1 ? C("ffb060") : (s == 4 ? C("8fd0d6") : C("ffb060"));
            Gui.RadialGlow(new Rect(sx - 60, sy - 40, 120, 90), new Color(sun.r, sun.g, sun.b, 0.55f));
            Gui.RoundRect(new Rect(sx - 16, sy - 6, 32, 32), sun, 16f);
            // Three clouds move at 12 px per second, and the modulo wraps them within width - 40.
            // Sky 1 draws them fainter.
            for (int i = 0; i < 3; i++)
                Gui.RoundRect(new Rect(r.x + 20 + (i * 90 + t * 12) % (r.width - 40), r.y + 30 + i * 18, 56, 14),
                    new Color(1, 1, 1, s == 1 ? 0.35f : 0.65f), 7f);
        }
        // A sea strip and an island shape finish the scene, with a darker island for the two night
        // skies.
        Gui.RoundRect(new Rect(r.x + 20, r.yMax - 22, r.width - 40, 14), new Color(0.1f, 0.3f, 0.5f, 0.6f), 7f);
        Gui.RoundRect(new Rect(r.x + r.width * 0.3f, r.yMax - 32, r.width * 0.4f, 16), s == 2 || s == 3 ? C("3a5a78") : C("8a6a40"), 8f);
    }
    void IslandTabSky(BuildView v, Rect r)
    {
        Gui.GlassHeader(r, "Céu da ilha", "na sua ilha nunca chove  •  as visitas veem o mesmo céu");
        float cw = (r.width - 24) / 3; float ch = 236;
        for (int s = 0; s < 6; s++)
        {
            var c0 = new Rect(r.x + (s % 3) * (cw + 12), r.y + 72 + (s / 3) * (ch + 12), cw, ch);
            bool on = v.plot.sky == s;
            // Same gating as the theme cards, but here the op keeps the current theme and carries
            // the new sky.
            if (HomeCard(c0, C("8ad0ff"), on, true) && v.mine && !on && DoOp(v, new BuildOp(12, v.plot.theme, s, 0))) FlushOps(v);
            SkyPreview(new Rect(c0.x + 12, c0.y + 10, c0.width - 24, 150), s);
            Gui.Text(new Rect(c0.x + 14, c0.y + 166, c0.width - 28, 26), HomeSkyNames[s] + (on ? "  ✓" : ""),
                PCrystal, on ? C("8ad0ff") : Color.white, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(c0.x + 14, c0.y + 192, c0.width - 28, 36), SkyDesc[s], 12, Gui.GlassSub, TextAnchor.UpperLeft);
        }
    }
    void IslandTabPerms(Rect r)
    {
        Gui.GlassHeader(r, "Quem pode visitar", "visitas regam as plantas e alimentam os bichos  •  só você constrói, colhe e coleta");
        var labels = new[] { ("Aberta para todos", "qualquer jogador pode entrar com /visitar", "star"),
            ("Amigos", "a sua lista de amigos", "heart"),
            ("Família", "cônjuge e família", "house"),
            ("Guilda", "colegas da sua guilda", "guild") };
        for (int i = 0; i < labels.Length; i++)
        {
            // Card order maps to the four Save flags: open, friends, family, guild.
            bool on = i == 0 ? Save.homeOpen : i == 1 ? Save.homeFriends : i == 2 ? Save.homeFamily : Save.homeGuild;
            var c0 = new Rect(r.x, r.y + 80 + i * 86, r.width, 74);
            // Any click flips the flag. The card is green when on and red when off.
            if (HomeCard(c0, on ? C("8ae06a") : C("ff8a80"), on, true))
            {
                if (i == 0) Save.homeOpen = !Save.homeOpen;
                else if (i == 1) Save.homeFriends = !Save.homeFriends;
                else if (i == 2) Save.homeFamily = !Save.homeFamily;
                else Save.homeGuild = !Save.homeGuild;
                // The new permissions are sent before the local save.
                SendHomePerms();
                WorldSave.Save();
            }
            Gui.RoundRect(new Rect(c0.x + 16, c0.y + 17, 40, 40), new Color(1, 1, 1, 0.08f), 10f);
            Gui.Glyph(new Rect(c0.x + 26, c0.y + 27, 20, 20), labels[i].Item3, Color.white);
            Gui.Text(new Rect(c0.x + 70, c0.y + 12, c0.width - 200, 26), labels[i].Item1, PEmber, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(c0.x + 70, c0.y + 38, c0.width - 200, 22), labels[i].Item2, PHay, Gui.GlassSub, TextAnchor.MiddleLeft);
            // pílula no estilo toggle para deixar claro o estado
            var th = new Rect(c0.xMax - 96, c0.y + 22, 72, 30);
            Gui.RoundRect(th, on ? C("4caf6a") : new Color(1,1,1,0.15f), 15);
            // The knob sits at the right end when on and at the left when off.
            Gui.RoundRect(new Rect(on ? th.xMax - 28 : th.x + 2, th.y + 2, 26, 26), Color.white, 13);
        }
        // The flags can still be toggled offline, and the hint only notes that visits need the
        // server.
        if (!WorldNet.Online) Gui.TextFit(new Rect(r.x, r.yMax - 24, r.width, 20), "Offline: as visitas só funcionam com o servidor online.", 12, Gui.GlassHint);
    }
    void IslandTabNeighbors(Rect r)
    {
        // Only non-NPC entries count toward the header. With none, the text depends on whether the
        // network is online.
        int realFriends = 0; foreach (var nv in homeNeighbors) if (!nv.npc) realFriends++;
        Gui.GlassHeader(r, "Ilhas vizinhas", realFriends > 0
            ? "as ilhas da família, dos amigos e da guilda aparecem em volta da sua"
            : (WorldNet.Online ? "quando família, amigos ou guilda liberarem visitas, as ilhas deles aparecem em volta da sua" : "offline: só os vizinhos do arquipélago"));
        float cw = (r.width - 12) / 2;
        int idx = 0;
        foreach (var nv in homeNeighbors)
        {
            // Two columns with a 92 px row pitch, so entry 3 lands in the right column of the
            // second row.
            var c0 = new Rect(r.x + (idx % 2) * (cw + 12), r.y + 76 + (idx / 2) * 92, cw, 82);
            idx++;
            Color tg = nv.npc ? C("ffe0b0") : HomeCol;
            HomeCard(c0, tg);
            Gui.RoundRect(new Rect(c0.x + 14, c0.y + 16, 50, 50), new Color(tg.r, tg.g, tg.b, 0.18f), 12f);
            Gui.Glyph(new Rect(c0.x + 26, c0.y + 28, 26, 26), nv.npc ? "house" : "people", tg);
            // The previous Loc.Suspend value is saved and restored right away, so the override
            // applies only while building this label.
            bool raw = Loc.Suspend; Loc.Suspend = !nv.npc;
            string nameLbl = nv.npc ? nv.peekName : "Ilha de " + nv.peekName;
            Loc.Suspend = raw;
            Gui.TextFit(new Rect(c0.x + 76, c0.y + 12, c0.width - 230, 26), nameLbl, PCrystal, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(c0.x + 76, c0.y + 40, c0.width - 230, 22), (nv.npc ? "vizinho do arquipélago" : "amigo") + "  •  tema " + HomeThemeNames[Mathf.Clamp((int)nv.plot.theme,0,4)], 12, Gui.GlassSub, TextAnchor.MiddleLeft);
            if (!nv.npc && Gui.Button(new Rect(c0.xMax - 140, c0.y + 20, 124, 42), "Visitar", C("78e0e8"), 16))
            {
                // The name is copied before the window is closed and the island is left. The
                // method returns at once instead of drawing the remaining cards.
                string peekName = nv.peekName;
                homeUi = 0; if (inHome) LeaveDungeon(true);
                RequestHome(peekName);
                return;
            }
        }
        // The refresh button appears only online, with a current view, and at least 20 seconds
        // after homePeekAskT.
        if (WorldNet.Online && Time.time - homePeekAskT > 20 && homeView != null
            && Gui.Button(new Rect(r.center.x - 170, r.yMax - 46, 340, 40), "Procurar as ilhas dos amigos de novo", Gui.PanelLight, 14))
        { RequestPeeks(homeView); Toast("Ilhas vizinhas", "procurando...", HomeCol); }
    }

    void DrawKitchenUi(bool alchemy)
    {
        // One window draws both crafting stations; the flag chooses the recipe list and the accent
        // color.
        var recipes = alchemy ? Potions : Dishes;
        Color col = alchemy ? C("b88aff") : C("ef9f4a");
        Rect r = HomeFrame(1160, 720, alchemy ? "Mesa de Alquimia" : "Fogão da Cozinha",
            alchemy ? "ervas, flores e mel viram tônicos e elixires" : "pratos com a colheita da horta e os produtos dos animais  •  o bônus vale na hora", out bool closed);
        if (closed) return;
        // despensa
        var pantry = new Rect(r.x, r.y, r.width, 70);
        Gui.GlassInset(pantry, 14f);
        float px = pantry.x + 12;
        // Sixteen pantry slots of 52 px each. Slots 8 and up appear only when stocked, and the
        // loop stops once the next slot would pass the right edge.
        for (int i = 0; i < 16; i++)
        {
            if (i >= 8 && Save.harvest[i] <= 0) continue;
            var pr = new Rect(px, pantry.y + 8, 46, 40);
            DrawIcon(pr, PantryIcon(i), "leaf", HomeFarm.PColor(i), Save.harvest[i] > 0 ? 1f : 0.35f);
            Gui.Text(new Rect(px, pantry.y + 46, 46, 18), Save.harvest[i].ToString(), 12,
                Save.harvest[i] > 0 ? Color.white : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
            // Hovering over a slot writes that item's name just below the pantry bar.
            if (pr.Contains(Event.current.mousePosition))
                Gui.Text(new Rect(pantry.x, pantry.yMax + 2, pantry.width, 18), HomeFarm.PName(i), 12, Color.white, TextAnchor.MiddleCenter, 1);
            px += 52;
            if (px > pantry.xMax - 50) break;
        }
        // receitas DEPOIS da despensa: as caixas brancas de ingrediente não
        // invadem mais a área das receitas (o texto de ingrediente sumia)
        var body = new Rect(r.x, pantry.yMax + 22, r.width, r.yMax - pantry.yMax - 22);
        int cols = 3;
        // Width left for three columns after an 18 px scrollbar gutter and two 12 px gaps.
        float cw0 = (body.width - 18 - (cols - 1) * 12) / cols;
        float ch0 = 196;
        // For example, 7 recipes round up to 3 rows, so the content height is 3 × 208 = 624 px.
        int rows = Mathf.CeilToInt(recipes.Length / (float)cols);
        // Cell rects below are in scroll-view coordinates starting at 0,0, not window coordinates.
        homeScroll = GUI.BeginScrollView(body, homeScroll, new Rect(0, 0, body.width - 18, rows * (ch0 + 12)));
        for (int i = 0; i < recipes.Length; i++)
        {
            var rc = recipes[i];
            var cell = new Rect((i % cols) * (cw0 + 12), (i / cols) * (ch0 + 12), cw0, ch0);
            bool ok = HasNeed(rc.need);
            HomeCard(cell, col);
            var ii = new Rect(cell.x + 10, cell.y + 10, 100, 100);
            Gui.RadialGlow(new Rect(ii.x - 10, ii.y - 6, ii.width + 20, ii.height + 20), new Color(col.r, col.g, col.b, ok ? 0.22f : 0.08f));
            DrawIcon(ii, DishIcon(alchemy, i), alchemy ? "potion" : "mug", col, ok ? 1f : 0.55f);
            Gui.TextFit(new Rect(cell.x + 118, cell.y + 12, cell.width - 128, 24), rc.name, PCrystal,
                ok ? Color.white : new Color(1, 1, 1, 0.6f), TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(cell.x + 118, cell.y + 38, cell.width - 128, 54), rc.desc, PHay, C("ffe0a0"), TextAnchor.UpperLeft);
            float ix = cell.x + 12; float iy = cell.y + 118;
            // need is a flat list of item and quantity pairs. The k + 1 bound skips a trailing
            // unpaired entry.
            for (int k = 0; k + 1 < rc.need.Length; k += 2)
            {
                int it = rc.need[k], qty = rc.need[k + 1];
                // Ingredient returns the next x position. The row wraps when it comes within 70 px
                // of the cell's right edge, and each new row drops 24 px.
                ix = Ingredient(ix, iy, (R) => DrawIcon(R, PantryIcon(it), "leaf", HomeFarm.PColor(it), 1f), Save.harvest[it], qty);
                if (ix > cell.xMax - 70) { ix = cell.x + 12; iy += 24; }
            }
            var cook = new Rect(cell.xMax - 132, cell.yMax - 48, 120, 38);
            if (ok && Gui.Button(cook, alchemy ? "Preparar" : "Cozinhar", C("e0a94a"), 15))
            {
                // Quantities are removed only after HasNeed passed, then the recipe effect runs,
                // and the save comes last so the spent ingredients and the effect are stored
                // together.
                for (int k = 0; k + 1 < rc.need.Length; k += 2) Save.harvest[rc.need[k]] -= rc.need[k + 1];
                rc.fx(this);
                Sfx.Play(alchemy ? Snd.Gain : Snd.Pop, 0.7f, 1, 0);
                Toast(rc.name, rc.desc, col);
                // The particle burst runs inside a NetSync.Local scope and only when a player
                // object exists.
                if (player != null) using (NetSync.Scope nr = NetSync.Local())
                    Fx.Burst(player.transform.position + Vector3.up * 1.6f, col, 16, 3f, 0.12f, 0.7f);
                WorldSave.Save();
            }
            else if (!ok) Gui.Text(cook, "faltam ingredientes", PTile, Gui.GlassHint, TextAnchor.MiddleCenter);
        }
        // Closes the scroll view opened above; the two calls must stay paired.
        GUI.EndScrollView();
    }

    void DrawVendorUi()
    {
        Rect r = HomeFrame(1180, 740, "Mestre de Obras", "blocos para construir, sementes, ração para os animais  •  eu compro a colheita e os produtos da fazenda", out bool closed);
        if (closed) return;
        // The gold balance is drawn 70 px above the content rect, in the frame's header area.
        Gui.Gold(new Rect(r.xMax - 190, r.y - 70, 160, 28), Save.gold, 16, TextAnchor.UpperLeft);
        float tw = 170;
        // homeUiTab is shared with the island window, so opening the vendor can start on whichever
        // index was last set. Clicking a tab resets the scroll.
        for (int i = 0; i < VendorTabs.Length; i++)
            if (Gui.PillTab(new Rect(r.x + i * (tw + 8), r.y, tw, 36), VendorTabs[i], VendorTabIcons[i], VendorCol, homeUiTab == i, 14))
            { homeUiTab = i; homeScroll = Vector2.zero; }
        if (Gui.Button(new Rect(r.xMax - 230, r.y, 230, 36), "Mochila de obras", Gui.PanelLight, 14))
        {
            // Both branches open the build inventory. Inside a build area the vendor window is
            // closed first.
            if (InBuildArea) { homeUi = 0; OpenBuildInv(0); }
            else OpenBuildInv(0);
        }
        var body = new Rect(r.x, r.y + 50, r.width, r.height - 50);
        switch (homeUiTab)
        {
            case 0: VendorBlocks(body); break;
            case 1: VendorSeeds(body); break;
            case 2: VendorFeed(body); break;
            // Index 3 and any higher value go to the selling tab.
            default: VendorSell(body); break;
        }
    }
}
}
