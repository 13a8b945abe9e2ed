using UnityEngine;

namespace SelvaNex
{
    // Orbe solto na Corrupção (só o visual é guardado para limpar ao sair).
    public class COrb
    {
        public Transform t;
    }
}
