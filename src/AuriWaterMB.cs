using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Construtor de malha da água dourada: listas acumuladas e viradas em uma malha só no fim.
    public class AuriWaterMB
    {
        public readonly List<Vector3> v = new List<Vector3>();
        public readonly List<Vector3> n = new List<Vector3>();
        public readonly List<Color> c = new List<Color>();
        public readonly List<Vector2> uv = new List<Vector2>();
        public readonly List<Vector2> uv2 = new List<Vector2>();
        public readonly List<int> tri = new List<int>();
    }
}
