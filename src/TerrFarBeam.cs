using UnityEngine;

namespace SelvaNex
{
    /// <summary>Feixe de longe de um núcleo de território: o objeto e a assinatura do estado
    /// (dono, disputa...) com que foi montado; se a assinatura muda, o feixe é refeito.</summary>
    public class TerrFarBeam
    {
        public GameObject go;
        public int sig;
    }
}
