/*
 * Draws the corner minimap, picking one of four renderings: a cube-map view on the ground surface,
 * a dungeon map, a sky map, or a flat or voxel ground map. Each view is centered on the player. x0
 * and z0 are the world corner of a square MiniView units wide, and every marker is placed through
 * MiniPos or MiniAt, which try the CubeMap and VoxelMapView projections before a flat linear
 * mapping. Markers are drawn first and the player arrow, north label and waypoint input last, so
 * the arrow sits on top. MapIcons.Voxel is a shared flag that is switched on around icon drawing
 * and cleared again afterwards.
 */
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex {
    public partial class WorldMode {
        // === Mapa exploravel: parte jogavel (minimapa), fundo, zonas ===

        void DrawMinimap() {
            // Nothing is drawn until the world generator, its minimap texture and the player all
            // exist.
            if (gen == null || gen.minimap == null || player == null) return;
            Rect panel = new Rect(Gui.W - 304f, GalHoldZ1, 280f, 280f);
            // The cube view is used only on the ground surface; in the sky or in a dungeon the
            // flat panel below is used instead.
            bool cubeView = CubeMap.Enabled && !inSky && !inDungeon;
            // The zoom buttons are drawn before the branch, so they appear in both the cube view
            // and the panel view. Their y position shifts with CompactOn and FounderTitle.
            DrawMiniZoomButtons(Gui.W - 23f, (CompactOn ? 506 : 262) - FounderTitle);
            if (cubeView) {
                DrawCubeMinimap();
                return;
            }
            HudGlass.Panel(panel, FarCell);
            // The map square sits 10 units inside the panel's top-left corner.
            Rect map = new Rect(panel.x + 10f, panel.y + 10f, FallFxR, FallFxR);
            // When DrawDungeonMinimap reports that it drew the map, nothing else on this panel is
            // drawn.
            if (DrawDungeonMinimap(map)) return;

            Vector3 pp = player.transform.position;
            // x0 and z0 are the world corner of the view square, with the player at its center.
            // For example, a player at (400, 120) with MiniView 100 gives x0 = 350 and z0 = 70.
            float x0 = pp.x - MiniView / 2f;
            float z0 = pp.z - MiniView / 2f;
            Vector3 anchor;
            string anchorLabel;

            // The sky branch runs only when a sky texture exists; without one, the ground map
            // below is drawn even while in the sky.
            if (inSky && skyMinimap != null) {
                float size = skyMinimap.width;
                float half = size / 2f;
                // The sky texture is read as spanning world coordinates from -half to +half. With
                // a width of 512 and x0 = -50, the view starts at u = 206/512 and covers
                // MiniView/512 of the texture.
                GUI.DrawTextureWithTexCoords(map, skyMinimap, new Rect((x0 + half) / size, (z0 + half) / size, MiniView / size, MiniView / size));
                foreach (Citizen cit in citizens) {
                    if (cit != null) MiniDot(map, x0, z0, cit.transform.position, new Color(0.8f, 1f, RiftClose), 4f);
                }
                MapIcons.Voxel = true;
                foreach (Npc npc in npcs) {
                    // Only NPCs above height EgShowR appear here; the ground views take the ones
                    // below that height.
                    if (npc != null && npc.transform.position.y > EgShowR) MiniBadge(map, x0, z0, npc, AltarTopR);
                }
                bool inside;
                Vector2 p = MiniPos(map, x0, z0, SkyDescend, out inside);
                if (inside) MapIcons.PortalBadge(p, new Color(1f, 0.82f, 0.4f), 22f, -1);
                p = MiniPos(map, x0, z0, portalPos, out inside);
                if (inside) MapIcons.LandmarkBadge(p, new Color(NarrIn, 0.75f, 1f), GalHoldZ1, "swords", null);
                p = MiniPos(map, x0, z0, GameHallDoor, out inside);
                if (inside) MapIcons.LandmarkBadge(p, new Color(0.78f, 0.6f, 1f), GalHoldZ1, "firework", null);
                p = MiniPos(map, x0, z0, KaraokeCenter, out inside);
                if (inside) MapIcons.LandmarkBadge(p, new Color(1f, NarrIn, 0.75f), GalHoldZ1, "guitar", null);
                p = MiniPos(map, x0, z0, StageCenter, out inside);
                // The stage badge is drawn only while StageEnabled is also true.
                if (inside && StageEnabled) MapIcons.LandmarkBadge(p, new Color(1f, 0.4f, NarrIn), AltarTopR, "guitar", null);
                if (hasSkyHomePortal && MapFilter.On(MapFilter.F.Places)) {
                    p = MiniPos(map, x0, z0, skyHomePortal, out inside);
                    if (inside) MapIcons.LandmarkBadge(p, HomeCol, GalHoldZ1, "house", null);
                }
                foreach (CorruptAltar altar in corruptAltars) {
                    // Altars flagged sky are drawn here; both ground views draw only the others.
                    if (!altar.sky) continue;
                    p = MiniPos(map, x0, z0, altar.top, out inside);
                    if (inside) MapIcons.CorruptAltarBadge(p, 22f, null);
                }
                foreach (Fighter glad in gladiators) {
                    if (glad != null && glad.IsAlive) MiniDot(map, x0, z0, glad.transform.position, glad.teamColor, 7f);
                }
                DrawPartyOnMini(map, x0, z0);
                // The main-quest marker stays on the map even when the objective is far away. The
                // offset from the player is scaled so its larger axis lands just inside the
                // border, which keeps its direction.
                if (MainOnTracker && MainQuestAnchor(out anchor, out anchorLabel)) {
                    Vector2 off = new Vector2(anchor.x - pp.x, anchor.z - pp.z);
                    // Example with MiniView 100: an offset of (200, 50) exceeds the 44 threshold
                    // and is scaled by 43/200 to (43, 10.75), one unit inside the threshold.
                    if (Mathf.Abs(off.x) > MiniView / 2f - 6f || Mathf.Abs(off.y) > MiniView / 2f - 6f)
                        off *= (MiniView / 2f - 7f) / Mathf.Max(Mathf.Abs(off.x), Mathf.Abs(off.y));
                    p = MiniPos(map, x0, z0, new Vector3(pp.x + off.x, 0f, pp.z + off.y), out inside);
                    if (inside) MapIcons.MainQuestMarker(p, FarCell);
                }
                // The waypoint is clamped to the same radius as the quest marker.
                MiniWaypoint(map, x0, z0, pp, MiniView / 2f - 7f, FarCell);
                MapIcons.Voxel = false;
                // The arrow is drawn after Voxel is cleared, so it uses the non-voxel icon style.
                MiniArrow(map, x0, z0, pp);
                Gui.Text(new Rect(map.x, map.y + 2f, map.width, SvmFogCell), "N", PEmber, Color.white, TextAnchor.UpperCenter, 2);
                // Waypoint input is handled after everything else is drawn, using the same view
                // window.
                MiniWaypointInput(map, x0, z0, MiniView);
                return;
            }

            bool drawn = false;
            // With VoxelMapView enabled, the corner view is created on first use and kept in
            // vmCorner. If its Draw returns false, the texture fallback below runs in the same
            // frame.
            if (VoxelMapView.Enabled) {
                if (vmCorner == null) vmCorner = new VoxelMapView("canto", ObjBench, RuneTrigger, 50f);
                drawn = vmCorner.Draw(gen, map, new Vector2(pp.x, pp.z), MiniView3D);
            }
            if (!drawn) {
                // The finer local map is used only when the whole view square lies inside its
                // 256-unit tile. With origin (0,0) and MiniView 100, this accepts x0 from 0 to
                // 156.
                if (gen.localMap != null && x0 >= gen.localMapOrigin.x && z0 >= gen.localMapOrigin.y
                    && x0 + MiniView <= gen.localMapOrigin.x + 256f && z0 + MiniView <= gen.localMapOrigin.y + 256f) {
                    float localSize = 256f;
                    GUI.DrawTextureWithTexCoords(map, gen.localMap, new Rect((x0 - gen.localMapOrigin.x) / localSize, (z0 - gen.localMapOrigin.y) / localSize, MiniView / localSize, MiniView / localSize));
                } else {
                    // Otherwise the world minimap is sampled by shifting world coordinates by
                    // WorldGen.Half and dividing by WorldGen.Size.
                    GUI.DrawTextureWithTexCoords(map, gen.minimap, new Rect((x0 + WorldGen.Half) / WorldGen.Size, (z0 + WorldGen.Half) / WorldGen.Size, MiniView / WorldGen.Size, MiniView / WorldGen.Size));
                }
            }

            // Living monsters are shown as dots; bosses get a different color and a 12-unit dot
            // instead of 6.
            foreach (Fighter mob in fighters) {
                if (mob != null && mob.isMonster && mob.IsAlive)
                    MiniDot(map, x0, z0, mob.transform.position, mob.isBoss ? new Color(RollTime, NarrOut, 1f) : new Color(1f, AltarStepRise, AltarStepRise), mob.isBoss ? 12 : 6);
            }
            bool at;
            Vector2 pos;
            if (MapFilter.On(MapFilter.F.Ports)) {
                foreach (Dock dock in gen.docks) {
                    // Each dock is placed on the map at its land point.
                    pos = MiniPos(map, x0, z0, dock.land, out at);
                    if (at) MapIcons.PortBadge(pos, 15f, BigPort(dock), false);
                }
            }
            if (boat != null && boat.gameObject.activeSelf) MiniDot(map, x0, z0, boat.position, new Color(0.9f, RollTime, 0.4f), 9f);
            foreach (WindRune rune in runesLive) {
                if (rune.go != null) MiniDot(map, x0, z0, rune.pos, RuneWind, 8f);
            }
            pos = MiniPos(map, x0, z0, WorldGen.TreeCircle, out at);
            if (at) MapIcons.PortalBadge(pos, new Color(NarrIn, 0.92f, 1f), 22f, 1);
            if (gen.hasHeroSword) {
                pos = MiniPos(map, x0, z0, gen.HeroSword, out at);
                if (at) MapIcons.LandmarkBadge(pos, HeroGold, GalHoldZ1, "blade", null);
            }
            if (hasGroundHomePortal && MapFilter.On(MapFilter.F.Places)) {
                pos = MiniPos(map, x0, z0, groundHomePortal, out at);
                if (at) MapIcons.LandmarkBadge(pos, HomeCol, GalHoldZ1, "house", null);
            }
            // Because the filter check is part of the loop condition, the loop ends on its first
            // test when shrines are filtered out.
            for (int i = 0; i < gen.shrines.Length && MapFilter.On(MapFilter.F.Shrines); i++) {
                Vector3 shrine = gen.shrines[i];
                // Shrines go through MiniPos like the other markers, so the active projection applies.
                pos = MiniPos(map, x0, z0, shrine, out at);
                // A shrine that falls outside the view is skipped.
                if (!at) continue;
                // The badge's state is read from Save.shrines at the slot that gen.ShrineSlot maps
                // this index to.
                MapIcons.ShrineBadge(pos, Save.shrines[gen.ShrineSlot(i)], 13f);
            }
            if (MapFilter.On(MapFilter.F.Chests)) {
                // builtChests holds indices into gen.chests. A chest gets a dot only while its id,
                // ChestBase plus the index, is absent from Save.chests.
                foreach (int chest in builtChests) {
                    if (!Save.chests.Contains(gen.ChestBase + chest))
                        MiniDot(map, x0, z0, gen.chests[chest], new Color(1f, 0.8f, 0.2f), 6f);
                }
            }
            if (MapFilter.On(MapFilter.F.Npcs)) {
                foreach (Npc npc in npcs) {
                    if (npc != null && npc.transform.position.y < EgShowR) MiniBadge(map, x0, z0, npc, AltarTopR);
                }
            }
            foreach (Fighter remote in fighters) {
                if (remote != null && remote.remotePlayer && remote.IsAlive)
                    MiniDot(map, x0, z0, remote.transform.position, new Color(0.55f, RiftClose, 1f), 8f);
            }
            // The resource range is half of MiniView3D when the voxel view is on, and three
            // quarters of MiniView otherwise.
            DrawMiniResources(map, x0, z0, pp, VoxelMapView.Enabled ? MiniView3D * 0.5f : MiniView * 0.75f, 12f);
            if (MapFilter.On(MapFilter.F.Corruption)) DrawCorruptPointsMini(map, x0, z0, 22f);
            if (MapFilter.On(MapFilter.F.Dungeons)) {
                for (int i = 0; i < gen.dungeonEntrances.Count; i++) {
                    // Entrances are placed through MiniAt, which keeps badges out of a 4% band
                    // along the map edge.
                    if (MiniAt(map, x0, z0, gen.dungeonEntrances[i], out pos))
                        MapIcons.DungeonBadge(pos, WorldGen.DungeonGlow(gen.dungeonZones[i]), AltarTopR, 0, false);
                }
            }
            if (MapFilter.On(MapFilter.F.Dungeons)) {
                for (int i = 0; i < gen.openEntrances.Count; i++) {
                    if (MiniAt(map, x0, z0, gen.openEntrances[i], out pos))
                        MapIcons.OpenDungeonBadge(pos, WorldGen.OpenColor(gen.openZones[i]), AltarTopR, 0, false);
                }
            }
            if (gen.hasRaid && MapFilter.On(MapFilter.F.Dungeons) && MiniAt(map, x0, z0, gen.raidEntrance, out pos))
                MapIcons.RaidBadge(pos, new Color(0.48f, 1f, 0.78f), GalHoldZ1, 0, false);
            if (gen.hasIceRaid && MapFilter.On(MapFilter.F.Dungeons) && MiniAt(map, x0, z0, gen.iceRaidEntrance, out pos))
                MapIcons.RaidBadge(pos, new Color(0.55f, 0.9f, 1f), GalHoldZ1, 0, false);
            foreach (CorruptAltar altar in corruptAltars) {
                if (!altar.sky && MiniAt(map, x0, z0, altar.top, out pos)) MapIcons.CorruptAltarBadge(pos, 22f, null);
            }
            DrawTerrMiniMarks(map, x0, z0);
            // Main targets are drawn separately below, and targets not marked ok are skipped. Side
            // targets use the same border clamp as the main marker, with a 4/5 margin.
            if (MapFilter.On(MapFilter.F.Quests)) {
                foreach (GuideTarget target in QuestTargets()) {
                    if (target.main || !target.ok) continue;
                    Vector2 off = new Vector2(target.pos.x - pp.x, target.pos.z - pp.z);
                    if (Mathf.Abs(off.x) > MiniView / 2f - 4f || Mathf.Abs(off.y) > MiniView / 2f - 4f)
                        off *= (MiniView / 2f - 5f) / Mathf.Max(Mathf.Abs(off.x), Mathf.Abs(off.y));
                    pos = MiniPos(map, x0, z0, new Vector3(pp.x + off.x, 0f, pp.z + off.y), out at);
                    // SideColor is set for every target that passes the filter, before the inside
                    // test.
                    MapIcons.SideColor = target.col;
                    if (at) {
                        // Targets flagged chron get the main-quest marker at size 15.
                        if (target.chron) MapIcons.MainQuestMarker(pos, 15f);
                        else MapIcons.SideQuestMarker(pos, FarCell);
                    }
                }
            }
            // The main quest is drawn after the side quests, so its marker covers theirs.
            if (MainOnTracker && MainQuestAnchor(out anchor, out anchorLabel)) {
                Vector2 off = new Vector2(anchor.x - pp.x, anchor.z - pp.z);
                if (Mathf.Abs(off.x) > MiniView / 2f - 4f || Mathf.Abs(off.y) > MiniView / 2f - 4f)
                    off *= (MiniView / 2f - 5f) / Mathf.Max(Mathf.Abs(off.x), Mathf.Abs(off.y));
                pos = MiniPos(map, x0, z0, new Vector3(pp.x + off.x, 0f, pp.z + off.y), out at);
                if (at) MapIcons.MainQuestMarker(pos, FarCell);
            }
            MiniWaypoint(map, x0, z0, pp, MiniView / 2f - 5f, FarCell);
            DrawPartyOnMini(map, x0, z0);
            // The arrow is drawn last among the markers so it stays on top.
            MiniArrow(map, x0, z0, pp);
            Gui.Text(new Rect(map.x, map.y + 2f, map.width, SvmFogCell), "N", PEmber, Color.white, TextAnchor.UpperCenter, 2);
            MiniWaypointInput(map, x0, z0, MiniView);
        }

        /// <summary>
        /// Both sizes scale linearly with MiniZoom. At zoom 1, the voxel window is 300 units wide
        /// and the cube view's half-extent is 92 units.
        /// </summary>
        static float MiniView3D { get { return 300f * MiniZoom; } }
        static float CubeMiniHalf { get { return 92f * MiniZoom; } }

        /// <summary>
        /// Draws the cube-map minimap without the glass panel. It draws the title and place pill
        /// first, then, once the cube map reports ready, the markers, quests, waypoint, party and
        /// arrow.
        /// </summary>
        void DrawCubeMinimap() {
            Rect map = new Rect(Gui.W - SerpentR, 6f, CpFieldR, 300f);
            // The drawn rect is stored in cubeMiniRect for use outside this method.
            cubeMiniRect = map;
            Vector3 pp = player.transform.position;
            // cubeMini is created once and reused. Its Draw receives the explored data along with
            // exploreVersion and returns whether the map is ready.
            if (cubeMini == null) cubeMini = new CubeMap("canto", true, FounderTitle);
            bool ready = cubeMini.Draw(gen, map, new Vector2(pp.x, pp.z), CubeMiniHalf, ExploredXZ, exploreVersion, pp);
            // x0 and z0 are still computed from MiniView because MiniPos and MiniAt fall back to
            // the flat mapping when no projection applies.
            float x0 = pp.x - MiniView / 2f;
            float z0 = pp.z - MiniView / 2f;

            // The zone name is used only when the zone's byte value indexes Zones.Names; otherwise
            // the title is empty.
            string title = (byte)curZone < Zones.Names.Length ? Zones.Name(curZone) : "";
            string sub;
            Territory terr = terrHere >= 0 ? WorldTerritories.Get(terrHere) : null;
            // On an island, the island name becomes the title and the territory name the subtitle.
            // Elsewhere, the subtitle is the nearest smaller place found by MiniSubPlace.
            if (terrIsleHere >= 0) {
                title = WorldTerritories.IslandName(terrIsleHere);
                sub = terr != null ? terr.name : null;
            } else {
                sub = MiniSubPlace(pp, title);
            }
            Gui.OrnateTitle(map.center.x, map.y + 22f, title, PStar, 46f, 1f);
            if (!string.IsNullOrEmpty(sub))
                Gui.Text(new Rect(map.x, map.y + LairRSafe, map.width, 22f), sub.ToUpperInvariant(), PHay, new Color(1f, 0.92f, 0.72f), TextAnchor.MiddleCenter, 2);

            if (terr != null) {
                Color state = terr.StateColor;
                // The pill moves down when a subtitle is shown, using ItemCampfire instead of
                // IceRaidLevel as the offset.
                Rect pill = new Rect(map.center.x - 55f, map.y + (string.IsNullOrEmpty(sub) ? IceRaidLevel : ItemCampfire), TravSpawnMin, AltarTopR);
                Gui.RoundRect(pill, new Color(0.02f, 0.03f, 0.08f, 0.55f), 9f);
                Gui.RoundFrame(pill, new Color(state.r, state.g, state.b, 0.8f), 1f, 9f);
                Gui.TextFit(pill, TerritoryPill(terr), PTile, state, TextAnchor.MiddleCenter, 1);
            } else if (curZone != Zone.None) {
                bool safe = Zones.Safe(curZone);
                // A zone counts as under-level when the player is more than 2 levels below its
                // minimum. With a minimum of 10, level 7 is under (7 < 8) but level 8 is not.
                bool underLevel = !safe && Save.level < LevelMinHere(curZone) - 2;
                Color col = safe ? new Color(NarrIn, 0.95f, 0.6f) : underLevel ? new Color(1f, 0.42f, GlBallR) : Gui.Electric;
                Rect pill = new Rect(map.center.x - CorruptDonutOuter, map.y + (string.IsNullOrEmpty(sub) ? IceRaidLevel : ItemCampfire), EgAnimR, AltarTopR);
                Gui.RoundRect(pill, new Color(0.02f, 0.03f, 0.08f, 0.55f), 9f);
                Gui.RoundFrame(pill, new Color(col.r, col.g, col.b, 0.8f), 1f, 9f);
                Gui.Text(pill, safe ? "segura" : LevelTextHere(curZone), PTile, col, TextAnchor.MiddleCenter, 1);
            }
            // Until the cube map is ready, only the title, pill and loading text are drawn, and no
            // markers.
            if (!ready) {
                Gui.Text(new Rect(map.x, map.center.y, map.width, SvmFogCell), "montando o mapa...", PHay, new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleCenter, 1);
                return;
            }

            bool at;
            Vector2 pos;
            MapIcons.Voxel = true;
            // The try/finally clears Voxel even if drawing throws, so later icons are not drawn in
            // the voxel style.
            try {
                foreach (Fighter mob in fighters) {
                    if (mob != null && mob.isMonster && mob.IsAlive)
                        MiniDot(map, x0, z0, mob.transform.position, mob.isBoss ? new Color(RollTime, NarrOut, 1f) : new Color(1f, AltarStepRise, AltarStepRise), mob.isBoss ? 9 : 5);
                }
                if (MapFilter.On(MapFilter.F.Ports)) {
                    foreach (Dock dock in gen.docks) {
                        pos = MiniPos(map, x0, z0, dock.land, out at);
                        if (at) MapIcons.PortBadge(pos, 17f, BigPort(dock), false);
                    }
                }
                if (boat != null && boat.gameObject.activeSelf) MiniDot(map, x0, z0, boat.position, new Color(0.9f, RollTime, 0.4f), 8f);
                foreach (WindRune rune in runesLive) {
                    if (rune.go != null) MiniDot(map, x0, z0, rune.pos, RuneWind, 7f);
                }
                pos = MiniPos(map, x0, z0, WorldGen.TreeCircle, out at);
                if (at) MapIcons.LandmarkBadge(pos, new Color(NarrIn, 0.92f, 1f), GalHoldZ1, "portal", null);
                if (MapFilter.On(MapFilter.F.Places)) {
                    foreach (WorldGen.Settlement settle in gen.settlements) {
                        pos = MiniPos(map, x0, z0, new Vector3(settle.c.x, 0f, settle.c.y), out at);
                        if (at) MapIcons.LandmarkBadge(pos, SettleIconCol(settle), settle.kind == 1 ? FarCell : MemR, SettleGlyph(settle), null);
                    }
                }
                if (gen.hasHeroSword) {
                    pos = MiniPos(map, x0, z0, gen.HeroSword, out at);
                    if (at) MapIcons.LandmarkBadge(pos, HeroGold, GalHoldZ1, "blade", null);
                }
                if (hasGroundHomePortal && MapFilter.On(MapFilter.F.Places)) {
                    pos = MiniPos(map, x0, z0, groundHomePortal, out at);
                    if (at) MapIcons.LandmarkBadge(pos, HomeCol, GalHoldZ1, "house", null);
                }
                for (int i = 0; i < gen.shrines.Length && MapFilter.On(MapFilter.F.Shrines); i++) {
                    pos = MiniPos(map, x0, z0, gen.shrines[i], out at);
                    if (at) MapIcons.ShrineBadge(pos, Save.shrines[gen.ShrineSlot(i)], TunnelCeil);
                }
                if (MapFilter.On(MapFilter.F.Chests)) {
                    foreach (int chest in builtChests) {
                        if (Save.chests.Contains(gen.ChestBase + chest)) continue;
                        pos = MiniPos(map, x0, z0, gen.chests[chest], out at);
                        // In this view a chest also needs its spot to be Explored, and it is shown
                        // as a chest badge instead of a dot.
                        if (at && Explored(gen.chests[chest])) MapIcons.LandmarkBadge(pos, new Color(1f, 0.8f, 0.2f), 15f, "chest", null);
                    }
                }
                if (MapFilter.On(MapFilter.F.Npcs)) {
                    foreach (Npc npc in npcs) {
                        if (npc != null && npc.transform.position.y < EgShowR) MiniBadge(map, x0, z0, npc, MemR);
                    }
                }
                foreach (Fighter remote in fighters) {
                    if (remote != null && remote.remotePlayer && remote.IsAlive)
                        MiniDot(map, x0, z0, remote.transform.position, new Color(0.55f, RiftClose, 1f), 7f);
                }
                DrawMiniResources(map, x0, z0, pp, CubeMiniHalf * 1.2f, 11f);
                if (MapFilter.On(MapFilter.F.Corruption)) DrawCorruptPointsMini(map, x0, z0, 22f);
                if (MapFilter.On(MapFilter.F.Dungeons)) {
                    for (int i = 0; i < gen.dungeonEntrances.Count; i++) {
                        if (MiniAt(map, x0, z0, gen.dungeonEntrances[i], out pos))
                            MapIcons.DungeonBadge(pos, WorldGen.DungeonGlow(gen.dungeonZones[i]), AltarTopR, 0, false);
                    }
                }
                for (int i = 0; i < gen.openEntrances.Count; i++) {
                    if (MiniAt(map, x0, z0, gen.openEntrances[i], out pos))
                        MapIcons.OpenDungeonBadge(pos, WorldGen.OpenColor(gen.openZones[i]), AltarTopR, 0, false);
                }
                if (gen.hasRaid && MiniAt(map, x0, z0, gen.raidEntrance, out pos))
                    MapIcons.RaidBadge(pos, new Color(0.48f, 1f, 0.78f), GalHoldZ1, 0, false);
                if (gen.hasIceRaid && MiniAt(map, x0, z0, gen.iceRaidEntrance, out pos))
                    MapIcons.RaidBadge(pos, new Color(0.55f, 0.9f, 1f), GalHoldZ1, 0, false);
                foreach (CorruptAltar altar in corruptAltars) {
                    if (!altar.sky && MiniAt(map, x0, z0, altar.top, out pos)) MapIcons.CorruptAltarBadge(pos, 22f, null);
                }
            } finally {
                MapIcons.Voxel = false;
            }

            // Quest markers here are clamped to exactly this limit, 6 units inside the cube view's
            // half-extent.
            float limit = CubeMiniHalf - 6f;
            if (MapFilter.On(MapFilter.F.Quests)) {
                foreach (GuideTarget target in QuestTargets()) {
                    if (target.main || !target.ok) continue;
                    Vector2 off = new Vector2(target.pos.x - pp.x, target.pos.z - pp.z);
                    if (Mathf.Abs(off.x) > limit || Mathf.Abs(off.y) > limit)
                        off *= limit / Mathf.Max(Mathf.Abs(off.x), Mathf.Abs(off.y));
                    pos = MiniPos(map, x0, z0, new Vector3(pp.x + off.x, 0f, pp.z + off.y), out at);
                    MapIcons.SideColor = target.col;
                    if (at) {
                        if (target.chron) MapIcons.MainQuestMarker(pos, FarCell);
                        else MapIcons.SideQuestMarker(pos, 17f);
                    }
                }
            }
            Vector3 anchor;
            string anchorLabel;
            if (MainOnTracker && MainQuestAnchor(out anchor, out anchorLabel)) {
                Vector2 off = new Vector2(anchor.x - pp.x, anchor.z - pp.z);
                if (Mathf.Abs(off.x) > limit || Mathf.Abs(off.y) > limit)
                    off *= limit / Mathf.Max(Mathf.Abs(off.x), Mathf.Abs(off.y));
                pos = MiniPos(map, x0, z0, new Vector3(pp.x + off.x, 0f, pp.z + off.y), out at);
                if (at) MapIcons.MainQuestMarker(pos, 17f);
            }
            // The waypoint is drawn with Voxel on, inside its own try/finally.
            MapIcons.Voxel = true;
            try {
                MiniWaypoint(map, x0, z0, pp, CubeMiniHalf - 6f, 17f);
            } finally {
                MapIcons.Voxel = false;
            }
            MiniWaypointInput(map, x0, z0, MiniView);
            DrawPartyOnMini(map, x0, z0);
            float yaw;
            // The arrow is drawn only when the player projects inside the map and ScreenYaw
            // returns a yaw for the cube projection.
            pos = MiniPos(map, x0, z0, pp, out at);
            if (at && CubeMap.ScreenYaw(map, pp, player.facing, out yaw))
                MapIcons.PlayerArrow(pos, yaw, 22f, null);
            bool northInside;
            // The N label is anchored to the projected corner at the view's west and north edges,
            // and is skipped when the projected x is -9000 or lower.
            Vector2 north = MiniPos(map, x0, z0, new Vector3(pp.x - CubeMiniHalf, 0f, pp.z + CubeMiniHalf), out northInside);
            if (north.x > -9000f)
                Gui.Text(new Rect(north.x - GalHoldZ1, north.y - 26f, CorruptDonutOuter, 22f), "N", 15, new Color(1f, 0.95f, 0.84f), TextAnchor.MiddleCenter, 2);
        }

        /// <summary>
        /// Returns the name of the nearest region whose distance from pp is under 55% of its span,
        /// or null if none qualifies. Regions with a span of 500 or more, and the region already
        /// used as the title, are skipped. For example, a region with span 100 counts only within
        /// 55 units.
        /// </summary>
        string MiniSubPlace(Vector3 pp, string region) {
            // The region list is built on the first call and reused afterwards.
            if (mapRegions == null) BuildMapRegions();
            string best = null;
            float bestDist = float.MaxValue;
            foreach (MapRegion reg in mapRegions) {
                if (reg.span >= 500f || reg.name == region) continue;
                float dist = Combat.Flat(pp - reg.pos).magnitude;
                if (dist < reg.span * 0.55f && dist < bestDist) {
                    bestDist = dist;
                    best = reg.name;
                }
            }
            return best;
        }

        /// <summary>
        /// Tries the cube projection, then the voxel projection, then the flat mapping. The flat
        /// mapping returns a position even for points outside the view, with inside true only for u
        /// and v in [0, 1] inclusive.
        /// </summary>
        static Vector2 MiniPos(Rect r, float x0, float z0, Vector3 w, out bool inside) {
            Vector2 p;
            if (CubeMap.TryProject(r, w, out p, out inside)) return p;
            if (VoxelMapView.TryProject(r, w, out p, out inside)) return p;
            float u = (w.x - x0) / MiniView;
            float v = (w.z - z0) / MiniView;
            inside = u >= 0f && u <= 1f && v >= 0f && v <= 1f;
            // v is flipped because GUI y grows downward while world +z is drawn at the top.
            // Example: with MiniView 100, x0 = z0 = 0 and a 260-wide rect at the origin, the point
            // (25, 75) gives u = 0.25, v = 0.75 and the screen point (65, 65).
            return new Vector2(r.x + u * r.width, r.y + (1f - v) * r.height);
        }

        static void MiniBadge(Rect r, float x0, float z0, Npc n, float size) {
            bool inside;
            Vector2 p = MiniPos(r, x0, z0, n.transform.position, out inside);
            // The badge shows the NPC's role and name.
            if (inside) MapIcons.NpcBadge(p, n.role, n.npcName, size);
        }

        void MiniArrow(Rect r, float x0, float z0, Vector3 pp) {
            bool inside;
            Vector2 p = MiniPos(r, x0, z0, pp, out inside);
            // The arrow's rotation comes from MapIcons.Yaw of the facing direction, unlike the
            // cube view, which uses ScreenYaw.
            if (inside) MapIcons.PlayerArrow(p, MapIcons.Yaw(player.facing), 22f, null);
        }

        /// <summary>
        /// Stricter than MiniPos: voxel and flat positions must also be at least 4% inside each
        /// edge (10.4 px on a 260-wide map), while cube-projected positions only need to be inside.
        /// </summary>
        static bool MiniAt(Rect r, float x0, float z0, Vector3 w, out Vector2 p) {
            bool inside;
            if (CubeMap.TryProject(r, w, out p, out inside)) return inside;
            if (VoxelMapView.TryProject(r, w, out p, out inside))
                return inside && p.x >= r.x + r.width * 0.04f && p.x <= r.xMax - r.width * 0.04f
                    && p.y >= r.y + r.height * 0.04f && p.y <= r.yMax - r.height * 0.04f;
            float u = (w.x - x0) / MiniView;
            float v = (w.z - z0) / MiniView;
            p = new Vector2(r.x + u * r.width, r.y + (1f - v) * r.height);
            return u >= 0.04f && u <= 0.96f && v >= 0.04f && v <= 0.96f;
        }
    }
}
