namespace SelvaNex
{
    // De onde vem a experiência da guilda. Member (exp ganha por um membro) é somada em lote
    // como a de abate; Dungeon, Raid e Boss pedem a exp de atividade ao servidor.
    public enum GuildXpSource { Kill, Dungeon, Raid, Boss, Member = Kill }
}
