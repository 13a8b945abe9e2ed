/*
 * Handles the build-mode "use" actions: placing a priced object or a house on a half-unit grid,
 * previewing and confirming a multi-block blueprint, and using the hoe, the watering can or the
 * seed bag on a plot. Each Use method runs its checks first and stores the outcome in the shared
 * bmOk and bmWhy fields. It then redraws a preview ghost on every call, and only acts when click
 * is true, applying changes through DoOp and saving with WorldSave.Save. Preview ghosts are cached
 * in bmGhost under a signature string and tinted with two translucent materials that are built on
 * first use. A wireframe cube, also built on first use, marks the aimed block or object, and
 * BmHold swaps the player's weapons for a model of the selected slot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------- modo construção (Minecraft) ----------------

        static int ObjPrice(int kind)  // preço de um objeto de construção (0 = não se compra)
        {
            // Checked in order and the first match wins: ids inside BuildItems use its price, then
            // utility ids index UtilPrice from ObjBench, then animal pens index PenPrice from 120;
            // anything else costs 0.
            if (kind >= 0 && kind < BuildItems.Length) return BuildItems[kind].price;
            if (IsUtil(kind)) return UtilPrice[kind - ObjBench];
            if (BuildCore.IsPen(kind)) return HomeAnimals.PenPrice[kind - 120];
            return 0;
        }

        /// <summary>Usar: coloca um objeto (painel/decoração) no terreno em que você está a construir.</summary>
        void BmUseObject(BuildView v, RaycastHit hit, int kind, bool click)
        {
            // Offset from the build view origin; x and z are then rounded to the nearest 0.5, e.g.
            // 3.26 becomes Round(6.52)/2 = 3.5.
            Vector3 l = hit.point - v.origin;
            float qx = Mathf.Round(l.x * 2f) / 2f, qz = Mathf.Round(l.z * 2f) / 2f; // posição na grade finita de 0,5
            float y = l.y; // sem snap na altura
            bool quart = kind >= 100 && kind < 103;
            // Since & binds looser than * and +, this is (bmRot*2, plus 1 with Shift) & 7. Houses
            // (kinds 100 to 102) only get even steps, while other objects add a half step with
            // Shift, e.g. bmRot 3 with Shift gives 7 and bmRot 4 gives 8 & 7 = 0.
            int rr = quart ? bmRot * 2 & 7 : bmRot * 2 + (InputUtil.KeyHeld(AVKey.Shift) ? 1 : 0) & 7; // campo 0..7 (giro + meia para o lado)

            // Checks run in order and only the first failing reason is kept in bmWhy. The surface
            // normal must point mostly up (y of at least 0.6), and houses are paid with a house
            // project while other objects are paid in gold, unless BmFree.
            bmOk = true; bmWhy = "";
            if (hit.normal.y < 0.6f) { bmOk = false; bmWhy = "precisa de chão plano"; }
            else if (!BmInArea(v, qx, y, qz, out string why)) { bmOk = false; bmWhy = why; }
            else if (v.plot.objs.Count >= 300) { bmOk = false; bmWhy = "limite de objetos deste terreno"; }
            else if (BuildCore.IsPen(kind) && v.plot.PenCount() >= 12) { bmOk = false; bmWhy = "limite de " + 12 + " abrigos de animais"; }
            else if (quart && !BmFree && Save.houseProjects[kind - 100] <= 0) { bmOk = false; bmWhy = "sem projeto de " + HouseNames[kind - 100] + " (Arquiteta Celina, Himmelstor)"; }
            else if (!quart && !BmFree && Save.gold < ObjPrice(kind)) { bmOk = false; bmWhy = "Ygras insuficientes"; }

            // The ghost is drawn on every call, hover or click, lifted 0.02 above the hit point
            // and tinted by the result of the checks.
            BmGhostObject(v.origin + new Vector3(qx, y + 0.02f, qz), kind, rr, bmOk);
            if (!click) return;

            if (!bmOk) { Sfx.Play(Snd.Beep, .4f, .7f); Toast("Não dá para pôr", bmWhy, C("")); return; }

            int oid;
            // Picks a random id from 1 to int.MaxValue-1, because the int overload of Random.Range
            // excludes its upper bound, and retries until no object on this plot already uses it.
            do { oid = Random.Range(1, int.MaxValue); } while (v.plot.FindObj(oid) != null);
            // Op type 4 carries the packed position and one int holding the kind in the low 16
            // bits and the 0..7 rotation shifted above them. If DoOp refuses, the method returns
            // before anything is charged or saved.
            if (!DoOp(v, new BuildOp(4, oid, BuildCore.PackObj(qx, y, qz), kind | (rr << 16)))) return;

            // Payment happens only after the op succeeded, and ObjPrice is looked up again here
            // rather than reused from the check.
            if (!BmFree)
            {
                if (quart) Save.houseProjects[kind - 100]--;
                else Save.gold -= ObjPrice(kind);
            }
            Sfx.Play(quart ? Snd.Build : Snd.UiClick, .7f, quart ? .9f : 1.15f);
            if (quart) { Fx.Banner(HouseNames[kind - 100].ToUpperInvariant() + " CONSTRUÍDO(A)!", "bem-vindo ao seu lar", BmCol); }
            using (NetSync.Scope scope = NetSync.Local())
                Fx.Burst(v.origin + new Vector3(qx, y + .3f, qz), C(""), 12, 4f, .12f, .5f, 3f, .6f);
            WorldSave.Save();
            BmUnstickSoon();
        }

        /// <summary>Usar: mostra o projeto escolhido e, no clique, pede confirmação para construí-lo.</summary>
        void BmUseProject(BuildView v, RaycastHit hit, int bpIdx, bool click)
        {
            var all = BuildBlueprints.All;
            // The index is clamped into the blueprint list and kept in bmBp, so an out-of-range
            // slot shows the first or last blueprint.
            bmBp = Mathf.Clamp(bpIdx, 0, all.Count - 1);
            var bp = all[bmBp];
            Vector3 l = hit.point - v.origin;
            int cx = Mathf.FloorToInt(l.x), cz = Mathf.FloorToInt(l.z);
            // On a top face (normal y above 0.5) the base layer is taken from a point just above
            // the hit; otherwise it is one layer below the hit height.
            int oh = hit.normal.y > .5f ? BuildCore.YhOf(l.y + .01f) : BuildCore.YhOf(l.y) - 1;
            bmOk = true; bmWhy = "";
            int n = 0;
            var need = new Dictionary<int, int>();
            // Walks every blueprint cell after rotation. A cell outside the build area aborts the
            // whole preview, and cells out of bounds or already filled are skipped silently. A
            // player or monster in the lower part of a free cell (0.05 to 0.45 above its floor)
            // also aborts.
            for (int k = 0; k < bp.Count; k++)
            {
                BuildBlueprints.Rot(bmRot, bp.dx[k], bp.dz[k], out int rx, out int rz);
                int x = cx + rx, z = cz + rz, yh = oh + bp.dyh[k];
                if (!BmInArea(v, x + .5f, BuildCore.YOf(yh), z + .5f, out string bwhy)) { bmOk = false; bmWhy = bwhy; break; }
                if (!BuildCore.PosOk(x, yh, z) || BuildCore.VType(ViewGet(v, x, yh, z)) != 0) continue;
                Vector3 wp = v.origin + new Vector3(x, BuildCore.YOf(yh), z);
                if (BmHitsFighter(wp + Vector3.one * .05f, wp + new Vector3(.95f, .45f, .95f))) { bmOk = false; bmWhy = "tem alguém no lugar (jogador ou monstro)"; break; }
                // n counts every free cell, extra decoration parts included, while need tallies
                // block types to take from the backpack and leaves those extra parts out because
                // the anchor places them.
                n++;
                int t = BuildCore.VType(bp.v[k]);
                if (DecoDefs.Part(bp.v[k]) != 0 && BlockDefs.IsDeco(t))
                    continue; // peça extra de decoração: vem junto com a peça âncora
                need[t] = need.TryGetValue(t, out int q) ? q + 1 : 1;
            }
            // With no free cell nothing would be built; the block limit is checked against the
            // plot's current blocks plus n.
            if (bmOk && n == 0) { bmOk = false; bmWhy = "tudo ocupado aqui"; }
            if (bmOk && v.plot.blocks.Count + n > v.plot.MaxBlocks) { bmOk = false; bmWhy = "limite de blocos deste terreno"; }
            // The cost is computed even when an earlier check failed, but a missing unbuyable
            // block only sets the reason when nothing failed before it.
            int cost = BmMissingGold(need, out bool special);
            if (bmOk && special) { bmOk = false; bmWhy = "faltam blocos especiais"; }

            BmGhostProject(v, bp, cx, oh, cz, bmOk);
            if (!click) return;

            if (!bmOk) { Sfx.Play(Snd.Beep, .4f, .7f); Toast("Não dá para construir aqui", bmWhy, C("")); return; }
            // The anchor and rotation are copied now, so the build uses what was previewed even if
            // the cursor or bmRot change while the dialog is open.
            int fx = cx, fyh = oh, fz = cz, frot = bmRot;
            dialog = new Dialog { title = "Construir: " + bp.name, color = BmCol };
            dialog.text = bp.desc + "\n" + n + " blocos."
                + (cost > 0 && !BmFree ? "\nO que falta na mochila sai por <color=#ffd34d>" + cost.ToString("N0") + " Ygras</color>." : "\nVocê já tem todos os blocos.");
            dialog.Add("Construir", () =>
            {
                Close();
                // The dialog can outlive the build session, so the view must still be the active
                // one and still be listed in buildViews.
                if (bmView != v || !buildViews.Contains(v)) { Toast("Não dá para construir agora", "você saiu do modo construção", C("")); return; }
                // Price and special blocks are recomputed from the need gathered at preview time,
                // since gold and backpack may have changed while the dialog was open.
                int cost2 = BmMissingGold(need, out bool special2);
                if (!BmFree && (special2 || Save.gold < cost2)) { Toast("Ygras insuficientes", "faltam " + cost2.ToString("N0") + " Ygras", C("")); return; }
                for (int k = 0; k < bp.Count; k++) // rechecagem: o monstro pode ter chegado enquanto o menu estava aberto
                {
                    BuildBlueprints.Rot(frot, bp.dx[k], bp.dz[k], out int rx, out int rz);
                    Vector3 wp = v.origin + new Vector3(fx + rx, BuildCore.YOf(fyh + bp.dyh[k]), fz + rz);
                    if (BmHitsFighter(wp + Vector3.one * .05f, wp + new Vector3(.95f, .45f, .95f)))
                    { Toast("Não dá para construir agora", "tem alguém no lugar (jogador ou monstro)", C("")); return; }
                }
                if (!BmFree)
                {
                    // Gold pays for what is missing, and then the full need is removed from the
                    // backpack, clamped at zero. For example, needing 10 of a block while holding
                    // 4 pays for 6 and leaves 0.
                    Save.gold -= cost2;
                    foreach (var kv in need) Save.blocks[kv.Key] = Mathf.Max(0, Save.blocks[kv.Key] - kv.Value);
                }
                int built = 0;
                try
                {
                    // Cells are checked for occupancy again at build time and filled ones are
                    // skipped. A plain block keeps its value with the two rotation bits at PTile
                    // replaced by rot.
                    for (int k = 0; k < bp.Count; k++)
                    {
                        BuildBlueprints.Rot(frot, bp.dx[k], bp.dz[k], out int rx, out int rz);
                        int x = fx + rx, z = fz + rz, yh = fyh + bp.dyh[k];
                        if (!BuildCore.PosOk(x, yh, z) || BuildCore.VType(ViewGet(v, x, yh, z)) != 0) continue; // um pé pode ter caído
                        ushort pval = bp.v[k];
                        // Blocks that rotate add the blueprint turn modulo 4, parsed as (VRot +
                        // frot) & 3, e.g. 3 + 2 gives 1; other blocks keep their stored rotation.
                        int rot = BlockDefs.RotatesVal(pval) ? BuildCore.VRot(pval) + frot & 3 : BuildCore.VRot(pval);
                        var dk = DecoDefs.Get(BuildCore.VType(pval));
                        // A decoration spanning several parts is placed as a whole from its part 0
                        // cell. Parts 1 onward must all be free, then every part is written with
                        // its own part index, and each successful op counts toward built.
                        if (dk != null && dk.Parts(DecoDefs.Var(pval)) > 1)
                        {
                            if (DecoDefs.Part(pval) != 0) continue; // as outras peças vêm junto
                            // a peça âncora põe a decoração inteira: só se TODAS as peças estiverem livres
                            int dv = DecoDefs.Var(pval), np = dk.Parts(dv);
                            bool fits = true;
                            for (int d = 1; fits && d < np; d++)
                            {
                                DecoDefs.PartCell(dk, dv, rot, d, x, yh, z, out int ox, out int oy, out int oz);
                                if (!BuildCore.PosOk(ox, oy, oz) || BuildCore.VType(ViewGet(v, ox, oy, oz)) != 0) fits = false;
                            }
                            if (!fits) continue;
                            for (int d = 0; d < np; d++)
                            {
                                DecoDefs.PartCell(dk, dv, rot, d, x, yh, z, out int ox, out int oy, out int oz);
                                if (DoOp(v, new BuildOp(1, BuildCore.Pack(ox, oy, oz), DecoDefs.Make(dk.id, dv, rot, false, d), 0))) built++;
                            }
                        }
                        else if (DoOp(v, new BuildOp(1, BuildCore.Pack(x, yh, z), (ushort)((pval & ~(3 << PTile)) | (rot << PTile)), 0))) built++;
                    }
                }
                catch (System.Exception e) { Debug.LogWarning("[Draziland] construir projeto: " + e); }
                finally
                {
                    // This runs in the finally block, so the queued ops are sent and the world
                    // saved even if building threw part way through.
                    BmTry("mandar o projeto", () =>
                    {
                        FlushOps(v);
                    });
                    WorldSave.Save();
                }
                BmUnstickSoon();
                Sfx.Play(Snd.Anvil, .8f, .95f);
                // built counts successful ops, which can be lower than n when cells became
                // occupied.
                Fx.Banner(bp.name.ToUpperInvariant() + " CONSTRUÍDO(A)!", built + " blocos", BmCol);
                using (NetSync.Scope scope = NetSync.Local())
                    Fx.Ring(v.origin + new Vector3(fx + .5f, BuildCore.YOf(fyh) + .2f, fz + .5f), 1f, BmCol, 40, 9f, .15f, .2f, .8f);
            });
            dialog.Add("Cancelar", Close);
        }

        /// <summary>Quanto sai, em ygras, comprar o que falta de um projeto. special = falta de algo que não se compra.</summary>
        int BmMissingGold(Dictionary<int, int> need, out bool special)
        {
            // For each needed block type, only the shortfall against Save.blocks is priced. A type
            // with no definition, or marked noBuy, sets special and adds nothing.
            special = false; int cost = 0;
            foreach (var kv in need)
            {
                int miss = kv.Value - Save.blocks[kv.Key];
                if (miss <= 0) continue;
                var def = BlockDefs.Get(kv.Key);
                if (def == null || def.noBuy) { special = true; continue; }
                cost += miss * def.price;
            }
            // território (fora de ilha) com NPC do tipo 3 = 25% de desconto nos blocos que faltam
            if (cost > 0 && bmView != null && !bmView.island && bmView.terr >= 0 && WorldTerritories.Get(bmView.terr)?.NpcCount(3) > 0)
                cost = Mathf.RoundToInt(cost * .75f);
            return cost;
        }

        /// <summary>Usar: a enxada, o regador e o saco de sementes direto no terreno (aponte)</summary>
        void BmUseFarm(BuildView v, RaycastHit hit, int kind, int tx, int tyh, int tz, ushort tval,
            int tool, int seed, bool click)
        {
            int tt = BuildCore.VType(tval);
            // get requires a block target hit on its top face with a valid layer; above is the
            // packed key of the cell over it, used to find a crop there.
            bool get = kind == (int)PK.PlaceBlock && hit.normal.y > .5f && tyh >= 0;
            int above = tyh >= 0 ? BuildPlot.Above(BuildCore.Pack(tx, tyh, tz)) : 0;
            v.plot.crops.TryGetValue(above, out BuildCrop tc);
            bool hoe = tool > 0 && BuildTools.Kind(tool) == 3;
            bool wat = tool > 0 && BuildTools.Kind(tool) == 4;
            bool plane = tool > 0 && BuildTools.Tier(tool) >= 2; // enxada/regador de ouro+: 3x3
            // The hoe accepts block types 1, 2 or 39; watering accepts a cell with a crop or of
            // type 34; the seed bag needs type 34 with no crop yet.
            bool ok = get && (hoe ? tt == 1 || tt == 2 || tt == 39 : wat ? tc != null || tt == 34 : tt == 34 && tc == null);
            bmOk = ok;
            bmWhy = ok ? "" : hoe ? "aponte para grama ou terra" : wat ? "aponte para as plantas" : "aponte para a terra arada vazia";
            // The ghost is a type 34 block value lifted 1.01 over the target cell, and it is
            // hidden when the aim is not a top face.
            BmGhostBlock(v, tx, tyh >= 0 ? tyh : 0, tz, BuildCore.Val(34, 7, 0), ok, 1.01f, !get);
            // Hovering stops here; the per-cell checks below run again for each cell of the area.
            if (!click || !get) return;
            if (hoe)
            {
                int done = 0;
                // a walks z and b walks x, over -1..1 with a tier 2 tool or only 0 otherwise.
                for (int a = plane ? -1 : 0; a <= (plane ? 1 : 0); a++) for (int b = plane ? -1 : 0; b <= (plane ? 1 : 0); b++)
                {
                    int x = tx + b, z = tz + a;
                    ushort gv = ViewGet(v, x, tyh, z);
                    int gt = BuildCore.VType(gv);
                    // A cell is tilled only if it is type 1, 2 or 39 with shape 0, layer tyh+2
                    // over it is empty and it is inside the build area. Because of
                    // short-circuiting, DoOp runs only when the other tests pass.
                    if ((gt == 1 || gt == 2 || gt == 39) && BuildCore.VShape(gv) == 0
                        && BuildCore.VType(ViewGet(v, x, tyh + 2, z)) == 0
                        && BmInArea(v, x + .5f, BuildCore.YOf(tyh), z + .5f, out _)
                        && DoOp(v, new BuildOp(1, BuildCore.Pack(x, tyh, z), BuildCore.Val((int)PT.TilledDirt, 0, 0), 0)))
                    { done++; using (NetSync.Scope scope = NetSync.Local()) Fx.Burst(v.origin + new Vector3(x + .5f, BuildCore.YOf(tyh) + 1.05f, z + .5f), BlockDefs.Get(2).top, 6, 2.5f, .1f, .4f, 6f, .6f); }
                }
                // The tool wears once per use that tilled at least one cell, not once per cell.
                if (done > 0) { Sfx.Play(Snd.Mine, .45f, 1.3f); WearTool(tool); BmSwingOnce(); }
                else Toast("Enxada", "use na grama ou na terra (com espaço livre em cima)", C(""));
            }
            else if (wat)
            {
                int done = 0; long now = v.Now;
                for (int a = plane ? -1 : 0; a <= (plane ? 1 : 0); a++) for (int b = plane ? -1 : 0; b <= (plane ? 1 : 0); b++)
                {
                    int ac = BuildPlot.Above(BuildCore.Pack(tx + b, tyh, tz + a));
                    // Only crops that are dry and not yet ready are watered, and done counts those
                    // that WaterCrop accepted.
                    if (v.plot.crops.TryGetValue(ac, out BuildCrop c) && BuildPlot.Dry(c, now) && !HomeFarm.Ready(c, now)
                        && WaterCrop(v, ac)) done++;
                }
                // Queued watering ops are flushed at once. When nothing was watered, the aimed
                // crop's status is shown instead, with its type clamped to 0..7 to index the names
                // and colors.
                if (done > 0) { WearTool(tool); BmSwingOnce(); FlushOps(v); return; }
                if (tc != null) Toast(HomeFarm.Names[Mathf.Clamp((int)tc.type, 0, 7)],
                    HomeFarm.Ready(tc, now) ? "pronta: colha com o botão esquerdo" : "já regada  •  pronta em " + HomeFarm.TimeLeft(tc, now), HomeFarm.Colors[Mathf.Clamp((int)tc.type, 0, 7)]);
            }
            else if (seed >= 0)
            {
                if (tt != 34) { Toast("Plantar", "plante na terra arada (enxada na grama, ou bloco de Terra Arada)", C("")); return; }
                // Planting on an existing crop returns without a message; otherwise the seed is
                // stored in bmSeed before FarmUse runs on the cell above.
                if (tc != null) return;
                bmSeed = seed;
                FarmUse(v, above, null, true);
            }
        }

        /// <summary>Dá um golpe com a ferramenta (animação de uso) no modo construção.</summary>
        void BmSwingOnce()
        {
            // The pose is skipped while the player is busy.
            if (player != null && !player.Busy)
                player.Pose(new Vector3(-120, 5, 0), new Vector3(-35, 10, -10), new Vector3(16, 0, 0), 40f);
        }

        // ------------- destaque do bloco/objeto mirado -------------
        void BmEnsureHighlight()
        {
            // Built once and then reused: twelve thin bars, four per axis at plus or minus 0.51,
            // outline a cube slightly larger than one block.
            if (bmHi != null) return;
            bmHi = new GameObject("BlocoMirado").transform; bmHi.SetParent(root, false);
            for (int ax = 0; ax < 3; ax++) for (int q = 0; q < 4; q++)
            {
                float u = (q & 1) == 0 ? -.51f : .51f, w = (q & 2) == 0 ? -.51f : .51f;
                Vector3 pc, sc;
                if (ax == 0) { pc = new Vector3(0, u, w); sc = new Vector3(1.02f, .035f, .035f); }
                else if (ax == 1) { pc = new Vector3(u, 0, w); sc = new Vector3(.035f, 1.02f, .035f); }
                else { pc = new Vector3(u, w, 0); sc = new Vector3(.035f, .035f, 1.02f); }
                VoxelFactory.Cube(bmHi, pc, sc, Color.white, true, false, false, "v");
            }
            // The crack cube has its collider removed and starts fully transparent; it falls back
            // to the unlit base shader when Sprites/Default is not found.
            var crack = GameObject.CreatePrimitive(PrimitiveType.Cube); // envelope das rachaduras (quebra visível)
            Destroy(crack.GetComponent<Collider>());
            crack.transform.SetParent(bmHi, false); crack.transform.localScale = Vector3.one * 1.01f;
            var sh = Shader.Find("Sprites/Default");
            bmCrackMat = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { color = new Color(0, 0, 0, 0) };
            crack.GetComponent<MeshRenderer>().sharedMaterial = bmCrackMat;
            crack.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            bmCrack = crack.transform;
        }
        void BmHighlight(BuildView v, RaycastHit hit, int kind, int objId, int tx, int tyh, int tz)
        {
            BmEnsureHighlight();
            // A block target puts the outline at the cell center at unit scale.
            if (kind == (int)PK.PlaceBlock && tyh >= 0)
            { bmHi.gameObject.SetActive(true); bmHi.position = v.origin + new Vector3(tx + .5f, BuildCore.YOf(tyh) + .5f, tz + .5f); bmHi.localScale = Vector3.one; return; }
            Transform wt = null;
            if (kind == (int)PK.PlaceObject && v.objGo.TryGetValue(objId, out var og) && og != null) wt = og.transform;
            if (kind == (int)PK.Resource) // recurso no terreno (ex.: uma árvore)
                wt = ResTransform(v, objId);
            if (wt == null) { bmHi.gameObject.SetActive(false); return; }
            // Otherwise the outline is fitted to the combined bounds of the enabled renderers on
            // active objects, at least 0.3 on each axis. With no target or no visible renderer it
            // is hidden.
            var mrs = wt.GetComponentsInChildren<MeshRenderer>();
            bool any = false; Bounds b = default;
            foreach (var m in mrs) if (m.enabled && m.gameObject.activeInHierarchy) { if (!any) { b = m.bounds; any = true; } else b.Encapsulate(m.bounds); }
            if (!any) { bmHi.gameObject.SetActive(false); return; }
            bmHi.gameObject.SetActive(true); bmHi.position = b.center;
            bmHi.localScale = new Vector3(Mathf.Max(.3f, b.size.x), Mathf.Max(.3f, b.size.y), Mathf.Max(.3f, b.size.z));
        }

        /// <summary>Mostra ou esconde na mão a ferramenta de construção</summary>
        void BmHold(bool on, int force = -1)
        {
            if (player == null || player.model == null || player.model.weaponSocket == null) return;
            var ws = player.model.weaponSocket;
            // want is the forced slot when one is given, else BmSlot; -1 means nothing in hand.
            int want = on ? (force >= 0 ? force : BmSlot) : -1;
            // Returns early when the same slot is already shown, either with a model or as slot 0,
            // which has none, so calling this every frame does not rebuild the model.
            if (on && want == bmHeldShown && (bmHeld != null || want == 0) && player.holdingTool) return;
            if (!on && bmHeldShown == -1 && bmHeld == null) return;
            if (bmHeld != null) Destroy(bmHeld);
            bmHeld = null; bmHeldShown = want;
            // Every other child of the right socket, and all of the left socket, are hidden while
            // holding the tool and shown again when releasing it.
            for (int i = 0; i < ws.childCount; i++)
            {
                var ch = ws.GetChild(i);
                if (ch.name == "FerramentaObra") continue;
                ch.gameObject.SetActive(!on);
            }
            if (player.model.weaponSocketL != null)
                for (int i = 0; i < player.model.weaponSocketL.childCount; i++)
                    player.model.weaponSocketL.GetChild(i).gameObject.SetActive(!on);
            player.holdingTool = on;
            // Slot 0 hides the weapons but adds no model.
            if (on && want != 0)
            {
                var piv = VoxelFactory.Pivot(ws, Vector3.zero, "FerramentaObra");
                BmHeldModel(piv, want);
                bmHeld = piv.gameObject;
            }
            // Renderers are collected again because the children of the sockets changed.
            player.model.CollectRenderers();
        }

        /// <summary>Monta o modelo do que vai na mão para o slot escolhido.</summary>
        static void BmHeldModel(Transform pv, int want)
        {
            var tt = BuildTools.SlotType(want); int tid = BuildTools.SlotId(want);
            // Decoration is tested before the generic valid-block case, so decorations get their
            // own model.
            if (tt == 2) BuildTools.BuildModel(pv, tid); // objeto/painel de construção
            else if (tt == 1 && BlockDefs.IsDeco(tid)) DecoHeld(pv, tid); // decoração na mão
            else if (tt == 1 && BlockDefs.Valid(tid)) // bloco na mão
            {
                var bd = BlockDefs.Get(tid);
                Vector3 c = new Vector3(0, 0, .18f);
                VoxelFactory.Cube(pv, c, Vector3.one * .28f, bd.side, bd.glow, false, true, "v");
                VoxelFactory.Cube(pv, c + new Vector3(0, .135f, 0), new Vector3(.285f, .02f, .285f), bd.top, bd.glow, false, true, "v");
                // The block model is a 0.28 cube with a top slab and four edge strips in the side
                // color darkened by a quarter.
                Color sh = Color.Lerp(bd.side, Color.black, .25f);
                foreach (int px in new[] { -1, 1 }) foreach (int pz in new[] { -1, 1 })
                    VoxelFactory.Cube(pv, c + new Vector3(px * .137f, 0, pz * .137f), new Vector3(.012f, .282f, .012f), sh, false, false, false, "v");
            }
            else if (tt == 5) // semente na mão (saco do Tião)
            {
                // The seed type is clamped to 0..7 to index the colors.
                Color sc2 = HomeFarm.Colors[Mathf.Clamp(tid, 0, 7)];
                VoxelFactory.Cube(pv, new Vector3(0, -.02f, .14f), new Vector3(.20f, .20f, .14f), C("d8c49a"), false, false, true, "v");
                VoxelFactory.Cube(pv, new Vector3(0, .10f, .14f), new Vector3(.12f, .05f, .09f), C("c8b088"), false, false, true, "v");
                VoxelFactory.Cube(pv, new Vector3(0, .08f, .14f), new Vector3(.14f, .02f, .11f), C("8a6040"), false, false, true, "v");
                VoxelFactory.Cube(pv, new Vector3(0, -.02f, .21f), new Vector3(.12f, .10f, .01f), sc2, false, false, true, "v");
            }
            else // ferramenta de construção na mão (só visual)
            {
                VoxelFactory.Cube(pv, new Vector3(0, 0, .16f), new Vector3(.26f, .20f, .20f), C("c08a52"), false, false, true, "v"); // cabo
                VoxelFactory.Cube(pv, new Vector3(0, 0, .16f), new Vector3(.04f, .205f, .205f), C("e0503a"), false, false, true, "v");
                VoxelFactory.Cube(pv, new Vector3(0, 0, .16f), new Vector3(.265f, .205f, .04f), C("e0503a"), false, false, true, "v");
                VoxelFactory.Cube(pv, new Vector3(0, .115f, .16f), new Vector3(.09f, .04f, .06f), C("ffe390"), false, false, true, "v"); // luz
            }
        }

        void BmViewModel() { FpViewModel(); }

        // ------ projeção de construção (preview visível ao apontar com uma ferramenta de construção) ------
        Material BmGhostMat(bool ok)
        {
            // Both materials are built on first use and shared by every ghost; render queue 3005
            // draws them after default transparent geometry.
            if (ghostMatOk == null)
            {
                var sh = Shader.Find("Sprites/Default");
                ghostMatOk = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { color = new Color(.5f, 1f, .6f, .45f), renderQueue = 3005 };
                ghostMatBad = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { color = new Color(1f, .4f, .35f, .45f), renderQueue = 3005 };
            }
            return ok ? ghostMatOk : ghostMatBad;
        }
        void BmSetGhost(GameObject go, string sig)
        {
            // The previous ghost is removed first, and colliders and lights are destroyed so the
            // ghost neither catches raycasts nor lights the scene.
            KillGhost();
            // sig records what the ghost was built from, so callers can skip rebuilding it.
            bmGhost = go; bmGhostSig = sig;
            if (go == null) return;
            foreach (var c in go.GetComponentsInChildren<Collider>(true)) Destroy(c);
            foreach (var l in go.GetComponentsInChildren<Light>(true)) Destroy(l);
            foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true)) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        void BmPaint(bool ok)
        {
            if (bmGhost == null) return;
            var mat = BmGhostMat(ok);
            foreach (var mr in bmGhost.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Materials are reassigned only when at least one differs, so repainting with the
                // same result each frame changes nothing.
                var mm = mr.sharedMaterials; bool same = true;
                for (int i = 0; i < mm.Length; i++) if (mm[i] != mat) { mm[i] = mat; same = false; }
                if (!same) mr.sharedMaterials = mm;
            }
        }
        /// <summary>Fantasma de um bloco avulso (vai virar uma decoração, um pé ou outro bloco).</summary>
        void BmGhostBlock(BuildView v, int x, int yh, int z, ushort val, bool ok, float lift = 0f, bool hide = false)
        {
            // The signature covers only shape, rotation and lift, so values that differ only in
            // type reuse the same mesh.
            string sig = "b" + BuildCore.VShape(val) + "_" + BuildCore.VRot(val) + "_" + lift;
            if (bmGhostSig != sig || bmGhost == null)
            {
                WorldGen.MB m = new WorldGen.MB();
                List<Vector3> bx = new List<Vector3>();
                BlockDefs.Boxes(BuildCore.VShape(val), BuildCore.VRot(val), bx);
                // Boxes fills bx with pairs of min and max corners; each box is widened by 0.01
                // and raised by lift.
                for (int i = 0; i + 1 < bx.Count; i += 2)
                    BuildMesher.Box(m, bx[i] - Vector3.one * .01f + Vector3.up * lift, bx[i + 1] + Vector3.one * .01f + Vector3.up * lift, Color.white, Color.white, false);
                var mat = BmGhostMat(ok);
                BmSetGhost(WorldGen.MakeObject(root, "Fantasma", m, new WorldGen.MB(), mat, mat, false), sig);
            }
            // Position and visibility are updated on every call, even when the mesh is reused.
            bmGhost.transform.position = v.origin + new Vector3(x, BuildCore.YOf(yh), z);
            bmGhost.SetActive(!hide);
            BmPaint(ok);
        }
    }
}
