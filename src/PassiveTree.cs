/*
 * Builds the passive skill graph once, in the static constructor, and answers every question about
 * it against a save's list of bought node ids. Nodes live in one shared list whose index is the
 * node id, and they are joined by undirected links. Weapon sectors, class buff nodes and mastery
 * fillers are placed in polar coordinates around per-weapon centers. BuildWeaponCluster records
 * each weapon's center, direction and keystone, and AddWeaponBuffNodesFor and AddMasteryFillers
 * read those records, so they only add nodes for weapons whose cluster was built first. Has,
 * CanTake, the Points methods and Compute all walk the same id list; general nodes are paid from
 * level points and weapon nodes from that weapon's level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Passive tree. A general web plus one sector per weapon: a path from the ring,
    /// a mastery ring around the weapon's center, skill branches and a weapon keystone.</summary>
    public static partial class PassiveTree
    {
        /// <summary>
        /// Add appends each node with an id equal to its index, so every lookup below reads
        /// Nodes[id] directly after a range check.
        /// </summary>
        public static readonly List<PNode> Nodes = new List<PNode>();
        /// <summary>
        /// Indexed by general group 0..5, in step with GroupColors below; NodeColor uses
        /// GroupColors for non-weapon nodes whose group is in that range.
        /// </summary>
        public static readonly string[] GroupNames =
        { "FORÇA", "VITALIDADE", "TEMPESTADE", "AGILIDADE", "DEFESA", "INTELIGÊNCIA" };
        public static readonly Color[] GroupColors =
        {
            VoxelFactory.Hex("ff5a4f"), VoxelFactory.Hex("5cff9a"), VoxelFactory.Hex("63e6ff"), VoxelFactory.Hex("ffd34d"),
            VoxelFactory.Hex("a8b8d8"), VoxelFactory.Hex("b48aff")
        };
        public static readonly Color[] WeaponColors =
        {
            VoxelFactory.Hex("dfe8f2"), VoxelFactory.Hex("ffb84a"), VoxelFactory.Hex("b46bff"), VoxelFactory.Hex("8ae06a"),
            VoxelFactory.Hex("ff7a5a"), VoxelFactory.Hex("7ad8ff"), VoxelFactory.Hex("ff5a8a"), VoxelFactory.Hex("c8d0e0"),
        };
        public static int GeneralCount;
        /// <summary>
        /// Filled by BuildWeaponCluster with each weapon's center point and read by
        /// AddWeaponBuffNodesFor and AddMasteryFillers. Weapons without a cluster keep the zero
        /// vector.
        /// </summary>
        public static readonly Vector2[] WeaponCenter = new Vector2[42];

        /// <summary>Node id of each buff skill, indexed by buff.</summary>
        public static readonly int[] BuffNode = new int[24];
        /// <summary>
        /// Two stats per general group, in group order 0..5.
        /// </summary>
        static readonly PStat[][] Minor = {
            new[]{PStat.Dmg, PStat.Crit}, new[]{PStat.Hp, PStat.Regen}, new[]{PStat.Cdr, PStat.Chain},
            new[]{PStat.AtkSpd, PStat.Move}, new[]{PStat.Taken, PStat.Hp}, new[]{PStat.Intel, PStat.UltGain}
        };
        static readonly string[][] NotableNames = {
            new[]{"Golpes Pesados", "Olhar Afiado", "Executor", "Golpe Certeiro"},
            new[]{"Vigor Antigo", "Sangue Quente", "Vampirismo", "Coração da Árvore Mãe"},
            new[]{"Mente Rápida", "Choque em Cadeia", "Tempestade Interior", "Olho do Furacão"},
            new[]{"Passos Leves", "Esquiva Relâmpago", "Frenesi", "Mil Golpes"},
            new[]{"Pele de Pedra", "Inabalável", "Muralha Viva", "Bastião"},
            new[]{"Mente Arcana", "Foco Sereno", "Maré de Mana", "Sabedoria Antiga"},
        };

        // named anchors the rest of the code reads.
        public static int HealKeyNode = -1;
        public const string CartDesc = "Ganha um <b>carrinho</b> que te segue (customizável nas Coleções), com espaço próprio para guardar itens.\nNa aba <b>Carrinho</b> do inventário você põe preço nos itens e <b>abre a sua loja</b>: venda parado na cidade ou andando por aí, sem taxa.\n<b>Z</b> puxa e guarda o carrinho.\n<color=#c8d0e0>Quem chega perto do seu carrinho aperta Y para ver a loja e comprar.</color>";
        public static int MerchantNode = -1;
        public static int RuneMasterNode = -1;

        /// <summary>Node id of each weapon's class skill nodes ([weapon, 0..7], 0 = absent).</summary>
        static readonly int[,] ClassNode = new int[42, 8];

        /// <summary>
        /// Returns 0 both for out-of-range arguments and for a slot with no class node, so callers
        /// treat 0 as absent and the method never indexes out of bounds; ClassNodeOf(42, 0) gives
        /// 0.
        /// </summary>
        public static int ClassNodeOf(int weapon, int i)
        {
            if (weapon < 0 || weapon >= 42 || i < 0 || i >= 8) return 0;
            return ClassNode[weapon, i];
        }
        /// <summary>
        /// Keystone of each weapon, set by BuildWeaponCluster. A null entry marks a weapon with no
        /// cluster, and both the buff-node pass and the filler pass skip that weapon.
        /// </summary>
        static readonly PNode[] WeaponKey = new PNode[42];
        /// <summary>
        /// Unit vector from the tree origin toward each weapon's center, set together with
        /// WeaponKey.
        /// </summary>
        static readonly Vector2[] WeaponDir = new Vector2[42];
        /// <summary>Each weapon's sector is filled with mastery nodes up to this many nodes.</summary>
        public const int WeaponNodesTarget = 30;
        /// <summary>
        /// Group order going clockwise from the top; BranchAngle multiplies a group's position in
        /// this array by 60 degrees.
        /// </summary>
        static readonly int[] BranchOrder = { 0, 4, 1, 2, 3, 5 };
        static readonly int[][] Trio = {
            new[]{8,0,1}, new[]{13,12,14}, new[]{15,16,17}, new[]{2,5,10},
            new[]{6,7,11}, new[]{3,4,9}
        };
        static readonly int[] BuffAfter = { 0, 4, 5, 3, 2, 1 };
        public static readonly float[] BuffAngle = new float[6];
        /// <summary>
        /// Nine names read in threes by BuildWeaponCluster for weapon 2's branches of skills 2..4.
        /// Skill s uses entries (s - 2) * 3 through (s - 2) * 3 + 2, so skill 4 reads entries 6, 7
        /// and 8.
        /// </summary>
        static readonly string[] GrimNode = { "Pacto das Sombras", "Legião: Poder", "Legião: Vigor",
                                              "Pacto do Fogo", "Horda: Poder", "Horda: Vigor", "Pacto da Morte",
                                              "Exército: Poder", "Exército: Vigor" };

        #region Build
        /// <summary>
        /// Runs Build once before the first static member access, so Nodes and every id array are
        /// filled before any query runs.
        /// </summary>
        static PassiveTree() { Build(); }

        /// <summary>Color per node: weapon nodes use the weapon's hue, buffs their group hue,
        /// general nodes their group color.</summary>
        public static Color NodeColor(PNode n)
        {
            // The weapon check comes first, so any node tagged with a weapon, class buff nodes
            // included, takes that weapon's effect color. The clamp keeps Sample's argument within
            // 0..41.
            if (n.weapon >= 0) return SelvaNex.WeaponRegistry.Sample(Mathf.Clamp(n.weapon, 0, 41)).FxColor;
            // Buffs are laid out four per group, so buff / 4 gives the group: buff 9 maps to group
            // 2.
            if (n.buff >= 0) return BuffSkills.GroupColor(n.buff / 4); // pure identity hue
            if (n.classSkill >= 0) return ClassSkills.ColorOf(n.weapon);
            // Group -2 is the group BuildBuffCluster gives to its entry, buff and power nodes; the
            // ones that get past the buff check receive this fixed gold.
            if (n.group == -2) return new Color(1f, 0.84f, 0.38f);
            if (n.group >= 0 && n.group < GroupColors.Length) return GroupColors[n.group];
            // Fallback for groups outside 0..5 other than -2.
            return new Color(0.85f, 0.85f, 0.9f);
        }

        static PNode Add(Vector2 pos, PNodeKind kind, int group, string name, int weapon = -1)
        {
            // The id is the list count before the append, so ids run 0, 1, 2 and so on in creation
            // order and match list positions.
            var n = new PNode { id = Nodes.Count, pos = pos, kind = kind, group = group, name = name, weapon = weapon };
            Nodes.Add(n);
            return n;
        }
        static void Link(PNode a, PNode b)
        {
            // A null end is ignored, so a missing anchor leaves the other node unlinked instead of
            // throwing; self-links are dropped as well.
            if (a == null || b == null || a == b) return;
            // Links are stored on both nodes and deduplicated, so calling Link twice, or with the
            // nodes in either order, still gives one edge.
            if (!a.links.Contains(b.id)) a.links.Add(b.id);
            if (!b.links.Contains(a.id)) b.links.Add(a.id);
        }
        /// <summary>
        /// stats and vals are parallel lists. S appends to both at once and returns the node so
        /// that calls can nest, as in S(S(n, a, x), b, y).
        /// </summary>
        static PNode S(PNode n, PStat s, float v) { n.stats.Add(s); n.vals.Add(v); return n; }
        /// <summary>
        /// Converts degrees and a distance into a point, with 0 degrees along +x and angles growing
        /// counterclockwise: Pol(90, 100) is about (0, 100).
        /// </summary>
        static Vector2 Pol(float deg, float r) =>
            new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad)) * r;

        /// <summary>Values for the small nodes.</summary>
        static float MinorVal(PStat s)
        {
            // Values are fractions, so 0.04 means 4 percent as StatText prints it.
            switch (s)
            {
                case PStat.Dmg: return 0.04f;
                case PStat.Crit: return 0.02f;
                case PStat.Hp: return 0.05f;
                case PStat.Regen: return 0.003f;
                case PStat.Cdr: return 0.03f;
                case PStat.Chain: return 0.03f;
                case PStat.Move: return 0.025f;
                case PStat.DodgeCdr: return 0.06f;
                case PStat.Taken: return 0.025f;
                case PStat.Ore: return 0.10f;
                case PStat.MineSpeed: return 0.08f;
                // Keep Intellect low on minor nodes.
                case PStat.Intel: return 0.04f;
                // weapon specifics, to use with that weapon's mastery
                case PStat.WDmg: return 0.05f;
                case PStat.WCdr: return 0.04f;
                case PStat.WCrit: return 0.025f;
                case PStat.AtkSpd: return 0.04f;
                case PStat.WAtkSpd: return 0.05f;
            }
            // Any stat without a case here, such as UltGain, gets 0.03.
            return 0.03f;
        }

        /// <summary>Notables by group and index.</summary>
        static void Notable(PNode n, int g, int k)
        {
            // g picks the group and k the notable within it. k values 0..2 pick their own case and
            // any other k takes the last branch, while every g outside 0..4 gets the Intelligence
            // set.
            switch (g)
            {
                case 0: // forca
                    if (k == 0) S(n, PStat.Dmg, 0.10f);
                    else if (k == 1) S(S(S(n, PStat.Crit, .05f), PStat.CritMult, .2f), PStat.Dmg, .03f);
                    else if (k == 2) S(n, PStat.Execute, .25f);
                    else S(S(n, PStat.Crit, .06f), PStat.CritMult, .30f);
                    break;
                case 1: // Vitalidade
                    if (k == 0) S(n, PStat.Hp, .12f);
                    else if (k == 1) S(S(n, PStat.Regen, .008f), PStat.Hp, .04f);
                    else if (k == 2) S(n, PStat.Lifesteal, .04f);
                    else S(S(n, PStat.Hp, .15f), PStat.Knock, .25f);
                    break;
                case 2: // TEMPO
                    if (k == 0) S(n, PStat.Cdr, .08f);
                    else if (k == 1) S(n, PStat.Chain, .12f);
                    else if (k == 2) S(S(n, PStat.UltGain, .25f), PStat.Cdr, .04f);
                    else S(S(n, PStat.Chain, .10f), PStat.Cdr, .06f);
                    break;
                case 3: // AGIL
                    if (k == 0) S(S(n, PStat.Move, .06f), PStat.AtkSpd, .05f);
                    else if (k == 1) S(S(n, PStat.DodgeCdr, .25f), PStat.AtkSpd, .04f);
                    else if (k == 2) S(n, PStat.AtkSpd, .15f);
                    else S(S(n, PStat.AtkSpd, .1f), PStat.Crit, .04f);
                    break;
                case 4: // DefA
                    if (k == 0) S(n, PStat.Taken, .07f);
                    else if (k == 1) S(S(n, PStat.Knock, .35f), PStat.Hp, .05f);
                    else if (k == 2) S(S(n, PStat.Taken, .05f), PStat.Hp, .08f);
                    else S(S(n, PStat.Taken, .08f), PStat.Regen, .005f);
                    break;
                default: // inteligencia
                    if (k == 0) S(n, PStat.Intel, .10f);
                    else if (k == 1) S(S(n, PStat.Intel, .05f), PStat.Cdr, .04f);
                    else if (k == 2) S(S(n, PStat.UltGain, .2f), PStat.Intel, .04f);
                    else S(S(n, PStat.Intel, .12f), PStat.BuffPow, .08f);
                    break;
            }
        }

        /// <summary>Class buff nodes for every weapon.</summary>
        static void AddWeaponBuffNodes()
        {
            // Stops at the smaller of the 42 weapon slots and the class skill registry's weapon
            // count.
            for (int w = 0; w < 42 && w < ClassSkills.CountWeapons; w++)
                AddWeaponBuffNodesFor(w);
        }

        /// <summary>Buff nodes of one weapon, each linked to its nearest plain node of that weapon.</summary>
        static void AddWeaponBuffNodesFor(int w)
        {
            if (w < 0 || w >= 42) return;
            if (!ClassSkills.Has(w)) return;
            // Needs the cluster's keystone, center and direction, so this must run after
            // BuildWeaponCluster has handled w.
            if (WeaponKey[w] == null) return; // weapon has no tree (disabled / no branch)
            if (WeaponRegistry.Removed(w)) return; // removed weapon: no build links
            // perp is dir turned 90 degrees counterclockwise, which is the sideways axis of the
            // sector.
            var c = WeaponCenter[w]; var dir = WeaponDir[w]; var perp = new Vector2(-dir.y, dir.x);
            // At most eight class skills per weapon, matching the second dimension of ClassNode.
            for (int i = 0; i < ClassSkills.Count(w) && i < 8; i++)
            {
                int arch = ClassSkills.BuffOrder(w, i);
                // A negative archetype means the skill gets no tree node.
                if (arch < 0) continue;
                var def = ClassSkills.Get(w, i);
                // Archetype 0 sits on the +perp side and any other archetype on the -perp side.
                // Both are 150 units out sideways and 40 units back toward the origin from the
                // weapon center.
                float sgn = arch == 0 ? 1f : -1f;
                var pos = c + perp * sgn * 150f - dir * 40f;
                // Picks the closest visible plain node of this weapon by squared distance, leaving
                // out skill unlocks and other class buff nodes. The scan runs before the new node
                // is added, so it cannot pick that node.
                PNode anchor = null; float best = float.MaxValue;
                foreach (var x in Nodes)
                {
                    if (x.weapon != w || x.hidden || x.classSkill >= 0 || x.kind == PNodeKind.Skill) continue;
                    float d = (x.pos - pos).sqrMagnitude;
                    if (d < best) { best = d; anchor = x; }
                }
                // Group 10 + w is the weapon group code that every weapon-sector node uses.
                var bn = Add(pos, PNodeKind.Buff, 10 + w, def.name, weapon: w);
                bn.classSkill = i;
                // The clamp maps any archetype above 1 to the second level entry.
                bn.reqWeaponLevel = ClassSkills.BuffLevel[Mathf.Clamp(arch, 0, 1)];
                if (ClassSkills.HiddenSkill(w, i)) bn.hidden = true;
                // Records the id so ClassNodeOf can find this node; slots without a node keep 0.
                ClassNode[w, i] = bn.id;
                // If no candidate anchor exists, anchor is null and Link does nothing, which
                // leaves the buff node unconnected.
                Link(anchor, bn);
            }
        }

        /// <summary>Mastery tail: each weapon gets extra nodes chained off its key until it
        /// holds WeaponNodesTarget nodes.</summary>
        static void AddMasteryFillers()
        {
            for (int w = 0; w < 42; w++)
            {
                if (WeaponKey[w] == null) continue; // weapon has no tree (disabled / no branch)

                int count = 0;
                // Counts every node already tagged with w across the whole list, so the fillers
                // only top the sector up to WeaponNodesTarget; a sector that already has 30 or
                // more nodes gets none.
                foreach (var n in Nodes) if (n.weapon == w) count++;
                var key = WeaponKey[w];
                var c = WeaponCenter[w]; var dir = WeaponDir[w]; var perp = new Vector2(-dir.y, dir.x);
                string wname = WeaponRegistry.Names[w];
                for (int i = 0; count < WeaponNodesTarget; i++, count++)
                {
                    // Fillers come in pairs mirrored across the sector axis, and each pair sits 30
                    // units farther out and 6 units wider than the last. i = 0 is at center + dir
                    // * 64 + perp * 18, i = 1 at its mirror point, and i = 2 at dir * 94 + perp *
                    // 24.
                    float side = i % 2 == 0 ? 1f : -1f;
                    var f = Add(c + dir * (64f + (i / 2) * 30f) + perp * side * (18f + (i / 2) * 6f),
                                PNodeKind.Minor, 10 + w, "Maestria: " + wname, weapon: w);
                    S(f, PStat.WDmg, 0.04f); S(f, PStat.WCrit, 0.012f);
                    // Only these three weapon indices get the extra HealPow on fillers.
                    if (w == 12 || w == 14 || w == 15) S(f, PStat.HealPow, 0.02f);
                    // The required level climbs by two per filler from 22 and is capped at 30: i =
                    // 0 needs 22, i = 3 needs 28, and i = 4 and later need 30.
                    f.reqWeaponLevel = Mathf.Min(WeaponNodesTarget, 22 + i * 2);
                    // Both nodes of a pair hang off the current key, and then the odd one becomes
                    // the key. The chain grows as keystone to f0 and f1, then f1 to f2 and f3, and
                    // so on, so deeper fillers need the earlier odd ones.
                    Link(key, f);
                    if (i % 2 == 1) key = f;
                }
            }
        }

        public static float BranchAngle(int g)
        {
            // Turns a group's position in BranchOrder into a direction, starting at 90 degrees and
            // stepping 60 degrees clockwise: group 0 is at 90, group 4 at 30 and group 5 at -210.
            // A group missing from BranchOrder gets index -1 and so lands at 150.
            return 90f - Array.IndexOf(BranchOrder, g) * 60f;
        }

        /// <summary>One weapon's cluster in direction ang: a path out from the ring, an entry node,
        /// a mastery ring around the weapon's center with skill branches, the ultimate node and
        /// the weapon keystone.</summary>
        static void BuildWeaponCluster(int w, float ang, PNode ringNode, float ringR, float centerR)
        {
            // wep supplies the skill pool size, the skill names and descriptions and the ability
            // names used below.
            var wep = SelvaNex.WeaponRegistry.Sample(w);
            string wname = SelvaNex.WeaponRegistry.Names[w];
            PNode prev = ringNode;

            // Sectors whose center lies at radius 1200 or more get three path nodes; nearer ones
            // get two.
            int ringRun = centerR < 1200f ? 2 : 3;
            float ringEnd = centerR - 150f;
            for (int i = 0; i < ringRun; i++)
            {
                // Path nodes are spread evenly from 70 units past the ring to 90 units short of
                // the entry. With ringR 400 and centerR 1000, ringEnd is 850 and the two nodes sit
                // at radii 470 and 760.
                float r = Mathf.Lerp(ringR + 70f, ringEnd - 90f, ringRun == 1 ? 0f : (float)i / (ringRun - 1));
                var rn = Add(Pol(ang, r), PNodeKind.Minor, 10 + w, "Caminho: " + wname, weapon: w);
                // Path nodes alternate between weapon damage and weapon crit.
                if (i % 2 == 0) S(rn, PStat.WDmg, 0.04f); else S(rn, PStat.WCrit, 0.02f);
                rn.reqWeaponLevel = 1;
                // The first path node is not linked to prev. It is marked weaponRoot instead,
                // which CanTake accepts without any owned neighbor; each later node links back to
                // the one before it.
                if (i == 0) rn.weaponRoot = true; else Link(prev, rn);
                prev = rn;
            }

            // The entry sits on the same ray, 150 units inside the weapon center.
            var entry = Add(Pol(ang, ringEnd), PNodeKind.Entry, 10 + w, "Caminho: " + wname, weapon: w);
            S(entry, PStat.WDmg, 0.06f);
            entry.reqWeaponLevel = 1;
            Link(prev, entry);

            var center = Pol(ang, centerR);
            WeaponCenter[w] = center;
            var dir = Pol(ang, 1f);
            // bAng points from the center back toward the origin, so ring node 0 is the one
            // nearest the entry.
            float bAng = Mathf.Atan2(-dir.y, -dir.x) * Mathf.Rad2Deg;
            // the mastery ring orbits the weapon's center at 82
            var pn = new PNode[10];
            // Ten nodes sit 36 degrees apart. i = 2 and i = 7 (i % 5 == 2) are notables and the
            // rest are minors.
            for (int i = 0; i < 10; i++)
            {
                var nn = Add(center + Pol(bAng + i * 36f, 82f),
                    i % 5 == 2 ? PNodeKind.Notable : PNodeKind.Minor, 10 + w, wname, weapon: w);
                if (nn.kind == PNodeKind.Notable)
                {
                    // Notable 2 is the damage notable and notable 7 the cooldown notable.
                    nn.name = i == 2 ? "Domínio: " + wname : "Ritmo: " + wname;
                    if (i == 2) { S(nn, PStat.WDmg, 0.12f); S(nn, PStat.WCrit, 0.04f); }
                    else { S(nn, PStat.WCdr, 0.12f); S(nn, PStat.WDmg, 0.05f); }
                }
                else
                {
                    // Minor stats cycle by i % 3: nodes 0, 3, 6 and 9 get WDmg, nodes 1 and 4 get
                    // WCrit, and nodes 5 and 8 get WCdr.
                    PStat ws = i % 3 == 0 ? PStat.WDmg : (i % 3 == 1 ? PStat.WCrit : PStat.WCdr);
                    S(nn, ws, MinorVal(ws));
                }
                // The required level grows with ring distance from node 0 in either direction:
                // node 0 needs 1, nodes 1 and 9 need 2, and node 5 on the far side needs 6.
                nn.reqWeaponLevel = 1 + Mathf.Min(i, 10 - i); pn[i] = nn;
                if (i > 0) Link(pn[i - 1], nn);
            }
            // Closes the ring so that both directions from node 0 can be walked.
            Link(pn[9], pn[0]);
            Link(entry, pn[0]);

            // Ring node that hosts each skill branch: skills 0 and 1 sit on the two neighbors of
            // node 0, and skills 2 to 4 sit at nodes 3, 5 and 7.
            int[] skillAt = { 1, 9, 3, 5, 7 };
            // Pools larger than five are cut down to the five available spots.
            int pool = Mathf.Min(wep.PoolCount, skillAt.Length);
            for (int s = 0; s < pool; s++)
            {
                var pos = pn[skillAt[s]].pos;
                // Branches run outward from the center through their ring node.
                var dirS = (pos - center).normalized;
                string sname = wep.PoolName(s);
                var spike = pn[skillAt[s]];
                float stepOff = 42f;
                // Weapon 2 replaces the branches of skills 2 and up with three named nodes from
                // GrimNode. These contain no Skill-kind node, so UnlockMask and Compute set no bit
                // for them.
                if (s >= 2 && w == 2)
                {
                    var n1 = Add(pos + dirS * stepOff, PNodeKind.Notable, 10 + w, GrimNode[(s - 2) * 3], weapon: w);
                    // n1 needs level 3, 7 or 11 for skills 2, 3 or 4; n2 and n3 need two and four
                    // levels more.
                    S(n1, PStat.WDmg, 0.06f); n1.reqWeaponLevel = 3 + (s - 2) * 4;
                    var n2 = Add(pos + dirS * (stepOff + 40f), PNodeKind.Notable, 10 + w, GrimNode[(s - 2) * 3 + 1], weapon: w);
                    S(n2, PStat.WDmg, 0.08f); n2.reqWeaponLevel = n1.reqWeaponLevel + 2;
                    var n3 = Add(pos + dirS * (stepOff + 78f), PNodeKind.Minor, 10 + w, GrimNode[(s - 2) * 3 + 2], weapon: w);
                    S(n3, PStat.Hp, 0.05f); n3.reqWeaponLevel = n2.reqWeaponLevel + 2;
                    Link(spike, n1); Link(n1, n2); Link(n2, n3);
                }
                else
                {
                    // the skill unlock first, then its power and rhythm nodes behind it
                    if (s >= 2)
                    {
                        var sk = Add(pos + dirS * stepOff, PNodeKind.Skill, 10 + w, "Nova habilidade: " + sname, weapon: w);
                        sk.skill = s; sk.reqWeaponLevel = 3 + (s - 2) * 4;
                        // spike moves to the unlock node and the step grows by 40, so the power
                        // and rhythm nodes sit behind the unlock node and hang off it.
                        Link(spike, sk); spike = sk; stepOff += 40f;
                    }
                    var fn = Add(pos + dirS * stepOff, PNodeKind.Notable, 10 + w, sname + ": Poder", weapon: w);
                    // Each required level is two above the node before it. For skill 0 on ring
                    // node 1 (level 2), power needs 4 and rhythm needs 6; for skill 2 they need 5
                    // and 7.
                    fn.skill = s; S(fn, PStat.SkillDmg, 0.30f); fn.reqWeaponLevel = spike.reqWeaponLevel + 2;
                    var fc = Add(pos + dirS * (stepOff + 38f), PNodeKind.Minor, 10 + w, sname + ": Ritmo", weapon: w);
                    fc.skill = s; S(fc, PStat.SkillCdr, 0.20f); fc.reqWeaponLevel = fn.reqWeaponLevel + 2;
                    Link(spike, fn); Link(fn, fc);
                }
            }

            // The ultimate node sits just inside the ring toward the origin and is reached from
            // ring node 0. It reads AbilityNames[3], so the weapon needs at least four ability
            // names.
            var ult = Add(center - dir * 30f, PNodeKind.Notable, 10 + w, wep.AbilityNames[3] + ": Fúria", weapon: w);
            S(ult, PStat.UltDmg, 0.30f); ult.reqWeaponLevel = 15;
            Link(pn[0], ult);

            // The keystone sits past the center, away from the origin, and can be reached from
            // either the ultimate node or the far ring node 5.
            var key = Add(center + dir * 28f, PNodeKind.Keystone, 10 + w, "Mestre: " + wname, weapon: w);
            key.reqWeaponLevel = 20;
            // Recording the keystone and direction is what lets the later buff-node and filler
            // passes work on this weapon.
            WeaponKey[w] = key; WeaponDir[w] = dir;
            Link(ult, key); Link(pn[5], key);
            S(key, PStat.WDmg, 0.25f); S(key, PStat.WCrit, 0.06f); S(key, PStat.WCdr, 0.10f);
            // Only these four weapon indices get the attack speed bonus on their keystone.
            if (w == 6 || w == 7 || w == 11 || w == 41)
                S(key, PStat.WAtkSpd, 0.20f);
        }
        #endregion

        /// <summary>Hidden buff cluster of one archetype slot (0..5).</summary>
        static void BuildBuffCluster(int slot, float ang, PNode ringNode, float ringR)
        {
            // The slot is clamped, so any slot outside 0..5 reuses the nearest archetype.
            int g = Mathf.Clamp(slot, 0, 5);
            string gname = BuffSkills.GroupNames[g];
            // Every node here uses group -2 and weapon -1 and is hidden. While hidden stays set,
            // Has and CanTake reject these nodes, and PointsSpent and Compute skip them.
            var entry = Add(Pol(ang, ringR + 66f), PNodeKind.Minor, -2, gname, weapon: -1);
            S(entry, PStat.BuffDur, 0.06f); entry.hidden = true;
            Link(ringNode, entry);
            var buffs = new PNode[4];
            // Buff b of group g is global buff g * 4 + b. Even b sit 7.5 degrees to one side and
            // odd b 7.5 degrees to the other; the first two are at ringR + 150 and the last two at
            // ringR + 255.
            for (int b = 0; b < 4; b++)
            {
                int bg = g * 4 + b;
                var def = BuffSkills.All[bg];
                float a = ang + (b % 2 == 0 ? -7.5f : 7.5f);
                float r = ringR + (b < 2 ? 150f : 255f);
                var n = Add(Pol(a, r), PNodeKind.Buff, -2, def.name, weapon: -1);
                n.buff = bg; n.hidden = true; BuffNode[bg] = n.id;
                buffs[b] = n;
            }
            // Two parallel lanes, entry to 0 to 2 and entry to 1 to 3, both merge into the power
            // notable.
            Link(entry, buffs[0]); Link(entry, buffs[1]);
            Link(buffs[0], buffs[2]); Link(buffs[1], buffs[3]);
            var power = Add(Pol(ang, ringR + 340f), PNodeKind.Notable, -2, "Mestre: " + gname, weapon: -1);
            S(S(power, PStat.BuffPow, 0.15f), PStat.BuffDur, 0.15f); power.hidden = true;
            Link(buffs[2], power); Link(buffs[3], power);
        }

        static void BuildKeystoneDescs()
        {
            // Runs Describe over every node, not only keystones, so it must run after all nodes
            // have their final stats, kinds and requirements.
            foreach (var n in Nodes) n.desc = Describe(n);
        }

        static string Describe(PNode n)
        {
            // Stat lines are built first, and the unlock texts below are inserted in front of
            // them.
            var lines = new List<string>();
            for (int i = 0; i < n.stats.Count; i++) lines.Add(StatText(n.stats[i], n.vals[i], n.weapon));
            // Start nodes ignore their stats and get this fixed text.
            if (n.kind == PNodeKind.Start) return "O começo de toda jornada.";
            // Each unlock text is inserted at index 0, so if several apply, the last one inserted
            // ends up on top.
            if (n.kind == PNodeKind.Skill) lines.Insert(0, "Libera a habilidade <b>" +  SelvaNex.WeaponRegistry.Sample(n.weapon).PoolName(n.skill) + "</b> para colocar no Q ou E.\n<color=#c8d0e0>" + SelvaNex.WeaponRegistry.Sample(n.weapon).PoolDesc(n.skill) + "</color>");
            if (n.classSkill >= 0) { var cs = ClassSkills.Get(n.weapon, n.classSkill); lines.Insert(0, "Libera o buff <b>" + cs.name + "</b> de " + SelvaNex.WeaponRegistry.Names[n.weapon] + " para as teclas 1-4.\n<color=#c8d0e0>" + cs.desc + "</color>\n<color=#9aa4b8>Recarga " + cs.cd.ToString("0") + " s  •  2 s para conjurar</color>"); }
            if (n.buff >= 0) { var bs = BuffSkills.All[n.buff]; lines.Insert(0, "Libera o buff <b>" + bs.name + "</b> para as teclas 1-4.\n<color=#c8d0e0>" + bs.desc + "</color>"); }
            // Weapon nodes get a footer naming the weapon pool they spend from.
            if (n.weapon >= 0) lines.Add("<color=#9aa4b8>Usa pontos de " + SelvaNex.WeaponRegistry.Names[n.weapon] + " (nível da arma)</color>");
            // Only levels above 1 are shown.
            if (n.reqWeaponLevel > 1) lines.Add("<color=#9aa4b8>Requer " + SelvaNex.WeaponRegistry.Names[Mathf.Clamp(n.weapon, 0, 41)] + " nível " + n.reqWeaponLevel + "</color>");
            return string.Join("\n", lines);
        }
        public static string StatText(PStat s, float v, int weapon)
        {
            // wb is the " com " suffix plus the weapon name for weapon-tagged nodes, with the
            // index clamped into the name array.
            string wb = weapon >= 0 ? " com " + SelvaNex.WeaponRegistry.Names[Mathf.Clamp(weapon, 0, SelvaNex.WeaponRegistry.Names.Length - 1)] : "";
            // pct is the value times 100, rounded to a whole number, so 0.12 shows as 12.
            int pct = Mathf.RoundToInt(v * 100f);
            switch (s)
            {
                // Dmg, Hp and Basic take their sign from the value and print the magnitude after
                // it; the other stats print a fixed sign.
                case PStat.Dmg: return (v < 0f ? "-" : "+") + (v < 0f ? -pct : pct) + "% de dano";
                case PStat.Hp: return (v < 0f ? "-" : "+") + (v < 0f ? -pct : pct) + "% de vida máxima";
                case PStat.AtkSpd: return "+" + pct + "% de velocidade de ataque";
                case PStat.WAtkSpd: return "+" + pct + "% de velocidade de ataque" + wb;
                case PStat.Taken: return "-" + pct + "% de dano recebido";
                case PStat.Cdr: return "-" + pct + "% de recarga das habilidades";
                case PStat.Move: return "+" + pct + "% de velocidade";
                case PStat.Crit: return "+" + pct + "% de chance de crítico";
                case PStat.CritMult: return "+" + pct + "% de dano crítico";
                case PStat.Execute: return "+" + pct + "% de dano em alvos com pouca vida";
                case PStat.UltGain: return "Ultimate carrega " + pct + "% mais rápido";
                case PStat.Lifesteal: return "Rouba " + pct + "% do dano como vida";
                // Regen is printed with one decimal because values such as 0.003 would round to 0
                // as a whole percent; 0.003 shows as 0.3.
                case PStat.Regen: return "+" + (v * 100f).ToString("0.0") + "% de vida por segundo fora de combate";
                case PStat.Chain: return pct + "% de chance de raio em cadeia";
                case PStat.DodgeCdr: return "-" + pct + "% de recarga da esquiva";
                case PStat.Knock: return "-" + pct + "% de empurrão sofrido";
                case PStat.WDmg: return "+" + pct + "% de dano" + wb;
                case PStat.WCdr: return "-" + pct + "% de recarga" + wb;
                case PStat.WCrit: return "+" + pct + "% de crítico" + wb;
                case PStat.Ore: return "+" + pct + "% de minério ao minerar";
                case PStat.MineSpeed: return "+" + pct + "% de velocidade de mineração";
                case PStat.Gem: return "+" + pct + "% de chance de gema rara";
                case PStat.SkillDmg: return "+" + pct + "% de dano desta habilidade";
                case PStat.SkillCdr: return "-" + pct + "% de recarga desta habilidade";
                case PStat.UltDmg: return "+" + pct + "% de dano do ultimato" + wb;
                case PStat.BuffPow: return "+" + pct + "% de força dos buffs (1-4)";
                case PStat.BuffDur: return "+" + pct + "% de duração dos buffs (1-4)";
                case PStat.RunePower: return "+" + pct + "% de força das runas que você grava";
                case PStat.RuneDust: return "+" + pct + "% de Pó de Runa ao desmontar itens";
                case PStat.RuneSteady: return "Anel da gravação " + pct + "% mais lento (mais tempo para acertar)";
                case PStat.RuneSave: return "-" + pct + "% de Pó de Runa gasto ao gravar (e menos perda quando racha)";
                case PStat.RuneXp: return "+" + pct + "% de XP de mestre de runas";
                case PStat.ChopSpeed: return "+" + pct + "% de velocidade de corte de árvores";
                case PStat.WoodExtra: return "+" + pct + "% de chance de madeira extra ao cortar";
                case PStat.WoodRare: return "+" + pct + "% de chance de madeira rara ao cortar";
                case PStat.WoodSave: return "Receitas de armas usam " + pct + "% menos madeira";
                case PStat.Intel: return "+" + pct + "% de Inteligência (dano das habilidades; metade na ultimate)";
                case PStat.HealPow: return "+" + pct + "% de Poder de Cura" + wb;
                case PStat.Basic: return (v < 0f ? "-" : "+") + (v < 0f ? -pct : pct) + "% de dano do golpe básico";
            }
            // Unhandled stats return an empty string, which Describe still joins in as a blank
            // line.
            return "";
        }

        /// <summary>Bitmask of the skills this weapon has unlocked. The first two are always unlocked.</summary>
        public static int UnlockMask(WorldSave s, int weapon)
        {
            // Bits 0 and 1 are set up front, so skills 0 and 1 count as unlocked even with no
            // bought nodes.
            int mask = 3;
            if (s.passives == null) return mask;
            foreach (int id in s.passives)
            {
                // Id 0 and out-of-range ids are skipped; hidden nodes are not filtered here.
                if (id <= 0 || id >= Nodes.Count) continue;
                var n = Nodes[id];
                if (n.kind != PNodeKind.Skill || n.weapon != weapon || n.skill < 0) continue;
                // Each owned unlock node sets the bit for its skill: owning the node for skill 3
                // turns mask 3 into 11.
                mask |= 1 << n.skill;
            }
            return mask;
        }

        public static bool HasBuff(WorldSave s, int buff)
        {
            // Has treats id 0 as owned, and 0 is the unset value in BuffNode, so the > 0 check
            // stops a buff with no node from reading as owned.
            return buff >= 0 && buff < BuffNode.Length && Has(s, BuffNode[buff]) && BuffNode[buff] > 0;
        }

        /// <summary>General points: character level minus the starting one, plus giant kills.</summary>
        public static int PointsTotal(WorldSave s) => s.level - 1 + s.giantKills;
        // General points only count the General web; weapon buys have their own pool (per weapon level).
        public static int PointsSpent(WorldSave s)
        {
            // Counts only visible general nodes; weapon nodes are paid from their weapon's own
            // pool, and hidden nodes cost nothing here.
            int n = 0;
            if (s.passives != null) foreach (int id in s.passives)
                if (id > 0 && id < Nodes.Count && Nodes[id].weapon < 0 && !Nodes[id].hidden) n++;
            return n;
        }
        /// <summary>Strips bought nodes that are hidden now. Returns how many were removed.</summary>
        public static int StripHidden(WorldSave s)
        {
            if (s == null || s.passives == null) return 0;
            // Id 0 and ids outside the list are kept; the return value is the number of entries
            // removed.
            return s.passives.RemoveAll(id => id > 0 && id < Nodes.Count && Nodes[id].hidden);
        }

        /// <summary>
        /// Level 10 with 2 giant kills gives 11 points; with 13 general nodes bought, the result is
        /// clamped to 0 rather than -2.
        /// </summary>
        public static int PointsFree(WorldSave s) => Mathf.Max(0, PointsTotal(s) - PointsSpent(s));

        // --- weapon mastery: its own pool, one point per weapon level.
        public static int WeaponPointsTotal(WorldSave s, int w) => !s.OwnsWeapon(w) ? 0 : s.WeaponLevel(w);
        public static int WeaponPointsSpent(WorldSave s, int w)
        {
            // Counts every node tagged with w, hidden ones included, against that weapon's level.
            int n = 0;
            if (s.passives != null) foreach (int id in s.passives)
                if (id > 0 && id < Nodes.Count && Nodes[id].weapon == w) n++;
            return n;
        }
        /// <summary>
        /// Clamped at 0, so spending more than the weapon level gives zero free points rather than
        /// a negative count.
        /// </summary>
        public static int WeaponPointsFree(WorldSave s, int w) => Mathf.Max(0, WeaponPointsTotal(s, w) - WeaponPointsSpent(s, w));

        /// <summary>Whether the node is owned. Node 0 is the start; hidden nodes never count.</summary>
        public static bool Has(WorldSave s, int id)
        {
            // Node 0 is the start and always counts as owned, even for a null save.
            if (id == 0) return true;
            // A hidden node reads as not owned even when its id is in the save.
            if (id > 0 && id < Nodes.Count && Nodes[id].hidden) return false;
            // Ids past the end of Nodes fall through to the plain list lookup.
            return s != null && s.passives != null && s.passives.Contains(id);
        }
        public static bool CanTake(WorldSave s, int id, out string why)
        {
            why = "";
            // Invalid ids and hidden nodes fail with an empty reason; every other failure sets a
            // message.
            if (id <= 0 || id >= Nodes.Count) { why = ""; return false; }
            if (Has(s, id)) { why = "Já aprendido"; return false; }
            var n = Nodes[id];
            if (n.hidden) { why = ""; return false; }
            // Weapon nodes need the weapon to be owned and a free point in that weapon's pool,
            // while general nodes need a free general point. s is dereferenced here, so it must
            // not be null.
            if (n.weapon >= 0)
            {
                if (!s.OwnsWeapon(n.weapon)) { why = "Consiga um(a) " + SelvaNex.WeaponRegistry.Names[n.weapon] + " primeiro"; return false; }
                if (WeaponPointsFree(s, n.weapon) <= 0) { why = "Sem pontos de " + SelvaNex.WeaponRegistry.Names[n.weapon] + " (suba o nível da arma)"; return false; }
            }
            else if (PointsFree(s) <= 0) { why = "Sem pontos (suba de nível ou derrote chefes)"; return false; }
            // The level check applies only to weapon nodes and runs after the point check, so a
            // node that is both unaffordable and underleveled reports the points message.
            if (n.reqWeaponLevel > 0 && n.weapon >= 0 && s.WeaponLevel(n.weapon) < n.reqWeaponLevel)
            { why = "Evolua " + SelvaNex.WeaponRegistry.Names[n.weapon] + " até o nível " + n.reqWeaponLevel + " (agora " + s.WeaponLevel(n.weapon) + ")"; return false; }
            // Path roots skip the adjacency check, which is how a weapon sector is first entered.
            if (n.weaponRoot) return true; // weapon root, free to enter
            // A general node needs any owned neighbor, node 0 included since Has always returns
            // true for it. A weapon node needs an owned neighbor of the same weapon, so general
            // web links never open a weapon sector.
            foreach (int l in n.links)
                if (Has(s, l) && (n.weapon < 0 || Nodes[l].weapon == n.weapon)) return true;
            why = "Precisa estar ligado a um nó aprendido";
            return false;
        }

        /// <summary>Sum of the stats of the nodes the player has in relation to the given weapon.</summary>
        public static StatBlock Compute(WorldSave s, int weapon)
        {
            var sb = new StatBlock();
            // A save with no passives list gets the StatBlock exactly as constructed.
            if (s.passives == null) return sb;
            foreach (int id in s.passives)
            {
                if (id <= 0 || id >= Nodes.Count) continue;
                var n = Nodes[id];
                // Hidden nodes contribute neither stats nor unlock bits.
                if (n.hidden) continue;
                // Unlock bits are added to whatever unlockMask the new StatBlock starts with;
                // unlike UnlockMask, this method does not set bits 0 and 1 itself.
                if (n.kind == PNodeKind.Skill && n.weapon == weapon && n.skill >= 0) sb.unlockMask |= 1 << n.skill;
                for (int i = 0; i < n.stats.Count; i++)
                {
                    float v = n.vals[i];
                    switch (n.stats[i])
                    {
                        // Plain stats count from any owned node, including nodes in other weapons'
                        // sectors: the Hp on weapon 2's named nodes adds to hp whatever weapon is
                        // passed.
                        case PStat.Dmg: sb.dmg += v; break;
                        case PStat.Hp: sb.hp += v; break;
                        case PStat.Taken: sb.taken += v; break;
                        case PStat.Cdr: sb.cdr += v; break;
                        case PStat.Move: sb.move += v; break;
                        case PStat.Crit: sb.crit += v; break;
                        // The crit multiplier is first raised to at least 1.75 and then increased.
                        // From a start at or below 1.75, owning nodes worth 0.2 and 0.3 gives 1.75
                        // + 0.2 + 0.3 = 2.25.
                        case PStat.CritMult: sb.critMult = Mathf.Max(sb.critMult, 1.75f) + v; break;
                        case PStat.Execute: sb.execute += v; break;
                        case PStat.UltGain: sb.ultGain += v; break;
                        case PStat.Lifesteal: sb.lifesteal += v; break;
                        case PStat.Regen: sb.regen += v; break;
                        case PStat.Chain: sb.chain += v; break;
                        case PStat.DodgeCdr: sb.dodgeCdr += v; break;
                        case PStat.Knock: sb.knockResist += v; break;
                        // weapon-specific: only the matching weapon
                        case PStat.WDmg: if (n.weapon == weapon) sb.dmg += v; break;
                        case PStat.WCdr: if (n.weapon == weapon) sb.cdr += v; break;
                        case PStat.WCrit: if (n.weapon == weapon) sb.crit += v; break;
                        case PStat.Ore: sb.ore += v; break;
                        case PStat.MineSpeed: sb.mineSpeed += v; break;
                        case PStat.Gem: sb.gem += v; break;
                        // Per-skill bonuses go to the slot of the node's skill index and are
                        // skipped if that index is outside the array.
                        case PStat.SkillDmg: if (n.weapon == weapon && n.skill >= 0 && n.skill < sb.skillDmg.Length) sb.skillDmg[n.skill] += v; break;
                        case PStat.SkillCdr: if (n.weapon == weapon && n.skill >= 0 && n.skill < sb.skillCdr.Length) sb.skillCdr[n.skill] += v; break;
                        case PStat.UltDmg: if (n.weapon == weapon) sb.ultDmg += v; break;
                        case PStat.BuffPow: sb.buffPow += v; break;
                        case PStat.BuffDur: sb.buffDur += v; break;
                        case PStat.AtkSpd: sb.atkSpd += v; break;
                        case PStat.WAtkSpd: if (n.weapon == weapon) sb.atkSpd += v; break;
                        case PStat.RunePower: sb.runePower += v; break;
                        case PStat.RuneDust: sb.runeDust += v; break;
                        case PStat.RuneSteady: sb.runeSteady += v; break;
                        case PStat.RuneSave: sb.runeSave += v; break;
                        case PStat.RuneXp: sb.runeXp += v; break;
                        case PStat.ChopSpeed: sb.chopSpeed += v; break;
                        case PStat.WoodExtra: sb.woodExtra += v; break;
                        case PStat.WoodRare: sb.woodRare += v; break;
                        case PStat.WoodSave: sb.woodSave += v; break;
                        case PStat.Intel: sb.intel += v; break;
                        case PStat.Basic: sb.basic += v; break;
                        // Heal power counts from general nodes and from the given weapon's nodes,
                        // but not from other weapons' nodes.
                        case PStat.HealPow: if (n.weapon < 0 || n.weapon == weapon) sb.healPow += v; break;
                    }
                }
            }
            return sb;
        }
    }
}
