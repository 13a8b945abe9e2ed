namespace SelvaNex
{
    /// <summary>Um pedido de compra (purchases.json). status: "pendente" ao nascer, "criado" quando
    /// o provedor aceitou a cobrança, "pago", "cancelado" ou "erro".</summary>
    [System.Serializable]
    public class OrderRec
    {
        public string id;
        public string user;
        public string item;
        public int cents;
        public string currency = "BRL";
        public long created;
        public string provider;
        public string mode;          // "real" ou "teste"
        public string status = "pendente";
        public string providerId;
        public string checkoutUrl;
        public string pix;           // copia-e-cola do PIX
        public string error;
        public long paidAt;
    }
}
