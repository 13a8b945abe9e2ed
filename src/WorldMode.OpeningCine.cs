using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Rever a abertura: fecha o painel e toca de novo a cinemática do mundo inteira (a história,
        /// a Noite Sem Lua e a chegada à Árvore), como na primeira entrada. O progresso já ganho no save não se perde.</summary>
        static class OpeningCine
        {
            public static void PlayOpening3D(WorldMode w)
            {
                if (w == null || w.gen == null || w.gen.realm != 0 || w.inDungeon || w.cutOn) return;
                w.showDebug = false;
                if (w.inSky) w.inSky = false;
                w.BeginWorldIntro();
            }
        }
    }
}
