namespace SelvaNex
{
    // Cadeia de missões: passos em ordem e quem a entrega.
    public class ChLine
    {
        public string id;
        public string title;
        public string giver;
        public ChStep[] steps;
    }
}
