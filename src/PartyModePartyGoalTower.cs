/*
 * Runs party mode's tower goal. Seats collect blocks from minigame ranks, owned spaces, board
 * events and end-of-game bonuses. Each block is appended to the seat's Tower and stays pending
 * until BuildAll shows it being stacked; ScoreOf and IsGameOver read the tower heights. Changes
 * are sent through m.Emit, whose third argument lines up with the e.q cases in Apply, so gains,
 * captures, shields, camera switches and house duels take effect in Apply. Bots decide through
 * BotUseItem and BotBuy, and a house duel runs as a separate 1x1 minigame that reports back
 * through duelRes and duelDone.
 */
using System.Collections;
using UnityEngine;
namespace SelvaNex
{
    public partial class PartyMode
    {
        // ============================================================
        //  GOAL "MODO FESTA" (tower) — monta torre bloco a bloco
        // ============================================================
        partial class TowerGoal : IPartyGoal
        {

            /// <summary>
            /// Builds and starts the 1x1 house duel between attacker seat a and defender seat d,
            /// with weapon indices wa and wd and a shared seed. It is reached from Apply case 5 and
            /// is ended later by EndDuelArena from Apply case 6.
            /// </summary>
            void StartDuelArena(int a, int d, int wa, int wd, int seed)
            {
                var su = new MgSetup
                {
                    game = 4, seed = seed, format = MgFormat.FreeForAll, teams = 2,
                    online = m.NetOn, host = m.IsHostSide, myId = m.NetOn ? m.myNetId : 0,
                    party = true, durScale = 1f, externalPause = true,
                    origin = new Vector3(0f, 0f, 760f),
                    formatText = "DUELO PELA CASA  •  1 x 1",
                    // mesmo com 3+ na festa, o duelo e' sempre 1x1 — nao derivar do tamanho da mesa
                    make = () => { var d0 = new PartyDuelGame(wa, wd); return d0; }
                };
                // Only the network host fills the peer list: each joined mate is added once, and
                // the Contains check skips duplicate ids.
                if (m.NetHost) foreach (var kv in m.mates) if (kv.Value.joined && !su.peers.Contains(kv.Value.id)) su.peers.Add(kv.Value.id);
                // Attacker first, defender second, so the attacker gets team 0 and player index 0
                // and the defender team 1 and index 1; the reward text below depends on this
                // order.
                var rs = new[] { a, d };
                for (int s = 0; s < 2; s++)
                {
                    // ext carries the board seat index into the minigame player, while team is the
                    // slot 0 or 1 inside the duel.
                    var se = m.seats[rs[s]];
                    // Bots are owned by the local net id when online, or 0 offline; humans keep
                    // their seat's owner.
                    su.players.Add(new MgPlayer
                    {
                        name = se.name, look = se.look, bot = se.bot,
                        owner = se.bot ? (m.NetOn ? m.myNetId : 0) : se.owner,
                        team = s, color = SeatColors[rs[s]], skill = se.botSkill, ext = rs[s]
                    });
                }
                // A player with rank 0 won. For example, if the attacker (idx 0) has rank 0 the
                // text is "fica com a casa!"; any null, short or non-zero result counts as a loss
                // for that index.
                su.reward = (res, idx) =>
                    res != null && res.playerRank != null && idx < res.playerRank.Length && res.playerRank[idx] == 0
                        ? (idx == 0 ? "fica com a casa!" : "defendeu a casa!") : (idx == 0 ? "paga o pedágio" : "perdeu a casa");
                // Only stores the result and raises duelDone; this method does not act on it.
                su.onDone = (res) => { duelRes = res; duelDone = true; };
                // Marks the duel as running outside the board and clears any pending question and
                // the overview before the runner takes over.
                m.duelExt = true; m.askKind = 0; m.askSeat = -1; m.overview = false;
                MgRunner.Ensure().Begin(su);
            }
            /// <summary>
            /// Clears duelOn on every call, but only tears down the duel and restores the board's
            /// atmosphere, camera and music when a duel is actually flagged in m.duelExt.
            /// </summary>
            void EndDuelArena()
            {
                duelOn = false;
                if (!m.duelExt) return;
                m.EndDuelExt();
                // The board look comes back only while a game is still running, so a duel that
                // ends after the match has stopped does not revive board visuals.
                if (m.running && m.gameOn) { m.ApplyAtmosphere(); m.SetupCamera(true); Sfx.PlayMusic(BoardMusic); }
            }

