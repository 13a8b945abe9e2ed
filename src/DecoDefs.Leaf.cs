using UnityEngine;

namespace SelvaNex
{
    public static partial class DecoDefs
    {
        // Caixa de uma folha de porta, em pixels do modelo: x 0..16 ao longo da folha, y 0..32,
        // z 0..3 a espessura (negativo sai pela frente). Fechada, a folha fica em z 6.5..9.5;
        // aberta, gira na dobradiça (x 0, ou x 16 se espelhada) e deita ao longo de z.
        // kind: 0 sólido, 1 grade, 2 vidro, 3 ondulante.
        private static void LeafBox(float x0, float x1, float y0, float y1, float z0, float z1, Color col, int kind, DecoOut o, bool open, bool mir)
        {
            float ax0, ax1, az0, az1;
            if (!open) { ax0 = x0; ax1 = x1; az0 = 6.5f + z0; az1 = 6.5f + z1; }
            else if (!mir) { ax0 = z0; ax1 = z1; az0 = x0; az1 = x1; }
            else { ax0 = 16f - z1; ax1 = 16f - z0; az0 = 16f - x1; az1 = 16f - x0; }
            switch (kind)
            {
                case 1: o.G(ax0, y0, az0, ax1, y1, az1, col); break;
                case 2: o.W(ax0, y0, az0, ax1, y1, az1, col); break;
                case 3: o.T(ax0, y0, az0, ax1, y1, az1, col, 0); break;
                default: o.B(ax0, y0, az0, ax1, y1, az1, col); break;
            }
        }

        // Tábua de alçapão: x/z no plano da célula, y0..y1 a espessura a partir do topo (13..16).
        // Aberto, levanta contra o fundo (z 13..16) e a extensão em z vira altura.
        private static void Cb(float x0, float x1, float z0, float z1, float y0, float y1, Color col, bool coll, DecoOut o, bool open)
        {
            float by0, by1, bz0, bz1;
            if (!open) { by0 = 13f + y0; by1 = 13f + y1; bz0 = z0; bz1 = z1; }
            else { by0 = z0; by1 = z1; bz0 = 13f + y0; bz1 = 13f + y1; }
            o.B(x0, by0, bz0, x1, by1, bz1, col);
            if (coll) o.C(x0, by0, bz0, x1, by1, bz1);
        }

        // Maçaneta dos dois lados da folha, na borda livre, com a chapa por trás.
        private static void Buttons(Color knob, Color plate, DecoOut o, bool open, bool mir)
        {
            float hx = mir ? 2.5f : 12.5f;
            LeafBox(hx - 0.6f, hx + 1.6f, 13.5f, 17.5f, -0.3f, 0f, plate, 0, o, open, mir);
            LeafBox(hx - 0.6f, hx + 1.6f, 13.5f, 17.5f, 3f, 3.3f, plate, 0, o, open, mir);
            LeafBox(hx, hx + 1f, 14.8f, 16.2f, -0.9f, -0.3f, knob, 0, o, open, mir);
            LeafBox(hx, hx + 1f, 14.8f, 16.2f, 3.3f, 3.9f, knob, 0, o, open, mir);
        }
    }
}
