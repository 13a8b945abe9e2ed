using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Superfície pisada pelo jogador. No mundo 3D (WorldMode) só há relva/neve na superfície, fora de masmorras e do céu;
    /// fora dele vale SurvivorsMode.GrassPhase.
    /// </summary>
    public static class FootSurface
    {
        public static bool IsGrass(Vector3 p)
        {
            WorldMode w = WorldMode.I;
            if (WorldMode.Active && w != null)
            {
                // In world mode, dungeons, the sky and a missing generator all count as not grass.
                // SurvivorsMode is not used as a fallback there.
                if (w.inDungeon || w.inSky || w.gen == null) return false;
                // A point more than 1.5 units below the terrain height is treated as underground.
                if (p.y < w.gen.Ground(p.x, p.z) - 1.5f) return false;   // não bem na superfície → não
                return w.gen.GrassAt(p.x, p.z);
            }
            return SurvivorsMode.GrassPhase;
        }

        /// <summary>Neve no mundo 3D: não na masmorra, no céu ou abaixo da superfície.</summary>
        public static bool IsSnow(Vector3 p)
        {
            WorldMode w = WorldMode.I;
            // Outside world mode there is never snow. This differs from IsGrass, which falls back
            // to SurvivorsMode.GrassPhase.
            if (!WorldMode.Active || w == null || w.inDungeon || w.inSky || w.gen == null) return false;
            if (p.y < w.gen.Ground(p.x, p.z) - 1.5f) return false;
            return w.gen.SnowAt(p.x, p.z);
        }
    }
}
