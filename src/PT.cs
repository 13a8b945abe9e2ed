namespace SelvaNex
{
    /// <summary>Tipos de bloco do lote que o cultivo usa por nome.</summary>
    public enum PT { TilledDirt = BlockDefs.Farmland }
}
