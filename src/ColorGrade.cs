/*
 * Post-processes a camera's image with a grading shader and an FXAA shader, either one alone or
 * both chained through a temporary texture, and can render the world at reduced resolution. When
 * the scale is below 1, OnPreCull points the camera at a smaller render texture. A child camera,
 * drawn half a depth step later, returns that target to null in its own OnPreCull through EndLow,
 * then after its render calls Present to blit the reduced image to the screen. The grade and FXAA
 * toggles are static, loaded once from PlayerPrefs and written back by Set and SetFxaa.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Color grading do mundo com FXAA opcional, ambos salvos em PlayerPrefs.
    /// Quando GfxPrefs.ResScale fica abaixo de 1, a camera renderiza numa
    /// textura reduzida que uma camera auxiliar copia para a tela.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class ColorGrade : MonoBehaviour
    {
        public static bool On = true;
        public static float Strength = 1.0f;
        public static bool Fxaa = true;
        /// <summary>
        /// Above 0.01 it forces the grade pass even when On is false or Strength is near zero, and
        /// it raises saturation and warms the tint; shared by every instance.
        /// </summary>
        public static float Heat;
        /// <summary>
        /// Size chosen in OnPreCull: the screen size at full scale, otherwise the reduced texture
        /// size.
        /// </summary>
        public static Vector2Int RenderSize;
        static bool prefsLoaded;
        static readonly int AmountId = Shader.PropertyToID("_Amount");
        static readonly int ContrastId = Shader.PropertyToID("_Contrast");
        static readonly int SatId = Shader.PropertyToID("_Sat");
        static readonly int BlackId = Shader.PropertyToID("_Black");
        static readonly int VigId = Shader.PropertyToID("_Vig");
        static readonly int WarmId = Shader.PropertyToID("_Warm");
        static readonly int CoolId = Shader.PropertyToID("_Cool");
        static readonly int HeatId = Shader.PropertyToID("_Heat");
        Material mat;
        Material fxaaMat;
        Camera cam;
        RenderTexture lowRt;
        int lowW;
        int lowH;
        /// <summary>
        /// -1 never equals a real sample count, so the first size check after ReleaseLow always
        /// rebuilds.
        /// </summary>
        int lowAa = -1;
        bool lowHdr;
        Camera presenter;
        /// <summary>
        /// Frame in which lowRt was last made the camera target; Present copies only when this
        /// equals the current frame.
        /// </summary>
        int lowFrame = -1;

        public static void LoadPrefs()
        {
            // Set and SetFxaa also raise this flag, so values chosen before the first load are not
            // overwritten by stored prefs.
            if (prefsLoaded) return;
            prefsLoaded = true;
            // Missing keys default to 1, so both effects start enabled.
            On = PlayerPrefs.GetInt("av_grade", 1) == 1;
            Fxaa = PlayerPrefs.GetInt("av_fxaa", 1) == 1;
        }

        void Awake()
        {
            cam = GetComponent<Camera>();
            LoadPrefs();
            Shader sh = Resources.Load<Shader>("RennemexGrade");
            // A missing or unsupported shader leaves its material null, and OnRenderImage then
            // skips that pass.
            if (sh != null && sh.isSupported)
                mat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
            Shader sh2 = Resources.Load<Shader>("RennemexFxaa");
            if (sh2 != null && sh2.isSupported)
                fxaaMat = new Material(sh2) { hideFlags = HideFlags.HideAndDontSave };
        }

        public static void SetFxaa(bool on)
        {
            prefsLoaded = true;
            Fxaa = on;
            PlayerPrefs.SetInt("av_fxaa", on ? 1 : 0);
        }

        public static void Set(bool on)
        {
            prefsLoaded = true;
            On = on;
            PlayerPrefs.SetInt("av_grade", on ? 1 : 0);
        }

        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            bool grade = mat != null && Heat > 0.01f;
            bool applyGrade = mat != null && ((On && Strength > 0.01f) || grade);
            bool applyFxaa = fxaaMat != null && Fxaa;
            if (applyGrade)
            {
                // With grading off but heat active, _Amount is 0 and only the heat terms show.
                // Example: Heat 1 gives saturation 1.25 and moves the warm tint 30% of the way
                // toward the hotter color.
                float h = grade ? Heat : 0f;
                mat.SetFloat(AmountId, On ? Strength : 0f);
                mat.SetFloat(ContrastId, 1.17f);
                mat.SetFloat(SatId, 1.22f + 0.03f * h);
                mat.SetFloat(BlackId, 0.04f);
                mat.SetFloat(VigId, 0.55f);
                mat.SetColor(WarmId, Color.Lerp(new Color(1.04f, 1.01f, 0.95f), new Color(1.1f, 1.0f, 0.86f), h * 0.3f));
                mat.SetColor(CoolId, new Color(0.94f, 0.98f, 1.07f));
                mat.SetFloat(HeatId, h);
            }
            // With no FXAA, a single blit either grades or copies plainly, because dst must always
            // be written.
            if (!applyFxaa)
            {
                if (applyGrade) Graphics.Blit(src, dst, mat);
                else Graphics.Blit(src, dst);
                return;
            }
            if (!applyGrade)
            {
                Graphics.Blit(src, dst, fxaaMat);
                return;
            }
            // Grade e FXAA em dois passes, com um intermediario sem MSAA nem depth.
            RenderTextureDescriptor d = src.descriptor;
            // The intermediate keeps src's size and format but drops MSAA and depth; bilinear
            // filtering is used when FXAA samples it.
            d.msaaSamples = 1;
            d.depthBufferBits = 0;
            RenderTexture resolvido = RenderTexture.GetTemporary(d);
            resolvido.filterMode = FilterMode.Bilinear;
            Graphics.Blit(src, resolvido, mat);
            Graphics.Blit(resolvido, dst, fxaaMat);
            // The temporary is returned in the same call, so the pool can hand it out again.
            RenderTexture.ReleaseTemporary(resolvido);
        }

        void Update()
        {
            // Clears the low-res target between frames; OnPreCull sets it again before each cull
            // while scaling is active.
            if (lowRt != null && cam != null && cam.targetTexture == lowRt) cam.targetTexture = null;
            // Every 32 frames, HDR follows the graphics preset and is off only for preset 2.
            if ((Time.frameCount & 31) == 0 && cam != null && !Application.isBatchMode)
            {
                bool want = GfxPrefs.Preset != 2;
                if (cam.allowHDR != want) cam.allowHDR = want;
            }
        }

        void OnPreCull()
        {
            if (cam == null) return;
            float scale = GfxPrefs.ResScale;
            // At full scale (0.999 tolerance) or in batch mode, the camera draws straight to the
            // screen, and the texture and presenter are switched off.
            if (scale >= 0.999f || Application.isBatchMode)
            {
                RenderSize = new Vector2Int(Screen.width, Screen.height);
                if (lowRt != null) ReleaseLow();
                if (presenter != null && presenter.enabled) presenter.enabled = false;
                return;
            }
            // Alvo proprio nao mexido.
            if (cam.targetTexture != null && cam.targetTexture != lowRt) return;
            // Each side is at least 64. Example: 1920x1080 at 0.5 gives 960x540; at 0.02, both 38
            // and 22 clamp to 64.
            int w = Mathf.Max(64, Mathf.RoundToInt(Screen.width * scale));
            int h = Mathf.Max(64, Mathf.RoundToInt(Screen.height * scale));
            // The sample count follows quality settings only when the camera allows MSAA, and 0 is
            // raised to 1.
            int aa = cam.allowMSAA ? Mathf.Max(1, QualitySettings.antiAliasing) : 1;
            bool hdr = cam.allowHDR && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.DefaultHDR);
            // Rebuilt when the size, sample count or HDR changes, or when the GPU resource was
            // lost and IsCreated is false.
            if (lowRt == null || lowW != w || lowH != h || lowAa != aa || lowHdr != hdr || !lowRt.IsCreated())
            {
                ReleaseLow();
                lowW = w; lowH = h; lowAa = aa; lowHdr = hdr;
                lowRt = new RenderTexture(w, h, 24, hdr ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default)
                {
                    name = "QuaroviaMundoEscalado",
                    antiAliasing = aa
                };
                lowRt.filterMode = FilterMode.Bilinear;
                lowRt.wrapMode = TextureWrapMode.Clamp;
                lowRt.hideFlags = HideFlags.HideAndDontSave;
                lowRt.Create();
            }
            cam.targetTexture = lowRt;
            // Lets Present tell a texture drawn this frame from a stale one.
            lowFrame = Time.frameCount;
            RenderSize = new Vector2Int(w, h);
            EnsurePresenter();
        }

        void EnsurePresenter()
        {
            if (presenter == null)
            {
                // Built once as a child camera. It culls no layers and does not clear, so it draws
                // nothing itself and only hosts the blit done by ScaledPresenter.
                GameObject go = new GameObject("TelaDoMundoEscalado");
                go.transform.SetParent(transform, false);
                presenter = go.AddComponent<Camera>();
                presenter.clearFlags = CameraClearFlags.Nothing;
                presenter.cullingMask = 0;
                presenter.allowHDR = false;
                presenter.allowMSAA = false;
                presenter.useOcclusionCulling = false;
                presenter.nearClipPlane = 0.01f;
                presenter.farClipPlane = 1f;
                go.AddComponent<ScaledPresenter>().owner = this;
            }
            // A depth 0.5 above the world camera makes it render afterwards, once the reduced
            // image is complete.
            float depth = cam.depth + 0.5f;
            if (presenter.depth != depth) presenter.depth = depth;
            if (!presenter.enabled) presenter.enabled = true;
        }

        internal void EndLow()
        {
            // Called from the presenter's OnPreCull, after the world camera has rendered, so the
            // camera's target returns to null.
            if (lowRt != null && cam != null && cam.targetTexture == lowRt) cam.targetTexture = null;
        }

        internal void Present()
        {
            // Skipped when no texture exists or the world camera did not target it this frame.
            if (lowRt == null || lowFrame != Time.frameCount) return;
            // With a null destination the blit writes to the active target, which is the screen
            // the presenter renders to.
            Graphics.Blit(lowRt, null as RenderTexture);
        }

        void ReleaseLow()
        {
            if (cam != null && lowRt != null && cam.targetTexture == lowRt) cam.targetTexture = null;
            // Release frees the GPU memory and Destroy frees the object; lowAa is reset so the
            // next size check rebuilds.
            if (lowRt != null) { lowRt.Release(); Destroy(lowRt); }
            lowRt = null;
            lowAa = -1;
        }

        void OnDisable()
        {
            ReleaseLow();
            // The presenter is only disabled here, so re-enabling reuses it; OnDestroy removes its
            // GameObject.
            if (presenter != null) presenter.enabled = false;
        }

        void OnDestroy()
        {
            ReleaseLow();
            if (presenter != null) Destroy(presenter.gameObject);
            // The materials were created with HideAndDontSave, so they are destroyed explicitly.
            if (mat != null) Destroy(mat);
            if (fxaaMat != null) Destroy(fxaaMat);
        }
    }

    /// <summary>Camera auxiliar da tela escalada: devolve o alvo da camera do
    /// mundo antes do cull e copia a imagem reduzida para a tela depois do
    /// render.</summary>
    public class ScaledPresenter : MonoBehaviour
    {
        /// <summary>
        /// Set by EnsurePresenter; while null, both callbacks do nothing.
        /// </summary>
        public ColorGrade owner;
        void OnPreCull() { if (owner != null) owner.EndLow(); }
        void OnPostRender() { if (owner != null) owner.Present(); }
    }
}
