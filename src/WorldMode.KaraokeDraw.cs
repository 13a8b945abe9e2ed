/*
 * Draws the karaoke rhythm game's GUI and handles its input, camera and effects. DrawKaraoke runs
 * inside GUI event handling and reads Q/W/O/P key events into KaraPress. Depending on the state it
 * then shows the singer panel, the note highway while a song plays, or the song and difficulty
 * menu with the score list and band roster. KaraPress matches each press to the closest unjudged
 * chart note in that lane within a window set by difficulty, then grades it and updates score,
 * combo and multiplier. A press that matches no note goes to KaraMiss, which resets the combo. Hit
 * effects collect in kSparks and kRings, while KaraAura and UpdateKaraCam keep their own timers
 * and smoothing, and DrawKaraokeBoard floats a distance-faded badge with up to five top scores
 * over the stage board.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    // Karaoke: the rhythm game at the bar stage, its camera, effects and menus.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draws the optional centred ranking modal first, then the world-anchored badge, so the
        /// modal still appears when the early return below skips the badge.
        /// </summary>
        void DrawKaraokeBoard() {
            DrawSingerMics();
            if (showKaraRank) {
                Rect r = new Rect(Gui.W / 2f - 230f, Gui.H / 2f - 250f, 460f, 500f);
                // The list is laid out at SerpentR width by 328 tall, the same layout the menu
                // uses at scale 1, so this factor stretches it to fill the 460-wide modal.
                float boardScale = 460f / SerpentR;
                DrawKaraTopList(new Rect(r.x, r.y, r.width, 328 * boardScale), boardScale, 1f);
                // The close button sits 12 units under the scaled list, so it follows the list's
                // height whatever SerpentR is.
                if (Gui.Button(new Rect(r.center.x - 90, r.y + 328 * boardScale + 12, TreeGuideArtS, CorruptCrossL), "Fechar", Gui.PanelLight, PEmber))
                    showKaraRank = false;
            }
            // Only on the little glass board by the mic on its stand.
            if (cam == null || player == null || kBoard == null || (karaPlaying && KaraInst(karaSlot))) return;
            float t = Time.unscaledTime;
            // The anchor bobs up and down on a sine of 1.4 rad/s so the badge floats.
            Vector3 top = kBoard.position + Vector3.up * (0.6f + Mathf.Sin(t * 1.4f) * AltarStepRise);
            Vector3 sp = cam.WorldToScreenPoint(top);
            float d = Vector3.Distance(cam.transform.position, top);
            // A z below 0.5 means the point is behind or almost at the camera plane; beyond 45
            // units the badge is not drawn at all.
            if (sp.z < 0.5f || d > 45) return;
            // Two ramps multiplied: the badge fades in between 45 and 35 units away and fades out
            // closer than 5. For d = 40 that is 0.5 × 1 = 0.5; for d = 3 it is 1 × 0.33.
            float fFade = Mathf.Clamp01((45f - d) / 10f) * Mathf.Clamp01((d - 2f) / 3f);
            if (fFade <= 0.01f) return;
            // The size shrinks inversely with distance; the floor of 6 stops it growing without
            // bound up close before the clamp applies.
            float fs = Mathf.Clamp(GalHoldZ1 / Mathf.Max(6f, d), 0.55f, 1.25f); // never outgrow the board
            // WorldToScreenPoint measures y from the bottom while GUI measures from the top, so y
            // is flipped, and both axes are divided by Gui.Scale into the units the rects below
            // use.
            Vector2 S = new Vector2(sp.x / Gui.Scale, (Screen.height - sp.y) / Gui.Scale);
            Color nine = new Color(1f, NarrIn, 0.75f);
            float ic = CathGarden * fs;
            // A square of side ic centred horizontally on the anchor with its bottom edge at the
            // anchor point.
            Rect orb = new Rect(S.x - ic / 2, S.y - ic, ic, ic);
            float brt = 1f + 0.03f * Mathf.Sin(t * 3f);
            // The glow is 1.12 times the orb and pulses by ±3% around the same centre.
            Rect glow = new Rect(orb.center.x - ic * 0.56f * brt, orb.center.y - ic * 0.56f * brt, ic * 1.12f * brt, ic * 1.12f * brt);
            Gui.RoundRect(glow, new Color(nine.r, nine.g, nine.b, 0.14f * fFade), glow.width / 2);
            Gui.RoundRect(orb, new Color(0.06f, 0.06f, 0.12f, 0.8f * fFade), ic / 2);
            Gui.RoundFrame(orb, new Color(nine.r, nine.g, nine.b, 0.95f * fFade), 2.5f * fs, ic / 2);
            Texture2D ico = Gui.MenuIcon("mic");
            if (ico != null) {
                // GUI.color is global state, so it is saved and restored to keep the tint off
                // every later draw.
                Color o = GUI.color;
                GUI.color = new Color(1f, 0.8f, 0.92f, fFade);
                // The inset oscillates, which makes the icon breathe inside the orb.
                float pad = ic * (0.24f + 0.025f * Mathf.Sin(t * 2.4f));
                GUI.DrawTexture(new Rect(orb.x + pad, orb.y + pad, orb.width - pad*2, orb.height - pad*2), ico, ScaleMode.ScaleToFit, true);
                GUI.color = o;
            }
            // The ribbon names the board.
            int fz = Gui.SnapSize(MemR * fs);
            string str = Loc.T("TOP 10 • DEDOS NERVOSOS");
            // The width is estimated from character count instead of measured text: a 20-character
            // string at fz 14 and fs 1 gives 20·14·0.62 + 30 ≈ 203.6.
            float fS = str.Length * fz * 0.62f + 30f * fs;
            Rect bub = new Rect(S.x - fS / 2f, orb.yMax + 6f * fs, fS, 32 * fs);
            Gui.RoundRect(bub, new Color(0.06f, 0.06f, 0.12f, 0.75f * fFade), bub.height / 2);
            Gui.RoundFrame(bub, new Color(nine.r, nine.g, nine.b, RiftClose * fFade), 1.5f, bub.height / 2);
            // Repeat over 1.6 minus NarrOut leaves part of each cycle outside 0–1, so the shine
            // pauses between sweeps; sin(t0·π) fades it at both ends of the sweep.
            float t0 = Mathf.Repeat(t * NarrIn, 1.6f) - NarrOut;
            if (t0 > 0 && t0 < 1)
                Gui.RoundRect(new Rect(bub.x + bub.width * t0 - 10 * fs, bub.y + 3, GalHoldZ1 * fs, bub.height - 6), new Color(1, 1, 1, 0.12f * fFade * Mathf.Sin(t0 * Mathf.PI)), 8 * fs);
            Gui.Text(bub, str, fz, new Color(1f,1f,1f,fFade), TextAnchor.MiddleCenter, 2);
            // Below 0.6 scale only the orb and ribbon are drawn.
            if (fs < 0.6f) return; // too small to read the list
            // The list is capped at five rows, even when karaTop holds more entries.
            int ntop = Mathf.Min(5, karaTop.Count);
            float lh = 30f * fs, panw = Mathf.Max(fS, CpFieldR * fs);
            // With no entries the panel keeps one row's height for the empty message.
            Rect pan = new Rect(S.x - panw / 2, bub.yMax + 6 * fs, panw, (ntop == 0 ? 1 : ntop) * lh + TunnelCeil * fs);
            Gui.RoundRect(pan, new Color(0.05f, 0.05f, 0.1f, RiftClose * fFade), 12 * fs);
            Gui.RoundFrame(pan, new Color(1f,1f,1f,0.12f * fFade), 1, 12 * fs);
            // The prior Loc.Suspend value is kept so each row can restore it.
            bool sp2 = Loc.Suspend;
            if (ntop == 0) {
                Gui.Text(pan, "Ninguém no placar ainda", Gui.SnapSize(TunnelCeil * fs), new Color(1, 1, 1, 0.75f * fFade), TextAnchor.MiddleCenter, 1);
                return;
            }
            Color[] kMed = KaraMedals;
            for (int i = 0; i < ntop; i++) {
                Rect row = new Rect(pan.x + 10 * fs, pan.y + 7 * fs + i * lh, pan.width - GalHoldZ1 * fs, lh);
                KRank c = karaTop[i];
                // The first three ranks take their colours from KaraMedals, so it needs at least
                // three entries; lower ranks share one colour.
                Color mc = i < 3 ? kMed[i] : new Color(0.75f,RollTime,0.95f);
                Rect bad = new Rect(row.x, row.y + lh * 0.15f, lh * RollTime, lh * RollTime);
                Gui.RoundRect(bad, new Color(mc.r,mc.g,mc.b,0.9f * fFade), bad.width / 2);
                Gui.Text(bad, (i + 1).ToString(), Gui.SnapSize(12 * fs), new Color(0.10f,0.08f,0.15f,fFade), TextAnchor.MiddleCenter, 0);
                Loc.Suspend = true; // names and scores stay untranslated
                // A 20-character name shows as its first 16 characters plus "…".
                string nm = c.name.Length > 16 ? c.name.Substring(0, 16) + "…" : c.name;
                Gui.Text(new Rect(bad.xMax + 8 * fs, row.y, row.width - bad.width - 8 * fs, lh), nm,
                    Gui.SnapSize(Mathf.Max(TunnelCeil, MemR * fs)), new Color(1,1,1,fFade), TextAnchor.MiddleLeft, 2);
                // N0 adds group separators with no decimals; the score is right-aligned on the
                // same row as the name.
                Gui.Text(row, c.score.ToString("N0"), Gui.SnapSize(Mathf.Max(13f, 17f * fs)), new Color(mc.r,mc.g,mc.b,fFade), TextAnchor.MiddleRight, 2);
                Loc.Suspend = sp2;
            }
        }

        // While playing an instrument the camera cuts between a handful of stage framings;
        // otherwise it eases back to the default follow shot.
        void UpdateKaraCam(CameraRig rig, float dt) {
            // These are the follow-shot targets when not performing; the singer seat gets a height
            // of 1. Here fov is the smoothing rate fed to the exponential below, not a field of
            // view.
            float yaw = 0, pitch = 13, dist = 6.2f, hgt = karaSlot == 2 ? 1f : AltarStepRise, side = 0f, fov = 5f;
            if (karaPlaying && KaraInst(karaSlot) && player != null) {
                // Time is measured from karaStartT; before that point it is negative and seg stays
                // 0.
                float st = Time.unscaledTime - karaStartT;
                float pOff = KaraokeCenter.x - player.transform.position.x; // signed lateral spot on the bar floor
                // The shot changes every few seconds and eases in (below), so it reads as a cut, never a jerk.
                int seg = st < 0f ? 0 : (1 + Mathf.FloorToInt(st / TrRibWide) % 5);
                // A slow shared sway at 0.35 rad/s that several shots add to their yaw.
                float drift = Mathf.Sin(Time.unscaledTime * 0.35f);
                switch (seg) {
                case 0: yaw = 0; pitch = 12; dist = 6.6f; break;
                case 1: yaw = -26 + drift * 10; pitch = 11f; dist = 6f; break;
                case 2:
                    if (karaSlot == 3) { yaw = drift * 12; pitch = SvmFogCell; dist = 4.2f; hgt = 0.6f; } // drummer sits lower
                    else { yaw = TreeGuideArtS + drift * TunnelCeil; pitch = TunnelCeil; dist = 3.3f; hgt = 1f; side = 0.35f; }
                    break;
                // The yaw sign follows which side of KaraokeCenter the player is on. Mathf.Sign
                // returns 1 for zero, so standing exactly centred counts as positive.
                case 3: yaw = Mathf.Sign(pOff) * SvmFogCell + drift * 6; pitch = 9f; dist = 9.5f; side = pOff; break;
                case 4: yaw = 28 + drift * 10; pitch = 3; dist = QdHold; hgt = 0.05f; break;
                default: yaw = drift * AltarTopR; pitch = FarCell; dist = 7.4f; side = pOff * 0.5f; break;
                }
                fov = NormDmg;
            }
            // Each value smooths toward its target with a time-constant, so nothing lurches when the target moves.
            float k = 1f - Mathf.Exp(-dt * fov);
            // LerpAngle takes the short way round when yaw wraps past 360.
            rig.followYaw   = Mathf.LerpAngle(rig.followYaw, yaw, k);
            rig.followPitch = Mathf.Lerp(rig.followPitch, pitch, k);
            rig.followDist  = Mathf.Lerp(rig.followDist, dist, k);
            rig.followHeight= Mathf.Lerp(rig.followHeight, hgt, k);
            rig.followSide  = Mathf.Lerp(rig.followSide, side, k);
            rig.fovBoost = 0;
        }

        // A colour-coded shower of motes around anyone on a streak of 10+, with rings from 25.
        void KaraAura(Fighter f, int combo) {
            // Below a combo of 10 nothing is drawn. Colour, emission rate and radius step up at
            // 25, 50 and 100, and at 100 or more the hue cycles over time.
            if (f == null || combo < 10 || f.model == null) return;
            float dt = Time.deltaTime;
            Color c = combo >= 100 ? Color.HSVToRGB(Mathf.Repeat(Time.time * NarrIn, 1f), 0.65f, 1f)
                :     combo >=  50 ? VoxelFactory.Hex("ffd84a")
                :     combo >=  25 ? VoxelFactory.Hex("c46aff") : VoxelFactory.Hex("4ae8ff");
            float rate = combo >= 100 ? 70f : combo >= 50 ? 48f : combo >= 25 ? 30f : 16f;
            float rad  = combo >= 50 ? 1.25f : 1f;
            Vector3 at = f.transform.position;
            // Motes per second times dt builds up fractional motes across frames. At 16/s and dt
            // 0.016 that adds 0.256 per frame, so roughly one mote spawns every four frames.
            kAuraAcc += rate * dt;
            Color fade = new Color(c.r, c.g, c.b, 0f);
            while (kAuraAcc >= 1f) {
                kAuraAcc -= 1f;
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                float rr = UnityEngine.Random.Range(NarrOut, 0.55f) * rad;
                // Each mote starts on a ring around the feet, 0–0.5 up. Its velocity pulls back
                // inward by 40% of that offset while rising, so the shower narrows as it climbs.
                Vector3 from = new Vector3(Mathf.Cos(a) * rr, UnityEngine.Random.Range(0f, 0.5f), Mathf.Sin(a) * rr);
                Vector3 drift = new Vector3(-from.x * 0.4f, UnityEngine.Random.Range(1.6f, 2.8f) * rad, -from.z * 0.4f);
                Fx.Mote(at + from, drift, Color.Lerp(c, Color.white, UnityEngine.Random.value * 0.4f), fade,
                    UnityEngine.Random.Range(0.07f, 0.15f) * rad, UnityEngine.Random.Range(0.5f, 0.9f));
            }
            // Rings start from a combo of 25, spaced by the kAuraRingT timer: NarrIn seconds apart
            // at 50 or more, RollTime below that.
            if (combo >= 25 && Time.time > kAuraRingT) {
                kAuraRingT = Time.time + (combo >= 50 ? NarrIn : RollTime);
                Fx.Ring(at, RollTime * rad, c, PObsidian, 2.4f, 0.08f, 0.18f, 0.5f);
            }
        }

        void KaraMiss() {
            // The beep sounds only when a streak of 10 or more is lost. Grade 0 is stored as the
            // last judgement next to the 1–3 hit grades, and kShakeT stamps the start of the
            // shake.
            karaMisses++;
            if (karaCombo >= 10) Sfx.Play(Snd.Beep, 0.4f, 0.4f); // the combo breaks, audibly
            karaCombo = 0; kShakeT = Time.unscaledTime; karaJudgeLast = 0; karaJudgeT = Time.unscaledTime;
            PlayMissSound(player.transform.position, true);
            // Misses are sent to the network at most once per 0.15 s; misses in between only
            // change local counters.
            if (karaMissNetT < Time.unscaledTime) { karaMissNetT = Time.unscaledTime + 0.15f; ShareKaraoke(5, null); }
            // A drum miss thuds on a random lane from 0 to 3.
            if (karaSlot == 3) DrumHit(UnityEngine.Random.Range(0, 4), false);   // drums just give a muffled thud
            else StrumKara(0.6f, 30); // missing strums a dull buzz
        }

        void KaraPress(int lane) {
            if (!karaPlaying || karaChart == null) return;
            // The lane flashes on every press, including presses that turn into a miss.
            laneFlash[lane] = 1f;
            float t = KaraSongTime;
            // The hit window in seconds is 0.10 for karaDiff 2, 0.12 for 1 and 0.14 for 0.
            float beat = karaDiff == 2 ? 0.1f : karaDiff == 1 ? 0.12f : 0.14f;
            int hit = -1; float best = beat;
            // The scan assumes the chart is sorted by time and stops at the first note more than
            // 0.2 s ahead. Judged notes and other lanes are skipped, and <= lets a later note at
            // equal distance win. With beat 0.12 and notes at t−0.05 and t+0.08, the one at −0.05
            // is taken.
            for (int i = 0; i < karaChart.Count; i++) {
                if (karaChart[i].t > t + 0.2f) break;
                if (karaJudge[i] >= 0 || karaChart[i].lane != lane) continue;
                float d = Mathf.Abs(karaChart[i].t - t);
                if (d <= best) { best = d; hit = i; }
            }
            if (hit < 0) { KaraMiss(); return; }
            // With beat 0.12, great is within 0.0396 s, good within 0.078 s and ok up to 0.12 s,
            // so best = 0.05 grades 2.
            int grade = best <= beat * 0.33f ? 3 : best <= beat * 0.65f ? 2 : 1; // 3 = great · 2 = good · 1 = ok
            karaJudge[hit] = grade;
            karaHits++; karaCombo++; karaMaxCombo = Mathf.Max(karaMaxCombo, karaCombo);
            // The base points for the grade are multiplied by KaraMult, which already counts this
            // hit's combo.
            karaScore += (grade == 3 ? 100 : grade == 2 ? CorruptActiveCap : IceRaidLevel) * KaraMult;
            karaJudgeLast = grade; karaJudgeT = Time.unscaledTime;
            if (karaSlot == 3) DrumHit(lane, true);
            else { StrumKara(1f, 70); Invoke("StrumUp", 0.09f); } // down-then-up strum
            KaraHitFx(lane, grade);
            // On every tenth straight hit the pitch rises with the combo, capped at +0.5 from 100
            // on; combo 40 plays at 1.4.
            if (karaCombo % 10 == 0) { // milestone: a rising cue and a burst above the player
                kMilestone = karaCombo; kMilestoneT = Time.unscaledTime;
                Sfx.Play(Snd.UltCharge, 0.35f, 1.2f + Mathf.Min(0.5f, karaCombo / 200f));
                Fx.Burst(player.transform.position + Vector3.up * 1.4f, LaneColors[lane], 14, 4.5f, 0.1f, 0.6f, -1, 0.6f);
            }
        }

        void KaraHitFx(int lane, int grade) {
            // Screen-space sparks and a ring where the note was hit.
            Vector2 o = KLaneScreen(lane, 0f); Color c = LaneColors[lane];
            // Great spawns PEmber sparks, good 12 and ok 7.
            int n = grade == 3 ? PEmber : grade == 2 ? 12 : 7;
            for (int i = 0; i < n; i++) {
                // The angles lie between −0.95π and −0.05π, and in GUI space negative y points up,
                // so sparks fan upward; great hits also fly 25% faster.
                float a = UnityEngine.Random.Range(-Mathf.PI * 0.95f, -Mathf.PI * 0.05f), sp = UnityEngine.Random.Range(HeroRaidDrop, LumberRegrow) * (grade == 3 ? 1.25f : 1f);
                kSparks.Add(new KSpark { p = o, v = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * sp,
                    c = UnityEngine.Random.value < 0.35f ? Color.white : Color.Lerp(c, Color.white, UnityEngine.Random.value * 0.4f),
                    life = 0, max = UnityEngine.Random.Range(AltarStepRise, 0.5f), size = UnityEngine.Random.Range(4f, 8f) });
            }
            // Great rings are 1.3 times larger, and both good and great hits get flame.
            kRings.Add(new KRing { p = o, c = c, t0 = Time.unscaledTime, size = grade == 3 ? 1.3f : 1f, flame = grade >= 2 });
            // The spark list is capped at 300 by dropping the oldest entries from the front.
            if (kSparks.Count > 300) kSparks.RemoveRange(0, kSparks.Count - 300);
        }
        /// <summary>
        /// This re-check is needed because the invoke fires even if the song ended or the seat
        /// changed within the 0.09 s.
        /// </summary>
        void StrumUp() { if (karaPlaying && KaraInst(karaSlot)) StrumKara(0.1f, 40); }

        // ---- Karaoke UI and FX (all GUI-space: the game camera stays put) ----
        int KaraMult => Mathf.Min(4, 1 + karaCombo / 10);

        // Grade from hit rate: S ≥95% · A ≥85% · B ≥70% · C ≥50% · D below.
        string KaraGrade() { float r = (float)karaHits / (karaChart != null ? Mathf.Max(1, karaChart.Count) : 1);
            // Dividing by at least 1 keeps an empty or missing chart from dividing by zero; 48
            // hits out of 50 is 0.96, which grades S.
            return r >= 0.95f ? "S" : r >= RiftClose ? "A" : r >= RollTime ? "B" : r >= 0.5f ? "C" : "D"; }

        void DrawKaraoke() {
            // A negative seat means the player is not on stage, so nothing is drawn or read.
            if (karaSlot < 0) return;
            // The style is built lazily because GUI.skin can only be read inside GUI calls.
            if (descStyle == null) {
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 16, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = Color.white;
            }
            Color pink = VoxelFactory.Hex("ff4ad8");
            // Q W O P — the lane keys, repeat-gated per key so a held key is one press.
            Event ev = Event.current;
            // Keys are read from GUI events. laneHeld swallows the repeated KeyDown events a held
            // key produces until its KeyUp, and ev.Use stops other controls from also acting on
            // the key.
            if (ev.type == EventType.KeyDown || ev.type == EventType.KeyUp) {
                int l = ev.keyCode == KeyCode.Q ? 0 : ev.keyCode == KeyCode.W ? 1 : ev.keyCode == KeyCode.O ? 2 : ev.keyCode == KeyCode.P ? 3 : -1;
                if (l >= 0 && KaraInst(karaSlot)) {
                    if (ev.type == EventType.KeyDown && !laneHeld[l]) { laneHeld[l] = true; KaraPress(l); }
                    if (ev.type == EventType.KeyUp) laneHeld[l] = false;
                    ev.Use();
                }
            }
            // The singer gets no highway, only a panel with a leave button, and returns early.
            if (karaSlot == 2) { // singer: sings over voice chat
                Rect r = new Rect(Gui.W/2f - 260f, Gui.H - EgShowR, 520, 120);
                Gui.GlassPanel(r, FarCell);
                Gui.Text(new Rect(r.x, r.y + TunnelCeil, r.width, 30), "NO MICROFONE  ·  cante pelo chat de voz!", 20, pink, TextAnchor.MiddleCenter, 1);
                if (Gui.Button(new Rect(r.center.x - 110f, r.y + CathGarden, 220f, 46), "Sair do palco", Gui.PanelLight, PEmber))
                    LeaveKaraoke();
                return;
            }
            // While a song plays, the highway replaces the whole menu.
            if (karaPlaying) { DrawHighway(); return; }
            Rect box = new Rect(Gui.W/2f - 430f, Gui.H - 470, 860, 440);
            Gui.GlassPanel(box, AltarTopR);
            Gui.RoundRect(new Rect(box.x + AltarTopR, box.y, box.width - GlHalf, 4), pink, 2);
            Gui.Text(new Rect(box.x + 26, box.y + TunnelCeil, 600, 34), "DEDOS NERVOSOS", FounderTitle, pink, TextAnchor.UpperLeft, 2);
            int nGit = KaraokeGuitarists();
            Gui.Text(new Rect(box.x + 26, box.y + TunnelCeil, box.width - 52, 34), "Banda  " + nGit + "/3", 22, nGit >= 3 ? Gui.Accent : Color.white, TextAnchor.MiddleRight, 2);
            // After a song the results replace the instructions, and the partner line appears only
            // when a partner score above zero exists.
            if (karaResults) {
                Gui.Text(new Rect(box.x + 26, box.y + 52, box.width - 52, 26), "Resultado: " + karaScore + " pontos  ·  nota " + KaraGrade() + "  ·  combo máximo " + karaMaxCombo + "  ·  acertos " + karaHits + "/" + (karaChart != null ? karaChart.Count : 0), 17, Gui.Accent);
                if (karaPartnerScore > 0)
                    Gui.Text(new Rect(box.x + 26, box.y + 76, box.width - 52, 22), "Parceiro (" + karaPartner + "): " + karaPartnerScore + " pontos", 15, new Color(1, 1, 1, 0.75f));
            } else Gui.Text(new Rect(box.x + 26, box.y + 54, box.width - 52, SvmFogCell), karaSlot == 3 ? "Bateria: a pista segue a percussão da música (bumbo, caixa, surdo e prato)." : "Escolha a música e a dificuldade. Quem estiver nos outros instrumentos toca junto.", 16, new Color(1, 1, 1, 0.75f));
            Rect song = new Rect(box.x + 22, box.y + 104, 560, box.height - 120);
            // A selected song that is now hidden falls back to index 0.
            if (KaraokeChart.Hidden(karaSong)) karaSong = 0;
            // The content height counts visible songs only, matching the rows below. v numbers the
            // visible rows from 1 without gaps, while karaSong stores the real index i.
            karaScroll = GUI.BeginScrollView(song, karaScroll, new Rect(0, 0, song.width - AltarTopR, KaraokeChart.VisibleCount * 44));
            for (int i = 0, v = 0; i < KaraokeChart.SongNames.Length; i++) {
                if (KaraokeChart.Hidden(i)) continue;
                Rect row = new Rect(0, v++ * 44, song.width - 22, CorruptDonutOuter);
                bool sel = karaSong == i;
                Gui.RoundRect(row, new Color(1,1,1,sel ? 0.2f : 0.05f), 10);
                if (sel) Gui.RoundFrame(row, pink, 2, 10);
                Gui.Text(new Rect(row.x + TunnelCeil, row.y, row.width - GalHoldZ1, row.height), v + ".  " + KaraokeChart.SongNames[i], 17, sel ? Color.white : new Color(1,1,1,0.8f), TextAnchor.MiddleLeft);
                DrawKaraStars(new Rect(row.xMax - 104, row.y + 12, RnSpacing - 4, FarCell), KaraokeChart.Stars(i), 1f);
                // An invisible button over the whole row makes every part of it clickable.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none)) { karaSong = i; Sfx.Play(Snd.Click, 0.4f, 1.2f); }
            }
            GUI.EndScrollView();
            float rx = song.xMax + AltarTopR, rw = box.xMax - rx - 22;
            Gui.Text(new Rect(rx, box.y + 104, rw, SvmFogCell), "DIFICULDADE", 15, Gui.Electric);
            DrawKaraStars(new Rect(rx + rw - 96, box.y + 106, RnSpacing - 4, FarCell), KaraokeChart.Stars(karaSong), 1f);
            // Only a change of choice acts. The copy dd is needed because the lambda would
            // otherwise capture the single loop variable d shared across iterations.
            for (int d = 0; d < 3; d++) if (Gui.Button(new Rect(rx, box.y + 132 + d * 48, rw, 42), KaraokeChart.DiffNames[d], Gui.PanelLight, 17, karaDiff == d) && karaDiff != d) { karaDiff = d; int dd = d; ShareKaraoke(8, w => w.Write((byte)dd)); } // everyone's chart re-grades to this choice
            Gui.Text(new Rect(rx, box.y + 276, rw, 30), "Teclas  Q  W  O  P", 16, Color.white, TextAnchor.MiddleCenter);
            // o is read once so the label and both buttons work from one value; each click moves
            // it by 10 ms.
            int o = KaraOffsetMs; // tune so the notes cross the line exactly on the beat
            if (Gui.Button(new Rect(rx, box.y + 310, CorruptDonutOuter, 34), "-", Gui.PanelLight, 20)) KaraOffsetMs = o - 10;
            Gui.Text(new Rect(rx + CorruptDonutOuter, box.y + 310, rw - 80, 34), "Sincronia " + (o > 0 ? "+" : "") + o + " ms", 15, new Color(1,1,1,RiftClose), TextAnchor.MiddleCenter);
            if (Gui.Button(new Rect(rx + rw - CorruptDonutOuter, box.y + 310, CorruptDonutOuter, 34), "+", Gui.PanelLight, 20)) KaraOffsetMs = o + 10;
            if (Gui.Button(new Rect(rx, box.yMax - EgCell, rw, 56), "TOCAR", Color.Lerp(pink, Color.black, NarrOut), FounderTitle)) StartKaraokeSong(true);
            if (Gui.Button(new Rect(rx, box.yMax - 64, rw, CorruptCrossL), "Sair", Gui.PanelLight, PEmber)) LeaveKaraoke();
            // Top scores board, refreshed every 10 s.
            if (Time.unscaledTime - karaTopReqT > 10f) RequestKaraokeTop();
            // The list is drawn at scale 1 with the same SerpentR by 328 layout that the ranking
            // modal stretches.
            DrawKaraTopList(new Rect(box.x - 344, box.y, SerpentR, 328), 1f, 1f); // sits in the left gutter
            // Band roster: each seat's player, instrument and difficulty.
            DrawKaraBand(new Rect(box.xMax + TunnelCeil, box.y, 290, 292));
        }

        // Five difficulty stars: hotter colours for harder songs, dim for unearned.
        void DrawKaraStars(Rect r, int n, float alpha) {
            // Star size comes from the rect height, with 3 units between stars.
            float sz = r.height;
            for (int i = 0; i < 5; i++) {
                // All earned stars share one colour chosen by the total: red-orange at 5, orange
                // at 4, yellow below, and anything above 5 draws as five.
                Color c = i < n ? (n >= 5 ? VoxelFactory.Hex("ff5a3a") : n >= 4 ? VoxelFactory.Hex("ff9a3a") : VoxelFactory.Hex("ffd84a"))
                                : new Color(1,1,1,0.16f); // dim = unearned
                c.a *= alpha;
                MapIcons.Glyph(new Rect(r.x + i * (sz + 3), r.y, sz, sz), "star", c);
            }
        }

        /// <summary>
        /// Slot 0 is Guitarra 1, 1 is Guitarra 2, 3 is Bateria, and any other value falls to
        /// Microfone. The glyph below instead treats every slot except 2 and 3 as guitar.
        /// </summary>
        static string KaraInstName(int slot) => slot == 3 ? "Bateria" : slot == 1 ? "Guitarra 2" : slot == 0 ? "Guitarra 1" : "Microfone";
        static string KaraInstGlyph(int slot) => slot == 2 ? "mic" : slot == 3 ? "drums" : "guitar";
        static Color KaraInstColor(int slot) => slot == 3 ? VoxelFactory.Hex("ff7a3a") : slot == 1 ? VoxelFactory.Hex("4ae8ff") : slot == 0 ? VoxelFactory.Hex("ff4ad8") : VoxelFactory.Hex("7aff6a");

        // The instrument as a little round medallion: its colour ringed on a dark disc, its glyph inside.
        void DrawKaraInstIcon(Rect r, int slot, float alpha = 1f) {
            Color c = KaraInstColor(slot);
            // The disc is the instrument colour darkened by the AltarStepRise factor, under a
            // full-colour ring.
            Gui.RoundRect(r, new Color(c.r * AltarStepRise, c.g * AltarStepRise, c.b * AltarStepRise, 0.9f * alpha), r.width / 2);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, alpha), 2f, r.width / 2);
            // The glyph is inset by 22% of the width on each side.
            float p = r.width * 0.22f;
            MapIcons.Glyph(new Rect(r.x + p, r.y + p, r.width - p*2, r.height - p*2), KaraInstGlyph(slot), new Color(1,1,1,alpha));
        }

        // Queued difficulty of a band seat: my own pick for my seat, the player's reported pick for a remote's.
        int KaraSlotDiff(int slot) {
            // Returns −1 for seats that are not instruments, for empty seats and for remotes who
            // never reported a difficulty.
            if (!KaraInst(slot)) return -1;
            if (karaSlot == slot) return karaDiff;
            // remoteKara maps each remote's key to a seat; the first match found decides which
            // difficulty is looked up.
            foreach (var kv in remoteKara) if (kv.Value == slot) return remoteKaraDiff.TryGetValue(kv.Key, out int d) ? d : -1;
            return -1;
        }

        // Who's on that seat: your own name for your instrument, a remote player's name otherwise.
        string KaraSlotPlayer(int slot) {
            // The local seat is checked before remotes, with "Você" used when no character name is
            // saved; an empty seat yields null.
            if (karaSlot == slot) return Save.charName ?? "Você";
            foreach (var kv in remoteKara) if (kv.Value == slot) return RemoteName(kv.Key);
            return null;
        }
    }
}
