using UnityEngine;

namespace SelvaNex
{
    // Ilha do mar aberto (WorldGen.Islands): centro e raio no plano, zona e, nas ilhas de
    // território, o índice do território e o tema do relevo.
    public class Island
    {
        public Vector2 c;
        public float r;
        public Zone zone;
        public string name;
        public bool big;        // ilha grande (masmorra, ponto de corrupção)
        public bool alpine;     // nevada e montanhosa
        public int terr = -1;   // território (-1 = ilha comum)
        public int theme;       // relevo do território (TerrIsleHeight)
    }
}
