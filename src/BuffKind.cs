namespace SelvaNex
{
    // Tipos de efeito temporário do mundo (comidas, altares, bênçãos).
    public enum BuffKind { Damage, Crit, Cooldown, Xp, Speed, Regen }
}
