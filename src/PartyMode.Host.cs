/*
 * Runs the whole party on the host as coroutines. HostGame loops over rounds and, within each
 * round, over seats in turn order, stopping as soon as the goal reports game over. Each turn asks
 * for at most one item, rolls, moves step by step, then resolves the landing space. Answers reach
 * the waiting coroutine through the shared fields ansA, ansB and hostAnswered, which HostInput
 * writes and AskWait reads. moveBroke tells HostTurn that a move ended early. Coin and heart
 * changes are computed here and applied only through Emit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // O anfitrião joga a festa: rodadas, vez de cada um, perguntas, dados, passos, casas e minigames.
    // Tudo sai por Emit, que aplica aqui e manda aos convidados.
    public partial class PartyMode
    {
        // Itens nomeados pelo efeito na prévia do alvo.
        const int ItAugment = 6, ItMoneyAll = 7, ItHalf = 19, ItMixMoney = 24;
        // Grade das salas online: 5 colunas x 6 linhas.
        const int RoomSlots = PartyRoomSlots.Count, RowsMax = (RoomSlots + 4) / 5;
        const float CxCell = 236f, CyCell = 100f;

        /// <summary>
        /// Builds the tower goal and passes this mode to it, so the goal can call back into the
        /// mode.
        /// </summary>
        IPartyGoal CreateGoal() { return new TowerGoal(this); }

        // ---------------- o jogo inteiro ----------------
        IEnumerator HostGame()
        {
            yield return new WaitForSeconds(1f);
            // The banner lasts 3.2 s and the wait below is 3.4 s, so the banner has cleared before
            // the goal starts.
            Banner(1, 3.2f, goal.Title, goal.Rule);
            yield return new WaitForSeconds(3.4f);
            goal.OnGameStart();
            bool over = false;
            // over is checked in both loops, so a game-over result ends the round and the whole
            // game at once.
            for (int r = 1; r <= maxRounds && !over; r++)
            {
                Emit(2, 0, 0, r, maxRounds);
                Emit(1, (int)PSt.Board);
                yield return new WaitForSeconds(1.2f);
                yield return StartCoroutine(MapRoundStart(r));
                // order[k] maps turn position to seat; seats that fail ValidSeat are skipped
                // without a turn.
                for (int k = 0; k < seatCount && !over; k++)
                {
                    int s = order[k];
                    if (!ValidSeat(s)) continue;
                    yield return StartCoroutine(HostTurn(s));
                    // Checking after every turn lets a winning turn end the game before the
                    // remaining players move.
                    over = goal.IsGameOver();
                }
                // Leaving here skips this round's minigame and the goal's round-end step, and goes
                // straight to the final.
                if (over) break;
                yield return StartCoroutine(HostMinigame());
                // Returns to the board state after the minigame, before the goal's round-end step
                // runs.
                Emit(1, (int)PSt.Board);
                yield return StartCoroutine(goal.OnRoundEnd(r));
                over = goal.IsGameOver();
            }
            // Reached both when the goal ends the game and when maxRounds runs out.
            yield return StartCoroutine(HostFinal());
        }

        // ---------------- a vez de um jogador ----------------
        IEnumerator HostTurn(int s)
        {
            PSeat p = seats[s];
            Emit(3, s);
            goal.OnTurnStart(s);
            yield return new WaitForSeconds(0.8f);
            // A frozen player only thaws this turn and does not roll.
            if (PlusFrozen(s)) { yield return StartCoroutine(HostThaw(s)); yield break; }

            // Antes do dado: um item por vez (askA = 1 quando já usou).
            int kind = 0, gold = 0, bonus = 0;
            bool used = false;
            // Keeps asking until the player declines or one item has been used. An invalid choice
            // (empty slot, bad face, bad target) re-asks instead of ending the loop.
            while (true)
            {
                // The a argument is 1 once an item was used. AskWait presets ansA to -1 for this
                // kind, so with no answer the slot check below ends the loop.
                yield return StartCoroutine(AskWait(1, s, used ? 1 : 0, 0, 0));
                int slot = ansA, arg = ansB;
                // With used set, any answer ends the loop, so at most one item works per turn.
                if (used || slot < 0 || slot > 2) break;
                int it = p.items[slot];
                if (it < 0) continue;
                // Item 1 fixes the die, so its argument must be a face from 1 to 6.
                if (it == 1 && (arg < 1 || arg > 6)) continue;
                if (it == 2 && (!ValidSeat(arg) || arg == s)) continue;
                // Items 9 to 11 are goal items 0 to 2, and they need another valid seat only when
                // the goal says they need a target.
                if (it >= 9 && it < 12 && goal.ItemNeedsTarget(it - 9) && (!ValidSeat(arg) || arg == s)) continue;
                if (IsPlus(it) && !PlusValidTarget(s, it, arg)) continue;
                used = true;
                Emit(13, s, it, arg, slot);
                yield return new WaitForSeconds(0.9f);
                // Items 0, 1, 8 and 20 only change this roll; every other item takes effect at
                // once through HostUseItem.
                switch (it)
                {
                    case 0: kind = 1; break;
                    case 1: kind = 2; gold = arg; break;
                    case 8: bonus += 3; break;
                    case 20: plTriple[s] = true; Toast(s, 2, p.name + " vai rolar um terceiro dado!"); break;
                    default: yield return StartCoroutine(HostUseItem(s, it, arg)); break;
                }
            }

            // Dado.
            int v1 = kind == 2 ? Mathf.Clamp(gold, 1, 6) : rng.Next(1, 7);
            // Only item 0 (kind 1) adds a second die. For example, rolls of 4 and 5 with Boots
            // (+3) move 12 spaces.
            int v2 = kind == 1 ? rng.Next(1, 7) : 0;
            // The curse can change the dice by ref before the roll is emitted, so everyone sees
            // the changed values.
            PlusCurseRoll(s, ref v1, ref v2);
            Emit(5, s, kind, v1, v2);
            yield return new WaitForSeconds(1.6f);
            int total = v1 + v2 + bonus;
            // The extra pause happens only when a third die was actually added.
            int third = PlusThirdDie(s, total);
            if (third > 0) { total += third; yield return new WaitForSeconds(1.2f); }
            if (bonus > 0) Toast(s, 2, "Botas do Vento: +" + bonus + " casas!");

            if (PlusReverseNow(s)) yield return StartCoroutine(HostMoveBack(s, total));
            else yield return StartCoroutine(HostMove(s, total));
            // No landing when the seat is gone, the move was broken (knockout or sent back), or
            // the pawn ended at the start.
            if (!ValidSeat(s) || moveBroke || p.space == 0) { yield return new WaitForSeconds(0.5f); yield break; }
            yield return StartCoroutine(HostLand(s));
            yield return new WaitForSeconds(0.4f);
        }

        // Efeito no anfitrião dos itens que não mexem no dado.
        IEnumerator HostUseItem(int s, int it, int b)
        {
            PSeat u = seats[s];
            // Goal items and plus items return early, so they skip the shared pause at the end.
            if (it >= 9 && it < 12) { yield return StartCoroutine(goal.UseItem(it - 9, s, b)); yield break; }
            if (IsPlus(it)) { yield return StartCoroutine(HostUsePlus(s, it, b)); yield break; }
            switch (it)
            {
                case 2:
                {
                    PSeat v = seats[b];
                    // A shielded target gets the same event 14 as a shield block in HostHurt, and
                    // nothing else happens.
                    if (v.shield) { Emit(14, b, 0, 1); break; }
                    // Steals at most 5 coins. A target with 3 coins loses 3 and the attacker gains
                    // 3.
                    int take = Mathf.Min(5, v.coins);
                    Toast(s, 3, u.name + " deu um soco de mola em " + v.name + "!");
                    // Not shieldable here because the shield was already checked above.
                    HostHurt(b, 2);
                    if (take > 0) { HostCoins(b, -take); HostCoins(s, take, true); }
                    break;
                }
                case 3:
                    // A trap can't be set at the start or on a space that already has one.
                    if (u.space == 0 || trapOwner[u.space] >= 0) { Toast(s, 0, "Não dá para armar a arapuca aqui."); break; }
                    Emit(15, s, 0, u.space);
                    Toast(s, 5, u.name + " armou uma Mola Arapuca!");
                    break;
                case 4:
                {
                    // Picks a random space from 1 to Count-1, so the wind never drops a player at
                    // the start.
                    int to = rng.Next(1, spaces.Count);
                    Emit(17, s, 0, to);
                    Toast(s, 2, "O vento levou " + u.name + " para longe!");
                    break;
                }
                case 5:
                    Emit(14, s, 1);
                    break;
                case ItAugment:
                    HostHeal(s, 3);
                    break;
                case ItMoneyAll:
                    // Every other seat loses up to 2 coins to the user. Shielded seats are only
                    // blocked, and seats with 0 coins are skipped.
                    for (int i = 0; i < seatCount; i++)
                    {
                        if (i == s) continue;
                        if (seats[i].shield) { Emit(14, i, 0, 1); continue; }
                        int take = Mathf.Min(2, seats[i].coins);
                        if (take > 0) { HostCoins(i, -take); HostCoins(s, take, true); }
                    }
                    break;
            }
            yield return new WaitForSeconds(0.8f);
        }

        // Anda para a frente: bifurcações, moedas no chão, arapucas, bombas, lojas e o que o mapa e o
        // objetivo fazem ao passar.
        IEnumerator HostMove(int s, int steps)
        {
            PSeat p = seats[s];
            // Reset each move, so a break left over from an earlier move doesn't stop this one.
            moveBroke = false;
            for (int left = steps; left > 0; left--)
            {
                PSpace cur = spaces[p.space];
                int next = cur.next0;
                if (cur.next1 >= 0)
                {
                    // MapFork sets mapForkPick; 1 takes next1, anything else takes next0.
                    yield return StartCoroutine(MapFork(s, p.space, left));
                    next = mapForkPick == 1 ? cur.next1 : cur.next0;
                }
                // A dead end stops the move early, with steps left over.
                if (next < 0) break;
                // The last argument is the number of steps still left after this one.
                Emit(6, s, 0, next, left - 1);
                yield return new WaitForSeconds(StepTime);
                // Bounds-checked because the coin pile array may be shorter than the space list.
                if (pile != null && next < pile.Length && pile[next] > 0)
                {
                    int c = pile[next];
                    Emit(16, 0, 0, next);
                    HostCoins(s, c, true);
                    Toast(s, 1, p.name + " achou " + c + " moedas no chão!");
                }
                int trap = trapOwner[next];
                // Stepping on your own trap does nothing.
                if (trap >= 0 && trap != s)
                {
                    Emit(15, 255, 0, next);
                    Toast(s, 3, p.name + " caiu na Mola Arapuca de " + (ValidSeat(trap) ? seats[trap].name : "?") + "!");
                    // Read before HostHurt, because a shield block there changes p.shield. Coins
                    // are taken only when no shield absorbed the hit.
                    bool shielded = p.shield;
                    bool ko = HostHurt(s, 1, true);
                    if (!shielded)
                    {
                        int take = Mathf.Min(6, p.coins);
                        // Takes up to 6 coins. They go to the owner only if the owner's seat is
                        // still valid; otherwise they are just lost.
                        if (take > 0) { HostCoins(s, -take); if (ValidSeat(trap)) HostCoins(trap, take, true); }
                    }
                    yield return new WaitForSeconds(0.8f);
                    // A knockout ends the move at once, and HostTurn then skips landing.
                    if (ko) { moveBroke = true; yield break; }
                }
                yield return StartCoroutine(HostPlusPass(s, next));
                if (moveBroke) yield break;
                // MapPass is told whether this pass is the final step.
                bool last = left == 1;
                if (spaces[next].type == 8) yield return StartCoroutine(HostShop(s));
                yield return StartCoroutine(goal.OnPassSpace(s, next));
                yield return StartCoroutine(MapPass(s, next, last));
                // Being sent back to the start by a shop, goal or map effect stops the move.
                if (p.space == 0) { moveBroke = true; yield break; }
            }
            // Not reached after any yield break above, so moveLeft is reset only when the loop
            // ends normally or at a dead end.
            if (ValidSeat(s)) p.moveLeft = -1;
        }

        // A casa onde parou.
        IEnumerator HostLand(int s)
        {
            PSeat p = seats[s];
            int space = p.space;
            int type = spaces[space].type;
            // The last three rounds pay double, but only in games of at least 5 rounds. With
            // maxRounds 10, rounds 8 to 10 are late.
            bool late = round > maxRounds - 3 && maxRounds >= 5;
            Emit(25, s, type);
            yield return new WaitForSeconds(0.5f);
            switch (type)
            {
                case 1:
                    HostCoins(s, late ? 6 : 3, true);
                    break;
                case 2:
                    // The loss is 3 or 6, and HostCoins floors the total at 0.
                    HostCoins(s, late ? -6 : -3, false);
                    break;
                case 3:
                    if (p.FreeSlot() >= 0) HostGiveItem(s, RollItem(-1, -1));
                    else Toast(s, 0, p.name + " está com as mãos cheias!");
                    break;
                case 4:
                    yield return StartCoroutine(HostEventSpace(s));
                    break;
                case 5:
                    // A knockout moves the player, so the goal and map landing steps are skipped.
                    if (HostHurt(s, 1, true)) yield break;
                    break;
                case 7:
                    HostHeal(s, 2);
                    HostCoins(s, 2, true);
                    break;
            }
            // If an event moved the pawn or sent it to the start, the original space's landing
            // steps no longer apply.
            if (p.space != space || p.space == 0) yield break;
            yield return new WaitForSeconds(0.4f);
            yield return StartCoroutine(goal.OnLandSpace(s, space));
            yield return StartCoroutine(MapLand(s));
            yield return StartCoroutine(MapAfterLand(s));
        }

        // Casa de evento: troca de lugar, vento mágico, chuva de moedas, o evento do objetivo ou o do tema.
        IEnumerator HostEventSpace(int s)
        {
            PSeat p = seats[s];
            // Gives 0 to 4; the four cases are equally likely, each 1 in 5.
            switch (rng.Next(5))
            {
                case 0:
                {
                    // Adds 1 plus 0..seatCount-2 modulo seatCount, so other never equals s. With 4
                    // seats, s = 3 and a roll of 0 picks seat 0. With one seat it stays s and the
                    // swap is skipped.
                    int other = seatCount > 1 ? (s + 1 + rng.Next(seatCount - 1)) % seatCount : s;
                    if (other == s) break;
                    Banner(2, 2f, "TROCA DE LUGAR!", p.name + " e " + seats[other].name + " trocam de casa");
                    yield return new WaitForSeconds(0.8f);
                    Emit(18, s, other);
                    break;
                }
                case 1:
                {
                    Banner(2, 2f, "VENTO MÁGICO!", p.name + " voa para outra casa");
                    yield return new WaitForSeconds(0.8f);
                    Emit(17, s, 0, rng.Next(1, spaces.Count));
                    break;
                }
                case 2:
                    Banner(1, 2f, "CHUVA DE MOEDAS!", "todo mundo ganha 3 moedas");
                    yield return new WaitForSeconds(0.6f);
                    for (int i = 0; i < seatCount; i++) HostCoins(i, 3, true);
                    break;
                case 3:
                    yield return StartCoroutine(goal.BoardEvent(s));
                    break;
                default:
                    yield return StartCoroutine(HostThemeEvent(s));
                    break;
            }
            yield return new WaitForSeconds(0.8f);
        }

        // Loja do Mascate: três ofertas (6 bits cada em askC); -1 não compra nada.
        IEnumerator HostShop(int s)
        {
            PSeat p = seats[s];
            if (p.FreeSlot() < 0) { Toast(s, 0, p.name + " está com as mãos cheias para a loja."); yield break; }
            // Three offers packed 6 bits each, so an item id must be below 64 to survive
            // unpacking.
            int o0 = RollItem(-1, -1), o1 = RollItem(o0, -1), o2 = RollItem(o0, o1);
            int packed = o0 | (o1 << 6) | (o2 << 12);
            yield return StartCoroutine(AskWait(4, s, 0, 0, packed));
            int k = ansA;
            if (k < 0 || k > 2) yield break;
            // Reads the chosen offer back from the packed value. For k = 1 it is (packed >> 6) &
            // 63, which is o1.
            int it = (packed >> (k * 6)) & 63;
            int price = ItemPrice(it);
            // Money and a free slot are checked again after the answer, and a failed check ends
            // the shop silently.
            if (p.coins < price || p.FreeSlot() < 0) yield break;
            HostCoins(s, -price, false);
            HostGiveItem(s, it);
            Toast(s, 2, p.name + " comprou " + ItemName(it) + "!");
            yield return new WaitForSeconds(0.6f);
        }

        // ---------------- perguntas ----------------
        /// <summary>
        /// Faz a pergunta (evento 4) e espera a resposta em ansA/ansB. Bots respondem depois de um
        /// instante; um humano parado por AfkTime recebe a resposta automática.
        /// </summary>
        IEnumerator AskWait(int kind, int s, int a, int b, int c)
        {
            // Kinds 1 and 4 start at -1 ("no choice"), so if the wait ends without an answer,
            // callers treat it as declining.
            hostAnswered = false; ansA = kind == 1 || kind == 4 ? -1 : 0; ansB = 0;
            Emit(4, s, kind, a, b, c);
            // A bot answers after a random delay of 0.7 to 1.5 s.
            float t = 0f, botAt = 0.7f + (float)rng.NextDouble() * 0.8f;
            // The wait also ends if the game stops or the seat becomes invalid. The closing event
            // 4 below is sent in every case.
            while (!hostAnswered && gameOn && ValidSeat(s))
            {
                t += Time.deltaTime;
                if (seats[s].bot ? t >= botAt : t >= AfkTime) BotAnswer(kind, s);
                if (hostAnswered) break;
                yield return null;
            }
            Emit(4, s, 0);
        }

        /// <summary>Resposta de um lugar (local, bot ou convidado): vale só para a pergunta aberta dele.</summary>
        void HostInput(int seat, int kind, int a, int b)
        {
            if (!ValidSeat(seat)) return;
            // Goal inputs (kind 10 and up) are passed on regardless of any open question.
            if (kind >= 10) { goal.OnInput(seat, kind, a, b); return; }
            // Only the first answer to the open question, from its kind and seat, is kept; later
            // duplicates are ignored.
            if (hostAnswered || kind != askKind || seat != askSeat) return;
            ansA = a; ansB = b;
            hostAnswered = true;
        }

        // ---------------- moedas, corações, itens ----------------
        void HostCoins(int s, int delta, bool earned = false)
        {
            if (!ValidSeat(s) || delta == 0) return;
            // Coins never go below zero, and the emitted change is the real one. With 2 coins and
            // delta -3 the change is -2 and the total 0.
            int now = seats[s].coins, nc = Mathf.Max(0, now + delta);
            Emit(7, s, 0, nc - now, earned ? 1 : 0, nc);
        }

        /// <summary>
        /// Tira corações. Com <paramref name="shieldable"/> a bolha segura o golpe (e estoura). No
        /// nocaute metade das moedas fica na casa e o jogador volta ao Início; devolve true.
        /// </summary>
        bool HostHurt(int s, int n, bool shieldable = false)
        {
            if (!ValidSeat(s) || n <= 0) return false;
            PSeat p = seats[s];
            // Only hits marked shieldable are blocked, and a block deals no damage at all.
            if (shieldable && p.shield) { Emit(14, s, 0, 1); return false; }
            int hp = p.hp - n;
            if (hp > 0) { Emit(10, s, 0, hp, -n); return false; }
            Emit(10, s, 0, 0, -n);
            // The knocked-out player drops half, rounded down. With 7 coins, 3 stay on the space
            // and 4 are kept.
            int drop = p.coins / 2;
            Emit(11, s, 0, p.space, drop, p.coins - drop);
            Toast(s, 3, p.name + " foi nocauteado!");
            return true;
        }

        void HostHeal(int s, int n)
        {
            if (!ValidSeat(s) || n <= 0) return;
            // Capped at MaxHp, and no event is sent when already at full health.
            int hp = Mathf.Min(MaxHp, seats[s].hp + n), gain = hp - seats[s].hp;
            if (gain > 0) Emit(10, s, 0, hp, gain);
        }

        void HostGiveItem(int s, int it)
        {
            if (!ValidSeat(s) || it < 0 || it >= ItemKinds) return;
            int slot = seats[s].FreeSlot();
            // Without a free slot the item is silently lost.
            if (slot >= 0) Emit(12, s, it, slot);
        }

        // ---------------- caminhos ----------------
        /// <summary>Passos para a frente de from até to (busca em largura); max quando não chega antes.</summary>
        int StepsTo(int from, int to, int max)
        {
            if (!SpaceOk(from) || !SpaceOk(to)) return max;
            if (from == to) return 0;
            // Breadth-first over next0 and next1, so the first time to is found is the shortest
            // step count.
            var dist = new Dictionary<int, int> { { from, 0 } };
            var q = new Queue<int>();
            q.Enqueue(from);
            while (q.Count > 0)
            {
                int i = q.Dequeue(), d = dist[i];
                // Stops expanding at max, so a target that can't be reached looks the same as one
                // exactly max steps away.
                if (d >= max) continue;
                PSpace sp = spaces[i];
                for (int k = 0; k < 2; k++)
                {
                    int n = k == 0 ? sp.next0 : sp.next1;
                    if (n < 0 || dist.ContainsKey(n)) continue;
                    if (n == to) return d + 1;
                    dist[n] = d + 1;
                    q.Enqueue(n);
                }
            }
            return max;
        }

        /// <summary>n casas à frente pelo caminho principal.</summary>
        int AheadSpace(int from, int n)
        {
            int i = from;
            // Follows only next0 and ignores forks; it stops early at a dead end.
            for (int k = 0; k < n && SpaceOk(i); k++)
            {
                int nx = spaces[i].next0;
                if (nx < 0) break;
                i = nx;
            }
            return i;
        }

        /// <summary>n casas para trás (nunca antes do Início).</summary>
        int BehindSpace(int from, int n)
        {
            int i = from;
            // Stops at the start (0) or when PrevSpace returns -1.
            for (int k = 0; k < n && i > 0; k++)
            {
                int pv = PrevSpace(i);
                if (pv < 0) break;
                i = pv;
            }
            return i;
        }
    }
}
