/*
 * Draws the match HUD with Unity's immediate-mode GUI and holds the small helpers that feed it.
 * OnGUI runs for every GUI event. It decays the flash timers on repaint, then draws either the
 * waiting or results screen, or the live layers in back-to-front order. AddFeed, AddFeedText and
 * AddDamageDir append to lists capped at six entries; DrawFeed and DrawDamageDirs read those lists
 * and age them out by unscaled time, so pausing time scale does not freeze them. SetMelee either
 * swaps the melee weapon at once or parks the choice in pendingMelee, which DrawWeapons then
 * shows. Seg and Side are plain 2D geometry helpers.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class DuelMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Projects point (u,v) onto segment a→b. t is the unclamped projection parameter and d is
        /// the distance to the closest point on the segment, using t clamped to 0..1. Example:
        /// point (1,1) and segment (0,0)→(2,0) give a=2, b=0, c=4, t=0.5, closest point (1,0) and
        /// d=1.
        /// </summary>
        static void Seg(float u, float v, float ax, float ay, float bx, float by, out float t, out float d)
        {
            float a = bx - ax, b = by - ay, c = a * a + b * b;
            t = ((u - ax) * a + (v - ay) * b) / c;
            float cx = ax + a * Mathf.Clamp01(t), cy = ay + b * Mathf.Clamp01(t);
            d = Mathf.Sqrt((u - cx) * (u - cx) + (v - cy) * (v - cy));
        }

        /// <summary>
        /// Returns the 2D cross product of a→b with a→(u,v), whose sign tells which side of the
        /// line the point lies on. Example: a=(0,0), b=(1,0), point (0,1) gives 1·1−0·0 = 1, which
        /// is positive.
        /// </summary>
        static float Side(float u, float v, float ax, float ay, float bx, float by)
        {
            return (bx - ax) * (v - ay) - (by - ay) * (u - ax);
        }

        /// <summary>
        /// An out-of-range weapon index, such as the negative values checked here, gets the
        /// fallback label. A null killer, or a victim who killed themselves, leaves the killer text
        /// empty. The line is flagged as mine when the local duelist is on either side.
        /// </summary>
        void AddFeed(Duelist killer, Duelist victim, int weapon)
        {
            string w = weapon >= 0 && weapon < WeaponNames.Length ? WeaponNames[weapon] : "Queda";
            killFeed.Add(new FeedLine
            {
                a = killer != null && killer != victim ? killer.name : "", b = victim.name, w = w,
                ca = killer != null ? killer.color : HudDim, cb = victim.color,
                t = Time.unscaledTime, mine = killer == me || victim == me
            });
            // Keeps at most six lines by dropping the oldest; DrawFeed only hides expired lines
            // and never removes them.
            if (killFeed.Count > 6) killFeed.RemoveAt(0);
        }

        void AddFeedText(string text)
        {
            // The empty weapon string is what makes DrawFeed render this as a single right-aligned
            // text row instead of a killer/weapon/victim row.
            killFeed.Add(new FeedLine { a = "", b = text, w = "", ca = HudDim, cb = HudDim,
                t = Time.unscaledTime });
            if (killFeed.Count > 6) killFeed.RemoveAt(0);
        }

        void AddDamageDir(Vector3 from)
        {
            dmgDirs.Add(new DmgDir { from = from, t = Time.unscaledTime });
            // DrawDamageDirs removes entries after 1.4 s; this cap only bounds bursts.
            if (dmgDirs.Count > 6) dmgDirs.RemoveAt(0);
        }

        void SetMelee(int m)
        {
            // Only indices 0 and 1 are valid melee choices, so for example 5 becomes 1. The
            // preference is saved even when there is no local duelist yet.
            m = Mathf.Clamp(m, 0, 1);
            prefMelee = m;
            SavePrefs();
            if (me == null) return;
            // A swap counts as quiet during the pre-match countdown, during the duel round's
            // opening phase (game 2, phase 0), or while alive with a lastHurtT below -50 within 4
            // s of the last spawn.
            bool quiet = (Counting || (game == 2 && roundPhase == 0)) ||
                         (me.alive && me.lastHurtT < -50f && matchT - lastSpawnT < 4f);
            // A quiet swap while alive applies now: it rebuilds the arms model and resets atkT so
            // no attack carries over from the old weapon.
            if (quiet && me.alive)
            {
                me.melee = m;
                pendingMelee = -1;
                RebuildArms(me);
                me.atkT = -1f;
                Toast(WeaponNames[m].ToUpperInvariant(), Gui.Accent, 1f);
            }
            else if (me.melee != m)
            {
                // Otherwise a different weapon is queued for the next spawn. Picking the weapon
                // already held clears any queued choice.
                pendingMelee = m;
                Toast("Vale no próximo renascimento", HudWhite, 1.6f);
            }
            else pendingMelee = -1;
        }

        // ------------------------------------------------------------------ HUD

        void OnGUI()
        {
            // OnGUI fires several times per frame (layout, input, repaint), so anything stateful
            // below is guarded to repaint only.
            if (!running) return;
            Gui.Begin();
            Event e = Event.current;
            float dt = Time.unscaledDeltaTime;
            // The decay runs once per frame on repaint so fades do not speed up with the number of
            // GUI events. At full strength hitMarkT clears in 0.25 s and hurtT in 0.625 s.
            if (e.type == EventType.Repaint)
            {
                hitMarkT = Mathf.MoveTowards(hitMarkT, 0f, dt * 4f);
                hurtT = Mathf.MoveTowards(hurtT, 0f, dt * 1.6f);
                cancelShowT = Mathf.MoveTowards(cancelShowT, 0f, dt * 1.6f);
            }
            // cursor menus keep polling the pad while they are open
            if (paused || loadoutOpen || st == St.Results) InputUtil.PadUiFrame = Time.frameCount;

            // The waiting and results screens replace the HUD entirely; nothing else draws for
            // those states.
            if (st == St.Idle || st == St.Joining) { DrawWaiting(); return; }
            if (st == St.Results)
            {
                if (minigame) DrawMiniEnd();
                else DrawResults();
                return;
            }
            DrawScreenFx();
            // Being alive also requires membership in duelists, so a local player not in the match
            // is treated as a spectator.
            bool alive = me != null && me.alive && duelists.Contains(me);
            if (alive)
            {
                DrawCrosshair();
                DrawHitMarker();
                DrawDamageDirs();
            }
            DrawNameplates();
            // Game 2 is the round-based duel with its own top bar; minigames use a kills-only
            // panel.
            if (game == 2) DrawDuelTop();
            else if (!minigame) DrawTop();
            else DrawMiniTop();
            DrawFeed();
            if (alive) { DrawVitals(); DrawWeapons(); DrawCancelPop(); }
            else if (me != null && duelists.Contains(me) && !me.alive && game != 2) DrawDeath();
            else if (me == null || !duelists.Contains(me))
                Gui.Text(new Rect(0, Gui.H - 70, Gui.W, 26), "Assistindo ao duelo  •  clique para trocar de duelista", 16, HudDim, TextAnchor.MiddleCenter, 1);
            DrawToast();
            // The pre-match countdown runs on negative matchT, so -matchT is the seconds left. The
            // duel uses negative roundT the same way during phase 0.
            if (Counting && game != 2) DrawCountdown(-matchT);
            if (game == 2 && roundPhase == 0 && roundT < 0f) DrawCountdown(-roundT);
            // The controls hint shows from 4 s before start until 7 s into the match.
            if (alive && matchT < 7f && matchT > -4f && !minigame) DrawControlsHint();
            if (InputUtil.KeyHeld(AVKey.Tab) || InputUtil.PadHeld(InputUtil.PadBtn.Select))
                if (!paused) DrawBoard(false);
            // Loadout and pause draw last so they sit on top of every HUD layer.
            if (loadoutOpen) DrawLoadout();
            if (paused) DrawPause();
        }

        void DrawScreenFx()
        {
            // red vignette on hurt + heartbeat when low
            if (hurtT > 0.01f)
            {
                Color c = new Color(0.8f, NetRate, InterpDelay, 0.35f * hurtT);
                float fb = 70;
                Gui.Rect(new Rect(0, 0, Gui.W, fb), c);
                Gui.Rect(new Rect(0, Gui.H - fb, Gui.W, fb), c);
                Gui.Rect(new Rect(0, fb, fb, Gui.H - fb * 2), c);
                Gui.Rect(new Rect(Gui.W - fb, fb, fb, Gui.H - fb * 2), c);
            }
            // The heartbeat alpha swings between 0.04 and 0.20 at 6 rad/s, about one beat per
            // second.
            if (me != null && me.alive && me.hp < 30f)
            {
                float pulse = 0.12f + 0.08f * Mathf.Sin(Time.unscaledTime * 6f);
                Gui.Rect(new Rect(0, 0, Gui.W, 30), new Color(0.8f, 0, InterpDelay, pulse));
                Gui.Rect(new Rect(0, Gui.H - 30, Gui.W, 30), new Color(0.8f, 0, InterpDelay, pulse));
            }
        }

        /// <summary>
        /// Converts an angular half-spread into screen units using the camera's vertical FOV, which
        /// matches dividing by Gui.H. Example: 5° at the 70° fallback gives tan 5°/tan 35° ≈ 0.125,
        /// which is 67.5 units when Gui.H is 1080.
        /// </summary>
        float SpreadPx(float deg)
        {
            float fov = cam != null ? cam.fieldOfView : 70f;
            return Mathf.Tan(deg * Mathf.Deg2Rad) / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad) * (Gui.H * 0.5f);
        }

        void DrawCrosshair()
        {
            float cx = Gui.W * 0.5f, cy = Gui.H * 0.5f;
            Color line = crossEnemy ? HudRed : HudWhite;
            Color shadow = new Color(0, 0, 0, 0.45f);
            // Slot 1 is the shotgun (WeaponNames[2] in DrawWeapons); any other slot draws the
            // melee diamond.
            if (me.slot == 1)
            {
                // shotgun: a ring of pellets at real spread
                const int pel = 12;
                // Clamped so a tiny spread stays visible and a wide FOV cannot push the ring off
                // screen.
                float rr = Mathf.Clamp(SpreadPx(ShotSpread), 10f, 120f);
                for (int i = 0; i < pel; i++)
                {
                    float a = i * Mathf.PI * 2f / ResultsWait;
                    Vector2 p = new Vector2(cx + Mathf.Cos(a) * rr, cy + Mathf.Sin(a) * rr);
                    Gui.RoundRect(new Rect(p.x - 2.5f, p.y - 2.5f, 5, 5), shadow, 2.5f);
                    Gui.RoundRect(new Rect(p.x - 2, p.y - 2, 4, 4), line, 2);
                }
                // pump ready sweep
                float ready = me.fireCd > 0 ? 1f - Mathf.Clamp01(me.fireCd / PumpTime) : 1f;
                if (ready < 1f)
                {
                    // Dots start at the top (−π/2 with GUI y pointing down) and fill clockwise.
                    // Example: ready 0.5 rounds to 8 of 16 dots, which is half the circle.
                    int segc = Mathf.RoundToInt(ready * 16);
                    for (int i = 0; i < segc; i++)
                    {
                        float a = -Mathf.PI * 0.5f + i * Mathf.PI * 2f / 16f;
                        Vector2 p = new Vector2(cx + Mathf.Cos(a) * (rr + 9), cy + Mathf.Sin(a) * (rr + 9));
                        Gui.RoundRect(new Rect(p.x - 1.5f, p.y - 1.5f, 3, 3), new Color(1f, 0.7f, DashLen, 0.8f), 1.5f);
                    }
                }
            }
            else
            {
                // guard brackets around the blade when blocking
                if (me.guard)
                {
                    Gui.RoundFrame(new Rect(cx - CounterDmg, cy - CounterDmg, 28, 28), new Color(0.75f, 0.9f, 1f, 0.9f), 2f, 6f);
                    // parry window glow
                    if (me.guardT <= 0.24f) Gui.RoundFrame(new Rect(cx - 20, cy - 20, 40, 40), new Color(1f, PumpTime, 0.35f, 0.9f), 2f, 9f);
                }
                // The diamond is three stacked rotated squares: a shadow, the coloured outline,
                // and a dark core.
                RotRect(new Rect(cx - 6, cy - 6, ResultsWait, ResultsWait), ShotRange, new Vector2(cx, cy), shadow);
                RotRect(new Rect(cx - 4.5f, cy - 4.5f, 9, 9), ShotRange, new Vector2(cx, cy), line);
                RotRect(new Rect(cx - 2, cy - 2, 4, 4), ShotRange, new Vector2(cx, cy), new Color(0, 0, 0, 0.6f));
            }
            // The centre dot is drawn for every weapon and turns red with the rest when crossEnemy
            // is set.
            Gui.RoundRect(new Rect(cx - 1.5f, cy - 1.5f, 3, 3), line, 1.5f);
        }

        static void RotRect(Rect r, float deg, Vector2 pivot, Color c)
        {
            // Only repaint draws pixels; other events would just pay for the matrix work.
            if (Event.current.type != EventType.Repaint) return;
            Matrix4x4 old = GUI.matrix;
            // The pivot is scaled by Gui.Scale because GUI.matrix works in screen pixels while
            // rects are in Gui units.
            Vector3 p = new Vector3(pivot.x * Gui.Scale, pivot.y * Gui.Scale, 0);
            // Applied right to left: old first maps Gui units to pixels, then the pivot moves to
            // the origin, rotates about Z and moves back. Without the translate pair the rect
            // would spin around the screen corner.
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, deg), Vector3.one)
                       * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * old;
            Gui.Rect(r, c);
            // Restored so later draws are not rotated.
            GUI.matrix = old;
        }

        void DrawHitMarker()
        {
            if (hitMarkT <= 0.01f) return;
            float cx = Gui.W * 0.5f, cy = Gui.H * 0.5f;
            Color c = hitMarkKill ? new Color(1f, 0.25f, 0.25f, hitMarkT) : new Color(1, 1, 1, hitMarkT);
            // The ticks drift outward from 9 to 15 units as hitMarkT fades from 1 to 0.
            float off = 9f + (1f - hitMarkT) * 6f;
            float len = hitMarkKill ? CounterDmg : 10f;
            for (int i = 0; i < 4; i++)
            {
                float deg = ShotRange + i * 90f;
                Vector2 dir = new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad));
                // Each tick is centred half its length beyond the offset, so its inner end sits
                // exactly at off.
                Vector2 mid = new Vector2(cx, cy) + dir * (off + len * 0.5f);
                RotRect(new Rect(mid.x - len * 0.5f, mid.y - 1.5f, len, 3), deg, mid, c);
            }
        }

        void DrawDamageDirs()
        {
            if (me == null || cam == null) return;
            float now = Time.unscaledTime;
            float cx = Gui.W * 0.5f, cy = Gui.H * 0.5f;
            // Iterates backwards so RemoveAt does not skip the next entry.
            for (int i = dmgDirs.Count - 1; i >= 0; i--)
            {
                float age = now - dmgDirs[i].t;
                if (age > 1.4f) { dmgDirs.RemoveAt(i); continue; }
                Vector3 to = Combat.Flat(dmgDirs[i].from - me.pos);
                // Hits from almost exactly the player's position have no usable direction and are
                // skipped.
                if (to.sqrMagnitude < 0.01f) continue;
                // The signed angle about world up from the flattened camera forward is positive
                // when the hit comes from the right.
                float deg = Vector3.SignedAngle(Combat.Flat(cam.transform.forward), to, Vector3.up);
                float a = 1f - age / 1.4f;
                // direction of the hit RELATIVE to where you're looking, around the
                // crosshair — top = ahead, bottom = behind, left/right = your side.
                Vector2 off = new Vector2(Mathf.Sin(deg * Mathf.Deg2Rad), -Mathf.Cos(deg * Mathf.Deg2Rad));
                Vector2 p = new Vector2(cx, cy) + off * 120f;
                RotRect(new Rect(p.x - LvR, p.y - 4, 44, 8), deg, p, new Color(1f, 0.2f, 0.2f, 0.7f * a));
            }
        }

        void DrawNameplates()
        {
            if (cam == null) return;
            foreach (var d in duelists)
            {
                if (d == me || !d.alive || d.go == null) continue;
                bool friend = me != null && !Enemy(me, d);
                Vector3 wp = d.pos + Vector3.up * 2.3f;
                Vector3 s = cam.WorldToScreenPoint(wp);
                // A z value of 0.2 or less means behind or at the camera; past 60 units no plate
                // is drawn.
                if (s.z <= 0.2f || s.z > 60f) continue;
                // enemy names show only at close range or under the crosshair;
                // your team's names show at any range
                bool revealed = d == crossTarget || s.z <= CounterDmg;
                if (!friend && !revealed) continue;
                Vector3 eye = cam.transform.position;
                // Occluded duelists are hidden unless they are the crosshair target, which shows
                // through walls.
                bool clear = LineClear(eye, wp);
                if (!clear && d != crossTarget) continue;
                // WorldToScreenPoint has its origin at the bottom-left and uses pixels, so y is
                // flipped and both axes are divided into Gui units.
                float x = s.x / Gui.Scale, y = (Screen.height - s.y) / Gui.Scale;
                int size = s.z < LungeSpeed ? 16 : 14;
                // Enemy names are pulled 35% toward red; teammates keep their own colour.
                Color col = friend ? d.color : Color.Lerp(d.color, HudRed, 0.35f);
                Gui.Text(new Rect(x - 120, y - Gravity, 240, LvR), d.name, size, col, TextAnchor.MiddleCenter, 1);
                Rect hp = new Rect(x - 26, y, 52, 5);
                Gui.Rect(hp, new Color(0, 0, 0, 0.55f));
                Gui.Rect(new Rect(hp.x, hp.y, hp.width * Mathf.Clamp01(d.hp / MaxHp), hp.height), friend ? col : HudRed);
                if (d.guard) Gui.Text(new Rect(x - 60, y + 6, 120, 18), "DEFESA", 11, new Color(0.75f, 0.9f, 1f), TextAnchor.MiddleCenter, 1);
            }
        }

        void DrawTop()
        {
            Rect box = new Rect(Gui.W * 0.5f - 170, 16, 340, 64);
            Gui.RoundRect(box, HudPanel, CounterDmg);
            // During the countdown matchT is negative, so the clock holds the full timeLimit until
            // play starts.
            float left = timeLimit - Mathf.Max(0, matchT);
            Gui.Text(new Rect(box.x, box.y + 4, box.width, 30), Clock(left), 26, HudWhite, TextAnchor.MiddleCenter, 2);
            if (Teams)
            {
                // The box is split into equal columns, one score per team.
                float seg = box.width / teamCount;
                for (int t = 0; t < teamCount; t++)
                    Gui.Text(new Rect(box.x + seg * t, box.y + 34, seg, Gravity), teamScore[t].ToString(), 20, teamColors[t], TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(box.x, box.yMax + 2, box.width, 18), "Primeiro a " + ScoreLimit + " abates", 12, HudDim, TextAnchor.MiddleCenter, 1);
            }
            else
            {
                Duelist lead = BySeat(LeaderSeat());
                if (lead != null)
                    Gui.Text(new Rect(box.x, box.y + 34, box.width, Gravity), lead.name + "  " + lead.kills + "/" + ScoreLimit, 16, lead.color, TextAnchor.MiddleCenter, 1);
                // A second line shows your own kills only when someone else leads.
                if (me != null && lead != me)
                    Gui.Text(new Rect(box.x, box.yMax + 2, box.width, 18), "Você: " + me.kills, 13, HudWhite, TextAnchor.MiddleCenter, 1);
            }
        }

        void DrawMiniTop()
        {
            if (me == null) return;
            Rect r = new Rect(Gravity, 110, 200, 40);
            Gui.RoundRect(r, HudPanel, 10);
            Gui.Text(new Rect(r.x + ResultsWait, r.y, r.width - Gravity, r.height), "Abates: " + me.kills, 18, HudWhite, TextAnchor.MiddleLeft, 1);
        }

        void DrawDuelTop()
        {
            Duelist s0 = null, s1 = null;
            // The first two duelists in list order take the left and right bars; any others are
            // not shown here.
            foreach (var d in duelists) { if (s0 == null) s0 = d; else if (s1 == null) s1 = d; }
            if (s0 == null) return;
            float w = Mathf.Min(520f, Gui.W * 0.36f);
            float y = LvR;
            DuelBar(new Rect(Gui.W * 0.5f - 60 - w, y, w, 26), s0, false);
            if (s1 != null) DuelBar(new Rect(Gui.W * 0.5f + 60, y, w, 26), s1, true);
            // center: round counter + big round timer
            Rect r = new Rect(Gui.W * 0.5f - 52, y - 8, 104, 60);
            Gui.RoundRect(r, HudPanel, ResultsWait);
            // Phase 1 counts down, phase 0 shows the full RoundTime, and any other phase shows 0.
            float left = roundPhase == 1 ? RoundTime - roundT : (roundPhase == 0 ? RoundTime : 0);
            // Rounds up and turns red below 10 s in phase 1. Example: 9.2 s left shows a red 10.
            Gui.Text(new Rect(r.x, r.y + 2, r.width, 34), Mathf.CeilToInt(Mathf.Max(0, left)).ToString(), 30,
                left < 10f && roundPhase == 1 ? HudRed : HudWhite, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(r.x, r.y + 36, r.width, 18), "RODADA " + roundNo, 12, Gui.Accent, TextAnchor.MiddleCenter, 1);
        }

        void DuelBar(Rect r, Duelist s, bool right)
        {
            Gui.RoundRect(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), new Color(0, 0, 0, 0.55f), 8);
            float k = Mathf.Clamp01(s.hp / MaxHp);
            // The colour runs from red at 0 hp to the duelist's colour lightened 15% at full hp.
            Color col = Color.Lerp(HudRed, Color.Lerp(s.color, Color.white, 0.15f), k);
            float w = r.width * k;
            // The left bar anchors at its right edge and the right bar at its left edge, so both
            // drain away from the centre timer.
            Rect fill = right ? new Rect(r.x, r.y, w, r.height) : new Rect(r.xMax - w, r.y, w, r.height);
            Gui.Rect(fill, col);
            Gui.Rect(new Rect(right ? r.x : r.xMax - w, r.y, w, r.height * 0.35f), new Color(1, 1, 1, 0.2f));
            Gui.Text(new Rect(r.x + 8, r.y + r.height + 4, r.width - 16, LvR), s.name + (s == me ? "  (você)" : ""), 16, s.color, right ? TextAnchor.UpperRight : TextAnchor.UpperLeft, 1);
            // round wins: little diamonds
            for (int i = 0; i < roundsToWin; i++)
            {
                // The diamonds start next to the centre on both sides and step outward. Filled
                // ones count roundWins toward roundsToWin.
                float ix = right ? r.x + 8 + i * LvR : r.xMax - LvR - i * LvR;
                Color c = i < s.roundWins ? Gui.Accent : new Color(1, 1, 1, 0.25f);
                RotRect(new Rect(ix, r.y + r.height + 30, ResultsWait, ResultsWait), ShotRange, new Vector2(ix + 6, r.y + r.height + 36), c);
            }
        }

        void DrawFeed()
        {
            float top = minigame ? 160f : 20f;
            float now = Time.unscaledTime;
            // Newest lines come first; each drawn line moves the next one 30 units down.
            for (int i = killFeed.Count - 1; i >= 0; i--)
            {
                FeedLine f = killFeed[i];
                float age = now - f.t;
                // Expired lines are skipped but remain in the list until AddFeed drops them.
                if (age > 6f) continue;
                // Fades out over the last 0.6 s of the 6 s life. Example: age 5.7 gives 0.5.
                float aFade = Mathf.Clamp01((6f - age) / 0.6f);
                float w = 380f, x = Gui.W - w - 20, y = top;
                Rect bg = new Rect(x, y, w, 26);
                Gui.RoundRect(bg, new Color(0.04f, 0.04f, 0.09f, (f.mine ? 0.75f : 0.5f) * aFade), 8);
                // Lines involving the local player get a darker backing and a warm frame.
                if (f.mine) Gui.RoundFrame(bg, new Color(1f, 0.82f, DashLen, 0.6f * aFade), 1.2f, 8);
                if (string.IsNullOrEmpty(f.w))
                    Gui.Text(new Rect(x + 10, y, w - 20, 26), f.b, 14, new Color(1, 1, 1, 0.8f * aFade), TextAnchor.MiddleRight, 1);
                else
                {
                    Gui.Text(new Rect(x + 10, y, 150, 26), f.a, 14, new Color(f.ca.r, f.ca.g, f.ca.b, aFade), TextAnchor.MiddleRight, 1);
                    Gui.Text(new Rect(x + 164, y, 70, 26), f.w, 11, new Color(1f, PumpTime, 0.6f, aFade), TextAnchor.MiddleCenter, 1);
                    Gui.Text(new Rect(x + 238, y, 132, 26), f.b, 14, new Color(f.cb.r, f.cb.g, f.cb.b, aFade), TextAnchor.MiddleLeft, 1);
                }
                top += 30;
            }
        }

        void DrawVitals()
        {
            Rect box = new Rect(28, Gui.H - 112, 340, 86);
            Gui.RoundRect(box, HudPanel, CounterDmg);
            Gui.RoundFrame(box, new Color(1, 1, 1, 0.12f), 1.2f, CounterDmg);
            float k = Mathf.Clamp01(me.hp / MaxHp);
            Rect bar = new Rect(box.x + 16, box.y + 16, box.width - 32, 20);
            // Colour blends from orange to green with health and switches to flat red below the
            // DashLen fraction.
            Gui.Bar(bar, k, k < DashLen ? HudRed : Color.Lerp(new Color(1, 0.55f, 0.4f), new Color(0.45f, 1f, 0.6f), k), new Color(0, 0, 0, 0.5f), -1f);
            Gui.Text(new Rect(bar.x, bar.y - 1, bar.width - 6, bar.height), Mathf.CeilToInt(me.hp).ToString(), 16, HudWhite, TextAnchor.MiddleRight, 1);
            // cooldown pips
            float py = box.y + 48f;
            // The dash pip refills as dashCd falls from 0.42. It is lit only off cooldown and when
            // grounded or the air dash is still unused.
            Pip(new Rect(box.x + 16, py, 92, Gravity), "INVESTIDA", me.dashCd <= 0 ? 1f : 1f - Mathf.Clamp01(me.dashCd / 0.42f), me.dashCd <= 0 && (me.grounded || !me.airDashUsed));
            // The double-jump pip is binary: full when grounded or no air jumps have been used.
            Pip(new Rect(box.x + 116, py, 92, Gravity), "PULO DUPLO", (me.grounded || me.airJumps == 0) ? 1f : 0f, me.grounded || me.airJumps == 0);
            // A non-negative wallT means a wall run or climb is in progress. The pip drains over
            // 0.42 s when climbing, otherwise over WallRunMax, and stays unlit and full while off
            // the wall.
            Pip(new Rect(box.x + 216, py, 108, Gravity), "PAREDE", me.wallT >= 0 ? 1f - Mathf.Clamp01(me.wallT / (me.wallClimb ? 0.42f : WallRunMax)) : 1f, me.wallT >= 0);
            if (me.stunT > 0) Gui.Text(new Rect(box.x, box.y - 30, box.width, 26), "TONTO!", 20, new Color(1f, PumpTime, 0.35f), TextAnchor.MiddleLeft, 2);
        }

        void Pip(Rect r, string label, float k, bool on)
        {
            // Draws a dark track, fills it to k clamped to 0..1, and dims the label while
            // unavailable.
            Gui.RoundRect(r, new Color(0, 0, 0, 0.45f), 6);
            Gui.RoundRect(new Rect(r.x, r.y, r.width * Mathf.Clamp01(k), r.height), on ? new Color(0.45f, PumpTime, 1f, 0.55f) : new Color(1, 1, 1, 0.12f), 6);
            Gui.Text(r, label, 11, on ? HudWhite : HudDim, TextAnchor.MiddleCenter, 1);
        }

        void DrawWeapons()
        {
            float bw = 230f, bh = 54f;
            // Two slots are stacked upward from the bottom-right with an 8-unit gap.
            float x = Gui.W - bw - 28, y = Gui.H - bh * 2 - 40;
            for (int i = 0; i < 2; i++)
            {
                Rect r = new Rect(x, y + i * (bh + 8), bw, bh);
                bool on = me.slot == i;
                Gui.RoundRect(r, on ? new Color(InterpDelay, 0.08f, 0.16f, 0.82f) : new Color(0.04f, 0.04f, 0.09f, 0.5f), ResultsWait);
                if (on) Gui.RoundFrame(r, Gui.Accent, 1.6f, ResultsWait);
                Gui.Text(new Rect(r.x + 10, r.y + 4, Gravity, 20), (i + 1).ToString(), 13, HudDim, TextAnchor.UpperLeft, 1);
                // Slot 0 shows the chosen melee weapon (index 0 or 1) and slot 1 always shows
                // index 2.
                string name = i == 0 ? WeaponNames[me.melee] : WeaponNames[2];
                Gui.Text(new Rect(r.x + 32, r.y + 4, r.width - 40, LvR), name, 16, on ? HudWhite : HudDim, TextAnchor.UpperLeft, 1);
                if (i == 1)
                {
                    // shell pips
                    for (int s = 0; s < 6; s++)
                    {
                        Rect pip = new Rect(r.x + 34 + s * 18, r.y + 30, ResultsWait, 16);
                        Gui.RoundRect(pip, s < me.shells ? new Color(0.95f, 0.32f, 0.25f, on ? 1 : 0.6f) : new Color(1, 1, 1, 0.12f), 3);
                        if (s < me.shells) Gui.Rect(new Rect(pip.x, pip.yMax - 4, pip.width, 4), new Color(0.9f, 0.75f, 0.35f, on ? 1 : 0.6f));
                    }
                    // The reload text replaces the pump bar. The bar only appears while the
                    // shotgun is held and fireCd is still counting.
                    if (me.reloadT >= 0) Gui.Text(new Rect(r.x + 34, r.y + 28, r.width - 44, 20), "RECARREGANDO", 12, Gui.Accent, TextAnchor.MiddleRight, 1);
                    else if (on && me.fireCd > 0) Gui.Bar(new Rect(r.x + 150, r.y + 34, 66, 6), 1f - Mathf.Clamp01(me.fireCd / PumpTime), new Color(1f, 0.7f, DashLen), new Color(0, 0, 0, 0.4f), -1f);
                }
                else
                {
                    string st = me.guard ? "DEFENDENDO" : me.Attacking ? "GOLPE " + me.atkStep : "botão direito: defesa";
                    Gui.Text(new Rect(r.x + 32, r.y + 28, r.width - 40, 20), st, 12, me.guard ? new Color(0.75f, 0.9f, 1f) : HudDim, TextAnchor.UpperLeft, 1);
                }
            }
            // Shows the weapon queued by SetMelee until the next spawn applies it.
            if (pendingMelee >= 0)
                Gui.Text(new Rect(x, y - Gravity, bw, 20), "próxima: " + WeaponNames[pendingMelee], 12, Gui.Accent, TextAnchor.MiddleRight, 1);
        }

        void DrawCancelPop()
        {
            if (cancelShowT <= 0.01f) return;
            // Stays fully opaque until cancelShowT drops below about 0.67, then fades linearly.
            float a = Mathf.Clamp01(cancelShowT * 1.5f);
            Rect r = new Rect(Gui.W * 0.5f - 160, Gui.H * 0.5f + 46, 320, 30);
            // A fresh random jitter each call makes the two coloured copies shake apart before the
            // white text is drawn on top.
            float sh = Random.Range(-2f, 2f) * a;
            Gui.Text(new Rect(r.x + 2 + sh, r.y, r.width, r.height), "CANCELADO!", 20, new Color(1f, DashLen, 0.9f, 0.7f * a), TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(r.x - 2 - sh, r.y, r.width, r.height), "CANCELADO!", 20, new Color(DashLen, 1f, 1f, 0.7f * a), TextAnchor.MiddleCenter, 0);
            Gui.Text(r, "CANCELADO!", 20, new Color(1, 1, 1, a), TextAnchor.MiddleCenter, 1);
        }

        void DrawDeath()
        {
            // A missing killer, or the player themselves, gives the generic fall message.
            Duelist killer = BySeat(me.killer);
            float left = Mathf.Max(0, me.respawnAt - matchT);
            Rect box = new Rect(Gui.W * 0.5f - 260, Gui.H * 0.64f, 520, 90);
            Gui.RoundRect(box, HudPanel, 16);
            string msg = killer != null && killer != me ? "Derrubado por " + killer.name : "Você caiu";
            Gui.Text(new Rect(box.x, box.y + 10, box.width, 30), msg, 22, killer != null && killer != me ? killer.color : HudWhite, TextAnchor.MiddleCenter, 2);
            // The countdown is shown only when under 900 s, so a respawnAt far in the future shows
            // no timer.
            if (left < 900f) Gui.Text(new Rect(box.x, box.y + 48, box.width, 26), "voltando em " + Mathf.CeilToInt(left), 16, HudDim, TextAnchor.MiddleCenter, 1);
        }

        void DrawToast()
        {
            // No toast is drawn once toastUntil passes or when the text is empty.
            if (string.IsNullOrEmpty(toast) || Time.unscaledTime > toastUntil) return;
            float age = Time.unscaledTime - toastStart;
            // Alpha is the remaining time divided by DashLen, clamped, so the toast fades over
            // that last stretch.
            float left = Mathf.Clamp01((toastUntil - Time.unscaledTime) / DashLen);
            // The text starts 25% larger and settles to normal size within 1/6 s. Example: age 0.1
            // gives 1.1, so size 33.
            float pop = 1f + 0.25f * Mathf.Max(0f, 1f - age * 6f);
            Gui.Text(new Rect(0, Gui.H * 0.28f, Gui.W, 50), toast, Mathf.RoundToInt(30 * pop),
                new Color(toastC.r, toastC.g, toastC.b, left), TextAnchor.MiddleCenter, 3);
        }
    }
}
