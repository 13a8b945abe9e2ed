/*
 * Builds a catalogue of ready-made building blueprints. Each blueprint is a Bp: parallel lists of
 * cell offsets (x, half-step height, z) and packed cell values, plus a count per type and a
 * horizontal bounding box. Nine blueprints are written inline through Bp.Add, two are made mostly
 * through Bp.AddDeco, and the rest go through the nested Plan class. Plan keeps one cell per
 * position, lets later writes replace earlier ones and lets Clear hide them, and only in Emit
 * turns the surviving cells into a Bp ordered bottom-up. Because Plan keeps the last write, the
 * order of the Fill, Ring, Clear and S calls inside each Emp method decides what each cell ends up
 * as; All exposes the catalogue and builds it on the first read.
 */
using System.Collections.Generic;

namespace SelvaNex
{
public static class BuildBlueprints
{
    /// <summary>
    /// One blueprint. Index i of dx, dyh, dz and v together describes one cell, so the four lists
    /// always grow together and must be read with the same index. Positions are not merged: adding
    /// twice at the same spot keeps both entries, in insertion order.
    /// </summary>
    public class Bp
    {
        /// <summary>
        /// Display text set by each builder; Plan.Emit copies its two string arguments here.
        /// </summary>
        public string name, desc;
        /// <summary>
        /// Offsets from the blueprint origin. dyh counts half-block steps, so a cell at block
        /// height 3 has dyh 6, and an odd dyh sits half a block up.
        /// </summary>
        public readonly List<int> dx = new List<int>(), dyh = new List<int>(), dz = new List<int>();
        /// <summary>
        /// One packed value per cell, made by BuildCore.Val or DecoDefs.Make; Plan.Emit splits such
        /// values again with BuildCore.VType, VShape and VRot.
        /// </summary>
        public readonly List<ushort> v = new List<ushort>();
        /// <summary>
        /// Maps each type id to how many times it was added. Add counts every cell, while AddDeco
        /// counts a whole decoration once, however many part cells it spans.
        /// </summary>
        public readonly Dictionary<int, int> cost = new Dictionary<int, int>();
        /// <summary>
        /// Horizontal bounds of the offsets. They start at 0 and are only ever widened, so the box
        /// always contains the origin: a blueprint whose cells all lie at x 2..4 still reports minX
        /// 0.
        /// </summary>
        public int minX, maxX, minZ, maxZ;
        /// <summary>
        /// Block-height form of AddH: y is doubled first, so Add(x, 2, z, t) stores dyh 4.
        /// </summary>
        public void Add(int x, int y, int z, int type, int shape = 0, int rot = 0)
        {
            AddH(x, y * 2, z, type, shape, rot);
        }
        /// <summary>
        /// Appends one cell to all four parallel lists, raises its type's count and widens the
        /// bounds. A repeated position is appended again, not replaced.
        /// </summary>
        public void AddH(int x, int yh, int z, int type, int shape = 0, int rot = 0)
        {
            dx.Add(x); dyh.Add(yh); dz.Add(z); v.Add(BuildCore.Val(type, shape, rot));
            // TryGetValue leaves c at 0 for a type seen for the first time, so the first cell sets
            // the count to 1.
            cost.TryGetValue(type, out int c); cost[type] = c + 1;
            minX = System.Math.Min(minX, x); maxX = System.Math.Max(maxX, x);
            minZ = System.Math.Min(minZ, z); maxZ = System.Math.Max(maxZ, z);
        }
        public int Count { get { return v.Count; } }
        /// <summary>
        /// Expands one decoration into its part cells. DecoDefs decides how many parts the variant
        /// has and where each lands for the given rotation, starting from the anchor (x, y * 2, z).
        /// </summary>
        public void AddDeco(int x, int y, int z, int type, int var, int rot)
        {
            DecoType dt = DecoDefs.Get(type);
            // An unknown decoration type is skipped quietly; it adds no cells and no cost.
            if (dt == null) return;
            int n = dt.Parts(var);
            for (int p = 0; p < n; p++)
            {
                // PartCell maps part p to an absolute half-step cell; the anchor height is doubled
                // here, the same way Add does it.
                DecoDefs.PartCell(dt, var, rot, p, x, y * 2, z,
                    out int px, out int pyh, out int pz);
                dx.Add(px); dyh.Add(pyh); dz.Add(pz);
                // Each part gets its own packed value that carries the part index p, so the cells
                // of one decoration stay distinguishable.
                v.Add(DecoDefs.Make(type, var, rot, false, p));
                minX = System.Math.Min(minX, px); maxX = System.Math.Max(maxX, px);
                minZ = System.Math.Min(minZ, pz); maxZ = System.Math.Max(maxZ, pz);
            }
            // Counted once per decoration, after the loop, whatever the number of part cells
            // appended.
            cost.TryGetValue(type, out int c); cost[type] = c + 1;
        }
    }

    /// <summary>
    /// Rotates an offset (x, z) by r quarter turns. Only the low two bits of r matter, so r = 5
    /// acts like 1 and r = -1 like 3. Example with r = 1: (2, 0) becomes (0, -2); four rotations
    /// return the original point.
    /// </summary>
    public static void Rot(int r, int x, int z, out int rx, out int rz)
    {
        switch (r & 3)
        {
            case 1: rx = z; rz = -x; break;
            case 2: rx = -x; rz = -z; break;
            case 3: rx = -z; rz = x; break;
            default: rx = x; rz = z; break;
        }
    }

    /// <summary>
    /// Places every cell of the inclusive box x0..x1, y0..y1, z0..z1, in y, z, x order. With hollow
    /// set, only cells on the x or z boundary are kept, on every layer, so the top and bottom
    /// layers are rings rather than solid caps. An inverted range adds nothing.
    /// </summary>
    static void Box(Bp b, int x0, int y0, int z0, int x1, int y1, int z1, int t, bool hollow = false)
    {
        for (int y = y0; y <= y1; y++)
            for (int z = z0; z <= z1; z++)
                for (int x = x0; x <= x1; x++)
                    if (!hollow || x <= x0 || x >= x1 || z <= z0 || z >= z1)
                        b.Add(x, y, z, t);
    }

    /// <summary>
    /// Two-sided roof across x. Step k puts an ascending ramp (shape 3) at xL + k with rotation 1
    /// and at xR - k with rotation 3, one level higher per step, along every z in z0..z1. Trace for
    /// xL = -3, xR = 3, y = 4: ramps at x ±3 on y 4, ±2 on y 5 and ±1 on y 6, after which the loop
    /// stops with k = 3.
    /// </summary>
    static void Gable(Bp b, int xL, int xR, int z0, int z1, int y, int tile)
    {
        int k = 0;
        for (; xL + k < xR - k; k++)
            for (int z = z0; z <= z1; z++)
            {
                b.Add(xL + k, y + k, z, tile, 3, 1); // ramp up
                b.Add(xR - k, y + k, z, tile, 3, 3); // ramp up
            }
        // An odd span meets in a single middle column that gets shape 1 instead of a ramp; for
        // -3..3 that is x = 0 at y 7. An even span such as -4..3 ends with two ramp rows side by
        // side and no cap.
        if (xL + k == xR - k) for (int z = z0; z <= z1; z++) b.Add(xL + k, y + k, z, tile, 1, 0);
    }

    /// <summary>
    /// Block type ids shared by every builder in this file. The literal 9 that several builders
    /// pass has the same value as Cob.
    /// </summary>
    const int Cob = 9, SBr = 10, RBr = 11, Mar = 13, Pol = 36, Pla = 37;
    const int PO = 14, PP = 15, PD = 16, LO = 17, LP = 18, Lf = 19, Gl = 20;
    const int TR = 21, TB = 22, TS = 23;
    const int WWh = 24, WRd = 25, WBl = 26, WYe = 27, WGr = 28, WPu = 29, WBk = 30;
    const int Fe = 31, Cu = 32, Lan = 33, HayB = 35;
    const int IceB = 6;
    /// <summary>
    /// The last two lines are shape codes, passed in the shape argument rather than the type
    /// argument; the Muro com Portão blueprint passes Slab that way. They share numbers with type
    /// ids (IceB and Pan are both 6), so the meaning of a number depends on which argument it
    /// fills.
    /// </summary>
    const int Slab = 1, SlabT = 2, Stair = 3, Pil = 4, Post = 5;
    const int Pan = 6, Carp = 7, Sm = 8, Beam = 9;

    // ---- Catálogo de construções prontas ----
    static List<Bp> all;
    /// <summary>
    /// Built on the first read and reused afterwards. Callers get the shared list itself, so any
    /// change they make to it is seen by later readers.
    /// </summary>
    public static List<Bp> All { get { if (all == null) Make(); return all; } }

    /// <summary>
    /// Fills the catalogue in its fixed display order: nine blueprints written inline with Bp.Add,
    /// then the 22 Plan-based Emp builders, then the two AddDeco-based ones, 33 entries in all. The
    /// inline ones write straight into Bp, so an overlapping later Add does not replace an earlier
    /// one; both cells stay in the list.
    /// </summary>
    static void Make()
    {
        // Starts from a fresh list, replacing any earlier catalogue.
        all = new List<Bp>();

        // 1) Cabana de Madeira
        var b = new Bp { name = "Cabana de Madeira", desc = "Cabana de tábuas com porta, janelas e telhado de telha vermelha." };
        // 5x5 plank floor at y 0. The loop below draws walls at y 1..3 only on the ring where |x|
        // or |z| is 2; the continue skips the interior.
        Box(b, -2, 0, -2, 2, 0, 2, PO);
        for (int y = 1; y <= 3; y++)
            for (int z = -2; z <= 2; z++)
                for (int x = -2; x <= 2; x++)
                {
                    if (!(x == -2 || x == 2 || z == -2 || z == 2)) continue;
                    bool corner = (x == -2 || x == 2) && (z == -2 || z == 2);
                    // The door gap is two cells tall (y 1 and 2) in the middle of the z = -2 wall;
                    // y 3 above it still gets a wall cell.
                    if (z == -2 && x == 0 && y <= 2) continue; // porta
                    // Windows only at y 2 and never on a corner: the middle of each side wall (x =
                    // ±2, z = 0) and of the back wall (x = 0, z = 2). The front middle is the
                    // door. && binds tighter than ||, so the test reads (side-wall middle) or
                    // (back-wall middle).
                    bool window = y == 2 && !corner && ((x == -2 || x == 2) && z == 0 || z == 2 && x == 0);
                    b.Add(x, y, z, corner ? LO : (window ? Gl : PO));
                }
        // The roof spans -3..3 in both x and z, one cell past the walls on every side; Gable gives
        // ramp heights 4..6 and the cap at 7.
        Gable(b, -3, 3, -3, 3, 4, TR);
        // Shape 8 lantern on the front face, just outside the wall at z = -3.
        b.Add(1, 2, -3, Lan, 8);
        all.Add(b);

        // 2) Casa de Pedra
        b = new Bp { name = "Casa de Pedra", desc = "Casa de tijolo de pedra, piso de tábua, janelas de vidro e telhado azul." };
        // A full 7x7 base of type 9, then the inner 5x5 is added again as planks. Bp keeps both
        // entries for those 25 cells, in this order, and counts both in cost.
        Box(b, -3, 0, -3, 3, 0, 3, 9);
        Box(b, -2, 0, -2, 2, 0, 2, PP);
        for (int y = 1; y <= 4; y++)
            for (int z = -3; z <= 3; z++)
                for (int x = -3; x <= 3; x++)
                {
                    if (!(x == -3 || x == 3 || z == -3 || z == 3)) continue;
                    bool corner = (x == -3 || x == 3) && (z == -3 || z == 3);
                    // Door gap at the middle of the front wall, y 1..2.
                    if (z == -3 && x == 0 && y <= 2) continue;
                    // Windows sit on the two middle rows (y 2..3) next to each corner: z = ±2 on
                    // the side walls and x = ±2 on the front and back walls.
                    bool hasWindow = y >= 2 && y <= 3;
                    bool window = hasWindow && !corner && (System.Math.Abs(x) == 2 || System.Math.Abs(z) == 2)
                                  && (z != -3 || System.Math.Abs(x) >= 2);
                    b.Add(x, y, z, corner ? Pol : (window ? Gl : SBr));
                }
        // Roof one cell wider than the 7x7 walls on each side. The span -4..4 is odd, so it ends
        // in a cap at x = 0, y 9.
        Gable(b, -4, 4, -4, 4, 5, TB);
        b.Add(-1, 2, -4, Lan, 8);
        b.Add(1, 2, -4, Lan, 8);
        all.Add(b);

        // 3) Celeiro
        b = new Bp { name = "Celeiro", desc = "Celeiro vermelho com portão grande, vigas escuras e telhado de ardósia." };
        // Floor under the whole x -3..3, z -4..4 rectangle; the barn is longer along z.
        Box(b, -3, 0, -4, 3, 0, 4, PD);
        for (int y = 1; y <= 4; y++)
            for (int z = -4; z <= 4; z++)
                for (int x = -3; x <= 3; x++)
                {
                    if (!(x == -3 || x == 3 || z == -4 || z == 4)) continue;
                    bool corner = (x == -3 || x == 3) && (z == -4 || z == 4);
                    // Gate three wide and three tall in the front wall; y 4 above it is still
                    // placed as the top beam.
                    if (z == -4 && System.Math.Abs(x) <= 1 && y <= 3) continue; // portão
                    // The corners and the whole top row (y 4) use the dark type, the rest of the
                    // walls the red type.
                    bool beam = (corner || y == 4);
                    b.Add(x, y, z, beam ? PD : WRd);
                }
        // The roof reaches two cells past the front and back walls (z -5..5) but only one past the
        // sides.
        Gable(b, -4, 4, -5, 5, 5, TS);
        // Hay bales inside along x = 2 at z = -3, 0 and 3.
        for (int z = -3; z <= 3; z += 3) b.Add(2, 1, z, HayB);
        all.Add(b);

        // 4) Mirante (torre de vigia)
        b = new Bp { name = "Mirante", desc = "Torre de vigia de troncos com plataforma, cerca e escada." };
        // Four log legs at (±2, ±2), from y 0 to 4, carry the platform at y 5.
        foreach (int sx in new[] { -1, 1 })
            foreach (int sz in new[] { -1, 1 })
                for (int y = 0; y <= 4; y++) b.Add(sx * 2, y, sz * 2, LO);
        Box(b, -2, 5, -2, 2, 5, 2, PO);
        for (int x = -2; x <= 2; x++)
        {
            // Shape 5 rails at y 6 along the front and back edges. The back row skips x = 2, so
            // the corner (2, 6, 2) has no rail.
            b.Add(x, 6, -2, LO, 5); if (x != 2) b.Add(x, 6, 2, LO, 5);
        }
        for (int z = -1; z <= 1; z++)
        {
            // Side rails only at z -1..1; the corners are covered by the front and back rows.
            b.Add(-2, 6, z, LO, 5); b.Add(2, 6, z, LO, 5);
        }
        // Lantern at the top of the front-left post. The stair after it climbs outside along x =
        // 3, one level up and one z forward per step, from (3, 0, -3) to (3, 5, 2).
        b.Add(-2, 7, -2, Lan, 8);
        // escada encostada de fora
        for (int y = 0; y <= 5; y++) b.Add(3, y, -3 + y, PO, 3);
        all.Add(b);

        // 5) Muro com portão
        b = new Bp { name = "Muro com Portão", desc = "Muro de pedregulho com acabamento de tijolo e portão no meio." };
        // The wall runs x -5..5 at z = 0; the gate takes the three middle columns, |x| ≤ 1.
        for (int x = -5; x <= 5; x++)
        {
            bool gate = System.Math.Abs(x) <= 1;
            for (int y = 0; y <= 2; y++)
            {
                // Over the gate only y 2 is placed, as a shape 9 log, which leaves y 0..1 open.
                if (gate && y < 2) continue;
                if (gate && y == 2) b.Add(x, y, 0, LO, 9);
                else b.Add(x, y, 0, 9);
            }
            // Top course only outside the gate, alternating: even x gets shape 0 and odd x the
            // Slab shape. C# % keeps the sign, so x = -3 gives -1, which is still non-zero and
            // therefore Slab, matching the positive odd columns.
            if (!gate) b.Add(x, 3, 0, SBr, x % 2 == 0 ? 0 : Slab);
        }
        // Lanterns on the front face (z = -1), one on each side of the gate.
        b.Add(-2, 3, -1, Lan, 8); b.Add(2, 3, -1, Lan, 8);
        all.Add(b);

        // 6) Ponte de madeira
        b = new Bp { name = "Ponte de Madeira", desc = "Ponte de tábuas com corrimão de postes." };
        // Eleven rows from z -5 to 5: each has a three-wide deck of shape 2 planks at y 0 and
        // shape 5 rails at x = ±2 one level higher.
        for (int z = -5; z <= 5; z++)
        {
            for (int x = -1; x <= 1; x++) b.Add(x, 0, z, PP, 2);
            b.Add(-2, 1, z, LP, 5); b.Add(2, 1, z, LP, 5);
        }
        all.Add(b);

        // 7) Estufa
        b = new Bp { name = "Estufa", desc = "Estufa de vidro com canteiros de terra arada (plante dentro)." };
        // A polished 5x7 base first, then type 34 over the inner 3x5 cells; both entries stay for
        // those cells.
        Box(b, -2, 0, -3, 2, 0, 3, Pol);
        for (int z = -2; z <= 2; z++)
            for (int x = -1; x <= 1; x++)
                b.Add(x, 0, z, 34); // terra arada
        for (int y = 1; y <= 3; y++)
            for (int z = -3; z <= 3; z++)
                for (int x = -2; x <= 2; x++)
                {
                    if (!(x == -2 || x == 2 || z == -3 || z == 3)) continue;
                    // Door gap in the front wall at x = 0, y 1..2.
                    if (z == -3 && x == 0 && y <= 2) continue; // porta
                    bool corner = (x == -2 || x == 2) && (z == -3 || z == 3);
                    // Corners become shape 4 iron columns; the rest of the walls are glass.
                    b.Add(x, y, z, corner ? Fe : Gl, corner ? 4 : 0);
                }
        // Flat glass roof of shape 1 at y 4 over the full 5x7 footprint.
        for (int z = -3; z <= 3; z++)
            for (int x = -2; x <= 2; x++)
                b.Add(x, 4, z, Gl, 1);
        all.Add(b);

        // 8) Horta cercada
        b = new Bp { name = "Horta Cercada", desc = "Canteiros de terra arada com cerca e um caminho no meio." };
        for (int z = -2; z <= 2; z++)
            for (int x = -3; x <= 3; x++)
            {
                // Border cells get a type 1 base and, except the entrance at (0, -2), a shape 5
                // fence at y 1. Inner cells get the path (type 9) at x = 0 and type 34 elsewhere.
                if (x == -3 || x == 3 || z == -2 || z == 2)
                {
                    if (!(z == -2 && x == 0)) b.Add(x, 1, z, PO, 5);
                    b.Add(x, 0, z, 1);
                }
                else b.Add(x, 0, z, x == 0 ? 9 : 34);
            }
        all.Add(b);

        // 9) Cais
        b = new Bp { name = "Cais de Madeira", desc = "Deque de tábuas sobre postes, bom para a beira da água." };
        // Deck three wide from z 0 to 8 at y 0; it starts at the origin and extends only toward
        // +z.
        for (int z = 0; z <= 8; z++)
        {
            for (int x = -1; x <= 1; x++) b.Add(x, 0, z, PO, 2);
            // Every third row (z 0, 3, 6) gets shape 4 logs at x = ±1 below the deck, at y -2 and
            // -1, so these cells lie under the origin level.
            if (z % 3 == 0)
                foreach (int sx in new[] { -1, 1 })
                    for (int y = -2; y <= -1; y++) b.Add(sx, y, z, LO, 4);
        }
        // Lanterns at the far end, z = 8.
        b.Add(-1, 1, 8, Lan, 8); b.Add(1, 1, 8, Lan, 8);
        all.Add(b);

        // Each builder returns a new Bp, and its position in this list is its position in All.
        all.Add(EmpCasaVila());
        all.Add(EmpCasaDoisAndares());
        all.Add(EmpCasaNobre());
        all.Add(EmpCastelo());
        all.Add(EmpTorreVigia());
        all.Add(EmpTorreDefesa());
        all.Add(EmpTorreMago());
        all.Add(EmpMuroReto());
        all.Add(EmpMuroCanto());
        all.Add(EmpPortao());
        all.Add(EmpGuarita());
        all.Add(EmpOficina());
        all.Add(EmpFerreiro());
        all.Add(EmpArmazem());
        all.Add(EmpEstabulo());
        all.Add(EmpTaverna());
        all.Add(EmpMercado());
        all.Add(EmpQuartel());
        all.Add(EmpCapela());
        all.Add(EmpPraca());
        all.Add(EmpPoco());
        all.Add(EmpPontePedra());
        all.Add(DecoChalet());
        all.Add(DecoXmasPlaza());
    }

