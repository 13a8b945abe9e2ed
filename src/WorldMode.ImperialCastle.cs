/*
 * Builds the imperial castle by setting kOrigin to CastlePos and issuing a long run of K calls,
 * then opens the south wall's collision box, adds night lights, a throne seat and an NPC whose
 * dialog reads and writes Save.castleGuild. The rest drives the ascension panel: DrawTreeTabs
 * switches treeTab and seeds ascTabWeapon, DrawAscTab lists classic weapons and passes the
 * selection to DrawAscClass, and ActivateAscension writes Save.ascActive, clears the supreme proxy
 * state, reapplies stats, saves and shows ShowAscGuide when needed. Every choice a player confirms
 * is persisted at once through WorldSave.Save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace SelvaNex
{
    // ---------- O Mundo: a cidade viva ----------
    public partial class WorldMode : MonoBehaviour
    {
        // ---------- Castelo Imperial: ilha no céu com muralhas, torres, jardim, salão e trono ----------
        void BuildImperialCastle()
        {
            // kOrigin is set before any K call, and the K coordinates below are small local
            // numbers. AddNightLight and the seat instead add CastlePos.x and CastlePos.z
            // themselves and write absolute heights on a 170 base (173.6, 181.5, 175.5, and 170
            // plus the seat height), so those literals must change along with the island's height.
            kOrigin = CastlePos;
            Color wall = C("ece6d8");
            Color trim = C("");
            Color ledge = C("c8bea8");
            Color gold = C("d9b75a");
            Color roof = C("");
            Color red = C("a8322f");
            Color wood = C("");

            // Pátio
            K(0f, 0f, 0f, 68f, 0.08f, 68f, C(""), false, false);

            // Muralhas externas
            foreach (int s in new[] { -1, 1 })
            {
                // s takes the values -1 and 1, so each pair mirrors across the centre; 34 is half
                // of the 68 courtyard size used above, and the 68-long runs match it.
                K(s * 34f, 0f, 0f, 2.4f, 11f, 68f, wall, true, false);
                K(0f, 0f, s * 34f, 68f, 11f, 2.4f, wall, true, false);
            }
            // Ameias (sem ameias sobre o portão sul)
            for (float p = -33.25f; p < 34f; p += 1.5f)
            {
                foreach (int s in new[] { -1, 1 })
                {
                    // The index (p + 34) / 1.5 truncated to an int keeps only odd slots, leaving a
                    // gap between merlons: p = -33.25 gives 0.5 → 0, which is skipped, and p =
                    // -31.75 gives 1.5 → 1, which is kept.
                    if ((int)((p + 34f) / 1.5f) % 2 == 0) continue;
                    K(s * 34f, 11f, p, 2.6000001f, 1.2f, 0.9f, trim, false, false);
                    // On the s = -1 side (the -34 offset the gate uses), positions with |p| < 5
                    // are skipped, which leaves the same 10-wide span that
                    // RemoveSouthGateCollision opens.
                    if (s < 0 && Mathf.Abs(p) < 5f) continue;
                    K(p, 11f, s * 34f, 0.9f, 1.2f, 2.6000001f, trim, false, false);
                }
            }

            // Torres dos cantos
            foreach (int sx in new[] { -1, 1 })
            {
                foreach (int sz in new[] { -1, 1 })
                {
                    float tx = sx * 34f;
                    float tz = sz * 34f;
                    K(tx, 0f, tz, 9f, 20f, 9f, wall, true, false);
                    K(tx, 0f, tz, 9.8f, 1.2f, 9.8f, ledge, false, false);
                    K(tx, 20f, tz, 10f, 0.6f, 10f, ledge, false, false);
                    // Six roof tiers shrink by 1.5 (9, 7.5, 6, 4.5, 3, 1.5) and alternate with a
                    // 15% lighter shade; they start at 20.6 and rise 1.2 each, so 20.6 + 6·1.2 =
                    // 27.8, the height the gold finial uses.
                    for (int k = 0; k < 6; k++)
                        K(tx, 20.6f + k * 1.2f, tz, 9f - k * 1.5f, 1.2f, 9f - k * 1.5f, k % 2 == 0 ? roof : Color.Lerp(roof, Color.white, 0.15f), false, false);
                    K(tx, 27.8f, tz, 0.3f, 2.4f, 0.3f, gold, false, false);
                    K(tx + 0.7f, 29.4f, tz, 1.4f, 0.8f, 0.08f, red, false, false);
                    // Two lit pieces per tower sit at heights 9 and 14; tx - sx·4.55 moves them
                    // toward the centre, just past the 4.5 half-width of the 9-wide tower.
                    for (int k = 0; k < 2; k++)
                        K(tx - sx * 4.55f, 9f + k * 5f, tz, 0.12f, 2.2f, 1.2f, C("ffe8a0"), false, true);
                }
            }

            // Portão sul com as duas torres de guarda
            K(0f, 0f, -34f, 7f, 8f, 2.8000002f, trim, false, false);
            foreach (int s in new[] { -1, 1 })
            {
                float gx = s * 6.5f;
                K(gx, 0f, -35f, 6f, 16f, 6f, wall, true, false);
                K(gx, 16f, -35f, 6.8f, 0.6f, 6.8f, ledge, false, false);
                // Gate-tower roofs have four tiers of width 6, 4.6, 3.2 and 1.8; 16.6 + 4·1.1 =
                // 21, where the finial starts.
                for (int k = 0; k < 4; k++)
                    K(gx, 16.6f + k * 1.1f, -35f, 6f - k * 1.4f, 1.1f, 6f - k * 1.4f, roof, false, false);
                K(gx, 21f, -35f, 0.25f, 1.8f, 0.25f, gold, false, false);
                K(gx, 7f, -38.05f, 2.4f, 6f, 0.1f, red, false, false);
                K(gx, 9f, -38.1f, 1f, 1f, 0.08f, gold, false, true);
            }
            K(0f, 8f, -34.4f, 7.2f, 3f, 3.6000001f, wall, false, false);
            // Seven bars at k·0.9 for k from -3 to 3 spread from -2.7 to 2.7 across the gate
            // opening.
            for (int k = -3; k <= 3; k++)
                K(k * 0.9f, 8.6f, -35.7f, 0.15f, 1.4f, 0.15f, C("3a3440"), false, false);
            K(0f, 11f, -35.8f, 4f, 0.6f, 0.2f, gold, false, true);
            // This has to run after the outer wall loop above, because it only acts on a wall box
            // that is already in skyBoxes.
            RemoveSouthGateCollision();

            // Jardim: caminhos em cruz, fonte, árvores, bancos, sebes e lampiões
            K(0f, 0.08f, -12f, 6f, 0.03f, 44f, C("f1ebde"), false, false);
            K(0f, 0.08f, -14f, 44f, 0.03f, 5f, C("f1ebde"), false, false);
            // The fountain is centred at z - 14, the same offset as the cross path on the line
            // above, so it sits on the crossing.
            GardenFountain(CastlePos.x, CastlePos.z - 14f, 3.6f);
            foreach (int s in new[] { -1, 1 })
            {
                for (int k = 0; k < 3; k++)
                {
                    // Trees stand at x offsets 12, 19 and 26 (front row) and 14, 20 and 26 (back
                    // row), and grow in scale with k. The integer argument differs per tree: 3, 14
                    // and 25 on the positive side, 7, 18 and 29 on the negative side for the first
                    // row.
                    ElvenTree(CastlePos.x + s * (12f + k * 7f), CastlePos.z - 24f, 0.9f + k * 0.15f, k * 11 + (s > 0 ? 3 : 7), false);
                    ElvenTree(CastlePos.x + s * (14f + k * 6f), CastlePos.z - 4f, 0.8f + k * 0.2f, k * 17 + (s > 0 ? 5 : 9), false);
                }
                Bench(CastlePos.x + s * 6f, CastlePos.z - 14f, s > 0 ? -90f : 90f, wood);
                Bench(CastlePos.x + s * 3.5f, CastlePos.z - 24f, s > 0 ? -90f : 90f, wood);
                for (int k = 0; k < 4; k++)
                    K(s * 3.6f, 0f, -30f + k * 5f, 2f, 1f, 1.2f, Leafy(C("")), false, false);
                for (int k = 0; k < 3; k++)
                {
                    // Lamp posts stand at z -26, -22 and -18; the AddNightLight on the matching
                    // loop step uses the same -26 + k·4, so each light lines up with its post.
                    float lz = -26f + k * 4f;
                    K(s * 3.4f, 0f, lz, 0.35f, 3.4f, 0.35f, gold, true, false);
                    K(s * 3.4f, 3.4f, lz, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true);
                    AddNightLight(new Vector3(CastlePos.x + s * 3.4f, 173.6f, CastlePos.z - 26f + k * 4f), C("ffe0a0"), 10f, 1.1f);
                }
            }

            // Escadaria de entrada
            for (int k = 0; k < 4; k++)
                K(0f, k * 0.25f, -1.5f + k * 0.8f, 14f - k * 1.2f, 0.25f, 1f, k % 2 == 0 ? trim : wall, true, false);

            // Salão do trono: piso, paredes, vitrais, pilastras e estandartes
            K(0f, 0f, 16f, 40f, 1f, 28f, trim, true, false);
            foreach (int s in new[] { -1, 1 })
            {
                K(s * 20f, 1f, 16f, 1.4f, 16f, 29.4f, wall, true, false);
                K(s * 7.25f, 1f, 2f, 12.5f, 16f, 1.4f, wall, true, false);
                // GlassArt is indexed from 0 on the negative side and from 2 on the positive side,
                // modulo its length: with four entries the right wall shows 2, 3, 0, 1 while the
                // left wall shows 0 to 3.
                for (int k = 0; k < 4; k++)
                    Vitral(s * 20f, 4.5f, 7f + k * 6.2f, false, GlassArt[(k + (s > 0 ? 2 : 0)) % GlassArt.Length], 0.45f, 1.4f);
                // Pilasters at z 4, 10.2 … 28.8 share the 6.2 spacing of the windows at 7 … 25.6,
                // offset by 3, so each window falls between two pilasters.
                for (int k = 0; k < 5; k++)
                    K(s * 21.2f, 0f, 4f + k * 6.2f, 1.4f, 14f, 1.6f, trim, true, false);
                for (int k = 0; k < 4; k++)
                {
                    // Banners at z 10 … 28.6 repeat the 6.2 spacing; the gold pieces sit at 19.15
                    // against 19.2 so they stand slightly proud of the red.
                    K(s * 19.2f, 7f, 10f + k * 6.2f, 0.12f, 6f, 1.8f, red, false, false);
                    K(s * 19.15f, 10.5f, 10f + k * 6.2f, 0.1f, 1f, 1f, gold, false, true);
                }
            }
            K(0f, 1f, 30f, 41.4f, 16f, 1.4f, wall, true, false);
            // The two front wall halves at ±7.25 with width 12.5 end at x = ±1, and this 2-wide
            // piece fills that gap from height 8.5 upward.
            K(0f, 8.5f, 2f, 2f, 8.5f, 1.4f, wall, true, false);
            for (int k = 0; k < 3; k++)
                K(0f, 8f + k * 0.4f, 1.2f - k * 0.2f, 3f + k * 1.2f, 0.4f, 0.5f, k == 1 ? gold : ledge, false, false);

            // Colunatas
            foreach (int s in new[] { -1, 1 })
            {
                for (int k = 0; k < 5; k++)
                {
                    // Columns stand at z 6, 10.6, 15.2, 19.8 and 24.4 on each side; the gold bands
                    // at heights 1 and 15.4 cap each 15-high shaft.
                    float cz = 6f + k * 4.6f;
                    K(s * 8f, 1f, cz, 1.4f, 15f, 1.4f, trim, true, false);
                    K(s * 8f, 1f, cz, 1.9f, 0.6f, 1.9f, gold, false, false);
                    K(s * 8f, 15.4f, cz, 1.9f, 0.6f, 1.9f, gold, false, false);
                }
            }

            // Tapete
            K(0f, 1.02f, 15f, 4f, 0.04f, 24f, red, false, false);
            K(0f, 1.03f, 15f, 3.2f, 0.04f, 24f, C("c8403a"), false, false);
            // Eight gold cross stripes at z 4 … 25, every 3 units along the carpet.
            for (int k = 0; k < 8; k++)
                K(0f, 1.04f, 4f + k * 3f, 3.2f, 0.02f, 0.25f, gold, false, false);

            // Lustres
            for (int k = 0; k < 3; k++)
            {
                // Chandeliers hang at z 8, 16 and 24, and each gets its own night light below.
                float lz = 8f + k * 8f;
                K(0f, 12.5f, lz, 0.1f, 4.5f, 0.1f, gold, false, false);
                K(0f, 12.2f, lz, 3.4f, 0.2f, 3.4f, gold, false, false);
                for (int c = 0; c < 8; c++)
                {
                    // Eight candles are spaced 45° apart on a radius of 1.5: c = 2 gives π/2,
                    // placing a candle at x 0, z lz + 1.5.
                    float ang = c / 8f * Mathf.PI * 2f;
                    K(Mathf.Cos(ang) * 1.5f, 12.4f, lz + Mathf.Sin(ang) * 1.5f, 0.12f, 0.35f, 0.12f, C(""), false, true);
                }
                AddNightLight(new Vector3(CastlePos.x, 181.5f, CastlePos.z + lz), C("ffe0a0"), 16f, 1.3f);
            }

            // Trono com estrado e resplendor
            float throneZ = 26.8f;
            // Three dais steps rise 0.3 each and narrow by 1.6 in width and 0.7 in depth,
            // alternating ledge and trim colours; the top step ends at 1.9, which is seatY.
            for (int k = 0; k < 3; k++)
                K(0f, 1f + k * 0.3f, throneZ - 0.2f + k * 0.35f, 9f - k * 1.6f, 0.3f, 5.4f - k * 0.7f, k % 2 == 0 ? ledge : trim, true, false);
            float seatY = 1.9f;
            K(0f, seatY, throneZ, 2.4f, 0.6f, 1.8f, gold, true, false);
            K(0f, seatY + 0.6f, throneZ - 0.05f, 1.9f, 0.18f, 1.5f, C(""), true, false);
            foreach (int s in new[] { -1, 1 })
            {
                K(s * 1.15f, seatY + 0.6f, throneZ, 0.4f, 0.8f, 1.7f, gold, true, false);
                K(s * 1.15f, seatY + 1.4f, throneZ - 0.75f, 0.5f, 0.5f, 0.5f, C("e8c860"), true, false);
                K(s * 1.15f, seatY + 1.45f, throneZ - 1f, 0.3f, 0.2f, 0.06f, C("3a2418"), false, false);
            }
            K(0f, seatY + 0.6f, throneZ + 0.8f, 2.4f, 3.4f, 0.35f, gold, true, false);
            K(0f, seatY + 1.2f, throneZ + 0.6f, 1.6f, 2.2f, 0.06f, C(""), false, false);
            for (int r = 0; r < 9; r++)
            {
                // Nine rays fan from -80° to 80° in 20° steps. Sin drives x and cos drives height,
                // so r = 4 (0°) points straight up; even rays are long gold ones (3.2), odd rays
                // are short lit ones (2.2).
                float ang = (-80f + r * 20f) * Mathf.Deg2Rad;
                float len = r % 2 == 0 ? 3.2f : 2.2f;
                for (int k = 0; k < 4; k++)
                {
                    // Four blocks per ray, shrinking by 0.05: for a 3.2 ray they sit at 0.6, 1.4,
                    // 2.2 and 3.0 from the halo centre.
                    float dist = 0.6f + k * len / 4f;
                    K(Mathf.Sin(ang) * dist, seatY + 4f + Mathf.Cos(ang) * dist, throneZ + 0.85f, 0.35f - k * 0.05f, 0.35f - k * 0.05f, 0.25f,
                        r % 2 == 0 ? gold : C("8af0ff"), false, r % 2 != 0);
                }
            }
            K(0f, seatY + 4f, throneZ + 0.8f, 1f, 1f, 0.4f, C(""), false, true);
            AddNightLight(new Vector3(CastlePos.x, 175.5f, CastlePos.z + throneZ - 2f), C("ffe0a0"), 14f, 1.3f);
            // Seat height = 170 + 1.9 + 0.33 = 172.23, on the same absolute base as the night
            // lights. Yaw 180 turns the sitter toward the entrance, at negative z.
            seats.Add(new Seat { pos = new Vector3(CastlePos.x, 170f + seatY + 0.33f, CastlePos.z + throneZ - 0.05f), yaw = 180f, label = "Sentar no trono" });

            // Telhados (grupo à parte, escondido por dentro)
            canopyTarget = new List<WorldGen.Box>();
            // canopyTarget holds a fresh list only between here and the null assignment below, so
            // only the roof and tower calls in this span run while it is set. The NPC that follows
            // runs with it null again.
            canopyLists.Add(canopyTarget);
            // Seven hall-roof tiers shrink by 6 in width, from 42 to 6; 17 + 7·1.1 = 24.7 is where
            // the ridge piece starts.
            for (int k = 0; k < 7; k++)
                K(0f, 17f + k * 1.1f, 16f, 42f - k * 6f, 1.1f, 30f, k % 2 == 0 ? roof : Color.Lerp(roof, Color.white, 0.15f), false, false);
            K(0f, 24.7f, 16f, 0.6f, 0.4f, 30f, gold, false, false);
            foreach (int s in new[] { -1, 1 })
            {
                float tx = s * 21f;
                float tz = 3f;
                K(tx, 0f, tz, 5f, 25f, 5f, wall, false, false);
                // 25 + 6·1.2 = 32.2, the finial height on the next line.
                for (int k = 0; k < 6; k++)
                    K(tx, 25f + k * 1.2f, tz, 5.6f - k * 0.95f, 1.2f, 5.6f - k * 0.95f, roof, false, false);
                K(tx, 32.2f, tz, 0.25f, 2f, 0.25f, gold, false, false);
            }
            K(0f, 17f, 26f, 8f, 14f, 8f, wall, false, false);
            // The central tower body runs from 17 to 31 (17 + 14), and its roof tiers alternate
            // roof and gold up to 31 + 7·1.3 = 40.1, where the spire starts.
            for (int k = 0; k < 7; k++)
                K(0f, 31f + k * 1.3f, 26f, 8.6f - k * 1.2f, 1.3f, 8.6f - k * 1.2f, k % 2 == 0 ? roof : gold, false, false);
            K(0f, 40.1f, 26f, 0.35f, 3f, 0.35f, gold, false, false);
            canopyTarget = null;

            // The NPC stands 4 units to the side and 4 in front of the throne (z 22.8), and opens
            // OpenChancellorDialog when used.
            MakeNpc("Chanceler Celestina", "Guarda de Himmelstor", CastlePos + new Vector3(4f, 1f, throneZ - 4f),
                new CharacterLook
                {
                    gender = 1, hairStyle = 6, skin = 0, eyeStyle = 3, outfitStyle = 14, accessory = 0,
                    hairO = C("e8c860"), outfitO = C(""), accentO = C("d9b75a"), eyeO = C("6a8aff"),
                },
                OpenChancellorDialog);
        }

        // Abre a passagem do portão sul: troca a muralha sul inteira por dois trechos e a verga acima do portão.
        void RemoveSouthGateCollision()
        {
            // The south wall was built at local z -34, so its world centre is CastlePos.z - 34.
            float gateZ = CastlePos.z - 34f;
            // The loop walks backwards so RemoveAt cannot shift entries that are still to be
            // checked.
            for (int i = skyBoxes.Count - 1; i >= 0; i--)
            {
                WorldGen.Box box = skyBoxes[i];
                // Centre and width come from min and max. Only the 68-wide south wall passes the
                // width test above 60; the 7-wide gate piece, which shares the same centre, does
                // not.
                if (Mathf.Abs((box.min.z + box.max.z) * 0.5f - gateZ) < 0.01f &&
                    Mathf.Abs((box.min.x + box.max.x) * 0.5f - CastlePos.x) < 0.01f &&
                    box.max.x - box.min.x > 60f)
                {
                    skyBoxes.RemoveAt(i);
                    Color col = box.col;
                    // The two 29-wide pieces centred 19.5 out cover offsets 5 to 34 on each side,
                    // leaving the 10-wide opening from -5 to 5. The third piece at height 8 spans
                    // that opening as the lintel. All three reuse the removed box's colour.
                    SB(CastlePos.x - 19.5f, 0f, gateZ, 29f, 11f, 2.4f, col, true, false);
                    SB(CastlePos.x + 19.5f, 0f, gateZ, 29f, 11f, 2.4f, col, true, false);
                    SB(CastlePos.x, 8f, gateZ, 10f, 3f, 2.4f, col, true, false);
                    // Only the first match is replaced; if nothing matches, skyBoxes stays as it
                    // is.
                    return;
                }
            }
        }

        // ---------- Chanceler Celestina no mundo: desafio de rima para receber a guarda ----------

        void OpenChancellorDialog()
        {
            var d = new Dialog { title = "Chanceler Celestina  -  Castelo Imperial", color = C("e8c860") };
            // An empty or null castleGuild is shown as a vacant throne.
            string card = string.IsNullOrEmpty(Save.castleGuild) ? "nenhuma guilda (o trono está vago)" : Save.castleGuild;
            d.text = "Este é o Castelo Imperial de Himmelstor. A guilda guardiã cuida da cidade e senta no trono.\n" +
                     "Guardiã atual: " + card + "\n\n" +
                     "(Por enquanto a guarda vale só neste personagem; a disputa entre guildas online virá depois.)";
            // A claim is offered only when the player's guild is set and differs from the current
            // holder. A guild that already holds the castle gets only the farewell option.
            if (!string.IsNullOrEmpty(Save.guildName) && Save.castleGuild != Save.guildName)
            {
                d.Add("Reivindicar Himmelstor para " + Save.guildName, () =>
                {
                    Save.castleGuild = Save.guildName;
                    WorldSave.Save();
                    // The dialog is cleared before the banner plays, so it closes as soon as the
                    // claim is saved.
                    dialog = null;
                    Fx.Banner("GUARDIÃ DE HIMMELSTOR", Save.guildName, C("e8c860"), 3f);
                    Sfx.Play(Snd.Gong, 0.8f);
                });
            }
            else if (string.IsNullOrEmpty(Save.guildName))
            {
                d.Add("Como uma guilda vira guardiã?", () =>
                {
                    var info = new Dialog
                    {
                        title = "Guarda de Himmelstor",
                        color = C("e8c860"),
                        text = "Entre numa guilda (painel social) e volte aqui para reivindicar o trono.",
                    };
                    // The back button rebuilds the main dialog, so it shows the current holder
                    // again.
                    info.Add("Voltar", OpenChancellorDialog);
                    dialog = info;
                });
            }
            d.Add("Até logo", Close);
            dialog = d;
        }

        // ---------- Ascensão (K) ----------
        int AscFreeAll()
        {
            int n = 0;
            // Sums the free points of indices 0 to 41 as reported by AscensionTree.Free; the badge
            // in DrawTreeTabs shows this total.
            for (int w = 0; w < 42; w++) n += AscensionTree.Free(Save, w);
            return n;
        }

        // Abas no topo do painel: constelação e Ascensão, com o total de pontos livres.
        void DrawTreeTabs()
        {
            float t = Time.unscaledTime;
            float bw = 250f, bh = 50f;
            // The left tab ends 6 left of centre and the right tab starts 6 right of it (cx + bw +
            // 12), so both are centred with a 12 gap.
            float cx = Gui.W / 2f - bw - 6f;
            float cy = 14f;
            Rect r1 = new Rect(cx, cy, bw, bh), r2 = new Rect(cx + bw + 12f, cy, bw, bh);
            // The ascension tab's rect is stored every frame in treeUiAscTab.
            treeUiAscTab = r2;
            if (Gui.Button(r1, "CONSTELAÇÃO", Gui.PanelLight, PStar, treeTab == 0)) { treeTab = 0; Sfx.Play(Snd.Click, 0.5f, 1.1f); }
            // pulse swings between 0 and 1 with a period of about 2.1 s (2π / 3). The glow alpha
            // is 0.12 to 0.30 while the tab is unselected and a fixed 0.35 when selected.
            float pulse = 0.5f + 0.5f * Mathf.Sin(t * 3f);
            Gui.RoundRect(new Rect(r2.x - 5, r2.y - 5, r2.width + 10, r2.height + 10), new Color(AscGold.r, AscGold.g, AscGold.b, treeTab == 1 ? 0.35f : 0.12f + 0.18f * pulse), 14f);
            if (Gui.Button(r2, "✦ ASCENSÃO ✦", treeTab == 1 ? Color.Lerp(AscGold, Color.black, 0.35f) : Color.Lerp(Gui.PanelLight, AscGold, 0.3f), PStar, treeTab == 1))
            {
                treeTab = 1;
                // The selection is seeded only when there is none yet (negative): the held weapon
                // if it is classic, otherwise index 0.
                if (ascTabWeapon < 0) ascTabWeapon = WeaponRegistry.IsClassic(Save.weapon) ? Save.weapon : 0;
                Sfx.PlayFixed(Snd.Rune, 2, 0.5f, 1.2f);
            }
            Gui.RoundFrame(new Rect(r2.x - 2, r2.y - 2, r2.width + 4, r2.height + 4), new Color(AscGold.r, AscGold.g, AscGold.b, 0.6f + 0.4f * pulse), 2f, 10f);
            int free = AscFreeAll();
            if (free > 0)
            {
                var badge = new Rect(r2.xMax - 18f, r2.y - 12f, 30f, 30f);
                Gui.RoundRect(badge, new Color(1f, 0.35f, 0.3f), 15f);
                Gui.Text(badge, free.ToString(), 15, Color.white, TextAnchor.MiddleCenter);
            }
        }

        // Conteúdo da aba Ascensão: lista de armas à esquerda, classe selecionada à direita.
        void DrawAscTab()
        {
            var e = Event.current;
            Vector2 mouse = e.mousePosition;
            float t = Time.unscaledTime;

            // The selection is checked again each frame, because the held weapon or the registry
            // can change while the panel is open.
            if (!WeaponRegistry.IsClassic(ascTabWeapon)) ascTabWeapon = WeaponRegistry.IsClassic(Save.weapon) ? Save.weapon : 0;
            AscensionTree.Fix(Save);

            // Estrelinhas de fundo.
            for (int i = 0; i < 70; i++)
            {
                float sx = Mathf.Repeat(i * 173.3f + t * (4f + i % 5), Gui.W);
                float sy = Mathf.Repeat(i * 97.7f - t * (6f + i % 7), Gui.H);
                float a = 0.15f + 0.25f * Mathf.Sin(t * 2f + i);
                Gui.RoundRect(new Rect(sx, sy, 3f, 3f), new Color(1f, 0.9f, 0.6f, a), 1.5f);
            }
            Gui.Rect(new Rect(0, 0, Gui.W, 110f), new Color(0f, 0f, 0f, 0.55f));
            Gui.Text(new Rect(40f, 18f, 700f, 44f), "ASCENSÃO DE CLASSE", 36, AscGold, TextAnchor.UpperLeft, 2);
            int active = AscensionTree.Active(Save);
            Gui.Text(new Rect(40f, 64f, 1100f, 28f), (active >= 0 ? "Classe principal: " + AscensionTree.AscClassName(active) + "  •  " : "Nenhuma Ascensão ativa  •  ") +
                "só uma Ascensão fica ativa: as passivas e a Suprema dela valem com qualquer arma", 16, new Color(1f, 1f, 1f, 0.65f));

            // Lista de armas à esquerda (clássicas, com nível).
            var listRect = new Rect(30f, 124f, 430f, Gui.H - 220f);
            Gui.RoundRect(listRect, new Color(0.05f, 0.04f, 0.03f, 0.85f), 14f);
            Gui.RoundFrame(listRect, new Color(AscGold.r, AscGold.g, AscGold.b, 0.35f), 1.5f, 14f);
            var classics = WeaponRegistry.ClassicIds();
            // Rows shrink to fit: with Gui.H 1080 the list is 860 high, so 20 weapons give (860 -
            // 16) / 20 = 42.2 instead of 54.
            float rowH = Mathf.Min(54f, (listRect.height - 16f) / classics.Count);
            if (!WeaponRegistry.Playable(ascTabWeapon)) ascTabWeapon = 0;
            for (int i = 0; i < classics.Count; i++)
            {
                int w = classics[i];
                var row = new Rect(listRect.x + 8f, listRect.y + 8f + i * rowH, listRect.width - 16f, rowH - 4f);
                bool sel = w == ascTabWeapon;
                bool asc = AscensionTree.Ascended(Save, w);
                // dono covers weapons that the save reports as ascended but the tree does not;
                // they get the "Ancião!" line instead of a level.
                bool dono = Save.IsAscended(w) && !asc;
                bool over = row.Contains(mouse);
                Color wc = WeaponRegistry.Sample(w).FxColor;
                Gui.RoundRect(row, sel ? new Color(AscGold.r, AscGold.g, AscGold.b, 0.22f) : new Color(1f, 1f, 1f, over ? 0.08f : 0.03f), 9f);
                if (sel) Gui.RoundFrame(row, AscGold, 2f, 9f);
                // Ícone, separado do botão de ativar (o botão inteiro é o clique de selecionar).
                float iz = row.height - 8f;
                GUI.DrawTexture(new Rect(row.x + 6f, row.y + 4f, iz, iz), SkillIcons.Get(asc ? "celestial" : "espadas", asc ? AscGold : wc), ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(row.x + iz + 14f, row.y, 230f, row.height), (asc ? AscensionTree.AscClassName(w) : WeaponRegistry.Names[w]) + (w == Save.weapon ? "  (em mãos)" : ""), 16, asc ? AscGold : Color.white, TextAnchor.MiddleLeft);
                string linha;
                Color linhaCor;
                if (asc)
                {
                    int pts = AscensionTree.Free(Save, w);
                    // Ascended rows show pending points first and the level only when none remain;
                    // the points colour blinks between gold and white.
                    linha = (w == AscensionTree.Active(Save) ? "ATIVA  •  " : "") + (pts > 0 ? "✦ " + pts + " pts" : "✦ Nv " + AscensionTree.ShownLevel(Save, w));
                    linhaCor = pts > 0 ? Color.Lerp(AscGold, Color.white, Mathf.PingPong(t * 2f, 1f)) : AscGold;
                }
                else if (dono) { linha = "Ancião!"; linhaCor = new Color(0.5f, 1f, 0.6f); }
                else           { linha = "Nv " + Save.WeaponLevel(w) + "/" + AscMax; linhaCor = new Color(1f, 1f, 1f, 0.45f); }
                Gui.Text(new Rect(row.xMax - 130f, row.y, 122f, row.height), linha, 14, linhaCor, TextAnchor.MiddleRight);
                // Clicking a row only changes the tab's selection; e.Use marks the click as
                // consumed so later controls in this pass ignore it.
                if (over && e.type == EventType.MouseDown && e.button == 0)
                {
                    ascTabWeapon = w;
                    Sfx.Play(Snd.Click, 0.4f, 1.2f);            // só o bipe, sem virar arma em mãos
                    e.Use();
                }
            }

            // Coluna da direita: detalhes da classe da arma selecionada.
            DrawAscClass(new Rect(490f, 124f, Gui.W - 530f, Gui.H - 220f), ascTabWeapon);

            // Rodapé: voltar, arma em mãos, fechar.
            float by = Gui.H - 76f;
            if (Gui.Button(new Rect(40f, by, 260f, 52f), "Voltar à constelação", Gui.PanelLight, PEmber)) treeTab = 0;
            // Uses the same fallback as the seeding code: the held weapon if it is classic,
            // otherwise 0.
            if (Gui.Button(new Rect(310f, by, 200f, 52f), "Arma em mãos", Gui.PanelLight, PEmber)) ascTabWeapon = WeaponRegistry.IsClassic(Save.weapon) ? Save.weapon : 0;
            if (Gui.Button(new Rect(Gui.W - 240f, by, 200f, 52f), "FECHAR (K)", Gui.PanelLight, 20)) showTree = false;
        }

        // Guia da Ascensão: explica a classe principal e como trocar.
        void ShowAscGuide(int w)
        {
            // The flag is saved before the dialog is built, so the guide counts as seen even if it
            // is closed without confirming.
            Save.ascGuide = true;
            WorldSave.Save();
            var d = new Dialog { title = "Ascensão ativa: " + AscensionTree.AscClassName(w), color = AscGold };
            d.text = "Agora " + AscensionTree.AscClassName(w) + " é a sua <b>classe principal</b>.\n\n" +
                     "• Só <b>uma</b> Ascensão fica ativa por vez. Você pode ascender todas as classes, mas usa uma de cada vez: troque na aba ASCENSÃO (K).\n" +
                     "• A Ascensão só fica ativa com a <b>arma dela equipada</b> (num dos 3 espaços de arma). Tirou a arma dos espaços: a Ascensão desativa e o X some.\n" +
                     "• Com ela ativa, as <b>passivas</b> valem com qualquer arma equipada. Ao usar a <b>Suprema Ascendida</b> (tecla X), a arma da Ascensão vai sozinha para a mão e fica nela até a Suprema acabar.\n" +
                     "• A Ascensão ativa sobe de nível (31 a 60) com a XP de <b>qualquer arma</b>. Cada nível dá 1 ponto e demora mais que o anterior.\n" +
                     "• As Supremas <b>não se acumulam</b> e dividem a mesma recarga: trocar de Ascensão não zera o tempo.\n" +
                     "• Aprenda a Suprema no centro da constelação (precisa de " + 15 + " pontos gastos).";
            d.Add("Entendi!", Close).Focus();
            dialog = d;
        }

        void ActivateAscension(int w)
        {
            // A weapon that is not ascended returns silently; the later refusals explain
            // themselves with a toast.
            if (!AscensionTree.Ascended(Save, w)) return;
            if (AnySupremeActive) { Toast("Ascensão", "espere a Suprema acabar para trocar de Ascensão", Color.white); return; }
            // FixEquipped runs before the equipped check, so the check sees the corrected weapon
            // slots.
            Save.FixEquipped();
            if (!Save.IsWeaponEquipped(w))
            {
                Toast("Ascensão", "equipe a arma desta classe (num dos 3 espaços de arma, I) para ativar a Ascensão", Color.white);
                return;
            }
            AscensionTree.Migrate(Save);
            // first has to be computed after Migrate and before ascActive is overwritten,
            // otherwise it could never be true.
            bool first = AscensionTree.Active(Save) < 0;
            Save.ascActive = w;
            // The supreme proxy state is cleared before ApplyStats, so the stats are rebuilt
            // without the previous class's proxy.
            if (player != null) player.supremeProxy = null;
            supremeProxyW = null;
            supremeProxyId = -1;
            ApplyStats();
            WorldSave.Save();

            // Pilar de luz e anel ao ativar.
            if (player != null)
            {
                Vector3 fp = player.transform.position;
                Fx.Pillar(fp, AscGold, 22f, 2.2f, 1.2f);
                Fx.Ring(fp, 0.4f, AscGold, 56, 12f, 0.25f, 0.3f, 0.8f);
            }
            Sfx.Play(Snd.UltCharge, 0.7f, 1.3f);
            Fx.Banner("ASCENSÃO ATIVA: " + AscensionTree.AscClassName(w).ToUpperInvariant(),
                "classe principal  •  vale com a arma equipada  •  no X ela vai para a mão", AscGold, 3.4f);
            // Guia na primeira ativação ou enquanto ainda não foi visto.
            if (!Save.ascGuide || first) ShowAscGuide(w);
        }
    }
}
