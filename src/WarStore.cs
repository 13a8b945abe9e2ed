namespace SelvaNex
{
    /// <summary>war.json: guerra de facções (dono de cada um dos 7 territórios, pontos e abates
    /// de cada facção, temporada).</summary>
    [System.Serializable]
    public class WarStore
    {
        public int season = 1;
        public long seasonStart;
        public int[] owners = new int[7];
        public int[] points = new int[3];
        public int[] kills = new int[3];
        public int[] lastWinner = new int[0];
    }
}
