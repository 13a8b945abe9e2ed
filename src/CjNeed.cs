namespace SelvaNex
{
    // Material que falta para a próxima etapa da jornada de ofício (somado por material).
    public struct CjNeed
    {
        public int mat;
        public int need;
    }
}
