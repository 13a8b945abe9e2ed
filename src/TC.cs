namespace SelvaNex
{
    /// <summary>Cores (hex) das árvores, flores e pisos de Lumenrael, na mesma paleta clara da cidade.</summary>
    public static class TC
    {
        public const string Trunk = "8e6a4a";       // tronco
        public const string PineNeedle = "2f6b38";  // agulhas do pinheiro
        public const string PineNeedle2 = "3f8a4a";
        public const string Fern = "5fae52";        // samambaia e hera
        public const string Yellow = "ffd23f";      // flores
        public const string Magenta = "ff6ad0";
        public const string DandUp = "fff6d8";      // dente-de-leão já em penugem
        public const string White = "ffffff";
        public const string BgCyan = "6fc6e6";      // água das fontes
        public const string BgDark = "4a6a80";      // ardósia do piso
        public const string PathLight = "dde2ec";   // pedra clara do caminho
    }
}
