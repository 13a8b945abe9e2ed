using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Passo de uma cadeia de missões (ChLine). Parecido com o passo da missão principal
    /// (WorldMode.MqStep), mas com áreas de caça, vários pontos corrompidos e masmorras.
    /// </summary>
    public class ChStep
    {
        public ChKind kind;
        public string title;
        public string goal;
        public string npc;
        public string talk;
        public string done;
        public int lv;
        public int count;
        public int xp;
        public int gold;
        public string cp;           // ponto corrompido (Purify)
        public string[] cps;        // pontos corrompidos (PurifySet; também limitam a área de caça)
        public Zone[] dz;           // masmorras (Dungeon/DungeonSet)
        public string areaCp;       // caça em volta de um ponto corrompido
        public string areaSettle;   // caça em volta de um povoado
        public Vector2 area;        // caça em volta de um ponto fixo
        public float areaR;
    }
}
