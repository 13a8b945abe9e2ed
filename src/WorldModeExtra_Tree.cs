/*
 * Draws the passive tree screen and handles its input in the same IMGUI pass. It runs once per GUI
 * event. Job mode and the Ascension tab are handed off early; otherwise pan and zoom ease toward
 * targets set by scroll, drag and the centering buttons. Background, links, nodes, Ascension
 * cards, the two special feature buttons, labels, header, tooltips and bottom buttons are then
 * drawn in that order, so each layer paints over the one before. Hover is found while drawing and
 * is used later on the same MouseUp event to learn a node. The pan, zoom, drag flags and the
 * treeUi* click rects stay on the instance between events.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawTree()
        {
            // The full-screen dim backdrop is drawn before any branch, so the job tree and the
            // Ascension tab also sit on it.
            Event e = Event.current; Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.015f, 0.02f, 0.045f, 0.96f));
            // Returns before any pan, zoom or drag state is read or changed.
            if (JobMode) { DrawJobTree(); return; }
            // Both guide hooks run before the tab check, so they run for both tabs.
            TreeGuideAutoOpen();
            TreeGuideInputPhase();
            // The tabs and guide button are drawn after the tab content so they sit on top of it.
            // Everything below, including the loadout panel and the bottom buttons, is skipped on
            // this tab.
            if (treeTab == 1) { DrawAscTab(); DrawTreeTabs(); DrawTreeGuideButton(); return; }
            Vector2 center = new Vector2(Gui.W * 0.5f, Gui.H * 0.5f + GalHoldZ1);
            // Tree coordinates point y up, so y is flipped, the pan is added in tree units and the
            // sum is scaled by zoom. Example: fv=(100,50), pan=(0,0), zoom 0.5 gives
            // center+(50,-25). Because pan is in tree units, screen-space drags are divided by
            // zoom before being added to it.
            Vector2 ToScreen(Vector2 fv) { return center + (new Vector2(fv.x, -fv.y) + treePan) * treeZoom; }
            Vector2 mouse = e.mousePosition;
            // The cap of 0.05 s keeps a long frame stall from snapping the view straight to its
            // target.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // Easing runs only on Repaint, so it advances once per frame and not once per input
            // event. k=1-exp(-10·dt) keeps the speed independent of frame rate; at 60 fps k≈0.154,
            // so about 15% of the remaining gap closes each frame.
            if (e.type == EventType.Repaint) { float k = 1f - Mathf.Exp(-dt * 10f); treePan = Vector2.Lerp(treePan, treeTargetPan, k); treeZoom = Mathf.Lerp(treeZoom, treeTargetZoom, k); }
            // Scroll: zoom
            if (e.type == EventType.ScrollWheel && mouse.x > 470f)
            {
                // Scrolling down (positive delta.y) zooms out by a factor of 1/1.15; scrolling up
                // zooms in by 1.15.
                float f = e.delta.y > 0 ? 1f / 1.15f : 1.15f;
                // The point under the cursor, in pan units, is measured before the zoom changes.
                // The x>470 test keeps the loadout column, whose rect ends at x=460, out of tree
                // input. Zoom is clamped between 0.14 and StageH.
                Vector2 before = (mouse - center) / treeTargetZoom - treeTargetPan; treeTargetZoom = Mathf.Clamp(treeTargetZoom * f, 0.14f, StageH);
                // The pan shifts by the difference so the same tree point stays under the cursor.
                // Example: cursor 200 px right of center, pan 0, zoom 1→1.15 moves the point from
                // 200 to ≈173.9, so pan becomes ≈-26.1. The cursor point then maps back to 200 px.
                Vector2 after = (mouse - center) / treeTargetZoom - treeTargetPan; treeTargetPan += after - before; e.Use();
            }
            // Drag manual
            if (e.type == EventType.MouseDown && e.button == 0 && mouse.y > 120f && mouse.y < Gui.H - 90f && mouse.x > 470f) { treeDrag = true; treeDragMoved = false; treeDragLast = mouse; }
            // Movement under √0.5 px per event does not set treeDragMoved, so a slightly shaky
            // click still counts as a click. Both current and target pan are set, so the view
            // follows the mouse with no easing lag.
            if (e.type == EventType.MouseDrag && treeDrag) { Vector2 dlt = mouse - treeDragLast; if (dlt.sqrMagnitude > 0.5f) treeDragMoved = true; treeDragLast = mouse; treeTargetPan += dlt / treeTargetZoom; treePan = treeTargetPan; e.Use(); }
            // Link entries are used directly as list indices (nodes[l]), so a node's id has to
            // match its position in this list.
            List<PNode> nodes = PassiveTree.Nodes;
            float T = Time.unscaledTime;
            // Fundo espacial
            DrawTreeCosmos(center, ToScreen(Vector2.zero), T);
            // Conexões — aprendidas brilham com um ponto percorrendo; as demais viram linha discreta; ocultas nada
            foreach (PNode nA in nodes)
            {
                // Hidden nodes get neither links nor a body.
                if (nA.hidden) continue;
                foreach (int l in nA.links)
                {
                    // Each link is stored on both ends; only the end with the lower id draws it,
                    // so it is drawn once.
                    if (l < nA.id || nA.hidden) continue; PNode nB = nodes[l]; if (nB.hidden) continue;
                    Vector2 sa = ToScreen(nA.pos), sb = ToScreen(nB.pos);
                    // A link is culled only when both endpoints lie past the same screen edge,
                    // with a 60 px margin. A link that crosses the screen with both ends outside
                    // is still drawn.
                    if ((sa.x < -60 && sb.x < -60) || (sa.x > Gui.W + 60 && sb.x > Gui.W + 60) || (sa.y < -60 && sb.y < -60) || (sa.y > Gui.H + 60 && sb.y > Gui.H + 60)) continue;
                    // The style depends on how many ends are learned: both gives a glowing line
                    // with a travelling dot, one gives a faint white line, none gives a very dim
                    // line.
                    bool okA = PassiveTree.Has(Save, nA.id), okB = PassiveTree.Has(Save, nB.id);
                    Color cCol = PassiveTree.NodeColor(nA);
                    // The dot's phase is offset by id·0.137 so dots on different links move out of
                    // step. Alpha sin(fm·π) fades the dot in and out at both ends of the link.
                    if (okA && okB) { DrawLine(sa, sb, 7f, new Color(cCol.r, cCol.g, cCol.b, 0.18f)); DrawLine(sa, sb, 2.5f, Color.Lerp(cCol, Color.white, NarrIn)); float fm = Mathf.Repeat(T * 0.35f + nA.id * 0.137f, 1f); Vector2 pt = Vector2.Lerp(sa, sb, fm); Gui.RoundRect(new Rect(pt.x - 2.5f, pt.y - 2.5f, 5f, 5f), new Color(1, 1, 1, 0.8f * Mathf.Sin(fm * Mathf.PI)), 2.5f); }
                    else DrawLine(sa, sb, (okA || okB) ? 2f : 1.5f, (okA || okB) ? new Color(1f, 1f, 1f, 0.32f) : new Color(RollTime, 0.8f, 1f, 0.10f));
                }
            }
            // Nós
            PNode hover = null;
            // The guide's node search wraps the whole node loop and is closed after it.
            bool guideNodeSearch = TreeGuideBeginNodeSearch();
            for (int i = 0; i < nodes.Count; i++)
            {
                // The cull margin is uneven: 40 px on the left and top, CorruptDonutOuter on the
                // right and bottom.
                PNode nd = nodes[i]; if (nd.hidden) continue; Vector2 sp = ToScreen(nd.pos); if (sp.x < -40 || sp.y < -40 || sp.x > Gui.W + CorruptDonutOuter || sp.y > Gui.H + CorruptDonutOuter) continue;
                // Base size comes from the node kind; Minor and any other unlisted kind fall
                // through to 15.
                float r = nd.kind == PNodeKind.Keystone ? CorruptCrossL : nd.kind == PNodeKind.Buff ? GlHalf : nd.kind == PNodeKind.Skill ? GlHalf : nd.kind == PNodeKind.Notable ? 30f : nd.kind == PNodeKind.Origin ? LairRSafe : nd.kind == PNodeKind.Entry ? 26f : 15f;
                // Example: zoom 0.5 gives factor 0.7; zoom 2 reaches the 1.6 cap; zoom 0.3 is held
                // at 0.6.
                r *= Mathf.Clamp(treeZoom * 1.4f, 0.6f, 1.6f); // tamanho de referência = zoom 0.7x
                bool took = PassiveTree.Has(Save, nd.id);
                // CanTake is asked only for nodes not yet learned, so a learned node never shows
                // as available.
                bool can = !took && PassiveTree.CanTake(Save, nd.id, out _);
                Color nc = PassiveTree.NodeColor(nd);
                Rect rect = new Rect(sp.x - r * 0.5f, sp.y - r * 0.5f, r, r);
                // The guide receives each visible node's screen position, rect and availability.
                if (guideNodeSearch)
                    TreeGuideTrackNode(nd, sp, rect, can);
                bool poly = nd.kind != PNodeKind.Minor; // menores = bolinhas; os demais = retângulos arredondados
                // The aura radius pulses by ±8%, and the phase is offset by id so neighbouring
                // auras don't beat together.
                if (took) { float hr = r * (poly ? 0.9f : NormDmg) * (1f + 0.08f * Mathf.Sin(T * RuneTrigger + nd.id)); Gui.RoundRect(new Rect(sp.x - hr, sp.y - hr, hr * 2, hr * 2), new Color(nc.r, nc.g, nc.b, 0.13f), hr); } // aura viva = aprendida
                Gui.RoundRect(new Rect(rect.x - 3, rect.y - 3, rect.width + 6, rect.height + 6), new Color(0.01f, 0.01f, 0.03f, 0.9f), r * 0.5f + 3f); // halo de alto contraste: o nó sobressai do cluster
                // Example: an available node's fill is its color halfway to black; an unavailable
                // one is 80% of the way to black.
                Color bg = took ? nc : (can ? Color.Lerp(nc, Color.black, 0.5f) : Color.Lerp(nc, Color.black, 0.8f)); // aprendido = cheio; disponível = ESCURO (não some)
                Gui.RoundRect(rect, bg, r * 0.5f);
                // Learned minor nodes, which get no icon, show a white cross and a centre dot to
                // mark them as taken.
                if (took && !poly) { float L = r * 0.9f; Gui.Rect(new Rect(sp.x - L, sp.y - 0.75f, L * 2, 1.5f), new Color(1, 1, 1, 0.55f)); Gui.Rect(new Rect(sp.x - 0.75f, sp.y - L, 1.5f, L * 2), new Color(1, 1, 1, 0.55f)); Gui.RoundRect(new Rect(sp.x - r * 0.22f, sp.y - r * 0.22f, r * 0.44f, r * 0.44f), new Color(1f, 1f, 1f, 0.9f), r * 0.22f); }
                if (poly && r > AltarTopR) // nós pequenos ficam sem ícone
                {
                    // A class skill takes precedence over the node kind when picking the icon key.
                    // Buff and Skill nodes then use their own registries, and every other kind
                    // uses StatIconKey.
                    string iKey = nd.classSkill >= 0 ? ClassSkills.Get(nd.weapon, nd.classSkill).name
                        : nd.kind == PNodeKind.Buff ? BuffSkills.Get(nd.buff).name
                        : nd.kind == PNodeKind.Skill ? WeaponRegistry.Sample(nd.weapon).PoolName(nd.skill) : StatIconKey(nd);
                    // GUI.color tints DrawTexture, so it is saved here and restored right after
                    // the icon is drawn.
                    Color gc = GUI.color; GUI.color = took ? Color.white : new Color(1, 1, 1, can ? 0.8f : 0.38f);
                    float pad = r * 0.18f; GUI.DrawTexture(new Rect(rect.x + pad, rect.y + pad, rect.width - pad * 2, rect.height - pad * 2), SkillIcons.Get(iKey, took ? Color.Lerp(nc, Color.white, NarrOut) : nc), ScaleMode.ScaleToFit);
                    GUI.color = gc;
                    Color frameCol = took ? new Color(1f, 0.95f, 0.8f, 0.95f) : new Color(nc.r, nc.g, nc.b, can ? 0.9f : NarrIn);
                    Gui.RoundFrame(rect, frameCol, nd.kind == PNodeKind.Keystone ? 3f : 2f, r * 0.5f);
                    // Keystone and Origin nodes get an orbit ring. Three orbs circle it at
                    // different speeds and sizes, phase-shifted by id.
                    if (nd.kind == PNodeKind.Keystone || nd.kind == PNodeKind.Origin)
                    {
                        float orbit = r * 0.78f;
                        Gui.RoundFrame(new Rect(sp.x - orbit, sp.y - orbit, orbit * 2, orbit * 2), new Color(frameCol.r, frameCol.g, frameCol.b, NarrIn), 1.5f, orbit);
                        for (int orb = 0; orb < 3; orb++)
                        {
                            // Orb radius shrinks per orb: 12%, 10% then 8% of the node size.
                            float ang = T * (0.8f + orb * 0.35f) + orb * 2.1f + nd.id; Vector2 op = sp + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * orbit; float or = r * (0.12f - orb * 0.02f);
                            Gui.RoundRect(new Rect(op.x - or, op.y - or, or * 2, or * 2), took ? Color.Lerp(nc, Color.white, 0.5f) : new Color(nc.r, nc.g, nc.b, 0.5f), or);
                        }
                    }
                }
                // The pulsing white ring marks nodes that can be learned right now.
                if (can) { float a = 0.4f + 0.4f * Mathf.Sin(T * 5f); float er = r * 0.5f + 5f; Gui.RoundFrame(new Rect(sp.x - er, sp.y - er, er * 2, er * 2), new Color(1, 1, 1, a), 2f, er); } // pede atenção: onde investir
                // When node rects overlap, the later node wins the hover; it is also the one drawn
                // on top.
                if (rect.Contains(mouse) && mouse.x > 470f) hover = nd;
            }
            if (guideNodeSearch) TreeGuideEndNodeSearch();
            // Cartas de Ascensão — acima dos nós: brilham quando a classe é ascendida
            string ascHover = null; int ascHoverW = -1;
            // The loop stops at the first weapon index with no WeaponCenter entry. When
            // TreeOverride is set, no cards are drawn at all.
            foreach (int w in WeaponRegistry.ClassicAll)
            {
                if (w >= PassiveTree.WeaponCenter.Length) break; if (TreeOverride != null) continue; if (WeaponRegistry.Removed(w)) continue;
                // The card sits CpFieldR further out along the direction from the tree origin to
                // the weapon's center.
                Vector2 fld = PassiveTree.WeaponCenter[w]; Vector2 csp = ToScreen(fld + fld.normalized * CpFieldR);
                if (csp.x < -60 || csp.y < -60 || csp.x > Gui.W + 60 || csp.y > Gui.H + 60) continue;
                bool anc = AscensionTree.Ascended(Save, w);
                // fio de luz tracejado até a carta — esmaecido até a ascensão
                Vector2 span = ToScreen(fld + fld.normalized * 250f);
                // Six dashes run from 250 tree units out to the card. Each covers the first half
                // of one sixth of the span.
                for (int fs = 0; fs < 6; fs++) DrawLine(Vector2.Lerp(span, csp, fs / 6f), Vector2.Lerp(span, csp, (fs + 0.5f) / 6f), 1.5f, new Color(1f, TrSitHeight, 0.42f, anc ? 0.6f : AltarStepRise));
                // The card uses the same zoom factor as the nodes, on a 52 px base.
                float cr = 52f * Mathf.Clamp(treeZoom * 1.4f, 0.6f, 1.6f); Rect cr2 = new Rect(csp.x - cr * 0.5f, csp.y - cr * 0.5f, cr, cr);
                Color gold = new Color(1f, TrSitHeight, 0.42f);
                // Eight rays rotate slowly around the card; they are longer, thicker and brighter
                // once the class is ascended.
                for (int ray = 0; ray < 8; ray++) { float a2 = T * 0.5f + ray * Mathf.PI / 4f; Vector2 p2 = csp + new Vector2(Mathf.Cos(a2), Mathf.Sin(a2)) * cr * (anc ? 0.95f : 0.75f); DrawLine(csp, p2, anc ? 2.5f : 1.5f, new Color(gold.r, gold.g, gold.b, anc ? 0.5f : 0.15f)); }
                Gui.RoundRect(new Rect(cr2.x - 4, cr2.y - 4, cr2.width + 8, cr2.height + 8), new Color(0.02f, 0.02f, 0.04f, 0.92f), cr * 0.5f + 4f);
                Gui.RoundRect(cr2, anc ? new Color(0.35f, 0.28f, 0.1f) : new Color(0.12f, 0.1f, 0.06f), cr * 0.5f);
                KitSkill ask = WeaponKit.Ascension(w);
                Color gc2 = GUI.color; GUI.color = anc ? Color.white : new Color(1, 1, 1, 0.35f);
                GUI.DrawTexture(new Rect(cr2.x + cr * 0.17f, cr2.y + cr * 0.17f, cr * 0.66f, cr * 0.66f), SkillIcons.Get("celestial", anc ? new Color(1f, 0.93f, 0.6f) : gold), ScaleMode.ScaleToFit); GUI.color = gc2;
                Gui.RoundFrame(new Rect(cr2.x - 2, cr2.y - 2, cr2.width + 4, cr2.height + 4), new Color(gold.r, gold.g, gold.b, anc ? 1f : NarrIn), 3f, cr * 0.5f + 2f);
                Gui.RoundFrame(new Rect(cr2.x + 3, cr2.y + 3, cr2.width - 6, cr2.height - 6), new Color(1f, 0.97f, 0.8f, anc ? RollTime : 0.2f), 1.2f, cr * 0.5f - 3f);
                // ask.name doubles as the "card hovered" flag checked below, and ascHoverW keeps
                // which weapon it is.
                if (cr2.Contains(mouse) && mouse.x > 470f) { ascHover = ask.name; ascHoverW = w; }
            }
            // Montaria Voadora — ao lado do Centro da árvore, no nível 50
            bool egHov = false;
            // The flying mount button sits at fixed tree coordinates and is shown only when there
            // is no TreeOverride.
            if (TreeOverride == null) { Vector2 egP = ToScreen(new Vector2(1750f, 1350f)); if (egP.x > -80f && egP.y > -80f && egP.x < Gui.W + EgAnimR && egP.y < Gui.H + EgAnimR) {
                // egW means already learned. egR means learnable now: not learned and level at
                // least 50.
                bool egW = Save.swordArt, egR = !egW && Save.level >= 50; float egR2 = 64f * Mathf.Clamp(treeZoom * 1.4f, 0.6f, 1.6f);
                Color gold = SwordRig.Edge(Save.swordColor); Rect egr = new Rect(egP.x - egR2 / 2, egP.y - egR2 / 2, egR2, egR2);
                for (int ray = 0; ray < 12; ray++) { float a2 = -T * 0.4f + ray * Mathf.PI / 6f; DrawLine(egP, egP + new Vector2(Mathf.Cos(a2), Mathf.Sin(a2)) * egR2 * (egW ? 1.05f : 0.8f), egW ? 2.5f : 1.5f, new Color(gold.r, gold.g, gold.b, egW ? NarrIn : 0.12f)); }
                Gui.RoundRect(new Rect(egr.x - 5, egr.y - 5, egr.width + 10, egr.height + 10), new Color(0.02f, 0.03f, 0.06f, 0.92f), egR2 * 0.5f + 5f); Gui.RoundRect(egr, egW ? new Color(gold.r * 0.35f, gold.g * 0.35f, gold.b * 0.4f) : new Color(0.08f, 0.09f, 0.12f), egR2 * 0.5f);
                // The wing texture is drawn twice. The first copy has flipped tex coords (x from
                // 1, width -1), so it appears as the mirrored left wing.
                Color gcE = GUI.color; GUI.color = egW ? Color.white : new Color(1, 1, 1, 0.35f); Texture2D egWing = HudIcons.Wing(new Color(1f, 0.72f, 0.42f)); float egSz = egR2 * GlBallR; GUI.DrawTextureWithTexCoords(new Rect(egP.x - egSz + 1, egP.y - egSz * 0.9f, egSz, egSz * StageH), egWing, new Rect(1, 0, -1, 1)); GUI.DrawTexture(new Rect(egP.x - 1, egP.y - egSz * 0.9f, egSz, egSz * StageH), egWing, ScaleMode.StretchToFill, true); GUI.color = gcE;
                Gui.RoundFrame(new Rect(egr.x - 3, egr.y - 3, egr.width + 6, egr.height + 6), new Color(1f, TrSitHeight, 0.42f, egW ? 1f : NarrIn), 3f, egR2 * 0.5f + 3f);
                Gui.RoundFrame(new Rect(egr.x + 3, egr.y + 3, egr.width - 6, egr.height - 6), new Color(gold.r, gold.g, gold.b, egW ? 0.9f : NarrOut), 1.5f, egR2 * 0.5f - 3f);
                // The caption appears only once zoom passes AltarStepRise, and its font scales
                // with zoom between 11 and 22.
                if (treeZoom > AltarStepRise) Gui.Text(new Rect(egP.x - HeroRaidDrop, egr.yMax + 6, CpFieldR, SvmFogCell), "MONTARIA VOADORA", Mathf.RoundToInt(Mathf.Clamp(FarCell * treeZoom * 1.5f, 11f, 22f)), new Color(1f, TrSitHeight, 0.42f), TextAnchor.UpperCenter, 1);
                // The pulsing ring shows only while the mount is learnable and not yet learned.
                if (egR) { float ar = egR2 * 0.5f + 8f + 3f * Mathf.Sin(T * 5f); Gui.RoundFrame(new Rect(egP.x - ar, egP.y - ar, ar * 2, ar * 2), new Color(1, 1, 1, 0.5f + 0.4f * Mathf.Sin(T * 5f)), 2f, ar); }
                if (egr.Contains(mouse) && mouse.x > 470f) egHov = true;
            } }
            // Carrinho do Mercador — do outro lado do Centro, espelhando a Montaria Voadora
            bool merchHov = false;
            // The merchant cart sits at the mirrored x of the flying mount. It has a tooltip but
            // no click action.
            if (TreeOverride == null) { Vector2 mhP = ToScreen(new Vector2(-1750f, 1350f)); if (mhP.x > -80f && mhP.y > -80f && mhP.x < Gui.W + EgAnimR && mhP.y < Gui.H + EgAnimR) {
                bool mhM = IsMerchant; float mhR = 64f * Mathf.Clamp(treeZoom * 1.4f, 0.6f, 1.6f); Color gold = new Color(1f, 0.83f, 0.42f);
                Rect mhr = new Rect(mhP.x - mhR / 2, mhP.y - mhR / 2, mhR, mhR);
                for (int ray = 0; ray < 10; ray++) { float a2 = T * NarrOut + ray * Mathf.PI / 5f; DrawLine(mhP, mhP + new Vector2(Mathf.Cos(a2), Mathf.Sin(a2)) * mhR * (mhM ? 1f : 0.78f), mhM ? 2.5f : 1.5f, new Color(gold.r, gold.g, gold.b, mhM ? 0.4f : 0.1f)); }
                Gui.RoundRect(new Rect(mhr.x - 5, mhr.y - 5, mhr.width + 10, mhr.height + 10), new Color(0.02f, 0.03f, 0.06f, 0.92f), mhR * 0.5f + 5f); Gui.RoundRect(mhr, mhM ? new Color(0.32f, 0.24f, 0.08f) : new Color(0.08f, 0.09f, 0.12f), mhR * 0.5f);
                MapIcons.Glyph(new Rect(mhP.x - mhR * 0.27f, mhP.y - mhR * 0.27f, mhR * 0.54f, mhR * 0.54f), "coin", mhM ? new Color(1f, 0.92f, 0.6f) : new Color(1f, 1f, 1f, 0.35f));
                Gui.RoundFrame(new Rect(mhr.x - 3, mhr.y - 3, mhr.width + 6, mhr.height + 6), new Color(gold.r, gold.g, gold.b, mhM ? 1f : NarrIn), 3f, mhR * 0.5f + 3f);
                Gui.RoundFrame(new Rect(mhr.x + 3, mhr.y + 3, mhr.width - 6, mhr.height - 6), new Color(1f, 0.97f, 0.8f, mhM ? RollTime : 0.2f), 1.2f, mhR * 0.5f - 3f);
                if (treeZoom > AltarStepRise) Gui.Text(new Rect(mhP.x - HeroRaidDrop, mhr.yMax + 6, CpFieldR, SvmFogCell), "CARRINHO DO MERCADOR", Mathf.RoundToInt(Mathf.Clamp(FarCell * treeZoom * 1.5f, 11f, 22f)), gold, TextAnchor.UpperCenter, 1);
                if (mhr.Contains(mouse) && mouse.x > 470f) merchHov = true;
            } }
            // Cards and the two feature buttons are drawn over the nodes, so they take the hover
            // from any node under them.
            if (ascHover != null || egHov || merchHov) hover = null; // carta/montaria/carrinho da frente ganha no hover
            // While the guide is on, every hover is cleared, so no tooltip shows and no click can
            // learn anything.
            if (treeGuideOn) { hover = null; ascHover = null; egHov = false; merchHov = false; }
            // Rótulos dos ramos e das armas (só com zoom) — depois dos nós
            if (treeZoom > NarrOut)
            {
                // Each branch name is placed 300 tree units out along its branch angle, which is
                // given in degrees.
                for (int g = 0; g < PassiveTree.GroupNames.Length; g++)
                {
                    float ga = PassiveTree.BranchAngle(g) * Mathf.Deg2Rad;
                    Vector2 gp = ToScreen(new Vector2(Mathf.Cos(ga), Mathf.Sin(ga)) * 300f);
                    Gui.Text(new Rect(gp.x - 100, gp.y - TunnelCeil, 200f, 28f), PassiveTree.GroupNames[g], Mathf.RoundToInt(Mathf.Clamp(AltarTopR * treeZoom * 1.5f, 12f, 26f)), PassiveTree.GroupColors[g], TextAnchor.MiddleCenter, 1);
                }
                int fs2 = Mathf.RoundToInt(Mathf.Clamp(GalHoldZ1 * treeZoom * 1.5f, 12f, 28f));
                // Weapon names sit 225 units out from each weapon center. Owned weapons also show
                // level and free points. The weapon in use gets the accent color and "(em uso)";
                // other equipped weapons get "(equipada)".
                foreach (int w in WeaponRegistry.ClassicAll) { if (WeaponRegistry.Removed(w)) continue; Vector2 fld = PassiveTree.WeaponCenter[w]; Vector2 np = ToScreen(fld + fld.normalized * 225f); if (np.x < -200 || np.y < -50 || np.x > Gui.W + 200 || np.y > Gui.H + 50) continue; Color wc = WeaponRegistry.Sample(w).FxColor; bool equip = Save.IsWeaponEquipped(w); Gui.Text(new Rect(np.x - TreeGuideArtS, np.y - FarCell, 360f, 32f), WeaponRegistry.Names[w].ToUpperInvariant() + (Save.OwnsWeapon(w) ? "  Nv " + Save.WeaponLevel(w) + "  •  " + PassiveTree.WeaponPointsFree(Save, w) + " pts" : "") + (w == Save.weapon ? "  (em uso)" : equip ? "  (equipada)" : ""), fs2, w == Save.weapon ? Gui.Accent : wc, TextAnchor.MiddleCenter, 1); }
            }
            // Learning happens on MouseUp and only if the press did not become a drag, so
            // releasing a pan over a node learns nothing.
            if (hover != null && e.type == EventType.MouseUp && e.button == 0 && !treeDragMoved)
            {
                if (PassiveTree.CanTake(Save, hover.id, out string whyNot))
                {
                    // TreeBeginEdit is called before passives is changed, so the change counts as
                    // an unsaved edit (Confirm/Cancel below).
                    TreeBeginEdit();
                    Save.passives.Add(hover.id);
                    // A weapon node's skill goes into the first free key slot. Class skills are
                    // offset by 100 to set them apart from pool skills; for example, classSkill 2
                    // is placed as 102.
                    if (hover.weapon >= 0 && TreeOverride == null) // teclado "solto": a habilidade aprendida na árvore ganha o primeiro espaço livre
                    {
                        EnsureKeySlots();
                        if (hover.kind == PNodeKind.Skill && hover.skill >= 0) PlaceInFreeKey(hover.weapon, hover.skill);
                        else if (hover.classSkill >= 0) PlaceInFreeKey(hover.weapon, 100 + hover.classSkill);
                    }
                    // Stats are reapplied at once so the new node's effect is live while the edit
                    // is still pending.
                    ApplyStats(false); PassiveLearnSound(hover.kind);
                    // The floating name appears only when a player object exists.
                    if (player != null) Fx.Text(hover.name + "!", player.transform.position + Vector3.up * 2.5f, PassiveTree.NodeColor(hover));
                }
                else if (!string.IsNullOrEmpty(whyNot)) Sfx.Play(Snd.Click, 0.4f, RollTime, 0f);
                // The click is consumed even when the node can't be taken, so nothing else handles
                // it.
                e.Use();
            }
            // The drag ends on any MouseUp. This comes after the learn check so treeDragMoved was
            // still valid there.
            if (e.type == EventType.MouseUp) treeDrag = false;
            // Cabeçalho + tooltip
            Gui.Rect(new Rect(0, 0, Gui.W, TravSpawnMin), new Color(0f, 0f, 0f, 0.55f));
            Gui.Text(new Rect(CorruptDonutOuter, AltarTopR, 900f, CorruptCrossL), "ÁRVORE DE PASSIVAS", 36, Gui.Accent, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(CorruptDonutOuter, 64f, 1100f, 28f), "Arraste para mover  •  roda: zoom  •  clique num nó brilhando para aprender  •  cada arma tem sua constelação com 3 habilidades novas e buffs próprios", 16, new Color(1, 1, 1, 0.65f), TextAnchor.UpperLeft, 1);
            // The points panel rect is saved on the instance for use elsewhere.
            int pts = Save.PointsFree; treeUiPoints = new Rect(Gui.W - MqHuntR, 12f, 620f, 86f); // painel de pontos: cliques nele nunca aprendem nada
            // The free-points count pulses between the accent color and white only while points
            // remain.
            Gui.Text(new Rect(Gui.W - 640f, AltarTopR, ReviveWait, CorruptCrossL), "Pontos livres: " + pts + "  /  " + PassiveTree.PointsTotal(Save), AscMax, pts > 0 ? Color.Lerp(Gui.Accent, Color.white, Mathf.PingPong(Time.unscaledTime * 2, 1f)) : Color.white, TextAnchor.UpperRight, 2);
            Gui.Text(new Rect(Gui.W - 640f, 64f, ReviveWait, 28f), TreePointsRule, 16, new Color(1, 1, 1, 0.6f), TextAnchor.UpperRight, 1);
            if (hover != null)
            {
                // CanTake is called again here only to get the reason text for the tooltip.
                bool took = PassiveTree.Has(Save, hover.id); PassiveTree.CanTake(Save, hover.id, out string why);
                string type = hover.kind == PNodeKind.Skill ? "Habilidade nova" : hover.kind == PNodeKind.Buff ? "Buff da arma (1-4)" : hover.kind == PNodeKind.Keystone ? "Pedra angular" : hover.kind == PNodeKind.Notable ? "Notável" : hover.kind == PNodeKind.Entry ? "Entrada da arma" : hover.kind == PNodeKind.Origin ? "Origem" : "Passiva";
                // Height is measured from the wrapped description at 356 px. The box flips to the
                // left of the cursor if it would pass the right edge and is pushed up if it would
                // pass the bottom.
                float th = wrapSmall.CalcHeight(Gui.C(hover.desc ?? ""), 356f); Rect tp = new Rect(mouse.x + AltarTopR, mouse.y + 12f, 380f, 74f + th); if (tp.xMax > Gui.W - 10) tp.x = mouse.x - tp.width - AltarTopR; if (tp.yMax > Gui.H - 10) tp.y = Gui.H - 10f - tp.height;
                Gui.Rect(tp, new Color(0.03f, 0.04f, 0.08f, 0.94f)); Gui.Frame(tp, PassiveTree.NodeColor(hover), 2f);
                Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), hover.name, 20, PassiveTree.NodeColor(hover), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), type, 14, new Color(1, 1, 1, 0.55f), TextAnchor.UpperRight, 1);
                Gui.L(new Rect(tp.x + 12, tp.y + GlHalf, tp.width - SvmFogCell, th + 4f), hover.desc, wrapSmall);
                // The status line shows learned, the CanTake reason, or a prompt to click when
                // CanTake gives no reason.
                string st_ = took ? "Aprendido" : string.IsNullOrEmpty(why) ? "Clique para aprender" : why;
                Gui.Text(new Rect(tp.x + 12, tp.yMax - 28, tp.width - SvmFogCell, 22f), st_, 15, took ? new Color(0.5f, 1f, 0.6f) : (string.IsNullOrEmpty(why) ? Gui.Accent : new Color(1f, 0.6f, 0.5f)), TextAnchor.UpperLeft, 1);
            }
            // Montaria Voadora — tooltip custom (nó gigante, no nível 50)
            if (egHov)
            {
                string egb = "Habilidade de nível " + 50 + ": Montaria Voadora e Espada Voadora.\nAsas: voam e LUTAM no ar (ataques e habilidades saem em linha reta à frente). Essenciais contra as Corrupções Ancestrais gigantes. Você ganha as Asas do Dragão Escarlate.\nEspada Voadora: mais rápida, Q Impulso • E Manobra, mas não ataca.\nEscolha qual sai na tecla - em Companheiros (P) > Montarias Voadoras; Shift + - chama a outra.\nVoando: Espaço sobe • Shift desce.\nNinguém voa perto do mar aberto.";
                float eh = wrapSmall.CalcHeight(Gui.C(egb), 356f); Rect tp = new Rect(mouse.x + AltarTopR, mouse.y + 12f, 380f, EgAnimR + eh); if (tp.xMax > Gui.W - 10) tp.x = mouse.x - tp.width - AltarTopR; if (tp.yMax > Gui.H - 10) tp.y = Gui.H - 10f - tp.height;
                Gui.RoundRect(tp, new Color(0.03f, 0.04f, 0.07f, 0.95f), 10f); Gui.RoundFrame(tp, new Color(1f, TrSitHeight, 0.42f), 2f, 10f);
                Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), "Montaria Voadora", 20, new Color(1f, TrSitHeight, 0.42f), TextAnchor.UpperLeft, 1); Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), "Nível " + 50, PHay, new Color(1, 1, 1, 0.55f), TextAnchor.UpperRight, 1);
                Gui.L(new Rect(tp.x + 12, tp.y + GlHalf, tp.width - SvmFogCell, eh + 4f), egb, wrapSmall);
                // The status line covers three states: learned, below level 50, or ready to learn.
                Rect bq = new Rect(tp.x + 12, tp.yMax - 28f, tp.width - SvmFogCell, 22f); string er = Save.swordArt ? "Aprendida  •  aperte - para voar" : Save.level < 50 ? "Libera no nível " + 50 : "Clique para aprender";
                Gui.Text(bq, er, 14, Save.swordArt ? new Color(0.5f, 1f, 0.6f) : (Save.level >= 50 ? Gui.Accent : new Color(1f, 0.8f, 0.5f)), TextAnchor.UpperLeft, 1);
                // Clicking while the mount tooltip is showing calls LearnSwordArt, but only if it
                // isn't learned yet and the press was not a drag.
                if (!Save.swordArt && e.type == EventType.MouseUp && e.button == 0 && !treeDragMoved) { LearnSwordArt(); e.Use(); }
            }
            // Cartas de Ascensão — tooltip
            if (ascHover != null)
            {
                bool ascd = AscensionTree.Ascended(Save, ascHoverW);
                // Three messages: ascended per AscensionTree. Save.IsAscended false shows the
                // current weapon level. Otherwise the level cap is reached but the class has not
                // been ascended yet.
                string ab = ascd ? "Classe ascendida pelo Ancião Elarion. As passivas de Ascensão dela ficam na aba ASCENSÃO (lá em cima)."
                    : (!Save.IsAscended(ascHoverW) ? "Selo da Ascensão: acende quando a classe chega ao nível " + AscMax + " e é ascendida pelo Ancião Elarion (agora: nível " + Save.WeaponLevel(ascHoverW) + ")."
                    : "Nível " + AscMax + " alcançado! Fale com o Ancião Elarion na Torre Celestial (Himmelstor) para ascender esta classe.");
                // Same placement rule as the node tooltip, with EgAnimR as the fixed height before
                // the wrapped text.
                float ah = wrapSmall.CalcHeight(Gui.C(ab), 356f); Rect tp = new Rect(mouse.x + AltarTopR, mouse.y + 12f, 380f, EgAnimR + ah); if (tp.xMax > Gui.W - 10) tp.x = mouse.x - tp.width - AltarTopR; if (tp.yMax > Gui.H - 10) tp.y = Gui.H - 10f - tp.height;
                Gui.RoundRect(tp, new Color(0.05f, 0.04f, 0.02f, 0.95f), 10f); Gui.RoundFrame(tp, new Color(1f, TrSitHeight, 0.42f), 2f, 10f);
                Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), WeaponRegistry.Names[ascHoverW] + " " + WeaponRegistry.Ascended, 20, new Color(1f, TrSitHeight, 0.42f), TextAnchor.UpperLeft, 1); Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), WeaponRegistry.Names[ascHoverW], PHay, new Color(1, 1, 1, 0.55f), TextAnchor.UpperRight, 1);
                Gui.L(new Rect(tp.x + 12, tp.y + GlHalf, tp.width - SvmFogCell, ah + 4f), ab, wrapSmall);
                Gui.Text(new Rect(tp.x + 12, tp.yMax - 28, tp.width - SvmFogCell, 22f), ascd ? "Ascendida  •  clique para ver as passivas" : "Ainda não ascendida", 14, ascd ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.8f, 0.5f), TextAnchor.UpperLeft, 1);
                // Clicking a card opens the Ascension tab on that weapon, whether or not it has
                // been ascended.
                if (e.type == EventType.MouseUp && e.button == 0 && !treeDragMoved) { treeTab = 1; ascTabWeapon = ascHoverW; e.Use(); }
            }
            // Carrinho do Mercador — tooltip
            if (merchHov)
            {
                string mhb = "Ganha um <b>carrinho</b> que te segue (customizável nas Coleções), com espaço próprio para guardar itens.\n" +
                    "Na aba <b>Carrinho</b> do inventário você põe preço nos itens e <b>abre a sua loja</b>: venda parado na cidade ou andando por aí, sem taxa.\n" +
                    "<b>Z</b> puxa e guarda o carrinho.\n" +
                    "<color=#c8d0e0>Quem chega perto do seu carrinho aperta Y para ver a loja e comprar.</color>\n\n" +
                    "Habilidade de comércio: não gasta ponto da árvore. Aprenda com o guardião do armazém (Bruno em Himmelstor, Lumenrael e os portos Leste e Oeste) por " + CartPrice.ToString("N0") + " Ygras, a partir do nível " + 10 + ".";
                float mh = wrapSmall.CalcHeight(Gui.C(mhb), 356f); Rect tp = new Rect(mouse.x + AltarTopR, mouse.y + 12f, 380f, EgAnimR + mh); if (tp.xMax > Gui.W - 10) tp.x = mouse.x - tp.width - AltarTopR; if (tp.yMax > Gui.H - 10) tp.y = Gui.H - 10f - tp.height;
                Gui.RoundRect(tp, new Color(0.03f, 0.04f, 0.07f, 0.95f), 10f); Gui.RoundFrame(tp, new Color(1f, 0.83f, 0.42f), 2f, 10f);
                Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), "Carrinho do Mercador", 20, new Color(1f, 0.83f, 0.42f), TextAnchor.UpperLeft, 1); Gui.Text(new Rect(tp.x + 12, tp.y + 8, tp.width - SvmFogCell, 26f), "Comércio", PHay, new Color(1, 1, 1, 0.55f), TextAnchor.UpperRight, 1);
                Gui.L(new Rect(tp.x + 12, tp.y + GlHalf, tp.width - SvmFogCell, mh + 4f), mhb, wrapSmall);
                Gui.Text(new Rect(tp.x + 12, tp.yMax - 28f, tp.width - SvmFogCell, 22f), IsMerchant ? "Aprendido  •  Z puxa o carrinho" : "Não aprendido  •  compre no armazém", 14, IsMerchant ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.8f, 0.5f), TextAnchor.UpperLeft, 1);
            }
            float snapBtnY = Gui.H - 76f;
            // Only the targets are set, so the view eases back to the origin at zoom 0.5.
            if (Gui.Button(new Rect(CorruptDonutOuter, snapBtnY, 170f, 52f), "Centro da árvore", Gui.PanelLight, 16)) { treeTargetPan = Vector2.zero; treeTargetZoom = 0.5f; }
            // Uses the loadout panel's weapon tab when one is chosen, otherwise the current
            // weapon. It is clamped to 0..41 before indexing.
            int camWeapon = Mathf.Clamp(loadoutWeaponTab >= 0 ? loadoutWeaponTab : Save.weapon, 0, 41);
            // The pan is (-x, y) because ToScreen flips y: (x,-y)+(-x,y) is zero, so the weapon
            // center lands at screen center.
            if (Gui.Button(new Rect(SideBuildR, snapBtnY, 290f, 52f), "Centralizar " + WeaponRegistry.Names[camWeapon], Gui.PanelLight, PCrystal)) { Vector2 fcc = PassiveTree.WeaponCenter[camWeapon]; treeTargetPan = new Vector2(-fcc.x, fcc.y); treeTargetZoom = 0.8f; }
            // A paid reset applies only above level AscMax and when there is no TreeOverride.
            bool resetPaid = Save.level > AscMax && TreeOverride == null; // até o nível limite: reset grátis
            // These click rects are saved on the instance for use outside this method.
            treeUiReset = new Rect(Gui.W - 300f, 122f, FallFxR, LairRSafe); // caixas de clique dos botões desta aba
            treeUiConfirm = new Rect(Gui.W / 2f - 250f, snapBtnY - 30, 500f, GhX);
            // Reset zeroes every rank and clears all passives at once, marks treeResetPending and
            // reapplies stats. The cost is only noted in the pending message, shown once
            // Confirm/Cancel appears.
            if (Gui.Button(treeUiReset, resetPaid ? "Resetar (" + 5000.ToString("N0") + " Ygras)" : "Resetar (grátis até nv 30)", Gui.PanelLight, 16)) { TreeBeginEdit(); for (int i = 0; i < Save.ranks.Length; i++) Save.ranks[i] = 0; Save.passives.Clear(); treeResetPending = true; ApplyStats(false); Sfx.Play(Snd.Blink, 0.6f, 0.9f); }
            // Confirm and Cancel appear only while treeSnapshot is set.
            if (treeSnapshot != null)
            {
                float edP = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f);
                if (Gui.Button(new Rect(Gui.W / 2f - 250f, snapBtnY, FallFxR, 52f), "Confirmar alterações", Color.Lerp(Gui.Accent, Color.white, edP * 0.15f), 20, true)) TreeConfirm();
                if (Gui.Button(new Rect(Gui.W / 2f + GalHoldZ1, snapBtnY, 230f, 52f), "Cancelar alterações", Gui.PanelLight, PEmber)) TreeRevert();
                // The message mentions the reset cost only when a reset is pending and the reset
                // is paid.
                Gui.Text(new Rect(Gui.W / 2f - 300, snapBtnY - 28f, ReviveWait, SvmFogCell), treeResetPending && resetPaid ? "O reset custa " + 5000.ToString("N0") + " Ygras ao confirmar" : "Alterações não salvas", 15, new Color(1f, RiftClose, 0.5f), TextAnchor.MiddleCenter, 1);
            }
            if (Gui.Button(new Rect(Gui.W - CorruptNeed, snapBtnY, 200f, 52f), "FECHAR (K)", Gui.PanelLight, 20)) showTree = false;
            // The loadout panel is drawn after the tree so it covers the left column that input
            // tests skip with x>470.
            treeUiLoadout = new Rect(30f, 124f, 430f, Gui.H - SideBuildR);
            DrawLoadoutPanel(treeUiLoadout);
            // Tabs and the guide button appear only on the main tree, not under an override.
            if (TreeOverride == null) { DrawTreeTabs(); DrawTreeGuideButton(); }
            // The guide is drawn last, and only on Repaint, so it sits over the whole screen.
            if (treeGuideOn && e.type == EventType.Repaint)
                DrawTreeGuide();
        }
    }
}
