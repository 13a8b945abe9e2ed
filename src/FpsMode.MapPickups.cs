/*
 * Draws the end-of-match results screen, builds and tears down the five voxel maps, and runs the
 * map's pickups. BuildMap seeds a per-map random generator, clears the spawn and pickup lists and
 * runs one builder per map id. The builders' helpers (VB, SB, CB and the scenery pieces) append
 * box geometry into 24-unit chunk mesh buffers and create box colliders, scaling X and Z by mapK
 * for maps authored in older coordinates. After the builders, BuildMap turns the chunks into
 * objects, resets mapK to 1 and builds pickup visuals, navigation and the minimap. The pickups
 * list is shared: UpdatePickupVisuals animates pickups and counts down each respawn timer,
 * UpdatePickups reads that timer and handles collection, and Wants decides whether a soldier takes
 * a pickup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        // ===================================================================== RESULTADOS
        void DrawResults()
        {
            // Darkens the whole screen with translucent black so the results text stands out over
            // the frozen scene.
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.35f));
            string title;
            Color titleCol;
            // In team games a negative winnerTeam means a draw, and only a local soldier on the
            // winning team sees the victory title.
            if (Teams)
            {
                if (winnerTeam < 0) { title = "EMPATE"; titleCol = HudWhite; }
                else if (me != null && me.team == winnerTeam) { title = "VITÓRIA!"; titleCol = TeamColors[winnerTeam]; }
                else { title = "DERROTA"; titleCol = new Color(1f, 0.5f, 0.45f); }
            }
            else
            {
                // In free-for-all the winner is looked up by seat; a null result gives the generic
                // game-over title.
                Soldier winner = BySeat(winnerSeat);
                if (winner != null && winner == me) { title = "VOCÊ VENCEU!"; titleCol = Gui.Accent; }
                else
                {
                    title = winner != null ? "VENCEDOR: " + winner.name.ToUpperInvariant() : "FIM DE JOGO";
                    titleCol = HudWhite;
                }
            }
            // The title starts at 1.2 times its size when results appear and shrinks linearly to 1
            // over a third of a second. For example, 0.1 s later pop is 1 + 0.2 × 0.7 = 1.14,
            // giving a font size of round(68.4) = 68. Unscaled time keeps the animation running
            // even if time scale is zero.
            float pop = 1f + 0.2f * Mathf.Max(0f, 1f - (Time.unscaledTime - resultsAt) * 3f);
            Gui.Text(new Rect(0f, 60f, Gui.W, 80f), title, Mathf.RoundToInt(60f * pop), titleCol, TextAnchor.MiddleCenter, 4);

            // Picks the highest score. The strict comparison keeps the first soldier in list order
            // on ties, and an empty list leaves best null so the line is skipped.
            Soldier best = null;
            foreach (var s in soldiers)
                if (best == null || s.score > best.score) best = s;
            if (best != null)
                Gui.Text(new Rect(0f, 140f, Gui.W, 30f), "Destaque da partida: " + best.name + "  •  " + best.kills + " abates", 18, Gui.Accent, TextAnchor.MiddleCenter, 1);

            DrawBoard(true);
            float by = Gui.H - 110f;
            // Offline play gets replay and leave buttons, the host gets a countdown button that
            // sends everyone back, and other clients only get a message and a leave button.
            if (!NetOn)
            {
                if (Gui.Button(new Rect(Gui.W * 0.5f - 290f, by, 280f, 60f), "Jogar de novo", Gui.Accent, 22, false))
                    PlayAgainOffline();
                if (Gui.Button(new Rect(Gui.W * 0.5f + 10f, by, 280f, 60f), hallMode ? "Voltar ao salão" : "Sair", new Color(0.3f, 0.32f, 0.4f), 22, false))
                {
                    LeaveMatch();
                    return;
                }
            }
            else if (NetHost)
            {
                // Seconds left before the automatic return, clamped at zero and shown rounded up.
                // For example, 4.2 s left shows "5". Pressing the button returns everyone before
                // the countdown ends.
                float left = Mathf.Max(0f, ResultsWait - (Time.unscaledTime - resultsAt));
                if (Gui.Button(new Rect(Gui.W * 0.5f - 160f, by, 320f, 60f), "Voltar à sala (" + Mathf.CeilToInt(left) + ")", Gui.Accent, 22, false))
                {
                    HallBackAll();
                    return;
                }
            }
            else
            {
                Gui.Text(new Rect(0f, by - 34f, Gui.W, 24f), "Voltando à sala de espera...", 16, HudDim, TextAnchor.MiddleCenter, 1);
                if (Gui.Button(new Rect(Gui.W * 0.5f - 140f, by, 280f, 56f), "Sair da sala", new Color(0.3f, 0.32f, 0.4f), 20, false))
                    LeaveMatch();
            }
        }

        // ===================================================================== MAPA
        static Music MapMusic(int id)
        {
            // Maps 0 and 4 share the same track, and map 3 and any other id fall through to the
            // default.
            switch (id)
            {
                case 0: return Music.Sky;
                case 1: return Music.Ruins;
                case 2: return Music.Ice;
                case 4: return Music.Sky;
                default: return Music.Sea;
            }
        }

        void BuildMap(int id)
        {
            // Out-of-range ids snap to the nearest valid map. If the same map is still built, the
            // rebuild is skipped.
            id = Mathf.Clamp(id, 0, 4);
            if (builtMap == id && mapRoot != null) return;
            DestroyMap();
            EnsureMats();
            builtMap = id;
            mapRoot = new GameObject("Mapa " + MapNames[id]).transform;
            mapRoot.SetParent(root, false);
            colRoot = VoxelFactory.Pivot(mapRoot, Vector3.zero, "Colisao");
            // The fixed seed per map makes Jit and Rnd produce the same variation every time a map
            // is built, as long as the builders make the same calls in the same order.
            mr = new System.Random(9001 + id * 97);
            spawns.Clear();
            pickups.Clear();
            // Defaults for the domination point, its radius and the shadow flag, which the
            // builders may override.
            domPos = Vector3.zero;
            domR = 4.2f;
            noShadow = false;
            // Maps 0 to 3 are authored in old coordinates and stretched on X and Z by OldMapScale.
            // Map 4 is already 1:1. Every helper below reads mapK, so it must be set before the
            // builder runs.
            mapK = id < 4 ? OldMapScale : 1f;
            switch (id)
            {
                case 0: BuildPlaza(); break;
                case 1: BuildRuins(); break;
                case 2: BuildCatacombs(); break;
                case 3: BuildPort(); break;
                default: BuildBastion(); break;
            }
            MapDecor(id);
            // o que ficou em coordenadas antigas passa para 1:1
            domPos = Sc(domPos);
            domR *= mapK;
            theme.fogStart *= mapK;
            theme.fogEnd *= mapK;
            mapK = 1f;

            // One counter across both loops keeps the block names unique.
            int n = 0;
            foreach (var kv in chunks)
                WorldGen.MakeObject(mapRoot, "Bloco_" + n++, kv.Value, new WorldGen.MB(), fLit, fGlow, false);
            foreach (var kv in chunksNoShadow)
            {
                // Chunks filled while noShadow was true are made to cast no shadows.
                MeshRenderer rend = WorldGen.MakeObject(mapRoot, "Bloco_ns_" + n++, kv.Value, new WorldGen.MB(), fLit, fGlow, false).GetComponent<MeshRenderer>();
                if (rend != null) rend.shadowCastingMode = ShadowCastingMode.Off;
            }
            // The buffers are emptied once their meshes exist so the next map starts from nothing.
            chunks.Clear();
            chunksNoShadow.Clear();

            // The centre comes from the bounds that CB and Bounds accumulated, flattened to ground
            // level.
            mapCenter = (mapMin + mapMax) * 0.5f;
            mapCenter.y = 0f;
            BuildPickupVisuals();
            BuildDomVisual();
            // Pushes the new colliders' transforms into the physics engine so that queries made
            // while building navigation see them at once.
            Physics.SyncTransforms();
            // Only the authority builds navigation nodes. Other peers drop any old ones.
            if (Authority) BuildNav();
            else nodes.Clear();
            BuildMinimap();
            ApplyMapAtmosphere();
        }

        /// <summary>
        /// Setting builtMap to -1 guarantees the next BuildMap call never takes the early return.
        /// </summary>
        void DestroyMap()
        {
            if (mapRoot != null) Destroy(mapRoot.gameObject);
            mapRoot = null;
            colRoot = null;
            chunks.Clear();
            chunksNoShadow.Clear();
            spawns.Clear();
            pickups.Clear();
            spinners.Clear();
            mapLights.Clear();
            nodes.Clear();
            builtMap = -1;
            domVis = null;
            domCrystal = null;
        }

        WorldGen.MB ChunkAt(Vector3 p)
        {
            // Chunk key with the X cell in the high 32 bits and the Z cell in the low 32. The uint
            // cast stops a negative Z from sign-extending over the X bits. For example, p = (30,
            // 0, -5) gives cell X 1 and Z -1, so the key is (1 << 32) ^ 0xFFFFFFFF. Height is
            // ignored, and the current noShadow flag decides which dictionary gets the box.
            long key = ((long)Mathf.FloorToInt(p.x / 24f) << 32) ^ (uint)Mathf.FloorToInt(p.z / 24f);
            Dictionary<long, WorldGen.MB> dict = noShadow ? chunksNoShadow : chunks;
            WorldGen.MB mb;
            if (!dict.TryGetValue(key, out mb)) dict[key] = mb = new WorldGen.MB();
            return mb;
        }

        Color Jit(Color c, float amount = 0.05f)
        {
            // Scales RGB by a factor in [1 − amount, 1 + amount] and forces alpha to 1. For
            // example, amount 0.05 with a draw of 0.75 gives k = 1.025. Each call consumes one
            // value from mr, so reordering calls changes later colours.
            float k = 1f + ((float)mr.NextDouble() * 2f - 1f) * amount;
            return new Color(c.r * k, c.g * k, c.b * k, 1f);
        }

        /// <summary>
        /// Also draws from mr, so it shares the seeded sequence with Jit.
        /// </summary>
        float Rnd(float a, float b) => Mathf.Lerp(a, b, (float)mr.NextDouble());

        /// <summary>
        /// Scales only the horizontal axes; heights are never stretched.
        /// </summary>
        Vector3 Sc(Vector3 p) => new Vector3(p.x * mapK, p.y, p.z * mapK);

        void VB(Vector3 c, Vector3 size, Color col, bool glow = false)
        {
            VBR(c, size, Quaternion.identity, col, glow);
        }

        /// <summary>
        /// The chunk is chosen from the scaled centre. The box is built in old coordinates, then
        /// only the vertices appended since first are stretched. Normals get the inverse scale and
        /// are renormalised so sloped faces stay lit correctly. For example, with mapK 2 the normal
        /// (0.707, 0.707, 0) becomes (0.354, 0.707, 0) normalised, tilting toward up as the
        /// stretched slope gets flatter.
        /// </summary>
        void VBR(Vector3 c, Vector3 size, Quaternion rot, Color col, bool glow = false)
        {
            WorldGen.MB mb = ChunkAt(Sc(c));
            int first = mb.v.Count;
            FBoxR(mb, c, size, rot, col, glow);
            if (mapK == 1f) return;
            float inv = 1f / mapK;
            for (int i = first; i < mb.v.Count; i++)
            {
                Vector3 v = mb.v[i];
                mb.v[i] = new Vector3(v.x * mapK, v.y, v.z * mapK);
                Vector3 nrm = mb.n[i];
                mb.n[i] = new Vector3(nrm.x * inv, nrm.y, nrm.z * inv).normalized;
            }
        }

        /// <summary>
        /// SB is a visible box plus a matching collider. VB alone is decoration that nothing
        /// collides with.
        /// </summary>
        void SB(Vector3 c, Vector3 size, Color col, bool glow = false)
        {
            VB(c, size, col, glow);
            CB(c, size, Quaternion.identity);
        }

        void SBR(Vector3 c, Vector3 size, Quaternion rot, Color col, bool glow = false)
        {
            VBR(c, size, rot, col, glow);
            CB(c, size, rot);
        }

        /// <summary>
        /// Builds the collider for a box, first adjusting it when mapK is not 1, since a
        /// BoxCollider cannot be sheared.
        /// </summary>
        void CB(Vector3 c, Vector3 size, Quaternion rot)
        {
            if (mapK != 1f)
            {
                c = Sc(c);
                // A box whose up axis is still vertical is rotated only about Y. Because mapK
                // scales X and Z equally, that yaw commutes with the scale and the size can simply
                // be stretched.
                if ((rot * Vector3.up).y > 0.999f)
                {
                    size = new Vector3(size.x * mapK, size.y, size.z * mapK);
                }
                else
                {
                    Vector3 ax = Sc(rot * Vector3.right * size.x);
                    Vector3 ay = Sc(rot * Vector3.up * size.y);
                    Vector3 az = Sc(rot * Vector3.forward * size.z);
                    Vector3 up = ay.sqrMagnitude > 1e-06f ? ay : Vector3.up;
                    // For tilted boxes, the longer of the scaled forward and right axes sets the
                    // new orientation with the scaled up axis as reference. The new height is the
                    // part of the scaled up axis lying along the new up. If every axis collapses,
                    // rot and size are left as computed above.
                    if (az.sqrMagnitude >= ax.sqrMagnitude && az.sqrMagnitude > 1e-06f)
                    {
                        rot = Quaternion.LookRotation(az, up);
                        size = new Vector3(ax.magnitude, Mathf.Abs(Vector3.Dot(ay, rot * Vector3.up)), az.magnitude);
                    }
                    else if (ax.sqrMagnitude > 1e-06f)
                    {
                        Vector3 fwd = Vector3.Cross(ax, up);
                        rot = Quaternion.LookRotation(fwd.sqrMagnitude > 1e-06f ? fwd : Vector3.forward, up);
                        size = new Vector3(ax.magnitude, Mathf.Abs(Vector3.Dot(ay, rot * Vector3.up)), az.magnitude);
                    }
                }
            }
            var go = new GameObject("c");
            go.transform.SetParent(colRoot, false);
            go.transform.SetPositionAndRotation(c, rot);
            go.AddComponent<BoxCollider>().size = size;
            // The map bounds grow by each collider's unrotated half size around its centre. Bounds
            // assigns them outright, so colliders added before a Bounds call no longer count.
            mapMin = Vector3.Min(mapMin, c - size * 0.5f);
            mapMax = Vector3.Max(mapMax, c + size * 0.5f);
        }

        /// <summary>
        /// Solid box given by two opposite corners in authoring coordinates.
        /// </summary>
        void SBox(Vector3 a, Vector3 b, Color col)
        {
            SB((a + b) * 0.5f, b - a, col, false);
        }

        /// <summary>
        /// Sets the map bounds directly from authoring coordinates, replacing anything CB had
        /// accumulated.
        /// </summary>
        void Bounds(Vector3 mn, Vector3 mx)
        {
            mapMin = Sc(mn);
            mapMax = Sc(mx);
        }

        // ---------------------------------------------------------------- PEÇAS DE CENÁRIO
        void Column(Vector3 b, float h, float w, Color col, Color cap)
        {
            // Only the shaft collides. The base rings, capital and flutes are visual. The four
            // flutes alternate which axis is thin so each lies flat against its face.
            SB(b + Vector3.up * (h * 0.5f), new Vector3(w, h, w), Jit(col, 0.03f), false);
            VB(b + Vector3.up * 0.15f, new Vector3(w + 0.3f, 0.3f, w + 0.3f), cap, false);
            VB(b + Vector3.up * (h - 0.15f), new Vector3(w + 0.3f, 0.3f, w + 0.3f), cap, false);
            VB(b + Vector3.up * (h - 0.4f), new Vector3(w + 0.14f, 0.2f, w + 0.14f), Color.Lerp(cap, col, 0.5f), false);
            for (int i = 0; i < 4; i++)
            {
                Vector3 off = Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0f, 0f, w * 0.5f + 0.01f);
                VB(b + off + Vector3.up * (h * 0.5f), new Vector3(i % 2 == 0 ? 0.12f : 0.02f, h - 0.9f, i % 2 == 0 ? 0.02f : 0.12f), Color.Lerp(col, Color.black, 0.08f), false);
            }
        }

        /// <summary>
        /// Works only in the horizontal plane, since the height difference between a and b is
        /// dropped, and spans under 0.1 are skipped. The top rail has its own collider and a
        /// thinner full-height collider fills the wall. Balusters are spaced about 0.55 apart with
        /// at least two; for example, length 3 gives round(5.45) = 5.
        /// </summary>
        void Balustrade(Vector3 a, Vector3 b, Color col, Color rail, float h = 1.05f)
        {
            Vector3 d = b - a;
            d.y = 0f;
            float len = d.magnitude;
            if (len < 0.1f) return;
            Quaternion rot = Quaternion.LookRotation(d / len);
            Vector3 mid = (a + b) * 0.5f;
            SBR(mid + Vector3.up * (h - 0.08f), new Vector3(0.4f, 0.16f, len), rot, rail, false);
            VBR(mid + Vector3.up * 0.08f, new Vector3(0.44f, 0.16f, len), rot, rail, false);
            CB(mid + Vector3.up * (h * 0.5f), new Vector3(0.3f, h, len), rot);
            int count = Mathf.Max(2, Mathf.RoundToInt(len / 0.55f));
            for (int i = 0; i < count; i++)
            {
                Vector3 p = a + d * ((i + 0.5f) / count);
                VB(p + Vector3.up * (h * 0.5f), new Vector3(0.16f, h - 0.3f, 0.16f), col, false);
            }
        }

        /// <summary>
        /// Each step is a solid block from the ground up to its tread, so step i is rise × (i + 1)
        /// tall. For example, with rise 0.25 and run 0.4, step 2 is 0.75 tall and centred 1.0 along
        /// dir. Every other step is slightly darker.
        /// </summary>
        void Stairs(Vector3 start, Vector3 dir, int steps, float rise, float run, float width, Color col)
        {
            dir.y = 0f;
            dir.Normalize();
            Quaternion rot = Quaternion.LookRotation(dir);
            for (int i = 0; i < steps; i++)
            {
                float h = rise * (i + 1);
                Vector3 c = start + dir * (run * (i + 0.5f)) + Vector3.up * (h * 0.5f);
                SBR(c, new Vector3(width, h, run), rot, Jit(i % 2 == 0 ? col : Color.Lerp(col, Color.black, 0.07f), 0.02f), false);
            }
        }

        /// <summary>
        /// The slab is pushed down half its thickness along the slope's normal so its top surface
        /// lies on the lo–hi line. It is lengthened by 0.2 to cover the joins at both ends. The
        /// dark stripes number len / 0.8 truncated, with at least two.
        /// </summary>
        void Ramp(Vector3 lo, Vector3 hi, float width, Color col, float thick = 0.3f)
        {
            Vector3 d = hi - lo;
            float len = d.magnitude;
            Quaternion rot = Quaternion.LookRotation(d / len);
            Vector3 c = (lo + hi) * 0.5f - rot * Vector3.up * (thick * 0.5f);
            SBR(c, new Vector3(width, thick, len + 0.2f), rot, col, false);
            int count = Mathf.Max(2, (int)(len / 0.8f));
            for (int i = 0; i < count; i++)
                VBR(lo + d * ((i + 0.5f) / count) + rot * Vector3.up * 0.01f, new Vector3(width - 0.1f, 0.04f, 0.12f), rot, Color.Lerp(col, Color.black, 0.2f), false);
        }

        /// <summary>
        /// Each face gets a diagonal brace and a band, set 0.01 beyond the surface so they render
        /// in front of the cube instead of flickering against it.
        /// </summary>
        void Crate(Vector3 b, float s, Color wood, float yaw = 0f)
        {
            Quaternion rot = Quaternion.Euler(0f, yaw, 0f);
            SBR(b + Vector3.up * (s * 0.5f), Vector3.one * s, rot, Jit(wood, 0.06f), false);
            Color dark = Color.Lerp(wood, Color.black, 0.35f);
            for (int i = 0; i < 4; i++)
            {
                Quaternion side = Quaternion.Euler(0f, yaw + i * 90f, 0f);
                Vector3 face = b + Vector3.up * (s * 0.5f) + side * new Vector3(0f, 0f, s * 0.5f + 0.01f);
                VBR(face, new Vector3(s * 0.9f, 0.08f, 0.03f), side * Quaternion.Euler(0f, 0f, 45f), dark, false);
                VBR(face, new Vector3(s + 0.02f, 0.08f, 0.03f), side, dark, false);
            }
            VBR(b + Vector3.up * (s + 0.01f), new Vector3(s + 0.02f, 0.02f, 0.1f), rot, dark, false);
        }

        /// <summary>
        /// Only the central box collides. The two crossed boxes round out the silhouette, and the
        /// bands sit at 0.25 and 0.85 height.
        /// </summary>
        void Barrel(Vector3 b, Color wood)
        {
            Color band = Color.Lerp(wood, Color.black, 0.4f);
            SB(b + Vector3.up * 0.55f, new Vector3(0.8f, 1.1f, 0.8f), Jit(wood, 0.06f), false);
            VBR(b + Vector3.up * 0.55f, new Vector3(0.9f, 0.9f, 0.6f), Quaternion.identity, Jit(wood, 0.06f), false);
            VBR(b + Vector3.up * 0.55f, new Vector3(0.6f, 0.9f, 0.9f), Quaternion.identity, Jit(wood, 0.06f), false);
            VB(b + Vector3.up * 0.25f, new Vector3(0.92f, 0.08f, 0.92f), band, false);
            VB(b + Vector3.up * 0.85f, new Vector3(0.92f, 0.08f, 0.92f), band, false);
        }

        /// <summary>
        /// The glowing core is built from boxes, and a real point light is added only while the map
        /// has fewer than 16. The light's position and range are both scaled by mapK so its reach
        /// matches the stretched geometry. DestroyMap clears the list.
        /// </summary>
        void Lantern(Vector3 p, Color glow, bool light, float range = 9f)
        {
            VB(p, new Vector3(0.3f, 0.36f, 0.3f), glow, true);
            VB(p + Vector3.up * 0.22f, new Vector3(0.38f, 0.08f, 0.38f), H("2a2420"), false);
            VB(p - Vector3.up * 0.22f, new Vector3(0.38f, 0.08f, 0.38f), H("2a2420"), false);
            if (light && mapLights.Count < 16)
            {
                var go = new GameObject("Luz");
                go.transform.SetParent(mapRoot, false);
                go.transform.position = Sc(p);
                Light l = go.AddComponent<Light>();
                l.type = LightType.Point;
                l.color = glow;
                l.range = range * mapK;
                l.intensity = 1.6f;
                l.shadows = LightShadows.None;
                mapLights.Add(l);
            }
        }

        /// <summary>
        /// The trunk collides, while the three leaf tiers are visual, shrink and twist 27° each.
        /// The tier width is (1.6 − 0.4i) × 0.4h; for example, h = 5 gives 3.2, 2.4 and 1.6.
        /// </summary>
        void Tree(Vector3 b, float h, Color leaf)
        {
            SB(b + Vector3.up * (h * 0.35f), new Vector3(0.5f, h * 0.7f, 0.5f), H(""), false);
            for (int i = 0; i < 3; i++)
            {
                float w = (1.6f - i * 0.4f) * h * 0.4f;
                VBR(b + Vector3.up * (h * (0.65f + i * 0.16f)), new Vector3(w, h * 0.25f, w), Quaternion.Euler(0f, i * 27f, 0f), Jit(leaf, 0.08f), false);
            }
        }

        /// <summary>
        /// Spawns are stored already converted to final coordinates and raised 0.05 above the
        /// floor.
        /// </summary>
        void AddSpawn(Vector3 p, float yaw, int team)
        {
            spawns.Add(new Spawn { p = Sc(p) + Vector3.up * 0.05f, yaw = yaw, team = team });
        }

        /// <summary>
        /// The mesh is built around the local origin and stretched with the transform's scale
        /// instead of its vertices. It is registered in spinners so UpdatePickupVisuals turns it
        /// every frame.
        /// </summary>
        Transform Spinner(Vector3 p, Action<WorldGen.MB> build)
        {
            var mb = new WorldGen.MB();
            build(mb);
            Transform t = MakePart(mapRoot, "Gira", Vector3.zero, mb, true);
            t.position = Sc(p);
            t.localScale = new Vector3(mapK, 1f, mapK);
            spinners.Add(t);
            return t;
        }

        // =================================================================== PONTOS DE COLETA
        void AddPickup(Vector3 p, int kind)
        {
            // Pickups are stored in final coordinates, so the collection tests compare directly
            // with soldier positions.
            pickups.Add(new Pickup { p = Sc(p), kind = kind });
        }

        void AddWeaponPad(Vector3 p, int wid)
        {
            // Kind 4 marks a weapon pad. Its weapon id is clamped to the valid range 0 to
            // W_Estilhaco.
            pickups.Add(new Pickup { p = Sc(p), kind = 4, weapon = Mathf.Clamp(wid, 0, W_Estilhaco) });
        }

        /// <summary>
        /// Weapon pads take their colour and name from the weapon definition, and other kinds index
        /// the pickup tables by kind.
        /// </summary>
        Color PickColor(Pickup p) => p.kind != 4 ? PickupColors[p.kind] : W(p.weapon).glow;

        string PickName(Pickup p) => p.kind != 4 ? PickupNames[p.kind] : W(p.weapon).name;

        /// <summary>
        /// Weapon pads respawn after 40 s for power weapons and 22 s otherwise, while other kinds
        /// use the table.
        /// </summary>
        float RespawnOf(Pickup p)
        {
            if (p.kind != 4) return PickupRespawn[p.kind];
            return W(p.weapon).power ? 40f : 22f;
        }

        /// <summary>
        /// Makes every pickup available with a zero timer. Weapon pads stay hidden in game mode 2,
        /// matching Wants and UpdatePickupVisuals, which ignore pads in that mode.
        /// </summary>
        void ResetPickups()
        {
            foreach (var p in pickups)
            {
                p.up = true;
                p.back = 0f;
                p.segOn = -1;
                if (p.item != null) p.item.gameObject.SetActive(true);
                if (p.kind == 4 && p.vis != null) p.vis.gameObject.SetActive(game != 2);
            }
        }

        /// <summary>
        /// Weapon pads get their own builder. Every other kind gets a base with a glowing inlay and
        /// a kind-specific item mesh parented 0.9 above it. Kind 3 and any higher kind use the
        /// default shape.
        /// </summary>
        void BuildPickupVisuals()
        {
            foreach (var p in pickups)
            {
                if (p.kind == 4)
                {
                    BuildWeaponPad(p);
                    continue;
                }
                Color col = PickupColors[p.kind];
                var pad = new WorldGen.MB();
                FBox(pad, new Vector3(0f, 0.08f, 0f), new Vector3(1.1f, 0.16f, 1.1f), H("4a4458"), false);
                FBox(pad, new Vector3(0f, 0.17f, 0f), new Vector3(0.9f, 0.04f, 0.9f), col, true);
                FBox(pad, new Vector3(0f, 0.2f, 0f), new Vector3(0.7f, 0.04f, 0.7f), H("5a546a"), false);
                p.vis = MakePart(mapRoot, "Item", Vector3.zero, pad, true);
                p.vis.position = p.p;

                var item = new WorldGen.MB();
                switch (p.kind)
                {
                    case 0:
                        FBox(item, new Vector3(0f, 0f, 0f), new Vector3(0.32f, 0.36f, 0.32f), col, true);
                        FBox(item, new Vector3(0f, 0.24f, 0f), new Vector3(0.14f, 0.14f, 0.14f), H(""), false);
                        FBox(item, new Vector3(0f, 0.34f, 0f), new Vector3(0.18f, 0.06f, 0.18f), H(""), false);
                        FBox(item, new Vector3(0f, 0f, 0.17f), new Vector3(0.16f, 0.05f, 0.01f), Color.white, true);
                        FBox(item, new Vector3(0f, 0f, 0.17f), new Vector3(0.05f, 0.16f, 0.01f), Color.white, true);
                        break;
                    case 1:
                        FBox(item, Vector3.zero, new Vector3(0.5f, 0.56f, 0.1f), H(""), false);
                        FBox(item, new Vector3(0f, -0.3f, 0f), new Vector3(0.3f, 0.1f, 0.1f), H(""), false);
                        FBox(item, new Vector3(0f, 0f, 0.055f), new Vector3(0.3f, 0.36f, 0.02f), col, true);
                        FBox(item, new Vector3(0f, 0.3f, 0f), new Vector3(0.54f, 0.06f, 0.12f), H("d9b45a"), false);
                        break;
                    case 2:
                        FBox(item, Vector3.zero, new Vector3(0.6f, 0.3f, 0.4f), H(""), false);
                        FBox(item, new Vector3(0f, 0.16f, 0f), new Vector3(0.62f, 0.04f, 0.42f), H(""), false);
                        for (int i = 0; i < 3; i++)
                            FBox(item, new Vector3(-0.18f + i * 0.18f, 0.24f, 0f), new Vector3(0.08f, 0.14f, 0.08f), col, true);
                        break;
                    default:
                        FBoxR(item, Vector3.zero, Vector3.one * 0.3f, Quaternion.Euler(45f, 0f, 45f), col, true);
                        for (int i = 0; i < 3; i++)
                            FBoxR(item, Vector3.zero, new Vector3(0.03f, 0.46f, 0.4f), Quaternion.Euler(0f, i * 60f, 0f), H(""), false);
                        break;
                }
                // As a child of the base, the item follows the base's position, and its local
                // offset is relative to the base.
                p.item = MakePart(p.vis, "Coisa", Vector3.zero, item, true);
                p.item.localPosition = Vector3.up * 0.9f;
            }
        }

        void UpdatePickupVisuals(float dt)
        {
            // Scaled time is used, so bobbing and spinning stop while the game is paused.
            float t = Time.time;
            foreach (var p in pickups)
            {
                if (p.item == null) continue;
                if (p.kind == 4 && game == 2) continue;
                // Item visibility follows p.up, and SetActive is called only when the state
                // actually changes.
                if (p.item.gameObject.activeSelf != p.up) p.item.gameObject.SetActive(p.up);
                if (p.kind == 4) UpdatePadTimer(p);
                if (!p.up)
                {
                    // The respawn countdown lives here, and UpdatePickups only reads p.back. A
                    // timer therefore advances only while this method runs and the pickup has an
                    // item and is not a weapon pad in mode 2.
                    p.back -= dt;
                    continue;
                }
                // Hover height is 1.75 for power weapons, 1.25 for other weapons and 0.95 for
                // items. The bob of ±0.12 is phase-shifted by the X position so neighbouring
                // pickups don't move in step.
                float h = p.kind == 4 ? (W(p.weapon).power ? 1.75f : 1.25f) : 0.95f;
                p.item.localPosition = Vector3.up * (h + Mathf.Sin(t * 2f + p.p.x) * 0.12f);
                p.item.localRotation = Quaternion.Euler(0f, t * (p.kind == 4 ? 70f : 90f), 0f);
                // The chance per frame is dt × rate, which works out to roughly 6 motes per second
                // for items and 10 for weapons.
                if (UnityEngine.Random.value < dt * (p.kind == 4 ? 10f : 6f))
                    Fx.Mote(p.p + Vector3.up * 0.3f + UnityEngine.Random.insideUnitSphere * 0.4f, Vector3.up * 0.8f, Color.white, PickColor(p), 0.07f, 0.8f, 0f);
            }
            // Spinners turn 40° per second around the world up axis.
            for (int i = 0; i < spinners.Count; i++)
                if (spinners[i] != null) spinners[i].Rotate(0f, 40f * dt, 0f, Space.World);
            UpdateDomVisual(dt);
        }

        void UpdatePickups(float dt)
        {
            // A pickup comes back when its timer reaches zero and is announced with seat -1. Its
            // list index is the identifier passed to NetSendPickup.
            for (int i = 0; i < pickups.Count; i++)
            {
                Pickup p = pickups[i];
                if (!p.up)
                {
                    if (p.back <= 0f)
                    {
                        p.up = true;
                        NetSendPickup(i, -1);
                        PickupFx(p, true);
                    }
                    continue;
                }
                // Respawns still happen when play is blocked, but collection does not.
                if (!CanPlay) continue;
                foreach (var s in soldiers)
                {
                    if (!s.alive) continue;
                    Vector3 d = s.pos - p.p;
                    // A soldier collects when within 1.6 vertically and about 1.14 horizontally
                    // (squared distance 1.3) and Wants returns true. The first such soldier in
                    // list order takes it, and the break keeps it to one.
                    if (Mathf.Abs(d.y) > 1.6f || d.x * d.x + d.z * d.z > 1.3f || !Wants(s, p)) continue;
                    ApplyPickup(s, p);
                    p.up = false;
                    p.back = RespawnOf(p);
                    NetSendPickup(i, s.seat);
                    PickupFx(p, false);
                    if (s == me) PickedToast(p);
                    break;
                }
            }
        }

        /// <summary>
        /// In game mode 2 weapon pads are never taken, and a missing weapon is always wanted. A
        /// puppet that already has the weapon refuses the pad. Others take it if the weapon uses a
        /// magazine and either its reserve or its magazine is below the maximum.
        /// </summary>
        bool Wants(Soldier s, Pickup p)
        {
            int kind = p.kind;
            if (kind == 4)
            {
                if (game == 2) return false;
                if (!Has(s, p.weapon)) return true;
                if (s.puppet) return false;
                WDef w = W(p.weapon);
                return w.mag > 0 && (s.reserve[p.weapon] < w.reserve || s.mag[p.weapon] < w.mag);
            }
            // Puppets decide ammo and grenade pickups from bits 1 and 2 of netNeeds instead of
            // their local inventory.
            if (s.puppet && kind == 2) return (s.netNeeds & 1) != 0;
            if (s.puppet && kind == 3) return (s.netNeeds & 2) != 0;
            switch (kind)
            {
                case 0: return s.hp < 100f;
                case 1: return s.armor < 100f;
                // Ammo is wanted if any owned weapon with a reserve is below its maximum, or else
                // if the selected grenade slot holds fewer than two.
                case 2:
                    for (int i = 0; i < WeaponCount; i++)
                        if (Has(s, i) && W(i).reserve > 0 && s.reserve[i] < W(i).reserve) return true;
                    return s.gren[s.grenSel] < 2;
                // Kind 3 and any higher kind want grenade slot 2 below two.
                default:
                    return s.gren[2] < 2;
            }
        }
    }
}
