/*
 * Draws the inspect window for another online player's profile and runs the opening cutscene of
 * the world mode. The inspect part reads the shared inspect request (its done and failed flags and
 * snapshot data) and redraws it every GUI frame. The intro part is a chain of coroutines sharing
 * the fade (opFade, opFadeCol), narration (cutLine, cutWho, cutNarr) and cut (cutOn, cutSkip)
 * fields. BeginWorldIntro locks down the player and hands CutWorldIntro to PlayCut, which calls
 * FinishWorldIntro when it ends. IntroPrep hides each camera cut behind black while terrain
 * streams in, and IntroLightOut fades the picture back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawInspect()
        {
            // Runs every GUI pass while an inspect request is open; clearing inspect is the only
            // way the window closes.
            var v = inspect;
            if (v == null) return;
            // Going offline or losing the network object drops the request, since no reply can
            // arrive any more.
            if (!WorldNet.Online || WorldNet.I == null) { inspect = null; return; }
            float now = Time.unscaledTime;
            // A request with no reply after 4 seconds of unscaled time is marked failed, which
            // switches the small panel to the retry view.
            if (!v.done && !v.failed && now - v.askedAt > 4f) v.failed = true;
            // remote stays null if the player is no longer in the remotes table; the code below
            // falls back to the snapshot's own title and look.
            WorldNet.I.remotes.TryGetValue(v.id, out var remote);
            var m = Event.current.mousePosition;
            // The wide layout needs a finished reply that carries both the data and the ghost; a
            // done reply missing either still gets the small panel.
            bool wide = v.done && v.d != null && v.ghost != null;
            // Painel pequeno enquanto carrega; quando concluído, o painel fica largo: equipamento, personagem e status lado a lado.
            var panel = wide ? new Rect(Gui.W / 2f - 610f, Gui.H / 2f - 400f, 1220f, 800f)
                             : new Rect(Gui.W / 2f - CpFieldR, Gui.H / 2f - 165f, 640f, SerpentR);
            // Blocks attack input while the cursor is over the panel, so clicks on the window do
            // not also reach the game.
            if (panel.Contains(m)) BlockAttackMouse();
            Gui.GlassPanel(panel, 22f);
            DrawInspectHeader(panel, v, remote);
            // Closing returns at once so nothing else is drawn for a request that no longer
            // exists.
            if (Gui.GlassClose(new Rect(panel.xMax - 62f, panel.y + SvmFogCell, GlHalf, GlHalf))) { inspect = null; return; }
            Gui.Text(new Rect(panel.xMax - GhX, panel.y + 64f, 76f, GalHoldZ1), "Esc", 12, Gui.GlassHint, TextAnchor.UpperCenter, 0);

            if (!wide)
            {
                // Ainda carregando ou não respondeu: barra decorativa e faixa de estado.
                Gui.Rect(new Rect(panel.x + 28f, panel.y + 134f, panel.width - 56f, 1f), new Color(1f, 1f, 1f, 0.1f));
                if (!v.failed)
                {
                    InspectSpinner(new Vector2(panel.center.x, panel.y + 202f), GalHoldZ1, Gui.Electric);
                    Gui.Text(new Rect(panel.x, panel.y + 238f, panel.width, 26f), "Carregando informações...", 16, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                }
                else
                {
                    Gui.Text(new Rect(panel.x, panel.y + 152f, panel.width, TrSpeed), "não respondeu", 24, new Color(1f, 0.62f, 0.55f), TextAnchor.MiddleCenter, 1);
                    Gui.TextFit(new Rect(panel.x + 30f, panel.y + TravHubR, panel.width - 60f, 22f), "O jogador pode estar com uma versão antiga do jogo ou ter saído.", 14, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                    // Retry copies the id first because inspect is cleared right after. It removes
                    // the cached entry so RequestInspect sends a fresh request rather than reusing
                    // the failed one.
                    if (Gui.Button(new Rect(panel.center.x - TravSpawnMin, panel.y + 238f, SideBuildR, 46f), "Tentar de novo", Gui.PanelLight, PCrystal, false))
                        { uint fid = v.id; inspectCache.Remove(fid); inspect = null; RequestInspect(fid); }
                }
                // Nothing below runs until the reply is complete.
                return;
            }

            var info = v.d; var ghost = v.ghost;
            // The weapon is looked up through weaponEquip, indexed by the snapshot's weapon value,
            // not through the four armour slots.
            Item wep = ghost.FindItem(ghost.weaponEquip[info.weapon]);
            // poder + ascensão no topo-direita
            float cw = 196f, ch = ExploreRadius;
            // The power card sits at the top right, left of the close button. The ascension card
            // goes a further 12 px left and is only drawn for an ascension level above zero.
            var powerCard = new Rect(panel.xMax - 92f - cw, panel.y + SvmFogCell, cw, ch);
            var ascCard = new Rect(powerCard.x - 12f - cw, powerCard.y, cw, ch);
            Gui.RoundRect(powerCard, new Color(0f, 0f, 0f, 0.28f), FarCell);
            Gui.RoundFrame(powerCard, new Color(1f, 0.82f, 0.4f, 0.55f), 1.5f, FarCell);
            Gui.Text(new Rect(powerCard.x + FarCell, powerCard.y + 10f, cw - 32f, AltarTopR), "PODER", PHay, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            MapIcons.Glyph(new Rect(powerCard.x + FarCell, powerCard.y + GlHalf, 22f, 22f), "star", Gui.Accent);
            Gui.TextFit(new Rect(powerCard.x + 46f, powerCard.y + 28f, cw - 60f, GlHalf), info.power.ToString("N0"), FounderTitle, Gui.Accent, TextAnchor.MiddleLeft, 2);
            if (info.ascLevel > 0)
            {
                Color ag = new Color(0.6f, 0.88f, 1f);
                Gui.RoundRect(ascCard, new Color(0f, 0f, 0f, 0.28f), FarCell);
                Gui.RoundFrame(ascCard, new Color(ag.r, ag.g, ag.b, NarrIn), 1.5f, FarCell);
                Gui.Text(new Rect(ascCard.x + FarCell, ascCard.y + 10f, cw - 32f, AltarTopR), "ASCENSÃO", PHay, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                MapIcons.Glyph(new Rect(ascCard.x + FarCell, ascCard.y + GlHalf, 22f, 22f), "star", ag);
                Gui.TextFit(new Rect(ascCard.x + 46f, ascCard.y + 28f, cw - 60f, GlHalf), "nível " + info.ascLevel, PObsidian, ag, TextAnchor.MiddleLeft, 2);
            }
            Gui.Rect(new Rect(panel.x + 28f, panel.y + 132f, panel.width - 56f, 1f), new Color(1f, 1f, 1f, 0.1f));

            // Every column below starts at top and shares bodyH, so the body ends 22 px above the
            // panel's bottom edge.
            float top = panel.y + 144f, bodyH = panel.yMax - top - 22f;
            Item hover = null;                                        // item sob o cursor (cartão de detalhes à direita)

            // ---- EQUIPAMENTO (coluna esquerda, itens maiores) ----
            var left = new Rect(panel.x + 28f, top, SerpentR, bodyH);
            Gui.Text(new Rect(left.x, left.y, 300f, 26f), "EQUIPAMENTO", PCrystal, CharSec, TextAnchor.UpperLeft, 1);
            string[] slotLabels = { "Cabeça", "Peitoral", "Pernas", "Costas", "Arma" };
            // Slots 0 to 3 come from ghost.equip, in the order of slotLabels; slot 4 is the weapon
            // found above.
            for (int i = 0; i < 5; i++)
            {
                Item it = i < 4 ? ghost.FindItem(ghost.equip[i]) : wep;
                // Rows are 112 px tall on a 120 px step, leaving an 8 px gap between them.
                var row = new Rect(left.x, left.y + 32f + i * 120, left.width, 112f);
                bool big = row.Contains(m);
                Gui.GlassRow(row, big && it != null, false, FarCell);
                var iconR = new Rect(row.x + 12f, row.y + 12f, 88f, 88f);
                if (it != null)
                {
                    // The rarity glow pulses with a sine wave; adding the slot index to the phase
                    // keeps the five rows from pulsing in step.
                    Color rc = it.RarityColor; float rp = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2f + i);
                    Gui.RoundRect(new Rect(iconR.x - 5f, iconR.y - 5f, iconR.width + 10f, iconR.height + 10f), new Color(rc.r, rc.g, rc.b, 0.14f + 0.1f * rp), AltarTopR);
                    Gui.RoundFrame(new Rect(iconR.x - 3f, iconR.y - 3f, iconR.width + 6f, iconR.height + 6f), new Color(rc.r, rc.g, rc.b, 0.8f), 2f, FarCell);
                }
                ItemIcons.Slot(iconR, it, false, false);              // moldura normal (mesmo vocabulário do resto do jogo)
                float tx = iconR.xMax + TunnelCeil, tw = row.xMax - tx - 12f;
                Gui.Text(new Rect(tx, row.y + 10f, tw, AltarTopR), slotLabels[i], PHay, Gui.GlassHint, TextAnchor.UpperLeft, 0);
                if (it != null)
                {
                    Gui.TextFit(new Rect(tx, row.y + 28f, tw, 28f), it.name, PStar, it.RarityColor, TextAnchor.UpperLeft, 1);
                    Gui.TextFit(new Rect(tx, row.y + CathGarden, tw, GalHoldZ1), RarityInfo.Name(it.rarity) + "  ·  nível " + it.level, 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                    Gui.Text(new Rect(tx, row.y + EgAnimR, tw, GalHoldZ1), "Poder " + it.Score.ToString("N0"), 14, Gui.Accent, TextAnchor.UpperLeft, 1);
                    // If several rows were hit, the last one would win, but the gaps keep the rows
                    // from overlapping.
                    if (big) hover = it;                              // mouse no item → cartão de detalhes
                }
                else Gui.Text(new Rect(tx, row.y + LairRSafe, tw, 28f), "vazio", PEmber, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            }

            // ---- AVATAR (centro) + STATUS (direita) ----
            // avatar com o título no topo e o nome embaixo
            var stageR = new Rect(left.xMax + GalHoldZ1, top, 360f, bodyH);
            Gui.GlassInset(stageR, GalHoldZ1);
            // The live remote's title is preferred over the snapshot's, so a title changed after
            // the request still shows.
            int titleId = remote != null ? remote.title : info.title;
            var titleR = new Rect(stageR.x + FarCell, stageR.y + 12f, stageR.width - 32f, LairRSafe);
            // An invalid title id only tints the frame and prints a placeholder in place of a
            // title line.
            Color titleCol = Titles.Valid(titleId) ? Titles.Col(Titles.All[titleId].rarity) : new Color(RollTime, 0.75f, RiftClose);
            Gui.RoundRect(titleR, new Color(0.03f, 0.04f, 0.09f, 0.6f), titleR.height / 2f);
            Gui.RoundFrame(titleR, new Color(titleCol.r, titleCol.g, titleCol.b, 0.6f), 1.5f, titleR.height / 2f);
            if (Titles.Valid(titleId)) Titles.TitleLine(titleR.center, titleId, 1f, 15, false);
            else Gui.Text(titleR, "sem título", 14, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
            var charR = new Rect(stageR.x + FarCell, stageR.y + CathGarden, stageR.width - 32f, stageR.height - CoreHalfGap);
            Gui.RoundRect(new Rect(charR.x + CorruptDonutOuter, charR.y + 50f, charR.width - EgAnimR, charR.height - 100f), new Color(0.5f, 0.75f, 1f, 0.06f), 120f);
            // The look works the other way round: the snapshot's look first, the live remote's
            // only when the snapshot has none.
            CharacterLook look0 = info.look ?? (remote != null ? remote.look : null);
            ItemPreview.DrawCharacter(charR,
                look0, ghost.FindItem(ghost.equip[0]), ghost.FindItem(ghost.equip[1]), ghost.FindItem(ghost.equip[2]), ghost.FindItem(ghost.equip[3]), wep);
            // Localisation is turned off while the plate draws the player's name, and the previous
            // setting is restored afterwards rather than forced back on.
            bool didLoc = Loc.Suspend;
            Loc.Suspend = true;
            Titles.Plate(new Vector2(stageR.center.x, stageR.yMax - GlHalf), v.name, info.nameStyle > 0 ? NameStyles.Col(info.nameStyle) : Color.white, titleId, 1f, 24, false);
            Loc.Suspend = didLoc;
            Gui.Text(new Rect(stageR.x + FarCell, stageR.yMax - 30f, stageR.width - 32f, 22f), "passe o mouse num item para ver os detalhes", 12, Gui.GlassHint, TextAnchor.UpperCenter, 0);
            // The Inspector value is a layout cursor: colR is the right column, y advances as each
            // block is drawn, and half is one of two sub-columns with a 12 px gutter.
            var il = default(Inspector);
            il.colR = new Rect(stageR.xMax + GalHoldZ1, top, panel.xMax - 28f - (stageR.xMax + GalHoldZ1), bodyH);
            il.y = il.colR.y;
            il.half = (il.colR.width - 12f) / 2f;

            // status: em duas colunas, sem rolagem
            Gui.Text(new Rect(il.colR.x, il.y, 300f, 26f), "STATUS", PCrystal, CharSec, TextAnchor.UpperLeft, 1); il.y += 28f;
            string[] names = { "Vida", "Dano", "Defesa", "Crítico", "Vel. de ataque", "Recarga", "Velocidade", "Roubo de vida" };
            // The stats array is read at indices 0 to 8, so a reply with hasStats set must carry
            // at least nine values; without stats every cell shows a dash.
            float[] tc = info.stats; bool has = info.hasStats;
            // Nine values fill eight rows: life shows two numbers. Defence prints 1 minus the
            // value, so 0.8 gives "20%". Attack speed 1.2 gives "x1.20", and recharge 0.85 gives
            // "-15%".
            string[] vals =
            {
                has ? Mathf.CeilToInt(tc[0]) + " / " + Mathf.CeilToInt(tc[1]) : "-",
                has ? Pct(tc[2]) : "-",
                has ? Mathf.RoundToInt((1f - tc[3]) * 100f) + "%" : "-",
                has ? Mathf.RoundToInt(tc[4] * 100f) + "%" : "-",
                has ? "x" + tc[5].ToString("0.00") : "-",
                has ? "-" + Mathf.RoundToInt((1f - tc[6]) * 100f) + "%" : "-",
                has ? Pct(tc[7]) : "-",
                has ? Mathf.RoundToInt(tc[8] * 100f) + "%" : "-"
            };
            // Stat is given the row index and the shared cursor; after the grid the cursor jumps
            // by a fixed 138 px.
            for (int k = 0; k < names.Length; k++) Stat(k, names[k], vals[k], Color.white, ref il);
            il.y += 138f;

            if (info.jobMode)
            {
                // atributos (duas colunas × três linhas) e classe
                Gui.Text(new Rect(il.colR.x, il.y, 300f, 26f), "ATRIBUTOS", PCrystal, CharSec, TextAnchor.UpperLeft, 1); il.y += 28f;
                // Six attributes laid out two per row: attribute 3 goes to column 3 % 2 = 1 and
                // row 3 / 2 = 1.
                for (int ai = 0; ai < 6; ai++)
                {
                    var ar = new Rect(il.colR.x + ai % 2 * (il.half + 12f), il.y + ai / 2 * ExploreCell, il.half, 28f);
                    Color ac = Jobs.AttrColors[ai];
                    Gui.GlassRow(ar, false, false, 10f);
                    var pill = new Rect(ar.x + 6f, ar.y + 4f, CorruptDonutOuter, GalHoldZ1);
                    Gui.RoundRect(pill, new Color(ac.r, ac.g, ac.b, RiftClose), 6f);
                    Gui.Text(pill, Jobs.AttrShort[ai], 12, new Color(0.05f, 0.05f, 0.08f), TextAnchor.MiddleCenter, 0);
                    Gui.Text(new Rect(pill.xMax + 8f, ar.y + 4f, il.half - TravSpawnMin, GalHoldZ1), Jobs.AttrNames[ai], 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                    Gui.Text(new Rect(ar.x + 10f, ar.y + 3f, il.half - GalHoldZ1, 22f), info.attr[ai].ToString(), 15, Color.white, TextAnchor.UpperRight, 1);
                }
                il.y += 106f;
                // The feminine class name is used only when a look exists and its gender is 1.
                bool fem = info.look != null && info.look.gender == 1;
                Gui.Text(new Rect(il.colR.x, il.y, 300f, 26f), "CLASSE", PCrystal, CharSec, TextAnchor.UpperLeft, 1); il.y += 28f;
                CraftRow(new Rect(il.colR.x, il.y, il.colR.width, 54f), Jobs.Name(info.job, fem), info.jobLevel, Jobs.MaxJobLevel(info.job), info.jobXp, JobXpNeed(info.jobLevel), new Color(0.55f, 0.78f, 1f));
                il.y += 64f;
            }
            else
            {
                // bônus somados das quatro peças e da arma
                Gui.Text(new Rect(il.colR.x, il.y, 400f, 26f), "ATRIBUTOS DO EQUIPAMENTO", PCrystal, CharSec, TextAnchor.UpperLeft, 1); il.y += 28f;
                // Outside class mode the block shows the summed bonuses of the four armour pieces
                // and the weapon; empty slots add nothing.
                float atk = 0f, hp = 0f, def = 0f, crit = 0f, aspd = 0f, spd = 0f, cdr = 0f, skill = 0f;
                for (int s = 0; s < 5; s++)
                {
                    Item it = s < 4 ? ghost.FindItem(ghost.equip[s]) : wep;
                    if (it == null) continue;
                    atk += it.atk;
                    hp += it.hp;
                    def += it.def;
                    crit += it.crit;
                    aspd += it.aspd;
                    spd += it.speed;
                    cdr += it.cdr;
                    skill += it.skill;
                }
                // Totals are shown as rounded percentages, so 0.134 prints "+13%". Damage taken
                // and recharge get a minus sign, the rest a plus.
                string[] gearNames = { "Dano", "Vida", "Dano recebido", "Crítico", "Vel. de ataque", "Velocidade", "Recarga", "Inteligência" };
                string[] gearVals =
                {
                    "+" + Mathf.RoundToInt(atk * 100f) + "%",
                    "+" + Mathf.RoundToInt(hp * 100f) + "%",
                    "-" + Mathf.RoundToInt(def * 100f) + "%",
                    "+" + Mathf.RoundToInt(crit * 100f) + "%",
                    "+" + Mathf.RoundToInt(aspd * 100f) + "%",
                    "+" + Mathf.RoundToInt(spd * 100f) + "%",
                    "-" + Mathf.RoundToInt(cdr * 100f) + "%",
                    "+" + Mathf.RoundToInt(skill * 100f) + "%"
                };
                for (int k = 0; k < gearNames.Length; k++) Stat(k, gearNames[k], gearVals[k], Gui.Accent, ref il);
                il.y += 138f;
            }

            // ofícios do ferreiro e do mestre de runas (duas colunas lado a lado)
            Gui.Text(new Rect(il.colR.x, il.y, 400f, 26f), "OFÍCIOS", PCrystal, CharSec, TextAnchor.UpperLeft, 1); il.y += 28f;
            // Both crafts are drawn with a cap of 50 levels. Their XP targets come from each
            // craft's own XpNeed table for the current level.
            InspCraftCell(new Rect(il.colR.x, il.y, il.half, 54f), "Ferreiro", info.smithLevel, 50, info.smithXp, SmithBook.XpNeed(info.smithLevel), new Color(1f, 0.62f, NarrOut));
            InspCraftCell(new Rect(il.colR.x + il.half + 12f, il.y, il.half, 54f), "Mestre de Runas", info.runeLevel, 50, info.runeXp, RuneCraft.XpNeed(info.runeLevel), new Color(RollTime, 0.55f, 1f));
            il.y += 60f;
            Stat(0, "Mercador", info.merchant ? "liberado" : "não liberado", info.merchant ? new Color(0.55f, 1f, 0.6f) : Gui.GlassHint, ref il);
            // The pickaxe value is shown one higher than stored, so a stored 0 reads "nível 1".
            Stat(1, "Picareta", "nível " + (info.pickaxe + 1), Color.white, ref il);
            il.y += 42f;

            // classes conquistadas (fora do modo de classe)
            if (!info.jobMode)
            {
                Gui.Text(new Rect(il.colR.x, il.y, 400f, 26f), "CLASSES", PCrystal, CharSec, TextAnchor.UpperLeft, 1); il.y += 28f;
                // Owned classes go in a four-column grid, 6 px apart, with rows 28 px apart.
                float wcw = (il.colR.width - AltarTopR) / 4f;
                int wi = 0;
                for (int k = 0; k < info.owned.Count; k++)
                {
                    int wt = info.owned[k];
                    var wr = new Rect(il.colR.x + wi % 4 * (wcw + 6f), il.y + wi / 4 * 28, wcw, SvmFogCell);
                    // Cells that would pass the bottom of the column end the loop, so long lists
                    // are cut off instead of overflowing the panel.
                    if (wr.yMax > il.colR.yMax) break;
                    // ownedXp is read at the same index as owned; a level at or above AscMax
                    // counts as awakened and gets a star.
                    int lvl = WorldSave.WeaponLevelFromXp(info.ownedXp[k]);
                    bool awk = lvl >= AscMax;
                    // The class matching the current weapon is highlighted and its name drawn in
                    // white.
                    Gui.GlassRow(wr, false, wt == info.weapon, 8f);
                    Gui.TextFit(new Rect(wr.x + 6f, wr.y + 3f, wcw - CorruptDonutOuter, AltarTopR), WeaponRegistry.Names[wt], PHay, wt == info.weapon ? Color.white : Gui.GlassSub, TextAnchor.UpperLeft, 0);
                    Gui.Text(new Rect(wr.x + 6f, wr.y + 2f, wcw - 12f, GalHoldZ1), (awk ? "★ " : "") + lvl, 14, awk ? new Color(1f, RiftClose, 0.4f) : Color.white, TextAnchor.UpperRight, 1);
                    wi++;
                }
                // wi counts drawn cells, so the placeholder shows only when the list is empty.
                if (wi == 0) Gui.Text(new Rect(il.colR.x, il.y, il.colR.width, SvmFogCell), "nenhuma classe ainda", 14, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            }
            // cartão de detalhes do item sob o mouse (à direita dele)
            if (hover != null)
            {
                float cardW = 340f;
                // The card opens right of the cursor and 140 px above it. If it would cross the
                // screen edge it flips to the left, then it is clamped to stay on screen.
                float cx = m.x + SvmFogCell, cy = m.y - 140f;
                if (cx + cardW > Gui.W - 10f) cx = m.x - cardW - SvmFogCell;            // não cabe à direita → abre à esquerda
                cx = Mathf.Max(10f, cx);
                cy = Mathf.Clamp(cy, 10f, Gui.H - 640f);
                DrawItemCard(cx, cy, cardW, hover, null, false, true, ghost);
            }
        }

        void BeginWorldIntro()
        {
            // The opening version is set at the start, so it is already written even when the
            // cutscene cannot run and finishes at once below.
            Save.openVer = 3;
            introSilent = true;                     // no voices over the intro music
            introMusic = Music.None;                // nothing plays while the stage is built off-screen
            Sfx.PlayMusic(Music.None);
            // Without a generator, outside realm 0 or with no player, the intro is finished
            // straight away with true.
            if (gen == null || gen.realm != 0 || player == null)
            { FinishWorldIntro(true); return; }
            StopEmote();
            StandUp(false);
            dialog = null; cutNarr = true;          // cutscene text from the first frame
            opFadeCol = Color.black; opFade = 1f;   // start black so the viewer never sees the prep
            // The player's model is hidden and he is kept invulnerable and disabled.
            // FinishWorldIntro receives cutSkip, so it knows whether the scene was skipped.
            if (player.model != null) player.model.root.gameObject.SetActive(false);
            player.invuln = 999f;                   // nothing may kill him during the intro
            player.enabled = false;                 // Fighter update off; terrain streaming is separate.
            PlayCut(CutWorldIntro(), () => FinishWorldIntro(cutSkip));
        }

        // ---- set dressing: put each actor just above the terrain so they never end up inside the sea ----
        Vector3 IntroAir(float x, float y, float z, float over = 8f)
        {
            // Without a generator the ground is taken as 0. Otherwise y is raised to at least
            // ground plus over: ground 30 and y 20 give 38.
            float gy = gen != null ? gen.Ground(x, z) : 0f;
            return new Vector3(x, Mathf.Max(y, gy + over), z);
        }
        Vector3 IntroAir(Vector2 p, float y, float over = 8f) => IntroAir(p.x, y, p.y, over);
        float IntroGround(Vector2 p) => gen != null ? gen.Ground(p.x, p.y) : 0f;

        // Narration line with no speaker; the previous line is kept briefly so it can fade out.
        void Narrate(string line)
        {
            cutNarr = true;
            cutWho = null;
            // Repeating the current line changes nothing, so calling this every frame does not
            // restart the fade.
            if (cutLine == line) return;

            float now = Time.unscaledTime;
            // The old line is kept for the fade only if it is not empty and more than 0.2 s have
            // passed since narrT; a line replaced sooner is dropped.
            narrPrev = !string.IsNullOrEmpty(cutLine) && now - narrT > 0.2f ? cutLine : null;
            narrPrevT = now;
            cutLine = line;
            cutLineT = now;
            // When an old line is fading, narrT is pushed NarrOut seconds ahead, delaying the new
            // line's timing until the old one is gone.
            narrT = now + (narrPrev != null ? NarrOut : 0f);
        }

        // Hard-cut the camera into a shot: fade to black, load the terrain around the given points, then a short settle
        // before the picture comes back.
        IEnumerator IntroPrep(Vector3 camAt, Vector3 lookAt, params Vector3[] pts)
        {
            // Fades from the current level to full black over RollTime seconds; a picture that is
            // already nearly black is snapped to black. Skipping cuts the fade short.
            if (opFade < 0.99f)
            {
                float s = opFade, w = 0f;
                while (w < RollTime && !cutSkip)
                { w += Time.deltaTime; opFade = Mathf.Lerp(s, 1f, w / RollTime); yield return null; }
            }
            opFade = 1f; opFadeCol = Color.black;
            inSky = false;
            CutCam(camAt, lookAt);
            // Two frames pass after the camera cut before terrain is requested around the new
            // shot.
            yield return null; yield return null;
            // Loading uses the smaller of the player's view radius and FallFxR around each point;
            // streamR is then set to the full view radius.
            float r = Mathf.Min(CameraPrefs.ViewRadius, FallFxR);
            foreach (var pt in pts) gen.EnsureArea(pt, r);
            streamR = CameraPrefs.ViewRadius;
            float until = Time.unscaledTime + 5f;
            // Streams for up to 5 seconds of unscaled time. Because of the |= every point is asked
            // each frame, and the loop ends early once none is busy.
            while (!cutSkip && Time.unscaledTime < until)
            {
                bool busy = false;
                foreach (var pt in pts) busy |= gen.Stream(pt, r, ItemCampfire);
                CutCam(camAt, lookAt);
                if (!busy) break;
                yield return null;
            }
            float n = 0f;
            // A short hold of NormDmg seconds, still on black, with the camera held on the shot.
            while (n < NormDmg && !cutSkip) { n += Time.deltaTime; CutCam(camAt, lookAt); yield return null; }
        }

        // fades: FadeIn over the first span of k, FadeOut after from
        static float FadeIn(float k, float span = 0.12f) => k < span ? 1f - k / span : 0f;
        /// <summary>
        /// Linear ramps: FadeIn(0.06) gives 0.5 and FadeOut(0.95) gives 0.5; both are 0 outside
        /// their span.
        /// </summary>
        static float FadeOut(float k, float from = 0.9f) => k > from ? (k - from) / (1f - from) : 0f;

        // Hides citizens, NPCs and fighters above the dome height during the intro (the player is hidden separately);
        // called with false it shows them again.
        void IntroHideSkyPeople(bool hide)
        {
            // Showing reactivates only the objects recorded here and then forgets them; objects
            // removed in the meantime are skipped.
            if (!hide)
            {
                foreach (var go in introHidden) if (go != null) go.SetActive(true);
                introHidden.Clear();
                return;
            }
            float y0 = DomeUp;
            void Add(Component c)
            {
                // Inactive objects are never recorded, so showing them again cannot wake anything
                // hidden for another reason. An object with several of the searched components is
                // recorded once, since the first pass deactivates it.
                if (c == null || c.gameObject == null || !c.gameObject.activeSelf) return;
                if (player != null && c.gameObject == player.gameObject) return;   // he's already hidden with his own model
                // Only objects at or above DomeUp are hidden; everyone lower stays visible.
                if (c.transform.position.y < y0) return;
                c.gameObject.SetActive(false);
                introHidden.Add(c.gameObject);
            }
            foreach (var c in FindObjectsByType<Citizen>(FindObjectsSortMode.None)) Add(c);
            foreach (var n in FindObjectsByType<Npc>(FindObjectsSortMode.None)) Add(n);
            foreach (var f in FindObjectsByType<Fighter>(FindObjectsSortMode.None)) Add(f);
        }

        // corridor for the camera: the main road up to the tree, trimmed to its last stretch
        List<Vector2> IntroTreePath()
        {
            var path = new List<Vector2>();
            var roadAll = WorldGen.MainRoad;
            var treeXZ = new Vector2(WorldGen.TreeCircle.x, WorldGen.TreeCircle.z);
            // Finds the road point nearest the tree. With no road, ti stays -1 and the straight
            // fallback path is used.
            int ti = -1; float td = 1e9f;
            if (roadAll != null)
                for (int i = 0; i < roadAll.Length; i++)
                {
                    float d = Vector2.Distance(roadAll[i], treeXZ);
                    if (d < td) { td = d; ti = i; }
                }
            if (ti >= 0 && td < LumberRegrow)
            {
                // Walks away from the tree: backwards when this is the last point or the previous
                // point is farther from the tree than the next, otherwise forwards. The first
                // point always walks forwards.
                int dir = ti > 0 && (ti == roadAll.Length - 1 || Vector2.Distance(roadAll[ti - 1], treeXZ) > Vector2.Distance(roadAll[ti + 1], treeXZ)) ? -1 : 1;
                float cut = 0f; int i2 = ti;
                path.Add(roadAll[i2]);
                // Collects points until MqHuntR of road length is covered or the road ends.
                while (cut < MqHuntR)
                {
                    int ni = i2 + dir;
                    if (ni < 0 || ni >= roadAll.Length) break;
                    cut += Vector2.Distance(roadAll[i2], roadAll[ni]);
                    path.Add(roadAll[ni]); i2 = ni;
                }
                path.Reverse();                                  // departure → arrival
                // Roads shorter than 200 units are dropped; longer ones end with a midpoint
                // between the nearest road point and the tree.
                if (cut > 200f) { path.Add(Vector2.Lerp(path[path.Count - 1], treeXZ, 0.5f)); return path; }
                path.Clear();
            }
            // The fallback is nine points in a straight line, starting 660 units south of the tree
            // on the z axis and spaced EgAnimR apart.
            for (int i = 0; i <= 8; i++) path.Add(treeXZ + new Vector2(0f, -660f + i * EgAnimR));
            return path;
        }

        /// <summary>
        /// Points (0,0), (10,0), (10,10) give a length of 20; k 0.75 means 15, which is past the
        /// first segment by 5, giving (10,5).
        /// </summary>
        static Vector2 PathAt(List<Vector2> path, float k)   // ponto ao longo do caminho, k de 0 (partida) a 1 (chegada)
        {
            float total = 0f;
            for (int i = 1; i < path.Count; i++) total += Vector2.Distance(path[i - 1], path[i]);
            float d = Mathf.Clamp01(k) * total;
            for (int i = 1; i < path.Count; i++)
            {
                float seg = Vector2.Distance(path[i - 1], path[i]);
                // The last segment takes any remainder, and very short segments resolve to their
                // end point rather than dividing by nearly zero.
                if (d <= seg || i == path.Count - 1) return Vector2.Lerp(path[i - 1], path[i], seg > 0.01f ? Mathf.Clamp01(d / seg) : 1f);
                d -= seg;
            }
            return path[path.Count - 1];
        }

        // ---- the opening scene ----
        IEnumerator CutWorldIntro()
        {
            opFadeCol = Color.black; opFade = 1f;
            cutLine = null;
            // The night attack plays first; its leftovers are cleared before the arrival scene
            // begins.
            yield return CutNightAttack();
            ClearIntroNight();
            yield return CutArriveDrazyg();
        }

        // Ground spot at the tree (inSky off) and the direction back to the tree.
        Vector3 IntroTreeSpot(out Vector3 face)
        {
            Vector3 door = WorldGen.TreeDoor;
            var at = new Vector3(door.x + 1.5f, 0f, door.z - 12f);
            // The spot is 1.5 units east of the door and 12 units south, 0.2 above the ground.
            // inSky is cleared before SafeSpot adjusts the spot.
            at.y = gen != null ? gen.Ground(at.x, at.z) + 0.2f : at.y;
            inSky = false;
            at = SafeSpot(at);
            face = Combat.Flat(door - at);
            // If the spot and the door are nearly on top of each other, the facing falls back to
            // world forward.
            face = face.sqrMagnitude > 0.01f ? face.normalized : Vector3.forward;
            return at;
        }

        // Fades in from black over dur seconds, unless a cut is running.
        IEnumerator IntroLightOut(float dur)
        {
            // Waits two frames before the fade-in starts.
            yield return null; yield return null;
            float t = 0f;
            while (t < dur && !cutOn)
            {
                // Each step is capped at 0.05 s, so a frame hitch cannot jump the fade forward;
                // smoothstep eases both ends.
                t += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                opFade = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / dur));
                yield return null;
            }
            // A cut started during the fade takes over the fade fields, so black is only cleared
            // when no cut is running.
            if (!cutOn) { opFade = 0f; opFadeCol = Color.black; }
        }
    }
}
