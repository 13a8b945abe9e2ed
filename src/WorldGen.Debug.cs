using UnityEngine;

namespace SelvaNex
{
    // O que o painel de depuração lê do mundo: pontos de referência e a raid de teste.
    public partial class WorldGen
    {
        /// <summary>Altura do chão num ponto do mundo (coordenadas soltas).</summary>
        public float Height(float wx, float wz) => Ground(wx, wz);

        /// <summary>Centro da Praça do Salão de Jogos em Himmelstor (x, z no céu).</summary>
        public Vector2 multiSaloon => new Vector2(60f, -178f);

        /// <summary>Portal da Ilha do Lar em Himmelstor (ao lado do Mestre de Obras).</summary>
        public Vector3 homeStage => WorldMode.I != null ? WorldMode.I.SkyHomePortal : Vector3.zero;

        /// <summary>Raid direta do painel: tamanho (&gt;0 grande, 0 normal, &lt;0 pequena) e se é mítica.</summary>
        public int raidSize;
        public bool raidMythic;
    }
}
