namespace SelvaNex
{
    /// <summary>Tipo de passo da missão principal: falar com alguém, caçar, purificar um ponto
    /// de corrupção, conseguir um barco, chegar a uma ilha; End = jornada concluída.</summary>
    public enum MqKind { Talk, Kill, Purify, Boat, Island, End }
}
