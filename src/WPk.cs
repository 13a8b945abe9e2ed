namespace SelvaNex
{
    /// <summary>
    /// Códigos dos pacotes sociais do mundo. Os números batem com os do servidor
    /// (WorldProto.So*): o cliente pede e recebe com eles. As faixas (início..fim) mandam o
    /// pacote para o tratador certo. Os pacotes entre jogadores (amizade, grupo, família) vão
    /// embrulhados no Relay e usam os mesmos números que os bots (WorldBots).
    /// </summary>
    public enum WPk : byte
    {
        // servidor
        WhoList = WorldProto.SoWho,
        NotOnline = WorldProto.SoNotFound,
        GuildCreate = WorldProto.SoGuildCreate,
        GuildInfo = WorldProto.SoGuildData,
        GuildKicked = WorldProto.SoNoGuild,
        GuildInvite = WorldProto.SoGuildInvite,
        GuildRespond = WorldProto.SoGuildJoin,
        GuildLeave = WorldProto.SoGuildLeave,
        GuildChat = WorldProto.SoGuildChat,          // envio
        GuildMsg = WorldProto.SoGuildChat,           // recebimento
        GuildError = WorldProto.SoGuildError,
        KaraokeTop = WorldProto.SoKaraokeTop,
        MgtBuy = WorldProto.SoShopOrder,             // loja: 30..35
        MgtFeeReply = WorldProto.SoShopError,
        GmAnnounce = WorldProto.SoGmAnnounce,
        GmKeys = WorldProto.SoGmKeys,
        GxBarracks = WorldProto.SoGuildXp,           // extensões da guilda: 46..60
        GoCampfire = WorldProto.SoGuildNotice,
        GmOnlineAsk = WorldProto.SoGmOnline,
        CorruptMonth = WorldProto.SoCorruptScore,
        CorruptAll = WorldProto.SoCorruptTop,
        ArenaElim = WorldProto.SoArenaQueue,         // arena: 80..90
        ArenaSnap = WorldProto.SoArenaGm,
        CommDuel = WorldProto.SoCommList,            // comunidades: 100..113
        CommDiceRec = WorldProto.SoCommError,
        BuildState = WorldProto.SoBuildSub,          // ilhas e construções: 120..128
        RaidPassAsk = WorldProto.SoIslandPeekData,
        TerStart = WorldProto.SoTerrState,           // territórios: 130..137
        TerGrace = WorldProto.SoTerrTake,
        AvStoreGet = WorldProto.SoStoreData,
        AvStoreSet = WorldProto.SoStoreGive,
        InnStatus = WorldProto.SoSurvOpen,           // sobrevivência: 143..150
        LoreEntered = WorldProto.SoSurvInvite,

        // entre jogadores (Relay)
        FriendReq = 40,
        FriendYes = 41,
        Whisper = 42,
        PartyInvite = 43,
        PartyJoin = 44,
        PartyReply = 45,
        PartyState = 46,
        PartyLeave = 47,
        PartyDisband = 48,
        PartyXp = 49,
        PartyChat = 50,
        PartySupport = 51,
        FamStart = 52,                               // família: 52..59
        FamEnd = 59,
    }
}
