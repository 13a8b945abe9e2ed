using UnityEngine;

namespace SelvaNex
{
    // Telhado de uma casa do plot: some enquanto o jogador está dentro dela.
    public class BuildRoof
    {
        public int id;          // id do objeto do plot
        public Transform roof;
        public Vector3 pos;
        public float rot;       // graus em Y
        public int type;        // modelo da casa (0..2)
    }
}
