/*
 * Draws the survival map's side panel: a clickable list of places with distances, a biome colour
 * legend and a footer showing exploration progress and the seed. It also handles the map waypoint.
 * SvmSetWp fixes its map and world positions in svmHasWp, svmWp and svmWpW, SvDrawWaypointHud and
 * SvMiniWaypoint read them, and SvmClearWp clears them. BuildSurvivalEntrance places a seed portal
 * model, an NPC and an interactable beside each home portal in realm 0, collecting the objects in
 * svEntranceGos so SyncSurvivalEntrance can show or hide them. The NPC dialogs open one's own or a
 * friend's world and toggle entry permissions, which are saved locally and then sent to the
 * server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // --- Survival map: pan + zoom ---
        void SvmDrawSide(Rect r, float maxMpp)
        {
            // Read once so the nested Row closure can test hover and clicks against the same
            // event, and consume a left click so nothing else reacts to it.
            Event ev = Event.current;
            Gui.Box(r, Gui.Panel);
            Gui.Text(new Rect(r.x + AltarTopR, r.y + 12, r.width - GlHalf, GlHalf), "MUNDO SURVIVAL", FounderTitle, SvCol, TextAnchor.UpperLeft, 2);
            // The owner label falls back to "seu mundo" both for one's own world and when the
            // owner name is empty.
            string owner = svMine || string.IsNullOrEmpty(svOwnerName) ? "seu mundo" : "mundo de " + svOwnerName;
            // The caller's Loc.Suspend value is kept so each numeric text below can be drawn with
            // it forced on and then restored to what it was, rather than reset to false.
            bool suspend = Loc.Suspend;
            Gui.Text(new Rect(r.x + AltarTopR, r.y + CorruptCrossL, r.width - GlHalf, 22), owner, 14, new Color(1, 1, 1, 0.6f), TextAnchor.UpperLeft, 2);
            float y = r.y + 76;
            Gui.Text(new Rect(r.x + AltarTopR, y, r.width - GlHalf, 22), "Lugares  •  clique para ver", 14, Gui.Accent);
            y += 26;
            // Player position read once; every Row measures its distance from SvmB(pp), i.e. in
            // the same map-plane coordinates as the row targets.
            Vector3 pp = player.transform.position;
            // one row per POI: click to look at it. "on" rows are the discovered ones
            void Row(string name, string glyph, Color col, Vector2 b, bool on)
            {
                // Row captures y and advances it by one row step per call, so rows stack in call
                // order and later sections continue below them.
                Rect row = new Rect(r.x + 10, y, r.width - GalHoldZ1, GlHalf);
                y += CorruptDonutOuter;
                // Only discovered rows can be hovered, so undiscovered ones never react to clicks.
                bool hover = on && row.Contains(ev.mousePosition);
                Gui.Rect(row, hover ? new Color(1, 1, 1, 0.12f) : new Color(1, 1, 1, on ? 0.04f : 0.02f));
                Gui.Rect(new Rect(row.x, row.y, 5, row.height), on ? col : new Color(col.r, col.g, col.b, NarrOut));
                MapIcons.Glyph(new Rect(row.x + TunnelCeil, row.y + 9, AltarTopR, AltarTopR), glyph, on ? col : new Color(1, 1, 1, NarrOut));
                Gui.Text(new Rect(row.x + 42, row.y + 2, row.width - 140, row.height - 4), name, 16,
                    on ? Color.white : new Color(1, 1, 1, 0.4f), TextAnchor.MiddleLeft);
                if (on)
                {
                    // Distance in map-plane units, shown as kilometres from 1000 up: d = 1540
                    // reads "1.5 km", d = 640.4 reads "640 m".
                    float d = (b - SvmB(pp)).magnitude;
                    Loc.Suspend = true;
                    Gui.Text(new Rect(row.xMax - 100, row.y + 2, 92, row.height - 4),
                        d >= 1000f ? (d / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(d) + " m",
                        PHay, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleRight);
                    Loc.Suspend = suspend;
                }
                else Gui.Text(new Rect(row.xMax - 140, row.y + 2, 132, row.height - 4), "ainda não", PHay,
                    new Color(1, 1, 1, 0.4f), TextAnchor.MiddleRight);
                // A left click on a hovered row sets the pan and zoom targets: centre on the row's
                // point, zoom 1.2 metres per pixel unless maxMpp is smaller.
                if (hover && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    svmTargetCenter = b;
                    svmTargetMpp = Mathf.Min(1.2f, maxMpp);
                    ev.Use();
                }
            }
            Row("Você", "eye", MapIcons.PlayerBlue, SvmB(pp), true);
            Row("Portal das Sementes", "portal", SvCol, svmPortalB, true);
            // Without a bed the row still appears, marked off with a zero position, so it shows
            // "ainda não" and cannot be clicked.
            bool bed = svInv != null && svInv.hasBed;
            Row("Sua cama", "house", SvmBedCol,
                bed ? SvmB(new Vector3(svInv.bx, svInv.by, svInv.bz)) : Vector2.zero, bed);
            if (svmHasWp)
            {
                Row("Destino marcado", "flag", WaypointCol, svmWp, true);
            }
            // Each corrupted land gets its own row, counted as discovered only once SvmExplored
            // reports its spot as explored.
            for (int i = 0; i < svmCorruptAt.Length; i++)
                Row("Terras Corrompidas", "skull", SvmPurple, svmCorruptAt[i], SvmExplored(svmCorruptAt[i]));
            y += 8;
            // Biomas
            Gui.Text(new Rect(r.x + AltarTopR, y, r.width - GlHalf, 22), "Biomas", 14, Gui.Accent);
            y += 26;
            // Fixed display order of biome ids; each id also indexes SvBiome.Names.
            int[] shown = { 2, 3, 8, 7, 4, 5, 6, 1, 9, 10, 12, 0, PTile };
            float half = (r.width - GlHalf) / 2f;
            for (int k = 0; k < shown.Length; k++)
            {
                int biome = shown[k];
                // Two-column grid: even k goes left, odd k right, and k / 2 picks the 24 px row,
                // so k = 5 lands in the right column, third row (cy = y + 48).
                float cx = r.x + AltarTopR + (k % 2) * half;
                float cy = y + (k / 2) * 24;
                // Stops the legend before it reaches the space kept above the footer; any
                // remaining entries are simply not drawn.
                if (cy + SvmFogCell > r.yMax - 120) break;
                // Three ids get fixed swatch colours; every other id takes its colour from
                // SvGen0Col.
                Color col = biome == 12 ? new Color(GlBallR, RollTime, 0.9f) : (biome == 10 ? new Color(0.95f, 0.97f, 1f) : (biome == 0 ? new Color(0.12f, 0.32f, 0.6f) : SvGen0Col(biome)));
                Gui.RoundRect(new Rect(cx, cy + 5, TunnelCeil, TunnelCeil), col, 4);
                Gui.TextFit(new Rect(cx + GalHoldZ1, cy, half - SvmFogCell, 22), SvBiome.Names[biome],
                    PHay, new Color(1, 1, 1, 0.82f));
            }
            // The floating islands swatch takes slot n, just after the last biome: with 13 ids it
            // goes in the right column at dy = y + 144. If the loop stopped early, this slot is
            // lower still and fails the same test.
            int n = shown.Length;
            float dx = r.x + AltarTopR + (n % 2) * half, dy = y + (n / 2) * 24;
            if (dy + SvmFogCell <= r.yMax - 120)
            {
                Gui.RoundRect(new Rect(dx, dy + 5, TunnelCeil, TunnelCeil), new Color(0.8f, 0.96f, 0.72f), 4);
                Gui.RoundFrame(new Rect(dx, dy + 5, TunnelCeil, TunnelCeil), new Color(0.14f, 0.16f, 0.26f), 2, 4);
                Gui.TextFit(new Rect(dx + GalHoldZ1, dy, half - SvmFogCell, 22), "Ilhas Flutuantes",
                    PHay, new Color(1, 1, 1, 0.82f));
            }
            // footer: fog percentage + seed
            Rect fr = new Rect(r.x + 10, r.yMax - TravSpawnMin, r.width - GalHoldZ1, 100);
            Gui.Rect(fr, new Color(0, 0, 0, 0.35f));
            // Exploration share is svmFogCount divided by 16384 and clamped to 0..1, so 4096 gives
            // 0.25 and shows "25.0%".
            float pct = Mathf.Clamp01(svmFogCount / 16384f);
            Gui.Text(new Rect(fr.x + 12, fr.y + 8, fr.width - SvmFogCell, 22), "Explorado", 15, Color.white);
            Loc.Suspend = true;
            Gui.Text(new Rect(fr.x + 12, fr.y + 8, fr.width - SvmFogCell, 22), (pct * 100f).ToString("0.0") + "%", 15, SvCol, TextAnchor.UpperRight);
            Loc.Suspend = suspend;
            Rect bar = new Rect(fr.x + 12, fr.y + TrSpeed, fr.width - SvmFogCell, 10);
            Gui.RoundRect(bar, new Color(0, 0, 0, 0.55f), 5);
            // The fill is inset 2 px on each side and scaled by pct; Max keeps its width from
            // going negative.
            Gui.RoundRect(new Rect(bar.x + 2, bar.y + 2, Mathf.Max(0, (bar.width - 4) * pct), bar.height - 4), SvCol, 3);
            Gui.Text(new Rect(fr.x + 12, fr.y + 52, fr.width - SvmFogCell, GalHoldZ1), "Semente", PHay, new Color(1, 1, 1, 0.6f));
            Loc.Suspend = true;
            Gui.Text(new Rect(fr.x + 12, fr.y + 52, fr.width - SvmFogCell, GalHoldZ1), svSeed.ToString(), PHay, new Color(1, 1, 1, 0.6f), TextAnchor.UpperRight);
            Loc.Suspend = suspend;
            // Only the editor or a GM gets the fog toggle, which flips svmShowAll; everyone else
            // sees a hint instead.
            if (Application.isEditor || WorldNet.IsGM)
            {
                if (Gui.Button(new Rect(fr.x + 12, fr.y + 72, EgShowR, SvmFogCell), svmShowAll ? "Névoa: desligada" : "Névoa: ligada", Gui.PanelLight, 12))
                {
                    svmShowAll = !svmShowAll;
                }
            }
            else Gui.Text(new Rect(fr.x + 12, fr.y + 74, fr.width - SvmFogCell, GalHoldZ1), "ande para revelar o mapa", 12, new Color(1, 1, 1, 0.5f));
        }

        // --- waypoint: click a point on the zoomed-in map to walk there ---
        void SvmSetWp(Vector2 b)
        {
            // The ground height below needs the generator, so without one nothing is set.
            if (svGen == null) return;
            // Keeps the waypoint inside the square of half-size SvmR around the world origin.
            b.x = Mathf.Clamp(b.x, -SvmR, SvmR);
            b.y = Mathf.Clamp(b.y, -SvmR, SvmR);
            svmWp = b;
            // fix the height once, by the ground at press time, so the 3D marker stays put
            int wy = Mathf.Max(svGen.Column(Mathf.FloorToInt(b.x), Mathf.FloorToInt(b.y)).h, IceRaidLevel) + 1;
            // Map coordinates are relative to svOrigin, so the world position adds it back on
            // every axis.
            svmWpW = new Vector3(svOrigin.x + b.x, svOrigin.y + wy, svOrigin.z + b.y);
            svmHasWp = true;
            Sfx.Play(Snd.Blink, 0.5f, 1.5f);
            Toast("Destino marcado", "siga a bandeira dourada  •  botão direito nela de novo tira", WaypointCol);
        }
        void SvmClearWp(bool sound)
        {
            // Returns early when no waypoint is set, so a second clear plays no sound.
            if (!svmHasWp) return;
            svmHasWp = false;
            if (sound) Sfx.Play(Snd.Click, 0.5f, 0.9f);
        }
        // in-world beacon + screen needle toward the set waypoint (survival only)
        void SvDrawWaypointHud()
        {
            // Draws only in survival with a waypoint, player and camera present, and not while the
            // world is loading.
            if (!inSurvival || !svmHasWp || player == null || cam == null || svLoading) return;
            Vector3 pp = player.transform.position;
            // Horizontal distance only, so height differences never block arrival; coming within 6
            // units counts as reaching it.
            float d = new Vector2(svmWpW.x - pp.x, svmWpW.z - pp.z).magnitude;
            if (d < 6f)
            {   // arrived: clear the flag
                // Cleared silently so the arrival sound replaces the click.
                SvmClearWp(false);
                Sfx.Play(Snd.Blink, 0.6f, 1.2f);
                Toast("Você chegou!", "destino do mapa alcançado", WaypointCol);
                return;
            }
            // Projects a point above the marker, then flips screen y and divides by Gui.Scale to
            // get GUI coordinates.
            Vector3 sc = cam.WorldToScreenPoint(svmWpW + Vector3.up * RuneTrigger);
            bool behind = sc.z < 0.1f;
            Vector2 p = new Vector2(sc.x / Gui.Scale, (Screen.height - sc.y) / Gui.Scale);
            // A point behind the camera projects mirrored; reflecting it through the screen centre
            // puts the edge arrow on the correct side.
            if (behind) p = new Vector2(Gui.W - p.x, Gui.H - p.y);
            // On screen only when in front of the camera and at least ExploreRadius from every
            // edge; otherwise the edge needle is drawn.
            bool onScreen = !behind && p.x > ExploreRadius && p.x < Gui.W - ExploreRadius && p.y > ExploreRadius && p.y < Gui.H - ExploreRadius;
            string dist = d >= 1000f ? (d / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(d) + " m";
            bool suspend = Loc.Suspend;
            Loc.Suspend = true;
            if (onScreen)
            {
                // Badge size eases from 30 at distance 0 to 22 at 300 and beyond, e.g. 26 at 150.
                float s = Mathf.Lerp(30f, 22f, Mathf.Clamp01(d / 300f));
                MapIcons.LandmarkBadge(p, WaypointCol, s, "flag");
                Gui.Text(new Rect(p.x - 60, p.y + s * 0.65f, 120, GalHoldZ1), dist, 14,
                    Color.Lerp(WaypointCol, Color.white, 0.4f), TextAnchor.UpperCenter, 2);
            }
            else
            {
                // Pushes the direction from the centre out to the inset border: m is the smaller
                // of the x and y scale factors. With dir = (800, 100) and inset half-sizes 900 and
                // 500, the factors are 1.125 and 5, so the badge lands on the side edge.
                Vector2 c = new Vector2(Gui.W / 2f, Gui.H / 2f);
                Vector2 dir = p - c;
                // A target exactly at the centre would give no direction, so it defaults to
                // pointing down.
                if (dir.sqrMagnitude < 1f) dir = Vector2.down;
                // The 1e-3 floor keeps a zero component from dividing by zero; that axis then just
                // yields a huge factor and loses the Min.
                float m = Mathf.Min((Gui.W / 2f - ExploreRadius) / Mathf.Max(Mathf.Abs(dir.x), 1e-3f),
                                    (Gui.H / 2f - ExploreRadius) / Mathf.Max(Mathf.Abs(dir.y), 1e-3f));
                Vector2 e = c + dir * m;
                MapIcons.LandmarkBadge(e, WaypointCol, SvmFogCell, "flag");
                Vector2 t = dir.normalized;
                Vector2 tip = e + t * 22f;
                // Six squares trail back from the tip, shrinking from 9 to 1.5 px and fading from
                // 0.9 to 0.4 alpha, forming the needle.
                for (int i = 0; i < 6; i++)
                {
                    float sz = 9f - i * 1.5f;
                    Vector2 pt = tip - t * (i * RuneTrigger);
                    Gui.Rect(new Rect(pt.x - sz / 2, pt.y - sz / 2, sz, sz), new Color(WaypointCol.r, WaypointCol.g, WaypointCol.b, 0.9f - i * 0.1f));
                }
                Gui.Text(new Rect(e.x - 60, e.y + AltarTopR, 120, GalHoldZ1), dist, 14,
                    Color.Lerp(WaypointCol, Color.white, 0.4f), TextAnchor.UpperCenter, 2);
            }
            Loc.Suspend = suspend;
        }
        // bobbing reticle on the minimap rim when off screen, pinned at the bounds when close
        void SvMiniWaypoint(Rect r, Vector3 pp, float view)
        {
            if (!svmHasWp) return;
            // Offset scaled so that ±0.5 is the minimap rim.
            Vector2 o = new Vector2(svmWpW.x - pp.x, svmWpW.z - pp.z) / view; // half size units
            // lim pulls the marker 10 px inside the rim: for a 200 px map (if not below GalHoldZ1)
            // it is 0.45, and an offset of (0.9, 0.3) scales by 0.5 to (0.45, 0.15), keeping its
            // direction.
            float lim = 0.5f - 10f / Mathf.Max(GalHoldZ1, r.width);
            float k = Mathf.Max(Mathf.Abs(o.x), Mathf.Abs(o.y));
            if (k > lim) o *= lim / k;
            // Screen y grows downward while world z grows up, hence the subtraction.
            Vector2 sp = new Vector2(r.center.x + o.x * r.width, r.center.y - o.y * r.height);
            // The size bobs by ±2 on unscaled time, so it keeps moving while the game is paused.
            MapIcons.LandmarkBadge(sp, WaypointCol, TunnelCeil + 2f * Mathf.Sin(Time.unscaledTime * 4f), "flag");
        }

        // ================================================================
        //  SURVIVAL WORLD (boss prizes open it). Its own save file: the PC
        //  world in Save is untouched; on entry the survival save gets
        //  loaded into the same HUD / chests / spells, so the loot that made
        //  pets and upgrades possible still happens here. The seed saves
        //  into Save, so delta blocks persist exactly like the spawn village.
        // ================================================================
        static SvProg SvP { get {return Save.surv.prog; } }
        /// <summary>
        /// Survival is reachable once released, in the editor, or for a GM; this gates the portal
        /// visuals and the interactable.
        /// </summary>
        static bool SurvivalAllowed { get {return SurvivalReleased || Application.isEditor || WorldNet.IsGM; } }
        void BuildSurvivalEntrance()
        {
            // Reset before building so SyncSurvivalEntrance toggles only the objects of this
            // build.
            svEntranceGos.Clear();
            // Entrances exist only in realm 0 and only with a generator.
            if (gen == null || gen.realm != 0) return;
            // A failure while building is logged as a warning, and the sync below still runs.
            try
            {
                if (hasGroundHomePortal) BuildSvEntranceAt(groundHomePortal, root, false);
                if (hasSkyHomePortal) BuildSvEntranceAt(skyHomePortal, skyRoot != null ? skyRoot : root, true);
            }
            catch (Exception ex)
            { Debug.LogWarning("[Survival] Portal das Sementes: " + ex.Message); }
            // Synced right after building so the new objects start hidden when survival is not
            // allowed.
            SyncSurvivalEntrance();
        }
        // one seed portal beside a home portal; in the sky it probes for a cloud to stand on
        void BuildSvEntranceAt(Vector3 hp, Transform parent, bool sky)
        {
            // Horizontal direction pointing away from the world origin; within one unit of the
            // origin it falls back to forward.
            Vector3 away = Combat.Flat(-hp).sqrMagnitude > 1f ? Combat.Flat(-hp).normalized : Vector3.forward;
            Vector3 side = Vector3.Cross(Vector3.up, away).normalized;
            // Default spot is 11 units to one side of the home portal and 3 units farther from the
            // origin.
            Vector3 pos = hp - side * 11f + away * 3f;
            if (sky)
            {
                // In the sky, offsets are tried in order with a 10-unit ray cast down from height
                // 176; the first hit sets the position and ends the search.
                foreach (float off in new float[] { -11f, -7f, 11f, 7f, -14f, TunnelCeil })
                {
                    Vector3 p2 = hp + side * off + away * 3f;
                    if (Physics.Raycast(new Vector3(p2.x, 176f, p2.z), Vector3.down, out RaycastHit hg, 10f))
                    { pos = p2; pos.y = hg.point.y; break; }
                }
                // Any height outside 169..174, including the home portal's own height when no ray
                // hit, is replaced by 170.
                if (pos.y < 169f || pos.y > 174f) pos.y = 170f;
            }
            else
            {
                // On the ground, the terrain height is used, then raised onto any collider surface
                // found by a ray starting 6 units above.
                pos.y = gen.Ground(pos.x, pos.z);
                if (Physics.Raycast(new Vector3(pos.x, pos.y + 6f, pos.z), Vector3.down, out RaycastHit go, 12f)) pos.y = Mathf.Max(pos.y, go.point.y);
            }
            // Yaw taken from the away vector so the arch faces away from the world origin.
            var model = SvEntranceModel(pos, Mathf.Atan2(away.x, away.z) * Mathf.Rad2Deg, parent);
            if (model != null) svEntranceGos.Add(model);
            // A fixed seed gives the NPC the same look on every build.
            var look = CharacterLook.RandomAny(new System.Random(20261102));
            Npc n = MakeNpc(SvNpcName, "Mundo Survival", pos + side * 3.2f + away * 1.2f, look, () => { OpenSurvivalNpc(); });
            if (n != null)
            {
                n.transform.rotation = Quaternion.LookRotation(away);
                svEntranceGos.Add(n.gameObject);
            }
            // Usable only outside dungeons, on the matching layer (sky or ground) and while
            // survival is allowed, so the portal on the other layer never prompts; it opens the
            // same dialog as the NPC.
            interactables.Add(new Interactable { pos = pos + Vector3.up, radius = RippleSpeed, prompt = "Portal das Sementes (Mundo Survival)", available = () => !inDungeon && inSky == sky && SurvivalAllowed, use = () => { OpenSurvivalNpc(); } });
        }

        GameObject SvEntranceModel(Vector3 pos, float yaw, Transform parent)
        {
            Color C(string h) { return VoxelFactory.Hex(h); }
            // Every cube is a child of this root, so local offsets follow its position and yaw.
            Transform root = new GameObject("Portal das Sementes").transform;
            root.SetParent(parent, false);
            root.position = pos;
            root.rotation = Quaternion.Euler(0, yaw, 0);
            Color grass = C("4CBE52"), grassD = C("9a9488");
            Color glow = C("86c455"), petal = C("FFD23F");
            // flower crown around the pit
            for (int i = 0; i < 16; i++)
            {
                // Sixteen evenly stepped angles around the pit; turf alternates two colours and
                // every third cap uses the glow colour.
                float a = i / FarCell * Mathf.PI * 2f;
                VoxelFactory.Cube(root, new Vector3(Mathf.Cos(a) * GalHoldY, 0.15f, Mathf.Sin(a) * GalHoldY), new Vector3(1.5f, NarrOut, 1.5f), i % 2 == 0 ? grass : grassD, false, true, true, "v");
                VoxelFactory.Cube(root, new Vector3(Mathf.Cos(a) * GalHoldY, 0.32f, Mathf.Sin(a) * GalHoldY), new Vector3(1f, 0.06f, 1f), i % 3 == 0 ? glow : petal, false, false, true, "v");
            }
            // pit base
            VoxelFactory.Cube(root, new Vector3(0, 0.12f, 0), new Vector3(5.2f, 0.24f, 5.2f), C("C8C0B0"), false, true, true, "v");
            VoxelFactory.Cube(root, new Vector3(0, 0.26f, 0), new Vector3(GalHAx1, 0.06f, GalHAx1), C("86A8E0"), false, false, true, "v");
            // posts
            foreach (int s in new[] { -1, 1 })
            {
                // Both posts mirror around the centre through s; segments step inward and narrow
                // as they rise.
                for (int i = 0; i < 6; i++) VoxelFactory.Cube(root, new Vector3(s * (2.3f - i * 0.08f), 0.6f + i * RiftClose, 0), new Vector3(0.9f - i * 0.04f, RiftClose, 0.9f), i % 2 == 0 ? grass : grassD, false, i < 2, true, "v");
                for (int i = 0; i < 8; i++) VoxelFactory.Cube(root, new Vector3(s * (2f + Mathf.Sin(i) * NarrOut), 0.8f + i * 0.62f, 0.48f), new Vector3(0.16f, 0.6f, 0.16f), i % 2 == 0 ? C("DDB878") : petal, false, false, true, "v");
                VoxelFactory.Cube(root, new Vector3(s * 2.9f, 0.55f, -0.8f), new Vector3(0.5f, 0.4f, 0.5f), C("c8704a"), false, false, true, "v");
                for (int i = 0; i < 4; i++) VoxelFactory.Cube(root, new Vector3(s * 2.9f + (i % 2 - 0.5f) * 0.24f, 0.82f, -0.8f + (i / 2 - 0.5f) * 0.24f), new Vector3(0.12f, 0.12f, 0.12f), C(i % 2 == 0 ? "ffd23f" : "ff9cc7"), false, false, true, "v");
            }
            // petals stepped up the archway
            for (int i = 0; i < 5; i++) VoxelFactory.Cube(root, new Vector3(0, SvReach + i * 0.12f, 0), new Vector3(4.9f - i * 0.9f, NarrOut, 1f), i % 2 == 0 ? grass : grassD, false, false, true, "v");
            // the seed at the top of the arch
            VoxelFactory.Cube(root, new Vector3(0, 6.6f, 0), new Vector3(RollTime, 0.9f, RollTime), C("e8b84a"), false, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0, 6.9f, 0), new Vector3(0.5f, 0.5f, 0.5f), C("ffe08a"), true, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(-0.45f, 7.35f, 0), new Vector3(RollTime, 0.12f, GlBallR), glow, false, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(NarrIn, RWallH, 0), new Vector3(RollTime, 0.12f, GlBallR), petal, false, false, true, "v");
            VoxelFactory.Cube(root, new Vector3(0, 7.3f, 0), new Vector3(0.12f, RollTime, 0.12f), petal, false, false, true, "v");
            // the portal itself: two swirl passes, the second one turned on its vertical axis
            VoxelFactory.Pivot(root, new Vector3(0, 3, 0.02f), "SvPortalFx").gameObject.AddComponent<RaidPortalFx>().Build(C("6aff8a"), 0.55f, C("ffe08a"), false);
            Transform fxB = VoxelFactory.Pivot(root, new Vector3(0, 3, -0.02f), "SvPortalFxB");
            fxB.localRotation = Quaternion.Euler(0, TreeGuideArtS, 0);
            fxB.gameObject.AddComponent<RaidPortalFx>().Build(C("6aff8a"), 0.55f, C("ffe08a"), false);
            // soft ground halo plus a glow that reads from every side
            RuneCircle.Create(root, pos + Vector3.up * NarrOut, 2.4f, new Color(0.6f, 1f, 0.55f, 0.55f), 10f);
            AddNightGlow(pos + Vector3.up * 3f, C("8aff9a"), 10f, 1f, true, 0.6f, 6f, pos, 0.05f, 0f, 0.5f);
            return root.gameObject;
        }

        /// <summary>
        /// Only objects whose state differs are changed, and destroyed (null) entries are skipped.
        /// </summary>
        void SyncSurvivalEntrance()
        {
            bool allowed = SurvivalAllowed;
            foreach (GameObject go in svEntranceGos) if (go != null && go.activeSelf != allowed) go.SetActive(allowed);
        }

        void OpenSurvivalNpc()
        {
            // Own world requests mode 0, a friend's world mode 1 with the owner's name, and a new
            // seed mode 2.
            StopEmote();
            Dialog d = new Dialog { title = SvNpcName, text = "Cada semente que eu planto vira um mundo inteiro: florestas, desertos de rocha vermelha, taigas nevadas, selvas, pântanos, cavernas cheias de minério e ilhas flutuando no céu. Lá dentro só vale o que você colher, criar e aprender — o seu equipamento fica guardado aqui até você voltar. O que você minerar também vai para os materiais da sua Ilha do Lar e da guilda.", color = SvCol };
            d.Add("Abrir meu Mundo Survival", () => { dialog = null; RequestSurvival(0); });
            d.Add("Entrar no mundo de um amigo", () => { SvFriendPick(); });
            d.Add("Quem pode entrar no meu mundo", () => { SvPermDialog(); });
            // A new seed goes through a confirmation first; only the yes button requests mode 2.
            d.Add("Novo mundo (nova semente)", () =>
            {
                dialog = new Dialog { title = "Mundo novo?", text = "Uma semente nova cria um mundo novo do zero. O mundo atual (tudo o que foi construído e minerado lá, e a sua mochila de lá) será APAGADO para sempre. O seu nível e as árvores do survival continuam.", color = new Color(1f, NarrIn, 0.4f) }
                    .Add("Sim, plantar uma semente nova", () => { dialog = null; RequestSurvival(2); })
                    .Add("Não, voltar", () => { dialog = null; });
            });
            d.Add("Até mais", () => { dialog = null; });
            dialog = d;
        }

        void SvFriendPick()
        {
            // Party members known to WorldNet come first, then saved friends; empty names and
            // duplicates are dropped and order is kept.
            List<string> names = new List<string>();
            foreach (uint pid in partyIds)
                if (WorldNet.I != null && WorldNet.I.remotes.TryGetValue(pid, out var rm) && !string.IsNullOrEmpty(rm.name) && !names.Contains(rm.name)) names.Add(rm.name);
            if (Save.friends != null) foreach (string f in Save.friends) if (!string.IsNullOrEmpty(f) && !names.Contains(f)) names.Add(f);
            Dialog d = new Dialog { title = "Entrar no mundo de um amigo", text = names.Count == 0 ? "Você ainda não tem amigos nem grupo. Adicione amigos no menu Social (ou entre num grupo) e peça para eles liberarem o mundo deles para você." : "Escolha de quem é o mundo. O dono precisa estar online e ter liberado você (convite, amigos, guilda ou mundo aberto).", color = SvCol };
            int shown = 0;
            foreach (string nm in names)
            {
                // At most 8 world buttons, since shown is tested before it is incremented.
                if (shown++ >= 8) break;
                // Local copy captured by the button's lambda.
                string n2 = nm;
                d.Add("Mundo de " + n2, () => { dialog = null; RequestSurvival(1, n2); });
            }
            d.Add("Voltar", () => { OpenSurvivalNpc(); });
            dialog = d;
        }

        void SvPermDialog()
        {
            SurvivalSave s = Save.surv;
            string On(bool v) { return v ? "SIM" : "não"; }
            Dialog d = new Dialog
            {
                title = "Quem pode entrar no seu mundo",
                text = "Amigos: " + On(s.friendsWorld) + "   •   Guilda: " + On(s.guildWorld) + "   •   Aberto para todos: " + On(s.openWorld)
                    + "\nDentro do seu mundo, a mochila (I) tem um campo para convidar alguém pelo nome.",
                color = SvCol
            };
            // Each toggle flips its flag, saves and sends the permissions, then reopens the dialog
            // so the labels show the new state.
            d.Add("Amigos: " + On(s.friendsWorld), () => { s.friendsWorld = !s.friendsWorld; SvSendPerms(); SvPermDialog(); });
            d.Add("Guilda: " + On(s.guildWorld), () => { s.guildWorld = !s.guildWorld; SvSendPerms(); SvPermDialog(); });
            d.Add("Aberto para todos: " + On(s.openWorld), () => { s.openWorld = !s.openWorld; SvSendPerms(); SvPermDialog(); });
            d.Add("Voltar", () => { OpenSurvivalNpc(); });
            dialog = d;
        }

        // tell the server the allow list and blanket permissions
        void SvSendPerms()
        {
            // Saved locally first, so offline changes still persist; only the send requires a
            // connection.
            WorldSave.Save();
            if (!WorldNet.Online || WorldNet.I == null) return;
            SurvivalSave s = Save.surv;
            List<string> names = new List<string>();
            // Friends are included only while friendsWorld is on; the explicit allow list is
            // always sent, with duplicates removed.
            if (s.friendsWorld) if (Save.friends != null) foreach (string f in Save.friends) if (!string.IsNullOrEmpty(f) && !names.Contains(f)) names.Add(f);
            if (s.allow != null) foreach (string a in s.allow) if (!string.IsNullOrEmpty(a) && !names.Contains(a)) names.Add(a);
            // The list is capped at the first 100 names.
            if (names.Count > 100) names.RemoveRange(100, names.Count - 100);
            // Copied into locals before the writer lambda, which writes open, guild, the count and
            // then each name, in that order.
            bool open = s.openWorld, guild = s.guildWorld;
            WorldNet.I.SendSocial(148, w => { w.Write(open); w.Write(guild); w.Write(names.Count); foreach (string n in names) w.Write(n); });
        }

        // the owner invites by name: the name joins the allow list and the server is told when online
        void SvInvite(string name)
        {
            // Empty names are ignored.
            if (string.IsNullOrEmpty(name)) return;
            // A name already on the list is not added twice; it is saved even offline, the server
            // is told only when online, and the toast always appears.
            if (!Save.surv.allow.Contains(name)) Save.surv.allow.Add(name);
            WorldSave.Save();
            if (WorldNet.Online && WorldNet.I != null)
                WorldNet.I.SendSocial(InnMealPrice, w => w.Write(name));
            Toast("Convite enviado", name + " pode entrar no seu Mundo Survival", SvCol);
        }
    }
}
