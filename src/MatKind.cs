namespace SelvaNex
{
    /// <summary>Blocos do terreno da Ilha do Lar (ids de BlockDefs). Flower é o topo do tema 2 (neve);
    /// Clover o do tema 3 (outono).</summary>
    public enum MatKind
    {
        Grass = BlockDefs.Grass, Soil = BlockDefs.Dirt, Stone = BlockDefs.Stone, Sand = BlockDefs.Sand,
        Bedrock = BlockDefs.Bedrock, Flower = BlockDefs.Snow, Clover = BlockDefs.AutumnGrass
    }
}