    // ---------------------------------------------------------------
    //  NATAL - construções prontas (só enfeite)
    // ---------------------------------------------------------------

    // Chalé de Natal: paredes de tábua, porta com guirlanda, janelas decoradas,
    // telhado de neve e enfeites de Natal na frente.
    static Bp DecoChalet()
    {
        // Built straight on a Bp, mostly with AddDeco. Each decoration adds its DecoDefs parts and
        // one cost entry, and nothing is merged with the wall cells.
        var b = new Bp { name = "Chalé de Natal",
            desc = "Chalé de madeira com porta, venezianas, telhado nevado, lareira acesa, guirlanda e enfeites de Natal na frente." };
        // The garland goes in first, before the floor, so it is the first entry in the lists.
        b.AddDeco(0, 1, -2, 66, 4, 0); // guirlanda na porta
        Box(b, -2, 0, -2, 2, 0, 2, PP); // piso de tábua
        // Walls y 1..4 on the 5x5 ring. The loop leaves holes for the two door cells and for six
        // window cells that AddDeco fills afterwards.
        for (int y = 1; y <= 4; y++)
            for (int z = -2; z <= 2; z++)
                for (int x = -2; x <= 2; x++)
                {
                    if (!(x == -2 || x == 2 || z == -2 || z == 2)) continue;
                    bool corner = (x == -2 || x == 2) && (z == -2 || z == 2);
                    if (z == -2 && x == 0 && y <= 2) continue;       // porta
                    // Front and back walls: every non-corner cell at y 2 except x = 0, so x = ±1.
                    // On the front, x = 0 is already the door.
                    if (y == 2 && !corner && (z == -2 || z == 2) && x != 0) continue;  // janela (decorada abaixo)
                    // Side walls: only the middle cell (x = ±2, z = 0) at y 2.
                    if (y == 2 && !corner && (x == -2 || x == 2) && z == 0) continue;  // janela (decorada abaixo)
                    bool beam = corner;
                    // Corner posts are logs; the top row (y 4) uses the dark type and the lower
                    // rows planks.
                    b.Add(x, y, z, beam ? LO : (y == 4 ? PD : PO));
                }
        // janelas
        b.AddDeco(-1, 2, -2, 87, 0, 0); b.AddDeco(1, 2, -2, 87, 0, 0);
        // The side-wall window pieces are turned opposite ways (rotation 1 at x = -2, 3 at x = 2);
        // the back ones use rotation 2.
        b.AddDeco(-2, 2, 0, 85, 1, 1); b.AddDeco(2, 2, 0, 85, 1, 3);
        b.AddDeco(-1, 2, 2, 88, 0, 2); b.AddDeco(1, 2, 2, 88, 4, 2);
        // empenas de tábua
        foreach (int sz in new[] { -2, 2 })
        {
            // The loop variable sz is used as the x coordinate. These plank triangles close the
            // gable ends at x = ±2: three wide at y 5 and one cell at y 6, matching a roof that
            // slopes in z.
            for (int z = -1; z <= 1; z++) b.Add(sz, 5, z, PO);
            b.Add(sz, 6, 0, PO);
        }
        // telhado coberto de neve + gelo no espigão
        for (int z = -3; z <= 3; z++)
        {
            // The outer loop variable z is passed as x, so the roof covers x -3..3. For each x, k
            // = 0..2 places roof pieces stepping inward from z = -3 (rotation 0) and z = 3
            // (rotation 2), rising from y 4 to 6.
            for (int k = 0; k < 3; k++)
            {
                b.AddDeco(z, 4 + k, -3 + k, 76, 8, 0);
                b.AddDeco(z, 4 + k, 3 - k, 76, 8, 2);
            }
            // Ridge piece at z = 0, y 7, above the top step of both slopes.
            b.AddDeco(z, 7, 0, 79, 8, 0);
        }
        // interior
        b.AddDeco(0, 1, 1, 110, 1, 0);
        b.AddDeco(1, 1, 1, 94, 0, 0);
        b.AddDeco(-1, 1, 1, 96, 3, 0);
        b.AddDeco(-1, 1, 0, 90, 0, 0);
        b.AddDeco(-1, 1, -1, 91, 0, 2);
        b.AddDeco(1, 1, -1, 93, 1, 0);
        b.AddDeco(0, 1, 0, 99, 0, 0);
        b.AddDeco(1, 1, 0, 99, 0, 0);
        // Two shape 5 cells above the ceiling centre, at y 5 and 6, inside the gable.
        b.Add(0, 5, 0, PD, 5); b.Add(0, 6, 0, PD, 5);
        b.AddDeco(0, 4, 0, 103, 1, 0);
        // enfeites de Natal na frente da casa
        b.AddDeco(0, 0, -3, 64, 0, 0);
        b.AddDeco(0, 0, -4, 115, 0, 0); b.AddDeco(0, 0, -5, 115, 0, 0);
        b.AddDeco(0, 3, -3, 121, 0, 0);
        b.AddDeco(-1, 3, -3, 120, 2, 0); b.AddDeco(1, 3, -3, 120, 2, 0);
        b.AddDeco(3, 0, -4, 119, 1, 0);
        b.AddDeco(3, 0, -3, 123, 0, 0);
        b.AddDeco(-3, 0, -4, 125, 1, 0);
        b.AddDeco(-1, 0, -5, 124, 0, 0); b.AddDeco(1, 0, -5, 124, 0, 0);
        b.AddDeco(-2, 0, -5, 104, 0, 0);
        return b;
    }

    // Praça de Natal: lajota ao redor de uma Árvore de Natal grande,
    // presentes em volta, bancos virados para ela, postes de luz, bengalas de doce e bonecos.
    static Bp DecoXmasPlaza()
    {
        // Same AddDeco approach on a 7x7 square around the origin: the large tree stands at the
        // centre, and ground paving goes only where nothing else stands.
        var b = new Bp { name = "Praça de Natal",
            desc = "Praça de lajotas com a Árvore de Natal grande no meio, presentes, bancos virados para ela, postes de luz, bengalas e bonecos de neve." };
        b.AddDeco(0, 0, 0, 119, 2, 0); // Árvore de Natal grande
        // Cells taken by placed items, keyed as (x + 8) * 16 + (z + 8). The keys are unique for x
        // and z in -8..7, which covers the -3..3 square used here.
        HashSet<int> used = new HashSet<int>();
        // Places an item at ground level and records its cell, so the paving pass skips it.
        void P(int x, int z, int type, int var, int rot)
        {
            b.AddDeco(x, 0, z, type, var, rot);
            used.Add((x + 8) * 16 + z + 8);
        }
        // presentes em volta
        P(1, -1, 123, 4, 0);
        P(-1, 1, 123, 1, 2);
        P(1, 1, 123, 2, 3);
        P(-1, -1, 123, 3, 1);
        // bancos virados para a árvore
        P(0, -3, 92, 0, 2);
        P(0, 3, 92, 0, 0);
        P(-3, 0, 92, 0, 3);
        P(3, 0, 92, 0, 1);
        // postes de luz
        foreach (int x in new[] { -3, 3 })
            foreach (int z in new[] { -3, 3 })
                P(x, z, 104, 0, 0);
        // bengalas e bonecos de neve nas diagonais
        P(-2, -2, 124, 3, 0); P(2, -2, 124, 3, 0);
        P(-2, 2, 125, 3, 2); P(2, 2, 125, 0, 2);
        // The tree was added directly, not through P, so its cell is marked by hand: (0 + 8) * 16
        // + (0 + 8) = 136. With the 16 distinct P cells that makes 17 used cells, so the paving
        // loop adds 49 - 17 = 32 tiles.
        used.Add(136); // (0,0) é onde fica o tronco da árvore: não pintar a lajota em cima
        // resto da praça com lajota
        for (int z = -3; z <= 3; z++)
            for (int x = -3; x <= 3; x++)
                if (!used.Contains((x + 8) * 16 + z + 8))
                    b.AddDeco(x, 0, z, 115, 1, 0);
        return b;
    }
    // ---------------------------------------------------------------
    //  EMPÓRIO: construções prontas
    // ---------------------------------------------------------------

    static Bp EmpCasaVila()
    {
        // House on a 7x7 footprint. Later calls overwrite earlier ones cell by cell: the window S
        // calls replace plaster cells, Corners replaces both ring layers at the corners, and Clear
        // opens the door in cells the Ring had placed.
        var p = new Plan();
        p.Fill(-3, 0, -3, 3, 0, 3, 9);
        p.Fill(-2, 0, -2, 2, 0, 2, PO);
        // Plaster walls at y 1..2 and a dark band at y 3, both on the ring where |x| or |z| is 3.
        p.Ring(-3, 1, -3, 3, 2, 3, Pla);
        p.Ring(-3, 3, -3, 3, 3, 3, PD);
        p.Corners(-3, 1, -3, 3, 3, 3, LO);
        // Two-tall door in the front middle. Cleared cells are only hidden, so a later S at the
        // same spot would bring them back.
        p.Clear(0, 1, -3, 0, 2, -3);
        foreach (int sx in new[] { -2, 2 })
        {
            p.S(sx, 2, -3, Gl);
            p.S(sx, 2, 3, Gl);
        }
        foreach (int sz in new[] { -1, 1 })
        {
            p.S(-3, 2, sz, Gl);
            p.S(3, 2, sz, Gl);
        }
        // With alongZ true the ramps step inward along x (-4..4) and each row spans z -4..4. Ramps
        // sit at x ±4 on y 4, ±3 on 5, ±2 on 6 and ±1 on 7; the odd span closes with a dark ridge
        // at x = 0, y 8. Plaster end walls fill between the ramps at z = -3 and 3 on each level.
        p.Roof(true, -4, 4, -4, 4, 4, TR, Pla, -3, 3, false, PD);
        // Gable-end windows at y 6 on both plaster ends.
        p.S(0, 6, -3, Gl);
        p.S(0, 6, 3, Gl);
        // Chimney at x = 2, z = 2 from y 1 to 8, topped at y 9, one level above the ridge.
        p.Fill(2, 1, 2, 2, 8, 2, RBr); // chaminé
        p.S(2, 9, 2, Cob, 1);
        p.S(1, 1, 2, Lan, 8); // lareira
        // Bed head in red at (-2, 1, 1) with its white foot one cell toward +z.
        p.Bed(-2, 1, 1, 0, 1, WRd);
        p.Table(0, 1, 1);
        p.S(1, 1, 1, LO, 8);
        p.S(-2, 1, -2, LO, 4);
        // Two shape 1 cobble steps out of the door, at z = -4 and -5.
        p.S(0, 0, -4, Cob, 1); // degrau
        p.S(0, 0, -5, Cob, 1);
        p.Lamp(2, 0, -4, LO);
        // Flower boxes beside the house at x = ±4, z = ±1: a leaf block at y 0 and a shape 8
        // colour cell on top, red in front and yellow behind.
        foreach (int sx in new[] { -4, 4 })
            foreach (int z in new[] { -1, 1 })
            {
                p.S(sx, 0, z, Lf);
                p.S(sx, 1, z, z < 0 ? WRd : WYe, 8);
            }
        // Emit moves the first TR cell to the head of the order.
        return p.Emit("Casa de Vila",
            "Moradia pequena de enxaimel: gesso branco, troncos nos cantos, lareira com chaminé e telhado vermelho.", TR);
    }

