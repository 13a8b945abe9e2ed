/*
 * Builds and animates a train line that runs back and forth across the world between several
 * stations, and draws the queue of crafting-level toasts. BuildTrain is the entry point: it
 * samples the route from WorldGen, lays one point every TrStep units into a single array where
 * station platforms and sky legs alternate as numbered pieces, then builds the stations, sky rings
 * and portals, and finally a timetable of stop and travel legs. TrainAt turns a time into a track
 * distance by walking that timetable, and TrackPose turns the distance into a position and
 * rotation inside the right piece. Three trains share one cycle, each shifted by a third of it on
 * the drift-corrected TrainClock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Shows only the front toast of craftToasts; a toast's clock starts on the first frame it
        /// is drawn, so queued toasts wait their turn and each plays its sound once when it
        /// appears.
        /// </summary>
        void DrawCraftToasts()
        {
            if (craftToasts.Count == 0) return;
            float tt = Time.unscaledTime;
            var item = craftToasts[0];
            // A negative t0 marks a toast not yet shown; the start time is written back into the
            // list because the element is a copy.
            if (item.t0 < 0f) { item.t0 = tt; craftToasts[0] = item; Sfx.Play(Snd.TreeConfirm, 0.55f, 1.05f); }
            float kk = tt - item.t0;
            // Removal runs on every GUI event, not only Repaint, so the queue moves on even while
            // nothing is painted; after 2.7 s the next toast starts on a later call.
            if (kk > 2.7f) { craftToasts.RemoveAt(0); return; }
            // Timing and removal happen above this check; only drawing is limited to Repaint.
            if (Event.current.type != EventType.Repaint) return;
            // Fades in over 0.25 s, holds, then fades out from 2.25 s to 2.7 s; for example at kk
            // = 2.5 the alpha is 1 − 0.25/0.45 ≈ 0.44.
            float alpha = kk < 0.25f ? kk / 0.25f : kk > 2.25f ? Mathf.Clamp01(1f - (kk - 2.25f) / 0.45f) : 1f;
            // The card starts 10 px lower and eases up to its rest position over the first 0.3 s.
            float slide = (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(kk / 0.3f))) * 10f;
            float ww = SideBuildR, hh = 40f;
            float cx = Gui.W / 2f, baseY = 132f + slide;
            Rect card = new Rect(cx - ww / 2f, baseY, ww, hh);
            Gui.RoundRect(card, new Color(0.03f, 0.035f, 0.07f, 0.62f * alpha), hh / 2f);
            Gui.RoundFrame(card, new Color(CraftOrange.r, CraftOrange.g, CraftOrange.b, 0.55f * alpha), 1f, hh / 2f);
            Rect badge = new Rect(card.x + 5f, card.y + 5f, 30f, 30f);
            // The badge swells and shrinks by up to 6 %, with the swing fading linearly to nothing
            // by 1.2 s.
            float pulse = 1f + 0.06f * Mathf.Sin(kk * 6f) * (1f - Mathf.Clamp01(kk / 1.2f));
            Rect bb = new Rect(badge.center.x - 15f * pulse, badge.center.y - 15f * pulse, 30f * pulse, 30f * pulse);
            Gui.RoundRect(bb, new Color(CraftOrange.r, CraftOrange.g, CraftOrange.b, 0.95f * alpha), bb.width / 2f);
            Gui.RoundRect(new Rect(bb.x + 3f, bb.y + 2f, bb.width - 6f, bb.height * 0.42f),
                new Color(1f, 1f, 1f, 0.2f * alpha), bb.width / 3f);
            // The arrow texture is made once on first use and reused for every later toast.
            if (upArrowTex == null)
                upArrowTex = ItemIcons.DrawPattern(UpArrowPat, Color.white, Color.white, Color.white, Color.white);
            Color prevC = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(new Rect(badge.x + 5f, badge.y + 4f, 20f, 20f), upArrowTex, ScaleMode.ScaleToFit);
            // Restores the previous GUI tint so later GUI drawing is not faded by this toast's
            // alpha.
            GUI.color = prevC;
            Gui.Text(new Rect(badge.xMax + 8f, card.y + 2f, ww - 50f, 20f), item.name, 15,
                new Color(1f, 1f, 1f, alpha));
            Gui.Text(new Rect(badge.xMax + 8f, card.y + 19f, ww - 50f, 18f), "Nv " + item.level, 13,
                new Color(CraftOrange.r, CraftOrange.g, CraftOrange.b, alpha));
        }

        // O Trem Mágico: linha única pelo mundo, ida e volta entre as estações; três trens escalonados no mesmo ciclo.
        static float TrStep => 3f;
        /// <summary>
        /// Only indices 1 to 3 count as walkable; 0 and 4 are the walls.
        /// </summary>
        static bool CarWalkable(int c) => c > 0 && c < 4;          // corredor interno (sem as paredes)
        /// <summary>
        /// Seconds of UTC wall time since a fixed instant, so every machine with a correct clock
        /// computes the same train phase.
        /// </summary>
        static double TrainNow => (DateTime.UtcNow - new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        // relógio dos trens: base ancorada no relógio monótono do Unity, corrigida aos poucos;
        // ressincroniza se o relógio real pular mais de 1,5 s
        double TrainClock()
        {
            double mono = Time.unscaledTimeAsDouble;
            // e is the offset between wall time and Unity's monotonic clock; the returned time is
            // that offset plus the monotonic time.
            double e = TrainNow - mono;
            // On the first call, or when the offset jumps by more than 1.5 s (a clock change or
            // long stall), the base snaps to the new offset.
            if (!trainClockSet || Math.Abs(e - trainClockBase) > 1.5) { trainClockBase = e; trainClockSet = true; }
            else trainClockBase += (e - trainClockBase) * 0.002;
            return trainClockBase + mono;
        }

        // monta a linha: plataformas das estações, trechos no céu entre elas, estações, portais e horários
        void BuildTrain()
        {
            // Clears all earlier line state first, so rebuilding for a new world leaves no stale
            // stations, legs or trains behind.
            trainStations.Clear(); trainLegs.Clear(); trainPortals.Clear();
            trains = null; trP = null; onTrain = false; aboardTrain = -1;
            // The line exists only in realm 0; elsewhere everything stays empty and trains stays
            // null.
            if (gen == null || gen.realm != 0) return;
            Vector2[] piv; int[] np; Vector2[] sp, sd; string[] names;
            WorldGen.TrainLine(out piv, out np, out sp, out sd, out names);
            // At least two stations are needed to make a leg.
            if (piv == null || sp == null || sp.Length < 2) return;
            int S = sp.Length;
            float raid = 160f;       // metade do trilho em cada estação (320 no total)
            // Number of TrStep intervals along one platform: 320 / 3 = 106.67, which rounds to
            // 107, so each platform holds 108 points.
            int half = Mathf.RoundToInt(raid * 2f / TrStep);
            // plataformas de cada parada
            float[] deckH = new float[S];
            for (int s = 0; s < S; s++)
            {
                // perp is the platform direction turned 90°; the sampling offsets from −12 to +3
                // along it cover the strip beside the track.
                Vector2 perp = new Vector2(sd[s].y, -sd[s].x);
                float hm = float.MinValue;
                for (float a = -raid; a <= raid; a += 6f)
                    for (float b = -12f; b <= 3f; b += 3f)
                    {
                        Vector2 pp = sp[s] + sd[s] * a + perp * b;
                        hm = Mathf.Max(hm, gen.Ground(pp.x, pp.y));
                    }
                // The deck sits 0.25 above the highest ground sampled every 6 units along the
                // platform, and never below height 2.
                deckH[s] = Mathf.Max(hm, 2f) + 0.25f;      // acima do terreno mais alto sob a plataforma
            }
            // pontos ao longo da linha
            var P = new List<Vector3>(); var pm = new List<int>(); var isSky = new List<bool>();
            var stStart = new float[S];
            int pid = 0;
            for (int s = 0; s < S; s++)
            {
                Vector2 start = sp[s] - sd[s] * raid;
                int first = P.Count;
                for (int i = 0; i <= half; i++)
                {
                    Vector2 g = start + sd[s] * (i * TrStep);
                    P.Add(new Vector3(g.x, deckH[s], g.y)); pm.Add(pid); isSky.Add(false);
                }
                // Track distance of the platform's middle point: with 108 points the middle is
                // first + 53, times TrStep; all stops and legs are measured from here.
                stStart[s] = (first + half / 2) * TrStep;
                pid++;
                if (s == S - 1) break;
                // meio da perna: segue a linha, misturando os desvios até as pontas das plataformas
                int a0 = np[s] + Mathf.CeilToInt(raid / TrStep) + 1;
                int a1 = np[s + 1] - Mathf.CeilToInt(raid / TrStep) - 1;
                // If trimming leaves 11 points or fewer between the stations, the full untrimmed
                // span is used.
                if (a1 <= a0 + 10) { a0 = np[s]; a1 = np[s + 1]; }
                int cnt = a1 - a0 + 1;
                Vector2[] mid = new Vector2[cnt];
                Vector2 e0 = sp[s] + sd[s] * raid, e1 = sp[s + 1] - sd[s + 1] * raid;
                Vector2 d0 = e0 - piv[a0], d1 = e1 - piv[a1];
                for (int i = 0; i < cnt; i++)          // mistura dos desvios nas pontas da perna
                {
                    // k0 is 1 at the first point and eases to 0 by point 70, so the offset d0 that
                    // joins the leg to the previous platform end fades out along the leg; k1 does
                    // the same from the far end toward the next platform.
                    float k0 = 1f - Mathf.SmoothStep(0f, 1f, i / 70f);
                    float k1 = 1f - Mathf.SmoothStep(0f, 1f, (cnt - 1 - i) / 70f);
                    mid[i] = piv[a0 + i] + d0 * k0 + d1 * k1;
                }
                // altura no céu: bem acima do terreno ao redor, depois suavizada
                float[] grd = new float[cnt];
                for (int i = 0; i < cnt; i++) grd[i] = gen.Ground(mid[i].x, mid[i].y);
                float[] railY = new float[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    float mg = grd[i];
                    // Takes the highest ground within 40 points on each side (every fourth point,
                    // clamped at the ends) so the rail clears nearby hills, not only the ground
                    // directly below.
                    for (int k = -40; k <= 40; k += 4) mg = Mathf.Max(mg, grd[Mathf.Clamp(i + k, 0, cnt - 1)]);
                    // Rail height is 85 above that local maximum, with 150 as the lowest allowed.
                    railY[i] = Mathf.Max(mg + 85f, 150f);
                }
                // Each pass averages 81 neighbours, with indices clamped so the end values repeat;
                // three passes give a smooth profile.
                for (int it = 0; it < 3; it++)         // média móvel de 81 pontos, três passadas
                {
                    float[] sm = new float[cnt];
                    for (int i = 0; i < cnt; i++)
                    {
                        float a = 0f;
                        for (int k = -40; k <= 40; k++) a += railY[Mathf.Clamp(i + k, 0, cnt - 1)];
                        sm[i] = a / 81f;
                    }
                    railY = sm;
                }
                // Smoothing can lower the peaks, so the height is raised again to at least 50
                // above the ground directly below.
                for (int i = 0; i < cnt; i++) { P.Add(new Vector3(mid[i].x, Mathf.Max(railY[i], grd[i] + 50f), mid[i].y)); pm.Add(pid); isSky.Add(true); }
                pid++;
            }
            trP = P.ToArray(); trPiece = pm.ToArray(); trSkyAt = isSky.ToArray();
            trLen = (trP.Length - 1) * TrStep;
            trPieceA = new int[pid]; trPieceB = new int[pid];
            // Walking backward leaves the first index of each piece in trPieceA; the forward walk
            // below leaves the last index in trPieceB. Even piece ids are platforms and odd ids
            // are sky legs.
            for (int i = trP.Length - 1; i >= 0; i--) trPieceA[trPiece[i]] = i;
            for (int i = 0; i < trP.Length; i++) trPieceB[trPiece[i]] = i;
            // estações
            trainRoot = new GameObject("TremMagico").transform; trainRoot.SetParent(root, false);
            for (int s = 0; s < S; s++)
            {
                var st = new TrainStation { name = names[s], s = stStart[s] };
                BuildStation(st, new Vector3(sp[s].x, deckH[s], sp[s].y), new Vector3(sd[s].x, 0f, sd[s].y));
                trainStations.Add(st);
            }
            // Needs trPieceA, trPieceB, trSkyAt and trainRoot, all set above.
            BuildSkyRingsAndPortals();
            // horários: ciclo = tempo de viagem + paradas; cada trem entra com 1/3 do ciclo de atraso
            // viagem de uma perna com as rampas do TrainAt (acelera a 1,3 até TrSpeed e freia igual)
            double LegDur(float dist) => dist < TrSpeed * TrSpeed / 1.3f ? 2.0 * Math.Sqrt(dist / 1.3f) : dist / TrSpeed + TrSpeed / 1.3f;
            double t0 = 0;
            // Outbound pass: a 35 s stop at every station, including the last, with a travel leg
            // after each one except the last.
            for (int s = 0; s < S; s++)
            {
                trainLegs.Add(new TrainLeg { station = s, s0 = stStart[s] + TrStep * 0.25f, s1 = stStart[s] + 78f, t0 = t0, dur = 35.0 });
                t0 += 35.0;
                if (s < S - 1) { trainLegs.Add(new TrainLeg { station = -1, s0 = stStart[s] + TrStep * 0.25f, s1 = stStart[s + 1], t0 = t0, dur = LegDur(stStart[s + 1] - (stStart[s] + TrStep * 0.25f)) }); t0 += trainLegs[trainLegs.Count - 1].dur; }
            }
            // Return pass: travel back one station at a time, stopping at every intermediate
            // station; the stop at station 0 is the first leg of the cycle, reached again when the
            // time wraps. With three stations the order is stop 0, 0→1, stop 1, 1→2, stop 2, 2→1,
            // stop 1, 1→0.
            for (int s = S - 1; s > 0; s--)
            {
                trainLegs.Add(new TrainLeg { station = -1, s0 = stStart[s] + TrStep * 0.25f, s1 = stStart[s - 1] + TrStep * 0.25f, t0 = t0, dur = LegDur(stStart[s] - stStart[s - 1]) }); t0 += trainLegs[trainLegs.Count - 1].dur;
                if (s - 1 > 0) { trainLegs.Add(new TrainLeg { station = s - 1, s0 = stStart[s - 1] + TrStep * 0.25f, s1 = stStart[s - 1] + 78f, t0 = t0, dur = 35.0 }); t0 += 35.0; }
            }
            // Total cycle length; TrainAt wraps times into it.
            trainCycle = t0;
            trains = new TrainSet[3];
            // Three trains are built; the seat action below shifts train k by k thirds of the
            // cycle.
            for (int k = 0; k < 3; k++) trains[k] = BuildTrainSet(k);
            trainSeatInter = new Interactable { pos = new Vector3(0f, -9999f, 0f), radius = 1.6f, prompt = "Sentar no banco do trem", available = () => aboardTrain >= 0 && !onTrain,
                use = () => { TrainAt(TrainClock() + aboardTrain * (trainCycle / 3.0), out float ts, out _, out _, out _);
                    TrackPose(ts, out Vector3 pp, out Quaternion rr, out int _); StartPassenger(aboardTrain, pp + rr * Vector3.up * 0.12f); } };
            interactables.Add(trainSeatInter);
            signsBuilt = false;          // reconstruir os sinais de desvio sob a nova geometria
        }
        // trem na fase t: posição s em unidades de via + estação parada/próxima (restam stopLeft s de parada)
        void TrainAt(double t, out float s, out int stopped, out float stopLeft, out int next)
        {
            // The modulo keeps the sign of t, so negative times are shifted back into the range
            // [0, trainCycle).
            double ct = t % trainCycle; if (ct < 0) ct += trainCycle;
            s = 0f; stopped = -1; stopLeft = 0f; next = -1;
            for (int i = 0; i < trainLegs.Count; i++)
            {
                var L = trainLegs[i];
                // Finds the first leg that has not ended yet; the last leg accepts any leftover
                // time so a result is always returned once the loop reaches it.
                if (ct >= L.t0 + L.dur && i < trainLegs.Count - 1) continue;
                float lt = (float)(ct - L.t0);
                // While stopped, the train sits at the leg start; next is two legs ahead because
                // the leg in between is the travel leg.
                if (L.station >= 0) { s = L.s0; stopped = L.station; stopLeft = (float)L.dur - lt; next = trainLegs[(i + 2) % trainLegs.Count].station; return; }
                float dist = Mathf.Abs(L.s1 - L.s0), srt = Mathf.Sign(L.s1 - L.s0);
                const float acc = 1.3f, cruise = TrSpeed, ta = cruise / acc;
                float dur = (float)L.dur;
                // Distance covered after lt seconds. On a short leg it accelerates for half the
                // time and brakes for the rest; on a long leg it ramps up for ta = cruise/acc
                // seconds, cruises, then ramps down. The braking branch measures back from the end
                // so the train arrives at dist exactly.
                float d = dist < cruise * ta ? (lt < dur * 0.5f ? 0.5f * acc * lt * lt : dist - 0.5f * acc * (dur - lt) * (dur - lt))
                    : lt < ta ? 0.5f * acc * lt * lt : lt < dur - ta ? 0.5f * acc * ta * ta + cruise * (lt - ta)
                    : dist - 0.5f * acc * (dur - lt) * (dur - lt);
                // The clamp keeps float error from overshooting the leg, and the sign handles
                // return legs, where s decreases.
                s = L.s0 + srt * Mathf.Clamp(d, 0f, dist);
                // A travel leg is followed by a stop leg, so next is the station the train is
                // heading to.
                next = trainLegs[(i + 1) % trainLegs.Count].station;
                return;
            }
        }
        Vector3 TrPosIn(int pc, float s)
        {
            // Clamping to the piece's own index range keeps a look-ahead or look-behind distance
            // from sliding into the next piece; the −0.001 keeps the floor below the last index so
            // k + 1 stays inside the piece.
            float fv = Mathf.Clamp(s / TrStep, (float)trPieceA[pc], trPieceB[pc] - 0.001f);
            int k = Mathf.FloorToInt(fv);
            if (k >= trP.Length - 1) return trP[trP.Length - 1];
            return Vector3.Lerp(trP[k], trP[k + 1], fv - k);
        }
        void TrackPose(float s, out Vector3 pos, out Quaternion rot, out int pc)
        {
            float f = Mathf.Clamp(s / TrStep, 0f, trP.Length - 1.001f);
            int k = Mathf.FloorToInt(f);
            pc = trPiece[k];                                         // nas transições fica no trecho da perna que está sendo percorrida
            // Where two pieces meet, the pose switches to the next piece only after the halfway
            // point between the two samples.
            if (trPiece[k + 1] != pc && f - k >= 0.5f) pc = trPiece[k + 1];
            pos = TrPosIn(pc, s);
            // Heading comes from the points 9 units behind and ahead, which smooths small kinks in
            // the sampled line.
            Vector3 fwd = TrPosIn(pc, s + 9f) - TrPosIn(pc, s - 9f);
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward; fwd.Normalize();
            float roll = 0f;
            // Only sky legs bank and bob; platforms stay level.
            if (trSkyAt[trPieceA[pc]])                               // curva com leve inclinação e onda
            {
                Vector3 a1 = TrPosIn(pc, s) - TrPosIn(pc, s - 24f), b1 = TrPosIn(pc, s + 24f) - TrPosIn(pc, s);
                // Bank angle is 0.9 × the signed change in horizontal heading over 24 units on
                // each side, limited to ±8°.
                roll = Mathf.Clamp(Vector2.SignedAngle(new Vector2(a1.x, a1.z), new Vector2(b1.x, b1.z)) * 0.9f, -8f, 8f);
                pos.y += Mathf.Sin(s * 0.013f) * 0.35f;
            }
            rot = Quaternion.LookRotation(fwd, Vector3.up) * Quaternion.Euler(0f, 0f, roll);
        }

        // --- estruturas ---
        static Color Cc(string h) { var c = VoxelFactory.Hex(h); c.a = 1f; return c; }
        /// <summary>
        /// Emits an oriented box centred at c with half-sizes hx, hy, hz along axes r, u and f; the
        /// top and four sides are always made, and the bottom only on request.
        /// </summary>
        static void OBox(WorldGen.MB m, Vector3 c, Vector3 r, Vector3 u, Vector3 f,
            float hx, float hy, float hz, Color col, bool glow, bool bottom = false)
        {
            Vector3 P(float x, float y, float z) => c + r * (x * hx) + u * (y * hy) + f * (z * hz);
            // Side faces are darkened to 82 % and front/back to 92 %; alpha is reset to 1 after
            // each multiply because multiplying a Color also scales its alpha.
            col.a = 1f; Color cs = col * 0.82f; cs.a = 1f; Color cf = col * 0.92f; cf.a = 1f;
            m.Quad(P(-1, 1, -1), P(-1, 1, 1), P(1, 1, 1), P(1, 1, -1), u, col, glow);
            m.Quad(P(1, -1, -1), P(1, 1, -1), P(1, 1, 1), P(1, -1, 1), r, cs, glow);
            m.Quad(P(-1, -1, 1), P(-1, 1, 1), P(-1, 1, -1), P(-1, -1, -1), -r, cs, glow);
            m.Quad(P(1, -1, 1), P(1, 1, 1), P(-1, 1, 1), P(-1, -1, 1), f, cf, glow);
            m.Quad(P(-1, -1, -1), P(-1, 1, -1), P(1, 1, -1), P(1, -1, -1), -f, cf, glow);
            if (bottom)
            {
                Color cb = col * 0.6f; cb.a = 1f;
                m.Quad(P(-1, -1, -1), P(1, -1, -1), P(1, -1, 1), P(-1, -1, 1), -u, cb, glow);
            }
        }
        // anel de segmentos em caixa, alternando duas cores
        static void ORing(WorldGen.MB m, Vector3 c, Vector3 fwd, float rad, float thick, float depth,
            int nseg, Color a, Color b, bool glowA, bool glowB)
        {
            Vector3 ax2 = Vector3.up;
            Vector3 re = Vector3.Cross(ax2, fwd).normalized, up = Vector3.Cross(fwd, re);
            // Half-width of each segment: the arc per segment is 2πr/n, so πr/n is half of it, and
            // the 1.12 factor makes neighbours overlap. For r = 13 and 36 segments this gives
            // 1.27, or 2.54 wide against 2.27 of arc.
            float segW = Mathf.PI * rad / nseg * 1.12f;
            for (int i = 0; i < nseg; i++)
            {
                float th = i * Mathf.PI * 2f / nseg;
                // rad2 is the outward direction for segment i in the plane at right angles to fwd;
                // the box is oriented so its width follows the ring.
                Vector3 rad2 = re * Mathf.Cos(th) + up * Mathf.Sin(th);
                Vector3 tg = Vector3.Cross(rad2, fwd);
                bool al = ((i & 1) == 0);
                OBox(m, c + rad2 * rad, tg, rad2, fwd, segW, thick * 0.5f, depth * 0.5f, al ? a : b, al ? glowA : glowB);
            }
        }

        void BuildSkyRingsAndPortals()
        {
            Color gr = Cc("e2b65a"), cy = Cc("7fe6ff"), vi = Cc("b48aff"), wh = Cc("f4f1ea"), glowC = Cc("");
            float y0 = 3.5200002f;                                   // topo da viga da via
            int n = trPieceA.Length;
            for (int pcc = 0; pcc < n; pcc++)
            {
                int a0 = trPieceA[pcc], b0 = trPieceB[pcc];
                // Rings and sky portals belong only to sky legs.
                if (!trSkyAt[a0]) continue;
                // anéis cenográficos no céu, virando conforme a curva (agrupados de 10 em 10 por objeto)
                var mBig = new WorldGen.MB();
                int cnt = 0;
                // One ring every 80 points (240 units), starting 45 points inside each end of the
                // leg.
                for (int i = a0 + 45; i < b0 - 45; i += 80)
                {
                    Vector3 ct = trP[i] + Vector3.up * y0;
                    Vector3 fwd = (trP[Mathf.Min(b0, i + 3)] - trP[Mathf.Max(a0, i - 3)]).normalized;
                    ORing(mBig, ct, fwd, 13f, 0.9f, 0.7f, 36, gr, cy, false, true);   // armação dourada + luz ciano
                    ORing(mBig, ct, fwd, 12.2f, 0.3f, 0.3f, 36, glowC, glowC, true, true);    // anel luminoso no interior
                    // Every 10 rings the batch becomes its own object and a new mesh is started.
                    if (++cnt % 10 == 0)
                    {
                        WorldGen.MakeObject(trainRoot, "Aneis_" + pcc + "_" + cnt, mBig, new WorldGen.MB(), gen.LitMat, gen.GlowMat);
                        mBig = new WorldGen.MB();
                    }
                }
                // Flushes the rings left over after the last full batch of 10.
                if (mBig.v.Count > 0)
                    WorldGen.MakeObject(trainRoot, "Aneis_" + pcc, mBig, new WorldGen.MB(), gen.LitMat, gen.GlowMat);
                // portais do céu nas duas pontas do trecho
                BuildPortal(trP[a0], (trP[a0 + 3] - trP[a0]).normalized, true);
                BuildPortal(trP[b0], (trP[b0] - trP[b0 - 3]).normalized, true);
                // Pieces alternate platform and sky, so these checks attach station portals to the
                // platform ends on either side of this leg; interior platforms get one at each end
                // and the end platforms only on their track side.
                if (pcc > 0)         // portal de estação no fim da plataforma anterior
                {
                    int b1 = trPieceB[pcc - 1];
                    BuildPortal(trP[b1], (trP[b1] - trP[b1 - 3]).normalized, false);
                }
                if (pcc + 1 < n)     // portal de estação no começo da plataforma seguinte
                {
                    int a2 = trPieceA[pcc + 1];
                    BuildPortal(trP[a2], (trP[a2 + 3] - trP[a2]).normalized, false);
                }
            }
        }
        // portal: aros concêntricos, efeito no centro e uma luz (criada apagada)
        void BuildPortal(Vector3 p, Vector3 fwd, bool sky)
        {
            // The direction is flattened to the horizontal so portals stand upright even on
            // climbing track.
            fwd.y = 0f; fwd.Normalize();
            Color gr = Cc("e2b65a"), glowC = Cc(""), wh = Cc("ece8de"), cy = Cc("8af0ff"), vi = Cc("b48aff");
            float y0 = 3.5200002f;
            // Sky portals are larger (radius 30, 96 segments) than station portals (radius 13, 64
            // segments).
            float R = sky ? 30f : 13f;
            Vector3 ctr = p + Vector3.up * y0;
            var m = new WorldGen.MB();
            int nseg = sky ? 96 : 64;
            float ringT = sky ? 2.2f : 1.3f;
            ORing(m, ctr, fwd, R, ringT, ringT, nseg, glowC, wh, false, false);      // aro principal
            ORing(m, ctr, fwd, R - ringT * 0.5f - 0.18f, 0.32f, ringT * 0.9f, nseg, cy, cy, true, true);
            ORing(m, ctr, fwd, R + ringT * 0.5f + 0.15f, 0.28f, ringT * 1.05f, nseg, gr, gr, false, false);
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            if (sky) // aro externo + 4 nós luminosos em X
            {
                ORing(m, ctr, fwd, R + 6f, 0.35f, 0.35f, nseg, cy, vi, true, true);
                for (int j = 0; j < 4; j++)
                {
                    // Four nodes at 45°, 135°, 225° and 315° around the ring, on the outer ring at
                    // R + 6.
                    float th = j * Mathf.PI * 0.5f + Mathf.PI * 0.25f;
                    Vector3 rd = right * Mathf.Cos(th) + Vector3.up * Mathf.Sin(th);
                    var node = ctr + rd * (R + 6f);
                    Vector3 tg = Vector3.Cross(rd, fwd);
                    OBox(m, node, tg, rd, fwd, 0.9f, 3.2f, 0.9f, Cc(""), true);          // nó luminoso
                    OBox(m, node - rd * 3.6f, tg, rd, fwd, 0.5f, 0.5f, 0.5f, gr, false); // cubo dourado voltado ao centro
                }
            }
            else    // portal de estação: balizadores dourados nos dois lados do vão
            {
                // One marker on each side, at distance R to the left and right of the track,
                // placed on the ground rather than at track height.
                for (int s2 = -1; s2 <= 1; s2 += 2)
                {
                    Vector3 lp = p + right * (s2 * R);
                    float gy = gen.Ground(lp.x, lp.z);
                    OBox(m, new Vector3(lp.x, gy + 0.2f, lp.z), right, Vector3.up, fwd, 2.4f, 1f, 2.4f, wh, false);
                    OBox(m, new Vector3(lp.x, gy + 1.25f, lp.z), right, Vector3.up, fwd, 2.5f, 0.06f, 2.5f, gr, false);
                    OBox(m, new Vector3(lp.x, gy + 1.33f, lp.z), right, Vector3.up, fwd, 2.2f, 0.03f, 2.2f, cy, true);
                }
            }
            WorldGen.MakeObject(trainRoot, sky ? "PortalCeu" : "PortalEstacao", m, new WorldGen.MB(), gen.LitMat, gen.GlowMat);
            // efeito do portal no centro do aro
            var fxGo = new GameObject("PortalFx"); fxGo.transform.SetParent(trainRoot, false);
            fxGo.transform.SetPositionAndRotation(ctr, Quaternion.LookRotation(fwd, Vector3.up));
            var pfx = fxGo.AddComponent<RaidPortalFx>();
            pfx.activeDist = sky ? 2500f : 900f;
            // The effect is scaled from the ring's inner diameter, R − ringT/2 doubled.
            pfx.Build(C("63e6ff"), (R - ringT * 0.5f) * 2f / 7.4f / 1.08f, C(""), false);
            var lgo = new GameObject("LuzPortal"); lgo.transform.SetParent(trainRoot, false);
            lgo.transform.position = ctr - fwd * 2f;
            var lt = lgo.AddComponent<Light>(); lt.type = LightType.Point; lt.color = C("8fe6ff");
            // The light starts disabled and is kept with its centre in trainPortals.
            lt.range = R * 2.6f; lt.intensity = sky ? 2.4f : 2f; lt.shadows = LightShadows.None; lgo.SetActive(false);
            trainPortals.Add(new TrainPortal { light = lt, pos = ctr });
        }
        // estação: plataforma elevada ao lado da via, com escadas, postes, telhado em degraus, bancos e torre luminosa
        void BuildStation(TrainStation st, Vector3 pc, Vector3 fw)
        {
            Vector3 c = pc, fwd = fw, rt = Vector3.Cross(Vector3.up, fwd), up = Vector3.up;
            // stFrame holds this station's centre and axes, with its right axis pointing to −rt; S
            // and BN use it, so it must be set before they are called.
            stFrame = new StationBuilder { c = c, r = -rt, fw = fwd, u = up, owner = this, station = st };   // referencial de S e BN
            float dk = c.y + 0.2f + 1.36f;                           // y do piso da plataforma
            var m = new WorldGen.MB(); var col = new WorldGen.MB();
            Color wh = Cc("f4f1ea"), glow = Cc(""), gr = Cc("e2b65a"), cy = Cc("8af0ff"), metal = Cc("8f9cae"),
                  stone = Cc(""), roof = Cc(""), lampW = Cc("");
            const float RW = 3.08f, HW = 9f, PX = RW + HW * 0.5f, DK = RW + HW;
            // faceY is the lowest ground across the platform footprint (three rows, ±66 units
            // lengthwise), used to sink the base.
            float faceY = float.MaxValue; int fx = 11;
            for (int a2 = -fx; a2 <= fx; a2++) for (int b2 = 0; b2 <= 2; b2++)
            { var pp = S(RW + b2 * HW * 0.5f, 0f, a2 * 6f); faceY = Mathf.Min(faceY, gen.Ground(pp.x, pp.z)); }
            // The base extends 2 below the lowest ground point so no gap shows under the platform
            // on slopes.
            float baseY = faceY - 2f;
            // base da plataforma descendo até abaixo do terreno
            BN(m, col, PX, baseY, dk, 0f, 68f, HW * 0.5f, wh, false, true, false);
            for (int k = -34; k < 34; k++) BN(m, col, PX, dk, dk + 0.03f, k * 2f + 1f, 1f, HW * 0.5f - 0.1f,
                (k & 1) == 0 ? stone : glow, false, false, false);                     // piso listrado
            BN(m, col, RW + 0.15f, dk, dk + 0.05f, 0f, 68f, 0.15f, gr, false, false, false);   // soleira na ponta da via
            BN(m, col, RW + 0.4f, dk + 0.05f, dk + 0.07f, 0f, 68f, 0.06f, cy, true, false, false);
            // escadas da frente: três lances descendo em degraus de 25 cm até o terreno
            foreach (float sz in new[] { -46f, 0f, 46f })
            {
                // Each step drops 0.25 and moves 0.45 outward; a flight ends once a step top is
                // within 0.3 of the ground below it, with at most 200 steps, a 50 unit drop.
                for (int i = 0; i < 200; i++)
                {
                    float yt = dk - (i + 1) * 0.25f, xs = DK + i * 0.45f + 0.225f;
                    float gG = float.MaxValue;
                    for (int k = -1; k <= 1; k++) { var pp = S(xs, 0f, sz + k * 4.5f); gG = Mathf.Min(gG, gen.Ground(pp.x, pp.z)); }
                    BN(m, col, xs, Mathf.Min(gG, yt) - 2f, yt, sz, 5f, 0.25f, (i & 1) == 0 ? wh : glow, false, true, false);
                    // The last step is still emitted before stopping, so the flight always reaches
                    // the ground.
                    if (yt <= gG + 0.3f) break;
                }
            }
            // postes dourados ao longo das duas bordas da plataforma
            for (int k = -6; k <= 6; k++)
                foreach (float fxs in new[] { RW + 1.2f, DK - 1.2f })
                {
                    BN(m, col, fxs, dk, dk + 5.4f, k * 10f, 0.16f, 0.16f, gr, false, true, false);    // haste
                    BN(m, col, fxs, dk + 5f, dk + 5.2f, k * 10f, 0.32f, 0.32f, gr, false, false, false);   // topo saliente
                }
            // telhado em degraus sobre a plataforma
            for (int lvl = 0; lvl < 4; lvl++) for (int k = -32; k < 32; k++)
                BN(m, col, PX, dk + 5.4f + lvl * 0.4f, dk + 5.8f + lvl * 0.4f, k * 2f + 1f, 1f, HW * 0.5f + 0.6f - lvl * 1.2f,
                    (k + lvl) % 3 == 0 ? Color.Lerp(metal, Color.white, 0.1f) : metal, false, false, lvl == 0);
            // cumeeira dourada
            BN(m, col, PX, dk + 7f, dk + 7.2f, 0f, 64f, 0.2f, gr, false, false, false);
            for (int k = -6; k <= 5; k++)
                BN(m, col, PX, dk + 4.6f, dk + 5f, k * 10f + 5f, 0.25f, 0.25f, Cc(""), true, false, false); // luminárias sob o telhado
            // bancos junto à borda de fora
            for (int k = -5; k <= 5; k++)
            {
                // Position 0 is skipped so no bench is placed on the central tower, which stands
                // at z = 0 near the same edge.
                if (k == 0) continue;
                BN(m, col, DK - 1.6f, dk, dk + 0.45f, k * 11f, 1.2f, 0.35f, roof, false, true, false);
                BN(m, col, DK - 1.25f, dk + 0.45f, dk + 1.1f, k * 11f, 1.2f, 0.06f, roof, false, false, false);   // encosto
                BN(m, col, DK - 1.6f, dk + 0.45f, dk + 0.5f, k * 11f, 1.15f, 0.3f, lampW, false, false, false);   // assento
            }
            // torre central: pilar, mostradores luminosos e pináculo
            float tx = DK - 2f;
            BN(m, col, tx, dk, dk + 11f, 0f, 1.1f, 1.1f, wh, false, true, false);
            BN(m, col, tx, dk + 11f, dk + 11.4f, 0f, 1.4f, 1.4f, gr, false, false, false);
            BN(m, col, tx, dk + 8.4f, dk + 10.4f, 0f, 1.16f, 1f, cy, true, false, false);
            BN(m, col, tx, dk + 8.4f, dk + 10.4f, 0f, 1f, 1.16f, cy, true, false, false);
            BN(m, col, tx, dk + 9.35f, dk + 9.45f, 0f, 1.2f, 0.06f, gr, false, false, false);
            BN(m, col, tx, dk + 11.4f, dk + 13.8f, 0f, 0.38f, 0.38f, Cc(""), true, false, false);
            BN(m, col, tx, dk + 13.8f, dk + 14.6f, 0f, 0.12f, 0.12f, gr, false, false, false);
            WorldGen.MakeObject(trainRoot, "Estacao_" + st.name, m, col, gen.LitMat, gen.GlowMat, true);
            st.platform = S(PX, dk, 0f) + Vector3.up * 0.05f;
            // Using the station moves the player to the platform centre, 0.6 above the deck.
            st.inter = new Interactable { pos = st.platform, radius = 22f, prompt = "Locomotiva Celestial",
                use = () => { travel = 2f; LocalSpawn = st.platform + Vector3.up * 0.6f; pendingSpawn = LocalSpawn; PlacePlayer(); } };
            interactables.Add(st.inter);
        }
        /// <summary>
        /// Sorts each axis so the corners can be passed in any order and min is never above max.
        /// </summary>
        static void TB(List<WorldGen.Box> l, float x0, float y0, float z0, float x1, float y1, float z1, Color c, bool glow = false, bool collide = false)   // caixa com min<=max em todos os eixos
        { c.a = 1f; l.Add(new WorldGen.Box { min = new Vector3(Mathf.Min(x0, x1), Mathf.Min(y0, y1), Mathf.Min(z0, z1)),
            max = new Vector3(Mathf.Max(x0, x1), Mathf.Max(y0, y1), Mathf.Max(z0, z1)), col = c, glow = glow, collide = collide }); }
        static void BoxCol(GameObject go, float x0, float y0, float z0, float x1, float y1, float z1)   // colisor em caixa
        {
            var bc = go.AddComponent<BoxCollider>();
            bc.center = new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, (z0 + z1) * 0.5f);
            // Abs lets the corners come in any order here too.
            bc.size = new Vector3(Mathf.Abs(x1 - x0), Mathf.Abs(y1 - y0), Mathf.Abs(z1 - z0));
        }
    }
}
