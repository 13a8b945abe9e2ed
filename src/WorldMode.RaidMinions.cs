using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // invocação do chefe da raide: cada ponto levanta um lacaio (hpFrac = vida do chefe, 0..1)
        public void RaidSummon(Fighter caster, List<Vector3> pts, float hpFrac)
        {
            if (!inRaid || caster == null || caster.remoteMob || dungeonRoot == null || pts == null) return;
            raidSummons.RemoveAll(f => f == null || !f.IsAlive);
            if (IceRaid) { IceSummon(pts, hpFrac); return; }
            // Ruínas: os mortos da cripta; a abominação só com o chefe abaixo de 30%, uma por vez
            bool hasBig = false;
            int cap = InstHeroic ? 22 : 14;
            for (int i = 0; i < pts.Count && raidSummons.Count < cap; i++)
            {
                int id;
                if (hpFrac < 0.3f && !hasBig && i == 0) { id = MonsterDefs.AbominationId; hasBig = true; }
                else id = (i % 3 == 2) ? MonsterDefs.CryptArcherId : (i % 2 == 0 ? MonsterDefs.GhoulId : (hpFrac < 0.6f ? MonsterDefs.CryptGuardId : MonsterDefs.RotterId));
                var m = SpawnRaidMonster(id, CurRaidLevel, pts[i]);
                if (m != null) raidSummons.Add(m);
            }
        }

        // o chefe devora os lacaios vivos da raide; devolve quantos foram
        public int RaidConsumeMinions(Fighter caster)
        {
            if (!inRaid || caster == null || caster.remoteMob) return 0;
            int n = 0;
            Vector3 to = caster.transform.position + Vector3.up * 2f;
            foreach (var m in raidSummons)
            {
                if (m == null || !m.IsAlive) continue;
                Vector3 p = m.transform.position;
                using (NetSync.Local())
                {
                    Fx.Pillar(p, CorruptPurple, 5f, 0.6f, 0.5f);
                    Fx.Burst(p + Vector3.up, CorruptPurple, 10, 6f, 0.12f, 0.5f, -1f, 0.6f);
                    Fx.Mote(p + Vector3.up, (to - p) * 1.5f, CorruptPurple, new Color(1f, 1f, 1f, 0f), 0.2f, 0.7f);
                }
                fighters.Remove(m);
                Destroy(m.gameObject);
                n++;
            }
            raidSummons.Clear();
            return n;
        }
    }
}