    static Bp EmpCasaDoisAndares()
    {
        var p = new Plan();
        // Ground storey on a 9x7 footprint (x -4..4, z -3..3).
        p.Fill(-4, 0, -3, 4, 0, 3, SBr);   // térreo reforçado
        p.Fill(-3, 0, -2, 3, 0, 2, PP);     // piso de tábua
        p.Ring(-4, 1, -3, 4, 3, 3, SBr);
        p.Corners(-4, 1, -3, 4, 3, 3, Pol);
        p.Clear(0, 1, -3, 0, 2, -3);
        foreach (int sx in new[] { -2, 2 }) p.S(sx, 2, -3, Gl);
        foreach (int sx in new[] { -2, 0, 2 })
        {
            p.S(sx, 2, 3, Gl);
        }
        p.S(-4, 2, 0, Gl); p.S(4, 2, 0, Gl);
        // 2o andar, com balanço na frente
        p.Fill(-4, 4, -4, 4, 4, 3, PD);
        p.Fill(-3, 4, -3, 3, 4, 2, PP);
        foreach (int sz in new[] { -4, 4 })
            p.Fill(sz, 1, -4, sz, 3, -4, LO, 4); // vigas empilhadas
        // Hanging lamps under the overhang at y 3, x = ±1.
        foreach (int sx in new[] { -1, 1 }) p.HangLamp(sx, 3, -4);
        // Upper walls from y 5 to 7 on the larger x -4..4, z -4..3 ring. The y 7 layer is then
        // overwritten by the dark band, and log corners overwrite all three layers.
        p.Ring(-4, 5, -4, 4, 7, 3, Pla);
        p.Ring(-4, 7, -4, 4, 7, 3, PD);
        p.Corners(-4, 5, -4, 4, 7, 3, LO);
        // Two-tall log studs at x = ±2 on the front and back walls, and at x = ±4, z = 0 on the
        // sides.
        foreach (int sx in new[] { -2, 2 }) { p.Fill(sx, 5, -4, sx, 6, -4, LO); p.Fill(sx, 5, 3, sx, 6, 3, LO); }
        foreach (int sz in new[] { -4, 4 }) p.Fill(sz, 5, 0, sz, 6, 0, LO);
        foreach (int sx in new[] { -3, 0, 3 }) { p.S(sx, 6, -4, Gl); p.S(sx, 6, 3, Gl); }
        p.S(0, 5, -4, Gl);
        foreach (int sz in new[] { -4, 4 })
        {
            p.S(sz, 6, -2, Gl); p.S(sz, 6, 2, Gl);
        }
        // sótão + telhado
        p.Roof(false, -5, 4, -5, 5, 8, TS, Pla, -4, 4, false, -1);
        foreach (int sz in new[] { -4, 4 })
        {
            // Gable windows at y 10, z -1 and 0, in both end walls.
            p.S(sz, 10, -1, Gl); p.S(sz, 10, 0, Gl);
        }
        // Chimney at (3, 2) from y 1 to 11 with its cap at 12.
        p.Fill(3, 1, 2, 3, 11, 2, RBr);
        p.S(3, 12, 2, Cob, 1);
        p.S(2, 1, 2, Lan, 8);
        // Inside stair climbing along +x at z = 2: four steps from (-3, 1) to (0, 4), each
        // rotation 1.
        for (int k = 0; k < 4; k++) p.S(-3 + k, 1 + k, 2, PO, 3, 1);
        // Removes the upper-floor cells above the first three steps, leaving the stairwell open.
        p.Clear(-3, 4, 2, -1, 4, 2);
        p.Table(1, 1, -1);
        p.S(0, 1, -1, LO, 8); p.S(2, 1, -1, LO, 8);
        p.S(-3, 1, -2, LO, 4);
        // Upper-storey beds at y 5.
        p.Bed(2, 5, -2, 0, 1, WBl);
        p.Bed(-3, 5, -2, 0, 1, WRd);
        p.S(1, 5, 1, PP);
        p.S(-3, 5, 1, LO, 4);
        p.S(1, 5, -3, Lan, 8);
        // Front steps, and purple flowers on both sides at z = -5.
        p.S(0, 0, -4, Cob, 1); p.S(0, 0, -5, Cob, 1);
        foreach (int sx in new[] { -3, 3 })
        {
            p.S(sx, 0, -5, Lf); p.S(sx, 1, -5, WPu, 8);
        }
        return p.Emit("Casa de Dois Andares",
            "Térreo de tijolo de pedra e andar de cima em enxaimel com balanço na frente, escada por dentro e telhado de ardósia.", TS);
    }

    static Bp EmpCasaNobre()
    {
        var p = new Plan();
        // 13x11 base. The walls run from y 1 to 7 on the ring x = ±6, z = ±5.
        p.Fill(-6, 0, -5, 6, 0, 5, Pol);     // basamento de pedra
        p.Fill(-5, 0, -4, 5, 0, 4, PD);      // piso de tábua cara
        p.Ring(-6, 1, -5, 6, 7, 5, Pla);
        // Corner columns alternate by height: even y brick, odd y polished.
        for (int y = 1; y <= 7; y++)
            p.Corners(-6, y, -5, 6, y, 5, y % 2 == 0 ? SBr : Pol);
        // This band is written after the corners, so at y 4 the corner cells become polished too.
        p.Ring(-6, 4, -5, 6, 4, 5, Pol);     // cinta de pedra no meio
        // janelas duplas
        foreach (int x in new[] { -4, -2, 2, 4 })
            foreach (int sz in new[] { -5, 5 })
            {
                // Two-tall window pairs at y 2..3 and 5..6 on the front and back at x = ±2 and ±4.
                // The middle x = 0 gets both pairs on the back but only the upstairs pair on the
                // front, above the door.
                p.Fill(x, 2, sz, x, 3, sz, Gl);
                p.Fill(x, 5, sz, x, 6, sz, Gl);
            }
        p.Fill(0, 5, -5, 0, 6, -5, Gl);
        p.Fill(0, 2, 5, 0, 3, 5, Gl);
        p.Fill(0, 5, 5, 0, 6, 5, Gl);
        foreach (int sx in new[] { -2, 0, 2 })
            foreach (int sz in new[] { -6, 6 })
            {
                // Here sz is the x coordinate and sx the z coordinate: side-wall windows at x = ±6
                // and z = -2, 0, 2.
                p.Fill(sz, 2, sx, sz, 3, sx, Gl);
                p.Fill(sz, 5, sx, sz, 6, sx, Gl);
            }
        // porta entre duas colunas
        p.Clear(0, 1, -5, 0, 3, -5);
        p.Fill(-1, 1, -5, -1, 3, -5, Pol);
        p.Fill(1, 1, -5, 1, 3, -5, Pol);
        // telhado de quatro águas
        p.Pyramid(-7, -6, 7, 6, 8, TB, false);
        foreach (int sx in new[] { -4, 4 })
        {
            // Two chimneys at x = ±4, z = 3, from y 8 to 13, capped at 14.
            p.Fill(sx, 8, 3, sx, 13, 3, RBr); p.S(sx, 14, 3, Cob, 1);
        }
        // pórtico: colunas de mármore + frontão
        p.Fill(-3, 0, -8, 3, 0, -6, Pol);
        p.Fill(-2, 0, -9, 2, 0, -9, Pol, 3);
        foreach (int sx in new[] { -3, -1, 1, 3 })
        {
            // Four shape 4 marble columns along z = -8 at y 1..4, under a polished deck at y 5.
            p.Fill(sx, 1, -8, sx, 4, -8, Mar, 4);
        }
        p.Fill(-3, 5, -8, 3, 5, -6, Pol);
        // Small gable over the portico. The ramps step along x -4..4 from y 6, the rows span z
        // -9..-6, and both end-wall arguments are -8, so the marble fill forms one pediment row at
        // z = -8. The odd span closes in a TB cap at x = 0, y 10.
        p.Roof(true, -4, 4, -9, -6, 6, TB, Mar, -8, -8, false, -1);
        p.S(0, 7, -8, Gl);
        foreach (int sx in new[] { -5, 5 })
            p.Banner(sx, 7, -6, 0, WBl, WYe, 2);
        foreach (int sx in new[] { -5, 5 }) p.Lamp(sx, 0, -8, Fe);
        // piso de cima e escada por dentro
        p.Fill(-5, 4, -4, 5, 4, 4, PD);
        // Stair on the west side at x = -5, from (z -3, y 1) to (z 0, y 4); the floor above its
        // first three steps is then cleared.
        for (int k = 0; k < 4; k++) p.S(-5, 1 + k, -3 + k, PO, 3, 0);
        p.Clear(-5, 4, -3, -5, 4, -1);
        // Shape 7 carpet along x = 0 from the door inward.
        p.Fill(0, 1, -4, 0, 1, -1, WRd, 7); // tapete
        // Three tables in a row at z = 2, with seats on both sides.
        for (int x = 1; x <= 3; x++) p.Table(x, 1, 2);
        foreach (int x in new[] { 1, 2, 3 })
        {
            p.S(x, 1, 1, LO, 8); p.S(x, 1, 3, LO, 8);
        }
        p.HangLamp(0, 3, 0);
        p.S(4, 1, -3, LO, 4);
        p.S(-4, 1, 3, PP);
        p.Bed(2, 5, 2, 0, 1, WBl);
        p.Bed(4, 5, 2, 0, 1, WBl);
        p.Bed(-2, 5, 2, 0, 1, WRd);
        p.S(-3, 5, -3, Lan, 8);
        p.S(3, 5, -3, Lan, 8);
        return p.Emit("Casa Nobre", "Mansão de dois andares com cunhais de pedra, cinta de pedra polida, pórtico de colunas de mármore, frontão, telhado de quatro águas e salão por dentro.", TB);
    }

