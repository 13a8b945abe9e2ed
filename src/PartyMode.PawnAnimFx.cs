/*
 * Plays short-lived visual animations for the party board. The event methods (item use, item gain,
 * shots, arrivals, hits, mirror flashes, pulls, swaps, steals, meteors, blasts and bomb throws)
 * build voxel models or chain links, register PAnim records through AddAnim, and fire particles,
 * sounds and camera shots. UpdatePlusAnims must run every frame with the elapsed time. It counts
 * down each record's delay, starts the record, advances its progress and hands it to StepAnim,
 * which moves either the record's transform or a seated pawn according to kind. When progress
 * reaches 1 or StepAnim returns false, the record is removed, its done callback runs and KillAnim
 * destroys its objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Returns a point 1.3 units above the pawn root, or Vector3.zero when the seat fails
        /// ValidSeat or has no pawn or root, so callers still get a usable vector at the world
        /// origin.
        /// </summary>
        Vector3 PawnChest(int s) { return ValidSeat(s) && seats[s].pawn != null && seats[s].pawn.root != null ? seats[s].pawn.root.position + Vector3.up * 1.3f : Vector3.zero; }
        /// <summary>
        /// Gives the top surface of a space, TileTop above its stored position, or Vector3.zero
        /// when SpaceOk rejects the index.
        /// </summary>
        Vector3 SpaceTop(int sp) { return SpaceOk(sp) ? spaces[sp].pos + Vector3.up * TileTop : Vector3.zero; }

        /// <summary>
        /// Destroys the animated object and every non-null chain link, then clears both fields so a
        /// repeated call does nothing; pawns moved by kinds 1 and 3 are not destroyed and stay
        /// where the last step put them.
        /// </summary>
        void KillAnim(PAnim a)
        {
            if (a.t != null) Destroy(a.t.gameObject);
            if (a.links != null) foreach (var c in a.links) if (c != null) Destroy(c.gameObject);
            a.t = null; a.links = null;
        }

        /// <summary>Mini-modelo do item, escala reduzida; shot=true usa build de projetil.</summary>
        Transform NewModel(int it, float scale, bool shot = false)
        {
            // Without an fx root no model is built and null is returned; every caller checks for
            // null and skips its animation.
            Transform fx = PlFxRoot();
            if (fx == null) return null;
            Transform p = VoxelFactory.Pivot(fx, Vector3.zero, "Item" + it);
            Transform m = VoxelFactory.Pivot(p, Vector3.zero, "m");
            if (shot) BuildShotModel(it, m); else BuildItemModel(it, m);
            // The scale goes on the outer pivot after the model is built, so the whole model
            // shrinks evenly; the held model in ItemUseFx, for example, ends up at 0.62 of its
            // built size.
            p.localScale = Vector3.one * scale;
            return p;
        }

        /// <summary>
        /// Duration is floored at 0.05 s so the progress division in UpdatePlusAnims never divides
        /// by zero; a request of 0 finishes in about three frames at 60 fps. The record is returned
        /// so callers can set seat, toSeat, orient, links or done before its first update.
        /// </summary>
        PAnim AddAnim(int kind, Transform t, Vector3 a, Vector3 b, float dur, float arc, Color c, float delay = 0f)
        {
            PAnim an = new PAnim { kind = kind, t = t, a = a, b = b, dur = Mathf.Max(0.05f, dur), arc = arc, c = c, delay = delay };
            // A delayed object is hidden so it does not sit visibly at its spawn point;
            // UpdatePlusAnims shows it again when the delay runs out.
            if (t != null && delay > 0f) t.gameObject.SetActive(false);
            anims.Add(an);
            return an;
        }

        void UpdatePlusAnims(float dt)
        {
            // Walks backwards so RemoveAt does not skip the next record. Records added by a done
            // callback land at the end of the list and are first stepped on the next frame.
            for (int i = anims.Count - 1; i >= 0; i--)
            {
                PAnim an = anims[i];
                // Leftover delay is not carried over: with delay 0.01 and dt 0.016 the delay
                // becomes -0.006 and the record still gains the full 0.016 of time on that frame.
                if (an.delay > 0f)
                {
                    an.delay -= dt;
                    if (an.delay > 0f) continue;
                }
                if (!an.started)
                {
                    an.started = true;
                    if (an.t != null) an.t.gameObject.SetActive(true);
                    // For a travel, the start point is read again from the launching pawn's chest
                    // at the moment the record starts, because that pawn may have moved during the
                    // delay, as in the 0.55 s delayed guard shot.
                    if (an.kind == 0 && ValidSeat(an.seat)) an.a = PawnChest(an.seat); // viagem: parte do PEITO
                    if (an.kind == 0 && an.t != null) an.t.position = an.a;
                }
                an.time += dt;
                // Progress k is time over duration, clamped to 0..1; at 0.3 s of a 0.6 s record k
                // is 0.5.
                float k = Mathf.Clamp01(an.time / an.dur);
                bool ok = StepAnim(an, k, dt);
                // A record also ends when StepAnim returns false, which happens when its transform
                // or pawn is gone, and its done callback still runs in that case.
                if (k >= 1f || !ok)
                {
                    anims.RemoveAt(i);
                    // The callback runs after removal and before KillAnim, and any exception is
                    // only logged, so the loop carries on and the objects are still destroyed.
                    try { an.done?.Invoke(); }
                    catch (Exception e) { Debug.LogWarning("[Festa] item fx: " + e.Message); }
                    KillAnim(an);
                }
            }
        }

        /// <summary>
        /// Applies one frame of a record by kind and returns false when there is nothing left to
        /// move, or when the kind is not 0 to 5, which ends the record.
        /// </summary>
        bool StepAnim(PAnim an, float k, float dt)
        {
            switch (an.kind)
            {
                case 0: // VIAJA: gira dos dois eixos, faisca no rastro, cadeias seguem
                {
                    if (an.t == null) return false;
                    // When toSeat is valid, the target follows that pawn's chest on every frame,
                    // so the model homes in on a moving pawn; otherwise it flies to the fixed
                    // point b.
                    Vector3 bb = ValidSeat(an.toSeat) ? PawnChest(an.toSeat) : an.b;
                    // The eased value is 0.35·k(2−k) + 0.65·k, which runs from 0 at k=0 to 1 at
                    // k=1; at k=0.5 it gives 0.2625 + 0.325 = 0.5875.
                    float te = k < 1f ? k * (2f - k) * 0.35f + k * 0.65f : 1f; // sai devagar, ataca
                    // The arc height is sin(te·π)·arc, so it is zero at both ends and reaches the
                    // full arc at te=0.5.
                    Vector3 pos = Vector3.Lerp(an.a, bb, te) + Vector3.up * (Mathf.Sin(te * Mathf.PI) * an.arc);
                    // The direction is measured from last frame's position before moving, so it
                    // drives both facing and the trail motes, which drift backwards along it.
                    Vector3 dir = pos - an.t.position;
                    an.t.position = pos;
                    // Orienting needs the orient flag and a measurable step; otherwise the model
                    // spins 540 degrees per second about its own Y axis.
                    if (an.orient && dir.sqrMagnitude > 1e-5f) an.t.rotation = Quaternion.LookRotation(dir);
                    else an.t.Rotate(0f, 540f * dt, 0f, Space.Self);
                    // A mote has a 75% chance per frame, so the trail gets denser at higher frame
                    // rates.
                    if (UnityEngine.Random.value < 0.75f)
                        Fx.Mote(pos + UnityEngine.Random.insideUnitSphere * 0.12f, -dir.normalized * 0.8f + UnityEngine.Random.insideUnitSphere * 0.4f,
                            Color.white, an.c, 0.10f, 0.35f, 0f);
                    if (an.links != null && ValidSeat(an.chainFrom))
                    {
                        Vector3 origin = PawnChest(an.chainFrom);
                        for (int j = 0; j < an.links.Count; j++)
                        {
                            Transform L = an.links[j];
                            if (L == null) continue;
                            // Links are spread evenly without touching the ends: with 12 links, u
                            // runs from 1/13 to 12/13.
                            float u = (j + 1f) / (an.links.Count + 1f);
                            // The chain's arch grows with te at 0.6 of the flight arc, so it
                            // starts straight at the shooter and bends as the model climbs.
                            L.position = Vector3.Lerp(origin, pos, u) + Vector3.up * (Mathf.Sin(u * Mathf.PI) * an.arc * te * 0.6f);
                            // Odd links get a 90 degree roll against even ones; when the origin
                            // and the model nearly coincide, forward is used because LookRotation
                            // needs a non-zero direction.
                            L.rotation = Quaternion.LookRotation((pos - origin).sqrMagnitude > 1e-3f ? pos - origin : Vector3.forward)
                                         * Quaternion.Euler(0f, 0f, (j % 2 == 0) ? 0f : 90f);
                        }
                    }
                    return true;
                }
                case 1: // TROCA: voa de lado ao outro
                {
                    // Kind 1 moves the seated pawn's root directly instead of a transform of its
                    // own, and stops if the pawn or root is gone.
                    if (!ValidSeat(an.seat) || seats[an.seat].pawn == null || seats[an.seat].pawn.root == null) return false;
                    PartyPawn pw = seats[an.seat].pawn;
                    // Smoothstep 3k²−2k³ eases both ends; k=0.25 gives 0.0625·2.5 = 0.15625.
                    float s = k * k * (3f - 2f * k);
                    pw.root.position = Vector3.Lerp(an.a, an.b, s) + Vector3.up * (Mathf.Sin(s * Mathf.PI) * an.arc);
                    pw.FaceTowards(an.b - an.a);
                    if (UnityEngine.Random.value < 0.6f)
                        Fx.Mote(pw.root.position + Vector3.up, UnityEngine.Random.insideUnitSphere * 0.5f, Color.white, an.c, 0.12f, 0.4f, 0f);
                    // The pawn is placed on b only on the final frame, so positions in between
                    // come only from the interpolation.
                    if (k >= 1f) pw.Place(an.b);
                    return true;
                }
                case 2: // SPRITE: estoura da cabeca e desvanece
                {
                    if (an.t == null) return false;
                    // The sprite follows the pawn's head while the seat has a pawn and falls back
                    // to the fixed point a otherwise.
                    Vector3 origin = ValidSeat(an.seat) && seats[an.seat].pawn != null ? seats[an.seat].pawn.Head : an.a;
                    // Ease-out 1−(1−k)² lifts the model from 0.25 to 1.25 units above the origin,
                    // quickly at first.
                    float ek = 1f - (1f - k) * (1f - k);
                    an.t.position = origin + Vector3.up * (0.25f + ek * 1.0f);
                    // Scale pops from 0.2 to 1.25 over the first quarter and settles to 1 over the
                    // rest, times arc, which callers set to the model's built scale, e.g.
                    // 0.62·1.25 at the peak.
                    float sc = k < 0.25f ? Mathf.Lerp(0.2f, 1.25f, k / 0.25f) : Mathf.Lerp(1.25f, 1f, (k - 0.25f) / 0.75f);
                    an.t.localScale = Vector3.one * an.arc * sc;
                    // Yaw comes from elapsed time, one full turn per second, whatever the
                    // duration.
                    an.t.rotation = Quaternion.Euler(0f, an.time * 360f, 0f);
                    return true;
                }
                case 3: // PUXAO arrastado pela lingua
                {
                    if (!ValidSeat(an.seat) || seats[an.seat].pawn == null || seats[an.seat].pawn.root == null) return false;
                    PartyPawn pw = seats[an.seat].pawn;
                    // Squared progress makes the drag speed up toward the end, and the
                    // |sin(4πk)|·0.35 term adds four small hops along the way.
                    float ek = k * k;
                    Vector3 pos = Vector3.Lerp(an.a, an.b, ek) + Vector3.up * (Mathf.Abs(Mathf.Sin(k * Mathf.PI * 4f)) * 0.35f);
                    pw.root.position = pos;
                    // The pawn faces from b back toward a, so it looks where it is being dragged
                    // from.
                    pw.FaceTowards(an.a - an.b);
                    // Max keeps any longer stun intact and only guarantees at least 0.1 s while
                    // the pull lasts.
                    pw.stunT = Mathf.Max(pw.stunT, 0.1f);
                    if (UnityEngine.Random.value < 0.5f)
                        Fx.Mote(pos + Vector3.up * 0.2f, UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up, Hex("d8c8a8"), Hex("8a7a5a"), 0.12f, 0.45f, 0f);
                    if (an.links != null && ValidSeat(an.chainFrom))
                    {
                        Vector3 origin = PawnChest(an.chainFrom);
                        // The chain ends 1.2 units above the dragged pawn's feet, and its links
                        // shrink from full size to 0.4 as the pull completes.
                        Vector3 target = pos + Vector3.up * 1.2f;
                        for (int j = 0; j < an.links.Count; j++)
                        {
                            Transform L = an.links[j];
                            if (L == null) continue;
                            float u = (j + 1f) / (an.links.Count + 1f);
                            L.position = Vector3.Lerp(origin, target, u);
                            L.localScale = Vector3.one * Mathf.Lerp(1f, 0.4f, k);
                        }
                    }
                    if (k >= 1f) pw.Place(an.b);
                    return true;
                }
                case 4: // ROLETA: dado girando acima da cabeça
                {
                    if (an.t == null) return false;
                    // The die hangs 3.4 above the pawn root and 1.35 to the side; without a pawn
                    // it uses the fixed point a.
                    Vector3 origin = ValidSeat(an.seat) && seats[an.seat].pawn != null ? seats[an.seat].pawn.root.position + Vector3.up * 3.4f : an.a;
                    Vector3 pos = origin + new Vector3(1.35f, 0f, 0f);
                    // The die uses absolute time instead of k, so its 0.7 s tumble lasts the same
                    // whatever the duration, and the reveal only shows if the duration runs past
                    // 0.7 s.
                    float t = an.time;
                    if (t < 0.7f)
                    {
                        // During the tumble the die falls from 1.5 units above its rest point
                        // while bouncing, both terms shrinking to zero at 0.7 s, and spins on all
                        // three axes.
                        an.t.position = pos + Vector3.up * (Mathf.Abs(Mathf.Sin(t * 10f)) * 0.4f * (1f - t / 0.7f) + (1f - t / 0.7f) * 1.5f);
                        an.t.rotation = Quaternion.Euler(t * 800f, t * 600f, t * 500f);
                    }
                    else
                    {
                        an.t.position = pos;
                        // The rolled value, clamped to 1..6, picks a face normal from PlDieN that
                        // is rotated to point up, plus a 15 degree yaw.
                        var dirRot = Quaternion.FromToRotation(PlDieN[Mathf.Clamp(an.value, 1, 6) - 1], Vector3.up);
                        // The blend factor 1−exp(−18·dt) keeps settling speed the same across
                        // frame rates; at 60 fps it is about 0.26 per frame.
                        an.t.rotation = Quaternion.Slerp(an.t.rotation, Quaternion.Euler(0f, 15f, 0f) * dirRot, 1f - Mathf.Exp(-dt * 18f));
                        // The text, burst and beep fire once, on the first frame whose previous
                        // time was still below 0.7 s.
                        if (t - dt < 0.7f)
                        {
                            Fx.Text("+" + an.value + " = " + an.total, pos + Vector3.up * 0.9f, Hex("ff6a4a"), 1.8f, 1.4f);
                            Fx.Burst(pos, Hex("ff6a4a"), ItMeteor, 5f, 0.12f, 0.5f, 14f, 0.6f);
                            Sfx.Play(Snd.Beep, 0.6f, 1.5f);
                        }
                    }
                    return true;
                }
                case 5: // BLOCO despenca e some
                {
                    if (an.t == null) return false;
                    // Scale grows from 0.1 to BlockFall over the first 15% of progress, holds at
                    // 1, and shrinks to 0.05 over the last 15%, all multiplied by arc.
                    float sc = k < 0.15f ? Mathf.Lerp(0.1f, BlockFall, k / 0.15f) : k > 0.85f ? Mathf.Lerp(1f, 0.05f, (k - 0.85f) / 0.15f) : 1f;
                    an.t.localScale = Vector3.one * an.arc * sc;
                    // The block stays at a with a gentle bob of 0.08 units and turns 90 degrees
                    // per second.
                    an.t.position = an.a + Vector3.up * Mathf.Sin(an.time * 3f) * 0.08f;
                    an.t.Rotate(0f, 90f * dt, 0f, Space.Self);
                    return true;
                }
            }
            return false;
        }

        // ════════════════════ fx: eventos de jogo ════════════════════

        /// <summary>Usa o item: brilho e modelo do item acima da cabeca, pose de comemoracao, camera
        /// no jogador e o efeito proprio de cada item (guarda voando ate o alvo, moedas dos outros,
        /// bomba caindo no quadro, anel e som).</summary>
        void ItemUseFx(int p, int it, int a)
        {
            PSeat s = seats[p];
            Color col = ItemColor(it);
            // The cinematic fields are filled before the pawn check, so they are set even when the
            // user has no pawn to animate.
            plCineIt = it; plCineUser = p; plCineT0 = Time.unscaledTime;
            plCineTgt = -1; // mira: jogador
            plCineSpace = -1; // mira: quadro
            // An aim value of 1 stores a target player and 2 or more a target space; each is
            // stored only when the index passes its check.
            int aim = PlAimAny(it);
            if (aim == 1 && ValidSeat(a)) plCineTgt = a;            // mira jogador
            else if (aim >= 2 && SpaceOk(a)) plCineSpace = a;       // mira quadro
            if (s.pawn == null || s.pawn.root == null) return;
            PartyPawn hero = s.pawn;
            Fx.Burst(hero.Head, col, ItSteal, 6f, 0.14f, 0.6f, 14f, 0.6f);
            Fx.Ring(hero.root.position, 0.6f, col, 26, 5f, 0.15f, StepTime, 0.45f);
            Fx.GlowAt(hero.Head, col, 8f, 1.6f, 0.9f);
            Transform held = NewModel(it, 0.62f, false);
            if (held != null)
            {
                // The held model pops over the head for 0.85 s, and its arc equals its 0.62 build
                // scale so the sprite's scale curve peaks at 0.775.
                PAnim hold = AddAnim(2, held, hero.Head, hero.Head, 0.85f, 0.62f, col);
                hold.seat = p;
                hold.done = () =>
                {
                    if (ValidSeat(p) && seats[p].pawn != null)
                        Fx.Burst(seats[p].pawn.Head + Vector3.up * 1.2f, col, ItMeteor, 5f, 0.12f, 0.5f, 14f, 0.6f);
                };
            }
            // Pose 1 is set with a cheer deadline 0.9 s ahead, matching the held model's display
            // time.
            hero.pose = 1;
            cheerUntil[p] = Time.time + 0.9f;
            if (plCineTgt >= 0) hero.FaceTowards(PawnChest(plCineTgt) - hero.root.position);
            Sfx.Play(Snd.Cast, 0.6f, 1.15f);
            Sfx.Play(Snd.Rune, 0.4f, 1.3f);
            CamShot(hero.root.position, 10.5f, 40f, 0.8f);
            switch (it)
            {
                case 2: // GUARDA BLINDADA: o modelo voa ate o alvo
                    if (!ValidSeat(a) || seats[a].pawn == null) break;
                    Transform sent = NewModel(2, 0.55f, true);
                    if (sent == null) break;
                    int gtgt = a;
                    // The 0.55 s delay lets the held model pop first; the start chest is read
                    // again when the flight begins.
                    PAnim ga = AddAnim(0, sent, PawnChest(p), PawnChest(a), PlShotTime(2), 1.4f, col, 0.55f);
                    ga.seat = p; ga.toSeat = a; ga.orient = true;
                    // The callback captures the target in a local, then plays the arrival effects
                    // and frames the target once the model lands.
                    ga.done = () => { ArriveFx(gtgt, 2); CamShot(PawnChest(gtgt), 10f, 42f, 0.9f); };
                    break;
                case 7: // MOEDAS DE TODOS os outros (3 bolinhas em sequencia de cada um)
                    for (int q = 0; q < seatCount; q++)
                    {
                        // Only seats other than the user that have a pawn and at least one coin
                        // send coins.
                        if (q == p || !ValidSeat(q) || seats[q].pawn == null || seats[q].coins <= 0) continue;
                        for (int j = 0; j < 3; j++)
                        {
                            Transform mv = NewCoin();
                            if (mv == null) continue;
                            // Each source sends three coins whose delays (0.7, 0.82, 0.94 s) and
                            // arcs (1.6, 2.0, 2.4) step up, so they leave one after another on
                            // rising paths.
                            PAnim mg = AddAnim(0, mv, PawnChest(q), PawnChest(p), 0.6f, 1.6f + j * 0.4f, Hex("ffd23f"), 0.7f + j * 0.12f);
                            mg.seat = q; mg.toSeat = p;
                        }
                    }
                    CamShot(boardCenter, 40f, 55f, 1.6f);
                    break;
                case 3: // BOMBA: modelo cai do ceu e se estabelece no quadro em cima do dono
                {
                    Transform mine = NewModel(3, 0.5f, false);
                    if (mine != null)
                    {
                        // The bomb model lands at a corner of the owner's space, 0.2 above the
                        // tile, after dropping from 3 units higher.
                        Vector3 sp3 = SpaceTop(s.space) + new Vector3(0.62f, 0.2f, -0.62f);
                        PAnim ma = AddAnim(0, mine, sp3 + Vector3.up * 3f, sp3, 0.45f, 0.2f, col, 0.4f);
                        ma.done = () => { Fx.Ring(sp3, StepTime, col, 14, 3f, 0.15f, StepTime, 0.45f); Sfx.Play(Snd.Creak, 0.5f, 1.2f); };
                    }
                    break;
                }
                case 6:
                    Fx.Burst(hero.Head, Hex("ff8ac0"), ItTriple, 3f, 0.16f, 1.1f, -2f, 0.6f);
                    break;
                // Item cases without a travelling model only add a ring, speed lines or sound
                // around the user.
                case 8: Fx.Ring(hero.root.position, 0.4f, Hex("9cffd0"), 30, 8f, 0.15f, StepTime, 0.45f); Fx.SpeedLines(0.6f, Hex("9cffd0")); Sfx.Play(Snd.Wind, 0.5f, 1.3f); break;
                case 4: Fx.Ring(hero.root.position, 0.4f, Hex("8fe0ff"), 30, 6f, 0.15f, StepTime, 0.45f); Sfx.Play(Snd.Wind, 0.5f, 1.1f); break;
            }
        }

        /// <summary>Modelo de moeda (disco dourado) — uma bolinha decorativa na festa.</summary>
        Transform NewCoin()
        {
            // Returns null without an fx root; ItemUseFx then skips that coin.
            Transform fx = PlFxRoot();
            if (fx == null) return null;
            Transform p = VoxelFactory.Pivot(fx, Vector3.zero, "Moeda");
            PlB(p, 0f, 0f, 0f, 0.32f, 0.32f, 0.07f, Hex("ffd23f"), true);
            PlB(p, 0f, 0f, 0f, 0.14f, 0.18f, 0.09f, Hex("e8a820"), false);
            return p;
        }

        /// <summary>Ganhou um item: o item aparece girando acima do jogador.</summary>
        void ItemGetFx(int p, int it)
        {
            if (!ValidSeat(p) || seats[p].pawn == null) return;
            Transform m = NewModel(it, 0.45f, false);
            if (m == null) return;
            PAnim g = AddAnim(2, m, seats[p].pawn.Head, seats[p].pawn.Head, 0.9f, 0.45f, ItemColor(it));
            g.seat = p;
        }

        /// <summary>Tiro de item: o modelo voa do peito do atirador ao peito do alvo com rastro
        /// de faiscas; o Gancho leva a corrente junto. Na chegada, ArriveFx no alvo.</summary>
        void ShotFx(int from, int to, int it)
        {
            Color col = ItemColor(it);
            Vector3 oC = PawnChest(from);
            Vector3 tC = PawnChest(to);
            float dist = (tC - oC).magnitude;
            // Item 12 uses a larger 0.9 model, and every other item uses 0.5.
            Transform m = NewModel(it, it == 12 ? 0.9f : 0.5f, true);
            float dur = PlShotTime(it);
            if (m != null)
            {
                // Arc height scales with distance: item 12 uses 0.18·dist clamped to 0.8..4, the
                // hook a flat 0.5, others 0.12·dist clamped to 0.6..3; at distance 10 that is 1.8
                // and 1.2.
                float arc = it == 12 ? Mathf.Clamp(dist * 0.18f, 0.8f, 4f) : it == ItHook ? 0.5f : Mathf.Clamp(dist * 0.12f, 0.6f, 3f);
                PAnim ma = AddAnim(0, m, oC, tC, dur, arc, col);
                ma.seat = from; ma.toSeat = to; ma.item = it;
                ma.orient = it == 12 || it == ItHook || it == ItSteal; // estes miram o alvo; os demais giram
                // Only the hook drags a chain, 12 links anchored on the shooter's chest, which
                // StepAnim lays out each frame.
                if (it == ItHook) { ma.chainFrom = from; ma.links = NewChain(12); }
                int tgt = to;
                ma.done = () => ArriveFx(tgt, it);
            }
            // The shooter turns, poses and throws sparks even when no model could be built.
            if (ValidSeat(from) && seats[from].pawn != null)
            {
                PartyPawn c = seats[from].pawn;
                c.FaceTowards(tC - oC);
                c.pose = 1; cheerUntil[from] = Time.time + 0.6f;
                Fx.Sparks(oC, (tC - oC).normalized, col, 10, 9f, 0.5f, StepTime);
            }
            Sfx.Play(it == 12 ? Snd.BigExplosion : it == ItHook ? Snd.Swipe : it == ItCage ? Snd.Whip : it == 19 || it == ItSteal ? Snd.Loot : it == ItReverse ? Snd.Rewind : Snd.Bang, 0.65f, 1.1f, 0.04f);
            // The camera aims at the midpoint at clamp(0.95·dist + 8, 11, 42) and holds 0.25 s
            // past the flight; at distance 10 that is 17.5.
            Vector3 mid = (oC + tC) * 0.5f;
            // camera acompanha ate o fim do voo do modelo
            CamShot(mid, Mathf.Clamp(dist * 0.95f + 8f, 11f, 42f), 50f, dur + 0.25f);
        }

        /// <summary>Elos da corrente do Gancho.</summary>
        List<Transform> NewChain(int n)
        {
            // An empty list is returned without an fx root, so the link loops in StepAnim just do
            // nothing.
            Transform fx = PlFxRoot();
            List<Transform> ch = new List<Transform>(n);
            if (fx == null) return ch;
            Color bronze = Hex("6a6f7a");
            for (int i = 0; i < n; i++)
            {
                Transform L = VoxelFactory.Pivot(fx, Vector3.zero, "Elo");
                // Four thin bars form a square ring around the link's pivot.
                PlB(L, 0f, 0.06f, 0f, 0.16f, 0.04f, 0.10f, bronze, false);
                PlB(L, 0f, -0.06f, 0f, 0.16f, 0.04f, 0.10f, bronze, false);
                PlB(L, 0.07f, 0f, 0f, 0.04f, 0.16f, 0.10f, bronze, false);
                PlB(L, -0.07f, 0f, 0f, 0.04f, 0.16f, 0.10f, bronze, false);
                ch.Add(L);
            }
            return ch;
        }

        void ArriveFx(int to, int it)
        {
            if (!ValidSeat(to) || seats[to].pawn == null) return;
            Vector3 c = PawnChest(to);
            Color col = ItemColor(it);
            Fx.Burst(c, col, ItHook, 6f, 0.13f, 0.5f, 14f, 0.6f);
            Fx.Ring(seats[to].pawn.root.position, 0.4f, col, ItSteal, 4f, 0.15f, StepTime, 0.45f);
            // The guard item gets a heavier impact, shake and sound, and sets the target's stun to
            // 0.6 s outright instead of taking the larger value.
            if (it == 2) // GUARDA BLINDADA: entrou a guarda de cristal
            {
                Fx.Impact(c, Vector3.up, col);
                Fx.Shake(StepTime, 0.25f);
                Sfx.Play(Snd.Bonk, 0.7f, 1f, 0.05f);
                seats[to].pawn.stunT = 0.6f;
            }
            else Sfx.Play(Snd.Hit, 0.4f, 1.3f, 0.05f);
        }

        /// <summary>ACERTO: impacto, faiscas, tremor e atordoamento do personagem.</summary>
        void HitFx(int v, int it)
        {
            if (seats[v].pawn == null) return;
            PartyPawn pw = seats[v].pawn;
            Vector3 c = PawnChest(v);
            Color col = ItemColor(it);
            Fx.Impact(c, Vector3.up, col, it == ItMeteor ? 1.6f : 1.1f);
            Fx.Burst(c, col, ItTriple, 7f, 0.15f, 0.6f, 14f, 0.6f);
            Fx.Shake(it == ItMeteor || it == 13 ? 0.6f : 0.35f, StepTime);
            // The victim is stunned for 0.8 s and held in pose 2 for 1.3 s.
            pw.stunT = 0.8f;
            pw.pose = 2; cheerUntil[v] = Time.time + 1.3f;
            Sfx.Play(it == 24 ? Snd.Thud : it == 12 ? Snd.Boom : Snd.Bonk, 0.65f, 1f, 0.05f);
            CamShot(pw.root.position, 10f, 42f, 0.9f);
        }

        /// <summary>DEVOLVIDO: flash no jogador, anel e texto.</summary>
        void MirrorFlashFx(int s)
        {
            if (seats[s].pawn == null) return;
            Fx.Burst(PawnChest(s), Hex("ffffff"), ItSteal, 7f, 0.12f, 0.5f, 14f, 0.6f);
            Fx.Ring(seats[s].pawn.root.position, 0.8f, Hex("ffc8f0"), 28, 6f, 0.15f, StepTime, 0.45f);
            Fx.Text("DEVOLVIDO!", seats[s].pawn.Head + Vector3.up * StepTime, Hex("ffc8f0"), 1.6f, 1.6f);
            Sfx.Play(Snd.Counter, 0.7f, 1.2f);
            CamShot(seats[s].pawn.root.position, 10f, 40f, 0.6f);
        }

        /// <summary>A LINGUA PUXOU: o personagem e arrastado ate o quadro indicado.</summary>
        void PullFx(int v, int space, int puller)
        {
            PartyPawn pw = seats[v].pawn;
            if (pw == null || pw.root == null) return;
            // The pull moves the pawn itself (kind 3, no transform) from where it stands to its
            // spot on the given space over 0.85 s, with no arc.
            PAnim an = AddAnim(3, null, pw.root.position, SpotPos(space, v), 0.85f, 0f, ItemColor(ItHook));
            an.seat = v;
            // The 10-link chain is drawn only when the puller's seat is valid.
            if (ValidSeat(puller)) { an.chainFrom = puller; an.links = NewChain(10); }
            Sfx.Play(Snd.Creak, 0.6f, 0.8f);
            Sfx.Play(Snd.Splash, 0.4f, 0.9f);
            CamShot((pw.root.position + SpotPos(space, v)) * 0.5f, 14f, 48f, 1f);
        }

        /// <summary>TROCA: os dois personagens trocam de quadro voando.</summary>
        void SwapFx(int p, int q)
        {
            // Each pawn flies to the spot of its own seat's current space, so the space fields
            // must already hold the traded spaces for the two pawns to trade places.
            for (int side = 0; side < 2; side++)
            {
                int s = side == 0 ? p : q;
                PartyPawn pw = seats[s].pawn;
                if (pw == null || pw.root == null) continue;
                // The swap flight lasts 0.9 s with a high 3.2 arc; the seat is set on the returned
                // record so StepAnim can find the pawn.
                AddAnim(1, null, pw.root.position, SpotPos(seats[s].space, s), 0.9f, 3.2f, ItemColor(ItSwap)).seat = s;
                Fx.Burst(pw.root.position + Vector3.up, seats[s].color, ItMeteor, 6f, 0.14f, 0.6f, 14f, 0.6f);
                Fx.Warp(pw.root.position, ItemColor(ItSwap));
            }
            Sfx.Play(Snd.Portal, 0.7f, 1.2f);
            if (ValidSeat(p) && ValidSeat(q)) CamShot((PawnChest(p) + PawnChest(q)) * 0.5f, Mathf.Clamp((PawnChest(p) - PawnChest(q)).magnitude + 8f, 12f, 44f), 52f, 1.2f);
        }

        /// <summary>ROUBO: o item da vitima e mostrado voando do peito dela ate o do ladrao.</summary>
        void StealFx(int victim, int thief, int item)
        {
            // Both seats must be valid before anything is shown, but the flight and text still
            // each need a pawn or model.
            if (!ValidSeat(victim) || !ValidSeat(thief)) return;
            Transform m = NewModel(item, 0.5f, false);
            if (m != null)
            {
                PAnim ma = AddAnim(0, m, PawnChest(victim), PawnChest(thief), 0.75f, 2.2f, ItemColor(item));
                ma.seat = victim; ma.toSeat = thief;
                int th = thief;
                ma.done = () =>
                {
                    if (ValidSeat(th) && seats[th].pawn != null)
                    {
                        Fx.Burst(seats[th].pawn.Head, ItemColor(item), ItMeteor, 5f, 0.14f, 0.6f, 14f, 0.6f);
                        Sfx.Play(Snd.Loot, 0.6f, 1.2f);
                    }
                };
            }
            if (seats[victim].pawn != null) Fx.Text("- " + ItemName(item), seats[victim].pawn.Head, Hex("c060ff"), 1.2f, 1.6f);
            // The camera frames the midpoint at clamp(distance + 8, 11, 40) for 1 s.
            CamShot((PawnChest(victim) + PawnChest(thief)) * 0.5f, Mathf.Clamp((PawnChest(victim) - PawnChest(thief)).magnitude + 8f, 11f, 40f), 50f, 1f);
        }

        /// <summary>METEORO caindo no quadro: marca o quadro-alvo e os vizinhos (distancia ate 1) no chao.</summary>
        void MeteorFx(int user, int sp)
        {
            Vector3 at = SpaceTop(sp);
            Color mc = ItemColor(ItMeteor);
            // feitico do meteoro sobre o quadro-alvo
            Fx.Spell(1, at, 2.4f, BlockFall, mc);
            // The arrays are made ready before PlDist fills plD with distances from the target
            // space.
            PlEnsureArrays();
            PlDist(sp, false, plD);
            for (int i = 0; i < spaces.Count; i++)
            {
                // Negative distances are skipped, so only the target (0) and spaces at distance 1
                // get a ground mark.
                if (plD[i] < 0 || plD[i] > 1) continue;
                Fx.Ground(SpaceTop(i), 1.1f, Hex("ff4a2a"), 1.3f);
            }
            Sfx.Play(Snd.Cast, 0.7f, 0.8f);
            Sfx.Play(Snd.Fireball, 0.6f, 0.7f);
            CamShot(at, 20f, 54f, 2.3f);
        }

        /// <summary>ONDA DE CHOQUE + faisca no quadro: 13 BOMBA / 14 METEORO (onda maior).
        /// Onda, chamas, pilar de luz, tremor e som.</summary>
        void BoomFx(int sp, int it)
        {
            Vector3 at = SpaceTop(sp);
            Color c = it == 13 ? ItemColor(13) : ItemColor(ItMeteor);
            // The meteor's shockwave, shake and lower-pitched explosion are larger than the
            // bomb's: radius 3.5 against 2.4, shake 0.8 against 0.55.
            Fx.Shockwave(at, it == ItMeteor ? 3.5f : 2.4f, c, it == ItMeteor ? 1.8f : 1.3f);
            Fx.Burst(at + Vector3.up * 0.6f, Hex("ffb02a"), 30, 9f, 0.2f, 0.8f, 14f, 0.6f);
            Fx.Burst(at + Vector3.up * 0.6f, c, ItTriple, 7f, 0.16f, 0.7f, 14f, 0.6f);
            Fx.Pillar(at, c, 6f, 1.4f, 0.5f);
            Fx.Shake(it == ItMeteor ? 0.8f : 0.55f, 0.45f);
            Sfx.Play(Snd.Explosion, 0.8f, it == ItMeteor ? 0.85f : 1.05f, 0.04f);
            CamShot(at, 13f, 46f, 1.1f);
        }

        /// <summary>BOMBA LANÇADA: o modelo da bomba VOA em arco do peito do dono ate o quadro
        /// escolhido; la refrescamos o visual da bomba e damos o anel de impacto no chao.</summary>
        void BombThrowFx(int owner, int sp)
        {
            Transform m = NewModel(13, 0.55f, true);
            Vector3 dest = SpaceTop(sp) + new Vector3(0.62f, StepTime, 0.62f);
            // Without a model the bomb visual is refreshed immediately; otherwise the refresh
            // waits for the landing callback so the bomb appears when the model arrives.
            if (m == null) { RefreshBomb(sp); return; }
            Vector3 org = PawnChest(owner);
            // The arc is a quarter of the throw distance clamped to 1.5..4; a throw of 10 units
            // arcs 2.5 high.
            PAnim a = AddAnim(0, m, org, dest, 0.85f, Mathf.Clamp((dest - org).magnitude * 0.25f, 1.5f, 4f), ItemColor(13));
            a.seat = owner;
            int s2 = sp;
            a.done = () => {
                RefreshBomb(s2);
                Fx.Ring(SpaceTop(s2), 0.4f, ItemColor(13), ItTriple, 4f, 0.15f, StepTime, 0.45f);
                Sfx.Play(Snd.Mine, 0.6f, 1f);
            };
            Sfx.Play(Snd.HeavySwing, 0.5f, 1.2f);
            // The camera distance is the throw length plus 8, clamped between 11 and QuickWait.
            CamShot((org + dest) * 0.5f, Mathf.Clamp((dest - org).magnitude + 8f, 11f, QuickWait), 50f, 1.1f);
        }
    }
}
