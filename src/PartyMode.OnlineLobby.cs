/*
 * Runs the online half of party mode, from the room browser to the lobby and the shared minigames.
 * The room grid is drawn from a list that PartyRoomSlots.Query refills every few seconds. Clicking
 * a cell opens the create modal or the password modal, or joins directly; the shared fields st,
 * createSlot, passAsk and netStatus decide which screen and which modal are drawn. In the lobby
 * the host edits the rules and starts the match, while guests mark themselves ready. For a shared
 * minigame, HostShared picks a format, the teams and a seed and emits them, StartShared unpacks
 * that event and starts MgRunner, and the onDone callback sets the flag that HostShared polls
 * before it pays out ranks and coins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
namespace SelvaNex {
    public partial class PartyMode : MonoBehaviour, IHallMode {
        /// <summary>
        /// Clears any pending modal. Setting roomsT to -999 makes the elapsed time exceed the
        /// 6-second interval, so the first DrawOnlineMenu call refreshes the list at once.
        /// </summary>
        void OpenOnline() {
            hallDriven = false; st = PSt.Online; netStatus = ""; passAsk = null; createSlot = -1; roomsT = -999f;
        }
        // Esc na tela de salas: fecha o que estiver aberto, se não, volta ao modo local
        void UpdateOnlineKeys() {
            // Nothing is closed while a network operation is running. Each press closes only one
            // layer: first the password prompt, then the create modal, and only then the whole
            // screen.
            if (!InputUtil.KeyDown(AVKey.Escape) || netBusy) return;
            if (passAsk != null) { passAsk = null; return; }
            if (createSlot >= 0) { createSlot = -1; return; }
            CancelQuick();
            st = PSt.Setup; netStatus = "";   //  volta para o modo local
        }
        /// <summary>
        /// roomsBusy keeps queries from overlapping. On failure the previous list is kept and only
        /// roomsErr is set. roomsT is stamped in finally, so the next automatic refresh waits 6
        /// seconds from completion, whether the query worked or not.
        /// </summary>
        async void RefreshRooms() {
            if (roomsBusy) return;
            roomsBusy = true; roomsErr = "";
            try { var list = await PartyRoomSlots.Query(RoomTag); rooms.Clear(); rooms.AddRange(list); }
            catch (Exception e) { Debug.LogWarning("[Festa] salas: " + e.Message); roomsErr = "Não foi possível carregar as salas."; }
            finally { roomsBusy = false; roomsT = Time.unscaledTime; }
        }
        /// <summary>
        /// The error test matches only on these leading words, so a new failure message must start
        /// with one of them to be shown in red rather than blue.
        /// </summary>
        bool StatusIsError {
            get {
                return netStatus.StartsWith("Não") || netStatus.StartsWith("Saia") || netStatus.StartsWith("A sala")
                    || netStatus.StartsWith("O anfitrião") || netStatus.StartsWith("Senha") || netStatus.StartsWith("Versão")
                    || netStatus.StartsWith("A partida") || netStatus.StartsWith("Digite") || netStatus.StartsWith("Todas");
            }
        }
        void DrawOnlineMenu() {
            if (!roomsBusy && Time.unscaledTime - roomsT > 6f) RefreshRooms();   //  a lista se atualiza sozinha
            float cx = Gui.W; bool modal = passAsk != null || createSlot >= 0;
            Gui.Rect(new Rect(0, 0, cx, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.72f));
            Gui.Text(new Rect(0, 26, cx, 60), DisplayName.ToUpperInvariant() + "  •  SALAS", 44, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, 86, cx, 26), "clique numa sala livre para criar, ou numa sala esperando para entrar", Gui.FontLabel, new Color(.75f, .92f, 1f, .8f), TextAnchor.MiddleCenter, 1);
            // 5 colunas × 6 linhas = 30 salas
            GUI.enabled = !modal && !netBusy;
            // Centres five columns, taking 248 per column and dropping the last 12-pixel gap. On a
            // 1920-wide screen, gx = (1920 - 1228) / 2 = 346.
            float gx = (cx - (248f * 5 - 12)) * 0.5f, gy = 128f;
            Vector2 mp = Event.current.mousePosition;
            for (int slot = 1; slot <= RoomSlots; slot++) {
                // Slots are 1-based for display and 0-based for layout. Slot 7 gives i = 6, which
                // is column 1, row 1.
                int i = slot - 1; int col = i % 5, row = i / 5;
                Rect r = new Rect(gx + col * (CxCell + 12), gy + row * (CyCell + 12), CxCell, CyCell);
                // A null result means the slot has no room, and the cell is offered for creation.
                PartyRoomSlots.Slot s = PartyRoomSlots.At(rooms, slot);
                // Hover is tied to GUI.enabled, so cells do not light up while a modal is open or
                // the network is busy.
                bool hov = r.Contains(mp) && GUI.enabled;
                string tag = s == null ? "Livre" : (s.playing ? "Em partida" : "Esperando");
                Color tagCol = s == null ? new Color(.50f, 1f, .60f) : (s.playing ? new Color(.70f, .70f, .75f) : new Color(1f, .85f, .40f));
                // Rooms already in a match get a faint fill and no hover highlight, which matches
                // the click handling below that ignores them.
                Gui.RoundRect(r, s != null && s.playing ? new Color(1, 1, 1, .03f) : new Color(1, 1, 1, hov ? .16f : .07f), 12);
                Gui.RoundFrame(r, new Color(tagCol.r, tagCol.g, tagCol.b, .5f), 1.2f, 12);
                Gui.Text(new Rect(r.x + 12, r.y + 8, CxCell - 24, 24), "Sala " + slot, Gui.FontBody, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(r.xMax - CxCell / 2f, r.y + 8, CxCell / 2f - 12, 24), tag, Gui.FontCaption, tagCol, TextAnchor.MiddleRight, 1);
                if (s != null) {
                    // The Loc.Suspend flag is raised only around the text taken from the room's
                    // fields and lowered right after.
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(r.x + 12, r.y + 36, CxCell - 24, 22), s.Field(0), Gui.FontSmall, Color.white, TextAnchor.MiddleLeft, 1);
                    Gui.TextFit(new Rect(r.x + 12, r.y + 58, CxCell - 120, 18), s.Field(1), Gui.FontMicro, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                    Loc.Suspend = false;
                    Gui.Text(new Rect(r.xMax - CxCell / 2f - 12, r.y + 58, CxCell / 2f - 12, 18), s.players + "/" + s.max + (s.locked ? "  •  senha" : ""), Gui.FontMicro, Gui.GlassSub, TextAnchor.MiddleRight, 0);
                    // A fifth field equal to "Q" marks a room that was opened through the quick
                    // queue.
                    Gui.Text(new Rect(r.x + 12, r.y + 76, CxCell - 24, 18), s.Field(3) + " rodadas" + (s.Field(4) == "Q" ? "  •  fila rápida" : ""), Gui.FontSmall - 1, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                } else {
                    Gui.Text(new Rect(r.x, r.y + 44, r.width, 28), "+ criar", Gui.FontCap, new Color(1, 1, 1, hov ? .9f : .4f), TextAnchor.MiddleCenter, 1);
                }
                // The transparent button is drawn after the cell's visuals and covers the whole
                // cell. The extra !modal check stops clicks from passing through to the grid
                // behind an open modal.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none) && !modal) {          //  por baixo da GUI: captura o clique
                    if (s == null) {
                        // Opening the create modal copies the current local setup values as
                        // defaults, so the room starts with the same totals, rounds and win rule.
                        createSlot = slot;
                        cTitle = "Festa de " + BravanixMode.LoadName();
                        cPass = ""; cTotal = setupTotal; cRounds = setupRounds; cWin = setupWin;
                    } else if (!s.playing && s.players < s.max) {
                        // This is reached only for a waiting room below capacity, so rooms in a
                        // match or full rooms do nothing when clicked. A locked room stores the
                        // slot in passAsk, which opens the password modal.
                        if (s.locked) { passAsk = s; passField = ""; } else NetJoin(s.id, "", "", s.Field(0));
                    }
                }
            }
            // The buttons sit under RowsMax rows whatever the number of occupied slots, so the row
            // of buttons does not move as rooms appear.
            float by = gy + RowsMax * (CyCell + 12) + 6;
            // While quickMode is on, the button only shows progress, and further clicks do not
            // queue again.
            if (Gui.MenuButton(new Rect(cx / 2 - 400f, by, 330f, 64f), quickMode ? "PROCURANDO..." : "FILA RÁPIDA", "play2", 4, Gui.FontTitle) && !quickMode) QuickQueue();
            if (Gui.Button(new Rect(cx / 2 - 54f, by + 6f, 150f, 52f), roomsBusy ? "..." : "Atualizar", Gui.PanelLight, Gui.FontCap, false) && !roomsBusy) RefreshRooms();
            //  entrar por código (salas fora do portal)
            Gui.Text(new Rect(cx / 2 + 112f, by - 2, 200f, 20), "entrar por código", Gui.FontMicro, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            // The code is uppercased on every frame, so whatever the player types is always held
            // in upper case.
            joinCodeField = Gui.Field(new Rect(cx / 2 + 112f, by + 18f, 170f, 42f), joinCodeField, 12, false, "ptyCode").ToUpperInvariant();
            // Joining by code passes an empty room id, and the trimmed code also serves as the
            // display title while joining.
            if (Gui.Button(new Rect(cx / 2 + 290f, by + 18f, 110f, 42f), "ENTRAR", Gui.PanelLight, Gui.FontSubtitle, false))
                NetJoin("", joinCodeField, "", joinCodeField.Trim());
            // Re-enables the GUI so the status line is never drawn dimmed by the busy or modal
            // state.
            GUI.enabled = true;
            // netStatus takes priority over roomsErr. When only roomsErr is shown, netStatus is
            // empty and the red colour is chosen.
            if (!string.IsNullOrEmpty(netStatus) || roomsErr.Length > 0)
                Gui.TextFit(new Rect(cx / 2 - 620, by + 74, 1240, 26), netStatus.Length > 0 ? netStatus : roomsErr, Gui.FontLabel, StatusIsError || netStatus.Length == 0 ? new Color(1f, .6f, .5f) : NetBlue, TextAnchor.MiddleCenter, 1);
            GUI.enabled = !modal && !netBusy;
            if (Gui.Button(new Rect(cx / 2f - 140f, Gui.H - 70f, 280f, 52f), "VOLTAR", Gui.PanelLight, Gui.FontSmall, false)) { CancelQuick(); st = PSt.Setup; netStatus = ""; }
            GUI.enabled = true;
            // Modals are drawn last so they sit on top of the grid. The create modal returns
            // early, so the password modal is never drawn in the same frame.
            if (createSlot >= 0) { DrawCreateModal(); return; }
            if (passAsk != null) DrawPassModal();
        }
        void DrawCreateModal() {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, .55f));
            Rect b = new Rect(Gui.W / 2 - 330, Gui.H / 2 - 290, 660, 580);
            Gui.GlassPanel(b, 22f);
            Gui.Text(new Rect(b.x, b.y + 18, b.width, 36), "CRIAR A SALA " + createSlot, 28, Gui.Accent, TextAnchor.MiddleCenter, 2);
            float sy = b.y + 70;
            Gui.Text(new Rect(b.x + 30, sy, 300, 22), "Nome da sala", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            cTitle = Gui.Field(new Rect(b.x + 30, sy + 24, b.width - 60, 46), cTitle, 28, false, "ptyTitle");
            sy += 84;
            Gui.Text(new Rect(b.x + 30, sy, 300, 22), "Senha (opcional)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            cPass = Gui.Field(new Rect(b.x + 30, sy + 24, b.width - 60, 46), cPass, ItTriple, true, "ptyPass");
            sy += 90;
            // The player total, bots included, is limited to the 2 to 8 range.
            cTotal = StepperRow(new Rect(b.x + 30, sy, b.width - 60, 50), "Jogadores (com bots)", cTotal, 2, 8);
            sy += 64; cRounds = RoundsRow(new Rect(b.x + 30, sy, b.width - 60, 50), cRounds);
            sy += 64; cWin = WinRow(new Rect(b.x + 30, sy, b.width - 60, 50), cWin);
            // createSlot is cleared before NetCreateRoom is called, so the modal closes on this
            // click whatever the creation call does next.
            if (Gui.MenuButton(new Rect(b.x + 30, b.yMax - 84f, 300f, 60f), "CRIAR", null, 4, 30)) {
                int slot = createSlot; createSlot = -1;     //  o slot escolhido na grade
                // cWin is an index into WinHeightOptions. It is clamped to the array bounds before
                // the height value is read and sent.
                NetCreateRoom(slot, cTitle, cPass, cTotal, cRounds, false, WinHeightOptions[Mathf.Clamp(cWin, 0, WinHeightOptions.Length - 1)]);
                return;
            }
            if (Gui.Button(new Rect(b.xMax - 330f, b.yMax - 82f, 300f, 56f), "Cancelar", Gui.PanelLight, 19, false)) createSlot = -1;
        }
        void DrawPassModal() {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, .55f));
            Rect b = new Rect(Gui.W / 2 - 300, Gui.H / 2 - 130, 600, 260);
            Gui.GlassPanel(b, 22f);
            Loc.Suspend = true;
            Gui.TextFit(new Rect(b.x + 30, b.y + 22, b.width - 60, 32), "Sala " + passAsk.slot + "  •  " + passAsk.Field(0), 30, Color.white, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = false;
            Gui.Text(new Rect(b.x, b.y + 58, b.width, 22), "Senha da sala", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
            passField = Gui.Field(new Rect(b.x + 60, b.y + 86, b.width - 120, 48), passField, ItTriple, true, "ptyJoinPass");
            // passAsk is copied to a local first, because it is nulled to close the modal before
            // NetJoin needs the room's id and title.
            if (Gui.MenuButton(new Rect(b.x + 40, b.yMax - 86f, 240f, 56f), "ENTRAR", null, 4, ItTriple)) { var s = passAsk; passAsk = null; NetJoin(s.id, "", passField, s.Field(0)); return; }
            if (Gui.Button(new Rect(b.xMax - 280f, b.yMax - 86f, 240f, 56f), "Cancelar", Gui.PanelLight, ItTriple, false)) passAsk = null;
        }
        void DrawJoining() {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, .80f));
            Loc.Suspend = true;
            Gui.OrnateTitle(Gui.W / 2f, Gui.H * TileTop, string.IsNullOrEmpty(roomTitle) ? DisplayName : roomTitle, 40, 200f);
            Loc.Suspend = false;
            float t = Time.unscaledTime;
            // Each dot's alpha is 0.35 + 0.65 * max(0, sin(5t - 0.8i)), so it stays between 0.35
            // and 1. Each dot trails the previous one by 0.8 radians, which makes the wave.
            for (int i = 0; i < 3; i++) {
                float alpha = 0.35f + 0.65f * Mathf.Max(0, Mathf.Sin(t * 5f - i * 0.8f));     //  três pontos acendendo em onda
                Gui.RoundRect(new Rect(Gui.W / 2 - 30 + i * 30, Gui.H * 0.5f, 12, 12), new Color(0.55f, 0.85f, 1f, alpha), 6f);
            }
            Gui.TextFit(new Rect(Gui.W / 2 - 500, Gui.H * 0.5f + 30, 1000, 26), string.IsNullOrEmpty(netStatus) ? "entrando na sala..." : netStatus, ItCage, new Color(1, 1, 1, .75f), TextAnchor.MiddleCenter, 1);
            if (hallDriven) return;      //  quem segura a tela é o anfitrião da Festa
            // Cancelling also clears rejoinSlot before leaving, so no automatic rejoin follows the
            // cancel.
            if (Gui.Button(new Rect(Gui.W / 2f - 140f, Gui.H * 0.5f + 90f, 280f, 56f), "CANCELAR", Gui.PanelLight, ItTriple, false)) { CancelQuick(); rejoinSlot = -1; NetLeaveToRooms(""); }
        }
        void DrawLobby() {
            float cx = Gui.W;
            Gui.Rect(new Rect(0, 0, cx, Gui.H), new Color(0.02f, 0.03f, 0.05f, .62f));
            Loc.Suspend = true;
            Gui.OrnateTitle(cx / 2f, 56f, "Sala " + roomSlot + "  •  " + (string.IsNullOrEmpty(roomTitle) ? DisplayName : roomTitle), 38, 220f);
            Loc.Suspend = false;
            // linha de status do lobby
            string status = NetHost ? "você é o anfitrião  •  código " + NetCode : "anfitrião: " + hostName;
            // A negative lobbyAutoLeft hides the countdown. A value of 4.2 is shown as 5 s.
            if (lobbyAutoLeft >= 0f) status += "  •  começa sozinha em " + Mathf.CeilToInt(lobbyAutoLeft) + " s";
            Gui.Text(new Rect(0, 92, cx, 24), status, ItHook, NetBlue, TextAnchor.MiddleCenter, 1);
            // painel da esquerda: quem está na sala
            Rect left = new Rect(cx / 2 - 660, 130, 430, 640);
            Gui.GlassPanel(left, 22f);
            Gui.Text(new Rect(left.x + 22, left.y + 14, 300, 28), "JOGADORES", ItTriple, Color.white, TextAnchor.MiddleLeft, 1);
            // Only mates with joined set are listed. They are sorted by joinOrder because the
            // mates dictionary gives no order.
            var joinedList = new List<PMate>();
            foreach (var m in mates.Values) if (m.joined) joinedList.Add(m);
            joinedList.Sort((a, b) => a.joinOrder.CompareTo(b.joinOrder));   //  ordem de entrada
            int row = 0;
            // The local player is always the first row. The host's row reads as ready without any
            // toggle.
            LobbyRow(new Rect(left.x + 16, left.y + 52, left.width - 32, 64), BravanixMode.LoadName() + "  (você)", NetHost ? "ANFITRIÃO" : (lobbyReady ? "pronto" : "escolhendo..."), NetHost || lobbyReady);
            row++;
            foreach (var m in joinedList) {
                // On a client, the mate with id 0 is shown as the host.
                bool hostRow = NetClient && m.id == 0;
                LobbyRow(new Rect(left.x + 16, left.y + 52 + row * 70, left.width - 32, 64), m.name, hostRow ? "ANFITRIÃO" : (m.ready ? "pronto" : "escolhendo..."), hostRow || m.ready);
                row++;
            }
            // The empty slots continue from the row after the people already listed and stop at
            // roomTotal, and never go past 8 rows.
            for (; row < roomTotal && row < 8; row++) {     //  as vagas: alguém entra, ou um bot joga
                Rect r = new Rect(left.x + 16, left.y + 52 + row * 70, left.width - 32, 64);
                Gui.RoundRect(r, new Color(1, 1, 1, .03f), 10);
                Gui.Text(r, "vaga  •  um bot joga se ninguém entrar", ItMeteor, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            }
            // painel do meio: regras e premiação
            Rect mid = new Rect(cx / 2 - 210, 130, 420, 330);
            Gui.GlassPanel(mid, 22f);
            Gui.Text(new Rect(mid.x + 22, mid.y + 14, 300, 28), "REGRAS", ItTriple, Color.white, TextAnchor.MiddleLeft, 1);
            if (NetHost) {
                int humans = JoinedCount() + 1;       //  eu (anfitrião) + quem já juntou
                int howMany0 = roomTotal, rr0 = roomRounds, ww0 = roomWin;
                // The lower bound is the number of humans present, with a floor of 2, so the host
                // cannot set fewer seats than people in the room. With 3 guests joined, the
                // minimum is 4.
                roomTotal = StepperRow(new Rect(mid.x + 22, mid.y + 60, mid.width - 44, 50), "Jogadores (com bots)", roomTotal, Mathf.Max(2, humans), 8);
                roomRounds = RoundsRow(new Rect(mid.x + 22, mid.y + 124, mid.width - 44, 50), roomRounds);
                // If roomWin is not one of the options, the selector falls back to the first
                // entry.
                int wi = Array.IndexOf(WinHeightOptions, roomWin); if (wi < 0) wi = 0;
                roomWin = WinHeightOptions[WinRow(new Rect(mid.x + 22, mid.y + 188, mid.width - 44, 50), wi)];
                // The rules are snapshotted before the controls run, so the lobby is sent only on
                // a frame where a value changed, not on every frame.
                if (howMany0 != roomTotal || rr0 != roomRounds || ww0 != roomWin) NetSendLobby();
            } else {
                Gui.Text(new Rect(mid.x + 22, mid.y + 64, mid.width - 44, 26), "Jogadores: " + roomTotal, ItCage, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(mid.x + 22, mid.y + 98, mid.width - 44, 26), "Rodadas: " + roomRounds, ItCage, Color.white, TextAnchor.MiddleLeft, 1);
                // A roomWin of 0 means there is no early win.
                Gui.Text(new Rect(mid.x + 22, mid.y + 132, mid.width - 44, 26), roomWin > 0 ? "Vitória antecipada: altura " + roomWin : "Vitória antecipada: não", ItCage, Color.white, TextAnchor.MiddleLeft, 1);
            }
            if (goal != null) Gui.Para(new Rect(mid.x + 22, mid.y + 250, mid.width - 44, 70), goal.Rule, 13, new Color(1f, .9f, .65f, .85f));
            // painel da direita: bate-papo da sala
            Rect right = new Rect(cx / 2 + 230, 130, 430, 640);
            Gui.GlassPanel(right, 22f);
            Gui.Text(new Rect(right.x + 22, right.y + 14, 300, 28), "BATE-PAPO", ItTriple, Color.white, TextAnchor.MiddleLeft, 1);
            Loc.Suspend = true;
            for (int i = 0; i < chat.Count; i++)
                Gui.TextFit(new Rect(right.x + 22, right.y + 56 + i * 30, right.width - 44, 26), chat[i], ItMeteor, new Color(1, 1, 1, .85f), TextAnchor.MiddleLeft, 0);
            Loc.Suspend = false;
            Event ev = Event.current;
            // The Enter test is read before the chat field is drawn, and only when that field has
            // focus.
            bool entrar = ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) && GUI.GetNameOfFocusedControl() == "ptyChat";
            chatField = Gui.Field(new Rect(right.x + 22, right.yMax - 70, right.width - 150, 48), chatField, 80, false, "ptyChat");
            // Blank or whitespace-only messages are not sent and stay in the field. The Enter
            // event is consumed only after a message has actually been sent.
            if (Gui.Button(new Rect(right.xMax - 118f, right.yMax - 70f, 96f, 48f), "Enviar", Gui.PanelLight, 15, false) || entrar) { if (chatField.Trim().Length > 0) { SendChat(chatField); chatField = ""; if (entrar) ev.Use(); } }
            //  botão de começar
            float byy = 490f;
            if (NetHost) {
                // Both counts start at 1 for the host. With two guests joined and one of them
                // ready, the button reads 2/3.
                int total = 1, ready = 1;
                foreach (var m in mates.Values) if (m.joined) { total++; if (m.ready) ready++; }
                if (Gui.MenuButton(new Rect(cx / 2 - 210, byy, 420f, 70f), "COMEÇAR  (" + ready + "/" + total + " prontos)", "play2", 4, 30)) {
                    Sfx.Play(Snd.Click, 0.7f, 1.2f);
                    // The method returns right after starting, so no more lobby controls are drawn
                    // on this frame.
                    HostStartGame();
                    return;
                }
            } else {
                // Each click flips the ready flag and sends it with NetSendPick, so the other
                // players see the change.
                if (Gui.MenuButton(new Rect(cx / 2 - 210, byy, 420f, 70f), lobbyReady ? "PRONTO!  (clique para desmarcar)" : "ESTOU PRONTO", null, lobbyReady ? 1 : 4, lobbyReady ? ItSteal : 30)) { lobbyReady = !lobbyReady; NetSendPick(); }
            }
            // The method returns after leaving, so nothing else in the lobby is drawn once the
            // room is left.
            if (Gui.Button(new Rect(cx / 2 - 160, byy + 90f, 320f, 54f), "SAIR DA SALA", Gui.PanelLight, ItSteal, false)) { NetLeaveToRooms(""); return; }
            if (!string.IsNullOrEmpty(netStatus)) Gui.TextFit(new Rect(cx / 2 - 210, byy + 160, 420, 50), netStatus, 15, StatusIsError ? new Color(1f, .6f, .5f) : NetBlue, TextAnchor.MiddleCenter, 1);
        }
        /// <summary>
        /// Draws one lobby row: the name on the left, and on the right a tag that is green when ok
        /// is true and faded white otherwise.
        /// </summary>
        void LobbyRow(Rect r, string name, string tag, bool ok) {
            Gui.RoundRect(r, new Color(1, 1, 1, .07f), 10);
            Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 14, r.y, r.width - 150, r.height), name, ItCage, Color.white, TextAnchor.MiddleLeft, 1);
            Loc.Suspend = false;
            Gui.Text(new Rect(r.xMax - 140, r.y, 128, r.height), tag, ItMeteor, ok ? new Color(.50f, 1f, .60f) : new Color(1, 1, 1, .5f), TextAnchor.MiddleRight, 1);
        }
        //  formatos possíveis pra um miniquiz desta rodada (o anfitrião sorteia um). vazio = nenhum
        List<int> SharedFormats(int gid) {
            // The list is empty when the game is disabled or there are fewer seats than the game
            // needs. Free-for-all wins outright when it fits. Otherwise, with 3 seats the format
            // is one against the rest, and with 4 or more it is two teams.
            var outp = new List<int>();
            if (!MgRegistry.Enabled(gid)) return outp;
            var e = MgRegistry.Get(gid);
            int seats = seatCount;
            if (seats < e.minPlayers) return outp;
            if (e.ffa && seats <= e.maxTeams) { outp.Add((int)MgFormat.FreeForAll); return outp; }
            if (e.teams && seats >= 3) outp.Add(seats >= 4 ? (int)MgFormat.Teams : (int)MgFormat.VsMany);
            return outp;
        }
        IEnumerator HostShared(int gid) {
            var opts = SharedFormats(gid);
            // Team bits are packed 2 per seat and are left at 0 for free-for-all.
            int format = opts.Count > 0 ? opts[rng.Next(opts.Count)] : (int)MgFormat.FreeForAll;   //  sem formato viável: sozinhos
            int packed = 0;
            if (format != (int)MgFormat.FreeForAll) {
                var ord = ShuffledOrder(seatCount);
                if (format == (int)MgFormat.VsMany) {
                    int soloSeat = ord[0];
                    // The default solo player is a random seat. When rng.Next(MgExtBase) falls
                    // below 55, the solo seat instead goes to the lowest-placed player.
                    if (rng.Next(MgExtBase) < 55) {                               //  às vezes: quem está em último joga sozinho
                        int best = int.MaxValue;
                        for (int i = 0; i < seatCount; i++) {
                            // The score is scaled by MgExtBase before the coins are added, so the
                            // score decides and the coins only break ties. With equal values, the
                            // lower seat keeps the solo spot.
                            int v = goal.ScoreOf(i) * MgExtBase + seats[i].coins;
                            if (v < best) { best = v; soloSeat = i; }
                        }
                    }
                    // The solo seat gets team 0 and every other seat gets team 1, each in 2 bits
                    // at position i * 2.
                    for (int i = 0; i < seatCount; i++) packed |= (i == soloSeat ? 0 : 1) << (i * 2);
                } else {
                    // Seats in the first half of the shuffled order get team 0. With 5 seats,
                    // ord[0] and ord[1] get team 0 and the other three get team 1, so team 0 is
                    // the smaller side when the count is odd.
                    for (int i = 0; i < seatCount; i++) packed |= (i >= seatCount / 2 ? 1 : 0) << (ord[i] * 2);
                }
            }
            // The seed is below 2^30 and is sent as two 15-bit halves. StartShared joins them back
            // with a | b << 15.
            int seed = rng.Next(1, 1 << 30);
            mgExtDone = false; mgExtResult = null;
            Emit(PbSize, gid, format, seed & 32767, (seed >> 15) & 32767, packed);
            float t = 0f;
            // The host waits at most 420 unscaled seconds for onDone. After that mgExtResult stays
            // null.
            while (!mgExtDone && t < 420f) { t += Time.unscaledDeltaTime; yield return null; }
            var res = mgExtResult;
            for (int i = 0; i < seatCount; i++) {
                // With no result, or no rank for a seat, that seat is counted last.
                int rank = res != null && res.playerRank != null && i < res.playerRank.Length ? res.playerRank[i] : seatCount - 1;
                int coins = SharedCoins(res, i);
                Emit(52, i, rank, coins);
                // Each seat's rank and coins are emitted, stored and given to goal one seat at a
                // time. A null result pays 0 coins.
                HostCoins(i, coins, true);           //  guarda o que ganhou pra ele
                goal.OnMinigameResult(i, rank);      //  pódio local e pontuação de todos, num lugar só
            }
            // The short waits give a pause before and after the end-of-minigame event.
            yield return new WaitForSeconds(0.4f);
            Emit(54);                                //  encerrou o miniquiz
            yield return new WaitForSeconds(0.6f);
        }
        //  moedas que um jogador leva do miniquiz selvagem, pelo formato e pelo lugar
        int SharedCoins(MgResult res, int idx) {
            // Returns 0 for a missing result or a seat with no rank.
            if (res == null || res.playerRank == null || idx < 0 || idx >= res.playerRank.Length) return 0;
            int rank = res.playerRank[idx];
            if ((MgFormat)res.format == MgFormat.FreeForAll) return RankCoins[Mathf.Clamp(rank, 0, RankCoins.Length - 1)];
            // em time o pagamento depende do tamanho do time
            int team = TeamOfSeat(idx);
            int myTeamSize = 0;
            for (int j = 0; j < seatCount; j++) if (TeamOfSeat(j) == team) myTeamSize++;
            // In a 2-against-3 match, each winner on the pair gets 8 and each winner on the trio
            // gets 6. A solo winner gets the whole ItMeteor amount.
            if (rank == 0) {
                if (myTeamSize > 1) return myTeamSize == 2 ? 8 : 6;   //  dupla ganha: cada um leva 8 (ou 6 no time maior)
                return ItMeteor;              //  sozinho: o prêmio inteiro
            }
            if (myTeamSize > 1) return 2;     //  time derrotado: cada um leva 2
            return 1;                          //  sozinho e derrotado: 1
        }
        /// <summary>
        /// In free-for-all each seat is its own team. Otherwise the team is the 2 bits at i * 2, so
        /// with packed = 4, seat 0 is team 0 and seat 1 is team 1.
        /// </summary>
        int TeamOfSeat(int i) { return mgExtFormat == (int)MgFormat.FreeForAll ? i : ((extPacked >> (i * 2)) & 3); }
        void StartShared(PEv e) {
            // This reverses HostShared's packing, with the seed rebuilt from its two 15-bit
            // halves.
            int gid = e.p, format = e.q, seed = (e.a & 32767) | ((e.b & 32767) << 15), packed = e.c;
            mgExt = true; mgExtGame = gid; mgExtFormat = format; extPacked = packed;
            mgExtDone = false; mgExtResult = null;
            mgId = -1;                                //  ninguém casa o miniquiz com um duelo
            st = PSt.MgPlay; askKind = 0; askSeat = -1; HideDice(); HideForkArrows(); overview = false;
            // The runner is given only free-for-all or Teams, with two teams, so one against the
            // rest runs as a two-team game with team 0 holding a single seat.
            var s = new MgSetup {
                game = gid, seed = seed, format = format == (int)MgFormat.FreeForAll ? MgFormat.FreeForAll : MgFormat.Teams, teams = format == (int)MgFormat.FreeForAll ? seatCount : 2,
                online = NetOn, host = IsHostSide, myId = NetOn ? myNetId : 0, party = true, durScale = 0.72f, externalPause = true,
                origin = new Vector3(0f, 0f, 700f)        //  palco vazio, bem longe da estrada do tabuleiro
            };
            // Only the host fills in the peer list, using the joined mates and skipping duplicate
            // ids.
            if (NetHost) foreach (var m in mates.Values) if (m.joined && !s.peers.Contains(m.id)) s.peers.Add(m.id);   //  convidados da sala
            int soloSeat = -1;
            for (int i = 0; i < seatCount; i++) {
                var si = seats[i]; int t = TeamOfSeat(i);
                // Bots are owned by the local player's id, or 0 offline. Humans keep the seat's
                // owner.
                s.players.Add(new MgPlayer { name = si.name, look = si.look, bot = si.bot,
                    owner = si.bot ? (NetOn ? myNetId : 0) : si.owner, team = t, color = SeatColors[i], skill = si.botSkill, ext = i });
                // In one against the rest, the single team-0 seat gives its name to the solo side.
                if (format == (int)MgFormat.VsMany && t == 0) soloSeat = i;
                if (si.pawn != null) si.pawn.SetVisible(false);   //  o peão some do tabuleiro enquanto joga
            }
            if (format == (int)MgFormat.FreeForAll) s.formatText = "TODOS CONTRA TODOS";
            else if (format == (int)MgFormat.VsMany) {
                s.formatText = "1 CONTRA " + (seatCount - 1);
                s.teamNames = new[] { soloSeat >= 0 ? seats[soloSeat].name : "Sozinho", "Os outros" };
                s.teamColors = new[] { VoxelFactory.Hex("ffd04a"), VoxelFactory.Hex("b07aff") };
            } else {
                // With 5 seats this reads "2 x 3", the same split that HostShared made.
                s.formatText = (seatCount / 2) + " x " + (seatCount - seatCount / 2);
                s.teamNames = new[] { "Time Azul", "Time Vermelho" };
            }
            // The reward text uses the same SharedCoins calculation as the payout, and no text is
            // shown when the amount is 0.
            s.reward = delegate (MgResult res, int idx) { int c = SharedCoins(res, idx); return c > 0 ? "+" + c + " moedas" : null; };
            // The callback only stores the result and raises the flag that HostShared polls.
            s.onDone = delegate (MgResult res) { mgExtResult = res; mgExtDone = true; };
            Sfx.Play(Snd.Gong, 0.6f);
            MgRunner.Ensure().Begin(s);
        }
        //  fecha o duelo externo e solta a pausa
        void EndDuelExt() {
            // The duelExt flag makes repeated calls harmless. The pause is released before a run
            // that is still going is aborted.
            if (!duelExt) return;
            duelExt = false;
            MgRunner.ExternalPause = false;
            if (MgRunner.I != null && MgRunner.I.Running) MgRunner.I.Abort();
        }
        void EndShared() {
            // Like EndDuelExt, this is guarded by its flag, and it also restores the board's
            // atmosphere and camera after the minigame.
            if (!mgExt) return;
            mgExt = false;
            MgRunner.ExternalPause = false;
            if (MgRunner.I != null && MgRunner.I.Running) MgRunner.I.Abort();
            ApplyAtmosphere();
            SetupCamera(true);
        }
        /// <summary>
        /// Offline or hall-driven matches use the chosen board theme when it is in the 0 to 5
        /// range. Otherwise the theme comes from the shared seed, so every peer picks the same one.
        /// </summary>
        int ThemeFor(int seed) {
            if ((!NetOn || hallDriven) && boardThemeOpt >= 0 && boardThemeOpt < 6) return boardThemeOpt;  // tabuleiro escolhido na sala de mapas vale na partida
            // Seed 100 gives 100 / 7 = 14, and 14 % 6 = 2. Seed -50 gives -7, then 7 % 6 = 1.
            // PreviewSeed always gives theme 0.
            return seed == PreviewSeed ? 0 : Mathf.Abs(seed / 7) % 6;     //  o seed manda (net): todos sorteiam o mesmo
        }
        static Music BoardMusic { get { return Music.Party; } }
    }
}
