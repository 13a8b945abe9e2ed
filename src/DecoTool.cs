namespace SelvaNex
{
    /// <summary>Ferramenta que quebra a decoração (ids de BuildTools).</summary>
    public static class DecoTool
    {
        public const int Axe = BuildTools.Axe, Shovel = BuildTools.Shovel;
    }
}
