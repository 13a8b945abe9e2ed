namespace SelvaNex
{
    // Conjunto demoníaco por time (0 e 1); só os dois times de PvP têm um.
    public static class DemonSet
    {
        public const int Teams = 2;
        public static bool Owns(int team) => team >= 0 && team < Teams;
    }
}
