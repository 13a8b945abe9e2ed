namespace SelvaNex
{
    // Itens de drop que abrem conteúdo (ids de material).
    public static class Drops
    {
        // entrada da Ruptura: o mesmo Fragmento Corrupto que TryOpenCorruption confere (mats[28])
        public const int CorruptedCrown = Materials.CorruptShard;
    }
}
