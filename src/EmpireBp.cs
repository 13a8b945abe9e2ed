/*
 * Holds the catalog of advanced empire projects, where a project's kind is 200 plus its index in
 * All, and the rules for placing one inside an empire. Placement works in coordinates local to the
 * Core. Rect turns a kind, centre and rotation into an axis-aligned footprint, and CheckLocal runs
 * its checks in a fixed order and returns the first failure message, or null when every check
 * passes. InvText and ParseInv convert a per-kind count table to the text "kind:count;kind:count"
 * and back, and both drop anything that is not a valid kind with a positive count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Projetos de construção AVANÇADOS do Império: ficam dentro do território do império
    /// e custam ouro e materiais. Alguns projetos exigem outro já erguido antes.
    ///
    /// O kind de cada projeto é 200 + índice; as regras de giro, distância, limite e
    /// sobreposição ficam aqui.
    /// </summary>
    public static class EmpireBp
    {
        /// <summary>
        /// First kind of the catalog: All[i] has kind Kind0 + i, and IsKind and Get depend on this
        /// offset.
        /// </summary>
        public const int Kind0 = 200;
        public const int BuyBase = 100;   // id de compra: 100 + índice
        public const int InvReq = 250;    // cliente -> server: teu armazém
        public const byte EvInv = 5;
        public const byte EvBought = 6;

        /// <summary>
        /// CheckLocal measures from the Core (the local origin) to the nearest point of the
        /// footprint, not to its centre, so a large project must sit farther out than a small one
        /// to keep this clearance.
        /// </summary>
        public const float CoreKeepR = 34f; // raio livre em volta do Núcleo
        /// <summary>
        /// Compared with the largest absolute edge coordinate of the footprint, so the allowed area
        /// is a square reaching 248 m along each axis from the Core, not a circle. A Citadel
        /// (half-size 21) centred at x = 230 reaches x = 251 and is refused.
        /// </summary>
        public const float MaxR = 248f;     // alcance do império a partir do Núcleo
        /// <summary>
        /// Clearance added on every side of the other footprint in the overlap test; a pair of
        /// chain projects uses -0.05 instead, so they may touch.
        /// </summary>
        public const float Gap = 1f;        // folga mínima entre projetos

        /// <summary>
        /// Each named kind must equal Kind0 plus the index of its entry in All (Citadel is All[0],
        /// Palace is All[9], Plaza is All[13]). The need fields hold these values, so reordering
        /// All changes which entry they point to.
        /// </summary>
        public const int Citadel = 200;
        public const int Wall = 201;
        public const int Tower = 202;
        public const int Gate = 203;
        public const int Cathedral = 204;
        public const int Colossus = 205;
        public const int Arena = 206;
        public const int Harbor = 207;
        public const int MageTower = 208;
        public const int Palace = 209;
        public const int Barracks = 210;
        public const int Market = 211;
        public const int Aqueduct = 212;
        public const int Plaza = 213;

        /// <summary>
        /// Static data for one project kind. hw and hd are halves, so a Wall (12 by 3.5) covers 24
        /// m by 7 m before rotation.
        /// </summary>
        public class Def
        {
            public string name, desc, icon;
            public int tier;            // 1 = Grau I, 2 = Grau II, 3 = Grau III
            public float hw, hd, h;     // meia-largura (X), meia-profundidade (Z), altura visível
            public int gold;            // mês-ouro
            public int[] mats;          // materiais: id, qtd
            /// <summary>
            /// Any negative value means no prerequisite. CheckLocal checks need only when it is
            /// zero or more, and then requires at least one piece of that kind in the list.
            /// </summary>
            public int need = -1;       // kind que precisa estar erguido antes
            public int guildLv;         // nível mínimo da guilda
            /// <summary>
            /// Checked only when placing a new piece (ignoreId 0); an existing piece being moved is
            /// not held to it.
            /// </summary>
            public int max;             // limite por território
            public bool coast;          // precisa de água ao redor (Porto)
            public bool chain;          // encaixa lado a lado (muralhas) — encostado não é sobreposição
        }

        /// <summary>
        /// Order matters: the position in this array defines the kind, so new projects go at the
        /// end and need a matching constant.
        /// </summary>
        public static readonly Def[] All = {
            new Def { name = "Cidadela Imperial", icon = "crown", tier = 1, hw = 21f, hd = 21f, h = 46f, gold = 120000,
                      mats = new[] { 13, 40, 22, 60, 21, 20 }, guildLv = 10, max = 1,
                      desc = "O coração do império: muralha com quatro torres de pináculo, portão com grade levadiça, pátio de lajotas e a torre de menagem de três andares com a coroa dourada. Libera os projetos do segundo grau." },
            new Def { name = "Muralha Imperial", icon = "shield", tier = 1, hw = 12f, hd = 3.5f, h = 11f, gold = 15000,
                      mats = new[] { 13, 6 }, guildLv = 10, max = 30, chain = true,
                      desc = "Trecho de 24 m de muralha com ameias, passarela, contrafortes, seteiras, tochas e o estandarte da guilda. Encaixe vários lado a lado para fechar o império." },
            new Def { name = "Torre de Vigia", icon = "flag", tier = 1, hw = 5.5f, hd = 5.5f, h = 32f, gold = 22000,
                      mats = new[] { 13, 8, 23, 10 }, guildLv = 10, max = 16, chain = true,
                      desc = "Torre redonda de três andares com janelas acesas, mata-cães, ameias e pináculo na cor da guilda. Fica perfeita nas pontas das muralhas." },
            new Def { name = "Grande Portão", icon = "lock", tier = 2, hw = 13f, hd = 7f, h = 24f, gold = 48000,
                      mats = new[] { 13, 20, 22, 20 }, guildLv = 12, need = Citadel, max = 4, chain = true,
                      desc = "Portão monumental entre duas torres maciças: arco de 10 m, grade levadiça, ponte com ameias, o brasão gigante da guilda e braseiros acesos." },
            new Def { name = "Catedral do Céu", icon = "sun", tier = 2, hw = 14f, hd = 24f, h = 54f, gold = 150000,
                      mats = new[] { 14, 30, 21, 30, 18, 4 }, guildLv = 15, need = Citadel, max = 1,
                      desc = "Nave altíssima com contrafortes, vitrais acesos nas cores da guilda, rosácea dourada, duas torres na fachada e o pináculo central com um cristal celeste." },
            new Def { name = "Colosso do Herói", icon = "blade", tier = 3, hw = 9f, hd = 9f, h = 44f, gold = 250000,
                      mats = new[] { 14, 40, 15, 20, 18, 8 }, guildLv = 25, need = Palace, max = 1,
                      desc = "Estátua de mármore de 34 m do herói da guilda, de armadura, com a capa na cor da guilda e a espada cravada no pedestal dourado. Os olhos brilham à noite." },
            new Def { name = "Grande Arena", icon = "swords", tier = 3, hw = 28f, hd = 28f, h = 22f, gold = 200000,
                      mats = new[] { 13, 60, 22, 40, 14, 20 }, guildLv = 22, need = Citadel, max = 1,
                      desc = "Coliseu de 56 m: arcadas em dois andares, arquibancadas em degraus, camarote imperial, areia no meio e os estandartes da guilda em volta do topo." },
            new Def { name = "Porto Imperial e Farol", icon = "anchor", tier = 2, hw = 15f, hd = 18f, h = 38f, gold = 110000,
                      mats = new[] { 22, 80, 13, 20, 26, 20 }, guildLv = 14, need = Citadel, max = 2, coast = true,
                      desc = "Cais de madeira sobre pilares de pedra, guindaste, armazém do porto e o farol listrado com a luz girando. Precisa ficar na beira da água (a frente para o mar)." },
            new Def { name = "Torre Arcana", icon = "rune", tier = 2, hw = 8f, hd = 8f, h = 60f, gold = 130000,
                      mats = new[] { 21, 40, 15, 10, 18, 6 }, guildLv = 18, need = Citadel, max = 1,
                      desc = "Agulha de 58 m com aletas em espiral, faixas de runas acesas, câmara aberta no topo e um cristal arcano flutuando entre anéis que giram." },
            new Def { name = "Palácio Real e Jardins", icon = "crown", tier = 3, hw = 26f, hd = 21f, h = 34f, gold = 220000,
                      mats = new[] { 14, 30, 22, 60, 18, 6 }, guildLv = 20, need = Citadel, max = 1,
                      desc = "Palácio com cúpula dourada, duas alas, colunata e escadaria; na frente, jardins com sebes, canteiros floridos, a fonte do obelisco e postes de luz. Libera o Colosso." },
            new Def { name = "Quartel da Guarda", icon = "shield", tier = 1, hw = 14f, hd = 10f, h = 14f, gold = 40000,
                      mats = new[] { 22, 40, 13, 12 }, guildLv = 10, max = 2,
                      desc = "Alojamento comprido de pedra e madeira com telhado na cor da guilda, pátio de treino com bonecos, alvos de arco, suportes de armas e torre de observação." },
            new Def { name = "Distrito Mercantil", icon = "coin", tier = 1, hw = 17f, hd = 14f, h = 20f, gold = 55000,
                      mats = new[] { 22, 50, 23, 30 }, guildLv = 10, max = 2,
                      desc = "Praça de lajotas com barracas de toldo listrado, caixotes, barris e sacas, varais de lanternas e a casa da guilda com a torre do relógio." },
            new Def { name = "Aqueduto Imperial", icon = "map", tier = 2, hw = 20f, hd = 4f, h = 18f, gold = 60000,
                      mats = new[] { 13, 10, 14, 6 }, guildLv = 12, need = Citadel, max = 12, chain = true,
                      desc = "Trecho de 40 m de aqueduto em dois andares de arcos, com o canal de água brilhando em cima e passarela com parapeito. Encaixe vários em linha." },
            new Def { name = "Praça dos Estandartes", icon = "flag", tier = 1, hw = 12f, hd = 12f, h = 20f, gold = 30000,
                      mats = new[] { 13, 6, 21, 6 }, guildLv = 10, max = 3,
                      desc = "Praça redonda de pedra com o obelisco de runas no meio, oito mastros com os estandartes da guilda, braseiros, bancos e um anel de sebes." },
        };

        public static int Count { get { return All.Length; } }
        public static bool IsKind(int kind) { return kind >= Kind0 && kind < Kind0 + All.Length; }
        /// <summary>
        /// Returns null outside 200 to 213, and Rect and Name handle that null with fallbacks.
        /// </summary>
        public static Def Get(int kind) { return IsKind(kind) ? All[kind - Kind0] : null; }
        public static string Name(int kind) { Def d = Get(kind); return d != null ? d.name : "Projeto"; }
        /// <summary>
        /// Any tier of 1 or less reads as Grau I, and any tier above 2 reads as Grau III.
        /// </summary>
        public static string TierName(int tier) { return tier <= 1 ? "Grau I" : tier == 2 ? "Grau II" : "Grau III"; }

        // ------------------------------------------------------- giro e caixa
        public static bool RotOk(int rot) { return (rot & 1) == 0 && rot >= 0 && rot < 8; }

        /// <summary>
        /// Writes the footprint edges around the centre (x, z). Only even rot values from 0 to 6
        /// pass RotOk, so rot / 2 gives a quarter-turn count from 0 to 3.
        /// </summary>
        public static void Rect(int kind, float x, float z, int rot, out float x0, out float z0, out float x1, out float z1)
        {
            Def d = Get(kind);
            // An unknown kind falls back to a 4 m square instead of failing.
            float hw = d != null ? d.hw : 2f, hd = d != null ? d.hd : 2f;
            // Odd quarter turns (rot 2 and 6) swap width and depth. For example, a Wall at (50, 0)
            // with rot 2 spans x 46.5 to 53.5 and z -12 to 12.
            if (((rot / 2) & 1) == 1) { float t = hw; hw = hd; hd = t; }
            x0 = x - hw; x1 = x + hw;
            z0 = z - hd; z1 = z + hd;
        }

        /// <summary>
        /// Distance from a point to the rectangle, zero when the point is inside. Each axis takes
        /// how far the point lies before the low edge or past the high edge; for x from 30 to 40
        /// and px = 0, dx = 30.
        /// </summary>
        static float RectDist(float x0, float z0, float x1, float z1, float px, float pz)
        {
            float dx = Math.Max(Math.Max(x0 - px, 0f), px - x1);
            float dz = Math.Max(Math.Max(z0 - pz, 0f), pz - z1);
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>Quantas peças deste tipo há na lista (sem contar a de id ignoreId).</summary>
        public static int CountKind(IList<BuildObj> objs, int kind, int ignoreId = 0)
        {
            // A null list counts as zero. Items whose id equals ignoreId are skipped, and with the
            // default of 0 this also skips any item whose id is 0.
            int n = 0;
            if (objs != null)
                foreach (BuildObj b in objs) if (b.kind == kind && b.id != ignoreId) n++;
            return n;
        }

        /// <summary>Checa um projeto num ponto LOCAL do império (relativo ao Núcleo). Null = ok.</summary>
        public static string CheckLocal(IList<BuildObj> objs, int kind, float lx, float lz, int rot, int ignoreId)
        {
            // ignoreId names the piece being moved, or is 0 for a new one. It is skipped in the
            // overlap loop, and a nonzero value turns off the limit check.
            Def d = Get(kind);
            if (d == null) return "projeto desconhecido";
            if (!RotOk(rot)) return "giro inválido";
            float x0, z0, x1, z1;
            Rect(kind, lx, lz, rot, out x0, out z0, out x1, out z1);
            if (Math.Max(Math.Max(Math.Abs(x0), Math.Abs(x1)), Math.Max(Math.Abs(z0), Math.Abs(z1))) > MaxR)
                return "longe demais do Núcleo do Império (até " + MaxR + " m)";
            // A Wall with rot 0 at (0, 40) has its near edge at z = 36.5 and passes. At (0, 37)
            // the edge is at 33.5, inside the 34 m clearance, so it is refused.
            if (RectDist(x0, z0, x1, z1, 0, 0) < CoreKeepR)
                return "perto demais do Núcleo (a praça do altar fica livre)";
            if (ignoreId == 0 && CountKind(objs, kind) >= d.max)
                return "limite de " + d.max + " neste território";
            if (d.need >= 0 && CountKind(objs, d.need) == 0)
                return "precisa de " + Name(d.need) + " erguido(a) antes";
            if (objs != null)
                foreach (BuildObj b in objs)
                {
                    // Skips the piece being moved and anything outside the empire catalog, so
                    // other objects in the list never block placement.
                    if (b.id == ignoreId || !IsKind(b.kind)) continue;
                    float ox0, oz0, ox1, oz1;
                    Rect(b.kind, BuildCore.OX(b.pos), BuildCore.OZ(b.pos), b.rot, out ox0, out oz0, out ox1, out oz1);
                    Def od = Get(b.kind);
                    // Two chain projects get a negative gap, which allows shared edges and
                    // tolerates overlaps of up to 0.05 m. Any other pair needs more than 1 m
                    // between them.
                    float gap = (d.chain && od.chain) ? -0.05f : Gap;
                    // Axis-aligned overlap test with each side of the other footprint pushed out
                    // by gap. Two rot 0 Walls at x = 0 and x = 24 meet at x = 12: with the chain
                    // gap, 12 < 11.95 is false and they fit; with the 1 m gap, 12 < 13 holds and
                    // the new one is refused.
                    if (x0 < ox1 + gap && x1 > ox0 - gap && z0 < oz1 + gap && z1 > oz0 - gap)
                        return "em cima de " + od.name;
                }
            return null;
        }

        // ------------------------------------------------------- formatos da rede/save
        public static string InvText(IDictionary<int, int> inv)
        {
            // Writes only positive counts of valid kinds, joined by ';' in the dictionary's
            // enumeration order. {200: 1, 201: 3} gives "200:1;201:3", and a null or empty table
            // gives an empty string.
            var sb = new StringBuilder();
            if (inv != null)
                foreach (KeyValuePair<int, int> k in inv)
                    if (k.Value > 0 && IsKind(k.Key))
                    {
                        if (sb.Length > 0) sb.Append(';');
                        sb.Append(k.Key).Append(':').Append(k.Value);
                    }
            return sb.ToString();
        }

        public static void ParseInv(string s, IDictionary<int, int> into)
        {
            // The table is cleared first, so an empty or null string leaves it empty.
            into.Clear();
            if (string.IsNullOrEmpty(s)) return;
            string[] parts = s.Split(';');
            foreach (string p in parts)
            {
                int colon = p.IndexOf(':');
                int k, v;
                // Drops entries with no key before the colon, non-numeric parts, unknown kinds or
                // non-positive counts without reporting them. A repeated kind keeps its last
                // value.
                if (colon > 0 && int.TryParse(p.Substring(0, colon), out k) && int.TryParse(p.Substring(colon + 1), out v) && IsKind(k) && v > 0)
                    into[k] = v;
            }
        }
    }
}
