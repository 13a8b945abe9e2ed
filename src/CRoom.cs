using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Salão da Corrupção: centro, raio e o caminho que passa por ele.
    public class CRoom
    {
        public Vector3 c;
        public float r;
        public bool main;
        public bool start;
        public bool last;
        public bool side;       // salão lateral (fora da rota)
        public int order;
        public int bio;         // índice em corruptBiomes
        public readonly List<Vector3> path = new List<Vector3>();
        public readonly List<Vector4> lobes = new List<Vector4>();   // x,z = centro, y > 0.5 = alcova, w = raio
    }
}
