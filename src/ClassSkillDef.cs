namespace SelvaNex
{
    /// <summary>
    /// Habilidade manual de uma classe (teclas 1-4): buff com pacotes, invocação (summon/sub),
    /// melodia (perform/sub) ou assinatura especial (special/val). style é a cor no HUD.
    /// </summary>
    public class ClassSkillDef
    {
        public string name, desc;
        public float cd, dur, val;
        public ClassFx[] fx = new ClassFx[0];
        public int style, special, sub;
        public bool summon, perform;

        /// <summary>Buff de canal: nem invocação nem melodia.</summary>
        public bool Buff => !summon && !perform;

        /// <summary>Algum pacote vai para a party.</summary>
        public bool Party
        {
            get
            {
                foreach (ClassFx f in fx) if (f != null && f.party) return true;
                return false;
            }
        }
    }
}
