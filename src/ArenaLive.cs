namespace SelvaNex
{
    /// <summary>Partida rodando no servidor; rated marca que o ranking já foi apurado.</summary>
    public class ArenaLive
    {
        public ArenaCore core;
        public double nextSync;
        public bool rated;
    }
}
