namespace SelvaNex
{
    /// <summary>Sessão do site (token → conta), válida até until (UTC).</summary>
    public class WebSession
    {
        public string user;
        public System.DateTime until;
    }
}
