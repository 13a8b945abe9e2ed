namespace SelvaNex
{
    /// <summary>Dica do guia do mini-jogo: um ícone (número do desenho) e o texto.</summary>
    public class MgTip
    {
        public int icon;
        public string text;

        public MgTip(int icon, string text) { this.icon = icon; this.text = text ?? ""; }
    }
}
