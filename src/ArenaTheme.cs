namespace SelvaNex
{
    /// <summary>Temas de arena com paleta própria nos mini-jogos (números de MgArena).</summary>
    public enum ArenaTheme { Brasil = MgArena.ThemeSky }
}
