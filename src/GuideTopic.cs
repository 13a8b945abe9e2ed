namespace SelvaNex
{
    // Tópico do Manual do aventureiro: ícone, título e os parágrafos do texto.
    public class GuideTopic
    {
        public string icon;
        public string title;
        public string[] text;
    }
}
