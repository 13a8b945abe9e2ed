/*
 * Draws three screens of the guild UI: the guild's sub-tabs, the join-request list and the
 * per-rank permission table. It also draws the searchable board of guilds, and each second it
 * tries to place the physical boards in the current world. Searches go out through
 * RequestGuildBoard, and the reply is parsed by OnGuildBoardList into gbList, which DrawGuildBoard
 * renders each GUI pass. Accept, refuse, permission and join actions change the local copy
 * (myGuild.requests, myGuild.perms, the entry's pending flag) right after sending the
 * WorldNet.I.SendSocial message, so the UI updates without waiting for a reply. Each placement
 * routine (BoardSky, BoardHub, BoardCapital and the rest) searches candidate spots with BoardFree
 * or its own checks and ends in PlaceBoard, which builds the prop and registers the interactable
 * that opens the board.
 */
using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // ------------------------------------------------------------------------
    // Quadro de Guildas na cidade (v20.51).
    // Fica no chao, perto da fonte central de cada cidade. Abre o painel de
    // procurar guilda: lista de guildas, busca por nome ou sigla, sigla, lider,
    // membros. Tem botao de "pedir para entrar" onde a guilda ja admite.
    // ------------------------------------------------------------------------
    public partial class WorldMode
    {
        // abas da Guilda: membros / pedidos / cargos e permissoes
        float DrawGuildSubTabs(Rect b, float y)
        {
            // Without the GuildCan(2) permission the requests tab is not drawn, so a stored
            // selection of tab 1 falls back to Members instead of pointing at a hidden tab.
            bool canReq = GuildCan(2);
            if (!canReq && guildSub == 1) guildSub = 0;
            int n = myGuild.requests.Count;
            // The label string is rebuilt only when the request count changes, not on every GUI
            // pass; guildReqTabN keeps the count it was built for.
            if (n != guildReqTabN)
            {
                guildReqTabN = n;
                guildReqTabLabel = n > 0 ? "Pedidos (" + n + ")" : "Pedidos";
            }
            // Tabs are laid out left to right on a 180 step; when the requests tab is hidden the
            // permissions tab moves left into its slot.
            float x = b.x;
            if (Gui.PillTab(new Rect(x, y, 170f, 38f), "Membros", "party", GuildCol, guildSub == 0, 15)) guildSub = 0;
            x += 180f;
            if (canReq)
            {
                if (Gui.PillTab(new Rect(x, y, 170f, 38f), guildReqTabLabel, "chat", n > 0 ? Gui.Accent : GuildCol, guildSub == 1, 15)) guildSub = 1;
                x += 180f;
            }
            if (Gui.PillTab(new Rect(x, y, 260f, 38f), "Cargos e permissões", "guild", GuildCol, guildSub == 2, 15)) guildSub = 2;
            return y + 50f;
        }
        // pedidos de entrada: aceitar / recusar
        void DrawGuildRequestsTab(Rect b)
        {
            if (!WorldNet.Online)
            {
                Gui.Para(new Rect(b.x, b.y, b.width - 20f, 50f), "Pedidos de entrada precisam do servidor online.", 16, Gui.GlassSub);
                return;
            }
            var reqs = myGuild.requests;
            if (reqs.Count == 0)
            {
                Gui.Para(new Rect(b.x, b.y, b.width - 20f, 60f), "Nenhum pedido de entrada agora. Os jogadores pedem pelo Quadro de Guildas, perto da fonte das cidades.", 16, Gui.GlassSub);
                return;
            }
            // Capacity depends on the guild level. When the guild is full, Accept is replaced by a
            // LOTADA label, but Recusar stays available.
            bool full = myGuild.members.Count >= GuildProgress.Capacity(myGuild.ext.level);
            // Rows are 58 tall on a 66 stride; the scroll content is at least the visible height.
            // For example, 5 requests give max(b.height, 330).
            var view = new Rect(0f, 0f, b.width - 20f, Mathf.Max(b.height, reqs.Count * 66f));
            guildReqScroll = UnityEngine.GUI.BeginScrollView(b, guildReqScroll, view);
            Event e = Event.current;
            for (int i = 0; i < reqs.Count; i++)
            {
                var q = reqs[i];
                var row = new Rect(0f, i * 66f, view.width, 58f);
                Gui.GlassRow(row, row.Contains(e.mousePosition), false);
                bool prev = Loc.Suspend;
                Loc.Suspend = true;   // nome e mensagem sao do jogador, nao texto de UI
                Gui.TextFit(new Rect(row.x + 16f, row.y + 6f, row.width - 420f, 26f), q.name, 19, Color.white, TextAnchor.UpperLeft, 1);
                if (!string.IsNullOrEmpty(q.msg))
                    Gui.TextFit(new Rect(row.x + 16f, row.y + 32f, row.width - 420f, 22f), q.msg, 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                Gui.TextFit(new Rect(row.xMax - 400f, row.y + 18f, 80f, 22f), q.ago, 13, Gui.GlassHint, TextAnchor.UpperRight, 0);
                Loc.Suspend = prev;
                // The name is copied into a local so the send lambda captures this request's name.
                string nm = q.name;
                if (full)
                {
                    Gui.TextFit(new Rect(row.xMax - 310f, row.y + 16f, 150f, 24f), "LOTADA", 15, new Color(1f, 0.55f, 0.5f), TextAnchor.UpperCenter, 1);
                }
                else if (Gui.Button(new Rect(row.xMax - 310f, row.y + 9f, 150f, 40f), "Aceitar", Gui.Accent, 15))
                {
                    // Message 59 carries the requester name and true for accept or false for
                    // refuse. The entry is removed locally, and the loop stops because the list
                    // just shrank under index i; EndScrollView below still runs.
                    WorldNet.I.SendSocial(59, w => { w.Write(nm); w.Write(true); });
                    reqs.RemoveAt(i);
                    break;
                }
                if (Gui.Button(new Rect(row.xMax - 150f, row.y + 9f, 140f, 40f), "Recusar", new Color(0.3f, 0.12f, 0.12f, 0.95f), 15))
                {
                    WorldNet.I.SendSocial(59, w => { w.Write(nm); w.Write(false); });
                    reqs.RemoveAt(i);
                    break;
                }
            }
            UnityEngine.GUI.EndScrollView();
        }
        // tabela de permissoes por cargo
        void DrawGuildPermsTab(Rect b)
        {
            // Role 3 is the only one allowed to edit here. Editing also needs the server online
            // and myGuild.extServer set.
            bool master = MyGuildRole() == 3;
            bool canEdit = master && WorldNet.Online && myGuild.extServer;
            // The first 330 pixels hold the permission names, and the rest is split evenly among
            // the rank columns.
            float colW = (b.width - 330f) / PermColRanks.Length;
            float y = b.y;
            for (int g = 0; g < PermColRanks.Length; g++)
            {
                Gui.TextFit(new Rect(b.x + 330f + g * colW, y, colW, 22f), GuildProgress.RankName(PermColRanks[g]), 15, g == 0 ? Gui.Accent : Color.white, TextAnchor.UpperCenter, 1);
            }
            y += 28f;
            Event e = Event.current;
            for (int h = 0; h < GuildProgress.PermBits.Length; h++)
            {
                int bit = GuildProgress.PermBits[h];
                var row = new Rect(b.x, y, b.width, 38f);
                Gui.GlassRow(row, row.Contains(e.mousePosition), false);
                Gui.TextFit(new Rect(row.x + 14f, row.y + 9f, 306f, 22f), GuildProgress.PermNames[h], 15, Color.white, TextAnchor.UpperLeft, 0);
                for (int k = 0; k < PermColRanks.Length; k++)
                {
                    int rank = PermColRanks[k];
                    // Each rank has a bit mask in myGuild.perms; a switch shows whether this row's
                    // bit is set for that column's rank.
                    bool on = GuildProgress.Has(myGuild.perms, rank, bit);
                    // Rank 3 switches are always locked, so its mask is never toggled from this
                    // table.
                    bool locked = rank == 3 || !canEdit;
                    var sw = new Rect(b.x + 330f + k * colW + colW / 2f - 26f, row.y + 6f, 52f, 26f);
                    DrawPermSwitch(sw, on, locked);
                    // An invisible button over the drawn switch catches the click, and only
                    // unlocked switches get one.
                    if (!locked && UnityEngine.GUI.Button(sw, GUIContent.none, GUIStyle.none))
                    {
                        // XOR flips only this row's bit. The new mask is stored locally and sent
                        // with message 55 as a rank byte plus the whole mask; rk copies the rank
                        // for the lambda.
                        int mask = myGuild.perms[rank] ^ bit;
                        myGuild.perms[rank] = mask;
                        int rk = rank;
                        WorldNet.I.SendSocial(55, w => { w.Write((byte)rk); w.Write(mask); });
                        // The click pitch is lower when a switch turns off (on was true before the
                        // flip) and higher when it turns on.
                        Sfx.Play(Snd.Click, 0.5f, on ? 0.9f : 1.15f);
                    }
                }
                y += 44f;
            }
            y += 8f;
            Gui.Para(new Rect(b.x, y, b.width - 260f, 50f), master
                ? "Clique para ligar ou desligar. O Mestre da Guilda sempre tem todas as permissões. Mudar cargos é só do Mestre."
                : "Só o Mestre da Guilda muda as permissões. Mudar cargos também é só do Mestre.", 13, Gui.GlassHint);
            if (canEdit && Gui.Button(new Rect(b.xMax - 240f, y, 240f, 40f), "Restaurar padrão", Gui.PanelLight, 15))
            {
                // Only ranks 0 to 2 are reset to GuildProgress.DefaultPerms; rank 3 is left as is.
                // Each rank is sent in its own message 55.
                for (int q = 0; q < 3; q++)
                {
                    int rk = q;
                    int mask = GuildProgress.DefaultPerms[q];
                    myGuild.perms[q] = mask;
                    WorldNet.I.SendSocial(55, w => { w.Write((byte)rk); w.Write(mask); });
                }
            }
        }
        /// <summary>
        /// Draws a pill-shaped toggle. Locked switches multiply every alpha by 0.55. The knob is
        /// height minus 6 square, inset 3, and sits at the right when on. For a 52x26 rect the knob
        /// is 20 wide, at x+29 when on and x+3 when off.
        /// </summary>
        static void DrawPermSwitch(Rect r, bool on, bool locked)
        {
            float k = locked ? 0.55f : 1f;
            Color bg = on ? new Color(0.35f, 0.85f, 0.55f, 0.9f * k) : new Color(0.12f, 0.14f, 0.2f, 0.95f * k);
            Gui.RoundRect(r, bg, r.height / 2f);
            Gui.RoundFrame(r, new Color(1f, 1f, 1f, (on ? 0.5f : 0.25f) * k), 1f, r.height / 2f);
            float s = r.height - 6f;
            Gui.RoundRect(new Rect(on ? r.xMax - 3f - s : r.x + 3f, r.y + 3f, s, s), new Color(1f, 1f, 1f, 0.95f * k), s / 2f);
        }

        /// <summary>
        /// Opens the social panel on tab 2 with the board on top, closes the other panels and
        /// clears keyboard focus. Setting gbAskAt to 0 lets the first search go out at once, with
        /// no throttle.
        /// </summary>
        void OpenGuildBoard()
        {
            showSocial = true; socialTab = 2;
            showInv = showTree = showMap = showCompanions = showChar = showCart = showShopView = false;
            guildTreeOpen = false; emblemEdOpen = false;
            guildBoardOpen = true; UnityEngine.GUIUtility.keyboardControl = 0;
            gbAskAt = 0;
            RequestGuildBoard();
            Sfx.Play(Snd.Click, 0.6f, 1.1f);
        }
        void RequestGuildBoard()
        {
            // Requests are throttled to one every 0.6 seconds of unscaled time, and nothing is
            // sent while offline. gbLoading stays true until a list arrives.
            if (!WorldNet.Online || Time.unscaledTime < gbAskAt) return;
            gbAskAt = Time.unscaledTime + 0.6f;
            gbLoading = true;
            // A null query becomes an empty string; surrounding spaces are trimmed before sending
            // with message 56.
            string q = (gbQuery ?? "").Trim();
            WorldNet.I.SendSocial(56, w => w.Write(q));
        }
        void OnGuildBoardList(BinaryReader r)
        {
            // The list is replaced, not merged. The reads follow a fixed order: an Int16 count,
            // then for each guild name, tag, emblem byte, two colors, version, pixel string,
            // level, members, capacity, master name and pending flag. Any change must match the
            // sender byte for byte.
            gbList.Clear(); gbLoading = false;
            int n = r.ReadInt16();
            for (int i = 0; i < n; i++)
            {
                var G = new GuildBoardEntry();
                G.name = r.ReadString();
                G.tag = r.ReadString();
                G.emblem = r.ReadByte(); G.colA = r.ReadInt32(); G.colB = r.ReadInt32(); G.ver = r.ReadInt32();
                // The pixel string is not kept on the entry; it is only handed to
                // RememberGuildEmblem with the name and version.
                string pix = r.ReadString();
                G.level = r.ReadInt16();
                G.members = r.ReadInt16();
                G.cap = r.ReadInt16();
                G.master = r.ReadString();
                G.pending = r.ReadBoolean();
                // The full flag and both display strings are computed once here, so drawing
                // doesn't rebuild them each frame.
                G.full = G.members >= G.cap;
                G.title = "[" + G.tag + "] " + G.name;
                G.sub = "Nível " + G.level + "  •  " + G.members + "/" + G.cap + " membros  •  Mestre da Guilda: " + G.master;
                RememberGuildEmblem(G.name, G.ver, pix);
                gbList.Add(G);
            }
        }
        void DrawGuildBoard()
        {
            Event e = Event.current;
            var r = new Rect(Gui.W / 2f - 620f, 70f, 1240f, 920f);
            Gui.GlassPanel(r);
            Gui.Text(new Rect(r.x + 36f, r.y + 24f, 900f, 40f), "QUADRO DE GUILDAS", 30, Color.white, TextAnchor.UpperLeft, 2);
            Gui.TextFit(new Rect(r.x + 38f, r.y + 64f, 1000f, 24f), "Encontre uma guilda e peça para entrar. Quem pode aceitar pedidos recebe o aviso na hora.", 15, Gui.GlassSub, TextAnchor.UpperLeft);
            if (Gui.GlassClose(new Rect(r.xMax - 66f, r.y + 24f, 36f, 36f)))
            {
                guildBoardOpen = false; UnityEngine.GUIUtility.keyboardControl = 0; return;
            }
            float x = r.x + 36f, w = r.width - 72f;
            float y = r.y + 104f;
            if (!WorldNet.Online)
            {
                Gui.Para(new Rect(x, y, w, 60f), "O quadro de guildas precisa do servidor online.", 18, new Color(1f, 0.78f, 0.7f));
                return;
            }
            // busca
            bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                && UnityEngine.GUI.GetNameOfFocusedControl() == "GuildBoardSearch";
            gbQuery = Gui.SearchBox(new Rect(x, y, 440f, 44f), gbQuery, "GuildBoardSearch", "Buscar por nome ou sigla");
            if (Gui.Button(new Rect(x + 452f, y, 140f, 44f), "Buscar", Gui.PanelLight, 16) || enter)
            {
                // busca manual ignora o intervalo minimo entre pedidos
                gbAskAt = 0f;
                RequestGuildBoard();
                if (enter) e.Use();
            }
            // The optional message field shows only for players without a guild, and its input is
            // capped at 80 characters.
            if (myGuild == null)
            {
                Gui.TextFit(new Rect(x + 620f, y - 18f, w - 620f, 18f), "Mensagem do pedido (opcional)", 13, Gui.GlassSub, TextAnchor.UpperLeft);
                gbMsg = Gui.Field(new Rect(x + 620f, y, w - 620f, 44f), gbMsg, 80, false, "GuildBoardMsg");
            }
            else
            {
                Gui.TextFit(new Rect(x + 620f, y + 10f, w - 620f, 24f), "Você já está numa guilda: para entrar em outra, saia da sua primeiro.", 14, Gui.GlassHint, TextAnchor.UpperLeft);
            }
            y += 62f;
            // lista
            var scroll = new Rect(x, y, w, r.yMax - 30f - y);
            // With an empty list this shows Carregando while a request is pending, or a not-found
            // line otherwise.
            if (gbList.Count == 0)
            {
                Gui.Text(new Rect(scroll.x, scroll.y + 20f, scroll.width, 30f), gbLoading ? "Carregando..." : "Nenhuma guilda encontrada.", 17, Gui.GlassHint, TextAnchor.MiddleCenter);
                return;
            }
            float viewH = Mathf.Max(scroll.height, gbList.Count * 92f);
            var view = new Rect(0f, 0f, scroll.width - 20f, viewH);
            gbScroll = UnityEngine.GUI.BeginScrollView(scroll, gbScroll, view);
            for (int i = 0; i < gbList.Count; i++)
            {
                var G = gbList[i];
                var row = new Rect(0f, i * 92f, view.width, 82f);
                // Rows are 82 tall on a 92 stride, and rows outside the visible range, with a
                // margin of 10, are skipped. For example, with scroll at 460 and height 600, rows
                // 0 to 3 end before 450 and rows from 12 on start past 1070, so only rows 4 to 11
                // are drawn.
                if (row.yMax < gbScroll.y - 10f || row.y > gbScroll.y + scroll.height + 10f) continue;
                // The row of the player's own guild is drawn highlighted.
                Gui.GlassRow(row, row.Contains(e.mousePosition), myGuild != null && myGuild.name == G.name);
                var badge = RemoteBadge(G.name, G.emblem, G.colA, G.colB, G.ver);
                var em = new Rect(row.x + 12f, row.y + 10f, 62f, 62f);
                UnityEngine.GUI.DrawTexture(em, badge.tex);
                Gui.Frame(em, RGB(G.colA), 2.5f);
                bool prev = Loc.Suspend;
                Loc.Suspend = true;   // tag/nome/dono sao nomes de guilda/jogador, nao texto de UI
                Gui.TextFit(new Rect(em.xMax + 16f, row.y + 10f, row.width - 440f, 30f), G.title, 22, badge.col, TextAnchor.UpperLeft, 1);
                Loc.Suspend = prev;
                Gui.TextFit(new Rect(em.xMax + 16f, row.y + 44f, row.width - 440f, 22f), G.sub, 15, Gui.GlassSub);
                // botao pedir para entrar
                var bt = new Rect(row.xMax - 300f, row.y + 20f, 286f, 42f);
                // Button states in priority order: full shows LOTADA, a pending request shows it
                // was sent, and only a player with no guild gets the join button.
                if (G.full)
                {
                    Gui.RoundRect(new Rect(bt.x + 150f, bt.y + 6f, 136f, 30f), new Color(0.55f, 0.12f, 0.12f, 0.9f), 15f);
                    Gui.Text(new Rect(bt.x + 150f, bt.y + 6f, 136f, 30f), "LOTADA", 15, Color.white, TextAnchor.MiddleCenter, 1);
                }
                else if (G.pending)
                {
                    Gui.TextFit(bt, "Pedido enviado", 16, new Color(0.6f, 1f, 0.65f), TextAnchor.MiddleRight, 1);
                }
                else if (myGuild == null)
                {
                    if (Gui.Button(bt, "Enviar pedido para entrar", Gui.Accent, 15))
                    {
                        string gname = G.name;
                        // The message is trimmed and cut to 80 characters. It goes with the guild
                        // name in message 58, and pending is set locally so the row switches state
                        // at once.
                        string msg = (gbMsg ?? "").Trim(); if (msg.Length > 80) msg = msg.Substring(0, 80);
                        WorldNet.I.SendSocial(58, w => { w.Write(gname); w.Write(msg); });
                        G.pending = true;
                    }
                }
            }
            UnityEngine.GUI.EndScrollView();
        }

        // ================ quadro de guildas na cidade (v20.51) ================
        void UpdateGuildBoards()
        {
            // Runs at most once per unscaled second, and waits until root and gen exist and
            // loading is over.
            gbBuildT -= Time.unscaledDeltaTime;
            if (gbBuildT > 0f) return; gbBuildT = 1f;
            if (root == null || gen == null || loading) return;
            // A new root means a different world was loaded, so every slot's built flag and try
            // counter are cleared and the boards are placed again.
            if (gbRoot != root)
            {
                gbRoot = root;   // desceu de reino / voltou pro mundo principal: montar de novo
                Array.Clear(gbBuilt, 0, gbBuilt.Length);
                Array.Clear(gbTries, 0, gbTries.Length);
            }
            for (int i = 0; i < gbBuilt.Length; i++)
            {
                if (gbBuilt[i]) continue;
                bool ok;
                // The main realm uses slots 0 to 4 for the sky island, hub, elf city, Auri-Sol and
                // the road towns. Other realms use slots 0 to 2 for the capitals, and any extra
                // slot counts as done.
                if (gen.realm == 0)
                {
                    switch (i)
                    {
                        case 0: ok = BoardSky(); break;
                        case 1: ok = BoardHub(); break;
                        case 2: ok = BoardElf(); break;
                        case 3: ok = BoardAuri(); break;
                        case 4: ok = BoardRoadTowns(); break;
                        default: ok = true; break;
                    }
                }
                else ok = i < 3 ? BoardCapital(i) : true;
                // A failing slot is retried once per second. On its 31st failure it is marked
                // built anyway, so it stops trying without placing a board.
                if (!ok && ++gbTries[i] <= 30) continue;
                gbBuilt[i] = true;
            }
        }
        // espaco que o Quadro ocupa: chao firme, sem agua, sem pedra e livre da cidade
        bool BoardFree(float x, float z, float refY)
        {
            // The spot is rejected when it is not walkable, is water, lies under 4.2 from a road,
            // or is more than 0.9 above or below refY. It must also have a clear box 3.8 wide, 1
            // deep and 2.9 tall above the ground.
            if (!gen.Walkable(Mathf.FloorToInt(x), Mathf.FloorToInt(z)) || gen.IsWater(x, z)) return false;
            if (WorldGen.RoadDist(x, z) < 4.2f) return false;
            float gy = gen.Ground(x, z);
            if (Mathf.Abs(gy - refY) > 0.9f) return false;
            return !gen.StaticBlocked(new Vector3(x - 1.9f, gy + 0.3f, z - 0.5f), new Vector3(x + 1.9f, gy + 3.2f, z + 0.5f));
        }
        // Coloca o Quadro num lugar do mundo: monta a madeira, vira pra praca e registra.
        void PlaceBoard(Transform parent, Vector3 pos, Vector3 lookAt)
        {
            // Only the horizontal direction is used, so lookAt's height doesn't matter. Under 0.1
            // of distance it falls back to facing forward.
            var d = lookAt - pos; d.y = 0f;
            if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
            // A null parent falls back to root. The interactable sits one unit above the base with
            // a 3.4 reach.
            BuildGuildBoardProp(parent != null ? parent : root, pos, d.normalized);
            interactables.Add(new Interactable
            {
                pos = pos + Vector3.up, radius = 3.4f,
                prompt = "Quadro de Guildas: ver guildas e pedir para entrar",
                use = OpenGuildBoard
            });
        }
        // Ilha do Céu: em frente ao altar, no platô de baixo, de frente pro altar.
        bool BoardSky()
        {
            // Worked example: an altar at (100, 0) gives inw (1, 0) and side (0, 1), so mid is
            // (72, 0), the board goes at (72, 170, 5.5), and it is aimed at (66, 170, 0). The
            // height is fixed at 170 and no ground check is made.
            if (skyAltarFound && skyAltarXZ.sqrMagnitude > 1f)
            {
                Vector2 inw = skyAltarXZ.normalized;
                Vector2 side = new Vector2(-inw.y, inw.x);
                Vector2 mid = skyAltarXZ - inw * 28f;
                Vector2 at = mid + side * 5.5f;
                PlaceBoard(skyRoot, new Vector3(at.x, 170f, at.y), new Vector3(mid.x - inw.x * 6f, 170f, mid.y - inw.y * 6f));
                return true;
            }
            // fallback se nao achou o altar neste mundo
            float an = 4.1887903f;
            var pos = new Vector3(Mathf.Cos(an) * 17f, 170f, Mathf.Sin(an) * 17f);
            PlaceBoard(skyRoot, pos, new Vector3(0f, 170f, 0f));
            return true;
        }
        // Cidade Central: do lado livre da fonte central, olhando pra ela.
        bool BoardHub()
        {
            // outDir points from the fountain toward the world origin. Fifteen spots are tried, 3
            // distances by 5 sideways offsets, and the first that passes BoardFree wins.
            Vector2 fc = WorldGen.HubFountains[0];
            // The reference height is sampled 6 units along x from the fountain center.
            float fy = gen.Ground(fc.x + 6f, fc.y);
            var outDir = -fc.normalized;
            var side = new Vector2(-outDir.y, outDir.x);
            float[] reach = { 7f, 8.5f, 6f };
            float[] offs = { 0f, 3.5f, -3.5f, 6f, -6f };
            foreach (var k in reach) foreach (var of in offs)
                {
                    var c = fc + outDir * k + side * of;
                    if (BoardFree(c.x, c.y, fy))
                    {
                        PlaceBoard(root, new Vector3(c.x, gen.Ground(c.x, c.y), c.y), new Vector3(fc.x, fy, fc.y));
                        return true;
                    }
                }
            // If no spot is free, the board goes 7 units along outDir without any check, so this
            // always returns true.
            var def = fc + outDir * 7f;
            PlaceBoard(root, new Vector3(def.x, gen.Ground(def.x, def.y), def.y), new Vector3(fc.x, fy, fc.y));
            return true;
        }
        // Capitais: ao lado da fonte, de frente pro portao da Cidade Central.
        bool BoardCapital(int f)
        {
            // Four spots 13 units inward and 7 or 10 to either side are tried. They are checked
            // only for walkability and the clear box, not for water, roads or height.
            Vector2 fc = WorldGen.Capitals[f];
            Vector2 inw = -fc.normalized;
            var side = new Vector2(-inw.y, inw.x);
            float[] offs = { 7f, -7f, 10f, -10f };
            foreach (var of in offs)
            {
                var c = fc + inw * 13f + side * of;
                float gy = gen.Ground(c.x, c.y);
                if (!gen.Walkable(Mathf.FloorToInt(c.x), Mathf.FloorToInt(c.y))) continue;
                if (gen.StaticBlocked(new Vector3(c.x - 1.9f, gy + 0.3f, c.y - 0.5f), new Vector3(c.x + 1.9f, gy + 3.2f, c.y + 0.5f))) continue;
                PlaceBoard(root, new Vector3(c.x, gy, c.y), new Vector3(fc.x + inw.x * 20f, gy, fc.y + inw.y * 20f));
                return true;
            }
            var def = fc + inw * 13f + side * 7f;
            // The fallback is unchecked, and its zero height in lookAt is harmless because
            // PlaceBoard flattens the direction.
            PlaceBoard(root, new Vector3(def.x, gen.Ground(def.x, def.y), def.y), new Vector3(fc.x + inw.x * 20f, 0f, fc.y + inw.y * 20f));
            return true;
        }
        // Elfos: do lado de fora do pátio, virado pra fonte central.
        bool BoardElf()
        {
            // Returns false while CitySpot(1) is null, so UpdateGuildBoards retries later.
            var sp = CitySpot(1);
            if (sp == null) return false;
            Vector3 c = sp.center;
            // Angles are measured around the center from the stand direction. Twenty-four
            // candidates are tried, 3 radii by 8 offsets. For example, baseAng 0, +30 degrees and
            // radius 23 give a spot at roughly (+19.9, +11.5) from the center.
            float baseAng = Mathf.Atan2(sp.stand.z - c.z, sp.stand.x - c.x);
            float[] rs = { 23f, 25f, 21.5f };
            float[] ang = { 30f, -30f, 45f, -45f, 60f, -60f, 80f, -80f };
            foreach (var rr in rs) foreach (var da in ang)
                {
                    float a = baseAng + da * Mathf.Deg2Rad;
                    float x = c.x + Mathf.Cos(a) * rr, z = c.z + Mathf.Sin(a) * rr;
                    if (BoardFree(x, z, c.y))
                    {
                        PlaceBoard(elfRoot, new Vector3(x, gen.Ground(x, z), z), c);
                        return true;
                    }
                }
            // False when no candidate is free, which triggers the retry limit in
            // UpdateGuildBoards.
            return false;
        }
        // Auri-Sol: na borda, de frente pra fonte central (capital, sempre livre).
        bool BoardAuri()
        {
            var sp = CitySpot(0);
            // Needs both the city spot and auriRoot. Four angles on a radius of 17 are tried.
            if (sp == null || auriRoot == null) return false;
            Vector3 c = sp.center;
            float baseAng = Mathf.Atan2(sp.stand.z - c.z, sp.stand.x - c.x);
            float[] ang = { 35f, -35f, 50f, -50f };
            float rr = 17f;
            foreach (var da in ang)
            {
                float a = baseAng + da * Mathf.Deg2Rad;
                float x = c.x + Mathf.Cos(a) * rr, z = c.z + Mathf.Sin(a) * rr;
                // A candidate must pass AuriInside with a margin of 9 and be at least 8 units away
                // from auriCircleUp on the ground plane. It is placed at the center's height
                // without sampling the ground.
                if (!AuriInside(x - AuriCenter.x, z - AuriCenter.y, 9f)) continue;
                if (Combat.Flat(new Vector3(x, 0f, z) - auriCircleUp).magnitude < 8f) continue;
                PlaceBoard(auriRoot, new Vector3(x, c.y, z), c);
                return true;
            }
            return false;
        }
        // Postos da estrada: um em cada, do lado da passagem, de frente pro poste.
        bool BoardRoadTowns()
        {
            // Only weapon vendors whose place is in RoadTowns get a board. Eight directions 45
            // degrees apart, starting at 20, are tried at a distance of 6.5 from the vendor's
            // anchor.
            for (int k = 0; k < weaponVendors.Count; k++)
            {
                var v = weaponVendors[k];
                if (v == null || v.anchor == null) continue;
                if (System.Array.IndexOf(RoadTowns, v.place) < 0) continue;
                Vector3 anchor = v.anchor.position;
                for (int j = 0; j < 8; j++)
                {
                    float a = (j * 45f + 20f) * Mathf.Deg2Rad;
                    float x = anchor.x + Mathf.Cos(a) * 6.5f, z = anchor.z + Mathf.Sin(a) * 6.5f;
                    if (!BoardFree(x, z, anchor.y)) continue;
                    PlaceBoard(root, new Vector3(x, gen.Ground(x, z), z), anchor);
                    break;
                }
            }
            // Returns true even when some towns found no free spot, so those towns are not
            // retried.
            return true;
        }
    }
}
