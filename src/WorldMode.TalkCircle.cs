/*
 * Runs a "talk circle": one player hosts a named conversation, nearby players press Y to join, and
 * the host relays every message to the members. The host state lives in talkHosting and
 * talkMembers, and the joined host's id lives in talkIn. ShareTalk announces the open flag, topic
 * and head count on a timer. OnTalkBroadcast stores those announcements in remoteTalks, and
 * UpdateTalk prunes them and picks the nearest one as the Y target. Joining, acceptance, messages,
 * leaving and closing travel as relay packets handled by OnTalkRelay, with the host as the only
 * hub. Setting talkNetT to 0 forces the next UpdateTalk to re-announce, and the Draw methods
 * render the tab, chat window and floating signs from the same fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// A player counts as in a talk either as its host or as a member, with talkIn holding the
        /// host's id; 0 means no circle joined.
        /// </summary>
        bool InTalk => talkHosting || talkIn != 0;
        /// <summary>
        /// UpdateTalk checks this so that pressing Y while typing a message does not join a circle.
        /// </summary>
        bool TalkTyping => InTalk && talkFocused && !BigPanel;

        /// <summary>
        /// Keeps the network side current: re-announces on a timer, notices a host or member that
        /// vanished from WorldNet.I.remotes, prunes stale announcements and chooses the circle Y
        /// would join.
        /// </summary>
        void UpdateTalk()
        {
            if (player == null) return;

            // o anfitrião SEMPRE publica a roda (inclusive quando a lista fica vazia), pra quem estava perto parar de ver
            if (WorldNet.Online && WorldNet.I != null && Time.unscaledTime > talkNetT)
            {
                // Players who are not hosting still publish, with open set to false, so a sign
                // they once showed is cleared for others.
                talkNetT = Time.unscaledTime + (talkHosting ? 5f : 20f);   // frequência: anfitrião 0,2 Hz • entrante 0,05 Hz
                ShareTalk();
            }
            // anfitrião que saiu encerrou
            if (talkIn != 0 && (WorldNet.I == null || !WorldNet.I.remotes.ContainsKey(talkIn)))
            {
                // A host missing from the remotes table is treated as having closed the circle.
                talkIn = 0;
                Toast("Roda de conversa", "a roda foi encerrada", TalkCol);
            }
            // anfitrião: tirar quem sumiu da roda
            if (talkHosting && WorldNet.I != null)
                for (int i = talkMembers.Count - 1; i >= 0; i--)
                    if (!WorldNet.I.remotes.ContainsKey(talkMembers[i]))
                    {
                        TalkLine("", RemoteNameOr(talkMembers[i]) + " saiu da roda");
                        // Walking the list from the end lets RemoveAt drop an entry without
                        // skipping the next one.
                        talkMembers.RemoveAt(i);
                        talkNetT = 0; // avisa a nova lista
                    }

            // a roda aberta mais perto, até 4,5 m, é a que o Y faz entrar
            nearTalk = 0;
            // Only a circle strictly nearer than the best so far wins; with circles at 3 m and 4 m
            // the 3 m one is chosen, and at 5 m none is.
            float bestD = 4.5f;
            // Ids are collected first and removed after the loop, because the dictionary cannot
            // change during the foreach.
            List<uint> gone = null;
            foreach (var kv in remoteTalks)
            {
                Fighter f = RemoteFighter(kv.Key);
                // An announcement is dropped when its fighter is gone or nothing was heard for
                // over 30 s, longer than either the 5 s or the 20 s publishing period.
                if (f == null || Time.unscaledTime - kv.Value.seen > 30f) { (gone ?? (gone = new List<uint>())).Add(kv.Key); continue; }
                // Closed circles and the circle already joined are never offered.
                if (!kv.Value.open || kv.Key == talkIn) continue;
                float d = Combat.Flat(player.transform.position - f.transform.position).magnitude;
                if (d < bestD) { bestD = d; nearTalk = kv.Key; }
            }
            if (gone != null) foreach (uint id in gone) remoteTalks.Remove(id);
            // Y joins only when no shop is nearby, input is not locked and the message field is
            // not being typed in.
            if (nearTalk != 0 && nearShop == 0 && !InputLocked && !TalkTyping && InputUtil.KeyDown(AVKey.Y))
                JoinTalk(nearTalk);
        }

        /// <summary>
        /// Falls back to a generic name when the id is not among the known remotes.
        /// </summary>
        string RemoteNameOr(uint id) => WorldNet.I != null && WorldNet.I.remotes.TryGetValue(id, out var r) ? r.name : "alguém";
        string MyName => !string.IsNullOrEmpty(Save.charName) ? Save.charName : "você";

        /// <summary>
        /// An empty who marks a system line, which TalkRich renders in grey italics and without a
        /// name.
        /// </summary>
        void TalkLine(string who, string text)
        {
            // The log keeps at most 60 lines by dropping the oldest.
            talkLog.Add(new KeyValuePair<string, string>(who, text));
            while (talkLog.Count > 60) talkLog.RemoveAt(0);
            // A very large scroll value puts the window at its bottom, so the newest line shows.
            talkScroll.y = 99999f;
        }

        /// <summary>
        /// Hosting and membership are exclusive, so any joined circle is left first; a blank topic
        /// becomes the default one.
        /// </summary>
        void OpenTalk(string topic)
        {
            if (talkIn != 0) LeaveTalk();
            talkHosting = true;
            talkTopic = string.IsNullOrWhiteSpace(topic) ? "Papo à toa" : topic.Trim();
            talkMembers.Clear(); talkLog.Clear(); talkMin = false;
            TalkLine("", "Roda aberta: \"" + talkTopic + "\". Quem chegar perto aperta Y para entrar.");
            // Forces an announcement on the next UpdateTalk, so the sign appears at once.
            talkNetT = 0;
            Sfx.Play(Snd.Click, 0.6f, 1.2f);
            Toast("Roda de conversa aberta", talkTopic, TalkCol);
        }
        /// <summary>
        /// Tells each member the circle ended (kind 84), then announces right away with open false,
        /// so bystanders stop showing the sign.
        /// </summary>
        void CloseTalk()
        {
            if (!talkHosting) return;
            foreach (uint id in talkMembers) WorldNet.I?.SendRelay(id, Pack(84));
            talkMembers.Clear(); talkHosting = false; talkNetT = 0;
            ShareTalk();
            Sfx.Play(Snd.Click, 0.6f, 0.8f);
        }
        /// <summary>
        /// Only sends a request carrying the player's name; talkIn is set later, when the host's
        /// acceptance (kind 81) arrives, so an unanswered request changes nothing.
        /// </summary>
        void JoinTalk(uint host)
        {
            if (talkHosting) CloseTalk();                    // entra numa de fora: a sua fecha
            // Asking the same host again keeps the current membership instead of leaving it.
            if (talkIn != 0 && talkIn != host) LeaveTalk();
            WorldNet.I?.SendRelay(host, Pack(80, w => w.Write(MyName)));
            Sfx.Play(Snd.Click, 0.5f, 1.2f);
        }
        void LeaveTalk()
        {
            if (talkIn == 0) return;
            WorldNet.I?.SendRelay(talkIn, Pack(83));
            // Clearing talkIn also makes DrawTalkWindow stop drawing the window.
            talkIn = 0; talkLog.Clear();
        }
        /// <summary>
        /// Trims the text, ignores it if empty and cuts it to 140 characters. The host logs it and
        /// forwards it under its own name. A member sends an empty name, and the host fills in the
        /// name WorldNet knows.
        /// </summary>
        void SendTalkMsg(string text)
        {
            text = (text ?? "").Trim();
            if (text.Length == 0) return;
            if (text.Length > 140) text = text.Substring(0, 140);
            if (talkHosting)               // entra no próprio registro e será repassada aos membros
                { TalkLine(MyName, text); AddChat("Roda", MyName + ": " + text, TalkCol);
                  // Copies into locals that the write lambdas capture.
                  string me = MyName, tx = text;
                  foreach (uint id in talkMembers) WorldNet.I?.SendRelay(id, Pack(82, w => { w.Write(me); w.Write(tx); })); }
            else if (talkIn != 0) { string tx = text; WorldNet.I?.SendRelay(talkIn, Pack(82, w => { w.Write(""); w.Write(tx); })); }
        }
        /// <summary>Anúncio público da roda (tema + quantas pessoas) pra aparecer ao redor de quem abriu.</summary>
        void ShareTalk()
        {
            // Nothing is announced offline, so remoteTalks on other clients is never fed from
            // here.
            if (!WorldNet.Online || WorldNet.I == null) return;
            bool open = talkHosting;
            // The count includes the host and is sent as a byte; with the 7-member cap it is at
            // most 8.
            string tp = talkTopic ?? ""; int n = talkMembers.Count + 1;
            // The field order (bool, string, byte) must match the reads in OnTalkBroadcast.
            WorldNet.I.SendBroadcast(Pack(69, w => { w.Write(open); w.Write(tp); w.Write((byte)n); }));
        }
        void OnTalkBroadcast(uint from, BinaryReader r)
        {
            // An entry is created on the first announcement from a sender, even a closed one.
            if (!remoteTalks.TryGetValue(from, out var rt)) remoteTalks[from] = rt = new RemoteTalk();
            // The seen time is what UpdateTalk's 30-second pruning compares against.
            rt.open = r.ReadBoolean(); rt.topic = r.ReadString(); rt.count = r.ReadByte(); rt.seen = Time.unscaledTime;
            // A closed announcement from the joined host ends the membership, much as kind 84
            // does.
            if (!rt.open && talkIn == from) { talkIn = 0; Toast("Roda de conversa", "a roda foi encerrada", TalkCol); }
        }

        /// <summary>
        /// Dispatches relay packets by kind; the host handles kinds 80, 82 and 83, and a member
        /// handles kinds 81, 82 and 84.
        /// </summary>
        void OnTalkRelay(uint from, byte kind, BinaryReader r)
        {
            switch (kind)
            {
                case 80: // PEDIDO de entrar na minha roda
                    {
                        string who = r.ReadString();      // (não uso o nome dele; pego o que o WorldNet tem do remoto)
                        // A request that arrives after the circle closed gets the same refusal as
                        // a full circle.
                        if (!talkHosting) { WorldNet.I?.SendRelay(from, Pack(84)); break; }  // a roda já fechou
                        // A repeated request from a member does not add it twice, but still gets a
                        // fresh acceptance.
                        if (!talkMembers.Contains(from))
                        {
                            // Seven members plus the host make 8, the figure shown as "/8"
                            // throughout the UI.
                            if (talkMembers.Count >= 7) { WorldNet.I?.SendRelay(from, Pack(84)); break; }  // cheia (eu + 7)
                            talkMembers.Add(from);
                        }
                        string tp = talkTopic;
                        // The acceptance lists the host first, then every member, including the
                        // newcomer, with the count as a byte ahead of the names.
                        var names = new List<string> { MyName };
                        foreach (uint id in talkMembers) names.Add(RemoteNameOr(id));
                        WorldNet.I?.SendRelay(from, Pack(81, w => { w.Write(tp); w.Write((byte)names.Count); foreach (string n in names) w.Write(n); }));
                        // Every member, the newcomer included, gets the join notice as a system
                        // line.
                        BroadcastTalkInfo(RemoteNameOr(from) + " entrou na roda");
                        talkNetT = 0; // publica a nova lista de cara
                    }
                    break;

                case 81: // ACEITO na roda
                    {
                        // The reads follow the write order of the acceptance built under kind 80.
                        talkIn = from; talkInTopic = r.ReadString();
                        int n = r.ReadByte(); var names = new List<string>();
                        for (int i = 0; i < n; i++) names.Add(r.ReadString());
                        talkLog.Clear(); talkMin = false;
                        TalkLine("", "Você entrou na roda \"" + talkInTopic + "\"  •  " + string.Join(", ", names));
                        Toast("Roda de conversa", talkInTopic, TalkCol);
                        Sfx.Play(Snd.Loot, 0.5f, 1.3f);
                    }
                    break;

                case 82: // MENSAGEM da roda (entre os membros, repassada sempre pelo anfitrião)
                    {
                        string who = r.ReadString(); string text = r.ReadString();
                        // Incoming text is cut to CommChatMaxC characters, whatever the sender cut
                        // it to.
                        if (text.Length > CommChatMaxC) text = text.Substring(0, CommChatMaxC);
                        // The host accepts only current members, ignores the sent name in favour
                        // of the one WorldNet holds, and echoes the line to every member, the
                        // sender included.
                        if (talkHosting && talkMembers.Contains(from))
                        {
                            who = RemoteNameOr(from); TalkLine(who, text); AddChat("Roda", who + ": " + text, TalkCol);
                            string w0 = who, t0 = text;
                            foreach (uint id in talkMembers) WorldNet.I?.SendRelay(id, Pack(82, w => { w.Write(w0); w.Write(t0); }));
                        }
                        else if (from == talkIn)
                        {
                            // A member shows only lines that come from its own host; a line with
                            // an empty name is a system notice and stays out of the general chat.
                            TalkLine(who, text);
                            if (!string.IsNullOrEmpty(who)) AddChat("Roda", who + ": " + text, TalkCol);
                        }
                    }
                    break;

                case 83: // alguém SAIU da roda que abri
                    // Remove returns false for a player who was not a member, so no notice is
                    // sent.
                    if (talkHosting && talkMembers.Remove(from)) { BroadcastTalkInfo(RemoteNameOr(from) + " saiu da roda"); talkNetT = 0; }
                    break;

                case 84: // a roda encerrou
                    // The refusal counts when it comes from the joined host, or when no circle is
                    // joined, which is a reply to a pending request; one from another host while
                    // in a circle is ignored.
                    if (talkIn == from || talkIn == 0)
                    {
                        bool was = talkIn == from; talkIn = 0;
                        Toast("Roda de conversa", was ? "a roda foi encerrada" : "não deu para entrar (a roda fechou ou está cheia)", TalkCol);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a system line to the host's log and sends it to each member with an empty name.
        /// </summary>
        void BroadcastTalkInfo(string text)
        {
            TalkLine("", text);
            foreach (uint id in talkMembers) WorldNet.I?.SendRelay(id, Pack(82, w => { w.Write(""); w.Write(text); }));
        }

        /// <summary>Aba do tablet: abrir/fechar a sua roda (tema + Y) e as que estão abertas por aí.</summary>
        void DrawTalkTab(Rect b)
        {
            // The upper 190-pixel panel opens or closes the player's own circle; the area below it
            // lists the announced circles.
            Rect top = new Rect(b.x, b.y, b.width, 190);
            Gui.GlassInset(top, 14f);
            Gui.Text(new Rect(top.x + 20, top.y + 14, top.width - 40, 26), talkHosting ? "Sua roda está aberta" : "Abrir uma roda", 17, Color.Lerp(TalkCol, Color.white, 0.25f), TextAnchor.UpperLeft, true);
            Gui.TextFit(new Rect(top.x + 20, top.y + 42, top.width - 40, 22), talkHosting ? ("Quem passar perto de você aperta Y para entrar  •  até " + (7 + 1) + " pessoas") : "Um balão aparece sobre você. Quem passar perto aperta Y para entrar.", 13, Gui.GlassSub, TextAnchor.UpperLeft);
            Gui.Text(new Rect(top.x + 20, top.y + 82, 200, 24), "Tema", 14, Gui.GlassSub, TextAnchor.UpperLeft, false);
            if (talkHosting)
            {
                Gui.TextFit(new Rect(top.x + 200, top.y + 74, top.width - 460, 40), "\"" + talkTopic + "\"  •  " + (talkMembers.Count + 1) + "/" + (7 + 1), 18, Color.white, TextAnchor.MiddleLeft, true);
                if (Gui.Button(new Rect(top.xMax - 240, top.y + 72, 220, 44), "Fechar a roda", new Color(0.5f, 0.15f, 0.12f), 17)) CloseTalk();
            }
            else
            {
                talkTopicText = Gui.Field(new Rect(top.x + 200, top.y + 74, top.width - 460, 40), talkTopicText ?? "", 48, false, "TalkTopic");
                // Clears keyboard focus, so the topic field stops taking keys after opening.
                if (Gui.Button(new Rect(top.xMax - 240, top.y + 72, 220, 44), "Abrir roda", Color.Lerp(TalkCol, Color.black, 0.45f), 17)) { OpenTalk(talkTopicText); GUIUtility.keyboardControl = 0; }
                // sugestões rápidas de tema
                string[] sug = { "Papo à toa", "Procuro grupo", "Trocas e vendas", "Ajuda para novatos", "Guilda recrutando" };
                float sx = top.x + 20;
                for (int i = 0; i < sug.Length; i++)
                {
                    // Each suggestion button is as wide as its localized text plus 26 pixels,
                    // placed left to right 8 pixels apart on a single row.
                    float w = Titles.Width(Loc.T(sug[i]), 13) + 26;
                    if (Gui.Button(new Rect(sx, top.y + 130, w, 30), sug[i], Gui.PanelLight, 13)) talkTopicText = sug[i];
                    sx += w + 8;
                        }
            }
            if (!WorldNet.Online)
                Gui.TextFit(new Rect(top.x + 20, top.yMax - 26, top.width - 40, 20), "Modo offline: a roda abre, mas só dá para conversar com jogadores online.", 12, new Color(1f, 0.8f, 0.62f, 0.8f), TextAnchor.UpperLeft);

            // abertas no ar agora
            Rect lr = new Rect(b.x, top.yMax + 18, b.width, b.yMax - top.yMax - 18);
            Gui.MenuSection(new Rect(lr.x, lr.y + 2, lr.width, 20), "Rodas abertas agora");
            float ly = lr.y + 34;
            int k = 0;
            foreach (var kv in remoteTalks)
            {
                if (!kv.Value.open) continue;
                var row = new Rect(lr.x, ly, lr.width, 54);
                // Rows that would pass the bottom of the area are not drawn; the list does not
                // scroll.
                if (row.yMax > lr.yMax) break;
                bool over = row.Contains(Event.current.mousePosition);
                Gui.GlassRow(row, over, kv.Key == talkIn, 12f);
                MapIcons.Glyph(new Rect(row.x + 16, row.y + 15, 24, 24), "chat", TalkCol);
                Gui.TextFit(new Rect(row.x + 54, row.y + 6, row.width - 330, 24), kv.Value.topic, 16, Color.white, TextAnchor.UpperLeft);
                Fighter f = RemoteFighter(kv.Key);
                // The distance shows in whole metres, and only when both fighters are known.
                string dist = f != null && player != null ? "  •  " + Mathf.RoundToInt(Combat.Flat(f.transform.position - player.transform.position).magnitude) + " m" : "";
                Gui.TextFit(new Rect(row.x + 54, row.y + 30, row.width - 330, 20), RemoteNameOr(kv.Key) + "  •  " + kv.Value.count + "/" + (7 + 1) + dist, 13, Gui.GlassSub, TextAnchor.UpperLeft);
                // The circle already joined gets a leave button instead of a join button.
                if (kv.Key == talkIn)
                { if (Gui.Button(new Rect(row.xMax - 150, row.y + 8, 140, 38), "Sair", Gui.PanelLight, 14)) LeaveTalk(); }
                else if (Gui.Button(new Rect(row.xMax - 150, row.y + 8, 140, 38), "Entrar", Color.Lerp(TalkCol, Color.black, 0.45f), 14)) JoinTalk(kv.Key);
                ly += 62; k++;
            }
            if (k == 0) Gui.Text(new Rect(lr.x, lr.y + 40, lr.width, 26), "Nenhuma roda aberta por enquanto. Que tal abrir a primeira?", 14, Gui.GlassHint, TextAnchor.UpperLeft, false);
        }

        /// <summary>Janela da roda (quem abriu e quem entrou): chat com DESTAQUE visual de quem fala e o tema do papo.</summary>
        void DrawTalkWindow()
        {
            // Outside a circle the window is not drawn and the focus flag is reset, so TalkTyping
            // becomes false.
            if (!InTalk || player == null) { talkFocused = false; return; }
            // Focus is read only during Layout and Repaint.
            if (Event.current.type == EventType.Repaint || Event.current.type == EventType.Layout)
                talkFocused = GUI.GetNameOfFocusedControl() == "TalkMsg";

            string topic = talkHosting ? talkTopic : talkInTopic;
            // A member's head count comes from the host's last announcement; 0 hides the count.
            int n = talkHosting ? talkMembers.Count + 1 : (remoteTalks.TryGetValue(talkIn, out var rt) ? rt.count : 0);
            // When minimized only the 52-pixel header is drawn.
            Rect r = new Rect(24, Gui.H - 560, 400, talkMin ? 52 : 330);

            // moldura escura translúcida com contorno (destaca contra qualquer fundo do mapa) + sombra
            Gui.RoundRect(new Rect(r.x, r.y + 4, r.width, r.height), new Color(0f, 0f, 0f, 0.2f), 14);
            Gui.RoundRect(r, new Color(0.05f, 0.08f, 0.16f, 0.72f), 14);
            Gui.RoundFrame(r, new Color(TalkCol.r, TalkCol.g, TalkCol.b, 0.8f), 1.6f, 14);
            MapIcons.Glyph(new Rect(r.x + 14, r.y + 14, 22, 22), "chat", TalkCol);
            Gui.TextFit(new Rect(r.x + 44, r.y + 8, r.width - 170, 22), topic, 16, Color.white, TextAnchor.UpperLeft, true);
            Gui.Text(new Rect(r.x + 44, r.y + 28, r.width - 170, 18), (talkHosting ? "sua roda" : "roda de " + RemoteNameOr(talkIn)) + (n > 0 ? "  •  " + n + "/" + (7 + 1) : ""), 12, Gui.GlassSub, TextAnchor.UpperLeft, false);
            if (Gui.Button(new Rect(r.xMax - 124, r.y + 10, 34, 32), talkMin ? "▲" : "▼", Gui.PanelLight, 14)) talkMin = !talkMin;
            // Returns right after closing or leaving, so the chat is not drawn for a circle that
            // just ended.
            if (Gui.Button(new Rect(r.xMax - 84, r.y + 10, 72, 32), talkHosting ? "Fechar" : "Sair", new Color(0.45f, 0.15f, 0.12f), 13))
            { if (talkHosting) CloseTalk(); else LeaveTalk(); GUIUtility.keyboardControl = 0; return; }

            if (talkMin) { talkFocused = false; return; }
            Rect chatR = new Rect(r.x + 10, r.y + 52, r.width - 20, r.height - 112);
            GUIStyle st = TalkStyle();
            float w = chatR.width - 18f;
            float total = 0f;
            float[] h = new float[talkLog.Count];
            // Every line is measured first to get the total height. With the 218-pixel chat area
            // and lines totalling 100, drawing starts at y 118, so a short log sits at the bottom.
            for (int i = 0; i < talkLog.Count; i++) { h[i] = st.CalcHeight(Gui.Tmp(TalkRich(talkLog[i])), w) + 4f; total += h[i]; }
            Rect contentR = new Rect(0, 0, w, Mathf.Max(chatR.height, total));
            talkScroll = GUI.BeginScrollView(chatR, talkScroll, contentR);
            float yy = Mathf.Max(0f, chatR.height - total);
            bool suspend = Loc.Suspend; Loc.Suspend = true; // nomes/mensagens do jogo não se traduzem
            for (int i = 0; i < talkLog.Count; i++) { Gui.Crisp(new Rect(4, yy, w - 4, h[i]), TalkRich(talkLog[i]), st); yy += h[i]; }
            // Restores the previous suspend flag, so translation elsewhere is not affected.
            Loc.Suspend = suspend;
            GUI.EndScrollView();

            // rodapé: campo + Enviar (também com a tecla Enter)
            Rect tr = new Rect(r.x + 10, r.yMax - 52, r.width - 110, 40);
            Event ev = Event.current;
            // Enter is read only while the message field has focus; the event is used, so nothing
            // else receives that key.
            if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) && GUI.GetNameOfFocusedControl() == "TalkMsg")
            { SendTalkMsg(talkMsgText); talkMsgText = ""; ev.Use(); }
            talkMsgText = Gui.Field(tr, talkMsgText ?? "", CommChatMaxC, false, "TalkMsg");
            // Escape only drops focus from the field; it does not close the window.
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape && GUI.GetNameOfFocusedControl() == "TalkMsg") { GUIUtility.keyboardControl = 0; ev.Use(); }
            if (Gui.Button(new Rect(tr.xMax + 8, tr.y, 82, 40), "Enviar", Color.Lerp(TalkCol, Color.black, 0.45f), 14)) { SendTalkMsg(talkMsgText); talkMsgText = ""; }
        }

        /// <summary>
        /// The style is built on first use and reused afterwards.
        /// </summary>
        GUIStyle TalkStyle()
        {
            if (talkStyle == null)
            {
                talkStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = 15, font = Gui.UiFont };
                talkStyle.normal.textColor = talkStyle.hover.textColor = talkStyle.active.textColor = new Color(1f, 1f, 1f, 0.92f);
            }
            return talkStyle;
        }
        static string TalkRich(KeyValuePair<string, string> l)
        {
            // Angle brackets are swapped for look-alike characters, so player text cannot add
            // rich-text tags.
            string txt = (l.Value ?? "").Replace("<", "‹").Replace(">", "›");
            if (string.IsNullOrEmpty(l.Key))                     // sistema: itálico, cinza-azulado
                return "<color=#9fc6e8><i>" + txt + "</i></color>";
            return "<color=#6ac8ff><b>" + l.Key.Replace("<", "‹").Replace(">", "›") + "</b></color>  " + txt;
        }

        /// <summary>Cartaz "CONVERSA • tema" flutuando sobre quem está conversando (no AR, com Y). Tema e contagem atualizam AO VIVO.</summary>
        void DrawTalkSigns()
        {
            // Draws the player's own sign while hosting and one over each nearby remote host, plus
            // the Y hint for the nearest one.
            if (cam == null || player == null) return;

            if (talkHosting && !shopOpen) TalkSign(player.transform.position, talkTopic, talkMembers.Count + 1, false);
            foreach (var kv in remoteTalks)
            {
                if (!kv.Value.open) continue;
                // No sign is drawn over a remote whose remoteCarts entry is both on and open.
                if (remoteCarts.TryGetValue(kv.Key, out var _rk) && _rk.on && _rk.open) continue;
                Fighter f = RemoteFighter(kv.Key);
                if (f == null || !f.IsAlive) continue;
                // Only hosts within 30 m get a sign; squared lengths avoid a square root.
                if ((f.transform.position - player.transform.position).sqrMagnitude > 30f * 30f) continue;
                // The circle that Y would join is drawn with the accent colour.
                TalkSign(f.transform.position, kv.Value.topic, kv.Value.count, kv.Key == nearTalk);
            }
            if (nearTalk != 0 && nearShop == 0 && !InputLocked)
                DrawHint("Y  entrar na roda de conversa de " + RemoteNameOr(nearTalk));
        }

        void TalkSign(Vector3 world, string topic, int count, bool near)
        {
            // The anchor is 2.4 units above the position; a negative z means it is behind the
            // camera, so nothing is drawn.
            Vector3 sp = cam.WorldToScreenPoint(world + Vector3.up * 2.4f);
            if (sp.z < 0) return;
            // Screen y grows upward, so it is flipped and divided by Gui.Scale to reach GUI
            // coordinates, then raised 46 pixels.
            float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale - 46f;
            bool suspend = Loc.Suspend;

            // The sign bobs up and down by up to 2 pixels over time.
            float bob = Mathf.Sin(Time.time * 2.4f + 1f) * 2f;
            string head = "CONVERSA  ·  " + count + "/" + (7 + 1);
            // The width fits the wider of the two texts plus 70 pixels, kept between 170 and 340;
            // an 80-pixel topic gives 150, which becomes 170.
            float w = Mathf.Clamp(Mathf.Max(Titles.Width(topic ?? "", 15), Titles.Width(head, 13)) + 70, 170f, 340f);
            float h = 50f;
            var box = new Rect(x - w / 2, y - h - 10 + bob, w, h);

            Color ring = near ? Gui.Accent : TalkCol;
            Gui.RoundRect(new Rect(box.x + 2, box.y + 4, box.width, box.height), new Color(0, 0, 0, 0.35f), 14);
            Gui.RoundRect(new Rect(box.x - 2, box.y - 2, box.width + 4, box.height + 4), ring, 15);
            Gui.RoundRect(box, new Color(0.93f, 0.97f, 1f, 0.97f), 13);
            // Six strips narrowing from 14 to 2 pixels form the tail; the first matches the box
            // fill to hide the seam.
            for (int i = 0; i < 6; i++) // rabinho
            {
                float tw = 14 - i * 2.4f;
                Gui.Rect(new Rect(x - tw / 2, box.yMax + i * 1.6f, tw, 2), i == 0 ? new Color(0.93f, 0.97f, 1f, 0.97f) : ring);
            }
            var badge = new Rect(box.x + 8, box.y + 8, 34, 34);
            Gui.RoundRect(badge, new Color(0.22f, 0.58f, 0.95f), 9);
            MapIcons.Glyph(new Rect(badge.x + 7, badge.y + 7, 20, 20), "chat", Color.white);
            Gui.Text(new Rect(box.x + 48, box.y + 5, box.width - 54, 20), head, 13, new Color(0.1f, 0.4f, 0.78f), TextAnchor.MiddleLeft, false);
            // o TEMA ao vivo, ocupando a parte de baixo da "nuvem"
            Loc.Suspend = true;
            var tr = new Rect(box.x + 48, box.y + 24, box.width - 56, 22);
            Gui.TextFit(tr, topic ?? "", 15, new Color(0.08f, 0.12f, 0.2f), TextAnchor.MiddleLeft);

            // Restores the suspend flag saved before drawing.
            Loc.Suspend = suspend;
        }
    }
}
