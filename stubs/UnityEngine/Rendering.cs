// Stand-in for UnityEngine.Rendering and UnityEngine.Experimental.Rendering (Unity can't be had here):
// the enums and settings the game names; nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
    public enum AmbientMode { Skybox, Trilight }
    public enum RenderQueue { AlphaTest = 2450 }

    // Sem pipeline programável: currentRenderPipeline fica nulo (o caminho embutido).
    public class RenderPipelineAsset : UnityEngine.Object { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; set; }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum TextureCreationFlags { None = 0, MipChain = 1 }
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm }
}
