/*
 * Draws the guild layer of the social panel: a modal overlay on the guild tab that shows a board,
 * an emblem editor or a progression tree, plus a compact progress strip for the tab itself.
 * RefreshGuildStrings rebuilds the XP, passive-bonus and five skill-status strings at most once a
 * second unless level or XP change, and both draw paths read those cached fields. Level labels,
 * node tooltips, skill icons and the background star field are built lazily into static caches on
 * first use. The file also builds the hat stand and hat-seller NPC and the hat dialogs, and rolls
 * boss-hat drops that unlock a cosmetic and queue a delayed celebration coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawSocialWithGuildOverlay()
        {
            // The overlay counts as open only while the guild tab (index 2) is selected; if
            // another tab is active with the overlay flagged, the next line closes it.
            bool overlay = GuildOverlayOpen && socialTab == 2;
            if (!overlay && GuildOverlayOpen) CloseGuildOverlay();
            // while the overlay is up, the social panel underneath must not react to mouse input
            var ev = Event.current; var et = ev.type;
            // Only mouse events are masked; Layout, Repaint and keyboard events still reach the
            // panel, so it keeps drawing normally behind the dim layer.
            bool hide = overlay && (et == EventType.MouseDown || et == EventType.MouseUp || et == EventType.ScrollWheel || et == EventType.MouseDrag);
            if (hide) ev.type = EventType.Ignore;
            DrawSocialPanel();
            // Restores the original type so the overlay drawn afterwards receives the same click;
            // otherwise its buttons would also see Ignore.
            if (hide) ev.type = et;
            if (!showSocial || !overlay) return;
            // Full-screen tint drawn after the panel and before the overlay window, so the panel
            // reads as inactive.
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0.02f, 0.5f));
            // Only one overlay view draws per frame: board first, then emblem editor, then tree.
            if (guildBoardOpen) DrawGuildBoard();
            else if (emblemEdOpen) DrawEmblemEditor();
            else if (guildTreeOpen)
            {
                if (myGuild == null) { guildTreeOpen = false; return; }  // left the guild
                DrawGuildTree();
            }
        }
        // ---- guilda: evolução por EXP (aba da guilda + árvore) ----
        // formata segundos em duração curta
        static string Dur(int secs)
        {
            // Shows at most two units and truncates: 90061 s gives 1d 1h, 3700 s gives 1h 1m, 125
            // s gives 2m, so seconds disappear above a minute.
            if (secs >= 86400) return (secs / 86400) + "d " + ((secs % 86400) / 3600) + "h";
            if (secs >= 3600) return (secs / 3600) + "h " + ((secs % 3600) / 60) + "m";
            if (secs >= 60) return (secs / 60) + "m";
            return secs + "s";
        }
        void RefreshGuildStrings()
        {
            GuildExtState e = GExt; if (e == null) return;
            // Skips the rebuild when under a second has passed and neither level nor XP changed,
            // so buff countdowns update in roughly one-second steps.
            if (Time.unscaledTime < gtRefreshAt && gtLvl == e.level && gtXp == e.xp) return;
            gtRefreshAt = Time.unscaledTime + 1f;
            gtLvl = e.level; gtXp = e.xp;
            long now = UtcNow;
            // Level 50 is treated as the cap: the line switches from progress toward the next
            // level to lifetime total XP.
            gtXpLine = e.level >= 50 ? ("NÍVEL MÁXIMO  •  total " + e.totalXp.ToString("N0"))
                       : (e.xp.ToString("N0") + " / " + GuildProgress.XpToNext(e.level).ToString("N0") + " EXP");
            // PassiveBonus returns a fraction, rounded here to a whole percent; the same percent
            // is shown for both materials and Ygras.
            int pct = Mathf.RoundToInt(GuildProgress.PassiveBonus(e.level) * 100f);
            string line = "Passiva: materiais +" + pct + "%  •  Ygras +" + pct + "%";
            // Appends each of the three buffs currently on, named by the skill slot that BuffSkill
            // maps the buff index to.
            for (int i = 0; i < 3; i++) if (e.BuffOn(i, now))
                    line += "  •  " + GuildProgress.SkillNames[GuildProgress.BuffSkill(i)] + " " + Dur(GuildExtState.SecsLeft(e.buffUntil[i], now));
            gtBonusLine = line;
            // Skill slot 0 is the banner; slots 1 to 4 map to buff indices 0 to 3 through s - 1.
            for (int s = 0; s < 5; s++)
            {
                int need = GuildProgress.SkillLevel[s];
                gtSkillReady[s] = false;
                // Skills above the guild level show their unlock level and stay not ready.
                if (e.level < need) { gtSkillState[s] = "Nível " + need; continue; }
                if (s == 0) { gtSkillState[s] = e.bannerUp ? ("Fincado" + (string.IsNullOrEmpty(e.bannerBy) ? "" : "  •  " + e.bannerBy)) : "Liberada"; gtSkillReady[s] = true; continue; }
                int b = s - 1;
                // Order of checks is active, then cooldown, then ready; only buff indices below 3
                // are checked for an active timer.
                if (b < 3 && e.BuffOn(b, now)) gtSkillState[s] = "Ativa: " + Dur(GuildExtState.SecsLeft(e.buffUntil[b], now));
                else if (e.buffCd[b] > now) gtSkillState[s] = "Recarga: " + Dur(GuildExtState.SecsLeft(e.buffCd[b], now));
                else { gtSkillState[s] = "Pronta"; gtSkillReady[s] = true; }
            }
        }
        static void EnsureTreeStatics()
        {
            // gtLvlStr doubles as the built flag; both arrays have 51 slots so levels 1 to 50
            // index them directly and index 0 stays unused.
            if (gtLvlStr != null) return;
            gtLvlStr = new string[51]; gtNodeTip = new string[51];
            // Pre-built level strings avoid creating a number string per node on every GUI event.
            for (int i = 1; i <= 50; i++) gtLvlStr[i] = i.ToString();
            for (int n = 1; n <= 50; n++)
            {
                int pct = Mathf.RoundToInt(GuildProgress.PassiveBonus(n) * 100f);
                // Each tooltip states +2% for that level and the cumulative PassiveBonus total; a
                // level listed in SkillLevel gets that skill's name and description appended.
                string tip = n == 1 ? "Nível 1: a guilda nasce aqui." : ("Nível " + n + "  •  materiais +2%  •  Ygras +2%  •  total +" + pct + "%");
                for (int i = 0; i < GuildProgress.SkillLevel.Length; i++) if (GuildProgress.SkillLevel[i] == n) tip += "\n" + GuildProgress.SkillNames[i] + "\n" + GuildProgress.SkillDesc[i];
                gtNodeTip[n] = tip;
            }
        }
        static Texture2D GtIcon(int s, bool on)  // lazy: only icons that get drawn become textures
        {
            // Lit and unlit icons use separate caches; the lit tint is the era colour moved 30%
            // toward white.
            Texture2D[] cache = on ? gtIconOn : gtIconOff;
            // SkillIcons.Get runs only when the slot is empty, so each icon and state pair is
            // created once and then reused.
            if (cache[s] == null) cache[s] = SkillIcons.Get(GuildProgress.SkillIcon[s], on ? Color.Lerp(GtEra[s], Color.white, 0.3f) : GtEra[s]);
            return cache[s];
        }
        float DrawGuildProgressStrip(Rect b, float y)
        {
            // Without extended guild state nothing is drawn and the caller's layout cursor comes
            // back unchanged.
            GuildExtState e = GExt; if (e == null) return y;
            RefreshGuildStrings();
            Color ga = RGB(myGuild.colA);
            const float SH = 92f;
            Rect strip = new Rect(b.x, y, b.width, SH);
            Gui.GlassInset(strip, 14);
            Gui.LevelBadge(new Rect(strip.x + 14f, strip.y + 12f, 68f, 68f), e.level);
            float tx = strip.x + 98f;
            float barW = 360f;
            Gui.Text(new Rect(tx, strip.y + 12f, barW, 20f), "EXP DA GUILDA", 13, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            // Max(1, ...) keeps a zero threshold from dividing by zero; at level 50 the bar is
            // full. Example: 300 of 1200 XP fills a quarter.
            float frac = e.level >= 50 ? 1f : (float)e.xp / Mathf.Max(1, GuildProgress.XpToNext(e.level));
            Gui.Bar(new Rect(tx, strip.y + 36f, barW, 14f), frac, ga, new Color(1, 1, 1, 0.12f), -1);
            Gui.TextFit(new Rect(tx, strip.y + 58f, barW, 22f), gtXpLine, 14, Color.white, TextAnchor.UpperLeft, 0);
            // Permission 16 gates the emblem button; without it the tree button widens from 200 to
            // 240 px and keeps the same right edge.
            bool gb = GuildCan(16);
            float trW = gb ? 200f : 240f;
            if (Gui.Button(new Rect(strip.xMax - 14f - trW, strip.y + 22f, trW, 48f), "Árvore da guilda", Gui.Accent, 17, false))
            { guildTreeOpen = true; emblemEdOpen = false; GUIUtility.keyboardControl = 0; }
            if (gb && Gui.Button(new Rect(strip.xMax - 14f - trW - 12f - 180f, strip.y + 22f, 180f, 48f), "Editar brasão", Gui.PanelLight, 16, false))
                OpenEmblemEditor(false);
            // The inventory button moves left by the emblem button's width plus gap (192 px) only
            // when that button is shown.
            if (Gui.Button(new Rect(strip.xMax - 14f - trW - 12f - (gb ? 192f : 0f) - 170f, strip.y + 22f, 160f, 48f), "Inventário", Gui.PanelLight, 16, false))
            { showSocial = false; OpenSharedStore(0); }
            Gui.TextFit(new Rect(b.x + 4f, strip.yMax + 6f, b.width - 8f, 22f), gtBonusLine, 14, new Color(.75f, 1f, .8f), TextAnchor.UpperLeft, 0);
            // Returns the y below the strip and its bonus line (6 px gap, 22 px line, 8 px
            // spacing), where the caller continues layout.
            return strip.yMax + 36f;
        }
        void DrawGuildTree()
        {
            // Precondition: GExt must be non-null here, because e is dereferenced without a check,
            // unlike in the strip.
            GuildExtState e = GExt;
            EnsureTreeStatics();
            RefreshGuildStrings();
            var ev = Event.current;
            Vector2 mouse = ev.mousePosition;
            float t = Time.unscaledTime;
            // ---- window ----
            const float W = 1360f, H = 960f;
            // Fixed 1360 by 960 window, centred horizontally and placed 50 px from the top.
            Rect pr = new Rect(Gui.W / 2f - W / 2f, 50f, W, H);
            Gui.GlassPanel(pr, 22f);
            // Returning right after close skips drawing the rest of this frame.
            if (Gui.GlassClose(new Rect(pr.xMax - 66f, pr.y + 24f, 36f, 36f))) { guildTreeOpen = false; return; }
            Color ga = RGB(myGuild.colA);
            float lx = pr.x + 32f, lw = 380f;
            float ly = pr.y + 26f;
            Gui.Text(new Rect(lx, ly, lw, 36f), "ÁRVORE DA GUILDA", 26, Color.white, TextAnchor.UpperLeft, 2); ly += 42f;
            var gbT = MyGuildBadge();
            DrawGuildEmblemUI(new Rect(lx, ly, 56f, 56f), gbT, myGuild.emblemVer != 0, myGuild.emblem, ga, RGB(myGuild.colB));
            // the guild name is player text: keep it out of translation
            { bool locs = Loc.Suspend; Loc.Suspend = true;
            Gui.TextFit(new Rect(lx + 68f, ly + 2f, lw - 68f, 28f), "[" + myGuild.tag + "] " + myGuild.name, 20, ga, TextAnchor.UpperLeft, 1);
            // Restores the previous Suspend value instead of clearing it, so an outer suspension
            // stays in force.
            Loc.Suspend = locs; }
            // gtLvlStr is indexed by e.level, so the level must be between 1 and 50.
            Gui.Text(new Rect(lx + 68f, ly + 32f, lw - 68f, 22f), "Nível " + gtLvlStr[e.level] + " / " + 50, 16, Color.white, TextAnchor.UpperLeft, 0);
            ly += 68f;
            // XP bar
            float frac = e.level >= 50 ? 1f : (float)e.xp / Mathf.Max(1, GuildProgress.XpToNext(e.level));
            Gui.Bar(new Rect(lx, ly, lw, 14f), frac, ga, new Color(1, 1, 1, 0.12f), -1);
            Gui.TextFit(new Rect(lx, ly + 18f, lw, 22f), gtXpLine, 14, Color.white, TextAnchor.UpperLeft, 0);
            ly += 44f;
            // Para returns the height it used, so the next text flows below a bonus line that
            // wraps.
            ly += Gui.Para(new Rect(lx, ly, lw, 60f), gtBonusLine, 14, new Color(.75f, 1f, .8f)) + 6f;
            Gui.Para(new Rect(lx, ly, lw, 40f), "EXP da guilda: tudo o que os membros ganham + masmorras, raids e chefes com colegas de guilda no grupo.", 13, Gui.GlassHint);
            ly += 46f;
            // skill blurbs
            for (int i = 0; i < 5; i++)
            {
                Rect rw = new Rect(lx, ly, lw, 118f);
                // A skill row lights up once the guild level reaches its unlock level from
                // SkillLevel.
                bool on = e.level >= GuildProgress.SkillLevel[i];
                Gui.GlassRow(rw, rw.Contains(mouse), on, 12f);
                Rect ic = new Rect(rw.x + 10f, rw.y + 12f, 46f, 46f);
                // GUI.color tints DrawTexture, so it is saved and restored to keep the dimming on
                // this icon only.
                Color prev = GUI.color;
                GUI.color = on ? Color.white : new Color(1f, 1f, 1f, 0.4f);
                GUI.DrawTexture(ic, GtIcon(i, on), ScaleMode.ScaleToFit, true);
                GUI.color = prev;
                Gui.TextFit(new Rect(rw.x + 66f, rw.y + 8f, lw - 180f, 24f), GuildProgress.SkillNames[i], 17,
                    on ? Color.white : new Color(1, 1, 1, 0.55f), TextAnchor.UpperLeft, 1);
                Gui.TextFit(new Rect(rw.xMax - 120f, rw.y + 10f, 110f, 20f), gtSkillState[i], 13,
                    gtSkillReady[i] ? new Color(.6f, 1f, .65f) : Gui.GlassSub, TextAnchor.UpperRight, 0);
                Gui.Para(new Rect(rw.x + 66f, rw.y + 34f, lw - 76f, 40f), GuildProgress.SkillDesc[i], 12, Gui.GlassSub);
                float by = rw.y + 78f;
                // Row 0 holds the banner controls behind permission 32; the pick-up button appears
                // only while the banner is up.
                if (on && i == 0)
                {   // banner
                    if (GuildCan(32))
                    {
                        if (Gui.Button(new Rect(rw.x + 66f, by, 140f, 32f), "Fincar estandarte", Gui.PanelLight, 13, false)) PlantGuildBanner();
                        if (e.bannerUp && Gui.Button(new Rect(rw.x + 214f, by, 140f, 32f), "Pegar estandarte", Gui.PanelLight, 13, false)) PickGuildBanner();
                    }
                    else Gui.TextFit(new Rect(rw.x + 66f, by + 6f, lw - 76f, 20f), "Seu cargo não tem essa permissão.", 12, Gui.GlassHint, TextAnchor.UpperLeft, 0);
                }
                else if (on)
                {   // buff i-1
                    // Rows 1 to 4 activate buff index i - 1 behind permission 8; the button
                    // appears only when RefreshGuildStrings marked the skill ready.
                    int b = i - 1;
                    if (GuildCan(8))
                    {
                        if (gtSkillReady[i] && Gui.Button(new Rect(rw.x + 66f, by, 160f, 32f), "Ativar (24 h)", Gui.Accent, 13, false))
                            ActivateGuildBuff(b);
                    }
                    else Gui.TextFit(new Rect(rw.x + 66f, by + 6f, lw - 76f, 20f), "Seu cargo não tem essa permissão.", 12, Gui.GlassHint, TextAnchor.UpperLeft, 0);
                }
                // 118 px rows plus a 6 px gap.
                ly += 124f;
            }
            // ---- constellation (right) ----
            Rect ar = new Rect(pr.x + 440f, pr.y + 86f, pr.width - 472f, pr.height - 116f);
            Gui.Text(new Rect(ar.x, pr.y + 32f, ar.width, 30f), "Uma estrela por nível  •  a cada 10 níveis, uma skill especial", 15, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            Gui.RoundRect(ar, new Color(.012f, .018f, .04f, .92f), 8f);
            Gui.RoundFrame(ar, new Color(.55f, .62f, .75f, .25f), 1f, 8f);
            // Decorative drawing runs only on Repaint, so layout and input passes skip it.
            if (ev.type == EventType.Repaint)
            {
                if (gtStars == null)
                {
                    // Fixed seed 7 gives the same 90 stars every time; x and y are 0 to 1
                    // fractions of the area, and z is a size of 1 to 3 px.
                    System.Random sr = new System.Random(7);
                    gtStars = new Vector3[90];
                    for (int i = 0; i < gtStars.Length; i++) gtStars[i] = new Vector3((float)sr.NextDouble(), (float)sr.NextDouble(), 1f + (float)sr.NextDouble() * 2f);
                }
                for (int i = 0; i < gtStars.Length; i++)
                {
                    // Alpha swings between 0 and 0.5, and each star's x sets its phase.
                    float tw = 0.25f + 0.25f * Mathf.Sin(t * 1.3f + gtStars[i].x * 40f);
                    Gui.Rect(new Rect(ar.x + 6 + gtStars[i].x * (ar.width - 12), ar.y + 6 + gtStars[i].y * (ar.height - 12), gtStars[i].z, gtStars[i].z), new Color(.8f, .88f, 1f, tw));
                }
            }
            // Cell sizes: ten columns plus margin across, five rows plus margin down.
            float sx = ar.width / 10.5f, sy = ar.height / 5.4f;
            int hover = -1;
            // connecting lines: bright up to your level, faint after; a faint spark
            // rides each lit line so the path reads as alive, not painted-on
            if (ev.type == EventType.Repaint)
                for (int i = 0; i < 49; i++)
                {
                    Vector2 a = GtNodePos(ar, i, sx, sy), bp = GtNodePos(ar, i + 1, sx, sy);
                    // Segment i joins levels i+1 and i+2 and lights once the second is reached;
                    // the era colour changes every ten segments.
                    bool lit = e.level >= i + 2; Color era = GtEra[Mathf.Clamp(i / 10, 0, 4)];
                    if (lit) { DrawLine(a, bp, 7f, new Color(era.r, era.g, era.b, .18f)); DrawLine(a, bp, 2.5f, Color.Lerp(era, Color.white, .45f));
                        // The spark slides along the segment with a per-segment phase offset, and
                        // its alpha follows sin(pi * ph), so it fades at both ends.
                        float ph = Mathf.Repeat(t * 0.35f + i * 0.137f, 1f); Vector2 sp = Vector2.Lerp(a, bp, ph); Gui.RoundRect(new Rect(sp.x - 2.5f, sp.y - 2.5f, 5f, 5f), new Color(1, 1, 1, .8f * Mathf.Sin(ph * 3.1415927f)), 2.5f); }
                    else DrawLine(a, bp, 1.5f, e.level == i + 1 ? new Color(1, 1, 1, .32f) : new Color(.7f, .8f, 1f, .1f));
                }
            for (int n = 0; n < 50; n++)
            {
                int lvl = n + 1; Vector2 p = GtNodePos(ar, n, sx, sy);
                bool capstone = lvl % 10 == 0, on = e.level >= lvl, next = e.level + 1 == lvl;
                int era = Mathf.Clamp(n / 10, 0, 4);
                Color eraC = GtEra[era];
                // Diameters are 50 px for every tenth level, 30 px for level 1 and 18 px
                // otherwise.
                float d = capstone ? 50f : (lvl == 1 ? 30f : 18f);
                Rect nodeRect = new Rect(p.x - d / 2, p.y - d / 2, d, d);
                // Hover is tested on every event type; when nodes overlap, the later node wins.
                if (nodeRect.Contains(mouse)) hover = lvl;
                if (ev.type == EventType.Repaint)
                {
                    if (on)  // era glow
                    {
                        // The glow radius is d scaled by 0.9 for capstones or 1.1 otherwise,
                        // pulsing by 8% with a per-node phase.
                        float gw = d * (capstone ? 0.9f : 1.1f) * (1f + 0.08f * Mathf.Sin(t * 2.2f + n));
                        Gui.RoundRect(new Rect(p.x - gw, p.y - gw, gw * 2, gw * 2), new Color(eraC.r, eraC.g, eraC.b, 0.13f), gw);
                    }
                    Gui.RoundRect(new Rect(nodeRect.x - 3, nodeRect.y - 3, nodeRect.width + 6, nodeRect.height + 6), new Color(.01f, .01f, .03f, .9f), d / 2 + 3);
                    Gui.RoundRect(nodeRect, on ? eraC : (next ? Color.Lerp(eraC, Color.black, 0.5f) : Color.Lerp(eraC, Color.black, 0.8f)), d / 2);
                    if (capstone)  // petal ring: the milestone reads as a skill rune, not a slightly bigger dot
                    {
                        // Capstone levels 10 to 50 map to icons 0 to 4; for example, level 30
                        // draws skill icon 2.
                        int r = lvl / 10 - 1;
                        Color prev = GUI.color;
                        GUI.color = on ? Color.white : new Color(1, 1, 1, next ? 0.8f : 0.38f);
                        GUI.DrawTexture(new Rect(nodeRect.x + d * 0.18f, nodeRect.y + d * 0.18f, d * 0.64f, d * 0.64f), GtIcon(r, on), ScaleMode.ScaleToFit, true);
                        GUI.color = prev;
                        Color ring = on ? new Color(1, .95f, .8f, 0.95f) : new Color(eraC.r, eraC.g, eraC.b, 0.5f);
                        Gui.RoundFrame(nodeRect, ring, 3f, d / 2);
                        float rr = d * 0.78f;
                        Gui.RoundFrame(new Rect(p.x - rr, p.y - rr, rr * 2, rr * 2), new Color(ring.r, ring.g, ring.b, 0.45f), 1.5f, rr);
                        for (int k = 0; k < 3; k++)  // drifting motes
                        {
                            // Each mote orbits at its own speed and phase, on the radius of the
                            // outer ring.
                            float a = t * (0.8f + k * 0.35f) + k * 2.1f + n;
                            Vector2 mp = p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rr;
                            float ms = d * (0.12f - k * 0.02f);
                            Gui.RoundRect(new Rect(mp.x - ms, mp.y - ms, ms * 2, ms * 2), on ? Color.Lerp(eraC, Color.white, .5f) : new Color(eraC.r, eraC.g, eraC.b, .5f), ms);
                        }
                    }
                    else if (on)  // compass-star sparkle on lit stepping stones
                    {
                        float sk = d * 0.9f;
                        Gui.Rect(new Rect(p.x - sk, p.y - 0.75f, sk * 2, 1.5f), new Color(1, 1, 1, .55f));
                        Gui.Rect(new Rect(p.x - 0.75f, p.y - sk, 1.5f, sk * 2), new Color(1, 1, 1, .55f));
                        Gui.RoundRect(new Rect(p.x - d * 0.22f, p.y - d * 0.22f, d * 0.44f, d * 0.44f), new Color(1, 1, 1, .9f), d * 0.22f);
                    }
                    if (next)  // pulsing ring on the next step
                    {
                        float pulse = 0.4f + 0.4f * Mathf.Sin(t * 5f);
                        float rr = d / 2 + 5;
                        Gui.RoundFrame(new Rect(p.x - rr, p.y - rr, rr * 2, rr * 2), new Color(1, 1, 1, pulse), 2f, rr);
                    }
                    // Numbers are drawn only at level 1 and every fifth level, which keeps the
                    // path readable.
                    if (capstone || lvl == 1 || lvl % 5 == 0)
                        Gui.Text(new Rect(p.x - 30, nodeRect.yMax + 4, 60, 18), gtLvlStr[lvl], 12, on ? Color.white : Gui.GlassHint, TextAnchor.UpperCenter, 1);
                }
            }
            // The tooltip is drawn after all nodes so it sits on top.
            if (hover > 0 && ev.type == EventType.Repaint)
            {
                string tip = gtNodeTip[hover];
                // The box is clamped to stay inside the window; capstones get a taller box for the
                // appended skill text.
                Rect tr = new Rect(Mathf.Min(mouse.x + 18, pr.xMax - 400f), Mathf.Min(mouse.y + 14, pr.yMax - 150f), 380f, hover % 10 == 0 ? 140f : 52f);
                Gui.RoundRect(tr, new Color(.03f, .04f, .08f, .96f), 8f);
                Gui.RoundFrame(tr, new Color(1, 1, 1, 0.3f), 1f, 8f);
                Gui.Para(new Rect(tr.x + 12f, tr.y + 10f, tr.width - 24f, tr.height - 20f), tip, 14, Color.white);
            }
        }
        static Vector2 GtNodePos(Rect area, int i, float sx, float sy)
        {
            // Example: index 13 is row 1, col 3, reversed to col 6, so level 14 sits above level
            // 7.
            int row = i / 10, col = i % 10;
            if (row % 2 == 1) col = 9 - col;  // boustrophedon
            float wob = Mathf.Sin(i * 1.7f) * sy * 0.12f;
            // Rows stack upward from the bottom of the area; wob shifts y by up to 12% of a row,
            // using a sine of the index.
            return new Vector2(area.x + (col + 0.75f) * sx, area.yMax - (row + 0.7f) * sy + wob);
        }

        // ---- hat shop (ground floor, next to the dungeon hall) ----
        List<CosmeticEntry> HatShopEntries()
        {
            // Built once and cached: shop hats first, then boss hats; ids that Find does not
            // resolve are skipped.
            if (hatEntries != null) return hatEntries;
            hatEntries = new List<CosmeticEntry>();
            foreach (int id in Cosmetics.ShopHats)
            {
                var ce = Cosmetics.Find(CosmeticKind.Accessory, id);
                if (ce != null) hatEntries.Add(ce);
            }
            foreach (int id in Cosmetics.BossHats)
            {
                var ce = Cosmetics.Find(CosmeticKind.Accessory, id);
                if (ce != null) hatEntries.Add(ce);
            }
            return hatEntries;
        }
        void BuildHatStand()
        {   // a wooden stand with a ball cap + the flavour beret, sitting on the counter
            Vector3 st = new Vector3(49.4f, 0, -9.6f);
            Color wood = C("8a6040");
            SB(st.x, 0, st.z, 0.6f, 0.12f, 0.6f, wood);                       // base plinth
            SB(st.x, 0.12f, st.z, 0.12f, 1.5f, 0.12f, wood);                 // pole
            SB(st.x, 1.0f, st.z, 0.9f, 0.08f, 0.08f, wood);                  // cross-bar
            SB(st.x, 1.62f, st.z, 0.62f, 0.04f, 0.62f);                      // brim disc
            SB(st.x, 1.66f, st.z, 0.38f, HouseFloorY, 0.38f);                      // crown bump
            SB(st.x, 1.68f, st.z, 0.40f, 0.07f, 0.40f, C("ffb347"));         // band
            SB(st.x - 0.42f, 1.08f, st.z, 0.36f, 0.04f, 0.36f);              // flavour beret: flat disc
            SB(st.x - 0.42f, 1.12f, st.z, 0.22f, 0.12f, 0.22f);              // ...puff
            SB(st.x - 0.42f, 1.12f, st.z, 0.23f, 0.04f, 0.23f, C("7b2e8a")); // ...felt cap + stem
            SB(st.x + 0.42f, 1.08f, st.z, 0.26f, 0.1f, 0.26f, C("c0453c"));  // the red one (boss drop)
            SB(st.x + 0.42f, 1.18f, st.z, 0.06f, 0.05f, 0.06f);              // ...tuft postinho
            SB(46f, 2.35f, -8.15f, 2.2f, 0.5f, 0.08f, C("ffb347"), false, true);
        }
        void BuildHatShopNpc()
        {
            MakeNpc("Chapeleira Mimi", "Chapéus", MimiPos, new CharacterLook
            {
                gender = 1, hairStyle = 6, eyeStyle = 3, outfitStyle = 5,
                hairO = C("a53a99"), skinO = C("ffe0c7"), eyeO = C("2f7a52"),
                outfitO = C("7a3d8f"), accentO = C("ffb347"), accessory = 25
            }, OpenHatDialog);
        }
        void OpenHatDialog()
        {
            // Counts unlocked boss hats for the got/total line in the greeting.
            int got = 0; foreach (int id in Cosmetics.BossHats) if (Cosmetics.IsUnlocked(CosmeticKind.Accessory, id)) got++;
            dialog = new Dialog
            {
                title = "Chapeleira Mimi", color = HatColor,
                text = "Bem-vindo à minha chapelaria! Cartolas, boinas, coroas... tudo feito à mão.\n" +
                       "Os chapéus mais raros eu não vendo: só os chefes guardam esses. Derrote-os e o chapéu vai direto para a sua coleção!\n" +
                       "Chapéus raros: " + got + "/" + Cosmetics.BossHats.Length
            };
            // Clearing dialog before opening the shop ends the conversation.
            dialog.Add("Ver os chapéus", () => { dialog = null; OpenHatShop(); });
            dialog.Add("Chapéus raros", OpenRareHatsDialog);
            dialog.Add("Fechar", Close);
        }
        void OpenRareHatsDialog()
        {
            dialog = new Dialog { title = "Chapéus raros", color = VoxelFactory.Hex("ffd34d"),
                text = "Chefes de região: 12% de chance.  Raijorn e chefes do mar: 35%.\n" +
                       "Só cai um chapéu que você ainda não tem.\n" };
            // Lists every boss hat and whether it is already unlocked.
            foreach (int id in Cosmetics.BossHats)
                dialog.text += "\n" + Cosmetics.Name(CosmeticKind.Accessory, id) + (Cosmetics.IsUnlocked(CosmeticKind.Accessory, id) ? "  -  obtido" : "  -  ainda não");
            dialog.Add("Ver os chapéus", () => { dialog = null; OpenHatShop(); });
            dialog.Add("Fechar", Close);
        }
        /// <summary>
        /// Opens wardrobe tab 1 in shop mode with the scroll reset to the top.
        /// </summary>
        void OpenHatShop() { OpenWardrobeTab(1); hatShop = true; shopScroll = Vector2.zero; }
        void TryDropBossHat(MonsterDef d, int level, Vector3 pos)
        {
            if (d == null || !d.boss) return;
            // Sea bosses roll 35%, giant bosses that are not sea bosses roll 12%, and any other
            // boss rolls 35%.
            float chance = d.sea ? 0.35f : d.giant ? 0.12f : 0.35f;
            // NextDouble is in [0, 1), so a 0.35 chance succeeds for rolls below 0.35.
            if (rng.NextDouble() >= chance) return;
            var pool = new List<int>();
            // Only hats not yet unlocked are eligible, so a drop never repeats a hat; once all are
            // owned, nothing drops.
            foreach (int id in Cosmetics.BossHats) if (!Cosmetics.IsUnlocked(CosmeticKind.Accessory, id)) pool.Add(id);
            if (pool.Count == 0) return;                              // nothing new to win
            int hat = pool[rng.Next(pool.Count)];
            Cosmetics.Unlock(CosmeticKind.Accessory, hat);
            string hatName = Cosmetics.Name(CosmeticKind.Accessory, hat);
            var col = VoxelFactory.Hex("ffd34d");
            Fx.Text("CHAPÉU RARO!", pos + Vector3.up * 4.2f, col, 0.8f, 2f);
            AddChat("Sistema", "Você conseguiu um chapéu raro: " + hatName + "! Ele foi para a sua coleção.", col);
            // Floating text and the chat line appear at once, while the banner and sounds follow
            // through the coroutine.
            StartCoroutine(HatDropFx(hatName));
        }
        IEnumerator HatDropFx(string hatName)
        {
            yield return new WaitForSecondsRealtime(4.2f);   // let the boss's own death banner land first
            var col = VoxelFactory.Hex("ffd34d");
            Fx.Banner("CHAPÉU RARO!", hatName + " foi para a sua coleção", col, 3.5f);
            Sfx.Play(Snd.Loot, 1.0f, 1.1f); Sfx.Play(Snd.Cheer, 0.5f, 1.2f, 0.06f);
            // The player may be gone after the wait, in which case the particle burst is skipped.
            if (player != null) Fx.Burst(player.transform.position + Vector3.up * 1.6f, col, 30, 6f, 0.12f, 0.8f);
        }
    }
}