    /// <summary>Castelo: muralha 25x25 com ameias e passarela, portão, quatro torres de canto, torre de menagem no meio.</summary>
    static Bp EmpCastelo()
    {
        // Castle on one Plan centred on the origin, reaching ±14 in x and z. Overwrites matter
        // throughout: a second Ring recolours the wall base, Clear cuts the gate and the tower
        // cores, and later S and Fill calls revive cleared cells as lintels and floors.
        var p = new Plan();
        p.Ring(-12, 0, -12, 12, 4, 12, SBr);          // muralha
        // This Ring overwrites y 0 of the wall with cobble.
        p.Ring(-12, 0, -12, 12, 0, 12, Cob);          // pé
        // Walkway ring one cell inside the wall, at the wall-top height y 4.
        p.Ring(-11, 4, -11, 11, 4, 11, Pol);          // passarela
        // Parapet at y 5: full merlons at the corners and at even offsets from the -12 edge, shape
        // 1 cells between them.
        p.Crenels(-12, 5, -12, 12, 12, SBr);
        // Gate opening three wide, y 0..3. The next line re-places its two upper side cells as
        // shape 2 bricks, which revives them.
        p.Clear(-1, 0, -12, 1, 3, -12);              // portão
        p.S(-1, 3, -12, SBr, 2); p.S(1, 3, -12, SBr, 2);
        // Portcullis row just inside the gate, at z = -11, y 3.
        p.Fill(-1, 3, -11, 1, 3, -11, Fe, 6);        // grade levadiça
        foreach (int sx in new[] { -3, 3 })             // dois bastiões na frente
        {
            // Each bastion is a 3x3 shell over x sx-1..sx+1, z -13..-11, y 0..7, sticking out one
            // cell in front of the wall line z = -12.
            p.Ring(sx - 1, 0, -13, sx + 1, 7, -11, SBr);
            p.Ring(sx - 1, 0, -13, sx + 1, 0, -11, Cob);
            // The bastion centre lies on the main wall line: the Clear hides its crenel at y 5 (y
            // 6..7 hold nothing to clear), and the wall top at y 4 becomes polished.
            p.Clear(sx, 5, -12, sx, 7, -12);
            p.S(sx, 4, -12, Pol);
            // Bastion parapet at y 8.
            p.Crenels(sx - 1, 8, -13, sx + 1, -11, SBr);
            p.S(sx, 3, -13, Gl); p.S(sx, 6, -13, Gl);
            // Banner on the outer face at z = -14: trim at y 6 and three cells below.
            p.Banner(sx, 6, -14, 0, WRd, WYe, 3);
            // Two-tall opening in the inner face at z = -11, y 5..6.
            p.Clear(sx, 5, -11, sx, 6, -11);
        }
        foreach (int sx in new[] { -1, 1 })              // quatro torres de canto (telhado cônico + pendão)
        foreach (int sz in new[] { -1, 1 })
        {
            // Tower centres at the four wall corners (±12, ±12).
            int ox = sx * 12, oz = sz * 12;
            // Clearing the 3x3 core first hides the wall and walkway cells the earlier Rings put
            // there. The octagon shell then re-adds its own edge cells.
            p.Clear(ox - 1, 0, oz - 1, ox + 1, 9, oz + 1); // espaço oco dentro da torre
            // Hollow octagon of half-size 2 (5x5 minus its corners) from y 0 to 9; the next call
            // recolours its base layer as cobble.
            p.Oct(ox, oz, 2, 0, 9, SBr, 0, true);
            p.Oct(ox, oz, 2, 0, 0, Cob, 0, true);          // chanfro do pé
            // Floor at y 4 over the 3x3 core, reviving cells the Clear above had hidden.
            p.Fill(ox - 1, 4, oz - 1, ox + 1, 4, oz + 1, PD); // piso a meia altura
            // sx and sz are the corner's signs, so ox - 2*sx and oz - 2*sz are the tower edges
            // that face the courtyard; the two-tall slits at y 5..6 go there.
            p.Clear(ox - 2 * sx, 5, oz - sz, ox - 2 * sx, 6, oz - sz); // seteiras
            p.Clear(ox - sx, 5, oz - 2 * sz, ox - sx, 6, oz - 2 * sz);
            // Windows on the outer edges, ox + 2*sx and oz + 2*sz, at y 3 and 7.
            p.S(ox + 2 * sx, 3, oz, Gl); p.S(ox, 3, oz + 2 * sz, Gl);
            p.S(ox + 2 * sx, 7, oz, Gl); p.S(ox, 7, oz + 2 * sz, Gl);
            // Steep square cap over the 5x5 top from y 10: rings at 10/11 and 12/13, then a single
            // cell at 14/15, so Pyramid returns 16. The pole goes at 16 and 17 and the flag beside
            // it at 17.
            int cone = p.Pyramid(ox - 2, oz - 2, ox + 2, oz + 2, 10, TS, true);
            p.S(ox, cone, oz, LO, 5); p.S(ox, cone + 1, oz, LO, 5);
            p.S(ox + 1, cone + 1, oz, WRd, 6);
        }
        foreach (int sx in new[] { -1, 1 })               // escadas até a passarela da frente
        for (int k = 0; k <= 4; k++)
        {
            // For each side, k = 0..4 gives x = ±5..±9 along z = -10: a step at height k with
            // solid brick under it, rising to the walkway at y 4. Steps at x > 0 use rotation 1,
            // the others 3.
            int cx = sx * (5 + k);
            if (k > 0) p.Fill(cx, 0, -10, cx, k - 1, -10, SBr);
            p.S(cx, k, -10, SBr, 3, sx > 0 ? 1 : 3);
        }
        // torre de menagem
        p.Ring(-5, 0, -2, 5, 11, 6, SBr);
        p.Ring(-5, 0, -2, 5, 0, 6, Cob);
        p.Corners(-5, 1, -2, 5, 11, 6, Pol);
        p.Fill(-4, 0, -1, 4, 0, 5, PD);                  // salão do térreo
        p.Fill(-4, 4, -1, 4, 4, 5, PD);
        p.Fill(-4, 8, -1, 4, 8, 5, PD);
        p.Fill(-5, 12, -2, 5, 12, 6, Pol);
        p.Crenels(-5, 13, -2, 5, 6, SBr);
        // Door cleared three wide for y 0..2. The two upper side cells then come back as shape 2,
        // so the opening narrows at the top.
        p.Clear(-1, 0, -2, 1, 2, -2);                    // porta da torre
        p.S(-1, 2, -2, SBr, 2); p.S(1, 2, -2, SBr, 2);
        // At y 2, 6 and 10: x = ±3 on the front and back, z = 0 and 4 on both sides, and x = 0 on
        // the back. The front middle gets windows only at 6 and 10, above the door.
        foreach (int y in new[] { 2, 6, 10 })
        {
            foreach (int sx in new[] { -3, 3 }) { p.S(sx, y, -2, Gl); p.S(sx, y, 6, Gl); }
            foreach (int sz in new[] { 0, 4 }) { p.S(-5, y, sz, Gl); p.S(5, y, sz, Gl); }
            p.S(0, y, 6, Gl);
        }
        p.S(0, 6, -2, Gl); p.S(0, 10, -2, Gl);
        foreach (int sx in new[] { -2, 2 })              // estandartes na frente
            p.Banner(sx, 10, -3, 0, WRd, WYe, 4);
        // Zigzag stair. The first flight runs along +x at z = 5 from (-2, y 1) to (1, y 4), each
        // step after the first on a brick column; then the y 4 floor is opened at x -2..0.
        for (int k = 1; k <= 4; k++)                     // escada interna em zigue-zague
        {
            int tx = -3 + k;
            if (k > 1) p.Fill(tx, 1, 5, tx, k - 1, 5, SBr);
            p.S(tx, k, 5, PO, 3, 1);
        }
        p.Clear(-2, 4, 5, 0, 4, 5);
        // The second flight runs back along -x at z = 4 from (3, y 5) to (0, y 8), rotation 3; the
        // y 8 floor is then opened at x 1..3.
        for (int k = 0; k <= 3; k++)
        {
            int tx = 3 - k;
            if (k > 0) p.Fill(tx, 5, 4, tx, 4 + k, 4, SBr);
            p.S(tx, 5 + k, 4, PO, 3, 3);
        }
        p.Clear(1, 8, 4, 3, 8, 4);
        // The third flight runs along +x at z = 5 from (-3, y 9) to (0, y 12), reaching the roof,
        // which is opened at x -3..-1.
        for (int k = 0; k <= 3; k++)
        {
            int tx = -3 + k;
            if (k > 0) p.Fill(tx, 9, 5, tx, 8 + k, 5, SBr);
            p.S(tx, 9 + k, 5, PO, 3, 1);
        }
        p.Clear(-3, 12, 5, -1, 12, 5);
        // Small 3x3 brick room on the roof over x -1..1, z 1..3, y 13..16, with a two-tall door
        // cleared in its z = 1 face.
        p.Ring(-1, 13, 1, 1, 16, 3, SBr);                // base do telhado da torre
        p.Clear(0, 13, 1, 0, 14, 1);
        // Steep cap over x -2..2, z 0..4 from y 17: rings at 17/18 and 19/20, a single cell at
        // 21/22, so pyrAt is 23 and the copper mast takes 23..24.
        int pyrAt = p.Pyramid(-2, 0, 2, 4, 17, TB, true);
        p.S(0, pyrAt, 2, Cu, 5); p.S(0, pyrAt + 1, 2, Cu, 5); p.S(1, pyrAt + 1, 2, WYe, 6);
        // Shape 7 cobble path from the gate inward to the keep door.
        p.Fill(-1, 0, -11, 1, 0, -3, Cob, 7);            // acesso do portão ao pátio
        foreach (int sx in new[] { -3, 3 }) p.Lamp(sx, 0, -7, Fe);
        // Props in the yard on both sides of the keep.
        p.S(7, 0, 2, LO, 4); p.S(8, 0, 2, LO, 4);
        p.S(7, 0, 3, PP); p.S(-8, 0, 3, HayB); p.S(-8, 0, 4, HayB); p.S(-8, 1, 3, HayB, 1);
        // The icon type is SBr, so the first SBr cell in bottom-up order moves to the front.
        return p.Emit("Castelo", "Muralha de 25 x 25 com ameias e passarela, portão com grade levadiça, quatro torres de canto e a torre de menagem de três andares no meio.", SBr);
    }

    /// <summary>Torre de vigia alta: pé de pedra, corpo de tábua, plataforma cercada e escada em caracol num poste.</summary>
    static Bp EmpTorreVigia()
    {
        // Square 5x5 tower: cobble base y 0..2, plank shell y 3..8 with corner posts, and a 7x7
        // platform at y 9.
        var p = new Plan();
        p.Ring(-2, 0, -2, 2, 2, 2, Cob);               // pé de pedra
        p.Ring(-2, 3, -2, 2, 8, 2, PP);                // corpo de madeira
        p.Corners(-2, 3, -2, 2, 8, 2, LP);
        // Front door at y 0..1 in the cobble base.
        p.Clear(0, 0, -2, 0, 1, -2);                   // porta
        p.S(0, 6, 2, Gl); p.S(-2, 6, 0, Gl); p.S(2, 6, 0, Gl); p.S(0, 5, -2, Gl);
        p.Fill(-3, 9, -3, 3, 9, 3, PD);                // plataforma
        // Shape 5 fence on the 7x7 rim at y 10. The corner posts from 10 to 12 then replace the
        // fence at the corners.
        p.Ring(-3, 10, -3, 3, 10, 3, LO, 5);           // cerca do mirante
        p.Corners(-3, 10, -3, 3, 12, 3, LP, 4);
        // Flat 9x9 pyramid from y 12: rings at 12, 13, 14 and 15, then a single cap at 16, so cone
        // is 17 and the pole stands at 17..18.
        int cone = p.Pyramid(-4, -4, 4, 4, 12, TR, false);
        p.S(0, cone, 0, LP, 5); p.S(0, cone + 1, 0, LP, 5); p.S(1, cone + 1, 0, WRd, 6);
        p.S(-2, 10, 2, Lan, 8); p.S(2, 10, 2, Lan, 8);
        // Spiral from y 0 to 9 around the centre. It runs after the platform, so its clears and
        // its top step cut the stairwell into the y 9 cells.
        p.Spiral(0, 0, 0, 9, PO, LP, 0);
        return p.Emit("Torre de Vigia", "Torre alta de pedra e tábuas com escada em caracol, plataforma cercada e telhado vermelho para ver longe.", TR);
    }

    /// <summary>Torre de defesa: corpo de pedra chanfrado com seteiras, plataforma de arqueiros com ameias no topo.</summary>
    static Bp EmpTorreDefesa()
    {
        // Octagonal tower of half-size 3: brick shell y 0..11, recoloured to cobble at y 0..1,
        // with a solid cobble floor at y 0.
        var p = new Plan();
        p.Oct(0, 0, 3, 0, 11, SBr, 0, true);           // corpo chanfrado
        p.Oct(0, 0, 3, 0, 1, Cob, 0, true);
        p.Oct(0, 0, 3, 0, 0, Cob, 0, false);
        foreach (int y in new[] { 4, 8 })             // dois pisos de tábua
        {
            // Each floor is a 5x5 slab with its 3x3 centre removed, which leaves the space the
            // spiral stair runs in.
            p.Fill(-2, y, -2, 2, y, 2, PD);
            p.Clear(-1, y, -1, 1, y, 1);
        }
        p.Clear(0, 1, -3, 0, 2, -3);                  // porta
        // Two-tall slits at y 5..6 and 9..10, cut into the back and both sides of the shell.
        foreach (int sy in new[] { 5, 9 })
        {
            p.Clear(0, sy, 3, 0, sy + 1, 3);          // seteiras
            p.Clear(-3, sy, 0, -3, sy + 1, 0);
            p.Clear(3, sy, 0, 3, sy + 1, 0);
        }
        p.Clear(-2, 6, -3, -2, 7, -3); p.Clear(2, 6, -3, 2, 7, -3); // janelinhas da frente
        // Platform: a shape 2 octagonal rim of half-size 4 at y 11, a full octagon deck at y 12,
        // and crenels on its edges at y 13.
        p.Oct(0, 0, 4, 11, 11, Pol, 2, true);         // beiral da plataforma
        p.Oct(0, 0, 4, 12, 12, Pol, 0, false);
        // OctCrenels places edge cells only, never the cut corners: (4, 0) gets shape 0 and (4, 1)
        // shape 1, alternating with the parity of x + z.
        p.OctCrenels(0, 0, 4, 13, SBr);
        foreach (int sx in new[] { -3, 3 }) foreach (int sz in new[] { -3, 3 }) p.S(sx, 13, sz, Lan, 8);
        // Banners on all four sides, hanging from y 10 just under the rim; those on the x faces
        // use rotation 1.
        p.Banner(0, 10, -4, 0, WRd, WYe, 3); p.Banner(0, 10, 4, 0, WRd, WYe, 3);
        p.Banner(-4, 10, 0, 1, WRd, WYe, 3); p.Banner(4, 10, 0, 1, WRd, WYe, 3);
        // Mast at the centre from y 13 to 15, with a flag at (1, 15, 0).
        p.Fill(0, 13, 0, 0, 15, 0, LO, 5);             // mastro
        p.S(1, 15, 0, WRd, 6);
        p.S(-2, 13, 2, PP); p.S(-2, 14, 2, Fe, 8);
        // Spiral from y 1 to 12: post at the centre on y 1..11 and steps on the eight neighbours.
        // The deck cells above the last three steps are cleared to open the top.
        p.Spiral(0, 0, 1, 12, PO, Pol, 0);
        return p.Emit("Torre de Defesa", "Torre de pedra chanfrada com seteiras, escada em caracol e uma plataforma larga de arqueiros com ameias no topo.", SBr);
    }

    /// <summary>Torre do mago: torre redonda de gesso e pedra, escada em caracol, sacada cercada, telhado cônico com um cristal no topo.</summary>
    static Bp EmpTorreMago()
    {
        // Round tower. Disc picks cells by Band, the rounded distance from the centre, so the
        // radius 3 ring is the cells with Band exactly 3, such as (3, 1) and (2, 2).
        var p = new Plan();
        p.Disc(0, 0, 3, 0, 0, Pol, false);           // pé da torre
        p.Disc(0, 0, 3, 1, 14, Pla, true);           // parede de gesso
        // Stone bands at y 1, 5, 10 and 14 overwrite the plaster ring.
        foreach (int y in new[] { 1, 5, 10, 14 })    // cintas de pedra
            p.Disc(0, 0, 3, y, y, Pol, true);
        p.Clear(0, 1, -3, 0, 2, -3);                 // porta
        // Windows on three sides at y 3, 7 and 12, and on the front one level higher, above the
        // door.
        foreach (int y in new[] { 3, 7, 12 })
        {
            p.S(-3, y, 0, Gl); p.S(3, y, 0, Gl); p.S(0, y, 3, Gl);
            p.S(0, y + 1, -3, Gl);
        }
        // The floors at y 5 and 10 are only the Band 2 ring, which leaves the Band ≤ 1 core open
        // for the spiral; every spiral cell, such as (1, 1) with √2 → 1, lies in that core. The
        // floor at y 14 is a full disc.
        foreach (int y in new[] { 5, 10 })           // pisos de tábua
            p.Disc(0, 0, 2, y, y, PD, true);
        p.Disc(0, 0, 2, 14, 14, PD, false);
        // Balcony: Band 4 and 5 rings at y 10, joined to the Band 2 floor through the stone band
        // at Band 3.
        p.Disc(0, 0, 5, 10, 10, PD, true);           // sacada
        p.Disc(0, 0, 4, 10, 10, PD, true);
        // Fence on the Band 5 cells at y 11.
        for (int z = -5; z <= 5; z++)                // cerca da sacada
            for (int x = -5; x <= 5; x++)
                if (Plan.Band(x, z) == 5) p.S(x, 11, z, LO, 5);
        // Opening in the wall at (3, 0), y 11..12, with a shape 7 plank outside it at (4, 11, 0).
        p.Clear(3, 11, 0, 3, 12, 0); p.S(4, 11, 0, PD, 7); // saída pra sacada
        // Steep cone of radius 4 from y 15. Each ring rises two levels (ring 4 at 15/16 down to
        // ring 1 at 21/22), the centre gets a block at 23 and a cap at 24, so cone is 25 and the
        // crystal stack takes 25..27.
        int cone = p.Cone(0, 0, 4, 15, TB, true);
        p.S(0, cone, 0, Cu, 5); p.S(0, cone + 1, 0, Gl, 4); p.S(0, cone + 2, 0, Lan, 8);
        p.Banner(0, 9, -4, 0, WPu, WYe, 3);
        p.Banner(-4, 9, 0, 1, WPu, WYe, 3);
        p.Banner(4, 9, 0, 1, WPu, WYe, 3);
        p.Banner(0, 9, 4, 0, WPu, WYe, 3);
        p.S(-2, 15, 0, PD); p.S(-2, 16, 0, PD); p.S(-2, 15, 1, PD);
        p.S(2, 15, 0, Lan, 8); p.S(0, 15, 2, Cu, 8); p.S(1, 15, 2, Gl, 8);
        p.S(2, 6, 0, Lan, 8); p.S(-2, 11, 0, Lan, 8); p.S(2, 1, 1, Lan, 8);
        p.S(-2, 1, 1, WPu, 1); p.S(-2, 1, 0, PD); p.S(-2, 2, 0, PD, 1);
        // Spiral last, y 1..14; it clears the y 14 floor above its three highest steps below the
        // top.
        p.Spiral(0, 0, 1, 14, PO, Pol, 0);
        return p.Emit("Torre do Mago", "Torre redonda de gesso e pedra com escada em caracol, sacada cercada, estandartes roxos e telhado cônico com um cristal de luz.", TB);
    }

