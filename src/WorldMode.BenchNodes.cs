/*
 * Provides the crafting-bench recipes, the daily gather nodes inside territory build zones,
 * special block rewards, build chat commands and the opening and closing of build views for
 * WorldMode. The recipe list is built once from BaseBench plus costed decorations. BenchTimes says
 * how many crafts the stock allows, and BenchMake spends the ingredients and credits the output.
 * UpdateTerritoryViews opens and closes territory views on a one-second timer and places up to
 * three nodes per view with BuildTerritoryNodes. Each node's Interactable starts NodeGatherCo,
 * which calls CollectNode if the gather is not interrupted; both share Save.nodeDay,
 * Save.nodesUsed and the nodeGatherId busy flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        /// <summary>
        /// Builds the list on first access and caches it in benchList, so every later call returns
        /// the same list and ignores any later change to DecoDefs.All.
        /// </summary>
        static List<BenchRecipe> BenchRecipes {
            get {
                if (benchList != null) return benchList;
                benchList = new List<BenchRecipe>(BaseBench);
                foreach (DecoType deco in DecoDefs.All) {
                    // A decoration with no block cost and no materials gets no recipe.
                    if (deco.cost.Length == 0 && deco.mats.Length == 0) continue;
                    // The category index is clamped, so an out-of-range cat maps to the first or
                    // last entry of Cats, and an outN of 0 or less still yields 1 item.
                    benchList.Add(new BenchRecipe {
                        group = BlockDefs.Cats[Mathf.Clamp(deco.cat, 0, BlockDefs.Cats.Length - 1)],
                        outType = deco.id, outN = Mathf.Max(1, deco.outN), blocks = deco.cost, mats = deco.mats
                    });
                }
                return benchList;
            }
        }

        /// <summary>
        /// Ingredient arrays are flat (id, count) pairs, and an odd trailing element is ignored by
        /// the i + 1 test. Materials come first, then blocks, then crops, each written as "count
        /// name" and joined by " + ". For example, mats {3,2} and blocks {5,4} give "2 &lt;material
        /// 3&gt; + 4 &lt;block 5&gt;".
        /// </summary>
        static string BenchNeed(BenchRecipe r) {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < r.mats.Length; i += 2) {
                if (sb.Length > 0) sb.Append(" + ");
                sb.Append(r.mats[i + 1]).Append(' ').Append(Materials.Names[r.mats[i]]);
            }
            for (int i = 0; i + 1 < r.blocks.Length; i += 2) {
                if (sb.Length > 0) sb.Append(" + ");
                sb.Append(r.blocks[i + 1]).Append(' ').Append(BlockDefs.Name(r.blocks[i]));
            }
            for (int i = 0; i + 1 < r.crops.Length; i += 2) {
                if (sb.Length > 0) sb.Append(" + ");
                sb.Append(r.crops[i + 1]).Append(' ').Append(HomeFarm.Names[r.crops[i]]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Takes the minimum, over every ingredient pair, of stock divided by the required count,
        /// using integer division. For example, 7 of a material needing 2 gives 3, and 5 of a block
        /// needing 4 gives 1, so the result is 1. A recipe with no pairs leaves times at
        /// int.MaxValue and returns 0.
        /// </summary>
        int BenchTimes(BenchRecipe r) {
            int times = int.MaxValue;
            for (int i = 0; i + 1 < r.mats.Length; i += 2) times = Mathf.Min(times, Save.mats[r.mats[i]] / r.mats[i + 1]);
            for (int i = 0; i + 1 < r.blocks.Length; i += 2) times = Mathf.Min(times, Save.blocks[r.blocks[i]] / r.blocks[i + 1]);
            for (int i = 0; i + 1 < r.crops.Length; i += 2) times = Mathf.Min(times, Save.harvest[r.crops[i]] / r.crops[i + 1]);
            return times == int.MaxValue ? 0 : times;
        }

        /// <summary>
        /// Subtracts count × times for each pair and adds outN × times of outType to Save.blocks.
        /// It checks nothing itself, so callers keep stock non-negative by passing times no larger
        /// than BenchTimes returns.
        /// </summary>
        void BenchMake(BenchRecipe r, int times) {
            for (int i = 0; i + 1 < r.mats.Length; i += 2) Save.mats[r.mats[i]] -= r.mats[i + 1] * times;
            for (int i = 0; i + 1 < r.blocks.Length; i += 2) Save.blocks[r.blocks[i]] -= r.blocks[i + 1] * times;
            for (int i = 0; i + 1 < r.crops.Length; i += 2) Save.harvest[r.crops[i]] -= r.crops[i + 1] * times;
            Save.blocks[r.outType] += r.outN * times;
        }

        void OpenBench(string group = null) {
            OpenBuildInv(5);
        }

        /// <summary>
        /// Shifts the clock back by 10800 before dividing by 86400, so the day number changes 10800
        /// units after each multiple of 86400. For example, Now() = 97199 gives day 0 and Now() =
        /// 97200 gives day 1. Node daily limits compare against this value.
        /// </summary>
        static int BuildDay => (int)((BuildCore.Now() - 10800L) / 86400L);

        /// <summary>
        /// The object is named from NodeNames with kind clamped and placed at world position p. The
        /// System.Random is seeded, so the same seed always produces the same layout. Rf draws in a
        /// fixed order, and reordering calls changes the look of every existing node.
        /// </summary>
        void BuildNodeModel(Transform parent, Vector3 p, int kind, int seed) {
            Transform node = new GameObject(NodeNames[Mathf.Clamp(kind, 0, NodeNames.Length - 1)]).transform;
            node.SetParent(parent, false);
            node.position = p;
            var rng = new System.Random(seed);
            float Rf(float lo, float hi) { return lo + (float)rng.NextDouble() * (hi - lo); }
            // Kind 1 places three item models on a 2.2 radius, about 2.1 radians apart plus up to
            // 0.6 of jitter. It returns early and never touches buildRec or FlushRec.
            if (kind == 1) {
                int[] trees = { 0, 2, 0 };
                for (int i = 0; i < 3; i++) {
                    float a = i * 2.1f + Rf(0f, 0.6f);
                    Transform tree = new GameObject("Arvore").transform;
                    tree.SetParent(node, false);
                    tree.localPosition = new Vector3(Mathf.Cos(a) * 2.2f, 0f, Mathf.Sin(a) * 2.2f);
                    BuildItemModel(tree, trees[i], true);
                }
                return;
            }
            // buildRec is replaced by a fresh dictionary holding an empty list for this node
            // before the HC calls, and FlushRec is called once after them.
            buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [node] = new List<WorldGen.Box>() };
            Color main, alt;
            switch (kind) {
                case 0: main = C("9a9690"); alt = C("7c7872"); break;
                case 2: main = C("b8866a"); alt = C(""); break;
                case 3: main = C(""); alt = C("d8c088"); break;
                default: main = C(""); alt = C("aee0ff"); break;
            }
            // Box 0 is the centred, larger rock (1.4–1.8). Boxes 1–6 sit 0.8–2 out along angle i ×
            // 0.9 and are smaller. Kind 0 boxes are 0.8–1.3 × size tall, while other kinds are
            // flat at 0.45 × size. The centre is h/2 up so each box rests on the node's base, and
            // even and odd indices alternate main and alt colours.
            for (int i = 0; i < 7; i++) {
                float a = i * 0.9f;
                float dist = i == 0 ? 0f : Rf(0.8f, 2f);
                float size = i == 0 ? Rf(1.4f, 1.8f) : Rf(0.6f, 1.1f);
                float h = kind == 0 ? size * Rf(0.8f, 1.3f) : size * 0.45f;
                HC(node, new Vector3(Mathf.Cos(a) * dist, h / 2f, Mathf.Sin(a) * dist), new Vector3(size, h, size * Rf(0.8f, 1.1f)), i % 2 == 0 ? main : alt, false, i == 0, true);
            }
            // Kind 0 gets four extra thin details; kind 2 a low base slab; kind 3 four small cubes
            // scattered within ±1.5 of the centre.
            if (kind == 0) {
                HC(node, new Vector3(0.5f, 0.9f, -0.75f), new Vector3(0.25f, 0.2f, 0.06f), C("d8834a"), true, false, true);
                HC(node, new Vector3(-0.4f, 1.2f, -0.7f), new Vector3(0.2f, 0.25f, 0.06f), C(""), false, false, true);
                HC(node, new Vector3(1.3f, 0.5f, -0.8f), new Vector3(0.08f, 1f, 0.08f), C(""), false, false, true);
                HC(node, new Vector3(1.3f, 1f, -0.8f), new Vector3(0.6f, 0.1f, 0.1f), C(""), false, false, true);
            }
            if (kind == 2) HC(node, new Vector3(0f, 0.05f, 0f), new Vector3(2.4f, 0.1f, 2f), C("6a5040"), false, false, true);
            if (kind == 3) {
                for (int i = 0; i < 4; i++)
                    HC(node, new Vector3(Rf(-1.5f, 1.5f), 0.08f, Rf(-1.5f, 1.5f)), Vector3.one * 0.16f, C(i % 2 == 0 ? "ffe8e0" : "ffb8a8"), false, false, true);
            }
            FlushRec();
        }

        /// <summary>
        /// The node can be used only while no gather is running (nodeGatherId is null), and use
        /// starts NodeGatherCo. The Interactable is stored in nodeIts here, and BuildTerritoryNodes
        /// also adds it to interactables and v.extraIts.
        /// </summary>
        Interactable NodeInteractable(string id, int kind, Vector3 pos, BuildView v) {
            var it = new Interactable {
                pos = pos, radius = 3.4f,
                prompt = NodeNames[Mathf.Clamp(kind, 0, NodeNames.Length - 1)] + ": coletar (volta todo dia)",
                available = () => nodeGatherId == null,
                use = () => { StartCoroutine(NodeGatherCo(id, kind, pos, v)); }
            };
            nodeIts.Add(it);
            return it;
        }

        IEnumerator NodeGatherCo(string id, int kind, Vector3 pos, BuildView v) {
            // Refuses to start while another gather, gatherNode, mining or chopping is active, or
            // if the player or view is gone.
            if (player == null || v == null || nodeGatherId != null || gatherNode != null || mining || chopping) yield break;
            // On islands only the owner (v.mine) may gather; outside islands CanBuildView must
            // allow it and supplies the refusal text.
            if (v.island && !v.mine) { Toast(NodeNames[kind], "a coleta é do dono da ilha", C("")); yield break; }
            string why;
            if (!v.island && !CanBuildView(v, out why)) { Toast(NodeNames[kind], why, C("")); yield break; }
            int day = BuildDay;
            // The first check on a new BuildDay clears the whole used list, so every node becomes
            // available again.
            if (Save.nodeDay != day) { Save.nodeDay = day; Save.nodesUsed.Clear(); }
            // Island nodes are keyed "i:" + id without the view key, and territory nodes v.key +
            // ":" + id. For example, node "1" in view "ter:4" becomes "ter:4:1". CollectNode
            // repeats this check and records the key once the wait ends.
            if (Save.nodesUsed.Contains((v.island ? "i:" : v.key + ":") + id)) {
                Toast(NodeNames[kind], "já coletado hoje  •  volta amanhã", C(""));
                yield break;
            }
            StopEmote();
            // Kind 0 asks for tool class 0, kind 1 for class 1 and kinds 2 and up for class 2.
            // Owning a tool shortens the gather from 2.8 to 1.8 seconds.
            int toolKind = kind == 0 ? 0 : kind == 1 ? 1 : 2;
            int tool = BestTool(toolKind);
            BmHold(true, tool > 0 ? BuildTools.Slot(2, tool) : 0);
            // Setting nodeGatherId blocks the Interactable and any new NodeGatherCo, and makes
            // DrawNodeGatherBar visible until it is cleared below.
            nodeGatherId = id;
            nodeGatherKind = kind;
            nodeGatherT = 0f;
            nodeGatherNeed = tool > 0 ? 1.8f : 2.8f;
            Vector3 from = player.transform.position;
            float hp0 = player.hp;
            float swing = 0f;
            Color chip = kind == 1 ? C("8a6040") : kind == 2 ? C("b07850") : kind == 3 ? C("") : kind == 4 ? C("") : C("");
            bool ok = true;
            while (nodeGatherT < nodeGatherNeed) {
                // The gather is cancelled if the player is missing or dead, has lost more than 0.5
                // hp, has moved over 1.6 units from the start point, or a dialog has opened.
                if (player == null || !player.IsAlive || player.hp < hp0 - 0.5f || (player.transform.position - from).magnitude > 1.6f || dialog != null) {
                    ok = false;
                    break;
                }
                Vector3 face = Combat.Flat(pos - player.transform.position);
                if (face.sqrMagnitude > 0.01f) player.facing = face.normalized;
                float dt = Time.deltaTime;
                nodeGatherT += dt;
                swing += dt;
                // phase runs 0–1 over each 0.34-second swing. Kinds 2 and up split the cycle 50/50
                // between two poses, and kinds 0 and 1 split it 45/55. No pose is applied while
                // the player is Busy.
                float phase = Mathf.Repeat(swing, 0.34f) / 0.34f;
                if (!player.Busy) {
                    if (kind >= 2) {
                        if (phase < 0.5f) player.Pose(new Vector3(-95f, 6f, 0f), new Vector3(-80f, 10f, -8f), new Vector3(6f, 0f, 0f), 24f);
                        else player.Pose(new Vector3(-30f, 0f, 0f), new Vector3(-28f, 10f, -8f), new Vector3(30f, 0f, 0f), 40f);
                    } else if (phase < 0.45f) {
                        player.Pose(new Vector3(-150f, 8f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(-10f, 0f, 0f), 26f);
                    } else {
                        player.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-35f, 12f, -8f), new Vector3(24f, 0f, 0f), 48f);
                    }
                }
                // True only on the frame the swing counter wraps. For example, swing 0.35 with dt
                // 0.02 gives 0.01 < 0.02, so there is one particle burst and one sound per swing.
                if (Mathf.Repeat(swing, 0.34f) < dt) {
                    using (NetSync.Local()) {
                        Fx.Burst(pos + Vector3.up * 0.7f, chip, 5, 3f, 0.09f, 0.4f, 8f, 0.6f, null);
                    }
                    Sfx.Play(kind == 1 ? Snd.Chop : kind == 0 ? Snd.Mine : Snd.Dig, 0.4f, 0.9f + UnityEngine.Random.value * 0.3f, 0f);
                }
                yield return null;
            }
            // Cleanup runs for both outcomes and clears nodeGatherId before CollectNode. The pose
            // is cleared only if one is set and the player is not Busy.
            nodeGatherId = null;
            BmHold(BmOn, -1);
            if (player != null && player.hasPose && !player.Busy) player.ClearPose();
            if (ok) CollectNode(id, kind, pos, v);
            else if (player != null) Fx.Text("coleta interrompida", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.7f, 0.6f), 0.7f, 1f);
        }

        void DrawNodeGatherBar() {
            // Draws nothing unless a gather is running. The fill is (340 − 12) × progress wide;
            // for example, 0.9 of 1.8 seconds gives 50% and a 164-unit fill.
            if (nodeGatherId == null || nodeGatherNeed <= 0f) return;
            Rect r = new Rect(Gui.W / 2f - 170f, Gui.H - 380f, 340f, 36f);
            Color col = new Color(0.55f, 0.88f, 0.42f);
            float prog = Mathf.Clamp01(nodeGatherT / nodeGatherNeed);
            Gui.RoundRect(r, new Color(0.02f, 0.03f, 0.07f, 0.75f), 10f);
            Gui.RoundFrame(r, col, 1.5f, 10f);
            Gui.RoundRect(new Rect(r.x + 6f, r.y + 26f, (r.width - 12f) * prog, 5f), col, 3f);
            Gui.Text(new Rect(r.x, r.y + 2f, r.width, 22f), NodeNames[Mathf.Clamp(nodeGatherKind, 0, NodeNames.Length - 1)] + "  •  coletando  •  " + Mathf.RoundToInt(prog * 100f) + "%", 14, Color.white, TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// Repeats the owner, permission and daily checks, since the state can change during the
        /// timed gather. The key is added before any rewards, so a second call on the same day is
        /// refused.
        /// </summary>
        void CollectNode(string id, int kind, Vector3 pos, BuildView v) {
            if (v == null) return;
            if (v.island && !v.mine) { Toast(NodeNames[kind], "a coleta é do dono da ilha", C("")); return; }
            string why;
            if (!v.island && !CanBuildView(v, out why)) { Toast(NodeNames[kind], why, C("")); return; }
            int day = BuildDay;
            if (Save.nodeDay != day) { Save.nodeDay = day; Save.nodesUsed.Clear(); }
            string key = (v.island ? "i:" : v.key + ":") + id;
            if (Save.nodesUsed.Contains(key)) {
                Toast(NodeNames[kind], "já coletado hoje  •  volta amanhã", C(""));
                return;
            }
            Save.nodesUsed.Add(key);
            var gains = new List<KeyValuePair<int, int>>();
            // gains holds (block id, count) pairs credited to Save.blocks. Kind 0 also has a 40%
            // chance of 2 of material 12 or 13 (50/50), and kind 1 always adds one of material 22.
            // Kinds 4 and up use the default branch. Materials show at once through GainPop.
            switch (kind) {
                case 0:
                    gains.Add(new KeyValuePair<int, int>(3, 12));
                    gains.Add(new KeyValuePair<int, int>(9, 4));
                    if (farmRng.NextDouble() < 0.4) {
                        int mat = farmRng.NextDouble() < 0.5 ? 12 : 13;
                        Save.mats[mat] += 2;
                        GainPop(mat, 2);
                    }
                    break;
                case 1:
                    gains.Add(new KeyValuePair<int, int>(17, 6));
                    gains.Add(new KeyValuePair<int, int>(19, 6));
                    Save.mats[22]++;
                    GainPop(22, 1);
                    break;
                case 2:
                    gains.Add(new KeyValuePair<int, int>(8, 10));
                    break;
                case 3:
                    gains.Add(new KeyValuePair<int, int>(4, 12));
                    break;
                default:
                    gains.Add(new KeyValuePair<int, int>(5, 10));
                    gains.Add(new KeyValuePair<int, int>(6, 3));
                    break;
            }
            // All block gains are joined with "  •  " into one floating text. For example, kind 3
            // shows "+12 <name of block 4>".
            var sb = new StringBuilder();
            foreach (var g in gains) {
                Save.blocks[g.Key] += g.Value;
                if (sb.Length > 0) sb.Append("  •  ");
                sb.Append('+').Append(g.Value).Append(' ').Append(BlockDefs.Name(g.Key));
            }
            Sfx.Play(kind == 1 ? Snd.Harvest : Snd.Mine, 0.7f, 1f, 0f);
            using (NetSync.Local()) {
                Fx.Burst(pos + Vector3.up * 0.8f, kind == 1 ? C("") : C(""), 18, 4f, 0.14f, 0.6f, 6f, 0.6f, null);
            }
            Fx.Text(sb.ToString(), pos + Vector3.up * 2.4f, VendorCol, 0.7f, 1.4f);
            // Saves the world at once, so the daily entry and the rewards are stored together.
            WorldSave.Save();
        }

        void GiveSpecial(int type, int n, Vector3 pos) {
            // Ignores counts of zero or less and invalid block types. It credits the blocks and
            // posts a floating text and a chat line naming the block's source, but does not save.
            if (n <= 0 || !BlockDefs.Valid(type)) return;
            Save.blocks[type] += n;
            Fx.Text("+" + n + " " + BlockDefs.Name(type), pos + Vector3.up * 2.7f, BlockDefs.Get(type).top, 0.7f, 1.4f);
            AddChat("Construção", "Bloco especial: +" + n + " " + BlockDefs.Name(type) + " (" + BlockDefs.Get(type).from + ").", BlockDefs.Get(type).top);
        }

        /// <summary>
        /// The first matching branch wins and returns, in this order: colossus (colossus ≥ 0), boss
        /// that is not giant, dungeonBoss, giant, then elite. A giant boss therefore skips the boss
        /// branch and gets dungeon-boss or giant rewards instead. Only the dungeon-boss seed roll
        /// is reported in chat.
        /// </summary>
        void BuildOnKill(MonsterDef d, bool isBoss, Vector3 pos) {
            if (d == null) return;
            if (d.colossus >= 0) {
                GiveSpecial(40, 3, pos);
                GiveSpecial(41, 2, pos);
                Save.seeds[7] += 2;
                return;
            }
            if (d.boss && !d.giant) {
                GiveSpecial(43, 4, pos);
                GiveSpecial(40, 2, pos);
                Save.seeds[7]++;
                return;
            }
            if (d.dungeonBoss) {
                GiveSpecial(40, 2, pos);
                if (farmRng.NextDouble() < 0.35) GiveSpecial(46, 1, pos);
                if (farmRng.NextDouble() < 0.25) {
                    Save.seeds[7]++;
                    AddChat("Construção", "+1 semente de Lírio Celeste.", HomeFarm.Colors[7]);
                }
                return;
            }
            if (d.giant) {
                GiveSpecial(43, 2, pos);
                if (farmRng.NextDouble() < 0.2) Save.seeds[7]++;
                return;
            }
            if (d.elite && farmRng.NextDouble() < 0.4) GiveSpecial(42, 1, pos);
        }

        void BuildOnQuestDone() {
            // 35% chance of one block 41 per finished quest; nothing is given when there is no
            // player to place the text.
            if (farmRng.NextDouble() < 0.35 && player != null) GiveSpecial(41, 1, player.transform.position);
        }

        void BuildOnPassClaim(bool premium) {
            if (player == null) return;
            // A premium claim gives 2 of block 47 plus a 30% chance of a seed 7, and a free claim
            // gives 3 of block 44.
            GiveSpecial(premium ? 47 : 44, premium ? 2 : 3, player.transform.position);
            if (premium && farmRng.NextDouble() < 0.3) Save.seeds[7]++;
        }

        /// <summary>
        /// lower is used for matching and raw for the visited name, so its case is kept. It returns
        /// true whenever the command is recognised, even after a usage error, and false to let
        /// other handlers try.
        /// </summary>
        bool BuildCommand(string lower, string raw) {
            if (lower == "/ilha" || lower == "/lar") {
                OpenHomeMenu();
                return true;
            }
            if (lower.StartsWith("/visitar ")) {
                // "/visitar " is 9 characters, so Substring(9) takes the name after it.
                string name = raw.Length > 9 ? raw.Substring(9).Trim() : "";
                if (name.Length == 0) { AddChat("Sistema", "Use: /visitar Nome", Gui.Electric); return true; }
                // Visiting is refused inside an ordinary dungeon; when already at home, the home
                // is left first and the request is then sent.
                if (inDungeon && !inHome) { AddChat("Sistema", "Saia da masmorra primeiro.", Gui.Electric); return true; }
                if (inHome) LeaveDungeon(true);
                RequestHome(name);
                return true;
            }
            if (lower == "/blocos") {
                // Runs only for GM accounts or in the editor. It adds 99 to each valid block id
                // 1–127, 20 to seeds 0–7, 10 to harvest slots 0–15, 20 feed and one of each of the
                // three house projects, then saves.
                if (!WorldNet.IsGM && !Application.isEditor) { AddChat("Sistema", "Só contas de GM.", Gui.Electric); return true; }
                for (int b = 1; b < 128; b++) if (BlockDefs.Valid(b)) Save.blocks[b] += 99;
                for (int s = 0; s < 8; s++) Save.seeds[s] += 20;
                for (int h = 0; h < 16; h++) Save.harvest[h] += 10;
                Save.animalFeed += 20;
                Save.houseProjects[0]++;
                Save.houseProjects[1]++;
                Save.houseProjects[2]++;
                WorldSave.Save();
                AddChat("GM", "+99 de cada bloco, +20 sementes, +10 de cada colheita e produto da fazenda, +20 Ração e 1 projeto de cada casa.", GmGold);
                return true;
            }
            return false;
        }

        BuildView BuildZoneAt(Vector3 p) {
            // There are no build zones in dungeons, in the sky, without a generator or outside
            // realm 0.
            if (inDungeon || inSky || gen == null || gen.realm != 0) return null;
            foreach (BuildView v in buildViews) {
                if (v.island || v.terr < 0) continue;
                Vector3 core = WorldTerritories.CorePos(v.terr);
                // 490000 is 700 squared, so views whose core is more than 700 units away on the XZ
                // plane are skipped before TerritoryAt is asked. The first view whose territory
                // contains p is returned, and island views and views without a territory are never
                // matched.
                if (Combat.Flat(p - core).sqrMagnitude > 490000f) continue;
                if (WorldTerritories.TerritoryAt(p.x, p.z) == v.terr) return v;
            }
            return null;
        }

        void UpdateTerritoryViews(Vector3 pp) {
            // The body runs at most once per second; terrScanT counts down between scans.
            terrScanT -= Time.deltaTime;
            if (terrScanT > 0f) return;
            terrScanT = 1f;
            bool active = gen != null && gen.realm == 0 && !inDungeon && !inSky && WorldTerritories.CoresReady;
            for (int i = buildViews.Count - 1; i >= 0; i--) {
                BuildView v = buildViews[i];
                if (v.island) continue;
                // A non-island view stays open only while territories are active and the player is
                // within TerrDropR of its core; all others are closed. Views open within TerrSubR,
                // so opening and closing use separate radii.
                if (active && Combat.Flat(pp - WorldTerritories.CorePos(v.terr)).magnitude <= TerrDropR) continue;
                CloseView(v);
            }
            if (!active) {
                // Resetting to −1 makes the zone toast show again on the next entry.
                lastZoneTerr = -1;
                return;
            }
            for (int t = 0; t < WorldTerritories.Count; t++) {
                Vector3 core = WorldTerritories.CorePos(t);
                if (Combat.Flat(pp - core).magnitude > TerrSubR) continue;
                string key = "ter:" + t;
                if (ViewByKey(key) != null) continue;
                // The origin is the core's floored X and Z at height 0.
                Vector3 origin = new Vector3(Mathf.Floor(core.x), 0f, Mathf.Floor(core.z));
                // Online, the view opens with no plot and the key is sent as social message 120.
                // Offline, the plot comes from local storage, building is allowed and it renders
                // at once. Both paths place the nodes.
                if (WorldNet.Online && WorldNet.I != null) {
                    BuildView v = OpenView(key, null, origin, false, t);
                    WorldNet.I.SendSocial(120, w => w.Write(key));
                    BuildTerritoryNodes(v);
                } else {
                    BuildView v = OpenView(key, LoadLocalPlot(key), origin, false, t);
                    v.canBuild = true;
                    RenderView(v, false);
                    BuildTerritoryNodes(v);
                }
            }
            BuildView zone = BuildZoneAt(pp);
            int terr = zone != null ? zone.terr : -1;
            // The toast appears only when the player's zone territory changes, and it shows either
            // the build hint or CanBuildView's refusal text.
            if (terr != lastZoneTerr) {
                lastZoneTerr = terr;
                if (zone != null) {
                    string why;
                    bool can = CanBuildView(zone, out why);
                    Toast("Zona de construção do império", can ? "G: modo construção  •  jazidas e bosque coletam todo dia" : why, can ? BmCol : C(""));
                }
            }
        }

        void BuildTerritoryNodes(BuildView v) {
            if (gen == null) return;
            Vector3 core = WorldTerritories.CorePos(v.terr);
            byte theme = WorldTerritories.ThemeAt(core.x, core.z);
            // The three slots are kinds 0 and 1 plus a third set by theme: themes 8 or 2 give 4,
            // themes 7 or 6 give 3, and any other theme gives 2.
            int third = theme == 8 || theme == 2 ? 4 : theme == 7 || theme == 6 ? 3 : 2;
            int[] kinds = { 0, 1, third };
            Transform holder = new GameObject("Jazidas").transform;
            holder.SetParent(v.root, false);
            for (int n = 0; n < kinds.Length; n++) {
                Vector3 spot = Vector3.zero;
                bool found = false;
                // Tries up to 24 spots around the core. The angle is offset by territory, slot and
                // try, and the distance cycles 28, 37, 46, 55 with j % 4 (for example, j = 5 gives
                // 37). A spot is rejected if it is outside the territory, on water or road, below
                // height 2, or if any point 2.5 away on the axes differs by more than 1.6 in
                // height.
                for (int j = 0; j < 24 && !found; j++) {
                    float a = v.terr * 1.7f + n * 2.1f + j * 0.53f;
                    float dist = 28f + j % 4 * 9f;
                    float x = core.x + Mathf.Cos(a) * dist;
                    float z = core.z + Mathf.Sin(a) * dist;
                    if (WorldTerritories.TerritoryAt(x, z) != v.terr || gen.IsWater(x, z) || gen.IsRoadAt(x, z)) continue;
                    float y = gen.Ground(x, z);
                    if (y < 2f) continue;
                    bool flat = true;
                    for (int q = 0; q < 4 && flat; q++) {
                        float dx = q == 0 ? 2.5f : q == 1 ? -2.5f : 0f;
                        float dz = q == 2 ? 2.5f : q == 3 ? -2.5f : 0f;
                        if (Mathf.Abs(gen.Ground(x + dx, z + dz) - y) > 1.6f) flat = false;
                    }
                    if (flat) {
                        spot = new Vector3(x, y, z);
                        found = true;
                    }
                }
                // A slot with no acceptable spot is left empty, so a view can have fewer than
                // three nodes.
                if (!found) continue;
                // Seed terr × 31 + n gives each slot the same model every time. The slot index
                // string becomes the node id used in daily keys.
                BuildNodeModel(holder, spot, kinds[n], v.terr * 31 + n);
                Interactable it = NodeInteractable(n.ToString(), kinds[n], spot, v);
                interactables.Add(it);
                v.extraIts.Add(it);
            }
        }

        /// <summary>
        /// Inclusive range check from ObjBench to ObjChest.
        /// </summary>
        static bool IsUtil(int kind) { return kind >= ObjBench && kind <= ObjChest; }

        static string ObjName(int kind) {
            // Ranges are checked in order: BuildItems index, 100–102 houses, utilities, pens,
            // fixed objects (offset 140), then pets (offset 150). The first match wins, and
            // anything else is "Objeto".
            if (kind >= 0 && kind < BuildItems.Length) return BuildItems[kind].name;
            if (kind >= 100 && kind < 103) return HouseNames[kind - 100];
            if (IsUtil(kind)) return UtilNames[kind - ObjBench];
            if (BuildCore.IsPen(kind)) return PenName(kind);
            if (BuildCore.IsFixed(kind)) return FixedNames[kind - 140];
            if (BuildCore.IsPet(kind)) return HomeAnimals.PetName(kind - 150);
            return "Objeto";
        }

        static long BChunk(int x, int z) {
            // The arithmetic shift floors toward negative infinity, so x = −1 lands in chunk −1.
            // The X chunk fills the upper 32 bits and the Z chunk fills the lower 32 bits through
            // the uint cast, which keeps sign extension out of the upper half. For example, x =
            // 35, z = −5 gives chunks 2 and −1, packed as (2 << 32) ^ 0xFFFFFFFF.
            return ((long)(x >> 4) << 32) ^ (uint)(z >> 4);
        }

        BuildView ViewByKey(string key) {
            // Linear scan that returns the first view with the key, or null.
            foreach (BuildView v in buildViews) if (v.key == key) return v;
            return null;
        }

        /// <summary>
        /// An existing view with the same key is closed first, so keys stay unique in buildViews. A
        /// null plot is replaced by an empty one, and plot.key is always overwritten with key.
        /// Island roots go under dungeonRoot when it exists, otherwise under root. Rendering and
        /// canBuild are left to the caller.
        /// </summary>
        BuildView OpenView(string key, BuildPlot plot, Vector3 origin, bool island, int terr = -1) {
            BuildView old = ViewByKey(key);
            if (old != null) CloseView(old);
            var v = new BuildView { key = key };
            v.plot = plot ?? new BuildPlot { key = key };
            v.island = island;
            v.terr = terr;
            v.origin = origin;
            v.plot.key = key;
            v.root = new GameObject("Construção " + key).transform;
            v.root.SetParent(island && dungeonRoot != null ? dungeonRoot : root, false);
            v.objRoot = new GameObject("Objetos").transform;
            v.objRoot.SetParent(v.root, false);
            buildViews.Add(v);
            return v;
        }
    }
}
