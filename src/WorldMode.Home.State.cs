/*
 * Runs the home island: the sea colour for each theme, a delayed off-screen photo of the island
 * for the portal, seeded scenery on the outer ring, the regrowing resource grove, and the voxel
 * animals for the pens. Gathering runs StartGather, then the GatherCo coroutine, then StopGather,
 * then HarvestRes. HarvestRes records the op, hands out items, swaps the node to its stump,
 * flushes ops and saves. UpdateGrove re-checks every grove once a second, so regrown nodes
 * reappear. gatherNode and gatherView mark the one gather in progress, and homeSnapSeq lets only
 * the newest photo request render.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Ilha do Lar ----
        const float HomeY = -2000f;                 // altura das ilhas do lar, bem abaixo do mundo
        /// <summary>
        /// Warm text colour for the harvest popup here and for the shop cards in the Mestre de
        /// Obras panels.
        /// </summary>
        static readonly Color VendorCol = new Color(0.98f, 0.78f, 0.45f);
        static readonly Color FairCol = new Color(1f, 0.6f, 0.75f);
        /// <summary>
        /// Index-aligned with FairTabIcons: tab i shows FairTabs[i] with icon FairTabIcons[i].
        /// </summary>
        static readonly string[] FairTabs = { "Bichos soltos", "Bichos dos abrigos", "Abrigos" };
        static readonly string[] FairTabIcons = { "heart", "people", "house" };
        static readonly int[] PeekSlots = { 0, 2, 4, 5 };   // postos em volta que recebem ilhas de verdade
        static readonly string[] NpcIslandNames =
        {
            "Ilha do Faroleiro", "Ilha da Pescadora", "Recanto das Gaivotas", "Ilha do Pomar", "Ilha dos Coqueiros",
            "Rochedo do Eremita", "Ilha da Oleira", "Enseada do Moinho", "Ilha das Tartarugas", "Ilha do Apicultor",
            "Baía dos Corais", "Ilha da Lavadeira",
        };
        /// <summary>
        /// One prompt per resource, in the order tree, berry bush, stone, copper stone, crystal
        /// stone.
        /// </summary>
        static readonly string[] ResPrompts =
        {
            "Árvore: cortar (segure o botão ou F)", "Arbusto de frutinhas: colher", "Pedra: quebrar",
            "Pedra de cobre: quebrar", "Pedra de cristal: quebrar",
        };

        Vector3 homeRet;
        bool homeRetSky, homeVisitPending, homeWasSwim;
        float homeEdgeMsgT, homeSplashT, homePeekAskT = -99f;
        int homeUiTab;
        Transform homeAmb;
        bool hasSkyHomePortal, hasGroundHomePortal;
        Vector3 skyHomePortal, groundHomePortal;
        /// <summary>
        /// Each QueueHomeSnap raises this counter, and a pending photo coroutine renders only if
        /// its own number still matches it.
        /// </summary>
        int homeSnapSeq;

        // cor do mar em volta da ilha, por tema (0 prado, 1 praia, 2 neve, 3 outono, 4 primavera)
        Color HomeWaterCol(int th)
        {
            // Theme 0 and any value outside 1..4 fall through to the default (meadow) colour.
            switch (th)
            {
                case 1: return C("2ec4d0");
                case 2: return C("5a8fb8");
                case 3: return C("3a86b0");
                case 4: return C("48b8d8");
                default: return C("3aa6d6");
            }
        }

        // ---- foto da ilha (a que aparece no portal): tirada depois de `delay` s, a última pedida vale ----
        void QueueHomeSnap(float delay)
        {
            // Calls at t=0 and t=1, each with delay 2: the first wakes at t=2, sees seq 1 against
            // counter 2 and quits, and only the second renders, at t=3.
            int seq = ++homeSnapSeq;
            StartCoroutine(HomeSnapCo(seq, delay));
        }

        IEnumerator HomeSnapCo(int seq, float delay)
        {
            yield return new WaitForSeconds(delay);
            var v = homeView;
            // By the time the delay ends the player may have left home, the view may be gone, or
            // the island may not be theirs; in any of these cases no photo is taken.
            if (seq != homeSnapSeq || !inHome || v == null || !v.mine) yield break;
            var go = new GameObject("FotoDaIlha");
            // 512x384 target with a 16-bit depth buffer; both objects are disposed in the finally
            // block.
            var rt = new RenderTexture(512, 384, 16) { name = "FotoDaIlhaRT" };
            try
            {
                // Falls back to HomeNature.R0 when the view has no nature data yet.
                float r = v.nat != null ? v.nat.R : HomeNature.R0;
                // Places the camera to the right, above and in front of the island, scaled by its
                // radius: R=40 gives an offset of (22, 24, -38).
                go.transform.position = v.origin + new Vector3(r * 0.55f, r * 0.6f, -r * 0.95f);
                go.transform.LookAt(v.origin + Vector3.up * 2f);
                var c = go.AddComponent<Camera>();
                // Disabled so Unity never draws it on its own; only the explicit Render call below
                // fills the texture.
                c.enabled = false;
                c.clearFlags = CameraClearFlags.SolidColor;
                c.backgroundColor = new Color(0.45f, 0.72f, 0.95f, 1f);
                // A far plane of 4R keeps the whole island inside the view from this distance.
                c.fieldOfView = 42f; c.nearClipPlane = 0.5f; c.farClipPlane = r * 4f;
                c.targetTexture = rt;
                c.Render();
                // ReadPixels copies from RenderTexture.active, so the target is made active for
                // the copy and the previous one is restored afterwards.
                var prev = RenderTexture.active;
                RenderTexture.active = rt;
                var tex = new Texture2D(rt.width, rt.height, TextureFormat.RGBA32, false) { name = "FotoDaIlha" };
                tex.ReadPixels(new Rect(0f, 0f, rt.width, rt.height), 0, 0, false);
                tex.Apply();
                RenderTexture.active = prev;
                // The previous photo is destroyed before being replaced, so repeated snapshots
                // don't pile up textures.
                if (homeSnapTex != null) Destroy(homeSnapTex);
                homeSnapTex = tex;
            }
            finally
            {
                // The finally block removes the temporary camera and render texture even if
                // rendering throws; only the copied Texture2D survives, in homeSnapTex.
                Destroy(go);
                rt.Release(); Destroy(rt);
            }
        }

        // ---- cenário natural da ilha: árvores e enfeites do tema no anel de fora ----
        void BuildIslandScenery(BuildView v)
        {
            // Needs nature data and a root to hang the scenery on; otherwise nothing is built.
            if (v == null || v.nat == null || v.root == null) return;
            // Rebuilding replaces the old scenery object instead of stacking a second one.
            if (v.scenery != null) Destroy(v.scenery);
            var go = new GameObject("Cenario da Ilha");
            go.transform.SetParent(v.root, false);
            go.transform.position = v.origin;
            v.scenery = go;
            // FNV-1a hash of the plot key (null counts as empty), so the same island always gets
            // the same layout.
            uint h = 2166136261u;
            foreach (char ch in v.key ?? "") h = (h ^ ch) * 16777619u;
            // Clears the sign bit and mixes in the theme, so a theme change reshuffles the layout.
            var r = new System.Random(((int)h & 0x7fffffff) ^ (v.nat.theme * 977));
            int th = v.nat.theme;
            // Islands viewed with peek get non-solid scenery.
            bool solid = !v.peek;
            float R = v.nat.R;
            // buildRec is swapped for a fresh dictionary keyed by the scenery root while this
            // runs, and the caller's dictionary is put back after FlushRec.
            var prevRec = buildRec;
            buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [go.transform] = new List<WorldGen.Box>() };
            // The count grows with plot size: size 2 gives 14 trees and 28 decorations.
            int trees = 8 + v.plot.size * 3, decos = 18 + v.plot.size * 5;
            var taken = new List<Vector2>();
            // Stops once every piece is placed or after 600 attempts, so a crowded island can end
            // up with fewer pieces.
            for (int n = 0, tries = 0; n < trees + decos && tries < 600; tries++)
            {
                float ang = (float)r.NextDouble() * Mathf.PI * 2f;
                // R=40 puts each piece between 22 and 35 units from the centre.
                float rad = Mathf.Lerp(R * 0.55f, R - 5f, (float)r.NextDouble());   // o miolo fica livre para construir
                float x = Mathf.Cos(ang) * rad, z = Mathf.Sin(ang) * rad;
                if (HomeNature.Reserved(x, z)) continue;
                // Surface height of the column under the candidate point.
                int top = v.nat.Top(Mathf.FloorToInt(x), Mathf.FloorToInt(z));
                if (top <= 1) continue;                                              // praia e água
                var p2 = new Vector2(x, z);
                bool free = true;
                // Keeps pieces at least 3 units apart (squared distance 9).
                foreach (var t in taken) if ((t - p2).sqrMagnitude < 9f) { free = false; break; }
                // Also keeps 4 units of space (squared 16) around every object the player has
                // placed.
                if (free) foreach (var o in v.plot.objs)
                        if ((new Vector2(BuildCore.OX(o.pos), BuildCore.OZ(o.pos)) - p2).sqrMagnitude < 16f) { free = false; break; }
                // Skips cells where the player already has a block at surface height.
                if (free && v.plot.blocks.ContainsKey(BuildCore.Pack(Mathf.FloorToInt(x), BuildCore.YhOf(top), Mathf.FloorToInt(z)))) free = false;
                if (!free) continue;
                taken.Add(p2);
                var at = new Vector3(x, top, z);
                // The first `trees` successful spots become trees and the rest become decorations.
                if (n < trees) SceneTree(go.transform, at, th, r, solid);
                else SceneDeco(go.transform, at, th, r, solid);
                n++;
            }
            FlushRec();
            buildRec = prevRec;
            // Records the signature of the inputs this scenery was built from.
            v.sceneSig = SceneSig(v);
        }

        // ---- bosque de recursos (árvores, arbustos e pedras que voltam com o tempo) ----
        ResNode gatherNode;
        /// <summary>
        /// gatherNode and gatherView are set only while a gather is running; StopGather clears
        /// them.
        /// </summary>
        BuildView gatherView;
        /// <summary>
        /// groveGatherT counts the seconds gathered and groveGatherNeed the seconds required;
        /// groveT counts down to the next grove refresh.
        /// </summary>
        float groveGatherT, groveGatherNeed, groveT;

        /// <summary>
        /// Linear search of the view's node list; returns null when the view has no grove or no
        /// node with that index.
        /// </summary>
        ResNode ResOf(BuildView v, int idx)
        {
            if (v == null || !resNodes.TryGetValue(v, out var list)) return null;
            foreach (var n in list) if (n.idx == idx) return n;
            return null;
        }

        // pronto para colher: nunca colhido, ou a volta dele termina em até 5 s (a mesma folga de BuildPlot)
        bool ResAvailable(BuildView v, int idx)
        {
            if (v == null || v.plot == null) return false;
            // plot.res holds each node's regrow time. With Now=100, a node due at 104 is already
            // available, and one due at 106 is not.
            return !v.plot.res.TryGetValue(idx, out long at) || at <= v.Now + 5;
        }

        /// <summary>
        /// Null when the node or its transform is missing.
        /// </summary>
        Transform ResTransform(BuildView v, int idx) => ResOf(v, idx)?.t;

        Color ResColor(BuildView v, int idx)
        {
            var n = ResOf(v, idx);
            // A missing node falls back to kind 2, so it gets the stone colour.
            switch (n != null ? n.kind : 2)
            {
                case 0: return C("8a6040");
                case 1: return C("3a7a44");
                case 3: return C("e8834a");
                case 4: return C("5acbe0");
                default: return C("9a9690");
            }
        }

        // a ferramenta certa: machado nas árvores, picareta nas pedras; o arbusto é à mão
        static int ResToolKind(int kind) => kind == 0 ? BuildTools.Axe : kind == 1 ? -1 : BuildTools.Pick;

        float ResTime(BuildView v, int idx, int tool)
        {
            var n = ResOf(v, idx);
            int kind = n != null ? n.kind : 2;
            // Base seconds: tree 2.6, bush 1.2, stone 3, and 3.6 for kind 3 and above.
            float t = kind == 0 ? 2.6f : kind == 1 ? 1.2f : kind == 2 ? 3f : 3.6f;
            int want = ResToolKind(kind);
            if (want >= 0)
            {
                // The right tool divides the time by its tier speed; the wrong tool or no tool
                // multiplies it by 1.8. A stone with no tool takes 3 × 1.8 = 5.4 s, and the bush
                // skips this step.
                if (BuildTools.IsTool(tool) && BuildTools.Kind(tool) == want) t /= BuildTools.Speed[BuildTools.Tier(tool)];
                else t *= 1.8f;
            }
            // Free build mode cuts the time to 35%.
            return t * (BmFree ? 0.35f : 1f);
        }

        // colheu: marca a volta no terreno e entrega o que saiu
        void HarvestRes(BuildView v, int idx, int tool)
        {
            var n = ResOf(v, idx);
            // Availability is checked again because the node may have been taken or regrown while
            // the gather ran.
            if (n == null || !ResAvailable(v, idx)) return;
            if (!CanBuildView(v, out string why)) { Toast("Bosque de recursos", why, C("ffd37f")); return; }
            // If the op is refused, nothing is handed out.
            if (!DoOp(v, new BuildOp(BuildCore.OpRes, idx, n.kind, 0))) return;
            var got = new System.Text.StringBuilder();
            // Local helpers that add to the save and append "+q name" to the popup text, separated
            // by bullets.
            void Block(int id, int q) { Save.blocks[id] += q; got.Append(got.Length > 0 ? "  •  " : "").Append('+').Append(q).Append(' ').Append(BlockDefs.Name(id)); }
            void Mat(int id, int q) { Save.mats[id] += q; got.Append(got.Length > 0 ? "  •  " : "").Append('+').Append(q).Append(' ').Append(Materials.Names[id]); }
            switch (n.kind)
            {
                // A tree gives 3–5 oak logs and 2 leaves, plus a 30% chance of one material.
                case 0: Block(BlockDefs.LogOak, 3 + farmRng.Next(3)); Block(BlockDefs.Leaves, 2); if (farmRng.NextDouble() < 0.3) Mat(22, 1); break;
                // A bush adds 2–4 to harvest slot 3.
                case 1: Save.harvest[3] += 2 + farmRng.Next(3); got.Append("+frutinhas  •  ").Append(HomeFarm.Names[3]); break;
                // A plain stone gives 4–6 stone and 2 cobblestone; kind 3 gives 3 stone and 1–2 of
                // a material; any other kind gives 3 stone and 1 material.
                case 2: Block(BlockDefs.Stone, 4 + farmRng.Next(3)); Block(BlockDefs.Cobble, 2); break;
                case 3: Block(BlockDefs.Stone, 3); Mat(12, 1 + farmRng.Next(2)); break;
                default: Block(BlockDefs.Stone, 3); Mat(9, 1); break;
            }
            int want = ResToolKind(n.kind);
            // Only the matching tool wears down; a wrong tool or bare hands costs nothing.
            if (want >= 0 && BuildTools.IsTool(tool) && BuildTools.Kind(tool) == want) WearTool(tool);
            // Without a transform, the position is rebuilt from the view origin plus the node's
            // local offset.
            Vector3 pos = n.t != null ? n.t.position : v.origin + n.local;
            Sfx.Play(n.kind == 0 ? Snd.Chop : n.kind == 1 ? Snd.Harvest : Snd.Mine, 0.7f, 1f, 0f);
            using (NetSync.Local()) Fx.Burst(pos + Vector3.up * 1.2f, ResColor(v, idx), 18, 4f, 0.14f, 0.6f, 6f, 0.6f);
            Fx.Text(got.ToString(), pos + Vector3.up * 2.6f, VendorCol, 0.7f, 1.4f);
            // Refreshing swaps the node to its stump right away; the pending ops are then flushed
            // and the save is written.
            RefreshGrove(v, false);
            FlushOps(v);
            WorldSave.Save();
        }

        // mostra o modelo cheio ou o toco de cada recurso conforme a volta dele
        void RefreshGrove(BuildView v, bool force)
        {
            if (v == null || !resNodes.TryGetValue(v, out var list)) return;
            foreach (var n in list)
            {
                // Nodes without both a full model and a stump model are left alone.
                if (n.full == null || n.stump == null) continue;
                bool av = ResAvailable(v, n.idx);
                // Visibility is toggled only when it disagrees with availability, unless force is
                // set.
                if (force || n.full.gameObject.activeSelf != av)
                {
                    n.full.gameObject.SetActive(av);
                    n.stump.gameObject.SetActive(!av);
                }
            }
        }

        // a cada segundo, o que voltou a crescer aparece de novo
        void UpdateGrove(Vector3 pp)
        {
            // Ticks every frame but refreshes every grove only about once per second.
            groveT -= Time.deltaTime;
            if (groveT > 0f) return;
            groveT = 1f;
            foreach (var v in resNodes.Keys) RefreshGrove(v, false);
        }

        // F num recurso fora do modo construção: colhe com a melhor ferramenta que você tem
        void StartGather(BuildView v, ResNode n)
        {
            // Only one gather at a time, and never during build mode, mining, chopping or a node
            // gather.
            if (player == null || v == null || n == null || gatherNode != null || nodeGatherId != null || BmOn || mining || chopping) return;
            if (!ResAvailable(v, n.idx)) return;
            if (!CanBuildView(v, out string why)) { Toast("Bosque de recursos", why, C("ffd37f")); return; }
            StopEmote();
            // Set before the coroutine starts, so a second F press is rejected by the guard above.
            gatherNode = n; gatherView = v;
            StartCoroutine(GatherCo(v, n));
        }

        IEnumerator GatherCo(BuildView v, ResNode n)
        {
            int want = ResToolKind(n.kind);
            // BestTool picks the player's best tool of the kind needed; the bush uses 0, meaning
            // bare hands.
            int tool = want >= 0 ? BestTool(want) : 0;
            BmHold(true, tool > 0 ? BuildTools.Slot(2, tool) : 0);
            groveGatherT = 0f;
            // The duration is fixed when the gather starts.
            groveGatherNeed = ResTime(v, n.idx, tool);
            Vector3 from = player.transform.position, pos = n.t != null ? n.t.position : v.origin + n.local;
            // The starting HP is kept so that losing more than 0.5 HP cancels the gather.
            float hp0 = player.hp, swing = 0f;
            bool ok = true;
            while (groveGatherT < groveGatherNeed)
            {
                // Cancels if another gather took over, the player died or got hurt, moved more
                // than 1.6 units from the start, opened a dialog, or the node stopped being
                // available.
                if (gatherNode != n || player == null || !player.IsAlive || player.hp < hp0 - 0.5f
                    || (player.transform.position - from).magnitude > 1.6f || dialog != null || !ResAvailable(v, n.idx)) { ok = false; break; }
                Vector3 face = Combat.Flat(pos - player.transform.position);
                if (face.sqrMagnitude > 0.01f) player.facing = face.normalized;
                float dt = Time.deltaTime;
                groveGatherT += dt; swing += dt;
                // Phase within a 0.34 s swing cycle, from 0 to 1.
                float ph = Mathf.Repeat(swing, 0.34f) / 0.34f;
                // The bush keeps one reaching pose; the other kinds wind up for the first 45% of
                // the cycle and then strike.
                if (!player.Busy)
                {
                    if (n.kind == 1) player.Pose(new Vector3(-80f, 10f, 0f), new Vector3(-70f, -10f, 0f), new Vector3(18f, 0f, 0f), 24f);
                    else if (ph < 0.45f) player.Pose(new Vector3(-150f, 8f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(-10f, 0f, 0f), 26f);
                    else player.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-35f, 12f, -8f), new Vector3(24f, 0f, 0f), 48f);
                }
                // True on the first frame of each cycle, giving one burst and one sound per swing.
                if (Mathf.Repeat(swing, 0.34f) < dt)
                {
                    using (NetSync.Local()) Fx.Burst(pos + Vector3.up * 0.8f, ResColor(v, n.idx), 5, 3f, 0.09f, 0.4f, 8f, 0.6f);
                    Sfx.Play(n.kind == 0 ? Snd.Chop : n.kind == 1 ? Snd.Harvest : Snd.Mine, 0.4f, 0.9f + Random.value * 0.3f, 0f);
                }
                yield return null;
            }
            // If something else already called StopGather, gatherNode no longer matches: this
            // coroutine then neither cleans up nor harvests, and shows no message.
            bool mine = gatherNode == n;
            if (mine) StopGather();
            if (ok && mine) HarvestRes(v, n.idx, tool);
            else if (!ok && player != null) Fx.Text("coleta interrompida", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.7f, 0.6f), 0.7f, 1f);
        }

        void StopGather()
        {
            gatherNode = null; gatherView = null;
            groveGatherT = 0f; groveGatherNeed = 0f;
            // Restores the held slot, keeping the current build-mode state.
            BmHold(BmOn, -1);
            // The pose is cleared only if the player has one and isn't busy with another action.
            if (player != null && player.hasPose && !player.Busy) player.ClearPose();
        }

        // ---- bichos dos abrigos e da feira ----
        static readonly string[] AnimalNames = { "Galinha", "Vaca", "Ovelha", "Porco", "Abelhas", "Cabra", "Pato", "Coelho", "Cavalo" };
        /// <summary>
        /// Walking speed for each animal, index-aligned with AnimalNames.
        /// </summary>
        static readonly float[] AnimalSpeed = { 1.2f, 0.8f, 0.9f, 1f, 1.5f, 1.1f, 1f, 1.6f, 1.3f };

        // o bicho (0 galinha ... 7 coelho, 8 cavalo) dentro de `parent`; id = semente do passo dele
        FarmAnimal MakeAnimal(Transform parent, int kind, int id)
        {
            // Out-of-range kinds are clamped to a valid animal.
            int k = Mathf.Clamp(kind, 0, AnimalNames.Length - 1);
            var t = new GameObject("Bicho_" + AnimalNames[k]).transform;
            t.SetParent(parent, false);
            var body = VoxelFactory.Pivot(t, Vector3.zero, "Body");
            // Phase comes from the low 10 bits of id, times 0.37, so animals in the same pen move
            // out of step in a repeatable way; the idle timer is random.
            var a = new FarmAnimal { kind = k, t = t, body = body, speed = AnimalSpeed[k], phase = (id & 1023) * 0.37f, timer = Random.Range(0.5f, 2.5f) };
            void B(Transform p, Vector3 c, Vector3 s, string hex) => VoxelFactory.Cube(p, c, s, C(hex), false, false, true);
            // Places four legs at (±x, ±z); with z=0 the front and back pairs overlap, leaving two
            // visible legs.
            void Legs(float x, float z, float h, float w, string hex)
            { foreach (float sx in new[] { -x, x }) foreach (float sz in new[] { -z, z }) B(body, new Vector3(sx, h / 2f, sz), new Vector3(w, h, w), hex); }
            switch (k)
            {
                // Chicken and duck share the body; the duck gets a longer orange beak, and only
                // the chicken gets a comb.
                case 0: case 6:   // galinha, pato
                {
                    string main = k == 0 ? "f4f0e8" : "f8f8f0";
                    B(body, new Vector3(0f, 0.3f, 0f), new Vector3(0.3f, 0.26f, 0.4f), main);
                    B(body, new Vector3(0f, 0.36f, -0.22f), new Vector3(0.2f, 0.2f, 0.1f), main);
                    a.head = VoxelFactory.Pivot(body, new Vector3(0f, 0.5f, 0.18f), "Head");
                    B(a.head, Vector3.zero, new Vector3(0.18f, 0.2f, 0.18f), main);
                    B(a.head, new Vector3(0f, 0f, 0.12f), new Vector3(0.08f, 0.05f, k == 0 ? 0.08f : 0.14f), k == 0 ? "f2b43a" : "ff9a2a");
                    if (k == 0) B(a.head, new Vector3(0f, 0.13f, 0.02f), new Vector3(0.05f, 0.07f, 0.12f), "e03a2a");
                    Legs(0.07f, 0f, 0.17f, 0.04f, k == 0 ? "f2b43a" : "ff9a2a");
                    break;
                }
                // Three small bees, plus an empty Head pivot so a.head is set for every kind.
                case 4:           // abelhas: enxame voando em volta da colmeia
                {
                    for (int i = 0; i < 3; i++)
                    {
                        var bee = VoxelFactory.Pivot(body, new Vector3((i - 1) * 0.25f, (i % 2) * 0.15f, (i % 2) * 0.2f), "Abelha");
                        B(bee, Vector3.zero, new Vector3(0.1f, 0.1f, 0.16f), "f2c83a");
                        B(bee, new Vector3(0f, 0f, -0.02f), new Vector3(0.11f, 0.11f, 0.04f), "2a2830");
                        B(bee, new Vector3(0f, 0.07f, 0f), new Vector3(0.16f, 0.02f, 0.06f), "e8f4ff");
                    }
                    a.head = VoxelFactory.Pivot(body, Vector3.zero, "Head");
                    break;
                }
                case 7:           // coelho
                {
                    B(body, new Vector3(0f, 0.2f, 0f), new Vector3(0.24f, 0.22f, 0.34f), "d8c8b0");
                    a.head = VoxelFactory.Pivot(body, new Vector3(0f, 0.32f, 0.18f), "Head");
                    B(a.head, Vector3.zero, new Vector3(0.18f, 0.17f, 0.17f), "d8c8b0");
                    foreach (float ex in new[] { -0.05f, 0.05f }) B(a.head, new Vector3(ex, 0.16f, -0.02f), new Vector3(0.04f, 0.18f, 0.05f), "e8dcc8");
                    B(body, new Vector3(0f, 0.24f, -0.19f), new Vector3(0.08f, 0.08f, 0.06f), "ffffff");
                    break;
                }
                default:          // quadrúpedes: vaca, ovelha, porco, cabra, cavalo
                {
                    // Body length and height: cow and horse 1.3 long, pig 0.8, the rest 0.85.
                    // Heights are cow 0.7, horse 0.9, pig 0.45, others 0.55.
                    float L = k == 1 || k == 8 ? 1.3f : k == 3 ? 0.8f : 0.85f;
                    float H = k == 1 ? 0.7f : k == 8 ? 0.9f : k == 3 ? 0.45f : 0.55f;
                    string main = k == 1 ? "f4f0ea" : k == 2 ? "3a3430" : k == 3 ? "f0a8a8" : k == 5 ? "c8b8a0" : "8a5a34";
                    // Legs are 0.8H tall, and the torso is centred 0.35H above them.
                    Legs(L * 0.28f, L * 0.32f, H * 0.8f, 0.14f, k == 3 ? "e89a9a" : k == 8 ? "5a3a22" : "3a3430");
                    B(body, new Vector3(0f, H * 0.8f + H * 0.35f, 0f), new Vector3(L * 0.62f, H * 0.7f, L), main);
                    if (k == 1) { B(body, new Vector3(0.2f, H * 1.2f, 0.1f), new Vector3(0.25f, 0.2f, 0.3f), "2a2830"); B(body, new Vector3(-0.22f, H * 1.05f, -0.3f), new Vector3(0.2f, 0.2f, 0.25f), "2a2830"); }
                    // The sheep's fleece sits on its own pivot, kept in a.wool.
                    if (k == 2) { a.wool = VoxelFactory.Pivot(body, new Vector3(0f, H * 1.15f, 0f), "La"); B(a.wool, Vector3.zero, new Vector3(L * 0.75f, H * 0.85f, L * 0.95f), "f2f0ea"); }
                    if (k == 8) B(body, new Vector3(0f, H * 1.7f, L * 0.3f), new Vector3(0.1f, 0.3f, 0.5f), "3a2418");   // crina
                    // The horse's head sits higher (1.8H) to clear its mane.
                    a.head = VoxelFactory.Pivot(body, new Vector3(0f, H * (k == 8 ? 1.8f : 1.4f), L * 0.52f), "Head");
                    B(a.head, new Vector3(0f, 0f, 0.12f), new Vector3(0.32f, 0.3f, k == 8 ? 0.5f : 0.34f), k == 2 ? "3a3430" : main);
                    if (k == 3) B(a.head, new Vector3(0f, -0.03f, 0.31f), new Vector3(0.16f, 0.12f, 0.06f), "e89a9a");
                    if (k == 5 || k == 1) foreach (float hx in new[] { -0.1f, 0.1f }) B(a.head, new Vector3(hx, 0.2f, 0.05f), new Vector3(0.05f, 0.14f, 0.05f), k == 5 ? "8a8478" : "e8dcc4");
                    break;
                }
            }
            return a;
        }

        // ração dos abrigos: a colheita que o bicho come (HomeAnimals.Feed = colheita, porção)
        static string FeedText(int pen, int portions)
        {
            // Each Feed entry is {harvest index, amount per portion}. With f={2,3} and 2 portions
            // the text reads "6 " plus the name of harvest 2. Pen and harvest indices are clamped.
            int[] f = HomeAnimals.Feed[Mathf.Clamp(pen, 0, HomeAnimals.Feed.Length - 1)];
            return (f[1] * portions) + " " + HomeFarm.Names[Mathf.Clamp(f[0], 0, HomeFarm.Names.Length - 1)];
        }

        static string RationText(int portions) => portions + (portions == 1 ? " Ração" : " Rações");
    }
}
