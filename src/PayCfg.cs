namespace SelvaNex
{
    /// <summary>pagamentos.json na pasta de dados. Sem arquivo, ou sem credencial, a forma de
    /// pagamento fica desligada; modo "real" usa as contas de produção, qualquer outro o sandbox.</summary>
    [System.Serializable]
    public class PayCfg
    {
        public string modo = "teste";
        public bool loja_aberta;
        public string site = "";           // endereço do site (volta do checkout)
        public string api = "";            // endereço público desta API (avisos do banco)
        public string pagbank_token = "";
        public string stripe_secret = "";
        public string paypal_client = "";
        public string paypal_secret = "";
        public int preco_brl;              // centavos
        public int preco_usd;              // centavos

        public bool Real => modo == "real";
        public bool PagBank => !string.IsNullOrEmpty(pagbank_token);
        public bool Stripe => !string.IsNullOrEmpty(stripe_secret);
        public bool PayPal => !string.IsNullOrEmpty(paypal_client) && !string.IsNullOrEmpty(paypal_secret);
    }
}
