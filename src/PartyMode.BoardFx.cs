/*
 * Builds and animates the party board's visual layer: box-built icons for each space type, trap
 * and coin markers, fork arrows, landing bursts, destination beacons, a 3D dice roll and the
 * camera framing. The Build methods create their objects hidden under boardRoot or root.
 * UpdateBoardFx then shows, places and pulses them each frame from shared state such as st,
 * turnSeat, seats, askKind and spaces. ExactSteps and PrevSpace walk the space graph through the
 * next0/next1 links. UpdateCamera hands the shared CameraRig a focus, distance and pitch, picked
 * from the current phase in a fixed order of priority.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem.UI;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using AuthenticationService = Unity.Services.Authentication.AuthenticationService;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Exceptions;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using ISession = Unity.Services.Multiplayer.ISession;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
        {
        // ---------------- ícones dos espaços ----------------

        private void Icon(int index, byte type, Vector3 o)
        {
            Color cream = Hex("ffffff");
            // The type picks which icon is drawn around o; a type outside 0..11 draws nothing.
            switch (type)
            {
                case 0:
                    // A 4x4 checkerboard of 0.4-wide tiles whose centres run from -0.6 to 0.6, so
                    // the tiles cover -0.8..0.8 on each axis; an even a+b sum picks the dark
                    // colour.
                    for (int a = 0; a < 4; a++) for (int b = 0; b < 4; b++)
                        {
                            AddC(o + new Vector3(-0.6f + a * 0.4f, 0f, -0.6f + b * 0.4f),
                                 new Vector3(0.4f, 0.05f, 0.4f), ((a + b) % 2 == 0) ? Hex("1d1826") : cream, false);
                        }
                    // A 1.8-tall box centred at half its height, so it rests at o's level at the
                    // corner (1.2, 1.2); the next box sits near its top.
                    AddC(o + new Vector3(1.2f, 0.9f, 1.2f), new Vector3(0.1f, 1.8f, 0.1f), Hex("c9a24a"), false);
                    AddC(o + new Vector3(1.2f, 1.55f, 0.85f), new Vector3(0.06f, 0.5f, 0.7f), Hex("ff5a6a"), true);
                    break;
                case 1:
                    // Two bars of equal size, one along x and one along z, overlap at o to form a
                    // cross.
                    AddC(o, new Vector3(0.7f, 0.05f, 0.2f), Hex("cfe6ff"), true);
                    AddC(o, new Vector3(0.2f, 0.05f, 0.7f), Hex("cfe6ff"), true);
                    break;
                case 2:
                    AddC(o, new Vector3(0.7f, 0.05f, 0.22f), Hex("ffd0d0"), true);
                    break;
                case 3:
                    AddC(o + new Vector3(0, 0.15f, 0), new Vector3(0.55f, StepTime, 0.5f), Hex("d8b07a"), false);
                    AddC(o + new Vector3(0, 0.36f, 0), new Vector3(0.22f, 0.14f, 0.22f), Hex("ffe07a"), true);
                    break;
                case 4:
                    AddC(o + new Vector3(0f, 0f, 0.12f), new Vector3(0.18f, 0.05f, 0.5f), cream, true);
                    AddC(o + new Vector3(0f, 0f, -0.32f), new Vector3(0.18f, 0.05f, 0.18f), cream, true);
                    break;
                case 5:
                    // Four pairs of stacked boxes on a 0.35 radius, at k·90° plus 0.78 rad, which
                    // puts them near the diagonals rather than on the axes.
                    for (int k = 0; k < 4; k++)
                    {
                        float ang = k * Mathf.PI / 2f + 0.78f;
                        Vector3 at = o + new Vector3(Mathf.Cos(ang) * 0.35f, 0f, Mathf.Sin(ang) * 0.35f);
                        AddC(at + new Vector3(0, 0.12f, 0), new Vector3(0.2f, 0.24f, 0.2f), Hex("b8b8c4"), false);
                        AddC(at + new Vector3(0, StepTime, 0), new Vector3(0.1f, 0.14f, 0.1f), Hex("e8e8f0"), false);
                    }
                    break;
                case 6:
                    // The goal object draws this icon itself; with no goal the space stays bare.
                    goal?.BuildSpaceIcon(o);
                    break;
                case 7:
                    Color cy2 = Hex("ffe0ee");
                    AddC(o + new Vector3(-0.17f, 0, 0.12f), new Vector3(StepTime, 0.05f, 0.26f), cy2, true);
                    AddC(o + new Vector3(0.17f, 0, 0.12f), new Vector3(StepTime, 0.05f, 0.26f), cy2, true);
                    AddC(o + new Vector3(0, 0, -0.08f), new Vector3(0.56f, 0.05f, 0.2f), cy2, true);
                    AddC(o + new Vector3(0, 0, -0.26f), new Vector3(0.24f, 0.05f, 0.16f), cy2, true);
                    break;
                case 8:
                    AddC(o + new Vector3(0, 0.25f, 0), new Vector3(0.9f, 0.5f, 0.7f), Hex("f4f0e6"), false);
                    for (int s = 0; s < 4; s++)
                    {
                        AddC(o + new Vector3(-0.39f + s * 0.26f, 0.58f, 0f), new Vector3(0.26f, 0.16f, 0.9f),
                             (s % 2 == 0) ? Hex("2ac8b8") : Hex("ffffff"), false);
                    }
                    AddC(o + new Vector3(0f, 0.2f, 0.36f), new Vector3(StepTime, 0.36f, 0.04f), Hex("ffd23f"), true);
                    break;
                case 9:
                    AddC(o + new Vector3(0f, 0f, 0.1f), new Vector3(StepTime, 0.05f, StepTime), Hex("fff0b0"), true);
                    AddC(o + new Vector3(0f, 0f, -0.2f), new Vector3(0.12f, 0.05f, 0.32f), Hex("fff0b0"), true);
                    break;
                case 10:
                    // Eight small boxes at 45° steps on a 0.48 radius ring, then one box at the
                    // centre.
                    for (int g = 0; g < 8; g++)
                    {
                        float ang = g * Mathf.PI / 4f;
                        AddC(o + new Vector3(Mathf.Cos(ang) * 0.48f, 0f, Mathf.Sin(ang) * 0.48f),
                             new Vector3(0.18f, 0.05f, 0.18f), Hex("d8d0ff"), true);
                    }
                    AddC(o, new Vector3(StepTime, 0.05f, StepTime), Hex("ffffff"), true);
                    break;
                case 11:
                    PSpace sp = spaces[index];
                    Vector3 ahead;
                    // The icon points toward next0 when a map push is active and that link exists.
                    // Otherwise it points back toward the predecessor, and falls back to world
                    // forward when there is none.
                    int n0 = sp.next0;
                    if (mapDef.currentPush >= 0 && n0 >= 0) ahead = spaces[n0].pos - sp.pos;
                    else
                    {
                        int pr = PrevSpace(index);
                        ahead = pr >= 0 ? (spaces[pr].pos - sp.pos) : Vector3.forward;
                    }
                    // The direction is flattened, and a near-zero vector is replaced by forward,
                    // because LookRotation and Normalize need a usable non-zero direction.
                    ahead.y = 0f;
                    if (ahead.sqrMagnitude < 0.001f) ahead = Vector3.forward;
                    ahead.Normalize();
                    Quaternion fr = Quaternion.LookRotation(ahead);
                    // side -1 and +1 place two chevrons, one behind and one ahead of the space
                    // along the chosen direction, each 0.08 further forward. Each chevron is two
                    // bars turned +40° and -40° in the direction's frame.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        for (int arm = 0; arm < 2; arm++)
                        {
                            MapOBox(o + ahead * (side * StepTime + 0.08f) + fr * new Vector3(arm == 0 ? -0.16f : 0.16f, 0.025f, 0f),
                                new Vector3(0.12f, 0.05f, 0.44f), fr * Quaternion.Euler(0f, (arm == 0 ? 40f : -40f), 0f), Hex("e8fbff"), true, 1f);
                        }
                    }
                    break;
            }
        }

        // ---------------- bifurcações e dicas ----------------

        int PrevSpace(int i)
        {
            // Returns the first space whose next0 is i and that has no fork, as soon as it is
            // found. Failing that it keeps the last forked space whose next0 is i. A space
            // reaching i only through next1 is used only while nothing else has matched, and a
            // later next0 match replaces it. Returns -1 when no space links to i.
            int best = -1;
            for (int k = 0; k < spaces.Count; k++)
            {
                // prefere o predecessor principal (next0==i e sem fork); na falta, o ramo principal
                if (spaces[k].next0 == i)
                {
                    if (spaces[k].fork < 0) return k;
                    best = k;
                }
                else if (spaces[k].next1 == i && best < 0) best = k;
            }
            return best;
        }

        // ---------------- marcadores nas casas ----------------

        Transform MarkTrap(Vector3 at)
        {
            // Three stacked boxes under one pivot: a base, a narrow middle and an orange top at
            // TileTop height. The caller positions the pivot at a space corner.
            Transform m = VoxelFactory.Pivot(boardRoot, at, "Mola");
            VoxelFactory.Cube(m, new Vector3(0f, 0.08f, 0f), new Vector3(0.5f, 0.16f, 0.5f), Hex("6a6a74"), false, false, true, "v");
            VoxelFactory.Cube(m, new Vector3(0f, 0.26f, 0f), new Vector3(0.2f, 0.2f, 0.2f), Hex("c8c8d0"), false, false, true, "v");
            VoxelFactory.Cube(m, new Vector3(0f, TileTop, 0f), new Vector3(0.44f, 0.1f, 0.44f), Hex("ff9a3c"), true, false, true, "v");
            return m;
        }

        Transform MarkPile(Vector3 at)
        {
            Transform m = VoxelFactory.Pivot(boardRoot, at, "Moedas");
            Color gold = Hex("ffd23f");
            // Three coin boxes stepped 0.08 in both x and y, so i=0 sits at (-0.08, 0.05) and i=2
            // at (0.08, 0.21). A loose fourth box sits beside them.
            for (int i = 0; i < 3; i++)
            {
                VoxelFactory.Cube(m, new Vector3(i * 0.08f - 0.08f, 0.05f + i * 0.08f, 0f),
                                  new Vector3(0.34f, 0.07f, 0.34f), gold, true, false, false, "v");
            }
            VoxelFactory.Cube(m, new Vector3(0.22f, 0.05f, 0.18f), new Vector3(StepTime, 0.07f, StepTime), gold, true, false, false, "v");
            return m;
        }

        void RefreshTrap(int i)
        {
            // Out-of-range indices and unbuilt marker arrays are ignored. A space shows a trap
            // marker only while trapOwner holds an owner index of 0 or more there.
            if (trapMarks == null || i < 0 || i >= trapMarks.Length) return;
            bool should = trapOwner != null && trapOwner[i] >= 0;
            // The marker is created lazily the first time it is needed, at the space's (+0.62,
            // -0.62) corner, and is afterwards only toggled.
            if (should && trapMarks[i] == null)
                trapMarks[i] = MarkTrap(spaces[i].pos + new Vector3(0.62f, TileTop, -0.62f));
            // SetActive is called only when the state actually differs, so calling this every
            // refresh is cheap.
            if (trapMarks[i] != null && trapMarks[i].gameObject.activeSelf != should) trapMarks[i].gameObject.SetActive(should);
        }

        void RefreshPile(int i)
        {
            // Same lazy create-then-toggle pattern as RefreshTrap, for spaces whose pile count is
            // above zero. It uses the opposite (-0.62, -0.62) corner so the two markers can share
            // a space.
            if (pileMarks == null || i < 0 || i >= pileMarks.Length) return;
            bool should = pile != null && pile[i] > 0;
            if (should && pileMarks[i] == null)
                pileMarks[i] = MarkPile(spaces[i].pos + new Vector3(-0.62f, TileTop, -0.62f));
            if (pileMarks[i] != null && pileMarks[i].gameObject.activeSelf != should) pileMarks[i].gameObject.SetActive(should);
        }

        void BuildForkArrows()
        {
            // Arrow 0 is later aimed at next0 and arrow 1 at next1 by UpdateBoardFx. This fills
            // exactly two slots of forkArrows, so the array needs at least two.
            for (int side = 0; side < 2; side++)
            {
                Transform arr = VoxelFactory.Pivot(boardRoot, Vector3.zero, "SetaCaminho" + side);
                Color col = side == 0 ? Hex("8fe0ff") : Hex("ffd23f"); // azul = principal, dourado = ramo
                // The shapes go under an inner pivot, so the outer transform can be moved, turned
                // and scaled as one.
                Transform b = VoxelFactory.Pivot(arr, Vector3.zero, "Seta");
                VoxelFactory.Cube(b, new Vector3(0f, 0f, -0.35f), new Vector3(0.26f, 0.16f, 0.8f), col, true, false, false, "v");
                VoxelFactory.Cube(b, new Vector3(-0.2f, 0f, 0.18f), new Vector3(0.24f, 0.16f, 0.72f), col, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 40f, 0);
                VoxelFactory.Cube(b, new Vector3(0.2f, 0f, 0.18f), new Vector3(0.24f, 0.16f, 0.72f), col, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, -40f, 0);
                // A flat base plate under the arrow, 45% of the way from the arrow colour to
                // black.
                VoxelFactory.Cube(b, new Vector3(0f, -0.09f, -0.1f), new Vector3(0.5f, 0.04f, 1.3f), Color.Lerp(col, Color.black, 0.45f), true, false, false, "v");
                arr.gameObject.SetActive(false);
                forkArrows[side] = arr;
            }
        }

        void HideForkArrows()
        {
            // Only active arrows are switched off, which avoids redundant SetActive calls every
            // frame.
            for (int s = 0; s < 2; s++) if (forkArrows[s] != null && forkArrows[s].gameObject.activeSelf) forkArrows[s].gameObject.SetActive(false);
        }

        // ---------------- efeito ao pousar numa casa ----------------

        void LandFx(int s, int type)
        {
            // s indexes seats. A missing pawn or a type with no entry in SpaceColors skips the
            // whole effect.
            PartyPawn pw = seats[s].pawn;
            if (pw == null || type < 0 || type >= SpaceColors.Length) return;
            Color col = SpaceColors[type];
            // anel de choque + faísca vertical na cor da casa
            Fx.Ring(pw.root.position, 0.5f, col, 24, 5f, 0.15f, StepTime, 0.45f);
            Fx.Ring(pw.root.position + Vector3.up * 0.05f, 1.1f, Color.Lerp(col, Color.white, 0.4f), ItSteal, 3f, 0.1f, 0.18f, 0.5f);
            Fx.Burst(pw.root.position + Vector3.up * 0.4f, col, 10, 4f, 0.12f, 0.5f, 14f, 0.6f);
            Fx.Pillar(pw.root.position, Color.Lerp(col, Color.white, StepTime), 3.2f, 0.7f, 0.35f);
            // pose do peão conforme a casa
            if (type == 2 || type == 5) { pw.pose = 2; cheerUntil[s] = Time.time + 1.2f; }
            else if (type == 1 || type == 6 || type == 7 || type == 9) { pw.pose = 1; cheerUntil[s] = Time.time + 1.1f; }
        }

        // ---------------- FX do tabuleiro ----------------

        /// <summary>Marcadores dos até 10 destinos possíveis da jogada e o anel de VOCÊ ESTÁ AQUI.</summary>
        void BuildBeacons()
        {
            // Exactly ten beacons are created, so beacons must hold at least ten slots.
            // UpdateBeacons shows only as many destinations as there are beacons.
            for (int i = 0; i < 10; i++)
            {
                Transform b = VoxelFactory.Pivot(boardRoot, Vector3.zero, "Destino");
                Color gold = Hex("fff2a0");
                // quatro barras em volta
                for (int a = 0; a < 4; a++)
                {
                    float ang = a * 90f;
                    // Each bar is pushed 1.02 out along its own yaw and turned to match, so the
                    // four bars form a square frame around the space.
                    VoxelFactory.Cube(b, Quaternion.Euler(0, ang, 0) * new Vector3(0f, 0.02f, 1.02f), new Vector3(1.5f, 0.05f, 0.12f), gold, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, ang, 0);
                }
                // A 3.2-tall pole centred at 1.6 rests on the beacon base, and the box on top is
                // turned 45° on two axes.
                VoxelFactory.Cube(b, new Vector3(0f, 1.6f, 0f), new Vector3(0.08f, 3.2f, 0.08f), new Color(1f, 0.95f, 0.6f), true, false, false, "v");
                VoxelFactory.Cube(b, new Vector3(0f, 3.3f, 0f), new Vector3(StepTime, StepTime, StepTime), gold, true, false, false, "v").transform.localRotation = Quaternion.Euler(45f, 0f, 45f);
                b.gameObject.SetActive(false);
                beacons[i] = b;
            }
            hereMark = VoxelFactory.Pivot(boardRoot, Vector3.zero, "VoceEstaAqui");
            // Eight bars at 45° steps on a 1.25 radius make the ring that follows the active pawn.
            for (int k = 0; k < 8; k++)
            {
                float ang = k * 45f;
                VoxelFactory.Cube(hereMark, Quaternion.Euler(0, ang, 0) * new Vector3(0f, 0f, 1.25f), new Vector3(0.5f, 0.05f, 0.14f), Color.white, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, ang, 0);
            }
            hereMark.gameObject.SetActive(false);
        }

        /// <summary>Casas alcançadas com exatamente k passos a partir de from.</summary>
        void ExactSteps(int from, int k, List<int> outList)
        {
            // The list is cleared first, so an invalid start or k <= 0 returns it empty.
            outList.Clear();
            if (from < 0 || from >= spaces.Count || k <= 0) return;
            List<int> cur = new List<int> { from };
            List<int> nxt = new List<int>();
            // Each pass replaces the frontier with every space one link further on. Contains
            // removes duplicates within a step, so two paths meeting on the same space count once.
            // Example: from 5 (next0=6), with 6 having next0=7 and next1=20, k=2 gives {7, 20},
            // unless MapBranchBlockedAt(6) is true, in which case it gives {7}.
            for (int step = 0; step < k; step++)
            {
                nxt.Clear();
                foreach (int i in cur)
                {
                    PSpace sp = spaces[i];
                    if (sp.next0 >= 0 && !nxt.Contains(sp.next0)) nxt.Add(sp.next0);
                    if (sp.next1 >= 0 && !MapBranchBlockedAt(i) && !nxt.Contains(sp.next1)) nxt.Add(sp.next1);
                }
                // The two lists are swapped rather than reallocated. After the swap cur holds the
                // spaces reached so far.
                List<int> tmp = cur; cur = nxt; nxt = tmp;
                // Once more than 24 spaces are in the frontier, the walk stops early and returns
                // that frontier even if fewer than k steps were taken.
                if (cur.Count > 24) break;
            }
            outList.AddRange(cur);
        }

        void UpdateBeacons(float t)
        {
            // Does nothing until BuildBeacons has run.
            if (beacons[0] == null) return;
            bool moving = st == PSt.Board && ValidSeat(turnSeat) && seats[turnSeat].moveLeft > 0;
            int from = moving ? seats[turnSeat].space : -1;
            int steps = moving ? seats[turnSeat].moveLeft : -1;
            // Destinations are recomputed only when the start space or the remaining steps change.
            // Outside a move both are -1, so the list is cleared once and stays empty.
            if (from != beaconFrom || steps != beaconSteps)
            {
                beaconFrom = from;
                beaconSteps = steps;
                if (moving) ExactSteps(from, steps, beaconSpots);
                else beaconSpots.Clear();
            }
            Color seatCol = ValidSeat(turnSeat) ? seats[turnSeat].color : Color.white;
            for (int i = 0; i < 10; i++)
            {
                Transform b = beacons[i];
                // Beacon i shows destination i. Destinations beyond the tenth get no beacon.
                bool on = i < beaconSpots.Count;
                if (b.gameObject.activeSelf != on) b.gameObject.SetActive(on);
                if (!on) continue;
                b.position = spaces[beaconSpots[i]].pos + Vector3.up * 0.44f;
                // Adding i to the phase makes neighbouring beacons pulse out of step with each
                // other. Each beacon also spins at 40° per second.
                float pulse = 1f + Mathf.Sin(t * 6f + i) * 0.06f;
                b.localScale = new Vector3(pulse, 0.7f + Mathf.Sin(t * 3f + i) * StepTime, pulse);
                b.rotation = Quaternion.Euler(0f, t * 40f, 0f);
            }
            // The here-ring shows only on the board phase for a seat with a pawn, and not while
            // mgExt or duelExt is set.
            bool showHere = st == PSt.Board && ValidSeat(turnSeat) && seats[turnSeat].pawn != null && !mgExt && !duelExt;
            if (hereMark.gameObject.activeSelf != showHere) hereMark.gameObject.SetActive(showHere);
            if (!showHere) return;
            Vector3 p = seats[turnSeat].pawn.root.position;
            hereMark.position = new Vector3(p.x, p.y + 0.03f, p.z);
            hereMark.rotation = Quaternion.Euler(0f, -t * 70f, 0f);
            float sc = 1f + Mathf.Sin(t * 5f) * 0.08f;
            hereMark.localScale = new Vector3(sc, 1f, sc);
            // The material is swapped only when the turn seat's colour changes, cached in
            // hereColor. It is set as sharedMaterial on every child renderer.
            if (hereColor != seatCol)
            {
                hereColor = seatCol;
                Material mat = VoxelFactory.Unlit(seatCol);
                foreach (MeshRenderer mr in hereMark.GetComponentsInChildren<MeshRenderer>()) mr.sharedMaterial = mat;
            }
        }

        // ---------------- dados na cena ----------------

        void BuildDice()
        {
            // Dice A and B share a body colour with different pip colours; die G is the gold die
            // used by roll kind 2.
            dieA = BuildDie(Hex("fbf8f0"), Hex("2a2433"));
            dieB = BuildDie(Hex("fbf8f0"), Hex("c8323a"));
            dieG = BuildDie(Hex("ffd23f"), Hex("6a3a10"));
            HideDice();
        }

        Transform BuildDie(Color body, Color pip)
        {
            Transform d = VoxelFactory.Pivot(root, Vector3.zero, "Dado");
            VoxelFactory.Cube(d, Vector3.zero, Vector3.one * 0.9f, body, true, false, false, "v");
            for (int v = 1; v <= 6; v++)
            {
                // For face value v, n is its outward normal from DieNormals. u and w are two axes
                // lying in that face, chosen by which component of n dominates.
                Vector3 n = DieNormals[v - 1];
                Vector3 u, w;
                if (Mathf.Abs(n.y) > 0.5f) { u = Vector3.right; w = Vector3.forward; }
                else if (Mathf.Abs(n.z) > 0.5f) { u = Vector3.right; w = Vector3.up; }
                else { u = Vector3.forward; w = Vector3.up; }
                // Pips are thin (0.04) along the face normal and 0.16 along the face's two axes.
                Vector3 sc = new Vector3(Mathf.Abs(n.x) > 0.5f ? 0.04f : 0.16f, Mathf.Abs(n.y) > 0.5f ? 0.04f : 0.16f, Mathf.Abs(n.z) > 0.5f ? 0.04f : 0.16f);
                // Pips sit 0.455 out from the centre, just beyond the 0.45 half-size of the 0.9
                // body, on a grid with 0.24 spacing.
                void Pip(float a, float b) { VoxelFactory.Cube(d, n * 0.455f + u * (0.24f * a) + w * (0.24f * b), sc, pip, true, false, false, "v"); }
                // Odd values get a centre pip, 2 and up add one diagonal, 4 and up add the other,
                // and 6 adds the two middle-side pips. So 5 gives centre plus four corners, and 6
                // gives four corners plus two.
                if (v == 1 || v == 3 || v == 5) Pip(0f, 0f);
                if (v >= 2) { Pip(-1f, -1f); Pip(1f, 1f); }
                if (v >= 4) { Pip(1f, -1f); Pip(-1f, 1f); }
                if (v == 6) { Pip(-1f, 0f); Pip(1f, 0f); }
            }
            return d;
        }

        void HideDice()
        {
            if (dieA != null) dieA.gameObject.SetActive(false);
            if (dieB != null) dieB.gameObject.SetActive(false);
            if (dieG != null) dieG.gameObject.SetActive(false);
            // A negative rollT means no roll is playing; UpdateDice returns at once while it stays
            // negative.
            rollT = -1f;
        }

        /// <summary>Dispara a animação dos dados: kind 0 = um dado, 1 = dois dados, 2 = dado dourado.</summary>
        void StartRollFx(int seat, int kind, int v1, int v2)
        {
            rollSeat = seat; rollKind = kind;
            // v2 may be 0, which is how a single die keeps the shown sum equal to v1; v1 is kept
            // to 1..6.
            rollV1 = Mathf.Clamp(v1, 1, 6);
            rollV2 = Mathf.Clamp(v2, 0, 6);
            HideDice();
            rollT = 0f;
            Sfx.Play(Snd.Click, 0.6f, 0.8f);
        }

        Quaternion FaceUp(int v, float yawDeg)
        {
            // Turns the face of value v to point straight up, then applies the yaw about world Y.
            // Out-of-range values are clamped to 1..6.
            return Quaternion.Euler(0, yawDeg, 0) * Quaternion.FromToRotation(DieNormals[Mathf.Clamp(v, 1, 6) - 1], Vector3.up);
        }

        void UpdateDice(float dt)
        {
            // With no roll, an invalid seat or no pawn, nothing advances, so the animation pauses
            // rather than finishing.
            if (rollT < 0f || !ValidSeat(rollSeat) || seats[rollSeat].pawn == null) return;
            rollT += dt;
            Vector3 center = seats[rollSeat].pawn.root.position + Vector3.up * 3.4f;
            // Kind 2 uses the gold die, kind 1 adds die B beside die A, and any other kind shows
            // die A alone.
            Transform base1 = rollKind == 2 ? dieG : dieA;
            bool duals = rollKind == 1;
            for (int i = 0; i < (duals ? 2 : 1); i++)
            {
                Transform d = i == 0 ? base1 : dieB;
                if (d == null) continue;
                if (!d.gameObject.activeSelf) d.gameObject.SetActive(true);
                Vector3 off = duals ? new Vector3(i == 0 ? -0.65f : 0.65f, 0f, 0f) : Vector3.zero;
                // Flight phase for the first 1.05 s. The die grows and moves from the pawn's head
                // to 3.4 above it over the first 0.18 s. It spins the whole time and bounces, with
                // the bounce shrinking to zero at 1.05 s.
                if (rollT < 1.05f)
                {
                    float t = Mathf.Min(1f, rollT / 0.18f);
                    float bounce = Mathf.Abs(Mathf.Sin(rollT * 9f)) * 0.35f * (1f - rollT / 1.05f);
                    d.position = Vector3.Lerp(seats[rollSeat].pawn.Head, center + off, Mathf.SmoothStep(0, 1, t)) + Vector3.up * bounce;
                    d.rotation = Quaternion.Euler(rollT * 720f + i * 40f, rollT * 530f, rollT * 610f + i * 70f);
                    d.localScale = Vector3.one * Mathf.Lerp(0.4f, 1f, t);
                }
                else
                {
                    // pousados: param com o valor pra cima e dão um pulo de escala
                    float punch = (rollT - 1.05f) < 0.15f ? 1f + Mathf.Sin((rollT - 1.05f) / 0.15f * Mathf.PI) * 0.25f : 1f;
                    d.position = center + off;
                    d.localScale = Vector3.one * punch;
                    d.rotation = Quaternion.Slerp(d.rotation, FaceUp(i == 0 ? rollV1 : rollV2, 15f), 1f - Mathf.Exp(-dt * 18f));
                }
            }
            // True only on the single frame whose time step crosses 1.05 s, so the text, burst and
            // beep fire once per roll.
            if (rollT >= 1.05f && rollT - dt < 1.05f)
            {
                // pousou: número + faíscas
                int soma = rollV1 + rollV2;
                // Two dice show, for example, "3 + 5 = 8". A single die shows the sum followed by
                // "!". The beep pitch rises 0.03 per point, so a sum of 8 plays at 1.44.
                string txt = duals ? (rollV1 + " + " + rollV2 + " = " + soma) : (soma + "!");
                Fx.Text(txt, center + Vector3.up * 0.9f, rollKind == 2 ? Hex("ffd23f") : Color.white, 1.8f, 1.4f);
                Fx.Burst(center, rollKind == 2 ? Hex("ffd23f") : Hex("fff6d0"), 12, 4f, 0.1f, 0.5f, 14f, 0.6f);
                Sfx.Play(Snd.Beep, 0.6f, 1.2f + soma * 0.03f);
            }
            // The dice hide 2.4 s after the roll starts, which also resets rollT.
            if (rollT > 2.4f) HideDice();
        }

        void UpdateBoardFx(float dt)
        {
            // Order matters only in that the dice and the other per-frame updates run before the
            // fork arrows are placed.
            UpdateDice(dt);
            UpdateThemeFx(dt);
            UpdateMapPieces(dt);
            float t = Time.time;
            goal?.Tick(dt);
            // destinos possíveis da jogada
            UpdateBeacons(t);

            // askKind 2 means a fork choice for askSeat at space askA. Arrows show only while that
            // is pending on the board phase; otherwise both are hidden.
            if (askKind == 2 && ValidSeat(askSeat) && askA >= 0 && askA < spaces.Count && st == PSt.Board)
            {
                PSpace sp = spaces[askA];
                for (int a = 0; a < 2; a++)
                {
                    Transform ar = forkArrows[a];
                    if (ar == null) continue;
                    int target = (a == 0 ? sp.next0 : sp.next1);
                    // A missing link hides its arrow, so a fork with a single exit shows one
                    // arrow.
                    if (target < 0) { ar.gameObject.SetActive(false); continue; }
                    if (!ar.gameObject.activeSelf) ar.gameObject.SetActive(true);
                    Vector3 dir = spaces[target].pos - sp.pos; dir.y = 0f;
                    if (dir.sqrMagnitude < 0.001f) dir = Vector3.forward;
                    dir.Normalize();
                    float bob = Mathf.Abs(Mathf.Sin(t * 4f + a * 1.3f));
                    // The arrow floats 55% of the way toward its target and bobs both forward and
                    // up. It is pitched 12° downward toward the target.
                    ar.position = Vector3.Lerp(sp.pos, spaces[target].pos, 0.55f) + dir * (bob * 0.35f) + Vector3.up * (1.3f + bob * 0.25f);
                    ar.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(-12f, 0, 0);
                    // setas pulsam
                    float s = 1.35f + Mathf.Sin(t * 6f + a) * 0.08f;
                    ar.localScale = new Vector3(s, s, s);
                }
            }
            else HideForkArrows();
        }
        // ---------------- câmera ----------------

        void SetupCamera(bool snap)
        {
            CameraRig rig = CameraRig.I;
            if (rig == null || camPivot == null) return;
            // Clears any showcase, target list, side or height offset and FOV boost, so the rig
            // only follows camPivot.
            rig.showcase = false;
            rig.targets.Clear();
            rig.follow = camPivot;
            rig.followSharp = false;
            rig.followSide = 0f;
            rig.followHeight = 0f;
            rig.fovBoost = 0f;
            rig.followYaw = 0f;
            UpdateCamera();
            // snap jumps the rig straight to the new pivot instead of letting it glide there.
            if (snap) rig.SnapTo(camPivot.position, rig.followDist);
        }

        void UpdateCamera()
        {
            CameraRig rig = CameraRig.I;
            if (rig == null || camPivot == null) return;
            // If something else took over the rig's follow target, it is pointed back at camPivot
            // every frame.
            if (rig.follow != camPivot) { rig.showcase = false; rig.follow = camPivot; }

            float dist = 17f, pitch = 50f;
            Vector3 focus = boardCenter;

            bool mgView = st == PSt.MgIntro || st == PSt.MgCount || st == PSt.MgPlay || st == PSt.MgResults;
            // Larger boards pull the wide views back. boardSize 80 gives 1.25, so the lobby
            // distance becomes 82.5; the factor stays between 1 and 1.5.
            float wide = Mathf.Clamp(boardSize / 64f, 1f, 1.5f);
            // The first matching branch wins: menus and lobby, minigames, the goal's override, the
            // podium once finalStep is 1 or more, the overview, intro and final views, the map
            // focus, and finally following the turn pawn.
            if (st == default(PSt) || st == PSt.Online || st == PSt.Joining || st == PSt.Lobby)
            {
                focus = boardCenter + new Vector3(0f, 0f, -2f);
                dist = 66f * wide; pitch = 44f;
                // giro lento e contínuo
                rig.followYaw = Mathf.Repeat(Time.unscaledTime * 4f, 360f);
            }
            else if (mgView) { focus = ArenaOrigin; dist = mgCamDist; pitch = 56f; rig.followYaw = 0f; }
            else if (goal != null && goal.CameraOverride(out Vector3 gf, out float gd, out float gp)) { focus = gf; dist = gd; pitch = gp; rig.followYaw = 0f; }
            else if (st == PSt.Final && finalStep >= 1) { focus = PodiumPos + new Vector3(0f, 1.4f, 0f); dist = 13f; pitch = 22f; rig.followYaw = 0f; }
            else if (overview || st == PSt.Intro || st == PSt.Final) { focus = boardCenter + new Vector3(0f, 0f, 6f); dist = 78f * wide; pitch = 52f; rig.followYaw = 0f; }
            else if (MapCamFocus(out Vector3 mf, out float mdist)) { focus = mf; dist = mdist; pitch = 46f; rig.followYaw = 0f; }
            else
            {
                int curSeat = ValidSeat(turnSeat) ? turnSeat : -1;
                if (curSeat >= 0 && seats[curSeat].pawn != null)
                {
                    focus = seats[curSeat].pawn.root.position;
                    Vector3 lead = Vector3.zero;
                    // While a move is in progress, the focus leads 2.2 units toward the current
                    // space's next0. camLead eases toward that lead at a rate of 1-exp(-3·dt) so
                    // the camera does not jump.
                    if (seats[curSeat].moveLeft > 0 && seats[curSeat].space >= 0 && seats[curSeat].space < spaces.Count)
                    {
                        int nx = spaces[seats[curSeat].space].next0;
                        if (nx >= 0) { lead = (spaces[nx].pos - spaces[seats[curSeat].space].pos); lead.y = 0f; lead = lead.normalized * 2.2f; }
                    }
                    camLead = Vector3.Lerp(camLead, lead, 1f - Mathf.Exp(-Time.deltaTime * 3f));
                    focus += camLead;
                    // A pending fork choice for this seat pulls the camera back and steeper; a
                    // move of more than 4 steps pulls it back a little.
                    if (askKind == 2 && askSeat == curSeat) { dist = 22f; pitch = 56f; }
                    else if (seats[curSeat].moveLeft > 4) dist = 19f;
                }
                rig.followYaw = 0f;
            }
            // camFocus keeps the final focus, and camPivot carries it to the rig, which follows
            // camPivot.
            camFocus = focus;
            camPivot.position = focus;
            rig.followDist = dist;
            rig.followPitch = pitch;
            rig.followHeight = 0f;
        }
    }
}
