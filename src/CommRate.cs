namespace SelvaNex
{
    /// <summary>Limites de ritmo das comunidades por personagem (só na memória). Os carimbos
    /// começam bem no passado para a primeira ação nunca esperar.</summary>
    public class CommRate
    {
        public float create = -1e6f, topic = -1e6f, post = -1e6f;
        public float readWin = -1e6f, chatWin = -1e6f;
        public int readN, chatN;
    }
}
