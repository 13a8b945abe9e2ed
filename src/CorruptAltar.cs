using UnityEngine;

namespace SelvaNex
{
    // Altar do Cristal da Corrupção numa cidade (no chão ou no céu).
    public class CorruptAltar
    {
        public Vector3 top;
        public bool sky;
        public string city;
        public GameObject crystal;   // cristal visível, só quando o jogador está perto
    }
}