    // Trecho de muralha ao longo de x ou z, com parede de dentro e passarela.
    static void WallRun(Plan p, bool alongX, int a0, int a1, int o, int dIn)
    {
        // a runs along the chosen axis; o is the outer wall line and o + dIn the inner one.
        for (int a = a0; a <= a1; a++)
        {
            // With alongX the cells are (a, o) outside and (a, o + dIn) inside; otherwise x and z
            // swap roles.
            int x = alongX ? a : o, z = alongX ? o : a;
            int ix = alongX ? a : o + dIn, iz = alongX ? o + dIn : a;
            p.S(x, 0, z, Cob); p.S(ix, 0, iz, Cob);
            // Outer wall of solid brick at y 1..4. The inner wall is cobble at y 1..3 topped by
            // the polished walkway at y 4, so both reach the same height.
            p.Fill(x, 1, z, x, 4, z, SBr);
            p.Fill(ix, 1, iz, ix, 3, iz, Cob);       // parede de dentro
            p.S(ix, 4, iz, Pol);                     // passarela do adarve
            // Crenel at y 5 on the outer line only: odd a gets shape 1, even a shape 0. A negative
            // odd a also leaves a non-zero remainder, so -3 and 3 match.
            p.S(x, 5, z, SBr, a % 2 != 0 ? 1 : 0);  // ameias alternadas
        }
    }

    static Bp EmpMuroReto()
    {
        var p = new Plan();
        // Outer wall along x -4..4 at z = 0, inner wall at z = 1.
        WallRun(p, true, -4, 4, 0, 1);
        // Buttresses in front at z = -1 at both ends: a cobble base and a shape 3 brick above it.
        foreach (int sx in new[] { -4, 4 }) p.S(sx, 0, -1, Cob);
        foreach (int sx in new[] { -4, 4 }) p.S(sx, 1, -1, SBr, 3);
        p.Banner(0, 4, -1, 0, WRd, WYe, 2);
        p.S(-2, 5, 1, Lan, 8);
        p.S(2, 5, 1, Lan, 8);
        return p.Emit("Muralha (Trecho Reto)", "Trecho de 9 blocos de muralha de pedra com ameias, passarela por dentro, contrafortes e estandarte. Encaixe vários lado a lado.", SBr);
    }

    static Bp EmpMuroCanto()
    {
        var p = new Plan();
        // 3x3 pillar at the origin: cobble base, brick from y 1 to 4, polished top at y 5 and
        // crenels at y 6, with polished corner columns replacing the brick.
        p.Fill(-1, 0, -1, 1, 0, 1, Cob);
        p.Fill(-1, 1, -1, 1, 4, 1, SBr);
        p.Fill(-1, 5, -1, 1, 5, 1, Pol);
        p.Crenels(-1, 6, -1, 1, 1, SBr);
        p.S(0, 6, 0, Lan, 8);
        p.Corners(-1, 1, -1, 1, 4, 1, Pol);
        // Both arms start at 2, just past the pillar, and run to 6: one along +x with its inner
        // wall at z = 1, one along +z with its inner wall at x = 1.
        WallRun(p, true, 2, 6, 0, 1);     // saindo pra +x
        WallRun(p, false, 2, 6, 0, 1);    // saindo pra +z
        p.Banner(-2, 4, 0, 1, WRd, WYe, 2);
        p.Banner(0, 4, -2, 0, WRd, WYe, 2);
        return p.Emit("Muralha (Canto)", "Canto de muralha em L com pilar reforçado e ameias; casa com o trecho reto para fechar o império.", SBr);
    }

    static Bp EmpPortao()
    {
        var p = new Plan();
        foreach (int sx in new[] { -1, 1 })               // duas torres nos dois lados do arco
        {
            // The left tower spans x -5..-3 and the right one 3..5, both over z -2..2 and y 0..8.
            int a = sx < 0 ? -5 : 3, b = sx < 0 ? -3 : 5;
            p.Ring(a, 0, -2, b, 8, 2, SBr);
            p.Ring(a, 0, -2, b, 0, 2, Cob);
            p.Corners(a, 1, -2, b, 8, 2, Pol);
            p.Fill(a + 1, 8, -1, b - 1, 8, 1, PD);
            p.Crenels(a, 9, -2, b, 2, SBr);
            // sx * 4 gives front windows at x = ±4, and sx * 5 gives one on each tower's outer
            // side at x = ±5.
            p.S(sx * 4, 3, -2, Gl); p.S(sx * 4, 6, -2, Gl); p.S(sx * 5, 5, 0, Gl);
            // mastro com bandeira
            p.Fill(sx * 4, 9, 0, sx * 4, 11, 0, LO, 5);
            p.S(sx * 4, 11, 1, WRd, 6, 1);
            // Back door at x = ±4, z = 2, y 0..1.
            p.Clear(sx * 4, 0, 2, sx * 4, 1, 2);       // porta no fundo da torre
        }
        // Solid block between the towers; the arch is then cut through its full depth, z -1..1, at
        // y 0..3.
        p.Fill(-2, 0, -1, 2, 6, 1, SBr);              // muro entre as duas torres
        p.Clear(-1, 0, -1, 1, 3, 1);                  // arco do portão
        // Re-adds the upper corners of the arch as shape 2, narrowing it at y 3.
        foreach (int sz in new[] { -1, 1 }) { p.S(-1, 3, sz, SBr, 2); p.S(1, 3, sz, SBr, 2); }
        // Shape 6 iron row across the arch at z = 0, y 3.
        p.Fill(-1, 3, 0, 1, 3, 0, Fe, 6);             // grade levadiça
        p.Fill(-2, 4, -1, 2, 4, -1, Pol);
        p.Crenels(-2, 7, -1, 2, 1, SBr);
        // Two shape 6 cells on the front face at y 4..5.
        p.S(0, 5, -2, WYe, 6); p.S(0, 4, -2, WRd, 6);
        foreach (int sx in new[] { -2, 2 }) p.Banner(sx, 5, -2, 0, WRd, WYe, 2);
        foreach (int sx in new[] { -2, 2 }) p.Lamp(sx, 0, -3, Fe);
        // Shape 7 cobble path through the gate. It revives the y 0 arch cells that the Clear had
        // hidden.
        p.Fill(-1, 0, -3, 1, 0, 3, Cob, 7);            // acesso ao pátio
        return p.Emit("Portão Fortificado", "Portão de pedra com arco, grade levadiça de ferro, brasão e duas torres com ameias e bandeiras.", Fe);
    }

    static Bp EmpGuarita()
    {
        var p = new Plan();
        // 7x7 base at y 0 with a crenel ring at y 1 on its rim.
        p.Fill(-3, 0, -3, 3, 0, 3, Pol);              // base de pedra
        p.Crenels(-3, 1, -3, 3, 3, SBr);              // parapeito de ameias
        // 3x3 cabin shell at y 1..2, with a door cleared at (0, 1..2, -1).
        p.Ring(-1, 1, -1, 1, 2, 1, SBr);              // cabine
        p.Clear(0, 1, -1, 0, 2, -1);
        p.S(-1, 2, 0, Gl); p.S(1, 2, 0, Gl);
        p.S(0, 2, 1, Gl);                             // janela nos dois lados e nos fundos
        p.S(0, 1, 0, Lan, 8);
        // Flat 5x5 pyramid from y 3: rings at 3 and 4 and a single cap at 5, so it returns 6 and
        // the pole takes 6..7.
        int cone = p.Pyramid(-2, -2, 2, 2, 3, TR, false); // telhadinho baixo
        p.S(0, cone, 0, LO, 5); p.S(0, cone + 1, 0, LO, 5); p.S(1, cone + 1, 0, WRd, 6);
        foreach (int sx in new[] { -3, 3 })            // lanternas nas quatro quinas
            foreach (int sz in new[] { -3, 3 }) p.S(sx, 2, sz, Lan, 8);
        return p.Emit("Guarita com Ameias", "Posto de sentinela com parapeito de ameias e telhadinho vermelho; fica bem em cima das muralhas e nos cantos.", TR);
    }

    static Bp EmpOficina()
    {
        var p = new Plan();
        // 11x9 footprint. The back and side walls are planks; the front (z = -4) stays open except
        // for posts at x = -5, -2, 2 and 5.
        p.Fill(-5, 0, -4, 5, 0, 4, Cob);              // fundação de pedra
        p.Fill(-4, 0, -3, 4, 0, 3, PP);
        p.Fill(-5, 1, 4, 5, 3, 4, PO);                // fundos e laterais de tábua
        p.Fill(-5, 1, -4, -5, 3, 4, PO);
        p.Fill(5, 1, -4, 5, 3, 4, PO);
        p.Corners(-5, 1, -4, 5, 3, 4, LO);
        // Log stud in the middle of the back wall.
        p.Fill(0, 1, 4, 0, 3, 4, LO);
        foreach (int sx in new[] { -2, 2 }) p.Fill(sx, 1, -4, sx, 3, -4, LO); // frente aberta entre os pilares
        foreach (int sz in new[] { -5, 5 })
        {
            // sz is used as x: side windows at x = ±5, z = ±1.
            p.S(sz, 2, -1, Gl); p.S(sz, 2, 1, Gl);
        }
        p.S(-3, 2, 4, Gl); p.S(3, 2, 4, Gl);
        p.Ring(-5, 4, -4, 5, 4, 4, PD);
        // a is z -5..5 (an odd span of 11) and l is x -6..6. Ramps at z -5..-1 and 5..1 on y 5..9,
        // then a dark ridge at z = 0, y 10; plank gable ends at x = ±5.
        p.Roof(false, -5, 5, -6, 6, 5, TR, PO, -5, 5, false, PD);
        // One window in each gable end at y 7, replacing a plank cell.
        p.S(-5, 7, 0, Gl); p.S(5, 7, 0, Gl);         // janelote em cada empena
        foreach (int sx in new[] { -3, 3 }) p.HangLamp(sx, 4, -5);
        // The loop variable z is used as x: three tables at x -4..-2 along the back, at z = 3.
        for (int z = -4; z <= -2; z++) p.Table(z, 1, 3);          // bancada de trabalho
        p.S(0, 1, 2, Fe, 6);
        p.S(-1, 1, -1, PD, 9); p.S(1, 1, -1, PD, 9);
        p.S(2, 2, 3, Fe, 5); p.S(3, 2, 3, Fe, 5); p.S(4, 2, 3, Cu, 5); // ferramentas na parede de trás
        p.S(-4, 1, -3, PP); p.S(-4, 2, -3, PP, 1); p.S(-4, 1, -2, PP); p.S(-3, 1, -3, PP, 1);
        foreach (int sx in new[] { 3, 4 })
            foreach (int sz in new[] { -3, -2 }) p.S(sx, 1, sz, LO, 9, 1);
        p.S(4, 2, -3, LO, 9, 1);
        p.S(4, 1, 3, LO, 4);
        p.S(0, 1, 0, PP, 7); p.S(1, 1, 1, PP, 7);
        // pilha de toras do lado de fora
        for (int z = -2; z <= 2; z++) p.S(6, 0, z, LO, 9, 1);
        for (int z = -1; z <= 1; z++) p.S(6, 1, z, LO, 9, 1);
        return p.Emit("Oficina (Carpintaria)", "Carpintaria de frente aberta com bancada, serra, ferramentas na parede, pilhas de tábuas e de toras e telhado vermelho.", PO);
    }

    static Bp EmpFerreiro()
    {
        var p = new Plan();
        // 9x9 footprint with brick walls at the back and sides and short front walls at x = ±3.
        // With the posts at ±2 and the corners at ±4, the front is open only at x -1..1.
        p.Fill(-4, 0, -4, 4, 0, 4, Cob);              // fundação
        p.Fill(-4, 1, 4, 4, 3, 4, SBr);              // fundos de tijolo
        p.Fill(-4, 1, -4, -4, 3, 4, SBr);
        p.Fill(4, 1, -4, 4, 3, 4, SBr);
        p.Fill(-3, 1, -4, -3, 3, -4, SBr);
        p.Fill(3, 1, -4, 3, 3, -4, SBr);
        p.Corners(-4, 1, -4, 4, 3, 4, Pol);
        foreach (int sx in new[] { -2, 2 }) p.Fill(sx, 1, -4, sx, 3, -4, LO); // frente aberta entre os pilares
        p.S(-4, 2, 0, Gl); p.S(4, 2, 0, Gl);
        p.Ring(-4, 4, -4, 4, 4, 4, PD);
        // The ridge runs along z: ramps on x ±5..±1 at y 5..9, a cobble ridge at x = 0, y 10, and
        // brick gable ends at z = ±4.
        p.Roof(true, -5, 5, -5, 5, 5, TS, SBr, -4, 4, false, Cob);
        p.Banner(0, 7, -5, 0, WBk, Cu, 2);            // estandarte na fachada
        // Forge block over x -3..-2, z 2..3, y 1..2, with a lantern set into its front at (-2, 1,
        // 2), a second course at y 3, and the chimney rising from y 4 to 10 on its back row.
        p.Fill(-3, 1, 2, -2, 2, 3, RBr);             // forja de tijolo
        p.S(-2, 1, 2, Lan);
        p.Fill(-3, 3, 2, -2, 3, 3, RBr);
        p.Fill(-3, 4, 3, -2, 10, 3, RBr);            // chaminé
        p.S(-3, 11, 3, Cob, 1); p.S(-2, 11, 3, Cob, 1);
        p.S(-1, 1, 3, PD, 1);
        p.S(-1, 1, 2, WBk, 8);
        // SH takes half-steps: 2 and 3 are block heights 1 and 1.5, so the shape 1 iron sits half
        // a block above the shape 8 cobble at (1, -1).
        p.SH(1, 2, -1, Cob, 8);
        p.SH(1, 3, -1, Fe, 1);
        p.S(2, 1, 3, IceB, 1); p.S(3, 1, 3, IceB, 1);
        p.S(2, 1, 2, Cob, 1); p.S(3, 1, 2, Cob, 1);
        p.S(3, 1, -1, Fe, 5); p.S(3, 1, 0, Fe, 5); p.S(3, 1, 1, Cu, 5);
        p.S(3, 2, 0, PD, 9, 1);
        p.S(-3, 1, -2, WBk, 1); p.S(-3, 1, -1, WBk, 8); p.S(-3, 1, 0, PP); p.S(-3, 2, 0, Fe, 8); p.S(-3, 1, 1, Cu, 8);
        p.S(1, 1, 3, LO, 4);
        // Lamp outside the front at (-3, -6).
        p.Lamp(-3, 0, -6, Fe);
        p.S(2, 0, -5, Cob, 1); p.S(2, 0, -6, Fe, 8);
        return p.Emit("Ferreiro", "Forja de pedra com fogo aceso, chaminé de tijolo, bigorna, tina de água, suporte de armas e telhado de ardósia.", Fe);
    }

