/*
 * A mid-range weapon built on bright camera flashes. The basic attack fires one flash arc on steps
 * 0 and 1 and three wider, longer flashes on step 2. Skill1 and the ultimate only play a short
 * pose, then hand their lasting work to RunSide coroutines (RingLight and Viral), which keep
 * running after the skill itself returns. Both side coroutines stop early once `owner` becomes
 * null. Skill2 is an instant knockback wave that also grants brief invulnerability. The ultimate
 * ends with an arena-wide blast and a call to spawn fans.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// PAU DE SELFIE — o flash da selfie atordoa quem estiver na frente.
    /// Fala: selfie, live, like, inscreve, sininho, bom dia galera.
    /// </summary>
    public class BagSelfie : BagWeapon
    {
        public override string Name => "Pau de Selfie";
        public override string Description => "O flash da selfie atordoa quem estiver na frente. Cada abate traz mais seguidores.";
        public override Color FxColor => new Color(0.42f, 1f, 0.84f);
        /// <summary>
        /// Shared white-yellow flash color, used by the basic flashes and mixed into the ring-light
        /// cubes.
        /// </summary>
        static readonly Color Flash = new Color(1f, 1f, 0.92f);

        public override string[] AbilityNames => new[] { "Flash", "Live Surpresa", "Bloquear Hater", "Live Viral" };
        protected override string[] SkillDescs => new[]
        {
            "Abre uma live: um anel de luz no chão que pulsa dano e corações por 5 s.",
            "Bloqueia os haters: uma onda que joga todo mundo para longe e te deixa intocável por um instante.",
            "SUPREMA: a live viraliza. Chovem corações, estrelas e emojis em cima dos monstros e, no fim, todos na tela levam dano.",
        };
        public override float[] CooldownMax => new[] { 9f, 7f };

        public override float MoveSpeed => 6.8f;
        public override float MaxHp => 210f;
        public override float PreferredRange => 5f;
        protected override string[] Quotes => new[] { "Deixa o like!", "Ativa o sininho!", "Isso vai bombar!", "Bom dia, meus slimeiros!" };

        // ----- MODELO ---------------------------------------------------------

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Mark(socket);
            // Builds a long thin stick and a short grip along the socket's z axis, then a phone
            // head on a pivot at the far end.
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0.36f), new Vector3(0.05f, 0.05f, 0.8f),
                VoxelFactory.Hex("1e1e24"), false, false, false, "v");
            VoxelFactory.Cube(socket, new Vector3(0f, 0f, 0f), new Vector3(0.08f, 0.08f, 0.14f),
                VoxelFactory.Hex("3a3a44"), false, false, false, "v");
            var head = VoxelFactory.Pivot(socket, new Vector3(0f, 0.06f, 0.8f), "Orb");
            VoxelFactory.Cube(head, Vector3.zero, new Vector3(0.2f, 0.34f, 0.03f),
                VoxelFactory.Hex("202028"), false, false, false, "v");
            VoxelFactory.Cube(head, new Vector3(0f, 0f, -0.018f), new Vector3(0.17f, 0.3f, 0.01f),
                VoxelFactory.Hex("6affd8"), true, false, false, "v");
            VoxelFactory.Cube(head, new Vector3(0.05f, 0.12f, 0.018f), new Vector3(0.04f, 0.04f, 0.01f),
                Color.white, true, false, false, "v");
            VoxelFactory.Cube(head, new Vector3(-0.04f, 0.06f, -0.025f), new Vector3(0.05f, 0.05f, 0.01f),
                VoxelFactory.Hex("ff4a8a"), true, false, false, "v");
        }

        // ----- BÁSICO: flashes na cara do monstro -----------------------------

        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = AimAt(9f, 35f);
            owner.actionMove = 0.5f;
            owner.Pose(new Vector3(-150f, 0f, 0f), new Vector3(-20f, 0f, -20f),
                       new Vector3(-5f, 0f, 0f), 45f);
            // The step-2 flash gets a longer wind-up, 0.12 s instead of 0.07 s.
            yield return W(step == 2 ? 0.12f : 0.07f);
            owner.Pose(new Vector3(-110f, 0f, 0f), new Vector3(-20f, 0f, -20f),
                       new Vector3(5f, 0f, 0f), 80f);
            // Step 2 fires three flashes, each with a 7.2 range, a 38-degree arc and damage 6.
            // Other steps fire one flash with range 6, a 30-degree arc and damage 7.5.
            int flashes = step == 2 ? 3 : 1;
            for (int i = 0; i < flashes; i++)
            {
                float range = step == 2 ? 7.2f : 6f;
                Combat.Arc(owner, Pos, dir, range, step == 2 ? 38f : 30f,
                    HB(step == 2 ? 6f : 7.5f, step == 2 ? 0.45f : 0.28f, 0f, false), 3f, null, 0.5f);
                Vector3 eye = HandR + dir * 0.9f + Vector3.up * 0.4f;
                Fx.Sparks(eye, dir, Flash, 8, 18f, 0.5f, 0.15f);
                Fx.Burst(eye, Flash, 6, 4f, 0.16f, 0.2f, 0f, 0.6f);
                Fx.GlowAt(eye, Flash, 8f, 2.5f, 0.15f);
                Sfx.Play(Snd.Click, 0.7f, 1.6f + i * 0.1f, 0.06f);
                // Waits only between flashes, not after the last, so the final recovery comes from
                // the wait at the end.
                if (i < flashes - 1) yield return W(0.08f);
            }
            if (step == 2) Boom(Pos + dir * 3f + Vector3.up * 1.6f, "FLASH!", 0.9f);
            yield return W(step == 2 ? 0.22f : 0.16f);
        }

        // ----- HABILIDADE 1: LIVE SURPRESA ------------------------------------
        // Abre uma live: o chão da um ANEL DE LUZ pulsante que dá dano e coração.

        protected override IEnumerator Skill1()
        {
            owner.actionMove = 0.3f;
            // Centers the ring on the nearest enemy within 9 units. With none, it uses a point 3
            // units along Aim, snapped to the ground.
            Fighter target = Combat.NearestEnemy(owner, 9f);
            Vector3 at = Ground(target != null ? target.transform.position : Pos + Aim * 3f);
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-40f, 0f, -20f),
                       new Vector3(-10f, 0f, 0f), 35f);
            Say("AO VIVO!", 1.5f);
            Sfx.Play(Snd.Tada, 0.7f, 1.2f, 0.06f);
            // Runs RingLight as a separate coroutine, so the skill ends after 0.25 s while the
            // ring keeps working for its own 5 s.
            RunSide(RingLight(at));
            yield return W(0.25f);
        }

        IEnumerator RingLight(Vector3 at)
        {
            Transform ring = null;
            if (!Application.isBatchMode)
            {
                ring = new GameObject("RingLight").transform;
                ring.position = at + Vector3.up * 0.1f;
                // Places 16 cubes on a circle of radius 3.6, each rotated by its own angle. The
                // color factor (i % 2) * 0.5 gives pure Flash on even cubes and a half blend
                // toward FxColor on odd ones.
                for (int i = 0; i < 16; i++)
                {
                    float a = i / 16f * Mathf.PI * 2f;
                    VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a) * 3.6f, 0.05f, Mathf.Sin(a) * 3.6f),
                        new Vector3(0.5f, 0.12f, 0.22f), Color.Lerp(Flash, FxColor, (i % 2) * 0.5f),
                        true, false, false, "v").transform.localRotation =
                        Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                }
            }
            float t = 0f, pulse = 0f;
            // Ends after 5 s of frame time, or as soon as the owner is gone.
            while (t < 5f && owner != null)
            {
                t += Time.deltaTime;
                pulse -= Time.deltaTime;
                if (ring != null) ring.Rotate(0f, 60f * Time.deltaTime, 0f);
                // `pulse` starts at 0, so the first pulse fires on the first frame. It then
                // repeats every 0.5 s, giving about ten pulses over 5 s.
                if (pulse <= 0f)
                {
                    pulse = 0.5f;
                    // The damage radius of 3.8 slightly exceeds the visual ring's 3.6 radius.
                    Combat.Radial(owner, at, 3.8f, HB(6.5f, 0.18f, 0f, false), 2f, null);
                    Fx.Ring(at, 0.5f, FxColor, 22, 7f, 0.2f, 0.2f, 0.35f);
                    Vector3 heartSpot = at + new Vector3(Random.Range(-2f, 2f), 0.5f, Random.Range(-2f, 2f));
                    // The heart is marked visual-only and passes the default HB, so it adds
                    // visuals on top of the Radial damage.
                    var heart = BagProj.Fire(owner, BagKind.Heart, heartSpot, Vector3.up * 3f,
                        default, 0.7f, 0.9f);
                    heart.visualOnly = true;
                    heart.col = new Color(1f, 0.4f, 0.7f);
                }
                yield return null;
            }
            if (ring != null) Destroy(ring.gameObject);
        }

        // ----- HABILIDADE 2: BLOQUEAR HATER -----------------------------------
        // Um clique solta uma onda que joga os monstros pra longe e te deixa protegido.

        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-100f, 0f, 0f), new Vector3(-100f, 0f, 0f),
                       new Vector3(10f, 0f, 0f), 50f);
            yield return W(0.1f);
            // Taking the maximum never shortens invulnerability that is already longer than 0.7 s.
            owner.invuln = Mathf.Max(owner.invuln, 0.7f);           // intocável por um instante
            // Centered on the owner with radius 5.5, the same radius as the shockwave drawn below.
            Combat.Radial(owner, Pos, 5.5f, HB(8f, 0.4f, 3f, false), 20f, null);
            Fx.Ring(Pos + Vector3.up * 0.8f, 0.6f, new Color(1f, 0.3f, 0.35f), 32, 12f, 0f, 0.3f, 0.45f);
            Fx.Shockwave(Pos, 5.5f, new Color(1f, 0.4f, 0.45f), 1f);
            Sfx.Play(Snd.Counter, 0.7f, 1.3f, 0.06f);
            Boom(Pos + Vector3.up * 2.4f, "BLOQUEADO!", 1.1f);
            Squash(0.2f, 0.25f);
            yield return W(0.25f);
        }

        // ----- ULTIMATE: LIVE VIRAL -------------------------------------------
        // A live bomba: chovem corações, estrelas e emojis na arena; no fim, BUM.

        protected override IEnumerator Ultimate()
        {
            owner.actionMove = 0.4f;
            PoseCheer(30f);
            Say("VIRALIZOOOU!!", 2.2f);
            Sfx.Play(Snd.Cheer, 0.8f, 1.2f, 0.06f);
            // Viral runs on its own, so the ultimate returns after 0.4 s while the drops continue
            // for a few seconds.
            RunSide(Viral());
            yield return W(0.4f);
        }

        IEnumerator Viral()
        {
            BagKind[] kinds = { BagKind.Heart, BagKind.Star, BagKind.Emoji, BagKind.Heart };
            // Up to 30 drops, 0.08 s apart, take about 2.4 s; the loop stops early if the owner
            // disappears.
            for (int i = 0; i < 30 && owner != null; i++)
            {
                // cada cai preferindo um monstro; se não tiver, num ponto aleatório
                Fighter near = NearestTo(Pos + Random.insideUnitSphere * 9f, 14f);
                // Without a nearby enemy, the drop lands at a random ground point inside a square
                // reaching 9 units each way.
                Vector3 at = near != null ? near.transform.position
                    : Ground(Pos + new Vector3(Random.Range(-9f, 9f), 0f, Random.Range(-9f, 9f)));
                // Each drop starts 12 units above its target, with up to 2 units of sideways
                // jitter, and falls at an initial speed of 5.
                var p = BagProj.Fire(owner, kinds[Random.Range(0, kinds.Length)],
                    at + new Vector3(Random.Range(-2f, 2f), 12f, Random.Range(-2f, 2f)),
                    Vector3.down * 5f, HB(12f, 0.25f, 0f, false), 3f, 1.5f);
                p.gravity = 30f;
                p.explodeR = 1.9f;
                // The explosion damage is multiplied by BonusMult when the drop is fired, so a
                // bonus that changes later does not affect drops already sent.
                p.explodeDmg = 12f * BonusMult;
                p.kb = 5f;
                p.Send();
                yield return new WaitForSeconds(0.08f);
            }
            // Waits after the last drop, then checks the owner again, since time has passed since
            // the loop's last check.
            yield return new WaitForSeconds(0.3f);
            if (owner == null) yield break;
            // The closing blast reaches 14 units around the owner, wider than the 9-unit area the
            // drops were aimed at.
            Combat.Radial(owner, Pos, 14f, HB(18f, 0.4f, 0f, false), 6f, null);
            Fx.Shockwave(Pos, 14f, FxColor, 1.5f);
            Fx.Flash(new Color(1f, 0.6f, 0.85f), 0.2f);
            Sfx.Play(Snd.UltBoom, 0.8f, 1.3f, 0.06f);
            if (Mine) BagFx.Boom(Pos + Vector3.up * 3f, "1 MILHÃO DE LIKES!", new Color(1f, 0.45f, 0.7f), 1.4f);
            // The null-conditional call skips spawning fans when no SurvivorsMode instance exists.
            SurvivorsMode.I?.BagSpawnFans(3);
        }
    }
}
