/*
 * Spawns ground-dependent footstep particles and runs the smith's dialog and the weapon forge
 * preview. StepFx chooses colours, size, lifetime, gy and an extra-effect style from sky, road,
 * shore or zone, emits a few base motes, then adds that style's extras. OpenForge seeds the shared
 * forgeGrid from Template only when none exists, sets forgeDirty and builds the off-world preview
 * rig once. UpdateForgePreview rebuilds the model only while forgeDirty is set, then spins and
 * renders it into a texture on each call. EnsureForgePreview must run first, or UpdateForgePreview
 * returns without doing anything.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // --- step FX: a soft motes ring under the player while walking, ground-specific ---
        void StepFx(Vector3 p, float spd, bool mounted)
        {
            // Speed is mapped from the range 3–10 onto 0–1 and clamped: spd 6.5 gives 0.5, spd 2
            // gives 0, and spd 12 gives 1.
            float m = Mathf.Clamp01((spd - 3f) / 7f);
            // Two motes on foot or four when mounted, plus up to two more from speed; mounted at m
            // 0.5 gives 4 + RoundToInt(1) = 5.
            int n = (mounted ? 4 : 2) + Mathf.RoundToInt(m * 2);
            // These are defaults that the branches below override in part; a and b have no
            // default, so every path must assign both before the loop uses them.
            Color a, b; float sz = 1.3f + m * 1.2f, glow = 0.07f, life = 0.45f; float gy = 6f; int style = 0;
            // The sky check comes before the road and zone checks, so it wins over both; style 3
            // adds the small extra mote further down.
            if (inSky) { a = new Color(1f, 1f, 1f, .8f); b = new Color(.85f, .92f, 1f, 0f); gy = -.5f; life = .7f; style = 3; }
            else if (gen.IsRoadAt(p.x, p.z)) { a = VoxelFactory.Hex("c8b898"); b = new Color(.8f, .75f, .65f, 0f); gy = .5f; glow = .1f; life = .6f; sz = .6f; }
            else
            {
                // The zone is only looked up off-road and out of the sky, since both of those
                // cases return earlier in the chain.
                var z = gen.ZoneAt(p.x, p.z);
                // Desert and Pirate always count as shore, and Ocean only below height 2.4. Any
                // other zone except Swamp counts when the player is at or below 1.6 and water lies
                // 3 units away along either axis. For example, a Forest step at y 1.2 with water
                // at x+3 uses the sand palette.
                bool shore = (z == Zone.Desert || z == Zone.Pirate || (z == Zone.Ocean && p.y < 2.4f))
                             || (p.y <= 1.6f && z != Zone.Swamp && (gen.IsWater(p.x + 3, p.z) || gen.IsWater(p.x - 3, p.z) || gen.IsWater(p.x, p.z + 3) || gen.IsWater(p.x, p.z - 3)));
                // Shore keeps style 0, so it adds no extra mote, and its size grows with m
                // directly instead of using the base size formula.
                if (shore) { a = VoxelFactory.Hex("e8d49e"); b = new Color(.9f, .82f, .6f, 0f); gy = 1.5f; glow = .1f; life = .55f; sz = .9f + m; }
                else switch (z)
                {
                    case Zone.Swamp: a = VoxelFactory.Hex("4a5a3a"); b = VoxelFactory.Hex("2f5a4a"); style = 4; break;
                    case Zone.Ice:
                        // Alpine-masked Ice below height 6 jumps to the default case, which
                        // assigns both colours, so only higher or non-alpine ice gets the snow
                        // palette and style 5.
                        if (IsAlpineHere(p) && p.y < 6f) goto default;
                        a = Color.white; b = new Color(.85f, .92f, 1f, 0f); gy = 2f; glow = .1f; life = .6f; style = 5; break;
                    case Zone.Ruins: a = VoxelFactory.Hex("8a8698"); b = new Color(.55f, .53f, .62f, 0f); gy = 1f; glow = .09f; sz = .7f; break;
                    case Zone.Volcano: a = VoxelFactory.Hex("3a3034"); b = new Color(.2f, .18f, .2f, 0f); gy = 1f; glow = .09f; style = 2; break;
                    case Zone.Crystal: a = VoxelFactory.Hex("ffd8f4"); b = VoxelFactory.Hex("b8e8ff"); gy = -.3f; life = .6f; style = 3; break;
                    case Zone.Forest: a = VoxelFactory.Hex("3f8044"); b = VoxelFactory.Hex("2f5a30"); style = 1; break;
                    case Zone.Jungle: a = VoxelFactory.Hex("4fb04a"); b = VoxelFactory.Hex("2f8a3a"); style = 1; break;
                    default: a = VoxelFactory.Hex("6ab858"); b = VoxelFactory.Hex("8fd070"); break;
                }
            }
            // The scope returned by NetSync.Local() is disposed when the method returns, so it
            // covers both the base motes and the style extras below.
            using var __ls = NetSync.Local();
            for (int i = 0; i < n; i++)
            {
                // The offset stays within radius 0.25. The horizontal velocity is four times that
                // offset, so motes drift outward from where they spawned, and the upward speed
                // scales with sz.
                Vector2 d = Random.insideUnitCircle * 0.25f;
                Fx.Mote(p + new Vector3(d.x, 0, d.y), new Vector3(d.x * 4, Random.Range(.6f, 1f) * sz, d.y * 4),
                    a, b, glow * Random.Range(.8f, 1.3f), life * Random.Range(.8f, 1.2f), gy);
            }
            // Style 0 matches no case, so road, shore, Ruins and default ground emit only the base
            // motes.
            switch (style)
            {
                case 1:
                    // About 35% of steps add one mote, whose colour is one of two choices picked
                    // at even odds.
                    if (Random.value < 0.35f)
                    {
                        var runeCol = Random.value < 0.5f ? VoxelFactory.Hex("c8a040") : VoxelFactory.Hex("6a9a3a");
                        Fx.Mote(p + Vector3.up * 0.1f, new Vector3(Random.Range(-0.8f, 0.8f), 1.8f, Random.Range(-0.8f, 0.8f)),
                            runeCol, Color.Lerp(runeCol, Color.black, 0.3f), 0.12f, 1.1f, 2.2f);
                    }
                    break;
                case 2:
                    // Half of the steps add one mote here.
                    if (Random.value < 0.5f)
                        Fx.Mote(p + Vector3.up * 0.1f, new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(1.2f, 2.2f), Random.Range(-0.4f, 0.4f)),
                            VoxelFactory.Hex("ffd34d"), VoxelFactory.Hex("ff5a1a"), 0.05f, 0.8f, -0.5f);
                    break;
                // Sky and Crystal always add exactly one extra mote per step.
                case 3:
                    Fx.Mote(p + Vector3.up * .15f, new Vector3(Random.Range(-.3f, .3f), .8f, Random.Range(-.3f, .3f)),
                        Color.white, new Color(.7f, .9f, 1f, 0f), .05f, .7f, -.3f); break;
                case 4:
                    // Swamp always adds two motes per step, using a much larger gy (9) than the
                    // other styles.
                    for (int i = 0; i < 2; i++)
                        Fx.Mote(p + Vector3.up * 0.05f, new Vector3(Random.Range(-1.2f, 1.2f), Random.Range(1.5f, 2.5f), Random.Range(-1.2f, 1.2f)),
                            VoxelFactory.Hex("5a6a4a"), VoxelFactory.Hex("3a4a3a"), 0.07f, 0.4f, 9f);
                    break;
                case 5:
                    Fx.Mote(p + Vector3.up * 0.1f, new Vector3(Random.Range(-0.6f, 0.6f), 1.4f, Random.Range(-0.6f, 0.6f)),
                        Color.white, new Color(1f, 1f, 1f, 0f), 0.06f, 0.9f, 1.2f);
                    break;
            }
        }

        /// <summary>
        /// This is true where WorldGen.AlpsMask at the horizontal position exceeds 0.5, and height
        /// is ignored.
        /// </summary>
        bool IsAlpineHere(Vector3 p) { return WorldGen.AlpsMask(p.x, p.z) > 0.5f; }

        // === Ferreira Hana's forge ===
        void OpenSmithDialog()
        {
            // The dialog is rebuilt on every call, so the level and tool names shown always come
            // from the current Save values.
            var d = new Dialog { title = "Ferreira Hana", color = VoxelFactory.Hex("ff9a3c"),
                text = "Aqui na oficina quem forja é VOCÊ! Use a <color=#ffb060>bigorna</color> " +
                     "(chegue bem perto e aperte F).\n" +
                     "Comece pelas peças de Cobre: cada peça forjada dá experiência de ferreiro " +
                     "e libera receitas melhores.\n" +
                     "Itens da bigorna não caem de monstros e são mais fortes. Seu nível de ferreiro " +
                     "dá bônus a tudo que você forjar." };
            // The level shown is at least 1 even if the save holds 0. The sub-dialog's back option
            // calls OpenSmithDialog again instead of reusing d, so the menu is rebuilt with fresh
            // values.
            d.Add("Ferreiro nível " + Mathf.Max(1, Save.smithLevel) + "  (como subir?)", () =>
            {
                var x = new Dialog { title = "Ferreira Hana", color = VoxelFactory.Hex("ff9a3c"),
                    text = "Forje na bigorna: cada receita nova vale experiência em dobro.\n" +
                        "Minere cobre e ferro no começo; lunarita, adamantita e estrelita mais longe; Celestium " +
                        "dos chefes.\nNa bigorna também dá para Aprimorar uma arma em 3D: cole voxels de metal " +
                        "e gema no modelo dela para deixá-la mais bonita e forte." };
                x.Add("Voltar", () => OpenSmithDialog()); dialog = x;
            });
            d.Add("Ferramentas (" + PickaxeName(Save.pickaxe) + " e " + ToolName(true, Save.axe) + ")", () => OpenPickaxeDialog());
            // OpenSmithDialog is passed as the way back to this menu, together with a false flag.
            AddCraftJourneyOptions(d, OpenSmithDialog, false);
            // This clears the dialog before opening the inventory on tab 0, so the two are not
            // shown together.
            d.Add("Ver meus minérios", () => { dialog = null; showInv = true; invTab = 0; });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenForge()
        {
            // forgeType follows the equipped weapon on every open, but the grid persists between
            // opens. Only the first open seeds it, using PHay as the metal.
            showForge = true; forgeType = Save.weapon;
            if (forgeGrid == null) LoadTemplate(forgeType, PHay);
            // Setting this forces UpdateForgePreview to rebuild the model even when the grid was
            // kept from an earlier open.
            forgeDirty = true;
            EnsureForgePreview();
        }
        void LoadTemplate(int type, int metal)
        {
            // The whole grid is replaced. The name is the weapon base plus the metal name with its
            // "Minério de " prefix stripped.
            forgeGrid = Template(type, metal);
            forgeName = ItemGen.WeaponBase[type] + " de " + Materials.Names[metal].Replace("Minério de ", "");
            forgeDirty = true;
        }
        static int[,] Template(int type, int metal)
        {
            // The grid is 7 cells across (x 0–6) by 20 long (0–19), and every cell starts at -1,
            // the same value the shapes below write to blank out a cell.
            int w = 7, d = 20; var g = new int[w, d];
            for (int z = 0; z < w; z++) for (int k = 0; k < d; k++) g[z, k] = -1;
            // The clamp only guards the tier lookup; the unclamped metal value is still written
            // into cells.
            int tier = Materials.Tier[Mathf.Clamp(metal, 0, Materials.Count - 1)];
            // Tiers up to 2 give grad 0, tiers 3–4 give grad 1, and higher tiers give grad 2. For
            // example, tier 4 runs only the first upgrade block of each shape.
            int grad = tier <= 2 ? 0 : tier <= 4 ? 1 : 2;
            // Each case draws a base shape, then the grad≥1 and grad≥2 blocks overwrite cells.
            // Later writes win, so grad 2 keeps the grad 1 changes it does not replace. Constants
            // such as PEmber, PCrystal, PTile, PHay and PStar also serve as indices along the long
            // axis, so they must lie within 0–19.
            switch (type)
            {
                case 1: // sword
                    // The centre column is filled for the first 12 rows, and then a few of those
                    // cells are overwritten right after.
                    for (int k = 0; k < 12; k++) g[3, k] = PObsidian;
                    g[3, 0] = metal; g[3, 2] = 1; g[3, 4] = 1;
                    for (int z = 12; z < PEmber; z++)
                        for (int x = 0; x < w; x++) g[x, z] = metal;
                    // These clear the four corner cells of the blade block filled just above.
                    g[0, 12] = -1; g[6, 12] = -1; g[0, PCrystal] = -1; g[6, PCrystal] = -1;
                    g[3, PEmber] = metal;
                    if (grad >= 1) // guard + leather grip
                    {
                        g[2, PTile] = metal; g[4, PTile] = metal; g[2, 10] = metal; g[4, 10] = metal;
                        // This overwrites both side columns of the rows that were filled with
                        // metal above.
                        for (int z = 12; z < PEmber; z++) { g[2, z] = PTile; g[4, z] = PTile; }
                        g[3, 3] = 1; // leather belt near handle
                    }
                    if (grad >= 2) // gem on pommel + star on guard + gold hilt
                    {
                        g[3, 14] = 6; g[3, 15] = 6; g[0, 14] = 6; g[6, 14] = 6;
                        g[0, 12] = PTile; g[6, 12] = PTile; g[0, PCrystal] = PTile; g[6, PCrystal] = PTile;
                        g[3, PEmber] = PTile; g[3, PStar] = PCrystal; g[3, 0] = 6;
                    }
                    break;
                case 2: // wand
                    g[3, 0] = 1; g[3, 1] = 1;
                    for (int z = 2; z <= 12; z++) for (int x = 0; x < w; x++) g[x, z] = PStar;
                    for (int z = 1; z <= 5; z++) g[z, 12] = 2;
                    // Each row is an (x, z) pair; GetLength(0) returns the 12 pairs, which form a
                    // hollow loop at rows 5–9.
                    var ring = new[,] { { 2, 5 }, { 3, 5 }, { 4, 5 }, { 1, 6 }, { 5, 6 }, { 1, 7 }, { 5, 7 }, { 1, 8 }, { 5, 8 }, { 2, 9 }, { 3, 9 }, { 4, 9 } };
                    for (int i = 0; i < ring.GetLength(0); i++) g[ring[i, 0], ring[i, 1]] = 6;
                    // The centre of the loop depends on grad: 6 at grad 0, 9 at grad 1 and
                    // PCrystal at grad 2.
                    g[3, 7] = grad >= 2 ? PCrystal : grad >= 1 ? 9 : 6;
                    if (grad >= 1) { g[0, 2] = metal; g[6, 2] = metal; g[0, PTile] = metal; g[6, PTile] = metal; g[2, 6] = 9; g[4, 6] = 9; g[2, 8] = 9; g[4, 8] = 9; }
                    if (grad >= 2) { g[3, 3] = 6; g[3, PTile] = 6; g[0, 7] = PTile; g[6, 7] = PTile; }
                    break;
                case 3: // mace
                    // The table has exactly d = 20 entries, one x per row, so the shaft runs from
                    // x 5 at both ends to x 2 in the middle.
                    var haft = new[] { 5, 4, 4, 3, 3, 3, 3, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 5 };
                    for (int k = 0; k < d; k++) g[haft[k], k] = metal;
                    for (int z = 8; z < 12; z++) g[2, z] = 1;
                    if (grad >= 1) { g[5, 0] = PTile; g[5, PStar] = PTile; g[2, 7] = PTile; g[2, 12] = PTile; }
                    if (grad >= 2) { g[1, 9] = 6; g[1, 10] = 6; g[3, 4] = 6; g[3, 15] = 6; g[5, 0] = PCrystal; g[5, PStar] = PCrystal; }
                    break;
                case 4: // axe
                    // Two metal columns run from row 0 up to PTile, and a 3×3 block at x 0–2, rows
                    // 1–3, is then painted and partly overwritten.
                    for (int z = 0; z < PTile; z++) { g[3, z] = metal; g[4, z] = metal; }
                    g[3, 10] = 8; g[4, 10] = 8;
                    for (int z = 1; z < 4; z++)
                        for (int x = 0; x < 3; x++) g[x, z] = PObsidian;
                    g[0, 1] = metal; g[0, 2] = metal; g[0, 3] = metal; g[2, 5] = metal; g[1, 6] = metal; g[2, 6] = metal;
                    g[5, 1] = metal; g[5, 9] = metal;
                    if (grad >= 1) { g[3, 9] = PTile; g[4, 9] = PTile; g[0, 1] = PTile; g[0, 2] = PTile; g[0, 3] = PTile; g[5, 9] = PTile; g[1, 2] = 1; }
                    if (grad >= 2) { for (int z = 3; z <= 7; z++) g[5, z] = PTile; g[1, 2] = 6; g[3, 10] = 6; g[4, 10] = 6; g[5, 1] = PTile; }
                    break;
                case 5: // rifle
                    for (int z = 0; z < 15; z++) g[3, z] = PObsidian;
                    g[3, 0] = metal; g[2, 15] = metal; g[3, 15] = metal; g[4, 15] = metal;
                    g[1, 16] = PObsidian; g[5, 16] = PObsidian; g[1, PCrystal] = PObsidian; g[5, PCrystal] = PObsidian;
                    g[2, PEmber] = PObsidian; g[4, PEmber] = PObsidian;
                    g[3, 16] = 5; g[2, PCrystal] = 5; g[3, PCrystal] = 5; g[4, PCrystal] = 5; g[3, PEmber] = 5;
                    g[3, PStar] = 6; // star sight
                    if (grad >= 1) // wood stock + gilt trigger
                    {
                        for (int z = 2; z <= 4; z++) g[3, z] = 1;
                        g[2, 8] = metal; g[4, 10] = metal; g[2, 12] = metal;
                        g[2, 16] = 5; g[4, 16] = 5;
                    }
                    if (grad >= 2) // crystal core + iron grip + gilt barrel
                    {
                        g[3, PCrystal] = PCrystal; g[1, PEmber] = metal; g[5, PEmber] = metal;
                        g[1, PStar] = PTile; g[5, PStar] = PTile; g[4, 7] = PTile; g[4, 9] = metal; g[2, PTile] = PTile; g[4, PHay] = metal; g[3, 0] = 6;
                    }
                    break;
                case 11: // gauntlet
                    g[3, 0] = metal; g[3, 1] = 1; g[3, 2] = grad >= 1 ? PObsidian : 1; // iron fist, leather glove
                    for (int x = 1; x <= 5; x++) g[x, 3] = metal; // knuckles
                    for (int z = 4; z <= 8; z++) for (int x = 2; x <= 4; x++) g[x, z] = metal; // fist body
                    g[3, 9] = metal; g[3, 10] = metal; // cuff
                    // At grad 1 the cell at x 4, row 9 is blanked, so the cuff becomes asymmetric.
                    if (grad >= 1) { for (int z = 5; z <= 8; z++) g[3, z] = 8; g[2, 0] = metal; g[4, 0] = metal; g[2, 9] = metal; g[4, 9] = -1; }
                    if (grad >= 2) { for (int z = 5; z <= 8; z++) g[3, z] = 6; g[1, 3] = PTile; g[5, 3] = PTile; g[3, 3] = 6; g[3, 0] = 6; g[0, 4] = metal; g[6, 4] = metal; }
                    break;
                case 14: // spellbook
                    for (int z = 0; z < PHay; z++) g[3, z] = PObsidian; // book rod
                    g[3, PHay] = 10; // cover rune (spine, like rifle stock)
                    for (int z = 14; z <= 16; z++) for (int x = 2; x <= 4; x++) g[x, z] = 10; // open-cover crystal
                    g[3, PCrystal] = 10; // cover star
                    g[2, 12] = 1; g[1, PHay] = 1; g[1, 14] = 1; g[2, 15] = 1; g[3, 16] = 1; g[4, PCrystal] = 1; g[3, PEmber] = 1; // pages
                    if (grad >= 1)
                    {
                        g[4, 12] = 1; g[5, PHay] = 1; g[4, 14] = 1; g[3, 15] = 1; g[2, 16] = 1; // page spray
                        g[1, 10] = 0; g[5, 8] = 0; // air holes
                        g[2, PTile] = 1; g[3, 3] = 1; g[3, 5] = 1; // runes on cover
                    }
                    if (grad >= 2)
                    {
                        g[3, 14] = 25; g[4, 15] = 5; g[3, PStar] = PCrystal; // cover gem, spine star
                        g[2, PStar] = 0; g[4, PStar] = 0; g[1, 6] = 0; // air holes
                        g[3, 0] = 6; g[3, 12] = PTile;
                    }
                    break;
                case 6: // shield
                    for (int x = 1; x < 6; x++) g[x, 0] = metal;
                    // Rows 1–2 use value 1 and rows 3–7 use metal, across x 1–5.
                    for (int z = 1; z < 8; z++) for (int x = 1; x < 6; x++) g[x, z] = z < 3 ? 1 : metal; // leather grip
                    g[0, 4] = metal; g[0, 5] = metal; // rim
                    // Stepping by 2 touches only x 1, 3 and 5, which leaves gaps along that row.
                    for (int x = 1; x < 6; x += 2) g[x, 8] = metal;
                    g[3, 5] = 8; // boss
                    if (grad >= 1) { for (int x = 1; x < 6; x++) g[x, 0] = PTile; g[1, 2] = PTile; g[5, 2] = PTile; for (int x = 1; x < 6; x += 2) g[x, 8] = PTile; g[3, 5] = PTile; }
                    if (grad >= 2) { g[3, 5] = 6; g[2, 6] = PTile; g[4, 6] = PTile; g[2, 4] = PTile; g[4, 4] = PTile; for (int x = 1; x < 6; x += 2) g[x, 9] = metal; g[3, 0] = 6; }
                    break;
                case 7: // bow
                    g[1, 0] = metal; g[5, 0] = metal; g[1, 1] = metal; g[5, 1] = metal;
                    for (int z = 2; z <= 4; z++) g[z, 0] = 1; // leather grip
                    for (int x = 1; x <= 5; x++) g[x, 2] = metal; // riser tie
                    for (int z = 3; z < 14; z++) { g[3, z] = metal; if (z < PTile) { g[2, z] = metal; g[4, z] = metal; } } // limb spine + tapering tips
                    g[3, 14] = metal;
                    if (grad >= 1) { for (int x = 1; x <= 5; x++) g[x, 2] = PTile; for (int z = 4; z <= PTile; z++) g[3, z] = 8; g[1, 0] = PTile; g[5, 0] = PTile; }
                    if (grad >= 2) { for (int z = 4; z <= 10; z++) g[3, z] = 6; g[3, 2] = PCrystal; g[3, 14] = PCrystal; }
                    break;
                case 41:
                    g[3, 0] = metal;
                    for (int z = 1; z < PHay; z++) g[3, z] = PObsidian;
                    g[3, 4] = 1; g[3, 6] = 1; g[3, 2] = metal; g[3, 10] = metal;
                    for (int z = PHay; z <= PEmber; z++) g[3, z] = metal;
                    for (int z = PHay; z <= 16; z++) g[4, z] = metal;
                    g[4, PCrystal] = metal; g[3, PStar] = metal;
                    g[2, PHay] = metal; g[1, 12] = metal; g[5, PHay] = metal; g[6, 12] = metal;
                    if (grad >= 1) { g[0, PTile] = metal; g[6, PTile] = metal; g[3, 2] = PTile; g[3, 10] = PTile; for (int z = 14; z <= 16; z++) g[3, z] = 8; }
                    if (grad >= 2) { for (int z = 14; z <= 16; z++) g[3, z] = 6; g[3, PHay] = PTile; g[3, 0] = 6; }
                    break;
                // Every type not listed above, not just 15, falls back to this shape.
                default: // 15 staff
                    g[3, 0] = metal;
                    for (int z = 1; z < 5; z++) g[3, z] = 1;
                    if (grad >= 1) { g[3, 2] = 2; g[3, 4] = 2; }
                    // The grad 1 branch widens this row to x 1–5 using PTile; otherwise it spans x
                    // 2–4 in metal.
                    if (grad >= 1) for (int x = 1; x <= 5; x++) g[x, 5] = PTile;
                    else for (int x = 2; x <= 4; x++) g[x, 5] = metal;
                    for (int z = 6; z < PEmber; z++)
                    {
                        g[3, z] = metal;
                        // The side column stops before PCrystal while the centre column runs on to
                        // PEmber.
                        if (z < PCrystal) g[4, z] = metal;
                    }
                    g[3, PEmber] = metal;
                    if (grad >= 1) { g[3, 6] = PTile; g[4, 6] = PTile; for (int z = 8; z <= 14; z++) g[4, z] = 8; }
                    if (grad >= 2) { for (int z = 9; z <= 15; z += 2) g[3, z] = 6; g[3, 5] = 6; g[3, 0] = PCrystal; }
                    break;
            }
            return g;
        }

        /// <summary>
        /// Calling this again does nothing, because the rig is created once and kept in
        /// forgePreviewRoot.
        /// </summary>
        void EnsureForgePreview()
        {
            if (forgePreviewRoot != null) return;
            forgePreviewRoot = new GameObject("ForgePreview").transform;
            // The rig sits under root at a fixed far-off position (3000, -400, 3000) instead of in
            // the scene near the player.
            forgePreviewRoot.SetParent(root, false); forgePreviewRoot.position = new Vector3(3000f, -400f, 3000f);
            forgePreviewHolder = VoxelFactory.Pivot(forgePreviewRoot, Vector3.zero, "Holder");
            var camGo = new GameObject("ForgeCam"); camGo.transform.SetParent(forgePreviewRoot, false);
            camGo.transform.localPosition = new Vector3(0, 0.1f, -2.4f);
            // The camera is disabled, so it renders only on the explicit Render call in
            // UpdateForgePreview.
            forgeCam = camGo.AddComponent<Camera>(); forgeCam.enabled = false;
            forgeCam.clearFlags = CameraClearFlags.SolidColor;
            forgeCam.backgroundColor = new Color(0.07f, 0.06f, 0.12f, 1f);
            // The far clip of 8 is enough, since the camera sits only 2.4 units behind the model.
            forgeCam.fieldOfView = 40f; forgeCam.nearClipPlane = 0.1f; forgeCam.farClipPlane = 8f;
            // The texture is 512×512 with a 16-bit depth buffer, and the camera writes into it
            // instead of the screen.
            forgeRT = new RenderTexture(512, 512, 16) { name = "ForgeRT" };
            forgeCam.targetTexture = forgeRT;
            var lgo = new GameObject("ForgeLight"); lgo.transform.SetParent(forgePreviewRoot, false);
            lgo.transform.localPosition = new Vector3(-1, 1.5f, -2);
            // A point light with range 6, placed up and to the left of the camera, lights the
            // model.
            var l = lgo.AddComponent<Light>(); l.type = LightType.Point; l.range = 6f; l.intensity = 2.2f; l.color = new Color(1f, .92f, .82f);
        }

        void UpdateForgePreview()
        {
            // This returns until EnsureForgePreview has created the rig.
            if (forgePreviewRoot == null || forgeCam == null) return;
            if (forgeDirty)
            {
                forgeDirty = false;
                // Clearing first means each rebuild replaces the old model instead of stacking a
                // new one on top.
                ClearChildren(forgePreviewHolder);
                var t = VoxelFactory.Pivot(forgePreviewHolder, Vector3.zero, "p");
                // The grid is serialized and rebuilt under a fresh pivot "p", so the rotation,
                // scale and centring below apply to the whole model.
                ForgedWeapon.Build(t, forgeType, ForgedWeapon.Serialize(forgeGrid));
                // Types 4, 6 and 7 are tipped +90° on X, and every other type −90°.
                t.localRotation = (forgeType == 4 || forgeType == 6 || forgeType == 7)
                    ? Quaternion.Euler(90, 0, 0) : Quaternion.Euler(-90, 0, 0);
                // Types 4 and 6 are scaled by 2.6, type 7 by 2, and all others by 1.35.
                t.localScale = Vector3.one * (forgeType == 4 || forgeType == 6 ? 2.6f : forgeType == 7 ? 2f : 1.35f);
                // The bounds start as a zero-size box at the pivot, so the pivot point is always
                // included even when no renderer exists.
                var b = new Bounds(t.position, Vector3.zero);
                foreach (var rr in t.GetComponentsInChildren<Renderer>()) b.Encapsulate(rr.bounds);
                // The model is shifted so its bounds centre lands on the holder, which makes it
                // spin about its centre. For example, a centre 0.3 above the holder moves the
                // model 0.3 down.
                t.position -= b.center - forgePreviewHolder.position;
            }
            // The model turns 50° per second of unscaled time, so the preview keeps turning when
            // the game's time scale is slowed or set to zero.
            forgePreviewHolder.localRotation = Quaternion.Euler(0, Time.unscaledTime * 50f, 0);
            // The global fog flag is switched off only for this render and restored right after,
            // so other cameras keep their fog setting.
            bool was = RenderSettings.fog; RenderSettings.fog = false;
            forgeCam.Render();
            RenderSettings.fog = was;
        }
    }
}
