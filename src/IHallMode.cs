/*
 * Defines the contract for a selectable mode: it is started online or offline with a settings
 * string and player roster, told when a client leaves, and signals completion through MatchOver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public enum HallModeId : byte { Arena, Corrida, Festa, Fps, Kart, Estandartes, Duelo }

    public interface IHallMode
    {
        HallModeId Id { get; }
        void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster);
        void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster);
        Action<bool> MatchOver { get; set; }
        void PlayerLeft(ulong clientId);
    }
}
