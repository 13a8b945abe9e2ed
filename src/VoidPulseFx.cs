using UnityEngine;

namespace SelvaNex
{
    // "Pulso de Vazio": onda viva ao redor de um centro em vez de um disco
    // flat. Cinco anéis (coroa larga translúcida + distorção escura + fio
    // claro fino + dois ecos) que ondulam e "respiram", com faíscas
    // subindo da borda.
    public class VoidPulseFx : MonoBehaviour
    {
        /// <summary>
        /// Creation order in Init (dark, glow, echo2, echo1, core) sets the child order.
        /// </summary>
        LineRenderer glow, core, dark, echo1, echo2;                 // anéis: coroa larga / fio / distorção escura / dois ecos
        readonly Vector3[] pts = new Vector3[64];   // pontos por anel
        Color col;
        float age, moteT;

        public void Init(Color c)
        {
            col = c;
            // Anéis fechados no plano do chão (xz).
            dark = Line("Distorcao", CorruptVfx.LineDarkMat, 1.2f,
                        new Color(0.05f, 0f, 0.1f, 0.6f));
            glow = Line("Brilho", CorruptVfx.LineMat, 3.3f,
                        new Color(c.r, c.g, c.b, 0.42f));
            echo2 = Line("Eco2", CorruptVfx.LineMat, 0.22f, new Color(c.r, c.g, c.b, 0.4f));
            echo1 = Line("Eco1", CorruptVfx.LineMat, 0.32f,
                         new Color(c.r * 0.9f + 0.1f, c.g * 0.9f + 0.1f, 1f, 0.7f));
            core = Line("Fio", CorruptVfx.LineMat, 0.6f, new Color(0.97f, 0.88f, 1f, 1f));
        }

        LineRenderer Line(string name, Material m, float width, Color c)
        {
            var lr = CorruptVfx.NewLine(transform, name, m, width, true, true, pts.Length);
            // Lines use local space; turning 90° about x lays the ribbon flat, and Ring writes
            // points that keep the transform's rotation.
            lr.transform.rotation = Quaternion.Euler(90f, 0f, 0f);   // XZ (chão)
            lr.alignment = LineAlignment.TransformZ;                 // a fita fica deitada no chão
            lr.startColor = lr.endColor = c;
            return lr;
        }

        void Ring(LineRenderer l, Vector3 c, float r, float wob, float freq)
        {
            if (l == null) return;
            // The inner rings use R minus up to 2.5; the 0.2 floor stops small pulses from turning
            // them inside out.
            r = Mathf.Max(0.2f, r);
            for (int i = 0; i < pts.Length; i++)
            {
                float a = i / (float)pts.Length * Mathf.PI * 2f;
                // Two sines at unrelated rates and directions keep the wobble from looking like a
                // rigid rotation.
                float d = r + wob * (Mathf.Sin(a * freq + age * 7f)
                                   + 0.5f * Mathf.Sin(a * freq * 2.3f - age * 11f));
                pts[i] = new Vector3(c.x + Mathf.Cos(a) * d, c.y, c.z + Mathf.Sin(a) * d);
            }
            l.SetPositions(pts);
        }

        public void Set(Vector3 c, float R, float dt)
        {
            age += dt;
            // Coroa larga sem ondulação; fio e distorção ondulam com
            // frequências próprias.
            Ring(glow, c, R, 0f, 0f);
            Ring(core, c + Vector3.up * 0.01f, R, 0.05f, 9f);
            Ring(dark, c, R - 0.8f, 0.14f, 5f);
            // Dois ecos para dentro, com ondulação maior:
            // reforçam o sentido de onda retorcida.
            Ring(echo1, c + Vector3.up * 0.02f, R - 1.3f, 0.28f, 7f);
            Ring(echo2, c, R - 2.5f, 0.45f, 4f);
            // O fio pisca em ciclos rápidos.
            if (core != null)
            {
                float b = 0.85f + 0.15f * Mathf.Sin(age * 30f);
                core.startColor = core.endColor = new Color(0.97f * b, 0.88f * b, 1f * b, 1f);
            }
            // Faíscas na borda: uma a cada 0,03s, no máximo 4 por frame.
            moteT -= dt;
            int emitted = 0;
            // Motes are spawned in a local-only NetSync scope.
            using (NetSync.Scope visual = NetSync.Local())
            {
                // Debt accumulator: a frame of 0.1 s wants 3-4 motes; the cap of 4 per frame stops
                // a long frame from bursting.
                while (moteT <= 0f && emitted < 4)
                {
                    moteT += 0.03f;
                    emitted++;
                    float a = UnityEngine.Random.value * Mathf.PI * 2f;
                    Vector3 place = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                    Fx.Mote(c + place * R, Vector3.up * Random.Range(2f, 4.5f) + place * 1.5f,
                            CorruptVfx.Hot, col, 0.16f, 0.5f);
                }
            }
            // Drops debt only once it passes 0.2 s, so a short hitch is made up over later frames
            // and a long pause is forgotten.
            if (moteT < -0.2f) moteT = 0f;   // pausa longa: não acumular débito
        }
    }
}
