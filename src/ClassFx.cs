namespace SelvaNex
{
    /// <summary>Um pacote de buff de uma habilidade de classe: o atributo, o valor e se vai para a party em volta.</summary>
    public class ClassFx
    {
        public Fighter.BuffStat stat;
        public float v;
        public bool party;

        public ClassFx(Fighter.BuffStat stat, float v, bool party = false)
        {
            this.stat = stat; this.v = v; this.party = party;
        }
    }
}
