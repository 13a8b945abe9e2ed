/*
 * Builds the party board's decorative scenery: bridges and decks whose palette follows the board
 * theme, plus river ribbons and waterfalls made from generated meshes and particle effects. Bridge
 * and deck code reads MapBridgeStyle on each call and places boxes through MapOBox and MapBox. The
 * water builders first call MapWaterMats, which lazily creates static shared materials that use
 * the MapSoft texture. They then pass their vertex strips to MapSheet, which parents the mesh
 * under boardRoot and records it in mapMeshes for FreeMapMeshes. SetSheetProps sends per-renderer
 * shader values through one reused property block, and MapPs returns stopped particle systems that
 * the caller configures before calling Play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    public partial class PartyMode : MonoBehaviour, IHallMode {
        /// <summary>Estilo da ponte/deck derivado do tema do tabuleiro (0..3).</summary>
        int MapBridgeStyle {
            // Themes 1 and 2 share style 1, theme 3 gives 2 and theme 5 gives 3; every other
            // value, 0 and 4 included, falls to the classic style 0.
            get {
                switch (boardTheme) {
                    case 1: return 1;
                    case 2: return 1;
                    case 3: return 2;
                    case 5: return 3;
                    default: return 0;
                }
            }
        }

        /// <summary>Ponte suspensa ligando dois topos do vale (ação «ponte»).</summary>
        void MapBridgeSpan(Vector3 a, Vector3 b, float s0, float s1, Vector3 dir, Vector3 side, Quaternion rot, System.Random r) {
            // Each palette is a ternary chain tested in the order style 3, 2, 1, with style 0 as
            // the final fallback; lit is true for every non-classic style.
            int style = MapBridgeStyle;
            Color ma1 = style == 3 ? Hex("4a4040") : style == 2 ? Hex("3a2c48") : style == 1 ? Hex("bfe8ff") : Hex("9a6a3e");
            Color ma2 = style == 3 ? Hex("5a4e4a") : style == 2 ? Hex("2a2036") : style == 1 ? Hex("f4f8ff") : Hex("7f5530");
            Color cordaC = style == 3 ? Hex("ff8a3a") : style == 2 ? Hex("c06aff") : style == 1 ? Hex("ffe9a0") : Hex("6a4428");
            bool lit = (style == 1 || style == 2 || style == 3);

            // hLen is the horizontal distance between the tops, and it turns a distance t along
            // dir into the fraction of the height change between a.y and b.y.
            Vector3 hd = b - a; hd.y = 0; float hLen = hd.magnitude;
            // ---- piso: uma tábua por passo, inclinada entre os dois topos ----
            for (float t = s0 - 0.6f; t <= s1 + 0.6f; t += TileTop) {
                // The clamp keeps overhanging planks at the end heights instead of extrapolating
                // past a or b.
                float u = Mathf.Clamp01(t / hLen);
                Vector3 c = a + dir * t; c.y = Mathf.Lerp(a.y, b.y, u);
                // Atan2 gives the slope in radians, and -57.29578 turns it into degrees of
                // downward pitch; a rise of 2 over hLen 10 gives about -11.3°, plus a random roll
                // of up to ±1.5°.
                Quaternion tr = rot * Quaternion.Euler(Mathf.Atan2(b.y - a.y, hLen) * -57.29578f, 0, Rf(r, -1.5f, 1.5f));
                // ((int)(t*3)) & 1 alternates ma1 and ma2 along the span; t = 1.4 gives 4, which
                // is even, so that plank uses ma1 with 0.05 colour jitter.
                MapOBox(c + Vector3.up * 0.06f, new Vector3(1.55f, 0.12f, 0.36f), tr, Jit(r, (((int)(t * 3)) & 1) == 0 ? ma1 : ma2, 0.05f), style == 1, 1f);
            }
            // ---- corrimãos: corda (ou barra de luz) com postes ----
            for (int e = -1; e <= 1; e += 2) {
                Vector3 p0 = a + dir * (s0 - 0.5f) + side * (0.85f * e);
                // Mathf.Lerp clamps its fraction, so rail ends 0.5 past the tops stay at the top
                // heights, matching the planks' explicit Clamp01.
                p0.y = Mathf.Lerp(a.y, b.y, (s0 - 0.5f) / hLen);
                Vector3 p1 = a + dir * (s1 + 0.5f) + side * (0.85f * e);
                p1.y = Mathf.Lerp(a.y, b.y, (s1 + 0.5f) / hLen);
                Vector3 mid = (p0 + p1) * 0.5f + Vector3.up * 0.75f;
                float d = (p1 - p0).magnitude;
                // LookRotation aligns the box's z axis with the sloped line p0→p1, so a box of
                // depth d spans the whole railing 0.75 above it.
                Quaternion cr = Quaternion.LookRotation((p1 - p0).normalized, Vector3.up);
                MapOBox(mid, new Vector3(0.1f, 0.1f, d), cr, cordaC, lit, 1f);
                if (style == 0)
                    MapOBox(mid - Vector3.up * 0.35f, new Vector3(0.06f, 0.06f, d), cr, Hex("c8b07a"), false, 1f);
                // With d = 7.2 this gives round(3)+1 = 4 posts at fractions 0, 1/3, 2/3 and 1; the
                // minimum of 2 keeps segs-1 from being zero in the division.
                int segs = Mathf.Max(2, Mathf.RoundToInt(d / 2.4f) + 1);
                for (int sIx = 0; sIx < segs; sIx++) {
                    Vector3 o2 = Vector3.Lerp(p0, p1, sIx / (float)(segs - 1));
                    Vector3 post = o2 + Vector3.up * 0.4f;
                    MapBox(post, new Vector3(0.18f, 0.95f, 0.18f), style == 3 ? Hex("2e2626") : style == 2 ? Hex("2a1e40") : Hex("6a4428"), false);
                    // Non-classic styles get a lit cap of the rope colour on every other post,
                    // starting with the first.
                    if (style != 0 && sIx % 2 == 0)
                        MapBox(o2 + Vector3.up * 0.98f, new Vector3(0.24f, 0.2f, 0.24f), cordaC, true);
                    // The column's centre (y-1.6)/2 and height y+1.6 make it run from y = -1.6 up
                    // to the post base; for o2.y = 2 the centre is 0.2 and the height 3.6. Sky
                    // maps and style 2 skip it.
                    if (!mapDef.sky && style != 2)
                        MapBox(new Vector3(o2.x, (o2.y - 1.6f) * 0.5f, o2.z), new Vector3(0.22f, Mathf.Max(0.4f, o2.y + 1.6f), 0.22f), Hex("4a3424"), false);
                }
            }
            // ---- clássico: bandeirinha no meio ----
            if (style == 0 && r.NextDouble() < 0.5) {
                Vector3 mp = a + dir * ((s0 + s1) * 0.5f) + side * 0.85f; mp.y = Mathf.Lerp(a.y, b.y, 0.5f);
                MapBox(mp + Vector3.up * 1.15f, new Vector3(0.08f, 0.5f, 0.08f), Hex("6a4428"), false);
                MapBox(mp + Vector3.up * 1.45f + side * 0.12f, new Vector3(0.26f, 0.3f, 0.26f), Hex("fff0b0"), true);
            }
        }

        void MapDeckUnderSpace(PSpace sp, System.Random r) {
            Vector3 p = sp.pos;
            int style = MapBridgeStyle;
            // Sky maps get three shrinking cloud boxes and a thin lit rim under the space, then
            // return before posts and deck are built.
            if (mapDef.sky) {
                MapBox(p + new Vector3(0, -0.4f, 0), new Vector3(2.6f, 0.6f, 2.6f), Hex("f4f8ff"), false);
                MapBox(p + new Vector3(0, -1.0f, 0), new Vector3(1.8f, 0.7f, 1.8f), Hex("dce8f8"), false);
                MapBox(p + new Vector3(0.2f, -1.6f, 0.1f), new Vector3(0.9f, 0.6f, 0.9f), Hex("c8d8f0"), false);
                MapBox(p + new Vector3(0, -0.12f, 0), new Vector3(2.7f, 0.06f, 2.7f), Hex("ffe9a0"), true);
                return;
            }
            // pilares nos quatro cantos; o estilo 2 desce bem mais fundo.
            Color post = style == 3 ? Hex("2e2626") : style == 2 ? Hex("2a1e40") : Hex("4a3424");
            for (int k = 0; k < 4; k++) {
                // k = 0..3 gives the corners (-,-), (-,+), (+,-), (+,+) at ±1.05 from the space
                // centre.
                float sx = k < 2 ? -1.05f : 1.05f; float sz = (k & 1) == 0 ? -1.05f : 1.05f;
                float ph = style == 2 ? 14f : 2.4f;
                // Centring at p.y - ph/2 puts each post's top at the space height; style 2 posts
                // reach 14 units down, all others 2.4.
                MapBox(new Vector3(p.x + sx, p.y - ph * 0.5f, p.z + sz), new Vector3(0.3f, ph, 0.3f), post, false);
            }
            // The 2.5-wide deck sits 0.12 below the space, and the posts at ±1.05 with 0.3 width
            // reach ±1.2, just under its edge.
            Vector3 dc = p + new Vector3(0, -0.12f, 0); Vector3 dsz = new Vector3(2.5f, 0.2f, 2.5f);
            // tampo do deck na cor do estilo.
            MapBox(dc, dsz, style == 3 ? Hex("4a4040") : style == 2 ? Hex("3a2c48") : style == 1 ? Hex("dff2ff") : Hex("8a5a32"), false);
        }

        static Texture2D MapSoft() {
            // The texture is static and built once; later calls return the cached instance.
            if (mapSoftTex != null) return mapSoftTex;
            var t = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.hideFlags = HideFlags.HideAndDontSave;
            mapSoftTex = t;
            for (int a = 0; a < 32; a++) for (int b = 0; b < 32; b++) {
                // Pixel centres map to -0.97..0.97 across the 32 pixels. Pixel 15 gives -0.031 on
                // both axes, a distance of 0.044 and alpha ≈ 0.91, while corner pixels lie beyond
                // distance 1 and get 0.
                float dx = (a + 0.5f) / 16f - 1f, dy = (b + 0.5f) / 16f - 1f;
                float c = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                // Colour stays white and only alpha falls off, squared so the edge fades more
                // softly than a linear cone.
                t.SetPixel(a, b, new Color(1, 1, 1, Mathf.Pow(c, 2f)));
            }
            // Apply uploads the SetPixel changes to the GPU; without it the materials would sample
            // unset data.
            t.Apply(); return t;
        }

        /// <summary>Materiais de água: shaders de Resources com recurso a unlit;
        /// névoa e brilho usam a textura suave.</summary>
        static void MapWaterMats() {
            // Only mapFallMat is checked, because all four materials are created together in this
            // method.
            if (mapFallMat != null) return;
            var fs = Resources.Load<Shader>("RennemexWaterfall");
            // Queues 3001, 3002, 3003 and 3006 all lie above Unity's Transparent queue of 3000, so
            // fall sheets draw first, then foam, mist and sparks.
            mapFallMat = fs != null && fs.isSupported
                ? new Material(fs) { renderQueue = 3001, hideFlags = HideFlags.HideAndDontSave }
                : new Material(VoxelFactory.Unlit(new Color(0.80f, 0.92f, 1f))) { hideFlags = HideFlags.HideAndDontSave };
            var fm = Resources.Load<Shader>("RennemexWaterFoam");
            mapFoamMat = fm != null && fm.isSupported
                ? new Material(fm) { renderQueue = 3002, hideFlags = HideFlags.HideAndDontSave }
                : new Material(VoxelFactory.Unlit(Color.white)) { hideFlags = HideFlags.HideAndDontSave };
            var ap = Resources.Load<Shader>("RennemexAlphaParticle");
            // If the alpha particle shader is missing or unsupported, Sprites/Default is used
            // instead.
            if (ap == null || !ap.isSupported) ap = Shader.Find("Sprites/Default");
            mapMistMat = new Material(ap) { mainTexture = MapSoft(), renderQueue = 3003, hideFlags = HideFlags.HideAndDontSave };
            var ad = Resources.Load<Shader>("RennemexAdditive");
            // The additive shader falls back to whatever shader the mist material ended up with.
            if (ad == null || !ad.isSupported) ad = ap;
            mapSparkMat = new Material(ad) { mainTexture = MapSoft(), renderQueue = 3006, hideFlags = HideFlags.HideAndDontSave };
        }

        /// <summary>Folha de malha presa ao tabuleiro, sem sombras nem probes.</summary>
        Renderer MapSheet(string name, Mesh m, Vector3 offset, Material mat) {
            // The object is parented with worldPositionStays false, so offset is applied relative
            // to boardRoot.
            var go = new GameObject(name); go.transform.SetParent(boardRoot, false);
            go.transform.localPosition = offset;
            go.AddComponent<MeshFilter>().sharedMesh = m;
            var rr = go.AddComponent<MeshRenderer>();
            rr.sharedMaterial = mat;
            rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; rr.receiveShadows = false;
            rr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off; rr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // Only the mesh is recorded for FreeMapMeshes; the GameObject stays under boardRoot.
            mapMeshes.Add(m);
            return rr;
        }
        void FreeMapMeshes() {
            // The != null test uses Unity's object comparison, so meshes that are already
            // destroyed are skipped; Destroy itself takes effect at the end of the frame.
            for (int i = 0; i < mapMeshes.Count; i++) if (mapMeshes[i] != null) Destroy(mapMeshes[i]);
            mapMeshes.Clear();
        }
        void SetSheetProps(Renderer rr, float seed, float flow, float layer, float glow) {
            // One block is shared by every sheet. Clear drops values left over from the previous
            // renderer, and SetPropertyBlock copies the values into the renderer, so reusing the
            // block is fine.
            if (mapMpb == null) mapMpb = new MaterialPropertyBlock();
            mapMpb.Clear(); mapMpb.SetFloat("_Fade", 1f); mapMpb.SetFloat("_Glow", glow);
            mapMpb.SetFloat("_Seed", seed); mapMpb.SetFloat("_Flow", flow);
            mapMpb.SetFloat("_Layer", layer);
            rr.SetPropertyBlock(mapMpb);
        }
        void BuildMapRibbons() {
            // Ribbons are built only when riverKind is 0.
            if (mapDef.riverKind != 0) return;
            MapWaterMats();
            for (int ri = 0; ri < mapDef.rivers.Length; ri++) {
                var rv = mapDef.rivers[ri];
                var path = SampleSpline(rv.p, false, 8);
                var v = new List<Vector3>(); var uvs = new List<Vector2>();
                var ch1 = new List<Vector4>(); var cols = new List<Color>();
                var tri = new List<int>();
                float run = 0f;
                for (int pi = 0; pi < path.Count; pi++) {
                    Vector2 c = path[pi];
                    // Each point takes the direction to the next point; the last point reuses the
                    // direction from the previous one.
                    Vector2 nrm = pi + 1 < path.Count ? path[pi + 1] - c : c - path[pi - 1];
                    // Repeated points give a near-zero direction, so Vector2.up stands in before
                    // Normalize to avoid a NaN offset.
                    if (nrm.sqrMagnitude < 1e-6f) nrm = Vector2.up; nrm.Normalize();
                    // (y, -x) turns the direction a quarter-turn to give the sideways offset, with
                    // a half-width of 0.95·w.
                    Vector2 off = new Vector2(nrm.y, -nrm.x) * (rv.w * 0.95f);
                    // run accumulates path length divided by 2.6, so the V coordinate advances by
                    // 1 every 2.6 units of river.
                    if (pi > 0) run += (c - path[pi - 1]).magnitude / 2.6f;
                    float surf = Mathf.Max(-0.62f, Q(LandH(c.x, c.y), 0.5f) - 0.5f);
                    // Points off land are put at the fixed -0.62 level, the same floor the Max
                    // applies on land.
                    if (!IsLand(c.x, c.y)) surf = -0.62f;
                    // Alpha ramps in at both ends: point 0 gets 0, point 1 gets 0.5 and point 2
                    // onward gets 1, mirrored from the last point.
                    float fade = Mathf.Clamp01(pi / 2f) * Mathf.Clamp01((path.Count - 1 - pi) / 2f);
                    for (int k = 0; k < 3; k++) {
                        // k = 0, 1, 2 gives ot 0, 0.5, 1, placing vertices at c - off, c and c +
                        // off.
                        float ot = k / 2f; Vector2 q = c + off * (ot * 2f - 1f);
                        v.Add(new Vector3(q.x, surf, q.y));
                        uvs.Add(new Vector2(ot, run)); ch1.Add(new Vector4(0, rv.w / 9f, 0, 0.25f));
                        cols.Add(new Color(1, 1, 1, fade));
                    }
                    if (pi + 1 < path.Count) for (int k = 0; k < 2; k++) {
                        // Each ring has 3 vertices, so ring pi starts at index pi*3; for pi = 0
                        // and k = 0 the quad is (0,3,1) and (1,3,4).
                        int a = pi * 3 + k, b = a + 3;
                        tri.Add(a); tri.Add(b); tri.Add(a + 1); tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                    }
                }
                var rm = new Mesh { name = "RioFesta" };
                rm.SetVertices(v); rm.SetUVs(0, uvs); rm.SetUVs(1, ch1); rm.SetColors(cols); rm.SetTriangles(tri, 0);
                rm.RecalculateNormals(); rm.RecalculateBounds();
                var rr = MapSheet("Rio", rm, Vector3.zero, mapFallMat);
                SetSheetProps(rr, ri * 7.3f, 0.8f, 0f, 0.15f);
            }
        }

        void BuildMapFall(MFall f, int idx) {
            MapWaterMats();
            Vector2 fwd = f.dir.normalized; Vector3 g = new Vector3(fwd.x, 0, fwd.y);
            // s is g turned a quarter-turn in the XZ plane, giving the sideways axis for the
            // sheet's width.
            Vector3 s = new Vector3(g.z, 0, -g.x);
            // ---- fita descendo (trajetória de queda) ----
            var rib = new List<Vector3>(); var run = new List<float>();
            // Fall simulation uses a 0.09 time step: horizontal speed 2.4 (0.216 per step),
            // gravity adding -0.882 to vv per step, and run0 counting elapsed time.
            float step = 2.4f, vv = 0f, dist = 0f, y = f.top.y, run0 = 0f;
            rib.Add(f.top); run.Add(0f);
            bool sky = mapDef.sky;
            // The 60-ring cap ends the loop even if the bottom is not reached; if top.y is already
            // at or below bottom, only the top ring exists.
            while (y > f.bottom && rib.Count < 60) {
                run0 += 0.09f; vv -= 0.882f; dist += step * 0.09f; y += vv * 0.09f;
                Vector3 c = f.top + g * dist; c.y = Mathf.Max(f.bottom, y);
                // grava um anel quando se afasta o bastante do último, e sempre ao bater no fundo
                if ((c - rib[rib.Count - 1]).sqrMagnitude > 0.8f || y <= f.bottom) { rib.Add(c); run.Add(run0); }
            }
            // L has a floor of 0.5 so ru stays finite when the fall is very short.
            int M = rib.Count; float L = Mathf.Max(0.5f, run[M - 1]);
            var v = new List<Vector3>(); var uvs = new List<Vector2>(); var ch1 = new List<Vector4>();
            var cols = new List<Color>(); var tri = new List<int>();
            float hw = f.width * 0.5f;
            for (int pi = 0; pi < M; pi++) {
                float rn = run[pi], ru = Mathf.Clamp01(rn / L);
                // The sheet widens linearly by up to 35% toward the bottom.
                float wHalf = hw * (1f + ru * 0.35f);
                // The lip bulges forward up to 0.4 along g, peaking at run 0.4 and back to zero
                // from run 0.8 on; (1 - os²) keeps the edges flat.
                float arc = 0.4f * Mathf.Sin(Mathf.Clamp01(rn / 0.8f) * Mathf.PI);
                // céu: some ao longo da queda; senão esmaece nos últimos anéis.
                float fade = (sky ? Mathf.Clamp01((1f - ru) * 2.5f) : Mathf.Clamp01((M - 1 - pi) / 2f)) * Mathf.Clamp01(pi / 1.2f + 0.3f);
                for (int k = 0; k < 5; k++) {
                    // Five vertices per ring, with ot 0, 0.25 … 1 and os from -1 to 1 across the
                    // width.
                    float ot = k / 4f, os = (ot - 0.5f) * 2f;
                    v.Add(rib[pi] + s * (os * wHalf) + g * (arc * (1f - os * os)));
                    uvs.Add(new Vector2(ot, rn)); ch1.Add(new Vector4(ru, f.width / 9f, 1f, 0f));
                    cols.Add(new Color(1, 1, 1, fade));
                }
                if (pi + 1 < M) for (int k = 0; k < 4; k++) {
                    // Each ring has 5 vertices, so indices step by 5 between rings and each
                    // segment gets 4 quads.
                    int a = pi * 5 + k, b = a + 5;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1); tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            }
            var fm = new Mesh { name = "CachoeiraFesta" };
            fm.SetVertices(v); fm.SetUVs(0, uvs); fm.SetUVs(1, ch1); fm.SetColors(cols);
            fm.SetTriangles(tri, 0); fm.RecalculateNormals(); fm.RecalculateBounds();
            var fr = MapSheet("Cachoeira", fm, Vector3.zero, mapFallMat);
            SetSheetProps(fr, idx * 5.1f, 1f, 0f, 0.35f);
            // The same mesh is drawn again 0.5 behind and 0.1 lower as a back layer, with its own
            // seed, slower flow, layer 1 and weaker glow.
            var bk = MapSheet("CachoeiraFundo", fm, -g * 0.5f + Vector3.down * 0.1f, mapFallMat);
            SetSheetProps(bk, idx * 5.1f + 17.3f, 0.82f, 1f, 0.2f);
            // ---- rochas nas margens do topo + laje de grama ----
            Color cr = TRock(1), cg2 = boardTheme == 1 ? Hex("8ad86a") : Hex("5f8f45");
            // sd takes -1 and +1, placing one rock just outside each edge of the top.
            for (int sd = -1; sd <= 1; sd += 2) MapBox(f.top - g * 0.3f + Vector3.down * 0.2f + s * (hw + 0.45f) * sd, new Vector3(0.9f, 1.3f, 0.9f), cr, false);
            MapBox(f.top - g * 0.2f + Vector3.down * 0.55f, new Vector3(f.width + 0.6f, 0.3f, 1.1f), cg2, false);
            if (sky) {
                // céu: névoa no meio da queda, sem espuma no fundo.
                var mis = MapPs("Nevoa", rib[Mathf.Min(M - 1, M / 2)], mapMistMat);
                var mm = mis.main; mm.maxParticles = 40;
                mm.startLifetime = new ParticleSystem.MinMaxCurve(2.5f, 4f);
                mm.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.2f);
                mm.startSize = new ParticleSystem.MinMaxCurve(3f, 6f);
                mm.startColor = new ParticleSystem.MinMaxGradient(new Color(1, 1, 1, 0.22f));
                var ms = mis.shape; ms.shapeType = ParticleSystemShapeType.Sphere; ms.radius = f.width;
                var em = mis.emission; em.rateOverTime = 8f;
                var coEf = mis.colorOverLifetime; coEf.enabled = true;
                coEf.color = new ParticleSystem.MinMaxGradient(MapFade(0f, 0.3f, 0.3f));
                mis.Play();
            }
            // ---- fundo: disco de espuma em anéis + névoa + borrifos + brilho ----
            else {
            { var fp = rib[M - 1];
            var foam = new GameObject("Espuma"); foam.transform.SetParent(boardRoot, false);
            // The world position is set after parenting, so the foam lies 0.06 above f.bottom
            // wherever boardRoot is.
            foam.transform.position = new Vector3(fp.x, f.bottom + 0.06f, fp.z);
            float fdz = f.width * 1.4f + 2.6f;
            foam.transform.localScale = new Vector3(fdz, 1f, fdz);
            foam.AddComponent<MeshFilter>().sharedMesh = MapDisc();
            var rrf = foam.AddComponent<MeshRenderer>(); rrf.sharedMaterial = mapFoamMat;
            rrf.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; rrf.receiveShadows = false;
            if (mapMpb == null) mapMpb = new MaterialPropertyBlock();
            mapMpb.Clear(); mapMpb.SetFloat("_Fade", 1f); mapMpb.SetFloat("_Glow", 0.3f);
            mapMpb.SetFloat("_Seed", idx * 3f);
            // With width 3, fdz is 6.8 and the foam radius is 3.5/6.8 ≈ 0.51, clamped to 0.15..0.8
            // of the disc.
            mapMpb.SetFloat("_FoamR", Mathf.Clamp((f.width * 0.7f + 1.4f) / fdz, 0.15f, 0.8f));
            mapMpb.SetFloat("_Rings", 4f);
            rrf.SetPropertyBlock(mapMpb);
            // névoa baixa no vale
            var mis = MapPs("Nevoa", fp + Vector3.up * 0.4f, mapMistMat);
            var mm = mis.main; mm.maxParticles = 60;
            mm.startLifetime = new ParticleSystem.MinMaxCurve(2.2f, 3.6f);
            mm.startSpeed = new ParticleSystem.MinMaxCurve(1f, 2.6f);
            mm.startSize = new ParticleSystem.MinMaxCurve(f.width * 0.5f + 1.6f, f.width + 3.4f);
            mm.startColor = new ParticleSystem.MinMaxGradient(new Color(1, 1, 1, 0.24f));
            // Negative gravity makes the mist drift slowly upward; the start rotation covers 0 to
            // about 2π.
            mm.gravityModifier = -0.05f; mm.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.28f);
            var ms = mis.shape; ms.shapeType = ParticleSystemShapeType.Hemisphere; ms.radius = f.width * 0.5f + 0.8f;
            var coEf = mis.colorOverLifetime; coEf.enabled = true;
            coEf.color = new ParticleSystem.MinMaxGradient(MapFade(0f, 0.32f, 0.25f));
            var soEf = mis.sizeOverLifetime; soEf.enabled = true;
            // Each particle grows from 0.6 to 1.7 times its start size over its life.
            soEf.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.6f, 1f, 1.7f));
            var meEf = mis.emission; meEf.rateOverTime = 14f;
            mis.Play();
            // borrifos do impacto
            var spr = MapPs("Borrifos", fp + Vector3.up * 0.2f, mapMistMat);
            var sm = spr.main; sm.maxParticles = 120;
            sm.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
            sm.startSpeed = new ParticleSystem.MinMaxCurve(2.5f, 6f);
            sm.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.7f);
            sm.gravityModifier = 1.1f; sm.startColor = new ParticleSystem.MinMaxGradient(new Color(1, 1, 1, 0.8f));
            var ss = spr.shape; ss.shapeType = ParticleSystemShapeType.Hemisphere; ss.radius = f.width * 0.45f + 0.5f;
            var coSp = spr.colorOverLifetime; coSp.enabled = true;
            coSp.color = new ParticleSystem.MinMaxGradient(MapFade(0.85f, 0.5f, 0.6f));
            // The spray rate scales with width: width 3 gives 27 per second, and the clamp holds
            // it between 20 and 60.
            var seSp = spr.emission; seSp.rateOverTime = Mathf.Clamp(f.width * 9f, 20, 60);
            spr.Play();
            // brilho colorido no fundo
            var glt = MapPs("BrilhoNevoa", fp + Vector3.up * 1.4f, mapSparkMat);
            var gm = glt.main; gm.maxParticles = 30;
            // The longest lifetime comes from CineDur.
            gm.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, CineDur);
            gm.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.2f);
            gm.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.4f);
            var gs = glt.shape; gs.shapeType = ParticleSystemShapeType.Sphere; gs.radius = f.width * 0.6f + 1.6f;
            var coGl = glt.colorOverLifetime; coGl.enabled = true;
            var grad = new Gradient();
            // Colour moves through a rainbow over each particle's life, while alpha rises to 0.5
            // and fades to 0 at death.
            grad.SetKeys(new[] { new GradientColorKey(new Color(1f, .55f, .55f), 0f),
                new GradientColorKey(new Color(1f, .95f, .5f), 0.3f), new GradientColorKey(new Color(.55f, 1f, .6f), 0.55f),
                new GradientColorKey(new Color(.5f, .85f, 1f), 0.8f), new GradientColorKey(new Color(.8f, .6f, 1f), 1f) },
                new[] { new GradientAlphaKey(0f,0f), new GradientAlphaKey(0.5f,0.3f), new GradientAlphaKey(0.35f,0.7f), new GradientAlphaKey(0f,1f) });
            coGl.color = new ParticleSystem.MinMaxGradient(grad);
            var seGl = glt.emission; seGl.rateOverTime = 8f;
            glt.Play();
            // Impact points are recorded only for non-sky falls, since the sky branch builds no
            // foam.
            mapFallSpots.Add(fp); }
            }
        }
        ParticleSystem MapPs(string name, Vector3 pos, Material mat) {
            var go = new GameObject(name); go.transform.SetParent(boardRoot, false); go.transform.position = pos;
            // Particle systems play on awake by default, so it is stopped and cleared at once;
            // Unity also rejects setting duration while a system is playing.
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // World simulation space keeps emitted particles where they were spawned even if the
            // board moves; the caller configures the system and then calls Play.
            var main = ps.main; main.loop = true; main.duration = 4f; main.simulationSpace = ParticleSystemSimulationSpace.World; main.playOnAwake = false;
            var rr = ps.GetComponent<ParticleSystemRenderer>(); rr.sharedMaterial = mat;
            rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; rr.receiveShadows = false;
            return ps;
        }
    }
}
