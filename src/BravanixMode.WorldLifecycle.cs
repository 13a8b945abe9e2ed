/*
 * Builds the Bravanix adventure mode's world lifecycle and its corner minimap. The mesh helpers
 * append matching entries to the shared static lists mv, mc, mu0, mu1, mu2 and mt. UpdateMap keeps
 * a height grid and pooled 3D markers around the player, and DrawMinimap aims an isolated camera
 * at them and draws its render texture with a frame and a north badge. The mode follows the st
 * state machine: Enter opens the menu, StartWorld runs CreateWorld then FinishStart and sets
 * Loading, Update spawns the player once chunks are ready, and death leads to Respawn. Leave runs
 * TearDownWorld, which saves before destroying anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Módulo Bravanix: modo de aventura e sobrevivência em voxels, integrado à mesma aplicação.
    /// </summary>
    public partial class BravanixMode : MonoBehaviour
    {
        /// <summary>
        /// Parede vertical de a até b entre y0 e y1, com a base escurecida.
        /// </summary>
        static void MWallQ(Vector3 a, Vector3 b, float y0, float y1, Color c, Vector2 cc, Vector2 u1v, Vector2 nc)
        {
            // Multiplying a Color by 0.8 also scales alpha, so dark.a is reset to keep the quad
            // opaque. The two corners at y0 get the dark colour and the two at y1 get c, which
            // darkens the base.
            c.a = 1f; Color dark = c * 0.8f; dark.a = 1f;
            // s is taken before appending, so the six indices added to mt point at the four
            // entries about to be added to mv; every list must grow by four to stay aligned.
            int s = mv.Count;
            // The corner order is a-bottom, a-top, b-top, b-bottom, so the triangles (s,s+1,s+2)
            // and (s,s+2,s+3) split the wall along the a-bottom to b-top diagonal.
            mv.Add(new Vector3(a.x, y0, a.z)); mc.Add(dark);  mv.Add(new Vector3(a.x, y1, a.z)); mc.Add(c);
            mv.Add(new Vector3(b.x, y1, b.z)); mc.Add(c);     mv.Add(new Vector3(b.x, y0, b.z)); mc.Add(dark);
            // All four corners carry the same cc, u1v and nc values, keeping mu0, mu1 and mu2 the
            // same length as mv.
            for (int q = 0; q < 4; q++) { mu0.Add(cc); mu1.Add(u1v); mu2.Add(nc); }
            mt.Add(s); mt.Add(s + 1); mt.Add(s + 2); mt.Add(s); mt.Add(s + 2); mt.Add(s + 3);
        }

        /// <summary>Quad plano de cor única com UVs fixos.</summary>
        static void MQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color col, Vector2 cc, Vector2 ut)
        {
            // The colour is converted to Color32 once and reused for all four corners, and mu2
            // gets zeros. Corners are used in the given a, b, c, d order, so the caller sets the
            // winding.
            int s = mv.Count; Color32 c32 = col;
            mv.Add(a); mv.Add(b); mv.Add(c); mv.Add(d);
            for (int q = 0; q < 4; q++) { mc.Add(c32); mu0.Add(cc); mu1.Add(ut); mu2.Add(Vector2.zero); }
            mt.Add(s); mt.Add(s + 1); mt.Add(s + 2); mt.Add(s); mt.Add(s + 2); mt.Add(s + 3);
        }

        /// <summary>Quad LOCAL (x=0, posição em UV0); lado=true desce até yb, false fica achatado em yt.</summary>
        static void PlateQ(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float yb, float yt, Color32 col, bool side)
        {
            int s = mv.Count;
            // Every position has x and z of 0 and varies only in height; the real corner
            // coordinates go into mu0. With side false all four corners sit at yt. With side true,
            // a and b drop to yb and c and d stay at yt.
            if (!side) { mv.Add(new Vector3(0, yt, 0)); mv.Add(new Vector3(0, yt, 0)); mv.Add(new Vector3(0, yt, 0)); mv.Add(new Vector3(0, yt, 0)); }
            else { mv.Add(new Vector3(0, yb, 0)); mv.Add(new Vector3(0, yb, 0)); mv.Add(new Vector3(0, yt, 0)); mv.Add(new Vector3(0, yt, 0)); }
            mu0.Add(a); mu0.Add(b); mu0.Add(c); mu0.Add(d);
            // Every corner gets the same colour and the fixed mu1 value (0, 2).
            for (int q = 0; q < 4; q++) { mc.Add(col); mu1.Add(new Vector2(0f, 2f)); mu2.Add(Vector2.zero); }
            mt.Add(s); mt.Add(s + 1); mt.Add(s + 2); mt.Add(s); mt.Add(s + 2); mt.Add(s + 3);
        }

        // ====================================================== MAPA ============================================================
        // Minimapa no canto: malha do chão vista por uma câmera isolada na camada do mapa + marcadores 3D + bordas.

        /// <summary>Reconstrói a malha do mapa ao andar e posiciona os marcadores do jogador, dos mobs e dos companheiros.</summary>
        void UpdateMap(Vector3 pp, float dt)
        {
            // Bit 27 is cleared from the main camera's culling mask on every call, so the main
            // view does not draw objects on that layer.
            EnsureMap();
            Camera mc0 = Camera.main; if (mc0 != null) mc0.cullingMask &= ~(1 << 27);
            int px = Mathf.FloorToInt(pp.x), pz = Mathf.FloorToInt(pp.z);
            // The rebuild is throttled. A rebuild resets the timer to 0.25 s, and afterwards the
            // mesh is rebuilt when the player has moved 2 or more whole blocks from the last
            // centre on x or z. It is also rebuilt on the first call, when mapCX still holds
            // int.MinValue. While the player stands still, the timer drops below -1.2 about 1.45 s
            // after the last rebuild and forces a refresh.
            mapBuildT -= dt;
            if (mapBuildT <= 0f && (mapCX == int.MinValue || Mathf.Abs(px - mapCX) >= 2 || Mathf.Abs(pz - mapCZ) >= 2 || mapBuildT < -1.2f))
            { mapBuildT = 0.25f; mapCX = px; mapCZ = pz; BuildMapMesh(px, pz); }
            int mdim = 66;
            // GroundY reads mapH as a 66×66 row-major grid whose first cell is (mapCX-33,
            // mapCZ-33). For example, with mapCX = 100 and x = 70.4, lx = 70 - 67 = 3. Points off
            // the grid return the previous mapCenterY, and heights are scaled as (h+1)·MapYU.
            float GroundY(float x, float z)
            {
                if (mapH == null) return 0f;
                int lx = Mathf.FloorToInt(x) - (mapCX - mdim / 2), lz = Mathf.FloorToInt(z) - (mapCZ - mdim / 2);
                if (lx < 0 || lz < 0 || lx >= mdim || lz >= mdim) return mapCenterY;
                return (mapH[lz * mdim + lx] + 1) * MapYU;
            }
            // mapCenterY is the ground height under the player. DrawMinimap uses it as the
            // camera's look-at height.
            mapCenterY = GroundY(pp.x, pp.z);
            if (mapPlayer != null && player != null)
            {
                // The marker floats 1.2 above the ground and bobs ±0.25 with a period of 2π/4,
                // about 1.57 s.
                mapPlayer.localPosition = new Vector3(pp.x, mapCenterY + 1.2f + Mathf.Sin(Time.time * 4f) * 0.25f, pp.z);
                Vector3 pf = player.facing; pf.y = 0f;
                // Only yaw is used. Near-zero facings are skipped, so LookRotation is never given
                // a zero vector.
                if (pf.sqrMagnitude > 0.001f) mapPlayer.localRotation = Quaternion.LookRotation(pf.normalized);
            }
            // Mob markers are pooled. n counts the markers used this frame, new cubes are created
            // only when the pool runs out, and leftovers are hidden. Mobs more than 31 blocks away
            // on either axis are skipped, which gives a square window that matches the 31-block
            // half-extent in DrawMinimap.
            int n = 0;
            foreach (var m in mobs)
            {
                if (m == null || !m.IsAlive) continue;
                Vector3 mp = m.transform.position;
                if (Mathf.Abs(mp.x - pp.x) > 31f || Mathf.Abs(mp.z - pp.z) > 31f) continue;
                if (n >= mapDots.Count)
                {
                    // Markers are parented with worldPositionStays false, so their localPosition
                    // is set straight from block x and z relative to mapRoot.
                    var d = new GameObject("Mob").transform; d.SetParent(mapRoot, false);
                    VoxelFactory.Cube(d, Vector3.zero, new Vector3(0.9f, 0.9f, 0.9f), new Color(1f, 0.30f, 0.28f), true, false, false, "v");
                    SetLayer(d, MapLayer); mapDots.Add(d);
                }
                Transform dot = mapDots[n++]; dot.gameObject.SetActive(true);
                dot.localPosition = new Vector3(mp.x, GroundY(mp.x, mp.z) + 0.6f, mp.z);
            }
            // Unused markers are deactivated rather than destroyed, so the pool never shrinks.
            for (; n < mapDots.Count; n++) mapDots[n].gameObject.SetActive(false);
            int k = 0;
            // Networked mates use a separate pool of larger blue cubes placed 0.9 above the
            // ground, and the same 31-block window applies.
            foreach (Fighter p2 in NetMates())
            {
                Vector3 mp = p2.transform.position;
                if (Mathf.Abs(mp.x - pp.x) > 31f || Mathf.Abs(mp.z - pp.z) > 31f) continue;
                if (k >= mapMates.Count)
                {
                    var d = new GameObject("Jogador").transform; d.SetParent(mapRoot, false);
                    VoxelFactory.Cube(d, Vector3.zero, new Vector3(1.3f, 1.3f, 1.3f), new Color(0.45f, 0.80f, 1f), true, false, false, "v");
                    SetLayer(d, MapLayer); mapMates.Add(d);
                }
                Transform mate = mapMates[k++]; mate.gameObject.SetActive(true);
                mate.localPosition = new Vector3(mp.x, GroundY(mp.x, mp.z) + 0.9f, mp.z);
            }
            for (; k < mapMates.Count; k++) mapMates[k].gameObject.SetActive(false);
        }

        /// <summary>Minimapa: RT da câmera do mapa + moldura + marcador do norte.</summary>
        void DrawMinimap(Rect r)
        {
            // Nothing is drawn until the map camera and mesh exist and a player is spawned.
            if (mapCam == null || mapMesh == null || player == null) return;
            Vector3 pp = player.transform.position;
            // The render texture matches the on-screen rect in pixels, which is the GUI size times
            // Gui.Scale with MapN as the minimum. It is recreated only when that size changes, and
            // the old texture is released first.
            int pw = Mathf.Max(MapN, Mathf.RoundToInt(r.width * Gui.Scale));
            int ph = Mathf.Max(MapN, Mathf.RoundToInt(r.height * Gui.Scale));
            if (mapRT == null || mapRT.width != pw || mapRT.height != ph)
            {
                if (mapRT != null) mapRT.Release();
                // The texture has a 24-bit depth buffer and 4× MSAA, and the map camera is pointed
                // at it immediately.
                mapRT = new RenderTexture(pw, ph, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4, name = "ArivMapaRT" };
                mapRT.Create(); mapCam.targetTexture = mapRT;
            }
            float R = 31f;
            // The property block gives the map material the player's x/z centre and the same
            // 31-block half-extent used to select markers.
            mapMpb.SetVector("_Center", new Vector4(pp.x, pp.z, 0, 0)); mapMpb.SetFloat("_Half", R);
            mapMpb.SetFloat("_Pad", 1.2f); mapMpb.SetFloat("_Drop", 0f);
            mapMpb.SetFloat("_MapTime", Time.unscaledTime);
            mapRoot.GetComponent<MeshRenderer>().SetPropertyBlock(mapMpb);
            float yaw = CameraRig.I != null ? CameraRig.I.followYaw : 0f;
            mapCam.aspect = r.width / Mathf.Max(1f, r.height);
            Vector3 lookAt = MapOrigin + new Vector3(pp.x, mapCenterY, pp.z);
            float vf = mapCam.fieldOfView * Mathf.Deg2Rad; // FOV vertical
            // Horizontal FOV is derived from the vertical FOV and the aspect ratio. The distance
            // is then chosen so a width of 2.5·R fits across. For example, with a 60° FOV and
            // aspect 1, hf = 60° and ortho = 38.75 / tan 30°, which is about 67.1 units.
            float hf = 2f * Mathf.Atan(Mathf.Tan(vf * 0.5f) * mapCam.aspect); // FOV horizontal (o lado limitante do enquadramento!)
            float ortho = R * 1.25f / Mathf.Tan(hf * 0.5f);
            // The camera pitches 52° down and follows the CameraRig yaw, so the map turns with the
            // view. It is placed ortho units back along its own forward axis from the look-at
            // point.
            Quaternion rotc = Quaternion.Euler(52f, yaw, 0f);
            mapCam.transform.SetPositionAndRotation(lookAt - rotc * Vector3.forward * ortho, rotc);
            // The near plane grows with distance but stays at least 0.5. The far plane reaches
            // well past the look-at point.
            mapCam.nearClipPlane = Mathf.Max(0.5f, ortho * 0.05f); mapCam.farClipPlane = ortho * 4f + 500f;
            mapCam.enabled = true;
            // The backing panel and frame extend 6 px beyond the map rect on every side.
            Gui.RoundRect(new Rect(r.x - 6, r.y - 6, r.width + 12, r.height + 12), new Color(0.03f, 0.05f, 0.09f, 0.45f), 18f);
            Gui.RoundFrame(new Rect(r.x - 6, r.y - 6, r.width + 12, r.height + 12), new Color(1f, 1f, 1f, 0.18f), WC, 18f);
            // The texture is drawn only on Repaint events; other GUI events in the same frame skip
            // it.
            if (Event.current.type == EventType.Repaint) GUI.DrawTexture(r, mapRT, ScaleMode.StretchToFill, true);
            // The north badge sits on an ellipse inset 4 px from the edges. At yaw 0, ang = 0 and
            // the badge is at top centre. At yaw 90, ang = -π/2 and it moves to the middle of the
            // left edge.
            float ang = -yaw * Mathf.Deg2Rad; Vector2 ctr = r.center;
            Vector2 ni = new Vector2(ctr.x + Mathf.Sin(ang) * (r.width * 0.5f - 4f), ctr.y - Mathf.Cos(ang) * (r.height * 0.5f - 4f));
            Gui.RoundRect(new Rect(ni.x - 11, ni.y - 11, 22, 22), new Color(0.05f, 0.07f, 0.12f, 0.85f), 11f);
            Gui.Text(new Rect(ni.x - 11, ni.y - 11, 22, 22), "N", 13, new Color(1f, 0.55f, 0.5f), TextAnchor.MiddleCenter, FontStyle.Bold);
        }

        void HideMap()
        {
            // Disabling the camera stops it rendering into the texture; DrawMinimap turns it back
            // on when it draws.
            if (mapCam != null && mapCam.enabled) mapCam.enabled = false;
        }

        // ======================================================= API =========================================================

        public static bool Available { get { return Released || Application.isEditor; } }
        /// <summary>
        /// This is true only while an instance exists and the mode is running.
        /// </summary>
        public static bool Active { get { return I != null && running; } }
        /// <summary>
        /// Gameplay input is accepted only in the Play state, with no pause, inventory or skill
        /// tree open.
        /// </summary>
        public bool InputLocked { get { return !running || st != St.Play || paused || showInv || showTree; } }

        void Awake()
        {
            // The static Died hook is registered here and removed in OnDestroy.
            I = this; Fighter.Died += OnDied;
            gameObject.AddComponent<BravanixNetPump>(); // drena a rede SEMPRE
        }

        void OnDestroy()
        {
            // The singleton is cleared only if it still points at this instance.
            NetShutdown(true);
            Fighter.Died -= OnDied;
            if (I == this) I = null;
        }

        // ========================================== PERSONAGEM ====================================

        static string Dir { get { return Path.Combine(Application.persistentDataPath, "bravanix"); } }

        /// <summary>Tem personagem salvo?</summary>
        public static bool HasCharacter { get { return PlayerPrefs.HasKey("Bravanix.Look"); } }

        /// <summary>
        /// The saved JSON look is tried first. An empty value, a null result or any parsing
        /// exception falls through to the current profile's look via Clone, and then to a default
        /// CharacterLook.
        /// </summary>
        public static CharacterLook LoadLook()
        {
            try
            {
                string j = PlayerPrefs.GetString("Bravanix.Look", "");
                if (!string.IsNullOrEmpty(j))
                {
                    CharacterLook t = JsonUtility.FromJson<CharacterLook>(j);
                    if (t != null) return t;
                }
            }
            catch { }
            Profile pr = Profile.Current;
            return pr != null && pr.look != null ? pr.look.Clone() : new CharacterLook();
        }

        /// <summary>
        /// The name uses the same fallback chain: the stored key, then the profile name, then
        /// "Aventureiro".
        /// </summary>
        public static string LoadName()
        {
            string n = PlayerPrefs.GetString("Bravanix.Name", "");
            if (!string.IsNullOrEmpty(n)) return n;
            Profile pr = Profile.Current;
            return pr != null && !string.IsNullOrEmpty(pr.playerName) ? pr.playerName : "Aventureiro";
        }

        /// <summary>Grava a aparência/nome do personagem.</summary>
        public static void SaveCharacter(CharacterLook look, string name)
        {
            // Blank or whitespace names are stored as the default, and other names are trimmed.
            // PlayerPrefs.Save flushes both keys to disk.
            PlayerPrefs.SetString("Bravanix.Look", JsonUtility.ToJson(look));
            PlayerPrefs.SetString("Bravanix.Name", string.IsNullOrWhiteSpace(name) ? "Aventureiro" : name.Trim());
            PlayerPrefs.Save();
        }

        /// <summary>Entra no modo Ariv, abrindo o menu de mundos.</summary>
        public void Enter(Camera c)
        {
            // Entering only opens the menu and does not build a world. It resets UI flags, cancels
            // any running match and hides the arena and storm. The suggested seed is a random
            // integer from 100000 to 999998, because rng.Next's upper bound is exclusive.
            cam = c; running = true; st = St.Menu; paused = showInv = showTree = cursorFree = false;
            MatchManager.I?.Abort(); // entrar no modo Ariv cancela a partida em andamento
            KeyboardBrain.ThirdPerson = false; KeyboardBrain.AutoRun = false; KeyboardBrain.MoveOnly = false;
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            Sfx.PlayMusic(Music.World);
            newSeed = rng.Next(100000, 999999).ToString(); worldList = null; delOpen = false; netStatus = "";
        }

        void StartWorld(string name, int sd, bool load)
        {
            // code is the generator version passed to CreateWorld. New worlds use 2, and loaded
            // files use the version stored in their trailer, or 1 when the trailer cannot be read.
            // CreateWorld must run before FindSpawn because FindSpawn reads world.gen.
            int code = 2; bool gotTrailer = false; Vector3 savedSpawn = Vector3.zero;
            if (load) { int g; if (ReadTrailer(FilePath(name), out g, out savedSpawn)) { code = g; gotTrailer = true; } else code = 1; }
            CreateWorld(name, sd, code); // arquivo: usa a versão do gerador gravada nele; senão a atual
            spawn = gotTrailer ? savedSpawn : FindSpawn(); Vector3 start = spawn;
            if (load) start = LoadWorld(start);
            FinishStart(start);
        }

        /// <summary>Cria o mundo (raiz + voxels) e zera o estado de jogo.</summary>
        void CreateWorld(string name, int sd, int gver)
        {
            // Every block edit is routed to both persistence and the network mirror. Inventory,
            // hotbar and progress are cleared, so FinishStart creates fresh progress only if
            // nothing restored it in between.
            worldName = name; seed = sd; genVersion = gver;
            root = new GameObject("BravanixRoot").transform;
            world = new VoxelWorld(seed, root, genVersion);
            world.Edited = (x, y, z) => { OnBlockEdited(x, y, z); NetBlockEdited(x, y, z); }; // persistência + espelho de blocos na rede
            inv.Clear(); toolUses.Clear();
            for (int i = 0; i < hotbar.Length; i++) hotbar[i] = 0; hotSel = 0;
            prog = null; paused = showInv = showTree = false;
        }

        void FinishStart(Vector3 startPos)
        {
            netStatus = ""; delOpen = false;
            // This runs after any load, so an inventory that already holds a weapon is kept as is.
            EnsureStartWeapon(); // toda partida começa com uma arma
            if (prog == null) NewProgress();
            // The bounds lambdas check world on every call, so after teardown they return 0 or 80
            // instead of failing.
            GameBounds.Half = 10000000f; GameBounds.MinY = -30; // mundo praticamente infinito: limites fora de alcance
            GameBounds.GroundAt = (x, z) => world != null ? world.SurfaceY(x, z) : 0f;
            GameBounds.Recover = p => new Vector3(p.x, world != null ? world.SurfaceY(p.x, p.z) + 1f : 80f, p.z);
            CameraRig.GroundAt = null; CameraRig.CeilY = null;
            BuildWater();
            // The mode stays in Loading, with the camera showcasing the start point, until Update
            // finds the chunks ready.
            pendingStart = startPos; st = St.Loading; loadT = 0f;
            var rig = CameraRig.I; if (rig != null) { rig.showcase = true; rig.showcasePoint = startPos; rig.showcaseDist = 30f; rig.showcaseOffset = new Vector3(0f, 6f, 0f); }
        }

        void EnsureStartWeapon()
        {
            // If any weapon has a positive count, nothing changes. Otherwise the weapon for the
            // clamped weaponId is given and any hotbar slot already holding it is cleared. The old
            // slot-0 item moves to the first empty slot from index 1, or is dropped from the
            // hotbar if none is free, and the weapon takes slot 0. For example, [5,7,0,…] becomes
            // [w,7,5,…].
            foreach (KeyValuePair<byte, int> kv in inv) if (ArivItems.IsWeapon(kv.Key) && kv.Value > 0) return;
            byte w = ArivItems.WeaponItem(Mathf.Clamp(weaponId, 0, 18));
            inv[w] = 1; int hi = System.Array.IndexOf(hotbar, w); if (hi >= 0) hotbar[hi] = 0;
            byte old = hotbar[0];
            if (old != 0) { int empty = System.Array.IndexOf(hotbar, (byte)0, 1); if (empty > 0) hotbar[empty] = old; }
            hotbar[0] = w;
        }

        Vector3 FindSpawn()
        {
            // The search walks rings around the generator's spawn centre, with the radius growing
            // by TrailerSize up to 4000. Each ring is sampled at max(1, r/6) evenly spaced angles,
            // so a ring of radius 60 would get 10 samples. The first column found that is not
            // ocean or swamp (or beach when st.v2 is set) and whose height is from 42 to 69 wins.
            // If none is found, the player drops in at height 90.
            Vector2Int c = world.gen.SpawnCenter();
            bool beaches = world.gen.st.v2; // ninguém nasce na praia
            for (int r = 0; r < 4000; r += TrailerSize)
            {
                for (int a = 0; a < Mathf.Max(1, r / 6); a++)
                {
                    float an = (a / (float)Mathf.Max(1, r / 6)) * Mathf.PI * 2f;
                    int x = c.x + Mathf.RoundToInt(Mathf.Cos(an) * r);
                    int z = c.y + Mathf.RoundToInt(Mathf.Sin(an) * r);
                    int h;
                    VoxelGen.Biome bm = world.gen.Column(x, z, out h);
                    if (bm == VoxelGen.Biome.Ocean || bm == VoxelGen.Biome.Swamp) continue;
                    if (bm == VoxelGen.Biome.Beach && beaches) continue;
                    if (h > 41 && h < 70) return new Vector3(x + 0.5f, h + 1.2f, z + 0.5f);
                }
            }
            return new Vector3(c.x + 0.5f, 90, c.y + 0.5f);
        }

        void SpawnPlayer(Vector3 at)
        {
            // The player is parented under root, so destroying root in TearDownWorld also covers
            // it. It is set up as the local human at index 0 with team colour 0, and its TeamRing
            // is hidden.
            var go = new GameObject("BravanixPlayer"); go.transform.SetParent(root, true);
            go.transform.position = at;
            Fighter f = go.AddComponent<Fighter>();
            f.isHuman = true; f.humanIndex = 0; f.isLocal = true;
            f.Init(LoadName(), 0, MatchManager.TeamColors[0], LoadLook(), weaponId, new BravanixBrain(), false, false);
            f.facing = Vector3.forward;
            Transform ring = f.transform.Find("TeamRing"); if (ring != null) ring.gameObject.SetActive(false);
            player = f; fighters.Add(f);
            heldShown = -999; heldOn = null; ApplyStats(true);
            var rig = CameraRig.I;
            if (rig != null)
            {
                // The camera leaves showcase mode, follows only the new player at yaw 0, and snaps
                // into place instead of easing.
                rig.showcase = false; rig.targets.Clear();
                rig.follow = f.transform; rig.followYaw = 0f;
                BeginCamera();
                rig.SnapTo(f.transform.position + Vector3.up * 2f, actionDist);
            }
        }

        /// <summary>Sai do mundo pelo menu, avisando quem abriu o modo.</summary>
        public void Exit() { Leave(true); }

        /// <summary>Sai do mundo: desmonta a cena do modo e devolve os globais ao lobby.</summary>
        void Leave(bool notify)
        {
            // Calling this when not running does nothing. The world is saved and torn down before
            // the network shuts down, and the lobby globals are then restored. onExit fires only
            // when notify is true, which Exit passes.
            if (!running) return;
            TearDownWorld();
            NetShutdown(true);
            running = false; st = St.Menu;
            GameBounds.SetArena(); // limites do lobby de volta
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            Background.I?.SetWorldMode(false);
            if (notify) onExit?.Invoke();
        }

        /// <summary>Salva e destrói o mundo, os mobs, os drops e o jogador, e restaura os globais de câmera e oclusão.</summary>
        void TearDownWorld()
        {
            // The world is saved while it still exists. timeScale is reset because an offline
            // pause may have left it at 0.
            CloseTree();
            if (world != null) SaveWorld();
            Time.timeScale = 1f; paused = showInv = false;
            NetClearWorld();
            ClearMobs(); ClearFauna(); ClearDrops(); ClearWater(); ClearMap(); ClearFirstPerson(); EndCamera();
            if (player != null) Destroy(player.gameObject);
            player = null; fighters.Clear();
            world?.Dispose(); world = null;
            if (root != null) Destroy(root.gameObject); root = null;
            if (highlight != null) Destroy(highlight.gameObject); highlight = null;
            // The occlusion camera vector set in UpdateOcclusion is zeroed here.
            Shader.SetGlobalVector("_OccCam", Vector4.zero);
            if (CameraRig.I != null) { CameraRig.I.follow = null; CameraRig.I.targets.Clear(); }
        }

        void Update()
        {
            // Network polling and menu keys run even without a world. Without a world, only
            // EndCamera runs.
            if (!running) return;
            NetUpdate();
            if (st == St.Menu || st == St.Online) UpdateMenuKeys();
            if (world == null) { EndCamera(); return; }
            Vector3 pp = player != null ? player.transform.position : pendingStart;
            NetWorldCenters();
            world.Update(pp);

            if (st == St.Loading)
            {
                loadT += Time.unscaledDeltaTime;
                // Loading ends when the start column's chunk is loaded and no work is pending, or
                // after 25 unscaled seconds. Unscaled time keeps a frozen timeScale from stalling
                // it. The spawn height is raised to at least 0.2 above the surface.
                if ((world.Loaded(Mathf.FloorToInt(pendingStart.x), Mathf.FloorToInt(pendingStart.z)) && world.Pending == 0) || loadT > 25f)
                {
                    Vector3 sp = pendingStart; sp.y = Mathf.Max(sp.y, world.SurfaceY(sp.x, sp.z) + 0.2f);
                    SpawnPlayer(sp); st = St.Play;
                    Fx.Banner("BRAVANIX", worldName + "  ·  semente " + seed + "  ·  " + VoxelGen.StyleName(seed, genVersion), new Color(0.55f, 1f, 0.6f), 3f);
                }
                return;
            }
            if (player == null) return;

            // Escape closes the skill tree first, then the inventory, and otherwise toggles pause.
            // A pause freezes time only offline.
            if (InputUtil.KeyDown(AVKey.Escape))
            {
                if (showTree) CloseTree();
                else if (showInv) showInv = false;
                else { paused = !paused; Time.timeScale = paused && !NetOn ? 0f : 1f; } // online nunca trava o tempo
            }
            UpdateActionCam();

            // While dead, the countdown uses unscaled time, and mobs keep updating only online.
            if (st == St.Dead)
            {
                deadT -= Time.unscaledDeltaTime;
                if (NetOn) { Vector3 pp0 = player.transform.position; UpdateMobs(Time.deltaTime, pp0); } // online os mobs seguem andando
                if (deadT <= 0f) Respawn();
                return;
            }
            // An offline pause stops everything below this point, while an online pause lets the
            // world keep simulating.
            if (paused && !NetOn) return;
            if (!paused && !showTree && InputUtil.KeyDown(AVKey.I)) showInv = !showInv;
            if (!paused && !showInv && InputUtil.KeyDown(AVKey.K))
            { if (showTree) CloseTree(); else showTree = true; Sfx.Play(Snd.Click, 0.5f, 1.1f, 0f); }

            BravanixBrain.Armed = WeaponReady;
            float dt = Time.deltaTime;
            Vector3 pos = player.transform.position;
            UpdateOcclusion(pos);
            // Block interaction runs only when no UI is open; otherwise the highlight is hidden
            // and only the held model updates.
            if (!UiOpen) UpdateBlocks(dt); else { HideHighlight(); UpdateHeldModel(); }
            UpdateDrops(dt, pos);
            UpdateWater(pos, dt);
            UpdateMobs(dt, pos);
            UpdateFauna(dt, pos);
            UpdateMap(pos, dt);
            // A player who falls below y = -20 is put back 1 block above the surface.
            if (pos.y < -20f) player.Teleport(new Vector3(pos.x, world.SurfaceY(pos.x, pos.z) + 1f, pos.z));
            // The world autosaves every 90 unscaled seconds, and destroyed fighters are pruned.
            saveT += Time.unscaledDeltaTime;
            if (saveT > 90f) { saveT = 0f; SaveWorld(); }
            fighters.RemoveAll(f => f == null);
        }

        /// <summary>Câmera+jogador pro shader dos blocos: oclusão entre a câmera e o jogador.</summary>
        void UpdateOcclusion(Vector3 pp)
        {
            if (cam == null) cam = Camera.main;
            if (cam == null) return;
            // The player point is 1 unit above the feet and is sent with 2.6 in w, alongside the
            // camera position.
            Vector3 cp = cam.transform.position, ph = pp + new Vector3(0f, 1.0f, 0f);
            Shader.SetGlobalVector(OccCamId, new Vector4(cp.x, cp.y, cp.z, 0f));
            Shader.SetGlobalVector(OccPlayerId, new Vector4(ph.x, ph.y, ph.z, 2.6f));
        }

        void OnDied(Fighter victim, Fighter killer)
        {
            // Deaths are ignored while the mode is inactive. A local player death switches to Dead
            // for 4 s and ends any dive. Remote deaths are left to the other side.
            if (!Active || victim == null) return;
            if (victim == player)
            {
                st = St.Dead; deadT = 4f;
                if (diving) ExitDive(); // morrer mergulhando encerra o mergulho
                Fx.Banner("VOCÊ CAIU", "voltando ao ponto de início...", new Color(1f, 0.4f, 0.4f), 3f);
                return;
            }
            if (victim.remoteMob || victim.remotePlayer) return; // morte REMOTA: quem manda nela é o outro lado
            if (victim.isMonster)
            {
                mobs.Remove(victim);
                Vector3 vp = victim.transform.position;
                // Loot goes only to the killer: always offline, and online when the killer is null
                // or the local player. XP, however, goes to anyone within 60 units (3600 = 60²) of
                // the corpse, whoever killed it. The body is destroyed after 2.5 s.
                bool mine = !NetOn || killer == null || killer == player;
                if (!NetOn || player == null || (vp - player.transform.position).sqrMagnitude < 3600f)
                    GainXp(MobXp(victim));
                if (mine) RollMobLoot(vp + Vector3.up * 0.6f); // saque só para quem matou
                NetMobGone(victim, true, killer);
                Destroy(victim.gameObject, 2.5f);
            }
        }

        void RollMobLoot(Vector3 at)
        {
            // The drops are independent rolls. There is a 40% chance of one of two items (50/50)
            // with a count of 1 or 2, a 25% chance of item 200 with a count of 1 or 2, and an 8%
            // chance of a single item 201.
            if (rng.NextDouble() < 0.40) SpawnDrop(at, rng.NextDouble() < 0.5 ? (byte)11 : (byte)28, 1 + rng.Next(2));
            if (rng.NextDouble() < 0.25) SpawnDrop(at, 200, 1 + rng.Next(2));
            if (rng.NextDouble() < 0.08) SpawnDrop(at, 201, 1);
        }

        void Respawn()
        {
            if (player == null) return;
            // The old fighter is destroyed and replaced at the saved spawn, 0.3 above the current
            // surface, with 2 s of invulnerability.
            Vector3 sp = new Vector3(spawn.x, world.SurfaceY(spawn.x, spawn.z) + 0.3f, spawn.z);
            fighters.Remove(player); Destroy(player.gameObject);
            SpawnPlayer(sp); player.invuln = 2f; st = St.Play; // nasce de novo no ponto inicial
        }

        // ---------------- progressão + inventário + save

        static string ItemName(byte b) { return ArivItems.Name(b); }

        void AddItem(byte b, int n)
        {
            // Zero items and non-positive counts are ignored. A new item takes the first empty
            // hotbar slot, or else the first slot whose item has run out. If every slot is in use,
            // it is kept only in inv.
            if (b == 0 || n <= 0) return;
            int have; inv.TryGetValue(b, out have); inv[b] = have + n;
            if (System.Array.IndexOf(hotbar, b) < 0)
            {
                int idx = System.Array.IndexOf(hotbar, (byte)0);
                if (idx < 0) { for (int i = 0; i < hotbar.Length; i++) if (Count(hotbar[i]) <= 0) { idx = i; break; } }
                if (idx >= 0) hotbar[idx] = b;
            }
            if (player != null) Fx.Text("+" + n + " " + ItemName(b), player.transform.position + Vector3.up * 2.4f, Color.Lerp(ArivItems.ItemColor(b), Color.white, 0.4f), 0.7f, 1.1f);
        }

        /// <summary>
        /// The take is all-or-nothing, and the key is removed at zero so Count returns 0 and
        /// AddItem may reuse its slot.
        /// </summary>
        bool Take(byte b, int n) { int have; if (!inv.TryGetValue(b, out have) || have < n) return false; have -= n; if (have <= 0) inv.Remove(b); else inv[b] = have; return true; }
        int Count(byte b) { int v; return inv.TryGetValue(b, out v) ? v : 0; }
        /// <summary>
        /// The world name is passed through Safe and saved with the .ariv extension inside the
        /// bravanix folder of persistentDataPath.
        /// </summary>
        string FilePath(string name) { return Path.Combine(Dir, Safe(name) + ".ariv"); }
    }
}
