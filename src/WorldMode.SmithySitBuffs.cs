/*
 * Builds the master smith's workshop and handles the player's chat, sitting, eating and drinking,
 * timed buffs and the fountain dialog. BuildSmithy places every piece relative to
 * WorldMode.SmithyCenter and gathers the roof pieces into a list, which it turns into one mesh and
 * registers as a TavernInfo entry with tavern set to false. Sitting shares state across its
 * methods: Seat.taken, sittingSeat, player.sitting and sitFrame must change together. Buffs live
 * in the buffs list, one per kind after AddBuff, and every change to that list is followed by
 * ApplyStats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Core;
using UnityEngine;
using Object = UnityEngine.Object;
using Arc = SelvaNex.WorldGen.Box;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Every coordinate below is an offset from the centre (x, z), so moving SmithyCenter moves
        /// the whole workshop as one piece.
        /// </summary>
        private void BuildSmithy()
        {
            float x = WorldMode.SmithyCenter.x, z = WorldMode.SmithyCenter.y;
            float westIn = x - WorldMode.RWallH, eastIn = x + WorldMode.RWallH;
            float southIn = z - 6f, northIn = z + 6f;
            float H = 5f;
            Color stone = C("8a8478"), stoneD = C("6a6460"), stoneL = C("a8a294"), wood = C("7a5236"), woodD = C("4a2f1c"), plaster = C("c4bba8");
            // Local helper for one wall segment: it makes four calls at the same centre and
            // footprint, with heights StageH, H - StageH, AltarStepRise and HouseFloorY; the last
            // two are 0.06 wider than the wall itself.
            void Wall(float cx, float cz, float sx, float sz) { SB(cx, 0f, cz, sx, StageH, sz, stone, true); SB(cx, StageH, cz, sx, H - StageH, sz, plaster, true); SB(cx, StageH, cz, sx + 0.06f, AltarStepRise, sz + 0.06f, wood); SB(cx, H - NarrOut, cz, sx + 0.06f, HouseFloorY, sz + 0.06f, wood); }

            Color iron = C("2a1f1a"), steel = C("b8bec8"), brass = C("d9b75a");
            SB(x, 0.01f, z, 14.4f, 0.03f, 11.4f, C("ff6a3a"));
            // Floor tiles step 2 units apart from 1 unit inside the west and south bounds, and
            // each tile is at most 1.94 wide.
            for (float px = westIn + 1f; px < eastIn; px += 2f)
                for (float pz = southIn + 1f; pz < northIn; pz += 2f)
                {
                    // The width is clamped so no tile reaches past eastIn - 0.3 or northIn - 0.3.
                    // Example: px = eastIn - 1 gives (eastIn - 0.3) - (eastIn - 1.97) = 1.67; the
                    // centre then shifts by (1.94 - 1.67) / 2 = 0.135 toward west, so the right
                    // edge sits exactly at eastIn - 0.3.
                    float dx2 = Mathf.Min(1.94f, (eastIn - 0.3f) - (px - 0.97f)), dz2 = Mathf.Min(1.94f, (northIn - 0.3f) - (pz - 0.97f));
                    // Slivers of 0.2 or less are skipped instead of being placed as thin strips.
                    if (dx2 <= 0.2f || dz2 <= 0.2f) continue;
                    // Bit 1 of the truncated sum picks one of two shades. Because each step adds 2
                    // to px + pz, the shade alternates tile by tile for positive sums (4 gives 0,
                    // 6 gives 2).
                    SB(px - (1.94f - dx2) / 2f, 0.04f, pz - (1.94f - dz2) / 2f, dx2, 0.03f, dz2, ((int)(px + pz) & 2) == 0 ? C("7e786e") : C("74706a"));
                }
            Wall(x, southIn, 15f, 0.8f);
            Wall(westIn, z, 0.8f, 12f); Wall(eastIn, z, 0.8f, 12f);
            // The north wall is split into two halves of hx = (15 - gap) / 2 each, leaving an
            // opening of width gap (RippleSpeed) centred on x.
            float gap = RippleSpeed; float hx = (15f - gap) / 2f;
            // Each half is centred hx/2 in from its corner, so it spans westIn to westIn + hx on
            // the west and eastIn - hx to eastIn on the east.
            Wall(westIn + hx / 2f, northIn, hx, 0.8f); Wall(eastIn - hx / 2f, northIn, hx, 0.8f);
            // Fills the opening from height RippleSpeed up to just under H, with 0.02 less width
            // so it does not overlap the two halves.
            SB(x, RippleSpeed, northIn, gap - 0.02f, H - RippleSpeed - 0.01f, 0.78f, plaster, true);
            for (float px = westIn + 1.5f; px < eastIn - 1f; px += 3f)
            {
                // Skips positions within gap/2 + 0.6 of the centre so no wall strip lands across
                // the opening.
                if (Mathf.Abs(px - x) < gap / 2f + 0.6f) continue;
                SB(px, StageH, northIn + 0.42f, AltarStepRise, H - 2.1f, 0.08f, wood);
                SB(px, StageH, southIn - 0.42f, AltarStepRise, H - 2.1f, 0.08f, wood);
            }
            // Four corner posts, one at each pairing of the west/east and south/north bounds.
            foreach (float cx0 in new[] { westIn, eastIn })
                foreach (float cz0 in new[] { southIn, northIn })
                    SB(cx0, 0f, cz0, 1f, H + 0.2f, 1f, woodD, true);
            // The two door posts sit 0.2 outside each edge of the opening.
            foreach (float sgn in new[] { -1f, 1f }) SB(x + sgn * (gap / 2f + 0.2f), 0f, northIn + 0.1f, 0.4f, H - 1.1f, 1f, woodD);
            SB(x, RippleSpeed, northIn + 0.1f, gap + 0.8f, 0.35f, 1f, woodD);
            SB(x, 4f, northIn + 0.6f, 3.4f, 0.9f, 0.18f, woodD);
            SB(x, 4.2f, northIn + RollTime, 1f, 0.2f, 0.06f, brass, false, true);
            SB(x, 4.4f, northIn + RollTime, 0.5f, AltarStepRise, 0.06f, brass, false, true);
            SB(x - 0.35f, 4.35f, northIn + RollTime, AltarStepRise, 0.12f, 0.06f, brass, false, true);
            // Placed at the same x as the door posts plus 0.6, one on each side of the opening.
            foreach (float sgn in new[] { -1f, 1f })
            {
                SB(x + sgn * (gap / 2f + 0.8f), RuneR, northIn + 0.6f, 0.4f, 0.6f, 0.4f, C("ffb060"), false, true);
                SB(x + sgn * (gap / 2f + 0.8f), 3.3f, northIn + 0.6f, 0.5f, 0.12f, 0.5f, iron, false, false);
            }
            foreach (float qz in new[] { z - 2.5f, z + 2.5f })
            {
                SB(westIn, 2.3f, qz, 1f, 1.2f, 1.4f, C("ffb060"), false, true);
                SB(eastIn, 2.3f, qz, 1f, 1.2f, 1.4f, C("ffb060"), false, true);
            }
            foreach (float qx in new[] { x - 4.5f, x + 4.5f })
                SB(qx, 2.3f, northIn, 1.4f, 1.2f, 1f, C("ffb060"), false, true);

            // The forge position (fx, fz) is shared by the forge stack, the tools beside it, the
            // first light, the firePos of the info, and the chimney pieces in the roof list.
            float fx = westIn + GainLife, fz = southIn + RuneTrigger;
            SB(fx, 0f, fz, 3.4f, 2.4f, 2.8f, stoneD, true);
            SB(fx, 2.4f, fz, 3.0f, 0.5f, 2.4f, stone, true);
            SB(fx, 2.9f, fz, 1.6f, 2.1f, 1.6f, stoneD, true);
            SB(fx, 0.5f, fz + 1.45f, 2.0f, 1.3f, 0.1f, C("2a1f1a"), false, true);
            SB(fx, 0.6f, fz + 1.5f, 1.2f, RollTime, 0.1f, C("ff5a22"), false, true);
            SB(fx, 2.45f, fz + 1.2f, 2.4f, 0.15f, NarrOut, C("a8a294"), false, true);
            SB(fx + 2.3f, 0.6f, fz + 0.4f, NormDmg, 0.5f, 0.8f, C("2a1f1a"));
            SB(fx + 2.3f, NormDmg, fz + 0.4f, 0.9f, 0.12f, RollTime, woodD);
            SB(fx + KPersp, RiftClose, fz + 0.4f, 0.4f, 0.15f, 0.15f, iron);
            // Six pieces in a row 0.5 apart in front of the forge; their heights cycle through
            // 0.2, 0.28 and 0.36 with i % 3.
            for (int i = 0; i < 6; i++) SB(fx - 1.2f + i * 0.5f, 0f, fz + 1.9f, 0.35f, 0.2f + (i % 3) * 0.08f, 0.35f, C("ff5a22"));
            // Each anvil uses eight calls at fixed offsets from its entry in AnvilPositions, so
            // adding a position adds a full anvil set.
            foreach (var p in WorldMode.AnvilPositions)
            {
                SB(p.x, 0f, p.z, NormDmg, 0.5f, 0.9f, woodD, true);
                SB(p.x, 0.5f, p.z, 0.6f, NarrIn, NarrIn, iron, true);
                SB(p.x, 0.95f, p.z, 1.6f, 0.35f, 0.65f, iron, true);
                SB(p.x + 1f, 1f, p.z, 0.5f, 0.22f, NarrOut, iron);
                SB(p.x, 1.3f, p.z, 1.5f, 0.06f, 0.6f, C("ff5a22"));
                SB(p.x - 0.2f, 1.36f, p.z, 0.5f, 0.06f, 0.14f, C("ffb060"), false, true);
                SB(p.x + NormDmg, 0f, p.z - 0.9f, 0.5f, 0.6f, 0.5f, C("ff5a22"));
                SB(p.x + NormDmg, 0.6f, p.z - 0.9f, 0.4f, 0.04f, 0.4f, C("ff5a22"), false, true);
            }
            // A second group offset from the centre by (+1.5, -0.2).
            float trX = x + 1.5f, trZ = z - 0.2f;
            SB(trX, 0f, trZ, 1.2f, NormDmg, 1.2f, C("2a1f1a"), true);
            SB(trX, NarrOut, trZ, 1.3f, 0.1f, 1.3f, iron);
            SB(trX, RiftClose, trZ, 1.3f, 0.1f, 1.3f, iron);
            SB(trX, 1.05f, trZ, 1f, 0.06f, 1f, C("ffb060"), false, true);
            for (int i = 0; i < 5; i++)
            {
                // Rack slots start RuneTrigger past fz and step KPersp along z along the east
                // wall.
                float qz = fz + RuneTrigger + i * KPersp;
                // A slot within 0.9 of either z ± 2.5 is dropped, not moved, so fewer than 5 slots
                // can appear.
                if (Mathf.Abs(qz - (z + 2.5f)) < 0.9f || Mathf.Abs(qz - (z - 2.5f)) < 0.9f) continue;
                SB(eastIn - 0.55f, 0.6f, qz, 0.08f, 2.1f, 0.18f, steel);
                SB(eastIn - 0.55f, 0.55f, qz, 0.12f, 0.12f, 0.6f, brass);
                SB(eastIn - 0.55f, 0.1f, qz, 0.1f, NarrIn, 0.12f, woodD);
            }
            SB(eastIn - 0.6f, 0f, z, 0.4f, 0.5f, 10f, woodD);

            string[] bolts = { "3a5ab0", "b8322f", "2f7a5a" };
            for (int i = 0; i < 3; i++)
            {
                // The three bolts sit at z - 0.6, z + 1.0 and z + 2.6 before adjustment.
                float qz = z + 1f + i * 1.6f - 1.6f;
                // Unlike the rack, a clash moves the bolt 0.9 north instead of dropping it.
                // Example: i = 2 gives z + 2.6, which is 0.1 from z + 2.5, so it moves to z + 3.5;
                // the other two are far enough away and stay put.
                if (Mathf.Abs(qz - (z - 2.5f)) < 0.9f || Mathf.Abs(qz - (z + 2.5f)) < 0.9f) qz += 0.9f;
                SB(westIn + NarrIn, 2.6f, qz, 0.1f, NormDmg, NormDmg, C(bolts[i]));
                SB(westIn + 0.5f, 2.95f, qz, 0.1f, 0.4f, 0.4f, brass);
            }
            // The bench group sits 3.5 east of centre against the south wall, 0.9 inside southIn.
            float aX = x + 3.5f, aZ = southIn + 0.9f;
            SB(aX, 0f, aZ, 3.4f, 0.95f, 1f, wood, true);
            SB(aX, 0.95f, aZ, RippleSpeed, 0.12f, NormDmg, woodD);
            SB(aX - NormDmg, 1.07f, aZ, 0.5f, 0.1f, 0.2f, iron);
            SB(aX - 0.2f, 1.07f, aZ + 0.1f, 0.2f, 0.12f, 0.6f, iron);
            SB(aX + 0.9f, 1.07f, aZ, 0.6f, AltarStepRise, 0.4f, C("c8ced8"));
            SB(aX + 0.9f, 1.32f, aZ, 0.5f, 0.2f, NarrOut, C("e8c060"));
            for (int i = 0; i < 5; i++)
            {
                SB(aX - 1.4f + i * 0.7f, 2f, southIn + NarrIn, 0.1f, 0.9f, 0.08f, woodD);
                SB(aX - 1.4f + i * 0.7f, RuneR, southIn + NarrIn, NarrOut, 0.2f, 0.1f, iron);
            }
            // A second group placed from the north-west interior corner.
            float fdX = westIn + RuneTrigger, fdZ = northIn - GainLife;
            SB(fdX, 0f, fdZ, 0.9f, 0.6f, 0.6f, woodD, true);
            SB(fdX, 0.6f, fdZ, AltarStepRise, 0.9f, 0.9f, C("9a9488"));
            SB(fdX + 0.4f, 0.9f, fdZ, 0.4f, 0.08f, 0.08f, woodD);
            // Entries are indexes into Materials.Colors; the four are laid out as a 2×2 grid
            // through i % 2 (column) and i / 2 (row), 1.25 apart.
            int[] clays = { 12, PHay, 14, 15 };
            for (int i = 0; i < clays.Length; i++)
            {
                float qx = westIn + 1.2f + (i % 2) * 1.25f, qz = northIn - 4.4f - (i / 2) * 1.25f;
                SB(qx, 0f, qz, NormDmg, RollTime, NormDmg, wood, true);
                // Only the entry equal to 15 passes true as the last argument.
                SB(qx, RollTime, qz, 0.9f, 0.18f, 0.9f, Materials.Colors[clays[i]], false, clays[i] == 15);
                SB(qx + 0.2f, 0.88f, qz - 0.1f, NarrOut, 0.2f, NarrOut, Materials.Colors[clays[i]]);
            }
            SB(x, 0.05f, northIn - 1.3f, GainLife, 0.03f, 1.6f, C("6a6460"));
            SB(x, 0.06f, northIn - 1.3f, RuneTrigger, 0.03f, 1.2f, C("b8322f"));
            for (int i = 0; i < 4; i++)
            {
                // Four angles a quarter turn apart put the points on a circle of radius NormDmg
                // around the centre, hung 1.2 below H.
                float qa = i * Mathf.PI / 2f;
                SB(x + Mathf.Cos(qa) * NormDmg, H - 1.2f, z + Mathf.Sin(qa) * NormDmg, 0.18f, 0.35f, 0.18f, C("ffe08a"), false, true);
            }
            SB(x, H - 1.3f, z, GainLife, 0.1f, 0.12f, iron); SB(x, H - 1.3f, z, 0.12f, 0.1f, GainLife, iron); SB(x, H - 1.2f, z, 0.08f, 1.2f, 0.08f, iron);

            // These positions are absolute world coordinates (y = 171.4 and 170 + H - 1.4),
            // because AddSmithyLight assigns transform.position after parenting.
            AddSmithyLight(new Vector3(fx, 171.4f, fz + RuneTrigger), C("ff9a40"), 11f, StageH);
            AddSmithyLight(new Vector3(x, 170f + H - 1.4f, z), C("ffe0b0"), 12f, 0.9f);
            // Every SBList call in the rest of the method takes roofBoxes as its first argument;
            // that list is passed to WorldGen.BuildBoxMesh as one roof named Roof_Ferreiro.
            var roofBoxes = new List<Arc>();
            Color ringC = C("c8cccf"), beamC = C("a24a34");
            // Stacked layers 0.62 high whose size r shrinks by 2.1 per ring from MemStoneR,
            // alternating between the two colours.
            for (int ring = 0; ring < 7; ring++)
            {
                float r = WorldMode.MemStoneR - ring * 2.1f;
                // The loop stops early once r drops below 1, so there are at most 7 rings and
                // fewer when MemStoneR is small.
                if (r < 1f) break;
                SBList(roofBoxes, x, H + ring * 0.62f, z, 16.8f, 0.62f, r, ring % 2 == 0 ? ringC : beamC);
            }
            SBList(roofBoxes, x, H + 4.3f, z, 17f, 0.25f, 0.5f, woodD);
            SBList(roofBoxes, x, H - 0.1f, northIn + 0.9f, 17f, 0.2f, 0.2f, woodD);
            SBList(roofBoxes, x, H - 0.1f, southIn - 0.9f, 17f, 0.2f, 0.2f, woodD);
            SBList(roofBoxes, fx, H, fz, 1.6f, 4.6f, 1.6f, stoneD);
            SBList(roofBoxes, fx, H + 4.6f, fz, 2f, 0.4f, 2f, stone);
            SBList(roofBoxes, fx, H + 4.7f, fz, 0.9f, 0.32f, 0.9f, C("ff5a22"), true);
            SBList(roofBoxes, x + 3.5f, H + 1.3f, z + 2.4f, 2f, 0.2f, 1.4f, C("ffe8b0"), true);
            // The area is inset 0.4 from the interior bounds (0.3 on the north side), and the roof
            // mesh is built here before the entry goes into taverns.
            var info = new TavernInfo { name = "Oficina do Mestre Ferreiro", tavern = false, area = Rect.MinMaxRect(westIn + 0.4f, southIn + 0.4f, eastIn - 0.4f, northIn - 0.3f), firePos = new Vector3(fx, 170.9f, fz + 1.5f), roof = WorldGen.BuildBoxMesh(skyRoot, "Roof_Ferreiro", roofBoxes, gen.LitMat, gen.GlowMat, false) };
            taverns.Add(info);
        }
        /// <summary>
        /// Assigning transform.position after SetParent(skyRoot, false) makes p a world position,
        /// not one relative to skyRoot.
        /// </summary>
        private void AddSmithyLight(UnityEngine.Vector3 p, UnityEngine.Color c, float range, float intensity)
        {
            var go = new UnityEngine.GameObject("SmithyLight");
            go.transform.SetParent(skyRoot, false); go.transform.position = p;
            var l = go.AddComponent<UnityEngine.Light>();
            l.type = UnityEngine.LightType.Point; l.color = c; l.range = range; l.intensity = intensity;
        }
        #region Chat (bolha, log, comandos)
        /// <summary>
        /// Timestamps use unscaledTime, so chat timing is not affected by Time.timeScale.
        /// </summary>
        public void AddChat(string who, string text, UnityEngine.Color c)
        {
            chat.Add(new ChatLine { who = who, text = text, color = c, time = UnityEngine.Time.unscaledTime });
            // When the log passes ItemCampfire lines, the oldest line is dropped, so the list
            // stays capped at that size.
            if (chat.Count > ItemCampfire) chat.RemoveAt(0);
        }
        private void OpenChat()
        {
            // Records the frame the chat opened in chatOpenFrame.
            chatOpen = true; chatText = ""; chatOpenFrame = UnityEngine.Time.frameCount;
        }
        private void CloseChat()
        {
            chatOpen = false; chatText = "";
            chatClosedAt = UnityEngine.Time.unscaledTime;
            // Setting keyboardControl to 0 releases IMGUI keyboard focus from the chat text field.
            UnityEngine.GUIUtility.keyboardControl = 0;
        }
        /// <summary>
        /// Reads and trims the text before CloseChat clears chatText. The chat closes even when the
        /// message is empty or there is no player.
        /// </summary>
        private void SendChat()
        {
            string msg = (chatText ?? "").Trim();
            CloseChat(); chatText = "";
            if (msg.Length == 0 || player == null) return;
            if (msg.StartsWith("/"))
            {
                // Social commands get the first chance; if SocialCommand handles the message,
                // emotes and built-in commands are not checked.
                if (SocialCommand(msg)) return;
                string cmd = msg.Substring(1).ToLowerInvariant();
                // The accented spelling is mapped to the unaccented command, so both spellings
                // reach the same match.
                if (cmd == "dançar") cmd = "dancar";
                // The first emote whose cmd matches wins, and the method returns whether or not
                // the player owns it.
                for (int i = 0; i < Emotes.All.Length; i++)
                    if (cmd == Emotes.All[i].cmd)
                    {
                        if (EmoteOwned(i)) StartEmote(i);
                        else AddChat("Sistema", "Você ainda não tem o emote " + Emotes.All[i].name + ". Veja com o Ator Benício (Himmelstor).", Gui.Electric);
                        return;
                    }
                if (cmd == "sentar") { TrySitNearest(); return; }
                if (cmd == "ajuda" || cmd == "help") { AddChat("Sistema", "Comandos: /acenar /comemorar /dancar /brindar (e os outros emotes pelo nome)  •  L: roda de emotes  •  /sentar  •  /w Nome msg (sussurro)  •  /p msg (grupo)  •  /g msg (guilda)  •  /convidar Nome  •  /amigo Nome  •  /sairgrupo", Gui.Electric); return; }
                AddChat("Sistema", "Comando desconhecido. Digite /ajuda.", Gui.Electric); return;
            }
            AddChat(player.displayName, msg, UnityEngine.Color.white);
            // When gen.realm is 1 the save's faction is sent with the message; otherwise, or when
            // gen is null, 0 is sent.
            if (WorldNet.Online) WorldNet.I.SendChat(msg, gen != null && gen.realm == 1 ? Save.faction : 0);
            // The bubble uses Time.time while the log uses unscaledTime, so the bubble's 6 seconds
            // follow the game time scale.
            playerBubble = msg; playerBubbleUntil = UnityEngine.Time.time + 6f;
            Sfx.Play(Snd.Click, 0.4f, 1.6f, 0.05f);
            // Only plain messages sent in the sky area have a 35% chance of getting a reply from a
            // citizen.
            if (inSky && citizens.Count > 0 && UnityEngine.Random.value < 0.35f)
            {
                // best starts at 100 squared units, so only citizens closer than 10 units can
                // reply.
                Citizen nearest = null; float best = 100f;
                foreach (var ct in citizens)
                {
                    if (ct == null) continue;
                    float d = (ct.transform.position - player.transform.position).sqrMagnitude;
                    if (d < best) { best = d; nearest = ct; }
                }
                if (nearest != null)
                {
                    string[] rep = { "Olá, aventureiro!", "Haha, boa!", "Concordo!", "Que os ventos de Draziland te guiem.", "Hm? Falou comigo?" };
                    string r = rep[UnityEngine.Random.Range(0, rep.Length)];
                    nearest.bubble = r; nearest.bubbleUntil = UnityEngine.Time.time + 4f;
                    AddChat(nearest.citizenName, r, new UnityEngine.Color(0.75f, 1f, 0.85f));
                }
            }
        }
        #endregion
        #region Sentar
        /// <summary>
        /// Refuses taken seats and dead or busy players. Otherwise it claims the seat and places
        /// the player on it; StandUp is the matching release.
        /// </summary>
        private void SitDown(Seat s)
        {
            if (player == null || !player.IsAlive || player.Busy || s.taken) return;
            StopEmote();
            s.taken = true; sittingSeat = s; player.sitting = true; player.sitHeight = s.height;
            // The 0.02 lift places the player just above the seat position.
            player.Teleport(s.pos + Vector3.up * 0.02f);
            // The seat's yaw turns world forward into the facing, and the model root is turned to
            // match at once.
            player.facing = Quaternion.Euler(0f, s.yaw, 0f) * Vector3.forward;
            player.model.root.rotation = Quaternion.LookRotation(player.facing);
            sitFrame = UnityEngine.Time.frameCount;
            Sfx.Play(Snd.Creak, 0.5f, 1.1f, 0.06f);
        }
        private void StandUp(bool sound = false)
        {
            // Only acts while sitting; it frees the claimed seat if there is one, so a ground sit
            // with no seat just clears the flag.
            if (player == null || !player.sitting) return;
            player.sitting = false;
            if (sittingSeat != null) sittingSeat.taken = false;
            sittingSeat = null;
            if (sound) Sfx.Play(Snd.Creak, 0.35f, 1.4f, 0.06f);
        }
        /// <summary>
        /// Acts as a toggle. Standing up is checked before the Busy, consuming and grounded checks,
        /// so a seated player can always stand.
        /// </summary>
        private void ToggleSitGround()
        {
            if (player == null || !player.IsAlive || onBoat || player.mounted) return;
            if (player.sitting) { StandUp(true); return; }
            if (player.Busy || consuming || !player.cc.isGrounded) return;
            // Takes the first free seat within 2.5 units (6.25 squared) in list order, not the
            // nearest; TrySitNearest does pick the nearest.
            foreach (var s in seats)
                if (!s.taken && (s.pos - player.transform.position).sqrMagnitude < 6.25f) { SitDown(s); return; }
            // With no seat in range the player sits on the ground at height 0.17, and sittingSeat
            // stays null.
            StopEmote(); sittingSeat = null; player.sitting = true; player.sitHeight = 0.17f;
            sitFrame = UnityEngine.Time.frameCount;
            Sfx.Play(Snd.Land, 0.35f, 1.3f, 0.06f);
        }
        private void TrySitNearest()
        {
            if (player == null) return;
            // The search radius starts at 2.5 squared, so only seats closer than 2.5 units count,
            // and the closest free one wins.
            Seat best = null; float bd = 2.5f * 2.5f;
            foreach (var s in seats)
            {
                if (s.taken) continue;
                float d = (s.pos - player.transform.position).sqrMagnitude;
                if (d < bd) { bd = d; best = s; }
            }
            if (best != null) SitDown(best);
            else Fx.Text("Nenhum assento por perto", player.transform.position + Vector3.up * 2.4f, UnityEngine.Color.white, 0.8f, 0.9f);
        }
        #endregion
        #region Comer / beber no albergue
        /// <summary>
        /// Runs as a coroutine. consuming stays true for its whole length, which blocks
        /// ToggleSitGround from sitting the player.
        /// </summary>
        private IEnumerator ConsumeRoutine(TavernItem it)
        {
            if (player == null) yield break;
            consuming = true;
            StopEmote();
            var hand = player.model.handR;
            var prop = new UnityEngine.GameObject("Prop").transform;
            // The prop is parented to the right hand, so it follows the hand animation.
            prop.SetParent(hand, false); prop.localPosition = new Vector3(0f, -0.15f, 0.14f);
            if (it.drink)
            {
                VoxelFactory.Cube(prop, Vector3.zero, new Vector3(0.2f, 0.26f, 0.2f), VoxelFactory.Hex("8a5a32"), false, false, true, "v");
                VoxelFactory.Cube(prop, new Vector3(0f, 0.14f, 0f), new Vector3(0.21f, 0.06f, 0.21f), it.color, true, false, true, "v");
                VoxelFactory.Cube(prop, new Vector3(0.13f, 0f, 0f), new Vector3(0.05f, 0.16f, 0.08f), VoxelFactory.Hex("6b4a2f"), false, false, true, "v");
            }
            else
            {
                VoxelFactory.Cube(prop, new Vector3(0f, 0.02f, 0f), new Vector3(0.24f, 0.18f, 0.2f), it.color, false, false, true, "v");
                VoxelFactory.Cube(prop, new Vector3(0f, 0.12f, 0f), new Vector3(0.14f, 0.06f, 0.12f), Color.Lerp(it.color, Color.white, 0.3f), false, false, true, "v");
            }
            // Three sips or bites of 0.9 seconds each, about 2.7 seconds in all.
            for (int r = 0; r < 3; r++)
            {
                float t = 0f; bool snd = false;
                while (t < 0.9f)
                {
                    // If the player dies or is gone, consuming is reset and the routine stops at
                    // once.
                    if (player == null || !player.IsAlive) { consuming = false; yield break; }
                    t += Time.deltaTime;
                    // k rises from 0 to 1 at mid-cycle and falls back to 0, so the arm swings up
                    // and returns each cycle.
                    float k = Mathf.Sin(t / 0.9f * Mathf.PI);
                    player.Pose(new Vector3(Mathf.Lerp(-40f, -128f, k), 0, Mathf.Lerp(8f, 30f, k)), new Vector3(-20, 0, -8), new Vector3(-5 * k, 0, 0), 14f);
                    // snd is reset each cycle, so the sound plays once per sip, when k first
                    // passes 0.9.
                    if (!snd && k > 0.9f) { snd = true; Sfx.Play(it.drink ? Snd.Splash : Snd.Coin, 0.55f, 1f, 0.06f); }
                    yield return null;
                }
            }
            if (prop != null) Destroy(prop.gameObject);
            if (player != null) player.ClearPose();
            consuming = false;
        }
        #endregion
        #region Buffs
        private static float DefaultBuff(BuffKind k)
        {
            // Used by the three-argument AddBuff overload; unlisted kinds fall back to 0.02.
            switch (k) { case BuffKind.Damage: return 0.15f; case BuffKind.Crit: return 0.08f; case BuffKind.Cooldown: return 0.12f; case BuffKind.Xp: return AltarStepRise; case BuffKind.Speed: return 0.1f; default: return 0.02f; }
        }
        private static string BuffText(Buff b)
        {
            // The value is shown as a rounded percent, for example 0.15 becomes "+15% dano". The
            // default branch, regen, shows no number.
            switch (b.kind)
            {
                case BuffKind.Damage: return "+" + Mathf.RoundToInt(b.value * 100) + "% dano";
                case BuffKind.Crit: return "+" + Mathf.RoundToInt(b.value * 100) + "% crítico";
                case BuffKind.Cooldown: return "-" + Mathf.RoundToInt(b.value * 100) + "% recarga";
                case BuffKind.Xp: return "+" + Mathf.RoundToInt(b.value * 100) + "% XP";
                case BuffKind.Speed: return "+" + Mathf.RoundToInt(b.value * 100) + "% velocidade";
                default: return "regeneração";
            }
        }
        private static string KindGlyph(BuffKind k)
        {
            switch (k) { case BuffKind.Damage: return "icon:swords"; case BuffKind.Regen: return "icon:heart"; case BuffKind.Xp: return "icon:book"; case BuffKind.Speed: return "icon:wings"; case BuffKind.Crit: return "icon:star"; default: return "icon:rune"; }
        }
        public void AddBuff(BuffKind kind, float seconds, string name) { AddBuff(kind, seconds, name, DefaultBuff(kind)); }
        /// <summary>
        /// Any buff of the same kind is removed first, so adding again refreshes the timer and
        /// replaces the value instead of stacking.
        /// </summary>
        public void AddBuff(BuffKind kind, float seconds, string name, float value)
        {
            buffs.RemoveAll(b => b.kind == kind);
            var nb = new Buff { kind = kind, name = name, until = Time.time + seconds, value = value };
            buffs.Add(nb);
            // ApplyStats runs right after the list changes, so the stats reflect the new buff at
            // once.
            ApplyStats();
            if (player != null)
            {
                var p = player.transform.position;
                Fx.Badge(KindGlyph(kind), p + Vector3.up * GainLife, Buff.ColorOf(kind), 1, false, 1.5f);
                Fx.Burst(p + Vector3.up, Buff.ColorOf(kind), 16, 4f, 0.1f, 0.6f, -2f, 0.6f);
            }
        }
        private float BuffVal(BuffKind k)
        {
            // Sums every buff of the kind, and returns 0 when there is none.
            float t = 0; foreach (var b in buffs) if (b.kind == k) t += b.value; return t;
        }
        private void UpdateBuffs()
        {
            if (buffs.Count == 0) return;
            // Expiry is checked against Time.time, the same clock AddBuff uses to set until; stats
            // are reapplied only if something was removed.
            int removed = buffs.RemoveAll(b => Time.time >= b.until);
            if (removed > 0)
            {
                ApplyStats();
                if (player != null) Fx.Text("Um efeito acabou", player.transform.position + Vector3.up * 2.4f, Color.white, 0.8f, 1f);
            }
        }
        #endregion
        #region Fonte da Luz Eterna
        private void OpenFountainDialog()
        {
            var d = new WorldMode.Dialog { title = "Fonte da Luz Eterna", color = Gui.Electric };
            d.text = "A água desce do Cristal de Energia, o coração que mantém a Árvore Mãe viva e sustenta Himmelstor.\nDizem que quem joga uma moeda recebe a bênção da árvore.";
            // Costs 1 gold, and the save is written only after a coin was thrown.
            d.Add("Jogar uma moeda (1 Ygras)", () =>
            {
                if (Save.gold < 1) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); return; }
                Save.gold -= 1;
                Sfx.Play(Snd.Coin, RollTime, 1f, 0.06f);
                Fx.Burst(new Vector3(0, 171.0f, 0), Gui.Accent, 10, 3f, 0.1f, 0.5f, 6f, 0.6f);
                Sfx.Play(Snd.Splash, 0.4f, 1.3f, 0.06f);
                // One roll sets the outcome: below 0.06 returns 25 gold (6%), 0.06 to 0.35 gives a
                // regen buff for TreeGuideArtS seconds (29%), and the rest only shows text (65%).
                float r = Random.value;
                if (r < 0.06f) { Save.gold += 25; Fx.Banner("SORTE!", "a fonte devolveu 25 Ygras", Gui.Accent, 2f); Sfx.Play(Snd.Victory, 0.5f, 1.4f, 0f); }
                else if (r < 0.35f) AddBuff(BuffKind.Regen, TreeGuideArtS, "Bênção da Fonte", 0.02f);
                else Fx.Text("Você faz um desejo...", player.transform.position + Vector3.up * 2.4f, Gui.Electric, 0.9f, 1.4f);
                WorldSave.Save(); Close();
            });
            // Replaces the current dialog with a nested one that has only a close option.
            d.Add("Contemplar o Cristal", () =>
            {
                var c = new WorldMode.Dialog { title = "Cristal de Energia", color = Gui.Electric };
                c.text = "O cristal pulsa no ritmo da sua respiração. Por um instante você vê as raízes da Árvore Mãe descendo até o mar, e ilhas distantes: uma de fogo, uma de cristal, uma selva e uma enseada cheia de velas negras...";
                c.Add("Fechar", Close);
                dialog = c;
            });
            // Travel options go in before "Fechar", so the close option stays last.
            AddFountainTravel(d);
            d.Add("Fechar", Close);
            dialog = d;
        }
        #endregion
    }
}
