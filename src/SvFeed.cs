namespace SelvaNex
{
    /// <summary>Linha da lista de coletas na tela: item, quantidade somada, hora (unscaled) da
    /// última coleta e o pulo do ícone (1 ao coletar, cai a 0). Guardada por valor na lista.</summary>
    public struct SvFeed
    {
        public int id, n;
        public float t, pop;
    }
}
