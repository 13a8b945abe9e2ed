/*
 * Runs the extra item set on the party board: item rolls, breadth-first distance queries over the
 * space graph, host coroutines that resolve each item, bot heuristics, and ApplyPlus, which turns
 * event sub-codes into state changes and effects. Hostile seat-targeted items go through a shot,
 * then HostResolveHostile (mirror, then shield), then HostApplyHostile, passing the outcome in
 * plFrom and plVictim. Per-seat flags live in plStatus (index 0 frozen, 1 curse, 2 reverse, 3
 * mirror, as the readers below use them) and per-space bomb owners in plBomb. Every BFS shares
 * plQ, plP0, plP1, plD and plD2, so a result lasts only until the next PlDist into that array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Plus ids index PlusGlyph offset by 12, so id 12 maps to entry 0.
        /// </summary>
        private static string ItemGlyphOf(int it)
        {
            // Other ids are clamped into ItemGlyph, so an out-of-range base id shows the first or
            // last glyph instead of throwing.
            if (!IsPlus(it)) return ItemGlyph[Mathf.Clamp(it, 0, ItemGlyph.Length - 1)];
            return PlusGlyph[it - 12];
        }
        /// <summary>
        /// Weighted pick over ids 0..ItemKinds-1, skipping up to two excluded ids; ids past the end
        /// of ItemWeights reuse its last weight. Example: weights 3,1,2 with except1 = 1 give total
        /// 5; a roll of 3 subtracts 3 (leaving 0, not below zero), skips id 1, subtracts 2 (leaving
        /// -2) and returns 2.
        /// </summary>
        private int RollItem(int except1 = -1, int except2 = -1)
        {
            int total = 0;
            for (int i = 0; i < ItemKinds; i++)
                if (i != except1 && i != except2) total += ItemWeights[Mathf.Min(i, ItemWeights.Length - 1)];
            // Max(1, total) keeps Next from getting 0 when every remaining weight is zero; the
            // roll is then 0 and the loop falls through to 0.
            int roll = rng.Next(Mathf.Max(1, total));
            for (int i = 0; i < ItemKinds; i++)
            {
                if (i == except1 || i == except2) continue;
                roll -= ItemWeights[Mathf.Min(i, ItemWeights.Length - 1)];
                if (roll < 0) return i;
            }
            // Reached only when no weight drives the roll below zero.
            return 0;
        }

        // ---------------- Plus: status e tabuleiro runico ----------------
        private bool PlStatus(int s, int k) { return s >= 0 && s < 8 && plStatus[s, k]; }
        private bool SpaceOk(int i) { return i >= 0 && i < spaces.Count; }

        /// <summary>
        /// Per-space bomb and hazard arrays are rebuilt only when the space count changes, so
        /// placed bombs survive repeated calls on the same board. Old marker objects are destroyed
        /// before the arrays are replaced; -1 marks a space with no bomb and no hazard owner.
        /// </summary>
        private void EnsurePlusBoard()
        {
            int n = spaces.Count;
            if (plBomb != null && plBomb.Length == n) return;
            if (plBombT != null) foreach (Transform t in plBombT)
                    if (t != null) Destroy(t.gameObject);
            if (plHazT != null) foreach (Transform t in plHazT)
                    if (t != null) Destroy(t.gameObject);
            plBomb = new int[n]; plBombT = new Transform[n]; plHazT = new Transform[n];
            plHazOwner = new int[n];
            for (int i = 0; i < n; i++) { plBomb[i] = -1; plHazOwner[i] = -1; }
        }
        /// <summary>
        /// The effects pivot is made on first use under root and kept until PlusReset destroys it;
        /// with no root it stays null.
        /// </summary>
        private Transform PlFxRoot()
        {
            if (plFxRoot == null && root != null)
                plFxRoot = VoxelFactory.Pivot(root, Vector3.zero, "ItensFesta");
            return plFxRoot;
        }
        /// <summary>
        /// Returns all item state to its start: running anims, statuses and their visuals for all 8
        /// seats, the effects root, board arrays, aiming data and UI pick mode. Nulling plBomb
        /// makes the next EnsurePlusBoard rebuild it, and the -1 values are the "none" sentinels
        /// the other methods test for.
        /// </summary>
        private void PlusReset()
        {
            for (int i = 0; i < anims.Count; i++) KillAnim(anims[i]);
            anims.Clear();
            // 8 seats by 4 statuses, the same bounds PlStatus checks.
            for (int s = 0; s < 8; s++)
            {
                plTriple[s] = false;
                for (int k = 0; k < 4; k++)
                {
                    plStatus[s, k] = false;
                    if (plStatusVis[s, k] != null) Destroy(plStatusVis[s, k].gameObject);
                    plStatusVis[s, k] = null;
                }
            }
            if (plFxRoot != null) Destroy(plFxRoot.gameObject);
            plFxRoot = null; plBomb = null;
            plBombT = null; plHazT = null; plHazOwner = null;
            aimRoot = null; aimBuiltFor = -1; rangeMarks = null; areaMarks = null; aimSeat = null;
            dotPool.Clear();
            plAreaOn = false; plPrevIt = -1; plCardIt = -1; plCineIt = -1;
            plCamUntil = -1f; plCamW = 0f;
            uiPickMode = 0; uiPickSlot = -1;
        }

        // ---------------- Plus: geometria do tabuleiro ----------------
        private void PlEnsureArrays()
        {
            // BFS scratch arrays are sized to the space count and reallocated only when it
            // changes; their contents are not kept across calls.
            int n = spaces.Count;
            if (plD != null && plD.Length == n) return;
            plD = new int[n]; plD2 = new int[n]; plQ = new int[n];
            plP0 = new int[n]; plP1 = new int[n];
        }
        /// <summary>
        /// Builds up to two predecessors per space from next0 and next1, so backward walks and
        /// undirected BFS can step against the arrows. Example: spaces 3 and 7 both leading to 8
        /// give plP0[8] = 3, plP1[8] = 7. A third predecessor is dropped, and a space whose next0
        /// and next1 are the same target is recorded once. Scanning ascending keeps plP0 at the
        /// lowest index.
        /// </summary>
        private void PlPreds()
        {
            int n = spaces.Count;
            for (int i = 0; i < n; i++) { plP0[i] = -1; plP1[i] = -1; }
            for (int i = 0; i < n; i++)
            {
                PSpace sp = spaces[i];
                for (int k = 0; k < 2; k++)
                {
                    int nx = k == 0 ? sp.next0 : sp.next1;
                    if (nx < 0 || nx >= n) continue;
                    if (plP0[nx] < 0) plP0[nx] = i;
                    else if (plP1[nx] < 0 && plP0[nx] != i) plP1[nx] = i;
                }
            }
        }
        /// <summary>
        /// Breadth-first step counts from src into d, with -1 for unreachable. With fwd it follows
        /// only next0 and next1; otherwise it also walks predecessors, giving undirected distance.
        /// Example: chain 0→1→2 from src 2 backward gives d[1] = 1 and d[0] = 2, while forward
        /// leaves both -1. PlEnsureArrays must have sized plQ and the predecessor arrays first.
        /// </summary>
        private void PlDist(int src, bool fwd, int[] d)
        {
            int n = spaces.Count;
            // Clearing to -1 first means an invalid src returns a fully unreachable map.
            for (int i = 0; i < n; i++) d[i] = -1;
            if (src < 0 || src >= n) return;
            if (!fwd) PlPreds();
            // Each space is marked when queued, so it enters plQ at most once and n slots are
            // enough.
            int qh = 0, qt = 0; d[src] = 0; plQ[qt++] = src;
            while (qh < qt)
            {
                int u = plQ[qh++];
                PSpace sp = spaces[u];
                for (int k = 0; k < 4; k++)
                {
                    // k 0 and 1 are the forward links; k 2 and 3 add the predecessors only for
                    // backward searches, and are -1 (skipped) when fwd.
                    int nx = k == 0 ? sp.next0 : k == 1 ? sp.next1 : (fwd ? -1 : (k == 2 ? plP0[u] : plP1[u]));
                    if (nx < 0 || nx >= n || d[nx] >= 0) continue;
                    d[nx] = d[u] + 1;
                    if (qt < n) plQ[qt++] = nx;
                }
            }
        }
        /// <summary>
        /// Undirected step count between two seats' spaces; 99 stands for invalid or unreachable so
        /// it fails any range check. It overwrites plD2, so a caller still reading plD2 must not
        /// call this in between.
        /// </summary>
        private int PlSeatDist(int a, int b)
        {
            if (!ValidSeat(a) || !ValidSeat(b) || spaces.Count == 0) return 99;
            PlEnsureArrays();
            PlDist(seats[a].space, false, plD2);
            int sb = seats[b].space;
            if (!SpaceOk(sb) || plD2[sb] < 0) return 99;
            return plD2[sb];
        }
        /// <summary>
        /// A range of zero or less means no limit.
        /// </summary>
        private bool PlSeatInRange(int s, int t, int it)
        {
            int r = PlRange(it);
            return r <= 0 || PlSeatDist(s, t) <= r;
        }
        // Validade de um espaco sem duplicar a BFS por alvo.
        private bool PlSpaceValid(int s, int it, int sp, int[] d, int[] f)
        {
            // d is the undirected distance from the user and f the forward-only distance, both
            // filled by the caller once so many spaces can be tested without a new BFS each. Items
            // other than 13, 14 and 21 never accept a space.
            if (!SpaceOk(sp)) return false;
            int r = PlRange(it);
            switch (it)
            {
                case 13:
                    EnsurePlusBoard();
                    // The bomb space must not be space 0 or a type-0 space, lies 1..r steps away
                    // in either direction, and holds no bomb and no trap.
                    return sp != 0 && spaces[sp].type != 0 && d[sp] >= 1 && d[sp] <= r && plBomb[sp] < 0 && (trapOwner == null || sp >= trapOwner.Length || trapOwner[sp] < 0);
                // Any space 1..r away, in either direction.
                case 14: return d[sp] >= 1 && d[sp] <= r;
                // Only spaces reached by moving forward, 1..r steps, excluding space 0 and type-0
                // spaces.
                case 21: return sp != 0 && spaces[sp].type != 0 && f[sp] >= 1 && f[sp] <= r;
                default: return false;
            }
        }
        /// <summary>
        /// Runs both searches from the seat's space, overwriting plD and plD2, then delegates to
        /// PlSpaceValid.
        /// </summary>
        private bool PlSpaceOkFor(int s, int it, int sp)
        {
            if (!ValidSeat(s)) return false;
            PlEnsureArrays();
            PlDist(seats[s].space, false, plD);
            PlDist(seats[s].space, true, plD2);
            return PlSpaceValid(s, it, sp, plD, plD2);
        }
        /// <summary>
        /// Picks the space to step back onto. With two predecessors where the first is a fork space
        /// and the second is not, the second wins: a = 5 with fork ≥ 0 and b = 9 with fork &lt; 0
        /// returns 9. Otherwise it takes the first found, or -1 when there is none.
        /// </summary>
        private int PlPrevSpace(int i)
        {
            PlEnsureArrays();
            PlPreds();
            if (!SpaceOk(i)) return -1;
            int a = plP0[i], b = plP1[i];
            if (a >= 0 && b >= 0 && spaces[a].fork >= 0 && spaces[b].fork < 0) return b;
            return a >= 0 ? a : b;
        }
        /// <summary>
        /// Non-Plus items accept any target. Aim mode 1 needs another valid seat in range; modes 2
        /// and 3 need a valid space; other modes accept anything.
        /// </summary>
        private bool PlusValidTarget(int s, int it, int b)
        {
            if (!IsPlus(it)) return true;
            switch (PlAim(it))
            {
                case 1: return ValidSeat(b) && b != s && PlSeatInRange(s, b, it);
                case 2: case 3: return PlSpaceOkFor(s, it, b);
            }
            return true;
        }
        /// <summary>
        /// Seconds each item's projectile takes; callers wait this long before resolving the hit,
        /// and unlisted ids use 0.6.
        /// </summary>
        private static float PlShotTime(int it)
        {
            return it == 12 ? 0.65f : it == 16 ? 0.5f : it == 18 ? 0.6f
                : it == 19 ? 0.7f : it == 17 ? 0.55f : it == 22 ? 0.6f
                : it == 15 ? 0.5f : it == 2 ? 0.5f : 0.6f;
        }
        // Efeito do item Plus no host.
        private IEnumerator HostUsePlus(int s, int it, int b)
        {
            // b is a seat index for the hostile items and a space index for 13, 14 and 21.
            if (!ValidSeat(s)) yield break;
            PSeat u = seats[s];
            switch (it)
            {
                case 12:
                case 16:
                case 18:
                case 17:
                case 22:
                case 19:
                case 15:
                    // Hostile items share one path: emit the shot, wait it out, resolve mirror and
                    // shield, then apply.
                    if (!ValidSeat(b) || b == s) yield break;
                    Emit(120, s, 1, b, it);
                    // The extra 0.1 s puts the resolution after the shot time.
                    yield return new WaitForSeconds(PlShotTime(it) + 0.1f);
                    yield return StartCoroutine(HostResolveHostile(s, b, it));
                    // plVictim below zero means a shield absorbed the hit or a swap came back off
                    // a mirror, so nothing is applied.
                    if (plVictim < 0) { yield return new WaitForSeconds(0.5f); yield break; }
                    // plFrom may now be the original target if a mirror sent the item back.
                    yield return StartCoroutine(HostApplyHostile(plFrom, plVictim, it));
                    break;
                case 13:
                    if (!SpaceOk(b)) yield break;
                    // The host does not write plBomb here; sub-code 10 with b = 1 is the ApplyPlus
                    // case that records the owner on space b.
                    Emit(120, s, 10, b, 1);
                    Toast(s, 5, u.name + " escondeu uma Bomba Rúnica no caminho!");
                    yield return new WaitForSeconds(1.0f);
                    break;
                case 14:
                    if (!SpaceOk(b)) yield break;
                    Emit(120, s, 8, b);
                    Toast(s, 3, u.name + " chamou o Meteoro do Dragão!");
                    yield return new WaitForSeconds(1.25f);
                    Emit(120, 0, 9, b, ItMeteor);
                    PlEnsureArrays();
                    // Undirected BFS from the impact space; every seat within one step is hit, the
                    // user included. Example: impact on 10 hits seats on 9 and 11 but not on 12.
                    PlDist(b, false, plD);
                    int hit = 0;
                    for (int i = 0; i < seatCount; i++)
                    {
                        int sp = seats[i].space;
                        if (!SpaceOk(sp) || plD[sp] < 0 || plD[sp] > 1) continue;
                        hit++;
                        if (seats[i].shield) Emit(ItMeteor, i, 0, 1);
                        else { Emit(120, i, 3, 0, ItMeteor); HostHurt(i, 2); }
                    }
                    if (hit == 0) Toast(s, 0, "O meteoro não acertou ninguém...");
                    yield return new WaitForSeconds(1.0f);
                    break;
                case 21:
                    if (!SpaceOk(b)) yield break;
                    // Sub-code 11 is the ApplyPlus case that moves the user's seat to space b.
                    Emit(120, s, 11, b);
                    yield return new WaitForSeconds(1.0f);
                    break;
                case 23:
                    // Sub-code 6 with a = 3, b = 1 is the ApplyPlus case that turns status 3, the
                    // mirror, on for the user.
                    Emit(120, s, 6, 3, 1);
                    Toast(s, 5, u.name + " está protegido pela Bolha Espelhada");
                    yield return new WaitForSeconds(0.6f);
                    break;
                case 24:
                    Emit(120, s, 13);
                    Toast(s, 3, u.name + " soltou o Sopro do Dragão!");
                    yield return new WaitForSeconds(1.0f);
                    // Rajada: alvos de distancia <= raio a partir do dono.
                    PlEnsureArrays();
                    // Distance is measured from the user's own space, and the user is skipped;
                    // each unshielded seat in range drops up to 3 coins onto its space and takes 1
                    // damage.
                    PlDist(u.space, false, plD);
                    int brR = PlRange(24), burned = 0;
                    for (int i = 0; i < seatCount; i++)
                    {
                        if (i == s) continue;
                        int sp = seats[i].space;
                        if (!SpaceOk(sp) || plD[sp] < 0 || plD[sp] > brR) continue;
                        burned++;
                        if (seats[i].shield) Emit(ItMeteor, i, 0, 1);
                        else { Emit(120, i, 3, 0, 24); HostDropCoins(i, 3); HostHurt(i, 1); }
                    }
                    if (burned == 0) Toast(s, 0, "Ninguém estava perto do fogo...");
                    yield return new WaitForSeconds(0.9f);
                    break;
            }
        }

        // Resolucao reativa: Espelho primeiro, depois o ESCUDO.
        private IEnumerator HostResolveHostile(int s, int t, int it)
        {
            // Defaults to the plain hit; a mirror on the target reverses from and victim.
            plFrom = s; plVictim = t;
            // Sub-code 2 is the ApplyPlus case that clears the mirror and draws the return shot,
            // so a mirror blocks one item.
            if (PlStatus(t, 3))
            {
                Emit(120, t, 2, s, it);
                Toast(t, 5, seats[t].name + " devolveu " + ItemName(it) + " com a Bolha Espelhada!");
                yield return new WaitForSeconds(PlShotTime(it) + 0.15f);
                plFrom = t; plVictim = s;
                // A returned swap would just swap the same pair, so resolution stops here.
                // plVictim is cleared, so the caller's < 0 check skips the apply.
                if (it == ItSwap) { plVictim = -1; yield break; } // troca devolvida: nada a aplicar
            }
            // The shield is checked on whoever is now the victim, so a reflected item can still be
            // blocked by the original user's own shield.
            if (ValidSeat(plVictim) && seats[plVictim].shield)
            {
                Emit(ItMeteor, plVictim, 0, 1);
                plVictim = -1;
            }
        }
        private IEnumerator HostApplyHostile(int from, int v, int it)
        {
            // from and v are the sides after resolution, so a reflected item applies its effect to
            // the original user.
            PSeat f = seats[from], V = seats[v];
            switch (it)
            {
                case 12:
                    Emit(120, v, 3, 0, 12);
                    Toast(from, 3, f.name + " acertou " + V.name + " com o Arco das Nuvens!");
                    HostHurt(v, 2);
                    yield return new WaitForSeconds(0.8f);
                    break;
                case 16:
                    // The amount is taken before the pull animation, capped at 3 and at the
                    // victim's coins.
                    int take = Mathf.Min(3, V.coins);
                    // Sub-code 4 moves the victim onto the user's space.
                    Emit(120, v, 4, f.space, from);
                    Toast(from, 2, f.name + " puxou " + V.name + " com o Gancho do Kraken!");
                    yield return new WaitForSeconds(0.95f);
                    if (take > 0) { HostCoins(v, -take); HostCoins(from, take, true); }
                    yield return new WaitForSeconds(0.5f);
                    break;
                case 15:
                    Emit(120, from, 5, v);
                    Toast(from, 2, f.name + " e " + V.name + " trocaram de lugar!");
                    // Sub-code 5 swaps the two seats' spaces; the wait is BlockFall seconds.
                    yield return new WaitForSeconds(BlockFall);
                    break;
                case 17:
                    // Sub-code 6 turns on status 0 here, status 1 for item 19 and status 2 for
                    // item 22; PlusFrozen, PlusCurseRoll and PlusReverseNow read and clear them
                    // later.
                    Emit(120, v, 6, 0, 1);
                    Toast(from, 2, V.name + " ficou preso na Prisão de Gelo e vai perder a próxima vez!");
                    yield return new WaitForSeconds(0.9f);
                    break;
                case 19:
                    Emit(120, v, 6, 1, 1);
                    Toast(from, 5, V.name + " foi amaldiçoado: o próximo dado vale a metade!");
                    yield return new WaitForSeconds(0.8f);
                    break;
                case 22:
                    Emit(120, v, 6, 2, 1);
                    Toast(from, 4, V.name + " vai andar para trás na próxima vez!");
                    yield return new WaitForSeconds(0.8f);
                    break;
                case 18:
                    // Steals one random held item if the user has a free slot, otherwise up to 5
                    // coins.
                    int slot = f.FreeSlot();
                    int carrying = 0;
                    for (int i = 0; i < 3; i++) if (V.items[i] >= 0) carrying++;
                    if (carrying > 0 && slot >= 0)
                    {
                        // Picks the pick-th non-empty slot. Example: items [-1, 7, 20] give
                        // carrying 2; pick 1 skips slot 1 and chooses slot 2.
                        int pick = rng.Next(carrying), from2 = -1;
                        for (int i = 0; i < 3; i++)
                            if (V.items[i] >= 0) { if (pick-- == 0) { from2 = i; break; } }
                        int what = V.items[from2];
                        // Packs the destination slot in the low byte and the item id above it,
                        // decoded in ApplyPlus case 7: slot 2, item 14 send 2 | 3584 = 3586.
                        Emit(120, v, 7, from2, from, slot | (what << 8));
                        Toast(from, 5, f.name + " roubou " + ItemName(what) + " de " + V.name + "!");
                    }
                    else
                    {
                        int take2 = Mathf.Min(5, V.coins);
                        Emit(120, v, 3, 0, ItSteal);
                        if (take2 > 0) { HostCoins(v, -take2); HostCoins(from, take2, true); }
                        Toast(from, 5, f.name + " roubou " + take2 + " moedas de " + V.name + " com a Mão Sombria!");
                    }
                    yield return new WaitForSeconds(0.9f);
                    break;
            }
        }
        // Derruba ate n moedas no espaco da vitima.
        private void HostDropCoins(int v, int n)
        {
            if (!ValidSeat(v)) return;
            int take = Mathf.Min(n, seats[v].coins);
            if (take <= 0) return;
            int sp = seats[v].space;
            HostCoins(v, -take);
            if (pile != null && SpaceOk(sp) && sp < pile.Length)
                Emit(ItHook, 0, 0, sp, 0, pile[sp] + take);
        }
        private bool PlusFrozen(int s) { return PlStatus(s, 0); }
        /// <summary>
        /// Shows the lost-turn banner, then clears status 0 through sub-code 6 with b = 0.
        /// </summary>
        private IEnumerator HostThaw(int s)
        {
            PSeat u = seats[s];
            Banner(2, 1.8f, "CONGELADO!", u.name + " perdeu a vez");
            yield return new WaitForSeconds(0.5f + 0.6f);
            Emit(120, s, 6, 0, 0);
            yield return new WaitForSeconds(0.9f);
        }
        // Maldicao: divide os dados pela metade e consome o status.
        private void PlusCurseRoll(int s, ref int v1, ref int v2)
        {
            if (!PlStatus(s, 1)) return;
            v1 = (v1 + 1) / 2;
            if (v2 > 0) v2 = (v2 + 1) / 2;
            Emit(120, s, 6, 1, 0);
            Toast(s, 5, "Maldição do Dado: " + seats[s].name + " anda só a metade!");
        }
        // Terceiro dado: rolado a parte e enviado com o total.
        private int PlusThirdDie(int s, int sofar)
        {
            // plTriple is a one-shot flag cleared on use; when it is not set, 0 is added to the
            // total.
            if (s < 0 || s >= 8 || !plTriple[s]) return 0;
            plTriple[s] = false;
            // Next(1, 7) gives 1..6. The curse halves this die too but is not cleared here, so
            // PlusCurseRoll still sees it.
            int d = rng.Next(1, 7);
            if (PlStatus(s, 1)) d = (d + 1) / 2;
            Emit(120, s, 12, d, sofar + d);
            return d;
        }
        // Vento Contrario: consome o status e indica se anda para tras.
        private bool PlusReverseNow(int s)
        {
            // Returns true once per status; the emitted event clears status 2.
            if (!PlStatus(s, 2)) return false;
            Emit(120, s, 6, 2, 0);
            return true;
        }
        // Anda para tras passo a passo, recolhendo moedas e pisando em Bombas.
        private IEnumerator HostMoveBack(int s, int steps)
        {
            // Walks back one space per step through PlPrevSpace, collecting any coin pile and
            // checking bombs on each space. moveBroke, set by HostPlusPass on a knockout, stops
            // the walk early and skips resetting moveLeft; running out of predecessors only ends
            // the loop.
            PSeat p = seats[s];
            moveBroke = false;
            Toast(s, 4, p.name + " foi levado pelo Vento Contrário e anda para trás!");
            for (int left = steps; left > 0; left--)
            {
                int prv = PlPrevSpace(p.space);
                if (prv < 0) break;
                // The last argument is the number of steps still left after this one.
                Emit(6, s, 0, prv, left - 1);
                yield return new WaitForSeconds(StepTime);
                if (pile != null && prv < pile.Length && pile[prv] > 0)
                {
                    int c = pile[prv];
                    Emit(ItHook, 0, 0, prv);
                    HostCoins(s, c, true);
                    Toast(s, 1, p.name + " achou " + c + " moedas no chão!");
                }
                yield return StartCoroutine(HostPlusPass(s, prv)); // Bombas
                if (moveBroke) yield break;
            }
            if (ValidSeat(s)) seats[s].moveLeft = -1;
        }
        private IEnumerator HostPlusPass(int s, int sp)
        {
            // A bomb fires only for a seat other than its owner. Sub-code 9 with b = 13 is the
            // ApplyPlus case that removes the bomb.
            EnsurePlusBoard();
            if (!SpaceOk(sp) || !ValidSeat(s)) yield break;
            int owner = plBomb[sp];
            if (owner < 0 || owner == s) yield break;
            PSeat p = seats[s];
            Emit(120, owner, 9, sp, 13);
            Toast(s, 3, p.name + " pisou na Bomba Rúnica de " + (ValidSeat(owner) ? seats[owner].name : "?") + "!");
            bool ko = false;
            // A shield blocks the damage and the owner gets no coins; otherwise 2 damage and 3
            // coins to the owner.
            if (p.shield) Emit(ItMeteor, s, 0, 1);
            else
            {
                Emit(120, s, 3, 0, 13);
                ko = HostHurt(s, 2);
                if (ValidSeat(owner)) HostCoins(owner, 3, true);
            }
            yield return new WaitForSeconds(1.0f);
            // Set after the wait, so HostMoveBack's check right after this coroutine sees it.
            if (ko) moveBroke = true;
        }

        // ---------------- Heuristicas (so o host, pelo RNG da sorte) ----------------
        private int PlLeader(int s, int it, bool needRange)
        {
            // Picks the strongest rival: score ×3 plus coins plus items ×2, lowered for shields,
            // mirrors and a status the item would repeat. Example: score 2, 5 coins, 1 item gives
            // 13; a mirror makes it -47. A best of -30 or less returns -1, so a field of only
            // protected rivals is skipped. Ties keep the lower seat.
            int best = -1, bestScore = int.MinValue;
            for (int i = 0; i < seatCount; i++)
            {
                if (i == s || !ValidSeat(i) || (needRange && !PlSeatInRange(s, i, it))) continue;
                PSeat o = seats[i];
                int sc = goal.ScoreOf(i) * 3 + o.coins + o.ItemCount() * 2;
                if (o.shield) sc -= 40;
                if (PlStatus(i, 3)) sc -= 60;
                if (it == ItCage && PlStatus(i, 0)) sc -= 80;
                if (it == 19 && PlStatus(i, 1)) sc -= 80;
                if (it == ItReverse && PlStatus(i, 2)) sc -= 80;
                if (sc > bestScore) { bestScore = sc; best = i; }
            }
            return bestScore <= -30 ? -1 : best;
        }
        /// <summary>
        /// Fixed preference per space type, used to compare two spaces: types 2 and 5 score -3, 6
        /// scores 4, 3 and 8 score 3, 1 and 7 score 2, others 1.
        /// </summary>
        private int PlSpaceValue(int sp)
        {
            if (!SpaceOk(sp)) return 0;
            int ty = spaces[sp].type;
            return ty == 2 || ty == 5 ? -3 : ty == 6 ? 4
                : ty == 3 || ty == 8 ? 3 : ty == 1 || ty == 7 ? 2 : 1;
        }
        /// <summary>
        /// Chooses a target and whether a bot uses the item; rng.Next(MgExtBase) &lt; N passes with
        /// chance N out of MgExtBase.
        /// </summary>
        private bool PlusBotUse(int s, int it, out int target)
        {
            target = 0;
            PSeat me = seats[s];
            switch (it)
            {
                case 12: target = PlLeader(s, it, true); return target >= 0 && rng.Next(MgExtBase) < 75;
                case 17: target = PlLeader(s, it, false); return target >= 0 && rng.Next(MgExtBase) < 70;
                case 19: target = PlLeader(s, it, false); return target >= 0 && rng.Next(MgExtBase) < 60;
                case 22: target = PlLeader(s, it, false); return target >= 0 && rng.Next(MgExtBase) < 55;
                case 16:
                    // Richest rival in range with more than 2 coins that has no shield and no
                    // mirror; no random roll.
                    int who = -1, most = 2;
                    for (int i = 0; i < seatCount; i++)
                        if (i != s && !seats[i].shield && !PlStatus(i, 3) && seats[i].coins > most && PlSeatInRange(s, i, it))
                        { most = seats[i].coins; who = i; }
                    target = who; return who >= 0;
                case 18:
                    int q = -1, bestV = 0;
                    for (int i = 0; i < seatCount; i++)
                    {
                        if (i == s || seats[i].shield || PlStatus(i, 3) || !PlSeatInRange(s, i, it)) continue;
                        // Example: one item and 3 coins give 13; no items and 4 coins give 4,
                        // below the required 5, so the item is kept.
                        int v = seats[i].ItemCount() * 10 + Mathf.Min(5, seats[i].coins);
                        if (v > bestV) { bestV = v; q = i; }
                    }
                    target = q; return q >= 0 && bestV >= 5;
                case 15:
                    int goalSp = goal.BotTargetSpace(s);
                    if (goalSp >= 0)
                    {
                        int mine = StepsTo(me.space, goalSp, 40);
                        // A rival must need fewer than mine - 4 steps: with mine = 20 only rivals
                        // 15 steps or closer count, and the closest wins.
                        int rival = -1, riSteps = mine - 4;
                        for (int i = 0; i < seatCount; i++)
                        {
                            if (i == s || seats[i].shield) continue;
                            int r = StepsTo(seats[i].space, goalSp, 40);
                            if (r < riSteps) { riSteps = r; rival = i; }
                        }
                        target = rival; if (rival >= 0) return true;
                    }
                    target = PlLeader(s, it, false);
                    // Fallback: swap with the leader only if its space is worth more than the
                    // bot's.
                    return target >= 0 && PlSpaceValue(seats[target].space) > PlSpaceValue(me.space)
                           && rng.Next(MgExtBase) < 35;
                case 13:
                    PlEnsureArrays();
                    PlDist(me.space, false, plD);
                    PlDist(me.space, true, plD2);
                    int bl = -1, blv = 0;
                    for (int sp = 1; sp < spaces.Count; sp++)
                    {
                        if (!PlSpaceValid(s, it, sp, plD, plD2)) continue;
                        int br = 0;
                        for (int i = 0; i < seatCount; i++)
                        {
                            if (i == s) continue;
                            int d = StepsTo(seats[i].space, sp, 12);
                            // Rivals 1..10 steps before the space add 3 - d/4: 3 for d = 1..3, 2
                            // for 4..7, 1 for 8..10.
                            if (d >= 1 && d <= 10) br += 3 - d / 4; // rival esta chegando
                        }
                        // plD2 here is the forward distance from the bot, so spaces ahead of it
                        // score 2 less.
                        if (plD2[sp] >= 0) br -= 2; // casa de quem ja passou
                        if (br > blv) { blv = br; bl = sp; }
                    }
                    target = bl; return bl >= 0 && rng.Next(MgExtBase) < 80;
                case 14:
                    PlEnsureArrays();
                    PlDist(me.space, false, plD);
                    PlDist(me.space, true, plD2);
                    var cands = new List<int>();
                    for (int sp = 0; sp < spaces.Count; sp++) if (PlSpaceValid(s, it, sp, plD, plD2)) cands.Add(sp);
                    int cb = -1, cbv = 0;
                    int[] tds = new int[spaces.Count];
                    foreach (int sp in cands)
                    {
                        // Each candidate gets its own BFS into tds, leaving plD and plD2 intact
                        // for PlSpaceValid.
                        PlDist(sp, false, tds);
                        int cv = 0;
                        for (int i = 0; i < seatCount; i++)
                        {
                            int ts = seats[i].space;
                            if (!SpaceOk(ts) || tds[ts] < 0 || tds[ts] > 1) continue;
                            // The bot in the blast costs 4; each unshielded rival adds 2, plus 1
                            // if its score beats the bot's. Example: two rivals, one leading, give
                            // 5, which passes the 4 threshold without a roll.
                            if (i == s) cv -= 4;
                            else if (!seats[i].shield) cv += 2 + (goal.ScoreOf(i) > goal.ScoreOf(s) ? 1 : 0);
                        }
                        if (cv > cbv) { cbv = cv; cb = sp; }
                    }
                    target = cb;
                    return cb >= 0 && (cbv >= 4 || rng.Next(MgExtBase) < 50);
                case 21:
                    PlEnsureArrays();
                    PlDist(me.space, false, plD);
                    PlDist(me.space, true, plD2);
                    int goal2 = goal.BotTargetSpace(s);
                    int lb = -1, lbv = int.MinValue;
                    for (int sp = 1; sp < spaces.Count; sp++)
                    {
                        if (!PlSpaceValid(s, it, sp, plD, plD2)) continue;
                        // With a goal, prefers the space nearest it; otherwise type value ×2 plus
                        // a third of the forward distance.
                        int lv = goal2 >= 0 ? -StepsTo(sp, goal2, 40) * 2 : PlSpaceValue(sp) * 2 + plD2[sp] / 3;
                        if (lv > lbv) { lbv = lv; lb = sp; }
                    }
                    target = lb;
                    if (lb < 0) return false;
                    // Used when it saves more than 4 steps toward the goal, otherwise with chance
                    // ItemKinds out of MgExtBase.
                    if (goal2 >= 0) return StepsTo(lb, goal2, 40) < StepsTo(me.space, goal2, 40) - 4 || rng.Next(MgExtBase) < ItemKinds;
                    return rng.Next(MgExtBase) < 45;
                case 20:
                    int goalDist = goal.BotTargetSpace(s);
                    int gd = goalDist >= 0 ? StepsTo(me.space, goalDist, 40) : 99;
                    // Used when the goal is 10..39 steps away (99 stands for no goal), or one time
                    // in three otherwise.
                    return (gd > 9 && gd < 40) || rng.Next(3) == 0;
                case 23:
                    // Never used while the mirror is already on; otherwise a coin flip.
                    return !PlStatus(s, 3) && rng.Next(2) == 0;
                case 24:
                    PlEnsureArrays();
                    PlDist(me.space, false, plD);
                    // Ao menos um rival dentro do alcance.
                    int inCone = 0;
                    for (int i = 0; i < seatCount; i++)
                    {
                        if (i == s || seats[i].shield) continue;
                        int sp = seats[i].space;
                        if (SpaceOk(sp) && plD[sp] >= 0 && plD[sp] <= PlRange(24)) inCone++;
                    }
                    return inCone >= 1;
            }
            return false;
        }

        // ---------------- Camada de FX e presenca do Plus ----------------
        private void ApplyPlus(PEv e)
        {
            // Applies one event's sub-code (e.q) to local state and effects; p is the acting seat,
            // and each case checks its indices before writing.
            int p = (int)e.p;
            switch (e.q)
            {
                case 1: if (ValidSeat(p) && ValidSeat(e.a)) ShotFx(p, e.a, e.b); break;
                case 2:
                    if (!ValidSeat(p)) break;
                    SetStatus(p, 3, false, false);
                    MirrorFlashFx(p);
                    if (ValidSeat(e.a)) ShotFx(p, e.a, e.b);
                    break;
                case 3: if (ValidSeat(p)) HitFx(p, e.b); break;
                // Pull: the seat lands on space a.
                case 4: if (ValidSeat(p) && SpaceOk(e.a)) { seats[p].space = e.a; PullFx(p, e.a, e.b); } break;
                case 5:
                    if (ValidSeat(p) && ValidSeat(e.a) && p != e.a)
                    {
                        int tmp = seats[p].space; seats[p].space = seats[e.a].space; seats[e.a].space = tmp;
                        SwapFx(p, e.a);
                    }
                    break;
                case 6:
                    if (ValidSeat(p) && (int)e.a >= 0 && (int)e.a < 4) SetStatus(p, e.a, e.b == 1, true);
                    break;
                case 7:
                    // Decodes the packing from HostApplyHostile: b is the receiving seat, c holds
                    // the slot in its low byte and the item id in the next byte.
                    int from = e.b, toSlot = e.c & 0xFF, fromIt = (e.c >> 8) & 0xFF;
                    if (ValidSeat(p) && (int)e.a >= 0 && (int)e.a < 3) seats[p].items[e.a] = -1;
                    if (ValidSeat(from) && toSlot < 3 && fromIt < ItemKinds)
                        seats[from].items[toSlot] = fromIt;
                    StealFx(p, from, fromIt);
                    break;
                case 8: if (SpaceOk(e.a)) MeteorFx(p, (int)e.a); break;
                case 9:
                    if (SpaceOk(e.a))
                    {
                        EnsurePlusBoard();
                        // Only b == 13 clears a bomb from the space; other values just play the
                        // explosion.
                        if (e.b == 13 && plBomb[e.a] >= 0) { plBomb[e.a] = -1; RefreshBomb((int)e.a); }
                        BoomFx((int)e.a, e.b);
                    }
                    break;
                case 10:
                    if (SpaceOk(e.a))
                    {
                        EnsurePlusBoard();
                        // b == 1 with a valid seat records p as owner and animates the throw;
                        // anything else clears the space and refreshes its marker.
                        plBomb[e.a] = e.b == 1 && ValidSeat(p) ? p : -1;
                        if (e.b == 1 && ValidSeat(p)) BombThrowFx(p, (int)e.a);
                        else RefreshBomb((int)e.a);
                    }
                    break;
                case 11:
                    if (ValidSeat(p) && SpaceOk(e.a)) { seats[p].space = e.a; BlinkFx(p, (int)e.a); }
                    break;
                case 12: if (ValidSeat(p)) ThirdDieFx(p, (int)e.a, (int)e.b); break;
                case 13: if (ValidSeat(p)) BreathFx(p); break;
            }
        }
        /// <summary>
        /// Start time is stamped only on an off-to-on change, and visuals refresh on every call.
        /// Effects play only when asked, on a real change, for a seat with a pawn; k indexes
        /// StatusColors and StatusNames.
        /// </summary>
        private void SetStatus(int s, int k, bool on, bool fx)
        {
            bool was = plStatus[s, k];
            plStatus[s, k] = on;
            if (on && !was) plStatusT[s, k] = Time.time;
            RefreshStatusVis(s);
            if (!fx || was == on || !ValidSeat(s) || seats[s].pawn == null) return;
            PartyPawn p = seats[s].pawn;
            Color col = StatusColors[k];
            if (on)
            {
                Fx.Burst(p.Head, col, ItHook, 5f, 0.14f, 0.6f);
                Fx.Text(StatusNames[k] + "!", p.Head + Vector3.up * StepTime, col);
                Sfx.Play(k == 0 ? Snd.Hook : k == 2 ? (Snd)ItCage : k == 1 ? Snd.Curse : Snd.Coin, 0.65f, 1.05f);
                // Every status but 3 also sets the pawn's pose and holds it for 1.2 s through
                // cheerUntil.
                if (k != 3) { p.pose = 2; cheerUntil[s] = Time.time + 1.2f; }
            }
            else
            {
                Fx.Burst(p.root.position + Vector3.up, col, k == 0 ? 26 : ItMeteor, k == 0 ? 7f : 5f, k == 0 ? 0.2f : 0.13f, 0.7f);
                Sfx.Play(k == 0 ? (Snd)ItHook : Snd.Shield, 0.6f, 1.1f);
            }
        }
    }
}
