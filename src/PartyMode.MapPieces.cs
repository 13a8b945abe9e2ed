/*
 * Lights the party board every frame and manages the board's map pieces: the monsters, obstacles,
 * trap lane, chests, portals, merchant, star and lighthouse beam. ApplyPartyLight layers the map's
 * weather code over the theme's light rig, then sets the sun, the trilight ambient and the fog.
 * The name properties turn boardTheme into a hazard label, and any theme they don't list gets the
 * default. ClearMapPieces drops every reference, MapReserveSpots keeps ground free around lairs,
 * obstacles and the sweep start, and BuildMapPieces creates all pieces from mapDef, mapBrs and
 * spaces. BuildMapPieces ends by calling MapResetState, which also restores per-round state on its
 * own.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The party board's map pieces: lighting and fog per theme, the hazard names,
    /// and the monsters, gates, bridges, trap lane, chests, portals, merchant and
    /// star that sit on the board.
    /// </summary>
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>every frame: re-point the sun, retint the sky, set the fog.
        /// The theme's rig with the map's weather mood on top.</summary>
        void ApplyPartyLight()
        {
            // L is the theme's rig; every colour and intensity below starts from it.
            var L = LightOf(boardTheme);
            float dt = Time.unscaledDeltaTime;
            // wwn stays 0 whenever no game is running or the state is Welcome. Code 0 falls
            // through every ternary below to dim 1 and a white mood, so the rig shows untinted.
            int wwn = gameOn && st != PSt.Welcome ? mapWeather : 0;   // weather only while a game is on
            // For example, code 3 gives the sun 0.8 of the rig's intensity, and the ambient gets
            // 0.8 × 0.98 = 0.784 before any flash.
            float mapDim = wwn == 5 ? 0.92f : wwn == 3 ? 0.8f : wwn == 2 ? 0.96f : 1f;    // the MAP's weather, not the rig's
            var mapMood = wwn == 5 ? Hex("e8f4ff") : wwn == 3 ? Hex("c8d4ff") : wwn == 2 ? Hex("fff0c0") : Color.white;
            // stormy weather: random lightning flashes
            if (wwn == 3)
            {
                // The countdown runs on unscaled time. Each time it hits zero it rearms to a
                // random 2.5–6 s and fires a flash of strength 0.5–1.
                partyFlashT -= dt;
                if (partyFlashT <= 0f)
                {
                    partyFlashT = UnityEngine.Random.Range(2.5f, 6f);
                    PartyFlash(UnityEngine.Random.Range(0.5f, 1f));
                }
            }
            // The decay runs every frame whatever the weather, so a flash always fades. At 3.5 per
            // second, a full flash of 1 is gone in about 0.29 s.
            partyFlash = Mathf.MoveTowards(partyFlash, 0f, dt * 3.5f);
            float flash = partyFlash;
            var sun = RenderSettings.sun;
            if (sun != null)
            {
                // At full flash the sun is pulled halfway toward white, and its intensity gains up
                // to 0.9.
                sun.color = Color.Lerp(L.sun * mapMood, Color.white, flash * 0.5f);
                sun.intensity = L.sunI * mapDim + flash * 0.9f;
                sun.shadowStrength = 0.62f;
                // The shadow mode is assigned only when it differs.
                if (sun.shadows != LightShadows.Soft) sun.shadows = LightShadows.Soft;
                var want = Quaternion.Euler(L.elev, L.yaw, 0f);
                // The sun is re-aimed only when it is more than 0.01° off the rig's elevation and
                // yaw.
                if (Quaternion.Angle(sun.transform.rotation, want) > 0.01f) sun.transform.rotation = want;
            }
            // Trilight — the three-point ambient: a lit SKY, a plainer EQUATOR and a
            // GROUND term, so shadowed sides are never black.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            // With dim 1 and no flash the ambient scale is 0.98. A full flash lifts it to 1.33.
            float amb = mapDim * 0.98f + flash * 0.35f;
            RenderSettings.ambientSkyColor = L.sky * mapMood * amb;
            RenderSettings.ambientEquatorColor = L.eq * mapMood * amb;
            // The ground term is scaled but not tinted by the weather mood, unlike sky and
            // equator.
            RenderSettings.ambientGroundColor = L.ground * amb;
            // This global shader float is forced to 0 on every frame the party board is lit.
            Shader.SetGlobalFloat("_DrazzygNight", 0f);
            // fog is thin atmosphere only — the board and the arena stay crisp
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            // The fog colour sits halfway between the rig's fog and its mood-tinted fog. It is
            // darkened by up to 8%; at dim 0.8 the factor is lerp(1, 0.92, 0.2) = 0.984.
            RenderSettings.fogColor = Color.Lerp(L.fog, L.fog * mapMood, 0.5f) * Mathf.Lerp(1f, 0.92f, 1f - mapDim);
            // cd falls back to 30 when there is no camera rig.
            var rig = CameraRig.I; float cd = rig != null ? rig.followDist : 30f;
            // minigames get a fixed fog band; the board's fog starts past the camera
            bool boardO = st == PSt.MgIntro || st == PSt.MgCount || st == PSt.MgPlay || st == PSt.MgResults;
            // On the board, fog starts at least 70 and at least 30 past the camera. With cd 30 it
            // starts at 70; with cd 50 it starts at 80.
            float fs = boardO ? 60f : Mathf.Max(70f, cd + 30f);
            // The board fog band is 240 deep, or 170 under weather codes 5 and 3. With cd 30 that
            // ends fog at 310 or 240.
            float fe = boardO ? 170f : fs + (wwn == 5 || wwn == 3 ? 170f : 240f);
            RenderSettings.fogStartDistance = fs; RenderSettings.fogEndDistance = fe;
        }

        // ---- each theme's names for its hazards ----

        string CurrentName
        {
            get
            {
                // Theme 0 and any number outside 1–5 take the default label.
                switch (boardTheme)
                {
                    case 1: return "Corrente de Vento";
                    case 2: return "Gelo Escorregadio";
                    case 3: return "Puxão da Fenda";
                    case 4: return "Maré";
                    case 5: return "Gêiser";
                    default: return "Correnteza";
                }
            }
        }

        string SweepName
        {
            get
            {
                switch (boardTheme)
                {
                    case 1: return "Rajada de Vento";
                    case 2: return "Avalanche";
                    case 3: return "Onda do Vazio";
                    case 4: return "Onda Gigante";
                    case 5: return "Torrente de Lava";
                    default: return "Tronco Rolando";
                }
            }
        }

        string TollName
        {
            get
            {
                // Only themes 2, 4 and 5 have their own toll name; every other theme shares the
                // default.
                switch (boardTheme)
                {
                    case 2: return "Troll das Neves";
                    case 4: return "Troll do Cais";
                    case 5: return "Troll de Basalto";
                    default: return "Troll da Ponte";
                }
            }
        }

        string GateName
        {
            get
            {
                switch (boardTheme)
                {
                    case 1: return "Portão das Nuvens";
                    case 2: return "Portão da Cripta";
                    case 3: return "Selo do Vazio";
                    case 4: return "Ponte Levadiça";
                    case 5: return "Portão de Obsidiana";
                    default: return "Arco das Vinhas";
                }
            }
        }

        string BridgeName
        {
            get
            {
                // Theme 4 has no case here and gets the default bridge name.
                switch (boardTheme)
                {
                    case 1: return "Ponte de Luz";
                    case 2: return "Ponte de Gelo";
                    case 3: return "Ponte Rachada";
                    case 5: return "Ponte de Basalto";
                    default: return "Ponte de Cipó";
                }
            }
        }

        // ---- map pieces: forget, reserve, build, reset ----

        void ClearMapPieces()
        {
            // This only empties collections and nulls references; nothing here destroys the built
            // objects.
            mapMons.Clear();
            mapObs.Clear();
            sweepLane.Clear();
            sweepWarn.Clear();
            chestT.Clear();
            chestEmpty.Clear();
            chestAnim.Clear();
            portalT.Clear();
            mapLeaps.Clear();
            sweepT = null;
            merchantT = null;
            starT = null;
            lighthouseBeam = null;
            merchantModel = null;
            // -1 means neither the merchant nor the star stands on a space until MapResetState
            // places them.
            merchantAt = -1;
            starAt = -1;
            mapWeather = 0;
            sweepState = 0;
            // The beacons array keeps its length; only its slots are emptied.
            for (int i = 0; i < beacons.Length; i++) beacons[i] = null;
            hereMark = null;
            beaconFrom = -1;
            beaconSteps = -1;
            hereColor = Color.clear;
        }

        /// <summary>keeps the ground free around lairs, obstacles and the trap lane's start</summary>
        void MapReserveSpots()
        {
            // Lairs are Vector2s whose y is the world z, the same reading BuildMapPieces uses.
            // Kind 6 lairs keep a radius of 6 instead of 3.5.
            foreach (var m in mapDef.mons) Keep(m.lair.x, m.lair.y, m.kind == 6 ? 6f : 3.5f);
            foreach (var br in mapBrs)
                if (br.obst != 0) Keep(br.obstPos.x, br.obstPos.z, br.obst == 3 ? 3.4f : 2.6f);
            if (mapDef.sweep != null) Keep(mapDef.sweep.a.x, mapDef.sweep.a.y, 3f);
        }

        /// <summary>is the segment i→j spanned by a collapsing bridge?</summary>
        bool IsObBridgeSeg(int i, int j)
        {
            // A linear scan over all branches. The match is directional, so a query for first→fork
            // returns false.
            for (int k = 0; k < mapBrs.Count; k++)
                if (mapBrs[k].obst == 2 && mapBrs[k].fork == i && mapBrs[k].first == j) return true;
            return false;
        }

        void BuildMapPieces(System.Random r)
        {
            // Beacons are built before everything else on each build.
            BuildBeacons();
            for (int i = 0; i < mapDef.mons.Length; i++)
            {
                var def = mapDef.mons[i];
                // Each monster's phase is offset by 1.7 per index.
                var mon = new MapMon { kind = def.kind, def = def, phase = i * 1.7f };
                // Lairs on dry land sit at ground height; any lair off land or in water sits at
                // -0.6.
                float y = IsLand(def.lair.x, def.lair.y) && WaterAt(def.lair.x, def.lair.y) < 0 ? GroundAt(def.lair.x, def.lair.y) : -0.6f;
                mon.home = new Vector3(def.lair.x, y, def.lair.y);
                BuildMonster(mon);
                // Starting at 1 leaves space 0 out of every territory.
                for (int s = 1; s < spaces.Count; s++)
                {   // its territory: the plain spaces within the lair's radius
                    var sp = spaces[s];
                    // Spaces with a next1 link, join spaces and types 10 and 8 never count as
                    // territory.
                    if (sp.next1 >= 0 || IsJoin(s) || sp.type == 10 || sp.type == 8) continue;
                    float dx = sp.pos.x - def.lair.x, dz = sp.pos.z - def.lair.y;
                    // The squared distance is compared with the squared radius. For r = 5, a space
                    // 4.9 away is in and one 5 away is out.
                    if (dx * dx + dz * dz < def.r * def.r) mon.terr.Add(s);
                }
                // Each monster gets five claw-mark visuals, all built hidden.
                for (int k = 0; k < 5; k++) mon.markVis.Add(BuildClawMark());
                mapMons.Add(mon);
            }
            for (int i = 0; i < mapBrs.Count; i++)
            {
                var br = mapBrs[i];
                if (br.obst == 0) continue;
                var ob = new MapOb { br = i, kind = br.obst };
                // Obstacle 1 builds a gate and 2 a rope bridge. Every other nonzero value builds a
                // troll.
                if (br.obst == 1) BuildGate(ob, br);
                else if (br.obst == 2) BuildRopeBridge(ob, br);
                else BuildTroll(ob, br);
                mapObs.Add(ob);
            }
            if (mapDef.sweep != null)
            {   // the trap lane: every space close to the sweep's line
                var from = mapDef.sweep.a; var to = mapDef.sweep.b;
                // Ends off land sit at height 0.
                sweepA = new Vector3(from.x, IsLand(from.x, from.y) ? GroundAt(from.x, from.y) : 0f, from.y);
                sweepB = new Vector3(to.x, IsLand(to.x, to.y) ? GroundAt(to.x, to.y) : 0f, to.y);
                for (int s = 1; s < spaces.Count; s++)
                {
                    var p = spaces[s].pos;
                    // Unlike territory, the lane accepts forks and portals too: any space within
                    // 2.8 of the segment, skipping only space 0.
                    if (SegDist(p.x, p.z, from, to, out _) < 2.8f) sweepLane.Add(s);
                }
                sweepT = BuildSweeper();
                // One hidden stripe set is built per lane space, in the lane's order.
                foreach (int s in sweepLane) sweepWarn.Add(BuildWarnStripes(spaces[s].pos));
            }
            for (int s = 0; s < spaces.Count; s++)
            {
                if (spaces[s].type == 9)
                {
                    // The chest and its empty flag are keyed by space index, and MapResetState
                    // uses those keys to reset every chest.
                    chestT[s] = BuildChest(spaces[s].pos + Vector3.up * TileTop);
                    chestEmpty[s] = 0;
                }
                else if (spaces[s].type == 10) portalT.Add(BuildPortalRing(s));
            }
            merchantT = BuildMerchant(r);
            starT = BuildStar();
            // A lighthouse at exactly the origin counts as none.
            if (mapLighthouse != Vector3.zero)
            {   // the lighthouse's double beam
                lighthouseBeam = VoxelFactory.Pivot(boardRoot, mapLighthouse, "LuzDoFarol");
                var beam = new Color(1f, 0.95f, 0.7f);
                // Two 18-long bars centred at ±9 on z form one 36-unit beam through the pivot.
                VoxelFactory.Cube(lighthouseBeam, new Vector3(0f, 0f, 9f), new Vector3(1.2f, 0.9f, 18f), beam, true, false, false, "v");
                VoxelFactory.Cube(lighthouseBeam, new Vector3(0f, 0f, -9f), new Vector3(1.2f, 0.9f, 18f), beam, true, false, false, "v");
            }
            // Fresh pieces start in the same state that a restart restores.
            MapResetState();
        }

        void MapResetState()
        {
            foreach (var m in mapMons) { m.marks.Clear(); m.atkT = -1f; }
            foreach (var ob in mapObs)
            {
                ob.state = 0;
                ob.timer = 0;
                // Each obstacle restarts at state 0 with a toll of 4 and has its visual reset.
                ob.animT = 99f;
                ob.toll = 4;
                SetObVisual(ob, true);
            }
            sweepState = 0;
            sweepAnim = 99f;
            // Copying the keys first lets the loop write to the dictionaries while iterating.
            // chestAnim gains an entry for any chest key it lacks.
            foreach (int k in new List<int>(chestEmpty.Keys)) { chestEmpty[k] = 0; chestAnim[k] = 99f; }
            mapWeather = 0;
            mapLeaps.Clear();
            // The merchant and the star return to the main-loop spaces nearest two fixed board
            // points on every reset.
            merchantAt = MainSpaceNear(new Vector2(0f, -40f));
            starAt = MainSpaceNear(new Vector2(20f, 8f));
            merchantMoveT = 99f;
            mapCamUntil = 0f;
            // Marks are refreshed after the monsters' marks were cleared above.
            RefreshMarks();
        }

        /// <summary>the main-loop space nearest a point (no forks, no portals); 1 if none</summary>
        int MainSpaceNear(Vector2 at)
        {
            // If no space qualifies, 1 is returned.
            int best = 1; float bestD = 1e9f;
            // The scan stops at mainCount or at the end of spaces, whichever comes first.
            for (int s = 1; s < mainCount && s < spaces.Count; s++)
            {
                var p = spaces[s].pos;
                float dx = p.x - at.x, dz = p.z - at.y;
                float d = dx * dx + dz * dz;
                // The strict < keeps the lower index on a tie.
                if (d < bestD && spaces[s].next1 < 0 && spaces[s].type != 10) { bestD = d; best = s; }
            }
            return best;
        }

        static GameObject Cb(Transform t, Vector3 p, Vector3 s, Color c, bool glow = false)
        {
            // The third flag is true only for non-glowing cubes over 0.02 in volume. A 0.2 cube
            // (0.008) gets false; a 0.5 cube (0.125) gets true.
            return VoxelFactory.Cube(t, p, s, c, glow, false, !glow && s.x * s.y * s.z > 0.02f, "v");
        }

        // --- per-map helpers: mark, warning, chest, portal, merchant, star ---

        /// <summary>the monsters' claw marks — narrow red-hot slashes in a red square</summary>
        Transform BuildClawMark()
        {
            var t = VoxelFactory.Pivot(boardRoot, Vector3.zero, "Garras");
            var red = Hex("ff3a3a");
            // Three slashes 0.32 apart, each turned 25°.
            for (int r = 0; r < 3; r++) Cb(t, new Vector3(-0.32f + r * 0.32f, 0.02f, 0), new Vector3(0.12f, 0.04f, 1.2f), red, true).transform.localRotation = Quaternion.Euler(0, 25, 0);
            // Four bars, each 1.12 out and turned a further 90°, frame the slashes in a square.
            for (int r = 0; r < 4; r++) Cb(t, Quaternion.Euler(0, r * 90, 0) * new Vector3(0, 0.01f, 1.12f), new Vector3(2.1f, 0.03f, 0.1f), Hex("ff6a5a"), true).transform.localRotation = Quaternion.Euler(0, r * 90, 0);
            // Built hidden.
            t.gameObject.SetActive(false);
            return t;
        }

        Transform BuildWarnStripes(Vector3 at)
        {
            var t = VoxelFactory.Pivot(boardRoot, at + Vector3.up * 0.45f, "Aviso");
            // Four stripes from -0.75 to 0.75, alternating the two colours and turned 35°.
            for (int r = 0; r < 4; r++) Cb(t, new Vector3(-0.75f + r * 0.5f, 0, 0), new Vector3(0.18f, 0.04f, 2.1f), r % 2 == 0 ? Hex("ffb020") : Hex("2a2020"), true).transform.localRotation = Quaternion.Euler(0, 35, 0);
            t.gameObject.SetActive(false);
            return t;
        }

        /// <summary>the treasure chest on a space's top face</summary>
        Transform BuildChest(Vector3 at)
        {
            // The chest is offset 0.55 on x and z from the given point.
            var t = VoxelFactory.Pivot(boardRoot, at + new Vector3(0.55f, 0f, 0.55f), "Bau");
            var wood = Hex("8a5a32"); var brass = Hex("e8c060");
            Cb(t, new Vector3(0, 0.22f, 0), new Vector3(0.8f, 0.44f, 0.56f), wood);
            Cb(t, new Vector3(0, 0.22f, 0), new Vector3(0.84f, 0.08f, 0.6f), brass);
            Cb(t, new Vector3(-0.38f, 0.22f, 0), new Vector3(0.08f, 0.46f, 0.6f), brass);
            Cb(t, new Vector3(0.38f, 0.22f, 0), new Vector3(0.08f, 0.46f, 0.6f), brass);
            // The lid pivot sits on the back top edge, and its cubes are shifted back by 0.28, so
            // turning this pivot swings the lid about that edge.
            var lid = VoxelFactory.Pivot(t, new Vector3(0, 0.44f, 0.28f), "Tampa");
            Cb(lid, new Vector3(0, 0.1f, -0.28f), new Vector3(0.82f, 0.2f, 0.58f), Shade(wood, 1.1f));
            Cb(lid, new Vector3(0, 0.1f, -0.57f), new Vector3(0.2f, 0.22f, 0.06f), brass);
            Cb(t, new Vector3(0, 0.46f, 0), new Vector3(0.6f, 0.06f, 0.36f), Hex("fff0a0"), true).name = "Brilho";
            t.localRotation = Quaternion.Euler(0, 200, 0);
            return t;
        }

        /// <summary>the purple/pink ring on a portal space</summary>
        Transform BuildPortalRing(int s)
        {
            var t = VoxelFactory.Pivot(boardRoot, spaces[s].pos + Vector3.up * (TileTop + 1.3f), "Portal");
            // peer counts earlier portal spaces whose twin has a lower index. With twins 3↔7 and
            // 12↔15, spaces 3 and 7 get 0 and spaces 12 and 15 get 1, so each pair shares a colour
            // and pairs alternate.
            int peer = 0; for (int i = 0; i < s; i++) if (spaces[i].type == 10 && portalTwin[i] < i) peer++;
            var c = peer % 2 == 0 ? Hex("8a7aff") : Hex("ff7ad8");   // a portal pair: one colour
            for (int k = 0; k < 14; k++)
            {
                // Fourteen cubes on a circle of radius 1.05, with every second one lightened
                // halfway to white.
                float a = k / 14f * Mathf.PI * 2f;
                Cb(t, new Vector3(Mathf.Cos(a) * 1.05f, Mathf.Sin(a) * 1.05f, 0), new Vector3(0.24f, 0.24f, 0.24f), k % 2 == 0 ? c : Color.Lerp(c, Color.white, 0.5f), true).transform.localRotation = Quaternion.Euler(0, 0, a * Mathf.Rad2Deg);
            }
            // A thin core disc fills the ring, darkened by 35%.
            Cb(t, Vector3.zero, new Vector3(1.5f, 1.5f, 0.04f), Color.Lerp(c, Color.black, 0.35f), true).name = "Miolo";
            return t;
        }

        /// <summary>the big gold star: a yellow block cross with a beam</summary>
        Transform BuildStar()
        {
            var t = VoxelFactory.Pivot(boardRoot, Vector3.zero, "EstrelaErrante");
            var gold = Hex("ffd23f");
            // Only the cross sits under this spin pivot; the beam below hangs from t.
            var spin = VoxelFactory.Pivot(t, Vector3.zero, "Giro");
            Cb(spin, Vector3.zero, new Vector3(0.36f, 1.3f, 0.2f), gold, true);
            Cb(spin, Vector3.zero, new Vector3(1.3f, 0.36f, 0.2f), gold, true);
            Cb(spin, Vector3.zero, new Vector3(0.8f, 0.8f, 0.24f), Hex("fff0a0"), true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            // A thin 3-tall beam centred 1.6 below the star.
            Cb(t, new Vector3(0, -1.6f, 0), new Vector3(0.06f, 3f, 0.06f), new Color(1f, 0.92f, 0.5f), true);
            return t;
        }

        /// <summary>a travelling bazaar cart: a teal man pushing a barrow of gifts</summary>
        Transform BuildMerchant(System.Random r)
        {
            var t = VoxelFactory.Pivot(boardRoot, Vector3.zero, "MercadorAndarilho");
            var man = VoxelFactory.Pivot(t, new Vector3(-0.55f, 0, 0.2f), "Corpo");
            // The look is drawn from r, and the built character is also stored in merchantModel.
            var lk = CharacterLook.RandomAny(r); man.localScale = Vector3.one * 0.85f;
            merchantModel = VoxelFactory.BuildCharacter(man, lk, Hex("2ac8b8"));
            var cart = VoxelFactory.Pivot(t, new Vector3(0.55f, 0, 0), "Carrinho");
            var wood = Hex("8a5a32");
            Cb(cart, new Vector3(0, 0.55f, 0), new Vector3(0.9f, 0.4f, 1.2f), wood);
            Cb(cart, new Vector3(0.48f, 0.35f, 0.35f), new Vector3(0.1f, 0.5f, 0.5f), Hex("3a2a1a"));
            Cb(cart, new Vector3(-0.48f, 0.35f, 0.35f), new Vector3(0.1f, 0.5f, 0.5f), Hex("3a2a1a"));
            Cb(cart, new Vector3(0, 0.85f, 0.2f), new Vector3(0.5f, StepTime, 0.4f), Hex("d8c098"));
            Cb(cart, new Vector3(0.2f, 0.85f, -0.3f), new Vector3(0.36f, 0.36f, 0.36f), Hex("ffd23f"), true);
            for (int i = 0; i < 2; i++) Cb(cart, new Vector3(i == 0 ? -0.4f : 0.4f, 1.25f, -0.5f), new Vector3(0.06f, 1f, 0.06f), wood);
            // Four alternating strips form the canopy over the cart.
            for (int i = 0; i < 4; i++) Cb(cart, new Vector3(-0.39f + i * 0.26f, 1.78f, 0), new Vector3(0.26f, 0.08f, 1.3f), i % 2 == 0 ? Hex("2ac8b8") : Hex("ffffff"));
            return t;
        }

        // --- obstacle builders, per map ---

        /// <summary>a gate: two wall posts, a lintel and the moving grate</summary>
        void BuildGate(MapOb ob, MapBr b)
        {
            var t = VoxelFactory.Pivot(boardRoot, b.obstPos, "Portao");
            // The gate faces its branch's obstacle yaw.
            t.rotation = Quaternion.Euler(0, b.obstYaw, 0);
            Color stone, glow;            // each map's gate is its own
            switch (boardTheme)
            {
                case 1: stone = Hex("f6f0e4"); glow = Hex("bfe8ff"); break;      // cloud gate
                case 2: stone = Hex("6a7a8c"); glow = Hex("3a4654"); break;      // crypt gate
                case 3: stone = Hex("2e2240"); glow = Hex("c06aff"); break;      // the void seal
                case 4: stone = Hex("6a4224"); glow = Hex("8a5a32"); break;      // the port's drawbridge posts
                case 5: stone = Hex("1e181c"); glow = Hex("ff8a3a"); break;      // the obsidian gate
                default: stone = Hex("f4eee2"); glow = Hex("4aa83a"); break;     // the vine arch
            }
            // s takes -1 then +1, so the posts stand at x ±1.45.
            for (int s = -1; s <= 1; s += 2)
            {
                Cb(t, new Vector3(1.45f * s, 0.2f, 0), new Vector3(0.7f, 0.4f, 0.7f), Shade(stone, 0.9f));
                Cb(t, new Vector3(1.45f * s, 1.7f, 0), new Vector3(0.44f, 3.2f, 0.44f), stone);
                Cb(t, new Vector3(1.45f * s, 3.4f, 0), new Vector3(0.6f, 0.24f, 0.6f), boardTheme == 0 ? Hex("e8c060") : Shade(stone, 1.1f));
                Cb(t, new Vector3(1.45f * s, 3.7f, 0), new Vector3(0.28f, 0.28f, 0.28f), boardTheme == 3 ? Hex("e0a0ff") : boardTheme == 5 ? Hex("ffb030") : Hex("bff4ff"), true);
            }
            Cb(t, new Vector3(0, 3.55f, 0), new Vector3(3.4f, StepTime, 0.36f), stone);
            // Only the grate goes under this moving pivot; the posts and lintel stay on t.
            ob.moving = VoxelFactory.Pivot(t, Vector3.zero, "Grade");
            // Theme 4 hangs planks and chains instead of bars.
            if (boardTheme == 4)
            {   // the drawbridge: riveted planks on iron chains
                Cb(ob.moving, new Vector3(0f, 0.05f, 1.2f), new Vector3(2.4f, 0.14f, 2.4f), Hex("9a6a3e"));
                for (int i = 0; i < 5; i++) Cb(ob.moving, new Vector3(0f, 0.14f, 0.2f + i * 0.5f), new Vector3(2.44f, 0.04f, 0.08f), Hex("5a3a20"));
                Cb(ob.moving, new Vector3(-1.1f, 0.6f, 2.2f), new Vector3(0.06f, 1f, 0.06f), Hex("4a4a4a"));
                Cb(ob.moving, new Vector3(1.1f, 0.6f, 2.2f), new Vector3(0.06f, 1f, 0.06f), Hex("4a4a4a"));
            }
            else
            {
                // bars spanning the doorway; the vine arch grows flowered stalks instead
                bool hollow = boardTheme == 1 || boardTheme == 3 || boardTheme == 5;
                for (int i = 0; i < 6; i++)
                {
                    float bx = -1.05f + i * TileTop;
                    if (boardTheme == 0)
                    {   // vines: a stalk of stacked segments with a flower
                        for (int j = 0; j < 5; j++) Cb(ob.moving, new Vector3(bx + Mathf.Sin(j + i) * 0.08f, 0.4f + j * 0.62f, 0), new Vector3(0.22f, 0.5f, 0.22f), j % 2 == 0 ? glow : Hex("5ab83a"));
                        Cb(ob.moving, new Vector3(bx, 1.9f + (i % 3) * 0.4f, 0.12f), new Vector3(0.18f, 0.18f, 0.18f), Hex("ff9ad8"), true);
                    }
                    else Cb(ob.moving, new Vector3(bx, 1.65f, 0), new Vector3(0.12f, 3.1f, 0.12f), glow, hollow);
                }
                // Non-vine gates add three crossbars 1 apart.
                if (boardTheme != 0) for (int j = 0; j < 3; j++) Cb(ob.moving, new Vector3(0, 0.7f + j * 1f, 0), new Vector3(2.4f, 0.1f, 0.1f), glow, hollow);
            }
            ob.t = t;
        }

        /// <summary>a bridge of planks from the fork to its branch's first space,
        /// with two posts at each end</summary>
        void BuildRopeBridge(MapOb ob, MapBr b)
        {
            var fork = spaces[b.fork].pos; var first = spaces[b.first].pos;
            var t = VoxelFactory.Pivot(boardRoot, Vector3.zero, "PonteQueDesaba");
            var seg = first - fork;
            var flatSeg = new Vector3(seg.x, 0f, seg.z);
            float span = flatSeg.magnitude;
            // The Max guard keeps the division finite when both spaces share an x and z.
            var axis = flatSeg / Mathf.Max(0.01f, span);           // runs fork→first, level
            var rot = Quaternion.LookRotation(axis);
            // The planks cover the span minus 1.1 at each end, and there are never fewer than 3.
            int n = Mathf.Max(3, Mathf.RoundToInt((span - 2.2f) / TileTop));  // planks fill the gap between both spaces
            ob.planks = new Transform[n]; ob.plankHome = new Vector3[n];
            var wood = boardTheme == 1 ? Hex("dff2ff") : boardTheme == 2 ? Hex("bfe8ff") : boardTheme == 3 ? Hex("3a2c48") : boardTheme == 5 ? Hex("4a4040") : Hex("9a6a3e");
            var rope = boardTheme == 1 ? Hex("ffe9a0") : boardTheme == 3 ? Hex("c06aff") : boardTheme == 5 ? Hex("ff8a3a") : Hex("7f5530");
            bool glow = boardTheme == 1;   // the light bridge glows
            for (int k = 0; k < n; k++)
            {
                // Planks are centred in equal slices of the covered length. With span 10 and n =
                // 4, plank 0 sits at 1.1 + 7.8 × 0.125 = 2.075.
                float along = 1.1f + (span - 2.2f) * (k + 0.5f) / n;
                // Height runs linearly between the two spaces, plus 0.06, minus a sag that peaks
                // at 0.25 midway, where along/span = 0.5.
                var p = fork + axis * along; p.y = Mathf.Lerp(fork.y, first.y, along / span) + 0.06f - Mathf.Sin(along / span * Mathf.PI) * 0.25f;  // a slight sag in the middle
                var plank = VoxelFactory.Pivot(t, p, "Tabua");
                plank.rotation = rot;
                Cb(plank, Vector3.zero, new Vector3(1.5f, 0.12f, 0.36f), (k % 2 == 0) ? wood : Shade(wood, 0.85f), glow);
                if (k % 3 == 1) Cb(plank, new Vector3(0, 0.07f, 0), new Vector3(1.2f, 0.03f, 0.06f), rope, boardTheme != 0);
                // plankHome keeps each plank's built position.
                ob.planks[k] = plank; ob.plankHome[k] = p;
            }
            for (int side = 0; side < 2; side++) for (int s = -1; s <= 1; s += 2)
                {   // two posts a side, at both ends
                    // Posts stand 0.95 in from each end and 0.85 to each side along the level
                    // perpendicular (axis.z, 0, -axis.x).
                    var at = (side == 0 ? fork + axis * 0.95f : first - axis * 0.95f) + new Vector3(axis.z, 0, -axis.x) * (0.85f * s);
                    Cb(t, at + Vector3.up * 0.55f, new Vector3(0.2f, 1.1f, 0.2f), (boardTheme == 3 ? Hex("2a1e40") : Hex("6a4428")));
                    Cb(t, at + Vector3.up * 1.15f, new Vector3(0.26f, 0.2f, 0.26f), rope, true);
                }
            ob.t = t;
        }
    }
}
