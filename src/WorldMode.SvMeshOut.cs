using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>O que a montagem de um pedaço do mundo de sobrevivência devolve à thread
        /// principal além da malha: a malha de colisão (cv/ct) e as luzes dos blocos que brilham.</summary>
        public class SvMeshOut
        {
            public readonly List<Vector3> cv = new List<Vector3>();
            public readonly List<int> ct = new List<int>();
            public readonly List<Vector3> lights = new List<Vector3>();
            public readonly List<Color> lightCol = new List<Color>();
        }
    }
}
