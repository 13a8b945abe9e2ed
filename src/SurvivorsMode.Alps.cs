/*
 * Dresses the snowy alps map with pine groves, log chalets, ice spire clusters, snowy rocks and
 * ice slabs ringing the pools. Each placement loop caps both its attempts and its successes
 * through AK, and asks PickSpot for a free spot. Placement helpers add cubes through AddC and
 * AddS. The solid pieces also add a collider through AddCol and a blocker entry (x, z, radius, 0)
 * to the shared blockers list. AlpDetail and AltarIceTrim take a position from their caller and
 * only add cubes.
 */
using UnityEngine;

namespace SelvaNex
{
    // Fendas Glaciais: alpes nevados, pinheiros, chalés e fendas de gelo azul.
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// Spires alternate between this colour and IceBlue.
        /// </summary>
        static readonly Color IceDeep = new Color(0.35f, 0.62f, 0.95f);

        private void BuildAlps(Pal p)
        {
            // Pinheiros em bosques; fora deles, só alguns.
            for (int i = 0, kept = 0; i < AK(1400) && kept < AK(240); i++)
            {
                Vector3 pos;
                if (!PickSpot(1.3f, 0.6f, 2f, out pos)) continue;
                // i counts attempts, not trees. Outside groves only every third attempt may plant,
                // so trees cluster.
                if (Grove(pos.x, pos.z) < 0.4f && i % 3 != 0) continue;
                AlpPine(pos, R(0.9f, 1.7f), p, false);
                kept++;
            }
            // Chalés.
            for (int i = 0, kept = 0; i < AK(60) && kept < AK(6); i++)
            {
                Vector3 pos;
                if (!PickSpot(4.8f, 0.4f, 4f, out pos)) continue;
                Chalet(pos, p);
                kept++;
            }
            // Fendas de gelo: agulhas azuis saindo do chão.
            for (int i = 0, kept = 0; i < AK(80) && kept < AK(16); i++)
            {
                Vector3 pos;
                if (!PickSpot(2.2f, 1f, 3f, out pos)) continue;
                IceSpires(pos, R(1f, 1.8f));
                kept++;
            }
            // Pedras com neve.
            for (int i = 0; i < AK(90); i++)
            {
                Vector3 pos;
                // Rocks have no success cap, only up to AK(90) attempts.
                if (PickSpot(1.4f, 1f, 2f, out pos)) Rock(pos, R(1.1f, 2.4f), p.rock, Snow);
            }
            // Gelo em volta das lagoas.
            foreach (Vector3 wc in pools)
                for (int j = 0; j < 6; j++)
                {
                    // Each pool packs centre x, centre z and radius into x, y and z. Slabs land
                    // 2–5 units beyond the radius.
                    float a = R(0f, Mathf.PI * 2f), d = wc.z + R(2f, 5f);
                    float x = wc.x + Mathf.Cos(a) * d, z = wc.y + Mathf.Sin(a) * d;
                    if (!FlatSpot(x, z, 0.8f, 0.5f, out float gy)) continue;
                    // The slab is 0.16 tall and centred 0.08 up, so its base sits on the ground
                    // height gy.
                    AddC(new Vector3(x, gy + 0.08f, z), new Vector3(R(1f, 2.2f), 0.16f, R(1f, 2.2f)), Jit(IceBlue, 0.05f));
                }
        }

