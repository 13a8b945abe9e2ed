/*
 * Builds the tier-graded gear visuals for a character model: it picks a colour palette for an
 * item, then assembles head and chest pieces from boxes via Q and V under the given group
 * transforms. Arcane and leather items go to their own builders at the top of GPal, GHead and
 * GChest. Plate items use the five-row GTiers table indexed by GT. GHead and GChest first put the
 * item's palette in MythicKit.pal, then build by family number. GChest builds the torso, then each
 * arm with a side sign, then the hips.
 */
using UnityEngine;

namespace SelvaNex
{
    // Peças graduadas: paleta por tier, tom médio do tecido, pena, elmo e peitoral.
    public static partial class EquipVisuals
    {
        //                 placa     placa+    placa-    filete    filete-   sola      couro     brilho    faísca    tecido    tecido-   garra     acento    acento-   lâmina-
        static readonly string[][] GTiers = {
            new[] { "8a8e96", "a8acb4", "5e626a", "b09a6a", "7a6a48", "2e2a28", "5a4030", "ffd8a0", "ffe8c8", "6a5a48", "3e3428", "c8ccd4", "b8b2a4", "7a766c", "4a4e56" },   // comum: ferro
            new[] { "6a8ab0", "8aaad0", "44607e", "d0d8e4", "8a96a8", "1e2430", "3e3a48", "7ac8ff", "c8ecff", "2e4a7a", "1a2a48", "e0ecf6", "d4dce8", "8a94a4", "34465e" },   // raro: aço azul
            new[] { "7a5aa8", "9a7ac8", "503a74", "e0c8ff", "9a82b8", "1c1428", "3a2a44", "c86aff", "ecc8ff", "4a2a7a", "2a184a", "f0e4ff", "e4d8f4", "9a8ab0", "3e2a5a" },   // épico: violeta
            new[] { "c8a04a", "e8c46a", "8a6a28", "fff0b0", "c8a860", "2a1e12", "4a3220", "ffb040", "fff0c0", "8a2a1e", "561812", "fff6dc", "f4e8c8", "b4a480", "5a4220" },   // lendário: ouro
            new[] { "eef2f8", "ffffff", "c4ccd8", "f2d68a", "c0a050", "d8dce4", "b8a888", "9affff", "f4ffff", "e8eef8", "b8c4d8", "ffffff", "fff6dc", "d0c8b0", "c8d0dc" },   // celeste: branco e ouro
        };

        /// <summary>Paleta das peças graduadas: arcanas e de couro têm as suas; as de placa seguem o tier.</summary>
        static MythicSets.Pal GPal(Item it)
        {
            // Arcane and leather checks come first, so those sets never reach the plate table or
            // its cache.
            if (IsArcane(it)) return ArcPal(it);
            if (IsLeatherSet(it)) return LeaPal(it);
            int t = GT(it);
            string key = "plate" + t;
            // Plate palettes are cached per tier under "plate" + t, so each tier is built once and
            // later calls return the same object.
            if (gpals.TryGetValue(key, out var q) && q != null) return q;
            // H(i) reads column i of the tier row, in the order of the header above GTiers; GT
            // must yield 0 to 4 to index the five rows.
            Color H(int i) => VoxelFactory.Hex(GTiers[t][i]);
            // index and id take the cache size at creation, so each new palette gets the next
            // number after ArcLegs0, in the order tiers are first requested. bladeDk is the blade
            // colour 40% toward black, and rim is the glow scaled to 18%. metal, gloss and engrave
            // grow with tier, e.g. t = 2 gives 0.71, 0.72 and 2; engrave stops at 3.
            q = new MythicSets.Pal
            {
                index = ArcLegs0 + gpals.Count, id = "grau" + gpals.Count,
                plate = H(0), plateHi = H(1), plateDk = H(2), trim = H(3), trimDk = H(4), under = H(5), leather = H(6),
                glow = H(7), hot = H(8), cloth = H(9), clothDk = H(10), claw = H(11), accent = H(12), accentDk = H(13),
                blade = H(14), bladeDk = Color.Lerp(H(14), Color.black, 0.4f), rim = H(7) * 0.18f,
                metal = 0.55f + t * 0.08f, gloss = 0.6f + t * 0.06f, engrave = Mathf.Min(3, t),
            };
            gpals[key] = q;
            return q;
        }

