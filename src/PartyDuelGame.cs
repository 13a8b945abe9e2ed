using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Duelo pela casa da Festa (Torres de Voxel): 1 x 1 na arena do Duelo das Runas, cada um com a
    /// arma sorteada (índices de Pool) e a sua magia. Vence quem fizer 3 abates primeiro (ou mais no
    /// tempo). Jogador 0 é quem desafia, 1 quem defende.
    /// </summary>
    public class PartyDuelGame : MgArcaneDuel
    {
        /// <summary>As armas que o sorteio do duelo usa (ids de MgWeapons); cabe em 4 bits.</summary>
        public static readonly int[] Pool = { 0, 1, 8, 41, 12, 11, 3, 4, 5, 9 };
        const int Goal3 = 3, Uses = 250;

        readonly int wa, wd;

        public PartyDuelGame(int wa, int wd) { this.wa = wa; this.wd = wd; }

        public static string WeaponName(int i) => MgWeapons.Get(Pool[Mathf.Clamp(i, 0, Pool.Length - 1)]).name;

        public override string Title => "Duelo pela Casa";
        public override string How => "Um contra um pela casa! Cada um começa com a sua arma e a sua magia. Derrube o outro 3 vezes: quem desafia fica com a casa se vencer; quem defende a mantém.";
        public override string Goal => "3 abates vencem o duelo";
        public override float Duration => 75f;

        public override void OnBegin()
        {
            base.OnBegin();
            for (int i = 0; i < R.players.Count && i < 2; i++)
            {
                var p = R.players[i];
                p.weapon = Pool[Mathf.Clamp(i == 0 ? wa : wd, 0, Pool.Length - 1)];
                p.ammo = Uses;
                p.av?.SetWeapon(p.weapon);
            }
        }

        // A arma é de cada um até o fim: nada nos pedestais, e quem cai volta com a mesma.
        public override void HostTick(float dt) { }

        public override void HostKill(MgPlayer a, MgPlayer v)
        {
            R.HostDown(v, a, RespawnTime);
            if (a != null && a != v) R.HostScore(a, a.score + 1);
        }

        public override bool HostOver()
        {
            foreach (var p in R.players) if (p.score >= Goal3) return true;
            return false;
        }
    }
}
