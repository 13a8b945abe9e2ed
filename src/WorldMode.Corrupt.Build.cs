using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Peças da Corrupção: o chão dos pontos corrompidos, o altar de pedra e os orbes da barra.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- ponto corrompido em construção (CpBuildVis): caixas no referencial do ponto ----
        Vector3 cpVisAt;
        List<WorldGen.Box> cpVisBoxes;
        readonly System.Random cpVisRng = new System.Random();   // gerador próprio: cada montagem varia

        // sorteio em [a, b) do gerador dos pontos
        float Rng(float a, float b) => a + (float)cpVisRng.NextDouble() * (b - a);

        // altura do chão no deslocamento (x, z) do ponto, no referencial do ponto
        float Surf(float x, float z) => gen != null ? gen.Ground(cpVisAt.x + x, cpVisAt.z + z) - cpVisAt.y : 0f;

        // Raio de veia roxa rente ao chão, do centro para fora; se ramifica até duas vezes.
        void AltarRaftSpoke(Vector2 from, float ang, float len, float width, int depth)
        {
            if (cpVisBoxes == null || len < 1f || width < 0.05f) return;
            Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            Vector2 p = from;
            const float step = 0.8f;
            for (float d = 0f; d < len; d += step)
            {
                float t = d / len;
                float w = width * (1f - t * 0.6f);
                Vector2 q = p + dir * step;
                float top = Mathf.Max(Surf(p.x, p.y), Surf(q.x, q.y));
                Vector2 mn = Vector2.Min(p, q) - Vector2.one * w, mx = Vector2.Max(p, q) + Vector2.one * w;
                cpVisBoxes.Add(new WorldGen.Box(new Vector3(mn.x, top + 0.02f, mn.y), new Vector3(mx.x, top + 0.1f, mx.y),
                    Color.Lerp(new Color(0.3f, 0.1f, 0.45f), CpPurple, 1f - t), t < 0.5f));
                // a veia serpenteia
                ang += Rng(-0.25f, 0.25f);
                dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                p = q;
                if (depth < 2 && d > len * 0.3f && cpVisRng.NextDouble() < 0.08)
                    AltarRaftSpoke(p, ang + (cpVisRng.NextDouble() < 0.5 ? 0.7f : -0.7f), (len - d) * 0.6f, w * 0.7f, depth + 1);
            }
        }

        // ---- altar da Corrupção: blocos no referencial do centro c (y relativo a c.y) ----
        // laje octogonal de apótema R, em faixas ao longo de z
        static void AltarOctSlab(float R, float y0, float y1, Color col, bool collide, bool glow, Vector3 c, Action<Vector3, Vector3, Color, bool, bool> B)
        {
            float zMax = R * 1.41421f;
            int n = Mathf.Max(2, Mathf.CeilToInt(zMax * 2f / 0.8f));
            float dz = zMax * 2f / n;
            for (int i = 0; i < n; i++)
            {
                float z0 = -zMax + i * dz, z1 = z0 + dz;
                float hw = OctHalf(R, Mathf.Abs(z0 + z1) * 0.5f);
                if (hw <= 0.02f) continue;
                B(new Vector3(c.x - hw, c.y + y0, c.z + z0), new Vector3(c.x + hw, c.y + y1, c.z + z1), col, collide, glow);
            }
        }

        // laje quadrada de meia-largura half
        static void AltarSquareSlab(float half, float y0, float y1, Color col, bool collide, bool glow, Vector3 c, Action<Vector3, Vector3, Color, bool, bool> B)
        {
            B(new Vector3(c.x - half, c.y + y0, c.z - half), new Vector3(c.x + half, c.y + y1, c.z + half), col, collide, glow);
        }

        // anel de n blocos de lado size no raio r, de y a y + h; gapEvery > 0 deixa uma falha a cada tantos
        static void AltarRing(float r, int n, float size, float y, float h, Color col, bool glow, int gapEvery, Vector3 c, Action<Vector3, Vector3, Color, bool, bool> B)
        {
            float hs = size * 0.5f;
            for (int i = 0; i < n; i++)
            {
                if (gapEvery > 0 && i % gapEvery == gapEvery - 1) continue;
                float a = i / (float)n * Mathf.PI * 2f;
                float x = c.x + Mathf.Cos(a) * r, z = c.z + Mathf.Sin(a) * r;
                B(new Vector3(x - hs, c.y + y, z - hs), new Vector3(x + hs, c.y + y + h, z + hs), col, false, glow);
            }
        }

        // caixa num lado do altar: [a0, a1] ao longo de dir, [s0, s1] ao longo de side
        static void AltarSideBox(float a0, float a1, float s0, float s1, float y0, float y1, Color col, bool collide, bool glow,
                                 Vector2 dir, Vector2 side, Vector3 c, Action<Vector3, Vector3, Color, bool, bool> B)
        {
            Vector2 p = dir * a0 + side * s0, q = dir * a1 + side * s1;
            Vector2 mn = Vector2.Min(p, q), mx = Vector2.Max(p, q);
            B(new Vector3(c.x + mn.x, c.y + y0, c.z + mn.y), new Vector3(c.x + mx.x, c.y + y1, c.z + mx.y), col, collide, glow);
        }

        // ---- orbes da Corrupção: saem dos monstros, voam até o herói e enchem a barra ----
        void SpawnCorruptOrbs(Vector3 at, int n, float value, bool count)
        {
            if (dungeonRoot == null || n <= 0) return;
            for (int i = 0; i < n; i++)
            {
                var t = VoxelFactory.Pivot(dungeonRoot, at + Vector3.up * 1.2f, "OrbeCorrupto");
                t.position = at + Vector3.up * 1.2f;
                VoxelFactory.Cube(t, Vector3.zero, Vector3.one * 0.34f, CorruptPurple, true, false, false, "Orbe", false, true);
                VoxelFactory.Cube(t, Vector3.zero, Vector3.one * 0.18f, Color.white, true, false, false, "Miolo", false, true);
                Vector2 d = UnityEngine.Random.insideUnitCircle * 3f;
                corruptOrbs.Add(new COrb { t = t, v = new Vector3(d.x, UnityEngine.Random.Range(4f, 7f), d.y), val = value, count = count });
            }
            using (NetSync.Local()) Fx.Burst(at + Vector3.up, CorruptPurple, 6 + n * 2, 4f, 0.1f, 0.4f, 0f, 0.5f);
        }

        void UpdateCorruptOrbs(float dt)
        {
            if (corruptOrbs.Count == 0) return;
            orbTargets.Clear();
            if (player != null && player.IsAlive && !dead) orbTargets.Add(player);
            for (int i = corruptOrbs.Count - 1; i >= 0; i--)
            {
                COrb o = corruptOrbs[i];
                if (o.t == null) { corruptOrbs.RemoveAt(i); continue; }
                o.age += dt;
                Vector3 p = o.t.position;
                Fighter to = null; float best = float.MaxValue;
                foreach (var f in orbTargets)
                {
                    float d = (f.transform.position - p).sqrMagnitude;
                    if (d < best) { best = d; to = f; }
                }
                if (o.age < 0.5f || to == null)
                {
                    // saída: um pulo e a queda
                    o.v.y -= 14f * dt;
                    p += o.v * dt;
                    float g = CorruptGroundAt(p.x, p.z) + 0.6f;
                    if (p.y < g) { p.y = g; o.v = Vector3.zero; }
                }
                else
                {
                    // depois, voa cada vez mais rápido até o herói mais perto
                    Vector3 tp = to.transform.position + Vector3.up * 1.1f;
                    float sp = 8f + o.age * 14f;
                    o.v = Vector3.Lerp(o.v, (tp - p).normalized * sp, 1f - Mathf.Exp(-dt * 6f));
                    p += o.v * dt;
                    if ((tp - p).sqrMagnitude < 1.2f || o.age > 12f)
                    {
                        if (o.count && corruptPhase == 1)
                        {
                            corruptProgress = Mathf.Min(CorruptNeed, corruptProgress + o.val);
                            corruptGainPulse = 1f;
                        }
                        using (NetSync.Local()) Fx.Burst(tp, CorruptPurple, 5, 2.5f, 0.07f, 0.3f, 0f, 0.3f);
                        Sfx.Play(Snd.Blink, 0.25f, 1.5f, 0.1f);
                        Destroy(o.t.gameObject);
                        corruptOrbs.RemoveAt(i);
                        continue;
                    }
                }
                o.t.position = p;
                o.t.localRotation = Quaternion.Euler(o.age * 90f, o.age * 140f, 0f);
            }
        }
    }
}