            /// <summary>
            /// This goal handles no extra input, so returning false leaves every input to the
            /// caller.
            /// </summary>
            public bool OnInput(int s, int kind, int a, int b) { return false; }

            /// <summary>
            /// Maps a minigame rank to a block reward for seat s: first place gets a runic or ice
            /// block by a random roll, second a golden block, third a common block only when at
            /// least three seats play, and lower ranks get nothing.
            /// </summary>
            public void OnMinigameResult(int s, int rank)
            {
                if (rank == 0) { Gain(s, (byte)(m.rng.Next(MgExtBase) < ItSwap ? 3 : 2), 1); }      // bloco rúnico / de gelo
                else if (rank == 1) { Gain(s, 1, 1); }                                              // bloco dourado
                else if (rank == 2 && m.seatCount >= 3) { Gain(s, 0, 1); }                          // bloco comum
            }

            /// <summary>
            /// At round end each seat gets common blocks for half its owned spaces rounded up (3
            /// spaces give (3+1)/2 = 2, 1 space gives 1), then all pending blocks are stacked.
            /// </summary>
            public IEnumerator OnRoundEnd(int round)
            {
                for (int s = 0; s < m.seatCount; s++)
                {
                    int own = OwnedCount(s);
                    if (own > 0) Gain(s, 0, (own + 1) / 2);                                         // território dá blocos comuns
                }
                yield return m.StartCoroutine(BuildAll("HORA DAS TORRES!", "as lanternas renderam blocos"));
            }

            /// <summary>
            /// Shared build sequence for round end and game end. It does nothing when no tower has
            /// pending blocks; otherwise it turns the tower camera on, shows the banner, asks every
            /// seat to attach its pending blocks, waits and turns the camera off.
            /// </summary>
            IEnumerator BuildAll(string title, string sub)
            {
                // most is the largest count of pending blocks (blocks.Count minus built) over all
                // seats, and it sets how long the build animation gets.
                int most = 0;
                for (int s = 0; s < m.seatCount; s++)
                {
                    var t = TowerOf(s);
                    if (t != null) most = Mathf.Max(most, t.blocks.Count - t.built);
                }
                if (most <= 0) yield break;
                m.Emit(8, 0, 7, (byte)1, 0, 0);
                m.Banner(1, 2f, title, sub);
                yield return new WaitForSeconds(1.2f);
                for (int s = 0; s < m.seatCount; s++) m.Emit(8, s, 2, (byte)0, 0, 0);                // colar os próximos blocos pendentes
                // The wait grows with the backlog and is capped at 7 s: with 10 pending it is 0.9
                // + 10 * 0.24 = 3.3 s, and from 26 pending on the cap applies.
                yield return new WaitForSeconds(Mathf.Min(7f, 0.9f + most * 0.24f));
                m.Emit(8, 0, 7, (byte)0, 0, 0);
                yield return new WaitForSeconds(0.4f);
            }

            /// <summary>
            /// Applies item k used by seat s on seat target. Early exits (invalid target, empty
            /// tower, shield, no lanterns) leave with yield break and skip the final 0.6 s pause.
            /// </summary>
            public IEnumerator UseItem(int k, int s, int target)
            {
                var mate = m.seats[s];
                switch (k)
                {
                    case 0: // Bola de Demolição
                        if (!m.ValidSeat(target) || target == s) yield break;
                        var ot = TowerOf(target);
                        m.Toast(s, 3, mate.name + " jogou a Bola de Demolição na torre de " + m.seats[target].name + "!");
                        // A tower with no built blocks cannot be hit; pending blocks do not count.
                        if (ot == null || ot.built <= 0) { m.Toast(s, 0, "...mas a torre ainda não tem blocos!"); yield break; }
                        // A shield absorbs the hit: code 4 with b = 1 only plays the shield-held
                        // feedback in Apply and does not clear the shield there.
                        if (ot.shield) { m.Emit(8, target, 4, (byte)0, 1, 0); yield break; }
                        m.Emit(8, target, 7, (byte)1, 0, 0);
                        yield return new WaitForSeconds(0.8f);
                        // Code 3 reaches Apply as Knock(target, 3, s), passing the thrower as the
                        // last argument.
                        m.Emit(8, target, 3, (byte)3, s, 0);
                        yield return new WaitForSeconds(2f);
                        m.Emit(8, 0, 7, (byte)0, 0, 0);
                        break;
                    case 1: // Escudo de Alvenaria
                        m.Emit(8, s, 4, (byte)1, 0, 0);
                        break;
                    case 2: // Apagar Lanterna
                        if (!m.ValidSeat(target) || target == s) yield break;
                        // Reservoir sampling over the spaces owned by target: the k-th match
                        // replaces pick with chance 1/k, so each owned space ends up equally
                        // likely without building a list. With 3 owned spaces, each is kept with
                        // chance 1/3.
                        int pick = -1, cnt = 0;
                        for (int sp = 0; sp < owner.Length; sp++)
                            if (owner[sp] == target) { cnt++; if (m.rng.Next(cnt) == 0) pick = sp; }
                        if (pick < 0) { m.Toast(s, 0, m.seats[target].name + " não tem lanternas acesas."); yield break; }
                        m.Toast(s, 3, mate.name + " apagou uma lanterna de " + m.seats[target].name + "!");
                        // Seat 255 in a capture event means no owner, so Apply case 0 sets the
                        // space back to -1 and hides its lantern.
                        m.Emit(8, 255, 0, pick, 0, 0);
                        break;
                }
                yield return new WaitForSeconds(0.6f);
            }

