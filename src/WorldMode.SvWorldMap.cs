/*
 * Draws and drives the world-map overlay of the voxel world using immediate-mode GUI, where
 * SvDrawMap runs once per GUI event and handles input and drawing in the same pass. The view is a
 * center plus meters-per-pixel pair: input and buttons change only the target values, and on each
 * Repaint the displayed values ease toward those targets. Map coordinates are world x and z
 * relative to svOrigin, bounded by ±SvmR. SvmScanMarks rebuilds the landmark list from svDiff
 * every 1.5 s. SvmWantDetail starts at most one background Task at a time, held in svmDetTask, to
 * build a sharper texture for the region in view. SvmCorruptCenters groups sampled biome cells
 * into at most two label positions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>MODO MUNDO — mapa do mundo gerado: zoom no ponto, arrasto, névoa do não
    /// explorado, marcos, portal, cama, outros jogadores e destino marcado.</summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Centros das Terras Corrompidas no mapa-base: até 2 grupos (k-médias com k=2).</summary>
        static Vector2[] SvmCorruptCenters(byte[] bio, int GW, int GH, float x0, float z0, float step)
        {
            // Samples every second cell, skipping the outer border, and keeps cells whose biome
            // byte is 11. Each grid index becomes a map position through x0 + (x - 0.5) * step.
            var pts = new List<Vector2>();
            for (int y = 1; y < GH - 1; y += 2)
                for (int x = 1; x < GW - 1; x += 2)
                    if (bio[y * GW + x] == 11)
                        pts.Add(new Vector2(x0 + (x - 0.5f) * step, z0 + (y - 0.5f) * step));
            // With fewer than 6 sampled cells, no center is returned.
            if (pts.Count < 6) return new Vector2[0];
            // Seeds the two centers far apart: ca is the first point and cb is the point farthest
            // from it by squared distance.
            Vector2 ca = pts[0], cb = ca;
            float far = -1f;
            foreach (var p in pts)
            {
                float dd = (p - ca).sqrMagnitude;
                if (dd > far) { far = dd; cb = p; }
            }
            // Runs six fixed k-means passes; a point at equal distance from both centers goes to
            // ca.
            for (int it = 0; it < 6; it++)
            {
                Vector2 sa = Vector2.zero, sb = Vector2.zero;
                int na = 0, nb = 0;
                foreach (var p in pts)
                {
                    if ((p - ca).sqrMagnitude <= (p - cb).sqrMagnitude) { sa += p; na++; }
                    else { sb += p; nb++; }
                }
                // A center whose group is empty keeps its previous position.
                if (na > 0) ca = sa / na;
                if (nb > 0) cb = sb / nb;
                // If every point is nearest ca, a single center is returned right away.
                if (nb == 0) return new[] { ca };
            }
            // Centers closer than 320 units are merged into their midpoint; for example, (0,0) and
            // (300,0) become the single point (150,0).
            if ((ca - cb).magnitude < 320f) return new[] { (ca + cb) * 0.5f };
            return new[] { ca, cb };
        }
        /// <summary>
        /// Converts a world position to map coordinates: x and z relative to svOrigin, with y
        /// dropped.
        /// </summary>
        Vector2 SvmB(Vector3 w) => new Vector2(w.x - svOrigin.x, w.z - svOrigin.z);
        /// <summary>
        /// Linear map from the view to the rect; screen y grows downward while map z grows upward,
        /// hence the 1 - term. A point at the view's center lands on r.center.
        /// </summary>
        static Vector2 SvmToScreen(Rect r, float x0, float z0, float vw, float vh, Vector2 b)
            => new Vector2(r.x + (b.x - x0) / vw * r.width, r.y + (1f - (b.y - z0) / vh) * r.height);
        /// <summary>
        /// Sets the zoom-out limit so the whole 2*SvmR world fits the shorter side of the rect (at
        /// least 100 px), plus 5%. For example, SvmR 1000 and a 800x600 rect give 2000/600*1.05 =
        /// 3.5.
        /// </summary>
        float SvmMaxMpp(Rect r) => 2f * SvmR / Mathf.Max(100f, Mathf.Min(r.width, r.height)) * 1.05f;
        // ---- mapa do mundo -----------------------------------------------------------------
        void SvmEnsureSpawn()
        {
            // Recomputed only when the generator's seed changes. The spawn marker sits at the cell
            // center, and the portal sits 4 cells along x and 3 along z from it.
            if (svGen == null || svmSpawnSeed == svGen.seed) return;
            svmSpawnSeed = svGen.seed;
            var s = svGen.SpawnPoint();               // célula onde nasce/volta o mergulho
            svmSpawnB = new Vector2(s.x + 0.5f, s.z + 0.5f);
            svmPortalB = new Vector2(s.x + 4.5f, s.z + 3.5f);
        }
        /// <summary>Escaneia diff do mundo → marcos (estações/baús/fogueiras), ≤1 por cluster.</summary>
        void SvmScanMarks()
        {
            // The list is rebuilt from scratch each time. The kind values 0, 1 and 2 index
            // SvmMarkCol, SvmMarkGlyph and SvmMarkName.
            svmMarks.Clear();
            foreach (var kv in svDiff)
            {
                int kind;
                switch (kv.Value)
                {
                    case 80: case 81: case 86: kind = 0; break;   // estações de criar
                    case 82: kind = 1; break;                      // baú
                    case 84: kind = 2; break;                      // fogueira
                    default: continue;
                }
                // The diff key is decoded with SvWorldGen.PX and PZ; adding 0.5 centers the mark
                // on the voxel.
                var b = new Vector2(SvWorldGen.PX(kv.Key) + 0.5f, SvWorldGen.PZ(kv.Key) + 0.5f);
                // A mark of the same kind within 6 units (squared distance 36) of an existing one
                // is skipped, using a linear scan over marks already kept.
                bool dup = false;                     // mesma bancada guardada em vários voxels
                for (int i = 0; i < svmMarks.Count; i++)
                    if (svmMarks[i].kind == kind && (svmMarks[i].b - b).sqrMagnitude < 36f) { dup = true; break; }
                if (dup) continue;
                svmMarks.Add(new SvmMark { b = b, kind = kind });
                // Scanning stops once 400 marks are kept, so later entries in svDiff are not
                // listed.
                if (svmMarks.Count >= 400) return;    // teto de marcos
            }
        }
        /// <summary>
        /// Input is handled before drawing so that a zoom or pan is reflected in the same pass.
        /// </summary>
        void SvDrawMap()
        {
            var ev = Event.current;
            // Without a generator or player, the map closes itself.
            if (svGen == null || player == null) { showMap = false; return; }
            MapIcons.Voxel = true;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.06f, 0.7f));
            float sideW = 380f;
            // The map fills the area to the right of the 380-px side panel.
            Rect rr = new Rect(sideW + 40f, 40f, Gui.W - sideW - 80f, Gui.H - 120f);
            // Records a tooltip only when its anchor is inside the map rect.
            void Tip(Vector2 sp, float rad, string title, string sub, Color v)
            { if (rr.Contains(sp)) mapTips.Add(new MapTip { pos = sp, rad = rad, title = title, sub = sub, col = v }); }
            float maxMpp = SvmMaxMpp(rr);
            Vector2 mp = ev.mousePosition;
            SvmEnsureSpawn();
            // On the first pass while svmOpenSeen is false, the view snaps to the player at 1.5
            // m/px, or maxMpp if that is smaller. Setting svmMarksT to 0 forces an immediate mark
            // scan.
            if (!svmOpenSeen)
            {   // ao abrir: centra no jogador com zoom perto
                svmOpenSeen = true; svPanel = 0;
                svmTargetCenter = svmCenter = SvmB(player.transform.position);
                svmTargetMpp = svmMpp = Mathf.Min(1.5f, maxMpp);
                svmDragging = false; svmMarksT = 0f;
            }
            // Marks are rescanned at most every 1.5 s of unscaled time.
            if (Time.unscaledTime > svmMarksT) { svmMarksT = Time.unscaledTime + 1.5f; SvmScanMarks(); }
            // fechar: botão direito fora do mapa
            if (ev.type == EventType.MouseDown && ev.button == 1 && !rr.Contains(mp))
            { showMap = false; ev.Use(); return; }

            // A right-click outside the map has already closed it above, before anything is drawn.
            Gui.Box(new Rect(rr.x - 4, rr.y - 4, rr.width + 8, rr.height + 8), Gui.Panel);
            Gui.Rect(rr, SvmSea);
            // ---- interação: roda aproxima/afasta NO PONTO, arrastar -------------------------
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // Gives frame-rate independent easing: at 60 fps, k ≈ 1 - e^-0.133 ≈ 0.125. Capping dt
            // at 0.05 keeps k at or below about 0.33.
            float k = 1f - Mathf.Exp(-dt * 8f);
            // Easing runs only on Repaint so it advances once per frame, not once per layout or
            // input event.
            if (ev.type == EventType.Repaint)
            {
                svmCenter = Vector2.Lerp(svmCenter, svmTargetCenter, k);
                svmMpp = Mathf.Lerp(svmMpp, svmTargetMpp, k);
            }
            if (rr.Contains(mp))
            {
                if (ev.type == EventType.ScrollWheel)
                {
                    // A positive scroll delta zooms out by 1.18, and a negative one zooms in by
                    // the same factor.
                    float f = ev.delta.y > 0f ? 1.18f : 1f / 1.18f;
                    // zoom no PONTO: o que está sob o cursor fica parado (Google Maps)
                    Vector2 before = ScreenToMap(rr, mp, svmTargetCenter, svmTargetMpp);
                    // Zoom is clamped to 0.3..maxMpp before the after position is measured, so the
                    // anchor stays correct at the limits.
                    svmTargetMpp = Mathf.Clamp(svmTargetMpp * f, 0.3f, maxMpp);
                    Vector2 after = ScreenToMap(rr, mp, svmTargetCenter, svmTargetMpp);
                    // Shifting the target center by before - after keeps the map point under the
                    // cursor fixed.
                    svmTargetCenter += before - after;
                    ev.Use();
                }
                // A drag can only start inside the map, but it continues when the cursor leaves
                // it.
                if (ev.type == EventType.MouseDown && ev.button == 0)
                { svmDragging = true; svmDragMoved = false; svmDragLast = mp; }
            }
            if (ev.type == EventType.MouseDrag && svmDragging)
            {
                Vector2 d = mp - svmDragLast;
                svmDragLast = mp;
                // Any move over 1 px marks the gesture as a drag, so the release is not treated as
                // a click.
                if (d.sqrMagnitude > 1f) svmDragMoved = true;
                // Pixels are converted with the target zoom. Screen x is negated, and screen y is
                // added because map z runs opposite to screen y.
                svmTargetCenter += new Vector2(-d.x, d.y) * svmTargetMpp;
                // Snapping the displayed center keeps the map glued to the cursor with no easing
                // lag.
                svmCenter = svmTargetCenter;          // arrasto é 1:1 (sem rastro no cursor)
                ev.Use();
            }
            if (ev.type == EventType.MouseUp && ev.button == 0)
            {
                // A double-click with no movement centers on the clicked point, measured with the
                // displayed view, and zooms in 2.2x, never below 0.3.
                if (svmDragging && !svmDragMoved && ev.clickCount == 2 && rr.Contains(mp))
                {   // duplo clique (como no Maps) aproxima no ponto
                    svmTargetCenter = ScreenToMap(rr, mp, svmCenter, svmMpp);
                    svmTargetMpp = Mathf.Max(0.3f, svmTargetMpp / 2.2f);
                }
                // Any left release ends the drag, even one outside the map.
                svmDragging = false;
            }
            // limites suaves: o mapa sempre enche a janela
            if (svmTargetMpp > maxMpp) svmTargetMpp = maxMpp;
            // Gives the largest allowed center offset per axis so the view stays inside ±SvmR; it
            // is 0 when the view is wider than the world, pinning the center to 0. For example,
            // SvmR 1000 with 800 px at 2 m/px gives 1000 - 800 = 200.
            float mxX = Mathf.Max(0f, SvmR - rr.width * svmTargetMpp * 0.5f);
            float mxZ = Mathf.Max(0f, SvmR - rr.height * svmTargetMpp * 0.5f);
            svmTargetCenter.x = Mathf.Clamp(svmTargetCenter.x, -mxX, mxX);
            svmTargetCenter.y = Mathf.Clamp(svmTargetCenter.y, -mxZ, mxZ);

            // Drawing uses the displayed values, so it follows the animation while the targets are
            // clamped.
            float vw = rr.width * svmMpp, vh = rr.height * svmMpp;
            float x0 = svmCenter.x - vw / 2f, z0 = svmCenter.y - vh / 2f;
            // The base texture counts only if it was built for the current seed.
            bool haveTex = svmTex != null && svmTexSeed == svGen.seed;
            if (haveTex)
            {
                DrawWorldRectTex(rr, x0, z0, vw, vh, SvmWorldRect, svmTex, Color.white);
                if (svmDetSeed == svGen.seed) // alta res por cima, só no trecho que cobre, com fade
                {
                    // The new detail fades in over 0.22 s after svmDetShownAt, with the previous
                    // detail drawn underneath until the fade completes.
                    float fade = Mathf.Clamp01((Time.unscaledTime - svmDetShownAt) / 0.22f);
                    if (fade < 1f && svmDetPrev != null)
                        DrawWorldRectTex(rr, x0, z0, vw, vh, svmDetPrevRect, svmDetPrev, Color.white);
                    if (svmDet != null)
                        DrawWorldRectTex(rr, x0, z0, vw, vh, svmDetRect, svmDet, new Color(1f, 1f, 1f, fade));
                }
                // Detail is requested only on Repaint, with the view just drawn.
                if (ev.type == EventType.Repaint) SvmWantDetail(x0, z0, vw, vh);
            }
            // névoa do não explorado: uma textura por cima
            if (!svmShowAll && svmFog != null)
            {
                // The fog texture is rebuilt lazily when flagged dirty or missing, and is skipped
                // entirely when svmShowAll is set.
                if (svmFogTexDirty || svmFogTex == null) SvmRebuildFogTex();
                DrawWorldRectTex(rr, x0, z0, vw, vh, SvmWorldRect, svmFogTex, Color.white);
            }
            // BORDA DO MUNDO: onde acaba o chão do gerador
            {
                // The world corner (-SvmR, SvmR) is top-left on screen because map z points up.
                // The border is clipped to the map rect and drawn only if the two overlap.
                Vector2 ze = SvmToScreen(rr, x0, z0, vw, vh, new Vector2(-SvmR, SvmR));
                Vector2 zd = SvmToScreen(rr, x0, z0, vw, vh, new Vector2(SvmR, -SvmR));
                Rect bm = Rect.MinMaxRect(Mathf.Max(ze.x, rr.x), Mathf.Max(ze.y, rr.y),
                                          Mathf.Min(zd.x, rr.xMax), Mathf.Min(zd.y, rr.yMax));
                if (bm.width > 0 && bm.height > 0) Gui.RoundFrame(bm, new Color(0.6f, 1f, 0.55f, 0.25f), 2f, 2f);
            }
            // ---- ÍCONES só do que foi conhecido e está na tela ------------------------------
            mapTips.Clear();
            // Icon size steps with zoom: 26 below 0.8 m/px, 22 below 2, 18 below 4, otherwise 15.
            float g = svmMpp < 0.8f ? 26f : svmMpp < 2f ? 22f : svmMpp < 4f ? 18f : 15f;
            // Terras Corrompidas: halo roxo pulsante onde já foi explorado
            if (haveTex)
            foreach (var c in svmCorruptAt)
            {
                if (!SvmExplored(c)) continue;
                Vector2 sp = SvmToScreen(rr, x0, z0, vw, vh, c);
                if (!rr.Contains(sp)) continue;
                // The halo alpha pulses between 0.5 and 1.0 of its base value.
                float pulse = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 2.4f);
                Gui.RadialGlow(new Rect(sp.x - 90f, sp.y - 30f, 180f, 60f), new Color(0.6f, 0.2f, 0.9f, 0.35f * pulse));
                Gui.Text(new Rect(sp.x - 170, sp.y - 14, 340, 28), "Terras Corrompidas",
                         svmMpp < 3f ? 20 : 16, Color.Lerp(SvmPurple, Color.white, 0.35f), TextAnchor.MiddleCenter, 2);
                Tip(sp, 30f, "Terras Corrompidas", "bioma raro: monstros mais fortes e o minério corrompido", SvmPurple);
            }
            // MARCOS: só os explorados, sem ícones sobrepostos
            svmDrawn.Clear();
            // A mark is skipped if it lies within sqrt(0.8)*ir of an icon already drawn, so
            // earlier marks in the list win. For g = 22, ir is 17.6 and the cutoff is about 15.7
            // px.
            float ir = g * 0.8f;
            foreach (var mk in svmMarks)
            {
                if (!SvmExplored(mk.b)) continue;
                Vector2 sp = SvmToScreen(rr, x0, z0, vw, vh, mk.b);
                if (!rr.Contains(sp)) continue;
                bool near = false;
                foreach (var dpt in svmDrawn)
                    if ((dpt - sp).sqrMagnitude < ir * ir * 0.8f) { near = true; break; }
                if (near) continue;
                svmDrawn.Add(sp);
                MapIcons.LandmarkBadge(sp, SvmMarkCol[mk.kind], ir, SvmMarkGlyph[mk.kind], null);
                Tip(sp, ir * 0.6f, SvmMarkName[mk.kind],
                    mk.kind == 0 ? "estação de criar (bancada, fornalha ou bigorna)"
                    : mk.kind == 1 ? "baú: todos os baús do mundo abrem o seu estoque"
                    : "fogueira: aquece e cozinha", SvmMarkCol[mk.kind]);
            }
            // PORTAL de volta; CAMA sempre que existir
            {
                // The portal is drawn whether or not it has been explored.
                Vector2 ppt = SvmToScreen(rr, x0, z0, vw, vh, svmPortalB);
                if (rr.Contains(ppt))
                {
                    MapIcons.LandmarkBadge(ppt, SvCol, g + 4f, "portal", svmMpp < 2.5f ? "Portal de volta" : null);
                    Tip(ppt, (g + 4f) * 0.6f, "Portal das Sementes", "começo do mundo  •  volta para Drazyg", SvCol);
                }
                if (svInv != null && svInv.hasBed)
                {
                    // The bed's stored block coordinates go through the same world-to-map
                    // conversion as the player.
                    Vector2 bp = SvmToScreen(rr, x0, z0, vw, vh, SvmB(new Vector3(svInv.bx, svInv.by, svInv.bz)));
                    if (rr.Contains(bp))
                    {
                        MapIcons.LandmarkBadge(bp, SvmBedCol, g + 2f, "house", svmMpp < 2.5f ? "Sua cama" : null);
                        Tip(bp, (g + 2f) * 0.6f, "Sua cama", "você renasce aqui", SvmBedCol);
                    }
                }
                foreach (var q in fighters)
                {   // outros jogadores no mundo: seta verde com o nome
                    // Only living remote fighters are shown.
                    if (q == null || !q.remotePlayer || !q.IsAlive) continue;
                    Vector3 qp = q.transform.position;
                    // Fighters are drawn only if their y lies within -3460..-3140 and their map
                    // position is within SvmR + 64.
                    if (qp.y < -3460f || qp.y > -3140f) continue;
                    Vector2 qb = SvmB(qp);
                    if (Mathf.Abs(qb.x) > SvmR + 64f || Mathf.Abs(qb.y) > SvmR + 64f) continue;
                    Vector2 sp = SvmToScreen(rr, x0, z0, vw, vh, qb);
                    if (!rr.Contains(sp)) continue;
                    MapIcons.PlayerArrow(sp, MapIcons.Yaw(q.facing), 24f, new Color(0.55f, 1f, 0.65f));
                    // The name is drawn with Loc.Suspend set, and the previous value is restored
                    // right after.
                    bool q0 = Loc.Suspend; Loc.Suspend = true;
                    Gui.Text(new Rect(sp.x - 90, sp.y + 12, 180, 20), q.displayName, 13, new Color(0.55f, 1f, 0.65f), TextAnchor.UpperCenter, 1);
                    Loc.Suspend = q0;
                }

                // DESTINO MARCADO (clique direito plota; outro no mesmo lugar desplota)
                if (rr.Contains(mp) && ev.type == EventType.MouseDown && ev.button == 1)
                {
                    // Right-clicking within 14 px (14 * mpp map units) of the current waypoint
                    // clears it; otherwise a new one is set there.
                    Vector2 wpt = ScreenToMap(rr, mp, svmCenter, svmMpp);
                    if (svmHasWp && (wpt - svmWp).magnitude < 14f * svmMpp) SvmClearWp(true);
                    else SvmSetWp(wpt);
                    ev.Use();
                }
                if (svmHasWp)
                {
                    // The flag is drawn only while its position falls inside the map rect.
                    Vector2 wsp = SvmToScreen(rr, x0, z0, vw, vh, svmWp);
                    if (rr.Contains(wsp))
                    {
                        MapIcons.LandmarkBadge(wsp, WaypointCol, 26f, "flag", null);
                        Tip(wsp, 14f, "Destino marcado", "botão direito nele tira", WaypointCol);
                    }
                }
                // ---- eu: setinha com a frente (fora da vista, encosta na borda) -----------
                Vector2 psp = SvmToScreen(rr, x0, z0, vw, vh, SvmB(player.transform.position));
                // Inside the view, the arrow shows the player's facing; outside, it points from
                // the center toward the player.
                if (rr.Contains(psp)) MapIcons.PlayerArrow(psp, MapIcons.Yaw(player.facing), 34f);
                else
                {
                    // kk scales the offset so the arrow sits 24 px inside the nearer edge, and
                    // Max(1) avoids division by zero. For example, with an 800x600 rect and d =
                    // (1000, 0), kk = 0.376, placing the arrow 376 px right of center.
                    Vector2 c = rr.center, d = psp - c;
                    float kk = Mathf.Min((rr.width / 2 - 24) / Mathf.Max(1f, Mathf.Abs(d.x)), (rr.height / 2 - 24) / Mathf.Max(1f, Mathf.Abs(d.y)));
                    MapIcons.PlayerArrow(c + d * kk, Mathf.Atan2(d.x, -d.y) * Mathf.Rad2Deg, 26f);
                }
                // Loading text shows while the base texture is missing, or while a detail task is
                // pending.
                if (!haveTex) SvmDrawLoading(rr, "desenhando o mundo...");
                else if (svmDetTask != null) SvmDrawLoading(rr, "detalhando...");
                if (!svmDragging && rr.Contains(mp))   // cartão do bioma SÓ sob o mouse
                {
                    Vector2 bb = ScreenToMap(rr, mp, svmCenter, svmMpp);
                    // The biome card appears only inside the world, over explored ground, and on
                    // Repaint. A positive islTop overrides the biome name, and the biome index is
                    // clamped to 0..13 before reading Names.
                    if (Mathf.Abs(bb.x) <= SvmR && Mathf.Abs(bb.y) <= SvmR && SvmExplored(bb) && ev.type == EventType.Repaint)
                    {
                        var cm = svGen.Column(Mathf.FloorToInt(bb.x), Mathf.FloorToInt(bb.y));
                        string nm = cm.islTop > 0 ? "Ilhas Flutuantes" : SvBiome.Names[Mathf.Clamp((int)cm.biome, 0, 13)];
                        Color bc = cm.islTop > 0 ? new Color(0.8f, 0.96f, 0.72f) : SvGen0Col(cm.biome);
                        mapTips.Add(new MapTip { pos = mp, rad = 0f, title = nm, sub = null, col = bc, area = true });
                    }
                }
                // Tooltips are hidden while dragging.
                if (!svmDragging && rr.Contains(mp)) DrawMapTip(mp, rr);
                // ---- painel do lado esquerdo ----------------------------------------------
                SvmDrawSide(new Rect(30, 40, sideW - 10, Gui.H - 120), maxMpp);
                // ---- rodapé ---------------------------------------------------------------
                float bottom = Gui.H - 66;
                // Footer buttons change only the targets, so the view animates to them.
                if (Gui.Button(new Rect(rr.x, bottom, 180, 46), "Você", Gui.PanelLight, 18))
                {   // centra em você com zoom perto
                    svmTargetCenter = SvmB(player.transform.position);
                    svmTargetMpp = Mathf.Min(1.2f, maxMpp);
                }
                // Centers the map and zooms fully out.
                if (Gui.Button(new Rect(rr.x + 190, bottom, 180, 46), "Mundo inteiro", Gui.PanelLight, 18))
                { svmTargetCenter = Vector2.zero; svmTargetMpp = maxMpp; }
                // The + and - buttons step zoom by 1.5x within 0.3..maxMpp.
                if (Gui.Button(new Rect(rr.x + 380, bottom, 46, 46), "+", Gui.PanelLight, 24))
                    svmTargetMpp = Mathf.Max(0.3f, svmTargetMpp / 1.5f);
                if (Gui.Button(new Rect(rr.x + 432, bottom, 46, 46), "-", Gui.PanelLight, 24))
                    svmTargetMpp = Mathf.Min(maxMpp, svmTargetMpp * 1.5f);
                // Returns at once, so the rest of the footer is not drawn on this pass.
                if (Gui.Button(new Rect(rr.xMax - 190, bottom, 190, 46), "Fechar", Gui.PanelLight, 18))
                { showMap = false; return; }
                // The hint's width is rr.width - 690, and it drops to zero on narrow windows.
                Gui.Text(new Rect(rr.x + 490, bottom, Mathf.Max(0f, rr.width - 690), 46), "Roda: zoom   •   arrastar: mover   •   botão direito: marcar destino   •   M: fechar",
                         15, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleCenter, 1);
                // régua de escala (potência de 10)
                float niceM = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(svmMpp * 160f)));
                // niceM is the largest power of ten not above 160 px worth of meters, so the bar
                // is between 16 and 160 px wide. For example, at 2.5 m/px, 400 m becomes 100 m and
                // a 40-px bar.
                float barW = niceM / svmMpp;
                Gui.Rect(new Rect(rr.x + 16, rr.yMax - 26, barW, 4), Color.white);
                // Values of 1000 or more are shown in km.
                Gui.Text(new Rect(rr.x + 16, rr.yMax - 52, 200, 24), niceM >= 1000 ? (niceM / 1000f) + " km" : niceM + " m", 15, Color.white, TextAnchor.UpperLeft, 1);
            }
        }
        // ---- detalhe sob demanda: textura de alta resolução no que você OLHA, em 2º plano ----
        void SvmWantDetail(float x0, float z0, float vw, float vh)
        {   // gera em 2º plano (Task), um pedido por vez
            // Only one detail request runs at a time; a pending task blocks new ones.
            if (svmDetTask != null || svGen == null) return;
            // Above 3.2 m/px, no detail is built.
            if (svmMpp > 3.2f) return;                  // longe, o mapa-base já cobre
            // Waits until zoom is within 3% of its target and the center within 3 px, so no work
            // starts mid-animation or mid-drag.
            if (Mathf.Abs(svmMpp - svmTargetMpp) > svmTargetMpp * 0.03f) return; // ainda animando zoom
            if ((svmCenter - svmTargetCenter).magnitude > svmMpp * 3f || svmDragging) return;
            // passo de amostragem em células: acompanha o zoom, de 1 a 3
            float step = Mathf.Clamp(Mathf.Floor(svmMpp), 1f, 3f);
            // só a parte visível que está dentro do mundo
            Rect vis = Rect.MinMaxRect(Mathf.Max(x0, -SvmR), Mathf.Max(z0, -SvmR),
                                       Mathf.Min(x0 + vw, SvmR), Mathf.Min(z0 + vh, SvmR));
            // A view entirely outside the world requests nothing.
            if (vis.width <= 0 || vis.height <= 0) return;  // vista toda fora do mundo
            // o detalhe atual já cobre a vista no mesmo passo
            if (svmDetSeed == svGen.seed && svmDet != null && Mathf.Abs(svmDetStep - step) < 0.01f
                && svmDetRect.xMin <= vis.xMin && svmDetRect.yMin <= vis.yMin
                && svmDetRect.xMax >= vis.xMax && svmDetRect.yMax >= vis.yMax) return;
            // Pads the requested area by 20% on each side, clamped to the world, so small pans
            // stay covered by the existing detail.
            float pad = vis.width * 0.2f, padz = vis.height * 0.2f;   // margem de pan
            Rect want = Rect.MinMaxRect(Mathf.Max(vis.xMin - pad, -SvmR), Mathf.Max(vis.yMin - padz, -SvmR),
                                        Mathf.Min(vis.xMax + pad, SvmR), Mathf.Min(vis.yMax + padz, SvmR));
            int dwc = Mathf.CeilToInt(want.width / step);
            int dhc = Mathf.CeilToInt(want.height / step);
            // Coarsens the step until the sample count is at most 630000 or the step reaches 4.
            // For example, 1200x900 cells at step 1 is 1,080,000 samples, while step 2 gives
            // 600x450 = 270,000.
            while ((long)dwc * dhc > 630000 && step < 4f) { step++; dwc = Mathf.CeilToInt(want.width / step); dhc = Mathf.CeilToInt(want.height / step); }
            // Requests under 2 or over 2048 samples per side are dropped.
            if (dwc < 2 || dhc < 2 || dwc > 2048 || dhc > 2048) return;
            // Copies the generator and the numbers into locals so the task does not read fields
            // that change afterward.
            var gen = svGen; float wx = want.xMin, wz = want.yMin, st = step;
            // SvmBuild runs on the thread pool, and svmDetTask holds it until it is cleared.
            svmDetTask = Task.Run(() => SvmBuild(gen, wx, wz, st, dwc, dhc, false));
        }
        void SvmDrawLoading(Rect r, string text)
        {   // três bolinhas pulsantes no canto do mapa
            // The box sits in the top-right corner of the map.
            Rect box = new Rect(r.xMax - 206f, r.y + 12f, 194f, 30f);
            Gui.RoundRect(box, new Color(0.02f, 0.03f, 0.07f, 0.7f), 10f);
            float ph = Time.unscaledTime * 5f;
            for (int i = 0; i < 3; i++)
            {
                // Each dot is phase-shifted by 0.8 rad, and its alpha ranges over 0.35..1.
                float a = 0.35f + 0.65f * Mathf.Max(0f, Mathf.Sin(ph - i * 0.8f));
                Gui.RoundRect(new Rect(box.x + 12f + i * 11f, box.y + 11f, 8f, 8f), new Color(0.6f, 1f, 0.6f, a), 4f);
            }
            Gui.Text(new Rect(box.x + 48f, box.y + 4f, box.width - 54f, 22f), text, 13, new Color(1, 1, 1, 0.8f), TextAnchor.UpperLeft, 0);
        }
    }
}
