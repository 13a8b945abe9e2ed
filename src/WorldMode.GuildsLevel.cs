/*
 * Draws the guild emblem pixel editor and runs the guild progression loop: XP gains, level-up
 * feedback, drop multipliers, timed buffs, the planted banner prop, and parsing of the extended
 * guild data the server sends. The editor works on edCells and edPal and sets edDirty instead of
 * painting directly, so the texture is repainted once when the next draw pass starts. Guild XP and
 * banner actions take two paths: online they become social messages to the server, with kill XP
 * batched in guildXpPending and flushed by UpdateGuildLevel; offline they change the local
 * GuildExtState and are saved through WorldSave. UpdateGuildLevel runs every frame and drives the
 * banner prop and boards, while ReadGuildExt and OnGuildExtSocial fold server data back into
 * GuildInfo.
 */
using System.IO;
using UnityEngine;
using Unity.Netcode;
using static SelvaNex.VoxelFactory;
using static SelvaNex.GearEngine;
using static SelvaNex.WorldHud;
using static SelvaNex.HeroStatsUI;

namespace SelvaNex
{
    public partial class WorldMode
    {
        #region Guild emblem editor (pixel art popup)

        // Draws the open emblem editor window: a paintable pixel grid, tools, presets, a custom
        // palette, background and frame colours, and a live preview at the badge sizes.
        private void DrawEmblemEditor()
        {
            // IMGUI calls this once per event (layout, repaint, mouse), so drawing and input
            // handling share one pass and many steps check e.type.
            Event e = Event.current;
            float px = 1280f, py = 860f;
            // The 1280 by 860 panel is centred horizontally; every other rect in the editor is
            // placed relative to it.
            var panel = new Rect(Gui.W / 2f - px / 2f, RnSpacing, px, py);
            Gui.GlassPanel(panel, 22);
            Gui.Text(new Rect(panel.x + GlHalf, panel.y + SvmFogCell, 900, CorruptDonutOuter), "BRASÃO DA GUILDA", AscMax, Color.white, TextAnchor.UpperLeft, 2);
            Gui.TextFit(new Rect(panel.x + LairRSafe, panel.y + 64, 1000f, SvmFogCell),
                "Desenhe pixel a pixel: o brasão aparece junto do nome de todos os membros e no estandarte.",
                15, Gui.GlassSub, TextAnchor.UpperLeft);
            // Closing returns at once, so nothing below is drawn or handles input for this event.
            if (Gui.GlassClose(new Rect(panel.xMax - 66, panel.y + SvmFogCell, GlHalf, GlHalf)))
            {
                emblemEdOpen = false;
                return;
            }
            // The texture is created lazily on first open and then reused.
            if (edTex == null) edTex = GuildEmblem.NewTex();
            // Edits only flag edDirty, so several edits made before a repaint cost one Paint call;
            // Paint takes the background colour edColB, which is why changing it also sets the
            // flag.
            if (edDirty) { edDirty = false; GuildEmblem.Paint(edTex, edCells, edPal, RGB(edColB), badgeBuf); }

            // ----- The grid -----
            var g = new Rect(panel.x + GlHalf, panel.y + TravSpawnMin, 672f, 672f);
            // The grid is 672 px square, 24 cells of 28 px each; the grid lines, the hover frame
            // and the cell index below all rely on that 28 px step.
            Gui.Rect(new Rect(g.x - 4, g.y - 4, g.width + 8, g.height + 8), new Color(0.02f, 0.02f, 0.05f, 0.9f));
            GUI.DrawTexture(g, edTex, ScaleMode.StretchToFill, false);
            // Lines and the colour-A border are drawn only during Repaint so layout and input
            // passes do no drawing work.
            if (e.type == EventType.Repaint)
            {
                Color gl = new Color(1f, 1f, 1f, 0.08f);
                for (int k = 1; k < 24; k++)
                {
                    // Line k = 12 sits at 336 px, the vertical centre of the grid, and is tinted
                    // while mirror mode is on.
                    Gui.Rect(new Rect(g.x + k * 28f, g.y, 1f, g.height), k == 12 && edMirror ? new Color(1f, RiftClose, NarrOut, 0.6f) : gl);
                    Gui.Rect(new Rect(g.x, g.y + k * 28f, g.width, 1f), gl);
                }
                Gui.Frame(g, RGB(edColA), 2);
            }
            Vector2 mp = e.mousePosition;
            if (g.Contains(mp))
            {
                // The cell index is the mouse offset divided by the cell size, e.g. 100 px in
                // gives 100 / 28 = 3.57, so column 3; the clamp keeps a point on the far edge
                // inside the grid.
                int cx = Mathf.Clamp((int)((mp.x - g.x) / 28f), 0, PPolished);
                int cy = Mathf.Clamp((int)((mp.y - g.y) / 28f), 0, PPolished);
                if (e.type == EventType.Repaint)
                    Gui.Frame(new Rect(g.x + cx * 28f, g.y + cy * 28f, 28f, 28f), Color.white, 1.5f);
                // Left button paints and right button erases (the flag passed to EdApply). Undo is
                // pushed once at mouse down, so one undo reverts a whole stroke, and Use stops
                // other controls from reacting to the click.
                if (e.type == EventType.MouseDown && (e.button == 0 || e.button == 1))
                {
                    EdPushUndo();
                    edStroking = true;
                    EdApply(cx, cy, e.button == 1);
                    e.Use();
                }
                else if (e.type == EventType.MouseDrag && edStroking && (edTool == 0 || edTool == 1 || e.button == 1))
                {
                    // Dragging continues a stroke only for tools 0 and 1, or while erasing with
                    // the right button; other tools act only on the first click.
                    EdApply(cx, cy, e.button == 1);
                    e.Use();
                }
            }
            // A mouse release anywhere ends the stroke, so releasing outside the grid still stops
            // painting.
            if (e.type == EventType.MouseUp) edStroking = false;

            // ----- Right column -----
            float right = g.xMax + GlHalf;
            float ty = panel.y + TravSpawnMin, rw = panel.xMax - GlHalf - right;
            Gui.Text(new Rect(right, ty, rw, 22), "FERRAMENTAS", 15, Gui.GlassSub, TextAnchor.UpperLeft);
            ty += 26;
            // Each tool button takes a quarter of the column width left after the fixed margin,
            // with 8 px gaps between buttons.
            float tw = (rw - SvmFogCell) / 4f;
            for (int i = 0; i < EdTools.Length; i++)
                if (Gui.Button(new Rect(right + i * (tw + 8), ty, tw, 42), EdTools[i], Gui.PanelLight, 15, edTool == i))
                    edTool = i;
            ty += 52;
            float half = (rw - FarCell) / 3f;
            if (Gui.Button(new Rect(right, ty, half, 42), "Espelho", Gui.PanelLight, 15, edMirror)) edMirror = !edMirror;
            // The button call comes first in the &&, so it is drawn even with an empty undo list.
            // Undo copies the last snapshot back over edCells and removes it; edPal is not touched
            // here.
            if (Gui.Button(new Rect(right + half + 8, ty, half, 42), "Desfazer", Gui.PanelLight)
                && edUndo.Count > 0)
            {
                byte[] prev = edUndo[edUndo.Count - 1];
                edUndo.RemoveAt(edUndo.Count - 1);
                System.Array.Copy(prev, edCells, edCells.Length);
                edDirty = true;
            }
            // Clear pushes a snapshot first so it can be undone, then zeroes every cell; the
            // swatches below offer only indices 1 to 15 as paint colours.
            if (Gui.Button(new Rect(right + 2 * (half + 8), ty, half, 42), "Limpar", new Color(NarrOut, 0.12f, 0.12f, 0.95f), 15))
            {
                EdPushUndo();
                System.Array.Clear(edCells, 0, edCells.Length);
                edDirty = true;
            }
            ty += 52;
            Gui.Text(new Rect(right, ty + 10, HeroRaidDrop, 22), "Emblema pronto", 15, Color.white, TextAnchor.UpperLeft);
            // Adding Length - 1 before the modulo steps back without going negative: with 8 names,
            // preset 0 goes to 7.
            if (Gui.Button(new Rect(right + EgShowR, ty, GlHalf, 42), "‹", Gui.PanelLight, PEmber, false))
                edPreset = (edPreset + EmblemNames.Length - 1) % EmblemNames.Length;
            DrawEmblem(new Rect(right + 194, ty, 42, 42), edPreset, RGB(edColA), RGB(edColB));
            if (Gui.Button(new Rect(right + 244, ty, GlHalf, 42), "›", Gui.PanelLight, PEmber, false))
                edPreset = (edPreset + 1) % EmblemNames.Length;
            if (Gui.Button(new Rect(right + 290, ty, rw - 290, 42), "Usar como base", Gui.PanelLight))
            {
                EdPushUndo();
                // The chosen preset pattern, tinted with frame colour A, overwrites the cells and
                // palette; the snapshot taken just before covers the cells only.
                GuildEmblem.FromPattern(SkillIcons.Pattern(EmblemKeys[edPreset]), RGB(edColA), edCells, edPal);
                edDirty = true;
            }
            ty += CathGarden;
            Gui.Text(new Rect(right, ty, rw, 22), "CORES  (botão direito apaga)", 15, Gui.GlassSub, TextAnchor.UpperLeft);
            ty += 26;
            float sw = CorruptCrossL;
            // Palette indices 1 to 15 are laid out eight per row: i = 9 gives col 0, row 1.
            for (int i = 1; i < 16; i++)
            {
                int col = (i - 1) % 8, row = (i - 1) / 8;
                var sr = new Rect(right + col * (sw + 8), ty + row * (sw + 8), sw, sw);
                Gui.Rect(sr, edPal[i]);
                if (edColor == i) Gui.Frame(new Rect(sr.x - 3, sr.y - 3, sr.width + 6, sr.height + 6), Color.white, 2.5f);
                if (GUI.Button(sr, GUIContent.none, GUIStyle.none))
                {
                    edColor = i;
                    // Picking a swatch while tool 1 or 3 is active switches the tool back to 0.
                    if (edTool == 1 || edTool == 3) edTool = 0;
                }
            }
            ty += 2 * (sw + 8) + 6;
            Gui.Text(new Rect(right, ty, rw, 22), "Cor personalizada", 15, Color.white, TextAnchor.UpperLeft);
            ty += 26;
            var cc = edPal[edColor];
            // edCh is a reused array, refilled every pass from the selected colour so the sliders
            // always show it without allocating.
            int[] ch = edCh;
            ch[0] = cc.r; ch[1] = cc.g; ch[2] = cc.b;
            string[] nm = EdChNames;
            bool cmod = false;
            for (int i = 0; i < 3; i++)
            {
                Gui.Text(new Rect(right, ty + i * AscMax, GalHoldZ1, 22), nm[i], 15, Color.white, TextAnchor.UpperLeft);
                // The float slider value is rounded and compared to the stored channel, so only a
                // real change sets cmod.
                int v = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(right + 28, ty + i * AscMax + 6, rw - 120, AltarTopR), ch[i], 0, 255));
                if (v != ch[i]) { ch[i] = v; cmod = true; }
            }
            Gui.Rect(new Rect(right + rw - 76, ty, 76, GhX), cc);
            // The edited colour is written back fully opaque and flags a repaint.
            if (cmod) { edPal[edColor] = new Color32((byte)ch[0], (byte)ch[1], (byte)ch[2], 255); edDirty = true; }
            ty += 100;
            Gui.TextFit(new Rect(right, ty + 4, 124, 22), "Cor de fundo", 15, Color.white, TextAnchor.UpperLeft);
            Gui.TextFit(new Rect(right, ty + CorruptDonutOuter, 124, 22), "Moldura", 15, Color.white, TextAnchor.UpperLeft);
            // Swatches are capped at 30 px and otherwise shrink so every GuildPalette entry fits
            // with 4 px gaps.
            float gs = Mathf.Min(30f, (rw - DomeUp) / GuildPalette.Length - 4);
            for (int i = 0; i < GuildPalette.Length; i++)
            {
                // Selection is compared as a packed RGB int from ToRGB, which is the form edColA
                // and edColB are stored in; RGB turns them back into colours.
                int rgbV = ToRGB(GuildPalette[i]);
                var fr = new Rect(right + DomeUp + i * (gs + 4), ty, gs, gs);
                Gui.Rect(fr, GuildPalette[i]);
                if (edColB == rgbV) Gui.Frame(new Rect(fr.x - 2, fr.y - 2, fr.width + 4, fr.height + 4), Color.white, 2f);
                // Only the background choice sets edDirty, since Paint uses edColB; the frame
                // colour edColA is read directly when the grid, previews and presets are drawn.
                if (GUI.Button(fr, GUIContent.none, GUIStyle.none)) { edColB = rgbV; edDirty = true; }
                var fr2 = new Rect(fr.x, ty + GlHalf, gs, gs);
                Gui.Rect(fr2, GuildPalette[i]);
                if (edColA == rgbV) Gui.Frame(new Rect(fr2.x - 2, fr2.y - 2, fr2.width + 4, fr2.height + 4), Color.white, 2f);
                if (GUI.Button(fr2, GUIContent.none, GUIStyle.none)) edColA = rgbV;
            }
            ty += EgAnimR;
            Gui.Text(new Rect(right, ty, rw, 22), "PRÉVIA", 15, Gui.GlassSub, TextAnchor.UpperLeft);
            ty += 26;
            float pr = right;
            foreach (float sz in EdPreviewSizes)
            {
                // Each preview is centred vertically in a band RnSpacing tall, and its frame
                // thickness grows with size, e.g. 44 px gives 2 px, never below 1.
                var pr2 = new Rect(pr, ty + (RnSpacing - sz) / 2f, sz, sz);
                GUI.DrawTexture(pr2, edTex, ScaleMode.StretchToFill, false);
                Gui.Frame(pr2, RGB(edColA), Mathf.Max(1f, sz / 22f));
                pr += sz + SvmFogCell;
            }

