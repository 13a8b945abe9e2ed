using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Perigo ativo na arena do chefe corrupto (pulso do vazio, chão ardente, fragmento, fenda,
    /// mecânicas 12..14). t corre desde a criação; some quando t passa de life.
    /// </summary>
    public class CHazard
    {
        public int kind;
        public Vector3 p;
        public float t;
        public float delay;     // detonação
        public float showAt;    // quando o aviso aparece (mecânicas)
        public float life;
        public float dmg;
        public float radius;
        public float inner;     // raio seguro do anel
        public float ang;       // ângulo da cruz
        public float speed;     // expansão do pulso
        public bool started;
        public bool hit;
        public float baseFlash;
        public int fx;          // id da poça de fogo (CorruptVfx.FireAdd)
        public GameObject vis;
        public VoidPulseFx pulse;
    }
}