    static Bp EmpArmazem()
    {
        var p = new Plan();
        // 9x11 base. The walls are brick at y 1 and dark planks at y 2..4 on the ring x = ±4, z =
        // ±5.
        p.Fill(-4, 0, -5, 4, 0, 5, SBr);             // base de pedra
        p.Fill(-3, 0, -4, 3, 0, 4, PD);              // piso de tábua escura
        p.Ring(-4, 1, -5, 4, 1, 5, SBr);
        p.Ring(-4, 2, -5, 4, 4, 5, PD);
        // Log studs in the side walls at every other z from -5 to 5.
        for (int z = -5; z <= 5; z += 2)             // vigas nas laterais
        { p.Fill(-4, 2, z, -4, 4, z, LO); p.Fill(4, 2, z, 4, 4, z, LO); }
        foreach (int sx in new[] { -2, 2 })
            p.Fill(sx, 2, -5, sx, 4, -5, LO);
        foreach (int sx in new[] { -2, 2 })
            p.Fill(sx, 2, 5, sx, 4, 5, LO);
        foreach (int z in new[] { -2, 0, 2 }) { p.S(-4, 3, z, Gl); p.S(4, 3, z, Gl); }
        // Double door opening three wide, y 1..3.
        p.Clear(-1, 1, -5, 1, 3, -5);               // portão duplo no meio da frente
        // The two door leaves stand open in front of the facade, at z = -6, x = ±2, as shape 6
        // with rotation 1.
        foreach (int sx in new[] { -2, 2 }) p.Fill(sx, 1, -6, sx, 3, -6, PD, 6, 1);
        // The ridge runs along z: ramps on x ±5..±1 from y 5 to 9, a dark ridge at x = 0, y 10,
        // and dark plank gable ends at z = ±5.
        p.Roof(true, -5, 5, -6, 6, 5, TS, PD, -5, 5, false, PD);
        // Loft opening in the front gable at y 6..7. In front of it at y 8 a shape 9 beam reaches
        // out to z = -7, with shape 5 and hay cells below it at y 7 and 6.
        p.Clear(0, 6, -5, 0, 7, -5);                // abertura do sótão
        p.S(0, 8, -6, LO, 9, 1);                    // roldana
        p.S(0, 8, -7, LO, 9, 1);
        p.S(0, 7, -7, PP, 5);
        p.S(0, 6, -7, HayB, 4, 0);
        // mezanino na metade de trás
        p.Fill(-3, 5, 1, 3, 5, 4, PO);
        // estoque no térreo: pilha de feno à esquerda, caixotes e barril na direita
        p.Fill(-3, 1, 2, -2, 2, 4, HayB);
        p.S(-3, 6, 3, HayB, 0); p.S(-2, 6, 3, HayB, 1);
        p.Fill(2, 1, 2, 3, 1, 4, PP);
        p.Fill(3, 2, 3, 3, 2, 4, PP);
        p.S(2, 2, 4, PP, 1);
        for (int z = -3; z <= -1; z++) p.S(3, 1, z, LO, 4);
        p.S(-3, 1, -3, WWh, 1); p.S(-3, 1, -2, WWh, 1); p.S(-3, 2, -3, WWh, 8);
        p.S(3, 2, -2, Lan, 8);
        foreach (int sx in new[] { -3, 3 }) p.Lamp(sx, 0, -7, LO);  // postes de lampião na frente
        return p.Emit("Armazém do Império", "Armazém grande de tábuas escuras sobre pedra, com portão duplo, mezanino, roldana no sótão e estoque de feno, caixotes e barris.", HayB);
    }

    static Bp EmpEstabulo()
    {
        var p = new Plan();
        // 13x7 footprint with a hay floor inside at y 0. Walls cover the back and sides only; the
        // front (z = -3) carries just posts at x = -6, -2, 2 and 6.
        p.Fill(-6, 0, -3, 6, 0, 3, Cob);             // fundação
        p.Fill(-5, 0, -2, 5, 0, 2, HayB);           // cama de feno no chão das baias
        p.Fill(-6, 1, 3, 6, 3, 3, PO);               // fundos e laterais
        p.Fill(-6, 1, -3, -6, 3, 3, PO);
        p.Fill(6, 1, -3, 6, 3, 3, PO);
        foreach (int x in new[] { -6, -2, 2, 6 })
        {
            p.Fill(x, 1, -3, x, 3, -3, LO);         // postes da frente
            p.Fill(x, 1, 3, x, 3, 3, LO);           // postes de trás
        }
        foreach (int x in new[] { -4, 0, 4 })
            p.C(x, 2, 3);                           // janelinha de cada baia atrás
        p.Ring(-6, 4, -3, 6, 4, 3, PD);
        // a is z -4..4 and l is x -7..7. The roof overhangs the walls by one on every side, with
        // its ridge at z = 0, y 9.
        p.Roof(false, -4, 4, -7, 7, 5, TR, PO, -6, 6, false, PD);
        foreach (int sx in new[] { -2, 2 })
            p.Fill(sx, 1, -2, sx, 2, 2, PO, 6, 1);  // divisórias das baias
        foreach (int x in new[] { -4, 0, 4 })
        {
            // The loop variable z is used as x: the two outer stalls get a shape 6 gate across
            // their front at x -5..-3 and 3..5, while the middle stall stays open.
            if (x != 0) for (int z = x - 1; z <= x + 1; z++) p.S(z, 1, -3, PD, 6);
            p.S(x - 1, 1, 2, HayB); p.S(x - 1, 2, 2, HayB, 1);           // feno
            p.S(x + 1, 1, 2, IceB, 1);                      // cocho d'água
        }
        foreach (int sx in new[] { -4, 4 }) p.HangLamp(sx, 4, -4);
        // Hitching area at z = -5: shape 5 posts at x = -6 and -2 with a shape 9 bar between them
        // at y 1, plus a row at x 2..5 whose middle two cells are water.
        p.Fill(-6, 0, -5, -6, 1, -5, LO, 5);
        p.Fill(-2, 0, -5, -2, 1, -5, LO, 5);
        p.Fill(-5, 1, -5, -3, 1, -5, LO, 9);         // barra para amarrar as montarias
        p.Fill(2, 0, -5, 5, 0, -5, PD, 1);
        p.Fill(3, 0, -5, 4, 0, -5, IceB, 1);
        return p.Emit("Estábulo", "Estábulo com três baias, chão de feno, cochos de água, barra para amarrar as montarias e telhado vermelho.", HayB);
    }

    static Bp EmpTaverna()
    {
        var p = new Plan();
        // 13x9 footprint with a stone ground storey at y 1..3. The upper floor reaches z = -5, one
        // row past the front wall, carried by the log posts at x = ±6, z = -5.
        p.Fill(-6, 0, -4, 6, 0, 4, Cob);             // fundação
        p.Fill(-5, 0, -3, 5, 0, 3, PO);              // piso de tábua
        p.Ring(-6, 1, -4, 6, 3, 4, SBr);
        p.Corners(-6, 1, -4, 6, 3, 4, Pol);
        p.Clear(0, 1, -4, 0, 2, -4);                // porta
        foreach (int sx in new[] { -4, -3, 3, 4 }) p.S(sx, 2, -4, Gl);
        foreach (int sx in new[] { -3, 3 })
            p.S(sx, 2, 4, Gl);
        p.S(-6, 2, 0, Gl); p.S(6, 2, 0, Gl);
        p.Fill(-6, 4, -5, 6, 4, 4, PD);
        p.Fill(-5, 4, -4, 5, 4, 3, PO);
        p.Ring(-6, 5, -5, 6, 7, 4, Pla);
        p.Ring(-6, 7, -5, 6, 7, 4, PD);
        p.Corners(-6, 5, -5, 6, 7, 4, LO);
        foreach (int sx in new[] { -3, 0, 3 }) { p.Fill(sx, 5, -5, sx, 6, -5, LO); p.Fill(sx, 5, 4, sx, 6, 4, LO); }
        foreach (int sz in new[] { -6, 6 }) p.Fill(sz, 5, 0, sz, 6, 0, LO);
        foreach (int sx in new[] { -5, -4, -2, -1, 1, 2, 4, 5 })
        { p.S(sx, 6, -5, Gl); p.S(sx, 6, 4, Gl); }
        foreach (int sz in new[] { -3, -2, 2 })
        { p.S(-6, 6, sz, Gl); p.S(6, 6, sz, Gl); }
        // sz is used as x here.
        foreach (int sz in new[] { -6, 6 }) p.Fill(sz, 1, -5, sz, 3, -5, LO, 4);
        // a is z -6..5 (12 cells, an even span), so the ramps meet at z -1 and 0 on y 13 with no
        // ridge row; plaster gable ends at x = ±6.
        p.Roof(false, -6, 5, -7, 7, 8, TR, Pla, -6, 6, false, -1);
        foreach (int sz in new[] { -6, 6 })
        { p.S(sz, 10, -1, Gl); p.S(sz, 10, 0, Gl); }
        // Chimney at x = 5, z = 2 from y 1 to 12, capped at 13, with the fire lantern beside it at
        // (4, 1, 2).
        p.Fill(5, 1, 2, 5, 12, 2, RBr);
        p.S(5, 13, 2, Cob, 1);
        p.S(4, 1, 2, Lan);
        // placa pendurada na frente
        p.S(-3, 5, -6, PD, 9, 1); p.S(-3, 4, -6, WYe, 6, 1);
        foreach (int sx in new[] { -1, 1 }) p.HangLamp(sx, 3, -5);
        p.S(3, 0, -5, LO, 4); p.S(4, 0, -5, LO, 4); p.S(4, 1, -5, LO, 4);
        // Counter over x -4..-1 at z = 2, with shape 4 logs behind it at x -4 and -2.
        p.Fill(-4, 1, 2, -1, 1, 2, PD);             // balcão
        foreach (int sx in new[] { -4, -2 })
            p.S(sx, 1, 3, LO, 4);
        p.S(-3, 2, 2, Cu, 8); p.S(-1, 2, 2, Fe, 8);
        // Two tables with three seats each.
        foreach (int sx in new[] { -2, 2 })
        {
            p.Table(sx, 1, -1);
            p.S(sx - 1, 1, -1, LO, 8); p.S(sx + 1, 1, -1, LO, 8); p.S(sx, 1, 0, LO, 8);
        }
        p.HangLamp(0, 3, 0);
        // Stair along the west wall at x = -5 from z -3 to 0, up to y 4, with the floor above it
        // cleared.
        for (int k = 0; k < 4; k++) p.S(-5, 1 + k, -3 + k, PO, 3);
        p.Clear(-5, 4, -3, -5, 4, -1);
        // Four beds upstairs: red in the west half, green in the east.
        foreach (int sx in new[] { -3, -1, 1, 3 }) p.Bed(sx, 5, 2, 0, 1, sx < 0 ? WRd : WGr);
        p.S(0, 5, -2, Lan, 8);
        p.S(-4, 5, 3, LO, 4);
        return p.Emit("Taverna", "Taverna de dois andares com balcão, barris, mesas, lareira, placa pendurada na frente e quartos de hóspedes em cima.", TR);
    }

    // Banca de mercado: postes, toldo listrado em cima, balcão e mercadoria por cima.
    static void Stall(Plan p, int x0, int z0, int ca, int cb, int goods)
    {
        // A stall takes x0..x0+2 by z0-1..z0+2. The front posts rise to y 3 and the back posts to
        // y 4, and the awning climbs from y 3 at z0 - 1 to y 5 at the back.
        foreach (int sx in new[] { x0, x0 + 2 })
        { p.Fill(sx, 1, z0, sx, 3, z0, LO, 4); p.Fill(sx, 1, z0 + 2, sx, 4, z0 + 2, LO, 4); } // postes da frente e de trás
        p.S(x0 + 1, 1, z0, PO);                    // balcão
        p.S(x0 + 1, 2, z0, goods, 8);            // mercadoria exposta
        p.S(x0, 1, z0 + 1, PP);
        p.S(x0 + 2, 1, z0 + 1, HayB, 1);
        p.S(x0 + 1, 1, z0 + 2, LO, 4);            // cadeira atrás do balcão
        for (int x = x0; x <= x0 + 2; x++)
        {
            // Stripes alternate by column: x0 and x0 + 2 get ca, x0 + 1 gets cb.
            int c = (x - x0) % 2 == 0 ? ca : cb;
            p.S(x, 3, z0 - 1, c, 3);     // toldo
            p.S(x, 4, z0, c, 3);
            p.S(x, 5, z0 + 1, c, 3);
            p.S(x, 5, z0 + 2, c, 1);
        }
    }

    static Bp EmpMercado()
    {
        var p = new Plan();
        // Checkerboard over 13x9. + binds tighter than &, so the test is (x + z) & 1; two's
        // complement keeps that equal to the parity for negative sums, so (-1, 0) gives 1 and
        // becomes brick.
        for (int z = -4; z <= 4; z++)                // calçada em xadrez
            for (int x = -6; x <= 6; x++)
                p.S(x, 0, z, (x + z & 1) == 0 ? Cob : SBr);
        // Stalls at x0 = -6, -1 and 4 fill x -6..-4, -1..1 and 4..6 over z 0..3.
        Stall(p, -6, 1, WRd, WWh, Lf);
        Stall(p, -1, 1, WBl, WWh, Fe);
        Stall(p, 4, 1, WGr, WYe, WYe);
        // Lamp at (0, -3), standing on the paving from y 1.
        p.Lamp(0, 1, -3, Fe);
        foreach (int sx in new[] { -6, 6 })
        {
            p.Fill(sx, 1, -4, sx, 3, -4, LO, 5); p.S(sx, 3, -3, sx < 0 ? WRd : WBl, 6, 1);     // mastros com bandeira nos cantos
        }
        p.S(-4, 1, -2, PP); p.S(-4, 2, -2, Lf, 8); p.S(-3, 1, -2, LO, 4);
        p.S(4, 1, -2, HayB); p.S(3, 1, -2, PP, 1); p.S(4, 2, -2, WRd, 8);
        return p.Emit("Mercado", "Praça de mercado com três barracas de toldo listrado, balcões com mercadoria, caixotes, barris e um poste de luz.", WRd);
    }

    static Bp EmpQuartel()
    {
        var p = new Plan();
        // 15x9 footprint from z -1 to 7, all behind the origin; the yard in front fills z -7..-2.
        p.Fill(-7, 0, -1, 7, 0, 7, SBr);             // fundação
        p.Fill(-6, 0, 0, 6, 0, 6, PD);               // piso de tábua
        p.Ring(-7, 1, -1, 7, 4, 7, SBr);
        p.Ring(-7, 1, -1, 7, 1, 7, Cob);
        p.Corners(-7, 1, -1, 7, 4, 7, Pol);
        foreach (int sx in new[] { -3, 3 })
        {
            p.Fill(sx, 1, -1, sx, 4, -1, Pol); p.Fill(sx, 1, 7, sx, 4, 7, Pol);
        }
        // Door three wide at y 1..3, with a polished lintel row at y 4 overwriting the brick.
        p.Clear(-1, 1, -1, 1, 3, -1);                // porta
        p.Fill(-1, 4, -1, 1, 4, -1, Pol);
        foreach (int sx in new[] { -5, 5 })
        {
            p.Fill(sx, 2, -1, sx, 3, -1, Gl); p.Fill(sx, 2, 7, sx, 3, 7, Gl);
        }
        foreach (int sx in new[] { -1, 1 })
            p.Fill(sx, 2, 7, sx, 3, 7, Gl);
        foreach (int sz in new[] { -7, 7 })
            p.Fill(sz, 2, 3, sz, 3, 3, Gl);
        // a is z -2..8 (11 cells, odd) and l is x -8..8. Ramps from y 5 and a polished ridge at z
        // = 3, y 10; brick gable ends at x = ±7.
        p.Roof(false, -2, 8, -8, 8, 5, TS, SBr, -7, 7, false, Pol); // telhado de ardósia em duas águas
        foreach (int sx in new[] { -2, 2 }) p.Banner(sx, 4, -2, 0, WRd, WYe, 2);
        foreach (int sz in new[] { -8, 8 }) p.Banner(sz, 7, 3, 1, WRd, WYe, 2);
        // Bunks in six columns (x -5..5 in steps of 2): red at z = 5 and white at z = 6, two
        // levels high.
        foreach (int x in new[] { -5, -3, -1, 1, 3, 5 })
        {
            p.S(x, 1, 5, WRd, 1); p.S(x, 1, 6, WWh, 1);
            p.S(x, 2, 5, WRd, 1); p.S(x, 2, 6, WWh, 1);
        }
        for (int k = 1; k <= 3; k++) { p.S(-6, 1, k, Fe, 5); p.S(-6, 2, k, Fe, 5); }
        foreach (int z in new[] { 1, 3 }) { p.S(6, 1, z, Fe, 4); p.S(6, 2, z, Fe, 8); }
        p.S(6, 2, 2, WRd, 6, 1);                    // estandarte no meio
        p.Table(0, 1, 2); p.Table(1, 1, 2);          // mesas de oficial com mapa
        p.S(0, 2, 2, WWh, 7);
        foreach (int sz in new[] { -4, 4 }) p.Lamp(sz, 1, 3, Fe);
        // pátio cercado: cerca baixa, bonecos de palha e alvos
        for (int x = -7; x <= 7; x++) if (System.Math.Abs(x) > 1) p.S(x, 0, -7, LO, 5);
        for (int z = -6; z <= -2; z++) { p.S(-7, 0, z, LO, 5); p.S(7, 0, z, LO, 5); }
        // Straw figures at x -4 and -2; targets at x 3 and 5.
        foreach (int a in new[] { -4, -2 })
        {
            p.S(a, 0, -5, LO, 5); p.S(a, 1, -5, HayB, 4); p.S(a, 2, -5, HayB, 8);
        }
        foreach (int x in new[] { 3, 5 })
        {
            p.S(x, 0, -6, LO, 5); p.S(x, 1, -6, x == 3 ? WRd : WWh, 6, 0);
        }
        p.Lamp(-6, 0, -3, Fe); p.Lamp(6, 0, -3, Fe);
        return p.Emit("Quartel", "Quartel de pedra com beliches, lanças, armaduras e mesa de mapas, mais um pátio de treino cercado com bonecos de palha e alvos.", TS);
    }

