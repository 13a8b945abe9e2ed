namespace SelvaNex
{
    // Estado capturado das funções locais de WorldGen.ElfPoolAt (sorteio da lagoa élfica).
    public struct ElfPoolCapture
    {
        public System.Random rng;
    }
}
