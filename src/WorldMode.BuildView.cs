/*
 * Per-view state of a build plot. It records which territory and neighbour slot the view shows and
 * keeps per-chunk data under long keys: cells, built chunk objects, decoration lights and a dirty
 * set. Int-keyed maps hold each object's GameObject, Interactable and signature. It also holds
 * roofs, extra interactables, farm animals and the queue of ops waiting to be sent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private partial class BuildView
        {
            public int terr = -1;                                                   // território do lote (-1 nenhum)
            public int slot = -1;                                                   // posto do vizinho espiado
            public string peekName = "";
            /// <summary>
            /// A chunk key enters this set when it needs rebuilding, and the set holds each key
            /// once however often it is marked.
            /// </summary>
            public readonly HashSet<long> dirty = new HashSet<long>();             // pedaços a remontar
            public readonly Dictionary<long, HashSet<int>> cells = new Dictionary<long, HashSet<int>>();
            public readonly Dictionary<long, GameObject> chunks = new Dictionary<long, GameObject>();
            public readonly Dictionary<long, List<DecoLight>> decoLights = new Dictionary<long, List<DecoLight>>();
            public readonly Dictionary<int, GameObject> objGo = new Dictionary<int, GameObject>();
            public readonly Dictionary<int, Interactable> objIt = new Dictionary<int, Interactable>();
            public readonly Dictionary<int, long> objSig = new Dictionary<int, long>();
            public readonly List<BuildOp> outQ = new List<BuildOp>();               // ops à espera de envio
            public readonly List<BuildRoof> roofs = new List<BuildRoof>();
            public readonly List<Interactable> extraIts = new List<Interactable>();
            public readonly List<FarmAnimal> animals = new List<FarmAnimal>();
            public long sceneSig;
        }
    }
}