            /// <summary>
            /// Board event that gives every seat one common block; Gain skips any invalid seat.
            /// </summary>
            public IEnumerator BoardEvent(int s)
            {
                m.Banner(1, 2f, "CHUVA DE BLOCOS!", "todo mundo ganha um bloco comum");
                yield return new WaitForSeconds(0.6f);
                for (int q = 0; q < m.seatCount; q++) Gain(q, 0, 1);
            }

            /// <summary>
            /// Three end-of-game bonuses, each giving a runic block to every seat tied at the best
            /// value. A category whose best is 0 rewards nobody. The final stacking comes after all
            /// three banners.
            /// </summary>
            public IEnumerator OnGameEnd()
            {
                string[] titles = { "REI DOS MINIGAMES", "SENHOR DAS LANTERNAS", "MÃO DE OURO" };
                string[] descs = { "quem mais venceu minigames", "quem tem mais território", "quem mais juntou moedas" };
                for (int cat = 0; cat < 3; cat++)
                {
                    int best = 0;
                    // best starts at 0, so a category only pays out when some seat has a positive
                    // value.
                    for (int i = 0; i < m.seatCount; i++) best = Mathf.Max(best, BonusVal(cat, i));
                    string names = "";
                    if (best > 0)
                        for (int i = 0; i < m.seatCount; i++)
                            if (BonusVal(cat, i) == best) { Gain(i, 3, 1); names += (names.Length > 0 ? ", " : "") + m.seats[i].name; m.CelebrateFx(i, "BÔNUS: bloco rúnico!"); }
                    m.Banner(1, 2.6f, "BÔNUS: " + titles[cat], best > 0 ? descs[cat] + ": " + names : descs[cat] + ": ninguém");
                    yield return new WaitForSeconds(CineDur);
                }
                yield return m.StartCoroutine(BuildAll("AS TORRES FINAIS!", "a mais alta vence a festa"));
            }

            /// <summary>
            /// The category order matches titles and descs in OnGameEnd: 0 minigame wins, 1 owned
            /// spaces, and any other value coins earned.
            /// </summary>
            int BonusVal(int cat, int i)
            {
                switch (cat)
                {
                    case 1: return OwnedCount(i);
                    case 0: return m.seats[i].mgWins;
                    default: return m.seats[i].coinsEarned;
                }
            }

            /// <summary>
            /// Does nothing for an invalid seat or a count of zero or less; otherwise it emits code
            /// 1 with type and count, which Apply case 1 appends to the tower as pending blocks.
            /// </summary>
            void Gain(int s, byte type, int count)
            {
                if (!m.ValidSeat(s)) return;
                if (count <= 0) return;
                m.Emit(8, s, 1, type, count, 0);
            }

            /// <summary>
            /// Returns null for a seat outside towers, so callers must check for null.
            /// </summary>
            Tower TowerOf(int s) { return s >= 0 && s < towers.Length ? towers[s] : null; }

            /// <summary>
            /// Counts the spaces whose owner entry equals s; a null owner array counts as none, and
            /// -1 marks an unowned space.
            /// </summary>
            int OwnedCount(int s)
            {
                if (owner == null) return 0;
                int c = 0;
                for (int i = 0; i < owner.Length; i++) if (owner[i] == s) c++;
                return c;
            }

