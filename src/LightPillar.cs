using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Coluna de luz vertical: três faixas aditivas cruzadas (mais fortes no meio, somem no alto)
    /// e um brilho redondo no pé.
    /// </summary>
    public static class LightPillar
    {
        static Sprite beam;

        static Sprite Beam()
        {
            if (beam != null) return beam;
            const int w = 32, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float across = Mathf.Abs(x + 0.5f - w / 2f) / (w / 2f);
                    float up = (y + 0.5f) / h;
                    float a = Mathf.Pow(1f - across, 1.6f) * (1f - up) * Mathf.SmoothStep(0f, 1f, up * 8f + 0.3f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            tex.Apply();
            // um sprite de 1 x 1 unidade com o pivô embaixo: a escala dá largura e altura
            beam = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0f), w);
            return beam;
        }

        /// <summary>Coluna de altura height e largura width com o pé em pos (mundo).</summary>
        public static Transform Create(Transform parent, Vector3 pos, float height, float width, Color c)
        {
            var root = new GameObject("ColunaDeLuz").transform;
            root.SetParent(parent, false);
            root.position = pos;
            Sprite s = Beam();
            for (int n = 0; n < 3; n++)
            {
                var go = new GameObject("Feixe");
                go.transform.SetParent(root, false);
                go.transform.localRotation = Quaternion.Euler(0f, n * 60f, 0f);
                go.transform.localScale = new Vector3(width, height * 0.5f, 1f);   // o sprite tem 2 de altura por 1 de largura
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = s;
                sr.sharedMaterial = EpicGear.AddMat;
                sr.color = new Color(c.r, c.g, c.b, 0.5f);
                sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                sr.receiveShadows = false;
            }
            var foot = new GameObject("Pe");
            foot.transform.SetParent(root, false);
            foot.transform.localPosition = new Vector3(0f, 0.05f, 0f);
            foot.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            foot.transform.localScale = Vector3.one * width * 2.5f;
            var fr = foot.AddComponent<SpriteRenderer>();
            fr.sprite = EpicGear.Soft();
            fr.sharedMaterial = EpicGear.AddMat;
            fr.color = new Color(c.r, c.g, c.b, 0.45f);
            fr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return root;
        }
    }
}
