using System.IO;

namespace SelvaNex
{
    public partial class WorldServer
    {
        /// <summary>Tipos das mensagens que o servidor manda por nome.</summary>
        static class P
        {
            public const byte LoginResult = WorldProto.LoginResult;
            public const byte Snapshot = WorldProto.Snapshot;
            public const byte PlayerJoined = WorldProto.AppOf;
            public const byte ForceLogout = WorldProto.Notice;      // aviso; a conexão cai logo depois
            public const byte GmKeysResult = WorldProto.SoGmKeys;
        }

        /// <summary>Uma guilda no quadro de guildas e na busca por nome (mesma ordem que o cliente lê).</summary>
        void GuildSummaryTo(BinaryWriter w, GuildRec g, string viewer)
        {
            int level = g.ext != null ? g.ext.level : 1;
            bool pending = false;
            if (viewer != null && g.requests != null)
                foreach (GuildReqRec q in g.requests) if (q.key == viewer) { pending = true; break; }
            w.Write(g.name ?? ""); w.Write(g.tag ?? "");
            w.Write((byte)g.emblem); w.Write(g.colA); w.Write(g.colB); w.Write(g.emblemVer);
            w.Write(g.emblemData ?? "");
            w.Write((short)level);
            w.Write((short)g.members.Count);
            w.Write((short)GuildProgress.Capacity(level));
            w.Write(NameOfKey(g.leader ?? ""));
            w.Write(pending);
        }

        /// <summary>Reenvia a guilda a um membro (pedidos de entrada novos aparecem no painel dele).</summary>
        void Conv(Client c)
        {
            if (c == null) return;
            string key = Key(c);
            GuildRec g = GuildOf(key);
            if (g != null) SendSocial(c, 11, w => WriteGuild(w, g, key));
        }

        /// <summary>O que vem depois da aparência na mensagem 6: GM e ADM.</summary>
        static void WriteShopExtras(BinaryWriter w, Client c)
        {
            w.Write(c.gm);
            w.Write(c.admin);
        }

        /// <summary>Nome mostrado no chat.</summary>
        static string PackNick(Client c) => c.name ?? "";
    }
}
