/*
 * Declares a byte-backed format enum, a compact event record with opaque numeric fields, and an
 * input snapshot pairing most held buttons with a Down flag.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public enum MgFormat : byte { FreeForAll, Teams, VsMany }

    public struct MgEv { public byte t, p, q; public short a, b, d; public int c; }

    public struct MgInput
    {
        public Vector2 move; public Vector3 aim; public bool hasAim;
        public bool attack, attackDown, skill, skillDown, dash, jump, jumpDown, use, useDown;
    }
}
