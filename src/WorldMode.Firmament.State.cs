using UnityEngine;

namespace SelvaNex
{
    // Torre do Firmamento (Reino Esquecido), emotes e o material aditivo das poças de luz.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Torre do Firmamento ----
        Transform fkBeamPivot;              // o feixe de luz do lago no topo (segue a câmera ao longe)
        bool fkInMist;                      // o herói está na névoa do norte
        static readonly string[] Roman = { "I", "II", "III", "IV", "V" };   // os cinco Altares da Ascensão

        // ---- emotes ----
        float emoteTime;                    // há quanto tempo o emote atual roda
        float emoteUnlockCheckT;            // próxima checagem de emotes liberados

        // ---- luzes noturnas: poças e halos aditivos ----
        static Material poolMat;
    }
}
