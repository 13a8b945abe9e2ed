using UnityEngine;

namespace SelvaNex
{
    /// <summary>Golpes de área do jogador local que valem também na raide em rede (os monstros de
    /// outro dono recebem o golpe pelo caminho normal de TakeHit, que o repassa).</summary>
    public static class NetRaid
    {
        /// <summary>
        /// Acerta os inimigos do jogador local a até radius metros de at: damage de dano (chefes
        /// levam no máximo bossCap), empurrão knock, e o golpe conta como pesado/ultimate conforme
        /// os sinalizadores. kind escolhe a cor do golpe (0 fogo, 1 gelo, 2 raio, outro = branco).
        /// </summary>
        public static int KillFoeAt(int kind, float damage, Vector3 knock, Vector3 at, float radius, float bossCap, bool heavy, bool ultimate)
        {
            var me = WorldMode.I != null ? WorldMode.I.player : null;
            if (me == null || !me.IsAlive) return 0;
            Color fx = kind == 0 ? new Color(1f, 0.45f, 0.1f) : kind == 1 ? new Color(0.55f, 0.9f, 1f) : kind == 2 ? new Color(1f, 0.95f, 0.45f) : Color.white;
            int hits = 0;
            var list = new System.Collections.Generic.List<Fighter>(Combat.Enemies(me));
            foreach (var f in list)
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 d = f.transform.position - at;
                if (Combat.Flat(d).sqrMagnitude > radius * radius || Mathf.Abs(d.y) > radius + 2f) continue;
                float dmg = f.isBoss ? Mathf.Min(damage, bossCap) : damage;
                if (f.TakeHit(new HitInfo { attacker = me, damage = dmg * me.damageMult, knockback = knock, heavy = heavy, ultimate = ultimate, fxColor = fx })) hits++;
            }
            return hits;
        }
    }
}
