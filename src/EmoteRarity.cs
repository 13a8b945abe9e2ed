namespace SelvaNex
{
    /// <summary>Raridade de um emote, da mais comum à mais rara.</summary>
    public enum EmoteRarity { Comum, Raro, Epico, Lendario }
}
