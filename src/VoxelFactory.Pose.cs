namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        // Alvo do alias "Pose" de PartyMode.OnlineLobby; nenhum membro dele está em uso.
        public struct Pose
        {
        }
    }
}
