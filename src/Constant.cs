namespace SelvaNex
{
    /// <summary>Cores (hex) partilhadas pelas decorações de jardim.</summary>
    public static class Constant
    {
        public const string ColSoil = "5a3a24";      // terra, tronco
        public const string ColVetrol = "9a4e34";    // vaso de barro escuro
        public const string ColMad = "ffd23f";       // miolo da flor
        public const string ColSkill = "5fae52";     // folha verde
        public const string ColMadball = "8ad06a";   // folha clara
        public const string ColL2 = "9a948a";        // pedra clara
        public const string ColL3 = "fff2a8";        // núcleo brilhante
        public const string ColAcid = "8aff5a";      // verde ácido
        public const string ColCrown = "ffd34d";     // ouro
    }
}
