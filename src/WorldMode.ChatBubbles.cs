/*
 * Shows chat bubbles and typing dots above NPCs, other players and the local player, completes
 * names for whispers in the chat field, draws the buff, boat and colosseum HUD panels, and runs
 * the player-inspect exchange. DrawBubbles runs once per Repaint. It first calls UpdateTypingSync
 * to broadcast typing state, then places each speaker through Bubble or TypingDots, which both
 * draw their outline with BubbleShape. Incoming chat and typing broadcasts are stored in
 * remoteBubbles through RB, keyed by sender id, as expiry times that DrawBubbles checks against
 * Time.time. For inspecting, RequestInspect creates a pending inspectCache entry and relays a
 * request; the target answers through ServeInspect with JSON; OnInspectInfo parses and sanitizes
 * that JSON into the same entry.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Runs only while the text starts with "/w " or "/s " (any case) and no space follows yet,
        /// so the name is still being typed. Candidates come from friends, then party, then remote
        /// players, so earlier sources come first. Example: "/w ma" gives rest "ma", which matches
        /// "Marta" case-insensitively.
        /// </summary>
        void DrawWhisperSuggest(Rect field)
        {
            string ct = chatText ?? "";
            string low = ct.ToLowerInvariant();
            if (!low.StartsWith("/w ") && !low.StartsWith("/s ")) return;
            // Substring(3) fits both prefixes, which are three characters long, and rest keeps the
            // user's original casing for the prefix match.
            string rest = ct.Substring(3);
            // A space after the name means the name is finished, so the popup closes.
            if (rest.Contains(" ")) return;

            List<string> names = new List<string>();
            // Skips empty names, the player's own name and duplicates; an empty rest accepts every
            // name, so "/w " alone lists everyone.
            void AddName(string nm)
            {
                if (string.IsNullOrEmpty(nm) || nm == Save.charName || names.Contains(nm)) return;
                if (rest.Length == 0 || nm.StartsWith(rest, StringComparison.OrdinalIgnoreCase)) names.Add(nm);
            }
            if (Save.friends != null) foreach (string f in Save.friends) AddName(f);
            foreach (KeyValuePair<uint, string> kv in partyNames) AddName(kv.Value);
            if (WorldNet.I != null) foreach (var kv in WorldNet.I.remotes)
                    if (kv.Value != null) AddName(kv.Value.name);
            if (names.Count == 0) return;

            // At most six rows are drawn, but Tab still picks names[0] from the full list.
            int show = Mathf.Min(names.Count, 6);
            Event e = Event.current;
            // Tab is handled before drawing and consumed with e.Use so the text field does not
            // receive it; the trailing space added to the name makes rest contain a space, so the
            // popup closes on the next event.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Tab)
            {
                chatText = ct.Substring(0, 3) + names[0] + " ";
                e.Use();
                // The caret is moved a frame later by ChatCaretEnd, once the field's editor has
                // picked up the new text.
                StartCoroutine(ChatCaretEnd());
                return;
            }
            float rh = 28f;
            // The box grows upward from just above the field: with three names it is 3·28+26 = 110
            // high and starts 120 above field.y.
            Rect box = new Rect(field.x, field.y - 10f - show * rh - 26f, 300f, show * rh + 26f);
            Gui.RoundRect(box, new Color(0.06f, 0.05f, 0.1f, 0.95f), 10f);
            Gui.Text(new Rect(box.x + 10f, box.y + 4f, box.width - GalHoldZ1, AltarTopR), "Tab completa  •  amigos e jogadores online",
                12, new Color(1f, 1f, 1f, 0.5f), TextAnchor.MiddleLeft, 0);
            for (int i = 0; i < show; i++)
            {
                Rect rr = new Rect(box.x + 6f, box.y + SvmFogCell + i * rh, box.width - 12f, rh - 2f);
                bool hot = rr.Contains(e.mousePosition);
                // Row 0 is always tinted because it is the Tab target; a hovered row gets the
                // stronger alpha.
                if (hot || i == 0)
                    Gui.RoundRect(rr, new Color(0.75f, 0.6f, 1f, hot ? AltarStepRise : 0.12f), 8f);
                bool fr = Save.friends != null && Save.friends.Contains(names[i]);
                Gui.Text(new Rect(rr.x + 10f, rr.y, rr.width - GalHoldZ1, rr.height), (fr ? "♥ " : "") + names[i], 16,
                    fr ? new Color(1f, RollTime, RiftClose) : Color.white, TextAnchor.MiddleLeft, 0);
                if (hot && e.type == EventType.MouseDown && e.button == 0)
                {
                    chatText = ct.Substring(0, 3) + names[i] + " ";
                    e.Use();
                    StartCoroutine(ChatCaretEnd());
                }
            }
        }

        /// <summary>
        /// Waits one frame, then copies chatText into the TextEditor that holds keyboard focus and
        /// moves its caret to the end; if no editor is found, it does nothing.
        /// </summary>
        IEnumerator ChatCaretEnd()
        {
            yield return null;
            if (UnityEngine.GUIUtility.GetStateObject(typeof(TextEditor),
                    UnityEngine.GUIUtility.keyboardControl) is TextEditor ed)
            {
                ed.text = chatText;
                ed.MoveTextEnd();
            }
        }

        /// <summary>
        /// Swaps angle brackets for guillemet look-alikes so player text cannot form rich-text
        /// tags; null becomes an empty string.
        /// </summary>
        static string Esc(string t) => (t ?? "").Replace("<", "‹").Replace(">", "›");

        void DrawChatHint(Rect area)
        {
        }

        /// <summary>
        /// Get-or-create, so callers can set fields on a sender's bubble without checking whether
        /// it exists.
        /// </summary>
        RemoteBubble RB(uint id)
        {
            if (!remoteBubbles.TryGetValue(id, out RemoteBubble rb))
                remoteBubbles[id] = rb = new RemoteBubble();
            return rb;
        }

        // Balões de conversa (no mundo) — os seus e os dos outros jogadores.
        public void OnRemoteChat(uint from, string text)
        {
            // Commands (text starting with "/") and empty messages never show as bubbles.
            if (string.IsNullOrEmpty(text) || text.StartsWith("/")) return;
            RemoteBubble rb = RB(from);
            rb.text = text;
            // Shows the text for six seconds. Clearing typingUntil keeps stale typing dots from
            // reappearing after the text bubble expires.
            rb.until = Time.time + 6f;
            rb.typingUntil = 0f;
        }

        void OnChatStateBroadcast(uint from, System.IO.BinaryReader r)
        {
            // The payload is a single bool. True sets a 4 s expiry, so the dots fade on their own
            // if the stop message never arrives.
            bool typing = r.ReadBoolean();
            RB(from).typingUntil = typing ? Time.time + 4f : 0f;
        }

        // Avisa os outros jogadores de que você está digitando ou parou.
        void UpdateTypingSync()
        {
            // The typing condition matches the one DrawBubbles uses for the local dots: chat open,
            // text present, not a command.
            if (!WorldNet.Online) return;
            bool typing = chatOpen && !string.IsNullOrEmpty(chatText) && !chatText.StartsWith("/");
            float now = Time.unscaledTime;
            // Sends on the first frame of typing and then resends every 2.5 s, which is under the
            // receiver's 4 s timeout. Unscaled time keeps the heartbeat running when the time
            // scale changes.
            if (typing && (!typingSent || now - typingSentAt > 2.5f))
            {
                typingSent = true;
                typingSentAt = now;
                WorldNet.I.SendBroadcast(Pack((byte)ItemBunting, w => w.Write(true)));
            }
            else if (!typing && typingSent)
            {
                // The stop message is sent once, on the transition out of typing.
                typingSent = false;
                WorldNet.I.SendBroadcast(Pack((byte)ItemBunting, w => w.Write(false)));
            }
        }

        void DrawBubbles()
        {
            if (player == null || cam == null) return;
            // The style is built lazily because GUI.skin can only be read inside OnGUI; that is
            // also when this method runs.
            if (bubbleStyle == null)
            {
                bubbleStyle = new GUIStyle(GUI.skin.label);
                bubbleStyle.fontSize = 16;
                bubbleStyle.wordWrap = true;
                bubbleStyle.alignment = TextAnchor.MiddleCenter;
                bubbleStyle.normal.textColor = new Color(0.16f, 0.15f, 0.22f);
            }
            // Balões e indicador de digitação são desenhados uma vez por quadro.
            if (Event.current.type != EventType.Repaint) return;
            // Running here, after the Repaint check, makes the typing sync happen once per frame
            // instead of once per GUI event.
            UpdateTypingSync();
            Vector3 mep = player.transform.position;
            // NPCs falam (também os sentados).
            foreach (Citizen ci in citizens)
            {
                // Skips NPCs whose bubble has expired or is empty.
                if (ci == null || ci.bubbleUntil < Time.time || string.IsNullOrEmpty(ci.bubble)) continue;
                // Squared-distance check against 28 units avoids a square root.
                if ((ci.transform.position - mep).sqrMagnitude > 28f * 28f) continue;
                Bubble(ci.transform.position + Vector3.up * (ci.seated ? 2.1f : GainLife),
                    ci.citizenName, ci.bubble);
            }
            // Conversas dos outros jogadores (no mundo inteiro)
            WorldNet w = WorldNet.I;
            // Draws only senders the network still lists, whose figure is active and which pass
            // SameInstance, within 34 units.
            if (w != null && remoteBubbles.Count > 0)
                foreach (KeyValuePair<uint, RemoteBubble> kv in remoteBubbles)
                    if (w.remotes.TryGetValue(kv.Key, out WorldNet.Remote rr) && rr.f != null
                        && rr.f.gameObject.activeInHierarchy && SameInstance(rr))
                    {
                        // Head height scales with the remote's race via RaceScale, so the bubble
                        // sits above taller and shorter bodies.
                        Vector3 pos = rr.f.transform.position
                            + Vector3.up * (RuneR * VoxelFactory.RaceScale(rr.f.look));
                        if ((pos - mep).sqrMagnitude > 34f * 34f) continue;
                        // A live text bubble takes priority over the typing dots.
                        if (kv.Value.until > Time.time) Bubble(pos, null, kv.Value.text);
                        else if (kv.Value.typingUntil > Time.time) TypingDots(pos);
                    }
            // The local player's own bubble wins; otherwise the dots show while typing non-command
            // text.
            if (playerBubbleUntil > Time.time && !string.IsNullOrEmpty(playerBubble))
                Bubble(mep + Vector3.up * (RuneR * VoxelFactory.RaceScale(player.look)), null, playerBubble);
            else if (chatOpen && !string.IsNullOrEmpty(chatText) && !chatText.StartsWith("/"))
                TypingDots(mep + Vector3.up * (RuneR * VoxelFactory.RaceScale(player.look)));
        }

        // Cauda afunilada do balão, ponta em (cx, top+h): o balão cresce e afina até a ponta.
        static void BubbleTail(float cx, float top, float w, float h, Color c)
        {
            // Draws the tail as n horizontal slices, at least 4 and about one per pixel of height.
            // With h = 10, n = 10 and the slice widths run from 0.95·w down to 0.05·w, never below
            // 1 px. The extra 0.6 px of height lets slices overlap so no gaps show.
            int n = Mathf.Max(4, Mathf.CeilToInt(h));
            float step = h / n;
            for (int i = 0; i < n; i++)
            {
                float t = 1f - (i + 0.5f) / n;
                float width = Mathf.Max(1f, w * t);
                Gui.Rect(new Rect(cx - width / 2f, top + i * step, width, step + 0.6f), c);
            }
        }

        // Balão: sombra, borda colorida, corpo claro e cauda apontada para o personagem.
        static void BubbleShape(Rect r, float x)
        {
            // The radius is capped at half the height so the corners of short bubbles stay round.
            float rad = Mathf.Min(TunnelCeil, r.height / 2f);
            // Layers are drawn back to front: shadow offset by (1, 3), edge one pixel larger,
            // fill, then highlight. Each body layer gets a tail in its own color, so the fill tail
            // covers the edge tail and leaves a thin border.
            Gui.RoundRect(new Rect(r.x + 1f, r.y + 3f, r.width, r.height),
                new Color(0f, 0f, 0.05f, 0.22f), rad);
            BubbleTail(x + 1f, r.yMax + 1f, FarCell, 10f, new Color(0f, 0f, 0.05f, 0.18f));
            Gui.RoundRect(new Rect(r.x - 1f, r.y - 1f, r.width + 2f, r.height + 2f),
                BubbleEdge, rad + 1f);
            BubbleTail(x, r.yMax - 1f, 17f, 11f, BubbleEdge);
            Gui.RoundRect(r, BubbleFill, rad);
            BubbleTail(x, r.yMax - 2f, TunnelCeil, 10f, BubbleFill);
            // reflexo suave na parte de cima
            Gui.RoundRect(new Rect(r.x + 4f, r.y + 2f, r.width - 8f, Mathf.Min(8f, r.height * NarrOut)),
                new Color(1f, 1f, 1f, 0.5f), rad);
        }

        void Bubble(Vector3 world, string who, string text)
        {
            // Points behind the camera (z < 0) or well off-screen are dropped. The margins are
            // uneven (200 at the sides, 50 below, 300 above) because the bubble is drawn above its
            // anchor point.
            Vector3 p = cam.WorldToScreenPoint(world);
            // mesmo enquadramento do Gui.Text: o canvas é escalado por Gui.Scale para
            // caber na janela, então a tela em unidades de canvas mede W/Scale × H/Scale.
            if (p.z < 0f || p.x < -200f || p.x > Screen.width + 200f || p.y < -50f || p.y > Screen.height + 300f) return;
            float x = p.x / Gui.Scale;
            // Screen y grows upward, so it is flipped to canvas y measured from the top.
            float downY = (Screen.height - p.y) / Gui.Scale;   // y de cima da tela (canvas)
            if (text == null) text = "";
            // a medição do IMGUI é cara (várias chamadas por balão, por quadro);
            // o tamanho depende só do texto — em cache por texto.
            if (!bubbleSizes.TryGetValue(text, out Vector2 bsz))
            {
                // The width is the natural one-line width plus 30, clamped between 60 and
                // CpFieldR. The height is the wrapped height at width − 26, which matches the 13
                // px side insets of the text rect, plus TunnelCeil.
                float w = Mathf.Clamp(bubbleStyle.CalcSize(Gui.Tmp(text)).x + 30f, 60f, CpFieldR);
                bsz = new Vector2(w, bubbleStyle.CalcHeight(Gui.Tmp(text), w - 26f) + TunnelCeil);
                // The cache is wiped whole once it holds more than 256 texts, which keeps memory
                // bounded at the cost of re-measuring.
                if (bubbleSizes.Count > 256) bubbleSizes.Clear();
                bubbleSizes[text] = bsz;
            }
            float W = bsz.x, H = bsz.y;
            // The bottom of the bubble sits TunnelCeil above the anchor, which leaves room for the
            // tail.
            Rect r = new Rect(x - W / 2f, downY - H - TunnelCeil, W, H);
            BubbleShape(r, x);
            Gui.Crisp(new Rect(r.x + 13f, r.y + 6f, r.width - 26f, r.height - 12f), text,
                bubbleStyle);
            // A name label is drawn only when who is given; in DrawBubbles that is only for NPCs.
            if (who != null)
                Gui.Text(new Rect(r.x - CorruptDonutOuter, r.y - SvmFogCell, r.width + EgAnimR, 22f), who, 15,
                    new Color(0.8f, 1f, RiftClose), TextAnchor.MiddleCenter, 2);
        }

        /// <summary>
        /// A fixed-size bubble with three dots. Unlike Bubble, it rejects only points behind the
        /// camera.
        /// </summary>
        void TypingDots(Vector3 world)
        {
            Vector3 p = cam.WorldToScreenPoint(world);
            if (p.z < 0f) return;
            float x = p.x / Gui.Scale;
            float downY = (Screen.height - p.y) / Gui.Scale;
            Rect r = new Rect(x - 29f, downY - 42f, CathGarden, 28f);
            BubbleShape(r, x);
            float t = Time.unscaledTime * 6f;
            for (int i = 0; i < 3; i++)
            {
                // Each dot trails the previous one by 0.9 rad. Clamping the sine at 0 keeps each
                // dot still for half of the cycle, then grows it from 7 to 8.5 px, lifts it by up
                // to 4 px and blends its color.
                float wave = Mathf.Max(0f, Mathf.Sin(t - i * 0.9f));
                float sz = 7f + wave * 1.5f;
                Color c = Color.Lerp(new Color(0.55f, 0.58f, RollTime), new Color(AltarStepRise, NarrOut, 0.5f), wave);
                Gui.RoundRect(new Rect(x - FarCell + i * PHay - sz / 2f + 3.5f, r.y + TunnelCeil - sz / 2f - wave * 4f,
                    sz, sz), c, sz / 2f);
            }
        }

        void DrawBuffs()
        {
            // Panels stack downward from y = 232, TrSpeed apart, in the list's order.
            if (buffs.Count == 0) return;
            float by = 232f;
            foreach (Buff b in buffs)
            {
                // Time left is clamped at 0 and shown as m:ss; for example, 125.4 s gives "2:05".
                float left = Mathf.Max(0f, b.until - Time.time);
                Color bc = Buff.ColorOf(b.kind);
                Rect r = new Rect(SvmFogCell, by, SerpentR, 30f);
                Gui.Box(r, Gui.Panel, bc);
                Gui.Rect(new Rect(r.x + 6f, r.y + 6f, AltarTopR, AltarTopR), bc);
                Gui.Text(new Rect(r.x + 32f, r.y + 3f, 230f, 26f), b.name + "  " + BuffText(b), 16,
                    Color.white, TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(r.x, r.y + 3f, r.width - 10f, 26f),
                    Mathf.FloorToInt(left / 60f) + ":" + Mathf.FloorToInt(left % 60f).ToString("00"), 16,
                    bc, TextAnchor.UpperRight, 2);
                by += TrSpeed;
            }
        }

        void DrawBoatHud()
        {
            // Layout is anchored to the bottom center of the canvas.
            Rect r = new Rect(Gui.W / 2f - 300f, Gui.H - 140f, ReviveWait, TravSpawnMin);
            Gui.Box(r, Gui.Panel, VoxelFactory.Hex("63b0ff"));
            Gui.Text(new Rect(r.x + GalHoldZ1, r.y + 10f, 300f, 30f), ShipTitle(CurShipType).ToUpperInvariant(), 24,
                ShipAccent(CurShipType), TextAnchor.UpperLeft, 2);
            int cap = SeatCount(CurShipType);
            // Seat 0 shows as the helm; other seats are shown 1-based. The crew count adds 1 for
            // the local player to CrewAboard(MyNetId).
            Gui.Text(new Rect(r.x + GalHoldZ1, r.y + TunnelCeil, r.width - CorruptDonutOuter, SvmFogCell), (mySeat == 0 ? "no leme" : "assento " + (mySeat + 1)) + "  •  a bordo " + (1 + CrewAboard(MyNetId)) + "/" + cap + "  •  PgUp/PgDn assento  •  grupo sobe com F", 14,
                new Color(1f, 1f, 1f, 0.8f), TextAnchor.UpperRight, 1);
            // The bar shows |boatSpeed| as a fraction of BoatMax. It is blue going forward and
            // orange in reverse.
            float frac = Mathf.Clamp01(Mathf.Abs(boatSpeed) / BoatMax);
            Gui.Bar(new Rect(r.x + GalHoldZ1, r.y + 50f, r.width - CorruptDonutOuter, AltarTopR), frac,
                boatSpeed >= 0f ? VoxelFactory.Hex("63b0ff") : new Color(1f, 0.6f, 0.4f));
            string[] dirs = {"Norte", "Nordeste", "Leste", "Sudeste", "Sul", "Sudoeste", "Oeste", "Noroeste"};
            // Normalizes yaw to [0, 360) even when it is negative. For example, −30 becomes 330,
            // 330/45 ≈ 7.33 rounds to 7, which is "Noroeste", and 350 rounds to 8, which % 8 turns
            // into 0, "Norte".
            float yaw = ((boatYaw % 360f) + 360f) % 360f;
            // Below −0.2 the text shows "Ré"; otherwise it shows |speed|·1.94 rounded, labeled as
            // knots.
            Gui.Text(new Rect(r.x + GalHoldZ1, r.y + 74f, r.width - CorruptDonutOuter, 28f),
                (boatSpeed < -0.2f ? "Ré" : Mathf.RoundToInt(Mathf.Abs(boatSpeed) * 1.94f) + " nós") +
                "   •   rumo " + dirs[Mathf.RoundToInt(yaw / 45f) % 8], PStar, Color.white, TextAnchor.UpperLeft, 2);
        }

        void DrawColosseumHud()
        {
            // Drawn only while a colosseum mode is active and the player is within 70 units of
            // ColoCenter.
            if (coloMode == 0 || player == null) return;
            if ((player.transform.position - ColoCenter).sqrMagnitude > 70f * 70f) return;
            Rect bar = new Rect(Gui.W / 2f - 380f, 104f, TerrSubR, ExploreRadius);
            Gui.Box(bar, Gui.Panel, VoxelFactory.Hex("ff7a5a"));
            // The bet suffix appears only when betTeam ≥ 0; team 2 reads "Rubro" and any other
            // team reads "Azul".
            Gui.Text(new Rect(bar.x, bar.y + 4f, bar.width, 26f),
                coloMode == 1 ? "EXIBIÇÃO NO COLISEU" + (betTeam >= 0 ? "  (aposta: " + (betTeam == 2 ? "Rubro" : "Azul") + ")" : "") : "DUELO NO COLISEU",
                20, VoxelFactory.Hex("ff7a5a"), TextAnchor.MiddleCenter, 2);
            Fighter left = null, right = null;
            if (coloMode == 1)
            {
                // In mode 1, team-2 gladiators go left and all others go right; with several per
                // side, the last one in the list wins.
                foreach (Fighter f in gladiators)
                {
                    if (f == null) continue;
                    if (f.team == 2) left = f; else right = f;
                }
            }
            else
            {
                // In any other mode, the player is on the left and the last non-null gladiator is
                // on the right.
                left = player;
                foreach (Fighter f in gladiators) if (f != null) right = f;
            }
            if (left != null)
            {
                Gui.Text(new Rect(bar.x + GalHoldZ1, bar.y + 28f, 340f, 22f), left.displayName, 16, Color.white, TextAnchor.UpperLeft, 2);
                // A dead fighter shows an empty bar. In mode 2 the left bar uses HpColor instead
                // of the team color.
                Gui.Bar(new Rect(bar.x + GalHoldZ1, bar.y + 50f, SerpentR, 12f), left.IsAlive ? left.HpFrac : 0f,
                    coloMode == 2 ? HpColor : left.teamColor);
            }
            if (right != null)
            {
                Gui.Text(new Rect(bar.xMax - 360f, bar.y + 28f, 340f, 22f), right.displayName, 16, Color.white, TextAnchor.UpperRight, 2);
                Gui.Bar(new Rect(bar.xMax - 350f, bar.y + 50f, SerpentR, 12f), right.IsAlive ? right.HpFrac : 0f, right.teamColor);
            }
        }

        // ======== INSPECIONAR (ver os itens que os outros jogadores usam) ========

        // Pede os itens do jogador, por mensagem endereçada a ele.
        // Cache de 30 s: repetir o pedido não envia nada.
        void RequestInspect(uint id)
        {
            // Does nothing when offline, for id 0 or for the local player's own id. Opening an
            // inspection closes the social panel.
            if (!WorldNet.Online || WorldNet.I == null || id == 0 || id == WorldNet.I.MyId) return;
            showSocial = false;
            float now = Time.unscaledTime;
            if (inspectCache.TryGetValue(id, out InspectView cv) && cv != null)
            {
                // A finished reply under 30 s old is shown again without sending anything.
                if (cv.done && now - cv.gotAt < 30f) { inspect = cv; Sfx.Play(Snd.Click, 0.5f, 1.15f); return; }
                // A request still pending for under 4 s is reused. A failed entry, or one pending
                // longer, falls through and is re-requested.
                if (!cv.done && !cv.failed && now - cv.askedAt < 4f) { inspect = cv; return; }
            }
            // Sends are throttled globally to one every 1.2 s.
            if (now - inspectLastAsk < 1.2f) { AddChat("Sistema", "Espere um instante para inspecionar de novo.", Gui.Electric); return; }
            inspectLastAsk = now;
            // limpa o cache de vez em quando, para não acumular
            List<uint> old = null;
            // Removes entries idle for over 120 s, judged by the later of askedAt and gotAt. Keys
            // are collected first because a Dictionary cannot be changed while it is being
            // enumerated.
            foreach (KeyValuePair<uint, WorldMode.InspectView> kv in inspectCache)
                if (kv.Value == null || now - Mathf.Max(kv.Value.askedAt, kv.Value.gotAt) > 120f)
                    (old ?? (old = new List<uint>())).Add(kv.Key);
            if (old != null) foreach (uint k in old) inspectCache.Remove(k);
            // The pending view is shown at once, so the panel can show a waiting state until
            // OnInspectInfo fills it.
            InspectView nv = new InspectView { id = id, name = RemoteName(id), askedAt = now };
            inspectCache[id] = nv;
            inspect = nv;
            // The relay goes only to the target player; the payload is a single byte.
            WorldNet.I.SendRelay(id, Pack((byte)WaveN, w => w.Write((byte)1)));
            Sfx.Play(Snd.Click, 0.5f, 1.15f);
        }

        // Pedido e resposta chegam endereçados a um jogador.
        // Códigos: 90 = pedido, 91 = resposta, 70 = pedido do protocolo antigo.
        void OnInspectRelay(uint from, byte kind, System.IO.BinaryReader r)
        {
            // Unknown kinds fall through the switch and are ignored.
            switch (kind)
            {
                case 90: ServeInspect(from); break;
                case 91: OnInspectInfo(from, r); break;
                case 70: ServeLegacyInspect(from); break;
            }
        }

        // limites do atendimento e da resposta — o pedido passa pela rede, e quem
        // aceita precisa do mesmo cuidado que o jogador que pede: um pedido defeituoso
        // ou um pedido em rajada não pode derrubar o jogo de quem o recebeu.
        bool InspectServeOk(uint from)
        {
            // Refuses when there is no save, no network or id 0. Requires a global gap of
            // AltarStepRise between served requests, plus 2 s per requester. Timestamps are
            // updated only when a request is accepted.
            if (Save == null || WorldNet.I == null || from == 0) return false;
            float now = Time.unscaledTime;
            if (now - inspectLastServe < AltarStepRise) return false;
            if (inspectServed.TryGetValue(from, out float prev) && now - prev < 2f) return false; // por jogador: 1 pedido a cada 2 s
            // Past 64 entries the whole table is cleared, which also resets every per-player
            // limit.
            if (inspectServed.Count > 64) inspectServed.Clear();
            inspectLastServe = now;
            inspectServed[from] = now;
            return true;
        }

        void ServeInspect(uint from)
        {
            if (!InspectServeOk(from)) return;
            // Tries the full JSON first, then the lite form without design or adorn data. If even
            // that exceeds InspectMaxBytes in UTF-8 bytes, nothing is sent.
            string json = BuildInspectJson(false);
            if (Encoding.UTF8.GetByteCount(json) > InspectMaxBytes)
                json = BuildInspectJson(true);
            if (Encoding.UTF8.GetByteCount(json) > InspectMaxBytes) return;
            WorldNet.I.SendRelay(from, Pack(91, w => w.Write(json)));
        }

        string BuildInspectJson(bool lite)
        {
            WorldSave s = Save;
            // The lite copy is made through a JSON round-trip, so nulling design and adorn leaves
            // the saved item untouched.
            Item Out(Item it) {
                if (!lite) return it;
                Item c = JsonUtility.FromJson<Item>(JsonUtility.ToJson(it));
                c.design = null; c.adorn = null; return c;
            }
            // Clamped to 0..41, the same range SanitizeInspect enforces on the receiving side.
            int weapon = Mathf.Clamp(s.weapon, 0, 41);
            InspectPayload d = new InspectPayload
            {
                name = string.IsNullOrEmpty(s.charName) ? Profile.Current.playerName : s.charName,
                level = s.level,
                title = Titles.Unlocked(s, s.title) ? s.title : -1,
                nameStyle = s.nameStyle > 0 && s.cosmetics != null && s.cosmetics.Contains("n:" + s.nameStyle) ? s.nameStyle : 0,
                faction = s.faction, guildTag = s.guildTag ?? "", guildName = s.guildName ?? "",
                look = s.look,
                weapon = weapon, weaponXp = s.weaponXp != null && weapon < s.weaponXp.Length ? s.weaponXp[weapon] : 0,
                power = s.PowerLevel(), ascLevel = s.ascLevel,
                smithLevel = s.smithLevel, smithXp = s.smithXp,
                runeLevel = s.runeLevel, runeXp = s.runeXp,
                pickaxe = s.pickaxe, merchant = IsMerchant,
                jobMode = JobMode, job = s.job, jobLevel = s.jobLevel, jobXp = s.jobXp
            };
            // Árvore de ascensão: árvore ativa + nível mostrado.
            AscensionTree.Migrate(s);
            // In job mode ascMain becomes 0, meaning no tree; otherwise it is the active tree
            // index plus 1.
            int mainA = JobMode ? -1 : AscensionTree.Active(s);
            d.ascMain = mainA + 1;
            d.ascActiveLv = mainA >= 0 ? AscensionTree.ShownLevel(s, mainA) : 0;
            // Equipamento atual
            for (int i = 0; i < 4 && s.equip != null && i < s.equip.Length; i++)
            {
                // For each of the four equip slots that holds an item, records the item's uid and
                // adds the item to the list.
                Item it = s.FindItem(s.equip[i]);
                if (it != null) { d.equip[i] = it.uid; d.items.Add(Out(it)); }
            }
            // Arma equipada + suas runas
            Item wp = s.FindItem(s.weaponEquip != null && weapon < s.weaponEquip.Length ? s.weaponEquip[weapon] : 0);
            if (wp != null)
            {
                d.weaponUid = wp.uid; d.items.Add(Out(wp));
                // Runes are added only while the list holds fewer than 12 items, matching the
                // receiver's cap of 12.
                if (wp.runes != null) foreach (int rid in wp.runes)
                    { Item rn = s.FindItem(rid); if (rn != null && d.items.Count < 12) d.items.Add(Out(rn)); }
            }
            // Armas clássicas possuídas
            foreach (int i in WeaponRegistry.ClassicAll)
                if (s.OwnsWeapon(i) && !WeaponRegistry.Removed(i)) { d.owned.Add(i); d.ownedXp.Add(s.weaponXp[i]); }
            // Atributos e estatísticas do personagem em campo
            Fighter f = player;
            // The nine stats must stay in this order. The receiver drops stats when fewer than
            // nine values arrive.
            d.hasStats = f != null;
            if (f != null)
                d.stats = new float[] { f.hp, f.maxHp, f.DmgOut, f.TakenOut, f.CritOut,
                    f.AtkSpeedOut, f.cooldownMult * f.CdrOut, f.MoveOut, f.StealOut };
            // Copies at most six attributes, which is the length the receiver requires.
            if (s.attr != null) Array.Copy(s.attr, d.attr, Mathf.Min(6, s.attr.Length));
            return JsonUtility.ToJson(d);
        }

        void OnInspectInfo(uint from, System.IO.BinaryReader r)
        {
            float now = Time.unscaledTime;
            // Accepts a reply only for a pending request to this sender made within the last 10 s;
            // anything else is dropped.
            if (!inspectCache.TryGetValue(from, out InspectView v) || v == null || v.done
                || now - v.askedAt > 10f) return;   // resposta de quem ninguém pediu
            // uma resposta defeituosa de um desconhecido não pode derrubar o jogo nem
            // enfiar texto inválido na tela: lê, limita e dispensa o que vier ruim
            InspectPayload d;
            try { d = JsonUtility.FromJson<InspectPayload>(r.ReadString()); }
            catch (Exception e)
            {
                Debug.LogWarning("[Draziland] inspecionar: resposta inválida: " + e.Message);
                d = null;
            }
            // An unreadable reply marks the view failed but leaves it not done, so the next
            // RequestInspect sends a fresh request.
            if (d == null)
            {
                // JSON defeituoso: marca como falha para o painel mostrar mensagem
                v.failed = true;
                return;
            }
            // Sanitizing happens before the ghost is built, so the preview uses only clamped data.
            SanitizeInspect(d);
            v.d = d;
            v.ghost = InspectGhost(d);
            v.done = true;
            v.failed = false;
            v.gotAt = now;
            // The name the network reports for the sender is preferred over the name inside the
            // payload.
            if (WorldNet.I != null && WorldNet.I.remotes.TryGetValue(from, out WorldNet.Remote rr) && rr != null
                && !string.IsNullOrEmpty(rr.name)) v.name = rr.name;
            else v.name = d.name;
            // The sound plays only if this view is still the one on screen.
            if (ReferenceEquals(inspect, v)) Sfx.Play(Snd.Click, 0.6f, NormDmg);
        }

        // Limita comprimento, quantidade e faixa dos campos recebidos pela rede.
        // Nada aqui confía no que veio pela rede; o que foge do padrão volta ao padrão.
        static string InspClip(string s, int n) => string.IsNullOrEmpty(s) ? "" : (s.Length > n ? s.Substring(0, n) : s);
        /// <summary>
        /// NaN and infinity become 0; any other value is clamped to ±max.
        /// </summary>
        static float InspNum(float f, float max) => (float.IsNaN(f) || float.IsInfinity(f)) ? 0f : Mathf.Clamp(f, -max, max);

        /// <summary>
        /// Edits the payload in place. For example, owned [3, 3, 99] with ownedXp [10, 20] pairs
        /// only the first two entries, drops the duplicate 3 and gives [3] with [10], if 3 is a
        /// classic weapon.
        /// </summary>
        static void SanitizeInspect(InspectPayload d)
        {
            d.name = InspClip(d.name, 24);
            d.level = Mathf.Clamp(d.level, 1, 999);
            if (!Titles.Valid(d.title)) d.title = -1;
            if (!NameStyles.Valid(d.nameStyle)) d.nameStyle = 0;
            d.faction = Mathf.Clamp(d.faction, 0, 3);
            d.guildTag = InspClip(d.guildTag, 6);
            d.guildName = InspClip(d.guildName, ExploreCell);
            d.weapon = Mathf.Clamp(d.weapon, 0, 41);
            d.weaponXp = Mathf.Max(0, d.weaponXp);
            d.power = Mathf.Max(0, d.power);
            d.ascLevel = Mathf.Clamp(d.ascLevel, 0, 9999);
            if (d.items == null) d.items = new List<Item>();
            d.items.RemoveAll(it => it == null);
            if (d.items.Count > 12) d.items.RemoveRange(12, d.items.Count - 12);
            foreach (Item it in d.items) SanitizeRemoteItem(it);
            // Equip is forced to exactly four slots, padded with 0 or truncated.
            if (d.equip == null || d.equip.Length != 4)
            {
                int[] e = new int[4];
                if (d.equip != null) Array.Copy(d.equip, e, Mathf.Min(4, d.equip.Length));
                d.equip = e;
            }
            if (d.owned == null) d.owned = new List<int>();
            if (d.ownedXp == null) d.ownedXp = new List<int>();
            List<int> ow = new List<int>(), ox = new List<int>();
            for (int i = 0; i < d.owned.Count && i < d.ownedXp.Count; i++)
            {
                int w = d.owned[i];
                if (!WeaponRegistry.IsClassic(w) || ow.Contains(w)) continue;
                ow.Add(w); ox.Add(Mathf.Max(0, d.ownedXp[i]));
            }
            d.owned = ow; d.ownedXp = ox;
            // With fewer than nine stats, hasStats is turned off and the array is left as it is;
            // otherwise every value is cleaned with InspNum.
            if (d.stats == null || d.stats.Length < 9) d.hasStats = false;
            else
                for (int i = 0; i < d.stats.Length; i++) d.stats[i] = InspNum(d.stats[i], 1e7f);
            d.smithLevel = Mathf.Clamp(d.smithLevel, 1, 50);
            d.smithXp = Mathf.Max(0, d.smithXp);
            d.runeLevel = Mathf.Clamp(d.runeLevel, 1, 50);
            d.runeXp = Mathf.Max(0, d.runeXp);
            d.pickaxe = Mathf.Clamp(d.pickaxe, 0, 98);
            // The job is clamped to a valid index into Jobs.Names.
            d.job = Mathf.Clamp(d.job, 0, Jobs.Names.Length - 1);
            d.jobLevel = Mathf.Clamp(d.jobLevel, 1, 999);
            d.jobXp = Mathf.Max(0, d.jobXp);
            // Attributes are forced to exactly six entries, padded with 0 or truncated, then each
            // is clamped to 0..9999.
            if (d.attr == null || d.attr.Length != 6)
            {
                int[] a = new int[6];
                if (d.attr != null) Array.Copy(d.attr, a, Mathf.Min(6, d.attr.Length));
                d.attr = a;
            }
            for (int i = 0; i < 6; i++) d.attr[i] = Mathf.Clamp(d.attr[i], 0, 9999);
        }
    }
}
