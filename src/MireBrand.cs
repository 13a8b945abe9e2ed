using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Marca do Lodo: depois que a fera do pântano corrompido surge na abertura, fica no braço do
    /// herói uma runa roxa que pulsa e vai se apagando aos poucos (some em ~25 s).
    /// </summary>
    public class MireBrand : MonoBehaviour
    {
        const string NodeName = "MarcaDoLodo";
        static readonly Color Purple = VoxelFactory.Hex("b45aff");
        float t;

        /// <summary>Põe a marca no braço do jogador local (renova se já estiver lá).</summary>
        public static void Register()
        {
            var p = WorldMode.I != null ? WorldMode.I.player : null;
            if (p == null || p.model == null) return;
            Transform arm = p.model.armR != null ? p.model.armR : p.model.torso;
            if (arm == null) return;
            Transform ex = arm.Find(NodeName);
            if (ex != null) { var old = ex.GetComponent<MireBrand>(); if (old != null) old.t = 0f; return; }
            Transform m = VoxelFactory.Pivot(arm, new Vector3(0.09f, -0.32f, 0f), NodeName);
            // losango com um traço no meio
            VoxelFactory.Cube(m, Vector3.zero, new Vector3(0.02f, 0.12f, 0.12f), Purple, true, false, false, "v").transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
            VoxelFactory.Cube(m, new Vector3(0.005f, 0f, 0f), new Vector3(0.02f, 0.16f, 0.025f), Color.Lerp(Purple, Color.white, 0.5f), true, false, false, "v");
            m.gameObject.AddComponent<MireBrand>();
            using (NetSync.Local())
                Fx.Burst(m.position, Purple, 12, 3f, 0.06f, 0.5f, -1f, 0.5f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float fade = Mathf.Clamp01(1f - (t - 15f) / 10f);
            if (fade <= 0f) { Destroy(gameObject); return; }
            float pulse = 0.75f + 0.25f * Mathf.Sin(t * 4f);
            float s = Mathf.Lerp(0.2f, 1f, fade) * pulse;
            transform.localScale = Vector3.one * s;
        }
    }
}
