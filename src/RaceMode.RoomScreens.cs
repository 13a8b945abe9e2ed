/*
 * Draws the race-mode room screens with immediate-mode GUI and handles the online room lifecycle
 * behind them. The create modal and the lobby edit shared room fields, such as slot, title,
 * password, max, track and bots, and those feed NetCreateRoom or the lobby broadcasts. Joining and
 * creating run as async void tasks guarded by netBusy, and after each await they check running and
 * st so that a room finished after the user left is closed again. The slot number of each room is
 * written into its service name by BuildRoomName and read back by ParseRoom. Fill and
 * CheckSlotCollision both settle slot clashes by the oldest stamp, so every client agrees on which
 * room owns a number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    public partial class RaceMode
    {
        // ------------------------ TELAS DA SALA ------------------------

        void DrawCreateModal()
        {
            // Dims the whole screen behind the modal with a 55% black overlay.
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.55f));
            var box = new Rect(Gui.W / 2f - 330f, Gui.H / 2f - 290f, 660f, 580f);
            Gui.GlassPanel(box, SlideCap);
            Gui.Text(new Rect(box.x, box.y + FinalCountdown, box.width, 34f), "CRIAR A SALA " + newSlot,
                26, Gui.Accent, TextAnchor.MiddleCenter, 2);
            float x = box.x + Gravity;
            float w = box.width - 72f;
            float y = box.y + 70f;
            Gui.Text(new Rect(x, y, 300f, SlideCap), "Nome da sala", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // The string ids passed to Gui.Field, such as "raceNewTitle", act as control names.
            // The lobby relies on this with "raceChat" to detect keyboard focus.
            newTitleField = Gui.Field(new Rect(x, y + 24f, w, 46f), newTitleField, 28, false, "raceNewTitle");
            y += 84f;
            Gui.Text(new Rect(x, y, 300f, SlideCap), "Senha (opcional)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            newPassField = Gui.Field(new Rect(x, y + 24f, w, 46f), newPassField, 20, true, "raceNewPass");
            y += 84f;
            Gui.Text(new Rect(x, y, 200f, SlideCap), "Jogadores", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            if (Gui.Button(new Rect(x, y + 24f, 46f, 46f), "-", Gui.PanelLight, 22, false))
                newMax = Mathf.Max(2, newMax - 1);
            Gui.Text(new Rect(x + 50f, y + 24f, 70f, 46f), newMax.ToString(), 24, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(x + 124f, y + 24f, 46f, 46f), "+", Gui.PanelLight, 22, false))
                newMax = Mathf.Min(8, newMax + 1);
            Gui.Text(new Rect(x + 220f, y, 300f, SlideCap), "Vagas vazias", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            if (Gui.Button(new Rect(x + 220f, y + 24f, w - 220f, 46f), newBots ? "robôs completam" : "sem robôs",
                newBots ? new Color(0.25f, 0.55f, 0.35f, 1f) : Gui.PanelLight, 17, false))
                newBots = !newBots;
            y += 84f;
            Gui.Text(new Rect(x, y, 300f, SlideCap), "Pista", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // t = -1 means a random track and 0..2 are real tracks. This gives four equal-width
            // buttons: with w = 588, each cell is 147 wide with an 8-pixel gap.
            for (int t = -1; t < 3; t++)
            {
                var r = new Rect(x + (t + 1) * (w / 4f), y + 24f, w / 4f - 8f, 50f);
                bool on = newTrack == t;
                if (Gui.Button(r, t < 0 ? "Aleatória" : TrackName(t), on ? Gui.Accent : Gui.PanelLight, 14, on))
                    newTrack = t;
            }
            // The button is still drawn while netBusy is set, but the trailing && !netBusy ignores
            // clicks, so a second create cannot start.
            if (Gui.MenuButton(new Rect(x, box.yMax - 90f, w * 0.6f, 60f),
                    netBusy ? "CRIANDO..." : "CRIAR SALA " + newSlot, null, 4, 22) && !netBusy)
            {
                // The slot is copied before newSlot is cleared because NetCreateRoom still needs
                // the chosen number. Returning right away stops the rest of the modal from drawing
                // this frame.
                int slot = newSlot;
                newSlot = -1;
                NetCreateRoom(slot, newTitleField, newPassField, newMax, newTrack, newBots, false);
                return;
            }
            if (Gui.Button(new Rect(x + w * 0.62f, box.yMax - 86f, w * 0.38f, 54f), "Cancelar", Gui.PanelLight, 18, false))
                newSlot = -1;
        }

        void DrawJoining()
        {
            // The full-screen overlay is drawn first, so the title, dots and cancel button sit on
            // top of it.
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.02f, 0.03f, NetRate, 0.85f));
            // Loc.Suspend is set only around text that comes from users, here the room title, and
            // is cleared straight after so the fixed labels are still handled normally.
            Loc.Suspend = true;
            Gui.OrnateTitle(Gui.W / 2f, Gui.H * 0.42f, string.IsNullOrEmpty(roomTitle) ? "Sala online" : roomTitle, 44, 200f, 1f);
            Loc.Suspend = false;
            float now = Time.unscaledTime;
            for (int i = 0; i < 3; i++)
            {
                // Each of the three dots lags the previous one by 0.8 rad of a 5 rad/s sine.
                // Negative sine values are clamped, so alpha runs from 0.35 up to 1.0: at sin = 1
                // it is 0.35 + 0.65 = 1.0.
                float alpha = 0.35f + 0.65f * Mathf.Max(0f, Mathf.Sin(now * 5f - i * 0.8f));
                Gui.RoundRect(new Rect(Gui.W / 2f - OrbSpeed + i * 22, Gui.H * 0.5f, ResultsWait, ResultsWait),
                    new Color(0.55f, 0.85f, 1f, alpha), 6f);
            }
            Gui.TextFit(new Rect(Gui.W / 2f - 500f, Gui.H * 0.5f + OrbSpeed, 1000f, 26f),
                string.IsNullOrEmpty(netStatus) ? "entrando na sala..." : netStatus, 17,
                new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(Gui.W / 2f - 140f, Gui.H * 0.5f + 90f, 280f, 56f), "CANCELAR", Gui.PanelLight, 20, false))
                CancelJoining();
        }

        void DrawLobby()
        {
            float sw = Gui.W;
            Gui.Rect(new Rect(0f, 0f, sw, Gui.H), new Color(0.02f, 0.03f, NetRate, 0.6f));
            Loc.Suspend = true;
            Gui.OrnateTitle(sw / 2f, 56f, "Sala " + roomSlot + "  •  " +
                (string.IsNullOrEmpty(roomTitle) ? "Corrida" : roomTitle), 40, 220f, 1f);
            Loc.Suspend = false;
            // On a client, hostName is whatever NetCreateRoomAsync or the lobby sync stored, and
            // only the host sees the join code.
            string sub = NetHost ? "você é o anfitrião  •  código " + NetCode : "anfitrião " + hostName;
            if (roomPass.Length > 0) sub += "  •  com senha";
            Gui.Text(new Rect(0f, 92f, sw, 24f), sub, 16, NetBlue, TextAnchor.MiddleCenter, 1);

            float left = sw / 2f - 650f;
            float top = 132f;

            // corredores
            var people = new Rect(left, top, 430f, 640f);
            Gui.GlassPanel(people, SlideCap);
            // The +1 counts the local player, who is never in mates. Free rows start at this
            // count.
            int count = JoinedCount() + 1;
            Gui.Text(new Rect(people.x + 20f, people.y + 14f, 300f, 28f), "CORREDORES", 20, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(people.xMax - 120f, people.y + 14f, 100f, 28f), count + "/" + roomMax, 18, NetBlue, TextAnchor.MiddleRight, 1);
            var joined = new List<Mate>();
            foreach (var m in mates.Values)
                if (m.joined) joined.Add(m);
            // Joined mates are sorted by their order value, so the list is stable across frames no
            // matter how the dictionary enumerates.
            joined.Sort((a, b) => a.order.CompareTo(b.order));
            float y = people.y + 52f;
            bool host = NetHost;
            // The local player's row is always first. On the host it is tagged HOST; otherwise it
            // shows the local ready state.
            LobbyRow(new Rect(people.x + ResultsWait, y, people.width - 24f, 66f), BravanixMode.LoadName(), selChar,
                host ? "HOST" : lobbyReady ? "pronto" : "escolhendo...", true, host);
            y += 70f;
            foreach (var m in joined)
            {
                // On a client, the mate with id 0 is the host, because the host sets myNetId = 0
                // when it creates the room.
                bool isHost = NetClient && m.id == 0;
                LobbyRow(new Rect(people.x + ResultsWait, y, people.width - 24f, 66f), m.name, m.ch,
                    isHost ? "HOST" : m.ready ? "pronto" : "escolhendo...", false, isHost);
                y += 70f;
            }
            // Pads the list up to roomMax with placeholder rows. With 3 people and roomMax 6, rows
            // 3..5 are drawn empty.
            for (int i = count; i < roomMax; i++)
            {
                var r = new Rect(people.x + ResultsWait, y, people.width - 24f, 66f);
                Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.03f), ResultsWait);
                Gui.Text(r, roomBots ? "vaga livre  •  robô" : "vaga livre", 14, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                y += 70f;
            }

            // personagem
            var pick = new Rect(people.xMax + OrbSpeed, top, 430f, 360f);
            Gui.GlassPanel(pick, SlideCap);
            Gui.Text(new Rect(pick.x + 20f, pick.y + 14f, 300f, 28f), "SEU PERSONAGEM", 20, Color.white, TextAnchor.MiddleLeft, 1);
            int chosen = CharGrid(new Rect(pick.x + FovKick, pick.y + 52f, pick.width - 32f, 290f), selChar);
            // CharGrid returns -1 when nothing was clicked, so re-clicking the current character
            // sends nothing.
            if (chosen >= 0 && chosen != selChar)
            {
                selChar = chosen;
                PlayerPrefs.SetInt(PrefChar, selChar);
                // The host broadcasts the whole lobby state, while a client only reports its own
                // pick and ready flag to the host.
                if (NetHost) NetSendLobby();
                else NetSendPick();
            }

            // pista
            var tracks = new Rect(pick.x, pick.yMax + 20f, 430f, 260f);
            Gui.GlassPanel(tracks, SlideCap);
            Gui.Text(new Rect(tracks.x + 20f, tracks.y + 14f, 380f, 28f),
                NetHost ? "PISTA  •  você escolhe" : "PISTA  •  o anfitrião escolhe", 18, Color.white, TextAnchor.MiddleLeft, 1);
            for (int t = -1; t < 3; t++)
            {
                var r = new Rect(tracks.x + FovKick, tracks.y + 52f + (t + 1) * 50, tracks.width - 32f, 44f);
                bool on = roomTrack == t;
                string label = t < 0 ? "Aleatória" : TrackName(t) + "  " + TrackStars(t);
                if (NetHost)
                {
                    // The host only reacts to clicking a track that isn't already selected. It
                    // then syncs the lobby and rewrites the service name, because the track is one
                    // of the fields encoded there.
                    if (Gui.Button(r, label, on ? Gui.Accent : Gui.PanelLight, 16, on) && !on)
                    {
                        roomTrack = t;
                        NetSendLobby();
                        UpdateRoomName();
                    }
                }
                else
                {
                    // Clients get a read-only view of the host's choice, with the selected track
                    // highlighted but not clickable.
                    Gui.RoundRect(r, on ? new Color(1f, 0.82f, 0.3f, 0.25f) : new Color(1f, 1f, 1f, 0.04f), 10f);
                    if (on) Gui.RoundFrame(r, Gui.Accent, 2f, 10f);
                    Gui.Text(r, label, 16, on ? Gui.Accent : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                }
            }

            // conversa
            var talk = new Rect(pick.xMax + OrbSpeed, top, 380f, 640f);
            Gui.GlassPanel(talk, SlideCap);
            Gui.Text(new Rect(talk.x + 20f, talk.y + 14f, 300f, 28f), "CONVERSA", 20, Color.white, TextAnchor.MiddleLeft, 1);
            Loc.Suspend = true;
            for (int i = 0; i < chat.Count; i++)
                Gui.TextFit(new Rect(talk.x + FinalCountdown, talk.y + 56f + i * SlotCount, talk.width - Gravity, 26f),
                    chat[i], 14, chat[i].StartsWith("• ") ? Gui.GlassSub : Color.white, TextAnchor.MiddleLeft, 0);
            Loc.Suspend = false;
            var ev = Event.current;
            // The Enter key is checked before the chat field is drawn, so this handler sees the
            // key first. ev.Use() then consumes it so the field does not process it again.
            if (ev.type == EventType.KeyDown &&
                (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) &&
                GUI.GetNameOfFocusedControl() == "raceChat")
            {
                NetSendChat(chatField);
                chatField = "";
                ev.Use();
            }
            Loc.Suspend = true;
            chatField = Gui.Field(new Rect(talk.x + FovKick, talk.yMax - 64f, talk.width - 120f, 46f), chatField, 80, false, "raceChat");
            Loc.Suspend = false;
            if (Gui.Button(new Rect(talk.xMax - 96f, talk.yMax - 64f, 80f, 46f), "Enviar", Gui.PanelLight, 15, false))
            {
                NetSendChat(chatField);
                chatField = "";
            }

            // rodapé
            float foot = top + 660f;
            // The host counts down to its own autoStartAt. A client extrapolates from the
            // remaining seconds (lobbyAutoIn) received at lobbyAutoAt. Either way, -1 means no
            // auto start.
            float autoIn = NetHost
                ? (autoStartAt > 0f ? autoStartAt - Time.unscaledTime : -1f)
                : (lobbyAutoIn >= 0f ? lobbyAutoIn - (Time.unscaledTime - lobbyAutoAt) : -1f);
            if (NetHost)
            {
                bool all = AllReady();
                if (Gui.Button(new Rect(left, foot, 560f, 64f), all ? "COMEÇAR A CORRIDA" : "ESPERANDO TODOS FICAREM PRONTOS",
                        all ? Gui.Accent : Gui.PanelLight, all ? 24 : 16, false) & all)
                {
                    Sfx.Play(Snd.Click, 0.7f, 1.2f, 0f);
                    // Returning after starting the race stops the rest of the lobby from drawing
                    // in the same frame in which the state changed.
                    HostStartRace(false);
                    return;
                }
            }
            else if (Gui.Button(new Rect(left, foot, 560f, 64f),
                         lobbyReady ? "ESTOU PRONTO  •  clique para desmarcar" : "ESTOU PRONTO",
                         lobbyReady ? new Color(0.25f, 0.6f, 0.3f, 1f) : Gui.Accent, lobbyReady ? 18 : 24, false))
            {
                Sfx.Play(Snd.Click, 0.7f, 1.2f, 0f);
                // Clicking toggles the ready state, and the new state is sent right away through
                // NetSendPick together with the current character.
                lobbyReady = !lobbyReady;
                NetSendPick();
            }
            // Ceiling of the clamped remaining time: 2.3 s left shows "3 s", and a slightly
            // negative value shows "0 s" until the start happens.
            if (autoIn >= 0f)
                Gui.Text(new Rect(left + 580f, foot, 400f, 64f),
                    "começa sozinha em " + Mathf.CeilToInt(Mathf.Max(0f, autoIn)) + " s", 18, Gui.Accent, TextAnchor.MiddleLeft, 1);
            if (Gui.Button(new Rect(left + 1300f - 260f, foot + 5f, 260f, 54f), "SAIR DA SALA", Gui.PanelLight, 18, false))
            {
                // Leaving returns immediately because the lobby state is gone after
                // NetLeaveToRooms.
                NetLeaveToRooms("");
                return;
            }
            if (!string.IsNullOrEmpty(netStatus))
                Gui.TextFit(new Rect(left, foot + 74f, 1300f, 24f), netStatus, 15,
                    StatusIsError ? new Color(1f, 0.6f, 0.5f) : NetBlue, TextAnchor.MiddleCenter, 1);
        }

        void LobbyRow(Rect r, string name, int ch, string tag, bool mine, bool host)
        {
            var def = CharDef(ch);
            // Your own row is tinted with your character's colour at 20% brightness and framed in
            // that colour. Other rows use a faint white fill.
            Gui.RoundRect(r, mine ? new Color(def.color.r * 0.2f, def.color.g * 0.2f, def.color.b * 0.2f, 0.9f)
                : new Color(1f, 1f, 1f, 0.06f), ResultsWait);
            if (mine) Gui.RoundFrame(r, new Color(def.color.r, def.color.g, def.color.b, 0.8f), 2f, ResultsWait);
            var face = new Rect(r.x + 8f, r.y + 8f, 50f, 50f);
            Gui.RoundRect(face, new Color(def.color.r * 0.35f, def.color.g * 0.35f, def.color.b * 0.35f, 0.95f), 25f);
            // The portrait may be null, and then only the coloured circle is drawn.
            Texture2D tex = HeadPortraits.Get(PortraitId(ch), def.Look, null);
            if (tex != null)
                GUI.DrawTexture(new Rect(face.x + 3f, face.y + 3f, face.width - 6f, face.height - 6f), tex, ScaleMode.ScaleToFit, true);
            Loc.Suspend = true;
            Gui.TextFit(new Rect(r.x + 70f, r.y + 8f, r.width - 190f, 26f), name, 17, Color.white, TextAnchor.MiddleLeft, 1);
            Loc.Suspend = false;
            Gui.TextFit(new Rect(r.x + 70f, r.y + Gravity, r.width - 190f, SlideCap),
                def.name + (mine ? "  •  (você)" : ""), 13, def.color, TextAnchor.MiddleLeft, 0);
            // The tag colour matches the literal "pronto" passed by DrawLobby, so both strings
            // must change together. The host tag is gold whatever its ready state.
            Color tagColor = host ? new Color(1f, 0.85f, 0.45f)
                : tag == "pronto" ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 1f, 1f, 0.5f);
            Gui.Text(new Rect(r.xMax - 120f, r.y, 110f, r.height), tag, 15, tagColor, TextAnchor.MiddleRight, 1);
        }

        // Grade de personagens em 3 colunas; devolve o clicado ou -1.
        int CharGrid(Rect area, int sel)
        {
            // Integer ceiling of CharCount / 3: 7 characters give (7 + 2) / 3 = 3 rows. Cell
            // height then shares area.height across the rows after subtracting the rows - 1 gaps.
            int rows = (CharCount + 3 - 1) / 3;
            float gap = ResultsWait;
            float cw = (area.width - gap * 2f) / 3f;
            float chh = (area.height - gap * (rows - 1)) / rows;
            int clicked = -1;
            Vector2 mouse = Event.current.mousePosition;
            for (int i = 0; i < CharCount; i++)
            {
                var def = CharDef(i);
                // i % 3 picks the column and i / 3 the row, so index 4 sits at column 1, row 1.
                var cell = new Rect(area.x + i % 3 * (cw + gap), area.y + i / 3 * (chh + gap), cw, chh);
                bool hover = cell.Contains(mouse);
                bool on = i == sel;
                if (on)
                    Gui.RoundRect(new Rect(cell.x - 4f, cell.y - 4f, cell.width + 8f, cell.height + 8f),
                        new Color(def.color.r, def.color.g, def.color.b, 0.22f + 0.08f * Mathf.Sin(Time.unscaledTime * 3f)), FovKick);
                Gui.RoundRect(cell, new Color(def.color.r * 0.16f + 0.04f, def.color.g * 0.16f + 0.04f,
                    def.color.b * 0.16f + 0.06f, 0.95f), 14f);
                Gui.RoundFrame(cell, new Color(def.color.r, def.color.g, def.color.b, on ? 1f : hover ? 0.8f : GoodLate),
                    on ? 3f : 1.5f, 14f);
                float size = Mathf.Min(cell.width - 24f, cell.height - 46f);
                var face = new Rect(cell.center.x - size / 2f, cell.y + 8f, size, size);
                Gui.RoundRect(face, new Color(def.color.r * 0.35f, def.color.g * 0.35f, def.color.b * 0.35f, 0.95f), size / 2f);
                Texture2D tex = HeadPortraits.Get(PortraitId(i), def.Look, null);
                if (tex != null)
                    GUI.DrawTexture(new Rect(face.x + 4f, face.y + 4f, face.width - 8f, face.height - 8f), tex, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(cell.x + 6f, cell.yMax - 34f, cell.width - ResultsWait, 28f), def.name, 14,
                    on ? Color.white : new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
                // An invisible GUI.Button laid over the whole cell catches the click. If several
                // cells were clicked, the last one wins, though one click only hits one cell.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none))
                {
                    Sfx.Play(Snd.Click, 0.6f, 1.1f, 0f);
                    clicked = i;
                }
            }
            return clicked;
        }

        // ------------------------ SALAS ------------------------

        // Segundos desde 1/1/2026 (UTC): decide qual sala é a mais antiga.
        static long StampNow()
        {
            // The elapsed seconds from a fixed UTC origin serve as the room's age stamp. A smaller
            // value is older and wins slot ties.
            return (long)(DateTime.UtcNow - new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static int ParseInt(string s, int def)
        {
            int v;
            // Returns def for empty or non-numeric input. ParseRoom passes 0 for the slot so that
            // bad names fall outside 1..SlotCount and are dropped.
            return int.TryParse(s, out v) ? v : def;
        }

        static long ParseLong(string s)
        {
            long v;
            // An unparsable stamp becomes long.MaxValue, so that room ranks as the newest and
            // never takes a slot from a room with a valid stamp.
            return long.TryParse(s, out v) ? v : long.MaxValue;
        }

        void NetCreateRoom(int slot, string title, string pass, int max, int track, bool bots,
            bool quick)
        {
            // Ignored while another network task runs or a session is already active. A running
            // Arena session blocks it with a message instead.
            if (netBusy || NetOn) return;
            if (NetSync.Online)
            {
                netStatus = "Saia da sala da Arena antes de abrir uma sala da corrida."; return;
            }
            NetCreateRoomAsync(slot, title, pass, max, track, bots, quick);
        }

        async void NetCreateRoomAsync(int slot, string title, string pass, int max, int track, bool bots,
            bool quick)
        {
            netBusy = true;
            try
            {
                // The "connecting" message only appears when services aren't ready yet, so warm
                // starts skip straight to the create status.
                if (!RoomService.Ready) netStatus = "Conectando aos serviços...";
                await RoomService.EnsureServices();
                nm = RoomService.EnsureManager();
                netStatus = migrating ? "Trocando de anfitrião…" : "Criando a sala...";
                hostName = RoomService.Clean(BravanixMode.LoadName(), 20);
                roomTitle = RoomService.Clean(string.IsNullOrWhiteSpace(title)
                    ? "Sala de " + hostName : title, 28);
                roomPass = (pass ?? "").Trim();
                // All settings are clamped here, whatever the caller passed: max 2..8, slot
                // 1..SlotCount, track -1..2.
                roomMax = Mathf.Clamp(max, 2, 8);
                roomSlot = Mathf.Clamp(slot, 1, SlotCount);
                roomTrack = Mathf.Clamp(track, -1, 2);
                roomBots = bots; roomQuick = quick;
                // The stamp is taken before the room name is built, since BuildRoomName encodes it
                // and other clients compare it to settle slot clashes.
                roomStamp = StampNow();
                var s = await RoomService.Create(BuildRoomName(false), roomMax);
                // If the player quit or moved on while Create was pending, the fresh session is
                // left and any listening manager is shut down instead of being kept.
                if (!running || (st != St.Online && st != St.Joining))
                {
                    RoomService.Leave(s, true, "[Corrida]");
                    if (nm != null && nm.IsListening) nm.Shutdown(false);
                    return;
                }
                session = s;
                netRole = NetRole.Host; myNetId = 0; mates.Clear();
                // The host is always id 0 and order 0 and counts as ready. During a host migration
                // the chat history is kept.
                inRace = false; lobbyReady = true; joinSeq = 0; myOrder = 0;
                if (!migrating) chat.Clear();
                NetHook();
                netStatus = "";
                st = St.Lobby;
                // Schedules a collision check 1.5 s after opening. Quick rooms also arm an auto
                // start OrbSpeed seconds from now.
                slotCheckAt = Time.unscaledTime + 1.5f;
                autoStartAt = quick ? Time.unscaledTime + OrbSpeed : -1f;
                AddChat("", migrating ? "Você agora é o anfitrião da Sala " + roomSlot
                    : "Sala " + roomSlot + " aberta  •  código " + NetCode);
                migrating = false; quickMode = false;
            }
            catch (Exception e)
            {
                NetFail("Não foi possível criar a sala", e);
                // A failed migration create stays in Joining and retries after 3 s. A failed quick
                // match falls back to the room list.
                if (migrating) { st = St.Joining; migrateNextT = Time.unscaledTime + 3f; netStatus = "Trocando de anfitrião…"; return; }
                if (quickMode) { quickMode = false; st = St.Online; return; } // sem sala aberta
                if (st == St.Joining) st = St.Online; // volta à lista para outra tentativa
            }
            finally { netBusy = false; }
        }

        // Entrar aceita o id da sessão (convite) ou o código da sala.
        void NetJoin(string sessionId, string code, string pass, string title)
        {
            if (netBusy || NetOn) return;
            if (NetSync.Online)
            {
                netStatus = "Saia da sala da Arena antes de entrar numa sala da corrida."; return;
            }
            // Codes are trimmed and upper-cased, and need at least 4 characters unless a session
            // id (an invite) is given.
            code = (code ?? "").Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(sessionId) && code.Length < 4)
            { netStatus = "Digite o código da sala."; return; }
            NetJoinAsync(sessionId, code, pass, title);
        }

        async void NetJoinAsync(string sessionId, string code, string pass, string title)
        {
            // st is set to Joining before the first await, which lets the check after Join tell
            // whether the player cancelled in the meantime.
            netBusy = true; st = St.Joining;
            roomTitle = string.IsNullOrEmpty(title) ? code : title;
            try
            {
                if (!RoomService.Ready) netStatus = "Conectando aos serviços...";
                await RoomService.EnsureServices();
                nm = RoomService.EnsureManager();
                if (!migrating) netStatus = "Entrando na sala...";
                var s = await RoomService.Join(sessionId, code);
                // Any state change during the await, for example through CancelJoining, makes the
                // joined session get left at once.
                if (!running || st != St.Joining)
                {
                    RoomService.Leave(s, false, "[Corrida]");
                    if (nm != null && nm.IsListening) nm.Shutdown(false);
                    return;
                }
                session = s;
                // helloSent and helloT are reset so the hello to the host is sent again for this
                // session. The password is kept in joinPass for that exchange.
                netRole = NetRole.Client; helloSent = false; helloT = 0f;
                joinPass = (pass ?? "").Trim();
                mates.Clear(); lobbyReady = false;
                if (!migrating) chat.Clear();
                NetHook();
                if (!migrating) netStatus = "Conectado! Esperando o host..."; // troca silenciosa
            }
            catch (Exception e)
            {
                NetFail("Não foi possível entrar na sala", e);
                // A failed migration join stays in Joining with migrating set, so a later attempt
                // can try again. Quick mode schedules the next room search 1 s later.
                if (migrating) { st = St.Joining; netStatus = "Trocando de anfitrião…"; return; } // o próximo tenta de novo
                if (quickMode) { st = St.Joining; quickNextT = Time.unscaledTime + 1f; netStatus = "Procurando outra sala..."; return; }
                if (st == St.Joining) st = St.Online; // volta para a lista
            }
            finally { netBusy = false; }
        }

        string BuildRoomName(bool racing)
        {
            // The field order here (slot, title, host, R/W, track, stamp, q/-) must match the
            // Field(0..6) indices in ParseRoom.
            return RoomService.BuildName(RoomTag, roomPass.Length > 0,
                roomSlot.ToString(), roomTitle, hostName,
                racing ? "R" : "W", roomTrack.ToString(),
                roomStamp.ToString(), roomQuick ? "q" : "-");
        }

        static SlotInfo ParseRoom(RoomService.Room ro)
        {
            // Rooms whose slot is missing or outside 1..SlotCount are discarded.
            int slot = ParseInt(ro.Field(0), 0);
            if (slot < 1 || slot > SlotCount) return null;
            return new SlotInfo
            {
                id = ro.id, slot = slot, title = ro.Field(1), owner = ro.Field(2),
                racing = ro.Field(3) == "R", track = Mathf.Clamp(ParseInt(ro.Field(4), -1), -1, 2),
                stamp = ParseLong(ro.Field(5)), quick = ro.Field(6) == "q",
                players = ro.players, max = ro.max, locked = ro.locked
            };
        }

        static bool Older(SlotInfo a, SlotInfo b)
        {
            // Ties on stamp are broken by the ordinal order of session ids, so every client
            // reaches the same answer.
            return a.stamp < b.stamp ||
                   (a.stamp == b.stamp && string.CompareOrdinal(a.id, b.id) < 0);
        }

        // Monta os slots: a sala mais ANTIGA fica com o número, igual para todos.
        static void Fill(SlotInfo[] into, List<RoomService.Room> list)
        {
            // Every slot is cleared first, so rooms that vanished since the last query disappear.
            for (int i = 0; i < into.Length; i++) into[i] = null;
            foreach (var ro in list)
            {
                var info = ParseRoom(ro);
                if (info == null) continue;
                var cur = into[info.slot - 1];
                // For each slot, only the oldest room survives. Two rooms claiming slot 3 with
                // stamps 100 and 90 leave the one with stamp 90.
                if (cur == null || Older(info, cur)) into[info.slot - 1] = info;
            }
        }

        async void RefreshRooms()
        {
            if (roomsBusy) return;
            roomsBusy = true; roomsErr = "";
            try
            {
                // The same query with RoomTag and 7 is used by CheckSlotCollision. roomsT records
                // the time of the last refresh, whether it succeeded or failed.
                var list = await RoomService.Query(RoomTag, 7);
                Fill(slots, list);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Corrida] lista de salas: " + e.Message);
                roomsErr = "Não foi possível carregar as salas.";
            }
            finally { roomsBusy = false; roomsT = Time.unscaledTime; }
        }

        // Regrava o nome de serviço da sala; pedidos que chegam durante a gravação
        // são juntados numa nova gravação logo em seguida.
        async void UpdateRoomName()
        {
            // Only the current host with a host session can rename the room.
            if (!NetHost || !(session is IHostSession hs)) return;
            // A call made during a save only marks the name dirty. The running loop then saves
            // again once, with the latest values.
            if (nameSaving) { nameDirty = true; return; }
            nameSaving = true;
            try
            {
                do
                {
                    nameDirty = false;
                    hs.Name = BuildRoomName(inRace);
                    await hs.SavePropertiesAsync();
                } while (nameDirty && NetHost && session == hs);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Corrida] nome da sala: " + e.Message);
            }
            finally { nameSaving = false; }
        }

        // Se uma sala mais antiga tem o mesmo número, esta passa para o próximo
        // número livre e avisa todos.
        async void CheckSlotCollision()
        {
            // slotChecking keeps only one check running at a time, and NetHost plus the session
            // are checked again after the query, since the room may have closed meanwhile.
            if (slotChecking || !NetHost || session == null) return;
            slotChecking = true;
            try
            {
                try
                {
                    var list = await RoomService.Query(RoomTag, 7);
                    if (!NetHost || session == null) return;
                    string me = session.Id;
                    var taken = new bool[SlotCount + 1];
                    bool clash = false;
                    foreach (var ro in list)
                    {
                        if (ro.id == me) continue;
                        var info = ParseRoom(ro);
                        if (info == null) continue;
                        taken[info.slot] = true;
                        // There is a clash only if another room with the same number is older by
                        // stamp, or has the same stamp and a lower id. The newer room always moves
                        // and the older one keeps its number.
                        if (info.slot == roomSlot &&
                            (info.stamp < roomStamp || (info.stamp == roomStamp &&
                             string.CompareOrdinal(info.id, me) < 0))) clash = true;
                    }
                    if (!clash) return;
                    int was = roomSlot, free = -1;
                    for (int n = 1; n <= SlotCount; n++)
                    {
                        // Looks for the next free slot after the current one and wraps around.
                        // With SlotCount 5 and was 4, the candidates are 5, 1, 2, 3, and then 4 is
                        // skipped.
                        int cand = (was - 1 + n) % SlotCount + 1;
                        if (!taken[cand] && cand != was) { free = cand; break; }
                    }
                    // If every other number is taken, the room keeps its clashing slot.
                    if (free < 0) return;
                    roomSlot = free;
                    UpdateRoomName();
                    string msg = "Sala " + was + " ocupada, você foi para a Sala " + free;
                    AddChat("", msg);
                    Toast(msg.ToUpperInvariant(), Gui.Accent, 3f);
                    // The notice goes out as a chat message with an empty sender, followed by a
                    // lobby sync so clients update the slot number.
                    NetSendAll(MChat, RoomService.Build(delegate (BinaryWriter w)
                    {
                        w.Write(""); w.Write(msg);
                    }), NetworkDelivery.ReliableFragmentedSequenced);
                    NetSendLobby();
                }
                catch (Exception e) { Debug.LogWarning("[Corrida] conferir número da sala: " + e.Message); }
            }
            finally { slotChecking = false; }
        }

        // O anfitrião caiu: o jogador mais antigo ainda na sala vira o próximo
        // anfitrião e os demais esperam para entrar na sala dele.
        void BeginMigration()
        {
            var name = BravanixMode.LoadName();
            int order = myOrder;
            bool me = true;
            // The successor is the joined mate with the lowest order, skipping the departed host
            // (id 0). Because the comparison is strict, a mate whose order equals myOrder doesn't
            // replace the local player.
            foreach (var k in mates)
            {
                var x = k.Value;
                if (!x.joined || x.id == 0) continue;
                if (x.order < order) { order = x.order; name = x.name; me = false; }
            }
            // The room settings are copied into the migrate fields before NetShutdown runs.
            migrateSlot = roomSlot; migrateTitle = roomTitle; migratePass = roomPass;
            migrateMax = roomMax; migrateTrack = roomTrack; migrateBots = roomBots; migrateQuick = roomQuick;
            migrateHost = RoomService.Clean(name, 20);
            migrateMe = me;
            NetShutdown(false, false);
            st = St.Joining; migrating = true;
            migrateUntil = Time.unscaledTime + OrbSpeed;
            // The elected host tries after 1.5 s and the others after 4 s, so the others reach the
            // room search later than the new host's first attempt.
            migrateNextT = Time.unscaledTime + (me ? 1.5f : 4f);
            netStatus = "Trocando de anfitrião…";
            roomTitle = migrateTitle;
        }
    }
}
