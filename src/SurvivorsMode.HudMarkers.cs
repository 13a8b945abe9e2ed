/*
 * Draws the in-game HUD and the markers placed over the world in immediate-mode GUI, in HUD units.
 * It covers the stage/endless timer plaque, the right-hand kills and crystals panel, the tilted
 * combo rank, the aura orb, chest markers with a prompt card, the boss bar or altar prompt, and
 * the player's bottom-left frame. Methods that place markers project world points with the camera,
 * divide by Gui.Scale and flip screen y to reach HUD coordinates. Most methods only read mode
 * state. DrawBossOrAltar also sets altarFound and fires OnAltarFound, so discovery happens while
 * the HUD is drawn. DrawComboHud saves GUI.matrix, rotates it and restores it before returning.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// The plaque has three mutually exclusive looks: endless (violet, counting up), overtime
        /// (red, once stageClock passes StageTime outside endless), and the normal gold countdown.
        /// </summary>
        void DrawTimerPlaque(float W)
        {
            bool endl = endless;
            bool over = !endl && stageClock >= StageTime;
            var pr = new Rect(W / 2f - 180, 42, 360, 90);
            var col = endl ? BeyondCol : (over ? HudRed : HudGold);
            Plaque(pr, col, 16, true);

            // hairline
            for (int i = 0; i < 6; i++)
            {
                // Six 1-unit lines are drawn at the same y, each narrower and more opaque. The
                // overlap makes the top edge brightest in the middle: i=0 spans 180 units at alpha
                // 0.10, while i=5 spans 30 units at about 0.167.
                var f = i / 6f;
                var inset = 90 * (1 - f);
                Gui.Rect(new Rect(pr.center.x - inset, pr.y + 1, inset * 2, 1), new Color(col.r, col.g, col.b, 0.10f + f * 0.08f));
            }
            Diamond(new Vector2(pr.center.x, pr.y), 9, col);
            Diamond(new Vector2(pr.center.x, pr.y), 4, Color.white);

            // The countdown shows Ceil(remaining - 0.001), so a full second reads as itself. With
            // 12.0s left it shows 12, with 11.5s it still shows 12, and once time runs out Max(0)
            // holds it at 0. In overtime the text shows the time past StageTime instead.
            var clock = endl ? beyondClock.Get(endlessT, false)
                : (over ? stageClockText.Get(stageClock - StageTime, true)
                        : stageClockText.Get(Mathf.Ceil(Mathf.Max(0, StageTime - stageClock) - 0.001f), false));
            var clockCol = endl ? new Color(0.88f, 0.75f, 1f) : (over ? new Color(1f, 0.45f, 0.38f) : Color.white);
            Icon(new Rect(pr.x + 64, pr.y + 18, 26, 26), "clock", col);
            Gui.Text(new Rect(pr.x + 96, pr.y + 4, pr.width - 150, 52), clock, 44, clockCol, TextAnchor.MiddleCenter, 3);

            if (endl)
            {
                var erow = pr.y + 60;
                Icon(new Rect(pr.x + 26, erow + 2, 18, 18), "skull", BeyondCol);
                Gui.Text(new Rect(pr.x + 50, erow, 150, 22), beyondText.Get(endlessTier), 18, BeyondCol, TextAnchor.MiddleLeft, 2);
                // The endless bar refills every 30 seconds of endlessT. At endlessT = 75, Repeat
                // gives 15, so the bar is half full.
                var ef = Mathf.Repeat(endlessT, 30f) / 30f;
                Gui.Bar(new Rect(pr.x + 190, erow + 7, pr.width - 216, 8), ef, BeyondCol, new Color(0.08f, 0.05f, 0.12f, 0.85f));

                // The alpha swings between 0.3 and 1.0 about 0.64 times per second, using unscaled
                // time so it keeps pulsing while the game is paused.
                var a = 0.65f + 0.35f * Mathf.Sin(Time.unscaledTime * 4f);
                Gui.Text(new Rect(0, pr.yMax + 8, W, 22), "AS HORDAS SOMBRIAS NÃO PARAM DE CRESCER", 16,
                    new Color(0.8f, 0.6f, 1f, a), TextAnchor.MiddleCenter, 1);
                // Endless mode stops here, so the phase row, the stage pips and the
                // portal/overtime notices never show in endless.
                return;
            }

            var pcol = PhaseColor;
            var row = pr.y + 60;
            Icon(new Rect(pr.x + 26, row + 2, 18, 18), PhaseIcon, pcol);
            Gui.TextFit(new Rect(pr.x + 50, row, pr.width - 140, 22), PhaseName + "  •  " + DiffTag, 17, pcol, TextAnchor.MiddleLeft, 1);
            // stage pips
            for (int s = 0; s < 3; s++)
            {
                // The three pips sit at xMax-78, -58 and -38. Only the pip whose index equals
                // stageLevel gets the white ring. Every pip up to and including stageLevel is
                // filled in phase colour, and the rest are faint.
                var pip = new Rect(pr.xMax - 78 + s * 20, row + 5, 12, 12);
                if (s == stageLevel)
                    Gui.RoundFrame(new Rect(pip.x - 3, pip.y - 3, 18, 18), new Color(1, 1, 1, 0.8f), 1.2f, 9);
                Gui.RoundRect(pip, s <= stageLevel ? pcol : new Color(1, 1, 1, 0.16f), 6);
            }

            if (exitCrystal != null && exitIsStage)
            {
                // exit portal open — pick the next stage, or stay to farm
                var a = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 4f);
                Gui.Text(new Rect(0, pr.yMax + 8, W, 22), "PORTAL ABERTO  •  entre no portal do altar para a próxima etapa", 16,
                    new Color(LumenCyan.r, LumenCyan.g, LumenCyan.b, a), TextAnchor.MiddleCenter, 1);
                if (over)
                    Gui.Text(new Rect(0, pr.yMax + 30, W, 20), "ou fique farmando contra a horda corrupta", 14,
                        new Color(1f, 0.45f, 0.4f, 0.85f), TextAnchor.MiddleCenter, 1);
            }
            else if (finalCalm && exitCrystal != null)
            {
                Gui.Text(new Rect(0, pr.yMax + 8, W, 22),
                    "JORNADA COMPLETA  •  entre no Cristal de Lumenrael", 16,
                    LumenCyan, TextAnchor.MiddleCenter, 1);
            }
            else if (over)
            {
                var a = 0.65f + 0.35f * Mathf.Sin(Time.unscaledTime * 5f);
                Gui.Text(new Rect(0, pr.yMax + 8, W, 22), "A HORDA ESTÁ CADA VEZ MAIS FORTE", 16,
                    new Color(1f, 0.45f, 0.4f, a), TextAnchor.MiddleCenter, 1);
            }
        }

        void DrawRightStats(float W)
        {
            // The panel is anchored 292 units from the right edge. It has three rows: kills at +4,
            // crystals and chest cost at +40, and total time below the divider at +80.
            var wr = new Rect(W - 292, 42, 262, 112);
            Plaque(wr, HudGold, 14, false);

            // KILLS
            Icon(new Rect(wr.x + 14, wr.y + 10, 24, 24), "skull", new Color(1f, 0.9f, 0.85f));
            Gui.Text(new Rect(wr.x + 46, wr.y + 4, 140, 36), killsText.Get(kills), 26, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(wr.xMax - 110, wr.y + 8, 96, 28), "abates", 13, HudSub, TextAnchor.MiddleRight, 1);

            // CRYSTALS
            var cf = Mathf.Clamp01(1f - (Time.unscaledTime - crystalFlashT) * 2.5f);
            // cf is 1 at the moment crystals are gained and reaches 0 after 0.4s. Until then the
            // gem is up to 4 units larger and up to 60% whiter.
            DrawGem(new Rect(wr.x + 15, wr.y + 48, 22 + cf * 4, 22 + cf * 4), Color.Lerp(CrystalCol, Color.white, cf * 0.6f));
            Gui.Text(new Rect(wr.x + 46, wr.y + 40, 120, 36), crystalsText.Get(run.crystals), 24, Color.white, TextAnchor.MiddleLeft, 2);
            var cost = run.NextChestCost;
            // rich compares the current crystals with the price of the next chest. It switches the
            // chest icon and the cost between gold (affordable) and muted/red.
            var rich = run.crystals >= cost;
            Gui.Text(new Rect(wr.xMax - 150, wr.y + 40, 70, 36), "baú", 13, HudSub, TextAnchor.MiddleRight, 1);
            Icon(new Rect(wr.xMax - 74, wr.y + 50, 16, 16), "chest", rich ? ChestGold : new Color(1, 1, 1, 0.5f));
            Gui.Text(new Rect(wr.xMax - 54, wr.y + 40, 42, 36), chestCostText.Get(cost), 16, rich ? ChestGold : new Color(1f, 0.6f, 0.5f), TextAnchor.MiddleRight, 1);
            var since = Time.unscaledTime - crystalFlashT;
            // The gain popup lives for 1.2s. It rises 10 units per second and stays fully opaque
            // for the first 0.4s, because alpha is 1.4 - since clamped. A zero or negative
            // crystalFlash shows nothing.
            if (since < 1.2f && crystalFlash > 0)
                Gui.Text(new Rect(wr.x - 96, wr.y + 40 - since * 10, 88, 36), flashText.Get(crystalFlash), 18,
                    new Color(CrystalCol.r, CrystalCol.g, CrystalCol.b, Mathf.Clamp01(1.4f - since)), TextAnchor.MiddleRight, 2);

            // total time, nested below
            Gui.Rect(new Rect(wr.x + 14, wr.y + 80, wr.width - 28, 1), new Color(1, 1, 1, 0.12f));
            Icon(new Rect(wr.x + 18, wr.y + 87, 16, 16), "clock", HudSub);
            Gui.Text(new Rect(wr.x + 42, wr.y + 82, 120, 26), "Tempo total", 13, HudSub, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(wr.xMax - 110, wr.y + 82, 96, 26), runClockText.Get(runClock, false), 16, Color.white, TextAnchor.MiddleRight, 1);
        }

        /// <summary>
        /// Draws the rank letter, the rank word badge and the combo counter, all rotated -6° around
        /// a pivot left of the right edge at 34% of screen height.
        /// </summary>
        void DrawComboHud(float W)
        {
            var combo = this.combo;
            var tier = auraTier;
            // If there is an aura tier but no combo, the rank still draws, but fade drops it to
            // 40% alpha and the hit counter is omitted.
            if (combo <= 0 && tier <= 0) return; // só aparece contra a horda
            var now = Time.unscaledTime;
            var idx = Mathf.Clamp(tier, 0, RankLetters.Length - 1);
            var wordIdx = Mathf.Clamp(tier, 0, RankWords.Length - 1);
            // Each tier index is clamped to its own array, so tiers beyond the tables reuse the
            // last entry. From tier 7 the colour cycles through the whole hue wheel every 4
            // seconds.
            var rankCol = tier >= 7 ? Color.HSVToRGB(Mathf.Repeat(now * 0.25f, 1), 0.35f, 1) : RankCols[Mathf.Clamp(tier, 0, RankCols.Length - 1)];
            // up decays from 1 to 0 over 0.625s after a tier rise, and pop decays over about 0.17s
            // after a combo hit. Both drive the shake, glow and size bumps.
            var up = Mathf.Clamp01(1f - (now - auraUpT) * 1.6f);
            var pop = Mathf.Clamp01(1f - (now - comboPopT) * 6f);
            var fade = combo > 0 ? 1f : 0.4f;

            // ranking gigante no alto-direita, inclinado pra combate
            var pivot = new Vector2(W - MiniSize, Gui.H * 0.34f);
            // After a tier rise the letter shakes horizontally by up to ±3 units, and the shake
            // fades with up.
            var sh = up > 0 ? Mathf.Sin(now * 60f) * 3f * up : 0f;
            // The matrix is saved so it can be restored before the method returns. No return sits
            // between this save and the restore, so the rotation cannot leak into later HUD
            // drawing.
            var mat = GUI.matrix;
            GUIUtility.RotateAroundPivot(-6f, pivot * Gui.Scale);
            var letter = RankLetters[idx];
            // The base size is 96, or 80 from tier 5. It grows by up to 20% with up, is passed
            // through Gui.QSize, and then FitSize shrinks it so the letter fits within 150 units.
            var fsz = FitSize(letter, Gui.QSize(Mathf.RoundToInt((tier >= 5 ? 80 : 96) * (1f + up * 0.2f))), 150f);
            var lr = new Rect(pivot.x - 156 + sh, pivot.y - 66, 150, 112);
            if (up > 0.02f)
                Gui.RadialGlow(new Rect(lr.center.x - 80, lr.center.y - 70, 160, 140), new Color(rankCol.r, rankCol.g, rankCol.b, 0.3f * up * fade));
            // contorno escuro + miolo claro (duas metades)
            var outline = new Color(rankCol.r * 0.9f, rankCol.g * 0.9f, rankCol.b * 0.9f, fade);
            var fill = Color.Lerp(rankCol, Color.white, 0.55f + 0.35f * up); fill.a = fade;
            // The letter is drawn twice for a two-tone look. The first pass draws it whole in the
            // darker outline colour. The next group clips to the rect's top half, and inside that
            // group coordinates restart at 0,0, so the lighter fill covers only the upper half.
            Gui.Text(lr, letter, fsz, outline, TextAnchor.MiddleRight, 2);
            GUI.BeginGroup(new Rect(lr.x, lr.y, lr.width, lr.height * 0.5f));
            Gui.Text(new Rect(0, 0, lr.width, lr.height), letter, fsz, fill, TextAnchor.MiddleRight, 0);
            GUI.EndGroup();

            // selo com o nome do ranking
            var word = RankWords[wordIdx];
            var wsz = FitSize(word, 15, 150f);
            // The badge width comes from the measured word, capped at 150, plus 26 of padding.
            var ww = Mathf.Min(150f, Gui.TextWidth(Loc.T(word), wsz));
            var wr = new Rect(pivot.x + 4, pivot.y - 50, ww + 26, 28);
            var ws = 1f + up * 0.15f;
            // The badge is rescaled around its own centre, reaching 1.15× at up = 1, so it swells
            // in place instead of growing toward the bottom-right.
            wr = new Rect(wr.center.x - wr.width * ws / 2f, wr.center.y - wr.height * ws / 2f, wr.width * ws, wr.height * ws);
            Gui.RoundRect(wr, new Color(0.02f, 0.03f, 0.06f, 0.55f * fade), wr.height / 2);
            Gui.RoundFrame(wr, new Color(1, 1, 1, 0.9f * fade), 1.6f, wr.height / 2);
            Gui.Text(wr, word, wsz, new Color(1, 1, 1, fade), TextAnchor.MiddleCenter, 1);

            // strip de aura + combo
            if (combo > 0)
            {
                // The hit count is 32 units tall and briefly grows to 38.4 right after a hit, as
                // pop decays.
                var ks = Gui.QSize(Mathf.RoundToInt(32 * (1f + pop * 0.2f)));
                var cr = new Rect(pivot.x + 6, pivot.y - 14, 150, 40);
                var cText = hitsText.Get(combo);
                Gui.Text(cr, cText, ks, Color.Lerp(rankCol, Color.white, 0.6f), TextAnchor.MiddleLeft, 2);
                // "GOLPES" is placed 5 units after the measured width of the count, so it follows
                // the number however many digits it has.
                Gui.Text(new Rect(cr.x + Gui.TextWidth(cText, ks) + 5, cr.y + 12, 80, 22), "GOLPES", 11, new Color(1, 1, 1, 0.6f), TextAnchor.MiddleLeft, 1);
                // The idle bar drains linearly over 4 seconds without hits. For example, comboIdle
                // = 1 leaves 0.75 of the 120-unit bar, which is 90 units.
                var idle = Mathf.Clamp01(1f - comboIdle / 4f);
                var bar = new Rect(pivot.x + 8, pivot.y + 28, 120, 3);
                Gui.Rect(bar, new Color(1, 1, 1, 0.12f));
                Gui.Rect(new Rect(bar.x, bar.y, bar.width * idle, bar.height), new Color(rankCol.r, rankCol.g, rankCol.b, 0.9f));
            }
            GUI.matrix = mat;
        }

        /// <summary>
        /// Adds 8 units of padding to the measured width of Loc.T(text), with null treated as
        /// empty. If that fits, size is returned unchanged. Otherwise size is scaled down
        /// proportionally, never below 12. For example, size 96 at width 180 against 150 gives
        /// floor(80) = 80, and size 15 at width 208 gives floor(10.8) = 10, which is raised to 12.
        /// </summary>
        static int FitSize(string text, int size, float maxW)
        {
            var w = Gui.TextWidth(Loc.T(text ?? ""), size) + 8f;
            if (w <= maxW) return size;
            return Mathf.Max(12, Mathf.FloorToInt(size * maxW / w));
        }

        /// <summary>
        /// Draws the aura orb in rect ar. AuraColor gets at least tier 1, so a zero tier still has
        /// a valid colour. The glow, the coloured frame and the coloured label appear only when
        /// tier is above 0.
        /// </summary>
        void DrawAuraIcon(Rect ar, int tier, float now)
        {
            var beyond = tier >= 7;
            var col = AuraColor(Mathf.Max(1, tier));
            var has = tier > 0;
            if (has)
                Gui.RadialGlow(new Rect(ar.x - 12, ar.y - 12, ar.width + 24, ar.height + 24), new Color(col.r, col.g, col.b, 0.35f + 0.15f * Mathf.Sin(now * 3f)));
            Gui.RoundRect(ar, new Color(0.03f, 0.05f, 0.1f, 0.75f), ar.width / 2f);
            // From tier 6 the plain frame is replaced by runes, but only in Repaint events. In any
            // other event type the else branch draws the frame instead.
            if (tier >= 6 && Event.current.type == EventType.Repaint)
            {
                // runas acendendo em volta do orbe
                for (int i = 0; i < 12; i++)
                {
                    // There are twelve runes spaced 30° apart (PI/6), orbiting at 1.5 rad/s and
                    // sitting 3 units inside the orb's edge. Their hues are spread evenly around
                    // the wheel and drift slowly with time.
                    var ang = now * 1.5f + i * Mathf.PI / 6f;
                    var p = new Vector2(ar.center.x + Mathf.Cos(ang) * (ar.width / 2f - 3), ar.center.y + Mathf.Sin(ang) * (ar.width / 2f - 3));
                    Gui.RoundRect(new Rect(p.x - 2.5f, p.y - 2.5f, 5, 5), Color.HSVToRGB((i / 12f + now * 0.1f) % 1f, 0.5f, 1f), 2.5f);
                }
            }
            else
                Gui.RoundFrame(ar, has ? col : new Color(1, 1, 1, 0.25f), has ? 2 : 1, ar.width / 2f);
            // Tier 7 and above also gets a gold crown above the number.
            if (beyond)
                Icon(new Rect(ar.center.x - 10, ar.y + 5, 20, 12), "crown", new Color(1f, 0.88f, 0.45f));
            Gui.Text(new Rect(ar.x, ar.y + 6, ar.width, ar.height - 6), auraTierText.Get(tier), 22, has ? Color.white : HudSub, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(ar.x - 30, ar.yMax - 2, ar.width + 60, 14), "AURA", 11, has ? col : HudSub, TextAnchor.MiddleCenter, 1);
        }

        // ---------------- diegetic world markers ----------------
        void DrawChestMarkers(Vector3 pp)
        {
            // Nothing is drawn without a camera, because every marker needs a world-to-screen
            // projection.
            if (cam == null) return;
            // The price is read once for the frame. Every chest shows the same next-chest cost and
            // the same affordability.
            var cost = run.NextChestCost;
            var rich = run.crystals >= cost;
            foreach (var ch in run.chests)
            {
                if (ch.opened) continue;
                var d = Combat.Flat(ch.pos - pp).magnitude;
                // Opened chests are skipped, as are chests more than 120 units away on the flat
                // plane.
                if (d > 120) continue;
                var sp = cam.WorldToScreenPoint(ch.pos + Vector3.up * 2.3f);
                // A negative or zero z means the point is behind the camera, where the projected
                // x/y would be mirrored and misleading.
                if (sp.z <= 0) continue;
                var x = sp.x / Gui.Scale;
                // Screen pixels are converted to HUD units, and y is flipped because screen space
                // grows upward while GUI space grows downward.
                var y = (Screen.height - sp.y) / Gui.Scale;
                // Markers slightly off-screen are still drawn, within 60 units on each side and 40
                // above or below, so they slide in at the edges instead of popping.
                if (x < -60 || x > Gui.W + 60 || y < -40 || y > Gui.H + 40) continue;
                // Alpha stays at full strength up to 40 units of distance, then fades. At the
                // 120-unit cutoff it reaches 1.4 - 1.2 = 0.2, so visible markers never drop below
                // 20%.
                var a = Mathf.Clamp01(1.4f - d / 100f);
                var r = new Rect(x - 54, y - 16, 108, 32);
                Gui.RoundRect(r, new Color(0.12f, 0.05f, 0.1f, 0.72f * a), 12);
                Gui.RoundFrame(r, new Color(ChestGold.r, ChestGold.g, ChestGold.b, 0.85f * a), 1.5f, 12);
                Diamond(new Vector2(r.center.x, r.y), 6, new Color(ChestGold.r, ChestGold.g, ChestGold.b, a));
                Icon(new Rect(r.x + 10, r.y + 8, 16, 16), "chest", new Color(ChestGold.r, ChestGold.g, ChestGold.b, a));
                DrawGem(new Rect(r.x + 32, r.y + 9, 14, 14), rich ? CrystalCol : new Color(0.75f, 0.75f, 0.65f), a);
                Gui.Text(new Rect(r.x + 50, r.y, r.width - 56, r.height), chestCostText.Get(cost), 17,
                    rich ? new Color(1, 1, 1, a) : new Color(1f, 0.5f, 0.45f, a), TextAnchor.MiddleCenter, 1);
                // The distance label is left out within 12 units, where the prompt card takes
                // over.
                if (d > 12)
                    Gui.Text(new Rect(x - 60, y + 16, 120, 20), MeterText(Mathf.RoundToInt(d)), 13, new Color(1, 1, 1, 0.75f * a), TextAnchor.MiddleCenter, 1);
            }
            // prompt action card near the player
            var near = NearChest(pp);
            // The prompt appears only in St.Play, and only when no revive, downed state or nearby
            // exit is competing. This keeps the action cards at this screen spot from stacking.
            if (near != null && st == St.Play && !downed && !reviveNear && !nearExit)
            {
                var r = new Rect(Gui.W / 2f - 210, Gui.H * 0.62f, 420, 46);
                Plaque(r, rich ? ChestGold : HudRed, 14, true);
                if (rich)
                {
                    Gui.KeyCap(new Rect(r.x + 20, r.y + 11, 24, 24), "F");
                    Gui.Text(new Rect(r.x + 52, r.y, 200, r.height), "Abrir baú", 22, ChestGold, TextAnchor.MiddleLeft, 2);
                }
                else
                    Gui.Text(new Rect(r.x + 20, r.y, 230, r.height), "Baú  •  faltam", 20, new Color(1f, 0.6f, 0.5f), TextAnchor.MiddleLeft, 2);
                DrawGem(new Rect(r.xMax - 118, r.y + 13, 20, 20), CrystalCol);
                // Affordable chests show their price. Otherwise the shortfall is shown: a cost of
                // 50 with 35 crystals reads 15.
                Gui.Text(new Rect(r.xMax - 94, r.y, 80, r.height), rich ? chestCostText.Get(cost) : lackText.Get(cost - run.crystals), 22, Color.white, TextAnchor.MiddleLeft, 2);
            }
        }

        /// <summary>
        /// A living boss takes the whole slot and returns early. Otherwise the altar is handled
        /// while it is uncalled and the player is neither in St.Ghost nor downed.
        /// </summary>
        void DrawBossOrAltar(float W, float Hh)
        {
            // stage boss HP bar up top
            if (boss != null && boss.IsAlive)
            {
                var br = new Rect(W / 2f - 360, 196, 720, 20);
                Plaque(new Rect(br.x - 54, br.y - 34, br.width + 72, 64), HudRed, 14, true);
                Gui.Text(new Rect(br.x, br.y - 32, br.width, 28), boss.displayName, 20, new Color(1f, 0.62f, 0.55f), TextAnchor.MiddleCenter, 2);
                Gui.Bar(br, boss.hp / boss.maxHp, new Color(0.9f, 0.2f, 0.2f), new Color(0.12f, 0.04f, 0.05f, 0.85f));
                // The percentage rounds up from the clamped ratio. For example, 1 HP of 300 gives
                // 0.33%, which displays 1, so the bar reads 0 only at zero HP.
                Gui.Text(br, bossPctText.Get(Mathf.CeilToInt(Mathf.Clamp01(boss.hp / boss.maxHp) * 100)), 13, Color.white, TextAnchor.MiddleCenter, 1);
                var badge = new Rect(br.x - 44, br.center.y - 18, 36, 36);
                Gui.RoundRect(badge, new Color(0.25f, 0.04f, 0.05f, 0.95f), 18);
                Gui.RoundFrame(badge, HudRed, 1.5f, 18);
                Icon(new Rect(badge.x + 7, badge.y + 7, 22, 22), "skull", new Color(1f, 0.85f, 0.8f));
                return;
            }

            // altar: walk up to it to call the boss
            if (!bossCalled && st != St.Ghost && !downed)
            {
                var pp = player.transform.position;
                var d = Combat.Flat(altarPos - pp).magnitude;
                // Within 3.2 units the summon prompt replaces everything else and returns. The
                // discovery check and the arrow are skipped for that frame.
                if (d < 3.2f)
                {
                    var r = new Rect(W / 2f - 190, Hh * 0.62f, 380, 46);
                    Plaque(r, new Color(1f, 0.6f, 0.35f), 14, true);
                    Gui.KeyCap(new Rect(r.x + 20, r.y + 11, 24, 24), "F");
                    Gui.Text(new Rect(r.x + 54, r.y, r.width - CopaSea, r.height), "Invocar o chefe", 24, new Color(1f, 0.75f, 0.4f), TextAnchor.MiddleLeft, 2);
                    return;
                }
                else if (!altarFound && d < 55)
                {
                    altarFound = true;
                    // altarFound guards the callback, so OnAltarFound runs once per discovery, not
                    // every frame the player is within 55 units.
                    OnAltarFound();
                }
                // in online runs a mate near it also reveals it
                if (!altarFound && NetOn)
                {
                    // Online, a mate within 55 units of the altar also counts as finding it. The
                    // loop stops at the first such mate.
                    foreach (var mate in mates.Values)
                        if (Combat.Flat(altarPos - mate.pos).magnitude < 55) { altarFound = true; OnAltarFound(); break; }
                }
                // The arrow always shows the local player's distance, even when a mate made the
                // discovery.
                if (altarFound) DrawAltarArrow(pp, d);
            }
        }

        /// <summary>Where the altar is in the distance — an arrow on the screen
        /// edge when it's off-camera, a floating marker once it's on-screen.</summary>
        void DrawAltarArrow(Vector3 pp, float d)
        {
            // Without a camera no marker is drawn at all, not even the edge arrow.
            if (cam == null) return;
            var col = new Color(1f, 0.6f, 0.35f);
            var sp = cam.WorldToScreenPoint(altarPos + Vector3.up * 3f);
            var x = sp.x / Gui.Scale;
            var y = (Screen.height - sp.y) / Gui.Scale;
            // The on-screen marker is used only when the altar point is in front of the camera and
            // inside an inset box: 40 units from each side, 120 from the top and 220 from the
            // bottom. Anywhere else, the edge arrow is used.
            var onScreen = sp.z > 0 && x > 40 && x < Gui.W - 40 && y > 120 && y < Gui.H - 220;

            var meter = MeterText(Mathf.RoundToInt(d));
            if (onScreen)
            {
                // on screen: a marker right over the altar
                var r = new Rect(x - 70, y - 30, 140, 28);
                Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.7f), 12);
                Gui.RoundFrame(r, new Color(col.r, col.g, col.b, 0.8f), 1.2f, 12);
                Icon(new Rect(r.x + 10, r.y + 6, 16, 16), "shrine", col);
                Gui.Text(new Rect(r.x + 30, r.y, 60, r.height), "ALTAR", 14, col, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(r.xMax - 54, r.y, 46, r.height), meter, 14, Color.white, TextAnchor.MiddleRight, 1);
                return;
            }

            // off-screen: point at it on the edge of the view
            var dir = Combat.Flat(altarPos - pp).normalized;
            var fwd = Combat.Flat(cam.transform.forward).normalized;
            var right = Combat.Flat(cam.transform.right).normalized;
            // The flat direction to the altar is projected onto the camera's flattened right and
            // forward axes. This gives a 2D heading, where x is left/right on screen and y is
            // ahead/behind.
            var edge = new Vector2(Vector3.Dot(dir, right), Vector3.Dot(dir, fwd)); // x = lateral, y = depth
            // When the altar is straight below the player, the heading is left unnormalized. The
            // card then sits near the screen centre instead of producing NaN.
            if (edge.sqrMagnitude > 0.0001f) edge.Normalize();
            var cx = Gui.W / 2f;
            var cy = Gui.H / 2f;
            // The card rides an ellipse around the screen centre. Its horizontal radius is W/2-150
            // and its vertical radius is H/2-MiniSize. y is subtracted, so ahead maps upward:
            // heading (0,1) puts it MiniSize below the top, and (1,0) puts it 150 from the right
            // edge.
            var ax = cx + edge.x * (Gui.W / 2f - 150f);
            var ay = cy - edge.y * (Gui.H / 2f - MiniSize);
            var ar = new Rect(ax - 90, ay - 16, 180, 32);
            Gui.RoundRect(ar, new Color(0.03f, 0.04f, 0.08f, 0.7f), 12);
            Gui.RoundFrame(ar, new Color(col.r, col.g, col.b, 0.8f), 1.2f, 12);
            Icon(new Rect(ar.x + 24, ar.y + 8, 16, 16), "shrine", col);
            Gui.Text(new Rect(ar.x + 44, ar.y, 60, ar.height), "ALTAR", 15, col, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(ar.xMax - 70, ar.y, 46, ar.height), meter, 15, Color.white, TextAnchor.MiddleRight, 1);
            // little chevrons so the direction reads at a glance
            if (edge.x < -0.3f) Gui.Text(new Rect(ar.x + 4, ar.y, 20, ar.height), "◀", 15, col, TextAnchor.MiddleCenter, 1);
            if (edge.x > 0.3f) Gui.Text(new Rect(ar.xMax - 22, ar.y, 20, ar.height), "▶", 15, col, TextAnchor.MiddleCenter, 1);
        }

        // ---------------- your corner (bottom-left) ----------------
        void DrawPlayerFrame(float Hh)
        {
            var c = Char;
            var hp = new Rect(46, Hh - 72, 430, 28);
            var frame = new Rect(hp.x - 4, hp.y - 4, hp.width + 8, hp.height + 8);
            Gui.RoundRect(frame, HudInk, 14);
            // maxHp is floored at 1, so a zero max cannot divide by zero.
            var ratio = player.hp / Mathf.Max(1f, player.maxHp);
            // Above 50% the bar is solid green. Below that it blends from red at 0 to yellow at
            // 50%: ratio 0.25 sits halfway.
            var good = ratio > 0.5f ? new Color(0.35f, 0.9f, 0.45f) : Color.Lerp(new Color(0.95f, 0.3f, 0.25f), new Color(0.95f, 0.8f, 0.3f), ratio * 2f);
            Gui.Bar(hp, ratio, good, new Color(0.08f, 0.1f, 0.14f, 0.9f));
            Gui.RoundFrame(frame, new Color(HudGold.r, HudGold.g, HudGold.b, 0.5f), 1.2f, 14);
            Gui.Text(hp, HpText(player.hp, player.maxHp), 16, Color.white, TextAnchor.MiddleCenter, 2);
            // heart badge breaks off the frame, pulsing as it gets low
            var pulse = ratio < 0.3f ? 1 + 0.12f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 6f)) : 1f;
            var hb = new Rect(hp.x - 26, hp.center.y - 20, 40, 40);
            Gui.RoundRect(hb, new Color(0.22f, 0.05f, 0.08f, 0.95f), 20);
            Gui.RoundFrame(hb, new Color(1f, 0.45f, 0.5f), 1.6f, 20);
            // Under 30% HP the 22-unit heart scales up to 24.64 units and back, six half-cycles
            // per second of rectified sine.
            var h = 22 * pulse;
            Icon(new Rect(hb.center.x - h / 2, hb.center.y - h / 2 + 1, h, h), "heart", new Color(1f, 0.42f, 0.5f));
            // The shield icon needs both shieldReady and a positive
            // Lv(SurvivorsMode.SStat.Escudo).
            if (shieldReady && Lv(SurvivorsMode.SStat.Escudo) > 0)
                Icon(new Rect(hp.xMax - 30, hp.y + 5, 18, 18), "shield", ShieldCol);
            // The dash charges start 12 units right of the HP frame and are centred on the bar's
            // row.
            DrawDashCharges(new Vector2(frame.xMax + 12, hp.center.y));

            // ultimate slot
            var ultR = new Rect(28, Hh - 160, 78, 78);
            // The ultimate slot, the character card and the HP bar are all offset from Hh, so the
            // cluster stays pinned to the bottom edge.
            DrawUltSlot(ultR);

            // character + passive
            var card = new Rect(118, Hh - 158, 358, 78);
            // The card's border and title use the character's colour. The passive name below it is
            // always pale gold.
            Plaque(card, c.color, 12, false);
            Gui.TextFit(new Rect(card.x + 12, card.y + 4, card.width - 24, 24), c.name, 18, c.color, TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(card.x + 12, card.y + 26, card.width - 24, 18), c.passiveName, 13, new Color(1f, 0.9f, 0.6f, 0.9f), TextAnchor.MiddleLeft, 1);

            // The passive chips fill the card's bottom strip, 48 units down, with 10 units of
            // inset on each side.
            DrawPassiveChips(new Rect(card.x + 10, card.y + 48, card.width - 20, 24));
        }
    }
}
