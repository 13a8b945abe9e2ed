/*
 * Abstracts asynchronous leaderboard access by board name: submitting a score with JSON metadata,
 * listing top rows up to a limit, and querying a single row or metadata string.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

namespace SelvaNex
{
    public interface IRankProvider
    {
        Task Submit(string board, double score, string metaJson);
        Task<List<RankRow>> Top(string board, int limit);
        Task<RankRow> Mine(string board);
        Task<string> MyMeta(string board);
    }
}
