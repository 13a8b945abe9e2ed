/*
 * Runs the bag items of survivors mode, from loot rolls and pickups to the visuals around the
 * player and each item's passive effect. BagRollItem packs an item index and grade into one int,
 * BagDropItemOrb unpacks it into a world orb, and BagGiveItem credits the item into the per-index
 * arrays bagN and bagPw, updates bagRecent and rebuilds the visuals. Each frame BagItemsTick
 * animates those visuals and then runs ItemsTickInner inside HostRec, where each item index is
 * gated by its own countdown in bagItemT. BagItemOnHit and BagItemOnKill add the item effects
 * triggered by combat events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Credits one copy of an item. Both counters and the recent list change before ApplyStats
        /// and RebuildItemVisuals run, so stats and orbiting models reflect the new item.
        /// </summary>
        void BagGiveItem(int id, int grade, Vector3 at)
        {
            // An out-of-range index gives nothing and plays no effects.
            if (id < 0 || id >= BagItems.Length) return;
            // Grade indexes the four-entry GradeGain and GradeColors lookups, so it is clamped to
            // 0..3 first.
            grade = Mathf.Clamp(grade, 0, 3);
            bagN[id]++;
            bagPw[id] += GradeGain[grade];
            // Remove then Add moves a repeated item to the end, so bagRecent holds each id at most
            // once in pickup order.
            bagRecent.Remove(id); bagRecent.Add(id);
            // Keeps only the eight most recent items, dropping the oldest; this list alone decides
            // which models orbit the player.
            if (bagRecent.Count > 8) bagRecent.RemoveAt(0);
            ApplyStats();
            // Stamps the pickup time, item and grade, which the toast display reads.
            bagToastT = Time.unscaledTime; bagToastId = id; bagToastGrade = grade;
            var d = BagItems[id]; var gc = GradeColors[grade];
            Fx.Burst(at + Vector3.up * 1.2f, gc, 20, 6, 0.12f, UltPerHit, 2f, 0.6f);
            Fx.Ring(at + Vector3.up * 0.2f, 0.4f, gc, 18, 6f, 0.05f, 0.18f, 0.4f);
            // Grades 2 and 3 play the loot sound at a higher pitch.
            Sfx.Play(Snd.Loot, 0.7f, grade >= 2 ? 1.25f : 1.05f, 0f);
            Sfx.Play(d.legendary ? Snd.Drum : Snd.Lootable, 0.45f, 1.2f, 0f);
            if (player != null)
                BagFx.Say(player.transform, d.legendary ? "É LENDÁRIO!!" : RandomItemLine(), gc, 1.4f, 2.7f);
            // Passes null when the player has no model root.
            if (player != null) BagSquash.Play(player.model != null ? player.model.root : null, -0.15f, 0.25f);
            RebuildItemVisuals();
        }

        /// <summary>
        /// Picks a uniformly random line from ItemLines.
        /// </summary>
        static string RandomItemLine() { return ItemLines[UnityEngine.Random.Range(0, ItemLines.Length)]; }

        // itens lendários caem menos (peso 0.25 contra 1)
        int BagRollItem(int minGrade)
        {
            // Weighted pick: with three items, one legendary, the total is 2.25; a roll of 1.5
            // drops to 0.5 after item 0 and to -0.5 at item 1, so item 1 wins.
            float tw = 0f; foreach (var d in BagItems) tw += d.legendary ? .25f : 1f;
            float roll = (float)rng.NextDouble() * tw;
            // If the roll never reaches zero within the loop, the result falls back to item 0.
            int id = 0;
            for (int i = 0; i < BagItems.Length; i++)
            {
                roll -= BagItems[i].legendary ? .25f : 1f;
                if (roll <= 0f) { id = i; break; }
            }
            // The rolled grade is raised to minGrade when lower.
            int g = Mathf.Max(minGrade, RollGrade());
            // For example, item 5 at grade 2 encodes as 5*4+2 = 22; BagDropItemOrb recovers 22/4 =
            // 5 and 22%4 = 2.
            return id * 4 + g; // codifica item+raridade num int do orb
        }

        /// <summary>
        /// Spawns a pickup orb from a value packed by BagRollItem; the orb's gear field keeps the
        /// packed value.
        /// </summary>
        void BagDropItemOrb(Vector3 p, int val)
        {
            // Clamping keeps a malformed value from indexing past BagItems or GradeColors.
            int id = Mathf.Clamp(val / 4, 0, BagItems.Length - 1);
            int g = Mathf.Clamp(val % 4, 0, 3);
            var d = BagItems[id]; var gc = GradeColors[g];
            // The stand floats 0.85 above the terrain height at that spot.
            var st = VoxelFactory.Pivot(root, new Vector3(p.x, GroundY(p.x, p.z) + 0.85f, p.z), "Item");
            var inner = VoxelFactory.Pivot(st, Vector3.zero, "Modelo");
            inner.localScale = Vector3.one * 0.85f;
            d.build(inner);
            // A flat square under the model in the grade colour.
            VoxelFactory.Cube(st, new Vector3(0, -0.6f, 0), new Vector3(0.7f, 0.04f, 0.7f), gc, true, false, false, "v"); // anel da raridade
            // A tall thin beam above the orb, in the grade colour with alpha forced to 1.
            VoxelFactory.Cube(st, new Vector3(0, 2.6f, 0), new Vector3(0.08f, 5f, 0.08f), new Color(gc.r, gc.g, gc.b, 1f), true, false, false, "v");
            AddOrb(new Orb { t = st, gear = val });
        }

        /// <summary>
        /// Destroys all orbiting models plus the pineapple, plant and blade objects and nulls their
        /// fields, so a later RebuildItemVisuals or Blender builds them afresh.
        /// </summary>
        void ClearItemVisuals()
        {
            foreach (var t in itemVis) if (t != null) Destroy(t.gameObject);
            itemVis.Clear();
            if (pineVis != null) Destroy(pineVis.gameObject);
            if (plantVis != null) Destroy(plantVis.gameObject);
            if (bladeVis != null) Destroy(bladeVis.gameObject);
            pineVis = plantVis = bladeVis = null;
        }

        /// <summary>
        /// Rebuilds the orbiting models from bagRecent. The pineapple and plant pets are created
        /// only when their field is null, so they survive repeated rebuilds.
        /// </summary>
        void RebuildItemVisuals()
        {
            if (root == null) return;
            foreach (var t in itemVis) if (t != null) Destroy(t.gameObject);
            itemVis.Clear();
            foreach (int id in bagRecent)
            {
                // abacaxi e planta têm visual próprio, abaixo
                if (id == 6 || id == 22) continue;
                var orbit = VoxelFactory.Pivot(root, Vector3.zero, "ItemVoa");
                var m = VoxelFactory.Pivot(orbit, Vector3.zero, "Modelo");
                // Orbiting copies are drawn at 0.38 scale, smaller than the 0.85 used on dropped
                // orbs.
                m.localScale = Vector3.one * 0.38f;
                BagItems[id].build(m);
                itemVis.Add(orbit);
            }
            if (bagN[6] > 0 && pineVis == null)
            {
                pineVis = VoxelFactory.Pivot(root, Vector3.zero, "AbacaxiPet");
                BagProps.Pineapple(VoxelFactory.Pivot(pineVis, Vector3.zero, "m"), 0.75f);
                // Adds two small black cubes, mirrored left and right, to the pineapple.
                foreach (float ex in new[] { -0.07f, 0.07f })
                    VoxelFactory.Cube(pineVis, new Vector3(ex, 0.05f, 0.18f), new Vector3(0.06f, 0.07f, 0.02f), Color.black, false, false, false, "v");
            }
            // The plant starts at the player's position, and plantPos seeds the follow logic in
            // UpdateItemVisuals.
            if (bagN[22] > 0 && plantVis == null && player != null)
            {
                plantVis = VoxelFactory.Pivot(root, player.transform.position, "PlantaPet");
                BagItems[22].build(VoxelFactory.Pivot(plantVis, Vector3.up * 0.3f, "m"));
                plantPos = player.transform.position;
            }
        }

        /// <summary>
        /// Moves every item visual relative to the player each frame; runs before the effects so
        /// positions such as pineVis.position are current when damage is checked.
        /// </summary>
        void UpdateItemVisuals(float dt)
        {
            if (player == null) return;
            var pp = player.transform.position;
            float t = Time.time;
            for (int i = 0; i < itemVis.Count; i++)
            {
                var o = itemVis[i]; if (o == null) continue;
                // Spaces the orbiters evenly; with four of them the offsets are 90 degrees apart,
                // and the whole ring turns at 0.9 rad/s.
                float ang = t * 0.9f + i * (Mathf.PI * 2f / itemVis.Count);
                o.position = pp + new Vector3(Mathf.Cos(ang) * 1.15f, 1.9f + Mathf.Sin(t * 2.2f + i) * 0.12f, Mathf.Sin(ang) * 1.15f);
                o.rotation = Quaternion.Euler(0, t * 90f + i * 40f, Mathf.Sin(t * 3f + i) * 10f);
            }
            if (pineVis != null)
            {
                // The pineapple circles at 2.4 rad/s on a radius that grows by 0.15 for each unit
                // of IP(6), bouncing by up to 0.3.
                float ang = t * 2.4f, r = 2.1f + 0.15f * IP(6);
                pineVis.position = pp + new Vector3(Mathf.Cos(ang) * r, 0.7f + Mathf.Abs(Mathf.Sin(t * 6f)) * 0.3f, Mathf.Sin(ang) * r);
                pineVis.rotation = Quaternion.Euler(0, -ang * Mathf.Rad2Deg, 0);
            }
            if (plantVis != null)
            {
                // segue o jogador, um pouco atrás
                var target = pp - Combat.Flat(player.facing).normalized * 1.6f + Vector3.right * 0.8f;
                // The plant stays put until it is more than 3 units (squared distance 9) from its
                // target, then eases toward it.
                if ((plantPos - target).sqrMagnitude > 9f)
                    plantPos = Vector3.Lerp(plantPos, target, Mathf.Clamp01(dt * 3f));
                // Snaps the plant to terrain height after moving on the ground plane.
                plantPos.y = GroundY(plantPos.x, plantPos.z);
                plantVis.position = plantPos;
            }
            if (bladeVis != null)
            {
                bladeVis.position = pp + Vector3.up * 0.9f;
                // The blades spin at 900 degrees per second while visible.
                bladeVis.Rotate(0, 900f * dt, 0);
            }
        }

        /// <summary>
        /// Builds a hit credited to the player with the given damage, stun and effect colour;
        /// knockback is left for callers to set.
        /// </summary>
        HitInfo ItemHit(float dmg, float stun, Color c)
            => new HitInfo { attacker = player, damage = dmg, stun = stun, fxColor = c };

        /// <summary>
        /// Per-item cooldown: counts bagItemT[id] down and returns true once it reaches zero, then
        /// resets it to the full interval with any overshoot discarded. When the item is not owned
        /// the timer is untouched.
        /// </summary>
        bool ItemTick(int id, float every, float dt)
        {
            if (bagN[id] <= 0) return false;
            bagItemT[id] -= dt;
            if (bagItemT[id] > 0f) return false;
            bagItemT[id] = every;
            return true;
        }

        // upgrade acelera/reforça
        float Faster(int id, float baseCd) => baseCd / Mathf.Min(2.5f, 1f + 0.25f * (IP(id) - 1f));
        /// <summary>
        /// Damage multiplier: IP(id) = 3 gives 1.6, and values at or below 1 give 1.
        /// </summary>
        float Stronger(int id) => 1f + 0.3f * Mathf.Max(0f, IP(id) - 1f);

        /// <summary>
        /// Returns the enemy nearest p by full 3D distance, strictly inside r, or null when none is
        /// in range.
        /// </summary>
        Fighter NearestMob(Vector3 p, float r)
        {
            Fighter best = null; float bd = r * r;
            foreach (var m in Combat.Enemies(player))
            {
                float d = (m.transform.position - p).sqrMagnitude;
                if (d < bd) { bd = d; best = m; }
            }
            return best;
        }

        void BagItemsTick(float dt)
        {
            // No item effects or visual updates while the player is missing, dead or downed.
            if (player == null || !player.IsAlive || downed) return;
            UpdateItemVisuals(dt);
            // The position is captured before HostRec so the effects use this frame's position.
            var pp = player.transform.position;
            HostRec(() => ItemsTickInner(dt, pp));
        }

        /// <summary>
        /// Runs every owned item's effect for one frame, each gated by its own ItemTick interval.
        /// </summary>
        void ItemsTickInner(float dt, Vector3 pp)
        {
            // 0 aura que deixa lento quem está perto
            if (ItemTick(0, 0.5f, dt))
            {
                float rr = 3.0f + 0.5f * IP(0);
                foreach (var m in Combat.Enemies(player))
                    if (Combat.Flat(m.transform.position - pp).magnitude < rr && !m.remoteMob) m.Slow(0.7f);
                // The ring effect shows on about 30% of the slow pulses.
                if (UnityEngine.Random.value < 0.3f)
                    Fx.Ring(pp, rr * 0.9f, BagItems[0].col, 24, 0.5f, 0.1f, 0.12f, 0.6f);
            }
            // 1 seringa: tiro teleguiado no inimigo mais perto
            if (ItemTick(1, Faster(1, 3.2f), dt))
            {
                var seg = NearestMob(pp, 14f);
                if (seg != null)
                {
                    var fr = pp + Vector3.up * 1.8f;
                    var pr = BagProj.Fire(player, BagKind.Needle, fr,
                        (seg.transform.position + Vector3.up - fr).normalized * 20f,
                        ItemHit(PassiveDmg(10) * Stronger(1), 0.25f, BagItems[1].col), 1.6f, 1f);
                    pr.homing = 400f; pr.radius = 0.5f; pr.kb = 5f;
                    pr.onHit = f => Sfx.Play(Snd.Slap, 0.4f, UnityEngine.Random.Range(1.0f, 1.2f));
                    pr.Send();
                }
            }
            // 3 onda em volta do jogador
            if (ItemTick(3, Faster(3, 4.0f), dt))
            {
                // A damage pulse of radius 4 centred on the player.
                Combat.Radial(player, pp, 4.0f, ItemHit(PassiveDmg(4) * Stronger(3), 0.1f, BagItems[3].col), 14f);
                Fx.Ring(pp + Vector3.up * 0.8f, 0.5f, new Color(0.8f, 0.95f, 1f), 26, 9f, 0f, 0.15f, 0.35f);
                Sfx.Play(Snd.Wind, 0.4f, 1.6f);
            }
            // 5 explosão no inimigo mais perto
            if (ItemTick(5, Faster(5, 8f), dt))
            {
                var alvo = NearestMob(pp, 12f);
                if (alvo != null)
                {
                    var ap = alvo.transform.position;
                    Combat.Radial(player, ap, 3.2f, ItemHit(PassiveDmg(18) * Stronger(5), 0.4f, BagItems[5].col), 10f);
                    Fx.Shockwave(ap, 3.2f, BagItems[5].col, 1f);
                    Fx.Burst(ap + Vector3.up * 0.5f, Color.white, 14, 7f, 0.16f, 0.7f, 2f, 1.4f);
                    Sfx.Play(Snd.Explosion, 0.5f, 1.4f);
                    if (UnityEngine.Random.value < 0.4f)
                        BagFx.Boom(ap + Vector3.up * 1.6f, "PSSSHH-BUM!", BagItems[5].col, 0.9f);
                }
            }
            // 6 abacaxi: dano de toque enquanto orbita
            if (bagN[6] > 0 && pineVis != null)
                if (ItemTick(6, 0.2f, dt))
                {
                    var pv = pineVis.position;
                    foreach (var m in Combat.Enemies(player))
                    {
                        if (Combat.Flat(m.transform.position - pv).magnitude > 1.0f + m.bodyRadius) continue;
                        float lt;
                        // Each enemy can be hit by the pineapple at most once per UltPerHit
                        // seconds, tracked by Time.time in pineHitT.
                        if (pineHitT.TryGetValue(m, out lt) && Time.time - lt < UltPerHit) continue;
                        pineHitT[m] = Time.time;
                        var h = ItemHit(PassiveDmg(7) * Stronger(6), 0.15f, BagItems[6].col);
                        h.attacker = player;
                        // Knockback points away from the player, not from the pineapple.
                        h.knockback = Combat.Flat(m.transform.position - pp).normalized * 6f;
                        m.TakeHit(h);
                    }
                    // Clearing past 300 entries bounds the dictionary, and also resets every
                    // enemy's pineapple cooldown.
                    if (pineHitT.Count > 300) pineHitT.Clear();
                }
            // 11 lampejo: atordoa em volta
            if (ItemTick(11, Faster(11, 5f), dt))
            {
                // The stun grows by 0.1 for each unit of IP(11), while damage gets no Stronger
                // multiplier.
                Combat.Radial(player, pp, 5f, ItemHit(PassiveDmg(3), 0.4f + 0.1f * IP(11), BagItems[11].col), 2f);
                Fx.GlowAt(pp + Vector3.up * 2.0f, new Color(1f, 0.98f, 0.8f), 12f, 3f, 0.2f);
                Fx.Burst(pp + Vector3.up * 2.0f, new Color(1f, 0.98f, 0.8f), 10, 6f, 0.12f, 0.2f, 0f, 0.6f);
                Sfx.Play(Snd.Zap, 0.3f, 2f);
            }
            // 17 parado regenera vida
            if (bagN[17] > 0 && player.cmd.move.sqrMagnitude < 0.01f && player.hp < player.maxHp)
                player.hp = Mathf.Min(player.maxHp, player.hp + player.maxHp * Mathf.Min(0.03f, 0.01f * IP(17)) * dt);
            // 22 planta morde o inimigo mais perto
            if (bagN[22] > 0 && plantVis != null && ItemTick(22, Faster(22, 1.2f), dt))
            {
                // Targets are searched around the plant's own position, not the player's.
                var presa = NearestMob(plantPos, 4.5f);
                if (presa != null)
                {
                    var h = ItemHit(PassiveDmg(10) * Stronger(22), 0.2f, BagItems[22].col);
                    h.knockback = Vector3.zero;
                    presa.TakeHit(h);
                    Fx.Burst(presa.transform.position + Vector3.up, new Color(0.4f, 0.85f, 0.35f), 6, 4f, 0.1f, 0.3f, 6f, 0.6f);
                    BagSquash.Play(plantVis, -0.4f, 0.2f);
                    if (UnityEngine.Random.value < 0.3f) Sfx.Play(Snd.Munch, 0.35f, 1.4f);
                }
            }
            // 23 lâminas giratórias
            if (ItemTick(23, Faster(23, 6f), dt))
                StartCoroutine(Blender());
            // 24 rastro molhado que deixa lento
            if (ItemTick(24, 1.4f, dt) && player.cmd.move.sqrMagnitude > 0.2f)
            {
                // Places the puddle one unit behind the player's facing.
                var pv = pp - Combat.Flat(player.facing).normalized * 1f;
                AddEnemySlow(pv, 1.3f + 0.2f * IP(24), 3f, new Color(0.55f, 0.82f, 1f));
            }
            // 28 chinelo da mãe
            if (ItemTick(28, Faster(28, 7f), dt))
                StartCoroutine(MothersSlipper());
            // 29 congela em volta
            if (ItemTick(29, Faster(29, 7f), dt))
            {
                Combat.Radial(player, pp, 7f, ItemHit(PassiveDmg(20) * Stronger(29), 0.3f, BagItems[29].col), 6f);
                // Only non-remote enemies within 7 units plus body radius are frozen.
                foreach (var m in EnemiesNear(pp, 7f))
                    if (!m.remoteMob) m.Freeze(1f);
                Fx.Ring(pp, 0.6f, BagItems[29].col, 40, 14f, 0.2f, 0.35f, 0.6f);
                Fx.Burst(pp + Vector3.up * 1.5f, Color.white, 26, 8f, 0.14f, 0.9f, 2f, 0.6f);
                Sfx.Play(Snd.Freeze, 0.6f, 1f);
            }
        }

        /// <summary>
        /// Collects enemies whose flat distance to c is under r plus their body radius.
        /// </summary>
        List<Fighter> EnemiesNear(Vector3 c, float r)
        {
            var list = new List<Fighter>();
            foreach (var m in Combat.Enemies(player))
                if (Combat.Flat(m.transform.position - c).magnitude < r + m.bodyRadius) list.Add(m);
            return list;
        }

        // poça no chão que deixa lento
        void AddEnemySlow(Vector3 at, float r, float life, Color c)
        {
            // Sits the puddle just above the terrain.
            at.y = GroundY(at.x, at.z) + 0.04f;
            // The splat record is added even without root, only without a visual.
            var b = new BagSplat { p = at, life = life };
            if (root != null)
            {
                var pivotA2 = VoxelFactory.Pivot(root, at, "Molhado");
                VoxelFactory.Cube(pivotA2, Vector3.zero, new Vector3(r * 1.6f, 0.02f, r * 1.4f), c, false, false, false, "v");
                VoxelFactory.Cube(pivotA2, new Vector3(r * 0.25f, 0.005f, 0), new Vector3(r * 0.6f, 0.02f, r * 0.5f), Color.Lerp(c, Color.white, 0.5f), false, false, false, "v");
                b.t = pivotA2;
            }
            bagSplats.Add(b);
        }


        // lâminas giram em volta: dano a cada 0.25s
        System.Collections.IEnumerator Blender()
        {
            // Spins the blades for 1.5 s; the hit timer starts at zero, so the first pulse lands
            // at once and later ones every 0.25 s, about six in all.
            if (root == null || player == null) yield break;
            // The blade model is built once and reused, shown on start and hidden at the end.
            if (bladeVis == null)
            {
                bladeVis = VoxelFactory.Pivot(root, player.transform.position, "Laminas");
                for (int i = 0; i < 4; i++)
                {
                    // Four blades at 90 degree steps, 1.6 units out, each turned a further 20
                    // degrees.
                    var s = VoxelFactory.Cube(bladeVis, Quaternion.Euler(0, i * 90, 0) * new Vector3(0, 0, 1.6f), new Vector3(0.12f, 0.06f, 1.4f), new Color(0.9f, 0.93f, 1f), true, false, false, "v");
                    s.transform.localRotation = Quaternion.Euler(0, i * 90f + 20f, 0);
                }
            }
            bladeVis.gameObject.SetActive(true);
            Sfx.Play(Snd.Vortex, 0.35f, 2f);
            float t = 0f, hit = 0f;
            // Stops early if the player is gone or dead.
            while (t < 1.5f && player != null && player.IsAlive)
            {
                t += Time.deltaTime; hit -= Time.deltaTime;
                // The position is re-read at each pulse so the damage follows the player.
                if (hit <= 0f) { hit = 0.25f; var pp = player.transform.position; HostRec(() => Combat.Radial(player, pp, 2.9f, ItemHit(PassiveDmg(5) * Stronger(23), 0.1f, BagItems[23].col), 4f)); }
                yield return null;
            }
            if (bladeVis != null) bladeVis.gameObject.SetActive(false);
        }

        // chinelo da mãe: cai do céu no inimigo com mais vida por perto
        System.Collections.IEnumerator MothersSlipper()
        {
            // Drops a slipper on the enemy with the largest maxHp within 16 units.
            if (player == null) yield break;
            Fighter best = null; float bhp = 0f;
            var pp = player.transform.position;
            foreach (var m in Combat.Enemies(player))
                if ((Combat.Flat(m.transform.position - pp).magnitude <= 16f) && m.maxHp > bhp) { bhp = m.maxHp; best = m; }
            // With no target the cooldown is set to 1 s rather than the full interval, so it
            // searches again soon.
            if (best == null) { bagItemT[28] = 1f; yield break; } // caça de novo logo
            // The target position is saved so the strike still lands there if the target dies
            // during the delay.
            var b = best.transform.position;
            HostRec(() => Telegraph.Circle(b, 3.4f, 0.6f, new Color(1f, 0.85f, 0.3f)));
            BagFx.Say(player.transform, UnityEngine.Random.value < 0.5f ? "MÃÃÃE!" : "Ih, a mãe chegou...", new Color(1f, 0.85f, 0.3f), 1.4f, 2.7f);
            // Leaves 0.25 s between the warning circle and the strike.
            yield return new WaitForSeconds(0.25f);
            if (player == null) yield break;
            HostRec(() =>
            {
                var mb = best != null && best.IsAlive ? best.transform.position : b;
                // Fired from 16 units above the target, moving down at 6, with gravity 50 set
                // below.
                var ch = BagProj.Fire(player, BagKind.Slipper, mb + Vector3.up * 16f, Vector3.down * 6f,
                    ItemHit(PassiveDmg(60) * Stronger(28), 0.8f, new Color(1f, 0.85f, 0.3f)), 3f, 4.5f);
                ch.gravity = 50f;
                ch.explodeR = 3.4f;
                ch.explodeDmg = PassiveDmg(60) * Stronger(28);
                ch.kb = 16f;
                ch.radius = 1.2f;
                ch.spin = Vector3.zero;
                // On impact the callback plays the shockwave, camera shake, sound and text at the
                // end position.
                ch.onEnd = (pos) =>
                {
                    Fx.Shockwave(pos, 3.4f, new Color(1f, 0.85f, 0.3f), 1.4f);
                    Fx.Shake(0.4f, 0.2f);
                    Sfx.Play(Snd.Slap, 1f, 0.6f);
                    BagFx.Boom(pos + Vector3.up * 2.2f, "CHINELADA DA MÃE!", new Color(1f, 0.85f, 0.3f), 1.5f);
                };
                ch.Send();
            });
        }

        // chance de onda extra ao acertar
        void BagItemOnHit(Fighter victim)
        {
            // Has a chance per hit to add a small stunning wave at the victim.
            if (bagN[2] <= 0 || victim == null) return;
            // The chance is 6% per unit of IP(2), capped at 35%; for example IP(2) = 3 gives 18%.
            if (UnityEngine.Random.value > Mathf.Min(0.35f, 0.06f * IP(2))) return;
            var v = victim.transform.position;
            HostRec(() =>
            {
                Combat.Radial(player, v, 2.6f, ItemHit(PassiveDmg(4), 0.6f, BagItems[2].col), 3f);
                Fx.Ring(v + Vector3.up * 0.6f, 0.4f, BagItems[2].col, 18, 6f, 0f, 0.2f, 0.3f);
                Sfx.Play(Snd.Quack, 0.5f, UnityEngine.Random.Range(0.9f, 1.3f));
            });
            // The text pop is a separate 30% roll outside HostRec.
            if (UnityEngine.Random.value < 0.3f) BagFx.Boom(v + Vector3.up * 1.8f, "QUACK!", BagItems[2].col, 0.8f);
        }

        /// <summary>
        /// Kills count only while item 20 is owned; every 25th kill adds damage bonus.
        /// </summary>
        void BagItemOnKill()
        {
            if (bagN[20] <= 0) return;
            tamaKills++;
            if (tamaKills % 25 != 0) return;
            // The cap grows with IP(20); at IP(20) = 1 each 25 kills add 1% up to 20%.
            float cap = 0.2f * IP(20);
            if (tamaBonus >= cap) return;
            tamaBonus = Mathf.Min(cap, tamaBonus + 0.01f * Mathf.Max(1f, IP(20)));
            // ApplyStats runs only when the bonus actually changes.
            ApplyStats();
            if (player != null)
                BagFx.Say(player.transform, "Nham! +" + Mathf.RoundToInt(tamaBonus * 100) + "% de dano", BagItems[20].col, 1.3f, 2.7f);
        }

        /// <summary>
        /// Gets the icon from BagIcons under the key "i" plus the id, supplying a callback that
        /// builds the item's model.
        /// </summary>
        Texture2D ItemIcon(int id)
            => BagIcons.Get("i" + id, t => BagItems[id].build(t), new Vector3(-15f, 150f, -10f));
    }
}
