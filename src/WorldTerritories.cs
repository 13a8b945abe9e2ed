using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Os territórios de guilda do mundo principal. Cada ilha temática de WorldGen.Islands (as que
    /// têm terr &gt;= 0, na ordem de terr) é uma colônia dividida em três setores a partir de um
    /// ponto de junção perto do centro; o território id = ilha * 3 + setor. As bordas entre os
    /// setores ondulam com a distância à junção. O terreno (WorldGen) informa no começo do mundo a
    /// geometria (bordas e rótulos) e os núcleos; o servidor informa donos, disputas e placares.
    /// </summary>
    public static class WorldTerritories
    {
        public static readonly Color FreeColor = new Color(0.55f, 0.85f, 0.6f);

        // três setores por ilha, na ordem de terr
        static readonly string[][] SectorNames =
        {
            new[] { "Bosque das Lanças", "Vale do Rio Verde", "Picos de Mataviva" },
            new[] { "Cume Branco", "Vale dos Pinheiros", "Passo do Vento" },
            new[] { "Degraus de Pedra", "Clareira Alta", "Penhasco Bravo" },
            new[] { "Colinas de Lume", "Bosque do Véu", "Outeiro das Fadas" },
            new[] { "Lago dos Espelhos", "Campos de Prata", "Margem do Reflexo" },
            new[] { "Praia do Sol", "Recife Dourado", "Enseada Marinha" },
            new[] { "Oásis Perdido", "Dunas Cantantes", "Mesetas Vermelhas" },
            new[] { "Baía Congelada", "Planície de Gelo", "Fiorde do Inverno" },
        };

        // paisagem de cada tema de ilha (TerrIsleHeight)
        static readonly string[] ThemeNames =
        {
            "", "floresta com picos de pedra", "montanhas nevadas", "rochedos em degraus", "colinas e bosques",
            "lagos e campos", "praias e recifes", "dunas, mesetas e oásis", "gelo na altura do mar",
        };

        static Island[] islands;
        static int[] isleIndex;              // índice de cada colônia em WorldGen.Islands
        static Territory[] terrs;
        static Vector3[] cores;
        static Vector3[][] borders;

        public static bool CoresReady { get; private set; }
        public static bool GeometryReady { get; private set; }

        static void Ensure()
        {
            if (terrs != null) return;
            var list = new List<int>();
            for (int i = 0; i < WorldGen.Islands.Length; i++) if (WorldGen.Islands[i].terr >= 0) list.Add(i);
            list.Sort((a, b) => WorldGen.Islands[a].terr.CompareTo(WorldGen.Islands[b].terr));
            islands = new Island[list.Count];
            isleIndex = list.ToArray();
            for (int k = 0; k < list.Count; k++) islands[k] = WorldGen.Islands[list[k]];
            terrs = new Territory[islands.Length * 3];
            for (int k = 0; k < islands.Length; k++)
                for (int s = 0; s < 3; s++)
                {
                    int id = k * 3 + s;
                    string nm = k < SectorNames.Length ? SectorNames[k][s] : islands[k].name + " " + (s + 1);
                    terrs[id] = new Territory
                    {
                        id = id, island = k, isle = isleIndex[k], sector = s,
                        name = nm, upperName = nm.ToUpperInvariant(),
                        state = TerritoryState.Livre,
                    };
                    terrs[id].corePos = terrs[id].label = GuessCore(k, s);
                    Refresh(terrs[id]);
                }
        }

        public static int IslandCount { get { Ensure(); return islands.Length; } }
        public static int Count { get { Ensure(); return terrs.Length; } }

        public static Territory Get(int id) { Ensure(); return id >= 0 && id < terrs.Length ? terrs[id] : null; }
        public static Territory TerritoryOf(int isl, int sector) => Get(isl * 3 + sector);
        public static Island IslandData(int k) { Ensure(); return k >= 0 && k < islands.Length ? islands[k] : null; }
        public static string IslandName(int k) => IslandData(k)?.name ?? "";
        public static TerritoryOwner Owner(int id) => Get(id)?.owner;

        /// <summary>Semente de ruído da colônia (terr da ilha): o relevo e as bordas de cada ilha variam por ela.</summary>
        public static float Seed(int terr) => 13.7f + terr * 23.9f;

        /// <summary>Alcance da ilha: até aqui o terreno é dela (1,3 do raio).</summary>
        public static float AreaRadius(int k) { var isl = IslandData(k); return isl != null ? isl.r * 1.3f : 0f; }

        /// <summary>Onde as três bordas se encontram: um pouco fora do centro da ilha.</summary>
        public static Vector2 Junction(int k)
        {
            var isl = IslandData(k);
            if (isl == null) return Vector2.zero;
            float a = Seed(isl.terr) * 1.91f;
            return isl.c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * isl.r * 0.08f;
        }

        /// <summary>Ângulo (radianos) da borda s da ilha k a rr metros da junção: as três bordas
        /// saem a 120° uma da outra e ondulam com a distância.</summary>
        public static float BorderAngle(int k, int s, float rr)
        {
            float seed = Seed(k);
            float a = seed * 0.9f + s * (Mathf.PI * 2f / 3f);
            return a + 0.35f * Mathf.Sin(rr * 0.006f + seed + s * 2.1f) + 0.15f * Mathf.Sin(rr * 0.017f + s * 1.7f + seed * 0.5f);
        }

        /// <summary>Setor (0..2) da ilha k em que fica (x, z): entre a borda s e a borda s+1.</summary>
        public static int SectorAt(int k, float x, float z)
        {
            Vector2 j = Junction(k);
            float dx = x - j.x, dz = z - j.y;
            float rr = Mathf.Sqrt(dx * dx + dz * dz);
            float a = Mathf.Atan2(dz, dx);
            const float Tau = Mathf.PI * 2f;
            for (int s = 0; s < 3; s++)
            {
                float b0 = BorderAngle(k, s, rr), b1 = BorderAngle(k, (s + 1) % 3, rr);
                if (Mathf.Repeat(a - b0, Tau) < Mathf.Repeat(b1 - b0, Tau)) return s;
            }
            return 0;
        }

        /// <summary>Colônia cujo alcance cobre (x, z) (a mais perto se duas cobrirem), ou -1.</summary>
        public static int IslandAt(float x, float z)
        {
            Ensure();
            int best = -1; float bd = float.MaxValue;
            for (int k = 0; k < islands.Length; k++)
            {
                var isl = islands[k];
                float dx = x - isl.c.x, dz = z - isl.c.y, d2 = dx * dx + dz * dz, ar = isl.r * 1.3f;
                if (d2 <= ar * ar && d2 < bd) { bd = d2; best = k; }
            }
            return best;
        }

        /// <summary>Colônia cujo alcance toca o quadrado (x0, z0) .. (x0 + size, z0 + size), ou -1.</summary>
        public static int IslandNearRect(float x0, float z0, float size)
        {
            Ensure();
            for (int k = 0; k < islands.Length; k++)
            {
                var isl = islands[k];
                float nx = Mathf.Clamp(isl.c.x, x0, x0 + size), nz = Mathf.Clamp(isl.c.y, z0, z0 + size);
                float dx = nx - isl.c.x, dz = nz - isl.c.y, ar = isl.r * 1.3f;
                if (dx * dx + dz * dz <= ar * ar) return k;
            }
            return -1;
        }

        public static int TerritoryAt(float x, float z)
        {
            int k = IslandAt(x, z);
            return k < 0 ? -1 : k * 3 + SectorAt(k, x, z);
        }

        /// <summary>Tema do relevo da colônia em (x, z); 0 fora das colônias.</summary>
        public static byte ThemeAt(float x, float z)
        {
            int k = IslandAt(x, z);
            return k < 0 ? (byte)0 : (byte)islands[k].theme;
        }

        static Vector3 GuessCore(int k, int s)
        {
            var isl = islands[k];
            Vector2 j = Junction(k);
            float d = isl.r * 0.45f;
            float a0 = BorderAngle(k, s, d), a1 = BorderAngle(k, (s + 1) % 3, d);
            float ma = a0 + Mathf.Repeat(a1 - a0, Mathf.PI * 2f) * 0.5f;
            return new Vector3(j.x + Mathf.Cos(ma) * d, 2f, j.y + Mathf.Sin(ma) * d);
        }

        /// <summary>Centro (núcleo) do território; antes do terreno informar, um ponto estimado no meio do setor.</summary>
        public static Vector3 CorePos(int id)
        {
            Ensure();
            if (id < 0 || id >= terrs.Length) return Vector3.zero;
            return CoresReady && cores != null && id < cores.Length ? cores[id] : terrs[id].corePos;
        }

        public static void SetCores(Vector3[] c)
        {
            Ensure();
            cores = c;
            for (int i = 0; i < terrs.Length && c != null && i < c.Length; i++) terrs[i].corePos = c[i];
            CoresReady = c != null;
        }

        /// <summary>Bordas (uma por setor, a partir da junção) e o ponto do rótulo de cada território.</summary>
        public static void SetGeometry(Vector3[][] border, Vector3[] label)
        {
            Ensure();
            borders = border;
            for (int i = 0; i < terrs.Length && label != null && i < label.Length; i++) terrs[i].label = label[i];
            GeometryReady = border != null;
        }

        /// <summary>A linha da borda s da ilha isl (pontos no chão), ou null.</summary>
        public static Vector3[] Border(int isl, int s)
        {
            int i = isl * 3 + s;
            return borders != null && i >= 0 && i < borders.Length ? borders[i] : null;
        }

        // --------------------------------------------------------- estado do servidor
        public static void SetOwner(int id, TerritoryOwner o)
        {
            var t = Get(id);
            if (t == null) return;
            t.owner = o;
            if (o != null) { t.state = TerritoryState.Dominado; t.contenders.Clear(); t.contestEnd = 0; }
            else if (t.state == TerritoryState.Dominado) t.state = TerritoryState.Livre;
            Refresh(t);
        }

        public static void SetContest(int id, List<TerritoryContender> contenders, long until)
        {
            var t = Get(id);
            if (t == null) return;
            t.contenders.Clear();
            if (contenders != null) t.contenders.AddRange(contenders);
            t.contestEnd = until;
            t.state = t.contenders.Count > 0 ? TerritoryState.EmContestacao : (t.owner != null ? TerritoryState.Dominado : TerritoryState.Livre);
            Refresh(t);
        }

        /// <summary>Copia o placar da disputa (null = sem placar).</summary>
        public static void SetScores(int id, List<TerritoryScore> scores)
        {
            var t = Get(id);
            if (t == null) return;
            t.scores.Clear();
            if (scores != null) t.scores.AddRange(scores);
        }

        /// <summary>Sem servidor: tudo volta a livre.</summary>
        public static void ClearAll()
        {
            Ensure();
            foreach (var t in terrs)
            {
                t.owner = null; t.state = TerritoryState.Livre; t.contestEnd = 0; t.crates = 0;
                t.contenders.Clear(); t.scores.Clear(); t.npcs.Clear();
                Refresh(t);
            }
        }

        static void Refresh(Territory t)
        {
            string isle = islands[t.island].name;
            switch (t.state)
            {
                case TerritoryState.Dominado:
                    string g = t.owner != null ? (string.IsNullOrEmpty(t.owner.guildTag) ? t.owner.guildName : "[" + t.owner.guildTag + "] " + t.owner.guildName) : "";
                    t.status = "dominado por " + g;
                    t.bannerSub = "Domínio de " + (t.owner != null ? t.owner.guildName : "") + "  •  " + isle;
                    break;
                case TerritoryState.EmContestacao:
                    t.status = "em disputa  •  " + t.contenders.Count + (t.contenders.Count == 1 ? " guilda" : " guildas");
                    t.bannerSub = "Em disputa  •  " + isle;
                    break;
                default:
                    t.status = "livre";
                    t.bannerSub = "Território livre  •  " + isle;
                    break;
            }
        }

        /// <summary>Resumo da colônia: quantos territórios livres, dominados e em disputa.</summary>
        public static string IslandStatus(int k)
        {
            int free = 0, held = 0, contested = 0;
            for (int s = 0; s < 3; s++)
            {
                var t = TerritoryOf(k, s);
                if (t == null) continue;
                if (t.state == TerritoryState.Dominado) held++;
                else if (t.state == TerritoryState.EmContestacao) contested++;
                else free++;
            }
            if (free == 3) return "3 territórios livres";
            var parts = new List<string>();
            if (free > 0) parts.Add(free + (free > 1 ? " livres" : " livre"));
            if (held > 0) parts.Add(held + (held > 1 ? " dominados" : " dominado"));
            if (contested > 0) parts.Add(contested + " em disputa");
            return string.Join(" • ", parts);
        }

        /// <summary>Linha da colônia no mapa: a paisagem e os três territórios.</summary>
        public static string IslandInfo(int k)
        {
            var isl = IslandData(k);
            if (isl == null) return "";
            string theme = isl.theme > 0 && isl.theme < ThemeNames.Length ? ThemeNames[isl.theme] : "";
            var names = new List<string>();
            for (int s = 0; s < 3; s++) { var t = TerritoryOf(k, s); if (t != null) names.Add(t.name); }
            return (theme.Length > 0 ? theme + "  •  " : "") + string.Join(", ", names);
        }
    }
}
