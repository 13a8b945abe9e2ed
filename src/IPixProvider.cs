namespace SelvaNex
{
    /// <summary>Quem cobra os pedidos da loja do jogo por PIX.</summary>
    public interface IPixProvider
    {
        string Name { get; }
        /// <summary>Sem dinheiro de verdade: a loja do jogo não vende.</summary>
        bool Test { get; }
        /// <summary>Cria a cobrança: o texto do PIX (copia-e-cola) e o id no provedor.</summary>
        bool Create(OrderRec o, out string pix, out string providerId, out string err);
        /// <summary>0 = ainda pendente, 1 = pago, 2 = cancelado.</summary>
        int Check(OrderRec o);
    }
}
