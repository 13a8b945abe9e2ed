using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
    }
}
