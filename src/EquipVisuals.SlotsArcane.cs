/*
 * Builds the voxel parts shown for equipped head, chest, leg and back items, and decides an item's
 * arcane look and armor class. Each slot builder first hands off to the mythic, boss or graded
 * builder when the item qualifies, then to an extended builder for high visual indices, and only
 * then builds one of the fixed shapes chosen by it.visual, colored from the item's rarity. Parts
 * are placed with C under groups and pivots made from the model's bone transforms, and some pivots
 * get Spinner, CapeCloth or WingFlap components for motion. The arcane helpers map a look value to
 * a per-slot index range, and ArmorClass checks boss sets, arcane, leather and graded families in
 * a fixed order.
 */
using UnityEngine;
using static SelvaNex.VoxelFactory;

namespace SelvaNex
{
    /// <summary>
    /// Visuais de equipamento por slot, visual e raridade. Todos anexados aos bones, assim animam junto.
    /// </summary>
    public static partial class EquipVisuals
    {
        // perfis: 0 faixa, 1 elmo+plumas, 2 capuz escuro, 3 bicorne+viseira, 4 coroa de ouro,
        // 6 capacete escuro com cristais, demais (5) halo girando + visor
        static void Head(CharacterModel m, Item it)
        {
            // The group is created before any dispatch, so the mythic, boss and graded builders
            // all receive the same head group. The order of the checks is a priority: an item that
            // is both mythic and graded gets the mythic look.
            var head = Group(m.head);
            if (MythicVisual(it)) { MythHead(m, head, it); return; }
            if (BossVisual(it)) { BossHead(m, head, it); return; }
            if (Graded(it)) { GHead(m, head, it); return; }
            Color metal = Metal(it.rarity);
            Color trim = Trim(it.rarity);
            // Indices 7 and up go to HeadX; below that, 5 and any negative index have no case and
            // fall to the default halo.
            if (it.visual >= 7) { HeadX(m, head, it, metal, trim); return; }
            switch (it.visual)
            {
                case 0: // faixa de couro
                    C(head, new Vector3(0, 0.56f, -0.02f), new Vector3(0.6f, 0.16f, 0.58f), metal);
                    C(head, new Vector3(0, 0.36f, -0.27f), new Vector3(0.6f, 0.36f, 0.08f), metal);
                    C(head, new Vector3(-0.29f, 0.36f, 0f), new Vector3(0.06f, 0.36f, 0.5f), metal);
                    C(head, new Vector3(0.29f, 0.36f, 0f), new Vector3(0.06f, 0.36f, 0.5f), metal);
                    C(head, new Vector3(0, 0.45f, 0.27f), new Vector3(0.6f, 0.06f, 0.04f), trim);
                    C(head, new Vector3(0, 0.36f, 0.275f), new Vector3(0.06f, 0.16f, 0.03f), trim);
                    break;
                case 1: // elmo com plumas
                    C(head, new Vector3(0, 0.55f, -0.02f), new Vector3(0.6f, 0.18f, 0.58f), metal);
                    C(head, new Vector3(0, 0.36f, -0.27f), new Vector3(0.6f, 0.3f, 0.08f), metal);
                    foreach (float sx in new[] { -1f, 1f })
                    {
                        // Each side of the plume mirrors through sx: the lower feather tilts by
                        // -sx*35 degrees and the tip by sx*10, so with sx = -1 the left pair leans
                        // the opposite way to the right pair.
                        C(head, new Vector3(sx * 0.36f, 0.66f, 0f), new Vector3(0.1f, 0.30f, 0.1f), Hex("f0e6d0")).transform.localRotation = Quaternion.Euler(0, 0, -sx * 35f);
                        C(head, new Vector3(sx * 0.44f, 0.84f, 0f), new Vector3(0.07f, 0.18f, 0.07f), Hex("f0e6d0")).transform.localRotation = Quaternion.Euler(0, 0, sx * 10f);
                    }
                    C(head, new Vector3(0, 0.47f, 0.27f), new Vector3(0.6f, 0.05f, 0.04f), trim);
                    break;
                case 2: // capuz escuro caido
                    Color hood = Color.Lerp(metal, Hex("3a2a4a"), 0.5f);
                    C(head, new Vector3(0, 0.58f, -0.04f), new Vector3(0.62f, 0.16f, 0.62f), hood);
                    C(head, new Vector3(0, 0.30f, -0.29f), new Vector3(0.62f, 0.5f, 0.1f), hood);
                    C(head, new Vector3(-0.3f, 0.30f, 0f), new Vector3(0.06f, 0.5f, 0.56f), hood);
                    C(head, new Vector3(0.3f, 0.30f, 0f), new Vector3(0.06f, 0.5f, 0.56f), hood);
                    C(head, new Vector3(0, 0.66f, -0.22f), new Vector3(0.30f, 0.14f, 0.30f), hood);
                    C(head, new Vector3(0, 0.50f, 0.29f), new Vector3(0.62f, 0.05f, 0.03f), trim);
                    break;
                case 3: // bicorne com viseira
                    C(head, new Vector3(0, 0.47f, 0f), new Vector3(0.56f, 0.06f, 0.54f), metal);
                    // The trailing flag passed to C is set only when the rarity is Rare or higher,
                    // so lower rarities get the same plate without it.
                    C(head, new Vector3(0, 0.53f, 0.27f), new Vector3(0.1f, 0.1f, 0.03f), trim, it.rarity >= Rarity.Rare);
                    break;
                case 4: // coroa de ouro com gema
                    C(head, new Vector3(0, 0.60f, 0f), new Vector3(0.5f, 0.12f, 0.48f), Hex("e8b84a"));
                    // Eight spikes spaced evenly on a 0.22 radius ring; for p = 2 the angle is
                    // pi/2, giving the spike at (0, 0.72, 0.22), on the front of the crown.
                    for (int p = 0; p < 8; p++)
                    {
                        float a = p / 8f * Mathf.PI * 2f;
                        C(head, new Vector3(Mathf.Cos(a) * 0.22f, 0.72f, Mathf.Sin(a) * 0.22f), new Vector3(0.08f, 0.14f, 0.08f), Hex("e8b84a"));
                    }
                    C(head, new Vector3(0, 0.62f, 0.25f), new Vector3(0.09f, 0.09f, 0.03f), Hex("ff3a5a"), true);
                    break;
                default: // halo de gemas girando + visor brilhante
                    C(head, new Vector3(0, 0.47f, 0f), new Vector3(0.56f, 0.05f, 0.54f), Hex("f8f4ec"));
                    C(head, new Vector3(0, 0.50f, 0.275f), new Vector3(0.12f, 0.08f, 0.02f), Hex("8af0ff"), true);
                    // The halo segments hang from their own pivot rather than the head group, so
                    // the Spinner added below turns only the ring, around the pivot's Y axis,
                    // while the band and visor stay fixed.
                    var topR = VoxelFactory.Pivot(head, new Vector3(0, 0.92f, -0.05f), "halo");
                    // Fourteen segments on a 0.30 radius ring, alternating two colors by even and
                    // odd index, each with the trailing flag set.
                    for (int s = 0; s < 14; s++)
                    {
                        float a = s / 14f * Mathf.PI * 2f;
                        C(topR, new Vector3(Mathf.Cos(a) * 0.30f, 0f, Mathf.Sin(a) * 0.30f), new Vector3(0.08f, 0.04f, 0.08f),
                            s % 2 == 0 ? Hex("fff1b0") : Hex("8af0ff"), true);
                    }
                    topR.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 70f, 0);
                    break;
                // Case 6 is listed after default, but C# matches it regardless of order, so visual
                // 6 builds this helmet and not the halo.
                case 6: // capacete escuro com cristais ciano e chifres de plumas
                    Color base2 = Hex("1f2a4a"), med2 = Hex("2c3a66"), core2 = Hex("63e6ff"), pena2 = Hex("e8e2d0");
                    C(head, new Vector3(0, 0.57f, -0.02f), new Vector3(0.62f, 0.18f, 0.60f), base2);
                    C(head, new Vector3(0, 0.36f, -0.28f), new Vector3(0.62f, 0.40f, 0.08f), med2);
                    C(head, new Vector3(-0.30f, 0.36f, 0f), new Vector3(0.06f, 0.40f, 0.54f), base2);
                    C(head, new Vector3(0.30f, 0.36f, 0f), new Vector3(0.06f, 0.40f, 0.54f), base2);
                    C(head, new Vector3(0, 0.58f, 0.30f), new Vector3(0.50f, 0.14f, 0.14f), med2);
                    foreach (float sx in new[] { -0.12f, 0.12f }) C(head, new Vector3(sx, 0.60f, 0.375f), new Vector3(0.08f, 0.05f, 0.02f), core2, true);
                    foreach (float sx in new[] { -1f, 1f })
                    {
                        C(head, new Vector3(sx * 0.26f, 0.74f, -0.08f), new Vector3(0.09f, 0.34f, 0.09f), pena2).transform.localRotation = Quaternion.Euler(-40, 0, -sx * 20f);
                        C(head, new Vector3(sx * 0.30f, 0.92f, -0.24f), new Vector3(0.06f, 0.20f, 0.06f), pena2).transform.localRotation = Quaternion.Euler(-70, 0, -sx * 10f);
                        C(head, new Vector3(sx * 0.33f, 0.42f, 0.10f), new Vector3(0.03f, 0.22f, 0.05f), core2, true);
                    }
                    // Three crest pieces step back 0.12 and down 0.02 each, ending at (0, 0.66,
                    // -0.36) for t = 2.
                    for (int t = 0; t < 3; t++) C(head, new Vector3(0, 0.70f - t * 0.02f, -0.12f - t * 0.12f), new Vector3(0.06f, 0.12f, 0.10f), core2, true);
                    break;
            }
        }

