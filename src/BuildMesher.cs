/*
 * Turns a chunk's occupied build cells into two meshes built with WorldGen.MB.Quad: a coloured
 * render mesh and a white collision mesh. Each packed cell value is split by BuildCore into type,
 * shape and rotation, and each cell takes one of three paths. Decorations (type 64 and up) go to
 * DecoDefs.Emit. Non-cube shapes are drawn as their rotated boxes from BlockDefs.Boxes. Full cubes
 * emit only the faces whose neighbour is not Full. Colours come from the Def with a jitter fixed
 * per coordinate and fixed directional shading, and a Def's glow flag is passed through to its
 * quads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Malha das peças de construção.
    /// Renderiza 10 shapes (com 4 rotações) + face-culling por célula +
    /// jitter de cor por bloco + emissão para glow. A colisão recebe as mesmas
    /// faces visíveis em branco.
    /// </summary>
    public static class BuildMesher
    {
        // Jitter de cor por bloco, derivado do hash da coordenada.
        static Color Jit(Color c, int x, int yh, int z, float k)
        {
            // The coordinates are mixed into a hash, and int overflow simply wraps. The result
            // depends only on position, so a block keeps the same tint on every rebuild.
            int h = x * 73856093 ^ yh * 19349663 ^ z * 83492791;
            h = (h ^ (h >> 13)) * 1540483477;
            // The low 10 bits give 0..1023, which is scaled to 0..1, centred and multiplied by k.
            // With k = 0.05 the offset lies within ±0.025. The same offset is added to r, g and b,
            // so only brightness changes. The clamp keeps channels in 0..1, and alpha is forced to
            // 1.
            float t = (((h ^ (h >> 15)) & 1023) / 1023f - 0.5f) * k;
            return new Color(Mathf.Clamp01(c.r + t), Mathf.Clamp01(c.g + t), Mathf.Clamp01(c.b + t), 1f);
        }

        // ---------- VISUAL: vizinhança por forma ----------
        static bool Full(ushort v)
        {
            int t = BuildCore.VType(v);
            if (t == 0) return false;
            // A material counts as full only as a plain cube (shape 0). A decoration follows its
            // full flag, and an unknown decoration id counts as not full.
            if (t >= 64) { var d = DecoDefs.Get(t); return d != null && d.full; }  // decoração: conforme o tipo
            return BuildCore.VShape(v) == 0;
        }
        public static bool IsFull(ushort v) { return Full(v); }

        // ---------- geometria ----------
        static void Top(WorldGen.MB m, float x0, float z0, float x1, float z1, float y, Color c, bool g)
        { m.Quad(new Vector3(x0, y, z0), new Vector3(x0, y, z1), new Vector3(x1, y, z1), new Vector3(x1, y, z0), Vector3.up, c, g); }
        /// <summary>
        /// Each helper emits one axis-aligned quad in absolute coordinates, with the fixed normal
        /// of its direction. Only g, the glow flag, is forwarded.
        /// </summary>
        static void Bot(WorldGen.MB m, float x0, float z0, float x1, float z1, float y, Color c, bool g)
        { m.Quad(new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1), Vector3.down, c, g); }
        static void XP(WorldGen.MB m, float x, float z0, float z1, float y0, float y1, Color c, bool g)
        { m.Quad(new Vector3(x, y0, z0), new Vector3(x, y1, z0), new Vector3(x, y1, z1), new Vector3(x, y0, z1), Vector3.right, c, g); }
        static void XN(WorldGen.MB m, float x, float z0, float z1, float y0, float y1, Color c, bool g)
        { m.Quad(new Vector3(x, y0, z1), new Vector3(x, y1, z1), new Vector3(x, y1, z0), new Vector3(x, y0, z0), Vector3.left, c, g); }
        static void ZP(WorldGen.MB m, float z, float x0, float x1, float y0, float y1, Color c, bool g)
        { m.Quad(new Vector3(x1, y0, z), new Vector3(x1, y1, z), new Vector3(x0, y1, z), new Vector3(x0, y0, z), Vector3.forward, c, g); }
        static void ZN(WorldGen.MB m, float z, float x0, float x1, float y0, float y1, Color c, bool g)
        { m.Quad(new Vector3(x0, y0, z), new Vector3(x0, y1, z), new Vector3(x1, y1, z), new Vector3(x1, y0, z), Vector3.back, c, g); }
        /// <summary>
        /// The multiply scales alpha too, so alpha is reset to 1 afterwards.
        /// </summary>
        static Color Shade(Color c, float k) { Color o = c * k; o.a = 1f; return o; }

        /// <summary>
        /// Shared scratch that Boxes refills for every shaped cell.
        /// </summary>
        static readonly List<Vector3> tmpBox = new List<Vector3>();

        /// <summary>
        /// Desenha UMA caixa colorida em m (cor + sombra direcional).
        /// </summary>
        public static void Box(WorldGen.MB m, Vector3 a, Vector3 b, Color top, Color side, bool g)
        {
            // a is the min corner and b the max. All six faces are drawn with no culling. The
            // bottom and the sides use the side colour at 0.6, 0.8 (x faces) and 0.9 (z faces),
            // the same factors as the cube path, so shaped pieces are lit like cubes.
            Top(m, a.x, a.z, b.x, b.z, b.y, top, g);
            Bot(m, a.x, a.z, b.x, b.z, a.y, Shade(side, 0.6f), g);
            XP(m, b.x, a.z, b.z, a.y, b.y, Shade(side, 0.8f), g);
            XN(m, a.x, a.z, b.z, a.y, b.y, Shade(side, 0.8f), g);
            ZP(m, b.z, a.x, b.x, a.y, b.y, Shade(side, 0.9f), g);
            ZN(m, a.z, a.x, b.x, a.y, b.y, Shade(side, 0.9f), g);
        }

        // Scratch do DecoCtx, alocado uma vez e reaproveitado por célula.
        static readonly DecoCtx decoCtx = new DecoCtx();

        /// <summary>
        /// Recompõe o mesh de construção a partir das células da chunk. A vizinhança vertical
        /// usa yh±2 (um bloco inteiro em meios-blocos).
        /// </summary>
        public static void Build(System.Func<int, int, int, ushort> get, List<int> cells, Vector3 origin,
                                 WorldGen.MB render, WorldGen.MB col)
        {
            // Passing null routes decoration straight into render and col.
            Build(get, cells, origin, render, col, null);
        }

        /// <summary>
        /// Variante com saída de decoração; sem ela, a decoração vai direto para render/col.
        /// </summary>
        public static void Build(System.Func<int, int, int, ushort> get, List<int> cells, Vector3 origin,
                                 WorldGen.MB render, WorldGen.MB col, DecoOut deco)
        {
            foreach (int e in cells)
            {
                // Each cell entry decodes to x, yh in half-block steps, and z. These are the same
                // coordinates get takes.
                int x = BuildCore.PX(e), yh = BuildCore.PYH(e), z = BuildCore.PZ(e);
                ushort v = get(x, yh, z);
                int type = BuildCore.VType(v);
                // Empty cells and types with no Def produce nothing.
                if (type == 0) continue;
                BlockDefs.Def def = BlockDefs.Get(type);
                if (def == null) continue;

                // YOf converts the half-block index into the cell's base height.
                float y0v = BuildCore.YOf(yh);
                Vector3 p = origin + new Vector3(x, y0v, z);
                if (type >= 64)                    // — DECORAÇÃO —
                {
                    // When no DecoOut is supplied, a new one is made for each decoration cell and
                    // pointed at the render and collision meshes, with jitter 0.
                    DecoOut o = deco ?? new DecoOut();
                    if (deco == null) { o.render = render; o.col = col; }
                    o.origin = p;
                    o.rot = BuildCore.VRot(v);
                    o.jit = 0f;
                    // The single static context is overwritten for each decoration cell, and Emit
                    // reads it during that call.
                    var c = decoCtx;
                    c.x = x; c.yh = yh; c.z = z; c.type = type; c.val = v; c.vr = DecoDefs.Var(v);
                    c.rot = o.rot; c.open = DecoDefs.Open(v); c.part = DecoDefs.Part(v); c.get = get;
                    DecoDefs.Emit(o, c);
                    continue;
                }
                bool g = def.glow;

                int sh = BuildCore.VShape(v);
                // Shaped pieces emit all six faces of every box into both meshes. Full returns
                // false for them, so they also never hide a neighbouring cube's face.
                if (sh != 0)                       // forma: caixa(s) completas, sem culling de vizinhança
                {
                    BlockDefs.Boxes(sh, BuildCore.VRot(v), tmpBox);
                    // Shapes use only the top and side colours; Def.bottom is not used on this
                    // path.
                    Color ct = Jit(def.top, x, yh, z, 0.05f), cs = Jit(def.side, x, yh, z, 0.05f);
                    for (int i = 0; i + 1 < tmpBox.Count; i += 2)
                    {
                        Vector3 a = p + tmpBox[i], b = p + tmpBox[i + 1];
                        Box(render, a, b, ct, cs, g);
                        Box(col, a, b, Color.white, Color.white, false);  // colisão
                    }
                    continue;
                }
                // Plain cube path: a one-unit box whose faces are culled against full neighbours.
                float x0 = p.x, x1 = p.x + 1f, z0 = p.z, z1 = p.z + 1f;
                float y0 = p.y, y1 = p.y + 1f;
                Color top = Jit(def.top, x, yh, z, 0.05f), side = Jit(def.side, x, yh, z, 0.05f), bot = Jit(def.bottom, x, yh, z, 0.05f);

                // The check uses yh + 2 because yh counts half blocks, so the cell one whole block
                // up is two steps away. A slab or carpet there is not Full, so this top face is
                // still drawn.
                if (!Full(get(x, yh + 2, z)))   // acima: nada, ou peça que não é cheia
                {
                    Top(render, x0, z0, x1, z1, y1, top, g);
                    Top(col, x0, z0, x1, z1, y1, Color.white, false);
                }
                if (!Full(get(x, yh - 2, z)))
                {
                    Bot(render, x0, z0, x1, z1, y0, Shade(bot, 0.6f), g);
                    Bot(col, x0, z0, x1, z1, y0, Color.white, false);
                }
                // Grama: a faixa superior das laterais leva o tom do topo.
                bool plantio = type == BlockDefs.Grass;
                // Only type Grass gets the tinted strip; AutumnGrass takes the plain side path.
                Color plantadoTop = Shade(top, 0.85f);
                // por lado: a face aparece se o VIZINHO DE LÁ deixa de ser cheio
                for (int s = 0; s < 4; s++)
                {
                    // s is 0 for +x, 1 for −x, 2 for +z and 3 for −z, matching the cases in Side.
                    int nx = x + (s == 0 ? 1 : s == 1 ? -1 : 0);
                    int nz = z + (s == 2 ? 1 : s == 3 ? -1 : 0);
                    // Horizontal culling looks only at the neighbour at the same yh.
                    if (Full(get(nx, yh, nz))) continue;
                    float shade = s < 2 ? 0.8f : 0.9f;
                    Color fc = Shade(side, shade);
                    // On Grass the side runs from y0 up to y1 − 0.22, and a 0.22-high strip in the
                    // darkened top tint fills the rest. A block based at y = 4 gets its side from
                    // 4 to 4.78 and the strip from 4.78 to 5.
                    float yTop = plantio ? y1 - 0.22f : y1;
                    Side(render, s, x0, x1, z0, z1, y0, yTop, fc, g);
                    if (plantio) Side(render, s, x0, x1, z0, z1, yTop, y1, Shade(plantadoTop, shade), g);
                    // Collision always gets one full-height white quad per visible side, without
                    // the Grass split.
                    Side(col, s, x0, x1, z0, z1, y0, y1, Color.white, false);
                }
            }
        }

        /// <summary>
        /// This maps the side index k to the face helper for that direction.
        /// </summary>
        static void Side(WorldGen.MB m, int k, float x0, float x1, float z0, float z1, float y0, float y1, Color c, bool g)
        {
            switch (k)
            {
                case 0: XP(m, x1, z0, z1, y0, y1, c, g); break;
                case 1: XN(m, x0, z0, z1, y0, y1, c, g); break;
                case 2: ZP(m, z1, x0, x1, y0, y1, c, g); break;
                default: ZN(m, z0, x0, x1, y0, y1, c, g); break;
            }
        }
    }
}
