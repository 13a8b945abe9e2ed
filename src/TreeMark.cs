/*
 * Adds or removes a small pulsing voxel sphere on a character's left hand, or on the left arm when
 * there is no hand. Attach looks the mark up by its child name, so adding twice builds it once and
 * removing deletes that child. The TreeMark component added to the sphere caches its renderers and
 * a random seed. Update then pulses the sphere's scale and emits rising motes while the sphere is
 * visible.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Marca da Árvore na mão do carregador — uma esfera pulsando,
    /// em dourado e verde-menta, com partículas leves subindo.</summary>
    public class TreeMark : MonoBehaviour
    {
        const string NodeName = "MarcaDaArvore";
        Renderer[] parts;
        float seed, moteT;

        /// <summary>Anexa/remove a marca na mão esquerda (ou no braço, sem mão).</summary>
        public static void Attach(CharacterModel m, bool on)
        {
            if (m == null) return;
            Transform hand = m.handL != null ? m.handL : m.armL;
            if (hand == null) return;
            Transform ex = hand.Find(NodeName);
            if (!on)
            {
                if (ex != null) UnityEngine.Object.Destroy(ex.gameObject);
                return;
            }
            if (ex != null) return;
            Transform t = VoxelFactory.Pivot(hand, new Vector3(-0.13f, 0.05f, 0f), NodeName);
            t.localRotation = Quaternion.Euler(0f, 0f, 90f); // esfera na ponta do cabo
            Color gold = VoxelFactory.Hex("ffe08a"), mint = VoxelFactory.Hex("9affc8");
            // Esfera voxel (perfil em camadas).
            float[] half = { 0.035f, 0.07f, 0.095f, 0.08f, 0.05f, 0.025f };
            // Six slices 0.03 apart, stacked from y = -0.075 to 0.075, each 0.032 thick and twice
            // its half-width wide. Their colours alternate between mint and a mint-gold blend,
            // giving a rounded profile.
            for (int i = 0; i < half.Length; i++)
                VoxelFactory.Cube(t, new Vector3(0f, -0.075f + i * 0.03f, 0f),
                                  new Vector3(half[i] * 2f, 0.032f, 0.012f),
                                  i % 2 == 0 ? mint : Color.Lerp(mint, gold, 0.4f), true, false, false, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0f, -0.004f), new Vector3(0.014f, 0.17f, 0.012f), gold, true, false, false, "v");
            TreeMark tm = t.gameObject.AddComponent<TreeMark>();
            tm.parts = t.GetComponentsInChildren<Renderer>();
            // The random seed offsets each mark's pulse, so several marks do not beat together.
            tm.seed = UnityEngine.Random.value * 10f;
        }

        void Update()
        {
            float t2 = Time.time + seed;
            // Scale oscillates between 0.84 and 1.0, one cycle about every 2.9 s.
            float pulse = 0.92f + 0.08f * Mathf.Sin(t2 * 2.2f);
            transform.localScale = Vector3.one * pulse;
            moteT -= Time.deltaTime;
            if (moteT <= 0f)
            {
                // The next mote comes after 0.5 to 1.1 s. The timer keeps running while the mark
                // is unseen, but a mote is spawned only if the first cached renderer is visible.
                moteT = 0.5f + UnityEngine.Random.value * 0.6f;
                if (parts != null && parts.Length > 0 && parts[0] != null && parts[0].isVisible)
                    Fx.Mote(transform.position,
                            Vector3.up * 0.6f + UnityEngine.Random.insideUnitSphere * 0.2f,
                            VoxelFactory.Hex("ffe08a"), VoxelFactory.Hex("9affc8"), 0.06f, 0.9f, 0f);
            }
        }
    }
}