            /// <summary>
            /// Score uses Height, while the end check below uses BuiltHeight.
            /// </summary>
            public int ScoreOf(int s) { var t = TowerOf(s); return t == null ? 0 : t.Height; }
            /// <summary>
            /// Ties on score are broken by owned spaces.
            /// </summary>
            public int TieBreak(int s) { return OwnedCount(s); }
            /// <summary>
            /// A winHeight of zero or less turns off early ending; otherwise the game ends as soon
            /// as any seat's built height reaches it.
            /// </summary>
            public bool IsGameOver()
            {
                if (m.winHeight <= 0) return false;
                for (int s = 0; s < m.seatCount; s++)
                {
                    var t = TowerOf(s);
                    if (t != null && t.BuiltHeight >= m.winHeight) return true;
                }
                return false;
            }

            public int BotTargetSpace(int s) { return -1; }

            /// <summary>
            /// Bot choice for item k: sets target and returns whether using it is worth it. Shield
            /// needs no target and leaves target at -1.
            /// </summary>
            public bool BotUseItem(int k, int s, out int target)
            {
                target = -1;
                switch (k)
                {
                    case 0: // bola: a torre mais alta dos outros
                        // Picks the tallest other tower that is unshielded and has built blocks.
                        // The strict greater-than keeps the lowest seat on a tie, and the ball is
                        // only thrown when that height is at least 3.
                        int best = -1, bh = 0;
                        for (int i = 0; i < m.seatCount; i++)
                        {
                            var t = TowerOf(i);
                            if (i == s || t == null || t.shield || t.built <= 0) continue;
                            int h = t.BuiltHeight;
                            if (h > bh) { bh = h; best = i; }
                        }
                        target = best; return best >= 0 && bh >= 3;
                    case 1: // escudo: casas com torre alta
                        var own = TowerOf(s);
                        // The bot shields only when it is not already shielded and its built
                        // height is at least 6.
                        return own != null && !own.shield && own.BuiltHeight >= 6;
                    case 2: // apagar lanterna do líder
                        // Targets the other seat owning the most spaces, with the lowest seat
                        // winning ties, and only acts when that seat owns at least 2.
                        int lead = -1, ln = 0;
                        for (int i = 0; i < m.seatCount; i++)
                        {
                            if (i == s) continue;
                            int c = OwnedCount(i);
                            if (c > ln) { ln = c; lead = i; }
                        }
                        target = lead; return lead >= 0 && ln >= 2;
                }
                return false;
            }

            /// <summary>
            /// Bot answer to a buy prompt, with the same a, b, c as BuyText. The market case
            /// returns 1 only when coins cover the price a with 8 to spare, so 1 is the accepting
            /// answer. On another player's house the bot returns 0 only when it can pay a and a
            /// roll of rng.Next(MgExtBase) lands at 45 or above; otherwise it returns 1.
            /// </summary>
            public int BotBuy(int s, int a, int b, int c)
            {
                var se = m.seats[s];
                if (c == 1) // casa de outro jogador: duelo ou pedágio
                {
                    if (se.coins >= a && m.rng.Next(MgExtBase) >= 45) return 0;
                    return 1;
                }
                if (c == 2) return se.coins >= a + 8 ? 1 : 0; // mercado: compra bloco de ouro se sobrar moeda
                return 0;
            }

            /// <summary>
            /// c picks the prompt: 1 is another seat's house (b is that seat, with "?" for an
            /// invalid one), 2 is the market (a is the price), and any other value gets a generic
            /// confirm.
            /// </summary>
            public string BuyText(int a, int b, int c)
            {
                if (c == 1) return "Esta casa é de " + (m.ValidSeat(b) ? m.seats[b].name : "?") + ". Desafiar para um duelo pela casa?";
                if (c == 2) return "Comprar um bloco de ouro (+2 de altura) por " + a + " moedas?";
                return "Confirmar?";
            }
            public string BuyYes(int a, int b, int c) { return c == 2 ? "COMPRAR" : c == 1 ? "DUELO!" : "SIM"; }
            public string BuyNo(int a, int b, int c) { return c == 1 ? "Pagar " + a + " moedas" : "Não, obrigado"; }

