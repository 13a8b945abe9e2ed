/*
 * Declares a plain data class for one animation: the moved transform, start and end points, arc,
 * timing, colour, seat and item references, optional link transforms and a done callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class PartyMode
    {
        class PAnim
        {
            public int kind, item = -1, value, total, seat = -1, toSeat = -1;
            public Transform t;
            public Vector3 a, b;
            public float arc, dur, time, delay;
            public Color c;
            public bool orient, started;
            public int chainFrom = -1;
            public List<Transform> links;
            public System.Action done;
        }
    }
}
