namespace SelvaNex
{
    // Zona do mundo vista como bioma de PvP (mesmos valores de Zone): Drazyg é a cidade central, zona segura.
    public enum Biome : byte { Drazyg = (byte)Zone.Hub }
}
