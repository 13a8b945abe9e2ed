namespace SelvaNex
{
    /// <summary>Fase da missão principal em que a purificação de corrupção faz parte do tutorial
    /// (L2P a L5P: purificações dos níveis 2 a 5). None = fora dessas fases.</summary>
    public enum MainQuestPhase { None, L2P, L3P, L4P, L5P }
}
