namespace SelvaNex
{
    // Missão secundária da Patrulheira Bram.
    public class BramQuest
    {
        public string title;
        public string intro;
        public int xp;
        public int gold;
    }
}
