/*
 * Draws the quest layer of the HUD and world: an animated completion card taken from a queue, a
 * per-frame list of tracked quest targets, crystal beacons and spark trails in the world, and on-
 * or off-screen HUD markers, plus two click-twice buttons and a dungeon-entrance teleport.
 * QuestTargets builds the target list at most once per frame from the main quest, chronicle, epic
 * and field lines, active side quests and craft journeys. UpdateQuestGuideWorld and
 * DrawQuestGuideHud both read that shared list. GuideTarget objects live in guideCache by key, so
 * per-target state such as the last re-anchor time carries over between frames. Hidden quests
 * persist in Save.qHide and the guide switch persists in PlayerPrefs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Only the head of qdoneQueue is drawn. A t0 below zero marks a card whose timing has not
        /// started. The card is removed once its slide-in, hold and fade-out have all elapsed.
        /// </summary>
        void DrawQuestDoneCard()
        {
            if (qdoneQueue.Count == 0) return;
            QDoneCard card = qdoneQueue[0];
            if (card.t0 < 0f) card.t0 = Time.unscaledTime;
            float dt = Time.unscaledTime - card.t0;
            float hold = qdoneQueue.Count > 1 ? QdHold * .6f : QdHold;   // quick stack when several lands at once
            // The lifetime is a 0.35 s slide-in, then the hold, then a 0.5 s fade. A lone card
            // therefore lasts QdHold + 0.85 s. If another card is waiting, it lasts 0.6 * QdHold +
            // 0.85 s.
            float total = .35f + hold + .5f;
            if (dt > total) { qdoneQueue.RemoveAt(0); return; }
            // The envelope k is a SmoothStep from 0 to 1 over the slide-in, 1 during the hold, and
            // a linear fall to 0 over the fade. For example, 0.25 s into the fade gives k = 0.5.
            // Every colour below is scaled by k, so the whole card fades as one.
            float k = dt < .35f ? Mathf.SmoothStep(0f, 1f, dt / .35f)
                : dt > .35f + hold ? 1f - (dt - .35f - hold) / .5f : 1f;
            k = Mathf.Clamp01(k);
            // At k = 0 the card sits 28 px above its rest position under SkyInner. It drops into
            // place as k rises to 1.
            float y = (1f - k) * -28f;
            // The width is capped at 560 and shrinks by the CorruptDonutOuter margin on narrow
            // screens. The card is centred horizontally.
            float w = Mathf.Min(560f, Gui.W - CorruptDonutOuter), card_h = 158f;
            Rect r = new Rect((Gui.W - w) / 2f, SkyInner + y, w, card_h);
            Color col = card.col;

            // The layers are drawn back to front: shadow, dark body, tinted header strip, coloured
            // frame, then the thin accent bar on the left.
            Gui.RoundRect(new Rect(r.x - 4, r.y - 2, r.width + 8, r.height + 8), new Color(0, 0, 0, .35f * k), GalHoldZ1);
            Gui.RoundRect(r, new Color(.06f, .07f, .12f, .93f * k), FarCell);
            Gui.RoundRect(new Rect(r.x + 2, r.y + 2, r.width - 4, TrSpeed), (Color)QdA(new Color(col.r, col.g, col.b, .16f), k), TunnelCeil);
            Gui.RoundFrame(r, (Color)QdA(new Color(col.r, col.g, col.b, .9f), k), 2, FarCell);
            Gui.RoundRect(new Rect(r.x + 8, r.y + 12, 5, r.height - SvmFogCell), (Color)QdA(col, k), 2.5f);

            Rect medal = new Rect(r.x + 26, r.y + 30, ExploreRadius, ExploreRadius);
            Vector2 mc = medal.center;
            // Discovery pulse ring expands + fades right as the card lands.
            if (dt < .9f)
            {
                // For the first 0.9 s, a ring grows from radius 30 to 62 while its alpha falls
                // from 1 to 0. At dt = 0.45 it has radius 46 and alpha 0.5. Its corner radius
                // equals its half-size, so it draws as a circle.
                float p = dt / .9f, rr = Mathf.Lerp(30f, 62f, p);
                Gui.RoundFrame(new Rect(mc.x - rr, mc.y - rr, rr * 2f, rr * 2f), (Color)QdA(new Color(col.r, col.g, col.b, 1f - p), k), 2f, rr);
            }
            // The medal is a tinted disc with an outer ring, an inner ring inset by 6 px, and a
            // white tick.
            Gui.RoundRect(medal, (Color)QdA(new Color(col.r, col.g, col.b, .22f), k), medal.width / 2f);
            Gui.RoundFrame(medal, (Color)QdA(col, k), 2.5f, medal.width / 2f);
            Gui.RoundFrame(new Rect(medal.x + 6, medal.y + 6, medal.width - 12, medal.height - 12), (Color)QdA(new Color(1f, 1f, 1f, .25f), k), 1f, medal.width / 2f - 6f);
            // The tick's pivot sits below and left of the medal centre because DrawCheck extends
            // its strokes mostly up and to the right of that point.
            DrawCheck(new Vector2(mc.x - 7, mc.y + 12), QdA(Color.white, k));

            // The text column starts 22 px right of the medal and stops AltarTopR short of the
            // card's right edge.
            float tx = medal.xMax + 22f, tw = r.xMax - tx - AltarTopR;
            Gui.TextFit(new Rect(tx, r.y + 12f, tw, 22f), card.kind, 14, QdA(col, k), TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(tx, r.y + 36f, tw, 32f), card.title, 24, QdA(Color.white, k), TextAnchor.MiddleLeft, 2);
            // The bullet and the giver name are appended only when from is neither null nor empty.
            string sub = card.what + (string.IsNullOrEmpty(card.from) ? "" : "  •  " + card.from);
            Gui.TextFit(new Rect(tx, r.y + 68f, tw, 22f), sub, 14, (Color)QdA(new Color(.78f, .82f, .9f), k), TextAnchor.MiddleLeft, 1);

            float cx2 = tx, cy = r.y + 102f;
            Gui.Text(new Rect(cx2, cy, 120, 28), "Recompensa", PHay, (Color)QdA(new Color(1f, 1f, 1f, .55f), k), TextAnchor.MiddleLeft);
            cx2 += 92f;
            // Chips are laid out left to right. Each chip's width is estimated as 22 + 8.4 px per
            // character, so a 5-character label is 64 px wide. The first chip that would cross the
            // right margin ends the loop, so the remaining chips are dropped, not wrapped.
            foreach (var (label, c) in card.chips)
            {
                float cw = 22f + label.Length * 8.4f;
                if (cx2 + cw > r.xMax - TunnelCeil) break;
                Rect cr = new Rect(cx2, cy, cw, 28);
                Gui.RoundRect(cr, (Color)QdA(new Color(c.r, c.g, c.b, .18f), k), TunnelCeil);
                Gui.RoundFrame(cr, (Color)QdA(new Color(c.r, c.g, c.b, .75f), k), 1.2f, TunnelCeil);
                Gui.TextFit(cr, label, 14, (Color)QdA(c, k), TextAnchor.MiddleCenter, 1);
                cx2 += cw + 8f;
            }

            // Fading timer bar.
            float barP = 1f - Mathf.Clamp01((dt - .35f) / hold);
            // barP is 1 when the slide-in ends and 0 when the hold ends, so halfway through the
            // hold the bar is at half width. A bar narrower than 1 px is not drawn.
            Rect bar = new Rect(r.x + AltarTopR, r.yMax - 10f, (r.width - GlHalf) * barP, 3f);
            if (bar.width > 1) Gui.RoundRect(bar, (Color)QdA(new Color(col.r, col.g, col.b, .6f), k), 1.5f);
        }

        /// <summary>
        /// Draws a tick from two rounded bars rotated about p: a short one at +45° and a long one
        /// at −50°. GUI.matrix is restored after each bar so the rotations do not stack and later
        /// GUI drawing is not rotated.
        /// </summary>
        static void DrawCheck(Vector2 p, Color c)
        {
            Matrix4x4 prev = GUI.matrix;
            GUIUtility.RotateAroundPivot(45, p);
            Gui.RoundRect(new Rect(p.x - 17, p.y - 3.5f, 20, 7), c, 3.5f);
            GUI.matrix = prev;
            GUIUtility.RotateAroundPivot(-50, p);
            Gui.RoundRect(new Rect(p.x - 3, p.y - 3.5f, 36, 7), c, 3.5f);
            GUI.matrix = prev;
        }

        /// <summary>
        /// Builds the completion sentence for a side quest. The checks run in order: craft or
        /// gather first (the wood flag picks the verb), then purify, then loot, and otherwise a
        /// kill.
        /// </summary>
        static string SqDoneWhat(SqDef q)
        {
            if (q.craft || q.gather) return (q.wood ? "Cortou " : "Minerou ") + q.count + "x " + q.what;
            if (q.purify) return "Purificou " + q.count + " pontos de corrupção";
            if (q.loot != null) return "Coletou " + q.count + "x " + q.loot;
            return "Derrotou " + q.count + " " + q.monster;
        }

        public static bool QuestGuideOn
        {
            get
            {
                // A guidePref below zero means the value has not been loaded yet. The first read
                // loads it from PlayerPrefs with a default of 1, meaning on.
                if (guidePref < 0) guidePref = PlayerPrefs.GetInt("Obsanix.QuestGuide", 1);
                return guidePref == 1;
            }
            // Each assignment writes the preference and calls PlayerPrefs.Save immediately.
            set { guidePref = value ? 1 : 0; PlayerPrefs.SetInt("Obsanix.QuestGuide", guidePref); PlayerPrefs.Save(); }
        }

        // ---- Quest navigation drawer ---------------------------------------------------

        GuideTarget GuideFor(string key)
        {
            // One GuideTarget per key is created on first request and then reused. This is what
            // lets at, prog, sky and pos carry over between frames for the re-anchor check.
            if (!guideCache.TryGetValue(key, out GuideTarget g)) guideCache[key] = g = new GuideTarget { key = key };
            return g;
        }

        /// <summary>Every tracked quest anchored to a world spot — the source for the world beacons, trails
        /// and on-screen markers. Rebuilt at most once per frame.</summary>
        List<GuideTarget> QuestTargets()
        {
            // A second call in the same frame returns the same list instance. Because the list is
            // cleared and refilled on the next frame's first call, callers must not hold it across
            // frames.
            if (guideFrame == Time.frameCount) return guideList;
            guideFrame = Time.frameCount;
            guideList.Clear();
            if (!player) return guideList;

            // During the opening, only the opening target is listed and the method returns before
            // any other source is added.
            if (inOpening)
            {
                GuideTarget o = GuideFor("main");
                o.main = true; o.craft = false; o.col = MainGold;
                o.title = OpeningTitle;
                o.ok = OpeningAnchor(out o.pos, out o.goal);
                o.count = 0; o.prog = 0;
                o.step = StepHint(o.pos, o.ok);
                guideList.Add(o);
                return guideList;
            }

            MqStep s = MqCur;
            if (s.kind != MqKind.End && !QuestHidden("main") && !QuestOff("main"))
            {
                GuideTarget t = GuideFor("main");
                t.main = true; t.craft = false; t.col = MainGold;
                t.title = s.title;
                t.ok = MainQuestAnchor(out t.pos, out t.goal);
                // A kill count is shown only while the main step is a Kill and mainState is not 2.
                // Otherwise count is 0.
                t.count = s.kind == MqKind.Kill && Save.mainState != 2 ? s.count : 0;
                t.prog = Save.mainProg;
                t.step = StepHint(t.pos, t.ok);
                // Kill phases are roaming hunts: no single spot to walk to, so the drawer gets a range ring
                // around the hunt area.
                t.area = 0f;
                // The hunt-area ring is set only for that same Kill case, outside the sky, and
                // when gen exists. In every other case area stays 0.
                if (s.kind == MqKind.Kill && Save.mainState != 2 && !inSky && gen != null)
                {
                    Vector2 c = MqHuntC(s.hunt);
                    t.area = MqHuntR;
                    t.areaC = new Vector3(c.x, 0f, c.y);
                }
                guideList.Add(t);
            }

            // Chronicle + Epic + field lines first — NEVER starve the big stories behind the 8-deep
            // side-quest scroll.
            ChronGuideTargets(guideList);
            EpicGuideTargets(guideList);
            FieldQuestTargets(guideList);

            // Side quests fill the list only up to 8 entries in total, counting the targets
            // already added. For example, if 6 entries are already present, at most two side
            // quests appear. CraftJourneyTargets runs after this loop and is not limited by this
            // check.
            for (int i = 0; i < Save.sqActive.Count && guideList.Count < 8; i++)
            {
                SqDef q = SqGet(Save.sqActive[i]);
                // Hidden or unknown quests are skipped, but i still indexes Save.sqActive, so
                // SqProg(i) and sqIndex stay aligned with the active list.
                if (q == null || QuestHidden("sq:" + q.id)) continue;
                GuideTarget t = GuideFor("sq:" + q.id);
                int prog = SqProg(i);
                t.main = false;
                t.craft = q.craft;
                t.col = q.craft ? CraftGreen : SideBlue;
                t.title = q.title;
                t.sqIndex = i;
                // Re-anchor on a timer and whenever the progress or the sky state changes.
                if (Time.unscaledTime - t.at > RollTime || t.prog != prog || t.sky != inSky) ComputeSideTarget(q, prog, t);
                // Once progress reaches the target count, count becomes 0.
                t.count = prog >= q.count ? 0 : q.count;
                t.step = StepHint(t.pos, t.ok);
                guideList.Add(t);
            }

            CraftJourneyTargets(guideList);
            return guideList;
        }

        /// <summary>0 = not needed, 1 = tracked quest still needed, 2 = main-quest hunt.</summary>
        int QuestMarkOf(Fighter f)
        {
            // Returns 0 for fighters without a monster definition, when the guide is off, inside
            // dungeons or the sky, and in any realm other than 0.
            if (!f || f.monsterDef == null || !QuestGuideOn || inDungeon || inSky || gen == null || gen.realm != 0) return 0;
            MonsterDef d = f.monsterDef;
            MqStep s = MqCur;
            if (s.kind == MqKind.Kill && Save.mainState == 1 && !QuestHidden("main") && !QuestOff("main"))
            {
                Vector2 c = MqHuntC(s.hunt);
                Vector3 p = f.transform.position;
                // During a main-quest hunt with mainState 1, any monster within MqHuntR of the
                // hunt centre (measured on the x/z plane) is marked 2, whatever its species. This
                // check takes priority over side-quest matches.
                if ((new Vector2(p.x, p.z) - c).magnitude <= MqHuntR) return 2;
            }
            for (int i = 0; i < Save.sqActive.Count; i++)
            {
                SqDef q = SqGet(Save.sqActive[i]);
                if (q == null || q.craft || q.gather || q.purify || QuestHidden("sq:" + q.id)) continue; // jobs / point quests aren't kills
                // A monster matches by definition id, or by sharing the quest's zone with a name
                // that begins with the quest's monster name followed by a space (ordinal
                // comparison). It is marked only while the quest's progress is below its count.
                if ((d.id == q.DefId || (d.zone == q.zone && d.name != null && q.monster != null && d.name.StartsWith(q.monster + " ", System.StringComparison.Ordinal)))
                    && SqProg(i) < q.count) return 1;
            }
            return 0;
        }

        /// <summary>Quests the player hid from tracking: they stay active, only their markers are suppressed.</summary>
        bool QuestHidden(string key) => key != null && Save.qHide != null && Save.qHide.Contains(key);

        /// <summary>
        /// The trackable keys are main, epic and legend, any key with the sq: or cp: prefix, and
        /// ch: or cj: keys whose goal is not "Concluída".
        /// </summary>
        static bool QuestTrackable(string key, string goal) =>
            key != null && (key == "main" || key == "epic" || key == "legend" || key.StartsWith("sq:", System.StringComparison.Ordinal)
                || key.StartsWith("cp:", System.StringComparison.Ordinal)
                || (key.StartsWith("ch:", System.StringComparison.Ordinal) && goal != "Concluída")
                || (key.StartsWith("cj:", System.StringComparison.Ordinal) && goal != "Concluída"));
        /// <summary>
        /// Removes the key if present and adds it otherwise. Resetting guideFrame and hiddenFrame
        /// forces the next calls to rebuild. sqAnchorQ is cleared, and the world save is written.
        /// </summary>
        void ToggleQuestHidden(string key)
        {
            Save.qHide ??= new List<string>();
            if (!Save.qHide.Remove(key)) Save.qHide.Add(key);
            guideFrame = -1; hiddenFrame = -1; sqAnchorQ = null; WorldSave.Save();
        }

        /// <summary>Place a side-quest guide target from its giver spot + the live quest state.</summary>
        void ComputeSideTarget(SqDef q, int p, GuideTarget t)
        {
            // Records the time, progress and sky state that the re-anchor check in QuestTargets
            // compares against. ok and area are reset first, so any early return leaves the target
            // unanchored unless a branch sets them.
            t.at = Time.unscaledTime;
            t.prog = p;
            t.sky = inSky;
            SideGiver giver = q.giver;
            bool done = p >= q.count;
            t.goal = SqGoal(q, p);
            t.ok = false;
            t.area = 0f;
            if (gen == null || gen.realm != 0) return; // other realms have no overworld map
            if (inSky) { t.pos = SkyDescend; t.ok = true; return; }       // in the sky: point at the way down
            // A finished quest points back to its giver. An unfinished craft or gather quest first
            // tries a resource anchor and falls back to the giver. If the giver's ok flag is
            // false, the target stays unanchored.
            if (done || q.craft || q.gather)
            {
                if (!done && CraftResAnchor(q, out Vector3 ra)) { t.pos = ra; t.ok = true; return; } // gathering happens in the field
                if (giver.ok) { t.pos = GiverPos(giver); t.ok = true; }
                return;
            }
            // Purify targets a corrupt well column, not a roaming species.
            if (q.purify) { t.ok = SqPurifyAnchor(q, out t.pos); return; }
            // The branches are tried in order: boss position, then a hunt spot with a 45-unit
            // ring, then the zone's shrine with a 90-unit ring. If nothing matches, ok stays false
            // and no marker appears.
            if (q.boss) { t.pos = gen.bossPos; t.ok = true; return; }
            if (HuntSpot(q.zone, q.DefId, out Vector3 sp)) { t.pos = sp; t.ok = true; t.area = 45f; t.areaC = sp; return; }
            for (int i = 0; i < gen.shrineZones.Length; i++) // no hunt spot found: the zone's shrine is the action spot
                if (gen.shrineZones[i] == q.zone) { t.pos = gen.shrines[i]; t.ok = true; t.area = 90f; t.areaC = t.pos; return; }
        }

        /// <summary>Extra instruction line when the target is a magic circle between the ground and the sky.</summary>
        string StepHint(Vector3 pos, bool ok)
        {
            // A squared distance under 4 means within 2 units of the descent circle or the tree
            // circle.
            if (!ok) return null;
            if (inSky && (pos - SkyDescend).sqrMagnitude < 4f) return "Desça pelo círculo mágico";
            if (!inSky && ((pos - WorldGen.TreeCircle).sqrMagnitude) < 4f) return "Suba pelo círculo mágico da árvore";
            return null;
        }

        bool GuideActive => QuestGuideOn && player && !inDungeon && !Cinematic && !BigPanel;

        void UpdateQuestGuideWorld()
        {
            // When the guide is inactive, list is null and every beacon is destroyed. Keys are
            // gathered into beaconDrop first because removing from the dictionary while
            // enumerating it would throw.
            List<GuideTarget> list = GuideActive ? QuestTargets() : null;
            Vector3 pp = player ? player.transform.position : Vector3.zero;
            float dt = Time.deltaTime;
            beaconDrop.Clear();
            foreach (var kv in beacons)
            {
                bool keep = false;
                if (list != null) foreach (GuideTarget t in list) if (t.key == kv.Key && t.ok) { keep = true; break; }
                if (!keep) beaconDrop.Add(kv.Key);
            }
            // The Unity object check skips calling Destroy on a beacon that is already destroyed.
            foreach (string k in beaconDrop) { if (beacons[k]) Destroy(beacons[k].gameObject); beacons.Remove(k); }
            if (list == null) return; // world marker pass is GuideActive-only
            trailT += dt;
            // Every tracked quest owns a lit crystal at its spot — a landmark you can walk
            // toward across the whole world, not just on the HUD.
            foreach (GuideTarget t in list)
            {
                if (!t.ok) continue;
                // A beacon is created, or re-created if it was destroyed, for each anchored
                // target.
                if (!beacons.TryGetValue(t.key, out QuestBeacon b) || !b) beacons[t.key] = b = QuestBeacon.Create(t.col, t.main);
                float fd = Combat.Flat(t.pos - pp).magnitude;
                // The height offset matches the one DrawQuestGuideHud projects, so the HUD icon
                // lines up with the beacon.
                b.Place(t.pos + Vector3.up * (t.main ? RippleSpeed : 3.3f), t.col, fd);
            }
            GuideTrail(list, pp);
        }

        /// <summary>Set-dressing: glowing sparks drift from the player toward the first three active markers as
        /// a direction cue. They start a little way off the player and stop short of the target. Skipped at
        /// PerfTier level 3 and up.</summary>
        void GuideTrail(List<GuideTarget> list, Vector3 pp)
        {
            if (PerfTier.Level >= 3) return;
            int n = 0;
            for (int i = 0; i < list.Count; i++)
            {
                GuideTarget t = list[i];
                if (!t.ok) continue;
                // n counts every anchored target in list order, including those later skipped for
                // being under 10 m away, so a nearby target still uses one of the three slots.
                if (n++ >= 3) break; // at most 3
                Vector3 to = Combat.Flat(t.pos - pp);
                float dist = to.magnitude;
                if (dist < 10f) continue;
                Vector3 dir = to / dist;
                // The trail ends 4 units short of the target and is capped at 30 units for the
                // main quest and 22 for others.
                float len = Mathf.Min(dist - 4f, t.main ? 30f : 22f);
                float sp = t.main ? 11f : 9f;
                float period = len + 6f;
                // The phase cycles with a period of len + 6, shifted by −2, and offset by n * 9 so
                // trails do not move in step. For example, with len 22 the phase runs from −2 to
                // 26, and sparks appear only between 1.5 and 22.
                float ph = Mathf.Repeat(trailT * sp + n * 9f, period) - 2f; // fade in just off the player, fade out before the target
                if (ph < 1.5f || ph > len) continue; // hard-blank the seam so the loop wrap never flickers
                using (NetSync.Local()) // set-dressing — local only, not replicated
                {
                    // Two motes are emitted 0.35 units apart along the trail.
                    for (int k = 0; k < 2; k++)
                    {
                        float d = ph - k * 0.35f;
                        Vector3 p = pp + dir * d;
                        p.y = GuideGroundY(p, pp.y) + 0.3f;                       // lay the trail with the terrain
                        Vector3 side = new Vector3(-dir.z, 0f, dir.x) * Random.Range(-0.12f, 0.12f); // faint lateral wander
                        Fx.Mote(p + side, Vector3.up * AltarStepRise, Color.Lerp(t.col, Color.white, .55f), t.col,
                            t.main ? .09f : .075f, .8f, 0f);
                    }
                }
            }
        }

        /// <summary>Ground height under a trail spark. Anything 8 m or more off the player's height is treated
        /// as scenery (roof, ledge) and the player's height is used instead.</summary>
        float GuideGroundY(Vector3 p, float refY)
        {
            if (inSky || gen == null) return refY;
            // Ground height is clamped to at least 1.
            float g = Mathf.Max(gen.Ground(p.x, p.z), 1f);
            if (Mathf.Abs(g - refY) >= 8f) return refY;
            return g;
        }

        /// <summary>HUD navigator: each tracked quest gets a crystal icon with the distance underneath; when the
        /// goal is off-screen the icon slides to the screen edge with chevrons. The main quest's icon is larger.</summary>
        void DrawQuestGuideHud()
        {
            if (!GuideActive || !cam) return;
            var list = QuestTargets();
            Vector3 pp = player.transform.position;
            stepTr.Clear();
            // Step hints are translated before Loc.Suspend is set. stepTr holds them in the same
            // order as list.
            for (int i = 0; i < list.Count; i++) stepTr.Add(list[i].step != null ? Loc.T(list[i].step) : null);
            bool ls = Loc.Suspend;
            Loc.Suspend = true; // HUD thread: never let this touch the sim-thread translation memos
            int ri = -1;
            float tg = Time.unscaledTime;
            int qOff = 0;
            foreach (GuideTarget t in list)
            {
                // ri is incremented before the ok check so it stays equal to the target's index in
                // list and in stepTr.
                ri++; if (!t.ok) continue;
                float fd = Combat.Flat(t.pos - pp).magnitude;
                // No marker is drawn within 5 units of the player.
                if (fd < 5f) continue;
                Vector3 aim = cam.WorldToScreenPoint(t.pos + Vector3.up * (t.main ? RippleSpeed : 3.3f));
                bool behind = aim.z < .1f;
                Vector2 rp = new Vector2(aim.x / Gui.Scale, (Screen.height - aim.y) / Gui.Scale);
                // A point behind the camera projects mirrored, so it is flipped through the screen
                // centre. A target behind the camera always takes the off-screen path.
                if (behind) rp = new Vector2(Gui.W - rp.x, Gui.H - rp.y);
                bool on = !behind && rp.x > EgAnimR && rp.x < Gui.W - EgAnimR && rp.y > EgAnimR && rp.y < Gui.H - EgAnimR;
                // For example, 1500 shows "1.5 km" and 742.4 shows "742 m".
                string d = fd >= 1000f ? (fd / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(fd) + " m";
                Color lit = Color.Lerp(t.col, Color.white, .45f);
                float rad = t.main ? 11f : 9f; // crystal half-width
                if (on)
                {
                    // Fades out as the player walks up to it.
                    float a = Mathf.Clamp01((fd - 25f) / 60f);
                    // Alpha is 0 at 25 units and 1 at 85 units, so at 55 units it is 0.5. Markers
                    // at or below 0.02 alpha are skipped.
                    if (a <= .02f) continue;
                    QuestCrystalIcon(rp, new Color(t.col.r, t.col.g, t.col.b, a), rad, tg + (t.main ? 0f : 1.3f));
                    Gui.Text(new Rect(rp.x - ExploreRadius, rp.y + rad * 1.6f, 140, 20f), d, 14, new Color(lit.r, lit.g, lit.b, a), TextAnchor.UpperCenter, 2);
                    if (stepTr[ri] != null) Gui.Text(new Rect(rp.x - (120), rp.y + rad * 1.6f + 17f, 240f, 20f), stepTr[ri], PHay, new Color(1f, 1f, 1f, RiftClose * a), TextAnchor.UpperCenter, 2);
                }
                else
                {
                    // Off-screen: project the bearing onto a centred inset rect EgAnimR in from every edge.
                    Vector2 center = new Vector2(Gui.W / 2f, Gui.H / 2f);
                    Vector2 d0 = rp - center;
                    if (d0.sqrMagnitude < 1f) d0 = Vector2.down;
                    float hx = Gui.W / 2f - EgAnimR, hy = Gui.H / 2f - EgAnimR;
                    // k scales the bearing until its larger relative component reaches the inset
                    // edge. For example, with hx 900, hy 480 and a bearing of (300, −400), k =
                    // min(3, 1.2) = 1.2, which pins the icon to the top edge.
                    float k = Mathf.Min(hx / Mathf.Max(Mathf.Abs(d0.x), .001f), hy / Mathf.Max(Mathf.Abs(d0.y), .001f));
                    // Each further off-screen pin in this frame is pushed 4 px lower.
                    Vector2 pin = center + d0 * k + new Vector2(0f, qOff * 4f); // fan stacked markers
                    qOff++;
                    QuestCrystalIcon(pin, t.col, rad, tg + (t.main ? 0f : 1.3f));
                    Vector2 toward = d0.normalized; // chevrons trail back toward the screen centre
                    Vector2 cb = pin + toward * (rad * 2.4f);
                    // Six squares step back toward the centre by RuneTrigger each, shrinking from
                    // 9 to 1.5 px and fading from 0.9 to 0.4 alpha.
                    for (int c = 0; c < 6; c++)
                    {
                        float s = 9f - c * 1.5f;
                        Vector2 cp = cb - toward * (c * RuneTrigger);
                        Gui.Rect(new Rect(cp.x - s / 2f, cp.y - s / 2f, s, s), new Color(t.col.r, t.col.g, t.col.b, .9f - c * .1f));
                    }
                    Gui.Text(new Rect(pin.x - ExploreRadius, pin.y + rad * 1.6f, 140, 20f), d, 14, lit, TextAnchor.UpperCenter, 2);
                }
            }
            // Restores the Loc.Suspend value saved before the loop.
            Loc.Suspend = ls;
        }

        /// <summary>True bottom of the quest tracker (y from top, pixels); a fixed estimate until it has been drawn.</summary>
        public float QuestTrackerBottom
        {
            get
            {
                // Once the tracker has been drawn, the stored positive value is used. Until then,
                // the estimate depends on CompactOn.
                if (questTrackerBottom > 0f) return questTrackerBottom;
                return (CompactOn ? 592f : 352f) + 126f;
            }
        }

        /// <summary>Button: leave the corruption event; a second click within 3 s confirms.</summary>
        void DrawLeaveCorruptionButton(Rect r)
        {
            Event e = Event.current;
            // The second click counts only within 3 s of the first. ready changes only the label.
            // Setting leaveCorruptAsk to −9 afterwards ensures the next click starts over.
            bool ready = corruptPhase == 3, confirmed = Time.unscaledTime - leaveCorruptAsk < 3f;
            bool hover = r.Contains(e.mousePosition) && !InputLocked;
            Color c = CorruptPurple;
            HudGlass.ReadablePanel(r, 12);
            Gui.RoundRect(r, new Color(c.r, c.g, c.b, confirmed ? .45f : hover ? .3f : .18f), 12);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, .9f), confirmed ? 2f : 1.3f, 12);
            string lbl = confirmed ? ready ? "CLIQUE DE NOVO PARA SAIR" : "CONFIRMAR: SAIR SEM RECOMPENSA" : "SAIR DA CORRUPÇÃO";
            Gui.TextFit(new Rect(r.x + 10, r.y, r.width - 20, r.height), lbl, 15, Color.white, TextAnchor.MiddleCenter, 1);
            // The event is consumed so no other control also reacts to the same click.
            if (e.type == EventType.MouseDown && e.button == 0 && hover)
            {
                e.Use();
                if (confirmed) { leaveCorruptAsk = -9f; LeaveCorruption(true); } else { leaveCorruptAsk = Time.unscaledTime; Sfx.Play(Snd.Click, .6f, .9f); }
            }
        }

        static void DrawQuestArea(Vector2 c, float rpx, bool hover)
        {
            // The radius is kept at 5 px or more. The rotating dots are drawn only when the radius
            // is above 14 px.
            if (rpx < 5f) rpx = 5f;
            Color g = QuestAreaGold;
            Rect oc = new Rect(c.x - rpx, c.y - rpx, rpx * 2f, rpx * 2f);
            Gui.RoundRect(oc, new Color(g.r, g.g, g.b, hover ? .2f : .11f), rpx);
            Gui.RoundFrame(oc, new Color(g.r, g.g, g.b, hover ? 1f : .85f), hover ? 3f : 2f, rpx);
            if (rpx <= 14f) return;
            // The dash count is about 0.35 per pixel of radius, clamped to 12–48, and only even
            // indices are drawn. At rpx 60 there are 21 dashes, so 11 dots appear, rotating at
            // 0.25 rad/s.
            int dashes = Mathf.Clamp(Mathf.RoundToInt(rpx * .35f), 12, 48);
            float t = Time.unscaledTime * .25f, ring = rpx - 6f;
            for (int i = 0; i < dashes; i += 2)
            {
                float th = t + (i / (float)dashes) * Mathf.PI * 2f;
                Vector2 p = c + new Vector2(Mathf.Cos(th), Mathf.Sin(th)) * ring;
                Gui.Rect(new Rect(p.x - 1.5f, p.y - 1.5f, 3, 3), new Color(1f, .92f, .6f, .75f));
            }
        }

        /// <summary>Button above LEAVE when inside a world dungeon: returns to the portal hall (cooldown 12 s).</summary>
        void DrawDungeonEntranceButton(Rect r)
        {
            Event e = Event.current;
            float now = Time.unscaledTime;
            bool confirmed = now - dungeonTpAsk < 3f;
            // cd is positive while the cooldown runs. Clicks during the cooldown are consumed but
            // ignored. A confirmed click starts a new 12 s cooldown.
            float cd = dungeonTpReady - now;
            bool hover = r.Contains(e.mousePosition) && !InputLocked;
            Color c = new Color(.32f, .66f, 1f);
            HudGlass.ReadablePanel(r, 12);
            Gui.RoundRect(r, new Color(c.r, c.g, c.b, confirmed ? .45f : hover && cd <= 0f ? .3f : .18f), 12);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, .9f), confirmed ? 2f : 1.3f, 12);
            string lbl = cd > 0f ? "VOLTAR À ENTRADA  (" + Mathf.CeilToInt(cd) + " s)"
                : confirmed ? "CLIQUE DE NOVO PARA IR" : "VOLTAR À ENTRADA";
            Gui.TextFit(new Rect(r.x + 10, r.y, r.width - 20, r.height), lbl, 15,
                cd > 0f ? new Color(1, 1, 1, .55f) : Color.white, TextAnchor.MiddleCenter, 1);
            if (!(e.type == EventType.MouseDown && e.button == 0 && hover)) return;
            e.Use();
            if (cd > 0f) return;
            if (confirmed) { dungeonTpAsk = -9f; dungeonTpReady = now + 12f; TeleportToDungeonEntrance(); }
            else { dungeonTpAsk = now; Sfx.Play(Snd.Click, .6f, .9f); }
        }

        void TeleportToDungeonEntrance()
        {
            // Runs only with a live player during a dungeon run. The emote is stopped and the
            // player stood up, then a warp effect plays at the old spot, the player teleports, and
            // a matching warp effect plays at dungeonStart.
            if (!player || !InDungeonRun) return;
            StopEmote();
            StandUp(false);
            Color c = new Color(.32f, .66f, 1f);
            WarpOut(player.transform.position, c);
            player.Teleport(dungeonStart);
            WarpIn(dungeonStart, c);
            // The camera is snapped to the new spot instead of following the player across the
            // jump.
            if (CameraRig.I) CameraRig.I.SnapTo(dungeonStart + Vector3.up, CameraRig.I.followDist);
            Sfx.Play(Snd.Portal, .7f, 1.15f, .03f);
        }
    }
}
