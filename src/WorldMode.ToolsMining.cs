/*
 * Runs the player's work tools, mining XP, territory shrines and banner placement inside
 * WorldMode. Tool tiers run from 0 to 6, and the forge helpers price the next tier (owned + 1).
 * CanForgeTool checks the Save stock, and ForgeTool spends it, raises both the owned and the
 * equipped tier, and saves. Territory shrines are rebuilt from WorldTerritories into terrShrinePos
 * and interactables; only territories held by the player's guild allow use or map travel. Banner
 * placement runs per frame: StartBannerPlacement sets bannerPlacing, UpdateBannerPlacement moves
 * and checks a ghost object each frame, and a left click passes the point to the territory channel
 * or to guild banner planting.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ── Ferramentas de trabalho (picareta e machado) ───────────────────────────────────────────
        public static string ToolName(bool axe, int t) { return (axe ? "Machado de " : "Picareta de ") + ToolMetal[Mathf.Clamp(t, 0, 6)]; }
        /// <summary>
        /// The tier is clamped to 0..6. Tier 0 gets a fixed hex gray, and every other tier takes
        /// the Materials.Colors entry of the ore that ToolOreOf assigns to it.
        /// </summary>
        public static Color ToolColor(int t) { t = Mathf.Clamp(t, 0, 6); return t == 0 ? VoxelFactory.Hex("8a8478") : Materials.Colors[ToolOreOf[t]]; }
        /// <summary>
        /// Returns 0 for every material, which fits the dialog text saying any tool gathers any
        /// ore.
        /// </summary>
        public static int MineReq(int mat) => 0;
        /// <summary>
        /// Maps a few material ids to tiers 1 through 5, with two ids sharing tier 4 and two
        /// sharing tier 5; any other id gives 0.
        /// </summary>
        public static int OldMineReq(int mat)
        {
            switch (mat)
            {
                case 13: return 1;
                case 14: return 2;
                case 15: return 3;
                case 16: case 20: return 4;
                case 17: case 18: return 5;
                default: return 0;
            }
        }
        /// <summary>
        /// Returns 0 for every material, which fits the dialog text saying any tool gathers any
        /// wood.
        /// </summary>
        public static int ChopReq(int mat) => 0;
        /// <summary>
        /// Maps a few material ids to tiers 1, 2 and 4, and no id maps to tier 3; any other id
        /// gives 0.
        /// </summary>
        public static int OldChopReq(int mat)
        {
            switch (mat)
            {
                case 23: return 1;
                case 24: return 2;
                case 25: case 27: return 4;
                default: return 0;
            }
        }
        /// <summary>
        /// Ore cost grows by 3 per tier, from a base of 4 for the axe and 6 for the pickaxe.
        /// Example: a tier 3 pickaxe needs 6 + 9 = 15 ore, and a tier 3 axe needs 13.
        /// </summary>
        static int ToolOreQty(bool axe, int t) => axe ? 4 + 3 * t : 6 + 3 * t;
        /// <summary>
        /// Wood material comes from tier bands. For the axe, tiers 0-1 use PObsidian, 2-3 use
        /// PPolished, 4-5 use id 24 and 6 uses id 25. For the pickaxe, tiers 0-2 use PObsidian, 3-4
        /// use PPolished and 5-6 use id 24.
        /// </summary>
        static int ToolWood(bool axe, int t) => axe ? (t <= 1 ? PObsidian : t <= 3 ? PPolished : t <= 5 ? 24 : 25) : (t <= 2 ? PObsidian : t <= 4 ? PPolished : 24);
        /// <summary>
        /// The pickaxe uses integer division, so tiers 2 and 3 both need 3 wood and tier 4 needs 4;
        /// the axe needs 3 + tier.
        /// </summary>
        static int ToolWoodQty(bool axe, int t) => axe ? 3 + t : 2 + t / 2;
        /// <summary>
        /// Gold is linear in tier. Example: tier 5 costs 550 for an axe and 600 for a pickaxe.
        /// </summary>
        static int ToolGold(bool axe, int t) => (axe ? 110 : 120) * t;
        /// <summary>
        /// Builds the tools dialog with one bonus line per tool: speed is tier × 20 percent and
        /// pickaxe ore is tier × 35 percent, so tier 3 shows +60% and +105%. Every button handler
        /// ends by calling this method again, which rebuilds the text from the updated Save.
        /// </summary>
        void OpenToolsDialog()
        {
            var d = new Dialog { title = "Ferramentas", color = VoxelFactory.Hex("ff9a3c") };
            var txt = "Picareta: <b>" + ToolName(false, Save.pickaxe) + "</b>  (+" + Mathf.RoundToInt(Save.pickaxe * 20) + "% velocidade, +" + Mathf.RoundToInt(Save.pickaxe * 35) + "% minério)" +
                      "\nMachado: <b>" + ToolName(true, Save.axe) + "</b>  (+" + Mathf.RoundToInt(Save.axe * 20) + "% velocidade de corte)" +
                      "\n<color=#c8d0e0>Qualquer ferramenta coleta qualquer minério ou madeira; as melhores coletam mais rápido e rendem mais.</color>";
            // Both forge sections append to txt by ref, and the finished text is assigned to the
            // dialog only at the end. The pickaxe section therefore comes before the axe section.
            AddToolForge(d, false, ref txt);
            AddToolForge(d, true, ref txt);
            // tt copies the loop variable so each lambda keeps its own tier. Equip buttons cover
            // tiers 0 through the owned tier, leaving out the one already equipped.
            for (int t = 0; t <= Save.pickaxeOwned; t++) { int tt = t; if (t != Save.pickaxe) d.Add("Equipar " + ToolName(false, t), () => { Save.pickaxe = tt; WorldSave.Save(); OpenToolsDialog(); }); }
            for (int t = 0; t <= Save.axeOwned; t++) { int tt = t; if (t != Save.axe) d.Add("Equipar " + ToolName(true, t), () => { Save.axe = tt; WorldSave.Save(); OpenToolsDialog(); }); }
            d.text = txt + "\n<color=#c8d0e0>Também dá para forjar na bigorna, na aba Ferramentas.</color>";
            d.Add("Voltar", () => OpenSmithDialog());
            dialog = d;
        }
        /// <summary>
        /// Adds the next-tier forge info for one tool. Each cost is printed with the current stock
        /// in parentheses. The button is added even when materials are short, and only its label
        /// changes; ForgeTool checks again before spending anything.
        /// </summary>
        void AddToolForge(Dialog d, bool axe, ref string txt)
        {
            int next = (axe ? Save.axeOwned : Save.pickaxeOwned) + 1;
            // The top tier is 6, so when 6 is owned, next is 7. The method then prints the maximum
            // message and adds no button.
            if (next >= 7) { txt += "\n" + (axe ? "Você já tem o melhor machado de Draziland!" : "Você já tem a melhor picareta de Draziland!"); return; }
            int ore = ToolOreOf[next], oq = ToolOreQty(axe, next), wood = ToolWood(axe, next), wq = ToolWoodQty(axe, next), g = ToolGold(axe, next);
            txt += "\nPróxima: " + ToolName(axe, next) + "  -  " + oq + "x " + Materials.Names[ore] + " (" + Save.mats[ore] + "), " + wq + "x " + Materials.Names[wood] + " (" + Save.mats[wood] + ") e " + g + " Ygras";
            bool ok = CanForgeTool(axe);
            d.Add(ok ? "Forjar " + ToolName(axe, next) : "Faltam materiais: " + ToolName(axe, next), () => { ForgeTool(axe); OpenToolsDialog(); });
        }
        /// <summary>
        /// Uses the same next-tier rule as AddToolForge. It needs all three of ore, wood and gold
        /// to meet the costs, and returns false past the top tier.
        /// </summary>
        bool CanForgeTool(bool axe)
        {
            int next = (axe ? Save.axeOwned : Save.pickaxeOwned) + 1;
            if (next >= 7) return false;
            return Save.mats[ToolOreOf[next]] >= ToolOreQty(axe, next) && Save.mats[ToolWood(axe, next)] >= ToolWoodQty(axe, next) && Save.gold >= ToolGold(axe, next);
        }
        /// <summary>
        /// Checks again with CanForgeTool, then subtracts the three costs and sets both the owned
        /// and the equipped tier to the new one. It grants smith XP of 15 + 10 × tier (tier 4 gives
        /// 55), saves, and shows a banner and a sound.
        /// </summary>
        bool ForgeTool(bool axe)
        {
            if (!CanForgeTool(axe)) return false;
            int next = (axe ? Save.axeOwned : Save.pickaxeOwned) + 1;
            Save.mats[ToolOreOf[next]] -= ToolOreQty(axe, next);
            Save.mats[ToolWood(axe, next)] -= ToolWoodQty(axe, next);
            Save.gold -= ToolGold(axe, next);
            if (axe) { Save.axeOwned = next; Save.axe = next; } else { Save.pickaxeOwned = next; Save.pickaxe = next; }
            GainSmithXp(15 + 10 * next);
            WorldSave.Save();
            Fx.Banner(ToolName(axe, next).ToUpperInvariant(), axe ? "corta mais rápido" : "minera mais rápido e rende mais minério", ToolColor(next), 2.4f);
            Sfx.Play(Snd.Rune, 0.8f, 1f, 0.06f); cjCheckT = 0;
            return true;
        }
        /// <summary>
        /// Draws the icon lazily, once per tool and tier, and caches it in axeIcons or pickIcons.
        /// The cache arrays need at least 7 slots because t is clamped to 6. The pattern is colored
        /// with the metal color, a fixed handle color, a highlight taken 75% toward white, and a
        /// dark outline color.
        /// </summary>
        public static Texture2D ToolIcon(bool axe, int t)
        {
            t = Mathf.Clamp(t, 0, 6);
            var arr = axe ? axeIcons : pickIcons;
            if (arr[t] != null) return arr[t];
            Color m = ToolColor(t);
            arr[t] = ItemIcons.DrawPattern(axe ? AxePat : PickPat, m, VoxelFactory.Hex("a07040"), Color.Lerp(m, Color.white, 0.75f), VoxelFactory.Hex("6a4428"));
            return arr[t];
        }
        /// <summary>
        /// Draws two HUD slots 132 px apart, pickaxe first and axe second, each with its icon, name
        /// and a gather bonus of tier × 20 percent (tier 2 shows +40%). The glider slot goes after
        /// them at x + 264.
        /// </summary>
        void DrawToolSlots(float x, float y)
        {
            for (int i = 0; i < 2; i++)
            {
                bool axe = i == 1;
                int t = axe ? Save.axe : Save.pickaxe;
                var deep = ToolColor(t);
                var r = new Rect(x + i * 132, y, 30, 30);
                Gui.RoundRect(r, new Color(0.08f, 0.09f, 0.13f, 0.92f), 7);
                Gui.RoundFrame(r, new Color(deep.r, deep.g, deep.b, 0.75f), 1.5f, 7);
                var ic = ToolIcon(axe, t);
                if (ic != null) GUI.DrawTexture(new Rect(r.x + 3, r.y + 3, 24, 24), ic, ScaleMode.ScaleToFit);
                Gui.TextFit(new Rect(r.xMax + 6, r.y - 1, 92, 18), ToolName(axe, t), 13, Color.white, TextAnchor.UpperLeft, 1);
                Gui.TextFit(new Rect(r.xMax + 6, r.y + 15, 92, 16), "+" + Mathf.RoundToInt(t * 20) + "% coleta", 11, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            }
            DrawGliderSlot(new Rect(x + 264, y, 30, 30));
        }

        // ── Mineração (ofício) ─────────────────────────────────────────────────────────────────
        public static int MineXpNeed(int lv) => 40 + 30 * Mathf.Max(1, lv);
        /// <summary>
        /// Clamps the level to 1..50 before use, so an out-of-range saved level is corrected, and
        /// ignores XP once level 50 is reached. MineXpNeed gives 40 + 30 × level, so level 1 needs
        /// 70 and level 2 needs 100.
        /// </summary>
        void GainMineXp(int xp)
        {
            Save.mineLevel = Mathf.Clamp(Save.mineLevel, 1, 50);
            if (Save.mineLevel >= 50) return;
            Save.mineXp += xp;
            if (player != null) Fx.Text("+" + xp + " mineração", player.transform.position + Vector3.up * 2.7f,
                VoxelFactory.Hex("c8b8a8"), 0.75f, 1.2f);
            // Leftover XP carries over, so one gain can raise several levels. Example: level 1
            // with 0 XP gaining 180 goes 180 − 70 = 110 at level 2, then 110 − 100 = 10 at level
            // 3, with a toast per level.
            while (Save.mineLevel < 50 && Save.mineXp >= MineXpNeed(Save.mineLevel))
            {
                Save.mineXp -= MineXpNeed(Save.mineLevel);
                Save.mineLevel++;
                CraftToast("Mineração", Save.mineLevel);
            }
            // At the cap, stored XP is zeroed so no partial progress is shown past level 50.
            if (Save.mineLevel >= 50) Save.mineXp = 0;
        }
        void CraftToast(string craft, int lv)
        {
            // Keeps at most 4 toasts. When the list is full it drops index 1 rather than index 0,
            // so the first entry stays.
            if (craftToasts.Count >= 4) craftToasts.RemoveAt(craftToasts.Count > 1 ? 1 : 0);
            craftToasts.Add(new CraftToastItem() { name = craft, level = lv, t0 = -1 });
        }

        /// <summary>
        /// Destroys the previous shrine objects and clears terrShrinePos before rebuilding. If
        /// there is no generator, the realm is not 0, or there are no territories, terrShrinePos
        /// stays null. The other shrine methods check this through TerrShrineReady.
        /// </summary>
        void BuildTerritoryShrines()
        {
            foreach (var g in terrShrineGos) if (g != null) Destroy(g);
            terrShrineGos.Clear(); terrShrinePos = null;
            if (gen == null || gen.realm != 0 || WorldTerritories.Count == 0) return;
            terrShrinePos = new Vector3[WorldTerritories.Count];
            for (int i = 0; i < WorldTerritories.Count; i++)
            {
                var t = WorldTerritories.Get(i);
                if (t == null) continue;
                var pos = FindTerrShrineSpot(t.corePos);
                terrShrinePos[i] = pos;
                var go = new GameObject("SantuarioTerritorio_" + i); go.transform.SetParent(root, false); go.transform.position = pos;
                var gold = C("1c2233"); var blue = C("4f5a74"); var stone = C("3c4050"); var sun = C("e8c25a"); var runeC = C("8ad8ff");
                VoxelFactory.Cube(go.transform, new Vector3(0, -0.2f, 0), new Vector3(5.2f, 0.5f, 5.2f), stone, false, false, true, "v");
                VoxelFactory.Cube(go.transform, new Vector3(0,0.15f,0), new Vector3(4.2f,0.3f,4.2f), gold, false, false, true, "v");
                VoxelFactory.Cube(go.transform, new Vector3(0,0.38f,0), new Vector3(3.2f,0.18f,3.2f), blue, false, false, true, "v");
                // Places four pillars at the corners: k % 2 picks the x sign and k < 2 picks the z
                // sign, giving (−,−), (+,−), (−,+), (+,+) at ±1.35.
                for (int k = 0; k < 4; k++) { float sx = k % 2 == 0 ? -1.35f : 1.35f, sz = k < 2 ? -1.35f : 1.35f;
                    VoxelFactory.Cube(go.transform, new Vector3(sx,2.6f,sz), new Vector3(0.4f,4.3f,0.4f), blue, false, false, true, "v");
                    VoxelFactory.Cube(go.transform, new Vector3(sx,1.4f,sz), new Vector3(0.44f,0.12f,0.44f), runeC, true, false, false, "v");
                    VoxelFactory.Cube(go.transform, new Vector3(sx,0.55f,sz), new Vector3(0.6f,0.3f,0.6f), stone, false, false, true, "v"); }
                VoxelFactory.Cube(go.transform, new Vector3(0,4.85f,0), new Vector3(3.6f,0.35f,3.6f), gold, false, false, true, "v");
                VoxelFactory.Cube(go.transform, new Vector3(0,5.2f,0), new Vector3(2.4f,0.35f,2.4f), blue, false, false, true, "v");
                VoxelFactory.Cube(go.transform, new Vector3(0,5.55f,0), new Vector3(1.2f,0.3f,1.2f), sun, false, false, true, "v");
                // Twelve rune tiles are spaced 30 degrees apart on a circle of radius 2.9 around
                // the base.
                for (int k = 0; k < 12; k++) { float a = k / 12f * Mathf.PI * 2; VoxelFactory.Cube(go.transform, new Vector3(Mathf.Cos(a)*2.9f,0.06f,Mathf.Sin(a)*2.9f), new Vector3(0.3f,0.04f,0.3f), runeC, true, false, false, "v"); }
                Renderer bellR;
                ShrineBell.Build(go.transform, pos + new Vector3(0, 4.7f, 0), true, out bellR);
                ShrineBeam.Create(go.transform, pos + new Vector3(0, 6.0f, 0), true, 120f, runeC, 0.8f);
                // id copies i so the interactable's use lambda keeps this shrine's index instead
                // of the loop's last value.
                terrShrineGos.Add(go); int id = i;
                interactables.Add(new Interactable { pos = pos, radius = 3.6f, prompt = "Santuário de " + t.name, use = () => UseTerritoryShrine(id) });
            }
        }
        /// <summary>
        /// True only when the territory exists, the player's guild name is non-empty, the territory
        /// is Dominado, and its owner's guildName equals that name.
        /// </summary>
        bool MyTerritory(int id)
        {
            var t = WorldTerritories.Get(id); string g = MyGuildName;
            return t != null && !string.IsNullOrEmpty(g) && t.state == TerritoryState.Dominado && t.owner != null && t.owner.guildName == g;
        }
        /// <summary>
        /// Players not in the owning guild get a toast. It names the owning guild when there is
        /// one, or otherwise says the territory has no owner. Owners instead open the shrine travel
        /// map centered on this shrine, with −1 as the first argument.
        /// </summary>
        void UseTerritoryShrine(int id)
        {
            var t = WorldTerritories.Get(id); if (t == null) return;
            if (!MyTerritory(id))
            {
                Toast("Santuário de " + t.name, t.state == TerritoryState.Dominado && t.owner != null ? "só a guilda " + t.owner.guildName + " usa este santuário" : "território sem dono: conquiste-o para usar o santuário", new Color(0.55f, 0.85f, 1f));
                Sfx.Play(Snd.Beep, 0.5f, 0.8f); return;
            }
            Sfx.Play(Snd.Rune, 0.6f, 1.1f);
            OpenShrineTravelMap(-1, terrShrinePos[id]);
        }
        /// <summary>
        /// Draws the territory cores first, then a pulsing ring for each shrine the guild owns. A
        /// shrine counts as hovered when the mouse is within 20 px (squared distance 400), no
        /// shrineAsk is pending and the map is not being dragged. The ring radius is 16, or 22 when
        /// hovered, plus up to 3 from a pulse whose phase is offset per shrine. idx is offset by
        /// TerrShrineBase for ShrineName and the click state.
        /// </summary>
        void DrawTerritoryShrinesOnMap(Rect r, System.Func<Vector3, Vector2> toScreen, Vector2 mouse, Event ev, System.Action<Vector3, float, string, string, Color> tip)
        {
            if (!TerrShrineReady) return;
            DrawTerritoryCoresOnMap(r, toScreen, tip);
            var core = new Color(1f, 0.82f, 0.4f);
            for (int i = 0; i < terrShrinePos.Length; i++)
            {
                if (!MyTerritory(i)) continue;
                var s = toScreen(terrShrinePos[i]);
                if (!r.Contains(s)) continue;
                int idx = TerrShrineBase + i;
                bool hot = shrineAsk < 0 && (mouse - s).sqrMagnitude < 400f && !mapDragging;
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f + i);
                float ring = (hot ? 22f : 16f) + pulse * 3f;
                Gui.RadialGlow(new Rect(s.x - ring * 1.9f, s.y - ring * 1.9f, ring * 3.8f, ring * 3.8f), new Color(core.r, core.g, core.b, hot ? 0.45f : 0.28f));
                Gui.RoundRect(new Rect(s.x - ring, s.y - ring, ring * 2, ring * 2), new Color(core.r, core.g, core.b, hot ? 0.38f : 0.2f), ring);
                Gui.RoundFrame(new Rect(s.x - ring, s.y - ring, ring * 2, ring * 2), core, 2.2f, ring);
                MapIcons.ShrineBadge(s, true, 18f);
                if (hot) Gui.Text(new Rect(s.x - 180, s.y - ring - 26, 360, 24), ShrineName(idx) + "  •  clique 2x para viajar", 15, core, TextAnchor.MiddleCenter, 2);
                if (hot && ev.type == EventType.MouseDown && ev.button == 0 && !mapDragMoved)
                {
                    // dois cliques rápidos no altar: o 1º marca, o 2º abre
                    if (shrineClickIdx == idx && Time.unscaledTime - shrineClickT < 0.45f) { shrineClickIdx = -1; shrineAsk = idx; Sfx.Play(Snd.Click, 0.6f, 1.15f); }
                    else { shrineClickIdx = idx; shrineClickT = Time.unscaledTime; }
                    // Consuming the event stops the same click from also reaching the map's own
                    // mouse handling. The first click records idx and time; a second click on the
                    // same shrine within 0.45 s sets shrineAsk.
                    ev.Use();
                }
                if (tip != null) tip(terrShrinePos[i], 14f, ShrineName(idx), "Território da sua guilda: clique 2x para se teleportar (de qualquer lugar).", core);
            }
        }
        /// <summary>
        /// Draws a crown badge for every core on screen, smaller (15 vs 19) for Dominado
        /// territories. For the guild's own territories it also draws the contract board and
        /// architect badges, shifted 14 px up and down, with their tooltips.
        /// </summary>
        void DrawTerritoryCoresOnMap(Rect r, System.Func<Vector3, Vector2> toScreen, System.Action<Vector3, float, string, string, Color> tip)
        {
            if (!WorldTerritories.CoresReady) return;
            var arch = new Color(1f, 0.85f, 0.4f); var board = new Color(0.65f, 0.85f, 1f);
            for (int i = 0; i < WorldTerritories.Count; i++)
            {
                var t = WorldTerritories.Get(i); var s = toScreen(t.corePos);
                if (!r.Contains(s)) continue;
                AltarColors(t, out var gold, out _);
                MapIcons.LandmarkBadge(s, gold, t.state == TerritoryState.Dominado ? 15f : 19f, "crown");
                if (tip != null) tip(t.corePos, 12f, "Núcleo do Império  •  " + t.name, t.status, gold);
                if (!MyTerritory(i)) continue;
                var board3 = TerrBoardSpot(i); var arch3 = TerrArchSpot(i);
                var b2 = toScreen(board3);
                if (r.Contains(b2)) MapIcons.LandmarkBadge(b2 + new Vector2(0, -14), arch, 17f, "quest");
                var a2 = toScreen(arch3);
                if (r.Contains(a2)) MapIcons.LandmarkBadge(a2 + new Vector2(0, 14), board, 16f, "hammer");
                if (tip != null) tip(board3, 10f, "Quadro de Contratos", "contrate guardas, trabalhadores, comerciante, construtores e a cidade do império", arch);
                if (tip != null) tip(arch3, 10f, "Teodoro Altamuro  •  Arquiteto Imperial", "Projetos do Império: cidadela, muralhas, catedral, colosso, arena, porto...", board);
            }
        }
        /// <summary>
        /// Leaves without acting unless shrines are built, the id is in range and the territory
        /// belongs to the guild. It then ends wings, sword, mount and sky states before TravelTo,
        /// and lands 4 units toward −z from the shrine.
        /// </summary>
        void TravelToTerritoryShrine(int id)
        {
            if (!TerrShrineReady || id < 0 || id >= terrShrinePos.Length || !MyTerritory(id)) return;
            if (wingsOn) DismissWings(false);
            if (mySword != null) DismissSword(false);
            if (player != null && player.mounted) Dismount();
            if (inSky) GoSky(false);
            TravelTo(terrShrinePos[id] + new Vector3(0, 0, -4f));
        }

        // ── Estandarte colocável: clique para projetar antes de fincar ──
        void StartBannerPlacement(int mode)
        {
            // A ghost state of −1 matches neither 0 nor 1, so the first update always builds a
            // fresh ghost.
            bannerPlacing = true; bannerPlaceMode = mode; bannerGhostState = -1;
            guildTreeOpen = false;
            Sfx.Play(Snd.Click, 0.6f, 1.1f);
            Toast("Fincar estandarte", "clique onde quer fincar  •  botão direito ou Esc cancela",
                myGuild != null ? RGB(myGuild.colA) : Gui.Accent);
        }
        void CancelBannerPlacement()
        {
            bannerPlacing = false;
            if (bannerGhost != null) Destroy(bannerGhost);
            bannerGhost = null;
        }
        /// <summary>
        /// Steps along the camera ray from 0.5 to 120 units in 0.35-unit steps, comparing each
        /// point with gen.Ground. The first point at or below ground + 0.05 is taken, snapped to
        /// the ground height. With a locked cursor the ray goes through the screen center instead
        /// of the mouse.
        /// </summary>
        bool MouseGround(out Vector3 hit)
        {
            hit = default;
            var c = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            if (c == null || gen == null) return false;
            var ray = c.ScreenPointToRay(Cursor.lockState == CursorLockMode.Locked ? (Vector3)new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : (Vector3)InputUtil.MousePos());
            for (float dt = 0.5f; dt < 120f; dt += 0.35f)
            {
                var p = ray.GetPoint(dt);
                float gy = gen.Ground(p.x, p.z);
                if (p.y <= gy + 0.05f) { hit = new Vector3(p.x, gy, p.z); return true; }
            }
            return false;
        }
        /// <summary>
        /// Cancels placement if the player is missing, dead or alive-flag false, in a dungeon, or
        /// any dialog, panel or map is open. It falls back to 3 units ahead of the player when the
        /// mouse ray misses the ground.
        /// </summary>
        void UpdateBannerPlacement()
        {
            if (!bannerPlacing) return;
            if (player == null || dead || !player.IsAlive || inDungeon || dialog != null || BigPanel || showMap)
            { CancelBannerPlacement(); return; }
            if (InputUtil.MouseDown(1) || InputUtil.KeyDown(AVKey.Escape)) { CancelBannerPlacement(); Sfx.Play(Snd.Beep, 0.4f, 0.8f); return; }
            var pos = player.transform.position;
            if (!MouseGround(out var hit)) hit = pos + player.facing * 3f;
            var dir = Combat.Flat(hit - pos);
            // Limits the horizontal reach to 9 units. Example: a point 15 units away becomes a
            // point 9 units away in the same direction.
            if (dir.magnitude > 9f) dir = dir.normalized * 9f;
            var target = pos + dir; target.y = gen.Ground(target.x, target.z);
            bannerGhostPos = target;
            bannerGhostWhy = null;
            // Checks run in order, walkable tile, height difference over 4, then for mode 0
            // staying in the current territory, so only the first failing reason is shown.
            if (!gen.Walkable(Mathf.FloorToInt(target.x), Mathf.FloorToInt(target.z))) bannerGhostWhy = "chão inválido";
            else if (Mathf.Abs(target.y - pos.y) > 4f) bannerGhostWhy = "alto ou baixo demais";
            else if (bannerPlaceMode == 0 && WorldTerritories.TerritoryAt(target.x, target.z) != terrHere) bannerGhostWhy = "fora do território";
            bannerGhostOk = bannerGhostWhy == null;
            int ghostState = bannerGhostOk ? 1 : 0;
            // The ghost is rebuilt only when validity flips; otherwise it is just moved.
            if (bannerGhost == null || ghostState != bannerGhostState) BuildBannerGhost(ghostState);
            bannerGhost.transform.position = target;
            if (InputUtil.MouseDown(0))
            {
                if (!bannerGhostOk) { Sfx.Play(Snd.Beep, 0.5f, 0.7f); Toast("Aqui não", bannerGhostWhy, new Color(1f, 0.55f, 0.5f)); return; }
                var p = target;
                int mode = bannerPlaceMode;
                // The target and mode are held in locals, then placement state and the ghost are
                // cleared before the banner action runs.
                CancelBannerPlacement();
                // The player turns toward the point unless it is within 0.1 units (squared 0.01),
                // which avoids normalizing a near-zero vector.
                player.facing = Combat.Flat(p - pos).sqrMagnitude > 0.01f ? Combat.Flat(p - pos).normalized : player.facing;
                if (mode == 0) StartTerritoryChannel(p);
                else PlantGuildBannerAt(p);
            }
        }
        /// <summary>
        /// Builds the ghost banner green when valid and red when not, with the cloth blended 45%
        /// from the guild color toward that accent. Twenty ground segments on a radius of 1.6 are
        /// each turned along the circle. Four white cubes on the Spin pivot turn at 90 degrees per
        /// second through Spinner.
        /// </summary>
        void BuildBannerGhost(int state)
        {
            if (bannerGhost != null) Destroy(bannerGhost);
            bannerGhostState = state;
            bannerGhost = new GameObject("ProjetoEstandarte"); bannerGhost.transform.SetParent(root, false);
            var t = bannerGhost.transform;
            var accent = state == 1 ? new Color(0.45f, 1f, 0.6f) : new Color(1f, 0.38f, 0.32f);
            var cloth = Color.Lerp(myGuild != null ? RGB(myGuild.colA) : accent, accent, 0.45f);
            VoxelFactory.Cube(t, new Vector3(0, 2.2f, 0), new Vector3(0.14f, 4.4f, 0.14f), accent, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0, 4.25f, 0), new Vector3(1.5f, 0.1f, 0.1f), accent, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0, 3.35f, 0.04f), new Vector3(1.35f, 1.7f, 0.04f), cloth, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0, 2.4f, 0.04f), new Vector3(0.9f, 0.3f, 0.04f), cloth, true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0, 4.55f, 0), new Vector3(0.24f, 0.4f, 0.24f), Color.white, true, false, false, "v");
            for (int k = 0; k < 20; k++) { float a = k / 20f * Mathf.PI * 2; VoxelFactory.Cube(t, new Vector3(Mathf.Cos(a) * 1.6f, 0.06f, Mathf.Sin(a) * 1.6f), new Vector3(0.3f, 0.04f, 0.12f), accent, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, -a * Mathf.Rad2Deg + 90, 0); }
            var spin = VoxelFactory.Pivot(t, new Vector3(0, 0.1f, 0), "Spin");
            for (int k = 0; k < 4; k++) { float a = k * Mathf.PI * 0.5f; VoxelFactory.Cube(spin, new Vector3(Mathf.Cos(a) * 1.15f, 0, Mathf.Sin(a) * 1.15f), Vector3.one * 0.14f, Color.white, true, false, false, "v"); }
            spin.gameObject.AddComponent<SelvaNex.Spinner>().speed = new Vector3(0, 90f, 0);
        }
        void DrawBannerPlacementHud()
        {
            // DrawImpPlacementHud runs even when no banner is being placed. The banner box is 520
            // px wide, centered, and 210 px above the bottom, tinted by the current validity.
            DrawImpPlacementHud();
            if (!bannerPlacing) return;
            var box = new Rect((Gui.W - 520f) / 2f, Gui.H - 210f, 520f, 54f);
            var tint = bannerGhostOk ? new Color(0.45f, 1f, 0.6f) : new Color(1f, 0.45f, 0.4f);
            Gui.RoundRect(box, new Color(0.04f, 0.06f, 0.12f, 0.88f), 16);
            Gui.RoundFrame(box, tint, 1.6f, 16);
            Gui.TextFit(new Rect(box.x + 14, box.y + 4, box.width - 28, 24), bannerGhostOk ? "Clique para fincar o estandarte aqui" : "Não dá para fincar aqui: " + bannerGhostWhy, 17, tint, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(box.x + 14, box.y + 28, box.width - 28, 20), "até " + Mathf.RoundToInt(9f) + " m de você  •  botão direito ou Esc cancela", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }
    }
}
