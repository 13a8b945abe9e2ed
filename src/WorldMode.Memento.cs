/*
 * Draws island territories on the world map, runs the Memento crystal that channels for a few
 * seconds and then returns the player to a return point, draws its HUD slot, and finds a location
 * for the sky memorial. On the map, DrawTerritoriesOnMap draws the hover highlight first, through
 * DrawHoveredTerritory, which builds and caches alpha masks with TerritoryMask. Badges, fills,
 * dashed borders and labels are drawn next, by zoom level. For the Memento, UpdateMemento polls
 * the B key and calls UseMemento, which starts the channel by setting mementoT to 0. UpdateMemento
 * then advances or cancels the channel each frame and, once it completes, either opens the
 * survival rift or sets the cooldown and calls GoToSavePoint. mementoT below zero means idle;
 * DrawMemento reads the same field and the Save cooldown fields.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Cristal Memento (tecla B): canalização de 3 s que cancela se o jogador
    /// se mover ou sofrer dano e leva de volta ao ponto de retorno (último
    /// santuário, Porto de Valhar ou a Cidade/Céu). Recarga de 5 minutos.
    /// Na sobrevivência, abre a fenda de saída da masmorra.
    /// Também desenha os territórios das ilhas no mapa e reserva o local do
    /// Memorial do Céu.
    /// </summary>
    public partial class WorldMode
    {
        // ------------------- TERRITÓRIOS NO MAPA -------------------

        private void DrawTerritoriesOnMap(Rect r, float x0, float z0, float vw, float vh, bool tips)
        {
            // Territories are drawn only in realm 0, and only once their geometry is ready.
            if (gen == null || gen.realm != 0 || !WorldTerritories.GeometryReady) return;
            // Pixels per world unit. Max(1) keeps a zero-width view from dividing by zero.
            float scale = r.width / Mathf.Max(1f, vw);
            // IMGUI draws in call order, so the hover mask drawn here sits beneath the badges,
            // fills and borders drawn later.
            if (tips) DrawHoveredTerritory(r, x0, z0, vw, vh);
            for (int isl = 0; isl < WorldTerritories.IslandCount; isl++)
            {
                Island island = WorldTerritories.IslandData(isl);
                Vector2 sc = MapToScreen(r, x0, z0, vw, vh, new Vector3(island.c.x, 0f, island.c.y));
                // Screen radius of the island with a 20% margin. For example, r=100 at scale 0.5
                // gives sr=60 px, which is below 70, so the island gets the summary badge.
                float sr = island.r * 1.2f * scale;
                if (sr < 70f && r.Contains(sc))
                {
                    // Zoom afastado: um selo por ilha com o resumo dos territórios.
                    int free = 0, held = 0, contested = 0;
                    // Green is the fallback. Each non-free territory overwrites it, so it ends as
                    // the color of the last non-free slot in order.
                    Color stateCol = new Color(0.55f, 0.85f, 0.6f);
                    for (int t = 0; t < 3; t++)
                    {
                        Territory ter = WorldTerritories.TerritoryOf(isl, t);
                        if (ter == null) continue;
                        if (ter.Free) free++;
                        else if (ter.state == TerritoryState.Dominado) { held++; stateCol = ter.StateColor; }
                        else { contested++; stateCol = ter.StateColor; }
                    }
                    // Any contest, or all three held, uses the last non-free slot's color. Every
                    // other mix, such as 1 free and 2 held, uses gold.
                    Color col = contested > 0 ? stateCol : held == 3 ? stateCol : new Color(1f, 0.82f, 0.35f);
                    float size = sr < 22f ? 22f : 26f;
                    // The badge sits above the island centre, at least 20 px up (6 + 14), and
                    // higher on larger islands.
                    Vector2 badge = new Vector2(sc.x, sc.y - Mathf.Max(6f, sr * 0.25f) - 14f);
                    float ring = Mathf.Max(10f, sr);
                    // The ring radius is kept at 10 px or more so tiny islands still show a
                    // circle.
                    Gui.RoundFrame(new Rect(sc.x - ring, sc.y - ring, ring * 2f, ring * 2f), new Color(col.r, col.g, col.b, 0.75f), 2f, ring);
                    MapIcons.LandmarkBadge(badge, col, size, contested > 0 ? "swords" : "flag", null);
                    // For example, free=1 gives "1 livre • 2 ocupados". Null slots are counted in
                    // neither free nor held, but they do fall into the "3 - free" count.
                    string summary = free == 3 ? "3 territórios livres"
                        : free > 0 ? free + " livre" + (free > 1 ? "s" : "") + " • " + (3 - free) + " ocupado" + (3 - free > 1 ? "s" : "")
                        : "sem territórios livres";
                    Gui.Text(new Rect(badge.x - 110f, badge.y - size * 0.5f - 18f, 220f, 16f), summary, 11, new Color(col.r, col.g, col.b, 0.95f), TextAnchor.MiddleCenter, 1);
                    if (tips)
                        mapTips.Add(new MapTip { pos = badge, rad = size * 0.5f, title = island.name, sub = "Ilha de territórios  •  " + summary, col = col });
                }
                // Islands under 22 px, or whose bounding box is fully off the map rect, get no
                // detail. From 22 to 70 px, both the badge and the detail are drawn.
                if (sr < 22f || sc.x + sr < r.x || sc.x - sr > r.xMax || sc.y + sr < r.y || sc.y - sr > r.yMax) continue;
                // Detail fades in between sr=22 (0) and sr=72 (1). For example, sr=47 gives 0.5.
                float fade = Mathf.Clamp01((sr - 22f) / 50f);
                for (int t = 0; t < 3; t++)
                {
                    Territory ter = WorldTerritories.TerritoryOf(isl, t);
                    // Free territories get no fill disc.
                    if (ter == null || ter.Free) continue;
                    Vector2 lp = MapToScreen(r, x0, z0, vw, vh, ter.label);
                    // The fill is a disc of 0.42 island radii around each territory's label point,
                    // not the exact territory shape.
                    float fr = island.r * 0.42f * scale;
                    Color tc = ter.StateColor;
                    Rect fill = new Rect(lp.x - fr, lp.y - fr, fr * 2f, fr * 2f);
                    // Held territories fill at alpha 0.18 and contested ones at 0.12, both scaled
                    // by fade.
                    if (fill.Overlaps(r))
                        Gui.RoundRect(fill, new Color(tc.r, tc.g, tc.b, (ter.state == TerritoryState.Dominado ? 0.18f : 0.12f) * fade), fr);
                }
                Color line = new Color(1f, 1f, 1f, 0.7f * fade);
                Color shadow = new Color(0f, 0f, 0f, 0.35f * fade);
                // Line width grows with island size. sr=160 gives 1, which is clamped up to 1.5,
                // and sr=480 or more gives 3.
                float width = Mathf.Clamp(sr / 160f, 1.5f, 3f);
                for (int t = 0; t < 3; t++)
                {
                    // Border is a world-space polyline. Fewer than two points cannot form a
                    // segment.
                    Vector3[] border = WorldTerritories.Border(isl, t);
                    if (border == null || border.Length < 2) continue;
                    Vector2 prev = MapToScreen(r, x0, z0, vw, vh, border[0]);
                    for (int p = 1; p < border.Length; p++)
                    {
                        // Only segments ending at odd p are drawn (0→1, 2→3, ...), which produces
                        // dashes. A segment is drawn only when both ends are inside the rect,
                        // because lines are not clipped. prev still advances on skipped segments.
                        Vector2 cur = MapToScreen(r, x0, z0, vw, vh, border[p]);
                        // Segmentos alternados: contorno tracejado.
                        if ((p & 1) == 1 && r.Contains(prev) && r.Contains(cur))
                        {
                            // The shadow is offset one pixel down-right and drawn first, so the
                            // white line lands on top of it.
                            TerrMapLine(prev + Vector2.one, cur + Vector2.one, width, shadow);
                            TerrMapLine(prev, cur, width, line);
                        }
                        prev = cur;
                    }
                }
                // Labels appear only at 70 px or more, the same point where the summary badge
                // stops.
                if (sr < 70f) continue;
                int fs = sr > 260f ? 16 : 14;
                for (int t = 0; t < 3; t++)
                {
                    Territory ter = WorldTerritories.TerritoryOf(isl, t);
                    // Free territories still get a name and status, but no icon.
                    if (ter == null) continue;
                    Vector2 lp = MapToScreen(r, x0, z0, vw, vh, ter.label);
                    if (!r.Contains(lp)) continue;
                    Color tc = ter.StateColor;
                    // A flag marks held territories and swords mark contested ones; any other
                    // state gets no icon.
                    if (ter.state == TerritoryState.Dominado)
                        MapIcons.LandmarkBadge(new Vector2(lp.x, lp.y - 26f), tc, 20f, "flag", null);
                    else if (ter.state == TerritoryState.EmContestacao)
                        MapIcons.LandmarkBadge(new Vector2(lp.x, lp.y - 26f), tc, 20f, "swords", null);
                    Gui.Text(new Rect(lp.x - 150f, lp.y - 11f, 300f, 22f), ter.name, fs, new Color(1f, 1f, 1f, fade), TextAnchor.MiddleCenter, 2);
                    Gui.Text(new Rect(lp.x - 170f, lp.y + 9f, 340f, 20f), ter.status, 12, new Color(tc.r, tc.g, tc.b, fade), TextAnchor.MiddleCenter, 1);
                    // TerritoryTimer returning null means there is no timer line.
                    string timer = TerritoryTimer(ter);
                    if (timer != null)
                        Gui.Text(new Rect(lp.x - 150f, lp.y + 26f, 300f, 18f), timer, 12, new Color(1f, 0.85f, 0.5f, fade), TextAnchor.MiddleCenter, 1);
                }
            }
        }

        /// <summary>Máscara (alpha) da área de um território, com borda realçada; cacheada por id.</summary>
        private Texture2D TerritoryMask(int id, Vector2 c, float R)
        {
            Texture2D tex;
            // Masks are cached by id only. A destroyed texture compares equal to null in Unity, so
            // it gets rebuilt.
            if (terrMasks.TryGetValue(id, out tex) && tex != null) return tex;
            // 160×160 pixels at one byte each (Alpha8), with no mipmaps.
            const int Res = 160;
            tex = new Texture2D(Res, Res, TextureFormat.Alpha8, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "territorio" + id;
            // Kept out of the hierarchy and out of scene saves. It lives in terrMasks until
            // destroyed explicitly.
            tex.hideFlags = HideFlags.HideAndDontSave;
            bool[] inside = new bool[Res * Res];
            float size = R * 2f;
            for (int y = 0; y < Res; y++)
                for (int x = 0; x < Res; x++)
                {
                    // Samples pixel centres across a square of side 2R centred on c. With R=115,
                    // each pixel covers about 1.44 world units.
                    float wx = c.x - R + (x + 0.5f) / Res * size;
                    float wz = c.y - R + (y + 0.5f) / Res * size;
                    // Deep water is excluded even when it lies inside the territory's region.
                    inside[y * Res + x] = WorldTerritories.TerritoryAt(wx, wz) == id && !gen.IsDeep(wx, wz);
                }
            byte[] px = new byte[Res * Res];
            for (int y = 0; y < Res; y++)
                for (int x = 0; x < Res; x++)
                {
                    int i = y * Res + x;
                    if (!inside[i]) continue;
                    // The image-border tests come first and short-circuit, so the neighbour
                    // indices i±1 and i±Res are only read when they are in range.
                    bool edge = x == 0 || y == 0 || x == Res - 1 || y == Res - 1
                        || !inside[i - 1] || !inside[i + 1] || !inside[i - Res] || !inside[i + Res];
                    // Edge pixels get full alpha and the interior gets 105, which gives a brighter
                    // outline. Outside pixels stay at 0.
                    px[i] = edge ? (byte)255 : (byte)105;
                }
            // Writes the raw bytes, then uploads them without generating mipmaps.
            tex.SetPixelData(px, 0, 0);
            tex.Apply(false);
            terrMasks[id] = tex;
            return tex;
        }

        private void DrawHoveredTerritory(Rect r, float x0, float z0, float vw, float vh)
        {
            // Event.current is null outside GUI event processing.
            if (Event.current == null) return;
            Vector2 mouse = Event.current.mousePosition;
            if (!r.Contains(mouse)) return;
            Vector2 w;
            // With the 3D map active, the cube map unprojection is tried first, then the voxel
            // view. If 3D is off or both fail, the linear 2D mapping is used. Screen y is flipped
            // because GUI y grows downward while world z grows upward. For example, a mouse at the
            // rect centre maps to (x0+vw/2, z0+vh/2).
            if (!Map3DActive(r) || !CubeMap.TryUnproject(r, mouse, out w) && !VoxelMapView.TryUnproject(r, mouse, out w))
                w = new Vector2(x0 + (mouse.x - r.x) / r.width * vw, z0 + (r.yMax - mouse.y) / r.height * vh);
            int id = WorldTerritories.TerritoryAt(w.x, w.y);
            // A negative id means no territory.
            if (id < 0 || gen.IsDeep(w.x, w.y)) return;
            Territory ter = WorldTerritories.Get(id);
            if (ter == null) return;
            // Three territory ids per island. For example, id 7 is island 2, slot 1.
            Island island = WorldTerritories.IslandData(id / 3);
            // The mask square spans 1.15 island radii each way. The same half is passed to
            // TerritoryMask, so the cached mask matches this screen area.
            float half = island.r * 1.15f;
            // Opposite corners of the square. Min/Max below orders them whatever the axis
            // orientation.
            Vector2 p0 = MapToScreen(r, x0, z0, vw, vh, new Vector3(island.c.x - half, 0f, island.c.y + half));
            Vector2 p1 = MapToScreen(r, x0, z0, vw, vh, new Vector3(island.c.x + half, 0f, island.c.y - half));
            Rect area = Rect.MinMaxRect(Mathf.Min(p0.x, p1.x), Mathf.Min(p0.y, p1.y), Mathf.Max(p0.x, p1.x), Mathf.Max(p0.y, p1.y));
            // Skips drawing when the island covers under 4 px on screen.
            if (area.width < 4f) return;
            Color col = ter.StateColor;
            // Pulse swings between 0.6 and 1.0, so the tint alpha ranges from 0.45 to 0.75.
            float pulse = 0.8f + 0.2f * Mathf.Sin(Time.unscaledTime * 4f);
            // GUI.color is global IMGUI state, so it is restored after the tinted draw.
            Color prev = GUI.color;
            GUI.color = new Color(col.r, col.g, col.b, 0.75f * pulse);
            GUI.DrawTexture(area, TerritoryMask(id, island.c, half), ScaleMode.StretchToFill, true);
            GUI.color = prev;
            // The tooltip follows the mouse. rad 0 and area=true mark it as an area hover rather
            // than an icon hover.
            mapTips.Add(new MapTip { pos = mouse, rad = 0f, title = ter.name, sub = ter.bannerSub, col = col, area = true });
        }

        // ------------------- CRISTAL MEMENTO (B) -------------------

        /// <summary>Recarga do Cristal Memento após cada uso: 5 minutos.</summary>
        private const float MementoCooldown = 300f;

        /// <summary>Duração da canalização do Cristal Memento: 3 s.</summary>
        private const float MementoTime = 3f;

        /// <summary>
        /// Seconds of cooldown left, measured on Save.playTime rather than the wall clock. 0 means
        /// ready.
        /// </summary>
        private float MementoLeft =>
            Mathf.Max(0f, Save.mementoReadyAt - Save.playTime);

        /// <summary>
        /// Nome do ponto de retorno exibido na HUD: em Valhar, o porto; com
        /// santuário salvo, o nome dele; senão, a Cidade (Cristal da Fonte).
        /// </summary>
        private string SavePointName()
        {
            // Realm 1 is Valhar, whose return point is always its port.
            if (gen != null && gen.realm == 1) return "Porto de Valhar";
            // A lastShrine of -1, set by the fountain option, matches no shrine and falls through
            // to the city.
            int exact = gen != null ? gen.ShrineIndex(Save.lastShrine) : Save.lastShrine;
            if (gen != null && exact >= 0 && exact < gen.shrines.Length)
                return gen.ShrineTitle(exact);
            return "Cidade  -  Cristal da Fonte";
        }

        private void UseMemento()
        {
            if (player == null || !player.IsAlive || dead) return;
            // Pressing B during a channel cancels it.
            if (mementoT >= 0f) { CancelMemento("Cristal Memento cancelado"); return; } // alterna pra cancelar
            string deny = null;
            // In survival, the cooldown, boat, dungeon and duel checks are all skipped.
            if (!inSurvival)
            {
                if (MementoLeft > 0f) deny = "Cristal Memento recarregando: " + FmtMin(MementoLeft);
                else if (onBoat || Riding) deny = "Desembarque antes de usar o Cristal Memento";
                else if (inDungeon) deny = "O Cristal Memento não funciona dentro de masmorras";
                else if (duelWith != 0 || coloMode != 0) deny = "Não dá para usar durante um duelo";
            }
            if (deny != null)
            {
                Fx.Text(deny, player.transform.position + Vector3.up * 2.4f, Color.white, 0.85f, 1.3f);
                Sfx.Play(Snd.Beep, 0.5f, 0.7f, 0f);
                return;
            }
            // Setting mementoT to 0 starts the channel. hp is snapshotted so UpdateMemento can
            // detect damage.
            mementoT = 0f;
            mementoHp = player.hp;
            Sfx.Play(Snd.UltCharge, 0.6f, 1.3f, 0f);
            Fx.Ring(player.transform.position, 0.4f, MementoCol, 30, 4f, 0.15f, 0.2f, 0.7f);
        }

        private void CancelMemento(string msg)
        {
            // Does nothing when idle, so no cancel sound plays twice.
            if (mementoT < 0f) return;
            mementoT = -1f;
            if (player != null && msg != null) Fx.Text(msg, player.transform.position + Vector3.up * 2.4f, MementoCol, 0.8f, 1.1f);
            Sfx.Play(Snd.Beep, 0.4f, 0.8f, 0f);
        }

        private void UpdateMemento(float dt)
        {
            // Key input is ignored while InputLocked is set. The channel itself keeps updating
            // below.
            if (!InputLocked && InputUtil.KeyDown(AVKey.B)) UseMemento();
            if (mementoT < 0f) return;
            // A dead or missing player ends the channel silently, with no message or sound.
            if (player == null || !player.IsAlive || dead) { mementoT = -1f; return; }
            // Movement input above 0.05 squared (about 0.22 magnitude), a busy action, or boarding
            // cancels the channel.
            if (Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f || player.Busy || onBoat)
            { CancelMemento("Cristal Memento cancelado (você se moveu)"); return; }
            // Only drops of more than 0.5 hp cancel. For example, 100 to 99.4 cancels; healing
            // never does.
            if (player.hp < mementoHp - 0.5f) { CancelMemento("Cristal Memento interrompido!"); return; }
            mementoT += dt;
            // Refires every 0.05 s, about 20 times a second, with two motes each time.
            mementoFx -= dt;
            if (mementoFx <= 0f)
            {
                mementoFx = 0.05f;
                Vector3 c = player.transform.position;
                float ph = mementoT * 9f;
                // The orbit shrinks from 1.4 to 0.6 over 3 s (1.0 at 1.5 s), while the motes rise
                // from 0.3 to 2.1 above the feet.
                float rad = Mathf.Lerp(1.4f, 0.6f, mementoT / MementoTime);
                using (NetSync.Scope _s = NetSync.Local()) for (int i = 0; i < 2; i++)
                {
                    // The two motes are half a turn apart and orbit at 9 rad/s.
                    float a = ph + i * Mathf.PI;
                    Fx.Mote(c + new Vector3(Mathf.Cos(a) * rad, 0.3f + mementoT * 0.6f, Mathf.Sin(a) * rad),
                        Vector3.up * 1.2f, MementoCol, new Color(0.8f, 0.95f, 1f, 0f), 0.12f, 0.6f);
                }
            }
            if (mementoT >= MementoTime)
            {
                // Reset before travelling so the completion branch runs only once.
                mementoT = -1f;
                // Na sobrevivência: sai da masmorra pela fenda, sem recarga.
                if (inSurvival)
                {
                    // Survival exit: closes the panel and starts the rift. The callback checks
                    // inSurvival again before leaving, and no cooldown is applied.
                    svPanel = 0;
                    StartRift(() => { if (inSurvival) LeaveDungeon(true); }, 1);
                    return;
                }
                // The cooldown is set before travel.
                Save.mementoReadyAt = Save.playTime + MementoCooldown;
                GoToSavePoint();
            }
        }

        /// <summary>
        /// Destino do Cristal Memento: em Valhar, o ponto de chegada do reino;
        /// senão, o último santuário salvo; sem santuário, o Céu.
        /// </summary>
        private void GoToSavePoint()
        {
            if (player == null) return;
            // Efeitos de partida.
            Fx.Burst(player.transform.position + Vector3.up, MementoCol, 30, 6f, 0.14f, 0.7f, -2f, 0.6f);
            Fx.Flash(MementoCol, 0.25f);
            // Valhar returns early, skipping the banner and the save below.
            if (gen.realm == 1) { TravelTo(RealmSpawn()); return; }
            int idx = gen.ShrineIndex(Save.lastShrine);
            // An index outside the shrine array, including from a lastShrine of -1, goes to the
            // sky branches.
            if (idx >= 0 && idx < gen.shrines.Length)
            {
                // Leaving the sky for a ground shrine clears the sky state and hides the sky
                // first.
                if (inSky) { inSky = false; SetSkyVisible(false); curZone = (Zone)255; }
                Vector3 arrival, facing;
                // An exact city arrival with facing is preferred. Otherwise the player lands 0.6
                // up and 3.5 back on z from the shrine.
                if (CityShrineArrival(idx, out arrival, out facing))
                    TravelToExact(arrival, facing);
                else
                    TravelTo(gen.shrines[idx] + new Vector3(0f, 0.6f, -3.5f));
            }
            else if (!inSky)
            {
                // With no valid shrine, a player on the ground is sent to the sky.
                GoSky(true);
            }
            else
            {
                // Already in the sky: the player is moved to the sky spawn.
                TravelTo(SkySpawn);
            }
            // The banner reads SavePointName after travel, then progress is saved.
            Fx.Banner("CRISTAL MEMENTO", SavePointName(), MementoCol, 2.2f);
            WorldSave.Save();
        }

        /// <summary>
        /// Adiciona ao diálogo das Fontes o botão que torna a Cidade o ponto de
        /// retorno do Memento e a viagem rápida para os santuários desbloqueados.
        /// </summary>
        private void AddFountainTravel(Dialog d)
        {
            // Offered only while a shrine is the return point. Setting it to -1 makes both
            // SavePointName and GoToSavePoint pick the city or sky.
            if (Save.lastShrine >= 0)
                d.Add("Tornar ponto de retorno (Himmelstor)", () =>
                {
                    Save.lastShrine = -1;
                    // Choosing the city as return point also restores full hp.
                    if (player != null) player.hp = player.maxHp;
                    Fx.Ring(player.transform.position, 0.5f, MementoCol, 36, 7f, 0.2f, 0.25f, 0.7f);
                    Sfx.Play(Snd.Blink, 0.7f, 1.2f, 0.06f);
                    Toast("Ponto de retorno", "Cidade  -  Cristal da Fonte", MementoCol);
                    WorldSave.Save();
                    Close();
                });
            // Fast travel is offered only in realm 0.
            if (gen == null || gen.realm != 0) return;
            int unlocked = 0;
            // Counts unlocked shrines through ShrineSlot, which maps each shrine index into
            // Save.shrines.
            for (int i = 0; i < gen.shrines.Length; i++)
                if (Save.shrines[gen.ShrineSlot(i)]) unlocked++;
            if (unlocked > 0)
                d.Add("Viagem rápida para um santuário (" + unlocked + ")",
                    () => OpenShrineTravelMap(-1, WorldGen.TreeDoor));
        }

        private static string FmtMin(float s)
        {
            // Rounds up, so 0.2 s shows "1 s", 59.1 shows "1:00" and 125 shows "2:05".
            int c = Mathf.CeilToInt(s);
            if (c < 60) return c + " s";
            return (c / 60) + ":" + (c % 60).ToString("00");
        }

        private void DrawMemento()
        {
            // A 48 px slot to the right of the core HUD, vertically centred on it.
            Rect m = new Rect(CoreRightX + 174f + 4f, CoreCenter.y - 24f, 48, 48);
            float left = MementoLeft;
            bool ready = left <= 0f;
            // Slot de vidro da HUD.
            HudGlass.Slot(m, ready, MementoCol, 14f);
            // The icon dims to 35% alpha while recharging.
            float a = ready ? 1f : 0.35f;
            float cx = m.x + m.width / 2f, cy = m.y + m.height / 2f - 1f;
            float tm = Time.unscaledTime;
            // The ready icon bobs up to 1.6 px.
            float hover = ready ? Mathf.Sin(tm * 2.2f) * 1.6f : 0f;
            Color pulCol = new Color(0.62f, 0.45f, 1f);
            if (ready) Gui.RadialGlow(new Rect(cx - 24f, cy - 24f, 48f, 48f),
                new Color(0.7f, 0.55f, 1f, 0.35f + 0.12f * Mathf.Sin(tm * 2.8f)));
            // Ícone: cristal, esmaecido enquanto recarrega.
            Color tint = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, a);
            Texture2D ig = HudIcons.Crystal(pulCol);
            // Height is fixed at 34 px; width follows the texture's aspect ratio.
            float ih = 34f, iw = ih * ig.width / ig.height;
            GUI.DrawTexture(new Rect(cx - iw / 2f, cy - ih / 2f + hover, iw, ih), ig);
            GUI.color = tint;
            if (ready)
            {
                // p rises 0→1→0 once about every 1.67 s. The sparkle shows only above 0.05.
                float p = Mathf.Sin(Mathf.Repeat(tm * 0.6f, 1f) * Mathf.PI);
                if (p > 0.05f) HudIcons.Sparkle(new Vector2(cx + 6f, cy - 9f + hover), 2.5f + 2f * p, new Color(1f, 1f, 1f, p));
            }
            if (!ready)
            {
                // The dark overlay shrinks from full height with the remaining cooldown. For
                // example, 150 s left covers half the slot.
                Gui.RoundRect(new Rect(m.x + 2, m.y + 2f, m.width - 4f, (m.height - 4f) * Mathf.Clamp01(left / MementoCooldown)), new Color(0, 0, 0, 0.55f), 12);
                Gui.Text(new Rect(m.x, m.y + 40f, m.width - 6f, 22f), FmtMin(left), 13, Color.white, TextAnchor.UpperRight, 2);
            }
            Gui.KeyCap(new Rect(m.x - 6, m.y - 8f, 20, 20), "B");
            if (m.Contains(Event.current.mousePosition))
                Gui.Text(new Rect(m.x - 160, m.y - 34, 380, 22f), "Cristal Memento  •  volta para: " + SavePointName(), 13, Color.white, TextAnchor.UpperCenter, 1);
            // Barra de canalização.
            if (mementoT >= 0f)
            {
                // The channel bar is 320 px wide, centred horizontally, 380 px above the bottom of
                // the screen.
                Rect bar = new Rect(Gui.W / 2f - 160, Gui.H - 380f, 320f, 34f);
                Gui.RoundRect(bar, new Color(0.02f, 0.03f, 0.07f, 0.7f), 10);
                Gui.RoundFrame(bar, MementoCol, 1.5f, 10);
                // Fill grows with mementoT / MementoTime. For example, 1.5 s fills half.
                Gui.RoundRect(new Rect(bar.x + 6f, bar.y + 24f, (bar.width - 12f) * Mathf.Clamp01(mementoT / MementoTime), 5f), MementoCol, 3);
                Gui.Text(new Rect(bar.x, bar.y + 2f, bar.width, 22f), "Cristal Memento  →  " + SavePointName(), 14, Color.white, TextAnchor.MiddleCenter, 1);
            }
        }

        // ------------------- MEMORIAL DO CÉU -------------------

        /// <summary>Procura e reserva um local livre para o Memorial do Céu perto da torre.</summary>
        private void ReserveMemorialSky()
        {
            // Reset, so a failed search leaves the memorial unplaced and nothing reserved.
            skyMemorialFound = false;
            // Clearance radius checked against existing reservations.
            float r = 22f;
            Vector2 t = new Vector2(TowerPos.x, TowerPos.z);
            // Angle, in degrees, from the tower toward the world origin.
            float toW = Mathf.Atan2(-t.y, -t.x) * Mathf.Rad2Deg;
            // First search: distances from the tower step from 54 to 92 in 3s, and angles
            // alternate sides at 55° to 235° from the origin direction in 3° steps. The first free
            // spot wins; break leaves the side loop, and the && conditions stop the outer loops.
            for (float gap = 30 + r + 2f; gap <= 30 + r + 40f && !skyMemorialFound; gap += 3f)
                for (int k = 0; k <= 60 && !skyMemorialFound; k++)
                    for (int s = -1; s <= 1; s += 2)
                    {
                        float ang = toW + s * (55f + k * 3f);
                        float x = t.x + Mathf.Cos(ang * Mathf.Deg2Rad) * gap, z = t.y + Mathf.Sin(ang * Mathf.Deg2Rad) * gap;
                        if (IsReserved(x, z, r)) continue;
                        skyMemorialXZ = new Vector2(x, z);
                        skyMemorialFound = true; break;
                    }
            // Fallback: a ring around the origin, radius 80 to 112, starting at 270° in 6° steps
            // over a full turn.
            if (!skyMemorialFound)
                for (float distance = 80; distance <= 112 && !skyMemorialFound; distance += 2)
                    for (int k = 0; k <= 60 && !skyMemorialFound; k++)
                    {
                        float ang = 270 + k * 6f;
                        float x = Mathf.Cos(ang * Mathf.Deg2Rad) * distance, z = Mathf.Sin(ang * Mathf.Deg2Rad) * distance;
                        if (IsReserved(x, z, r)) continue;
                        skyMemorialXZ = new Vector2(x, z);
                        skyMemorialFound = true;
                    }
            // Reserves radius 21, just under the 22 checked.
            if (skyMemorialFound) Reserve(skyMemorialXZ.x, skyMemorialXZ.y, 21);
        }

        private Vector3 MemAt(float ang, float r)
        {
            // Angle measured from the direction of memEntry, plus ang degrees. For example,
            // memEntry (0,1) and ang 90 give 180°, i.e. the point (x−r, 170, z).
            float b = Mathf.Atan2(memEntry.y, memEntry.x) + ang * Mathf.Deg2Rad;
            return new Vector3(skyMemorialXZ.x + Mathf.Cos(b) * r, 170f, skyMemorialXZ.y + Mathf.Sin(b) * r);
        }
    }
}
