using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Build-mode internals — the cluster is big enough for its own file.</summary>
    public partial class WorldMode
    {
        /// <summary>The tool in the selected slot, if it's one you own (or free creative is on); 0 otherwise.</summary>
        int HeldTool => BuildTools.SlotType(BmSlot) == 2 && BuildTools.IsTool(BuildTools.SlotId(BmSlot)) && (BmFree || Save.buildItems[BuildTools.SlotId(BmSlot)] > 0) ? BuildTools.SlotId(BmSlot) : 0;

        /// <summary>What's under the crosshair when you mine: 1 = a block of the plot, 2 = a placed object,
        /// 3 = scenery or bare ground, 4 = a resource node (objId is set for 2 and 4).</summary>
        int BmHitKind(BuildView v, RaycastHit h, out int objId)
        {
            objId = 0;
            var t = h.collider.transform;
            for (var anc = t; anc != null && anc != v.root.transform; anc = anc.parent)   // Res_#### — resource nodes
                if (anc.name.StartsWith("Res_") && int.TryParse(anc.name.Substring(4), out objId)) return 4;
            if (t.IsChildOf(v.objRoot))
            {
                while (t != null && t.parent != v.objRoot) t = t.parent;                  // → its Obj_#### root
                if (t != null && t.name.StartsWith("Obj_") && int.TryParse(t.name.Substring(4), out objId)) return 2;
                return 3;
            }
            if (v.scenery != null && t.IsChildOf(v.scenery.transform)) return 3;
            if (t.IsChildOf(v.root)) return 1;
            return 3;   // terreno vanilla — outside your plot on purpose (mine w/ pickaxe, dig w/ spade)
        }

        Vector3Int CellOf(Vector3 local) => new Vector3Int(Mathf.FloorToInt(local.x), BuildCore.YhOf(local.y), Mathf.FloorToInt(local.z));

        /// <summary>Is this local point where you're allowed to build? World view: inside the territory, within
        /// the empire's build zone around its Core but not on the Core itself, and not too high. Island: inside
        /// its round plot, between the height limits and off the reserved spots.</summary>
        bool BmInArea(BuildView v, float lx, float ly, float lz, out string why)
        {
            why = "";
            if (v.island)
            {
                // the round plot of your home island (cells up to HomeNature.RadiusOf(size));
                // the reserved spots (HomeNature.Reserved) stay out
                float r = HomeNature.RadiusOf(v.plot.size) + 1f;
                if (lx * lx + lz * lz > r * r) { why = "fora da ilha"; return false; }
                if (ly < -3f || ly > 60f) { why = "alto demais"; return false; }
                if (HomeNature.Reserved(lx, lz)) { why = "lugar reservado (portal, bancada, coleta ou bosque de recursos)"; return false; }
                return true;
            }
            var p = v.origin + new Vector3(lx, ly, lz);
            if (WorldTerritories.TerritoryAt(p.x, p.z) != v.terr) { why = "fora do território"; return false; }
            var core = WorldTerritories.CorePos(v.terr);
            float rc = Combat.Flat(p - core).magnitude;
            if (rc > 700f) { why = "fora da zona de construção do império (" + 700.ToString() + " m do Núcleo)"; return false; }
            if (rc < 11f) { why = "lugar do Núcleo do Império (reservado)"; return false; }
            if (gen != null && p.y > gen.Ground(p.x, p.z) + 40f) { why = "alto demais"; return false; }
            return true;
        }

        /// <summary>If you're standing inside blocks, twice a second it finds a free spot above your feet
        /// and moves you there.</summary>
        void BmUnstuck(Vector3 pp)
        {
            bmUnstuckT -= Time.deltaTime;
            if (bmUnstuckT > 0f || player == null || !player.IsAlive) return;
            bmUnstuckT = 0.5f;
            foreach (var v in buildViews)
            {
                if (!v.ready) continue;
                var l = pp - v.origin;
                int x = Mathf.FloorToInt(l.x), z = Mathf.FloorToInt(l.z);
                bool Solid(int k) => BuildCore.PosOk(x, k, z) && BlockDefs.BodyBlocks(ViewGet(v, x, k, z));
                int yh = BuildCore.YhOf(l.y + 0.1f);
                bool stuck = false;
                for (int k = 0; k < 4; k++) if (Solid(yh + k)) { stuck = true; break; }
                if (!stuck) continue;
                for (int k = 1; k < 120; k++)
                {
                    int yy = yh + k;
                    if (Solid(yy) || Solid(yy + 1) || Solid(yy + 2) || Solid(yy + 3)) continue;
                    var to = v.origin + new Vector3(x + 0.5f, BuildCore.YOf(yy) + 0.05f, z + 0.5f);
                    player.Teleport(to);
                    Toast("Desentalado", "você estava dentro dos blocos e subiu para um lugar livre", C(""));
                    return;
                }
            }
        }

        /// <summary>True if the box between a and b overlaps a living fighter's body — a block mustn't be
        /// placed where someone stands.</summary>
        bool BmHitsFighter(Vector3 a, Vector3 b)
        {
            var box = new Bounds((a + b) * 0.5f, b - a);
            foreach (var f in fighters)
            {
                if (f == null || !f.IsAlive) continue;
                var p = f.transform.position;
                var s = Mathf.Max(1f, f.transform.localScale.y);
                var body = new Bounds(p + Vector3.up * 1.25f * s, new Vector3(Mathf.Max(0.9f, f.bodyRadius * 2.2f), 2.7f * s, Mathf.Max(0.9f, f.bodyRadius * 2.2f)));
                if (box.Intersects(body)) return true;
            }
            return false;
        }

        /// <summary>The block cell you're pointing inside, a few centimetres in from where you're aiming.</summary>
        void BmTargetBlock(BuildView v, RaycastHit hit, out int tx, out int tyh, out int tz, out ushort tval)
        {
            var l = hit.point - v.origin;
            var cell = CellOf(l - hit.normal * 0.02f);
            tx = cell.x; tz = cell.z;
            tyh = ViewBlockAt(v, cell.x, cell.y, cell.z, out tval);
        }

        /// <summary>Where an item or block you're about to put down would land.</summary>
        void BmPlaceCell(BuildView v, RaycastHit hit, int kind, int tx, int tyh, int tz, out int px, out int pyh, out int pz)
        {
            var l = hit.point - v.origin;
            var normal = hit.normal;
            if (normal.y > 0.5f)                    // aiming at a top face: the cell right above it
            {
                px = Mathf.FloorToInt(l.x - normal.x * 0.02f);
                pz = Mathf.FloorToInt(l.z - normal.z * 0.02f);
                pyh = BuildCore.YhOf(l.y + 0.01f);
                return;
            }
            if (normal.y < -0.5f && kind == 1 && tyh >= 0)  // aiming at a block's underside → the cell below it
            {
                px = tx; pz = tz; pyh = tyh - 2;
                return;
            }
            px = Mathf.FloorToInt(l.x + normal.x * 0.5f);   // one block column over along the wall
            pz = Mathf.FloorToInt(l.z + normal.z * 0.5f);
            pyh = kind == 1 && tyh >= 0 ? tyh : BuildCore.YhOf(l.y) - 1;
        }

        // ===== enter/leave + per-frame aim & actions =====
        void UpdateBuildModeCore(Vector3 pp)
        {
            BmViewModel();
            if (!BmOn)
            {
                if (!InputLocked && InputUtil.KeyDown(AVKey.G))
                {
                    if (inHome || BuildZoneAt(pp) != null)
                    {
                        if (LotAt(pp, 1f) == null) TryEnterBuildMode(pp);
                    }
                }
                return;
            }
            var v = bmView;
            if (!buildViews.Contains(v) || player == null || !player.IsAlive ||
                (!v.island && BuildZoneAt(pp) != v) || (v.island && !inHome)) { ExitBuildMode(); return; }
            if (!CanBuildView(v, out string why)) { Toast("Construção", why, C("")); ExitBuildMode(); return; }
            // no camera/mouse look anywhere in build mode — the hover panels/buttons read the raw mouse
            KeyboardBrain.MouseBlockUntil = Time.unscaledTime + 0.15f;
            if (dialog != null || menuOpen || chatOpen) { BmIdle(); return; }
            if (bmCarry != 0 && InputUtil.KeyDown(AVKey.Escape)) { BmCancelCarry(); return; }     // cancel a carried object rather than open the pause menu
            if (InputUtil.KeyDown(AVKey.Tab))
            {
                if (bmCarry != 0) BmCancelCarry();      // don't run away holding an object
                bmInvOpen = !bmInvOpen;
                Sfx.Play(Snd.Click, 0.5f, bmInvOpen ? 1.15f : 0.95f);
            }
            if (bmInvOpen) { BmIdle(); if (InputUtil.KeyDown(AVKey.Escape)) bmInvOpen = false; return; }
            if (InputUtil.KeyDown(AVKey.G) && Time.frameCount != bmEnterFrame) { ExitBuildMode(); bmGFrame = Time.frameCount; return; }  // remember the frame the G press left build mode
            // digits jump straight to a slot
            AVKey[] k = { AVKey.Alpha1, AVKey.Alpha2, AVKey.Alpha3, AVKey.Alpha4, AVKey.Alpha5, AVKey.Alpha6, AVKey.Alpha7, AVKey.Alpha8, AVKey.Alpha9 };
            for (int q = 0; q < k.Length; q++) if (InputUtil.KeyDown(k[q])) { bmSel = q; bmGhostSig = ""; }
            if (!InputUtil.KeyHeld(AVKey.Ctrl))
            {
                float sc = InputUtil.Scroll();
                if (sc > 0.01f) { bmSel = (bmSel + 8) % 9; bmGhostSig = ""; }    // previous slot
                else if (sc < -0.01f) { bmSel = (bmSel + 1) % 9; bmGhostSig = ""; }  // next slot
            }
            if (InputUtil.KeyDown(AVKey.Q)) { bmRot = (bmRot + 3) & 3; bmGhostSig = ""; }
            if (InputUtil.KeyDown(AVKey.E)) { bmRot = (bmRot + 1) & 3; bmGhostSig = ""; }
            if (InputUtil.KeyDown(AVKey.R))
            {
                int id0 = BmSlot;
                if (BuildTools.SlotType(id0) == 1 && BlockDefs.IsDeco(BuildTools.SlotId(id0)))
                    BmCycleDecoVar(BuildTools.SlotId(id0), InputUtil.KeyHeld(AVKey.Shift) ? -1 : 1);   // decoration variant
                else { bmShape = (bmShape + 1) % 10; bmGhostSig = ""; }                                  // next shape
            }
            if (InputUtil.KeyDown(AVKey.V)) ToggleAreaFirstPerson();    // look around your own build area first-person, then V to leave
            // press F on the nearest interactable
            if (InputUtil.KeyDown(AVKey.F) && nearest != null && nodeGatherId == null) { nearest.use?.Invoke(); return; }
            if (nodeGatherId != null) return;

            int id = BmSlot;
            int kind = BuildTools.SlotType(id), val = BuildTools.SlotId(id);
            BmHold(true);
            if (Cursor.lockState != CursorLockMode.Locked && bmUi.Contains(GuiMouse()) || !BmRay(out var hit)) { BmIdle(); bmWhy = ""; return; }
            if ((hit.point - pp).magnitude > 11f) { BmIdle(); bmOk = false; bmWhy = "longe demais"; return; }
            int hitKind = BmHitKind(v, hit, out int objId);
            BmTargetBlock(v, hit, out int tx, out int tyh, out int tz, out ushort tval);

            // while carrying a movable object: it follows the aim and right click drops it;
            // nothing else is editable meanwhile
            if (bmCarry != 0) { BmCarryStep(v, hit, InputUtil.MouseDown(1)); return; }

            // holding the left button mines what you're aiming at (not an Imp_ piece)
            bool imp = false;
            for (var anc = hit.collider != null ? hit.collider.transform : null; anc != null; anc = anc.parent)
                if (anc.name.StartsWith("Imp_")) { imp = true; break; }
            if (InputUtil.MouseHeld(0) && !imp) BmMine(v, hit, hitKind, objId, tx, tyh, tz, tval);
            else { bmMineKey = ""; bmMineT = 0f; bmSwingT = 0f; if (bmCrackMat != null) bmCrackMat.color = new Color(0, 0, 0, 0); }

            bool click = InputUtil.MouseDown(1);
            // right click toggles a toggleable decoration block (Shift skips it)
            if (click && hitKind == 1 && tyh >= 0 && !InputUtil.KeyHeld(AVKey.Shift) && DecoToggleable(tval)) { DecoToggleAt(v, tx, tyh, tz); click = false; }
            switch (kind)
            {
                case 1: BmUseBlock(v, hit, hitKind, tx, tyh, tz, val, click); break;
                case 3: BmUseObject(v, hit, val, click); break;
                case 4: BmUseProject(v, hit, val, click); break;
                case 5: BmUseFarm(v, hit, hitKind, tx, tyh, tz, tval, -1, val, click); break;
                case 2:
                    if (BuildTools.IsTool(val) && (BuildTools.Kind(val) == 3 || BuildTools.Kind(val) == 4)) BmUseFarm(v, hit, hitKind, tx, tyh, tz, tval, val, -1, click);
                    else { BmNoGhost(); bmOk = true; bmWhy = ""; }
                    break;
                default: BmNoGhost(); bmOk = true; bmWhy = ""; break;
            }
            BmHighlight(v, hit, hitKind, objId, tx, tyh, tz);
        }

        void BmIdle()
        {
            if (bmGhost != null) bmGhost.SetActive(false);
            if (bmHi != null) bmHi.gameObject.SetActive(false);
            bmMineKey = ""; bmMineT = 0f; bmOk = false;
        }
        void BmNoGhost() { if (bmGhost != null) bmGhost.SetActive(false); }

        /// <summary>Holding the left button on what you aim at: a resource node, a placed object, a block or
        /// the bare ground — each takes its own time, then comes off.</summary>
        void BmMine(BuildView v, RaycastHit hit, int kind, int objId, int tx, int tyh, int tz, ushort tval)
        {
            string key;
            float need;
            var col = Color.white;
            int tool = HeldTool;
            switch (kind)
            {
                case 4:
                    if (!ResAvailable(v, objId)) { bmMineKey = ""; return; }
                    key = "r" + objId;
                    need = ResTime(v, objId, tool);
                    col = ResColor(v, objId);
                    break;
                case 2:
                    key = "o" + objId;
                    need = 0.55f;
                    col = C("");
                    break;
                case 1:
                {
                    int above = tyh >= 0 ? BuildPlot.Above(BuildCore.Pack(tx, tyh, tz)) : 0;
                    if (tyh >= 0 && v.plot.crops.TryGetValue(above, out BuildCrop crop))
                    {
                        if (InputUtil.MouseDown(0)) FarmUse(v, above, crop, true);
                        return;
                    }
                    if (tyh < 0) { bmMineKey = ""; return; }
                    int type = BuildCore.VType(tval);
                    var def = BlockDefs.Get(type);
                    if (def == null) return;
                    if (def.unbreakable)
                    {
                        if (InputUtil.MouseDown(0)) Toast("Rocha do fundo", "não dá para quebrar", C(""));
                        return;
                    }
                    key = "b" + tx + "," + tyh + "," + tz;
                    need = BuildTools.BreakTime(type, tool) * (BmFree ? 0.35f : 1f);
                    col = def.side;
                    break;
                }
                default:
                {
                    if (v.island || tool == 0 || (BuildTools.Kind(tool) != 2 && BuildTools.Kind(tool) != 0))
                    {
                        if (InputUtil.MouseDown(0) && !v.island) Toast("Chão do território", "use a picareta ou a pá para cavar e minerar", C(""));
                        bmMineKey = "";
                        return;
                    }
                    int wx = Mathf.FloorToInt(hit.point.x), wz = Mathf.FloorToInt(hit.point.z);
                    key = "d" + wx + "," + wz;
                    bool theme3 = WorldTerritories.ThemeAt(wx, wz) == 3;
                    need = (BuildTools.Kind(tool) == 0 ? (theme3 ? 0.8f : 1.25f) : (theme3 ? 1.4f : 0.9f)) / BuildTools.Speed[BuildTools.Tier(tool)] * (BmFree ? 0.35f : 1f);
                    col = C("");
                    break;
                }
            }
            if (key != bmMineKey) { bmMineKey = key; bmMineT = 0f; bmMineNeed = need; }
            bmMineT += Time.deltaTime;
            BmSwing(hit, col, kind == 1 || kind == 4);
            float prog = Mathf.Clamp01(bmMineT / Mathf.Max(0.01f, bmMineNeed));
            if (bmCrackMat != null)
            {
                bmCrackMat.color = new Color(0f, 0f, 0f, 0.12f + 0.55f * prog);
                bmCrack.localScale = Vector3.one * (1.01f + 0.025f * Mathf.Sin(Time.time * 40f) * prog);
            }
            if (bmMineT < bmMineNeed) return;
            bmMineKey = ""; bmMineT = 0f;
            switch (kind)
            {
                case 4: HarvestRes(v, objId, tool); return;
                case 2: BmRemoveObject(v, objId); return;
                case 1: BmBreak(v, tx, tyh, tz, tval, tool); return;
                default: BmDig(v, hit, tool); return;
            }
        }

        /// <summary>The mining swing: wind-up and strike poses, facing the target, chips and a sound once per swing.</summary>
        void BmSwing(RaycastHit hit, Color col, bool chips)
        {
            if (player == null) return;
            float dt = Time.deltaTime;
            bmSwingT += dt;
            float ph = Mathf.Repeat(bmSwingT, 0.32f) / 0.32f;
            if (!player.Busy)
            {
                if (ph < 0.45f) player.Pose(new Vector3(-150f, 8f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(-10f, 0f, 0f), 26f);   // wind-up
                else player.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-35f, 12f, -8f), new Vector3(24f, 0f, 0f), 48f);               // strike
            }
            var dir = Combat.Flat(hit.point - player.transform.position);
            if (dir.sqrMagnitude > 0.01f) player.facing = dir.normalized;
            if (Mathf.Repeat(bmSwingT, 0.32f) < dt)
            {
                if (chips)
                    using (NetSync.Local()) Fx.Burst(hit.point + hit.normal * 0.1f, col, 4, 2.5f, 0.07f, 0.35f, 8f, 0.6f);
                Sfx.Play(Snd.Mine, 0.3f, 0.9f + Random.value * 0.3f);
            }
        }

        /// <summary>One use off a tool; when its uses run out, one of them breaks.</summary>
        void WearTool(int tool)
        {
            if (tool <= 0 || BmFree || !BuildTools.IsTool(tool)) return;
            Save.toolWear[tool]++;
            if (Save.toolWear[tool] < BuildTools.MaxUses[BuildTools.Tier(tool)]) return;
            Save.toolWear[tool] = 0;
            Save.buildItems[tool] = Mathf.Max(0, Save.buildItems[tool] - 1);
            Sfx.Play(Snd.Shatter, 0.7f, 0.7f);
            if (player != null) Fx.Text(BuildTools.Name(tool) + " quebrou!", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.55f, 0.4f), 0.85f, 1.4f);
            if (Save.buildItems[tool] <= 0) Toast("Ferramenta quebrou", BuildTools.Name(tool) + "  •  faça outra no Criar (Tab)", C(""));
        }

        /// <summary>A mined-out block comes off and its drop goes to your backpack.</summary>
        void BmBreak(BuildView v, int x, int yh, int z, ushort val, int tool)
        {
            int type = BuildCore.VType(val);
            var def = BlockDefs.Get(type);
            if (def == null) return;
            if (def.unbreakable) { Toast("Rocha do fundo", "não dá para quebrar", C("")); return; }
            if (!BmInArea(v, x + 0.5f, BuildCore.YOf(yh), z + 0.5f, out string why)) { Toast("Não dá para tirar", why, C("")); return; }
            if (BlockDefs.IsDeco(type)) { BmBreakDeco(v, x, yh, z, val, tool); return; }
            int key = BuildCore.Pack(x, yh, z);
            bool natural = v.nat != null && BuildCore.VType(v.nat.Get(x, yh, z)) != 0;
            var op = v.plot.blocks.ContainsKey(key) && !natural ? new BuildOp(2, key, 0, 0) : new BuildOp(1, key, 0, 0);
            if (!DoOp(v, op)) return;
            int drop = def.drop >= 0 ? def.drop : type;
            Save.blocks[drop]++;
            if (tool > 0 && BuildTools.NeedKind(type, out _) == BuildTools.Kind(tool)) WearTool(tool);
            Sfx.Play(Snd.Shatter, 0.45f, 1.1f + Random.Range(-0.1f, 0.1f));
            using (NetSync.Local())
                Fx.Burst(v.origin + new Vector3(x + 0.5f, BuildCore.YOf(yh) + 0.5f, z + 0.5f), def.side, 12, 4f, 0.11f, 0.55f, 9f, 0.6f);
        }

        /// <summary>Digs the ground you're aiming at half a metre deeper (down to 4 m) and gives back what came out.</summary>
        void BmDig(BuildView v, RaycastHit hit, int tool)
        {
            if (gen == null) return;
            var l = hit.point - hit.normal * 0.02f;
            int wx = Mathf.FloorToInt(l.x), wz = Mathf.FloorToInt(l.z);
            int lx = wx - Mathf.FloorToInt(v.origin.x), lz = wz - Mathf.FloorToInt(v.origin.z);
            if (!BmInArea(v, lx + 0.5f, gen.Ground(wx + 0.5f, wz + 0.5f) - v.origin.y, lz + 0.5f, out string why)) { Toast("Não dá para cavar", why, C("")); return; }
            int cell = BuildCore.PackCell(lx, lz);
            v.plot.digs.TryGetValue(cell, out byte depth);
            if (depth >= 8) { Toast("Fundo demais", "dá para cavar até 4 m", C("")); return; }
            if (!gen.CanDigCell(wx, wz, 1f)) { Toast("Não dá para cavar aqui", "estrada, água, construção ou muito perto do mar", C("")); return; }
            int to = Mathf.Min(8, depth + 2);
            if (!DoOp(v, new BuildOp(3, cell, to, 0))) return;
            int drop = DigDrop(wx, wz, depth);
            Save.blocks[drop]++;
            WearTool(tool);
            Sfx.Play(Snd.Mine, 0.55f, 0.85f + Random.Range(-0.08f, 0.08f));
            using (NetSync.Local())
                Fx.Burst(new Vector3(wx + 0.5f, gen.Ground(wx + 0.5f, wz + 0.5f) + 0.6f, wz + 0.5f), BlockDefs.Get(drop).side, 12, 3.5f, 0.14f, 0.5f, 6f, 0.6f);
        }

        /// <summary>The block type digging gives back, by the land's theme/zone and how deep the hole already is.</summary>
        int DigDrop(int wx, int wz, int depthUnits)
        {
            byte theme = WorldTerritories.ThemeAt(wx, wz);
            var zone = gen.ZoneAt(wx + 0.5f, wz + 0.5f);
            if (theme == 8 || theme == 2 || zone == Zone.Ice) return depthUnits < 4 ? 5 : 3;
            if (theme == 7 || theme == 6 || zone == Zone.Desert) return depthUnits < 4 ? 4 : 12;
            if (theme == 3) return depthUnits < 2 ? 2 : 3;
            if (depthUnits < 4) return depthUnits < 2 || (wx + wz) % 5 != 0 ? 2 : 8;
            return 3;
        }

        /// <summary>A mined-out placed object: fixed ones are picked up to carry, houses and animal pens ask
        /// first, the rest come off right away.</summary>
        void BmRemoveObject(BuildView v, int objId)
        {
            var o = v.plot.FindObj(objId);
            if (o == null) return;
            if (BuildCore.IsFixed(o.kind)) { BmStartCarry(v, o); return; }
            int k = o.kind, oid = o.id;
            bool house = k >= 100 && k < 103;
            if (!house && !BuildCore.IsPen(k)) { BmRemoveObjectNow(v, o, k, oid, house); return; }
            var d = new Dialog { title = "Tirar " + ObjName(k) + "?", color = C("") };
            d.text = house ? "O projeto volta para você e dá para construir de novo." : "Os bichos vão embora com o abrigo. Você recebe metade do valor de volta (" + (ObjPrice(k) / 2).ToString("N0") + " Ygras).";
            d.Add("Tirar", () => BmRemoveObjectConfirmed(v, o, k, oid, house));
            d.Add("Cancelar", Close);
            dialog = d;
        }

        /// <summary>A block in the selected slot: shows the ghost where it would go and, on right click, places it.</summary>
        void BmUseBlock(BuildView v, RaycastHit hit, int kind, int tx, int tyh, int tz, int type, bool click)
        {
            if (BlockDefs.IsDeco(type)) { BmUseDeco(v, hit, kind, tx, tyh, tz, type, click); return; }
            BmPlaceCell(v, hit, kind, tx, tyh, tz, out int px, out int pyh, out int pz);
            bmOk = true; bmWhy = "";
            if (!BlockDefs.Valid(type)) { bmOk = false; bmWhy = "escolha um bloco"; }
            else if (!BmFree && Save.blocks[type] <= 0) { bmOk = false; bmWhy = "sem " + BlockDefs.Name(type) + " na mochila"; }
            else if (!BuildCore.PosOk(px, pyh, pz) || BuildCore.VType(ViewGet(v, px, pyh, pz)) != 0 || BuildCore.VType(ViewGet(v, px, pyh - 1, pz)) != 0 || BuildCore.VType(ViewGet(v, px, pyh + 1, pz)) != 0) { bmOk = false; bmWhy = "lugar ocupado"; }
            else if (v.plot.crops.ContainsKey(BuildCore.Pack(px, pyh, pz))) { bmOk = false; bmWhy = "tem uma planta aqui"; }
            else if (!BmInArea(v, px + 0.5f, BuildCore.YOf(pyh), pz + 0.5f, out string why)) { bmOk = false; bmWhy = why; }
            else if (v.plot.blocks.Count >= v.plot.MaxBlocks) { bmOk = false; bmWhy = "limite de blocos deste terreno"; }
            else
            {
                var at = v.origin + new Vector3(px, BuildCore.YOf(pyh), pz);
                if (BmHitsFighter(at + Vector3.one * 0.05f, at + Vector3.one * 0.95f)) { bmOk = false; bmWhy = "tem alguém aí"; }
            }
            BmGhostBlock(v, px, pyh, pz, BuildCore.Val(type, bmShape, bmRot), bmOk, 0f, false);
            if (!click) return;
            if (!bmOk)
            {
                Sfx.Play(Snd.Beep, 0.4f, 0.7f);
                if (bmWhy.Length > 0) Toast("Não dá para pôr", bmWhy, C(""));
                return;
            }
            if (!DoOp(v, new BuildOp(1, BuildCore.Pack(px, pyh, pz), BuildCore.Val(type, bmShape, bmRot), 0))) return;
            if (!BmFree) Save.blocks[type]--;
            Sfx.Play(Snd.Land, 0.5f, 1.25f + Random.Range(-0.08f, 0.08f));
            using (NetSync.Local())
                Fx.Burst(v.origin + new Vector3(px + 0.5f, BuildCore.YOf(pyh) + 0.5f, pz + 0.5f), BlockDefs.Get(type).side, 6, 2.5f, 0.1f, 0.35f, 4f, 0.6f);
            if (player != null && !player.Busy) player.Pose(new Vector3(-80f, 0f, 0f), new Vector3(-30f, 10f, -10f), new Vector3(8f, 0f, 0f), 40f);
        }

        /// <summary>The entries offered in a build-menu category (0 = all).</summary>
        static List<int> ObjChoices(int cat = 0)
        {
            var list = new List<int>();
            if (cat == 0 || cat == 1) list.AddRange(new[] { 100, 101, 102, ObjBench, ObjStove, 112, ObjAlchemy, ObjChest });
            if (cat == 0 || cat == 2)
            {
                for (int i = 0; i < 8; i++) list.Add(120 + i);
                if (cat == 2) list.AddRange(FarmItems);
            }
            for (int i = 0; i < BuildItems.Length; i++)
            {
                int c = BuildItems[i].cat;
                bool show = cat == 0
                    || (cat == 3 && (c == 1 || c == 2))
                    || (cat == 4 && c == 3)
                    || (cat == 5 && c == 4)
                    || (cat == 6 && (c == 5 || c == 6 || i == 9 || i == 25));
                if (show && !list.Contains(i)) list.Add(i);
            }
            return list;
        }
    }
}
