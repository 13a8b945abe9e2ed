using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Rever a abertura: fecha os painéis e entra de novo na sequência da abertura
        /// desde o primeiro passo (a história, a Noite Sem Lua e a chegada à Árvore). O progresso
        /// já ganho no save não se perde.</summary>
        static class OpeningCine
        {
            public static void PlayOpening3D(WorldMode w)
            {
                if (w == null || w.gen == null || w.gen.realm != 0 || w.player == null) return;
                w.showDebug = false;
                w.dialog = null;
                w.EnterOpening(1);
            }
        }
    }
}
