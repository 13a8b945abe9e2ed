/*
 * Builds chunk meshes for the world and a 256×256 top-down map texture around a focus point.
 * UpdateLocalMap snaps the focus to a 16-cell grid and waits until every covering tile is ready.
 * It then fills pixels from MapColor and paints low colliding or glowing boxes over them.
 * ComputeChunk reads tile heights and flags cell by cell, picks colours through TopColor and
 * SideColor, and emits tops, side walls and a collision grid. It then splits static and tile boxes
 * into regular geometry or three foliage buckets and returns a ChunkJob that ApplyChunk consumes.
 * The static helpers turn box lists into GameObjects with lit/glow submeshes and optional
 * MeshColliders.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;

namespace SelvaNex {
public partial class WorldGen {
    #region Chunks

    // ────────────────────────────── chunk build ──────────────────────────────
    public void UpdateLocalMap(Vector3 focus) {
        // The window origin starts StampCell cells below the focus on each axis; the snapping
        // further down moves it lower still.
        int ox = Mathf.FloorToInt(focus.x) - StampCell, oz = Mathf.FloorToInt(focus.z) - StampCell;
        // The delegate captures ox and oz, so it sees their snapped values when it runs later.
        // Boxes whose bottom lies above FKTowerOfs are skipped, as are boxes that neither collide
        // nor glow; each covered cell in the window takes the box colour darkened by FallSteep.
        System.Action<List<Box>> paint = delegate(List<Box> list) {
            if (list == null) return;
            foreach (var k in list) {
                var s = k;
                if (s.min.y > FKTowerOfs || (!s.collide && !s.glow)) continue;
                // Floor of min and ceiling of max count partly covered cells, e.g. a box spanning
                // x 2.3 to 4.1 paints columns 2, 3 and 4.
                for (int z = Mathf.FloorToInt(s.min.z); z < Mathf.CeilToInt(s.max.z); z++)
                for (int x = Mathf.FloorToInt(s.min.x); x < Mathf.CeilToInt(s.max.x); x++) {
                    int i = x - ox, j = z - oz;
                    if (i < 0 || j < 0 || i >= 256 || j >= 256) continue;
                    localPx[j * 256 + i] = (Color32)((Color)s.col * FallSteep);
                }
            }
        };
        // Snaps the origin to the 16-cell grid, e.g. ox 37 becomes 32, so small moves of the focus
        // keep the same origin.
        ox -= FloorMod(ox, 16); oz -= FloorMod(oz, 16);
        // Both origins are multiples of 16, so a rebuild needs a shift of at least 48 cells on one
        // axis; 16 and 32 stay below the 40 limit.
        if (localMap != null && Mathf.Abs(ox - localMapOrigin.x) < 40f
            && Mathf.Abs(oz - localMapOrigin.y) < 40f) return;
        // Tile indices use 256-cell steps, so an unaligned window overlaps two tiles per axis, up
        // to four in all. One missing or unready tile triggers a request and an early return,
        // which keeps the old map and origin until a later call finds every tile ready.
        for (int tj = FloorDiv(oz, 256); tj <= FloorDiv(oz + 256 - 1, 256); tj++)
        for (int ti = FloorDiv(ox, 256); ti <= FloorDiv(ox + 256 - 1, 256); ti++) {
            if (!readyTiles.TryGetValue(Key2(ti, tj), out Tile t) || !t.ready) { RequestTile(ti, tj, false); return; }
        }
        // The texture and pixel buffer are created once and reused; point filtering keeps one
        // crisp pixel per cell.
        if (localMap == null) {
            localMap = new Texture2D(256, 256, TextureFormat.RGBA32, false) {
                filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            localPx = new Color32[256 * 256];
        }
        localMapOrigin = new Vector2(ox, oz);
        // Base colours go in row-major order, z*256+x, the same indexing paint uses.
        for (int z = 0; z < 256; z++)
        for (int x = 0; x < 256; x++)
            localPx[z * 256 + x] = MapColor(ox + x, oz + z);
        // The upper bound is inclusive and one cell past the window, so edge chunks are included;
        // paint clips cells outside it. Tile boxes are painted after static boxes and overwrite
        // them.
        for (int cz = ChunkOf(oz); cz <= ChunkOf(oz + 256); cz++)
        for (int cx = ChunkOf(ox); cx <= ChunkOf(ox + 256); cx++) {
            staticBoxes.TryGetValue(Key2(cx, cz), out var sl);
            paint(sl);
            paint(TileBoxes(cx, cz));
        }
        // Apply uploads the pixel buffer; without it the changed pixels would not reach the GPU
        // texture.
        localMap.SetPixels32(localPx);
        localMap.Apply();
    }

    /// <summary>
    /// A tile holds 8×8 chunk box lists indexed row*8+column of the chunk inside the tile; null
    /// comes back while the tile is not ready, which paint ignores.
    /// </summary>
    List<Box> TileBoxes(int cx, int cz) {
        if (!readyTiles.TryGetValue(Key2(FloorDiv(cx, 8), FloorDiv(cz, 8)), out Tile t) || !t.ready) return null;
        return t.boxes[FloorMod(cz, 8)*8 + FloorMod(cx, 8)];
    }

    // ────────────────────────────── world → meshes ──────────────────────────────
    Color TopColor(int x, int z, float h, Zone zn, byte f, out bool glow) {
        // Rules are tried in a fixed order and the first match wins: water flag, glow, flag 8,
        // flag 1, continent paint, beaches, alpine, Forgotten, elf valley, snowlines, then
        // per-zone defaults. glow is set before any return, so every branch reports it.
        glow=(f & ElfSpotRuneOrb)!=0;
        float dA=(H01(x,z,99)-0.5f)*0.07f;
        // Cell parity picks between the two colours of a pair, giving the checkerboard.
        bool check=((x+z)&1)==0;
        // r2 is the squared distance of the cell centre from the world origin; it drives the
        // radial coast in realms other than 0 and the rings under flag 8.
        float fcx=x+0.5f, fcz=z+0.5f, r2=fcx*fcx+fcz*fcz;
        // Realm 0 finds open ocean by the ContinentL value; other realms treat everything beyond
        // radius coastIn-ElfFloor as ocean.
        if((f & 2)!=0) { var ocean = realm==0 ? ContinentL(fcx,fcz)<0.05f
            : Mathf.Sqrt(r2)>coastIn-ElfFloor;
            if(zn==Zone.Forgotten) return Tint(check?C("3aaeb8"):C(""),dA*0.5f);
            if(zn==Zone.Ocean||zn==Zone.Pirate||ocean) return C("2672ac");
            switch(zn){
                case Zone.Swamp: return Tint(check?C(""):C("2a8088"),dA);
                case Zone.Ice: return IsAlpine(fcx,fcz)?Tint(check?C(""):C(""),dA*0.5f):Tint(C("8fc9ef"),dA);
                case Zone.Ruins: return Tint(C(""),dA);
                case Zone.Desert: return Tint(C(""),dA);
                default: return Tint(check?C(""):C("52aedc"),dA*0.5f); } }
        if(glow) { switch(zn){ case Zone.Forgotten: return C("ffe8a0"); case Zone.Volcano: return C(""); default: return C("63e6ff"); } }
        // Whole-unit distance rings alternate, with every third ring in the first colour; a centre
        // 6.2 from the origin gives 6%3==0 and takes it.
        if((f & 8)!=0) return Tint((int)Mathf.Sqrt(r2)%3==0?C("c9a854"):check?C(""):C("cec5ae"),dA);
        if((f & 1)!=0 && zn==Zone.Hub) {
            // Halving x and z makes hm and the stripe test act on 2×2 cell blocks; blocks whose
            // summed indices divide by 5 form diagonal stripes.
            float hm=H01(x>>1,z>>1,211);
            var tall=hm<0.33f?C("c9bfa8"):hm<0.66f?C(""):C("");
            if(((x>>1)+(z>>1))%5==0)tall=C("b3a78d");
            return Tint(tall,dA); }
        if((f & 1)!=0) return Tint(zn==Zone.Forgotten?(check?C(""):C("aca694")):zn==Zone.Hub?C(""):(check?C("b89a6a"):C("ad9060")),dA);
        if(realm==0 && TerrTop(x,z,h,zn,check,dA,out var tt)) return tt;   // continents: noisy paint
        // Outside realm 0 the beach test uses coastIn-12 rather than the ocean radius used for
        // water cells.
        bool ocean2 = realm==0 ? ContinentL(fcx,fcz)<0.05f : Mathf.Sqrt(r2)>coastIn-12f;
        if(h<=1.5f && ocean2 && zn!=Zone.Volcano) return Tint(check?C("f0dca8"):C("e8d49e"),dA); // beach around islands only
        // Relies on the enum order: every zone from Volcano through Ocean except Volcano gets
        // beach at low height.
        if(zn>=Zone.Volcano && zn<=Zone.Ocean && h<=1.5f && zn!=Zone.Volcano) return Tint(check?C("f0dca8"):C("e8d49e"),dA);
        if(zn==Zone.Ocean) return Tint(check?C("f0dca8"):C("e8d49e"),dA);
        // Thresholds scale with AlpK: with a=0.5 the rock line sits at 3.5 and the snow line near
        // 8, shifted by noise taken over 4×4 blocks.
        if(zn==Zone.Ice && IsAlpine(fcx,fcz)) { float a = AlpK(fcx,fcz);   // alpin: grün→grau→schnee
            float snow=16f+(H01(x>>2,z>>2,77)-0.5f)*6f; snow*=a;           // alpine cap
            if(h>=snow) return Tint(check?C(""):C("eaf1f8"),dA);
            if(h>=7f*a) return Tint(H01(x,z,78)<0.2f?C(""):(check?C("9aa2ae"):C("")),dA);
            return Tint(check?C("7cc25a"):C("72b852"),dA); }
        if(zn==Zone.Forgotten)
            return ForgottenTop(x,z,h,check,dA);
        if(realm==0 && InElfValley(fcx,fcz)) { // alpine elf meadows with tors
            float hm=H01(x>>1,z>>1,231);
            if(h>=FKPlateauR+(H01(x>>2,z>>2,232)-0.5f)*30f) return Tint(hm<0.5f?C(""):C("7a9068"),dA); // tors
            if(hm<0.12f) return Tint(C("6fae4a"),dA);                          // sunny clearings
            return Tint(hm>FallSteep?C("8fc45a"):check?C("5fa046"):C("57983f"),dA); }
        if(realm==0 && zn!=Zone.Desert && zn!=Zone.Volcano) {                  // continents: noisy snowline
            // On continents snow starts near 95 and bare rock near 38, each offset by noise
            // sampled on 4×4 blocks.
            if(h>=95f+(H01(x>>2,z>>2,79)-0.5f)*14f)
                return Tint(C("eef3f8"),dA);
            if(h>=38f+(H01(x>>2,z>>2,80)-0.5f)*12f)
                return Tint(H01(x,z,81)<0.2f?C(""):(check?C("8f897e"):C("857f74")),dA);
        } else if(h>=9f && zn!=Zone.Desert && zn!=Zone.Volcano) return Tint(C("eef3f8"),dA);       // Schneekuppe
        // Zones not listed here, and any that fall through, get the same fallback colours as Hub.
        switch (zn) {
            case Zone.Hub:    return Tint(check?C("7cc45f"):C("74bc58"),dA);
            case Zone.Meadow: return Tint(check?C("7cc45f"):C("72ba57"),dA);
            case Zone.Forest: return Tint(check?C(""):C("47823e"),dA);
            case Zone.Desert: return Tint(h>=FallJetV?C("c9693f"):check?C("e6c58b"):C(""),dA);
            case Zone.Swamp:  return Tint(check?C(""):C("397259"),dA);
            case Zone.Ice:    return Tint(check?C("eef4fb"):C("e3ecf6"),dA);
            case Zone.Ruins:  return Tint(check?C("5a5670"):C("514d68"),dA);
            case Zone.Jungle: return Tint(check?C(""):C("379043"),dA);
            case Zone.Volcano:return Tint(h>=6f?C("3a3034"):check?C(""):C("423434"),dA);
            case Zone.Crystal:return Tint(check?C(""):C("ded4ee"),dA);
            case Zone.Pirate: return Tint(check?C(""):C("608252"),dA);
        }
        return Tint(check?C("7cc45f"):C("74bc58"),dA);
    }
    /// <summary>
    /// Drops of 1.5 or more take a rock colour per zone, lower drops a bank colour; height only
    /// matters for Ice and Forgotten cliffs.
    /// </summary>
    Color SideColor(Zone zn, float drop, float h) {
        if(drop>=1.5f) switch (zn) {
            case Zone.Desert: return C("b5523b");
            case Zone.Ice:    return h>ElfFloor?C(""):C("");
            case Zone.Ruins:  return C("3a3450");
            case Zone.Volcano:return C("2a2228");
            case Zone.Crystal:return C("5e6a82");
            case Zone.Forgotten:return h>LotHalf?C("6a7672"):C("5a605e");
            default:          return C("7d7468");
        }
        switch (zn) {
            case Zone.Desert: return C("c99a5d");
            case Zone.Ice:    return C("b8c7d6");
            case Zone.Swamp:  return C("3d4a3a");
            case Zone.Ruins:  return C("55524e");
            case Zone.Forest: return C("5a4632");
            case Zone.Volcano:return C("3a302d");
            case Zone.Crystal:return C("6e7a92");
            case Zone.Ocean:  return C("d8c48e");
            case Zone.Forgotten: return C("7a7466");
        }
        return C("6a5d4c");
    }
    Color ElfCliffColor(int x, int z) {                                 // noisy rock for valley shores / mirror pits
        // n varies per 2×2 block and picks the colour band, while g varies per cell and adds
        // speckle inside a band; SeaFloorY serves as the first band limit.
        float n=H01(x>>1,z>>1,241), g=H01(x,z,242);
        if(n<SeaFloorY) return g<0.5f?C(""):C("");
        if(n<0.55f) return C("");
        return g<0.3f?C("9a978c"):C("8a887e");
    }

    /// <summary>
    /// Shifts r, g and b by the same amount and clamps each to 0..1; the three-argument Color
    /// constructor sets alpha to 1, so the input alpha is dropped.
    /// </summary>
    static Color Tint(Color c, float v) => new Color(Mathf.Clamp01(c.r+v),Mathf.Clamp01(c.g+v),Mathf.Clamp01(c.b+v));

    static void Top(MB m,float x0,float z0,float x1,float z1,float y,Color c,bool g){
        // Vertex order runs clockwise seen from above; each side helper keeps the same order seen
        // from its own normal.
        m.Quad(new Vector3(x0,y,z0),new Vector3(x0,y,z1),new Vector3(x1,y,z1),new Vector3(x1,y,z0),Vector3.up,c,g);
    }
    static void SideXP(MB m,float x,float z0,float z1,float y0,float y1,Color c,bool g){
        m.Quad(new Vector3(x,y0,z0),new Vector3(x,y1,z0),new Vector3(x,y1,z1),new Vector3(x,y0,z1),Vector3.right,c,g);
    }
    static void SideXN(MB m,float x,float z0,float z1,float y0,float y1,Color c,bool g){
        m.Quad(new Vector3(x,y0,z1),new Vector3(x,y1,z1),new Vector3(x,y1,z0),new Vector3(x,y0,z0),Vector3.left,c,g);
    }
    static void SideZP(MB m,float z,float x0,float x1,float y0,float y1,Color c,bool g){
        m.Quad(new Vector3(x1,y0,z),new Vector3(x1,y1,z),new Vector3(x0,y1,z),new Vector3(x0,y0,z),Vector3.forward,c,g);
    }
    static void SideZN(MB m,float z,float x0,float x1,float y0,float y1,Color c,bool g){
        m.Quad(new Vector3(x0,y0,z),new Vector3(x0,y1,z),new Vector3(x1,y1,z),new Vector3(x1,y0,z),Vector3.back,c,g);
    }
    public static void BoxFaces(MB m, Vector3 a, Vector3 b, Color c, bool g, bool bottom=false) {
        // Colour times a float scales alpha too, so alpha is copied back after each shade: X faces
        // use 0.8, Z faces FallSteep and the optional bottom ChunkFadeTime.
        Top(m, a.x, a.z, b.x, b.z, b.y, c, g);
        Color s = c * 0.8f; s.a = c.a;
        Color e = c * FallSteep; e.a = c.a;
        SideXP(m, b.x, a.z, b.z, a.y, b.y, s, g);
        SideXN(m, a.x, a.z, b.z, a.y, b.y, s, g);
        SideZP(m, b.z, a.x, b.x, a.y, b.y, e, g);
        SideZN(m, a.z, a.x, b.x, a.y, b.y, e, g);
        if (bottom) {
            Color u = c * ChunkFadeTime; u.a = c.a;
            m.Quad(new Vector3(a.x,a.y,a.z),new Vector3(b.x,a.y,a.z),new Vector3(b.x,a.y,b.z),new Vector3(a.x,a.y,b.z),Vector3.down,u,g);
        }
    }
    // Chunked build for STATIC boxes: render meshes are bucketed by box center into cell-sized
    // columns, each with its own Mesh; the collider stays one mesh on the root.
    public static GameObject BuildBoxMeshChunked(Transform parent, string name, List<Box> boxes,
            Material lit, Material glow, bool collider, float cell, bool bottoms=false) {
        var root=new GameObject(name); root.transform.SetParent(parent,false);
        var byChunk=new Dictionary<long,MB>();
        MB col = new MB();
        foreach (var b in boxes) {
            var c = (b.min+b.max)*0.5f;
            // The X index goes into the high 32 bits; the uint cast keeps a negative Z index from
            // sign-extending into them. With cell 16 and centre (-3, 40), the key is
            // 0xFFFFFFFF00000002.
            long key = ((long)Mathf.FloorToInt(c.x/cell) << 32) ^ (uint)Mathf.FloorToInt(c.z/cell);
            if(!byChunk.TryGetValue(key, out var rm)) byChunk[key]=rm=new MB();
            BoxFaces(rm,b.min,b.max,b.col,b.glow,bottoms);
            // Collider faces are white, never glow, and always include bottoms.
            if(collider && b.collide) BoxFaces(col,b.min,b.max,Color.white,false,true);
        }
        // Each bucket becomes its own render child with an empty collider builder and collision
        // off, named by enumeration order.
        int n=0; foreach (var kv in byChunk) MakeObject(root.transform,$"{name}_{n++}",kv.Value,new MB(),lit,glow,false);
        if(collider && col.v.Count>0) {
            // 32-bit indices let one collider mesh go past 65535 vertices.
            var m=new Mesh{indexFormat=UnityEngine.Rendering.IndexFormat.UInt32,name=name+"_col"};
            // Collider faces were added with glow off, so their triangles are in the lit list; a
            // collider needs no normals.
            m.SetVertices(col.v); m.SetTriangles(col.lit,0,false); m.RecalculateBounds();
            root.AddComponent<MeshCollider>().sharedMesh=m;
            root.AddComponent<ArenaWall>();
        }
        return root;
    }
    public static GameObject BuildBoxMesh(Transform parent,string name,List<Box> boxes,
            Material lit,Material glow,bool collider=false,bool bottoms=false) {
        var render=new MB();
        var col=collider?new MB():null;
        foreach(var b in boxes){
            BoxFaces(render,b.min,b.max,b.col,b.glow,bottoms);
            if(collider && b.collide) BoxFaces(col,b.min,b.max,Color.white,false,true);
        }
        // An empty builder stands in for a missing collider so MakeObject never receives null.
        return MakeObject(parent,name,render,col??new MB(),lit,glow,collider);
    }
    public static GameObject MakeObject(Transform parent,string name,MB render,MB col,Material lit,Material glow,bool collider=false) {
        var go=new GameObject(name); go.transform.SetParent(parent,false);
        var mesh=new Mesh{indexFormat=UnityEngine.Rendering.IndexFormat.UInt32,name=name};
        mesh.SetVertices(render.v); mesh.SetNormals(render.n); mesh.SetColors(render.c);
        // With both triangle lists filled there are two submeshes whose material order matches;
        // otherwise one submesh uses whichever list exists. If both are empty, it gets one empty
        // submesh with the lit material.
        bool hasLit=render.lit.Count>0, hasGlow=render.glow.Count>0;
        if(hasLit && hasGlow) { mesh.subMeshCount=2; mesh.SetTriangles(render.lit,0,false); mesh.SetTriangles(render.glow,1,false); }
        else { mesh.subMeshCount=1; mesh.SetTriangles(hasGlow?render.glow:render.lit,0,false); }
        mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().sharedMesh=mesh;
        var mr=go.AddComponent<MeshRenderer>();
        if(hasLit && hasGlow) mr.sharedMaterials=new[]{lit,glow};
        else mr.sharedMaterial=hasGlow?glow:lit;
        mr.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.On;
        mr.receiveShadows=true;
        if(collider && col.v.Count>0) {
            var cm=new Mesh{indexFormat=UnityEngine.Rendering.IndexFormat.UInt32,name=name+"_col"};
            cm.SetVertices(col.v); cm.SetTriangles(col.lit,0,false);
            cm.RecalculateBounds(); go.AddComponent<MeshCollider>().sharedMesh=cm;
            go.AddComponent<ArenaWall>();
        }
        return go;
    }

    void BuildChunk(Transform parent, int cx, int cz, Tile t) {
        // A chunk without static boxes passes null, which AddBoxes ignores; the job is applied at
        // once rather than queued.
        staticBoxes.TryGetValue(Key2(cx, cz), out var sl);
        var job = ComputeChunk(cx, cz, t, sl);
        ApplyChunk(parent, job, false);
    }
    // Small non-colliding boxes resting on the ground go into one of three foliage buckets;
    // -1 means the box stays regular chunk geometry.
    static int FoliageBucket(Tile t, WorldGen.Box b) {
        // Box colour alpha above 128 counts as opaque, so only boxes with alpha 128 or below can
        // be foliage.
        if (b.collide || b.glow || b.col.a > 128) return -1;          // colliding / emissive / opaque boxes
        float sx=b.max.x-b.min.x, hh=b.max.y-b.min.y, sz=b.max.z-b.min.z;
        if (sx>1.2f || sz>1.2f || hh>1.6f) return -1;                 // too big to be vegetation
        float fcx=(b.min.x+b.max.x)*0.5f, fcz=(b.min.z+b.max.z)*0.5f;
        int cx=Mathf.FloorToInt(fcx), cz=Mathf.FloorToInt(fcz);
        if (t==null || !t.Contains(cx,cz)) return -1;                 // un-mapped tile: don't risk paving it
        // The ground height comes from the cell under the box centre; the box must start between
        // 1.5 below and 0.6 above it.
        float y=t.h[t.Local(cx,cz)];
        if (b.min.y > y+0.6f || b.min.y < y-1.5f) return -1;          // not sitting on a tile surface
        // Integer overflow wraps, and the unsigned remainder keeps negative hashes within 0..2, so
        // every box on one ground cell shares a bucket.
        int k = cx*73856093 ^ cz*19349663;                            // stable per ground cell
        return (int)(((uint)(k ^ (k>>13)))%3u);
    }
    // True only if some foliage bucket holds geometry, so empty chunks get no renderer.
    static bool HasFoliage(MB[] fol) {
        if (fol==null) return false;
        foreach (var m in fol) if (m!=null && m.v.Count>0) return true;
        return false;
    }
    void BuildFoliage(GameObject chunk, long key, MB[] fol) {
        // Renderers are kept per chunk key in foliage, with null slots for empty buckets.
        var frs=new MeshRenderer[3];
        int vegOn=GfxPrefs.Vegetation;
        for (int c=0;c<3 && c<fol.Length; c++) {
            var m=fol[c]; if (m==null || m.v.Count==0) continue;
            var fg=new GameObject("Foliage"+c); fg.transform.SetParent(chunk.transform,false);
            var me=new Mesh{indexFormat=UnityEngine.Rendering.IndexFormat.UInt32,name=((Object)chunk).name+"_fol"+c};
            me.SetVertices(m.v); me.SetNormals(m.n); me.SetColors(m.c);
            me.SetTriangles(m.lit,0,false);
            me.RecalculateBounds();
            fg.AddComponent<MeshFilter>().sharedMesh=me;
            var mr=fg.AddComponent<MeshRenderer>(); mr.sharedMaterial=litMat;
            mr.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows=true;
            // Bucket c shows only when c is below GfxPrefs.Vegetation: 0 hides all three buckets
            // and 3 shows them all.
            mr.enabled=c<vegOn;
            frs[c]=mr;
        }
        foliage[key]=frs;
    }

    WorldGen.ChunkJob ComputeChunk(int cx, int cz, Tile t, List<Box> staticList) {
        // Three builders: render for solid geometry, col for collision, and wtop for water tops of
        // wading cells.
        var render=new MB(); var col=new MB(); var wtop=new MB();
        int x0=cx*ChunkSize, z0=cz*ChunkSize;
        var cg=new ColGrid();
        for (int z=z0; z<z0+ChunkSize; z++)
        for (int x=x0; x<x0+ChunkSize; x++) {
            if(!InWorld(x,z)) continue;
            int li=t.Local(x,z); byte f = t.fl[li];
            // Flag 32 cells get no top, walls or collision entry.
            if((f&32)!=0) continue;
            bool wading = (f&2)!=0;
            float y=t.h[li]; var zn=t.zn[li];
            // Wading cells draw their top at a fixed 0.43 into wtop and skip shelf detection.
            float topY = wading ? 0.43f : y;
            Color col32 = TopColor(x,z,y, zn, f, out bool glow);
            // a steep neighbour turns the top into a cliff shelf
            bool shelf=false;
            if (!wading) {
                // Shelf test: the largest height gap to the four neighbours, ignoring water and
                // rim neighbours (mask 34 is flags 2 and 32). A cell at 5 beside one at 2.8 has a
                // gap of 2.2, becomes a shelf and loses its glow.
                float maxDrop=0;
                for(int i=0;i<4;i++){
                    // i selects the neighbour: 0 is +x, 1 is -x, 2 is +z, 3 is -z. Cells outside
                    // the tile are sampled through Cell.
                    int nx=x+(i==0?1:i==1?-1:0), nz=z+(i==2?1:i==3?-1:0);
                    if(!InWorld(nx,nz)) continue;
                    float ny; byte nf;
                    if(t.Contains(nx,nz)) { int ni=t.Local(nx,nz); ny=t.h[ni]; nf=t.fl[ni]; }
                    else { Cell(nx,nz,out ny,out _,out nf); }
                    // water and rim cells make no cliffs
                    if((nf&34)!=0) continue;
                    maxDrop=Mathf.Max(maxDrop,Mathf.Abs(y-ny)); }
                if(maxDrop>=1.9f) { shelf=true;
                    col32= (realm==0&&InElfValley(x,z)) ? ElfCliffColor(x,z) : SideColor(zn,maxDrop,y);
                    glow=false; }
            }
            Top(wading?wtop:render, x, z, x+1, z+1, topY, col32, glow);
            int oi=(z-z0)*ChunkSize+(x-x0);
            cg.on[oi]=true; cg.h[oi]=y;
            for(int i=0;i<4;i++){
                int nx=x+(i==0?1:i==1?-1:0), nz=z+(i==2?1:i==3?-1:0);
                bool inW=InWorld(nx,nz);
                // Defaults treat a neighbour outside the world as void (flag 32).
                float ny=0; byte nf=32;
                if(inW) { if(t.Contains(nx,nz)) { int ni=t.Local(nx,nz); ny=t.h[ni]; nf=t.fl[ni]; }
                          else Cell(nx,nz,out ny,out _,out nf); }
                // Wall bottom: a land neighbour's height; a water or rim neighbour gives
                // SeaFloorY, or min(1, topY) for wading cells; outside the world or flag 32 always
                // SeaFloorY.
                bool voidC = !inW || (nf&34)!=0;
                float nyc = voidC? Mathf.Min(1f,topY): ny;
                if (voidC && !wading) nyc = SeaFloorY;
                if(!inW||(nf&32)!=0) nyc=SeaFloorY;
                // Only the higher cell emits a wall, so each shared edge is drawn once.
                if(nyc<topY){
                    float drop2=topY-nyc;
                    var sc= wading?col32 : (realm==0&&drop2>=1.5f&&InElfValley(x,z)) ? ElfCliffColor(x,z) : SideColor(zn,drop2,y);
                    // X walls use 0.8 and Z walls FallSteep, the same shading as BoxFaces.
                    float kSh= i<2? 0.8f: FallSteep;
                    Color ss=sc*kSh; ss.a=1f;
                    Color cs=(shelf?sc:col32)*kSh; cs.a=1f;
                    // The top 0.25 of a wall forms a lip in the top colour, or the cliff colour on
                    // shelves: topY 3 over nyc 1 gives side 1–2.75 and lip 2.75–3. Wading cells
                    // draw their whole wall in the top colour.
                    float capY=wading? nyc : Mathf.Max(nyc, topY-0.25f);
                    EmitSide(render,i,x,z,nyc,capY,ss);
                    if(capY<topY) EmitSide(render,i,x,z,capY,topY,cs);
                }
                // Collision walls use the raw heights, not the visual wall bottoms; each direction
                // has its own plane of ChunkSize² slots.
                if(ny<y) {
                    int si=i*ChunkSize*ChunkSize+oi;
                    cg.sOn[si]=true; cg.s0[si]=ny; cg.s1[si]=y;
                }
            }
        }
        cg.Emit(col, x0, z0);
        MB[] fol=null;
        // The local function captures fol and allocates it only when a box qualifies, so chunks
        // without foliage keep null. Foliage boxes get neither collision nor glow.
        void AddBoxes(List<Box> list) {
            if (list == null) return;
            foreach (var b in list) {
                int fb=FoliageBucket(t,b);
                if (fb >= 0) {
                    if(fol==null) fol=new MB[3];
                    if(fol[fb]==null) fol[fb]=new MB();
                    BoxFaces(fol[fb],b.min,b.max,b.col,false,b.bottom);
                    continue;
                }
                BoxFaces(render,b.min,b.max,b.col,b.glow,b.bottom);
                if(b.collide) BoxFaces(col,b.min,b.max,Color.white,false,b.bottom);
            }
        }
        // Static boxes go first, then the tile's list for this chunk's slot.
        AddBoxes(staticList); AddBoxes(t.boxes[FloorMod(cz,8)*8+FloorMod(cx,8)]);
        return new WorldGen.ChunkJob{ key=Key2(cx,cz), cx=cx, cz=cz, render=render, col=col, wtop=wtop, fol=fol };
    }

    #endregion
}}
