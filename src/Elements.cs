/*
 * Maps each Element value to a display name, a rune effect text and a color, using the enum's
 * numeric value directly as the array index, so every table holds ten entries in enum order.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Nome, cor e efeito de cada elemento, na ordem do enum Element.</summary>
    public static class Elements
    {
        /// <summary>
        /// Only Names and Effects are public; effect text is empty for None, Earth and Life.
        /// </summary>
        public static readonly string[] Names =
            { "Neutro", "Fogo", "Gelo", "Trovão", "Veneno", "Luz", "Sombra", "Vento", "Terra", "Vida" };

        // O que a runa faz quando dispara num golpe (ver Fighter.ApplyRunes).
        public static readonly string[] Effects =
        {
            "",
            "queima o alvo por 3 s",
            "dano extra de gelo e deixa o alvo lento",
            "um raio salta para outro inimigo",
            "envenena o alvo por 5 s",
            "cura um pouco da sua vida",
            "rouba vida do alvo",
            "empurra o alvo para longe",
            "",
            "",
        };

        static readonly Color[] colors =
        {
            new Color(0.85f, 0.85f, 0.88f),
            new Color(1f, 0.45f, 0.15f),
            new Color(0.55f, 0.85f, 1f),
            new Color(1f, 0.9f, 0.3f),
            new Color(0.55f, 0.9f, 0.25f),
            new Color(1f, 0.92f, 0.55f),
            new Color(0.62f, 0.35f, 0.95f),
            new Color(0.62f, 1f, 0.82f),
            new Color(0.78f, 0.58f, 0.35f),
            new Color(0.45f, 1f, 0.55f),
        };

        /// <summary>
        /// The clamp makes any value past Life, such as (Element)12, fall back to Life's color
        /// instead of throwing.
        /// </summary>
        public static Color Color(Element e) => colors[Mathf.Clamp((int)e, 0, colors.Length - 1)];
    }
}
