/*
 * Names the biome ids and maps each id to a display name and a hex colour through arrays indexed
 * by that id, while Cold and Hot group ids by climate.
 */
using UnityEngine;
namespace SelvaNex {
public static class SvBiome {
    public const byte Ocean=0,Beach=1,Meadow=2,Forest=3,Taiga=4,Desert=5,Mesa=6,Swamp=7,Jungle=8,Mountain=9,Peaks=10,Corrupt=11,River=12,Lake=13;
    public const int Count=14;
    public static readonly string[] Names={"Oceano","Praia","Prado Florido","Floresta","Taiga Nevada","Deserto","Planalto Rubro","Pântano","Selva","Montanhas","Picos Gelados","Terras Corrompidas","Rio","Lago"};
    /// <summary>
    /// Same RRGGBB hex form that SvB parses; River and Lake share one colour, and both arrays hold
    /// Count entries.
    /// </summary>
    public static readonly string[] Cols={"2a5a9a","e8d6a0","9ad855","4f9a45","dfe8f0","e8c87a","c8683a","5f7f3a","2f9a32","8c8882","f4f8ff","8a3ac8","4a8ad8","4a8ad8"};
    public static bool Cold(int b){return b==Taiga||b==Peaks;}
    public static bool Hot(int b){return b==Desert||b==Mesa;}
}
}
