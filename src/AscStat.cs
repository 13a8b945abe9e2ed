namespace SelvaNex
{
    /// <summary>
    /// Atributos da ascensão, na ordem de StatNodeName e StatIcon (AscensionTree). Os valores 0-15
    /// indexam os totais da ascensão (float[16]), por isso não são os de PStat.
    /// </summary>
    public enum AscStat : byte
    {
        Dmg, Hp, Crit, CritMult, AtkSpd, Cdr, Taken, Lifesteal,
        Move, Regen, Execute, UltGain, SkillDmg, UltDmg, Chain, Knock
    }
}
