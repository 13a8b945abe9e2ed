namespace SelvaNex
{
    /// <summary>Balde de aporte de XP de guilda por personagem (só na memória).</summary>
    public class GuildXpLimit
    {
        public double last = -1;                 // SecNow do último uso (-1 = nunca)
        public double tokens;
        public readonly double[] actNext = new double[3]; // fim da espera de cada aporte em ação
    }
}
