namespace SelvaNex
{
    /// <summary>Missão da corrente antiga (Quests.List), que hoje só serve para migrar saves.</summary>
    public class QuestDef
    {
        public string title;
    }
}
