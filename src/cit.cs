namespace SelvaNex
{
    // Estado capturado das funções locais de WorldGen.ElfPoolAt (sorteio da lagoa élfica).
    public struct cit
    {
        public System.Random rng;
    }
}
