namespace SelvaNex
{
    /// <summary>
    /// Ruído de Perlin 2D próprio dos geradores de mundo: tabela fixa, sem estado, então dá o
    /// mesmo valor em qualquer máquina e pode rodar em várias threads ao mesmo tempo.
    /// Devolve de 0 a 1 (0,5 em média), como Mathf.PerlinNoise.
    /// </summary>
    public static class WorldNoise
    {
        static readonly int[] perm = BuildPerm();

        static int[] BuildPerm()
        {
            var p = new int[512];
            var src = new int[256];
            for (int i = 0; i < 256; i++) src[i] = i;
            // embaralha com um gerador fixo para a tabela ser sempre a mesma
            uint s = 0x9E3779B9u;
            for (int i = 255; i > 0; i--)
            {
                s ^= s << 13; s ^= s >> 17; s ^= s << 5;
                int j = (int)(s % (uint)(i + 1));
                int t = src[i]; src[i] = src[j]; src[j] = t;
            }
            for (int i = 0; i < 512; i++) p[i] = src[i & 255];
            return p;
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        static float Grad(int h, float x, float y)
        {
            switch (h & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        public static float Perlin(float x, float z)
        {
            int xi = (int)System.Math.Floor(x), zi = (int)System.Math.Floor(z);
            float xf = x - xi, zf = z - zi;
            xi &= 255; zi &= 255;
            float u = Fade(xf), v = Fade(zf);
            int aa = perm[perm[xi] + zi], ab = perm[perm[xi] + zi + 1];
            int ba = perm[perm[xi + 1] + zi], bb = perm[perm[xi + 1] + zi + 1];
            float n = Lerp(Lerp(Grad(aa, xf, zf), Grad(ba, xf - 1f, zf), u),
                           Lerp(Grad(ab, xf, zf - 1f), Grad(bb, xf - 1f, zf - 1f), u), v);
            // a faixa do gradiente 2D fica perto de ±1; leva para 0..1
            float r = n * 0.5f + 0.5f;
            return r < 0f ? 0f : r > 1f ? 1f : r;
        }
    }
}
