/*
 * Runs the co-op rooms of the survivors mode: creating, joining and leaving a networked session,
 * the per-frame online run, and the IMGUI screens for the room list, password prompt, joining
 * wait, lobby and in-run overlays. NetCreateRoom and NetJoin await RoomService, then store the
 * session, set netRole and hook the NetworkManager connect and disconnect callbacks. Failures and
 * leaving go through NetShutdown, which unhooks, destroys mate fighters, clears per-run buffers
 * and leaves the session. NetLeaveToRooms wraps that with run teardown and returns st to Online.
 * The draw methods read shared fields (mates, rooms, netStatus, st) and call back into these
 * methods from their buttons.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    // Salas co-op: criar/entrar/sair, a partida online e as telas de rede.
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ================================================= criar / entrar / sair
        async void NetCreateRoom(string title, string pass, int max)
        {
            // Returns silently while another create or join is still awaiting (netBusy) or when
            // NetOn is already set. A session held by NetSync, the Arena side, blocks with a
            // status message instead.
            if (netBusy || NetOn) return;
            if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de abrir uma sala."; return; }
            // netBusy is set before the first await and cleared only in finally, so it covers the
            // whole async span, including the failure path. The menus also grey out while it is
            // true.
            netBusy = true;
            try
            {
                await RoomService.EnsureServices();
                nm = RoomService.EnsureManager();
                netStatus = "Criando sala...";
                // Names are cut by RoomService.Clean to 20 and 24 characters. A null or whitespace
                // title falls back to "Sala de " plus the host name.
                hostName = RoomService.Clean(BravanixMode.LoadName(), 20);
                roomTitle = RoomService.Clean(string.IsNullOrWhiteSpace(title) ? "Sala de " + hostName : title, 24);
                roomPass = (pass ?? "").Trim();
                // Players are limited to 2..4: max 6 becomes 4 and max 1 becomes 2. DrawLobby
                // draws exactly roomMax slots.
                roomMax = Mathf.Clamp(max, 2, 4);
                // Only whether a password exists goes into the listed name, as roomPass.Length > 0
                // after trimming. The password text itself stays in roomPass.
                IHostSession created = await RoomService.Create(RoomService.BuildName(RoomTag, roomPass.Length > 0, roomTitle, hostName, ModeTitle), roomMax);
                // Desistiu durante a espera: a sala recém-criada é apagada.
                if (!running || st != St.Online) { RoomService.Leave(created, true, "[Survivors]"); if (nm != null && nm.IsListening) nm.Shutdown(); return; }
                // The session is adopted only after the cancel check above has passed, so a room
                // abandoned during the await is never stored.
                session = created;
                netRole = NetRole.Host;
                // The host's own id is the server client id. The lobby compares mate ids against
                // ServerClientId to tell who the host is.
                myNetId = NetworkManager.ServerClientId;
                mates.Clear();
                // Each NetHook adds the two callbacks again. The matching NetUnhook in NetShutdown
                // must run before any later hook, or the callbacks would fire twice.
                NetHook();
                inRun = false;
                // The host always counts as ready, and DrawLobby treats it the same way. Slot 0
                // makes the host's own row sort first.
                lobbyReady = true;
                mySlot = 0;
                netStatus = "";
                st = St.Lobby;
                // The banner shows NetCode, which is an empty string when the session carries no
                // code.
                Fx.Banner("SALA ABERTA", "código " + NetCode + "  •  seus amigos entram pela lista ou pelo código", NetBlue, 4f);
            }
            catch (Exception e) { NetFail("Não foi possível criar a sala", e); }
            finally { netBusy = false; }
        }

        /// <summary>
        /// Joins either by sessionId, from the room list, or by code, typed by the player. An empty
        /// sessionId means the code is used.
        /// </summary>
        async void NetJoin(string sessionId, string code, string pass, string title)
        {
            if (netBusy || NetOn) return;
            if (NetSync.Online) { netStatus = "Saia da sala da Arena antes de entrar numa sala."; return; }
            // Codes are trimmed and upper-cased, so " ab12 " becomes "AB12". With no sessionId, a
            // code shorter than 4 characters is rejected before any network call.
            code = (code ?? "").Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(sessionId) && code.Length < 4) { netStatus = "Digite o código da sala."; return; }
            netBusy = true;
            // st becomes Joining before the await. DrawJoining's cancel runs NetLeaveToRooms,
            // which sets st to Online. The check after the await then sees st != Joining and
            // leaves the joined session.
            st = St.Joining;
            // Joining by code passes the code as the title, so the waiting screen shows the code
            // until a real title is known.
            roomTitle = string.IsNullOrEmpty(title) ? code : title;
            try
            {
                await RoomService.EnsureServices();
                nm = RoomService.EnsureManager();
                netStatus = "Entrando na sala...";
                ISession joined = await RoomService.Join(sessionId, code);
                // The false argument leaves as a non-host. The NetworkManager is shut down only if
                // it is listening.
                if (!running || st != St.Joining) { RoomService.Leave(joined, false, "[Survivors]"); if (nm != null && nm.IsListening) nm.Shutdown(); return; }
                session = joined;
                netRole = NetRole.Client;
                // The client's hello state is reset and the typed password is kept in joinPass.
                // Nothing in this method sends it.
                helloSent = false;
                helloT = 0f;
                joinPass = (pass ?? "").Trim();
                // A client starts not ready with an empty mate list. st stays Joining after
                // success; this method does not move it on.
                lobbyReady = false;
                mates.Clear();
                NetHook();
                netStatus = "Conectado! Esperando o host...";
            }
            catch (Exception e)
            {
                NetFail("Não foi possível entrar na sala", e);
                // The state goes back to the room list only if still Joining, so a cancel that
                // already moved st is not overwritten.
                if (st == St.Joining) st = St.Online;
            }
            finally { netBusy = false; }
        }

        /// <summary>
        /// Logs the full exception, then shows the user a short form. A 200-character message is
        /// shown as its first 140 characters plus "...".
        /// </summary>
        void NetFail(string what, Exception e)
        {
            Debug.LogWarning("[Survivors] " + what + ": " + e);
            string d = e.Message ?? "";
            if (d.Length > 140) d = d.Substring(0, 140) + "...";
            // Shuts down without a goodbye broadcast. netStatus is set after NetShutdown, which
            // does not touch it, so the error text stays visible.
            NetShutdown(false);
            netStatus = what + ": " + d;
        }

        /// <summary>
        /// Empty string when there is no session or the session has no code.
        /// </summary>
        string NetCode => session != null ? (session.Code ?? "") : "";

        void NetHook()
        {
            // Falls back to the singleton when nm was never set. With neither, no callbacks are
            // hooked.
            if (nm == null) nm = NetworkManager.Singleton;
            if (nm == null) return;
            nm.OnClientConnectedCallback += NetOnConnected;
            nm.OnClientDisconnectCallback += NetOnDisconnected;
        }

        void NetUnhook()
        {
            if (nm == null) return;
            nm.OnClientConnectedCallback -= NetOnConnected;
            nm.OnClientDisconnectCallback -= NetOnDisconnected;
            // Named message handlers are unregistered only when netHandlers says they were
            // registered. Every name in NetMsgs is removed.
            if (netHandlers && nm.CustomMessagingManager != null)
                foreach (var m in NetMsgs) nm.CustomMessagingManager.UnregisterNamedMessageHandler(m);
            netHandlers = false;
        }

        void NetShutdown(bool sayBye)
        {
            // Returns at once when already off with no session, so a second call does nothing.
            if (netRole == NetRole.Off && session == null) return;
            // The role is read before netRole is reset, because the final Leave needs to know
            // whether this side hosted.
            bool host = NetHost;
            // O adeus sai enquanto os handlers e o transporte ainda estão de pé.
            if (host && sayBye && netHandlers && nm != null && nm.IsListening)
            {
                // The goodbye is best-effort: any exception from sending it is swallowed so the
                // teardown goes on.
                try { NetSendAll(MBye, RoomService.Build(w => w.Write("O host fechou a sala."))); } catch { }
            }
            // The session moves to a local and is nulled first, so NetCode reads empty from here
            // on. The actual Leave happens last, after the NetworkManager shutdown.
            ISession gone = session;
            session = null;
            NetUnhook();
            netRole = NetRole.Off;
            netDropMsg = null;
            // Each mate's fighter is taken out of fighters and its GameObject destroyed before the
            // mates dictionary is emptied.
            foreach (var m in mates.Values)
                if (m.f != null) { fighters.Remove(m.f); Destroy(m.f.gameObject); }
            mates.Clear();
            netKicks.Clear();
            // mates is already empty here, so NetClearRun's per-mate loop has nothing to reset.
            // Only the shared per-run buffers are cleared.
            NetClearRun();
            inRun = false; lobbyReady = false; helloSent = false;
            NetSync.WorldOn = false;
            NetSync.ClearEvents();
            // A shutdown exception is only logged, so RoomService.Leave below still runs.
            try { if (nm != null && nm.IsListening) nm.Shutdown(); }
            catch (Exception e) { Debug.LogWarning("[Survivors] rede: " + e.Message); }
            if (gone != null) RoomService.Leave(gone, host, "[Survivors]");
        }

        // A sala acabou (host saiu, caiu a rede ou o jogador saiu): volta para a lista de salas.
        void NetLeaveToRooms(string msg)
        {
            // netLeaving blocks re-entry while the teardown runs and is reset in finally, even if
            // something throws.
            if (netLeaving) return;
            netLeaving = true;
            try
            {
                // Whether a run was on screen is captured before NetShutdown. It covers the
                // running states, death and victory.
                bool inGame = InRunState || st == St.Dead || st == St.Victory;
                // RunEnded runs only while still in a run state with a player present.
                if (InRunState && player != null) RunEnded();
                // true lets a host broadcast the goodbye before its transport stops.
                NetShutdown(true);
                // The run scene and camera are reset only when coming from a run or the lobby.
                // From the room list or the joining screen there is nothing to clear.
                if (inGame || st == St.Lobby)
                {
                    ClearRun();
                    ResetSelectCamera();
                }
                paused = false;
                // Time scale is forced back to 1 whatever state the run left it in.
                Time.timeScale = 1f;
                st = St.Online;
                netStatus = msg ?? "";
                // roomsT = -999 makes DrawOnlineMenu's 6-second check pass on the next frame, so
                // the room list refreshes right away.
                roomsT = -999f;
            }
            finally { netLeaving = false; }
        }

        // Buffers por partida: nada da run anterior vaza para a próxima.
        void NetClearRun()
        {
            // Outgoing orb, pick, hit, mob and in-flight buffers are emptied, and fxOut is
            // truncated to length 0.
            orbsOut.Clear(); orbPicked.Clear(); orbPicksOut.Clear();
            mobPuppets.Clear(); mobSeen.Clear(); mobExpect.Clear();
            hitsOut.Clear(); inflight.Clear(); inflightSum.Clear();
            fxOut.SetLength(0);
            bossNetId = 0;
            pendingChestRewards = 0;
            // Mates keep their identity fields, such as name, slot and ready. Only per-run state
            // is reset, and f is nulled without destroying the object.
            foreach (var m in mates.Values)
            {
                m.f = null; m.alive = true; m.state = null; m.stateNew = false;
                m.expectHp = -1f; m.hurtOut = 0f; m.dmg = 0f; m.magnetUntil = 0f;
            }
        }

        // ================================================= partida online (a cada quadro)
        void UpdateOnline()
        {
            // Only runs during a run state. runClock and stageClock advance by the scaled
            // Time.deltaTime.
            if (!InRunState) return;
            float dt = Time.deltaTime;
            runClock += dt; stageClock += dt;
            if (st == St.Ghost) UpdateGhost();
            Vector3 pp = CamPos();
            HoldAtmosphere(pp);
            // The player counts as alive only when present, alive, not a ghost and not downed.
            // Regen and weapons depend on it.
            bool alive = player != null && player.IsAlive && st != St.Ghost && !downed;
            // Regen heals maxHp * regen per second. With maxHp 100, regen 0.01 and dt 0.5, that is
            // +0.5 hp, capped at maxHp.
            if (alive && regen > 0f && player.hp < player.maxHp) player.hp = Mathf.Min(player.maxHp, player.hp + player.maxHp * regen * dt);
            // Only the host simulates spawns, horde monsters, mini-bosses and revives. finalCalm
            // stops new spawns and mini-bosses, but existing horde monsters keep updating.
            if (NetHost)
            {
                if (!finalCalm) UpdateSpawns(dt, pp);
                UpdateHordeMonsters(pp);
                if (!finalCalm) UpdateMiniBosses(dt, pp);
                HostReviveTick(dt);
            }
            else
            {
                // o cliente vê o chefe cair pelo resumo da run (id do chefe volta a 0)
                if (bossNetId != 0) clientBossSeen = true;
                // A client marks the boss down only after the boss was called and a non-zero
                // bossNetId was seen, followed by a return to 0. Requiring clientBossSeen keeps a
                // 0 from before the boss appears from counting as a kill. The exit opens with
                // stageLevel < 2 as its flag.
                if (bossCalled && clientBossSeen && bossNetId == 0 && !bossDown)
                {
                    bossDown = true;
                    boss = null;
                    Sfx.PlayMusic(StageMusic);
                    OpenExit(stageLevel < 2);
                }
            }
            if (Bagunca) BagMobTick(dt);
            UpdateReviver(dt);
            UpdateTowers(dt, pp);
            UpdateOrbs(dt, pp);
            // Weapons tick only while alive. Each orb gets its index and the weapon count.
            if (alive)
                for (int i = 0; i < weapons.Count; i++)
                {
                    weapons[i].UpdateOrb(i, weapons.Count, dt);
                    weapons[i].Tick(dt);
                }
            UpdateCrystalOrbit(dt);
            UpdateSlashes(dt);
            UpdateFountains(dt);
            UpdateShrines(dt, pp);
            UpdateShield(dt);
            UpdateUlt(dt);
            UpdateCombo(dt);
            UpdateBeyond(dt, pp);
            TryOpenFinalChoice();
            UpdateAltar(pp);
            UpdateChests(pp);
            if (alive) UpdatePassive(dt);
            TrackBasic();
            if (phase == 2) UpdateStorm(dt, pp);
            else if (phase == 3) UpdateIceFall(dt, pp);
            // Null entries are pruned every frame, such as fighters destroyed elsewhere.
            fighters.RemoveAll(f => f == null);
        }

        // ================================================= telas de rede
        void DrawOnlineMenu()
        {
            // The room list refreshes on its own every 6 unscaled seconds whenever no refresh is
            // in flight.
            if (!roomsBusy && Time.unscaledTime - roomsT > 6f) NetRefreshRooms();
            float W = Gui.W, H = Gui.H;
            // While the password modal is open, GUI.enabled is false for everything behind it, and
            // so is everything while netBusy.
            bool modal = passAsk != null;
            Gui.Rect(new Rect(0, 0, W, H), new Color(0.02f, 0.03f, 0.05f, 0.72f));
            Gui.OrnateTitle(W / 2f, 60f, ModeTitle + "  •  SALAS", 40, 220f);
            Gui.Text(new Rect(0, 96, W, 24), "jogue a horda com até 4 amigos  •  o host escolhe o mapa", 16, new Color(0.75f, 0.92f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
            GUI.enabled = !modal && !netBusy;

            // lista de salas abertas
            Rect list = new Rect(W / 2f - 640f, 140f, 760f, 600f);
            Gui.GlassPanel(list, 22f);
            Gui.Text(new Rect(list.x + 22, list.y + 14, 300, 28), "SALAS ABERTAS", 20, Color.white, TextAnchor.MiddleLeft, 1);
            if (Gui.Button(new Rect(list.xMax - 150f, list.y + 12f, 130f, 34f), roomsBusy ? "..." : "Atualizar", Gui.PanelLight, 15) && !roomsBusy) NetRefreshRooms();
            float y = list.y + 60f;
            if (rooms.Count == 0)
                Gui.Text(new Rect(list.x, y + 40f, list.width, 28f), roomsBusy ? "procurando salas..." : "nenhuma sala aberta  •  crie a sua ao lado", 17, Gui.GlassHint, TextAnchor.MiddleCenter, 1);
            Vector2 mp = Event.current.mousePosition;
            // At most 8 rooms are shown, 68 px apart, and the rest are not drawn.
            for (int i = 0; i < rooms.Count && i < 8; i++)
            {
                RoomService.Room rm = rooms[i];
                Rect r = new Rect(list.x + 16f, y, list.width - 32f, 60f);
                // Full rooms get no hover, their click is ignored, and their count is drawn red.
                bool full = rm.players >= rm.max;
                bool hov = r.Contains(mp) && GUI.enabled && !full;
                Gui.RoundRect(r, new Color(1f, 1f, 1f, hov ? 0.14f : 0.06f), 12f);
                // Loc.Suspend brackets the room and host names, which come from players rather
                // than fixed UI text.
                Loc.Suspend = true;
                Gui.TextFit(new Rect(r.x + 14f, r.y + 6f, r.width - 200f, 26f), rm.Field(0), 19, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(r.x + 14f, r.y + 32f, r.width - 200f, 20f), "host: " + rm.Field(1), 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                Loc.Suspend = false;
                Gui.Text(new Rect(r.xMax - 180f, r.y, 166f, r.height), rm.players + "/" + rm.max + (rm.locked ? "  •  senha" : ""), 16,
                    full ? new Color(1f, 0.6f, 0.5f) : NetBlue, TextAnchor.MiddleRight, 1);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none) && !modal && !full)
                {
                    // Locked rooms open the password modal with an empty field. Open rooms join
                    // directly by id with an empty password.
                    if (rm.locked) { passAsk = rm; passField = ""; }
                    else NetJoin(rm.id, "", "", rm.Field(0));
                }
                y += 68f;
            }

            // criar sala / entrar por código
            Rect side = new Rect(list.xMax + 20f, 140f, 500f, 600f);
            Gui.GlassPanel(side, 22f);
            Gui.Text(new Rect(side.x + 22, side.y + 14, 300, 28), "CRIAR SALA", 20, Color.white, TextAnchor.MiddleLeft, 1);
            float sy = side.y + 56f;
            Gui.Text(new Rect(side.x + 22, sy, 300, 22), "Nome da sala", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            roomNameField = Gui.Field(new Rect(side.x + 22, sy + 24, side.width - 44, 44), roomNameField, 24, false, "svRoomName");
            sy += 82f;
            Gui.Text(new Rect(side.x + 22, sy, 300, 22), "Senha (opcional)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            roomPassField = Gui.Field(new Rect(side.x + 22, sy + 24, side.width - 44, 44), roomPassField, 16, true, "svRoomPass");
            sy += 82f;
            Gui.Text(new Rect(side.x + 22, sy, 200, 40), "Jogadores", 16, Color.white, TextAnchor.MiddleLeft, 1);
            for (int n = 2; n <= 4; n++)
            {
                Rect b = new Rect(side.x + 170f + (n - 2) * 76f, sy, 64f, 40f);
                if (Gui.Button(b, n.ToString(), roomMaxField == n ? Gui.Accent : Gui.PanelLight, 18, roomMaxField == n)) roomMaxField = n;
            }
            sy += 60f;
            if (Gui.MenuButton(new Rect(side.x + 22, sy, side.width - 44, 58), "CRIAR", "play", 1, 22))
                NetCreateRoom(roomNameField, roomPassField, roomMaxField);
            sy += 92f;
            Gui.Text(new Rect(side.x + 22, sy, 300, 22), "Entrar por código", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // The code field is upper-cased every frame, up to 12 characters.
            joinCodeField = Gui.Field(new Rect(side.x + 22, sy + 24, side.width - 180, 44), joinCodeField, 12, false, "svJoinCode").ToUpperInvariant();
            if (Gui.Button(new Rect(side.xMax - 146f, sy + 24f, 124f, 44f), "ENTRAR", Gui.PanelLight, 17))
                NetJoin("", joinCodeField, "", joinCodeField.Trim());
            // Re-enabled so the status line below is drawn normally even while disabled.
            GUI.enabled = true;

            // netStatus takes priority. When it is empty, roomsErr is shown, always in red.
            // netStatus is red only when StatusIsError.
            string msg = netStatus.Length > 0 ? netStatus : roomsErr;
            if (!string.IsNullOrEmpty(msg))
                Gui.TextFit(new Rect(W / 2f - 620f, 756f, 1240f, 26f), msg, 16, StatusIsError || netStatus.Length == 0 ? new Color(1f, 0.6f, 0.5f) : NetBlue, TextAnchor.MiddleCenter, 1);
            GUI.enabled = !modal && !netBusy;
            // Going back to character select also clears the status message.
            if (Gui.Button(new Rect(W / 2f - 140f, H - 80f, 280f, 52f), "VOLTAR", Gui.PanelLight, 18)) { st = St.Select; netStatus = ""; }
            GUI.enabled = true;
            // The modal is drawn last so it sits above the list.
            if (passAsk != null) DrawPassModal();
        }

        void DrawPassModal()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            Rect b = new Rect(Gui.W / 2f - 300f, Gui.H / 2f - 130f, 600f, 260f);
            Gui.GlassPanel(b, 22f);
            Loc.Suspend = true;
            Gui.TextFit(new Rect(b.x + 30, b.y + 22, b.width - 60, 32), passAsk.Field(0), 28, Color.white, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = false;
            Gui.Text(new Rect(b.x, b.y + 58, b.width, 22), "Senha da sala", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
            passField = Gui.Field(new Rect(b.x + 60, b.y + 86, b.width - 120, 48), passField, 16, true, "svJoinPass");
            // Returns right after JoinAsked, so the rest of the modal is not drawn this frame.
            if (Gui.MenuButton(new Rect(b.x + 40, b.yMax - 86f, 240f, 56f), "ENTRAR", null, 4, 20)) { JoinAsked(); return; }
            if (Gui.Button(new Rect(b.xMax - 280f, b.yMax - 86f, 240f, 56f), "Cancelar", Gui.PanelLight, 18)) passAsk = null;
        }

        void DrawJoining()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.8f));
            Loc.Suspend = true;
            Gui.OrnateTitle(Gui.W / 2f, Gui.H * 0.36f, string.IsNullOrEmpty(roomTitle) ? ModeTitle : roomTitle, 40, 200f);
            Loc.Suspend = false;
            float t = Time.unscaledTime;
            for (int i = 0; i < 3; i++)
            {
                // Dot alpha is 0.35 + 0.65 * max(0, sin(5t - 0.8i)). The per-dot phase offset
                // makes a travelling wave, and each dot rests at 0.35 while the sine is negative.
                float a = 0.35f + 0.65f * Mathf.Max(0f, Mathf.Sin(t * 5f - i * 0.8f));
                Gui.RoundRect(new Rect(Gui.W / 2f - 30f + i * 30f, Gui.H * 0.5f, 12f, 12f), new Color(0.55f, 0.85f, 1f, a), 6f);
            }
            Gui.TextFit(new Rect(Gui.W / 2f - 500f, Gui.H * 0.5f + 30f, 1000f, 26f), string.IsNullOrEmpty(netStatus) ? "entrando na sala..." : netStatus, 18, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);
            // Cancel sets st to Online through NetLeaveToRooms. A NetJoin still awaiting notices
            // this and leaves the session it gets.
            if (Gui.Button(new Rect(Gui.W / 2f - 140f, Gui.H * 0.5f + 90f, 280f, 56f), "CANCELAR", Gui.PanelLight, 18)) NetLeaveToRooms("");
        }

        void DrawLobby()
        {
            float W = Gui.W;
            Gui.Rect(new Rect(0, 0, W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.62f));
            Loc.Suspend = true;
            Gui.OrnateTitle(W / 2f, 56f, string.IsNullOrEmpty(roomTitle) ? ModeTitle : roomTitle, 38, 220f);
            Loc.Suspend = false;
            Gui.Text(new Rect(0, 92, W, 24), NetHost ? "você é o host  •  código " + NetCode : "host: " + hostName, 17, NetBlue, TextAnchor.MiddleCenter, 1);

            // jogadores
            var rows = new List<LobbyRow>();
            // The local row always exists. The host's own row is always ready.
            rows.Add(new LobbyRow { name = BravanixMode.LoadName(), ch = selChar, ready = NetHost || lobbyReady, host = NetHost, me = true, slot = mySlot });
            foreach (var m in mates.Values)
                if (m.joined) rows.Add(new LobbyRow { name = m.name, ch = m.ch, ready = m.ready || (NetClient && m.id == NetworkManager.ServerClientId), host = NetClient && m.id == NetworkManager.ServerClientId, slot = m.slot });
            // Rows sort by slot, so the on-screen order comes from the slots rather than from
            // dictionary order.
            rows.Sort((a, b) => a.slot.CompareTo(b.slot));
            Rect left = new Rect(W / 2f - 640f, 130f, 620f, 560f);
            Gui.GlassPanel(left, 22f);
            Gui.Text(new Rect(left.x + 22, left.y + 14, 300, 28), "JOGADORES  " + rows.Count + "/" + roomMax, 20, Color.white, TextAnchor.MiddleLeft, 1);
            // Exactly roomMax slots are drawn. Empty slots read "vaga livre", and rows beyond
            // roomMax are not shown.
            for (int i = 0; i < roomMax; i++)
            {
                Rect r = new Rect(left.x + 16f, left.y + 56f + i * 118f, left.width - 32f, 108f);
                if (i >= rows.Count)
                {
                    Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.03f), 12f);
                    Gui.Text(r, "vaga livre", 16, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                    continue;
                }
                LobbyRow row = rows[i];
                // The character index is clamped into Chars, so an out-of-range value from the
                // network still draws a valid card.
                SurvivorsCharacter c = Chars[Mathf.Clamp(row.ch, 0, Chars.Length - 1)];
                Gui.RoundRect(r, new Color(c.color.r * 0.18f, c.color.g * 0.18f, c.color.b * 0.18f, 0.9f), 12f);
                Gui.RoundFrame(r, new Color(c.color.r, c.color.g, c.color.b, row.me ? 0.9f : 0.45f), row.me ? 2f : 1.2f, 12f);
                Texture2D face = HeadPortraits.Get(PortraitId(Mathf.Clamp(row.ch, 0, Chars.Length - 1)), c.Look);
                // The portrait texture is drawn only in the Repaint event.
                if (face != null && Event.current.type == EventType.Repaint) GUI.DrawTexture(new Rect(r.x + 12f, r.y + 12f, 84f, 84f), face, ScaleMode.ScaleToFit, true);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(r.x + 110f, r.y + 12f, r.width - 250f, 30f), (row.name ?? "?") + (row.me ? "  (você)" : ""), 21, Color.white, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                Gui.TextFit(new Rect(r.x + 110f, r.y + 44f, r.width - 250f, 24f), c.name, 16, c.color, TextAnchor.MiddleLeft, 1);
                string tag = row.host ? "HOST" : row.ready ? "PRONTO" : "escolhendo...";
                Gui.Text(new Rect(r.xMax - 140f, r.y, 124f, r.height), tag, 17, row.host || row.ready ? new Color(0.55f, 1f, 0.65f) : Gui.GlassSub, TextAnchor.MiddleRight, 1);
                // Arrows show only on the local row, and a ready client gets none: it must unready
                // before changing character.
                if (row.me && !(NetClient && lobbyReady))
                {
                    // troca de personagem (só os liberados)
                    if (Gui.Button(new Rect(r.x + 110f, r.y + 72f, 44f, 28f), "◀", Gui.PanelLight, 15)) LobbyPick(-1);
                    if (Gui.Button(new Rect(r.x + 160f, r.y + 72f, 44f, 28f), "▶", Gui.PanelLight, 15)) LobbyPick(1);
                }
            }

            // mapa e partida
            Rect mid = new Rect(W / 2f + 20f, 130f, 620f, 560f);
            Gui.GlassPanel(mid, 22f);
            Gui.Text(new Rect(mid.x + 22, mid.y + 14, 300, 28), "MAPA", 20, Color.white, TextAnchor.MiddleLeft, 1);
            DrawLobbyMap(new Rect(mid.x + 20f, mid.y + 56f, mid.width - 40f, 64f));
            Gui.Para(new Rect(mid.x + 22f, mid.y + 140f, mid.width - 44f, 200f),
                "Cristais, materiais e experiência valem para o grupo todo. Quem cai pode ser reanimado: segure F perto dele. Se todos caírem, a partida acaba.",
                15, new Color(1f, 1f, 1f, 0.8f));
            if (NetHost)
            {
                // Counts start at 1 for the host. With 3 joined mates and 2 of them ready, the
                // button reads "3/4 prontos".
                int total = 1, ready = 1;
                foreach (var m in mates.Values) if (m.joined) { total++; if (m.ready) ready++; }
                // The button is drawn dimmed unless AllReady and the host's character is unlocked.
                // The && can also ignores clicks while it is not allowed.
                bool can = AllReady() && IsUnlocked(selChar);
                if (Gui.MenuButton(new Rect(mid.x + 40f, mid.yMax - 150f, mid.width - 80f, 66f), "COMEÇAR  (" + ready + "/" + total + " prontos)", "play", can ? 1 : 0, 24) && can)
                {
                    Sfx.Play(Snd.Click, 0.7f, 1.2f);
                    HostStartRun();
                    // Returns right after starting the run, so no more of the lobby is drawn this
                    // frame.
                    return;
                }
            }
            else if (Gui.MenuButton(new Rect(mid.x + 40f, mid.yMax - 150f, mid.width - 80f, 66f), lobbyReady ? "PRONTO!  (clique para trocar)" : "ESTOU PRONTO", "play", lobbyReady ? 1 : 0, 22))
            {
                // A client can always unready, but can become ready only on an unlocked character.
                // Each toggle sends its pick.
                if (lobbyReady || IsUnlocked(selChar))
                {
                    lobbyReady = !lobbyReady;
                    Sfx.Play(Snd.Click, 0.6f, lobbyReady ? 1.3f : 0.9f);
                    NetSendPick();
                }
            }
            if (Gui.Button(new Rect(mid.x + 40f, mid.yMax - 72f, mid.width - 80f, 50f), NetHost ? "FECHAR A SALA" : "SAIR DA SALA", Gui.PanelLight, 17)) NetLeaveToRooms("");
            if (!string.IsNullOrEmpty(netStatus))
                Gui.TextFit(new Rect(W / 2f - 620f, 704f, 1240f, 26f), netStatus, 16, StatusIsError ? new Color(1f, 0.6f, 0.5f) : NetBlue, TextAnchor.MiddleCenter, 1);
        }

        void LobbyPick(int dir)
        {
            // Loads progress if the unlocked set is still null.
            if (unlocked == null) LoadProgress();
            int n = Chars.Length;
            for (int k = 1; k <= n; k++)
            {
                // Wraps in both directions: with 5 characters, selChar 0 and dir -1, k = 1 gives
                // ((-1 % 5) + 5) % 5 = 4. Up to n steps are tried, and k = n lands back on the
                // current character. With none unlocked, nothing changes.
                int c = ((selChar + dir * k) % n + n) % n;
                if (!IsUnlocked(c)) continue;
                selChar = c;
                PlayerPrefs.SetInt(PrefLast, selChar);
                Sfx.Play(Snd.Click, 0.5f, 1.2f);
                // The new pick is saved and sent: the host broadcasts the lobby, a client sends
                // its pick.
                if (NetHost) NetSendLobby(); else NetSendPick();
                return;
            }
        }

        // Companheiros na tela durante a partida: nomes, vida e quem está caído.
        void DrawOnlineHud()
        {
            // Needs an online session and a camera. Rows start 300 px down and stack 52 px apart.
            if (!NetOn || cam == null) return;
            float y = 300f;
            Rect box = new Rect(30f, y, 250f, 0f);
            foreach (var m in mates.Values)
            {
                if (!m.joined) continue;
                SurvivorsCharacter c = Chars[Mathf.Clamp(m.ch, 0, Chars.Length - 1)];
                bool down = MateDown(m);
                // The bar is 0 with no fighter or a mate not alive. Max(1, maxHp) keeps a zero
                // maxHp from dividing by zero.
                float hp = m.f != null && m.alive ? Mathf.Clamp01(m.f.hp / Mathf.Max(1f, m.f.maxHp)) : 0f;
                Rect r = new Rect(box.x, y, box.width, 46f);
                Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.7f), 10f);
                Gui.RoundFrame(r, new Color(c.color.r, c.color.g, c.color.b, 0.6f), 1.2f, 10f);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(r.x + 10f, r.y + 2f, r.width - 80f, 22f), m.name, 15, Color.white, TextAnchor.MiddleLeft, 1);
                Loc.Suspend = false;
                // The label is chosen in order: CAÍDO when down, FORA when not alive, otherwise
                // the mate's level.
                Gui.Text(new Rect(r.xMax - 74f, r.y + 2f, 64f, 22f), down ? "CAÍDO" : !m.alive ? "FORA" : "Nv " + m.lvl, 13,
                    down ? DownRed : Gui.GlassSub, TextAnchor.MiddleRight, 1);
                Gui.Bar(new Rect(r.x + 10f, r.y + 28f, r.width - 20f, 8f), hp, down ? DownRed : new Color(0.45f, 0.95f, 0.55f), new Color(0.1f, 0.05f, 0.05f, 0.8f));
                y += 52f;
                // nome flutuando sobre o companheiro
                if (m.f == null) continue;
                // The label is placed 2.6 units above the fighter. sp.z <= 0 means behind the
                // camera, so it is skipped.
                Vector3 sp = cam.WorldToScreenPoint(m.f.transform.position + Vector3.up * 2.6f);
                if (sp.z <= 0f) continue;
                // Screen pixels become GUI units by dividing by Gui.Scale, with y flipped from
                // screen-up to GUI-down.
                float sx = sp.x / Gui.Scale, sy = (Screen.height - sp.y) / Gui.Scale;
                // Labels more than 50 px off the sides or 30 px off the top or bottom are skipped.
                if (sx < -50f || sx > Gui.W + 50f || sy < -30f || sy > Gui.H + 30f) continue;
                Loc.Suspend = true;
                Gui.Text(new Rect(sx - 90f, sy - 14f, 180f, 24f), m.name, 15, down ? DownRed : c.color, TextAnchor.MiddleCenter, 2);
                Loc.Suspend = false;
            }
        }

        // Pausa online: o mundo não para, só abre o menu.
        void DrawOnlinePause()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.45f));
            Plaque(new Rect(Gui.W / 2f - 380f, Gui.H * 0.3f - 30f, 760f, Gui.H * 0.3f + 60f), HudGold, CamDistMax, true);
            Gui.Text(new Rect(0, Gui.H * 0.3f - 20f, Gui.W, 60f), "MENU", 50, Color.white, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, Gui.H * 0.3f + 40f, Gui.W, 24f), "a partida continua rodando para o grupo", 16, NetBlue, TextAnchor.MiddleCenter, 1);
            float by = Gui.H * 0.3f + 90f;
            // Closing the menu only clears paused, since the world never stopped.
            if (Gui.Button(new Rect(Gui.W / 2f - 160f, by, 320f, 56f), "CONTINUAR", Gui.Accent, 22)) paused = false;
            if (NetHost && Gui.Button(new Rect(Gui.W / 2f - 160f, by + 66f, 320f, 50f), "VOLTAR AO LOBBY", Gui.PanelLight, 18)) { paused = false; HostBackToLobby(); return; }
            // The leave button moves down 60 px when the host's extra lobby button is present.
            if (Gui.Button(new Rect(Gui.W / 2f - 160f, by + (NetHost ? 126f : 66f), 320f, 50f), NetHost ? "FECHAR A SALA" : "SAIR DA SALA", Gui.PanelLight, 18)) { paused = false; NetLeaveToRooms(""); }
        }

        // Fantasma: assistindo um companheiro até a próxima etapa.
        void DrawGhost()
        {
            // Alpha pulses between 0.4 and 1.0 on unscaled time, so it keeps moving whatever the
            // time scale.
            float a = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 3f);
            Rect r = new Rect(Gui.W / 2f - 300f, Gui.H - 170f, 600f, 64f);
            Plaque(r, DownRed, 14f, true);
            string who = SpectateName();
            Loc.Suspend = true;
            // With no one to spectate, the plaque reads "VOCÊ CAIU" instead of a name.
            Gui.TextFit(new Rect(r.x + 20f, r.y + 4f, r.width - 40f, 30f), string.IsNullOrEmpty(who) ? "VOCÊ CAIU" : "ASSISTINDO  " + who, 22, new Color(1f, 1f, 1f, a), TextAnchor.MiddleCenter, 2);
            Loc.Suspend = false;
            Gui.Text(new Rect(r.x, r.y + 34f, r.width, 24f), "você volta no começo da próxima etapa  •  Espaço troca a câmera", 14, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
        }

        // Fim da jornada: concluir a partida ou seguir para o Além.
        void DrawFinalChoice()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.01f, 0.02f, 0.05f, 0.6f));
            Rect p = new Rect(Gui.W / 2f - 520f, Gui.H * 0.24f, 1040f, 440f);
            Plaque(p, LumenCyan, CamDistMax, true);
            Titles.VoxelText(new Rect(p.x, p.y + 20f, p.width, 64f), "JORNADA COMPLETA", 48, LumenCyan, 1f, 3, TextAnchor.MiddleCenter, false);
            OrnateRule(p.center.x, p.y + 94f, 280f, 1f, HudGold);
            Gui.Text(new Rect(p.x, p.y + 104f, p.width, 28f), PhaseName + "  •  " + DiffTag + "  •  " + Clock(runClock), 18, HudSub, TextAnchor.MiddleCenter, 1);
            Rect a = new Rect(p.x + 40f, p.y + 150f, p.width / 2f - 60f, 200f);
            Rect b = new Rect(p.center.x + 20f, p.y + 150f, p.width / 2f - 60f, 200f);
            Gui.RoundRect(a, new Color(0.1f, 0.2f, 0.24f, 0.8f), 16f);
            Gui.RoundFrame(a, LumenCyan, 1.5f, 16f);
            Gui.Text(new Rect(a.x, a.y + 14f, a.width, 34f), "CONCLUIR", 28, LumenCyan, TextAnchor.MiddleCenter, 2);
            Gui.Para(new Rect(a.x + 20f, a.y + 58f, a.width - 40f, 80f), "Encerra a partida como vitória e guarda a pontuação.", 16, new Color(1f, 1f, 1f, 0.85f));
            Gui.RoundRect(b, new Color(0.16f, 0.08f, 0.24f, 0.8f), 16f);
            Gui.RoundFrame(b, BeyondCol, 1.5f, 16f);
            Gui.Text(new Rect(b.x, b.y + 14f, b.width, 34f), "SEGUIR PARA O ALÉM", 28, BeyondCol, TextAnchor.MiddleCenter, 2);
            Gui.Para(new Rect(b.x + 20f, b.y + 58f, b.width - 40f, 80f), "A horda sombria cresce sem fim. Sobreviva o quanto puder para subir no ranking.", 16, new Color(1f, 1f, 1f, 0.85f));
            // Clicks are ignored until 0.4 unscaled seconds after menuT. Each choice returns at
            // once because the state changes.
            bool ready = Time.unscaledTime - menuT > 0.4f;
            if (Gui.Button(new Rect(a.x + 30f, a.yMax - 64f, a.width - 60f, 50f), "CONCLUIR", LumenCyan, 20) && ready) { ChooseConclude(); return; }
            if (Gui.Button(new Rect(b.x + 30f, b.yMax - 64f, b.width - 60f, 50f), "SEGUIR", BeyondCol, 20) && ready) { ChooseBeyond(); return; }
        }

        // Online: enquanto o host decide no Cristal de Lumenrael, os outros esperam.
        void DrawFinalWaiting()
        {
            // Shown only to clients during finalCalm and not in endless mode.
            if (!NetClient || !finalCalm || endless) return;
            float a = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 3f);
            Rect r = new Rect(Gui.W / 2f - 330f, Gui.H * 0.2f, 660f, 52f);
            Plaque(r, LumenCyan, 14f, true);
            Gui.TextFit(new Rect(r.x + 16f, r.y, r.width - 32f, r.height), "JORNADA COMPLETA  •  o host decide: concluir ou seguir para o Além", 18,
                new Color(LumenCyan.r, LumenCyan.g, LumenCyan.b, a), TextAnchor.MiddleCenter, 1);
        }
    }
}
