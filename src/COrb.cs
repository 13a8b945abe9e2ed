using UnityEngine;

namespace SelvaNex
{
    // Orbe solto na Corrupção: o visual, o voo e quanto ele vale na barra.
    public class COrb
    {
        public Transform t;
        public Vector3 v;
        public float val, age;
        public bool count;      // só o dono conta o progresso
    }
}
