// Stand-in for Unity.Services.Multiplayer (Unity can't be had here): sessions kept in a static registry of this process.
// Creating a session gives it an id and a random 6-character join code; with WithRelayNetwork() it starts
// NetworkManager.Singleton as host and keeps that manager in the session, and joining starts the joiner's
// NetworkManager.Singleton as a client of it (see Netcode.cs). Leaving stops the network the session started;
// the host leaving or deleting removes the session. Query lists public sessions, full ones included, oldest first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Netcode;

namespace Unity.Services.Multiplayer
{
    public interface ISession
    {
        string Id { get; }
        string Code { get; }
        Task LeaveAsync();
    }

    public interface IHostSession : ISession
    {
        string Name { get; set; }
        Task SavePropertiesAsync();
        Task DeleteAsync();
    }

    public interface ISessionInfo
    {
        string Id { get; }
        string Name { get; }
        int MaxPlayers { get; }
        int AvailableSlots { get; }
    }

    public class SessionOptions
    {
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public string Name { get; set; }
        internal bool Relay;

        public SessionOptions WithRelayNetwork()
        {
            Relay = true;
            return this;
        }
    }

    public class QuerySessionsOptions
    {
        public int Count { get; set; } = 100;
    }

    public class QuerySessionsResults
    {
        public IList<ISessionInfo> Sessions { get; internal set; }
    }

    public class MultiplayerService
    {
        public static MultiplayerService Instance { get; } = new MultiplayerService();

        internal sealed class Room
        {
            public string id, code, name;
            public int maxPlayers, members;
            public bool isPrivate, relay;
            public DateTime created;
            public NetworkManager host;
        }

        sealed class Info : ISessionInfo
        {
            public string Id { get; init; }
            public string Name { get; init; }
            public int MaxPlayers { get; init; }
            public int AvailableSlots { get; init; }
            public DateTime Created { get; init; }
        }

        class Member : ISession
        {
            protected readonly Room room;
            readonly NetworkManager net;
            readonly int netGeneration;
            bool left;

            public Member(Room room, NetworkManager net)
            {
                this.room = room;
                this.net = net;
                netGeneration = net != null ? net.Generation : 0;
            }

            public string Id => room.id;
            public string Code => room.code;

            public Task LeaveAsync()
            {
                if (!left)
                {
                    left = true;
                    room.members--;
                    Gone();
                    if (net != null && net.IsListening && net.Generation == netGeneration) net.Shutdown();
                }
                return Task.CompletedTask;
            }

            protected virtual void Gone() { }
        }

        sealed class Host : Member, IHostSession
        {
            public Host(Room room, NetworkManager net) : base(room, net) { Name = room.name; }

            public string Name { get; set; }

            public Task SavePropertiesAsync()
            {
                if (!rooms.Contains(room)) return Task.FromException(new InvalidOperationException("Session not found."));
                room.name = Name;
                return Task.CompletedTask;
            }

            public Task DeleteAsync() => LeaveAsync();

            protected override void Gone() => rooms.Remove(room);
        }

        /// <summary>
        /// Sessions live only in this static list, so they vanish when the process ends and only
        /// managers in the same process can find or join them. Unity's service keeps sessions on
        /// its servers for any client.
        /// </summary>
        static readonly List<Room> rooms = new List<Room>();

        static Task<T> Run<T>(Func<T> f)
        {
            try { return Task.FromResult(f()); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }

        static NetworkManager Net()
        {
            var nm = NetworkManager.Singleton;
            if (nm == null) throw new InvalidOperationException("No NetworkManager for the relay network.");
            if (nm.IsListening) throw new InvalidOperationException("The NetworkManager is already running.");
            return nm;
        }

        static string NewCode()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            while (true)
            {
                var c = new char[6];
                for (int i = 0; i < c.Length; i++) c[i] = chars[Random.Shared.Next(chars.Length)];
                var code = new string(c);
                if (!rooms.Any(r => r.code == code)) return code;
            }
        }

        public Task<IHostSession> CreateSessionAsync(SessionOptions options) => Run<IHostSession>(() =>
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            NetworkManager nm = null;
            if (options.Relay) { nm = Net(); nm.StartHost(); }
            var room = new Room
            {
                id = Guid.NewGuid().ToString("N"), code = NewCode(), name = options.Name, maxPlayers = options.MaxPlayers,
                members = 1, isPrivate = options.IsPrivate, relay = options.Relay, created = DateTime.UtcNow, host = nm,
            };
            rooms.Add(room);
            return new Host(room, nm);
        });

        public Task<ISession> JoinSessionByIdAsync(string sessionId) => Run(() => Join(rooms.Find(r => r.id == sessionId)));

        public Task<ISession> JoinSessionByCodeAsync(string sessionCode) => Run(() => Join(rooms.Find(r => r.code == sessionCode)));

        static ISession Join(Room room)
        {
            if (room == null) throw new InvalidOperationException("Session not found.");
            if (room.members >= room.maxPlayers) throw new InvalidOperationException("Session is full.");
            NetworkManager nm = null;
            // The joiner is wired straight to the host's NetworkManager object. With Unity, the
            // client reaches the host through a Relay allocation.
            if (room.relay) { nm = Net(); nm.StartClient(room.host); }
            room.members++;
            return new Member(room, nm);
        }

        public Task<QuerySessionsResults> QuerySessionsAsync(QuerySessionsOptions options) => Run(() => new QuerySessionsResults
        {
            Sessions = rooms.Where(r => !r.isPrivate).Take(options?.Count ?? 100).Select(r => (ISessionInfo)new Info
            {
                Id = r.id, Name = r.name, MaxPlayers = r.maxPlayers, AvailableSlots = Math.Max(0, r.maxPlayers - r.members),
                Created = r.created,
            }).ToList(),
        });
    }
}
