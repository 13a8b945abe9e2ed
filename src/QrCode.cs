using QRCoder;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Desenha o código Pix "copia e cola" como QR code numa textura (a codificação é a do
    /// QRCoder, com correção de erro média, como os apps de banco leem).</summary>
    public static class QrCode
    {
        /// <summary>Textura do QR de text, com scale pixels por módulo e a margem branca padrão
        /// (4 módulos). Null para texto vazio.</summary>
        public static Texture2D Texture(string text, int scale)
        {
            if (string.IsNullOrEmpty(text)) return null;
            scale = Mathf.Max(1, scale);
            QRCodeData data;
            using (var gen = new QRCodeGenerator())
                data = gen.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
            var m = data.ModuleMatrix;
            int n = m.Count, size = n * scale;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[size * size];
            var dark = new Color32(0, 0, 0, 255);
            var light = new Color32(255, 255, 255, 255);
            for (int row = 0; row < n; row++)
                for (int col = 0; col < n; col++)
                {
                    Color32 c = m[row][col] ? dark : light;
                    // a linha 0 do QR é o topo; a da textura é a de baixo
                    int y0 = (n - 1 - row) * scale, x0 = col * scale;
                    for (int y = 0; y < scale; y++)
                        for (int x = 0; x < scale; x++)
                            px[(y0 + y) * size + x0 + x] = c;
                }
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }
    }
}
