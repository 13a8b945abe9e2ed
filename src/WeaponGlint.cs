/*
 * Sweeps its object along one local axis as a brief glint: after an initial random 2–6 s wait,
 * each 0.65 s pass eases from -0.47 to 0.47 (times dir), then zeroes the scale and waits 5–10 s.
 */
using UnityEngine;
namespace SelvaNex {
public class WeaponGlint : MonoBehaviour {
    public int axis = 2;
    public float dir = 1f;
    public Vector3 size = Vector3.one;
    private float wait = -1f, t = -1f;
    private void Update() {
        float dt = Time.deltaTime; if (dt <= 0f) return;
        if (wait < 0f && t < 0f) wait = Random.Range(2f, 6f);
        if (t < 0f) { wait -= dt; if (wait > 0f) return; t = 0f; }
        t += dt / 0.65f;
        if (t >= 1f) { t = -1f; wait = Random.Range(5f, 10f); transform.localScale = Vector3.zero; return; }
        float p = Mathf.SmoothStep(0f, 1f, t);
        Vector3 pos = Vector3.zero; pos[axis] = Mathf.Lerp(-0.47f, 0.47f, p) * dir;
        transform.localPosition = pos;
        float fade = Mathf.Sin(t * Mathf.PI);
        Vector3 sc = size;
        int o1 = (axis + 1) % 3, o2 = (axis + 2) % 3;
        sc[o1] = size[o1] * (0.85f + 0.15f * fade);
        sc[o2] = size[o2] * (0.85f + 0.15f * fade);
        // fade = sin(πt) is zero at both ends and 1 at t = 0.5, so the streak grows then shrinks.
        sc[axis] = size[axis] * fade;
        transform.localScale = sc;
    }
}
}
