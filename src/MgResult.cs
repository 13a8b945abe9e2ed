namespace SelvaNex
{
    /// <summary>
    /// Resultado de uma rodada de mini-jogo, por índice de jogador da MgSetup: colocação (0 = primeiro,
    /// empates dividem a colocação), pontos, colocação de cada time e o destaque (mvp, -1 sem).
    /// aborted: a rodada não terminou (saída, queda da rede).
    /// </summary>
    public class MgResult
    {
        public MgFormat format;
        public int[] playerRank = new int[0];
        public int[] playerScore = new int[0];
        public int[] teamRank = new int[0];
        public int mvp = -1;
        public bool aborted;
    }
}
