namespace SelvaNex
{
    /// <summary>Categorias do catálogo de decorações (índices de DecoType.cat).</summary>
    public static class DecoCat
    {
        public const int Structure = DecoDefs.CatStruct;
    }
}
