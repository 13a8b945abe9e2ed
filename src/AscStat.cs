namespace SelvaNex
{
    /// <summary>
    /// Atributos da ascensão. Os valores 0-15 indexam os totais de AscensionTree (float[16]),
    /// por isso ficam num enum próprio, na ordem em que aparecem em PStat.
    /// </summary>
    public enum AscStat : byte
    {
        Dmg, Hp, Taken, Cdr, Move, Crit, CritMult, Execute, UltGain,
        Lifesteal, Regen, Chain, Knock, SkillDmg, UltDmg, AtkSpd
    }
}
