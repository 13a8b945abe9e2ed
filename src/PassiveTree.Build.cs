/*
 * Lays out the passive tree in polar coordinates around the origin. Each of six branches gets
 * eight nodes that alternate minor and notable, then a ring node. Midpoints join neighbouring ring
 * nodes, and keystones and a craft chain hang off the branch tips. GeneralCount marks where these
 * general nodes end, before the weapon clusters. Buff clusters, weapon buffs and masteries are
 * added afterwards by helpers. The static arrays are cleared first so the tree can be built again.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public static partial class PassiveTree
    {
        const float RingR = 620f;       // anel que liga os seis ramos gerais
        const float WeaponR = 1250f;    // centro dos conjuntos de arma

        /// <summary>Monta a árvore inteira: origem (id 0), seis ramos gerais com notáveis e pedras
        /// angulares, o anel, os conjuntos de arma de cada ramo, os buffs entre os ramos e as maestrias.</summary>
        static void Build()
        {
            Nodes.Clear();
            Array.Clear(WeaponCenter, 0, WeaponCenter.Length);
            Array.Clear(WeaponKey, 0, WeaponKey.Length);
            Array.Clear(WeaponDir, 0, WeaponDir.Length);
            Array.Clear(BuffNode, 0, BuffNode.Length);
            Array.Clear(ClassNode, 0, ClassNode.Length);
            var start = Add(Vector2.zero, PNodeKind.Start, -1, "Origem");

            var ring = new PNode[6];
            var tips = new PNode[6];
            for (int gi = 0; gi < 6; gi++)
            {
                int g = BranchOrder[gi];
                float ang = BranchAngle(g);
                PNode prev = start;
                int k = 0;
                // Radii go from 90 to 510 in steps of 60. Odd i (1, 3, 5, 7) gives four notables
                // per branch, shifted alternately +6° and -6°.
                for (int i = 0; i < 8; i++)
                {
                    float r = 90f + i * 60f;
                    PNode n;
                    if (i % 2 == 1)
                    {
                        // notáveis a cada dois passos, um pouco para os lados
                        n = Add(Pol(ang + (k % 2 == 0 ? 6f : -6f), r), PNodeKind.Notable, g, NotableNames[g][k]);
                        Notable(n, g, k); k++;
                    }
                    else
                    {
                        // (i / 2) % 2 alternates the minor stat: i = 0 and 4 use Minor[g][0],
                        // while i = 2 and 6 use Minor[g][1].
                        PStat st = Minor[g][(i / 2) % 2];
                        n = S(Add(Pol(ang, r), PNodeKind.Minor, g, GroupNames[g]), st, MinorVal(st));
                    }
                    Link(prev, n); prev = n;
                }
                // The tip is the last notable, at radius 510.
                tips[gi] = prev;
                PStat rs = Minor[g][0];
                ring[gi] = S(Add(Pol(ang, RingR), PNodeKind.Minor, g, GroupNames[g]), rs, MinorVal(rs));
                Link(prev, ring[gi]);
            }
            // o anel: um nó entre cada par de ramos vizinhos
            var mid = new PNode[6];
            for (int gi = 0; gi < 6; gi++)
            {
                int g = BranchOrder[gi], g2 = BranchOrder[(gi + 1) % 6];
                // Each midpoint sits 30° before its branch and carries half of both neighbours'
                // second minor stat. The % 6 link closes the ring.
                float a = BranchAngle(g) - 30f;
                mid[gi] = Add(Pol(a, RingR), PNodeKind.Minor, g, GroupNames[g]);
                S(mid[gi], Minor[g][1], MinorVal(Minor[g][1] ) * 0.5f); S(mid[gi], Minor[g2][1], MinorVal(Minor[g2][1]) * 0.5f);
                Link(ring[gi], mid[gi]); Link(mid[gi], ring[(gi + 1) % 6]);
            }

            // pedras angulares especiais, na ponta dos ramos
            PNode Key(int g, string name, float side)
            {
                int gi = Array.IndexOf(BranchOrder, g);
                // A keystone sits at radius 550, offset 12° to the side, and links to its branch's
                // tip. Array.IndexOf turns the group id into a branch position.
                var n = Add(Pol(BranchAngle(g) + side, RingR - 70f), PNodeKind.Keystone, g, name);
                Link(tips[gi], n);
                return n;
            }
            var heal = Key(1, "Coração Curandeiro", 12f);
            S(S(heal, PStat.HealPow, 0.25f), PStat.Regen, 0.01f);
            HealKeyNode = heal.id;
            var cart = Key(3, "Mercador Andarilho", 12f);
            MerchantNode = cart.id;
            var runes = Key(5, "Mestre das Runas", 12f);
            S(S(S(runes, PStat.RunePower, 0.15f), PStat.RuneDust, 0.20f), PStat.RuneXp, 0.20f);
            S(runes, PStat.RuneSave, 0.10f); S(runes, PStat.RuneSteady, 0.10f);
            RuneMasterNode = runes.id;
            // ofícios: mineração e madeira, no ramo da defesa
            {
                // The craft chain starts at the tip of group 4 and runs inward from radius 540 in
                // steps of 50, ending at 190. Only the last of its eight nodes is notable; craft
                // and val are parallel arrays.
                int g = 4; PNode prev = tips[Array.IndexOf(BranchOrder, g)];
                PStat[] craft = { PStat.Ore, PStat.MineSpeed, PStat.Gem, PStat.ChopSpeed, PStat.WoodExtra, PStat.WoodRare, PStat.WoodSave, PStat.Basic };
                float[] val = { 0.10f, 0.08f, 0.05f, 0.10f, 0.10f, 0.05f, 0.08f, 0.05f };
                for (int i = 0; i < craft.Length; i++)
                {
                    var n = S(Add(Pol(BranchAngle(g) - 14f, RingR - 80f - i * 50f), i == craft.Length - 1 ? PNodeKind.Notable : PNodeKind.Minor, g, "Ofícios"), craft[i], val[i]);
                    Link(prev, n); prev = n;
                }
            }
            GeneralCount = Nodes.Count;

            // conjuntos de arma: três por ramo, em leque
            for (int gi = 0; gi < 6; gi++)
            {
                int g = BranchOrder[gi];
                for (int j = 0; j < 3; j++)
                {
                    int w = Trio[g][j];
                    // Skips ids outside 0 to 41 and weapons marked removed.
                    if (w < 0 || w >= 42 || WeaponRegistry.Removed(w)) continue;
                    // The three clusters fan out at -18°, 0° and +18°, and the middle one is
                    // pushed 160 units further out.
                    BuildWeaponCluster(w, BranchAngle(g) + (j - 1) * 18f, ring[gi], RingR, WeaponR + (j == 1 ? 160f : 0f));
                }
            }
            // buffs entre os ramos
            for (int gi = 0; gi < 6; gi++)
            {
                int slot = BuffAfter[gi];
                float a = BranchAngle(BranchOrder[gi]) - 30f;
                // Each buff slot shares the midpoint angle, and its cluster is anchored to that
                // midpoint node.
                BuffAngle[slot] = a;
                BuildBuffCluster(slot, a, mid[gi], RingR);
            }
            AddWeaponBuffNodes();
            AddMasteryFillers();
            BuildKeystoneDescs();
            cart.desc = CartDesc;
        }
    }
}
