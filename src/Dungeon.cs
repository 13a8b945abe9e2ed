namespace SelvaNex
{
    // Entrada direta nas raids (atalhos de depuração): 0 = Catacumbas de Morthak, 1 = Tumba de Gelo.
    public static class Dungeon
    {
        public const int RaidCatacombs = 0, RaidTumba = 1;

        /// <summary>Entra na raid; o modo grande ou mítico vira a dificuldade heroica.</summary>
        public static void Enter(bool big, int size, bool mythic, int raid = RaidCatacombs)
        {
            if (WorldMode.I == null) return;
            WorldMode.I.EnterRaidDirect(raid, mythic || big || size >= 2 ? 1 : 0);
        }
    }
}
