namespace SelvaNex
{
    /// <summary>NPC contratado num território até until (segundos Unix).</summary>
    [System.Serializable]
    public class TerrNpcRec
    {
        public int type;
        public long until;
        public string by;
    }
}
