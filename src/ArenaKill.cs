namespace SelvaNex
{
    // Entrada do feed de abates da Arena.
    public class ArenaKill
    {
        public string killer;
        public string victim;
        public bool mine;
        public float at;
    }
}
