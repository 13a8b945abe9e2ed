/*
 * Moves the player from the open world into the game hall and back, handles hall invites that
 * arrive over the world network, and builds voxel props and signs for the hall facade.
 * EnterGameHall runs the CanOpenGameHall checks, clears the player's poses, copies the party names
 * and saves the spot and camera framing, then sets toGameHall and ghExitFrame.
 * UpdateGameHallInvite calls Exit on a later frame. On return, RestoreGameHallView clears the
 * invite state and reapplies the saved framing. Incoming invites either go to GameHall.I or become
 * worldInvite, which DrawWorldInviteCard shows until F11 or a button accepts it (setting
 * PendingHallInvite) or declines it. The Gh* helpers build geometry under a given transform, and
 * GhIcon shares one material per mode through ghIconMats.
 */
using UnityEngine;

namespace SelvaNex
{
    // Salão de Jogos: viagem a partir do mundo, convites de amigos e peças de voxel da fachada
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Tests each blocking state in a fixed order and returns the first matching reason in why,
        /// so the player sees a single message. The null-player and loading test comes first so
        /// that the later checks can read player safely. why stays empty only when the result is
        /// true.
        /// </summary>
        private bool CanOpenGameHall(out string why)
        {
            why = "";
            if (!running || loading || player == null) { why = "o mundo ainda está carregando"; return false; }
            if (dead || !player.IsAlive) { why = "você está caído"; return false; }
            if (inDungeon || inOpen || inRaid || inArenaPvp || inCorruption) { why = "saia da masmorra antes"; return false; }
            // Only arenaQ of 2 or more blocks entry; a value of 1 passes here, and EnterGameHall
            // then takes the player out of the queue.
            if (arenaQ >= 2) { why = "sua partida da Arena PvP foi encontrada"; return false; }
            if (duelWith != 0) { why = "termine o duelo antes"; return false; }
            if (InCombat) { why = "você está em combate"; return false; }
            if (showTrade) { why = "termine a troca antes"; return false; }
            if (onBoat || Riding) { why = "desça do barco ou da montaria antes"; return false; }
            if (onTrain) { why = "desça do trem antes"; return false; }
            if (inSurvival) { why = "não dá para entrar pelo Mundo Survival"; return false; }
            if (inHome) { why = "saia da Ilha do Lar antes"; return false; }
            if (inOpening || Cinematic) { why = "termine a cena antes"; return false; }
            // Any pendingRealm of 0 or above counts as a trip already in progress.
            if (pendingRealm >= 0) { why = "espere a viagem terminar"; return false; }
            // mySword being set blocks entry in the same way as flying, wings or gliding.
            if (player.flying || wingsOn || mySword != null || player.gliding) { why = "pouse antes"; return false; }
            if (player.diving) { why = "saia da água antes"; return false; }
            if (karaSlot >= 0) { why = "saia do karaokê antes"; return false; }
            if (BmOn || buildLot != null) { why = "saia do modo construção antes"; return false; }
            // This is NetSync.Online, a separate flag from WorldNet.Online, which CallToGameHall
            // requires to be true.
            if (NetSync.Online) { why = "saia da sala online da Arena antes"; return false; }
            return true;
        }

