/*
 * Holds one box's position, scale, rotation and color as plain values.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public struct MergedBox
    {
        public Vector3 pos, scale; public Quaternion rot; public Color color;
    }
}
