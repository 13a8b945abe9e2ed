namespace SelvaNex
{
    /// <summary>Falhas de senha de um IP ou de uma conta (só na memória). Cada bloqueio dobra o
    /// anterior.</summary>
    public class FailRec
    {
        public int fails;
        public double last;          // SecNow da última falha
        public int lockouts;
        public double lockUntil;
        public double lockAt;        // SecNow do último bloqueio
    }
}
