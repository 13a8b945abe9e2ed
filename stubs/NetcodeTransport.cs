// Stand-in for Unity.Netcode.Transports.UTP (Unity can't be had here): the UnityTransport component. The in-process
// network (see Netcode.cs) moves whole messages between managers in one process, so the transport only holds its settings.
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public int MaxPayloadSize { get; set; } = 6144;
    }
}
