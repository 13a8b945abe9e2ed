/*
 * Runs the duel arena as a round of this match. Launch builds seats and options from the round's
 * players and hands them to DuelMinigame.Start: the host launches from HostStart, and every other
 * peer launches from Tick once the round is playing. While the duel runs, HostTick pushes live
 * kill counts into the scoreboard. When the duel reports back, Done stores final kills and deaths
 * and sets finished, which HostOver reports. Cleanup aborts a duel that is still running.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// Duelo Arcano como mini-jogo: a arena 3D de duelo
    /// (<see cref="DuelMinigame"/>) iniciada com os jogadores da rodada.
    public class MgGunDuel : Minigame
    {
        public static bool Ready => DuelMode.Available;

        bool started, finished;
        /// <summary>
        /// Holds the last kill count emitted for each player index 0–7, so HostTick sends a score
        /// event only when a count changes.
        /// </summary>
        readonly int[] shown = new int[8];
        DuelMiniResult res;
        float syncT;

        public override int Id => 8;
        public override string Title => "Duelo Arcano";

        public override string How =>
            "Luta em terceira pessoa no Salão dos Espelhos: arma branca + Escopeta Rúnica. Corra nas paredes, dê pulo duplo e investidas (dois toques na direção). Atire e troque na hora para a arma branca: o corte sai na mesma hora!";

        public override string Goal => "mais abates vence";

        public override string Controls =>
            "WASD: andar (2 toques: investida)  •  mouse: mirar  •  clique: atacar/atirar  •  botão direito: defender  •  Espaço: pular  •  Q: trocar de arma";

        public override MgHint[] Hints => new[]
        {
            MgGuide.Move,
            MgGuide.Aim,
            MgGuide.Attack("cortar / atirar"),
            new MgHint("defender", IK.Block, "RMB"),
            MgGuide.Jump("pular (2x no ar)"),
            new MgHint("investida", IK.Dash, "Shift"),
            new MgHint("trocar de arma", IK.Switch, "Q", "1", "2"),
        };

        public override MgTip[] Tips => new[]
        {
            new MgTip(5, "Atire e troque na hora para a arma branca: o corte sai junto (cancelamento)."),
            new MgTip(7, "Dois toques numa direção: investida. Pule rente à parede para correr nela."),
            new MgTip(14, "Defenda bem na hora do golpe para o contra-ataque.")
        };

        public override Color Accent => VoxelFactory.Hex("c87aff");
        public override float Duration => 120f;      // segurança do host
        public override int Theme => 0;
        public override string ScoreLabel => "abates";
        public override Music Music => SelvaNex.Music.Boss;

        public override void Build(MgArena a, System.Random r)
        {
            a.Disk(8f, 0f, VoxelFactory.Hex("efe8f4"), VoxelFactory.Hex("d9cfe6"), 0.75f);
            a.Backdrop(14f, -8f);
        }

        public override void HostStart() => Launch();
        public override void Tick(float dt)
        {
            if (!started && R.Playing && !R.IsHost) Launch();
        }

        void Launch()
        {
            // Both HostStart and Tick can reach Launch, so started makes it run only once per
            // round.
            if (started) return;
            started = true;
            for (int i = 0; i < shown.Length; i++) shown[i] = 0;
            var seats = new List<DuelMiniSeat>();
            foreach (var p in R.players)
            {
                // Only indices 0–7 get a seat, which matches the size of shown.
                if (p == null || p.idx < 0 || p.idx >= 8) continue;
                seats.Add(new DuelMiniSeat
                {
                    idx = p.idx, team = p.team, name = p.name, look = p.look,
                    bot = p.bot, owner = p.owner, color = p.color, skill = p.skill,
                });
            }
            // Team colours and names are built for 2 to 4 teams even in free-for-all, where teams
            // is false.
            int teamCount = Mathf.Clamp(R.teams, 2, 4);
            var tc = new Color[teamCount];
            var tn = new string[teamCount];
            for (int i = 0; i < teamCount; i++) { tc[i] = R.TeamColor(i); tn[i] = R.TeamName(i); }
            var opt = new DuelMiniOptions
            {
                online = R.Online,
                isHost = R.IsHost,
                peers = R.setup != null ? new List<ulong>(R.setup.peers) : null,
                teams = !R.FFA,
                teamCount = teamCount,
                teamColors = tc,
                teamNames = tn,
                timeLimit = Mathf.Max(30f, R.dur - 6f),
                map = 1,                                    // Salão dos Espelhos
                seed = R.setup != null ? R.setup.seed : 0,
            };
            bool ok = false;
            try { ok = DuelMinigame.Start(opt, seats, Done); }
            catch (System.Exception e) { Debug.LogException(e); }
            // If the duel cannot start, the round is marked finished with no result, so HostOver
            // ends it at once instead of waiting for Duration.
            if (!ok) { finished = true; res = null; }
        }

        void Done(DuelMiniResult r)
        {
            res = r; finished = true;
            // Only the host of a round that is still playing applies a completed result; other
            // callers just record it in res.
            if (r == null || !r.completed || R == null || !R.IsHost || !R.Playing) return;
            foreach (var p in R.players)
            {
                if (p.idx < 0 || p.idx >= r.kills.Length) continue;
                p.kills = r.kills[p.idx];
                p.deaths = r.deaths[p.idx];
                // The score event is sent only when the final kill count differs from the score
                // already shown.
                if (p.score != r.kills[p.idx]) R.Emit(MatchRoot.E.Score, p.idx, 0, 0, 0, 0, r.kills[p.idx]);
            }
        }

        // abates ao vivo: só alimenta o placar (o Over usa os abates finais)
        public override void HostTick(float dt)
        {
            syncT -= dt;
            if (syncT > 0f || DuelMode.I == null || !DuelMinigame.Running) return;
            // Polls every half second rather than every frame, so score events come at most twice
            // a second per player.
            syncT = 0.5f;
            foreach (var p in R.players)
            {
                if (p.idx < 0 || p.idx >= shown.Length) continue;
                int k = DuelMode.I.MiniKills(p.idx);
                if (k == shown[p.idx]) continue;
                shown[p.idx] = k;
                R.Emit(MatchRoot.E.Score, p.idx, 0, 0, 0, 0, k);
            }
        }

        public override bool HostOver() => finished;

        /// <summary>
        /// Score dominates and deaths break ties. For example, 3 kills with 1 death gives 29, above
        /// 3 kills with 2 deaths at 28. With ten or more deaths, a player ties with or drops below
        /// someone who has one kill fewer.
        /// </summary>
        public override int PlayerKey(MgPlayer p) => p.score * 10 - p.deaths;

        public override void Cleanup()
        {
            // Abort applies only to a duel this round started that has not yet reported back
            // through Done.
            if (started && !finished && DuelMinigame.Running)
            {
                try { DuelMinigame.Abort(); } catch (System.Exception e) { Debug.LogException(e); }
            }
            started = false;
        }
    }
}