            /// <summary>
            /// Applies one emitted event: e.p is the seat, or 255 for no owner in a capture, and
            /// e.q selects the action. The visuals and state changes for every item, gain, build
            /// and duel happen here.
            /// </summary>
            public void Apply(PEv e)
            {
                int s = e.p;
                switch (e.q)
                {
                    case 0: // conquista de casa (a = número do espaço)
                        int sp = e.a;
                        if (owner != null && sp >= 0 && sp < owner.Length)
                        {
                            // prev is read before overwriting so the floating text can tell a
                            // taken house from a newly lit lantern.
                            int prev = owner[sp];
                            owner[sp] = s == 255 ? -1 : s;
                            RefreshLantern(sp);
                            Vector3 at = m.spaces[sp].pos + Vector3.up * 0.6f;
                            if (s == 255)
                            {
                                // The dim burst and poof are for an extinguished lantern; a
                                // capture gets a ring, burst and text in the seat's color.
                                Fx.Burst(at, Hex("6a6a8a"), ItMeteor, 4f, 0.14f, 0.6f, 14f, 0.6f);
                                Sfx.Play(Snd.Poof, 0.5f, 1.2f);
                            }
                            else
                            {
                                Fx.Ring(m.spaces[sp].pos + Vector3.up * 0.45f, 0.5f, SeatColors[s], 24, 5f, 0.15f, StepTime, 0.45f);
                                Fx.Burst(at + Vector3.up * 1f, SeatColors[s], ItHook, 5f, 0.14f, 0.7f, 14f, 0.6f);
                                Sfx.Play(Snd.Rune, 0.55f, 1.3f);
                                if (m.ValidSeat(s) && m.seats[s].pawn != null)
                                    Fx.Text((prev >= 0 ? "Casa conquistada!" : "Lanterna acesa!"), m.seats[s].pawn.Head, SeatColors[s], 1.1f, 1.4f);
                            }
                        }
                        break;
                    case 1: // blocos ganhos para a torre
                        var t = TowerOf(s);
                        if (t != null)
                        {
                            // Kind is clamped to the four block types 0 to 3 and count to 0 to 60.
                            // A count of 0 adds nothing but still shows "+0".
                            int kind = Mathf.Clamp(e.a, 0, 3), cnt = Mathf.Clamp(e.b, 0, 60);
                            for (int n = 0; n < cnt; n++) t.blocks.Add((byte)kind);
                            // The floating text is skipped while the tower camera is on, because
                            // the pawns are not on screen then.
                            if (m.seats[s].pawn != null && !towerCam)
                                Fx.Text("+" + cnt + " " + BlockNames[kind] + (cnt > 1 ? "s" : ""),
                                    m.seats[s].pawn.Head + Vector3.up * (StepTime), BlockColors[kind], 1.0f, 1.5f);
                        }
                        break;
                    case 2: // colar os pendentes com animação
                        var tw = TowerOf(s);
                        // FinishAnim runs on any animation still playing before the new one starts
                        // from the old built index; built then jumps to the full list, so the
                        // animation covers the blocks from animFrom to the end. Nothing happens
                        // when there is nothing pending.
                        if (tw != null && tw.built < tw.blocks.Count) { FinishAnim(tw); tw.animFrom = tw.built; tw.animT = 0f; tw.built = tw.blocks.Count; }
                        break;
                    case 3: // caiu
                        Knock(s, e.a, e.b);
                        break;
                    case 4: // escudo de alvenaria
                        var sh = TowerOf(s);
                        if (sh != null)
                        {
                            // b = 1 is the shield-held notice from a blocked Bola de Demolição: it
                            // plays feedback only and leaves the shield state as it is.
                            if (e.b == 1) { m.AddToast("O Escudo da Torre de " + m.seats[s].name + " segurou a demolição!", TextColors[2]); Sfx.Play(Snd.Counter, 0.6f, 1.2f); if (sh.plot != null) Fx.Ring(sh.plot.position, 1.5f, Hex("7ad8ff"), 30, 6f, 0.15f, StepTime, 0.45f); }
                            else
                            {
                                sh.shield = e.a == 1;
                                // The shield model is built once per tower and only when needed:
                                // four posts at 90-degree steps on a 1.7 radius around the plot.
                                // Later events only toggle it.
                                if (sh.shield && sh.shieldT == null && sh.plot != null)
                                {
                                    sh.shieldT = VoxelFactory.Pivot(sh.plot, Vector3.zero, "Escudo");
                                    for (int q = 0; q < 4; q++)
                                    {
                                        float ang = q * Mathf.PI * 0.5f;
                                        VoxelFactory.Cube(sh.shieldT, new Vector3(Mathf.Cos(ang) * 1.7f, 0.6f, Mathf.Sin(ang) * 1.7f), new Vector3(0.2f, 1.2f, 0.2f), Hex("7ad8ff"), true, false, false);
                                    }
                                }
                                if (sh.shieldT != null) sh.shieldT.gameObject.SetActive(sh.shield);
                                if (sh.shield) Sfx.Play(Snd.Splash, 0.5f, 1.4f);
                            }
                        }
                        break;
                    case 5: // duelo pela casa
                        // e.b packs both weapons: the low bits masked by ItSwap are the
                        // attacker's, the same mask after shifting right by 4 gives the
                        // defender's, and each is wrapped by the pool length so it is always a
                        // valid index. e.c is the duel seed.
                        int loser = e.a, wa = (e.b & ItSwap) % PartyDuelGame.Pool.Length, wd = ((e.b >> 4) & ItSwap) % PartyDuelGame.Pool.Length;
                        // The duel starts only when both seats are valid; otherwise duelOn and the
                        // duel seats are left unchanged.
                        if (m.ValidSeat(s) && m.ValidSeat(loser))
                        {
                            duelOn = true; duelA = s; duelD = loser; duelWinner = -1;
                            Sfx.Play(Snd.Gong, 0.7f, 0.9f);
                            m.PBanner("DUELO!", m.seats[s].name + " (" + PartyDuelGame.WeaponName(wa) + ")  x  " + m.seats[loser].name + " (" + PartyDuelGame.WeaponName(wd) + ")", Gui.Accent, 3f);
                            StartDuelArena(s, loser, wa, wd, e.c);
                        }
                        break;
                    case 6: // fim do duelo
                        EndDuelArena();
                        // duelWinner is set even when s is not a valid seat; the celebration and
                        // banner are only shown for a valid one.
                        duelWinner = s;
                        if (m.ValidSeat(s))
                        {
                            m.CelebrateFx(s, "VENCEU O DUELO!");
                            Loc.Suspend = true; string who = m.seats[s].name; Loc.Suspend = false;
                            // The subtitle compares the winner with e.a: when they match, the
                            // house changed hands, otherwise the owner kept it.
                            m.PBanner(who + " VENCEU O DUELO!", s == e.a ? "a casa agora é dele" : "a casa continua com o dono", SeatColors[s], 2.4f);
                        }
                        break;
                    case 7:
                        // Only an a value of 1 turns the tower camera on; any other value turns it
                        // off.
                        towerCam = e.a == 1;
                        break;
                }
            }

