namespace SelvaNex
{
    /// <summary>Pacotes que o servidor manda, pelos nomes que o login e a rede usam.</summary>
    public static class P
    {
        public const byte LoginResult = WorldProto.LoginResult;
        public const byte Snapshot = WorldProto.Snapshot;
        public const byte PlayerJoined = WorldProto.AppOf;     // aparência de quem entrou
        public const byte ForceLogout = WorldProto.Notice;     // aviso antes de derrubar a sessão
        public const byte GmKeysResult = WorldProto.SoGmKeys;  // sub-tipo social
    }
}
