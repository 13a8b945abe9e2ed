/*
 * Builds and animates the floating city of Aurivantus: two NPC dialogs, a per-frame update that
 * switches its near and far versions and drives scrolling, rotation and mote effects, and
 * construction helpers. AuriGoldRect and AuriGoldSheet append golden-water vertices into the
 * auriGwNear and auriGwFar builders. AuriGoldWaterFinish then bakes those builders into meshes and
 * nulls them, so any later water call does nothing. AObGlyph records glyphs in auriInscrList, and
 * AuriInscriptionBuild later merges every recorded glyph into a single mesh under auriRoot.
 * Materials and textures are created lazily on first use and cached in fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ===== AURIVANTUS — sky city kingdom =====

        // AURIVANTUS quest dialogs
        void OpenAuriArchonDialog()
        {
            // A fresh Dialog is built on every call and shown by assigning it to the dialog field,
            // which replaces whatever dialog was open.
            var d = new Dialog { title = "Arconte Valdrun", color = C("FFC46B") };
            d.text = "Bem-vindo a Aurivantus, o que restou dos primeiros povos.\n" +
                     "Quando o mundo antigo caiu, nossos ancestrais ergueram este pedaço de terra " +
                     "com as runas do Obelisco, e aqui ele flutua desde então, guardando o que " +
                     "sabemos sobre o começo de tudo.";
            // The sub-dialog replaces the current one; its "Voltar" option calls
            // OpenAuriArchonDialog again, which rebuilds the root dialog from scratch instead of
            // restoring the old object.
            d.Add("Contar sobre o Grande Obelisco", () =>
            {
                var k = new Dialog { title = "O Grande Obelisco", color = C("FFC46B") };
                k.text = "Cada runa gravada nele é uma lembrança dos primeiros. A energia que corre " +
                         "dos rios dourados nasce em sua base e mantém Aurivantus no ar. Enquanto o " +
                         "Obelisco brilhar, a cidade não cai.";
                k.Add("Voltar", OpenAuriArchonDialog);
                k.Add("Fechar", Close);
                dialog = k;
            });
            // The blessing applies a Regen buff of 600 seconds with strength 0.12, plays a sound,
            // and closes the dialog.
            d.Add("Pedir a bênção das runas", () =>
            {
                // 10 minute regen
                AddBuff(BuffKind.Regen, 600f, "Bênção das Runas Primordiais", 0.12f);
                Sfx.Play(Snd.Heal, 0.8f, 0.9f, 0.06f);
                // The null check only skips the particle burst; the buff and the sound are still
                // applied when there is no player. The burst sits one unit above the player and is
                // emitted inside a NetSync.Local scope that is disposed right after the call.
                if (player != null)
                    using (NetSync.Scope ns = NetSync.Local()) Fx.Burst(player.transform.position + Vector3.up, C("A890D0"), 24, 5f, 0.1f, 0.5f, 3f, 0.6f);
                Close();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenAuriScribeDialog()
        {
            var d = new Dialog { title = "Escriba Irsael", color = C("FFEA5C") };
            d.text = "A Grande Biblioteca guarda os livros dos primeiros povos. Alguns são mais " +
                     "antigos que os próprios Lumerianos, e olhe que os elfos vivem muitas eras.\n" +
                     "O Livro dos Primeiros, lá no leste, nunca fecha: a luz que escorre dele é a " +
                     "memória do mundo.";
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Runs every frame with the player position pp; the city root is hidden while the player
        /// is in the sky or in a dungeon, and all other work is skipped then.
        /// </summary>
        void UpdateAurivantus(Vector3 pp)
        {
            if (auriRoot == null) return;
            // hidden while in the sky or in a dungeon
            bool show = !inSky && !inDungeon;
            // SetActive is called only when the state actually changes, so frames with no change
            // do no toggling.
            if (auriRoot.gameObject.activeSelf != show) auriRoot.gameObject.SetActive(show);
            if (!show) return;
            // Distance is horizontal only: AuriCenter is a Vector2 whose y holds the world z
            // coordinate, so height is ignored.
            float d = new Vector2(pp.x - AuriCenter.x, pp.z - AuriCenter.y).magnitude;
            bool near = d < AuriNearDist;
            // The near object is active inside AuriNearDist; the far object is its complement.
            if (auriNear.gameObject.activeSelf != near) auriNear.gameObject.SetActive(near);
            // activeSelf equal to near means auriFar is in the wrong state, so it is flipped to
            // !near.
            if (auriFar.gameObject.activeSelf == near) auriFar.gameObject.SetActive(!near); // exclusive: never both
            float t = Time.time;
            // Texture scrolling uses absolute Time.time, so it needs no per-frame state; null
            // entries in auriScroll are skipped.
            foreach (var m in auriScroll)
                if (m != null) m.mainTextureOffset = new Vector2(0, t * 0.9f);
            if (auriAuroraMat != null) auriAuroraMat.mainTextureOffset = new Vector2(-t * 0.02f, 0);
            // The ring turns 9 degrees per second, one full turn every 40 seconds.
            if (auriRing != null) auriRing.rotation = Quaternion.Euler(0, t * 9f, 0);
            // the aurora only shows within 4000m
            if (auriAurora != null) auriAurora.gameObject.SetActive(d < 4000f);
            AuriUpdateFx(pp, near, d);
            // motes rise off the obelisk's point while within 260m of it
            if (near && (pp - auriObeliskTop).sqrMagnitude < 260 * 260)
            {
                // The timer only counts down while the player is within range, so it keeps its
                // leftover value after the player leaves. A reset of 0.08 s allows at most about
                // 12.5 motes per second.
                auriMoteT -= Time.deltaTime;
                if (auriMoteT <= 0)
                {
                    auriMoteT = 0.08f;
                    using (NetSync.Scope ns = NetSync.Local())
                    {
                        // Each mote spawns within 8 m horizontally of the obelisk top and between
                        // 40 m below it and the top itself, then rises at 0.8 to 1.8 per second.
                        Vector2 o = UnityEngine.Random.insideUnitCircle * 8f;
                        Fx.Mote(auriObeliskTop + new Vector3(o.x, Random.Range(-40f, 0), o.y), Vector3.up * Random.Range(0.8f, 1.8f), C("FF9340"), new Color(1, 0.75f, 0.3f, 0), 0.16f, 4f, -0.05f);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the city was never built. Otherwise the point must pass AuriInside
        /// with margin -4 on its horizontal offset from AuriCenter, and its height must lie between
        /// 4 below and 120 above auriY0.
        /// </summary>
        public bool OnAurivantus(Vector3 p) =>
            auriRoot != null && AuriInside(p.x - AuriCenter.x, p.z - AuriCenter.y, -4) &&
            p.y > auriY0 - 4f && p.y < auriY0 + 120f;

        /// <summary>
        /// The arrival spot is 0.4 above auriPlaza and 16 along +z from it.
        /// </summary>
        public Vector3 AuriArrival => auriPlaza + new Vector3(0, 0.4f, 16);

        // flat-axis primitives for the far city
        void AFar(float x0, float y0, float z0, float x1, float y1, float z1, Color c, float glow = 0f)
        {
            // Nothing is recorded when af is null.
            if (af == null) return;
            // Alpha carries the glow strength when glow is positive and is 1 otherwise. The
            // corners are sorted below, so argument order does not matter, and far boxes never
            // collide.
            c.a = glow > 0f ? glow : 1f;
            af.Add(new WorldGen.Box
            {
                min = AW(Mathf.Min(x0, x1), Mathf.Min(y0, y1), Mathf.Min(z0, z1)),
                max = AW(Mathf.Max(x0, x1), Mathf.Max(y0, y1), Mathf.Max(z0, z1)),
                col = c, glow = glow > 0f, collide = false
            });
        }

        // one axis-aligned rect on a tower wall or keep facet:
        // axis: 0 = +Z (normal +z), 1 = -Z, 2 = +X, 3 = -X; plane = the face's world coordinate.
        // u runs along the face and v upward.
        void AFace(int axis, float plane, float u0, float v0, float u1, float v1, float depth,
                   Color c, float glow = 0f, bool far = false)
        {
            // Every case extends the box by depth along the face's outward normal. Axes 1 and 2
            // negate u so that u keeps running the same way as AuriFacePoint; for example, axis 1
            // with u from 2 to 5 covers x from -5 to -2.
            switch (axis)
            {
                case 0: AB(u0, v0, plane, u1, v1, plane + depth, c, false, glow, far); break;
                case 1: AB(-u1, v0, plane - depth, -u0, v1, plane, c, false, glow, far); break;
                case 2: AB(plane, v0, -u1, plane + depth, v1, -u0, c, false, glow, far); break;
                default: AB(plane - depth, v0, u0, plane, v1, u1, c, false, glow, far); break;
            }
        }

        // plane + u anchor of a face whose u increases with the angle at (cx, cz)
        static void AFaceFrame(int axis, float cx, float cz, float hw, out float plane, out float uc)
        {
            // The plane is the centre offset by the half-width along the face normal, and uc is
            // the centre expressed in that face's u. For example, axis 2 with cx=10, cz=4 and hw=3
            // gives plane 13 and uc -4, because u on a +X face is -z.
            switch (axis)
            {
                case 0: plane = cz + hw; uc = cx; break;
                case 1: plane = cz - hw; uc = -cx; break;
                case 2: plane = cx + hw; uc = -cz; break;
                default: plane = cx - hw; uc = cz; break;
            }
        }

        // coordinate just outside a face plane
        static float AOut(int axis, float plane, float d) => axis switch {
            0 => plane + d, 1 => plane - d, 2 => plane + d, _ => plane - d };

        // the inscription atlas with mips, built once
        static Texture2D AuriRuneTexMip() { if (auriRuneTexMip == null) auriRuneTexMip = AuriRuneAtlas(true); return auriRuneTexMip; }

        // an obelisk face glyph, also remembered for the merged inscription mesh
        void AObGlyph(int id, int axis, float plane, float u, float v, float cell, Color c)
        {
            // The glyph is drawn at once and also recorded. Only records present when
            // AuriInscriptionBuild runs end up in the merged mesh.
            AGlyph(id, axis, plane, u, v, cell, c, 1f, true);
            auriInscrList.Add(new AuriInscr { id = id, axis = axis, plane = plane, u = u, v = v, cell = cell });
        }

        // face point (U right, V up) at plane q on axis a
        Vector3 AuriFacePoint(int axis, float plane, float U, float V) => axis switch {
            0 => AW(U, V, plane), 1 => AW(-U, V, plane), 2 => AW(plane, V, -U), _ => AW(plane, V, U) };

        // ONE mesh for every inscription: plane quads nudged 0.17 out of their wall, uv into the
        // 4x4 rune atlas, one glow tint as vertex color; drawn with RennemexRuneGlow, or an
        // additive fallback.
        void AuriInscriptionBuild()
        {
            // Nothing is built when no glyph was recorded or there is no root.
            if (auriInscrList.Count == 0 || auriRoot == null) return;
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var c = new List<Color>(); var tri = new List<int>();
            var EL = new Color(1.0f, 0.80f, 0.42f);
            foreach (var r in auriInscrList)
            {
                // Wraps the id into 0..9 even when it is negative: -3 % 10 is -3, plus 10 gives 7,
                // and % 10 leaves 7. Only ten of the sixteen atlas cells are ever addressed.
                int id = ((r.id % 10) + 10) % 10;
                float pl = AOut(r.axis, r.plane, 0.17f); // the glyph lift (0.17 off the wall)
                // The quad spans u from -1.5 to +4.5 cells and v from -0.625 to 6.042 cells around
                // the anchor; with cell 0.4 that is 2.4 wide and about 2.67 tall.
                float u0 = r.u - 1.5f * r.cell, u1 = r.u + 4.5f * r.cell;
                float v0 = r.v - 0.625f * r.cell, v1 = r.v + 6.042f * r.cell;
                int vs = v.Count;
                v.Add(AuriFacePoint(r.axis, pl, u0, v0)); v.Add(AuriFacePoint(r.axis, pl, u1, v0));
                v.Add(AuriFacePoint(r.axis, pl, u1, v1)); v.Add(AuriFacePoint(r.axis, pl, u0, v1));
                // Picks a quarter-size atlas cell by column id%4 and row id/4; for example, id 6
                // gives u 0.5 and v 0.25.
                float su = (id % 4) * 0.25f, sv = (id / 4) * 0.25f;
                uv.Add(new Vector2(su, sv)); uv.Add(new Vector2(su + 0.25f, sv));
                uv.Add(new Vector2(su + 0.25f, sv + 0.25f)); uv.Add(new Vector2(su, sv + 0.25f));
                c.Add(EL); c.Add(EL); c.Add(EL); c.Add(EL);
                // Two triangles per quad, sharing the diagonal from vs to vs+2.
                tri.Add(vs); tri.Add(vs + 1); tri.Add(vs + 2); tri.Add(vs); tri.Add(vs + 2); tri.Add(vs + 3);
            }
            var go = new GameObject("InscricoesDoObelisco"); go.transform.SetParent(auriRoot, false);
            var mesh = new Mesh { name = "auriInscriptions" };
            mesh.SetVertices(v); mesh.SetUVs(0, uv); mesh.SetColors(c); mesh.SetTriangles(tri, 0); mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            var sh = Resources.Load<Shader>("RennemexRuneGlow");
            Material mat;
            // Render queue 3013 draws the inscriptions after the gold water (3002) and the
            // fountain pour (3001). If the glow shader is missing, the additive shader is tried
            // and then Sprites/Default.
            if (sh != null && sh.isSupported) { mat = new Material(sh) { renderQueue = 3013 }; mat.SetFloat("_Far", 1.3f); }
            else { var ad = Resources.Load<Shader>("RennemexAdditive"); mat = new Material(ad != null ? ad : Shader.Find("Sprites/Default")) { renderQueue = 3013 }; }
            mat.mainTexture = AuriRuneTexMip();
            mr.sharedMaterial = mat; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            auriInscr = go.transform;
        }

        // ----- the city water beds

        // A running rect at pool height wy. flow: 0 +Z, 1 -Z, 2 +X, 3 -X; a grid of one cell per
        // 1.5m along the run and one per 1.2m across it, with shader ripple over them.
        // bank: (x, z) -> distance of the point from the shore (null = distance from the nearer long edge).
        // bed: the gold bed box under it (plus inline runes on narrow strips); far: a glowing far-city stand-in.
        void AuriGoldRect(float x0, float z0, float x1, float z1, float wy, int flow, float speed,
                          Func<float, float, float> bank = null, bool bed = true, bool far = true)
        {
            // Becomes a no-op once AuriGoldWaterFinish has nulled the near builder.
            if (auriGwNear == null) return;
            float mnx = Mathf.Min(x0, x1), mxx = Mathf.Max(x0, x1), mnz = Mathf.Min(z0, z1), mxz = Mathf.Max(z0, z1);
            // Rects thinner than 0.05 on either side are dropped.
            if (mxx - mnx < 0.05f || mxz - mnz < 0.05f) return;
            bool zAlong = flow < 2;
            float spanW = zAlong ? mxz - mnz : mxx - mnx, spanC = zAlong ? mxx - mnx : mxz - mnz;
            // Counts grid cells along and across the run; for example, spanW 20 and spanC 4 give
            // 14 by 4 cells, which is 15 times 5 = 75 vertices and 56 quads.
            int ag = Mathf.Max(1, Mathf.CeilToInt(spanW / 1.5f)), sg = Mathf.Max(1, Mathf.CeilToInt(spanC / 1.2f));
            // With a custom bank function, runes fade over 2.5; otherwise the fade width is half
            // the cross span, clamped to 0.5..2.2, so spanC 4 gives 2.
            float bankD = bank != null ? 2.5f : Mathf.Max(0.5f, Mathf.Min(2.2f, spanC * 0.5f));
            // Flows 1 and 3 flip the along coordinate in uv, which reverses the scroll direction.
            float sign = (flow == 1 || flow == 3) ? -1f : 1f;
            var w = auriGwNear; int b0 = w.v.Count;
            for (int a = 0; a <= ag; a++)
            {
                for (int s = 0; s <= sg; s++)
                {
                    float fa = (float)a / ag, fs = (float)s / sg;
                    float x = zAlong ? Mathf.Lerp(mnx, mxx, fs) : Mathf.Lerp(mnx, mxx, fa);
                    float z = zAlong ? Mathf.Lerp(mnz, mxz, fa) : Mathf.Lerp(mnz, mxz, fs);
                    // By default, the distance is measured to the nearer long edge; fs 0.25 across
                    // a 4 m span gives 1.
                    float od = bank != null ? bank(x, z) : Mathf.Min(fs, 1f - fs) * spanC;
                    // runeK is 1 at the shore and falls to 0 at bankD inward: od 1 with bankD 2
                    // gives 0.5. Negative distances clamp to full runes.
                    float runeK = 1f - Mathf.Clamp01(od / bankD);
                    w.v.Add(AW(x, wy, z)); w.n.Add(Vector3.up); w.c.Add(Color.white);
                    // The uv comes from world-plane coordinates rather than 0..1, so neighbouring
                    // rects join without a texture seam.
                    w.uv.Add(new Vector2(zAlong ? x : z, (zAlong ? z : x) * sign));
                    // uv2 carries the per-vertex rune strength and the flow speed to the water
                    // shader.
                    w.uv2.Add(new Vector2(runeK, speed));
                }
            }
            for (int a = 0; a < ag; a++) for (int s = 0; s < sg; s++)
            {
                // Vertices are stored row by row with sg+1 per row; for sg 4, a quad's corners are
                // i, i+1, i+5 and i+6.
                int i = b0 + a * (sg + 1) + s, j = i + 1, k = i + sg + 1, l = k + 1;
                w.tri.Add(i); w.tri.Add(k); w.tri.Add(j); w.tri.Add(j); w.tri.Add(k); w.tri.Add(l);
            }
            if (bed)
            {
                AB(mnx, wy - GlBallR, mnz, mxx, wy - 0.1f, mxz, AuriBedC, false);
                // Only narrow strips (at most 6 across, at least 5 long) get candidates, every 7 m
                // starting 3 m in and stopping 2 m short of the end. AH decides which candidates
                // receive a glyph and which glyph id it gets.
                if (spanC <= 6f && spanW >= 5f) // narrow strips (the rim notches): an inline rune
                    for (float t = 3f; t < spanW - 2f; t += 7f)
                    {
                        float px = zAlong ? (mnx + mxx) * 0.5f : mnx + t, pz = zAlong ? mnz + t : (mnz + mxz) * 0.5f;
                        if (AH(px * 3f, pz * 3f, 91) % 3 == 0)
                            AGlyphFlat(AH(px, pz, 92), px - 0.45f, pz - 0.75f, NarrOut, wy - 0.1f, AGlow, 1f);
                    }
            }
            if (far) AFar(mnx, wy - NarrOut, mnz, mxx, wy - 0.05f, mxz, AGlow, 1f);
        }

        // A golden falling river sheet: a banner (uv.y = distance along the curve, uv2.y = speed)
        // that leans outward as it falls. alpha scales it; fade dims it toward the bottom so it
        // dies into the air instead of ending in a seam. far = goes into the far set.
        void AuriGoldSheet(Vector3 topW, Vector3 outDir, float width, float len, float bulge,
                           float speed, bool far, float alpha, bool fade)
        {
            var w = far ? auriGwFar : auriGwNear;
            if (w == null) return;
            // The outward direction is flattened to horizontal; a nearly vertical input falls back
            // to +z.
            outDir.y = 0f; if (outDir.sqrMagnitude < 1e-4f) outDir = Vector3.forward; outDir.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, outDir).normalized;
            // At least two columns across; 1.2 m per column otherwise.
            int across = Mathf.Max(2, Mathf.CeilToInt(width / 1.2f));
            int rows = 16, b0 = w.v.Count;
            for (int r = 0; r <= rows; r++)
            {
                float t = r / (float)rows;
                // The centreline drops len*t and leans out by sin(1.5t)*bulge, reaching about
                // 0.997 of bulge at the bottom.
                Vector3 c = topW + Vector3.down * (t * len) + outDir * (Mathf.Sin(t * 1.5f) * bulge);
                // nrm is the centreline's derivative with respect to t (the derivative of
                // sin(1.5t) is 1.5cos(1.5t)); crossing it with side gives the surface normal.
                Vector3 nrm = Vector3.down * len + outDir * (Mathf.Cos(t * 1.5f) * 1.5f * bulge);
                Vector3 n = Vector3.Cross(side, nrm).normalized;
                // With fade, alpha is 1 - t squared: 0.75 halfway down and 0 at the bottom row.
                Color col = new Color(1, 1, 1, (fade ? Mathf.Clamp01(1f - t * t) : 1f) * alpha);
                for (int a = 0; a <= across; a++)
                {
                    float ax = a / (float)across;
                    w.v.Add(c + side * ((ax - 0.5f) * width)); w.n.Add(n); w.c.Add(col);
                    w.uv.Add(new Vector2(ax * width, t * len));
                    // uv2.x is 0 on the sheet's centreline and 1 at both edges.
                    w.uv2.Add(new Vector2(Mathf.Abs(ax - 0.5f) * 2f, speed));
                }
            }
            for (int r = 0; r < rows; r++) for (int a = 0; a < across; a++)
            {
                int i = b0 + r * (across + 1) + a, j = i + 1, k = i + across + 1, l = k + 1;
                w.tri.Add(i); w.tri.Add(k); w.tri.Add(j); w.tri.Add(j); w.tri.Add(k); w.tri.Add(l);
            }
        }

        // bake: the near set under auriNear, the far set under auriFar: both the same golden
        // water material, just two meshes
        void AuriGoldWaterFinish()
        {
            // Both builders are baked and then nulled, so every water call made afterwards returns
            // immediately.
            AuriWaterMeshObj(auriGwNear, auriNear, "AguaDourada");
            AuriWaterMeshObj(auriGwFar, auriFar, "AguaDouradaLonge");
            auriGwNear = null; auriGwFar = null;
        }

        void AuriWaterMeshObj(AuriWaterMB mb, Transform parent, string name)
        {
            if (mb == null || mb.v.Count == 0 || parent == null) return;
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            var mesh = new Mesh { name = name };
            // Above 65000 vertices the mesh switches to 32-bit indices, since 16-bit indices stop
            // at 65535.
            if (mb.v.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(mb.v); mesh.SetNormals(mb.n); mesh.SetColors(mb.c);
            mesh.SetUVs(0, mb.uv); mesh.SetUVs(1, mb.uv2);
            mesh.SetTriangles(mb.tri, 0);
            // Expand(1) grows the bounds size by 1 on each axis, which is half a unit per side.
            mesh.RecalculateBounds(); var wb = mesh.bounds; wb.Expand(1f); mesh.bounds = wb;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = AuriGoldMat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
        }

        Material AuriGoldMat()
        {
            // The fallback material is cached too, so the shader load is attempted only once.
            if (auriGoldWaterMat != null) return auriGoldWaterMat;
            var sh = Resources.Load<Shader>("RennemexGoldWater");
            if (sh != null && sh.isSupported)
            {
                // Queue 3002 sits after the fountain pour (3001) and before the inscriptions
                // (3013).
                var m = new Material(sh) { renderQueue = 3002 };
                m.SetColor("_Deep",   new Color(0.82f, 0.52f, 0.12f, 0.8f));
                m.SetColor("_Shallow", new Color(1f, 0.87f, 0.46f, 0.6f));
                m.SetColor("_Vein",   new Color(1f, 0.93f, 0.66f, 1f));
                m.SetFloat("_Wave", 1f);
                m.SetFloat("_RuneK", 1f);
                m.SetTexture("_MainTex", AuriRuneTex());
                auriGoldWaterMat = m;
            }
            else
            {
                auriGoldWaterMat = new Material(Shader.Find("Sprites/Default"))
                {
                    color = new Color(1f, 0.78f, 0.32f, 0.72f), renderQueue = 3002
                };
            }
            return auriGoldWaterMat;
        }

        // the liquid-gold pour over the horizontal angel fountain decks: the same shader with a
        // finer ripple, for its own small mesh (null = plain tube at the call)
        Material AuriGoldFountMat()
        {
            if (auriGoldFountWaterMat != null) return auriGoldFountWaterMat;
            var sh = Resources.Load<Shader>("RennemexGoldWater");
            // A missing shader returns null without caching, so each call retries the load and
            // callers must handle null.
            if (sh == null || !sh.isSupported) return null;
            var m = new Material(sh) { renderQueue = 3001 };
            m.SetColor("_Deep", Color.white); m.SetColor("_Shallow", Color.white);
            m.SetColor("_Vein", new Color(1f, 0.9f, 0.6f));
            m.SetFloat("_Wave", 0.3f); m.SetFloat("_RuneK", 0.7f);
            m.SetTexture("_MainTex", AuriRuneTex());
            auriGoldFountWaterMat = m;
            return m;
        }

        // the moat around a square: four golden runs with shore-relative rune depth, glyphs in
        // the corners, marble curbs along the outer edges
        void AuriMoat(float cx, float cz, float T)
        {
            // The moat water sits 0.38 above the ground height T.
            float wy = T + 0.38f;
            // m is the larger axis offset from the centre, so r is the distance past the inner
            // edge at 15 or to the outer edge at SvmFogCell, whichever is smaller; for m 18 the
            // inner term is 3. On the +z side, r is further capped by distance from the 10-wide
            // opening.
            var rune = new Func<float, float, float>((qx, qz) => {
                float dx = Mathf.Abs(qx - cx), dz = Mathf.Abs(qz - cz);
                float m = Mathf.Max(dx, dz);
                float r = Mathf.Min(m - 15f, SvmFogCell - m);
                if (qz - cz > 15f) r = Mathf.Min(r, dx - 5f); // the south run at notch width
                return r;
            });
            // Five rects: a full-width strip on the -z side, two side blocks, and two +z blocks
            // that leave the gap between x -5 and +5 open.
            AuriGoldRect(cx - SvmFogCell, cz - SvmFogCell, cx + SvmFogCell, cz - 15f, wy, 0, 0.2f, rune);
            AuriGoldRect(cx - SvmFogCell, cz - 15f, cx - 15f, cz + 15f, wy, 0, 0.2f, rune);
            AuriGoldRect(cx + 15f, cz - 15f, cx + SvmFogCell, cz + 15f, wy, 0, 0.2f, rune);
            AuriGoldRect(cx - SvmFogCell, cz + 15f, cx - 5f, cz + SvmFogCell, wy, 0, 0.2f, rune);
            AuriGoldRect(cx + 5f, cz + 15f, cx + SvmFogCell, cz + SvmFogCell, wy, 0, 0.2f, rune);
            for (int s = 0; s < 4; s++)
            {
                float gx = s == 2 ? 19.5f : s == 3 ? -19.5f : 0f, gz = s == 0 ? -19.5f : s == 1 ? 19.5f : 0f;
                // For s 1 the x offset is replaced by TunnelCeil; the other three glyphs sit 19.5
                // out on one axis.
                if (s == 1) gx = TunnelCeil; // this glyph is shifted sideways
                AGlyphFlat(s * 3 + 1, cx + gx - 0.75f, cz + gz - 1.25f, 0.5f, wy - 0.1f, AGlow, 1f);
            }
            // marble curbs along the moat's outer edges
            foreach (float sg in new[] { -1f, 1f })
            {
                // For each sign, one 50-wide curb runs along the outer z edge, and two curbs run
                // along the outer x edge, leaving a gap between cz+1 and cz+5.
                AB(cx - 25f, T, cz + sg * SvmFogCell - (sg > 0 ? 0f : 1f),
                   cx + 25f, T + 0.8f, cz + sg * SvmFogCell + (sg > 0 ? 1f : 0f), AMarble, true);
                float gn = cx + sg * SvmFogCell - (sg > 0 ? 0f : 1f), gp = cx + sg * SvmFogCell + (sg > 0 ? 1f : 0f);
                AB(gn, T, cz - SvmFogCell, gp, T + 0.8f, cz + 1f, AMarble, true);
                AB(gn, T, cz + 5f, gp, T + 0.8f, cz + SvmFogCell, AMarble, true);
            }
        }

        // the Book's own 20x20 pool and the four runs out of it
        void AuriBookLake(float lx, float lz)
        {
            // The lake is a cross made of a 28-by-20 and a 20-by-28 rectangle; each gives the
            // distance to its nearest edge inside it and -1 outside, and the larger of the two is
            // kept.
            var rune = new Func<float, float, float>((qx, qz) => {
                float rx = Mathf.Abs(qx - lx), rz = Mathf.Abs(qz - lz);
                float ew = rx <= 14f && rz <= 10f ? Mathf.Min(14f - rx, 10f - rz) : -1f;
                float ns = rx <= 10f && rz <= 14f ? Mathf.Min(10f - rx, 14f - rz) : -1f;
                return Mathf.Max(ew, ns);
            });
            // The 20-by-20 pool plus four 4-wide runs off its sides, all flowing +x at speed 0.22.
            AuriGoldRect(lx - 10f, lz - 10f, lx + 10f, lz + 10f, 0.38f, 2, 0.22f, rune);
            AuriGoldRect(lx + 10f, lz - 10f, lx + 14f, lz + 10f, 0.38f, 2, 0.22f, rune);
            AuriGoldRect(lx - 14f, lz - 10f, lx - 10f, lz + 10f, 0.38f, 2, 0.22f, rune);
            AuriGoldRect(lx - 10f, lz + 10f, lx + 10f, lz + 14f, 0.38f, 2, 0.22f, rune);
            AuriGoldRect(lx - 10f, lz - 14f, lx + 10f, lz - 10f, 0.38f, 2, 0.22f, rune);
            for (int q = 0; q < 6; q++)
            {
                // Six glyphs, ids 2 to 7, spaced 60 degrees apart on a radius of 5.5.
                float an = q * Mathf.PI * 2f / 6f;
                AGlyphFlat(q + 2, lx + Mathf.Cos(an) * 5.5f - 0.6f, lz + Mathf.Sin(an) * 5.5f - 1f, 0.4f, 0.28f, AGlow, 1f);
            }
            // marble curbs at the run openings
            AB(lx - 14.6f, 0f, lz - 10f, lx - 14f, 0.6f, lz + 10f, AMarble, true);
            // The east curb is split around a 3.5-wide opening at lz±1.75 where the run to the
            // falls leaves.
            AB(lx + 14f, 0f, lz - 10f, lx + 14.6f, 0.6f, lz - 1.75f, AMarble, true);
            AB(lx + 14f, 0f, lz + 1.75f, lx + 14.6f, 0.6f, lz + 10f, AMarble, true);
            AB(lx - 10f, 0f, lz + 14f, lx + 10f, 0.6f, lz + 14.6f, AMarble, true);
            // The -z curb also leaves a gap, between lz-1.6 and lz+1.6.
            AB(lx - 10f, 0f, lz - 14.6f, lx - 1.6f, 0.6f, lz - 14f, AMarble, true);
            AB(lx + 1.6f, 0f, lz - 14.6f, lx + 10f, 0.6f, lz - 14f, AMarble, true);
            foreach (float sx in new[] { -1f, 1f })
                foreach (float sz in new[] { -1f, 1f })
                {
                    // Two boxes per corner form an L-shaped curb closing the corner between
                    // adjacent runs.
                    AB(lx + sx * 10f, 0f, lz + sz * 10f, lx + sx * 14.6f, 0.6f, lz + sz * 10.6f, AMarble, true);
                    AB(lx + sx * 10f, 0f, lz + sz * 10.6f, lx + sx * 10.6f, 0.6f, lz + sz * 14.6f, AMarble, true);
                }
            // east: a narrow run out to the falls, with marble curbs on both sides
            var fall = AuriFalls[2];
            // No bank function is given, so rune depth uses the nearer long edge; speed 0.6 makes
            // this run faster than the pool.
            AuriGoldRect(lx + 14f, lz - 1.75f, fall.x, lz + 1.75f, 0.38f, 2, 0.6f, null, true, true);
            AB(lx + 14.6f, 0, lz - 2.55f, fall.x, NarrIn, lz - 1.75f, AMarble, true);
            AB(lx + 14.6f, 0, lz + 1.75f, fall.x, NarrIn, lz + 2.55f, AMarble, true);
        }

        // a soft radial disk (alpha falls off squared), built once and shared city-wide
        static Texture2D AuriSoftTex()
        {
            if (auriSoftTex != null) return auriSoftTex;
            // Static and built once. The disk is centred at pixel FarCell and reaches zero alpha
            // FarCell pixels out from the centre.
            auriSoftTex = new Texture2D(ExploreCell, ExploreCell, TextureFormat.RGBA32, false);
            auriSoftTex.wrapMode = TextureWrapMode.Clamp; auriSoftTex.filterMode = FilterMode.Bilinear;
            // HideAndDontSave keeps the texture out of the hierarchy and out of saved scenes, and
            // stops it from being unloaded as an unused asset.
            auriSoftTex.hideFlags = HideFlags.HideAndDontSave;
            for (int z = 0; z < ExploreCell; z++)
                for (int x = 0; x < ExploreCell; x++)
                {
                    float dx = (x + .5f) / FarCell - 1f, dz = (z + .5f) / FarCell - 1f;
                    float d = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dz * dz));
                    // Squaring the falloff makes the edge softer: halfway out, alpha is 0.25.
                    auriSoftTex.SetPixel(x, z, new Color(1, 1, 1, Mathf.Pow(d, 2f)));
                }
            auriSoftTex.Apply();
            return auriSoftTex;
        }
    }
}
