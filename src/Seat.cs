/*
 * Plain data for a sit spot: position, facing, occupancy, height and prompt label.
 */
using UnityEngine;

namespace SelvaNex
{
    public class Seat
    {
        public Vector3 pos;
        public float yaw;
        public bool taken;
        public float height = 0.5f;
        public string label = "Sentar";
    }
}
