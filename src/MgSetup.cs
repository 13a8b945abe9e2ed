using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// O pedido de uma rodada de mini-jogo para o MgRunner: qual jogo (ou make), a semente, o formato,
    /// os jogadores e times, a rede (online/host/myId/peers), onde montar (origin) e os retornos.
    /// </summary>
    public class MgSetup
    {
        public int game;
        public Func<Minigame> make;
        public int seed;
        public MgFormat format = MgFormat.FreeForAll;
        public int teams = 2;
        public string[] teamNames;
        public Color[] teamColors;
        public string formatText;
        public readonly List<MgPlayer> players = new List<MgPlayer>();
        public bool online, host = true;
        public ulong myId;
        public readonly List<ulong> peers = new List<ulong>();
        public bool party;
        public float durScale = 1f;
        public bool externalPause;
        public Vector3 origin;
        /// <summary>Texto do prêmio do jogador idx no placar final (null: nada).</summary>
        public Func<MgResult, int, string> reward;
        public Action<MgResult> onDone;
        public Action onLeave;
    }
}
