namespace SelvaNex
{
    /// <summary>Painel aberto no mundo de sobrevivência (svPanel); Hub = nenhum.</summary>
    public enum SvPanel { Hub, Companions, Friends }
}