        /// <summary>Tom do meio entre o tecido e a sombra dele.</summary>
        static Color ClothMid(MythicSets.Pal p) => Color.Lerp(p.cloth, p.clothDk, 0.5f);

        /// <summary>Pena com espessura: corpo na cor c, nervura na cor do brilho.</summary>
        static Transform GFeather(Transform t, Vector3 pos, Vector3 e, float len, float w, float thick, Color c, MK k, Color sheen, MK sk)
        {
            Transform f = VoxelFactory.Pivot(t, pos, "Pena");
            // The rotation goes on the pivot, so all segments below tilt together around pos.
            f.localRotation = Quaternion.Euler(e);
            // Four pieces hang down the -y axis from the pivot, widest in the second (full w) and
            // narrowing to 0.26 w at the tip, with thickness also falling, so the feather tapers
            // away from its root.
            Q(f, V(0f, -len * 0.17f, 0f), V(w * 0.62f, len * 0.34f, thick), c, k);
            Q(f, V(0f, -len * 0.48f, 0f), V(w, len * 0.34f, thick * 0.85f), c, k);
            Q(f, V(0f, -len * 0.77f, 0f), V(w * 0.6f, len * 0.26f, thick * 0.75f), c, k);
            Q(f, V(0f, -len * 0.94f, 0f), V(w * 0.26f, len * 0.12f, thick * 0.7f), c, k);
            // The rib spans 82% of the length, sits just in front of the body on z, and is at
            // least 0.01 wide so narrow feathers still show it.
            Q(f, V(0f, -len * 0.46f, thick * 0.55f), V(Mathf.Max(0.01f, w * 0.09f), len * 0.82f, thick * 0.3f), sheen, sk);
            return f;
        }

