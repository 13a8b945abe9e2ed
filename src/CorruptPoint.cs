using UnityEngine;

namespace SelvaNex
{
    // Ponto de corrupção do mundo: evento de ondas que termina em purificação.
    public class CorruptPoint
    {
        public string id;
        public string name;
        public string blurb;
        public Zone zone;
        public Zone mobZone;     // zona de onde saem os monstros (a do chão achado)
        public int lv;
        public Vector2 anchor;   // onde a busca por chão começa
        public bool island;      // âncora em coordenada base de ilha
        public Vector3 pos;
        public bool ok;          // achou chão
        public bool warned;
        public Transform vis;
        public bool visClean;
        public Transform heart;
        public Interactable useI;
    }
}
