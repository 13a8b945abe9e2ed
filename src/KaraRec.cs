namespace SelvaNex
{
    /// <summary>Melhor nota de karaokê de um personagem.</summary>
    [System.Serializable]
    public class KaraRec
    {
        public string key;
        public string name;
        public int score;
        public int song;
        public int diff;
        public long when;
    }
}
