// Stand-in for Unity.Services.Leaderboards (Unity can't be had here): scores kept in memory per leaderboard id for
// this run. Each player keeps their best score (a lower one changes nothing); entries read highest first, ties by who
// got there first; Rank is 0-based. Metadata is kept as JSON text. A player with no score gets LeaderboardsException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards.Exceptions;
using Unity.Services.Leaderboards.Models;

namespace Unity.Services.Leaderboards
{
    public class AddPlayerScoreOptions
    {
        public object Metadata { get; set; }
    }

    public class GetScoresOptions
    {
        public int? Limit { get; set; }
        public bool IncludeMetadata { get; set; }
    }

    public class GetPlayerScoreOptions
    {
        public bool IncludeMetadata { get; set; }
    }

    public class LeaderboardsService
    {
        public static LeaderboardsService Instance { get; } = new LeaderboardsService();

        sealed class Score { public string playerId, playerName, metadata; public double score; public long order; }

        readonly Dictionary<string, List<Score>> boards = new Dictionary<string, List<Score>>();
        long order;

        List<Score> Board(string id)
        {
            // A board is created on first use of an unknown id. Unity's service only knows
            // leaderboards set up for the project and fails for others.
            if (!boards.TryGetValue(id, out var list)) boards[id] = list = new List<Score>();
            return list;
        }

        static List<Score> Sorted(List<Score> list) => list.OrderByDescending(s => s.score).ThenBy(s => s.order).ToList();

        static LeaderboardEntry Entry(List<Score> sorted, Score s, bool withMetadata) => new LeaderboardEntry
        {
            PlayerId = s.playerId, PlayerName = s.playerName, Rank = sorted.IndexOf(s), Score = s.score,
            Metadata = withMetadata ? s.metadata : null,
        };

        static Task<T> Run<T>(Func<T> f)
        {
            try { return Task.FromResult(f()); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }

        public Task<LeaderboardEntry> AddPlayerScoreAsync(string leaderboardId, double score, AddPlayerScoreOptions options = null) => Run(() =>
        {
            string player = AuthenticationService.Instance.RequirePlayer();
            var list = Board(leaderboardId);
            var mine = list.Find(s => s.playerId == player);
            // This always keeps the higher score. Unity applies each leaderboard's configured
            // update strategy and sort order, which can keep the latest score or rank lower scores
            // first.
            if (mine == null || score > mine.score)
            {
                if (mine == null) list.Add(mine = new Score { playerId = player });
                mine.score = score;
                mine.playerName = AuthenticationService.Instance.PlayerName;
                mine.metadata = options?.Metadata == null ? null : JsonConvert.SerializeObject(options.Metadata);
                mine.order = ++order;
            }
            return Entry(Sorted(list), mine, true);
        });

        public Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null) => Run(() =>
        {
            AuthenticationService.Instance.RequirePlayer();
            var sorted = Sorted(Board(leaderboardId));
            bool meta = options != null && options.IncludeMetadata;
            return new LeaderboardScoresPage
            {
                Results = sorted.Take(options?.Limit ?? 10).Select(s => Entry(sorted, s, meta)).ToList(),
            };
        });

        public Task<LeaderboardEntry> GetPlayerScoreAsync(string leaderboardId, GetPlayerScoreOptions options = null) => Run(() =>
        {
            string player = AuthenticationService.Instance.RequirePlayer();
            var sorted = Sorted(Board(leaderboardId));
            var mine = sorted.Find(s => s.playerId == player)
                ?? throw new LeaderboardsException("Leaderboard entry not found for player " + player + ".");
            return Entry(sorted, mine, options != null && options.IncludeMetadata);
        });
    }
}

namespace Unity.Services.Leaderboards.Models
{
    public class LeaderboardEntry
    {
        public string PlayerId { get; internal set; }
        public string PlayerName { get; internal set; }
        public int Rank { get; internal set; }
        public double Score { get; internal set; }
        public string Metadata { get; internal set; }
    }

    public class LeaderboardScoresPage
    {
        public List<LeaderboardEntry> Results { get; internal set; }
    }
}

namespace Unity.Services.Leaderboards.Exceptions
{
    /// <summary>
    /// This exception carries only a message. Unity's also reports a reason code that callers can
    /// branch on.
    /// </summary>
    public class LeaderboardsException : Exception
    {
        public LeaderboardsException(string message) : base(message) { }
    }
}
