using UnityEngine;

namespace SelvaNex
{
    /// <summary>Cérebro de uma invocação: luta com o inimigo mais próximo perto do dono e, sem luta, segue o dono.</summary>
    public class SummonBrain : IFighterBrain
    {
        public Fighter owner;
        public float fightRange = 10f;   // até onde procura inimigo
        public float leash = 14f;        // longe assim do dono, larga a luta e volta
        public float follow = 2.5f;      // distância em que fica do dono

        public FighterCommand Tick(Fighter self)
        {
            FighterCommand cmd = default(FighterCommand);
            Vector3 pos = self.transform.position;
            Vector3 toOwner = owner != null ? Combat.Flat(owner.transform.position - pos) : Vector3.zero;
            if (toOwner.magnitude < leash)
            {
                Fighter enemy = Combat.NearestEnemy(self, fightRange);
                if (enemy != null)
                {
                    Vector3 toEnemy = Combat.Flat(enemy.transform.position - pos);
                    cmd.aim = toEnemy.normalized;
                    if (toEnemy.magnitude > 2f) cmd.move = toEnemy.normalized;
                    else cmd.basic = true;
                    return cmd;
                }
            }
            if (toOwner.magnitude > follow) { cmd.move = toOwner.normalized; cmd.aim = cmd.move; }
            return cmd;
        }
    }
}