        /// <summary>
        /// Called from F11, CallToGameHall and AcceptWorldInvite. It does not leave the world
        /// itself; it only arms the trip. The early return while toGameHall is set keeps repeated
        /// presses from re-taking the snapshot or re-running the checks.
        /// </summary>
        public void EnterGameHall()
        {
            if (toGameHall) return;
            if (!CanOpenGameHall(out var why))
            {
                Toast("Salão de Jogos", why, new Color(1f, 0.55f, 0.5f));
                // Clearing PendingHallInvite on refusal stops an accepted invite that could not be
                // used from carrying over into a later manual trip.
                PendingHallInvite = null;
                return;
            }
            // entrar na Arena PvP estando no salão seria esquisito: sai da fila
            if (arenaQ == 1)
            {
                ArenaLeaveQueue();
                AddChat("Arena PvP", "Você saiu da fila da Arena para entrar no Salão de Jogos.", HallGold);
            }
            // Sitting and mounting are undone before the spot, facing and camera are recorded, so
            // the saved values match a standing player.
            if (player.sitting) StandUp(false);
            if (player.mounted && mySword == null) Dismount();
            StopEmote();
            GlStopParkour(false);
            HallPartyNames.Clear(); // grupo novo a cada viagem
            // With no WorldNet instance the local id falls back to 0; then only a party entry
            // keyed 0 is skipped as self.
            uint me = WorldNet.I != null ? WorldNet.I.MyId : 0;
            foreach (var kv in partyNames)
                if (kv.Key != me && !string.IsNullOrEmpty(kv.Value))
                    HallPartyNames.Add(kv.Value);
            RecordLastSpot();
            // ponto de volta e enquadramento da câmera antes da viagem
            ghViewSpot = player.transform.position;
            ghViewFacing = player.facing;
            var cam = CameraRig.I;
            if (cam != null) { ghViewYaw = cam.followYaw; ghViewDist = cam.followDist; ghViewPitch = cam.followPitch; }
            // While ghViewPending is true, both GameHallKeepsSpot and RestoreGameHallView trust
            // the ghView* fields; it is cleared again on return.
            ghViewPending = true;
            RequestWho(); // levar os amigos do convite exige ver quem está online
            Sfx.Play(Snd.Portal, 0.7f, 1.1f);
            toGameHall = true;
            // UpdateGameHallInvite only exits once Time.frameCount is greater than this value, so
            // Exit never runs in the same frame as this call.
            ghExitFrame = Time.frameCount;
        }

        // o ponto de volta guardado vale quando a viagem saiu deste mesmo reino
        private bool GameHallKeepsSpot(int realm)
        {
            // All four conditions must hold. Example: leaving from realm 2 and asking about realm
            // 2 keeps the spot, as long as LastSpotValid agrees; asking about realm 3 does not,
            // even with a snapshot pending.
            return ghViewPending && Save.hasLast && Save.lastRealm == realm && LastSpotValid();
        }

