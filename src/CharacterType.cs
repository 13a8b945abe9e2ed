namespace SelvaNex
{
    // As cinco classes de combate, na ordem de Jobs.Names a partir do 1 (Guerreiro ... Arqueiro).
    public enum CharacterType { Warrior, Mage, Disciple, Rogue, Archer }
}