    static Bp EmpCapela()
    {
        var p = new Plan();
        // Nave of 7x11 over x -3..3, z -4..6, with walls from y 1 to 5.
        p.Fill(-3, 0, -4, 3, 0, 6, Pol);
        p.Ring(-3, 1, -4, 3, 5, 6, Pla);
        p.Corners(-3, 1, -4, 3, 5, 6, SBr);
        // vitrais altos nos dois lados
        foreach (int z in new[] { -2, 0, 2, 4 })
        { p.Fill(-3, 2, z, -3, 4, z, Gl); p.Fill(3, 2, z, 3, 4, z, Gl); }
        // contrafortes nos dois lados
        foreach (int z in new[] { -1, 1, 3 })
            foreach (int sx in new[] { -1, 1 })
            { p.Fill(sx * 4, 0, z, sx * 4, 2, z, SBr); p.S(sx * 4, 3, z, SBr, 3, sx < 0 ? 1 : 3); }
        // Back-wall window column at x = 0, with two flanking cells at y 3. The buttresses above
        // stand at x = ±4 on z -1, 1 and 3: three-tall columns topped by a shape 3 cell at y 3,
        // rotation 1 on the -x side and 3 on the +x side.
        p.Fill(0, 2, 6, 0, 4, 6, Gl);
        p.S(-1, 3, 6, Gl); p.S(1, 3, 6, Gl);
        p.Clear(0, 1, -4, 0, 3, -4);
        // Steep roof: each step is a block plus a ramp, climbing two levels. Over x -4..4 the
        // ramps sit at y 7, 9, 11 and 13 on blocks at 6, 8, 10 and 12, and the odd span closes at
        // x = 0 with a block at 14 and a cap at 15. Plaster gable ends at z = -4 and 6 fill both
        // levels of every step.
        p.Roof(true, -4, 4, -5, 7, 6, TB, Pla, -4, 6, true, -1);
        // entrada e torre do sino
        p.Fill(-1, 0, -7, 1, 0, -5, Pol);
        // Bell tower: a 3x3 ring over z -7..-5, y 1..12, in front of the nave. The passage through
        // its front and back faces at x = 0 lines up with the nave door at z = -4.
        p.Ring(-1, 1, -7, 1, 12, -5, SBr);
        p.Clear(0, 1, -7, 0, 3, -7);     // porta
        p.Clear(0, 1, -5, 0, 3, -5);
        // Belfry openings on all four faces at y 10..11.
        p.Clear(0, 10, -7, 0, 11, -7);   // aberturas do campanário
        p.Clear(-1, 10, -6, -1, 11, -6);
        p.Clear(1, 10, -6, 1, 11, -6);
        p.Clear(0, 10, -5, 0, 11, -5);
        p.S(0, 11, -6, Cu, 2);
        // SH height 21 is block 10.5, half a block below the cell placed at y 11 (half-step 22).
        p.SH(0, 21, -6, Cu, 8);
        p.S(0, 6, -7, Gl);
        // Steep 5x5 cap from y 13: rings at 13/14 and 15/16, a single cell at 17/18, so the spire
        // stack takes 19..21.
        int spire = p.Pyramid(-2, -8, 2, -4, 13, TB, true);
        p.S(0, spire, -6, Cu, 5); p.S(0, spire + 1, -6, Cu, 9); p.S(0, spire + 2, -6, Cu, 5);
        // bancos e altar
        foreach (int z in new[] { -2, 0, 2 })
            foreach (int sx in new[] { -2, -1, 1, 2 })
                p.S(sx, 1, z, PD, 3, 2);
        // Pews (shape 3, rotation 2) at x ±1 and ±2 on z -2, 0 and 2, with a shape 7 aisle carpet
        // along x = 0 from z -3 to 4.
        p.Fill(0, 1, -3, 0, 1, 4, WRd, 7);
        p.Fill(-1, 1, 5, 1, 1, 5, Mar);               // degrau do altar
        p.S(0, 2, 5, Lan, 8); p.S(-1, 2, 5, Cu, 8); p.S(1, 2, 5, Cu, 8);
        p.S(-2, 1, 5, Lan, 8); p.S(2, 1, 5, Lan, 8);
        p.Banner(-2, 4, 5, 0, WBl, WYe, 2); p.Banner(2, 4, 5, 0, WBl, WYe, 2);
        foreach (int sx in new[] { -2, 2 }) p.Lamp(sx, 0, -8, Fe);
        return p.Emit("Capela", "Capela de gesso com contrafortes, vitrais altos, telhado azul bem inclinado, torre com sino de cobre, bancos e altar.", TB);
    }

    static Bp EmpPraca()
    {
        var p = new Plan();
        // Square rings by Chebyshev distance max(|x|, |z|): even distances are polished and odd
        // ones brick, so (3, 1), at distance 3, gets brick.
        for (int z = -5; z <= 5; z++)                // calçada em anéis de pedra
            for (int x = -5; x <= 5; x++)
                p.S(x, 0, z, System.Math.Max(System.Math.Abs(x), System.Math.Abs(z)) % 2 == 0 ? Pol : SBr);
        // The basin core at -1..1 replaces the centre rings; a shape 1 marble rim circles it at y
        // 1.
        p.Fill(-1, 0, -1, 1, 0, 1, IceB);
        p.Ring(-2, 1, -2, 2, 1, 2, Mar, 1);
        p.Fill(0, 1, 0, 0, 2, 0, Mar, 4);
        p.Fill(-1, 3, -1, 1, 3, 1, Mar, 1);
        p.S(0, 4, 0, Gl, 5);
        p.S(0, 5, 0, IceB, 8);                       // jorro d'água
        // Shape 7 water cells in the four basin corners at y 1.
        foreach (int sx in new[] { -1, 1 })
            foreach (int sz in new[] { -1, 1 })
                p.S(sx, 1, sz, IceB, 7);
        foreach (int sx in new[] { -4, 4 })
            foreach (int sz in new[] { -4, 4 })
                p.Lamp(sx, 1, sz, Fe);
        foreach (int a in new[] { -2, 2 })
        {
            // Benches on all four sides at distance 4, with one rotation per side: 0, 2, 1 and 3.
            p.S(a, 1, 4, PD, 3); p.S(a, 1, -4, PD, 3, 2); p.S(4, 1, a, PD, 3, 1); p.S(-4, 1, a, PD, 3, 3);
        }
        foreach (int sx in new[] { -5, 5 })
            foreach (int sz in new[] { -5, 5 })
            { p.S(sx, 1, sz, Lf); p.S(sx, 2, sz, sx < 0 ? WRd : WYe, 8); } // arbusto florido no canto
        return p.Emit("Praça com Fonte", "Praça calçada em anéis de pedra com fonte de mármore em dois andares, bancos, postes de luz e arbustos floridos.", Mar);
    }

    static Bp EmpPoco()
    {
        var p = new Plan();
        p.Fill(-2, 0, -2, 2, 0, 2, Cob);
        // Water cell in the middle of the 5x5 cobble pad, ringed by brick at y 1.
        p.S(0, 0, 0, IceB, 0);                       // buraco da água
        p.Ring(-1, 1, -1, 1, 1, 1, SBr);
        foreach (int sx in new[] { -1, 1 })
            p.Fill(sx, 2, 0, sx, 4, 0, LO, 5);
        p.S(0, 3, 0, LO, 9);
        p.S(0, 2, 0, Fe, 8); // manivela
        // endT is 0, which fails the endT > 0 test, so this roof gets no gable walls and its end
        // arguments go unused. Ramps at x ±2 on y 4 and ±1 on y 5, and a dark ridge at x = 0, y 6,
        // over z -1..1.
        p.Roof(true, -2, 2, -1, 1, 4, TR, 0, 0, 0, false, PD);
        p.S(2, 1, -2, Fe, 8); // balde
        p.S(-2, 1, 2, LO, 4);
        return p.Emit("Poço", "Poço de pedra com água, manivela, balde e um telhadinho vermelho, para o meio da vila.", IceB);
    }

    // Ponte de pedra em arco: rampas nas pontas, arco no meio, parapeitos e lanternas.
    static Bp EmpPontePedra()
    {
        var p = new Plan();
        // The deck is 5 wide (x -2..2) and 13 long (z -6..6) and symmetric in z. az picks the
        // section, and side gives rotation 0 to the -z half and 2 to the +z half.
        for (int z = -6; z <= 6; z++)
        {
            int az = System.Math.Abs(z);
            int side = z < 0 ? 0 : 2; // rampa virada para a ponta
            for (int x = -2; x <= 2; x++)
            {
                bool kerb = System.Math.Abs(x) == 2; // parapeito
                int bt = kerb ? Cob : SBr;
                // Heights by section: at az 6 the ramp is at y 0, at az 5 at y 1 over one block,
                // and at az 4 at y 2 over two. The kerb columns rise with them and carry a
                // polished shape 1 cap one level higher.
                if (az == 6)
                {
                    if (kerb) { p.S(x, 0, z, bt); p.S(x, 1, z, Pol, 1); }
                    else p.S(x, 0, z, bt, 3, side);
                }
                else if (az == 5)
                {
                    p.S(x, 0, z, bt);
                    if (kerb) { p.S(x, 1, z, bt); p.S(x, 2, z, Pol, 1); }
                    else p.S(x, 1, z, bt, 3, side);
                }
                else if (az == 4)
                {
                    p.Fill(x, 0, z, x, 1, z, bt);
                    if (kerb) { p.S(x, 2, z, bt); p.S(x, 3, z, Pol, 1); }
                    else p.S(x, 2, z, bt, 3, side);
                }
                else // arco: pilares em az 3, começo do arco em az 2, vão livre por baixo do meio
                {
                    // At az 3 the bridge is solid to y 1, and az 2 has only a shape 2 cell at y 1.
                    // az ≤ 1 has nothing below the deck, which leaves the opening under the
                    // middle. The deck is at y 2 throughout the arch, with kerbs capped at y 3.
                    if (az == 3) p.Fill(x, 0, z, x, 1, z, bt);
                    else if (az == 2) p.S(x, 1, z, bt, 2);
                    p.S(x, 2, z, kerb ? bt : Pol);
                    if (kerb) p.S(x, 3, z, Pol, 1);
                }
            }
        }
        foreach (int sx in new[] { -2, 2 })
        {
            // SH heights are half-steps: 3 is block 1.5, one half-step above the end caps at y 1,
            // and 7 is block 3.5, one half-step above the arch caps at y 3.
            p.SH(sx, 3, -6, Lan, 8); // lanternas nas pontas
            p.SH(sx, 3, 6, Lan, 8);
            p.SH(sx, 7, 0, Lan, 8); // e no meio
        }
        return p.Emit("Ponte de Pedra", "Ponte de pedra em arco com rampas, parapeitos e lanternas; a água passa por baixo do arco.", SBr);
    }

    // Planta de construção: células únicas por posição, ordenadas de baixo pra cima ao emitir.
    sealed class Plan
    {
        /// <summary>
        /// Maps a packed position to its index in the parallel lists. No entry is ever removed, so
        /// a position keeps its slot even after Clear.
        /// </summary>
        readonly Dictionary<long, int> at = new Dictionary<long, int>();
        /// <summary>
        /// Parallel lists sharing the indices stored in at; px and pz are block coordinates and pyh
        /// is in half-steps.
        /// </summary>
        readonly List<int> px = new List<int>(), pyh = new List<int>(), pz = new List<int>();
        readonly List<ushort> pv = new List<ushort>();
        /// <summary>
        /// false means cleared: the slot stays, but Emit skips it.
        /// </summary>
        readonly List<bool> live = new List<bool>();
        /// <summary>
        /// Offsets of the eight cells around a centre, starting at -z and going through +x, +z and
        /// -x; Spiral walks one per level.
        /// </summary>
        static readonly int[] SpX = { 0, 1, 1, 1, 0, -1, -1, -1 };
        static readonly int[] SpZ = { -1, -1, 0, 1, 1, 1, 0, -1 };

        /// <summary>
        /// Packs a position into one long. Each coordinate is shifted by 4096 so it becomes
        /// non-negative; z takes the low 13 bits, yh the next 13 and x the bits above. Keys stay
        /// unique while yh and z are in -4096..4095. Example: (0, 0, 0) gives 4096 &lt;&lt; 26 |
        /// 4096 &lt;&lt; 13 | 4096.
        /// </summary>
        static long Key(int x, int yh, int z)
        {
            return (long)(x + 4096) << 26 | (long)(yh + 4096) << 13 | (long)(z + 4096);
        }

        /// <summary>
        /// The last write wins. An existing position has its value replaced and is marked live
        /// again, undoing any Clear, and it keeps its first slot. A new position is appended to
        /// every list.
        /// </summary>
        public void SH(int x, int yh, int z, int t, int s = 0, int r = 0)
        {
            long k = Key(x, yh, z);
            ushort val = BuildCore.Val(t, s, r);
            if (at.TryGetValue(k, out int i))
            {
                pv[i] = val; live[i] = true;
                return;
            }
            // The slot index is the current length, read before the appends, so at and the lists
            // stay aligned.
            at[k] = pv.Count;
            px.Add(x); pyh.Add(yh); pz.Add(z); pv.Add(val); live.Add(true);
        }

        /// <summary>
        /// Block-height form of SH: y is doubled, so S(0, 3, 0, …) writes half-step 6.
        /// </summary>
        public void S(int x, int y, int z, int t, int s = 0, int r = 0)
        {
            SH(x, y * 2, z, t, s, r);
        }

