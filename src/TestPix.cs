namespace SelvaNex
{
    /// <summary>Provedor de teste: nenhum banco por trás. A cobrança existe só no papel e nunca
    /// é paga, então nada pago é liberado por aqui.</summary>
    public class TestPix : IPixProvider
    {
        public string Name => "teste";
        public bool Test => true;

        public bool Create(OrderRec o, out string pix, out string providerId, out string err)
        {
            err = null;
            providerId = "teste-" + o.id;
            pix = "PIX DE TESTE (sem valor) " + o.id;
            return true;
        }

        public int Check(OrderRec o) => 0;
    }
}
