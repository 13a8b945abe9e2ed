using UnityEngine;

namespace SelvaNex
{
    /// <summary>Tabela das raridades de item, na ordem de Rarity: nome, cor, multiplicador de
    /// atributos e engastes de runa. A celestial troca de tom com o tempo e a mítica pulsa.</summary>
    public static class RarityInfo
    {
        public static readonly string[] Names = { "Comum", "Raro", "Épico", "Lendário", "Celestial", "Mítico", "Divino" };

        public static readonly Color[] Colors =
        {
            new Color(0.82f, 0.86f, 0.92f),     // comum
            VoxelFactory.Hex("4aa8ff"),          // raro
            VoxelFactory.Hex("c46aff"),          // épico
            VoxelFactory.Hex("ffb43a"),          // lendário
            new Color(0.45f, 0.95f, 1f),         // celestial
            VoxelFactory.Hex("ff3a4e"),          // mítico
            VoxelFactory.Hex("fff1a8"),          // divino
        };

        /// <summary>Brilho para onde a cor mítica respira.</summary>
        public static readonly Color MythicGlow = VoxelFactory.Hex("ffb0a0");

        /// <summary>Multiplica os atributos base do item; cada grau vale mais que o anterior
        /// (o ferreiro usa a razão entre graus vizinhos ao promover um item).</summary>
        public static readonly float[] StatMult = { 1f, 1.3f, 1.7f, 2.2f, 2.8f, 3.5f, 4.3f };

        /// <summary>Engastes de runa que o item já nasce tendo (no máximo 3).</summary>
        public static readonly int[] Sockets = { 0, 1, 1, 1, 2, 3, 3 };

        static int Idx(Rarity r) => Mathf.Clamp((int)r, 0, Names.Length - 1);

        public static string Name(Rarity r) => Names[Idx(r)];

        /// <summary>Cor de tela da raridade: a celestial passeia pela paleta celestial e a mítica pulsa.</summary>
        public static Color Color(Rarity r)
        {
            if (r == Rarity.Celestial) return ItemIcons.CelestialColor(Time.unscaledTime * 0.12f);
            if (r == Rarity.Mythic) return MythicPulse(Time.unscaledTime);
            return Colors[Idx(r)];
        }

        /// <summary>Cor fixa em "#rrggbb", para rich text.</summary>
        public static string Hex(Rarity r) => "#" + ColorUtility.ToHtmlStringRGB(Colors[Idx(r)]);

        /// <summary>Respiração da cor mítica: um ciclo a cada ~2,9 s de t.</summary>
        public static Color MythicPulse(float t) => UnityEngine.Color.Lerp(Colors[5], MythicGlow, 0.35f * ItemIcons.MythicBeat(t));
    }
}
