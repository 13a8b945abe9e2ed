using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Farol de missão no mundo: um cristal que gira sobre o destino de cada missão rastreada,
    /// com um feixe fino de luz para ser achado de longe. Cresce com a distância (fica do mesmo
    /// tamanho na tela) e some quando o jogador chega em cima. A missão principal é maior.
    /// </summary>
    public class QuestBeacon : MonoBehaviour
    {
        CrystalFx crystal;
        ShrineBeam beam;
        Color col = new Color(-1f, 0f, 0f);
        bool main;

        public static QuestBeacon Create(Color col, bool main)
        {
            var go = new GameObject(main ? "FarolDaMissaoPrincipal" : "FarolDeMissao");
            if (WorldMode.I != null) go.transform.SetParent(WorldMode.I.transform, true);
            var b = go.AddComponent<QuestBeacon>();
            b.main = main;
            b.Rebuild(col);
            return b;
        }

        void Rebuild(Color c)
        {
            col = c;
            if (crystal != null) Destroy(crystal.gameObject);
            if (beam != null) Destroy(beam.gameObject);
            crystal = CrystalFx.Create(transform, transform.position, main ? 0.7f : 0.5f, c, main ? 2 : 1, true);
            beam = ShrineBeam.Create(transform, transform.position, main, main ? 60f : 36f, c, main ? 0.35f : 0.25f);
        }

        /// <summary>Leva o farol ao ponto pos, na cor col, ajustado à distância d do jogador.</summary>
        public void Place(Vector3 pos, Color c, float d)
        {
            if (Mathf.Abs(c.r - col.r) + Mathf.Abs(c.g - col.g) + Mathf.Abs(c.b - col.b) > 0.02f) Rebuild(c);
            transform.position = pos;
            // perto demais: o farol sai do caminho
            bool show = d > 7f;
            if (crystal != null && crystal.gameObject.activeSelf != show) crystal.gameObject.SetActive(show);
            if (beam != null && beam.gameObject.activeSelf != show) beam.gameObject.SetActive(show);
            float k = Mathf.Clamp(d / 40f, 1f, 6f);
            transform.localScale = Vector3.one * k;
        }
    }
}