        // volta do Salão de Jogos: restaura a direção e o enquadramento da câmera de antes da viagem
        private void RestoreGameHallView()
        {
            // The trip flags, auto-invite list and worldInvite are cleared before the
            // ghViewPending test, so they are reset even when there is no framing to restore.
            toGameHall = false;
            ghExitFrame = -1;
            HallAutoInvite.Clear(); // convite pendente não vale para a próxima ida
            worldInvite = null;
            if (!ghViewPending) return;
            ghViewPending = false;
            // se o personagem não está onde estava, o enquadramento de antes não se aplica a ele
            if (player == null || (player.transform.position - ghViewSpot).sqrMagnitude > 9f) return;
            // The facing is restored only if the saved vector is longer than 0.1, so a near-zero
            // facing is never applied.
            if (ghViewFacing.sqrMagnitude > 0.01f) player.facing = ghViewFacing;
            var cam = CameraRig.I;
            if (cam == null) return;
            cam.followYaw = ghViewYaw;
            cam.followDist = ghViewDist;
            cam.followPitch = ghViewPitch;
            // The snap comes after yaw, distance and pitch are all set, so the camera jumps
            // straight to the saved framing around a point followHeight above the player.
            cam.SnapTo(player.transform.position + Vector3.up * cam.followHeight, cam.followDist);
        }
        public bool HallFriendOnline(string name)
        {
            // The name is lowercased with the invariant culture, so mixed-case input matches a
            // lowercase key in onlineWho. Null or empty names always count as offline. The answer
            // reflects the last who list, which HallRequestWho asks to refresh.
            return !string.IsNullOrEmpty(name) && onlineWho.ContainsKey(name.ToLowerInvariant());
        }
        public void HallRequestWho() { RequestWho(); } // pedido consciente: atualiza a presença
        /// <summary>
        /// Both the server check and CanOpenGameHall run before any state changes, so a refusal
        /// leaves HallAutoInvite untouched. The friend's name is added once, compared ignoring
        /// case; the list is cleared again by RestoreGameHallView on return.
        /// </summary>
        private void CallToGameHall(string name) // amigo online: abre a sala e avisa o amigo por mensagem
        {
            if (string.IsNullOrWhiteSpace(name)) return;
            if (!WorldNet.Online || WorldNet.I == null)
            {
                Toast("Salão de Jogos", "convites só com o servidor online", new Color(1f, 0.55f, 0.5f));
                return;
            }
            if (!CanOpenGameHall(out var why))
            {
                Toast("Salão de Jogos", why, new Color(1f, 0.55f, 0.5f));
                return;
            }
            bool already = false;
            foreach (var n in HallAutoInvite) if (string.Equals(n, name, System.StringComparison.OrdinalIgnoreCase)) already = true;
            if (!already) HallAutoInvite.Add(name);
            // The chat message is addressed by name, since no player id is known here.
            WorldNet.I.SendToName(name, Pack(42, w => w.Write(Loc.T("Bora jogar no Salão de Jogos? Vou abrir uma sala e o convite chega já já."))));
            AddChat("Salão de Jogos", Loc.T("Abra ou entre numa sala: o convite vai sozinho para") + " " + name + ".", HallGold);
            EnterGameHall();
        }
        /// <summary>
        /// The payload holds either a decline, which carries the decliner's name, or an invite;
        /// payloads that fail to parse are dropped. When running is true, the result goes to chat
        /// and worldInvite; otherwise it goes to GameHall.I, and only if that hall was entered from
        /// the world.
        /// </summary>
        private void OnHallInviteRelay(uint from, byte[] payload) // convite do Salão de Jogos no chat
        {
            if (!HallInvite.Read(payload, out var inv, out var decline)) return;
            if (decline != null)
            {
                if (running) AddChat("Salão de Jogos", decline + " " + Loc.T("recusou o convite para o Salão de Jogos."), new Color(1f, 0.7f, 0.55f));
                else if (GameHall.I != null && GameHall.I.FromWorld) GameHall.I.OnInviteDeclined(decline);
                return;
            }
            if (inv == null) return;
            // The relay sender's id is stored so DeclineWorldInvite can answer by id instead of by
            // name.
            inv.fromId = from;
            // Invites for modes that HallModes reports as unavailable are dropped without notice,
            // on both paths.
            if (!HallModes.Available(inv.mode)) return;
            if (!running) // fora do mundo: o próprio salão trata o convite
            {
                if (GameHall.I != null && GameHall.I.FromWorld) GameHall.I.OnInvite(inv);
                return;
            }
            // A new invite is ignored while one is still shown and less than 3 s have passed since
            // the last accepted one. Example: an invite at 10.0 s is shown, one at 12.5 s is
            // dropped, and one at 13.5 s replaces it. A dropped invite does not move lastInviteAt.
            if (Time.unscaledTime - lastInviteAt < 3f && worldInvite != null) return; // ainda há um convite recente
            lastInviteAt = Time.unscaledTime;
            worldInvite = inv;
            AddChat("Salão de Jogos", InviteLine(inv) + " (" + Loc.T(HallModes.Get(inv.mode).name) + ").  " + Loc.T("F11 aceita."), HallGold);
            Sfx.Play(Snd.Gong, 0.5f, 1.35f);
        }
        private static string InviteLine(HallInvite inv)
        {
            // Each fixed fragment goes through Loc.T on its own, while the sender's name is joined
            // in untranslated.
            return inv.from + " " + Loc.T("te convidou para a") + " " + Loc.T(HallModes.RoomName(inv.slot)) + " " + Loc.T("do Salão de Jogos");
        }
        /// <summary>
        /// Runs every frame. A due exit is handled first and returns at once, so the lobby update
        /// and F11 are skipped on that frame. Otherwise it ages out the invite and then lets F11
        /// either accept the shown invite or open the hall directly.
        /// </summary>
        private void UpdateGameHallInvite() // viagem pendente ao Salão de Jogos e convite no mundo
        {
            // a troca de cena acontece no quadro seguinte ao do gatilho
            if (toGameHall && ghExitFrame >= 0 && Time.frameCount > ghExitFrame)
            {
                ghExitFrame = -1;
                Exit(false);
                return;
            }
            UpdateGameLobby(Time.deltaTime);
            var inv = worldInvite;
            // inv.at and this test both use unscaledTime. An invite received at 100 s is cleared
            // from 160 s onward, which also hides its card.
            if (inv != null && Time.unscaledTime - inv.at > 60f) { worldInvite = null; inv = null; }
            // F11 is ignored during a pending trip and while chat, a cutscene, menus, talk typing,
            // loading or debug have focus.
            if (!toGameHall && InputUtil.KeyDown(AVKey.F11) && !chatOpen && !cutOn && !menuOpen && !TalkTyping && !loading && !showDebug)
            {
                if (inv != null) { AcceptWorldInvite(inv); return; }
                EnterGameHall();
            }
        }
        /// <summary>
        /// worldInvite is cleared first. If CanOpenGameHall refuses, the invite is put back so the
        /// card stays and F11 can retry. An invite older than 75 s is discarded; because
        /// UpdateGameHallInvite already clears invites at 60 s, this limit only matters for an
        /// invite held elsewhere.
        /// </summary>
        private void AcceptWorldInvite(HallInvite inv)
        {
            worldInvite = null;
            if (Time.unscaledTime - inv.at > 75f)
            {
                Toast("Salão de Jogos", "o convite expirou", new Color(1f, 0.7f, 0.55f));
                return;
            }
            if (!CanOpenGameHall(out var why))
            {
                Toast("Salão de Jogos", why, new Color(1f, 0.55f, 0.5f));
                worldInvite = inv; // tenta de novo em seguida
                return;
            }
            // PendingHallInvite is set right before EnterGameHall, which clears it again if its
            // own checks refuse.
            PendingHallInvite = inv;
            EnterGameHall();
        }
        private void DeclineWorldInvite(HallInvite inv)
        {
            worldInvite = null;
            // When offline the decline is not sent, but the card is still dismissed.
            if (!WorldNet.Online || WorldNet.I == null) return;
            byte[] pay = HallInvite.PackDecline(Save.charName);
            // The decline goes by relay id when the invite arrived with one, and by sender name
            // otherwise.
            if (inv.fromId != 0) WorldNet.I.SendRelay(inv.fromId, pay);
            else WorldNet.I.SendToName(inv.from, pay);
        }
        private void DrawWorldInviteCard()
        {
            var inv = worldInvite;
            // Drawn on every GUI pass; the card is hidden during a pending trip and while the
            // player is dead.
            if (inv == null || player == null || toGameHall || dead) return;
            // cartão lateral discreto, deslizando da borda direita
            float left = 1f - Mathf.Clamp01((Time.unscaledTime - inv.at) / 60f);
            float age = Time.unscaledTime - inv.at;
            float w = 340f, h = 150f;
            // The card slides in from 60 px to the right over the first 0.25 s. At age 0 the
            // offset is 60 px, at 0.125 s it is 30 px, and from 0.25 s it is 0.
            Rect r = new Rect(Gui.W - w - 24f + (1f - Mathf.Clamp01(age * 4f)) * 60f, 318f, w, h);
            var m = HallModes.Get(inv.mode);
            // The glow alpha pulses between 0.12 and 0.32 at 4 radians per second.
            Gui.SoftGlow(r, new Color(m.glow.r, m.glow.g, m.glow.b, 0.22f + 0.1f * Mathf.Sin(Time.unscaledTime * 4f)), 12f);
            Gui.RoundRect(r, new Color(0.05f, 0.04f, 0.1f, 0.92f), 12f);
            Gui.Rect(new Rect(r.x + 10f, r.y, r.width - 20f, 2f), new Color(1f, 0.8f, 0.4f, 0.9f));
            HallIcons.Medallion(new Rect(r.x + 12f, r.y + 14f, 58f, 58f), inv.mode, 0.6f + 0.4f * Mathf.Sin(Time.unscaledTime * 3f));
            Gui.Text(new Rect(r.x + 80f, r.y + 10f, r.width - 90f, 22f), "CONVITE DO SALÃO DE JOGOS", 14, HallGold, TextAnchor.MiddleLeft, true);
            // The previous Loc.Suspend value is saved and restored rather than reset to false, so
            // an outer suspension survives this block.
            bool wasSuspended = Loc.Suspend;
            Loc.Suspend = true; // nomes de jogador e da sala: conteúdo de mensagem
            Gui.TextFit(new Rect(r.x + 80f, r.y + 32f, r.width - 90f, 24f), inv.from, 19, Color.white, TextAnchor.MiddleLeft, true);
            Gui.TextFit(new Rect(r.x + 80f, r.y + 56f, r.width - 90f, 20f), Loc.T(HallModes.RoomName(inv.slot)) + "  •  " + Loc.T(m.name) + (inv.title.Length > 0 ? "  •  " + inv.title : ""), 13,
                new Color(Mathf.Lerp(m.color.r, 1f, 0.45f), Mathf.Lerp(m.color.g, 1f, 0.45f), Mathf.Lerp(m.color.b, 1f, 0.45f)), TextAnchor.MiddleLeft, false);
            Loc.Suspend = wasSuspended;
            var bar = new Rect(r.x + 14f, r.y + 82f, r.width - 28f, 5f); // quanto tempo sobra para decidir
            Gui.RoundRect(bar, new Color(1f, 1f, 1f, 0.12f), 2.5f);
            // The bar colour moves from red at no time left to HallGold when the full minute
            // remains.
            Gui.RoundRect(new Rect(bar.x, bar.y, bar.width * left, bar.height), Color.Lerp(new Color(1f, 0.45f, 0.4f), HallGold, left), 2.5f);
            // ENTRAR/RECUSAR na base do cartão
            Rect enter = new Rect(r.xMax - 14f - 170f, r.y + 96f, 170f, 42f); // à direita
            Rect refuse = new Rect(r.x + 14f, r.y + 96f, 130f, 42f); // à esquerda
            // While the cursor is locked, the buttons are still drawn but clicks are ignored, and
            // F11 stays the only way to accept.
            bool locked = Cursor.lockState == CursorLockMode.Locked; // mouse preso: clique iria para o combate, teclas seguem valendo
            // MenuButton is evaluated before the lock test, so the button is drawn every pass. The
            // return after accepting or declining stops drawing a card whose invite was just
            // cleared.
            if (Gui.MenuButton(enter, locked ? "ENTRAR  (F11)" : "ENTRAR", "play2", LBtn.Primary, 14) && !locked) { AcceptWorldInvite(inv); return; }
            if (Gui.MenuButton(refuse, "RECUSAR", null, LBtn.Secondary, 14) && !locked) { DeclineWorldInvite(inv); return; }
            if (locked) Gui.Text(new Rect(r.x, r.yMax + 2f, r.width, 18f), "F11 aceita  •  Ctrl solta o cursor", 12, Gui.GlassHint, TextAnchor.MiddleCenter, false);
        }

