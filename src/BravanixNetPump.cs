/*
 * Calls BravanixMode.NetGrabFx every LateUpdate, early in execution order, when an instance
 * exists.
 */
using UnityEngine;

namespace SelvaNex
{
    // ===== Rede =====
    [DefaultExecutionOrder(-1000)]
    public class BravanixNetPump : MonoBehaviour
    {
        void LateUpdate() { var m = BravanixMode.I; if (m != null) m.NetGrabFx(); }
    }
}
