/*
 * Draws the world-mode HUD layers: overhead nameplates and buff marks, the elixir slot, the
 * interaction prompt, the ship picker, the gathering bar, the Corruption HUD, the travel rift and
 * the NPC speech bubble. Nameplates, buff marks and the speech bubble share one projection: a
 * world point above the head goes through cam.WorldToScreenPoint, is dropped when z < 0.5, then is
 * divided by Gui.Scale with y flipped to get GUI units. ShipKey and DrawShipPick share
 * shipPickOpen and shipPickT: the key toggles the picker, and the draw pass closes it. UpdateRift
 * moves riftState through 1 → 2 → 3 → 0 and ages the sparks, and DrawRiftFx renders whichever
 * state is current with GL triangles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Peças da interface do mundo: nomes sobre as cabeças, marcas de buff, elixir, aviso de
    // interação, escolha de barco, barra de coleta, HUD da Corrupção, fenda de viagem e a fala
    // do NPC; selos de staff e os ícones da fileira de botões.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Drawn darkened as the ADM pill's fill and at full strength as its frame in
        /// StaffTagsRight.
        /// </summary>
        static readonly Color AdmPurple = new Color(0.72f, 0.45f, 1f);     // selo de administrador
        static readonly Color JobGold = new Color(1f, 0.8f, 0.35f);        // linhagens (classes)
        static readonly Color AscCol = new Color(0.55f, 0.85f, 1f);        // Ascensão
        static readonly Color HallGold = new Color(1f, 0.82f, 0.4f);       // Salão de Jogos
        static readonly Color HatColor = new Color(1f, 0.62f, 0.85f);      // Chapeleira Mimi
        static readonly Color HpColor = new Color(0.9f, 0.25f, 0.25f);     // vida do duelista no Coliseu
        static readonly Color BubbleFill = new Color(0.98f, 0.97f, 0.94f, 0.96f);
        static readonly Color BubbleEdge = new Color(0.16f, 0.15f, 0.22f, 0.85f);

        // ---- escolha do barco (F2 com mais de um pronto) ----
        bool shipPickOpen;
        /// <summary>
        /// Unscaled time when ShipKey last toggled the picker; DrawShipPick closes the picker once
        /// 10 s have passed since this stamp.
        /// </summary>
        float shipPickT;

        // ---- fala do NPC (texto que vai aparecendo) ----
        const float SpeechCps = 70f;

        // Nomes dos outros jogadores (título, selo, guilda e vida) e dos monstros feridos.
        void DrawNameplates()
        {
            // Returns on every event except Repaint, so layout and input passes never draw the
            // plates a second time.
            if (cam == null || player == null || Event.current.type != EventType.Repaint || InputLocked) return;
            Vector3 pp = player.transform.position;
            foreach (Fighter f in fighters)
            {
                // The local player is skipped; only living fighters that have a model get a plate.
                if (f == null || f == player || !f.IsAlive || f.model == null) continue;
                // Only remote players and monsters pass this check.
                if (!f.remotePlayer && !f.isMonster) continue;           // NPCs têm as próprias placas
                float d = (f.transform.position - pp).magnitude;
                // The cut-off distance is 45 m for remote players and 28 m for monsters.
                if (d > (f.remotePlayer ? 45f : 28f)) continue;
                // Monsters at full health get no plate unless they are the boss; the 0.999
                // threshold absorbs float rounding in HpFrac.
                if (f.isMonster && f.HpFrac >= 0.999f && f != boss) continue;
                // Anchor height is the base plus the controller height (2 when there is no
                // controller) plus 0.55, then raised to at least the model head plus 0.95.
                float headY = f.transform.position.y + (f.cc != null ? f.cc.height : 2f) + 0.55f;
                if (f.model.head != null) headY = Mathf.Max(headY, f.model.head.position.y + 0.95f);
                Vector3 vp = cam.WorldToScreenPoint(new Vector3(f.transform.position.x, headY, f.transform.position.z));
                if (vp.z < 0.5f) continue;
                // Screen y grows upward and GUI y grows downward, so the value is flipped and then
                // divided by Gui.Scale to get GUI units.
                Vector2 p = new Vector2(vp.x / Gui.Scale, (Screen.height - vp.y) / Gui.Scale);
                // Fade with distance: a gives 1 at up to 30 m, 0.5 at 37.5 m and 0 at 45 m.
                // Monsters are cut at 28 m, so they always draw opaque.
                float a = Mathf.Clamp01(1f - (d - 30f) / 15f);
                bool hostile = f.team != player.team;
                if (f.remotePlayer)
                {
                    WorldNet.Remote rm = null;
                    // When WorldNet.I is null or the netId is unknown, rm stays null: style
                    // becomes 0, title -1, and no staff tags, guild plate or guild offset appear.
                    WorldNet.I?.remotes.TryGetValue(f.netId, out rm);
                    int style = rm != null ? rm.nameStyle : 0;
                    // Colour priority is hostile red first, then the chosen name style when it is
                    // above 0, then white.
                    Color nc = hostile ? PkRed : style > 0 ? NameStyles.Col(style) : Color.white;
                    // Loc.Suspend is raised only for the plate call and restored to its saved
                    // value, so its state outside this call does not change.
                    bool pre = Loc.Suspend; Loc.Suspend = true;
                    string name = f.displayName ?? "";
                    Titles.Plate(new Vector2(p.x, p.y + 13f), name, new Color(nc.r, nc.g, nc.b, a), rm != null ? rm.title : -1, a);
                    Loc.Suspend = pre;
                    // Half the name width, capped at SideBuildR, places the level text to the left
                    // of the name and the staff tags to the right.
                    float tw = Mathf.Min(SideBuildR, Titles.Width(name, 16));
                    Gui.Text(new Rect(p.x - tw / 2f - 46f, p.y - 10f, 40f, AltarTopR), "Nv " + f.level, 12, new Color(1f, 0.9f, 0.6f, a), TextAnchor.MiddleRight, 1);
                    // Admins get both the ADM and GM pills; a GM who is not an admin gets only the
                    // GM pill.
                    if (rm != null && rm.admin) StaffTagsRight(p.x + tw / 2f + 8f, p.y - 11f, GalHoldZ1);
                    else if (rm != null && rm.gm) GmTag(new Rect(p.x + tw / 2f + 8f, p.y - 11f, TrSpeed, GalHoldZ1));
                    if (rm != null && !string.IsNullOrEmpty(rm.guildName))
                        DrawGuildPlate(p.x, p.y + 12f, RemoteBadge(rm.guildName, rm.guildEmblem, rm.guildColA, rm.guildColB, rm.guildEmblemVer));
                    // The health bar shows for hostiles, party members or anyone hurt. It sits 34
                    // px down when a guild plate is drawn and 16 px down otherwise.
                    if (hostile || IsPartyMember(f.netId) || f.HpFrac < 0.999f)
                        Gui.Bar(new Rect(p.x - 40f, p.y + (rm != null && !string.IsNullOrEmpty(rm.guildName) ? 34f : 16f), 80f, 5f), f.HpFrac, hostile ? PkRed : new Color(0.4f, 0.95f, 0.5f));
                }
                else
                {
                    // Monsters get a single line with name and level plus a red health bar, with
                    // no title, guild or staff tags.
                    string name = f.displayName + "  Nv " + f.level;
                    Gui.Text(new Rect(p.x - 120f, p.y - 12f, 240f, 20f), name, 13, new Color(1f, 0.75f, 0.6f, a), TextAnchor.MiddleCenter, 1);
                    Gui.Bar(new Rect(p.x - 36f, p.y + 9f, 72f, 5f), f.HpFrac, new Color(0.95f, 0.3f, 0.25f));
                }
            }
        }

        // Bolinhas dos efeitos ativos sobre a cabeça de quem está perto (cor do efeito; moldura
        // vermelha = efeito ruim), com o tempo que falta.
        void DrawBuffMarks()
        {
            // Unlike the nameplates, this loop keeps the local player and NPCs and skips only
            // monsters.
            if (cam == null || player == null || InputLocked) return;
            Vector3 pp = player.transform.position;
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.IsAlive || f.activeBuffs.Count == 0 || f.isMonster) continue;
                // Squared distance avoids a square root; the limit is 35 m.
                if ((f.transform.position - pp).sqrMagnitude > 35f * 35f) continue;
                // Higher offsets than the nameplates (1.25 and 1.65 against 0.55 and 0.95) keep
                // the marks above the plate.
                float headY = f.transform.position.y + (f.cc != null ? f.cc.height : 2f) + 1.25f;
                if (f.model != null && f.model.head != null) headY = Mathf.Max(headY, f.model.head.position.y + 1.65f);
                Vector3 vp = cam.WorldToScreenPoint(new Vector3(f.transform.position.x, headY, f.transform.position.z));
                if (vp.z < 0.5f) continue;
                Vector2 p = new Vector2(vp.x / Gui.Scale, (Screen.height - vp.y) / Gui.Scale);
                // At most 6 marks, 18 px apart. Starting at p.x - n*9 roughly centres the row: for
                // n = 3 the marks start 27, 9 and -9 px from the centre.
                int n = Mathf.Min(6, f.activeBuffs.Count);
                float x = p.x - n * 9f;
                for (int i = 0; i < n; i++)
                {
                    Fighter.ActiveBuff b = f.activeBuffs[i];
                    Rect r = new Rect(x + i * 18f, p.y - 8f, 14f, 14f);
                    Gui.RoundRect(r, new Color(0.03f, 0.03f, 0.06f, 0.75f), 7f);
                    // k is the remaining fraction of the buff, and a zero total counts as full.
                    // The fill keeps its bottom and shrinks from the top: k = 0.5 leaves 5 of the
                    // 10 inner pixels.
                    float k = b.total > 0f ? Mathf.Clamp01(b.Left / b.total) : 1f;
                    Gui.RoundRect(new Rect(r.x + 2f, r.y + 2f + (r.height - 4f) * (1f - k), r.width - 4f, (r.height - 4f) * k), b.color, 5f);
                    // Debuffs get the red frame, and other buffs get their own colour.
                    Gui.RoundFrame(r, b.debuff ? PkRed : new Color(b.color.r, b.color.g, b.color.b, 0.9f), 1.2f, 7f);
                }
            }
        }

        // Elixir (H): frascos que recarregam a cada 15 s.
        void DrawPotion()
        {
            if (player == null) return;
            // The slot sits 120 px right of CoreRightX and is vertically centred on CoreCenter.
            Rect r = new Rect(CoreRightX + 120f, CoreCenter.y - 24f, 48f, 48f);
            // The elixir is usable only with a charge in hand, no cooldown and outside arena PvP.
            // Otherwise the flask drops to 0.45 alpha.
            bool ready = elixir > 0 && potionCd <= 0f && !inArenaPvp;
            Color red = new Color(1f, 0.35f, 0.4f);
            HudGlass.Slot(r, ready, red, 14f);
            float a = ready ? 1f : 0.45f;
            Rect neck = new Rect(r.center.x - 4f, r.y + 9f, 8f, 7f);
            Rect body = new Rect(r.center.x - 11f, r.y + 16f, 22f, 22f);
            Gui.RoundRect(new Rect(neck.x - 2f, neck.y - 3f, neck.width + 4f, 4f), new Color(0.55f, 0.38f, 0.25f, a), 1.5f);
            Gui.RoundRect(neck, new Color(0.85f, 0.9f, 1f, 0.5f * a), 2f);
            Gui.RoundRect(body, new Color(0.85f, 0.9f, 1f, 0.35f * a), 10f);
            // Any stored charge shows a full flask. At zero charges the liquid level shows
            // recharge progress (ElixirFrac).
            float fill = elixir > 0 ? 1f : ElixirFrac;
            Gui.RoundRect(new Rect(body.x + 3f, body.y + 3f + (body.height - 6f) * (1f - fill), body.width - 6f, (body.height - 6f) * fill), new Color(red.r, red.g, red.b, a), 8f);
            Gui.Text(new Rect(r.x, r.y + 2f, r.width - 4f, 16f), elixir.ToString(), 13, Color.white, TextAnchor.UpperRight, 2);
            // The thin recharge bar appears only below 4 charges, the maximum also shown in the
            // tooltip.
            if (elixir < 4)
                Gui.Bar(new Rect(r.x + 6f, r.yMax - 6f, r.width - 12f, 3f), ElixirFrac, new Color(1f, 0.6f, 0.6f));
            Gui.KeyCap(new Rect(r.center.x - 10, r.yMax - 10, 20, 20), "H");
            if (r.Contains(Event.current.mousePosition))
            {
                // The tooltip's heal figure is NarrIn times 100, rounded; for example, 0.35 would
                // show as 35%.
                Gui.Text(new Rect(r.x - 160, r.y - 34, 380, 22), "Elixir: cura " + Mathf.RoundToInt(NarrIn * 100f) + "% da vida  •  " + elixir + "/4  •  H", 14, Color.white, TextAnchor.MiddleCenter, 2);
                // A left click uses the potion unless input is locked, and the event is consumed
                // so nothing beneath also reacts.
                if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && !InputLocked) { UsePotion(); Event.current.Use(); }
            }
        }

        // Aviso "F  ação" do ponto de interação mais perto.
        void DrawPrompt()
        {
            if (nearest == null || string.IsNullOrEmpty(nearest.prompt)) return;
            string t = nearest.prompt;
            // Box width is the text width plus 90, clamped to 260–820, and centred horizontally.
            float w = Mathf.Clamp(Gui.TextWidth(t, PStar) + 90f, 260f, 820f);
            Rect r = new Rect(Gui.W / 2f - w / 2f, Gui.H - 340, w, CorruptCrossL);
            Gui.Box(r, Gui.Panel, new Color(1f, 0.82f, 0.4f, 0.6f));
            Gui.KeyCap(new Rect(r.x + 14f, r.y + 10f, SvmFogCell, SvmFogCell), InputUtil.KeyLabel("F"));
            Gui.Text(new Rect(r.x + 48f, r.y, r.width - 60f, r.height), t, PStar, Color.white, TextAnchor.MiddleCenter, 2);
        }

        // F2: invoca o barco pronto; com mais de um pronto, abre a escolha.
        void ShipKey()
        {
            // Does nothing without a player, while dead or while already aboard a boat.
            if (player == null || dead || onBoat) return;
            var ready = new List<int>();
            // Ship types 0, 1 and 2 are checked.
            for (int t = 0; t < 3; t++) if (SummonReady(t)) ready.Add(t);
            // With exactly one ready ship it is summoned at once. With several, the key toggles
            // the picker and restamps its timer.
            if (ready.Count == 1) { TrySummonShip(ready[0]); return; }
            if (ready.Count > 1) { shipPickOpen = !shipPickOpen; shipPickT = Time.unscaledTime; Sfx.Play(Snd.Click, 0.5f, 1.1f); return; }
            // With no ship ready, the one explained is the saved type if owned, else the first
            // owned of 0 and 1, else 2.
            int want = OwnsShip(Save.shipType) ? Save.shipType : OwnsShip(0) ? 0 : OwnsShip(1) ? 1 : 2;
            CanSummon(want, out string why);
            // CanSummon provides the reason shown; when it leaves why null, a generic message is
            // shown instead.
            Fx.Text(why ?? "Nenhum barco pronto", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.8f, 0.6f), 0.85f, 1.4f);
            Sfx.Play(Snd.Beep, 0.5f, 0.7f);
        }

        /// <summary>
        /// Builds the ready list again on each call, so a ship that stops being ready drops out of
        /// the picker on the next pass.
        /// </summary>
        void DrawShipPick()
        {
            if (!shipPickOpen) return;
            // The picker closes itself after 10 s or when the player dies, boards, or disappears.
            if (player == null || dead || onBoat || Time.unscaledTime - shipPickT > 10f) { shipPickOpen = false; return; }
            var ready = new List<int>();
            for (int t = 0; t < 3; t++) if (SummonReady(t)) ready.Add(t);
            // If no ship is ready any more, the picker closes instead of drawing an empty box.
            if (ready.Count == 0) { shipPickOpen = false; return; }
            Event e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { shipPickOpen = false; e.Use(); return; }
            // Cards are 120 px wide with 14 px gaps: two cards give a total of 254 and a box 290
            // wide after the 18 px margins.
            float cw = 120f, gap = 14f, total = ready.Count * cw + (ready.Count - 1) * gap;
            Rect box = new Rect(Gui.W / 2f - total / 2f - 18f, Gui.H - 520f, total + 36f, 176f);
            Gui.GlassPanel(box, 16f);
            Gui.Text(new Rect(box.x, box.y + 8f, box.width, 24f), "INVOCAR QUAL BARCO?", 15, Color.white, TextAnchor.MiddleCenter, 1);
            for (int i = 0; i < ready.Count; i++)
            {
                int t = ready[i];
                Rect r = new Rect(box.x + 18f + i * (cw + gap), box.y + 40f, cw, 118f);
                bool hov = r.Contains(e.mousePosition);
                Color acc = ShipAccent(t);
                Gui.RoundRect(r, new Color(acc.r, acc.g, acc.b, hov ? 0.28f : 0.12f), 12f);
                Gui.RoundFrame(r, new Color(acc.r, acc.g, acc.b, hov ? 1f : 0.6f), 1.5f, 12f);
                DrawShipIcon(new Rect(r.x + 18f, r.y + 10f, r.width - 36f, 64f), t, 1f, true);
                Gui.Text(new Rect(r.x, r.y + 80f, r.width, 22f), ShipNames[t], 15, Color.white, TextAnchor.MiddleCenter, 1);
                Gui.KeyCap(new Rect(r.center.x - 10f, r.yMax - 14f, 20f, 20f), (i + 1).ToString());
                // Number keys map to card order through KeyCode.Alpha1 + i, so key 2 picks the
                // second ready ship, not ship type 2.
                bool key = e.type == EventType.KeyDown && e.keyCode == KeyCode.Alpha1 + i;
                // An unstyled GUI.Button acts as an invisible click area over the card. The picker
                // closes before the summon, and the early return stops the remaining cards from
                // drawing this pass.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none) || key)
                {
                    if (key) e.Use();
                    shipPickOpen = false;
                    TrySummonShip(t);
                    return;
                }
            }
        }

        // Barra do corte de árvore / mineração em curso.
        void DrawGatherBar()
        {
            // Needs an active mining or chopping action and a positive mineTotal, which also keeps
            // the division below from dividing by zero.
            if ((!mining && !chopping) || mineTotal <= 0f || player == null) return;
            float k = Mathf.Clamp01(mineT / mineTotal);
            Rect r = new Rect(Gui.W / 2f - 170f, Gui.H - 380f, 340f, 36f);
            // A fully transparent mineCol falls back to a default tan.
            Color col = mineCol.a > 0f ? mineCol : new Color(0.85f, 0.7f, 0.45f);
            Gui.RoundRect(r, new Color(0.02f, 0.03f, 0.07f, 0.75f), 10f);
            Gui.RoundFrame(r, col, 1.5f, 10f);
            Gui.RoundRect(new Rect(r.x + 6f, r.y + 26f, (r.width - 12f) * k, 5f), col, 3f);
            // The percentage comes from k: mineT 1.5 of a mineTotal of 3 reads "50%".
            Gui.Text(new Rect(r.x, r.y + 2f, r.width, 22f), (chopping ? "Cortando" : "Minerando") + "  •  " + Mathf.RoundToInt(k * 100f) + "%  •  F cancela",
                14, Color.white, TextAnchor.MiddleCenter, 1);
        }

        // HUD da Corrupção Dimensional: relógio, barra da purificação, fase e o chefe.
        void DrawCorruptionHud()
        {
            if (!inCorruption || player == null) return;
            float t = Time.unscaledTime;
            DrawCorruptBossIntro();
            float w = 520f;
            Rect r = new Rect(Gui.W / 2f - w / 2f, 56f, w, 46f);
            Gui.RoundRect(r, new Color(0.05f, 0.02f, 0.09f, 0.8f), 12f);
            // Frame alpha is 0.5 plus 0.4 times corruptGainPulse, and the same pulse whitens the
            // bar below.
            Gui.RoundFrame(r, new Color(CpPurple.r, CpPurple.g, CpPurple.b, 0.5f + 0.4f * corruptGainPulse), 1.5f, 12f);
            // Remaining seconds are rounded up and floored at 0: 125.2 becomes 126 and prints as
            // "2:06". The clock turns red below 60.
            int left = Mathf.Max(0, Mathf.CeilToInt(corruptTimeLeft));
            // Phase 0 shows no text; any phase of 3 or higher shows the purified message.
            string phase = corruptPhase == 1 ? "Purifique a Corrupção: derrote os packs"
                         : corruptPhase == 2 ? "O Coração despertou: derrote o chefe"
                         : corruptPhase >= 3 ? "Corrupção purificada!" : "";
            Gui.Text(new Rect(r.x + 14f, r.y + 3f, w - 28f, 20f), phase, 14, Color.white, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(r.x + 14f, r.y + 3f, w - 28f, 20f), left / 60 + ":" + (left % 60).ToString("00"), 14,
                left < 60 ? new Color(1f, 0.5f, 0.45f) : Gui.Accent, TextAnchor.UpperRight, 1);
            // Bar fill is corruptShown over CorruptNeed, clamped to 0..1.
            float k = Mathf.Clamp01(corruptShown / CorruptNeed);
            Gui.Bar(new Rect(r.x + 14f, r.y + 27f, w - 28f, 10f), k, Color.Lerp(CpPurple, Color.white, 0.35f * corruptGainPulse));
            // The boss panel appears only in phase 2 while the boss lives.
            if (corruptPhase == 2 && boss != null && boss.IsAlive) DrawCorruptBossHud(t);
        }

        // Avança a fenda de viagem: abre (1,15 s), segura enquanto a viagem acontece, fecha.
        void UpdateRift()
        {
            // riftState: 0 idle, 1 opening, 2 the short flash after the callback, 3 closing.
            if (riftState == 0) return;
            // The step is capped at 0.05 s, so a long frame hitch cannot jump a state or fling
            // sparks far.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            riftT += dt;
            if (riftState == 1 && riftT >= 1.15f)
            {
                riftState = 2; riftT = 0f;
                // riftMid is cleared before it is invoked, so it runs at most once. A thrown
                // exception is only logged, and the state machine keeps going.
                Action mid = riftMid; riftMid = null;
                try { mid?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
                // Arrival is placed at the player's position read after the callback has run.
                if (player != null) RiftArrive(player.transform.position);
            }
            else if (riftState == 2 && riftT >= 0.35f) { riftState = 3; riftT = 0f; }
            else if (riftState == 3 && riftT >= RiftClose) { riftState = 0; riftT = 0f; riftSparks.Clear(); riftSparkLife.Clear(); return; }
            // faíscas saindo da borda: x, y em 0..1 da tela e a velocidade
            if (riftState < 3 && riftSparks.Count < 80 && UnityEngine.Random.value < dt * 60f)
            {
                // Spark chance per frame is dt*60, so at 60 fps or slower nearly every frame adds
                // one. None spawn while closing or above 80 sparks.
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                // Sparks start on an ellipse scaled by RiftOpenK and move outward at 0.25 screen
                // units per second. xy is the position and zw the velocity.
                riftSparks.Add(new Vector4(0.5f + d.x * 0.3f * RiftOpenK, 0.5f + d.y * 0.34f * RiftOpenK, d.x * 0.25f, d.y * 0.25f));
                // Each spark lives between 0.6 and 1.1 s.
                riftSparkLife.Add(0.6f + UnityEngine.Random.value * 0.5f);
            }
            // The loop runs backward so RemoveAt does not skip an entry. riftSparks and
            // riftSparkLife stay paired by index.
            for (int i = riftSparks.Count - 1; i >= 0; i--)
            {
                riftSparkLife[i] -= dt;
                if (riftSparkLife[i] <= 0f) { riftSparks.RemoveAt(i); riftSparkLife.RemoveAt(i); continue; }
                Vector4 s = riftSparks[i];
                riftSparks[i] = new Vector4(s.x + s.z * dt, s.y + s.w * dt, s.z, s.w);
            }
        }

        // A fenda na tela: borda recortada em 28 pontos, fundo estrelado, brilho do estilo.
        void DrawRiftFx()
        {
            // Draws only on Repaint, and only when RiftMats has provided the alpha material.
            if (riftState == 0 || Event.current.type != EventType.Repaint) return;
            RiftMats();
            if (riftAlphaMat == null) return;
            float k = RiftOpenK;
            if (k <= 0.001f) return;
            float sw = Screen.width, sh = Screen.height, t = Time.unscaledTime;
            Color glow = RL.glow;
            Vector2 c = new Vector2(sw * 0.5f, sh * 0.5f);
            // Radii are 62% of the screen width and 70% of the height times the opening factor, so
            // at k = 1 on 1920×1080 the ellipse is 1190 by 756 px.
            float rx = sw * 0.62f * k, ry = sh * 0.7f * k;
            var pts = new Vector2[28];
            for (int i = 0; i < 28; i++)
            {
                float a = i / 28f * Mathf.PI * 2f;
                // Each of the 28 points has a fixed jag scaled by 0.18 plus a ±3% wobble over
                // time.
                float rr = 1f + riftJag[i] * 0.18f + Mathf.Sin(t * 3f + riftWob[i] * 6f) * 0.03f;
                pts[i] = c + new Vector2(Mathf.Cos(a) * rx, Mathf.Sin(a) * ry) * rr;
            }
            GL.PushMatrix();
            // LoadPixelMatrix lets the GL calls below use raw screen pixels (Screen.width/height),
            // not GUI units.
            GL.LoadPixelMatrix();
            riftAlphaMat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            GLVignette(sw, sh, glow, k);
            Color inner = new Color(0.02f, 0.01f, 0.05f, 0.92f * k), edge = new Color(glow.r * 0.25f, glow.g * 0.25f, glow.b * 0.3f, 0.9f * k);
            // A triangle fan from the centre: dark at the middle and tinted toward the glow at the
            // rim.
            for (int i = 0; i < 28; i++) GLTri(c, pts[i], pts[(i + 1) % 28], inner, edge, edge);
            for (int i = 0; i < riftStars.Length; i++)
            {
                Vector4 s = riftStars[i];
                // Star coordinates in 0..1 are spread over 1.4 times the rift radii around the
                // centre.
                Vector2 p = c + new Vector2((s.x - 0.5f) * rx * 1.4f, (s.y - 0.5f) * ry * 1.4f);
                // Twinkle alpha swings between 0 and 0.9, offset per star by s.w.
                float tw = 0.45f + 0.45f * Mathf.Sin(t * 2.2f + s.w);
                // Star size, line width and glow size are scaled by sh/1080 so they keep their
                // look on other resolutions.
                GLStar(p, s.z * (sh / 1080f), new Color(1f, 1f, 1f, tw * k));
            }
            for (int i = 0; i < 28; i++) GLGlowLine(pts[i], pts[(i + 1) % 28], 4f * (sh / 1080f), new Color(glow.r, glow.g, glow.b, k));
            for (int i = 0; i < riftSparks.Count; i++)
            {
                Vector4 s = riftSparks[i];
                // Sparks store screen fractions, turned into pixels here. Alpha follows the
                // remaining life, capped at 1.
                GLGlow(new Vector2(s.x * sw, s.y * sh), 6f * (sh / 1080f), new Color(glow.r, glow.g, glow.b, Mathf.Clamp01(riftSparkLife[i]) * k));
            }
            // During state 2, two triangles cover the screen with a white flash that fades from
            // 0.35 to 0 over 0.35 s.
            if (riftState == 2)
            {
                Color fl = new Color(1f, 1f, 1f, 0.35f * (1f - Mathf.Clamp01(riftT / 0.35f)));
                GLTri(new Vector2(0, 0), new Vector2(sw, 0), new Vector2(sw, sh), fl, fl, fl);
                GLTri(new Vector2(0, 0), new Vector2(sw, sh), new Vector2(0, sh), fl, fl, fl);
            }
            GL.End();
            GL.PopMatrix();
        }

        // Diálogo de um NPC por perto: a fala sai dele, com o texto aparecendo aos poucos.
        // Sem NPC por perto, o diálogo comum é desenhado.
        bool DrawSpeechDialog()
        {
            // Returns false, drawing nothing, when there is no dialog, no tracked NPC or camera,
            // or the NPC is behind the camera. Otherwise it draws the bubble and returns true.
            TrackDialogNpc();
            Dialog d = dialog;
            if (d == null || dialogNpc == null || cam == null) return false;
            Vector3 hp = dialogNpc.transform.position + Vector3.up * 2.6f;
            Vector3 vp = cam.WorldToScreenPoint(hp);
            if (vp.z < 0.5f) return false;
            Vector2 head = new Vector2(vp.x / Gui.Scale, (Screen.height - vp.y) / Gui.Scale);
            string text = d.text ?? "";
            // Characters shown = elapsed time × 70, limited to the text length; after 0.5 s, 35
            // characters show.
            int shown = Mathf.Clamp(Mathf.FloorToInt((Time.unscaledTime - dialogAt) * SpeechCps), 0, text.Length);
            Event e = Event.current;
            bool typing = shown < text.Length;
            // um clique ou F enquanto digita mostra tudo de uma vez
            if (typing && (e.type == EventType.MouseDown || (e.type == EventType.KeyDown && e.keyCode == KeyCode.F)))
            { dialogAt = Time.unscaledTime - text.Length / SpeechCps; e.Use(); shown = text.Length; typing = false; }
            // The skip above back-dates dialogAt, so later frames also compute the full length;
            // cut is the visible prefix.
            string cut = typing ? text.Substring(0, shown) : text;
            // Buttons are laid out three per row, and the row count rounds up: 4 buttons need 2
            // rows.
            int rows = d.buttons.Count, perRow = 3, n = (rows + perRow - 1) / perRow;
            float w = 860f;
            // Height is measured from the full text, not the typed prefix, so the box keeps its
            // size while the text appears.
            float txt = Mathf.Max(48f, wrap.CalcHeight(Gui.C(text), w - 56f));
            float hh = 62f + txt + 12f + n * 62f;
            // The box is centred over the head and clamped 20 px inside the screen sides.
            // Vertically it sits between GalHoldZ1 and 300 px above the bottom.
            Rect box = new Rect(Mathf.Clamp(head.x - w / 2f, 20f, Gui.W - w - 20f), Mathf.Clamp(head.y - hh - 40f, GalHoldZ1, Gui.H - hh - 300f), w, hh);
            Gui.Box(box, new Color(0.06f, 0.05f, 0.12f, 0.95f), d.color);
            // The tail follows the head but stays at least 30 px inside the box corners.
            float tailX = Mathf.Clamp(head.x, box.x + 30f, box.xMax - 30f);
            Gui.RoundRect(new Rect(tailX - 8f, box.yMax - 2f, 16f, 12f), new Color(0.06f, 0.05f, 0.12f, 0.95f), 4f);
            Gui.Text(new Rect(box.x + 28, box.y + 12, box.width - 56, GlHalf), d.title, AscMax, d.color, TextAnchor.UpperLeft, 2);
            Gui.L(new Rect(box.x + 28, box.y + 54, box.width - 56, txt + 4), cut, wrap);
            // Buttons stay hidden until typing ends, so a reply cannot be picked before the whole
            // text is shown.
            if (typing) return true;
            float bw = (box.width - 56 - (perRow - 1) * 12) / perRow;
            float by0 = box.y + 62 + txt + 8f;
            for (int i = 0; i < rows; i++)
            {
                Rect r = new Rect(box.x + 28 + (i % perRow) * (bw + 12), by0 + (i / perRow) * 62, bw, 52);
                var b = d.buttons[i];
                bool hasF = i == d.fKey;
                var bg = hasF ? Color.Lerp(Gui.PanelLight, d.color, AltarStepRise) : Gui.PanelLight;
                var label = hasF ? "[" + InputUtil.KeyLabel("F") + "]  " + Loc.T(b.Key) : b.Key;
                // A click runs the button's action and returns at once without drawing the
                // remaining buttons.
                if (Gui.Button(r, label, bg, PStar, false)) { b.Value?.Invoke(); return true; }
            }
            // A negative openT means the buttons have not been shown yet; it is stamped the first
            // time they are drawn.
            if (d.openT < 0f) d.openT = Time.unscaledTime;
            // F picks the highlighted button only when fKey is in range and more than
            // AltarStepRise seconds have passed since the buttons appeared.
            if (d.fKey >= 0 && d.fKey < rows && e.type == EventType.KeyDown && e.keyCode == KeyCode.F && Time.unscaledTime - d.openT > AltarStepRise)
            {
                e.Use();
                d.buttons[d.fKey].Value?.Invoke();
            }
            return true;
        }

        // Selos de staff (ADM e GM) a partir de x, para a direita.
        void StaffTagsRight(float x, float y, float h)
        {
            // The ADM pill is 2.1 times the height wide; the GM pill follows 4 px to its right at
            // 85% of that width.
            float w = h * 2.1f;
            Rect a = new Rect(x, y, w, h);
            Gui.RoundRect(a, new Color(AdmPurple.r * 0.35f, AdmPurple.g * 0.3f, AdmPurple.b * 0.4f, 0.92f), h / 2f);
            Gui.RoundFrame(a, AdmPurple, 1.2f, h / 2f);
            Gui.Text(a, "ADM", Mathf.RoundToInt(h * 0.55f), Color.white, TextAnchor.MiddleCenter, 1);
            GmTag(new Rect(a.xMax + 4f, y, w * 0.85f, h));
        }

        /// <summary>
        /// Pill ends use a radius of half the height, and the label font is 55% of the height,
        /// rounded.
        /// </summary>
        static void GmTag(Rect r)
        {
            Gui.RoundRect(r, new Color(GmGold.r * 0.35f, GmGold.g * 0.3f, GmGold.b * 0.15f, 0.92f), r.height / 2f);
            Gui.RoundFrame(r, GmGold, 1.2f, r.height / 2f);
            Gui.Text(r, "GM", Mathf.RoundToInt(r.height * 0.55f), Color.white, TextAnchor.MiddleCenter, 1);
        }

        // Uma linha de status da ficha (duas colunas, quatro linhas).
        static void Stat(int k, string name, string val, Color c, ref Inspector il)
        {
            // k picks the cell: k % 2 is the column and k / 2 the row, 34 px apart. k = 3 lands in
            // the right column of the second row.
            Rect r = new Rect(il.colR.x + (k % 2) * (il.half + 12f), il.y + (k / 2) * 34f, il.half, 30f);
            Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.05f), 8f);
            Gui.Text(new Rect(r.x + 10f, r.y, r.width - 20f, r.height), name, 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(r.x + 10f, r.y, r.width - 20f, r.height), val, 15, c, TextAnchor.MiddleRight, 1);
        }

        // ---- ícones da fileira de botões (16 x 16: b base, h claro, d escuro, g dourado, w branco) ----
        static readonly Dictionary<string, Texture2D> hudIcons = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Each icon array holds 16 strings of 16 characters, one per pixel row, to match the 16 ×
        /// 16 size named above.
        /// </summary>
        static readonly string[] IcoBag = {
            "................", "......dddd......", ".....d....d.....", ".....d....d.....", "...dddddddddd...", "..dbbbbbbbbbbd..",
            "..dbhhhhhhhhbd..", "..dbhbbbbbbhbd..", "..dbbbbggbbbbd..", "..dbbbbggbbbbd..", "..dbbbbbbbbbbd..", "..dbbbbbbbbbbd..",
            "..dbbbbbbbbbbd..", "..dddddddddddd..", "................", "................" };
        static readonly string[] IcoArmor = {
            "................", "...ddd....ddd...", "..dbbbd..dbbbd..", "..dbhbbddbbhbd..", "..dbbbbbbbbbbd..", "...dbbbggbbbd...",
            "....dbbggbbd....", "....dbhhhhbd....", "....dbbbbbbd....", "....dbbggbbd....", "....dbbbbbbd....", ".....dbbbbd.....",
            "......dbbd......", ".......dd.......", "................", "................" };
        static readonly string[] IcoChest = {
            "................", "................", "...dddddddddd...", "..dbbbbbbbbbbd..", "..dbhhhhhhhhbd..", "..dbbbbbbbbbbd..",
            "..dggggggggggd..", "..dbbbbggbbbbd..", "..dbbbbggbbbbd..", "..dbbbbbbbbbbd..", "..dbbbbbbbbbbd..", "..dggggggggggd..",
            "..dddddddddddd..", "................", "................", "................" };
        static readonly string[] IcoPaw = {
            "................", "....dd....dd....", "...dbbd..dbbd...", "...dbbd..dbbd...", ".dd.dd....dd.dd.", "dbbd........dbbd",
            "dbbd..dddd..dbbd", ".dd..dbbbbd..dd.", "....dbhhhhbd....", "...dbhbbbbhbd...", "...dbbbbbbbbd...", "...dbbbbbbbbd...",
            "....dbbddbbd....", ".....dd..dd.....", "................", "................" };
        static readonly string[] IcoBook = {
            "................", "..dddddddddddd..", "..dbbbbbdbbbbbd.", "..dbhhhbdbhhhbd.", "..dbbbbbdbbbbbd.", "..dbhhhbdbhhhbd.",
            "..dbbbbbdbbbbbd.", "..dbhhhbdbhhhbd.", "..dbbbbbdbbbbbd.", "..dbbbbbdbbbbbd.", "..dbbggbdbggbbd.", "..dbbbbbdbbbbbd.",
            "..ddddddddddddd.", "................", "................", "................" };
        static readonly string[] IcoMap = {
            "................", "................", ".ddd..dddd..ddd.", ".dbbddbbbbddbbd.", ".dbhbbbhhbbbhbd.", ".dbbbbbbbbbbbbd.",
            ".dbbgbbbbbbbbbd.", ".dbbbgbbbbbbbbd.", ".dbbbbgggbbbbbd.", ".dbbbbbbbgbbbbd.", ".dbbbbbbbbgbbbd.", ".dbbddbbbbddbbd.",
            ".ddd..dddd..ddd.", "................", "................", "................" };
        /// <summary>
        /// Together with IcoGameHall, this is one of only two icons that use the 'w' letter.
        /// </summary>
        static readonly string[] IcoCam = {
            "................", "................", ".....dddd.......", "....dbbbbd......", ".dddddddddddddd.", ".dbbbbbbbbbbbbd.",
            ".dbbbbddddbbbbd.", ".dbbbdwwwwdbbbd.", ".dbbbdwhhwdbbbd.", ".dbbbdwhhwdbbbd.", ".dbbbdwwwwdbbbd.", ".dbbbbddddbbbbd.",
            ".dddddddddddddd.", "................", "................", "................" };
        static readonly string[] IcoGameHall = {
            "................", ".......g........", "....g..g..g.....", ".....g.g.g......", "......ggg.......", "..gggggwggggg...",
            "......ggg.......", ".....g.g.g......", "....g..g..g.....", ".......g........", "......dbd.......", "......dbd.......",
            "......dbd.......", ".....ddddd......", "................", "................" };
        static readonly string[] IcoPeople = {
            "................", "....dd....dd....", "...dbbd..dbbd...", "...dbhd..dbhd...", "...dbbd..dbbd...", "....dd....dd....",
            "..dddddd.ddddd..", ".dbbbbbbdbbbbbd.", ".dbhhbbbdbhhbbd.", ".dbbbbbbdbbbbbd.", ".dbbbbbbdbbbbbd.", ".dddddddddddddd.",
            "................", "................", "................", "................" };
        /// <summary>
        /// Like every icon here, the last rows are all '.', so the drawn shapes stay in the upper
        /// part of the 16 × 16 grid.
        /// </summary>
        static readonly string[] IcoDoor = {
            "................", "....dddddddd....", "....dbbbbbbd....", "....dbhhhhbd....", "....dbbbbbbd....", "....dbbbbbbd....",
            "....dbbbbbbd....", "....dbbbbgbd....", "....dbbbbbbd....", "....dbbbbbbd....", "....dbbbbbbd....", "....dbbbbbbd....",
            "...dddddddddd...", "................", "................", "................" };
    }
}
