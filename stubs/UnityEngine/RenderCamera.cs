// Stand-in for UnityEngine's Camera, Light, RenderSettings, QualitySettings, GL and Graphics (Unity can't be had here):
// cameras project for real (perspective from the camera's transform) but draw nothing; settings hold their values.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    /// <summary>
    /// Only None exists in this stub; Unity's DepthTextureMode also has Depth, DepthNormals and
    /// MotionVectors.
    /// </summary>
    [Flags] public enum DepthTextureMode { None = 0 }
    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowProjection { StableFit }
    public enum ShadowResolution { Medium, High }
    public enum AnisotropicFiltering { Enable }
    public enum FogMode { Linear = 1, ExponentialSquared }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        float? aspectSet;
        Matrix4x4? projSet;

        public Camera() { lock (all) all.Add(this); }
        // Uma cópia feita por Instantiate não passa pelo construtor: entra na lista aqui.
        internal override void ResetEngineState()
        {
            base.ResetEngineState();
            lock (all) all.Add(this);
        }

        // A câmera principal: a primeira ligada, ativa e com a tag "MainCamera".
        public static Camera main
        {
            get
            {
                lock (all)
                {
                    all.RemoveAll(c => c == null);
                    foreach (var c in all)
                        if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// pixelWidth and pixelHeight are private in this stub, unlike Unity, where they are
        /// public; here there is no camera viewport rect, so the size is the whole target texture
        /// or screen.
        /// </summary>
        int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectSet = value;
        }
        public void ResetAspect() => aspectSet = null;

        public Matrix4x4 projectionMatrix
        {
            get => projSet ?? Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => projSet = value;
        }
        public void ResetProjectionMatrix() => projSet = null;

        // Nada é desenhado.
        public void Render() { }

        static Matrix4x4 Perspective(float fov, float aspect, float near, float far)
        {
            float f = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            Matrix4x4 p = default;
            p[0, 0] = f / aspect;
            p[1, 1] = f;
            p[2, 2] = (far + near) / (near - far);
            p[2, 3] = 2f * far * near / (near - far);
            p[3, 2] = -1f;
            return p;
        }

        static Vector4 Mul(Matrix4x4 m, Vector4 v) => new Vector4(
            m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3] * v.w,
            m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3] * v.w,
            m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3] * v.w,
            m[3, 0] * v.x + m[3, 1] * v.y + m[3, 2] * v.z + m[3, 3] * v.w);

        // Espaço do olho: eixo z para trás (a câmera olha para -z), como nas matrizes de projeção.
        Vector3 ToEye(Vector3 world)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3(l.x, l.y, -l.z);
        }
        Vector3 FromEye(Vector3 eye) => transform.position + transform.rotation * new Vector3(eye.x, eye.y, -eye.z);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 e = ToEye(position);
            Vector4 c = Mul(projectionMatrix, new Vector4(e.x, e.y, e.z, 1f));
            float w = Math.Abs(c.w) > 1e-20f ? c.w : 1e-20f;
            return new Vector3((c.x / w + 1f) * 0.5f, (c.y / w + 1f) * 0.5f, -e.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            Vector4 a = Mul(inv, new Vector4(nx, ny, -1f, 1f)), b = Mul(inv, new Vector4(nx, ny, 1f, 1f));
            Vector3 near = new Vector3(a.x, a.y, a.z) / a.w, far = new Vector3(b.x, b.y, b.z) / b.w;
            Vector3 o = FromEye(near);
            return new Ray(o, (FromEye(far) - o).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z));
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Light sun { get; set; }
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static int shadowCascades { get; set; } = 1;
        public static float shadowCascade2Split { get; set; } = 1f / 3f;
        public static int antiAliasing { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static int vSyncCount { get; set; } = 1;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    }

    // Desenho imediato: sem GPU, as chamadas não fazem nada.
    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int QUADS = 7;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
    }

    public static class Graphics
    {
        // Um render texture nunca tem conteúdo: Blit não tem o que copiar.
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }

        public static void CopyTexture(Texture src, Texture dst)
        {
            // A destination that is not a Texture2D is left unchanged in this stub, unlike Unity,
            // which also copies into render textures and other texture types.
            if (dst is Texture2D d)
            {
                if (src is Texture2D s) d.CopyFrom(s);
                else d.ReadPixels(new Rect(0f, 0f, d.width, d.height), 0, 0, false);
            }
        }
    }
}
