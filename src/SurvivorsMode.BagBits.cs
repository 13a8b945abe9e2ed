/*
 * Builds the Bagunça voxel props from small cubes through BC, a thin wrapper over
 * VoxelFactory.Cube. BagFirecracker makes its own pivot under root and returns it. BagFrisbee and
 * BuildBagMini instead fill a transform the caller passes in, and BuildBagMini picks one of eight
 * shapes by kind, reusing BagFrisbee for kind 4. BagConfettiPop builds nothing and only plays
 * bursts and a sound at a point.
 */
using UnityEngine;

namespace SelvaNex
{
    // Peças de voxel da Bagunça usadas pelas armas automáticas e pelos mini-modelos.
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// glow is passed as is and negated for the seventh argument, so a glowing cube never gets
        /// that flag and a plain one always does. The GameObject is returned so callers can chain a
        /// local rotation onto it.
        /// </summary>
        static GameObject BC(Transform t, float x, float y, float z, float sx, float sy, float sz, Color c, bool glow)
        {
            return VoxelFactory.Cube(t, new Vector3(x, y, z), new Vector3(sx, sy, sz), c, glow, false, !glow, "v");
        }

        // Bombinha de São João: corpo vermelho, faixa dourada e pavio aceso.
        Transform BagFirecracker(Vector3 from, float s)
        {
            Transform t = VoxelFactory.Pivot(root, from, "Bombinha");
            // Offsets and sizes all scale with s: at s = 1 the body is 0.16 x 0.42 x 0.16 and the
            // glowing tip sits 0.4 above the pivot; at s = 2 both double.
            BC(t, 0f, 0f, 0f, 0.16f * s, 0.42f * s, 0.16f * s, VoxelFactory.Hex("e83a3a"), false);
            BC(t, 0f, 0.08f * s, 0f, 0.17f * s, 0.06f * s, 0.17f * s, VoxelFactory.Hex("ffd21a"), false);
            BC(t, 0f, -0.12f * s, 0f, 0.17f * s, 0.05f * s, 0.17f * s, VoxelFactory.Hex("ffffff"), false);
            BC(t, 0f, 0.3f * s, 0f, 0.03f * s, 0.14f * s, 0.03f * s, VoxelFactory.Hex("3a2a1a"), false);
            BC(t, 0f, 0.4f * s, 0f, 0.06f * s, 0.06f * s, 0.06f * s, VoxelFactory.Hex("ffb030"), true);
            return t;
        }

        // Estouro de confete no lugar da explosão.
        static void BagConfettiPop(Vector3 at, float lv)
        {
            // Each of the three bursts takes its own random Confetti color. The size is 0.1 x lv
            // with lv floored at 0.6, so lv 0.3 still gives 0.06 and lv 2 gives 0.2.
            for (int i = 0; i < 3; i++)
                Fx.Burst(at + Vector3.up * 0.5f, Confetti[Random.Range(0, Confetti.Length)], 6, 7f, 0.1f * Mathf.Max(0.6f, lv), 0.7f, 10f, 1.2f);
            Fx.Burst(at + Vector3.up * 0.3f, new Color(1f, 0.85f, 0.4f), 8, 5f, 0.16f, 0.35f, 0f, 0.6f);
            Sfx.Play(Snd.Pop, 0.45f, Random.Range(0.9f, 1.2f), 0.06f);
        }

        // Frisbee de plástico: disco de oito lados com aro e adesivo no meio.
        static void BagFrisbee(Transform vis, float s, Color col)
        {
            Color rim = Color.Lerp(col, Color.black, 0.25f), mid = Color.Lerp(col, Color.white, 0.35f);
            // Two equal flat squares at 0° and 45° overlap into an eight-pointed disc.
            for (int i = 0; i < 2; i++)
                BC(vis, 0f, 0f, 0f, 0.9f * s, 0.08f * s, 0.9f * s, col, true).transform.localRotation = Quaternion.Euler(0f, i * 45f, 0f);
            for (int i = 0; i < 8; i++)
            {
                // Bars sit on a circle of radius 0.5·s at 45° steps. The yaw of 90 − i·45 lays
                // each bar's long side along the tangent, so i = 0 puts a bar at +x lying along z.
                float a = i * 45f * Mathf.Deg2Rad;
                BC(vis, Mathf.Cos(a) * 0.5f * s, -0.03f * s, Mathf.Sin(a) * 0.5f * s, 0.36f * s, 0.1f * s, 0.1f * s, rim, false)
                    .transform.localRotation = Quaternion.Euler(0f, -i * 45f + 90f, 0f);
            }
            BC(vis, 0f, 0.05f * s, 0f, 0.34f * s, 0.02f * s, 0.34f * s, mid, true).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
        }

