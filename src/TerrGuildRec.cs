namespace SelvaNex
{
    /// <summary>Uma guilda na disputa de um território: pontos, abates e o estandarte.</summary>
    [System.Serializable]
    public class TerrGuildRec
    {
        public string name;
        public float pts;
        public int kills;
        public bool up;              // estandarte fincado
        public float hp;
        public float x, y, z;
        public long downUntil;       // segundos Unix; derrubado até aqui
        public long plantedAt;       // 0 = nunca fincou
    }
}
