/*
 * Drops a rock from the sky onto a target point and then applies an area hit there. Spawn stores
 * the target, places the start point above and behind the caster, and shows the opening effects.
 * Start builds the hidden rock out of voxel cubes. Update first shows a warning for Warn seconds,
 * then moves the rock down over Fall seconds. Impact comes at t ≥ 0.95: it applies Combat.Radial,
 * plays the explosion and destroys the object.
 */
using UnityEngine;

namespace SelvaNex
{
    // Meteoro: do céu cai uma rocha VOXEL em chamas numa mira. Aviso no chão
    // (anel ardente + brasas subindo) desenha o ponto de impacto; ao cair,
    // dano + knockback radial e explosão puramente visual.
    public class MeteorFall : MonoBehaviour
    {
        private Fighter owner;
        private HitInfo hit;
        private Color color;
        private Vector3 from;
        private Vector3 to;
        private float t;
        private const float Warn = 0.45f;
        private const float Fall = 0.5f;
        private Transform rock;

        public static void Spawn(
            Fighter owner, Vector3 point, Color c, HitInfo hit)
        {
            GameObject go = new GameObject("Meteoro");
            MeteorFall m = go.AddComponent<MeteorFall>();
            m.owner = owner;
            m.hit = hit;
            m.color = c;
            m.to = point;
            // With facing (1,0,0), back is (-1,0,0), so from = point + (-6,18,0). If facing is
            // near zero, the rock comes from Vector3.back instead.
            Vector3 back = owner.facing.sqrMagnitude > 0.01f
                ? -owner.facing.normalized : Vector3.back;
            m.from = point + Vector3.up * 18f + back * 6f;
            Fx.Warp(m.from, new Color(0.62f, 0.4f, 1f), true);
            Fx.Ring(point, 3.8f, new Color(1f, 0.5f, 0.2f), 36, 0.01f, 0.12f,
                0.25f, 0.95f);
        }

        /// <summary>
        /// Unity runs Start after Spawn has filled in the fields, so from is already set when the
        /// rock is placed.
        /// </summary>
        private void Start()
        {
            rock = new GameObject("Rocha").transform;
            rock.SetParent(transform, false);
            // rocha cinzenta com núcleo incandescente
            VoxelFactory.Cube(
                rock, Vector3.zero, Vector3.one * 1.2f,
                new Color(0.35f, 0.22f, 0.18f), false, false, false, "v");
            VoxelFactory.Cube(
                rock, new Vector3(0.2f, 0.25f, -0.1f), Vector3.one * 0.9f,
                new Color(0.5f, 0.3f, 0.2f), false, false, false, "v");
            // The glow cube's scale is overridden to a tall bar. The next cube is a wide bar, so
            // together they form a cross.
            VoxelFactory.Cube(
                rock, Vector3.zero, Vector3.one * 1.32f,
                new Color(1f, 0.45f, 0.15f, 1f), true, false, false, "v")
                .transform.localScale = new Vector3(0.7f, 1.32f, 0.7f);
            VoxelFactory.Cube(
                rock, Vector3.zero, new Vector3(1.32f, 0.7f, 0.7f),
                new Color(1f, 0.7f, 0.25f), true, false, false, "v");
            transform.position = from;
            // The rock stays hidden for the whole warning phase.
            rock.gameObject.SetActive(false);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Embers appear with a chance of dt × 30 each frame. At 60 fps that is about 0.5 per
            // frame, roughly 30 per second.
            if (t < Warn)
            {
                // aviso: brasas sobem do ponto
                if (Random.value < dt * 30f)
                {
                    Fx.Mote(
                        to + new Vector3(Random.Range(-2f, 2f), 0.1f,
                            Random.Range(-2f, 2f)),
                        Vector3.up * 2f, new Color(1f, 0.7f, 0.3f),
                        new Color(1f, 0.3f, 0.1f, 0f), 0.08f, 0.4f, 0f);
                }
                return;
            }
            if (!rock.gameObject.activeSelf)
            {
                rock.gameObject.SetActive(true);
            }
            // p runs from 0 to 1 over Fall seconds. Squaring it makes the fall speed up: halfway
            // through the time, the rock has covered only 25% of the path. It ends 0.6 above the
            // target.
            float p = Mathf.Clamp01((t - Warn) / Fall);
            // queda acelerada (ease-in) + spin + cauda de brasas
            transform.position = Vector3.Lerp(
                from, to + Vector3.up * 0.6f, p * p);
            rock.Rotate(300f * dt, 200f * dt, 0f);
            for (int i = 0; i < 3; i++)
            {
                // Tail motes are pushed along from − to, back up the path the rock came down.
                Fx.Mote(
                    transform.position + Random.insideUnitSphere * 0.6f,
                    (from - to).normalized * 3f + Random.insideUnitSphere,
                    new Color(1f, 0.8f, 0.4f), new Color(1f, 0.25f, 0.1f, 0f),
                    Random.Range(0.18f, 0.35f), 0.5f, -1f);
            }
            // Damage needs a live owner. The explosion effects and destruction happen either way.
            if (p >= 1f)
            {
                if (owner != null)
                {
                    // The 3.8 radius matches the warning ring drawn in Spawn.
                    Combat.Radial(owner, to, 3.8f, hit, 13f);
                }
                // explosão voxel vertical + onda + coluna (cascata legível)
                Fx.Burst(
                    to + Vector3.up * 0.5f, new Color(1f, 0.55f, 0.2f), 50,
                    12f, 0.18f, 0.8f, 8f, 1.2f, Color.white);
                Fx.Ring(to, 0.4f, new Color(1f, 0.5f, 0.2f), 40, 14f, 0.15f,
                    0.3f, 0.6f);
                Fx.Ring(to, 0.3f, color, 30, 9f, 0.1f, 0.25f, 0.4f);
                Fx.Pillar(to, new Color(1f, 0.55f, 0.2f), 7f, 2.2f, 0.4f);
                Fx.Shake(0.7f, 0.3f);
                Sfx.Play(Snd.Explosion, 1f, 0.8f);
                Destroy(gameObject);
            }
        }
    }
}
