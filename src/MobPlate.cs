namespace SelvaNex
{
    /// <summary>Placa de nome/vida de um monstro na tela. As placas são ordenadas por key
    /// (a distância até a câmera): as mais longe primeiro, as perto por cima.</summary>
    public class MobPlate
    {
        public float key;
    }
}
