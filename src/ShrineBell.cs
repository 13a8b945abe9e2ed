using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Sino de santuário montado em cubos, com um cristal pendurado dentro (o renderer do cristal
    /// sai por crystal, para o chamador trocar a cor ao acender). Ring faz o sino balançar
    /// (amplitude em graus, que vai morrendo) e, se loud, toca o sino.
    /// </summary>
    public class ShrineBell : MonoBehaviour
    {
        Transform swing;
        float amp, t;

        static readonly Color Bronze = VoxelFactory.Hex("c89a4a"), BronzeDark = VoxelFactory.Hex("8a6430"), Rope = VoxelFactory.Hex("5a3a24");

        public static ShrineBell Build(Transform parent, Vector3 worldPos, bool on, out Renderer crystal)
        {
            var go = new GameObject("SinoDoSantuario");
            go.transform.SetParent(parent, false);
            go.transform.position = worldPos;
            var b = go.AddComponent<ShrineBell>();
            // o pivô fica no alto: o sino balança pendurado
            b.swing = VoxelFactory.Pivot(go.transform, Vector3.zero, "Balanco");
            VoxelFactory.Cube(b.swing, new Vector3(0, -0.12f, 0), new Vector3(0.08f, 0.24f, 0.08f), Rope, false, false, false, "v");
            VoxelFactory.Cube(b.swing, new Vector3(0, -0.32f, 0), new Vector3(0.34f, 0.14f, 0.34f), Bronze, false, false, true, "v");
            VoxelFactory.Cube(b.swing, new Vector3(0, -0.52f, 0), new Vector3(0.52f, 0.28f, 0.52f), Bronze, false, false, true, "v");
            VoxelFactory.Cube(b.swing, new Vector3(0, -0.74f, 0), new Vector3(0.7f, 0.18f, 0.7f), BronzeDark, false, false, true, "v");
            VoxelFactory.Cube(b.swing, new Vector3(0, -0.86f, 0), new Vector3(0.8f, 0.07f, 0.8f), Bronze, false, false, true, "v");
            var cr = VoxelFactory.Cube(b.swing, new Vector3(0, -0.98f, 0), new Vector3(0.16f, 0.24f, 0.16f),
                on ? VoxelFactory.Hex("7ae0ff") : new Color(0.45f, 0.48f, 0.55f), true, false, false, "v");
            cr.transform.localRotation = Quaternion.Euler(0, 45, 0);
            crystal = cr.GetComponent<Renderer>();
            return b;
        }

        /// <summary>Balança com amplitude em graus; loud = toca o sino.</summary>
        public void Ring(float amplitude, bool loud)
        {
            amp = Mathf.Max(amp, amplitude);
            t = 0f;
            Sfx.Play(Snd.Bell, loud ? 0.9f : 0.45f, loud ? 1f : 1.15f, 0.02f);
        }

        void Update()
        {
            if (swing == null || amp <= 0.01f) return;
            t += Time.deltaTime;
            amp = Mathf.MoveTowards(amp, 0f, Time.deltaTime * (2f + amp * 0.35f));
            swing.localRotation = Quaternion.Euler(Mathf.Sin(t * 5.5f) * amp, 0f, Mathf.Sin(t * 3.1f) * amp * 0.25f);
        }
    }
}
