namespace SelvaNex
{
    // Estilos de Gui.MenuButton usados nos convites: ação principal (dourado) e secundária (vidro).
    public static class LBtn
    {
        public const int Secondary = 0;
        public const int Primary = 4;
    }
}
