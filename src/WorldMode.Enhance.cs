/*
 * Draws the anvil's tool-forging tab, runs the forge sequence, and provides helpers for the weapon
 * enhancement room. DrawToolForgeTab runs as immediate-mode GUI. It reads the pickaxe and axe
 * grades from Save, lets the player equip an owned grade or pick a row, and shows the cost of the
 * next grade for the selected row. Its forge button starts ToolCraft as a coroutine. ToolCraft
 * checks again, plays the anvil strikes, then calls ForgeTool, with stationAnim set for the whole
 * sequence. OpenEnhance resets the enhancement state, and EnhPill, DrawLock and AnvilTap serve
 * that room's drawing and sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawToolForgeTab(Rect r, float y, bool busy)
        {
            Color accent = VoxelFactory.Hex("ff9a3c");
            Rect card = new Rect(r.x + 20, y, r.width - 40, r.yMax - y - 20);
            Gui.RoundRect(card, new Color(0, 0, 0, 0.28f), 14);
            Gui.Text(new Rect(card.x + 18, card.y + 10, 700, 26), "FERRAMENTAS DE COLETA", 18, Gui.Electric, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(card.x + 18, card.y + 34, card.width - 36, 22), "Cada grau coleta 20% mais rápido (qualquer ferramenta coleta tudo). Forje na ordem, do Cobre ao Celestium.", 14, new Color(1, 1, 1, 0.65f), TextAnchor.UpperLeft, 0);

            // galeria: a picareta e o machado sobem degrau a degrau — os já forjados brilham colorido,
            // o próximo pulsa e os travados aparecem "fantasma"
            float gy = card.y + 70; int rowH = 128;
            // Seven cell centres span six gaps, so the last cell ends 20 px before the card's
            // right edge. Example: card width 1000 gives (1000-220-70)/6 ≈ 118.3, with centres
            // from x+235 to x+945.
            float cellH = 70; float cellW = (card.width - 220f - cellH) / 6f;
            for (int row = 0; row < 2; row++)
            {
                bool axe = row == 1;
                // The owned value is the index of the highest grade held, so every grade up to and
                // including it counts as owned, and the grade after it is the one that can be
                // forged next.
                int owned = axe ? Save.axeOwned : Save.pickaxeOwned;
                int equip = axe ? Save.axe : Save.pickaxe;
                float rgy = gy + row * rowH;
                bool rowSel = toolSelAxe == axe;
                Rect rowBg = new Rect(card.x + 10, rgy - 8, card.width - 20, 118);
                if (rowSel) Gui.RoundRect(rowBg, new Color(accent.r, accent.g, accent.b, 0.08f), 12);
                Gui.Text(new Rect(card.x + 22, rgy + 20, 180, 28), axe ? "Machado" : "Picareta", 20, Color.white, TextAnchor.UpperLeft, 1);
                // Clamping keeps the name lookup inside 0..6 even if the saved equipped index is
                // out of that range.
                Gui.Text(new Rect(card.x + 22, rgy + 48, 180, 22), "equipado: " + ToolMetal[Mathf.Clamp(equip, 0, 6)], 13, new Color(1, 1, 1, 0.6f), TextAnchor.UpperLeft, 0);
                for (int i = 0; i < 7; i++)
                {
                    Vector2 cc = new Vector2(card.x + 200 + cellH / 2 + i * cellW, rgy + cellH / 2);
                    // A connector follows each cell except the last, and it lights up once the
                    // grade to its right is owned (owned > i).
                    if (i < 6)
                        Gui.Rect(new Rect(cc.x + cellH / 2, cc.y - 2f, cellW - cellH, 4), owned > i ? new Color(1, 0.7f, 0.3f, 0.9f) : new Color(1, 1, 1, 0.14f));
                    Rect cell = new Rect(cc.x - cellH / 2, rgy, cellH, cellH);
                    bool have = i <= owned, nextC = i == owned + 1, isEq = i == equip;
                    Color tc = ToolColor(i);
                    if (nextC)
                        Gui.RoundRect(new Rect(cell.x - 5, cell.y - 5, cell.width + 10, cell.height + 10), new Color(tc.r, tc.g, tc.b, 0.15f + 0.1f * Mathf.Sin(Time.unscaledTime * 3)), cell.width / 2 + 5);
                    Gui.RoundRect(cell, have || nextC ? new Color(0.12f, 0.1f, 0.12f, 0.98f) : new Color(0.06f, 0.06f, 0.07f, 0.95f), cell.width / 2);
                    Gui.RoundFrame(cell, isEq ? Color.white : have ? new Color(1f, 0.75f, 0.35f) : nextC ? new Color(tc.r, tc.g, tc.b, 0.9f) : new Color(1, 1, 1, 0.15f), isEq ? 3f : 2f, cell.width / 2);
                    Texture2D ic = ToolIcon(axe, i);
                    // GUI.color is saved and restored so that the ghost dimming affects only this
                    // icon, not the drawing that follows.
                    Color ogui = GUI.color;
                    if (!have && !nextC) GUI.color = new Color(1, 1, 1, 0.3f);
                    if (ic != null) GUI.DrawTexture(new Rect(cell.x + 14, cell.y + 14, cell.width - 28, cell.height - 28), ic, ScaleMode.ScaleToFit);
                    GUI.color = ogui;
                    if (have) Gui.Text(new Rect(cell.xMax - 22, cell.y - 4, 24, 24), "✓", 18, new Color(1, 0.8f, 0.35f), TextAnchor.MiddleCenter, 2);
                    Gui.TextFit(new Rect(cell.x - 24, cell.yMax + 3, cell.width + 48, 18), ToolMetal[i], 13, have || nextC ? Color.white : new Color(1, 1, 1, 0.45f), TextAnchor.MiddleCenter, 1);
                    // The button is tested before busy, so a click during forging is still taken
                    // by the cell but does nothing.
                    if (GUI.Button(cell, GUIContent.none, GUIStyle.none) && !busy)
                    {
                        toolSelAxe = axe;
                        // Equipping writes straight into Save and persists at once. Clicking a
                        // locked cell or the equipped one only selects the row and plays a softer
                        // click.
                        if (have && !isEq) { if (axe) Save.axe = i; else Save.pickaxe = i; WorldSave.Save(); Sfx.Play(Snd.Click, 0.5f, 1.2f); }
                        else Sfx.Play(Snd.Click, 0.4f, 1.3f);
                    }
                }
                // clica na faixa da esquerda pra mostrar essa ferramenta
                if (GUI.Button(new Rect(rowBg.x, rowBg.y, 190, rowBg.height), GUIContent.none, GUIStyle.none) && !busy) toolSelAxe = axe;
            }
            Gui.Text(new Rect(card.x + 22, gy + 250, card.width - 44, 20), "Clique numa ferramenta que você já tem para equipar.", 13, new Color(1, 1, 1, 0.5f), TextAnchor.UpperLeft, 0);

            // ===== BLOCO INFERIOR: ficha à esquerda + materiais à direita =====
            bool sel = toolSelAxe;
            // The lower block always describes the row chosen in toolSelAxe, not whichever cell
            // was last hovered.
            int next = (sel ? Save.axeOwned : Save.pickaxeOwned) + 1;
            Rect blk = new Rect(card.x + 10, gy + 280, card.width - 20, card.yMax - (gy + 280) - 10);
            // When too little height is left, the lower block is skipped entirely, including the
            // forge and exit buttons.
            if (blk.height < 120) return;
            Gui.RoundRect(blk, new Color(1, 1, 1, 0.04f), 14);
            // A next grade of 7 or more means grade 6 is already owned, so only a max-grade note
            // and the exit button are shown.
            if (next >= 7)
            {
                Gui.Text(new Rect(blk.x + 20, blk.y + 20, blk.width - 40, 30), sel ? "Você já tem o melhor machado de Draziland!" : "Você já tem a melhor picareta de Draziland!", 20, Gui.Accent, TextAnchor.UpperLeft, 1);
                if (Gui.Button(new Rect(blk.xMax - 300, blk.yMax - 62, 280, 46), "SAIR DA BIGORNA", Gui.PanelLight, 18) && !busy) CloseStation();
                return;
            }
            int oreK = ToolOreOf[next]; int oreN = ToolOreQty(sel, next);
            int woodK = ToolWood(sel, next); int woodN = ToolWoodQty(sel, next);
            int gold = ToolGold(sel, next);
            Texture2D nextIcon = ToolIcon(sel, next);
            Color nc = ToolColor(next);
            Rect ficha = new Rect(blk.x + 20, blk.y + 18, 110, 110);
            Gui.RoundRect(ficha, new Color(nc.r, nc.g, nc.b, 0.12f), 14);
            if (nextIcon != null) GUI.DrawTexture(new Rect(ficha.x + 12, ficha.y + 12, ficha.width - 24, ficha.height - 24), nextIcon, ScaleMode.ScaleToFit);
            Gui.Text(new Rect(ficha.xMax + 20, blk.y + 18, 420, 30), ToolName(sel, next), 22, nc, TextAnchor.UpperLeft, 2);
            // Example: next = 3 shows "+60% velocidade" for the axe, and for the pickaxe it also
            // shows "+105% minério".
            Gui.Text(new Rect(ficha.xMax + 20, blk.y + 52, 420, 22), "+" + (next * 20) + "% velocidade" + (sel ? " de corte" : ", +" + (next * 35) + "% minério"), 16, Color.white, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(ficha.xMax + 20, blk.y + 78, 420, 22), sel ? "Libera madeiras melhores" : "Libera minérios melhores", 15, new Color(1, 1, 1, 0.65f), TextAnchor.UpperLeft, 0);
            float sx = ficha.xMax + 460; float sw = blk.xMax - sx - 20;
            Gui.Text(new Rect(sx, blk.y + 14, sw, 24), "MATERIAIS", 17, Gui.Electric, TextAnchor.UpperLeft, 1);
            bool mats = true; float ry = blk.y + 42;
            // CostRow advances ry and clears mats through ref when a material is short, so the row
            // order fixes the layout.
            CostRow(ref ry, sx, sw, oreK, oreN, ref mats);
            CostRow(ref ry, sx, sw, woodK, woodN, ref mats);
            bool hasG = Save.gold >= gold;
            Gui.Text(new Rect(sx, ry, sw, 24), gold + " Ygras", 17, hasG ? Gui.Accent : new Color(1f, 0.5f, 0.45f), TextAnchor.UpperLeft, 1);
            ry += 30;
            string why = !mats ? "Faltam materiais" : (!hasG ? "Faltam Ygras" : null);
            if (why != null) Gui.Text(new Rect(sx, ry, sw, 24), why, 16, new Color(1f, 0.55f, 0.5f), TextAnchor.UpperLeft, 1);
            else Gui.Text(new Rect(sx, ry, sw, 24), "+" + (15 + 10 * next) + " exp. de ferreiro", 15, new Color(0.6f, 1, 0.7f), TextAnchor.UpperLeft, 1);
            bool ok = why == null && !busy;
            // forjar e sair — abaixo da ficha, um sobre o outro
            float bx = blk.x + 20; float bw = (ficha.xMax + 20) + 420 - bx;
            // Forging needs materials, gold and an idle station. Otherwise the button is drawn dim
            // and clicks are ignored.
            if (Gui.Button(new Rect(bx, blk.yMax - 120, bw, 54), busy ? "FORJANDO..." : "FORJAR " + ToolName(sel, next).ToUpperInvariant(), ok ? Color.Lerp(accent, Color.black, 0.3f) : new Color(0.2f, 0.17f, 0.17f, 0.9f), 20) && ok)
                StartCoroutine(ToolCraft(sel));
            if (Gui.Button(new Rect(bx, blk.yMax - 58, bw, 44), "SAIR DA BIGORNA", Gui.PanelLight, 18) && !busy)
                CloseStation();
        }

        IEnumerator ToolCraft(bool axe)
        {
            int next = (axe ? Save.axeOwned : Save.pickaxeOwned) + 1;
            // Eligibility is checked again here, because Save may have changed between the click
            // and the coroutine's first step.
            if (next >= 7 || !CanForgeTool(axe)) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); yield break; }
            stationAnim = true;
            Fx.Burst(AnvilTop, VoxelFactory.Hex("ff7a2a"), 10, 2f, 0.1f, 0.6f, -1f, 0.6f);
            // The strike count uses integer division. Example: next = 4 gives 4 strikes with a
            // second argument of about 1.67.
            yield return StrikeAnvil(2 + next / 2, 1f + next / 6f);
            // If the player left the station or despawned during the strikes, the sequence stops
            // without forging and without charging.
            if (craftStation != 0 || player == null) { stationAnim = false; yield break; }
            ForgeTool(axe);
            // The next value was computed before ForgeTool, so the colour and name here are those
            // of the grade just forged.
            Color mc = ToolColor(next);
            Fx.Pillar(stationPos, mc, 6f, 0.9f, 0.9f);
            Fx.Burst(AnvilTop + Vector3.up * 0.3f, mc, 18, 4f, 0.1f, 0.8f, -1.5f, 0.6f);
            Fx.Ring(AnvilTop, 0.2f, mc, 24, 6f, 0f, 0.1f, 0.5f);
            Sfx.Play(Snd.Anvil, 1f, 1.2f);
            AddChat("", "Você forjou: " + ToolName(axe, next), mc);
            stationAnim = false;
            cjCheckT = 0f; // refresca lista de craft (ferramenta desbloqueada)
        }

        // ===== SALA DE APRIMORAR ARMAS =====
        void OpenEnhance(Item it)
        {
            // A missing or non-sword item is replaced by the first sword in the save. With no
            // swords, the editor is loaded with null.
            if (it == null || it.type != Weapon.Sword) { it = null; foreach (Item w in Save.items) if (w.type == Weapon.Sword) { it = w; break; } }
            WeaponEditor.Load(it); WeaponEditor.View(0);
            enhanceTool = 0; enhanceDrag = 0; enhanceMsg = null;
            // A material that the current smith level has not opened falls back to index 12.
            if (!SmithBook.AdornMatOpen(enhanceMat, Save.smithLevel)) enhanceMat = 12;
        }

        /// <summary>
        /// Returns true only on a left mouse-down inside an enabled pill. The event is consumed so
        /// that controls drawn later don't react to the same click.
        /// </summary>
        bool EnhPill(Rect r, string text, bool sel, Color tc, bool enabled = true, int size = 14)
        {
            Event e = Event.current; bool hover = enabled && r.Contains(e.mousePosition);
            // A corner radius of half the height turns the rectangle into a pill.
            float h = r.height / 2;
            Gui.RoundRect(r, new Color(1, 1, 1, sel ? 0.18f : (hover ? 0.09f : 0.04f)), h);
            Gui.RoundFrame(r, new Color(tc.r, tc.g, tc.b, sel ? 0.85f : 0.25f), sel ? 1.5f : 1f, h);
            Color tcol = !enabled ? new Color(1, 1, 1, 0.3f) : (sel ? tc : new Color(1, 1, 1, 0.78f));
            Gui.TextFit(new Rect(r.x + 6, r.y, r.width - 12, r.height), text, size, tcol, TextAnchor.MiddleCenter, 1);
            if (hover && e.type == EventType.MouseDown && e.button == 0) { e.Use(); Sfx.Play(Snd.Click, 0.5f, 1.1f); return true; }
            return false;
        }

        /// <summary>Cadeadinho simples desenhado com as mesmas caixas-pixel da UI.</summary>
        static void DrawLock(Rect r, Color c)
        {
            // The shackle bar thickness is 16% of the width but never below 2 px. Example: w = 20
            // gives t = 3.2.
            float w = r.width, h = r.height, t = Mathf.Max(2f, w * 0.16f);
            Gui.Rect(new Rect(r.x + w * 0.18f, r.y + h * 0.1f, t, h * 0.4f), c);
            Gui.Rect(new Rect(r.xMax - w * 0.18f - t, r.y + h * 0.1f, t, h * 0.4f), c);
            Gui.Rect(new Rect(r.x + w * 0.18f, r.y + h * 0.06f, w * 0.64f, t), c);
            // The body fills the lower 55% and overlaps the shackle posts, which end at 50% of the
            // height, with a dark keyhole slit drawn over its centre.
            Rect body = new Rect(r.x, r.y + h * 0.45f, w, h * 0.55f);
            Gui.RoundRect(body, c, 2);
            Gui.Rect(new Rect(body.center.x - 1, body.y + body.height * 0.28f, 2, body.height * 0.42f), new Color(0.05f, 0.06f, 0.09f, 0.9f));
        }

        static string SmithLvTag(int lv) => "Nv. " + lv + " de Ferreiro";

        /// <summary>
        /// Unscaled time keeps the stamp moving even when Time.timeScale is zero.
        /// </summary>
        void EnhSay(string msg) { enhanceMsg = msg; enhanceMsgT = Time.unscaledTime; }

        void AnvilTap(int n, int mat)
        {
            float now = Time.unscaledTime;
            // Only taps that pass this check update anvilTapAt, so steady spamming still sounds
            // about every 0.14 s.
            if (now - anvilTapAt < 0.14f) return; // anti-spam
            anvilTapAt = now;
            anvilTapStep = (anvilTapStep + 1) % 4; // ciclo de 4 steps afinados
            // Higher material tiers sound lower, and the four-step cycle adds 0 to 0.09 plus
            // jitter. Example: tier 4 at step 2 gives 1.22 ± 0.04.
            float pitch = 1.3f - 0.035f * Materials.Tier[mat] + anvilTapStep * 0.03f + UnityEngine.Random.Range(-0.04f, 0.04f);
            // Volume grows with n and reaches its 0.48 cap from n = 10. Example: n = 4 gives 0.34.
            float vol = Mathf.Min(0.48f, 0.24f + 0.025f * n);
            Sfx.Play(Snd.Anvil, vol, pitch, 0.02f);
            // fagulhas só na estação 0
            if (craftStation == 0)
                Fx.Sparks(AnvilTop, Vector3.up, Color.Lerp(VoxelFactory.Hex("ffb060"), Materials.Colors[mat], 0.35f), 3 + Mathf.Min(6, n), 3.5f, 1f, 0.22f);
        }
    }
}
