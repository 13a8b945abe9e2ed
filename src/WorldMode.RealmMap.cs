/*
 * Draws the map features that link the two realms and the region list shown beside the main map.
 * On the main map, the other realm appears as a textured rectangle placed beyond the mists, with a
 * name label. A full-screen view of the other realm has its own smoothed zoom and drag state in
 * the or* fields. OpenOtherRealmMap resets that state before DrawOtherRealmMap runs, and
 * CloseOtherRealmMap hands control back by resetting the main map's centre and scale. The region
 * list selects entries through SelectMapRegion, which moves the main map's target view, and it
 * shows details for mapSelected.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode; using Unity.Collections;
using UnityEngine.InputSystem;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // =================== the other realm, across the mists ===================
        static string RealmName(int realm)
        {
            // Any realm index other than 0 is treated as Terras de Valhar, so only 0 yields
            // Draziland.
            if (realm != 0) return "Terras de Valhar";
            return "Draziland";
        }

        // where the sea route leaves each realm, in map units (-1..1)
        static Vector2 RealmArrowN(int realm)
        {
            // Map units run from -1 to 1 across the realm. Valhar's route sits at the bottom
            // centre, and Draziland's sits near the top, slightly west.
            if (realm != 0) return new Vector2(0f, -0.9f);
            return new Vector2(-0.046f, 0.93f);
        }

        static float RealmArrowYaw(int realm)
        {
            // The yaw pairs with the arrow positions: Valhar's arrow, at the south edge, is turned
            // 180 degrees, and Draziland's, at the north edge, is left at 0.
            if (realm != 0) return 180f;
            return 0f;
        }

        public static Rect ValharRectOnDrazyg
        {
            get { return ValharOnDrazyg(); }
        }

        static Rect ValharOnDrazyg()
        {
            // A 4608-unit square whose centre x is Draziland's arrow x times WorldGen.Half. Its
            // bottom edge is 300 units past the north edge at +Half, so Valhar is drawn just north
            // of Draziland's sea route.
            return new Rect(RealmArrowN(0).x * WorldGen.Half - 2304f, WorldGen.Half + 300f, 4608f, 4608f);
        }

        static Rect DrazygOnValhar()
        {
            // With the arrow x of -0.046, shift is -942.08. The rect then spans x from -19537.92
            // to 21422.08, centred at +942.08, and z from -43564 to -2604, so Draziland is placed
            // south of Valhar.
            float shift = RealmArrowN(0).x * 20480f;
            return new Rect(-20480f - shift, -43564f, 40960f, 40960f);
        }

        void DrawDrazygBeyondMist(Rect r, float x0, float z0, float vw, float vh)
        {
            // Only runs while the player is in Valhar (realm 1).
            if (gen == null || gen.realm != 1) return;
            Rect area = DrazygOnValhar();
            Texture2D tex = RealmMapCache.Get(0);
            if (!Map3DActive(r))
                DrawWorldRectTex(r, x0, z0, vw, vh, area, tex, tex != null ? Color.white : new Color(0.55f, 0.75f, 0.6f, 0.35f));
            // Tries a label point 3% below the area's top edge first. If that is off-screen, it
            // falls back to the area's centre, and it skips the labels entirely when both are
            // outside r.
            Vector2 label = MapToScreen(r, x0, z0, vw, vh, new Vector3(area.center.x, 0f, area.yMax - area.height * 0.03f));
            if (!r.Contains(label))
                label = MapToScreen(r, x0, z0, vw, vh, new Vector3(area.center.x, 0f, area.center.y));
            if (!r.Contains(label)) return;
            Gui.Text(new Rect(label.x - 170f, label.y - 16f, 340f, 32f), "Draziland", 22, new Color(0.6f, 1f, 0.7f), TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(label.x - 260f, label.y + 14f, 520f, 22f),
                tex != null ? "além das Brumas do Sul" : "além das Brumas do Sul  ·  visite para revelar o mapa",
                14, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
        }

        // draws the part of world rect w that falls inside the view (x0,z0,vw,vh) mapped onto r
        static void DrawWorldRectTex(Rect r, float x0, float z0, float vw, float vh, Rect w, Texture2D tex, Color tint)
        {
            // Clips world rect w against the visible window, whose x runs from x0 to x0+vw and z
            // from z0 to z0+vh. Nothing is drawn when the overlap is empty or zero-width.
            float minX = Mathf.Max(x0, w.xMin);
            float minZ = Mathf.Max(z0, w.yMin);
            float maxX = Mathf.Min(x0 + vw, w.xMax);
            float maxZ = Mathf.Min(z0 + vh, w.yMax);
            if (maxX <= minX || maxZ <= minZ) return;
            // Screen y is flipped because world z grows upward. For example, with z0 = 0, vh = 100
            // and maxZ = 75, the top edge lands 25% down from r.y.
            Rect screen = new Rect(r.x + (minX - x0) / vw * r.width, r.y + (1f - (maxZ - z0) / vh) * r.height,
                                   (maxX - minX) / vw * r.width, (maxZ - minZ) / vh * r.height);
            Color old = GUI.color;
            GUI.color = tint;
            // Texture coordinates select only the clipped part of w, so a partly visible area
            // shows the matching part of the realm image rather than a squashed whole.
            if (tex != null)
                GUI.DrawTextureWithTexCoords(screen, tex, new Rect((minX - w.xMin) / w.width, (minZ - w.yMin) / w.height,
                                                                   (maxX - minX) / w.width, (maxZ - minZ) / w.height));
            else
                GUI.DrawTexture(screen, Texture2D.whiteTexture);
            // Restores GUI.color so the tint does not leak into later GUI calls.
            GUI.color = old;
        }

        /// <summary>
        /// Mirrors DrawDrazygBeyondMist for a player in Draziland (realm 0). The subtitle adds the
        /// level range from ValharWar. Every path returns false.
        /// </summary>
        bool DrawValharBeyondMist(Rect r, float x0, float z0, float vw, float vh, Vector2 mouse, Event ev)
        {
            if (gen == null || gen.realm != 0) return false;
            Rect area = ValharOnDrazyg();
            Texture2D tex = RealmMapCache.Get(1);
            if (!Map3DActive(r))
                DrawWorldRectTex(r, x0, z0, vw, vh, area, tex, tex != null ? Color.white : new Color(0.75f, 0.6f, 0.55f, 0.35f));
            Vector2 label = MapToScreen(r, x0, z0, vw, vh, new Vector3(area.center.x, 0f, area.yMax - area.height * 0.04f));
            if (!r.Contains(label))
                label = MapToScreen(r, x0, z0, vw, vh, new Vector3(area.center.x, 0f, area.center.y));
            if (!r.Contains(label)) return false;
            Gui.Text(new Rect(label.x - 170f, label.y - 16f, 340f, 32f), "Terras de Valhar", 22, new Color(1f, 0.6f, 0.55f), TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(label.x - 260f, label.y + 14f, 520f, 22f),
                (tex != null ? "além das Brumas do Norte  ·  PvP aberto" : "além das Brumas do Norte  ·  visite para revelar o mapa")
                + "  ·  Nv " + ValharWar.MinLevel + "-" + ValharWar.MaxLevel,
                14, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
            return false;
        }

        // the boat-route arrow drawn on the sea; true when clicked
        bool SeaArrowButton(Vector2 p, float yaw, string dest, Vector2 mouse, Event ev, bool clickOk)
        {
            // The hit box is 92 by 136 pixels. It extends further below the arrow than above it so
            // that the destination label under the arrow also counts as hovering.
            Rect hit = new Rect(p.x - 46f, p.y - 46f, 92f, 136f);
            bool hover = hit.Contains(mouse);
            MapIcons.SeaArrow(p, yaw, 46f, hover);
            Rect label = new Rect(p.x - 130f, p.y + 36.8f, 260f, 26f);
            Gui.Text(label, dest, hover ? 19 : 17, hover ? Color.white : new Color(1f, 0.88f, 0.55f), TextAnchor.MiddleCenter, 2);
            if (hover)
                Gui.Text(new Rect(p.x - 130f, label.yMax - 2f, 260f, 22f), "rota de barco  ·  clique para ver o mapa", 13, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
            // A click only registers on the mouse-up of the left button, and only when clickOk is
            // true. The caller passes !orDragMoved, so releasing a drag over the arrow does not
            // trigger it.
            return hover & clickOk && ev.type == EventType.MouseUp && ev.button == 0;
        }

        /// <summary>
        /// Coordinates outside 0..1 count as open sea. A failing pixel read counts as not sea, and
        /// otherwise a pixel is sea only when it is close to the same blue that DrawOtherRealmMap
        /// uses for its background fill.
        /// </summary>
        static bool IsOpenSea(Texture2D tex, float u, float v)
        {
            if (u < 0f || v < 0f || u > 1f || v > 1f) return true;
            Color c;
            try { c = tex.GetPixelBilinear(u, v); }
            catch { return false; }
            if (Mathf.Abs(c.r - 0.165f) < 0.05f && Mathf.Abs(c.g - 0.43f) < 0.06f)
                return Mathf.Abs(c.b - 0.69f) < 0.06f;
            return false;
        }

        /// <summary>
        /// Starts the other-realm view fully zoomed out and centred, and clears the sky view so the
        /// two modes do not overlap.
        /// </summary>
        void OpenOtherRealmMap()
        {
            mapOtherRealm = true;
            mapSkyView = false;
            orZoom = orTargetZoom = 1f;
            orCenter = orTargetCenter = Vector2.zero;
            orDragging = false;
            Sfx.Play(Snd.Wind, 0.45f, 1.3f, 0f);
        }

        void CloseOtherRealmMap()
        {
            mapOtherRealm = false;
            // For a 1920 by 1080 layout, the divisor is min(1460, 960) = 960. mapMpp starts 15%
            // above the fit value while mapTargetMpp is the fit, so the main map eases inward when
            // it reappears.
            float fit = WorldGen.Size / Mathf.Min(Gui.W - 460f, Gui.H - 120f) * 1.05f;
            mapTargetCenter = mapCenter = Vector2.zero;
            mapMpp = fit * 1.15f;
            mapTargetMpp = fit;
            // Clearing the selection also removes the region detail box from DrawMapRegionList.
            mapSelected = -1;
            Sfx.Play(Snd.Wind, 0.45f, 1.1f, 0f);
        }

        void DrawOtherRealmMap()
        {
            Event ev = Event.current;
            int other = gen.realm == 0 ? 1 : 0;
            Texture2D tex = RealmMapCache.Get(other);
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.06f, 0.72f));
            // A square panel sized by the smaller of the two limits keeps the realm map at a 1:1
            // aspect ratio.
            float side = Mathf.Min(Gui.H - 190f, Gui.W - 120f);
            Rect r = new Rect(Gui.W / 2f - side / 2f, 100f, side, side);
            Gui.GlassPanel(new Rect(r.x - 14f, r.y - 14f, r.width + 28f, r.height + 28f), 22f);
            Gui.Rect(r, new Color(0.16470589f, 0.43137255f, 0.6901961f, 1f));
            Gui.Text(new Rect(0f, 30f, Gui.W, 40f), RealmName(other).ToUpperInvariant(), 32, Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(0f, 66f, Gui.W, 24f), "outro reino  ·  você está em " + RealmName(gen.realm) + "  ·  viaje de barco pelas Brumas (Rota do Norte)",
                15, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);

            Vector2 mouse = ev.mousePosition;
            // Delta time is capped at 0.05 seconds so that a long frame does not make the
            // smoothing jump.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            if (ev.type == EventType.Repaint)
            {
                // The step is frame-rate independent: at 60 fps, k = 1 - exp(-0.15), about 0.14
                // per frame. It only advances on Repaint, so it runs once per frame rather than
                // once per GUI event.
                float k = 1f - Mathf.Exp(-dt * 9f);
                orZoom = Mathf.Lerp(orZoom, orTargetZoom, k);
                orCenter = Vector2.Lerp(orCenter, orTargetCenter, k);
            }
            // view is the fraction of the texture visible on each axis, for example 0.5 at zoom 2.
            float view = 1f / orZoom;
            if (r.Contains(mouse))
            {
                if (ev.type == EventType.ScrollWheel)
                {
                    // 0.8333333 is 1/1.2, so one notch in and one notch out return to the same
                    // zoom. The zoom is clamped between 1 and 14.
                    orTargetZoom = Mathf.Clamp(orTargetZoom * (ev.delta.y > 0f ? 0.8333333f : 1.2f), 1f, 14f);
                    ev.Use();
                }
                if (ev.type == EventType.MouseDown && ev.button == 0)
                {
                    orDragging = true;
                    orDragMoved = false;
                    orDragLast = mouse;
                }
            }
            if (ev.type == EventType.MouseDrag && orDragging)
            {
                Vector2 delta = mouse - orDragLast;
                orDragLast = mouse;
                if (delta.sqrMagnitude > 1f) orDragMoved = true;
                // The drag is converted from pixels to texture units by dividing by r.width and
                // scaling by view. x is negated because moving the mouse right should pan the view
                // left, and y is not negated because screen y grows downward while v grows upward.
                // orCenter is snapped to the target so that drags feel immediate.
                orTargetCenter += new Vector2(-delta.x, delta.y) / r.width * view;
                orCenter = orTargetCenter;
                ev.Use();
            }
            // This keeps the view inside the texture. At zoom 2, limit is 0.25, so u0 stays
            // between 0 and 0.5; at zoom 1, limit is 0 and the view is locked at the centre.
            float limit = 0.5f - view / 2f;
            orTargetCenter.x = Mathf.Clamp(orTargetCenter.x, -limit, limit);
            orTargetCenter.y = Mathf.Clamp(orTargetCenter.y, -limit, limit);
            float u0 = 0.5f + orCenter.x - view / 2f;
            float v0 = 0.5f + orCenter.y - view / 2f;

            if (tex != null)
            {
                GUI.DrawTextureWithTexCoords(r, tex, new Rect(u0, v0, view, view));
                if (gen.realm == 0)
                {
                    // Converts the -1..1 arrow position to 0..1 texture space. For Valhar's (0,
                    // -0.9), this gives au 0.5 and av 0.05, near the bottom edge.
                    float au = 0.5f + RealmArrowN(other).x * 0.5f;
                    float av = 0.5f + RealmArrowN(other).y * 0.5f;
                    Vector2 arrow = new Vector2(r.x + (au - u0) / view * r.width, r.y + (1f - (av - v0) / view) * r.height);
                    // The arrow is labelled with the player's own realm, and clicking it goes back
                    // to that realm's map. The early return skips the rest of this frame's
                    // drawing, since the view has already switched.
                    if (r.Contains(arrow) && SeaArrowButton(arrow, RealmArrowYaw(other), RealmName(gen.realm), mouse, ev, !orDragMoved))
                    {
                        orDragging = false;
                        CloseOtherRealmMap();
                        ev.Use();
                        return;
                    }
                }
            }

            if (other == 1)
            {
                // Tips are cleared before the overlay adds them, and DrawMapTip runs after it, so
                // only this frame's hover targets are shown.
                mapTips.Clear();
                // Valhar world positions within ±2304 are mapped to 0..1 texture space and then to
                // screen space. The scale argument is pixels per world unit: at zoom 1, it is
                // r.width / 4608.
                DrawValharOverlay(r,
                    w => new Vector2(r.x + (0.5f + w.x / 4608f - u0) / view * r.width,
                                     r.y + (1f - (0.5f + w.y / 4608f - v0) / view) * r.height),
                    r.width / (view * 2f * 2304f), true, false);
                DrawWarMapPanel(new Rect(r.xMax + 24f, r.y, 0f, 0f));
                DrawMapTip(mouse, r);
            }
            else if (tex == null)
            {
                Gui.Text(new Rect(r.x, r.center.y - 40f, r.width, 40f), "Mapa ainda não revelado", 26, Color.white, TextAnchor.MiddleCenter, 2);
                Gui.Text(new Rect(r.x, r.center.y + 4f, r.width, 30f), "visite " + RealmName(other) + " uma vez para revelar o mapa deste reino",
                    16, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);
            }

            // Dragging ends here, after the arrow check, so SeaArrowButton still sees orDragMoved
            // from the drag being released.
            if (ev.type == EventType.MouseUp) orDragging = false;

            float by = r.yMax + 22f;
            if (Gui.Button(new Rect(r.x, by, 260f, 46f), "Voltar: " + RealmName(gen.realm), Gui.PanelLight, 18, false))
            {
                CloseOtherRealmMap();
                return;
            }
            if (Gui.Button(new Rect(r.xMax - 190f, by, 190f, 46f), "Fechar", Gui.PanelLight, 18, false))
            {
                // Closes the whole map without calling CloseOtherRealmMap and without returning,
                // so the help text below is still drawn this frame.
                mapOtherRealm = false;
                showMap = false;
            }
            Gui.Text(new Rect(r.x + 270f, by, r.width - 470f, 46f), "Roda: zoom  •  arrastar: mover  •  seta no mar: voltar",
                14, new Color(1f, 1f, 1f, 0.7f), TextAnchor.MiddleCenter, 1);
        }

        // =================== region list beside the map ===================
        void SelectMapRegion(int i)
        {
            // A null list or an out-of-range index is ignored.
            if (mapRegions == null || i < 0 || i >= mapRegions.Count) return;
            MapRegion region = mapRegions[i];
            // Sky regions do not become mapSelected. They switch to the sky view, reset to its
            // full extent, after saving the current view.
            if (region.zone == Zone.Sky && skyMinimap != null)
            {
                PushMapView();
                mapSkyView = true;
                skyTargetZoom = skyZoom = 1f;
                skyTargetCenter = skyCenter = Vector2.zero;
                Sfx.Play(Snd.Wind, 0.5f, 1.5f, 0f);
                return;
            }
            // The view is only pushed when the selection changes, so clicking the same row
            // repeatedly does not stack duplicate history entries.
            if (i != mapSelected) PushMapView();
            mapSelected = i;
            mapTargetCenter = new Vector2(region.pos.x, region.pos.z);
            // Zoom follows the region's size: a span of 1400 gives 2 metres per pixel, and a span
            // of 100 would give 0.14, which is clamped up to 0.4.
            mapTargetMpp = Mathf.Clamp(region.span / 700f, 0.4f, 6f);
            Sfx.Play(Snd.Click, 0.5f, 1.2f, 0f);
        }

        void DrawMapRegionList(Rect r)
        {
            Gui.Box(r, Gui.Panel, null);
            Gui.Text(new Rect(r.x + 18f, r.y + 12f, r.width - 36f, 36f), gen.realm == 0 ? "DRAZILAND" : "TERRAS DE VALHAR", 26, Gui.Accent, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(r.x + 18f, r.y + 44f, r.width - 36f, 22f), "Regiões  •  clique para ver de cima", 14, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft, 2);

            // 230 pixels at the bottom are reserved for the detail box only while a region is
            // selected.
            float detailH = mapSelected >= 0 ? 230f : 0f;
            Rect list = new Rect(r.x + 10f, r.y + 76f, r.width - 20f, r.height - 86f - detailH);
            Event ev = Event.current;
            if (list.Contains(ev.mousePosition) && ev.type == EventType.ScrollWheel)
            {
                mapListScroll += ev.delta.y * 18f;
                ev.Use();
            }
            float rowH = 40f;
            // Each notch scrolls by 18 pixels per unit of delta. For example, 20 rows of 40 pixels
            // in a 500-pixel list give a maximum scroll of 300.
            float maxScroll = Mathf.Max(0f, mapRegions.Count * rowH - list.height);
            mapListScroll = Mathf.Clamp(mapListScroll, 0f, maxScroll);

            // Inside the clip, drawing and ev.mousePosition are relative to the list's top-left
            // corner, which is why the rows start at x = 0.
            GUI.BeginClip(list);
            for (int i = 0; i < mapRegions.Count; i++)
            {
                MapRegion region = mapRegions[i];
                Rect row = new Rect(0f, i * rowH - mapListScroll, list.width, rowH - 4f);
                // Rows fully above or below the clip area are skipped.
                if (row.yMax < 0f || row.y > list.height) continue;
                bool selected = i == mapSelected;
                bool hover = row.Contains(ev.mousePosition);
                Gui.Rect(row, selected ? new Color(1f, 0.84f, 0.38f, 0.28f) : hover ? new Color(1f, 1f, 1f, 0.12f) : new Color(1f, 1f, 1f, 0.04f));
                // The colour strip is looked up by zone index in Zones.Fog.
                Gui.Rect(new Rect(row.x, row.y, 5f, row.height), Zones.Fog[(int)region.zone]);
                Gui.Text(new Rect(row.x + 14f, row.y + 2f, row.width - 120f, row.height - 4f), region.name, 16, selected ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 1);
                // Territory islands take priority over the zone label, and safe zones show
                // "segura" instead of a level range.
                Gui.Text(new Rect(row.xMax - 110f, row.y + 2f, 104f, row.height - 4f),
                    region.terrIsle >= 0 ? "territórios" : region.zone == Zone.Safe ? "segura" : Zones.LevelText(region.zone),
                    13, new Color(1f, 1f, 1f, 0.65f), TextAnchor.MiddleRight, 1);
                if (hover && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    SelectMapRegion(i);
                    ev.Use();
                }
            }
            GUI.EndClip();

            // The index is checked again because mapSelected can be out of range if the region
            // list has shrunk.
            if (mapSelected >= 0 && mapSelected < mapRegions.Count)
            {
                MapRegion region = mapRegions[mapSelected];
                Rect box = new Rect(r.x + 10f, r.yMax - detailH, r.width - 20f, detailH - 10f);
                Gui.Rect(box, new Color(0f, 0f, 0f, 0.35f));
                Gui.Text(new Rect(box.x + 12f, box.y + 8f, box.width - 24f, 30f), region.name, 20, Gui.Accent, TextAnchor.UpperLeft, 2);

                string info = region.terrIsle >= 0 ? "Ilha de territórios  •  " + WorldTerritories.IslandStatus(region.terrIsle)
                            : region.zone == Zone.Safe ? "Zona segura" : Zones.LevelText(region.zone);
                // Monster and elite lists are built only for ordinary combat zones, not for
                // territory islands, safe zones or the ocean.
                if (region.terrIsle < 0 && region.zone != Zone.Safe && region.zone != Zone.Ocean)
                {
                    List<string> names = new List<string>();
                    foreach (MonsterDef m in MonsterDefs.ForZone(region.zone))
                        names.Add(m.name);
                    if (names.Count > 0)
                        info += "\nMonstros: " + string.Join(", ", names);
                    List<MonsterDef> elites = MonsterDefs.ElitesFor(region.zone);
                    if (elites != null && elites.Count > 0)
                    {
                        List<string> eliteNames = new List<string>();
                        foreach (MonsterDef m in elites)
                            eliteNames.Add(m.name);
                        info += "\n<color=#ffc840>Épicos (raros): " + string.Join(", ", eliteNames) + "</color>";
                    }
                }

                int shrinesNear = 0, shrinesOn = 0;
                for (int s = 0; s < gen.shrines.Length; s++)
                {
                    // A shrine counts as belonging to the region when it lies within 0.6 of the
                    // region's span from the region's position, measured on the XZ plane. Its
                    // activation state is read from the save through ShrineSlot.
                    if (Vector2.Distance(new Vector2(gen.shrines[s].x, gen.shrines[s].z), new Vector2(region.pos.x, region.pos.z)) < region.span * 0.6f)
                    {
                        shrinesNear++;
                        if (Save.shrines[gen.ShrineSlot(s)]) shrinesOn++;
                    }
                }
                if (shrinesNear > 0)
                    info += "\nSantuários: " + shrinesOn + "/" + shrinesNear + " ativados";
                if (!string.IsNullOrEmpty(region.extra))
                    info += "\n" + region.extra;
                if (player != null)
                {
                    float dist = Vector2.Distance(new Vector2(region.pos.x, region.pos.z),
                                                  new Vector2(player.transform.position.x, player.transform.position.z));
                    // For example, 1234 metres is shown as "1.2 km" and 850 metres as "850 m".
                    info += "\nDistância: " + (dist >= 1000f ? (dist / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(dist) + " m");
                }
                Gui.L(new Rect(box.x + 12f, box.y + 40f, box.width - 24f, box.height - 44f), info, wrapSmall);
            }
        }
    }
}
