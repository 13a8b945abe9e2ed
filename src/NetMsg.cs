namespace SelvaNex
{
    /// <summary>Sub-tipos sociais da arena que o cliente manda ao servidor
    /// (S_ = estado do jogador, C_ = consulta).</summary>
    public static class NetMsg
    {
        public const byte S_ArenaDied = WorldProto.SoArenaEvent;
        public const byte C_ArenaTop = WorldProto.SoArenaTop;
        public const byte C_ArenaHist = WorldProto.SoArenaHist;
    }
}
