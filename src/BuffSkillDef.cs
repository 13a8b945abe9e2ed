namespace SelvaNex
{
    /// <summary>Buff geral das teclas 1-4: nome, texto, recarga, duração e se alcança a party em volta.</summary>
    public class BuffSkillDef
    {
        public string name, desc;
        public float cd, dur;
        public bool party;
    }
}
