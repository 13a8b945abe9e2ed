using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Asa do planador sobre o jogador: montada uma vez e mostrada só enquanto ele plana.
    /// </summary>
    public class GliderVis : MonoBehaviour
    {
        Fighter owner;
        Transform wing;

        /// <summary>
        /// Safe to call repeatedly. It reuses the existing component and wing and sets visibility
        /// at once, so the wing is not shown for a frame before LateUpdate runs.
        /// </summary>
        public static void Ensure(Fighter f)
        {
            if (f == null) return;
            GliderVis v = f.GetComponent<GliderVis>();
            if (v == null) v = f.gameObject.AddComponent<GliderVis>();
            v.owner = f;
            // Built only once. A wing whose object was destroyed reads as null here and gets
            // rebuilt.
            if (v.wing == null) v.wing = Build(f.transform);
            v.wing.gameObject.SetActive(f.gliding);
        }

        static Transform Build(Transform parent)
        {
            Color canvas = new Color(0.95f, 0.92f, 0.8f), stripe = new Color(0.3f, 0.85f, 0.8f), frame = new Color(0.45f, 0.32f, 0.2f);
            Transform w = VoxelFactory.Pivot(parent, new Vector3(0f, 2.5f, -0.1f), "Planador");
            // asa delta em degraus: estreita na frente, larga atrás
            for (int i = 0; i < 6; i++)
            {
                // Spans run from 0.5 to 3.25 while z steps back from 0.9 to −0.6, giving the delta
                // outline. Row 3 carries the stripe.
                float span = 0.5f + i * 0.55f;
                VoxelFactory.Cube(w, new Vector3(0f, -i * 0.03f, 0.9f - i * 0.3f), new Vector3(span, 0.04f, 0.3f),
                    i == 3 ? stripe : canvas, false, false, true, "v");
            }
            VoxelFactory.Cube(w, new Vector3(0f, 0.03f, 0f), new Vector3(0.06f, 0.06f, 2f), frame, false, false, true, "v");
            VoxelFactory.Cube(w, new Vector3(0f, -0.1f, -0.5f), new Vector3(3.2f, 0.05f, 0.06f), frame, false, false, true, "v");
            VoxelFactory.Cube(w, new Vector3(0f, -0.55f, 0f), new Vector3(0.04f, 0.9f, 0.04f), frame, false, false, false, "v");
            return w;
        }

        void LateUpdate()
        {
            if (wing == null || owner == null) return;
            bool on = owner.gliding;
            // SetActive is called only when the state changes, not every frame.
            if (wing.gameObject.activeSelf != on) wing.gameObject.SetActive(on);
        }
    }
}