            // ----- Footer -----
            if (Gui.Button(new Rect(panel.xMax - GlHalf - FallFxR, panel.yMax - 76, FallFxR, 54), "Salvar brasão", Gui.Accent, 20))
                SaveEmblemEditor();
            // Cancel only closes the window; it does not call SaveEmblemEditor.
            if (Gui.Button(new Rect(panel.xMax - GlHalf - FallFxR - FarCell - TreeGuideArtS, panel.yMax - 76, TreeGuideArtS, 54),
                "Cancelar", Gui.PanelLight, PEmber, false))
                emblemEdOpen = false;
        }
        #endregion

        #region Guild board prop, social bridge and skill-tree level-up effect
        // Guild XP is kept locally for offline play and sent to the server online; the
        // level passives and the buffs scale gold and material drops.

        private static long UtcNow => System.DateTime.UtcNow.Ticks;
        /// <summary>
        /// GExt is null whenever the player has no guild, and callers check for that.
        /// </summary>
        private GuildExtState GExt => myGuild?.ext;

        // Records guild XP from gameplay. Online, kill XP is batched for the server and
        // activity XP is requested from it; offline, the XP is applied locally.
        public void GuildAddXp(GuildXpSource src, int amount)
        {
            // Without a guild no XP is recorded on either path.
            if (myGuild == null) return;
            if (src == GuildXpSource.Kill)
            {
                if (amount <= 0) return;
                // Pending kill XP is summed in long and capped at 200000 before the cast, so it
                // cannot overflow: 199990 + 50 stores 200000.
                if (WorldNet.Online) guildXpPending = (int)System.Math.Min(200000L, (long)guildXpPending + amount);
                else OfflineGuildXp(amount);
                return;
            }
            // Non-kill sources map to an activity kind (Raid 1, Dungeon 0, anything else 2), and
            // amount is ignored for them: online only the kind is sent, offline the XP comes from
            // ActXp[kind].
            int kind = src == GuildXpSource.Raid ? 1 : src == GuildXpSource.Dungeon ? 0 : 2;
            if (WorldNet.Online) WorldNet.I.SendSocial(47, w => w.Write((byte)kind));
            else OfflineGuildXp(GuildProgress.ActXp[kind]);
        }
        private void OfflineGuildXp(int amount)
        {
            var e = GExt;
            if (e == null) return;
            // When AddXp returns a positive value, the level-up effect plays for the new level and
            // the game is saved.
            if (e.AddXp(amount) > 0)
            {
                GuildLevelUpFx(e.level);
                WorldSave.Save();
            }
        }
        private void GuildActivityOnKill(MonsterDef d)
        {
            if (d == null || myGuild == null) return;
            GuildXpSource src;
            // The raid check comes first, so a boss killed in a raid counts as Raid; kills that
            // are not bosses, giants or colossi return without XP.
            if (inRaid && (d.boss || d.dungeonBoss || d.giant)) src = GuildXpSource.Raid;
            else if (d.dungeonBoss) src = GuildXpSource.Dungeon;
            else if (d.boss || d.giant || d.colossus >= 0) src = GuildXpSource.Boss;
            else return;
            if (WorldNet.Online && !PartyHasGuildmate()) return;   // the server checks the same party rule
            // The amount is 0 because non-kill sources take their XP from the activity kind, not
            // from the argument.
            GuildAddXp(src, 0);
        }
        // True when somebody in the local party belongs to my guild (the server enforces
        // the same rule; this just avoids futile requests).
        private bool PartyHasGuildmate()
        {
            // Guild membership is matched by guild name; my own id and party members not present
            // in remotes are skipped.
            if (!InParty || WorldNet.I == null || string.IsNullOrEmpty(Save.guildName)) return false;
            foreach (uint mid in partyIds)
            {
                if (mid == WorldNet.I.MyId) continue;
                if (WorldNet.I.remotes.TryGetValue(mid, out var rm) && rm.guildName == Save.guildName) return true;
            }
            return false;
        }
        private void GuildLevelUpFx(int lvl)
        {
            if (myGuild == null) return;
            // The passive bonus is shown as a percentage, e.g. 0.05 becomes 5; if a skill unlocks
            // at this level, the unlock text replaces the bonus line.
            int pct = Mathf.RoundToInt(GuildProgress.PassiveBonus(lvl) * 100f);
            string unlock = "materiais +" + pct + "%  •  Ygras +" + pct + "%";
            for (int i = 0; i < GuildProgress.SkillLevel.Length; i++)
                if (GuildProgress.SkillLevel[i] == lvl) unlock = "nova skill: " + GuildProgress.SkillNames[i];
            Toast("Guilda nível " + lvl + "!", unlock, RGB(myGuild.colA));
            AddChat("Guilda", "A guilda subiu para o nível " + lvl + "!", GuildCol);
            Sfx.Play(Snd.LevelUp, 0.6f, 1.15f);
        }
        private float GuildXpMult()
        {
            var e = GExt;
            // Buff slot 0 scales XP, slot 1 materials and slot 2 gold, as used by the three
            // multiplier methods.
            return e != null && e.BuffOn(0, UtcNow) ? 1f + GuildProgress.BuffValue[0] : 1f;
        }
        private float GuildMatMult()
        {
            var e = GExt;
            if (e == null) return 1f;
            // Passive and buff bonuses are added, not multiplied: passive 0.1 plus buff 0.25 gives
            // 1.35.
            return 1f + GuildProgress.PassiveBonus(e.level) + (e.BuffOn(1, UtcNow) ? GuildProgress.BuffValue[1] : 0f);
        }
        private float GuildGoldMult()
        {
            var e = GExt;
            if (e == null) return 1f;
            return 1f + GuildProgress.PassiveBonus(e.level) + (e.BuffOn(2, UtcNow) ? GuildProgress.BuffValue[2] : 0f);
        }
        // Scales an amount by a multiplier, rounding the fractional part up at random
        // with matching odds.
        private static int ScaleChance(int n, float mult)
        {
            // Multipliers at or below 1.0001 leave the amount unchanged. For n = 3 and mult 1.5, x
            // is 4.5, so the result is 4 or 5 with equal odds and averages x.
            if (n <= 0 || mult <= 1.0001f) return n;
            float x = n * mult;
            int r = Mathf.FloorToInt(x);
            if (Random.value < x - r) r++;
            return r;
        }
        private int GuildGold(int gold) { return ScaleChance(gold, GuildGoldMult()); }
        private int GuildMat(int n) { return ScaleChance(n, GuildMatMult()); }

        private void ActivateGuildBuff(int kind)
        {
            if (myGuild == null) return;
            var e = GExt;
            // CanBuff returns a refusal message or null; GuildCan(8) supplies the rank permission
            // result it checks.
            string why = e.CanBuff(kind, GuildCan(8), UtcNow);
            if (why != null) { GuildMsg(why); return; }
            // Online with server support the server applies the buff; online without it the
            // request is refused; only offline is the buff applied and saved locally.
            if (WorldNet.Online && myGuild.extServer)
            {
                WorldNet.I.SendSocial(48, w => w.Write((byte)kind));
                return;
            }
            if (WorldNet.Online) { GuildMsg("O servidor ainda não tem as bênçãos da guilda."); return; }
            e.ApplyBuff(kind, UtcNow);
            WorldSave.Save();
            Toast(GuildProgress.SkillNames[GuildProgress.BuffSkill(kind)], "ativa por 24 h para toda a guilda", RGB(myGuild.colA));
            Sfx.Play(Snd.Victory, 0.6f, 1.25f);
        }
        private void GuildMsg(string text)
        {
            guildMsg = text;
            // The message timer uses unscaled time, so it lasts 5 real seconds whatever the time
            // scale.
            guildMsgUntil = Time.unscaledTime + 5f;
            AddChat("Guilda", text, new Color(1f, 0.6f, 0.5f));
        }

        private bool CanUseBanner(out string err)
        {
            err = null;
            if (myGuild == null) { err = "Você não está numa guilda."; return false; }
            if (!GuildCan(ExploreCell)) { err = "Seu cargo não pode fincar nem pegar o estandarte."; return false; }
            // The banner needs the guild level of the first skill in SkillLevel.
            if (GExt.level < GuildProgress.SkillLevel[0]) { err = "A guilda precisa do nível " + GuildProgress.SkillLevel[0] + "."; return false; }
            return true;
        }
        private bool NearGuildBanner()
        {
            var e = GExt;
            if (e == null || !e.bannerUp || player == null || gen == null || gen.realm != e.bannerRealm) return false;
            // Squared distances are compared, so the 10-unit reach is tested as 100 without a
            // square root.
            return (player.transform.position - new Vector3(e.bx, e.by, e.bz)).sqrMagnitude < 10f * 10f;
        }
        private void PlantGuildBanner()
        {
            if (TryPlantTerritoryBanner()) return;      // a territory banner takes priority
            // Checks run in order: territory banner, guild rules, then place restrictions, before
            // ground selection starts.
            if (!CanUseBanner(out var err)) { GuildMsg(err); return; }
            if (player == null || gen == null) return;
            if (inDungeon || inRaid || inOpen || onBoat) { GuildMsg("Não dá para fincar o estandarte aqui."); return; }
            StartBannerPlacement(1);   // choose the ground first
        }
        private void PlantGuildBannerAt(Vector3 p)
        {
            if (player == null || gen == null || myGuild == null) return;
            int realm = gen.realm;
            if (WorldNet.Online)
            {
                if (!myGuild.extServer) { GuildMsg("O servidor ainda não tem o estandarte da guilda."); return; }
                // This message id carries a leading byte 1 for planting, followed by the realm and
                // position, and 0 for picking up (see PickGuildBanner).
                WorldNet.I.SendSocial(ItemWindmill, w => { w.Write((byte)1); w.Write((byte)realm); w.Write(p.x); w.Write(p.y); w.Write(p.z); });
                return;
            }
            var e = GExt;
            // Offline, the banner state and the planter's name live on the guild's ext state and
            // are persisted by the save.
            e.bannerUp = true; e.bannerRealm = realm; e.bx = p.x; e.by = p.y; e.bz = p.z;
            e.bannerBy = Save.charName;
            WorldSave.Save();
            AddChat("Guilda", "Estandarte fincado.", GuildCol);
            Sfx.Play(Snd.Gong, 0.5f, NormDmg);
        }
        private void PickGuildBanner()
        {
            if (!CanUseBanner(out var err)) { GuildMsg(err); return; }
            if (!NearGuildBanner()) { GuildMsg("Chegue perto do estandarte para pegá-lo."); return; }
            if (WorldNet.Online)
            {
                if (!myGuild.extServer) return;
                WorldNet.I.SendSocial(ItemWindmill, w => w.Write((byte)0));
                return;
            }
            GExt.bannerUp = false;
            WorldSave.Save();
            AddChat("Guilda", "Estandarte recolhido.", GuildCol);
        }

        // Shows the planted guild banner while the player is within range of it,
        // rebuilding only when the emblem or the banner position changes.
        private void UpdateGuildBannerProp()
        {
            // The check runs every 0.5 s of unscaled time, not every frame.
            guildBannerT -= Time.unscaledDeltaTime;
            if (guildBannerT > 0f) return;
            guildBannerT = 0.5f;
            var e = GExt;
            bool show = e != null && e.bannerUp && gen != null && gen.realm == e.bannerRealm && root != null
                        && player != null && !loading
                        && (player.transform.position - new Vector3(e.bx, e.by, e.bz)).sqrMagnitude < 220f * 220f;
            if (!show)
            {
                if (guildBannerGo != null) Destroy(guildBannerGo);
                guildBannerGo = null;
                return;
            }
            var badge = MyGuildBadge();
            // The signature mixes the badge signature with the rounded position, scaled by 7 on x
            // and z, so a new emblem or a move of about 1/7 unit changes it and forces a rebuild.
            int sig = badge.sig ^ Mathf.RoundToInt(e.bx * 7f) * 31 ^ Mathf.RoundToInt(e.bz * 7f) * PCrystal ^ Mathf.RoundToInt(e.by * 3f);
            if (guildBannerGo != null && guildBannerSig == sig) return;
            if (guildBannerGo != null) Destroy(guildBannerGo);
            guildBannerSig = sig;
            guildBannerGo = BuildGuildBanner(root, new Vector3(e.bx, e.by, e.bz), badge.tex, RGB(myGuild.colA), RGB(myGuild.colB));
        }
        private GameObject BuildGuildBanner(Transform parent, Vector3 pos, Texture2D tex, Color colA, Color colB)
        {
            // The prop is a pole, crossbar, finial, base and a colour-A cloth built from cubes;
            // the emblem is shown as two quads, or as a colour-B block when there is no texture.
            var o = new GameObject("EstandarteDaGuilda");
            o.transform.SetParent(parent, true);
            o.transform.position = pos;
            Color wood = Hex("6b4a2b");
            Cube(o.transform, new Vector3(0f, StageH, 0f), new Vector3(0.14f, RippleSpeed, 0.14f), wood, false, false, true, "v");
            Cube(o.transform, new Vector3(RollTime, 3.45f, 0f), new Vector3(1.6f, 0.1f, 0.1f), wood, false, false, true, "v");
            Cube(o.transform, new Vector3(0f, 3.75f, 0f), new Vector3(0.26f, 0.26f, 0.26f), Hex("ffd34d"), true, false, true, "v");
            Cube(o.transform, new Vector3(0f, 0.08f, 0f), new Vector3(0.6f, 0.16f, 0.6f), Hex("4a3a2a"), false, false, true, "v");
            Cube(o.transform, new Vector3(0.75f, GainLife, 0f), new Vector3(1.46f, 1.66f, 0.04f), colA, false, false, true, "v");
            if (tex != null)
            {
                var face = GameObject.CreatePrimitive(PrimitiveType.Quad);
                var c = face.GetComponent<Collider>();
                if (c != null) DestroyImmediate(c);
                face.name = "brasao";
                face.transform.SetParent(o.transform, false);
                face.transform.localPosition = new Vector3(0.75f, GainLife, 0f);
                face.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
                // One shared Sprites/Default material is created once and reused; its texture is
                // replaced on each build, and HideAndDontSave keeps it out of the hierarchy and
                // out of saved scenes.
                if (guildBannerMat == null)
                {
                    Shader sh = Shader.Find("Sprites/Default");
                    if (sh != null) guildBannerMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
                }
                var mr = face.GetComponent<MeshRenderer>();
                if (guildBannerMat != null) { guildBannerMat.mainTexture = tex; mr.sharedMaterial = guildBannerMat; }
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // The back face is cloned after the material is set, so it shares it; the two
                // quads sit 0.03 in front of and behind the cloth, and the back one is turned
                // about Y by TreeGuideArtS.
                var backm = Object.Instantiate(face, o.transform);
                face.transform.localPosition += new Vector3(0f, 0f, -0.03f);
                backm.transform.localPosition = new Vector3(0.75f, GainLife, 0.03f);
                backm.transform.localRotation = Quaternion.Euler(0f, TreeGuideArtS, 0f);
            }
            else Cube(o.transform, new Vector3(0.75f, GainLife, 0f), new Vector3(1.3f, 1.3f, 0.06f), colB, false, false, true, "v");
            return o;
        }

        // Per-frame: closes the guild overlays when the social panel is hidden, updates the
        // banner prop and boards, and periodically sends the batched guild XP to the server.
        private void UpdateGuildLevel()
        {
            // Hiding the social panel also closes any open guild overlay.
            if (!showSocial && (guildTreeOpen || emblemEdOpen || guildBoardOpen))
            {
                guildTreeOpen = false;
                emblemEdOpen = false;
                guildBoardOpen = false;
            }
            UpdateGuildBannerProp();
            UpdateGuildBoards();
            // Offline, pending XP is discarded, which loses nothing because offline kill XP is
            // applied directly in GuildAddXp.
            if (!WorldNet.Online) { guildXpPending = 0; return; }
            guildXpFlushT -= Time.unscaledDeltaTime;
            if (guildXpFlushT > 0f) return;
            guildXpFlushT = GalHoldZ1;
            if (guildXpPending <= 0 || myGuild == null) { guildXpPending = 0; return; }
            // The batch is copied to a local before the reset, so the lambda writes the amount
            // being sent.
            int amt = guildXpPending;
            guildXpPending = 0;
            WorldNet.I.SendSocial(ItemSwing, w => w.Write(amt));
        }

        private void ReadGuildExt(GuildInfo g, System.IO.BinaryReader r)
        {
            // Payloads without the extension tail end here, leaving the guild data as it was.
            if (r.BaseStream.Position >= r.BaseStream.Length) return;
            int extVer = r.ReadByte();
            if (extVer < 1) return;
            g.ext = GuildExtState.ReadWire(r, UtcNow);
            g.emblemData = r.ReadString() ?? "";
            g.emblemVer = r.ReadInt32();
            for (int i = 0; i < g.members.Count && r.BaseStream.Position < r.BaseStream.Length; i++)
                g.members[i].role = Mathf.Clamp((int)r.ReadByte(), 0, 3);
            g.extServer = true;
            // v2 tail: per-rank permissions + join requests.
            if (extVer >= 2 && r.BaseStream.Position < r.BaseStream.Length)
            {
                // Each rank's permissions are masked to their low six bits.
                for (int o = 0; o < 3; o++) g.perms[o] = r.ReadInt32() & 63;
                int n = r.ReadInt16();
                for (int i = 0; i < n; i++)
                {
                    string who = r.ReadString(), msg = r.ReadString();
                    int agoS = r.ReadInt32();
                    // A negative age in seconds is clamped to 0 before formatting.
                    g.requests.Add(new GuildReqView { name = who, msg = msg, ago = Dur(Mathf.Max(0, agoS)) });
                }
            }
            // The emblem is cached under the guild name and version.
            RememberGuildEmblem(g.name, g.emblemVer, g.emblemData);
        }

        private void OnGuildExtSocial(byte sub, System.IO.BinaryReader r)
        {
            switch (sub)
            {
                case 51:
                {
                    string name = r.ReadString();
                    // Four fields (tag, emblem, colours) are read and discarded here only to reach the emblem fields.
                    r.ReadString(); r.ReadByte(); r.ReadInt32(); r.ReadInt32();
                    int emblemVer = r.ReadInt32();
                    string emblem = r.ReadString() ?? "";
                    RememberGuildEmblem(name, emblemVer, emblem);
                    break;
                }
                case 53:
                {
                    int lvl = r.ReadInt16(), xp = r.ReadInt32();
                    if (myGuild != null)
                    {
                        int old = myGuild.ext.level;
                        // Level is clamped to 1 to 50 and XP to non-negative; the effect plays
                        // only when the level rises, so a lower value from the server is applied
                        // silently.
                        myGuild.ext.level = Mathf.Clamp(lvl, 1, 50);
                        myGuild.ext.xp = Mathf.Max(0, xp);
                        if (myGuild.ext.level > old) GuildLevelUpFx(myGuild.ext.level);
                    }
                    break;
                }
                case 57:
                    OnGuildBoardList(r);
                    break;
                case 60:
                {
                    string title = r.ReadString(), msg = r.ReadString();
                    Toast(title, msg, GuildCol);
                    // The chat line shows the localized title, but the refresh check below
                    // compares the raw title.
                    AddChat("Guilda", Loc.T(title) + ": " + msg, GuildCol);
                    Sfx.Play(Snd.Gong, NarrIn, 1.3f);
                    if (title == "Pedido enviado" || title == "Pedido recusado") RequestGuildBoard();
                    break;
                }
            }
        }

        /// <summary>
        /// A permission is granted when the guild's per-rank permissions allow it for my role; with
        /// no guild the result is false.
        /// </summary>
        private bool GuildCan(int perm) => myGuild != null && GuildProgress.Has(myGuild.perms, MyGuildRole(), perm);
        // Cached per-frame string: count + capacity(level) + online is enough to rebuild.
        private string GuildMembersLine(int online)
        {
            // The string is rebuilt only when the count, capacity or online number changes, e.g.
            // 20 of 20 with 3 online gives "20/20 membros, 3 online  (LOTADA)".
            int n = myGuild.members.Count, cap = GuildProgress.Capacity(myGuild.ext.level);
            if (n != gmlN || cap != gmlCap || online != gmlOn)
            {
                gmlN = n; gmlCap = cap; gmlOn = online;
                gmlStr = n + "/" + cap + " membros, " + online + " online" + (n >= cap ? "  (LOTADA)" : "");
            }
            return gmlStr;
        }
        private int MyGuildEmblemVer() => myGuild == null ? 0 : myGuild.emblemVer;
        // True while one of the big guild panels (tree / emblem editor / board) is open.
        private bool GuildOverlayOpen => guildTreeOpen || emblemEdOpen || guildBoardOpen;
        // Closes every guild overlay so a new one can take the screen alone.
        private void CloseGuildOverlay()
        {
            guildTreeOpen = false;
            emblemEdOpen = false;
            guildBoardOpen = false;
            // Clearing keyboardControl removes focus from any text field in a panel that was just
            // closed.
            GUIUtility.keyboardControl = 0;
        }
        #endregion
    }
}
