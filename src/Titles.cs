using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Títulos que aparecem pequenos em cima do nome do personagem, e o texto "de voxel"
    /// (letras grossas com volume) em que títulos, nomes e letreiros são desenhados.
    /// Um título se libera pela conquista dele (unlock) ou por recompensa ("t:" + id em
    /// Save.cosmetics, vindo do passe ou da loja). O índice 26 é o do Pacote de Fundador.
    /// </summary>
    public static class Titles
    {
        public class TitleDef
        {
            public string name, how;
            public int rarity;                       // índice em RarityNames
            public Func<WorldSave, bool> unlock;     // null = só por recompensa
        }

        public static readonly string[] RarityNames = { "Comum", "Raro", "Épico", "Lendário", "Mítico" };
        static readonly Color[] RarityCols =
        {
            new Color(0.82f, 0.86f, 0.92f), VoxelFactory.Hex("4aa8ff"), VoxelFactory.Hex("c46aff"),
            VoxelFactory.Hex("ffb43a"), VoxelFactory.Hex("ff3a4e"),
        };

        static TitleDef T(string name, string how, int rarity, Func<WorldSave, bool> unlock = null)
            => new TitleDef { name = name, how = how, rarity = rarity, unlock = unlock };

        public static readonly TitleDef[] All =
        {
            T("Aventureiro", "chegue ao nível 5", 0, s => s.level >= 5),
            T("Caçador", "derrote 500 monstros", 0, s => s.kills >= 500),
            T("Veterano", "chegue ao nível 20", 1, s => s.level >= 20),
            T("Exterminador", "derrote 5.000 monstros", 1, s => s.kills >= 5000),
            T("Herói do Reino", "chegue ao nível 40", 2, s => s.level >= 40),
            T("Lenda Viva", "chegue ao nível 50", 3, s => s.level >= WorldSave.MaxLevel),
            T("Matador de Chefes", "derrote 25 chefes", 1, s => s.bossKills >= 25),
            T("Quebra-Gigantes", "derrote 5 gigantes", 2, s => s.giantKills >= 5),
            T("Desbravador de Masmorras", "conclua 20 masmorras", 1, s => s.dungeonClears >= 20),
            T("Purificador", "purifique 10 corrupções", 2, s => s.corruptClears >= 10),
            T("Ascendido", "ascenda uma classe", 2, s => s.ascLevel >= 1),
            T("Mestre Ferreiro", "chegue ao nível 10 de ferreiro", 1, s => s.smithLevel >= 10),
            T("Mestre Rúnico", "chegue ao nível 10 de runas", 1, s => s.runeLevel >= 10),
            T("Lenhador", "chegue ao nível 10 de lenhador", 0, s => s.lumberLevel >= 10),
            T("Minerador", "chegue ao nível 10 de mineração", 0, s => s.mineLevel >= 10),
            T("Mercador", "venda 200 itens", 0, s => s.merchSold >= 200),
            T("Lobo do Mar", "tenha o seu próprio galeão", 1, s => s.hasGalleon),
            T("Gladiador", "derrote 50 jogadores em PvP", 2, s => s.pvpKills >= 50),
            T("Andarilho", "jogue por 50 horas", 1, s => s.playTime >= 50f * 3600f),
            T("Estrela da Temporada", "Passe de Temporada", 2),
            T("Campeão da Temporada", "Passe de Temporada", 3),
            T("Lorde das Estrelas", "Passe de Temporada", 4),
            T("Guardião da Árvore Mãe", "Passe de Temporada", 3),
            T("Herói de Valhar", "junte 1.000 de honra nas Terras de Valhar", 2, s => s.honor >= 1000),
            T("Lenda dos Mares", "Passe de Temporada", 3),
            T("Mestre de Guilda", "Passe de Temporada", 2),
            T("Fundador", "Pacote de Fundador", 4),
        };

        public static bool Valid(int id) => id >= 0 && id < All.Length;

        public static bool Unlocked(WorldSave s, int id)
        {
            if (s == null || !Valid(id)) return false;
            var t = All[id];
            if (t.unlock != null && t.unlock(s)) return true;
            return s.cosmetics != null && s.cosmetics.Contains("t:" + id);
        }

        public static Color Col(int rarity) => RarityCols[Mathf.Clamp(rarity, 0, RarityCols.Length - 1)];

        // ------------------------------------------------------------- letras de voxel
        static GUIStyle style;

        static GUIStyle Style(int size, TextAnchor anchor)
        {
            if (style == null) style = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, wordWrap = false, richText = false, clipping = TextClipping.Overflow };
            style.fontSize = Mathf.Max(1, size);
            style.alignment = anchor;
            return style;
        }

        /// <summary>Largura aproximada do texto nesse tamanho (letras de voxel são largas e
        /// monoespaçadas: 0,58 do tamanho por letra).</summary>
        public static float Width(string text, int size) => string.IsNullOrEmpty(text) ? 0f : text.Length * size * 0.58f;

        /// <summary>Texto em letras de voxel: a face na cor pedida e, abaixo dela, thick camadas
        /// mais escuras deslocadas para baixo, que dão o volume; shadow = sombra suave no chão.</summary>
        public static void VoxelText(Rect r, string text, int size, Color col, float alpha = 1f, int thick = 2,
            TextAnchor anchor = TextAnchor.MiddleLeft, bool shadow = true)
        {
            if (string.IsNullOrEmpty(text) || alpha <= 0f) return;
            if (Event.current != null && Event.current.type != EventType.Repaint) return;
            var st = Style(size, anchor);
            var content = new GUIContent(text);
            Color old = GUI.color;
            float step = Mathf.Max(1f, size / 16f);
            if (shadow)
            {
                GUI.color = new Color(0f, 0f, 0f, 0.35f * alpha);
                GUI.Label(new Rect(r.x + step, r.y + step * (thick + 2), r.width, r.height), content, st);
            }
            Color side = new Color(col.r * 0.35f, col.g * 0.35f, col.b * 0.4f, alpha);
            for (int i = thick; i >= 1; i--)
            {
                float k = (float)i / Mathf.Max(1, thick);
                GUI.color = Color.Lerp(new Color(col.r * 0.55f, col.g * 0.55f, col.b * 0.6f, alpha), side, k);
                GUI.Label(new Rect(r.x, r.y + step * i, r.width, r.height), content, st);
            }
            GUI.color = new Color(col.r, col.g, col.b, col.a * alpha);
            GUI.Label(r, content, st);
            GUI.color = old;
        }

        /// <summary>Linha do título (na cor da raridade dele), centrada em c.</summary>
        public static void TitleLine(Vector2 c, int titleId, float alpha, int size = 13, bool shadow = true)
        {
            if (!Valid(titleId)) return;
            var t = All[titleId];
            string text = "« " + Loc.T(t.name) + " »";
            float w = Width(text, size) + 20f;
            VoxelText(new Rect(c.x - w * 0.5f, c.y - size * 0.65f, w, size * 1.3f), text, size, Col(t.rarity), alpha, 1, TextAnchor.MiddleCenter, shadow);
        }

        /// <summary>Placa do nome: o nome em letras de voxel, centrado em c, e o título por cima
        /// (titleId &lt; 0 = sem título).</summary>
        public static void Plate(Vector2 c, string name, Color nameCol, int titleId, float alpha, int size = 16, bool shadow = true)
        {
            float w = Width(name, size) + 24f;
            VoxelText(new Rect(c.x - w * 0.5f, c.y - size * 0.65f, w, size * 1.3f), name ?? "", size, nameCol, alpha, size >= 24 ? 3 : 2, TextAnchor.MiddleCenter, shadow);
            if (Valid(titleId)) TitleLine(new Vector2(c.x, c.y - size * 1.05f), titleId, alpha, Mathf.Max(11, Mathf.RoundToInt(size * 0.62f)), shadow);
        }
    }
}
