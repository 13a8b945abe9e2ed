using System;
using System.Collections.Generic;
using System.Threading;

namespace SelvaNex
{
    /// <summary>Um pedido da API do site: a thread do HttpListener o põe na fila, a thread
    /// principal o responde (status/body) e sinaliza done. work, se houver, roda depois na thread
    /// do HTTP (chamadas lentas, como o banco) e dá o corpo da resposta.</summary>
    public class ApiJob
    {
        public string path;
        public string ip;
        public string raw;
        public Dictionary<string, string> form;
        public Dictionary<string, string> headers;
        public int status = 200;
        public string body;
        public Func<string> work;
        public readonly ManualResetEvent done = new ManualResetEvent(false);
    }
}
