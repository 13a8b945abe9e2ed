using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Mecanismo único de salas online (Relay + Lobby do Unity Gaming Services),
    /// reaproveitado por todos os jogos do pacote. Cada jogo escolhe uma <b>tag</b>
    /// (o prefixo do nome da sessão) pra isolar suas salas das dos outros jogos.
    ///
    /// O <b>nome</b> da sessão é tudo que o jogo precisa pra montar a lista antes de
    /// entrar na sala: <c>"TAG|lock1|campo1|campo2|..."</c>. O ID gerado pelo
    /// Multiplayer Services vem junto na lista (<see cref="Room.id"/>).
    /// </summary>
    public static class RoomService
    {
        /// <summary>Serviços de rede no ar?</summary>
        public static bool Ready => UnityServices.State == ServicesInitializationState.Initialized &&
            AuthenticationService.Instance.IsSignedIn;

        /// <summary>Garante os serviços do Unity. Barato — chame sempre que precisar.</summary>
        public static async Task EnsureServices()
        {
            // Returns at once when services are up and signed in, so callers can invoke this
            // before every lobby operation without paying for a second init or sign-in.
            if (Ready) return;
            if (UnityServices.State != ServicesInitializationState.Initialized)
            {
                var o = new InitializationOptions();
                // A random profile per process gives each running instance its own anonymous
                // identity, so two copies on one machine do not sign in as the same player.
                o.SetProfile("p" + UnityEngine.Random.Range(0, 99999999).ToString());
                await UnityServices.InitializeAsync(o);
            }
            // Checked separately from initialization: services may already be initialized by other
            // code while still signed out.
            if (!AuthenticationService.Instance.IsSignedIn)
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        /// <summary>O NetworkManager do jogo (com transporte UTP). Cria um se não houver.</summary>
        public static NetworkManager EnsureManager()
        {
            // Any existing manager is reused as is, so the transport and config settings below
            // apply only to a manager created here.
            if (NetworkManager.Singleton != null) return NetworkManager.Singleton;
            var go = new GameObject("NetworkManager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            var t = go.AddComponent<UnityTransport>();
            // Raised payload limit lets one world chunk travel as a single message; messages
            // larger than this still fail to send.
            t.MaxPayloadSize = 256000;   // chunks de mundo vão num pacote só
            var nm = go.AddComponent<NetworkManager>();
            // Guards against a new component arriving without a config before the transport is
            // assigned.
            if (nm.NetworkConfig == null) nm.NetworkConfig = new NetworkConfig();
            nm.NetworkConfig.NetworkTransport = t;
            // Scene management is off, so each game loads its own scenes; the network does not
            // sync them.
            nm.NetworkConfig.EnableSceneManagement = false;
            nm.NetworkConfig.ConnectionApproval = false;
            return nm;
        }

        /// <summary>Nome seguro pra embutir no nome da sessão (sem '|' , sem quebra de linha).</summary>
        public static string Clean(string s, int max)
        {
            // Pipes become '/' because '|' separates fields in the session name; a stray one would
            // shift every field after it when the list is parsed.
            s = (s ?? "").Replace('|', '/').Replace('\n', ' ').Trim();
            return s.Length <= max ? s : s.Substring(0, max);
        }

        /// <summary>Monta o nome de uma sala: <c>TAG|cadeado|campo1|campo2...</c></summary>
        public static string BuildName(string tag, bool locked, params string[] fields)
        {
            // Field 0 after the tag is always the lock flag, "1" or "0"; Query reads it from this
            // position.
            string n = tag + "|" + (locked ? "1" : "0");
            if (fields != null)
                foreach (var f in fields) n += "|" + Clean(f, 32);
            return n;
        }

        // ----------------- host / entrar -----------------

        public static Task<IHostSession> Create(string sessionName, int maxPlayers)
        {
            var opts = new SessionOptions
            {
                MaxPlayers = maxPlayers,
                IsPrivate = false,        // pública: aparece na lista
                Name = sessionName
            }.WithRelayNetwork();
            // The relay allocation is made as part of session creation, so the host needs no
            // separate join code setup.
            return MultiplayerService.Instance.CreateSessionAsync(opts);
        }

        /// <summary>Entra por ID (vindo da lista) ou por código de 6 dígitos.</summary>
        public static Task<ISession> Join(string sessionId, string code)
        {
            // The ID takes precedence; the code is used only when no ID is given.
            if (!string.IsNullOrEmpty(sessionId)) return MultiplayerService.Instance.JoinSessionByIdAsync(sessionId);
            // Codes are trimmed and upper-cased so a code typed in lower case or with spaces still
            // matches.
            return MultiplayerService.Instance.JoinSessionByCodeAsync((code ?? "").Trim().ToUpperInvariant());
        }

        // ----------------- lista de salas -----------------

        public class Room
        {
            public string id;
            public string[] fields;   // tudo que veio depois do cadeado
            public bool locked;
            public int players, max;
            /// <summary>
            /// Out-of-range or missing fields come back as "" instead of throwing, so older rooms
            /// with fewer fields still show in the list.
            /// </summary>
            public string Field(int i) => fields != null && i >= 0 && i < fields.Length ? fields[i] : "";
        }

        /// <summary>Lista as salas desta tag. Cada jogo lê <c>fields</c> do jeito dele.</summary>
        public static async Task<List<Room>> Query(string tag, int minFields)
        {
            await EnsureServices();
            var list = new List<Room>();
            // All public sessions come back unfiltered; the tag is filtered client-side below.
            var r = await MultiplayerService.Instance.QuerySessionsAsync(new QuerySessionsOptions());
            if (r == null || r.Sessions == null) return list;
            foreach (var s in r.Sessions)
            {
                var n = s.Name;
                // The "|" after the tag stops a tag that is a prefix of another (e.g. "AB" and
                // "ABC") from matching that game's rooms.
                if (string.IsNullOrEmpty(n) || !n.StartsWith(tag + "|")) continue;   // outro jogo
                var p = n.Split('|');
                // Need the tag, the lock flag and at least minFields entries; rooms with fewer are
                // skipped instead of failing later.
                if (p.Length < 2 + minFields) continue;
                var fs = new string[p.Length - 2];
                Array.Copy(p, 2, fs, 0, fs.Length);
                list.Add(new Room
                {
                    id = s.Id, fields = fs, locked = p[1] == "1",
                    max = s.MaxPlayers, players = Mathf.Clamp(s.MaxPlayers - s.AvailableSlots, 0, s.MaxPlayers)
                });
            }
            return list;
        }

        /// <summary>Sai de uma sala a que o próprio jogador entrou (host excluída, cliente sai).</summary>
        public static async void Leave(ISession s, bool host, string logTag)
        {
            if (s == null) return;
            try
            {
                // The host deletes the session so it disappears from the list for everyone; a
                // client only removes itself.
                if (host && s is IHostSession hs) await hs.DeleteAsync();
                else await s.LeaveAsync();
            }
            catch (Exception e) { Debug.LogWarning(logTag + " sair da sala: " + e.Message); }
        }

        // ----------------- mensagens nomeadas (RPC manual) -----------------

        public static byte[] Build(Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            {
                // Flush before ToArray so nothing the writer still buffers is lost.
                using (var w = new BinaryWriter(ms)) { write(w); w.Flush(); return ms.ToArray(); }
            }
        }

        /// <summary>Manda um <c>byte[]</c> por mensagem nomeada. <c>to = NetworkManager.ServerClientId</c> pro servidor.</summary>
        public static void Send(NetworkManager nm, string msg, ulong to, byte[] data, NetworkDelivery delivery)
        {
            // Silently drops the message when not connected instead of throwing, so callers may
            // send during shutdown.
            if (nm == null || !nm.IsListening || nm.CustomMessagingManager == null || data == null) return;
            // Initial size covers the array plus its length prefix; it can grow up to data.Length
            // + 64.
            using (var fbw = new FastBufferWriter(data.Length + 16, Allocator.Temp, data.Length + 64))
            {
                // WriteValueSafe on an array writes a length prefix first; Read relies on that
                // prefix to rebuild the array.
                fbw.WriteValueSafe(data);
                nm.CustomMessagingManager.SendNamedMessage(msg, to, fbw, delivery);
            }
        }

        /// <summary>Lê um <c>byte[]</c> de uma mensagem nomeada (o oposto de <see cref="Send"/>).</summary>
        public static byte[] Read(FastBufferReader reader)
        {
            // Must match Send's format exactly: one length-prefixed byte array per message.
            reader.ReadValueSafe(out byte[] data);
            return data;
        }

        /// <summary>Prefixo comum das mensagens nomeadas; cada jogo já põe o seu ("run.", "kar."...).</summary>
        public const string Prefix = "";
    }
}
