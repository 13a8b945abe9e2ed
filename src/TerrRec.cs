using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Estado de um território (territorios.json): dono, disputa em curso e NPCs.</summary>
    [System.Serializable]
    public class TerrRec
    {
        public int id;
        public string owner = "";
        public long since;           // segundos Unix da conquista
        public bool contest;
        public long end;             // fim da disputa (segundos Unix)
        public List<TerrGuildRec> g = new List<TerrGuildRec>();
        public List<TerrNpcRec> npcs = new List<TerrNpcRec>();
        public int crates;
        public long crateAt;
    }
}
