/*
 * Builds side-quest definitions of three kinds by calling Kq for the shared fields and then
 * setting the fields specific to that kind, while Giver groups the quests under one giver.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        static SqDef Lq(string id, int lv, string monster, Zone z, int count, string loot, float p, string title, string intro, string done = null)
        {
            // Kq receives count divided by drop chance p, rounded, with p floored at 0.1 and the
            // result at least 1; count 3 with p 0.5 gives 6, and p 0 gives 30.
            var s = Kq(id, lv, monster, z, Mathf.Max(1, Mathf.RoundToInt(count / Mathf.Max(0.1f, p))), title, intro, done);
            s.count = count; s.loot = loot; s.lootP = p; return s;
        }
        static SqDef Gq(string id, int lv, bool wood, int mat, int count, string what, string title, string intro)
        {
            var s = Kq(id, lv, null, Zone.Meadow, count + 4, title, intro, null);
            s.gather = true; s.wood = wood; s.mat = mat; s.count = count; s.what = what; return s;
        }
        static SqDef Pq(string id, int lv, Zone z, int count, string title, string intro)
        {
            var s = Kq(id, lv, null, z, 10, title, intro, null);
            s.purify = true; s.count = count;
            // XP is rounded to the nearest multiple of 10.
            s.xp = Mathf.RoundToInt(WorldSave.XpToNext(Mathf.Max(1, lv)) * NarrIn / 10f) * 10;
            // Integer division rounds gold down to a multiple of 5; lv 2 gives 33, then 30.
            s.gold = (15 + 9 * lv) / 5 * 5;
            return s;
        }
        static SideGiver Giver(string name, string role, string greet, params SqDef[] qs)
        {
            return new SideGiver { name = name, role = role, greet = greet, quests = qs };
        }
    }
}
