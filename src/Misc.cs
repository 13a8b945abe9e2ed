/*
 * Collects shared enums and small value types for rarity, item slots, sounds, projectiles, faces,
 * mount looks, note timing, material keys, music, zones and territory state.
 */
using UnityEngine;

namespace SelvaNex {
    /// <summary>
    /// Values run from Common at 0 to Divine at 6 in declaration order, so numeric comparisons
    /// follow this order.
    /// </summary>
    public enum Rarity : byte { Common, Rare, Epic, Legendary, Celestial, Mythic, Divine }
    /// <summary>
    /// None is 6, placed after Rune, while Armor aliases Chest at 2, so both names give the same
    /// value.
    /// </summary>
    public enum ItemType : byte { Weapon, Head, Chest, Legs, Back, Rune, None, Armor = Chest }
    /// <summary>
    /// No member has an explicit value, so inserting or reordering a name shifts the numbers of
    /// every later member, and any sound stored by number would then point to a different name.
    /// </summary>
    public enum Snd { Slash, HeavySwing, Hit, HeavyHit, WallSlam, Thunder, Explosion, Bolt, Dash, UltCharge, UltBoom, Vortex, Beep, Gong, Victory, Click, Shatter, Wind, Blink, Counter, Land, Zap, Pluck, Glug, Munch, Coin, Cheer, Splash, Creak, Shot, BowShot, Mine, Anvil, Loot, Rune, Heal, LevelUp, Enter, BladeHit, BladeHeavyHit, Poof, Portal, KatanaFinal, Whisper, Potion, WeaponSwap, TreeConfirm, TreeNode, JumpLand, Footstep, WaterStep, GrassStep, Sprint, WingOpen, SkyHammer, IceBig, Shrine, Cast, DarkMagic, Freeze, Fireball, Quack, Boing, Squeak, Bonk, Pop, Honk, Whistle, Slap, Tada, Bell,
        Drum, Explode, Fanfare, Defeat, MatchWin, Roar, Flame, Quest, Reroll, Ice, Woosh, LightningHit, BladeCrack, Punch, Impact, BladeHeavy, MatchLose, Katana, Knife, Strike, Slide, RoundWin, OtherUp, OtherDown, Gulp, BagCatch, Dart, FrostBlast, VortexBoom, Alarm, Chime, CoinLoss, Bomb, UbLeak, Skitter, RaceWin, RaceDone, Arm, Pickup, WeaponPickup, Ammo, Gem, Hook, Curse, Shield, BigExplosion, Swipe, Whip, Rewind, Bang, Thud, Boom, Lootable, Duck, Pigeon, Meow, Tab, Slam, Shoot, Crit, Break, Hammer, Sizzle, Build, UiClick, Nope, Chop, Dig, Harvest, Enchant, Forge, Ovation, Gain, Unequip, Equip }
    public enum ProjStyle { Orb, Fire, Ice, Arrow, Bullet, Cannon, Water, Poison, Holy, Shadow, Note, Chakram, Card, Glyph, Dart, Rocket, Chonk }
    /// <summary>
    /// Yeah aliases Happy, so both are 2 and cannot appear as separate switch cases.
    /// </summary>
    public enum FaceExpr { Neutral, Blink, Happy, Angry, Hurt, Surprised, Sad, Determined, KO, Yeah = Happy }
    /// <summary>
    /// Has both blaze and hasBlaze as separate flags; blazeCol is a plain color with no link to
    /// either flag in this type.
    /// </summary>
    public struct MountLook { public Color body, belly, points, mane, pat, muzzle; public CoatPattern pattern; public bool blaze, socks, dorsal; public bool hasBlaze; public Color blazeCol; }
    public struct KNote { public float t; public int lane; }
    /// <summary>
    /// Leather, Rim, Lava and Out alias Under 3, Glow 5, Hot 6 and Dark 1, so lookups keyed by
    /// value treat each pair as one key.
    /// </summary>
    public enum MK { Plate, Dark, Trim, Under, Cloth, Glow, Hot, Blade, Claw, Gold, Team, Leather = Under, Rim = Glow, Lava = Hot, Out = Dark }
    /// <summary>
    /// None is zero, so a default Music value is None.
    /// </summary>
    public enum Music { None, Menu, Arena, World, Boss, Tavern, Sky, Sea, Dungeon, Ice, Ruins, Desert, Forest, Swamp, Colossus, Meadow, Elf, Forgotten, BossDungeon, BossRaid, Alps, Aurivantus, Race, Party, Survival,
        Plains, MgCoins, Theme2, Battle, Ambient, Star, Ember, DungeonR, Megalith }
    /// <summary>
    /// Regular zones run from Hub at 0 to Void at 30; None and Unknown both take 255, the byte
    /// maximum, while a default Zone is Hub, not None.
    /// </summary>
    public enum Zone : byte { Hub, Meadow, Forest, Desert, Swamp, Ice, Ruins, Ocean, Volcano, Crystal, Jungle, Pirate, Sky, Forgotten,
        StartIsland, Safe, World, Home, City, Snow, Beach, Corrupt, MushroomNet, Glacier, Clouds, Deserto, Flor, Relampago, Lava, Jung, Void, None = 255, Unknown = 255 }
    /// <summary>
    /// Backed by a byte, and Livre is zero, so it is the default state.
    /// </summary>
    public enum TerritoryState : byte { Livre, EmContestacao, Dominado, Protected }
}
