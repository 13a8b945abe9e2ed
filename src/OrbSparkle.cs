/*
 * Attach adds the component with a colour. Each frame Update counts t down, and whenever it runs
 * out it emits one mote near the object inside a NetSync.Local scope. t starts at zero, so the
 * first frame emits right away.
 */
using UnityEngine;

namespace SelvaNex
{
    // Brilho do orb: partículas miúdas flutuam em volta, emitidas só
    // localmente (sem sincronizar pela rede).
    public class OrbSparkle : MonoBehaviour
    {
        private Color c;
        private float t;

        public static void Attach(Transform at, Color c)
        {
            OrbSparkle s = at.gameObject.AddComponent<OrbSparkle>();
            s.c = c;
        }

        private void Update()
        {
            t -= Time.deltaTime;
            if (t > 0f)
            {
                return;
            }
            // Resetting to 0.12 gives about eight motes per second whatever the frame rate.
            t = 0.12f;
            using (NetSync.Scope _ = NetSync.Local())
            {
                Fx.Mote(
                    transform.position + Random.insideUnitSphere * 0.25f,
                    Random.insideUnitSphere * 0.4f + Vector3.up * 0.3f,
                    Color.white, c, 0.05f, 0.4f, 0f);
            }
        }
    }
}
