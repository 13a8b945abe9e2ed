/*
 * Draws the kart mode's immediate-mode HUD: lives, minimap, item slot, health and speed gauges,
 * warnings, name tags, the pause overlay and the results screen. Each method takes its placement
 * rect or the GUI size and reads state shared across the partial class, such as me, drivers,
 * projs, trackId and the mode flags. It turns that state into Gui and GUI draw calls. Race state
 * changes only through the pause and results buttons, which call Restart, NextRace, BackToMenu or
 * Exit and clear paused. Every method that tints with GUI.color saves it first and restores it
 * afterwards, so later draws are not coloured by it.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        void DrawLives(Rect r)
        {
            for (int i = 0; i < 3; i++)
            {
                // Hearts sit 62 px apart with a 14 px inset, so x offsets are 14, 76 and 138. The
                // corner radius of 17 is half of 34, which makes each one a circle.
                Rect h = new Rect(r.x + i * 62 + 14, r.y, 34, 34);
                // With me.lives = 2, hearts 0 and 1 are filled and heart 2 is drawn as a faint
                // outline; no more than three are ever drawn.
                bool full = i < me.lives;
                Gui.RoundRect(h, full ? new Color(1f, 0.4f, 0.5f, 0.95f) : new Color(1f, 1f, 1f, 0.15f), 17);
                Gui.RoundFrame(h, full ? Color.white : new Color(1f, 1f, 1f, 0.3f), 2, 17);
            }
        }

        // A picture of the track with the karts on it.
        void DrawMinimap(Rect r)
        {
            if (miniTex == null) return;
            // A dark backing plate extends 6 px past the map on every side.
            Gui.RoundRect(new Rect(r.x - 6, r.y - 6, r.width + 12, r.height + 12), new Color(0.02f, 0.03f, 0.06f, 0.55f), 14);
            Color prev = GUI.color;
            Color theme = TrackColor(trackId);
            // The white-on-clear track texture takes the track's theme colour at 0.9 alpha.
            GUI.color = new Color(theme.r, theme.g, theme.b, 0.9f);
            GUI.DrawTexture(r, miniTex, ScaleMode.StretchToFill, true);
            GUI.color = prev;
            // The start/finish line (a battle has none).
            if (main != null && !battle)
            {
                Vector2 sp = MiniUV(main.p[0]);
                // GUI y grows downward, so the v coordinate is flipped with 1 - y. The mark is
                // centred by subtracting half its 10 px size.
                Gui.Rect(new Rect(r.x + sp.x * r.width - 5f, r.y + (1f - sp.y) * r.height - 5f, 10f, 10f), Color.white);
            }
            // The shells etc. on the ground, as little marks.
            foreach (Proj p in projs)
            {
                // Kind 2 projectiles are never marked; kind 0 uses item colour 4 and every other
                // kind uses item colour 6.
                if (p.gone || p.kind == 2) continue;
                Vector2 u = MiniUV(p.pos);
                Gui.RoundRect(new Rect(r.x + u.x * r.width - 3f, r.y + (1f - u.y) * r.height - 3f, 6f, 6f),
                    p.kind == 0 ? ItemColors[4] : ItemColors[6], 3);
            }
            // Bots — each one wears its racer's COLOUR, the very same one you see them
            // driving in, so the blips are telling you which is which rather than being
            // a second palette to learn. Your own is drawn after, ringed in white.
            for (int i = 0; i < drivers.Count; i++)
            {
                Driver d = drivers[i];
                // The player, removed drivers and drivers that are not alive are skipped here. The
                // player is drawn last so it sits on top of every other blip.
                if (d.go == null || d == me || !d.Alive) continue;
                Vector2 u = MiniUV(d.pos);
                Gui.RoundRect(new Rect(r.x + u.x * r.width - 5f, r.y + (1f - u.y) * r.height - 5f, 10f, 10f), d.color, 5);
            }
            // The ghost blip shows only when a ghost transform exists and HasGhost holds. It is a
            // pale translucent disc, so it reads differently from racers.
            if (ghostT != null && HasGhost)
            {
                Vector2 u = MiniUV(ghostT.position);
                Gui.RoundRect(new Rect(r.x + u.x * r.width - 5f, r.y + (1f - u.y) * r.height - 5f, 10f, 10f),
                    new Color(0.7f, 0.9f, 1f, 0.7f), 5);
            }
            if (me != null && me.go != null)
            {
                Vector2 u = MiniUV(me.pos);
                // A 16 px white disc under a 10 px disc in the player's colour leaves a 3 px white
                // ring.
                Gui.RoundRect(new Rect(r.x + u.x * r.width - 8f, r.y + (1f - u.y) * r.height - 8f, 16f, 16f), Color.white, 8);
                Gui.RoundRect(new Rect(r.x + u.x * r.width - 5f, r.y + (1f - u.y) * r.height - 5f, 10f, 10f), me.color, 5);
            }
        }

        void DrawItemSlot(Rect r)
        {
            int show = me.item;
            bool rolling = me.rollT > 0 && me.rollItem >= 0;
            // While it rolls, cycle the icons fast, like Mario Kart's slot.
            if (rolling) { show = Mathf.FloorToInt(Time.unscaledTime * 16f) % ItemKinds; if (show != lastRollShow) { lastRollShow = show; Sfx.Play(Snd.Click, 0.18f, 1.6f, 0f); } }
            // A show value of -1 means an empty slot, which gets a dim white.
            Color c = show >= 0 ? ItemColors[show] : new Color(1, 1, 1, 0.3f);
            // A raised tile on the dashboard, coloured by the item it holds.
            Gui.RoundRect(new Rect(r.x + 3, r.y + 5, r.width, r.height), new Color(0, 0, 0, 0.4f), 18);             // depth
            // The fill is the item colour darkened to 28% (32% for blue) so the tinted icon stays
            // readable on top of it.
            Gui.RoundRect(r, show >= 0 ? new Color(c.r * 0.28f, c.g * 0.28f, c.b * 0.32f, 0.92f) : new Color(0.05f, 0.05f, 0.08f, 0.7f), 18);
            // The glow pulses between 0.15 and 0.35 alpha and appears only for a settled item.
            if (show >= 0 && !rolling)
                Gui.SoftGlow(r, new Color(c.r, c.g, c.b, 0.25f + 0.1f * Mathf.Sin(Time.unscaledTime * 4f)), 10);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, show >= 0 ? 1f : 0.4f), 3, 18);
            Texture2D ico = ItemIcon(show);
            if (ico != null)
            {
                Color prev = GUI.color;
                GUI.color = c;   // the icons are white drawings, tinted
                // A 20% pad on each side leaves the icon 60% of the tile width.
                float pad = r.width * 0.2f;
                GUI.DrawTexture(new Rect(r.x + pad, r.y + pad, r.width - pad * 2, r.height - pad * 2), ico, ScaleMode.ScaleToFit, true);
                GUI.color = prev;
            }
            // "E" badge: press E to fire the item.
            Rect key = new Rect(r.x - 8f, r.y - 8f, 30f, 30f);
            Gui.RoundRect(key, new Color(0.1f, 0.1f, 0.14f, 0.95f), 7);
            Gui.Text(key, "E", 16, Color.white, TextAnchor.MiddleCenter, 0);
            // Item name under the box, and how many uses are left when more than one
            if (me.item >= 0 && !rolling)
            {
                // The name and count come from me.item, not from show. They are hidden while
                // rolling, so the cycling icons never show a name.
                Gui.Text(new Rect(r.xMax - 360, r.yMax + 4, 360, 22), ItemNames[me.item], 16, ItemColors[me.item], TextAnchor.MiddleRight, 1);
                if (me.itemUses > 1) Gui.Text(new Rect(r.xMax - 44, r.yMax - 34, 40, 30), "x" + me.itemUses, 20, Color.white, TextAnchor.MiddleRight, 2);
            }
        }

        void DrawVitals(Rect r)
        {
            // maxHp is floored at 1 so a zero max cannot divide by zero. For example, hp 45 of 150
            // gives 0.3.
            float hpF = Mathf.Clamp01(me.hp / Mathf.Max(1f, me.maxHp));
            Color hpC = HpColor(hpF);
            Gui.Text(new Rect(r.x, r.y, 200, 24), "VIDA", 16, hpC, TextAnchor.MiddleLeft, 1);
            Gui.Text(new Rect(r.x + 200, r.y, 200, 24), Mathf.CeilToInt(Mathf.Max(0f, me.hp)) + " / " + Mathf.RoundToInt(me.maxHp), 15, Color.white, TextAnchor.MiddleRight, 1);
            Rect bar = new Rect(r.x, r.y + 28, 400, 20);
            Gui.RoundRect(bar, new Color(0, 0, 0, 0.55f), 10);
            // Below 30% health the bar brightness swings between 0.5 and 1.0. At exactly 0.3 it
            // does not blink.
            float blink = hpF < 0.3f ? 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 10f) : 1f;
            // The fill is skipped at zero because a zero-width rounded rect is not wanted.
            if (hpF > 0f) Gui.RoundRect(new Rect(bar.x + 2, bar.y + 2, (bar.width - 4) * hpF, bar.height - 4), new Color(hpC.r * blink, hpC.g * blink, hpC.b * blink), 8);
            // tick marks every 10%
            for (int i = 1; i < 10; i++) Gui.Rect(new Rect(bar.x + bar.width * i / 10f, bar.y + 3, 1, bar.height - 6), new Color(0, 0, 0, 0.35f));
            // shield aura while invincible
            if (me.shieldT > 0f)
                Gui.RoundFrame(new Rect(bar.x - 3, bar.y - 3, bar.width + 6, bar.height + 6),
                    new Color(0.55f, 0.85f, 1, 0.8f + 0.2f * Mathf.Sin(Time.unscaledTime * 6f)), 2, 12);

            // Speed + drift charge
            float kmh = Mathf.Abs(me.fwdSpeed) * 3.6f; // arena units read as km/h
            // The top speed is scaled by 3.6 in the same way as the speed, so the two readouts
            // compare.
            float topKmh = TopSpeed(me) * 3.6f;
            bool boosting = me.boostT > 0f;
            Gui.Text(new Rect(r.x, r.y + 54, 170, 60), Mathf.RoundToInt(kmh).ToString(), 52, boosting ? Neon : Color.white, TextAnchor.MiddleLeft, 3);
            Gui.Text(new Rect(r.x + 128, r.y + 76, 80, 30), "km/h", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            // Speed readout: a clean neon bar that fills toward your top speed.
            Rect sb = new Rect(r.x + 200, r.y + 70, 200, 14);
            int segs = 16;
            float sw = sb.width / segs;
            // The bar spans 1.4 times top speed, which leaves room for boosts. Driving exactly at
            // top speed gives sf ≈ 0.714, so about 11 of the 16 segments light.
            float sf = Mathf.Clamp01(kmh / Mathf.Max(1f, topKmh * 1.4f));
            for (int i = 0; i < segs; i++)
            {
                bool lit = i < Mathf.RoundToInt(sf * segs);
                Color sc = Color.Lerp(Neon, Arcane, i / (float)segs);
                // Each segment is lowered and shortened by (16 - i) * 0.4 px. Segment 0 loses 6.4
                // px and the last loses 0.4 px, which forms a rising staircase coloured from Neon
                // to Arcane.
                Gui.RoundRect(new Rect(sb.x + i * sw, sb.y + (segs - i) * 0.4f, sw - 2, sb.height - (segs - i) * 0.4f), lit ? sc : new Color(1, 1, 1, 0.12f), 3);
            }
            // drift gauge (3 stages)
            float prog = me.drifting ? me.driftT : 0f;
            for (int i = 0; i < 3; i++)
            {
                // The stage bounds on driftT are 0–0.85, 0.85–1.75 and 1.75–2.75. With driftT 1.3,
                // stage one is full, stage two is half full ((1.3 - 0.85) / 0.9) and stage three
                // is empty.
                float a = i == 0 ? 0f : (i == 1 ? 0.85f : 1.75f);
                float b = i == 0 ? 0.85f : (i == 1 ? 1.75f : 2.75f);
                float fill = Mathf.Clamp01((prog - a) / (b - a));
                Rect seg = new Rect(r.x + 200 + i * 68, r.y + 96, 62, 12);
                Gui.RoundRect(seg, new Color(0, 0, 0, 0.5f), 6);
                // The stages use DriftCols entries 1 to 3; entry 0 is left for the label of a
                // drift that has not charged yet.
                if (fill > 0f) Gui.RoundRect(new Rect(seg.x + 1, seg.y + 1, (seg.width - 2) * fill, seg.height - 2), DriftCols[i + 1], 5);
            }
            if (me.drifting)
            {
                // The label follows driftLvl, not driftT: 3 or more, above 0, or not charged yet.
                string label = me.driftLvl >= 3 ? "TURBO MÁXIMO!" : (me.driftLvl > 0 ? "solte para o turbo!" : "derrapando...");
                Gui.Text(new Rect(r.x + 200, r.y + 110, 220, 22), label, 14, DriftCols[Mathf.Clamp(me.driftLvl, 0, 3)], TextAnchor.MiddleLeft, 1);
            }
            else if (boosting)
            {
                Gui.Text(new Rect(r.x + 200, r.y + 110, 220, 22), "TURBO!", 15, Neon, TextAnchor.MiddleLeft, 1);
            }
        }

        // ===== warnings, name tags =====
        void DrawWarnings(float W, float Hh)
        {
            // contramao warning
            if (me.wrongT > 1f && (Mathf.Repeat(Time.unscaledTime * 2f, 1f) < 0.6f))
                Gui.Text(new Rect(0, Hh * 0.42f, W, 60), "CONTRAMÃO!", 48, new Color(1, 0.35f, 0.3f), TextAnchor.MiddleCenter, 3);

            // incoming projectile toward you
            foreach (Proj p in projs)
            {
                // Only projectiles aimed at the player's seat count; kind 2 is ignored here as it
                // is on the minimap.
                if (p.gone || p.target != me.seat || p.kind == 2) continue;
                float d = Vector3.Distance(p.pos, me.pos);
                if (d > 90f) continue;
                // The closeness runs from 0 at 90 units to 1 on contact; at 45 units it is 0.5,
                // which gives a glow alpha of 0.5.
                float near = 1f - d / 90f;
                Color warn = p.kind == 0 ? ItemColors[4] : ItemColors[6];
                Rect ic = new Rect(W / 2 - 46, Hh - 250, 92, 92);
                Gui.SoftGlow(ic, new Color(warn.r, warn.g, warn.b, 0.3f + 0.4f * near), 12);
                Gui.RoundRect(ic, new Color(0.1f, 0.05f, 0.08f, 0.85f), 46);
                Gui.RoundFrame(ic, warn, 3, 46);
                Texture2D wic = ItemIcon(p.kind == 0 ? 4 : 6);
                if (wic != null) { Color prev = GUI.color; GUI.color = warn; GUI.DrawTexture(new Rect(ic.x + 20, ic.y + 20, 52, 52), wic, ScaleMode.ScaleToFit, true); GUI.color = prev; }
                Gui.Text(new Rect(0, ic.yMax + 4, W, 24), "ATRÁS DE VOCÊ!", 18, warn, TextAnchor.MiddleCenter, 2);
                // Only the first qualifying projectile is drawn, because every warning would use
                // the same spot.
                break;
            }

            // status line
            string status = null; Color sc = Color.white;
            // The statuses are checked in priority order: frozen, dragon, slow, gliding, then
            // dead. Only the first one that matches is shown.
            if (me.frozenT > 0f)   { status = "CONGELADO";                 sc = ItemColors[6]; }
            else if (me.dragonT > 0f) { status = "DRAGÃO ANCESTRAL  " + Mathf.CeilToInt(me.dragonT) + " s"; sc = ItemColors[8]; }
            else if (me.slowT > 0f) { status = "ATORDOADO PELO RAIO";      sc = ItemColors[7]; }
            else if (me.gliding)   { status = "PLANANDO";                  sc = new Color(0.7f, 1f, 1f); }
            else if (me.dead && !me.outOfBattle) { status = me.fell ? "a Ave da Tempestade está te buscando..." : "consertando o veículo..."; sc = new Color(0.6f, 0.85f, 1f); }
            if (status != null)
                Gui.Text(new Rect(0, Hh - 214, W, 30), status, 20, sc, TextAnchor.MiddleCenter, 2);
        }

        void DrawNameTags()
        {
            // A name over every other racer, with a small health bar under it.
            if (cam == null) return;
            // The camera's position is used to cull distant tags before any projection is done.
            Vector3 eye = cam.transform.position;
            // Loc.Suspend stays true only for the duration of the tag loop and is reset right
            // after it.
            Loc.Suspend = true;
            for (int i = 0; i < drivers.Count; i++)
            {
                Driver d = drivers[i];
                if (d == me || d.go == null || !d.Alive) continue;
                Vector3 head = d.pos + d.visUp * 2.7f;
                // Comparing squared lengths avoids a square root; the cut-off is 70 units.
                if ((head - eye).sqrMagnitude > 70f * 70f) continue;   // too far to matter
                Vector3 sp = cam.WorldToScreenPoint(head);
                // A depth under 0.5 means the head is behind or almost at the camera, where the
                // projection would be meaningless.
                if (sp.z < 0.5f) continue;
                // WorldToScreenPoint uses a bottom-left origin in pixels. The point is flipped and
                // divided by Gui.Scale to get GUI units.
                float sx = sp.x / Gui.Scale, sy = (Screen.height - sp.y) / Gui.Scale;
                // Placings are left out in time trials and while place is still 0.
                string tag = (!timeTrial && d.place > 0) ? d.place + "º  " + d.name : d.name;
                Gui.Text(new Rect(sx - 130, sy - 30, 260, 22), tag, 15, d.color, TextAnchor.MiddleCenter, 1);
                float hh = Mathf.Clamp01(d.hp / Mathf.Max(1f, d.maxHp));
                Gui.RoundRect(new Rect(sx - 30, sy - 6, 60, 7), new Color(0, 0, 0, 0.55f), 3.5f);
                // The health fill is up to 58 px inside the 60 px track, scaled by the hp
                // fraction.
                Gui.RoundRect(new Rect(sx - 29, sy - 5, 58 * hh, 5), HpColor(hh), 2.5f);
            }
            Loc.Suspend = false;
        }

        // Pause overlay: continue, restart (offline, outside a hunt) or leave.
        void DrawPause()
        {
            // The dimmer covers the whole GUI area under the menu.
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.55f));
            Gui.Text(new Rect(0f, Gui.H * 0.28f, Gui.W, 64f), "PAUSA", 56, Color.white, TextAnchor.MiddleCenter, 3);
            if (NetOn)
                Gui.Text(new Rect(0f, Gui.H * 0.28f + 64f, Gui.W, 26f), "a corrida continua enquanto a pausa está aberta", 17, new Color(1f, 0.8f, 0.5f), TextAnchor.MiddleCenter, 1);
            float y = Gui.H * 0.46f, cx = Gui.W / 2f - 170f;
            // Returning right after unpausing keeps the other buttons from also reacting in the
            // same pass.
            if (Gui.Button(new Rect(cx, y, 340f, 58f), "CONTINUAR", Gui.Accent, 22)) { paused = false; return; }
            if (!NetOn && !minigame && Gui.Button(new Rect(cx, y + 72f, 340f, 52f), "RECOMEÇAR", Gui.PanelLight, 18)) { paused = false; Restart(); return; }
            // When the restart button is hidden, the leave button moves up into its 72 px slot so
            // no gap is left.
            float leaveY = (!NetOn && !minigame) ? y + 136f : y + 72f;
            // The leave label is picked in the order online, minigame, hall, then plain mode.
            if (Gui.Button(new Rect(cx, leaveY, 340f, 52f), NetOn ? "SAIR DA PARTIDA" : minigame ? "DESISTIR" : hallMode ? "VOLTAR PARA A SALA" : "SAIR DO MODO", Gui.PanelLight, 18))
            { paused = false; Exit(); }
        }

        void DrawResults()
        {
            float W = Gui.W; float eased = Time.unscaledTime - resultsAt;
            // The backdrop fades in over one third of a second after resultsAt.
            float a = Mathf.Clamp01(eased * 3f);
            Gui.Rect(new Rect(0, 0, W, Gui.H), new Color(0, 0, 0, 0.5f * a));
            bool gp = kind == Kind.GrandPrix;

            Rect panel = new Rect(W / 2 - 480, 70, 960, 780);
            Gui.GlassPanel(panel, 22);
            Gui.Text(new Rect(panel.x, panel.y + 14, panel.width, 52), battle ? "FIM DA BATALHA" : "RESULTADO", 44, Gui.Accent, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(panel.x, panel.y + 64, panel.width, 24),
                gp ? CupLabel() + "  •  corrida " + (raceIdx + 1) + " de " + raceTracks.Length + "  •  " + TrackName(trackId) : TrackName(trackId), 17, TrackColor(trackId), TextAnchor.MiddleCenter, 1);

            // Results table — every value laid out from real column edges.
            float rowY = panel.y + 100;
            Loc.Suspend = true;

            // Rows are 64 px apart and 56 px tall, which leaves an 8 px gap. Only the first orderN
            // entries of order are listed.
            int n = orderN; int rowStep = 64;
            const float RowH = 56f;
            const float portraitX = 84f;     // seat medallion
            const float nameX = 140f;
            // Name width = everything up to the result column, so a long name is
            // shortened with "…" instead of drawn over the number that follows it.
            const float nameW = 330f;
            for (int i = 0; i < n; i++)
            {
                // This local me holds a bool that shadows the field inside the loop; after the
                // loop, me means the driver again.
                Driver d = order[i]; bool me = d == this.me;
                // Each row starts a quarter second after the one above. Row 2 appears at 0.125 s
                // and is fully in by 0.375 s, sliding in from 60 px to the right as it fades in.
                float show = Mathf.Clamp01(eased * 4f - i * 0.25f);
                Rect row = new Rect(panel.x + 30 + (1f - show) * 60, rowY + i * rowStep, panel.width - 60, RowH);
                // The first three places get distinct colours (accent, pale silver, bronze). Later
                // places share a translucent white.
                Color rowC = i == 0 ? Gui.Accent : (i == 1 ? new Color(0.82f, 0.86f, 0.95f) : (i == 2 ? new Color(0.9f, 0.6f, 0.35f) : new Color(1f, 1f, 1f, 0.7f)));
                Gui.RoundRect(row, me ? new Color(1f, 0.82f, 0.3f, 0.22f * show) : new Color(1f, 1f, 1f, 0.06f * show), 12);
                if (me) Gui.RoundFrame(row, new Color(1f, 0.82f, 0.3f, show), 2, 12);
                Gui.Text(new Rect(row.x + 14, row.y, 70, row.height), (i + 1) + "º", 28, new Color(rowC.r, rowC.g, rowC.b, show), TextAnchor.MiddleLeft, 2);
                // portrait
                Rect pr = new Rect(row.x + portraitX, row.y + 6, RowH - 12f, RowH - 12f);
                Gui.RoundRect(pr, new Color(d.color.r * 0.35f, d.color.g * 0.35f, d.color.b * 0.35f, 0.95f * show), (RowH - 12f) * 0.5f);
                // The seat is clamped to 0–255 before it is added to the fixed base given to
                // HeadPortraits.Get. Drivers without a look get no portrait.
                Texture2D rp = d.look != null ? HeadPortraits.Get(0xC7A10000u + (uint)Mathf.Clamp(d.seat, 0, 255), d.look) : null;
                if (rp != null) GUI.DrawTexture(new Rect(pr.x + 3, pr.y + 3, pr.width - 6, pr.height - 6), rp, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(row.x + nameX, row.y + 4, nameW, 28f),
                    d.name + (d.bot ? "  (robô)" : (me ? "  (você)" : "")), 19, new Color(1, 1, 1, show), TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(row.x + nameX, row.y + 30, nameW, 22), d.def.name, 13,
                    new Color(d.def.glow.r, d.def.glow.g, d.def.glow.b, 0.8f * show), TextAnchor.MiddleLeft, 0);
                // In battle, the result column shows lives or elimination plus knockouts. In a
                // race, it shows the finish clock, or a not-finished note in a reddish colour.
                string result = battle ? ((d.outOfBattle ? "eliminado" : d.lives + " vidas") + "  •  " + d.kos + " abates")
                    : (d.finished ? Clock(d.finishTime) : "não terminou");
                Gui.Text(new Rect(row.x + 470, row.y, 230, row.height), result, 18,
                    d.finished || battle ? new Color(0.75f, 1f, 0.8f, show) : new Color(1f, 0.65f, 0.55f, show), TextAnchor.MiddleRight, 1);
                if (gp || kind == Kind.Race)
                {
                    // The seat is clamped to 0–7 before indexing lastGain and gpPoints, so both
                    // arrays are read with eight slots in mind.
                    int seat = Mathf.Clamp(d.seat, 0, 7);
                    Gui.Text(new Rect(row.xMax - 190, row.y, 80, row.height), "+" + lastGain[seat], 18, Neon, TextAnchor.MiddleRight, 1);
                    if (gp) Gui.Text(new Rect(row.xMax - 100, row.y, 86, row.height), gpPoints[seat] + " pts", 20, Gui.Accent, TextAnchor.MiddleRight, 2);
                }
            }
            Loc.Suspend = false;
            // The record line appears only in time trial when the player finished. A new record
            // pulses in gold; otherwise the stored best is shown.
            if (timeTrial && me != null && me.finished)
            {
                float best = BestTime(trackId);
                float pulse = 0.7f + 0.3f * Mathf.Sin(Time.unscaledTime * 6f);
                if (newRecord)
                    Gui.Text(new Rect(panel.x, panel.yMax - 150, panel.width, 34), "NOVO RECORDE!  " + Clock(me.finishTime), 28, new Color(1f, 0.85f * pulse + 0.15f, 0.3f), TextAnchor.MiddleCenter, 2);
                else
                    Gui.Text(new Rect(panel.x, panel.yMax - 150, panel.width, 30), "Seu recorde: " + Clock(best), 18, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            }
            float bx = panel.x + 40; float bw = panel.width - 80; float by = panel.yMax - 86;
            if (minigame)
            {
                // The hall comes back on its own — counting down is the whole point.
                float left = Mathf.Max(0f, miniEndAt - Time.unscaledTime);
                // The minigame countdown runs to miniEndAt, while online it shows only a waiting
                // word.
                Gui.Text(new Rect(bx, by, bw, 60), NetOn ? "voltando..." : "voltando em " + Mathf.CeilToInt(left) + " s...", 20, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            }
            else if (NetOn)
            {
                // Online there is one countdown for everyone, then the next step comes up on its own.
                float left = Mathf.Max(0f, ResultsWait - eased);
                // The online countdown runs from the results start; the caption names what comes
                // next after ResultsWait seconds.
                string leftWhat = !LastRaceOfSession ? "próxima pista em " : (kind == Kind.GrandPrix ? "pódio em " : "voltando para a sala em ");
                Gui.Text(new Rect(bx, by, bw * 0.6f, 60), leftWhat + Mathf.CeilToInt(left) + " s", 19, new Color(0.6f, 0.85f, 1f), TextAnchor.MiddleCenter, 1);
                if (Gui.Button(new Rect(bx + bw * 0.62f, by + 4, bw * 0.38f, 52), "SAIR DA PARTIDA", Gui.PanelLight, 18)) Exit();
            }
            else
            {
                // On the last race of a session, a Grand Prix goes to the podium and other kinds
                // offer a rerun.
                string pri = !LastRaceOfSession ? "PRÓXIMA PISTA" : (kind == Kind.GrandPrix ? "VER O PÓDIO" : "CORRER DE NOVO");
                if (Gui.Button(new Rect(bx, by, bw * 0.42f, 60), pri, Gui.Accent, 22))
                {
                    // NextRace handles both mid-session advancing and the Grand Prix podium; only
                    // the last race of a non-Grand-Prix session restarts.
                    if (!LastRaceOfSession || kind == Kind.GrandPrix) NextRace(); else Restart();
                }
                else if (!hallMode && Gui.Button(new Rect(bx + bw * 0.44f, by + 4, bw * 0.28f, 52), "MENU", Gui.PanelLight, 17)) BackToMenu();
                else if (Gui.Button(new Rect(bx + bw * 0.74f, by + 4, bw * 0.26f, 52), hallMode ? "VOLTAR" : "SAIR", Gui.PanelLight, 17)) Exit();
            }
        }
    }
}
