namespace SelvaNex
{
    /// <summary>Dano em estandartes por atacante, numa janela de 1 s (só na memória).</summary>
    public class TerrHitLimit
    {
        public double windowAt = double.MinValue;
        public float dmg;
    }
}
