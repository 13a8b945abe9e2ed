namespace SelvaNex
{
    /// <summary>Limites de mensagens de um cliente logado: um total, um de bytes e um por tipo.
    /// strikes sobe a cada recusa e cai com o tempo; muitas seguidas derrubam a conexão.</summary>
    public class PacketLimits
    {
        public readonly TokenBucket all = new TokenBucket(400, 150);
        public readonly TokenBucket bytes = new TokenBucket(8 * 1024 * 1024, 1024 * 1024);
        public readonly TokenBucket broadcast = new TokenBucket(120, 40);
        public readonly TokenBucket relay = new TokenBucket(200, 60);
        public readonly TokenBucket chat = new TokenBucket(8, 1);
        public readonly TokenBucket app = new TokenBucket(10, 1);
        public readonly TokenBucket claims = new TokenBucket(20, 2);
        public readonly TokenBucket save = new TokenBucket(10, 0.5);
        public readonly TokenBucket del = new TokenBucket(4, 0.1);
        public readonly TokenBucket toName = new TokenBucket(30, 5);
        public readonly TokenBucket karaoke = new TokenBucket(5, 0.5);
        public readonly TokenBucket corrupt = new TokenBucket(5, 0.5);
        public readonly TokenBucket war = new TokenBucket(20, 2);
        public readonly TokenBucket socialWrite = new TokenBucket(30, 3);
        public readonly TokenBucket build = new TokenBucket(60, 20);
        public readonly TokenBucket social = new TokenBucket(80, 20);
        public double strikes;
        public double strikeAt;
    }
}
