namespace SelvaNex
{
    /// <summary>Tipos de pacote entre jogadores (Relay) que não têm número próprio em outro lugar.
    /// PartyDiff: dificuldade da instância escolhida pelo líder (sub 2 = aviso, 3 = pedido).</summary>
    public enum MsgType : byte
    {
        PartyDiff = 94,
    }
}
