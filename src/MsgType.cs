namespace SelvaNex
{
    /// <summary>Tipos de pacote entre jogadores (Relay) que não têm número próprio em outro lugar.
    /// Dungeon: chamada da masmorra do grupo (OnDungeonCall). PartyDiff: dificuldade da
    /// instância escolhida pelo líder (sub 2 = aviso, 3 = pedido).</summary>
    public enum MsgType : byte
    {
        Dungeon = 73,
        PartyDiff = 94,
    }
}