            // lanterna da casa conquistada: criada uma vez, recolorida com a cor do dono
            void RefreshLantern(int sp)
            {
                // Returns early without a board root or for an out-of-range space, so a lantern is
                // only built once the board exists.
                if (owner == null || lanterns == null || sp < 0 || sp >= owner.Length) return;
                if (boardRoot == null) return;
                int w = owner[sp];
                // The lantern is built the first time the space has an owner. Its four border
                // strips, the lamp and the cap are kept in lanternR for recoloring; the post is
                // not stored.
                if (w >= 0 && lanterns[sp] == null)
                {
                    Vector3 o = m.spaces[sp].pos;
                    var lt = VoxelFactory.Pivot(boardRoot, o, "Lanterna");
                    var rs = new MeshRenderer[6];
                    rs[0] = VoxelFactory.Cube(lt, new Vector3(0f, 0.44f, 0.93f), new Vector3(1.86f, 0.05f, 0.12f), Color.white, true, false, false).GetComponent<MeshRenderer>();
                    rs[1] = VoxelFactory.Cube(lt, new Vector3(0f, 0.44f, -0.93f), new Vector3(1.86f, 0.05f, 0.12f), Color.white, true, false, false).GetComponent<MeshRenderer>();
                    rs[2] = VoxelFactory.Cube(lt, new Vector3(0.93f, 0.44f, 0f), new Vector3(0.12f, 0.05f, 1.86f), Color.white, true, false, false).GetComponent<MeshRenderer>();
                    rs[3] = VoxelFactory.Cube(lt, new Vector3(-0.93f, 0.44f, 0f), new Vector3(0.12f, 0.05f, 1.86f), Color.white, true, false, false).GetComponent<MeshRenderer>();
                    VoxelFactory.Cube(lt, new Vector3(-0.78f, 0.9f, 0.78f), new Vector3(0.08f, 1f, 0.08f), Hex("f2ece0"), false, false, true);
                    rs[4] = VoxelFactory.Cube(lt, new Vector3(-0.78f, 1.5f, 0.78f), new Vector3(0.26f, StepTime, 0.26f), Color.white, true, false, false).GetComponent<MeshRenderer>();
                    rs[5] = VoxelFactory.Cube(lt, new Vector3(-0.78f, 1.7f, 0.78f), new Vector3(0.32f, 0.06f, 0.32f), Hex("c9a24a"), false, false, true).GetComponent<MeshRenderer>();
                    lanterns[sp] = lt; lanternR[sp] = rs;
                }
                // An unowned space that never had a lantern has nothing to hide.
                if (lanterns[sp] == null) return;
                bool on = w >= 0;
                if (lanterns[sp].gameObject.activeSelf != on) lanterns[sp].gameObject.SetActive(on);
                if (!on) return;
                var col = VoxelFactory.Unlit(SeatColors[w]);
                // Only the first five renderers take the owner's color, so the cap at index 5
                // keeps its gold color. The material comes from VoxelFactory.Unlit for the seat
                // color and is shared by all five renderers.
                for (int i = 0; i < 5; i++) if (lanternR[sp][i] != null) lanternR[sp][i].sharedMaterial = col;
            }

