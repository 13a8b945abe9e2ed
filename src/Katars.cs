/*
 * Builds a dual-blade weapon on the shared Weapon base. It has a voxel model built from cubes for
 * each hand, a two-hit basic combo, two skills, an ultimate, three kit skills picked by name, and
 * a multi-phase supreme. Each attack is a coroutine that poses the owner and moves it with Dash or
 * Teleport. It sends hits through Combat's Arc, Radial and Line calls, fires effects and sounds,
 * and waits between beats. Waves, the poison cloud and the bleed run as separate coroutines
 * started on the owner. Skill2 and OnTick share returnPoint and returnWindow to give the dash a
 * timed second cast that teleports back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Assassino leve: rajadas de cortes, investida sombria e ultimate de cortes em ciclo.
    public class Katars : Weapon
    {
        public override string Name => "Katares";
        public override string Description => "Assassino veloz com duas lâminas. Cortes rápidos em volta, investida sombria que pode voltar e uma ultimate de cortes em ciclo.";
        /// <summary>
        /// Besides the effects, FxColor is mixed into coreC and the gem colors in Katar, so
        /// changing it also retints the model's inlays.
        /// </summary>
        public override Color FxColor => new Color(0.85f, 0.3f, 0.55f);
        public override string[] AbilityNames => new[] { "Golpes Gêmeos", "Tempestade de Lâminas", "Passo Sombrio", "Lua Sangrenta" };
        /// <summary>
        /// Only index 1 is read in this file: OnTick and Skill2 restart cooldown[1] from the
        /// 7-second entry, scaled by the owner's cooldownMult.
        /// </summary>
        public override float[] CooldownMax => new float[] { 5.5f, 7f };
        public override float MoveSpeed => 7.6f;
        public override float MaxHp => 195f;
        public override float PreferredRange => 1.9f;

        /// <summary>
        /// Fallback tint for the poison cloud when the kit skill gives no color, and the green
        /// drops in each bleed tick.
        /// </summary>
        static readonly Color Toxic = new Color(0.55f, 0.95f, 0.3f);
        /// <summary>
        /// Where the first Skill2 cast started; a second cast inside the window teleports the owner
        /// back here.
        /// </summary>
        Vector3 returnPoint;
        /// <summary>
        /// Seconds left to make the return cast. The first Skill2 cast sets it to 2.5, OnTick
        /// counts it down, and the return cast zeroes it.
        /// </summary>
        float returnWindow;
        /// <summary>
        /// Reach of the supreme: radius of the spin hits and mote scatter, half-length of each
        /// floor stroke, and the base for the pulse radii.
        /// </summary>
        const float ReapR = 7f;

        // ---------------- Model ----------------
        // Katar: barras laterais do cabo, punhos na palma, quilhão e lâmina recurvada
        // em seis segmentos descendo em -Y a partir do socket.
        // "golden": lâmina e latão em ouro.
        public override void BuildModel(Transform socket, bool golden)
        {
            // Katar reads the golden field rather than a parameter, so it must be set before
            // building. BuildOffhand does not set it, so the left blade uses whatever this call
            // stored.
            this.golden = golden;
            Katar(socket);
        }

        // Segunda mão idêntica.
        public override void BuildOffhand(Transform socketL, bool golden)
        {
            // Nothing is built without a left socket, and the golden argument is ignored here in
            // favour of the stored field.
            if (socketL != null) Katar(socketL);
        }

        // Um katar: cabo, quilhão e lâmina recurvada.
        void Katar(Transform s)
        {
            // The tier gates every optional piece below at thresholds 1 to 4; tier 0 gives the
            // plainest blade.
            int tier = ModelGrade;
            Color iron = golden ? Gold : VoxelFactory.Hex("c4c9d4");
            Color edge = golden ? VoxelFactory.Hex("fff4c0") : VoxelFactory.Hex("eef2f8");
            Color sharp = Color.Lerp(edge, Color.white, 0.55f);
            Color grip = VoxelFactory.Hex("3a2a3a");
            Color grip2 = VoxelFactory.Hex("5a4a5c");
            Color leather = VoxelFactory.Hex("5a3a2a");
            // Brass steps through four shades by tier, with golden overriding all of them; tier 0
            // without gold gets a plain grey.
            Color brass = golden ? VoxelFactory.Hex("fff1a8")
                : tier >= 3 ? VoxelFactory.Hex("f0cc6a")
                : tier >= 2 ? VoxelFactory.Hex("d9b75a")
                : tier >= 1 ? VoxelFactory.Hex("a8864a") : VoxelFactory.Hex("6a6670");
            // brassDark and coreC are derived, so darker trim and glowing inlays follow whatever
            // brass and FxColor are.
            Color brassDark = Color.Lerp(brass, Color.black, 0.3f);
            Color coreC = Color.Lerp(FxColor, iron, 0.3f);

            // barras laterais do cabo, com guardas e remates em latão
            foreach (float dir in new float[] { -1f, 1f })
            {
                // Each pass builds one side bar. dir is -1 then +1, so every X offset in this loop
                // is mirrored about the palm.
                VoxelFactory.Cube(s, new Vector3(dir * 0.168f, 0f, 0f),
                    new Vector3(0.04f, 0.42f, 0.072f), grip, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(dir * 0.19f, 0.005f, 0f),
                    new Vector3(0.012f, 0.34f, 0.058f), tier >= 1 ? grip2 : grip, false, false, true, "v");
                // Tier 0 gets two guard bands at y 0.1 and -0.1. Higher tiers get three, at 0.12 -
                // g*0.12, which gives 0.12, 0 and -0.12.
                int nGuards = tier == 0 ? 2 : 3;
                for (int g = 0; g < nGuards; g++)
                    VoxelFactory.Cube(s, new Vector3(dir * 0.174f, nGuards == 2 ? (g == 0 ? 0.1f : -0.1f) : 0.12f - g * 0.12f, 0f),
                        new Vector3(0.05f, 0.022f, 0.08f), brass, false, false, true, "v");
                // Diamond cap at the top of each bar: a cube turned 45 degrees about Z.
                VoxelFactory.Cube(s, new Vector3(dir * 0.168f, 0.225f, 0f),
                    new Vector3(0.05f, 0.05f, 0.08f), brass, false, false, true, "v").transform.localRotation =
                    Quaternion.Euler(0f, 0f, 45f);
                // The tilt uses -dir so the two top pieces lean away from each other
                // symmetrically.
                if (tier >= 2)  // remate inclinado no topo
                    VoxelFactory.Cube(s, new Vector3(dir * 0.186f, 0.28f, 0f),
                        new Vector3(0.028f, 0.08f, 0.04f), brassDark, false, false, true, "v").transform.localRotation =
                        Quaternion.Euler(0f, 0f, -dir * 18f);
                if (tier >= 4)  // remates extras no topo
                    foreach (float sgn in new float[] { -1f, 1f })
                        VoxelFactory.Cube(s, new Vector3(dir * 0.168f, 0.25f, sgn * 0.03f),
                            new Vector3(0.022f, 0.05f, 0.022f), brass, false, false, true, "v").transform.localRotation =
                            Quaternion.Euler(sgn * 20f, 0f, 0f);
                // Lower end piece at y -0.215, rotated by dir*32 so each side is angled in
                // opposite directions above the quillon.
                VoxelFactory.Cube(s, new Vector3(dir * 0.198f, -0.215f, 0f),
                    new Vector3(0.06f, 0.045f, 0.08f), brass, false, false, true, "v").transform.localRotation =
                    Quaternion.Euler(0f, 0f, dir * 32f);
            }
            // punhos na palma
            foreach (float cy in new float[] { 0.03f, -0.06f })
            {
                // Two cross grips span the gap between the bars, each with a narrow brass band in
                // the middle.
                VoxelFactory.Cube(s, new Vector3(0f, cy, 0f), new Vector3(0.3f, 0.045f, 0.05f), leather, false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0f, cy, 0f), new Vector3(0.07f, 0.05f, 0.055f), brass, false, false, true, "v");
            }
            // quilhão
            VoxelFactory.Cube(s, new Vector3(0f, -0.2f, 0f),
                new Vector3(0.39f, 0.055f, 0.088f), brass, false, false, true, "v");
            // A darker, narrower plate sits just under the quillon, close to where the blade
            // segments begin at -0.255.
            VoxelFactory.Cube(s, new Vector3(0f, -0.238f, 0f),
                new Vector3(0.27f, 0.035f, 0.07f), brassDark, false, false, true, "v");
            // Gems on both faces of the quillon center. From tier 3 they use coreC and set the
            // first flag, as the pieces the file calls emissive do.
            if (tier >= 1)
                foreach (float sgn in new float[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(0f, -0.2f, sgn * 0.046f),
                        new Vector3(0.042f, 0.042f, 0.008f), tier >= 3 ? coreC : Color.Lerp(FxColor, brassDark, 0.5f),
                        tier >= 3, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f);

            // ---- lâmina principal: seis segmentos recurvados abaixo do quilhão ----
            float spine = 0.65f / 6f;
            // The blade is six stacked pieces filling 0.65 downward from -0.255; spine, computed
            // above, is each slot's height.
            for (int i = 0; i < 6; i++)
            {
                // t is the segment's midpoint as a fraction of blade length: 1/12, 3/12, up to
                // 11/12.
                float t = (i + 0.5f) / 6f;
                // Width narrows linearly from 0.19 to 0.16 over the first 45 percent, then drops
                // on a power curve toward 18 percent of 0.16 at the end. For example, i=0 with t
                // about 0.083 gives w about 0.184, and i=5 with t about 0.917 gives w about 0.054.
                float w = t < 0.45f
                    ? Mathf.Lerp(0.19f, 0.16f, t / 0.45f)
                    : 0.16f * (1f - Mathf.Pow((t - 0.45f) / 0.55f, 1.3f) * 0.82f);
                // Segment centers run from about -0.309 for i=0 to about -0.851 for i=5.
                float yy = -0.255f - 0.65f * t;
                // Each piece is 6 percent taller than its slot, so neighbours overlap with no
                // visible gaps. The last one ends near -0.908, just above the tip cube at -0.917.
                float len = spine * 1.06f;
                // Color shifts from iron toward edge down the blade. Tier 0 only goes half as far,
                // so its lower segments stay closer to iron.
                Color il = Color.Lerp(iron, edge, t * (tier == 0 ? 0.5f : 0.85f));
                Color ild = Color.Lerp(il, Color.black, 0.32f);
                // corpo largo e miolo mais grosso
                VoxelFactory.Cube(s, new Vector3(0f, yy, 0f),
                    new Vector3(w, len, 0.024f), Color.Lerp(il, sharp, 0.3f), false, false, true, "v");
                VoxelFactory.Cube(s, new Vector3(0f, yy, 0f),
                    new Vector3(w * 0.56f, len, 0.04f), il, false, false, true, "v");
                // quebra de luz central
                VoxelFactory.Cube(s, new Vector3(0f, yy, 0f),
                    new Vector3(0.02f, len, 0.052f), Color.Lerp(il, Color.white, 0.18f), false, false, true, "v");
                // os dois fios, mais finos e luminosos que o corpo
                foreach (float fx in new float[] { -1f, 1f })
                {
                    // Edge strips sit just outside half the segment width, so they follow the
                    // taper computed above.
                    VoxelFactory.Cube(s, new Vector3(fx * (w * 0.5f + 0.004f), yy, 0f),
                        new Vector3(0.014f, len, 0.012f), sharp, false, false, true, "v");
                    // fullers: dois cortes fundos simétricos que emolduram a quebra de luz
                    if (tier >= 1 && i < 5)
                        VoxelFactory.Cube(s, new Vector3(fx * w * 0.15f, yy, 0f),
                            new Vector3(0.012f, spine * 0.95f, 0.044f), ild, false, false, true, "v");
                    // riscos emissivos dentro dos fullers
                    if (tier >= 3 && i < 4 && (i & 1) == 0)
                        VoxelFactory.Cube(s, new Vector3(fx * w * 0.15f, yy, 0f),
                            new Vector3(0.004f, spine * 0.7f, 0.047f), coreC, true, false, true, "v");
                    // Brass inlays sit at 0.38 of the width, on the first four segments only.
                    if (tier >= 4 && i < 4)  // filetes de latão em cada lateral
                        VoxelFactory.Cube(s, new Vector3(fx * w * 0.38f, yy, 0f),
                            new Vector3(0.006f, spine * 0.9f, 0.027f), brass, false, false, true, "v");
                }
                // nervura central emissiva em segmentos alternados
                if (tier >= 2 && (i & 1) == 0 && i < 5)
                    VoxelFactory.Cube(s, new Vector3(0f, yy, 0f),
                        new Vector3(0.006f, spine * 0.8f, 0.055f), coreC, true, false, true, "v");
            }
            // pequenos espinhos na base da lâmina
            if (tier >= 2)
                for (int i = 0; i < 3; i++)
                    VoxelFactory.Cube(s, new Vector3((i - 1) * 0.045f, -0.29f, 0f),
                        new Vector3(0.026f, 0.026f, 0.043f), brass, false, false, true, "v").transform.localRotation =
                        Quaternion.Euler(0f, 0f, 45f);
            // pontas laterais na base da lâmina
            if (tier >= 3)
                foreach (float sgn in new float[] { -1f, 1f })
                    VoxelFactory.Cube(s, new Vector3(sgn * 0.105f, -0.3f, 0f),
                        new Vector3(0.022f, 0.06f, 0.014f), sharp, false, false, true, "v").transform.localRotation =
                        Quaternion.Euler(0f, 0f, sgn * 28f);

            // ---- ponta ----
            VoxelFactory.Cube(s, new Vector3(0f, -0.917f, 0f),
                new Vector3(0.04f, 0.04f, 0.03f), sharp, false, false, true, "v").transform.localRotation =
                Quaternion.Euler(0f, 0f, 45f);
        }

        /// <summary>
        /// OnTick only counts down the return window. If it lapses without a second cast, this
        /// replaces Skill2's short 0.25 wait with the full CooldownMax[1] times cooldownMult, using
        /// 1 when there is no owner.
        /// </summary>
        protected override void OnTick(float dt)
        {
            if (returnWindow > 0f)
            {
                returnWindow -= dt;
                if (returnWindow <= 0f) cooldown[1] = CooldownMax[1] * (owner != null ? owner.cooldownMult : 1f);
            }
        }

        /// <summary>
        /// Each basic step is two hits: a lunge with a light arc, then 0.07 s later a second arc
        /// from the other blade. Step 2 is the finisher. Its second hit passes 9, 0.35, 2.5 and
        /// true to H and 10 instead of 2.5, and its closing wait is 0.22 s instead of 0.1 s.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            // Aim is locked once, so both hits go the same way even if the aim changes during the
            // wait.
            var dir = LockAim();
            owner.actionMove = 0.45f;
            bool fin = step == 2;
            owner.Pose(new Vector3(-95f, -30f, 0f), new Vector3(-30f, 30f, 0f), new Vector3(5f, 30f, 0f), 80f);
            owner.Dash(dir * 6f, 0.06f);
            Combat.Arc(owner, Pos, dir, 2.2f, 60f, H(4f, 0.12f), 2.5f, null);
            Fx.SlashArc(Pos, dir, 1.65f, 90f, FxColor, 1.15f, false, 0.1f, 0.4f);
            Sfx.Play(Snd.Slash, 0.6f, 1.4f);
            yield return W(0.07f);
            owner.Pose(new Vector3(-30f, -30f, 0f), new Vector3(-95f, 30f, 0f), new Vector3(5f, -30f, 0f), 80f);
            Combat.Arc(owner, Pos, dir, 2.2f, 60f, H(fin ? 9f : 4f, fin ? 0.35f : 0.12f, fin ? 2.5f : 0f, fin),
                fin ? 10f : 2.5f);
            Fx.SlashArc(Pos, dir, 1.65f, 90f, Color.white, 1f, true, 0.1f, -0.4f);
            Sfx.Play(Snd.Slash, 0.6f, 1.6f);
            yield return W(fin ? 0.22f : 0.1f);
        }

        // ---------------- Kit ----------------
        protected override IEnumerator KitOverride(KitSkill k)
        {
            // A null skill and any name not listed below both return null.
            if (k == null) return null;
            switch (k.name)
            {
                case "Luas Cortantes": return BoomerangStorm(k);
                case "Fumaça Venenosa": return ToxicCloud(k);
                case "Golpe Fatal": return FatalX(k);
            }
            return null;
        }

        // Quatro cortes em X alternando o lado; a cada corte, um leque de oito luas
        // de energia sai voando em volta.
        IEnumerator BoomerangStorm(KitSkill k)
        {
            owner.actionMove = 0.55f;
            owner.superArmor = true;
            // k.size sets how far the moon waves travel.
            float range = k.size;
            // Four swings alternate left and right. Each wave's ring turns a further 22.5 degrees
            // (0, 22.5, 45, 67.5). With eight directions 45 degrees apart, waves 0 and 2 share
            // directions, and so do waves 1 and 3.
            for (int w = 0; w < 4; w++)
            {
                bool left = w % 2 == 0;
                owner.Pose(new Vector3(-150f, left ? 40f : -40f, 0f), new Vector3(-150f, left ? -40f : 40f, 0f),
                    new Vector3(-10f, left ? 30f : -30f, 0f), 110f);
                yield return W(0.05f);
                owner.Pose(new Vector3(-80f, left ? -80f : 80f, 0f), new Vector3(-80f, left ? 80f : -80f, 0f),
                    new Vector3(10f, left ? -40f : 40f, 0f), 160f);
                Sfx.Play(Snd.Slash, 0.9f, 1.1f + w * 0.08f);
                float ang = w * 22.5f;
                // semantica is 0 on even swings and 2 on odd ones; it picks the wave color and
                // offsets the id passed to the card effect.
                int semantica = w % 2 == 0 ? 0 : 2;
                Color c = ArcanaCardFx.SlashColors[semantica];
                for (int i = 0; i < 8; i++)
                {
                    Vector3 d = Quaternion.Euler(0f, ang + i * 360f / 8f, 0f) * Vector3.forward;
                    // One card goes in each direction, 0.8 out, where the damage wave also starts.
                    // range/26 is about the seconds a speed-26 wave needs to reach range; for
                    // example, range 13 gives 0.5.
                    Fx.ArcanaCard(Pos + Vector3.up * 0.9f + d * 0.8f,
                        ArcanaCardFx.FlyId(980 + semantica, d, 26f, 1.7f), range / 26f);
                }
                // Damage runs in its own coroutine on the owner, so the swing loop carries on at
                // once and all four waves can be in flight together.
                owner.StartCoroutine(MoonWave(k, ang, 8, 26f, range, c));
                yield return W(0.22f);
            }
            // superArmor covers only the four swings, not the closing 0.2 s wait.
            owner.superArmor = false;
            yield return W(0.2f);
        }

        // Lua de energia: sai voando e atravessa; cada inimigo é atingido uma única vez
        // por onda (dedup local).
        IEnumerator MoonWave(KitSkill k, float off, int n, float speed, float range, Color c)
        {
            // One set serves all n directions, so an enemy touched by several moons of the same
            // wave is damaged once; each wave has its own set.
            var hit = new HashSet<Fighter>();
            // The origin is fixed at launch, so later owner movement does not drag the moons
            // along.
            Vector3 start = Pos;
            var dirs = new Vector3[n];
            for (int i = 0; i < n; i++)
                dirs[i] = Quaternion.Euler(0f, off + i * 360f / n, 0f) * Vector3.forward;
            // Radius starts at 0.8 to match the cards and grows by speed*deltaTime each frame
            // until it reaches range, so travel takes about (range-0.8)/speed seconds.
            float r = 0.8f;
            while (r < range && owner != null)
            {
                r += speed * Time.deltaTime;
                for (int i = 0; i < n; i++)
                {
                    Vector3 p = start + dirs[i] * r;
                    foreach (var e in Combat.Enemies(owner))
                    {
                        if (e == null || !e.IsAlive || hit.Contains(e)) continue;
                        Vector3 to = e.transform.position - p;
                        // Height is ignored: a hit needs horizontal distance within 1.2 plus the
                        // enemy's bodyRadius.
                        to.y = 0f;
                        if (to.magnitude > 1.2f + e.bodyRadius) continue;
                        hit.Add(e);
                        // Knockback follows the moon's own direction, outward from the launch
                        // point.
                        HitOne(e, H(k.dmg, 0.2f, 0f, false), dirs[i] * 3f);
                        Vector3 cen = e.transform.position + Vector3.up * 1.1f;
                        // side is horizontal and perpendicular to the moon, so the streak crosses
                        // the target sideways around chest height.
                        Vector3 side = Vector3.Cross(Vector3.up, dirs[i]).normalized;
                        Fx.Lightning(cen - side * 0.9f + Vector3.up * 0.3f,
                            cen + side * 0.9f - Vector3.up * 0.3f, Color.white, 0.04f, 1, 0.25f);
                    }
                }
                yield return null;
            }
            // One sound plays at the end, only if the wave hit at least one enemy.
            if (hit.Count > 0) Sfx.Play(Snd.Slash, 0.5f, 1.6f, 0f);
        }

        // Lança uma nuvem venenosa à frente; enquanto dura, a cada 0,5s causa dano,
        // envenena e deixa lentos os inimigos dentro do raio.
        IEnumerator ToxicCloud(KitSkill k)
        {
            // The kit skill's color wins; Toxic is only the fallback.
            Color c = k.color ?? Toxic;
            Vector3 dir = LockAim();
            owner.actionMove = 0.3f;
            owner.Pose(new Vector3(-150f, 30f, 0f), new Vector3(-40f, -20f, 0f), new Vector3(-10f, 20f, 0f), 60f);
            yield return W(0.1f);
            owner.Pose(new Vector3(-70f, -30f, 0f), new Vector3(-40f, -20f, 0f), new Vector3(10f, -20f, 0f), 100f);
            // The cloud centers 3 units ahead along the locked aim.
            Vector3 at = Pos + dir * 3f;
            // Ground height replaces the aimed height only if the lookup exists, returns a number,
            // and lies within 3 of it; otherwise the owner's height is kept.
            if (GameBounds.GroundAt != null)
            {
                float gy = GameBounds.GroundAt(at.x, at.z);
                if (!float.IsNaN(gy) && Mathf.Abs(gy - at.y) < 3f) at.y = gy;
            }
            float R = k.size;
            // k.size is the radius and k.count the duration in seconds, with a floor of 2.
            float dur = Mathf.Max(2f, k.count);
            Fx.Spell(10, at, R, dur, c);
            Fx.Magic(1, at, dir, R * 0.9f, dur, c);
            Fx.Burst(at + Vector3.up * 0.5f, c, 20, 7f, 0.12f, 0.6f, 2f, 0.6f);
            Fx.Shockwave(at, R, c, 0.7f);
            Sfx.Play(Snd.Explosion, 0.5f, 1.6f);
            Sfx.Play(Snd.Wind, 0.6f, 0.7f);
            // The damage loop runs on the owner, so this cast ends 0.15 s later while the cloud
            // keeps ticking.
            owner.StartCoroutine(ToxicLoop(at, R, dur, k));
            yield return W(0.15f);
        }

        /// <summary>
        /// Ticks at once and then every 0.5 s while t &lt; dur, so dur 2 ticks at 0, 0.5, 1 and
        /// 1.5, four times. It stops early if the owner is gone.
        /// </summary>
        IEnumerator ToxicLoop(Vector3 at, float R, float dur, KitSkill k)
        {
            float t = 0f;
            while (t < dur && owner != null)
            {
                foreach (var e in Combat.Enemies(owner))
                {
                    if (e == null || !e.IsAlive) continue;
                    // Flat distance from the cloud center, with the enemy's bodyRadius added to R.
                    if (Combat.Flat(e.transform.position - at).magnitude > R + e.bodyRadius) continue;
                    // Each tick hits everyone inside with half of k.dmg.
                    HitOne(e, H(k.dmg * 0.5f, 0.05f, 0f), Vector3.zero);
                    // Poison and slow go only to fighters that are neither remoteMob nor
                    // remotePlayer; remote ones take just the direct hit.
                    if (!e.remoteMob && !e.remotePlayer)
                    {
                        // Poison uses 40 percent of k.dmg with a 3 s argument and the owner as
                        // source, and is reapplied every tick.
                        e.Poison(k.dmg * 0.4f, 3f, owner);
                        // k.val is taken off Move for 1 s and renewed every 0.5 s tick. The slow
                        // lasts while the enemy stays inside and up to a second after the last
                        // tick.
                        if (k.val > 0f) e.Buff(Fighter.BuffStat.Move, -k.val, 1f, null); // lentidão de 1s
                    }
                }
                yield return new WaitForSeconds(0.5f);
                t += 0.5f;
            }
        }

        // Golpe Fatal: surge atrás do inimigo mais próximo, corta em X e deixa um sangramento.
        IEnumerator FatalX(KitSkill k)
        {
            // The target search uses k.size as range.
            Fighter target = Combat.NearestEnemy(owner, k.size);
            if (target == null) // sem alvo, usa a versão padrão da skill
            {
                // With no enemy in range, the routine runs RunKit for the same skill and ends when
                // it does.
                yield return RunKit(k);
                yield break;
            }
            Vector3 p = target.transform.position;
            // back points from owner to target in the ground plane. If they overlap, owner.facing
            // is used instead.
            Vector3 back = Combat.Flat(p - Pos).normalized; // direção do atacante até o alvo
            if (back.sqrMagnitude < 0.01f) back = owner.facing;

            // vai pra trás do alvo e fica travado olhando pra ele
            Fx.Afterimage(owner.model, ArcanaCardFx.SlashColors[0], 0.4f, 0.8f, 0.7f);
            Fx.Burst(Pos + Vector3.up, new Color(0.8f, 0.92f, 1f), 10, 4f, 0.09f, 0.4f, -1f, 0.6f, ArcanaCardFx.SlashColors[0]);
            // The destination is 1.3 past the target on its far side, clamped into the arena from
            // the current position, then set to the target's height.
            Vector3 tp = Combat.ClampToArena(Pos, p + back * 1.3f, 0.5f);
            tp.y = p.y;
            // Invulnerability is raised to at least 0.45 s for the blink, never lowered.
            owner.invuln = Mathf.Max(owner.invuln, 0.45f);
            owner.Teleport(tp);
            // Facing -back turns the owner toward the target from behind; lockFacing holds that
            // until the routine ends.
            owner.facing = -back;
            owner.lockFacing = true;
            Sfx.Play(Snd.Blink, 1f, 0.8f);
            // recua o corpo, armando os dois katares pro X
            owner.Pose(new Vector3(-160f, 50f, 0f), new Vector3(-160f, -50f, 0f), new Vector3(-12f, 0f, 0f), 70f);
            yield return W(0.12f);
            // X: os dois katares cruzando
            owner.Pose(new Vector3(-30f, -70f, 0f), new Vector3(-30f, 70f, 0f), new Vector3(28f, 0f, 0f), 150f);
            // The target may die or vanish during the 0.12 s wind-up. lockFacing is released
            // before quitting so the owner is not left locked.
            if (target == null || !target.IsAlive)
            {
                owner.lockFacing = false;
                yield break;
            }
            // center is about chest height on the target.
            Vector3 center = target.transform.position + Vector3.up * 1.15f;
            Color key = ArcanaCardFx.SlashColors[0];
            Fx.SlashArc(target.transform.position, -back, 1.6f, 150f, key, 1.15f, false, 0.12f, 1.4f);
            Fx.SlashArc(target.transform.position, -back, 1.6f, 150f, key, 1.15f, true, 0.12f, -1.4f);
            Fx.ArcanaCard(target.transform.position, ArcanaCardFx.OrbitId(990, 0f, 0f, 3.2f, false), 0.45f);
            Fx.ArcanaCard(target.transform.position, ArcanaCardFx.OrbitId(990, 0f, 0f, 1.6f, false), 5f);
            Fx.GlowAt(center, key, 8f, 2.4f, 0.3f);
            Fx.Shockwave(target.transform.position, 2.6f, key, 0.6f);
            // The X hit deals 1.7 times k.dmg, knocking the target along -back, back toward where
            // the owner stood.
            HitOne(target, H(k.dmg * 1.7f, 0.7f, 2f, true), -back * 5f);
            Fx.HitStop(0.1f, 0.04f);
            Fx.Shake(0.35f, 0.14f);
            Sfx.Play(Snd.HeavyHit, 0.9f, 1.2f);
            Sfx.Play(Snd.KatanaFinal, 0.9f, 1.1f);
            // The bleed runs on the owner, so it outlasts this routine.
            owner.StartCoroutine(BleedPoison(target, k.dmg));
            yield return W(0.22f);
            // Released after the recovery wait on the normal path.
            owner.lockFacing = false;
        }

        // Sangramento que continua batendo depois do golpe — dez ticks de 0,5s com
        // gotas de sangue e veneno.
        IEnumerator BleedPoison(Fighter f, float dmg)
        {
            // Up to ten ticks, each after a 0.5 s wait, so the bleed spans about 5 s and deals up
            // to 1.8 times dmg (0.18 per tick). It stops if the owner or target goes away.
            for (int i = 0; i < 10 && owner != null && f != null && f.IsAlive; i++)
            {
                yield return new WaitForSeconds(0.5f);
                // Checked again after the wait because the target can die during it.
                if (f == null || !f.IsAlive) yield break;
                Vector3 pp = f.transform.position + Vector3.up * 1.15f;
                Fx.Burst(pp, Blood, 3, 2.5f, 0.07f, 0.5f, 10f, 0.2f);
                Fx.Burst(pp + Vector3.up * 0.3f, Toxic, 2, 1.5f, 0.07f, 0.6f);
                HitOne(f, H(dmg * 0.18f, 0f, 0f, false), Vector3.zero);
            }
        }

        // Tempestade de Lâminas: gira quase sem mexer os pés, sete cortes em volta
        // (um a cada 0,075s); o último bate mais forte e empurra.
        protected override IEnumerator Skill1()
        {
            owner.actionMove = 0.5f;
            float yaw0 = 0f;
            // Seven cuts 0.075 s apart take about half a second. Facing steps 103 degrees each
            // time (103, 206, 309, 52, 155, 258, 1), so the cuts scatter around the owner instead
            // of tracing one circle.
            for (int i = 0; i < 7; i++)
            {
                yaw0 += 103f;
                var d = Quaternion.Euler(0f, yaw0, 0f) * Vector3.forward;
                owner.facing = d;
                owner.Pose(new Vector3(-90f, -60f, 0f), new Vector3(-90f, 60f, 0f),
                    new Vector3(0f, i % 2 == 0 ? 40f : -40f, 0f), 120f);
                // The hit is radial around the owner, so facing only steers the visuals. i == 6 is
                // the heavier last hit: 7 instead of 3.2, the extra 3, the true flag, and 10
                // instead of 2.
                Combat.Radial(owner, Pos, 3.4f, H(i == 6 ? 7f : 3.2f, 0.18f, i == 6 ? 3f : 0f, i == 6),
                    i == 6 ? 10f : 2f);
                Fx.SlashArc(Pos, d, 2.65f, 200f, i % 2 == 0 ? FxColor : Color.white,
                    0.9f + i % 3 * 0.2f, i % 2 == 0, 0.11f, Random.Range(-0.8f, 0.8f));
                Sfx.Play(Snd.Slash, 0.55f, 1.2f + i * 0.05f);
                yield return W(0.075f);
            }
            Fx.Ring(Pos, 0.4f, FxColor, 30, 9f, 0.9f, 0.14f, 0.3f);
        }

        // Passo Sombrio: avança rápido, corta no caminho e guarda uma marca — dentro da janela,
        // a própria habilidade volta pra marca num estalo, abrindo mais um corte nela.
        protected override IEnumerator Skill2()
        {
            // Second cast: while the window is open, the dash is replaced by a teleport back to
            // returnPoint, clamped into the arena.
            if (returnWindow > 0f)
            {
                // Zeroing the window first stops OnTick from also applying the cooldown later.
                returnWindow = 0f;
                Vector3 from = Pos;
                Fx.Afterimage(owner.model, FxColor, 0.35f, 0.8f, 0.7f);
                owner.Teleport(Combat.ClampToArena(Pos, returnPoint, 0.5f));
                Fx.Lightning(from + Vector3.up, Pos + Vector3.up, FxColor, 0.06f, 2, 0.3f);
                Fx.Burst(Pos + Vector3.up, FxColor, 14, 5f, 0.1f, 0.4f, 14f, 0.6f);
                Sfx.Play(Snd.Blink, 0.8f, 1.3f);
                // The return hits everyone within 2 of the arrival point.
                Combat.Radial(owner, Pos, 2f, H(5f, 0.2f), 4f);
                // The full scaled cooldown starts now, instead of when the window would have
                // lapsed.
                cooldown[1] = CooldownMax[1] * owner.cooldownMult; // habilidade volta a esfriar
                yield return W(0.1f);
                yield break;
            }
            Vector3 dir = LockAim();
            // The mark is the dash's starting point, so the return cast brings the owner back to
            // where it began.
            returnPoint = Pos;
            // invuln is set outright to 0.25, not raised to at least 0.25 as FatalX does, and
            // actionMove is 0 during the dash.
            owner.invuln = 0.25f;
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-80f, -40f, 0f), new Vector3(-80f, 40f, 0f), new Vector3(25f, 0f, 0f), 70f);
            // Dash gets dir*48 and 0.12, the same 0.12 s the hit loop below runs for.
            owner.Dash(dir * 48f, 0.12f);
            Sfx.Play(Snd.Dash, 0.9f, 1.2f);
            Fx.SpeedLines(0.18f, FxColor);
            var hit = new HashSet<Fighter>();
            float t = 0f;
            float ghost = 0f;
            // The arc check runs every frame of the dash. Passing the same hit set means each
            // enemy takes the dash hit at most once.
            while (t < 0.12f)
            {
                t += Time.deltaTime;
                ghost -= Time.deltaTime;
                if (ghost <= 0f)
                {
                    // An afterimage spawns every 0.025 s, about five over the dash, but never more
                    // than one per frame.
                    ghost = 0.025f;
                    Fx.Afterimage(owner.model, FxColor, 0.25f, 0.8f, 0.7f);
                }
                Combat.Arc(owner, Pos, dir, 1.7f, 120f, H(10f, 0.3f, 1.5f, false), 6f, hit, 0.8f);
                yield return null;
            }
            // Each enemy hit gets a small slash drawn at its position once the dash ends.
            foreach (var f in hit)
                if (f != null)
                    Fx.SlashArc(f.transform.position, Random.onUnitSphere, 0.5f, 200f, FxColor, 1.1f, false, 0.08f, 1f);
            // Opens the 2.5 s return window. cooldown[1] becomes 0.25 rather than the full 7, and
            // OnTick restores the full value if the window lapses.
            returnWindow = 2.5f;
            cooldown[1] = 0.25f; // espera curta antes de poder voltar
            Fx.Text("E: voltar", Pos + Vector3.up * 2.4f, FxColor, 0.8f, 0.8f);
            yield return W(0.12f);
        }

        protected override IEnumerator Ultimate()
        {
            owner.superArmor = true;
            // The center is the nearest enemy within 14, or 4 units ahead along the aim; the next
            // line clamps it into the arena.
            var f0 = Combat.NearestEnemy(owner, 14f);
            Vector3 center = f0 != null ? f0.transform.position : Pos + Aim * 4f;
            center = Combat.ClampToArena(Pos, center, 0.5f);
            var victims = new List<Fighter>();
            // Victims are gathered once, within 4.5 of the center. Enemies arriving later get none
            // of the blink hits, though the final line and radial hits can still reach them.
            foreach (var f in Combat.Enemies(owner))
                if (Combat.Flat(f.transform.position - center).magnitude < 4.5f) victims.Add(f);
            Fx.SpeedLines(1.4f, FxColor);
            var prev = Pos;
            float ang = Random.value * 360f;
            for (int i = 0; i < 12; i++)
            {
                // Each blink moves 150 degrees around a circle of radius 2.6. Twelve steps add
                // 1800 degrees, five full turns, so the last blink lands on the random starting
                // angle.
                ang += 150f;
                var d = Quaternion.Euler(0f, ang, 0f) * Vector3.forward * 2.6f;
                var np = Combat.ClampToArena(center, center + d, 0.5f);
                owner.Teleport(np);
                Fx.Lightning(prev + Vector3.up, np + Vector3.up, i % 2 == 0 ? FxColor : Color.white, 0.05f, 1, 0.3f);
                prev = np;
                var to = Combat.Flat(center - np);
                // Facing turns toward the center, unless the clamp put the owner on it; then the
                // old facing is kept.
                owner.facing = to.sqrMagnitude > 0.01f ? to.normalized : owner.facing;
                owner.Pose(new Vector3(-90f, Random.Range(-70, 70), 0f), new Vector3(-90f, Random.Range(-70, 70), 0f),
                    new Vector3(10f, Random.Range(-40, 40), 0f), 140f);
                Fx.SlashArc(center, Random.onUnitSphere, 1.2f, 240f, i % 2 == 0 ? FxColor : Color.white,
                    Random.Range(0.6f, 1.8f), i % 2 == 0, 0.1f, Random.Range(-1.5f, 1.5f));
                // Every living victim takes 2.4 per blink, up to twelve hits, with no knockback
                // vector.
                foreach (var f in victims)
                    if (f != null && f.IsAlive) HitOne(f, H(2.4f, 0.5f), Vector3.zero);
                Sfx.Play(Snd.Slash, 0.7f, Random.Range(1.1f, 1.6f));
                yield return W(0.06f);
            }
            // The owner ends 2.2 behind the center along its facing, so the finishing line below
            // starts there and runs through the center.
            owner.Teleport(Combat.ClampToArena(center, center - owner.facing * 2.2f, 0.5f));
            owner.Pose(new Vector3(-178f, 0f, 0f), new Vector3(-178f, 0f, 0f), new Vector3(-25f, 0f, 0f), 40f);
            Fx.SlowMo(0.4f);
            Fx.Text("...", Pos + Vector3.up * 2.6f, Color.white, 1.2f, 0.5f);
            yield return W(0.4f);
            owner.Pose(new Vector3(-10f, 0f, 0f), new Vector3(-10f, 0f, 0f), new Vector3(50f, 0f, 0f), 140f);
            // end is the direction for the final line: the facing left by the last blink.
            Vector3 end = owner.facing;
            Fx.Lightning(center + Vector3.up * 26f, center - Vector3.up * 0.2f, Color.white, 0.2f, 12, 0.4f);
            Fx.Lightning(center + Vector3.up * 26f, center + Random.insideUnitSphere * 0.3f, FxColor, 0.1f, 10, 0.45f);
            for (int i = 0; i < 3; i++)
                Fx.Lightning(center + Vector3.up * Random.Range(8f, 16f),
                    center + new Vector3(Random.Range(-2.5f, 2.5f), 0f, Random.Range(-2.5f, 2.5f)),
                    FxColor, 0.05f, 6, 0.3f);
            Fx.Ground(center, 2.6f, FxColor, 2f, 1);
            Combat.Line(owner, Pos, end, 9f, 1.8f, H(26f, 0.8f, 6f, true), 18f);
            Combat.Radial(owner, center, 3.2f, H(8f, 0.5f, 4f, true), 10f);
            for (int i = 0; i < 3; i++)
                Fx.Ring(center, 0.3f + i * 0.5f, i % 2 == 0 ? FxColor : Color.white, 40, 12f + i * 4f, 0.2f, 0.3f, 0.5f);
            Fx.Burst(center + Vector3.up, FxColor, 40, 14f, 0.16f, 0.8f, 4f, 0.6f);
            Fx.Flash(Color.white, 0.85f);
            Fx.Shake(1.2f, 0.45f);
            Sfx.Play(Snd.Slash, 0.85f, 0.6f, 0f);
            Sfx.Play(Snd.Thunder, 1f, 0.95f, 0f);
            Sfx.Play(Snd.Zap, 0.6f, 1.1f, 0f);
            Sfx.Play(Snd.Explosion, 0.7f, 0.5f, 0f);
            // The second thunder comes from a side routine 0.12 s later, so this routine does not
            // wait for it.
            RunSide(KatarRumble());
            // superArmor drops as soon as the finishing hits are sent, before the closing 0.4 s
            // wait.
            owner.superArmor = false;
            yield return W(0.4f);
        }

        IEnumerator KatarRumble()
        {
            yield return new WaitForSeconds(0.12f);
            Sfx.Play(Snd.Thunder, 0.9f, 0.6f, 0f);
        }

        // =======================================================
        //  Supremo — "Turbilhão Escarlate". Gira no meio dos
        //  inimigos colhendo as almas em volta: cortes em círculo
        //  e impactos de sangue que cercam e puxam quem estiver
        //  perto. Depois risca o chão com uma fileira de cortes de
        //  ponta a ponta e fecha no centro com um corte duplo em
        //  cruz — junta todo mundo e, grande, termina num impacto
        //  de coração.
        // =======================================================
        static readonly Color Blood = new Color(1f, 0.10f, 0.16f);
        static readonly Color BloodCore = new Color(1f, 0.72f, 0.72f);
        static readonly Color BloodDeep = new Color(0.55f, 0.02f, 0.08f);

        public override string SupremeName => "Turbilhão Escarlate";
        public override string SupremeDesc => "Gira no meio dos inimigos ceifando as almas em volta: cortes em círculo e impactos de sangue girando puxam todos para perto. Depois risca a área com uma série de cortes de um lado ao outro e fecha com um corte duplo no centro: o coração bate três vezes juntando todos e explode com um impacto enorme.";
        public override float SupremeCdMax => 75f;
        protected override Color SupremeAuraColor => Blood;

        /// <summary>
        /// Falls back to the point's own height when no ground lookup exists.
        /// </summary>
        float GroundY(Vector3 p) => GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : p.y;

        // Um pulso escarlate no chão: anéis de sangue, explosão curta e fumaça de partículas
        // brilhantes subindo — usado nos golpes que cercam os inimigos e no coração que bate.
        void CrimsonPulse(Vector3 at, float r, float power)
        {
            // Everything is drawn just above the ground under the point, not at the point's own
            // height.
            var c = at; c.y = GroundY(at) + 0.05f;
            Fx.Shockwave(c, r, Blood, power);
            // Both ring sizes grow with r, so larger pulses spread wider.
            Fx.Ring(c, 0.3f, Blood, 44, 8f + r * 1.2f, 0.15f, 0.30f, 0.5f);
            Fx.Ring(c, 0.3f, BloodCore, 24, 5f + r * 0.6f, 0.6f, 0.22f, 0.4f);
            Fx.GlowAt(c + Vector3.up * 1.2f, Blood, 10f + r, 2.4f + power, 0.35f);
            for (int j = 0; j < 12; j++)
            {
                // Twelve motes start in a band between 0.7 and 1.2 times r. Each is given velocity
                // toward one unit above the center, so they stream inward.
                var pp = Random.insideUnitCircle.normalized * Random.Range(r * 0.7f, r * 1.2f);
                var q = c + new Vector3(pp.x, Random.Range(0.4f, 1.8f), pp.y);
                Fx.Mote(q, (c + Vector3.up - q) * 2.4f, BloodCore, Blood, 0.13f, 0.42f, 0f);
            }
            // Pitch rises with power.
            Sfx.Play(Snd.HeavyHit, 0.55f, 0.45f + power * 0.05f, 0f);
        }

        /// <summary>
        /// Four phases run in order: opening pulses, a 2.3 s spin, seven floor strokes, then a
        /// cross cut, three heartbeats and a final blast, all anchored to where the owner stands.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            owner.superArmor = true;
            // invuln is at least 6 s for the whole sequence and is cut back to at most 0.3 at the
            // end.
            owner.invuln = Mathf.Max(owner.invuln, 6f);
            owner.actionMove = 0f;
            // sd scales every damage value in the supreme; for example, supremeDmg 0.5 turns a 4.5
            // spin hit into 6.75.
            float sd = 1f + supremeDmg;
            // dir is the flat aim, or the flat facing when the aim is nearly zero. It fixes the
            // spin's start angle, the strokes' base angle and the final cross.
            Vector3 dir = Combat.Flat(Aim).sqrMagnitude > 0.01f ? Combat.Flat(Aim).normalized : Combat.Flat(owner.facing).normalized;
            owner.facing = dir;
            owner.Pose(new Vector3(20f, 40f, 40f), new Vector3(20f, -40f, -40f), new Vector3(35f, 0f, 0f), 30f);
            Fx.Banner("TURBILHÃO ESCARLATE", "ceifando as almas em volta", Blood, 1.6f);

            // ---------- ABERTURA: pulsos de sangue em volta ----------
            // Dois pulsos de sangue cercam o personagem antes mesmo de girar: dá pra ver que a
            // skill encurrala o alvo pra todo lado, não só pro lado em que ele está.
            for (int c = 0; c < 2; c++)
            {
                // Two pulses: radius ReapR*0.55 = 3.85 with power 1, then ReapR*0.9 = 6.3 with
                // power 1.5.
                CrimsonPulse(Pos, ReapR * (0.55f + c * 0.35f), 1f + c * 0.5f);
                Fx.Shake(0.25f + c * 0.15f, 0.15f);
                yield return W(0.26f);
            }

            // ---------- 1) TURBILHÃO: gira parado colhendo as almas em volta ----------
            Sfx.Play(Snd.UltCharge, 0.8f, 1.35f, 0f);
            // Ribbons go only on sockets that exist, and only if there is a model.
            var hSock = owner.model != null ? owner.model.weaponSocket : null;
            var lSock = owner.model != null ? owner.model.weaponSocketL : null; // katar esquerdo
            if (hSock != null) BladeRibbon.Spawn(hSock, Blood, 2.5f, 1.3f);
            if (lSock != null) BladeRibbon.Spawn(lSock, BloodCore, 2.5f, 1.1f);
            owner.Pose(new Vector3(-90f, 75f, 0f), new Vector3(-90f, -75f, 0f), new Vector3(10f, 0f, 0f), 40f);
            var hit = new HashSet<Fighter>();
            // Spin starts at dir's yaw and gains 900 degrees per second, about 2070 degrees or
            // 5.75 turns over 2.3 s.
            float spin = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            float t = 0f, tick = 0f;
            int n = 0;
            Sfx.Play(Snd.Wind, 0.7f, 1.3f, 0f);
            while (t < 2.3f)
            {
                float dt = Time.deltaTime;
                t += dt; tick -= dt;
                spin += dt * 900f;
                owner.facing = Quaternion.Euler(0f, spin, 0f) * Vector3.forward;
                Fx.Afterimage(owner.model, Blood, 0.22f, 0.55f, 0.7f);
                if (tick <= 0f)
                {
                    // A tick fires on the first frame and then about every 0.13 s, roughly 18 over
                    // the spin. n counts ticks and drives the alternation below.
                    tick = 0.13f; n++;
                    var c = Pos; c.y = GroundY(c) + 0.05f;
                    var dir2 = Quaternion.Euler(0f, spin, 0f) * Vector3.forward;
                    // corte em volta (um na altura da cintura, outro mais baixo em sentido contrário)
                    Fx.SlashArc(c + Vector3.up * 0.25f, dir2, 3f + n % 3 * 1.1f, 220f,
                        n % 2 == 0 ? Blood : BloodCore, 0.9f + n % 2 * 0.5f, n % 2 == 0, 0.16f,
                        n % 2 == 0 ? 0.3f : -0.3f);
                    // Every even tick adds a wider, higher counter-slash along -dir2.
                    if (n % 2 == 0)
                        Fx.SlashArc(c + Vector3.up * 0.6f, -dir2, 5.6f, 160f, BloodDeep, 1.2f, true, 0.1f, 0f);
                    // partículas de sangue girando em volta
                    float a0 = spin * Mathf.Deg2Rad;
                    // Ten motes 0.628 rad apart (about 36 degrees) make one full circle, each
                    // given tangential speed so they swirl.
                    for (int k = 0; k < 10; k++)
                    {
                        float a = a0 + k * 0.628f;
                        float rr = Random.Range(1.4f, ReapR);
                        var p0 = c + new Vector3(Mathf.Cos(a) * rr, Random.Range(0.5f, 1.7f), Mathf.Sin(a) * rr);
                        var tang = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
                        Fx.Mote(p0, tang * Random.Range(8f, 14f) + Vector3.up * Random.Range(0.5f, 2.5f), BloodCore, Blood, Random.Range(0.1f, 0.18f), 0.5f, 7f);
                    }
                    // hit is cleared each tick so it holds only what this tick's radial hit found;
                    // the same enemies are hit again every tick.
                    hit.Clear();
                    // Radial hit over ReapR at 4.5*sd. The last numeric argument is -5, where most
                    // other calls in this file pass positive numbers.
                    Combat.Radial(owner, c, ReapR, H(4.5f * sd, 0.15f), -5f, hit);
                    foreach (var f in hit)
                    {
                        if (f == null || !f.IsAlive) continue;
                        var ch = f.transform.position + Vector3.up * (1f + f.bodyRadius * 0.4f);
                        Fx.Impact(ch, Combat.Flat(ch - c).normalized, Blood, 0.8f, 0);
                        Fx.Mote(ch + Vector3.up * 0.4f, (Pos + Vector3.up * 1.2f - ch) * 1.8f + Vector3.up * 2f, Color.white, Blood, 0.2f, 0.6f, 0f);
                    }
                    // Every third tick a ring marks the reach.
                    if (n % 3 == 0) Fx.Ring(c, 0.3f, Blood, 32, 11.2f, 0.2f, 0.25f, 0.35f);
                    Sfx.Play(Snd.Slash, 0.55f, Random.Range(1.1f, 1.35f));
                }
                yield return null;
            }

            // ---------- 2) CORTES PELO CHÃO: uma fileira de cortes, de um lado ao outro ----------
            Vector3 cc = Pos; cc.y = GroundY(cc) + 0.05f;
            // baseAng comes from dir, not from the spin, so the floor strokes are oriented by the
            // original aim.
            float baseAng = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            owner.Pose(new Vector3(-90f, 60f, 0f), new Vector3(-90f, -60f, 0f), new Vector3(15f, 30f, 0f), 160f);
            // Each stroke turns 137.5 degrees from the last, so the seven lines fan out at 0,
            // 137.5, 275, 52.5, 190, 327.5 and 105 degrees.
            for (int s = 0; s < 7; s++)
            {
                // cada corte corta a área de um extremo ao outro (não é um "pico" num inimigo
                // só), passando rente ao centro: o alcance todo fica coberto o tempo todo
                var d = Quaternion.Euler(0f, baseAng + s * 137.5f, 0f) * Vector3.forward;
                // Each line is shifted sideways by up to 2.45, so it passes near the center but
                // not always through it.
                var perp = Vector3.Cross(Vector3.up, d) * Random.Range(-2.45f, 2.45f);
                // Endpoints sit ReapR on either side of cc, clamped into the arena from cc and
                // dropped onto the ground.
                var a = Combat.ClampToArena(cc, cc - d * ReapR + perp, 0.5f); a.y = GroundY(a) + 0.05f;
                var b = Combat.ClampToArena(cc, cc + d * ReapR + perp, 0.5f); b.y = GroundY(b) + 0.05f;
                // o golpe "vai" correndo do extremo até o outro: dá pra ler por onde o corte passa
                owner.Teleport(a);
                owner.facing = d;
                float pt = 0f;
                // Over 0.06 s the owner slides from a to b by a teleport each frame, trailing
                // afterimages that alternate color by stroke.
                while (pt < 0.06f)
                {
                    pt += Time.deltaTime;
                    owner.Teleport(Vector3.Lerp(a, b, Mathf.Clamp01(pt / 0.06f)));
                    Fx.Afterimage(owner.model, s % 2 == 0 ? Blood : BloodCore, 0.3f, 0.8f, 0.7f);
                    yield return null;
                }
                owner.Teleport(b);
                // len is the stroke's flat length: 14 unless clamping shortened an end. It sizes
                // both the slash effect and the line hit.
                float len = Combat.Flat(b - a).magnitude;
                Fx.Lightning(a + Vector3.up, b + Vector3.up, s % 2 == 0 ? Blood : BloodCore, 0.06f, 8, 0.28f);
                Fx.SlashArc(Vector3.Lerp(a, b, 0.5f) + Vector3.up * 0.3f, d, len * 0.5f, 40f,
                    s % 2 == 0 ? Blood : BloodCore, 1f, s % 2 == 0, 0.14f, s % 2 == 0 ? 0.5f : -0.5f);
                Fx.Burst(b + Vector3.up, Blood, 10, 7f, 0.12f, 0.45f, 6f, 0.6f, BloodDeep);
                // The damage line runs from a along d for len, at 7*sd.
                Combat.Line(owner, a, d, len, 1.7f, H(7f * sd, 0.2f), 2f);
                Sfx.Play(Snd.Slash, 0.8f, 1.15f + s * 0.06f);
                yield return W(0.04f);
            }

            // ---------- 3) FECHAMENTO: corte duplo em cruz, no centro ----------
            owner.Teleport(cc);
            owner.facing = dir;
            Sfx.Play(Snd.Blink, 0.9f, 1.1f, 0f);
            owner.Pose(new Vector3(-150f, 50f, 0f), new Vector3(-150f, -50f, 0f), new Vector3(-15f, 0f, 0f), 60f);
            Fx.Magic(1, cc, dir, ReapR * 0.9f, 1.3f, Blood);
            yield return W(0.14f);
            owner.Pose(new Vector3(-30f, -60f, 0f), new Vector3(-30f, 60f, 0f), new Vector3(30f, 0f, 0f), 160f);
            // dA and dB are dir turned plus and minus 45 degrees, crossing at right angles.
            var dA = Quaternion.Euler(0f, 45f, 0f) * dir;
            var dB = Quaternion.Euler(0f, -45f, 0f) * dir;
            // reach 14 is twice ReapR, so each cross line starting ReapR behind cc spans the whole
            // area through the center.
            float reach = 14f;
            // dois cortes largos no centro
            Fx.SlashArc(cc + Vector3.up * 0.4f, dir, ReapR * 0.9f, 300f, Blood, 1.2f, false, 0.2f, 0.4f);
            Fx.SlashArc(cc + Vector3.up * 0.5f, dir, 5.6f, 300f, BloodCore, 1.2f, true, 0.08f, -0.4f);
            Fx.Shake(0.6f, 0.3f);
            Sfx.Play(Snd.Slash, 1f, 0.55f, 0f);

            // ---------- 4) BATIDAS DO CORAÇÃO ----------
            // Os dois cortes em cruz atravessam a área; depois o coração bate três vezes
            // com pulso de sangue puxando todo mundo pro centro.
            Combat.Line(owner, cc - dA * ReapR, dA, reach, 1.6f, H(12f * sd, 0.4f, 2f, true), 0f);
            Combat.Line(owner, cc - dB * ReapR, dB, reach, 1.6f, H(12f * sd, 0.4f, 2f, true), 0f);
            // Three beats with pulse radii 3.5, 5.25 and 7 and rising power. Each also does an
            // 11.2 radial hit at 1.5*sd with -14 as its last argument, 0.24 s apart.
            for (int b = 0; b < 3; b++)
            {
                CrimsonPulse(cc, ReapR * (0.5f + b * 0.25f), 0.8f + b * 0.4f);
                Combat.Radial(owner, cc, 11.2f, H(1.5f * sd, 0.3f), -14f);
                yield return W(0.24f);
            }
            Fx.HitStop(0.12f, 0.03f);
            Fx.Flash(Color.Lerp(Blood, Color.white, 0.4f), 0.55f);
            Sfx.Play(Snd.UltBoom, 1f, 0.75f, 0f);
            Sfx.Play(Snd.Explosion, 1f, 0.7f, 0f);
            Sfx.Play(Snd.Thunder, 0.9f, 0.8f, 0f);
            Fx.Impact(cc + Vector3.up, Vector3.up, Blood, 2.4f, 2);
            Fx.Impact(cc + Vector3.up * 1.2f, Vector3.up, BloodCore, 1.6f, 0);
            Fx.Shockwave(cc, 11.2f, Blood, 2f);
            Fx.Ground(cc, 5.6f, Blood, 2.4f, 1);
            Fx.Ring(cc, 0.5f, Blood, 64, 18f, 0.2f, 0.4f, 0.8f);
            Fx.Ring(cc, 0.3f, BloodCore, 40, 11f, 0.6f, 0.3f, 0.6f);
            Fx.GlowAt(cc + Vector3.up * 2f, Blood, 26f, 4f, 0.9f);
            Fx.Burst(cc + Vector3.up, BloodCore, 34, 14f, 0.14f, 0.8f, 6f, 1.1f, Blood);
            Fx.Shake(1.5f, 0.6f);
            // The closing hit: radius 7.5 at 42*sd, the largest damage value in this file.
            Combat.Radial(owner, cc, 7.5f, H(42f * sd, 1f, 7f, true), 18f);
            yield return W(0.3f);
            // A small last pulse where the owner stands, which is cc after the earlier teleport.
            CrimsonPulse(Pos, 3f, 0.6f);
            owner.superArmor = false;
            // invuln is capped at 0.3 rather than zeroed, leaving a short grace period after the
            // move.
            owner.invuln = Mathf.Min(owner.invuln, 0.3f);
            yield return W(0.15f);
        }
    }
}
