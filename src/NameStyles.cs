using UnityEngine;

namespace SelvaNex
{
    /// <summary>Estilos do nome (cor das letras de voxel do nome, vista por todos). O 0 é o
    /// normal e está sempre liberado; o 8 vem do Pacote de Fundador; os outros, do passe.</summary>
    public static class NameStyles
    {
        public class Style
        {
            public string name;
            public Color col;
        }

        static Style S(string name, string hex) => new Style { name = name, col = VoxelFactory.Hex(hex) };

        public static readonly Style[] All =
        {
            S("Normal", "ffffff"),
            S("Menta", "7dffc0"),
            S("Céu", "7ac8ff"),
            S("Rosa", "ff8fc0"),
            S("Âmbar", "ffc24a"),
            S("Lavanda", "b89aff"),
            S("Brasa", "ff6a3a"),
            S("Gelo", "c8f4ff"),
            S("Ouro do Fundador", "ffd34d"),
            S("Esmeralda", "3fe08a"),
            S("Rubi", "ff3a4e"),
            S("Sombra", "8a7aa8"),
        };

        public static bool Valid(int i) => i >= 0 && i < All.Length;

        public static Color Col(int i) => All[Valid(i) ? i : 0].col;
    }
}
