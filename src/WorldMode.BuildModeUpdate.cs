/*
 * Runs the build mode's per-frame work: ghost previews for blueprints and carried objects, moving
 * an already placed object, and a ring of guarded update steps that catch exceptions, throttle
 * logging and repair broken state. The ghost is cached in bmGhost under a signature string in
 * bmGhostSig; any code that clears bmGhostSig forces the next preview call to rebuild it. Carrying
 * keeps the object id and view in bmCarry and bmCarryView until BmCarryStep commits a move or
 * BmCancelCarry restores it. UpdateBuildMode and UpdateBuildWorld run each stage in its own try,
 * so one failing stage does not skip the others. BmWatchdog and VisualWatch undo stuck focus,
 * stalled gathers, lost seats, hidden renderers and missing meshes, with retry caps.
 */
namespace SelvaNex
{
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class WorldMode : MonoBehaviour
{
    /// <summary>
    /// Builds the ghost mesh only when the signature changes; otherwise it just moves and repaints
    /// it. The signature is built from the bmBp field, not from bp, so bp must be the blueprint
    /// bmBp selects or a stale mesh is reused.
    /// </summary>
    private void BmGhostProject(BuildView v, BuildBlueprints.Bp bp, int ax, int ayh, int az, bool ok)
    {
        string sig = "p" + bmBp + "_" + bmRot;
        if (bmGhostSig != sig || bmGhost == null)
        {
            var mb = new WorldGen.MB();
            var tmp = new List<Vector3>();
            for (int i = 0; i < bp.Count; i++)
            {
                // Cell offsets are rotated into the mesh itself, so the ghost object only needs a
                // position (no transform rotation).
                BuildBlueprints.Rot(bmRot, bp.dx[i], bp.dz[i], out int ox, out int oz);
                ushort v2 = bp.v[i];
                // Only values that RotatesVal accepts get the blueprint turn added to their own,
                // wrapped to four quarter turns: own 3 plus bmRot 2 gives 5 & 3 = 1.
                int type = BuildCore.VType(v2), rv = BlockDefs.RotatesVal(v2) ? (BuildCore.VRot(v2) + bmRot) & 3 : BuildCore.VRot(v2);
                // dyh counts half blocks, so dyh 3 puts the cell at y 1.5.
                var pos = new Vector3(ox, bp.dyh[i] * 0.5f, oz);
                if (BlockDefs.IsDeco(type))
                {
                    // Cells whose deco part is not 0 add no geometry; only part 0 draws the
                    // DecoBoxes.
                    if (DecoDefs.Part(v2) == 0)
                    {
                        var pr = DecoBoxes(type, DecoDefs.Var(v2), rv, false, null, 0, 64, 0);
                        foreach (DecoBox b in pr)
                            BuildMesher.Box(mb, pos + b.a, pos + b.b, Color.white, Color.white, false);
                    }
                }
                else
                {
                    // tmp is read as min/max corner pairs; k + 1 < Count ignores a trailing
                    // unpaired entry.
                    BlockDefs.Boxes(BuildCore.VShape(v2), rv, tmp);
                    for (int k = 0; k + 1 < tmp.Count; k += 2)
                        BuildMesher.Box(mb, pos + tmp[k], pos + tmp[k + 1], Color.white, Color.white, false);
                }
            }
            // The material only reflects ok at build time; BmPaint(ok) still runs on every call,
            // so validity changes reach a cached ghost without a rebuild.
            Material ghostMat = BmGhostMat(ok);
            BmSetGhost(WorldGen.MakeObject(root, "Fantasma", mb, new WorldGen.MB(), ghostMat, ghostMat, false), sig);
        }
        bmGhost.transform.position = v.origin + new Vector3(ax, BuildCore.YOf(ayh), az);
        bmGhost.SetActive(true);
        BmPaint(ok);
    }
    /// <summary>
    /// Object rotations are in eighth turns (BmGhostObject applies 45° per step), so halving gives
    /// the quarter-turn bmRot: rot 5 becomes 2. Clearing bmGhostSig forces a fresh ghost, and the
    /// real object is hidden while carried.
    /// </summary>
    private void BmStartCarry(BuildView v, BuildObj o)
    {
        bmCarry = o.id; bmCarryKind = o.kind; bmCarryView = v;
        bmRot = (o.rot / 2) & 3;
        bmGhostSig = "";
        if (v.objGo.TryGetValue(o.id, out GameObject mo) && mo != null) mo.SetActive(false);
        bmMineKey = ""; bmMineT = 0f;
        Sfx.Play(Snd.Click, 0.6f, 1.2f);
        Toast("Mudando de lugar: " + ObjName(o.kind), "botão direito: pôr aqui  •  Q/E: girar  •  Esc: desistir  •  ela não pode ser tirada da ilha", BmCol);
    }
    private void BmCancelCarry()
    {
        // Reads bmCarry before zeroing it; the view may already be gone, in which case nothing is
        // re-shown.
        if (bmCarryView != null && bmCarryView.objGo.TryGetValue(bmCarry, out GameObject mo) && mo != null)
            mo.SetActive(true);
        bmCarry = 0;
        bmCarryView = null;
        if (bmGhost != null) bmGhost.SetActive(false);
        bmGhostSig = "";
    }
    /// <summary>
    /// Cancels when the player is now in another view or the plot no longer holds the carried
    /// object.
    /// </summary>
    private void BmCarryStep(BuildView v, RaycastHit hit, bool click)
    {
        if (v != bmCarryView || v.plot.FindObj(bmCarry) == null) { BmCancelCarry(); return; }
        Vector3 lp = hit.point - v.origin;
        // Snaps x and z to half units: 1.26 becomes round(2.52) / 2 = 1.5; y keeps the exact hit
        // height.
        float fx = Mathf.Round(lp.x * 2f) / 2f, fz = Mathf.Round(lp.z * 2f) / 2f, fy = lp.y;
        // Combines the quarter turn with Shift as an extra eighth: bmRot 3 with Shift gives 7,
        // drawn at 315°.
        int rot = (bmRot * 2 + (InputUtil.KeyHeld(AVKey.Shift) ? 1 : 0)) & 7;
        bmOk = true; bmWhy = "";
        // A normal with y below 0.6 is a slope steeper than about 53°.
        if (hit.normal.y < 0.6f) { bmOk = false; bmWhy = "precisa de chão plano"; }
        else if (!BmInArea(v, fx, fy, fz, out string why)) { bmOk = false; bmWhy = why; }
        BmGhostObject(v.origin + new Vector3(fx, fy + 0.02f, fz), bmCarryKind, rot, bmOk);
        if (!click) return;
        if (!bmOk) { Sfx.Play(Snd.Beep, 0.4f, RollTime); Toast("Não dá para pôr aqui", bmWhy, C("9a2b14")); return; }
        // Carry state is cleared before DoOp, so if the op is rejected this method must re-show
        // the object itself; BmCancelCarry could no longer find it.
        int id = bmCarry;
        bmCarry = 0; bmCarryView = null;
        if (!DoOp(v, new BuildOp(15, id, BuildCore.PackObj(fx, fy, fz), rot)))
        {
            if (v.objGo.TryGetValue(id, out GameObject mo) && mo != null) mo.SetActive(true);
            return;
        }
        // Only a successful move flushes the ops, hides the ghost and saves the world.
        FlushOps(v);
        if (bmGhost != null) bmGhost.SetActive(false);
        Sfx.Play(Snd.Land, RollTime, NormDmg);
        using (NetSync.Scope _ns = NetSync.Local())
            Fx.Burst(v.origin + new Vector3(fx, fy + NarrOut, fz), C(""), 12, 4f, 0.12f, 0.5f, 3f, 0.6f);
        WorldSave.Save();
    }
    /// <summary>
    /// The signature holds only the kind, so turning does not rebuild the model; rotation goes on
    /// the transform at 45° per step.
    /// </summary>
    private void BmGhostObject(Vector3 pos, int kind, int rot, bool ok)
    {
        string sig = "o" + kind;
        if (bmGhostSig != sig || bmGhost == null)
        {
            var g = new GameObject("Fantasma");
            g.transform.SetParent(root, false);
            var tr = g.transform;
            try
            {
                // buildRec and buildGhost are shared with the model builders; the finally block
                // resets both so a throwing builder cannot leave them aimed at the ghost.
                buildRec = null;
                // Kinds from 0 below BuildItems.Length are items, and 100 to 102 are houses 0 to
                // 2; the rest go to the pen, fixed or util builders in that order of tests.
                if (kind >= 0 && kind < BuildItems.Length) BuildItemModel(tr, kind, false);
                else if (kind >= 100 && kind < 103) { buildGhost = tr; BuildHouse(tr, kind - 100); }
                else if (BuildCore.IsPen(kind)) BuildPenModel(tr, kind, false);
                else if (BuildCore.IsFixed(kind)) BuildFixedModel(tr, kind - CommChatMaxC, false);
                else BuildUtilModel(tr, kind, false);
            }
            catch (Exception e)
            {
                // On failure the half-built children are removed and one cube named "v" stands in,
                // so a ghost is still shown.
                Debug.LogWarning("[Draziland] fantasma do objeto " + kind + ": " + e.Message);
                for (int i = tr.childCount - 1; i >= 0; i--) Destroy(tr.GetChild(i).gameObject);
                VoxelFactory.Cube(tr, new Vector3(0, 0.5f, 0), Vector3.one, Color.white, true, false, false, "v");
            }
            finally { if (buildGhost == tr) buildGhost = null; buildRec = null; }
            BmSetGhost(g, sig);
        }
        bmGhost.transform.position = pos;
        bmGhost.transform.rotation = Quaternion.Euler(0, rot * 45f, 0);
        bmGhost.SetActive(true);
        BmPaint(ok);
    }
    /// <summary>
    /// Destroys only meshes named like their own object (or object name plus "_col" for colliders)
    /// and never the shared cube mesh, so meshes used elsewhere survive. Each reference is cleared
    /// before Destroy.
    /// </summary>
    private static void BmKillMeshes(GameObject go)
    {
        if (go == null) return;
        Mesh shared = null;
        // The CubeMesh getter may throw; shared then stays null and only the name test protects
        // meshes.
        try { shared = VoxelFactory.CubeMesh; } catch { }
        foreach (MeshFilter f in go.GetComponentsInChildren<MeshFilter>(true))
        {
            Mesh m = f.sharedMesh;
            if (m == null || m == shared || m.name != f.gameObject.name) continue;
            f.sharedMesh = null;
            Destroy(m);
        }
        foreach (MeshCollider c in go.GetComponentsInChildren<MeshCollider>(true))
        {
            Mesh m = c.sharedMesh;
            if (m == null || m == shared || m.name != c.gameObject.name + "_col") continue;
            c.sharedMesh = null;
            Destroy(m);
        }
    }
    private static bool CubeMeshOk()
    {
        // False when the getter throws, returns null or returns a mesh with no vertices.
        try { Mesh m = VoxelFactory.CubeMesh; return m != null && m.vertexCount > 0; }
        catch { return false; }
    }
    private static bool BmHealCubeMesh()
    {
        // True only when EnsureCubeMesh reports a rebuild; SafeRebuildCharacter uses that to
        // decide on its "fixed itself" toast.
        try { if (!VoxelFactory.EnsureCubeMesh()) return false;
            Debug.LogWarning("[Draziland] a malha de cubo do jogo tinha sumido: refeita (o visual volta sozinho)");
            return true;
        }
        catch (Exception e) { Debug.LogWarning("[Draziland] consertar a malha de cubo: " + e.Message); return false; }
    }
    private void BmTry(string what, Action a)
    {
        try { a(); } catch (Exception e) { BmLogErr(what, e); }
    }
    private void BmLogErr(string what, Exception e)
    {
        // One shared timer for every caller: at most one warning per 2 seconds of unscaled time,
        // and errors inside that window are dropped.
        if (Time.unscaledTime - bmErrLogT < 2f) return;
        bmErrLogT = Time.unscaledTime;
        Debug.LogWarning("[Draziland] construção (" + what + "): " + e);
    }
    private void UpdateBuildMode(Vector3 pp)
    {
        try { UpdateBuildModeCore(pp); }
        catch (Exception e)
        {
            BmLogErr("laço", e);
            // Clearing the ghost signature and mining state makes the next frame start those from
            // scratch.
            bmGhostSig = ""; bmMineKey = ""; bmMineT = 0f;
            // Counts core failures in 2-second windows. Errors at 0, 0.5, 1, 1.5 and 1.9 s reach
            // five and close build mode; an error at 2.1 s starts a new window with a count of 1.
            if (Time.unscaledTime - bmErrWinT > 2f) { bmErrWinT = Time.unscaledTime; bmErrN = 0; }
            if (++bmErrN >= 5 && BmOn)
            {
                bmErrN = 0;
                ExitBuildMode();
                Toast("Modo construção", "algo deu errado e o modo construção foi fechado com segurança  •  G para voltar", C("9a2b14"));
            }
        }
        try { FpAreaGuard(); }
        catch (Exception e) { BmLogErr("primeira pessoa", e); bmFirstPerson = false; }
        try { BmWatchdog(); } catch (Exception e) { BmLogErr("vigia", e); }
        try { VisualWatch(); } catch (Exception e) { BmLogErr("visual", e); }
    }
    private void UpdateBuildWorld(Vector3 pp)
    {
        try { UpdateBuildWorldCore(pp); }
        catch (Exception e) { BmLogErr("terrenos", e); buildRec = null; }
        try { BmUnstuckColliders(pp); } catch (Exception e) { BmLogErr("desentalar", e); }
    }
    private void BmForceDropTool()
    {
        // Does nothing while a gather is running, so the gathering tool stays in hand.
        if (nodeGatherId != null || gatherNode != null) return;
        if (bmHeld != null) { Destroy(bmHeld); bmHeld = null; }
        bmHeldShown = -1;
        if (player == null) return;
        // holdingTool is cleared only outside survival, mining and chopping; if it is still set,
        // the sockets are left alone.
        if (!inSurvival && !mining && !chopping) player.holdingTool = false;
        var cm = player.model;
        if (cm == null) return;
        if (player.holdingTool) return;
        Transform[] socks = { cm.weaponSocket, cm.weaponSocketL };
        foreach (Transform sk in socks)
        {
            if (sk == null) continue;
            for (int i = sk.childCount - 1; i >= 0; i--)
            {
                Transform ch = sk.GetChild(i);
                // Destroy runs at end of frame, so the tool is deactivated first to vanish now.
                // Other hidden socket children (the weapon) are shown again.
                if (ch.name == "FerramentaObra") { ch.gameObject.SetActive(false); Destroy(ch.gameObject); continue; }
                if (!ch.gameObject.activeSelf) ch.gameObject.SetActive(true);
            }
        }
        try { cm.CollectRenderers(); } catch { }
    }
    private CharacterLook ValidLook(CharacterLook l)
    {
        // A null look yields a clone of the last good look, or null if none exists. Otherwise the
        // given look is fixed in place and returned as the same instance.
        if (l == null) return visGoodLook == null ? null : visGoodLook.Clone();
        l.underwear = false;
        int eg = EpicGear.All != null ? EpicGear.All.Length : 0;
        // Epic indices may range from 0 to the count of EpicGear.All inclusive; anything outside
        // resets to 0.
        if (l.epicBack < 0 || l.epicBack > eg) l.epicBack = 0;
        if (l.epicHead < 0 || l.epicHead > eg) l.epicHead = 0;
        if (l.epicBody < 0 || l.epicBody > eg) l.epicBody = 0;
        if (l.epicFeet < 0 || l.epicFeet > eg) l.epicFeet = 0;
        l.bodyHeight = Mathf.Clamp(l.bodyHeight, -2, 2);
        l.bodyBuild = Mathf.Clamp(l.bodyBuild, -2, 2);
        if (l.race < 0 || l.race >= 3) l.race = 0;
        if (l.gender < 0 || l.gender > 1) l.gender = CharacterLook.Mod(l.gender, 2);
        return l;
    }
    private void SafeRebuildCharacter(bool fromButton)
    {
        // Order matters: heal the cube mesh, show a cinematic-hidden body, validate the look,
        // rebuild, fall back to the last good look, refresh gear, then reset tool and watcher
        // state.
        if (player == null || Save == null) return;
        bool healed = BmHealCubeMesh();
        try { if (cineHidden || cineOff.Count > 0) SetCinematicBody(false); }
        catch (Exception e) { BmLogErr("mostrar o corpo", e); cineOff.Clear(); cineHidden = false; }
        CharacterLook look = ValidLook(Save.look);
        if (look == null) return;
        // Differs only when Save.look was null and a clone of the last good look came back.
        if (look != Save.look) Save.look = look;
        bool ok = false;
        try { player.RebuildModel(look); ok = true; }
        catch (Exception e)
        {
            BmLogErr("montar o personagem", e);
            if (visGoodLook != null)
                try { CharacterLook good = visGoodLook.Clone(); player.RebuildModel(good); Save.look = good; ok = true; }
                catch (Exception e2) { BmLogErr("montar o personagem (último bom)", e2); }
        }
        RefreshEquipment();
        try
        {
            CharacterModel npm = player.model;
            // The root is re-shown only outside cutscenes, which hide it on purpose.
            if (npm != null && npm.root != null && !npm.root.gameObject.activeSelf && !cutNarr && !cutOn)
                npm.root.gameObject.SetActive(true);
        }
        catch { }
        bmHeld = null; bmHeldShown = -1;
        if (player != null)
        {
            if (!inSurvival && !mining && !chopping && nodeGatherId == null && gatherNode == null)
                player.holdingTool = false;
            if (BmOn && nodeGatherId == null && gatherNode == null)
                BmTry("ferramenta na mão", () => BmHold(true, -1));
        }
        fpVmKind = -1; fpEyeH = -1f;
        // visGoodLook advances only after a rebuild that did not throw.
        if (ok) visGoodLook = Save.look.Clone();
        visFixSig = 0; visFixTries = 0;
        // Delays the next VisualWatch check by a full 3 seconds.
        visWatchT = 3f;
        if (healed && !fromButton)
            Toast("Visual", "o visual do personagem foi consertado sozinho", Gui.Accent);
    }
    public void RefreshEquipment()
    {
        // The fallback clears armor cover and builds weapon models only into empty sockets, so an
        // existing model is not duplicated.
        try { RefreshEquipmentCore(); }
        catch (Exception e)
        {
            BmLogErr("equipamento", e);
            try
            {
                CharacterModel cm = player != null ? player.model : null;
                if (cm == null) return;
                VoxelFactory.SetArmorCover(cm, false, false, false, false, false);
                if (player.weapon != null && cm.weaponSocket != null && cm.weaponSocket.childCount == 0)
                {
                    player.weapon.BuildModel(cm.weaponSocket, false);
                    if (cm.weaponSocketL != null && cm.weaponSocketL.childCount == 0)
                        player.weapon.BuildOffhand(cm.weaponSocketL, false);
                }
                cm.CollectRenderers();
            }
            catch (Exception e2) { BmLogErr("equipamento (reserva)", e2); }
        }
    }
    /// <summary>
    /// A 17/31 rolling hash over equipment state and the uid hashes of the four shown slots; empty
    /// slots add 0, and long overflow wraps. VisualWatch resets its retry count when this changes.
    /// </summary>
    private long VisEquipSig()
    {
        long h = 17L;
        h = h * 31L + (Save.showEquip ? 1 : 0);
        h = h * 31L + Save.weapon;
        if (player != null) h = h * 31L + player.weaponId;
        for (int slot = 0; slot < 4; slot++)
        {
            Item it = Save.ShownGear(slot);
            h = h * 31L + (it != null ? it.uid.GetHashCode() : 0);
        }
        return h;
    }
    private void VisualWatch()
    {
        // Runs once per 3 seconds of unscaled time.
        visWatchT -= Time.unscaledDeltaTime;
        if (visWatchT > 0f) return;
        visWatchT = 3f;
        if (player == null || Save == null || loading || cutOn || cutNarr || dead || !player.enabled || !player.IsAlive) return;
        CharacterModel cm = player.model;
        if (cm == null || cm.root == null) return;
        if (visGoodLook == null && Save.look != null) visGoodLook = Save.look.Clone();
        // Leftover hidden parts without a cinematic are restored first, and the rest waits for the
        // next check.
        if (!cineHidden && cineOff.Count > 0) { SetCinematicBody(false); return; }
        bool cinShow = cineHidden || AnyFP || Cinematic;
        int broken = 0;
        foreach (MeshFilter f in cm.root.GetComponentsInChildren<MeshFilter>(true))
            if (f.sharedMesh == null && f.gameObject.name == "v") broken++;
        if (!CubeMeshOk() || broken > 0)
        {
            // Allows two rebuilds in a row; after that the other checks still run, and the counter
            // resets once visuals are healthy.
            if (visLostTries < 2)
            {
                visLostTries++;
                Debug.LogWarning("[Draziland] visual quebrado (" + broken + " peças sem malha): personagem refeito");
                SafeRebuildCharacter(false);
                return;
            }
        }
        else visLostTries = 0;
        // Re-enables disabled renderers on active objects, skipping merged pieces and anything
        // under a weapon socket, and only when no cinematic, first-person view or combat stance
        // needs them hidden.
        if (!cinShow && !player.CombatStance)
        {
            int reopened = 0;
            foreach (MeshRenderer mr in cm.root.GetComponentsInChildren<MeshRenderer>(false))
            {
                if (mr.enabled) continue;
                if (cm.mergedAway != null && cm.mergedAway.Contains(mr)) continue;
                if (cm.weaponSocket != null && mr.transform.IsChildOf(cm.weaponSocket)) continue;
                if (cm.weaponSocketL != null && mr.transform.IsChildOf(cm.weaponSocketL)) continue;
                mr.enabled = true; reopened++;
            }
            if (reopened > 0)
                Debug.LogWarning("[Draziland] visual: " + reopened + " peças do personagem estavam apagadas (religadas)");
        }
        // Socket children that are all inactive while no tool is held mean a hidden weapon;
        // BmForceDropTool shows them again.
        if (!player.holdingTool && cm.weaponSocket != null && cm.weaponSocket.childCount > 0)
        {
            bool any = false;
            for (int i = 0; i < cm.weaponSocket.childCount; i++)
                if (cm.weaponSocket.GetChild(i).gameObject.activeSelf) { any = true; break; }
            if (!any) BmForceDropTool();
        }
        if (inSurvival || player.mounted || player.sitting || onBoat || emote >= 0) return;
        if (player.weapon != null && player.weapon.PerformName != null) return;
        int want = 0;
        for (int s = 0; s < 4; s++) if (Save.ShownGear(s) != null) want++;
        bool armorLost = want > 0 && EquipVisuals.ArmorGroupCount(cm) == 0;
        bool weapLost = !player.holdingTool && player.weapon != null
            && cm.weaponSocket != null && cm.weaponSocket.childCount == 0;
        // Each equipment signature gets at most two refresh attempts, and healthy gear resets the
        // count.
        if (!armorLost && !weapLost) { visFixTries = 0; return; }
        long sig = VisEquipSig();
        if (sig != visFixSig) { visFixSig = sig; visFixTries = 0; }
        if (visFixTries >= 2) return;
        visFixTries++;
        Debug.LogWarning("[Draziland] visual: " + (armorLost ? "armadura " : "") + (weapLost ? "arma " : "") + "sem modelo: refeito");
        RefreshEquipment();
    }
    private void BmWatchdog()
    {
        float dt = Time.unscaledDeltaTime;
        // Keyboard focus is dropped after 0.4 s in build mode (2 s otherwise), but only when no
        // panel that may need typing is open.
        bool textInput = BigPanel || dialog != null || chatOpen || TalkTyping || InTalk
                      || menuOpen || Options.Open || inspect != null || showDebug || storeOpen;
        if (GUIUtility.keyboardControl != 0 && !textInput && (BmOn || showMap || showTree || !LockedBase))
        {
            bmKbT += dt;
            if (bmKbT > (BmOn ? 0.4f : 2f)) { GUIUtility.keyboardControl = 0; bmKbT = 0f; }
        }
        else bmKbT = 0f;
        if (nodeGatherId != null)
        {
            // A gather whose nodeGatherT stops changing for 1.5 s of unpaused time is aborted; -1
            // marks "no previous value".
            if (Mathf.Abs(nodeGatherT - bmGatherLastT) > 0.0001f) { bmGatherLastT = nodeGatherT; bmGatherStallT = 0f; }
            else if (Time.timeScale > 0.01f && !menuOpen) bmGatherStallT += dt;
            if (bmGatherStallT > 1.5f)
            {
                nodeGatherId = null;
                bmGatherStallT = 0f; bmGatherLastT = -1f;
                if (BmOn) BmTry("ferramenta na mão", () => BmHold(true, -1));
                else BmForceDropTool();
                if (player != null && player.hasPose && !player.Busy) player.ClearPose();
            }
        }
        else { bmGatherStallT = 0f; bmGatherLastT = -1f; }
        if (gatherNode != null && (gatherView == null || !buildViews.Contains(gatherView))) StopGather();
        // A decoration seat that stops being valid for over 1 s makes the player stand up.
        if (player != null && player.sitting && sittingSeat == decoSeat && !decoSeatOk)
        {
            bmSeatGoneT += dt;
            if (bmSeatGoneT > 1f) { bmSeatGoneT = 0f; StandUp(false); }
        }
        else bmSeatGoneT = 0f;
        // Everything after this cleans up build-mode leftovers once the mode is off.
        if (BmOn) return;
        if (bmCarry != 0) BmCancelCarry();
        if (bmGhost != null) KillGhost();
        if (bmHi != null && bmHi.gameObject.activeSelf) bmHi.gameObject.SetActive(false);
        if (player != null && (bmHeld != null || (player.holdingTool && bmHeldShown > 0)))
            if (nodeGatherId == null && gatherNode == null && !inSurvival && !mining && !chopping)
                BmForceDropTool();
    }
    private void BmUnstickSoon()
    {
        // Makes the next collider check come sooner, and for 2 seconds lowers the stuck time
        // needed before moving the player.
        bmColT = NarrOut;
        bmSoonT = 2f;
    }
    private bool BmIsBuildCollider(Collider c)
    {
        foreach (BuildView v in buildViews)
            if (v.root != null && c.transform.IsChildOf(v.root)) return true;
        return false;
    }
    /// <summary>
    /// Builds a capsule from the CharacterController, scaled by the player's world scale. The
    /// bottom sphere is lifted 0.2 above the feet, so the floor under the player is not reported.
    /// Own colliders and fighters are ignored, and onlyBuild keeps only colliders under a BuildView
    /// root.
    /// </summary>
    private bool BmCapsuleHits(Vector3 feet, bool onlyBuild)
    {
        CharacterController cc = player.cc;
        Transform tr = player.transform;
        Vector3 ls = tr.lossyScale;
        float horiz = Mathf.Max(Mathf.Abs(ls.x), Mathf.Abs(ls.z));
        float vert = Mathf.Abs(ls.y);
        float radius = Mathf.Max(0.12f, cc.radius * horiz * RollTime);
        float height = Mathf.Max(cc.height * vert, radius * 2f + 0.1f);
        Vector3 center = feet + (tr.TransformPoint(cc.center) - tr.position);
        Vector3 p1 = center - Vector3.up * (height * 0.5f - radius) + Vector3.up * 0.2f;
        Vector3 p2 = center + Vector3.up * (height * 0.5f - radius) - Vector3.up * 0.05f;
        // When a tiny height makes the ends cross, both ends collapse to one sphere.
        if (p1.y > p2.y) p1 = p2;
        int n = Physics.OverlapCapsuleNonAlloc(p1, p2, radius, bmColBuf, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < n; i++)
        {
            Collider c = bmColBuf[i];
            if (c == null) continue;
            if (c.transform.IsChildOf(tr)) continue;
            if (c.GetComponentInParent<Fighter>() != null) continue;
            if (onlyBuild && !BmIsBuildCollider(c)) continue;
            return true;
        }
        return false;
    }
    private void BmUnstuckColliders(Vector3 pp)
    {
        // Uses scaled time, unlike the other watchers, so pausing also pauses this check.
        float dt = Time.deltaTime;
        if (bmSoonT > 0f) bmSoonT -= dt;
        bmColT -= dt;
        if (bmColT > 0f) return;
        bmColT = AltarStepRise;
        if (player == null || !player.IsAlive || player.cc == null || !player.cc.enabled || player.sitting || player.mounted
            || onBoat || buildViews.Count == 0 || !InBuildArea)
        { bmColStuck = 0f; return; }
        // Only being inside build geometry starts the stuck timer.
        if (!BmCapsuleHits(pp, true)) { bmColStuck = 0f; return; }
        bmColStuck += AltarStepRise;
        if (bmColStuck < (bmSoonT > 0f ? AltarStepRise : 0.75f)) return;
        bmColStuck = 0f;
        // Tries five rings of eight directions 45° apart. A spot must be clear of every collider
        // and have ground within 3 units below a point 0.5 above it; if none fits, it steps
        // straight up by 0.6.
        float[] radii = { 0.9f, 1.6f, 2.4f, GalHoldY, GalHAx1 };
        foreach (float rad in radii)
        {
            for (int k = 0; k < 8; k++)
            {
                float ang = k * Mathf.PI / 4f;
                Vector3 cand = pp + new Vector3(Mathf.Cos(ang) * rad, 0.08f, Mathf.Sin(ang) * rad);
                if (BmCapsuleHits(cand, false)) continue;
                if (!Physics.Raycast(cand + Vector3.up * 0.5f, Vector3.down, 3f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    continue;
                BmUnstuckTo(cand);
                return;
            }
        }
        for (float up = 0.6f; up <= TunnelCeil; up += 0.6f)
        {
            Vector3 cand = pp + Vector3.up * up;
            if (BmCapsuleHits(cand, false)) continue;
            BmUnstuckTo(cand);
            return;
        }
    }
    private void BmUnstuckTo(Vector3 to)
    {
        player.Teleport(to);
        // Zeroing vy stops any fall speed from carrying over after the teleport.
        player.vy = 0f;
        Toast("Desentalado", "você estava dentro de uma construção e foi para um lugar livre", C("8ae0ff"));
    }
    private void FpAreaGuard()
    {
        // First person is allowed only when alive, on foot and inside a build area, with no
        // cinematic, craft camera or karaSlot set.
        fpAreaOk = player != null && player.IsAlive && !dead && !inSurvival && !onBoat && !Riding
                   && !player.mounted && !player.flying && !Cinematic && !craftCam && karaSlot < 0 && InBuildArea;
        if (bmFirstPerson && !fpAreaOk) { bmFirstPerson = false; fpEyeH = -1f; }
    }
    private void MakeBuildVendor(Vector3 pos, Transform parent)
    {
        // The fixed seed gives the vendor the same look every time; reparenting keeps its world
        // position.
        var look = CharacterLook.RandomAny(new System.Random(7177));
        Npc n = MakeNpc("Mestre de Obras Ademar", "Blocos, sementes e colheita", pos, look, () => OpenBuildVendor());
        if (n != null && parent != null && parent != root) n.transform.SetParent(parent, true);
    }
    /// <summary>
    /// Each shop opens the same home UI page 5 on a different tab, 0 to 3.
    /// </summary>
    private void OpenBuildVendor() { OpenHomeUi(5, 0); }
    private void OpenVendorCat(int cat) { homeBlockCat = (cat == 0) ? 0 : cat; OpenHomeUi(5, 0); homeBlockCat = (cat == 0) ? 0 : cat; }
    private void OpenSeedShop() { OpenHomeUi(5, 1); }
    private void OpenFeedShop() { OpenHomeUi(5, 2); }
    private void OpenSellHarvest() { OpenHomeUi(5, 3); }
    private void OpenBuildBag() { OpenBuildInv(0); }
}
}
