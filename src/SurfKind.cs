namespace SelvaNex
{
    /// <summary>Tipos de piso da corrida (Surf.kind): gelo, rampa escorregadia e esteira.</summary>
    public static class SurfKind
    {
        public const byte None = 0, Ice = 1, Slide = 2, Belt = 3;
    }
}
