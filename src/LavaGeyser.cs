/*
 * Animates a short lava eruption made of voxel cubes and destroys it once its life runs out. Spawn
 * derives the column height H from the radius and calls Build. Build creates 14 stacked link
 * pivots, a crown of 8 tilted drops and 12 side spouts, then runs Update once. Each frame Update
 * sets the column's total height from a fast rise and a final retreat, places and scales each
 * link, moves the crown to the top and grows the spouts. SetCol recolours the links through one
 * shared property block, so colour bands travel up the column.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Erupcao de lava feita de cubos: uma coluna central de elos empilhados que sobe
    /// depressa e recua no fim, respingos laterais em volta e uma coroa de 8 gotas no
    /// topo girando sozinha.
    /// </summary>
    public class LavaGeyser : MonoBehaviour
    {
        Transform[] segs;     // cadeia de cubos da coluna central (pivot na base)
        float[] segH;         // altura alvo relativa (0..1) do topo de cada elo
        float[] segPhase;
        float[] segR;         // raio de cada elo
        Transform[] spouts;   // respingos laterais
        float[] spoutH;
        float[] spoutPh;
        Transform crown;      // anel decorativo no bico em cima
        /// <summary>
        /// H is the full column height, R the radius, life the duration in seconds, and t the
        /// elapsed time.
        /// </summary>
        float life, t, H, R;
        Renderer[] rends;

        /// <summary>
        /// Lava colours from pale yellow to dark red. Links, drops and spouts pick from them by
        /// index.
        /// </summary>
        static readonly Color[] Band = {
            new Color(1f, 0.95f, 0.62f), new Color(1f, 0.72f, 0.2f),
            new Color(1f, 0.48f, 0.1f), new Color(0.9f, 0.26f, 0.06f),
        };

        public static void Spawn(Vector3 c, float R, float life)
        {
            if (Application.isBatchMode || !Fx.ExtraOk(c, 1, R * 2f)) return;
            LavaGeyser l = new GameObject("Erupcao").AddComponent<LavaGeyser>();
            l.transform.position = c;
            l.life = life;
            l.R = R;
            // Column height is 2.4 times the radius, kept within 5 to 11; for example, R = 3 gives
            // 7.2.
            l.H = Mathf.Clamp(R * 2.4f, 5f, 11f);
            l.Build();
        }

        void Build()
        {
            int elos = 14;
            segs = new Transform[elos]; segH = new float[elos]; segPhase = new float[elos]; segR = new float[elos];
            // Base link width is clamped to 0.9..2.2. q runs from 0 to 1 across the 14 links and
            // narrows the top link to 55 percent of that width.
            float bx = Mathf.Clamp(R * 0.42f, 0.9f, 2.2f);
            for (int i = 0; i < elos; i++)
            {
                float q = i / (float)(elos - 1);
                Transform p = VoxelFactory.Pivot(transform, Vector3.zero, "Lava");
                float r = bx * Mathf.Lerp(1f, 0.55f, q);
                // Both cubes are one unit tall, so the pivot's Y scale set in Update becomes the
                // link height. The second cube is turned 45 degrees with X and Z swapped and takes
                // the next band colour.
                VoxelFactory.Cube(p, Vector3.zero, new Vector3(r, 1f, r * 0.7f),
                    Band[i % Band.Length], true, false, false, "v");
                VoxelFactory.Cube(p, Vector3.zero, new Vector3(r * 0.7f, 1f, r),
                    Band[(i + 1) % Band.Length], true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45, 0f);
                segs[i] = p; segH[i] = q; segPhase[i] = Random.value * 6f; segR[i] = r;
            }
            crown = VoxelFactory.Pivot(transform, Vector3.zero, "Coroa");
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * 360f;
                Transform dr = VoxelFactory.Pivot(crown, Vector3.zero, "Gota");
                // Each drop is turned to its 45-degree slot about Y, then tilted 55 degrees.
                dr.localRotation = Quaternion.Euler(0f, a, 0f) * Quaternion.Euler(55f, 0f, 0f);
                VoxelFactory.Cube(dr, new Vector3(0f, bx * 0.6f, 0f), new Vector3(bx * 0.35f, bx * 1.1f, bx * 0.35f),
                    Band[i % 2], true, false, false, "v");
            }
            int respingos = 12;
            spouts = new Transform[respingos]; spoutH = new float[respingos]; spoutPh = new float[respingos];
            float wall = R * 0.62f;
            for (int i = 0; i < respingos; i++)
            {
                float a = i / (float)respingos * Mathf.PI * 2f + Random.value * 0.2f;
                Transform p = VoxelFactory.Pivot(transform, new Vector3(Mathf.Cos(a) * wall, 0f, Mathf.Sin(a) * wall), "Parede");
                p.localRotation = Quaternion.Euler(Random.Range(-10f, 10f), Random.value * 360f, Random.Range(-10f, 10f));
                float r = Mathf.Clamp(R * 0.2f, 0.45f, 1f);
                // The cube spans 0 to 1 above the pivot, so the pivot's Y scale is the spout
                // height, with the cap just above its top.
                VoxelFactory.Cube(p, new Vector3(0f, 0.5f, 0f), new Vector3(r, 1f, r * 0.8f),
                    Band[1 + i % 3], true, false, false, "v");
                VoxelFactory.Cube(p, new Vector3(0f, 1.02f, 0f), new Vector3(r * 0.6f, 0.2f, r * 0.6f),
                    Band[0], true, false, false, "v");
                spouts[i] = p; spoutH[i] = H * Random.Range(0.35f, 0.55f); spoutPh[i] = Random.value * 6f;
            }
            rends = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rends) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // mpb must exist before the Update call below, because SetCol uses it. That call also
            // places every part before the first frame.
            mpb = new MaterialPropertyBlock();
            Update();
        }

        static readonly int ColId = Shader.PropertyToID("_Color");
        static readonly int BaseId = Shader.PropertyToID("_BaseColor");
        MaterialPropertyBlock mpb;

        void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }
            float up = MagicFx.EaseOut(t / 0.22f);                    // sobe depressa
            // down stays at 1 until half a second before the end, then falls to 0.
            float down = 1f - Mathf.Clamp01((t - (life - 0.5f)) / 0.5f); // recua no fim
            // The column only retreats to 15 percent. For example, H = 7.2, up = 1 and down = 0.5
            // give 7.2 * 0.575 = 4.14.
            float tot = H * up * Mathf.Lerp(0.15f, 1f, down);
            float tal = t * 7f;
            for (int i = 0; i < segs.Length; i++)
            {
                float q = segH[i];
                float seg = q * tot;                                  // altura deste elo
                // Each cube is 1.25 times its share of the height, so neighbours overlap. The
                // pivot sits at seg + stretch/2, so the cube spans seg to seg + stretch.
                float stretch = tot / segs.Length * 1.25f;            // altura do cubo (base quadrada alongada)
                // Sway grows with q, so the base link stays in place.
                float spin = Mathf.Sin(t * 9f + segPhase[i]) * 0.12f * q * R * 0.25f;
                segs[i].localPosition = new Vector3(spin, seg + stretch * 0.5f, Mathf.Cos(t * 7f + segPhase[i]) * 0.1f * q * R * 0.25f);
                float pinch = 1f + 0.12f * Mathf.Sin(t * 14f + i * 0.9f);
                segs[i].localScale = new Vector3(pinch, Mathf.Max(0.05f, stretch), pinch);
                segs[i].localRotation = Quaternion.Euler(0f, t * 140f + i * 25f, 0f);
                // The band index shifts up the column at about 7 links per second. Abs keeps it
                // non-negative, since C# % of a negative number is negative.
                SetCol(segs[i], Band[Mathf.Abs(Mathf.FloorToInt(i - tal)) % Band.Length]);
            }
            if (crown != null)
            {
                crown.localPosition = Vector3.up * tot;
                float s = 0.8f + 0.25f * Mathf.Sin(t * 11f);
                // The crown pulses, shrinks to 20 percent during the retreat and reaches full size
                // once up passes 1/1.2.
                crown.localScale = Vector3.one * s * Mathf.Lerp(0.2f, 1f, down) * Mathf.Clamp01(up * 1.2f);
                crown.localRotation = Quaternion.Euler(0f, -t * 90f, 0f);
            }
            for (int i = 0; i < spouts.Length; i++)
            {
                // Spouts start one after another, 0.012 s apart after 0.08 s (the last at 0.212
                // s). Each rises over 0.25 s, then sinks with down to the 0.02 floor.
                float sp = spoutH[i] * Mathf.Clamp01((t - 0.08f - i * 0.012f) / 0.25f) * down *
                           (0.85f + 0.15f * Mathf.Sin(t * 12f + spoutPh[i]));
                spouts[i].localScale = new Vector3(1f, Mathf.Max(0.02f, sp), 1f);
            }
        }

        /// <summary>
        /// Colours only the pivot's direct children. Reading each renderer's block into mpb first
        /// keeps its other properties. Both _Color and _BaseColor are set, so shaders that use
        /// either name pick up the colour.
        /// </summary>
        void SetCol(Transform p, Color c)
        {
            for (int i = 0; i < p.childCount; i++)
            {
                Renderer r = p.GetChild(i).GetComponent<Renderer>();
                if (r == null) continue;
                r.GetPropertyBlock(mpb);
                mpb.SetColor(ColId, c);
                mpb.SetColor(BaseId, c);
                r.SetPropertyBlock(mpb);
            }
        }
    }
}
