using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Guerra de territórios das Terras de Valhar: as 3 facções disputam 7 territórios (0 a 5 nos
    /// anéis, o 6 é o Coração de Valhar, neutro e que vale mais). O servidor guarda o estado
    /// (donos, pontos e abates por facção, temporada e quanto falta); aqui fica a cópia do
    /// cliente e a geografia. Facções são 1..3 (0 = sem dono).
    /// </summary>
    public static class ValharWar
    {
        public const int Count = 7;
        const int LevelOffset = 14;                    // Valhar soma 14 níveis às zonas
        const float S = 4.5f;                          // metros por unidade do traçado do reino

        public static readonly int[] Owners = new int[Count];
        public static readonly int[] Points = new int[3];
        public static readonly int[] Kills = new int[3];
        public static int Season = 1;
        public static int SecsLeft;                    // segundos que faltavam quando o estado chegou
        public static float RecvAt;                    // Time.unscaledTime da chegada
        public static bool Known;                      // já veio estado do servidor

        public static readonly string[] Names =
        {
            "Vigia dos Ventos", "Forte das Brasas", "Vigia das Marés",
            "Forte de Cristal", "Vigia das Névoas", "Forte das Cinzas", "Coração de Valhar",
        };

        // níveis de cada anel, vindos das zonas do reino
        public static readonly string CoastLv = Band(Zone.Meadow, Zone.Forest, Zone.Desert);
        public static readonly string MiddleLv = Band(Zone.Swamp, Zone.Ice, Zone.Jungle);
        public static readonly string InnerLv = Band(Zone.Volcano, Zone.Crystal);
        public static readonly string HeartLv = Band(Zone.Ruins);
        public static readonly int MinLevel = Zones.MinLv[(int)Zone.Meadow] + LevelOffset;
        public static readonly int MaxLevel = Mathf.Max(Zones.MaxLv[(int)Zone.Volcano], Zones.MaxLv[(int)Zone.Crystal]) + LevelOffset;

        static string Band(params Zone[] zs)
        {
            int lo = int.MaxValue, hi = 0;
            foreach (var z in zs) { lo = Mathf.Min(lo, Zones.MinLv[(int)z]); hi = Mathf.Max(hi, Zones.MaxLv[(int)z]); }
            return "Nv " + (lo + LevelOffset) + "-" + (hi + LevelOffset);
        }

        /// <summary>Anel do território: 0 anel do meio, 1 anel interno, 2 coração.</summary>
        static int Ring(int i) => i == 6 ? 2 : i % 2;

        /// <summary>Ponto base (x, z no mundo) do território; os dos anéis ficam entre as capitais.</summary>
        public static Vector2 BasePos(int i)
        {
            if (Ring(i) == 2) return Vector2.zero;
            float r = (Ring(i) == 0 ? 235f : 140f) * S;
            float a = (i * 60f + 30f) * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
        }

        /// <summary>Raio (m) da área de conquista.</summary>
        public static float Radius(int i) => Ring(i) == 2 ? 32f : Ring(i) == 1 ? 24f : 20f;

        /// <summary>Pontos por minuto para a facção dona (o servidor soma 3 pelo coração e 1 pelos outros).</summary>
        public static int PerMinute(int i) => i == 6 ? 3 : 1;

        public static string Kind(int i) => Ring(i) == 2 ? "Coração" : Ring(i) == 1 ? "Fortaleza" : "Posto avançado";

        public static Color OwnerCol(int owner) => owner >= 1 && owner <= 3 ? WorldGen.FactionColors[owner - 1] : new Color(0.72f, 0.74f, 0.8f);

        public static string OwnerName(int owner) => owner >= 1 && owner <= 3 ? WorldGen.FactionNames[owner - 1] : "sem dono";

        /// <summary>Quantos territórios a facção f (1..3) tem.</summary>
        public static int Territories(int f)
        {
            int n = 0;
            for (int i = 0; i < Count; i++) if (Owners[i] == f) n++;
            return n;
        }

        /// <summary>As facções (1..3) da que tem mais pontos para a que tem menos.</summary>
        public static int[] Ranking()
        {
            int[] r = { 1, 2, 3 };
            Array.Sort(r, (a, b) => Points[b - 1] != Points[a - 1] ? Points[b - 1].CompareTo(Points[a - 1]) : a.CompareTo(b));
            return r;
        }

        /// <summary>Quanto falta para a temporada acabar ("3d 4h", "5h 12min", "8min").</summary>
        public static string TimeLeft()
        {
            if (!Known) return "?";
            int s = Mathf.Max(0, SecsLeft - Mathf.FloorToInt(Time.unscaledTime - RecvAt));
            int d = s / 86400, h = s % 86400 / 3600, m = s % 3600 / 60;
            if (d > 0) return d + "d " + h + "h";
            if (h > 0) return h + "h " + m + "min";
            return Mathf.Max(m, s > 0 ? 1 : 0) + "min";
        }
    }
}
