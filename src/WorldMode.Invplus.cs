/*
 * Draws the build-mode backpack tabs (blocks, tools, objects, ready-made projects, seeds and
 * crafting) with IMGUI, and handles entering and leaving build mode, the build permission check
 * and the crosshair raycast. Each grid tab calls BeginGrid and GridCell, then closes with
 * GUI.EndScrollView, so BeginGrid and that call must stay paired. The tabs share bmInvScroll for
 * scrolling and culling, bmInvHover for the hover line, and Save.buildBar[bmSel] for the
 * highlighted card; clicking a card passes its encoded slot to AssignSlot. Crafting checks stock
 * with ToolRecipeOk or BenchTimes before it spends, then saves the world.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
// =====================================================================
// INVENTÁRIO DE CONSTRUÇÃO. Cada aba mostra tudo lado a lado em grid,
// e "Criar" fica no lado da linha. Os blocos usam o ISO do jogo; o
// decorativo mostra a peça real na variante certa.
// =====================================================================
public partial class WorldMode {
    /// <summary>
    /// tw and th are only main's top-left corner. The category tabs sit there in two rows, and the
    /// block grid starts 76 px lower.
    /// </summary>
    void DrawInvBlocks(Rect main) {
      float tw = main.x;
        float th = main.y;
        // "Tudo" takes tab index 0, so tab ci stands for category ci - 1. bmBlockCat == -1 means
        // no filter.
        List<string> cats = new List<string> { "Tudo" };
        cats.AddRange(BlockDefs.Cats);
        const int perRow = 9;
        // The first nine tabs go on row 0 and the rest on row 1. cn is how many tabs share that
        // row and ti is the column. Example with 12 tabs: ci = 10 gives tr = 1, cn = 3, ti = 1.
        for (int ci = 0; ci < cats.Count; ci++) {  // categorias em 2 linhas
          int tr = ci < perRow ? 0 : 1;
          int cn = tr == 0 ? perRow : cats.Count - perRow;
          int ti = tr == 0 ? ci : ci - perRow;
          // Each tab gets an equal share of the row width with a 6 px gap, capped at EgShowR.
          // Example: width 594 with 9 tabs gives 600 / 9 - 6 ≈ 60.7 px.
          float tWr = Mathf.Min(EgShowR, (main.width + 6f) / cn - 6f);
          // Icon choice is keyed on the category index ci - 1. The first eight categories get
          // "block", later ones are picked by index, and the "Tudo" tab gets "star".
          string tIc = ci == 0 ? "star" : ci - 1 >= 8 ? (ci - 1 == 14 ? "star"
            : ci - 1 == 12 ? "sun" : ci - 1 == PHay ? "leaf"
            : ci - 1 == PTile ? "chest" : "house") : "block";
          // Picking a category also resets the scroll to the top, so the new, shorter list is not
          // left scrolled past its end.
          if (Gui.PillTab(new Rect(tw + ti * (tWr + 6f), th + tr * 36, tWr, 30f), cats[ci], tIc, BmInvCol,
              bmBlockCat == ci - 1, 12)) { bmBlockCat = ci - 1; bmInvScroll = Vector2.zero; }
        }
        List<int> shownBlocks = new List<int>();
        // Filtering keeps the sequence given by BlockDefs.Order(), so the grid follows that order.
        foreach (int bId in BlockDefs.Order())
          if (bmBlockCat < 0 || BlockDefs.Get(bId).cat == bmBlockCat) shownBlocks.Add(bId);
        Rect invArea = new Rect(main.x, main.y + 76f, main.width, main.height - 76f);
        BeginGrid(invArea, shownBlocks.Count, 112f, SkyInner, 8f); {
        for (int si = 0; si < shownBlocks.Count; si++) {
          int bt = shownBlocks[si];
          Rect rc = GridCell(invArea, si, 112f, SkyInner, 8f, out _);
          // The slot value packs group 1 with the block id. The same value is stored in the build
          // bar, which is how the selected card is recognised.
          int slot = BuildTools.Slot(1, bt);
          BlockDefs.Def d = BlockDefs.Get(bt);
          // In GM mode the card shows "GM" instead of a count, because stock is not limited there.
          string stock = (BmFree ? "GM" : "x" + Save.blocks[bt]) + (d.special ? "  •  especial" : "");
          DecoType dt = DecoDefs.Get(bt);
          if (dt != null && dt.Vars > 1) stock += "  •  " + dt.Vars + " variantes";
          // vis is true when the cell lies inside the visible scroll window plus a 10 px margin.
          // Only decorative pieces skip drawing when off screen; plain iso blocks are always
          // drawn.
          bool vis = rc.yMax >= bmInvScroll.y - 10f && rc.y <= bmInvScroll.y + invArea.height + 10f;
          // Blocks you have none of are drawn at 0.4 alpha and the card is marked disabled, unless
          // GM mode is on. Special blocks get the gold accent colour.
          if (ItemCard(rc, ir => { if (dt == null) IsoBlock(new Rect(ir.x + 6f, ir.y + 4f, ir.width - 12f, ir.height - 8f), bt, Save.blocks[bt] > 0 || BmFree ? 1f : 0.4f); else if (vis) IsoDeco(ir, bt, BmDecoVar(bt), Save.blocks[bt] > 0 || BmFree ? 1f : 0.4f); },
                       d.name, stock, Save.buildBar[bmSel] == slot, Save.blocks[bt] <= 0 && !BmFree, d.special ? C("e0a030") : BmInvCol, slot)) AssignSlot(slot);
          // Each hovered card overwrites bmInvHover. For decorative pieces, the hover text also
          // names the current variant and mentions the R key.
          if (rc.Contains(Event.current.mousePosition))
            bmInvHover = d.name + "  •  " + (dt != null ? DecoDefs.VarName(bt, BmDecoVar(bt)) + "  •  R troca a variante  •  " : "") + d.from;
        }}
        GUI.EndScrollView();
    }

    // --- Ferramentas ---
    void DrawInvTools(Rect main) {
      // Id 0 comes first, then 5 kinds × 4 tiers from BuildTools.Tool, giving 21 cards. Id 0 is
      // the item GiveBuildToolKit hands out 8 of.
      List<int> tids = new List<int> { 0 };
      for (int kind = 0; kind < 5; kind++)
          for (int tier = 0; tier < 4; tier++) tids.Add(BuildTools.Tool(kind, tier));
      Gui.MenuSection(new Rect(main.x, main.y, main.width, 22f), "FERRAMENTAS  •  a certa quebra bem mais rápido; faça melhores no Criar");
      Rect toolsArea = new Rect(main.x, main.y + 30f, main.width, main.height - 30f);
      BeginGrid(toolsArea, tids.Count, 124f, 124f, 8f); {
      for (int ti2 = 0; ti2 < tids.Count; ti2++) {
        int id = tids[ti2];
        Rect r = GridCell(toolsArea, ti2, 124f, 124f, 8f, out _);
        int have = Save.buildItems[id];
        int slot = BuildTools.Slot(2, id);
        bool own = have > 0 || BmFree;
        // Id 0 only shows its count. Owned tools add the short tier name, and unowned ones point
        // to the Criar tab.
        string sideT = id == 0 ? "x" + have : own
          ? "x" + have + "  •  " + BuildTools.TierShort[BuildTools.Tier(id)] : "faça no Criar";
        if (ItemCard(r, ir => {
              // GUI.color is saved and restored around the icon, so the 0.35 dimming does not leak
              // into the rest of the card or later cards.
              Color ck = GUI.color; GUI.color = new Color(1f, 1f, 1f, own ? 1f : 0.35f);
              GUI.DrawTexture(ir, BuildTools.Icon(id), ScaleMode.ScaleToFit, true); GUI.color = ck;
            }, BuildTools.Name(id), sideT, Save.buildBar[bmSel] == slot, !own,
            BuildTools.ItemColor(id), slot)) AssignSlot(slot);
        // The durability bar appears only for real tools you hold at least one of.
        if (BuildTools.IsTool(id) && have > 0) DurBar(new Rect(r.x + TunnelCeil, r.yMax - 8f, r.width - 28f, 3f), id);
        if (r.Contains(Event.current.mousePosition)) bmInvHover = BuildTools.Name(id) + "  •  " + BuildTools.Desc(id);
      }}
        GUI.EndScrollView();
    }

    // --- Completa (objetos) ---
    void DrawInvObjects(Rect main) {
      for (int ci = 0; ci < BmObjCats.Length; ci++) {
        // Object category tabs share the width equally, each capped at 170 px.
        float tw = Mathf.Min(170f, (main.width + 6f) / BmObjCats.Length - 6f);
        if (Gui.PillTab(new Rect(main.x + ci * (tw + 6f), main.y, tw, 30f), BmObjCats[ci], BmObjCatIcons[ci], BmInvCol,
            bmObjCat == ci, 12)) { bmObjCat = ci; bmInvScroll = Vector2.zero; }
      }
      List<int> oids = ObjChoices(bmObjCat);
      Rect invArea = new Rect(main.x, main.y + CorruptDonutOuter, main.width, main.height - CorruptDonutOuter);
      BeginGrid(invArea, oids.Count, 124f, EgCell, 8f); {
      for (int si = 0; si < oids.Count; si++) {
        int oid = oids[si];
        Rect r = GridCell(invArea, si, 124f, EgCell, 8f, out _);
        int slot = BuildTools.Slot(3, oid);
        // Ids 100–102 are house projects. They cost 0 and read their count from
        // Save.houseProjects[oid - 100].
        bool proj = oid >= 100 && oid < 103;
        int price = proj ? 0 : ObjPrice(oid);
        string sideT = proj ? "projetos: " + Save.houseProjects[oid - 100] : price.ToString("N0") + " Ygras";
        // Animal pens index the HomeAnimals arrays with oid - 120. Projects use a brown accent and
        // everything else uses the default colour.
        Color acc = BuildCore.IsPen(oid) ? HomeAnimals.GoodColors[oid - 120]
                  : (proj ? C("a06a30") : BmInvCol);
        bool vis = r.yMax >= bmInvScroll.y - 10f && r.y <= bmInvScroll.y + invArea.height + 10f;
        // The icon is drawn only for cards inside the visible scroll window. Only projects with no
        // stock are shown disabled; priced objects are never disabled here.
        if (ItemCard(r, ir => { if (vis) DrawIcon(ir, ObjIcon(oid), "house", acc); },
                     ObjName(oid), sideT, Save.buildBar[bmSel] == slot,
                     proj && Save.houseProjects[oid - 100] <= 0 && !BmFree, acc, slot)) AssignSlot(slot);
        if (r.Contains(Event.current.mousePosition)) bmInvHover = ObjName(oid) + "  •  " + sideT
          + (BuildCore.IsPen(oid) ? "  •  " + HomeAnimals.Herd[oid - 120] + " " + HomeAnimals.HerdNames[oid - 120]
             + " → " + HomeAnimals.GoodNames[oid - 120] : "");
      }}
        GUI.EndScrollView();
    }

    // --- Projetos: casas inteiras (à direita, na lista de itens) ---
    void DrawInvProjects(Rect main) {
      // Each card's slot comes from its position bi in BuildBlueprints.All, not from a field of
      // the blueprint. Reordering that list changes what a saved bar slot points to.
      List<BuildBlueprints.Bp> bps = BuildBlueprints.All;
      Gui.MenuSection(new Rect(main.x, main.y, main.width, 22f), "PROJETOS PRONTOS  •  usam os blocos da mochila; o que faltar sai em Ygras");
      Rect bpArea = new Rect(main.x, main.y + 30f, main.width, main.height - 30f);
      BeginGrid(bpArea, bps.Count, HeroRaidDrop, 124f, 8f); {
      for (int bi = 0; bi < bps.Count; bi++) {
        BuildBlueprints.Bp bp = bps[bi];
        Rect r = GridCell(bpArea, bi, HeroRaidDrop, 124f, 8f, out _);
        int slot = BuildTools.Slot(4, bi);
        bool vis0 = r.yMax >= bmInvScroll.y - 10f && r.y <= bmInvScroll.y + bpArea.height + 10f;
        // Project cards are never disabled. The caption states the blueprint's block count, and
        // the card art comes from SlotIcon for the same slot.
        if (ItemCard(r, ir => { if (vis0) SlotIcon(new Rect(ir.x - 8f, ir.y - 4f, ir.width + FarCell, ir.height + 8f), slot); }, bp.name, bp.Count + " blocos", Save.buildBar[bmSel] == slot,
            false, C("c8a070"), slot)) AssignSlot(slot);
        if (r.Contains(Event.current.mousePosition)) bmInvHover = bp.name + "  •  " + bp.desc;
      }}
        GUI.EndScrollView();
    }

    // --- Plantações (sementes, à direita) ---
    void DrawInvFarm(Rect main) {
      Gui.MenuSection(new Rect(main.x, main.y, main.width, 22f), "SEMENTES  •  direito na terra arada para plantar  •  enxada e regador ficam em Ferramentas");
      Rect farmArea = new Rect(main.x, main.y + 30f, main.width, main.height - 30f);
      // There is a fixed set of 8 seed types, indexed 0–7 into HomeFarm and Save.seeds.
      BeginGrid(farmArea, 8, 124f, 124f, 8f); {
      for (int c = 0; c < 8; c++) {
        // cc is declared inside the loop body, so each lambda gets its own copy. Capturing c would
        // share the single for-loop variable.
        int cc = c;
        Rect r = GridCell(farmArea, c, 124f, 124f, 8f, out _);
        int slot = BuildTools.Slot(5, cc);
        // The growing time shown is GrowSecs divided by ColRegionMax, formatted with at most one
        // decimal and the suffix " h".
        if (ItemCard(r, ir => DrawIcon(ir, PantryIcon(cc), "leaf", HomeFarm.Colors[cc], Save.seeds[cc] > 0 || BmFree ? 1f : 0.4f), HomeFarm.Names[cc],
            "x" + Save.seeds[cc] + "  •  " + (HomeFarm.GrowSecs[cc] / ColRegionMax).ToString("0.#") + " h",
            Save.buildBar[bmSel] == slot, Save.seeds[cc] <= 0 && !BmFree, HomeFarm.Colors[cc], slot)) AssignSlot(slot);
        if (r.Contains(Event.current.mousePosition)) bmInvHover = "Semente de " + HomeFarm.Names[cc] + "  •  " + SeedSource(cc);
      }}
        GUI.EndScrollView();
    }

    // --- Receitas ---
    bool ToolRecipeOk(BuildTools.Recipe rc, int times = 1) {
      // Recipe arrays are flat id/count pairs, and any trailing odd element is ignored. Example:
      // items {3, 2} with times = 5 needs at least 10 of item 3.
      for (int i = 0; i + 1 < rc.items.Length; i += 2) if (Save.buildItems[rc.items[i]] < rc.items[i + 1] * times) return false;
      for (int i = 0; i + 1 < rc.blocks.Length; i += 2) if (Save.blocks[rc.blocks[i]] < rc.blocks[i + 1] * times) return false;
      for (int i = 0; i + 1 < rc.mats.Length; i += 2) if (Save.mats[rc.mats[i]] < rc.mats[i + 1] * times) return false;
      return true;
    }
    /// <summary>
    /// Subtracts one batch of each ingredient with no stock check, so callers must confirm
    /// ToolRecipeOk first or the counts can go negative.
    /// </summary>
    void ToolRecipeMake(BuildTools.Recipe rc) {
      for (int i = 0; i + 1 < rc.items.Length; i += 2) Save.buildItems[rc.items[i]] -= rc.items[i + 1];
      for (int i = 0; i + 1 < rc.blocks.Length; i += 2) Save.blocks[rc.blocks[i]] -= rc.blocks[i + 1];
      for (int i = 0; i + 1 < rc.mats.Length; i += 2) Save.mats[rc.mats[i]] -= rc.mats[i + 1];
      Save.buildItems[rc.outItem] += rc.outN;
    }

    // ingrediente 22x22 + "have/need", para toda bancada ficar do mesmo jeito
    float Ingredient(float x, float y, System.Action<Rect> icon, int have, int need) {
      // Returns the x position for the next ingredient: 30 px past x plus the width of the
      // "have/need" text. This lets a row of calls chain across the line.
      icon(new Rect(x, y, 22f, 22f));
      bool ok = have >= need;
      string s = have + "/" + need;
      Gui.Text(new Rect(x + SvmFogCell, y, 60f, 22f), s, 12, ok ? C("8ae06a") : new Color(1f, 0.45f, 0.4f), TextAnchor.MiddleLeft, 1);
      return x + 30f + Gui.TextWidth(s, 12);
    }

    /// <summary>
    /// Builds one flat list of rows mixing strings (section headers), tool recipes, BenchRecipe
    /// entries and FixRow entries. The list sets the scroll height and the drawing order.
    /// </summary>
    void DrawInvCraft(Rect main) {
      List<BuildTools.Recipe> recs = BuildTools.Recipes;
      List<object> rowsL = new List<object>();
      rowsL.Add("FERRAMENTAS");
      foreach (BuildTools.Recipe rcL in recs) rowsL.Add(rcL);
      foreach (string grpName in BenchGroups) {
        rowsL.Add(grpName.ToUpperInvariant() + "  •  Bancada de Obras");
        foreach (BenchRecipe b in BenchRecipes) if (b.group == grpName) rowsL.Add(b);
      }
      // Rows for restoring the island's fixed objects appear only on your own home island, one row
      // for each of the 7 FixedNames.
      if (inHome && homeView != null && homeView.mine) {
        rowsL.Add("FERRAMENTAS DA ILHA  •  refaça se alguma sumir ou ficar presa (volta para o lugar de sempre)");
        for (int fi = 0; fi < 7; fi++) rowsL.Add(new FixRow { idx = fi });
      }
        float invListH = 0f;
        // Headers take 30 px and every other row takes ExploreRadius. This sum must match the y
        // steps in the loop below, or the scroll range and the rows drift apart.
        foreach (object rowH in rowsL) invListH += rowH is string ? 30f : ExploreRadius;
        Rect invArea = new Rect(main.x, main.y, main.width, main.height);
        bmInvScroll = GUI.BeginScrollView(invArea, bmInvScroll, new Rect(0f, 0f, invArea.width - AltarTopR, invListH));
        float y = 0f;
        float rw = invArea.width - 22f;
        // Shift is read once per draw and decides both the button label and how many batches get
        // made.
        bool shift = InputUtil.KeyHeld(AVKey.Shift);
        foreach (object item in rowsL) {
          if (item is string head) {
            Gui.MenuSection(new Rect(0f, y + 4f, rw, 22f), head);
            y += 30f;
            continue;
          }
          Rect rc = new Rect(0f, y, rw, 64f);
          y += ExploreRadius;
          // y has already moved on before this skip, so rows outside the view still keep the
          // positions of the rows after them.
          if (rc.yMax < bmInvScroll.y - 10f || rc.y > bmInvScroll.y + invArea.height + 10f) continue;  // fora da vista
          bool rch = rc.Contains(Event.current.mousePosition);
          Gui.GlassRow(rc, rch, false, 12f);
          Rect ic = new Rect(rc.x + 10f, rc.y + 8f, 48f, 48f);
          if (item is FixRow fx) {
            // A fixed object's id is CommChatMaxC plus its row index. presa checks whether the
            // plot still holds an object of that kind.
            int objId = CommChatMaxC + fx.idx;
            DrawIcon(ic, ObjIcon(objId), "house", BmInvCol);
            bool presa = homeView != null && homeView.plot.FindKind(objId) != null;
            Gui.TextFit(new Rect(rc.x + 66f, rc.y + 10f, 300f, SvmFogCell), FixedNames[fx.idx], 15, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(rc.x + 66f, rc.y + TrSpeed, LumberRegrow, GalHoldZ1), presa ? "na ilha  •  refazer leva de volta para o lugar de sempre" : "sumiu da ilha  •  refazer põe de volta", PTile, presa ? new Color(1f, 1f, 1f, 0.55f) : C("ffd18a"), TextAnchor.MiddleLeft, 0);
            if (rch) bmInvHover = FixedNames[fx.idx] + "  •  não sai da ilha; no modo construção, segure o botão esquerdo nela para mudar de lugar";
            // Because of the && short-circuit, RestoreFixed runs only on a click. The sound, toast
            // and save happen only when it returns true.
            if (Gui.Button(new Rect(rc.xMax - EgShowR, rc.y + TunnelCeil, CoreHalfGap, GlHalf), "Refazer", C("e0a94a"), 15, false)
                && RestoreFixed(fx.idx)) { Sfx.Play(Snd.Anvil, NarrIn, 1.2f); Toast("Ilha do Lar", FixedNames[fx.idx] + " de volta no lugar de sempre", BmInvCol); WorldSave.Save(); }
          } else {
            string ready;
            int made;
            bool can;
            // Ingredients are laid out from x = 290. Each Ingredient call returns the next x.
            float tx = rc.x + 290f;
            if (item is BuildTools.Recipe rcTool) {
              GUI.DrawTexture(ic, BuildTools.Icon(rcTool.outItem), ScaleMode.ScaleToFit, true);   // ícone da própria ferramenta
              ready = BuildTools.Name(rcTool.outItem);
              made = rcTool.outN;
              can = ToolRecipeOk(rcTool);
              for (int i = 0; i + 1 < rcTool.items.Length; i += 2) {
                int kind = rcTool.items[i];
                // kind is declared inside the loop body, so each icon lambda captures its own id.
                tx = Ingredient(tx, rc.y + 21f, r => GUI.DrawTexture(r, BuildTools.Icon(kind), ScaleMode.ScaleToFit, true), Save.buildItems[kind], rcTool.items[i + 1]);
              }
              for (int i = 0; i + 1 < rcTool.blocks.Length; i += 2) {
                int kind = rcTool.blocks[i];
                tx = Ingredient(tx, rc.y + 21f, r => IsoBlock(r, kind, 1f), Save.blocks[kind], rcTool.blocks[i + 1]);    // bloco de verdade
              }
              for (int i = 0; i + 1 < rcTool.mats.Length; i += 2) {
                int kind = rcTool.mats[i];
                tx = Ingredient(tx, rc.y + 21f, r => Gui.RoundRect(new Rect(r.x + 4f, r.y + 4f, TunnelCeil, TunnelCeil), Materials.Colors[kind], 4f), Save.mats[kind], rcTool.mats[i + 1]);
              }
              if (rch) bmInvHover = ready + "  •  " + BuildTools.Desc(rcTool.outItem);
              if (can && Gui.Button(new Rect(rc.xMax - DomeUp, rc.y + TunnelCeil, 116f, GlHalf), "Criar", C("e0a94a"), 15, false)) {
                int times = 0;
                // A do-while always makes one batch. With Shift held it repeats while the stock
                // allows, up to 99 batches. Example: stock for 5 batches with outN 2 gives times =
                // 5 and a toast of "+10".
                do { ToolRecipeMake(rcTool); times++; } while (shift && ToolRecipeOk(rcTool) && times < 99);
                Sfx.Play(Snd.Anvil, NarrIn, 1.3f);
                Toast("Criado", "+" + times * rcTool.outN + " " + ready, BmInvCol);
                WorldSave.Save();
              }
            } else {
              BenchRecipe b = (BenchRecipe)item;
              IsoBlock(new Rect(ic.x + 4f, ic.y + 2f, ic.width - 8f, ic.height - 4f), b.outType, 1f);
              ready = BlockDefs.Name(b.outType);
              made = b.outN;
              // BenchTimes gives how many full batches the stock allows; 0 hides the button. Shift
              // makes all of them in one BenchMake call.
              int times = BenchTimes(b);
              can = times > 0;
              for (int i = 0; i + 1 < b.mats.Length; i += 2) {
                int kind = b.mats[i];
                tx = Ingredient(tx, rc.y + 21f, r => Gui.RoundRect(new Rect(r.x + 4f, r.y + 4f, TunnelCeil, TunnelCeil), Materials.Colors[kind], 4f), Save.mats[kind], b.mats[i + 1]);
              }
              for (int i = 0; i + 1 < b.blocks.Length; i += 2) {
                int kind = b.blocks[i];
                tx = Ingredient(tx, rc.y + 21f, r => IsoBlock(r, kind, 1f), Save.blocks[kind], b.blocks[i + 1]);    // bloco de verdade, não placeholder
              }
              for (int i = 0; i + 1 < b.crops.Length; i += 2) {
                int kind = b.crops[i];
                tx = Ingredient(tx, rc.y + 21f, r => DrawIcon(r, PantryIcon(kind), "leaf", HomeFarm.Colors[kind]), Save.harvest[kind], b.crops[i + 1]);
              }
              if (rch) bmInvHover = ready + "  •  " + BenchNeed(b) + (can ? "  •  dá " + times + "x  •  Shift: faz tudo" : "");
              if (can && Gui.Button(new Rect(rc.xMax - DomeUp, rc.y + TunnelCeil, 116f, GlHalf), shift ? "Fazer tudo" : "Fazer", C("e0a94a"), 15, false)) {
                int n = shift ? times : 1;
                BenchMake(b, n);
                Sfx.Play(Snd.Anvil, NarrIn, 1.25f);
                Toast("Bancada", "+" + (b.outN * n) + " " + ready, BmInvCol);
                WorldSave.Save();
              }
            }
            // Shared by both recipe kinds: the title is prefixed with "N× " only when a batch
            // yields more than one item, and it is dimmed when the recipe cannot be made.
            Gui.TextFit(new Rect(rc.x + 66f, rc.y + 10f, SideBuildR, SvmFogCell), (made > 1 ? made + "× " : "") + ready, 15, can ? Color.white : new Color(1f, 1f, 1f, 0.5f), TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(rc.x + 66f, rc.y + TrSpeed, SideBuildR, GalHoldZ1), can ? "pronto para fazer" : "faltam materiais", PTile, can ? C("8ae06a") : new Color(1f, 1f, 1f, 0.4f), TextAnchor.MiddleLeft, 0);
          }
        }
        GUI.EndScrollView();
    }

// =====================================================================
// o modo construção: entrar, sair, permissão e a mira.
// =====================================================================
    bool GForBuild => Time.frameCount == bmGFrame || inHome ||
      (player != null && BuildZoneAt(player.transform.position) != null);
    bool BmOn => bmView != null;
    bool BmFP => BmOn && bmFirstPerson;
    bool BmLook => BmOn && !LockedBase && !bmInvOpen;
    static bool BmFree => WorldNet.IsGM;
    bool InBuildArea => inHome || (player != null && BuildZoneAt(player.transform.position) != null);
    /// <summary>
    /// Returns 0 when the bar is null or bmSel is out of range, so callers never index past the
    /// bar.
    /// </summary>
    int BmSlot => Save.buildBar != null && bmSel >= 0 && bmSel < Save.buildBar.Length ? Save.buildBar[bmSel] : 0;

    // entra e sai do modo de construir. Na saída cada passo se protege do
    // próprio vizinho: falhar um não pode arrastar os seguintes
    void TryEnterBuildMode(Vector3 pp) {
      // At home the home island view is always used, otherwise the zone under the given position.
      // No view means no message at all.
      BuildView bv = inHome ? homeView : BuildZoneAt(pp);
      if (bv == null) return;
      if (!bv.ready) { Toast("Construção", "carregando o terreno...", BmCol); return; }
      if (!CanBuildView(bv, out string why)) { Toast("Construção", why, C("ffb0a8")); return; }
      bmView = bv;
      cursorFree = false;
      bmEnterFrame = Time.frameCount;   // nasce de mãos limpas: o clique que entrou não pode virar obra
      bmGhostSig = "";
      // The kit is given once per save, and the bar is filled only when every slot is empty, so
      // re-entering keeps the player's own setup.
      GiveBuildToolKit();
      EnsureBuildBar();
      Sfx.Play(Snd.Click, 0.6f, NormDmg);
      Toast("Modo construção", "esquerdo: quebrar (segure)  •  direito: pôr / usar  •  1-9 e roda: barra  •  Tab: mochila de obras  •  V: primeira pessoa  •  Ctrl (segurar): cursor  •  G sair", BmCol);
    }
    void ExitBuildMode() {
      // was is captured before bmView is cleared. The cleanup always runs, but the character
      // rebuild, save and home snapshot happen only if build mode was actually on.
      bool was = bmView != null;
      BmTry("cancelar mudança de lugar", () => { if (bmCarry != 0) BmCancelCarry(); });
      bmCarry = 0;
      bmCarryView = null;
      bmView = null;
      bmInvOpen = false;
      bmMineKey = "";
      bmMineT = 0f;
      bmSwingT = 0f;
      BmTry("fantasma", KillGhost);
      bmGhost = null;
      bmGhostSig = "";
      BmTry("contorno", () => {
        if (bmHi != null) bmHi.gameObject.SetActive(false);
        if (bmCrackMat != null) bmCrackMat.color = new Color(0, 0, 0, 0);
      });
      BmTry("ferramenta na mão", () => BmHold(false));
      // Unlike its neighbours, this step is not wrapped in BmTry.
      BmForceDropTool();
      BmTry("pose", () => {
        if (player != null && player.hasPose && !player.Busy) player.ClearPose();
      });
      buildRec = null;
      if (!was) return;
      SafeRebuildCharacter(false);   // redesenha o personagem com equipamento atual
      WorldSave.Save();
      if (inHome) BmTry("foto da ilha", () => QueueHomeSnap(0.8f));  // espera o jogador parar de mexer a casa
    }
    void KillGhost() {
      // Meshes are released by BmKillMeshes before the ghost object is destroyed, and the field is
      // cleared so later calls do nothing.
      if (bmGhost == null) return;
      BmKillMeshes(bmGhost);
      Destroy(bmGhost);
      bmGhost = null;
    }
    bool CanBuildView(BuildView v, out string why) {
      why = "";
      // Islands are decided before the GM and offline checks, so on someone else's island only
      // v.canBuild grants permission.
      if (v.island) {
        if (v.canBuild) return true;
        why = "a ilha é de " + v.plot.ownerName
            + ": só o dono constrói (você pode regar as plantas e alimentar os bichos com F)";
        return false;
      }
      Territory t = WorldTerritories.Get(v.terr);
      if (t == null) { why = "território desconhecido"; return false; }
      if (t.state == TerritoryState.EmContestacao) {
        why = "território em disputa: construir e cavar ficam travados (só combate)";
        return false;
      }
      // offline (ou GM) o mundo é de todo mundo. Com servidor no ar, só com o
      // domínio liberado para NÓS e a guilda no nome
      if (WorldNet.IsGM || !WorldNet.Online) return true;
      TerritoryOwner own = WorldTerritories.Owner(v.terr);
      if (own == null) { why = "território livre: só a guilda que dominar constrói aqui"; return false; }
      // An empty guild name never counts as ours, and guild names are compared without regard to
      // case.
      bool ours = !string.IsNullOrEmpty(Save.guildName) && string.Equals(own.guildName, Save.guildName, System.StringComparison.OrdinalIgnoreCase);
      if (!ours) { why = "domínio de " + own.guildName + ": só a guilda dona constrói"; return false; }
      if (!v.canBuild) { why = "o servidor ainda não liberou a construção aqui"; return false; }
      return true;
    }
    // ferramentas na mochila de Obras: vêm uma vez, todas de madeira, com 8 gravetos
    void GiveBuildToolKit() {
      // The flag is set before the items are added, so a second call gives nothing.
      if (Save.buildToolKit) return;
      Save.buildToolKit = true;
      // Gives one tier-0 tool of each of the 5 kinds plus 8 of item 0, then saves right away.
      for (int t = 0; t < 5; t++) Save.buildItems[BuildTools.Tool(t, 0)]++;
      Save.buildItems[0] += 8;
      WorldSave.Save();
      AddChat("Construção", "Presente: picareta, machado, pá, enxada e regador de madeira e 8 gravetos. Tab abre a mochila de obras (Criar faz ferramentas melhores).", BmCol);
    }
    void EnsureBuildBar() {
      // The bar counts as empty only when every entry is 0. Defaults are written to indexes 0–8,
      // so the bar must hold at least nine entries.
      bool empty = true;
      foreach (int c in Save.buildBar) if (c != 0) { empty = false; break; }
      if (!empty) return;
      Save.buildBar[0] = BuildTools.Slot(2, BuildTools.Tool(0, 0));
      Save.buildBar[1] = BuildTools.Slot(2, BuildTools.Tool(1, 0));
      Save.buildBar[2] = BuildTools.Slot(2, BuildTools.Tool(2, 0));
      Save.buildBar[3] = BuildTools.Slot(1, 14);
      Save.buildBar[4] = BuildTools.Slot(1, 9);
      Save.buildBar[5] = BuildTools.Slot(1, 20);
      Save.buildBar[6] = BuildTools.Slot(2, BuildTools.Tool(3, 0));
      Save.buildBar[7] = BuildTools.Slot(5, 0);
      Save.buildBar[8] = BuildTools.Slot(2, BuildTools.Tool(4, 0));
    }

    bool BmRay(out RaycastHit best) {
      best = default;
      // busca em TODAS as camadas ao mesmo tempo (um RaycastAll)
      Camera cam = Camera.main;
      if (cam == null) return false;
      // With a locked cursor the ray starts from the screen centre, otherwise from the mouse. It
      // reaches 90 units, hits all layers and ignores triggers.
      RaycastHit[] ls = Physics.RaycastAll(cam.ScreenPointToRay(
        Cursor.lockState == CursorLockMode.Locked ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : InputUtil.MousePos()),
        90f, ~0, QueryTriggerInteraction.Ignore);
      // RaycastAll returns hits in no set order, so the nearest one is tracked by hand.
      float d = float.MaxValue;
      bool f = false;
      foreach (RaycastHit h in ls) {
        // Hits on anything with a Fighter parent, and on the placement ghost itself, are skipped,
        // so characters and the preview never block the aim.
        if (h.collider == null || h.distance >= d || h.collider.GetComponentInParent<Fighter>() != null) continue;
        if (bmGhost != null && h.collider.transform.IsChildOf(bmGhost.transform)) continue;
        d = h.distance;
        best = h;
        f = true;
      }
      return f;
    }
  }
}
