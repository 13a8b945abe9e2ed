using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ponte para Dungeon.Enter: raid do tipo kind na dificuldade diff, sem perguntar
        internal void EnterRaidDirect(int kind, int diff) { EnterRaid(kind, diff); }
    }
}
