namespace SelvaNex
{
    // Textos e medidas de painel usados com using static (editor do brasão em WorldMode.GuildsLevel).
    public static class HeroStatsUI
    {
        // ferramentas do editor, na ordem de edTool: 0 pintar, 1 apagar, 2 balde, 3 conta-gotas
        public static readonly string[] EdTools = { "Lápis", "Borracha", "Balde", "Conta-gotas" };
        public static readonly string[] EdChNames = { "R", "G", "B" };
        // tamanhos da prévia do brasão, em pixels de tela
        public static readonly float[] EdPreviewSizes = { 24f, 48f, 72f };
    }
}
