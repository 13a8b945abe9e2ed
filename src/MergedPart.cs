using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A slab of cubes baked from the leaf cubes under one parent of a character.
    /// </summary>
    public class MergedPart : MonoBehaviour
    {
        /// <summary>The local pose and colour of every cube baked into this slab.</summary>
        public MergedBox[] Boxes => boxes;

        /// <summary>The cube renderers this slab replaced.</summary>
        public Renderer[] sources;

        /// <summary>Held rather than read off sharedMesh, because every instance in a
        /// group points at it and the one that dies first must not take the rest.</summary>
        internal CharMerge.Entry entry;
        private MergedBox[] boxes;

        /// <summary>
        /// Boxes are the entry's array, shared by every part using the same mesh.
        /// </summary>
        internal void Init(CharMerge.Entry e, Renderer[] src)
        {
            entry = e;
            boxes = e.boxes;
            sources = src;
        }

        private void OnDestroy()
        {
            // Handles parts destroyed with their character, so the shared mesh is freed when its
            // last user dies.
            CharMerge.Release(this);
        }
    }
}
