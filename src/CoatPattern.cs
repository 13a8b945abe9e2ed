namespace SelvaNex
{
    /// <summary>Padrão da pelagem (MountCoats.PatternTex); o valor é o índice do cache de texturas.</summary>
    public enum CoatPattern { Plain, Dapple, Pinto, Spots, Rosette, Scales, Hair }
}
