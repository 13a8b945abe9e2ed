/*
 * Runs a kart race through an externally assigned host object, placed 400 units along z from the
 * arena origin, and turns the finishing order into team points. Launch starts the race once: from
 * HostStart on the host, or from Tick on other peers. The race hands back an array of player-list
 * positions, and a non-null order is what ends the round. Cleanup aborts the embedded race.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// Mini-jogo: Corrida de Karts embutida numa zona remota da arena.
    /// Cada colocação soma pontos ao time do piloto (quanto mais à frente, mais).
    public class MgKartAdapter : Minigame
    {
        /// <summary>
        /// Must be assigned before a round runs. When it is null, the round launches with an empty
        /// order and ends at once.
        /// </summary>
        public static IKartMinigameHost Host;
        public static bool Ready => Host != null;

        int[] order;
        bool started;

        public override int Id => 3;
        public override string Title => "Corrida de Karts";

        public override string How =>
            "Corrida de karts com itens: chegue na frente! Cada colocação dá pontos para o seu time.";

        public override string Goal => "chegar primeiro";

        public override string Controls =>
            "Shift: acelerar  •  A/D: virar  •  Espaço: derrapar  •  E: item";

        public override MgHint[] Hints => new[]
        {
            new MgHint("acelerar", IK.Drive, "Shift"),
            new MgHint("virar", IK.Steer, "WASD"),
            MgGuide.Jump("derrapar"),
            new MgHint("usar item", IK.Punch, "E"),
        };

        public override MgTip[] Tips => new[]
        {
            new MgTip(15, "Pegue as caixas de item na pista."),
            new MgTip(21, "Cada colocação dá pontos para o seu time.")
        };

        public override Color Accent => VoxelFactory.Hex("4ae0e0");
        public override float Duration => 150f;       // segurança do host
        public override int Theme => 0;
        public override bool ShowTeamScores => false; // a pontuação é o resultado final da corrida

        public override void Build(MgArena a, System.Random r)
        {
            a.Disk(8f, 0f, VoxelFactory.Hex("f2ece0"), VoxelFactory.Hex("e6dccb"), 0.75f);
            a.Backdrop(14f, -8f);
        }

        public override void HostStart() => Launch();
        public override void Tick(float dt)
        {
            if (!started && R.Playing && !R.IsHost) Launch();
        }

        void Launch()
        {
            if (started) return;
            started = true;
            if (Host == null) { order = new int[0]; return; }
            // Until the callback assigns order, it stays null and HostOver keeps returning false.
            // If the call throws, an empty order ends the round.
            try { Host.BeginEmbedded(R.setup, R.origin + new Vector3(0f, 0f, 400f), o => order = o); }
            catch (Exception e) { Debug.LogException(e); order = new int[0]; }
        }

        public override bool HostOver() => order != null;

        public override long TeamKey(int team)
        {
            if (order == null) return 0;
            long k = 0;
            // Position i earns order.Length - i points. For example, with four finishers, a team
            // holding first and third scores 4 + 2 = 6.
            for (int i = 0; i < order.Length; i++)
            {
                // Entries are indices into R.players. Out-of-range entries are skipped and score
                // nothing.
                if (order[i] < 0 || order[i] >= R.players.Count || R.players[order[i]].team != team) continue;
                k += order.Length - i;
            }
            return k;
        }

        public override int TeamScore(int team) => (int)TeamKey(team);

        public override void Cleanup()
        {
            // Abort is attempted whenever a race was started and a host exists, even if the race
            // already delivered its order.
            if (started && Host != null)
            {
                try { Host.AbortEmbedded(); } catch (Exception e) { Debug.LogException(e); }
            }
            started = false;
        }
    }
}
