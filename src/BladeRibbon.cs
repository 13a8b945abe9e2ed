using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    // Rastro-catana: faixa luminosa dinâmica no plano da lâmina.
    // Base e ponta amostradas DIRETO do socket num trail buffer world-space.
    // LateUpdate -> amostra DEPOIS do Animator.
    // Catmull-Rom densifica a espinha + samples ENVELHECIDOS emulam o arco com
    // animation-lag: a TIP fica para trás/encurva durante o swing.
    // Cor por vértice, sem sombras.

    [DefaultExecutionOrder(1000)] // lê o socket já animado este frame
    public class BladeRibbon : MonoBehaviour {
        Transform socket; float until;
        float width; Color col; Mesh mesh;
        static Material mat;

        public static void Spawn(Transform socket, Color col, float dur, float width) { Spawn(socket, col, dur, width, 0.3f, -1f); }
        public static void Spawn(Transform socket, Color col, float dur, float width, float zBase, float zTip) {
            var go = new GameObject("RastroKatana");
            var b = go.AddComponent<BladeRibbon>();
            b.socket = socket; b.col = col; b.until = Time.time + dur; b.width = width;
            b.zb = zBase; b.zt = zTip;
            // Wider blades trail longer: width 1 gives 0.22 s.
            b.life = 0.16f + 0.06f * width;
            b.mesh = new Mesh { name = "RastroKatana" };
            b.mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = b.mesh;
            var r = go.AddComponent<MeshRenderer>();
            // One material shared by every ribbon, created on first spawn.
            if (mat == null) mat = new Material(Shader.Find("Sprites/Default")) { renderQueue = 3100 };
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            b.Sample();
        }

        // ── espinha/trail em coords world ──
        struct Smp { public Vector3 b, t; public float time; }
        readonly List<Smp> smp = new List<Smp>();
        float life = 0.22f;
        float zb = 0.3f, zt = -1f;

        readonly List<Vector3> v = new List<Vector3>();
        readonly List<Color> c = new List<Color>();
        readonly List<int> tri = new List<int>();

        void Sample() {
            if (!socket) return;
            // zBase/zTip = offsets locais em Z da base e da ponta da lâmina;
            // zTip <= 0 -> ponta derivada da largura.
            Vector3 b = socket.TransformPoint(0f, 0f, zb);
            // Default tip for width 1 is at local Z 1.22.
            Vector3 t = socket.TransformPoint(0f, 0f, zt > 0f ? zt : 1.0f + 0.22f * width);
            float now = Time.time;
            // Catmull-Rom no funil de amostragem: entre o último par e o novo,
            // densifica em sub-amostras ao longo do segmento curvo que o socket
            // percorreu. Bases/pontas vizinhas como pontos de controle.
            if (smp.Count >= 1) {
                Smp p1 = smp[smp.Count - 1];
                // With only one earlier sample, p1 doubles as p0.
                Smp p0 = smp.Count >= 2 ? smp[smp.Count - 2] : p1;
                // Sub-sample count follows tip travel at one step per 0.07 units, clamped to
                // 1..10; a 0.35 tip move gives 5 steps, so 4 points are inserted before the real
                // sample.
                int sub = Mathf.Clamp(Mathf.CeilToInt((t - p1.t).magnitude / 0.07f), 1, 10);
                for (int i = 1; i < sub; i++) {
                    float s = (float)i / sub;
                    // The new point is passed twice as the last control points, so the curve ends
                    // at it without a later sample; time is interpolated so inserted points age in
                    // order.
                    smp.Add(new Smp { b = CR(p0.b, p1.b, b, b, s), t = CR(p0.t, p1.t, t, t, s), time = Mathf.Lerp(p1.time, now, s) });
                }
            }
            smp.Add(new Smp { b = b, t = t, time = now });
        }

        static Vector3 CR(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                                   + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        void LateUpdate() {
            float now = Time.time;
            if (socket && now < until) Sample(); // senão: só decai
            while (smp.Count > 0 && now - smp[0].time > life) smp.RemoveAt(0);
            // Destroyed only once the effect has ended and every sample has aged out, so the trail
            // fades fully.
            if (smp.Count == 0 && now >= until) { Destroy(gameObject); return; }

            // Sample points are in world space, so the object is held at the origin with no
            // rotation.
            transform.position = Vector3.zero; transform.rotation = Quaternion.identity;
            v.Clear(); c.Clear(); tri.Clear();
            Color tip = Color.white; // miolo branco-quente no fio
            for (int i = 0; i < smp.Count; i++) {
                var s = smp[i];
                float age = Mathf.Clamp01((now - s.time) / life);
                // Squared fade: halfway through life alpha is 0.25.
                float fade = 1f - age; fade *= fade;
                // faixas internas a 60% e 93% da lâmina
                Vector3 bb = Vector3.Lerp(s.b, s.t, 0.6f), tt = Vector3.Lerp(s.b, s.t, 0.93f);
                v.Add(s.b); c.Add(new Color(col.r, col.g, col.b, 0f));
                v.Add(bb); c.Add(new Color(col.r, col.g, col.b, 0.55f * fade));
                v.Add(tt); c.Add(Color.Lerp(col, tip, 0.7f) * new Color(1f, 1f, 1f, 0.95f * fade));
                v.Add(s.t); c.Add(new Color(tip.r, tip.g, tip.b, 0.25f * fade));
                if (i > 0) {
                    // Each sample contributes 4 vertices; the 3 bands between consecutive rows get
                    // two triangles each.
                    int a = (i - 1) * 4, b = i * 4;
                    for (int k = 0; k < 3; k++) {
                        tri.Add(a + k); tri.Add(b + k); tri.Add(b + k + 1);
                        tri.Add(a + k); tri.Add(b + k + 1); tri.Add(a + k + 1);
                    }
                }
            }
            // Clear before setting, so old triangles never index past a shorter vertex list.
            mesh.Clear();
            mesh.SetVertices(v); mesh.SetColors(c); mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
        }

        void OnDestroy() { if (mesh) Destroy(mesh); }
    }
}
