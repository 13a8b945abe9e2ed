/*
 * Drives the gamepad side of the world UI: a Start-button hub menu, cursor emulation over open
 * windows, inventory bindings, drawing of party members on maps and screen, and season-pass
 * bookkeeping. UpdatePadMenus reads the pad each frame and leaves state (padHub, padHubSel,
 * padClickQueued, padScrollAcc) that OnGUI consumes. OnGUI turns a queued click or scroll into
 * synthetic mouse events, each run through its own full OnGUIMain pass before the normal pass. The
 * hub is then drawn on top of everything. Party position flows out through UpdatePartyPosSync,
 * back in through OnPartyPos into partyPos, and out to the map, minimap and pings through
 * PartyMemberAt.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Exceptions;
using Unity.Services.Multiplayer;
using Newtonsoft.Json;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Picks one of three modes per frame: with the hub open the hub owns the pad, with a
        /// window open the pad emulates mouse and keys, and otherwise Start opens the hub.
        /// </summary>
        void UpdatePadMenus()
        {
            InputUtil.WorldPadFrame = Time.frameCount;
            if (padHub)
            {
                // Enquanto o menu esta aberto ele e o UNICO dono do pad, e cada caminho fecha.
                InputUtil.PadUiFrame = Time.frameCount;
                // Ja existe janela/dialogo/corte por cima: o menu do pad fecha.
                if (dialog != null || cutOn || dead || PadUiOpen || player == null) { padHub = false; return; }
                InputUtil.PadUi(out bool confirm, out bool confirmAlt, out bool back, out Vector2Int step);
                // Start closes the hub as well as B, so the same button toggles it.
                if (back || InputUtil.PadDown(InputUtil.PadBtn.Start)) { padHub = false; Sfx.Play(Snd.Click, NarrIn, 0.9f, 0f); return; }
                int h = PadHubItems.Length;
                // Horizontal moves wrap; adding h keeps the left operand non-negative, since C# %
                // keeps the sign. With h = 12 and padHubSel = 0, step.x = -1 gives (0 - 1 + 12) %
                // 12 = 11.
                if (step.x != 0) { padHubSel = (padHubSel + step.x + h) % h; Sfx.Play(Snd.Click, AltarStepRise, 1.4f); }
                if (step.y != 0)
                {
                    // A vertical step jumps a row of 5, matching the 5 columns DrawPadHub lays
                    // out. Moves that leave the list are dropped rather than wrapped: with h = 12
                    // and padHubSel = 9, going down gives 14 and the selection stays.
                    int ny = padHubSel + step.y * 5;
                    if (ny >= 0 && ny < h) { padHubSel = ny; Sfx.Play(Snd.Click, AltarStepRise, 1.4f); }
                }
                if (confirm || confirmAlt) PadHubChoose(padHubSel);
                return;
            }
            // The hub can't open and no window emulation runs while a dialog, cutscene or chat is
            // up.
            if (dialog != null || cutOn || chatOpen || player == null) return;
            // Com uma janela aberta, o pad move o cursor, o botao dispara o clique, o direito
            // rola e o B fecha igual ao Escape.
            if (PadUiOpen)
            {
                // Without an active pad the real mouse and keyboard stay in charge of open
                // windows.
                if (!InputUtil.PadActive) return;
                InputUtil.PadUiFrame = Time.frameCount;
                Vector2 s = InputUtil.PadStick(false);
                if (s.sqrMagnitude > 0f)
                {
                    // Speed grows with how far the stick is pushed and scales with screen height
                    // against 1080: full deflection adds 1500 px/s to CpFieldR, and on a
                    // 2160-pixel-high screen the whole value doubles.
                    float speed = (CpFieldR + 1500f * s.sqrMagnitude) * (Screen.height / 1080f);
                    // The frame time is capped at 0.05 s so a long frame doesn't throw the cursor
                    // across the screen.
                    InputUtil.PadMoveCursor(s * speed * Mathf.Min(Time.unscaledDeltaTime, 0.050f));
                }
                // The click isn't delivered here; OnGUI turns the flag into MouseDown and MouseUp
                // events.
                if (InputUtil.PadDown(InputUtil.PadBtn.South) || InputUtil.PadDown(InputUtil.PadBtn.West)) padClickQueued = true;
                Vector2 sr = InputUtil.PadStick(true);
                // Beyond the AltarStepRise dead zone, the right stick adds to a fractional scroll
                // total, pushing up giving negative values. OnGUI sends only whole steps and keeps
                // the remainder.
                if (Mathf.Abs(sr.y) > AltarStepRise) padScrollAcc += -sr.y * TunnelCeil * Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                // When the inventory handler used B, Escape isn't injected, so B closes the inner
                // dialog and not the whole window.
                if (PadInventoryStep()) return;
                // East or Start become an Escape key press, so windows close through their normal
                // keyboard path.
                if (InputUtil.PadDown(InputUtil.PadBtn.East) || InputUtil.PadDown(InputUtil.PadBtn.Start)) InputUtil.InjectKey(AVKey.Escape);
                return;
            }
            if (InputUtil.PadDown(InputUtil.PadBtn.Start) && !InputLocked)
            {
                padHub = true;
                // Resetting padHubT restarts the fade-in DrawPadHub computes from it.
                padHubT = 0f;
                // Clamped in case the stored selection points past the end of the item list.
                padHubSel = Mathf.Clamp(padHubSel, 0, PadHubItems.Length - 1);
                Sfx.Play(Snd.Click, 0.5f, 1.15f, 0f);
            }
        }
        // Todo bind do F1 no pad: L1/R1 sao as abas, L2/R2 varrem o grid na ordem do grid e
        // o botao de cima equipa. Devolve true quando o B ja foi consumido aqui.
        bool PadInventoryStep()
        {
            // With the inventory hidden, B is left for the caller to treat as Escape.
            if (!showInv) return false;
            bool confirm = InputUtil.PadDown(InputUtil.PadBtn.North);
            bool back = InputUtil.PadDown(InputUtil.PadBtn.East);
            // Dialogos de escolha: o da arma aponta o slot com esq/dir, o da armadura so confirma;
            // o B fecha o dialogo aberto.
            if (swapUid != 0)
            {
                int step = 0;
                // In the weapon dialog L2/R2 or left/right pick among 3 slots.
                if (InputUtil.PadDown(InputUtil.PadBtn.L2) || InputUtil.PadDown(InputUtil.PadBtn.Left)) step = -1;
                if (InputUtil.PadDown(InputUtil.PadBtn.R2) || InputUtil.PadDown(InputUtil.PadBtn.Right)) step = 1;
                // When no slot is picked yet (negative), stepping starts from 0 and wraps:
                // swapSlot = -1 with step = -1 gives (0 - 1 + 3) % 3 = 2.
                if (step != 0) { swapSlot = ((swapSlot < 0 ? 0 : swapSlot) + step + 3) % 3; Sfx.Play(Snd.Click, 0.4f, 1.3f); }
                // Confirm does nothing until a slot has been chosen.
                if (confirm && swapSlot >= 0)
                {
                    Item ni = Save.FindItem(swapUid);
                    // The dialog state is cleared before the weapon is placed, so the dialog is
                    // closed by the time PutWeaponInSlot runs.
                    swapUid = 0;
                    PutWeaponInSlot(ni, swapSlot);
                }
                else if (back) { swapUid = 0; Sfx.Play(Snd.Click, 0.4f, 0.9f); }
                // Returns true only when B closed this dialog, so the same press doesn't also
                // close the window.
                return back;
            }
            if (armorSwapUid != 0)
            {
                if (confirm)
                {
                    Item na = Save.FindItem(armorSwapUid);
                    armorSwapUid = 0;
                    // The equipped armor also becomes the inventory selection.
                    if (na != null) { EquipItem(na); invSel = na.uid; }
                }
                else if (back) { armorSwapUid = 0; Sfx.Play(Snd.Click, 0.4f, 0.9f); }
                return back;
            }
            // A pending rune pick (socketTarget, set by PadEquip) takes B before the window does.
            if (back && socketTarget > 0)
            {
                socketTarget = -1;
                Sfx.Play(Snd.Click, 0.4f, 0.9f);
                return true;
            }
            int tab = 0;
            if (InputUtil.PadDown(InputUtil.PadBtn.L1)) tab = -1;
            if (InputUtil.PadDown(InputUtil.PadBtn.R1)) tab = 1;
            if (tab != 0)
            {
                // Five tabs wrap both ways; the +5 keeps the operand non-negative.
                invTab = (invTab + tab + 5) % 5;
                invScroll = Vector2.zero; // cada aba e um grid novo
                Sfx.Play(Snd.Click, 0.35f, 1.35f);
            }
            // L2/R2 varrem o grid na MESMA ordem em que os itens aparecem na tela.
            int bag = 0;
            if (InputUtil.PadDown(InputUtil.PadBtn.L2)) bag = -1;
            if (InputUtil.PadDown(InputUtil.PadBtn.R2)) bag = 1;
            // Bag stepping is skipped on a frame that also changed tab, and needs a non-empty
            // padBag grid list.
            if (bag != 0 && tab == 0 && padBag != null && padBag.Count > 0) PadBagStep(bag);
            // The hovered item wins over the stored selection, so the pad cursor and the L2/R2
            // selection both feed equipping.
            if (confirm) PadEquip(hoverItem ?? Save.FindItem(invSel));
            return false;
        }
        // Um passo pelo grid do F1 em ordem de tela, dando a volta nas duas pontas, e o cursor
        // vai para cima do slot escolhido.
        void PadBagStep(int st)
        {
            // Locates the selected item in the on-screen order by uid; cur stays -1 when it isn't
            // listed.
            int n = padBag.Count;
            int cur = -1;
            for (int i = 0; i < n; i++) if (padBag[i] != null && padBag[i].uid == invSel) { cur = i; break; }
            // With nothing selected, forward starts at the first item and back at the last;
            // otherwise the index wraps. With n = 10 and cur = 0, st = -1 gives ((0 - 1) % 10 +
            // 10) % 10 = 9.
            int ni = cur < 0 ? (st > 0 ? 0 : n - 1) : ((cur + st) % n + n) % n; // fluido: volta ao comeco/ao fim
            Item it = padBag[ni];
            // A null slot leaves the selection where it was.
            if (it == null) return;

            invSel = it.uid;
            Sfx.Play(Snd.Click, NarrOut, 1.5f);

            // Rola so o quanto o item esta fora de vista.
            int cols = Mathf.Max(1, padBagCols);
            float P = padBagCell;
            // Row top in grid units from integer division: with cols = 6, P = 80 and ni = 13, row
            // 2 gives top = 160.
            float top = ni / cols * P;
            // Scrolls only as far as needed: with invScroll.y = 0 and a 200 view, top 160 + 80 =
            // 240 passes 200 and the scroll becomes 40; a cell already in view doesn't move it.
            if (top < invScroll.y) invScroll.y = top;
            else if (top + P > invScroll.y + padBagView.height) invScroll.y = top + P - padBagView.height;
            // The cursor target sits (P - 6) / 2 inside the cell in x and y, moved by the current
            // scroll.
            Vector2 pos = new Vector2(padBagView.x + ni % cols * P + (P - 6f) / 2f, padBagView.y + top - invScroll.y + (P - 6f) / 2f);
            // GUI coordinates are top-left and scaled by Gui.Scale; the cursor warp takes screen
            // pixels with y flipped against Screen.height.
            InputUtil.PadWarpCursor(new Vector2(pos.x * Gui.Scale, Screen.height - pos.y * Gui.Scale));
        }
        void PadEquip(Item it)
        {
            // A beep and no change when there is nothing to equip.
            if (it == null) { Sfx.Play(Snd.Beep, 0.35f, 1.2f); return; }
            invSel = it.uid;
            if (it.type == ItemType.Weapon)
            {
                // In rune-pick mode the chosen weapon receives the pending rune (socketTarget
                // holds the rune uid), and the pick ends.
                if (socketTarget > 0) { SocketRune(it, Save.FindItem(socketTarget)); socketTarget = -1; return; }
                // The type index is clamped into weaponEquip's range; the weapon counts as
                // equipped only when its slot holds this uid and the type is equipped.
                bool eq = Save.weaponEquip[Mathf.Clamp(it.weaponType, 0, Save.weaponEquip.Length - 1)] == it.uid && Save.IsWeaponEquipped(it.weaponType);
                // An equipped weapon of another type is switched to; the weapon already in hand
                // only beeps.
                if (eq) { if (Save.weapon != it.weaponType) SwitchToWeapon(it.weaponType); else Sfx.Play(Snd.Beep, 0.35f, 1.2f); }
                else OpenWeaponSwap(it); // Triangulo == "Equipar" do botao
                return;
            }
            if (it.type == ItemType.Rune)
            {
                if (Save.IsEquipped(it)) { Sfx.Play(Snd.Beep, 0.35f, 1.2f); return; }
                Item target = EquippedWeaponItem(Save.weapon);
                // A rune goes straight into the active weapon when it has a free socket; otherwise
                // its uid is held so the next weapon picked with the pad receives it.
                if (target != null && target.runes.Count < target.sockets) SocketRune(target, it);
                else { socketTarget = it.uid; Sfx.Play(Snd.Click, 0.5f, 1.2f); }
                return;
            }
            // Items that are neither weapon nor rune go through the armor path.
            RequestArmorEquip(it);
        }
        void DrawPadInvHints(Rect r)
        {
            // The local Hint function captures and advances x and y, laying hints left to right.
            float x = r.x, y = r.y;
            float zrow = AltarTopR;
            void Hint(InputUtil.PadBtn b, string txt)
            {
                float gw = PadGlyphs.WidthFor(b, zrow);
                PadGlyphs.Draw(new Rect(x, y, gw, zrow), b);
                float tw = Gui.TextWidth(txt, 12);
                Gui.Text(new Rect(x + gw + 4f, y - 1f, tw + 2f, zrow), txt, 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                x += gw + tw + TunnelCeil;
                // Wraps to a new row once x passes ExploreRadius short of the right edge.
                if (x > r.xMax - ExploreRadius) { x = r.x; y += zrow + 6f; }
            }
            Hint(InputUtil.PadBtn.North, "equipar");
            Hint(InputUtil.PadBtn.L1, ""); // sem rotulo: as duas abas dividem so a palavra abas
            // Pulls the next glyph 10 units back so the L1/R1 pair sits together before its single
            // word.
            x -= 10f;
            Hint(InputUtil.PadBtn.R1, "abas");
            Hint(InputUtil.PadBtn.L2, "");
            x -= 10f;
            Hint(InputUtil.PadBtn.R2, "itens");
            Hint(InputUtil.PadBtn.East, "fechar");
        }
        void PadHubChoose(int i)
        {
            // Out-of-range indices do nothing and leave the hub open.
            if (i < 0 || i >= PadHubItems.Length) return;
            padHub = false;
            Sfx.Play(Snd.Click, 0.5f, 1.2f, 0f);
            // Each hub entry acts by injecting its key, so picking it behaves exactly like
            // pressing that key.
            InputUtil.InjectKey(PadHubItems[i].key);
        }
        // O clique e a rolagem do pad viram eventos de verdade: MouseDown e MouseUp (ou a roda)
        // na posicao do cursor, cada um numa passada inteira do OnGUIMain.
        void OnGUI()
        {
            // Synthetic events run only when UpdatePadMenus queued a click or at least one whole
            // scroll step.
            if (padClickQueued || Mathf.Abs(padScrollAcc) >= 1f)
            {
                if (running && !loading)
                {
                    // The real event is kept and put back at the end so the normal OnGUIMain pass
                    // below sees it untouched.
                    Event prev = Event.current;
                    GUI.matrix = Matrix4x4.identity;
                    Vector2 mp = prev.mousePosition;
                    if (padClickQueued)
                    {
                        padClickQueued = false;
                        // MouseDown and MouseUp each get a whole pass, so controls that act on
                        // either one see it at the cursor position.
                        PadSyntheticPass(new Event { type = EventType.MouseDown, mousePosition = mp, button = 0, clickCount = 1 });
                        PadSyntheticPass(new Event { type = EventType.MouseUp, mousePosition = mp, button = 0, clickCount = 1 });
                    }
                    if (Mathf.Abs(padScrollAcc) >= 1f)
                    {
                        // Sends whole steps and keeps the rest: padScrollAcc = 2.6 rounds to 3 and
                        // leaves -0.4 for later frames.
                        float step = Mathf.Round(padScrollAcc);
                        padScrollAcc -= step;
                        PadSyntheticPass(new Event { type = EventType.ScrollWheel, mousePosition = mp, delta = new Vector2(0f, step) });
                    }
                    // GUI.matrix is reset after the synthetic passes as it is before each one, so
                    // matrix changes made inside a pass don't carry into the next.
                    GUI.matrix = Matrix4x4.identity;
                    Event.current = prev;
                }
            }
            OnGUIMain();
            if (!running || loading || cam == null) return;
            // The hub draws after OnGUIMain so it sits over everything, and the pad cursor is
            // skipped while it is open.
            if (padHub)
            {
                Gui.Begin();
                DrawPadHub();
                return;
            }
            // The pad cursor is only painted on Repaint events.
            if (InputUtil.PadUiMode && InputUtil.PadActive && Event.current.type == EventType.Repaint)
            {
                Gui.Begin();
                DrawPadCursor();
            }
        }
        void PadSyntheticPass(Event e)
        {
            GUI.matrix = Matrix4x4.identity;
            Event.current = e;
            // A failing synthetic pass is logged as a warning, so OnGUI still reaches the real
            // pass.
            try { OnGUIMain(); }
            catch (Exception ex) { Debug.LogWarning("[Quarovia] clique do controle: " + ex.Message); }
        }
        void DrawPadCursor()
        {
            Vector2 p = Event.current.mousePosition;
            // t swings between 0 and 1 to pulse the glow's alpha.
            float t = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5f);
            Gui.RadialGlow(new Rect(p.x - 26f, p.y - 26f, 52f, 52f), new Color(1f, RiftClose, 0.4f, AltarStepRise + 0.1f * t));
            Gui.RoundFrame(new Rect(p.x - 15f, p.y - 15f, 30f, 30f), new Color(1f, 0.9f, 0.55f, 0.9f), 2f, 15f);
            Gui.RoundRect(new Rect(p.x - 3f, p.y - 3f, 6f, 6f), Color.white, 3f);
        }
        void DrawPadHub()
        {
            // Depois do OnGUIMain: o fundo escurece TUDO o que o jogo pintou.
            Event e = Event.current;
            // The timer advances only on Repaint, since OnGUI runs several events per frame and
            // would otherwise speed up the fade.
            if (e.type == EventType.Repaint) padHubT += Time.unscaledDeltaTime;
            // Fades in over 0.18 s; while ease < 1 the panel also sits lower by up to FarCell and
            // slides up.
            float ease = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(padHubT / 0.18f));
            Color prevAll = GUI.color;
            // GUI.color's alpha fades every draw below; it is restored on both exits.
            GUI.color = new Color(1f, 1f, 1f, ease);

            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.010f, 0.015f, 0.030f, 0.72f));
            int n = PadHubItems.Length;
            // Ceiling division into rows of 5: 12 items give (12 + 4) / 5 = 3 rows.
            int rows = (n + 5 - 1) / 5;
            float pw = 1010f, ph = rows * EgCell + (rows - 1) * TunnelCeil + 170f;
            Rect panel = new Rect(Gui.W / 2f - pw / 2f, Gui.H / 2f - ph / 2f + (1f - ease) * FarCell, pw, ph);
            Gui.GlassPanel(panel, 22f);

            var gold = new Color(1f, TrSitHeight, 0.5f);
            Gui.Text(new Rect(panel.x, panel.y + AltarTopR, panel.width, TrSpeed), "MENU DO CONTROLE", FounderTitle, gold, TextAnchor.MiddleCenter, 2);
            Gui.Rect(new Rect(panel.center.x - CorruptDonutOuter, panel.y + 56f, EgAnimR, 2f), new Color(gold.r, gold.g, gold.b, RollTime));

            float startX = panel.x + 32f, startY = panel.y + DomeDown;
            float cellW = 178f, cellH = EgCell, stepX = 192f, stepY = 142f;
            for (int i = 0; i < n; i++)
            {
                PadHubItem it = PadHubItems[i];
                // Five cells per row, the same width UpdatePadMenus assumes when stepping up and
                // down.
                Rect r = new Rect(startX + (i % 5) * stepX, startY + (i / 5) * stepY, cellW, cellH);
                bool hot = r.Contains(e.mousePosition);
                // Mouse movement over a cell moves the shared selection, so mouse and pad never
                // disagree.
                if (hot && e.type == EventType.MouseMove) padHubSel = i;
                bool sel = i == padHubSel;
                if (sel) Gui.SoftGlow(r, new Color(gold.r, gold.g, gold.b, 0.28f), 10f);
                Gui.RoundRect(r, sel ? new Color(0.22f, 0.18f, 0.08f, 0.92f) : new Color(0.05f, 0.06f, 0.10f, 0.75f), TunnelCeil);
                Gui.RoundFrame(r, sel ? gold : new Color(1f, 1f, 1f, hot ? 0.35f : 0.14f), sel ? 2.5f : 1f, TunnelCeil);
                Gui.Glyph(new Rect(r.center.x - 22f, r.y + GalHoldZ1, CorruptCrossL, CorruptCrossL), it.icon, sel ? gold : new Color(RiftClose, 0.9f, 1f));
                Gui.TextFit(new Rect(r.x + 8f, r.y + 76f, r.width - FarCell, 32f), it.name, PEmber, sel ? Color.white : new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);

                // The click is used so nothing under the hub reacts, and the color is restored
                // before the early return.
                if (hot && e.type == EventType.MouseDown && e.button == 0) { e.Use(); PadHubChoose(i); GUI.color = prevAll; return; }
            }

            string hint = InputUtil.PadName(InputUtil.PadBtn.South) + "  abrir      " + InputUtil.PadName(InputUtil.PadBtn.East) + "  voltar      direcional  escolher";
            Gui.Text(new Rect(panel.x, panel.yMax - 52f, panel.width, 30f), hint, 16, new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleCenter, 1);
            GUI.color = prevAll;
        }
        // ------------------ Grupo: posicao, marcadores e pings ------------------
        // Uma vez por segundo a posicao do jogador vai por relay a cada membro do grupo.
        void UpdatePartyPosSync()
        {
            // Only sent when online, in a party, with a player and a generated world.
            if (!WorldNet.Online || player == null || !InParty || gen == null) return;
            // Unscaled time keeps the beat going while game time is slowed or paused; the timer
            // resets to a full second.
            partyPosTimer -= Time.unscaledDeltaTime;
            if (partyPosTimer > 0f) return;
            partyPosTimer = 1f;
            Vector3 pos = player.transform.position;
            float yaw = MapIcons.Yaw(player.facing);
            // Message 78; the field order written here has to match the read order in OnPartyPos:
            // four floats, a realm byte, then two bools.
            byte[] b = Pack(78, w =>
            {
                w.Write(pos.x); w.Write(pos.y); w.Write(pos.z); w.Write(yaw);
                w.Write((byte)gen.realm);
                w.Write(inSky); w.Write(inDungeon);
            });
            foreach (uint m in partyIds)
            {
                // Sent to every member but the local player.
                if (m != WorldNet.I.MyId) WorldNet.I.SendRelay(m, b);
            }
        }

        void OnPartyPos(uint from, BinaryReader r)
        {
            // Updates from anyone outside the party are ignored and the rest of the message left
            // unread.
            if (!partyIds.Contains(from)) return;
            // Object-initializer fields evaluate in order, so x, y, z and yaw are read in the
            // order they were written.
            var p = new PartyPos { pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()),
                yaw = r.ReadSingle(), time = Time.unscaledTime };
            p.realm = r.ReadByte();
            p.sky = r.ReadBoolean();
            p.dungeon = r.ReadBoolean();
            // Only the latest position per member is kept, stamped with local receive time.
            partyPos[from] = p;
        }

        // Onde o membro esta: o lutador remoto vivo ou a ultima posicao recebida (ate 12 s),
        // so se estiver no mesmo reino e no mesmo piso.
        bool PartyMemberAt(uint id, out Vector3 pos, out float yaw)
        {
            pos = default; yaw = 0f;
            Fighter f = RemoteFighter(id);
            // A live remote fighter is used first and passes without the realm or floor checks
            // below.
            if (f != null && f.IsAlive)
            {
                pos = f.transform.position;
                yaw = MapIcons.Yaw(f.facing); return true;
            }
            PartyPos p;
            if (gen == null || !partyPos.TryGetValue(id, out p)) return false;
            // Positions older than 12 s are dropped.
            if (Time.unscaledTime - p.time > 12f) return false;      // stale
            if (p.realm != gen.realm) return false;                  // outro reino
            // Hidden when sky state differs or when either side is in a dungeon.
            if (p.sky != inSky || p.dungeon || inDungeon) return false; // outro piso, ou masmorra
            pos = p.pos; yaw = p.yaw; return true;
        }

        Texture2D PartyPortrait(uint id)
        {
            // No portrait without a network instance, a known remote, or its look data.
            WorldNet.Remote r; if (WorldNet.I == null || !WorldNet.I.remotes.TryGetValue(id, out r) || r.look == null) return null;
            return HeadPortraits.Get(id, r.look, null);
        }

        void PartyMarker(uint id, Vector2 p, float yaw, string name, float size, bool label)
        {
            Texture2D face = PartyPortrait(id);
            // The portrait badge is 1.9 times the size; without a portrait an arrow 1.4 times the
            // size is drawn instead.
            float d = size * 1.9f;
            if (face != null) HeadPortraits.Badge(p, face, d, yaw, PartyCol, true);
            else MapIcons.PlayerArrow(p, yaw, size * 1.4f, PartyCol);
            if (!label) return;
            // The name is drawn with Loc.Suspend set and the earlier value restored afterwards; it
            // goes under the badge or above the arrow.
            bool was = Loc.Suspend; Loc.Suspend = true;
            if (face != null) Gui.Text(new Rect(p.x - 90f, p.y + d * 0.5f + 2f, TreeGuideArtS, AltarTopR), name, PHay, PartyCol, TextAnchor.MiddleCenter, 1);
            else Gui.Text(new Rect(p.x - 90f, p.y - size - GalHoldZ1, TreeGuideArtS, AltarTopR), name, PHay, PartyCol, TextAnchor.MiddleCenter, 1);
            Loc.Suspend = was;
        }

        void DrawPartyOnMap(Rect r, float x0, float z0, float vw, float vh, bool big)
        {
            if (!InParty || WorldNet.I == null) return;
            foreach (uint id in partyIds)
            {
                // Skips the local player and members PartyMemberAt can't place.
                if (id == WorldNet.I.MyId || !PartyMemberAt(id, out Vector3 wp, out float yaw)) continue;
                Vector2 sp = MapToScreen(r, x0, z0, vw, vh, wp);
                // Members inside the map rect get a marker; the rest get an arrow on the map edge.
                if (r.Contains(sp))
                {
                    PartyMarker(id, sp, yaw, NameIn(id), big ? AltarTopR : TunnelCeil, true);
                    // Only the big map records hover tooltips.
                    if (big) mapTips.Add(new MapTip { pos = sp, rad = TunnelCeil, title = NameIn(id), sub = "Membro do grupo", col = PartyCol });
                }
                else EdgeArrow(r, sp, NameIn(id), big, id);
            }
        }

        void DrawPartyOnMini(Rect r, float x0, float z0)
        {
            if (!InParty || WorldNet.I == null) return;
            foreach (uint id in partyIds)
            {
                if (id == WorldNet.I.MyId || !PartyMemberAt(id, out Vector3 wp, out float yaw)) continue;
                Vector2 sp = MiniPos(r, x0, z0, wp, out bool inside);
                // Minimap markers need both MiniPos's inside flag and the rect test, and carry no
                // label.
                if (inside && r.Contains(sp)) PartyMarker(id, sp, yaw, NameIn(id), 10f, false);
                else EdgeArrow(r, sp, NameIn(id), false, id);
            }
        }

        // Pings dos membros do grupo a partir de 25 m: na tela sobre a cabeca deles, fora dela
        // presos na borda e virados para o lado em que estao.
        void DrawPartyPings()
        {
            // Needs a party, network, player and camera.
            if (!InParty || WorldNet.I == null || player == null || cam == null) return;
            // Pings draw only on Repaint.
            if (Event.current.type != EventType.Repaint) return;
            Vector3 pp = player.transform.position;
            float t = Time.unscaledTime;
            // Screen size in GUI units, as Gui.Scale divides pixels.
            float rw = Gui.W, rh = Screen.height / Gui.Scale;
            foreach (uint id in partyIds)
            {
                if (id == WorldNet.I.MyId) continue;
                if (!PartyMemberAt(id, out Vector3 wp, out float _)) continue;
                float d = Combat.Flat(wp - pp).magnitude;
                // Members closer than 25 m on the ground plane get no ping.
                if (d < 25f) continue;
                // Projects a point 3.2 units above the member so the ping floats over the head.
                Vector3 s = cam.WorldToScreenPoint(wp + Vector3.up * 3.2f);
                bool neg = s.z < 0f;
                Vector2 sp = new Vector2(s.x / Gui.Scale, (Screen.height - s.y) / Gui.Scale);
                if (neg) sp = new Vector2(rw - sp.x, rh - sp.y); // atras da camera a projecao volta: nega a direcao
                string info = NameIn(id) + "  ·  " + Mathf.RoundToInt(d) + " m";
                bool was = Loc.Suspend; Loc.Suspend = true;
                // Drawn in place only when in front of the camera and 46 units inside every edge;
                // otherwise it goes to the border.
                if (!neg && sp.x > 46f && sp.x < rw - 46f && sp.y > 46f && sp.y < rh - 46f)
                {
                    float pulse = Mathf.Sin(t * 3f) * 3f;
                    Vector2 q = new Vector2(sp.x, sp.y + pulse);
                    Gui.RadialGlow(new Rect(q.x - 22f, q.y - 22f, CorruptCrossL, CorruptCrossL), new Color(PartyCol.r, PartyCol.g, PartyCol.b, 0.18f + 0.1f * Mathf.Sin(t * 4f)));
                    Texture2D face = PartyPortrait(id);
                    if (face != null)
                    {
                        HeadPortraits.Badge(q, face, 30f, 0f, PartyCol, false);
                        Gui.Text(new Rect(q.x - 100f, q.y - LairRSafe, 200f, AltarTopR), info, PHay, PartyCol, TextAnchor.MiddleCenter, 1);
                    }
                    else
                    {
                        QuestCrystalIcon(q, PartyCol, 8f, t);
                        Gui.Text(new Rect(q.x - 100f, q.y - TrSpeed, 200f, AltarTopR), info, PHay, PartyCol, TextAnchor.MiddleCenter, 1);
                    }
                }
                else
                {
                    // Fora da tela: prende o marcador na borda, virado para fora.
                    Vector2 c = new Vector2(rw * 0.5f, rh * 0.5f);
                    // A direction too short to use falls back to straight up.
                    Vector2 dir = sp - c; if (dir.sqrMagnitude < 1f) dir = Vector2.up;
                    // Scales the direction so the point lands on a rect inset 46 units; at
                    // 1920x1080 with dir = (1000, 100) the scale is min(914/1000, 494/100) =
                    // 0.914, putting v.x at 1874.
                    float s2 = Mathf.Min((rw * 0.5f - 46f) / Mathf.Max(1f, Mathf.Abs(dir.x)), (rh * 0.5f - 46f) / Mathf.Max(1f, Mathf.Abs(dir.y)));
                    Vector2 v = c + dir * s2;
                    // Angle with 0 pointing up and growing clockwise, since GUI y grows downward:
                    // dir = (1, 0) gives 90.
                    float dyaw = Mathf.Atan2(dir.x, -dir.y) * Mathf.Rad2Deg;
                    float ping = 1f + 0.12f * Mathf.Sin(t * 5f);
                    Texture2D face = PartyPortrait(id);
                    if (face != null) HeadPortraits.Badge(v, face, 30f * ping, dyaw, PartyCol, true);
                    else
                    {
                        Gui.RoundRect(new Rect(v.x - 15f, v.y - 15f, 30f, 30f), new Color(0.03f, 0.07f, 0.05f, 0.8f), 15f);
                        Gui.RoundFrame(new Rect(v.x - 15f, v.y - 15f, 30f, 30f), new Color(PartyCol.r, PartyCol.g, PartyCol.b, 0.9f), 1.5f, 15f);
                        MapIcons.PlayerArrow(v, dyaw, GalHoldZ1 * ping, PartyCol);
                    }
                    // The label goes on the side of the marker facing the screen center.
                    float ty = v.y > rh * 0.5f ? v.y - GlHalf : v.y + AltarTopR;
                    Gui.Text(new Rect(Mathf.Clamp(v.x, TravSpawnMin, rw - TravSpawnMin) - 100f, ty, 200f, AltarTopR), info, PHay, PartyCol, TextAnchor.MiddleCenter, 1);
                }
                Loc.Suspend = was;
            }
        }

        void EdgeArrow(Rect r, Vector2 sp, string name, bool label, uint id = 0)
        {
            Vector2 c = r.center;
            Vector2 d = sp - c;
            // Skips points with x below -90000 and points at the rect center, where no direction
            // exists.
            if (sp.x < -90000f || d.sqrMagnitude < 1f) return;
            // Same edge clamp as the pings, inset TunnelCeil inside the map rect.
            float s = Mathf.Min((r.width / 2f - TunnelCeil) / Mathf.Max(1f, Mathf.Abs(d.x)), (r.height / 2f - TunnelCeil) / Mathf.Max(1f, Mathf.Abs(d.y)));
            Vector2 v = c + d * s;
            float yaw = Mathf.Atan2(d.x, -d.y) * Mathf.Rad2Deg;
            // Calls without an id always draw the plain arrow.
            Texture2D face = id != 0 ? PartyPortrait(id) : null;
            if (face != null) HeadPortraits.Badge(v, face, 22f, yaw, PartyCol, true);
            else
            {
                Gui.RoundRect(new Rect(v.x - 11f, v.y - 11f, 22f, 22f), new Color(0.03f, 0.06f, 0.04f, 0.75f), 11f);
                MapIcons.PlayerArrow(v, yaw, AltarTopR, PartyCol);
            }
            if (label) { bool was = Loc.Suspend; Loc.Suspend = true; Gui.Text(new Rect(v.x - 90f, v.y + 10f, TreeGuideArtS, AltarTopR), name, 12, PartyCol, TextAnchor.MiddleCenter, 1); Loc.Suspend = was; }
        }

        // ------------------ Passe de temporada ------------------
        static PassReward PwT(int id, bool prem = false) => new PassReward { kind = 0, id = id, premium = prem };
        /// <summary>
        /// The helpers differ only in kind: 0 for PwT, 1 for PwN, 2 for PwA, 3 for PwE.
        /// </summary>
        static PassReward PwN(int id, bool prem = false) => new PassReward { kind = 1, id = id, premium = prem };
        /// <summary>
        /// Packs the style set and slot into one id, 4 slots per set: set index 3, slot 2 gives 14.
        /// </summary>
        static PassReward PwA(string set, int slot, bool prem = false) => new PassReward { kind = 2, id = StyleSets.IndexOf(set) * 4 + slot, premium = prem };
        static PassReward PwE(int id, bool prem = false) => new PassReward { kind = 3, id = id, premium = prem };

        /// <summary>
        /// One level per 1000 pass xp, capped at 50, which AddPassXp's 50000 cap matches.
        /// </summary>
        int PassLevel => Mathf.Min(50, Save.passXp / 1000);
        bool PassPremium => true;
        void EnsurePassSeason()
        {
            // The current season only gets the claim-list migration; any other value resets xp,
            // premium flag and claims.
            if (Save.passSeason == 1) { MigratePassTrack(); return; }
            Save.passSeason = 1;
            Save.passXp = 0;
            Save.passPremium = false;
            Save.passClaimed.Clear();
            Save.passVer = 2;
        }
        void MigratePassTrack()
        {
            // Saves already at version 2 are left alone; older ones lose their claim list.
            if (Save.passVer >= 2) return;
            Save.passVer = 2;
            Save.passClaimed.Clear();
        }
        void AddPassXp(int xp)
        {
            // Non-positive xp is ignored; the season is checked before xp is counted.
            if (Save == null || xp <= 0) return; EnsurePassSeason();
            int before = PassLevel;
            // xp da batalha vale pela metade no passe
            int e = Mathf.Max(1, xp / 2);
            Save.passXp = Mathf.Min(50000, Save.passXp + e);
            int after = PassLevel;
            // The level-up effect plays only when a level boundary is crossed, with how many were
            // gained.
            if (after > before) PassLevelFx.Play(after, after - before, PassLevelRewardText(before, after));
        }
        string PassLevelRewardText(int before, int after)
        {
            string first = null;
            int count = 0;
            // Walks every level gained, before + 1 through after inclusive, counting free and
            // premium rewards and naming the first.
            for (int lvl = before + 1; lvl <= after; lvl++)
            {
                if (passFree.TryGetValue(lvl, out PassReward free)) { count++; if (first == null) first = RewardName(free); }
                if (PassPremium && passPrem.TryGetValue(lvl, out PassReward prem)) { count++; if (first == null) first = RewardName(prem); }
            }
            if (count == 0) return "Continue jogando: o próximo prêmio está chegando";
            return "Liberado: " + first + (count > 1 ? "  +" + (count - 1) : "") + "  ·  resgate no F1";
        }

        /// <summary>
        /// Claims are keyed level * 2, plus 1 for premium: level 7 free is 14, premium is 15.
        /// </summary>
        bool PassClaimed(int lvl, bool prem) { return Save.passClaimed.Contains(lvl * 2 + (prem ? 1 : 0)); }
        bool CosmeticOwned(int kind, int id)
        {
            // Kind 1 with id 8 is owned through the "founder" shop purchase, not the cosmetics
            // list.
            if (kind == 1 && id == 8) return ShopHas("founder");
            // Kind 0 looks up a "t:" key; every other kind uses "n:".
            return Save.cosmetics.Contains((kind == 0 ? "t:" : "n:") + id);
        }
    }
}
