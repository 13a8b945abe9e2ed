/*
 * Builds the on-board aiming preview for items and the table panel that lists, describes and sells
 * them. Each frame UpdatePlusAim picks the item being aimed or previewed and calls ComputeArea,
 * which fills the shared arrays plRangeSp, plHitSp, plInSeat and plHitSeat. It then shows lazily
 * built square marks on spaces, bubbles over pawns, an arrow and ring on the target, dotted lines
 * and a camera shot. HideAim clears all of this when there is nothing to aim. On the GUI side,
 * hover handlers call PlusCard to record the hovered item, and DrawItemCard must run later in the
 * same pass to draw that card.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine.InputSystem;
using SelvaNex;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        // ---------- Plus: marcas de alcance (no mundo, sobre as casas) ----------
        private Transform RangeMark(int i, bool area)
        {
            // Marks are built once per space index and cached in rangeMarks or areaMarks, so later
            // calls return the same transform. The method returns null when the array is not
            // allocated, the index is past its end, or there is no effects root.
            Transform[] arr = area ? areaMarks : rangeMarks;
            if (arr == null || i >= arr.Length) return null;
            if (arr[i] != null) return arr[i];
            Transform root = PlFxRoot();
            if (root == null) return null;
            // Area marks sit at 0.09 above the space top and range marks at 0.06.
            Transform t = VoxelFactory.Pivot(root, SpaceTop(i) + Vector3.up * (area ? 0.09f : 0.06f), area ? "Area" : "Alcance");
            Color c = area ? plMarkColor : Hex("ffe07a");
            // Four bars 2 long and 0.1 thick, at ±0.95 from the centre, form a square outline
            // about 2×2 around the space.
            PlB(t, 0f, 0f, 0.95f, 2f, 0.05f, 0.1f, c, block: true);
            PlB(t, 0f, 0f, -0.95f, 2f, 0.05f, 0.1f, c, block: true);
            PlB(t, 0.95f, 0f, 0f, 0.1f, 0.05f, 2f, c, block: true);
            PlB(t, -0.95f, 0f, 0f, 0.1f, 0.05f, 2f, c, block: true);
            // The area mark is either an X of two bars turned ±45° or a filled inner square.
            // Because marks are cached, changing plMarkX later does not alter marks that already
            // exist.
            if (area && plMarkX)
            {
                PlB(t, 0f, 0.02f, 0f, 1.6f, 0.05f, 0.16f, c, block: true).localRotation = Quaternion.Euler(0f, 45f, 0f);
                PlB(t, 0f, 0.02f, 0f, 1.6f, 0.05f, 0.16f, c, block: true).localRotation = Quaternion.Euler(0f, -45f, 0f);
            }
            else if (area)
                PlB(t, 0f, 0.01f, 0f, 1.3f, 0.03f, 1.3f, Color.Lerp(c, Color.white, StepTime), block: true);
            arr[i] = t;
            return t;
        }

        /// <summary>
        /// Marks are only deactivated, not destroyed, so RangeMark can reuse them. The activeSelf
        /// checks skip SetActive calls that would change nothing.
        /// </summary>
        private void HideAim()
        {
            plAreaOn = false;
            if (aimRoot != null && aimRoot.gameObject.activeSelf) aimRoot.gameObject.SetActive(false);
            if (rangeMarks != null) foreach (Transform t in rangeMarks) if (t != null && t.gameObject.activeSelf) t.gameObject.SetActive(false);
            if (areaMarks != null) foreach (Transform t in areaMarks) if (t != null && t.gameObject.activeSelf) t.gameObject.SetActive(false);
        }

        // ---------- Plus: área do item ----------
        private bool ItAdjacent(int a, int b)
        {
            // Invalid indices are never adjacent. A space counts as adjacent to itself, and links
            // are checked in both directions, so the spaces before and after each other both
            // match.
            if (!SpaceOk(a) || !SpaceOk(b)) return false;
            if (a == b) return true;
            PSpace x = spaces[a], y = spaces[b];
            return x.next0 == b || x.next1 == b || y.next0 == a || y.next1 == a;
        }

        // O que cada item alcança: casas (plRangeSp), casas atingidas (plHitSp) e pessoas (plInSeat/plHitSeat).
        private void ComputeArea(int it, int u, int pick)
        {
            // Arrays are reallocated only when the space count changes. Otherwise they are cleared
            // in place every call.
            int n = spaces.Count;
            if (plRangeSp == null || plRangeSp.Length != n)
            {
                plRangeSp = new bool[n];
                plHitSp = new bool[n];
            }
            for (int i = 0; i < n; i++) { plRangeSp[i] = false; plHitSp[i] = false; }
            // All eight seat slots are cleared, whatever seatCount is.
            for (int i = 0; i < 8; i++) plHitSeat[i] = plInSeat[i] = false;
            plAreaIt = it; plAreaUser = u; plAreaPick = pick;
            PlEnsureArrays();
            int mine = seats[u].space;
            // Both tables are filled from the user's own space. Person aim, the hook trace and the
            // money area read plD. The dice read plD2. The code treats a negative entry as
            // unreachable.
            PlDist(mine, false, plD);
            PlDist(mine, true, plD2);
            int pr = PlRange(it);

            // For person-aimed items, range spaces are those 1 to pr steps away. With pr <= 0, no
            // space lights up, but every other valid seat counts as in reach. For example, with pr
            // = 3, a seat on a space at plD 2 is in reach and one at plD -1 is not.
            if (PlAimAny(it) == 1)               // mira numa pessoa
            {
                if (pr > 0) for (int i = 0; i < n; i++) plRangeSp[i] = plD[i] >= 1 && plD[i] <= pr;
                for (int s = 0; s < seatCount; s++)
                {
                    if (s == u || !ValidSeat(s)) continue;
                    int sp = seats[s].space;
                    plInSeat[s] = pr <= 0 || (SpaceOk(sp) && plD[sp] >= 0 && plD[sp] <= pr);
                }
                if (ValidSeat(pick) && pick != u)
                {
                    plHitSeat[pick] = true;
                    int ps = seats[pick].space;
                    // Swap marks both ends of the exchange, the user's space and the target's
                    // space.
                    if (it == ItSwap) { if (SpaceOk(mine)) plHitSp[mine] = true; if (SpaceOk(ps)) plHitSp[ps] = true; }
                    if (it == ItHook && SpaceOk(ps))
                    {
                        // The hook walks back from the target toward the user. At each step it
                        // moves to any neighbour (next links or plP0/plP1) whose plD is exactly
                        // one less, and marks it. For example, a target at plD 3 marks spaces at
                        // 3, 2, 1 and 0. The walk stops at 0, when no neighbour fits, or after 200
                        // steps.
                        int c = ps, guard = 0;
                        plHitSp[c] = true;
                        while (plD[c] > 0 && guard++ < 200)
                        {
                            int nx = -1;
                            foreach (int q in new[] { spaces[c].next0, spaces[c].next1, plP0[c], plP1[c] })
                                if (q >= 0 && q < n && plD[q] == plD[c] - 1) { nx = q; break; }
                            if (nx < 0) break;
                            c = nx; plHitSp[c] = true;
                        }
                    }
                }
                // Person-aimed items end here, and only space-aimed and untargeted items reach the
                // switch.
                return;
            }

            switch (it)
            {
                // Valid spaces come from PlSpaceValid. Meteor hits the picked space and its
                // neighbours, and the others hit only the pick. Seats standing on hit spaces are
                // hit, except with blink, which marks only the user.
                case 13: case ItMeteor: case ItBlink:
                    for (int i = 0; i < n; i++) plRangeSp[i] = PlSpaceValid(u, it, i, plD, plD2);
                    if (SpaceOk(pick))
                    {
                        // ItAdjacent(pick, pick) is true, so the centre space is included in the
                        // blast.
                        if (it == ItMeteor) { for (int i = 0; i < n; i++) if (ItAdjacent(pick, i)) plHitSp[i] = true; }
                        else plHitSp[pick] = true;
                        if (it != ItBlink)
                            for (int s = 0; s < seatCount; s++)
                                if (ValidSeat(s) && SpaceOk(seats[s].space) && plHitSp[seats[s].space]) plHitSeat[s] = true;
                    }
                    if (it == ItBlink) plHitSeat[u] = true;
                    break;
                case ItMixMoney:
                    // Spaces 1 to pr steps away are hit. Seats 0 to pr steps away are hit too,
                    // which includes anyone sharing the user's space but never the user.
                    for (int i = 0; i < n; i++) plHitSp[i] = plD[i] >= 1 && plD[i] <= pr;
                    for (int s = 0; s < seatCount; s++)
                        if (s != u && ValidSeat(s) && SpaceOk(seats[s].space) && plD[seats[s].space] >= 0 && plD[seats[s].space] <= pr) plHitSeat[s] = true;
                    break;
                case ItMoneyAll:
                    // Every other valid seat is hit, with no space marks at all.
                    for (int s = 0; s < seatCount; s++) if (s != u && ValidSeat(s)) plHitSeat[s] = true;
                    break;
                case 0: case 1: case 8: case 20:     // dados: anda de a até b casas
                {
                    // Step bounds per item are 0 → 2..12, 20 → 3..18, 8 → 4..9 and anything else
                    // (item 1) → 1..6. They match RangeText and are checked against plD2.
                    int a = it == 0 ? 2 : it == 20 ? 3 : it == 8 ? 4 : 1;
                    int b = it == 0 ? 12 : it == 20 ? 18 : it == 8 ? 9 : 6;
                    if (PlStatus(u, 2)) for (int i = 0; i < n; i++) plRangeSp[i] = false;   // andando para trás: sem alcance à frente
                    else for (int i = 0; i < n; i++) plRangeSp[i] = plD2[i] >= a && plD2[i] <= b;
                    break;
                }
                case 3:
                    // Item 3 affects only the space the user stands on.
                    if (SpaceOk(mine)) plHitSp[mine] = true;
                    break;
                case 4:
                    // Item 4 lights every space whose type is non-zero, starting from index 1, so
                    // space 0 is never lit.
                    for (int i = 1; i < n; i++) plRangeSp[i] = spaces[i].type != 0;
                    break;
                default:                         // em você mesmo
                    plHitSeat[u] = true;
                    break;
            }
        }

        /// <summary>
        /// Runs in two modes. In pick mode the player is choosing a target for the item in
        /// uiPickSlot. In idle mode a preview item plPrevIt is shown for seat plPrevSeat. In
        /// neither mode, or with an empty board, everything is hidden.
        /// </summary>
        private void UpdatePlusAim()
        {
            bool pick = PlAiming;
            bool idle = !pick && PreviewOn;
            if ((!pick && !idle) || spaces.Count == 0) { HideAim(); return; }
            int mySp = pick ? mySeat : plPrevSeat;
            int it = pick ? seats[mySeat].items[uiPickSlot] : plPrevIt;
            // When the board's space count changes, the cached marks are dropped. Setting
            // aimBuiltFor to -1 forces BuildAim on the next line.
            if (rangeMarks != null && rangeMarks.Length != spaces.Count) { HideAim(); rangeMarks = null; areaMarks = null; aimBuiltFor = -1; }
            // The aim visuals are rebuilt only when the item changes or the root is missing.
            if (aimBuiltFor != it || aimRoot == null) BuildAim(it);
            if (aimRoot == null) return;
            if (!aimRoot.gameObject.activeSelf) aimRoot.gameObject.SetActive(true);
            bool pickSeat = pick && uiPickMode == 1;
            bool valid = true;
            int target = -1;
            if (pick)
            {
                // uiPickMode 1 means choosing a seat, and anything else means choosing a space. A
                // stale pick is replaced before validation: a bad seat, the user's own seat, or a
                // bad space. valid then tints the arrow, ring and dots.
                if (pickSeat ? (!ValidSeat(plPick) || plPick == mySeat) : !SpaceOk(plPick))
                    plPick = pickSeat ? DefaultSeatPick(it) : DefaultSpacePick(it);
                valid = PlPickValid();
                target = plPick;
            }
            // In idle mode the target is -1, so only items that hit without a pick show hit marks.
            ComputeArea(it, mySp, target);
            plAreaOn = true;
            float t = Time.time;

            // marcas: alcance e área onde o item cai
            Vector3 bb0 = PawnChest(mySp), bb1 = bb0;
            for (int i = 0; i < spaces.Count; i++)
            {
                // Hit wins over range, so a space never shows both marks. A mark is created only
                // when it must show, and otherwise an existing cached one is just hidden.
                bool hit = plHitSp[i], inR = plRangeSp[i] && !hit;
                Transform m = inR ? RangeMark(i, false) : (rangeMarks != null && i < rangeMarks.Length ? rangeMarks[i] : null);
                if (m != null)
                {
                    if (m.gameObject.activeSelf != inR) m.gameObject.SetActive(inR);
                    // The scale pulses between 0.87 and 0.97. The phase offset of 0.5 per index
                    // makes the pulse ripple along the board.
                    if (inR) m.localScale = Vector3.one * (0.92f + 0.05f * Mathf.Sin(t * 4f + i * 0.5f));
                }
                Transform a = hit ? RangeMark(i, true) : (areaMarks != null && i < areaMarks.Length ? areaMarks[i] : null);
                if (a != null)
                {
                    if (a.gameObject.activeSelf != hit) a.gameObject.SetActive(hit);
                    if (hit) a.localScale = Vector3.one * (1f + 0.07f * Mathf.Sin(t * 8f + i));
                }
                if (hit || inR) { Vector3 c = spaces[i].pos; bb0 = Vector3.Min(bb0, c); bb1 = Vector3.Max(bb1, c); }
            }
            // bolhas: quem o item vai acertar
            for (int k = 0; k < 8; k++)
            {
                Transform marker = aimSeat != null ? aimSeat[k] : null;
                if (marker == null) continue;
                // Seats at or beyond seatCount are never shown. A pawn must exist and be visible
                // for its bubble to appear.
                bool hit = k < seatCount && plHitSeat[k], inArea = k < seatCount && plInSeat[k];
                bool show = (hit || inArea) && ValidSeat(k) && seats[k].pawn != null && seats[k].pawn.root != null && seats[k].pawn.Visible;
                if (marker.gameObject.activeSelf != show) marker.gameObject.SetActive(show);
                if (show)
                {
                    marker.position = seats[k].pawn.root.position + Vector3.up * 0.1f;
                    // Hit bubbles spin at 90°/s and pulse, while in-reach bubbles spin at 40°/s at
                    // a fixed 0.75 scale.
                    marker.rotation = Quaternion.Euler(0f, t * (hit ? 90f : 40f), 0f);
                    marker.localScale = Vector3.one * (hit ? BlockFall + 0.1f * Mathf.Sin(t * 7f) : 0.75f);
                    Vector3 w = seats[k].pawn.root.position;
                    bb0 = Vector3.Min(bb0, w); bb1 = Vector3.Max(bb1, w);
                }
            }
            // The arrow and ring show only while picking with a usable target.
            bool targeted = pick && (pickSeat ? ValidSeat(target) && seats[target].pawn != null : SpaceOk(target));
            aimArrow.gameObject.SetActive(targeted);
            aimRing.gameObject.SetActive(targeted);
            Vector3 top = Vector3.zero;
            if (targeted)
            {
                top = pickSeat ? seats[target].pawn.root.position : SpaceTop(target);
                // The arrow bobs up to 0.35 above a base of 3.6 over a pawn or 2 over a space. It
                // shrinks to 0.7 when the pick is not valid, and the ring shrinks to 0.6.
                aimArrow.position = top + Vector3.up * ((pickSeat ? 3.6f : 2f) + Mathf.Abs(Mathf.Sin(t * 4f)) * 0.35f);
                aimArrow.rotation = Quaternion.Euler(0f, t * 120f, 0f);
                aimArrow.localScale = Vector3.one * (valid ? 1f : 0.7f);
                aimRing.position = top + Vector3.up * 0.08f;
                aimRing.rotation = Quaternion.Euler(0f, -t * 60f, 0f);
                aimRing.localScale = Vector3.one * (valid ? 1f + 0.08f * Mathf.Sin(t * 6f) : 0.6f);
            }
            // pontilhado de quem usa até o alvo
            int used = 0;
            Vector3 fromP = PawnChest(mySp);
            if (targeted)
            {
                Vector3 toP = pickSeat ? PawnChest(target) : top + Vector3.up * StepTime;
                DotLine(ref used, fromP, toP, t, valid, 0.22f);
                if (it == ItSwap) DotLine(ref used, toP, fromP, t + 0.04f, valid, 0.4f);          // de volta, mais apagado
                if (it == ItHook && valid) DotLine(ref used, toP + Vector3.down * 0.9f, fromP + Vector3.down * 0.9f, t * 1.6f, true, 0.05f); // na corrente, pra trás
            }
            // Lines run from each hit opponent who has coins and no shield toward the user.
            if (it == ItMoneyAll)                   // pra onde vai o dinheiro do golpe
                for (int i = 0; i < seatCount; i++)
                    if (plHitSeat[i] && i != mySp && ValidSeat(i) && seats[i].pawn != null && seats[i].coins > 0 && !seats[i].shield)
                        DotLine(ref used, PawnChest(i), fromP, t + i * 0.07f, true, 0.18f);
            for (int j = used; j < dotPool.Count; j++) if (dotPool[j].gameObject.activeSelf) dotPool[j].gameObject.SetActive(false);

            // câmera: enquadra o alvo ou a área toda
            if (targeted)
            {
                // Frames the midpoint between user and target. The size value grows with their
                // separation: 20 apart gives 20 × 1.05 + 10 = 31, clamped to 13..46.
                Vector3 focus = pickSeat ? PawnChest(target) : top;
                CamShot((fromP + focus) * 0.5f, Mathf.Clamp((focus - fromP).magnitude * 1.05f + 10f, 13f, 46f), 54f, 0.25f);
            }
            else if (idle && plPrevCam && Time.unscaledTime - plPrevSince > 0.35f)   // pequeno atraso: não pisca ao descer a seleção
            {
                // Only the horizontal extent counts. A 40-wide box gives 40 × 0.85 + 12 = 46,
                // clamped to 14..75.
                Vector3 d = bb1 - bb0;
                d.y = 0f;
                CamShot((bb0 + bb1) * 0.5f, Mathf.Clamp(d.magnitude * 0.85f + 12f, 14f, 75f), 56f, 0.25f);
            }
        }

        // o que o item vai mudar em quem cai na frente dele (selo do alvo e prévia)
        private string EffectTag(int it, int j, int u)
        {
            // For the user's own seat, only some items have a label, and the rest return null.
            if (j == u)                          // em quem usa
                switch (it)
                {
                    case ItMeteor: return "você também está na área!";
                    case ItShield: return "protegido";
                    case ItAugment: return "+3 corações";
                    case ItMirror: return "devolve ataques";
                    case ItBlink: return "teleporta";
                    default: return null;
                }
            // The shield check comes before the mirror check, so a shielded target with a mirror
            // shows the block label. Swap ignores shields.
            if (ValidSeat(j) && seats[j].shield && it != ItSwap) return "bolha: bloqueia";
            if (PlStatus(j, 3) && IsPlus(it) && PlAim(it) == 1) return "espelho: devolve!";
            switch (it)
            {
                case 12: case 13: case ItMeteor: return "-2 corações";
                case ItMixMoney: return "-1 coração  -3 moedas";
                case ItMoneyAll: return "-2 moedas";
                case 2: return "-2 corações  -5 moedas";
                case ItHook: return "puxado  -3 moedas";
                case 17: return "perde a vez";
                case ItSteal: return "-1 item";
                case ItHalf: return "dado pela metade";
                case 22: return "anda para trás";
                case ItSwap: return "troca de lugar";
                default:
                    // Items 9 to 11 have no fixed effect text and show their own name instead.
                    if (it >= 9 && it < 12) return ItemName(it);
                    return null;
            }
        }

        // ---------- Plus: o painel de itens na mesa ----------
        private Rect PlusPanelRect => new Rect(Gui.W / 2f - 560f, Gui.H - 268f, 1120f, 244f);

        // o ícone de cada item: miniatura do modelo (cache por item e, nas cartadas, pelo objetivo)
        private Texture2D ItemIcon(int it)
        {
            // The cache key is "pty" plus the item number. For items 9 to 11 it also carries the
            // goal title, so their icons render again when the goal changes. The copy in ic is
            // captured by the builder.
            if (it < 0 || it >= ItemKinds) return null;
            string key = "pty" + it + (it >= 9 && it < 12 && goal != null ? goal.Title : "");
            int ic = it;
            return BagIcons.Get(key, t => BuildItemModel(ic, t), new Vector3(-16f, 32f, 0f), 128);
        }

        // o ícone grande do item; sem modelo (ou falhando) cai no glifo antigo (palavra-chave)
        private void DrawItemIcon(Rect r, int it, float alpha = 1f)
        {
            if (it < 0) return;
            Texture2D tex = ItemIcon(it);
            if (tex != null)
            {
                // GUI.color is restored so the alpha tint does not carry into later draws.
                Color prev = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, alpha);
                GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit, true);
                GUI.color = prev;
            }
            else
            {
                Color c = ItemColor(it);
                // Loc.Suspend is set only around this glyph draw and reset right after. The font
                // size follows the rect height, clamped to 11..40.
                Loc.Suspend = true;
                Gui.Text(r, ItemGlyphOf(it), Mathf.RoundToInt(Mathf.Clamp(r.height * TileTop, 11f, 40f)), new Color(c.r, c.g, c.b, alpha), TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
            }
        }

        // os chips dos itens de cada bolha na mesa
        private void DrawSeatItem(Rect ir, int it, int seat = -1)
        {
            if (it < 0) return;
            DrawItemIcon(new Rect(ir.x + 1f, ir.y + 1f, ir.width - 2f, ir.height - 2f), it);
            // Hovering frames the chip, records a card with slot -1 so no use hint shows, and
            // previews the item for its owner's seat.
            if (ir.Contains(Event.current.mousePosition))
            {
                Gui.RoundFrame(ir, Color.white, 1.6f, 7f);
                PlusCard(ir, it, seat, -1, false);
                if (ValidSeat(seat)) PlusPreview(seat, it, false);
            }
        }

        // item da loja apontado (mouse ou controle): cartinha e prévia
        private void PlusShopHover(Rect ir, int it, int o)
        {
            // Either the mouse or the pad focus index plShopFocus can trigger the hover. Only pad
            // focus draws the extra frame.
            bool focused = InputUtil.PadActive && o == plShopFocus;
            if (!ir.Contains(Event.current.mousePosition) && !focused) return;
            if (focused) Gui.RoundFrame(new Rect(ir.x - 3f, ir.y - 3f, ir.width + 6f, ir.height + 6f), Color.white, 2f, 14f);
            PlusCard(ir, it, -1, -1, true);
            if (ValidSeat(mySeat)) PlusPreview(mySeat, it, true);
        }

        // descrição curta do item para as cartinhas
        private string ItemShort(int it)
        {
            // Plus items index PlusShorts from 12, so item 14 reads PlusShorts[2]. Items 0 to 8
            // use ItemShorts, and any other value uses ItemDesc.
            if (IsPlus(it)) return PlusShorts[it - 12];
            return it < 0 || it >= 9 ? ItemDesc(it) : ItemShorts[it];
        }

        // o alcance em palavras
        private string RangeText(int it)
        {
            switch (it)
            {
                case 0: return "anda de 2 a 12 casas";
                case 20: return "anda de 3 a 18 casas";
                case 8: return "anda de 4 a 9 casas";
                case 1: return "anda de 1 a 6 casas (você escolhe)";
                case 3: return "na casa onde você está";
                case 4: return "uma casa aleatória do tabuleiro";
                case ItMoneyAll: return "todos os adversários";
                case ItMixMoney: return "área: até 3 casas de você";
                case ItMeteor: return "alcance: 12 casas  •  explode a casa e as vizinhas";
                case ItBlink: return "alcance: até 8 casas à frente";
                default:
                    int r = PlRange(it);
                    // Items aimed at nothing read "em você mesmo". Otherwise a range of 0 or less
                    // means the whole board.
                    if (PlAimAny(it) == 0) return "em você mesmo";
                    return r <= 0 ? "alcance: o tabuleiro todo" : "alcance: " + r + " casas";
            }
        }

        // guarda o item apontado; a cartinha é desenhada depois
        private void PlusCard(Rect anchor, int it, int ownerSeat, int slot, bool shop)
        {
            if (it < 0 || it >= ItemKinds) return;
            // Only records the item, so the last call in a GUI pass decides which card
            // DrawItemCard shows.
            plCardIt = it; plCardSeat = ownerSeat; plCardSlot = slot; plCardAnchor = anchor; plCardShop = shop;
        }

        // a cartinha flutuante do item apontado
        private void DrawItemCard()
        {
            int it = plCardIt;
            if (it < 0 || it >= ItemKinds) return;
            Color ic = ItemColor(it);
            float w = 480f, h = 186f;
            // The card is centred on the anchor and kept 12 px from the screen edges.
            float cx = Mathf.Clamp(plCardAnchor.center.x - w / 2f, 12f, Gui.W - w - 12f);
            float cy = plCardAnchor.y - h - 12f;
            // If the card does not fit above the anchor, it flips below. For example, an anchor at
            // y 100 gives 100 − 186 − 12 = −98, so the card goes to yMax + 12.
            if (cy < 12f) cy = plCardAnchor.yMax + 12f;
            cy = Mathf.Clamp(cy, 12f, Gui.H - h - 12f);
            Rect r = new Rect(cx, cy, w, h);
            Gui.SoftGlow(r, new Color(ic.r, ic.g, ic.b, 0.25f), 12f);
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.95f), 16f);
            Gui.RoundFrame(r, ic, 2f, 16f);
            // ícone grande do item
            Rect box = new Rect(r.x + 14f, r.y + 14f, 104f, 104f);
            Gui.RoundRect(box, new Color(ic.r * 0.28f, ic.g * 0.28f, ic.b * 0.28f, 0.95f), 16f);
            DrawItemIcon(new Rect(box.x + 6f, box.y + 6f + Mathf.Sin(Time.unscaledTime * 3f) * 2f, 92f, 92f), it);

            float tx = r.x + 132f, tw = r.xMax - tx - 14f;
            Gui.TextFit(new Rect(tx, r.y + 10f, tw, 32f), ItemName(it), ItReverse, ic, TextAnchor.MiddleLeft, 2);
            Gui.ParaFit(new Rect(tx, r.y + 44f, tw, 48f), ItemShort(it), ItHook, Color.white, TextAnchor.UpperLeft);
            Gui.TextFit(new Rect(tx, r.y + 94f, tw, 22f), RangeText(it), ItMeteor, Hex("ffe07a"), TextAnchor.MiddleLeft);

            // The owner line appears only for another player's item. A local non-shop item shows
            // the board hint instead.
            if (ValidSeat(plCardSeat) && plCardSeat != mySeat)               // item de outra pessoa: de quem é
            {
                PSeat os = seats[plCardSeat];
                // The label width is measured on the translated text plus 6 px, so the name starts
                // right after it.
                float lw = Gui.TextWidth(Loc.T("item de"), 13) + 6f;
                Gui.Text(new Rect(r.x + 14f, r.y + 120f, lw, 20f), "item de", 13, Gui.GlassSub, TextAnchor.MiddleLeft);
                Loc.Suspend = true;
                Gui.TextFit(new Rect(r.x + 14f + lw, r.y + 120f, 220f, 20f), os.name, 13, os.color, TextAnchor.MiddleLeft);
                Loc.Suspend = false;
            }
            else if (!plCardShop)
                Gui.Text(new Rect(r.x + 14f, r.y + 120f, 300f, 20f), "a área aparece no tabuleiro", 12, Gui.GlassHint);
            Rect box2 = new Rect(r.x + 14f, r.yMax - 44f, r.width - 28f, 32f);
            Gui.RoundRect(box2, new Color(1f, 1f, 1f, 0.06f), 8f);
            CoinGlyph(new Rect(box2.x + 10f, box2.y + 8f, 16f, 16f));
            Gui.Text(new Rect(box2.x + 32f, box2.y, 190f, box2.height), (plCardShop ? "preço: " : "na loja: ") + ItemPrice(it) + " moedas", ItMeteor, Hex("ffe07a"), TextAnchor.MiddleLeft, 1);
            bool pad = InputUtil.PadActive;                         // a dica segue o aparelho em uso, sem recarregar
            Rect hint = new Rect(box2.xMax - 230f, box2.y, 222f, box2.height);
            // A hint appears only for a usable slot or a shop item. The pad shows L1/R1 to switch
            // and North to act, while the mouse shows the slot's number key.
            if (plCardSlot >= 0 || plCardShop)
            {
                string act = plCardShop ? "comprar" : "usar";
                if (pad)
                {
                    PadGlyphs.Draw(new Rect(hint.x, hint.y + 5f, 22f, 22f), InputUtil.PadBtn.L1);
                    PadGlyphs.Draw(new Rect(hint.x + 24f, hint.y + 5f, 22f, 22f), InputUtil.PadBtn.R1);
                    Gui.Text(new Rect(hint.x + 50f, hint.y, 70f, hint.height), "trocar", 13, Gui.GlassSub, TextAnchor.MiddleLeft);
                    PadGlyphs.Draw(new Rect(hint.x + 122f, hint.y + 5f, 22f, 22f), InputUtil.PadBtn.North);
                    Gui.Text(new Rect(hint.x + 148f, hint.y, 74f, hint.height), act, ItMeteor, Color.white, TextAnchor.MiddleLeft, 1);
                }
                else if (plCardSlot >= 0)
                {
                    Gui.KeyCap(new Rect(hint.x + 40f, hint.y + 5f, 22f, 22f), (plCardSlot + 1).ToString());
                    Gui.Text(new Rect(hint.x + 68f, hint.y, 150f, hint.height), "usar  (ou clique)", ItMeteor, Color.white, TextAnchor.MiddleLeft, 1);
                }
                else
                    Gui.Text(new Rect(hint.x, hint.y, hint.width, hint.height), "clique para comprar", ItMeteor, Color.white, TextAnchor.MiddleRight, 1);
            }
        }

        // os status da bolha, com legenda ao apontar
        private void PlusSeatBadges(Rect card, int s)
        {
            float bx = card.x + 236f;
            // One badge per active status among the four, drawn left to right.
            for (int k = 0; k < 4; k++)
            {
                if (!PlStatus(s, k)) continue;
                Rect br = new Rect(bx, card.y + 44f, 22f, 18f);
                Color sc = StatusColors[k];
                Gui.RoundRect(br, new Color(sc.r * 0.35f, sc.g * 0.35f, sc.b * 0.35f, 0.95f), 5f);
                Gui.RoundFrame(br, sc, 1f, 5f);
                Loc.Suspend = true;
                Gui.Text(br, k == 2 ? "<" : k == 1 ? "½" : (k == 0 ? "*" : "E"), 12, sc, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
                // Hovering a badge fills the plTip fields with plTipIt set to -2, and the tip text
                // comes from StatusDesc.
                if (br.Contains(Event.current.mousePosition)) { plTipIt = -2; plTipTitle = StatusNames[k]; plTipText = StatusDesc(k); plTipColor = sc; }
                bx += AfkTime;
            }
        }

        /// <summary>
        /// Any index other than 0 to 2 returns the mirror text.
        /// </summary>
        private static string StatusDesc(int k)
        {
            switch (k)
            {
                case 0: return "Preso no gelo: perde a próxima vez.";
                case 1: return "O próximo dado vale a metade.";
                case 2: return "Na próxima vez anda para trás.";
                default: return "Devolve o próximo item de ataque.";
            }
        }

        // a tira com os três itens de quem joga; true = item escolhido
        private bool DrawPlusItemRow(Rect r, PSeat me, bool locked)
        {
            // Draws three slots 154 px wide at a 164 px pitch, starting 350 px in. Only the first
            // focused slot sets the card and preview.
            Vector2 m = Event.current.mousePosition;
            bool pad = InputUtil.PadActive;
            int hoverItem = -1;
            for (int k = 0; k < 3; k++)
            {
                int it = me.items[k];
                Rect ir = new Rect(r.x + 350f + k * 164, r.y + 44f, 154f, 134f);
                // A locked row stays visible but dimmed to alpha 0.45, with no key caps, a "-"
                // label and no click.
                bool have = it >= 0, usable = have && !locked;
                bool focused = have && (ir.Contains(m) || (pad && k == plFocus));
                Color ic = have ? ItemColor(it) : Color.white;
                Gui.RoundRect(ir, have ? new Color(ic.r * 0.22f, ic.g * 0.22f, ic.b * 0.22f, usable && focused ? 1f : 0.82f) : new Color(1f, 1f, 1f, 0.04f), 12f);
                if (!have) Gui.Text(ir, "vazio", ItMeteor, Gui.GlassHint, TextAnchor.MiddleCenter);
                else
                {
                    Gui.RoundFrame(ir, focused ? Color.Lerp(ic, Color.white, 0.4f) : ic, usable ? (focused ? 2.6f : 1.8f) : 0.8f, 12f);
                    if (focused) Gui.SoftGlow(ir, new Color(ic.r, ic.g, ic.b, 0.25f), 10f);
                    float float_ = focused ? Mathf.Sin(Time.unscaledTime * 6f) * 3f : 0f;
                    DrawItemIcon(new Rect(ir.center.x - 32f, ir.y + 6f + float_, 64f, 64f), it, usable ? 1f : 0.45f);
                    if (usable && !pad) Gui.KeyCap(new Rect(ir.x + 7f, ir.y + 7f, 24f, 24f), (k + 1).ToString());
                    Gui.TextFit(new Rect(ir.x + 6f, ir.y + 72f, ir.width - 12f, 24f), ItemName(it), ItMeteor, ic, TextAnchor.MiddleCenter);
                    int pa = PlAimAny(it);
                    // The label follows PlAimAny: 1 means choose a target, 2 or more means choose
                    // a space, and item 1 lets the player pick a number.
                    string act = !usable ? "-" : (pa == 1 ? "usar  •  escolher alvo" : (pa >= 2 ? "usar  •  escolher casa" : (it == 1 ? "usar  •  escolher número" : "usar")));
                    Gui.Text(new Rect(ir.x, ir.yMax - 32f, ir.width, 22f), act, 12, usable ? Color.white : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                    if (focused && hoverItem < 0) { hoverItem = it; PlusCard(ir, it, mySeat, usable ? k : -1, false); }
                    // A click returns at once, so the remaining slots and the bottom hint are not
                    // drawn this pass.
                    if (usable && GUI.Button(ir, GUIContent.none, GUIStyle.none)) { PlusChooseSlot(k); return true; }
                }
            }
            // With nothing focused, the hint text follows the input device in use.
            if (hoverItem >= 0) PlusPreview(mySeat, hoverItem, true);
            else Gui.Text(new Rect(r.x + 350f, r.yMax - QuickWait, 490f, 22f), pad ? "LB / RB escolhem o item  •  Y usa  •  a área aparece no tabuleiro" : "teclas 1, 2 e 3 usam os itens  •  passe o mouse para ver o que fazem", 12, Gui.GlassHint);
            return false;
        }
    }
}
