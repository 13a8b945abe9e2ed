using UnityEngine;

namespace SelvaNex
{
    /// <summary>Caixa de pré-visualização de uma decoração: cantos a e b, cor c;
    /// k: 0 visual, 1 grade, 2 casco, 3 ondulante.</summary>
    public struct DecoBox
    {
        public Vector3 a, b;
        public Color c;
        public int k;
    }
}
