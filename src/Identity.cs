/*
 * Declares shared identity and combat types: pet and kit kinds, the payload carried by one hit, a
 * match reward summary, match modes, and monster model, attack and special lists.
 */
using UnityEngine;

namespace SelvaNex
{
    public enum PetKind : byte { Bird, Cat, Dog, Capybara }
    /// <summary>
    /// HitInfo is a struct, so each copy has its own values, but attacker is a reference that still
    /// points to the same Fighter object.
    /// </summary>
    public struct HitInfo
    {
        public Fighter attacker; public float damage; public Vector3 knockback; public float launch, stun;
        public bool heavy, ultimate; public Color fxColor; public bool echo;
        public float fear, curse;
    }
    /// <summary>
    /// Old and new values travel together so a caller can compute gains; for example, oldLevel 3
    /// and newLevel 5 means two levels were gained.
    /// </summary>
    public struct MatchReward { public bool won; public int xp, oldLevel, newLevel, oldMastery, newMastery; }
    /// <summary>
    /// The last four names alias Online1v1 or Online2v2 and share their values, so a switch cannot
    /// list an alias and its target as separate cases, and ToString may return either name.
    /// </summary>
    public enum MatchMode { Duel1v1Bot, Duel1v1Local, Team2v2Bot, Team2v2Local, Online1v1, Online2v2, OnlineHost1v1 = Online1v1, OnlineHost2v2 = Online2v2, OnlineArena = Online1v1, TeamOnlineArena = Online2v2 }

    /// <summary>
    /// The 21 members are numbered 0 to 20, which fits the byte backing; Dash is the default value.
    /// </summary>
    public enum KitKind : byte { Dash, Nova, Fan, Rain, Beam, Wave, Leap, Spin, Field, Guard, Blink, Chain, Assassin, Heal, Pull, Barrage, Homing, Bomb, Roll, Boomerang, Turret }

    public enum MModel
    {
        Blob, Boar, Wolf, Goblin, Scorpion, Golem, Mushroom, Frog, Yeti, IceSpirit, Knight, Sentinel,
        Dragon, Skeleton, Dummy, Goro, Treant, Eye, Mimic, Cactus, Puff, Kraken, GhostShip, Orc,
        Undead, Bones, Corrupted, Dew, Spider, Worm, Plant, Crab, Imp, Shark, Angler, Jelly, Eel,
        CryptBones, CryptArcher, Ghoul, Rotter, Abomination, Wraith, Necromancer,
        ColAqua, ColBeast, ColBird, ColGolem, ColTitan,
        Turtle, FireElemental, Frostan, Icenus, FrostKing,
        FunShroom, FunToaster, FunBox, FunDuck, FunSock, FunIceCream, FunChair, FunChicken, FunCart, FunCloud,
        FunScarecrow, FunPot, FunGhost, FunLlama, FunCabbage, FunBrick, FunUmbrella, FunPineapple, FunCoxinha, FunPastel, FunCapybara, FunSaci, FunCooler, FunPopcorn, FunPigeon,
        FunBossPigeon, FunBossFridge, FunBossWasher, FunBossPlates
    }
    public enum MAttack { Bite, Slash, Smash, Spit }
    /// <summary>
    /// None is zero, so a default-initialised MSpecial reads as None.
    /// </summary>
    public enum MSpecial
    {
        None, Leap, Charge, Slam, Volley, SporeRing, Breath, Strikes,
        Blink, Burrow, Web, Explode, Mend, Summon, Reap, ClawFrenzy,
        IceHop, IceSlide, IcicleRain,
        TonguePull, ToxicTrail,
        Whirl, Shockline, TripleDash, SeekerOrbs,
        Roar, Howl,
        PoisonCloud, Guard,
        Beam, CorruptBolts, CurseCircle,
        SunFlare,
        GlassRain,
        SandVortex
    }
}
