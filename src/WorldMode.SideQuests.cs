/*
 * Runs the overworld side-quest system: it converts an old linear quest save into side-quest
 * lists, picks a stand spot for each giver, spawns and removes giver NPCs by player distance,
 * builds their dialogs, and applies accept, turn-in and kill progress to the save. Save.sqActive
 * and Save.sqProg are parallel lists, so a quest's progress sits at the same index as its id, and
 * craftCdId and craftCdAt pair the same way for cooldown end times. BuildSideQuests must set each
 * giver's ok flag and spot before UpdateSideQuests can spawn anyone. Because SideFree rejects
 * spots near givers that are already placed, the order of placement decides who gets contested
 * ground.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Mutates the given definition and returns the same object, so it can wrap a definition
        /// inline; the boss flag and the 7000 XP, 1000 gold and 3 potion rewards are fixed whatever
        /// the quest level.
        /// </summary>
        static SqDef BossQ(SqDef q)
        {
            q.boss = true;
            q.xp = 7000;
            q.gold = 1000;
            q.potions = 3;
            return q;
        }
        SqDef SqGet(string id)
        {
            EnsureSide();
            // EnsureSide runs first so the lookup table exists; a null id or an unknown id both
            // yield null.
            return id != null && sqById.TryGetValue(id, out var d) ? d : null;
        }
        /// <summary>
        /// The index is a position in sqActive, not a quest id; an index outside sqProg reads as 0
        /// progress instead of throwing.
        /// </summary>
        int SqProg(int i) => i < 0 || i >= Save.sqProg.Count ? 0 : Save.sqProg[i];
        /// <summary>
        /// The required level is the quest level minus 3, with a floor of 1 (lv 5 gives 2, lv 2
        /// gives 1); the GliderQuest id always needs level 10.
        /// </summary>
        static int SqReqLevel(SqDef q) => q.id == GliderQuest ? 10 : Mathf.Max(1, q.lv - 3);
        /// <summary>
        /// Runs at most once per save: while sqVer is below 1 it turns the old questState, quest
        /// and questProgress fields into side-quest entries, then sets sqVer to 1 so later calls
        /// return at once. Both BuildSideQuests and UpdateSideQuests call it, so whichever runs
        /// first does the conversion.
        /// </summary>
        void SideQuestMigrate()
        {
            var s = Save;
            if (s == null || s.sqVer >= 1)
                return;
            EnsureSide();
            var list = Quests.List;
            // With questState 3 every entry of Quests.List counts as finished; otherwise s.quest
            // is the number finished, clamped to the list. For example, quest 2 marks raiko0 and
            // raiko1 done.
            var done = s.questState == 3 ? list.Length : Mathf.Clamp(s.quest, 0, list.Length);
            for (var i = 0; i < done; i++)
            {
                var id = $"raiko{i}";
                if (!s.sqDone.Contains(id))
                    s.sqDone.Add(id);
            }
            // States 1 and 2 carry the current entry over as active. State 2 starts at the full
            // count, so it is ready to turn in, and state 1 keeps its clamped progress. The id and
            // its progress are appended together so they share an index.
            if (s.questState is 1 or 2 && s.quest >= 0 && s.quest < list.Length)
            {
                var q = SqGet($"raiko{s.quest}");
                if (q != null && !s.sqActive.Contains(q.id) && !s.sqDone.Contains(q.id))
                {
                    s.sqActive.Add(q.id);
                    s.sqProg.Add(s.questState == 2 ? q.count : Mathf.Clamp(s.questProgress, 0, q.count));
                    s.sqTrack = q.id;
                }
            }
            // The old fields are pinned to their end values so nothing reads them as pending, and
            // the save is written right away.
            s.questState = 3;
            s.quest = list.Length;
            s.questProgress = 0;
            s.sqVer = 1;
            WorldSave.Save();
        }
        /// <summary>
        /// Every giver is reset to no NPC and not ok before placement. Outside realm 0 the method
        /// returns with all givers still not ok, so no side giver can spawn there.
        /// </summary>
        void BuildSideQuests()
        {
            EnsureSide();
            SideQuestMigrate();
            foreach (var g in sideGivers)
            {
                g.npc = null;
                g.ok = false;
            }
            folk = null;
            curSettle = null;
            if (gen == null || gen.realm != 0)
                return;
            // Non-craft givers are placed in list order and craft givers come after them. A giver
            // that is placed earlier blocks an 8-unit radius through SideFree.
            foreach (var g in sideGivers)
                if (!g.craft)
                {
                    // Settlement givers use only settlement placement and never fall back to a
                    // shrine or station.
                    if (g.settleKey != null)
                    {
                        g.ok = SettleGiverSpot(g);
                        if (g.ok)
                            g.tipSub = g.role + "  •  " + g.place;
                        continue;
                    }
                    // Ruins shrine givers measure from the boss position, so the chosen shrine is
                    // the Ruins shrine nearest the boss.
                    if (g.atShrine && g.shrineZone == Zone.Ruins)
                        g.shrineRef = new Vector2(gen.bossPos.x, gen.bossPos.z);
                    var ok = false;
                    if (g.atShrine)
                        ok = ShrineGiverSpot(g);
                    if (!ok)
                    {
                        // The giver's own station is preferred, then fallbackStation; a negative
                        // value means no station placement is tried.
                        var st = g.station >= 0 ? g.station : g.fallbackStation;
                        if (st >= 0)
                            ok = StationGiverSpot(g, st);
                    }
                    g.ok = ok;
                    if (ok)
                        g.tipSub = g.role + "  •  " + g.place;
                }
            PlaceCraftGivers();
        }
        /// <summary>
        /// A spot is free when its tile is walkable and not water, it is at least 3.6 from a road
        /// (if road is set), no lumber tree or vein is within 2.8 (7.84 is 2.8 squared), and no
        /// placed giver is within 8 (64 is 8 squared). sqTmp is a shared scratch list that each
        /// near-query overwrites.
        /// </summary>
        bool SideFree(float x, float z, bool road)
        {
            if (!gen.Walkable(Mathf.FloorToInt(x), Mathf.FloorToInt(z)) || gen.IsWater(x, z))
                return false;
            if (road && WorldGen.RoadDist(x, z) < 3.6f)
                return false;
            var p = new Vector3(x, 0, z);
            gen.LumberNear(p, 4f, sqTmp);
            foreach (var i in sqTmp)
                if (i >= 0 && i < gen.lumberTrees.Count && Combat.Flat(gen.lumberTrees[i].pos - p).sqrMagnitude < 7.84f)
                    return false;
            gen.VeinsNear(p, 4f, sqTmp);
            foreach (var i in sqTmp)
                if (i >= 0 && i < gen.veins.Count && Combat.Flat(gen.veins[i].pos - p).sqrMagnitude < 7.84f)
                    return false;
            foreach (var o in sideGivers)
                if (o != null && o.ok && (o.spot - new Vector2(x, z)).sqrMagnitude < 64f)
                    return false;
            return true;
        }
        bool StationGiverSpot(SideGiver g, int station)
        {
            // Only the station points, headings and names are used; each is indexed by the same
            // station position.
            WorldGen.TrainLine(out _, out _, out var pts, out var hs, out var nm);
            if (pts == null || nm == null)
                return false;
            // An out-of-range station number is clamped to the first or last name instead of
            // failing.
            var idx = Mathf.Clamp(station, 0, WorldGen.TrainStationNames.Length - 1);
            var nmI = Array.IndexOf(nm, WorldGen.TrainStationNames[idx]);
            if (nmI < 0)
                return false;
            var st = pts[nmI];
            // tg is the unit direction along the track at the station, and n is perpendicular to
            // it.
            var tg = hs[nmI].normalized;
            var n = new Vector2(tg.y, -tg.x);
            // Candidates are tried with along-track offsets alternating sides (±112, ±88, ±136,
            // ±62), each with three cross-track offsets, and the first that passes every check
            // wins. For example, the first one tried is st + tg*112 + n*(-20.4).
            var sl = new[] { 112f, -112f, 88f, -88f, 136f, -136f, 62f, -62f };
            var sl2 = new[] { -20.4f, 9f, 11.5f };
            var bestOk = false;
            var best = Vector2.zero;
            foreach (var aw in sl)
            {
                foreach (var a1 in sl2)
                {
                    var q = st + (tg * aw) + (n * a1);
                    if (WorldGen.RoadDist(q.x, q.y) < 3.9f || !WorldGen.TrainKeep(q.x, q.y) || gen.IsWater(q.x, q.y))
                        continue;
                    var blocked = false;
                    foreach (var w in weaponVendors)
                    {
                        if (w == null || w.anchor == null)
                            continue;
                        // A candidate within 12 units (144 is 12 squared) of any weapon vendor
                        // anchor is rejected.
                        if ((new Vector2(w.anchor.position.x, w.anchor.position.z) - q).sqrMagnitude < 144f)
                        {
                            blocked = true;
                            break;
                        }
                    }
                    if (blocked)
                        continue;
                    // The first candidate that clears the road, track, water and vendor checks is
                    // kept as a fallback even if it later fails SideFree.
                    if (!bestOk)
                    {
                        bestOk = true;
                        best = q;
                    }
                    if (!SideFree(q.x, q.y, road: true))
                        continue;
                    // The facing normal is chosen opposite to the side the spot lies on, so the
                    // giver looks back toward the track line, 5 units ahead.
                    var n2 = Vector2.Dot(q - st, n) < 0 ? n : -n;
                    g.spot = q;
                    g.face = q + (n2 * 5f);
                    g.place = WorldGen.TrainStationNames[idx];
                    return true;
                }
            }
            // When no candidate passed SideFree, the remembered fallback is used; placement fails
            // only if every candidate failed the earlier checks.
            if (!bestOk)
                return false;
            var n3 = Vector2.Dot(best - st, n) < 0 ? n : -n;
            g.spot = best;
            g.face = best + (n3 * 5f);
            g.place = WorldGen.TrainStationNames[idx];
            return true;
        }
        /// <summary>
        /// The giver stands at a fixed angle and radius from the settlement center and faces the
        /// center. Each quest with portPick of 0 or more is then rewritten into a kill quest for a
        /// monster from the settlement's zone.
        /// </summary>
        bool SettleGiverSpot(SideGiver g)
        {
            var st = gen.SettlementByKey(g.settleKey);
            if (st == null)
                return false;
            g.spot = SettlePoint(st, g.settleAng, g.settleR);
            g.face = st.c;
            g.place = st.name;
            foreach (var q in g.quests)
            {
                if (q.portPick < 0)
                    continue;
                // Home and Ocean settlements draw their monsters from the Meadow pool.
                var z = st.zone is Zone.Home or Zone.Ocean ? Zone.Meadow : st.zone;
                var pool = MonsterDefs.ForZone(z);
                var typ = new List<MonsterDef>();
                if (pool != null)
                    foreach (var m in pool)
                        if (!m.elite && !m.boss && !m.giant && !m.sea)
                            typ.Add(m);
                if (typ.Count == 0)
                    continue;
                // portPick indexes the plain-monster list, clamped to its last entry. The level is
                // the zone minimum + 2 + 2×portPick, at least 1; for example, zone minimum 4 with
                // portPick 1 gives level 8.
                var d = typ[Mathf.Min(q.portPick, typ.Count - 1)];
                var lv = Mathf.Max(1, Zones.Min(z) + 2 + q.portPick * 2);
                // The Kq result is used here only for its computed xp, gold and potions.
                var def = Kq(q.id, lv, d.name, z, q.count, q.title, q.intro, null);
                q.monster = d.name;
                q.zone = z;
                q.lv = lv;
                q.xp = def.xp;
                q.gold = def.gold;
                q.potions = def.potions;
                q.ResetDef();
                // {m} becomes the monster name with an "s" added, and {n} becomes the kill count.
                q.intro = q.intro.Replace("{m}", d.name + "s").Replace("{n}", q.count.ToString());
                q.rewardText = q.xp + " XP e " + q.gold + " Ygras";
            }
            return true;
        }
        static Vector2 SettlePoint(WorldGen.Settlement st, float angDeg, float r)
        {
            // The angle is measured from the settlement's front direction, with degrees converted
            // to radians. For example, front (1,0), 90° and r 10 give c + (0,10).
            var a = Mathf.Atan2(st.front.y, st.front.x) + (angDeg * (Mathf.PI / 180f));
            return st.c + (new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r);
        }
        /// <summary>
        /// Finds the shrine of the giver's zone nearest shrineRef, skipping city and settlement
        /// shrines, then tries a fan of spots around it.
        /// </summary>
        bool ShrineGiverSpot(SideGiver g)
        {
            if (gen.shrines == null || gen.shrineZones == null)
                return false;
            var best = -1;
            var bd = float.MaxValue;
            // The loop starts at index 4, so shrines 0 to 3 are never chosen.
            for (var i = 4; i < gen.shrines.Length && i < gen.shrineZones.Length; i++)
            {
                if (gen.shrineZones[i] != g.shrineZone || gen.IsCityShrine(i) || gen.IsSettlementShrine(i))
                    continue;
                var d = (new Vector2(gen.shrines[i].x, gen.shrines[i].z) - g.shrineRef).sqrMagnitude;
                if (d < bd)
                {
                    bd = d;
                    best = i;
                }
            }
            if (best < 0)
                return false;
            var sh = new Vector2(gen.shrines[best].x, gen.shrines[best].z);
            var dir = g.shrineRef - sh;
            // baseA points from the shrine toward the reference; a reference within 1 unit of the
            // shrine falls back to angle 0.
            var baseA = dir.sqrMagnitude > 1f ? Mathf.Atan2(dir.y, dir.x) : 0f;
            float[] rad = { SvReach, 6.6f, 8f };
            foreach (var r in rad)
                for (var s = 0; s < 8; s++)
                {
                    // For s = 0..7 the offsets are 0, -45°, +45°, -90°, +90°, -135°, +135° and
                    // -180°. The spots fan out from the reference direction alternating sides, at
                    // radius SvReach first, then 6.6 and 8.
                    var ang = baseA + ((s % 2 == 0 ? 1 : -1) * ((s + 1) / 2) * Mathf.PI / 4f);
                    var p = sh + (new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * r);
                    if (!SideFree(p.x, p.y, road: true))
                        continue;
                    g.spot = p;
                    g.face = sh;
                    g.place = "Santuário: " + Zones.Name(g.shrineZone);
                    return true;
                }
            // If no fan spot is free, the giver still stands at SvReach toward the reference, so
            // shrine placement succeeds whenever a matching shrine exists.
            g.spot = sh + (new Vector2(Mathf.Cos(baseA), Mathf.Sin(baseA)) * SvReach);
            g.face = sh;
            g.place = "Santuário: " + Zones.Name(g.shrineZone);
            return true;
        }
        /// <summary>
        /// Counts matching resources per material in grid cells of size CpFieldR. For each craft
        /// giver it picks the busiest cell at least 900 from the origin and 450 from craft givers
        /// placed before it, then stands the giver beside the resource nearest that cell's
        /// centroid.
        /// </summary>
        void PlaceCraftGivers()
        {
            // Packs the material from bit 42 upward, the x cell offset by 100000 at bit PFine, and
            // the z cell offset by 100000 in the low bits. The decoding masks 21 bits (2097151),
            // and the offset keeps negative cells non-negative.
            long Key(int mat, float bn, float bo) => ((long)mat << 42) | ((long)(Mathf.FloorToInt(bn / CpFieldR) + 100000) << PFine) | (long)(Mathf.FloorToInt(bo / CpFieldR) + 100000);
            // Only the first quest of each craft giver sets which materials are counted.
            var need = new bool[Materials.Count];
            foreach (var g in sideGivers)
                if (g.craft)
                    need[g.quests[0].mat] = true;
            var cnt = new Dictionary<long, int>();

            void Bump(long bp)
            {
                cnt.TryGetValue(bp, out var v);
                cnt[bp] = v + 1;
            }
            foreach (var t in gen.lumberTrees)
                if (t != null && t.mat >= 0 && t.mat < need.Length && need[t.mat])
                    Bump(Key(t.mat, t.pos.x, t.pos.z));
            // Veins that WorldGen.InOpenArea flags are skipped here, matching the filter in
            // SqResAt.
            foreach (var v in gen.veins)
                if (v != null && v.mat >= 0 && v.mat < need.Length && need[v.mat] && !WorldGen.InOpenArea(v.pos.x))
                    Bump(Key(v.mat, v.pos.x, v.pos.z));
            var taken = new List<Vector2>();
            foreach (var g in sideGivers)
            {
                if (!g.craft)
                    continue;
                var q = g.quests[0];
                long best = -1;
                var bn = 0;
                var bo = float.MaxValue;
                foreach (var kv in cnt)
                {
                    if ((int)(kv.Key >> 42) != q.mat)
                        continue;
                    int bx = (int)((kv.Key >> PFine) & 2097151) - 100000, bz = (int)(kv.Key & 2097151) - 100000;
                    var c = new Vector2((bx + 0.5f) * CpFieldR, (bz + 0.5f) * CpFieldR);
                    var o = c.magnitude;
                    // Cells whose center lies within 900 of the world origin are never chosen.
                    if (o < 900f)
                        continue;
                    var tooNear = false;
                    foreach (var b in taken)
                        if ((b - c).sqrMagnitude < 202500f)
                        {
                            tooNear = true;
                            break;
                        }
                    if (tooNear)
                        continue;
                    // The cell with the most resources wins, and a tie goes to the cell nearer the
                    // origin.
                    if (kv.Value > bn || (kv.Value == bn && o < bo))
                    {
                        bn = kv.Value;
                        best = kv.Key;
                        bo = o;
                    }
                }
                if (best < 0)
                    continue;
                int px = (int)((best >> PFine) & 2097151) - 100000, pz = (int)(best & 2097151) - 100000;
                var center = new Vector3((px + 0.5f) * CpFieldR, 0, (pz + 0.5f) * CpFieldR);
                // The near-query uses radius CorruptNeed around the cell center, and only hits
                // inside that same cell feed the centroid.
                if (q.wood)
                    gen.LumberNear(center, CorruptNeed, sqTmp);
                else
                    gen.VeinsNear(center, CorruptNeed, sqTmp);
                var sx = 0f;
                var sz = 0f;
                var cn2 = 0;
                foreach (var id in sqTmp)
                    if (SqResAt(q.wood, id, q.mat, out var p) && Mathf.FloorToInt(p.x / CpFieldR) == px && Mathf.FloorToInt(p.y / CpFieldR) == pz)
                    {
                        sx += p.x;
                        sz += p.y;
                        cn2++;
                    }
                if (cn2 == 0)
                    continue;
                // For example, trees at (10,0) and (20,0) give a centroid of (15,0). best2 is then
                // the matching query hit nearest the centroid, which need not lie in the cell.
                var ctr = new Vector2(sx / cn2, sz / cn2);
                var best2 = ctr;
                var bsq = float.MaxValue;
                foreach (var id in sqTmp)
                    if (SqResAt(q.wood, id, q.mat, out var p))
                    {
                        var d = (p - ctr).sqrMagnitude;
                        if (d < bsq)
                        {
                            bsq = d;
                            best2 = p;
                        }
                    }
                var done = false;
                // Each radius is tried at eight angles 45° apart, offset by NarrOut; the first
                // free spot wins and the giver faces the resource.
                float[] rs = { GalHoldY, GalHAx1, 6f, 8f };
                foreach (var ra in rs)
                {
                    for (var s = 0; s < 8 && !done; s++)
                    {
                        var baseA = s * Mathf.PI / 4f + WorldMode.NarrOut;
                        var p = best2 + (new Vector2(Mathf.Cos(baseA), Mathf.Sin(baseA)) * ra);
                        if (!SideFree(p.x, p.y, road: true))
                            continue;
                        g.spot = p;
                        g.face = best2;
                        done = true;
                    }
                    if (done)
                        break;
                }
                // A craft giver with no free spot stays not ok and does not block spacing for
                // later givers.
                if (!done)
                    continue;
                g.ok = true;
                taken.Add(g.spot);
                g.place = Zones.Name(gen.ZoneAt(g.spot.x, g.spot.y));
                // Craft tooltips show the material name where other givers show their place.
                g.tipSub = g.role + "  •  " + Materials.Names[q.mat];
            }
        }
        /// <summary>
        /// Validates the index and material of a tree or vein and returns its ground position;
        /// veins in an open area are rejected as in the counting pass.
        /// </summary>
        bool SqResAt(bool wood, int i, int mat, out Vector2 p)
        {
            p = Vector2.zero;
            if (wood)
            {
                if (i < 0 || i >= gen.lumberTrees.Count || gen.lumberTrees[i].mat != mat)
                    return false;
                var t = gen.lumberTrees[i].pos;
                p = new Vector2(t.x, t.z);
                return true;
            }
            if (i < 0 || i >= gen.veins.Count || gen.veins[i].mat != mat || WorldGen.InOpenArea(gen.veins[i].pos.x))
                return false;
            var v = gen.veins[i].pos;
            p = new Vector2(v.x, v.z);
            return true;
        }
        /// <summary>
        /// Spawns a giver when the player is within 220 and not in the sky, in a dungeon or
        /// loading, and drops it beyond 280 or in a dungeon. The gap between 220 and 280 stops a
        /// giver from flickering at one boundary.
        /// </summary>
        void UpdateSideQuests()
        {
            SideQuestMigrate();
            if (sideGivers == null || gen == null || gen.realm != 0 || player == null)
                return;
            var p = player.transform.position;
            var pp = new Vector2(p.x, p.z);
            var ok = !inSky && !inDungeon && !loading;
            foreach (var g in sideGivers)
            {
                if (!g.ok)
                    continue;
                var d = (pp - g.spot).magnitude;
                if (g.npc == null)
                {
                    if (ok && d < 220f)
                        BuildSideGiver(g);
                }
                else if (d > 280f || inDungeon)
                    DropSideGiver(g);
            }
            UpdateSettlements(p);
        }
        void BuildSideGiver(SideGiver g)
        {
            var sp = NpcStandSpot(g.spot);
            // Seeding with lookSeed gives a giver the same appearance every time it respawns.
            var look = CharacterLook.RandomAny(new System.Random(g.lookSeed));
            var gg = g;
            var n = MakeNpc(g.name, g.role, sp, look, () => OpenSideGiverDialog(gg));
            // If MakeNpc fails, g.npc stays null and the next update tries again.
            if (n == null)
                return;
            // The model turns toward the face point unless that point is within 0.1 units of the
            // stand spot.
            var fd = new Vector3(g.face.x - sp.x, 0, g.face.y - sp.z);
            if (n.model != null && fd.sqrMagnitude > 0.01f)
                n.model.root.rotation = Quaternion.LookRotation(fd.normalized);
            g.npc = n;
        }
        void DropSideGiver(SideGiver g)
        {
            var n = g.npc;
            g.npc = null;
            // The is-null test ignores Unity's destroyed-object equality, so a destroyed NPC is
            // still removed from npcs before the == null test returns early.
            if (n is null)
                return;
            npcs.Remove(n);
            if (n == null)
                return;
            var t = n.transform;
            // Iterating backwards keeps RemoveAt from skipping the entry after each removal.
            for (var i = interactables.Count - 1; i >= 0; i--)
                if (interactables[i].npcT == t)
                    interactables.RemoveAt(i);
            Destroy(n.gameObject);
        }
        Vector3 GiverPos(SideGiver g)
        {
            if (g.npc != null)
                return g.npc.transform.position;
            // Without a live NPC the position is the ground height at the spot, or 0 when there is
            // no world generator.
            return new Vector3(g.spot.x, gen != null ? gen.Ground(g.spot.x, g.spot.y) : 0f, g.spot.y);
        }
        /// <summary>
        /// An active quest takes priority; otherwise the first quest in list order that is not done
        /// is returned, and null means everything is finished.
        /// </summary>
        SqDef SideCurrent(SideGiver g)
        {
            foreach (var q in g.quests)
                if (Save.sqActive.Contains(q.id))
                    return q;
            foreach (var q in g.quests)
                if (!Save.sqDone.Contains(q.id))
                    return q;
            return null;
        }
        static long NowUnix => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        /// <summary>
        /// Returns the seconds left, capped at CraftCooldownSec so a stored time far in the future
        /// never shows more than one period; it is 0 when no entry exists or the time has passed.
        /// </summary>
        long CraftCooldownLeft(string id)
        {
            var s = Save.craftCdId.IndexOf(id);
            if (s < 0 || s >= Save.craftCdAt.Count)
                return 0;
            var r = Save.craftCdAt[s] - NowUnix;
            return r > 0 ? Math.Min(r, CraftCooldownSec) : 0;
        }
        void SetCraftCooldown(string id)
        {
            var at = NowUnix + CraftCooldownSec;
            var i = Save.craftCdId.IndexOf(id);
            // When the id exists but has no matching time (the lists are out of step), the id is
            // removed and re-added with its time at the end, so the two lists line up again.
            if (i >= 0 && i < Save.craftCdAt.Count)
                Save.craftCdAt[i] = at;
            else
            {
                if (i >= 0)
                    Save.craftCdId.RemoveAt(i);
                Save.craftCdId.Add(id);
                Save.craftCdAt.Add(at);
            }
        }
        bool CraftReqOk(SqDef q)
        {
            var req = q.wood ? ChopReq(q.mat) : MineReq(q.mat);
            // The owned tool tier must reach the tool requirement; wood quests also need the
            // lumber level, and mining has no level check here.
            if ((q.wood ? Save.axeOwned : Save.pickaxeOwned) < req)
                return false;
            return !(q.wood && Save.lumberLevel < WoodReqLevel(q.mat));
        }
        string CraftReqWhy(SqDef q)
        {
            var req = q.wood ? ChopReq(q.mat) : MineReq(q.mat);
            // Returns an empty string when CraftReqOk would pass; the tool reason takes precedence
            // over the level reason.
            return (q.wood ? Save.axeOwned : Save.pickaxeOwned) < req
                ? "Para este ser" + "viço você precisa de " + ToolName(q.wood, req) + ". A Ferreira Hana, em Himmelstor, forja ferramentas melhores."
                : q.wood && Save.lumberLevel < WoodReqLevel(q.mat)
                    ? "Para este serviço você precisa de lenhador nível " + WoodReqLevel(q.mat) + "."
                    : "";
        }
        Color SideGiverColor(SideGiver g)
        {
            // A craft giver shows grey while its quest is in progress, green when it is ready to
            // turn in, and when inactive, green only if it is off cooldown and the requirements
            // are met.
            if (g.craft)
            {
                var q = g.quests[0];
                var i = Save.sqActive.IndexOf(q.id);
                if (i >= 0)
                    return SqProg(i) < q.count ? QuestGrey : CraftGreen;
                return CraftCooldownLeft(q.id) <= 0 && CraftReqOk(q) ? CraftGreen : QuestGrey;
            }
            // A giver with nothing left is clear; an active quest is grey until complete, then
            // blue; an offer is grey while the player is under the required level.
            var c = SideCurrent(g);
            if (c == null)
                return Color.clear;
            var k = Save.sqActive.IndexOf(c.id);
            if (k >= 0)
                return SqProg(k) < c.count ? QuestGrey : SideBlue;
            return Save.level < SqReqLevel(c) ? QuestGrey : SideBlue;
        }
        bool SideGiverByName(string name, out SideGiver g)
        {
            EnsureSide();
            return sideByName.TryGetValue(name, out g);
        }
        bool SideGiverWants(string name)
        {
            if (!SideGiverByName(name, out var g))
                return false;
            var c = SideGiverColor(g);
            // A giver wants the player exactly when there is something to accept or turn in.
            return c == SideBlue || c == CraftGreen;
        }
        /// <summary>
        /// Branches are checked in order: nothing left shows thanks, an active quest shows turn-in
        /// or progress, a gather quest without the required tools explains why, an under-level
        /// player is told to return, and otherwise the quest is offered.
        /// </summary>
        void OpenSideGiverDialog(SideGiver g)
        {
            if (g == null)
                return;
            if (g.craft)
            {
                OpenCraftGiverDialog(g);
                return;
            }
            var d = new Dialog { title = g.name, color = SideBlue };
            var q = SideCurrent(g);
            if (q == null)
            {
                d.text = g.thanks;
                d.Add("Até mais", Close);
                dialog = d;
                return;
            }
            var prog = Save.sqActive.IndexOf(q.id);
            if (prog >= 0)
            {
                var cur = SqProg(prog);
                if (cur >= q.count)
                {
                    d.text = "<b>" + q.title + "</b>\n" + (q.done ?? "Excelente trabalho! Aqui está o combinado.");
                    d.Add("Receber recompensa (" + q.rewardText + ")", () =>
                    {
                        SqTurnIn(q);
                        // Reopening after the turn-in shows the giver's next quest, or thanks, at
                        // once.
                        OpenSideGiverDialog(g);
                    }).F();
                }
                else
                {
                    d.text = "<b>" + q.title + "</b>  (" + cur + "/" + q.count + ")\n" + q.intro;
                    d.Add("Pode deixar!", Close).F();
                }
            }
            else if (q.gather && !CraftReqOk(q))
            {
                d.text = g.greet + "\n\n<b>" + q.title + "</b>\n" + q.intro + "\n\n" + CraftReqWhy(q);
                d.Add("Até mais", Close);
            }
            else if (Save.level < SqReqLevel(q))
            {
                d.text = g.greet + "\n\nTenho um trabalho para você, mas é perigoso demais por enquanto. "
                    + "Volte quando estiver no nível " + SqReqLevel(q).ToString() + ".";
                d.Add("Até mais", Close);
            }
            else
            {
                // The label reads coleta for gather quests and purificação for purify quests;
                // otherwise it names the target zone.
                var tp = q.gather ? "coleta" : q.purify ? "purificação" : Zones.Name(q.zone);
                d.text = g.greet + "\n\n<b>" + q.title + "</b>  (" + tp + ", Nv " + q.lv + ")\n" + q.intro
                    + "\n\nObjetivo: " + SqGoal(q, 0) + ".\nRecompensa: " + q.rewardText + ".";
                d.Add("Aceitar missão", () =>
                {
                    SqAccept(q);
                    Close();
                }).F();
                d.Add("Agora não", Close);
            }
            dialog = d;
        }
        void OpenCraftGiverDialog(SideGiver g)
        {
            var q = g.quests[0];
            var d = new Dialog { title = g.name, color = CraftGreen };
            var prog = Save.sqActive.IndexOf(q.id);
            var obj = (q.wood ? "Corte " : "Minere ") + q.count + " " + q.what;
            if (prog >= 0)
            {
                var cur = SqProg(prog);
                if (cur >= q.count)
                {
                    d.text = "<b>" + q.title + "</b>\nIsso sim é trabalho bem feito! Aqui está a sua parte.";
                    d.Add("Receber recompensa (" + q.rewardText + ")", () =>
                    {
                        SqTurnIn(q);
                        OpenCraftGiverDialog(g);
                    }).F();
                }
                else
                {
                    d.text = "<b>" + q.title + "</b>  (" + cur + "/" + q.count
                        + ")\n" + obj + " aqui por perto. A recompensa chega sozinha quando terminar!";
                    d.Add("Pode deixar!", Close).F();
                }
                dialog = d;
                return;
            }
            var cd = CraftCooldownLeft(q.id);
            if (cd > 0)
            {
                // The remaining seconds are split into hours and minutes; for example, 5430
                // seconds shows 1h 30min.
                d.text = g.greet + "\n\nPor hoje está ótimo, obrigado! Volte em " + (cd / 3600) + "h " + (cd % 3600 / 60)
                    + "min que eu vou precisar de mais.";
                d.Add("Até mais", Close);
            }
            else if (!CraftReqOk(q))
            {
                d.text = g.greet + "\n\n" + q.intro + "\n\n" + CraftReqWhy(q);
                d.Add("Até mais", Close);
            }
            else
            {
                d.text = g.greet + "\n\n<b>" + q.title + "</b>  (missão de ofício)\n" + q.intro
                    + "\n\nObjetivo: " + obj + ".\nRecompensa: " + q.rewardText + ".\nPode ser repetida uma vez por dia.";
                d.Add("Aceitar missão", () =>
                {
                    SqAccept(q);
                    Close();
                }).F();
                d.Add("Agora não", Close);
            }
            dialog = d;
        }
        /// <summary>
        /// Accepting the same quest twice does nothing. sqProg is trimmed or padded to sqActive's
        /// length before the append, so the new quest's progress lands at its own index.
        /// </summary>
        void SqAccept(SqDef q)
        {
            if (Save.sqActive.Contains(q.id))
                return;
            while (Save.sqProg.Count > Save.sqActive.Count)
                Save.sqProg.RemoveAt(Save.sqProg.Count - 1);
            while (Save.sqProg.Count < Save.sqActive.Count)
                Save.sqProg.Add(0);
            Save.sqActive.Add(q.id);
            Save.sqProg.Add(0);
            Save.sqTrack = q.id;
            // The new quest becomes tracked and is unhidden, and the save is written.
            Save.qHide.Remove("sq:" + q.id);
            Fx.Banner(q.craft ? "MISSÃO DE OFÍCIO" : "MISSÃO SECUNDÁRIA", q.title, q.craft ? CraftGreen : SideBlue, 2.4f);
            Sfx.Play(Snd.Gong, 0.6f, 1.2f);
            WorldSave.Save();
        }
        void SqTurnIn(SqDef q)
        {
            var i = Save.sqActive.IndexOf(q.id);
            // Only an active quest with full progress can be turned in, so a repeated click does
            // nothing.
            if (i < 0 || SqProg(i) < q.count)
                return;
            // The id and its progress are removed at the same index to keep the two lists
            // parallel.
            Save.sqActive.RemoveAt(i);
            if (i < Save.sqProg.Count)
                Save.sqProg.RemoveAt(i);
            var tint = q.craft ? CraftGreen : SideBlue;
            // Craft quests grant skill XP, their materials and a cooldown, and are never added to
            // sqDone, so they can repeat; other quests go into sqDone once.
            if (q.craft)
            {
                if (q.wood)
                    GainLumberXp(q.craftXp);
                else
                    GainMineXp(q.craftXp);
                Save.mats[q.mat] += q.matN;
                GainPop(q.mat, q.matN);
                Save.mats[q.bonusMat] += q.bonusN;
                GainPop(q.bonusMat, q.bonusN);
                SetCraftCooldown(q.id);
                Save.craftQuestsDone++;
            }
            else
            {
                if (!Save.sqDone.Contains(q.id))
                    Save.sqDone.Add(q.id);
                BuildOnQuestDone();
            }
            if (q.gold > 0)
            {
                Save.gold += q.gold;
                if (player != null)
                    Fx.Text("+" + q.gold + " Ygras", player.transform.position + (Vector3.up * 2.2f), tint, 1f, 1.3f);
            }
            if (q.xp > 0)
                GainXp(q.xp);
            if (q.id == GliderQuest)
                GiveGlider("A Mercadora Isolde te deu o planador do amigo inventor.");
            // Tracking moves to the first remaining active quest, or to an empty string when none
            // is left.
            if (Save.sqTrack == q.id)
                Save.sqTrack = Save.sqActive.Count > 0 ? Save.sqActive[0] : "";
            sqAnchorQ = null;
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0.06f);
            WorldSave.Save();
        }
        /// <summary>
        /// Advances each active kill quest that the dead monster matches. Completed quests are
        /// collected in sqDoneNow and handled together by SqFinishPending after the loop.
        /// </summary>
        void SideQuestOnKill(MonsterDef d, Vector3 pos)
        {
            if (d == null)
                return;
            for (var i = 0; i < Save.sqActive.Count; i++)
            {
                var q = SqGet(Save.sqActive[i]);
                if (q == null || (q.craft || q.gather || q.purify))
                    continue;
                // A monster matches by definition id, or by being in the quest's zone with a name
                // that starts with the quest monster name plus a space. For example, "Wolf"
                // matches "Wolf Alpha" but not "Wolfling".
                if (d.id != q.DefId && !(d.zone == q.zone && d.name != null && q.monster != null && d.name.StartsWith(q.monster + " ", StringComparison.Ordinal)))
                    continue;
                var cur = SqProg(i);
                // A full quest is skipped. On loot quests a kill counts only when the roll is at
                // most lootP, so a lootP of 0.25 advances about a quarter of kills.
                if (cur >= q.count || (q.loot != null && rng.NextDouble() > q.lootP))
                    continue;
                SetSqProg(i, ++cur);
                if (q.loot != null)
                {
                    Fx.Text("+1 " + q.loot, pos + (Vector3.up * 2.9f), new Color(RollTime, 0.9f, 1f), 0.8f, 1.3f);
                    Sfx.Play(Snd.Loot, 0.4f, 1.3f);
                }
                if (cur >= q.count)
                    sqDoneNow.Add(q);
                else
                    Fx.Text(q.title + "  " + cur + "/" + q.count, pos + (Vector3.up * 3.5f), SideBlue, 0.85f, 1.4f);
            }
            SqFinishPending();
        }
    }
}
