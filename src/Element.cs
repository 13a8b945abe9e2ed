namespace SelvaNex
{
    /// <summary>
    /// Elemento das runas e das armas. Fogo a Vento (1-7) são os das runas; Terra e Vida vêm de
    /// bônus de conjunto. O número fica gravado no item: não reordene.
    /// </summary>
    public enum Element : byte { None, Fire, Ice, Thunder, Poison, Holy, Shadow, Wind, Earth, Life }
}
