namespace SelvaNex
{
    /// <summary>Nome do personagem → chave da Ilha do Lar dele.</summary>
    [System.Serializable]
    public class IslandIndexRec
    {
        public string name;
        public string key;
    }
}
