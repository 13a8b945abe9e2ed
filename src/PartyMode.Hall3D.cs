/*
 * Declares a data holder for one map creature: its definition, transforms for its body parts, home
 * position, current and wanted yaw, attack target and timer, plus integer lists and mark visuals.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode
    {
        class MapMon
        {
            public byte kind;
            public MMon def;
            public Transform root, body, head, jaw, tail, wingL, wingR;
            public Transform[] legs, segs;
            public Vector3 home;
            public float yaw, wantYaw;
            public Vector3 atkTo;
            public float phase;
            public readonly List<int> terr = new List<int>();
            public readonly List<int> marks = new List<int>();
            public readonly List<Transform> markVis = new List<Transform>();
            public float atkT = -1f;
        }
    }
}
