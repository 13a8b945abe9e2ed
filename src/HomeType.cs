namespace SelvaNex
{
    /// <summary>Tipos de objeto da Ilha do Lar (o kind do BuildObj) que o jogo nomeia.</summary>
    public static class HomeType
    {
        /// <summary>O Estábulo, segundo dos currais.</summary>
        public const int Stable = BuildCore.PenKind0 + 1;
    }
}
