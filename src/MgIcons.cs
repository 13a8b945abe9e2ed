using UnityEngine;

namespace SelvaNex
{
    /// Ícones procedurais (sem assets): bandeiras desenhadas como função pura
    /// de (u,v) → cor, escalável para qualquer textura.
    public static class MgIcons
    {
        static readonly Color None = new Color(0, 0, 0, 0);

        /// Duas bandeiras cruzadas: azul e vermelha.
        public static Color Banners(float u, float v)
        {
            // The blue flag is tested first, so it covers the red one where they cross.
            var blue = Flag(u, v, new Vector2(0.2f, 0.92f), new Vector2(0.74f, 0.10f), new Color(0.29f, 0.66f, 1f), false);
            if (blue.a > 0f) return blue;
            return Flag(u, v, new Vector2(0.8f, 0.92f), new Vector2(0.26f, 0.10f), new Color(1f, 0.36f, 0.42f), true);
        }

        /// Bandeira num mastro de <paramref name="bottom"/> até <paramref name="top"/>.
        static Color Flag(float u, float v, Vector2 bottom, Vector2 top, Color cloth, bool mirror)
        {
            var p = new Vector2(u, v);
            var a = top - bottom;
            float len = a.magnitude;
            a /= len;
            // Mirror moves the cloth to the other side of the pole, so the two flags face apart.
            var perp = new Vector2(-a.y, a.x) * (mirror ? -1f : 1f);
            var rel = p - bottom;
            // t runs from 0 at the bottom of the pole to 1 at the top; s is the signed distance to
            // the side.
            float t = Vector2.Dot(rel, a) / len;
            float s = Vector2.Dot(rel, perp);
            // ponta: remate dourado
            if (Vector2.Distance(p, top + a * 0.02f) < 0.055f)
            {
                var gold = new Color(1f, 0.83f, 0.30f);
                return Vector2.Dot(p - top, new Vector2(-0.7f, -0.7f)) > 0.01f ? Color.Lerp(gold, Color.white, 0.45f) : gold;
            }
            // pano: franja na borda, emblema claro no centro, faixa clara junto ao mastro
            if (t > 0.5f && t < 0.95f && s > 0.012f && s < 0.28f)
            {
                float u2 = Mathf.InverseLerp(0.5f, 0.95f, t);
                // Fringe along the first 12% of the cloth: stripes about 0.045 wide in s, about
                // 45% of each left transparent.
                if (u2 < 0.12f) return Mathf.Repeat(s * 22f, 1f) > 0.55f ? None : Color.Lerp(cloth, Color.black, 0.35f);
                float s2 = Mathf.InverseLerp(0.012f, 0.28f, s);
                // Light emblem near the middle of the cloth's height, centred at 60% of its
                // length.
                if (Mathf.Abs(s2 - 0.5f) < 0.16f && Mathf.Abs(u2 - 0.6f) < 0.14f)
                    return Color.Lerp(cloth, Color.white, 0.75f);
                return s2 < 0.2f ? Color.Lerp(cloth, Color.white, 0.18f) : cloth;
            }
            // mastro de madeira
            if (t >= -0.02f && t <= 1f && Mathf.Abs(s) < 0.028f)
                return s < 0f ? Color.Lerp(new Color(0.56f, 0.38f, 0.22f), Color.white, 0.20f) : new Color(0.56f, 0.38f, 0.22f);
            return None;
        }
    }
}
