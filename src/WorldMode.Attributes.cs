/*
 * Draws a weapon's ascension tree and the character's attribute and class panels, and builds the
 * courtyard service area. The Draw methods must run during an IMGUI pass, because they read
 * Event.current and call GUI directly. Each one draws first, then reacts to a left MouseDown and
 * calls e.Use so no later widget handles the same click. Committed changes go to Save, followed by
 * ApplyStats(false) and WorldSave.Save, so live stats and the stored file stay in step. Attribute
 * edits collect in the attrPend buffer and reach Save.attr only on Confirm. Draw methods that take
 * a y return the y below what they drew, so callers can stack sections.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draws the whole ascension panel for weapon index w inside r: header, point counter,
        /// activate button, node ring, bonus summary and hover tooltip. The tooltip comes last so
        /// it overlays the nodes. Clicks are handled inline while each node is drawn.
        /// </summary>
        private void DrawAscClass(Rect r, int w)
        {
            // ---- árvore própria desta arma. Clicar num nó aprende na hora.
            Event e = Event.current;
            // Mouse position and time are read once, so every node and animation in this pass uses
            // the same values. Unscaled time keeps the pulses moving while the game is paused.
            Vector2 mouse = e.mousePosition;
            float now = Time.unscaledTime;
            // asc decides whether the tree can be used at all. When it is false the panel is
            // view-only: the supreme node shows as "?" and the activate and redistribute buttons
            // are hidden.
            bool asc = AscensionTree.Ascended(Save, w);
            Gui.RoundRect(r, new Color(0.04f, 0.035f, 0.06f, 0.88f), FarCell);
            // The frame is brighter once the tree is ascended.
            Gui.RoundFrame(r, new Color(AscGold.r, AscGold.g, AscGold.b, asc ? 0.8f : NarrOut), 2f, FarCell);
            Gui.TextFit(new Rect(r.x + 30, r.y + AltarTopR, r.width - 560, 46), AscensionTree.AscClassName(w).ToUpperInvariant(),
                34, asc ? AscGold : new Color(AscGold.r, AscGold.g, AscGold.b, 0.6f), TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(r.x + 30, r.y + 64, r.width - 560, SvmFogCell),
                WeaponRegistry.Names[w] + " " + WeaponRegistry.Ascended.ToLowerInvariant() + "  •  Nível " +
                AscensionTree.ShownLevel(Save, w) + " / " + ItemCampfire,
                16, new Color(1, 1, 1, 0.6f), TextAnchor.UpperLeft, 1);

            // pontos desta ascensão (direita do topo)
            int earned = AscensionTree.PointsTotal(Save, w), free = AscensionTree.Free(Save, w);
            // Anchor for the top-right block; both the ascended and the view-only layouts place
            // their text and bars relative to it.
            Rect barm = new Rect(r.xMax - 470, r.y + AltarTopR, 440, EgAnimR);
            if (asc)
            {
                // While unspent points remain, the counter colour swings between gold and white
                // once per half second through PingPong.
                Gui.Text(new Rect(barm.x, barm.y, barm.width, TrSpeed), "Pontos de ascensão: " + free + "  /  " + earned,
                    24, free > 0 ? Color.Lerp(AscGold, Color.white, Mathf.PingPong(now * 2f, 1f)) : Color.white,
                    TextAnchor.UpperRight, 1);
                // The progress bar toward the next point only appears below the AscMax point cap;
                // at the cap a fixed line replaces it.
                if (earned < AscMax)
                {
                    Gui.Bar(new Rect(barm.xMax - 300, barm.y + CorruptCrossL, 300, 12),
                        AscensionTree.NextPointProgress(Save, w), AscGold);
                    Gui.Text(new Rect(barm.x, barm.y + CathGarden, barm.width, GalHoldZ1), w == AscensionTree.Active(Save)
                        ? "próximo nível (+1 ponto): lute com qualquer arma" : "só a Ascensão ativa sobe de nível",
                        PHay, new Color(1, 1, 1, 0.5f), TextAnchor.UpperRight, 0);
                }
                else
                {
                    Gui.Text(new Rect(barm.x, barm.y + CorruptDonutOuter, barm.width, 22), "nível 60: todos os pontos liberados",
                        14, AscGold, TextAnchor.UpperRight, 0);
                }
            }
            else
            {
                // The two texts depend on Save.IsAscended(w), which is checked apart from the
                // tree's own Ascended flag. When the save says yes but the tree is not yet
                // ascended, the player is sent to the NPC instead of being told the level
                // requirement.
                string msg = Save.IsAscended(w)
                    ? "Nível 30 alcançado! Ascenda com o Ancião Elarion (Torre Celestial)"
                    : "Só visualização: chegue ao nível " + AscMax + " com " + WeaponRegistry.Names[w];
                Gui.TextFit(new Rect(barm.x - 200, barm.y + 6, barm.width + 200, 30), msg, PEmber,
                    Save.IsAscended(w) ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.75f, 0.5f), TextAnchor.UpperRight, 1);
                // Level progress is mapped onto 29 steps. For example, level 15 at half progress
                // gives (15 - 1 + 0.5) / 29 = 0.5. Level 30 with no progress gives exactly 1, and
                // Clamp01 caps anything beyond that.
                Gui.Bar(new Rect(barm.xMax - 300, barm.y + 46, 300, 12),
                    Mathf.Clamp01((Save.WeaponLevel(w) - 1 + Save.WeaponLevelProgress(w)) / 29f),
                    new Color(1f, 0.75f, 0.5f));
            }
            // Only one ascension is active at a time. Clicking the button hands the choice to
            // ActivateAscension, so the active class is not changed here.
            if (asc)
            {
                // ativar esta Ascensão (classe principal)
                bool active = w == AscensionTree.Active(Save);
                Rect arect = new Rect(r.x + 30, r.y + 92, 300, 42);
                if (active)
                {
                    // u runs from 0 to 1 and back, driving the glow's alpha between 0.18 and 0.32.
                    float u = 0.5f + 0.5f * Mathf.Sin(now * 3f);
                    Gui.RoundRect(new Rect(arect.x - 4, arect.y - 4, arect.width + 8, arect.height + 8),
                        new Color(AscGold.r, AscGold.g, AscGold.b, 0.18f + 0.14f * u), TunnelCeil);
                    Gui.RoundRect(arect, new Color(NarrOut, 0.23f, 0.08f, 0.95f), 12);
                    Gui.RoundFrame(arect, AscGold, 2f, 12);
                    Gui.Text(arect, "✦ ASCENSÃO ATIVA (classe principal)", 16, AscGold, TextAnchor.MiddleCenter, 1);
                }
                else if (Gui.Button(arect, "ATIVAR ESTA ASCENSÃO", Color.Lerp(Gui.PanelLight, AscGold, NarrIn), PCrystal, false))
                {
                    ActivateAscension(w);
                }
            }

            // The tree area is inset from the panel, and the ring radii are 40% of its size. rx is
            // also capped at 470 so the ellipse does not stretch on wide screens.
            Rect tree = new Rect(r.x + GalHoldZ1, r.y + 104, r.width - CorruptDonutOuter, r.height - 222);
            Vector2 center = new Vector2(tree.center.x, tree.y + tree.height * 0.5f);
            float rx = Mathf.Min(tree.width * 0.40f, 470f), ry = tree.height * 0.40f;
            Vector2[] pos = new Vector2[PTile];
            // The order in which node indices are placed around the ring. Links join neighbours in
            // this order, not in index order, so, for example, node 1 connects to nodes 0 and 6.
            int[] ring = { 0, 1, 6, 2, 7, 5, 8, 3, 4, 9 };
            for (int i = 0; i < ring.Length; i++)
            {
                // Positions start at angle π/2 and step 36° for the 10 entries. GUI y grows
                // downward, so the first entry (node 0) sits at the bottom centre at center + (0,
                // ry), and the rest follow clockwise on screen.
                float a = Mathf.PI * 0.5f + i * Mathf.PI * 2f / ring.Length;
                pos[ring[i]] = center + new Vector2(Mathf.Cos(a) * rx, Mathf.Sin(a) * ry);
            }
            // Index 10, the supreme node, sits in the middle of the ring, not on it.
            pos[10] = center;
            var links = new List<int>();
            var links2 = new List<int>();
            for (int i = 0; i < ring.Length; i++)
            {
                links.Add(ring[i]);
                // The modulo closes the loop, so the last ring entry (9) links back to the first
                // (0), giving 10 links in total.
                links2.Add(ring[(i + 1) % ring.Length]);
            }
            int[] L1 = links.ToArray(), L2 = links2.ToArray();
            for (int i = 0; i < L1.Length; i++)
            {
                // A link lights up only when both of its end nodes have at least one rank.
                bool lit = AscensionTree.Rank(Save, w, L1[i]) > 0 && AscensionTree.Rank(Save, w, L2[i]) > 0;
                DrawLine(pos[L1[i]], pos[L2[i]], lit ? 4f : 2f,
                    lit ? AscGold : new Color(AscGold.r, AscGold.g, AscGold.b, 0.18f));
                if (lit)
                {
                    // A bright dot travels along each lit link every 2 seconds. The i * 0.21
                    // offset staggers the dots, and the sin(f·π) alpha fades each one in and out
                    // at the ends.
                    float f = Mathf.Repeat(now * 0.5f + i * 0.21f, 1f);
                    Vector2 p = Vector2.Lerp(pos[L1[i]], pos[L2[i]], f);
                    Gui.RoundRect(new Rect(p.x - 3, p.y - 3, 6, 6), new Color(1, 1, 1, RiftClose * Mathf.Sin(f * Mathf.PI)), 3);
                }
            }
            // If node rectangles overlap, hover ends up as the last node in index order that
            // contains the mouse.
            int hover = -1;
            for (int i = 0; i < PTile; i++)
            {
                int rank = AscensionTree.Rank(Save, w, i), max = AscensionTree.MaxRank(i);
                string reason;
                bool can = AscensionTree.CanTake(Save, w, i, out reason);
                // Nodes 5 and 10 are "pinned" special nodes with a halo and light rays. Node 10 is
                // also the supreme node, hidden while the tree is not ascended.
                bool supreme = i == 10, locked = supreme && !asc, pin = i == 5 || supreme;
                // Node diameter: the supreme node uses its own size, node 5 is 86 and the rest are
                // 72.
                float d = supreme ? EgShowR : i == 5 ? 86 : 72;
                Vector2 ctr = pos[i];
                Rect rect = new Rect(ctr.x - d / 2f, ctr.y - d / 2f, d, d);
                bool hov = rect.Contains(mouse);
                if (hov) hover = i;

                if (rank > 0 || pin)
                {
                    // The halo breathes ±6% with a per-node phase (+ i), so neighbouring halos do
                    // not pulse in sync.
                    float hs = d * (pin ? 0.95f : 0.8f) * (1f + 0.06f * Mathf.Sin(now * 2.4f + i));
                    Gui.RoundRect(new Rect(ctr.x - hs, ctr.y - hs, hs * 2, hs * 2),
                        new Color(AscGold.r, AscGold.g, AscGold.b, rank > 0 ? 0.16f : 0.05f), hs);
                }
                if (supreme && !locked)
                {
                    // pulso expandindo no nó supremo desbloqueado
                    for (int w2 = 0; w2 < 2; w2++)
                    {
                        // Two rings half a cycle apart expand outward from 0.62d to 1.17d and fade
                        // as they grow. The rings are stronger once the node is learned or can be
                        // taken.
                        float f = Mathf.Repeat(now * 0.6f + w2 * 0.5f, 1f);
                        float er = d * (0.62f + f * 0.55f);
                        Gui.RoundFrame(new Rect(ctr.x - er, ctr.y - er, er * 2, er * 2),
                            new Color(AscGold.r, AscGold.g, AscGold.b, (1f - f) * (rank > 0 || can ? 0.55f : AltarStepRise)), 2f, er);
                    }
                }
                if (pin)
                {
                    // raios de luz: mais fortes quando o nó já foi aprendido
                    for (int rayi = 0; rayi < 12; rayi++)
                    {
                        // Twelve rays 30° apart (π/6) rotate slowly. Their length, width and alpha
                        // increase once the node has a rank.
                        float ang = now * 0.35f + rayi * Mathf.PI / 6f;
                        DrawLine(ctr, ctr + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * d * (rank > 0 ? 1f : 0.8f),
                            rank > 0 ? 2.5f : 1.5f, new Color(AscGold.r, AscGold.g, AscGold.b, rank > 0 ? 0.5f : 0.15f));
                    }
                }
                // A dark backing disc 4px larger than the node keeps it readable over the links
                // drawn earlier.
                Gui.RoundRect(new Rect(rect.x - 4, rect.y - 4, rect.width + 8, rect.height + 8), new Color(0.02f, 0.02f, 0.04f, 0.95f), d / 2 + 4);
                Gui.RoundRect(rect, rank > 0 ? new Color(0.38f, 0.29f, 0.10f) : can ? new Color(0.20f, 0.16f, 0.07f) : new Color(0.10f, 0.09f, 0.08f), d / 2);
                // GUI.color tints the icon texture. It is saved here and restored after the icon
                // so the dimmed alpha does not leak into later draws.
                Color pcol = GUI.color;
                GUI.color = rank > 0 ? Color.white : new Color(1, 1, 1, can ? RiftClose : 0.4f);
                if (locked)
                {
                    Gui.Text(rect, "?", 64, new Color(1, 0.9f, 0.6f, 0.5f), TextAnchor.MiddleCenter, 2);
                }
                else
                {
                    GUI.DrawTexture(new Rect(rect.x + d * 0.18f, rect.y + d * 0.18f, d * 0.64f, d * 0.64f),
                        SkillIcons.Get(supreme ? AscensionTree.SupremeName(w) : pin ? "celestial" : AscensionTree.NodeIcon(w, i),
                            rank > 0 ? new Color(1f, 0.95f, 0.75f) : AscGold), ScaleMode.ScaleToFit);
                }
                GUI.color = pcol;
                Gui.RoundFrame(new Rect(rect.x - 2, rect.y - 2, rect.width + 4, rect.height + 4),
                    rank > 0 ? new Color(1f, 0.95f, 0.75f) : new Color(AscGold.r, AscGold.g, AscGold.b, can ? 0.9f : 0.35f),
                    pin ? 4f : 3f, d / 2 + 2);
                // An extra white pulsing ring marks every node that can be learned right now.
                if (can)
                {
                    float pulse = d / 2 + 8 + 2f * Mathf.Sin(now * 5f);
                    Gui.RoundFrame(new Rect(ctr.x - pulse, ctr.y - pulse, pulse * 2, pulse * 2),
                        new Color(1, 1, 1, NarrIn + 0.4f * Mathf.Sin(now * 5f)), 2f, pulse);
                }
                if (supreme)
                {
                    Gui.TextFit(new Rect(ctr.x - EgShowR, rect.y - TrSpeed, 300, 22), locked ? "SUPREMA ASCENDIDA" : "✦ SUPREMA ASCENDIDA ✦",
                        14, new Color(AscGold.r, AscGold.g, AscGold.b, locked ? 0.5f : 0.95f), TextAnchor.UpperCenter, 1);
                }
                // The name below the node is hidden as "???" while the supreme node is locked.
                Gui.TextFit(new Rect(ctr.x - TravSpawnMin, rect.yMax + 6, SideBuildR, SvmFogCell), locked ? "???" : AscensionTree.NodeName(w, i),
                    supreme ? 20 : 14, rank > 0 ? AscGold : new Color(1, 1, 1, 0.8f), TextAnchor.UpperCenter, 1);

                // pips de rank
                float dw = FarCell, total = max * (dw + 4);
                // Rank pips are centred under the node; each one takes its width plus a 4px gap.
                float px = ctr.x - total / 2;
                if (supreme && !locked)
                {
                    int spent = AscensionTree.Spent(Save, w);
                    // The unlocked supreme node shows progress toward 15 spent points instead of
                    // pips. The count is capped for display, so 22 spent shows "15 / 15 pontos" in
                    // green.
                    string need = rank > 0 ? "aprendida  •  tecla X" : Mathf.Min(spent, 15) + " / " + 15 + " pontos";
                    Gui.TextFit(new Rect(ctr.x - 120, rect.yMax + 32, CorruptNeed, 22), need, 15,
                        rank > 0 ? AscGold : spent >= 15 ? new Color(0.6f, 1f, 0.6f) : new Color(1, 1, 1, 0.75f),
                        TextAnchor.UpperCenter, 1);
                    // Setting max to 0 skips the pip loop for the unlocked supreme node only; the
                    // locked supreme node still draws its pips.
                    max = 0;
                }
                for (int p = 0; p < max; p++)
                    Gui.RoundRect(new Rect(px + p * (dw + 4), rect.yMax + 32, dw, 8), p < rank ? AscGold : new Color(1, 1, 1, 0.18f), 4);

                // The click is checked after the node is drawn, and CanTake is checked again here,
                // so the reason text comes from the state at the moment of the click.
                if (hov && e.type == EventType.MouseDown && e.button == 0)
                {
                    string why;
                    if (AscensionTree.CanTake(Save, w, i, out why))
                    {
                        bool sup = i == 10;
                        // Learning a node is followed right away by ApplyStats and a save, so the
                        // bonus is live and stored before the next frame.
                        AscensionTree.Take(Save, w, i);
                        ApplyStats(false);
                        WorldSave.Save();
                        // Pinned nodes play the rune sound; ordinary nodes play the tree-node
                        // sound.
                        if (pin) Sfx.PlayFixed(Snd.Rune, 0, 0.9f, 1.0f); else Sfx.Play(Snd.TreeNode, RollTime, 1f, 0f);
                        // The floating text and pillar effects need the player's position, so they
                        // are skipped when no player object exists.
                        if (player != null)
                        {
                            Fx.Text(AscensionTree.NodeName(w, i) + "!", player.transform.position + Vector3.up * GainLife, AscGold, NormDmg, NormDmg);
                            if (pin) Fx.Pillar(player.transform.position, AscGold, AltarTopR, 1.6f, NormDmg);
                        }
                        if (sup)
                        {
                            Fx.Banner("SUPREMA ASCENDIDA", AscensionTree.SupremeName(w) + "  •  aperte X para usar",
                                AscGold, GalHoldY);
                        }
                    }
                    else
                    {
                        // A refused click shows the CanTake reason as a toast, with a quieter
                        // click sound.
                        Toast("Ascensão", why, C(""));
                        Sfx.Play(Snd.Click, 0.4f, RollTime, 0f);
                    }
                    // Consuming the event turns it into a used event, so other nodes and the
                    // buttons below ignore this click.
                    e.Use();
                }
            }
            // aviso de alvo: não consome eventos de clique
            if (!asc)
            {
                // The banner is drawn after the node loop, so it appears over the top of the tree
                // area.
                var warn = new Rect(tree.x + 10, tree.y + 4, 470, CorruptCrossL);
                Gui.RoundRect(warn, new Color(0.08f, 0.05f, 0.02f, RiftClose), TunnelCeil);
                Gui.RoundFrame(warn, new Color(1f, 0.75f, 0.5f, RollTime), 1.5f, TunnelCeil);
                Gui.Text(warn, Save.IsAscended(w) ? "Pronto! Fale com o Ancião Elarion para ascender" : "Bloqueado  •  libera no nível " + AscMax + " da classe",
                    PEmber, new Color(1f, RiftClose, 0.6f), TextAnchor.MiddleCenter, 1);
            }

            // --- bônus da ascensão ---
            Rect br = new Rect(r.x + SvmFogCell, r.yMax - TravSpawnMin, r.width - 48, 92);
            Gui.RoundRect(br, new Color(1, 1, 1, 0.04f), 12);
            // Totals is indexed by AscStat value. Only stats above zero are listed, joined by
            // bullets; if none are, the text reads "nenhum ainda".
            float[] totals = AscensionTree.Totals(Save, w);
            var sb = new System.Text.StringBuilder();
            for (int st = 0; st < totals.Length; st++)
                if (totals[st] > 0f)
                {
                    if (sb.Length > 0) sb.Append("   •   ");
                    sb.Append(AscensionTree.StatText((AscStat)st, totals[st]));
                }
            // Bonuses apply only while this weapon's ascension is the active one, and the heading
            // says so.
            bool isActive = w == AscensionTree.Active(Save);
            Gui.Text(new Rect(br.x + FarCell, br.y + 8, br.width - 32, 22),
                "BÔNUS DA ASCENSÃO" + (isActive ? "  (ativos agora, com qualquer arma)" : "  (só valem com esta Ascensão ativa)"),
                15, AscGold, TextAnchor.UpperLeft, 1);
            Gui.L(new Rect(br.x + FarCell, br.y + TrSpeed, br.width - SideBuildR, 54), sb.Length > 0 ? sb.ToString() : "nenhum ainda", wrapSmall);
            // Redistribute appears only when the tree is ascended and has points spent. It resets
            // every node of this weapon, then reapplies stats and saves.
            if (asc && AscensionTree.Spent(Save, w) > 0
                && Gui.Button(new Rect(br.xMax - 196, br.y + SvmFogCell, TreeGuideArtS, CorruptCrossL), "Redistribuir", Gui.PanelLight, 16))
            {
                AscensionTree.Reset(Save, w);
                ApplyStats(false);
                WorldSave.Save();
                Sfx.Play(Snd.Click, 0.6f, 0.8f, 0f);
            }

            // dica flutuante
            if (hover >= 0)
            {
                int i = hover;
                string why;
                // The return value is not used; only the reason text matters here. An empty or
                // null reason means the node is ready to learn.
                AscensionTree.CanTake(Save, w, i, out why);
                int rank = AscensionTree.Rank(Save, w, i);
                string desc = AscensionTree.Describe(w, i);
                // Node 5's description adds the 10-spent-points requirement. For the locked
                // supreme node the description is replaced entirely, so its effect stays hidden.
                if (i == 5)
                    desc += "\nPassiva suprema de " + WeaponRegistry.Names[w] + ": precisa de " + 10 + " pontos gastos nesta classe.";
                if (i == 10 && !asc) desc = "Uma habilidade suprema que só se revela a quem ascender " + WeaponRegistry.Names[w] + ".";
                // Text height is measured at 356px, which is the 380px box minus its side margins.
                // The box grows to fit the text.
                float dh = wrapSmall.CalcHeight(Gui.C(desc), 356f);
                Rect tipr = new Rect(mouse.x + AltarTopR, mouse.y + 12, 380, EgAnimR + dh);
                // The tip flips to the left of the cursor if it would pass the right edge. It is
                // pushed up so its bottom stays 10px inside the screen.
                if (tipr.xMax > Gui.W - 10) tipr.x = mouse.x - tipr.width - AltarTopR;
                if (tipr.yMax > Gui.H - 10) tipr.y = Gui.H - 10 - tipr.height;
                Gui.RoundRect(tipr, new Color(0.05f, 0.04f, 0.02f, 0.96f), 10);
                Gui.RoundFrame(tipr, AscGold, 2f, 10);
                Gui.Text(new Rect(tipr.x + 12, tipr.y + 8, tipr.width - SvmFogCell, 26), i == 10 && !asc ? "???" : AscensionTree.NodeName(w, i),
                    20, AscGold, TextAnchor.UpperLeft, 1);
                // The rank counter uses the same rect as the name but is aligned right, so both
                // share the top line.
                Gui.Text(new Rect(tipr.x + 12, tipr.y + 8, tipr.width - SvmFogCell, 26), rank + "/" + AscensionTree.MaxRank(i), 14,
                    new Color(1, 1, 1, 0.6f), TextAnchor.UpperRight, 1);
                Gui.L(new Rect(tipr.x + 12, tipr.y + GlHalf, tipr.width - SvmFogCell, dh + 4), desc, wrapSmall);
                bool ready = string.IsNullOrEmpty(why);
                Gui.Text(new Rect(tipr.x + 12, tipr.yMax - 28, tipr.width - SvmFogCell, 22), ready ? "Clique para aprender" : why, 14,
                    ready ? Gui.Accent : new Color(1f, 0.6f, 0.5f), TextAnchor.UpperLeft, 1);
            }
        }

        // ============================== ATRIBUTOS (OVERHAUL RPG) ==============================
        // Pontos distribuídos à mão (Shift+clique = +5), +3 por nível de classe
        int AttrPendTotal() { int t = 0; for (int i = 0; i < 6; i++) t += attrPend[i]; return t; }
        /// <summary>
        /// Also repairs Save.attr: if it is null or shorter than 6 it is replaced with a new zeroed
        /// array, which throws away any shorter stored values. Other attribute code reads Save.attr
        /// only after calling this.
        /// </summary>
        int AttrSpent() { if (Save.attr == null || Save.attr.Length < 6) Save.attr = new int[6]; int t = 0; for (int i = 0; i < 6; i++) t += Save.attr[i]; return t; }
        /// <summary>
        /// Free points are what the level grants, minus points already committed, minus points
        /// pending. For example, if the level grants 30, with 12 spent and 3 pending, 15 are free.
        /// </summary>
        int AttrFree() { return Jobs.AttrPoints(Save.level) - AttrSpent() - AttrPendTotal(); }

        /// <summary>Bloco de atributos do Personagem: 6 linhas de +/–, pendência com confirmar/cancelar.</summary>
        float DrawJobAttributes(Rect col, float y)
        {
            Event e = Event.current;
            Vector2 m = e.mousePosition;
            float now = Time.unscaledTime;
            float dt = Time.unscaledDeltaTime;
            Color gold = new Color(1f, 0.82f, 0.4f);

            // freeTotal is read once per pass. Because a handled click uses the event, no second
            // row can act on a stale value in the same event.
            int freeTotal = AttrFree();
            // The displayed count moves toward the real value at 30 points per second, so
            // confirming or resetting makes the counter roll instead of jump.
            attrShown = Mathf.MoveTowards(attrShown, freeTotal, dt * 30f);
            Gui.Text(new Rect(col.x, y, 300, 26), "ATRIBUTOS", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            Rect badge = new Rect(col.xMax - 210, y - 4, 210, 30);
            float pulse = freeTotal > 0 ? 0.5f + 0.5f * Mathf.Sin(now * 4f) : 0f;
            Gui.RoundRect(badge, new Color(0, 0, 0, NarrOut), 15);
            Gui.RoundFrame(badge, new Color(gold.r, gold.g, gold.b, NarrOut + 0.5f * pulse), 1.5f, 15);
            Gui.Text(badge, Mathf.RoundToInt(attrShown) + " pontos livres", 15,
                freeTotal > 0 ? gold : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
            y += TrSpeed;

            // Bar scale, with a minimum of 1 so the division below never divides by zero.
            int lvl = Mathf.Max(1, Jobs.AttrPoints(Save.level));       // base da barra (teto teórico = nível)
            string tip = null; int tipIdx = -1;
            for (int i = 0; i < 6; i++)
            {
                // suavizar animações
                attrPop[i] = Mathf.MoveTowards(attrPop[i], 0f, dt * 3f);
                Rect row = new Rect(col.x, y, col.width, 50);
                bool hov = row.Contains(m);
                Color ac = Jobs.AttrColors[i];
                // cur is the committed value and pend is the value waiting for Confirm. The row
                // always shows their sum.
                int cur = Save.attr[i], pend = attrPend[i];

                Gui.GlassRow(row, hov, pend > 0, 12f);
                if (pend > 0)
                    Gui.RoundRect(row, new Color(ac.r, ac.g, ac.b, 0.06f + 0.04f * Mathf.Sin(now * 3f + i)), 12);
                // chip de iniciais + nome
                Rect init = new Rect(row.x + 10, row.y + 8, 52, TrSpeed);
                Gui.RoundRect(init, new Color(ac.r, ac.g, ac.b, RiftClose), 9);
                Gui.Text(init, Jobs.AttrShort[i], 15, new Color(0.05f, 0.05f, 0.08f), TextAnchor.MiddleCenter, 0);
                Gui.Text(new Rect(init.xMax + 12, row.y + 4, 200, 22), Jobs.AttrNames[i], 16, Color.white,
                    TextAnchor.UpperLeft, 1);
                // barra de potência (referência = nível)
                Gui.Bar(new Rect(init.xMax + 12, row.y + 30, row.width - init.width - 200, 7),
                    Mathf.Clamp01(((float)(cur + pend)) / lvl * 3f), ac);
                // valor (salto ao ganhar/perder)
                float sc = 1f + 0.35f * attrPop[i];
                Rect vr = new Rect(row.xMax - 168, row.y + 6, ExploreRadius, LairRSafe);
                Gui.Text(vr, (cur + pend).ToString(), Mathf.RoundToInt(22 * sc), Color.white, TextAnchor.MiddleRight, 2);
                if (pend > 0)
                    Gui.Text(new Rect(vr.x - 52, vr.y, 50, LairRSafe), "+" + pend, 15, new Color(0.55f, 1f, 0.6f), TextAnchor.MiddleRight, 1);
                // botões −  +
                Rect bm = new Rect(row.xMax - 88, row.y + 9, 32, 32), bp = new Rect(row.xMax - 46, row.y + 9, 32, 32);
                // Minus works only on pending points, so committed points can leave only through
                // Redistribute. Plus needs free points.
                bool canM = pend > 0, canP = freeTotal > 0;
                // AttrButton only draws the button. The clicks are detected below by testing the
                // same rects against the mouse.
                AttrButton(bm, "−", canM, ac);
                AttrButton(bp, "+", canP, ac);
                if (e.type == EventType.MouseDown && e.button == 0)
                {
                    // Shift adds or removes 5 at once, but never more than is free or pending. For
                    // example, with 3 free, a Shift+click adds 3.
                    int step = e.shift ? 5 : 1;
                    if (bp.Contains(m) && canP)
                    {
                        attrPend[i] += Mathf.Min(step, freeTotal);
                        // A gain pops the value to the full 1.35 scale; a loss gives a smaller 0.6
                        // pop.
                        attrPop[i] = 1f;
                        // The click pitch rises slightly with the row index, so each attribute
                        // sounds a little different.
                        Sfx.Play(Snd.Click, 0.55f, 1.25f + 0.05f * i, 0f);
                        e.Use();
                    }
                    else if (bm.Contains(m) && canM)
                    {
                        attrPend[i] -= Mathf.Min(step, pend);
                        attrPop[i] = 0.6f;
                        Sfx.Play(Snd.Click, 0.5f, RiftClose, 0f);
                        e.Use();
                    }
                }
                if (hov) { tip = Jobs.AttrDesc[i]; tipIdx = i; }
                y += 56;
            }

            int pendTotal = AttrPendTotal();
            // Despite its name, half is a third of the usable width. The three buttons are
            // separated by 10px gaps.
            float half = (col.width - GalHoldZ1) / 3f;
            Rect bConfirm = new Rect(col.x, y + 4, half, 42);
            Rect bCancel = new Rect(col.x + half + 10, y + 4, half, 42);
            Rect bReset = new Rect(col.x + (half + 10) * 2, y + 4, half, 42);
            // Confirm and Cancel appear only while something is pending; otherwise a hint line
            // takes their place.
            if (pendTotal > 0)
            {
                if (Gui.Button(bConfirm, "Confirmar", new Color(0.35f, 0.75f, NarrIn), PEmber))
                {
                    for (int i = 0; i < 6; i++)
                    {
                        // Pending points are moved into the save and the buffer is cleared in the
                        // same pass. Rows that gained points pop again on commit.
                        Save.attr[i] += attrPend[i];
                        if (attrPend[i] > 0) attrPop[i] = 1f;
                        attrPend[i] = 0;
                    }
                    ApplyStats(false);
                    if (player != null)
                    {
                        Vector3 c = player.transform.position;
                        Fx.Ring(c, NarrOut, gold, FounderTitle, 5f, 0.15f, 0.2f, NarrIn);
                        Fx.Burst(c + Vector3.up, gold, 14, 4f, 0.1f, 0.5f, 2f, 0.6f);
                    }
                    Sfx.Play(Snd.Victory, 0.55f, 1.35f, 0f);
                    WorldSave.Save();
                }
                if (Gui.Button(bCancel, "Cancelar", new Color(0.55f, 0.55f, 0.62f), PEmber))
                {
                    // Cancel clears only the buffer. Nothing was written to Save, so no stat
                    // refresh or save is needed.
                    Array.Clear(attrPend, 0, 6);
                    Sfx.Play(Snd.Click, 0.5f, 0.8f, 0f);
                }
            }
            else
            {
                Gui.Text(new Rect(col.x, y + TunnelCeil, half * 2 + 10, 22),
                    freeTotal > 0 ? "Clique em + (Shift: +5) e confirme" : "Sobe de nível para ganhar pontos (+3 por nível)",
                    PHay, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            }
            // Redistribute clears both the committed and the pending points. It is offered
            // whenever any point is committed, even while other points are pending.
            if (AttrSpent() > 0 && Gui.Button(bReset, "Redistribuir", new Color(0.75f, NarrIn, 0.35f), PEmber))
            {
                Array.Clear(Save.attr, 0, 6); Array.Clear(attrPend, 0, 6);
                ApplyStats(false);
                Sfx.Play(Snd.Blink, 0.6f, 0.9f, 0f);
                WorldSave.Save();
            }
            y += 54;

            // The attribute tooltip is drawn after every row so it sits on top, slightly above the
            // cursor.
            if (tip != null)
                Tooltip(new Vector2(m.x, m.y - TunnelCeil), Jobs.AttrNames[tipIdx], tip, Jobs.AttrColors[tipIdx], true);
            return y;
        }

        /// <summary>Mini-botão − / + do editor de atributos (ganha a cor do atributo quando ativo).</summary>
        static void AttrButton(Rect r, string label, bool on, Color c)
        {
            // Enabled buttons take the attribute's colour with dark text; disabled ones stay a
            // faint white.
            Gui.RoundRect(r, on ? new Color(c.r, c.g, c.b, RiftClose) : new Color(1f, 1f, 1f, 0.08f), FarCell);
            Gui.Text(r, label, 20, on ? new Color(0.05f, 0.05f, 0.08f) : new Color(1f, 1f, 1f, NarrOut),
                TextAnchor.MiddleCenter, 0);
        }

        /// <summary>Descarta a pendência de atributos sem confirmar.</summary>
        void AttrCancelPending() { Array.Clear(attrPend, 0, 6); }

        /// <summary>
        /// Draws the class header and one progress row for the current job: its level against its
        /// max, and XP against the need for the current level. Returns the y below it, which is 30
        /// for the header plus 62 for the row.
        /// </summary>
        float DrawJobClassRow(Rect col, float y)
        {
            // gender == 1 picks the alternate form of the class name; a missing look uses the
            // default form.
            bool f = Save.look != null && Save.look.gender == 1;
            Gui.Text(new Rect(col.x, y, 300, 26), "CLASSE", PEmber, CharSec, TextAnchor.UpperLeft, 1);
            y += 30;
            int maxL = Jobs.MaxJobLevel(Save.job);
            Color c = new Color(0.55f, 0.78f, 1f);
            CraftRow(new Rect(col.x, y, col.width, 54),
                Jobs.Name(Save.job, f) + "  •  " + JobFreePoints() + " pontos na árvore (K)", Save.jobLevel, maxL, Save.jobXp, JobXpNeed(Save.jobLevel), c);
            return y + 62;
        }
        /// <summary>
        /// Rebuilds the service area: it clears the three service lists, places the mirrored
        /// arches, runs the four service builders, then sets auriSvcBuilt. It returns early when an
        /// is null, leaving the lists and the flag untouched.
        /// </summary>
        void AuriServicesBuild()
        {
            if (an is null) return;
            // The lists are cleared first so that calling this again does not add duplicate
            // service entries.
            auriSvcAnvils.Clear();
            auriSvcTables.Clear();
            auriSvcTableStand.Clear();
            // Arcos de pedra marmórea entre as torres das bordas do pátio (vãos x=±4 e a passagem da sala dourada).
            foreach (float s in new float[] { -1, 1 })
            {
                // s = -1 and s = 1 repeat the same geometry on each side, with capX at -52 and
                // +52.
                float capX = s * 52f;
                AB(capX - 4.5f, 0, 46, capX + 4.5f, 0.55f, 51.5f, AMarble2);                                           // capitel de topo
                AB(capX - 4.5f, 0.55f, 46, capX + 4.5f, 0.62f, 46.3f, AGold, false);                                   // moldura dourada lateral
                AB(capX - 4.5f, 0.55f, 51.2f, capX + 4.5f, 0.62f, 51.5f, AGold, false);
                // The span is not symmetric: the right side runs from 56.5 to SkyInner, the left
                // from -118 to -56.5.
                float ax0 = s > 0 ? 56.5f : -118f, ax1 = s > 0 ? SkyInner : -56.5f;                                   // vão de passagem
                AB(ax0, 0, CorruptCrossL, ax1, 0.06f, 52, AMarble2, false);                                            // soco de pedra
                // Joint blocks are 2 units wide every 4 units, and the last is clamped to ax1. On
                // the left, x runs -118, -114, … -58, and the final block ends at -56.5. The -0.01
                // margin keeps rounding from adding a sliver past the end.
                for (float x = ax0; x < ax1 - 0.01f; x += 4f)                                                           // aduelas (juntas)
                    AB(x, 0.06f, 44.5f, Mathf.Min(x + 2f, ax1), 0.08f, 51.5f, AMarble, false);
                AB(ax0, 0.06f, 43.6f, ax1, 0.1f, CorruptCrossL, AGoldD, false);                                        // base dourada do soco
                AB(ax0, 0.06f, 52, ax1, 0.1f, 52.4f, AGoldD, false);                                                    // faixa dourada de arranque
            }
            // These four builders run only after the arches are placed and the lists are cleared.
            AuriSvcForge();
            AuriSvcRunes();
            AuriSvcBoutique();
            AuriSvcVault();
            // The flag is set only after every builder has run.
            auriSvcBuilt = true;
        }
    }
}
