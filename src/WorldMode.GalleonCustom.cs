/*
 * Handles the galleon's look and what happens around it: hiding roof layers when a point is below
 * them, carrying the player along as the ship moves, and building, pricing, saving and sending the
 * player's galleon customization. MyGal reads the saved choices into a GalCustom, and
 * ParseGalDecor turns the saved decor string into slot kinds. WriteGalNet and ReadGalNet move a
 * GalCustom over the network with a fixed byte layout, and GalSail, GalSkinExtras and
 * BuildGalDecor turn it into geometry. OpenGalCustom copies the saved state into galPend and
 * galPendLook. GalCustomCost compares those copies against the save, and ApplyGalCustom writes
 * them back and rebuilds the ship.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Esconde as coberturas do galeão (coberta, convés e popa) quando o ponto está por baixo delas.</summary>
        private void UpdateShipRoofs(Transform ship, int type, Vector3 p)
        {
            // Only ship type 1 has these roof groups; every other type leaves its renderers alone.
            if (ship == null || type != 1)
            {
                return;
            }
            // Renderer lists are looked up once per ship transform and cached. The three
            // visibility flags are kept in the same entry, so renderers are only touched when a
            // flag changes.
            ShipRoofs roofs;
            if (!shipRoofs.TryGetValue(ship, out roofs))
            {
                Transform coverT = ship.Find("Coberta");
                Transform deckT = ship.Find("Conves");
                Transform poopT = ship.Find("Popa");
                // The cover group is optional and becomes an empty array when absent, but without
                // deck or poop the ship is not cached and is retried on the next call.
                if (deckT == null || poopT == null)
                {
                    return;
                }
                roofs = new ShipRoofs
                {
                    cover = coverT != null ? coverT.GetComponentsInChildren<Renderer>(true) : new Renderer[0],
                    deck = deckT.GetComponentsInChildren<Renderer>(true),
                    poop = poopT.GetComponentsInChildren<Renderer>(true)
                };
                shipRoofs[ship] = roofs;
                // Once more than 24 ships are cached, entries whose transform has been destroyed
                // (and so compares equal to null in Unity) are dropped. They are collected first
                // because a dictionary cannot be changed while its keys are being enumerated.
                if (shipRoofs.Count > 24)
                {
                    List<Transform> dead = new List<Transform>();
                    foreach (Transform key in shipRoofs.Keys)
                    {
                        if (key == null)
                        {
                            dead.Add(key);
                        }
                    }
                    foreach (Transform key in dead)
                    {
                        shipRoofs.Remove(key);
                    }
                }
            }
            // The regions are boxes in ship-local space, so they follow the ship's position and
            // rotation. For example, a point at local x 8 fails every box, so all three groups are
            // shown again.
            Vector3 local = ship.InverseTransformPoint(p);
            bool inHull = Mathf.Abs(local.x) < 7.9f && local.z > -20.3f && local.z < 20.3f;
            bool inHold = inHull && local.y > 2.8000002f && local.y < TrRibWide;
            bool inDeck = inHull && local.y >= TrRibWide && local.y < 9.8f;
            bool inCabin = Mathf.Abs(local.x) < 7.9f && local.z < GalCabinZ && local.z > GalSternZ && local.y > 9.599999f && local.y < 13.099999f;
            // The layers cascade. Being in the hold hides cover, deck and poop; being on the deck
            // hides deck and poop; being in the cabin hides only the poop.
            if (inHold != roofs.coverOff)
            {
                roofs.coverOff = inHold;
                foreach (Renderer r in roofs.cover)
                {
                    if (r != null)
                    {
                        r.enabled = !inHold;
                    }
                }
            }
            bool deckOff = inHold | inDeck;
            if (deckOff != roofs.deckOff)
            {
                roofs.deckOff = deckOff;
                foreach (Renderer r in roofs.deck)
                {
                    if (r != null)
                    {
                        r.enabled = !deckOff;
                    }
                }
            }
            bool poopOff = deckOff | inCabin;
            if (poopOff != roofs.poopOff)
            {
                roofs.poopOff = poopOff;
                foreach (Renderer r in roofs.poop)
                {
                    if (r != null)
                    {
                        r.enabled = !poopOff;
                    }
                }
            }
        }

        /// <summary>Leva o jogador junto com o navio em que está de pé.</summary>
        private void CarryOnDeck()
        {
            // Any state where the controller is not driving the player (no controller, sailing,
            // riding, disabled) clears deckHad, so tracking restarts fresh on the next valid call.
            if (player == null || player.cc == null || onBoat || Riding || !player.cc.enabled)
            {
                deckHad = false;
                return;
            }
            Transform ship = null;
            Vector3 pos = player.transform.position;
            // The local boat takes priority. Otherwise the first active remote boat whose hull
            // contains the position is used.
            if (boat != null && boat.gameObject.activeSelf && OverHull(boat, CurShipType, pos))
            {
                ship = boat;
            }
            else
            {
                foreach (RemoteBoat rb in remoteBoats.Values)
                {
                    if (rb.t != null && rb.active && OverHull(rb.t, rb.type, pos))
                    {
                        ship = rb.t;
                        break;
                    }
                }
            }
            if (ship == null)
            {
                deckHad = false;
                return;
            }
            // Carrying needs the ship's matrix from the previous call, so the first call over a
            // ship, or the first after switching ships, only records it.
            if (deckHad && deckLastShip == ship)
            {
                // The position is taken into the ship's old local space and back out through its
                // current matrix, which gives where the player would be if rigidly attached to the
                // deck.
                Vector3 local = deckLast.inverse.MultiplyPoint3x4(pos);
                Vector3 moved = ship.localToWorldMatrix.MultiplyPoint3x4(local);
                Vector3 delta = moved - pos;
                // Steps whose squared size is 1e-07 or less are ignored as noise. Steps of 3 units
                // or more (squared 9) are skipped, so a ship teleport does not fling the player.
                if (delta.sqrMagnitude > 1e-07f && delta.sqrMagnitude < 9f)
                {
                    // The CharacterController is disabled around the assignment so it does not
                    // override the direct transform move.
                    player.cc.enabled = false;
                    player.transform.position = moved;
                    player.cc.enabled = true;
                }
            }
            // The matrix is recorded after carrying so the next call measures only the ship's
            // motion since now.
            deckLast = ship.localToWorldMatrix;
            deckLastShip = ship;
            deckHad = true;
        }

        /// <summary>
        /// Clamps the point into the hull's rectangle in ship-local x and z and keeps the point's
        /// own world height. For example, a point at local x 9 on a hull with half-width 5 is
        /// pulled to x 5, while a point inside comes back unchanged apart from its y.
        /// </summary>
        private static Vector3 HullNearPoint(Transform b, int type, Vector3 p)
        {
            Vector3 local = b.InverseTransformPoint(p);
            float halfLen = HalfLenOf(type);
            float halfW = HalfWOf(type);
            Vector3 near = b.TransformPoint(new Vector3(Mathf.Clamp(local.x, -halfW, halfW), local.y, Mathf.Clamp(local.z, -halfLen, halfLen)));
            // Overwriting y keeps the result level with the input even when the ship is tilted.
            near.y = p.y;
            return near;
        }

        /// <summary>
        /// Numbers a slot by counting earlier slots in the same area. For example, if slots 0 and 2
        /// share an area and slot 1 does not, slot 2 is labelled with that area's name and 2.
        /// </summary>
        private static string GalSlotLabel(int i)
        {
            GalSlotDef slot = GalSlots[i];
            int number = 1;
            for (int k = 0; k < i; k++)
            {
                if (GalSlots[k].area == slot.area)
                {
                    number++;
                }
            }
            return GalAreaNames[slot.area] + " " + number.ToString();
        }

        /// <summary>
        /// The whole array is zeroed first, so missing, empty or non-numeric entries mean kind 0.
        /// Entries past the array length are ignored, and values are clamped into GalDecorNames.
        /// For example, "3,x,99" gives 3, 0, the last decor index, then zeros.
        /// </summary>
        private static void ParseGalDecor(string s, int[] into)
        {
            for (int k = 0; k < into.Length; k++)
            {
                into[k] = 0;
            }
            if (string.IsNullOrEmpty(s))
            {
                return;
            }
            string[] parts = s.Split(',');
            for (int k = 0; k < into.Length && k < parts.Length; k++)
            {
                int v;
                if (int.TryParse(parts[k], out v))
                {
                    into[k] = Mathf.Clamp(v, 0, GalDecorNames.Length - 1);
                }
            }
        }

        private GalCustom CurGal()
        {
            // A non-null buildGal wins; otherwise a fresh copy is built from the save on every
            // call.
            return buildGal ?? MyGal();
        }

        private GalCustom MyGal()
        {
            // Each index is clamped so a stale or edited save can never index outside the skin,
            // style or emblem tables. The guild counts as present whenever a guild name is saved.
            GalCustom g = new GalCustom
            {
                skin = Mathf.Clamp(Save.galSkin, 0, GalSkins.Length - 1),
                hullStyle = Mathf.Clamp(Save.galHullStyle, 0, GalHullStyleNames.Length - 1),
                sailStyle = Mathf.Clamp(Save.galSailStyle, 0, GalSailStyleNames.Length - 1),
                guildSails = Save.galGuildSails,
                hasGuild = !string.IsNullOrEmpty(Save.guildName),
                emblem = Mathf.Clamp(Save.guildEmblem, 0, EmblemKeys.Length - 1),
                colA = Save.guildColA,
                colB = Save.guildColB
            };
            ParseGalDecor(Save.galDecor, g.decor);
            return g;
        }

        /// <summary>
        /// The layout is a marker byte, five single bytes, two 4-byte colours, a count byte and one
        /// byte per decor slot. Values are cast to byte, so only their low 8 bits are sent.
        /// </summary>
        private static void WriteGalNet(BinaryWriter w, GalCustom g)
        {
            w.Write((byte)167);
            w.Write((byte)g.skin);
            w.Write((byte)g.hullStyle);
            w.Write((byte)g.sailStyle);
            w.Write((byte)(g.GuildOn ? 1 : 0));
            w.Write((byte)g.emblem);
            w.Write(g.colA);
            w.Write(g.colB);
            w.Write((byte)g.decor.Length);
            foreach (int d in g.decor)
            {
                w.Write((byte)d);
            }
        }

        private static GalCustom ReadGalNet(BinaryReader r)
        {
            Stream s = r.BaseStream;
            // 15 is the fixed part of the layout: 1 marker + 5 bytes + 4 + 4 + 1 count byte.
            // Shorter input, or a wrong marker, yields null without reading further.
            if (s.Length - s.Position < 15L)
            {
                return null;
            }
            if (r.ReadByte() != 167)
            {
                return null;
            }
            GalCustom g = new GalCustom
            {
                skin = Mathf.Clamp((int)r.ReadByte(), 0, GalSkins.Length - 1),
                hullStyle = Mathf.Clamp((int)r.ReadByte(), 0, GalHullStyleNames.Length - 1),
                sailStyle = Mathf.Clamp((int)r.ReadByte(), 0, GalSailStyleNames.Length - 1)
            };
            // The single guild byte sets both guild flags together.
            g.guildSails = g.hasGuild = r.ReadByte() != 0;
            g.emblem = Mathf.Clamp((int)r.ReadByte(), 0, EmblemKeys.Length - 1);
            g.colA = r.ReadInt32();
            g.colB = r.ReadInt32();
            int count = r.ReadByte();
            // Decor bytes are read only while the stream has data, so a truncated tail keeps the
            // zeros already there. Bytes beyond the local decor array are still consumed to stay
            // aligned, but are dropped.
            for (int k = 0; k < count && s.Position < s.Length; k++)
            {
                int v = r.ReadByte();
                if (k < g.decor.Length)
                {
                    g.decor[k] = Mathf.Clamp(v, 0, GalDecorNames.Length - 1);
                }
            }
            return g;
        }

        /// <summary>Vela do galeão com o estilo escolhido (listras alternadas ou franjas) e, na vela grande, o emblema da guilda.</summary>
        private void GalSail(Transform pivot, float w, float h, float thick, Color sail, int emblem, Color emblemCol, int strips, int style, Color trim, GalCustom gc, bool course)
        {
            bool guild = course && gc.GuildOn;
            // SailCloth runs first because the restyling below works on the children named Strip
            // under the pivot. index counts only those children, so other children do not shift
            // the count.
            SailCloth(pivot, w, h, thick, sail, emblem, emblemCol, strips, guild);
            if (style != 0)
            {
                float stripH = h / strips;
                int index = 0;
                foreach (Transform strip in pivot)
                {
                    if (strip.name == "Strip" && strip.childCount >= 2)
                    {
                        Transform cloth = strip.GetChild(0);
                        // Style 1 recolours every second strip by blending the sail colour toward
                        // the trim colour.
                        if (style == 1 && index % 2 == 1)
                        {
                            MeshRenderer mr = cloth.GetComponent<MeshRenderer>();
                            if (mr != null)
                            {
                                mr.sharedMaterial = VoxelFactory.Lit(Color.Lerp(sail, trim, RollTime));
                            }
                        }
                        else if (style == 2 && index == strips - 1)
                        {
                            float sx = cloth.localScale.x;
                            float sy = stripH * 0.55f;
                            cloth.localScale = new Vector3(sx, sy, cloth.localScale.z);
                            cloth.localPosition = new Vector3(0f, -sy / 2f, 0f);
                            strip.GetChild(1).localPosition = new Vector3(0f, -sy + 0.02f, 0f);
                            for (int k = 0; k < 4; k++)
                            {
                                // Lengths vary through (k*7+strips)%4. For 5 strips, k 0 to 3 give
                                // 1, 0, 3 and 2, so 0.1, 0, 0.3 and 0.2 of a strip height are
                                // added. The x positions run from -0.36 to 0.36 times the cloth
                                // width.
                                float len = stripH * (AltarStepRise + (k * 7 + strips) % 4 * 0.1f);
                                VoxelFactory.Cube(strip, new Vector3((-0.36f + k * 0.24f) * sx, -sy - len / 2f, 0f), new Vector3(sx * 0.13f, len, cloth.localScale.z * 0.9f), Color.Lerp(sail, Color.black, 0.06f), false, false, true, "v");
                            }
                        }
                        index++;
                    }
                }
            }
            // Only the course sail (course true) gets the emblem, and only when the guild is on.
            if (guild)
            {
                SailGuildEmblem(pivot, w, h, thick, strips, gc);
            }
        }

        private void SailGuildEmblem(Transform pivot, float w, float h, float thick, int strips, GalCustom gc)
        {
            float stripH = h / strips;
            // Picks the strip at the middle of the sail. With 4 strips, h/2 divided by h/4 is 2,
            // so target is 2; with 5 strips, 2.5 floors to 2. The clamp keeps a single strip at 0.
            int target = Mathf.Clamp(Mathf.FloorToInt(h / 2f / stripH), 0, strips - 1);
            Transform strip = null;
            int index = 0;
            foreach (Transform t in pivot)
            {
                if (t.name == "Strip")
                {
                    if (index == target)
                    {
                        strip = t;
                        break;
                    }
                    index++;
                }
            }
            if (strip == null)
            {
                return;
            }
            // The offset is relative to the chosen strip. With 4 strips and target 2, y is 0; with
            // 5 strips, it is -(h/2 - 2h/5), which is -h/10.
            float y = -(h / 2f - target * stripH);
            float size = Mathf.Min(w, h) * 0.58f;
            Color outer = RGB(gc.colA);
            Color inner = RGB(gc.colB);
            // The outer block is 7% wider but thinner than the inner one, so the inner colour
            // shows through on both faces and the outer colour forms a border.
            VoxelFactory.Cube(strip, new Vector3(0f, y, 0f), new Vector3(size * 1.07f, size * 1.07f, thick + 0.06f), outer, false, false, false, "v");
            VoxelFactory.Cube(strip, new Vector3(0f, y, 0f), new Vector3(size, size, thick + 0.1f), inner, false, false, false, "v");
            Texture2D tex = SkillIcons.Get(EmblemKeys[Mathf.Clamp(gc.emblem, 0, EmblemKeys.Length - 1)], outer);
            // Without an icon texture the two colour blocks stay, and only the quads are skipped.
            if (tex == null)
            {
                return;
            }
            // One quad sits just in front of each face of the sail; the back one is rotated so it
            // is visible from behind.
            EmblemQuad(strip, new Vector3(0f, y, -(thick * 0.5f + 0.07f)), size * TrSitHeight, tex, false);
            EmblemQuad(strip, new Vector3(0f, y, thick * 0.5f + 0.07f), size * TrSitHeight, tex, true);
        }

        private static void EmblemQuad(Transform parent, Vector3 lp, float size, Texture2D tex, bool flip)
        {
            // A single shared quad mesh is built on first use and reused by every emblem.
            if (galQuad == null)
            {
                galQuad = new Mesh { name = "GalEmblemQuad" };
                galQuad.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
                galQuad.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                galQuad.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
                galQuad.colors = new Color[] { Color.white, Color.white, Color.white, Color.white };
                galQuad.RecalculateNormals();
                galQuad.RecalculateBounds();
            }
            Material mat;
            // Materials are cached per texture and rebuilt if the cached one has been destroyed.
            // If Sprites/Default cannot be found, the VoxelFactory unlit base shader is used
            // instead.
            if (!galEmblemMats.TryGetValue(tex, out mat) || mat == null)
            {
                Shader shader = Shader.Find("Sprites/Default");
                mat = new Material(shader != null ? shader : VoxelFactory.UnlitBase.shader) { mainTexture = tex, renderQueue = CartPrice };
                galEmblemMats[tex] = mat;
            }
            GameObject go = new GameObject("GuildEmblem");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = lp;
            go.transform.localScale = new Vector3(size, size, 1f);
            if (flip)
            {
                go.transform.localRotation = Quaternion.Euler(0f, TreeGuideArtS, 0f);
            }
            go.AddComponent<MeshFilter>().sharedMesh = galQuad;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            // Shadows are off both ways so the flat quad does not cast or receive shadows on the
            // sail.
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }

        /// <summary>Carimba um padrão 7×7 ('#' = bloco) centrado em <paramref name="c"/>.</summary>
        private static void StampPattern(Transform p, string[] pat, Vector3 c, float cell, Color col, bool unlit)
        {
            if (pat == null)
            {
                return;
            }
            // Each row string must hold at least 7 characters. Row 0 is the top, and cell (3,3)
            // lands on c. For example, a '#' at row 0, column 6 is placed 3 cells right and 3
            // cells up.
            for (int row = 0; row < 7; row++)
            {
                for (int column = 0; column < 7; column++)
                {
                    if (pat[row][column] == '#')
                    {
                        // Blocks are 2% larger than a cell so neighbouring blocks overlap
                        // slightly.
                        GB(p, c.x + (column - 3) * cell, c.y + (3 - row) * cell, c.z, cell * 1.02f, cell * 1.02f, 0.06f, col, false, unlit, false);
                    }
                }
            }
        }

        private void GalSkinExtras(Transform hullG, Transform deckG, Transform poopG, int skin, Color gold, Color stripe, Color glass)
        {
            float deckY = GalDeckY;
            float poopY = GalPoopY;
            float sternZ = GalSternZ;
            float hullLen = 54f;
            float hullMidZ = -0.6000004f;
            // Skin 0 and any unlisted skin add nothing.
            switch (skin)
            {
                default:
                    return;
                case 1:
                    // Both sides get gold pieces at the stern and a trim strip two units shorter
                    // than the 54-unit hull.
                    foreach (int side in new int[] { -1, 1 })
                    {
                        GB(poopG, side * 7.2f, poopY + 4.75f, sternZ - 0.1f, 1f, AltarStepRise, 1f, gold, false, false, true);
                        foreach (float dx in new float[] { -0.35f, 0f, 0.35f })
                        {
                            GB(poopG, side * 7.2f + dx, poopY + 5.05f, sternZ - 0.1f, 0.18f, 0.4f, 0.18f, gold, false, false, true);
                        }
                        GB(hullG, side * 8.56f, 6.1f, hullMidZ, 0.08f, 0.22f, hullLen - 2f, gold, false, false, false);
                    }
                    return;
                case 2:
                    // Two bars crossed at plus and minus 35 degrees, with a pattern stamped just
                    // behind them at z -27.7.
                    foreach (float angle in new float[] { 35f, -35f })
                    {
                        GB(hullG, 0f, 7f, -27.630001f, 4.4f, GlBallR, 0.06f, Color.Lerp(gold, Color.black, 0.15f), false, false, false).transform.localRotation = Quaternion.Euler(0f, 0f, angle);
                    }
                    StampPattern(hullG, ShipEmblems[1], new Vector3(0f, 7f, -27.7f), 0.42f, gold, false);
                    return;
                case 3:
                    // Six spinning pieces alternate between the two sides. z = -10 + (k/2)*11
                    // gives -10, -10, 1, 1, 12, 12, height steps of 0.4 repeat every three, and
                    // each bobs at a slightly different speed.
                    for (int k = 0; k < 6; k++)
                    {
                        float x = (k % 2 == 0 ? -1f : 1f) * 6.2f;
                        float z = -10f + k / 2 * 11f;
                        Spinner spinner = GB(deckG, x, deckY + GainLife + k % 3 * 0.4f, z, 0.38f, 0.5f, 0.38f, glass, false, true, false).AddComponent<Spinner>();
                        spinner.speed = new Vector3(30f, ExploreRadius, 0f);
                        spinner.bobAmount = NarrIn;
                        spinner.bobSpeed = NormDmg + k * 0.13f;
                    }
                    GB(deckG, 0f, 15.4f, 28.4f, 0.5f, 0.6f, 0.5f, glass, false, true, false);
                    return;
                case 4:
                    foreach (int side in new int[] { -1, 1 })
                    {
                        // Fourteen pieces per side, 2.5 units apart from z -15.8, alternating
                        // colour and yaw of plus or minus 25 degrees.
                        for (int k = 0; k < 14; k++)
                        {
                            GB(deckG, side * 8.25f, deckY + 1.33f, -15.8f + k * 2.5f, 0.5f, 0.16f, 0.9f, k % 2 == 0 ? C("4fae5a") : C("8ad06a"), false, false, false).transform.localRotation = Quaternion.Euler(0f, k % 2 == 0 ? 25f : -25f, 0f);
                        }
                    }
                    StampPattern(poopG, ShipEmblems[8], new Vector3(0f, poopY + 1.9f, sternZ - 0.46f), 0.2f, stripe, false);
                    return;
                case 5:
                    foreach (int side in new int[] { -1, 1 })
                    {
                        // Twelve pieces per side, 2.9 units apart from z -15.5, plus a gold strip
                        // at height 7.6.
                        for (int k = 0; k < 12; k++)
                        {
                            GB(deckG, side * 8.25f, deckY + 1.45f, -15.5f + k * 2.9f, HouseFloorY, HouseFloorY, HouseFloorY, gold, false, false, true);
                        }
                        GB(hullG, side * 8.56f, 7.6f, hullMidZ, 0.08f, 0.24f, hullLen - 2f, gold, false, false, false);
                    }
                    StampPattern(poopG, ShipEmblems[2], new Vector3(0f, poopY + 1.9f, sternZ - 0.46f), 0.2f, stripe, false);
                    return;
            }
        }

        private void BuildGalDecor(Transform[] groups, GalCustom gc, Color flagC, Color stripe, Color gold)
        {
            // The loop stops at the shorter of the slot table and the decor array. Kind 0 marks an
            // empty slot.
            for (int k = 0; k < GalSlots.Length && k < gc.decor.Length; k++)
            {
                int kind = gc.decor[k];
                if (kind > 0)
                {
                    GalSlotDef slot = GalSlots[k];
                    // The slot's area picks both the parent group and the base height, so groups
                    // needs one entry per area index.
                    DecorItem(VoxelFactory.Pivot(groups[slot.area], new Vector3(slot.x, GalAreaY[slot.area], slot.z), "Deco"), kind, flagC, stripe, gold);
                }
            }
        }

        /// <summary>Monta um item de decoração do convés pelo seu tipo.</summary>
        private static void DecorItem(Transform p, int kind, Color flagC, Color stripe, Color gold)
        {
            Color woodC = C("");
            Color darkC = C("");
            Color metalC = C("");
            Color clothC = C("");
            // Kind 0 and unlisted kinds build nothing. Every piece is placed relative to the pivot
            // p, so the item's position comes only from its slot.
            switch (kind)
            {
                default:
                    return;
                case 1:
                    foreach (Vector3 at in new Vector3[] { new Vector3(-0.55f, 0f, -0.35f), new Vector3(0.55f, 0f, -0.25f), new Vector3(0f, 0f, 0.6f) })
                    {
                        GB(p, at.x, 0.53f, at.z, RiftClose, 1.05f, RiftClose, woodC, true, false, true);
                        GB(p, at.x, AltarStepRise, at.z, 0.9f, 0.07f, 0.9f, metalC, false, false, false);
                        GB(p, at.x, 0.82f, at.z, 0.9f, 0.07f, 0.9f, metalC, false, false, false);
                        GB(p, at.x, 1.06f, at.z, RollTime, 0.03f, RollTime, darkC, false, false, false);
                    }
                    return;
                case 2:
                    GB(p, -0.6f, 0.55f, 0f, NormDmg, NormDmg, NormDmg, C("a87a50"), true, false, true);
                    GB(p, 0.6f, 0.55f, 0.1f, NormDmg, NormDmg, NormDmg, C(""), true, false, true);
                    GB(p, 0f, 1.6f, 0.05f, 1f, 1f, 1f, C("a87a50"), true, false, true);
                    foreach (float x in new float[] { -0.6f, 0.6f })
                    {
                        GB(p, x, 0.55f, -0.56f, 1.12f, 0.12f, 0.03f, darkC, false, false, false);
                    }
                    return;
                case 3:
                    GB(p, 0f, 0.1f, 0f, 0.55f, 0.2f, 0.55f, metalC, false, false, true);
                    GB(p, 0f, 1.2f, 0f, 0.14f, 2f, 0.14f, metalC, false, false, true);
                    GB(p, 0f, 2.38f, 0f, 0.46f, 0.52f, 0.46f, C(""), false, true, false);
                    GB(p, 0f, RuneR, 0f, 0.54f, 0.1f, 0.54f, metalC, false, false, true);
                    return;
                case 4:
                    GB(p, 0f, NarrOut, 0f, 0.8f, 0.6f, 0.8f, C("b5653a"), true, false, true);
                    GB(p, 0f, 0.58f, 0f, RollTime, 0.06f, RollTime, C("4a3424"), false, false, false);
                    GB(p, 0f, 1f, 0f, 0.75f, 0.8f, 0.75f, C("4fae5a"), false, false, true);
                    GB(p, AltarStepRise, 1.45f, 0.1f, 0.5f, 0.55f, 0.5f, C("6ac86a"), false, false, true);
                    GB(p, -0.2f, 1.55f, -0.15f, NarrIn, 0.6f, NarrIn, C(""), false, false, true);
                    GB(p, 0.05f, 1.95f, 0f, 0.32f, NarrOut, 0.32f, C("8ad06a"), false, false, true);
                    GB(p, NarrOut, KPersp, 0.33f, 0.14f, 0.14f, 0.14f, C("ff7ad0"), false, false, false);
                    GB(p, -0.33f, 1.3f, HomeSeaLevel, 0.14f, 0.14f, 0.14f, C(""), false, false, false);
                    return;
                case 5:
                    GB(p, 0f, 0.12f, 0f, 0.6f, 0.24f, 0.6f, darkC, false, false, true);
                    GB(p, 0f, 2.1f, 0f, 0.14f, 4f, 0.14f, darkC, false, false, true);
                    GB(p, 0f, 4.15f, 0f, 0.24f, 0.24f, 0.24f, gold, false, false, true);
                    // Kind 5 adds a flag on its pole through MastFlag, with the second colour
                    // lightened from the flag colour.
                    MastFlag(p, new Vector3(0f, 3.5f, 0f), RuneTrigger, 1.2f, flagC, Color.Lerp(flagC, Color.white, NarrIn));
                    return;
                case 6:
                    GB(p, 0f, 0.35f, 0f, 1f, 0.5f, 1.6f, darkC, true, false, true);
                    foreach (float x in new float[] { -0.55f, 0.55f })
                    {
                        foreach (float z in new float[] { -0.55f, 0.55f })
                        {
                            GB(p, x, AltarStepRise, z, 0.12f, 0.5f, 0.5f, metalC, false, false, true);
                        }
                    }
                    GB(p, 0f, 0.82f, NarrOut, 0.5f, 0.5f, RuneTrigger, clothC, false, false, true).transform.localRotation = Quaternion.Euler(-8f, 0f, 0f);
                    GB(p, 0.75f, 0.17f, -0.9f, HouseFloorY, HouseFloorY, HouseFloorY, metalC, false, false, true);
                    return;
                case 7:
                    GB(p, 0f, 0.8f, 0f, 2f, 0.12f, 1.2f, woodC, true, false, true);
                    foreach (float x in new float[] { -0.85f, RiftClose })
                    {
                        foreach (float z in new float[] { -0.45f, NarrIn })
                        {
                            GB(p, x, 0.38f, z, 0.12f, 0.76f, 0.12f, darkC, false, false, true);
                        }
                    }
                    foreach (float z in new float[] { -1f, 1f })
                    {
                        GB(p, 0f, AltarStepRise, z, NarrIn, 0.5f, NarrIn, darkC, true, false, true);
                    }
                    GB(p, 0.4f, 0.98f, 0.1f, 0.14f, 0.24f, 0.14f, C("f2ece0"), false, false, true);
                    GB(p, 0.4f, 1.15f, 0.1f, 0.06f, 0.1f, 0.06f, C(""), false, true, false);
                    GB(p, -0.5f, 0.92f, TrSitBack, 0.22f, 0.12f, 0.22f, C("c8a070"), false, false, true);
                    return;
                case 8:
                    GB(p, 0f, 0.23f, 0f, 1.4f, NarrIn, 2.3f, darkC, true, false, true);
                    GB(p, 0f, 0.52f, 0f, 1.3f, 0.18f, 2.1f, C("f2ece0"), false, false, true);
                    GB(p, 0f, 0.56f, NarrOut, 1.34f, 0.2f, 1.3f, stripe, false, false, true);
                    GB(p, 0f, 0.66f, -0.75f, 0.9f, 0.16f, NarrIn, C("fafafa"), false, false, true);
                    GB(p, 0f, RollTime, -1.12f, 1.4f, 1f, 0.15f, woodC, false, false, true);
                    return;
                case 9:
                    GB(p, 0f, 0.03f, 0f, 2.8f, 0.02f, 2f, gold, false, false, false);
                    GB(p, 0f, 0.045f, 0f, GainLife, 0.03f, StageH, stripe, false, false, false);
                    GB(p, 0f, 0.06f, 0f, 1.4f, 0.03f, 0.8f, Color.Lerp(stripe, Color.white, 0.35f), false, false, false);
                    return;
                case 10:
                    GB(p, 0f, 0.35f, 0f, 1.2f, RollTime, 0.8f, woodC, true, false, true);
                    GB(p, 0f, 0.82f, 0f, 1.24f, AltarStepRise, 0.84f, darkC, false, false, true);
                    foreach (float x in new float[] { -0.4f, 0.4f })
                    {
                        GB(p, x, 0.55f, 0f, 0.1f, 0.96f, TrSitHeight, gold, false, false, false);
                    }
                    GB(p, 0f, 0.62f, -0.43f, 0.2f, 0.24f, 0.04f, gold, false, false, false);
                    return;
            }
        }

        private void OpenGalCustom()
        {
            // Without an owned galleon only a toast is shown and no panel state changes.
            if (!Save.hasGalleon)
            {
                Toast("Você não tem um galeão", "compre um com a Capitã Mara no Porto do Sol", C(""));
                return;
            }
            dialog = null;
            showGalCustom = true;
            // Other panels are closed so only this one is open.
            showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = showShipyard = false;
            // The pending copies start from the saved state, so closing the panel without applying
            // leaves the save untouched.
            galPend = MyGal();
            galPendLook = ShipLook(1);
            // The selected slot is clamped in case the slot table is smaller than when it was last
            // chosen.
            galSlotSel = Mathf.Clamp(galSlotSel, 0, GalSlots.Length - 1);
            Sfx.Play(Snd.Click, 0.6f, 0.9f, 0f);
        }

        /// <summary>Ponto de interação da mesa do capitão no convés do galeão.</summary>
        private void UpdateGalCustomSpot(bool onDeckNow)
        {
            // The interactable is created once, and added again if something has removed it from
            // the list.
            if (galCustomIt == null)
            {
                galCustomIt = new Interactable { radius = GainLife, prompt = "Personalizar o galeão (mesa do capitão)", use = OpenGalCustom };
                // The availability check reads live state each time rather than the onDeckNow
                // argument.
                galCustomIt.available = () => IsGalleon && Save.hasGalleon && boat != null && boat.gameObject.activeSelf && !onBoat && !Riding && player != null && OnSomeDeck(player.transform.position);
                interactables.Add(galCustomIt);
            }
            if (!interactables.Contains(galCustomIt))
            {
                interactables.Add(galCustomIt);
            }
            // Off the deck the point is parked 9999 units below the origin so it is never in
            // reach.
            galCustomIt.pos = IsGalleon && boat != null && onDeckNow ? boat.TransformPoint(new Vector3(0f, GalDeckY, -23f)) : Vector3.up * -9999f;
        }

        private void DrawGalHudButton()
        {
            // The button is hidden while a large panel is open, or when the current ship is not an
            // owned galleon.
            if (!IsGalleon || !Save.hasGalleon || BigPanel)
            {
                return;
            }
            Rect r = new Rect(Gui.W / 2f - 300f, Gui.H - 140f, ReviveWait, TravSpawnMin);
            if (Gui.Button(new Rect(r.x - 186f, r.y + 35f, 176f, 42f), "PERSONALIZAR", Gui.PanelLight, 16, false))
            {
                OpenGalCustom();
            }
        }

        private bool SkinOwned(int s)
        {
            // Skin 0 is always owned; any other skin s is owned when bit s is set. For example,
            // skin 3 tests mask 8.
            return s == 0 || (Save.galSkinsOwned & 1 << s) != 0;
        }

        /// <summary>Preço das mudanças pendentes e quantas são.</summary>
        private int GalCustomCost(out int changes)
        {
            changes = 0;
            int cost = 0;
            GalCustom current = MyGal();
            int[] look = ShipLook(1);
            // Each of the six look entries that differs is charged at the shipyard price for type
            // 1.
            for (int k = 0; k < 6; k++)
            {
                if (look[k] != galPendLook[k])
                {
                    changes++;
                    cost += ShipyardPrice(1);
                }
            }
            // A skin change always counts, but is charged only if not owned yet, so returning to
            // an owned skin is free.
            if (galPend.skin != current.skin)
            {
                changes++;
                if (!SkinOwned(galPend.skin))
                {
                    cost += GalSkins[galPend.skin].price;
                }
            }
            // Hull style, sail style and guild sails count as changes but add no cost.
            if (galPend.hullStyle != current.hullStyle)
            {
                changes++;
            }
            if (galPend.sailStyle != current.sailStyle)
            {
                changes++;
            }
            if (galPend.guildSails != current.guildSails)
            {
                changes++;
            }
            for (int k = 0; k < GalSlots.Length; k++)
            {
                // Each changed slot is charged the price of its new kind, including kind 0. For
                // example, two look changes plus one slot set to kind 4 give 3 changes costing
                // twice the shipyard price plus GalDecorPrice[4].
                if (galPend.decor[k] != current.decor[k])
                {
                    changes++;
                    cost += GalDecorPrice[galPend.decor[k]];
                }
            }
            return cost;
        }

        private void ApplyGalCustom(int cost)
        {
            Save.gold -= cost;
            if (galPend.skin > 0)
            {
                // The new skin is marked owned, so switching back to it later costs nothing in
                // GalCustomCost.
                Save.galSkinsOwned |= 1 << galPend.skin;
            }
            Save.galSkin = galPend.skin;
            Save.galHullStyle = galPend.hullStyle;
            Save.galSailStyle = galPend.sailStyle;
            Save.galGuildSails = galPend.guildSails;
            // Decor is stored as a comma-joined string in the format ParseGalDecor reads.
            Save.galDecor = string.Join(",", galPend.decor);
            // A clone is saved so later edits to the pending look do not change the saved look.
            SetShipLook(1, (int[])galPendLook.Clone());
            if (IsGalleon && boat != null)
            {
                // The ship is rebuilt only while the galleon is out; otherwise the changes appear
                // when it is next summoned.
                RebuildShipKeep();
            }
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0f);
            Sfx.Play(Snd.Anvil, 0.6f, NormDmg, 0f);
            Toast("Galeão personalizado!", IsGalleon ? "as mudanças já estão no navio" : "chame o galeão (F2) para ver", C("d9b75a"));
            WorldSave.Save();
        }
    }
}
