namespace SelvaNex
{
    // Anel sagrado da Ilha do Lar (grau 1 = dourado).
    public class HomeRing
    {
        public int id;
        public int tier;
        public string name;
    }
}
