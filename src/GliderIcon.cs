using UnityEngine;

namespace SelvaNex
{
    // Ícone do planador desenhado com retângulos: asa delta de lona, faixa e o piloto pendurado.
    public static class GliderIcon
    {
        static readonly Color Canvas = new Color(0.95f, 0.92f, 0.8f);
        static readonly Color Stripe = new Color(0.3f, 0.85f, 0.8f);
        static readonly Color Frame = new Color(0.45f, 0.32f, 0.2f);

        public static void Draw(Rect r, float alpha)
        {
            // Using the smaller side keeps the icon square and inside r even when r is not square.
            float s = Mathf.Min(r.width, r.height);
            float cx = r.center.x, top = r.center.y - s * 0.3f;
            const int rows = 7;
            float rowH = s * 0.06f;
            for (int i = 0; i < rows; i++)
            {
                // Rows widen linearly from 0.12·s to the full s. With s = 100 the widths are 12,
                // 26.7, 41.3, 56, 70.7, 85.3, 100.
                float w = s * (0.12f + 0.88f * i / (rows - 1));
                // Row 4 (rows − 3) is the stripe.
                Color c = i == rows - 3 ? Stripe : Canvas;
                Gui.Rect(new Rect(cx - w / 2f, top + i * rowH, w, rowH), new Color(c.r, c.g, c.b, alpha));
            }
            float wingY = top + rows * rowH;
            Gui.Rect(new Rect(cx - s * 0.5f, wingY, s, s * 0.04f), new Color(Frame.r, Frame.g, Frame.b, alpha));
            Gui.Rect(new Rect(cx - s * 0.02f, wingY, s * 0.04f, s * 0.22f), new Color(Frame.r, Frame.g, Frame.b, alpha));
            Gui.Rect(new Rect(cx - s * 0.07f, wingY + s * 0.2f, s * 0.14f, s * 0.14f), new Color(1f, 1f, 1f, alpha * 0.9f));
        }
    }
}
