namespace SelvaNex
{
    /// <summary>Subtipos da mensagem social (WorldProto.Social / SocialOf) que o servidor usa por nome.</summary>
    public enum Social : byte
    {
        ArenaStatus = 82, ArenaTop = 88, ArenaHist = 89,
        CommList = 100, CommError = 113,
        BuildOpen = 120, BuildInit = 121, BuildClose = 122, BuildOps = 123, BuildReject = 124,
        BuildVisit = 125, BuildSettings = 126, IslandPeek = 127, IslandPeekData = 128,
    }
}
