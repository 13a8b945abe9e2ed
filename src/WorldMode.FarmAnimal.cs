using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Bicho solto no curral de uma ilha (ver TickAnimal): anda, pasta e foge do jogador.
        private class FarmAnimal
        {
            public int kind;          // 0 galinha ... 4 pintinho (voa) ... 7 coelho
            public BuildView v;
            public int pen;           // id do curral (BuildObj)
            public Transform t, body, head;
            public Transform wool;    // lã/pelagem que enche com o curral alimentado (ou null)
            public Vector3 home, pos, target;
            public float roam;        // raio de passeio em volta de home
            public float speed = 1f;
            public float phase;
            public float timer;
            public float flee;
            public float bob;
            public float yaw;
            public bool walking;
        }
    }
}
