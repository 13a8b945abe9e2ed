using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Malha grossa do terreno distante, montada fora da thread principal:
    /// vértices, normais, cores e triângulos.</summary>
    public class SvFarOut
    {
        public readonly List<Vector3> v = new List<Vector3>();
        public readonly List<Vector3> n = new List<Vector3>();
        public readonly List<Color32> c = new List<Color32>();
        public readonly List<int> t = new List<int>();
    }
}
