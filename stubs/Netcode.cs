// Stand-in for Unity.Netcode (Unity can't be had here): a small working NetworkManager inside ONE process.
// A manager becomes host when a relay session is created (ServicesMultiplayer.cs) and client of that host when a
// session is joined: the session record keeps the host's manager, which is how two managers find each other.
// Everything crosses the "wire" through each manager's inbox, drained in its Update (in order, ahead of the game's
// Updates, as the real network runs early in the frame), so no callback or handler runs inside the sender's call.
// A host is server and client at once (id 0, messages to itself are delivered); remote clients get ids 1, 2, ...
// Shutdown raises the disconnect callbacks locally at once.
using System;
using System.Collections.Generic;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkDelivery
    {
        Unreliable,
        UnreliableSequenced,
        ReliableSequenced,
        ReliableFragmentedSequenced,
    }

    public class NetworkConfig
    {
        public UnityTransport NetworkTransport;
        public bool EnableSceneManagement = true;
        public bool ConnectionApproval;
    }

    public class NetworkObject : MonoBehaviour
    {
    }

    [DefaultExecutionOrder(-10000)]
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig { get; set; } = new NetworkConfig();
        public CustomMessagingManager CustomMessagingManager { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public IReadOnlyList<ulong> ConnectedClientsIds => ids;

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        readonly List<ulong> ids = new List<ulong>();                                   // server: connected ids, host's 0 first
        readonly Dictionary<ulong, NetworkManager> remotes = new Dictionary<ulong, NetworkManager>();
        NetworkManager server;                                                         // client: the host it talks to
        ulong nextClientId;
        List<Action> inbox = new List<Action>();
        internal int Generation { get; private set; }                                  // bumps on every start and shutdown

        // Makes this manager the one NetworkManager.Singleton names (a driver running two managers in one process
        // switches with it before creating or joining a session).
        public void SetSingleton() => Singleton = this;

        void Awake()
        {
            if (Singleton == null) Singleton = this;
        }

        void Update()
        {
            if (inbox.Count == 0) return;
            var batch = inbox;
            inbox = new List<Action>();
            foreach (var a in batch) a();
        }

        void OnDestroy()
        {
            Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        // Queues work for this manager's next Update; dropped if the manager is restarted or shut down meanwhile.
        void Post(Action a)
        {
            int gen = Generation;
            inbox.Add(() =>
            {
                if (gen != Generation) return;
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            });
        }

        void Raise(Action<ulong> callback, ulong id)
        {
            try { callback?.Invoke(id); }
            catch (Exception e) { Debug.LogException(e); }
        }

        void Begin()
        {
            Generation++;
            inbox.Clear();
            ids.Clear();
            remotes.Clear();
            server = null;
            IsListening = true;
            IsServer = false;
            IsConnectedClient = false;
            LocalClientId = 0;
            CustomMessagingManager = new CustomMessagingManager(this);
        }

        void End()
        {
            Generation++;
            inbox.Clear();
            ids.Clear();
            remotes.Clear();
            server = null;
            IsListening = false;
            IsServer = false;
            IsConnectedClient = false;
            CustomMessagingManager = null;
        }

        internal bool StartHost()
        {
            if (IsListening) return false;
            Begin();
            IsServer = true;
            IsConnectedClient = true;
            ids.Add(ServerClientId);
            nextClientId = 1;
            Post(() => Raise(OnClientConnectedCallback, ServerClientId));
            return true;
        }

        internal bool StartClient(NetworkManager host)
        {
            if (IsListening) return false;
            Begin();
            server = host;
            int gen = Generation;
            if (host == null || !host.IsListening || !host.IsServer) Post(Dropped);
            else host.Post(() => host.Accept(this, gen));
            return true;
        }

        void Accept(NetworkManager client, int clientGen)
        {
            if (client.Generation != clientGen) return;
            ulong id = nextClientId++;
            ids.Add(id);
            remotes[id] = client;
            client.Post(() => client.Connected(id));
            Raise(OnClientConnectedCallback, id);
        }

        void Connected(ulong id)
        {
            LocalClientId = id;
            IsConnectedClient = true;
            Raise(OnClientConnectedCallback, id);
        }

        // The server let this client go (or could not be reached): the client is shut down and told with its own id.
        void Dropped()
        {
            ulong id = LocalClientId;
            End();
            Raise(OnClientDisconnectCallback, id);
        }

        void ClientLeft(NetworkManager client)
        {
            ulong id = 0;
            bool found = false;
            foreach (var kv in remotes) if (ReferenceEquals(kv.Value, client)) { id = kv.Key; found = true; break; }
            if (!found) return;
            remotes.Remove(id);
            ids.Remove(id);
            Raise(OnClientDisconnectCallback, id);
        }

        public void DisconnectClient(ulong clientId)
        {
            if (!IsServer) throw new InvalidOperationException("Only the server can disconnect clients.");
            if (clientId == ServerClientId) throw new InvalidOperationException("The host's own client cannot be disconnected.");
            if (!remotes.TryGetValue(clientId, out var c)) return;
            remotes.Remove(clientId);
            ids.Remove(clientId);
            c.Post(c.Dropped);
            Raise(OnClientDisconnectCallback, clientId);
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening) return;
            if (IsServer)
            {
                var gone = new List<ulong>(remotes.Keys);
                foreach (var c in remotes.Values) c.Post(c.Dropped);
                End();
                foreach (var id in gone) Raise(OnClientDisconnectCallback, id);
            }
            else
            {
                var host = server;
                bool wasConnected = IsConnectedClient;
                ulong id = LocalClientId;
                End();
                host?.Post(() => host.ClientLeft(this));       // also drops a connection the host accepted but we had not seen yet
                if (wasConnected) Raise(OnClientDisconnectCallback, id);
            }
        }

        internal void SendNamed(string name, ulong to, byte[] payload)
        {
            if (!IsListening) return;
            if (IsServer)
            {
                if (to == ServerClientId) Post(() => CustomMessagingManager?.Deliver(name, ServerClientId, payload));
                else if (remotes.TryGetValue(to, out var c)) c.Post(() => c.CustomMessagingManager?.Deliver(name, ServerClientId, payload));
            }
            else if (IsConnectedClient && to == ServerClientId)
            {
                var host = server;
                ulong from = LocalClientId;
                host.Post(() =>
                {
                    if (host.remotes.TryGetValue(from, out var c) && ReferenceEquals(c, this)) host.CustomMessagingManager?.Deliver(name, from, payload);
                });
            }
        }
    }
}

namespace Unity.Netcode.Components
{
    // Named only by `using` directives in the game.
    internal static class NamespacePlaceholder { }
}
