/*
 * Keeps the map's visibility toggles: one switch per marker category, one per ore or wood
 * material, and whether the filter panel is open. Both boolean arrays load together from
 * PlayerPrefs on first access, with every entry defaulting to on, and each setter saves
 * immediately. Ore and Wood combine a category switch with a material switch, so a marker shows
 * only when both are on.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Filtro do mapa: categorias independentes, cada uma salva em PlayerPrefs.</summary>
    public static class MapFilter
    {
        /// <summary>
        /// Count is not a category; it sizes the array, and Names, Glyphs and Cols list their 13
        /// entries in this same order.
        /// </summary>
        public enum F { Quests, Corruption, Shrines, Dungeons, Bosses, Places, Ores, Trees, Chests,
                        Npcs, Ports, Train, Party, Count }
        public static readonly string[] Names = { "Missões", "Pontos de corrupção", "Santuários",
                        "Masmorras e raids", "Chefes", "Vilas e acampamentos", "Minérios",
                        "Árvores de lenha", "Baús", "NPCs", "Portos e cais", "Trem Mágico", "Grupo" };
        public static readonly string[] Glyphs = { "quest", "fracture", "shrine", "cave", "skull",
                        "house", "gem", "star", "chest", "chat", "anchor", "train", "party" };
        public static readonly Color[] Cols =
        {
            new Color(1f, .80f, .28f), new Color(.74f, .4f, 1f), new Color(.3f, .62f, 1f),
            new Color(.7f, .45f, 1f), new Color(1f, .42f, .36f), new Color(1f, .82f, .5f),
            new Color(.9f, .62f, .4f), new Color(.42f, .85f, .4f), new Color(1f, .8f, .2f),
            new Color(1f, .78f, .2f), new Color(.55f, .8f, 1f), new Color(.85f, .75f, 1f),
            new Color(.5f, 1f, .6f)
        };
        /// <summary>
        /// Null until Load runs, which makes loading lazy; mat is filled in the same call.
        /// </summary>
        static bool[] on;
        static void Load()
        {
            if (on != null) return;
            on = new bool[(int)F.Count];
            // Keys are prefix plus index, so reordering F would make saved toggles apply to
            // different categories.
            for (int i = 0; i < on.Length; i++) on[i] = PlayerPrefs.GetInt("Drazyg.MapF." + i, 1) == 1;
            mat = new bool[Materials.Count];
            for (int i = 0; i < mat.Length; i++) mat[i] = PlayerPrefs.GetInt("Drazyg.MapM." + i, 1) == 1;
        }
        public static bool On(F f) { Load(); return on[(int)f]; }
        public static void Set(F f, bool v) { Load(); on[(int)f] = v; PlayerPrefs.SetInt("Drazyg.MapF." + (int)f, v ? 1 : 0); PlayerPrefs.Save(); }

        // Materiais de minerio e de madeira que podem ser filtrados um a um no mapa.
        public static readonly int[] OreMats = { 12, 13, 14, 15, 16, 17, 18 };
        public static readonly int[] WoodMats = { 22, 23, 24, 25, 26, 27 };

        static bool[] mat;
        /// <summary>
        /// Indices outside the known materials always count as visible.
        /// </summary>
        public static bool Mat(int m) { Load(); return m < 0 || m >= mat.Length || mat[m]; }
        public static void SetMat(int m, bool v) { Load(); if (m < 0 || m >= mat.Length) return; mat[m] = v; PlayerPrefs.SetInt("Drazyg.MapM." + m, v ? 1 : 0); PlayerPrefs.Save(); }
        public static bool Ore(int m) { return On(F.Ores) && Mat(m); }
        public static bool Wood(int m) { return On(F.Trees) && Mat(m); }
        /// <summary>
        /// -1 means not yet read from PlayerPrefs.
        /// </summary>
        static int openPref = -1;
        /// <summary>Filtros recolhidos ou desenrolados, salvo em PlayerPrefs.</summary>
        public static bool Open
        {
            get { if (openPref < 0) openPref = PlayerPrefs.GetInt("Drazyg.MapFOpen", 1); return openPref == 1; }
            set { openPref = value ? 1 : 0; PlayerPrefs.SetInt("Drazyg.MapFOpen", openPref); PlayerPrefs.Save(); }
        }
    }
}
