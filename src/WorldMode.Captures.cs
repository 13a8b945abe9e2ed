using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    // Estados capturados pelas funções locais (passados por ref aos métodos j** de WorldMode.197).
    public partial class WorldMode : MonoBehaviour
    {
        private struct bhf { public Vector3 c; public float y; public Action<Vector3, Vector3, Color, bool, bool> B; }
        private struct bhg { public Vector2 d; }
        private struct bhh { public Vector2 side; }
        private struct bik { public float y; public float W; public Event ev; public Color tc; public bool mouseIn; public Vector2 mouse; }
        private struct bnp { public Rect colR; public float half; public float y; }
        private struct bns { public float faceAt; public float fs; public float cx; public float cz; public bool alongX; }
        private struct bnx { public Transform t; }
        private struct bnz { public Transform t; }
        private struct boq { public float alpha; }
        private struct bpa { public int i; public bool cancel; public float hp0; public int startFrame; }
        private struct bpw { public bool cancel; public float hp0; public int startFrame; }
        private struct bqm { public StringBuilder got; }
        private struct brh { public Transform g; }
        private struct brp { public int[,] g; }
        private struct brq { public bool mirror; }
        private struct bsb { public float cutY; public List<WorldGen.Box> up; }
        private struct bsc { public RaidRoom room; public float Y; public System.Random r; }
        private struct bsd { public float Y; }
        private struct bsl { public List<WorldGen.Box> deco; public List<WorldGen.Box> up; public Vector3 p; public float s; public float y; }
        private struct bua { public Vector3 p; public float j2; public WorldGen.MB mb; }
        private struct buc { public Vector3 p; public WorldGen.MB mb; }
        private struct bum { public float y; public float R2; public Dictionary<long, WorldGen.MB> parts; public WorldGen.MB sides; }
        private struct bur { public List<List<int>> edges; }
        private struct bvj { public System.Random rng; public List<WorldGen.Box> l; }
        private struct bxm { public System.Random r; public Vector3 dp; }
        private struct bxt { public Transform t; public Color steel; public Color gold; public Color leather; }
    }
}
