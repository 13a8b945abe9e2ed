/*
 * Small helper objects nested in WorldMode. Each holds a few captured values plus a back-reference
 * to the owning WorldMode and passes its work on to it: map coordinate conversion and drawing,
 * scaled box placement, vein and station geometry, dialog paging, cutscene camera paths, train
 * timetable legs, reward chips and binary writing of names and JSON. State lives in public fields
 * that the caller fills before calling any method, for example TrainScheduler.t0 before AddStop or
 * AddRun. Results flow back through owner fields such as pendingNav, mapTips, trainLegs, dialog,
 * opFade and pendingTip. ShowdownRoutine is a hand-written iterator that hands out successive
 * CutShot results as its Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        partial class SkyMapScope {
            /// <summary>
            /// Converts a point inside rect r to world X/Z across a square of side view starting at
            /// (vx0, vz0). Y is flipped because screen y grows downward, so the top edge maps to
            /// the largest z. Example: r=(100,50,200,200), view=400, vx0=vz0=0, sp=(200,50) gives
            /// (200,400).
            /// </summary>
            internal Vector2 MapToWorld(Vector2 sp)
            {
                return new Vector2(vx0 + (sp.x - r.x) / r.width * view, vz0 + (1 - (sp.y - r.y) / r.height) * view);
            }
            /// <summary>
            /// Inverse of MapToWorld. It ignores world y and returns points outside r unchanged, so
            /// every drawing caller checks r.Contains itself.
            /// </summary>
            internal Vector2 WorldToMap(Vector3 w)
            {
                return new Vector2(r.x + (w.x - vx0) / view * r.width, r.y + (1 - (w.z - vz0) / view) * r.height);
            }
            internal void DrawDot(Vector3 w, Color c, float s)
            {
                var p = WorldToMap(w);
                if (!r.Contains(p)) return;
                // A backing square 4 units larger (2 on each side) is drawn first so the coloured
                // dot gets a dark outline; for s=6 the backing is 10x10 starting at p-5.
                Gui.Rect(new Rect(p.x - s / 2 - 2, p.y - s / 2 - 2, s + 4, s + 4), new Color(0, 0, 0, 0.8f));
                Gui.Rect(new Rect(p.x - s / 2, p.y - s / 2, s, s), c);
            }
            internal void DrawLabel(Vector3 w, string t, Color c, string nav = null)
            {
                var p = WorldToMap(w);
                if (!r.Contains(p)) return;
                var lb = new Rect(p.x - EgShowR, p.y - TunnelCeil, 300, 28);
                // Font size grows with owner.skyZoom and is clamped between FarCell and 26. The
                // label turns white while the mouse is over its 300x28 rect.
                bool hov = lb.Contains(mouse); Gui.Text(lb, t, Mathf.RoundToInt(Mathf.Clamp(FarCell + owner.skyZoom * 2f, FarCell, 26f)), hov ? Color.white : c, TextAnchor.MiddleCenter, 2);
                // The click is only recorded in pendingNav and pendingAt for the owner to act on
                // later; a null nav defaults to "zoom".
                if (hov && click) { pendingNav = nav ?? "zoom"; pendingAt = w; }
            }
            internal void AddTip(Vector3 tw, float trad, string ttl, string tsub, Color tcol)
            {
                var tp = WorldToMap(tw);
                // The tip stores the map-space position, not the world one, and tips that fall
                // outside the map rect are dropped.
                if (r.Contains(tp)) owner.mapTips.Add(new MapTip { pos = tp, rad = trad, title = ttl, sub = tsub, col = tcol });
            }
        }
        class BoxPlacer {
            public bool fx;
            public Vector2 m;
            public float fs;
            public WorldMode owner;
            internal void Box(float u, float y0, float v, float su, float sy, float sv, Color col, bool collide = false, bool glow = false)
            {
                // All inputs, including the heights, are scaled by 1.5 before placement. Only the
                // horizontal offsets are multiplied again by fs; the sizes are not.
                u *= 1.5f; y0 *= 1.5f; v *= 1.5f; su *= 1.5f; sy *= 1.5f; sv *= 1.5f;
                // With fx set, the layout turns a quarter turn: x follows v, z follows -u, and the
                // horizontal sizes swap below. Example: m=(10,20), fs=1, u=2, v=1 scale to u=3,
                // v=1.5, giving (13,21.5) normally or (11.5,17) with fx.
                float wx = fx ? m.x + v * fs : m.x + u * fs, wz = fx ? m.y - u * fs : m.y + v * fs;
                owner.SB(wx, y0, wz, fx ? sv : su, sy, fx ? su : sv, col, collide, glow);
            }
        }

        class MemorialBookOpener {
            public int idx;
            public BoxPlacer placer;
            /// <summary>
            /// Reaches the owner through placer, so placer must be set before Open is called.
            /// </summary>
            internal void Open() { placer.owner.OpenMemorialBook(idx); }
        }
        class NamedJsonWriter {
            public string nm;
            public string json;
            /// <summary>
            /// BinaryWriter writes each string with a length prefix; a reader must read the name
            /// and then the JSON in this order.
            /// </summary>
            internal void Write(BinaryWriter w) { w.Write(nm); w.Write(json); }
        }
        class JsonWriter {
            public string json;
            /// <summary>
            /// A true flag comes before the JSON.
            /// </summary>
            internal void Write(BinaryWriter w) { w.Write(true); w.Write(json); }
        }

        class VeinBuilder {
            public WorldMode owner;
            public System.Random r;
            public List<WorldGen.Box> boxes;
            public Vein v;
            public int idx;
            /// <summary>
            /// Uniform value in [lo, hi) taken from the shared Random r, so the draw order decides
            /// the result for a given seed.
            /// </summary>
            internal float Range(float lo, float hi) { return lo + (float)r.NextDouble() * (hi - lo); }
            /// <summary>
            /// The box is centred on x/z with its bottom at y, relative to v.pos. Example: x=0,
            /// sx=2 spans pos.x-1 to pos.x+1.
            /// </summary>
            internal void AddBox(float x, float y, float z, float sx, float sy, float sz, Color c, bool col, bool g) { boxes.Add(new WorldGen.Box { min = v.pos + new Vector3(x - sx / 2, y, z - sz / 2), max = v.pos + new Vector3(x + sx / 2, y + sy, z + sz / 2), col = c, collide = col, glow = g }); }
            /// <summary>
            /// Mining is refused while the owner is already mining or chopping, or while VeinReady
            /// reports the vein not ready.
            /// </summary>
            internal bool CanMine() { return !owner.mining && !owner.chopping && owner.VeinReady(idx); }
            /// <summary>
            /// The coroutine runs on the owner, so it lives as long as the WorldMode and not as
            /// long as this helper.
            /// </summary>
            internal void StartMine() { owner.StartCoroutine(owner.Mine(idx)); }
        }

        class VisitorNames {
            public WorldMode.BuildView me;
            public List<string> names;
            /// <summary>
            /// Skips empty names, the plot owner and duplicates, and stops accepting names after 8;
            /// extra visitors are silently ignored.
            /// </summary>
            internal void AddName(string n) { if (!string.IsNullOrEmpty(n) && n != me.plot.ownerName && !names.Contains(n) && names.Count < 8) names.Add(n); }
            /// <summary>
            /// The count is written as an int, followed by each name.
            /// </summary>
            internal void Write(BinaryWriter w) { w.Write(names.Count); foreach (var n in names) w.Write(n); }
        }

        class DialogSequence {
            public (string, string)[] lines;
            public int i;
            public WorldMode owner;
            public string lastBtn;
            public Action done;
            internal void Show()
            {
                // lines must be non-empty and i must be in range. Item1 is the title and also
                // picks the colour; Item2 is the body.
                var pr = lines[i]; bool last = i == lines.Length - 1;
                var d = new Dialog { title = pr.Item1, color = owner.OpWhoColor(pr.Item1), text = pr.Item2 };
                // last is computed when the button is built. The final line closes the dialog and
                // then runs done; any other line increments i and rebuilds through a recursive
                // Show.
                d.Add(last ? (lastBtn ?? "Entendido") : "Continuar", delegate { if (last) { owner.Close(); done?.Invoke(); } else { i++; Show(); } }); d.F();
                // Replaces whatever dialog the owner is showing.
                owner.dialog = d;
            }
        }
        class DialogStep {
            public bool last;
            public DialogSequence sequence;
            internal void Advance()
            {
                // Does the same as the DialogSequence button, so last must match whether
                // sequence.i is the final index.
                if (last) { sequence.owner.Close(); sequence.done?.Invoke(); }
                else { sequence.i++; sequence.Show(); }
            }
        }

        class OverrunEscort {
            public WorldMode owner;
            public Vector3 pl;
            public float lead;
            internal void Steer(Fighter f, float x, float extra)
            {
                // Only fighters driven by an OpBrain are steered; any other fighter, or null, is
                // left alone.
                if (f == null || !(f.brain is WorldMode.OpBrain b)) return;
                // here is measured relative to owner.oO.z, so pl must be in that same offset
                // frame. The target is capped at 204 once opBeastDone is set and at 98 before
                // that.
                float here = f.transform.position.z - owner.oO.z, tz = Mathf.Min(pl.z + lead + extra, owner.opBeastDone ? 204f : 98f);
                // A fighter more than 13 ahead of the player holds its current z. Example:
                // pl.z=50, lead=6, extra=2 gives tz=58, but here=70 keeps tz=70.
                if (here - pl.z > 13f) tz = here;
                // More than 9 ahead slows the fighter to 0.55; otherwise its speed is TrSitHeight.
                b.goal = owner.OP(x, 0f, tz); b.speed = here - pl.z > 9f ? 0.55f : WorldMode.TrSitHeight;
            }

            internal void AfterBeast() { owner.OpAfterBeast(); owner.OpLine("Toren", "Vai, " + owner.OpKid + "! Não olha para trás!", 3.5f); }
            /// <summary>
            /// Phase 6 is set only after OpBossReady has run.
            /// </summary>
            internal void BossReady() { owner.OpBossReady(); owner.SetOpPhase(6); }
        }

        class HutShot {
            public WorldMode owner;
            public Vector3 tree;
            public Vector3 thp;
            public Vector3 spot;
            public Vector3 tside;
            public Vector3 from;
            /// <summary>
            /// Reads CamCart on every call, so each shot follows the cart as it moves.
            /// </summary>
            internal Vector3 Cart() { return owner.CamCart; }
            internal Vector3 WideFrom(float k) { return Cart() + owner.CamDir * 26f + owner.CamSide * TunnelCeil + Vector3.up * (TunnelCeil + k * 3f); }
            internal Vector3 WideLook(float k) { return Vector3.Lerp(Cart() + Vector3.up * 1.5f, tree + Vector3.up * 30f, 0.35f + k * 0.2f); }
            /// <summary>
            /// k is the shot's progress. opFade falls from 1 to 0 and is fully clear at k=0.4
            /// (0.4*2.5=1).
            /// </summary>
            internal void FadeFromBlack(float k) { owner.opFade = 1f - Mathf.Clamp01(k * 2.5f); }
            internal Vector3 SideFrom(float k) { return Cart() + owner.CamSide * (9.5f - k * 1.5f) - owner.CamDir * (2f - k * 3.5f) + Vector3.up * GalHoldY; }
            internal Vector3 SideLook(float k) { return owner.RideHead; }
            internal Vector3 CloseFrom(float k) { return Cart() + owner.CamDir * GalHoldY + owner.CamSide * 4.2f + Vector3.up * 3f; }
            internal Vector3 CloseLook(float k) { return owner.RideHead; }
            internal Vector3 BackFrom(float k) { return Cart() - owner.CamDir * 12f + owner.CamSide * 3f + Vector3.up * 5f; }
            internal Vector3 BackLook(float k) { return Cart() + owner.CamDir * GalHoldZ1 + Vector3.up * 6f; }
            internal Vector3 OverFrom(float k) { return Cart() - owner.CamDir * 9f - owner.CamSide * 4.5f + Vector3.up * (4.5f + k); }
            internal Vector3 OverLook(float k) { return Cart() + owner.CamDir * AltarTopR + Vector3.up * (8f + k * 10f); }
            internal Vector3 FlankFrom(float k) { return Cart() + owner.CamSide * 10f + owner.CamDir * 3f + Vector3.up * 4f; }
            internal Vector3 FlankLook(float k) { return Cart() + Vector3.up * 2f; }
            /// <summary>
            /// Stays clear until k=0.55, then reaches full black at about k=0.967 (0.55+1/2.4).
            /// </summary>
            internal void FadeToBlack(float k) { owner.opFade = Mathf.Clamp01((k - 0.55f) * 2.4f); }
            /// <summary>
            /// The offset points from the hut toward spot on the ground plane. If spot and thp
            /// share x and z, the normalized vector is zero and only tside and height remain.
            /// </summary>
            internal Vector3 HutFrom(float k) { return thp + Combat.Flat(spot - thp).normalized * 3f + tside * 1.2f + Vector3.up * KPersp; }
            internal Vector3 HutLook(float k) { return thp + Vector3.up * 1.4f; }
            internal void FadeFromBlackAtHut(float k) { owner.opFade = 1f - Mathf.Clamp01(k * 2.5f); }
            internal Vector3 PorchFrom(float k) { return thp + Combat.Flat(spot - thp).normalized * GainLife - tside * 1.4f + Vector3.up * 1.6f; }
            internal Vector3 PorchLook(float k) { return thp + Vector3.up * 1.4f; }
            internal Vector3 PairFrom(float k) { return Vector3.Lerp(thp, owner.PHead, 0.5f) + tside * 4f + Vector3.up * 1.2f; }
            internal Vector3 PairLook(float k) { return Vector3.Lerp(thp + Vector3.up * 1.3f, owner.PHead, 0.5f); }
            /// <summary>
            /// from must be set before this shot starts. The camera eases from there to a point
            /// behind the player, with E shaping the progress.
            /// </summary>
            internal Vector3 ReturnFrom(float k) { return Vector3.Lerp(from, owner.BehindPlayer(8f, 5f), WorldMode.E(k)); }
            internal Vector3 ReturnLook(float k) { return owner.PHead; }
        }

        class SeatUse {
            public Seat seat;
            public WorldMode owner;
            internal void Sit() { owner.SitDown(seat); }
            /// <summary>
            /// The seat must be free, a player must exist and not already be sitting, and the
            /// height gap to the seat must be under RuneTrigger.
            /// </summary>
            internal bool CanSit() { return !seat.taken && owner.player != null && !owner.player.sitting && Mathf.Abs(owner.player.transform.position.y - seat.pos.y) < WorldMode.RuneTrigger; }
        }

        class NameListWriter {
            public string tp;
            public List<string> names;
            /// <summary>
            /// The count is a single byte (0–255), unlike VisitorNames, which writes an int.
            /// </summary>
            internal void Write(BinaryWriter w) { w.Write(tp); w.Write((byte)names.Count); foreach (var n in names) w.Write(n); }
        }

        class TerritoryHub {
            public WorldMode owner;
            public Vector3 c;
            public int tid;
            public Action takeCratesAction;
            public Action territoryStoreAction;
            public Action guildStoreAction;
            /// <summary>
            /// a is an angle in radians and r a radius around c; the point is dropped onto terrain
            /// by TerrGround.
            /// </summary>
            internal Vector3 Ground(float a, float r) { return owner.TerrGround(c.x + Mathf.Cos(a) * r, c.z + Mathf.Sin(a) * r); }
            /// <summary>
            /// Rotation facing from c toward p on the ground plane. Within 0.1 units (sqrMagnitude
            /// 0.01) it returns identity, because LookRotation needs a non-zero direction.
            /// </summary>
            internal Quaternion FaceAway(Vector3 p) { var f = Combat.Flat(p - c); return f.sqrMagnitude > 0.01f ? Quaternion.LookRotation(f.normalized) : Quaternion.identity; }
            internal void OpenContracts() { owner.OpenTerrContracts(tid); }
            internal void ArchitectTalk() { owner.ImpArchitectTalk(tid); }
            internal void OpenWarehouse()
            {
                var d = new Dialog { title = "Armazém do Império", color = HomeGold };
                d.text = "Caixotes dos trabalhadores, o estoque do território (colheitas e produtos dos animais) e o inventário da guilda.";
                // Each action is built on first use and cached in its field, so reopening the
                // warehouse reuses the same delegates.
                d.Add("Pegar caixotes", takeCratesAction ?? (takeCratesAction = delegate { owner.Close(); owner.TerrTakeCrates(tid); }));
                d.Add("Estoque do território", territoryStoreAction ?? (territoryStoreAction = delegate { owner.OpenSharedStore(1, tid); }));
                // Store 0 with tid -1 is the guild inventory; store 1 with this tid is the
                // territory stock.
                d.Add("Inventário da guilda", guildStoreAction ?? (guildStoreAction = delegate { owner.OpenSharedStore(0, -1); }));
                d.Add("Fechar", owner.Close).F(); owner.dialog = d;
            }

            internal void TakeCrates() { owner.Close(); owner.TerrTakeCrates(tid); }
            internal void OpenTerritoryStore() { owner.OpenSharedStore(1, tid); }
            internal void OpenGuildStore() { owner.OpenSharedStore(0, -1); }
        }

        class TrainScheduler {
            public WorldMode owner;
            public double t0;
            /// <summary>
            /// A stop is a 32-second dwell with s0 equal to s1, and t0 moves forward so the next
            /// leg starts right after it. k must index trainStations.
            /// </summary>
            internal void AddStop(int k) { owner.trainLegs.Add(new TrainLeg { t0 = t0, dur = 32d, s0 = owner.trainStations[k].s, s1 = owner.trainStations[k].s, station = k }); t0 += 32d; }
            internal void AddRun(int a, int b)
            {
                // Short runs below TrSpeed*half use 2*sqrt(d/1.3); longer runs use d/TrSpeed +
                // half. Example: d=13 gives 2*sqrt(10) ≈ 6.32 s on the short branch.
                float d = Mathf.Abs(owner.trainStations[b].s - owner.trainStations[a].s), half = 26.153847f; double dur = d < WorldMode.TrSpeed * half ? 2d * Mathf.Sqrt(d / 1.3f) : d / WorldMode.TrSpeed + half;
                owner.trainLegs.Add(new TrainLeg { t0 = t0, dur = dur, s0 = owner.trainStations[a].s, s1 = owner.trainStations[b].s }); t0 += dur;
            }
            internal bool SeatAvailable() { return owner.trainSeatAvail; }
            internal void Sit() { owner.TrainSit(owner.aboardTrain, owner.trainSeatCar, owner.trainSeatIdx); }
        }

        class StationBuilder {
            public Vector3 c;
            public Vector3 r;
            public Vector3 fw;
            public WorldGen.MB m;
            public Vector3 u;
            public WorldGen.MB col;
            public WorldMode owner;
            public WorldMode.TrainStation station;
            /// <summary>
            /// Positive lat moves toward -r, along moves toward fw, and y is absolute rather than
            /// relative to c.
            /// </summary>
            internal Vector3 At(float lat, float y, float along) { return new Vector3(c.x, y, c.z) + r * (lat * -1f) + fw * along; }
            internal void Box(float lat, float y0, float y1, float along, float hl, float hw, Color cc, bool glow = false, bool solid = false, bool bottom = false)
            {
                var ce = At(lat, (y0 + y1) * 0.5f, along);
                WorldMode.OBox(m, ce, r, u, fw, hw, (y1 - y0) * 0.5f, hl, cc, glow, bottom);
                // Solid boxes are emitted a second time into col, in white with the bottom flag
                // set, using the same centre and half extents.
                if (solid) WorldMode.OBox(col, ce, r, u, fw, hw, (y1 - y0) * 0.5f, hl, Color.white, false, true);
            }

            internal void Use() { owner.UseStation(station); }
        }

        class RewardChips {
            public Vector2 c;
            public float ringR;
            public float t;
            public Event ev;
            public WorldMode owner;
            internal bool Chip(bool left, int n, Color col, Texture2D icon, string tipTitle, string tipText)
            {
                string s = "+" + n;
                // Width is CorruptCrossL plus the text width at size 15. The chip sits about 0.66
                // ring radii above the centre, shifted 15 up.
                float w = CorruptCrossL + Titles.Width(s, 15); float cy = c.y - ringR * 0.66f - 15f;
                var r = left ? new Rect(c.x - ringR - TunnelCeil - w, cy, w, 30) : new Rect(c.x + ringR + TunnelCeil, cy, w, 30);
                // The connector starts at the chip edge nearest the ring and ends 6 units outside
                // the ring.
                Vector2 edge = left ? new Vector2(r.xMax, r.center.y) : new Vector2(r.x, r.center.y), dir = (edge - c).normalized;
                UiLine(edge, c + dir * (ringR + 6f), 1.6f, new Color(col.r, col.g, col.b, 0.5f));
                // pulse swings between 0 and 1 and drives the glow and frame alpha.
                float pulse = 0.5f + 0.5f * Mathf.Sin(t * 3.5f);
                Gui.RoundRect(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), new Color(col.r, col.g, col.b, 0.12f + 0.12f * pulse), AltarTopR);
                Gui.RoundRect(new Rect(r.x, r.y + 2f, r.width, r.height), new Color(0, 0, 0, NarrOut), 15f); Gui.RoundRect(r, HudGlass.Gray(0.88f), 15f); Gui.RoundRect(new Rect(r.x + 3, r.y + 2, r.width - 6, r.height * 0.42f), new Color(1, 1, 1, 0.06f), 12f); Gui.RoundFrame(r, new Color(col.r, col.g, col.b, 0.65f + NarrOut * pulse), 1.4f, 15f);
                var ci = new Rect(r.x + 3, r.y + 3, SvmFogCell, SvmFogCell);
                Gui.RoundRect(ci, new Color(col.r * NarrOut, col.g * NarrOut, col.b * NarrOut, 1), 12f); Gui.RoundFrame(ci, new Color(col.r, col.g, col.b, 0.8f), 1.2f, 12f);
                if (icon != null) GUI.DrawTexture(new Rect(ci.x + 3, ci.y + 3, AltarTopR, AltarTopR), icon, ScaleMode.ScaleToFit, true);
                else {
                    // With no icon, a three-node mark is drawn from lines and small rounded
                    // squares instead.
                    var px = new Vector2(ci.center.x, ci.y + 7); var pb = new Vector2(ci.x + 7, ci.yMax - 7); var pd = new Vector2(ci.xMax - 7, ci.yMax - 7); var pc = new Color(1, 1, 1, RiftClose); UiLine(px, pb, 1.5f, pc); UiLine(px, pd, 1.5f, pc);
                    Gui.RoundRect(new Rect(px.x - 3, px.y - 3, 6, 6), col, 3); Gui.RoundRect(new Rect(pb.x - 2.5f, pb.y - 2.5f, 5, 5), Color.white, 2.5f); Gui.RoundRect(new Rect(pd.x - 2.5f, pd.y - 2.5f, 5, 5), Color.white, 2.5f);
                }
                // Loc.Suspend is forced on only for this text and then restored to its previous
                // value.
                bool wasL = Loc.Suspend; Loc.Suspend = true; Gui.Text(new Rect(ci.xMax + 2, r.y, r.xMax - ci.xMax - 8, r.height), s, 15, Color.Lerp(col, Color.white, 0.55f), TextAnchor.MiddleCenter, 2); Loc.Suspend = wasL;
                bool hv = r.Contains(ev.mousePosition);
                // The tooltip is not drawn here. Show is queued in owner.pendingTip so it can be
                // drawn later over other UI.
                if (hv) owner.pendingTip = new ChipTip { chips = this, r = r, tipTitle = tipTitle, tipText = tipText, col = col }.Show;
                // A left click is consumed with ev.Use so nothing below reacts, and true tells the
                // caller the chip was pressed.
                if (hv && ev.type == EventType.MouseDown && ev.button == 0) { ev.Use(); return true; }
                return false;
            }
        }
        class ChipTip {
            public Rect r;
            public string tipTitle;
            public string tipText;
            public Color col;
            public RewardChips chips;
            /// <summary>
            /// Anchored at the chip's top centre, 4 units above it.
            /// </summary>
            internal void Show() { chips.owner.Tooltip(new Vector2(r.center.x, r.y - 4f), tipTitle, tipText, col, true); }
        }

        class ShowdownRoutine : IEnumerator<object>, IEnumerator, IDisposable
        {
            private int state;
            private object current;
            public Vector3 c;
            public WorldMode owner;
            public float dur;
            public MonsterDef def;
            private ShowdownCamera cam;
            private float shot2;
            private float shot3;
            private float shot4;
            [DebuggerHidden]
            public ShowdownRoutine(int a) { state = a; }

            [DebuggerHidden]
            void IDisposable.Dispose() { }
            bool IEnumerator.MoveNext()
            {
                // Each step sets state to -1 first, so a step that throws cannot be resumed. The
                // next state is stored before returning true.
                switch (state)
                {
                    default:
                        return false;
                    case 0:
                        state = -1;
                        cam = new ShowdownCamera(); cam.c = c;
                        // Invulnerability is only raised, never lowered, to cover the cutscene
                        // plus 1.5 s. With no player, the target falls back to a point GalHoldZ1
                        // behind c.
                        owner.cutDamp = 0; if (owner.player != null) owner.player.invuln = Mathf.Max(owner.player.invuln, dur + 1.5f); var pltgt = owner.player != null ? owner.player.transform.position : cam.c - Vector3.forward * GalHoldZ1;
                        // toP is the ground-plane direction from the boss toward the player;
                        // within 2 units (sqr<4) it falls back to -forward.
                        cam.toP = Combat.Flat(pltgt - cam.c); if (cam.toP.sqrMagnitude < 4f) cam.toP = -Vector3.forward; cam.toP.Normalize();
                        // maxY keeps the camera 2.5 below the instance ceiling, with 5 as the
                        // minimum. Distance grows with boss height and is clamped between
                        // AltarTopR and 42.
                        cam.side = Vector3.Cross(Vector3.up, cam.toP); cam.H = owner.BossHeightOf(def); cam.maxY = Mathf.Max(5f, owner.InstCeilAt(cam.c) - 2.5f); cam.dist = Mathf.Clamp(cam.H * NormDmg + 12f, AltarTopR, 42f); cam.Y0 = cam.c.y;
                        // The four shots take 0.23, GlBallR, 0.12 and 0.29 of dur. Each CutShot
                        // result becomes Current so the coroutine runner waits on it.
                        float t1 = dur * 0.23f; shot2 = dur * GlBallR; shot3 = dur * 0.12f; shot4 = dur * 0.29f; current = owner.CutShot(t1, cam.OpenShotPos, cam.OpenShotLook, 52f, null); state = 1;
                        return true;
                    case 1:
                        state = -1; current = owner.CutShot(shot2, cam.OrbitShotPos, cam.OrbitShotLook, 46f, null); state = 2;
                        return true;
                    case 2:
                        // The head point depends on cam.H, so it is set only here, before the head
                        // shot.
                        state = -1; cam.head = cam.c + Vector3.up * (cam.H * WorldMode.TrSitHeight); current = owner.CutShot(shot3, cam.HeadShotPos, cam.HeadShotLook, LairRSafe, null); state = 3;
                        return true;
                    case 3:
                        state = -1; current = owner.CutShot(shot4, cam.PullBackShotPos, cam.PullBackShotLook, 56f, null);
                        state = 4;
                        return true;
                    case 4:
                        state = -1;
                        return false;
                }
            }

            object IEnumerator<object>.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                // The iterator can only be run once; Reset is not supported.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get { return current; }
            }
        }

        partial class MaterialRoutine : IDisposable
        {
            private int state;
            private object current;
            public WorldMode owner;
            private Material lup;
            private Material luq;
            private int lur;
            private int lus;
            [DebuggerHidden]
            public MaterialRoutine(int a) { state = a; }

            [DebuggerHidden]
            void IDisposable.Dispose() { }
        }
    }
}
