namespace SelvaNex
{
    // Aviso de nível novo num ofício (t0 < 0 = ainda não apareceu).
    public struct CraftToastItem
    {
        public string name;
        public int level;
        public float t0;
    }
}
