/*
 * Plain per-player data record with no behaviour; its fields are read and written directly.
 */
namespace SelvaNex
{
    public class NetPlayerInfo
    {
        public long id;
        public string name;
        public CharacterLook look;
        public int weapon;
        public int team;
        public bool aura, golden;          // efeitos visuais
    }
}
