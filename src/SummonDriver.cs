using UnityEngine;

namespace SelvaNex
{
    /// <summary>Roda o passo das invocações (Summons.Tick) a cada quadro. Fica num objeto próprio
    /// que não é destruído na troca de cena nem escondido quando o mundo é estacionado.</summary>
    public class SummonDriver : MonoBehaviour
    {
        static SummonDriver inst;

        public static void Ensure()
        {
            if (inst != null) return;
            var go = new GameObject("Invocacoes");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<SummonDriver>();
        }

        void Update() => Summons.Tick();

        void OnDestroy() { if (inst == this) inst = null; }
    }
}
