/*
 * Declares a byte-backed stat identifier list covering combat, gathering and rune stats, and a
 * byte-backed enum of node kinds.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public enum PStat : byte
    {
        Dmg, Hp, Taken, Cdr, Move, Crit, CritMult, Execute, UltGain,
        Lifesteal, Regen, Chain, DodgeCdr, Knock, WDmg, WCdr, WCrit,
        Ore, MineSpeed, Gem, SkillDmg, SkillCdr, UltDmg, BuffPow, BuffDur, AtkSpd, WAtkSpd,
        RunePower, RuneDust, RuneSteady, RuneSave, RuneXp,
        ChopSpeed, WoodExtra, WoodRare, WoodSave, Intel, Basic, HealPow
    }
    /// <summary>
    /// Origin aliases Start, and both are zero, so a default PNodeKind compares equal to either
    /// name.
    /// </summary>
    public enum PNodeKind : byte { Start, Minor, Notable, Keystone, Entry, Skill, Buff, Major, Mastery, Ascendancy, Origin = Start }
}
