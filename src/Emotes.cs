/*
 * Holds the fixed catalogue of 29 emotes and works out each one's pose procedurally from elapsed
 * time. The position of an entry in All is its id, and the same id selects its case in Eval, so
 * catalogue order and the switch must stay in step. Starter, Alive, RarityName and RarityColor
 * read the catalogue or its enum and change no state. Eval is a pure function of id and time: each
 * call builds a new frame, sets joint values from sines, clamps, smoothsteps and repeating cycles,
 * and reports false for unknown ids. Callers presumably check Alive for timed emotes and then
 * sample Eval each frame with the time since the emote started.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Catálogo de emotes e a animação por código de cada um (pose de cada junta no tempo).
    /// </summary>
    public static class Emotes
    {
        /// <summary>
        /// Same text as the unlock field of entries 19 to 28, so comparing an entry's unlock string
        /// with this constant picks out exactly those season-pass emotes.
        /// </summary>
        public const string SeasonPass = "Passe de Temporada";
        /// <summary>
        /// Equals the number of entries in All and the number of non-default cases in Eval (0 to
        /// 28); keep all three in step when adding an emote.
        /// </summary>
        public const int Count = 29;

        // 0-3 grátis · 4-16 loja · 17-18 conquistas · 19-28 passe de temporada
        public static readonly EmoteDef[] All = new EmoteDef[]
        {
            new EmoteDef { name = "Acenar", cmd = "acenar", icon = "hand", rarity = EmoteRarity.Comum, price = 0, dur = 2.6f, desc = "Um oi bem simpático." },
            new EmoteDef { name = "Comemorar", cmd = "comemorar", icon = "party", rarity = EmoteRarity.Comum, price = 0, dur = 2.8f, desc = "Pulos de alegria com confete." },
            new EmoteDef { name = "Dançar", cmd = "dancar", icon = "music", rarity = EmoteRarity.Comum, price = 0, dur = 0f, desc = "Aquele gingado clássico da taverna." },
            new EmoteDef { name = "Brindar", cmd = "brindar", icon = "mug", rarity = EmoteRarity.Comum, price = 0, dur = 2.6f, desc = "Levanta o copo: saúde!" },
            new EmoteDef { name = "Rir", cmd = "rir", icon = "laugh", rarity = EmoteRarity.Comum, price = 250, dur = 2.6f, desc = "Gargalhada de chorar." },
            new EmoteDef { name = "Aplaudir", cmd = "aplaudir", icon = "clap", rarity = EmoteRarity.Comum, price = 250, dur = 3f, desc = "Palmas para quem merece." },
            new EmoteDef { name = "Joinha", cmd = "joinha", icon = "thumb", rarity = EmoteRarity.Comum, price = 200, dur = 2.2f, desc = "Tudo certo por aqui!" },
            new EmoteDef { name = "Coração", cmd = "coracao", icon = "heart", rarity = EmoteRarity.Raro, price = 900, dur = 3f, desc = "Coração com as mãos e corações flutuando." },
            new EmoteDef { name = "Músculos", cmd = "musculos", icon = "muscle", rarity = EmoteRarity.Raro, price = 900, dur = 3f, desc = "Mostra quem treinou na arena." },
            new EmoteDef { name = "Dança do Robô", cmd = "robo", icon = "robot", rarity = EmoteRarity.Raro, price = 1500, dur = 0f, fullBody = true, desc = "Movimentos travados com faíscas elétricas." },
            new EmoteDef { name = "Dab", cmd = "dab", icon = "dab", rarity = EmoteRarity.Raro, price = 800, dur = 2.2f, desc = "O clássico. Sem explicação." },
            new EmoteDef { name = "Meditar", cmd = "meditar", icon = "lotus", rarity = EmoteRarity.Raro, price = 1800, dur = 0f, fullBody = true, desc = "Flutua de pernas cruzadas numa aura serena." },
            new EmoteDef { name = "Passinho do Funk", cmd = "funk", icon = "funk", rarity = EmoteRarity.Epico, price = 4500, dur = 0f, fullBody = true, desc = "Passinho brasileiro no grave, com ondas de som e notas." },
            new EmoteDef { name = "Plantar Bananeira", cmd = "bananeira", icon = "handstand", rarity = EmoteRarity.Epico, price = 4000, dur = 0f, fullBody = true, desc = "De ponta-cabeça, equilibrando nas mãos." },
            new EmoteDef { name = "Fogos de Artifício", cmd = "fogos", icon = "firework", rarity = EmoteRarity.Epico, price = 5000, dur = 4.5f, desc = "Aponta para o céu e solta fogos coloridos." },
            new EmoteDef { name = "Break Dance", cmd = "break", icon = "breakdance", rarity = EmoteRarity.Lendario, price = 12000, dur = 0f, fullBody = true, desc = "Toprock, giro de cabeça e moinho com rastro de arco-íris." },
            new EmoteDef { name = "Chuva de Ouro", cmd = "ouro", icon = "coin", rarity = EmoteRarity.Lendario, price = 15000, dur = 4.5f, desc = "Joga moedas de ouro para o alto. Ostentação pura." },
            new EmoteDef { name = "Solo Lendário", cmd = "solo", icon = "guitar", rarity = EmoteRarity.Lendario, price = 0, dur = 0f, fullBody = true, unlock = "Nota S no Difícil do Dedos Nervosos", desc = "Solo de guitarra imaginária pegando fogo." },
            new EmoteDef { name = "Coroa do Campeão", cmd = "coroa", icon = "crown", rarity = EmoteRarity.Lendario, price = 0, dur = 4.5f, unlock = "Chegar ao nível 50", desc = "Uma coroa de luz e raios dourados." },
            new EmoteDef { name = "Ritmo Neon", cmd = "neon", icon = "music", rarity = EmoteRarity.Lendario, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Socos para o alto, passos de lado, giro e pose apontando para o céu, sem perder o ritmo." },
            new EmoteDef { name = "Pulo Elétrico", cmd = "eletrico", icon = "party", rarity = EmoteRarity.Epico, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Pulos com chutes e braços abrindo e fechando, cheio de energia." },
            new EmoteDef { name = "Onda Cósmica", cmd = "onda", icon = "funk", rarity = EmoteRarity.Epico, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Uma onda que passa pelos braços e desce pelo corpo inteiro." },
            new EmoteDef { name = "Gingado Estelar", cmd = "gingado", icon = "firework", rarity = EmoteRarity.Lendario, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Passos deslizando no lugar, braços trocando rápido e um giro de efeito." },
            new EmoteDef { name = "Saudação Celeste", cmd = "saudacao", icon = "hand", rarity = EmoteRarity.Raro, price = 0, dur = 3.2f, unlock = "Passe de Temporada", desc = "Mão no peito, uma reverência e o braço abrindo num brilho azul-celeste." },
            new EmoteDef { name = "Pulo da Nuvem", cmd = "nuvem", icon = "party", rarity = EmoteRarity.Epico, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Agacha, salta bem alto e cai fofo numa nuvem que se desfaz." },
            new EmoteDef { name = "Asas Abertas", cmd = "asas", icon = "star", rarity = EmoteRarity.Lendario, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Abre os braços como asas, levita no ar e penas de luz douradas caem em volta." },
            new EmoteDef { name = "Trono das Nuvens", cmd = "trono", icon = "lotus", rarity = EmoteRarity.Epico, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Senta numa nuvem flutuando, de boa, olhando o mundo lá de cima." },
            new EmoteDef { name = "Dança do Dragão de Jade", cmd = "dragao", icon = "funk", rarity = EmoteRarity.Lendario, price = 0, dur = 0f, fullBody = true, unlock = "Passe de Temporada", desc = "Dança fluida com os braços ondulando enquanto um dragão de luz de jade sobe em espiral." },
            new EmoteDef { name = "Estrela Cadente", cmd = "estrela", icon = "firework", rarity = EmoteRarity.Epico, price = 0, dur = 3.6f, unlock = "Passe de Temporada", desc = "Aponta para o céu: uma estrela cai riscando o ar e explode em brilho ao seu lado." },
        };
        /// <summary>
        /// These must match the array positions of "Solo Lendário" (17) and "Coroa do Campeão"
        /// (18); reordering All without updating them points them at other emotes.
        /// </summary>
        public static int SoloId = 17, CrownId = 18;

        /// <summary>
        /// Returns true only for an in-range id whose entry is free and has no unlock condition.
        /// Checked against All, that is ids 0 to 3; ids 17 to 28 are also free but carry an unlock
        /// string, so they return false. Negative or too-large ids return false before All is
        /// indexed.
        /// </summary>
        public static bool Starter(int id) { return id >= 0 && id < All.Length && All[id].price == 0 && All[id].unlock == null; }

        /// <summary>
        /// Maps the enum to the Portuguese display name; any value not matched by the first three
        /// cases, Lendario included, falls to "Lendário".
        /// </summary>
        public static string RarityName(EmoteRarity r)
        { switch (r) { case EmoteRarity.Epico: return "Épico"; case EmoteRarity.Raro: return "Raro"; case EmoteRarity.Comum: return "Comum"; default: return "Lendário"; } }

        /// <summary>
        /// Gives each rarity its colour, with the same fallback as RarityName: anything that is not
        /// Epico, Raro or Comum gets the last colour.
        /// </summary>
        public static Color RarityColor(EmoteRarity r)
        { switch (r) { case EmoteRarity.Epico: return VoxelFactory.Hex("c46aff"); case EmoteRarity.Raro: return VoxelFactory.Hex("4aa8ff"); case EmoteRarity.Comum: return new Color(.82f, .86f, .92f); default: return VoxelFactory.Hex("ffb43a"); } }

        /// <summary>
        /// An emote with dur 0 or less is treated as looping and stays alive for any t. A timed one
        /// is alive only while t is below its duration. For example, Acenar has dur 2.6, so
        /// Alive(0, 2.5) is true and Alive(0, 2.6) is false. Out-of-range ids are never alive.
        /// </summary>
        public static bool Alive(int id, float t)
        { return id >= 0 && id < All.Length && (All[id].dur <= 0f || t < All[id].dur); }

        /// <summary>
        /// Short wrapper for Mathf.Sin. Arguments are in radians, so S(t * k) repeats every 2π/k
        /// seconds; for example S(t * 12) in Acenar cycles about every 0.52 s.
        /// </summary>
        static float S(float x) { return Mathf.Sin(x); }
        /// <summary>
        /// Snaps a value to the nearest multiple of step, giving the robot dance its stepped
        /// motion; e.g. SnapTo(52, 35) = round(1.49) * 35 = 35, and SnapTo(-60, 35) = -70.
        /// </summary>
        internal static float SnapTo(float a, float step) { return Mathf.Round(a / step) * step; }

        /// <summary>Timeline do emote: pose de cada junta no tempo t (segundos). false = emote inexistente.</summary>
        public static bool Eval(int id, float t, out EmoteFrame f)
        {
            // A new frame is built on every call, so nothing carries over between samples. Any
            // joint a case does not assign keeps whatever a fresh EmoteFrame holds. speed starts
            // at 18 and cases that need another value overwrite it.
            f = new EmoteFrame(); f.speed = 18f;
            // A ramp from 0 at t = 0 to 1 at t = 1/3 s, used by Joinha and Dab to ease their pose
            // in instead of snapping to it.
            float intro = Mathf.Clamp01(t * 3f);

            switch (id)
            {
                // The right arm is held high and its third component swings 20 ± 25, between -5
                // and 45. The head tilts at half the wave frequency.
                case 0: // Acenar — oi!
                    f.armR = new Vector3(-150f, 0f, 20f + S(t * 12f) * 25f);
                    f.armL = new Vector3(-5f, 0f, -8f);
                    f.head = new Vector3(-6f, 0f, S(t * 6f) * 6f);
                    break;

                case 1: // Comemorar — pulos com socos
                    {
                        // Taking the absolute value of the sine gives a bounce that always lands
                        // on 0 and peaks at 1 twice per sine period, about every 0.39 s. That
                        // drives the jump height (hipY up to 0.12), the knee bend and the arms
                        // moving from -165 to -150.
                        float b = Mathf.Abs(S(t * 8f));
                        f.armR = new Vector3(-165f + b * 15f, 0f, 25f);
                        f.armL = new Vector3(-165f + b * 15f, 0f, -25f);
                        f.torso = new Vector3(-8f * b, 0f, 0f);
                        f.hipY = b * 0.12f;
                        f.legL = new Vector3(-10f * b, 0f, -6f);
                        f.legR = new Vector3(-10f * b, 0f, 6f);
                        break;
                    }

                case 2: // Dançar — gingado do salão da taverna
                    {
                        // One shared sway drives everything. The arms move in opposite directions
                        // (-90 ± 50), the legs mirror each other, and hipY dips by up to 0.05 at
                        // each extreme of the sway, when |w| = 1.
                        float w = S(t * 7f);                         // -1..1 lateral
                        f.armR = new Vector3(-90f + w * 50f, 0f, 30f);
                        f.armL = new Vector3(-90f - w * 50f, 0f, -30f);
                        f.torso = new Vector3(0f, w * 25f, w * 10f);
                        f.legL = new Vector3(w * 15f, 0f, -6f);
                        f.legR = new Vector3(-w * 15f, 0f, 6f);
                        f.hipY = -Mathf.Abs(w) * 0.05f;
                        f.speed = 16f;
                        break;
                    }

                case 3: // Brindar — levanta a caneca e bebe
                    {
                        // Reaches 1 at t = 0.5 s and stays there, so the mug arm lerps from -30 to
                        // -160 in the first half second and then holds.
                        float up = Mathf.Clamp01(t * 2f);
                        f.armR = new Vector3(Mathf.Lerp(-30f, -160f, up), 0f, 15f);
                        f.armL = new Vector3(-5f, 0f, -8f);
                        f.torso = new Vector3(-6f * up, 0f, 0f);
                        break;
                    }

                case 4: // Rir — gargalhada de corpo todo
                    {
                        // A fast 16 rad/s shake, about 2.5 shakes per second, adds small jolts to
                        // the torso, head and hip height on top of a fixed forward hunch (torso
                        // 14, head -22).
                        float jog = S(t * 16f);
                        f.armR = new Vector3(-35f, 0f, -25f);
                        f.armL = new Vector3(-35f, 0f, 25f);
                        f.torso = new Vector3(14f + jog * 7f, 0f, S(t * 5f) * 4f);
                        f.head = new Vector3(-22f + jog * 8f, 0f, 0f);
                        f.hipY = -0.02f + jog * 0.015f;
                        f.speed = 26f;
                        break;
                    }

                case 5: // Aplaudir
                    {
                        // Like the other absolute-sine cases, this gives a pulse from 0 to 1. The
                        // arms' third component goes out to ±32 and back to ±12 on each clap,
                        // mirrored so the hands meet.
                        float c = Mathf.Abs(S(t * 13f));
                        f.armR = new Vector3(-78f, 0f, -12f - c * 20f);
                        f.armL = new Vector3(-78f, 0f, 12f + c * 20f);
                        f.torso = new Vector3(-3f, 0f, 0f);
                        f.head = new Vector3(-6f, 0f, 0f);
                        f.speed = 30f;
                        break;
                    }

                case 6: // Joinha
                    // The arm pose is fixed from the first frame; only the torso turn and head
                    // tilt use intro, so the body settles into the pose over the first third of a
                    // second.
                    f.armR = new Vector3(-88f, -10f, 8f);
                    f.armL = new Vector3(-8f, 0f, -8f);
                    f.torso = new Vector3(-4f, -12f * intro, 0f);
                    f.head = new Vector3(-4f, 0f, -10f * intro);
                    break;

                case 7: // Coração com as mãos
                    {
                        // A small ±4 pulse on both raised arms mimics a heartbeat. The torso and
                        // head share a slower 2.5 rad/s sway.
                        float beat = S(t * 5f) * 4f;
                        f.armR = new Vector3(-162f + beat, 0f, -38f);
                        f.armL = new Vector3(-162f + beat, 0f, 38f);
                        f.torso = new Vector3(-6f, 0f, S(t * 2.5f) * 6f);
                        f.head = new Vector3(-8f, 0f, S(t * 2.5f) * 8f);
                        break;
                    }

                case 8: // Músculos
                    {
                        // The flex pulse (0 to 1) lowers both arms by up to 20 and drops hipY by
                        // up to 0.06 together. The torso twist runs on its own slower sine.
                        float f2 = Mathf.Abs(S(t * 4f));
                        f.armR = new Vector3(-150f + f2 * 20f, 0f, 75f);
                        f.armL = new Vector3(-150f + f2 * 20f, 0f, -75f);
                        f.torso = new Vector3(-10f + f2 * 6f, S(t * 2f) * 15f, 0f);
                        f.legL = new Vector3(0f, 0f, -14f);
                        f.legR = new Vector3(0f, 0f, 14f);
                        f.hipY = -f2 * 0.06f;
                        break;
                    }

                case 9: // Dança do Robô — junta por junta, trava a cada poucos graus
                    {
                        // Each sine is snapped to coarse steps so the joints jump between held
                        // positions. The arms can only be at -70, -35, 0, 35 or 70 offsets; for
                        // example sin = 0.6 gives 42, which snaps to 35. The 1.6 rad offset keeps
                        // the two arms out of phase.
                        float lw = SnapTo(S(t * 3f) * 70f, 35f);
                        float rw = SnapTo(S(t * 3f + 1.6f) * 70f, 35f);
                        // The head value uses 20-unit steps, giving -40, -20, 0, 20 or 40. The
                        // head is set to its negative, so it turns against the torso and the face
                        // stays roughly forward.
                        float hd = SnapTo(S(t * 1.5f) * 40f, 20f);
                        f.armR = new Vector3(-90f + lw, 0f, 10f);
                        f.armL = new Vector3(-90f + rw, 0f, -10f);
                        f.torso = new Vector3(0f, hd, 0f);
                        f.head = new Vector3(0f, -hd, 0f);
                        // Rounding the raw sine leaves only -1, 0 or 1, so the legs jump between
                        // -20, 0 and 20 instead of swinging smoothly.
                        float st = SnapTo(S(t * 3f), 1f);
                        f.legL = new Vector3(st * 20f, 0f, -4f);
                        f.legR = new Vector3(-st * 20f, 0f, 4f);
                        f.speed = 40f;
                        break;
                    }

                case 10: // Dab
                    // Every angle except the base arm lifts is multiplied by intro, so the dab
                    // leans in over the first third of a second and then freezes.
                    f.armR = new Vector3(-138f, 0f, 48f * intro);
                    f.armL = new Vector3(-92f, 0f, 62f * intro);
                    f.torso = new Vector3(10f * intro, 0f, 14f * intro);
                    f.head = new Vector3(32f * intro, 0f, 24f * intro);
                    f.speed = 26f;
                    break;

                case 11: // Meditar — senta de pernas cruzadas e flutua
                    {
                        // SmoothStep over Clamp01(t * 0.8) eases from 0 to 1 between t = 0 and t =
                        // 1.25 s. The legs and arms are set fully crossed from the start, and only
                        // the height is eased.
                        float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 0.8f));
                        f.legL = new Vector3(-88f, -30f, -38f);
                        f.legR = new Vector3(-88f, 30f, 38f);
                        f.armR = new Vector3(-34f, 0f, 34f);
                        f.armL = new Vector3(-34f, 0f, -34f);
                        f.torso = new Vector3(-2f, 0f, 0f);
                        f.head = new Vector3(6f, 0f, 0f);
                        // hipY starts at -0.55 (seated on the ground, e = 0) and rises to 0.10
                        // plus a ±0.09 bob once e = 1. The float therefore settles between 0.01
                        // and 0.19.
                        f.hipY = -0.55f + e * (0.65f + S(t * 1.6f) * 0.09f);
                        f.speed = 8f;
                        break;
                    }

                case 12: // Passinho do Funk — gingado brasileiro no grave
                    {
                        // ph is a beat phase in radians, so S(ph * 0.5) = sin(2.133·π·t) completes
                        // half a wave per step. Each step lasts 1/2.133 ≈ 0.47 s.
                        float ph = t * 2.133f * Mathf.PI * 2f;       // batida do passo
                        float body = Mathf.Abs(S(ph * 0.5f));        // 0..1 batida forte
                        float sh = S(ph * 0.5f);
                        // Repeat(t * 2.133, 2) < 1 flips every 0.47 s, at the same moments body
                        // returns to 0. The leg that bends therefore switches sides while both
                        // legs are at rest, with no visible jump.
                        bool rightStep = Mathf.Repeat(t * 2.133f, 2f) < 1f;
                        f.legL = rightStep ? new Vector3(-28f * body, 0f, -10f - 22f * body) : new Vector3(12f * body, 0f, -6f);
                        f.legR = rightStep ? new Vector3(12f * body, 0f, 6f) : new Vector3(-28f * body, 0f, 10f + 22f * body);
                        f.hipY = -0.1f * body;
                        f.hips = new Vector3(0f, sh * 18f, 0f);
                        f.torso = new Vector3(8f + body * 10f, -sh * 14f, sh * 10f);
                        f.armR = new Vector3(-70f - body * 50f, 0f, 28f + sh * 18f);
                        // The left arm uses (1 - body) where the right uses body, so one arm is at
                        // the top while the other is at the bottom.
                        f.armL = new Vector3(-70f - (1f - body) * 50f, 0f, -28f + sh * 18f);
                        f.head = new Vector3(-6f + body * 10f, sh * 10f, 0f);
                        f.speed = 28f;
                        break;
                    }

                case 13: // Plantar Bananeira — vira de ponta-cabeça e equilibra nas mãos
                    {
                        // enter eases from 0 to 1 over about 0.71 s (1 / 1.4). The hip rotation's
                        // third component goes to 180 to turn the body upside down, and hipY rises
                        // to 0.46 so it rests on the raised arms.
                        float enter = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 1.4f));
                        // The wobble is multiplied by enter, so no balance sway appears until the
                        // flip is under way. The legs then rock ±7 in opposite directions, with
                        // their own slower spread jitter.
                        float roll = S(t * 2.2f) * 7f * enter;
                        f.hips = new Vector3(roll * 0.4f, 0f, 180f * enter);    // de ponta-cabeça
                        f.hipY = 0.46f * enter;
                        f.armR = new Vector3(-180f * enter, 0f, 14f);
                        f.armL = new Vector3(-180f * enter, 0f, -14f);
                        f.legL = new Vector3(roll, 0f, -10f - 12f * enter + S(t * 3.1f) * 6f);
                        f.legR = new Vector3(-roll, 0f, 10f + 12f * enter + S(t * 2.7f) * 6f);
                        f.head = new Vector3(-20f * enter, 0f, 0f);
                        f.speed = 12f;
                        break;
                    }

                case 14: // Fogos de Artifício — aponta para o céu
                    {
                        // |sin| gives a recoil pulse: the pointing arm drops from -172 by up to 8
                        // roughly 2.2 times per second, as if launching each rocket.
                        float aim = Mathf.Abs(S(t * 3.5f));
                        f.armR = new Vector3(-172f + aim * 8f, 0f, 12f);
                        f.armL = new Vector3(-40f, 0f, -20f);
                        f.torso = new Vector3(-12f, 0f, 0f);
                        f.head = new Vector3(-28f, 0f, 0f);
                        break;
                    }

                case 15: // Break Dance — toprock, giro de cabeça e moinho
                    {
                        // The breakdance loops every 7 s: toprock for 0 to 2 s, head spin for 2 to
                        // 4.6 s, windmill for 4.6 to 7 s. The branches below are chosen by this
                        // local time.
                        float cyc = Mathf.Repeat(t, 7f);
                        if (cyc < 2f) // toprock
                        {
                            float sw = S(cyc * 7f);
                            // Max(0, sw) lifts the left leg only during the positive half of the
                            // wave and Max(0, -sw) lifts the right during the negative half, so
                            // the feet alternate.
                            f.legL = new Vector3(-30f * Mathf.Max(0f, sw), 0f, -8f);
                            f.legR = new Vector3(-30f * Mathf.Max(0f, -sw), 0f, 8f);
                            f.armR = new Vector3(-60f, 0f, -30f + sw * 30f);
                            f.armL = new Vector3(-60f, 0f, 30f + sw * 30f);
                            f.torso = new Vector3(14f, sw * 25f, 0f);
                            f.hipY = -Mathf.Abs(sw) * 0.08f;
                            f.speed = 22f;
                        }
                        else if (cyc < 4.6f) // giro de cabeça
                        {
                            // e eases in over the first third of a second of the phase, flipping
                            // the hips to 180 and raising hipY to 0.32.
                            float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((cyc - 2f) * 3f));
                            // The spin grows by 900 per second, 2.5 turns a second, and is scaled
                            // by e. By the end of the phase it reaches 2.6 s × 900 = 2340, six and
                            // a half turns.
                            float spin = (cyc - 2f) * 900f;
                            f.hips = new Vector3(0f, spin * e, 180f * e);
                            f.hipY = 0.32f * e;
                            f.legL = new Vector3(0f, 0f, -38f * e);
                            f.legR = new Vector3(0f, 0f, 38f * e);
                            f.armR = new Vector3(-150f * e, 0f, 70f * e);
                            f.armL = new Vector3(-150f * e, 0f, -70f * e);
                            f.speed = 60f;
                        }
                        else // moinho
                        {
                            // A product of two ramps. It rises over the first 1/3 s of the
                            // windmill and falls over the last 0.4 s (7 - cyc) × 2.5, so the pose
                            // is back near neutral when the cycle wraps to toprock.
                            float e = Mathf.Clamp01((cyc - 4.6f) * 3f) * Mathf.Clamp01((7f - cyc) * 2.5f);
                            // The windmill spins 640 per second, slower than the head spin. The
                            // kick sine scissors the legs in opposite directions.
                            float spin = (cyc - 4.6f) * 640f;
                            float kick = S((cyc - 4.6f) * 10f);
                            f.hips = new Vector3(78f * e, spin * e, 0f);
                            f.hipY = -0.52f * e;
                            f.legL = new Vector3(kick * 30f, 0f, -55f * e);
                            f.legR = new Vector3(-kick * 30f, 0f, 55f * e);
                            f.armR = new Vector3(-90f * e, 0f, 80f * e);
                            f.armL = new Vector3(-10f, 0f, -60f * e);
                            f.speed = 50f;
                        }
                        break;
                    }

                case 16: // Chuva de Ouro — braços alternando, jogando moedas pra cima
                    {
                        // The arms alternate: at strumC = 1 the right arm is at its highest (-150)
                        // and the left at its base (-100), and at 0 the reverse. Each arm flicks
                        // up once per half period of the 9 rad/s sine.
                        float strumC = Mathf.Abs(S(t * 9f));
                        f.armR = new Vector3(-110f - strumC * 40f, 0f, 18f);
                        f.armL = new Vector3(-100f - (1f - strumC) * 40f, 0f, -18f);
                        f.torso = new Vector3(-8f, S(t * 3f) * 10f, 0f);
                        f.head = new Vector3(-12f, 0f, 0f);
                        f.speed = 26f;
                        break;
                    }

                case 17: // Solo Lendário — guitarra imaginária
                    {
                        // The strumming hand swings ±22 at 18 rad/s, about 2.9 strums per second,
                        // while the neck hand stays fixed.
                        float strum = S(t * 18f);                   // palhetada
                        float bob = Mathf.Abs(S(t * 4.2f));
                        // lean is 1 only during the last 2 s of each 6 s loop (Repeat > 4). During
                        // that window the player leans back, the head snaps to -30, and hipY drops
                        // by a further 0.12.
                        float lean = Mathf.Repeat(t, 6f) > 4f ? 1f : 0f;
                        f.armL = new Vector3(-70f, -20f, -38f);
                        f.armR = new Vector3(-42f + strum * 22f, 0f, -14f);
                        f.torso = new Vector3(Mathf.Lerp(4f, -26f, lean) + bob * 6f, -12f, 0f);
                        // The conditional covers the whole expression: when leaning the head is
                        // -30; otherwise it is 14 plus a headbang of up to 26.
                        f.head = new Vector3(lean > 0f ? -30f : 14f + bob * 26f, 0f, 0f);
                        f.legL = new Vector3(-12f, 0f, -16f);
                        f.legR = new Vector3(8f, 0f, 16f + lean * 10f);
                        f.hipY = -0.08f - lean * 0.12f;
                        f.speed = 30f;
                        break;
                    }

                case 18: // Coroa do Campeão — braços erguidos
                    {
                        float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 1.5f));
                        f.armR = new Vector3(-155f * e, 0f, 40f);
                        f.armL = new Vector3(-155f * e, 0f, -40f);
                        f.torso = new Vector3(-10f * e, 0f, 0f);
                        f.head = new Vector3(-16f * e, 0f, 0f);
                        f.hipY = 0.05f * e;
                        break;
                    }

                case 19: // Ritmo Neon — socos para o alto, passos de lado, giro e pose final
                    {
                        // ph counts beats at about 2.17 per second. One routine is 8 beats (about
                        // 3.7 s), split by cyc: 0–4 punches and side steps, 4–6 arm waves, 6–7
                        // spin, 7–8 pointing pose.
                        float ph = t * 2.1666667f;
                        float cyc = Mathf.Repeat(ph, 8f);
                        // pop rises from 0 to 1 and back to 0 within each beat, so every punch and
                        // step starts and ends at rest.
                        float pop = Mathf.Sin(Mathf.Repeat(ph, 1f) * Mathf.PI);
                        // Alternates each beat. On even beats the right arm punches and the left
                        // leg lifts; on odd beats the left arm and right leg do.
                        bool leftActive = Mathf.FloorToInt(ph) % 2 == 0;
                        if (cyc < 4f)
                        {
                            // sb is +1 for the first two beats and -1 for the next two, swinging
                            // the hips, torso and head to one side and then the other.
                            float sb = cyc < 2f ? 1f : -1f;
                            f.hips = new Vector3(0f, sb * 20f, 0f);
                            f.armR = leftActive ? new Vector3(-170f + (1f - pop) * 60f, 0f, 20f) : new Vector3(-60f, 0f, 30f);
                            f.armL = leftActive ? new Vector3(-60f, 0f, -30f) : new Vector3(-170f + (1f - pop) * 60f, 0f, -20f);
                            f.legL = new Vector3(-22f * (leftActive ? pop : 0f), 0f, -8f - 8f * sb);
                            f.legR = new Vector3(-22f * (leftActive ? 0f : pop), 0f, 8f - 8f * sb);
                            f.torso = new Vector3(6f, -sb * 10f, sb * 8f * pop);
                            f.head = new Vector3(-4f + pop * 8f, sb * 12f, 0f);
                            f.hipY = -0.08f * pop;
                        }
                        else if (cyc < 6f)
                        {
                            // Two beats map to 0..2π. The arms use twice that frequency, and the
                            // left arm lags by 1.2 rad so the wave passes from one arm to the
                            // other.
                            float up = (cyc - 4f) * Mathf.PI;                    // 0..2π
                            f.armR = new Vector3(-90f + Mathf.Sin(up * 2f) * 35f, 0f, 80f);   // ondas de braços
                            f.armL = new Vector3(-90f + Mathf.Sin(up * 2f + 1.2f) * 35f, 0f, -80f);
                            f.torso = new Vector3(Mathf.Sin(up * 2f + 0.6f) * 8f, 0f, Mathf.Sin(up) * 10f);
                            f.hipY = -0.06f * Mathf.Abs(Mathf.Sin(up * 2f));
                            f.legL = new Vector3(0f, 0f, -10f);
                            f.legR = new Vector3(0f, 0f, 10f);
                        }
                        else if (cyc < 7f)
                        {
                            // top goes from 0 to 1 over one beat, so the hips make exactly one
                            // full 360 turn. A half-sine hop and a right-knee lift peak at
                            // mid-spin.
                            float top = cyc - 6f;
                            f.hips = new Vector3(0f, top * 360f, 0f);
                            f.armR = new Vector3(-90f, 0f, 70f);
                            f.armL = new Vector3(-90f, 0f, -70f);
                            f.hipY = 0.12f * Mathf.Sin(top * Mathf.PI);
                            f.legL = new Vector3(-10f, 0f, -4f);
                            f.legR = new Vector3(-30f * Mathf.Sin(top * Mathf.PI), 0f, 4f);
                        }
                        else // pose apontando para o céu
                        {
                            // t2 reaches 1 a third of the way into the final beat, and the pose
                            // then holds until the routine wraps back to cyc = 0.
                            float t2 = Mathf.Clamp01((cyc - 7f) * 3f);
                            f.armR = new Vector3(-170f * t2, 0f, 25f);
                            f.armL = new Vector3(10f, 0f, -35f * t2);
                            f.torso = new Vector3(-10f * t2, 15f * t2, 0f);
                            f.head = new Vector3(-22f * t2, 10f * t2, 0f);
                            f.legL = new Vector3(0f, 0f, -16f * t2);
                            f.legR = new Vector3(0f, 0f, 16f * t2);
                        }
                        f.speed = 30f;
                        break;
                    }

                case 20: // Pulo Elétrico — pulos com chutes e braços abrindo e fechando
                    {
                        // Beats at 2.3 per second. pop arcs from 0 to 1 and back within each beat
                        // and drives the jump height (hipY up to 0.22).
                        float cph = t * 2.3f;
                        float pop = Mathf.Sin(Mathf.Repeat(cph, 1f) * Mathf.PI);
                        int cyc = Mathf.FloorToInt(cph) % 4;
                        // On even beats pulse follows pop, so the limbs open mid-beat. On odd
                        // beats it is 1 - pop, so the limbs start open and close mid-beat.
                        float pulse = (Mathf.FloorToInt(cph) & 1) == 0 ? pop : (1f - pop);
                        f.hipY = 0.22f * pop;                            // corpo sobe/desce
                        f.armR = new Vector3(-30f - 140f * pulse, 0f, 30f + 40f * pulse);
                        f.armL = new Vector3(-30f - 140f * pulse, 0f, -30f - 40f * pulse);
                        f.legL = new Vector3(0f, 0f, -6f - 22f * pulse);
                        f.legR = new Vector3(0f, 0f, 6f + 22f * pulse);
                        // Every fourth beat (beat index % 4 == 3) overrides the spread: the right
                        // leg kicks forward to -75 at the top of the jump and the arms hold out
                        // sideways.
                        if (cyc == 3)
                        {
                            f.legR = new Vector3(-75f * pop, 0f, 6f);
                            f.armR = new Vector3(-90f, 0f, 60f);
                            f.armL = new Vector3(-90f, 0f, -60f);
                        }
                        f.torso = new Vector3(-6f * pop, 0f, 0f);
                        f.head = new Vector3(-10f * pop, 0f, 0f);
                        f.speed = 34f;
                        break;
                    }

                case 21: // Onda Cósmica — onda pelos braços e pelo corpo
                    {
                        // A single phase drives every joint. Each joint lags by a growing offset:
                        // right arm 0, torso and head 1.1, left arm 2.2, hips 3, height 3.3, legs
                        // 3.6 rad. Each joint reaches its peak a little after the one before it.
                        float ph = t * 3.2f;
                        float cyc = Mathf.Sin(ph);
                        float pop = Mathf.Sin(ph - 1.1f);
                        float sub = Mathf.Sin(ph - 2.2f);
                        f.armR = new Vector3(-90f + cyc * 25f, cyc * 15f, 85f + cyc * 10f);      // braços abrem
                        f.armL = new Vector3(-90f + sub * 25f, sub * 15f, -85f - sub * 10f);
                        f.torso = new Vector3(pop * 10f, 0f, pop * 6f);                          // corpo virando ciclicamente
                        f.head = new Vector3(-pop * 8f, 0f, pop * 10f);
                        f.hips = new Vector3(Mathf.Sin(ph - 3f) * 8f, 0f, 0f);                   // quadril acompanhando
                        // 0.5 + 0.5 × sin maps to 0..1, so hipY moves between 0 and -0.08 and
                        // never rises above standing height.
                        f.hipY = -0.08f * (0.5f + 0.5f * Mathf.Sin(ph - 3.3f));                  // corpo desce/sobe
                        f.legL = new Vector3(Mathf.Sin(ph - 3.6f) * 10f, 0f, -10f);             // pernas juntinhas,
                        f.legR = new Vector3(Mathf.Sin(ph - 3.6f) * 10f, 0f, 10f);              // balanço sutil
                        f.speed = 20f;
                        break;
                    }

                case 22: // Gingado Estelar — passo lateral no lugar, troca de braços e giro
                    {
                        // ot loops every 6 s. The first 5 s are the sway; the last second is the
                        // spin.
                        float ot = Mathf.Repeat(t, 6f);
                        float ph = t * 4.4f;
                        float sway = Mathf.Sin(ph);
                        float sway2 = Mathf.Sin(ph * 2f);
                        if (ot < 5f) // balanço + bounce
                        {
                            // The active leg steps forward by up to -30 on its half of the sway
                            // and kicks back slightly (+10) on the other half. The two legs mirror
                            // each other.
                            f.legL = new Vector3(-30f * Mathf.Max(0f, sway) + 10f * Mathf.Max(0f, -sway), 0f, -6f);
                            f.legR = new Vector3(-30f * Mathf.Max(0f, -sway) + 10f * Mathf.Max(0f, sway), 0f, 6f);
                            // sway2 has double the frequency, so the body dips, by up to a further
                            // 0.05, twice per sway cycle.
                            f.hipY = -0.05f - 0.05f * Mathf.Abs(sway2);
                            f.armR = new Vector3(-80f + sway * 45f, 0f, 22f);
                            f.armL = new Vector3(-80f - sway * 45f, 0f, -22f);
                            f.torso = new Vector3(10f, sway * 12f, 0f);
                            f.head = new Vector3(-4f, -sway * 8f, 0f);
                        }
                        else // giro de efeito
                        {
                            // zt goes from 0 to 1 over the final second. The hips turn 720, two
                            // full turns, while the right knee and hipY rise on a half-sine.
                            float zt = ot - 5f;
                            f.hips = new Vector3(0f, zt * 720f, 0f);
                            f.armR = new Vector3(-160f, 0f, 30f);
                            f.armL = new Vector3(-20f, 0f, -60f);
                            f.legR = new Vector3(-40f * Mathf.Sin(zt * Mathf.PI), 0f, 10f);
                            f.hipY = 0.1f * Mathf.Sin(zt * Mathf.PI);
                        }
                        f.speed = 32f;
                        break;
                    }

                case 23: // Saudação Celeste — mão no peito, reverência e braço abrindo
                    {
                        // Two eased ramps: e completes in the first 0.5 s (hand to chest and bow),
                        // and w2 starts at t = 1.2 and completes about 0.45 s later (arm opening).
                        float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 2f));
                        float w2 = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 1.2f) * 2.2f));
                        // Lerping between the two arm vectors with w2 blends the hand-on-chest
                        // pose into the open arm. Terms scaled by (1 - w2) fade the bow out over
                        // the same window, so the torso goes from 22 forward to -4.
                        f.armR = Vector3.Lerp(new Vector3(-60f * e, 0f, -40f * e), new Vector3(-100f, 0f, 70f), w2);
                        f.armL = new Vector3(-6f, 0f, -10f);
                        f.torso = new Vector3(22f * e * (1f - w2) - 4f * w2, 0f, 0f);
                        f.head = new Vector3(14f * e * (1f - w2) - 10f * w2, 0f, 0f);
                        f.legL = new Vector3(14f * e * (1f - w2), 0f, -4f);
                        f.speed = 16f;
                        break;
                    }

                case 24: // Pulo da Nuvem — agacha, salta alto e cai
                    {
                        // A 1.8 s loop: crouch for 0 to 0.35 s, jump for 0.35 to 1.2 s, landing
                        // recovery for the last 0.6 s.
                        float cyc = Mathf.Repeat(t, 1.8f);
                        if (cyc < 0.35f) // agacha
                        {
                            // a is a linear 0→1 over the crouch. hipY sinks to -0.16 and the torso
                            // bends forward to 22.
                            float a = cyc / 0.35f;
                            f.hipY = -0.16f * a;
                            f.torso = new Vector3(22f * a, 0f, 0f);
                            f.armR = new Vector3(30f * a, 0f, 20f);
                            f.armL = new Vector3(30f * a, 0f, -20f);
                            f.legL = new Vector3(-30f * a, 0f, -6f);
                            f.legR = new Vector3(-30f * a, 0f, 6f);
                        }
                        else if (cyc < 1.2f) // salto
                        {
                            // A half-sine over the 0.85 s airborne window, so the jump peaks at
                            // hipY 0.95 halfway through and returns to 0.
                            float a = Mathf.Sin((cyc - 0.35f) / 0.85f * Mathf.PI);
                            f.hipY = 0.95f * a;
                            f.armR = new Vector3(-170f, 0f, 30f + 10f * a);
                            f.armL = new Vector3(-170f, 0f, -30f - 10f * a);
                            f.legL = new Vector3(-45f * a, 0f, -6f);
                            f.legR = new Vector3(-45f * a, 0f, 6f);
                            f.torso = new Vector3(-10f * a, 0f, 0f);
                            f.head = new Vector3(-15f * a, 0f, 0f);
                        }
                        else // aterrissa e se recompõe
                        {
                            // a falls linearly from 1 to 0, fading out a small squash. Each
                            // landing term is scaled by a, so the pose reaches neutral at the end
                            // of the loop, where the crouch starts from 0 again.
                            float a = 1f - (cyc - 1.2f) / 0.6f;
                            f.hipY = -0.1f * a;
                            f.torso = new Vector3(12f * a, 0f, 0f);
                            f.armR = new Vector3(-40f * a, 0f, 40f * a);
                            f.armL = new Vector3(-40f * a, 0f, -40f * a);
                            f.legL = new Vector3(-20f * a, 0f, -8f);
                            f.legR = new Vector3(-20f * a, 0f, 8f);
                        }
                        f.speed = 30f;
                        break;
                    }

                case 25: // Asas Abertas — braços como asas, levitando
                    {
                        // e eases over about 0.83 s (1 / 1.2). The body rises to hipY 0.35, plus a
                        // ±0.05 hover.
                        float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 1.2f));
                        float bal = Mathf.Sin(t * 2.4f);
                        f.hipY = 0.35f * e + 0.05f * Mathf.Sin(t * 1.6f);
                        // The arms spread to ±70 and flap by ±22 on a shared sine. The left uses
                        // the negated value, so both wings rise and fall together.
                        f.armR = new Vector3(-12f + bal * 8f, 0f, 70f + bal * 22f);
                        f.armL = new Vector3(-12f + bal * 8f, 0f, -70f - bal * 22f);
                        f.torso = new Vector3(-8f * e, 0f, 0f);
                        f.head = new Vector3(-16f * e, 0f, 0f);
                        f.legL = new Vector3(8f * e, 0f, -2f);
                        f.legR = new Vector3(14f * e, 0f, 2f);
                        f.speed = 14f;
                        break;
                    }

                case 26: // Trono das Nuvens — sentado flutuando, olhando em volta
                    {
                        // The sitting pose eases in over 0.5 s. The hover is then 0.12 ± 0.04,
                        // between 0.08 and 0.16, once e = 1.
                        float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 2f));
                        f.legL = new Vector3(-85f * e, 0f, -8f);
                        f.legR = new Vector3(-78f * e, 0f, 10f);
                        f.hipY = (0.12f + 0.04f * Mathf.Sin(t * 1.2f)) * e;
                        f.torso = new Vector3(-12f * e, 0f, 0f);
                        f.armR = new Vector3(-30f * e, 0f, 28f * e);
                        f.armL = new Vector3(-62f * e, 0f, -12f * e);
                        // The slow 0.7 rad/s sine gives a look-around of ±18 that repeats about
                        // every 9 s.
                        f.head = new Vector3(-4f, Mathf.Sin(t * 0.7f) * 18f * e, 0f);
                        f.speed = 12f;
                        break;
                    }

                case 27: // Dança do Dragão de Jade — braços ondulando e giro
                    {
                        // A 4 s loop. The wave runs throughout, and the last 0.8 s (ot > 3.2) adds
                        // one full hip turn.
                        float ot = Mathf.Repeat(t, 4f);
                        float ph = t * 3f;
                        f.armR = new Vector3(-90f + Mathf.Sin(ph) * 40f, Mathf.Sin(ph + 0.8f) * 30f, 60f);
                        // Adding π to the left arm's phase puts it exactly opposite the right arm,
                        // so one rises while the other falls.
                        f.armL = new Vector3(-90f + Mathf.Sin(ph + Mathf.PI) * 40f, Mathf.Sin(ph + Mathf.PI + 0.8f) * 30f, -60f);
                        f.torso = new Vector3(6f, Mathf.Sin(ph * 0.5f) * 25f, Mathf.Sin(ph) * 6f);
                        f.legL = new Vector3(-15f, 0f, -14f);
                        f.legR = new Vector3(15f, 0f, 14f);
                        f.hipY = -0.1f + 0.03f * Mathf.Sin(ph * 2f);
                        f.head = new Vector3(-4f, -Mathf.Sin(ph * 0.5f) * 12f, 0f);
                        if (ot > 3.2f) // giro no fim do ciclo
                        {
                            // gt goes from 0 to 1 over the final 0.8 s, turning the hips a full
                            // 360 and overriding both arms to a raised pose for the spin.
                            float gt = (ot - 3.2f) / 0.8f;
                            f.hips = new Vector3(0f, gt * 360f, 0f);
                            f.armR = new Vector3(-160f, 0f, 30f);
                            f.armL = new Vector3(-160f, 0f, -30f);
                        }
                        f.speed = 22f;
                        break;
                    }

                case 28: // Estrela Cadente — mão no peito, depois aponta para o céu
                    {
                        // Three staged ramps: e (hand to chest) by t = 0.4 s, bow from t = 1 to
                        // 1.8 s, and rise from t = 1.9 s to about 2.23 s. The emote's dur of 3.6 s
                        // leaves time for the pointing pose to hold.
                        float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t * 2.5f));
                        float bow = Mathf.Clamp01((t - 1f) / 0.8f);
                        float rise = Mathf.Clamp01((t - 1.9f) * 3f);
                        // braço direito vai do peito para o alto
                        f.armR = Vector3.Lerp(new Vector3(-150f * e + bow * 60f, -20f, 15f), new Vector3(-165f + Mathf.Abs(Mathf.Sin(t * 9f)) * 20f, 0f, 25f), rise);
                        // The left arm waits at a low pose until rise blends it upward. Its
                        // flutter is offset by 1 rad from the right arm's, so the two hands don't
                        // shake in sync.
                        f.armL = Vector3.Lerp(new Vector3(-20f, 0f, -20f), new Vector3(-165f + Mathf.Abs(Mathf.Sin(t * 9f + 1f)) * 20f, 0f, -25f), rise);
                        // The head first looks up (-25), is brought forward by the bow, and gets a
                        // +10 nod that fades as rise grows.
                        f.head = new Vector3(-25f * e * (1f - bow) + 10f * bow * (1f - rise), 0f, 0f);
                        f.torso = new Vector3(-8f * e, 0f, 0f);
                        f.hipY = 0.08f * rise * Mathf.Abs(Mathf.Sin(t * 9f));
                        break;
                    }

                default:
                    // Ids outside 0 to 28 end here. f has already been assigned a fresh frame with
                    // speed 18, but the false return tells the caller not to use it.
                    return false;
            }
            // Every listed case reaches this point after filling its frame, so any id with a case
            // is reported as a valid pose.
            return true;
        }

        /// <summary>Raridades pelos nomes usados na interface.</summary>
        public static class Rarity { public const EmoteRarity Common = EmoteRarity.Comum; }
    }
}
