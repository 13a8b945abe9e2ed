/*
 * Runs the territory war in realm 1, draws its HUD and map markers, keeps the cosmetic wardrobe,
 * and spawns water ripples and splashes, all as part of WorldMode. UpdateWar runs each frame and
 * writes warNear, warProg and warContested. DrawWarHud and DrawValharOverlay then read those
 * fields together with the ValharWar scores and owners. TickWardrobe calls SyncWardrobe on a timer
 * to copy eligible items into Save.wardrobe. BuildWardList turns that collection into the tiles
 * DrawWardrobePicker shows, and a chosen tile is applied through SetAppear or SetWeaponSkin.
 * Weapon skins are kept in Save.wskin as "type|key" strings, and WaterSplash always also calls
 * WaterRipple.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>O que a guerra de territórios mostra no topo da tela e arredores.</summary>
        void UpdateWar(Vector3 pp, float dt)
        {
            // warNear is cleared before any early return, so the HUD shows no territory card
            // outside realm 1 or inside a dungeon.
            warNear = -1;
            if (gen == null || gen.realm != 1 || inDungeon) return;
            // online: pede o estado da guerra enquanto não o conhece;
            // offline: soma os pontos das facções donas a cada minuto
            if (WorldNet.Online && WorldNet.I != null && !ValharWar.Known
                && Time.unscaledTime > warReqT) { warReqT = Time.unscaledTime + 15f; WorldNet.I.SendSocial(43); }
            // While online, the state request on the line above is repeated every 15 s until
            // ValharWar.Known is set. While offline, scores are added here every 60 s of unscaled
            // time instead. Owner ids start at 1 and 0 means unowned, so points go to Points[owner
            // - 1]. For example, territory 6 owned by faction 2 adds PerMinute(6) to Points[1].
            if (!WorldNet.Online && Time.unscaledTime > warLocalTick)
            {
                warLocalTick = Time.unscaledTime + 60f;
                // The war always has seven territories, indices 0 to 6, and index 6 is handled
                // separately in several places below.
                for (int t = 0; t < 7; t++)
                    if (ValharWar.Owners[t] >= 1) ValharWar.Points[ValharWar.Owners[t] - 1] += ValharWar.PerMinute(t);
            }
            // território mais próximo dentro do seu raio
            float bestD = float.MaxValue;
            for (int t = 0; t < 7; t++)
            {
                // The distance is the magnitude of Combat.Flat applied to the offset between the
                // territory flag and the player.
                float d = Combat.Flat(warPos[t] - pp).magnitude;
                // The test is strict, so where territory radii overlap the closest one wins, and
                // on an exact tie the lower index is kept.
                if (d < ValharWar.Radius(t) && d < bestD) { bestD = d; warNear = t; }
            }
            // o progresso dos demais decai aos poucos
            for (int t = 0; t < 7; t++)
                if (t != warNear) warProg[t] = Mathf.MoveTowards(warProg[t], 0, dt * 0.05f);
            // The decay above has already run, at 0.05 per second (a full bar empties in 20 s).
            // The nearest territory is skipped by that decay, so its progress stays frozen while
            // the player is dead or has no faction.
            if (warNear < 0 || player == null || !player.IsAlive || Save.faction < 1)
            { warContested = false; return; }
            // T is the nearest territory, and warContested is recomputed from false on every
            // frame.
            int T = warNear;
            warContested = false;
            {
                // The contest radius reaches 4 units past the capture radius, so enemies just
                // outside the edge still block a capture.
                float r = ValharWar.Radius(T) + 4f;
                // A local fighter counts as an enemy only if it is not the player, is alive, has a
                // team in the PFine..PPolished range, and is not on PlayerTeam.
                foreach (var f in fighters)
                    if (f != null && f != player && f.IsAlive && f.team >= PFine && f.team <= PPolished && f.team != PlayerTeam
                        && Combat.Flat(f.transform.position - warPos[T]).magnitude < r) { warContested = true; break; }
                // Remote players are scanned only when no local enemy has been found yet, and
                // entries with a missing value or fighter are skipped.
                if (!warContested && WorldNet.I != null)
                    foreach (var kv in WorldNet.I.remotes)
                    {
                        var f = kv.Value?.f;
                        if (f != null && f.IsAlive && f.team >= PFine && f.team <= PPolished && f.team != PlayerTeam
                            && Combat.Flat(f.transform.position - warPos[T]).magnitude < r) { warContested = true; break; }
                    }
            }
            // A territory your faction already owns can't be captured again, so its progress is
            // held at 0. The contest flag computed above still stands for this frame.
            if (ValharWar.Owners[T] == Save.faction) { warProg[T] = 0; return; } // já é seu
            // Territory 6 uses a different capture duration from the other six.
            float durBase = (T == 6) ? CorruptDonutOuter : GalHoldZ1;
            // While contested, progress drains at half the capture rate. If durBase were 40, a bar
            // at 0.5 would fill uncontested in 20 s but would take 40 s to drain.
            if (warContested) { warProg[T] = Mathf.MoveTowards(warProg[T], 0, dt / durBase * 0.5f); return; }
            // Uncontested progress grows by dt/durBase, so a full capture takes durBase seconds of
            // standing in the area.
            warProg[T] += dt / durBase;
            // The chance per frame is dt*3, which gives about three motes per second in the
            // player's faction colour.
            if (UnityEngine.Random.value < dt * 3f)
                using (NetSync.Scope net = NetSync.Local())
                    Fx.Mote(warPos[T] + new Vector3(UnityEngine.Random.Range(-3f, 3f), 0.5f, UnityEngine.Random.Range(-3f, 3f)), Vector3.up * 3f, Color.white, WorldGen.FactionColors[Save.faction - 1], 0.12f, 1.4f, 0);
            // Progress is reset to 0 before CaptureTerritory is called.
            if (warProg[T] >= 1f) { warProg[T] = 0; CaptureTerritory(T); }
        }

        /// <summary>Placar da guerra de territórios no topo da tela e barra de conquista
        /// do território em que o jogador está.</summary>
        void DrawWarHud()
        {
            // Uses the same realm and dungeon gate as UpdateWar, and also needs a player.
            if (gen == null || gen.realm != 1 || player == null || inDungeon) return;
            // Ranking returns faction ids starting at 1. The loops below read its first three
            // entries.
            int[] rk = ValharWar.Ranking();
            float w = ReviveWait, cy = 66;
            var bar = new UnityEngine.Rect(Gui.W / 2f - w / 2f, 74, w, cy);
            HudGlass.Panel(bar, TunnelCeil);
            Gui.Text(new UnityEngine.Rect(bar.x + TunnelCeil, bar.y + 4, bar.width - 28, GalHoldZ1),
                "GUERRA DE TERRITÓRIOS  •  temporada " + ValharWar.Season + "  •  termina em " + ValharWar.TimeLeft(),
                PHay, new Color(1f, 0.9f, RollTime), TextAnchor.MiddleCenter, 1);
            // placar: três facções ordenadas
            float cw = (w - 28 - FarCell) / 3f;
            // The leader's score is floored at 1, so the division below never divides by zero when
            // every faction has 0 points.
            int lead0 = Mathf.Max(1, ValharWar.Points[rk[0] - 1]);
            // Draws one cell per ranked faction, left to right in rank order.
            for (int i = 0; i < 3; i++)
            {
                int f = rk[i];
                var col = WorldGen.FactionColors[f - 1];
                // Cells are cw wide and spaced cw + 8 apart, starting from the panel's left inset.
                var r = new UnityEngine.Rect(bar.x + TunnelCeil + i * (cw + 8f), bar.y + 26, cw, 32f);
                // The player's own faction gets a stronger fill and an outline frame.
                bool mine = f == Save.faction;
                Gui.RoundRect(r, new Color(col.r * NarrOut, col.g * NarrOut, col.b * NarrOut, mine ? 0.75f : 0.5f), 9);
                // barra de progresso contra o líder
                Gui.RoundRect(new UnityEngine.Rect(r.x, r.yMax - 4, r.width * Mathf.Clamp01(ValharWar.Points[f - 1] / (float)lead0), 4), col, 2);
                if (mine) Gui.RoundFrame(r, col, 1.6f, 9);
                // The rank label uses a gold tint for first place and white for the others.
                Gui.Text(new UnityEngine.Rect(r.x + 6, r.y, 30, r.height - 2), (i + 1) + "º", PCrystal, i == 0 ? new Color(1f, RiftClose, 0.35f) : Color.white, TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new UnityEngine.Rect(r.x + TrSpeed, r.y + 1, cw - TravSpawnMin, FarCell), WorldGen.FactionNames[f - 1], PHay, Color.Lerp(col, Color.white, AltarStepRise), TextAnchor.UpperLeft, 1);
                Gui.Text(new UnityEngine.Rect(r.x + TrSpeed, r.y + 15, cw - TravSpawnMin, TunnelCeil), ValharWar.Territories(f) + " território(s)", PTile, new Color(1, 1, 1, 0.75f), TextAnchor.UpperLeft, 1);
                // The N0 format adds thousands separators to the score.
                Gui.Text(new UnityEngine.Rect(r.xMax - EgAnimR, r.y, 74, r.height - 2), ValharWar.Points[f - 1].ToString("N0"), 16, Color.white, TextAnchor.MiddleRight, 2);
            }
            // território sob o jogador
            if (warNear < 0) return;
            // warNear comes from UpdateWar, so the territory card appears only while the player is
            // inside a territory's radius.
            int t = warNear;
            int own = ValharWar.Owners[t];
            // own is the owner id of this territory. OwnerCol and OwnerName turn it into a colour
            // and a name.
            var oc = ValharWar.OwnerCol(own);
            var cb = new UnityEngine.Rect(Gui.W / 2f - 230, bar.yMax + 12, 460, CathGarden);
            HudGlass.Panel(cb, 12);
            Gui.TextFit(new UnityEngine.Rect(cb.x + TunnelCeil, cb.y + 4, cb.width - 28, 22), ValharWar.Names[t].ToUpperInvariant() + "  •  " + ValharWar.OwnerName(own), 15, Color.Lerp(oc, Color.white, NarrOut), TextAnchor.MiddleCenter, 1);
            var barX = new UnityEngine.Rect(cb.x + FarCell, cb.y + 32, cb.width - 32, TunnelCeil);
            Gui.RoundRect(barX, new Color(0.08f, 0.1f, 0.2f, RollTime), 7);
            // fc falls back to white when the player has no faction, but it is only drawn in
            // branches that need a faction.
            var fc = Save.faction > 0 ? WorldGen.FactionColors[Save.faction - 1] : Color.white;
            string txt;
            // Choose the message by case: no faction yet, territory already yours (a full bar in
            // your colour), or capture progress.
            if (Save.faction < 1) txt = "escolha uma facção (Ylva, no porto) para conquistar territórios";
            else if (own == Save.faction) { txt = "território da sua facção  •  defenda!"; Gui.RoundRect(barX, new Color(fc.r, fc.g, fc.b, RiftClose), 7); }
            else
            {
                // The width never drops below the bar height, so even 1% progress still shows a
                // rounded pill. The fill is dimmed to alpha 0.5 while the territory is contested.
                Gui.RoundRect(new UnityEngine.Rect(barX.x, barX.y, Mathf.Max(barX.height, barX.width * warProg[t]), barX.height), new Color(fc.r, fc.g, fc.b, warContested ? 0.5f : 0.95f), 7);
                // The percentage is rounded down, so 0.999 shows as 99% and never reaches 100%
                // before the capture happens.
                txt = warContested ? "CONTESTADO  •  derrote os inimigos da área" : "conquistando...  " + Mathf.FloorToInt(warProg[t] * 100f) + "%";
            }
            Gui.Text(barX, txt, 12, Color.white, TextAnchor.MiddleCenter, 2);
        }

        /// <summary>A guerra no mapa: anéis (costa/médio/interior/coração), capitais e bases,
        /// todas com a facção dona; tocar mostra o cartão informativo. Zoom na tela inteira.</summary>
        void DrawValharOverlay(UnityEngine.Rect clip, Func<Vector2, Vector2> toScreen, float ppm,
                               bool showCapitalNames, bool useRealPos)
        {
            // bs is the on-screen size in pixels of about 400 m at the current zoom. It is clamped
            // to a maximum and drives every badge size and text threshold below.
            float bs = Mathf.Clamp(ppm * 400f, 0f, TrSpeed); // diâmetro atual de ~400 m, em px
            // rótulo do anel em coordenadas do mundo (passado ao toScreen)
            Action<float, string, Color> ring = (r0, label, o) =>
            {
                // The label sits at world point (0, -r0*4.5) and is drawn only when that point
                // falls inside the clip rectangle.
                var p = toScreen(new Vector2(0, -r0 * 4.5f)); // no topo do anel, sem tapar o centro
                if (clip.Contains(p))
                    Gui.Text(new UnityEngine.Rect(p.x - EgShowR, p.y - 11, 300, 22), label, Mathf.RoundToInt(Mathf.Clamp(bs * 0.5f, 12, FarCell)), o, TextAnchor.MiddleCenter, 2);
            };
            // When zoomed far out (bs under 9 px), nothing is drawn and no tap tips are added.
            if (bs < 9f) return;
            // The ring labels appear only at closer zoom levels than the badges do.
            if (bs >= SvmFogCell)
            {
                ring(SerpentR, "Costa  •  " + ValharWar.CoastLv, new Color(0.75f, 1f, RollTime));
                ring(235f, "Anel do meio  •  " + ValharWar.MiddleLv, new Color(1f, 0.9f, 0.55f));
                ring(140f, "Anel interno  •  " + ValharWar.InnerLv, new Color(1f, 0.6f, NarrIn));
                ring(EgAnimR, "Coração de Valhar  •  " + ValharWar.HeartLv, new Color(RiftClose, 0.65f, 1f));
            }
            // Porto de Valhar
            var port = toScreen(WorldGen.ValharPort);
            // The port badge always draws once the port is in view, but its name label needs bs of
            // at least GalHoldZ1.
            if (clip.Contains(port))
            {
                MapIcons.LandmarkBadge(port, new Color(0.55f, 0.75f, 1f), bs * 0.8f, "anchor", bs >= GalHoldZ1 ? "Porto de Valhar" : null);
                // mapTips collects the tap targets for the info card, each with a hit radius equal
                // to half the badge size.
                mapTips.Add(new MapTip { pos = port, rad = bs * 0.4f, title = "Porto de Valhar",
                    sub = "Chegada pelo mar. A Recrutadora Ylva escolhe sua facção aqui. Zona segura.",
                    col = new Color(0.55f, 0.75f, 1f) });
            }
            // capitais
            for (int f = 0; f < 3; f++)
            {
                // Capital indices run from 0 to 2 while faction ids start at 1, hence
                // Territories(f + 1) and Points[f] below.
                var c = toScreen(WorldGen.Capitals[f]);
                if (!clip.Contains(c)) continue;
                var col = WorldGen.FactionColors[f];
                // A capital's name is shown only when the caller asks for capital names and the
                // zoom is close enough.
                MapIcons.LandmarkBadge(c, col, bs, "shield", showCapitalNames && bs >= AltarTopR ? WorldGen.FactionNames[f] : null);
                mapTips.Add(new MapTip { pos = c, rad = bs * 0.5f, title = WorldGen.FactionNames[f] + "  •  capital",
                    sub = "Zona segura para a facção (renascimento, arauto e loja de honra). Inimigos são atacados pelos guardas. "
                        + ValharWar.Territories(f + 1) + " território(s)  •  " + ValharWar.Points[f].ToString("N0") + " pontos.",
                    col = col });
            }
            // bases
            for (int i = 0; i < 7; i++)
            {
                // no overlay aberto (minimapa), usa as bandeiras reais do mundo; no mapa-múndi,
                // usa as posições de base do save (que representam o mesmo espaço)
                var wp = useRealPos && warFlags[i] != null
                    ? new Vector2(warPos[i].x, warPos[i].z) : ValharWar.BasePos(i);
                // Bases falling outside the clip area are skipped entirely, including their tap
                // tip.
                var p = toScreen(wp);
                if (!clip.Contains(p)) continue;
                int own = ValharWar.Owners[i];
                var col = ValharWar.OwnerCol(own);
                // Territory 6 gets a larger crown badge, and the other six get flags.
                float dia = bs * (i == 6 ? 0.95f : 0.75f);
                // Base names appear from bs 22 px upward.
                MapIcons.LandmarkBadge(p, col, dia, i == 6 ? "crown" : "flag", bs >= 22 ? ValharWar.Names[i] : null);
                mapTips.Add(new MapTip { pos = p, rad = dia * 0.5f, title = ValharWar.Names[i] + "  •  " + ValharWar.OwnerName(own),
                    sub = ValharWar.Kind(i) + " da guerra de territórios. Fique na área sem inimigos para conquistar. Rende "
                        + ValharWar.PerMinute(i) + " ponto(s) por minuto para a facção dona.",
                    col = col });
            }
        }

        /// <summary>Painel do placar da guerra de territórios,
        /// com o ranking das facções e os pontos acumulados na temporada.</summary>
        void DrawWarMapPanel(UnityEngine.Rect at)
        {
            // Ranking again returns faction ids starting at 1. Only the top three are listed.
            int[] rk = ValharWar.Ranking();
            var r = new UnityEngine.Rect(at.x, at.y, 300, 172);
            // A dark copy of the panel, shifted 3 px down and drawn first, acts as a drop shadow.
            Gui.RoundRect(new UnityEngine.Rect(r.x, r.y + 3, r.width, r.height), new Color(0, 0, 0, NarrOut), 12);
            Gui.RoundRect(r, new Color(0.04f, 0.05f, 0.1f, 0.88f), 12);
            Gui.RoundFrame(r, new Color(1f, RiftClose, 0.5f, 0.6f), 1.4f, 12);
            Gui.Text(new UnityEngine.Rect(r.x + TunnelCeil, r.y + 8, r.width - 28, 22), "GUERRA DE TERRITÓRIOS", 15, new Color(1f, RiftClose, 0.5f), TextAnchor.UpperLeft, 1);
            Gui.Text(new UnityEngine.Rect(r.x + TunnelCeil, r.y + 28, r.width - 28, AltarTopR), "temporada " + ValharWar.Season + "  •  termina em " + ValharWar.TimeLeft(), 12, new Color(1, 1, 1, 0.65f), TextAnchor.UpperLeft, 0);
            for (int i = 0; i < 3; i++)
            {
                int f = rk[i];
                var col = WorldGen.FactionColors[f - 1];
                // Each ranked row is placed AscMax below the previous one, starting 54 px under
                // the panel top.
                float y = r.y + 54 + i * AscMax;
                Gui.Text(new UnityEngine.Rect(r.x + TunnelCeil, y, 30, SvmFogCell), (i + 1) + "º", 16, i == 0 ? new Color(1f, RiftClose, 0.35f) : Color.white, TextAnchor.MiddleLeft, 1);
                Gui.RoundRect(new UnityEngine.Rect(r.x + CorruptCrossL, y + 6, 12, 12), col, 3);
                Gui.TextFit(new UnityEngine.Rect(r.x + 62, y, DomeUp, SvmFogCell), WorldGen.FactionNames[f - 1], 14, Color.Lerp(col, Color.white, NarrOut), TextAnchor.MiddleLeft, 0);
                Gui.Text(new UnityEngine.Rect(r.x + EgShowR, y, CoreHalfGap, SvmFogCell), ValharWar.Points[f - 1].ToString("N0") + " pts  •  " + ValharWar.Territories(f) + " terr.", PHay, Color.white, TextAnchor.MiddleRight, 0);
            }
            // The footer shows the level range from ValharWar.MinLevel to ValharWar.MaxLevel.
            Gui.Text(new UnityEngine.Rect(r.x + TunnelCeil, r.yMax - 26, r.width - 28, GalHoldZ1), "PvP aberto fora das capitais  •  Nv " + ValharWar.MinLevel + "-" + ValharWar.MaxLevel, 12, new Color(1f, 0.6f, 0.55f), TextAnchor.UpperLeft, 0);
        }

        /// <summary>
        /// Draws the appearance picker for slot wardPick, where 0 to 3 are gear slots and 4 is the
        /// weapon. It returns the hovered item, or null, and setting wardPick to -1 closes the
        /// picker.
        /// </summary>
        Item DrawWardrobePicker(UnityEngine.Rect area, Vector2 mouse)
        {
            string[] slotNames = { "Cabeça", "Peitoral", "Pernas", "Costas", "Arma" };
            Gui.RoundRect(area, new Color(0.05f, 0.06f, 0.1f, 0.97f), FarCell);
            Gui.RoundFrame(area, new Color(CharSec.r, CharSec.g, CharSec.b, 0.6f), 1.4f, FarCell);
            // The weapon tab adds the name of the current weapon type to the header.
            string head = "COLEÇÃO  ·  " + slotNames[wardPick]
                        + (wardPick == 4 ? " (" + WeaponRegistry.NameOf(Save.weapon) + ")" : "");
            Gui.TextFit(new UnityEngine.Rect(area.x + FarCell, area.y + 12, area.width - ExploreRadius, SvmFogCell), head, PCrystal, Color.white, TextAnchor.UpperLeft, 1);
            var close = new UnityEngine.Rect(area.xMax - CorruptCrossL, area.y + 8, 32, 32);
            // Closing stops the draw here and returns null, so no tiles or tooltip are drawn on
            // this frame.
            if (Gui.GlassClose(close))
            { wardPick = -1; return null; }
            Gui.TextFit(new UnityEngine.Rect(area.x + FarCell, area.y + GlHalf, area.width - 32, AltarTopR),
                "Tudo o que você já pegou fica aqui para usar como visual (só aparência)", 12, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            // filtro por grau (o primeiro botão mostra todos)
            var gr = new UnityEngine.Rect(area.x + 12, area.y + 60, area.width - SvmFogCell, 26);
            // The buttons share the row with 4 px gaps. For example, 5 buttons in a 400 px row are
            // each (400 - 16) / 5 = 76.8 px wide.
            float gw = (gr.width - 4f * (WardGradeNames.Length - 1)) / WardGradeNames.Length;
            for (int i = 0; i < WardGradeNames.Length; i++)
            {
                var gb = new UnityEngine.Rect(gr.x + i * (gw + 4), gr.y, gw, gr.height);
                // Button i stands for grade i - 1, so button 0 means all grades (-1) and button 1
                // means rarity 0.
                bool on = wardGrade == i - 1, gh = gb.Contains(mouse);
                var gcol = i == 0 ? new Color(RiftClose, RiftClose, 0.9f) : RarityInfo.Color((Rarity)(byte)(i - 1));
                Gui.RoundRect(gb, on ? new Color(gcol.r * 0.4f, gcol.g * 0.4f, gcol.b * 0.4f, 0.95f)
                    : new Color(1, 1, 1, gh ? 0.10f : 0.04f), 13);
                Gui.RoundFrame(gb, new Color(gcol.r, gcol.g, gcol.b, on ? 0.95f : NarrOut), on ? 1.4f : 1f, 13);
                Gui.TextFit(gb, WardGradeNames[i], PTile, on ? Color.white : new Color(gcol.r, gcol.g, gcol.b, 0.9f), TextAnchor.MiddleCenter, 1);
                // Changing the grade filter also resets the scroll to the top, because the list
                // length changes.
                if (GUI.Button(gb, GUIContent.none, GUIStyle.none))
                { wardGrade = i - 1; wardScroll = Vector2.zero; Sfx.Play(Snd.Click, 0.35f, 1.3f); }
            }
            // The list is rebuilt on every draw, so the grade filter and new pickups show up at
            // once.
            BuildWardList(wardPick);
            // visual atual daquele slot
            string cur;
            // cur is the key of the look currently applied to this slot, or "" when there is none.
            // An empty cur therefore highlights the "equipped" tile, whose key is also "".
            if (wardPick == 4) cur = WeaponSkinKey(Save.weapon);
            else cur = (Save.appear != null && wardPick < Save.appear.Length) ? (Save.appear[wardPick] ?? "") : "";
            var rect = new UnityEngine.Rect(area.x + 10, area.y + RnSpacing, area.width - GalHoldZ1, area.height - 106);
            // Tiles sit on a 74 px grid. For example, 20 entries in 4 columns take 5 rows, so the
            // content is 370 px tall.
            int cols = Mathf.Max(1, Mathf.FloorToInt((rect.width - FarCell) / 74f));
            int rows = (wardList.Count + cols - 1) / cols;
            var content = new UnityEngine.Rect(0, 0, cols * 74, Mathf.Max(rect.height, rows * 74));
            // The mouse is moved into scroll-content coordinates (minus the view origin, plus the
            // scroll offset), because tiles are laid out inside the scroll view.
            Event ev = Event.current; Vector2 lm = mouse - new Vector2(rect.x, rect.y) + wardScroll;
            // Hover counts only while the mouse is inside the visible viewport, so tiles scrolled
            // out of view don't react.
            bool ih = rect.Contains(mouse);
            Item hover = null;
            string pickKey = null;
            wardScroll = GUI.BeginScrollView(rect, wardScroll, content);
            for (int i = 0; i < wardList.Count; i++)
            {
                var e = wardList[i];
                var b = new UnityEngine.Rect((i % cols) * 74 + 3, (i / cols) * 74 + 3, 66, 66);
                bool on = e.key == cur, bh = ih && b.Contains(lm);
                if (on) Gui.RoundRect(new UnityEngine.Rect(b.x - 3, b.y - 3, b.width + 6, b.height + 6), new Color(CharSec.r, CharSec.g, CharSec.b, NarrIn), 12);
                // "-" means wear just the outfit, and "" with no item means nothing is equipped.
                // Both are drawn as text tiles.
                if (e.key == "-" || (e.key == "" && e.item == null))
                {
                    // vaga sem item: "só a roupa" ou nada equipado
                    Gui.RoundRect(b, new Color(1, 1, 1, bh ? 0.14f : 0.06f), 10);
                    Gui.TextFit(new UnityEngine.Rect(b.x + 4, b.y, b.width - 8, b.height), e.key == "-" ? "Só a roupa" : "Nada equipado", PTile, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                }
                else ItemIcons.Slot(b, e.item, on || bh, false);
                // A "" tile that has an item is the piece actually equipped, and it gets a small
                // tag.
                if (e.key == "" && e.item != null)
                    Gui.Text(new UnityEngine.Rect(b.x + 2, b.yMax - FarCell, b.width - 4, TunnelCeil), wardPick == 4 ? "equipada" : "equipado", 10, Gui.Accent, TextAnchor.LowerCenter, 1);
                // A left click records the key and consumes the event. The choice is applied only
                // after the scroll view has ended.
                if (bh) { if (e.item != null) hover = e.item; if (ev.type == EventType.MouseDown && ev.button == 0) { pickKey = e.key; ev.Use(); } }
            }
            GUI.EndScrollView();
            // The list always starts with fixed entries (one on the weapon tab, two otherwise), so
            // a count no higher than that means nothing collected matches.
            bool underOnly = wardList.Count <= (wardPick == 4 ? 1 : 2); // só o equipado (e "só a roupa"), nada guardado
            if (underOnly)
                Gui.TextFit(new UnityEngine.Rect(rect.x + 10, rect.y + 84, rect.width - GalHoldZ1, CorruptDonutOuter),
                    "Nenhum visual guardado ainda" + (wardGrade >= 0 ? " nesse grau" : "") + ". Tudo o que você pegar daqui pra frente entra na coleção.", PHay, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            if (hover != null)
            {
                var note = new UnityEngine.Rect(area.x + 12, area.yMax - TrSpeed, area.width - SvmFogCell, 26);
                Gui.RoundRect(note, new Color(0, 0, 0, 0.6f), 10);
                Gui.TextFit(new UnityEngine.Rect(note.x + 10, note.y, note.width - GalHoldZ1, note.height), hover.name + "  ·  " + RarityInfo.Name(hover.rarity), PHay, hover.RarityColor, TextAnchor.MiddleLeft, 1);
            }
            if (pickKey != null)
            {
                // The weapon tab stores the skin per weapon type, and other slots go through
                // SetAppear. Either way the picker then closes.
                if (wardPick == 4) SetWeaponSkin(Save.weapon, pickKey);
                else SetAppear(wardPick, pickKey);
                wardPick = -1;
            }
            return hover;
        }
        /// <summary>Mantém o guarda-roupa do save atual sincronizado com o que está sendo
        /// juntado (inventário + armazém + carrinho), throttled. A coleção é independente
        /// do que está equipado — trocar de roupa não apaga nada guardado.</summary>
        void SyncWardrobe()
        {
            // Returns early when there is no save or no item list. Otherwise it makes sure the
            // wardrobe list exists.
            var s = Save;
            if (s == null || s.items == null) return;
            if (s.wardrobe == null) s.wardrobe = new List<WardrobeSkin>();
            // The wardSeen and wardKeys caches belong to wardFor. When the save changes they are
            // cleared, and the keys are reloaded from the stored wardrobe.
            if (wardFor != s)
            {
                // troca de save: recarrega as chaves já guardadas
                wardFor = s;
                wardSeen.Clear(); wardKeys.Clear();
                foreach (var w in s.wardrobe) if (w != null && !string.IsNullOrEmpty(w.key)) wardKeys.Add(w.key);
            }
            bool added = false;
            void Look(List<Item> list)
            {
                if (list == null) return;
                foreach (var it in list)
                {
                    if (it == null) continue;
                    // sem uid não dá pra marcar o item como já visto
                    if (it.uid > 0 && wardSeen.Contains(it.uid)) continue;
                    if (it.uid > 0) wardSeen.Add(it.uid);
                    // Only items that pass Wardrobe.Eligible are collected. Each distinct
                    // Wardrobe.Key is added once.
                    if (!Wardrobe.Eligible(it)) continue;
                    string k = Wardrobe.Key(it);
                    if (wardKeys.Contains(k)) continue;
                    wardKeys.Add(k);
                    s.wardrobe.Add(Wardrobe.From(it));
                    added = true;
                }
            }
            // Scans inventory, storage and cart, in that order.
            Look(s.items); Look(s.storage); Look(s.cart);
            // The size cap is applied only when something was added on this pass.
            if (!added) return;
            // teto para o save não crescer sem fim: descarta do mais comum pro mais
            // raro, mas só o que não está sendo usado como aparência agora
            while (s.wardrobe.Count > 900)
            {
                // Looks for the first entry of the lowest rarity, from 0 to 5, that isn't
                // currently worn. For example, with 902 entries this runs twice and removes two
                // commons first.
                int drop = -1;
                for (int r = 0; r <= 5 && drop < 0; r++)
                    for (int i = 0; i < s.wardrobe.Count; i++)
                        if (s.wardrobe[i].rarity == r && !WardInUse(s.wardrobe[i].key)) { drop = i; break; }
                // If every remaining entry is in use or above rarity 5, trimming stops and the
                // list may stay over 900.
                if (drop < 0) break;
                // The key set is kept in step with the list, so the removed look can be collected
                // again later.
                wardKeys.Remove(s.wardrobe[drop].key);
                s.wardrobe.RemoveAt(drop);
            }
        }

        /// <summary>O guardado está sendo visto em algum slot de aparência?</summary>
        bool WardInUse(string key)
        {
            // Appearance slots store a collected look as "w:" + key, the same form BuildWardList
            // gives it.
            if (Save.appear != null)
                foreach (var a in Save.appear) if (a == "w:" + key) return true;
            // Weapon skins are stored as "type|key", so a match on the ending finds the key under
            // any weapon type.
            if (Save.wskin != null)
                foreach (var g in Save.wskin) if (g != null && g.EndsWith("|" + key)) return true;
            return false;
        }

        void TickWardrobe(float dt)
        {
            // Counts down and calls SyncWardrobe once every 1.5 s. The first call happens as soon
            // as wardT is at or below 0.
            wardT -= dt;
            if (wardT > 0) return;
            wardT = 1.5f;
            SyncWardrobe();
        }
        string WeaponSkinKey(int wt)
        {
            // Returns "" when there is no list or no entry for this type.
            if (Save.wskin == null) return "";
            string pre = wt + "|";
            // The prefix includes the '|', so type 3 matches "3|x" but not "13|x". The first match
            // wins, and "3|abc" returns "abc".
            foreach (var w in Save.wskin) if (w != null && w.StartsWith(pre)) return w.Substring(pre.Length);
            return "";
        }
        void SetWeaponSkin(int wt, string key)
        {
            if (Save.wskin == null) Save.wskin = new List<string>();
            string pre = wt + "|";
            // Removes every entry for this type, and any null entries, so at most one skin per
            // type remains.
            Save.wskin.RemoveAll(w => w == null || w.StartsWith(pre));
            // An empty key just clears the skin, so the weapon shows its own look again.
            if (!string.IsNullOrEmpty(key)) Save.wskin.Add(pre + key);
            // Equipment is refreshed and the save is written right away after each change.
            RefreshEquipment(); WorldSave.Save();
            Sfx.Play(Snd.Click, 0.4f, 1.25f);
        }
        /// <summary>Bugiganga da skin atual daquele tipo de arma (item real do inventário, só pra exibir).</summary>
        Item WeaponSkinItem(int wt)
        {
            string key = WeaponSkinKey(wt);
            if (string.IsNullOrEmpty(key)) return null;
            var it = Wardrobe.GetItem(Save, key);
            // The item is returned only if it really is a weapon of the same type. Otherwise the
            // result is null.
            return it != null && it.type == ItemType.Weapon && it.weaponType == wt ? it : null;
        }
        void BuildWardList(int slot)
        {
            wardList.Clear();
            // Slot 4 is the weapon tab, which lists only wardrobe weapons of the current weapon
            // type.
            if (slot == 4)
            {
                // aba da ARMA: a arma equipada (chave "") e as do guarda-roupa do mesmo tipo
                int curW = Save.weapon;
                var onW = EquippedWeaponItem(curW);
                // The equipped weapon always comes first, with key "", even when no item is found
                // for it.
                wardList.Add(("", onW));
                // Walks the list backwards so the newest pickups appear first.
                for (int i = Save.wardrobe.Count - 1; i >= 0; i--)
                {
                    var w = Save.wardrobe[i];
                    if (w.type != (int)ItemType.Weapon || w.wt != curW) continue;
                    // A wardGrade of -1 shows every rarity. Otherwise only the exact rarity is
                    // listed.
                    if (wardGrade >= 0 && w.rarity != wardGrade) continue;
                    wardList.Add((w.key, Wardrobe.ToItem(w)));
                }
                return;
            }
            // mais recente primeiro; a roupa em uso fica em primeiro
            wardList.Add(("", Save.FindItem(Save.equip[slot])));
            // The "-" entry always follows the equipped piece.
            wardList.Add(("-", null));
            foreach (var set in StyleSets.All)
                if (StyleSets.Owned(Save, set.id, slot))
                {
                    // Owned style sets are added under their bare set id, with no "w:" prefix, and
                    // are filtered by grade the same way.
                    if (wardGrade >= 0 && (int)set.rarity != wardGrade) continue;
                    wardList.Add((set.id, StyleSets.Piece(set.id, slot)));
                }
            for (int i = Save.wardrobe.Count - 1; i >= 0; i--)
            {
                var w = Save.wardrobe[i];
                if (Wardrobe.SlotOf(w.type) != slot) continue;
                if (wardGrade >= 0 && w.rarity != wardGrade) continue;
                // Collected looks get the "w:" prefix, which is the form WardInUse looks for in
                // Save.appear.
                wardList.Add(("w:" + w.key, Wardrobe.ToItem(w)));
            }
        }
        public void WaterRipple(Vector3 p, float amp)
        {
            // Skipped in the sky and in dungeons, and for amplitudes at or below 0.01.
            if (gen == null || inSky || inDungeon || amp <= 0.01f) return;
            // Compares squared distances, so ripples more than 85 m from the player are dropped
            // without a square root.
            if (player != null && (p - player.transform.position).sqrMagnitude > 85f * 85f) return; // só o que tem na tela
            if (!gen.IsWater(p.x, p.z)) return;
            // When the list is full, the oldest ripple is dropped first.
            if (ripples.Count >= IceRaidLevel) ripples.RemoveAt(0);
            // The stored amp is clamped to 0.05..1.5, but maxR uses the raw amp. For example, amp
            // 0.5 gives maxR 7, and amp 2 gives maxR 20.5.
            ripples.Add(new Ripple { p = p, t0 = Time.time, amp = Mathf.Clamp(amp, 0.05f, 1.5f), maxR = 2.5f + amp * 9f });
        }
        public void WaterSplash(Vector3 p, float strength, bool sound = true)
        {
            if (gen == null || inSky || inDungeon) return;
            if (!gen.IsWater(p.x, p.z)) return;
            // The splash is lifted onto the animated sea surface at the current time.
            p.y = 1f + SeaH(p.x, p.z, Time.time);
            // Every splash also leaves a ripple of the same strength, with the same water checks.
            WaterRipple(p, strength);
            // The mote count is 6 + strength*26, limited to 4..44. Strength 0.5 gives 19 motes,
            // and the cap is reached near strength 1.46.
            int count = Mathf.Clamp(Mathf.RoundToInt(6 + strength * 26), 4, 44);
            using (NetSync.Scope net = NetSync.Local())
            {
                var coreC = VoxelFactory.Hex("e8f8ff");
                var glowC = VoxelFactory.Hex("8ad0f0");
                for (int i = 0; i < count; i++)
                {
                    var o = UnityEngine.Random.insideUnitCircle * (NarrOut + strength * 0.8f);
                    float up = UnityEngine.Random.Range(2.5f, 5f) + strength * UnityEngine.Random.Range(4f, 9f);
                    Fx.Mote(p + new Vector3(o.x, 0.05f, o.y), new Vector3(o.x * 2.5f, up, o.y * 2.5f),
                        Color.white, glowC, UnityEngine.Random.Range(0.08f, 0.16f) + strength * 0.08f,
                        0.6f + strength * 0.5f, 9.5f);
                }
                // Only strong splashes (above 0.55) add the tall central spray and the expanding
                // ring.
                if (strength > 0.55f)
                {
                    for (int i = 0; i < 10; i++)
                        Fx.Mote(p + UnityEngine.Random.insideUnitSphere * NarrOut, Vector3.up * UnityEngine.Random.Range(7f, 12f) * strength,
                            Color.white, coreC, 0.22f * strength + 0.1f, NormDmg, 11f);
                    Fx.Ring(p + Vector3.up * 0.06f, 0.4f, coreC, PEmber, 4f + strength * 3f, 0.12f, 0.16f, NormDmg);
                }
            }
            // The sound is throttled: it plays only if RollTime seconds have passed or the splash
            // is at least 5 m (25 = 5²) from the last one.
            if (sound && (Time.time - lastSplashSoundT >= RollTime || (p - lastSplashSoundP).sqrMagnitude >= 25f))
            {
                lastSplashSoundT = Time.time; lastSplashSoundP = p;
                // Louder and lower-pitched as strength rises, with a small random pitch spread.
                Sfx.Play(Snd.Splash, Mathf.Clamp(AltarStepRise + strength * NarrIn, 0.2f, 0.9f), UnityEngine.Random.Range(0.9f, 1.15f) - strength * 0.15f, 0.06f);
            }
        }
    }
}