        // roda de voxel com parafusos, cruz dourada e cubo central na cor dada
        private static void GhWheel(Transform t, float r, Color hub)
        {
            // Three overlapping boxes (wide, tall and square at 1.72r) form a roughly round tyre
            // 2r across and 0.7r deep. Example: r = 0.5 gives a 1.0 × 0.6 tyre box 0.35 deep.
            Color tyre = VoxelFactory.Hex("22202c");
            Color bolt = VoxelFactory.Hex("3a3646");
            Color gold = VoxelFactory.Hex("e8c46a");
            float depth = r * 0.7f;
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(r * 2f, r * 1.2f, depth), tyre, false, false, true, "v");
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(r * 1.2f, r * 2f, depth), tyre, false, false, true, "v");
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(r * 1.72f, r * 1.72f, depth), tyre, false, false, true, "v");
            for (int i = 0; i < 4; i++)
            {
                // The bolts sit at 45°, 135°, 225° and 315°, 0.84r from the centre. They are 0.02
                // deeper than the tyre so they stick out of both faces.
                float ang = (i * 90f + 45f) * Mathf.Deg2Rad;
                VoxelFactory.Cube(t, new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f) * r * 0.84f, new Vector3(r * 0.22f, r * 0.22f, depth + 0.02f), bolt, false, false, true, "v");
            }
            VoxelFactory.Cube(t, new Vector3(0f, 0f, -depth * 0.5f - 0.01f), new Vector3(r * 1.1f, r * 0.5f, 0.02f), gold, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0f, -depth * 0.5f - 0.01f), new Vector3(r * 0.5f, r * 1.1f, 0.02f), gold, false, false, true, "v");
            // The hub sits 0.015 further out than the gold cross on the -z face, so it is drawn in
            // front of the cross.
            VoxelFactory.Cube(t, new Vector3(0f, 0f, -depth * 0.5f - 0.025f), new Vector3(r * 0.34f, r * 0.34f, 0.02f), hub, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0f, depth * 0.5f + 0.01f), new Vector3(r * 0.8f, r * 0.8f, 0.02f), gold, false, false, true, "v");
        }

        // bomba de voxel com faixa colorida, pavio e faísca girando
        private static void GhBomb(Transform t, float s, Color band)
        {
            Color body = VoxelFactory.Hex("2c2448");
            Color gold = VoxelFactory.Hex("e8c46a");
            // Four overlapping boxes of size s make a rounded body; the band and highlight go on
            // top, then the cap and fuse above it.
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(s, s * 0.62f, s * 0.62f), body, false, false, true, "v");
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(s * 0.62f, s, s * 0.62f), body, false, false, true, "v");
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(s * 0.62f, s * 0.62f, s), body, false, false, true, "v");
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(s * 0.86f, s * 0.86f, s * 0.86f), body, false, false, true, "v");
            VoxelFactory.Cube(t, Vector3.zero, new Vector3(s * 0.9f, s * 0.12f, s * 0.9f), band, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(-s * 0.2f, s * 0.24f, -s * 0.42f), new Vector3(s * 0.14f, s * 0.14f, s * 0.04f), VoxelFactory.Hex("b8a8e8"), false, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0f, s * 0.5f, 0f), new Vector3(s * 0.3f, s * 0.1f, s * 0.3f), gold, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(s * 0.04f, s * 0.64f, 0f), new Vector3(s * 0.06f, s * 0.2f, s * 0.06f), VoxelFactory.Hex("8a6040"), false, false, false, "v");
            // The spark has its own pivot, 0.8s above the centre, so the Spinner turns only the
            // spark and not the bomb.
            Transform spark = VoxelFactory.Pivot(t, new Vector3(s * 0.06f, s * 0.8f, 0f), "Faisca");
            VoxelFactory.Cube(spark, Vector3.zero, new Vector3(s * 0.16f, s * 0.05f, s * 0.05f), VoxelFactory.Hex("ffe86a"), true, false, false, "v");
            VoxelFactory.Cube(spark, Vector3.zero, new Vector3(s * 0.05f, s * 0.16f, s * 0.05f), VoxelFactory.Hex("ffe86a"), true, false, false, "v");
            VoxelFactory.Cube(spark, Vector3.zero, new Vector3(s * 0.05f, s * 0.05f, s * 0.16f), VoxelFactory.Hex("fff8d0"), true, false, false, "v");
            var spin = spark.gameObject.AddComponent<Spinner>();
            spin.speed = new Vector3(0f, 0f, 260f);
            spin.bobAmount = 0.02f;
            spin.bobSpeed = 9f;
        }

        // chuva contínua de confete nas cores dadas (até 8)
        private static void GhConfetti(Transform parent, Vector3 localPos, Color[] cols)
        {
            var go = new GameObject("Confete");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var ps = go.AddComponent<ParticleSystem>();
            // The system is stopped and cleared right after it is added, because Unity does not
            // allow main.duration to change while a system is playing. It is restarted at the end.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.duration = 4f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.8f, 3f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.4f, 2.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.1f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.gravityModifier = 0.35f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 40;
            var palette = new Gradient();
            // Unity gradients accept at most 8 colour keys, so any extra colours are ignored. The
            // keys are spread evenly: 3 colours sit at 0, 0.5 and 1, and a single colour sits at
            // 0.
            var keys = new GradientColorKey[Mathf.Min(cols.Length, 8)];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = new GradientColorKey(cols[i], keys.Length > 1 ? (float)i / (keys.Length - 1) : 0f);
            palette.SetKeys(keys, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            // RandomColor mode gives each particle a random colour from the gradient, not a colour
            // that changes over its life.
            main.startColor = new ParticleSystem.MinMaxGradient(palette) { mode = ParticleSystemGradientMode.RandomColor };
            var emission = ps.emission;
            // At 6 particles per second and up to 3 s of life, about 18 particles are alive at
            // once, below the cap of 40.
            emission.rateOverTime = 6f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 18f;
            shape.radius = 0.9f;
            // Turning the cone -90° about x points its axis up, so the confetti sprays upward and
            // the 0.35 gravity brings it back down.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var rot = ps.rotationOverLifetime;
            rot.enabled = true;
            rot.z = new ParticleSystem.MinMaxCurve(-4f, 4f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var fade = new Gradient();
            fade.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f), new GradientAlphaKey(1f, 0.75f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(fade);
            var rend = go.GetComponent<ParticleSystemRenderer>();
            var sh = Shader.Find("Sprites/Default");
            // A new material is made on each call. If the shader is not found, the renderer keeps
            // its default material.
            if (sh != null) rend.sharedMaterial = new Material(sh) { renderQueue = 3006, hideFlags = HideFlags.HideAndDontSave };
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
            ps.Play();
        }

        // modo de jogo em destaque, escolhido entre os disponíveis
        private int GhFeatured(int n)
        {
            // The list of available mode indices is rebuilt on every call. n picks from it by
            // modulo: with available modes {0, 2, 5} and n = 7, 7 % 3 = 1 selects mode 2. If no
            // mode is available, 0 is returned.
            var avail = new System.Collections.Generic.List<int>();
            for (int i = 0; i < HallModes.All.Length; i++)
                if (HallModes.Available((HallModeId)i)) avail.Add(i);
            if (avail.Count == 0) return 0;
            return avail[Mathf.Abs(n) % avail.Count];
        }

        // letras de 3x5 para os letreiros de voxel ('#' cheio, '.' vazio)
        private static string[] GhGlyph(char ch)
        {
            // Each glyph is 5 rows of 3 cells. 'Ã' reuses 'A'. Any other character, including
            // lowercase letters, digits and space, returns null, so callers must skip null.
            switch (ch)
            {
                case 'A':
                case 'Ã': return new[] { ".#.", "#.#", "###", "#.#", "#.#" };
                case 'B': return new[] { "##.", "#.#", "##.", "#.#", "##." };
                case 'C': return new[] { "###", "#..", "#..", "#..", "###" };
                case 'D': return new[] { "##.", "#.#", "#.#", "#.#", "##." };
                case 'E': return new[] { "###", "#..", "##.", "#..", "###" };
                case 'F': return new[] { "###", "#..", "##.", "#..", "#.." };
                case 'G': return new[] { "###", "#..", "#.#", "#.#", "###" };
                case 'H': return new[] { "#.#", "#.#", "###", "#.#", "#.#" };
                case 'I': return new[] { "###", ".#.", ".#.", ".#.", "###" };
                case 'J': return new[] { "..#", "..#", "..#", "#.#", "###" };
                case 'K': return new[] { "#.#", "#.#", "##.", "#.#", "#.#" };
                case 'L': return new[] { "#..", "#..", "#..", "#..", "###" };
                case 'M': return new[] { "#.#", "###", "#.#", "#.#", "#.#" };
                case 'N': return new[] { "##.", "#.#", "#.#", "#.#", "#.#" };
                case 'O': return new[] { "###", "#.#", "#.#", "#.#", "###" };
                case 'P': return new[] { "###", "#.#", "###", "#..", "#.." };
                case 'Q': return new[] { "###", "#.#", "#.#", "###", "..#" };
                case 'R': return new[] { "##.", "#.#", "##.", "#.#", "#.#" };
                case 'S': return new[] { "###", "#..", "###", "..#", "###" };
                case 'T': return new[] { "###", ".#.", ".#.", ".#.", ".#." };
                case 'U': return new[] { "#.#", "#.#", "#.#", "#.#", "###" };
                case 'V': return new[] { "#.#", "#.#", "#.#", "#.#", ".#." };
                case 'W': return new[] { "#.#", "#.#", "#.#", "###", "#.#" };
                case 'X': return new[] { "#.#", "#.#", ".#.", "#.#", "#.#" };
                case 'Y': return new[] { "#.#", "#.#", ".#.", ".#.", ".#." };
                case 'Z': return new[] { "###", "..#", ".#.", "#..", "###" };
                case '!': return new[] { ".#.", ".#.", ".#.", "...", ".#." };
                default: return null;
            }
        }

        // ícone do modo num quad sem colisor; o material é reaproveitado por modo
        private void GhIcon(Transform parent, Vector3 localPos, float yaw, float size, int mode)
        {
            // A cached material is rebuilt when it is missing or has been destroyed. If the shader
            // or the mode icon cannot be found, nothing is created and the quad is skipped.
            if (!ghIconMats.TryGetValue(mode, out var mat) || mat == null)
            {
                var sh = Shader.Find("Sprites/Default");
                var tex = HallIcons.Mode((HallModeId)mode, 2);
                if (sh == null || tex == null) return;
                mat = new Material(sh) { mainTexture = tex, hideFlags = HideFlags.HideAndDontSave };
                ghIconMats[mode] = mat;
            }
            var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            var col = quad.GetComponent<Collider>();
            // Unity's Destroy takes effect at the end of the frame, so the quad keeps its collider
            // until then.
            if (col != null) Destroy(col);
            quad.name = "IconeDoModo";
            quad.transform.SetParent(parent, false);
            quad.transform.localPosition = localPos;
            quad.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            quad.transform.localScale = new Vector3(size, size, 1f);
            var mr = quad.GetComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }

        // dado de voxel com as seis faces marcadas
        private static void GhDie(Transform t, float s)
        {
            VoxelFactory.Cube(t, Vector3.zero, Vector3.one * s, VoxelFactory.Hex("f8f4ec"), false, false, true, "v");
            Color pip = VoxelFactory.Hex("3a2860");
            // The pips sit 0.006 outside each face. Pip makes each one 0.02 thick along the face
            // normal and p wide along the other two axes.
            float face = s * 0.5f + 0.006f;
            float off = s * 0.27f;
            float p = s * 0.16f;
            void Pip(Vector3 at, Vector3 n)
            {
                VoxelFactory.Cube(t, at, new Vector3(n.x != 0f ? 0.02f : p, n.y != 0f ? 0.02f : p, n.z != 0f ? 0.02f : p), pip, false, false, false, "v");
            }
            // The faces are marked as +x 1, +y 2, +z 3, -z 4, -y 5 and -x 6, so each pair of
            // opposite faces adds up to 7.
            Pip(new Vector3(face, 0f, 0f), Vector3.right);
            Pip(new Vector3(0f, face, off), Vector3.up);
            Pip(new Vector3(0f, face, -off), Vector3.up);
            Pip(new Vector3(-off, -off, face), Vector3.forward);
            Pip(new Vector3(0f, 0f, face), Vector3.forward);
            Pip(new Vector3(off, off, face), Vector3.forward);
            foreach (float x in new[] { -off, off })
                foreach (float y in new[] { -off, off })
                    Pip(new Vector3(x, y, -face), Vector3.back);
            foreach (float x in new[] { -off, off })
                foreach (float z in new[] { -off, off })
                    Pip(new Vector3(x, -face, z), Vector3.down);
            Pip(new Vector3(0f, -face, 0f), Vector3.down);
            // i from 0 to 2 places y at -off, 0 and off, giving two columns of three pips on the
            // -x face.
            for (int i = 0; i < 3; i++)
            {
                Pip(new Vector3(-face, -off + i * off, -off), Vector3.left);
                Pip(new Vector3(-face, -off + i * off, off), Vector3.left);
            }
        }
    }
}
