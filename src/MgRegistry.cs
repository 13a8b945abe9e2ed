using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Os mini-jogos que o MgRunner sabe rodar, pelo número (Modes): nome, cor, formatos que aceitam e
    /// quantos lados cabem na arena.
    /// </summary>
    public static class MgRegistry
    {
        public class Entry
        {
            public int id;
            public string name, tag;
            public Color color;
            /// <summary>Luta (combate) ou desafio.</summary>
            public bool combat;
            /// <summary>Feito para times (a Guerra dos Estandartes lista estes).</summary>
            public bool teamPlay;
            /// <summary>Aceita todos contra todos / aceita times.</summary>
            public bool ffa, teams;
            public int minPlayers = 2;
            /// <summary>Quantos lados (times, ou jogadores no todos contra todos) a arena comporta.</summary>
            public int maxTeams = 8;
            public Func<Minigame> make;
        }

        static Entry[] all;

        static Entry E(Func<Minigame> make, bool combat, bool teamPlay, bool ffa, bool teams, int maxTeams)
        {
            var proto = make();
            return new Entry
            {
                id = proto.Id, name = proto.Title, color = proto.Accent, tag = combat ? "combate" : "desafio",
                combat = combat, teamPlay = teamPlay, ffa = ffa, teams = teams, maxTeams = maxTeams, make = make,
            };
        }

        static Entry[] All()
        {
            if (all != null) return all;
            var list = new[]
            {
                E(() => new MgArenaFfa(), true, false, true, false, 8),
                E(() => new MgLightTiles(), false, true, true, true, 8),
                E(() => new MgArcaneBombs(), true, true, true, true, 4),
                E(() => new MgKartAdapter(), false, false, true, true, 8),
                E(() => new MgArcaneDuel(), true, false, true, false, 8),
                E(() => new MgBrawl(), true, true, true, true, 8),
                E(() => new MgArmsRace(), true, true, true, true, 8),
                E(() => new MgOreRush(), false, true, false, true, 4),
                E(() => new MgGunDuel(), true, true, true, true, 4),
            };
            all = new Entry[list.Length];
            foreach (var e in list) all[Mathf.Clamp(e.id, 0, list.Length - 1)] = e;
            return all;
        }

        public static int Count => All().Length;

        /// <summary>A entrada do jogo id (fora da lista: a do jogo 1, que sempre cabe).</summary>
        public static Entry Get(int id)
        {
            var a = All();
            return id >= 0 && id < a.Length ? a[id] : a[1];
        }

        /// <summary>O jogo pode rodar agora (o kart e o duelo dependem dos seus modos).</summary>
        public static bool Enabled(int id)
        {
            if (id < 0 || id >= All().Length) return false;
            if (id == (int)Modes.Kart) return KartMode.Available;
            if (id == (int)Modes.GunDuel) return MgGunDuel.Ready;
            return true;
        }

        /// <summary>Pode ser sorteado numa partida por times.</summary>
        public static bool TeamPlay(int id) { return Enabled(id) && Get(id).teams; }

        /// <summary>Cabe nesta partida: formato aceito, lados que a arena comporta e jogadores suficientes.</summary>
        public static bool Fits(int id, MgFormat format, int teams, int players)
        {
            if (!Enabled(id)) return false;
            var e = Get(id);
            if (players < e.minPlayers) return false;
            if (format == MgFormat.FreeForAll) return e.ffa && players <= e.maxTeams;
            return e.teams && teams <= e.maxTeams;
        }

        /// <summary>Um mini-jogo novo do número id.</summary>
        public static Minigame Make(int id) { return Get(id).make(); }
    }
}