            // --- construção da torre ---
            Vector3 BlockPos(Tower t, int idx)
            {
                // Each block takes 0.5 units of height, and its center sits half a block above its
                // base: index 0 is at 0.25, index 3 at 1.75.
                return t.plot.position + new Vector3(0f, idx * 0.5f + 0.25f, 0f);
            }
            // cria o cubo (e o que o enfeita) de um bloco
            Transform MakeBlock(Tower t, int idx)
            {
                // The block model is chosen by the kind stored in blocks[idx] and parented to
                // towerRoot at the block's stack height. Each kind shares a 2.04-wide body of
                // height h, which leaves a small gap between stacked blocks, and four corner
                // posts.
                int kind = t.blocks[idx];
                var p = VoxelFactory.Pivot(towerRoot, BlockPos(t, idx), "Bloco");
                const float h = 0.46f, eo = 0.95f, ed = 1.02f;
                switch (kind)
                {
                    case 1: // dourado: coroa
                        VoxelFactory.Cube(p, Vector3.zero, new Vector3(2.04f, h, 2.04f), Hex("f2c23a"), false, false, true);
                        // The corner posts come from q: q < 2 gives -eo on x and even q gives -eo
                        // on z, so q = 0 to 3 covers (-,-), (-,+), (+,-) and (+,+).
                        for (int q = 0; q < 4; q++) VoxelFactory.Cube(p, new Vector3(q < 2 ? -eo : eo, 0f, q % 2 == 0 ? -eo : eo), new Vector3(StepTime, 0.5f, StepTime), Hex("c9902a"), false, false, true);
                        VoxelFactory.Cube(p, Vector3.zero, new Vector3(2.14f, 0.1f, 2.14f), Hex("ffe58a"), false, false, false);
                        for (int q = 0; q < 4; q++)
                        {
                            // One ornament goes on each side, placed just past the body at ed plus
                            // a small margin; side faces get their thin dimension on x, front and
                            // back faces on z.
                            var dir = q == 0 ? Vector3.forward : q == 1 ? Vector3.back : q == 2 ? Vector3.right : Vector3.left;
                            var sc = Mathf.Abs(dir.x) > 0.5f ? new Vector3(0.1f, StepTime, StepTime) : new Vector3(StepTime, StepTime, 0.1f);
                            VoxelFactory.Cube(p, dir * (ed + 0.07f), sc, Hex("fff3b0"), true, false, false);
                        }
                        break;
                    case 2: // gelo: cristal transparente
                        VoxelFactory.Cube(p, Vector3.zero, new Vector3(2.04f, h, 2.04f), Hex("8fe0ff"), true, false, true);
                        for (int q = 0; q < 4; q++) VoxelFactory.Cube(p, new Vector3(q < 2 ? -eo : eo, 0f, q % 2 == 0 ? -eo : eo), new Vector3(StepTime, 0.5f, StepTime), Hex("f4f8ff"), false, false, true);
                        for (int q = 0; q < 4; q++)
                        {
                            var dir = q == 0 ? Vector3.forward : q == 1 ? Vector3.back : q == 2 ? Vector3.right : Vector3.left;
                            var sc = Mathf.Abs(dir.x) > 0.5f ? new Vector3(0.08f, 0.35f, 0.34f) : new Vector3(0.34f, 0.35f, 0.08f);
                            VoxelFactory.Cube(p, dir * (ed + 0.05f), sc, Hex("e8fbff"), true, false, false);
                        }
                        VoxelFactory.Cube(p, new Vector3(0f, 0.16f, 0f), new Vector3(2.12f, 0.1f, 2.12f), Hex("dfe9f4"), false, false, false);
                        VoxelFactory.Cube(p, new Vector3(0f, -0.16f, 0f), new Vector3(2.12f, 0.1f, 2.12f), Hex("dfe9f4"), false, false, false);
                        break;
                    case 3: // rúnico: laminado arroxeado com runas
                        VoxelFactory.Cube(p, Vector3.zero, new Vector3(2.04f, h, 2.04f), Hex("4a3270"), false, false, true);
                        for (int q = 0; q < 4; q++) VoxelFactory.Cube(p, new Vector3(q < 2 ? -eo : eo, 0f, q % 2 == 0 ? -eo : eo), new Vector3(StepTime, 0.5f, StepTime), Hex("8a6ac0"), false, false, true);
                        for (int q = 0; q < 4; q++)
                        {
                            var dir = q == 0 ? Vector3.forward : q == 1 ? Vector3.back : q == 2 ? Vector3.right : Vector3.left;
                            bool front = Mathf.Abs(dir.x) > 0.5f;
                            var outw = dir * (ed + 0.05f);
                            VoxelFactory.Cube(p, outw, front ? new Vector3(0.08f, 0.31f, 0.12f) : new Vector3(0.12f, 0.31f, 0.08f), Hex("e6b8ff"), true, false, false);
                            var beam = front ? Vector3.forward : Vector3.right;
                            // The two bars on each side are offset in opposite directions along
                            // the face and up or down, so they sit on a diagonal around the center
                            // mark.
                            VoxelFactory.Cube(p, outw + beam * 0.24f + Vector3.up * 0.5f * 0.14f, front ? new Vector3(0.08f, 0.1f, StepTime) : new Vector3(StepTime, 0.1f, 0.08f), Hex("e6b8ff"), true, false, false);
                            VoxelFactory.Cube(p, outw - beam * 0.24f - Vector3.up * 0.5f * 0.14f, front ? new Vector3(0.08f, 0.1f, StepTime) : new Vector3(StepTime, 0.1f, 0.08f), Hex("e6b8ff"), true, false, false);
                        }
                        break;
                    default: // comum: pedra com variação e frisos
                        // Stone color and the side-ornament offset both switch with the index's
                        // parity, so common blocks stacked next to each other do not look the
                        // same.
                        Color c = idx % 2 == 0 ? StoneA : StoneB;
                        VoxelFactory.Cube(p, Vector3.zero, new Vector3(2.04f, h, 2.04f), c, false, false, true);
                        for (int q = 0; q < 4; q++) VoxelFactory.Cube(p, new Vector3(q < 2 ? -eo : eo, 0f, q % 2 == 0 ? -eo : eo), new Vector3(StepTime, 0.5f, StepTime), StoneEdge, false, false, true);
                        float off = idx % 2 == 0 ? StepTime : -0.3f;
                        for (int q = 0; q < 4; q++)
                        {
                            var dir = q == 0 ? Vector3.forward : q == 1 ? Vector3.back : q == 2 ? Vector3.right : Vector3.left;
                            bool facX = Mathf.Abs(dir.x) > 0.5f;
                            var along = facX ? Vector3.forward : Vector3.right;
                            VoxelFactory.Cube(p, dir * (ed + 0.04f) + along * off, facX ? new Vector3(0.08f, 0.28f, 0.6f) : new Vector3(0.6f, 0.28f, 0.08f), Color.Lerp(c, Color.white, 0.14f), false, false, false);
                        }
                        VoxelFactory.Cube(p, new Vector3(0f, -0.19f, 0f), new Vector3(2.1f, 0.04f, 2.1f), Mortar, false, false, false);
                        break;
                }
                // Returns the pivot, which holds every part of the block.
                return p;
            }
        }
    }
}
