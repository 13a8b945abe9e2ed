/*
 * Builds the shared backdrop disc mesh, moves lava crusts along river splines, and runs the six
 * classic minigames from pick to results. HostMinigame is the host's sequence: it picks an id,
 * emits event 40 so peers build the arena, runs the ready phase, emits 41 to start the countdown,
 * waits for mgEnded, then emits 54 to go back to the board. ApplyMg applies these numbered events
 * to shared state such as seats, the mgRdy flags, the bomb and the colour round. UpdateMinigame
 * runs every frame for the countdown, local and bot input, and host ticks. HostMgFinish ranks the
 * seats and emits events 52 and 53.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        // A malha de fundo é uma só, estática: nunca mais se reconstrói.
        // É um único mesh redondo e a parte de fora da mancha fica invisível.
        static Mesh MapDisc()
        {
            // The mesh is built on the first call and kept in a static field. HideAndDontSave
            // keeps it out of scene saving and out of unused-asset unloading.
            if (mapDisc != null) return mapDisc;
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var c = new List<Color>();
            var tris = new List<int>();
            // RN rings by RM segments gives (RN+1)*(RM+1) = 7*41 = 287 vertices. The seam column j
            // = RM repeats j = 0 so that the U coordinate reaches 1.
            const int RN = 6, RM = 40;
            for (int i = 0; i <= RN; i++)
            {
                // The radius rises from 0 to 1 but packs the rings toward the centre. For example,
                // u = 0.5 gives 0.0875 + 0.325 = 0.4125.
                float u = i / (float)RN, rad = u * u * 0.35f + u * 0.65f;
                for (int j = 0; j <= RM; j++)
                {
                    float ang = j / (float)RM * Mathf.PI * 2;
                    v.Add(new Vector3(Mathf.Cos(ang) * rad, 0, Mathf.Sin(ang) * rad));
                    uv.Add(new Vector2(j / (float)RM, rad));
                    // Alpha stays 1 up to radius 0.8 and then fades smoothly to 0 at the rim. The
                    // ring at u = 5/6 sits at about 0.785, so only the outermost ring fades.
                    c.Add(new Color(1, 1, 1, 1f - Mathf.SmoothStep(0.8f, 1f, rad)));
                }
            }
            for (int i = 0; i < RN; i++) for (int j = 0; j < RM; j++)
            {
                // a1 is the same column one ring further out, and each quad becomes two triangles.
                // Ring 0 has every vertex at the centre, so its triangles have no area.
                int a0 = i * (RM + 1) + j, a1 = a0 + RM + 1;
                tris.Add(a0); tris.Add(a1); tris.Add(a0 + 1);
                tris.Add(a0 + 1); tris.Add(a1); tris.Add(a1 + 1);
            }
            mapDisc = new Mesh { name = "EspumaFesta", hideFlags = HideFlags.HideAndDontSave };
            mapDisc.SetVertices(v); mapDisc.SetUVs(0, uv); mapDisc.SetColors(c);
            mapDisc.SetTriangles(tris, 0);
            mapDisc.RecalculateNormals(); mapDisc.RecalculateBounds();
            return mapDisc;
        }
        /// <summary>
        /// Makes a white gradient whose alpha goes from a0 at the start, to aMid at midT, to 0 at
        /// the end.
        /// </summary>
        static Gradient MapFade(float a0, float aMid, float midT)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(a0, 0), new GradientAlphaKey(aMid, midT), new GradientAlphaKey(0, 1) });
            return g;
        }

        // Lava do rio: as crostas deslizam devagar pelo canal.
        void BuildLavaCrusts(System.Random r)
        {
            // Old entries are dropped on every rebuild. Crusts are only made when riverKind is 3.
            lavaCrusts.Clear();
            if (mapDef.riverKind != 3) return;
            for (int ri = 0; ri < mapDef.rivers.Length; ri++)
            {
                var pts = SampleSpline(mapDef.rivers[ri].p, false, 8);
                var path = pts.ToArray();
                // cum holds the running arc length at each sampled point, so its last entry is the
                // river's total length.
                var cum = ArcLen(pts);
                float total = cum[cum.Length - 1];
                // Places about one crust per 7 units of river, clamped to 4 to 14. A length of 50
                // gives round(7.14) = 7, while a length of 10 gives 1 and is raised to 4.
                int n = Mathf.Clamp(Mathf.RoundToInt(total / 7f), 4, 14);
                for (int k = 0; k < n; k++)
                {
                    var t = VoxelFactory.Pivot(boardRoot, Vector3.zero, "CrostaDeLava");
                    float w = Rf(r, 0.7f, 1.3f);
                    VoxelFactory.Cube(t, Vector3.zero, new Vector3(w, 0.12f, w * Rf(r, 0.7f, 1.2f)), Hex("4a3430"), false);
                    VoxelFactory.Cube(t, new Vector3(0.1f, 0.07f, 0), new Vector3(w * 0.5f, 0.06f, 0.12f), Hex("ffb030"), true);
                    // All crusts on one river share the same path and cum arrays. Start positions
                    // are spread evenly, plus up to 2 units of jitter, and any overshoot past
                    // total is wrapped by Mathf.Repeat during updates.
                    lavaCrusts.Add(new LavaCrust { t = t, path = path, cum = cum,
                        s = total * k / n + Rf(r, 0, 2f), speed = Rf(r, 0.6f, 1.1f) });
                }
            }
        }

        void UpdateLavaCrusts(float dt)
        {
            for (int i = 0; i < lavaCrusts.Count; i++)
            {
                var lc = lavaCrusts[i];
                // Crusts whose transform has been destroyed are skipped.
                if (lc.t == null) continue;
                float total = lc.cum[lc.cum.Length - 1];
                // Advances the arc position and wraps it back to the river start.
                lc.s = Mathf.Repeat(lc.s + lc.speed * dt, total);
                // Binary search for the segment with cum[lo] <= s < cum[hi]. For example, with cum
                // {0,3,7,10} and s = 5 it ends with lo = 1 and hi = 2, and the lerp factor is
                // (5-3)/4 = 0.5.
                int lo = 0, hi = lc.cum.Length - 1;
                while (hi - lo > 1)
                {
                    int m = (lo + hi) / 2;
                    if (lc.cum[m] <= lc.s) lo = m; else hi = m;
                }
                // Zero-length segments lerp with factor 0 instead of dividing by zero.
                float sl = lc.cum[hi] - lc.cum[lo];
                var p = Vector2.Lerp(lc.path[lo], lc.path[hi], sl > 1e-5f ? (lc.s - lc.cum[lo]) / sl : 0);
                // Over land the height follows LandH passed through Q; otherwise it is fixed at
                // -0.62.
                float y = IsLand(p.x, p.y) ? Q(LandH(p.x, p.y), 0.5f) - 0.62f : -0.62f;
                // Scale ramps from 0 to 1 over the first 2 units and back to 0 over the last 2, so
                // crusts grow in at the source and shrink out at the end. For example, s = 1 gives
                // 0.5. The 0.01 floor keeps the scale above zero.
                float grow = Mathf.Clamp01(lc.s / 2f) * Mathf.Clamp01((total - lc.s) / 2f);
                lc.t.position = new Vector3(p.x, y, p.y);
                lc.t.localScale = Vector3.one * Mathf.Max(0.01f, grow);
                // The crust turns 9 degrees of yaw per unit travelled.
                lc.t.rotation = Quaternion.Euler(0, lc.s * 9f, 0);
            }
        }

        // ---------- Os 6 minigames ----------

        // Sorteia um minigame diferente dos dois últimos.
        // Sorteia no conjunto que o modo permite (mgPool): os 6 clássicos,
        // os extras ou tudo. Extras sem formato ficam de fora.
        int PickMinigame()
        {
            // mgPool not equal to 2 adds the classics 0 to 5. mgPool not equal to 1 adds each of
            // the 9 extras as MgExtBase + i, but only extras that have at least one format.
            var pool = new List<int>();
            if (mgPool != 2) for (int i = 0; i < 6; i++) pool.Add(i);
            if (mgPool != 1)
                for (int i = 0; i < 9; i++)
                    if (SharedFormats(i).Count > 0) pool.Add(MgExtBase + i);
            // An empty pool falls back to the six classics.
            if (pool.Count == 0) for (int i = 0; i < 6; i++) pool.Add(i);
            int id = mgId; int tries = 0;
            // Rerolls up to 24 times to avoid the last two picks, and only when the pool holds
            // more than 2 ids. With 2 or fewer, a repeat is allowed. The body runs at least once,
            // so the starting mgId is always replaced.
            do { id = pool[rng.Next(pool.Count)]; tries++; } while ((id == mgLast1 || id == mgLast2) && tries < 24 && pool.Count > 2);
            // Shifts the two-deep history used by the reroll check.
            mgLast2 = mgLast1; mgLast1 = id;
            return id;
        }

        System.Collections.IEnumerator HostMinigame()
        {
            int id = PickMinigame();
            // Minigame extra: roda pelo fluxo compartilhado, com o mesmo prêmio.
            if (id >= MgExtBase) { yield return StartCoroutine(HostShared(id - MgExtBase)); yield break; }
            // The seed travels in event field c, and ApplyMg stores it as mgSeed.
            int seed = rng.Next(1, 1000000);
            Emit(40, id, 0, 0, 0, seed, null);   // cada cliente monta a MESMA arena (mgId)

            // Aviso antes de valer: para assim que todo humano der "Pronto!"
            // (ou ao fim de QuickWait). Os bots do host ficam prontos num tempo sorteado.
            for (int i = 0; i < 8; i++) mgRdyAt[i] = 1.2f + UnityEngine.Random.value * 3.8f;
            // Bots get a random ready time of 1.2 to 5 s. allT measures unbroken all-ready time.
            // sentT = -9 and sent = -1 force the first broadcast.
            float allT = 0f; float sentT = -9; int sent = -1; mgRdyClock = 0f;
            while (true)
            {
                // Online, unscaled time is used so that time scale does not stretch the wait.
                float dt = NetOn ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
                mgRdyClock += dt;
                // Offline, the local ready press is copied into the seat here.
                if (!NetOn && mgReadyLocal && ValidSeat(mySeat)) mgRdy[mySeat] = true;
                int bits = 0; bool everyone = seatCount > 0; bool humans = true;
                // humans turns false if any counted human is not ready. Offline, only mySeat
                // counts.
                for (int i = 0; i < seatCount; i++) if (!seats[i].bot && !mgRdy[i] && (NetOn || i == mySeat)) humans = false;
                for (int i = 0; i < seatCount; i++)
                {
                    // Once every counted human is ready, bots are marked ready at once.
                    if (humans && seats[i].bot) mgRdy[i] = true;
                    if (!mgRdy[i] && seats[i].bot && mgRdyClock >= mgRdyAt[i]) mgRdy[i] = true;
                    // Offline humans who are not at mySeat are marked ready automatically.
                    if (!mgRdy[i] && !seats[i].bot && !NetOn && i != mySeat) mgRdy[i] = true;
                    // Seat i maps to bit i. With no seats, everyone stays false from the start.
                    if (mgRdy[i]) bits |= 1 << i; else everyone = false;
                }
                // Everyone must stay ready for 0.9 s in a row, and the timer drops to 0 if anyone
                // is not ready.
                allT = everyone ? allT + dt : 0f;
                // Broadcasts event 57 when the ready bits change and at least once per second.
                // Field a carries the time left in tenths, so 3.42 s becomes ceil(34.2) = 35 and a
                // client reads 3.5 s.
                if (NetOn && (bits != sent || mgRdyClock - sentT >= 1f))
                {
                    sent = bits; sentT = mgRdyClock;
                    Emit(57, 0, 0, Mathf.CeilToInt(Mathf.Max(0, QuickWait - mgRdyClock) * 10f), 0, bits, null);
                }
                // The wait ends on 0.9 s of all-ready, on reaching QuickWait, or when the state
                // leaves MgIntro.
                if (allT >= 0.9f || mgRdyClock >= QuickWait || st != PSt.MgIntro) break;
                yield return null;
            }
            // Sends the duration in milliseconds, and clients clamp it to at least 5 s.
            Emit(41, 0, 0, 0, 0, Mathf.RoundToInt(MgDur[id] * 1000f), null);
            while (!mgEnded) yield return null;
            // Results stay up for 5.5 s before event 54 returns everyone to the board.
            yield return new WaitForSeconds(5.5f);
            Emit(54, 0, 0, 0, 0, 0, null);
            yield return new WaitForSeconds(0.6f);
        }

        // Duas dicas para o guia de cada minigame.
        static MgTip[] MgTipsFor(int id)
        {
            // Each tip pairs a number or an It constant with its text. Id 5 and any id outside 0
            // to 4 get the default pair.
            switch (id)
            {
                case 0: return new[] { new MgTip(2, "Fique de olho nas sombras: o bloco cai ali!"),
                    new MgTip(7, "Use o impulso para sair de baixo bem rápido.") };
                case 1: return new[] { new MgTip(10, "Cada piso em que você pisa racha e cai logo depois."),
                    new MgTip(ItTriple, "Não fique encurralado sem chão na borda.") };
                case 2: return new[] { new MgTip(8, "Fique dentro do círculo brilhante para somar pontos."),
                    new MgTip(ItHook, "Use o impulso para empurrar os outros para fora.") };
                case 3: return new[] { new MgTip(9, "Pegue o máximo de cristais: os dourados valem 3!"),
                    new MgTip(7, "O impulso ajuda a chegar primeiro.") };
                case 4: return new[] { new MgTip(11, "Encoste em alguém para passar a bomba."),
                    new MgTip(7, "Sem a bomba? Fuja de quem está com ela!") };
                default: return new[] { new MgTip(12, "Corra para um piso da cor anunciada."),
                    new MgTip(ItMeteor, "Cada vez fica mais rápido!") };
            }
        }

        // Guia do minigame e pronto de todo mundo (MgGuidePanel).
        void OpenMgGuide()
        {
            // Clears ready flags for all 8 slots. mgRdyLeftAt = -1 means no host countdown has
            // arrived yet.
            for (int i = 0; i < 8; i++) mgRdy[i] = false;
            mgRdyClock = 0f; mgRdyLeft = QuickWait; mgRdyLeftAt = -1f;
            MgRdyRegister();
            // Clamped because the name, rule and colour arrays are indexed by classic ids 0 to 5.
            int id = Mathf.Clamp(mgId, 0, 5);
            var info = new MgGuide.Info {
                title = MgNames[id], how = MgHow[id], goal = MgGoal[id], accent = MgAccent[id],
                format = "TODOS CONTRA TODOS",
                prize = "Prêmio: 1º +10 moedas  •  2º +6  •  3º +4  •  depois +3, +2, +1",
                hints = new[] { MgGuide.Move, new MgHint("impulso", 0, "Espaço", "Shift").Or(1) },
                tips = MgTipsFor(id) };
            // The delegates report, in order: whether the local seat is ready, whether it may
            // press ready (valid seat, not a bot, not paused), the press action, whether the panel
            // stays open (running and in MgIntro), and the pause state.
            MgGuidePanel.Open(info, MgGuideChips, MgGuideLeft,
                () => ValidSeat(mySeat) && mgRdy[mySeat], () => ValidSeat(mySeat) && !seats[mySeat].bot && !paused,
                MgReadyMe, () => running && st == PSt.MgIntro, () => paused, false);
        }

        void MgGuideChips(List<MgGuide.Chip> l)
        {
            for (int i = 0; i < seatCount; i++)
            {
                var p = seats[i]; if (p == null) continue;
                // team is simply the seat index.
                l.Add(new MgGuide.Chip { name = p.name, color = p.color, bot = p.bot,
                    me = i == mySeat, ready = mgRdy[i], team = i });
            }
        }

        float MgGuideLeft()
        {
            // A client that has received event 57 counts down from the host's value using local
            // elapsed unscaled time.
            if (NetOn && !NetHost && mgRdyLeftAt >= 0)
                return Mathf.Max(0, mgRdyLeft - (UnityEngine.Time.unscaledTime - mgRdyLeftAt));
            // Otherwise this is QuickWait minus mgRdyClock. On a non-host client it also subtracts
            // the time since event 40 arrived.
            return Mathf.Max(0, QuickWait - mgRdyClock - (NetOn && !NetHost ? UnityEngine.Time.unscaledTime - mgIntroAt : 0));
        }

        void MgReadyMe()
        {
            // Presses outside the intro, with no valid seat, or when already ready do nothing, so
            // repeats are harmless.
            if (st != PSt.MgIntro || !ValidSeat(mySeat) || mgRdy[mySeat]) return;
            // mgReadyLocal is what the offline host loop copies into the seat.
            mgRdy[mySeat] = true; mgReadyLocal = true;
            Sfx.Play(Snd.Click, 0.6f, 1.2f);
            // A client sends its seat byte to the host. Send failures are logged, not thrown.
            if (NetOn && !NetHost)
            {
                byte seat = (byte)mySeat;
                try { NetToHost(MMgReady, RoomService.Build(w => w.Write(seat)), NetworkDelivery.ReliableFragmentedSequenced); }
                catch (Exception e) { Debug.LogWarning("[Festa] pronto: " + e.Message); }
            }
        }

        void MgRdyRegister()
        {
            // Only an online host registers, and only when the messaging manager exists.
            if (!NetOn || !NetHost || nm == null || nm.CustomMessagingManager == null) return;
            var cmm = nm.CustomMessagingManager;
            // Registers once per CustomMessagingManager instance, and again if nm hands out a new
            // one.
            if (ReferenceEquals(cmm, mgRdyCmm)) return;
            mgRdyCmm = cmm;
            cmm.RegisterNamedMessageHandler(MMgReady, (s, r) => NetSafe(OnMgReadyMsg, s, r));
        }

        void OnMgReadyMsg(ulong sender, System.IO.BinaryReader r)
        {
            // Ignored outside the intro phase.
            if (!NetHost || st != PSt.MgIntro) return;
            int i = r.ReadByte();
            // Rejects bot seats and seats whose owner is not the sending client.
            if (!ValidSeat(i) || seats[i].bot || seats[i].owner != sender) return;
            mgRdy[i] = true;
        }

        void HostMgFinish()
        {
            // mgEnded makes finishing happen only once.
            if (mgEnded) return;
            mgEnded = true;
            // Nos minigames de eliminação, quem sai mais tarde fica melhor colocado.
            int[] key = new int[seatCount];
            for (int i = 0; i < seatCount; i++) { var p = seats[i];
                // In elimination games, survivors get int.MaxValue and eliminated seats get their
                // outTick, so a later exit scores higher. Other games use mscore.
                key[i] = MgElim[mgId] ? (p.mout ? p.outTick : int.MaxValue) : p.mscore; }
            var rank = new int[seatCount];
            for (int i = 0; i < seatCount; i++)
            {
                int r = 0;
                // Rank is the count of strictly higher keys, so ties share a place. Keys {5,9,9,2}
                // give ranks 2, 0, 0, 3.
                for (int k = 0; k < seatCount; k++) if (key[k] > key[i]) r++;   // empate = mesma colocação
                // Ranks past the table's end take its last entry.
                rank[i] = RankCoins[Mathf.Clamp(r, 0, RankCoins.Length - 1)];
                Emit(52, i, r, rank[i], 0, 0, null);
            }
            // Results are shown before HostCoins pays out below.
            Emit(53, 0, 0, 0, 0, 0, null);   // mostra os resultados; entrega as moedas
            for (int i = 0; i < seatCount; i++)
            {
                HostCoins(i, rank[i], true);
                // Recomputes the same tie-sharing rank to pass it to goal.
                int r = 0;
                for (int k = 0; k < seatCount; k++) if (key[k] > key[i]) r++;
                goal.OnMinigameResult(i, r);
            }
        }

        int AliveCount()
        {
            int n = 0;
            for (int i = 0; i < seatCount; i++) if (!seats[i].mout) n++;
            return n;
        }

        bool IsLocalControlled(int i)
        {
            if (!ValidSeat(i)) return false;
            if (!NetOn) return true;
            // Offline, every seat is local. An online host drives its own seat and the bots, and a
            // client drives only its own seat.
            return NetHost ? (i == mySeat || seats[i].bot) : i == mySeat;
        }

        bool LocalHuman(int i) { return i == mySeat && ValidSeat(i) && !seats[i].bot; }

        // ---------- Eventos ----------

        void ApplyMg(PEv e)
        {
            // Field a is scaled by 100 for positions in several cases; c holds extra data such as
            // the seed, ids or milliseconds.
            int a = e.p;
            switch (e.t)
            {
                case 40:   // começa o minigame
                    // Clamped to the classic range, since extras arrive as event 56.
                    mgId = Mathf.Clamp(a, 0, 5);
                    mgSeed = e.c;
                    mgIntroAt = UnityEngine.Time.unscaledTime;
                    BuildArena();
                    // Clearing mgHostInit makes UpdateMinigame run HostMgInit again for this
                    // minigame.
                    st = PSt.MgIntro; mgEnded = false; mgReadyLocal = false; mgHostInit = false;
                    mgClock = 0; mgTick = 0; mgObjSeq = 0; mgSpawnT = 0.6f;
                    // mgCountShown = 4 makes the first countdown value, 3, count as a change and
                    // beep.
                    mgCountShown = 4; bombHolder = -1; bombFuse = 0; bombGapT = 1f; bombFirst = true;
                    colorTarget = -1; colorRound = 0; colorDropped = false; colorStateT = 0;
                    askKind = 0; askSeat = -1;
                    HideDice();
                    HideForkArrows();
                    for (int i = 0; i < seatCount; i++)
                    {
                        var p = seats[i];
                        p.mp = MgSpawnPos(i); p.mv = Vector3.zero; p.kb = Vector3.zero;
                        p.vis = ArenaOrigin + p.mp;
                        p.mout = false; p.falling = false; p.mscore = 0; p.mrank = 0; p.mgCoins = 0; p.outTick = 0;
                        p.dashCd = 0; p.dashT = 0; p.hitCd = 0; p.fallV = 0; p.hideT = 0;
                        p.respawnT = 0; p.kingAcc = 0;
                        p.mflags = 0; p.myaw = 180f; p.botT = 0; p.botPick = -1; p.botRound = -1;
                        // Bot skill is random in 0.55 to 0.95.
                        p.botSkill = 0.55f + (float)rng.NextDouble() * 0.4f;
                        // netTarget starts at the spawn so remote seats do not slide in from an
                        // old spot.
                        p.netTarget = p.mp; p.moveLeft = -1;
                        if (p.pawn != null) { p.pawn.SetVisible(true); p.pawn.Place(p.vis); p.pawn.pose = 0; p.pawn.yaw = 180f; p.pawn.stunT = 0; }
                    }
                    Sfx.PlayMusic(Music.Arena);
                    Sfx.Play(Snd.Gong, 0.7f, 1f);
                    OpenMgGuide();
                    break;

                case 57:   // clique de "pronto" de alguém
                    for (int i = 0; i < seatCount && i < 8; i++)
                    {
                        bool on = (e.c & (1 << i)) != 0;
                        // The local seat's flag is kept when a broadcast clears it on a client, so
                        // a press made before the host saw it is not undone.
                        if (on || i != mySeat || NetHost) mgRdy[i] = on;   // o seu vem na frente
                    }
                    // Converts tenths back to seconds and timestamps them for MgGuideLeft.
                    mgRdyLeft = (float)e.a / 10f; mgRdyLeftAt = UnityEngine.Time.unscaledTime;
                    break;

                case 41:   // fecha o guia, depois a contagem 3 2 1 já no chão
                    MgGuidePanel.Close();
                    st = PSt.MgCount; mgCountT = 3; mgCountShown = 4;
                    // Milliseconds to seconds, with a floor of 5 s.
                    mgDurNow = Mathf.Max(5f, e.c / 1000f);
                    break;

                case 42:   // quem saiu da rodada (q: 1 despenca, 2 some num estouro colorido)
                    // A seat that is already out ignores repeats of this event.
                    if (ValidSeat(a) && !seats[a].mout)
                    {
                        // outTick orders elimination ranking in HostMgFinish.
                        var p = seats[a]; p.mout = true; p.outTick = mgTick;
                        var wp = p.pawn != null ? p.pawn.root.position : ArenaOrigin + p.mp;
                        if (e.q == 1)
                        {   // despenca no vazio
                            p.falling = true; p.fallV = 2f;
                            Sfx.Play(Snd.Wind, 0.5f, 1.3f);
                        }
                        else if (e.q == 2)
                        {   // some num estouro colorido
                            Fx.Burst(wp + Vector3.up, Hex("ff7ac8"), ItSteal, 8f, 0.16f, 0.9f, 14f);
                            Fx.Burst(wp + Vector3.up, Hex("8fe0ff"), ItSteal, 8f, 0.16f, 0.9f, 14f);
                            Fx.Burst(wp + Vector3.up, Hex("ffd23f"), ItSteal, 8f, 0.16f, 0.9f, 14f);
                            p.hideT = 0.05f;
                            Sfx.Play(Snd.Explosion, 0.6f, 1.4f);
                        }
                        else
                        {
                            // Any q other than 1 or 2 gives a short stun and a poof.
                            if (p.pawn != null) p.pawn.stunT = 0.5f;
                            Fx.Burst(wp + Vector3.up, Color.white, ItHook, 6f, 0.14f, 0.6f, 14f);
                            p.hideT = 0.5f;
                            Sfx.Play(Snd.Poof, 0.6f, 1.1f);
                        }
                        AddToast(p.name + " saiu da rodada!", TextColors[3]);
                        if (LocalHuman(a))
                            PBanner("VOCÊ SAIU!", "assista o resto da rodada", Hex("ff8a7a"), 2f);
                    }
                    break;

                case 43:   // caiu um cristal
                    SpawnMgObj(a, e.q, new Vector3(e.a / 100f, 0, e.b / 100f), e.c);
                    break;

                case 44:   // pegaram um cristal
                    {
                        // The crystal is looked up by the id in c. If it is missing or already
                        // taken, the seat still gains 1.
                        var o = FindObj(e.c);
                        // Vale o que o cristal diz, no mínimo 1.
                        int add = 1;
                        if (o != null)
                        {
                            add = Mathf.Max(1, o.val);
                            o.live = false;
                            if (o.tr != null)
                            {
                                Fx.Burst(o.tr.position, add > 1 ? Hex("ffd23f") : Hex("8fe0ff"), 10, 5f, 0.12f, 0.5f, 14f);
                                o.tr.gameObject.SetActive(false);
                            }
                        }
                        if (ValidSeat(a))
                        {
                            seats[a].mscore += add;
                            if (seats[a].pawn != null)
                                Fx.Text("+" + add + (add > 1 ? " cristais" : " cristal"), seats[a].pawn.Head,
                                    add > 1 ? Hex("ffd23f") : Hex("8fe0ff"), 0.9f, 0.8f);
                        }
                        Sfx.Play(Snd.Coin, 0.35f, 1.6f + UnityEngine.Random.Range(0f, 0.3f));
                        break;
                    }

                case 45:   // some um piso
                    SetTile(e.a, a);
                    break;

                case 46:   // o círculo muda de lugar
                    // Zone position in hundredths of a unit.
                    zonePos = new Vector3(e.a / 100f, 0, e.b / 100f);
                    Sfx.Play(Snd.Blink, 0.4f, 1.2f);
                    break;

                case 47:   // quem está com a bomba (p = 255: ninguém)
                    // 255 means no holder. The fuse arrives in milliseconds.
                    bombHolder = a == 255 ? -1 : a;
                    bombFuse = e.c / 1000f;
                    if (bombHolder >= 0 && ValidSeat(bombHolder))
                    {
                        Sfx.Play(Snd.Pluck, 0.5f, 1.5f);
                        if (LocalHuman(bombHolder))
                            PBanner("A BOMBA ESTÁ COM VOCÊ!", "encoste em alguém para passar", Hex("ff7ac8"), 1.2f);
                    }
                    break;

                case 48:   // a cor da vez
                    // The target is clamped to the 4 colours. The warning lasts at least 0.5 s,
                    // the banner shows for the warning time but no more than 1.6 s, and the beep
                    // pitch rises with the colour index.
                    colorTarget = Mathf.Clamp(a, 0, 3); colorRound = e.q;
                    colorWarn = Mathf.Max(0.5f, e.a / 1000f);
                    colorStateT = 0; colorDropped = false;
                    LayoutColors(e.c);
                    PBanner(TileColorNames[colorTarget] + "!", "corra para um piso " + TileColorNames[colorTarget].ToLowerInvariant(),
                        TileColors[colorTarget], Mathf.Min(1.6f, colorWarn));
                    Sfx.Play(Snd.Beep, 0.6f, 1f + colorTarget * 0.15f);
                    break;

                case 49:   // a cor da vez caiu: quem ainda está ali, desce
                    colorDropped = true; colorStateT = 0;
                    Sfx.Play(Snd.Shatter, 0.5f, 1.2f);
                    break;

                case 50:   // impacto que o cliente aplica em si (p = pessoa, a/b = knockback)
                    if (ValidSeat(a))
                    {
                        // Only the peer controlling the seat adds the knockback. Every peer shows
                        // the stun and the burst.
                        if (IsLocalControlled(a)) seats[a].kb += new Vector3(e.a / 100f, 0, e.b / 100f);
                        if (seats[a].pawn != null)
                        {
                            seats[a].pawn.stunT = 0.3f;
                            Fx.Burst(seats[a].pawn.root.position + Vector3.up, Color.white, 8, 5f, 0.14f, 0.6f, 14f);
                        }
                        Sfx.Play(Snd.Hit, 0.45f, 1.3f, 0.06f);
                    }
                    break;

                case 55:   // o chão sumiu embaixo de alguém
                    if (ValidSeat(a))
                    {
                        seats[a].falling = true; seats[a].fallV = 2f;   // despenca enquanto o host decide até onde
                        Sfx.Play(Snd.Wind, 0.4f, 1.4f);
                    }
                    break;

                case 51:   // volta para o chão firme
                    if (ValidSeat(a))
                    {
                        // Clears fall, velocity and knockback, and snaps the seat to the position
                        // the host chose.
                        var p = seats[a]; p.falling = false; p.fallV = 0;
                        p.mp = new Vector3(e.a / 100f, 0, e.b / 100f);
                        p.netTarget = p.mp; p.mv = Vector3.zero; p.kb = Vector3.zero;
                        p.vis = ArenaOrigin + p.mp;
                        if (p.pawn != null) { p.pawn.SetVisible(true); p.pawn.Place(p.vis);
                            Fx.Burst(p.vis + Vector3.up, Color.white, 10, 4f, 0.14f, 0.6f, 14f); }
                    }
                    break;

                case 52:   // colocação de alguém
                    // q is the place and a is the coins. Place 0 counts as a win.
                    if (ValidSeat(a)) { seats[a].mrank = e.q; seats[a].mgCoins = e.a; if (e.q == 0) seats[a].mgWins++; }
                    break;

                case 53:   // mostra os resultados
                    st = PSt.MgResults; mgEnded = true; bombHolder = -1;
                    for (int i = 0; i < seatCount; i++)
                    {
                        var p = seats[i];
                        if (p.pawn == null) continue;
                        // Seats that are out or falling are put back at their spawn so every pawn
                        // can pose.
                        if (p.mout || p.falling)
                        {
                            p.falling = false; p.mp = MgSpawnPos(i); p.vis = ArenaOrigin + p.mp;
                            p.pawn.SetVisible(true); p.pawn.Place(p.vis);
                        }
                        // Winners take pose 1 and everyone else pose 2.
                        p.pawn.pose = (p.mrank == 0) ? 1 : 2; p.pawn.yaw = 180f;
                    }
                    Sfx.Play(Snd.Victory, 0.6f, 1.2f);
                    break;

                case 56:   // começa um minigame extra
                    StartShared(e);
                    break;

                case 54:   // volta para a vila
                    EndShared();   // desmonta o extra, se houver
                    DestroyArena();
                    // mgId = -1 makes UpdateMinigame return at once.
                    mgId = -1;
                    for (int i = 0; i < seatCount; i++)
                    {
                        var p = seats[i];
                        p.moveLeft = -1;
                        if (p.pawn != null) { p.pawn.SetVisible(true); p.pawn.Place(SpotPos(p.space, i)); p.pawn.pose = 0; p.pawn.moveSpeed = 0; }
                    }
                    st = PSt.Board;
                    Sfx.PlayMusic(BoardMusic);
                    break;
            }
        }

        // Posição de partida do minigame: perto do centro, em anel.
        Vector3 MgSpawnPos(int i)
        {
            // Seats are evenly spaced starting at 90 degrees. With 4 seats, the angles are 90,
            // 180, 270 and 360 degrees.
            float ang = i / (float)Mathf.Max(1, seatCount) * Mathf.PI * 2 + Mathf.PI / 2;
            // Seats sit at 55% of the round arena's radius, or of the square arena's half-width.
            float rad = (mgRound ? mgRadius : mgHalf) * 0.55f;
            return new Vector3(Mathf.Cos(ang) * rad, 0, Mathf.Sin(ang) * rad);
        }

        MgObj FindObj(int id)
        {
            // Dead objects are skipped, and the first live match is returned.
            for (int i = 0; i < mgObjs.Count; i++) if (mgObjs[i].live && mgObjs[i].id == id) return mgObjs[i];
            return null;
        }

        // ---------- Lógica de cada tique ----------

        void UpdateMinigame(float dt)
        {
            // Does nothing without an active minigame, an arena root or gameOn.
            if (mgId < 0 || mgRoot == null || !gameOn) return;
            if (st == PSt.MgCount)
            {
                mgCountT -= dt;
                // Beeps when the rounded-up count first shows 3, 2 and 1.
                int show = Mathf.CeilToInt(mgCountT);
                if (show != mgCountShown && show >= 1 && show <= 3)
                {
                    mgCountShown = show;
                    Sfx.Play(Snd.Beep, 0.6f, 1f);
                }
                if (mgCountT <= 0)
                {
                    // mgClock restarts when play begins.
                    st = PSt.MgPlay; mgClock = 0;
                    Sfx.Play(Snd.Gong, 0.7f, 1.3f);
                }
            }
            bool playing = st == PSt.MgPlay;
            if (playing)
            {
                mgClock += dt;
                // Only an offline pause freezes input; an online pause does not.
                bool frozen = paused && !NetOn;
                for (int i = 0; i < seatCount; i++)
                {
                    var p = seats[i];
                    // Seats controlled elsewhere slide toward netTarget at three times MgSpeed.
                    if (IsLocalControlled(i))
                    {
                        Vector2 dir = Vector2.zero;
                        bool dash = false;
                        if (!p.mout && !p.falling && !frozen)
                        {
                            if (LocalHuman(i))
                            {
                                if (!paused) { dir = InputUtil.WASD(); dash = InputUtil.KeyDown(AVKey.Space) || InputUtil.KeyDown(AVKey.Shift); }
                            }
                            else if (IsHostSide) BotMg(i, dt, out dir, out dash);
                        }
                        // MgControl still runs for seats that are out or falling, with no input.
                        MgControl(p, i, dt, dir, dash);
                    }
                    else p.mp = Vector3.MoveTowards(p.mp, p.netTarget, dt * MgSpeed * 3f);
                }

                // Only the host side ticks, and only until the minigame has ended.
                if (IsHostSide && !mgEnded)
                {
                    mgTick++;
                    if (!mgHostInit) { mgHostInit = true; HostMgInit(); }
                    HostMgTick(dt);
                }
            }
            // Visuals update every frame in every minigame state, not only during play.
            UpdateMgVisuals(dt, playing);
        }
    }
}
