/*
 * Rotates its object about its own vertical axis at speed degrees per second.
 */
using UnityEngine;

namespace SelvaNex
{
    public class SurvSpin : MonoBehaviour
    {
        public float speed = 60f;
        void Update() { transform.Rotate(0f, speed * Time.deltaTime, 0f, Space.Self); }
    }
}
