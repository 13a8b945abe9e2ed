/*
 * Gives shorter aliases for WorldGen's service-spot kind constants, so either name matches the
 * same ElfSpot.kind value.
 */
namespace SelvaNex
{
    // Tipos de ponto de serviço de Lumenrael (ElfSpot.kind); os mesmos valores de WorldGen.ElfSpot*.
    public static class ElfSvc
    {
        public const int Stylist = WorldGen.ElfSpotStylist;
        public const int Smith = WorldGen.ElfSpotSmith;
        public const int Runes = WorldGen.ElfSpotRuneMaster;
        /// <summary>
        /// Some aliases differ from their source names: Archivist is the store keeper and Crystal
        /// the rune orb.
        /// </summary>
        public const int Archivist = WorldGen.ElfSpotStoreKeeper;
        public const int Anvil = WorldGen.ElfSpotAnvil;
        public const int RuneTable = WorldGen.ElfSpotRuneTable;
        public const int Mirror = WorldGen.ElfSpotMirror;
        public const int Chest = WorldGen.ElfSpotStoreChest;
        public const int Light = WorldGen.ElfSpotSvcLight;
        public const int Crystal = WorldGen.ElfSpotRuneOrb;
    }
}
