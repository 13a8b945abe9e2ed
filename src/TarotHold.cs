using UnityEngine;

namespace SelvaNex {
    /// <summary>
    /// Keeps a card fan edge-on to the body, fanned to the outer side and slightly
    /// tipped, so the cards read as an edge (not a flat plank).
    /// Follows the attach point it is parented to.
    /// </summary>
    [DefaultExecutionOrder(70)]
    public class TarotHold : MonoBehaviour {
        public float side = 1f; // -1 left / +1 right
        Transform body;
        bool init;

        void LateUpdate() {
            var attach = transform.parent;
            if (attach == null) return;
            if (!init) {
                init = true;
                // The search runs once; a body not named "Model" falls back to the root.
                for (var x = attach; x != null; x = x.parent) if (x.name == "Model") { body = x; break; }
                if (body == null) body = transform.root;
            }
            // Flattening to the ground plane keeps body pitch out of the fan; a near-vertical
            // forward falls back to world forward.
            var f = body.forward; f.y = 0f;
            if (f.sqrMagnitude < 0.0001f) f = Vector3.forward;
            f.Normalize();
            var r = Vector3.Cross(Vector3.up, f);       // body right (no roll)
            // With side = 1, outd is about 19 degrees from forward toward the right.
            var outd = (f + r * side * 0.35f).normalized; // toward outer fan side
            // LookRotation uses -outd, so the fan's local forward points back toward the body and
            // its face turns edge-on; the Euler tips it back 8 degrees and rolls it 10 degrees
            // toward the outer side.
            transform.rotation = Quaternion.LookRotation(-outd, Vector3.up)
                               * Quaternion.Euler(-8f, 0f, -side * 10f);
            transform.position = attach.position + Vector3.up * 0.02f + outd * 0.06f;
        }
    }
}
