using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Uma guilda como o servidor a guarda em guilds.json. Membros e cargos são chaves
    /// de personagem (conta|nome); o progresso (nível, roda, estandarte) fica em ext.</summary>
    [System.Serializable]
    public class GuildRec
    {
        public string name = "";
        public string tag = "";
        public int colA, colB;
        public int emblem;
        public string emblemData = "";
        public int emblemVer;
        public string leader = "";
        public long created;
        public List<string> members = new List<string>();
        public List<string> commanders = new List<string>();
        public List<string> vices = new List<string>();
        public List<string> officers = new List<string>();
        public int[] perms = GuildProgress.NewPerms();
        public bool permsInit;
        public List<GuildReqRec> requests = new List<GuildReqRec>();
        public GuildExtState ext = new GuildExtState();
    }
}
