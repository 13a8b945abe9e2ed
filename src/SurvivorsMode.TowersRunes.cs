/*
 * Builds the voxel tower models that stand on camp pads, runs tower targeting and the homing bolts
 * towers fire, draws camp markers and the build or upgrade prompt, and formats the percentage text
 * on rune, crystal and stat cards. Each frame UpdateTowers counts down every built pad's cooldown,
 * finds the nearest live monster around the pad's crystal, and calls FireBolt, which spawns a bolt
 * under root and appends it to bolts. The same UpdateTowers pass then moves each bolt toward its
 * target and applies damage when it arrives. BuildTowerModel returns the crystal pivot through cr,
 * at the top of the model. Num, Arrow and the rune helpers turn fractional stats into percentage
 * strings with comma decimals.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---------------------------------------------------------------------
        //  TORRES — defesa nos acampamentos do mapa. Custam materiais da run e
        //  sobem até o nível 3 (mais anéis de runas e mais dano automático).
        //  No multiplayer, o dano delas só conta ao MESTRE.
        // ---------------------------------------------------------------------

        private static float BuildTowerModel(Transform t, int lv, Color col, out Transform cr)
        {
            Color H(string bn) => VoxelFactory.Hex(bn);
            // Level 3 switches the body, belt and rune colours to a second palette. Levels 1 and 2
            // share the first.
            Color body = lv >= 3 ? H("cec5b6") : H("756b56");      // super: calcário rente
            Color belt = lv >= 3 ? H("a8a49c") : H("5b4632");      // cinta de pedra desbastada
            Color rune = lv >= 3 ? H("5fc88a") : H("7ee0a8");      // runa viva
            Color dark = H("1c1814");
            Color wood = H("4e3420");
            Color gold = H("e8b84a");
            // Any level above 2, not only 3, falls through to the last accent colour in both
            // chains.
            Color boss = lv == 1 ? H("13241c") : lv == 2 ? H("47141c") : H("efe0c8");
            Color icy = lv == 1 ? H("f2ecdf") : lv == 2 ? H("dc6a36") : H("e8b84a");

            // zócalo octogonal
            Aem(t, new Vector3(0f, 0.55f, 0f), new Vector3(2.1f, PulseDelay, 2.1f), body, false);
            Aem(t, new Vector3(0f, 1.15f, 0f), new Vector3(2.3f, 0.16f, 2.3f), belt, false);
            // Four buttresses sit on the diagonals (45°, 135°, 225°, 315°) at radius 1.08. Each
            // one is yawed by its own angle so it lines up with the direction it stands in.
            for (int i = 0; i < 4; i++) { float ang = i * Mathf.PI * 0.5f + Mathf.PI * 0.25f; Aem(t, new Vector3(Mathf.Cos(ang) * 1.08f, 0.45f, Mathf.Sin(ang) * 1.08f), new Vector3(0.45f, 0.9f, 0.45f), belt, false, 0f, ang * Mathf.Rad2Deg, 0f); }
            // Six rune plates at 60° steps. Their heights cycle through 0.3, 0.55 and 0.8 via i %
            // 3, and the yaw of 90° minus the angle lays each plate along the ring.
            for (int i = 0; i < 6; i++) { float ang = i / 6f * Mathf.PI * 2f; Aem(t, new Vector3(Mathf.Cos(ang) * 1.06f, 0.3f + (i % 3) * 0.25f, Mathf.Sin(ang) * 1.06f), new Vector3(0.3f, 0.18f, 0.06f), rune, false, 0f, -ang * Mathf.Rad2Deg + 90f, 0f); }

            // progressY is the top of the tower body. The crystal pivot and rune rings are placed
            // one unit above it, and the method returns that same height.
            float progressY;
            // Only level 1 uses the square fort. Every other level, including values below 1,
            // builds the stacked-ring shaft.
            if (lv == 1)
            {
                // FORTE: fuste troncopiramidal e ameias
                progressY = 4.4f;
                foreach (var p in new[] { new Vector2(-0.7f, -0.7f), new Vector2(0.7f, -0.7f), new Vector2(-0.7f, 0.7f), new Vector2(0.7f, 0.7f) })
                    Aem(t, new Vector3(p.x, 2.7f, p.y), new Vector3(0.22f, 3.1f, 0.22f), dark, false);
                // Each face pivot is turned a further 90°, so one set of local offsets produces
                // all four sides: two braces tilted ±38° form an X, topped by a crossbar.
                for (int f = 0; f < 4; f++)
                {
                    Transform fc = VoxelFactory.Pivot(t, Vector3.zero, "Face");
                    fc.localRotation = Quaternion.Euler(0f, f * 90f, 0f);
                    Aem(fc, new Vector3(0f, 2.1f, 0.7f), new Vector3(0.12f, 1.9f, 0.1f), wood, false, 0f, 0f, 38f);
                    Aem(fc, new Vector3(0f, 2.1f, 0.7f), new Vector3(0.12f, 1.9f, 0.1f), wood, false, 0f, 0f, -38f);
                    Aem(fc, new Vector3(0f, 3.2f, 0.7f), new Vector3(1.5f, 0.12f, 0.1f), wood, false);
                }
                Aem(t, new Vector3(0f, 4.2f, 0f), new Vector3(2.2f, 0.2f, 2.2f), dark, false);
                // Scaling the rail size by |d.z| and |d.x| makes each rail run along its side. For
                // d = (1,0,0) the size is (0.1, 0.12, 2.2), spanning the z length at x = 1.05.
                for (int i = 0; i < 4; i++) { float a = i * Mathf.PI * 0.5f; Vector3 d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)); Aem(t, d * 1.05f + Vector3.up * 4.55f, new Vector3(Mathf.Abs(d.z) * 2.1f + 0.1f, 0.12f, Mathf.Abs(d.x) * 2.1f + 0.1f), wood, false); Aem(t, d * 1.05f + Vector3.up * 4.4f, new Vector3(0.1f, 0.4f, 0.1f), wood, false); }
                // Four roof tiers shrink by 0.55 each (2.3, 1.75, 1.2, 0.65). Even tiers use the
                // accent colour and odd ones a 20% darker shade.
                for (int i = 0; i < 4; i++)
                    Aem(t, new Vector3(0f, 5.5f + i * 0.28f, 0f), new Vector3(2.3f - i * 0.55f, 0.28f, 2.3f - i * 0.55f), i % 2 == 0 ? boss : Color.Lerp(boss, Color.black, 0.2f), false);
                foreach (var m in new[] { new Vector2(-0.9f, -0.9f), new Vector2(0.9f, -0.9f), new Vector2(-0.9f, 0.9f), new Vector2(0.9f, 0.9f) })
                    Aem(t, new Vector3(m.x, 4.95f, m.y), new Vector3(0.12f, 0.9f, 0.12f), wood, false);
                // The top tier is centred at 6.34 with half-height 0.14, so 6.7 puts the crystal
                // base just above the roof.
                progressY = 6.7f;
            }
            else
            {
                // CENTRAL: anéis de pedra empilhados, com runas entre os andares
                float floors = lv == 2 ? 5.2f : 6.4f;
                // Each floor is 0.5 tall. For example, 5.2 / 0.5 = 10.4 rounds to 10 rings at
                // level 2, and 6.4 / 0.5 = 12.8 rounds to 13 rings otherwise.
                int n = Mathf.RoundToInt(floors / 0.5f);
                for (int i = 0; i < n; i++)
                {
                    // Ring i spans from 1.25 + 0.5i to 1.75 + 0.5i and narrows by 0.025 per floor.
                    // Body and belt colours alternate.
                    Aem(t, new Vector3(0f, 1.25f + i * 0.5f + 0.25f, 0f), new Vector3(1.6f - i * 0.025f, 0.5f, 1.6f - i * 0.025f), i % 2 == 0 ? body : belt, false);
                    // A rune plate goes on floors 1, 4, 7 and 10 (i % 3 == 1), just outside the
                    // ring's +z face. Its x offset flips sign with the floor's parity.
                    if (i % 3 == 1) Aem(t, new Vector3((i % 2 == 0 ? 0.3f : -0.3f) * (1.6f - i * 0.025f), 1.25f + i * 0.5f + 0.25f, (1.6f - i * 0.025f) * 0.5f + 0.01f), new Vector3(0.35f, 0.22f, 0.03f), rune, false);
                }
                // The crown height comes from floors rather than from the rounded ring count: 6.45
                // at level 2 and 7.65 otherwise.
                float crownY = 1.25f + floors;
                for (int f = 0; f < 4; f++)
                {
                    Transform fc = VoxelFactory.Pivot(t, Vector3.zero, "Janela");
                    fc.localRotation = Quaternion.Euler(0f, f * 90f, 0f);
                    // The window pane takes the tower colour at level 3 and a fixed dark colour
                    // below that.
                    Aem(fc, new Vector3(0f, crownY * 0.62f, 0.78f), new Vector3(0.28f, 0.5f, 0.04f), lv >= 3 ? col : H("1a1a20"), true);
                    Aem(fc, new Vector3(0f, crownY * 0.62f + 0.3f, 0.79f), new Vector3(0.4f, 0.1f, 0.05f), belt, false);
                    if (lv >= 3) Aem(fc, new Vector3(0f, crownY * 0.35f, 0.785f), new Vector3(0.06f, crownY * 0.35f, 0.03f), gold, true);
                }
                Aem(t, new Vector3(0f, crownY + 0.12f, 0f), new Vector3(2.2f, 0.24f, 2.2f), belt, false);
                // Eight crown pieces sit at 45° steps on radius 0.98. Level 2 gets block merlons;
                // other levels get rune spikes with gold caps.
                for (int i = 0; i < 8; i++) { float a = i / 8f * Mathf.PI * 2f; Vector3 d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.98f; if (lv == 2) Aem(t, d + Vector3.up * (crownY + 0.45f), new Vector3(0.36f, 0.42f, 0.36f), body, false); else { Aem(t, d + Vector3.up * (crownY + 0.7f), new Vector3(0.14f, 0.9f, 0.14f), rune, false); Aem(t, d + Vector3.up * (crownY + 1.17f), new Vector3(0.22f, 0.06f, 0.22f), gold, false); } }
                // side takes only -1 and +1, mirroring a pair of banners on the +z face around x =
                // 0.
                for (int side = -1; side <= 1; side += 2)
                {
                    Aem(t, new Vector3(side * 0.45f, crownY - 0.9f, 0.82f), new Vector3(0.36f, 1.4f, 0.03f), icy, lv >= 3);
                    Aem(t, new Vector3(side * 0.45f, crownY - 1.65f, 0.82f), new Vector3(0.2f, 0.16f, 0.03f), icy, lv >= 3, 0f, 0f, 45f);
                    Aem(t, new Vector3(side * 0.45f, crownY - 0.75f, 0.84f), new Vector3(0.16f, 0.16f, 0.02f), lv >= 3 ? H("5f303c") : gold, true);
                }
                // Six roof tiers shrink by 0.32 each. The crystal base ends at crownY + 3.6 =
                // 10.05.
                if (lv == 2) { for (int i = 0; i < 6; i++) Aem(t, new Vector3(0f, crownY + 0.9f + i * 0.4f, 0f), new Vector3(2f - i * 0.32f, 0.4f, 2f - i * 0.32f), i % 2 == 0 ? boss : Color.Lerp(boss, Color.black, 0.25f), false); progressY = crownY + 3.6f; }
                else
                {
                    // Seven tiers alternate the accent colour and gold. progressY becomes crownY +
                    // 4.4 = 12.05.
                    for (int i = 0; i < 7; i++) Aem(t, new Vector3(0f, crownY + 1.3f + i * 0.42f, 0f), new Vector3(1.5f - i * 0.2f, 0.42f, 1.5f - i * 0.2f), i % 2 == 0 ? boss : gold, false);
                    // Five gems spiral around the shaft at radius 0.82, rising 0.9 per step from y
                    // = 2.
                    for (int i = 0; i < 5; i++) { float a = i / 5f * Mathf.PI * 2f; Aem(t, new Vector3(Mathf.Cos(a) * 0.82f, 2f + i * 0.9f, Mathf.Sin(a) * 0.82f), new Vector3(0.16f, 0.16f, 0.03f), col, true, 0f, -a * Mathf.Rad2Deg + 90f, 45f); }
                    progressY = crownY + 4.4f;
                }
            }
            // The lantern post near the front corner is added at every level.
            Aem(t, new Vector3(0.75f, 1.6f, 1.15f), new Vector3(0.1f, 0.6f, 0.1f), wood, false);
            Aem(t, new Vector3(0.75f, 1.95f, 1.15f), new Vector3(0.18f, 0.2f, 0.18f), H("f0b040"), true);

            // bulbo (ponta mira no topo — FireBolt parte daqui)
            cr = VoxelFactory.Pivot(t, new Vector3(0f, progressY + 1f, 0f), "Cristal");
            // The crystal scale grows 0.25 per level: 1.15, 1.4 and 1.65 for levels 1 to 3.
            float s = 0.9f + lv * 0.25f;
            Aem(cr, Vector3.zero, new Vector3(0.45f, 0.8f, 0.45f) * s, col, true, 0f, 45f, 0f);
            Aem(cr, new Vector3(0f, 0.55f * s, 0f), new Vector3(0.25f, 0.35f, 0.25f) * s, Color.Lerp(col, Color.white, 0.5f), true, 0f, 45f, 0f);
            Aem(cr, new Vector3(0f, -0.55f * s, 0f), new Vector3(0.25f, 0.35f, 0.25f) * s, Color.Lerp(col, Color.black, 0.2f), true, 0f, 45f, 0f);
            // The crystal spin speed is 60, 80 or 100 for levels 1 to 3.
            cr.gameObject.AddComponent<SurvSpin>().speed = 40f + lv * 20f;
            // lv - 1 rune rings are built: none at level 1, one at level 2 and two at level 3.
            for (int i2 = 0; i2 < lv - 1; i2++)
            {
                Transform ring = VoxelFactory.Pivot(t, new Vector3(0f, progressY + 1f, 0f), "AnelDeRunas");
                // The first ring lies flat. The second is tilted 70° on x and 20° on z so the two
                // rings cross.
                ring.localRotation = Quaternion.Euler(i2 == 0 ? 0f : 70f, 0f, i2 == 0 ? 0f : 20f);
                // The tilt stays on the outer pivot and the spinner goes on the inner "giro"
                // pivot, so the two rotations are kept separate.
                Transform rn = VoxelFactory.Pivot(ring, Vector3.zero, "giro");
                // Ring 0 has 10 cubes at radius 0.9, and ring 1 has 14 cubes at radius 1.25.
                int rc = 10 + i2 * 4; float rr = 0.9f + i2 * 0.35f;
                // Every third cube is white; the rest take the tower colour.
                for (int r2 = 0; r2 < rc; r2++) { float a = (float)r2 / rc * Mathf.PI * 2f; Aem(rn, new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr), new Vector3(0.12f, 0.12f, 0.12f), r2 % 3 == 0 ? Color.white : col, true, 0f, -a * Mathf.Rad2Deg, 45f); }
                // The two rings spin in opposite directions at different speeds.
                rn.gameObject.AddComponent<SurvSpin>().speed = i2 == 0 ? -60f : 90f;
            }

            // The returned height is where the crystal pivot was placed: progressY + 1 in t's
            // local space.
            return progressY + 1f;
        }

        private void UpdateTowers(float dt, Vector3 pp)
        {
            // With no camps there are no pads, and no build key is handled either.
            if (camps.Count == 0) return;
            // Pressing F tries to build only during play, when not paused, and with a living
            // player.
            if (st == St.Play && !paused && InputUtil.KeyDown(AVKey.F) && player != null && player.IsAlive) TryBuildTower(pp);
            // tierMult grows 12% per map tier step. For example, MapTier 1 and stageLevel 2 give 1
            // + 0.12 × 5 = 1.6.
            float tierMult = 1f + 0.12f * (MapTier * 3 + stageLevel);
            foreach (var c in camps)
            {
                // Torres
                foreach (var pad in c.pads)
                {
                    // Pads with level 0 are unbuilt, and pads without a crystal have no firing
                    // point.
                    if (pad.lv <= 0 || pad.crystal == null) continue;
                    pad.cd -= dt;
                    if (pad.cd > 0f) continue;
                    // Range is 24, 28 or 32 for levels 1 to 3. Seeding bestD with range squared
                    // means only monsters strictly inside the range can win, with no square roots
                    // needed.
                    float range = 20f + pad.lv * 4f;
                    Vector3 at = pad.crystal.position;
                    Fighter best = null; float bestD = range * range;
                    foreach (var f in fighters)
                    {
                        if (f == null || !f.isMonster || !f.IsAlive) continue;
                        float d = (f.transform.position - at).sqrMagnitude;
                        if (d < bestD) { bestD = d; best = f; }
                    }
                    // With no target, the pad checks again after 0.25 s instead of scanning every
                    // frame.
                    if (best == null) { pad.cd = 0.25f; continue; }
                    // Fire interval per level: PulseDelay for level 1, 0.8 s for level 2 and 0.55
                    // s for level 3.
                    pad.cd = pad.lv == 1 ? PulseDelay : pad.lv == 2 ? 0.8f : 0.55f;
                    // chefes e minis levam 1% da vida máxima por nível da torre;
                    // os demais, parte da vida máxima + base que cresce com o reino.
                    float dmg = best.isBoss || minis.Contains(best)
                        ? best.maxHp * 0.01f * pad.lv
                        : best.maxHp * (0.22f + 0.13f * (pad.lv - 1)) + 6f * tierMult;
                    // For example, a non-boss with 100 max HP hit by a level 2 tower at tierMult
                    // 1.6 takes 100 × 0.35 + 9.6 = 44.6, while a 5000 HP boss hit by a level 3
                    // tower takes 150. deal is false on a network client or against a puppet, so
                    // the bolt still flies there but applies no damage.
                    FireBolt(at, best, dmg, pad.lv, !NetClient && !best.puppet);
                }
            }
            // The list is walked backwards so RemoveAt does not skip the next bolt.
            for (int i = bolts.Count - 1; i >= 0; i--)
            {
                var b = bolts[i];
                // A bolt whose transform is already gone is dropped without any hit.
                if (b.t == null) { bolts.RemoveAt(i); continue; }
                // If the target dies or is null, the bolt keeps flying to its last aim point,
                // still lands and bursts, but deals no damage.
                Vector3 goal = b.target != null && b.target.IsAlive ? b.target.transform.position + Vector3.up * 1f : b.last;
                b.last = goal;
                // Bolts travel at 34 units per second.
                Vector3 cur = Vector3.MoveTowards(b.t.position, goal, 34f * dt);
                b.t.position = cur;
                // LookRotation gets Vector3.forward when the remaining distance is nearly zero, so
                // it is never passed a zero vector.
                b.t.rotation = Quaternion.LookRotation((goal - cur).sqrMagnitude > 1e-4f ? goal - cur : Vector3.forward);
                // This spawns about 40 motes per second. At frame times above 0.025 s the chance
                // reaches 1, so a mote spawns every frame.
                if (UnityEngine.Random.value < dt * 40f) Fx.Mote(cur, Vector3.zero, b.col, Color.white, 0.09f, 0.25f, 0f);
                // A bolt counts as arrived within 0.5 units, compared as 0.25 squared.
                if ((cur - goal).sqrMagnitude <= 0.25f)
                {
                    if (b.deal && b.target != null && b.target.IsAlive)
                    {
                        b.target.TakeTrueDamage(b.dmg, player, b.col, true);
                        // The level 3 splash deals half damage to every other live non-puppet
                        // monster within 3 units (9 squared) of the impact. All of it is credited
                        // to player.
                        if (b.lv >= 3) // AoE da super
                            foreach (var f in fighters)
                                if (f != null && f != b.target && f.isMonster && f.IsAlive && !f.puppet && (f.transform.position - goal).sqrMagnitude < 9f)
                                    f.TakeTrueDamage(b.dmg * 0.5f, player, b.col, true);
                    }
                    // HitFxBudget limits how many impact bursts are spawned. The bolt is removed
                    // either way.
                    if (HitFxBudget()) Fx.Burst(goal, b.col, b.lv >= 3 ? 14 : 7, b.lv >= 3 ? 6f : 4f, 0.1f, 0.35f, 2f, 0.6f);
                    Destroy(b.t.gameObject);
                    bolts.RemoveAt(i);
                }
            }
        }

        private void FireBolt(Vector3 from, Fighter target, float dmg, int lv, bool deal)
        {
            // The level is clamped to indices 0 to 2, so any level maps to one of three colours.
            Color c = TowerCols[Mathf.Clamp(lv - 1, 0, 2)];
            Transform pr = VoxelFactory.Pivot(root, from, "RaioDaTorre");
            VoxelFactory.Cube(pr, Vector3.zero, new Vector3(0.16f, 0.16f, 0.5f), c, true, false, false, "v");
            VoxelFactory.Cube(pr, Vector3.zero, new Vector3(0.08f, 0.08f, 0.7f), Color.white, true, false, false, "v");
            // last starts one unit above the target, the same aim offset used in flight, so a
            // target that dies at once still has a sensible landing point.
            bolts.Add(new TowerBolt { t = pr, target = target, last = target.transform.position + Vector3.up, dmg = dmg, lv = lv, deal = deal, col = c });
        }

        private void DrawCampMarkers(Vector3 pp)
        {
            if (cam == null || camps.Count == 0) return;
            foreach (var c in camps)
            {
                Vector3 d = Combat.Flat(c.pos - pp); float dist = d.magnitude;
                // Markers show only for camps between 10 and 140 units away on the ground plane,
                // which hides the marker of a camp the player is standing in.
                if (dist > 140f || dist < 10f) continue;
                Vector3 sp = cam.WorldToScreenPoint(c.pos + Vector3.up * 5.5f);
                // A zero or negative z means the point is behind the camera.
                if (sp.z <= 0) continue;
                // Screen pixels become GUI units by dividing by Gui.Scale and flipping y, since
                // screen y grows upward.
                float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
                // The margins let plates that are only partly on screen still draw.
                if (x < -60 || x > Gui.W + 60 || y < -40 || y > Gui.H + 40) continue;
                // Alpha stays at 1 up to half of MiniRange and fades to 0 at 1.5 × MiniRange.
                float alpha = Mathf.Clamp01(1.5f - dist / MiniRange);
                var r = new Rect(x - 62f, y - 14f, 124f, 28f);
                Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.7f * alpha), 10f);
                Gui.RoundFrame(r, new Color(TowerCols[0].r, TowerCols[0].g, TowerCols[0].b, 0.8f * alpha), 1.3f, 10f);
                Icon(new Rect(r.x + 8f, r.y + 6f, 16f, 16f), "shield", new Color(TowerCols[0].r, TowerCols[0].g, TowerCols[0].b, alpha));
                Gui.Text(new Rect(r.x + 28f, r.y, r.width - 32f, r.height), "Acampamento", 14, new Color(1f, 1f, 1f, alpha), TextAnchor.MiddleLeft);
                Gui.Text(new Rect(x - 60f, r.yMax, 120f, 18f), MeterText(Mathf.RoundToInt(dist)), 12, new Color(1f, 1f, 1f, 0.6f * alpha), TextAnchor.MiddleCenter);
            }
            // Aviso de construir/melhorar a torre mais próxima.
            if (st != St.Play || downed || nearExit || reviveNear) return;
            // Only the pad is needed here; the other outputs of NearPad are discarded.
            TowerPad pad = NearPad(pp, out _, out _);
            if (pad == null) return;
            var box = new Rect(Gui.W / 2f - 230f, Gui.H * 0.62f, 460f, 46f);
            if (pad.lv >= 3)
            {
                Plaque(box, TowerCols[2], 14f, true);
                Gui.Text(box, "Torre no nível máximo", 20, TowerCols[2], TextAnchor.MiddleCenter, 2);
                return;
            }
            // TowerCost is indexed by the current level, giving the price of the next level.
            // pad.lv is 0 to 2 here because level 3 returned above.
            int cost = TowerCost[pad.lv];
            bool can = run.mats >= cost;
            // TowerCols[lv] is the colour of the level about to be reached, since index 0 is the
            // level 1 colour.
            Color tc = TowerCols[Mathf.Clamp(pad.lv, 0, 2)];
            Color off = new Color(1f, 0.6f, 0.5f);
            // The plaque turns HudRed when run.mats cannot cover the cost.
            Plaque(box, can ? tc : HudRed, 14f, true);
            Gui.KeyCap(new Rect(box.x + 18f, box.y + 11f, 24f, 24f), "F");
            string label = pad.lv != 0 ? "Melhorar torre (Nv " + (pad.lv + 1) + ")" : "Levantar torre";
            Gui.Text(new Rect(box.x + 52f, box.y, 270f, box.height), label, 21, can ? tc : off, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(box.xMax - 150f, box.y, 136f, box.height), cost + " materiais", 18, can ? Color.white : off, TextAnchor.MiddleRight, 2);
        }
        /// <summary>
        /// Takes a fraction and returns it as a percentage with one decimal and a comma. For
        /// example, 0.015 gives 1,5 and 0.12 gives "12"; whole values within 0.05 drop the decimal.
        /// </summary>
        private static string Num(float v) { float p = Mathf.Round(v * 1000f) / 10f; return Mathf.Abs(p - Mathf.Round(p)) < 0.05f ? Mathf.RoundToInt(p).ToString() : p.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ','); }
        // "1%" reto; quando muda, "1% → 1,5%".
        private static string Arrow(string label, float before, float after, string sign = "+", string suffix = "")
            => before <= 0.0001f ? label + ": " + sign + Num(after) + "%" + suffix
            : label + ": " + sign + Num(before) + "% → " + sign + Num(after) + "%" + suffix;

        // ------------------- RUNAS: efeito NUMERADO, ambos os lados --------
        // Poder da runa: 0,25 de base + 0,11 por ponto.
        private static float RunePowOf(float pw) => 0.25f + 0.11f * pw;
        // 12% de chance subindo 3,5% a cada ponto, até o teto de 70%.
        private static float RuneChanceOf(float pw) => Mathf.Min(0.7f, 0.12f + 0.035f * pw);
        // O QUE a runa faz no golpe, escrito como a PORCENTAGEM que ela DÁ.
        // pw0 é o poder de partida (0 quando a runa é NOVA).
        private static string RuneEffectLine(int el, float pw0, float pw1)
        {
            // A new rune has pw0 = 0, so a stays 0 and Arrow prints only the new value.
            bool has = pw0 > 0.0001f;
            float a = has ? RunePowOf(pw0) : 0f, b = RunePowOf(pw1);
            // el is cast through byte to Element. An element not listed returns an empty line.
            switch ((Element)(byte)el)
            {
                // For example, pw1 = 1 gives b = 0.36 and 0.36 × 0.35 = 0.126, shown as "12,6%".
                case Element.Fire:    return Arrow("Queimadura", a * 0.35f, b * 0.35f, "", " do golpe por segundo, por 3 s");
                case Element.Ice:     return Arrow("Dano de gelo", a * 0.30f, b * 0.30f, "", " do golpe e deixa lento por 2,2 s");
                case Element.Thunder: return Arrow("Raio", a * 0.40f, b * 0.40f, "", " do golpe em outro inimigo");
                case Element.Poison:  return Arrow("Veneno", a * 0.20f, b * 0.20f, "", " do golpe por segundo, por 5 s");
                case Element.Holy:    return Arrow("Cura", a * 0.05f, b * 0.05f, "", " da sua vida máxima");
                case Element.Shadow:  return Arrow("Roubo de vida", a * 0.5f, b * 0.5f, "", " do golpe");
                // Wind is a speed, not a percentage: 3.5 + 6b m/s, divided by 100 so Num's ×100 is
                // undone. For example, b = 0.36 gives 5.66, shown as "5,7 m/s".
                case Element.Wind:    string now = Num((3.5f + b * 6f) / 100f);
                                      return has ? "Empurrão: " + Num((3.5f + a * 6f) / 100f) + " → " + now + " m/s" : "Empurrão: " + now + " m/s";
            }
            return "";
        }
        // O texto das cartas de runa: nova, subindo e a atual.
        private static string RuneNewDesc(int el, float g)
            => "Efeito: " + RuneEffect(el) + "\nChance por golpe: " + Num(RuneChanceOf(g)) + "%\n" + RuneEffectLine(el, 0f, g);
        private static string RuneUpDesc(int el, float pw0, float g)
        {
            // The chance caps at 0.7, which is reached once the power passes about 16.6.
            float pw1 = pw0 + g, c0 = RuneChanceOf(pw0), c1 = RuneChanceOf(pw1);
            // If the chance cannot rise any more, only the current value is shown, marked as the
            // maximum.
            return (c1 > c0 + 0.0001f ? "Chance por golpe: " + Num(c0) + "% → " + Num(c1) + "%" : "Chance por golpe: " + Num(c1) + "% (máxima)") + "\n" + RuneEffectLine(el, pw0, pw1);
        }
        private static string RuneNowDesc(int el, float pw)
            => "Efeito: " + RuneEffect(el) + "\n\nChance por golpe: " + Num(RuneChanceOf(pw)) + "%\n" + RuneEffectLine(el, 0f, pw);
        // Quantos projéteis EXTRAS o jogador tem no nível l.
        private static int ProjAt(int l) => (l >= 1 ? 1 : 0) + (l >= 3 ? 1 : 0) + (l >= 5 ? 1 : 0) + (l >= 10 ? 1 : 0) + (l >= 25 ? 1 : 0) + (l >= TChunk ? 1 : 0);
        // A frase de UM cristal subindo, já com o "1% → 1,5%" do que ele está
        // entregando hoje e do que entrega com a carta.
        private static string CrystalUpDesc(CKind k, float pw0, float pw1, int lv0, int lv1) => k switch
        {
            CKind.Projeteis => ProjAt(lv1) > ProjAt(lv0)
                ? "+1 projétil em todas as armas automáticas (" + ProjAt(lv0) + " → " + ProjAt(lv1) + ")\n" + Arrow("Dano das armas automáticas", 0.04f * pw0, 0.04f * pw1)
                : Arrow("Dano das armas automáticas", 0.04f * pw0, 0.04f * pw1) + "\nProjéteis extras: " + ProjAt(lv1),
            CKind.Experiencia => Arrow("Experiência", 0.10f * pw0, 0.10f * pw1),
            CKind.Dano => Arrow("Dano", 0.08f * pw0, 0.08f * pw1),
            CKind.Critico => Arrow("Chance de crítico", 0.04f * pw0, 0.04f * pw1) + "\n" + Arrow("Dano crítico", 0.10f * pw0, 0.10f * pw1),
            CKind.Sorte => Arrow("Chance de +1 projétil nas armas", 0.06f * pw0, 0.06f * pw1) + "\n" + Arrow("Chance de carta de grau melhor", 0.05f * pw0, 0.05f * pw1),
            CKind.VelAtaque => Arrow("Velocidade de ataque", Mathf.Min(0.07f * pw0, 1.20f), Mathf.Min(0.07f * pw1, 1.20f)),
            CKind.Magnetismo => Arrow("Raio de coleta", 0.15f * pw0, 0.15f * pw1) + "\n" + Arrow("Velocidade do ímã", 0.20f * pw0, 0.20f * pw1),
            _ => Arrow("Roubo de vida", Mathf.Min(0.015f * pw0, 0.30f), Mathf.Min(0.015f * pw1, 0.30f)),
        };

        /// <summary>
        /// Pw and Lv supply the stat's current power and level. The upgrade line goes from that
        /// power to power plus g, while the current-state line starts from 0 and passes true.
        /// </summary>
        private string StatUpDesc(SStat s, float g) => StatText(s, Pw(s), Pw(s) + g, Lv(s), false);
        private string StatNowDesc(SStat s) => StatText(s, 0f, Pw(s), Lv(s), true);
        // Redução que 'basis' rende elevada a 'pw'.
        private static float Reduc(float basis, float pw) => 1f - Mathf.Pow(basis, pw);
    }
}