        /// <summary>
        /// Only hides a cell that already exists. Clearing an empty position does nothing, and a
        /// later S at that spot brings the cell back; a door cleared before its walls were drawn
        /// would be filled again.
        /// </summary>
        public void C(int x, int y, int z)
        {
            if (at.TryGetValue(Key(x, y * 2, z), out int i)) live[i] = false;
        }

        /// <summary>
        /// Inclusive box of identical cells; empty if any minimum is above its maximum.
        /// </summary>
        public void Fill(int x0, int y0, int z0, int x1, int y1, int z1, int t, int s = 0, int r = 0)
        {
            for (int y = y0; y <= y1; y++)
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                        S(x, y, z, t, s, r);
        }

        public void Clear(int x0, int y0, int z0, int x1, int y1, int z1)
        {
            for (int y = y0; y <= y1; y++)
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                        C(x, y, z);
        }

        /// <summary>
        /// Like Fill, but keeps only cells on the x or z boundary, on every layer from y0 to y1.
        /// </summary>
        public void Ring(int x0, int y0, int z0, int x1, int y1, int z1, int t, int s = 0, int r = 0)
        {
            for (int y = y0; y <= y1; y++)
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                        if (x == x0 || x == x1 || z == z0 || z == z1)
                            S(x, y, z, t, s, r);
        }

        /// <summary>
        /// Four vertical columns at the box corners, always with rotation 0.
        /// </summary>
        public void Corners(int x0, int y0, int z0, int x1, int y1, int z1, int t, int s = 0)
        {
            for (int y = y0; y <= y1; y++)
            {
                S(x0, y, z0, t, s); S(x1, y, z0, t, s);
                S(x0, y, z1, t, s); S(x1, y, z1, t, s);
            }
        }

        /// <summary>
        /// Parapet on the rim of the x0..x1 by z0..z1 rectangle at one level. Corner cells are
        /// always shape 0. Along the z0 and z1 rows the shape follows x - x0, and along the x0 and
        /// x1 columns z - z0: even gives 0, odd gives 1. Example with x0 = -12: x = -11 has offset
        /// 1 and gets shape 1.
        /// </summary>
        public void Crenels(int x0, int y, int z0, int x1, int z1, int t)
        {
            for (int z = z0; z <= z1; z++)
                for (int x = x0; x <= x1; x++)
                {
                    bool edgeX = x == x0 || x == x1;
                    bool edgeZ = z == z0 || z == z1;
                    if (!edgeX && !edgeZ) continue;
                    bool merlon = edgeX && edgeZ || (edgeZ ? (x - x0) % 2 == 0 : (z - z0) % 2 == 0);
                    S(x, y, z, t, merlon ? 0 : 1);
                }
        }

        /// <summary>
        /// Octagon of half-size h around (cx, cz): the (2h+1) by (2h+1) square minus its four
        /// corner cells. With ring set, only cells with |x| or |z| equal to h remain; h = 2 gives
        /// 21 cells, 12 of them on the ring.
        /// </summary>
        public void Oct(int cx, int cz, int h, int y0, int y1, int t, int s, bool ring)
        {
            for (int y = y0; y <= y1; y++)
                for (int z = -h; z <= h; z++)
                    for (int x = -h; x <= h; x++)
                    {
                        bool ex = System.Math.Abs(x) == h;
                        bool ez = System.Math.Abs(z) == h;
                        if (ex && ez) continue;
                        if (!ring || ex || ez) S(cx + x, y, cz + z, t, s);
                    }
        }

        /// <summary>
        /// Edge cells of the same octagon at one level, without the cut corners. The shape
        /// alternates with the parity of x + z, so (4, 0) gets 0 and (4, 1) gets 1.
        /// </summary>
        public void OctCrenels(int cx, int cz, int h, int y, int t)
        {
            for (int z = -h; z <= h; z++)
                for (int x = -h; x <= h; x++)
                {
                    bool ex = System.Math.Abs(x) == h;
                    bool ez = System.Math.Abs(z) == h;
                    if (ex != ez) S(cx + x, y, cz + z, t, ((x + z) & 1) != 0 ? 1 : 0);
                }
        }

        /// <summary>
        /// Euclidean distance from the centre, rounded half up: (3, 1) gives √10 ≈ 3.16 → 3, (2, 2)
        /// gives √8 ≈ 2.83 → 3, and (4, 3) gives 5.
        /// </summary>
        public static int Band(int dx, int dz)
        {
            return (int)System.Math.Floor(System.Math.Sqrt(dx * dx + dz * dz) + 0.5);
        }

        /// <summary>
        /// Filled or outlined circle of radius r built from whole Band values, repeated on each
        /// level from y0 to y1. Every cell gets shape 0 and rotation 0.
        /// </summary>
        public void Disc(int cx, int cz, int r, int y0, int y1, int t, bool ringOnly)
        {
            for (int y = y0; y <= y1; y++)
                for (int z = -r; z <= r; z++)
                    for (int x = -r; x <= r; x++)
                    {
                        int band = Band(x, z);
                        if (band > r) continue;
                        if (!ringOnly || band == r) S(cx + x, y, cz + z, t);
                    }
        }

        /// <summary>
        /// Maps roof coordinates to the grid: with alongZ, a is x and l is z; otherwise a is z and
        /// l is x.
        /// </summary>
        void P(bool alongZ, int a, int y, int l, int t, int s, int r)
        {
            if (alongZ) S(a, y, l, t, s, r);
            else S(l, y, a, t, s, r);
        }

        /// <summary>
        /// Gable roof: a0..a1 is the sloping axis and l0..l1 the length. Step k puts ramps at a0 +
        /// k (rotation rotL) and a1 - k (rotation rotR), climbing one level, or two when steep,
        /// with a full block under each ramp. If endT &gt; 0, the gable triangle between the ramps
        /// is filled at l = endL0 and endL1. An odd span ends in a shape 1 ridge row made of ridge,
        /// or of tile when ridge is negative; an even span ends with two ramp rows side by side.
        /// </summary>
        public void Roof(bool alongZ, int a0, int a1, int l0, int l1, int y, int tile, int endT, int endL0, int endL1, bool steep, int ridge)
        {
            // Rotations depend on the axis: 1 and 3 when the slope runs along x, 0 and 2 when it
            // runs along z. This matches the convention Pyramid and Cone use for their sides.
            int rotL = alongZ ? 1 : 0, rotR = alongZ ? 3 : 2;
            int k = 0, yy = y;
            while (a0 + k < a1 - k)
            {
                int top = steep ? yy + 1 : yy;
                for (int l = l0; l <= l1; l++)
                {
                    if (steep)
                    {
                        P(alongZ, a0 + k, yy, l, tile, 0, 0);
                        P(alongZ, a1 - k, yy, l, tile, 0, 0);
                    }
                    P(alongZ, a0 + k, top, l, tile, 3, rotL);
                    P(alongZ, a1 - k, top, l, tile, 3, rotR);
                }
                // End walls cover only the cells strictly between the two ramps at this step, from
                // yy up to top, so the triangle narrows by one cell on each side per step.
                if (endT > 0)
                    for (int a = a0 + k + 1; a <= a1 - k - 1; a++)
                        for (int h = yy; h <= top; h++)
                        {
                            P(alongZ, a, h, endL0, endT, 0, 0);
                            P(alongZ, a, h, endL1, endT, 0, 0);
                        }
                k++;
                yy += steep ? 2 : 1;
            }
            if (a0 + k == a1 - k)
            {
                int rt = ridge >= 0 ? ridge : tile;
                for (int l = l0; l <= l1; l++)
                {
                    if (steep) P(alongZ, a0 + k, yy, l, rt, 0, 0);
                    P(alongZ, a0 + k, steep ? yy + 1 : yy, l, rt, 1, 0);
                }
            }
        }

        /// <summary>
        /// Hip roof over a rectangle, built ring by ring inward from y, with a block under each
        /// ramp when steep. Ramps face inward: rotation 1 on the x0 side, 3 on x1, 0 on z0 and 2 on
        /// z1, with corners taking the x-side value. Returns one level above the cap row when the
        /// shape closes in a line or single cell, otherwise the next unused level after the last
        /// ring.
        /// </summary>
        public int Pyramid(int x0, int z0, int x1, int z1, int y, int tile, bool steep)
        {
            int k = 0, yy = y;
            while (x0 + k <= x1 - k && z0 + k <= z1 - k)
            {
                int ax = x0 + k, bx = x1 - k, az = z0 + k, bz = z1 - k;
                int top = steep ? yy + 1 : yy;
                // Once one axis has shrunk to a single row, the rest becomes a flat shape 1 cap.
                // For example, x -7..7 by z -6..6 reaches z 0..0 at k = 6 and caps x -1..1.
                if (ax == bx || az == bz)
                {
                    for (int z = az; z <= bz; z++)
                        for (int x = ax; x <= bx; x++)
                        {
                            if (steep) S(x, yy, z, tile);
                            S(x, top, z, tile, 1);
                        }
                    return top + 1;
                }
                for (int z = az; z <= bz; z++)
                    for (int x = ax; x <= bx; x++)
                    {
                        if (x != ax && x != bx && z != az && z != bz) continue;
                        int rot = x == ax ? 1 : x == bx ? 3 : z == az ? 0 : 2;
                        if (steep) S(x, yy, z, tile);
                        S(x, top, z, tile, 3, rot);
                    }
                k++;
                yy += steep ? 2 : 1;
            }
            return yy;
        }

        /// <summary>
        /// Round roof: rings of Band r down to 0 around (cx, cz), each one or two levels above the
        /// last. Ring cells get a ramp turned by their dominant axis, and the centre gets a shape 1
        /// cap. Returns one level above the cap.
        /// </summary>
        public int Cone(int cx, int cz, int r, int y, int tile, bool steep)
        {
            int yy = y;
            for (int ring = r; ring >= 0; ring--)
            {
                int top = steep ? yy + 1 : yy;
                for (int z = -ring; z <= ring; z++)
                    for (int x = -ring; x <= ring; x++)
                    {
                        if (Band(x, z) != ring) continue;
                        if (steep) S(cx + x, yy, cz + z, tile);
                        if (ring == 0) S(cx, top, cz, tile, 1);
                        else
                        {
                            // The dominant axis decides the facing; ties (|x| = |z|) go to the x
                            // side, so (-2, -2) uses rotation 1.
                            int rot = System.Math.Abs(x) >= System.Math.Abs(z) ? (x < 0 ? 1 : 3) : (z < 0 ? 0 : 2);
                            S(cx + x, top, cz + z, tile, 3, rot);
                        }
                    }
                // The next ring starts one above this ring's top, so a steep ring takes two levels
                // and a flat one takes one.
                yy = top + 1;
            }
            return yy;
        }

        /// <summary>
        /// Post at the centre from y0 to yTop - 1 (shape 4), then one step per level from y0 to
        /// yTop inclusive on the eight surrounding cells, moving one position per level from start.
        /// Each step's rotation points toward the next position. Example with start 0 and y0 0: y 0
        /// uses (0, -1), heading to (1, -1), so ddx = 1 and rotation 1.
        /// </summary>
        public void Spiral(int cx, int cz, int y0, int yTop, int t, int post, int start)
        {
            for (int y = y0; y < yTop; y++) S(cx, y, cz, post, 4);
            for (int y = y0; y <= yTop; y++)
            {
                // & 7 wraps the index, so after eight levels the spiral returns to the same
                // position.
                int i = (start + y - y0) & 7, n = (i + 1) & 7;
                int x = cx + SpX[i], z = cz + SpZ[i];
                int ddx = SpX[n] - SpX[i], ddz = SpZ[n] - SpZ[i];
                int rot = ddx > 0 ? 1 : ddx < 0 ? 3 : ddz > 0 ? 0 : 2;
                // For the three steps just below the top, the matching cell on the yTop floor is
                // cleared to open the landing. This only hides floor cells that already exist, so
                // the floor has to be drawn before Spiral is called, as all three towers here do.
                // The step at yTop itself overwrites its floor cell.
                if (y >= yTop - 3 && y < yTop) C(x, yTop, z); // abre passagem no piso de cima
                S(x, y, z, t, 3, rot);
            }
        }

        /// <summary>
        /// Vertical banner: the trim cell at yTop and len main cells below it, all shape 6 with the
        /// given rotation.
        /// </summary>
        public void Banner(int x, int yTop, int z, int rot, int main, int trim, int len)
        {
            S(x, yTop, z, trim, 6, rot);
            for (int k = 1; k <= len; k++) S(x, yTop - k, z, main, 6, rot);
        }

        /// <summary>
        /// Standing lamp: two shape 5 post cells from y upward and the light at y + 2.
        /// </summary>
        public void Lamp(int x, int y, int z, int post)
        {
            S(x, y, z, post, 5);
            S(x, y + 1, z, post, 5);
            S(x, y + 2, z, Lan, 8);
        }

        /// <summary>
        /// Hanging lamp: a shape 5 iron hook at block y and the light at half-step y * 2 - 1, half
        /// a block below it. With y = 3 the hook is at half-step 6 and the light at 5.
        /// </summary>
        public void HangLamp(int x, int y, int z)
        {
            S(x, y, z, Fe, 5);
            SH(x, y * 2 - 1, z, Lan, 8);
        }

        /// <summary>
        /// Table: a shape 5 leg of the dark type with a shape 7 plank top one level up.
        /// </summary>
        public void Table(int x, int y, int z)
        {
            S(x, y, z, PD, 5);
            S(x, y + 1, z, PO, 7);
        }

        /// <summary>
        /// Two-cell bed of shape 1: the head in col at (x, z) and the white foot at (x + dx, z +
        /// dz).
        /// </summary>
        public void Bed(int x, int y, int z, int dx, int dz, int col)
        {
            S(x, y, z, col, 1);
            S(x + dx, y, z + dz, WWh, 1);
        }

        /// <summary>
        /// Turns the live cells into a Bp. They are ordered by half-step height, then z, then x, so
        /// each level is written before the one above it and, within a level, rows run from -z to
        /// +z.
        /// </summary>
        public Bp Emit(string name, string desc, int icon)
        {
            var b = new Bp { name = name, desc = desc };
            var order = new List<int>();
            // Cleared slots are left out here, so they add no cells, no cost and no bounds to the
            // result.
            for (int i = 0; i < pv.Count; i++) if (live[i]) order.Add(i);
            // Two slots never share a position, so the comparison never returns a tie and the
            // result does not depend on sort stability.
            order.Sort((u, w) =>
            {
                if (pyh[u] != pyh[w]) return pyh[u].CompareTo(pyh[w]);
                if (pz[u] != pz[w]) return pz[u].CompareTo(pz[w]);
                return px[u].CompareTo(px[w]);
            });
            // FindIndex returns -1 when no cell has the icon type and 0 when the first cell
            // already has it. Only a positive index triggers the move, which leaves the rest of
            // the sorted order unchanged.
            int first = order.FindIndex(e => BuildCore.VType(pv[e]) == icon);
            if (first > 0)
            {
                int moved = order[first];
                order.RemoveAt(first);
                order.Insert(0, moved);
            }
            // Each value is split into type, shape and rotation by BuildCore and passed to AddH,
            // which counts cost per cell and widens the bounds. Plan-built blueprints therefore
            // count their cost cell by cell.
            foreach (int h in order)
                b.AddH(px[h], pyh[h], pz[h], BuildCore.VType(pv[h]), BuildCore.VShape(pv[h]), BuildCore.VRot(pv[h]));
            return b;
        }
    }
}
}
