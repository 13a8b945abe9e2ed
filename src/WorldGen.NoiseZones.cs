/*
 * Builds and queries a procedural world for two realms. Realm 0 is the main world, with a central
 * plateau, a continent and islands. Realm 1 is ring-shaped land around capitals. Point queries go
 * through Cell, which tries the tile under construction first, then a ready tile from readyTiles,
 * and only then recomputes from noise, so answers can change once tiles finish. Heights come from
 * RawHeight, which layers Perlin-based noise, a coast falloff and island bumps; zones come from
 * ComputeZone. Generate is a coroutine run after construction: it places and flattens features,
 * runs heavy steps on tasks, then builds structures, the minimap, materials and the ocean.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
/// <summary>Mundo procedural navegável: hub central, biomas por anéis e ilhas no mar.</summary>
public partial class WorldGen
{
    /// <summary>
    /// Realm 0 gets the main island set and a coast band of 909–1026 (202–228 times 4.5); other
    /// realms get ValharIslets and 1719–1863. Half is read by the static InWorld, and
    /// Zones.LevelOffset and Zones.Realm are set here too, so the last instance constructed sets
    /// these for every caller.
    /// </summary>
    public WorldGen(int realm = 0)
    {
        this.realm = realm;
        isles = realm == 0 ? Islands : ValharIslets;
        coastIn = (realm == 0 ? 202f : 382f) * 4.5f;
        coastOut = (realm == 0 ? 228f : 414f) * 4.5f;
        Zones.LevelOffset = realm == 0 ? 0 : 14;
        Zones.Realm = realm;
        WarpK = 1f;
        Half = realm == 0 ? 20480 : 2304;
        if (realm == 0)
        {
            Vector2 spot = FindSpot(new Vector2(-6900f, 4000f), Zone.Ruins, 2600f); // toca da Wyvern Queen nas ruínas
            bossPos = new Vector3(spot.x, 0f, spot.y);
            return;
        }
        bossPos = Vector3.zero;
    }

    /// <summary>Capital mais próxima no Valhalla; -1 fora dele.</summary>
    public int NearestCapital(float x, float z, out float dist)
    {
        int best = -1;
        dist = float.MaxValue;
        // dist is set before the realm check, so outside realm 1 callers receive -1 together with
        // float.MaxValue.
        if (realm != 1) return -1;
        for (int i = 0; i < Capitals.Length; i++)
        {
            float d = Vector2.Distance(Capitals[i], new Vector2(x, z));
            if (d < dist) { dist = d; best = i; }
        }
        return best;
    }

    /// <summary>
    /// Half is a half-width in cells: realm 0 spans -20480..20479 on each axis, other realms
    /// -2304..2303.
    /// </summary>
    static bool InWorld(int x, int z) { return x >= -Half && x < Half && z >= -Half && z < Half; }
    /// <summary>
    /// Rounds toward negative infinity for positive b. With b = 256, cell -1 maps to tile -1 and
    /// cell -257 to tile -2, where plain division would give 0 and -1.
    /// </summary>
    static int FloorDiv(int a, int b) { return a < 0 ? -((-a + b - 1) / b) : a / b; }
    /// <summary>
    /// FloorMod(-1, 256) gives 255, so local indices stay in 0..b-1 for negative coordinates.
    /// </summary>
    static int FloorMod(int a, int b) { int m = a % b; return m < 0 ? m + b : m; }
    /// <summary>
    /// Puts a in the high 32 bits and b, cast to uint so a negative value does not sign-extend, in
    /// the low 32. The low half of the shifted a is zero, so the XOR acts as an OR and distinct
    /// pairs give distinct keys.
    /// </summary>
    static long Key2(int a, int b) { return ((long)a << 32) ^ (uint)b; }

    // ---------- helpers ----------
    /// <summary>Hash posicional sem estado partilhado.</summary>
    public static uint Hash(int x, int z, int s)
    {
        // Arithmetic wraps on overflow. The multiplies and xor-shifts spread every input across
        // all 32 bits, so neighbouring cells get unrelated values.
        unchecked
        {
            uint h = (uint)(x * 374761393 + z * 668265263 + s * 1442695041);
            h = (h ^ (h >> 13)) * 1274126177u;
            return h ^ (h >> 16);
        }
    }
    /// <summary>
    /// Keeps the low 24 bits and divides by 2^24, giving a value in [0, 1) in exactly representable
    /// steps.
    /// </summary>
    static float H01(int x, int z, int s) { return (Hash(x, z, s) & 0xffffff) / 16777216f; }
    /// <summary>Ruído contínuo deslocado para fora da origem.</summary>
    static float Perlin(float x, float z) { return WorldNoise.Perlin(x + 1000f, z + 1000f); }
    static float Fbm(float x, float z, int oct)
    {
        // Each octave halves the amplitude and doubles the frequency, with per-octave offsets so
        // the layers differ. Dividing by the amplitude sum (1.75 for three octaves) keeps the
        // result in the range of a single Perlin sample.
        float s = 0f, a = 1f, n = 0f, f = 1f;
        for (int i = 0; i < oct; i++) { s += Perlin(x * f + i * 31.7f, z * f + i * 17.3f) * a; n += a; a *= 0.5f; f *= 2f; }
        return s / n;
    }
    /// <summary>
    /// Folds the noise around its midpoint: a sample of 0.5 gives 1, and samples of 0 or 1 give 0,
    /// so sharp crests form along the mid-line.
    /// </summary>
    static float Ridged(float x, float z) { return 1f - Mathf.Abs(Perlin(x, z) * 2f - 1f); }
    /// <summary>
    /// Clamped smoothstep from a to b: v at or below a gives 0, v at or above b gives 1, and the
    /// midpoint gives 0.5.
    /// </summary>
    static float Smooth(float a, float b, float v) { float t = Mathf.Clamp01((v - a) / (b - a)); return t * t * (3 - 2 * t); }
    // Setor angular macio em [0,1] (1 = alinhado a center).
    static float SectorW(float angDeg, float center, float half = 45f)
    { float d = Mathf.Abs(Mathf.DeltaAngle(angDeg, center)); return 1f - Smooth(half - 13f, half + 13f, d); }

    // Tile da célula: primeiro a tile em construção nesta thread, depois uma tile já pronta; senão null.
    Tile ReadyTileAt(int x, int z)
    {
        // curTile is copied to a local once, so the Contains check and the return use the same
        // tile.
        Tile c = curTile;
        if (c != null && c.Contains(x, z)) return c;
        // Tiles are 256 cells wide. A tile that is found but not yet flagged ready is ignored, so
        // half-built data is never returned.
        if (readyTiles.TryGetValue(Key2(FloorDiv(x, 256), FloorDiv(z, 256)), out c) && c.ready) return c;
        return null;
    }

    // Célula (h, zona, flags); fora do mundo, oceano. Preferência: Tile pronta → cálculo puro.
    void Cell(int x, int z, out float h, out Zone zn, out byte f)
    {
        // 32 is the bit IsDeep tests, so everything outside the grid reads as deep ocean at height
        // 0.
        if (!InWorld(x, z)) { h = 0f; zn = Zone.Ocean; f = 32; return; } // fora da grelha: oceano
        Tile t = ReadyTileAt(x, z);
        if (t != null)
        {
            int i = t.Local(x, z);
            h = t.h[i]; zn = t.zn[i]; f = t.fl[i];
            return;
        }
        CellBase(x, z, out h, out zn, out f);
        // Digs are subtracted only on this computed path; values read from a tile above are
        // returned as stored.
        if (digs.Count > 0) h -= DigOf(x, z); // escavações por cima
    }
    byte FlagsAt(int x, int z) { Cell(x, z, out _, out _, out byte f); return f; }

    /// <summary>Dica barata de colisão: true = sólida (fora do mundo, ou flag 4 numa Tile pronta).
    /// `ready` indica se a resposta veio de uma Tile pronta.</summary>
    public bool SolidAt(int x, int z, out bool ready)
    {
        // ready stays false for cells outside the world and for cells with no ready tile. A false
        // result with ready false therefore means unknown, not open.
        ready = false;
        if (!InWorld(x, z)) return true;
        Tile t = ReadyTileAt(x, z);
        if (t == null) return false;
        ready = true;
        return (t.fl[t.Local(x, z)] & 4) != 0; // água/costa = sólida no condutor
    }

    public float Height(int x, int z) { Cell(x, z, out float h, out _, out _); return h; }
    /// <summary>
    /// Floors to the containing cell, so a coordinate of -0.5 reads cell -1, not 0.
    /// </summary>
    public float Ground(float wx, float wz) { return Height(Mathf.FloorToInt(wx), Mathf.FloorToInt(wz)); }

    public bool GrassAt(float wx, float wz) {
        Cell(Mathf.FloorToInt(wx), Mathf.FloorToInt(wz), out _, out Zone zn, out byte f);
        // Bits 1 and 8 (roads, per IsRoadAt) and bits 2 and 32 (water) rule out grass even in a
        // grassy zone.
        if ((f & (1 | 2 | 32 | 8)) != 0) return false;
        return zn == Zone.Meadow || zn == Zone.Forest || zn == Zone.Jungle || zn == Zone.Hub;
    }
    public bool SnowAt(float wx, float wz) {
        Cell(Mathf.FloorToInt(wx), Mathf.FloorToInt(wz), out _, out Zone zn, out byte f);
        // Same exclusions as GrassAt. Snow then appears in the Ice zone, or wherever IsAlpine
        // holds in any zone.
        if ((f & (1 | 2 | 32 | 8)) != 0) return false;
        return zn == Zone.Ice || IsAlpine(wx, wz);
    }
    /// <summary>Terra seca (não água nem rio).</summary>
    public bool DryLand(float wx, float wz) { byte f = FlagsAt(Mathf.FloorToInt(wx), Mathf.FloorToInt(wz)); return (f & (2 | 32)) == 0; }

    /// <summary>Zona que cobre o ponto (p/ música ambiente, debug).</summary>
    public Zone ZoneAt(float wx, float wz) { int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz); if (!InWorld(x, z)) return Zone.Ocean; Tile t = ReadyTileAt(x, z); if (t != null) return t.zn[t.Local(x, z)]; return ComputeZone(x + 0.5f, z + 0.5f); }
    /// <summary>Água (oceano, lagos, rios) ou fora do mundo.</summary>
    public bool IsWater(float wx, float wz) { int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz); return !InWorld(x, z) || (FlagsAt(x, z) & (2 | 32)) != 0; }
    /// <summary>Caminho pavimentado — mesma fonte da coloração.</summary>
    public bool IsRoadAt(float wx, float wz) { int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz); return InWorld(x, z) && (FlagsAt(x, z) & (1 | 8)) != 0; }
    /// <summary>Oceano/lago profundo, longe da costa — os tritões nadam aqui.</summary>
    public bool IsOpenSea(float wx, float wz) { return IsDeep(wx, wz) && (realm != 0 || (ContinentL(wx, wz) <= 0.06f && !TerrIsleInland(wx, wz))); }
    /// <summary>
    /// Only bit 32 counts here, so a cell marked with bit 2 alone is water but not deep.
    /// </summary>
    public bool IsDeep(float wx, float wz) { int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz); return !InWorld(x, z) || (FlagsAt(x, z) & 32) != 0; }
    public bool Walkable(int x, int z) {
        if (!InWorld(x, z)) return false;
        // The four orthogonal neighbours are read through Height, which may hit another tile or
        // recompute. A step of exactly 0.5 still passes, because the test is strictly greater than
        // 0.5.
        Cell(x, z, out float h, out _, out byte f);
        if ((f & (2 | 4 | 32)) != 0) return false; // água/rio/costa
        // desnível acima de meio metro para um vizinho bloqueia
        for (int i = 0; i < 4; i++)
        { float nh = Height(x + ((i == 0) ? 1 : ((i == 1) ? -1 : 0)), z + ((i == 2) ? 1 : ((i == 3) ? -1 : 0))); if (Mathf.Abs(nh - h) > 0.5f) return false; }
        return true;
    }

    /// <summary>Zona em qualquer ponto: no Valhalla, o mapa próprio do reino; no mundo principal, a região esquecida e depois o plano.</summary>
    public Zone ComputeZone(float wx, float wz) { if (realm == 1) return ValharZone(wx, wz); if (NearForgotten(wx, wz)) return FKShape(wx, wz, out _, out _, out _) > 0.02f ? Zone.Forgotten : Zone.Ocean; Vector2 l = ToLayout(wx, wz); return LayoutZone(l.x, l.y); }
    /// <summary>Água aberta, longe da terra e das ilhas.</summary>
    bool OpenSea(float wx, float wz)
    {
        // The forgotten region never counts as open sea, even where its shape is water.
        if (NearForgotten(wx, wz)) return false;
        Vector2 l = ToLayout(wx, wz);
        // In realm 0, continent values above -0.12 are excluded, so near-shore water with values
        // in (-0.12, 0] does not count. Other realms require 180 units beyond the outer coast
        // radius.
        if (realm == 0) { if (ContinentL(wx, wz) > -0.12f) return false; }
        else { if (l.magnitude < coastOut + 180f) return false; }
        foreach (var isle in isles) if (Vector2.Distance(l, isle.c) < isle.r * 1.45f) return false; // não é o mar entre ilhas
        return true;
    }
    Zone LayoutZone(float fx, float fz)
    {
        // d is in layout coordinates. The hub disc is tested before the island circles (widened by
        // 15%), so an island overlapping the hub does not override it.
        float d = Mathf.Sqrt(fx * fx + fz * fz);
        if (d < HubRadius) return Zone.Hub;
        foreach (var isle in isles) if (Vector2.Distance(new Vector2(fx, fz), isle.c) < isle.r * 1.15f) return isle.zone;
        // In realm 0, a noise wobble of ±0.015 is added to the continent value before the sign
        // test, so the shoreline is jittered off the exact contour.
        if (realm == 0) return (ContinentL(fx, fz) + (Perlin(fx * 0.0055f + 40f, fz * 0.0055f + 40f) - 0.5f) * 0.03f) <= 0f ? Zone.Ocean : ContinentZone(fx, fz);
        float x = fx / 4.5f, z = fz / 4.5f; float r = d / 4.5f;
        // This branch runs outside realm 0, so coastOut / 4.5 is 414; noise shifts the scaled
        // radius by up to ±10 first, which makes the coast irregular.
        if (r + (Perlin(x * 0.012f + 40f, z * 0.012f + 40f) - 0.5f) * 20f > coastOut / 4.5f) return Zone.Ocean;
        // A separate ±12 wobble sets the ring borders: below 105 is Meadow, below 157 is Forest,
        // and beyond that the angular sectors decide.
        float kz = r + (Perlin(x * 0.02f + 100f, z * 0.02f + 100f) - 0.5f) * 24f;
        if (kz < 105f) return Zone.Meadow; if (kz < 157f) return Zone.Forest;
        return OuterZone(SectorAngle(x, z));
    }
    /// <summary>Anéis externos: biomas em setores angulares.</summary>
    static Zone OuterZone(float ang)
    {
        // Sector bounds in degrees: Desert wraps across 0 (302–58), Ice 58–122, Ruins 122–184,
        // Swamp 184–244, Jungle 244–302.
        if (ang < 58f || ang >= 302f) return Zone.Desert;
        if (ang < 122f) return Zone.Ice;
        if (ang < 184f) return Zone.Ruins;
        if (ang < 244f) return Zone.Swamp;
        return Zone.Jungle;
    }
    /// <summary>
    /// Atan2 gives -180..180 degrees and noise shifts that by up to ±20. The float remainder keeps
    /// the sign, so a negative angle gets 360 added: -30 becomes 330.
    /// </summary>
    static float SectorAngle(float fx, float fz) { float ang = Mathf.Atan2(fz, fx) * Mathf.Rad2Deg + (Perlin(fx * 0.015f + 300f, fz * 0.015f + 300f) - 0.5f) * 40f; ang %= 360f; if (ang < 0f) ang += 360f; return ang; }

    Zone ValharZone(float fx, float fz)
    {
        // The checks run in priority order: capital discs (radius 72), house lots (32-unit
        // squares), islands, the port, then the coast and rings. The first match wins.
        foreach (var c in Capitals) if (Vector2.Distance(c, new Vector2(fx, fz)) < 72f) return Zone.Hub;
        foreach (var l in lots) if (Mathf.Abs(l.x - fx) < 16f && Mathf.Abs(l.z - fz) < 16f) return Zone.Hub; // lote de casa: área de descanso
        foreach (var isle in isles) if (Vector2.Distance(new Vector2(fx, fz), isle.c) < isle.r * 1.15f) return isle.zone;
        if (Vector2.Distance(new Vector2(fx, fz), ValharPort) < CapitalWall) return Zone.Hub; // porto: área de descanso
        float x = fx / 4.5f, z = fz / 4.5f; float r = Mathf.Sqrt(x * x + z * z);
        // ±15 of noise on the scaled radius, compared with coastOut / 4.5 (414 in this realm),
        // marks the ocean.
        if (r + (Perlin(x * 0.01f + 70f, z * 0.01f + 70f) - 0.5f) * 30f > coastOut / 4.5f) return Zone.Ocean;
        float kz = r + (Perlin(x * 0.02f + 100f, z * 0.02f + 100f) - 0.5f) * 30f;
        if (kz < 110f) return Zone.Ruins; // faixa central
        int sec = Mathf.FloorToInt(SectorAngle(x, z) / CapitalWall) % 6; // seis setores de 60°
        // Even sector indices become Volcano and odd ones Crystal in this band; the two outer
        // bands cycle through their zones every three sectors.
        if (kz < SkyY) return (sec % 2 == 0) ? Zone.Volcano : Zone.Crystal;
        if (kz < 300f) return (sec % 3 == 0) ? Zone.Swamp : ((sec % 3 == 1) ? Zone.Ice : Zone.Jungle);
        return (sec % 3 == 0) ? Zone.Meadow : ((sec % 3 == 1) ? Zone.Forest : Zone.Desert);
    }

    float ValharHeight(float fx, float fz)
    {
        // nm and nb sample world coordinates directly while n1 uses the scaled ones, so those two
        // vary 4.5 times faster.
        float x = fx / 4.5f, z = fz / 4.5f; float r = Mathf.Sqrt(x * x + z * z);
        float n1 = Fbm(x * 0.012f + 300f, z * 0.012f + 300f, 3) * 2 - 1;
        float nm = Fbm(fx * 0.012f + 330f, fz * 0.012f + 330f, 3) * 2 - 1;
        float nb = Fbm(fx * 0.045f + 350f, fz * 0.045f + 350f, 2) * 2 - 1;
        float h = 3f + n1 * 3.6f + nm * 1.6f + nb * 0.6f;
        float cr = Ridged(x * 0.014f + 500f, z * 0.014f + 500f);
        // Ridged values above 0.62 lift the ground by up to (1 - 0.62) * 44 ≈ 16.7, faded in
        // between scaled radius 120 and 160.
        h += Mathf.Max(0f, cr - 0.62f) * 44f * Smooth(120f, 160f, r); // cristas fora do miolo
        h += Perlin(x * 0.03f + 77f, z * 0.03f + 77f) > 0.74f ? 4 : 0; // outeiros soltos
        // This flattening comes after the bumps, so the core ends at 2.5 regardless of noise. Each
        // capital then does the same between 64 and 96 units.
        h = Mathf.Lerp(2.5f, h, Smooth(28f, LairR, r)); // miolo plano
        foreach (Vector2 c in Capitals) h = Mathf.Lerp(2.5f, h, Smooth(64f, 96f, Vector2.Distance(c, new Vector2(fx, fz))));
        // The coast blend comes after the flattening, so the rim always sinks, falling to -0.8
        // between scaled radius 382 and 414.
        float L = r + (Perlin(x*0.01f+70f, z*0.01f+70f)-.5f)*30f; h = Mathf.Lerp(h, -0.8f, Smooth(coastIn/4.5f, coastOut/4.5f, L));
        // Islands merge with Max, so they only raise the terrain. t is 1 inside 0.6 of the radius
        // and 0 beyond 1.05.
        foreach (var isle in isles) { float dd = Vector2.Distance(new Vector2(fx, fz), isle.c); float t = 1 - Smooth(isle.r * 0.6f, isle.r * 1.05f, dd); if (t > 0) h = Mathf.Max(h, Mathf.Lerp(-.8f, 2.2f + n1, t)); }
        return h;
    }

    /// <summary>Estradas do Valhalla: das capitais para fora e do porto até à capital.</summary>
    bool ValharRoad(float fx,float fz,float r){if(r<135f)return false;Vector2 p=new Vector2(fx,fz);foreach(Vector2 c in Capitals)if(SegDist(p,c-c.normalized*68f,c.normalized*32f*4.5f)<2.4f)return true;return SegDist(p,ValharPort+new Vector2(14f,0f),PortGate)<2.4f||SegDist(p,PortGate,Capitals[1])<2.4f;}
    /// <summary>
    /// Projects p onto segment ab and clamps t to [0, 1]. The 1e-3 floor avoids a division by zero
    /// when a and b coincide. Example: p (5, 5), a (0, 0), b (10, 0) gives t = 0.5 and a distance
    /// of 5.
    /// </summary>
    static float SegDist(Vector2 p,Vector2 a,Vector2 b){Vector2 ab=b-a;float t=Mathf.Clamp01(Vector2.Dot(p-a,ab)/Mathf.Max(1e-3f,ab.sqrMagnitude));return Vector2.Distance(p,a+ab*t);}

    // Alpes: cristas em duas escalas e vales de geleira, pesados pela máscara.
    static float Alps(float wx,float wz,float mask){ if(mask<=0f)return 0f; float a=Ridged(wx*0.0011f+11f,wz*0.0011f+7f); float b=Ridged(wx*0.0042f+31f,wz*0.0042f+19f); float core=Mathf.Max(0f,a-0.42f)/0.58f; core=core*core*(3-2*core); float m=core*82f+Mathf.Max(0f,b-0.55f)*core*40f+Mathf.Max(0f,a-0.20f)*6f; float vy=Perlin(wx*0.0024f+300f,wz*0.0024f+300f); if(core<0.08f&&vy>0.66f)m=Mathf.Lerp(m,-3f,Smooth(0.66f,0.72f,vy)); return m*mask; }
    /// <summary>
    /// Peaks add (vy - 0.78) * 160, which is 35.2 at vy = 1, plus ridged crests above 0.6 scaled by
    /// 30.
    /// </summary>
    static float IceSpires(float wx,float wz){ float vy=Perlin(wx*0.021f+90f,wz*0.021f+90f); float w=Ridged(wx*0.008f+140f,wz*0.008f+140f); return (vy>0.78f?(vy-0.78f)*160f:0f)+Mathf.Max(0f,w-0.6f)*30f; } // cumes de gelo soltos
    /// <summary>Máscara macro dos Alpes.</summary>
    public static float AlpsMask(float wx,float wz){ return Smooth(0.42f,0.58f,Perlin(wx*0.00045f+70f,wz*0.00045f+70f)); }

    /// <summary>Geometria contínua antes do arredondamento. No Valhalla, o relevo de ValharHeight.</summary>
    float RawHeight(float wx, float wz) { if (realm == 1) return ValharHeight(wx, wz); var p = ToLayout(wx, wz); float fx = p.x, fz = p.y;
        // x and z are layout coordinates divided by 4.5; gx and gz are raw world coordinates
        // divided by 4.5, so the layout mapping does not bend n1.
        float x = fx / 4.5f, z = fz / 4.5f;
        float gx = wx / 4.5f, gz = wz / 4.5f;
        float r = Mathf.Sqrt(x * x + z * z);
        float n1 = Fbm(gx * 0.015f, gz * 0.015f, 3) * 2 - 1;
        float nm = Fbm(wx * 0.011f + 20, wz * 0.011f + 20, 3) * 2 - 1;
        float nb = Fbm(wx * 0.05f + 50, wz * 0.05f + 50, 2) * 2 - 1;
        float h = 2.4f + n1 * 3 + nm * 1.5f + nb * 0.5f;
        // The forgotten region returns early with its own relief, clamped at -0.8, and skips the
        // plateau and the islands.
        if (realm == 0) { if (NearForgotten(wx, wz)) return Mathf.Max(-0.8f, ForgottenHeight(wx, wz, n1, nm, nb, Fbm(wx * 0.032f + 7, wz * 0.032f - 3, 2) * 2 - 1)); }
        // mundo principal: planalto central que se funde com o continente e as ilhas
        if (realm == 0)
        {
            float nw = Fbm(wx * 0.032f + 7, wz * 0.032f - 3, 2) * 2 - 1;
            float gr = Mathf.Sqrt(wx * wx + wz * wz);
            // Central plateau: up to scaled radius 52 the height is 2 plus a bump ramping in from
            // 36 to 50; between 52 and 72 it blends into the noise height.
            float mh = Mathf.Lerp(2f + Smooth(36f, 50f, r) * Mathf.Max(0, nm) * 1.6f, h, Smooth(52f, 72f, r));
            // gr is the world radius, unlike r, so the continent blend from WarpR0 to 700 is
            // measured in world units.
            if (gr > WarpR0)
                mh = Mathf.Lerp(mh, ContinentHeight(wx, wz, n1, nm, nb, nw), Smooth(WarpR0, 700f, gr));
            h = mh;
            // nw arrives in IslandHeights' nb parameter, and the caller's nb arrives as n2.
            return IslandHeights(fx, fz, x, z, gx, gz, n1, nm, nb, nw, h);
        }
        // This path runs only when realm is neither 0 nor 1, because realm 1 already returned
        // ValharHeight. cm ramps up over scaled radius 100–118 and back down over 150–168.
        float cm = Smooth(100f, 118f, r) * (1 - Smooth(150f, 168f, r));
        float nc = Fbm(wx * 0.032f + 7, wz * 0.032f - 3, 2) * 2 - 1;
        h += cm * (n1 * 1.6f + nm * 0.8f + 0.6f + nc * 1.5f); // cidade: platô baixo
        float fm = Smooth(70f, 85f, r) * (1 - Smooth(160f, 175f, r));
        h += fm * Mathf.Max(0, Ridged(gx * 0.006f + 3, gz * 0.006f + 9) - 0.55f) * 22f; // floresta
        float mm = Smooth(150f, 172f, r); // anel externo
        if (mm > 0)
        {
            float ang = SectorAngle(x, z);
            // SectorW treats 0 and 360 as the same angle, so the two terms are equal, and Min caps
            // their sum at 1.
            float hag = Mathf.Min(1f, SectorW(ang, 0f, 58f) + SectorW(ang, 360f, 58f)); // deserto
            float iag = SectorW(ang, 90f, 32f);  // gelo
            float rag = SectorW(ang, 153f, 31f); // ruínas
            float sag = SectorW(ang, 214f, 30f); // pântano
            float jag = SectorW(ang, 273f, 29f); // selva
            float dunes = Mathf.Sin(wx * 0.045f + n1 * 3f + nm * 2f) * 1.2f + Mathf.Sin(wz * 0.02f + wx * 0.01f) * 0.8f;
            float crest = Mathf.Max(0f, Ridged(gx * 0.01f + 40, gz * 0.004f + 12) - 0.5f) * 14f;
            float mesa = Perlin(gx * 0.035f + 60, gz * 0.035f + 60) > 0.73f ? 6f : 0f;
            h += mm * hag * (dunes + crest + mesa);
            if (iag > 0)
            {
                float alps = AlpsMask(wx, wz);
                float refi = Ridged(gx * 0.02f + 80, gz * 0.02f + 80);
                float proAg = Mathf.Max(0f, Fbm(wx * 0.008f + 33, wz * 0.008f - 21, 2) * 2 - 1);
                float alpOut = 1.8f + Mathf.Max(0f, refi - 0.58f) * 38f + IceSpires(wx, wz) + proAg * proAg * 22f + Mathf.Max(0f, nm) * 2f;
                // AlpsMask selects between the outer ice relief and full Alps; the whole term is
                // scaled by mm and the ice-sector weight.
                h += mm * iag * Mathf.Lerp(alpOut, Alps(wx, wz, 1f) + 1.5f, alps);
            }
            h += mm * rag * (0.6f + (Perlin(gx * 0.04f + 120, gz * 0.04f + 120) > 0.76f ? 3.5f : 0f));
            h += mm * sag * (-1.5f + nb * 0.5f + Mathf.Max(0f, nc) * 2.4f + Mathf.Max(0f, nm) * 1.2f); // vale raso alagado
            h += mm * jag * (Mathf.Max(0f, nm) * 3.5f + 0.4f);
        }
        // The plateau blend is repeated after the ring terms, so the centre stays flat whatever
        // the sectors added.
        h = Mathf.Lerp(2f + Smooth(36f, 50f, r) * Mathf.Max(0, nm) * 1.6f, h, Smooth(52f, 72f, r));
        // transição terra↔oceano com costa irregular
        float L = r + (Perlin(x * 0.012f + 40, z * 0.012f + 40) - 0.5f) * 20f;
        // Land falls to -0.8 across the coastIn/4.5 to coastOut/4.5 band of the noise-shifted
        // distance.
        h = Mathf.Lerp(h, -0.8f, Smooth(coastIn / 4.5f, coastOut / 4.5f, L));
        return IslandHeights(fx, fz, x, z, gx, gz, n1, nm, nb, nc, h);
    }

    /// <summary>Ilhas no mar: relevo conforme a zona da ilha (gelo alpino, selva com picos, vulcão com
    /// cone e caldeira, cristal com espinhas, pirata com outeiros em anel).</summary>
    float IslandHeights(float fx, float fz, float dx, float dz, float ex, float ez, float n1, float nm, float n2, float nb, float h)
    {
        foreach (var isle in isles) {
            // Islands with a terr index use TerrIsleHeight and skip the profile below.
            if (isle.terr >= 0) { h = TerrIsleHeight(isle, fx, fz, ex, ez, n1, nm, n2, nb, h); continue; }
            float d = Vector2.Distance(new Vector2(fx, fz), isle.c) / 4.5f, ir = isle.r / 4.5f;
            // d and ir are in units divided by 4.5; islands more than 1.3 radii away are skipped
            // early.
            if (d > ir * 1.3f) continue;
            // rebordo com recortes
            float recuo = d + (Perlin(dx * 0.05f + ir, dz * 0.05f) - 0.5f) * 10f + (Perlin(ex * 0.02f, ez * 0.02f + ir) - 0.5f) * 3f;
            // The edge distance is jittered by up to ±5 and ±1.5. t is 1 inside 0.6 of the radius
            // and fades to 0 at 1.05.
            float t = 1 - Smooth(ir * 0.6f, ir * 1.05f, recuo); if (t <= 0) continue;
            float ih = 2.2f + n1 * 1.5f + nm * 1.2f + nb * 1.1f;
            float voly = (realm == 0) ? V : 1f; // vulcões mais altos no mundo principal
            if (isle.alpine) ih = Mathf.Max(0.5f, ih + Alps(fx, fz, Smooth(ir*0.1f, ir*0.45f, ir - d)) + 1f); // ilha de gelo: picos alpinos
            else if (isle.zone == Zone.Jungle) ih += Mathf.Max(0, n2) * 3 + Mathf.Max(0, nm) * 3 + 0.5f + Mathf.Max(0, Ridged(ex * 0.012f, ez * 0.012f) - 0.6f) * 18f; // picos agudos
            else if (isle.zone == Zone.Volcano) {
                // cone is 1 at the centre and 0 at 0.6 radii. Squared, it peaks at 34 times voly,
                // and within 0.12 radii 12 times voly is taken back to form the crater.
                float cone = Mathf.Max(0, 1 - d / (ir * 0.6f)); ih += cone * cone * 34f * voly;
                if (d < ir * 0.12f) ih -= 12f * voly; // caldeira
            }
            else if (isle.zone == Zone.Crystal) ih += Perlin(ex * 0.06f + 7, ez * 0.06f) > 0.66f ? 4 : 0; // espinhas de cristal

            else if (isle.zone == Zone.Pirate) ih += d > ir * 0.45f && d < ir * 0.75f && Perlin(ex * 0.07f, ez * 0.07f + 9) > 0.56f ? 5 : 0;
            // Max keeps the higher surface, so an overlapping island never lowers land already
            // there.
            h = Mathf.Max(h, Mathf.Lerp(-0.8f, ih, t));
        }
        return h;
    }
    // Altura arredondada a meio metro, nunca abaixo de zero.
    static float Quantize(float h) { return Mathf.Max(0f, Mathf.Round(h * 2f) / 2f); }

    // ---------- geração assíncrona ----------
    public IEnumerator Generate(Transform parent, Action<float> progress)
    {
        // The RNG is reseeded from Seed on each run, so placement repeats for the same seed.
        rng = new System.Random(Seed);
        this.parent = parent;
        buildingStatic = true; // as tiles deste passo nascem estáticas

        PlaceShrines();
        PlaceSettlements();
        AddHubStationShrine();
        // Outside realm 0 bossPos is the origin, so this platform is flattened at the world
        // centre.
        Flatten(bossPos.x, bossPos.z, 2.5f, LairR, 58f, false); // plataforma da toca da Wyvern

        if (realm == 0) Flatten(PortPos.x - 4, PortPos.y, 2f, 20, 30, false);
        else Flatten(ValharPort.x + 8, ValharPort.y, 2f, 12, 20, false); // porto do Valhalla

        // City and settlement shrines are skipped. The rest get a platform at their rounded raw
        // height, never below 2.
        for (int i = 0; i < shrineList.Count; i++)
            if (!IsCityShrine(i) && !IsSettlementShrine(i)) { Vector3 s = shrineList[i]; Flatten(s.x, s.z, Mathf.Max(2f, Quantize(RawHeight(s.x, s.z))), 4, 6, false); } // santuários plataformados

        // arenas dos chefões
        foreach (var b in worldBosses) Flatten(b.pos.x, b.pos.z, Mathf.Max(2f, Quantize(RawHeight(b.pos.x, b.pos.z))), 18f, 26f, false);
        PlaceHeroSword();

        PlaceLots();

        // mundo principal: quedas de água calculadas fora da main thread
        if (realm == 0) { var fjob = Task.Run(() => ContinentFalls()); while (!fjob.IsCompleted) yield return null; if (fjob.IsFaulted) Debug.LogException(fjob.Exception); StampFalls(); }
        progress(0.05f); yield return null;
        // The lists become arrays only after all placement and flattening above, and each shrine's
        // y is then taken from Ground.
        shrines = shrineList.ToArray(); shrineZones = shrineZoneList.ToArray();
        for (int i=0;i<shrines.Length;i++) shrines[i].y=Ground(shrines[i].x,shrines[i].z);

        if (realm == 0) { BuildYggdrasil(); BuildHubCity(); BuildElfCity(); } else BuildCapitals();
        BuildShrineBases();
        BuildLair();
        BuildBossArenas();
        BuildHeroSword();
        BuildDocks();

        if (realm == 0) BuildSettlements();
        if (realm == 0) BuildForgotten();
        if (realm == 0) BuildTerritoryDocks();
        PlaceDungeonEntrances();
        progress(0.15f); yield return null;

        // spots, baús e veios numa task
        var job = Task.Run(() => { PlaceSpotsChestsVeins(); });
        // spotProgress is written by the task and read every frame, mapping its share onto
        // 0.15–0.55.
        while (!job.IsCompleted) { progress(0.15f + 0.4f * spotProgress); yield return null; }
        if (job.IsFaulted) Debug.LogException(job.Exception);

        progress(0.6f); yield return null;
        var mjob = Task.Run(() => BuildMinimapPixels());
        while (!mjob.IsCompleted) { progress(0.6f + 0.3f * mapProgress); yield return null; }
        // mapProgress maps onto 0.6–0.9 in the same way. ApplyMinimap and the cache save run after
        // the task ends, even when it faulted.
        if (mjob.IsFaulted) Debug.LogException(mjob.Exception);
        ApplyMinimap();
        RealmMapCache.Save(realm, minimap);
        progress(0.93f); yield return null;

        // shaders carregados na main thread; sem eles, materiais de recurso
        var sa=Resources.Load<Shader>("RennemexVertexLit");var sb=Resources.Load<Shader>("RennemexVertexGlow");
        if(sa==null||sb==null)Debug.LogWarning("[Quarovia] Shaders do terreno não encontrados em Resources.");
        // If either shader is missing, both materials fall back to ones built from VoxelFactory.
        // If the water shader is missing, waterTopMat shares the litMat instance itself.
        litMat = sa!=null?new Material(sa):new Material(VoxelFactory.Lit(Color.white)); glowMat = sb!=null?new Material(sb):new Material(VoxelFactory.Unlit(Color.white));
        var sw = Resources.Load<Shader>("RennemexWaterTopFar");
        waterTopMat = sw != null ? new Material(sw) : litMat;

        BuildOcean(parent);

        // buildingStatic is cleared only after the ocean is built, so everything created in this
        // run is built as static.
        buildingStatic = false;
        progress(1f);
    }
}
}
