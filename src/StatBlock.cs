namespace SelvaNex
{
    /// <summary>
    /// Soma dos bônus dos nós de passiva que o personagem tem (PassiveTree.Compute): frações
    /// somadas aos atributos do lutador (0,1 = +10%), os ofícios (minério, madeira, runas) e,
    /// por habilidade da arma, o dano e a recarga extras. critMult 0 = sem nó de dano crítico.
    /// </summary>
    public class StatBlock
    {
        public float dmg, hp, taken, cdr, move, crit, critMult, execute, ultGain, lifesteal, regen, chain;
        public float dodgeCdr, knockResist, ultDmg, buffPow, buffDur, atkSpd, intel, basic, healPow;
        public float ore, mineSpeed, gem;
        public float runePower, runeDust, runeSteady, runeSave, runeXp;
        public float chopSpeed, woodExtra, woodRare, woodSave;
        public int unlockMask;                                   // bit n = habilidade n da arma liberada
        public readonly float[] skillDmg = new float[10];   // uma por habilidade da arma (o pool vai até 10)
        public readonly float[] skillCdr = new float[10];   // uma por habilidade da arma (o pool vai até 10)
    }
}
