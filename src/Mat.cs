namespace SelvaNex
{
    /// <summary>Materiais (Save.mats) que o código pede por nome.</summary>
    public enum Mat { CorruptShard = Materials.CorruptShard }
}