        // Mini-modelos da Bagunça (um por arma automática).
        static void BuildBagMini(Transform b, int kind, Color col)
        {
            Color lit = Color.Lerp(col, Color.white, 0.45f);
            Color wood = VoxelFactory.Hex("a8693a"), steel = VoxelFactory.Hex("c8ccd6"), dark = VoxelFactory.Hex("2a2030");
            // Kinds 0 to 6 pick a named shape; any other value, negatives included, builds the
            // default one.
            switch (kind)
            {
                case 0: // faca de churrasco
                    BC(b, 0f, -0.2f, 0f, 0.07f, 0.22f, 0.07f, wood, false);
                    BC(b, 0f, -0.07f, 0f, 0.12f, 0.04f, 0.08f, dark, false);
                    BC(b, 0f, 0.14f, 0f, 0.09f, 0.38f, 0.03f, steel, false);
                    BC(b, 0.02f, 0.16f, 0f, 0.03f, 0.34f, 0.035f, lit, true);
                    break;
                case 1: // estilingue
                    BC(b, 0f, -0.18f, 0f, 0.07f, 0.26f, 0.07f, wood, false);
                    BC(b, -0.09f, 0.06f, 0f, 0.06f, 0.24f, 0.06f, wood, false).transform.localRotation = Quaternion.Euler(0f, 0f, 18f);
                    BC(b, 0.09f, 0.06f, 0f, 0.06f, 0.24f, 0.06f, wood, false).transform.localRotation = Quaternion.Euler(0f, 0f, -18f);
                    BC(b, 0f, 0.12f, 0.02f, 0.24f, 0.02f, 0.02f, col, true);
                    break;
                case 2: // bombinha
                    BC(b, 0f, 0f, 0f, 0.14f, 0.36f, 0.14f, VoxelFactory.Hex("e83a3a"), false);
                    BC(b, 0f, 0.07f, 0f, 0.15f, 0.05f, 0.15f, VoxelFactory.Hex("ffd21a"), false);
                    BC(b, 0f, 0.24f, 0f, 0.03f, 0.12f, 0.03f, dark, false);
                    BC(b, 0f, 0.32f, 0f, 0.06f, 0.06f, 0.06f, VoxelFactory.Hex("ffb030"), true);
                    break;
                case 3: // martelo de bater bife
                    BC(b, 0f, -0.12f, 0f, 0.06f, 0.34f, 0.06f, wood, false);
                    BC(b, 0f, 0.12f, 0f, 0.3f, 0.14f, 0.16f, steel, false);
                    // The ridges stand at x = 0.16, just past the head's half-width of 0.15, so
                    // they show on its +x face.
                    for (int k = 0; k < 3; k++) BC(b, 0.16f, 0.08f + k * 0.04f, 0f, 0.02f, 0.02f, 0.14f, lit, true);
                    break;
                case 4: // frisbee
                    // Scale 0.45 shrinks the 0.9-wide disc to about 0.4, near the size of the
                    // other minis.
                    BagFrisbee(b, 0.45f, col);
                    break;
                case 5: // livro de receitas
                    BC(b, 0f, 0f, 0f, 0.3f, 0.36f, 0.08f, col, false);
                    BC(b, 0f, 0f, 0.045f, 0.26f, 0.32f, 0.01f, VoxelFactory.Hex("f4f2ea"), false);
                    BC(b, -0.16f, 0f, 0f, 0.03f, 0.37f, 0.09f, Color.Lerp(col, Color.black, 0.3f), false);
                    BC(b, 0.03f, 0.06f, 0.052f, 0.12f, 0.1f, 0.01f, lit, true);
                    break;
                case 6: // cavaquinho
                    BC(b, 0f, -0.1f, 0f, 0.22f, 0.24f, 0.06f, wood, false);
                    BC(b, 0f, -0.08f, 0.035f, 0.07f, 0.07f, 0.01f, dark, false);
                    BC(b, 0f, 0.15f, 0f, 0.05f, 0.3f, 0.04f, VoxelFactory.Hex("5a3a20"), false);
                    BC(b, 0f, 0.32f, 0f, 0.08f, 0.06f, 0.05f, col, true);
                    break;
                default: // pistola d'água
                    BC(b, 0f, 0.02f, 0f, 0.3f, 0.12f, 0.08f, col, false);
                    BC(b, -0.08f, -0.1f, 0f, 0.08f, 0.16f, 0.07f, Color.Lerp(col, Color.black, 0.3f), false);
                    BC(b, 0.18f, 0.04f, 0f, 0.08f, 0.05f, 0.05f, VoxelFactory.Hex("ffd21a"), false);
                    BC(b, -0.02f, 0.12f, 0f, 0.14f, 0.08f, 0.07f, VoxelFactory.Hex("6ac8ff"), true);
                    break;
            }
        }
    }
}
