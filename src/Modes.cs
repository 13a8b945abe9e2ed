namespace SelvaNex
{
    /// <summary>Os mini-jogos pelo número com que ficam no MgRegistry (o mesmo Id de cada Minigame).</summary>
    public enum Modes { ArenaFfa, LightTiles, ArcaneBombs, Kart, ArcaneDuel, Brawl, ArmsRace, OreRush, GunDuel }
}
