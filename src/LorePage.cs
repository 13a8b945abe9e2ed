using UnityEngine;

namespace SelvaNex
{
    // Página de um livro de história (prólogo, diários): título, texto e a cor do brilho de fundo.
    public class LorePage
    {
        public string title;
        public string text;
        public Color tint;
    }
}
