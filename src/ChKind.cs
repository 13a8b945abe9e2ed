namespace SelvaNex
{
    // Tipo de passo de uma cadeia de missões (ChStep).
    public enum ChKind { Talk, Kill, Purify, PurifySet, Dungeon, DungeonSet, Raid, End }
}
