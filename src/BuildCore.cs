/*
 * Packs block positions into 32-bit ints and block values into ushorts, defines the kingdom limits
 * and op codes, and keeps one player's persistent kingdom (plot) in BuildPlot. Edits travel as
 * BuildOp structs; BuildPlot.Apply checks each op against the limits and the plot's current state,
 * changes the plot only when the op is accepted, and bumps rev. Blocks, digs and crops are keyed
 * by Pack positions, while pens and herd are keyed by object id. All timestamps are Unix seconds,
 * from Now or the now passed to Apply. ToBytes writes a versioned binary image, and FromBytes
 * reads it back, skipping sections that older versions lack.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelvaNex
{
    /// <summary>
    /// NÚCLEO DE CONSTRUÇÃO — empacotamento de posições e valores de blocos,
    /// o reino persistente do jogador (plots) e as ops que viajam na rede.
    /// </summary>
    public static class BuildCore
    {
        /// <summary>
        /// Written as the first byte by ToBytes; FromBytes reads the v2, v3 and v4 sections only
        /// when the stored version reaches them, so a new section must go at the end behind its own
        /// version check.
        /// </summary>
        public const byte Version = 4; // v4: herd (animais extra nos currais)
        public const int MaxBlocksIsland = 30000;
        public const int MaxBlocksTerritory = 40000;
        public const int MaxDigs = 6000;
        public const int MaxObjects = 300;
        public const int MaxCrops = 240;
        public const int MaxDigUnits = 8;
        /// <summary>
        /// Inclusive upper bound; OpSize only accepts values from size+1 up to this.
        /// </summary>
        public const int MaxIslandSize = 4;      // 0..4
        public const int MaxPermNames = 200;
        /// <summary>
        /// Matches the 7-bit type field of Val and is the exclusive upper bound for pen kinds in
        /// IsPen.
        /// </summary>
        public const int MaxTypes = 128;
        public const int MaxPens = 12;        // currais por reino
        public const int Themes = 5;
        public const int Skies = 6;           // céus escolhíveis no Reino

        // op codes
        public const byte OpSet = 1;       // a=pack, b=val
        public const byte OpClear = 2;     // a=pack
        public const byte OpDig = 3;       // a=pack, b=unidades (0 = remove)
        public const byte OpAddObj = 4;    // a=id, b=pos, c=kind|rot<<16
        public const byte OpDelObj = 5;    // a=id
        public const byte OpPlant = 6;     // a=pack, b=tipo
        public const byte OpWater = 7;     // a=pack
        public const byte OpHarvest = 8;   // a=pack
        public const byte OpSize = 9;      // a=nível
        public const byte OpFeed = 10;     // a=objId
        public const byte OpCollect = 11;  // a=objId
        public const byte OpTheme = 12;    // a=tema, b=céu
        public const byte OpPenRush = 13;  // dev: acaba a espera de todos os currais
        public const byte OpRes = 14;      // a=chave, b=kind
        public const byte OpMoveObj = 15;  // a=objId, b=pos, c=rot
        public const byte OpPenAdd = 16;   // a=objId → +1 animal no curral

        // Kinds fixos (140..146): um por tipo, não se apagam
        public static bool IsPen(int kind) { return kind >= PenKind0 && kind < MaxTypes; }
        /// <summary>
        /// Covers kinds 140..146; the upper bound is a literal, so changing FixedKinds alone does
        /// not move it.
        /// </summary>
        public static bool IsFixed(int kind) { return kind >= FixedKind0 && kind < 147; }
        /// <summary>
        /// Covers kinds 150..160; the upper bound is a literal like IsFixed's.
        /// </summary>
        public static bool IsPet(int kind) { return kind >= PetKind0 && kind < 161; }

        public const int PenKind0 = 120; // 120..127: 8 tipos de curral
        public const int PenKinds = 8;
        public const int FixedKind0 = 140;
        public const int FixedKinds = 7;
        public const int PetKind0 = 150;    // 150..160: pets
        public const int PetKinds = 11;
        public const int MaxPets = 12;

        /// <summary>
        /// Seconds from feeding until a pen can be collected, indexed by kind - 120; for example
        /// kind 122 waits 14400 s (4 h).
        /// </summary>
        public static readonly int[] PenSecs = { 7200, 10800, 14400, 18000, 12600, 10800, 9000, 7200 };
        /// <summary>
        /// OpPenAdd refuses once herd[id] reaches this value; same kind - 120 index.
        /// </summary>
        public static readonly int[] PenExtraMax = { 5, 3, 3, 3, 6, 3, 4, 5 }; // teto de stock por tipo (upgrades)
        public const int ResKinds = 5;

        /// <summary>
        /// Trip length per kind for OpRes, indexed by op.b; the length matches ResKinds.
        /// </summary>
        public static readonly int[] ResSecs = { 1200, 1500, 900, 2400, 3600 };

        public const int MaxRes = 256;
        /// <summary>
        /// Length of one watering window, used by GrowSecs, Dry and OpWater.
        /// </summary>
        public const int WaterSecs = 3600;   // regar: janela de rega

        // bits0-10 x+1024 (2048) · bits11-21 z+1024 · bits22-31 yh (y=(yh-64)/2)
        public static int Pack(int x, int yh, int z)
        {
            // Each field is masked, so out-of-range input wraps silently instead of failing; check
            // PosOk first. Example: Pack(0, 64, 0) = 1024 + (1024 << 11) + (64 << 22) = 270533632.
            // A yh of 512 or more sets the sign bit, but PYH masks after shifting, so it still
            // decodes correctly.
            return (x + 1024 & 2047) | ((z + 1024 & 2047) << 11) | ((yh & 1023) << 22);
        }

        /// <summary>
        /// Decoders undo the +1024 offset of the masked 11-bit fields.
        /// </summary>
        public static int PX(int p) { return (p & 2047) - 1024; }
        public static int PZ(int p) { return ((p >> 11) & 2047) - 1024; }
        public static int PYH(int p) { return (p >> 22) & 1023; }
        public static bool PosOk(int x, int yh, int z)
        {
            return x >= -1024 && x < 1024 && z >= -1024 && z < 1024 && yh >= 0 && yh < 1024;
        }
        /// <summary>
        /// yh counts half-metre steps with 64 at y = 0, so yh 0 is -32 m and yh 66 is 1 m. YhOf
        /// floors y*2 with a tiny epsilon so that a float just below a step still maps up: YhOf(1f)
        /// = 2 + 64 = 66.
        /// </summary>
        public static float YOf(int yh) { return (yh - 64) * 0.5f; }
        public static int YhOf(float y) { return (int)Math.Floor(y * 2f + 0.0001f) + 64; }

        // coluna (sem y)
        public static int PackCell(int x, int z) { return (x + 1024 & 2047) | ((z + 1024 & 2047) << 11); }

        // bits0-6 tipo · bits7-10 forma · bits11-12 rot
        public static ushort Val(int type, int shape, int rot)
        {
            // Bits 13-15 stay zero. Example: Val(5, 2, 3) = 5 | (2 << 7) | (3 << 11) = 6405.
            return (ushort)((type & 127) | ((shape & 15) << 7) | ((rot & 3) << 11));
        }
        public static int VType(ushort v) { return v & 127; }
        public static int VShape(ushort v) { return (v >> 7) & 15; }
        public static int VRot(ushort v) { return (v >> 11) & 3; }

        // —— posição de obj (11+11+10 bits): x, y e z ·4 (0.25m) ——
        // y com +32m de folga: -32m..+223.75m
        public static int PackObj(float x, float y, float z)
        {
            // Units are quarter metres, with y shifted by 128 (32 m). Unlike Pack, values are
            // clamped, so x and z saturate at -256..255.75 m. Math.Round uses banker's rounding,
            // so an exact half step such as 0.125 m gives 0.
            int X = (int)Math.Round(x * 4), Z = (int)Math.Round(z * 4), Y = (int)Math.Round(y * 4) + 128;
            X = Math.Max(-1024, Math.Min(1023, X));
            Z = Math.Max(-1024, Math.Min(1023, Z));
            Y = Math.Max(0, Math.Min(1023, Y));
            return (X + 1024 & 2047) | ((Z + 1024 & 2047) << 11) | ((Y & 1023) << 22);
        }

        /// <summary>
        /// Decoders divide by 4, and OY removes the 128 offset.
        /// </summary>
        public static float OX(int p) { return ((p & 2047) - 1024) / 4f; }
        public static float OZ(int p) { return ((((p >> 11) & 2047)) - 1024) / 4f; }
        public static float OY(int p) { return ((((p >> 22) & 1023)) - 128) / 4f; }

        /// <summary>
        /// Unix seconds; crop, pen and trip times all use this unit.
        /// </summary>
        public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        // arquivo em disco a partir da chave: ascii + hash fnv1a
        public static string FileName(string key)
        {
            // Builds a readable prefix from the lowercased key: characters outside a-z, 0-9, '-'
            // and '_' become '_', capped at 48 characters. A null key is treated as empty; for
            // example "isl:Ana" gives the prefix "isl_ana".
            var sb = new System.Text.StringBuilder();
            string k = (key ?? "").ToLowerInvariant();
            for (int i = 0; i < k.Length; i++)
            {
                char c = k[i];
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_') sb.Append(c);
                else sb.Append('_');
                if (sb.Length >= 48) break;
            }
            uint h = 2166136261u;
            k = key ?? "";
            // FNV-1a over the original key's UTF-16 chars, not its lowercased copy, so keys that
            // differ only in case or in replaced symbols get the same prefix but a different hash.
            for (int i = 0; i < k.Length; i++) { h ^= k[i]; h *= 16777619u; }
            return sb + "_" + h.ToString("x8") + ".bin";
        }

        /// <summary>
        /// An "isl:" key switches BuildPlot.MaxBlocks to the island limit.
        /// </summary>
        public static bool IsIsland(string key) { return key != null && key.StartsWith("isl:", StringComparison.Ordinal); }

        public static bool IsTerritory(string key) { return key != null && key.StartsWith("ter:", StringComparison.Ordinal); }
        /// <summary>
        /// Returns the number after "ter:", for example 17 for "ter:17", and -1 for a non-territory
        /// key or unparsable text.
        /// </summary>
        public static int TerritoryId(string key)
        {
            if (!IsTerritory(key)) return -1;
            int id;
            return int.TryParse(key.Substring(4), out id) ? id : -1;
        }
    }

    // ——————————————————————————————— op (viaja em RPC, 13 bytes) ———
    public struct BuildOp
    {
        /// <summary>
        /// The meaning of a, b and c depends on the op code, as listed beside the BuildCore
        /// constants.
        /// </summary>
        public byte k; public int a, b, c;
        public BuildOp(byte k, int a, int b = 0, int c = 0) { this.k = k; this.a = a; this.b = b; this.c = c; }
        /// <summary>
        /// One byte plus three Int32s gives 13 bytes; Read must consume the fields in this same
        /// order.
        /// </summary>
        public void Write(BinaryWriter w) { w.Write(k); w.Write(a); w.Write(b); w.Write(c); }
        public static BuildOp Read(BinaryReader r) { return new BuildOp(r.ReadByte(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32()); }
        /// <summary>
        /// Aliases that share the BuildCore op code values; only the values matter to Apply.
        /// </summary>
        public const byte KPlace = BuildCore.OpSet, KErase = BuildCore.OpClear, KDig = BuildCore.OpDig, KSpawn = BuildCore.OpAddObj, KUnspawn = BuildCore.OpDelObj, KCrop = BuildCore.OpPlant,
            KWater = BuildCore.OpWater, KSeedMark = BuildCore.OpHarvest, KSize = BuildCore.OpSize, KWinter = BuildCore.OpTheme, KMove = BuildCore.OpMoveObj, KSpell = BuildCore.OpPenAdd;
    }

    /// <summary>
    /// A placed object: id is unique within the plot (OpAddObj checks it), pos uses PackObj
    /// encoding, and rot holds 3 bits.
    /// </summary>
    public class BuildObj
    {
        public int id;
        public int pos;     // PackObj
        public int kind;
        public int rot;     // 0..7
    }

    /// <summary>
    /// planted and water are Unix seconds; bonus holds growth kept from earlier watering windows.
    /// </summary>
    public class BuildCrop
    {
        public byte type;
        public long planted; // s
        public long water;   // s (0 = nunca regada)
        public int bonus;    // s: crescimento acumulado de regas anteriores
    }

    // reino persistente do jogador (plot) — serialização binária VERSÃO 4
    public class BuildPlot
    {
        public string key = "";
        public string ownerKey = "";
        public string ownerName = "";
        public int size;             // nível 0..MaxIslandSize
        public bool open;
        public bool guild;
        public byte theme;           // 0.. (Themes)
        public byte sky;             // 0..5
        public bool Island { get { return BuildCore.IsIsland(key); } }
        /// <summary>
        /// Not written by ToBytes, so a plot loaded with FromBytes starts again at 0.
        /// </summary>
        public int rev;              // incrementa a cada op aplicada
        public int MaxBlocks { get { return Island ? BuildCore.MaxBlocksIsland : BuildCore.MaxBlocksTerritory; } }

        /// <summary>
        /// Compared case-insensitively by Allows.
        /// </summary>
        public readonly List<string> allow = new List<string>();           // permissionados
        public readonly Dictionary<int, ushort> blocks = new Dictionary<int, ushort>();
        public readonly Dictionary<int, byte> digs = new Dictionary<int, byte>(); // pack → unidades
        public readonly List<BuildObj> objs = new List<BuildObj>();
        public readonly Dictionary<int, BuildCrop> crops = new Dictionary<int, BuildCrop>();
        /// <summary>
        /// A missing entry or a value of 0 or less means hungry; OpCollect removes the entry, so
        /// the pen becomes hungry again.
        /// </summary>
        public readonly Dictionary<int, long> pens = new Dictionary<int, long>(); // objId → instante da última ração (ausente/0 = com fome)
        /// <summary>
        /// Keyed by a trip slot from 0 to MaxRes-1.
        /// </summary>
        public readonly Dictionary<int, long> res = new Dictionary<int, long>(); // chave → fim da viagem
        public readonly Dictionary<int, byte> herd = new Dictionary<int, byte>(); // objId → animais extra no curral

        public BuildObj FindObj(int id) { foreach (var o in objs) if (o.id == id) return o; return null; }
        /// <summary>
        /// yh counts half metres, so +2 is the cell one metre up, where a crop on this block sits.
        /// </summary>
        public static int Above(int p)
        {
            return BuildCore.Pack(BuildCore.PX(p), BuildCore.PYH(p) + 2, BuildCore.PZ(p));
        }

        /// <summary>
        /// Linear scans over objs; MaxObjects keeps the list at 300 or fewer.
        /// </summary>
        public int PenCount() { int n = 0; foreach (var o in objs) if (BuildCore.IsPen(o.kind)) n++; return n; }
        public int PetCount() { int n = 0; foreach (var o in objs) if (BuildCore.IsPet(o.kind)) n++; return n; }
        public BuildObj FindKind(int kind) { foreach (var o in objs) if (o.kind == kind) return o; return null; }
        public int Extra(int id) { byte e; return herd.TryGetValue(id, out e) ? e : 0; }
        public bool PenHungry(int id) { long a; return !pens.TryGetValue(id, out a) || a <= 0; }
        /// <summary>
        /// True only for a fed pen whose cycle has run, minus tol seconds. Example: kind 120 fed at
        /// t=1000 with tol 5 becomes ready at now ≥ 1000 + 7200 - 5 = 8195.
        /// </summary>
        public bool PenReady(BuildObj o, long now, int tol = 0)
        {
            long at;
            if (o == null || !BuildCore.IsPen(o.kind) || !pens.TryGetValue(o.id, out at) || at <= 0) return false;
            return now - at >= BuildCore.PenSecs[o.kind - BuildCore.PenKind0] - tol;
        }

        // tempo desde o plantio + bônus acumulado + janela da última rega
        public static long GrowSecs(BuildCrop c, long now)
        {
            // Elapsed time plus the part of the last watering window already passed, so a watered
            // crop grows twice as fast. Example: planted 0, watered 100, now 1000 gives 1000 + 900
            // = 1900; at now 5000 the window caps at 3600, giving 8600.
            if (c == null) return 0;
            long secs = Math.Max(0, now - c.planted) + c.bonus;
            if (c.water > 0) secs += Math.Max(0L, Math.Min(now, c.water + BuildCore.WaterSecs) - c.water);
            return secs;
        }

        // seca se nunca regada ou se a janela de rega já passou
        public static bool Dry(BuildCrop c, long now)
        {
            // At exactly WaterSecs after watering the crop already counts as dry.
            return c == null || c.water <= 0 || now - c.water >= BuildCore.WaterSecs;
        }

        // —— aplica a op: true se aceita ——
        public bool Apply(BuildOp op, long now)
        {
            // Each case validates first and returns false before changing anything, so a rejected
            // op leaves the plot untouched and rev unchanged. No permission or PosOk check happens
            // here.
            switch (op.k)
            {
                case BuildCore.OpSet:
                {
                    // Overwriting an existing cell is allowed even at the limit, since the count
                    // does not grow.
                    if (!blocks.ContainsKey(op.a) && blocks.Count >= MaxBlocks) return false;
                    int t = BuildCore.VType((ushort)op.b);
                    if (t >= BuildCore.MaxTypes) return false;
                    blocks[op.a] = (ushort)op.b;
                    // A new block replaces any crop in its own cell; a type 0 value also drops the
                    // crop resting on the cell above.
                    crops.Remove(op.a);
                    if (t == 0) crops.Remove(Above(op.a));
                    break;
                }
                case BuildCore.OpClear:
                    // Fails when no block is there; otherwise the crop in the cell and the one
                    // above it go too.
                    if (!blocks.Remove(op.a)) return false;
                    crops.Remove(op.a); crops.Remove(Above(op.a));
                    break;
                case BuildCore.OpDig:
                {
                    // Units are clamped to 0..8, so b=12 stores 8 and b≤0 means remove.
                    int n = Math.Max(0, Math.Min(BuildCore.MaxDigUnits, op.b));
                    if (n == 0) { if (!digs.Remove(op.a)) return false; }
                    else { if (!digs.ContainsKey(op.a) && digs.Count >= BuildCore.MaxDigs) return false; digs[op.a] = (byte)n; }
                    break;
                }
                case BuildCore.OpAddObj:
                    // c carries the kind in its low 16 bits and rot in bits 16-18; for example 121
                    // | (2 << 16) gives kind 121, rot 2. Limits checked: total objects, pens,
                    // pets, and one object per fixed kind.
                    if (objs.Count >= BuildCore.MaxObjects || FindObj(op.a) != null) return false;
                    if (BuildCore.IsPen(op.c & 65535) && PenCount() >= BuildCore.MaxPens) return false;
                    if (BuildCore.IsPet(op.c & 65535) && PetCount() >= BuildCore.MaxPets) return false;
                    if (BuildCore.IsFixed(op.c & 65535) && FindKind(op.c & 65535) != null) return false;
                    objs.Add(new BuildObj { id = op.a, pos = op.b, kind = op.c & 65535, rot = op.c >> 16 & 7 });
                    break;
                case BuildCore.OpDelObj:
                {
                    BuildObj o = FindObj(op.a);
                    // Deleting also drops the pen's feed time and extra animals, so a new object
                    // reusing the id starts clean.
                    if (o == null || BuildCore.IsFixed(o.kind)) return false; // fixos são PERMANENTES
                    objs.Remove(o); pens.Remove(o.id); herd.Remove(o.id);
                    break;
                }
                case BuildCore.OpMoveObj:
                {
                    BuildObj o = FindObj(op.a);
                    if (o == null) return false;
                    // Here rot comes from the low 3 bits of c, not from bits 16+ as in OpAddObj.
                    o.pos = op.b; o.rot = op.c & 7;
                    break;
                }
                case BuildCore.OpPenAdd:
                {
                    // +1 animal NO CURRAL, até o PenExtraMax do tipo
                    BuildObj o = FindObj(op.a);
                    if (o == null || !BuildCore.IsPen(o.kind)) return false;
                    int e = Extra(o.id);
                    // For example kind 121 allows 3 extras: herd 2 becomes 3, and the next add is
                    // refused.
                    if (e >= BuildCore.PenExtraMax[o.kind - BuildCore.PenKind0]) return false;
                    herd[o.id] = (byte)(e + 1);
                    break;
                }
                case BuildCore.OpFeed:
                {
                    // alimenta: o ciclo conta a partir de agora
                    BuildObj o = FindObj(op.a);
                    // Only a hungry pen can be fed; storing now starts the PenSecs countdown
                    // checked by PenReady.
                    if (o == null || !BuildCore.IsPen(o.kind) || !PenHungry(o.id)) return false;
                    pens[o.id] = now;
                    break;
                }
                case BuildCore.OpCollect:
                {
                    BuildObj o = FindObj(op.a);
                    // tolerância de 5s no fim do ciclo
                    if (!PenReady(o, now, 5)) return false;
                    pens.Remove(o.id);
                    break;
                }
                case BuildCore.OpPenRush:
                {
                    // dev: acaba a espera de todos os currais alimentados
                    var ks = new List<int>(pens.Keys);
                    // Moves every fed pen 1,000,000 s into the past, longer than any PenSecs, so
                    // all become ready; hungry entries (≤0) stay as they are. The keys are copied
                    // first so the dictionary is not changed while it is being iterated.
                    foreach (int k in ks) if (pens[k] > 0) pens[k] = now - 1000000;
                    break;
                }
                case BuildCore.OpRes:
                {
                    if (op.a < 0 || op.a >= BuildCore.MaxRes || op.b < 0 || op.b >= BuildCore.ResKinds) return false;
                    long at;
                    // A slot restarts only once its trip is over or within 5 s of ending: with an
                    // end of 1000, now 994 is refused and now 995 is accepted.
                    if (res.TryGetValue(op.a, out at) && at > now + 5) return false; // ainda em viagem
                    res[op.a] = now + BuildCore.ResSecs[op.b];
                    break;
                }
                case BuildCore.OpTheme:
                    if (op.a < 0 || op.a >= BuildCore.Themes || op.b < 0 || op.b >= BuildCore.Skies) return false;
                    theme = (byte)op.a; sky = (byte)op.b;
                    break;
                case BuildCore.OpSize:
                    // Size only grows: from size 2, only 3 or 4 are accepted.
                    if (op.a < 0 || op.a > BuildCore.MaxIslandSize || op.a <= size) return false;
                    size = op.a;
                    break;
                case BuildCore.OpPlant:
                    // The cell must have no crop; the type must be 0..15. No block below is
                    // required.
                    if (crops.ContainsKey(op.a) || crops.Count >= BuildCore.MaxCrops) return false;
                    if (op.b < 0 || op.b > 15) return false;
                    crops[op.a] = new BuildCrop { type = (byte)op.b, planted = now };
                    break;
                case BuildCore.OpWater:
                {
                    BuildCrop c;
                    if (!crops.TryGetValue(op.a, out c)) return false;
                    // An active window cannot be extended; watering is refused until Dry holds.
                    if (!Dry(c, now)) return false; // só rega se estiver seca
                    // Dry guarantees now ≥ water + WaterSecs, so the full 3600 s of the old window
                    // goes into bonus before water is overwritten.
                    if (c.water > 0) c.bonus += (int)Math.Max(0L, Math.Min(now, c.water + BuildCore.WaterSecs) - c.water); // guarda a janela anterior
                    c.water = now;
                    break;
                }
                case BuildCore.OpHarvest:
                    if (!crops.Remove(op.a)) return false;
                    break;
                default:
                    return false;
            }
            rev++;
            return true;
        }

        public byte[] ToBytes()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // The section order here must match FromBytes exactly; dictionary enumeration
                // order is not part of the format.
                w.Write((byte)BuildCore.Version);
                w.Write(key ?? ""); w.Write(ownerKey ?? ""); w.Write(ownerName ?? "");
                w.Write((byte)size); w.Write(open); w.Write(guild);
                w.Write(allow.Count); foreach (var a in allow) w.Write(a ?? "");
                w.Write(blocks.Count);
                foreach (var kv in blocks) { w.Write(kv.Key); w.Write(kv.Value); }
                w.Write(digs.Count);
                foreach (var kv in digs) { w.Write(kv.Key); w.Write(kv.Value); }
                w.Write(objs.Count);
                // Kind and rot are combined as in OpAddObj's c.
                foreach (var o in objs) { w.Write(o.id); w.Write(o.pos); w.Write(o.kind | o.rot << 16); }
                w.Write(crops.Count);
                foreach (var kv in crops)
                {
                    w.Write(kv.Key); w.Write(kv.Value.type); w.Write(kv.Value.planted); w.Write(kv.Value.water); w.Write(kv.Value.bonus);
                }
                w.Write(theme); w.Write(sky);
                w.Write(pens.Count); foreach (var kv in pens) { w.Write(kv.Key); w.Write(kv.Value); }
                // Trips that have already ended are dropped using the wall clock at save time; the
                // count and the entries use the same now2, so they agree.
                long now2 = BuildCore.Now();
                int live = 0; foreach (var kv in res) if (kv.Value > now2) live++; // só viagens em curso
                w.Write(live);
                foreach (var kv in res) if (kv.Value > now2) { w.Write(kv.Key); w.Write(kv.Value); }
                w.Write(herd.Count); foreach (var kv in herd) { w.Write(kv.Key); w.Write(kv.Value); }
                w.Flush();
                return ms.ToArray();
            }
        }

        public static BuildPlot FromBytes(byte[] data)
        {
            // Returns null only for null or very short input; other truncated data makes
            // BinaryReader throw EndOfStreamException.
            if (data == null || data.Length < 4) return null;
            var p = new BuildPlot();
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                // A version-1 image leaves theme, sky, pens, res and herd at their defaults.
                byte ver = r.ReadByte();
                p.key = r.ReadString();
                p.ownerKey = r.ReadString();
                p.ownerName = r.ReadString();
                p.size = r.ReadByte();
                p.open = r.ReadBoolean();
                p.guild = r.ReadBoolean();
                int n = r.ReadInt32();
                for (int i = 0; i < n && i < 4096; i++) p.allow.Add(r.ReadString());
                n = r.ReadInt32();
                // A duplicate key keeps the last value read.
                for (int i = 0; i < n; i++) { int k = r.ReadInt32(); p.blocks[k] = r.ReadUInt16(); }
                n = r.ReadInt32();
                for (int i = 0; i < n; i++) { int k = r.ReadInt32(); p.digs[k] = r.ReadByte(); }
                n = r.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    var o = new BuildObj { id = r.ReadInt32(), pos = r.ReadInt32() };
                    int kr = r.ReadInt32();
                    o.kind = kr & 65535; o.rot = kr >> 16 & 7;
                    p.objs.Add(o);
                }
                n = r.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    int k = r.ReadInt32();
                    p.crops[k] = new BuildCrop { type = r.ReadByte(), planted = r.ReadInt64(), water = r.ReadInt64(), bonus = r.ReadInt32() };
                }
                if (ver >= 2)
                {
                    // An out-of-range stored theme or sky is clamped to the last valid value.
                    p.theme = (byte)Math.Min(BuildCore.Themes - 1, (int)r.ReadByte());
                    p.sky = (byte)Math.Min(BuildCore.Skies - 1, (int)r.ReadByte());
                    n = r.ReadInt32();
                    for (int i = 0; i < n && i < 4096; i++)
                    {
                        int oid = r.ReadInt32();
                        p.pens[oid] = r.ReadInt64();
                    }
                }
                if (ver >= 3)
                {
                    n = r.ReadInt32(); // viagens
                    for (int i = 0; i < n && i < 4096; i++) { int oid = r.ReadInt32(); p.res[oid] = r.ReadInt64(); }
                }
                if (ver >= 4)
                {
                    n = r.ReadInt32(); // animais extra nos currais
                    for (int i = 0; i < n && i < 4096; i++) { int oid = r.ReadInt32(); p.herd[oid] = r.ReadByte(); }
                }
            }
            return p;
        }

        public bool Allows(string name)
        {
            // Null or empty names are never allowed; matching is ordinal and ignores case.
            if (string.IsNullOrEmpty(name)) return false;
            foreach (var a in allow)
                if (string.Equals(a, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }
}
