using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Patrulha: o soldado anda pela rota de ponto em ponto (e volta do fim ao começo). Um
    /// inimigo a até guard metros o faz lutar com o cérebro de luta (fight); se a luta o puxa a
    /// mais de chase metros da rota, ele larga o alvo e volta a patrulhar.
    /// </summary>
    public class PatrolBrain : IFighterBrain
    {
        readonly IFighterBrain fight;
        readonly Vector3[] route;
        readonly float guard, chase;
        int next;
        bool fighting;
        float wait;

        public PatrolBrain(IFighterBrain fight, Vector3[] route, float guard, float chase)
        {
            this.fight = fight;
            this.route = route;
            this.guard = guard;
            this.chase = chase;
        }

        float RouteDist(Vector3 p)
        {
            if (route == null || route.Length == 0) return 0f;
            float best = float.MaxValue;
            for (int i = 0; i < route.Length; i++)
            {
                Vector3 a = route[i], b = route[(i + 1) % route.Length];
                Vector3 ab = Combat.Flat(b - a), ap = Combat.Flat(p - a);
                float t = ab.sqrMagnitude > 0.001f ? Mathf.Clamp01(Vector3.Dot(ap, ab) / ab.sqrMagnitude) : 0f;
                best = Mathf.Min(best, (ap - ab * t).magnitude);
            }
            return best;
        }

        public FighterCommand Tick(Fighter self)
        {
            var c = new FighterCommand();
            Vector3 me = self.transform.position;
            float away = RouteDist(me);
            Fighter foe = Combat.NearestEnemy(self, fighting ? chase : guard);
            if (foe != null && away <= chase)
            {
                fighting = true;
                return fight != null ? fight.Tick(self) : c;
            }
            fighting = false;
            if (route == null || route.Length == 0) return c;
            // de volta à rota: vai ao ponto seguinte; chegando, para um instante e segue
            Vector3 to = Combat.Flat(route[next] - me);
            if (to.magnitude < 1.2f)
            {
                wait -= Time.deltaTime;
                if (wait > 0f) return c;
                next = (next + 1) % route.Length;
                wait = Random.Range(0.5f, 2f);
                to = Combat.Flat(route[next] - me);
            }
            if (to.sqrMagnitude > 0.0001f)
            {
                // patrulha em passo de caminhada
                c.move = to.normalized * 0.5f;
                c.aim = to.normalized;
            }
            return c;
        }
    }
}
