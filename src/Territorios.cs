/*
 * Client-side data for map territories and the guilds that hold or contest them. Territory stores
 * one territory's ids, positions, state, contest deadline and lists of contenders, scores and
 * NPCs. From these it derives a display colour and the contest time left. TerritoryOwner and
 * TerritoryContender carry a guild's identity, with colours packed as 0xRRGGBB ints that
 * TerritoryOwner.Rgb decodes.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Clã vencedor de um território.</summary>
    [Serializable]
    public class TerritoryOwner
    {
        public string guildKey = "", guildName = "", guildTag = "";
        public int colA = 0xFFD34D, colB = 0x2D3561;
        public int emblem, emblemVer;
        public string emblemData = "";
        public long since;
        /// <summary>
        /// The owner counts as empty only when both the key and the name are blank.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(guildKey) && string.IsNullOrEmpty(guildName);
        /// <summary>
        /// Unpacks 0xRRGGBB into 0–1 channels with full alpha. Example: 0xFFD34D gives (1, 0.827,
        /// 0.302).
        /// </summary>
        public static Color Rgb(int v) => new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f,
            (v & 255) / 255f, 1f);
        public Color ColorA => Rgb(colA);
        public Color ColorB => Rgb(colB);
        /// <summary>
        /// A field-by-field copy; since every field is an int, long or string, changing the copy's
        /// fields leaves the original unchanged.
        /// </summary>
        public TerritoryOwner Clone() => (TerritoryOwner)MemberwiseClone();
    }

    /// <summary>Rival em contestação.</summary>
    [Serializable]
    public class TerritoryContender
    {
        public string guildKey = "", guildName = "";
        public int col = 0xFFD34D;
        public Color Color => TerritoryOwner.Rgb(col);
    }

    /// <summary>
    /// Estado de um território no cliente. Nunca "Behaviour" aqui —
    /// é sobreposição lógica, não objeto do mundo.
    /// </summary>
    public sealed class Territory
    {
        public int id, island, isle, sector;
        public string name, upperName;
        public Vector3 label, corePos;
        public TerritoryOwner owner;               // null = sem clã (livre)
        public TerritoryState state;
        public long contestEnd;                    // unix segs, 0 fora da contestação
        public int crates;
        public string status, bannerSub;
        public readonly List<TerritoryContender> contenders = new List<TerritoryContender>();
        public readonly List<TerritoryScore> scores = new List<TerritoryScore>();
        public readonly List<TerritoryNpc> npcs = new List<TerritoryNpc>();
        public bool Free => state == TerritoryState.Livre;
        /// <summary>
        /// Counts NPCs of the given type with a linear scan over npcs.
        /// </summary>
        public int NpcCount(int type) { int n = 0; foreach (var x in npcs) if (x.type == type) n++; return n; }
        /// Cor do território conforme o estado.
        public Color StateColor
        {
            get
            {
                // Colour priority: the owner's first colour when dominated, the first contender's
                // colour when contested, otherwise FreeColor.
                if (state == TerritoryState.Dominado && owner != null) return owner.ColorA;
                if (state == TerritoryState.EmContestacao && contenders.Count > 0) return contenders[0].Color;
                return WorldTerritories.FreeColor;
            }
        }
        /// <summary>
        /// Zero outside contestation or without a deadline, and clamped to zero once the deadline
        /// has passed. Example: contestEnd 1000 with the clock at 990 gives 10.
        /// </summary>
        public int ContestSecondsLeft => state != TerritoryState.EmContestacao || contestEnd <= 0
            ? 0 : (int)Math.Max(0, contestEnd - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }
}
