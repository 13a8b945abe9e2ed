namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        // Alvo do alias "Pose" de PartyMode.18; nenhum membro dele está em uso.
        public struct Pose
        {
        }
    }
}
