/*
 * Runs the Bravanix online lobby, the in-game online overlay, per-world character progression and
 * the sea meshes. The lobby is immediate-mode GUI redrawn every frame: it loads the world list
 * when needed, refreshes the room list on a timer, and sends join and create clicks to the Net*
 * methods, while a non-null passAsk switches to a password modal that disables everything beneath
 * it. Progress lives in prog, a WorldSave that is read and written as JSON and repaired by
 * FixProgress after every load or creation. ApplyStats pushes prog into the player, and GainXp and
 * the passive-tree UI call it again whenever levels or tree choices change. BuildWater creates a
 * dynamic wave grid mesh and then a fading far-sea ring around it, both drawn with the same
 * shader.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class BravanixMode : MonoBehaviour
    {
        public float Air01 => air;
        public bool Diving => diving;

        // ------- SALAS (igual à Arena): listar, criar com senha e nome, entrar em uma -------

        void DrawOnlineMenu()
        {
            // worldList is cached between frames and set back to null by VOLTAR, so the next visit
            // to this menu reloads the worlds.
            if (worldList == null) worldList = ListWorlds();
            // Refreshes automatically once more than 10 seconds of unscaled time have passed since
            // roomsT, and never while a refresh is still in flight. Unscaled time keeps this
            // working when the game's timeScale is changed.
            if (!roomsBusy && Time.unscaledTime - roomsT > 10f) NetRefreshRooms();
            // While a room password is being asked for, the lobby controls below are disabled and
            // the modal is drawn last, on top of them.
            bool modal = passAsk != null;
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.6f));
            Gui.OrnateTitle(Gui.W / 2f, 92f, "Bravanix", 64, 260f, 1f);
            Gui.Text(new Rect(0f, 140f, Gui.W, 28f), "JOGAR ONLINE  •  salas com os amigos, igual à Arena  •  teste", 17, new Color(0.7f, 0.92f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
            // GUI.enabled is false while the modal is open or a network operation is running,
            // which greys out and blocks every control drawn until it is restored below.
            GUI.enabled = !modal && !netBusy;

            // lista das salas abertas
            var list = new Rect(Gui.W / 2f - 620f, 200f, 560f, 560f);
            Gui.GlassPanel(list, 22f);
            Gui.Text(new Rect(list.x + 24f, list.y + 18f, 300f, 30f), "SALAS ABERTAS", 22, Color.white, TextAnchor.MiddleLeft, 1);
            // The button is evaluated first so it is always drawn; the roomsBusy check only stops
            // a second refresh from starting while one is running.
            if (Gui.Button(new Rect(list.xMax - 150f, list.y + 14f, 126f, 40f), roomsBusy ? "..." : "Atualizar", Gui.PanelLight, 15, false) && !roomsBusy) NetRefreshRooms();
            var view = new Rect(list.x + 16f, list.y + 64f, list.width - 32f, 330f);
            // Content height is 76 px per room but never less than the view. For example, 6 rooms
            // give 456 px against a 330 px view, so the list scrolls.
            roomsScroll = GUI.BeginScrollView(view, roomsScroll, new Rect(0f, 0f, view.width - 18f, Mathf.Max(view.height, rooms.Count * 76f)));
            for (int i = 0; i < rooms.Count; i++)
            {
                var r = rooms[i];
                var row = new Rect(0f, i * 76, view.width - 22f, 68f);
                bool hover = row.Contains(Event.current.mousePosition);
                Gui.RoundRect(row, new Color(1f, 1f, 1f, hover ? 0.14f : 0.06f), 12f);
                // Loc.Suspend is switched on only around the user-supplied room, world and host
                // texts and cleared right after. Keep the pair balanced so later labels are not
                // affected.
                Loc.Suspend = true;
                Gui.TextFit(new Rect(row.x + 18f, row.y + 8f, row.width - 250f, 28f), r.name, 19, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(row.x + 18f, row.y + 36f, row.width - 250f, 22f), r.world + "  •  " + r.host, 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                Loc.Suspend = false;
                // A full room still draws its ENTRAR button, but a click on it is ignored.
                bool full = r.players >= r.max;
                Gui.Text(new Rect(row.xMax - 236f, row.y + 12f, 80f, 22f), r.players + "/" + r.max, 16, full ? new Color(1f, 0.6f, 0.5f) : new Color(0.7f, 1f, 0.8f), TextAnchor.MiddleRight, 1);
                if (r.locked)
                    Gui.Text(new Rect(row.xMax - 236f, row.y + 36f, 80f, 20f), "com senha", 12, new Color(1f, 0.85f, 0.55f), TextAnchor.MiddleRight, 0);
                if (Gui.MenuButton(new Rect(row.xMax - 146f, row.y + 12f, 132f, 44f), "ENTRAR", null, 4, 17) && !full)
                {
                    // A locked room does not join directly: it opens the password modal with an
                    // empty field.
                    if (r.locked) { passAsk = r; passField = ""; }
                    else NetJoin(r.id, "", "", r.name);
                }
            }
            // The empty-list message shows, in order of priority, the search in progress, the last
            // error, or an invitation to create a room.
            if (rooms.Count == 0)
                Gui.Text(new Rect(0f, 20f, view.width - 22f, 26f), roomsBusy ? "Procurando salas..." : roomsErr.Length > 0 ? roomsErr : "Nenhuma sala aberta agora. Crie uma ao lado!", 16, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            GUI.EndScrollView();
            Gui.Text(new Rect(list.x + 24f, list.y + 412f, 400f, 24f), "Entrar com o código da sala", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // The code field is upper-cased every frame, so the field shows and sends upper case,
            // with at most 12 characters.
            joinCodeField = Gui.Field(new Rect(list.x + 24f, list.y + 440f, 300f, 50f), joinCodeField, 12, false, "arivCode").ToUpperInvariant();
            // Joining by code passes an empty room id and the typed code, and puts the trimmed
            // code where a list join passes the room name.
            if (Gui.MenuButton(new Rect(list.x + 340f, list.y + 440f, 196f, 50f), "ENTRAR", null, 2, 18)) NetJoin("", joinCodeField, "", joinCodeField.Trim());
            Gui.Text(new Rect(list.x + 24f, list.y + 504f, list.width - 48f, 40f), "Seu inventário e progresso no mundo de cada host ficam salvos neste computador.", 13, Gui.GlassHint, TextAnchor.MiddleLeft, 0);

            // criar sala
            var make = new Rect(Gui.W / 2f + 60f, 200f, 560f, 560f);
            Gui.GlassPanel(make, 22f);
            Gui.Text(new Rect(make.x + 24f, make.y + 18f, 400f, 30f), "CRIAR SALA", 22, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(make.x + 24f, make.y + 60f, 300f, 24f), "Nome da sala", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            roomNameField = Gui.Field(new Rect(make.x + 24f, make.y + 86f, make.width - 48f, 46f), roomNameField, 28, false, "arivRoom");
            Gui.Text(new Rect(make.x + 24f, make.y + 142f, 300f, 24f), "Senha (opcional)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            roomPassField = Gui.Field(new Rect(make.x + 24f, make.y + 168f, 300f, 46f), roomPassField, 20, true, "arivRoomPass");
            Gui.Text(new Rect(make.x + 344f, make.y + 142f, 200f, 24f), "Jogadores", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // The player limit is kept within 2 to 8 by the two buttons.
            if (Gui.Button(new Rect(make.x + 344f, make.y + 168f, 46f, 46f), "-", Gui.PanelLight, 22, false)) roomMaxField = Mathf.Max(2, roomMaxField - 1);
            Gui.Text(new Rect(make.x + 394f, make.y + 168f, 96f, 46f), roomMaxField.ToString(), 24, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(make.x + 490f, make.y + 168f, 46f, 46f), "+", Gui.PanelLight, 22, false)) roomMaxField = Mathf.Min(8, roomMaxField + 1);
            Gui.Text(new Rect(make.x + 24f, make.y + 226f, 400f, 24f), "Mundo (o seu mundo vira o da sala)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            var worlds = new Rect(make.x + 16f, make.y + 254f, make.width - 32f, 206f);
            // Resets the selection when the world list has become shorter than the stored index.
            if (hostPick >= worldList.Count) hostPick = 0;
            hostWorldScroll = GUI.BeginScrollView(worlds, hostWorldScroll, new Rect(0f, 0f, worlds.width - 18f, Mathf.Max(worlds.height, worldList.Count * 50f)));
            for (int i = 0; i < worldList.Count; i++)
            {
                var w = worldList[i];
                var row = new Rect(0f, i * 50, worlds.width - 22f, 44f);
                bool sel = i == hostPick;
                Gui.RoundRect(row, sel ? new Color(1f, 0.85f, 0.5f, 0.22f) : new Color(1f, 1f, 1f, row.Contains(Event.current.mousePosition) ? 0.12f : 0.05f), 10f);
                if (sel) Gui.RoundFrame(row, new Color(1f, 0.85f, 0.5f, 0.9f), 2f, 10f);
                Gui.TextFit(new Rect(row.x + 14f, row.y + 4f, row.width - 28f, 22f), w.name, 16, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(row.x + 14f, row.y + 24f, row.width - 28f, 16f), "semente " + w.seed + "  •  " + VoxelGen.StyleName(w.seed, w.version), 11, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // An invisible button covering the whole row selects the world. It is drawn after
                // the row's visuals so it receives the click.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none)) hostPick = i;
            }
            if (worldList.Count == 0)
                Gui.Text(new Rect(0f, 16f, worlds.width - 22f, 24f), "Crie um mundo primeiro no menu anterior.", 15, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            GUI.EndScrollView();
            bool canCreate = worldList.Count > 0;
            // Creating a room needs at least one world and no pending network operation. The index
            // is clamped again so it always points into the list.
            if (Gui.MenuButton(new Rect(make.x + 24f, make.yMax - 84f, make.width - 48f, 62f), netBusy ? "CONECTANDO..." : "CRIAR SALA", null, 4, 22) & canCreate && !netBusy)
                NetCreateRoom(worldList[Mathf.Clamp(hostPick, 0, worldList.Count - 1)], roomNameField, roomPassField, roomMaxField);
            GUI.enabled = true;

            if (!string.IsNullOrEmpty(netStatus))
            {
                // The status colour is chosen by the message's opening word: texts starting with
                // these Portuguese prefixes are shown in red as errors, and all others in blue. A
                // new error message must start with one of them, or be added here, to be shown as
                // an error.
                bool bad = netStatus.StartsWith("Não") || netStatus.StartsWith("Saia") || netStatus.StartsWith("A sala")
                    || netStatus.StartsWith("O host") || netStatus.StartsWith("Senha") || netStatus.StartsWith("Versão");
                Gui.TextFit(new Rect(Gui.W / 2f - 620f, 780f, 1240f, 30f), netStatus, 18, bad ? new Color(1f, 0.6f, 0.5f) : new Color(0.6f, 0.9f, 1f), TextAnchor.MiddleCenter, 1);
            }
            // The weapon index is clamped to 0–41, the same 42 weapons that FixProgress sizes its
            // per-weapon arrays for.
            Gui.Text(new Rect(0f, Gui.H - 130f, Gui.W, 24f), "Online: o host é o dono do mundo  •  o tempo não para na pausa  •  arma inicial de quem entra: " + WeaponRegistry.Names[Mathf.Clamp(pickWeapon, 0, 41)], 15, new Color(1f, 1f, 1f, 0.65f), TextAnchor.MiddleCenter, 1);
            // Disables the back button again so it cannot be pressed underneath the modal or
            // during a connection.
            GUI.enabled = !modal && !netBusy;
            if (Gui.Button(new Rect(Gui.W / 2f - 140f, Gui.H - 96f, 280f, 56f), "VOLTAR", Gui.PanelLight, 22, false))
            {
                st = St.Menu;
                worldList = null;
                netStatus = "";
            }
            GUI.enabled = true;
            // The modal is drawn after GUI.enabled is restored, so its own controls stay active.
            if (modal) DrawPassModal();
        }

        /// <summary>Pede a senha de uma sala trancada antes de entrar.</summary>
        void DrawPassModal()
        {
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.55f));
            var r = new Rect(Gui.W / 2f - 300f, Gui.H / 2f - 130f, 600f, 260f);
            Gui.GlassPanel(r, 22f);
            Gui.TextFit(new Rect(r.x + 30f, r.y + 22f, r.width - 60f, 32f), passAsk.name, 22, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(r.x, r.y + 58f, r.width, 22f), "Senha da sala", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
            passField = Gui.Field(new Rect(r.x + 60f, r.y + 86f, r.width - 120f, 48f), passField, 20, true, "arivJoinPass");
            // Pulls keyboard focus back to the password field, but only during Repaint so input
            // events for the same frame are not disturbed.
            if (Event.current.type == EventType.Repaint && GUI.GetNameOfFocusedControl() != "arivJoinPass")
                GUI.FocusControl("arivJoinPass");
            // Returns straight after JoinAsked, so the rest of the modal is not drawn in that
            // frame.
            if (Gui.MenuButton(new Rect(r.x + 40f, r.yMax - 86f, 240f, 56f), "ENTRAR", null, 4, 20)) { JoinAsked(); return; }
            if (Gui.Button(new Rect(r.xMax - 280f, r.yMax - 86f, 240f, 56f), "Cancelar", Gui.PanelLight, 20, false)) passAsk = null;
            Gui.Text(new Rect(r.x, r.yMax - 26f, r.width, 20f), "Enter entra  •  Esc cancela", 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        /// <summary>Tela de espera enquanto entra na sala; CANCELAR volta ao menu.</summary>
        void DrawJoining()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.85f));
            Gui.OrnateTitle(Gui.W / 2f, Gui.H * 0.42f, string.IsNullOrEmpty(roomTitle) ? "Sala online" : roomTitle, 44, 200f, 1f);
            float ph = Time.unscaledTime;
            for (int i = 0; i < 3; i++)
            {
                // The three dots pulse one after another. Alpha ranges from 0.35 to 1, each dot
                // lags the previous one by 0.8 rad, and one cycle lasts 2π/5, about 1.26 s.
                float a = 0.35f + 0.65f * Mathf.Max(0f, Mathf.Sin(ph * 5f - i * 0.8f));
                Gui.RoundRect(new Rect(Gui.W / 2f - 30f + i * 22f, Gui.H * 0.50f, 12f, 12f), new Color(0.55f, 0.85f, 1f, a), 6f);
            }
            Gui.TextFit(new Rect(Gui.W / 2f - 500f, Gui.H * 0.50f + 30f, 1000f, 26f), string.IsNullOrEmpty(netStatus) ? "entrando na sala..." : netStatus, 17, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, 1);
            // Cancelling leaves through NetLeaveToMenu with an empty message.
            if (Gui.Button(new Rect(Gui.W / 2f - 140f, Gui.H * 0.5f + 90f, 280f, 56f), "CANCELAR", Gui.PanelLight, 20, false)) NetLeaveToMenu("", true);
        }

        /// <summary>Quadro do online dentro do jogo: código da sala (ou o host), quantos jogadores e quem chegou.</summary>
        void DrawOnlineHud()
        {
            if (!NetOn) return;
            // Counts the local player plus the mates. The host counts only mates marked ready,
            // while a client counts all of them, which matches the rows the loop below draws.
            int n = 1; foreach (var m in mates.Values) if (!NetHost || m.ready) n++;
            // The box grows by 24 px per listed player. For example, 3 players give 62 + 72 = 134
            // px.
            var box = new Rect(24f, 24f, 300f, 62f + n * 24f);
            Gui.RoundRect(box, new Color(0.03f, 0.05f, 0.09f, 0.55f), 12f);
            Gui.Text(new Rect(box.x + 14f, box.y + 8f, box.width - 28f, 22f), NetHost ? "SALA ONLINE  •  código " + NetCode : "SALA ONLINE  •  host " + hostName, 14, new Color(0.6f, 0.9f, 1f), TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(box.x + 14f, box.y + 30f, box.width - 28f, 18f), n + " jogador(es)", 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            float ly = box.y + 54f;
            Gui.TextFit(new Rect(box.x + 14f, ly, box.width - 28f, 22f), LoadName() + "  (você)", 14, Color.white, TextAnchor.MiddleLeft, 1);
            ly += 24f;
            Loc.Suspend = true;
            foreach (var m in mates.Values)
            {
                if (NetHost && !m.ready) continue;
                // A mate whose fighter m.f is null is listed faded instead of in blue.
                bool here = m.f != null;
                Gui.TextFit(new Rect(box.x + 14f, ly, box.width - 70f, 22f), m.name, 14, here ? new Color(0.75f, 0.9f, 1f) : new Color(1f, 1f, 1f, 0.45f), TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(box.xMax - 66f, ly, 52f, 22f), "nv " + m.level, 12, Gui.GlassSub, TextAnchor.MiddleRight, 0);
                ly += 24f;
            }
            Loc.Suspend = false;
            DrawMateTags();
        }

        /// <summary>Rótulo sobre cada amigo por perto: nome, nível e barra de vida acima da cabeça.</summary>
        void DrawMateTags()
        {
            if (cam == null || player == null) return;
            Vector3 lo = player.transform.position;
            Loc.Suspend = true;
            foreach (var kv in mates)
            {
                var m = kv.Value;
                var f = m.f;
                if (f == null || !f.IsAlive) continue;
                Vector3 at = f.transform.position + Vector3.up * 2.55f;
                // Tags are drawn only for mates within 45 units, compared as squared distances to
                // avoid a square root.
                if ((at - lo).sqrMagnitude > 45f * 45f) continue;
                var sp = cam.WorldToScreenPoint(at);
                // Skips points behind the camera or closer than 0.5 units in front of it.
                if (sp.z < 0.5f) continue;
                // Converts screen pixels to GUI units: Y is flipped because screen space starts at
                // the bottom, and both axes are divided by Gui.Scale.
                float sx = sp.x / Gui.Scale; float sy = (Screen.height - sp.y) / Gui.Scale;
                Gui.Text(new Rect(sx - 120f, sy - 26f, 240f, 22f), m.name + "  nv " + m.level, 15, new Color(0.7f, 0.9f, 1f), TextAnchor.MiddleCenter, 1);
                var bar = new Rect(sx - 36f, sy - 2f, 72f, 6f);
                Gui.Rect(bar, new Color(0f, 0f, 0f, 0.55f));
                // The inner bar is 70 px times HpFrac wide and fades from red to green. For
                // example, HpFrac 0.5 gives a 35 px half-way colour.
                Gui.Rect(new Rect(bar.x + 1f, bar.y + 1f, (bar.width - 2f) * f.HpFrac, bar.height - 2f),
                    Color.Lerp(new Color(0.9f, 0.3f, 0.25f), new Color(0.4f, 0.9f, 0.5f), f.HpFrac));
            }
            Loc.Suspend = false;
        }

        // --------- PROGRESSO: contas com xp/nível 1-50, árvore de passivas e inventário ---------

        void NewProgress()
        {
            // A fresh save starts at level 1 with the current weapon, and FixProgress then fills
            // in every list and array.
            prog = new WorldSave { level = 1, xp = 0, weapon = weaponId };
            FixProgress();
        }

        void FixProgress()
        {
            if (prog == null) prog = new WorldSave();
            // n is the weapon count. Per-weapon arrays get n entries, the loadout gets two per
            // weapon (84), and class arrays get 6.
            int n = 42;
            prog.passives ??= new List<int>();
            prog.items ??= new List<Item>();
            // Grow only ever lengthens arrays, keeping the saved values and padding with zeros, so
            // older or partial saves load without index errors.
            prog.loadout = Grow(prog.loadout, n * 2);
            prog.weaponXp = Grow(prog.weaponXp, n);
            prog.weaponEquip = Grow(prog.weaponEquip, n);
            prog.weaponTier = Grow(prog.weaponTier, n);
            prog.classLevel = Grow(prog.classLevel, 6);
            prog.classXp = Grow(prog.classXp, 6);
            if (prog.ranks == null || prog.ranks.Length < SkillTree.Count)
                prog.ranks = Grow(prog.ranks, SkillTree.Count);
            // When equipped or buffSlots is missing or too short it is replaced outright with -1
            // entries, and any previous contents are dropped.
            if (prog.equipped == null || prog.equipped.Length < 3) prog.equipped = new[] { -1, -1, -1 };
            if (prog.buffSlots == null || prog.buffSlots.Length < 4) prog.buffSlots = new[] { -1, -1, -1, -1 };
            // prog.weapon is always overwritten with the weapon currently chosen in weaponId,
            // clamped to a valid index, whatever the save held.
            prog.weapon = Mathf.Clamp(weaponId, 0, n - 1);
            int w = prog.weapon;
            // When the item recorded as equipped for this weapon is not in the inventory, a new
            // weapon item is created and its uid is stored as equipped.
            if (prog.FindItem(prog.weaponEquip[w]) == null)
            {
                var it = prog.AddItem(new Item { type = ItemType.Weapon, weaponType = w, name = WeaponRegistry.Names[w] });
                prog.weaponEquip[w] = it.uid; // a arma trazida vem EQUIPADA
            }
            prog.equipped[0] = w; // a arma escolhida é sempre a titular deste mundo
            // Repairs saves whose level is below 1.
            if (prog.level < 1) prog.level = 1;
        }

        /// <summary>
        /// Returns the same array when it is already at least n long, otherwise a zero-padded copy.
        /// For example, [5,7] with n = 4 gives [5,7,0,0]. It never shortens an array.
        /// </summary>
        static int[] Grow(int[] a, int n)
        {
            if (a != null && a.Length >= n) return a;
            var r = new int[n];
            if (a != null) Array.Copy(a, r, a.Length);
            return r;
        }

        /// <summary>
        /// Returns an empty string when there is no progress.
        /// </summary>
        string ProgressJson() => prog != null ? JsonUtility.ToJson(prog) : "";

        void ProgressFromJson(string json)
        {
            // Empty input or any deserialization exception gives fresh progress; otherwise the
            // loaded save is repaired, so prog is never null afterwards.
            try { prog = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<WorldSave>(json); }
            catch { prog = null; }
            if (prog == null) NewProgress();
            else FixProgress();
        }

        /// <summary>Aplica o nível e a árvore nos status do jogador e nos slots e habilidades da arma.</summary>
        void ApplyStats(bool fullHeal)
        {
            if (player == null || prog == null) return;
            var s = PassiveTree.Compute(prog, prog.weapon);
            int lv = prog.level;
            // A full heal refills HP. Otherwise the current HP fraction is kept across the change
            // in maxHp.
            float hpFrac = fullHeal ? 1f : player.HpFrac;
            // Each level above 1 adds 7% to HP and damage. For example, level 10 gives 1.63 and
            // level 50 gives 4.43.
            float lvMul = 1f + 0.07f * (lv - 1);
            player.level = lv;
            // For example, a weapon with 100 base HP at level 10 with a +0.2 tree bonus gives 100
            // × 0.6 × 1.63 × 1.2 ≈ 117.4.
            player.maxHp = player.weapon.MaxHp * 0.6f * lvMul * (1f + s.hp);
            player.damageMult = lvMul * (1f + s.dmg);
            // Floors keep damage taken at or above 40%, cooldowns at or above 45% and the dodge
            // cooldown at or above 40%, however large the tree bonuses get.
            player.damageTakenMult = Mathf.Max(0.4f, 1f - s.taken);
            player.cooldownMult = Mathf.Max(0.45f, 1f - s.cdr);
            player.moveMult = 1f + s.move;
            player.critChance = 0.05f + s.crit;
            // Uses 1.75 as the crit multiplier when the tree supplies none.
            player.critMult = s.critMult > 0f ? s.critMult : 1.75f;
            player.atkSpeed = s.atkSpd;
            player.executeBonus = s.execute;
            player.ultGainMult = 1f + s.ultGain;
            player.lifesteal = s.lifesteal;
            player.regenPerSec = 0.015f + s.regen;
            player.chainChance = s.chain;
            player.dodgeCdMult = Mathf.Max(0.4f, 1f - s.dodgeCdr);
            player.knockResist = s.knockResist;
            player.weaponTierMult = 1f;

            if (player.weapon != null)
            {
                int wi = Mathf.Clamp(prog.weapon, 0, 41);
                player.weapon.unlockMask = s.unlockMask;
                player.weapon.SetSlots(prog.LoadoutA(wi), prog.LoadoutB(wi));
                // Copies skill bonuses only up to the shorter of the two arrays.
                for (int i = 0; i < player.weapon.poolDmg.Length && i < s.skillDmg.Length; i++)
                {
                    player.weapon.poolDmg[i] = s.skillDmg[i];
                    player.weapon.poolCdr[i] = s.skillCdr[i];
                }
                player.weapon.ultDmg = s.ultDmg;
            }
            // Setting HP last lets it use the new maxHp.
            player.hp = Mathf.Min(player.maxHp, player.maxHp * hpFrac);
        }

        void GainXp(int amount)
        {
            if (amount <= 0 || prog == null) return;
            // The gain is scaled by the player's ExpOut and rounded before it goes to both weapon
            // mastery and character level.
            amount = Mathf.RoundToInt(amount * (player != null ? player.ExpOut : 1f));
            // --- maestria da arma ---
            int w = Mathf.Clamp(prog.weapon, 0, prog.weaponXp.Length - 1);
            int lvBefore = prog.WeaponLevel(w);
            int maxLv = 0;
            // The mastery cap is the total XP for weapon levels 1 to 28. Weapon XP stops growing
            // there even after the character reaches level 50.
            for (int lv = 1; lv < 29; lv++) maxLv += WorldSave.WeaponXpFor(lv);
            prog.weaponXp[w] = Mathf.Min(maxLv, prog.weaponXp[w] + amount);
            int lvAfter = prog.WeaponLevel(w);
            // A floating text announces a weapon level-up, shown only when a player exists.
            if (lvAfter > lvBefore)
                if (player != null) Fx.Text(WeaponRegistry.Names[w] + " nível " + lvAfter + "!",
                    player.transform.position + Vector3.up * 3f, WeaponRegistry.Sample(w).FxColor, 0.9f, 1.6f);
            // --- nível do personagem ---
            if (prog.level >= 50) return;
            // The loop below can raise several levels from one large gain, carrying the leftover
            // XP forward.
            prog.xp += amount;
            bool up = false;
            while (prog.level < 50 && prog.xp >= WorldSave.XpToNext(prog.level))
            {
                prog.xp -= WorldSave.XpToNext(prog.level);
                prog.level++;
                up = true;
            }
            // At the level 50 cap the XP counter is cleared, so no XP is stored past the cap.
            if (prog.level >= 50) prog.xp = 0;
            if (!up || player == null) return;
            // A level-up reapplies stats with a full heal before the effects play.
            ApplyStats(true);
            Vector3 at = player.transform.position;
            LevelUpFx.Play(player, prog.level, "+1 ponto na árvore de passivas  •  aperte K", new Color(1f, 0.86f, 0.4f));
            Fx.Ring(at + Vector3.up * 0.1f, 0.4f, new Color(1f, 0.86f, 0.4f), 26, 7f, 0.15f, 0.2f, 0.8f);
            Fx.Burst(at + Vector3.up * 1.2f, new Color(1f, 0.9f, 0.5f), 24, 6f, 0.12f, 0.8f, 4f, 0.6f);
            Sfx.Play(Snd.Victory, 0.6f, 1.1f, 0f);
            FaceAnimator.Show(player, FaceExpr.Happy, 2.5f);
        }

        /// <summary>Quanto XP dá matar um inimigo: cresce com o nível dele, e bosses valem bem mais.</summary>
        int MobXp(Fighter m) => 10 + Mathf.Max(1, m.level) * 6 + (m.monsterDef != null && m.monsterDef.boss ? 120 : 0);

        void CloseTree()
        {
            if (!showTree) return;
            showTree = false;
            // Discarding the tree passes ApplyStats as a callback, so the player's stats are
            // refreshed against whatever the tree leaves in prog.
            WorldMode.I?.DiscardTreeFor(prog, () => ApplyStats(false));
        }

        // A árvore de passivas é desenhada pelo WorldMode; mexer nela reaplica os status do jogador.
        void DrawTreeUi()
        {
            var wm = WorldMode.I;
            if (wm == null || prog == null) { showTree = false; return; }
            // When DrawTreeFor returns false the tree closes and is discarded the same way as in
            // CloseTree.
            if (!wm.DrawTreeFor(prog, () => ApplyStats(false), () => { }))
            {
                showTree = false;
                wm.DiscardTreeFor(prog, () => ApplyStats(false));
            }
        }
        #region Oceano com ondas e mar aberto

        void BuildWater()
        {
            waveObj = new GameObject("Ondas");
            waveObj.transform.SetParent(root, false);
            // 32-bit indices allow grids with more than 65,535 vertices, and MarkDynamic suits a
            // mesh whose vertices are rewritten often.
            waveMesh = new Mesh { name = "ondas", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            waveMesh.MarkDynamic();
            // For example, WN = 4 gives 25 vertices and 4 × 4 × 6 = 96 triangle indices.
            int V = (WN + 1) * (WN + 1);
            waveVerts = new Vector3[V];
            waveCols = new Color32[V];
            var tris = new int[WN * WN * 6];
            int t = 0;
            for (int z = 0; z < WN; z++)
                for (int x = 0; x < WN; x++)
                {
                    int i = z * (WN + 1) + x;
                    // Each cell is split into two triangles using the vertex at i, the one to its
                    // right, and the two in the next row (i + WN + 1, i + WN + 2).
                    tris[t++] = i; tris[t++] = i + WN + 1; tris[t++] = i + 1;
                    tris[t++] = i + 1; tris[t++] = i + WN + 1; tris[t++] = i + WN + 2;
                }
            for (int z = 0; z <= WN; z++)
                for (int x = 0; x <= WN; x++)
                    waveVerts[z * (WN + 1) + x] = new Vector3((x - WN / 2f) * WC, 0f, (z - WN / 2f) * WC);
            waveMesh.vertices = waveVerts;
            waveMesh.triangles = tris;
            waveMesh.colors32 = waveCols;
            // Bounds are set by hand, 4 units tall, so culling does not depend on vertices that
            // start flat at height 0.
            waveMesh.bounds = new Bounds(Vector3.zero, new Vector3(WN * WC, 4f, WN * WC));
            waveObj.AddComponent<MeshFilter>().sharedMesh = waveMesh;
            var wr = waveObj.AddComponent<MeshRenderer>();
            var sh = Shader.Find("Sprites/Default");
            // Queue 3000 places the waves after the far sea (2999), so the waves draw over the
            // ring where they overlap.
            waveMat = new Material(sh) { renderQueue = 3000 };
            wr.sharedMaterial = waveMat;
            wr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            wr.receiveShadows = false;

            BuildFarSea(sh);
        }

        void BuildFarSea(Shader sh)
        {
            // Anel de água em volta das ondas animadas até a borda do mundo.
            farSea = new GameObject("MarAberto");
            farSea.transform.SetParent(root, false);
            float top = 52f;
            // The ring starts 16 units inside the wave area with alpha 0, so its inner edge fades
            // in underneath the waves.
            float land = top - 16f; // começa transparente por baixo das ondas
            // For example, a world radius of 10 gives an outer edge 176 units from the centre.
            float outer = (world.radius + 1) * 16; // borda do mundo
            float[] rr = { land, top, outer - 14f, outer };
            // The four radii form three bands: fade in from 36 to 52, fully opaque up to 14 units
            // from the edge, then fade out to the border.
            float[] aa = { 0f, 1f, 1f, 0f }; // as duas bordas do anel desvanecem
            int segs = 64;
            var fv = new List<Vector3>();
            var fc = new List<Color32>();
            var fi = new List<int>();
            for (int k = 0; k < rr.Length; k++)
                for (int i = 0; i < segs; i++)
                {
                    float ang = i * Mathf.PI * 2f / 64f;
                    fv.Add(new Vector3(Mathf.Cos(ang) * rr[k], 0f, Mathf.Sin(ang) * rr[k]));
                    fc.Add(new Color32(255, 255, 255, (byte)(aa[k] * 255f)));
                }
            for (int k = 0; k < rr.Length - 1; k++)
                for (int i = 0; i < segs; i++)
                {
                    // The modulo joins the last segment back to the first, closing each band into
                    // a full circle.
                    int o = k * segs + i, n = k * segs + (i + 1) % segs;
                    int q = o + segs, p2 = n + segs;
                    fi.Add(o); fi.Add(q); fi.Add(n); fi.Add(n); fi.Add(q); fi.Add(p2);
                }
            var fm = new Mesh { name = "marAberto" };
            fm.SetVertices(fv); fm.SetColors(fc); fm.SetTriangles(fi, 0);
            // The bounds cover the whole ring so it is not culled while any part of it is on
            // screen.
            fm.bounds = new Bounds(Vector3.zero, new Vector3(outer * 2f, 2f, outer * 2f));
            farSea.AddComponent<MeshFilter>().sharedMesh = fm;
            var fr = farSea.AddComponent<MeshRenderer>();
            farMat = new Material(sh) { renderQueue = 2999 };
            fr.sharedMaterial = farMat;
            fr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            fr.receiveShadows = false;
        }

        #endregion
    }
}
