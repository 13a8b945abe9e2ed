/*
 * Keeps build mode's running fields (selection, rotation, held and ghost objects, mining, swing
 * and stuck timers), the fixed catalogs for terrain objects, decorations and base workbench
 * recipes, and the helpers that read them. Icons come from BagIcons with one shared camera angle:
 * IsoBlock draws a block, and ObjIcon picks a model by kind range. Removal starts in
 * BmRemoveObjectConfirmed, which clears the dialog and rechecks the target before
 * BmRemoveObjectNow applies the op, refunds, saves and unsticks. BestTool picks the highest tool
 * tier the player has.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- modo construção (G): o que está na mão, a mira e a mochila de obras ----
        BuildView bmView, bmCarryView;
        bool bmOk, bmFirstPerson;
        int bmSel, bmRot, bmShape, bmBp, bmSeed, bmCarry, bmCarryKind;
        int bmInvTab, bmErrN, bmEnterFrame = -1;
        Vector2 bmInvScroll;
        Rect bmUi;
        GameObject bmGhost, bmHeld;
        Transform bmHi, bmCrack;
        Material bmCrackMat, ghostMatOk, ghostMatBad;
        float bmMineT, bmMineNeed, bmSwingT, bmUnstuckT, bmGatherStallT, bmColStuck, bmKbT, bmSeatGoneT, bmColT, bmSoonT;
        bool decoSeatOk;
        Transform buildGhost;
        int homeBlockCat;

        /// <summary>
        /// Tab labels and their icon names are parallel arrays of six entries sharing one index, so
        /// a new tab needs an entry in each.
        /// </summary>
        static readonly string[] BmInvTabs = { "Blocos", "Ferramentas", "Objetos", "Projetos", "Fazenda", "Criar" };
        static readonly string[] BmInvIcons = { "gem", "hammer", "house", "map", "sun", "gear" };
        /// <summary>
        /// One Euler rotation handed to BagIcons.Get by both IsoBlock and ObjIcon, so block and
        /// object thumbnails are seen from the same angle.
        /// </summary>
        static readonly Vector3 IconAngle = new Vector3(-24f, 140f, -14f);

        // ---- objetos do terreno ----
        const int ObjBench = 110;               // 110..114: bancada, fogão, poço, alquimia, baú de obras
        const int ObjChest = 114;
        /// <summary>
        /// UtilNames and UtilPrice are parallel, five entries each, in the same order as the kinds
        /// 110..114 listed above.
        /// </summary>
        static readonly string[] UtilNames = { "Bancada de Obras", "Fogão", "Poço", "Mesa de Alquimia", "Baú de Obras" };
        static readonly int[] UtilPrice = { 1200, 1500, 900, 2000, 800 };
        /// <summary>
        /// Indexed by house kind minus 100: ObjIcon treats kinds 100..102 as houses, and
        /// BmRemoveObjectNow names the returned project with HouseNames[k - 100].
        /// </summary>
        static readonly string[] HouseNames = { "Cabana", "Casa de Campo", "Sobrado" };
        // 140..146: as ferramentas fixas da ilha (os 5 utilitários, o altar do sino e a feira)
        static readonly string[] FixedNames = { "Bancada de Obras", "Fogão", "Poço", "Mesa de Alquimia", "Baú de Obras", "Altar do Sino", "Feira dos Animais" };
        /// <summary>
        /// FixedSpot and FixedRot run parallel to FixedNames, seven entries each.
        /// </summary>
        static readonly int[] FixedSpot = { 1, 2, 4, 3, 5, 10, 11 };       // marcos de HomeNature.Spots
        /// <summary>
        /// A step of 2 is 90° and 6 is 270°; for example the stove at index 1 sits on spot 2 turned
        /// 270°.
        /// </summary>
        static readonly int[] FixedRot = { 2, 6, 0, 5, 3, 3, 6 };          // de 45 em 45°: todos olham para a praça
        const int ItemHay = 49, ItemScarecrow = 51, ItemWindmill = 52;
        /// <summary>
        /// Read as BuildItems indices, 49, 51 and 52 land on Fardo de Feno, Espantalho and Moinho,
        /// and 56 to 58 land on Roda d'Água, Cata-vento and Carroça, all of them category 6.
        /// </summary>
        static readonly int[] FarmItems = { ItemHay, ItemScarecrow, ItemWindmill, 56, 57, 58 };

        // catálogo dos objetos de decoração (índice = kind do objeto; cat: 1 árvores, 2 plantas e pedras,
        // 3 jardim, 4 interior, 5 luzes, 6 festa e fazenda)
        static readonly BuildItemDef[] BuildItems =
        {
            Bi("Árvore Frondosa", 320, 1, 1.6f), Bi("Árvore Grande", 420, 1, 1.8f), Bi("Pinheiro", 300, 1, 1.5f),
            Bi("Bétula", 300, 1, 1.2f), Bi("Árvore Retorcida", 380, 1, 1.6f), Bi("Arbusto", 120, 2, 0.8f),
            Bi("Canteiro de Pedrinhas", 90, 2, 0.9f), Bi("Pedra", 80, 2, 0.6f), Bi("Banco", 150, 3, 1f),
            Bi("Poste de Luz", 220, 3, 0.4f), Bi("Cerca", 60, 3, 1f), Bi("Fonte", 900, 3, 1.5f),
            Bi("Caminho de Pedras", 40, 3, 0.8f), Bi("Mesa de Jardim", 180, 3, 0.8f), Bi("Torre do Sino", 650, 3, 0.8f),
            Bi("Caixa de Correio", 120, 3, 0.4f), Bi("Canteiro de Flores", 140, 2, 0.6f), Bi("Vaso de Flores", 90, 2, 0.4f),
            Bi("Sofá", 380, 4, 1.2f), Bi("Mesa de Jantar", 320, 4, 1.1f), Bi("Piano", 1400, 4, 1.2f),
            Bi("Estante de Livros", 420, 4, 0.9f), Bi("Lareira", 700, 4, 1.2f), Bi("Tapete", 160, 4, 1.2f),
            Bi("Cômoda", 260, 4, 0.6f), Bi("Luminária", 180, 4, 0.3f), Bi("Vaso de Planta", 110, 4, 0.4f),
            Bi("Armário", 340, 4, 0.8f), Bi("Cabideiro", 120, 4, 0.5f), Bi("Guarda-louça", 420, 4, 0.9f),
            Bi("Cama", 480, 4, 1f), Bi("Escrivaninha", 300, 4, 0.7f), Bi("Mesinha de Cabeceira", 160, 4, 0.4f),
            Bi("Guarda-roupa", 460, 4, 1f), Bi("Planta de Canto", 120, 4, 0.4f), Bi("Relógio de Pé", 620, 4, 0.5f),
            Bi("Aquário", 780, 4, 0.8f), Bi("Prateleira", 160, 4, 0.7f), Bi("Cadeira", 110, 4, 0.4f),
            Bi("Poltrona", 260, 4, 0.6f), Bi("Mesa de Centro", 220, 4, 0.7f), Bi("Cadeira de Balanço", 340, 4, 0.6f),
            Bi("Biombo", 200, 4, 0.9f), Bi("Fonte de Interior", 560, 4, 0.6f), Bi("Lustre", 880, 5, 0.6f),
            Bi("Espelho", 240, 4, 0.5f), Bi("Balanço", 520, 3, 1.2f), Bi("Barraca de Feira", 640, 6, 1.3f),
            Bi("Lampião de Jardim", 240, 5, 0.4f), Bi("Fardo de Feno", 70, 6, 0.6f), Bi("Lanterna de Pedra", 300, 5, 0.5f),
            Bi("Espantalho", 160, 6, 0.5f), Bi("Moinho", 1800, 6, 1.8f), Bi("Chafariz", 1200, 3, 1.4f),
            Bi("Fonte de Pedra", 980, 3, 1.2f), Bi("Bandeirolas", 180, 6, 1.2f), Bi("Roda d'Água", 1100, 6, 1.4f),
            Bi("Cata-vento", 260, 6, 0.4f), Bi("Carroça", 540, 6, 1.4f), Bi("Bebedouro", 150, 6, 0.8f),
            Bi("Fogueira", 200, 5, 0.8f), Bi("Forno de Barro", 460, 5, 0.9f), Bi("Lampião Pendurado", 280, 5, 0.6f),
            Bi("Churrasqueira", 380, 6, 0.8f), Bi("Braseiro", 220, 5, 0.5f), Bi("Sino da Praça", 700, 3, 0.6f),
            Bi("Lanterna de Jardim", 200, 5, 0.4f), Bi("Mastro de Bandeiras", 340, 6, 0.6f),
        };
        /// <summary>
        /// Shorthand for the catalog rows above. A row's array position is its object kind, which
        /// ObjIcon relies on when it treats kinds 0 to BuildItems.Length - 1 as decorations.
        /// Inserting a row shifts every later kind, including the hard-coded 49, 51 and 52 above.
        /// </summary>
        static BuildItemDef Bi(string name, int price, int cat, float radius) => new BuildItemDef { name = name, price = price, cat = cat, radius = radius };

        // ---- bancada de obras: receitas básicas (as de decoração entram depois, de DecoDefs) ----
        static List<BenchRecipe> benchList;
        /// <summary>
        /// Ingredient arrays are laid out as id, count pairs: the Polished row takes 2 Stone and 2
        /// Cobble to make 2, and the Lantern row pairs one block ingredient with one material
        /// ingredient.
        /// </summary>
        static readonly BenchRecipe[] BaseBench =
        {
            new BenchRecipe { group = BlockDefs.Cats[1], outType = BlockDefs.Cobble, outN = 2, blocks = new[] { BlockDefs.Stone, 2 } },
            new BenchRecipe { group = BlockDefs.Cats[1], outType = BlockDefs.StoneBrick, outN = 4, blocks = new[] { BlockDefs.Cobble, 4 } },
            new BenchRecipe { group = BlockDefs.Cats[1], outType = BlockDefs.RedBrick, outN = 4, blocks = new[] { BlockDefs.Clay, 4 } },
            new BenchRecipe { group = BlockDefs.Cats[1], outType = BlockDefs.Sandstone, outN = 2, blocks = new[] { BlockDefs.Sand, 4 } },
            new BenchRecipe { group = BlockDefs.Cats[1], outType = BlockDefs.Polished, outN = 2, blocks = new[] { BlockDefs.Stone, 2, BlockDefs.Cobble, 2 } },
            new BenchRecipe { group = BlockDefs.Cats[2], outType = BlockDefs.PlankOak, outN = 4, blocks = new[] { BlockDefs.LogOak, 1 } },
            new BenchRecipe { group = BlockDefs.Cats[2], outType = BlockDefs.PlankPine, outN = 4, blocks = new[] { BlockDefs.LogPine, 1 } },
            new BenchRecipe { group = BlockDefs.Cats[2], outType = BlockDefs.PlankDark, outN = 4, mats = new[] { 24, 1 } },
            new BenchRecipe { group = BlockDefs.Cats[2], outType = BlockDefs.Bamboo, outN = 2, mats = new[] { 26, 1 } },
            new BenchRecipe { group = BlockDefs.Cats[3], outType = BlockDefs.Glass, outN = 2, blocks = new[] { BlockDefs.Sand, 3 } },
            new BenchRecipe { group = BlockDefs.Cats[3], outType = BlockDefs.TileRed, outN = 4, blocks = new[] { BlockDefs.Clay, 3 } },
            new BenchRecipe { group = BlockDefs.Cats[5], outType = BlockDefs.Iron, outN = 1, mats = new[] { 13, 3 } },
            new BenchRecipe { group = BlockDefs.Cats[5], outType = BlockDefs.Copper, outN = 1, mats = new[] { 12, 3 } },
            new BenchRecipe { group = BlockDefs.Cats[5], outType = BlockDefs.Lantern, outN = 2, blocks = new[] { BlockDefs.PlankPine, 1 }, mats = new[] { 12, 1 } },
            new BenchRecipe { group = BlockDefs.Cats[7], outType = BlockDefs.Farmland, outN = 4, blocks = new[] { BlockDefs.Dirt, 4 } },
            new BenchRecipe { group = BlockDefs.Cats[7], outType = BlockDefs.Hay, outN = 1, crops = new[] { 0, 4 } },
        };

        // ---- ícones ----
        // bloco em 3D, do mesmo ângulo dos ícones de decoração
        static void IsoBlock(Rect r, int type, float alpha)
        {
            BlockDefs.Def d = BlockDefs.Get(type);
            // An unknown block type draws nothing.
            if (d == null) return;
            // The key "bk" plus the type gives each block its own icon. The model is a
            // side-coloured unit cube with a thin, slightly wider slab near its top in the top
            // colour.
            Texture2D ic = BagIcons.Get("bk" + type, tr =>
            {
                VoxelFactory.Cube(tr, Vector3.zero, Vector3.one, d.side, d.glow, false, true);
                VoxelFactory.Cube(tr, new Vector3(0f, 0.49f, 0f), new Vector3(1.01f, 0.04f, 1.01f), d.top, d.glow, false, true);
            }, IconAngle);
            // Fits a square on the shorter side and centres it: an 80×60 rect gives a 60×60 square
            // at x + 10.
            float s = Mathf.Min(r.width, r.height);
            Rect dr = new Rect(r.center.x - s / 2f, r.center.y - s / 2f, s, s);
            // With no texture, a rounded square inset by 20% of the side is drawn instead, in the
            // block's top colour at the requested alpha.
            if (ic == null) { Gui.RoundRect(new Rect(dr.x + s * 0.2f, dr.y + s * 0.2f, s * 0.6f, s * 0.6f), new Color(d.top.r, d.top.g, d.top.b, alpha), s * 0.08f); return; }
            // Alpha is applied through GUI.color and the previous colour is put back, so later GUI
            // draws are not faded.
            Color prev = GUI.color; GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(dr, ic, ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        // objeto do terreno (casa, utilitário, abrigo, fixo, bicho ou decoração) em miniatura
        Texture2D ObjIcon(int kind)
        {
            // Cached under "hobj" plus the kind and rendered at 128 from IconAngle.
            return BagIcons.Get("hobj" + kind, tr =>
            {
                // buildRec is cleared while the icon model is built and restored in the finally
                // block, so the model is built with no buildRec and the old value comes back even
                // if a builder throws.
                var prevRec = buildRec;
                buildRec = null;
                try
                {
                    // Kinds are tested in order: catalog indices, houses 100..102, utilities,
                    // pens, fixed pieces, then pets. Anything else falls back to a plain cube in
                    // BmCol. For the house, BuildHouse gets the icon transform through buildGhost
                    // for the call, and the previous ghost is put back afterwards.
                    if (kind >= 0 && kind < BuildItems.Length) BuildItemModel(tr, kind, false);
                    else if (kind >= 100 && kind < 103) { var g = buildGhost; buildGhost = tr; BuildHouse(tr, kind - 100); buildGhost = g; }
                    else if (IsUtil(kind)) BuildUtilModel(tr, kind, false);
                    else if (BuildCore.IsPen(kind)) BuildPenModel(tr, kind, false);
                    else if (BuildCore.IsFixed(kind)) BuildFixedModel(tr, kind - BuildCore.FixedKind0, false);
                    else if (BuildCore.IsPet(kind))
                    {
                        // Pets below HomeAnimals.CompanionPets are built as a PetFollower that is
                        // disabled, so its behaviour does not run on the icon; the rest use
                        // MakeAnimal.
                        int ai = kind - BuildCore.PetKind0;
                        if (ai < HomeAnimals.CompanionPets) { var pf = PetFollower.Create(tr, null, ai, 0, tr.position); if (pf != null) pf.enabled = false; }
                        else MakeAnimal(tr, 8, kind);
                    }
                    else VoxelFactory.Cube(tr, new Vector3(0f, 0.5f, 0f), Vector3.one, BmCol);
                }
                finally { buildRec = prevRec; }
            }, IconAngle, 128);
        }

        // ---- tirar um objeto do terreno ----
        void BmRemoveObjectConfirmed(BuildView v, BuildObj o, int k, int oid, bool house)
        {
            dialog = null;
            // The object is compared by reference. If the id now names a different object, the
            // removal is dropped instead of hitting the new one.
            if (v == null || !buildViews.Contains(v) || v.plot.FindObj(oid) != o) return;   // já saiu ou mudou
            BmRemoveObjectNow(v, o, k, oid, house);
        }

        void BmRemoveObjectNow(BuildView v, BuildObj o, int k, int oid, bool house)
        {
            // The packed plot position is unpacked with OX, OY and OZ and offset by the view
            // origin to place the burst.
            Vector3 wp = v.origin + new Vector3(BuildCore.OX(o.pos), BuildCore.OY(o.pos), BuildCore.OZ(o.pos));
            // Op 5 carries the object id. If DoOp rejects it, nothing is refunded, shown or saved.
            if (!DoOp(v, new BuildOp(5, oid, 0, 0))) return;
            if (!BmFree)
            {
                // Houses hand the project back. Other objects refund half the price with integer
                // division, so 1500 gives 750 and 45 gives 22.
                if (house) Save.houseProjects[k - 100]++;
                else Save.gold += ObjPrice(k) / 2;
            }
            Sfx.Play(Snd.Poof, 0.6f, 1.1f);
            using (NetSync.Local()) Fx.Burst(wp + Vector3.up * 0.6f, BmCol, 14, 4f, 0.12f, 0.5f, 3f, 0.6f);
            if (house) Toast("Casa desmontada", "o projeto de " + HouseNames[k - 100] + " voltou para você", BmCol);
            else if (ObjPrice(k) > 0 && !BmFree) Toast(ObjName(k) + " retirado(a)", "+" + (ObjPrice(k) / 2).ToString("N0") + " Ygras de volta", BmCol);
            // Queued ops are flushed and the world saved only after the refund and effects.
            FlushOps(v);
            WorldSave.Save();
            BmUnstickSoon();
        }

        // ---- coleta de blocos nos territórios (pedreira, bosque...) ----
        float nodeGatherT, nodeGatherNeed;
        string nodeGatherId;
        int nodeGatherKind;
        float terrScanT;
        static readonly string[] NodeNames = { "Pedreira", "Bosque", "Barreiro", "Areal", "Geleira" };

        // a melhor ferramenta do tipo pedido que você tem (0 = nenhuma)
        int BestTool(int kind)
        {
            // Walks tiers from the highest down and returns the first tool the player owns; in
            // BmFree mode the top tier wins at once. With three tiers it checks 2, then 1, then 0.
            for (int tier = BuildTools.Tiers - 1; tier >= 0; tier--)
            {
                int id = BuildTools.Tool(kind, tier);
                if (BmFree || Save.buildItems[id] > 0) return id;
            }
            return 0;
        }
    }
}
