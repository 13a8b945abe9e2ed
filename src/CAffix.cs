namespace SelvaNex
{
    // Afixos do chefe corrupto (o índice também indexa CAffixNames/CAffixColors/corruptAffixT).
    public enum CAffix : byte { VoidPulse, Summoner, FireTrail, CrystalShield, ShardRain, UnstableRift }
}
