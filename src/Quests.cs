namespace SelvaNex
{
    /// <summary>A corrente antiga de missões do Raiko, na ordem em que era feita. Cada uma virou a
    /// missão de caça "raiko" + índice; a lista fica para migrar saves e para o quadro antigo.</summary>
    public static class Quests
    {
        public static readonly QuestDef[] List =
        {
            new QuestDef { title = "Gosma no Prado" },
            new QuestDef { title = "Javalis Furiosos" },
            new QuestDef { title = "Uivos na Floresta" },
            new QuestDef { title = "Acampamento Goblin" },
            new QuestDef { title = "Areias Vivas" },
            new QuestDef { title = "Esporos Malditos" },
            new QuestDef { title = "Fera das Neves" },
            new QuestDef { title = "Guardiões das Ruínas" },
            new QuestDef { title = "O Dragão do Trovão" },
        };
    }
}
