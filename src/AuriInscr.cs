namespace SelvaNex
{
    // Glifo de face de obelisco, guardado para a malha única das inscrições.
    public class AuriInscr
    {
        public int id;
        public int axis;
        public float plane;
        public float u;
        public float v;
        public float cell;
    }
}
