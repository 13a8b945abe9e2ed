/*
 * Declares plain data classes for the hall map: obstacles with planks and their rest positions,
 * pawn leaps with endpoints, duration and height, rivers as point paths with a width, and
 * branches.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode
    {
        class MapOb
        {
            public int br;
            public byte kind;
            public Transform t, moving;
            public Transform[] planks;
            public Vector3[] plankHome;
            public int state;
            public int timer, toll;
            public float animT = 99f;
        }

        class MapLeap
        {
            public PartyPawn pawn;
            public Vector3 from, to;
            public float t, dur, h;
        }

        class MRiver { public Vector2[] p; public float w; }
        class MBranch { public float a, b; public Vector2[] mid; public byte obst; }
    }
}
