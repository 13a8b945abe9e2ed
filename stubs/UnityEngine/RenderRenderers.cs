// Stand-in for UnityEngine's renderers (Unity can't be had here): Renderer, MeshRenderer, MeshFilter,
// SkinnedMeshRenderer, SpriteRenderer, LineRenderer and TrailRenderer keep the data they are given and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderers keep their settings and a material array. bounds is worked out from the transform
    /// and any mesh or sprite, and a renderer whose mesh or sprite is missing gives a zero-size box
    /// at its position. Reading material swaps slot 0 for a private copy once.
    /// </summary>
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        Dictionary<int, object> block = new Dictionary<int, object>();
        bool instanced;

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public int sortingOrder { get; set; }

        // Nada é desenhado; "visível" quer dizer que seria desenhado.
        public bool isVisible => enabled && !forceRenderingOff && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set { mats = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; }
        }
        // Como no motor: o primeiro acesso troca o material compartilhado por uma cópia só deste renderer.
        public Material material
        {
            get
            {
                if (!instanced && mats.Length > 0 && mats[0] != null)
                {
                    mats[0] = new Material(mats[0]) { name = mats[0].name + " (Instance)" };
                    instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(mats); }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties != null ? new Dictionary<int, object>(properties.props) : new Dictionary<int, object>();
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Caixa local levada ao mundo pelos 8 cantos.
        internal Bounds WorldBounds(Bounds local)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = local.center, e = local.extents;
            Bounds r = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                r.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return r;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                return mf != null && mf.sharedMesh != null ? WorldBounds(mf.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh != null ? WorldBounds(sharedMesh.bounds) : base.bounds;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var r = sprite.rect; float ppu = sprite.pixelsPerUnit;
                Vector2 p = sprite.pivot;
                var local = new Bounds(new Vector3((r.width * 0.5f - p.x) / ppu, (r.height * 0.5f - p.y) / ppu, 0f), new Vector3(r.width / ppu, r.height / ppu, 0f));
                return WorldBounds(local);
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] pts = new Vector3[2];

        public int positionCount
        {
            get => pts.Length;
            set { int n = Math.Max(0, value); if (n != pts.Length) Array.Resize(ref pts, n); }
        }
        public void SetPosition(int index, Vector3 position) => pts[index] = position;
        public Vector3 GetPosition(int index) => pts[index];
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, pts, Math.Min(positions.Length, pts.Length));

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        /// <summary>
        /// Empty here. In Unity, Clear removes every trail point. Since no points are ever
        /// recorded, the call has no effect.
        /// </summary>
        public void Clear() { }
    }
}
