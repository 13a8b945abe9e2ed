/*
 * Builds the golden light effects and inhabitants of Aurivantus: a falling wall of light, a rune
 * particle rain, a portal swirl, a walkable light stair with colliders and glowing edges, a rune
 * aurora arc, and the patrolling citizens and NPCs. Each mesh is built from vertex, colour, UV and
 * index lists and drawn in the transparent queue, mostly with an additive shader loaded from
 * Resources, with Sprites/Default as the fallback. Two rune textures are generated from the
 * AGlyphs pattern table and cached in fields. The light wall and stair line materials are both
 * collected in auriScroll. Objects hang under auriNear, auriRoot or a parent the caller passes in,
 * the stair needs auriStN and auriStZTop to be set first, and every random choice comes from the
 * shared arng.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /* === FLUXO DOURADO ENTRE O OLIMPO E AURIVANTUS === */
        void AuriLightFall(Vector3 top, Vector3 outDir, float width, float len, Transform parent)
        {
            // The gold sheet is built first from the same top, direction, width and length; its
            // boolean argument is whether parent is auriFar, so the sheet variant depends on which
            // root the fall is built under.
            AuriGoldSheet(top, outDir, width, len, 2.5f, NormDmg, parent == auriFar, 1f, true);
            // Wall of light: translucent front sheet hanging in the archway span.
            var fGo = new GameObject("CachoeiraDeLuz"); fGo.transform.SetParent(parent, false);
            // Half-width of the light wall, perpendicular to outDir in the horizontal plane, so
            // each row spans 0.48 × width. If outDir is vertical the cross product is zero and
            // every row collapses to a point.
            var across = Vector3.Cross(Vector3.up, outDir).normalized * (width * 0.24f);
            // Ten segments give eleven rows of two vertices each: 22 vertices and 120 indices.
            int fSeg = 10;
            var vs = new List<Vector3>(); var cs = new List<Color>();
            var uvs = new List<Vector2>(); var tris = new List<int>();
            for (int i = 0; i <= fSeg; i++)
            {
                float f = i / (float)fSeg;
                // Each row drops f·len below top and bows outward by sin(1.5f)·2.5 + 0.05, so the
                // offset is 0.05 at f = 0 and about 2.54 at f = 1.
                Vector3 c = top + Vector3.down * (f * len)
                    + outDir * (Mathf.Sin(f * 1.5f) * 2.5f + 0.05f);
                // Brightness falls with the square of f: 0.38 at the top, 0.285 at f = 0.5 and 0
                // at the bottom.
                float fade = Mathf.Clamp01(1f - f * f) * .38f;
                // The fade is baked into RGB while alpha stays at 1. Under an additive shader,
                // darker vertices read as more transparent and the bottom edge adds nothing.
                Color col = new Color(1f * fade, .80f * fade, .38f * fade, 1f);
                vs.Add(c - across); vs.Add(c + across);
                cs.Add(col); cs.Add(col);
                // V runs from 0 to 3 down the sheet, so the fall texture repeats three times along
                // its length.
                uvs.Add(new Vector2(0f, f * 3f)); uvs.Add(new Vector2(1f, f * 3f));
                if (i < fSeg)
                {
                    int b = i * 2;
                    // Each segment gets both windings, six indices front and six back, so the wall
                    // shows from either side without a double-sided shader.
                    tris.AddRange(new[] { b, b + 2, b + 1, b + 1, b + 2, b + 3,
                                          b, b + 1, b + 2, b + 1, b + 3, b + 2 });
                }
            }
            var fMesh = new Mesh { name = "auriFall" };
            fMesh.SetVertices(vs); fMesh.SetColors(cs); fMesh.SetUVs(0, uvs);
            fMesh.SetTriangles(tris, 0); fMesh.RecalculateBounds();
            fGo.AddComponent<MeshFilter>().sharedMesh = fMesh;
            var fr = fGo.AddComponent<MeshRenderer>();
            var sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null) sh = Shader.Find("Sprites/Default");
            // Queue 3010 sits in the transparent range, after the stair faces (3005) and the
            // aurora (3008) and before the rune particles (3012).
            var mat = new Material(sh) { mainTexture = FallTex(), renderQueue = 3010 };
            fr.sharedMaterial = mat; fr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            fr.receiveShadows = false;
            // Registered in auriScroll, the same list that later receives the stair line material.
            auriScroll.Add(mat);
        }
        // Runa da Aurora / Runa do Guardião: transparente, runa branca, tintada pelo sistema.
        static Texture2D AuriRuneTex() => auriRuneTex != null ? auriRuneTex : (auriRuneTex = AuriRuneAtlas(false));
        static Texture2D AuriRuneAtlas(bool mips)
        {
            // A 128-pixel square cut into 32-pixel cells holds 4 × 4 = 16 frames.
            const int cell = 32, g = 128;
            var t = new Texture2D(g, g, TextureFormat.RGBA32, mips)
            { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            var c = new Color[g * g];
            // Every pixel starts as transparent white, so glyph alpha is the only content and the
            // colour comes from whatever tints the texture.
            for (int i = 0; i < c.Length; i++) c[i] = new Color(1f, 1f, 1f, 0f);
            for (int f = 0; f < 16; f++)
            {
                // With fewer than 16 AGlyphs entries the glyphs repeat across frames. Each entry
                // is read as 5 row strings of at least 3 characters, and 'X' marks a filled cell.
                var gli = AGlyphs[f % AGlyphs.Length];
                // Frame f sits at cell column f % 4 and cell row f / 4; frame 6 starts at pixel
                // (64, 32).
                int ox = (f % 4) * cell, oy = (f / 4) * cell;
                for (int y = 0; y < cell; y++) for (int x = 0; x < cell; x++)
                {
                    // Maps pixel x 8..24 onto glyph columns 0..3, which leaves an 8-pixel margin
                    // on each side.
                    float gx = (x - 8f) / 16f * 3f;
                    // Y is flipped because texture row 0 is at the bottom. Cell rows 27 down to 3
                    // map onto glyph rows 0..5, so glyph row 0 is drawn at the top of the cell.
                    float gz = ((cell - 1 - y) - 4f) / 24f * 5f;
                    float a = 0f;
                    for (int row = 0; row < 5; row++) for (int col = 0; col < 3; col++)
                        if (gli[row][col] == 'X')
                        {
                            // Distance outside a box of half-size 0.32 × 0.42 around the filled
                            // cell's centre, measured in glyph units.
                            float dx = Mathf.Max(0, Mathf.Abs(gx - (col + .5f)) - 0.32f);
                            float dz = Mathf.Max(0, Mathf.Abs(gz - (row + .5f)) - 0.42f);
                            float d = Mathf.Sqrt(dx * dx + dz * dz);
                            // Alpha falls linearly to zero 0.3125 units beyond the box. A pixel
                            // 0.5 units right of a cell centre has dx = 0.18 and alpha 0.424.
                            // Taking the maximum merges neighbouring cells into one stroke.
                            a = Mathf.Max(a, Mathf.Clamp01(1f - d * 3.2f)); // bisel
                        }
                    c[(oy + y) * g + ox + x] = new Color(1f, 1f, 1f, a);
                }
            }
            // Apply uploads the pixels and generates mipmaps only when mips is true.
            t.SetPixels(c); t.Apply(mips);
            return t;
        }
        // Rune rain: slow drift; the texture has 16 frames in 4x4 and each particle picks one,
        // so the sky reads as thousands of different runes without a mat each.
        ParticleSystem AuriRunePs(Vector3 center, Vector3 size, float rate, Transform parent)
        {
            var go = new GameObject("Runas"); go.transform.SetParent(parent, false);
            go.transform.position = center;
            // A newly added system plays on awake by default, and Unity does not allow
            // main.duration to change while it plays. It is therefore stopped and cleared before
            // configuration and restarted by the Play call at the end.
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // No more than 120 particles live at once, whatever rate the caller passes.
            var main = ps.main; main.loop = true; main.duration = 4f; main.maxParticles = 120;
            main.startLifetime = new ParticleSystem.MinMaxCurve(3f, 5.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(.2f, .6f);
            main.startSize = new ParticleSystem.MinMaxCurve(.35f, .75f);
            // Each particle's start colour is picked between the two gold tones, and the white
            // rune texture takes that tint.
            main.startColor = new ParticleSystem.MinMaxGradient(C("ffd060"), C("FFF7E7"));
            main.gravityModifier = -.06f; // gentle rise
            // World simulation keeps emitted runes where they spawned even if the parent moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var em = ps.emission; em.rateOverTime = rate;
            // Particles spawn inside a box of the given size, centred on center and turned by the
            // object's rotation.
            var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Box; sh.scale = size;
            var col = ps.colorOverLifetime; col.enabled = true;
            var gr = new Gradient();
            // Alpha fades in over the first 15% of life, eases to 0.8 by 70% and then fades out,
            // so runes neither pop in nor pop out.
            gr.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .15f),
                        new GradientAlphaKey(.8f, .7f), new GradientAlphaKey(0, 1) });
            col.color = new ParticleSystem.MinMaxGradient(gr);
            var noise = ps.noise; noise.enabled = true;
            noise.strength = .35f; noise.frequency = .4f;
            var tex = ps.textureSheetAnimation;
            tex.enabled = true; tex.numTilesX = 4; tex.numTilesY = 4;
            tex.animation = ParticleSystemAnimationType.WholeSheet;
            // A constant frameOverTime of zero holds the frame, and startFrame draws a value from
            // 0 up to just under 16. Each particle therefore keeps one of the 16 runes for its
            // whole life.
            tex.frameOverTime = new ParticleSystem.MinMaxCurve(0f);
            tex.startFrame = new ParticleSystem.MinMaxCurve(0f, 15.99f);
            tex.cycleCount = 1;
            var ren = go.GetComponent<ParticleSystemRenderer>();
            var asAdd = Resources.Load<Shader>("RennemexAdditive");
            // Each call creates its own material from the additive shader or the Sprites/Default
            // fallback; queue 3012 draws the runes after the other gold effects here.
            ren.sharedMaterial = new Material(asAdd != null ? asAdd : Shader.Find("Sprites/Default"))
            { mainTexture = AuriRuneTex(), renderQueue = 3012 };
            ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; ren.receiveShadows = false;
            ps.Play();
            return ps;
        }
        void AuriPortalSwirl(Vector3 p, float scale, Transform parent)
        {
            // Position is set after parenting with worldPositionStays false, so p is treated as a
            // world position whatever the parent's transform.
            var go = new GameObject("PortalDourado"); go.transform.SetParent(parent, false);
            go.transform.position = p;
            go.transform.rotation = Quaternion.identity;
            var fx = go.AddComponent<RaidPortalFx>();
            fx.Build(C("fff2a0"), scale, C("fff2a0"), false);
            fx.activeDist = 260f; // efeito visto do Olimpo
        }
        void AuriLightStairFx()
        {
            // When the step count is zero or negative, nothing is built, not even colliders.
            int n = auriStN;
            if (n <= 0) return;
            float zTop = auriStZTop;
            // The collider, face and line objects all share this origin with identity rotation, so
            // every step coordinate below is an offset from it.
            var orig = AW(0f, 0f, 0f);
            // Colisão mínima: uma caixa maciça de chão + uma barreira fina em cada aresta dos degraus.
            var cgo = new GameObject("EscadaDeLuzColisao");
            cgo.transform.SetParent(auriNear, false);
            cgo.transform.position = orig; cgo.transform.rotation = Quaternion.identity;
            // Step k has its top at y = −0.5k and spans 1.5 in z from zTop + 1.5k; for k = 2 that
            // is y = −1 and z from zTop + 3 to zTop + 4.5.
            for (int k = 0; k < n; k++)
            {
                float y = -k * .5f, zFront = zTop + k * 1.5f, zCenter = zFront + .75f;
                var floor = cgo.AddComponent<BoxCollider>();
                // The floor box is 12 wide, centred on x = 0, with its top face exactly at the
                // step height.
                floor.center = new Vector3(0, y - .35f, zCenter); floor.size = new Vector3(12f, .7f, 1.5f);
                foreach (float sd in new[] { -1f, 1f })
                {
                    var barrier = cgo.AddComponent<BoxCollider>();
                    // The barriers at x = ±6.2 are 0.3 thick, covering 6.05 to 6.35 just outside
                    // the walkable edge, and rise 1.3 above the step top.
                    barrier.center = new Vector3(sd * 6.2f, y + .65f, zCenter);
                    barrier.size = new Vector3(.3f, 1.3f, 1.5f);
                }
            }
            // Faces translúcidas de cada degrau e linhas de luz ao longo das arestas e dos desníveis.
            var verts = new List<Vector3>(); var cols = new List<Color>(); var tris = new List<int>();
            // These lists are only assigned later. C# checks definite assignment at each call of
            // Line, so they must be created before the first Line call.
            List<Vector3> lv; List<Color> lc; List<Vector2> luv; List<int> lt;
            // Appends one single-sided quad: c0 colours p0 and p1, c1 colours p2 and p3, giving a
            // gradient between those two edges.
            void Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Color c0, Color c1)
            {
                int b = verts.Count;
                verts.Add(p0); verts.Add(p1); verts.Add(p2); verts.Add(p3);
                cols.Add(c0); cols.Add(c0); cols.Add(c1); cols.Add(c1);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2); tris.Add(b);
                tris.Add(b + 2); tris.Add(b + 3);
            }
            // Appends a thin strip from a to bp, widened by across, which is split evenly to each
            // side.
            void Line(Vector3 a, Vector3 bp, Vector3 across, Color col)
            {
                int b = lv.Count;
                // V starts from a weighted sum of the start point, which staggers the texture
                // phase between strips, and grows by 0.25 per unit of length. A strip from (6, 0,
                // 10) of length 1.5 runs v from 1.675 to 2.05.
                float t0 = (a.x * 0.7f + a.y * 0.37f + a.z * 0.25f) * 0.25f;
                float t1 = t0 + (bp - a).magnitude * 0.25f;
                Vector3 h = across * 0.5f;
                lv.Add(a - h); lv.Add(a + h); lv.Add(bp + h); lv.Add(bp - h);
                lc.Add(col); lc.Add(col); lc.Add(col); lc.Add(col);
                luv.Add(new Vector2(0f, t0)); luv.Add(new Vector2(1f, t0));
                luv.Add(new Vector2(1f, t1)); luv.Add(new Vector2(0f, t1));
                // Both windings are emitted so each strip shows from either side.
                lt.Add(b); lt.Add(b + 2); lt.Add(b + 1);
                lt.Add(b); lt.Add(b + 3); lt.Add(b + 2);
                lt.Add(b); lt.Add(b + 1); lt.Add(b + 2);
                lt.Add(b); lt.Add(b + 2); lt.Add(b + 3);
            }
            var face = new Color(1f, .84f, .42f, .30f);   // topo: névoa amarelada do Olimpo
            var west = new Color(1f, .9f, .56f, .45f);
            var side = new Color(1f, .76f, .28f, .12f);
            var edge = new Color(1f, .86f, .46f, .36f);
            for (int k = 0; k < n; k++)   // topo, espelho e laterais de cada degrau
            {
                float y = -k * .5f, yLow = y - .5f, z0 = zTop + k * 1.5f, z1 = z0 + 1.5f;
                // Top face: face colour along the front edge at z0 and west colour along the back
                // edge at z1.
                Quad(new Vector3(-6, y, z0), new Vector3(6, y, z0), new Vector3(6, y, z1), new Vector3(-6, y, z1), face, west);
                // Riser at the back edge z1, dropping 0.5 to the next step's height, with the side
                // colour at the bottom and the edge colour at the top.
                Quad(new Vector3(-6, yLow, z1), new Vector3(6, yLow, z1), new Vector3(6, y, z1), new Vector3(-6, y, z1), side, edge);
                // Side walls of each step at x = ±6, with the same bottom-to-top gradient.
                foreach (float sd in new[] { -1f, 1f })
                    Quad(new Vector3(sd * 6, yLow, z0), new Vector3(sd * 6, yLow, z1),
                        new Vector3(sd * 6, y, z1), new Vector3(sd * 6, y, z0), side, edge);
            }
            var sgo = new GameObject("EscadaDeLuz"); sgo.transform.SetParent(auriNear, false);
            sgo.transform.position = orig; sgo.transform.rotation = Quaternion.identity;
            var dm = new Mesh { name = "auriLightStair" };
            // Each step adds 16 vertices, so 32-bit indices switch on only beyond 4062 steps;
            // below that the default 16-bit format holds.
            if (verts.Count > 65000) dm.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            dm.SetVertices(verts); dm.SetColors(cols); dm.SetTriangles(tris, 0);
            dm.RecalculateBounds();
            sgo.AddComponent<MeshFilter>().sharedMesh = dm;
            var sr = sgo.AddComponent<MeshRenderer>();
            // Sprites/Default blends by vertex alpha with no texture, so the faces' 0.12–0.45
            // alphas set how translucent they are. Queue 3005 draws them before the additive
            // lines.
            sr.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { renderQueue = 3005 };
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; sr.receiveShadows = false;
            // Linhas: degraus, contorno vertical da laje e soleiras, mais as linhas de extensão
            // que seguem na mesma marcha além do último degrau.
            lv = new List<Vector3>(); lc = new List<Color>();
            luv = new List<Vector2>(); lt = new List<int>();
            var bar = new Color(1f, .88f, .50f, 1f);   // chão, barreira alta, soleiras e arestas de cima
            var low = new Color(.95f, .72f, .30f, 1f); // linhas laterais e de extensão
            for (int k = 0; k < n; k++)
            {
                // Each step gets eight strips, 32 vertices: two along the back edge and three on
                // each side.
                float y = -k * .5f, yLow = y - .5f, z0 = zTop + k * 1.5f, z1 = z0 + 1.5f;
                // chão na escala da colisão e espessura das linhas dos outros pisos
                Line(new Vector3(-6, y + .012f, z1 - .07f), new Vector3(6, y + .012f, z1 - .07f), new Vector3(0, 0, .14f), bar);
                // The 0.012 offsets lift each strip just off the face it lies on so the two do not
                // share depth; this strip lies on the riser just below the step's top edge.
                Line(new Vector3(-6, y - .07f, z1 + .012f), new Vector3(6, y - .07f, z1 + .012f), new Vector3(0, .14f, 0), bar);
                foreach (float sd in new[] { -1f, 1f })
                {
                    float xe = sd * 6.012f;
                    // Runs along each side wall just under the top; the next strip is the vertical
                    // edge where the side meets the riser.
                    Line(new Vector3(xe, y - .07f, z0), new Vector3(xe, y - .07f, z1), new Vector3(0, .14f, 0), low);
                    Line(new Vector3(xe, y - .5f, z1 - .07f), new Vector3(xe, y, z1 - .07f), new Vector3(0, 0, .14f), low);
                    // soleira: o início de queda, para bater o olho de longe sem caminhar até a beirada
                    Line(new Vector3(sd * 5.93f, y + .012f, z0), new Vector3(sd * 5.93f, y + .012f, z1), new Vector3(.14f, 0, 0), low);
                }
            }
            // Linhas de extensão na mesma altura e na mesma marcha: o degrau físico termina, o olho continua.
            float zBottom = zTop + n * 1.5f, yBottom = -n * .5f;
            // zBottom and yBottom are the front z and height one step past the last step, so these
            // strips run the full slope. For n = 10 they go from (±6.012, −0.6, zTop) down to
            // (±6.012, −5.6, zTop + 15).
            foreach (float sd in new[] { -1f, 1f })
            {
                Line(new Vector3(sd * 6.012f, -.6f, zTop), new Vector3(sd * 6.012f, yBottom - .6f, zBottom), new Vector3(0, .22f, 0), low);
                // The inner strips sit 1.1 lower and are narrower; multiplying the colour by 0.6
                // scales alpha as well as RGB.
                Line(new Vector3(sd * 5.4f, -1.7f, zTop), new Vector3(sd * 5.4f, yBottom - 1.7f, zBottom), new Vector3(0, .16f, 0), low * .6f);
            }
            var lgo = new GameObject("EscadaDeLuzLinhas"); lgo.transform.SetParent(auriNear, false);
            lgo.transform.position = orig; lgo.transform.rotation = Quaternion.identity;
            var ln = new Mesh { name = "auriLightStairLines" };
            // With 32 vertices per step plus 16 for the slope strips, 32-bit indices switch on
            // only beyond 2030 steps.
            if (lv.Count > 65000) ln.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            ln.SetVertices(lv); ln.SetColors(lc); ln.SetUVs(0, luv); ln.SetTriangles(lt, 0);
            ln.RecalculateBounds();
            lgo.AddComponent<MeshFilter>().sharedMesh = ln;
            var mr = lgo.AddComponent<MeshRenderer>();
            var aSh = Resources.Load<Shader>("RennemexAdditive");
            if (aSh == null) aSh = Shader.Find("Sprites/Default");
            // The lines use the same texture and queue as the light wall, and their material joins
            // auriScroll next to it.
            var lmat = new Material(aSh) { mainTexture = FallTex(), renderQueue = 3010 };
            mr.sharedMaterial = lmat; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            auriScroll.Add(lmat);
            // Rune rain coming down over the stairwell.
            float runLen = n * 1.5f, drop = n * .5f;
            // vlen is the length of the slope; for n = 10 the run is 15, the drop 5, and vlen is
            // about 15.81.
            float vlen = Mathf.Sqrt(runLen * runLen + drop * drop);
            // The emission box is centred at the slope's midpoint, raised 0.4, and is 12 wide to
            // match the floor.
            var rainGo = AuriRunePs(AW(0f, -drop * 0.5f + 0.4f, zTop + runLen * 0.5f),
                new Vector3(12f, 0.4f, vlen), Mathf.Clamp(n * 0.2f, 6f, 24f), auriNear);
            // Pitching by atan2(0.5, 1.5), about 18.4°, tilts the box's +z axis downward so it
            // follows the steps' gradient of 0.5 down per 1.5 forward.
            rainGo.transform.rotation = Quaternion.Euler(Mathf.Atan2(.5f, 1.5f) * Mathf.Rad2Deg, 0f, 0f);
        }

        /* === AURORA DE RUNAS: cúpula de ouro acima do Olimpo, runas nas faixas em P&B === */
        void AuriAuroraBuild()
        {
            // The texture is built once and cached, but each call still creates a new arc object
            // and material.
            if (auriAuroraTex == null)
            {
                const int W = 512, H = 64;
                var t = new Texture2D(W, H, TextureFormat.RGBA32, true)
                { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
                var cols = new Color[W * H];
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                    {
                        // A soft veil peaks at alpha 0.35 in the middle rows and falls to zero at
                        // the top and bottom rows.
                        float veu = Mathf.Pow(Mathf.Sin(y / (float)(H - 1) * Mathf.PI), 2f) * .35f;
                        // The strip is cut into 24-pixel cells: 21 whole cells across 512 pixels
                        // plus an 8-pixel remainder.
                        int cell = x / 24, inCell = x % 24;
                        // Consecutive cells step 7 places through AGlyphs, starting at 3 and
                        // wrapping by its length.
                        int gi = (cell * 7 + 3) % AGlyphs.Length;
                        var gli = AGlyphs[gi];
                        // Glyphs cover rows 20–43 and cell pixels 6–17, scaled to 5 rows by 3
                        // columns.
                        float gz = (y - 20f) / 24f * 5f, gx = (inCell - 6f) / 12f * 3f;
                        // The row index is flipped so glyph row 0 lands at the top. The bounds are
                        // tested first so the lookup never leaves the 5 × 3 grid, and the edges
                        // are hard, with no bevel.
                        float glyph = (gx >= 0 && gx < 3 && gz >= 0 && gz < 5 && gli[4 - (int)gz][(int)gx] == 'X') ? 1f : 0f;
                        // Glyph pixels add 0.9 to the veil before clamping, so they reach full
                        // alpha or close to it.
                        float a = Mathf.Clamp01(veu + glyph * .9f);
                        cols[y * W + x] = new Color(1f, 1f, 1f, a);
                    }
                t.SetPixels(cols); t.Apply();
                auriAuroraTex = t;
            }
            var go = new GameObject("AuroraDeRunas"); go.transform.SetParent(auriRoot, false);
            auriAurora = go.transform;
            var vs = new List<Vector3>(); var cs = new List<Color>();
            var uvs = new List<Vector2>(); var tris = new List<int>();
            // Forty segments sweep the angle from −0.9 to 2.4 radians, about 189° of an ellipse
            // with radius 150 in x and 120 in z, centred at (−20, −40).
            int segs = 40;
            for (int i = 0; i <= segs; i++)
            {
                float f = i / (float)segs;
                float ang = Mathf.Lerp(-0.9f, 2.4f, f);
                // Height wobbles by up to 10 around 120, highest near f = 0.26 and lowest near f =
                // 0.79.
                var c = AW(Mathf.Cos(ang) * 150f - 20f, 120f + Mathf.Sin(f * 6f) * 10f, Mathf.Sin(ang) * 120f - 40f);
                // Both colours are scaled by sin(fπ), so the arc's ends are black and fade to
                // nothing under additive blending.
                float fade = Mathf.Sin(f * Mathf.PI);
                var col = new Color(1f * fade, .80f * fade, .35f * fade, 1f);      // Base: ouro puro, sem azul
                var col2 = new Color(.45f * fade, 1f * fade, .6f * fade, 1f);       // Topo: verde
                // The ribbon is 18 tall, with gold on its lower edge and green on its upper edge.
                vs.Add(c + Vector3.down * 9f); vs.Add(c + Vector3.up * 9f);
                cs.Add(col); cs.Add(col2);
                // U runs to 12, so the repeating texture wraps twelve times along the arc, while V
                // maps the ribbon's height onto the texture's rows.
                uvs.Add(new Vector2(f * 12f, 0f)); uvs.Add(new Vector2(f * 12f, 1f));
                // Wound both ways like the light wall, so the aurora shows from inside and outside
                // the arc.
                if (i < segs) { int b = i * 2; tris.AddRange(new[] { b, b + 2, b + 1, b + 1, b + 2, b + 3, b, b + 1, b + 2, b + 1, b + 3, b + 2 }); }
            }
            var mesh = new Mesh { name = "auriAurora" };
            mesh.SetVertices(vs); mesh.SetColors(cs); mesh.SetUVs(0, uvs); mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            var sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null) sh = Shader.Find("Sprites/Default");
            var mat = new Material(sh) { mainTexture = auriAuroraTex, renderQueue = 3008 };
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            // The transform and material are kept in auriAurora and auriAuroraMat for other code
            // to reach.
            auriAuroraMat = mat;
        }
        /* === HABITANTES PRIMORDIAIS === */
        void AuriPeople()
        {
            // Four patrol rings: 12 nodes of radius 26 at z = 112, 8 nodes of radius 9 at height 8
            // and z = −112, and two rings of 10 nodes of radius 26 at x = ±100.
            var rngs = new List<List<Vector3>>();
            rngs.Add(AuriRing(0, 0, 112, 26f, 12));
            rngs.Add(AuriRing(0, 8, -112, 9f, 8));
            rngs.Add(AuriRing(-100, 0, 20, 26f, 10));
            rngs.Add(AuriRing(100, 0, 20, 26f, 10));
            foreach (var ring in rngs)
            {
                var edgesG = new List<int>[ring.Count];
                // Each node links to both ring neighbours, wrapping at the ends; with 12 nodes,
                // node 0 links to 1 and 11.
                for (int i = 0; i < ring.Count; i++) edgesG[i] = new List<int> { (i + 1) % ring.Count, (i + ring.Count - 1) % ring.Count };
                // Three citizens per ring, twelve in all. Start nodes are drawn independently, so
                // two citizens can begin on the same node, and the three on a ring share its node
                // list and edge array.
                for (int k = 0; k < 3; k++)
                {
                    int start = arng.Next(ring.Count);
                    var ci = AuriCitizen(ring[start]);
                    ci.nodes = ring; ci.edges = edgesG; ci.cur = start;
                }
            }
            // Every look, name, kind and start node draws from the shared arng, so adding or
            // reordering a draw changes every result after it.
            var equipo = PrimNpcLook(arng, 0);
            equipo.hairStyle = 67; equipo.hairO = C("e8edf5"); equipo.outfitStyle = 3;
            equipo.outfitO = C("E7E2D4"); equipo.accentO = C("e2b65a"); equipo.beard = 10; equipo.primFace = 3;
            equipo.runes = 5; equipo.runeColor = 1; equipo.bodyHeight = 2;
            var npc1 = MakeNpc("Arconte Valdrun", "Guardião de Aurivantus", auriThrone, equipo, OpenAuriArchonDialog);
            // Reparenting with worldPositionStays true keeps the NPC at auriThrone.
            npc1.transform.SetParent(auriNear, true);
            // The model root is turned to face world +z, and fixedFacing is set with it.
            npc1.model.root.rotation = Quaternion.LookRotation(Vector3.forward);
            npc1.fixedFacing = true;
            var equipaB = PrimNpcLook(arng, 1);
            equipaB.hairStyle = 69; equipaB.runeColor = 1;
            MakeNpc("Escriba Irsael", "Grande Biblioteca", AW(-88, 0, -10), equipaB, OpenAuriScribeDialog).transform.SetParent(auriNear, true);
            var equipoC = PrimNpcLook(arng, 0);
            equipoC.runeColor = 1;
            // Placed 7 along x and 2 along z from auriCircleDown, and parented under auriRoot
            // instead of auriNear.
            MakeNpc("Guardião do Círculo", "Subida para Aurivantus", auriCircleDown + new Vector3(7f, 0, 2f), equipoC, () =>
            {
                // Each run builds a fresh Dialog and assigns it to dialog; its first option calls
                // AuriTeleport(true) and its second calls Close.
                var d = new Dialog { title = "Guardião do Círculo", color = C("FFE17A") };
                d.text = "Lá em cima fica Aurivantus, o pedaço de terra que os Primordiais salvaram quando o mundo antigo caiu.\n" +
                    "Pise no círculo para subir, ou suba pela Escadaria Mágica do lado norte.";
                d.Add("Subir agora", () => AuriTeleport(true)); d.Add("Fechar", Close); dialog = d;
            }).transform.SetParent(auriRoot, true);
        }
        List<Vector3> AuriRing(float cx, float y, float cz, float r, int n)
        {
            var l = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                // Points sit at equal angles starting from the +x side and are lifted 0.1 above y
                // before AW. For r = 26 and n = 12, point 3 is at (cx, y + 0.1, cz + 26).
                float a = (float)i / n * Mathf.PI * 2f;
                l.Add(AW(cx + Mathf.Cos(a) * r, y + 0.1f, cz + Mathf.Sin(a) * r));
            }
            return l;
        }
        Citizen AuriCitizen(Vector3 pos)
        {
            // Names are drawn with replacement, so two citizens can share a name.
            string name = AuriNames[arng.Next(AuriNames.Length)];
            var go = new GameObject("Primordial_" + name); go.transform.SetParent(auriNear, false); go.transform.position = pos;
            var c = go.AddComponent<Citizen>();
            c.citizenName = name;
            // kind 0–6 (70%) gets a primordial look, 7–8 (20%) a random elf look, and 9 (10%) an
            // elf NPC look.
            int kind = arng.Next(10);
            var look = kind < 7 ? PrimNpcLook(arng, -1) : kind < 9 ? RandomElfLook(arng) : ElfNpcLook(arng, -1);
            c.model = VoxelFactory.BuildCharacter(go.transform, look, Gui.Accent);
            c.lines = AuriLines;
            CharLod.Attach(c.model, null);
            // Walking speed is drawn uniformly between 1.4 and 1.9.
            c.speed = 1.4f + (float)arng.NextDouble() * 0.5f;
            // Added to citizens; the caller fills in nodes, edges and cur afterwards.
            citizens.Add(c);
            return c;
        }
    }
}