        // Pinheiro de camadas com neve nas abas; far = cenário da borda (sem colisão).
        private void AlpPine(Vector3 b, float s, Pal p, bool far)
        {
            float h = R(2.2f, 3.2f) * s;
            // The trunk spans from 0.6 below the base up to height h.
            AddC(b + Vector3.up * (h * 0.5f - 0.3f), new Vector3(0.5f * s, h + 0.6f, 0.5f * s), Jit(p.trunkD, 0.06f));
            int layers = 4;
            float y = h * 0.55f;
            for (int k = 0; k < layers; k++)
            {
                // Width shrinks from 3.4·s on the lowest layer to 0.9·s on the top one; with s =
                // 1, layer 1 is about 2.57.
                float w = Mathf.Lerp(3.4f, 0.9f, k / (float)(layers - 1)) * s;
                float lh = Mathf.Lerp(1.3f, 0.9f, k / (float)(layers - 1)) * s;
                AddC(b + Vector3.up * (y + lh * 0.5f), new Vector3(w, lh, w), Jit(k % 2 == 0 ? p.leaf0 : p.leaf1, 0.08f));
                AddC(b + Vector3.up * (y + lh + 0.06f * s), new Vector3(w * 0.72f, 0.14f * s, w * 0.72f), Snow);
                // Each layer rises only 85% of its height, so layers overlap.
                y += lh * 0.85f;
            }
            AddC(b + Vector3.up * (y + 0.3f * s), new Vector3(0.35f * s, 0.6f * s, 0.35f * s), Snow);
            // Edge scenery skips the collider and the blocker.
            if (far) return;
            AddCol(b + Vector3.up * 1.5f, new Vector3(0.6f * s, 3f, 0.6f * s));
            blockers.Add(new Vector4(b.x, b.z, 0.7f * s, 0));
        }

        // Chalé de troncos com telhado de neve e janela acesa.
        private void Chalet(Vector3 b, Pal p)
        {
            float w = R(5f, 6.5f), d = R(4f, 5f), h = R(2.8f, 3.4f);
            Color log = Jit(p.trunk, 0.05f), logD = Jit(p.trunkD, 0.05f);
            for (int k = 0; k < 6; k++)
            {
                float y = h * (k + 0.5f) / 6f;
                // Six courses of logs alternate between two tones. The extra 0.02 of height closes
                // gaps between courses.
                AddS(b + Vector3.up * y, new Vector3(w, h / 6f + 0.02f, d), k % 2 == 0 ? log : logD);
            }
            // telhado em duas águas, com neve
            for (int k = 0; k < 5; k++)
            {
                float t = k / 4f;
                // Over five steps the roof rises 1.8 while its depth narrows from d + 1.2 to 0.5,
                // forming a ridge along x.
                AddC(b + Vector3.up * (h + 0.2f + t * 1.8f), new Vector3(w + 0.8f, 0.36f, Mathf.Lerp(d + 1.2f, 0.5f, t)), Jit(p.trunkD, 0.04f));
                AddC(b + Vector3.up * (h + 0.42f + t * 1.8f), new Vector3(w + 0.9f, 0.14f, Mathf.Lerp(d + 1.1f, 0.45f, t)), Snow);
            }
            // The front wall face is at z = d/2; the 0.02 offset keeps the window on its surface.
            AddC(b + new Vector3(0f, h * 0.45f, d * 0.5f + 0.02f), new Vector3(0.9f, 0.8f, 0.06f), H("ffc870"), true);     // janela
            AddC(b + new Vector3(-w * 0.3f, h * 0.35f, d * 0.5f + 0.02f), new Vector3(0.9f, h * 0.7f, 0.08f), Jit(p.trunkD, 0.04f)); // porta
            AddC(b + new Vector3(w * 0.3f, h + 2f, -d * 0.2f), new Vector3(0.6f, 1.6f, 0.6f), Jit(p.rock, 0.05f));             // chaminé
            AddCol(b + Vector3.up * h * 0.5f, new Vector3(w, h, d));
            // Example: w = 6 and d = 4.5 give a blocker radius of 3.6.
            blockers.Add(new Vector4(b.x, b.z, Mathf.Max(w, d) * 0.6f, 0));
        }

