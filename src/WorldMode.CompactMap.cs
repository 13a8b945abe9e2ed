using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------ map button

        // Minimapa leve: o mapa da REGIÃO (bioma + continente) sem a malha de chunks 3D.
        // Compartilha a textura (terreno colorido) e os marcadores com o grande.
        private void DrawCompactMap()
        {
            if (gen == null || player == null) return;
            // Regiões nomeadas montadas sob demanda.
            if (mapRegions == null) BuildMapRegions();

            // Pergaminho compacto; a janela de mundo cobre 1.6× o painel ao redor do jogador.
            Rect panel = new Rect(Gui.W - 484f, GalHoldZ1, 460f, 460f);
            Gui.Box(panel, Gui.Panel);
            Rect inner = new Rect(panel.x + 10f, panel.y + 10f, panel.width - GalHoldZ1, panel.height - GalHoldZ1);
            Vector3 pc = player.transform.position;
            float zoom = 1.6f;
            // With zoom 1.6, each panel pixel covers 1.6 world units.
            float vw = inner.width * zoom, vh = inner.height * zoom;
            // x0 and z0 are the world coordinates of the window's lower-left corner, centred on
            // the player.
            float x0 = pc.x - vw / 2f, z0 = pc.z - vh / 2f;

            // Preenche as bordas de pano (oceano) quando a janela passa do mundo.
            Gui.Rect(inner, new Color(0.16f, 0.43f, 0.69f));
            DrawWorldTexture(inner, x0, z0, vw, vh);

            // Clique DIREITO definindo o waypoint. Na visão 3D desprojeta pelo cubo ou pelo
            // panorâmico; senão, mesma conversão do DrawWorldTexture: viewport (vw×vh)
            // mapeado no painel com Y invertido.
            Event mpEvM = Event.current;
            if (mpEvM.type == EventType.MouseDown && mpEvM.button == 1 && inner.Contains(mpEvM.mousePosition))
            {
                Vector2 mp = mpEvM.mousePosition;
                // With the 3D view active, the click is unprojected through the cube first and
                // then through the panoramic view. If both fail, the flat inverse of MapToScreen
                // is used. The `out wp` is reused, so the second call overwrites it.
                SetWaypoint(Map3DActive(inner) && (CubeMap.TryUnproject(inner, mp, out Vector2 wp) || VoxelMapView.TryUnproject(inner, mp, out wp))
                    ? wp
                    : new Vector2(x0 + (mp.x - inner.x) / inner.width * vw,
                                  z0 + (1f - (mp.y - inner.y) / inner.height) * vh));
                // The right-click is consumed so widgets drawn later in this frame do not also
                // react to it.
                mpEvM.Use();
            }

            // Marcador do waypoint do jogador: se está fora do minimapa, aparece na borda
            // na direção certa.
            if (WaypointHere)
            {
                Vector2 dir = new Vector2(waypoint.x - pc.x, waypoint.z - pc.z);
                // k scales the player→waypoint vector so it stops 8 units inside the window's
                // half-extent on the tighter axis. With a 736-wide window, a waypoint 1000 units
                // east gets k = 360/1000 = 0.36 and sits on the right edge. The .01 floor avoids
                // dividing by zero when the waypoint is directly on an axis.
                float k = Mathf.Min(1f, (vw / 2f - 8f) / Mathf.Max(Mathf.Abs(dir.x), .01f),
                                        (vh / 2f - 8f) / Mathf.Max(Mathf.Abs(dir.y), .01f));
                Vector2 p = MapToScreen(inner, x0, z0, vw, vh, new Vector3(pc.x + dir.x * k, waypoint.y, pc.z + dir.y * k));
                // Under 3D projection the clamped point can still fall outside the panel, so it is
                // tested again before drawing.
                if (inner.Contains(p))
                    MapIcons.LandmarkBadge(p, WaypointCol, AltarTopR, "flag");
            }

            // Territórios no mapa pequeno.
            DrawTerritoriesOnMap(inner, x0, z0, vw, vh, false);
            // Inimigos no campo (chefes maiores) e outros jogadores.
            System.Action<Vector3, Color, float> MapDotC = (w, col, sz) => MapDot(inner, x0, z0, vw, vh, w, col, sz);
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.IsAlive || f == player) continue;
                if (f.isMonster)
                    MapDotC(f.transform.position, f.isBoss ? new Color(RollTime, NarrOut, 1f) : new Color(1f, AltarStepRise, AltarStepRise), f.isBoss ? 12f : 5f);
                else if (f.remotePlayer)
                    MapDotC(f.transform.position, new Color(0.55f, RiftClose, 1f), 8f);
            }
            // Santuários (visitados em destaque), docks, masmorras e baús
            for (int s = 0; s < gen.shrines.Length; s++)
                MapDotC(gen.shrines[s], Save.shrines[gen.ShrineSlot(s)] ? Gui.Electric : Color.gray, 9f);
            // Pinos pros pontos de interesse — docks, masmorras, chefes mundiais.
            foreach (Dock d in gen.docks)
            {
                Vector2 dp = MapToScreen(inner, x0, z0, vw, vh, d.land);
                if (inner.Contains(dp)) MapIcons.PortBadge(dp, FarCell, BigPort(d), false);
            }
            for (int i = 0; i < gen.dungeonEntrances.Count; i++)
            {
                Vector2 dp = MapToScreen(inner, x0, z0, vw, vh, gen.dungeonEntrances[i]);
                if (inner.Contains(dp)) MapIcons.DungeonBadge(dp, WorldGen.DungeonGlow(gen.dungeonZones[i]), AltarTopR, DungeonLevel(gen.dungeonZones[i]), false);
            }
            // Cabanas-abrigo abertas.
            for (int i = 0; i < gen.openEntrances.Count; i++)
            {
                Vector2 dp = MapToScreen(inner, x0, z0, vw, vh, gen.openEntrances[i]);
                if (inner.Contains(dp)) MapIcons.OpenDungeonBadge(dp, WorldGen.OpenColor(gen.openZones[i]), AltarTopR, 0, false);
            }
            if (gen.hasRaid)
            {
                Vector2 rp = MapToScreen(inner, x0, z0, vw, vh, gen.raidEntrance);
                if (inner.Contains(rp)) MapIcons.RaidBadge(rp, new Color(0.48f, 1f, 0.78f), 22f, 20, false);
            }
            if (gen.hasIceRaid)
            {
                Vector2 ip = MapToScreen(inner, x0, z0, vw, vh, gen.iceRaidEntrance);
                if (inner.Contains(ip)) MapIcons.RaidBadge(ip, new Color(0.55f, 0.9f, 1f), 22f, IceRaidLevel, false);
            }
            // Atalho HOME — marca o portal do marco pra saber onde tocar.
            if (hasGroundHomePortal && gen.realm == 0)
            {
                Vector2 hp = MapToScreen(inner, x0, z0, vw, vh, groundHomePortal);
                if (inner.Contains(hp)) MapIcons.LandmarkBadge(hp, HomeCol, AltarTopR, "house");
            }
            // Altares Corrompidos (o do céu não entra aqui)
            foreach (CorruptAltar ca in corruptAltars)
            {
                if (ca.sky) continue;
                Vector2 cp = MapToScreen(inner, x0, z0, vw, vh, ca.top);
                if (inner.Contains(cp)) MapIcons.CorruptAltarBadge(cp, 22f);
            }
            // Chefes mundiais
            foreach (WorldGen.WorldBoss wb in gen.worldBosses)
            {
                Vector2 p = MapToScreen(inner, x0, z0, vw, vh, wb.pos);
                if (inner.Contains(p)) MapIcons.BossBadge(p, MonsterDefs.Get(wb.def).fx, AltarTopR, wb.level, false);
            }
            // The cheap view test runs before ChestOpened. Chest save slots are offset by
            // gen.ChestBase.
            for (int i = 0; i < gen.chests.Count; i++)
                if (InMapView(gen.chests[i], x0, z0, vw, vh) && !ChestOpened(gen.ChestBase + i)) MapDotC(gen.chests[i], new Color(1f, .8f, .2f), 5f);

            // Nomes das regiões.
            foreach (MapRegion rg in mapRegions)
            {
                Vector2 p = MapToScreen(inner, x0, z0, vw, vh, rg.pos);
                if (inner.Contains(p)) Gui.Text(new Rect(p.x - 120f, p.y - 12f, CorruptNeed, SvmFogCell), rg.name, 14, Color.white, TextAnchor.MiddleCenter, 1);
            }

            // Indicadores de objetivo (NPCs coloridos no pergaminho).
            foreach (GuideTarget gt in QuestTargets())
            {
                if (gt.main || !gt.ok) continue;
                Vector2 p = MapToScreen(inner, x0, z0, vw, vh, gt.pos);
                // SideColor is shared static state. It is set even for markers that end up culled,
                // so the last quest's colour lingers for later callers.
                MapIcons.SideColor = gt.col;
                if (inner.Contains(p)) MapIcons.SideQuestMarker(p, AltarTopR);
            }
            // marcador da quest da missão principal
            if (MainQuestAnchor(out Vector3 gm, out string _))
            {
                Vector2 p = MapToScreen(inner, x0, z0, vw, vh, gm);
                if (inner.Contains(p)) MapIcons.MainQuestMarker(p, AltarTopR);
            }

            // NPCs na superfície
            foreach (Npc nn in npcs)
            {
                // Only NPCs below height EgShowR are shown on this surface map.
                if (nn == null || nn.transform.position.y >= EgShowR) continue;
                Vector2 p = MapToScreen(inner, x0, z0, vw, vh, nn.transform.position);
                if (inner.Contains(p)) MapIcons.NpcBadge(p, nn.role, nn.npcName, GalHoldZ1);
            }
            // NPCs com missão.
            DrawSideGiversMap(inner, x0, z0, vw, vh, GalHoldZ1, false);
            // Portal Infinito no reino principal. Referência fixa WorldGen.TreeCircle.
            if (gen.realm == 0)
            {
                Vector2 pp = MapToScreen(inner, x0, z0, vw, vh, WorldGen.TreeCircle);
                if (inner.Contains(pp)) MapIcons.PortalBadge(pp, new Color(NarrIn, 0.92f, 1f), 26f, 1);
            }
            // Trem como nó dinâmico do mapa.
            if (gen.realm == 0)
                DrawTrainOnMap(inner, w => MapToScreen(inner, x0, z0, vw, vh, w), zoom, false, null);
            // Party: os companheiros aparecem no mapa
            DrawPartyOnMap(inner, x0, z0, vw, vh, false);

            // Player no centro — seta orientada (igual aos outros marcadores).
            MapIcons.PlayerArrow(MapToScreen(inner, x0, z0, vw, vh, pc), MapIcons.Yaw(player.facing), 30f);

            // Rótulo N + zona no compacto (mínimo viável pra não poluir)
            Gui.Text(new Rect(inner.x, inner.y + 2f, inner.width, SvmFogCell), "N", PEmber, Color.white, TextAnchor.UpperCenter, 2);
            var compLbl = new Rect(panel.x, panel.yMax + 2f, panel.width, 22f);
            // TerritoryPlaceName wins whenever it returns non-null. Zone.None falls back to the
            // Hub name.
            string cz = TerritoryPlaceName() ?? Zones.Name(curZone == Zone.None ? Zone.Hub : curZone);
            Gui.Text(compLbl, cz + "   •   M: fechar", 14, new Color(1, 1, 1, .8f), TextAnchor.MiddleCenter, 1);
        }

        // Mapa grande de uma raid/masmorra: piso, alas, inimigos, pontos de interação e
        // outros jogadores, com legenda embaixo.
        private void DrawInstanceMap()
        {
            Texture2D m = inRaid ? raidMap : dungeonMap;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.01f, 0.01f, 0.03f, 0.82f));
            int N = inRaid ? RN : GridN;

            // Bounding box das tiles transitáveis — recorta bordas vazias pro pergaminho
            // focar no conteúdo (raid especialmente). Recalcula só quando o piso muda.
            if (m != null && instBoundsOf != m)
            {
                instBoundsOf = m;
                bool[] fl = inRaid ? rFloor : dFloor;
                int minX = N, minZ = N, maxX = 0, maxZ = 0;
                if (fl != null)
                    for (int z = 0; z < N; z++)
                        for (int x = 0; x < N; x++)
                            if (fl[z * N + x]) { if (x < minX) minX = x; if (x > maxX) maxX = x; if (z < minZ) minZ = z; if (z > maxZ) maxZ = z; }
                // With no walkable tile, min stays above max, so the crop falls back to the full
                // N×N grid.
                if (maxX < minX) { minX = minZ = 0; maxX = maxZ = N - 1; }
                // Margem de ~6 tiles por lado pra dar respiro e a indicação visual de continuidade.
                const int margin = 6;
                // The crop is a square sized by the larger axis plus 6 tiles each side. For
                // example, floor x 10..40 and z 20..30 gives span 30+12 = 42, centred at (25.5,
                // 25.5).
                float span = Mathf.Max(maxX - minX, maxZ - minZ) + margin * 2f;
                // The +1 centres on the far edge of the max tile, since tile x covers [x, x+1).
                float cx = (minX + maxX + 1) * 0.5f, cz = (minZ + maxZ + 1) * 0.5f;
                instBounds = new Rect(cx - span / 2f, cz - span / 2f, span, span);
            }
            float size = Mathf.Min(Gui.W - 120, Gui.H - TravHubR);
            float lx, ly;
            Rect r = new Rect(Gui.W / 2 - size / 2f, TravSpawnMin, size, size);
            Gui.GlassPanel(new Rect(r.x - TunnelCeil, r.y - TunnelCeil, r.width + 28f, r.height + 28f), 22);
            Gui.Rect(r, new Color(0.03f, 0.02f, 0.05f, 1));
            Rect ib = instBounds;
            // zoomMag is screen pixels per grid tile. Marker sizes grow with it.
            float zoomMag = r.width / ib.width;

            // Posicao do mundo → tela do mapa de instância (crop do bounding box). Y invertido.
            Vector2 ToMap(Vector3 wPos) {
                float gx, gz;
                // Each grid tile is 2 world units with the origin at the grid centre. In a
                // dungeon, z is offset by a fixed 10 tiles instead of GridN/2.
                if (inRaid) { gx = (wPos.x - raidOrigin.x) / 2f + RN / 2; gz = (wPos.z - raidOrigin.z) / 2f + RN / 2; }
                else        { gx = (wPos.x - dOrigin.x)    / 2f + GridN / 2; gz = (wPos.z - dOrigin.z)    / 2f + 10f; }
                // Y is flipped: grid z increases toward the top of the panel.
                return new Vector2(r.x + (gx - ib.x) / ib.width * r.width, r.yMax - (gz - ib.y) / ib.height * r.height);
            }

            // Item da legenda: bolinha colorida + texto, avançando na linha.
            void Leg(Color c, string t) {
                Gui.RoundRect(new Rect(lx, ly + 6, 12, 12), c, 6);
                Gui.Text(new Rect(lx + AltarTopR, ly, 200, SvmFogCell), t, 15, new Color(1, 1, 1, RiftClose), TextAnchor.UpperLeft, 2);
                // lx and ly are captured locals, so each Leg call advances the shared cursor. The
                // item width is estimated from the string length.
                lx += CorruptDonutOuter + t.Length * GalHalfW;
            }
            if (m != null)
            {
                // DrawTextureWithTexCoords permite desenhar o crop (uv subset) na área do painel.
                GUI.DrawTextureWithTexCoords(r, m, new Rect(ib.x / N, ib.y / N, ib.width / N, ib.height / N));
            }

            // Faixa de título no topo.
            string title = inRaid ? RaidName : DungeonName(dungeonZone) + (dungeonDepth > 0 ? " · Profundezas" : "");
            Gui.Text(new Rect(0, TrSpeed, Gui.W, CorruptDonutOuter), title.ToUpperInvariant(), AscMax, Color.white, TextAnchor.MiddleCenter, 2);
            int lvl = inRaid ? CurRaidLevel : DungeonLevel(dungeonZone);
            string lvlSub = (inRaid ? "raid" : "masmorra") + " · nível " + lvl;
            if (InParty) lvlSub += "  ·  instância do grupo";
            Gui.Text(new Rect(0, 72, Gui.W, 26), lvlSub, 16, new Color(RiftClose, 0.8f, 1f, RiftClose), TextAnchor.MiddleCenter, 2);

            // Nomes das alas da raid, no centro das salas de cada ala.
            if (inRaid)
            {
                // Each wing's label sits at the mean centre of its non-entrance rooms. A wing with
                // no such rooms gets no label, which avoids dividing by zero.
                for (int s = 0; s < CurWings.Length; s++)
                {
                    Vector3 sum = Vector3.zero;
                    int cnt = 0;
                    foreach (RaidRoom rm in raidRooms)
                        if (rm.wing == s && !rm.entrance) { sum += rm.center; cnt++; }
                    if (cnt == 0) continue;
                    Vector2 wp = ToMap(sum / cnt);
                    Gui.Text(new Rect(wp.x - 120f, wp.y - TunnelCeil, CorruptNeed, 28f), CurWings[s], PCrystal, new Color(0.9f, RiftClose, 1f, 0.9f), TextAnchor.MiddleCenter, 2);
                }
            }

            // Inimigos E chefes, com tamanho proporcional ao zoom.
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.IsAlive || f == player || !f.isMonster) continue;
                Vector2 p = ToMap(f.transform.position);
                if (!r.Contains(p)) continue;
                float dotSize = f.isBoss ? Mathf.Max(TunnelCeil, zoomMag * 4f) : Mathf.Max(6f, zoomMag * 1.6f);
                Color col = f.isBoss ? new Color(RiftClose, 0.35f, 1f)
                    : (f.monsterDef != null && f.monsterDef.elite ? new Color(1f, 0.75f, AltarStepRise) : new Color(1f, NarrOut, NarrOut));
                Gui.Rect(new Rect(p.x - dotSize / 2f, p.y - dotSize / 2f, dotSize, dotSize), col);
            }

            // Pontos de interação da instância (portal, baú) — marcador pulsante.
            foreach (Interactable it in dungeonInteract)
            {
                Vector2 p = ToMap(it.pos);
                if (!r.Contains(p)) continue;
                // The size oscillates between 9 and 15 px on unscaled time, so it keeps pulsing
                // even while the game is paused.
                float sz = 12f + 3f * Mathf.Sin(Time.unscaledTime * 4f);
                Gui.RoundRect(new Rect(p.x - sz / 2f, p.y - sz / 2f, sz, sz), Gui.Accent, sz / 2f);
            }
            // Outros jogadores (party) — seta orientada + nome.
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.remotePlayer || !f.IsAlive) continue;
                Vector2 p = ToMap(f.transform.position);
                if (!r.Contains(p)) continue;
                MapIcons.PlayerArrow(p, MapIcons.Yaw(f.facing), SvmFogCell);
                Gui.Text(new Rect(p.x - 90, p.y + 10, TreeGuideArtS, GalHoldZ1), f.displayName, PHay,
                    new Color(0.55f, 1f, 0.65f), TextAnchor.UpperCenter, 1);
            }
            // Você
            if (player != null) MapIcons.PlayerArrow(ToMap(player.transform.position), MapIcons.Yaw(player.facing), TrSpeed);

            // ----- Legenda compacta: uma linha abaixo do mapa -----
            ly = r.yMax + SvmFogCell; lx = r.x;
            Leg(new Color(1f, 0.75f, AltarStepRise), "elite");
            Leg(new Color(RiftClose, 0.35f, 1f), "chefe");
            Leg(Gui.Accent, "portal / baú");
            if (InParty) Leg(new Color(0.55f, 1f, 0.65f), "grupo");

            if (Gui.Button(new Rect(r.xMax - TravHubR, r.yMax + AltarTopR, TravHubR, 46f), "Fechar (M)", Gui.PanelLight, PEmber)) showMap = false;
        }

        private void DrawWorldTexture(Rect r, float x0, float z0, float vw, float vh)
        {
            // MapIcons.Voxel is set on every call before any marker is drawn, whichever map path
            // ends up drawing.
            MapIcons.Voxel = true;
            // Visão 3D real do terreno voxel; fallback ao mapa cacheado só se a
            // fonte voxel não desenhar.
            if (Map3DActive(r))
            {
                // Visões separadas pro compacto e pro grande — redimensionar a mesma RT a
                // cada troca dobraria o custo das renderizações.
                VoxelMapView vm = r.width > ReviveWait ? (vmBig ??= new VoxelMapView("grande", 210, RuneTrigger, 50f))
                                                       : (vmCompact ??= new VoxelMapView("compacto", CommChatMaxC, RuneTrigger, 48f));
                // A true return means the voxel view drew the whole panel, so the flat texture is
                // not drawn. On false, the code falls through to the cached minimap.
                if (vm.Draw(gen, r, new Vector2(x0 + vw / 2f, z0 + vh / 2f), vw)) return;
            }
            float S = WorldGen.Size, half = WorldGen.Half;
            // Interseta o viewport com o mundo — o resto (oceano) é o Rect preenchido.
            float cx0 = Mathf.Max(x0, -half), cz0 = Mathf.Max(z0, -half);
            float cx1 = Mathf.Min(x0 + vw, half), cz1 = Mathf.Min(z0 + vh, half);
            if (cx1 <= cx0 || cz1 <= cz0) return;
            // Base grosseira (cheia) SEMPRE — sai de uma textura já pronta, é barata.
            GUI.DrawTextureWithTexCoords(
                new Rect(r.x + (cx0 - x0) / vw * r.width,
                         r.y + (1f - (cz1 - z0) / vh) * r.height,
                         (cx1 - cx0) / vw * r.width,
                         (cz1 - cz0) / vh * r.height),
                gen.minimap,
                new Rect((cx0 + half) / S, (cz0 + half) / S, (cx1 - cx0) / S, (cz1 - cz0) / S));
            // Detalhe progressivo: pedido assíncrono + crossfade, só na passada de Repaint.
            if (Event.current.type == EventType.Repaint)
            {
                gen.WantDetailMap(new Vector2(x0 + vw / 2f, z0 + vh / 2f), vw, vh,
                                  vw / Mathf.Max(1f, r.width), false);
                // The new detail layer fades in over 0.22 s after gen.detailShownAt. For example,
                // 0.11 s after the swap, a = 0.5. The previous layer stays at full alpha
                // underneath until a reaches 1.
                float a = Mathf.Clamp01((Time.unscaledTime - gen.detailShownAt) / 0.22f);
                // The old layer must be drawn before the new one so the fading-in texture blends
                // over it. Reversing the order would hide the crossfade.
                if (a < 1f && gen.detailPrev != null)
                    DrawDetailLayer(r, x0, z0, vw, vh, cx0, cz0, cx1, cz1,
                                    gen.detailPrev, gen.detailPrevRect, gen.detailPrevStep, 1f);
                if (gen.detailMap != null)
                    DrawDetailLayer(r, x0, z0, vw, vh, cx0, cz0, cx1, cz1,
                                    gen.detailMap, gen.detailRect, gen.detailStep, a);
            }
        }

        private void DrawDetailLayer(Rect r, float x0, float z0, float vw, float vh,
            float cx0, float cz0, float cx1, float cz1, Texture2D dm, Rect dr, float step, float alpha)
        {
            // Ignora camadas grosseiras demais e desenha só a interseção com o viewport.
            if (dm == null || step * 2048f >= WorldGen.Size * 0.9f) return;
            // Both the viewport clip and the layer's own world rect bound the drawn area. UVs are
            // taken relative to dr, so a layer covering only part of the view lands in the right
            // place.
            float tx0 = Mathf.Max(cx0, dr.x), tz0 = Mathf.Max(cz0, dr.y);
            float tx1 = Mathf.Min(cx1, dr.xMax), tz1 = Mathf.Min(cz1, dr.yMax);
            if (tx1 <= tx0 || tz1 <= tz0) return;
            Rect dst = new Rect(r.x + (tx0 - x0) / vw * r.width,
                                r.y + (1f - (tz1 - z0) / vh) * r.height,
                                (tx1 - tx0) / vw * r.width,
                                (tz1 - tz0) / vh * r.height);
            // alpha<1 = crossfade do cache anterior por baixo do novo.
            Color prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTextureWithTexCoords(dst, dm,
                new Rect((tx0 - dr.x) / dr.width, (tz0 - dr.y) / dr.height,
                         (tx1 - tx0) / dr.width, (tz1 - tz0) / dr.height));
            // GUI.color is global IMGUI state. It must be restored, or every later widget in the
            // frame would inherit the fade alpha.
            GUI.color = prev;
        }

        private string ShrineName(int i)
        {
            // Civic shrine indices are shifted by TerrShrineBase to reach the territory. A missing
            // territory shows a generic name.
            if (i >= TerrShrineBase) return "Santuário  •  " + (WorldTerritories.Get(i - TerrShrineBase)?.name ?? "Território"); // cívico
            // Título do herdeiro da capital no santuário da cidade; santuários wilds mantêm
            // o nome da zona.
            return gen.IsCityShrine(i) ? gen.ShrineTitle(i) : "Santuário  •  " + Zones.Name(gen.shrineZones[i]);
        }

        // Desenha a pergunta de viagem rápida (santuário descoberto OU cívico).
        // Retorna true quando o jogador confirma e arma a viagem com cast.
        private bool DrawShrineAsk(Rect r)
        {
            Event evt = Event.current;
            // Indices between the shrine count and TerrShrineBase are invalid and close the
            // dialog. Indices at or above TerrShrineBase are civic shrines.
            if (gen == null || (shrineAsk >= gen.shrines.Length && shrineAsk < TerrShrineBase)) { shrineAsk = -1; return false; }
            Gui.Rect(r, new Color(0.01f, 0.02f, 0.05f, 0.55f)); // véu
            Rect box = new Rect(r.center.x - 270, r.center.y - TravSpawnMin, 540f, SideBuildR);
            Gui.SoftGlow(box, new Color(ShrineBlue.r, ShrineBlue.g, ShrineBlue.b, 0.35f), FarCell);
            Gui.RoundRect(box, new Color(0.04f, 0.06f, 0.12f, 0.97f), AltarTopR);
            Gui.RoundFrame(box, ShrineBlue, 2f, AltarTopR);
            MapIcons.ShrineBadge(new Vector2(box.center.x, box.y + LairRSafe), true, 30f);
            Gui.Text(new Rect(box.x, box.y + 64, box.width, 30), "VIAGEM RÁPIDA", PObsidian, ShrineBlue, TextAnchor.MiddleCenter, 2);
            Gui.TextFit(new Rect(box.x + SvmFogCell, box.y + 98, box.width - 48, 28), "Deseja se teleportar até " + ShrineName(shrineAsk) + "?", PEmber, Color.white, TextAnchor.MiddleCenter, 1);
            Rect yb = new Rect(box.x + CorruptDonutOuter, box.yMax - ExploreRadius, SideBuildR, 50);
            Rect nb = new Rect(box.xMax - FallFxR, box.yMax - ExploreRadius, SideBuildR, 50);
            bool yes = Gui.Button(yb, "TELEPORTAR", Gui.Accent, 20), no = Gui.Button(nb, "CANCELAR", Gui.PanelLight, PEmber);
            // Enter confirma.
            if (evt.type == EventType.KeyDown && (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)) { yes = true; evt.Use(); }
            if (no) { shrineAsk = -1; return false; }
            if (!yes) return false;
            // shrineAsk is cleared before the travel check, so a refused confirmation also closes
            // the dialog.
            int i = shrineAsk; shrineAsk = -1;
            // Checa se a viagem rápida é permitida agora e inicia o cast.
            if (!CanFastTravel(out string fastCast)) { Toast("Viagem rápida", fastCast, new Color(1f, RollTime, .6f)); Sfx.Play(Snd.Beep, .5f, RollTime, 0); return false; }
            shrineTravel = false; showMap = false; mapDragging = false;
            StartShrineCast(i);
            return true;
        }

        // Tooltip flutuante de mapa: uma cápsula de vidro discreta ao lado do cursor, fora
        // do alvo. O acento reflete a categoria e um anel halo marca o que está sob o ponteiro.
        private void DrawMapTip(Vector2 mouse, Rect area)
        {
            // Point tips win over area tips. Among points, the one nearest the cursor wins. Among
            // area tips, only the last one in the list is kept.
            int best = -1, bestArea = -1; float bd = float.MaxValue;              // pontuais > área
            for (int i = 0; i < mapTips.Count; i++)
            {
                if (mapTips[i].area) { bestArea = i; continue; }
                float d2 = (mapTips[i].pos - mouse).sqrMagnitude;
                // The hit radius is never below 8 px, so tiny markers stay easy to hover.
                float rr = Mathf.Max(8f, mapTips[i].rad + 4f);                     // alvo confortável
                if (d2 < rr * rr && d2 < bd) { bd = d2; best = i; }
            }
            if (best < 0) best = bestArea;
            if (best < 0) return;
            MapTip t = mapTips[best];
            if (!t.area)   // halo só sobre o que o cursor de fato toca
                Gui.RoundFrame(new Rect(t.pos.x - t.rad - 4, t.pos.y - t.rad - 4, t.rad * 2 + 8, t.rad * 2 + 8), new Color(1, 1, 1, .8f), 2f, t.rad + 4);
            bool hasSub = !string.IsNullOrEmpty(t.sub);
            // The width is estimated from character counts. The subtitle's contribution is capped
            // at 380 px, and the result is clamped to a range.
            float tw = Mathf.Clamp(Mathf.Max(t.title.Length * 9.5f, hasSub ? Mathf.Min(t.sub.Length * 7.4f, 380f) : 0f) + TrSpeed, 140f, LumberRegrow);
            // A subtitle longer than about 380 px of estimated text gets the taller 76 px box.
            float th = hasSub ? (t.sub.Length * 7.4f > 380f ? 76f : CathGarden) : GlHalf;   // ~2 linhas só quando há sub
            Rect tr = new Rect(mouse.x + AltarTopR, mouse.y + TunnelCeil, tw, th);
            // Near the right or bottom edge, the tip flips to the other side of the cursor.
            if (tr.xMax > area.xMax - 6) tr.x = mouse.x - AltarTopR - tw;               // sai pra esquerda perto da borda
            if (tr.yMax > area.yMax - 6) tr.y = mouse.y - TunnelCeil - th;
            Gui.RoundRect(new Rect(tr.x, tr.y + 3, tr.width, tr.height), new Color(0, 0, 0, .35f), 10);   // sombra suave
            Gui.RoundRect(tr, new Color(0.04f, 0.05f, 0.1f, .94f), 10);          // fundo de vidro
            Gui.RoundRect(new Rect(tr.x, tr.y, 5, tr.height), t.col, 3);         // acento de cor na borda esquerda
            Gui.TextFit(new Rect(tr.x + FarCell, tr.y + 7, tr.width - SvmFogCell, 22), t.title, 16, Color.white, TextAnchor.UpperLeft, 1);
            if (hasSub)
            {
                // The style is built once and then cached. The text colour is reassigned on every
                // call.
                if (mapTipStyle == null) mapTipStyle = new GUIStyle(GUI.skin.label) { fontSize = PHay, wordWrap = true, padding = new RectOffset(0, 0, 0, 0) };
                mapTipStyle.normal.textColor = new Color(1, 1, 1, .75f);
                Gui.L(new Rect(tr.x + FarCell, tr.y + 30, tr.width - 26, tr.height - 32), t.sub, mapTipStyle);
            }
        }

        private void DrawMapLoading(Rect r)
        {
            Rect bar = new Rect(r.xMax - 176, r.y + 12f, 164, 30);
            Gui.RoundRect(bar, new Color(0.02f, 0.03f, 0.07f, RollTime), 10);
            float ph = Time.unscaledTime * 5f;                                    // 3 pontos pulsando em fase
            for (int i = 0; i < 3; i++)
            {
                // Each dot trails the previous one by 0.8 rad. The negative half of the sine is
                // clamped, so alpha stays between 0.35 and 1.
                float a = 0.35f + 0.65f * Mathf.Max(0f, Mathf.Sin(ph - i * 0.8f));
                Gui.RoundRect(new Rect(bar.x + 12 + i * PTile, bar.y + 11, 8, 8),
                              new Color(0.6f, 0.9f, 1f, a), 4);
            }
            Gui.Text(new Rect(bar.x + 48, bar.y + 4, bar.width - 54, 22),
                     "detalhando...", PHay, new Color(1, 1, 1, .8f), TextAnchor.UpperLeft, 0);
        }

        private void PrewarmMapDetail()
        {
            // Prewarming runs only while the map is closed and the player is on the surface. While
            // the map is open, DrawWorldTexture issues its own requests.
            if (gen == null || player == null || showMap || inSky || inDungeon) return;
            mapWarmT -= Time.unscaledDeltaTime;
            if (mapWarmT > 0f) return;
            mapWarmT = 1.5f;
            Vector3 pp = player.transform.position;
            // Re-requesting detail is skipped while the player stays within 250 units of the last
            // warm position and a detail map already exists. The comparison uses squared distance,
            // so 250 is squared here.
            if ((pp - mapWarmAt).sqrMagnitude < 250f * 250f && gen.detailMap != null) return;
            // Aquece o detalhe pelas dimensões do pergaminho grande, antes de ele ser aberto.
            const float aW = 1460f, aH = 900f;
            // The request is sized to the large map panel with a 20% margin: 1460×900 becomes a
            // 1752×1080 world window at 1.2 units per pixel. The last argument marks it as a
            // prewarm rather than a live view.
            gen.WantDetailMap(new Vector2(pp.x, pp.z), aW * 1.2f, aH * 1.2f, 1.2f, true);
            // mapWarmAt only moves when a request is pending or a detail map exists. If the
            // request was refused, the next tick 1.5 s later tries again from the same spot.
            if (gen.detailBusy || gen.detailMap != null) mapWarmAt = pp;
        }

        // Mundo → tela do viewport live.
        private static Vector2 MapToScreen(Rect r, float x0, float z0, float vw, float vh, Vector3 w)
        {
            // Projection is tried through the cube, then the panoramic view, and only then the
            // flat mapping. All markers therefore follow whichever 3D view accepts the point.
            if (CubeMap.TryProject(r, w, out Vector2 cp, out _)) return cp;               // cubo
            if (VoxelMapView.TryProject(r, w, out Vector2 vp, out _)) return vp;          // panorâmico
            return new Vector2(r.x + (w.x - x0) / vw * r.width, r.y + (1f - (w.z - z0) / vh) * r.height);
        }

        // Dica que entra DEPOIS de um skyMq* zerado no mesmo frame (zeraria o par).
        private void SkyTipLater(Vector2 p, string title, string sub)
        { skyMqTip = true; skyMqPos = p; skyMqTitle = title; skyMqSub = sub; }

        // Visão 3D do mapa ativa? (visão voxel habilitada + não subterrâneo).
        private bool Map3DActive(Rect r) => VoxelMapView.Enabled && !inDungeon && gen != null;

        // Tela → mundo no plano Y=0 da visão de cima (inverso da conversão MapToScreen).
        private static Vector2 ScreenToMap(Rect r, Vector2 s, Vector2 center, float mpp)
        => new Vector2(center.x + (s.x - r.center.x) * mpp, center.y - (s.y - r.center.y) * mpp);

        // Porto grandão: o cais mais destacado (porto principal do oceano) — marcador renderizado maior.
        private static bool BigPort(Dock d) => d != null && d.name != null && d.name.StartsWith("Porto", System.StringComparison.Ordinal);
    }
}
