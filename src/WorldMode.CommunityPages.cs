/*
 * Draws the community screens of WorldMode with Unity's immediate-mode GUI: a browse page with a
 * creation form and a paged, searchable list, an opened community with its header, topic forum and
 * live chat panel, and an opened topic with its posts and reply box. The draw methods read and
 * write fields shared across the partial class, such as commList, commCur, commTopics, commView,
 * the page counters, the scroll positions and the draft texts. Server work goes through request
 * helpers, or through WorldNet.I.SendSocial with a message number followed by ids and text.
 * commView picks the page: the back action sets 0, the new-topic button sets 3, and deleting while
 * on 2 drops back to 1. Leaving a community and deleting a topic both go through a Dialog built
 * here before anything is sent.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>A página Comunidades: nome, descrição, cor da faixa, emblema, lista, busca e “minhas”.</summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Stacks a fixed 196-pixel creation panel on top and gives the rest of the rect to the
        /// community list, its search bar and an optional pager.
        /// </summary>
        void DrawCommunityBrowse(Rect b)
        {
            // IMGUI calls this method for layout, input and repaint events alike, so automatic
            // requests are gated on Repaint and can fire at most once per repaint.
            if (Event.current.type == EventType.Repaint)
            {
                // While the list is unloaded, a request is retried every 4 seconds. Once it is
                // loaded, a search that differs from commSearchSent and has been idle for 0.5 s
                // resets to page 0 and requests again. Typing at t=10.0 sends at the first repaint
                // after t=10.5. Null is read as "", so an empty box matches an empty sent search.
                if (!commListLoaded && Time.unscaledTime - commListAskedAt > 4f) RequestCommList();
                else if ((commSearch ?? "") != commSearchSent && Time.unscaledTime - commSearchEditAt > 0.5f)
                { commListPage = 0; RequestCommList(); }
            }
            // Inner rows are placed at fixed offsets from this panel's top: title 12, tagline 38,
            // fields 68, colour and emblem 122, hint 170.
            var create = new Rect(b.x, b.y, b.width, 196);
            Gui.GlassInset(create, 14f);
            // Clamping keeps a stale commNewColor from indexing outside GuildPalette. The picked
            // colour tints both the title and the emblem preview.
            Color pick = GuildPalette[Mathf.Clamp(commNewColor, 0, GuildPalette.Length - 1)];
            Gui.Text(new Rect(create.x + 20, create.y + 12, create.width - 40, 26), "Criar uma comunidade", PEmber,
                Color.Lerp(pick, Color.white, 0.35f), TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(create.x + 20, create.y + 38, create.width - 40, 20),
                "Sem limite de membros  •  fórum com tópicos e chat ao vivo  •  grátis", PHay, Gui.GlassSub, TextAnchor.UpperLeft);
            float fy = create.y + 68;
            Gui.Text(new Rect(create.x + 20, fy + 10, 70, 22), "Nome", 14, Gui.GlassSub);
            // The control name "CommName" lets focus be looked up by name. The 24 passed here
            // matches the upper bound quoted in the hint at the bottom of the panel.
            commNewName = Gui.Field(new Rect(create.x + 82, fy, 290, 40), commNewName, 24, false, "CommName");
            Gui.Text(new Rect(create.x + 392, fy + 10, 90, 22), "Descrição", 14, Gui.GlassSub);
            commNewDesc = Gui.Field(new Rect(create.x + 478, fy, create.width - 498, 40), commNewDesc, CommDescMaxC, false, "CommDesc");
            float sy = create.y + 122;
            Gui.Text(new Rect(create.x + 20, sy + 10, 60, 22), "Cor", 14, Gui.GlassSub);
            // Swatches sit 33 px apart and are 28 px wide. An invisible button over each one
            // selects its index, and the selected swatch gets a white frame 3 px outside it.
            for (int i = 0; i < GuildPalette.Length; i++)
            {
                var swatch = new Rect(create.x + 82 + i * 33, sy + 6, 28, 28);
                Gui.RoundRect(swatch, GuildPalette[i], 5);
                if (commNewColor == i) Gui.RoundFrame(new Rect(swatch.x - 3, swatch.y - 3, swatch.width + 6, swatch.height + 6), Color.white, 2, 7);
                if (GUI.Button(swatch, GUIContent.none, GUIStyle.none)) commNewColor = i;
            }
            // The emblem picker starts 18 px after the last swatch, so it moves with the palette
            // length. Eight colours put it at x + 82 + 264 + 18 = x + 364.
            float emblemX = create.x + 82 + GuildPalette.Length * 33 + 18;
            Gui.Text(new Rect(emblemX, sy + 10, 80, 22), "Emblema", 14, Gui.GlassSub);
            // Adding Length − 1 before the modulo steps backwards without going negative. With 6
            // emblems, index 0 becomes (0 + 5) % 6 = 5.
            if (Gui.Button(new Rect(emblemX + 76, sy + 2, 30, 36), "‹", Gui.PanelLight, PEmber))
                commNewEmblem = (commNewEmblem + EmblemNames.Length - 1) % EmblemNames.Length;
            DrawEmblem(new Rect(emblemX + 112, sy, 40, 40), commNewEmblem, pick, CommBack(pick));
            if (Gui.Button(new Rect(emblemX + 158, sy + 2, 30, 36), "›", Gui.PanelLight, PEmber))
                commNewEmblem = (commNewEmblem + 1) % EmblemNames.Length;
            // The button is drawn on every pass, but the !commCreating check after it means clicks
            // while a creation is pending do nothing.
            if (Gui.Button(new Rect(create.xMax - 190, sy, 170, 42), commCreating ? "Criando..." : "Criar", Gui.Accent, PEmber) && !commCreating)
                CreateCommunity();
            Gui.TextFit(new Rect(create.x + 20, create.y + 170, create.width - 40, 18),
                "Nome de 3 a 24 letras  •  cada jogador pode ser dono de até 5 comunidades", 12, Gui.GlassHint);

            // --- Lista ---
            var list = new Rect(b.x, create.yMax + 16, b.width, b.yMax - create.yMax - 16);
            Gui.MenuSection(new Rect(list.x, list.y, list.width, 20), "Comunidades");
            float ly = list.y + 28;
            // The text from before the field is kept so an edit can be detected and stamped into
            // commSearchEditAt, which drives the debounce at the top.
            string before = commSearch;
            commSearch = Gui.Field(new Rect(list.x, ly, 330, 40), commSearch, 24, false, "CommSearch");
            if (commSearch != before) commSearchEditAt = Time.unscaledTime;
            // The placeholder shows only when the box is empty and the search field does not hold
            // focus, so it disappears as soon as the user clicks in.
            if (string.IsNullOrEmpty(commSearch) && GUI.GetNameOfFocusedControl() != "CommSearch")
                Gui.Text(new Rect(list.x + 14, ly + 9, 300, 22), "Procurar pelo nome...", 15, Gui.GlassHint);
            // Searching by button skips the 0.5 s debounce and also drops keyboard focus from the
            // field.
            if (Gui.Button(new Rect(list.x + 340, ly, 110, 40), "Buscar", Gui.PanelLight, 15))
            { commListPage = 0; RequestCommList(); GUIUtility.keyboardControl = 0; }
            // "Todas" acts only when switching away from "Minhas", and "Minhas" only when
            // switching away from "Todas". Each switch resets the page, marks the list unloaded
            // and clears it, so "Carregando..." shows until data arrives.
            if (Gui.Button(new Rect(list.x + 470, ly, 110, 40), "Todas", Gui.PanelLight, 15, !commListMine) && commListMine)
            { commListMine = false; commListPage = 0; commListLoaded = false; commList.Clear(); RequestCommList(); }
            if (Gui.Button(new Rect(list.x + 586, ly, 110, 40), "Minhas", Gui.PanelLight, 15, commListMine) && !commListMine)
            { commListMine = true; commListPage = 0; commListLoaded = false; commList.Clear(); RequestCommList(); }
            // The singular form is used only when the total is exactly 1, so 0 reads "0
            // comunidades".
            UText(new Rect(list.xMax - 180, ly, 180, 40), LocF(commListTotal == 1 ? "{0} comunidade" : "{0} comunidades", commListTotal), 14, Gui.GlassSub, TextAnchor.MiddleRight);

            // 46 px at the bottom are kept back for the pager only when there is more than one
            // page.
            var area = new Rect(list.x, ly + 52, list.width, list.yMax - ly - 52 - (commListPages > 1 ? 46 : 0));
            const float rowH = 66;
            // Content is at least as tall as the view. Ten rows need 10 × 66 = 660 px, and beyond
            // that the view scrolls.
            var content = new Rect(0, 0, area.width - 20, Mathf.Max(area.height, commList.Count * rowH));
            commListScroll = GUI.BeginScrollView(area, commListScroll, content);
            var ev = Event.current;
            // Loc.Suspend is saved before the rows and written back after them, so it leaves the
            // list in the same state it entered.
            bool keepLoc = Loc.Suspend;
            for (int i = 0; i < commList.Count; i++)
            {
                var c = commList[i];
                // Rows are 66 px apart and 58 px tall, which leaves an 8 px gap. The rightmost 250
                // px form the zone for the join and open buttons.
                var row = new Rect(0, i * rowH, content.width, rowH - 8);
                var join = new Rect(row.xMax - 250, row.y, 250, row.height);
                bool hover = row.Contains(ev.mousePosition);
                Gui.GlassRow(row, hover, c.member, 12);
                Color cc = RGB(c.color);
                DrawEmblem(new Rect(row.x + 10, row.y + 8, 42, 42), c.emblem, cc, CommBack(cc));
                UText(new Rect(row.x + 66, row.y + 6, row.width - 340, 24), c.name, PEmber, Color.Lerp(cc, Color.white, 0.45f), TextAnchor.UpperLeft, 1);
                // The description and its separator appear only when a description exists. Member
                // and topic counts pick their singular form at exactly 1.
                UText(new Rect(row.x + 66, row.y + 31, row.width - 340, 20),
                    (string.IsNullOrEmpty(c.desc) ? "" : c.desc + "  •  ")
                    + LocF(c.members == 1 ? "{0} membro" : "{0} membros", c.members) + "  •  "
                    + LocF(c.topics == 1 ? "{0} tópico" : "{0} tópicos", c.topics) + "  •  "
                    + LocF("dono: {0}", c.owner),
                    PHay, Gui.GlassSub);
                // The id is copied out so the calls below act on this row's community.
                int cid = c.id;
                if (Gui.Button(new Rect(join.x + 4, row.y + 10, 116, 38), "Abrir", Gui.PanelLight, 14)) OpenCommunity(cid);
                // Members get a red "Sair" that opens a confirmation first. Non-members get
                // "Entrar", which calls CommJoin right away with true.
                if (c.member)
                {
                    if (Gui.Button(new Rect(join.x + 128, row.y + 10, 116, 38), "Sair", new Color(0.3f, 0.12f, 0.12f, 0.95f), 14))
                        ConfirmCommLeave(cid, c.name);
                }
                else if (Gui.Button(new Rect(join.x + 128, row.y + 10, 116, 38), "Entrar", Color.Lerp(CommCol, Color.black, 0.4f), 14))
                    CommJoin(cid, true);
                // A left click anywhere in the row outside the button zone opens the community.
                // ev.Use consumes the event so no later control reacts to the same click.
                if (hover && !join.Contains(ev.mousePosition) && ev.type == EventType.MouseDown && ev.button == 0)
                { ev.Use(); OpenCommunity(cid); }
            }
            Loc.Suspend = keepLoc;
            // The empty-state text is chosen in order: "loading" while unloaded, "no memberships"
            // in Minhas mode, "none found" when the last sent search is non-blank, and otherwise
            // an invitation to create one.
            if (commList.Count == 0)
                Gui.Text(new Rect(0, 16, content.width, 26),
                    !commListLoaded ? "Carregando..." : commListMine ? "Você ainda não entrou em nenhuma comunidade."
                        : (commSearchSent ?? "").Trim().Length > 0 ? "Nenhuma comunidade encontrada." : "Nenhuma comunidade ainda. Que tal criar a primeira?",
                    15, Gui.GlassHint, TextAnchor.UpperCenter);
            GUI.EndScrollView();
            // The pager's step is clamped to 0…pages − 1, so going back from page 0 stays on 0.
            // The scroll resets to the top before the new page is requested.
            if (commListPages > 1)
            {
                int dir = CommPager(new Rect(list.x, list.yMax - 38, list.width, 36), commListPage, commListPages);
                if (dir != 0)
                { commListPage = Mathf.Clamp(commListPage + dir, 0, commListPages - 1); commListScroll = Vector2.zero; RequestCommList(); }
            }
        }

        /// <summary>Confirma a saída — a gente não sai por um clique torto na lista.</summary>
        void ConfirmCommLeave(int id, string name)
        {
            // Nothing is sent until "Sair" is chosen. The dialog text covers ownership transfer
            // and deletion of the last member's community.
            dialog = new Dialog
            {
                title = "Sair da comunidade?", color = new Color(1f, 0.5f, 0.45f),
                text = "Você deixa de receber o chat e não pode mais postar.\n"
                     + "Se você for o dono, a comunidade passa para outro membro; se for o último, ela é apagada.",
            };
            // The dialog is cleared before CommJoin(id, false), so the leave request runs with no
            // dialog open.
            dialog.Add("Sair", () => { dialog = null; CommJoin(id, false); });
            dialog.Add("Cancelar", Close);
        }

        /// <summary>Cabeçalho da comunidade aberta: faixa, emblema, nome, dono, membros, entrar/sair.</summary>
        void DrawCommHeader(Rect b, string back, System.Action onBack)
        {
            // Reads commCur without a null check, so callers must only draw the header while a
            // community is open.
            var c = commCur; Color cc = RGB(c.color);
            // The caller's back action runs first, and keyboard focus is dropped afterwards.
            if (Gui.Button(new Rect(b.x, b.y + 10, 120, 40), back, Gui.PanelLight, 15)) { onBack(); GUIUtility.keyboardControl = 0; }
            DrawEmblem(new Rect(b.x + 134, b.y, 60, 60), c.emblem, cc, CommBack(cc));
            UText(new Rect(b.x + 208, b.y + 2, b.width - 400, 32), c.name, 26, Color.Lerp(cc, Color.white, 0.4f), TextAnchor.UpperLeft, 1);
            UText(new Rect(b.x + 210, b.y + 36, b.width - 400, 22),
                LocF("Dono: {0}", c.owner) + "  •  " + LocF(c.members == 1 ? "{0} membro" : "{0} membros", c.members)
                + " " + LocF("({0} online)", c.online) + "  •  " + LocF(c.topics == 1 ? "{0} tópico" : "{0} tópicos", c.topics),
                14, Gui.GlassSub);
            int cid = c.id;
            // The button reflects c.isMember. Leaving goes through the confirmation dialog, while
            // joining calls CommJoin directly.
            if (c.isMember)
            {
                if (Gui.Button(new Rect(b.xMax - 160, b.y + 10, 160, 40), "Sair", new Color(0.3f, 0.12f, 0.12f, 0.95f), 15))
                { ConfirmCommLeave(cid, c.name); return; }
            }
            else if (Gui.Button(new Rect(b.xMax - 160, b.y + 10, 160, 40), "Entrar", Color.Lerp(CommCol, Color.black, 0.4f), 15))
                CommJoin(cid, true);
        }

        /// <summary>A comunidade aberta: descrição, fórum de tópicos do lado esquerdo, chat ao vivo do lado direito.</summary>
        void DrawCommunityHome(Rect b)
        {
            // c is captured before the header is drawn because the back action sets commCur to
            // null. The check right after the header stops drawing once that has happened.
            var c = commCur;
            DrawCommHeader(b, "‹ Voltar", () => { commView = 0; commCur = null; commListLoaded = false; RequestCommList(); });
            if (commCur == null) return;
            float y0 = b.y + 70;
            if (!string.IsNullOrEmpty(c.desc))
            {
                // The user's description is drawn with Loc.Suspend set to true and then restored.
                // Its height is capped at 44 px, plus an 8 px gap.
                bool keep = Loc.Suspend; Loc.Suspend = true;
                float h = Gui.Para(new Rect(b.x, y0, b.width - 10, 44), c.desc, 15, new Color(1f, 1f, 1f, 0.78f));
                Loc.Suspend = keep;
                y0 += Mathf.Min(h, 44) + 8;
            }
            y0 += 6;
            // The chat column takes the width CpFieldR, and the forum gets the remaining width
            // minus a 20 px gap.
            float chatW = CpFieldR;
            var forum = new Rect(b.x, y0, b.width - chatW - 20, b.yMax - y0);
            var chat = new Rect(forum.xMax + 20, y0, chatW, b.yMax - y0);
            Gui.MenuSection(new Rect(forum.x, forum.y + 8, forum.width - 180, 20), "Fórum");
            // Only members can start a topic. Switching commView to 3 also clears the new-topic
            // drafts and the picker.
            if (c.isMember && Gui.Button(new Rect(forum.xMax - 170, forum.y, 170, 36), "+ Novo tópico", Gui.Accent, 15))
            { commView = 3; commTopicNewTitle = ""; commTopicNewText = ""; commPicker = false; GUIUtility.keyboardControl = 0; }
            // 44 px are kept back for the topic pager when there is more than one page.
            var tarea = new Rect(forum.x, forum.y + 46, forum.width, forum.height - 46 - (commTopicPages > 1 ? 44 : 0));
            const float tRowH = 58;
            var tcontent = new Rect(0, 0, tarea.width - 20, Mathf.Max(tarea.height, commTopics.Count * tRowH));
            commTopicScroll = GUI.BeginScrollView(tarea, commTopicScroll, tcontent);
            var ev = Event.current;
            for (int i = 0; i < commTopics.Count; i++)
            {
                var t = commTopics[i];
                var row = new Rect(0, i * tRowH, tcontent.width, tRowH - 6);
                bool hover = row.Contains(ev.mousePosition);
                Gui.GlassRow(row, hover, t.pinned, 12);
                // Owners get a 176 px strip on the right for pin and delete. For everyone else,
                // mods is 0 and mr has zero width.
                float mods = c.isOwner ? 176f : 0f;                      // fixar + apagar, só para o dono
                var mr = new Rect(row.xMax - mods, row.y, mods, row.height);
                float txt = row.x + 14;
                // A pinned topic gets a star, which pushes the title 22 px to the right.
                if (t.pinned)
                {
                    MapIcons.Glyph(new Rect(txt, row.y + 9, 16, 16), "star", Gui.Accent);
                    txt += 22;
                }
                // The title's width subtracts the star offset, the moderation strip and 70 px
                // reserved for the reply count.
                UText(new Rect(txt, row.y + 5, row.width - (txt - row.x) - mods - 70, 24), t.title, 16, Color.white, TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(row.xMax - mods - 70, row.y + 5, 60, 24), t.replies.ToString(), 15, Gui.GlassSub, TextAnchor.UpperRight);
                // The "last reply by" part is added only when there is at least one reply.
                UText(new Rect(row.x + 14, row.y + 29, row.width - 28 - mods, 20),
                    LocF("por {0}", t.author) + "  •  " + CommDate(t.created) + "  •  "
                    + LocF(t.replies == 1 ? "{0} resposta" : "{0} respostas", t.replies)
                    + (t.replies > 0 ? "  •  " + LocF("última de {0}", t.lastBy) + " " + CommDate(t.last) : ""),
                    12, Gui.GlassSub);
                int tid = t.id, cid = c.id;
                if (c.isOwner)
                {
                    // Sends message 111 with the community id and the topic id. Unlike on the
                    // topic page, no local pinned flag is flipped here.
                    if (Gui.Button(new Rect(mr.x, row.y + 9, 84, 34), t.pinned ? "Soltar" : "Fixar", Gui.PanelLight, 13))
                        WorldNet.I.SendSocial(111, w => { w.Write(cid); w.Write(tid); });
                    if (Gui.Button(new Rect(mr.x + 90, row.y + 9, 80, 34), "Apagar", new Color(0.3f, 0.12f, 0.12f, 0.95f), 13))
                        ConfirmDelTopic(cid, tid, t.title);
                }
                // When mods is 0, the short-circuit skips the mr test. Owners open the topic only
                // by clicking outside the moderation strip.
                if (hover && (mods <= 0 || !mr.Contains(ev.mousePosition)))
                    if (ev.type == EventType.MouseDown && ev.button == 0)
                    {
                        ev.Use();
                        // Clears the old posts and resets to page 0 before storing the new topic's
                        // id and title, so the previous topic's posts never show under the new
                        // title.
                        commPosts.Clear(); commPostPage = 0; commTopicId = tid; commTopicTitle = t.title;
                        commReplyText = ""; commPicker = false;
                        RequestCommPosts(cid, tid, 0);
                    }
            }
            // The empty text tells non-members that they must join before opening a topic.
            if (commTopics.Count == 0)
                Gui.Text(new Rect(0, 16, tcontent.width, 26),
                    c.isMember ? "Nenhum tópico ainda. Abra o primeiro!" : "Nenhum tópico ainda. Entre na comunidade para abrir o primeiro.",
                    15, Gui.GlassHint, TextAnchor.UpperCenter);
            GUI.EndScrollView();
            if (commTopicPages > 1)
            {
                int dir = CommPager(new Rect(forum.x, forum.yMax - 38, forum.width, 36), commTopicPage, commTopicPages);
                // The clamped target page goes straight to RequestCommTopics; commTopicPage is not
                // changed here.
                if (dir != 0) { commTopicScroll = Vector2.zero; RequestCommTopics(c.id, Mathf.Clamp(commTopicPage + dir, 0, commTopicPages - 1)); }
            }
            // The chat is drawn after EndScrollView, so it sits in page coordinates beside the
            // forum.
            DrawCommChat(chat, c);
        }

        /// <summary>Confirma apagar tópico.</summary>
        void ConfirmDelTopic(int cid, int tid, string title)
        {
            // Nothing is sent until "Apagar" is chosen.
            dialog = new Dialog
            {
                title = "Apagar o tópico?", color = new Color(1f, 0.5f, 0.45f),
                text = "O tópico e todas as respostas somem para sempre.",
            };
            dialog.Add("Apagar", () =>
            {
                dialog = null;
                // Sends message 109 with the community id and the topic id.
                WorldNet.I.SendSocial(109, w => { w.Write(cid); w.Write(tid); });
                if (commView == 2) commView = 1;   // apagou o que estava aberto → volta pra lista
                // Resets commOpeningTopic so a pending open of the deleted topic is not carried
                // on.
                commOpeningTopic = false;
            });
            dialog.Add("Cancelar", Close);
        }

        /// <summary>O painel de chat ao vivo, à direita da página da comunidade.</summary>
        void DrawCommChat(Rect r, CommCurrent c)
        {
            // Live chat panel: header, the toggle for the main chat, a bottom-aligned log and, for
            // members only, an input row.
            Gui.GlassInset(r, 14f);
            MapIcons.Glyph(new Rect(r.x + 14, r.y + 14, 20, 20), "chat", Color.Lerp(RGB(c.color), Color.white, 0.3f));
            Gui.Text(new Rect(r.x + 42, r.y + 12, r.width - 60, 24), "Chat ao vivo", 16, Color.white, TextAnchor.UpperLeft, 1);
            int cid = c.id;
            // CommActive holds one community id, with 0 meaning none. The button either toggles
            // this community off or makes it the active one.
            bool active = CommActive == cid;
            if (c.isMember &&
                Gui.Button(new Rect(r.x + 12, r.y + 42, r.width - 24, 30),
                    active ? "● No chat principal (/c)" : "Mostrar no chat principal",
                    active ? Color.Lerp(CommCol, Color.black, 0.4f) : Gui.PanelLight, 13))
                CommActive = active ? 0 : cid;   // mostrar ou ocultar no chat principal
            var lines = CommLog(cid);
            var area = new Rect(r.x + 10, r.y + 82, r.width - 20, r.height - 82 - 58);
            var style = TalkStyle();
            float w = area.width - 18;
            // Two passes: every line is first measured so the total height is known for sizing and
            // bottom alignment, and then the lines are drawn.
            var heights = new float[lines.Count]; float total = 0;
            var frags = new string[lines.Count];
            for (int i = 0; i < lines.Count; i++) { frags[i] = TalkRich(lines[i]); heights[i] = style.CalcHeight(Gui.Tmp(frags[i]), w) + 4; total += heights[i]; }
            // When the line count changes, the scroll is set far past the end so the scroll view
            // clamps it to the bottom and shows the newest line.
            if (lines.Count != commChatSeen) { commChatSeen = lines.Count; commChatScroll.y = 99999; }
            var content = new Rect(0, 0, w, Mathf.Max(area.height, total));
            commChatScroll = GUI.BeginScrollView(area, commChatScroll, content);
            // With fewer lines than fit, drawing starts lower so messages hug the bottom. An area
            // of 300 px with a total of 120 px starts at 180.
            float cy = Mathf.Max(0, area.height - total);
            bool keepLoc = Loc.Suspend; Loc.Suspend = true;
            for (int i = 0; i < lines.Count; i++) { Gui.Crisp(new Rect(4, cy, w - 4, heights[i]), frags[i], style); cy += heights[i]; }
            Loc.Suspend = keepLoc;
            GUI.EndScrollView();
            if (lines.Count == 0) Gui.Text(new Rect(area.x, area.y + 10, area.width, 40), "Ninguém falou ainda.", 13, Gui.GlassHint, TextAnchor.UpperCenter);
            var field = new Rect(r.x + 10, r.yMax - 50, r.width - 104, 40);
            // Non-members see a hint and return before the input field and the Enter handling.
            if (!c.isMember) { Gui.TextFit(new Rect(r.x + 14, r.yMax - 44, r.width - 28, 30), "Entre na comunidade para conversar.", 13, Gui.GlassHint, TextAnchor.MiddleLeft); return; }
            var ev = Event.current;
            // Enter is checked before the field is drawn and only while "CommChat" has focus.
            // ev.Use keeps the field from also handling the key.
            if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)
                && GUI.GetNameOfFocusedControl() == "CommChat") { SendCommChat(cid); ev.Use(); }
            commChatText = Gui.Field(field, commChatText ?? "", CommChatMaxC, false, "CommChat");
            if (Gui.Button(new Rect(field.xMax + 8, field.y, 76, 40), "Enviar", Color.Lerp(CommCol, Color.black, 0.4f), 14))
                SendCommChat(cid);
        }

        /// <summary>Envia ao chat da comunidade o texto digitado e limpa o campo.</summary>
        void SendCommChat(int id)
        {
            // The field is cleared before the checks, so blank input or input typed while offline
            // is discarded as well.
            string t = (commChatText ?? "").Trim();   commChatText = "";
            if (t.Length == 0 || !WorldNet.Online) return;
            // Sends message 112 with the community id and the trimmed text.
            WorldNet.I.SendSocial(112, w => { w.Write(id); w.Write(t); });
        }

        /// <summary>O tópico aberto: a discussão plana com paginação e a caixa de resposta.</summary>
        void DrawCommunityTopic(Rect b)
        {
            // Reads commCur without a null check and takes the topic from commTopicId.
            var c = commCur; Color cc = RGB(c.color);
            int cid = c.id, tid = commTopicId;
            // Going back sets commView to 1, closes the picker, reloads the current topic page and
            // stops drawing for this pass.
            if (Gui.Button(new Rect(b.x, b.y + 4, 130, 40), "‹ Tópicos", Gui.PanelLight, 15))
            { commView = 1; commPicker = false; commOpeningTopic = false; GUIUtility.keyboardControl = 0; RequestCommTopics(cid, commTopicPage); return; }
            float tx = b.x + 146;
            if (commTopicPinned) { MapIcons.Glyph(new Rect(tx, b.y + 8, 20, 20), "star", Gui.Accent); tx += 26; }
            // Space is reserved on the right for the moderation buttons: 100 px for owners and 160
            // px when the topic can be deleted, so both together take 260.
            float mods = (c.isOwner ? 100f : 0) + (commTopicCanDel ? 160f : 0);
            UText(new Rect(tx, b.y, b.xMax - tx - mods - 10, 30), commTopicTitle, PObsidian, Color.white, TextAnchor.UpperLeft, 1);
            UText(new Rect(b.x + 146, b.y + 30, b.xMax - b.x - 156 - mods, 20),
                c.name + "  •  " + LocF("por {0}", commTopicAuthor) + "  •  " + LocF(commPostTotal == 1 ? "{0} post" : "{0} posts", commPostTotal),
                PHay, Color.Lerp(cc, Color.white, 0.5f));
            // Buttons are placed leftwards from the right edge: delete takes 150 px plus a 10 px
            // gap, then pin takes 90 px.
            float mx = b.xMax;
            if (commTopicCanDel)
            {
                mx -= 150;
                if (Gui.Button(new Rect(mx, b.y + 4, 150, 40), "Apagar tópico", new Color(0.3f, 0.12f, 0.12f, 0.95f), 14))
                    ConfirmDelTopic(cid, tid, commTopicTitle);
                mx -= 10;
            }
            if (c.isOwner)
            {
                mx -= 90;
                // Here the pinned flag is flipped locally right after message 111 is sent, so the
                // label changes straight away.
                if (Gui.Button(new Rect(mx, b.y + 4, 90, 40), commTopicPinned ? "Soltar" : "Fixar", Gui.PanelLight, 14))
                { WorldNet.I.SendSocial(111, w => { w.Write(cid); w.Write(tid); }); commTopicPinned = !commTopicPinned; }
            }
            // Members get a 186 px reply box and others a 60 px join strip. The pager takes 44 px
            // only when there is more than one page.
            float boxH = c.isMember ? 186 : 60, pgH = commPostPages > 1 ? 44 : 0;
            var area = new Rect(b.x, b.y + 60, b.width, b.height - 60 - boxH - pgH);
            // While the picker is open, it takes the place of the post list and returns the reply
            // text, limited to 1000.
            if (commPicker && c.isMember) commReplyText = CommItemPicker(area, commReplyText, 1000);
            else DrawCommPosts(area, cid, tid);
            if (pgH > 0)
            {
                int dir = CommPager(new Rect(b.x, area.yMax + 6, b.width, 34), commPostPage, commPostPages);
                // The clamped target page goes to RequestCommPosts; commPostPage is not changed
                // here.
                if (dir != 0) RequestCommPosts(cid, tid, Mathf.Clamp(commPostPage + dir, 0, commPostPages - 1));
            }
            var box = new Rect(b.x, b.yMax - boxH + 8, b.width, boxH - 8);
            // Non-members get a hint and a join button, and drawing stops before the reply
            // controls.
            if (!c.isMember)
            {
                Gui.TextFit(new Rect(box.x, box.y + 8, box.width - 200, 36), "Entre na comunidade para responder.", 15, Gui.GlassHint, TextAnchor.MiddleLeft);
                if (Gui.Button(new Rect(box.xMax - 180, box.y + 4, 180, 42), "Entrar", Color.Lerp(CommCol, Color.black, 0.4f), 15))
                    CommJoin(cid, true);
                return;
            }
            // The counter under the button shows the current length against the 1000 limit passed
            // to the text area.
            commReplyText = CommArea(new Rect(box.x, box.y, box.width - 170, 120), commReplyText, 1000, "CommReply");
            Gui.Text(new Rect(box.xMax - 160, box.y + 92, 160, 22),
                (commReplyText ?? "").Length + " / " + 1000, 12, Gui.GlassHint, TextAnchor.MiddleCenter);
            if (Gui.Button(new Rect(box.xMax - 160, box.y, 160, 50), "Responder", Gui.Accent, PCrystal))
            {
                // Only non-blank trimmed text is sent, as message 108 with community id, topic id
                // and text. commOpeningTopic and commScrollEnd are then set, and the draft and
                // picker are cleared.
                string t = (commReplyText ?? "").Trim();
                if (t.Length > 0)
                {
                    commOpeningTopic = true;
                    WorldNet.I.SendSocial(108, w => { w.Write(cid); w.Write(tid); w.Write(t); });
                    commReplyText = ""; commPicker = false; commScrollEnd = true;
                    GUIUtility.keyboardControl = 0;
                }
            }
            // The extras row sits 128 px below the box top, under the text area, and may rewrite
            // the reply text.
            commReplyText = CommExtras(new Rect(box.x, box.y + 128, box.width, 34), commReplyText, 1000);
        }
    };
}
