namespace SelvaNex
{
    /// <summary>Recompensa de um nível do Passe de Temporada.
    /// kind: 0 título, 1 estilo de nome, 2 peça de conjunto (id = conjunto * 4 + peça), 3 emote.</summary>
    public struct PassReward
    {
        public int kind, id;
        public bool premium;
    }
}
