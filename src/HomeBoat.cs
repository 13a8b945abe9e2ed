using UnityEngine;

namespace SelvaNex
{
    // Barco que navega em volta da Ilha do Lar (só ambiente).
    public class HomeBoat
    {
        public Transform t;
        public float ang;     // ângulo atual na volta
        public float rad;     // raio da volta
        public float speed;   // rad/s; o sinal dá o sentido
        public float phase;
    }
}
