/*
 * Builds a kart circuit and settles the end of a race. BuildTrack resets the shared turtle state
 * (tp, tyaw, tdist and the current width, shoulder, bank and rails) and runs the circuit's
 * definition, where Str, Tn and Lp append TNode samples to tn while zones, spots and shortcuts are
 * queued in turtle distance. MakePath then closes and resamples the nodes into a KPath with
 * tangents, distances, bank and frames, and leaves pathTd as the turtle-to-path table. TD2S uses
 * that table to map the queued turtle distances onto the main path. On the network side the host
 * decides when the race is over and sends the finishing seat order, and clients apply it through
 * OnRes and EndRaceKeepOrder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        #region Circuitos

        /// <summary>
        /// Ids outside 0..6 are clamped, and asking again for the circuit already built returns at
        /// once. Otherwise the old circuit is torn down first, so every list the definition appends
        /// to starts empty.
        /// </summary>
        void BuildTrack(int id)
        {
            id = Mathf.Clamp(id, 0, 6);
            if (trackId == id && trackRoot != null) return;
            DestroyTrack();
            EnsureTrackMats();
            trackId = id;

            trackRoot = new GameObject("Pista " + TrackName(id)).transform;
            trackRoot.SetParent(root, false);
            // The same id always gives the same seed, for example id 2 gives 9101 + 346 = 9447, so
            // the random scenery choices repeat for that circuit.
            tr = new System.Random(9101 + id * 173);

            // ── traça a linha ──
            tp = Origin; tyaw = 0f; tdist = 0f;
            // These are the defaults until the definition calls W, Sh, Bank or Rails: half-width
            // 9, shoulder 3, NaN bank (meaning automatic bank from curvature) and rails 3, which
            // sets both the left bit 1 and the right bit 2.
            tHalf = 9f; tSh = 3f;
            tBank = float.NaN; tRails = 3;
            TAdd();
            // The theme must exist before MakePath, which stamps theme.kind into every sample.
            theme = MakeTheme(TrackTheme(id));
            for (int z = 0; z < zoneThemes.Length; z++) zoneThemes[z] = MakeTheme(z);

            BuildTrackDef(id);          // cada circuito tem Def próprio
            // The turtle length is kept so ApplyZones can spot zones that cover the whole lap.
            turtleLen = tdist;
            main = MakePath(tn, true);

            // Zones, dynamic makers and branches all use TD2S, so they run only after main and
            // pathTd have been set by MakePath.
            ApplyZones(main);
            foreach (System.Action mk in dynMakers) mk();
            dynMakers.Clear();
            // The dyns only exist once the makers above have run, so the road flags for them are
            // set after that.
            MarkDynSamples();

            // Branches come before the road meshes because the mesh pass also walks every branch.
            BuildBranchesNow();
            BuildSpots();
            BuildGuides();
            BuildRoadMesh(main);
            foreach (KPath b in branches) BuildRoadMesh(b);
            BuildDynVisuals();
            BuildScenery();
            FlushChunks();
            BuildMinimap();
            // The estimate is the main length divided by 27, so a 1350-unit lap gives 50.
            lapEst = main.len / 27f;
            ApplyAtmosphere();
            PoseDyns(0f, 0f);
        }

        /// <summary>
        /// Materials are static and made once: later calls return as soon as tLit is set. A missing
        /// shader falls back to a VoxelFactory material, and the additive slot reuses the glow
        /// material itself rather than a copy.
        /// </summary>
        static void EnsureTrackMats()
        {
            if (tLit != null) return;
            Shader lit = Resources.Load<Shader>("RennemexVertexLit");
            Shader glow = Resources.Load<Shader>("RennemexVertexGlow");
            Shader add = Resources.Load<Shader>("RennemexAdditive");
            tLit = lit != null ? new Material(lit) : new Material(VoxelFactory.Lit(Color.white));
            tGlow = glow != null ? new Material(glow) : new Material(VoxelFactory.Unlit(Color.white));
            tAdd = add != null ? new Material(add) : tGlow;
        }

        /// <summary>
        /// Setting trackId to -1 keeps the early return in BuildTrack from matching after a
        /// teardown, so the next BuildTrack call always rebuilds.
        /// </summary>
        void DestroyTrack()
        {
            if (trackRoot != null) Destroy(trackRoot.gameObject);
            trackRoot = null;
            main = null;
            branches.Clear();
            dyns.Clear();
            dynMakers.Clear();
            tn.Clear();
            zones.Clear();
            spotDefs.Clear();
            ramps.Clear();
            boosts.Clear();
            boxes.Clear();
            repairs.Clear();
            speedRings.Clear();
            decoSpin.Clear();
            decoBob.Clear();
            chunks.Clear();
            trackId = -1;
        }
        #endregion

        #region Partida — fim da corrida

        /// <summary>
        /// Runs once per check until raceOver is set. In battle the race ends when at most one
        /// driver is still in the battle or time reaches BattleTime. In a race it ends when every
        /// driver has finished or time reaches endAt.
        /// </summary>
        void HostUpdateRaceEnd(float t)
        {
            if (raceOver) return;
            bool done;
            if (battle)
            {
                int alive = 0;
                foreach (Driver d in drivers) if (!d.outOfBattle) alive++;
                done = alive <= 1 || t >= BattleTime;
            }
            else
            {
                bool humansDone = true, allDone = true;
                foreach (Driver d in drivers)
                {
                    if (!d.finished) allDone = false;
                    if (!d.bot && !d.finished) humansDone = false;
                }
                // todos os humanos cruzaram: os robôs têm só mais 6 s
                if (humansDone && endAt > t + 6f) endAt = t + 6f;
                done = allDone || t >= endAt;
            }
            if (!done) return;

            // Places are refreshed first so that order holds the final ranking before it is sent.
            UpdatePlaces();
            byte[] seats = new byte[orderN];
            for (int i = 0; i < orderN; i++) seats[i] = (byte)order[i].seat;
            // The message is a count byte followed by one seat byte per ranked driver, in
            // finishing order. OnRes reads it back in that same layout.
            NetSendAll(MRes, RoomService.Build(w =>
            {
                w.Write((byte)seats.Length);
                w.Write(seats);
            }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
            EndRace();
            // Minigames wait 5 s before moving on, and other modes wait ResultsWait.
            netEndAt = Time.unscaledTime + (minigame ? 5f : ResultsWait);
        }

        /// <summary>
        /// Only clients act on this. Each listed seat gets place i + 1 in the host's order. Seats
        /// with no local driver are skipped, and the rebuilt order stops at the array's capacity.
        /// </summary>
        void OnRes(ulong sender, BinaryReader r)
        {
            if (!NetClient) return;
            int count = r.ReadByte();
            byte[] seats = r.ReadBytes(count);
            for (int i = 0; i < seats.Length; i++)
            {
                Driver d = BySeat(seats[i]);
                if (d != null) d.place = i + 1;
            }
            orderN = 0;
            for (int i = 0; i < seats.Length; i++)
            {
                Driver d = BySeat(seats[i]);
                if (d != null && orderN < order.Length) order[orderN++] = d;
            }
            // raceOver is cleared so that EndRaceKeepOrder runs again with the order sent by the
            // host, even if the client had already ended locally; points from a local end are
            // taken back first so they are counted once.
            if (raceOver)
                for (int i = 0; i < Math.Min(lastGain.Length, gpPoints.Length); i++) gpPoints[i] -= lastGain[i];
            raceOver = false;
            EndRaceKeepOrder();
        }

        /// <summary>
        /// The raceOver guard makes this run once per race. lastGain is reset before scoring so it
        /// always holds just this race's points, which OnRes uses to take back a local end.
        /// </summary>
        void EndRaceKeepOrder()
        {
            if (raceOver) return;
            raceOver = true;
            resultsAt = Time.unscaledTime;
            st = St.Results;
            paused = false;
            for (int i = 0; i < lastGain.Length; i++) lastGain[i] = 0;
            if (kind == Kind.GrandPrix || kind == Kind.Race)
            {
                for (int i = 0; i < orderN; i++)
                {
                    // Seats are clamped to 0..7 to stay inside the points arrays. Positions beyond
                    // the GpPoints table score 0. For example, seat 3 finishing second adds
                    // GpPoints[1] to gpPoints[3] and records it in lastGain[3].
                    int seat = Mathf.Clamp(order[i].seat, 0, 7);
                    int pts = i < GpPoints.Length ? GpPoints[i] : 0;
                    gpPoints[seat] += pts;
                    lastGain[seat] = pts;
                }
            }
            Sfx.Play(Snd.Gong, 0.6f, 1.1f, 0f);
            if (minigame) miniEndAt = Time.unscaledTime + 5f;
        }

        /// <summary>
        /// These handlers only act on a client. Podium and session end need no payload, and OnGone
        /// reads a single seat byte.
        /// </summary>
        void OnPodium(ulong sender, BinaryReader r)
        {
            if (NetClient) EnterPodium();
        }

        void OnEnd(ulong sender, BinaryReader r)
        {
            if (NetClient) SessionOver();
        }

        void OnGone(ulong sender, BinaryReader r)
        {
            if (NetClient) RemoveSeat(r.ReadByte());
        }

        #endregion

        #region Paths

        /// <summary>
        /// TF and TR use only the yaw, so they are always horizontal, and climbs are added
        /// separately as Vector3.up.
        /// </summary>
        Vector3 TF { get { return Quaternion.Euler(0f, tyaw, 0f) * Vector3.forward; } }
        Vector3 TR { get { return Quaternion.Euler(0f, tyaw, 0f) * Vector3.right; } }
        /// <summary>Quanto caminho a tartaruga já abriu</summary>
        float Here { get { return tdist; } }

        /// <summary>
        /// Each node is a snapshot of the current settings, so a W, Sh, Rails or Bank call only
        /// affects nodes added after it.
        /// </summary>
        void TAdd(bool loop = false)
        {
            tn.Add(new TNode { p = tp, td = tdist, half = tHalf, sh = tSh, bank = tBank, rails = tRails, loop = loop });
        }

        /// <summary>Anda até um ponto somando a distância real.</summary>
        void TStep(Vector3 q, bool loop = false)
        {
            // Turtle distance is the true 3D step length, so climbing counts toward it.
            tdist += Vector3.Distance(q, tp);
            tp = q;
            TAdd(loop);
        }

        /// <summary>Reta na direção atual, com subida opcional.</summary>
        void Str(float len, float rise = 0f)
        {
            // Straights are split into steps of at most 8 units. For example, len 20 gives 3 steps
            // of about 6.67 units.
            int steps = Mathf.Max(1, Mathf.CeilToInt(len / 8f));
            Vector3 from = tp;
            Vector3 to = tp + TF * len + Vector3.up * rise;
            for (int i = 1; i <= steps; i++)
                TStep(Vector3.Lerp(from, to, (float)i / steps));
        }

        /// <summary>Curva de <paramref name="deg"/> graus com raio R, por cordas.</summary>
        void Tn(float deg, float R, float rise = 0f)
        {
            // There is one step per 10° or part of one, with at least 2 steps. Each chord is
            // 2R·sin(step/2). For example, 90° at R 30 gives 9 steps of 10° and chords of about
            // 5.23. A positive deg turns right, as Unity yaw does.
            int steps = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(deg) / 10f));
            float stepDeg = deg / steps;
            float chord = 2f * R * Mathf.Sin(Mathf.Abs(stepDeg) * 0.5f * Mathf.Deg2Rad);
            for (int i = 0; i < steps; i++)
            {
                // Turning half a step before the chord and half after makes each chord follow the
                // arc's mid-heading, so the points lie on the circle and the heading ends rotated
                // by exactly deg.
                tyaw += stepDeg * 0.5f;
                TStep(tp + TF * chord + Vector3.up * (rise / steps));
                tyaw += stepDeg * 0.5f;
            }
        }

        /// <summary>Looping vertical de raio R, deslocado de lado pra não cruzar a si mesmo.</summary>
        void Lp(float R, float side = 1f, float off = 24f)
        {
            // Lp takes 24 samples around a vertical circle in the plane of the entry heading, all
            // marked as loop. The sideways drift grows linearly to side·off, so the turtle leaves
            // at the entry height and heading but shifted sideways, 24 units by default.
            Vector3 start = tp;
            Vector3 fw = TF;
            Vector3 rt = TR;
            for (int i = 1; i <= 24; i++)
            {
                float ang = Mathf.PI * 2f * i / 24f;
                TStep(start + fw * (R * Mathf.Sin(ang)) + Vector3.up * (R * (1f - Mathf.Cos(ang))) + rt * (side * off * i / 24f), true);
            }
        }

        void W(float half) { tHalf = half; }
        void Sh(float shoulder) { tSh = shoulder; }
        /// <summary>
        /// Rails bit 1 is the left side and bit 2 the right.
        /// </summary>
        void Rails(bool l, bool r) { tRails = (byte)((l ? 1 : 0) | (r ? 2 : 0)); }
        /// <summary>
        /// A number fixes the bank's size, and MakePath gives it the curve's sign. NaN returns to
        /// automatic banking.
        /// </summary>
        void Bank(float deg) { tBank = deg; }

        /// <summary>
        /// Zones are given in turtle distance. A theme of -1 marks a flag zone, which ApplyZones
        /// ORs into the samples instead of setting their theme.
        /// </summary>
        void ZoneFl(float a, float b, ushort fl)
        {
            zones.Add(new Zone { a = a, b = b, fl = fl, theme = -1 });
        }

        void ZoneTheme(float a, float b, int th)
        {
            zones.Add(new Zone { a = a, b = b, theme = th });
        }

        /// <summary>
        /// Every placement shares the Spot record and is told apart by kind: 0 boost pad, 1 ramp, 2
        /// glide ramp, 3 items, 4 repair, 5 arch. Arch stores its height in power.
        /// </summary>
        void BoostPad(float d, float lat, float w = 4f)
        {
            spotDefs.Add(new Spot { d = d, lat = lat, w = w, kind = 0 });
        }

        void Ramp(float d, float power = 1f)
        {
            spotDefs.Add(new Spot { d = d, power = power, kind = 1 });
        }

        void GlideRamp(float d)
        {
            spotDefs.Add(new Spot { d = d, power = 0.62f, kind = 2 });
        }

        void Items(float d)
        {
            spotDefs.Add(new Spot { d = d, kind = 3 });
        }

        void Repair(float d, float lat)
        {
            spotDefs.Add(new Spot { d = d, lat = lat, kind = 4 });
        }

        void Arch(float d, float lat = 0f, float h = 3.3f)
        {
            spotDefs.Add(new Spot { d = d, lat = lat, power = h, kind = 5 });
        }

        /// <summary>
        /// Flag 8 covers the gap, with a ramp half a unit before it. Glide uses flags 24, which are
        /// 8 and 16 together, and a ramp of power 0.62.
        /// </summary>
        void Gap(float a, float b, float power = 1f)
        {
            ZoneFl(a, b, 8);
            Ramp(a - 0.5f, power);
        }

        void Glide(float a, float b)
        {
            ZoneFl(a, b, 24);
            GlideRamp(a - 0.5f);
        }

        /// <summary>
        /// Turns turtle nodes into a sampled KPath. This edits the nodes list in place, and it
        /// replaces pathTd with the new samples' turtle distances.
        /// </summary>
        KPath MakePath(List<TNode> nodes, bool closed)
        {
            int cnt = nodes.Count;
            // fecha o circuito: espalha o erro de fechamento ao longo do traçado
            if (closed && cnt > 2)
            {
                // Closing spreads the error along the lap by turtle distance. For example, with a
                // 10-unit gap and a total of 1000, a node at td 500 moves 5, the first node stays
                // put and the last lands on the first. The last node is dropped when it ends
                // within about 0.71.
                Vector3 gap = nodes[0].p - nodes[cnt - 1].p;
                float total = Mathf.Max(1f, nodes[cnt - 1].td);
                for (int i = 0; i < cnt; i++)
                {
                    TNode nd = nodes[i];
                    nd.p += gap * (nd.td / total);
                    nodes[i] = nd;
                }
                if ((nodes[cnt - 1].p - nodes[0].p).sqrMagnitude < 0.5f)
                {
                    nodes.RemoveAt(cnt - 1);
                    cnt--;
                }
            }

            var pts = new List<Vector3>();
            var tds = new List<float>();
            var halves = new List<float>();
            var shoulders = new List<float>();
            var banks = new List<float>();
            var rails = new List<byte>();
            var loops = new List<bool>();

            // A closed path gets one extra segment that wraps back to node 0, and open ends reuse
            // their end node as the missing neighbour. Samples fall about every 2 units, so a
            // 7-unit segment gives 4 samples at t 0, 0.25, 0.5 and 0.75.
            int segs = closed ? cnt : cnt - 1;
            for (int i = 0; i < segs; i++)
            {
                TNode a = nodes[i];
                TNode b = nodes[(i + 1) % cnt];
                Vector3 p0 = closed ? nodes[(i - 1 + cnt) % cnt].p : nodes[Mathf.Max(0, i - 1)].p;
                Vector3 p3 = closed ? nodes[(i + 2) % cnt].p : nodes[Mathf.Min(cnt - 1, i + 2)].p;
                float segLen = Vector3.Distance(a.p, b.p);
                int steps = Mathf.Max(1, Mathf.CeilToInt(segLen / 2f));
                // On the wrapping segment b.td is 0, so the end distance is taken as a.td plus the
                // chord to keep td rising.
                float tdEnd = closed && i == cnt - 1 ? a.td + segLen : b.td;
                for (int k = 0; k < steps; k++)
                {
                    float t = (float)k / steps;
                    pts.Add(CatmullRom(p0, a.p, b.p, p3, t));
                    tds.Add(Mathf.Lerp(a.td, tdEnd, t));
                    halves.Add(Mathf.Lerp(a.half, b.half, t));
                    shoulders.Add(Mathf.Lerp(a.sh, b.sh, t));
                    // A NaN bank at the segment start keeps the whole segment automatic. A NaN
                    // only at the end holds a's bank.
                    banks.Add(float.IsNaN(a.bank) ? float.NaN : float.IsNaN(b.bank) ? a.bank : Mathf.Lerp(a.bank, b.bank, t));
                    rails.Add(t < 0.5f ? a.rails : b.rails);
                    loops.Add(a.loop || b.loop);
                }
            }
            // The sample loop never reaches t = 1, so an open path appends its last node by hand.
            if (!closed)
            {
                TNode last = nodes[cnt - 1];
                pts.Add(last.p);
                tds.Add(last.td);
                halves.Add(last.half);
                shoulders.Add(last.sh);
                banks.Add(last.bank);
                rails.Add(last.rails);
                loops.Add(false);
            }

            KPath P = new KPath { n = pts.Count, closed = closed };
            int n = P.n;
            P.p = pts.ToArray();
            P.half = halves.ToArray();
            P.sh = shoulders.ToArray();
            P.rails = rails.ToArray();
            P.f = new Vector3[n];
            P.u = new Vector3[n];
            P.r = new Vector3[n];
            P.d = new float[n];
            P.fl = new ushort[n];
            P.th = new byte[n];
            pathTd = tds.ToArray();

            for (int i = 0; i < n; i++)
            {
                // Loop samples get flags 36, which are 32 and 4 together. Bit 32 switches the
                // frame pass below to carried up-vectors, and bit 4 is also set later for steep
                // bank.
                if (loops[i]) P.fl[i] |= 36;
                P.th[i] = (byte)theme.kind;
            }

            // tangentes
            for (int i = 0; i < n; i++)
            {
                int prev = closed ? (i - 1 + n) % n : Mathf.Max(0, i - 1);
                int next = closed ? (i + 1) % n : Mathf.Min(n - 1, i + 1);
                // Tangents come from the neighbours on both sides. A zero-length difference falls
                // back to world forward.
                Vector3 dir = P.p[next] - P.p[prev];
                P.f[i] = dir.sqrMagnitude > 1e-06f ? dir.normalized : Vector3.forward;
            }

            // distâncias
            P.d[0] = 0f;
            for (int i = 1; i < n; i++) P.d[i] = P.d[i - 1] + Vector3.Distance(P.p[i - 1], P.p[i]);
            // For a closed path the length includes the closing segment, so len exceeds the last
            // d.
            P.len = P.d[n - 1] + (closed ? Vector3.Distance(P.p[n - 1], P.p[0]) : 0f);

            // inclinação: automática pela curvatura ou a do traçado, no sentido da curva
            float[] bankRaw = new float[n];
            for (int i = 0; i < n; i++)
            {
                int prev = closed ? (i - 3 + n) % n : Mathf.Max(0, i - 3);
                int next = closed ? (i + 3) % n : Mathf.Min(n - 1, i + 3);
                Vector3 fa = Flat(P.f[prev]);
                Vector3 fb = Flat(P.f[next]);
                // Curvature is the yaw change between the flattened tangents 3 samples on either
                // side, divided by their distance. For example, 30° over 12 units gives 2.5, an
                // automatic bank of 13.75, which is clamped to ±16.
                float turn = fa.sqrMagnitude > 0.0001f && fb.sqrMagnitude > 0.0001f ? Vector3.SignedAngle(fa, fb, Vector3.up) : 0f;
                float span = Mathf.Max(1f, Vector3.Distance(P.p[prev], P.p[next]));
                float curv = turn / span;
                float auto = Mathf.Clamp(curv * 5.5f, -16f, 16f);
                // A set bank keeps its size and takes the curve's sign once |curv| exceeds 0.05.
                // On nearly straight road it is used as given. Loop samples and their neighbours
                // are forced flat.
                bankRaw[i] = float.IsNaN(banks[i]) ? auto : banks[i] * (Mathf.Abs(curv) > 0.05f ? Mathf.Sign(curv) : 1f);
                if (loops[i] || loops[prev] || loops[next]) bankRaw[i] = 0f;
            }

            // suaviza a inclinação
            float[] bank = new float[n];
            for (int i = 0; i < n; i++)
            {
                float sum = 0f;
                int taken = 0;
                // Each bank is the mean of 9 samples. At the ends of an open path the end values
                // repeat. A smoothed bank beyond 34° sets flag 4.
                for (int o = -4; o <= 4; o++)
                {
                    int idx = closed ? (i + o + n) % n : Mathf.Clamp(i + o, 0, n - 1);
                    sum += bankRaw[idx];
                    taken++;
                }
                bank[i] = sum / taken;
                if (Mathf.Abs(bank[i]) > 34f) P.fl[i] |= 4;
            }

            // referenciais: no looping o "up" é transportado; depois volta aos poucos
            Vector3 prevUp = Vector3.up;
            int blend = 0;
            for (int i = 0; i < n; i++)
            {
                Vector3 fw = P.f[i];
                // The normal up is world up made perpendicular to the tangent and rolled by the
                // bank. If the tangent is vertical, the previous up is used instead.
                Vector3 upBank = Vector3.ProjectOnPlane(Vector3.up, fw);
                upBank = upBank.sqrMagnitude > 0.0001f ? upBank.normalized : prevUp;
                upBank = Quaternion.AngleAxis(-bank[i], fw) * upBank;
                Vector3 up;
                // Inside a loop the previous up is carried forward without being pulled to world
                // up, so the road can turn over. The following 8 samples ease back, with the
                // carried weight going from 8/9 down to 1/9.
                if ((P.fl[i] & 32) != 0)
                {
                    Vector3 carry = prevUp - fw * Vector3.Dot(prevUp, fw);
                    up = carry.sqrMagnitude > 0.0001f ? carry.normalized : upBank;
                    blend = 8;
                }
                else if (blend > 0)
                {
                    Vector3 carry = prevUp - fw * Vector3.Dot(prevUp, fw);
                    carry = carry.sqrMagnitude > 0.0001f ? carry.normalized : upBank;
                    up = Vector3.Slerp(upBank, carry, blend / 9f).normalized;
                    blend--;
                }
                else
                {
                    up = upBank;
                }
                P.u[i] = up;
                prevUp = up;
                // Right and up are rebuilt from the tangent so the three axes stay orthonormal
                // after the slerp and projection.
                Vector3 right = Vector3.Cross(up, fw);
                P.r[i] = right.sqrMagnitude > 1e-06f ? right.normalized : Vector3.right;
                P.u[i] = Vector3.Cross(fw, P.r[i]).normalized;
            }
            return P;
        }

        /// <summary>
        /// Uniform Catmull-Rom gives p1 at t = 0 and p2 at t = 1, so the curve passes through every
        /// node.
        /// </summary>
        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        /// <summary>Converte distância da tartaruga em distância no caminho principal.</summary>
        float TD2S(float td)
        {
            // This assumes the main path is closed: the total adds the closing chord and td wraps
            // around it. A binary search then finds the last sample with pathTd ≤ td and
            // interpolates that sample's path distance. If there is no path yet, td is returned
            // unchanged.
            if (main == null || pathTd.Length == 0) return td;
            int n = main.n;
            float total = pathTd[n - 1] + Vector3.Distance(main.p[n - 1], main.p[0]);
            td = Mathf.Repeat(td, total);
            int lo = 0, hi = n - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) >> 1;
                if (pathTd[mid] <= td) lo = mid;
                else hi = mid - 1;
            }
            int next = (lo + 1) % n;
            float td0 = pathTd[lo];
            float td1 = next == 0 ? total : pathTd[next];
            float t = td1 > td0 ? (td - td0) / (td1 - td0) : 0f;
            float s1 = next == 0 ? main.len : main.d[next];
            return Mathf.Lerp(main.d[lo], s1, Mathf.Clamp01(t));
        }

        /// <summary>
        /// Binary search for the largest index whose d is at most s. It relies on d rising from 0,
        /// and it wraps s on closed paths and clamps it on open ones.
        /// </summary>
        int IndexAt(KPath P, float s)
        {
            if (P.closed) s = Mathf.Repeat(s, P.len);
            else s = Mathf.Clamp(s, 0f, P.len);
            int lo = 0, hi = P.n - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) >> 1;
                if (P.d[mid] <= s) lo = mid;
                else hi = mid - 1;
            }
            return lo;
        }

        /// <summary>
        /// The position is linear between samples while the frame vectors are slerped. Right is
        /// rebuilt from the blended up and forward. A missing path or one with fewer than two
        /// samples gives Origin with world axes.
        /// </summary>
        Vector3 PathPoint(KPath P, float s, out Vector3 f, out Vector3 up, out Vector3 rt)
        {
            if (P == null || P.n < 2)
            {
                f = Vector3.forward;
                up = Vector3.up;
                rt = Vector3.right;
                return Origin;
            }
            if (P.closed) s = Mathf.Repeat(s, P.len);
            else s = Mathf.Clamp(s, 0f, P.len);
            int i = IndexAt(P, s);
            int next = P.Next(i);
            float d0 = P.d[i];
            float d1 = next == 0 ? P.len : P.d[next];
            float t = d1 > d0 ? Mathf.Clamp01((s - d0) / (d1 - d0)) : 0f;
            f = Vector3.Slerp(P.f[i], P.f[next], t).normalized;
            up = Vector3.Slerp(P.u[i], P.u[next], t).normalized;
            rt = Vector3.Cross(up, f).normalized;
            return Vector3.Lerp(P.p[i], P.p[next], t);
        }

        void ApplyZones(KPath P)
        {
            foreach (Zone z in zones)
            {
                float s0 = TD2S(z.a);
                float s1 = TD2S(z.b);
                // A zone as long as the lap would map b back onto a through wrapping, so lengths
                // within 1 of turtleLen are treated as covering everything.
                bool whole = z.b - z.a >= turtleLen - 1f;
                for (int i = 0; i < P.n; i++)
                {
                    float s = P.d[i];
                    // When s0 > s1 the zone crosses the start line, and samples at or after s0 or
                    // at or before s1 count as inside.
                    bool inside = whole || (s0 <= s1 ? s >= s0 && s <= s1 : s >= s0 || s <= s1);
                    if (!inside) continue;
                    if (z.theme >= 0) P.th[i] = (byte)z.theme;
                    else P.fl[i] |= z.fl;
                }
            }
        }

        void MarkDynSamples()
        {
            foreach (KDyn dyn in dyns)
            {
                // Only dyns that cover the road mark samples, setting flag 128 where In accepts
                // the sample's distance on that dyn's own path.
                if (!dyn.coversRoad) continue;
                KPath P = dyn.path;
                for (int i = 0; i < P.n; i++)
                    if (dyn.In(P.d[i])) P.fl[i] |= 128;
            }
        }

        /// <summary>
        /// Shortcuts are only queued here. They are built in BuildBranchesNow once main exists,
        /// because they need TD2S.
        /// </summary>
        void Shortcut(float a, float b, float side, int gate, float half = 5f, bool jump = false)
        {
            branchDefs.Add(new BranchDef { a = a, b = b, side = side, gate = gate, half = half, jump = jump });
        }

        void BuildBranchesNow()
        {
            foreach (BranchDef bd in branchDefs)
            {
                float s0 = TD2S(bd.a);
                float s1 = TD2S(bd.b);
                Vector3 f0, r0, f1, r1, upTmp;
                Vector3 p0 = PathPoint(main, s0, out f0, out upTmp, out r0);
                Vector3 p1 = PathPoint(main, s1, out f1, out upTmp, out r1);
                // Both ends of the shortcut sit 0.55 of the main half-width off centre, on the
                // side given by side.
                Vector3 start = p0 + r0 * (main.half[IndexAt(main, s0)] * 0.55f * bd.side);
                Vector3 end = p1 + r1 * (main.half[IndexAt(main, s1)] * 0.55f * bd.side);

                var nodes = new List<TNode>();
                float dist = Vector3.Distance(start, end);
                // The shortcut is a cubic Bézier whose control points lie along the flattened main
                // heading, at a quarter of the span but at most 14 units. For example, a 56-unit
                // span gives 8 samples with controls 14 units in. It always has at least 4
                // samples.
                int steps = Mathf.Max(4, Mathf.CeilToInt(dist / 7f));
                Vector3 c0 = start + Flat(f0).normalized * Mathf.Min(14f, dist * 0.25f);
                Vector3 c1 = end - Flat(f1).normalized * Mathf.Min(14f, dist * 0.25f);
                float td = 0f;
                Vector3 last = start;
                for (int i = 0; i <= steps; i++)
                {
                    float t = (float)i / steps;
                    float u = 1f - t;
                    Vector3 q = u * u * u * start + 3f * u * u * t * c0 + 3f * u * t * t * c1 + t * t * t * end;
                    td += Vector3.Distance(last, q);
                    last = q;
                    nodes.Add(new TNode { p = q, td = td, half = bd.half, sh = 0.5f, bank = float.NaN, rails = 3 });
                }

                // o atalho não pode trocar a tabela de distâncias do principal
                float[] keepTd = pathTd;
                KPath br = MakePath(nodes, false);
                pathTd = keepTd;

                br.branch = true;
                br.mainD0 = s0;
                br.mainD1 = s1;
                br.splitLat = bd.side;
                br.gate = bd.gate;
                for (int i = 0; i < br.n; i++)
                    br.th[i] = main.th[IndexAt(main, Mathf.Lerp(s0, s1 < s0 ? s1 + main.len : s1, br.d[i] / br.len))];

                if (bd.jump)
                {
                    // Jump shortcuts are flagged 8 from 44% to 58% of their length, with a ramp
                    // half a unit before the 44% mark.
                    for (int i = 0; i < br.n; i++)
                    {
                        float t = br.d[i] / br.len;
                        if (t > 0.44f && t < 0.58f) br.fl[i] |= 8;
                    }
                    ramps.Add(new KRamp { path = br, s = br.len * 0.44f - 0.5f, power = 1f, half = bd.half + 1f });
                    RampVisual(br, br.len * 0.44f - 0.5f, bd.half, false);
                }
                branches.Add(br);
                if (bd.gate != 0) BuildGate(br);
            }
            branchDefs.Clear();
        }

        /// <summary>O atalho cuja boca (entrada, ou saída se <paramref name="join"/>) está perto
        /// de s, do mesmo lado de lat.</summary>
        KPath BranchMouth(KPath P, float s, float lat, bool join)
        {
            // Only the main path has mouths. The sign test keeps branches split to the side lat is
            // on, and lat 0 matches none.
            if ((object)P != (object)main) return null;
            for (int i = 0; i < branches.Count; i++)
            {
                KPath br = branches[i];
                if (lat * br.splitLat <= 0f) continue;
                // The signed distance is wrapped into half a lap either way. It matches from 2
                // units before a mouth to 25 past it. With join, it also matches from 25 before an
                // exit to 2 past it.
                float toStart = s - br.mainD0;
                if (toStart < -main.len * 0.5f) toStart += main.len;
                else if (toStart > main.len * 0.5f) toStart -= main.len;
                if (toStart > -2f && toStart < 25f) return br;
                if (join)
                {
                    float toEnd = br.mainD1 - s;
                    if (toEnd < -main.len * 0.5f) toEnd += main.len;
                    else if (toEnd > main.len * 0.5f) toEnd -= main.len;
                    if (toEnd > -2f && toEnd < 25f) return br;
                }
            }
            return null;
        }

        bool GateOpen(KPath b, float t)
        {
            // Gate 0 is always open. Gate 1 is open on even stages, and any other gate value on
            // odd stages, so the two kinds alternate.
            if (b.gate == 0) return true;
            int stage = Stage(t);
            if (b.gate != 1) return (stage & 1) == 1;
            return (stage & 1) == 0;
        }

        /// <summary>
        /// The gate stands at the branch's second sample, one unit wider than the road. It has six
        /// horizontal bars, upright bars every 1.2 units and a top block, all sent to DynObj, with
        /// VBox posts outside both edges.
        /// </summary>
        void BuildGate(KPath b)
        {
            WorldGen.MB mb = new WorldGen.MB();
            Vector3 pos = b.p[1];
            Vector3 fw = b.f[1];
            Vector3 up = b.u[1];
            Quaternion rot = Quaternion.LookRotation(fw, up);
            float width = b.half[1] * 2f + 1f;
            for (int i = 0; i < 6; i++)
                OBox(mb, new Vector3(0f, 0.6f + i * 0.75f, 0f), new Vector3(width, 0.18f, 0.18f), Quaternion.identity, theme.rune, true, true);
            for (float x = -width * 0.5f; x <= width * 0.5f + 0.01f; x += 1.2f)
                OBox(mb, new Vector3(x, 2.5f, 0f), new Vector3(0.14f, 4.6f, 0.14f), Quaternion.identity, Color.Lerp(theme.rune, Color.white, 0.4f), true, true);
            OBox(mb, new Vector3(0f, 4.8f, 0f), new Vector3(width * 0.4f, 0.5f, 0.3f), Quaternion.identity, theme.glow, true, true);
            b.gateVis = DynObj("Portao", pos + up * 0.05f, rot, mb, false);
            foreach (float side in new float[] { -1f, 1f })
            {
                Vector3 post = pos + Vector3.Cross(up, fw).normalized * (side * (width * 0.5f + 0.4f));
                VBox(post + up * 2.6f, new Vector3(0.8f, 5.2f, 0.8f), rot, theme.rail, false);
                VBox(post + up * 5.4f, new Vector3(1f, 0.5f, 1f), rot, theme.glow, true);
            }
        }

        #endregion
    }
}
