namespace SelvaNex
{
    // Alvo do using static de WorldMode.GuildsLevel; nenhum membro dele está em uso.
    public static class WorldHud
    {
    }
}