        /// <summary>Cabeça graduada: arcana e couro têm os seus; a de placa segue a família.</summary>
        static void GHead(CharacterModel m, Transform g, Item it)
        {
            // Arcane and leather heads return at once, so the plate palette and family below apply
            // to plate items only.
            if (IsArcane(it)) { GWizHat(g, it); return; }
            if (IsLeatherSet(it)) { GLeaHead(g, it); return; }
            var p = MythicKit.pal = GPal(it);
            int t = GT(it), fam = HeadFam(it);
            switch (fam)
            {
                case 0: // faixa
                    Q(g, V(0f, 0.56f, -0.02f), V(0.61f, 0.13f, 0.59f), p.plate, MK.Plate);
                    Q(g, V(0f, 0.56f, 0.275f), V(0.2f, 0.1f, 0.02f), p.trim, MK.Trim);
                    break;
                case 2: // capuz escuro
                    Q(g, V(0f, 0.62f, -0.05f), V(0.66f, 0.4f, 0.64f), p.cloth, MK.Cloth);
                    Q(g, V(0f, 0.44f, -0.3f), V(0.5f, 0.3f, 0.12f), p.clothDk, MK.Cloth);
                    Q(g, V(0f, 0.78f, 0.2f), V(0.5f, 0.08f, 0.24f), ClothMid(p), MK.Cloth);
                    break;
                case 3: // bicorne e viseira
                    Q(g, V(0f, 0.74f, -0.02f), V(0.9f, 0.14f, 0.34f), p.clothDk, MK.Cloth);
                    Q(g, V(0f, 0.84f, -0.02f), V(0.42f, 0.12f, 0.3f), p.cloth, MK.Cloth);
                    Q(g, V(0f, 0.72f, 0.16f), V(0.92f, 0.03f, 0.04f), p.trim, MK.Trim);
                    Q(g, V(0f, 0.62f, 0.3f), V(0.56f, 0.05f, 0.08f), p.plate, MK.Plate);
                    break;
                case 4: // coroa de ouro
                    Q(g, V(0f, 0.66f, -0.02f), V(0.6f, 0.08f, 0.58f), p.trim, MK.Trim);
                    // Eight spikes at 45° steps on a ring 0.29 across and 0.28 deep, each turned
                    // 45° on z so it reads as a diamond.
                    for (int i = 0; i < 8; i++)
                    {
                        float a = i * Mathf.PI / 4f;
                        Q(g, V(Mathf.Sin(a) * 0.29f, 0.74f, -0.02f + Mathf.Cos(a) * 0.28f), V(0.06f, 0.1f, 0.06f), p.trim, MK.Trim, V(0f, 0f, 45f));
                    }
                    // The front gem appears only from tier 2 up.
                    if (t >= 2) Q(g, V(0f, 0.68f, 0.29f), V(0.06f, 0.06f, 0.02f), p.glow, MK.Glow, V(0f, 0f, 45f));
                    break;
                case 6: // anjo: diadema com gemas, ou elmo com asas
                    // AngelCirclet chooses the light circlet and ends the case; otherwise the
                    // winged helm follows.
                    if (AngelCirclet(it))
                    {
                        Q(g, V(0f, 0.66f, -0.02f), V(0.6f, 0.05f, 0.58f), p.trim, MK.Trim);
                        Q(g, V(0f, 0.7f, 0.29f), V(0.08f, 0.08f, 0.02f), p.glow, MK.Glow, V(0f, 0f, 45f));
                        break;
                    }
                    Q(g, V(0f, 0.62f, -0.02f), V(0.63f, 0.3f, 0.61f), p.plateHi, MK.Plate);
                    // Three feathers per side, mirrored by sx. Each is higher, further back, more
                    // spread (70°, 82°, 94°) and shorter (0.22, 0.19, 0.16) than the last.
                    foreach (float sx in new[] { -1f, 1f })
                        for (int f = 0; f < 3; f++)
                            GFeather(g, V(sx * 0.32f, 0.66f + f * 0.04f, -0.05f - f * 0.05f), V(0f, 0f, sx * (70f + f * 12f)), 0.22f - f * 0.03f, 0.08f, 0.025f, p.plateHi, MK.Plate, p.trim, MK.Trim);
                    break;
                default: // 1: elmo com plumas; 5 e demais: elmo fechado
                    Q(g, V(0f, 0.62f, -0.02f), V(0.63f, 0.3f, 0.61f), p.plate, MK.Plate);
                    Q(g, V(0f, 0.54f, 0.29f), V(0.56f, 0.05f, 0.04f), p.plateDk, MK.Dark);
                    Q(g, V(0f, 0.78f, -0.02f), V(0.05f, 0.05f, 0.58f), p.trim, MK.Trim);
                    // Families 1, 5 and any number without a case share the closed helm. Only
                    // family 1 adds four plumes along the crest, tilted back from -20° to -56° and
                    // shrinking from 0.26 to 0.17.
                    if (fam == 1)
                        for (int f = 0; f < 4; f++)
                            GFeather(g, V(0f, 0.8f, 0.15f - f * 0.1f), V(-20f - f * 12f, 0f, 0f), 0.26f - f * 0.03f, 0.07f, 0.02f, p.cloth, MK.Cloth, p.accent, MK.Cloth);
                    break;
            }
        }

        /// <summary>Peito graduado: arcano (manto) e couro têm os seus; o de placa monta tronco, braços e quadril.</summary>
        static void GChest(CharacterModel m, Transform g, Item it, float tw, float td)
        {
            // Arcane and leather chests return at once, so plate torso, arms and hips are built
            // only for plate items.
            if (IsArcane(it)) { GRobe(m, g, it, tw, td); return; }
            if (IsLeatherSet(it)) { GLeaChest(m, g, it, tw, td); return; }
            var p = MythicKit.pal = GPal(it);
            int t = GT(it), s = GSeed(it), fam = ChestFam(it);
            bool angel = GAngel(it);
            GTorso(g, p, tw, td, t, s, fam, angel);
            // Arm pieces are narrower on female models.
            float aw = m.female ? 0.16f : 0.21f;
            foreach (var arm in new[] { m.armL, m.armR })
            {
                if (arm == null) continue;
                // Each present arm gets its own group and a side sign, +1 for the right arm and -1
                // for the left, so GArm can mirror. Missing arms are skipped.
                GArm(Group(arm), p, aw, arm == m.armR ? 1f : -1f, t, fam, angel);
            }
            // Hip pieces are built only when the model has a hips transform.
            if (m.hips != null) GHips(Group(m.hips), p, tw, td, t, fam, angel);
        }
    }
}
