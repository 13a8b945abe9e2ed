/*
 * Starts an embedded round at an origin with a callback that receives an int array, or aborts it.
 */
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public interface IKartMinigameHost
    {
        void BeginEmbedded(MgSetup setup, Vector3 origin, System.Action<int[]> onFinish);
        void AbortEmbedded();
    }
}
