namespace SelvaNex
{
    // Abrigo de animais da Ilha do Lar (um curral): qual pasto e o ciclo de produção.
    public class AnimalHomeDef
    {
        public int pen;             // índice em HomeAnimals (0..7)
        public int produceSeconds;  // BuildCore.PenSecs
    }
}
