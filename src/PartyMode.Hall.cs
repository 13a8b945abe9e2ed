using System;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // A Festa pelo Salão (IHallMode): o Salão entrega a sala pronta (rede, lista de jogadores e opções);
    // a Festa só monta a mesa, joga e avisa o fim por MatchOver.
    public partial class PartyMode
    {
        public static IHallMode Hall => Ensure();
        public HallModeId Id => HallModeId.Festa;
        public Action<bool> MatchOver { get; set; }

        /// <summary>A Festa existente, ou uma nova no objeto do GameRoot.</summary>
        static PartyMode Ensure()
        {
            if (I != null) return I;
            return new GameObject("FestaDoTabuleiroModo").AddComponent<PartyMode>();
        }

        // Opções do Salão: rodadas, vitória antecipada, tabuleiro e conjunto de minigames.
        void HallApplySettings(string settings)
        {
            settings = settings ?? "";
            int r = HallModes.OptInt(settings, "rounds", 10);
            setupRounds = r == 15 || r == 20 ? r : 10;
            int win = HallModes.OptInt(settings, "win", 0);
            winHeight = Array.IndexOf(WinHeightOptions, win) >= 0 ? win : 0;
            int map = HallModes.OptInt(settings, "map", -1);
            boardThemeOpt = map >= 0 && map < ThemeCount ? map : -1;
            string mg = HallModes.Opt(settings, "mg", "all").ToLowerInvariant();
            mgPool = mg == "classic" ? 1 : mg == "new" ? 2 : 0;
        }

        void HallCopyRoster(IReadOnlyList<HallPlayer> roster)
        {
            hallRoster.Clear();
            if (roster != null) for (int i = 0; i < roster.Count; i++) if (roster[i] != null) hallRoster.Add(roster[i]);
            hallRoster.Sort((a, b) => a.seat.CompareTo(b.seat));
        }

        // Mesa a partir da lista do Salão. Offline só o primeiro humano joga; os outros viram bots.
        SeatDef[] HallDefs(bool online)
        {
            var list = new List<SeatDef>();
            var rest = new List<HallPlayer>();
            foreach (var h in hallRoster)
            {
                if (list.Count >= MaxSeats) break;
                bool human = !h.bot && (online || list.Count == 0);
                if (!human) { rest.Add(h); continue; }
                ulong own = online ? h.clientId : 0UL;
                list.Add(new SeatDef
                {
                    name = RoomService.Clean(string.IsNullOrEmpty(h.name) ? "Aventureiro" : h.name, ItTriple),
                    ch = own == myNetId ? selChar : 0, bot = false, owner = own,
                    look = h.look != null ? h.look.Clone() : own == myNetId ? MyLook() : null,
                });
            }
            if (list.Count == 0)
                list.Add(new SeatDef { name = BravanixMode.LoadName(), ch = selChar, bot = false, owner = myNetId, look = MyLook() });
            foreach (var h in rest)
            {
                if (list.Count >= MaxSeats) break;
                int i = list.Count;
                list.Add(new SeatDef
                {
                    name = h.bot && !string.IsNullOrEmpty(h.name) ? h.name : "Bot " + BotNames[i % BotNames.Length],
                    ch = rng.Next(Looks), bot = true, owner = NoOwner, look = h.look != null ? h.look.Clone() : null,
                });
            }
            while (list.Count < 2)
                list.Add(new SeatDef { name = "Bot " + BotNames[list.Count % BotNames.Length], ch = rng.Next(Looks), bot = true, owner = NoOwner });
            return list.ToArray();
        }

        public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
        {
            if (!running) Enter(Camera.main);
            // A rede (se houver) é do Salão: daqui em diante só o estado local é limpo.
            hallDriven = true; hallStarted = false;
            NetShutdown(false);
            StopAllCoroutines();
            HallApplySettings(settings);
            HallCopyRoster(roster);
            netRole = NetRole.Off; myNetId = 0;
            var defs = HallDefs(false);
            mySeat = 0;
            int seed = rng.Next(1, 1000000);
            BeginGame(seed, setupRounds, defs, defs.Length, ShuffledOrder(defs.Length));
            StartCoroutine(HostGame());
        }

        public void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster)
        {
            if (!running) Enter(Camera.main);
            hallDriven = true;
            NetShutdown(false);
            StopAllCoroutines();
            HallApplySettings(settings);
            HallCopyRoster(roster);
            nm = RoomService.EnsureManager();
            netRole = isHost ? NetRole.Host : NetRole.Client;
            myNetId = isHost ? 0UL : nm.LocalClientId;
            mates.Clear(); evOut.Clear();
            // Só os humanos de fora viram convidados; entram (joined) quando o "olá" deles chega.
            foreach (var h in hallRoster)
                if (!h.bot && h.clientId != myNetId && !mates.ContainsKey(h.clientId))
                    mates[h.clientId] = new PMate { id = h.clientId, name = h.name ?? "?", joinedAt = Time.unscaledTime };
            hallStarted = false; hallWaitT = 0f; hallHelloT = 0f; hallStartData = null;
            inGameNet = false; helloSent = true;
            netHandlers = false; NetHook();
            st = PSt.Joining; netStatus = "Preparando a Festa...";
        }

        /// <summary>Alguém saiu da sala do Salão: o lugar dele vira bot (só o anfitrião decide).</summary>
        public void PlayerLeft(ulong clientId)
        {
            if (!hallDriven) return;
            hallRoster.RemoveAll(p => p != null && !p.bot && p.clientId == clientId);
            mates.Remove(clientId);
            if (!NetHost || !gameOn) return;
            int i = SeatOf(clientId);
            if (i >= 0 && !seats[i].bot) Emit(22, i, 0, 0, 0, 0);
        }

        // Rede do Salão a cada quadro: o convidado repete o "olá" até a largada; o anfitrião espera todos
        // (ou 8 s) e dá a largada.
        void HallTick(float dt)
        {
            if (!hallDriven || gameOn) return;
            if (NetClient)
            {
                myNetId = nm != null ? nm.LocalClientId : myNetId;
                hallHelloT -= dt;
                if (hallHelloT <= 0f) { hallHelloT = 1f; NetSendHello(); }
                hallWaitT += dt;
                if (hallWaitT > 30f && st == PSt.Joining) netDropMsg = "O anfitrião não começou a partida.";
                return;
            }
            if (!NetHost || hallStarted) return;
            hallWaitT += dt;
            bool all = true;
            foreach (var m in mates.Values) if (!m.joined) { all = false; break; }
            if (all || hallWaitT > 8f) HallStart();
        }

        void HallOnHello(ulong sender, int proto)
        {
            if (!mates.TryGetValue(sender, out var p)) return;     // fora da lista do Salão
            if (proto != NetProto) { NetDeny(sender, "Versão diferente do jogo: atualize para entrar nesta sala."); return; }
            p.joined = true;
            // Quem chega atrasado recebe a largada que já foi.
            if (hallStarted && hallStartData != null) NetSend(MStart, sender, hallStartData);
        }

        void HallStart()
        {
            if (hallStarted) return;
            hallStarted = true; inGameNet = true;
            var defs = HallDefs(true);
            int total = defs.Length;
            var ord = ShuffledOrder(total);
            int seed = rng.Next(1, 1000000), rounds = setupRounds, win = winHeight;
            hallStartData = RoomService.Build(w =>
            {
                w.Write(NetProto);
                w.Write(seed); w.Write((byte)rounds); w.Write((byte)win); w.Write((byte)total);
                for (int i = 0; i < total; i++) { w.Write(defs[i].owner); w.Write(defs[i].bot); w.Write(defs[i].name ?? ""); w.Write((byte)defs[i].ch); }
                for (int i = 0; i < total; i++) w.Write((byte)ord[i]);
            });
            NetSendAll(MStart, hallStartData);
            mySeat = 0;
            for (int i = 0; i < total; i++) if (!defs[i].bot && defs[i].owner == myNetId) { mySeat = i; break; }
            BeginGame(seed, rounds, defs, total, ord);
            netSnapT = 1.0f;
            StartCoroutine(HostGame());
        }

        /// <summary>Visual de um lugar vindo do Salão: o da lista, ou o do bot pela semente.</summary>
        CharacterLook HallLookFor(ulong owner, bool bot, int seed, int seat)
        {
            if (!bot)
                foreach (var h in hallRoster)
                    if (h != null && !h.bot && h.clientId == owner && h.look != null) return h.look.Clone();
            if (!bot && owner == myNetId) return MyLook();
            return BotLook(seed, seat);
        }

        void LeaveMatch()
        {
            if (!hallDriven) { NetLeaveToRooms(""); return; }
            if (!NetOn) { HallEnd(true); return; }
            if (NetHost) HallBackAll(); else HallEnd(false);
        }

        void HallBackAll()
        {
            if (NetHost) NetSendAll(MToLobby, RoomService.Build(w => w.Write((byte)1)));
            HallEnd(true);
        }

        /// <summary>Fecha a partida (a rede fica com o Salão) e devolve o controle por MatchOver.</summary>
        void HallEnd(bool backToRoom, string why = null)
        {
            if (!hallDriven) return;
            StopAllCoroutines();
            NetShutdown(false);
            hallDriven = false; hallStarted = false; hallStartData = null;
            paused = false; Time.timeScale = 1f;
            Exit();
            if (!string.IsNullOrEmpty(why)) Fx.Banner(why, "", NetBlue, 3f);
            MatchOver?.Invoke(backToRoom);
        }

        // Clima do tabuleiro: a névoa, o céu e a hora do tema, com o tempo do mapa por cima.
        void ApplyAtmosphere()
        {
            var bg = Background.I; if (bg == null) return;
            ThemeMood(out Color fog, out Color sky, out float tod);
            bg.SetMood(fog, sky, 0f);
            bg.timeOfDay = tod;
            bg.regionDust = 0f;
            MapWeatherApply(bg);
        }

        // A cada quadro: o fundo deriva sozinho, então a hora e o tempo do mapa são reaplicados.
        void HoldAtmosphere()
        {
            var bg = Background.I; if (bg == null || mapDef == null) return;
            ThemeMood(out Color _, out Color _, out float tod);
            bg.timeOfDay = tod;
            bg.center = camFocus;
            MapWeatherApply(bg);
        }
    }
}
