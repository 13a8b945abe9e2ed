namespace SelvaNex
{
    // Alvo do using static de WorldMode.42; nenhum membro dele está em uso.
    public static class Std
    {
    }
}
