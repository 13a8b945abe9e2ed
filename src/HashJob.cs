using System;

namespace SelvaNex
{
    /// <summary>Conta da senha feita fora da thread principal. create: gera o hash novo em result;
    /// senão confere pass contra stored/salt e, se for formato antigo, devolve em result o hash novo.
    /// done é chamado na thread principal.</summary>
    public class HashJob
    {
        public bool create;
        public string pass;
        public string stored;
        public string salt;
        public Action<HashJob> done;
        public bool ok;
        public string result;
        public string error;
    }
}
