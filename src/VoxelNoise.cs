using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Ruído do mundo de voxels: hash inteiro determinístico (mesma posição + semente = mesmo valor)
    /// e ruído de gradiente 2D/3D com semente, para o relevo, o clima e as cavernas do VoxelGen.
    /// </summary>
    public static class VoxelNoise
    {
        /// <summary>Hash de 32 bits de (x, y, z) com a semente.</summary>
        public static uint Hash(int x, int y, int z, int seed)
        {
            unchecked
            {
                uint h = (uint)x * 374761393u + (uint)y * 668265263u + (uint)z * 2246822519u + (uint)seed * 3266489917u;
                h = (h ^ (h >> 15)) * 2246822519u;
                h = (h ^ (h >> 13)) * 3266489917u;
                return h ^ (h >> 16);
            }
        }

        /// <summary>Hash em [0, 1) — 24 bits, todo valor exato em float.</summary>
        public static float Hash01(int x, int y, int z, int seed) => (Hash(x, y, z, seed) & 0xFFFFFF) / 16777216f;

        static int Fl(float f) => f >= 0f ? (int)f : (int)f - 1;
        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        // gradiente da célula: direção sorteada pelo hash do canto
        static float G2(int x, int z, int seed, float dx, float dz)
        {
            float a = Hash(x, 0, z, seed) * (Mathf.PI * 2f / 4294967296f);
            return Mathf.Cos(a) * dx + Mathf.Sin(a) * dz;
        }

        static float G3(int x, int y, int z, int seed, float dx, float dy, float dz)
        {
            // 12 arestas do cubo, como no Perlin clássico
            switch (Hash(x, y, z, seed) % 12u)
            {
                case 0: return dx + dy; case 1: return -dx + dy; case 2: return dx - dy; case 3: return -dx - dy;
                case 4: return dx + dz; case 5: return -dx + dz; case 6: return dx - dz; case 7: return -dx - dz;
                case 8: return dy + dz; case 9: return -dy + dz; case 10: return dy - dz; default: return -dy - dz;
            }
        }

        /// <summary>Ruído de gradiente 2D em [0, 1].</summary>
        public static float Noise(float x, float z, int seed)
        {
            int X = Fl(x), Z = Fl(z);
            float fx = x - X, fz = z - Z, u = Fade(fx), v = Fade(fz);
            float a = Mathf.LerpUnclamped(G2(X, Z, seed, fx, fz), G2(X + 1, Z, seed, fx - 1f, fz), u);
            float b = Mathf.LerpUnclamped(G2(X, Z + 1, seed, fx, fz - 1f), G2(X + 1, Z + 1, seed, fx - 1f, fz - 1f), u);
            return Mathf.Clamp01(Mathf.LerpUnclamped(a, b, v) * 0.75f + 0.5f);
        }

        /// <summary>Ruído de gradiente 3D em torno de 0 (aprox. -1..1).</summary>
        public static float Noise(float x, float y, float z, int seed)
        {
            int X = Fl(x), Y = Fl(y), Z = Fl(z);
            float fx = x - X, fy = y - Y, fz = z - Z;
            float u = Fade(fx), v = Fade(fy), w = Fade(fz);
            float x00 = Mathf.LerpUnclamped(G3(X, Y, Z, seed, fx, fy, fz), G3(X + 1, Y, Z, seed, fx - 1f, fy, fz), u);
            float x10 = Mathf.LerpUnclamped(G3(X, Y + 1, Z, seed, fx, fy - 1f, fz), G3(X + 1, Y + 1, Z, seed, fx - 1f, fy - 1f, fz), u);
            float x01 = Mathf.LerpUnclamped(G3(X, Y, Z + 1, seed, fx, fy, fz - 1f), G3(X + 1, Y, Z + 1, seed, fx - 1f, fy, fz - 1f), u);
            float x11 = Mathf.LerpUnclamped(G3(X, Y + 1, Z + 1, seed, fx, fy - 1f, fz - 1f), G3(X + 1, Y + 1, Z + 1, seed, fx - 1f, fy - 1f, fz - 1f), u);
            return Mathf.LerpUnclamped(Mathf.LerpUnclamped(x00, x10, v), Mathf.LerpUnclamped(x01, x11, v), w);
        }

        /// <summary>Soma fractal 2D (oitavas de Noise) em [0, 1].</summary>
        public static float Fbm(float x, float z, int seed, int oct)
        {
            float sum = 0f, amp = 1f, norm = 0f;
            for (int i = 0; i < oct; i++)
            {
                sum += Noise(x, z, seed + i * 1013) * amp;
                norm += amp; amp *= 0.5f; x *= 2f; z *= 2f;
            }
            return sum / norm;
        }
    }
}