        // Agulhas de gelo azul.
        private void IceSpires(Vector3 b, float s)
        {
            int n = 3 + mr.Next(3);
            for (int k = 0; k < n; k++)
            {
                Vector3 o = b + new Vector3(R(-1f, 1f), 0f, R(-1f, 1f)) * s;
                float hh = R(1.5f, 4f) * s;
                float ww = R(0.4f, 0.8f) * s;
                AddC(o + Vector3.up * (hh * 0.5f - 0.2f), new Vector3(ww, hh, ww), Jit(k % 2 == 0 ? IceBlue : IceDeep, 0.05f), k == 0);
                AddC(o + Vector3.up * (hh + 0.2f * s), new Vector3(ww * 0.5f, 0.5f * s, ww * 0.5f), Color.Lerp(IceBlue, Color.white, 0.5f));
            }
            // One collider and one blocker cover the whole cluster.
            AddCol(b + Vector3.up * 1.5f * s, new Vector3(1.8f * s, 3f * s, 1.8f * s));
            blockers.Add(new Vector4(b.x, b.z, 1.2f * s, 0));
        }

        // Detalhes miúdos do chão nevado: tufos de neve, pedrinhas, capim seco e lascas de gelo.
        private void AlpDetail(float x, float gy, float z, int i, Pal p)
        {
            // The order of the tests matters. Multiples of 3 always give snow; i = 10 gives a
            // rock; i = 13 gives an ice shard; i = 4 gives dry grass; i = 7 places nothing.
            if (i % 3 == 0)
                AddC(new Vector3(x, gy + 0.05f, z), new Vector3(R(0.4f, 0.8f), 0.1f, R(0.4f, 0.8f)), Snow, false);
            else if (i % 5 == 0)
                AddC(new Vector3(x, gy + 0.1f, z), new Vector3(R(0.2f, 0.45f), 0.2f, R(0.2f, 0.45f)), Jit(p.rock, 0.1f), false);
            else if (i % 13 == 0)
                AddC(new Vector3(x, gy + 0.15f, z), new Vector3(0.12f, 0.3f, 0.12f), IceBlue, true);
            else if (i % 2 == 0)
            {
                float h = R(0.15f, 0.35f);
                AddC(new Vector3(x, gy + h * 0.5f, z), new Vector3(R(0.12f, 0.25f), h, R(0.12f, 0.25f)), Jit(p.leaf1, 0.12f), false);
            }
        }

        // Vigias do altar nos alpes: colar de gelo e pingentes no topo do fuste.
        private void AltarIceTrim(Vector3 ofs, float fut, Color glow)
        {
            // fut is the shaft height passed in, so the collar sits just below the top.
            float top = 0.7f + fut;
            AddC(ofs + Vector3.up * (top - 0.15f), new Vector3(1.15f, 0.22f, 1.15f), IceBlue);
            // This second band is at a fixed height, whatever fut is.
            AddC(ofs + Vector3.up * 2.2f, new Vector3(1.08f, 0.16f, 1.08f), IceDeep);
            for (int k = 0; k < 4; k++)
            {
                // k picks the +x, −x, +z and −z faces in turn.
                float sx = k == 0 ? 1 : k == 1 ? -1 : 0, sz = k == 2 ? 1 : k == 3 ? -1 : 0;
                Vector3 side = new Vector3(sx, 0f, sz) * 0.56f;
                // Each icicle is widened along the face it hangs on, for example 0.12 × 0.32 on an
                // x face.
                AddC(ofs + side + Vector3.up * (top - 0.5f), new Vector3(0.12f + Mathf.Abs(sz) * 0.2f, 0.6f, 0.12f + Mathf.Abs(sx) * 0.2f), Color.Lerp(IceBlue, Color.white, 0.4f), true);
                AddC(ofs + side + Vector3.up * (top - 0.95f), new Vector3(0.07f, 0.3f, 0.07f), IceBlue, true);
            }
            AddC(ofs + Vector3.up * (top + 1.5f), new Vector3(0.5f, 0.5f, 0.12f), glow, true);
            // The larger, thinner IceDeep plate frames the glow plate, which is thicker and shows
            // through on both sides.
            AddC(ofs + Vector3.up * (top + 1.5f), new Vector3(1f, 1f, 0.08f), IceDeep, false);
        }
    }
}
