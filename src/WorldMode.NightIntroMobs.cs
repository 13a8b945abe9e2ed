/*
 * Drives the lord and the monsters of a night intro cutscene and builds its effects, all as
 * children of nightRoot. DragLordSword runs each frame: it tilts the lord's sword toward the
 * ground and leaves a trail of voxel grooves and sparks. NightLordGear builds that sword and its
 * tip pivot on the fighter model, together with the lord's armour. Positions are kept relative to
 * NightO and passed through NP, and the particle factories register their systems in nightFires.
 * Puppets from NightMob stay hidden until NightMobRise, NightMobWalk schedules a timed move, and
 * NightMobsTick applies it; ClearIntroNight resets all of this shared state and destroys
 * nightRoot.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // =========================== MODO MUNDO ===========================
    public partial class WorldMode : MonoBehaviour
    {
        // Arrasta a espada do lorde pelo chão, deixando sulcos e faíscas atrás da ponta
        void DragLordSword(Fighter lf)
        {
            if (lordSword == null || lordTip == null || lf == null) return;

            // Prefers the model root's facing, since the model may turn separately from the
            // fighter transform.
            Vector3 fwd = lf.model != null && lf.model.root != null ? lf.model.root.forward : lf.transform.forward;
            // A facing that is almost vertical has no usable flat direction, so Vector3.back is
            // used as a fixed fallback.
            Vector3 dir = Combat.Flat(fwd).sqrMagnitude > 0.01f ? Combat.Flat(fwd).normalized : Vector3.back;
            Vector3 side = Vector3.Cross(Vector3.up, dir);
            Vector3 hilt = lordSword.position;
            float len = Vector3.Distance(hilt, lordTip.position);
            // Ground height under the hilt, lifted by 0.05 so the blade aims just above the
            // surface.
            float groundY = NightO.y + NightGroundAt(hilt.x - NightO.x, hilt.z - NightO.z) + 0.05f;
            // Clamped to at least 0.1 so the square root below stays defined when the hilt sits at
            // or under ground level.
            float drop = Mathf.Max(0.1f, hilt.y - groundY);
            // Horizontal reach of a blade of length len whose tip touches the ground; for example
            // len 2.6 and drop 1.0 give sqrt(6.76 - 1) = 2.4.
            float reach = Mathf.Sqrt(Mathf.Max(0.01f, len * len - drop * drop));
            // Aims at a ground point behind the lord (97% of reach) and slightly to one side (15%
            // of reach), expressed as a vector from the hilt.
            Vector3 aim = new Vector3(hilt.x, groundY, hilt.z) - dir * reach * 0.97f + side * 0.15f * reach - hilt;
            if (aim.sqrMagnitude > 0.001f)
            {
                // Uses dir as the up hint so the blade edge stays in line with the walk, then adds
                // a roll sway of ±6 degrees.
                Quaternion want = Quaternion.LookRotation(aim.normalized, dir) * Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time * 2.4f) * 6f);
                // On the first call the sword snaps to the target so it never swings in from its
                // model pose.
                if (!lordSwordInit)
                {
                    lordSwordInit = true;
                    lordSwordRot = want;
                }
                else
                {
                    // Frame-rate independent smoothing: at 60 fps the factor is 1 - exp(-0.15) ≈
                    // 0.14 of the remaining turn per frame.
                    lordSwordRot = Quaternion.Slerp(lordSwordRot, want, 1f - Mathf.Exp(-Time.deltaTime * 9f));
                }
                lordSword.rotation = lordSwordRot;
            }

            Vector3 tip = lordTip.position;
            // Ground point under the tip; grooves and sparks start from here.
            Vector3 mark = new Vector3(tip.x, NightO.y + NightGroundAt(tip.x - NightO.x, tip.z - NightO.z), tip.z);
            // Seeds lordMark on the first call so no trail is stamped from an old or default
            // position.
            if (!lordMarkOn)
            {
                lordMarkOn = true;
                lordMark = mark;
            }
            Vector3 delta = mark - lordMark;
            delta.y = 0f;
            float dist = delta.magnitude;
            // Stamps only after the tip has moved more than 0.2 horizontally, one groove every
            // 0.2; a move of 0.7 gives stamps at 0.2, 0.4 and 0.6.
            if (dist > 0.2f)
            {
                Vector3 step = delta / dist;
                for (float s = 0.2f; s <= dist; s += 0.2f)
                {
                    Vector3 p = lordMark + step * s;
                    // Each stamp is dropped onto the terrain again, so the trail follows slopes
                    // between the two marks.
                    p.y = NightO.y + NightGroundAt(p.x - NightO.x, p.z - NightO.z);
                    // Random sideways offset of up to 0.06 keeps the line of grooves from looking
                    // ruled.
                    Vector3 jitter = Vector3.Cross(Vector3.up, step) * Random.Range(-0.06f, 0.06f);
                    GameObject groove = VoxelFactory.Cube(nightRoot, Vector3.zero, new Vector3(0.34f, 0.03f, 0.26f), NC("140a1c"), false, false, false, "v");
                    groove.transform.position = p + jitter + Vector3.up * 0.02f;
                    groove.transform.rotation = Quaternion.LookRotation(step);
                    // Thinner piece set slightly above the groove, with the same rotation, so it
                    // reads as a lining inside the groove.
                    GameObject ember = VoxelFactory.Cube(nightRoot, Vector3.zero, new Vector3(0.12f, 0.04f, 0.24f), Random.value < 0.2f ? NC("") : NC(""), true, false, false, "v");
                    ember.transform.position = p + jitter + Vector3.up * 0.035f;
                    ember.transform.rotation = groove.transform.rotation;
                    // Every piece goes into lordMarks as well as under nightRoot, so
                    // ClearIntroNight can drop the list when the root is destroyed.
                    lordMarks.Add(groove);
                    lordMarks.Add(ember);
                    // About 6% of stamps also get a three-segment crack that branches off at 50
                    // degrees to the left or right.
                    if (Random.value < 0.06f)
                    {
                        Vector3 crack = Quaternion.Euler(0f, Random.value < 0.5f ? -50f : 50f, 0f) * step;
                        for (int k = 1; k <= 3; k++)
                        {
                            GameObject seg = VoxelFactory.Cube(nightRoot, Vector3.zero, new Vector3(0.07f, 0.035f, 0.18f), NC(""), true, false, false, "v");
                            seg.transform.position = p + crack * (0.16f * k) + Vector3.up * 0.035f;
                            seg.transform.rotation = Quaternion.LookRotation(crack);
                            lordMarks.Add(seg);
                        }
                    }
                }
                // The leftover distance below 0.2 is dropped: the next trail starts from the
                // current tip mark.
                lordMark = mark;
            }

            // Spark timer: effects fire at most once every 0.06 seconds whatever the frame rate.
            lordSparkT -= Time.deltaTime;
            if (lordSparkT <= 0f)
            {
                lordSparkT = 0.06f;
                // Sparks and a rising mote are emitted inside a NetSync.Local scope, thrown
                // backward against the walking direction.
                using (NetSync.Local())
                {
                    Fx.Sparks(mark + Vector3.up * 0.1f, -dir + Vector3.up * 0.4f, CorruptVfx.Purple, 2, 6f, 0.5f, 0.3f);
                    Fx.Mote(mark + Vector3.up * 0.15f, Vector3.up * Random.Range(0.6f, 1.4f) - dir * 0.4f, CorruptVfx.Hot, CorruptVfx.Purple, Random.Range(0.06f, 0.11f), 0.8f, 0f);
                }
            }
        }

        // Veste o lorde (espada, chifres, coroa, ombreiras, peitoral e capa); devolve a ponta da espada
        static Transform NightLordGear(Fighter f, out Transform swordRoot)
        {
            // The out parameter is set before any early return, so callers get null for both
            // results when the fighter has no model.
            swordRoot = null;
            Transform tip = null;
            CharacterModel m = f != null ? f.model : null;
            if (m == null) return null;

            Color iron = VoxelFactory.Hex("120a18");
            Color plate = VoxelFactory.Hex("21142e");
            Color trim = VoxelFactory.Hex("33204a");
            Color glow = VoxelFactory.Hex("b46bff");
            Color core = VoxelFactory.Hex("ecd2ff");
            Color cape = VoxelFactory.Hex("3a1458");
            Color capeDark = VoxelFactory.Hex("240c38");

            Transform socket = m.weaponSocket;
            if (socket != null)
            {
                // Removes whatever the weapon socket already holds, walking backward over the
                // children.
                for (int i = socket.childCount - 1; i >= 0; i--)
                    Destroy(socket.GetChild(i).gameObject);

                // The sword pivot is returned through swordRoot, and its blade runs along local +z
                // from the socket.
                Transform sword = VoxelFactory.Pivot(socket, Vector3.zero, "EspadaDoLorde");
                swordRoot = sword;
                VoxelFactory.Cube(sword, new Vector3(0f, 0f, -0.02f), new Vector3(0.08f, 0.08f, 0.44f), iron, false, false, true, "v");
                VoxelFactory.Cube(sword, new Vector3(0f, 0f, -0.28f), new Vector3(0.14f, 0.14f, 0.12f), glow, true, false, false, "v");
                VoxelFactory.Cube(sword, new Vector3(0f, 0f, 0.22f), new Vector3(0.12f, 0.66f, 0.11f), plate, false, false, true, "v");
                // Mirrored guard pieces, one per sign of s, each tilted ±30 degrees.
                foreach (float s in new[] { -1f, 1f })
                {
                    VoxelFactory.Cube(sword, new Vector3(0f, s * 0.38f, 0.3f), new Vector3(0.08f, 0.12f, 0.2f), trim, false, false, true, "v").transform.localRotation = Quaternion.Euler(s * 30f, 0f, 0f);
                    VoxelFactory.Cube(sword, new Vector3(0f, s * 0.45f, 0.4f), new Vector3(0.06f, 0.06f, 0.06f), glow, true, false, false, "v");
                }
                // The blade is layered from nested boxes: an outer box, a slightly smaller one
                // inside it, two thin edge strips and a narrower core strip.
                VoxelFactory.Cube(sword, new Vector3(0f, 0f, 1.2f), new Vector3(0.07f, 0.3f, 1.8f), iron, false, false, true, "v");
                VoxelFactory.Cube(sword, new Vector3(0f, 0f, 1.2f), new Vector3(0.075f, 0.22f, 1.764f), plate, false, false, true, "v");
                foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(sword, new Vector3(0f, s * 0.155f, 1.2f), new Vector3(0.05f, 0.028f, 1.746f), glow, true, false, false, "v");
                VoxelFactory.Cube(sword, new Vector3(0f, 0f, 1.11f), new Vector3(0.08f, 0.045f, 1.44f), core, true, false, false, "v");
                for (int r = 0; r < 4; r++)
                {
                    // The point tapers over four steps: widths 0.24, 0.18, 0.12 and 0.06, with the
                    // last two in the glow colour.
                    float w = 0.3f * (1f - (r + 1) / 5f);
                    VoxelFactory.Cube(sword, new Vector3(0f, 0f, 2.16f + r * 0.12f), new Vector3(0.065f, Mathf.Max(0.03f, w), 0.13f), r >= 2 ? glow : iron, r >= 2, false, false, "v");
                }
                // Tip pivot at z 2.6, just past the last taper step (its far face ends at 2.52 +
                // 0.065 = 2.585). DragLordSword takes the blade length from the hilt-to-tip
                // distance.
                tip = VoxelFactory.Pivot(sword, new Vector3(0f, 0f, 2.6f), "PontaDoLorde");
            }

            if (m.head != null)
            {
                foreach (float s in new[] { -1f, 1f })
                {
                    // One horn per side; the offsets inside each horn add up, so the horn curves
                    // up and back.
                    Transform horn = VoxelFactory.Pivot(m.head, new Vector3(s * 0.27f, 0.5f, -0.02f), "Chifre");
                    horn.localRotation = Quaternion.Euler(-20f, 0f, s * -35f);
                    Vector3 pos = Vector3.zero;
                    for (int k = 0; k < 5; k++)
                    {
                        // Horn voxels shrink from 0.15 to 0.054, and only the fifth (k = 4) uses
                        // the glow colour.
                        float size = 0.15f - k * 0.024f;
                        pos += new Vector3(s * 0.07f, 0.11f, -0.035f * k);
                        VoxelFactory.Cube(horn, pos, new Vector3(size, 0.14f, size), k < 4 ? iron : glow, k >= 4, false, false, "v").transform.localRotation = Quaternion.Euler(-k * 9f, 0f, s * k * 8f);
                    }
                }
                for (int y = -2; y <= 2; y++)
                {
                    // Crown spikes peak at the centre: height 0.26 for y = 0 and 0.12 at the ends,
                    // each topped by a glow cube.
                    float h = 0.12f + (2 - Mathf.Abs(y)) * 0.07f;
                    VoxelFactory.Cube(m.head, new Vector3(y * 0.1f, 0.62f + h * 0.5f, 0.14f), new Vector3(0.06f, h, 0.06f), plate, false, false, false, "v");
                    VoxelFactory.Cube(m.head, new Vector3(y * 0.1f, 0.62f + h + 0.03f, 0.14f), new Vector3(0.05f, 0.05f, 0.05f), glow, true, false, false, "v");
                }
                VoxelFactory.Cube(m.head, new Vector3(0f, 0.3f, 0.292f), new Vector3(0.42f, 0.07f, 0.02f), core, true, false, false, "v");
            }

            // Pauldrons for whichever arms exist; a missing arm is skipped.
            foreach (Transform arm in new[] { m.armL, m.armR })
            {
                if (arm == null) continue;
                // -1 for the left arm mirrors every x offset and roll angle below.
                float side = arm == m.armL ? -1f : 1f;
                VoxelFactory.Cube(arm, new Vector3(side * 0.04f, 0.04f, 0f), new Vector3(0.42f, 0.2f, 0.46f), plate, false, false, true, "v");
                VoxelFactory.Cube(arm, new Vector3(side * 0.06f, 0.15f, 0f), new Vector3(0.34f, 0.08f, 0.38f), trim, false, false, true, "v");
                VoxelFactory.Cube(arm, new Vector3(side * 0.2f, -0.05f, 0f), new Vector3(0.05f, 0.1f, 0.48f), glow, true, false, false, "v");
                for (int k = -1; k <= 1; k++)
                {
                    GameObject spike = VoxelFactory.Cube(arm, new Vector3(side * 0.08f, 0.3f, k * 0.13f), new Vector3(0.07f, 0.26f, 0.07f), iron, false, false, false, "v");
                    // The glow cap takes the spike's rotation so both lean outward together.
                    spike.transform.localRotation = Quaternion.Euler(k * -14f, 0f, side * -22f);
                    VoxelFactory.Cube(arm, new Vector3(side * 0.13f, 0.45f, k * 0.16f), new Vector3(0.05f, 0.07f, 0.05f), glow, true, false, false, "v").transform.localRotation = spike.transform.localRotation;
                }
            }

            if (m.torso != null)
            {
                VoxelFactory.Cube(m.torso, new Vector3(0f, 0.38f, 0.2f), new Vector3(0.42f, 0.3f, 0.04f), trim, false, false, true, "v");
                VoxelFactory.Cube(m.torso, new Vector3(0f, 0.4f, 0.225f), new Vector3(0.12f, 0.12f, 0.03f), core, true, false, false, "v");
                VoxelFactory.Cube(m.torso, new Vector3(0f, 0.58f, -0.2f), new Vector3(0.78f, 0.1f, 0.06f), capeDark, false, false, true, "v");
                // Fixed seed, so the cape strips get the same lengths on every call.
                System.Random rng = new System.Random(77);
                for (int k = 0; k < 8; k++)
                {
                    // Eight strips from x = -0.35 to 0.35 in colours that alternate. Each is 1.05
                    // to 1.55 long and hangs from y = 0.58, and longer strips sit further back.
                    float x = -0.35f + k * 0.1f;
                    float len = 1.05f + (float)rng.NextDouble() * 0.5f;
                    Color strip = k % 2 == 0 ? cape : capeDark;
                    VoxelFactory.Cube(m.torso, new Vector3(x, 0.58f - len * 0.5f, -0.23f - len * 0.03f), new Vector3(0.1f, len, 0.035f), strip, false, false, false, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(x, 0.58f - len + 0.03f, -0.23f - len * 0.03f), new Vector3(0.1f, 0.05f, 0.04f), glow, true, false, false, "v");
                }
            }
            return tip;
        }

        /// <summary>
        /// Builds the additive material once and caches it in nightAdd. If the custom shader is
        /// missing or unsupported, it falls back to Sprites/Default.
        /// </summary>
        static Material NightAddMat()
        {
            if (nightAdd != null) return nightAdd;
            Shader sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            // Queue 3040 is above the 3020 of the alpha material, so additive particles draw after
            // the alpha-blended ones.
            nightAdd = new Material(sh) { mainTexture = CorruptVfx.SoftTex(), renderQueue = 3040 };
            return nightAdd;
        }

        /// <summary>
        /// Alpha-blended counterpart, cached in nightAlpha, that shares the same soft texture.
        /// </summary>
        static Material NightAlphaMat()
        {
            if (nightAlpha != null) return nightAlpha;
            nightAlpha = new Material(Shader.Find("Sprites/Default")) { mainTexture = CorruptVfx.SoftTex(), renderQueue = 3020 };
            return nightAlpha;
        }

        /// <summary>
        /// A particles setting below 2 cuts both emission rates and particle caps to 70%.
        /// </summary>
        static float NightPartK => GfxPrefs.Particles < 2 ? 0.7f : 1f;

        /// <summary>
        /// Shared setup for every night particle system: a box emitter placed at NP(local),
        /// simulated in world space, without shadows, and capped at max scaled by NightPartK but
        /// never below 8.
        /// </summary>
        ParticleSystem NightPS(string name, Vector3 local, Vector3 box, bool add, int max)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(nightRoot, false);
            go.transform.position = NP(local);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // A newly added ParticleSystem starts playing, and Unity rejects changes to
            // main.duration while it plays, so it is stopped and cleared first.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.duration = 5f;
            // For example the flame cap of 320 becomes 224 at the lower particles setting.
            main.maxParticles = Mathf.Max(8, Mathf.RoundToInt(max * NightPartK));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = box;
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = add ? NightAddMat() : NightAlphaMat();
            rend.shadowCastingMode = ShadowCastingMode.Off;
            rend.receiveShadows = false;
            return ps;
        }

        /// <summary>
        /// Replaces the colour-over-life gradient: colour goes from a to b while alpha fades in
        /// from 0 to 1 at peak, holds at 0.6 at 60% of life, then fades out to 0.
        /// </summary>
        static void NightFade(ParticleSystem ps, Color a, Color b, float peak = 0.15f)
        {
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, peak), new GradientAlphaKey(0.6f, 0.6f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
        }

        /// <summary>
        /// Flames are driven only by velocity over lifetime (start speed 0); they rise by 0.9 to
        /// 1.6 times height and shrink to 15% of their size. With play false they are still created
        /// and registered.
        /// </summary>
        ParticleSystem NightFlames(Vector3 local, Vector3 box, float rate, float height, bool play = true)
        {
            ParticleSystem ps = NightPS("Fogo", local, box, true, 320);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.6f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(1.3f, 2.8f);
            main.startColor = new ParticleSystem.MinMaxGradient(NC(""), NC(""));
            var em = ps.emission;
            em.rateOverTime = rate * NightPartK;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(-0.4f, 0.4f);
            vel.y = new ParticleSystem.MinMaxCurve(height * 0.9f, height * 1.6f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.4f, 0.4f);
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.15f));
            NightFade(ps, NC("ffe2a0"), NC("c8240a"), 0.08f);
            if (play) ps.Play();
            nightFires.Add(ps);
            return ps;
        }

        /// <summary>
        /// Smoke drifts up and to +x and grows from 0.6 to 2.6 times its size; dark switches to
        /// near-black.
        /// </summary>
        ParticleSystem NightSmoke(Vector3 local, float w, float rate, float alpha, bool dark = false, bool play = true)
        {
            ParticleSystem ps = NightPS("Fumaca", local, new Vector3(w, 0.3f, w), false, 120);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(4f, 7f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(1.2f, 2.4f);
            Color c = dark ? new Color(0.08f, 0.07f, 0.07f, alpha) : new Color(0.55f, 0.55f, 0.6f, alpha);
            main.startColor = c;
            var em = ps.emission;
            em.rateOverTime = rate * NightPartK;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(0.3f, 1.1f);
            vel.y = new ParticleSystem.MinMaxCurve(1.2f, 2.2f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.3f, 0.4f);
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 2.6f));
            var col = ps.colorOverLifetime;
            col.enabled = true;
            // The gradient colour is white, so only the start colour sets the tint, and this
            // gradient only shapes the alpha: in by 20% of life, out by the end.
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(g);
            if (play) ps.Play();
            nightFires.Add(ps);
            return ps;
        }

        /// <summary>
        /// With ash true, particles use the alpha material and fall slowly over 6 to 9 seconds.
        /// Otherwise embers use the additive material and rise for 2.5 to 5 seconds.
        /// </summary>
        ParticleSystem NightEmbers(Vector3 local, Vector3 box, float rate, bool ash)
        {
            ParticleSystem ps = NightPS(ash ? "Cinzas" : "Brasas", local, box, !ash, 400);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(ash ? 6f : 2.5f, ash ? 9f : 5f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(ash ? 0.06f : 0.07f, ash ? 0.16f : 0.2f);
            main.startColor = ash
                ? new ParticleSystem.MinMaxGradient(new Color(0.55f, 0.53f, 0.52f, 0.9f), new Color(0.3f, 0.28f, 0.28f, 0.9f))
                : new ParticleSystem.MinMaxGradient(NC(""), NC("ff5a14"));
            var em = ps.emission;
            em.rateOverTime = rate * NightPartK;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(ash ? 0.1f : -0.6f, ash ? 0.6f : 1.2f);
            vel.y = ash ? new ParticleSystem.MinMaxCurve(-0.9f, -0.4f) : new ParticleSystem.MinMaxCurve(1.2f, 3.4f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.5f, 0.5f);
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = ash ? 0.35f : 0.8f;
            noise.frequency = 0.5f;
            // Embers also take their start colour from NC, while ash stays in grey shades.
            NightFade(ps, Color.white, ash ? Color.white : NC(""), 0.1f);
            ps.Play();
            nightFires.Add(ps);
            return ps;
        }

        // Monstro-marionete da cutscene: clonado do def, começa inativo até NightMobRise
        NightPuppet NightMob(string defName, Vector3 at, float yawDeg, float scale, System.Action<MonsterDef> tweak = null)
        {
            // Linear search by name; the first match in MonsterDefs.All wins, and an unknown name
            // returns null with nothing spawned.
            MonsterDef def = null;
            foreach (MonsterDef d in MonsterDefs.All)
            {
                if (d != null && d.name == defName)
                {
                    def = d;
                    break;
                }
            }
            if (def == null) return null;

            // Scale and tweak are applied to the CloneDef result, not to the entry found in the
            // list.
            def = def.CloneDef();
            def.scale *= scale;
            tweak?.Invoke(def);

            GameObject go = new GameObject("Fraturado_" + defName);
            go.transform.SetParent(nightRoot, true);
            go.transform.position = NP(at);
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(def, 12, null);
            f.SetupPuppet();
            // Seeds netPos, netYaw and hasNet so the puppet has a pose from the start.
            f.netPos = go.transform.position;
            f.netYaw = yawDeg;
            f.hasNet = true;
            // Hidden until NightMobRise, and NightMobsTick skips it while it stays inactive.
            go.SetActive(false);

            // from and to are equal, and t0 and t1 are both 0, so until a walk is scheduled the
            // tick keeps the puppet where it was spawned.
            NightPuppet p = new NightPuppet { f = f, from = at, to = at, t0 = 0f, t1 = 0f };
            nightMobs.Add(p);
            return p;
        }

        void NightMobRise(NightPuppet p)
        {
            if (p == null || p.f == null) return;
            p.f.gameObject.SetActive(true);
            // Corruption is applied on activation, with a purple crack effect on the ground at the
            // spawn point.
            CorruptBody.Apply(p.f, 1.2f);
            CorruptVfx.Crack(NP(p.from), 1.6f, CorruptVfx.Purple, 6f);
        }

        void NightMobWalk(NightPuppet p, Vector3 to, float t0, float dur)
        {
            if (p == null) return;
            // The walk starts from where the puppet is now (its world position minus NightO), not
            // from where an earlier walk was meant to end.
            p.from = p.f != null ? p.f.transform.position - NightO : p.from;
            p.to = to;
            p.t0 = t0;
            // The duration is clamped to at least 0.1, which also avoids a zero divisor in
            // NightMobsTick.
            p.t1 = t0 + Mathf.Max(0.1f, dur);
        }

        void NightMobsTick(float t)
        {
            foreach (NightPuppet p in nightMobs)
            {
                if (p.f == null || p.gone || !p.f.gameObject.activeSelf) continue;
                // Progress over the walk window: t0 2, t1 4 and t 3 give k = 0.5. When no window
                // exists (t1 <= t0), k is 1 and the puppet sits at to.
                float k = p.t1 > p.t0 ? Mathf.Clamp01((t - p.t0) / (p.t1 - p.t0)) : 1f;
                Vector3 a = NP(p.from);
                Vector3 b = NP(p.to);
                Vector3 pos = Vector3.Lerp(a, b, k);
                bool moving = k > 0f && k < 1f && (b - a).sqrMagnitude > 0.01f;
                Vector3 flat = Combat.Flat(b - a);
                p.f.netPos = pos;
                // Velocity is the whole flat offset divided by the duration: 6 units over 2 s
                // gives 3 per second. It is zero before the start, after the end and for a tiny
                // move.
                p.f.netVel = moving ? flat / Mathf.Max(0.1f, p.t1 - p.t0) : Vector3.zero;
                // Yaw follows the path, with 0 degrees along +z; a path along +x gives 90. It is
                // kept even after arrival.
                if (flat.sqrMagnitude > 0.01f)
                    p.f.netYaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
            }
        }

        void ClearIntroNight()
        {
            // The sky and zone are reset only if the intro night was active, so extra calls leave
            // them alone.
            if (introNightOn)
            {
                introNightOn = false;
                Background bg = Background.I;
                if (bg != null) bg.homeSky = -1;
                curZone = (Zone)255;
            }
            // CorruptVfx.Root is handed back only if it still points at nightRoot, so a root set
            // elsewhere is not overwritten. This must happen before nightRoot is destroyed.
            if (nightRoot != null && CorruptVfx.Root == nightRoot)
                CorruptVfx.Root = prevVfxRoot;
            // Only the lists are emptied here; the objects they refer to under nightRoot go away
            // with it below.
            nightMobs.Clear();
            nightFires.Clear();
            lordMarks.Clear();
            lordMarkOn = false;
            // Clearing these flags makes the next DragLordSword snap the sword and seed the trail
            // again instead of smoothing from stale values.
            lordSwordInit = false;
            lordTip = null;
            lordSword = null;
            ntLights.Clear();
            nightHouses.Clear();
            if (nightRoot != null)
            {
                Destroy(nightRoot.gameObject);
                nightRoot = null;
            }
        }

        /// <summary>
        /// Builds a 256x128 white texture once, with alpha only, tiling horizontally: one wave
        /// crest whose height swings ±0.06 around v = 0.6.
        /// </summary>
        static Texture2D WaveTex()
        {
            if (waveTex != null) return waveTex;
            Texture2D tex = new Texture2D(256, 128, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            tex.hideFlags = HideFlags.HideAndDontSave;
            waveTex = tex;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float u = x / 256f;
                    float v = y / 128f;
                    float crest = 0.6f + 0.06f * Mathf.Sin(u * Mathf.PI * 2f);
                    float a;
                    // Above the crest, alpha drops to 0 within 0.025. Below it, alpha rises from
                    // 0.12 at the bottom to 0.5 at the crest.
                    if (v > crest)
                        a = Mathf.Clamp01(1f - (v - crest) / 0.025f) * 0.75f;
                    else
                        a = 0.12f + 0.38f * Mathf.Pow(v / crest, 2.5f);
                    // A foam band centred 0.015 below the crest, 0.022 wide on each side; at its
                    // centre it lifts alpha to 0.9.
                    float foam = Mathf.Clamp01(1f - Mathf.Abs(v - crest + 0.015f) / 0.022f);
                    a = Mathf.Max(a, foam * foam * 0.9f);
                    waveTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(a)));
                }
            }
            waveTex.Apply();
            return waveTex;
        }

        /// <summary>
        /// Maps a stat index to an item field: 0 to 6 go to atk, hp, def, crit, aspd, speed and
        /// cdr. Any other index, negative ones included, returns skill, and a null item gives 0.
        /// </summary>
        static float CardStat(Item it, int i)
        {
            if (it == null) return 0f;
            switch (i)
            {
                case 0: return it.atk;
                case 1: return it.hp;
                case 2: return it.def;
                case 3: return it.crit;
                case 4: return it.aspd;
                case 5: return it.speed;
                case 6: return it.cdr;
                default: return it.skill;
            }
        }
    }
}
