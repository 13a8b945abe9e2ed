namespace SelvaNex
{
    /// <summary>Números de reino (WorldGen.realm). O mundo principal é o Drazyg; o 1 são as
    /// Terras de Valhar.</summary>
    public static class Realm
    {
        public const int Overworld = 0;
        public const int Drazyg = Overworld;
    }
}