        /// <summary>
        /// Width and depth are fixed before dispatch and passed to every builder, so all chest
        /// variants fit the same torso: 0.56 by 0.38 for female models, 0.7 by 0.42 otherwise.
        /// </summary>
        static void Chest(CharacterModel m, Item it)
        {
            var c = Group(m.torso);
            Color metal = Metal(it.rarity);
            Color trim = Trim(it.rarity);
            float width = m.female ? 0.56f : 0.7f;
            float depth = m.female ? 0.38f : 0.42f;
            if (MythicVisual(it)) { MythChest(m, c, it, width, depth); return; }
            if (BossVisual(it)) { BossChest(m, c, it, width, depth); return; }
            if (Graded(it)) { GChest(m, c, it, width, depth); return; }
            // Indices 6 and up go to ChestX; 4 and negative indices have no case and use the
            // default tunic.
            if (it.visual >= 6) { ChestX(m, c, it, metal, trim, width, depth); return; }
            switch (it.visual)
            {
                case 0: // faixa de couro
                    Color hide = Hex("7a5236");
                    C(c, new Vector3(0, 0.33f, 0), new Vector3(width, 0.48f, depth), hide);
                    // The stripe sits at depth/2 + 0.005, just outside the front face: 0.215 for a
                    // male torso of depth 0.42, so it shows in front of the body block.
                    C(c, new Vector3(0, 0.33f, depth / 2 + 0.005f), new Vector3(0.05f, 0.44f, 0.02f), trim);
                    C(c, new Vector3(0, 0.10f, 0), new Vector3(width + 0.02f, 0.08f, depth + 0.02f), Hex("3a2418"));
                    break;
                case 1: // reforco com ombreiras
                    C(c, new Vector3(0, 0.32f, 0), new Vector3(width + 0.02f, 0.54f, depth + 0.02f), metal);
                    C(c, new Vector3(0, 0.38f, depth / 2 + 0.02f), new Vector3(width * 0.7f, 0.30f, 0.03f), Color.Lerp(metal, Color.white, 0.2f));
                    C(c, new Vector3(0, 0.08f, 0), new Vector3(width + 0.04f, 0.1f, depth + 0.04f), trim);
                    // Shoulder pieces are added under groups on the arm bones, so a chest item
                    // also places parts outside the torso group.
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        var s = Group(arm);
                        C(s, new Vector3(0, -0.04f, 0), new Vector3(0.36f, 0.24f, 0.38f), metal);
                        C(s, new Vector3(0, 0.07f, 0), new Vector3(0.30f, 0.05f, 0.32f), trim);
                    }
                    break;
                case 2: // couraca com saia de placas
                    Color plate = Color.Lerp(metal, Hex("2a1a4a"), 0.45f);
                    C(c, new Vector3(0, 0.30f, 0), new Vector3(width + 0.02f, 0.58f, depth + 0.02f), plate);
                    C(c, new Vector3(0, 0.30f, depth / 2 + 0.02f), new Vector3(0.10f, 0.54f, 0.02f), trim, it.rarity >= Rarity.Rare);
                    C(c, new Vector3(0, 0.6f, -0.05f), new Vector3(width * 0.8f, 0.14f, depth), trim);
                    var hips = Group(m.hips);
                    // Four skirt plates hang from the hips, each 0.13 lower and 0.03 wider and
                    // deeper than the last; the bottom one (p = 3) uses trim and, on a female
                    // torso, is 0.56 + 0.02 + 0.09 = 0.67 wide at y = -0.43.
                    for (int p = 0; p < 4; p++)
                        C(hips, new Vector3(0, -0.04f - p * 0.13f, 0), new Vector3(width + 0.02f + p * 0.03f, 0.14f, depth + p * 0.03f), p == 3 ? trim : plate);
                    break;
                case 3: // camadas alternadas + cintas
                    Color bands = Color.Lerp(metal, Hex("8a1a2a"), 0.5f);
                    // Four bands stacked 0.13 apart from y = 0.12, alternating the blended color
                    // on even rows with plain metal on odd ones.
                    for (int p = 0; p < 4; p++)
                        C(c, new Vector3(0, 0.12f + p * 0.13f, 0), new Vector3(width + 0.03f, 0.12f, depth + 0.03f), p % 2 == 0 ? bands : metal);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        var s = Group(arm);
                        for (int p = 0; p < 3; p++)
                            C(s, new Vector3(0, -0.02f - p * 0.1f, 0), new Vector3(0.38f - p * 0.03f, 0.1f, 0.38f), p % 2 == 0 ? bands : trim);
                    }
                    var s2 = Group(m.hips);
                    // side takes only -1 and 1, so exactly two hip flaps are placed, at x = -0.18
                    // and 0.18.
                    for (int side = -1; side <= 1; side += 2)
                        C(s2, new Vector3(side * 0.18f, -0.18f, 0.02f), new Vector3(0.24f, 0.30f, depth + 0.04f), bands);
                    break;
                case 5: // colete escuro com faixas, cristal no peito e penas nos ombros
                    Color dark5 = Hex("1f2a4a"), mid5 = Hex("2c3a66"), core5 = Hex("63e6ff");
                    C(c, new Vector3(0, 0.32f, 0), new Vector3(width + 0.03f, 0.56f, depth + 0.03f), dark5);
                    // Front stripes narrow by 8% of the width per row, from 0.80 to 0.56 of the
                    // width, and sit 0.025 out from the front face.
                    for (int p = 0; p < 4; p++)
                        C(c, new Vector3(0, 0.12f + p * 0.13f, depth / 2 + 0.025f), new Vector3(width * (0.80f - p * 0.08f), 0.07f, 0.02f), p % 2 == 0 ? mid5 : dark5);
                    C(c, new Vector3(0, 0.4f, depth / 2 + 0.04f), new Vector3(0.16f, 0.16f, 0.02f), core5, true);
                    C(c, new Vector3(0, 0.08f, 0), new Vector3(width + 0.05f, 0.1f, depth + 0.05f), Hex("e8e2d0"));
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        var s = Group(arm);
                        C(s, new Vector3(0, -0.02f, 0), new Vector3(0.42f, 0.26f, 0.44f), mid5);
                        for (int p = 0; p < 3; p++)
                            C(s, new Vector3(0, 0.15f, -0.12f + p * 0.12f), new Vector3(0.06f, 0.18f, 0.06f), Hex("e8e2d0")).transform.localRotation = Quaternion.Euler(-20, 0, 0);
                        C(s, new Vector3(0, -0.15f, 0.22f), new Vector3(0.20f, 0.04f, 0.02f), core5, true);
                    }
                    break;
                default: // tunica clara com sigilo ciano e ombreiras douradas
                    Color cream = Hex("f8f4ec"), cyan = Hex("8af0ff"), gold7 = Hex("e8c860");
                    C(c, new Vector3(0, 0.32f, 0), new Vector3(width + 0.03f, 0.56f, depth + 0.03f), cream);
                    C(c, new Vector3(0, 0.36f, depth / 2 + 0.025f), new Vector3(0.22f, 0.22f, 0.02f), cyan, true);
                    C(c, new Vector3(0, 0.08f, 0), new Vector3(width + 0.05f, 0.1f, depth + 0.05f), gold7);
                    foreach (Transform arm in new[] { m.armL, m.armR })
                    {
                        var s = Group(arm);
                        C(s, new Vector3(0, -0.02f, 0), new Vector3(0.40f, 0.26f, 0.42f), gold7);
                        C(s, new Vector3(0, 0.13f, 0), new Vector3(0.30f, 0.06f, 0.32f), cyan, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike the other slots, no group is made here; parts are added under a group on each leg
        /// bone, and the special builders get only the model and item.
        /// </summary>
        static void Legs(CharacterModel m, Item it)
        {
            if (MythicVisual(it)) { MythLegs(m, it); return; }
            if (BossVisual(it)) { BossLegs(m, it); return; }
            if (Graded(it)) { GLegs(m, it); return; }
            Color metal = Metal(it.rarity);
            Color trim = Trim(it.rarity);
            // Indices 5 and up go to LegsX; 3 and negative indices have no case and use the
            // default look, built once for each leg.
            if (it.visual >= 5) { LegsX(m, it, metal, trim); return; }
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                var p = Group(leg);
                switch (it.visual)
                {
                    case 0: // calca de couro + tiras
                        C(p, new Vector3(0, -0.6f, 0.03f), new Vector3(0.3f, 0.34f, 0.32f), Hex("6a4a30"));
                        C(p, new Vector3(0, -0.44f, 0.03f), new Vector3(0.31f, 0.04f, 0.33f), trim);
                        break;
                    case 1: // cota + coxal
                        C(p, new Vector3(0, -0.36f, 0.02f), new Vector3(0.30f, 0.5f, 0.32f), metal);
                        C(p, new Vector3(0, -0.24f, 0.17f), new Vector3(0.16f, 0.12f, 0.03f), trim);
                        C(p, new Vector3(0, -0.68f, 0.05f), new Vector3(0.32f, 0.2f, 0.38f), Color.Lerp(metal, Color.black, 0.2f));
                        break;
                    case 2: // cuissardes claras
                        C(p, new Vector3(0, -0.30f, 0), new Vector3(0.28f, 0.60f, 0.30f), Color.Lerp(metal, Hex("e8e4dc"), 0.5f));
                        C(p, new Vector3(0, -0.56f, 0), new Vector3(0.29f, 0.05f, 0.31f), trim);
                        break;
                    case 4: // cotas escuras com faixa ciano e joelheira
                        C(p, new Vector3(0, -0.36f, 0.02f), new Vector3(0.31f, 0.52f, 0.33f), Hex("1f2a4a"));
                        C(p, new Vector3(0, -0.24f, 0.18f), new Vector3(0.18f, 0.14f, 0.03f), Hex("2c3a66"));
                        C(p, new Vector3(0, -0.68f, 0.07f), new Vector3(0.33f, 0.22f, 0.42f), Hex("2c3a66"));
                        C(p, new Vector3(0, -0.72f, 0.30f), new Vector3(0.22f, 0.08f, 0.06f), Hex("e8e2d0"));
                        C(p, new Vector3(0, -0.4f, 0.185f), new Vector3(0.04f, 0.24f, 0.02f), Hex("63e6ff"), true);
                        break;
                    default: // clara com botas douradas e faixa ciano
                        C(p, new Vector3(0, -0.36f, 0.02f), new Vector3(0.30f, 0.5f, 0.32f), Hex("f8f4ec"));
                        C(p, new Vector3(0, -0.66f, 0.05f), new Vector3(0.32f, 0.24f, 0.38f), Hex("e8c860"));
                        C(p, new Vector3(0, -0.30f, 0.17f), new Vector3(0.05f, 0.30f, 0.02f), Hex("8af0ff"), true);
                        break;
                }
            }
        }

        /// <summary>
        /// The BackGearMark component is added before any dispatch, so the back group carries it
        /// whichever builder runs; z sets how far behind the torso the gear starts, -0.2 for female
        /// models and -0.22 otherwise.
        /// </summary>
        static void Back(CharacterModel m, Item it)
        {
            var back = Group(m.torso);
            back.gameObject.AddComponent<BackGearMark>();
            Color metal = Metal(it.rarity);
            Color trim = Trim(it.rarity);
            float z = m.female ? -0.2f : -0.22f;
            if (MythicVisual(it)) { MythBack(m, back, it, z); return; }
            if (BossVisual(it)) { BossBack(m, back, it, z); return; }
            if (Graded(it)) { GBack(m, back, it, z); return; }
            // Indices 5 and up go to BackX; the fixed looks cover 0 to 4, and any other index
            // takes the default wing branch.
            if (it.visual >= 5) { BackX(m, back, it, metal, trim, z); return; }
            switch (it.visual)
            {
                case 0: // capa pendente
                case 1: // capa com borda rasgada
                    // Common rarity gets a fixed cape color; every other rarity darkens its metal
                    // color toward a fixed shade by 30%.
                    Color cape = it.rarity == Rarity.Common ? Hex("8a2a2a") : Color.Lerp(metal, Hex("2a1a3a"), 0.3f);
                    var piv = VoxelFactory.Pivot(back, new Vector3(0, 0.56f, z), "cape");
                    // Parts are added under a pivot tilted 8 degrees on X, so the whole cape hangs
                    // and moves as one unit from its top edge.
                    piv.localRotation = Quaternion.Euler(8, 0, 0);
                    int n = 6;
                    // Six bands, each 0.15 lower and 0.03 wider than the previous, from 0.62 wide
                    // at y = -0.08 down to the last band at y = -0.83; the last one uses trim.
                    for (int p = 0; p < n; p++)
                    {
                        float wide = 0.62f + p * 0.03f;
                        // For the torn cape the last band is replaced by four strips at x = -0.25,
                        // -0.08, 0.09 and 0.26; odd strips sit 0.08 lower and are 0.12 taller,
                        // giving the jagged edge.
                        if (it.visual == 1 && p == n - 1)
                        {
                            // borda rasgada na ultima faixa
                            for (int t = 0; t < 4; t++)
                                C(piv, new Vector3(-0.25f + t * 0.17f, -0.12f - p * 0.15f - (t % 2) * 0.08f, 0), new Vector3(0.12f, 0.16f + (t % 2) * 0.12f, 0.05f), cape);
                        }
                        else
                            C(piv, new Vector3(0, -0.08f - p * 0.15f, 0), new Vector3(wide, 0.16f, 0.05f), p == n - 1 ? trim : cape);
                    }
                    // Added after the bands are parented, so the component's pivot already holds
                    // every band.
                    piv.gameObject.AddComponent<CapeCloth>();
                    // This bar is placed on the back group, not the cape pivot, so it stays put
                    // while the cape moves.
                    C(back, new Vector3(0, 0.58f, z + 0.02f), new Vector3(0.66f, 0.08f, 0.08f), trim);
                    break;
                case 4: // asas escuras: penas em fileiras com veios ciano
                    foreach (float sx in new[] { -1f, 1f })
                    {
                        var wing = VoxelFactory.Pivot(back, new Vector3(sx * 0.14f, 0.5f, z), "wing");
                        wing.localRotation = Quaternion.Euler(0, sx * -22f, sx * -18f);
                        C(wing, new Vector3(sx * 0.6f, 0.36f, -0.04f), new Vector3(1.2f, 0.09f, 0.08f), Hex("1f2a4a"));
                        // Feather length drops by 0.10 per row and each is centered at 0.32 -
                        // len/2, so all tops line up at y = 0.32; for p = 3 the length is 0.45 and
                        // the center is 0.095.
                        for (int p = 0; p < 4; p++)
                        {
                            float len = 0.75f - p * 0.10f;
                            C(wing, new Vector3(sx * (0.25f + p * 0.28f), 0.32f - len / 2f, -0.05f), new Vector3(0.26f, len, 0.03f), Hex("2c3a66"));
                            C(wing, new Vector3(sx * (0.13f + p * 0.28f), 0.32f - len / 2f, -0.04f), new Vector3(0.03f, len, 0.035f), Hex("63e6ff"), true);
                        }
                        C(wing, new Vector3(sx * 1.22f, 0.42f, -0.04f), new Vector3(0.08f, 0.18f, 0.08f), Hex("e8e2d0")).transform.localRotation = Quaternion.Euler(0, 0, sx * -30f);
                        // side carries the sign used to mirror the wing, so the left and right
                        // WingFlap components get -1 and 1.
                        wing.gameObject.AddComponent<WingFlap>().side = sx;
                    }
                    break;
                default: // 2 asas de placas / 3 asas claras com pontas brilhantes
                    bool rainbow = it.visual == 3;
                    Color wingBase = rainbow ? Hex("f8f4ec") : Color.Lerp(metal, Hex("3a1a2a"), 0.35f);
                    Color tip = rainbow ? Hex("8af0ff") : trim;
                    foreach (float sx in new[] { -1f, 1f })
                    {
                        var wing = VoxelFactory.Pivot(back, new Vector3(sx * 0.12f, 0.45f, z), "wing");
                        wing.localRotation = Quaternion.Euler(0, sx * -20f, sx * -15f);
                        // Plate height shrinks by 0.06 per step while the top edge, center plus
                        // half height, rises by 0.08, from 0.15 for p = 0 to 0.47 for p = 4; only
                        // that outer plate uses the tip color, and it gets the trailing flag only
                        // for visual 3.
                        for (int p = 0; p < 5; p++)
                        {
                            float y = 0.5f - p * 0.06f;
                            C(wing, new Vector3(sx * (0.18f + p * 0.17f), 0.15f + p * 0.08f - y / 2f, -0.04f), new Vector3(0.16f, y, 0.05f),
                                p == 4 ? tip : wingBase, rainbow && p == 4);
                        }
                        C(wing, new Vector3(sx * 0.45f, 0.32f, -0.04f), new Vector3(0.76f, 0.07f, 0.06f), tip, rainbow);
                        wing.gameObject.AddComponent<WingFlap>().side = sx;
                    }
                    break;
            }
        }

        // visuais arcanos: faixa de indices por slot
        static int ArcBase(ItemType t) { switch (t) { case ItemType.Legs: return ArcLegs0; case ItemType.Chest: return 21; case ItemType.Head: return 25; default: return 19; } }
        /// <summary>
        /// Per-slot number of arcane indices; together with ArcBase it gives the ranges Chest 21 to
        /// 23, Head 25 to 27 and, for any other slot, 19 to 20.
        /// </summary>
        static int ArcCount(ItemType t) { switch (t) { case ItemType.Legs: return 2; case ItemType.Chest: return 3; case ItemType.Head: return 3; default: return 2; } }
        /// <summary>
        /// Weapons and runes are never arcane; for other slots the index must lie in the half-open
        /// range [base, base + count).
        /// </summary>
        public static bool IsArcaneVisual(ItemType t, int v)
        {
            if (t == ItemType.Weapon || t == ItemType.Rune) return false;
            int b = ArcBase(t); return v >= b && v < b + ArcCount(t);
        }
        /// <summary>
        /// Returns false for a null item and for items that StyleSets.IsPass accepts, even when the
        /// visual index is in the arcane range.
        /// </summary>
        public static bool IsArcane(Item it) { return it != null && IsArcaneVisual(it.type, it.visual) && !StyleSets.IsPass(it); }
        /// <summary>
        /// Turns the item's visual into a 0-based variant inside its slot's range, clamped so
        /// out-of-range indices still map to the first or last variant; Head visual 26 gives 1.
        /// </summary>
        static int ArcVar(Item it) { return Mathf.Clamp(it.visual - ArcBase(it.type), 0, ArcCount(it.type) - 1); }
        /// <summary>
        /// Takes bits 11 to 25 of look (0 to 32767) modulo 100 and compares with ArcaneChance; for
        /// look = 0x10000 the shift gives 32, so the roll passes only when ArcaneChance is above
        /// 32.
        /// </summary>
        public static bool RollArcane(int look) { return ((look >> 11) & 0x7FFF) % 100 < ArcaneChance; }
        /// <summary>
        /// Picks the variant from bits 3 to 10 of look, which do not overlap the bits used by
        /// RollArcane; for a chest with look = 0x28 the bits give 5, 5 % 3 = 2, so the visual is 21
        /// + 2 = 23.
        /// </summary>
        public static int ArcaneVisual(ItemType t, int look) { return ArcBase(t) + ((look >> 3) & 0xFF) % ArcCount(t); }
        // tema do look (0..3) ou, acima disso, 4/5 pelo bit 5 da semente
        static int ArcLook(Item it) { int gt = GT(it); return gt < 4 ? gt : ((GSeed(it) >> 5) & 1) != 0 ? 5 : 4; }
        /// <summary>
        /// ArcLook can return up to 5, so ArcSetNames needs at least six entries; the name is the
        /// slot's visual name, a space, then the set name.
        /// </summary>
        public static string ArcName(Item it) { return VisualName(it.type, it.visual) + " " + ArcSetNames[ArcLook(it)]; }

        // classe de armadura: 1 = leve/arcana, 2 = pesada, 3 = couro, 0 = sem classe
        public static int ArmorClass(Item it)
        {
            // Null items, weapons and runes have no class and skip every lookup below.
            if (it == null || it.type == ItemType.Weapon || it.type == ItemType.Rune) return 0;
            // sets de boss tem classe propria
            int bi = BossSets.IndexOf(it);
            // Boss sets are checked first, so their own class wins even if the item also counts as
            // arcane or leather.
            if (bi >= 0) return BossSets.Class[bi];
            // Arcane comes before leather, so an arcane item is class 1 even when it also matches
            // the leather set check.
            if (IsArcane(it)) return 1;
            if (IsLeatherSet(it)) return 3; // familia propria de couro
            // When graded armor is off, or the item is a back piece, has a set name, or is mythic,
            // the item gets no class unless one of the checks above already matched.
            if (!GradedArmor || it.type == ItemType.Back || !string.IsNullOrEmpty(it.set) || MythicVisual(it)) return 0;
            switch (it.type)
            {
                case ItemType.Head:
                    switch (HeadFam(it))
                    {
                        default: return 2;                // demais: pesado
                        case 5: return 3;                 // coroa de couro: couro
                        case 3: case 4: return 1;         // bicorne / coroa: leve
                        case 6: return AngelCirclet(it) ? 1 : 2; // diadema com gemas: leve, senao pesado
                    }
                // Chests are leather only for family 0; every other family is heavy.
                case ItemType.Chest: return ChestFam(it) == 0 ? 3 : 2; // 0 = tunica de couro
                // Any type still left after the checks above, legs included, is classed by its leg
                // family.
                default: return LegFam(it) == 0 ? 3 : 2;              // 0 = calca de couro
            }
        }
        /// <summary>
        /// Codes outside 1 to 3 give an empty name, matching the "no class" value 0.
        /// </summary>
        public static string ArmorClassName(int c) { return c == 3 ? "Couro" : c == 2 ? "Pesada" : c == 1 ? "Arcana" : ""; }
    }
}
