/*
 * Draws the full-screen overworld map and handles its input in a single IMGUI pass. Right-clicks
 * are checked first: they cancel a pending shrine prompt or close the map. The corruption, dungeon
 * instance, other-realm and sky views each draw their own map and return early. Otherwise the pass
 * eases the shown view toward the target view on Repaint, applies wheel zoom and drag panning to
 * the targets, and clamps them to the realm's bounds. It then draws the terrain, the markers with
 * their hover entries, the region labels, the waypoint, the filter panel, the region list, the
 * buttons and the scale bar. Handlers that call e.Use() hide the event from every later check, so
 * the order of the steps matters.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ----- Mapinha -----
        private void DrawMap()
        {
            Event e = Event.current;
                // This is true only when the plain overworld map below will be drawn, meaning no
                // dungeon, other-realm or sky view takes over. Only in that case are right-clicks
                // inside mapArea kept for the waypoint handler further down.
                bool mapFogGate = !inDungeon && (!mapOtherRealm || gen == null) && (!mapSkyView || skyMinimap == null);
                // This is the region tested for right-clicks before the real map rect r exists. A
                // right-click inside it is left alone here so it can become a waypoint instead of
                // closing the map.
                Rect mapArea = new Rect(LumberRegrow, CorruptDonutOuter, Gui.W - 380f - EgAnimR, Gui.H - 120f);
            // A right-click while a shrine prompt is open only dismisses the prompt. e.Use() turns
            // the event type into Used, so the next check does not also close the map.
            if (shrineAsk >= 0 && e.type == EventType.MouseDown && e.button == 1)
                {
                    shrineAsk = -1;
                    e.Use();
                }
                if (e.type == EventType.MouseDown && e.button == 1)
                {
                    // When a special view is active, any right-click goes back. On the normal map,
                    // only right-clicks outside mapArea go back.
                    if (!mapFogGate || !mapArea.Contains(e.mousePosition))
                    {
                        MapBack();
                        e.Use();
                    }
                }
            // Each special context draws its own map and returns, so none of the code below runs.
            // Corruption is checked first, so it wins over the others.
            if (inCorruption) { DrawCorruptionMap(); return; }
            if (inDungeon) { DrawInstanceMap(); return; }
            if (mapOtherRealm && gen != null) { DrawOtherRealmMap(); return; }
            if (mapSkyView && skyMinimap != null) { DrawSkyMap(); return; }
            // The region label list is built lazily the first time it is needed here.
            if (mapRegions == null) BuildMapRegions();

            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.06f, RollTime));
                float panelW = 380f;
                Rect r = new Rect(panelW + CorruptDonutOuter, CorruptDonutOuter, Gui.W - panelW - EgAnimR, Gui.H - 120f);
                Gui.Box(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), Gui.Panel);
                Gui.Rect(r, new Color(0.16f, 0.43f, 0.69f));   // a borda do mapa é o mar
                // The frame time is capped at 0.05 s, so a frame hitch moves the view at most 1 -
                // e^-0.4 ≈ 33% of the way to the target.
                float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                // This is frame-rate independent exponential smoothing. At 60 fps (dt ≈ 0.0167), k
                // ≈ 0.125, so each frame closes about 12.5% of the gap.
                float k = 1f - Mathf.Exp(-dt * 8f);
                // OnGUI runs several events per frame. Easing only on Repaint makes it advance
                // exactly once per frame.
                if (e.type == EventType.Repaint)
                {
                    mapCenter = Vector2.Lerp(mapCenter, mapTargetCenter, k);
                    mapMpp = Mathf.Lerp(mapMpp, mapTargetMpp, k);
                }
                // Realm 0 allows extra space north of the world, and half of it counts toward the
                // fit scale.
                float seaPad = gen.realm == 0 ? 5108f : 0f;
                Rect draz = DrazygOnValhar();
                // In realm 1, valSouth stretches the southern limit so that the Drazyg rectangle
                // fits on the map.
                float valSouth = gen.realm == 1 ? -draz.yMin - WorldGen.Half + 200f : 0f;
                float faceDist = gen.realm == 1
                    ? Mathf.Max(WorldGen.Half, Mathf.Max(-draz.xMin, draz.xMax))
                    : WorldGen.Half;
                // fitM is the largest meters-per-pixel value allowed, which is the fully
                // zoomed-out view. It fits the world into the panel with a 5% margin. For example,
                // in realm 0 with a 1000×800 px panel and Size + seaPad/2 = 8000 m, fitM = 8000 /
                // 800 × 1.05 = 10.5.
                float fitM = gen.realm == 1
                    ? Mathf.Max((WorldGen.Size + valSouth) / r.height, faceDist * 2f / r.width) * 1.05f
                    : (WorldGen.Size + seaPad * 0.5f) / Mathf.Min(r.width, r.height) * 1.05f;
                Vector2 m = e.mousePosition;
                // roda = zoom sobre o mapa.
                if (r.Contains(m) && shrineAsk < 0 && !MapFilterBlocks(r, m))
                {
                    if (e.type == EventType.ScrollWheel)
                    {
                        // Scrolling down zooms out by 1.18, and scrolling up multiplies by 0.847…,
                        // which is about 1/1.18. One notch each way therefore returns to the same
                        // scale before the clamp.
                        float step = e.delta.y > 0f ? 1.18f : 0.84745765f;
                        // The world point under the cursor is measured with the target view before
                        // and after the zoom. In 2D the center then moves by the difference, so
                        // that point stays under the cursor.
                        Vector2 before = ScreenToMap(r, m, mapTargetCenter, mapTargetMpp);
                        // 0.35 is the closest zoom allowed and fitM is the farthest.
                        mapTargetMpp = Mathf.Clamp(mapTargetMpp * step, 0.35f, fitM);
                        Vector2 afterZ = ScreenToMap(r, m, mapTargetCenter, mapTargetMpp);
                        // 3D: mantém foco no centro do mapa (não desloca o mundo ao rolar a roda).
                        if (!Map3DActive(r))
                            mapTargetCenter += before - afterZ;
                        e.Use();
                    }
                    else if (e.type == EventType.MouseDown && e.button == 0)
                    {
                        mapDragging = true; // SOBRE o mapa: arrastar fora dele estava mexendo nele
                        // Clearing this makes a press with no motion count as a click on release.
                        // Shrine, region and double-click handlers all require !mapDragMoved.
                        mapDragMoved = false;
                        mapDragLast = m;
                    }
                }
                if (e.type == EventType.MouseDrag && mapDragging)
                {
                    // The pixel delta is converted to meters through mapTargetMpp. x is negated so
                    // the world follows the cursor. Screen y grows downward while map y grows
                    // north, so y is added unchanged. In 3D, vertical drags move 1.35 times as
                    // far.
                    Vector2 dd = m - mapDragLast;
                    mapDragLast = m;
                    // Moving more than 1 px turns this press into a drag, so its release will not
                    // count as a click.
                    if (dd.sqrMagnitude > 1f) mapDragMoved = true;
                    mapTargetCenter += new Vector2(-dd.x, dd.y * (Map3DActive(r) ? 1.35f : 1f)) * mapTargetMpp;
                    mapCenter = mapTargetCenter; // arrasto com o dedo não desliza: a câmera de baixo seguiria o mapa e o dedo perderia o chão
                    e.Use();
                }
                // Any release ends a drag, even outside the map. A drag can only start inside it.
                if (e.type == EventType.MouseUp) mapDragging = false;
                // mxX is how far the center can move before the view edge passes faceDist. When
                // the view is wider than the world, mxX is 0 and the center is locked to x = 0.
                float mxX = Mathf.Max(0f, faceDist - r.width * mapTargetMpp * 0.5f);
                float mxN = Mathf.Max(0f, WorldGen.Half - r.height * mapTargetMpp * 0.5f);
                mapTargetCenter.x = Mathf.Clamp(mapTargetCenter.x, -mxX, mxX);
                // In realm 1 the southern bound reaches down to Half + valSouth. In realm 0 the
                // view is symmetric at -mxN.
                float boundS = gen.realm == 1
                    ? Mathf.Min(-mxN, -(WorldGen.Half + valSouth) + r.height * mapTargetMpp * 0.5f)
                    : -mxN;
                // The northern bound lets the top edge reach Half + seaPad, which is the sea
                // margin in realm 0.
                float boundN = Mathf.Max(mxN, WorldGen.Half + seaPad - r.height * mapTargetMpp * 0.5f);
                // When the view is taller than the allowed range, the bounds cross. They are
                // collapsed to their midpoint so the center gets one fixed value.
                if (boundS > boundN) { float mid = (boundS + boundN) * 0.5f; boundS = boundN = mid; }
                mapTargetCenter.y = Mathf.Clamp(mapTargetCenter.y, boundS, boundN);
                // fitM is recomputed every pass from the current panel size, so a target set
                // earlier can exceed it. The target is re-capped here.
                if (mapTargetMpp > fitM) mapTargetMpp = fitM;
                // The visible world extents come from the smoothed values, not the targets.
                // Drawing therefore follows the eased view while the input above edits the
                // targets.
                float vw = (r.width) * mapMpp, vh = (r.height) * mapMpp;
                // (x0, z0) is the world coordinate of the view's minimum corner. Every MapToScreen
                // call below projects from it.
                float x0 = mapCenter.x - vw * 0.5f, z0 = mapCenter.y - vh * 0.5f;

                DrawWorldTexture(r, x0, z0, vw, vh);
                // When this returns true, the rest of the pass is skipped: markers, labels,
                // buttons and the scale bar. It also receives the event, so it can act on input.
                if (DrawValharBeyondMist(r, x0, z0, vw, vh, m, e)) return;
                DrawDrazygBeyondMist(r, x0, z0, vw, vh);

                // This banner shows only while choosing a destination for shrine travel.
                if (shrineTravel)
                {
                    Rect tb = new Rect(r.center.x - 300, r.y + 12, ReviveWait, 52);
                    Gui.RoundRect(tb, new Color(0.03f, 0.05f, 0.1f, 0.82f), FarCell);
                    Gui.RoundFrame(tb, new Color(0.4f, 0.95f, 1f, 0.8f), 1.5f, FarCell);
                    Gui.Text(new Rect(tb.x, tb.y + 4, tb.width, 26), "VIAGEM RÁPIDA", 20,
                        new Color(0.55f, 0.97f, 1f), TextAnchor.MiddleCenter, 2);
                    Gui.Text(new Rect(tb.x, tb.y + 28, tb.width, GalHoldZ1), "clique 2x num santuário ativado para viajar", PHay, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
                }

                // The tooltip list is emptied at the start of each pass, so entries from the
                // previous event do not carry over.
                mapTips.Clear();
                // A beacon's pixel radius comes from a world size: size × 0.52 / mapMpp, at least
                // 2, plus 2. The divisor is floored at 0.05 to avoid dividing by zero. For
                // example, size 12 at mapMpp 1.2 gives 5.2 + 2 = 7.2 px.
                System.Action<Vector3, Color, float> drawBeacon = (p, col, size) => {
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, p);
                    if (!r.Contains(s)) return;
                    float cr = Mathf.Max(2f, size * 0.52f / Mathf.Max(0.05f, mapMpp)) + 2f;
                    Gui.RoundRect(new Rect(s.x - cr, s.y - cr, 2 * cr, 2 * cr), new Color(col.r, col.g, col.b, 0.22f), cr);
                };
                DrawTerritoriesOnMap(r, x0, z0, vw, vh, true);
                // Cais/portos: o marcador cresce com o zoom.
                float portMark = mapMpp < 1.2f ? 26f : mapMpp < 3f ? 22f : mapMpp < 8f ? AltarTopR : 15f;
                // The filter is part of the loop condition, so no docks are processed when the
                // Ports filter is off.
                for (int i = 0; i < gen.docks.Count && MapFilter.On(MapFilter.F.Ports); i++)
                {
                    var d = gen.docks[i];
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, d.land);
                    if (!r.Contains(s)) continue;
                    bool big   = BigPort(d);
                    bool hover = !mapDragging && (m - s).sqrMagnitude < portMark * portMark * GlBallR;
                    MapIcons.PortBadge(s, portMark, big, hover);
                    Color pc   = big ? new Color(1f, 0.82f, 0.4f) : new Color(0.55f, 0.8f, 1f);
                    // In realm 0 the first dock gets the shipyard text. Other docks get the
                    // big-port text or the plain pier text.
                    string ptip = i == 0 && gen.realm == 0
                        ? "Porto com estaleiro: compre, chame e personalize seus barcos."
                        : big ? "Pegue um barco para navegar entre as ilhas e os reinos."
                        : "Cais: chame seu barco aqui para navegar até outras ilhas.";
                    MapHover(d.land, portMark * 0.5f, d.name, ptip, pc);
                }
                // Santuários de viagem: os ativados brilham; clique duplo na marca pergunta se quer viajar.
                for (int i = 0; i < gen.shrines.Length && (shrineTravel || MapFilter.On(MapFilter.F.Shrines)); i++)
                {
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, gen.shrines[i]);
                    // The shrine index is mapped to its save slot through gen.ShrineSlot before
                    // the activation flag is read.
                    bool on = Save.shrines[gen.ShrineSlot(i)];
                    if (on && r.Contains(s))
                    {
                        // The shrine the player is traveling from is highlighted and can never be
                        // hovered or picked.
                        bool here  = shrineTravel && i == shrineTravelFrom;
                        // The hover radius is 20 px (400 = 20²). Hover is off while a prompt is
                        // open or a drag is in progress.
                        bool hover = !here && shrineAsk < 0 && (m - s).sqrMagnitude < 400f && !mapDragging;
                        // The pulse runs from 0 to 1. Its phase is offset by the index so shrines
                        // do not pulse in step.
                        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f + i);
                        Color sc = here ? new Color(1f, RiftClose, 0.4f) : ShrineBlue;
                        float sr = (hover ? 22f : FarCell) + pulse * 3f;
                        Gui.RadialGlow(new Rect(s.x - sr * 1.9f, s.y - sr * 1.9f, sr * 3.8f, sr * 3.8f),
                            new Color(sc.r, sc.g, sc.b, hover ? NarrIn : 0.28f));
                        Gui.RoundRect(new Rect(s.x - sr, s.y - sr, sr * 2, sr * 2), new Color(sc.r, sc.g, sc.b, hover ? 0.38f : 0.2f), sr);
                        Gui.RoundFrame(new Rect(s.x - sr, s.y - sr, sr * 2, sr * 2), new Color(sc.r, sc.g, sc.b, 0.95f), RuneTrigger, sr);
                        if (hover || here || i == shrineAsk)
                            Gui.Text(new Rect(s.x - HeroRaidDrop, s.y - sr - 26, CpFieldR, SvmFogCell),
                                     here ? "Você está aqui" : ShrineName(i) + (hover ? "  •  clique 2x para viajar" : ""),
                                     15, sc, TextAnchor.MiddleCenter, 2);
                        // A double-click is detected by hand on release. The first release stores
                        // the shrine and the time. A second release on the same shrine within
                        // NarrIn seconds opens the travel prompt. The stored index is then reset
                        // so a third click starts over.
                        if (hover && e.type == EventType.MouseUp && e.button == 0 && !mapDragMoved)
                        {
                            if (shrineClickIdx == i && Time.unscaledTime - shrineClickT < NarrIn)
                            {
                                shrineClickIdx = -1;
                                shrineAsk = i;
                                Sfx.Play(Snd.Click, 0.6f, 1.15f, 0f);
                            }
                            else { shrineClickIdx = i; shrineClickT = Time.unscaledTime; }
                            // Consuming the release keeps the region-click and double-click zoom
                            // handlers below from also reacting to it.
                            e.Use();
                        }
                    }
                    // Badges and tooltips are drawn for every shrine, including inactive ones.
                    // Only the glow and the click handling are limited to activated shrines.
                    if (r.Contains(s)) MapIcons.ShrineBadge(s, on, AltarTopR);
                    MapHover(gen.shrines[i], 12f, gen.IsCityShrine(i) ? gen.ShrineTitle(i) : "Santuário de viagem",
                        on ? "Liberado: clique 2x para se teleportar para cá (de qualquer lugar)." : "Ainda não liberado: visite para liberar a viagem rápida.",
                        on ? ShrineBlue : new Color(RollTime, 0.75f, 0.8f));
                }
                // The projection is passed in as a lambda so territory shrines use the same view
                // as everything else.
                DrawTerritoryShrinesOnMap(r, p => MapToScreen(r, x0, z0, vw, vh, p), m, e, MapHover);
                bool showDungeons = MapFilter.On(MapFilter.F.Dungeons);
                bool showBosses = MapFilter.On(MapFilter.F.Bosses);
                // Masmorras de instância.
                for (int i = 0; i < gen.dungeonEntrances.Count && showDungeons; i++)
                {
                    // dungeonEntrances and dungeonZones are parallel lists indexed by i.
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, gen.dungeonEntrances[i]);
                    Zone dz = gen.dungeonZones[i];
                    // Level numbers on dungeon badges appear only below 9 meters per pixel.
                    if (r.Contains(s)) MapIcons.DungeonBadge(s, WorldGen.DungeonGlow(dz), SvmFogCell, DungeonLevel(dz), mapMpp < 9f);
                    MapHover(gen.dungeonEntrances[i], FarCell, "Masmorra  ·  Nível " + DungeonLevel(dz),
                        Zones.Name(dz) + " · só monstros de elite, chefe e baú do tesouro. Instância do seu grupo.", WorldGen.DungeonGlow(dz));
                }
                // Masmorras abertas.
                for (int i = 0; i < gen.openEntrances.Count && showDungeons; i++)
                {
                    // openEntrances and openZones are parallel lists in the same way.
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, gen.openEntrances[i]);
                    Zone oz = gen.openZones[i];
                    if (r.Contains(s)) MapIcons.OpenDungeonBadge(s, WorldGen.OpenColor(oz), SvmFogCell, OpenLevel(oz), mapMpp < 9f);
                    MapHover(gen.openEntrances[i], FarCell, WorldGen.OpenName(oz) + "  ·  " + Zones.LevelText(oz),
                        "Masmorra aberta: todos os jogadores juntos, monstros normais da região e muitos minérios.", WorldGen.OpenColor(oz));
                }
                if (gen.hasRaid && showDungeons)
                {
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, gen.raidEntrance);
                    if (r.Contains(s)) MapIcons.RaidBadge(s, new Color(0.48f, 1f, 0.78f), 30f, 20, true);
                    MapHover(gen.raidEntrance, GalHoldZ1, "Raid: Catacumbas de Morthak  ·  Nível 20",
                        "Quatro alas e o Necromante no trono. Leve um grupo.", new Color(0.48f, 1f, 0.78f));
                }
                if (gen.hasIceRaid && showDungeons)
                {
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, gen.iceRaidEntrance);
                    if (r.Contains(s)) MapIcons.RaidBadge(s, new Color(0.55f, 0.9f, 1f), 30f, IceRaidLevel, true);
                    MapHover(gen.iceRaidEntrance, GalHoldZ1, "Raid: Tumba de Gelo  ·  Nível " + IceRaidLevel,
                        "Uma caverna de gelo gigantesca e o Rei do Inverno no trono. Leve um grupo.", new Color(0.55f, 0.9f, 1f));
                }
                // Chefes de região.
                if (showBosses)
                    foreach (var wb in gen.worldBosses)
                    {
                        // The place name is added to the tip only when it is non-empty.
                        MonsterDef md = MonsterDefs.Get(wb.def);
                        Vector2 s = MapToScreen(r, x0, z0, vw, vh, wb.pos);
                        if (r.Contains(s)) MapIcons.BossBadge(s, md.fx, 26f, wb.level, mapMpp < 9f);
                        MapHover(wb.pos, 10f, md.name + "  ·  Nível " + wb.level,
                            "Chefe de região" + (string.IsNullOrEmpty(wb.place) ? "" : " · " + wb.place) + ". Volta 1:30 depois de derrotado.", md.fx);
                    }
                // The final boss marker exists only in realm 0.
                if (gen.realm == 0 && showBosses)
                {
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, gen.bossPos);
                    if (r.Contains(s)) MapIcons.BossBadge(s, new Color(NarrIn, 0.9f, 1f), 32f, 0, false);
                    MapHover(gen.bossPos, 12f, "Dragão do Trovão", "O chefe final de Draziland, no extremo oeste.", new Color(NarrIn, 0.9f, 1f));
                }
                if (gen.realm == 0 && !inSky && MapFilter.On(MapFilter.F.Places))
                foreach (var st in gen.settlements)
                {
                    // Settlements are stored as 2D centers. The ground height is sampled to build
                    // a 3D point for projection and hover.
                    Vector3 p = new Vector3(st.c.x, gen.Ground(st.c.x, st.c.y), st.c.y);
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, p);
                    if (!r.Contains(s)) continue;
                    // Com o mapa longe, os acampamentos somem.
                    if (st.kind == 1 && mapMpp > 9f) continue;
                    // Settlement names are printed beside the badge only below 4 meters per pixel.
                    MapIcons.LandmarkBadge(s, SettleIconCol(st), st.kind == 1 ? GalHoldZ1 : 26f, SettleGlyph(st), mapMpp < 4f ? st.name : null);
                    Color sc = SettleIconCol(st);
                    MapHover(p, TunnelCeil, st.name,
                        (st.kind == 0 ? "Vila" : st.kind == 1 ? "Acampamento" : "Porto") + "  •  zona segura  •  santuário", sc);
                }
                // Portal de retorno à ilha da casa.
                if (hasGroundHomePortal && gen.realm == 0 && !inSky && MapFilter.On(MapFilter.F.Places))
                {
                    Vector2 s = MapToScreen(r, x0, z0, vw, vh, groundHomePortal);
                    if (r.Contains(s)) MapIcons.LandmarkBadge(s, HomeCol, 26f, "house", mapMpp < 9f ? "Ilha do Lar" : null);
                    MapHover(groundHomePortal, TunnelCeil, "Portal da Ilha do Lar",
                             "Entre para ir à sua ilha de moradia (construir, plantar e receber visitas). Também: /ilha no chat.",
                             HomeCol);
                }
                // Marco do Primeiro Herói.
                if (gen.hasHeroSword && MapFilter.On(MapFilter.F.Places))
                {
                    Vector2 hs = MapToScreen(r, x0, z0, vw, vh, gen.HeroSword);
                    if (r.Contains(hs)) MapIcons.LandmarkBadge(hs, HeroGold, 26f, "blade", mapMpp < 9f ? "Espada do Primeiro Herói" : null);
                    MapHover(gen.HeroSword, TunnelCeil, "Espada do Primeiro Herói",
                             "Uma lenda cravada na cratera, com a luz subindo para o céu.", HeroGold);
                }
                // Os chefes dos mares.
                if (gen.realm == 0 && showBosses)
                {
                    // Sea bosses are shown as soft beacons rather than badges.
                    drawBeacon(KrakenHome, VoxelFactory.Hex("ff6a9a"), FarCell);
                    MapHover(KrakenHome, 11f, "Kraken, o Terror do Norte", "Chefe dos mares: enfrente com os canhões do galeão.", VoxelFactory.Hex("ff6a9a"));
                    drawBeacon(DavyHome, VoxelFactory.Hex("6dffc0"), FarCell);
                    MapHover(DavyHome, 11f, "Navio Fantasma", "Chefe dos mares assombrados.", VoxelFactory.Hex("6dffc0"));
                }
                // Baús do tesouro: só aparecem de perto, para não virar ruído no mapa.
                if (mapMpp < 1.6f && MapFilter.On(MapFilter.F.Chests))
                    for (int i = 0; i < gen.chests.Count; i++)
                        if (InMapView(gen.chests[i], x0, z0, vw, vh) && !ChestOpened(gen.ChestBase + i))
                        { drawBeacon(gen.chests[i], new Color(1f, 0.8f, 0.2f), 7f); MapHover(gen.chests[i], 7f, "Baú do tesouro", "Ainda não aberto.", new Color(1f, 0.8f, 0.2f)); }

                DrawMapVeins(r, x0, z0, vw, vh);
                if (MapFilter.On(MapFilter.F.Npcs)) DrawMapNpcsWorld(r, x0, z0, vw, vh);
                // The size of corruption markers steps with zoom at 1.5 and 5 meters per pixel.
                if (MapFilter.On(MapFilter.F.Corruption)) DrawCorruptPointsMap(r, x0, z0, vw, vh,
                    mapMpp < 1.5f ? TrSpeed : mapMpp < 5f ? 28f : 22f, true);
                if (gen.realm == 1)
                {
                    // r.width / vw is pixels per meter, which equals 1 / mapMpp. In realm 1,
                    // overlay points map straight to (x, 0, y).
                    DrawValharOverlay(r, p => MapToScreen(r, x0, z0, vw, vh, new Vector3(p.x, 0f, p.y)), r.width / vw, false, true);
                    DrawWarMapPanel(new Rect(r.x + TunnelCeil, r.y + TunnelCeil, 0f, 0f));
                }
                else
                {
                    // On realm 0, the Valhar overlay is shifted by ValharOnDrazyg so it appears at
                    // its place beyond the mist.
                    var vrr = ValharOnDrazyg();
                    DrawValharOverlay(r, p => MapToScreen(r, x0, z0, vw, vh, new Vector3(vrr.x + p.x, 0f, vrr.y + p.y)), r.width / vw, true, false);
                }
                if (gen.realm == 0 && MapFilter.On(MapFilter.F.Train)) DrawTrainOnMap(r, p => MapToScreen(r, x0, z0, vw, vh, p), mapMpp, true, MapHover);
                // Aurivantus, a capital flutuante.
                if (gen.realm == 0)
                {
                    Vector2 hp = MapToScreen(r, x0, z0, vw, vh, new Vector3(AuriCenter.x, 0f, AuriCenter.y));
                    if (r.Contains(hp))
                    {
                        // The capital's ring has a world radius of TravHubR, converted to pixels
                        // and kept at least 10 px.
                        float hr = Mathf.Max(10f, TravHubR / mapMpp);
                        Gui.RoundFrame(new Rect(hp.x - hr, hp.y - hr, hr * 2, hr * 2), new Color(1f, 0.82f, 0.35f, RiftClose), 2f, hr);
                        Gui.RoundRect(new Rect(hp.x - hr, hp.y - hr, hr * 2, hr * 2), new Color(1f, 0.82f, 0.35f, 0.12f), hr);
                        MapIcons.LandmarkBadge(hp, new Color(1f, 0.82f, 0.35f), mapMpp < 6f ? 26f : GalHoldZ1, "rune", null);
                    }
                    MapHover(new Vector3(AuriCenter.x, 0f, AuriCenter.y), AltarTopR, "Aurivantus",
                        "Capital flutuante dos Primordiais. Escadaria Mágica ao norte; círculo mágico embaixo da ilha.", new Color(1f, 0.82f, 0.35f));
                }
                if (MapFilter.On(MapFilter.F.Party)) DrawPartyOnMap(r, x0, z0, vw, vh, true);
                if (gen.realm == 0)
                {
                    Vector2 tc = MapToScreen(r, x0, z0, vw, vh, WorldGen.TreeCircle);
                    if (r.Contains(tc)) MapIcons.PortalBadge(tc, new Color(NarrIn, 0.92f, 1f), mapMpp < 4f ? TrSpeed : SvmFogCell, 1);
                    MapHover(WorldGen.TreeCircle, FarCell, "Portal para Himmelstor", "O círculo mágico da Árvore Mãe sobe para o Reino dos Céus.", new Color(NarrIn, 0.92f, 1f));
                    // Only altars that are not in the sky are shown on the ground map.
                    foreach (var al in corruptAltars) if (!al.sky) {
                        Vector2 s = MapToScreen(r, x0, z0, vw, vh, al.top);
                        if (r.Contains(s)) MapIcons.CorruptAltarBadge(s, mapMpp < 6f ? 30f : 22f, mapMpp < 4f ? "Altar da Corrupção" : null);
                        MapHover(al.top, FarCell, "Altar da Corrupção", "Grande desafio: enfrente as Corrupções Dimensionais (a partir do nível 50)", new Color(0.72f, 0.42f, 1f));
                    }
                }
                // Seu barco.
                if (boat != null && boat.gameObject.activeSelf) drawBeacon(boat.position, new Color(0.9f, RollTime, 0.4f), 12f);
                // The boat's marker and hover show only while its GameObject is active.
                if (boat != null && boat.gameObject.activeSelf) MapHover(boat.position, 9f, "Seu barco", "", new Color(0.9f, RollTime, 0.4f));
                bool showQuests = MapFilter.On(MapFilter.F.Quests);
                // Áreas de caça das missões.
                if (showQuests)
                    foreach (var qt in QuestTargets())
                    {
                        // Quests without a valid target or without a hunting area are skipped.
                        if (!qt.ok || qt.area <= 0f) continue;
                        Vector2 qs = MapToScreen(r, x0, z0, vw, vh, qt.areaC);
                        float qr = qt.area / Mathf.Max(0.05f, mapMpp);
                        // The area circle is tested against the rect by its bounding box. An area
                        // whose center is off screen but whose edge is visible is still drawn,
                        // though without a tooltip.
                        if (qs.x + qr < r.x || qs.x - qr > r.xMax || qs.y + qr < r.y || qs.y - qr > r.yMax) continue;
                        // The hover hit circle has a minimum radius of 10 px, so small areas can
                        // still be pointed at.
                        bool qHover = (m - qs).magnitude <= Mathf.Max(10f, qr);
                        DrawQuestArea(qs, qr, qHover);
                        if (r.Contains(qs))
                            MapHover(qt.areaC, Mathf.Max(12f, qr), (qt.main ? "Área de caça · Missão Principal: " : "Área de caça · Missão: ") + qt.title, qt.goal, QuestAreaGold);
                    }
                // Marcadores das missões secundárias.
                if (showQuests)
                    foreach (var qt in QuestTargets())
                    {
                        // Main quests are skipped here. Their markers come from MainQuestAnchor
                        // further down.
                        if (qt.main || !qt.ok) continue;
                        Vector2 qs = MapToScreen(r, x0, z0, vw, vh, qt.pos);
                        MapIcons.SideColor = qt.col;
                        if (r.Contains(qs))
                        {
                            if (qt.chron) MapIcons.MainQuestMarker(qs, SvmFogCell);
                            else MapIcons.SideQuestMarker(qs, SvmFogCell);
                        }
                        MapHover(qt.pos, 12f, (qt.craft ? "Missão de ofício: " : qt.chron ? "Missão Principal: " : "Missão: ") + qt.title, qt.goal, qt.col);
                    }
                // Missões principais abandonadas.
                if (showQuests)
                    foreach (var qt in QuestResumeTargets())
                    {
                        Vector2 qs = MapToScreen(r, x0, z0, vw, vh, qt.pos);
                        if (r.Contains(qs)) MapIcons.MainQuestMarker(qs, 22f);
                        MapHover(qt.pos, 12f, "Missão Principal (abandonada): " + qt.title, qt.goal, MainGold);
                    }
                // Only the tooltip is added at this point. The main-quest marker itself is drawn
                // later, so it paints over the region labels and the waypoint.
                if (showQuests && MainQuestAnchor(out Vector3 mqPos, out string mqGoal))
                {
                    Vector2 mqs = MapToScreen(r, x0, z0, vw, vh, mqPos);
                    if (r.Contains(mqs)) MapHover(mqPos, FarCell, "Missão Principal: " + MqCur.title, mqGoal, MainGold);
                }
                // Seta do jogador; fora da vista, fica presa na borda apontando para ele.
                if (player != null && !inSky)
                {
                    Vector2 ps = MapToScreen(r, x0, z0, vw, vh, player.transform.position);
                    if (r.Contains(ps)) MapIcons.PlayerArrow(ps, MapIcons.Yaw(player.facing), TrSpeed);
                    else
                    {
                        // An off-screen player is pinned to the border. t is the smaller scale
                        // that brings dir inside the rect, inset by SvmFogCell. For example, with
                        // a 1000×800 rect, an inset of 20 and dir = (1000, 100), t = min(480/1000,
                        // 380/100) = 0.48, so the arrow sits at c + (480, 48).
                        Vector2 c = r.center;
                        Vector2 dir = ps - c;
                        float t = Mathf.Min((r.width / 2f - SvmFogCell) / Mathf.Max(1f, Mathf.Abs(dir.x)),
                                            (r.height / 2f - SvmFogCell) / Mathf.Max(1f, Mathf.Abs(dir.y)));
                        // Atan2(x, -y) gives 0° when the direction points up the screen, so the
                        // arrow faces the player.
                        MapIcons.PlayerArrow(c + dir * t, Mathf.Atan2(dir.x, -dir.y) * Mathf.Rad2Deg, 26f);
                    }
                }
                for (int ri = 0; ri < mapRegions.Count; ri++)
                {
                    var mr = mapRegions[ri];
                    // Regions smaller than CorruptNeed hide when zoomed out past 4 meters per
                    // pixel.
                    if (mr.span < CorruptNeed && mapMpp > 4f) continue;
                    // These two labels swap at 3 meters per pixel: one shows only when zoomed in,
                    // the other only when zoomed out.
                    if (mr.name == "Castelo do Firmamento" && mapMpp > 3f) continue;
                    if (mr.name == "Reino Corrompido" && mapMpp <= 3f) continue;
                    var s = MapToScreen(r, x0, z0, vw, vh, mr.pos);
                    if (!r.Contains(s)) continue;
                    bool landmark = mr.span >= 500f;
                    int font = landmark ? PObsidian : 16;
                    Rect tr = new Rect(s.x - EgShowR, s.y - TunnelCeil, 300f, 30f);
                    bool over = tr.Contains(m) && !mapDragging;
                    // Label color priority is selected first, then hovered, then the start island,
                    // then white.
                    Color nc = ri == mapSelected ? Gui.Accent : over ? new Color(1f, 0.95f, 0.75f) : mr.zone == Zone.StartIsland ? new Color(1f, 0.9f, 0.6f) : Color.white;
                    Gui.Text(tr, mr.name, font, nc, TextAnchor.MiddleCenter, 2);
                    // Territórios: status da ilha sob o nome.
                    if (mr.terrIsle >= 0)
                        Gui.Text(new Rect(s.x - 170f, s.y + 12f, 340f, 22f), WorldTerritories.IslandStatus(mr.terrIsle),
                                 14, new Color(TrSitHeight, 0.95f, 0.8f, RiftClose), TextAnchor.MiddleCenter, 1);
                    // Mostra o nível da zona embaixo do nome.
                    else if (landmark && mr.zone != Zone.StartIsland && mr.zone != Zone.Ocean)
                        Gui.Text(new Rect(s.x - EgShowR, s.y + 12f, 300f, 22f), Zones.LevelText(mr.zone), 14, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);
                    // A release on the label without a drag selects the region. A shrine click
                    // earlier in the pass has already consumed the event.
                    if (over && e.type == EventType.MouseUp && e.button == 0 && !mapDragMoved) SelectMapRegion(ri);
                }
                // Duplo clique aproxima no ponto. No 3D o clique desprojeta pelo plano do terreno.
                if (r.Contains(m) && !MapFilterBlocks(r, m) && e.type == EventType.MouseUp && e.button == 0 && !mapDragMoved && e.clickCount == 2)
                {
                    // PushMapView runs before the target changes.
                    PushMapView();
                    Vector2 mc;
                    // In 3D, the click is unprojected through CubeMap first and VoxelMapView
                    // second. If neither succeeds, or in 2D, the click is converted with the
                    // target view.
                    mapTargetCenter = Map3DActive(r) && (CubeMap.TryUnproject(r, m, out mc) || VoxelMapView.TryUnproject(r, m, out mc)) ? mc : ScreenToMap(r, m, mapTargetCenter, mapTargetMpp);
                    // The target zoom is divided by RuneTrigger and never goes below 0.35.
                    mapTargetMpp = Mathf.Max(0.35f, mapTargetMpp / RuneTrigger);
                }
                // This handler receives the right-clicks that the top of the pass left alone. In
                // 2D it converts with the shown view rather than the target view, so the waypoint
                // lands where the map was drawn at the moment of the click.
                if (r.Contains(m) && shrineAsk < 0 && !MapFilterBlocks(r, m) && e.type == EventType.MouseDown && e.button == 1)
                {
                    Vector2 mc;
                    SetWaypoint(Map3DActive(r) && (CubeMap.TryUnproject(r, m, out mc) || VoxelMapView.TryUnproject(r, m, out mc)) ? mc : ScreenToMap(r, m, mapCenter, mapMpp));
                    e.Use();
                }

                // The flag is drawn only when a waypoint is set and its position is inside the
                // map.
                if (WaypointHere) { Vector2 s = MapToScreen(r, x0, z0, vw, vh, waypoint); if (r.Contains(s)) { MapIcons.LandmarkBadge(s, WaypointCol, 26f, "flag", null); MapHover(waypoint, TunnelCeil, "Destino marcado", "botão direito nele tira", WaypointCol); } }
                {
                    if (showQuests && MainQuestAnchor(out Vector3 gp, out string gn)) { var ms = MapToScreen(r, x0, z0, vw, vh, gp); if (r.Contains(ms)) MapIcons.MainQuestMarker(ms, 26f); }
                    // These overlays come after every marker so they paint on top. The tooltip is
                    // skipped during a drag, while a prompt is open, or over the filter panel.
                    DrawMapFilterPanel(r);
                    if (!mapDragging && r.Contains(m) && shrineAsk < 0 && !MapFilterBlocks(r, m)) DrawMapTip(m, r);
                    if (gen.detailBusy) DrawMapLoading(r);
                    // The shrine prompt is drawn last, on top of everything. A true result ends
                    // the pass before the region list and the buttons.
                    if (shrineAsk >= 0 && DrawShrineAsk(r)) return;
                }
                DrawMapRegionList(new Rect(30, CorruptDonutOuter, panelW - 10, Gui.H - 120f));

                float my = Gui.H - 66f;
                // This centers on the player's x/z at 1.2 meters per pixel and clears the region
                // selection. Only the targets change, so the view glides there.
                if (Gui.Button(new Rect(r.x, my, TreeGuideArtS, 46), "Você", Gui.PanelLight, PEmber, false))
                    if (player != null)
                    {
                        Vector3 pp = player.transform.position;
                        mapTargetCenter = new Vector2(pp.x, pp.z); mapTargetMpp = 1.200f; mapSelected = -1;
                    }
                // Shows the whole world by resetting the center to the origin and the zoom to
                // fitM.
                if (Gui.Button(new Rect(r.x + TravHubR, my, TreeGuideArtS, 46), "Mundo inteiro", Gui.PanelLight, PEmber, false))
                { mapTargetCenter = Vector2.zero; mapTargetMpp = fitM; mapSelected = -1; }
                // The buttons zoom by a factor of 1.5 within the same range as the wheel, [0.35,
                // fitM].
                if (Gui.Button(new Rect(r.x + 380, my, 46, 46), "+", Gui.PanelLight, 24, false)) mapTargetMpp = Mathf.Max(0.35f, mapTargetMpp / 1.5f);
                if (Gui.Button(new Rect(r.x + 432f, my, 46, 46), "-", Gui.PanelLight, 24, false)) mapTargetMpp = Mathf.Min(fitM, mapTargetMpp * 1.5f);
                if (Gui.Button(new Rect(r.xMax - TravHubR, my, TravHubR, 46), "Fechar", Gui.PanelLight, PEmber, false)) showMap = false;
                Gui.Text(new Rect(r.x + 490, my, r.width - 1110f, 46), "Roda: zoom   •   arrastar: mover   •   clique numa região   •   botão direito: marcar destino", 15, new Color(1, 1, 1, RollTime), TextAnchor.MiddleCenter, 1);

                // régua de escala
                float px = Mathf.Pow(10, Mathf.Floor(Mathf.Log10(mapMpp * HeroRaidDrop))), rw = px / mapMpp;
                Gui.Rect(new Rect(r.x + FarCell, r.yMax - 26, rw, 4), Color.white);
                // Values of 1000 m or more are shown in kilometers, so 1000 prints as "1 km".
                Gui.Text(new Rect(r.x + FarCell, r.yMax - 52, 200, SvmFogCell), px >= 1000 ? (px / 1000f) + " km" : px + " m", 15, Color.white, TextAnchor.UpperLeft, 1);
        }
    }
}
