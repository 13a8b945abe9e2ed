using UnityEngine;

namespace SelvaNex
{
    /// <summary>Aviso curto no canto da tela da Festa: texto, cor e a hora em que entrou.</summary>
    public class PToast { public string text; public Color color; public float t; }
}
