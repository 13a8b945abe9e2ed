using UnityEngine;

namespace SelvaNex
{
    /// <summary>Fica na raiz de um mapa de arena da partida clássica e solta as partículas do tema em volta da câmera.</summary>
    public class ArenaMapRuntime : MonoBehaviour
    {
        public ArenaMapBuild map;
        float ambT;

        void Update()
        {
            if (map == null || GfxPrefs.ParticleScale <= 0f) return;
            ambT -= Time.deltaTime;
            if (ambT > 0f) return;
            ambT = ArenaMaps.AmbientInterval;
            Vector3 at = CameraRig.I != null && CameraRig.I.follow != null ? CameraRig.I.follow.position : map.origin;
            ArenaMaps.AmbientMote(map.map, at);
        }
    }
}
