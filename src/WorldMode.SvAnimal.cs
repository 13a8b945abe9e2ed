using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Bicho do mundo de sobrevivência (caça). Tipos 0 e 1 usam o modelo e a animação
        /// de Critter (cr); os outros são montados em cubos, com as pernas em legs.</summary>
        public class SvAnimal
        {
            public int kind;
            public Transform t;          // pivô no mundo
            public Transform body, head;
            public Transform[] legs;
            public Critter cr;
            public Vector3 target;
            public float hp, speed;
            public float flee;           // segundos fugindo depois de levar dano
            public float timer, phase;
            public float eggT;           // galinha: tempo até o próximo ovo
        }
    }
}
