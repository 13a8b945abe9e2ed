/*
 * Animates a cosmetic lance that flies straight from a start point over a distance len in T
 * seconds and then bursts. Create builds an orthonormal frame (dir, right, up) and the glowing
 * model, helix strands and trails through Build. It draws them once at zero width and spawns a
 * launch ring and glow. Each Update moves the object, scales and spins the model, redraws helix
 * and trails through Lines, and emits trail motes. It fires the impact burst once at T and
 * destroys the object 0.18 s later, when OnDestroy frees the glow billboards in bills.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Dardo de Lança Espectral disparado pelo Dragão Espectral.
    /// Haste cristalina (cubos brilhantes escalonados) com aletas e penas na cauda, hélice de energia e rastro brilhante.
    /// Voa reto na direção dada; ao chegar, explode com brilho azul, anéis de choque e partículas. Efeito cosmético
    /// e local (NetSync.Local); a quantidade de partículas segue GfxPrefs.
    /// </summary>
    public class SpectralLanceFx : MonoBehaviour
    {
        /// <summary>
        /// Scale shared by most model offsets and sizes, the helix radius and the mote offsets.
        /// </summary>
        const float K = 6.4f;
        /// <summary>
        /// Points per helix strand. hbuf has the same length, so SetPositions fills each strand
        /// completely.
        /// </summary>
        const int HP = 18;
        Vector3 from, dir, right, up;
        /// <summary>
        /// len is the flight distance, T the flight duration, and t the time since creation.
        /// </summary>
        float len, T, t;
        /// <summary>
        /// Glow billboards registered by DragonLook.Glow. They are turned to the camera every frame
        /// and freed in OnDestroy.
        /// </summary>
        readonly List<Transform> bills = new List<Transform>();
        float spin;
        Transform model;
        LineRenderer[] helix;
        readonly Vector3[] hbuf = new Vector3[HP];
        readonly Vector3[] tbuf = new Vector3[2];
        LineRenderer trail, trailGlow;
        /// <summary>
        /// Makes the impact burst run on one frame only, since Update keeps running through the
        /// 0.18 s fade after T.
        /// </summary>
        bool ended;

        public static void Create(Vector3 pos, Vector3 dir, float size, float dur)
        {
            GameObject o = new GameObject("DardoEspectral");
            var s = o.AddComponent<SpectralLanceFx>();
            s.from = pos;
            // A near-zero direction falls back to world forward.
            s.dir = dir.sqrMagnitude > 1e-3f ? dir.normalized : Vector3.forward;
            // right is horizontal and perpendicular to dir. For a vertical dir the cross product
            // vanishes, so world right is used instead.
            s.right = Vector3.Cross(Vector3.up, s.dir);
            if (s.right.sqrMagnitude < 1e-4f) s.right = Vector3.right;
            s.right.Normalize();
            // up completes the frame, and the helix strands circle in the right/up plane.
            s.up = Vector3.Cross(s.dir, s.right).normalized;
            // Flight distance is at least 2 and duration at least 0.2 s, so t / T in Update never
            // divides by zero.
            s.len = Mathf.Max(2f, size);
            s.T = Mathf.Max(0.2f, dur);
            s.Build();
            o.transform.position = pos;
            o.transform.rotation = Quaternion.LookRotation(s.dir, Vector3.up);
            // The first draw uses scale 0, leaving only the 0.0001 width floor. The lines are
            // placed before the first Update without showing.
            s.Lines(0f);
            using (NetSync.Local())
            {
                ShockRing.Spawn(new Vector3(pos.x, DragonLook.GroundY(pos), pos.z), 0.5f, 5f, DragonLook.A(DragonLook.Blue, 0.7f), 0.4f);
                Fx.GlowAt(pos, DragonLook.Blue, 10f, 2f, 0.25f);
            }
        }

        void OnDestroy()
        {
            DragonLook.FreeGlows(bills);
        }

        void Build()
        {
            // The model hangs from a pivot set K*1.55 behind the object origin. Lines treats that
            // origin as the moving tip.
            Transform tip = VoxelFactory.Pivot(transform, new Vector3(0f, 0f, -K * 1.55f), "Ponta");
            model = VoxelFactory.Pivot(tip, Vector3.zero, "Modelo");
            Color C0 = DragonLook.A(DragonLook.Blue, 0.55f), C1 = DragonLook.A(DragonLook.Core, 0.75f), C2 = DragonLook.A(DragonLook.Red, 0.8f), C3 = DragonLook.A(DragonLook.Deep, 0.6f);
            DragonLook.GCube(model, new Vector3(0f, 0f, -0.4f) * K, new Vector3(0.09f, 0.09f, 2.4f) * K, C0);
            DragonLook.GCube(model, new Vector3(0f, 0f, -0.4f) * K, new Vector3(0.04f, 0.04f, 2.3f) * K, C1);
            // stepped crystalline head
            DragonLook.GCube(model, new Vector3(0f, 0.03f, 1f) * K, new Vector3(0.05f, 0.27f, 0.42f) * K, C0);
            DragonLook.GCube(model, new Vector3(0f, 0.07f, 1.32f) * K, new Vector3(0.045f, 0.2f, 0.3f) * K, C0);
            DragonLook.GCube(model, new Vector3(0f, 0.12f, 1.55f) * K, new Vector3(0.04f, 0.1f, 0.2f) * K, C1);
            DragonLook.GCube(model, new Vector3(0f, 0.02f, 1.15f) * K, new Vector3(0.06f, 0.02f, 0.6f) * K, C1);
            DragonLook.GCube(model, new Vector3(0f, 0.15f, 1.05f) * K, new Vector3(0.055f, 0.012f, 0.4f) * K, C2);
            // rings along the shaft
            for (int i = 0; i < 3; i++) DragonLook.GCube(model, new Vector3(0f, 0f, 0.3f - i * 0.55f) * K, new Vector3(0.14f, 0.14f, 0.04f) * K, i == 1 ? C2 : C3);
            DragonLook.GCube(model, new Vector3(0f, 0f, -1.62f) * K, new Vector3(0.12f, 0.12f, 0.12f) * K, C2);
            // fletching at the tail
            for (int side = -1; side <= 1; side += 2)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Three feathers per side slant 34, 50 and 66 degrees off backward. Each is
                    // shorter than the last: 0.36K, 0.29K and 0.22K.
                    float dang = (34 + i * 16) * Mathf.Deg2Rad;
                    float len = (0.36f - i * 0.07f) * K;
                    Vector3 d = new Vector3(0f, side * Mathf.Sin(dang), -Mathf.Cos(dang));
                    Vector3 loc = new Vector3(0f, side * 0.06f * K, 4.992f);
                    var g = DragonLook.GCube(model, loc + d * len * 0.5f, new Vector3(0.04f * K, 0.045f * K, len), i == 0 ? C2 : C0);
                    // Each feather is turned to lie along its own slant d.
                    g.localRotation = Quaternion.LookRotation(d, Vector3.right);
                }
            }
            // small radial barbs
            for (int i = 0; i < 4; i++)
            {
                var r = VoxelFactory.Pivot(model, new Vector3(0f, 0f, -1.3f) * K, "Aleta");
                // Four barbs sit at 45, 135, 225 and 315 degrees around the shaft axis.
                r.localRotation = Quaternion.Euler(0f, 0f, i * 90f + 45f);
                DragonLook.GCube(r, new Vector3(0f, 0.12f, 0f) * K, new Vector3(0.015f, 0.2f, 0.4f) * K, DragonLook.A(DragonLook.Blue, 0.35f)).localRotation = Quaternion.Euler(-14f, 0f, 0f);
            }
            // glow nodes along the body
            DragonLook.Glow(model, new Vector3(0f, 0f, 1.1f) * K, DragonLook.A(DragonLook.Blue, 0.8f), K * 2.2f, bills);
            DragonLook.Glow(model, new Vector3(0f, 0f, 1.5f) * K, new Color(1, 1, 1, 0.6f), K * 0.9f, bills);
            DragonLook.Glow(model, new Vector3(0f, 0f, -0.4f) * K, DragonLook.A(DragonLook.Blue, 0.35f), K * 2.8f, bills);
            DragonLook.Glow(model, new Vector3(0f, 0f, -1.62f) * K, DragonLook.A(DragonLook.Red, 0.5f), K * 0.8f, bills);
            // The model starts at 0.3 scale, which matches the start value of the grow-in in
            // Update.
            model.localScale = Vector3.one * 0.3f;
            // spiral helix
            helix = new LineRenderer[3];
            // Three strands are created, and only the third uses the red colour.
            for (int s = 0; s < helix.Length; s++)
                helix[s] = DragonLook.Line(transform, "Espiral", HP, DragonLook.A(s == 2 ? DragonLook.Red : DragonLook.Core, 0.85f), DragonLook.A(DragonLook.Blue, 0), DragonLook.Taper(0.3f, 0.1f, 0f));
            trailGlow = DragonLook.Line(transform, "RastroLargo", 2, DragonLook.A(DragonLook.Blue, 0.35f), DragonLook.A(DragonLook.Blue, 0), DragonLook.Taper(1f, 0.02f, 0.2f));
            trail = DragonLook.Line(transform, "Rastro", 2, DragonLook.A(DragonLook.Core, 0.8f), DragonLook.A(DragonLook.Blue, 0), DragonLook.Taper(1f, 0.02f, 0.1f));
        }

        void Lines(float sc)
        {
            Vector3 tipP = transform.position;
            float travel = (tipP - from).magnitude;
            // Trail length is distance flown plus 1, capped by 1.2*len+6 and by 30. With len 20,
            // it is 11 after 10 units of flight and never exceeds 30.
            float trailLen = Mathf.Min(travel + 1f, 1.2f * len + 6f, 30f);
            for (int s = 0; s < helix.Length; s++)
            {
                for (int i = 0; i < HP; i++)
                {
                    // f runs from 0 at the tip to 1 at the far end of the strand.
                    float f = i / (HP - 1f);
                    float behind = f * trailLen * 0.7f;
                    // Strands sit a third of a turn apart (2.0944 rad), rotate with time and twist
                    // further along the trail.
                    float ang = s * 2.0944f + t * 16f + behind * 0.55f;
                    // The radius widens from 0.35*K*0.25 = 0.56 at the tip to 1.45*K*0.25 = 2.32
                    // at the far end.
                    float rad = (0.35f + f * 1.1f) * K * 0.25f;
                    hbuf[i] = tipP - dir * behind + (right * Mathf.Cos(ang) + up * Mathf.Sin(ang)) * rad;
                }
                helix[s].SetPositions(hbuf);
                // The tiny addend keeps every width above zero when sc is 0.
                helix[s].widthMultiplier = 0.55f * sc + 0.0001f;
            }
            tbuf[0] = tipP;
            tbuf[1] = tipP - dir * trailLen;
            trail.SetPositions(tbuf);
            trailGlow.SetPositions(tbuf);
            trail.widthMultiplier = 0.9f * sc + 0.0001f;
            // The wide glow pulses by about plus or minus 8 percent.
            trailGlow.widthMultiplier = 3.2f * sc * (1f + Mathf.Sin(t * 20f) * 0.08f) + 0.0001f;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // p is flight progress. It is held at 1 after T, so the lance stops at from + dir*len.
            float p = Mathf.Clamp01(t / T);
            transform.position = from + dir * (len * p);
            // Scale f grows from 0.3 toward 1 through MagicFx.EaseOut(t / 0.14). After T it is
            // multiplied by a factor falling linearly to 0 over 0.18 s, so at T+0.09 the factor is
            // 0.5.
            float f = Mathf.Lerp(0.3f, 1f, MagicFx.EaseOut(t / 0.14f)) * (t > T ? Mathf.Max(0f, 1f - (t - T) / 0.18f) : 1f);
            // Max keeps the scale nonzero during the fade, with a 2 percent wobble on top.
            model.localScale = Vector3.one * Mathf.Max(0.001f, f * (1f + Mathf.Sin(t * 24f) * 0.02f));
            // The spin rate eases from 1500 to 900 degrees per second as p goes from 0 to 1.
            spin += dt * Mathf.Lerp(1500f, 900f, p);   // spins slower while flying forward
            model.localRotation = Quaternion.Euler(0f, 0f, spin);
            Lines(f);
            DragonLook.FaceCam(bills);
            using (NetSync.Local())
            {
                // Trail motes start 2.5*K = 16 units behind the tip and are pushed further
                // backward.
                Vector3 a = transform.position - dir * (K * 2.5f);
                // This emits three motes per frame at particle level 2 or more, otherwise one.
                // Even level 0 still emits one here.
                int n = GfxPrefs.Particles >= 2 ? 3 : 1;
                for (int i = 0; i < n; i++) Fx.Mote(a + Random.insideUnitSphere * 0.7f, -dir * Random.Range(2, 5) + Random.insideUnitSphere, DragonLook.Core, i == 1 ? DragonLook.Red : DragonLook.Blue, Random.Range(0.12f, 0.26f), 0.45f, 0f);
                // The impact fires on the first frame with t at or past T, at the final position.
                if (!ended && t >= T)
                {
                    ended = true;
                    Vector3 g = transform.position;
                    Fx.GlowAt(g, DragonLook.Blue, 14f, 2.6f, 0.35f);
                    ShockRing.Spawn(new Vector3(g.x, DragonLook.GroundY(g), g.z), 0.6f, 6f, DragonLook.A(DragonLook.Blue, 0.75f), 0.45f);
                    ShockRing.Spawn(new Vector3(g.x, DragonLook.GroundY(g), g.z), 0.4f, 3.5f, DragonLook.A(DragonLook.Red, 0.6f), 0.35f);
                    // Sixteen motes burst outward from a shell of radius K*0.5, each carried
                    // forward along dir by K*4.
                    for (int i = 0; i < 16; i++)
                    {
                        Vector3 d = Random.onUnitSphere;
                        Fx.Mote(g + d * K * 0.5f, d * Random.Range(5, 10) + dir * (K * 4f), DragonLook.Core, i % 3 == 0 ? DragonLook.Red : DragonLook.Blue, Random.Range(0.16f, 0.3f), 0.55f, -0.5f);
                    }
                }
            }
            // Once the fade ends, ten motes are scattered along dir. Destroy then removes the
            // object, which runs OnDestroy.
            if (t >= T + 0.18f)
            {
                using (NetSync.Local())
                    for (int i = 0; i < 10; i++)
                        Fx.Mote(transform.position + dir * Random.Range(-3, 4) + Random.insideUnitSphere * 0.6f, Random.insideUnitSphere * 3f, DragonLook.Core, DragonLook.Blue, 0.16f, 0.5f, -1f);
                Destroy(gameObject);
            }
        }
    }
}
