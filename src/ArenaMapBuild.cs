using UnityEngine;

namespace SelvaNex
{
    /// <summary>Um mapa de arena montado por ArenaMaps.Build: a raiz, o raio do anel e as consultas de parede e spawn.</summary>
    public class ArenaMapBuild
    {
        public Transform root;
        public float radius;
        /// <summary>Cor do tema (portões e anel).</summary>
        public Color gate;
        /// <summary>Modo: 0 = 1x1, 1 = 2x2, 2 = 4x4.</summary>
        public int mode;
        public int map;
        public Vector3 origin;

        public Vector3 Spawn(int team, int slot) => origin + ArenaPvp.SpawnOffset(mode, team, slot);

        /// <summary>Distância até o muro redondo (negativa fora dele).</summary>
        public float DistanceToWall(Vector3 p)
        {
            Vector3 d = p - origin; d.y = 0f;
            return radius - d.magnitude;
        }

        public Vector3 DirToWall(Vector3 p)
        {
            Vector3 d = p - origin; d.y = 0f;
            return d.sqrMagnitude > 1e-4f ? d.normalized : Vector3.forward;
        }

        /// <summary>Quem saiu do limite volta para dentro do anel, em cima do piso.</summary>
        public Vector3 SafePoint(Vector3 p)
        {
            Vector3 d = p - origin; d.y = 0f;
            float max = radius - 1.5f;
            if (d.magnitude > max) d = d.normalized * max;
            return origin + d + Vector3.up * 0.1f;
        }
    }
}
