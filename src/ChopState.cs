namespace SelvaNex
{
    // Estado do corte de árvore em andamento (passado por ref ao teste de interrupção).
    public struct ChopState
    {
        public WorldMode owner;
        public int i;            // índice da árvore em gen.lumberTrees
        public bool cancel;      // F de novo cancela
        public float hp0;        // vida no começo: levar dano interrompe
        public int startFrame;
    }
}
