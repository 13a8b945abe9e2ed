namespace SelvaNex
{
    // Alvo do using static de WorldMode.Colosseum; nenhum membro dele está em uso.
    public static class Std
    {
    }
}
