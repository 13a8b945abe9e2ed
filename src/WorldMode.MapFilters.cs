/*
 * Draws three parts of the map screens and tracks which territory the player is standing in.
 * World-map markers for NPCs and remote players are placed with MapToScreen, and the Himmelstor
 * sky map runs its own smoothed pan and zoom (skyZoom/skyCenter easing toward
 * skyTargetZoom/skyTargetCenter). The map filter panel flips MapFilter category and material
 * flags, with a scroll offset and a collapsed or open state. Drawing code records hover entries in
 * the shared mapTips list, which DrawMapTip later reads. UpdateTerritory writes terrHere and
 * terrIsleHere, and the HUD title, place name and dominion pill read them back.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Puts a square marker for world point w on the map and skips it when the projected point
        /// falls outside r. A black frame 2 px wider on every side is drawn first, then the
        /// coloured square. For example, size 9 gives a 13×13 backing with a 9×9 square centred on
        /// the point.
        /// </summary>
        private static void MapDot(Rect r, float x0, float z0, float vw, float vh, Vector3 w, Color c, float size)
        {
            Vector2 m = MapToScreen(r, x0, z0, vw, vh, w);
            if (!r.Contains(m)) return;
            Gui.Rect(new Rect(m.x - size / 2 - 2, m.y - size / 2 - 2, size + 4, size + 4), new Color(0, 0, 0, 0.75f));
            Gui.Rect(new Rect(m.x - size / 2, m.y - size / 2, size, size), c);
        }

        /// <summary>
        /// Draws NPC badges, side-quest givers and remote players on the world map, and adds a
        /// hover tip for each marker that lands inside r.
        /// </summary>
        void DrawMapNpcsWorld(Rect r, float x0, float z0, float vw, float vh)
        {
            foreach (var n in npcs)
            {
                if (n == null) continue;
                Vector3 p = n.transform.position;
                // NPCs higher than EgShowR are left off this map. Remote fighters below are
                // filtered with >=, so one standing exactly at that height is also left off.
                if (p.y > EgShowR) continue;
                Vector2 m = MapToScreen(r, x0, z0, vw, vh, p);
                if (!r.Contains(m)) continue;
                // Badge size grows as mapMpp shrinks: under 1.2 gives 28, under 3 gives 22,
                // anything else gives 16. For example, mapMpp 2 gives 22. The same ladder is
                // repeated for the side givers so both kinds of badge match.
                float sz = mapMpp < 1.2f ? 28f : mapMpp < 3f ? 22f : 16f;
                MapIcons.NpcBadge(m, n.role, n.npcName, sz);
                // Name labels appear only in the closest zoom band, where the badge is 28 px.
                if (mapMpp < 1.2f)
                    Gui.Text(new Rect(m.x - 90, m.y + sz / 2 + 2, 180, AltarTopR), n.npcName, PHay, new Color(1, 0.93f, 0.8f), TextAnchor.UpperCenter, 1);
                // The tip's hit radius is half the badge size, so the hover area matches the drawn
                // badge.
                mapTips.Add(new MapTip { pos = m, rad = sz / 2, title = n.npcName, sub = n.role, col = new Color(1f, 0.93f, 0.8f) });
            }
            DrawSideGiversMap(r, x0, z0, vw, vh, mapMpp < 1.2f ? 28f : mapMpp < 3f ? 22f : 16f, withTips: true);
            foreach (var f in fighters)
            {
                // Only remote players that are alive are marked here.
                if (f == null || !f.remotePlayer || !f.IsAlive) continue;
                if (f.transform.position.y >= EgShowR) continue;
                MapDot(r, x0, z0, vw, vh, f.transform.position, new Color(0.55f, RiftClose, 1f), 9);
                // MapDot returns nothing, so the screen point is projected again to place the
                // tooltip, and only when it is inside the map.
                Vector2 m2 = MapToScreen(r, x0, z0, vw, vh, f.transform.position);
                if (r.Contains(m2))
                    mapTips.Add(new MapTip { pos = m2, rad = 8f, title = f.displayName, sub = "Jogador", col = new Color(0.55f, RiftClose, 1f) });
            }
        }

        // ---------------------------------------------- celestial map (Himmelstor) --
        // In the sky near the Fountain & Crystal you see only the sky islands:
        // world ground and structures are hidden (the sky sits above them) while the
        // town/sports props are shown because they really are on the sky's Town Square.
        void DrawSkyMap()
        {
            // Sets the static MapIcons.Voxel flag before any icon in this pass is drawn.
            MapIcons.Voxel = true;
            Event e = Event.current;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.06f, 0.6f));
            // The square map is the screen height minus 140, capped at 880, inside a frame with 14
            // px of padding on each side.
            float mapSize = Mathf.Min(Gui.H - 140, 880);
            Rect frame = new Rect(Gui.W / 2 - mapSize / 2 - 14, 50, mapSize + 28, mapSize + 28);
            Gui.Box(frame, new Color(0.05f, 0.04f, 0.1f, 0.97f), Gui.Electric);
            Rect r = new Rect(frame.x + 14, frame.y + 14, mapSize, mapSize);
            // The sky texture's width is used as the world span of the whole sky map, so a texture
            // pixel and a world unit share one scale in the UV sums below.
            float wmap = skyMinimap.width;
            Vector2 mouse = e.mousePosition;
            // The frame step is capped at 0.05 s so a long hitch cannot make the easing jump all
            // the way to its target.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            if (e.type == EventType.Repaint)
            {
                // smooth the pan/zoom every frame: the view keeps gliding after you stop acting
                float s = 1f - Mathf.Exp(-dt * 9f);
                skyZoom = Mathf.Lerp(skyZoom, skyTargetZoom, s);
                skyCenter = Vector2.Lerp(skyCenter, skyTargetCenter, s);
            }
            // view is how many world units are visible across the map: the whole sky at zoom 1,
            // half of it at zoom 2. vx0 and vz0 are its minimum corner.
            float view = wmap / skyZoom;
            float vx0 = skyCenter.x - view / 2;
            float vz0 = skyCenter.y - view / 2;
            if (r.Contains(mouse))
            {
                if (e.type == EventType.ScrollWheel)
                {
                    // zooming out past the full sky map drops back down to the world map
                    if (e.delta.y > 0 && skyTargetZoom <= 1.001f && gen != null && gen.realm == 0)
                    {
                        GoToWorldFromSky(); e.Use(); return;
                    }
                    // The world point under the cursor is taken with the old view, before the zoom
                    // changes.
                    Vector2 frac = SkyMouseToWorldXZ(mouse, r, vx0, vz0, view);
                    // Each wheel notch multiplies or divides the target zoom by 1.2, clamped to
                    // the range 1 to 14.
                    skyTargetZoom = Mathf.Clamp(skyTargetZoom * (e.delta.y > 0 ? 1f / 1.2f : 1.2f), 1f, 14f);
                    float nv = wmap / skyTargetZoom;
                    // fx and fy are the cursor's fraction across the map, with y flipped because
                    // screen y grows downward while world z grows upward. The new centre keeps the
                    // world point under the cursor fixed. For example, with the cursor at the
                    // right edge (fx 1), nv 100 and frac.x 50, the centre becomes 50 − 0.5·100 =
                    // 0.
                    float fx = (mouse.x - r.x) / r.width;
                    float fy = 1f - (mouse.y - r.y) / r.height;
                    skyTargetCenter = new Vector2(frac.x - (fx - 0.5f) * nv, frac.y - (fy - 0.5f) * nv);
                    e.Use();
                }
                // A left press inside the map starts a drag and clears mapDragMoved, so the
                // release can still count as a click.
                if (e.type == EventType.MouseDown && e.button == 0) { skyDragging = true; skyDragLast = mouse; mapDragMoved = false; }
            }
            // Once a drag has started it keeps following the mouse even outside r, until the left
            // button is released.
            if (e.type == EventType.MouseDrag && skyDragging)
            {
                Vector2 d2 = mouse - skyDragLast;
                skyDragLast = mouse;
                // Any move larger than 1 px (squared length above 1) marks the gesture as a drag,
                // so the release will not count as a click.
                if (d2.sqrMagnitude > 1f) mapDragMoved = true;
                // The pixel delta becomes world units through view / r.width. x is negated so the
                // map follows the cursor, while y is not negated because screen y and world z
                // point in opposite directions.
                skyTargetCenter += new Vector2(-d2.x, d2.y) / r.width * view;
                // The current centre snaps straight to the target, so dragging has no easing lag.
                skyCenter = skyTargetCenter;
                e.Use();
            }
            // The target centre is clamped so the view never leaves the sky map. At zoom 1, maxOff
            // is 0 and the view stays centred.
            float maxOff = wmap / 2 - view / 2;
            skyTargetCenter.x = Mathf.Clamp(skyTargetCenter.x, -maxOff, maxOff);
            skyTargetCenter.y = Mathf.Clamp(skyTargetCenter.y, -maxOff, maxOff);
            // A click is a left release with no drag movement. It is read by the icons below,
            // before skyDragging is cleared.
            bool click = e.type == EventType.MouseUp && e.button == 0 && !mapDragMoved;
            if (e.type == EventType.MouseUp && e.button == 0) skyDragging = false;
            // The sky map is centred on the world origin, running from −wmap/2 to wmap/2 on both
            // axes, and the UV rect is the view's square expressed as fractions of that span.
            float ox = -wmap / 2, oz = -wmap / 2;
            GUI.DrawTextureWithTexCoords(r, skyMinimap,
                new Rect((vx0 - ox) / wmap, (vz0 - oz) / wmap, view / wmap, view / wmap));
            // Icons only record a navigation request while they are drawn. The request is acted on
            // after all drawing, so the frame finishes unless it is the descent.
            string pendingNav = null;
            Vector3 pendingAt = default;
            // ---- sky destination icons ------------------------------------------
            void SkyIcon(Vector3 w, string label, Color col, string navTarget)
            {
                // Draws a star icon with its label to the left. The icon is highlighted when
                // skyMouseWorld[1] lies within AltarTopR horizontally of w. Hovering the 220×40
                // area around the point, or the icon itself, shows a tooltip. Only icons with a
                // navTarget show an ETA and can record a click.
                Vector2 p = SkyWorldToScreen(r, vx0, vz0, view, w);
                bool sel = navTarget != null && skyMouseWorld != null && skyMouseWorld.Length > 1
                           && DescentNav.SkyDistH(skyMouseWorld[1], w) <= AltarTopR;
                Rect dest = new Rect(p.x - 110, p.y - 20, 220, 40);
                Rect ic = new Rect(p.x - 9, p.y - 9, 18, 18);
                Gui.Text(new Rect(p.x - 110, p.y - 9, 96, 18), label, 9, sel ? Color.white : col,
                    TextAnchor.MiddleRight);
                Gui.RoundRect(ic, new Color(0.04f, 0.04f, 0.1f, 0.96f), 5);
                Gui.RoundFrame(ic, sel ? Color.white : col, 1.6f, 5);
                MapIcons.Glyph(new Rect(ic.x + 3, ic.y + 3, 12, 12), "star",
                    sel ? Color.white : col);
                if (r.Contains(mouse) && (dest.Contains(mouse) || ic.Contains(mouse)))
                {
                    Gui.RoundRect(new Rect(mouse.x + 10, mouse.y + 4, 150, 40),
                        new Color(0.06f, 0.05f, 0.12f, 0.97f), 8);
                    string sub = navTarget != null ? DescentNav.EtaText(skyMouseWorld, w)
                                                   : "Rota traçada até aqui.\nImpossível de acessar daqui.";
                    Gui.Text(new Rect(mouse.x + 18, mouse.y + 4, 140, 18), label, 10, col);
                    Gui.Text(new Rect(mouse.x + 18, mouse.y + 22, 140, 18), sub, 9,
                        navTarget != null ? Gui.Electric : Gui.Warn);
                    if (navTarget != null && click) { pendingNav = navTarget; pendingAt = w; }
                }
            }
            // a plain dot on the sky map
            void SkyDot(Vector3 w, Color c, float size)
            {
                // Same marker shape as MapDot, but placed with the sky projection. It is handed to
                // DrawMapNpcs as the dot drawer.
                Vector2 p = SkyWorldToScreen(r, vx0, vz0, view, w);
                if (!r.Contains(p)) return;
                Gui.Rect(new Rect(p.x - size / 2 - 2, p.y - size / 2 - 2, size + 4, size + 4), new Color(0, 0, 0, 0.75f));
                Gui.Rect(new Rect(p.x - size / 2, p.y - size / 2, size, size), c);
            }
            // the whole town of Himmelstor lies under the sky, on the Town Square
            SkyIcon(new Vector3(0, 0, -6), "Fonte e Cristal", Gui.Electric, null);
            SkyIcon(ColoCenter, "Coliseu", Gui.Accent, null);
            if (StageEnabled)
                SkyIcon(StageCenter + new Vector3(0, 0, 4), "Palco Celeste  ♪  " + CurrentArtist.name,
                    new Color(1f, 0.35f, NarrIn), null);
            SkyIcon(new Vector3(-78, 0, 0), "Taverna Dragão Dourado", Gui.Accent, null);
            SkyIcon(new Vector3(60, 0, -66), "Taverna Folha de Prata", Gui.Accent, null);
            SkyIcon(new Vector3(74, 0, GalHoldZ1), "Mercado", Gui.Accent, null);
            SkyIcon(new Vector3(66, 0, -22), "Forja", Gui.Accent, null);
            SkyIcon(new Vector3(-30, 0, -48), "Torre de Oru", Gui.Accent, null);
            SkyIcon(new Vector3(-44, 0, 60), "Treino", Color.white, null);
            // the way back down
            SkyIcon(SkyDescend + new Vector3(0, 0, -7), "Descida  ▼  Drazyg", Gui.Electric,
                gen != null && gen.realm == 0 ? "down" : null);
            // gladiators, NPCs, summons and players, clipped to the sky island
            DrawMapNpcs(sky: true, SkyDot, r, vx0, vz0, view);
            // landmark icons for the permanent places
            {
                // Each landmark badge below is drawn only when its projected point lies inside the
                // map.
                Vector2 pd = SkyWorldToScreen(r, vx0, vz0, view, SkyDescend);
                if (r.Contains(pd)) MapIcons.PortalBadge(pd, new Color(1, 0.82f, 0.4f), TrSpeed, -1);
            }
            {   // arena portal: a world landmark in the centre of town, so it sits plainly on the sky too
                Vector2 pp = SkyWorldToScreen(r, vx0, vz0, view, portalPos);
                if (r.Contains(pp)) MapIcons.LandmarkBadge(pp, new Color(NarrIn, 0.75f, 1f), GlHalf, "swords", "Arena");
            }
            {   // The Game Hall (portal near the fountain)
                Vector2 pg = SkyWorldToScreen(r, vx0, vz0, view, GameHallDoor);
                if (r.Contains(pg)) MapIcons.LandmarkBadge(pg, new Color(0.78f, 0.6f, 1f), TrSpeed, "firework", "Salão de Jogos");
            }
            {   // the karaoke stage
                Vector2 pk = SkyWorldToScreen(r, vx0, vz0, view, KaraokeCenter);
                if (r.Contains(pk)) MapIcons.LandmarkBadge(pk, new Color(1f, NarrIn, 0.75f), GlHalf, "guitar", "Palco  •  Dedos Nervosos");
            }
            if (StageEnabled)
            {   // the season's show on the sky stage
                Vector2 pst = SkyWorldToScreen(r, vx0, vz0, view, StageCenter);
                if (StageEnabled && r.Contains(pst)) MapIcons.LandmarkBadge(pst, new Color(1f, 0.4f, NarrIn), 32, "guitar", null);
            }
            if (hasSkyHomePortal)
            {   // own Home Island portal landmark
                Vector2 phS = SkyWorldToScreen(r, vx0, vz0, view, skyHomePortal);
                if (r.Contains(phS)) MapIcons.LandmarkBadge(phS, HomeCol, 32, "house", "Ilha do Lar");
            }
            if (skyMemorialFound)
            {   // The Memorial of the Fracture (marco fixo no céu)
                Vector2 pmS = SkyWorldToScreen(r, vx0, vz0, view, new Vector3(skyMemorialXZ.x, 0, skyMemorialXZ.y));
                if (r.Contains(pmS)) MapIcons.LandmarkBadge(pmS, new Color(0.78f, 0.66f, 1f), 32, "book", "Memorial da Fratura");
            }
            // Only altars flagged sky appear here, and each is placed at its top point.
            foreach (var ca in corruptAltars) // Corrupt Altar (only on the Himmelstor floor)
                if (ca.sky)
                {   // the marker stands over the altar top, not the ground next to it
                    Vector2 pa = SkyWorldToScreen(r, vx0, vz0, view, ca.top);
                    if (r.Contains(pa)) MapIcons.CorruptAltarBadge(pa, GlHalf, "Altar da Corrupção");
                }
            // Side-quest markers appear only while the player is in the sky. Main-quest targets
            // and targets that are not ok are skipped.
            if (inSky)
                foreach (var t in QuestTargets()) // template side-quest markers (any district / the sky)
                {
                    if (t.main || !t.ok) continue;
                    Vector2 ps = SkyWorldToScreen(r, vx0, vz0, view, t.pos);
                    // MapIcons.SideColor is static, so it is set before each marker to carry that
                    // quest's colour.
                    MapIcons.SideColor = t.col; // mark colour = the NPC's colour (portrait/avatar)
                    if (r.Contains(ps)) MapIcons.SideQuestMarker(ps, SvmFogCell);
                }
            // A main-quest anchor is marked only in the sky. Its tooltip is handed to SkyTipLater
            // instead of being added directly.
            if (MainQuestAnchor(out Vector3 mqap, out string mqsp) && inSky)
            { Vector2 mqs = SkyWorldToScreen(r, vx0, vz0, view, mqap); if (r.Contains(mqs)) { MapIcons.MainQuestMarker(mqs, 28f); SkyTipLater(mqs, MqCur.title, mqsp); } }
            // The player arrow uses the player's facing converted by MapIcons.Yaw, and is drawn
            // only in the sky and inside the map.
            if (player != null && inSky)
            {
                Vector2 pm = SkyWorldToScreen(r, vx0, vz0, view, player.transform.position);
                if (r.Contains(pm)) MapIcons.PlayerArrow(pm, MapIcons.Yaw(player.facing), 32);
            }
            // mapTips is emptied before the landmark tooltips are registered, so DrawMapTip at the
            // end picks only from entries added after this point.
            mapTips.Clear();
            // landmark tooltips (the names are visible, so what they mean is one hover away)
            SkyTip(portalPos, AltarTopR, "Arena  •  PvP",
                "Entre no portal para lutar no Modo Arena contra outros jogadores.",
                new Color(NarrIn, 0.75f, 1f));
            SkyTip(GameHallDoor, AltarTopR, "Salão de Jogos",
                "Salas com o seu personagem: crie uma sala, convide amigos e o grupo, ou jogue na Fila rápida.",
                new Color(0.78f, 0.6f, 1f));
            SkyTip(KaraokeCenter, AltarTopR, "Palco  •  Dedos Nervosos",
                "Toque guitarra ou bateria no ritmo, ou cante no microfone, e suba no ranking. Fale com a DJ Lumi para escolher a música.",
                new Color(1f, NarrIn, 0.75f));
            if (StageEnabled)
                SkyTip(StageCenter, 16, "Palco Celeste",
                    "Show da artista da temporada.", new Color(1f, 0.4f, NarrIn));
            if (hasSkyHomePortal)
                SkyTip(skyHomePortal, AltarTopR, "Portal da Ilha do Lar",
                    "Entre para ir à sua ilha de moradia (construir, plantar e receber visitas). O Mestre de Obras Ademar fica do lado. Também: /ilha no chat.",
                    HomeCol);
            SkyTip(SkyDescend, AltarTopR, "Descida para Drazyg",
                "Círculo mágico que desce do Reino dos Céus para o mundo de Draziland.",
                new Color(1f, 0.82f, 0.4f));
            if (skyMemorialFound)
                SkyTip(new Vector3(skyMemorialXZ.x, 0, skyMemorialXZ.y), AltarTopR, "Memorial da Fratura",
                    "A história de Bresten, o Rei Fraturado, em oito Pedras da Memória, ao lado da Torre Celestial. A Cronista Edda e o Muro dos Nomes ficam lá.",
                    new Color(0.78f, 0.66f, 1f));
            SkyTip(ColoCenter, 16, "Coliseu", "Exibições de gladiadores: assista e aposte.",
                Gui.Accent);
            // Altar tips use GalHoldZ1 as their hover radius. The minimum level 50 is part of the
            // text.
            foreach (var ca in corruptAltars)
                if (ca.sky)
                    SkyTip(ca.top, GalHoldZ1, "Altar da Corrupção",
                        "Grande desafio: enfrente as Corrupções Dimensionais (a partir do nível " + 50 + ")",
                        new Color(0.72f, 0.42f, 1f));
            // The deferred main-quest tip (skyMqPos, skyMqTitle, skyMqSub) becomes a real tip
            // here, then the flag is cleared. It shows only in passes where the flag was set
            // again.
            if (skyMqTip)
                mapTips.Add(new MapTip { pos = skyMqPos, rad = AltarTopR, title = "Missão Principal: " + skyMqTitle, sub = skyMqSub, col = MainGold });
            skyMqTip = false;
            SkyTip(new Vector3(0, 0, -6), 14, "Fonte e Cristal",
                "Centro de Himmelstor. A fonte também é um santuário (ponto de retorno e viagem rápida).",
                Gui.Electric);
            // Tooltips are hidden while dragging and while the cursor is off the map.
            if (!skyDragging && r.Contains(mouse))
                DrawMapTip(mouse, r);
            // The descent request leaves the sky map at once and skips the rest of the drawing.
            if (pendingNav == "down")
            {
                GoToWorldFromSky();
                return;
            }
            if (pendingNav == "zoom") // zoom target: stop at the district and keep the way out in view
            {
                PushMapView();
                skyTargetZoom = Mathf.Max(GainLife, skyTargetZoom);
                skyTargetCenter = new Vector2(pendingAt.x, pendingAt.z);
                Sfx.Play(Snd.Click, 0.5f, 1.2f);
            }
            Gui.Text(new Rect(frame.x - 200, frame.yMax + 6, frame.width + 400, 28),
                "HIMMELSTOR   •   roda: zoom (afastar tudo desce para o mundo)   •   clique num lugar   •   botão direito: voltar   •   M fecha",
                PCrystal, Color.white, TextAnchor.MiddleCenter, 1);
            // The world-map button is offered only in realm 0, the same condition that guards the
            // scroll-out and descent exits.
            if (gen != null && gen.realm == 0 && Gui.Button(new Rect(frame.xMax + GalHoldZ1, frame.y, SideBuildR, 50), "Mapa do mundo  ▼", Gui.PanelLight, PEmber))
                GoToWorldFromSky();
            if (Gui.Button(new Rect(frame.xMax + GalHoldZ1, frame.y + 60, SideBuildR, 50), "Fechar", Gui.PanelLight, PEmber))
                showMap = false;
        }

        // ------------------------------------------------ map filter panel ---
        static Rect MapFilterRect(Rect map)
        {
            // Collapsed, the panel is a 120 px wide tab near the map's top-right corner. Open, it
            // is MapFilterW wide and at most 582 px tall, shrunk to the map height minus
            // SvmFogCell.
            if (!MapFilter.Open)
                return new Rect(map.xMax - 132f, map.y + 12f, 120f, GlHalf);
            float full = 582f;
            return new Rect(map.xMax - MapFilterW - 12f, map.y + 12f, MapFilterW, Mathf.Min(full, map.height - SvmFogCell));
        }

        /// <summary>
        /// True when the mouse is over the panel's current rect, whether it is the tab or the open
        /// panel.
        /// </summary>
        static bool MapFilterBlocks(Rect map, Vector2 mouse)
        {
            return MapFilterRect(map).Contains(mouse);
        }

        /// <summary>
        /// Draws either the collapsed tab or the open filter list and applies clicks straight to
        /// MapFilter. Handled clicks consume the event.
        /// </summary>
        void DrawMapFilterPanel(Rect map)
        {
            Event e = Event.current;
            Vector2 mouse = e.mousePosition;
            Rect pr = MapFilterRect(map);
            if (!MapFilter.Open)
            {
                // Hovering the tab makes it more opaque. A left press opens the panel and ends
                // this pass.
                bool ho = pr.Contains(mouse);
                Gui.RoundRect(pr, new Color(0.03f, 0.05f, 0.1f, ho ? 0.92f : 0.82f), AltarTopR);
                Gui.RoundFrame(pr, new Color(1f, RiftClose, NarrIn, ho ? 0.95f : 0.6f), 1.4f, AltarTopR);
                MapIcons.Glyph(new Rect(pr.x + 12, pr.y + 11, 14, 14), "eye", new Color(1f, 0.9f, 0.6f));
                Gui.Text(new Rect(pr.x + 32, pr.y, pr.width - GlHalf, pr.height), "FILTROS", 15,
                    new Color(1f, 0.92f, 0.8f), TextAnchor.MiddleLeft, 1);
                if (ho && e.type == EventType.MouseDown && e.button == 0)
                {
                    MapFilter.Open = true;
                    Sfx.Play(Snd.Click, 0.5f, 1.15f);
                    e.Use();
                }
                return;
            }
            Gui.RoundRect(pr, new Color(0.03f, 0.05f, 0.1f, 0.9f), 14);
            Gui.RoundFrame(pr, new Color(1f, RiftClose, NarrIn, 0.55f), 1.2f, 14);
            Gui.Text(new Rect(pr.x + 14, pr.y + 8, HeroRaidDrop, SvmFogCell), "FILTROS DO MAPA", 15,
                new Color(1f, 0.92f, 0.8f), TextAnchor.MiddleLeft, 1);
            // minimize: collapses the panel back to its tab
            Rect minR = new Rect(pr.xMax - TrSpeed, pr.y + 8, SvmFogCell, SvmFogCell);
            bool minHo = minR.Contains(mouse);
            Gui.RoundRect(minR, new Color(1f, 1f, 1f, minHo ? 0.2f : 0.08f), 12);
            Gui.Text(minR, "–", PEmber, Color.white, TextAnchor.MiddleCenter, 1);
            // Minimizing returns right away, so the list is not drawn with a stale open state.
            if (minHo && e.type == EventType.MouseDown && e.button == 0)
            {
                MapFilter.Open = false;
                Sfx.Play(Snd.Click, 0.5f, 0.9f);
                e.Use();
                return;
            }
            Rect showAll = new Rect(pr.x + 12, pr.y + LairRSafe, (pr.width - 30) / 2, SvmFogCell);
            Rect hideAll = new Rect(showAll.xMax + 6, showAll.y, showAll.width, SvmFogCell);
            // "Show all" turns on every category below PHay and every ore and wood material. "Hide
            // all" clears only the category flags, so material choices survive it.
            if (FilterPill(showAll, "Mostrar tudo", mouse, e))
            {
                for (int k = 0; k < PHay; k++) MapFilter.Set((MapFilter.F)k, true);
                foreach (int m in MapFilter.OreMats) MapFilter.SetMat(m, true);
                foreach (int m in MapFilter.WoodMats) MapFilter.SetMat(m, true);
            }
            if (FilterPill(hideAll, "Esconder tudo", mouse, e))
                for (int k = 0; k < PHay; k++) MapFilter.Set((MapFilter.F)k, false);
            Rect rowsRect = new Rect(pr.x + 6, pr.y + ExploreRadius, pr.width - 12, pr.height - 76);
            // The list height is fixed at 470. The scroll offset is clamped again on every pass
            // because the panel height can change with the map size.
            float contentH = 470f;
            float maxScroll = Mathf.Max(0, contentH - rowsRect.height);
            if (rowsRect.Contains(mouse) && e.type == EventType.ScrollWheel)
            {
                mapFilterScroll = Mathf.Clamp(mapFilterScroll + e.delta.y * AltarTopR, 0f, maxScroll);
                e.Use();
            }
            mapFilterScroll = Mathf.Clamp(mapFilterScroll, 0f, maxScroll);
            // Inside the clip, positions are relative to rowsRect, so the mouse position is read
            // again after BeginClip.
            GUI.BeginClip(rowsRect);
            Vector2 om = Event.current.mousePosition;
            float oy = -mapFilterScroll;
            for (int k = 0; k < PHay; k++)
            {
                var f = (MapFilter.F)k;
                Rect row = new Rect(0, oy, rowsRect.width, 28);
                bool on = MapFilter.On(f);
                // Hover also requires the mouse to be inside the clip's vertical bounds, so rows
                // scrolled out of view cannot be hovered or clicked.
                bool inRow = row.Contains(om) && om.y >= 0 && om.y <= rowsRect.height;
                Color col = MapFilter.Cols[k];
                if (inRow) Gui.RoundRect(row, new Color(1f, 1f, 1f, 0.07f), 8);
                Rect sw = new Rect(row.xMax - 46, row.y + 6, GlHalf, 16);
                Gui.RoundRect(sw, on ? new Color(col.r, col.g, col.b, 0.55f) : new Color(1f, 1f, 1f, 0.12f), 8);
                // The switch knob sits at the right end when the category is on and at the left
                // when it is off.
                Gui.RoundRect(new Rect(on ? sw.xMax - 15 : sw.x + 1, sw.y + 1, 14, 14),
                    on ? Color.white : new Color(0.8f, 0.72f, 0.78f), 7);
                MapIcons.Glyph(new Rect(row.x + 8, row.y + 7, 14, 14), MapFilter.Glyphs[k], on ? col : new Color(0.55f, 0.57f, 0.62f));
                Gui.TextFit(new Rect(row.x + 30, row.y, row.width - 86, row.height), MapFilter.Names[k], 14,
                    on ? Color.white : new Color(1f, 1f, 1f, NarrIn), TextAnchor.MiddleLeft, 1);
                if (inRow && e.type == EventType.MouseDown && e.button == 0)
                {
                    MapFilter.Set(f, !on);
                    // The click pitch is lower when switching off (0.9) than when switching on
                    // (1.15).
                    Sfx.Play(Snd.Click, NarrIn, on ? 0.9f : 1.15f);
                    e.Use();
                }
                // Each row advances 30 px: 28 for the row and 2 of spacing.
                oy += 30;
                // materials: each ore / wood can be hidden on its own too, in a line under its row
                if (f == MapFilter.F.Ores || f == MapFilter.F.Trees)
                {
                    int[] mats = f == MapFilter.F.Ores ? MapFilter.OreMats : MapFilter.WoodMats;
                    float left = 30f;
                    float size = SvmFogCell;
                    for (int j = 0; j < mats.Length; j++)
                    {
                        int m = mats[j];
                        Rect cell = new Rect(left + j * (size + 3), oy + 2, size, size);
                        // A material only counts as showing when both its own flag and its
                        // category are on.
                        bool showing = MapFilter.Mat(m) && on;
                        bool inCell = cell.Contains(om) && om.y >= 0 && om.y <= rowsRect.height;
                        Gui.RoundRect(cell, new Color(1f, 1f, 1f, inCell ? 0.2f : (showing ? 0.12f : 0.04f)), 6);
                        if (showing) Gui.RoundFrame(cell, new Color(Materials.Colors[m].r, Materials.Colors[m].g, Materials.Colors[m].b, 0.9f), 1.2f, 6);
                        Texture2D ic = f == MapFilter.F.Ores ? ResIcons.Ore(m) : ResIcons.Wood(m);
                        // Textures are drawn only on Repaint. GUI.color is saved and restored so
                        // the dimmed tint does not leak into later drawing.
                        if (ic != null && e.type == EventType.Repaint)
                        {
                            Color prev = GUI.color;
                            GUI.color = showing ? Color.white : new Color(0.6f, 0.6f, 0.65f, 0.4f);
                            GUI.DrawTexture(new Rect(cell.x + 2, cell.y + 2, size - 4, size - 4), ic);
                            GUI.color = prev;
                        }
                        if (inCell)
                        {
                            // Hovering a cell clears mapTips, so the map tooltip gives way to the
                            // material caption drawn under the cell line.
                            mapTips.Clear();
                            Gui.Text(new Rect(0, oy + size + 4, rowsRect.width, 16), Materials.Names[m] + (showing ? "  •  visível" : "  •  escondido"),
                                12, Materials.Colors[m], TextAnchor.MiddleCenter, 1);
                        }
                        if (inCell && e.type == EventType.MouseDown && e.button == 0)
                        {
                            // Clicking a material while its category is off turns the category on.
                            // Because showing was false, the material is then set visible. With
                            // the category on, the click simply flips the material.
                            if (!on) MapFilter.Set(f, true);
                            MapFilter.SetMat(m, !(MapFilter.Mat(m) && on));
                            Sfx.Play(Snd.Click, 0.4f, 1.2f);
                            e.Use();
                        }
                    }
                    // The material line adds GlHalf of height below its category row.
                    oy += GlHalf;
                }
            }
            GUI.EndClip();
        }

        /// <summary>
        /// Draws a hover-highlighted pill. It returns true and consumes the event on a left press
        /// inside it.
        /// </summary>
        static bool FilterPill(Rect r, string label, Vector2 mouse, Event ev)
        {
            bool ho = r.Contains(mouse);
            Gui.RoundRect(r, new Color(1f, 1f, 1f, ho ? 0.18f : 0.07f), 12);
            Gui.RoundFrame(r, new Color(1, 1, 1, ho ? 0.5f : 0.22f), 1f, 12);
            Gui.TextFit(new Rect(r.x + 4, r.y, r.width - 8, r.height), label, 12, Color.white, TextAnchor.MiddleCenter, 1);
            if (ho && ev.type == EventType.MouseDown && ev.button == 0)
            {
                Sfx.Play(Snd.Click, NarrIn, 1.05f);
                ev.Use();
                return true;
            }
            return false;
        }

        // ----------------------------------------------- territories -------

        // Which colony / sector the player stands on, plus the fixed banner
        // when they cross into a new territory.
        void UpdateTerritory(Vector3 p)
        {
            // Outside realm 0, in the sky, in a dungeon, or with no player, both territory indices
            // are −1, so the HUD title and place name show nothing.
            if (gen == null || gen.realm != 0 || inSky || inDungeon || player == null)
            {
                terrHere = terrIsleHere = -1;
                return;
            }
            int isle = WorldTerritories.IslandAt(p.x, p.z);
            terrIsleHere = isle;
            // The sector index is island × 3 + sector. For example, island 2 sector 1 gives 7. Off
            // any island it is −1.
            terrHere = isle >= 0 ? isle * 3
                                 + WorldTerritories.SectorAt(isle, p.x, p.z) : -1;
            // Leaving every island resets terrBannerLast, so coming back to the same sector shows
            // its banner again.
            if (isle < 0) { terrBannerLast = -1; return; }
            // A banner needs a sector change and more than 4 s since the last one. A change inside
            // that window leaves terrBannerLast alone, so the banner appears on a later call once
            // the 4 s have passed.
            if (terrHere != terrBannerLast && Time.time - terrBannerAt > 4f)
            {
                terrBannerLast = terrHere; terrBannerAt = Time.time;
                var t = WorldTerritories.Get(terrHere);
                if (t != null) Fx.Banner(t.upperName, t.bannerSub, t.StateColor, 2.8f);
            }
        }

        // What the HUD location pill names: the sector, else the colony.
        string TerritoryPlaceName()
        {
            // The sector name wins, then the island name. Off any island the result is null.
            if (terrHere >= 0) return WorldTerritories.Get(terrHere).name;
            if (terrIsleHere >= 0) return WorldTerritories.IslandName(terrIsleHere);
            return null;
        }

        // The badge drawn on a dominion card.
        string TerritoryPill(Territory t)
        {
            // Contested territories show the countdown, or "em disputa" when there is no end time.
            // Dominated ones show the owner's guild tag, or "domínio". Any other state shows
            // "livre".
            switch (t.state)
            {
                case TerritoryState.EmContestacao:
                    return TerritoryTimer(t) ?? "em disputa";
                case TerritoryState.Dominado:
                    return t.owner != null && !string.IsNullOrEmpty(t.owner.guildTag) ? t.owner.guildTag : "domínio";
                default:
                    return "livre";
            }
        }

        // The dispute shows how long is left; the text is rebuilt only when
        // the remaining seconds change.
        string TerritoryTimer(Territory t)
        {
            // Text is cached per territory id in arrays sized to WorldTerritories.Count, and the
            // arrays are rebuilt when that count changes. A cached string is rebuilt only when its
            // seconds value changes.
            if (t.state != TerritoryState.EmContestacao || t.contestEnd <= 0) return null;
            int n = WorldTerritories.Count;
            if (terrTimerText == null || terrTimerText.Length != n)
            {
                terrTimerText = new string[n];
                terrTimerSec = new int[n];
                for (int i = 0; i < n; i++) terrTimerSec[i] = -1;
            }
            int left = t.ContestSecondsLeft;
            if (terrTimerSec[t.id] != left || terrTimerText[t.id] == null)
            {
                terrTimerSec[t.id] = left;
                // Hours appear only when non-zero. For example, 3725 s gives "1:02:05" and 125 s
                // gives "2:05".
                int h = left / 3600, m = left / 60 % 60, s = left % 60;
                terrTimerText[t.id] = "em disputa  •  " + (h > 0 ? h + ":" + m.ToString("00") + ":" + s.ToString("00")
                                                                 : m + ":" + s.ToString("00"));
            }
            return terrTimerText[t.id];
        }

        // A slim banner for the patch the player is standing on.
        bool DrawTerritoryZoneTitle(Rect r)
        {
            // Returns false off any island, so the caller can skip the banner. On an island
            // outside any sector, the stripe uses FreeColor and the pill reads "território".
            if (terrIsleHere < 0) return false;
            Territory t = terrHere >= 0 ? WorldTerritories.Get(terrHere) : null;
            Color c = t != null ? t.StateColor : WorldTerritories.FreeColor;
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.09f, 0.62f), 12);
            Gui.RoundRect(new Rect(r.x, r.y + 8, 4, r.height - 16), c, 2);
            Gui.TextFit(new Rect(r.x + 14, r.y, r.width - 124, r.height), TerritoryPlaceName(), PCrystal, Color.white,
                TextAnchor.MiddleLeft, 1);
            Rect pill = new Rect(r.xMax - 106, r.y + 8, 98, 22);
            Gui.RoundRect(pill, new Color(c.r, c.g, c.b, 0.22f), 11);
            Gui.RoundFrame(pill, new Color(c.r, c.g, c.b, 0.8f), 1f, 11);
            Gui.TextFit(pill, t != null ? TerritoryPill(t) : "território", 12, c, TextAnchor.MiddleCenter, 1);
            return true;
        }

        // Regions for the world map: one per colony.
        void AddTerritoryMapRegions()
        {
            // Adds one map region per island, centred on its converted centre, with span set to
            // the island's diameter (r × 2).
            for (int i = 0; i < WorldTerritories.IslandCount; i++)
            {
                var isle = WorldTerritories.IslandData(i);
                mapRegions.Add(new MapRegion
                {
                    name = isle.name, zone = isle.zone,
                    pos = WorldGen.ToWorld3(isle.c), span = isle.r * 2f,
                    extra = WorldTerritories.IslandInfo(i), terrIsle = i,
                });
            }
        }

        // 2D segment on the map, rotated to run from a to b.
        static void TerrMapLine(Vector2 a, Vector2 b, float w, Color c)
        {
            // Segments shorter than 0.5 are skipped. The rect is drawn along +x from a with length
            // len and thickness w, then rotated about a by the line's angle. For example, a (0,0)
            // to b (10,10) gives length about 14.1 at 45°. GUI.matrix is saved and restored so
            // later drawing is not rotated.
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.5f) return;
            float deg = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            Matrix4x4 keep = GUI.matrix;
            GUIUtility.RotateAroundPivot(deg, a * Gui.Scale);
            Gui.Rect(new Rect(a.x, a.y - w / 2, len, w), c);
            GUI.matrix = keep;
        }
    }
}
