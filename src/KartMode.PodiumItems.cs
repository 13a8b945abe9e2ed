/*
 * Runs the end-of-cup podium screen and the whole item loop: box and repair-crystal visuals,
 * pickups, weighted item rolls, item use and projectile flight and hits. A box pickup stores a
 * roll in rollItem with a 1.2 s rollT. UpdateRolls then moves it into item. UseItem spends one
 * use, applies the owner-only effects, calls SpawnItemEffect for the shared visuals and
 * projectiles, and forwards the same arguments to NetUse. UpdateProjectiles advances the breaths
 * and projs lists each frame, using MoveLance and MoveIce. Respawn times in each box's back field
 * and the projectile ids tie local state to the NetEvent calls.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        // ------------------------------------------------------------- pódio
        void DrawPodium()
        {
            // t counts seconds since resultsAt on the unscaled clock, so the podium animation runs
            // even if the time scale is changed.
            float W = Gui.W, H = Gui.H; float t = Time.unscaledTime - resultsAt;
            Gui.Rect(new Rect(0, 0, W, H), new Color(0.02f, 0.02f, 0.06f, 0.55f));
            Gui.Text(new Rect(0, 40, W, 70), CupLabel().ToUpperInvariant(), 58, Gui.Accent, TextAnchor.MiddleCenter, 4);
            Gui.Text(new Rect(0, 108, W, 28), "classificação final do Grande Prêmio", 20, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            // The sort works on a copy ordered by descending cup points, indexed by seat clamped
            // to 0..7. Any seat above 7 therefore reads slot 7's points. List.Sort is not stable,
            // so tied drivers may appear in either order.
            var order = new List<Driver>(drivers); // por pontos do cup
            order.Sort((a, b) => gpPoints[Mathf.Clamp(b.seat, 0, 7)].CompareTo(gpPoints[Mathf.Clamp(a.seat, 0, 7)]));
            float cx = W / 2f;
            // These three arrays are indexed by podium place: first place sits in the centre with
            // the tallest bar, second sits 260 px left and third 260 px right.
            float[] dx = { 0f, -260f, 260f };
            float[] ph = { 300f, 220f, 170f };
            Color[] cols = { Gui.Accent, new Color(0.82f, 0.86f, 0.95f), new Color(0.9f, 0.6f, 0.35f) };
            Loc.Suspend = true;
            for (int k = 0; k < 3 && k < order.Count; k++)
            {
                var d = order[k];
                // The bars rise in a stagger. For example, first place is full at t=0.67 s, second
                // starts at 0.2 s and is full at 0.87 s, and third starts at 0.4 s and is full at
                // 1.07 s.
                float grow = Mathf.Clamp01(t * 1.5f - k * 0.3f);
                float h = ph[k] * grow;
                // Every bar keeps its bottom at H-120 and grows upward by h. The head circle and
                // name are placed relative to r.y, so they ride up with the bar.
                Rect r = new Rect(cx + dx[k] - 110, H - 120 - h, 220, h);
                Gui.VGrad(r, new Color(cols[k].r, cols[k].g, cols[k].b, 0.9f), new Color(cols[k].r * 0.4f, cols[k].g * 0.4f, cols[k].b * 0.4f, 0.9f), 10f);
                Gui.Text(new Rect(r.x, r.y + 10, r.width, 60), (k + 1) + "º", 52, Color.white, TextAnchor.MiddleCenter, 3);
                Rect head = new Rect(cx + dx[k] - 60, r.y - 150, 120, 120);
                Gui.RoundRect(head, new Color(d.color.r * 0.35f, d.color.g * 0.35f, d.color.b * 0.35f, 0.95f * grow), 60);
                Gui.RoundFrame(head, new Color(cols[k].r, cols[k].g, cols[k].b, grow), 3, 60);
                // A driver with no look gets only the tinted circle and frame. The portrait key
                // adds the seat, clamped to 0..255, to a fixed base.
                var tex2 = d.look != null ? HeadPortraits.Get((uint)(unchecked((int)0xC7A10000) + Mathf.Clamp(d.seat, 0, 255)), d.look) : null;
                if (tex2 != null) GUI.DrawTexture(new Rect(head.x + 8, head.y + 8, head.width - 16, head.height - 16),
                    tex2, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(r.x - 40, r.y - 30, r.width + 80, 28), d.name, 22, new Color(1f, 1f, 1f, grow), TextAnchor.MiddleCenter, 2);
                Gui.Text(new Rect(r.x, r.y + 70, r.width, 30), gpPoints[Mathf.Clamp(d.seat, 0, 7)] + " pts", 22, new Color(1f, 1f, 1f, grow), TextAnchor.MiddleCenter, 1);
            }
            // Places four and below are listed on the left, 30 px apart, starting at y=200; the
            // local driver is highlighted in the accent colour.
            for (int k = 3; k < order.Count; k++)
            {
                var d = order[k];
                Gui.Text(new Rect(60, 200 + (k - 3) * 30, 420, 28), (k + 1) + "º  " + d.name
                    + "  —  " + gpPoints[Mathf.Clamp(d.seat, 0, 7)] + " pts", 17,
                    d == me ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 1);
            }
            Loc.Suspend = false;
            // After 0.8 s, Repeat(time, 0.5) stays under two frame lengths only near the start of
            // each half-second window, which gives roughly one or two bursts every 0.5 s. Each
            // burst sits 12 units ahead of the camera, with up to 5 units of random offset.
            if (t > 0.8f && Mathf.Repeat(Time.unscaledTime, 0.5f) < Time.unscaledDeltaTime * 2f && cam != null)
                Fx.Burst(cam.transform.position + cam.transform.forward * 12f + UnityEngine.Random.insideUnitSphere * 5f, Color.HSVToRGB(UnityEngine.Random.value, 0.6f, 1f), 18, 6f, 0.14f, 1f, 4f, 0.6f);
            // Online there is no button, only the waiting text. Offline, the button calls Exit for
            // hall or minigame sessions and BackToMenu otherwise.
            if (NetOn) Gui.Text(new Rect(0, H - 60, W, 30), "voltando para a sala...", 18, new Color(0.6f, 0.85f, 1f), TextAnchor.MiddleCenter, 1);
            else if (Gui.Button(new Rect(cx - 160, H - 90, 320, 60), hallMode ? "VOLTAR" : "CONTINUAR", Gui.Accent))
            {
                if (hallMode || minigame) Exit(); else BackToMenu();
            }
        }

        // ------------------------------------------------------------ caixas
        void BuildBoxVisuals()
        {
            // Each box mesh is an outer cube, an inner cube turned 45 degrees, and 12 edge bars.
            // The hue steps 0.13 per box and wraps through Repeat.
            for (int i = 0; i < boxes.Count; i++)
            {
                var b = boxes[i];
                var m = new WorldGen.MB();
                Color c = Color.HSVToRGB(Mathf.Repeat(i * 0.13f, 1f), 0.45f, 1f);
                OBox(m, Vector3.zero, Vector3.one * 1.15f, Quaternion.identity, c * 0.45f, true);
                OBox(m, Vector3.zero, Vector3.one * 0.8f, Quaternion.Euler(45, 45, 0), c * 0.6f, true);
                // Each 90-degree turn adds one top edge, one bottom edge and one vertical corner
                // edge, so four turns cover all 12 edges of the 1.2-unit frame.
                for (int f = 0; f < 4; f++)
                {
                    var rot = Quaternion.Euler(0, f * 90, 0);
                    OBox(m, rot * new Vector3(0.6f, 0.6f, 0), new Vector3(0.08f, 0.08f, 1.24f), rot, new Color(1f, 0.85f, 0.4f), true);
                    OBox(m, rot * new Vector3(0.6f, -0.6f, 0), new Vector3(0.08f, 0.08f, 1.24f), rot, new Color(1f, 0.85f, 0.4f), true);
                    OBox(m, rot * new Vector3(0.6f, 0, 0.6f), new Vector3(0.08f, 1.24f, 0.08f), rot, new Color(1f, 0.85f, 0.4f), true);
                }
                // This mesh is built only for boxes that exist when the method runs. UpdateBoxAnim
                // skips any entry whose vis is still null.
                b.vis = DynObj("CaixaArcana", b.pos, Quaternion.identity, m, true);
            }
            // A repair crystal is a tall diamond column with two small diamond caps at ±0.85 and a
            // white cross through its middle.
            for (int i = 0; i < repairs.Count; i++)
            {
                var b = repairs[i];
                var m = new WorldGen.MB();
                Color c = new Color(0.4f, 1f, 0.5f);
                OBox(m, Vector3.zero, new Vector3(0.6f, 1.4f, 0.6f), Quaternion.Euler(0, 45, 0), c * 0.7f, true);
                OBox(m, new Vector3(0, 0.85f, 0), new Vector3(0.35f, 0.35f, 0.35f), Quaternion.Euler(45, 45, 0), c * 0.8f, true);
                OBox(m, new Vector3(0, -0.85f, 0), new Vector3(0.35f, 0.35f, 0.35f), Quaternion.Euler(45, 45, 0), c * 0.8f, true);
                OBox(m, Vector3.zero, new Vector3(0.9f, 0.18f, 0.18f), Quaternion.identity, Color.white * 0.8f, true);
                OBox(m, Vector3.zero, new Vector3(0.18f, 0.9f, 0.18f), Quaternion.identity, Color.white * 0.8f, true);
                b.vis = DynObj("CristalReparo", b.pos, Quaternion.identity, m, true);
            }
        }
        /// <summary>
        /// Each box shows when its back value is negative (available) or curT has passed its
        /// respawn time. Item boxes are also hidden when itemsOn is false, but repair crystals
        /// ignore itemsOn. Adding i to the phase keeps neighbouring pickups from bobbing in sync.
        /// </summary>
        void UpdateBoxAnim(float rt)
        {
            for (int i = 0; i < boxes.Count; i++)
            {
                var b = boxes[i];
                if (b.vis == null) continue;
                bool on = itemsOn && (b.back < 0f || curT >= b.back);
                SetOn(b.vis, on);
                if (on)
                {
                    b.vis.position = b.pos + Vector3.up * (Mathf.Sin(rt * 2.4f + i) * 0.15f);
                    b.vis.rotation = Quaternion.Euler(14f, rt * 80f + i * 31f, 10f);
                }
            }
            for (int i = 0; i < repairs.Count; i++)
            {
                var b = repairs[i];
                if (b.vis == null) continue;
                bool on = b.back < 0f || curT >= b.back;
                SetOn(b.vis, on);
                if (on)
                {
                    b.vis.position = b.pos + Vector3.up * (Mathf.Sin(rt * 1.8f + i) * 0.2f);
                    b.vis.rotation = Quaternion.Euler(0f, rt * 120f, 0f);
                }
            }
        }
        /// <summary>
        /// A back value of -1 marks a pickup as available. Both pickup checks and the animation
        /// test for a negative value first.
        /// </summary>
        void ResetBoxes() { foreach (var b in boxes) b.back = -1f; foreach (var b in repairs) b.back = -1f; }
        /// <summary>
        /// The item-box branch needs itemsOn, no held item and no roll in progress, so a driver
        /// cannot stack rolls. Distance is measured from a point 1.2 units up the driver's up axis,
        /// with a 2.6-unit radius compared squared.
        /// </summary>
        void BoxPickups(Driver d, float t)
        {
            if (d.dead) return;
            if (itemsOn && d.item < 0 && d.rollT <= 0f)
                for (int i = 0; i < boxes.Count; i++)
                {
                    var b = boxes[i];
                    if (b.back >= 0f && t < b.back) continue;
                    if ((b.pos - d.pos - d.up * 1.2f).sqrMagnitude >  2.6f * 2.6f) continue;
                    // Only the first box in reach is taken (see the break below). It comes back 3
                    // s later, and NetEvent kind 4 passes the seat, box index and that same
                    // respawn time.
                    b.back = t + 3f;
                    d.rollItem = RollItem(d);
                    d.rollT = 1.2f;
                    // Item 1 grants three uses and every other item one. UseItem decrements
                    // itemUses and clears item at zero.
                    d.itemUses = d.rollItem == 1 ? 3 : 1; // turbo forte: 3 usos
                    if (Near(b.pos, 50)) Fx.Burst(b.pos, new Color(1f, 0.85f, 0.5f), 14, 6f, 0.14f, 0.4f, 3f, 0.6f);
                    if (d == me) Sfx.Play(Snd.Pop, 0.5f, 1.3f);
                    NetEvent(4, d.seat, i, t + 3f);
                    break;
                }
            // A repair crystal is ignored while hp is within 0.5 of maxHp. Otherwise the first one
            // in reach heals 35, comes back after 9 s, is reported as event kind 5, and ends the
            // method.
            for (int i = 0; i < repairs.Count; i++)
            {
                var b = repairs[i];
                if (b.back >= 0f && t < b.back) continue;
                if (d.hp >= d.maxHp - 0.5f) continue;
                if ((b.pos - d.pos - d.up * 1.2f).sqrMagnitude >  2.6f * 2.6f) continue;
                b.back = t + 9f;
                Heal(d, 35f);
                NetEvent(5, d.seat, i, t + 9f);
                return;
            }
        }
        void Heal(Driver d, float amount)
        {
            // Healing is capped at maxHp. The floating text shows the requested amount.
            d.hp = Mathf.Min(d.maxHp, d.hp + amount);
            if (Near(d.pos, 50))
            {
                Fx.Burst(d.pos + d.up * 1f, new Color(0.45f, 1f, 0.55f), 14, 4f, 0.13f, 0.6f, -2f, 0.6f);
                Fx.Text("+" + Mathf.RoundToInt(amount), d.pos + d.up * 2.2f, new Color(0.5f, 1f, 0.6f), 1f, 0.8f);
            }
            if (d == me) Sfx.Play(Snd.Heal, 0.5f, 1.2f);
        }

        // odds do sorteio
        int RollItem(Driver d)
        {
            // Outside battle, the odds table depends on normalised place (place-1)/(field-1). For
            // example, 3rd of 8 gives 2/7≈0.29, which picks OddsMid. The field size is floored at
            // 2, so a lone driver gets 0 and avoids a division by zero.
            int[] odds; if (battle) odds = OddsBattle;
            else
            {
                int field = Mathf.Max(2, drivers.Count);
                float place = (d.place - 1f) / (field - 1f);
                odds = place < 0.25f ? OddsFront : place < 0.6f ? OddsMid
                    : place < 0.85f ? OddsBack : OddsLast;
            }
            var leader = Leader;
            // Item 8 can only be drawn when another driver leads by more than 140 units of
            // raceDist. Otherwise its weight is left out of both the total and the walk.
            bool canStrike = leader != null && leader != d && leader.raceDist - d.raceDist > 140f;
            int tot = 0;
            for (int i = 0; i < ItemKinds; i++) if (i != 8 || canStrike) tot += odds[i];
            // This is a weighted pick. For example, with weights 5,3,2 the total is 10; a draw of
            // 6 minus 5 leaves 1, then minus 3 goes negative, so index 1 is returned. If every
            // weight is zero, the total is floored at 1 and the fallback return gives item 0.
            int pick = rng.Next(Mathf.Max(1, tot));
            for (int i = 0; i < ItemKinds; i++) { if (i == 8 && !canStrike) continue; pick -= odds[i]; if (pick < 0) return i; }
            return 0;
        }

        /// <summary>
        /// When rollT crosses zero, the rolled item becomes the held item and rollItem is reset to
        /// -1. Until then item stays -1, and the rollT check in BoxPickups blocks a new roll.
        /// </summary>
        void UpdateRolls(float dt)
        {
            foreach (var d in drivers)
                if (d.rollT > 0f)
                {
                    d.rollT -= dt;
                    if (d.rollT <= 0f)
                    {
                        if (d.rollItem >= 0) { d.item = d.rollItem; d.rollItem = -1; }
                        if (d == me) Sfx.Play(Snd.Loot, 0.45f, 1.3f);
                    }
                }
        }

        // ------------------------------------------------------------ usar
        void UseItem(Driver d)
        {
            int it = d.item; if (it < 0) return;
            // A multi-use item stays held until its last use, so repeated calls keep firing the
            // same item.
            d.itemUses--; if (d.itemUses <= 0) d.item = -1;
            int target = -1;
            // The id keeps each seat in its own block of 100000. For example, seat 3 with projSeq
            // reaching 12 gives 300012. Hits later report this id through NetEvent.
            int id = d.seat * 100000 + (++projSeq) % 99999;
            switch (it)
            {
                // Cases here apply only owner-side state such as boost, shield timer, heal and
                // dragon timer. Cases 3, 5 and 7 need nothing here and are handled entirely by
                // SpawnItemEffect.
                case 0: case 1: // turbo
                    StartBoost(d, 1.5f, 1.45f);
                    if (d == me) Sfx.Play(Snd.Dash, 0.7f, 1.2f);
                    break;
                case 2: d.shieldT = GarageTime; if (d == me) Sfx.Play(Snd.Rune, 0.6f, 1.1f); break; // escudo
                case 9: Heal(d, 45f); break; // cura
                case 8: d.dragonT = 7f; d.invulnT = 0f; // dragão ancestral
                    if (d == me) { Sfx.Play(Snd.UltBoom, 0.7f); Fx.Shake(0.4f, 0.4f); Toast("DRAGÃO ANCESTRAL!", ItemColors[8], RoadThick); }
                    break;
                // The lance looks for a target up to 260 ahead, and the ice orb only up to 90. A
                // target of -1 means the projectile flies without homing.
                case 4: case 6: target = PickTarget(d, it == 6 ? 90f : 260f); break; // lança / gelo
            }
            SpawnItemEffect(it, d.seat, id, target, d.pos, d.fwd, true);
            NetUse(it, d.seat, id, target, d.pos, d.fwd);
        }

        /// <summary>
        /// Candidates skip self, dead drivers, drivers with no object and teammates (when team is
        /// non-negative). Finished drivers are also skipped, except in battle.
        /// </summary>
        int PickTarget(Driver d, float range)
        {
            Driver best = null; float bd = float.MaxValue;
            foreach (var o in drivers)
            {
                if (o == d || !o.Alive || o.go == null) continue;
                if (o.finished && !battle) continue;
                if (d.team >= 0 && o.team == d.team) continue; // companheiro de equipa
                if (battle)
                {
                    var df = o.pos - d.pos; float dist = df.magnitude;
                    // In battle, a target counts as in front when its dot with fwd is at least 0.2
                    // of its distance, about 78 degrees either side if fwd is unit length. The
                    // nearest such target wins. In a race, the nearest driver ahead by raceDist
                    // within range wins.
                    if (dist > range || Vector3.Dot(df, d.fwd) < dist * 0.2f) continue;
                    if (dist < bd) { bd = dist; best = o; }
                }
                else
                {
                    float dd = o.raceDist - d.raceDist;
                    if (dd <= 0f || dd > range) continue;
                    if (dd < bd) { bd = dd; best = o; }
                }
            }
            return best == null ? -1 : best.seat;
        }

        // ------------- efeito de item (local owner e replicações via rede)
        void SpawnItemEffect(int it, int seat, int id, int target, Vector3 pos, Vector3 fwd, bool local)
        {
            // This runs both for the owner's own use and for replicated uses. Timers that UseItem
            // already set for a local owner are set here only when the owner is a puppet.
            var od = BySeat(seat); ThrowGesture(od, it);
            switch (it)
            {
                case 3: // sopro de fogo
                    breaths.Add(new Breath { owner = seat, until = curT + 1.6f });
                    if (Near(pos, 60)) Sfx.Play(Snd.Fireball, od == me ? 0.7f : 0.4f, 0.8f, 0.06f);
                    break;
                case 4: // lança
                {
                    // The lance follows the owner's path when there is one, otherwise main. Its
                    // starting s and lat come from projecting the spawn point, which is used by
                    // the path-following mode of MoveLance.
                    var p = new Proj { id = id, owner = seat, kind = 0, target = target, born = curT, life = 6f };
                    p.path = od != null && od.path != null ? od.path : main; p.hint = od != null ? od.hint : 0;
                    p.pos = pos + fwd * 2.4f + Vector3.up * 0.8f;
                    if (Project(p.path, p.pos, ref p.hint, out var xj, true)) { p.s = xj.s; p.lat = xj.lat; }
                    p.vel = fwd * 58f; p.vis = LanceVis();
                    projs.Add(p);
                    if (Near(pos, 60)) Sfx.Play(Snd.BowShot, od == me ? 0.7f : 0.4f, 0.9f, 0.06f);
                    break;
                }
                case 6: // orbe de gelo
                {
                    var p = new Proj { id = id, owner = seat, kind = 1, target = target, born = curT, life = 5f };
                    // The ice orb always uses main and skips projection, because MoveIce steers
                    // freely and only reprojects to keep its hover height.
                    p.path = main; p.pos = pos + fwd * 2.2f + Vector3.up * 1f;
                    p.vel = fwd * 42f; p.vis = IceVis();
                    projs.Add(p);
                    if (Near(pos, 60)) Sfx.Play(Snd.Freeze, od == me ? 0.6f : 0.35f, 1.2f, 0.06f);
                    break;
                }
                case 5: // mina
                {
                    var p = new Proj { id = id, owner = seat, kind = 2, target = -1, born = curT, life = 30f };
                    p.path = od != null && od.path != null ? od.path : main; p.hint = od != null ? od.hint : 0;
                    // The mine drops 3 units behind and is snapped onto the track surface 0.05
                    // above. If the projection fails, xm.up can be zero, so the rotation falls
                    // back to world up.
                    p.pos = pos - fwd * 3f;
                    if (Project(p.path, p.pos, ref p.hint, out var xm, true))
                        p.pos = xm.c + xm.rt * xm.lat + xm.up * 0.05f;
                    p.vis = MineVis(); p.vis.position = p.pos; p.vis.rotation = Quaternion.LookRotation(fwd, xm.up.sqrMagnitude > 0.5f ? xm.up : Vector3.up);
                    projs.Add(p);
                    if (Near(pos, 50)) Sfx.Play(Snd.DarkMagic, od == me ? 0.5f : 0.3f, 1.1f, 0.06f);
                    break;
                }
                case 7: // raio
                    StormStrike(seat);
                    break;
                case 8: // dragão ancestral
                {
                    // Only puppets get dragonT here; a local owner received it in UseItem.
                    if (od != null && od.puppet) od.dragonT = 7f;
                    if (Near(pos, 80))
                    {
                        Fx.Pillar(pos, ItemColors[8], 10f, 3f, 0.7f);
                        Sfx.Play(Snd.UltBoom, 0.4f, 1.1f, 0.06f);
                    }
                    break;
                }
                case 2: // escudo
                    if (od != null && od.puppet) od.shieldT = GarageTime;
                    break;
                case 0:
                case 1: // turbo
                    if (od != null && Near(pos, 50)) Fx.Burst(pos + Vector3.up * 0.5f - fwd * 1.5f,
                        ItemColors[0], 12, 7f, 0.14f, 0.4f, 2f, 0.6f);
                    break;
            }
        }

        void StormStrike(int seat)
        {
            // The strike hits every opponent, except teammates, who is ahead in the race, or every
            // opponent in battle. Puppets get only the lightning visual. Others take 18 damage,
            // plus a 2.5 s slow unless shielded. Max keeps any longer slow already running.
            var attacker = BySeat(seat);
            if (attacker == null) return;
            // corda do STORMBIRD + trovao grave + raios nas vitimas + placa piscando
            stormFlash = 1f; stormBirdT = 0f;
            Sfx.Play(Snd.Thunder, 0.8f);
            foreach (var o in drivers)
            {
                if (o == attacker || !o.Alive || o.go == null) continue;
                if (attacker.team >= 0 && o.team == attacker.team) continue;
                if (!(battle || o.raceDist > attacker.raceDist)) continue;
                if (Near(o.pos, 120))
                    Fx.Lightning(o.pos + Vector3.up * 30f + UnityEngine.Random.insideUnitSphere * 3f, o.pos + o.up * 0.6f, new Color(1f, 0.95f, 0.5f), 0.25f, 10, 0.35f);
                if (o.puppet) continue;
                Hurt(o, 18f, 1f, seat, o.up * 4f);
                if (o.shieldT <= 0f) o.slowT = Mathf.Max(o.slowT, 2.5f);
            }
        }

        void UpdateProjectiles(float dt, float t)
        {
            // sopros de fogo
            for (int b = breaths.Count - 1; b >= 0; b--)
            {
                var bt = breaths[b]; var o = BySeat(bt.owner);
                // A breath ends when its owner is gone, dead or past the 1.6 s set at spawn.
                if (o == null || t > bt.until || o.dead) { breaths.RemoveAt(b); continue; }
                var fw = o.go != null ? o.go.transform.forward : o.fwd;
                var up = o.go != null ? o.go.transform.up : Vector3.up;
                Vector3 head = o.pos + up * 1.1f + fw * 1.8f;
                if (Near(head, 80))
                    for (int f = 0; f < 4; f++)
                    {
                        var vel = (fw + UnityEngine.Random.insideUnitSphere * 0.32f).normalized *
                                  UnityEngine.Random.Range(16f, 26f) + o.vel;
                        Fx.Mote(head, vel, new Color(1f, 0.9f, 0.5f), new Color(1f, 0.25f, 0.1f, 0f), UnityEngine.Random.Range(0.35f, 0.7f), 0.55f, -3f);
                    }
                foreach (var v in drivers)
                {
                    if (v == o || v.puppet || !v.Alive) continue;
                    if (o.team >= 0 && v.team == o.team) continue;
                    var df = v.pos - o.pos; float dist = df.magnitude;
                    // The breath hits a cone 0.5 to 19 units out, within about 37 degrees of
                    // facing (dot of at least 0.8). Setting hurtT to 1 makes later checks skip
                    // that victim while it stays positive.
                    if (dist > 19f || dist < 0.5f) continue;
                    if (Vector3.Dot(df / dist, fw) < 0.8f) continue;
                    if (v.hurtT > 0f) continue;
                    Hurt(v, 24f, 1.1f, o.seat, fw * 6f + v.up * 4f); v.hurtT = 1f;
                }
            }
            // flechas / gelo / minas
            for (int i = projs.Count - 1; i >= 0; i--)
            {
                var p = projs[i];
                // Expired or hit projectiles are passed to KillProj with their gone flag, then
                // removed. A hit only sets gone, so removal happens on the next pass.
                if (p.gone || t - p.born > p.life) { KillProj(p, p.gone); projs.RemoveAt(i); continue; }
                if (p.kind == 0) MoveLance(p, dt);
                else if (p.kind == 1) MoveIce(p, dt);
                else if (p.vis != null) { float wb = 1f + 0.12f * Mathf.Sin(Time.time * 6f + p.id); p.vis.localScale = Vector3.one * wb; }
                foreach (var v in drivers)
                {
                    if (v.puppet || !v.Alive || v.go == null) continue;
                    // The owner is immune to its own lance and orb for their whole life, and to
                    // its own mine for the first 1.5 s only.
                    if (v.seat == p.owner && (p.kind != 2 || t - p.born < 1.5f)) continue; // mina: só 1.5s de graça
                    var och = BySeat(p.owner);
                    if (och != null && och.team >= 0 && v.team == och.team) continue; // nao acerta colega de equipa
                    // Mines use a 2.1 radius and other projectiles 1.9, measured to a point 0.6 up
                    // the victim's axis.
                    float r = p.kind == 2 ? 2.1f : 1.9f;
                    var to = v.pos + v.up * 0.6f - p.pos;
                    if (to.sqrMagnitude > r * r) continue;
                    if (p.kind == 0)
                        Hurt(v, 26f, 1.1f, p.owner, v.up * 6f + p.vel.normalized * 4f);
                    else if (p.kind == 1)
                    {
                        // A shield turns an ice hit into 1 damage with no freeze; otherwise the
                        // victim freezes for 1.8 s and takes 14 damage.
                        if (v.shieldT > 0f) { Hurt(v, 1f, 0, p.owner, Vector3.zero); }
                        else { v.frozenT = 1.8f; Hurt(v, 14f, 0, p.owner, Vector3.zero);
                            if (v == me) Toast("CONGELADO!", ItemColors[6], 1.2f); }
                    }
                    else
                        Hurt(v, 22f, 1.2f, p.owner, v.up * 5f);
                    // A projectile hits one victim at most: it is marked gone, reported with its
                    // id as event kind 6, and the scan stops.
                    p.gone = true; NetEvent(6, v.seat, p.id, 0f); break;
                }
                // A live lance that comes within 2.5 units of an active mine destroys both.
                if (!p.gone && p.kind == 0) // lança estilhaça minas
                    for (int j = 0; j < projs.Count; j++)
                    {
                        var m = projs[j];
                        if (m.kind != 2 || m.gone) continue;
                        var to = m.pos - p.pos;
                        if (to.sqrMagnitude <= 2.5f * 2.5f)
                        { m.gone = true; p.gone = true; break; }
                    }
            }
        }

        void MoveLance(Proj p, float dt)
        {
            var tgt = p.target >= 0 ? BySeat(p.target) : null;
            // The lance moves freely in battle or when it has no path. It steers toward the target
            // at 2.2 rad/s while keeping its speed.
            if (battle || p.path == null)
            {
                if (tgt != null && tgt.Alive)
                {
                    var want = (tgt.pos + tgt.up * 0.6f - p.pos).normalized * p.vel.magnitude;
                    p.vel = Vector3.RotateTowards(p.vel, want, 2.2f * dt, 0f);
                }
                p.pos += p.vel * dt;
                if (Project(main, p.pos, ref p.hint, out var hit, true))
                {
                    float want = 0.8f; // segue terreno
                    // Height is eased toward 0.8 above the surface at a rate of dt*8, capped at 1.
                    p.pos += hit.up * ((want - hit.h) * Mathf.Min(1f, dt * 8f));
                    // quique barato em bordas
                    float lim = hit.half + Mathf.Max(0.9f, hit.sh) - 0.6f;
                    if (Mathf.Abs(hit.lat) > lim)
                    { p.vel = Vector3.Reflect(p.vel, hit.rt * Mathf.Sign(hit.lat)); p.pos -= hit.rt * (Mathf.Sign(hit.lat) * (Mathf.Abs(hit.lat) - lim)); }
                }
            }
            else
            {
                // In path mode, the lance advances along the path at no less than 58 units per
                // second.
                float spd = Mathf.Max(58f, p.vel.magnitude);
                p.s += spd * dt;
                // An open branch path hands over to main at the matching distance from MainD when
                // the lance nears its end. On a closed path, s wraps with Repeat.
                if (!p.path.closed && p.s >= p.path.len - 1f)
                { float d = p.path.MainD(p.s, main.len); p.path = main; p.s = d; }
                if (p.path.closed) p.s = Mathf.Repeat(p.s, p.path.len);
                if (tgt != null && tgt.hitOk) p.lat = Mathf.MoveTowards(p.lat, tgt.hit.lat, 9f * dt);
                Vector3 fw, up, rt;
                Vector3 wp = PathPoint(p.path, p.s, out fw, out up, out rt) + rt * p.lat + up * 0.8f;
                // Inside 20 units (400 squared), the lance leaves the path and homes straight at
                // the target.
                if (tgt != null && tgt.Alive && (tgt.pos - p.pos).sqrMagnitude < 400f)
                    wp = Vector3.MoveTowards(p.pos, tgt.pos + tgt.up * 0.6f, spd * dt);
                // Velocity is rebuilt from the step, so the visual facing and trail follow the
                // actual motion. The 0.001 floor guards against a zero dt.
                p.vel = (wp - p.pos) / Mathf.Max(0.001f, dt);
                p.pos = wp;
            }
            if (p.vis != null)
            {
                p.vis.position = p.pos;
                if (p.vel.sqrMagnitude > 0.1f) p.vis.rotation = Quaternion.LookRotation(p.vel);
                if (Near(p.pos, 70))
                {
                    Fx.Mote(p.pos - p.vel.normalized * 1.2f, -p.vel * NetRate, new Color(Drift1, 1f, 1f), new Color(0.4f, 1f, 0.9f, 0f), 0.25f, 0.35f, 0f);
                    // fios em espiral em volta da lança
                    Vector3 lf = p.vel.sqrMagnitude > 0.1f ? p.vel.normalized : Vector3.forward;
                    // wob is a side vector turned 900 degrees per second about the flight axis,
                    // which draws the spiral. It falls back to world right when the lance points
                    // straight up or down.
                    Vector3 wob = Vector3.Cross(lf, Vector3.up);
                    if (wob.sqrMagnitude < 1e-3f) wob = Vector3.right;
                    wob = Quaternion.AngleAxis(Time.time * 900f + p.id * 40f, lf) * wob.normalized;
                    Fx.Mote(p.pos - lf * 1.6f + wob * 0.45f, wob * 1.2f, new Color(0.6f, 1f, 0.9f), new Color(0.3f, 0.6f, 1f, 0f), 0.16f, 0.45f, 0f);
                }
            }
        }

        void MoveIce(Proj p, float dt)
        {
            // orbe de gelo: persegue o alvo rente ao chão
            var tgt = p.target >= 0 ? BySeat(p.target) : null;
            if (tgt != null && tgt.Alive)
            {
                var want = (tgt.pos + tgt.up * 0.6f - p.pos).normalized * 46f;
                // Steering turns at 3.4 rad/s and changes speed by up to 6 per second toward 46.
                // From the spawn speed of 42, that takes about 0.67 s of tracking. Without a
                // target, the orb keeps a straight line.
                p.vel = Vector3.RotateTowards(p.vel, want, 3.4f * dt, 6f * dt);
            }
            p.pos += p.vel * dt;
            // The orb eases toward 1 unit above the surface at a rate of dt*6, capped at 1. If the
            // projection fails, the height is left unchanged.
            if (Project(main, p.pos, ref p.hint, out var hit, true))
                p.pos += hit.up * ((1f - hit.h) * Mathf.Min(1f, dt * 6f));
            if (p.vis != null)
            {
                p.vis.position = p.pos;
                p.vis.rotation = Quaternion.Euler(Time.time * 300f, Time.time * 200f, 0f);
                if (Near(p.pos, 70)) Fx.Mote(p.pos, UnityEngine.Random.insideUnitSphere * 1.5f, Color.white, new Color(0.5f, 0.85f, 1f, 0f), 0.2f, 0.5f, 2f);
            }
        }
    }
}
