/*
 * Generates the survivors-mode map and draws two menu helpers (the build summary row and the
 * character-select camera reset). BuildMap sets the order: it seeds the shared random stream mr,
 * places the altar, then BuildTerrain fills a float height raster (tTmp) from layered Perlin noise
 * and placed features. That raster is quantized into half-metre steps (tH), ramps are carved, and
 * a flood fill marks the walkable region (tReg). Later builders push boxes into the shared boxes
 * and detail lists, which are meshed in chunks and then set to null. Every R and Jit call draws
 * from mr, so adding or reordering calls shifts everything generated after it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Lays out one centred row of 46-wide slots on a 52 stride: the chosen weapon, the extra
        /// weapons, then runes and crystals, each group after a 22-unit separator gap. The width
        /// drops the trailing 6-unit gap. Example: 2 extra weapons, 1 rune and no crystals gives
        /// n=3, a=1, c=0, so totalW = 4*52 - 6 + 22 = 224 and the row starts at W/2 - 112.
        /// </summary>
        void DrawBuildSummary(float y)
        {
            int n = 1 + weapons.Count, a = runes.Count, c = crystalSlots.Count;
            float totalW = (n + a + c) * 52f - 6f + (a > 0 ? 22 : 0) + (c > 0 ? 22 : 0);
            float sx = Gui.W / 2f - totalW / 2;
            // The first slot always shows the chosen weapon at classLv, ahead of the weapons list.
            Slot(new Rect(sx, y, 46, 46), WeaponRegistry.NameOf(chosenWeapon), classLv, WeaponMaxLv, Gui.Accent, WeaponIcon(chosenWeapon));
            sx += 52;
            foreach (SWeapon w in weapons)
            {
                Slot(new Rect(sx, y, 46, 46), WeaponNames[(int)w.kind], w.lv, WeaponMaxLv, WeaponColors[(int)w.kind], AutoIcon(w.kind));
                sx += 52;
            }
            if (a > 0)
            {
                // The 16 + 6 advance matches the 22 reserved per group in totalW, so the row stays
                // centred. The divider line sits inside that gap.
                sx += 16;
                Gui.Rect(new Rect(sx - 11, y + 8, 1, 30), new Color(1f, 1f, 1f, 0.2f));
                sx += 6;
                foreach (RuneSlot rsl in runes)
                {
                    Slot(new Rect(sx, y, 46, 46), RuneShort((byte)rsl.el), rsl.lv, RuneMax, Elements.Color(rsl.el), null, "rune");
                    sx += 52;
                }
            }
            // Gemas ganham um grupo proprio (separador), como as runas.
            if (c > 0)
            {
                sx += 16;
                Gui.Rect(new Rect(sx - 11, y + 8, 1, 30), new Color(1f, 1f, 1f, 0.2f));
                sx += 6;
                foreach (CrystalSlot cry in crystalSlots)
                {
                    Slot(new Rect(sx, y, 46, 46), CrystalNames[(int)cry.kind], cry.lv, CrystalMax, CrystalColors[(int)cry.kind], CrystalIcon((int)cry.kind));
                    sx += 52;
                }
            }
            int stats = 0;
            // Counts only stats with a level above zero, so the chip strip is skipped when nothing
            // is levelled.
            for (int i = 0; i < StatNames.Length; i++) if (Lv((SStat)i) > 0) stats++;
            if (stats > 0)
            {
                // Each chip gets 31 units, capped at 760, and the strip is centred 10 units below
                // the slot row.
                float cw = Mathf.Min(stats * 31f, 760f);
                DrawPassiveChips(new Rect(Gui.W / 2f - cw / 2, y + 46 + 10, cw, PulseMax));
            }
        }

        // Camera back onto the stance showcase for the character select (charIndex).
        void ResetSelectCamera()
        {
            EndSurvCamera();
            Time.timeScale = 1f;
            // Switches the selection to charIndex only if it is unlocked; otherwise the previous
            // selection stays.
            selChar = IsUnlocked(charIndex) ? charIndex : selChar;
            ApplyMapChoice(selMap);
            CameraRig cr = CameraRig.I;
            // Only runs when a CameraRig instance exists. It drops follow and frames a showcase 14
            // units from the origin, raised by 2.
            if (cr != null) { cr.follow = null; cr.showcase = true; cr.showcasePoint = Vector3.zero; cr.showcaseDist = 14f; cr.showcaseOffset = new Vector3(0f, 2f, 0f); }
        }

        // ---------------- Map (1 m grid) ----------------
        Pal Palette()
        {
            // Chooses ground tones (g0–g2), foliage, trunk, rock, wall and accent colours by phase
            // (0, 1, 3 or any other) and by stageLevel (0, 1 or higher). Branches that skip a
            // field leave the Pal default.
            Pal p = new Pal();
            if (phase == 0)
            {
                if (stageLevel == 0) { p.g0 = H("4a8a3c"); p.g1 = H("578a40"); p.g2 = H("467f34"); p.leaf0 = H("437d32"); p.leaf1 = H("6cab44"); p.accent = H("9be6a0"); }
                else if (stageLevel == 1) { p.g0 = H("8a8630"); p.g1 = H("7e7a30"); p.g2 = H("7c7432"); p.leaf0 = H("d0702a"); p.leaf1 = H("e8a034"); p.accent = H("ffe08a"); }
                else { p.g0 = H("3a4254"); p.g1 = H("463f56"); p.g2 = H("35324a"); p.leaf0 = H("2e4a52"); p.leaf1 = H("35605c"); p.accent = H("c77aff"); }
                // Only stageLevel 2 gets the alternate trunk pair; every other stage shares one.
                p.trunk = stageLevel == 2 ? H("221824") : H("55381c"); p.trunkD = stageLevel == 2 ? H("281e2a") : H("4e3420");
                p.rock = H("8a8f9a"); p.wall = H("7e8494");
            }
            else if (phase == 1)
            {
                if (stageLevel == 0) { p.g0 = H("e0c07a"); p.g1 = H("d6b46c"); p.g2 = H("ead08a"); p.rock = H("c08a50"); }
                else if (stageLevel == 1) { p.g0 = H("d08a5a"); p.g1 = H("c47a4c"); p.g2 = H("dc9a66"); p.rock = H("b9714a"); }
                else { p.g0 = H("e6d6ae"); p.g1 = H("f0dcb0"); p.g2 = H("9696b0"); p.rock = H("cdb38a"); }
                p.trunk = H("9cae6a"); p.trunkD = H("7e9058"); p.leaf0 = H("e85a8a"); p.leaf1 = H("3aa880");
                // Multiplying a Color also scales alpha, so alpha is reset to 1 after darkening
                // rock to 80% for walls.
                p.accent = H("ffe08a"); p.wall = p.rock * 0.8f; p.wall.a = 1f;
            }
            else if (phase == 3)
            {
                if (stageLevel == 0) { p.g0 = H("6aa84a"); p.g1 = H("78b456"); p.g2 = H("78b456"); p.leaf0 = H("3e7a3c"); p.leaf1 = H("519248"); p.accent = H("8ae0ff"); p.rock = H("8a95a6"); }
                else if (stageLevel == 1) { p.g0 = H("80a2be"); p.g1 = H("dde8f4"); p.g2 = H("f0f6ff"); p.leaf0 = H("2c5040"); p.leaf1 = H("38604c"); p.accent = H("6ad0ff"); p.rock = H("7a8494"); }
                else { p.g0 = H("4a6696"); p.g1 = H("bccade"); p.g2 = H("d2dcee"); p.leaf0 = H("22403a"); p.leaf1 = H("2c5a4a"); p.accent = H("b4eaff"); p.rock = H("5a6478"); }
                p.trunk = H("46382a"); p.trunkD = H("372e22"); p.wall = Shade(p.rock, 0.85f);
            }
            else
            {
                if (stageLevel == 0) { p.g0 = H("2c2838"); p.g1 = H("35303f"); p.g2 = H("28242f"); p.accent = H("d8d0e4"); }
                else if (stageLevel == 1) { p.g0 = H("282031"); p.g1 = H("2f2539"); p.g2 = H("221c2a"); p.accent = H("9078d8"); }
                else { p.g0 = H("1e1826"); p.g1 = H("241c2e"); p.g2 = H("191420"); p.accent = H("c070ff"); }
                p.trunk = H("2a2030"); p.trunkD = H("1a1420"); p.leaf0 = H("1e1624"); p.leaf1 = H("2a1e30");
                p.rock = H("3a3346"); p.wall = H("33282e");
            }
            // Runs last so an active bag theme can override any phase colour.
            if (BagTheme >= 0) BagPalette(ref p);
            return p;
        }

        /// <summary>
        /// Forwards hex parsing to VoxelFactory.Hex.
        /// </summary>
        static Color H(string h) { return VoxelFactory.Hex(h); }

        void EnsureMats()
        {
            // sLit and sGlow are created together, so a non-null sLit means both exist and the
            // shader lookup is not repeated.
            if (sLit != null) return;
            Shader l = Resources.Load<Shader>("RennemexVertexLit"), g = Resources.Load<Shader>("RennemexVertexGlow");
            // Falls back to a VoxelFactory material when the shader is not found in Resources.
            sLit = l != null ? new Material(l) : new Material(VoxelFactory.Lit(Color.white));
            sGlow = g != null ? new Material(g) : new Material(VoxelFactory.Unlit(Color.white));
        }
        void Add(Vector3 min, Vector3 max, Color c, bool glow = false, bool solid = false)
        {
            // Alpha is forced to 255, so every box is opaque whatever colour is passed in. solid
            // becomes the box's collide flag.
            Color32 c32 = c; c32.a = 255;
            boxes.Add(new WorldGen.Box { min = min, max = max, col = c32, glow = glow, collide = solid });
        }
        /// <summary>
        /// AddC and AddS convert centre plus size into min/max corners; only AddS marks the box as
        /// colliding.
        /// </summary>
        void AddC(Vector3 center, Vector3 size, Color c, bool glow = false) { Add(center - size * 0.5f, center + size * 0.5f, c, glow, false); }
        void AddS(Vector3 center, Vector3 size, Color c, bool glow = false) { Add(center - size * 0.5f, center + size * 0.5f, c, glow, true); }
        /// <summary>
        /// Scales RGB by one shared factor in [1-a, 1+a], so hue is kept and alpha is 1. With
        /// a=0.06 the factor is 0.94–1.06. It uses one mr draw.
        /// </summary>
        Color Jit(Color c, float a = 0.06f) { float j = 1f + ((float)mr.NextDouble() * 2f - 1f) * a; return new Color(c.r * j, c.g * j, c.b * j, 1f); }
        /// <summary>
        /// Uniform value between a and b from mr. If a &gt; b the range simply runs backwards.
        /// </summary>
        float R(float a, float b) { return Mathf.Lerp(a, b, (float)mr.NextDouble()); }
        // Colisor estatico direto num objeto do mapa.
        void AddCol(Vector3 center, Vector3 size)
        {
            GameObject go = new GameObject("col");
            // Parenting to mapRoot makes the collider go away when the map is rebuilt. The
            // position is then set in world space.
            go.transform.SetParent(mapRoot, false); go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
        }

        bool FreeSpot(Vector3 p, float r)
        {
            // Blockers pack a circle into a Vector4: x in .x, world z in .y, radius in .z. A spot
            // is free only if its radius-r circle overlaps none of them, found by a linear scan.
            for (int i = 0; i < blockers.Count; i++)
            {
                Vector4 b = blockers[i];
                float dx = p.x - b.x, dz = p.z - b.y, rr = b.z + r;
                if (dx * dx + dz * dz < rr * rr) return false;
            }
            return true;
        }
        // Never block the spawn clearing, the altar clearing, the peaks or the ledges.
        bool Reserved(float x, float z, float r)
        {
            float dz0 = z - StartCenter.z;
            // Each test pads the protected radius by r: 22 for the spawn clearing (x is measured
            // from 0, z from StartCenter.z), 17 for the altar, 5 for peaks and 2 for ledges.
            // Example: r=2 with a ledge 3.5 m away gives 4 > 3.5, so the spot is reserved.
            if (x * x + dz0 * dz0 < (22f + r) * (22f + r)) return true;
            if ((x - altarPos.x) * (x - altarPos.x) + (z - altarPos.z) * (z - altarPos.z) < (17f + r) * (17f + r)) return true;
            foreach (Vector3 pk in peakSpots)
                if ((x - pk.x) * (x - pk.x) + (z - pk.z) * (z - pk.z) < (5f + r) * (5f + r)) return true;
            foreach (Vector3 lg in ledgeSpots)
                if ((x - lg.x) * (x - lg.x) + (z - lg.z) * (z - lg.z) < (2f + r) * (2f + r)) return true;
            // Existing blockers count with an extra 3 m margin on top of r.
            return !FreeSpot(new Vector3(x, 0f, z), r + 3f);
        }

        void BuildMap()
        {
            // Map size depends on runShort. GameBounds is kept 1 m inside the map half-width.
            MapHalf = HalfFor(runShort);
            GameBounds.Half = MapHalf - 1f;
            EnsureMats();
            // Destroy is deferred by Unity to the end of the frame, so the old root may briefly
            // coexist with the new one.
            if (mapRoot != null) Destroy(mapRoot.gameObject);
            mapRoot = new GameObject("SurvivorsMap").transform; mapRoot.SetParent(root, false);
            blockers.Clear();
            // The lists are presized; they are the targets of Add and the detail builders until
            // they are nulled at the end.
            boxes = new List<WorldGen.Box>(12000);
            detail = new List<WorldGen.Box>(4000);
            builtSeed = mapSeed;
            builtTheme = BagTheme;
            // The seed mixes mapSeed, phase and stageLevel, so the same three inputs reproduce the
            // same map.
            mr = new System.Random(mapSeed + phase * 97 + stageLevel * 13);
            SurvivorsMapCull mapCull = mapRoot.gameObject.AddComponent<SurvivorsMapCull>();

            // Under bag theme 1 the angle is limited to 0.15π–0.85π, where sin is positive,
            // keeping the altar on the positive-z side.
            float altarAng = BagTheme == 1 ? R(Mathf.PI * 0.15f, Mathf.PI * 0.85f) : R(0, Mathf.PI * 2f);
            // The altar must be placed before BuildTerrain, because FeatureFree and Reserved keep
            // features away from altarPos.
            float altarRad = runShort ? R(130, PlayLim - 30) : R(190, PlayLim - 40);
            // The altar ring is centred 6 m towards negative z.
            altarPos = new Vector3(Mathf.Cos(altarAng) * altarRad, 0f, Mathf.Sin(altarAng) * altarRad - 6f);
            altarFound = false;
            Pal pal = Palette();

            // Order matters: heights must exist before painting, and painting before meshing. Prop
            // builders below read GroundY from the finished raster.
            BuildTerrain();
            PaintTerrain(pal);
            BuildTerrainMeshes(pal, mapCull);
            BuildPoolWater();
            // Only bag theme 1 gets the sea, and it is built before the altar and props.
            if (BagTheme == 1) BuildCopaSea();
            BuildAltar(pal);
            if (BagTheme >= 0) BagGiants(pal);

            // Themes 1 and 4 replace the phase biome entirely. Other bag themes add props on top
            // of the phase biome.
            if (BagTheme == 1) BuildCopacabana(pal);
            else if (BagTheme == 4) BuildKitchen(pal);
            else
            {
                if (phase == 0) BuildForest(pal);
                else if (phase == 1) BuildDesert(pal);
                else if (phase == 3) BuildAlps(pal);
                else BuildWaste(pal);
                if (BagTheme >= 0) BagThemeProps(pal);
            }

            BuildSummits(pal);
            BuildBorder(pal);

            mapBlockers = blockers.Count;         // everything added so far belongs to the map itself
            // Every box added by the builders above is meshed in this call, so any geometry that
            // must be in the scenery mesh has to be added before this line.
            GameObject cen = WorldGen.BuildBoxMeshChunked(mapRoot, "Cenario", boxes, sLit, sGlow, false, 40f, false);
            mapCull.AddAll(cen, PropRange, true);
            ResetCorruption();
            // Only phase 2 gets crystals, cracks, the void sky and the corruption director.
            if (phase == 2)
            {
                BuildCrystalMeshes(mapCull);
                BuildCorruptCracks(mapCull);
                BuildVoidSky();
                mapRoot.gameObject.AddComponent<SurvivorsCorruptDirector>();
            }
            // Details use their own random stream so they never shift the rest of the map.
            var preDetailMr = mr;
            mr = new System.Random(mapSeed * 7 + phase * 31 + stageLevel * 5 + 3);
            BuildDetails(pal);
            mr = preDetailMr;
            // The boxes field points at detail only during this call and is then restored to the
            // main list.
            if (detail.Count > 0)
            {
                List<WorldGen.Box> mainBoxes = boxes;
                boxes = detail;
                GameObject detailGo = WorldGen.BuildBoxMeshChunked(mapRoot, "Detalhes", boxes, sLit, sGlow, false, 40f, false);
                boxes = mainBoxes;
                // Details are culled at DistanceCull.Foliage range, while the main scenery uses
                // PropRange.
                mapCull.AddAll(detailGo, DistanceCull.Foliage, false);
            }
            // After this any Add call would hit a null list, so box builders must not run after
            // BuildMap.
            boxes = null; detail = null;
            ApplyAtmosphere();
        }

        /// <summary>
        /// Prop draw distance shrinks with PerfTier: 210 at level 0 or below, 175 at level 1, 135
        /// above.
        /// </summary>
        static float PropRange => PerfTier.Level <= 0 ? 210f : (PerfTier.Level == 1 ? 175f : 135f);
        static float TerrainRange => SurvFogEnd + 50f;
        /// <summary>
        /// Features are kept 46 m inside the map half-width.
        /// </summary>
        static float PlayLim => MapHalf - 46f;

        // ---------------- Terrain raster + meshes ----------------
        float CX(int ix) { return -MapHalf + (ix + 0.5f) * 1f; }
        /// <summary>
        /// Clamps to the grid, so positions outside the map read the edge cells instead of going
        /// out of range.
        /// </summary>
        int CellI(float v) { int i = Mathf.FloorToInt((v + MapHalf) / 1f); return i < 0 ? 0 : (i >= tN ? tN - 1 : i); }
        /// <summary>
        /// Row-major index: z row times tN plus x column.
        /// </summary>
        int TIdx(float x, float z) { return CellI(z) * tN + CellI(x); }
        // Height in Y steps of 0.5.
        static float Q(float v) { return Mathf.Round(v / 0.5f) * 0.5f; }

        /// <summary>
        /// tH stores half-metre steps. It returns 0 before any terrain exists.
        /// </summary>
        public float GroundY(float x, float z) { return tH == null ? 0f : tH[TIdx(x, z)] * 0.5f; }
        /// <summary>
        /// Region 1 is the component reached by the flood fill from the start cell.
        /// </summary>
        bool Walkable(float x, float z) { return tReg != null && tReg[TIdx(x, z)] == 1; }

        float BaseH(float x, float z)
        {
            // Sums noise layers, each offset by the per-map bOx/bOz (swapped between layers so
            // they are not aligned). There is a broad layer, a finer layer whose amplitude is
            // UltHitRefill, then the extra terms below.
            float a = (Mathf.PerlinNoise(x * 0.011f + bOx, z * 0.011f + bOz) - 0.45f) * 7f * tRough;
            a += (Mathf.PerlinNoise(x * 0.027f + bOz, z * 0.027f + bOx) - 0.5f) * UltHitRefill * tRough;
            // 1 - |2n - 1| peaks where the noise is near 0.5, and squaring it gives narrow ridges
            // of height up to tRidge.
            float ri = 1f - Mathf.Abs(Mathf.PerlinNoise(x * 0.0052f + bOx * 0.7f, z * 0.0052f + bOz * 0.7f) * 2f - 1f);
            a += ri * ri * tRidge;
            // Lowers only where the very-low-frequency noise exceeds 0.55, forming wide basins of
            // depth up to 0.45 * tBasin.
            a -= Mathf.Max(0f, Mathf.PerlinNoise(x * 0.0035f + bOz * 0.9f, z * 0.0035f + bOx * 0.9f) - 0.55f) * tBasin;
            // Phase 1 gets a layer with z frequency 0.045 against x 0.018, so its undulations are
            // stretched along x. Phase 3 gets a broad extra swell of up to 9.
            if (phase == 1) a += (Mathf.PerlinNoise(x * 0.018f + bOx * 0.5f, z * 0.045f + bOz * 0.5f) - 0.5f) * 2.4f;
            else if (phase == 3) a += (Mathf.PerlinNoise(x * 0.008f + bOz * 0.3f, z * 0.008f + bOx * 0.3f) - 0.4f) * 9f;
            if (BagTheme >= 0) a = BagBaseH(x, z, a);
            return a;
        }

        void BuildTerrain()
        {
            // One cell per metre across the full width.
            tN = Mathf.RoundToInt(MapHalf * 2f / 1f);
            int total = tN * tN;
            // Arrays are reallocated only when the size changes; otherwise only the flag and
            // region arrays are cleared, since tTmp and tH are fully rewritten.
            if (tH == null || tH.Length != total)
            {
                tH = new short[total]; tF = new byte[total]; tReg = new byte[total];
                tTmp = new float[total]; tDig = new float[total]; tQ = new int[total]; tCol = new Color32[total];
            }
            else { System.Array.Clear(tF, 0, total); System.Array.Clear(tReg, 0, total); }
            massifs.Clear(); craters.Clear(); peakSpots.Clear(); ledgeSpots.Clear(); hillSpots.Clear(); pools.Clear(); poolLv.Clear();

            // These noise parameters come from mr, so they follow from the map seed.
            bOx = R(10f, 900f); bOz = R(10f, 900f);
            tRough = R(0.85f, 1.55f);
            tRidge = phase == 1 ? R(4f, 9f) : R(6f, 16f);
            tBasin = R(0f, 22f);

            for (int iz = 0; iz < tN; iz++)
            {
                float zz = CX(iz);
                int rb = iz * tN;
                for (int ix = 0; ix < tN; ix++) tTmp[rb + ix] = BaseH(CX(ix), zz);
            }

            // Order: features are placed, craters and theme channels/pools dig the raster, the
            // start is flattened, then massifs and the border are stamped after the flattening.
            PlaceFeatures();
            foreach (Vector3 cr in craters) RasterCrater(cr);
            ThemeFeatures();
            FlattenAround(StartCenter, 20f, 0.45f);
            foreach (Massif m in massifs) RasterMassif(m);
            RasterBorder();

            for (int i = 0; i < total; i++)
                tH[i] = (short)Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(tTmp[i], -4f) / 0.5f), -9, 200);

            SoftenGround();

            int startIx = TIdx(StartCenter.x, StartCenter.z);
            // Cells within 20 m of the start without flag 16 are set to height 0. All cells within
            // 22 m get flag 2.
            ForDisc(StartCenter, 22f, i => { if (i >= 0) { if ((tF[i] & 16) == 0 && Dist2(i, StartCenter) < 20 * 20) tH[i] = 0; tF[i] |= 2; } });
            foreach (Massif m in massifs)
            {
                // Ramps are carved from the top layer down. Each lower layer turns the direction
                // by dirStep (1 or 3, mod 4).
                int n = m.tops.Length, ix = CellI(m.x), iz = CellI(m.z), along = m.dirStep == 1 ? 1 : -1;
                for (int i = n - 1; i >= 0; i--)
                    if (m.ramp[i])
                    {
                        short topIdx = (short)Mathf.RoundToInt((m.baseY + m.tops[i]) / 0.5f);
                        // Example: dir0=2, dirStep=3, n=5, layer i=3 gives (2 + 1*3) & 3 = 1.
                        int dir = (m.dir0 + (n - 1 - i) * m.dirStep) & 3;
                        // The ground layer uses the massif's halfW. Upper layers use CarveAlong
                        // width 3 for mountains, otherwise 2.
                        if (i == 0) Carve(ix, iz, topIdx, dir, m.halfW);
                        else CarveAlong(ix, iz, topIdx, dir, along, m.kind == 0 ? 3 : 2);
                        // The two lowest mountain layers also get a ramp on the opposite side.
                        if (m.kind == 0 && i <= 1)
                        {
                            if (i == 0) Carve(ix, iz, topIdx, (dir + 2) & 3, m.halfW);
                            else CarveAlong(ix, iz, topIdx, (dir + 2) & 3, -along, 3);
                        }
                    }
            }

            // The altar plateau is built after ramps and before the flood fill, so it is included
            // in the reachability check.
            BuildAltarPlateau();

            // Split the base into components; rampless plateaus (hollows) do not join the map.
            FloodWalk(startIx);
            RepairPaths(startIx);

            // Each massif is classified by the region of its centre cell. Hollows (kind 3) that
            // were not reached become ledge spots. Reached hills become hill spots, and other
            // reached massifs become peaks.
            foreach (Massif m in massifs)
            {
                int ix = CellI(m.x), iz = CellI(m.z), i = iz * tN + ix;
                Vector3 top = new Vector3(m.x, tH[i] * 0.5f, m.z);
                if (m.kind == 3) { if (tReg[i] == 0) ledgeSpots.Add(top); continue; }
                if (tReg[i] != 1) continue;
                if (m.kind == 1) hillSpots.Add(top); else peakSpots.Add(top);
            }
        }

        /// <summary>
        /// Squared distance from cell i's centre to c on the XZ plane.
        /// </summary>
        float Dist2(int i, Vector3 c) { float dx = CX(i % tN) - c.x, dz = CX(i / tN) - c.z; return dx * dx + dz * dz; }
        void ForDisc(Vector3 c, float r, System.Action<int> f)
        {
            // Scans the clamped bounding box and calls f for each cell whose centre lies within r.
            int x0 = CellI(c.x - r), x1 = CellI(c.x + r), z0 = CellI(c.z - r), z1 = CellI(c.z + r);
            for (int iz = z0; iz <= z1; iz++)
                for (int ix = x0; ix <= x1; ix++)
                {
                    float dx = CX(ix) - c.x, dz = CX(iz) - c.z;
                    if (dx * dx + dz * dz <= r * r) f(iz * tN + ix);
                }
        }
        void FlattenAround(Vector3 c, float flat, float grade)
        {
            // The cap k is 0 inside flat and grows by grade per metre outside it, so the scan
            // stops where k reaches 12. Example: flat 20, grade 0.45 gives reach ≈ 46.7; a cell 30
            // m out is clamped to ±4.5.
            float reach = flat + 12f / grade;
            int x0 = CellI(c.x - reach), x1 = CellI(c.x + reach), z0 = CellI(c.z - reach), z1 = CellI(c.z + reach);
            for (int iz = z0; iz <= z1; iz++)
                for (int ix = x0; ix <= x1; ix++)
                {
                    float dx = CX(ix) - c.x, dz = CX(iz) - c.z;
                    float k = Mathf.Max(0f, (Mathf.Sqrt(dx * dx + dz * dz) - flat) * grade);
                    int i = iz * tN + ix;
                    tTmp[i] = Mathf.Clamp(tTmp[i], -k, k);   // pull toward 0 within the cap
                }
        }

        bool FeatureFree(float x, float z, float r, float startPad, float altarPad, float overlap)
        {
            float sdx = x - StartCenter.x, sdz = z - StartCenter.z;
            if (sdx * sdx + sdz * sdz < (r + startPad) * (r + startPad)) return false;
            float adx = x - altarPos.x, adz = z - altarPos.z;
            if (adx * adx + adz * adz < (r + altarPad) * (r + altarPad)) return false;
            foreach (Massif m in massifs)
            {
                float dx = x - m.x, dz = z - m.z, need = (r + m.r) * overlap;
                if (dx * dx + dz * dz < need * need) return false;
            }
            return true;
        }
        Massif NewMassif(int kind, float x, float z, float r, float[] tops, int halfW)
        {
            // The base height is the quantized noise at the centre, floored at -1. Hollows get a
            // wiggle of 0.5, others 3. The direction start and turn come from mr.
            Massif m = new Massif { kind = kind, x = x, z = z, r = r, tops = tops, halfW = halfW,
                baseY = Q(Mathf.Max(-1f, BaseH(x, z))), seed = R(3f, 400f), wig = kind == 3 ? 0.5f : 3f,
                dir0 = mr.Next(4), dirStep = mr.Next(2) == 0 ? 1 : 3, ramp = new bool[tops.Length] };
            for (int i = 0; i < tops.Length; i++)
            {
                // Hollows have no ramps. A hill's first layer, and any layer rising more than 2.1
                // (its 3 and 4 m steps), always gets one; others get one on a coin flip.
                float gap = tops[i] - (i > 0 ? tops[i - 1] : 0f);
                if (kind == 3) m.ramp[i] = false;
                else if (kind == 1) m.ramp[i] = i == 0 || gap > 2.1f || mr.NextDouble() < 0.5;
                else m.ramp[i] = true;   // mountain layers always have a way up
            }
            massifs.Add(m); return m;
        }

        void PlaceFeatures()
        {
            float lim = PlayLim - 4f;
            // Mountains (kind 0) first, then buttes (kind 2, phase 1 only), hills (kind 1),
            // hollows (kind 3) and phase-2 craters. Each loop has an attempt cap, so crowded maps
            // end up with fewer features.
            int morros = AK(phase == 0 ? 3 + mr.Next(2) : phase == 3 ? 6 + mr.Next(2) : 2 + mr.Next(2));
            // Bag themes 3 and 4 keep a third of the mountains, at least one, and half the hills.
            if (BagTheme == 4 || BagTheme == 3) morros = Mathf.Max(1, morros / 3);
            for (int i = 0, done = 0; i < 4000 && done < morros; i++)
            {
                float r = phase == 3 ? R(38f, 58f) : R(40f, 56f), x = R(-lim + r * 0.4f, lim - r * 0.4f), z = R(-lim + r * 0.4f, lim - r * 0.4f);
                if (!FeatureFree(x, z, r, 40f, 30f, phase == 3 ? 0.72f : 0.85f)) continue;
                int n = phase == 3 ? 6 + mr.Next(3) : 5 + mr.Next(2);
                float[] tops = new float[n]; float h = 0;
                // tops holds cumulative layer heights; each layer adds a quantized step on top of
                // the previous one.
                for (int k = 0; k < n; k++) { h += Q(k == 0 ? R(3f, CamDistMin) : R(4f, 6.5f)); tops[k] = h; }
                NewMassif(0, x, z, r, tops, 2); done++;
            }
            if (phase == 1)
            {
                int buttes = AK(5 + mr.Next(3));
                for (int i = 0, done = 0; i < 3000 && done < buttes; i++)
                {
                    float r = R(9f, 16f), x = R(-lim, lim), z = R(-lim, lim);
                    if (!FeatureFree(x, z, r, 34f, PulseMax, 0.8f)) continue;
                    float[] tops = mr.NextDouble() < 0.35 ? new float[] { Q(R(7f, 10f)), Q(R(12f, 16f)) }
                                                          : new float[] { Q(R(9f, 15f)) };
                    NewMassif(2, x, z, r, tops, 2); done++;
                }
            }
            int hills = AK(phase == 1 ? 7 + mr.Next(3) : 10 + mr.Next(5));
            if (BagTheme == 4 || BagTheme == 3) hills /= 2;
            for (int i = 0, done = 0; i < 4000 && done < hills; i++)
            {
                float r = R(12f, 24f), x = R(-lim, lim), z = R(-lim, lim);
                if (!FeatureFree(x, z, r, 30f, 24f, 0.62f)) continue;
                int n = 1 + mr.Next(3);
                float[] tops = new float[n]; float h = 0;
                for (int k = 0; k < n; k++)
                {
                    double t = mr.NextDouble();
                    // Hill steps are 1.5, 2, 3 or 4 m, with chances 25%, 25%, 30% and 20%.
                    h += t < 0.25 ? 1.5f : t < 0.5 ? 2f : t < 0.8 ? 3f : 4f;
                    tops[k] = h;
                }
                NewMassif(1, x, z, r, tops, 2); done++;
            }
            int holes = AK(7 + mr.Next(5));
            for (int i = 0, done = 0; i < 3000 && done < holes; i++)
            {
                float r = R(PadReach, IntroDur), x = R(-lim, lim), z = R(-lim, lim);
                if (!FeatureFree(x, z, r, PulseMax, 20f, 1.05f)) continue;
                NewMassif(3, x, z, r, new float[] { Q(R(3.5f, CamDistMin)) }, 0); done++;
            }
            if (phase == 2)
            {
                int wantC = AK(9 + mr.Next(6));
                for (int i = 0; i < 2000 && craters.Count < wantC; i++)
                {
                    float r = R(6f, 13f), x = R(-lim, lim), z = R(-lim, lim);
                    if (!FeatureFree(x, z, r, PulseMax, 20f, 0.9f)) continue;
                    bool far = true;
                    // Craters are stored as (x, z, radius) with z in the y slot. A new one must
                    // clear each existing crater by both radii plus 4 m.
                    foreach (Vector3 o in craters) if (new Vector2(o.x - x, o.y - z).magnitude < o.z + r + 4f) { far = false; break; }
                    if (far) craters.Add(new Vector3(x, z, r));
                }
            }
        }

        void ThemeFeatures()
        {
            // Bag theme 1 uses its own features and returns before the dig pass and FlattenPools.
            if (BagTheme == 1) { CopaFeatures(); return; }
            System.Array.Clear(tDig, 0, tDig.Length);
            if (phase == 0)
            {
                int streams = AK(2 + mr.Next(2));
                for (int i = 0; i < streams; i++) Channel(R(1.8f, 3f), R(0.8f, PulseDelay), 32, 45, 80);
                int ponds = AK(4 + mr.Next(3));
                for (int i = 0; i < ponds; i++) Pool(R(7f, 15f), R(0.7f, 1f));
                int hollows = AK(3 + mr.Next(3));
                for (int i = 0; i < hollows; i++) Pool(R(3.5f, 6f), 0.5f);           // dry hollows (clearings)
            }
            else if (phase == 1)
            {
                int wadis = AK(1 + mr.Next(2));
                for (int i = 0; i < wadis; i++) Channel(R(5f, 8f), R(ReviveRange, 3.5f), 64, 45, 80);
                int qq = AK(3 + mr.Next(2));
                for (int i = 0; i < qq; i++) Pool(R(5f, 10f), R(UltPerHit, 0.9f));
            }
            else if (phase == 3)
            {
                int rifts = AK(3 + mr.Next(2));
                for (int i = 0; i < rifts; i++) Channel(R(1.6f, PadReach), R(1.4f, 2f), 32, TalentLevelCap, 60);
                int lakes = AK(2 + mr.Next(2));
                for (int i = 0; i < lakes; i++) Pool(R(7f, 12f), R(0.8f, 1.2f));
            }
            else
            {
                int canyons = AK(4 + mr.Next(3));
                for (int i = 0; i < canyons; i++) Channel(R(1f, 1.8f), R(0.8f, 1.2f), 32, 12, 28);
            }
            int numC = tN * tN;
            // Channel cuts accumulate in tDig and are subtracted once here; only positive amounts
            // lower the raster.
            for (int i = 0; i < numC; i++) if (tDig[i] > 0f) tTmp[i] -= tDig[i];
            FlattenPools();
        }

        // Pools & lakes are plain depressions: only a flattened floor so the water sits visually flat in the middle.
        void FlattenPools()
        {
            // pools holds (x, z, radius) and poolLv holds (crown, depth). The loop stops at the
            // shorter list.
            for (int pi = 0; pi < pools.Count && pi < poolLv.Count; pi++)
            {
                Vector3 p = pools[pi]; float crown = poolLv[pi].x, depth = poolLv[pi].y;
                // The bank climbs 0.45 per metre beyond the radius, so cap = depth / 0.45 is where
                // it returns to the crown. Depth 0.9 gives cap 2 and a reach of radius + 3.
                float cap = depth / 0.45f, reach = p.z + cap + 1f;
                int x0 = CellI(p.x - reach), x1 = CellI(p.x + reach), z0 = CellI(p.y - reach), z1 = CellI(p.y + reach);
                for (int iz = z0; iz <= z1; iz++)
                    for (int ix = x0; ix <= x1; ix++)
                    {
                        float dx = CX(ix) - p.x, dz = CX(iz) - p.y; float d = Mathf.Sqrt(dx * dx + dz * dz);
                        if (d > reach) continue;
                        float h = crown - depth + Mathf.Max(0f, d - p.z) * 0.45f;       // flat floor, stair bank out
                        int i = iz * tN + ix;
                        // Terrain is only lowered, never raised, so overlapping pools and channels
                        // keep the deepest cut.
                        if (h < tTmp[i]) tTmp[i] = h;
                        // Flag 32 marks cells inside 85% of the pool radius.
                        if (d < p.z * 0.85f) tF[i] |= 32;
                    }
            }
        }

        // Shader water surface for each pool.
        void BuildPoolWater()
        {
            // Only phases 0 and 1 get water surfaces; lakes in other phases stay dry depressions.
            if (phase != 0 && phase != 1) return;
            Color col = phase == 0 ? new Color(0.10f, 0.36f, 0.42f, 0.82f) : new Color(0.08f, 0.42f, 0.52f, 0.80f);
            Color foam = phase == 0 ? new Color(0.36f, 0.74f, 0.72f, 0.38f) : new Color(0.42f, 0.84f, 0.86f, 0.36f);
            // Bag theme 4 recolours the liquid and foam by stageLevel.
            if (BagTheme == 4) { col = stageLevel == 1 ? new Color(0.45f, 0.18f, 0.70f, 0.85f) : new Color(1f, 0.50f, 0.12f, 0.85f); foam = stageLevel == 1 ? new Color(0.65f, 0.4f, 0.9f, 0.45f) : new Color(1f, 0.75f, 0.35f, 0.45f); }
            foreach (Vector3 p in pools)
            {
                // The surface sits 0.42 m above the quantized ground at the pool centre, and its
                // radius is the pool radius plus UltPerHit.
                float rim = GroundY(p.x, p.y) + 0.42f;
                WaterFx.Create(mapRoot, new Vector3(p.x, rim, p.y), "LagoRaso").Surface(p.z + UltPerHit, 0f, col, foam, 0f);
            }
        }
    }
}
