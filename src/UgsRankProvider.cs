/*
 * Adapts Unity Leaderboards calls to the rank-provider interface GameRanking uses. Submit sends a
 * score with its metadata JSON parsed into an object. Top and Mine convert service entries into
 * RankRow through GameRanking.CleanName and FillFromMeta, and MyMeta returns only the player's raw
 * metadata string. Mine and MyMeta turn any exception into null, while Submit and Top let
 * exceptions reach GameRanking's retry and fallback paths.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

namespace SelvaNex
{
    /// <summary>Implementação de IRankProvider sobre Unity Leaderboards (UGS).
    /// O metadata JSON vai junto com o score.</summary>
    public class UgsRankProvider : IRankProvider
    {
        private static object Meta(string json)
        {
            // Null metadata is sent as an empty JSON object.
            return JsonConvert.DeserializeObject((json ?? "{}"));
        }

        public async Task Submit(string board, double score, string metaJson)
        {
            await LeaderboardsService.Instance.AddPlayerScoreAsync(board, score,
                new AddPlayerScoreOptions { Metadata = Meta(metaJson) });
        }

        private static RankRow Row(string board, LeaderboardEntry e)
        {
            RankRow r = new RankRow
            {
                rank = e.Rank + 1,
                playerId = e.PlayerId ?? "",
                name = GameRanking.CleanName(e.PlayerName),
                score = e.Score
            };
            // A name in the metadata overrides the service player name.
            GameRanking.FillFromMeta(board, r, e.Metadata);
            return r;
        }

        public async Task<List<RankRow>> Top(string board, int limit)
        {
            // Results are added in the order the service returns them, with metadata included so
            // rows get time and extra text.
            LeaderboardScoresPage page = await LeaderboardsService.Instance.GetScoresAsync(board,
                new GetScoresOptions { Limit = limit, IncludeMetadata = true });
            List<RankRow> rows = new List<RankRow>();
            if (page != null && page.Results != null)
                foreach (LeaderboardEntry e in page.Results) rows.Add(Row(board, e));
            return rows;
        }

        public async Task<RankRow> Mine(string board)
        {
            try
            {
                LeaderboardEntry e = await LeaderboardsService.Instance.GetPlayerScoreAsync(board,
                    new GetPlayerScoreOptions { IncludeMetadata = true });
                return e == null ? null : Row(board, e);
            }
            catch (Exception) { return null; } // sem score ainda → não está no ranking
        }

        public async Task<string> MyMeta(string board)
        {
            try
            {
                LeaderboardEntry e = await LeaderboardsService.Instance.GetPlayerScoreAsync(board,
                    new GetPlayerScoreOptions { IncludeMetadata = true });
                // Only the raw metadata is returned, for SendArena to merge arena totals.
                return e == null ? null : e.Metadata;
            }
            catch (Exception) { return null; }
        }
    }
}
