/*
 * Builds a chakram weapon: a voxel ring model, an out-and-back throw used by the basic attack and
 * the fan skill, spin skills, a timed group dance and a two-phase supreme. A dance starts through
 * ClassPerform, which runs StartDance via RunOwn. StartDance sets the dance index and start time,
 * bumps danceRun and starts DanceLoop on the owner. The loop refreshes danceBeat every frame and
 * gives nearby allies a short buff once per second. Dancing is derived from dance and danceBeat,
 * so the loop's heartbeat keeps the dance alive, while EndDance clears dance and bumps danceRun so
 * an old loop stops. The supreme spins as a pulling, cutting tornado, then throws six line hits
 * outward and six back, with StormWatch ending the supreme state if the action stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Chakram — mestre da dança e das lâminas. Ataques longos, danças de grupo (buffs em área)
    /// e um tornado como suprema.
    /// </summary>
    public class Chakram : Weapon
    {
        // ---------- Dança das Lâminas (Valsa das Lâminas / Passo Fatal / Dança do Vento /
        // Frenesi Rítmico). Dança no lugar e, a cada pulso, dá um buff do estilo aos aliados
        // em área. A IA que acompanha a música dança junto. Dura enquanto a música estiver
        // ligada, no máximo DanceDur.
        private const float DanceRadius = 10f;        // alcance do buff de cada pulso
        /// <summary>
        /// DanceLoop ends the dance once the time since danceStart reaches this; PerformProgress
        /// and PerformRemaining are measured against it.
        /// </summary>
        private const float DanceDur = 14f;        // duração máxima da dança
        /// <summary>
        /// At 1.5 s this outlasts the 1 s pulse interval, so an ally who stays in range keeps the
        /// buff with no gap, and one who leaves loses it within 1.5 s.
        /// </summary>
        private const float DanceBuffTime = 1.5f;       // o buff dado e renovado a cada pulso
        /// <summary>
        /// Generation counter, raised by both StartDance and EndDance; a DanceLoop keeps the value
        /// it started with and exits as soon as they differ, so a restarted dance never leaves two
        /// loops running.
        /// </summary>
        private int danceRun = 0;
        private float danceStart = 0;
        /// <summary>
        /// Heartbeat written every frame by DanceLoop; Dancing requires it to be under 0.6 s old,
        /// so if the loop stops without calling EndDance the dance still counts as over 0.6 s
        /// later.
        /// </summary>
        private float danceBeat = 0;
        /// <summary>
        /// Index 0–3 into danceNames and danceCols, or -1 when no dance is set.
        /// </summary>
        private int dance = -1;
        /// <summary>
        /// The pow given to ClassPerform; DanceMult multiplies it into each pulse's buff.
        /// </summary>
        private float dancePow = 1;

        public override string Name => "Chakram";
        public override string Description =>
            "Anéis cortantes arremessados de longe e danças que fortalecem o grupo. Ricochetes e a Dança Celestial.";
        public override Color FxColor => new Color(0.4f, 0.95f, 1f);
        public override string[] AbilityNames => new[] { "Arremesso", "Dança das Lâminas", "Ricochete", "Dança Celestial" };
        public override float[] CooldownMax => new[] { 7f, 5f };
        public override float MoveSpeed => 7.3f;
        public override float MaxHp => 210f;
        public override float PreferredRange => 6f;
        /// <summary>
        /// Três habilidades próprias.
        /// </summary>
        protected override int OwnCount => 3;
        /// <summary>
        /// Own ability names, kept in the same index order as poolCd and the cases in OwnDesc and
        /// OwnSkill; OwnName and OwnCd clamp the index to 0..2, so an out-of-range index maps to
        /// the first or last entry.
        /// </summary>
        private static readonly string[] pool =
            { "Dança das Lâminas", "Ricochete", "Passo de Dança" };
        private static readonly float[] poolCd = { 7f, 5f, 8f };

        protected override string OwnName(int i) => pool[Mathf.Clamp(i, 0, 2)];
        /// <summary>
        /// Any index other than 1 or 2, including negative ones, falls to the default and gets
        /// Skill1's text.
        /// </summary>
        protected override string OwnDesc(int i) => i switch
        {
            2 => "Uma esquiva dançada: o grupo fica mais rápido por 6 s.",
            1 => "Arremessa 3 chakrams em leque.",
            _ => "Gira dançando com os chakrams, cortando em volta e acelerando o grupo.",
        };
        protected override float OwnCd(int i) => poolCd[Mathf.Clamp(i, 0, 2)];
        /// <summary>
        /// Same mapping as OwnDesc: 2 runs Step, 1 runs Skill2, anything else runs Skill1.
        /// </summary>
        protected override IEnumerator OwnSkill(int i) => i switch
        {
            2 => Step(),
            1 => Skill2(),
            _ => Skill1(),
        };

        /// <summary>
        /// Both arrays are indexed by dance, which ClassPerform clamps to 0..3, so each must keep
        /// four entries in the same order.
        /// </summary>
        static readonly string[] danceNames =
            { "Valsa das Lâminas", "Passo Fatal", "Dança do Vento", "Frenesi Rítmico" };
        static readonly Color[] danceCols =
        {
            new Color(0.40f, 0.95f, 1f),     // valsa: ciano
            new Color(1f, 0.38f, 0.32f),     // passo fatal: vermelho
            new Color(0.55f, 1f, 0.65f),     // dança do vento: verde
            new Color(1f, 0.82f, 0.30f),     // frenesi: dourado
        };

        // ---------- Modelo ----------
        void Ring(Transform s, bool golden)
        {
            // The grade gates extra pieces: tier 1 adds fill blocks, tier 2 recolors odd links,
            // tier 3 adds four prongs, tier 4 adds two handle gems.
            int tier = ModelGrade;
            // Every piece is parented to this pivot, placed 0.15 forward of the socket, so turning
            // the pivot turns the whole ring.
            Transform spin = VoxelFactory.Pivot(s, new Vector3(0f, 0f, 0.15f), "Chakram");
            Color ringCol = golden ? Gold : VoxelFactory.Hex("dfe8f2");
            Color darker = Color.Lerp(ringCol, Color.black, 0.2f);
            Color light = Color.Lerp(ringCol, Color.white, 0.5f);
            Color trim = golden ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("f0cc6a");
            // Ten links at 36° steps on radius 0.20; for example i = 3 gives 108°, so the link
            // sits at (cos 108° · 0.2, sin 108° · 0.2) and is turned 108° to follow the ring.
            for (int i = 0; i < 10; i++)
            {
                float ang = i * 36f;
                float r = ang * Mathf.Deg2Rad;
                // From tier 2 the five odd links use FxColor and pass true as Cube's last
                // argument; otherwise links alternate between the base and darkened color.
                bool blood = tier >= 2 && i % 2 == 1;
                var link = VoxelFactory.Cube(spin, new Vector3(Mathf.Cos(r) * 0.20f, Mathf.Sin(r) * 0.20f, 0f),
                    new Vector3(0.09f, 0.09f, 0.03f),
                    blood ? FxColor : (i % 2 == 0 ? ringCol : darker), blood);
                link.transform.localRotation = Quaternion.Euler(0f, 0f, ang);
                // Com mais elos, preenche os vãos do anel (bloco menor, mais externo).
                if (tier >= 1 && i % 2 == 0)
                {
                    var fill = VoxelFactory.Cube(spin, new Vector3(Mathf.Cos(r) * 0.255f, Mathf.Sin(r) * 0.255f, 0f),
                        new Vector3(0.04f, 0.04f, 0.016f), light);
                    fill.transform.localRotation = Quaternion.Euler(0f, 0f, ang + 45f);
                }
            }
            // Dark handle block at the bottom of the ring; the tier-4 gems are placed on its two
            // faces.
            VoxelFactory.Cube(spin, new Vector3(0f, -0.20f, 0f), new Vector3(0.10f, 0.10f, 0.04f), VoxelFactory.Hex("3a2418"));
            if (tier >= 3)           // quatro pontas entre os elos
            {
                for (int i = 0; i < 4; i++)
                {
                    // Prongs at 45°, 135°, 225° and 315° on radius 0.148, inside the 0.20 link
                    // radius.
                    float ang = 45f + i * 90f;
                    float r = ang * Mathf.Deg2Rad;
                    var prong = VoxelFactory.Cube(spin, new Vector3(Mathf.Cos(r) * 0.148f, Mathf.Sin(r) * 0.148f, 0f),
                        new Vector3(0.020f, 0.070f, 0.032f), trim);
                    prong.transform.localRotation = Quaternion.Euler(0f, 0f, ang);
                }
            }
            if (tier >= 4)           // gemas brilhantes no cabo
            {
                // One gem on each face of the handle, at z = -0.022 and +0.022.
                foreach (float xs in new float[] { -1f, 1f })
                    VoxelFactory.Cube(spin, new Vector3(0f, -0.20f, xs * 0.022f),
                        new Vector3(0.035f, 0.035f, 0.006f), FxColor, true);
            }
        }
        /// <summary>
        /// Stores golden in the inherited field before building; BuildOffhand below builds a second
        /// ring only when a left socket is given.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden) { this.golden = golden; Ring(socket, golden); }
        public override void BuildOffhand(Transform socketL, bool golden)
        { if (socketL != null) Ring(socketL, golden); }

        // ---------- Dança das Lâminas: estado ----------
        bool Dancing => dance >= 0 && Time.time - danceBeat < 0.6f;
        public override bool Focused => Dancing;
        /// <summary>
        /// Progresso da dança (-1 fora dela).
        /// </summary>
        public override float PerformProgress =>
            Dancing ? Mathf.Clamp01((Time.time - danceStart) / DanceDur) : -1f;
        /// <summary>
        /// Null when not dancing, like PerformProgress returning -1.
        /// </summary>
        public override string PerformName => Dancing ? danceNames[dance] : null;
        public override float PerformRemaining =>
            Dancing ? Mathf.Max(0f, DanceDur - (Time.time - danceStart)) : 0f;
        /// <summary>
        /// Em show: dançando e com o show ativo para este dono.
        /// </summary>
        public override bool ShowTimeActive =>
            Dancing && Performers.ShowTime(owner, 2, 12f);
        /// <summary>
        /// Fator da dança dada a cada pulso: a potência da dança, +10% em show.
        /// </summary>
        float DanceMult => dancePow * (ShowTimeActive ? 1.1f : 1f);

        /// <summary>
        /// Clamps the index, so i = 7 selects dance 3. A stale dance is cleared first. While
        /// dancing, the same index ends the dance and a different one only shows a message, and
        /// both return true without starting anything. Otherwise pow is stored and RunOwn's result
        /// is returned.
        /// </summary>
        public override bool ClassPerform(int i, float pow)
        {
            int d = Mathf.Clamp(i, 0, 3);
            // A dance index with a heartbeat older than 0.6 s: EndDance clears it and bumps
            // danceRun so a new dance can start cleanly.
            if (dance >= 0 && !Dancing) EndDance();     // dança antiga expirou
            if (Dancing)
            {
                if (d == dance) { EndDance(); return true; }    // mesma: encerra
                Fx.Text("Já está dançando: " + danceNames[dance],
                    Pos + Vector3.up * 2.6f, Color.white, 0.75f);
                return true;
            }
            // Stored before the coroutine runs so that DanceMult in the new loop reads this power.
            dancePow = pow;
            return RunOwn(StartDance(d));
        }
        /// <summary>
        /// Acabou o som: a dança para.
        /// </summary>
        public override void StopPerform() { if (dance >= 0) EndDance(); }

        /// <summary>
        /// Plays the opening pose and effects, then sets the dance state, marks performer slot 2
        /// and starts DanceLoop on the owner so the loop keeps running after this short coroutine
        /// ends.
        /// </summary>
        IEnumerator StartDance(int d)
        {
            Color col = danceCols[d];
            owner.actionMove = 0.35f;
            owner.Pose(new Vector3(-170f, 0f, 30f), new Vector3(-170f, 0f, -30f),
                       new Vector3(0f, 0f, 0f), 40f);
            Fx.Ring(Pos, 0.4f, col, 40, 28f, 0.12f, 0.14f, 0.34f);
            Fx.Badge("skill:" + danceNames[d], Pos + Vector3.up * 3f, col, 1, false, 1.4f);
            Sfx.Play(Snd.Wind, 0.6f, 1.5f, 0.06f);
            Sfx.Play(Snd.Rune, 0.5f, 1.6f, 0f);
            // dance and the heartbeat are set before DanceLoop starts, so Dancing is already true
            // and the loop's dance == d check holds on its first frame.
            dance = d;
            danceStart = danceBeat = Time.time;
            // The loop gets this value; any later StartDance or EndDance changes danceRun and
            // stops it.
            int run = ++danceRun;
            Performers.Set(owner, 2, true);
            BardSong.Shared?.Invoke(owner, "@dance", true);   // a IA dança junto
            owner.StartCoroutine(DanceLoop(run, d));
            yield return W(0.15f);
        }

        /// <summary>
        /// Does nothing when no dance is set. dance and danceRun are reset before the owner checks,
        /// so the loop exits even if the owner is gone. Pose and move speed are restored only if
        /// this is still the owner's weapon and no other action is running; the closing ring plays
        /// only if the owner is alive.
        /// </summary>
        void EndDance()
        {
            if (dance < 0) return;
            Color col = danceCols[dance];
            dance = -1;
            danceRun++;
            if (owner == null) return;
            Performers.Set(owner, 2, false);
            BardSong.Shared?.Invoke(owner, "@dance", false); // a IA para de dançar
            if (owner.weapon != this) return;
            if (!Busy) { owner.actionMove = 1f; owner.ClearPose(); }
            if (owner.IsAlive)
            {
                Fx.Ring(Pos, 0.4f, col, 30, DanceRadius * 0.9f, 0.12f, 0.12f, 0.35f);
                Sfx.Play(Snd.Wind, 0.4f, 1.8f, 0.06f);
            }
        }

        /// <summary>
        /// t is seconds since the dance began and spd is beats per second by style. bob completes a
        /// cycle every 2 beats and lift every 4. For example, d = 0 and t = 0.5 give beat 1.4 and
        /// bob ≈ -0.95, so the right arm's x angle is about -119.
        /// </summary>
        void DancePose(int d, float t)
        {
            float spd = d == 3 ? 3.6f : d == 1 ? 2.4f : 2.8f;
            float beat = t * spd;
            float bob = Mathf.Sin(beat * Mathf.PI);
            float lift = Mathf.Sin(beat * Mathf.PI * 0.5f);
            Vector3 armR, armL, body;
            switch (d)
            {
                case 0:      // valsa: plié e giros amplos com as pontas ao alto
                    armR = new Vector3(-100 + bob * 20, 70, 20);
                    armL = new Vector3(-100 - bob * 20, -70, -20);
                    body = new Vector3(4, 0, lift * 8);
                    // Valsa sets an absolute facing that turns 140° per second from world forward.
                    owner.facing = Quaternion.Euler(0, t * 140f, 0) * Vector3.forward;
                    break;
                case 1:      // passo fatal: estocadas rápidas, pontas baixas, ombro avançado
                    // Passo fatal switches stance on each whole beat: stance A when the integer
                    // beat is even.
                    bool strideA = Mathf.FloorToInt(beat) % 2 == 0;
                    armR = strideA ? new Vector3(-175, 10, 0) : new Vector3(-80, -60, 0);
                    armL = strideA ? new Vector3(-80, 60, 0) : new Vector3(-175, -10, 0);
                    body = new Vector3(8, strideA ? 20 : -20, strideA ? -10 : DanceRadius);
                    break;
                case 2:      // dança do vento: braços abertos, corpo ondulando, giro lento
                    armR = new Vector3(-90 + bob * 45, 80, 10);
                    armL = new Vector3(-90 - bob * 45, -80, -10);
                    body = new Vector3(0, lift * 25, bob * 12);
                    // Unlike the other styles, this turns the current facing rather than setting
                    // it, so the rotation builds up frame after frame.
                    owner.facing = Quaternion.Euler(0, Mathf.Sin(t * 1.6f) * 60f, 0) * owner.facing;
                    break;
                default:     // frenesi: giros rápidos, pontas ao alto
                    armR = new Vector3(-170 + bob * 15, 30, 0);
                    armL = new Vector3(-170 - bob * 15, -30, 0);
                    body = new Vector3(-6 + Mathf.Abs(bob) * 10, 0, 0);
                    // Frenesi sets an absolute facing that spins 420° per second.
                    owner.facing = Quaternion.Euler(0, t * 420f, 0) * Vector3.forward;
                    break;
            }
            owner.Pose(armR, armL, body, 90f);
        }

        /// <summary>
        /// Runs every frame while its run and style still match. pulseT starts at 0.3, so the first
        /// buff lands 0.3 s in and then every second. ringT starts at 0, so the range ring shows at
        /// once and then every second. Step effects come every 0.22 s for frenesi, otherwise every
        /// 0.35 s, and motes every 0.05 s.
        /// </summary>
        IEnumerator DanceLoop(int run, int d)
        {
            Color col = danceCols[d];
            float pulseT = 0.3f, ringT = 0f, fxT = 0f, stepT = 0f;
            int pulse = 0;
            while (run == danceRun && dance == d)
            {
                // A destroyed owner exits without EndDance; the dance then lapses through the 0.6
                // s heartbeat check.
                if (owner == null) yield break;
                // Death, a weapon switch or a stun longer than 0.5 s ends the dance properly.
                if (!owner.IsAlive || owner.weapon != this || owner.stunTimer > 0.5f)
                { EndDance(); yield break; }
                float now = Time.time, ds = now - danceStart;
                float dt = Time.deltaTime;
                if (ds >= DanceDur) { EndDance(); yield break; }
                // Heartbeat that keeps Dancing true.
                danceBeat = now;
                // Pose and slowdown are applied only when no other action runs, so an attack
                // during the dance keeps its own pose.
                if (!Busy)
                {
                    owner.actionMove = 0.35f;
                    DancePose(d, ds);
                }
                ringT -= dt;
                if (ringT <= 0f)
                { ringT = 1f; Fx.Ring(Pos, DanceRadius, col, 80, 0f, 0.08f, 0.08f, 0.75f); }
                stepT -= dt;                             // batida no chão
                if (stepT <= 0f)
                {
                    stepT = d == 3 ? 0.22f : 0.35f;
                    Fx.Ring(Pos, 0.3f, col, 12, 2.5f, 0.05f, 0.07f, 0.30f);
                    Sfx.Play(Snd.Click, 0.16f, 1.6f + Random.Range(-0.1f, 0.1f), 0f);
                }
                fxT -= dt;
                if (fxT <= 0f)
                {
                    fxT = 0.05f;
                    for (int k = 0; k < 2; k++)
                    {
                        // Two motes on opposite sides (k · π) orbit at 3, 5 or 9 radians per
                        // second depending on the style.
                        float a = ds * (d == 3 ? 9f : d == 0 ? 3f : 5f) + k * Mathf.PI;
                        float r = d == 2 ? 1.6f + Mathf.Sin(ds * 3f) * 0.4f
                                : d == 1 ? 1.2f : 1.4f;
                        float y = d == 0 ? 1.1f + Mathf.Sin(a) * 0.5f
                                : d == 3 ? 1.8f : 1.2f;
                        Fx.Mote(Pos + new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r),
                                Vector3.zero, Color.white, col, 0.14f, 0.35f);
                    }
                    if (d == 1 && Random.value < 0.30f)            // fagulhas quentes
                        Fx.Mote(Pos + Random.insideUnitSphere * 1.2f + Vector3.up,
                                Vector3.up * 0.5f, new Color(1f, 0.9f, 0.6f), col, 0.08f, 0.4f);
                    if (d == 2)                                    // folhas/poeira dançando
                        Fx.Mote(Pos + new Vector3(Random.Range(-2f, 2f), 0.3f, Random.Range(-2f, 2f)),
                                new Vector3(Random.Range(-1f, 1f), 0.6f, Random.Range(-1f, 1f)) * 3f,
                                Color.white, col, 0.06f, 0.5f);
                }
                pulseT -= dt;
                if (pulseT <= 0f)
                {
                    pulseT = 1f; pulse++;
                    // Read once per pulse. With pow 1.2 during a show the factor is 1.2 · 1.1 =
                    // 1.32, so frenesi gives 0.30 · 1.32 = 0.396 attack speed.
                    float mult = DanceMult;
                    AreaRing(Pos, DanceRadius, col);
                    foreach (var f in Allies(DanceRadius))
                    {
                        switch (d)
                        {
                            case 0: DanceGive(f, Fighter.BuffStat.Cdr, 0.25f * mult, col); break;
                            case 1: DanceGive(f, Fighter.BuffStat.Crit, 0.20f * mult, col); break;
                            case 2: DanceGive(f, Fighter.BuffStat.Move, 0.30f * mult, col); break;
                            default: DanceGive(f, Fighter.BuffStat.AtkSpd, 0.30f * mult, col); break;
                        }
                        FeetFx(f, col);
                    }
                    // Em show: estrela sobre o dançarino a cada três pulsos.
                    if (ShowTimeActive && pulse % 3 == 1)
                        Fx.Badge("icon:star",
                            Pos + Vector3.up * 3.2f,
                            new Color(1f, 0.85f, 0.3f), 1, false, 1.1f);
                }
                yield return null;
            }
        }

        /// <summary>
        /// The buff source label is the current dance name; the clamp maps -1 to index 0. Remote
        /// players get the stat as an int through RemoteSupport and apply it on their side, while
        /// local fighters are buffed directly; both use DanceBuffTime.
        /// </summary>
        void DanceGive(Fighter f, Fighter.BuffStat s, float v, Color c)
        {
            string src = danceNames[Mathf.Clamp(dance, 0, 3)];
            if (f.remotePlayer)      // remoto: aplicado do lado dele
            {
                RemoteSupport?.Invoke(f, (int)s, v, DanceBuffTime);
                return;
            }
            f.Buff(s, v, DanceBuffTime, src, c);
        }

        // ---------- Arremesso de ida e volta ----------
        IEnumerator Throw(Vector3 dir, float dist, float dmg)
        {
            // Separate sets let each fighter be hit once on the way out and once on the way back.
            var hitOut = new HashSet<Fighter>();
            var hitBack = new HashSet<Fighter>();
            Vector3 start = Pos + Vector3.up * 1.1f;
            // Each leg lasts 0.32 s.
            float t = 0f, dur = 0.32f;
            Vector3 p = start;
            var ring = ProjectileLook.Standalone(ProjStyle.Chakram, start, FxColor, 0.35f);
            // The finally block ends the projectile visual when both legs finish or the iterator
            // is disposed.
            try
            {
                while (t < dur)
                {
                    t += Time.deltaTime;
                    // Sine ease-out: fast at first, slowing near the turn. At t = 0.16 progress is
                    // sin(45°) ≈ 0.71, so a 7 m throw is about 4.95 m out.
                    p = start + dir * dist * Mathf.Sin(Mathf.Clamp01(t / dur) * Mathf.PI * 0.5f);
                    if (ring != null) ring.Move(p);
                    if (NetSync.Recording) Fx.Mote(p, Vector3.zero, Color.white, FxColor, 0.14f, 0.10f);
                    // Comparing set sizes shows impact effects only on frames where Radial added a
                    // new fighter.
                    int before = hitOut.Count;
                    Combat.Radial(owner, p, 0.9f, H(dmg, 0.15f), 3f, hitOut);
                    if (hitOut.Count > before) ProjectileLook.Impact(ProjStyle.Chakram, p, dir * 20f, FxColor, 0.35f);
                    yield return null;
                }
                // The return leg goes from the turn point to the owner's current position,
                // recomputed each frame, so it follows a moving owner; it deals 70% damage.
                t = 0f;
                Vector3 turn = p;
                while (t < dur)
                {
                    t += Time.deltaTime;
                    Vector3 back = Pos + Vector3.up * 1.1f;
                    // t / dur can pass 1 on the last frame; Vector3.Lerp clamps it, so the ring
                    // stops at the owner.
                    p = Vector3.Lerp(turn, back, t / dur);
                    if (ring != null) ring.Move(p);
                    if (NetSync.Recording) Fx.Mote(p, Vector3.zero, Color.white, FxColor, 0.14f, 0.10f);
                    int before = hitBack.Count;
                    Combat.Radial(owner, p, 0.9f, H(dmg * 0.7f, 0.1f), 2f, hitBack);
                    if (hitBack.Count > before) ProjectileLook.Impact(ProjStyle.Chakram, p, (back - turn) * 3f, FxColor, 0.35f);
                    yield return null;
                }
            }
            finally { if (ring != null) ring.End(); }
        }

        /// <summary>
        /// The third step (step == 2) throws 9 m for base damage 7 and recovers 0.3 s; other steps
        /// throw 7 m for 5 and recover 0.2 s. The throw runs on the owner, so it continues after
        /// this returns.
        /// </summary>
        protected override IEnumerator Basic(int step)
        {
            Vector3 aim = LockAim();
            owner.actionMove = 0.7f;
            owner.Pose(new Vector3(-80, -60, 0), new Vector3(-40, 20, 0), new Vector3(0, -20, 0), 50f);
            Sfx.Play(Snd.Wind, 0.6f, 1.4f, 0.06f);
            owner.StartCoroutine(Throw(aim, step == 2 ? 9f : 7f, step == 2 ? 7f : 5f));
            yield return W(step == 2 ? 0.3f : 0.2f);
        }

        /// <summary>
        /// Gives allies within 9 m +20% move speed for 6 s, then spins for 1.2 s. tick starts at 0,
        /// so a 2.4 m hit lands on the first frame and then every 0.15 s, about eight or nine hits.
        /// The null hit set lets the same target be hit on every tick.
        /// </summary>
        protected override IEnumerator Skill1()                // Dança das Lâminas
        {
            owner.actionMove = 0.9f;
            BuffAllies(9f, Fighter.BuffStat.Move, 0.2f, 6f, FxColor);
            float t = 0f, tick = 0f;
            while (t < 1.2f)
            {
                t += Time.deltaTime; tick -= Time.deltaTime;
                float ang = t * 18f;
                owner.facing = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                owner.Pose(new Vector3(-90, 90, 0), new Vector3(-90, -90, 0),
                           new Vector3(0, 0, Mathf.Sin(t * 12f) * 10f), 80f);
                for (int k = 0; k < 2; k++)
                {
                    float a = ang + k * Mathf.PI;
                    Fx.Mote(Pos + new Vector3(Mathf.Cos(a) * 1.8f, 1f, Mathf.Sin(a) * 1.8f),
                            Vector3.zero, Color.white, FxColor, 0.18f, 0.15f);
                }
                if (tick <= 0f) { tick = 0.15f; Combat.Radial(owner, Pos, 2.4f, H(4f, 0.12f), 3f, null); }
                yield return null;
            }
        }

        /// <summary>
        /// Three throws at -22°, 0° and +22°, each with its own hit sets, so one target in the
        /// overlap can be hit by more than one.
        /// </summary>
        protected override IEnumerator Skill2()                // Ricochete: leque de três
        {
            Vector3 aim = LockAim();
            owner.Pose(new Vector3(-90, -60, 0), new Vector3(-90, 60, 0), new Vector3(0, 0, 0), 50f);
            for (int i = -1; i <= 1; i++)
                owner.StartCoroutine(Throw(Quaternion.Euler(0, i * 22f, 0) * aim, 8f, 6f));
            Sfx.Play(Snd.Wind, 0.8f, 1.2f, 0.06f);
            yield return W(0.25f);
        }

        /// <summary>
        /// 0.3 s of invulnerability, a dash along the aim, then +30% move speed for 6 s to allies
        /// within 9 m.
        /// </summary>
        IEnumerator Step()                                     // Passo de Dança
        {
            Vector3 dir = LockAim();
            owner.invuln = 0.3f;
            owner.Dash(dir * 16f, 0.2f);
            owner.Pose(new Vector3(-120, 60, 0), new Vector3(-120, -60, 0), new Vector3(0, 0, 25), 60f);
            Fx.Afterimage(owner.model, FxColor, 0.3f, 0.8f, 0.7f);
            BuffAllies(9f, Fighter.BuffStat.Move, 0.3f, 6f, FxColor);
            Sfx.Play(Snd.Dash, 0.8f, 1.3f, 0.06f);
            yield return W(0.25f);
        }

        /// <summary>
        /// Gives allies within 12 m +50% haste and +25% move speed for 8 s, then spins for 2.5 s
        /// with six motes 60° apart on a 3.2 m circle, hitting within 3.6 m every 0.15 s, and ends
        /// with a 4.5 m blast.
        /// </summary>
        protected override IEnumerator Ultimate()              // Dança Celestial
        {
            owner.actionMove = 0.6f;
            BuffAllies(12f, Fighter.BuffStat.Haste, 0.5f, 8f, FxColor);
            BuffAllies(12f, Fighter.BuffStat.Move, 0.25f, 8f, FxColor);
            float t = 0f, tick = 0f;
            while (t < 2.5f)
            {
                t += Time.deltaTime; tick -= Time.deltaTime;
                float ang = t * 9f;
                // ang · 2 turns the facing at 18 radians per second.
                owner.facing = new Vector3(Mathf.Cos(ang * 2f), 0f, Mathf.Sin(ang * 2f));
                owner.Pose(new Vector3(-150, 80, 0), new Vector3(-150, -80, 0),
                           new Vector3(0, 0, Mathf.Sin(t * 8f) * 15f), 60f);
                for (int k = 0; k < 6; k++)
                {
                    float a = ang + k * Mathf.PI / 3f;
                    Fx.Mote(Pos + new Vector3(Mathf.Cos(a) * 3.2f, 1f + Mathf.Sin(t * 4f + k) * 0.3f,
                                              Mathf.Sin(a) * 3.2f),
                            Vector3.zero, Color.white, FxColor, 0.2f, 0.12f);
                }
                if (tick <= 0f) { tick = 0.15f; Combat.Radial(owner, Pos, 3.6f, H(5f, 0.15f), 4f, null); Sfx.Play(Snd.Slash, 0.4f, 1.4f, 0.06f); }
                yield return null;
            }
            Fx.Ring(Pos, 0.5f, FxColor, 56, 14f, 0.20f, 0.3f, 0.5f);
            Combat.Radial(owner, Pos, 4.5f, H(14f, 0.5f, 5f, true), 14f, null);
            yield return W(0.2f);
        }

        // ---------- Furacão de Lâminas (suprema de Chakram) ----------
        // Chakram vira um tornado por 8 s: puxa os inimigos próximos e os corta sem parar,
        // andando livre enquanto gira. Ao fim, dispara os 6 chakrams em seis direções e
        // eles voltam cortando de novo.
        const float StormTime = 8f, StormCut = 4.2f, StormPull = 9f;
        static readonly Color StormWind = new Color(0.78f, 1f, 0.95f);
        /// <summary>
        /// 0 during the tornado and when idle, 1 during the scatter and return phase; it is
        /// published through SupremeVisParam.
        /// </summary>
        byte chPhase;
        public override string SupremeName => "Furacão de Lâminas";
        public override string SupremeDesc =>
            "Você vira um tornado por 8 s, com seis chakrams girando em volta: os inimigos perto " +
            "são puxados para dentro e cortados sem parar, e você anda livre. No fim, os chakrams " +
            "se espalham em seis direções, cortando tudo, e voltam para as suas mãos cortando de novo.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => DanceRadius;
        /// <summary>
        /// Nonzero only while the supreme state is active.
        /// </summary>
        public override byte SupremeVis => SupremeActive ? (byte)14 : (byte)0;
        public override byte SupremeVisParam => chPhase;

        // Se a habilidade for interrompida, encerra o estado da suprema.
        IEnumerator StormWatch()
        {
            // Ends quietly once the supreme state is off; if the owner stops being Busy first, it
            // resets the phase and ends the state itself.
            while (SupremeActive)
            {
                if (!Busy) { chPhase = 0; EndSupremeState(); yield break; }
                yield return null;
            }
        }

        /// <summary>
        /// The tornado lasts up to 8 s while the owner is alive, the input is held and the state
        /// stays active. Phase 2 then runs line hits out and back. superArmor and lockFacing are
        /// switched on here and turned off at the end of phase 2.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            chPhase = 0;
            owner.superArmor = true;
            // Keeps any longer invulnerability the owner already has.
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0;
            // The state begins before StormWatch starts, so the watcher's loop sees SupremeActive
            // as true.
            BeginSupremeState(SupremeDuration);
            RunSide(StormWatch());
            // Read once; scales every hit in both phases.
            float pw = SupPower;
            owner.Pose(new Vector3(-90, 0, -80), new Vector3(-90, 0, 80), Vector3.zero, 50f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.3f, 0);
            Sfx.Play(Snd.Wind, 1.0f, 0.8f, 0);
            Fx.Pillar(Pos, FxColor, 16f, 1.6f, 0.8f);
            Fx.Ring(Pos, 0.4f, StormWind, 56, 14f, 0.15f, 0.3f, 0.6f);
            Fx.Burst(Pos + Vector3.up * 1.2f, Color.white, 20, 8f, 0.12f, 0.6f, -2, 1f, FxColor);
            Fx.Banner("FURACÃO DE LÂMINAS", "VOCÊ VIRA UM TORNADO  •  8 s", FxColor, 1.8f);
            owner.ShowEffect("Furacão de Lâminas", "tornado: puxa e corta tudo em volta  •  no fim: os chakrams se espalham e voltam", FxColor, 8f);
            owner.actionMove = 0.85f;
            owner.lockFacing = true;          // anda livre para onde mirar, girando

            // --- FASE 1: tornado (8 s) ---
            float t = 0f, cut = 0f, gust = 0f, yaw = 0f;
            const float Turn = 900f;          // giro rápido
            var hitCut = new HashSet<Fighter>();
            while (t < StormTime && owner != null && owner.IsAlive && Held && SupremeActive)
            {
                float dt = Time.deltaTime;
                t += dt;
                // 900° per second is two and a half turns per second.
                yaw += Turn * dt;
                owner.facing = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                owner.Pose(new Vector3(-90, 0, -80), new Vector3(-90, 0, 80), new Vector3(0, 0, Mathf.Sin(t * 6f) * 8f), 90f);
                // Puxa os inimigos próximos para dentro do tornado (exceto chefes e jogadores remotos).
                foreach (var f in Combat.Enemies(owner))
                {
                    if (f == null || !f.IsAlive || f.remotePlayer || f.isBoss) continue;
                    Vector3 to = Combat.Flat(Pos - f.transform.position);
                    float dist = to.magnitude;
                    // Only fighters between 1.2 m and 9 m away are pulled.
                    if (dist > StormPull || dist < 1.2f) continue;
                    // Inward strength goes from 3 near the center to 9 at the edge; at 4.5 m it is
                    // 6. Cross(up, dir) adds a constant sideways 3, giving the spiral.
                    f.AddPull(to / dist * Mathf.Lerp(3f, StormPull, dist / StormPull)
                              + Vector3.Cross(Vector3.up, to / dist) * 3f);   // sugado espiralado
                }
                cut -= dt;
                if (cut <= 0f)
                {
                    // Clearing the set every 0.22 s lets anyone within 4.2 m be hit again on each
                    // cut, about 36 cuts over 8 s.
                    cut = 0.22f; hitCut.Clear();
                    Combat.Radial(owner, Pos, StormCut, Combat.Hit(4.5f * pw, 0.12f, FxColor, 0f, false, false), 1f, hitCut);
                }
                gust -= dt;
                // Effects and sound only, every 0.9 s.
                if (gust <= 0f) { gust = 0.9f; Fx.Shockwave(Pos, StormCut, StormWind, 0.6f); Sfx.Play(Snd.Wind, 0.55f, Random.Range(0.8f, 1.1f), 0.06f); Sfx.Play(Snd.Slash, 0.4f, Random.Range(1.3f, 1.6f), 0.06f); }
                yield return null;
            }
            // Death, a missing owner or releasing the input ends the supreme here and skips phase
            // 2.
            if (owner == null || !owner.IsAlive || !Held)
            { chPhase = 0; EndSupremeState(); yield break; }

            // --- FASE 2: chakrams se espalham em 6 direções e voltam cortando tudo ---
            chPhase = 1;
            owner.actionMove = 0;
            owner.Pose(new Vector3(-80, 0, -100), new Vector3(-80, 0, 100), new Vector3(-6, 0, 0), 80f);
            Sfx.Play(Snd.Slash, 1.0f, 0.7f, 0);
            Sfx.Play(Snd.Wind, 1.0f, 1.2f, 0);
            Fx.Shockwave(Pos, 6f, FxColor, 1.4f);
            // Base angle from the flattened facing, falling back to world forward when the facing
            // is nearly vertical or zero.
            float yaw0 = Quaternion.LookRotation(Combat.Flat(owner.facing).sqrMagnitude > 0.01f ? Combat.Flat(owner.facing) : Vector3.forward).eulerAngles.y;
            // Fixed origin: the return lines start from these tips even if the owner moves.
            Vector3 from = Pos;
            var hitOut = new HashSet<Fighter>();
            // Six 12 m lines, 1.4 wide and 60° apart, share hitOut, so a fighter caught by two
            // lines is hit only once on the way out.
            for (int i = 0; i < 6; i++)       // ida: cada chakram corta uma linha de 12 m
            {
                Vector3 d = Quaternion.Euler(0f, yaw0 + i * 60f, 0f) * Vector3.forward;
                Fx.Lightning(from + Vector3.up * 1.2f, from + Vector3.up * 1.2f + d * 12f, StormWind, 0.16f, 1, 0.3f);
                Combat.Line(owner, from, d, 12f, 1.4f, Combat.Hit(15f * pw, 0.3f, FxColor, 2f, true, true), 7f, hitOut);
            }
            // Outward travel time before the tip effects, followed by a 0.25 s pause before the
            // return.
            yield return W(0.45f);
            for (int i = 0; i < 6; i++)       // eles chegam aos 12 m e param
            {
                Vector3 d = Quaternion.Euler(0f, yaw0 + i * 60f, 0f) * Vector3.forward;
                Vector3 tip = from + d * 12f + Vector3.up * 1.2f;
                Fx.Sparks(tip, -d, Color.white, 8, 12f, 0.6f, 0.2f);
                Fx.Burst(tip, FxColor, 6, 5f, 0.1f, 0.35f, 0, 0.6f);
            }
            Sfx.Play(Snd.Slash, 0.9f, 1.1f, 0.06f);
            yield return W(0.25f);
            var hitBack = new HashSet<Fighter>();
            for (int i = 0; i < 6; i++)       // volta: cortam até o dono
            {
                Vector3 d = Quaternion.Euler(0f, yaw0 + i * 60f, 0f) * Vector3.forward;
                Vector3 tip = from + d * 12f;
                // Each return line runs from its tip to the owner's current position and is
                // skipped when the owner stands within 0.5 m of the tip.
                Vector3 to = Combat.Flat(Pos - tip);
                float dist = to.magnitude;
                if (dist > 0.5f) Combat.Line(owner, tip, to / dist, dist, 1.4f,
                                      Combat.Hit(15f * pw, 0.3f, FxColor, 2f, true, true), 7f, hitBack);
                Fx.Lightning(tip + Vector3.up * 1.2f, Pos + Vector3.up * 1.2f, FxColor, 0.12f, 1, 0.25f);
            }
            yield return W(0.25f);
            Fx.Ring(Pos, 0.4f, FxColor, 48, 12f, 1.0f, 0.25f, 0.45f);
            Fx.Burst(Pos + Vector3.up * 1.2f, Color.white, 16, 6f, 0.1f, 0.4f, 0f, 1f, FxColor);
            Sfx.Play(Snd.Counter, 0.8f, 1.2f, 0.06f);
            // The phase and state are reset before facing and armor are released, and the final
            // pose and wait come last.
            chPhase = 0;
            EndSupremeState();
            owner.lockFacing = false;
            owner.superArmor = false;
            owner.Pose(new Vector3(-50, 0, -30), new Vector3(-50, 0, 30), Vector3.zero, 30f);
            yield return W(0.25f);
        }
    }
}
