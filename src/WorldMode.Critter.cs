using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Bichos de ambiente (e da tela de login): coelhos, cervos, pássaros, borboletas.
        public enum CritterKind { Rabbit, Deer, Stag, Bird, Butterfly }

        public class Critter
        {
            public CritterKind kind;
            public Transform t;          // pivô no mundo
            public Transform body;
            public Transform head, neck, tail, earL, earR;
            public Transform[] parts;    // pernas ou asas
            public Vector3 target;
            public Vector3 vel;
            public Vector3 offset;       // lugar no bando
            public int flock = -1;       // índice em flocks (pássaros)
            public int style;            // variação (águia, libélula, espírito azul/dourado...)
            public bool spirit;
            public float speed;
            public float timer;
            public float phase;
            public float trailT;
            // pastar e tiques de orelha/cauda
            public float graze, grazeT, earT, tailT;
            public bool grazeOn;
        }
    }
}
