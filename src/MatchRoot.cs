namespace SelvaNex
{
    /// <summary>
    /// Base comum de uma partida de mini-jogo: os tipos de evento do próprio MgRunner (abaixo de 64;
    /// de 64 para cima são do mini-jogo, no Minigame.Apply).
    /// </summary>
    public static class MatchRoot
    {
        public static class E
        {
            public const int Phase = 1, Spawn = 2, Down = 3, Out = 4, Score = 5, Hit = 6, Weapon = 7, Swing = 8,
                             Shot = 9, ProjEnd = 10, Pickup = 11, Respawn = 12, Over = 13, Lives = 16, Burst = 17,
                             Sudden = 18, Take = 20, Stun = 22, First = 64;
        }
    }
}
