/*
 * Draws a two-phase screen effect with immediate-mode GL inside OnGUI, from one lazily created
 * instance that persists across scene loads. Begin resets all state and lays out five straight
 * crack lines through a center point, which grow over a set duration. Shatter ends the crack phase
 * and starts a coroutine: at the end of the frame it renders the camera into a half-resolution
 * texture, cuts the screen into 30 jittered triangles textured from that capture, and adds three
 * glowing slash lines. On every repaint, OnGUI reads the shared start times crackStart and
 * shatterAt to decide which phases are live. All animation runs on unscaled time in pixel
 * coordinates.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>
    /// 차원 시퀀스의 "유리가 깨지듯 틀이 부서짐" 연출.
    ///
    /// — Begin : 화면 중앙에서 유리 금이 사방으로 뻗어 나간다.
    /// — Shatter(cam) : 카메라 화면을 절반 해상도로 캡처해 삼각형 파편으로 쪼개 날려 보내고,
    ///                  벤 자리에 파란 형광 섬광 + 번쩍이는 균열선 + 짧은 백색 플래시를 남긴다.
    /// </summary>
    public class DimensionCut : MonoBehaviour
    {
        private static DimensionCut inst;
        private static Material mat;

        private bool cracking;
        /// <summary>
        /// The -99 start times keep phases inactive until set: t - (-99) is always past the 1.25 s
        /// shatter window.
        /// </summary>
        private float crackStart = -99f, crackDur = 1f;
        private float shatterAt = -99f;
        private Color tint = new Color(0.55f, 0.92f, 1f);

        /// <summary>
        /// delay is a fraction of crack progress k rather than seconds; width is in pixels.
        /// </summary>
        private class Crack { public Vector2[] pts; public float delay, width; }
        /// <summary>
        /// v holds screen-pixel vertices, c their centroid, vel pixels per second, spin degrees per
        /// second, and delay seconds.
        /// </summary>
        private class Shard { public Vector2[] v, uv; public Vector2 c, vel; public float rot, spin, delay; }
        private class Cut { public Vector2 a, b; public float at, width; public bool big; }

        private readonly List<Crack> cracks = new List<Crack>();
        private readonly List<Shard> shards = new List<Shard>();
        private readonly List<Cut> cuts = new List<Cut>();
        /// <summary>
        /// Owned by this instance; it is released before each new capture and in OnDestroy.
        /// </summary>
        private RenderTexture shot;

        private static DimensionCut I
        {
            get
            {
                if (inst == null)
                {
                    var go = new GameObject("DimensionCut");
                    DontDestroyOnLoad(go);
                    inst = go.AddComponent<DimensionCut>();
                }
                return inst;
            }
        }

        private static Material Mat
        {
            get
            {
                if (mat == null)
                {
                    mat = new Material(Shader.Find("Sprites/Default")) { hideFlags = HideFlags.HideAndDontSave };
                }
                return mat;
            }
        }

        /// <summary>균열 그리기 시작.</summary>
        public static void Begin(Vector2 center, float dur, Color c)
        {
            // Clearing all three lists and resetting shatterAt cancels any shatter still on
            // screen.
            var I_ = I;
            I_.tint = c;
            I_.cracks.Clear();
            I_.shards.Clear();
            I_.cuts.Clear();
            I_.crackStart = Time.unscaledTime;
            // The 0.2 s floor keeps the division by crackDur in OnGUI finite when dur is 0.
            I_.crackDur = Mathf.Max(0.2f, dur);
            I_.cracking = true;
            I_.shatterAt = -99f;

            // 중앙에서 사방팔방으로 뻗는 유리 금.
            float w = Screen.width, h = Screen.height;
            float W = Mathf.Sqrt(w * w + h * h);
            int rays = 5;
            float ang0 = UnityEngine.Random.Range(0f, Mathf.PI);
            for (int i = 0; i < rays; i++)
            {
                // The five lines sit PI/5 apart over half a turn, and each extends both ways from
                // center, giving ten rays. On 1920x1080 the diagonal is about 2203, so even lines
                // reach about 573 px each way and odd ones about 397 px.
                float a = ang0 + i * Mathf.PI / rays;
                var dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                float len = W * (i % 2 == 0 ? 0.26f : 0.18f);
                var pts = new Vector2[] { center - dir * len, center + dir * len };
                // Delays run 0, 0.12, 0.24, 0.36 and 0.48 of k. Each line grows over 0.25 of k, so
                // the last one finishes at k = 0.73.
                I_.cracks.Add(new Crack { pts = pts, delay = i / (float)rays * 0.6f, width = i == 0 ? 2.2f : 1.4f });
            }
        }

        /// <summary>부서지는 틀 — 프레임 끝에서 화면을 캡처한 뒤 파편으로 날린다.</summary>
        public static void Shatter(Camera cam, Vector2 center)
        {
            var Ins = I;
            // Clearing cracking stops crack drawing on the next repaint, before the capture has
            // happened.
            Ins.cracking = false;
            Ins.StartCoroutine(Ins.DoShatter(cam, center));
        }

        private System.Collections.IEnumerator DoShatter(Camera cam, Vector2 center)
        {
            // 프레임 끝까지 기다린 뒤 배경을 캡처한다.
            // 이전 샷을 안 놓으면 새 샷과 RT 가 잠깐 둘 다 살아 GPU 메모리가 샌다.
            yield return new WaitForEndOfFrame();
            if (shot != null) { shot.Release(); Destroy(shot); shot = null; }
            int W = Screen.width, H = Screen.height;
            // With a null camera, shot stays null: shards are not textured, but outlines, cuts and
            // the flash still draw.
            if (cam != null)
            {
                // 카메라를 절반 해상도 RT 로 돌렸다가 되돌린다.
                shot = new RenderTexture(Mathf.Max(64, W / 2), Mathf.Max(64, H / 2), 24) { hideFlags = HideFlags.HideAndDontSave };
                var prev = cam.targetTexture;
                cam.targetTexture = shot;
                cam.Render();
                // The previous target is restored so the camera keeps rendering where it did
                // before.
                cam.targetTexture = prev;
            }

            // 정점을 지그재그 격자로 흔들어 예쁜 유리결 파편을 만든다.
            shards.Clear();
            // Six columns by four rows of vertices form a 5x3 grid of cells.
            var vtx = new Vector2[24]; // 4행(0-3) x 6열(0-5)
            for (int row = 0; row <= 3; row++)
            {
                for (int col = 0; col <= 5; col++)
                {
                    var p = new Vector2(col / 5f * W, row / 3f * H);
                    // Only interior vertices move, by up to 20% of a cell, so the outer shards
                    // still line up with the screen edges.
                    if (col > 0 && col < 5) p.x += UnityEngine.Random.Range(-0.2f, 0.2f) * W / 5f;
                    if (row > 0 && row < 3) p.y += UnityEngine.Random.Range(-0.2f, 0.2f) * H / 3f;
                    vtx[row * 6 + col] = p;
                }
            }
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 5; col++)
                {
                    // 사각형마다 두 삼각형, 대각선 방향을 섞어 유리 결처럼 만든다.
                    int k = row * 6 + col, A = k + 1, C = k + 6, D = C + 1;
                    bool flip = UnityEngine.Random.value < 0.5f;
                    AddShard(flip ? new[] { vtx[k], vtx[A], vtx[D] } : new[] { vtx[k], vtx[A], vtx[C] }, center, W, H);
                    AddShard(flip ? new[] { vtx[k], vtx[D], vtx[C] } : new[] { vtx[A], vtx[D], vtx[C] }, center, W, H);
                }
            }

            // 섬광 — 벤 자리가 파랗게 타오르고, 그 안에 번쩍이는 흰 균열선이 남는다.
            cuts.Clear();
            float t = Time.unscaledTime;
            float W2 = Mathf.Sqrt(W * (float)W + H * (float)H);
            float ang = UnityEngine.Random.Range(-35f, -15f) * Mathf.Deg2Rad;
            var dirC = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            // The main slash spans twice the screen diagonal, so it crosses the whole screen from
            // any center.
            cuts.Add(new Cut { a = center - dirC * W2, b = center + dirC * W2, at = t, width = 9f, big = true });
            for (int i = 0; i < 2; i++)
            {
                float a = ang + (i == 0 ? 0.35f : -0.35f);
                var d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                // The side slashes are offset 12% of the diagonal to each side, tilted about 20°
                // from the main one, and start 0.05 s and 0.10 s later.
                var off = center + new Vector2(-dirC.y, dirC.x) * W2 * (i == 0 ? 0.12f : -0.12f);
                float len = W2 * 0.3f;
                cuts.Add(new Cut { a = off - d * len, b = off + d * len, at = t + 0.05f + i * 0.05f, width = 3f });
            }
            // shatterAt is set last, so the shatter window opens only once shards and cuts exist.
            shatterAt = t;
        }

        private void AddShard(Vector2[] v, Vector2 center, int W, int H)
        {
            var c = (v[0] + v[1] + v[2]) / 3f;
            var dir = c - center;
            float d = dir.magnitude;
            // A shard whose centroid lies within 1 px of center gets a random direction instead of
            // a division by a near-zero length.
            dir = d > 1f ? dir / d : UnityEngine.Random.insideUnitCircle.normalized;
            var uv = new Vector2[3];
            // UVs are normalized by screen size, so the half-resolution capture still maps onto
            // full-size vertices.
            for (int i = 0; i < 3; i++) uv[i] = new Vector2(v[i].x / W, v[i].y / H);
            shards.Add(new Shard
            {
                v = v, uv = uv, c = c,
                vel = dir * UnityEngine.Random.Range(90f, 200f) + new Vector2(0, UnityEngine.Random.Range(0f, 60f)),
                rot = 0f,
                spin = UnityEngine.Random.Range(-35f, 35f),
                delay = Mathf.Clamp01(d / Mathf.Max(W, H)) * 0.12f
            });
        }

        private void OnGUI()
        {
            // Drawing only on Repaint avoids issuing GL calls for every other OnGUI event in the
            // frame.
            if (Event.current.type != EventType.Repaint) return;
            float t = Time.unscaledTime;
            // Once fully grown, cracks stay drawn for another 2 s at full k.
            bool crack = cracking && t - crackStart < crackDur + 2f;
            bool shat = t - shatterAt < 1.25f;
            if (!crack && !shat) return;

            GUI.depth = 10;
            GL.PushMatrix();
            // From here on, coordinates are screen pixels.
            GL.LoadPixelMatrix();
            var m = Mat;

            // ── 균열 ──
            if (crack)
            {
                float k = Mathf.Clamp01((t - crackStart) / crackDur);
                m.mainTexture = Texture2D.whiteTexture;
                m.SetPass(0);
                // 화면 전체 어둠 + 금
                Quad(Vector2.zero, new Vector2(Screen.width, Screen.height), new Color(0.02f, 0.03f, 0.08f, 0.18f * k));
                foreach (var cr in cracks)
                {
                    // p is this line's own progress. It starts at its delay and reaches 1 after
                    // another 0.25 of k.
                    float p = Mathf.Clamp01((k - cr.delay) / 0.25f);
                    if (p <= 0f) continue;
                    int segs = cr.pts.Length - 1;
                    // With two points there is one segment; Lerp draws it partly grown while f is
                    // below 1.
                    float f = p * segs;
                    for (int s = 0; s < segs && s < f; s++)
                    {
                        var aa = cr.pts[s];
                        var bp = Vector2.Lerp(cr.pts[s], cr.pts[s + 1], Mathf.Clamp01(f - s));
                        // A wide, faint tinted glow is drawn first, under the thin white core.
                        Line(aa, bp, cr.width * 3f, new Color(tint.r, tint.g, tint.b, 0.10f));
                        Line(aa, bp, cr.width, new Color(1f, 1f, 1f, 0.9f));
                    }
                }
            }

            // ── 파편 ──
            if (shat)
            {
                float u = t - shatterAt;
                if (shot != null)
                {
                    m.mainTexture = shot;
                    m.SetPass(0);
                    GL.Begin(GL.TRIANGLES);
                    foreach (var s in shards)
                    {
                        // Before a shard's delay, lt is 0, so the shard sits in place at full
                        // alpha.
                        float lt = Mathf.Max(0f, u - s.delay);
                        float a = Mathf.Clamp01(1f - lt / 1.05f);
                        if (a <= 0f) continue;
                        // The offset is velocity·lt minus ½·900·lt² of downward pull. At lt = 0.5
                        // the shard has fallen an extra 112.5 px and shrunk to 0.825 of its size.
                        var off = s.vel * lt + new Vector2(0, -900f) * lt * lt * 0.5f;
                        float ang = s.spin * lt * Mathf.Deg2Rad;
                        float scale = 1f - 0.35f * lt;
                        GL.Color(new Color(1f, 1f, 1f, a));
                        for (int i = 0; i < 3; i++)
                        {
                            var q = (s.v[i] - s.c) * scale;
                            // Rotates the scaled vertex about the centroid by the accumulated
                            // spin.
                            q = new Vector2(q.x * Mathf.Cos(ang) - q.y * Mathf.Sin(ang), q.x * Mathf.Sin(ang) + q.y * Mathf.Cos(ang));
                            var p = s.c + q + off;
                            GL.TexCoord2(s.uv[i].x, s.uv[i].y);
                            GL.Vertex3(p.x, p.y, 0);
                        }
                    }
                    GL.End();
                }

                m.mainTexture = Texture2D.whiteTexture;
                m.SetPass(0);
                // 파편 테두리 — 약한 파란 윤곽
                foreach (var s in shards)
                {
                    float lt = Mathf.Max(0f, u - s.delay);
                    // Outlines fade in 0.8 s, faster than the textured shards' 1.05 s.
                    float a = Mathf.Clamp01(1f - lt / 0.8f);
                    if (a <= 0f) continue;
                    var off = s.vel * lt + new Vector2(0, -900f) * lt * lt * 0.5f;
                    float ang = s.spin * lt * Mathf.Deg2Rad;
                    float scale = 1f - 0.35f * lt;
                    var p1 = new Vector2[3];
                    for (int i = 0; i < 3; i++)
                    {
                        var q = (s.v[i] - s.c) * scale;
                        q = new Vector2(q.x * Mathf.Cos(ang) - q.y * Mathf.Sin(ang), q.x * Mathf.Sin(ang) + q.y * Mathf.Cos(ang));
                        p1[i] = s.c + q + off;
                    }
                    // Outline color is 40% of the way from white toward tint.
                    var col = new Color(Mathf.Lerp(1f, tint.r, 0.4f), Mathf.Lerp(1f, tint.g, 0.4f), Mathf.Lerp(1f, tint.b, 0.4f), 0.22f * a);
                    for (int i = 0; i < 3; i++) Line(p1[i], p1[(i + 1) % 3], 1.4f, col);
                }

                // ── 찢어지는 벤 자리 — 중앙에서 양옆으로 갈라지며 타오른다 ──
                foreach (var c in cuts)
                {
                    float lt = t - c.at;
                    if (lt < 0f) continue;
                    // Each cut grows outward from its midpoint over 0.06 s, holds until 0.12 s,
                    // then fades over 0.7 s (big) or 0.45 s (small). A small cut at lt = 0.345 has
                    // alpha 0.5.
                    float grow = Mathf.Clamp01(lt / 0.06f);
                    float a = Mathf.Clamp01(1f - (lt - 0.12f) / (c.big ? 0.7f : 0.45f));
                    if (a <= 0f) continue;
                    var mid = (c.a + c.b) / 2f;
                    var p0 = Vector2.Lerp(mid, c.a, grow); var p1 = Vector2.Lerp(mid, c.b, grow);
                    // The big slash's width factor shrinks from 1.6 to 0.5 over 0.5 s. At first
                    // its glow band is 9 * 1.6 * 7 ≈ 100 px wide.
                    float w = c.width * (c.big ? Mathf.Lerp(1.6f, 0.5f, Mathf.Clamp01(lt / 0.5f)) : 1f);
                    Line(p0, p1, w * (c.big ? 7f : 4f), new Color(tint.r, tint.g, tint.b, 0.22f * a)); // 형광 번짐
                    Line(p0, p1, w * 2f, new Color(tint.r * 0.5f + 0.5f, tint.g * 0.5f + 0.5f, 1f, 0.55f * a));
                    Line(p0, p1, w * 0.6f, new Color(1f, 1f, 1f, a));                                   // 번쩍이는 균열선
                }

                // 짧은 백색 플래시
                float fl = Mathf.Clamp01(1f - u / 0.18f);
                // A white overlay at 0.2 alpha fades to nothing within 0.18 s of the shatter.
                if (fl > 0f) Quad(Vector2.zero, new Vector2(Screen.width, Screen.height), new Color(1f, 1f, 1f, 0.20f * fl));
            }

            GL.PopMatrix();
        }

        /// <summary>
        /// Draws an axis-aligned rectangle with opposite corners a and b.
        /// </summary>
        private static void Quad(Vector2 a, Vector2 b, Color c)
        {
            GL.Begin(GL.QUADS);
            GL.Color(c);
            GL.Vertex3(a.x, a.y, 0);
            GL.Vertex3(a.x, b.y, 0);
            GL.Vertex3(b.x, b.y, 0);
            GL.Vertex3(b.x, a.y, 0);
            GL.End();
        }

        private static void Line(Vector2 a, Vector2 b, float w, Color c)
        {
            var d = b - a;
            // Near-zero segments are skipped because their normal cannot be normalized.
            if (d.sqrMagnitude < 0.01f) return;
            // The quad extends half the width to each side of the segment, along its
            // perpendicular.
            var n = new Vector2(-d.y, d.x).normalized * (w * 0.5f);
            GL.Begin(GL.QUADS);
            GL.Color(c);
            GL.Vertex3(a.x - n.x, a.y - n.y, 0);
            GL.Vertex3(a.x + n.x, a.y + n.y, 0);
            GL.Vertex3(b.x + n.x, b.y + n.y, 0);
            GL.Vertex3(b.x - n.x, b.y - n.y, 0);
            GL.End();
        }

        private void OnDestroy()
        {
            // Frees the captured texture if the object is destroyed while holding one.
            if (shot != null) { shot.Release(); Destroy(shot); }
        }
    }
}
