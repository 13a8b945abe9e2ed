using UnityEngine;

namespace SelvaNex
{
    /// <summary>Visual de um estilo de portal (fenda): quanto a borda é recortada (jag),
    /// se o recorte alterna como um relâmpago (zigzag) e a cor do brilho.</summary>
    public class RiftLook
    {
        public float jag;
        public bool zigzag;
        public Color glow;
    }
}
