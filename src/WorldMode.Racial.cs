/*
 * Draws the quest tracker panel, runs the timed racial teleport, and holds the helpers for
 * entering raids and mapping the raid grid, all as parts of the WorldMode component. The tracker
 * stacks GuideTarget sections until the screen space runs out, and clicks on a section open the
 * journal or change the tracked side quest. The racial teleport runs in three steps: UseRacial
 * starts a channel, UpdateRacial advances it every frame, and DoRacialTeleport runs when it
 * completes. All three share the racialT timer, where -1 means idle. EnterRaid must set raidKind
 * and instDiff before anything reads CurRaidY or builds the raid level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------- rastreador + guia ----------------
        void DrawQuestTrackerBig()
        {
            if (player == null) return;
            Event e = Event.current;
            // OnGUI runs once per input and layout event, so the world-side guide update is
            // limited to Repaint and runs once per drawn frame.
            if (e.type == EventType.Repaint) UpdateQuestGuideWorld();
            DrawQuestGuideHud();
            List<GuideTarget> rows = QuestTargets();
            float x = Gui.W - 352f;
            float w = 340f;
            // Compact mode starts the panel lower on the screen (592 instead of 352).
            float top = CompactOn ? 592f : 352f;
            if (inCorruption)
            {
                DrawLeaveCorruptionButton(new Rect(x, top, w, 38f));
                top += 46f;
            }
            else if (InDungeonRun) { DrawDungeonEntranceButton(new Rect(x, top, w, 38f)); top += 46f; }
            // The vertical space left for sections. It keeps 150 px clear at the bottom of the
            // screen and accounts for any button pushed in above.
            float limit = Gui.H - top - 150f;
            Vector3 pp = player.transform.position;
            float now = Time.unscaledTime;
            // Starts at 34 px for the header. The loop adds section heights until the next one
            // would pass the limit, but it always takes the first one. With a limit of 300, a 130
            // px main section followed by 72 px side sections fits the main section and one side
            // section (34+130+72=236), because a second side section would reach 308.
            float h = 34f;
            int n = 0;
            foreach (GuideTarget g in rows)
            {
                float sh = SectionH(g);
                if (h + sh > limit && n > 0) break;
                h += sh; n++;
            }
            // An empty list still needs room for the single placeholder line drawn further down.
            if (rows.Count == 0) h += 40f;
            h += 6f;
            Rect panel = new Rect(x, top, w, h);
            HudGlass.ReadablePanel(panel, 14f);
            // Stored so that other HUD parts can place themselves 8 px below the panel.
            questTrackerBottom = panel.yMax + 8f;
            Gui.Text(new Rect(panel.x + 14f, panel.y + 7f, 160f, 22f), "MISSÕES", 15, new Color(1f, 0.92f, 0.7f), TextAnchor.MiddleLeft);
            // Active quests that are not shown in the tracker. The count goes into the journal
            // hint and changes the wording for one versus several.
            int hidden = HiddenActiveCount();
            Gui.TextFit(new Rect(panel.x + 100f, panel.y + 7f, 136f, 22f),
                hidden > 0 ? "J  diário  ·  " + hidden + (hidden == 1 ? " oculta" : " ocultas") : "J  diário", 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            Rect gr = new Rect(panel.xMax - 96f, panel.y + 6f, 84f, 24f);
            bool gOn = QuestGuideOn;
            bool gHover = gr.Contains(e.mousePosition);
            Gui.RoundRect(gr, gOn ? new Color(1f, 0.8f, 0.28f, gHover ? 0.42f : 0.3f) : new Color(1f, 1f, 1f, gHover ? 0.16f : 0.08f), 12f);
            Gui.RoundFrame(gr, gOn ? new Color(1f, 0.85f, 0.4f, 0.9f) : new Color(1f, 1f, 1f, 0.3f), 1.2f, 12f);
            Gui.Text(gr, gOn ? "GUIA  ON" : "GUIA  OFF", 12, gOn ? Color.white : new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleCenter);
            // Left clicks flip the guide toggle only while input is unlocked. A higher click pitch
            // means the guide turned on. e.Use consumes the click so that sections below never see
            // it.
            if (e.type == EventType.MouseDown && e.button == 0 && gHover && !InputLocked)
            {
                QuestGuideOn = !gOn;
                Sfx.Play(Snd.Click, 0.5f, gOn ? 0.9f : 1.15f);
                e.Use();
            }
            Gui.Rect(new Rect(panel.x + 12f, panel.y + 32f, panel.width - 24f, 1f), new Color(1f, 1f, 1f, 0.12f));
            float yy = panel.y + 36f;
            if (rows.Count == 0)
            {
                Gui.Text(new Rect(panel.x + 14f, yy + 8f, panel.width - 28f, 22f),
                    hidden > 0 ? "Missões ocultas: rastreie pelo diário (J)" : "Nenhuma missão ativa", 14, Gui.GlassHint, TextAnchor.UpperLeft, 0);
                return;
            }
            for (int i = 0; i < n; i++)
            {
                GuideTarget g = rows[i];
                float sh = SectionH(g);
                Rect sec = new Rect(panel.x + 6f, yy, panel.width - 12f, sh - 4f);
                // A side quest counts as tracked when its index is valid and the save entry at
                // that index is the one stored in Save.sqTrack. The main quest is never
                // highlighted this way.
                bool tracked = !g.main && g.sqIndex >= 0 && g.sqIndex < Save.sqActive.Count && Save.sqActive[g.sqIndex] == Save.sqTrack;
                bool over = sec.Contains(e.mousePosition) && !InputLocked;
                if (over || tracked) Gui.RoundRect(sec, new Color(g.col.r, g.col.g, g.col.b, over ? 0.13f : 0.07f), 10f);
                // Each row gets a phase shift of 0.9 s, so the crystal icons do not pulse in
                // unison.
                DrawGuideSection(sec, g, pp, now + i * 0.9f);
                // When the untrack control reports true, the loop stops drawing the remaining
                // sections for this event.
                if (DrawTrackerUntrack(sec, g, over)) break;
                // Clicks are routed in a fixed order: main quest, chronological line, epic dungeon
                // handler, "cj:" keys, and finally plain side quests. Only side quests change the
                // tracked quest. The others open the journal at a key.
                if (e.type == EventType.MouseDown && e.button == 0 && over)
                {
                    if (g.main) { questOpen = "main"; showQuests = true; }
                    else if (g.chron) { questOpen = g.key; showQuests = true; } // linha cronológica
                    else if (EpicTrackerClick(g)) { }   // épica de masmorra rastreada
                    else if (g.key != null && g.key.StartsWith("cj:", System.StringComparison.Ordinal)) { questOpen = g.key; showQuests = true; }
                    else if (g.sqIndex >= 0 && g.sqIndex < Save.sqActive.Count)
                    {
                        Save.sqTrack = Save.sqActive[g.sqIndex];
                        Sfx.Play(Snd.Click, 0.5f, 1.1f);
                    }
                    e.Use();
                }
                yy += sh;
            }
            // Sections cut off by the height limit are summarized as a count in the bottom-right
            // corner.
            if (n < rows.Count) Gui.Text(new Rect(panel.x + 14f, panel.yMax - 20f, panel.width - 28f, 18f), "+" + (rows.Count - n) + " no diário (J)", 12, Gui.GlassHint, TextAnchor.UpperRight, 0);
        }

        /// <summary>
        /// Section height is a base of 86 (main) or 72, plus 10 for a progress bar, plus 17 per
        /// extra line. A main quest with a counter and two lines gives 86+10+34=130. It must match
        /// the layout in DrawGuideSection, because the tracker uses it both to size the panel and
        /// to step between rows.
        /// </summary>
        static float SectionH(GuideTarget g) => (g.main ? 86f : 72f) + (g.count > 0 ? 10f : 0f) + (g.lines != null ? g.lines.Length * 17f : 0f);
        void DrawGuideSection(Rect r, GuideTarget g, Vector3 pp, float t)
        {
            float ix = r.x + 8f;
            float iw = r.width - 16f;
            QuestCrystalIcon(new Vector2(ix + 9f, r.y + 14f), g.col, g.main ? 9f : 8f, t);
            Gui.TextFit(new Rect(ix + 24f, r.y + 2f, iw - 26f, 24f), g.title, g.main ? 19 : 17, g.col, TextAnchor.MiddleLeft);
            Gui.TextFit(new Rect(ix + 2f, r.y + 26f, iw - 4f, 20f), g.goal, 15, Color.white, TextAnchor.UpperLeft);
            float uy = r.y + 46f;
            if (g.count > 0)
            {
                Rect bar = new Rect(ix + 2f, uy + 2f, iw - 4f, 7f);
                // Mathf.Max(1, count) keeps the division away from zero, and the clamp caps
                // over-completion at a full bar. For example, 3 of 5 gives 0.6.
                float frac = Mathf.Clamp01(g.prog / (float)Mathf.Max(1, g.count));
                Gui.RoundRect(bar, new Color(0f, 0f, 0f, 0.45f), 3.5f);
                // The filled part is at least 7 px wide, so any nonzero progress stays visible as
                // a rounded cap.
                if (frac > 0f) Gui.RoundRect(new Rect(bar.x, bar.y, Mathf.Max(7f, bar.width * frac), bar.height), g.col, 3.5f);
                uy += 12f;
            }
            if (g.lines != null)
                foreach (string l in g.lines)
                {
                    Gui.TextFit(new Rect(ix + 10f, uy, iw - 12f, 17f), l, 13, Color.white, TextAnchor.UpperLeft);
                    uy += 17f;
                }
            // The guide line appears only when the target is usable. An explicit step wins over a
            // compass direction, and only a step gets the distance appended, rounded to whole
            // metres.
            if (g.ok)
            {
                string guide = g.step ?? Direction(pp, g.pos);
                if (g.step != null) guide = guide + "  ·  " + Mathf.RoundToInt(Combat.Flat(g.pos - pp).magnitude) + " m";
                Gui.TextFit(new Rect(ix + 2f, uy, iw - 4f, 18f), guide, 14, Color.Lerp(g.col, Color.white, 0.25f), TextAnchor.UpperLeft);
            }
        }

        // ---------------- racial teleport (3s channel, every 30 min) ----------------
        float RacialLeft => Mathf.Max(0f, Save.racialReadyAt - Save.playTime);
        /// <summary>
        /// The race value is reduced with CharacterLook.Mod(..., 3). A missing save or look counts
        /// as race 0, which has no racial ability.
        /// </summary>
        int MyRace => Save == null || Save.look == null ? 0 : CharacterLook.Mod(Save.look.race, 3);
        Color RacialCol => MyRace == 2 ? RacialPrim : RacialElf;
        string RacialName => MyRace == 1 ? "Chamado de Lumenrael" : (MyRace == 2 ? "Retorno a Aurivantus" : "Sem ativa racial");
        string RacialDest => MyRace == 1 ? "Lumenrael" : (MyRace == 2 ? "Aurivantus" : "");

        /// <summary>
        /// Pressing the key again during a channel cancels it. Otherwise the checks run in order
        /// and only the first failing reason is shown above the player. If all checks pass, the
        /// channel starts at racialT = 0 and the current HP is recorded.
        /// </summary>
        void UseRacial()
        {
            if (player == null || !player.IsAlive || dead) return;
            if (racialT >= 0f) { CancelRacial("Teleporte racial cancelado"); return; }
            string why = null;
            if (MyRace == 0) why = "Os Humanos ainda não têm ativa racial";
            else if (gen == null || gen.realm != 0) why = "Só funciona no continente de Draziland";
            else if (MyRace == 2 && auriRoot == null) why = "Aurivantus não está disponível";
            else if (RacialLeft > 0f) why = RacialName + " recarregando: " + FmtMin(RacialLeft);
            else if (onBoat || Riding) why = "Desembarque antes de usar a ativa racial";
            else if (inDungeon) why = "Não funciona dentro de masmorras";
            else if (InCombat) why = "Não dá para usar em combate";
            else if (duelWith != 0 || coloMode != 0) why = "Não dá para usar durante um duelo";
            if (why != null)
            {
                Fx.Text(why, player.transform.position + Vector3.up * 2.4f, Color.white, 0.85f, 1.3f);
                Sfx.Play(Snd.Beep, 0.5f, 0.7f); return;
            }
            racialT = 0f;
            // UpdateRacial compares against this snapshot to interrupt the channel when the player
            // takes damage.
            racialHp = player.hp;
            Sfx.Play(Snd.UltCharge, 0.6f, 1.1f);
            Fx.Ring(player.transform.position, 0.4f, RacialCol, 30, 4f, 0.15f, 0.2f, 0.7f);
        }

        void CancelRacial(string msg)
        {
            // Does nothing when no channel is running, so it is safe to call repeatedly. The
            // message is optional, but the beep always plays on an actual cancel.
            if (racialT < 0f) return;
            racialT = -1f;
            if (player != null && msg != null)
                Fx.Text(msg, player.transform.position + Vector3.up * 2.4f, RacialCol, 0.8f, 1.1f);
            Sfx.Play(Snd.Beep, 0.4f, 0.8f);
        }

        void UpdateRacial(float dt)
        {
            // The G key is ignored while it is bound to building.
            if (!InputLocked && InputUtil.KeyDown(AVKey.G) && !GForBuild) UseRacial(); // G: racial teleport
            if (racialT < 0f) return;
            // Death ends the channel silently, with no message or sound.
            if (player == null || !player.IsAlive || dead) { racialT = -1f; return; }
            // moving cancels it, as the racial acts like a 3s cast
            if (Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f || player.Busy || onBoat)
            { CancelRacial("Teleporte racial cancelado (você se moveu)"); return; }
            // A 0.5 HP tolerance means only real damage interrupts the channel. Falling from 100
            // to 99.6 continues, while falling to 99.4 cancels.
            if (player.hp < racialHp - 0.5f) { CancelRacial("Teleporte racial interrompido!"); return; }
            racialT += dt;
            racialFx -= dt;
            // Particles spawn every 0.05 s. Two motes sit half a turn apart (i*PI) on a circle of
            // radius 1.1, turning at 7 rad/s and rising 0.5 per second of channel. They are
            // emitted inside NetSync.Local().
            if (racialFx <= 0f)
            {
                racialFx = 0.05f;
                Vector3 p = player.transform.position;
                float a = racialT * 7f;
                Color col = RacialCol;
                using (NetSync.Scope _ns = NetSync.Local())
                for (int i = 0; i < 2; i++)
                {
                    float ang = a + i * Mathf.PI;
                    Fx.Mote(p + new Vector3(Mathf.Cos(ang) * 1.1f, 0.1f + racialT * 0.5f, Mathf.Sin(ang) * 1.1f),
                        Vector3.up * 1.6f, col, new Color(col.r, col.g, col.b, 0f), 0.12f, 0.7f);
                }
            }
            // The cooldown is set before the teleport, so the save written at the end of
            // DoRacialTeleport already contains the new ready time.
            if (racialT >= 3f)
            {
                racialT = -1f;
                Save.racialReadyAt = Save.playTime + RacialCooldown;
                DoRacialTeleport();
            }
        }

        void DoRacialTeleport()
        {
            if (player == null) return;
            // Dialogs, wings, the summoned sword, mounts and sky mode are all cleared before
            // moving, so none of them carry over to the destination.
            dialog = null;
            if (wingsOn) DismissWings(false);
            if (mySword != null) DismissSword(false);
            if (player.mounted) Dismount();
            if (inSky) GoSky(false);
            if (MyRace == 2)
            {
                // Race 2 warps straight to AuriArrival with its own warp effects and a camera
                // snap. Every other race goes through TravelTo.
                Vector3 to = AuriArrival;
                WarpOut(player.transform.position, RacialPrim);
                player.Teleport(to);
                CameraRig.I?.SnapTo(to + Vector3.up, CameraRig.I.followDist);
                WarpIn(to, RacialPrim);
                Sfx.Play(Snd.Portal, 1f, 1f, 0.03f);
                Fx.Banner("AURIVANTUS", "de volta à capital dos Primordiais", RacialPrim, 2.6f);
            }
            else
            {
                Vector2 e = WorldGen.ElfP(-130f, -330f);
                // The destination is placed 0.5 above the terrain surface height at that XZ point.
                TravelTo(new Vector3(e.x, gen.SurfaceHeight(e.x, e.y) + 0.5f, e.y));
                Fx.Banner("LUMENRAEL", "de volta à cidade dos Lumerianos", RacialElf, 2.6f);
            }
            WorldSave.Save();
        }

        void DrawRacialSlot()
        {
            if (player == null || MyRace == 0) return;
            // A 48 px slot placed just right of the core HUD cluster.
            Rect r = new Rect(CoreRightX + 232f + 4f, CoreCenter.y - 24f, 48f, 48f);
            float left = RacialLeft;
            bool ready = left <= 0f;
            Color tint = RacialCol;
            HudGlass.Slot(r, ready, tint, 14f);
            float cx2 = r.x + r.width / 2f;
            float cy2 = r.y + r.height / 2f;
            float t = Time.unscaledTime;
            if (ready)
            {
                Rect gl = new Rect(cx2 - 24f, cy2 - 24f, 48f, 48f);
                float al = 0.3f + 0.12f * Mathf.Sin(t * 2.6f);
                Gui.RadialGlow(gl, new Color(tint.r, tint.g, tint.b, al));
            }
            // GUI.color is saved and restored so that the 40% dimming during cooldown applies only
            // to the glyph.
            Color prev = GUI.color;
            GUI.color = ready ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            MapIcons.Glyph(new Rect(cx2 - 13f, cy2 - 13f, 26f, 26f), MyRace == 2 ? "rune" : "star", tint);
            GUI.color = prev;
            if (!ready)
            {
                // The dark overlay shrinks as the cooldown runs out, measured against 1800 s. With
                // 900 s left it covers half the inner height.
                Gui.RoundRect(new Rect(r.x + 2f, r.y + 2f, r.width - 4f,
                    (r.height - 4f) * Mathf.Clamp01(left / 1_800f)), new Color(0f, 0f, 0f, 0.55f), 12f);
                Gui.Text(new Rect(r.x, r.y + 40f, r.width - 6f, 22f), FmtMin(left), 13, Color.white, TextAnchor.UpperRight, 2);
            }
            Gui.KeyCap(new Rect(r.x - 6f, r.y - 8f, 20f, 20f), "G");
            if (r.Contains(Event.current.mousePosition))   // hovering the slot shows what it does
                Gui.Text(new Rect(r.x - 170f, r.y - 34f, 400f, 22f), "Ativa racial: " + RacialName + "  •  teleporte para " + RacialDest,
                    13, Color.white, TextAnchor.UpperCenter, 1);
            // While channelling, a centered cast bar fills over the 3 s channel. At racialT 1.5 it
            // is half full.
            if (racialT >= 0f)
            {
                Rect bw = new Rect(Gui.W / 2f - 160f, Gui.H - 380f, 320f, 34f);
                Gui.RoundRect(bw, new Color(0.02f, 0.03f, 0.07f, 0.7f), 10f);
                Gui.RoundFrame(bw, tint, 1.5f, 10f);
                Gui.RoundRect(new Rect(bw.x + 6f, bw.y + 24f, (bw.width - 12f) * Mathf.Clamp01(racialT / 3f), 5f), tint, 3f);
                Gui.Text(new Rect(bw.x, bw.y + 2f, bw.width, 22f), RacialName + "  →  " + RacialDest, 14, Color.white, TextAnchor.MiddleCenter, 1);
            }
        }

        // ---------------- raids: Catacumbas de Morthak e Tumba de Gelo ----------------
        bool IceRaid => raidKind == 1;
        string[] CurWings => raidKind == 1 ? IceWings : RaidWings;
        /// <summary>
        /// Raid cells are stored row-major, z * RN + x, in rFloor.
        /// </summary>
        int RI(int x, int z) => z * RN + x;
        /// <summary>
        /// Each cell is 2 units wide, and the grid is centered on raidOrigin. The +1 moves to the
        /// middle of a cell, so cell (RN/2, RN/2) sits at origin + (1, 0, 1).
        /// </summary>
        Vector3 RW(int x, int z) => raidOrigin + new Vector3((x - RN / 2) * 2f + 1f, 0f, (z - RN / 2) * 2f + 1f);
        /// <summary>
        /// The inverse of RW. A world position is floored to the cell that contains it, and may
        /// fall outside 0..RN-1.
        /// </summary>
        Vector2Int RCell(Vector3 p) => new Vector2Int(Mathf.FloorToInt((p.x - raidOrigin.x) / 2f) + RN / 2,
            Mathf.FloorToInt((p.z - raidOrigin.z) / 2f) + RN / 2);
        /// <summary>
        /// Coordinates outside the grid count as no floor, so callers can probe neighbours without
        /// checking bounds first.
        /// </summary>
        bool RFl(int x, int z) => x >= 0 && z >= 0 && x < RN && z < RN && rFloor[RI(x, z)];

        public float CurRaidY
        {
            get
            {
                // Heroic difficulty (instDiff 1) drops the raid 160 units lower, so the normal and
                // heroic levels get separate space.
                float hd = instDiff == 1 ? 160f : 0f;
                return (raidKind == 1 ? IceRaidY : RaidY) - hd;
            }
        }

        public int CurRaidLevel => raidKind == 1 ? IceRaidLevel : 20;

        public string RaidName => raidKind == 1 ? "Tumba de Gelo" : "Catacumbas de Morthak";

        void BuildRaidEntranceUse()
        {
            if (gen == null || !gen.hasRaid) return;
            // RAID gate lights and crown
            BuildRaidPortalFx(gen.raidEntrance);
            BuildRaidCrown(gen.raidEntrance, VoxelFactory.Hex("7affc8"), 13.5f);
            interactables.Add(new Interactable {
                pos = gen.raidEntrance + new Vector3(0, 0.9f, -0.6f), radius = 4.2f, prompt = "Entrar: Catacumbas de Morthak (RAID Nv 20 · para grupos)",
                available = () => !inDungeon,
                use = () => {
                    // Characters below level 20 go through EnterRaid anyway, which shows the level
                    // banner and stops.
                    if (Save.level < 20) { EnterRaid(0, 0); return; }
                    // The chosen difficulty starts a rift transition. Its callback checks
                    // inDungeon again before entering.
                    AskInstDiff(RaidKey(0), "Catacumbas de Morthak", 20, true, d => StartRift(() => { if (!inDungeon) EnterRaid(0, d); }, 2));
                }});
        }

        // RAID gate glow: halo sprites plus the portal effect above the entrance.
        void BuildRaidPortalFx(Vector3 p)
        {
            Transform fx = new GameObject("RaidPortalFx").transform;
            fx.SetParent(root, false);
            fx.position = p + new Vector3(0f, 5.4f, -0.05f);
            Color tint = VoxelFactory.Hex("7affc8"); // Morthak green-jade raid tint
            Material pmat = PoolMat();
            if (pmat != null)
            {
                // Two stacked halos: a wide faint one (9.5 scale, alpha 0.55) and a smaller
                // brighter one (5, 0.75).
                foreach (var h in new[] { (9.5f, 0.55f), (5f, 0.75f) })
                {
                    float span = h.Item1, am = h.Item2;
                    GameObject go = new GameObject("PortalGlow");
                    go.transform.SetParent(fx, false);
                    SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                    sr.sprite = HaloSprite();
                    sr.sharedMaterial = poolMat;
                    sr.color = new Color(tint.r, tint.g, tint.b, am);
                    go.transform.localScale = Vector3.one * span;
                }
            }
            fx.gameObject.AddComponent<RaidPortalFx>().Build(tint);
            BuildRaidPortalDread(p);
        }

        /// <summary>
        /// A negative diff means no difficulty was chosen yet. The method asks for one and
        /// re-enters itself from the callback, checking inDungeon again first.
        /// </summary>
        void EnterRaid(int kind = 0, int diff = -1)
        {
            if (inDungeon || player == null) return;
            int need = kind == 1 ? IceRaidLevel : 20;
            if (Save.level < need)
            {
                Fx.Banner("NÍVEL " + need + " NECESSÁRIO", (kind == 1 ? "a Tumba de Gelo exige nível " : "as Catacumbas de Morthak exigem nível ") + need, new Color(1f, 0.35f, 0.35f), 2.4f);
                Sfx.Play(Snd.Beep, 0.6f, 0.7f, 0.06f); return;
            }
            if (diff < 0)
            {
                AskInstDiff(RaidKey(kind), kind == 1 ? "Tumba de Gelo" : "Catacumbas de Morthak", need, true, d => { if (!inDungeon) EnterRaid(kind, d); });
                return;
            }
            // instDiff must be resolved here, because CurRaidY, and through it the raid floor and
            // GameBounds, depend on it.
            instDiff = ResolveInstDiff(RaidKey(kind), diff);
            StopEmote();
            StandUp(false);
            WorldNet net = WorldNet.I;
            bool online = WorldNet.Online && net != null;
            // raid owner = the party leader when grouped, otherwise my own id (0 offline)
            raidOwner = online ? (InParty && partyLeader != 0 ? partyLeader : net.MyId) : 0;
            raidKind = kind;
            // Leaving the raid returns the player a few units in front of its entrance.
            dungeonExitReturn = kind == 1 ? gen.iceRaidEntrance + new Vector3(0f, 0.6f, -7f) : gen.raidEntrance + new Vector3(0f, 0.6f, -6f);
            dungeonZone = kind == 1 ? Zone.Ice : Zone.Ruins;   // Ice atmosphere for the frozen raid
            dungeonIndex = -1; dungeonDepth = 0;
            // clear the overworld's monsters and mob puppets before the raid level is built
            DespawnAllMonsters();
            ClearMobPuppets();
            inDungeon = true;
            inRaid = true;
            dungeonFloorY = CurRaidY;
            GenerateRaid();
            // The lower bound follows the deep raid floor, and the world half-extent grows to at
            // least 9000 so the far-apart raid regions stay inside bounds.
            GameBounds.MinY = CurRaidY - 10f;  // floor sits hundreds of units below y=0 now
            GameBounds.Half = Mathf.Max(GameBounds.Half, 9000f); // keep inside domain bounds
            Color ent = kind == 1 ? VoxelFactory.Hex("8ae8ff") : VoxelFactory.Hex("7affc8");
            WarpOut(player.transform.position, ent);
            player.Teleport(dungeonStart);
            WarpIn(dungeonStart, ent);
            player.facing = Vector3.forward;
            CameraRig.I?.SnapTo(dungeonStart + Vector3.up, CameraRig.I.followDist);
            Fx.Flash(Color.black, 0.9f);
            Sfx.Play(Snd.Portal, 0.9f, 0.9f, 0.03f);
            // Setting an out-of-range zone before RefreshMusic makes the music switch to the cave
            // mood.
            curZone = (Zone)255; RefreshMusic();   // cave mood over the safe-zone theme
            // Solo or offline runs get a difficulty warning. Grouped runs instead say whether this
            // client or the party leader conducts the raid.
            string who = !online || !InParty ? "raid · nível " + need + (kind == 1 ? " · o Rei do Inverno é quase impossível sozinho" : " · o Necromante é quase impossível sozinho") :
                RaidOwnerIsMe ? "raid · você conduz o grupo" : "raid · o líder do grupo conduz a raid";
            who = (InstHeroic ? "HEROICO  •  " : "NORMAL  •  ") + who;
            if (kind == 1) Fx.Banner("TUMBA DE GELO", who, VoxelFactory.Hex("8ae8ff"), 3.4f);
            else Fx.Banner("CATACUMBAS DE MORTHAK", who, VoxelFactory.Hex("b46bff"), 3.4f);
        }

        // every leader gets their own far-apart crypt region
        Vector3 RaidOriginOf(uint owner)
        {
            // ice raids are shifted half a cell on X so they never share an origin with Morthak
            float s = instDiff == 1 ? 2600f : 1800f;
            // The owner picks one cell of a 5x5 grid of regions. The unsigned difference wraps,
            // and the int cast turns it back into -2..2. Owner 7 gives x (7%5)-2=0 and z
            // (7/5%5)-2=-1, so the normal Morthak origin is (0, y, -1800).
            return new Vector3((int)(owner % 5u - 2u) * s + (raidKind == 1 ? s * 0.5f : 0f), CurRaidY, (int)(owner / 5u % 5u - 2u) * s);
        }

        // true offline, or when this client owns the current raid
        bool RaidOwnerIsMe => !WorldNet.Online || WorldNet.I == null || raidOwner == WorldNet.I.MyId;
        /// <summary>
        /// The Frost King id counts only when it is positive.
        /// </summary>
        public static bool IsRaidFinalBoss(int id) => id == MonsterDefs.NecroId || (MonsterDefs.FrostKingId > 0 && id == MonsterDefs.FrostKingId);
    }
}
