/*
 * Pure rules for guild territory contests: the daily contest window in Brasília time, derived from
 * UTC, plus fixed timing and scoring constants. TerritoryScore is a war scoreboard filled from the
 * network, and it counts its timer down locally between updates.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Disputa de território por guilda — só as regras puras (testáveis):
    /// a janela no horário de Brasília e o ritmo de pontos.</summary>
    public static class TerritoryRules
    {
        public const int WindowStart = 18, WindowEnd = 23;         // 18:00–22:59 de Brasília
        public const int ContestSecs = 30 * 60;
        public const float PointsPerMinute = 10f;
        public const int PointsPerKill = 5;
        public const float BannerHp = 6000f;
        public const int ReplantSecs = 3 * 60;
        public const float ChannelSecs = 10f;
        public const int PlantCost = 5000;
        public const float BannerHitRange = 12f;
        public const int MaxTerritoriesPerGuild = 1;

        public static DateTime Brasilia(DateTime utc) { return utc.AddHours(-3); }
        /// <summary>
        /// Brasília time is UTC minus a fixed 3 hours, and the end hour is exclusive. 21:30 UTC is
        /// 18:30 there and falls inside; 02:00 UTC is 23:00 and falls outside.
        /// </summary>
        public static bool InWindow(DateTime utc) { int h = Brasilia(utc).Hour; return h >= WindowStart && h < WindowEnd; }
        public static string WindowText { get { return "das " + WindowStart + "h às " + WindowEnd + "h (Brasília)"; } }
        public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    /// <summary>Placar de guerra recebido pela rede.</summary>
    public sealed class TerritoryScore
    {
        public int emblem, emblemVer, points, kills, hpMax = 1;
        public string guildName = "", guildTag = "";
        public int colA = 0xFFD34D, colB = 0x2D3561;
        public Color ColorA { get { return TerritoryOwner.Rgb(colA); } }
        public Color ColorB { get { return TerritoryOwner.Rgb(colB); } }
        public bool bannerUp;
        public int hp;
        public Vector3 bannerPos;
        public int downLeft;
        public float recvAt;
        public int DownLeftNow
        {
            // Counts down from the received value using unscaled time. With downLeft 180 received
            // at recvAt 10, at time 75.5 it shows 180 - 65 = 115, and it never goes below 0.
            get { return Mathf.Max(0, downLeft - Mathf.FloorToInt(Time.unscaledTime - recvAt)); }
        }
    }
}
