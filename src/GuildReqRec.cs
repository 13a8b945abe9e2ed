namespace SelvaNex
{
    /// <summary>Pedido de entrada numa guilda (some sozinho depois de 7 dias).</summary>
    [System.Serializable]
    public class GuildReqRec
    {
        public string key;     // personagem que pediu (conta|nome)
        public string name;
        public string msg;
        public long at;        // ticks UTC
    }
}
